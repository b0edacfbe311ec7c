/*
 * Displays raw data: each Work call sends every channel's chunk to the overview trace and queues
 * the chunks of selected channels for the chart. A background thread waits on a ManualResetEvent,
 * drains the queue into the chart with AddDataDict and resets the event. Chart trace IDs are the
 * channel IDs themselves. Finish sets a flag that ends the thread within about a second; disposing
 * the event ends it too, through ObjectDisposedException.
 */
using Branelor.DataStream;
using Branelor.MeaTrace;
using Branelor.TChart.FastLine;
using static Branelor.TChart.FastLine.AnnotationTool;
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Branelor.MeaTraceAndTChart
{
    public class MeaTraceAndTChartContinuous : MeaTraceAndTChart
    {
        private delegate void DelegateSetMeaTraceState(bool state);

        /// <summary>
        /// Set by Finish or by the plotter thread itself on ObjectDisposedException; volatile so
        /// the plotter loop sees the change.
        /// </summary>
        private volatile bool stop;
        /// <summary>
        /// Set by Work after enqueuing, reset by the plotter once the queue is drained.
        /// </summary>
        private ManualResetEvent tChartHasDataEvent = new ManualResetEvent(false);
        private volatile Queue<TChartData> tChartQueue;
        private Thread tChartPlotter;
        private object tChartQueueAccess = new object();

        /// <summary>
        /// One queued batch: the packet start time and the data arrays of the selected channels,
        /// keyed by channel ID, which is also the trace ID.
        /// </summary>
        private class TChartData
        {
            public Dictionary<int, int[]> Data { get; private set; }
            public long TimeStamp { get; private set; }
            public TChartData()
            {
                TimeStamp = 0;
                Data = new Dictionary<int, int[]>();
            }
            public TChartData(long ts, Dictionary<int, int[]> d)
            {
                TimeStamp = ts;
                Data = d;
            }
        }

        public MeaTraceAndTChartContinuous()
            : base()
        {
            InitializeSettings();
            InitializeDisplay();
        }

        /// <summary>
        /// Disposing the event makes the plotter's WaitOne or Reset throw ObjectDisposedException,
        /// which it handles by stopping.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                tChartHasDataEvent.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Initialize
        /// <summary>
        /// Starts the plotter thread before tChart is created; the thread touches tChart only after
        /// Work signals data.
        /// </summary>
        protected void InitializeSettings()
        {
            Settings = new MeaTraceAndTChartSettings();
            Settings.Style = MeaTraceAndTChartSettings.enStyle.RawData;
            Settings.EvtMEALayout += OnSettingChanged;
            Settings.EvtReset += OnSettingsReset;
            Settings.EvtChannelExcludeState += OnChannelExcludeStateChanged;
            Settings.EvtMeaTraceVisibilityState += OnMeaTraceVisibilityStateChanged;

            tChartQueue = new Queue<TChartData>();
            tChartPlotter = new Thread(ProcessTChartData);
            tChartPlotter.IsBackground = true;
            tChartPlotter.Name = "Continuous TChart Thread";
            tChartPlotter.Start();

            tChart = new FastLine(0, FastLine.enStyle.Continuous);
            tChart.XAxisLabel = "Time [s]";
            tChart.Settings.XAxesUnit = new DataStream.Unit(DataStream.enUnit.Time, 0);
            tChart.ColorLines.EvtLineDragged += OnLineDragged;
        }

        /// <summary>
        /// Chart and overview both show a 5 s x span. The splitter gets 60% of the control's height
        /// at the time of this call.
        /// </summary>
        protected void InitializeDisplay()
        {
            ConversionFactor = 1;
            Tick = 100;                                                                         // Hard coded Branelor internal IMPORTANT!!!
            selectedChannelIDs = new List<int>();

            tChart.Settings.Tick = Tick;
            tChart.Dock = DockStyle.Fill;                                                       // Unspectacular properties are arranged here
            tChart.XSpan(Tools.Convert.Time("5 s"));
            Settings.SettingsTChart = tChart.Settings;

            displayMeaTrace.Settings.ShowXAxisControl = true;
            displayMeaTrace.ToolStripExcludeControlVisible = true;
            displayMeaTrace.ToolStripXSpanControlVisible = true;
            displayMeaTrace.Settings.ShowYAxisControl = true;
            displayMeaTrace.Settings.MultipleSelection = false;
            displayMeaTrace.Settings.YAdjustStyle = MeaTraceSettings.enYAdjustStyle.Symmetric;
            displayMeaTrace.Visible = Settings.MeaTraceVisible;
            displayMeaTrace.Settings.XAxisRange = new MeaTraceSettings.AxisRange(0, Tools.Convert.Time("5 s"));
            displayMeaTrace.EvtChannelClicked += OnPlotRawDataEvtChannelClicked;
            displayMeaTrace.EvtChannelSelectButtonClicked += OnChannelSelectButtonClick;
            Settings.SettingsMeaTrace = displayMeaTrace.Settings;

            splitter.Name = "splitter";
            splitter.Orientation = Orientation.Horizontal;
            splitter.Size = new Size(100, 100);
            splitter.Dock = DockStyle.Fill;
            splitter.BorderStyle = BorderStyle.FixedSingle;
            splitter.Panel2.Controls.Add(tChart);
            splitter.SplitterDistance = (int)(0.6 * Height);
        }
        #endregion Initialize

        /// <summary>
        /// The trace ID is the channel ID. Label and annotation are set only when a label for the
        /// channel is known.
        /// </summary>
        protected override void AddChannelToTChart(int chID)
        {
            tChart.Traces.AddTrace(chID);
            tChart.Traces.SetTraceConversionFactor(chID, ConversionFactor);
            if (channelLabels.ContainsKey(chID))
            {
                tChart.Traces.SetTraceLabel(chID, channelLabels[chID]);
                tChart.Annotations.AddAnnotation(chID, channelLabels[chID], enAnnotationPosition.UpperRight);
            }
            tChart.Zoom.ResetZoomHistory(true);
        }

        protected override void RemoveChannelFromTChart(int chID)
        {
            tChart.Traces.RemoveTrace(chID);
            tChart.Annotations.RemoveAnnotation(chID);
        }

        #region Trace Label Setters
        public override void SetLegendLabel(int chID, string label)
        {
            base.SetLegendLabel(chID, label);
            if (selectedChannelIDs.Contains(chID))
            {
                tChart.Traces.SetTraceLabel(chID, label);
            }
        }
        #endregion Trace Label Setters

        public void Finish()
        {
            stop = true;
        }

        /// <summary>
        /// The overview is fed directly on the calling thread, while chart data goes through the
        /// queue to the plotter thread.
        /// </summary>
        public void Work(RawDataPacket<int> packet)
        {
            Suspend(false);                               // While we are plotting stuff we have no time for other wishes
            var newData = new Dictionary<int, int[]>();

            foreach (int chID in packet.Data.Keys)        // data from the packet comes into queue
            {
                DataChunk<int> chunk = packet.Data[chID];
                if (selectedChannelIDs.Contains(chID)) // Plot channels that are wanted
                {
                    newData.Add(chID, chunk.Data);
                }
                displayMeaTrace.AddContinuousData(chID, chunk.Data, packet.From);
            }
            // Packets with no selected channel are not queued and do not wake the plotter.
            if (newData.Count > 0)
            {
                lock (tChartQueueAccess)
                {
                    tChartQueue.Enqueue(new TChartData(packet.From, newData));
                }
                tChartHasDataEvent.Set();
            }

            Resume(false);
        }

        #region SettingsChange with Events
        private void OnChannelExcludeStateChanged(object sender, MeaTraceAndTChartSettings.ResetEventArgs e)
        {
            displayMeaTrace.SetExcludeButtonState(Settings.ChannelExcludeAllowed);
        }

        private void OnMeaTraceVisibilityStateChanged(object sender, MeaTraceAndTChartSettings.ResetEventArgs e)
        {
            SetMeaTraceVisibility(Settings.MeaTraceVisible);
        }

        private void SetMeaTraceVisibility(bool visibility)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetMeaTraceState(SetMeaTraceVisibility), visibility);
            }
            else
            {
                displayMeaTrace.Visible = visibility;
            }
        }
        #endregion SettingsChange with Events

        /// <summary>
        /// Runs on the plotter thread until stop is set, the control is disposed or the event is
        /// disposed.
        /// </summary>
        private void ProcessTChartData()
        {
            TChartData nextData = new TChartData();
            while (true)
            {
                if (stop || IsDisposed)
                {
                    return;
                }

                // Wait until Queue has data
                bool signaled = false;
                try
                {
                    // The 1 s timeout makes the stop and IsDisposed check run at least once a
                    // second even without data.
                    signaled = tChartHasDataEvent.WaitOne(1000);
                }
                catch (ObjectDisposedException)
                {
                    stop = true;
                    break;
                }

                if (signaled)
                {
                    // Count is read outside the lock, so batches Work adds during draining are
                    // picked up by the same loop.
                    while (tChartQueue.Count > 0)
                    {
                        lock (tChartQueueAccess)    // lock is necessary for preventing rescaling issues
                        {
                            nextData = tChartQueue.Dequeue();
                        }
                        try
                        {
                            tChart.AddDataDict(nextData.TimeStamp, nextData.Data);
                        }
                        catch (ObjectDisposedException)
                        {
                            stop = true;
                            return;
                        }

                    }
                    try
                    {
                        tChartHasDataEvent.Reset();         // we run empty -> waiting for new data
                    }
                    catch (ObjectDisposedException)
                    {
                        stop = true;
                        break;
                    }

                }
            }
        }
    }
}
