/*
 * Cardio version of the raw data node: loads traces for the explorer from the cache or requests
 * them from file, and marks each channel with Na peak detection timestamps. Timestamps use the
 * heartbeat detector's timestamp type set for the well. Explorer views are laid out by dose or by
 * channel depending on the manager's access mode. Only Na peak result changes on the current well
 * trigger a refresh.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Branelor.CardioTools;
using Branelor.DataStream;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
  public class CardioRawDataNode : RawDataNode
  {
    public CardioRawDataNode(ResultsCompound results, // The results
                             AnalyzerSettingsCollection settings) // The analysis settings
      : base(results, settings)
    {
    }

    /// <summary>
    /// Each cached channel gets its timestamps and data right away. If any channel misses the
    /// cache, IsFileRequestNecessary decides whether to issue one file request for the whole well,
    /// dose and time range.
    /// </summary>
    protected override void GetData(InfoDose dose, WellIdentifier well, List<int> channels, long from, long to, bool justFromCache = false)
    {
      // Try to get data from cache
      var gotAllDataFromCache = true;
      foreach (var channel in channels)
      {
        if (rawDataManager.HasInCache(well, dose, channel, from, to))
        {
          var detectionTimestamps = GetDetectionTimestamps(dose.Label, well, channel, from, to);
          RawDataExplorer.AddDetectionTimestamps(dose.Label, channel, detectionTimestamps);

          var requestedData = rawDataManager.GetFromCache(well, dose, channel, from, to);
          RawDataExplorer.AddRequestedData(dose.Label, channel, requestedData);
        }
        else
        {
          gotAllDataFromCache = false;
        }
      }

      if (IsFileRequestNecessary(gotAllDataFromCache, justFromCache))
        rawDataManager.RequestData(well, dose, from, to);
    }

    protected override void InitializeExplorerViews()
    {
      var dilutionSeries = GetDilutionSeriesForWell(currentWell);

      // Views are added between Begin and End so the explorer treats them as one batch.
      RawDataExplorer.BeginAddExplorerViews();
      // Dose mode gives one view per dose, otherwise one per channel. Either way one event-raster
      // task starts for each dose and channel pair, e.g. 3 doses and 4 channels give 12 tasks.
      // They are not awaited.
      if (rawDataManager.AccessMode == RawDataManager.enAccessMode.Dose)
      {
        foreach (var dose in dilutionSeries)
        {
          RawDataExplorer.AddExplorerView(dose, dilutionSeries);

          foreach (var ch in GetChannelsForWell(currentWell))
            Task.Factory.StartNew(() => UpdateEventRaster(dose.Label, currentWell, ch));
        }
      }
      else
      {
        foreach (var channel in GetChannelsForWell(currentWell))
        {
          RawDataExplorer.AddExplorerView(channel, dilutionSeries);

          foreach (var dose in dilutionSeries)
            Task.Factory.StartNew(() => UpdateEventRaster(dose.Label, currentWell, channel));
        }
      }
      RawDataExplorer.EndAddExplorerViews();
    }

    protected override List<long> GetDetectionTimestamps(string dose, WellIdentifier well, int channel, long from, long to)
    {
      var timestamps = new List<long>();

      // An experiment without settings yields no timestamps rather than an error.
      if (!settings.ContainsKey(currentExperiment))
        return new List<long>();

      // The cast requires cardio settings, and the heartbeat detector needs an entry for this
      // well.
      var timeStampType = ((CardioSettings)settings[currentExperiment].ApplicationSettings).AnalyzerSettings.HBDetectorSettings.AlgorithmSettings[well].HBTimeStampType;
      var naPeaks = results.GetNaPeaks(dose, well, channel, from, to, timeStampType);

      if (naPeaks.Count > 0)
        timestamps.AddRange(naPeaks.Select(x => x.GetTimeStamp(timeStampType)));

      return timestamps;
    }

    /// <summary>
    /// The old markers are cleared before new ones are added. If the explorer reports no displayed
    /// range, the channel is left without markers.
    /// </summary>
    protected override void UpdateDetectionMarkers(string dose, int channel)
    {
      UpdateEventRaster(dose, currentWell, channel);
      RawDataExplorer.UpdateNavDisplay(dose, channel);
      RawDataExplorer.ClearDetectionTimestamps(dose, channel);

      var timeRange = RawDataExplorer.GetDisplayedTimeRange(dose, channel);
      if (timeRange != null)
      {
        var detectionTimestamps = GetDetectionTimestamps(dose, currentWell, channel, timeRange.From, timeRange.To);
        RawDataExplorer.AddDetectionTimestamps(dose, channel, detectionTimestamps);
      }
    }

    protected override bool IsRelevantResultChange(BaseResults.ResultsChangedEventArgs e)
    {
      // Changes on other wells or other result parameters are ignored.
      return e.WellID == currentWell && e.Parameter == Results.Results.enResultsInput.NaPeak;
    }

    protected override void UpdateDetectionsInNavPanel(string dose, WellIdentifier well, int channel)
    {
      UpdateEventRaster(dose, well, channel);
      UpdateStimulationRaster(dose, well, channel);
      UpdateLedStimulationRaster(dose, well, channel);
    }
  }
}
