/*
 * Keeps a bounded history of signal cutouts for each channel and draws the newest of them as
 * overlaid traces in the FastLine chart, while the raw display shows each channel's latest cutout.
 * Work and AddTracesToOverlay add incoming segments to storedCutouts under syncLock, evict the
 * oldest entries beyond maxNumberOfTraces and give each new cutout a trace ID.
 * UpdateTChartFromStorage then makes the chart match the last numberOfTraces cutouts of a channel.
 * Selection changes, the cutout-count control and ReAddTracesAndMarkers all go through that same
 * sync. The trigger controls and public setters switch to the UI thread, and calls made before the
 * handle exists keep their values until OnHandleCreated replays them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.DataStream;
using Branelor.FormsTools;
using Branelor.MeaTrace;
using Branelor.TChart.FastLine;

namespace Branelor.MeaTraceAndTChart
{
    public class MeaTraceAndTChartCutouts : MeaTraceAndTChartSegments
    {
        private ToolStripLabel labelNumberOfCutouts;
        private ToolStripNumericUpDown nudCutouts;
        private ToolStripSeparator separatorTrigger;
        private ToolStripLabel labelTrigger;
        private ToolStripNumericUpDown nudTrigger;
        private ToolStripLabel labelTriggerInfo;
        /// <summary>
        /// Holds the visibility requested before the window handle exists, so that OnHandleCreated
        /// can apply it.
        /// </summary>
        private bool triggerControlsVisible;
        /// <summary>
        /// Holds trigger state set before the handle exists; OnHandleCreated applies it once and
        /// then sets it back to null.
        /// </summary>
        private TriggerInfo triggerInfo;

        /// <summary>
        /// Caps how many cutouts are stored per channel. Setting it also limits the displayed count
        /// and the control maximum, but stored lists shrink only when the next cutouts are added.
        /// </summary>
        public int MaxNumberOfTraces
        {
            get { return maxNumberOfTraces; }
            set
            {
                UpdateMaxNumberOfTraces(value);
            }
        }

        /// <summary>
        /// Number of newest cutouts drawn per selected channel; any value set is clamped to
        /// 1..MaxNumberOfTraces.
        /// </summary>
        public int NumberOfTracesDisplayed
        {
            get { return numberOfTraces; }
            set
            {
                UpdateNumberOfDisplayedTraces(value);
            }
        }

        /// <summary>
        /// Raised when the user changes the trigger control; the argument is a zero-based trigger
        /// index.
        /// </summary>
        public event EventHandler<TriggerChangedEventArgs> EvtTriggerChanged;
        public class TriggerChangedEventArgs : EventArgs
        {
            public int Trigger { get; set; }

            public TriggerChangedEventArgs(int trigger)
            {
                Trigger = trigger;
            }
        }

        /// <summary>
        /// Held while the stored cutout lists are changed or walked.
        /// </summary>
        private readonly object syncLock = new object();
        /// <summary>
        /// Stores each channel's cutouts in arrival order, oldest first; eviction removes from the
        /// front and the chart shows the tail.
        /// </summary>
        private Dictionary<int, List<Cutout>> storedCutouts = new Dictionary<int, List<Cutout>>();
        /// <summary>
        /// Stores each channel's latest batch timestamp, which is passed to AddDataDict as the
        /// start of newly drawn traces.
        /// </summary>
        private Dictionary<int, long> storedTimeStamps = new Dictionary<int, long>();
        private int numberOfTraces = 5; // default number corresponding to old behavior
        private int maxNumberOfTraces = 500;

        public MeaTraceAndTChartCutouts()
        {
            // Also the step between trace IDs within one channel, so each channel's IDs stay
            // congruent to its ID modulo this value.
            NumberOfChannels = 288;

            InitializeNudCutouts();
            InitializeTriggerControls();
        }

        private void InitializeNudCutouts()
        {
            // Separator
            tChart.AddControlToToolStrip(new ToolStripSeparator());

            // Number of cutouts
            labelNumberOfCutouts = new ToolStripLabel();
            labelNumberOfCutouts.Text = "Number of Cutouts: ";
            nudCutouts = new ToolStripNumericUpDown();
            // These bounds match the 1..maxNumberOfTraces range that UpdateNumberOfDisplayedTraces
            // enforces, and the start value of 5 matches numberOfTraces.
            nudCutouts.NumericUpDownControl.Minimum = 1;
            nudCutouts.NumericUpDownControl.Maximum = maxNumberOfTraces;
            nudCutouts.NumericUpDownControl.Value = 5;
            nudCutouts.NumericUpDownControl.Increment = 1;
            nudCutouts.ValueChanged += OnNudCutoutNumberValueChanged;
            tChart.AddControlToToolStrip(labelNumberOfCutouts);
            tChart.AddControlToToolStrip(nudCutouts);
        }

        private void InitializeTriggerControls()
        {
            // Trigger controls
            separatorTrigger = new ToolStripSeparator();
            // The trigger controls start hidden and appear only through ShowTriggerControls.
            separatorTrigger.Visible = false;
            labelTrigger = new ToolStripLabel("Trigger");
            labelTrigger.Visible = false;
            nudTrigger = new ToolStripNumericUpDown();
            nudTrigger.NumericUpDownControl.Minimum = 1;
            // SetTriggerInfo later replaces this maximum with the actual trigger count.
            nudTrigger.NumericUpDownControl.Maximum = 100;
            nudTrigger.NumericUpDownControl.Value = 1;
            nudTrigger.NumericUpDownControl.Increment = 1;
            nudTrigger.ValueChanged += OnNudTriggerValueChanged;
            nudTrigger.Visible = false;
            labelTriggerInfo = new ToolStripLabel("");
            labelTriggerInfo.Visible = false;
            tChart.AddControlToToolStrip(separatorTrigger);
            tChart.AddControlToToolStrip(labelTrigger);
            tChart.AddControlToToolStrip(nudTrigger);
            tChart.AddControlToToolStrip(labelTriggerInfo);
        }

        private void OnNudTriggerValueChanged(object sender, EventArgs e)
        {
            // The control counts triggers from 1 but the event counts from 0: showing 3 raises
            // Trigger = 2. SetTriggerInfo applies the reverse +1.
            EvtTriggerChanged?.Invoke(this, new TriggerChangedEventArgs((int)nudTrigger.Value - 1));
        }

        private void OnNudCutoutNumberValueChanged(object sender, EventArgs e)
        {
            // Redrawing each selected channel removes traces that left the window or adds back
            // ones that re-entered it. Going from 5 to 3 with 8 stored removes cutouts 3 and 4.
            numberOfTraces = (int)nudCutouts.Value;
            foreach (int chID in selectedChannelIDs)
            {
                UpdateTChartFromStorage(chID);
            }
        }

        protected override void AddChannelToTChart(int chID)
        {
            // include dummy trace for correct scaling
            if (!tChart.Traces.ContainsTrace(-1))
            {
                // Trace -1 is created once and shared by all channels. RemoveAllTraces does not
                // hit it, because AddTracesToOverlay assigns every stored cutout its own ID.
                tChart.Traces.AddTrace(-1);
                tChart.Traces.SetTraceColor(-1, Color.Black);
                tChart.Traces.SetTraceWidth(-1, 2);
                tChart.Traces.SetTraceConversionFactor(-1, ConversionFactor);
            }

            // Only channels that already have stored cutouts are drawn here; the others appear
            // once AddTracesToOverlay delivers data.
            if (storedCutouts.ContainsKey(chID))
            {
                UpdateTChartFromStorage(chID);
            }

            if (channelLabels.ContainsKey(chID))
            {
                tChart.Annotations.AddAnnotation(chID, channelLabels[chID], AnnotationTool.enAnnotationPosition.CenterCenter);
            }

            tChart.Zoom.ResetZoomHistory(true);
        }

        protected override void RemoveChannelFromTChart(int chID)
        {
            // Stored cutouts stay in memory, so selecting the channel again can redraw them.
            RemoveAllTraces(chID);
            tChart.Annotations.RemoveAnnotation(chID);
        }

        public void RemoveAllTraces(int chID)
        {
            lock (syncLock)
            {
                if (storedCutouts.ContainsKey(chID))
                {
                    // Removes every stored trace ID of the channel from the chart, including IDs
                    // outside the display window, and leaves storage untouched.
                    foreach (Cutout cutout in storedCutouts[chID].ToList())
                    {
                        tChart.Traces.RemoveTrace(cutout.TraceID);
                    }
                }
            }
        }

        public override void ReAddTracesAndMarkers()
        {
            foreach(int chID in SelectedChannelIDs)
            {
                // Removing first makes every trace in the window look missing to
                // UpdateTChartFromStorage, so all of them are re-added with their data. Marker
                // series are re-added after each channel.
                RemoveAllTraces(chID);
                UpdateTChartFromStorage(chID);
                tChart.Markers.ReAddMarkerSeries();
            }
        }

        protected override void UpdateTChartFromStorage(int chID)
        {
            // With 8 stored and numberOfTraces 5, the first loop removes indices 0..2 and the
            // second adds whichever of 3..7 are not yet in the chart. With 3 stored, the first
            // loop does not run and indices 0..2 are considered.
            lock (syncLock)
            {
                if (storedCutouts.ContainsKey(chID))
                {
                    // Collects data only for traces added in this pass, so traces already drawn
                    // are not sent again.
                    Dictionary<int, int[]> tempDict = new Dictionary<int, int[]>();

                    // Remove traces that are not displayed anymore
                    for (int i = 0; i < (storedCutouts[chID].Count - numberOfTraces); ++i)
                    {
                        int traceID = storedCutouts[chID][i].TraceID;
                        if (tChart.Traces.ContainsTrace(traceID))
                        {
                            tChart.Traces.RemoveTrace(traceID);
						}
                    }

                    // Add new traces
                    for (int i = Math.Max(0, storedCutouts[chID].Count - numberOfTraces); i < storedCutouts[chID].Count; ++i)
                    {
                        int traceID = storedCutouts[chID][i].TraceID;
                        if (!tChart.Traces.ContainsTrace(traceID))
                        {
                            tempDict.Add(traceID, storedCutouts[chID][i].Data);
                            tChart.Traces.AddTrace(traceID);
                            tChart.Traces.SetTraceColor(traceID, storedCutouts[chID][i].Color);
                            tChart.Traces.SetTraceWidth(traceID, 1);
                            tChart.Traces.SetTraceConversionFactor(traceID, ConversionFactor);
						}
                    }

                    // All new traces start at the channel's stored timestamp. The dictionary is
                    // passed even when it is empty because nothing was added.
                    tChart.AddDataDict(storedTimeStamps[chID], tempDict);
                }
            }
        }

        public override void ClearStoredSegments()
        {
            lock (syncLock)
            {
                // Drops storage for every channel but leaves chart traces in place.
                storedCutouts.Clear();
                storedTimeStamps.Clear();
            }
        }

        public void ClearStoredSegments(int chID)
        {
            lock (syncLock)
            {
                // Empties one channel's list but keeps its key, its timestamp and its chart
                // traces; the next cutout gets trace ID chID again.
                if (storedCutouts.ContainsKey(chID))
                {
                    storedCutouts[chID].Clear();
                }
            }
        }

        // Adds
        public override void AddTracesToOverlay(int chID, Dictionary<string, DataSegment<int>> trace)
        {
            lock (syncLock)
            {
                if (!storedCutouts.ContainsKey(chID))
                {
                    storedCutouts.Add(chID, new List<Cutout>());
                }

                // The first segment's timestamp is used for the whole batch. An empty trace
                // dictionary makes First throw before anything is stored.
                storedTimeStamps[chID] = trace.Values.First().TimeStamp;

                foreach (DataSegment<int> dataSegment in trace.Values)
                {
                    // Evicts before appending: with a cap of 500, 498 stored and 5 incoming, the 3
                    // oldest go. If one segment alone is larger than the cap, all stored cutouts
                    // are dropped and every incoming one is still added.
                    if ((storedCutouts[chID].Count + dataSegment.Segments.Count) > maxNumberOfTraces)
                    {
                        // Number of traces to remove from over all traces.
                        int numberToRemove = Math.Min(storedCutouts[chID].Count, storedCutouts[chID].Count + dataSegment.Segments.Count - maxNumberOfTraces);

                        // If channel is currently selected change display and TChart.
                        if (selectedChannelIDs.Contains(chID))
                        {
                            // Remove all traces from TChart
                            for (int i = 0; i < numberToRemove; ++i)
                            {
                                tChart.Traces.RemoveTrace(storedCutouts[chID][i].TraceID);
                            }
                        }

                        // Remove traces (data representation) from memory to conserve memory.
                        storedCutouts[chID].RemoveRange(0, numberToRemove);
                    }

                    foreach (int[] data in dataSegment.Segments.Values)
                    {
                        Cutout cutout = new Cutout(chID, data, Color.Black);

                        // ChannelID and TraceID is the same for the first trace of every channel.
                        int traceID = storedCutouts[chID].Count == 0 ? chID : storedCutouts[chID].Last().TraceID + NumberOfChannels;

                        cutout.TraceID = traceID;
                        storedCutouts[chID].Add(cutout);
                    }
                }
            }

            // Drawing happens after the lock is released; UpdateTChartFromStorage takes the lock
            // again.
            if (selectedChannelIDs.Contains(chID))
            {
                UpdateTChartFromStorage(chID);
            }
        }

        // Removes
        protected override void RemoveOverlayTraces(int chID)
        {
            lock (syncLock)
            {
                if (storedCutouts.ContainsKey(chID))
                {
                    // Unlike RemoveAllTraces, this removes the chart traces and also discards the
                    // stored cutouts.
                    foreach (Cutout cutout in storedCutouts[chID])
                    {
                        tChart.Traces.RemoveTrace(cutout.TraceID);
                    }
                    storedCutouts[chID].Clear();
                }
            }
        }

        public override bool IsOverlayActive()
        {
            return true;
        }

        protected override void ChangeChannelSelection(int chID, MeaTraces.enState state)
        {
            base.ChangeChannelSelection(chID, state);

            // Selecting redraws the stored window and re-adds markers; any other state only
            // removes chart traces and keeps storage.
            if (state == MeaTraces.enState.Select)
            {
                UpdateTChartFromStorage(chID);
                tChart.Markers.ReAddMarkerSeries();
            }
            else
            {
                RemoveAllTraces(chID);
            }
        }

        protected override int GetTraceIDForChannel(int chID)
        {
            lock (syncLock)
            {
                // Returns the oldest stored cutout's ID. That ID is chID until eviction moves it
                // up by multiples of NumberOfChannels, and chID is returned when nothing is
                // stored.
                if (storedCutouts.ContainsKey(chID) && storedCutouts[chID].Count > 0)
                {
                    return storedCutouts[chID][0].TraceID;
                }
            }

            return chID;
        }

        public void Work(Dictionary<int, DataSegment<int>> cutout)
        {
            Suspend(false);

            foreach (int chID in cutout.Keys)
            {
                // Channels with empty segments are skipped, so their raw display and storage stay
                // as they were.
                if (cutout[chID].Segments.Count > 0)
                {
                    this.displayMeaTrace.ClearData(chID);
                    Dictionary<string, DataSegment<int>> tempDict = new Dictionary<string, DataSegment<int>>();
                    // Wraps the channel's segment under a single empty key to fit
                    // AddTracesToOverlay, which reads only the values.
                    tempDict.Add("", cutout[chID]);
                    AddTracesToOverlay(chID, tempDict);
                    // The last key in the segment dictionary's enumeration picks the cutout shown
                    // as continuous data, replacing what ClearData removed.
                    int ts = cutout[chID].Segments.Keys.Last();
                    this.displayMeaTrace.AddContinuousData<int>(chID, cutout[chID].Segments[ts], cutout[chID].TimeStamp);
                    storedTimeStamps[chID] = cutout[chID].TimeStamp;
                }
            }
            Resume(false);
        }

        /// <summary>
        /// One stored waveform together with the chart trace that draws it. AddTracesToOverlay
        /// creates each one in black and sets TraceID before storing it.
        /// </summary>
        public class Cutout
        {
            public int ChannelID { get; }
            public int TraceID { get; set; }
            public Color Color { get; }
            public int[] Data { get; }

            public Cutout(int channelID, int[] data, Color color)
            {
                ChannelID = channelID;
                Data = data;
                Color = color;
                // Stays -1 until AddTracesToOverlay assigns an ID; -1 is also the ID of the shared
                // scaling trace.
                TraceID = -1;
            }
        }

        private delegate void DelegateUpdateTraceNumber(int number);
        private void UpdateMaxNumberOfTraces(int maxNumber)
        {
            // Off the UI thread, the call is queued with BeginInvoke and returns before the change
            // is applied.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateUpdateTraceNumber(UpdateMaxNumberOfTraces), maxNumber);
                return;
            }

            maxNumberOfTraces = maxNumber;

            // Lowering the cap below the displayed count pulls the count down first. A cap of 0
            // gives a displayed count of 1 and a control maximum of 1.
            if(numberOfTraces > maxNumberOfTraces)
            {
                UpdateNumberOfDisplayedTraces(maxNumberOfTraces);
            }

            if (nudCutouts != null
                && nudCutouts.NumericUpDownControl != null)
            {
                nudCutouts.NumericUpDownControl.Maximum = Math.Max(1, maxNumber);
            }
        }

        private void UpdateNumberOfDisplayedTraces(int number)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateUpdateTraceNumber(UpdateNumberOfDisplayedTraces), number);
                return;
            }

            // Clamps to 1..maxNumberOfTraces: 800 with a cap of 500 gives 500, and 0 gives 1. If
            // the control then raises ValueChanged, OnNudCutoutNumberValueChanged redraws the
            // selected channels.
            numberOfTraces = Math.Min(maxNumberOfTraces, number);
            numberOfTraces = Math.Max(1, numberOfTraces);
            if (nudCutouts != null
                && nudCutouts.NumericUpDownControl != null)
            {
                nudCutouts.NumericUpDownControl.Value = numberOfTraces;
            }
        }


        private delegate void DelegateShowTriggerControls(bool visible);
        public void ShowTriggerControls(Boolean visible)
        {
            // Without a handle the value is only remembered; OnHandleCreated calls this method
            // again with it.
            if (!IsHandleCreated || IsDisposed)
            {
                triggerControlsVisible = visible;
                return;
            }

            if (InvokeRequired)
            {
                BeginInvoke(new DelegateShowTriggerControls(ShowTriggerControls), visible);
                return;
            }

            separatorTrigger.Visible = visible;
            labelTrigger.Visible = visible;
            nudTrigger.Visible = visible;
            labelTriggerInfo.Visible = visible;
        }

        private delegate void DelegateSetTriggerInfo(int selectedTrigger, int totalTriggers, string selectedTriggerInfo);
        public void SetTriggerInfo(int selectedTrigger, int totalTriggers, String selectedTriggerInfo)
        {
            if (!IsHandleCreated || IsDisposed)
            {
                // Before the handle exists only the latest call is kept, since OnHandleCreated
                // replays a single set of values.
                triggerInfo = new TriggerInfo();
                triggerInfo.SelectedTrigger = selectedTrigger;
                triggerInfo.TotalTriggers = totalTriggers;
                triggerInfo.SelectedTriggerInfo = selectedTriggerInfo;
                return;
            }

            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetTriggerInfo(SetTriggerInfo), selectedTrigger, totalTriggers, selectedTriggerInfo);
                return;
            }

            // Turns the zero-based selectedTrigger into the one-based control value, capped at the
            // count: trigger 0 of 10 shows 1 and the label reads /10 (info).
            nudTrigger.Maximum = totalTriggers;
            nudTrigger.Value = Math.Min(selectedTrigger + 1, totalTriggers);
            labelTriggerInfo.Text = "/" + totalTriggers.ToString() + " (" + selectedTriggerInfo + ")";
        }

        private class TriggerInfo
        {
            public int SelectedTrigger { get; set; }
            public int TotalTriggers { get; set; }
            public String SelectedTriggerInfo { get; set; }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Replays state saved while no handle existed; triggerInfo is cleared so it is applied
            // only once.
            ShowTriggerControls(triggerControlsVisible);
            if (triggerInfo != null)
            {
                SetTriggerInfo(triggerInfo.SelectedTrigger, triggerInfo.TotalTriggers, triggerInfo.SelectedTriggerInfo);
                triggerInfo = null;
            }
        }
    }
}
