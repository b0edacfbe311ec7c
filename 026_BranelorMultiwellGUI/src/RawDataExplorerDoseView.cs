/*
 * Shows one well's raw data for a single dose in three linked displays: a navigation panel
 * spanning the whole dose with ROI rectangles and binned rasters, a detail chart (fastLine) for
 * CurrentChannel, and a grid of traces (displayMeaTrace) for every recording channel of the well.
 * Choosing a start time clears both trace displays, redraws the stimulation markers for the
 * visible range and raises a data request. The replies arrive through AddRequestedData and the
 * marker methods, which feed the detail chart only for CurrentChannel but the grid for any
 * channel. MakeDisplayLayout fills channelMap and layoutSettings, which the grid needs before it
 * can place channels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Branelor.MeaTrace;
using static Branelor.MeaTrace.MeaTraces;
using Branelor.MeaTraceAndTChart;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using Branelor.Multiwell.RawData;
using Branelor.TChart.FastLine;
using static Branelor.TChart.FastLine.ColorLineTool;
using GalmeNex;

namespace Branelor.Multiwell.GUI
{
    public class RawDataExplorerDoseView : RawDataExplorerView
    {
        /// <summary>
        /// Counts raw-data binning updates modulo 500, so the navigation display is redrawn only on
        /// every 500th update.
        /// </summary>
        private int updateCount;
        /// <summary>
        /// Maps hardware channel ID to electrode ID; ResetDisplay rebuilds it from the well's
        /// recording electrodes.
        /// </summary>
        private Dictionary<int, int> channelMap = new Dictionary<int, int>();

        /// <summary>
        /// totalDuration holds the dose span in timestamp units; MakeRoiRectangle divides by it to
        /// turn times into navigation-panel pixels.
        /// </summary>
        public RawDataExplorerDoseView(WellIdentifier well, InfoDose dose, AnalyzerSettings settings, DilutionSeries series) : base(well, dose, settings, series)
        {
            navPanelControl.SetTraceNameWidth(25);
            totalDuration = dose.To - dose.From;
        }
        /// <summary>
        /// Labels come in the order of the well's recording electrodes; with no electrodes the
        /// panel keeps its previous names.
        /// </summary>
        protected override void SetTraceNames()
        {
            List<string> traceNames = settings.Plate.Wells[currentWell.ID].RecordingElectrodes.Select(x => x.Label).ToList();
            if (traceNames.Count > 0)
            {
                navPanelControl.SetTraceNames(traceNames);
            }
        }
        /// <summary>
        /// Only a Select click acts. The detail chart is reloaded at the same window start from
        /// cache, and only once the axis unit factor and tick are usable. Threshold data is
        /// requested only in the Neuro application.
        /// </summary>
        protected override void OnMeaTracesChannelClicked(object sender, ChannelClickedEventArgs e)
        {
            if (e.State == enState.Select)
            {
                CurrentChannel = e.ChannelID;
                string ch = settings.Plate.GetElectrode(e.ChannelID).Label;
                fastLine.Annotations.RemoveAnnotations();
                fastLine.Annotations.AddAnnotation(0, ch, AnnotationTool.enAnnotationPosition.BottomLeft);
                if (fastLine.Settings.XAxisUnitFactor > 0 && tick != 0)
                {
                    // Read before clearing, so the new channel is shown over the window the user
                    // was already looking at.
                    long lastStart = DisplayedTimeRange.From;
                    fastLine.Traces.ClearData();
                    fastLine.Markers.ClearMarkers();

                    fastLine.Zoom.ResetZoomHistory(true);

                    SetStartTimeStamp(Dose.Label, lastStart, true);
                }
                if (settings.Application == MultiwellSettings.enApplication.Neuro)
                {
                    SignalThresholdRequest(CurrentChannel);
                }
                SignalChannelSelection(currentWell, Dose.Label, ch);
            }
        }
        /// <summary>
        /// ROI rectangles depend on the panel width, so a resize has to rebuild them, and also the
        /// trace names and the detection binning for every channel.
        /// </summary>
        protected override void OnNavSizeChanged(object sender, EventArgs e)
        {
            SetNavWindowStart(lastNavFrom);
            SetRois();
            SetTraceNames();

            SignalDetectionBinningRequest(Dose.Label, GetCurrentChannels());
            navPanelControl.UpdateChannels(GetCurrentChannels(), settings.DataSourceSettings.ConversionFactor);
        }

        /// <summary>
        /// If the well's segments have no part inside this dose, the method returns early and
        /// leaves ShowRois at its previous value. Otherwise ROIs are shown unless the segment mode
        /// is Full.
        /// </summary>
        public override void SetRois()
        {
            navPanelControl.ClearRois();

            var segmentedTimeRange = settings.RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings[currentWell].SegmentedTimeRange;
            var rois = new List<Rectangle>();

            SegmentedTimeRange doseSegments = segmentedTimeRange.GetTimeRangeWithin(Dose);
            if (doseSegments == null)
            {
                return;
            }
            foreach (var segment in doseSegments.GetSegments())
            {
                rois.Add(MakeRoiRectangle(segment));
            }

            navPanelControl.AddRois(rois);

            navPanelControl.ShowRois = settings.RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings[currentWell].SegmentMode != Branelor.Multiwell.Settings.RawData.TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.Full;
        }
        /// <summary>
        /// Example: a panel 800 wide and a dose from 1000 to 101000 give factor 0.008, so a segment
        /// from 26000 to 51000 maps to x 200 through 400. The rectangle is inset by one pixel at
        /// top and bottom, and the casts truncate toward zero.
        /// </summary>
        private Rectangle MakeRoiRectangle(TimeRange range)
        {
            double factor = (double)navPanelControl.NavPanelWidth / totalDuration;
            int xStart = (int)((range.From - Dose.From) * factor);
            int xEnd = (int)((range.To - Dose.From) * factor);

            return new Rectangle(xStart, 1, xEnd - xStart, navPanelControl.NavPanelHeight - 2);
        }
        /// <summary>
        /// The order matters here: the x minimum is set first and DisplayedTimeRange is read back
        /// from the chart, because the marker filters and the data request both use its To value.
        /// </summary>
        public override void SetStartTimeStamp(string dose, long timeStamp, bool justFromCache)
        {
            fastLine.Traces.ClearData();
            fastLine.Markers.ClearMarkers();
            fastLine.Zoom.ResetZoomHistory(true);
            displayMeaTrace.ClearData();

            fastLine.SetXAxisMinimum(timeStamp);
            UpdateDisplayedTimeRangeFromTChart();

            // When the window is asked to start at the dose start but the chart shows time before
            // it, the start moves one tick into the dose and the range is read again.
            if(timeStamp == Dose.From && DisplayedTimeRange.From < Dose.From)
            {
                timeStamp = Dose.From + tick;
                fastLine.SetXAxisMinimum(timeStamp);
                UpdateDisplayedTimeRangeFromTChart();
            }

            displayMeaTrace.XMin = timeStamp;
            AddStimulationMarkers(timeStamp);
            AddLedStimulationMarkers(timeStamp);

            List<int> channels = GetCurrentChannels();
            SignalDataRequest(new DataRequestEventArgs(currentWell, Dose.Label, channels, DisplayedTimeRange, justFromCache));                
        }
        /// <summary>
        /// A pulse is selected only by its start, in the half-open range from timeStamp to
        /// DisplayedTimeRange.To. Its duration marker may therefore reach past the right edge of
        /// the window.
        /// </summary>
        private void AddLedStimulationMarkers(long timeStamp)
        {
            foreach (InfoLed led in ledStimulationTimestamps.Keys)
            {
                if (ledStimulationTimestamps[led].Count > 0)
                {
                    var filteredLedStimulations = ledStimulationTimestamps[led].Where(t => t.Item1 >= timeStamp && t.Item1 < DisplayedTimeRange.To);
                    int startMarkerID = GetLedStartMarkerID(led);
                    int durationMarkerID = GetLedDurationMarkerID(led);
                    foreach ((long startTS, long duration) in filteredLedStimulations)
                    {
                        fastLine.Markers.AddMarker(startMarkerID, startTS);
                        fastLine.Markers.AddMarker(durationMarkerID, startTS);
                        fastLine.Markers.ExtendDuration(durationMarkerID, startTS + duration);
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same half-open range as the LED markers: a stimulus exactly at
        /// DisplayedTimeRange.To is left out.
        /// </summary>
        private void AddStimulationMarkers(long timeStamp)
        {
            if (stimulationTimestamps.Count > 0)
            {
                foreach (long t in stimulationTimestamps.Where(t => t >= timeStamp && t < DisplayedTimeRange.To))
                {
                    fastLine.Markers.AddMarker(stimulationMarkerID, t);
                }
            }
        }
        /// <summary>
        /// Chart data and markers are cleared only when the channel is the one in the detail chart.
        /// The request is cache-only and always covers the displayed range, whatever timeStamp
        /// says.
        /// </summary>
        public override void UpdateSingleTrace(string dose, int channel, long timeStamp)
        {
            if (channel == CurrentChannel)
            {
                fastLine.Traces.ClearData();
                fastLine.Markers.ClearMarkers();
                AddStimulationMarkers(timeStamp);
                AddLedStimulationMarkers(timeStamp);
            }

            SignalDataRequest(new DataRequestEventArgs(currentWell, Dose.Label, new List<int> { channel }, DisplayedTimeRange, true));
        }
        /// <summary>
        /// Acts only when the drag ends. The second argument tells whether the dragged line belongs
        /// to the current channel.
        /// </summary>
        protected override void OnThresholdLineDragged(LinePositionEventArgs e)
        {
            if (e.Finished)
            {
                SignalThresholdDragged(CurrentChannel, e.ID == CurrentChannel, e.Position);
                fastLine.TChart.Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// maxX and maxY start at 0, so they are the largest electrode coordinates, never below 0.
        /// ResetDisplay replaces layoutSettings with its own build, which also supplies a name when
        /// the label is empty.
        /// </summary>
        protected override void MakeDisplayLayout(InfoWell well)
        {
            layoutSettings = new Dictionary<int, ChannelSettings>();
            int maxX = 0;
            int maxY = 0;

            foreach (InfoElectrode electrode in well.RecordingElectrodes)
            {
                ChannelSettings setting = new ChannelSettings();
                setting.DisplayGridColumn = electrode.GridLocation.X;
                setting.DisplayGridRow = electrode.GridLocation.Y;
                setting.ElectrodeX = electrode.Location.X;
                setting.ElectrodeY = electrode.Location.Y;
                setting.ElectrodeZ = 0;
                setting.ID = electrode.ID;
                setting.Name = electrode.Label;

                layoutSettings.Add(electrode.ID, setting);

                if (electrode.Location.X > maxX)
                {
                    maxX = electrode.Location.X;
                }
                if (electrode.Location.Y > maxY)
                {
                    maxY = electrode.Location.Y;
                }
            }
            displayMeaTrace.SetGridLayout(well.ElectrodeGridColumns, well.ElectrodeGridRows, maxX, maxY);
            displayMeaTrace.ClearSelectedGridElements();

            ResetDisplay(well);
            UpdateMeaTraceForNewChannelMap();
        }
        /// <summary>
        /// Adds a grid channel for each mapped electrode that has layout settings. It then clears
        /// every selection and selects the top-left electrode's channel, so exactly one channel is
        /// selected when a match exists and none otherwise.
        /// </summary>
        private void UpdateMeaTraceForNewChannelMap()
        {
            int topLeft = GetTopLeftChID();
            int meaTraceChID = -1;
            foreach (int chID in channelMap.Keys)
            {
                int elID = channelMap[chID];
                if (layoutSettings.ContainsKey(elID))
                {
                    displayMeaTrace.AddChannel(chID, layoutSettings[elID].Name, layoutSettings[elID].ElectrodeX, layoutSettings[elID].ElectrodeY);
                }
                if (elID == topLeft)
                {
                    meaTraceChID = chID;
                }
            }
            displayMeaTrace.SetTick(tick);
            displayMeaTrace.SetConversionFactor(conversionFactor);

            foreach (int chID in channelMap.Keys)
            {
                displayMeaTrace.SetSelected(chID, false);
            }
            if (meaTraceChID != -1)
            {
                displayMeaTrace.SetSelected(meaTraceChID, true);
            }
        }
        /// <summary>
        /// Picks the lowest grid row and, within that row, the lowest column. Example: electrodes
        /// at (row 0, column 2) and (row 0, column 1) give the second one. If two share a cell, the
        /// first in enumeration order wins. An empty layout returns 0.
        /// </summary>
        private int GetTopLeftChID()
        {
            ChannelSettings topLeft = new ChannelSettings();
            topLeft.DisplayGridRow = int.MaxValue;
            topLeft.DisplayGridColumn = int.MaxValue;
            int topLeftElID = 0;
            foreach (KeyValuePair<int, ChannelSettings> kv in layoutSettings)
            {
                if (kv.Value.DisplayGridRow < topLeft.DisplayGridRow)
                {
                    topLeft = kv.Value;
                    topLeftElID = kv.Key;
                }
                else if (kv.Value.DisplayGridRow == topLeft.DisplayGridRow && kv.Value.DisplayGridColumn < topLeft.DisplayGridColumn)
                {
                    topLeft = kv.Value;
                    topLeftElID = kv.Key;
                }
            }
            return topLeftElID;
        }
        /// <summary>
        /// Dictionary.Add throws if two electrodes share a channel ID or an electrode ID. A missing
        /// label becomes column+1 joined to row+1, so column 2, row 0 gives "31".
        /// </summary>
        private void ResetDisplay(InfoWell well)
        {
            channelMap = new Dictionary<int, int>();
            layoutSettings = new Dictionary<int, ChannelSettings>();

            foreach (InfoElectrode electrode in well.RecordingElectrodes)
            {
                channelMap.Add(electrode.ChannelID, electrode.ID);

                ChannelSettings setting = new ChannelSettings();
                setting.DisplayGridColumn = electrode.GridLocation.X;
                setting.DisplayGridRow = electrode.GridLocation.Y;
                setting.ElectrodeX = electrode.Location.X;
                setting.ElectrodeY = electrode.Location.Y;
                setting.ElectrodeZ = 0;
                setting.ID = electrode.ID;
                setting.Name = string.IsNullOrEmpty(electrode.Label) ? (setting.DisplayGridColumn + 1).ToString() + (setting.DisplayGridRow + 1).ToString() : electrode.Label;

                layoutSettings.Add(electrode.ID, setting);
            }
        }
        /// <summary>
        /// These are the hardware channel IDs of the well's recording electrodes in settings order,
        /// the same IDs that channelMap uses as keys.
        /// </summary>
        protected override List<int> GetCurrentChannels()
        {
            return settings.Plate.Wells[currentWell.ID].RecordingElectrodes.Select(x => x.ChannelID).ToList();
        }

        /// <summary>
        /// Relative-duration binnings are ignored here. Example: the counter reaches 0 again on the
        /// 500th call, and only then is the navigation display redrawn, and only if the view is
        /// Active.
        /// </summary>
        public override void UpdateChannelBinning(string dose, int channel, Binning binning, bool isRelativeDuration)
        {
            if (isRelativeDuration)
            {
                return;
            }
            navPanelControl.UpdateRawDataBinning(channel, binning);
            ++updateCount;
            updateCount %= 500;

            if (updateCount == 0 && Active)
            {
                UpdateNavDisplay(channel);
            }
        }
        /// <summary>
        /// Bins the event timestamps across the dose into binCount bins for this channel's
        /// navigation raster.
        /// </summary>
        public override void MakeNavigationRaster(string dose, int channel, List<long> timeStamps, int binCount)
        {
            EventBinning binning = new EventBinning(currentWell, channel, binCount, tick, Dose);
            binning.Add(timeStamps);
            navPanelControl.UpdateEventBinning(channel, binning.GetAll());
        }
        public override void MakeStimulationRaster(string dose, int channel, List<long> timeStamps, int binCount)
        {
            EventBinning binning = new EventBinning(currentWell, channel, binCount, tick, Dose);
            binning.Add(timeStamps);
            navPanelControl.UpdateStimulationBinning(channel, binning.GetAll());
        }
        /// <summary>
        /// Each LED gets its own binning, coloured from the stimulator's information for that LED,
        /// and the whole set is handed to the panel in one call.
        /// </summary>
        public override void MakeLedStimulationRaster(string dose, int channel, Dictionary<int, List<long>> timeStamps, int binCount, InfoLedStimulator stimulator)
        {
            Dictionary<int, (Color, Binning)> binnings = new Dictionary<int, (Color, Binning)>();
            foreach (int ledID in timeStamps.Keys)
            {
                EventBinning binning = new EventBinning(currentWell, channel, binCount, tick, Dose);
                binning.Add(timeStamps[ledID]);
                binnings.Add(ledID, (LedColorCreator.GetLedColor(stimulator.GetLedInfo(ledID)), binning.GetAll()));
            }
            navPanelControl.UpdateLedStimulationBinning(channel, binnings);
        }

        /// <summary>
        /// Duration ranges are binned over the dose in the same way as events, but they are drawn
        /// as a duration raster.
        /// </summary>
        public override void MakeDurationRaster(string dose, int channel, List<TimeRange> durations, int binCount)
        {
            DurationBinning binning = new DurationBinning(currentWell, channel, binCount, tick, Dose);
            binning.Add(durations);
            navPanelControl.UpdateDurationBinning(channel, binning.GetAll());
        }
        /// <summary>
        /// Same binning as MakeDurationRaster, routed to the area raster.
        /// </summary>
        public override void MakeAreaRaster(string dose, int channel, List<TimeRange> durations, int binCount)
        {
            DurationBinning binning = new DurationBinning(currentWell, channel, binCount, tick, Dose);
            binning.Add(durations);
            navPanelControl.UpdateAreaBinning(channel, binning.GetAll());
        }
        /// <summary>
        /// Blue border of width 5; UnmarkAllChannels restores black width 1 on every current
        /// channel.
        /// </summary>
        public void MarkChannel(int channelID)
        {
            displayMeaTrace.SetChannelBorder(channelID, Utils.Colors.ControlIconBlue, 5);
        }
        public void UnmarkAllChannels()
        {
            foreach (int id in GetCurrentChannels())
            {
                displayMeaTrace.SetChannelBorder(id, Color.Black, 1);
            }
        }
        public void SetCurrentChannel(int channelID)
        {
            displayMeaTrace.SetSelected(channelID, true);
        }
        /// <summary>
        /// The end is derived from the sample count: start 5000, 100 samples and tick 50 give
        /// 10000. A chunk that does not match the displayed range exactly is still accepted if it
        /// starts at lastNavFrom.
        /// </summary>
        public override void AddRequestedData(string dose, int channel, DataStream.DataChunk<int> data)
        {
            long to = data.TimeStamp + data.Data.Length * tick;
            if (data.TimeStamp != DisplayedTimeRange.From || to != DisplayedTimeRange.To)
            {
                if (data.TimeStamp != lastNavFrom)
                {
                    return; // ignore for old data response
                }
            }
            if (channel == CurrentChannel)
            {
                fastLine.AddData(0, data.TimeStamp, data.Data);
            }
            displayMeaTrace.AddContinuousData<int>(channel, data.Data, data.TimeStamp);
        }

        public override void AddDetectionTimestamps(string dose, int channel, List<long> timeStamps)
        {
            // Markers reach the detail chart only for CurrentChannel, but the grid gets every
            // channel. The grid is redrawn once after the loop.
            foreach (long timeStamp in timeStamps)
            {
                if (channel == CurrentChannel)
                {
                    fastLine.Markers.AddMarker(detectionMarkerID, timeStamp);
                }
                displayMeaTrace.NewMarker(channel, timeStamp);
            }
            displayMeaTrace.UpdateDisplay(channel);
        }
        /// <summary>
        /// A new chart marker starts only where a gap follows the previous range. Touching or
        /// overlapping ranges extend the open marker, so they form one band.
        /// </summary>
        public override void AddDurationMarkers(string dose, int channel, List<TimeRange> durations)
        {
            for (int i = 0; i < durations.Count; i++)
            {
                TimeRange range = durations[i];
                if (channel == CurrentChannel)
                {
                    if (i == 0 || durations[i - 1].To < range.From) // we need to add a marker at segment start
                    {
                        fastLine.Markers.AddMarker(durationMarkerID, range.From);
                    }
                    fastLine.Markers.ExtendDuration(durationMarkerID, range.To);
                }
                displayMeaTrace.NewDuration(channel, range.From, range.To);
            }
            displayMeaTrace.UpdateDisplay(channel);
        }
        /// <summary>
        /// Mirrors AddDurationMarkers with the area marker ID and the grid's area entries.
        /// </summary>
        public override void AddAreaMarkers(string dose, int channel, List<TimeRange> durations)
        {
            for (int i = 0; i < durations.Count; i++)
            {
                TimeRange range = durations[i];
                if (channel == CurrentChannel)
                {
                    if (i == 0 || durations[i - 1].To < range.From) // we need to add a marker at segment start
                    {
                        fastLine.Markers.AddMarker(areaMarkerID, range.From);
                    }
                    fastLine.Markers.ExtendDuration(areaMarkerID, range.To);
                }
                displayMeaTrace.NewArea(channel, range.From, range.To);
            }
            displayMeaTrace.UpdateDisplay(channel);
        }
        /// <summary>
        /// On the detail chart only the detection and duration markers are cleared; area and
        /// stimulation markers stay.
        /// </summary>
        public override void ClearDetectionTimestamps(string dose, int channel)
        {
            if (channel == CurrentChannel)
            {
                fastLine.Markers.ClearMarker(detectionMarkerID);
                fastLine.Markers.ClearMarker(durationMarkerID);
            }
            displayMeaTrace.ClearMarker(channel);
        }
    }
}
