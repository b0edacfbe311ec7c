/*
 * Base for a Windows Forms view that shows one well's raw signal for one dose. The top strip is a
 * navigation panel, and below it a grid of channel traces sits beside a single-channel chart.
 * Subclasses supply the data handling through the abstract members, while this class keeps the
 * navigation window, the chart's X span and displayedTimeRange in step. Clicks, drags and chart
 * span changes become a start timestamp and span, clamped to the dose and snapped to the tick,
 * that go to SetStartTimeStamp and back to the nav panel as pixel positions. Requests go out to
 * the host through the Evt events, results come back through the public methods, and Finish
 * detaches the handlers.
 */
using Branelor.DataStream;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Utilities;
using Branelor.MeaTrace;
using Branelor.MeaTraceAndTChart;
using Branelor.Mapping;
using Branelor.TChart.FastLine;
using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// Subclasses implement data loading, markers and rasters, and this class owns the navigation
    /// arithmetic and the wiring of the child controls.
    /// </summary>
    public abstract class RawDataExplorerView : UserControl
    {
        /// <summary>
        /// Single-trace chart on trace index 0; its XAxesSpan is the span used for every navigation
        /// and resize calculation.
        /// </summary>
        protected FastLine fastLine;
        /// <summary>
        /// Multi-channel trace grid whose XRange is kept equal to the chart's span by every path
        /// that changes that span.
        /// </summary>
        protected MeaTraces displayMeaTrace;
        protected WellIdentifier currentWell;
        protected AnalyzerSettings settings;
        protected DilutionSeries dilutionSeries;

        /// <summary>
        /// Sampling tick used to snap every computed timestamp down to a multiple of the tick;
        /// refreshed by OnTickChanged.
        /// </summary>
        protected long tick;
        protected long conversionFactor;
        /// <summary>
        /// Start timestamp last applied to the nav window, written by every path that moves or
        /// resizes the window.
        /// </summary>
        protected long lastNavFrom;

        public InfoDose Dose { get; protected set; }
        public int CurrentChannel { get; protected set; }

        /// <summary>
        /// Set while UpdateNavDisplay's background work runs, so that overlapping calls return at
        /// once instead of queueing.
        /// </summary>
        private bool navUpdateInProgress = false;

        /// <summary>
        /// Fixed marker entity IDs 0 to 3 on the chart; LED markers take IDs from the ends of the
        /// int range to stay clear of them.
        /// </summary>
        protected const int detectionMarkerID = 0;
        protected const int durationMarkerID = 1;

        protected const int stimulationMarkerID = 2;
        protected List<long> stimulationTimestamps = new List<long>();

        /// <summary>
        /// One list of start and stop times per LED, replaced whole on each
        /// SetLedStimulationTimestamps call for that LED.
        /// </summary>
        protected Dictionary<InfoLed, List<(long start, long stop)>> ledStimulationTimestamps = new Dictionary<InfoLed, List<(long start, long stop)>>();

        protected const int areaMarkerID = 3;

        /// <summary>
        /// Granularity of nav-window resizing: edges move in whole steps of this size, and a drag
        /// of less than one step from an edge does nothing.
        /// </summary>
        private long resizeTimeStep = Convert.Time("1 s");

        /// <summary>
        /// Upper limit for the span a resize can produce.
        /// </summary>
        private long maxSpan = Convert.Time("30 s");

        /// <summary>
        /// Chart X axis range converted to timestamps and floored to the tick; resize steps are
        /// measured against it, so it must be refreshed after the chart's axis changes.
        /// </summary>
        private TimeRange displayedTimeRange;
        public TimeRange DisplayedTimeRange { get { return displayedTimeRange; } }

        /// <summary>
        /// Length of the navigable data after Dose.From; maps relative nav positions to timestamps
        /// and back. When it is zero, SetNavWindow uses a factor of 1.
        /// </summary>
        protected long totalDuration;

        /// <summary>
        /// Raised through SignalDataRequest so the host can supply samples for the given channels
        /// and time range.
        /// </summary>
        public event EventHandler<DataRequestEventArgs> EvtDataRequest;

        public event EventHandler<ThresholdLineChangedEventArgs> EvtThresholdChanged;

        public event EventHandler<ThresholdRequestEventArgs> EvtThresholdRequest;

        public event EventHandler<ChannelSelectionEventArgs> EvtChannelSelection;

        public event EventHandler EvtEditSegments;

        public event EventHandler<RepresentativeChannelSelectEventArgs> EvtRepresentativeSelection;

        public event EventHandler<DetectionBinningUpdateRequestEventArgs> EvtDetectionBinningRequest;

        protected Dictionary<int, ChannelSettings> layoutSettings = new Dictionary<int, ChannelSettings>();

        private bool thresholdLinesMovable = true;

        public bool Active { get; set; }

        private IContainer components = null;
        private SplitContainer splitContainerOuter;
        private SplitContainer splitContainerInner;
        private Panel panelNav;
        private Panel panelMeaTrace;
        private Panel panelTChart;
        protected NavPanelControl navPanelControl;

        /// <summary>
        /// The order matters. navPanelControl exists only after InitializeComponent, and tick and
        /// conversionFactor must be read before InitializeTChart uses them. SetNavWindowStart needs
        /// the chart's span. InitializeMeaTraces calls the abstract MakeDisplayLayout, and
        /// SetTraceNames and SetStartTimeStamp are abstract too, so subclass overrides run before
        /// the subclass constructor body and can rely only on state set above.
        /// </summary>
        protected RawDataExplorerView(WellIdentifier well, InfoDose dose, AnalyzerSettings settings, DilutionSeries series)
        {
            InitializeComponent();

            this.navPanelControl.SignalExponent = settings.DataSourceSettings.SignalExponent;

            this.currentWell = well;
            this.Dose = dose;
            this.settings = settings;
            this.dilutionSeries = series;

            this.displayedTimeRange = new TimeRange();

            this.navPanelControl.TimeRange = new TimeRange(this.Dose.From, this.Dose.To);
            this.navPanelControl.SetApplication(settings.Application);

            this.tick = settings.DataSourceSettings.Tick;
            // This subscription keeps the view reachable from the settings object until Finish
            // removes it.
            this.settings.DataSourceSettings.EvtTick += OnTickChanged;

            this.conversionFactor = settings.DataSourceSettings.ConversionFactor;

            InitializeNavPanel();
            InitializeTChart();
            InitializeMeaTraces();

            this.SetNavWindowStart(Dose.From);
            this.SetStartTimeStamp(Dose.Label, Dose.From, true);
            this.SetTraceNames();

            // The chart's span is set last, to the same 5 s that InitializeMeaTraces gives the
            // trace grid's X range.
            this.fastLine.XSpan(Convert.Time("5 s"));
        }

        #region Initialisation
        /// <summary>
        /// Copies the new tick, conversion factor and signal exponent from the data source settings
        /// into both displays. The Y range resets to ±100 µV in the new exponent, and
        /// displayedTimeRange is recomputed with the new tick.
        /// </summary>
        private void OnTickChanged(object sender, DataSourceSettings.ResetEventArgs e)
        {
            this.tick = settings.DataSourceSettings.Tick;
            this.conversionFactor = settings.DataSourceSettings.ConversionFactor;

            if (displayMeaTrace != null)
            {
                displayMeaTrace.Settings.SignalExponent = settings.DataSourceSettings.SignalExponent;
                displayMeaTrace.SetTick(tick);
                displayMeaTrace.SetConversionFactor(conversionFactor);
                displayMeaTrace.YRange = new MeaTraceSettings.AxisRange(Convert.Voltage("-100 µV", settings.DataSourceSettings.SignalExponent),
                                                                        Convert.Voltage("100 µV", settings.DataSourceSettings.SignalExponent));
            }

            if (fastLine != null)
            {
                fastLine.Settings.Tick = settings.DataSourceSettings.Tick;
                fastLine.Settings.SignalUnit = new Unit(enUnit.Volt, settings.DataSourceSettings.SignalExponent);
                fastLine.Settings.SettingsTrace[0].ConversionFactor = settings.DataSourceSettings.ConversionFactor;
                UpdateDisplayedTimeRangeFromTChart();
            }
        }

        /// <summary>
        /// Builds the chart with one trace (index 0) and four marker entities bound to it:
        /// detections, durations, stimuli and areas. Detections are drawn as small triangles for
        /// the Neuro application and as thin lines otherwise. The chart does not update its X axes
        /// on its own; span changes arrive through OnTChartXAxesSpan, and dragged threshold lines
        /// arrive through OnThresholdLineDragged.
        /// </summary>
        private void InitializeTChart()
        {
            fastLine = new FastLine(0, FastLine.enStyle.Fast);
            fastLine.Dock = DockStyle.Fill;
            fastLine.Traces.AddTrace(0);
            fastLine.ToolStripStartStopControlsVisible = false;
            fastLine.Settings.UpdateXAxes = false;
            fastLine.Settings.EvtXAxesSpan += OnTChartXAxesSpan;
            fastLine.Settings.SettingsTrace[0].ConversionFactor = conversionFactor;
            fastLine.Settings.Tick = tick;
            fastLine.Settings.SignalUnit = new Unit(enUnit.Volt, settings.DataSourceSettings.SignalExponent);

            fastLine.Markers.AddNewMarkerEntity(detectionMarkerID, new List<int>() { 0 });
            fastLine.Markers.SetMarkerEntityColor(detectionMarkerID, Color.Red);
            if (settings.Application == MultiwellSettings.enApplication.Neuro)
            {
                fastLine.Markers.SetMarkerEntityPointer(detectionMarkerID, MarkerTool.enPointerStyle.TriangleUp, new Size(5, 5));
            }
            else
            {
                fastLine.Markers.SetMarkerEntityPointer(detectionMarkerID, MarkerTool.enPointerStyle.Line, new Size(1, 8));
            }
            fastLine.Markers.SetMarkerEntityPosition(detectionMarkerID, MarkerTool.enMarkerPos.BottomLeft);
            fastLine.Markers.SetMarkerEntityTitle(detectionMarkerID, "Detections");

            fastLine.Markers.AddNewDurationEntity(durationMarkerID, new List<int>() { 0 });
            fastLine.Markers.SetMarkerEntityColor(durationMarkerID, Color.Red);
            fastLine.Markers.SetMarkerEntityPointer(durationMarkerID, MarkerTool.enPointerStyle.Rectangle, new Size(5, 5));
            fastLine.Markers.SetMarkerEntityPosition(durationMarkerID, MarkerTool.enMarkerPos.BottomLeft);
            fastLine.Markers.SetMarkerEntityTitle(durationMarkerID, "Durations");

            fastLine.Markers.AddNewMarkerEntity(stimulationMarkerID, new List<int>() { 0 });
            fastLine.Markers.SetMarkerEntityColor(stimulationMarkerID, Colors.ControlIconOrange);
            fastLine.Markers.SetMarkerEntityPointer(stimulationMarkerID, MarkerTool.enPointerStyle.TriangleDown, new Size(5, 5));
            fastLine.Markers.SetMarkerEntityPosition(stimulationMarkerID, MarkerTool.enMarkerPos.TopLeft);
            fastLine.Markers.SetMarkerEntityTitle(stimulationMarkerID, "Stimuli");

            fastLine.Markers.AddNewDurationEntity(areaMarkerID, new List<int>() { 0 });
            fastLine.Markers.SetMarkerEntityColor(areaMarkerID, Colors.ControlIconBlue);
            fastLine.Markers.SetMarkerEntityPointer(areaMarkerID, MarkerTool.enPointerStyle.Rectangle, new Size(5, 5));
            fastLine.Markers.SetMarkerEntityPosition(areaMarkerID, MarkerTool.enMarkerPos.BottomLeft, 22);
            fastLine.Markers.SetMarkerEntityTitle(areaMarkerID, "Areas");

            fastLine.ColorLines.EvtLineDragged += OnThresholdLineDragged;

            panelTChart.Controls.Add(fastLine);
            // displayedTimeRange is valid only once the chart exists, so it is set here for the
            // first time.
            UpdateDisplayedTimeRangeFromTChart();
        }

        /// <summary>
        /// Builds the channel grid with single selection and a 0 to 5 s X range. It then lets the
        /// subclass lay out the channels for this well from the plate settings.
        /// </summary>
        private void InitializeMeaTraces()
        {
            displayMeaTrace = new MeaTraces();
            displayMeaTrace.Dock = DockStyle.Fill;
            displayMeaTrace.Settings.ShowXAxisControl = true;
            displayMeaTrace.ToolStripExcludeControlVisible = false;
            displayMeaTrace.ToolStripXSpanControlVisible = false;
            displayMeaTrace.ToolStripSelectControlVisible = true;
            displayMeaTrace.Settings.ShowYAxisControl = true;
            displayMeaTrace.Settings.MultipleSelection = false;
            displayMeaTrace.Settings.YAdjustStyle = MeaTraceSettings.enYAdjustStyle.Total;
            displayMeaTrace.Settings.XAxisRange = new MeaTraceSettings.AxisRange(0, Convert.Time("5 s"));
            displayMeaTrace.Settings.SignalExponent = settings.DataSourceSettings.SignalExponent;
            displayMeaTrace.YRange = new MeaTraceSettings.AxisRange(Convert.Voltage("-100 µV", settings.DataSourceSettings.SignalExponent),
                                                                    Convert.Voltage("100 µV", settings.DataSourceSettings.SignalExponent));
            displayMeaTrace.EvtChannelClicked += OnMeaTracesChannelClicked;
            displayMeaTrace.EvtChannelSelectButtonClicked += OnMeaTracesSelectChannelClicked;
            displayMeaTrace.Padding = new Padding(10, 10, 10, 0);

            panelMeaTrace.Controls.Add(displayMeaTrace);

            // Indexes the plate's wells by currentWell.ID, so the well ID must be a valid key
            // there.
            this.MakeDisplayLayout(this.settings.Plate.Wells[this.currentWell.ID]);
            this.displayMeaTrace.SetAreaColor(Color.FromArgb(100, Colors.ControlIconBlue));
        }

        private void InitializeNavPanel()
        {
            this.navPanelControl.Dock = DockStyle.Fill;
            this.navPanelControl.EvtMouseAction += OnNavPanelMouseAction;
            this.navPanelControl.SizeChanged += OnNavSizeChanged;
        }

        /// <summary>
        /// Removes the handlers attached during initialisation and clears the nav panel and chart
        /// data. Call it when the view is discarded, because the settings' EvtTick would otherwise
        /// keep the view referenced.
        /// </summary>
        public void Finish()
        {
            this.navPanelControl.EvtMouseAction -= OnNavPanelMouseAction;
            this.navPanelControl.SizeChanged -= OnNavSizeChanged;
            this.fastLine.ColorLines.EvtLineDragged -= OnThresholdLineDragged;
            this.displayMeaTrace.EvtChannelClicked -= OnMeaTracesChannelClicked;
            this.fastLine.Settings.EvtXAxesSpan -= OnTChartXAxesSpan;
            this.settings.DataSourceSettings.EvtTick -= OnTickChanged;
            this.navPanelControl.Clear();
            this.fastLine.Traces.ClearData();
        }
        #endregion

        protected abstract void SetTraceNames();

        protected abstract void OnMeaTracesChannelClicked(object sender, MeaTraces.ChannelClickedEventArgs e);

        protected abstract void OnNavSizeChanged(object sender, EventArgs e);

        /// <summary>
        /// Runs when the chart's span changes. The current start is clamped so the window fits
        /// inside the dose. For example, with a dose of 0 to 10 s, a 5 s span and a start of 8 s:
        /// min(10 − 5, 8) = 5, then max(0, 5) = 5. Because the lower clamp runs last, a span longer
        /// than the dose starts at Dose.From. The new span and start then go to the trace grid, the
        /// cached-data request and the nav window.
        /// </summary>
        private void OnTChartXAxesSpan(SettingsFastLine.ResetEventArgs e)
        {
            long newFrom = DisplayedTimeRange.From;
            newFrom = Math.Min(this.Dose.To - fastLine.Settings.XAxesSpan, newFrom);
            newFrom = Math.Max(this.Dose.From, newFrom);
            displayMeaTrace.XRange = fastLine.Settings.XAxesSpan;
            SetStartTimeStamp(this.Dose.Label, newFrom, true);
            this.lastNavFrom = newFrom;
            this.SetNavWindow(newFrom, newFrom + fastLine.Settings.XAxesSpan);
            this.UpdateDisplayedTimeRangeFromTChart();
        }

        #region Public Methods
        public abstract void SetStartTimeStamp(string dose, long timeStamp, bool justFromCache = false);

        public abstract void AddRequestedData(string dose, int channel, DataChunk<int> data);

        public abstract void AddDetectionTimestamps(string dose, int channel, List<long> timeStamps);

        public abstract void AddDurationMarkers(string dose, int channel, List<TimeRange> durations);

        public abstract void AddAreaMarkers(string dose, int channel, List<TimeRange> durations);

        public abstract void ClearDetectionTimestamps(string dose, int channel);

        protected abstract void MakeDisplayLayout(InfoWell well);

        protected abstract List<int> GetCurrentChannels();

        public abstract void UpdateChannelBinning(string dose, int channel, RawData.Binning binning, bool isRelativeDuration);

        public abstract void MakeNavigationRaster(string dose, int channel, List<long> timeStamps, int binCount);

        public abstract void MakeStimulationRaster(string dose, int channel, List<long> timeStamps, int binCount);

        public abstract void MakeLedStimulationRaster(string dose, int channel, Dictionary<int, List<long>> timeStamps, int binCount, InfoLedStimulator stimulator);

        public abstract void MakeDurationRaster(string dose, int channel, List<TimeRange> durations, int binCount);

        public abstract void MakeAreaRaster(string dose, int channel, List<TimeRange> durations, int binCount);

        public abstract void UpdateSingleTrace(string dose, int chan, long timeStamp);

        /// <summary>
        /// Stores the list given, without copying it.
        /// </summary>
        public void SetStimulationTimestamps(List<long> timestamps)
        {
            this.stimulationTimestamps = timestamps;
        }

        /// <summary>
        /// Stores the LED's intervals and makes sure the LED has a start-marker entity and a
        /// duration entity on trace 0. Both use the LED's colour and name, and an entity is added
        /// only if its ID is not present yet, so repeated calls restyle it rather than duplicate
        /// it.
        /// </summary>
        public void SetLedStimulationTimestamps(InfoLed led, List<(long start, long stop)> timestamps)
        {
            this.ledStimulationTimestamps[led] = timestamps;
            int startMarkerID = GetLedStartMarkerID(led);

            if (!this.fastLine.Markers.IsMarkerEntityPresent(startMarkerID))
            {
                this.fastLine.Markers.AddNewMarkerEntity(startMarkerID, new List<int>() { 0 });
            }

            this.fastLine.Markers.SetMarkerEntityColor(startMarkerID, LedColorCreator.GetLedColor(led));
            this.fastLine.Markers.SetMarkerEntityPointer(startMarkerID, MarkerTool.enPointerStyle.TriangleDown, new Size(5, 5));
            this.fastLine.Markers.SetMarkerEntityPosition(startMarkerID, MarkerTool.enMarkerPos.TopLeft);
            this.fastLine.Markers.SetMarkerEntityTitle(startMarkerID, led.Name);

            int durationMarkerID = GetLedDurationMarkerID(led);

            if (!this.fastLine.Markers.IsMarkerEntityPresent(durationMarkerID))
            {
                this.fastLine.Markers.AddNewDurationEntity(durationMarkerID, new List<int>() { 0 });
            }

            this.fastLine.Markers.SetMarkerEntityColor(durationMarkerID, LedColorCreator.GetLedColor(led));
            this.fastLine.Markers.SetMarkerEntityPointer(durationMarkerID, MarkerTool.enPointerStyle.TriangleDown, new Size(5, 5));
            this.fastLine.Markers.SetMarkerEntityPosition(durationMarkerID, MarkerTool.enMarkerPos.TopLeft);
            this.fastLine.Markers.SetMarkerEntityTitle(durationMarkerID, led.Name);
        }
        /// <summary>
        /// Counts down from Int32.MaxValue; for example, LED ID 2 gives 2147483645.
        /// </summary>
        protected int GetLedStartMarkerID(InfoLed led)
        {
            return Int32.MaxValue - led.ID;
        }
        /// <summary>
        /// Counts up from Int32.MinValue; for example, LED ID 2 gives −2147483646. Neither range
        /// meets the fixed IDs 0 to 3 for small LED IDs.
        /// </summary>
        protected int GetLedDurationMarkerID(InfoLed led)
        {
            return Int32.MinValue + led.ID;
        }

        /// <summary>
        /// Rebuilds the threshold lines for CurrentChannel, but only for the Neuro application.
        /// Calls from other threads are posted to the UI thread and return at once. All existing
        /// lines are removed first.
        /// </summary>
        public void SetThresholdLines(bool risingThreshold, long risingThresholdValue, bool fallingThreshold, long fallingThresholdValue)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetThresholdLines(SetThresholdLines), risingThreshold, risingThresholdValue, fallingThreshold, fallingThresholdValue);
                return;
            }

            if (settings.Application == MultiwellSettings.enApplication.Neuro)
            {
                this.fastLine.ColorLines.RemoveLines();
                if (risingThreshold)
                {
                    this.fastLine.ColorLines.AddLine(this.CurrentChannel, ColorLineTool.enLineOrientation.Horizontal, Color.Red, "Rising threshold");
                    this.fastLine.ColorLines.SetLinePosition(this.CurrentChannel, risingThresholdValue);
                    this.fastLine.ColorLines.SetLineVisible(this.CurrentChannel, true);
                    this.fastLine.ColorLines.SetMovable(this.CurrentChannel, this.thresholdLinesMovable);
                }
                if (fallingThreshold)
                {
                    // Falling lines use IDs −channel − 1, so channel 0 gets −1. This keeps them
                    // apart from the rising line, whose ID is the channel number (0 or more).
                    int fallingID = -this.CurrentChannel - 1;
                    this.fastLine.ColorLines.AddLine(fallingID, ColorLineTool.enLineOrientation.Horizontal, Color.Blue, "Falling threshold");
                    this.fastLine.ColorLines.SetLinePosition(fallingID, fallingThresholdValue);
                    this.fastLine.ColorLines.SetLineVisible(fallingID, true);
                    this.fastLine.ColorLines.SetMovable(fallingID, this.thresholdLinesMovable);
                }
            }
        }

        /// <summary>
        /// Stores the flag so later SetThresholdLines calls use it, and applies it to every line
        /// present now.
        /// </summary>
        public void SetThresholdLinesMovable(bool movable)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetFlag(SetThresholdLinesMovable), movable);
                return;
            }

            this.thresholdLinesMovable = movable;
            foreach (int id in this.fastLine.ColorLines.GetLineIDs())
            {
                fastLine.ColorLines.SetMovable(id, movable);
            }
        }

        public abstract void SetRois();
        #endregion

        #region Nav panel

        /// <summary>
        /// Forwards the nav panel's EvtEditSegments, wired in InitializeComponent, to this view's
        /// listeners.
        /// </summary>
        private void OnNavPanelControlEditSegments(object sender, EventArgs e)
        {
            this.EvtEditSegments?.Invoke(this, e);
        }

        /// <summary>
        /// A drag of the left or right edge resizes the window, and the chart is changed only on
        /// mouse-up; between mouse-ups displayedTimeRange stays fixed, so each move is measured
        /// from the same edges. Any other action centres the window on the cursor. While the button
        /// is held, only cached data is requested, and the full request goes out on mouse-up.
        /// </summary>
        private void OnNavPanelMouseAction(object sender, NavPanelControl.NavigationMouseEventArgs e)
        {
            if (e.MouseMode == NavPanelControl.enMouseMode.ResizeLeft)
                this.ResizeNavPanelLeft(e.RelativeXPosition, e.MouseAction == NavPanelControl.enMouseAction.Up);
            else if (e.MouseMode == NavPanelControl.enMouseMode.ResizeRight)
                this.ResizeNavPanelRight(e.RelativeXPosition, e.MouseAction == NavPanelControl.enMouseAction.Up);
            else
            {
                long newFrom = this.GetNavStartTimestamp(e.RelativeXPosition);
                long newTo = newFrom + this.fastLine.Settings.XAxesSpan;

                this.SetNavWindow(newFrom, newTo);
                this.lastNavFrom = newFrom;
                this.SetStartTimeStamp(this.Dose.Label, newFrom, e.MouseAction != NavPanelControl.enMouseAction.Up);
            }

            this.UpdateDisplayedTimeRangeFromTChart();
        }

        /// <summary>
        /// Moves the left edge in whole resizeTimeSteps and keeps the right edge fixed. For
        /// example, with a displayed range of 10–15 s, 1 s steps and the cursor at 7.4 s: steps =
        /// 2, and the cap (30 − 5)/1 = 25 allows it, giving 8–15 s. If the new start is pinned to
        /// Dose.From, the span falls back to the chart's current span. Nothing happens within one
        /// step of the left edge.
        /// </summary>
        private void ResizeNavPanelLeft(double relativeXPosition, bool updateTChart)
        {
            long position = this.GetResizeStartTimestamp(relativeXPosition);
            var displayedRange = this.DisplayedTimeRange;

            if (position <= displayedRange.From - this.resizeTimeStep)
            {
                int steps = (int)((displayedRange.From - position) / this.resizeTimeStep);
                // Limits growth so the new duration, To − newFrom, does not exceed maxSpan.
                steps = Math.Min(steps, (int)((this.maxSpan - displayedRange.To + displayedRange.From) / this.resizeTimeStep));

                long newFrom = Math.Max(this.Dose.From, displayedRange.From - steps * this.resizeTimeStep);
                long newSpan = newFrom == this.Dose.From ? this.fastLine.Settings.XAxesSpan : displayedRange.To - newFrom;
                newSpan = Math.Min(newSpan, this.maxSpan);

                this.SetNavWindow(newFrom, newFrom + newSpan);
                if (updateTChart)
                    this.UpdateXAxis(newSpan, newFrom);
            }
            else if (position >= displayedRange.From + this.resizeTimeStep)
            {
                int steps = (int)((position - displayedRange.From) / this.resizeTimeStep);
                steps = Math.Min(steps, (int)(displayedRange.Duration / this.resizeTimeStep));

                long newFrom = Math.Min(displayedRange.From + steps * this.resizeTimeStep, displayedRange.To - this.resizeTimeStep);
                long newSpan = displayedRange.To - newFrom;
                newSpan = Math.Min(newSpan, this.maxSpan);
                this.SetNavWindow(newFrom, newFrom + newSpan);
                if (updateTChart)
                    this.UpdateXAxis(newSpan, newFrom);
            }
        }

        /// <summary>
        /// Converts the chart's axis limits to timestamps through XAxisUnitFactor and floors each
        /// one to a tick multiple. For example, with a tick of 100, a value of 12345 becomes 12300.
        /// </summary>
        protected void UpdateDisplayedTimeRangeFromTChart()
        {
            this.displayedTimeRange = new TimeRange((long)(fastLine.XAxisMinimum / fastLine.Settings.XAxisUnitFactor) / this.tick * this.tick,
                                                    (long)(fastLine.XAxisMaximum / fastLine.Settings.XAxisUnitFactor) / this.tick * this.tick);
        }

        /// <summary>
        /// Applies a resized span to the chart with Notify switched off. This method itself updates
        /// the trace grid, lastNavFrom and the cached-data request, using the resize's own newFrom
        /// rather than OnTChartXAxesSpan's clamped start.
        /// </summary>
        protected virtual void UpdateXAxis(long newSpan, long newFrom)
        {
            this.fastLine.Settings.Notify = false;
            this.fastLine.XSpan(newSpan);
            this.fastLine.Settings.Notify = true;
            this.displayMeaTrace.XRange = newSpan;
            this.lastNavFrom = newFrom;
            SetStartTimeStamp(this.Dose.Label, newFrom, true);
        }

        /// <summary>
        /// Moves the right edge in whole steps and keeps From fixed. For example, with 10–15 s and
        /// the cursor at 18.5 s, steps = 3, giving 10–18 s. Shrinking stops at one resizeTimeStep,
        /// and growth stops at maxSpan.
        /// </summary>
        private void ResizeNavPanelRight(double relativeXPosition, bool updateTChart)
        {
            long position = this.GetResizeStopTimestamp(relativeXPosition);
            var displayedRange = this.DisplayedTimeRange;

            if (position < displayedRange.To - this.resizeTimeStep)
            {
                int steps = (int)((displayedRange.To - position) / this.resizeTimeStep);
                steps = Math.Min(steps, (int)(displayedRange.Duration / this.resizeTimeStep));

                long newSpan = Math.Max(displayedRange.Duration - steps * this.resizeTimeStep, this.resizeTimeStep);
                newSpan = Math.Min(newSpan, this.maxSpan);

                this.SetNavWindow(displayedRange.From, displayedRange.From + newSpan);
                if (updateTChart)
                    this.UpdateXAxis(newSpan, displayedRange.From);
            }
            else if (position > displayedRange.To + this.resizeTimeStep)
            {
                int steps = (int)((position - displayedRange.To) / this.resizeTimeStep);
                steps = Math.Min(steps, (int)((this.maxSpan - displayedRange.Duration) / this.resizeTimeStep));

                long newSpan = displayedRange.Duration + steps * this.resizeTimeStep;
                newSpan = Math.Min(newSpan, this.maxSpan);

                this.SetNavWindow(displayedRange.From, displayedRange.From + newSpan);
                if (updateTChart)
                    this.UpdateXAxis(newSpan, displayedRange.From);
            }
        }

        /// <summary>
        /// Reads the nav window's left edge as a relative position and converts it with the resize
        /// mapping: no centring, clamped to the dose, floored to the tick.
        /// </summary>
        public long GetCurrentNavStartTimestamp()
        {
            return this.GetResizeStartTimestamp(this.navPanelControl.GetNavWindowRelativeFrom());
        }

        public int GetNavPanelWidth()
        {
            return this.navPanelControl.NavPanelWidth;
        }

        /// <summary>
        /// Maps a relative position to the start of a window centred on it. For example, with
        /// Dose.From 0, totalDuration 60000, span 5000, tick 100 and a position of 0.51: 30600 −
        /// 2500 = 28100, which lies within [0, 55000] and is already a tick multiple.
        /// </summary>
        private long GetNavStartTimestamp(double relativePosition)
        {
            long position = (long)(relativePosition * this.totalDuration) + this.Dose.From;
            long span = this.fastLine.Settings.XAxesSpan;
            position -= span / 2;
            position = Math.Max(this.Dose.From, position);
            position = Math.Min(this.Dose.From + this.totalDuration - span, position);

            // Snaps relative to Dose.From, not to zero, so the result is Dose.From plus a whole
            // number of ticks.
            position = this.Dose.From + ((position - this.Dose.From) / tick) * tick;
            return position;
        }

        /// <summary>
        /// Like GetNavStartTimestamp without the half-span shift, so the edge follows the cursor
        /// itself. The result is clamped to [Dose.From, Dose.From + totalDuration].
        /// </summary>
        private long GetResizeStartTimestamp(double relativePosition)
        {
            long position = (long)(relativePosition * this.totalDuration) + this.Dose.From;
            position = Math.Max(this.Dose.From, position);
            position = Math.Min(this.Dose.From + this.totalDuration, position);

            position = this.Dose.From + ((position - this.Dose.From) / tick) * tick;
            return position;
        }

        private long GetResizeStopTimestamp(double relativePosition)
        {
            long position = (long)(relativePosition * this.totalDuration) + this.Dose.From;
            position = Math.Max(this.Dose.From, position);
            position = Math.Min(this.Dose.From + this.totalDuration, position);

            position = this.Dose.From + ((position - this.Dose.From) / tick) * tick;
            return position;
        }

        /// <summary>
        /// Takes the window width from the chart's current span.
        /// </summary>
        public void SetNavWindowStart(long from)
        {
            this.lastNavFrom = from;
            this.SetNavWindow(from, from + this.fastLine.Settings.XAxesSpan);
        }

        /// <summary>
        /// Converts timestamps to nav pixels at NavPanelWidth / totalDuration. For example, with a
        /// width of 800, totalDuration 60000 and a window of 12000 to 17000, the pixels are 160 and
        /// 226, because the casts truncate 226.67 to 226.
        /// </summary>
        private void SetNavWindow(long from, long to)
        {
            double factor = this.totalDuration > 0 ? (double)this.navPanelControl.NavPanelWidth / this.totalDuration : 1.0;
            int fromPosition = (int)((from - this.Dose.From) * factor);
            int toPosition = (int)((to - this.Dose.From) * factor);

            this.navPanelControl.SetNavWindow(fromPosition, toPosition);
        }
        #endregion
        #region Event handling
        protected void SignalDataRequest(DataRequestEventArgs e)
        {
            this.EvtDataRequest?.Invoke(this, e);
        }

        /// <summary>
        /// Refreshes the nav panel for the channels shown now. The channel list is read on the UI
        /// thread, and UpdateChannels runs on a pool thread. The await resumes on the UI thread,
        /// where the flag is cleared. A call that arrives while an update runs is dropped, not
        /// deferred. A disposed nav panel during the background work is ignored.
        /// </summary>
        public async void UpdateNavDisplay(int channel)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateUpdateNavDisplay(this.UpdateNavDisplay), channel);
                return;
            }

            if (this.navUpdateInProgress)
                return;

            List<int> currentChans = this.GetCurrentChannels();

            this.navUpdateInProgress = true;

            await Task.Run(() =>
            {
                try
                {
                    this.navPanelControl.UpdateChannels(currentChans, settings.DataSourceSettings.ConversionFactor);
                }
                catch (ObjectDisposedException)
                {

                }
            });

            this.navUpdateInProgress = false;
        }

        public void SetCacheIndicator(int from, int to)
        {
            this.navPanelControl.SetCacheIndicator(from, to);
        }

        public void ClearCacheIndicator()
        {
            this.navPanelControl.ClearCacheIndicator();
        }

        protected abstract void OnThresholdLineDragged(ColorLineTool.LinePositionEventArgs e);

        /// <summary>
        /// Called by subclasses from OnThresholdLineDragged to report the new value to the host.
        /// </summary>
        protected void SignalThresholdDragged(int channel, bool rising, long value)
        {
            this.EvtThresholdChanged?.Invoke(this, new ThresholdLineChangedEventArgs(channel, rising, value));
        }

        /// <summary>
        /// Asks the host for the thresholds of a channel in the current well; the answer is
        /// expected through SetThresholdLines.
        /// </summary>
        protected void SignalThresholdRequest(int channel)
        {
            this.EvtThresholdRequest?.Invoke(this, new ThresholdRequestEventArgs(this.currentWell, channel));
        }

        protected void SignalChannelSelection(WellIdentifier well, string dose, string channelLabel)
        {
            this.EvtChannelSelection?.Invoke(this, new ChannelSelectionEventArgs(well, dose, channelLabel));
        }

        /// <summary>
        /// Passes the grid's selected channels to the host as the representative selection for this
        /// well.
        /// </summary>
        private void OnMeaTracesSelectChannelClicked(object sender, MeaTraces.ChannelSelectButtonEventArgs e)
        {
            this.EvtRepresentativeSelection?.Invoke(this, new RepresentativeChannelSelectEventArgs(this.currentWell, e.SelectedChannels));
        }

        /// <summary>
        /// Posts itself to the UI thread when called from another thread.
        /// </summary>
        public void EnableButtonEditSegments(bool enable)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetFlag(EnableButtonEditSegments), enable);
                return;
            }

            this.navPanelControl.EnableButtonEditSegments(enable);
        }

        /// <summary>
        /// Sends the nav panel's current pixel width along with the channels, so the binning can
        /// match the strip.
        /// </summary>
        protected void SignalDetectionBinningRequest(string doseLabel, List<int> channels)
        {
            this.EvtDetectionBinningRequest?.Invoke(this, new DetectionBinningUpdateRequestEventArgs(this.currentWell, this.GetNavPanelWidth(), channels, doseLabel));
        }
        #endregion
        #region Layout
        /// <summary>
        /// Immutable snapshot of splitter positions, nav display mode, both nav settings objects
        /// and control size. GetLayout captures it and SetLayout applies it.
        /// </summary>
        internal class RawDataExplorerViewLayout
        {
            public RawDataExplorerViewLayout(int innerSplitterDistance, int outerSplitterDistance,
                                             bool navPanelShowsRawData, NavPanelSettings navRawDataSettings,
                                             NavPanelSettings navDetectionSettings, int width, int height)
            {
                this.InnerSplitterDistance = innerSplitterDistance;
                this.OuterSplitterDistance = outerSplitterDistance;

                this.NavPanelShowsRawData = navPanelShowsRawData;
                this.NavRawDataSettings = navRawDataSettings;
                this.NavDetectionSettings = navDetectionSettings;

                this.Width = width;
                this.Height = height;
            }

            public NavPanelSettings NavRawDataSettings { get; }
            public NavPanelSettings NavDetectionSettings { get; }
            public int InnerSplitterDistance { get; }
            public int OuterSplitterDistance { get; }
            public bool NavPanelShowsRawData { get; }
            public int Width { get; }
            public int Height { get; }
        }

        internal RawDataExplorerViewLayout GetLayout()
        {
            return new RawDataExplorerViewLayout(this.splitContainerInner.SplitterDistance, this.splitContainerOuter.SplitterDistance,
                                                 this.navPanelControl.ShowTraces, this.navPanelControl.RawDataSettings,
                                                 this.navPanelControl.DetectionSettings, this.Width, this.Height);
        }

        /// <summary>
        /// Resizes the control and moves the splitters only when one of those values differs, with
        /// layout suspended so everything is applied in one pass. Both nav settings objects are
        /// copied in every time.
        /// </summary>
        internal void SetLayout(RawDataExplorerViewLayout layout)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetLayout(SetLayout), layout);
                return;
            }
            if (this.splitContainerOuter.SplitterDistance != layout.OuterSplitterDistance || this.splitContainerInner.SplitterDistance != layout.InnerSplitterDistance ||
                this.navPanelControl.ShowTraces != layout.NavPanelShowsRawData || this.Width != layout.Width || this.Height != layout.Height)
            {
                this.Width = layout.Width;
                this.Height = layout.Height;
                this.SuspendLayout();
                this.splitContainerOuter.SplitterDistance = layout.OuterSplitterDistance;
                this.splitContainerInner.SplitterDistance = layout.InnerSplitterDistance;
                this.navPanelControl.ShowTraces = layout.NavPanelShowsRawData;
                this.ResumeLayout(true);
            }
            this.navPanelControl.RawDataSettings.Copy(layout.NavRawDataSettings);
            this.navPanelControl.DetectionSettings.Copy(layout.NavDetectionSettings);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Also disposes the two display controls created in code, since they are not in the
        /// components container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                displayMeaTrace?.Dispose();
                fastLine?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a control tree of one outer horizontal split, with the nav panel above and an
        /// inner split below that holds the trace grid panel on the left and the chart panel on the
        /// right. This tree must exist before the constructor sets up the nav panel.
        /// </summary>
        private void InitializeComponent()
        {
            TimeRange timeRange1 = new TimeRange(0, 1000000);
            this.splitContainerOuter = new SplitContainer();
            this.panelNav = new Panel();
            this.splitContainerInner = new SplitContainer();
            this.panelMeaTrace = new Panel();
            this.panelTChart = new Panel();
            this.navPanelControl = new NavPanelControl();
            ((ISupportInitialize)(this.splitContainerOuter)).BeginInit();
            this.splitContainerOuter.Panel1.SuspendLayout();
            this.splitContainerOuter.Panel2.SuspendLayout();
            this.splitContainerOuter.SuspendLayout();
            this.panelNav.SuspendLayout();
            ((ISupportInitialize)(this.splitContainerInner)).BeginInit();
            this.splitContainerInner.Panel1.SuspendLayout();
            this.splitContainerInner.Panel2.SuspendLayout();
            this.splitContainerInner.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainerOuter
            // 
            this.splitContainerOuter.Dock = DockStyle.Fill;
            this.splitContainerOuter.Location = new Point(0, 0);
            this.splitContainerOuter.Name = "splitContainerOuter";
            this.splitContainerOuter.Orientation = Orientation.Horizontal;
            this.splitContainerOuter.Panel1.Controls.Add(this.panelNav);
            this.splitContainerOuter.Panel2.Controls.Add(this.splitContainerInner);
            this.splitContainerOuter.Size = new Size(842, 516);
            this.splitContainerOuter.SplitterDistance = 104;
            this.splitContainerOuter.TabIndex = 0;
            // 
            // panelNav
            // 
            this.panelNav.BorderStyle = BorderStyle.FixedSingle;
            this.panelNav.Controls.Add(this.navPanelControl);
            this.panelNav.Dock = DockStyle.Fill;
            this.panelNav.Location = new Point(0, 0);
            this.panelNav.Name = "panelNav";
            this.panelNav.Size = new Size(842, 104);
            this.panelNav.TabIndex = 1;
            // 
            // splitContainerInner
            // 
            this.splitContainerInner.Dock = DockStyle.Fill;
            this.splitContainerInner.Location = new Point(0, 0);
            this.splitContainerInner.Name = "splitContainerInner";
            this.splitContainerInner.Panel1.Controls.Add(this.panelMeaTrace);
            this.splitContainerInner.Panel2.Controls.Add(this.panelTChart);
            this.splitContainerInner.Size = new Size(842, 408);
            this.splitContainerInner.SplitterDistance = 404;
            this.splitContainerInner.TabIndex = 0;
            // 
            // panelMeaTrace
            // 
            this.panelMeaTrace.BorderStyle = BorderStyle.FixedSingle;
            this.panelMeaTrace.Dock = DockStyle.Fill;
            this.panelMeaTrace.Location = new Point(0, 0);
            this.panelMeaTrace.Name = "panelMeaTrace";
            this.panelMeaTrace.Size = new Size(404, 408);
            this.panelMeaTrace.TabIndex = 0;
            // 
            // panelTChart
            // 
            this.panelTChart.BorderStyle = BorderStyle.FixedSingle;
            this.panelTChart.Dock = DockStyle.Fill;
            this.panelTChart.Location = new Point(0, 0);
            this.panelTChart.Name = "panelTChart";
            this.panelTChart.Size = new Size(434, 408);
            this.panelTChart.TabIndex = 0;
            // 
            // navPanelControl
            // 
            this.navPanelControl.Dock = DockStyle.Fill;
            this.navPanelControl.DragDropUpdateStep = 4;
            this.navPanelControl.Location = new Point(0, 0);
            this.navPanelControl.Name = "navPanelControl";
            this.navPanelControl.Padding = new Padding(10, 10, 10, 0);
            this.navPanelControl.Size = new Size(840, 102);
            this.navPanelControl.TabIndex = 0;
            this.navPanelControl.TimeRange = timeRange1;
            this.navPanelControl.EvtEditSegments += new EventHandler(this.OnNavPanelControlEditSegments);
            // 
            // RawDataExplorerView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerOuter);
            this.Name = "RawDataExplorerView";
            this.Size = new Size(842, 516);
            this.splitContainerOuter.Panel1.ResumeLayout(false);
            this.splitContainerOuter.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitContainerOuter)).EndInit();
            this.splitContainerOuter.ResumeLayout(false);
            this.panelNav.ResumeLayout(false);
            this.splitContainerInner.Panel1.ResumeLayout(false);
            this.splitContainerInner.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitContainerInner)).EndInit();
            this.splitContainerInner.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region Event args classes
        /// <summary>
        /// Carries a request for samples. JustFromCache is true while a drag is still in progress
        /// and false on mouse-up, when the full request goes out.
        /// </summary>
        public class DataRequestEventArgs : EventArgs
        {
            public DataRequestEventArgs(WellIdentifier well, string dose, List<int> channels, TimeRange timeRange, bool justFromCache)
            {
                this.Well = well;
                this.Dose = dose;
                this.Channels = channels;
                this.TimeRange = timeRange;
                this.JustFromCache = justFromCache;
            }

            public WellIdentifier Well { get; }
            public string Dose { get; }
            public List<int> Channels { get; }
            public TimeRange TimeRange { get; }
            public bool JustFromCache { get; }
        }

        /// <summary>
        /// The Channel and RisingThreshold values identify which threshold line moved;
        /// ThresholdValue is its new position.
        /// </summary>
        public class ThresholdLineChangedEventArgs : EventArgs
        {
            public ThresholdLineChangedEventArgs(int channel, bool risingThreshold, long thresholdValue)
            {
                this.Channel = channel;
                this.RisingThreshold = risingThreshold;
                this.ThresholdValue = thresholdValue;
            }

            public bool RisingThreshold { get; }
            public long ThresholdValue { get; }
            public int Channel { get; }
        }

        public class ThresholdRequestEventArgs : EventArgs
        {
            public ThresholdRequestEventArgs(WellIdentifier well, int channel)
            {
                this.Well = well;
                this.Channel = channel;
            }

            public WellIdentifier Well { get; }
            public int Channel { get; }
        }

        public class ChannelSelectionEventArgs : EventArgs
        {
            public ChannelSelectionEventArgs(WellIdentifier well, string dose, string channelLabel)
            {
                this.Well = well;
                this.Dose = dose;
                this.ChannelLabel = channelLabel;
            }

            public WellIdentifier Well { get; }
            public string Dose { get; }
            public string ChannelLabel { get; }
        }

        /// <summary>
        /// Selection holds the channel indices selected in the trace grid.
        /// </summary>
        public class RepresentativeChannelSelectEventArgs : EventArgs
        {
            public RepresentativeChannelSelectEventArgs(WellIdentifier well, List<int> selection)
            {
                this.Well = well;
                this.Selection = selection;
            }

            public WellIdentifier Well { get; }
            public List<int> Selection { get; }
        }

        /// <summary>
        /// Width is the nav panel width in pixels at the time of the request.
        /// </summary>
        public class DetectionBinningUpdateRequestEventArgs : EventArgs
        {
            public DetectionBinningUpdateRequestEventArgs(WellIdentifier well, int width, List<int> channels, string dose)
            {
                this.Well = well;
                this.Width = width;
                this.Channels = channels;
                this.Dose = dose;
            }

            public WellIdentifier Well { get; }
            public List<int> Channels { get; }
            public string Dose { get; }
            public int Width { get; }
        }
        #endregion

        #region Private delegate methods
        /// <summary>
        /// Signatures used with BeginInvoke to re-enter these methods on the UI thread;
        /// DelegateSetFlag serves both SetThresholdLinesMovable and EnableButtonEditSegments.
        /// </summary>
        private delegate void DelegateUpdateNavDisplay(int channel);

        private delegate void DelegateSetFlag(bool movable);

        private delegate void DelegateSetThresholdLines(bool risingThreshold, long risingThresholdValue, bool fallingThreshold, long fallingThresholdValue);

        private delegate void DelegateSetLayout(RawDataExplorerViewLayout layout);
        #endregion
    }
}
