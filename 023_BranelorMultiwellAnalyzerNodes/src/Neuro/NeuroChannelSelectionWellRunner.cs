/*
 * Runs channel selection for one well of a neuro analysis and writes the chosen channels into the
 * shared results. The constructor builds a selection algorithm for the well and dilution series
 * and copies the selection settings onto it. Run then either only refreshes the active channels or
 * selects channels and records them.
 */
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.GUI;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
  internal class NeuroChannelSelectionWellRunner : BaseInstrumentWellRunner
  {
    private readonly bool performChannelSelection;
    private NeuroOfflineChannelSelectionAlgorithm selector;

    public NeuroChannelSelectionWellRunner(ResultsCompound results, NeuroOfflineChannelSelectionAnalysisSettings settings, WellIdentifier well,
      List<int> channels, DilutionSeries series, bool performChannelSelection = true)
      : base(results, settings, well, channels)
    {
      this.performChannelSelection = performChannelSelection;
      selector = new NeuroOfflineChannelSelectionAlgorithm(results, well, series);
      UpdateSelectorSettings(settings);
    }

    /// <summary>
    /// The values are assigned once here. Later changes to the settings object reach the selector
    /// only if this method runs again.
    /// </summary>
    private void UpdateSelectorSettings(NeuroOfflineChannelSelectionAnalysisSettings settings)
    {
      selector.ConversionFactor = settings.ConversionFactor;
      selector.ChannelSelectionType = settings.ChannelSelectionType;
      selector.IncludePreviousDoses = settings.IncludePreviousDoses;
      selector.MinActiveChannelsPerWell = settings.MinActiveChannelsPerWell;
      selector.OnlyActiveWells = settings.OnlyActiveWells;
      selector.SelectionForDose = settings.SelectionForDose;
      selector.MinSpikesPerMinute = settings.MinSpikesPerMinute;
      selector.MinSpikeAmplitude = settings.MinSpikeAmplitude;
      selector.UseMinSpikesPerMinute = settings.UseMinSpikesPerMinute;
      selector.UseMinSpikeAmplitude = settings.UseMinSpikeAmplitude;
    }

    public override void Run(CancellationToken token)
    {
      // Cancellation is checked only before work starts. A selection already under way is not
      // interrupted.
      if (token.IsCancellationRequested)
      {
        return;
      }

      // With selection turned off, only the active channels are refreshed and the well's result
      // channels are left as they were.
      if (!performChannelSelection)
      {
        selector.UpdateActiveChannels();
        return;
      }

      var selectedChannels = selector.SelectChannels();
      // The result count decides which store is written. No channels clears the well's result
      // channel, and one channel uses the single-channel setter. For example, channels {3, 7} go
      // to SetResultChannelsForWell.
      if(selectedChannels.Count == 0)
      {
        results.ClearResultChannelForWell(well);
      } else if(selectedChannels.Count == 1) {
        results.SetResultChannelForWell(well, selectedChannels.First());
      } else {
        results.SetResultChannelsForWell(well, selectedChannels);
      }
    }
  }
}
