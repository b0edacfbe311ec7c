/*
 * Chooses which dilution-series reader to build from the settings' file version, passing the event
 * reader and settings through unchanged.
 */
using Branelor.Multiwell.Settings;


namespace Branelor.Multiwell.FileIO
{
  public static class DilutionSeriesReaderFactory
  {
    public static DilutionSeriesSingleRecordingReader MakeDilutionSeriesReader(IEventReader fileReader, ExperimentSettings settings)
    {
      // Version 1 gets the V1 reader; every other version value gets V2.
      if (settings.FileVersion == 1)
      {
        return new DilutionSeriesReaderV1(fileReader, settings);
      }
      else
      {
        return new DilutionSeriesReaderV2(fileReader, settings);
      }
    }
  }
}
