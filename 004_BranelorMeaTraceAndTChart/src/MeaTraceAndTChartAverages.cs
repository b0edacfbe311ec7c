/*
 * Shows averaged signals per channel: the overview trace gets each channel's mean, and the chart
 * draws a black mean line for each selected channel, with a translucent mean ± standard deviation
 * band. Work stores the latest mean, std and timestamp per channel under a lock, and
 * UpdateTChartFromStorage replays them when traces are re-created. Each channel maps to a list of
 * chart trace IDs: three fixed slots (band low, band high, mean) followed by overlay traces. In
 * overlay mode, a channel's chart shows one trace per titled mean from AddTracesToOverlay.
 * EvtCheckBoxOverlayChecked asks the subscriber to supply that overlay data.
 */
using Branelor.DataStream;
using Branelor.MeaTrace;
using static Branelor.TChart.FastLine.AnnotationTool;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.MeaTraceAndTChart
{
    public class MeaTraceAndTChartAverages : MeaTraceAndTChartSegments
    {
        /// <summary>
        /// OverlayOnly creates no toolbar checkboxes, keeps the legend visible and makes
        /// IsOverlayActive always true; SingleAndOverlay adds the "Show Overlay" and "Show StdDev"
        /// checkboxes to switch views.
        /// </summary>
        public enum enOverlayMode
        {
            OverlayOnly,
            SingleAndOverlay
        }

        /// <summary>
        /// Indices into each channel's list in channelIDToTraceID; overlay trace IDs follow from
        /// index firstOverlayTrace (3) on.
        /// </summary>
        private const int meanMinusStdDevTrace = 0;
        private const int meanPlusStdDevTrace = 1;
        private const int meanTrace = 2;

        /// <summary>
        /// Static, so one lock serialises access to the stored dictionaries across every instance;
        /// Work writes them and UpdateTChartFromStorage and ClearStoredSegments use them.
        /// </summary>
        private static readonly object storageLock = new object();
        /// <summary>
        /// Latest segments per channel, kept even for unselected channels so a channel selected
        /// later can be drawn at once from storage.
        /// </summary>
        private Dictionary<int, int[]> storedMeans = new Dictionary<int, int[]>();
        private Dictionary<int, int[]> storedStds = new Dictionary<int, int[]>();
        private Dictionary<int, long> storedTimeStamps = new Dictionary<int, long>();
        private Dictionary<int, List<int>> channelIDToTraceID = new Dictionary<int, List<int>>();

        private int firstOverlayTrace = 3;
        /// <summary>
        /// Maps an overlay legend title to its trace ID; AddTracesToOverlay clears it first, so it
        /// holds the titles of the last overlay built.
        /// </summary>
        private Dictionary<string, int> overlayTraceIDs = new Dictionary<string, int>();

        private CheckBox cbShowOverlay;
        private CheckBox cbShowStdDev;

        /// <summary>
        /// Alpha 80 of 255 gives a translucent red for both band traces.
        /// </summary>
        private Color stdDevColor = Color.FromArgb(80, 255, 0, 0);

        public class CheckBoxStateEventArgs : EventArgs
        {
            public bool Checked { get; private set; }
            public List<int> Channels { get; private set; }
            public CheckBoxStateEventArgs(bool state, List<int> channels) { Checked = state; Channels = channels; }
        }

        public enOverlayMode OverlayMode { get; }
        public bool ShowMeanTraceInOverlay { get; set; }

        public event EventHandler<CheckBoxStateEventArgs> EvtCheckBoxOverlayChecked;

        /// <summary>
        /// NumberOfChannels is the stride of the trace ID scheme in AddIDsForChannelID, so it must
        /// be set before any channel is added. The checkboxes exist only in SingleAndOverlay mode;
        /// IsStdDevActive and IsOverlayActive test OverlayMode first so they never read them
        /// otherwise.
        /// </summary>
        public MeaTraceAndTChartAverages(enOverlayMode overlayMode)
            : base()
        {
            NumberOfChannels = 288;
            firstOverlayTrace = 3;
            ShowMeanTraceInOverlay = true;
            OverlayMode = overlayMode;
            if (OverlayMode == enOverlayMode.SingleAndOverlay)
            {
                InitializeOverlayCheckBox();
                InitializeStdDevCheckBox();
            }
            else
            {
                tChart.LegendVisible = true;
            }
        }

        #region Inititalialization of tChart
        private void InitializeOverlayCheckBox()
        {
            AddControlToTChartToolStrip(new ToolStripSeparator());
            cbShowOverlay = new CheckBox();
            cbShowOverlay.Checked = false;
            cbShowOverlay.Text = "Show Overlay";
            cbShowOverlay.BackColor = Color.Transparent;
            cbShowOverlay.Padding = new Padding(6, 3, 3, 3);
            cbShowOverlay.CheckedChanged += OnCheckBoxOverlayCheckedChanged;
            ToolStripControlHost cBoxHost = new ToolStripControlHost(cbShowOverlay);
            AddControlToTChartToolStrip(cBoxHost);
        }

        private void InitializeStdDevCheckBox()
        {
            AddControlToTChartToolStrip(new ToolStripSeparator());
            cbShowStdDev = new CheckBox();
            cbShowStdDev.Checked = true;
            cbShowStdDev.Text = "Show StdDev";
            cbShowStdDev.BackColor = Color.Transparent;
            cbShowStdDev.Padding = new Padding(6, 3, 3, 3);
            cbShowStdDev.CheckedChanged += OnCheckBoxStdDevCheckedChanged;
            ToolStripControlHost cBoxHost = new ToolStripControlHost(cbShowStdDev);
            AddControlToTChartToolStrip(cBoxHost);
        }
        #endregion Inititalialization of tChart

        /// <summary>
        /// Builds the three fixed IDs once per channel; an existing entry is left as is. Example
        /// for chID 5 with 288 channels: int.MinValue+5 (band low), int.MinValue+293 (band high),
        /// int.MinValue+581 (mean).
        /// </summary>
        private void AddIDsForChannelID(int id)
        {
            if (!channelIDToTraceID.ContainsKey(id))
            {
                var list = new List<int>();
                list.Add(int.MinValue + (id));
                list.Add(int.MinValue + NumberOfChannels + (id));
                list.Add(int.MinValue + (2 * NumberOfChannels) + (id));
                channelIDToTraceID.Add(id, list);
            }
        }

        #region AddRemoveTracesAndMarkers
        /// <summary>
        /// IDs must exist before the Add*Trace calls index the list. If Work already stored data
        /// for this channel, the new traces are filled from storage right away.
        /// </summary>
        protected override void AddChannelToTChart(int chID)
        {
            AddIDsForChannelID(chID);
            AddMeanMinusStdDevTrace(chID);
            AddMeanPlusStdDevTrace(chID);
            AddMeanTrace(chID);

            if (storedMeans.ContainsKey(chID))
            {
                UpdateTChartFromStorage(chID);
            }

            if (channelLabels.ContainsKey(chID))
            {
                tChart.Annotations.AddAnnotation(chID, channelLabels[chID], enAnnotationPosition.UpperRight);
            }
            tChart.Zoom.ResetZoomHistory(false);
        }

        private void AddMeanTrace(int chID)
        {
            int meanChannelID = channelIDToTraceID[chID][meanTrace];
            tChart.Traces.AddTrace(meanChannelID);
            tChart.Traces.SetTraceColor(meanChannelID, Color.Black);
            tChart.Traces.SetTraceWidth(meanChannelID, 2);
            tChart.Traces.SetTraceConversionFactor(meanChannelID, ConversionFactor);
            SetTraceLabel(chID, meanChannelID, "Mean");
        }

        private void AddMeanPlusStdDevTrace(int chID)
        {
            int meanPlusStdDevChannelID = channelIDToTraceID[chID][meanPlusStdDevTrace];
            AddStdDevTrace(meanPlusStdDevChannelID);
            SetTraceLabel(chID, meanPlusStdDevChannelID, "Mean + Std");
        }

        private void AddMeanMinusStdDevTrace(int chID)
        {
            int meanMinusStdDevChannelID = channelIDToTraceID[chID][meanMinusStdDevTrace];
            AddStdDevTrace(meanMinusStdDevChannelID);
            SetTraceLabel(chID, meanMinusStdDevChannelID, "Mean - Std");
        }

        /// <summary>
        /// Visibility follows IsStdDevActive, so in OverlayOnly mode the band traces are added
        /// hidden.
        /// </summary>
        private void AddStdDevTrace(int traceID)
        {
            tChart.Traces.AddTrace(traceID);
            tChart.Traces.SetTraceColor(traceID, stdDevColor);
            tChart.Traces.SetTraceWidth(traceID, 1);
            tChart.Traces.SetTraceConversionFactor(traceID, ConversionFactor);
            tChart.Traces.SetTraceVisibility(traceID, IsStdDevActive());
        }

        private bool IsStdDevActive()
        {
            return (OverlayMode == enOverlayMode.SingleAndOverlay && cbShowStdDev.Checked);
        }

        /// <summary>
        /// Drops the whole ID list, overlay IDs included, so a later AddChannelToTChart builds
        /// fresh fixed IDs.
        /// </summary>
        protected override void RemoveChannelFromTChart(int chID)
        {
            RemoveMeanStdDevTraces(chID);
            channelIDToTraceID.Remove(chID);
            tChart.Annotations.RemoveAnnotation(chID);
        }

        private void RemoveMeanStdDevTraces(int chID)
        {
            tChart.Traces.RemoveTrace(channelIDToTraceID[chID][meanTrace]);
            tChart.Traces.RemoveTrace(channelIDToTraceID[chID][meanMinusStdDevTrace]);
            tChart.Traces.RemoveTrace(channelIDToTraceID[chID][meanPlusStdDevTrace]);
        }

        private void AddMeanStdDevTraces(int chID)
        {
            AddMeanMinusStdDevTrace(chID);
            AddMeanPlusStdDevTrace(chID);
            AddMeanTrace(chID);
        }

        /// <summary>
        /// Rebuilds each selected channel's three traces and replots them from storage; markers are
        /// re-added afterwards so they are drawn beneath the traces.
        /// </summary>
        public override void ReAddTracesAndMarkers()
        {
            foreach (var chID in SelectedChannelIDs)
            {
                RemoveMeanStdDevTraces(chID);
                AddMeanStdDevTraces(chID);
                UpdateTChartFromStorage(chID);
                tChart.Markers.ReAddMarkerSeries(); //Traces always on top of markers
            }
        }
        #endregion AddRemoveTracesAndMarkers

        #region TraceSettings (Transparency, Width)
        /// <summary>
        /// Applies to every ID in the channel's list, overlay traces included; the dictionary
        /// indexer throws if the channel has no entry.
        /// </summary>
        public void SetTraceTransparency(int chID, int transparency)
        {
            foreach (var tchannelID in channelIDToTraceID[chID])
            {
                tChart.Traces.SetTraceTransparency(tchannelID, transparency);
            }
        }

        /// <summary>
        /// Unknown titles are ignored.
        /// </summary>
        public void SetTraceTransparency(string title, int transparency)
        {
            if (overlayTraceIDs.ContainsKey(title))
                tChart.Traces.SetTraceTransparency(overlayTraceIDs[title], transparency);
        }

        public void SetTraceWidth(int chID, int width)
        {
            foreach (var tchannelID in channelIDToTraceID[chID])
            {
                tChart.Traces.SetTraceWidth(tchannelID, width);
            }
        }

        public void SetTraceWidth(string title, int width)
        {
            if (overlayTraceIDs.ContainsKey(title))
                tChart.Traces.SetTraceWidth(overlayTraceIDs[title], width);
        }
        #endregion TraceSettings (Transparency, Width)

        #region CheckBoxControls
        /// <summary>
        /// The legend is shown only with the overlay, and the StdDev box is locked while the
        /// overlay is on. Titles are cleared before the event, so the handler starts from an empty
        /// overlay map.
        /// </summary>
        private void OnCheckBoxOverlayCheckedChanged(object sender, EventArgs e)
        {
            tChart.LegendVisible = cbShowOverlay.Checked;
            cbShowStdDev.Enabled = !cbShowOverlay.Checked;
            overlayTraceIDs.Clear();
            EvtCheckBoxOverlayChecked?.Invoke(this, new CheckBoxStateEventArgs(cbShowOverlay.Checked, selectedChannelIDs));
        }

        /// <summary>
        /// Called from worker threads: BeginInvoke re-runs this on the UI thread asynchronously. In
        /// OverlayOnly mode there is no checkbox, so nothing happens.
        /// </summary>
        public void SetOverlayCheckBoxEnabled(bool enabled)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetCheckBoxState(SetOverlayCheckBoxEnabled), enabled);
            }
            else
            {
                if (OverlayMode == enOverlayMode.SingleAndOverlay)
                    cbShowOverlay.Enabled = enabled;
            }
        }

        private delegate void DelegateSetCheckBoxState(bool enabled);

        /// <summary>
        /// Band traces can be missing from the chart, for example after AddTracesToOverlay removed
        /// all traces, so each is checked before its visibility is set.
        /// </summary>
        private void OnCheckBoxStdDevCheckedChanged(object sender, EventArgs e)
        {
            foreach (var chID in SelectedChannelIDs)
            {
                if (tChart.Traces.ContainsTrace(channelIDToTraceID[chID][meanMinusStdDevTrace]))
                    tChart.Traces.SetTraceVisibility(channelIDToTraceID[chID][meanMinusStdDevTrace], cbShowStdDev.Checked);
                if (tChart.Traces.ContainsTrace(channelIDToTraceID[chID][meanPlusStdDevTrace]))
                    tChart.Traces.SetTraceVisibility(channelIDToTraceID[chID][meanPlusStdDevTrace], cbShowStdDev.Checked);
            }
        }

        public void SetStdDevCheckBoxEnabled(bool enabled)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetCheckBoxState(SetStdDevCheckBoxEnabled), enabled);
            }
            else
            {
                if (OverlayMode == enOverlayMode.SingleAndOverlay)
                    cbShowStdDev.Enabled = enabled;
            }
        }
        #endregion CheckBoxControls

        #region OverlayMode
        /// <summary>
        /// Does nothing for a channel that has no ID list. Otherwise it removes every trace from
        /// the chart, then adds one trace per entry of means, labelled with its key and filled with
        /// that entry's segment for chID. Only the mean trace is then re-added on request; band
        /// traces are not.
        /// </summary>
        public override void AddTracesToOverlay(int chID, Dictionary<string, DataSegment<int>> means)
        {
            if (channelIDToTraceID.ContainsKey(chID))
            {
                overlayTraceIDs.Clear();
                tChart.Traces.RemoveTraces();
                if (channelIDToTraceID[chID].Count < 3)
                {
                    AddIDsForChannelID(chID);
                }
                foreach (var item in means)
                {
                    // The index of the next slot sets the ID. For chID 5, the first overlay trace
                    // lands at index 3: int.MinValue+3*288+5 = int.MinValue+869. The next lands at
                    // int.MinValue+1157.
                    var overlayChanID = (int.MinValue + (channelIDToTraceID[chID].Count * NumberOfChannels) + chID);
                    channelIDToTraceID[chID].Add(overlayChanID);
                    tChart.Traces.AddTrace(overlayChanID);
                    // A trace whose chart colour comes out black is recoloured so it is not
                    // confused with the black mean trace.
                    if (tChart.Settings.SettingsTrace[overlayChanID].Color == Color.Black)
                        tChart.Traces.SetTraceColor(overlayChanID, Color.DarkGoldenrod);
                    tChart.Traces.SetTraceWidth(overlayChanID, 1);
                    tChart.Traces.SetTraceConversionFactor(overlayChanID, ConversionFactor);
                    tChart.Traces.SetTraceLabel(overlayChanID, item.Key);
                    overlayTraceIDs.Add(item.Key, overlayChanID);
                    tChart.AddData(overlayChanID, item.Value.TimeStamp, item.Value.Segments[chID]);
                }
                // Data for the re-added mean trace comes from the UpdateTChartFromStorage call
                // below.
                if (ShowMeanTraceInOverlay)
                {
                    AddMeanTrace(chID);
                }
                UpdateTChartFromStorage(chID);
                tChart.LegendVisible = IsOverlayActive();
                tChart.Markers.ReAddMarkerSeries(); //Traces always on top of markers
            }
        }

        /// <summary>
        /// Removes overlay traces from the chart and trims the list back to its three fixed IDs;
        /// lists with three or fewer entries are left unchanged.
        /// </summary>
        protected override void RemoveOverlayTraces(int chID)
        {
            if (channelIDToTraceID.ContainsKey(chID))
            {
                for (int i = firstOverlayTrace; i < channelIDToTraceID[chID].Count; i++)
                {
                    tChart.Traces.RemoveTrace(channelIDToTraceID[chID][i]);
                }
                if (channelIDToTraceID[chID].Count > firstOverlayTrace)
                {
                    channelIDToTraceID[chID].RemoveRange(firstOverlayTrace, channelIDToTraceID[chID].Count - firstOverlayTrace);
                }
            }
        }

        /// <summary>
        /// In SingleAndOverlay mode this is the overlay checkbox state.
        /// </summary>
        public override bool IsOverlayActive()
        {
            return (OverlayMode == enOverlayMode.OverlayOnly || cbShowOverlay.Checked);
        }

        /// <summary>
        /// On select, the event lets the subscriber build the overlay for the current selection; on
        /// deselect, the channel's overlay traces are dropped.
        /// </summary>
        protected override void ChangeChannelSelection(int chID, MeaTraces.enState state)
        {
            base.ChangeChannelSelection(chID, state);
            if (state == MeaTraces.enState.Select)
            {
                EvtCheckBoxOverlayChecked?.Invoke(this, new CheckBoxStateEventArgs(IsOverlayActive(), selectedChannelIDs));
            }
            else if (state == MeaTraces.enState.Deselect)
            {
                RemoveOverlayTraces(chID);
            }
        }
        #endregion OverlayMode

        #region StorageAndUpdateTChart
        /// <summary>
        /// Rebuilds chart data from the last Work call. Band traces are filled whenever std is
        /// stored, even if it is all zeros. Without stored means nothing is sent.
        /// </summary>
        protected override void UpdateTChartFromStorage(int chID)
        {
            lock (storageLock)
            {
                var newDataDict = new Dictionary<int, int[]>();
                if (storedMeans.ContainsKey(chID))
                {
                    newDataDict.Add(channelIDToTraceID[chID][meanTrace], storedMeans[chID]);
                    if (storedStds.ContainsKey(chID))
                    {
                        // Zip pairs values by position and stops at the shorter array. Mean [10,
                        // 20] and std [2, 3] give [12, 23] here and [8, 17] on the next line.
                        newDataDict.Add(channelIDToTraceID[chID][meanPlusStdDevTrace], storedMeans[chID].Zip(storedStds[chID], (x, y) => x + y).ToArray());
                        newDataDict.Add(channelIDToTraceID[chID][meanMinusStdDevTrace], storedMeans[chID].Zip(storedStds[chID], (x, y) => x - y).ToArray());
                    }
                    tChart.AddDataDict(storedTimeStamps[chID], newDataDict);
                }
            }
        }

        /// <summary>
        /// Re-applies the three fixed trace labels so they pick up the new channel label;
        /// unselected channels have no traces to relabel.
        /// </summary>
        public override void SetLegendLabel(int chID, string label)
        {
            base.SetLegendLabel(chID, label);
            if (selectedChannelIDs.Contains(chID))
            {
                SetTraceLabel(chID, channelIDToTraceID[chID][meanTrace], "Mean");
                SetTraceLabel(chID, channelIDToTraceID[chID][meanPlusStdDevTrace], "Mean + Std");
                SetTraceLabel(chID, channelIDToTraceID[chID][meanMinusStdDevTrace], "Mean - Std");
            }
        }
        #endregion StorageAndUpdateTChart

        #region Work
        /// <summary>
        /// Writes one averaged result per channel: the overview always gets the mean. A selected
        /// channel has its three chart traces cleared and replotted. Drawing is suspended for the
        /// whole batch. std must contain every key of mean, because it is indexed with the same
        /// chID.
        /// </summary>
        public void Work(Dictionary<int, DataSegment<int>> mean, Dictionary<int, DataSegment<int>> std)
        {
            Suspend(false);
            foreach (var chID in mean.Keys) //@Attention: mean and std keys identical
            {
                displayMeaTrace.ClearData(chID);
                if (selectedChannelIDs.Contains(chID))
                {
                    var newDataDict = new Dictionary<int, int[]>();
                    tChart.Traces.ClearData(channelIDToTraceID[chID][meanTrace]);
                    tChart.Traces.ClearData(channelIDToTraceID[chID][meanPlusStdDevTrace]);
                    tChart.Traces.ClearData(channelIDToTraceID[chID][meanMinusStdDevTrace]);
                    newDataDict.Add(channelIDToTraceID[chID][meanTrace], mean[chID].Segments[chID]);
                    // If every std value is 0, no band data is added; the band traces were cleared
                    // above, so the band disappears.
                    if (std[chID].Segments[chID].Any(x => x != 0))
                    {
                        newDataDict.Add(channelIDToTraceID[chID][meanPlusStdDevTrace], mean[chID].Segments[chID].Zip(std[chID].Segments[chID], (x, y) => x + y).ToArray());
                        newDataDict.Add(channelIDToTraceID[chID][meanMinusStdDevTrace], mean[chID].Segments[chID].Zip(std[chID].Segments[chID], (x, y) => x - y).ToArray());
                    }
                    tChart.AddDataDict(mean[chID].TimeStamp, newDataDict);
                }
                displayMeaTrace.AddContinuousData(chID, mean[chID].Segments[chID], mean[chID].TimeStamp);
                // Storage is updated for every channel, selected or not, so later selection or
                // ReAddTracesAndMarkers can redraw it.
                lock (storageLock)
                {
                    storedMeans[chID] = mean[chID].Segments[chID];
                    storedStds[chID] = std[chID].Segments[chID];
                    storedTimeStamps[chID] = mean[chID].TimeStamp;
                }
            }
            Resume(false);
        }
        #endregion Work

        public override void ClearStoredSegments()
        {
            lock (storageLock)
            {
                storedMeans.Clear();
                storedStds.Clear();
                storedTimeStamps.Clear();
            }
        }

        protected override int GetTraceIDForChannel(int chID)
        {
            if(channelIDToTraceID.ContainsKey(chID))
                return channelIDToTraceID[chID][meanTrace]; //mean -> for summary lists
            else
                return chID;//For Pulses; no algorithm is setup
        }

        /// <summary>
        /// In overlay mode, returns a colour per overlay title, using black when the chart has no
        /// settings entry for that trace. Otherwise it returns the colours of the three fixed
        /// traces of chID.
        /// </summary>
        public Dictionary<string, Color> GetTraceColors(int chID)
        {
            var result = new Dictionary<string, Color>();
            if (IsOverlayActive())
            {
                foreach (var kv in overlayTraceIDs)
                {
                    Color color = Color.Black;
                    if(tChart.Settings.SettingsTrace.ContainsKey(kv.Value))
                    {
                        color = tChart.Settings.SettingsTrace[kv.Value].Color;
                    }
                    result.Add(kv.Key, color);
                }
            }
            else
            {
                result.Add("Mean", tChart.Settings.SettingsTrace[channelIDToTraceID[chID][meanTrace]].Color);
                result.Add("Mean + Std", tChart.Settings.SettingsTrace[channelIDToTraceID[chID][meanPlusStdDevTrace]].Color);
                result.Add("Mean - Std", tChart.Settings.SettingsTrace[channelIDToTraceID[chID][meanMinusStdDevTrace]].Color);
            }
            return result;
        }

        public override void ClearAllTraces()
        {
            base.ClearAllTraces();
            overlayTraceIDs.Clear();
        }

        /// <summary>
        /// Removes one titled overlay trace. When the last overlay is gone and the mean is shown in
        /// the overlay, the mean and band traces are removed as well.
        /// </summary>
        public void RemoveTraceFromOverlay(int chID, string traceID)
        {
            if (channelIDToTraceID.ContainsKey(chID))
            {
                if (overlayTraceIDs.ContainsKey(traceID))
                {
                    channelIDToTraceID[chID].Remove(overlayTraceIDs[traceID]); //Indizes stimmen nicht mehr überein
                    tChart.Traces.RemoveTrace(overlayTraceIDs[traceID]);
                    overlayTraceIDs.Remove(traceID);
                }
                if (overlayTraceIDs.Count == 0 && ShowMeanTraceInOverlay) //lösche Mean Trace wenn kein Overlay mehr da ist
                {
                    RemoveMeanStdDevTraces(chID);
                }
            }
        }

        /// <summary>
        /// Clears only the overview trace; the chart and stored segments are untouched.
        /// </summary>
        public void ClearChannelInOverview(int chID)
        {
            displayMeaTrace.ClearData(chID);
        }

    }
}
