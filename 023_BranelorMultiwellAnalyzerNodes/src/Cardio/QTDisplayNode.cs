/*
 * Shows per-dose heartbeat averages for the current well and lets the user place, drag, include or
 * exclude QT interval T markers on them, writing each edit back into the shared results. Result
 * changes for the current well set an averages flag; Update then either rebuilds traces, overlays
 * and markers from the averages or only refreshes the QT markers. Display events for marker drags,
 * legend clicks, detection-target choices and parameter sets change results or settings and raise
 * this node's own events. The markers are shown for the dilution series, the current well and the
 * first selected channel only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.CardioTools;
using Branelor.DataStream;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Utilities;
using Thread = System.Threading.Thread;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
  public class QTDisplayNode : SegmentDisplayNodeSingleView
  {
    /// <summary>
    /// Raised after a detection target has been applied to every channel of the current well and
    /// stored in the QT detector settings.
    /// </summary>
    public event EventHandler<QTSelectionEventArgs> EvtQTSelectionChanged;
    /// <summary>
    /// Forwards a parameter set choice from the display together with the current experiment and
    /// well.
    /// </summary>
    public event EventHandler<QTAnalysisEventArgs> EvtQTAnalysis;

    /// <summary>
    /// Starts true so that the first Update rebuilds averages rather than only QT markers.
    /// </summary>
    private bool averagesHaveChanged = true;

    /// <summary>
    /// The display is created before Initialize because Initialize subscribes to its events.
    /// </summary>
    public QTDisplayNode(ResultsCompound results, AnalyzerSettingsCollection settings) : base("QT Analysis", results, settings)
    {
      segmentDisplay = new QTEditDisplay(0, "QTEditDisplay", false);
      Initialize();
    }

    /// <summary>
    /// Subscribes this node's handlers to the display's events, then runs the base initialization.
    /// </summary>
    protected override void Initialize()
    {
      segmentDisplay.EvtRequestStoredSegments += OnRequestStoredSegments;
      ((QTEditDisplay)segmentDisplay).EvtQTLegendClicked += OnQTLegendClicked;
      ((QTEditDisplay)segmentDisplay).EvtQTMarkerDragged += OnQTMarkerDrag;
      ((QTEditDisplay)segmentDisplay).EvtQTMarkerDragFinished += OnQTMarkerDragFinished;
      ((QTEditDisplay)segmentDisplay).EvtQTSelection += OnQTSelection;
      ((QTEditDisplay)segmentDisplay).EvtQTParameterSet += OnQTParameterSet;
      base.Initialize();
    }

    /// <summary>
    /// Only changes to the current well's averages or QT intervals are relevant; an averages change
    /// also sets the flag that makes the next Update rebuild traces.
    /// </summary>
    protected override bool IsRelevantResultChange(Results.BaseResults.ResultsChangedEventArgs e)
    {
      if (e.WellID == currentWell && e.Parameter == Results.Results.enResultsInput.Average) { averagesHaveChanged = true; }
      return e.WellID == currentWell &&
        (e.Parameter == Results.Results.enResultsInput.Average || e.Parameter == Results.Results.enResultsInput.QTInterval);
    }

    protected override void Update()
    {
      // Does nothing with no results, with no doses, or while the user is editing a QT marker, so
      // a drag is not overwritten mid-edit.
      if (results == null || results.Doses.Count <= 0 || ((QTEditDisplay)segmentDisplay).QTEditInProgress) { return; }

      lock (updateLock)
      {
        if (results.Contains(currentWell))
        {
          // The flag is cleared before rebuilding, so a change reported during the rebuild
          // triggers one more full pass.
          if (averagesHaveChanged)
          {
            averagesHaveChanged = false;
            UpdateAverages();
          }
          else
          {
            UpdateQT();
          }
        }
      }
      // Pauses the calling thread for 100 ms after every pass, outside the lock.
      Thread.Sleep(100);
    }

    /// <summary>
    /// Refreshes only the QT markers for the selected channel, leaving traces untouched.
    /// </summary>
    private void UpdateQT()
    {
      var updatedChannels = new List<int>();
      // Records per channel ID whether any dose has an average with samples; a channel stays false
      // only if every dose lacks one.
      var averageFoundForChannel = new Dictionary<int, bool>();
      foreach (var dose in results.Doses.Values.Where(d => d.Wells.ContainsKey(currentWell)).ToList())
      {
        foreach (var channel in dose.Wells[currentWell].DefaultSegment.Channels.Values.ToList())
        {
          var id = channel.ID;
          if (!averageFoundForChannel.ContainsKey(id))
          {
            averageFoundForChannel[id] = false;
          }

          var average = results.GetAverage(channel.GetResultAddress());
          if (average == null || average.Samples == 0) { continue; }

          averageFoundForChannel[id] = true;

          // The markers for a channel cover all doses at once, so they are set at most once per
          // channel ID.
          if (updatedChannels.Contains(id)) { continue; }

          updatedChannels.Add(id);

          if (segmentDisplay.Display.SelectedChannelIDs.Count != 0 && id == segmentDisplay.Display.SelectedChannelIDs[0])
          {
            SetQTIntervalsInSegmentDisplay(id);
          }
        }
      }

      // A selected channel without any average in any dose has its markers cleared instead.
      foreach (var ch in averageFoundForChannel.Keys.Where(ch => !averageFoundForChannel[ch]))
      {
        if (segmentDisplay.Display.SelectedChannelIDs.Count != 0 && ch == segmentDisplay.Display.SelectedChannelIDs[0])
        {
          segmentDisplay.ClearAllTimeStampMarkers();
        }
      }
    }

    /// <summary>
    /// Rebuilds the display from the averages, first adopting changed averager pre/post intervals.
    /// </summary>
    private void UpdateAverages()
    {
      UpdateForAveragerLimitChange();

      var updatedChannels = new List<int>();
      var averageFoundForChannel = new Dictionary<int, bool>();
      foreach (var dose in results.Doses.Values.Where(d => d.Wells.ContainsKey(currentWell)).ToList())
      {
        foreach (var channel in dose.Wells[currentWell].DefaultSegment.Channels.Values.ToList())
        {
          var chID = channel.ID;
          if (!averageFoundForChannel.ContainsKey(chID))
          {
            averageFoundForChannel[chID] = false;
          }

          var average = results.GetAverage(channel.GetResultAddress());
          if (average == null || average.Samples == 0)
          {
            ((QTEditDisplay)segmentDisplay).RemoveTraceFromOverlay(chID, dose.Dose);
            continue;
          }

          averageFoundForChannel[chID] = true;

          if (updatedChannels.Contains(chID)) { continue; }

          updatedChannels.Add(chID);

          // Only the first dose, in enumeration order, with samples feeds the channel's trace;
          // e.g. channel 5 without samples in dose A but with samples in dose B gets B's average.
          segmentDisplay.Work(WrapAverageInRawDataPacket(chID, average));

          // Overlay and QT markers are built only for the first selected channel.
          if (segmentDisplay.Display.SelectedChannelIDs.Count == 0 || chID != segmentDisplay.Display.SelectedChannelIDs[0]) { continue; }

          AddAverageOverlayForChannel(chID);

          SetQTIntervalsInSegmentDisplay(chID);
        }
      }

      // Channels without an average in any dose are cleared from the overview and, if selected,
      // lose their markers.
      foreach (var ch in averageFoundForChannel.Keys.Where(ch => !averageFoundForChannel[ch]))
      {
        ((QTEditDisplay)segmentDisplay).ClearChannelInOverview(ch);

        if (segmentDisplay.Display.SelectedChannelIDs.Count != 0 && ch == segmentDisplay.Display.SelectedChannelIDs[0])
        {
          segmentDisplay.ClearAllTimeStampMarkers();
        }
      }
    }

    /// <summary>
    /// Compares the well's averager pre/post intervals with the display's; on any difference clears
    /// markers and traces, applies the new window and re-marks the selected channel.
    /// </summary>
    private void UpdateForAveragerLimitChange()
    {
      // Without settings for the current experiment the display window stays as it is.
      if (!settings.ContainsKey(currentExperimentIdentifier)) { return; }

      var preInterval = ((CardioSettings)settings[currentExperimentIdentifier].ApplicationSettings).AnalyzerSettings.HBAveragerSettings.AlgorithmSettings[currentWell].PreInterval;
      var postInterval = ((CardioSettings)settings[currentExperimentIdentifier].ApplicationSettings).AnalyzerSettings.HBAveragerSettings.AlgorithmSettings[currentWell].PostInterval;

      if (preInterval == segmentDisplay.Settings.PreInterval && postInterval == segmentDisplay.Settings.PostInterval) { return; }

      segmentDisplay.Display.ClearAllMarkers();
      segmentDisplay.Display.ClearAllTraces();
      segmentDisplay.SetPrePostInterval(preInterval, postInterval);
      MarkSelectedChannel(currentWell);
    }

    /// <summary>
    /// Packs an average into a one-channel packet: chunk 0 holds the mean, chunk 1 the standard
    /// deviation, chunk 2 the sample count as a one-element array, all starting at the average's
    /// From time.
    /// </summary>
    private Dictionary<int, RawDataPacket<int>> WrapAverageInRawDataPacket(int chID, Average avg)
    {
      var chunkList = new Dictionary<int, DataChunk<int>>();
      var meanChunk = new DataChunk<int>(chID, avg.From, false, avg.Mean);
      chunkList.Add(0, meanChunk);
      var stdDevChunk = new DataChunk<int>(chID, avg.From, false, avg.StdDev);
      chunkList.Add(1, stdDevChunk);
      var samplesChunk = new DataChunk<int>(chID, avg.From, false, new[] { avg.Samples });
      chunkList.Add(2, samplesChunk);

      // The packet carries the average's own pre/post window, and the outer dictionary is keyed by
      // channel ID as the display's Work input expects.
      var outPack = new RawDataPacket<int>(avg.PreInterval, avg.PostInterval, chunkList);
      return new Dictionary<int, RawDataPacket<int>> { { chID, outPack } };
    }

    /// <summary>
    /// Sets plate and layout, applies the well's averager pre/post window, resumes the display and
    /// only then records the well ID.
    /// </summary>
    protected override void BuildSegmentDisplay(ExperimentIdentifier compID, WellIdentifier well)
    {
      segmentDisplay.Settings.Plate = settings[compID].Plate;
      MakeDisplayLayout();

      var preInterval = ((CardioSettings)settings[compID].ApplicationSettings).AnalyzerSettings.HBAveragerSettings.AlgorithmSettings[well].PreInterval;
      var postInterval = ((CardioSettings)settings[compID].ApplicationSettings).AnalyzerSettings.HBAveragerSettings.AlgorithmSettings[well].PostInterval;
      segmentDisplay.SetPrePostInterval(preInterval, postInterval);
      segmentDisplay.Display.Resume(false);

      segmentDisplay.Settings.WellID = well.ID;
    }

    /// <summary>
    /// Old overlay traces are removed first; with no selected channel the overlay stays empty.
    /// </summary>
    protected override void BuildSegmentOverlay()
    {
      segmentDisplay.Display.RemoveOverlayTraces();
      if (segmentDisplay.Display.SelectedChannelIDs.Count <= 0) { return; }

      var chID = segmentDisplay.Display.SelectedChannelIDs.First();
      AddAverageOverlayForChannel(chID);

      SetQTIntervalsInSegmentDisplay(chID);
    }

    /// <summary>
    /// Builds one QT interval and visibility flag per dose label for the channel in the current
    /// well, segment 0, and hands them to the display with the dilution series.
    /// </summary>
    private void SetQTIntervalsInSegmentDisplay(int chID)
    {
      segmentDisplay.ClearAllTimeStampMarkers();

      var channelVisibility = new Dictionary<string, QTEditDisplay.QTIntervalVisibility>();
      foreach (var dose in dilutionSeries)
      {
        var chAdr = new ChannelResultAddress(dose.Label, currentWell, 0, chID);
        var average = results.GetAverage(chAdr);
        // Doses without samples get no entry at all.
        if (average == null || average.Samples <= 0) { continue; }

        var interval = results.GetSelectedQTInterval(chAdr);
        var visibility = false;

        // A stored interval is shown only if the channel's AnalyzeQT flag is set.
        if (interval != null)
        {
          visibility = ((ResultsChannelCardio)results.Doses[dose.Label].Wells[currentWell].DefaultSegment.Channels[chID]).AnalyzeQT;
        }
        else
        {
          // Without a stored interval a hidden placeholder is made at the display's PostInterval,
          // with the last mean sample times conversionFactor as amplitude.
          interval = new QTIntervalAve(settings.GetSettingsForWell(currentWell).DataSourceSettings.SignalExponent);
          interval.ManuallyChanged = true;
          interval.TTimeStamp = segmentDisplay.Settings.PostInterval;

          interval.TAmplitude = average.Mean.Last() * conversionFactor;
          interval.DetectionType = enTDetectionType.Undefined;
        }

        // Add throws if two doses in the series share a label.
        channelVisibility.Add(dose.Label, new QTEditDisplay.QTIntervalVisibility(interval, visibility));
      }

      ((QTEditDisplay)segmentDisplay).SetQTIntervals(dilutionSeries, channelVisibility);
    }

    /// <summary>
    /// Ending a drag restores normal trace appearance and continues the update loop.
    /// </summary>
    private void OnQTMarkerDragFinished(object sender, QTEditDisplay.QTMarkerDragFinished e)
    {
      ResetTraceHighlight();
      ContinueUpdateLoop();
    }

    /// <summary>
    /// Undoes HighlightTrace: transparency 0 and width 1 for every dose's trace and marker.
    /// </summary>
    private void ResetTraceHighlight()
    {
      foreach (var dose in dilutionSeries)
      {
        ((QTEditDisplay)segmentDisplay).SetMarkerTransparency(dilutionSeries.IndexOf(dose), 0);
        ((QTEditDisplay)segmentDisplay).SetTraceTransparency(dose.Label, 0);
        ((QTEditDisplay)segmentDisplay).SetTraceWidth(dose.Label, 1);
      }
    }

    /// <summary>
    /// While dragging, the marker snaps to a clamped position, the interval is stored in the
    /// results at once, and the dragged dose's trace is highlighted.
    /// </summary>
    private void OnQTMarkerDrag(object sender, QTEditDisplay.QTMarkerDraggedEventArgs e)
    {
      var doseLabel = dilutionSeries.DoseAtIndex(e.DoseIndex).Label;
      var newInterval = MakeNewQTInterval(doseLabel, e.ChannelID, e.TimeStamp);
      ((QTEditDisplay)segmentDisplay).SetQTMarkerPosition(e.DoseIndex, newInterval.TTimeStamp, newInterval.TAmplitude, true);

      var chAdr = new ChannelResultAddress(doseLabel, currentWell, 0, e.ChannelID);
      results.SetSelectedQTInterval(chAdr, newInterval);

      HighlightTrace(dilutionSeries.DoseAtIndex(e.DoseIndex).Label);
    }

    /// <summary>
    /// Builds a manually changed interval at the given time for the dose and channel in the current
    /// well; an average must exist for that address.
    /// </summary>
    private QTIntervalAve MakeNewQTInterval(string dose, int chID, long timeStamp)
    {
      var adr = new ChannelResultAddress(dose, currentWell, 0, chID);
      var average = results.GetAverage(adr);
      var newInterval = new QTIntervalAve(settings.GetSettingsForWell(currentWell).DataSourceSettings.SignalExponent)
      {
        ManuallyChanged = true,
        TTimeStamp = Math.Min(average.PostInterval - tick, Math.Max(average.PreInterval, timeStamp))
      };
      // E.g. PreInterval -100, PostInterval 400, tick 10 and a drag to 450 give TTimeStamp 390 and
      // index (390 + 100) / 10 = 49, kept within 0 to Mean.Length - 1.
      var idx = (newInterval.TTimeStamp - average.PreInterval) / tick;
      idx = Math.Max(0, idx);
      idx = Math.Min(average.Mean.Length - 1, idx);
      newInterval.TAmplitude = average.Mean[idx] * conversionFactor;
      newInterval.Index = 0;
      newInterval.DetectionType = enTDetectionType.Undefined;

      return newInterval;
    }

    /// <summary>
    /// The highlighted dose gets width 2; every other dose's trace and marker get transparency 70.
    /// </summary>
    private void HighlightTrace(string highlightedDose)
    {
      foreach (var dose in dilutionSeries)
      {
        if (dose.Label == highlightedDose) { ((QTEditDisplay)segmentDisplay).SetTraceWidth(dose.Label, 2); }
        else
        {
          ((QTEditDisplay)segmentDisplay).SetMarkerTransparency(dilutionSeries.IndexOf(dose), 70);
          ((QTEditDisplay)segmentDisplay).SetTraceTransparency(dose.Label, 70);
        }
      }
    }

    /// <summary>
    /// Checking a legend entry includes the dose's QT interval in the analysis, creating one first
    /// if none is stored; unchecking excludes it. Both cases update the marker and the well's
    /// active channels.
    /// </summary>
    private void OnQTLegendClicked(object sender, QTEditDisplay.QTLegendClickedEventArgs e)
    {
      var chAdr = new ChannelResultAddress(e.Dose, currentWell, 0, e.ChannelID);
      if (e.Checked)
      {
        var interval = results.GetSelectedQTInterval(chAdr);
        if (interval == null)
        {
          interval = new QTIntervalAve(settings.GetSettingsForWell(currentWell).DataSourceSettings.SignalExponent);
          interval.ManuallyChanged = true;
          // A new interval starts at the x-axis maximum, clamped to the average's [PreInterval,
          // PostInterval]; e.g. PreInterval -100, PostInterval 400, tick 10 and axis maximum 500
          // give time 400 and index min(Mean.Length - 1, 50).
          interval.TTimeStamp = ((QTEditDisplay)segmentDisplay).GetXAxisMax();
          var average = results.GetAverage(chAdr);
          interval.TTimeStamp = Math.Min(interval.TTimeStamp, average.PostInterval);
          interval.TTimeStamp = Math.Max(interval.TTimeStamp, average.PreInterval);
          var idx = Math.Min(average.Mean.Length - 1, (int)((interval.TTimeStamp - average.PreInterval) / tick));
          interval.TAmplitude = average.Mean[idx] * conversionFactor;
          interval.DetectionType = enTDetectionType.Undefined;
          results.SetSelectedQTInterval(chAdr, interval);
        }

        results.IncludeQTIntervalInAnalysis(chAdr);
      }
      else
      {
        results.ExcludeQTIntervalFromAnalysis(chAdr);
      }

      // The marker is addressed by the dose's position in the dilution series.
      var doseIndex = dilutionSeries.IndexOf(e.Dose);
      ((QTEditDisplay)segmentDisplay).ActivateQTMarker(doseIndex, e.Checked);
      UpdateActiveChannels(currentWell);
    }

    /// <summary>
    /// Runs offline channel selection for the well with every option copied from the well's channel
    /// selection settings.
    /// </summary>
    private void UpdateActiveChannels(WellIdentifier well)
    {
      var channelSelection = new CardioOfflineChannelSelectionAlgorithm(results, well, dilutionSeries);
      // The local variable shadows the settings field, which is why the field is reached through
      // this.
      var settings = (CardioOfflineChannelSelectionAlgorithmSettings)((CardioSettings)this.settings.GetSettingsForWell(well).ApplicationSettings).AnalyzerSettings.ChannelSelectionSettings.AlgorithmSettings[well];

      channelSelection.ConversionFactor = settings.ConversionFactor;
      channelSelection.ChannelSelectionType = settings.ChannelSelectionType;
      channelSelection.IncludePreviousDoses = settings.IncludePreviousDoses;
      channelSelection.MinActiveChannelsPerWell = settings.MinActiveChannelsPerWell;
      channelSelection.OnlyActiveWells = settings.OnlyActiveWells;
      channelSelection.SelectionForDose = settings.SelectionForDose;
      channelSelection.MinBeatsPerMinute = settings.MinBeatsPerMinute;
      channelSelection.MinNaPeakAmplitude = settings.MinNaPeakAmplitude;
      channelSelection.UseHasTDetection = settings.UseHasTDetection;
      channelSelection.UseMinBeatsPerMinute = settings.UseMinBeatsPerMinute;
      channelSelection.UseMinNaPeakAmplitude = settings.UseMinNaPeakAmplitude;

      channelSelection.UpdateActiveChannels();
    }

    /// <summary>
    /// For each requested channel the averages overlay is rebuilt and its QT markers set.
    /// </summary>
    private void OnRequestStoredSegments(object sender, SegmentDisplay.RequestEventArgs e)
    {
      var chIDs = e.Channels.ToList();
      foreach (var chID in chIDs)
      {
        AddAverageOverlayForChannel(chID);
        SetQTIntervalsInSegmentDisplay(chID);
      }
    }

    /// <summary>
    /// Sends the display every dose's average for the channel, with the well resolved from the
    /// plate by channel ID; doses without samples are left out.
    /// </summary>
    private void AddAverageOverlayForChannel(int chID)
    {
      // Returns without changing the display if the experiment has no settings or the plate has no
      // well for the channel.
      if (!settings.ContainsKey(currentExperimentIdentifier) || settings[currentExperimentIdentifier].Plate.GetWell(chID) == null) { return; }

      var wellID = settings[currentExperimentIdentifier].Plate.GetWell(chID).ID;
      var chooseWell = new WellIdentifier(currentExperimentIdentifier.ExperimentGuid, wellID);

      var averages = new Dictionary<string, Average>();
      foreach (var dose in dilutionSeries)
      {
        var chAdr = new ChannelResultAddress(dose.Label, chooseWell, 0, chID);

        var avg = results.GetAverage(chAdr);
        if (avg != null && avg.Samples > 0)
        {
          averages.Add(dose.Label, avg);
        }
      }

      ((QTEditDisplay)segmentDisplay).SetAverages(averages);
    }

    /// <summary>
    /// Applies the chosen detection target to every channel of every dose and segment with results in the well,
    /// storing that target as the well's detection mode. Each candidate set is indexed by the
    /// target, so it must hold an entry for it.
    /// </summary>
    private void OnQTSelection(object sender, QTEditDisplay.QTSelectionEventArgs e)
    {
      // If the well has no results, neither the intervals nor the settings change and no event is
      // raised.
      if (results.Contains(currentWell))
      {
        foreach (var dose in dilutionSeries)
        {
          // Doses in the series without results for this well are skipped.
          if (!results.Doses.ContainsKey(dose.Label) || !results.Doses[dose.Label].Wells.ContainsKey(currentWell)) { continue; }

          foreach (var segment in results.Doses[dose.Label].Wells[currentWell].Segments.Values)
          {
            foreach (var channel in segment.Channels.Values)
            {
              var qtIntervals = results.GetQTIntervalCandidates(channel.GetResultAddress());
              results.SetSelectedQTInterval(channel.GetResultAddress(), qtIntervals[e.SelectionAlgorithm]);
            }
          }
        }

        ((CardioSettings)settings.GetSettingsForWell(currentWell).ApplicationSettings).AnalyzerSettings.QTDetectorSettings.AlgorithmSettings[currentWell].TDetectionMode =
          e.SelectionAlgorithm;

        // Raised only after the target has been stored in the well's detector settings.
        EvtQTSelectionChanged?.Invoke(this, new QTSelectionEventArgs(currentExperimentIdentifier, currentWell, e.SelectionAlgorithm));
      }
    }

    private void OnQTParameterSet(object sender, QTEditDisplay.QTParameterSetEventArgs e)
    {
      EvtQTAnalysis?.Invoke(this, new QTAnalysisEventArgs(currentExperimentIdentifier, currentWell, e.ParameterSetName, e.DetectionTarget));
    }

    /// <summary>
    /// Switching wells forces the next Update to rebuild averages, then syncs the display's
    /// detection target and parameter set name with the new well's QT detector settings.
    /// </summary>
    public override void SetCurrentWell(ExperimentIdentifier compID, WellIdentifier well)
    {
      averagesHaveChanged = true;
      base.SetCurrentWell(compID, well);

      var algSettings = ((CardioSettings)settings.GetSettingsForWell(currentWell).ApplicationSettings).AnalyzerSettings.QTDetectorSettings.AlgorithmSettings[currentWell];
      ((QTEditDisplay)segmentDisplay).SetQTSelectionAlgorithm(algSettings.TDetectionMode);
      var paramSetName = QTDetectorAlgorithmSettings.GetPredefinedParameterSetName(algSettings);
      ((QTEditDisplay)segmentDisplay).SetQTParameterSet(paramSetName);
    }

    /// <summary>
    /// When the analysis stops, the parameter set name is re-read from the well's QT detector
    /// settings, provided the experiment has settings and contains the current well.
    /// </summary>
    public override void SetAnalysisIsRunning(bool running)
    {
      ((QTEditDisplay)segmentDisplay).SetAnalysisRunning(running);
      if (!running && settings.ContainsKey(currentExperimentIdentifier) && settings[currentExperimentIdentifier].Wells.Contains(currentWell))
      {
        var name = QTDetectorAlgorithmSettings.GetPredefinedParameterSetName(
          ((CardioSettings)settings.GetSettingsForWell(currentWell).ApplicationSettings).AnalyzerSettings.QTDetectorSettings.AlgorithmSettings[currentWell]);

        ((QTEditDisplay)segmentDisplay).SetQTParameterSet(name);
      }
    }

    /// <summary>
    /// Carries the experiment, well and detection target of a selection; the values are set only by
    /// the constructor.
    /// </summary>
    public class QTSelectionEventArgs : EventArgs
    {
      public QTSelectionEventArgs(ExperimentIdentifier experiment, WellIdentifier well, enTDetectionTarget target)
      {
        Experiment = experiment;
        Well = well;
        SelectionTarget = target;
      }

      public ExperimentIdentifier Experiment { get; private set; }
      public WellIdentifier Well { get; private set; }
      public enTDetectionTarget SelectionTarget { get; private set; }
    }

    /// <summary>
    /// Carries the experiment, well, parameter set name and detection target of a parameter set
    /// choice; the values are set only by the constructor.
    /// </summary>
    public class QTAnalysisEventArgs : EventArgs
    {
      public QTAnalysisEventArgs(ExperimentIdentifier experiment, WellIdentifier well, string parameterSetName, enTDetectionTarget detectionTarget)
      {
        Experiment = experiment;
        Well = well;
        ParameterSetName = parameterSetName;
        DetectionTarget = detectionTarget;
      }

      public ExperimentIdentifier Experiment { get; private set; }
      public WellIdentifier Well { get; private set; }
      public string ParameterSetName { get; private set; }
      public enTDetectionTarget DetectionTarget { get; private set; }
    }
  }
}
