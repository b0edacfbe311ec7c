/*
 * Base for views that pair a MEA raw-trace display with a FastLine time chart in a horizontal
 * splitter; cutout storage and overlay drawing are left to subclasses through the abstract
 * members. The constructor first builds the settings and the chart, then configures both displays
 * and puts the chart in the splitter's lower panel. Chart legend clicks are raised again as
 * EvtLegendClicked, and a settings event switches raw-display visibility on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Branelor.DataStream;
using Branelor.FormsTools;
using Branelor.MeaTrace;
using Branelor.TChart.FastLine;

namespace Branelor.MeaTraceAndTChart
{
    public abstract class MeaTraceAndTChartSegments : MeaTraceAndTChart
    {
        // custom event for combining trace selection in displayMeaTrace with TChart legend selection/deselection
        public event EventHandler <FastLine.LegendClickedEventArgs> EvtLegendClicked;

        /// <summary>
        /// Not set here. MeaTraceAndTChartCutouts sets it and uses it as the step between one
        /// channel's trace IDs.
        /// </summary>
        public int NumberOfChannels { get; set; }

        // Constructor
        public MeaTraceAndTChartSegments() : base()
        {
            // InitializeSettings must run first, because InitializeDisplay reads the tChart and
            // Settings objects it creates.
            InitializeSettings();
            InitializeDisplay();
        }

        // code extraction from constructor (Code Cleanup)
        protected void InitializeSettings()
        {
            Settings = new MeaTraceAndTChartSettings();
            Settings.Style = MeaTraceAndTChartSettings.enStyle.Averages;
            Settings.EvtMEALayout += OnSettingChanged;
            Settings.EvtReset += OnSettingsReset;
            Settings.EvtMeaTraceVisibilityState += OnMeaTraceVisibilityStateChanged;

            // initialize tChart
            tChart = new FastLine(0, FastLine.enStyle.Append);
            tChart.XAxisLabel = "Time [ms]";
            // Seconds scaled by 10^-3 match the millisecond axis label.
            tChart.Settings.XAxesUnit = new Unit(Branelor.DataStream.enUnit.Second, -3);
            
            // attach legend listener
            tChart.EvtLegendClicked += OnTChartLegendClicked;
            tChart.ColorLines.EvtLineDragged += OnLineDragged;
            tChart.Markers.EvtMarkerDrag += OnMarkerDragged;
        }

        // code extraction from constructor (Code Cleanup)
        protected void InitializeDisplay()
        {
            ConversionFactor = 1;
            Tick = 100;
            selectedChannelIDs = new List<int>();
            // The chart tick follows the Tick value set just above, 100.
            tChart.Settings.Tick = Tick;
            tChart.Dock = DockStyle.Fill;
            Settings.SettingsTChart = tChart.Settings;

            // initialize the displayMeaTrace settings
            displayMeaTrace.Settings.ShowXAxisControl = false;
            displayMeaTrace.ToolStripExcludeControlVisible = false;
            displayMeaTrace.ToolStripXSpanControlVisible = false;
            displayMeaTrace.Settings.ShowYAxisControl = true;
            // The raw display selects one channel at a time.
            displayMeaTrace.Settings.MultipleSelection = false;
            displayMeaTrace.Settings.YAdjustStyle = MeaTraceSettings.enYAdjustStyle.Range;
            displayMeaTrace.Settings.Offset = 5;
            displayMeaTrace.Visible = Settings.MeaTraceVisible;

            displayMeaTrace.EvtChannelClicked += OnPlotRawDataEvtChannelClicked;
            displayMeaTrace.EvtChannelSelectButtonClicked += OnChannelSelectButtonClick;

            Settings.SettingsMeaTrace = displayMeaTrace.Settings;

            // initialize splitter
            splitter.Name = "splitter";
            splitter.Orientation = Orientation.Horizontal;
            splitter.Size = new System.Drawing.Size(100, 100);
            splitter.Dock = DockStyle.Fill;
            splitter.BorderStyle = BorderStyle.FixedSingle;
            splitter.Panel2.Controls.Add(this.tChart);
            // The top panel gets 60% of the control's height at this point, for example 300 of 500
            // pixels.
            splitter.SplitterDistance = (int)(0.6 * this.Height);
        }

        // abstract methods
        protected abstract void UpdateTChartFromStorage(int chID);
        public abstract void ClearStoredSegments();
        public abstract void AddTracesToOverlay(int chID, Dictionary<string, DataSegment<int>> trace);
        protected abstract void RemoveOverlayTraces(int chID);
        public abstract bool IsOverlayActive();
        public abstract void ReAddTracesAndMarkers();

        /// <summary>
        /// Adds the channel's legend label when one exists: label A with postfix 3 gives "A (3)";
        /// otherwise only the postfix is shown.
        /// </summary>
        protected virtual void SetTraceLabel(int chID, int traceID, string postfix)
        {
            if (legendLabels.ContainsKey(chID))
            {
                tChart.Traces.SetTraceLabel(traceID, legendLabels[chID] + " (" + postfix + ")");
            }
            else
            {
                tChart.Traces.SetTraceLabel(traceID, postfix);
            }
        }

        public void SetXAxisSpan(long span)
        {
            // Applies one span to both the raw display and the chart so their time axes match.
            displayMeaTrace.XSpan = span;
            displayMeaTrace.XRange = span;
            tChart.XSpan(span);
            tChart.Settings.XAxesSpan = span;
        }

        public void RemoveOverlayTraces()
        {
            // Walks a copy of selectedChannelIDs, so changes to the list during removal do not
            // affect the loop.
            foreach(int chID in selectedChannelIDs.ToArray())
            {
                RemoveOverlayTraces(chID);
            }
        }

        // forward clicks on the tChart legend label
        private void OnTChartLegendClicked(object sender, FastLine.LegendClickedEventArgs e)
        {
            EvtLegendClicked?.Invoke(this, e);
        }

		private void OnMeaTraceVisibilityStateChanged(object sender, MeaTraceAndTChartSettings.ResetEventArgs e)
		{
            SetMeaTraceVisibility(Settings.MeaTraceVisible);
        }

        private delegate void DelegateSetMeaTraceState(bool state);
        private void SetMeaTraceVisibility(bool visibility)
        {
            // Off the UI thread, the call is queued with BeginInvoke and returns at once.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetMeaTraceState(SetMeaTraceVisibility), visibility);
                return;
            }

            displayMeaTrace.Visible = visibility;
        }
    }
}
