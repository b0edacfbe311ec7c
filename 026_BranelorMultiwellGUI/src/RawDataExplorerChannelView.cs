/*
 * Shows one electrode channel of a well across every dose of a dilution series. Each dose gets one
 * row in the navigation panel and one tile in the multi-trace display, and the large line chart
 * shows only the currently selected dose. Timestamps stay absolute per dose and are turned into
 * offsets from each dose's start, so the same relative window can be requested from every dose.
 * Navigation and tile clicks lead through UpdateXAxis or OnMeaTracesChannelClicked to
 * SetStartTimeStamp, which clears the chart and issues the data requests. Replies come back
 * through AddRequestedData and the marker and raster methods, which send each item to the chart
 * (current dose only) and to its dose's tile index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Branelor.MeaTrace;
using Branelor.MeaTraceAndTChart;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using Branelor.TChart.FastLine;
using GalmeNex;

namespace Branelor.Multiwell.GUI {
  public class RawDataExplorerChannelView : RawDataExplorerView {
    /// <summary>
    /// Fixed electrode channel for this view; every request sends only this channel, and the chan
    /// arguments of incoming calls are not used.
    /// </summary>
    int channel;
    /// <summary>
    /// Counts binning updates modulo 200 so the navigation display is redrawn only on every 200th
    /// update.
    /// </summary>
    int updateCount;
    public RawDataExplorerChannelView(WellIdentifier well, int channel, AnalyzerSettings settings, DilutionSeries series)
      : base(well, series.DoseAtIndex(0), settings, series) {
      dilutionSeries = series;
      this.channel = channel;

      navPanelControl.SetTraceNameWidth(60);
      // Longest dose duration; it scales the navigation panel's x axis and the zeroed rasters, so
      // a shorter dose fills only part of its row.
      totalDuration = dilutionSeries.Select(x => x.Duration).Max();
    }

    protected override void SetTraceNames() {
      List<string> names = dilutionSeries.Select(x => x.Label).ToList();
      // An empty series leaves the previously shown names in place.
      if (names.Count > 0) {
        navPanelControl.SetTraceNames(names);
      }
    }

    protected override void OnNavSizeChanged(object sender, EventArgs e) {
      // lastNavFrom can lie inside another dose's span when that dose's row was used; its offset
      // from that dose's start is moved onto the current dose, e.g. newDose.From 1000, lastNavFrom
      // 1300, Dose.From 5000 gives 5300. First throws if no dose contains it.
      if (!Dose.Contains(lastNavFrom)) {
        InfoDose newDose = dilutionSeries.First(x => x.Contains(lastNavFrom));
        SetNavWindowStart(lastNavFrom - newDose.From + Dose.From);
      }
      else {
        SetNavWindowStart(lastNavFrom);
      }
      // Rectangles depend on the panel size, so ROIs, names and per-dose binnings are rebuilt
      // after a resize.
      SetRois();
      SetTraceNames();
      foreach (string doseLabel in dilutionSeries.Select(x => x.Label).ToList()) {
        SignalDetectionBinningRequest(doseLabel, new List<int> { channel });
      }

      // Channel indices here are dose indices 0..Count-1, not electrode channels.
      navPanelControl.UpdateChannels(GetCurrentChannels(), settings.DataSourceSettings.ConversionFactor);
    }

    public override void SetRois() {
      navPanelControl.ClearRois();
      SegmentedTimeRange segmentedTimeRange = settings.RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings[currentWell].SegmentedTimeRange;
      List<Rectangle> rectList = new List<Rectangle>();
      foreach (InfoDose item in dilutionSeries) {
        // Clips the well's segments to each dose; null means no segment falls inside that dose.
        SegmentedTimeRange relevant = segmentedTimeRange.GetTimeRangeWithin(item);
        if (relevant != null) {
          foreach (TimeRange range in relevant.GetSegments()) {
            rectList.Add(MakeRoiRectangle(range, dilutionSeries.IndexOf(item)));
          }
        }
      }
      navPanelControl.AddRois(rectList);
      // ROIs are drawn only when the segment mode is not Full.
      navPanelControl.ShowRois = settings.RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings[currentWell].SegmentMode != Branelor.Multiwell.Settings.RawData.TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.Full;
    }

    /// <summary>
    /// Maps a time range to pixels: x is the offset from the dose's start scaled by
    /// width/totalDuration, y is the dose's row band. Example: width 600, totalDuration 60000, dose
    /// From 5000, range 10000..25000 gives x 50..200; height 90 with 3 doses gives row 1 at y
    /// 30..60, so Rectangle(50, 30, 150, 30).
    /// </summary>
    Rectangle MakeRoiRectangle(TimeRange range, int doseIndex) {
      double multiplier = (double)navPanelControl.NavPanelWidth / totalDuration;
      int x = (int)((range.From - dilutionSeries.DoseAtIndex(doseIndex).From) * multiplier);
      int xEnd = (int)((range.To - dilutionSeries.DoseAtIndex(doseIndex).From) * multiplier);
      double heightMul = (double)navPanelControl.NavPanelHeight / dilutionSeries.Count;
      int y = (int)(doseIndex * heightMul);
      int yEnd = (int)((doseIndex + 1) * heightMul);
      return new Rectangle(x, y, xEnd - x, yEnd - y);
    }

    /// <summary>
    /// For the current dose this clears the chart, aligns its axis to the offset and requests that
    /// window from every dose; for any other dose it requests only that dose at the absolute
    /// timestamp.
    /// </summary>
    public override void SetStartTimeStamp(string dose, long timeStamp, bool justFromCache) {
      if (Dose.Label == dose) {
        fastLine.Traces.ClearData();
        fastLine.Markers.ClearMarkers();
        fastLine.Zoom.ResetZoomHistory(true);
        displayMeaTrace.ClearData();
        // Offset into the dose; here dose equals Dose.Label, so this is the offset within the
        // current dose.
        long relativeTimeStamp = timeStamp - dilutionSeries[dose].From;
        fastLine.SetXAxisMinimum(relativeTimeStamp + Dose.From);
        UpdateDisplayedTimeRangeFromTChart();
        if (relativeTimeStamp + Dose.From == Dose.From &&
            DisplayedTimeRange.From < Dose.From) {
          // there are some cases in which the axis is still before the start of the dose, so we moved it one tick
          relativeTimeStamp += tick;
          fastLine.SetXAxisMinimum(relativeTimeStamp + Dose.From);
          UpdateDisplayedTimeRangeFromTChart();
        }
        // The tile display works in offsets, not absolute times.
        displayMeaTrace.XMin = relativeTimeStamp;
        // Markers are added for the span from timeStamp up to the displayed end, using the axis
        // range set just above.
        AddStimulationMarkers(timeStamp);
        AddLedStimulationMarkers(timeStamp);
        foreach (InfoDose d in dilutionSeries) {
          // Same offset and width in each dose, e.g. offset 2000, width 1000, dose From 10000
          // requests 12000..13000.
          TimeRange reqTimeRange = new TimeRange(relativeTimeStamp + d.From, relativeTimeStamp + DisplayedTimeRange.Duration + d.From);
          SignalDataRequest(new DataRequestEventArgs(currentWell, d.Label, new List<int> { channel }, reqTimeRange, justFromCache));
        }
      }
      else {
        TimeRange reqTimeRange = new TimeRange(timeStamp, timeStamp + DisplayedTimeRange.Duration);
        SignalDataRequest(new DataRequestEventArgs(currentWell, dose, new List<int> { channel }, reqTimeRange, justFromCache));
      }
    }

    /// <summary>
    /// Each LED pulse starting inside the window yields a start marker plus a duration marker
    /// stretched to start + duration.
    /// </summary>
    void AddLedStimulationMarkers(long timeStamp) {
      foreach (InfoLed led in ledStimulationTimestamps.Keys) {
        if (ledStimulationTimestamps[led].Count > 0) {
          var relevantMarkers = ledStimulationTimestamps[led].Where(t => t.Item1 >= timeStamp && t.Item1 < DisplayedTimeRange.To);
          int startMarkerID = GetLedStartMarkerID(led);
          int durationMarkerID = GetLedDurationMarkerID(led);
          foreach ((long startTime, long duration) in relevantMarkers) {
            fastLine.Markers.AddMarker(startMarkerID, startTime);
            fastLine.Markers.AddMarker(durationMarkerID, startTime);
            fastLine.Markers.ExtendDuration(durationMarkerID, startTime + duration);
          }
        }
      }
    }

    void AddStimulationMarkers(long timeStamp) {
      if (stimulationTimestamps.Count > 0) {
        foreach (long ts in stimulationTimestamps.Where(t => t >= timeStamp && t < DisplayedTimeRange.To)) {
          fastLine.Markers.AddMarker(stimulationMarkerID, ts);
        }
      }
    }

    /// <summary>
    /// Only the current dose clears the chart and re-adds stimulation markers; the request is
    /// always served from cache and uses this view's channel.
    /// </summary>
    public override void UpdateSingleTrace(string dose, int chan, long timeStamp) {
      if (Dose.Label == dose) {
        fastLine.Traces.ClearData();
        fastLine.Markers.ClearMarkers();
        if (stimulationTimestamps.Count > 0) {
          foreach (long ts in stimulationTimestamps.Where(t => t >= timeStamp && t < DisplayedTimeRange.To)) {
            fastLine.Markers.AddMarker(stimulationMarkerID, ts);
          }
        }
      }
      TimeRange reqTimeRange = new TimeRange(timeStamp, timeStamp + DisplayedTimeRange.Duration);
      SignalDataRequest(new DataRequestEventArgs(currentWell, dose, new List<int> { channel }, reqTimeRange, true));
    }

    /// <summary>
    /// Acts only once the drag ends; the flag says whether the dragged line belongs to the current
    /// dose index.
    /// </summary>
    protected override void OnThresholdLineDragged(ColorLineTool.LinePositionEventArgs e) {
      if (e.Finished) {
        SignalThresholdDragged(channel, e.ID == CurrentChannel, e.Position);
        fastLine.TChart.Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// A chunk is kept when its dose-relative span matches the displayed window's span relative to
    /// the current dose. Example: Dose.From 5000 and display 7000..8000 give 2000..3000; a chunk
    /// from a dose at 20000 spanning 22000..23000 also gives 2000..3000 and is kept.
    /// </summary>
    public override void AddRequestedData(string dose, int chan, DataChunk<int> data) {
      long relativeTimeStamp = data.TimeStamp - dilutionSeries[dose].From;
      long relativeEndTimeStamp = relativeTimeStamp + data.Data.Length * tick;
      long compareTimeStamp = DisplayedTimeRange.From - Dose.From;
      long compareEndTimeStamp = DisplayedTimeRange.To - Dose.From;
      if (relativeTimeStamp != compareTimeStamp ||
          relativeEndTimeStamp != compareEndTimeStamp) {
        // Mismatching chunks survive only if they start at lastNavFrom or end exactly at their
        // dose's end; all others are dropped as stale.
        if (data.TimeStamp != lastNavFrom && data.TimeStamp + data.Data.Length * tick != dilutionSeries[dose].To) {
          return;
        }
      }
      // CurrentChannel holds the selected dose index, so only that dose's data reaches the line
      // chart, at absolute time.
      if (dose == dilutionSeries.DoseAtIndex(CurrentChannel).Label) {
        fastLine.AddData(0, data.TimeStamp, data.Data);
      }
      // Every kept chunk is drawn in its dose's tile at the relative offset.
      displayMeaTrace.AddContinuousData(dilutionSeries.IndexOf(dose), data.Data, relativeTimeStamp);
    }

    public override void AddDetectionTimestamps(string dose, int chan, List<long> timeStamps) {
      foreach (long ts in timeStamps) {
        if (dose == Dose.Label) {
          fastLine.Markers.AddMarker(detectionMarkerID, ts);
        }
        // Tile markers are shifted to dose-relative time; chart markers stay absolute.
        displayMeaTrace.NewMarker(dilutionSeries.IndexOf(dose), ts - dilutionSeries[dose].From);
      }
    }

    public override void AddDurationMarkers(string dose, int chan, List<TimeRange> durations) {
      for (int i = 0; i < durations.Count; i++) {
        TimeRange range = durations[i];
        if (dose == Dose.Label) {
          // Touching or overlapping ranges merge into one marker: e.g. 0-10, 10-20, 25-30 produce
          // one marker 0..20 and one 25..30.
          if (i == 0 || durations[i - 1].To < range.From) {
            fastLine.Markers.AddMarker(durationMarkerID, range.From);
          }
          fastLine.Markers.ExtendDuration(durationMarkerID, range.To);
        }
        displayMeaTrace.NewDuration(dilutionSeries.IndexOf(dose), range.From - dilutionSeries[dose].From, range.To - dilutionSeries[dose].From);
      }
    }

    /// <summary>
    /// Same merging as duration markers, on the area marker and tile areas.
    /// </summary>
    public override void AddAreaMarkers(string dose, int chan, List<TimeRange> durations) {
      for (int i = 0; i < durations.Count; i++) {
        TimeRange range = durations[i];
        if (dose == Dose.Label) {
          if (i == 0 || durations[i - 1].To < range.From) {
            fastLine.Markers.AddMarker(areaMarkerID, range.From);
          }
          fastLine.Markers.ExtendDuration(areaMarkerID, range.To);
        }
        displayMeaTrace.NewArea(dilutionSeries.IndexOf(dose), range.From - dilutionSeries[dose].From, range.To - dilutionSeries[dose].From);
      }
    }

    /// <summary>
    /// Clears detection and duration markers on the chart, and the dose's tile markers.
    /// </summary>
    public override void ClearDetectionTimestamps(string dose, int chan) {
      if (dose == Dose.Label) {
        fastLine.Markers.ClearMarker(detectionMarkerID);
        fastLine.Markers.ClearMarker(durationMarkerID);
      }
      displayMeaTrace.ClearMarker(dilutionSeries.IndexOf(dose));
    }

    /// <summary>
    /// Builds a grid of 100-pixel tiles, one per dose. Example: 3 doses give columns min(4, 4) = 4,
    /// rows 3/4 + 1 = 1, toColumns 1, so the display is 300 by 100.
    /// </summary>
    protected override void MakeDisplayLayout(InfoWell well) {
      layoutSettings = new Dictionary<int, ChannelSettings>();
      int columns = Math.Min(4, dilutionSeries.Count + 1);
      int rows = dilutionSeries.Count / columns + 1;
      int toColumns = rows == 1 ? 1 : rows - 1;
      displayMeaTrace.SetGridLayout(columns, rows, 100 * (columns - 1), 100 * toColumns);
      displayMeaTrace.Width = 100 * (columns - 1);
      displayMeaTrace.Height = 100 * toColumns;
      for (int i = 0; i < dilutionSeries.Count; i++) {
        InfoDose dose = dilutionSeries.DoseAtIndex(i);
        // Tile i sits at column i % columns and row i / columns.
        displayMeaTrace.AddChannel(i, dose.Label, (i % columns) * 100, (i / columns) * 100);
        displayMeaTrace.SetConversionFactor(i, conversionFactor);
        displayMeaTrace.SetTick(i, tick);
        displayMeaTrace.SetChannelLabel(i, dose.Label);
      }
    }

    protected override List<int> GetCurrentChannels() {
      return Enumerable.Range(0, dilutionSeries.Count).ToList();
    }

    /// <summary>
    /// Only relative-duration binnings are used; the redraw is throttled by updateCount and skipped
    /// while the view is not Active.
    /// </summary>
    public override void UpdateChannelBinning(string dose, int chan, Binning binning, bool isRelativeDuration) {
      if (!isRelativeDuration) {
        return;
      }
      navPanelControl.UpdateRawDataBinning(dilutionSeries.IndexOf(dose), binning);
      updateCount++;
      updateCount %= 200;
      if (updateCount == 0 && Active) {
        UpdateNavDisplay(dilutionSeries.IndexOf(dose));
      }
    }

    /// <summary>
    /// Timestamps are shifted to dose-relative time and binned against a dose spanning
    /// 0..totalDuration, so every row shares one time axis.
    /// </summary>
    public override void MakeNavigationRaster(string dose, int chan, List<long> timeStamps, int binCount) {
      InfoDose zeroedDose = new InfoDose(Dose.Label, Dose.DoseInPicoMole);
      zeroedDose.SetTimeRange(new TimeRange(0, totalDuration));
      EventBinning binning = new EventBinning(currentWell, dilutionSeries.IndexOf(dose), binCount, tick, zeroedDose);
      if (timeStamps.Count > 0) {
        timeStamps = timeStamps.Select(x => x - dilutionSeries[dose].From).ToList();
      }
      binning.Add(timeStamps);
      navPanelControl.UpdateEventBinning(dilutionSeries.IndexOf(dose), binning.GetAll());
    }

    public override void MakeStimulationRaster(string dose, int chan, List<long> timeStamps, int binCount) {
      InfoDose zeroedDose = new InfoDose(Dose.Label, Dose.DoseInPicoMole);
      zeroedDose.SetTimeRange(new TimeRange(0, totalDuration));
      EventBinning binning = new EventBinning(currentWell, dilutionSeries.IndexOf(dose), binCount, tick, zeroedDose);
      if (timeStamps.Count > 0) {
        timeStamps = timeStamps.Select(x => x - dilutionSeries[dose].From).ToList();
      }
      binning.Add(timeStamps);
      navPanelControl.UpdateStimulationBinning(dilutionSeries.IndexOf(dose), binning.GetAll());
    }

    public override void MakeLedStimulationRaster(string dose, int chan, Dictionary<int, List<long>> timeStamps, int binCount, InfoLedStimulator stimulator) {
      InfoDose zeroedDose = new InfoDose(Dose.Label, Dose.DoseInPicoMole);
      zeroedDose.SetTimeRange(new TimeRange(0, totalDuration));
      Dictionary<int, (Color, Binning)> wavelengthTimeStamps = new Dictionary<int, (Color, Binning)>();
      // Keys are copied because the loop replaces the caller's lists with shifted ones in the same
      // dictionary.
      foreach (int wavelength in timeStamps.Keys.ToList()) {
        EventBinning binning = new EventBinning(currentWell, dilutionSeries.IndexOf(dose), binCount, tick, zeroedDose);
        if (timeStamps.Count > 0) {
          timeStamps[wavelength] = timeStamps[wavelength].Select(x => x - dilutionSeries[dose].From).ToList();
        }
        binning.Add(timeStamps[wavelength]);
        // Each wavelength gets its own binning, paired with the colour of its LED.
        wavelengthTimeStamps.Add(wavelength, (SettingsDialogs.LedColorCreator.GetLedColor(stimulator.GetLedInfo(wavelength)), binning.GetAll()));
      }
      navPanelControl.UpdateLedStimulationBinning(dilutionSeries.IndexOf(dose), wavelengthTimeStamps);
    }

    /// <summary>
    /// Both ends of each range are shifted to dose-relative time before binning.
    /// </summary>
    public override void MakeDurationRaster(string dose, int chan, List<TimeRange> durations, int binCount) {
      InfoDose zeroedDose = new InfoDose(Dose.Label, Dose.DoseInPicoMole);
      zeroedDose.SetTimeRange(new TimeRange(0, totalDuration));
      DurationBinning binning = new DurationBinning(currentWell, dilutionSeries.IndexOf(dose), binCount, tick, zeroedDose);
      if (durations.Count > 0) {
        durations = durations.Select(x => new TimeRange(x.From - dilutionSeries[dose].From, x.To - dilutionSeries[dose].From)).ToList();
      }
      binning.Add(durations);
      navPanelControl.UpdateDurationBinning(dilutionSeries.IndexOf(dose), binning.GetAll());
    }

    /// <summary>
    /// Same as the duration raster, sent to the area row of the dose.
    /// </summary>
    public override void MakeAreaRaster(string dose, int chan, List<TimeRange> durations, int binCount) {
      InfoDose zeroedDose = new InfoDose(Dose.Label, Dose.DoseInPicoMole);
      zeroedDose.SetTimeRange(new TimeRange(0, totalDuration));
      DurationBinning binning = new DurationBinning(currentWell, dilutionSeries.IndexOf(dose), binCount, tick, zeroedDose);
      if (durations.Count > 0) {
        durations = durations.Select(x => new TimeRange(x.From - dilutionSeries[dose].From, x.To - dilutionSeries[dose].From)).ToList();
      }
      binning.Add(durations);
      navPanelControl.UpdateAreaBinning(dilutionSeries.IndexOf(dose), binning.GetAll());
    }

    /// <summary>
    /// A selected tile becomes the current dose. The offset is taken before Dose changes, since it
    /// needs the old start: old From 5000 with display at 7000 gives 2000, and a new dose at 20000
    /// restarts at 22000.
    /// </summary>
    protected override void OnMeaTracesChannelClicked(object sender, MeaTraces.ChannelClickedEventArgs e) {      
      if (e.State == MeaTraces.enState.Select) {
        CurrentChannel = e.ChannelID;
        string newDose = dilutionSeries.DoseAtIndex(CurrentChannel).Label;
        fastLine.Annotations.RemoveAnnotations();
        fastLine.Annotations.AddAnnotation(0, newDose, 0);

        // The reload happens only once the chart has an x unit factor and a nonzero tick.
        if (fastLine.Settings.XAxisUnitFactor > 0 && tick != 0) {
          long relTimeStamp = DisplayedTimeRange.From - Dose.From;
          fastLine.Traces.ClearData();
          fastLine.Markers.ClearMarkers();
          fastLine.Zoom.ResetZoomHistory(true);
          Dose = dilutionSeries.DoseAtIndex(e.ChannelID);
          SetStartTimeStamp(Dose.Label, relTimeStamp + Dose.From, true);
        }
        // Threshold requests are sent only in the Neuro application.
        if (settings.Application == MultiwellSettings.enApplication.Neuro) {
          SignalThresholdRequest(channel);
        }

        // The electrode lookup uses the fixed channel, not the selected dose index.
        InfoElectrode electrode = settings.Plate.GetElectrode(channel);
        if (electrode is object) {
          SignalChannelSelection(currentWell, Dose.Label, electrode.Label);
        }
      }
    }

    protected override void UpdateXAxis(long newSpan, long newFrom) {
      // Chart notifications are off only while the span is set, then restored before the reload.
      fastLine.Settings.Notify = false;
      fastLine.XSpan(newSpan);
      fastLine.Settings.Notify = true;
      displayMeaTrace.XRange = newSpan;
      // Stored before the reload because AddRequestedData accepts chunks that start at
      // lastNavFrom.
      lastNavFrom = newFrom;
      SetStartTimeStamp(Dose.Label, newFrom, true);
    }

    /// <summary>
    /// Highlights the dose's tile without changing Dose or the chart.
    /// </summary>
    public void SetCurrentDose(string dose) {
      displayMeaTrace.SetSelected(dilutionSeries.IndexOf(dose), true);
    }

  }
}
