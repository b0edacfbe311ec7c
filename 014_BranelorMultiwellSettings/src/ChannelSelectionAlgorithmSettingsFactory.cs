/*
 * Creates the channel selection settings subtype that fits the application and mode given at
 * construction. Cardio picks the cardio classes and any other application picks the neuro classes.
 * isAnalyzer true selects the offline variant and false the online one.
 */
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.Neuro;

namespace Branelor.Multiwell.Settings
{
  public class ChannelSelectionAlgorithmSettingsFactory
  {
    private readonly MultiwellSettings.enApplication application;
    private readonly bool isAnalyzer;

    public ChannelSelectionAlgorithmSettingsFactory(MultiwellSettings.enApplication application, bool isAnalyzer)
    {
      this.application = application;
      this.isAnalyzer = isAnalyzer;
    }

    public BaseChannelSelectionAlgorithmSettings MakeChannelSelectionAlgorithmSettings(int id)
    {
      if (application == MultiwellSettings.enApplication.Cardio)
      {
        if (isAnalyzer)
        {
          return new CardioOfflineChannelSelectionAlgorithmSettings(id);
        }

        return new CardioOnlineChannelSelectionAlgorithmSettings(id);
      }

      // Reached for every application other than Cardio.
      if (isAnalyzer)
      {
        return new NeuroOfflineChannelSelectionAlgorithmSettings(id);
      }

      return new NeuroOnlineChannelSelectionAlgorithmSettings(id);
    }
  }
}
