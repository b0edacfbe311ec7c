/*
 * Shows a PSTH as a WinForms control: a raster chart in the upper table row draws spikes as marks
 * on per-repeat traces, and a TeeChart histogram in the lower row draws spike rates per bin. Spike
 * timestamps enter through AddTimeStamps and are shifted to be relative to a trigger time kept in
 * a RepeatCollection, whose repeat IDs are also used as raster trace IDs. The repeat count is
 * capped at Settings.MaxNumberOfTraces by dropping the oldest repeat together with its trace.
 * Histogram data arrives separately as PSTH bins through SetPSTHBins, SetContinuousBins or
 * SetHistogram, and is marshalled to the UI thread where those methods do so. Both charts share
 * one time window (xAxisMinimum, xAxisSpan) held as long microsecond values and scaled by 1e-6 for
 * the histogram's seconds axis; Initialize or Clear must run before data arrives because they
 * create repeats and spikeCounts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Branelor.NeuroTools;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Neuro;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Utilities;
using Branelor.TChart.FastLine;
using Branelor.Tools;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Export;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;
using FastLine = Branelor.TChart.FastLine.FastLine;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// The raster chart is added to row 0 of tableLayoutPanel in the constructor, while the
    /// designer places tChartHist in row 1.
    /// </summary>
    public class PSTHPlot : UserControl
    {
        /// <summary>
        /// Carries the plot's ID so one handler shared by several plots can tell which plot was
        /// clicked.
        /// </summary>
        public class ClickEventArgs : EventArgs
        {
            public int ID { get; }
            public ClickEventArgs(int id)
            {
                ID = id;
            }
        }

        /// <summary>
        /// Result of GetVisibleRangeInfo: the first and last trigger index in view, and the trigger
        /// timestamps at those indexes.
        /// </summary>
        public class PSTHVisibleAxisRangeInfo
        {
            public int StartTrigger { get; set; }
            public int EndTrigger { get; set; }
            public long StartTime { get; set; }
            public long EndTime { get; set; }
        }

        /// <summary>
        /// These delegates let public methods re-queue themselves on the UI thread with BeginInvoke
        /// when called from another thread.
        /// </summary>
        private delegate void DelegateInit();
        private delegate void DelegatePositionChart();
        private delegate void DelegateSetChannelBoder(Color color, int lineWidth);
        private delegate void DelegateSetContinuousBins(List<PSTHBin> continuous);
        private delegate void DelegateSetPSTHBins(PSTH fullPsth);

        private FastLine tChartRaster;
        /// <summary>
        /// Taken by AddTimeStamps and Clear, so Clear cannot swap in a new repeats collection while
        /// timestamps are being routed to traces.
        /// </summary>
        private readonly object settingsLock = new object();

        /// <summary>
        /// Last trace ID handed out. It is 0 after Clear, so the first trace created by
        /// StartNewTrace gets ID 1. Continuous mode writes all timestamps to this trace.
        /// </summary>
        private int currentTraceID;
        /// <summary>
        /// Left edge and width of the shared time window in microseconds; SetRasterXAxis and
        /// SetHistogramXAxis both read them.
        /// </summary>
        private long xAxisMinimum;
        private long xAxisSpan = Convert.Time("10 s");

        public event EventHandler<ClickEventArgs> EvtClick;
        public PSTHPlotSettings Settings { get; }
        public int ID { get; }

        /// <summary>
        /// Larger of the two charts' bottom-axis maxima, truncated to long.
        /// </summary>
        public long XAxisMaximum => (long)Math.Max(tChartHist.Axes.Bottom.Maximum, tChartRaster.XAxisMaximum);

        /// <summary>
        /// Setting a non-empty label measures it with labelFont so OnPaint can draw it at (2, 2). A
        /// null or empty label leaves labelRect unchanged, but OnPaint then draws nothing.
        /// </summary>
        public string Label
        {
            get => label;
            set
            {
                label = value;
                if (label?.Length > 0)
                {
                    var size = TextRenderer.MeasureText(label, labelFont);
                    labelRect = new Rectangle(2, 2, size.Width, size.Height);
                }
            }
        }

        public double YAxisMaximum
        {
            set => tChartHist.Chart.Axes.Left.Maximum = value;
        }

        public Brush LabelBrush { get; set; } = Brushes.Black;

        /// <summary>
        /// Acquired in OnBeforeDrawHistogram and released in OnAfterDrawHistogram, and also held
        /// while histogram axes or bins change. A Mutex is re-entrant for its owning thread, so
        /// only other threads are blocked. Nested acquisitions on one thread, such as SetPSTHBins
        /// calling SetLabelIncrement, still work because each WaitOne is matched by a ReleaseMutex.
        /// </summary>
        private Mutex histogramPaintMutex = new Mutex(false);
        private ColorLine colorLineHist;
        /// <summary>
        /// ID of the vertical trigger marker in the raster chart's ColorLines.
        /// </summary>
        private const int colorLineRasterID = 0;

        /// <summary>
        /// Null until SetChannelBorder is called, so no border is drawn before then.
        /// </summary>
        private Pen borderPen;
        private string label;
        private Rectangle labelRect;
        private readonly Font labelFont = new Font("Arial", 8);
        private readonly StringFormat labelFormat = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near };

        /// <summary>
        /// Trigger windows built from PreTrigger, PostTrigger and bin width; each repeat's ID is
        /// the raster trace ID its spikes go to.
        /// </summary>
        private RepeatCollection repeats;
        /// <summary>
        /// Most recent full PSTH, read by GetData in triggered mode and by GetVisibleRangeInfo.
        /// </summary>
        private PSTH spikeCounts;

        /// <summary>
        /// Builds the raster chart, styles the histogram, subscribes to settings changes, and sends
        /// clicks on the raster, histogram or panel to EvtClick.
        /// </summary>
        public PSTHPlot(int id)
        {
            ID = id;
            InitializeComponent();

            tChartRaster = new FastLine(0, FastLine.enStyle.raster)
            {
                ToolStripVisible = false,
                Dock = DockStyle.Fill,
            };
            tChartRaster.Settings.XAxesSpan = xAxisSpan;
            tChartRaster.XAxisVisible = false;
            tChartRaster.ZoomAllowed = false;
            // With automatic x updates off, the raster window changes only through SetRasterXAxis.
            tChartRaster.Settings.UpdateXAxes = false;
            ((SettingsRasterTrace)tChartRaster.Settings).MaximumLinesPerTrace = 1000;
            
            tChartRaster.TChart.Click += OnClick;

            tableLayoutPanel.Controls.Add(tChartRaster, 0, 0);

            // The classic style is applied first, and the settings below override parts of it.
            TeeChartStyler.ConvertToClassicStyle(tChartHist);
            tChartHist.Panel.Gradient.Visible = false;
            tChartHist.Panel.Color = Color.Transparent;
            tChartHist.Aspect.View3D = false;
            tChartHist.Walls.Visible = false;
            tChartHist.Panel.Pen.Visible = false;
            tChartHist.Panel.Bevel.Inner = BevelStyles.None;
            tChartHist.Panel.Bevel.Outer = BevelStyles.None;
            tChartHist.Panel.Bevel.Width = 0;
            tChartHist.Header.Text = "";
            tChartHist.Legend.Visible = false;
            tChartHist.Zoom.Direction = ZoomDirections.None;
            tChartHist.BeforeDraw += OnBeforeDrawHistogram;
            tChartHist.AfterDraw += OnAfterDrawHistogram;
            tChartHist.Click += OnClick;

            Settings = new PSTHPlotSettings();
            Settings.EvtColorChanged += OnColorChanged;
            Settings.EvtDisplayModeChanged += OnDisplayModeChanged;
            Settings.EvtIntervalChanged += OnIntervalChanged;
            Settings.EvtMaxNumberTracesChanged += OnMaxNumberTracesChanged;
            Settings.EvtYAxisAdjustModeChanged += OnYAxisAdjustModeChanged;
            Settings.EvtYAxisScrollPositionChanged += OnYAxisScrollPositionChanged;

            tableLayoutPanel.BackColor = Color.Transparent;
            tableLayoutPanel.Click += OnClick;
            
            // Runs after Settings is created because it reads Settings.ColorLineColor.
            InitializeColorLines();
        }

        /// <summary>
        /// Creates the trigger marker at time zero in both charts. Both start hidden and fixed in
        /// place; OnDisplayModeChanged turns them on in triggered mode.
        /// </summary>
        private void InitializeColorLines()
        {
            tChartRaster.ColorLines.AddLine(colorLineRasterID, ColorLineTool.enLineOrientation.vertical, Settings.ColorLineColor, "RasterLine");
            tChartRaster.ColorLines.SetMovable(colorLineRasterID, false);
            tChartRaster.ColorLines.SetLineVisible(colorLineRasterID, false);

            colorLineHist = new ColorLine(tChartHist.Chart) { AllowDrag = false, Active = false };
            colorLineHist.Pen.Color = Settings.ColorLineColor;
            colorLineHist.Pen.Width = 2;
            colorLineHist.Axis = tChartHist.Axes.Bottom;
            colorLineHist.DrawBehind = false;
        }

        /// <summary>
        /// When called off the UI thread, this queues itself and returns at once, so repeats and
        /// spikeCounts exist only once the queued call has run.
        /// </summary>
        public void Initialize()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateInit(Initialize));
                return;
            }

            psth.LinesPen.Color = Settings.HistogramBorderColor;
            psth.Color = Settings.HistogramFaceColor;
            psth.Clear();
            psth.Visible = false;
            // The left axis stays at a fixed 0 minimum with hidden labels until a bin with a
            // positive rate arrives in SetPSTHBins, SetContinuousBins or SetHistogram.
            tChartHist.Axes.Left.Automatic = false;
            tChartHist.Axes.Left.AutomaticMaximum = false;
            tChartHist.Axes.Left.Minimum = 0;
            tChartHist.Axes.Left.Labels.Visible = false;
            tChartHist.Axes.Bottom.Automatic = false;
            SetHistogramXAxis();
            // Pads the bottom axis by one pixel on each side.
            tChartHist.Axes.Bottom.MaximumOffset = 1;
            tChartHist.Axes.Bottom.MinimumOffset = 1;

            // Keeps the raster in step when the user pans the histogram.
            tChartHist.Scroll += OnHistScroll;

            ResetBottomAxisLabels();
            PositionRasterChart();

            repeats = new RepeatCollection(Settings.PreTrigger, Settings.PostTrigger, Settings.HistogramBinWidth);
            spikeCounts = PSTH.CreateByBinWidth(Settings.HistogramBinWidth, Settings.PreTrigger, Settings.PostTrigger);
        }

        /// <summary>
        /// Resets traces, histogram, trace IDs and the window start to 0, keeping the current span.
        /// It then builds a new repeats collection and a new spikeCounts from the current settings.
        /// This method is not marshalled to the UI thread.
        /// </summary>
        public void Clear()
        {
            lock (settingsLock)
            {
                tChartRaster.Traces.RemoveTraces();
                psth.Clear();
                psth.Visible = false;
                psth.LinePen.Visible = false;
                psth.LinesPen.Visible = false;
                currentTraceID = 0;
                xAxisMinimum = 0;
                SetRasterXAxis();
                SetHistogramXAxis();
                tChartHist.Axes.Left.Labels.Visible = false;
                ResetBottomAxisLabels();

                repeats = new RepeatCollection(Settings.PreTrigger, Settings.PostTrigger, Settings.HistogramBinWidth);
                spikeCounts = PSTH.CreateByBinWidth(Settings.HistogramBinWidth, Settings.PreTrigger, Settings.PostTrigger);
            }
        }

        /// <summary>
        /// Removes only the raster traces; repeats and currentTraceID are kept.
        /// </summary>
        public void ClearRasterTraces()
        {
            tChartRaster.Traces.RemoveTraces();
        }

        /// <summary>
        /// Picks the routing by display mode under settingsLock.
        /// </summary>
        public void AddTimeStamps(List<long> timeStamps)
        {
            lock (settingsLock)
            {
                if (Settings.DisplayMode == PSTHPlotSettings.enDisplayMode.Continuous)
                {
                    AddTimeStampsContinuous(timeStamps);
                }
                else
                {
                    AddTimeStampsTriggered(timeStamps);
                }
            }
        }

        /// <summary>
        /// Puts every timestamp on the current trace, measured from the trigger time of the oldest
        /// repeat, or from 0 when there is none. Example: repeats[0].TriggerTime 5,000,000 and
        /// timestamp 5,250,000 give 250,000. Trimming old repeats moves this base to the next
        /// repeat.
        /// </summary>
        private void AddTimeStampsContinuous(List<long> timeStamps)
        {
            var timeStampsByTrace = new Dictionary<int, List<long>>();
            var repeatStartTime = 0L;
            if (repeats.Count > 0) repeatStartTime = repeats[0].TriggerTime;
            timeStampsByTrace.Add(currentTraceID, timeStamps.Select(x => x - repeatStartTime).ToList());
            ((RasterTrace)tChartRaster.Traces).AddRasterTimeStamps(timeStampsByTrace);
        }

        /// <summary>
        /// Each key returned for a timestamp is a repeat ID and a trace ID. A timestamp that falls
        /// in several repeats is added to each of them, relative to that repeat's own trigger.
        /// Example: triggers at 1,000,000 and 1,300,000 and t = 1,400,000 give 400,000 and 100,000.
        /// </summary>
        private void AddTimeStampsTriggered(List<long> timeStamps)
        {
            var timeStampsByTrace = new Dictionary<int, List<long>>();
            foreach (var t in timeStamps.ToList())
            {
                foreach (var traceID in repeats.GetBinsforTimeStamp(t).Keys)
                {
                    // Traces are created lazily when their first spike arrives, and currentTraceID
                    // follows the newest one created.
                    if (!tChartRaster.Traces.ContainsTrace(traceID))
                    {
                        tChartRaster.Traces.AddTrace(traceID);
                        tChartRaster.Traces.SetTraceLabel(traceID, traceID.ToString());
                        currentTraceID = traceID;
                    }

                    if (!timeStampsByTrace.ContainsKey(traceID)) timeStampsByTrace.Add(traceID, new List<long>());
                    timeStampsByTrace[traceID].Add(t - repeats.GetRepeatWithID(traceID).TriggerTime);
                }
            }

            ((RasterTrace)tChartRaster.Traces).AddRasterTimeStamps(timeStampsByTrace);
        }

        /// <summary>
        /// Rebuilds the repeat list from the given triggers. After each add, the oldest repeat and
        /// its raster trace are dropped if the limit is exceeded. Example: a limit of 3 with
        /// triggers t1 to t5 keeps t3, t4 and t5.
        /// </summary>
        public void SetTriggerTimeStamps(List<long> triggerTimeStamps)
        {
            repeats.Clear();
            foreach (var t in triggerTimeStamps)
            {
                repeats.AddRepeat(t);
                if (repeats.Count > Settings.MaxNumberOfTraces)
                {
                    var rep = repeats[0];
                    tChartRaster.Traces.RemoveTrace(rep.ID);
                    repeats.Remove(rep);
                }
            }
        }

        /// <summary>
        /// Opens trace currentTraceID + 1 and a repeat starting at startTime, then trims the oldest
        /// repeat and the trace with that repeat's ID when the limit is exceeded.
        /// </summary>
        public void StartNewTrace(long startTime)
        {
            currentTraceID++;
            tChartRaster.Traces.AddTrace(currentTraceID);
            tChartRaster.Traces.SetTraceLabel(currentTraceID, currentTraceID.ToString());
            repeats.AddRepeat(startTime);
            if (repeats.Count > Settings.MaxNumberOfTraces)
            {
                var rep = repeats[0];
                tChartRaster.Traces.RemoveTrace(rep.ID);
                repeats.Remove(rep);
            }
        }

        /// <summary>
        /// Batch form of StartNewTrace. All trace IDs are added in one call, then labels and
        /// repeats are set one by one with the same trimming. Example: currentTraceID 4 and three
        /// start times give traces 5, 6 and 7, leaving currentTraceID at 7. A null or empty list
        /// does nothing.
        /// </summary>
        public void StartNewTraces(List<long> startTimes)
        {
            if (startTimes?.Count > 0)
            {
                var traceIDs = new List<int>();
                for (var i = 0; i < startTimes.Count; i++)
                {
                    traceIDs.Add(currentTraceID + i + 1);
                }
                tChartRaster.Traces.AddTraces(traceIDs);

                for (var i = 0; i < startTimes.Count; i++)
                {
                    var traceID = traceIDs[i];
                    var t = startTimes[i];
                    tChartRaster.Traces.SetTraceLabel(traceID, traceID.ToString());
                    repeats.AddRepeat(t);
                    if (repeats.Count > Settings.MaxNumberOfTraces)
                    {
                        var rep = repeats[0];
                        tChartRaster.Traces.RemoveTrace(rep.ID);
                        repeats.Remove(rep);
                    }
                }

                currentTraceID += startTimes.Count;
            }
        }

        /// <summary>
        /// Minimum and maximum use the same microsecond units; the span is their difference.
        /// </summary>
        public void SetXAxis(long minimum, long maximum)
        {
            xAxisMinimum = minimum;
            xAxisSpan = maximum - minimum;
            SetRasterXAxis();
            SetHistogramXAxis();
            ResetBottomAxisLabels();
        }

        /// <summary>
        /// Converts to seconds under the mutex so a paint never sees a new minimum with an old
        /// maximum. Example: minimum 2,000,000 and span 10,000,000 give an axis from 2 to 12 s.
        /// </summary>
        private void SetHistogramXAxis()
        {
            histogramPaintMutex.WaitOne();
            tChartHist.Axes.Bottom.Minimum = xAxisMinimum * 1e-6;
            tChartHist.Axes.Bottom.Maximum = (xAxisMinimum + xAxisSpan) * 1e-6;
            histogramPaintMutex.ReleaseMutex();
        }

        private void SetRasterXAxis()
        {
            // Suspending paint keeps the raster from drawing between the minimum and span changes.
            tChartRaster.SuspendPaint();
            tChartRaster.SetXAxisMinimum(xAxisMinimum);
            tChartRaster.Settings.XAxesSpan = xAxisSpan;
            tChartRaster.ResumePaint();
        }

        /// <summary>
        /// Changes the span and moves the window so it reaches the last histogram point without
        /// starting before the first. Example: points from 0.05 to 20.05 s with minimum 0 and span
        /// 10,000,000 move the minimum to 10,050,000. When the span is wider than the data, the
        /// second check wins and the window starts at the first point.
        /// </summary>
        public void SetXAxisSpan(long span)
        {
            var psthMax = (long)(psth.XValues.Maximum * 1e6);
            var psthMin = (long)(psth.XValues.Minimum * 1e6);
            if (xAxisMinimum + span < psthMax) xAxisMinimum = psthMax - span;
            if (xAxisMinimum < psthMin) xAxisMinimum = psthMin;

            xAxisSpan = span;
            SetRasterXAxis();
            SetHistogramXAxis();
            ResetBottomAxisLabels();
        }

        private void ResetBottomAxisLabels()
        {
            SetLabelIncrement();
            tChartHist.Invalidate();
        }

        /// <summary>
        /// Aims for about one label per 40 pixels of control width and rounds the raw step up to 2,
        /// 5 or 10 times a power of ten. Example: span 10 s and Width 533 give a raw step of
        /// 0.7505; base10 is 10 and 7.505 &gt; 5, so the increment is 1 s. Nothing changes while
        /// the histogram is empty.
        /// </summary>
        private void SetLabelIncrement()
        {
            var pivot = 40;
            if (psth.YValues.Count > 0)
            {
                histogramPaintMutex.WaitOne();
                var increment = xAxisSpan * 1e-6 / (Width / (double)pivot);
                // base10 scales the raw increment into the range [1, 10), so the comparisons below
                // pick the step.
                var base10 = Math.Pow(10, -Math.Floor(Math.Log10(increment)));
                var base_ = (double)2;
                if (increment * base10 > 5) base_ = 10;
                else if (increment * base10 > 2) base_ = 5;
                var incr = base_ / base10;
                tChartHist.Axes.Bottom.Increment = incr;
                histogramPaintMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Panning moves the histogram's bottom axis. The new minimum is copied back in
        /// microseconds and the raster is shifted to match, keeping the span.
        /// </summary>
        private void OnHistScroll(object sender, EventArgs e)
        {
            xAxisMinimum = (long)(tChartHist.Axes.Bottom.Minimum * 1e6);
            SetRasterXAxis();
        }

        /// <summary>
        /// Aligns the raster's plot rectangle with the histogram's plot area so both time axes line
        /// up horizontally. It is called after every histogram draw, so it follows resizes and axis
        /// label width changes.
        /// </summary>
        private void PositionRasterChart()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegatePositionChart(PositionRasterChart));
            }
            else
            {
                tChartRaster.SuspendPaint();
                var newRect = tChartRaster.ChartRectangle;
                var fullRect = tChartHist.Chart.ChartRect;
                newRect.X = fullRect.X - 3;
                newRect.Width = fullRect.Width + 3;
                newRect.Y = fullRect.Y;
                newRect.Height = fullRect.Height + 30;
                tChartRaster.ChartRectangle = newRect;
                tChartRaster.ResumePaint();
                tChartRaster.Invalidate();
            }
        }

        /// <summary>
        /// Merges a full PSTH into the histogram series. Each bin is plotted at its centre,
        /// BinIndex*w + w/2 seconds: with w 0.05 s, bin 3 lands at 0.175. New centres are appended
        /// and existing ones are updated in place. A null PSTH is ignored, and calls from other
        /// threads return before the update runs.
        /// </summary>
        public void SetPSTHBins(PSTH fullPsth)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetPSTHBins(SetPSTHBins), fullPsth);
            }
            else if (fullPsth != null)
            {
                var binWidthSec = Settings.HistogramBinWidth * 1e-6;
                histogramPaintMutex.WaitOne();

                var bins = fullPsth.GetBins().ToList();
                if (!psth.Visible)
                {
                    if (bins.Any(x => x.SpikesPerSecond > 0)) psth.Visible = true;
                }

                foreach (var bin in bins)
                {
                    var xValue = bin.BinIndex * binWidthSec + 0.5 * binWidthSec;
                    if (psth.XValues.Count == 0 || !psth.XValues.Value.Contains(xValue))
                    {
                        psth.Add(xValue, bin.SpikesPerSecond);
                        // When the series had been empty, a point with value -1 is added one bin
                        // to the right. Example: bin 0 adds 0.025 and 0.075, and a later bin 1 at
                        // 0.075 overwrites that -1 through the update branch.
                        if (psth.XValues.Count == 1) psth.Add(xValue + binWidthSec, -1);
                    }
                    else if (psth.XValues.Value.Contains(xValue))
                    {
                        var existingIndex = psth.XValues.IndexOf(xValue);
                        if (existingIndex >= 0 && psth.YValues.Count > existingIndex)
                        {
                            psth.YValues.Value[existingIndex] = bin.SpikesPerSecond;
                            psth.YValues.Modified = true;
                        }
                    }
                }

                // Kept for GetData and GetVisibleRangeInfo.
                spikeCounts = fullPsth;

                // Scales the rate axis from 0 to the largest value, or to 0..1 while no value is
                // positive, so the axis range is never empty.
                if (psth.YValues.Maximum > 0) tChartHist.Axes.Left.SetMinMax(0, psth.YValues.Maximum);
                else tChartHist.Axes.Left.SetMinMax(0, 1);
                ResetBottomAxisLabels();

                // Once any bin has a positive rate, the axis labels are shown, and they stay shown
                // until Clear.
                if (!tChartHist.Axes.Left.Labels.Visible)
                {
                    if (bins.Any(x => x.SpikesPerSecond > 0))
                    {
                        tChartHist.Axes.Left.Labels.Visible = true;
                        tChartRaster.Invalidate();
                    }
                }

                histogramPaintMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Same merge as SetPSTHBins for a running stream of bins. It then drops points more than
        /// 10% of the visible span left of the window so the series does not grow without bound. It
        /// does not change spikeCounts.
        /// </summary>
        public void SetContinuousBins(List<PSTHBin> continuousBins)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetContinuousBins(SetContinuousBins), continuousBins);
                return;
            }

            var binWidthSec = Settings.HistogramBinWidth * 1e-6;
            histogramPaintMutex.WaitOne();

            if (!psth.Visible)
            {
                if (continuousBins.Any(x => x.SpikesPerSecond > 0)) psth.Visible = true;
            }

            foreach (var bin in continuousBins)
            {
                var xValue = bin.BinIndex * binWidthSec + 0.5 * binWidthSec;
                if (psth.XValues.Count == 0 || !psth.XValues.Value.Contains(xValue))
                {
                    psth.Add(xValue, bin.SpikesPerSecond);
                    if (psth.XValues.Count == 1) psth.Add(xValue + binWidthSec, -1);
                }
                else if (psth.XValues.Value.Contains(xValue))
                {
                    var existingIndex = psth.XValues.IndexOf(xValue);
                    if (existingIndex >= 0 && psth.YValues.Count > existingIndex)
                    {
                        psth.YValues.Value[existingIndex] = bin.SpikesPerSecond;
                        psth.YValues.Modified = true;
                    }
                }
            }

            // Example: with an axis from 10 to 20 s the cutoff is 9 s. XValues is kept in
            // ascending order, so the points below the cutoff are the first numberToRemove points,
            // which Delete(0, n) removes.
            var numberToRemove = psth.XValues.Value.Take(psth.XValues.Count).Count(x => x < tChartHist.Axes.Bottom.Minimum - 0.1 * (tChartHist.Axes.Bottom.Maximum - tChartHist.Axes.Bottom.Minimum));
            if (numberToRemove > 0)
            {
                psth.Delete(0, numberToRemove);
                psth.YValues.Modified = true;
            }

            if (psth.YValues.Maximum > 0) tChartHist.Axes.Left.SetMinMax(0, psth.YValues.Maximum);
            else tChartHist.Axes.Left.SetMinMax(0, 1);
            ResetBottomAxisLabels();

            if (!tChartHist.Axes.Left.Labels.Visible)
            {
                if (continuousBins.Any(x => x.SpikesPerSecond > 0))
                {
                    tChartHist.Axes.Left.Labels.Visible = true;
                    tChartRaster.Invalidate();
                }
            }

            histogramPaintMutex.ReleaseMutex();
        }

        /// <summary>
        /// Replaces the whole series with the given histogram's bin centres; a null histogram
        /// leaves the series empty. It takes no mutex and does not rescale the rate axis.
        /// </summary>
        public void SetHistogram(PSTH histogram)
        {
            psth.Clear();
            if (histogram == null) return;

            var binWidthSec = Settings.HistogramBinWidth * 1e-6;
            var bins = histogram.GetBins().ToList();
            foreach (var bin in bins)
            {
                psth.Add(bin.BinIndex * binWidthSec + 0.5 * binWidthSec, bin.SpikesPerSecond);
            }

            if (bins.Count > 0)
            {
                if (bins.Any(x => x.SpikesPerSecond > 0))
                {
                    tChartHist.Axes.Left.Labels.Visible = true;
                    if (!psth.Visible) psth.Visible = true;
                }
            }

            // Only triggered mode keeps this histogram as spikeCounts for export.
            if (Settings.DisplayMode == PSTHPlotSettings.enDisplayMode.Triggered) spikeCounts = histogram;

            ResetBottomAxisLabels();
        }

        /// <summary>
        /// Applies new colors to the histogram, to the first currentTraceID raster trace settings,
        /// and to both markers. The raster marker is removed and re-created with the new color,
        /// again hidden and fixed.
        /// </summary>
        private void OnColorChanged(object sender, PSTHPlotSettings.ResetEventArgs e)
        {
            psth.LinePen.Color = Settings.HistogramBorderColor;
            psth.Color = Settings.HistogramFaceColor;
            tChartHist.DoInvalidate();
            for (var i = 0; i < currentTraceID; i++)
            {
                tChartRaster.Settings.SettingsTrace[i].Color = Settings.RasterColor;
            }

            colorLineHist.Pen.Color = Settings.ColorLineColor;
            tChartRaster.ColorLines.RemoveLines();
            tChartRaster.ColorLines.AddLine(colorLineRasterID, ColorLineTool.enLineOrientation.vertical, Settings.ColorLineColor, "RasterLine");
            tChartRaster.ColorLines.SetMovable(colorLineRasterID, false);
            tChartRaster.ColorLines.SetLineVisible(colorLineRasterID, false);
        }

        /// <summary>
        /// Switching mode clears all data. In triggered mode the markers are shown at 0, where each
        /// repeat's trigger falls after timestamps are made relative to it.
        /// </summary>
        private void OnDisplayModeChanged(object sender, PSTHPlotSettings.ResetEventArgs e)
        {
            Clear();
            if (Settings.DisplayMode == PSTHPlotSettings.enDisplayMode.Triggered)
            {
                tChartRaster.ColorLines.SetLineVisible(colorLineRasterID, true);
                tChartRaster.ColorLines.SetLinePosition(colorLineRasterID, 0);
                colorLineHist.Active=true;
                colorLineHist.Value = 0;
            }
            else
            {
                tChartRaster.ColorLines.SetLineVisible(colorLineRasterID, false);
                colorLineHist.Active=false;
            }
            spikeCounts = PSTH.CreateByBinWidth(Settings.HistogramBinWidth, Settings.PreTrigger, Settings.PostTrigger);
        }

        /// <summary>
        /// New window settings take effect only for repeats added from now on; existing traces and
        /// histogram points stay as they are.
        /// </summary>
        private void OnIntervalChanged(object sender, PSTHPlotSettings.ResetEventArgs e)
        {
            repeats = new RepeatCollection(Settings.PreTrigger, Settings.PostTrigger, Settings.HistogramBinWidth);
        }

        /// <summary>
        /// Drops the oldest surplus repeats and their traces. Example: 10 repeats and a new limit
        /// of 6 remove the traces of repeats[0] to repeats[3], then those four repeats.
        /// </summary>
        private void OnMaxNumberTracesChanged(object sender, PSTHPlotSettings.ResetEventArgs e)
        {
            if (repeats.Count > e.Settings.MaxNumberOfTraces)
            {
                for (var i = 0; i < repeats.Count - e.Settings.MaxNumberOfTraces; i++)
                {
                    var rep = repeats[i];
                    tChartRaster.Traces.RemoveTrace(rep.ID);
                }
                repeats.RemoveRange(0, repeats.Count - e.Settings.MaxNumberOfTraces);
            }
        }

        /// <summary>
        /// Passes the new mode on to the raster chart's settings.
        /// </summary>
        private void OnYAxisAdjustModeChanged(object sender, PSTHPlotSettings.ResetEventArgs e)
        {
            ((SettingsRasterTrace)tChartRaster.Settings).YAxisAdjustMode = e.Settings.YAxisAdjustMode;
        }

        /// <summary>
        /// Passes the new scroll position on to the raster chart's settings.
        /// </summary>
        private void OnYAxisScrollPositionChanged(object sender, PSTHPlotSettings.ResetEventArgs e)
        {
            ((SettingsRasterTrace)tChartRaster.Settings).YAxisScrollPosition = e.Settings.YAxisScrollPosition;
        }

        /// <summary>
        /// Pairs with OnBeforeDrawHistogram. Both run on the drawing thread, which is the thread
        /// that must release the mutex it acquired.
        /// </summary>
        private void OnAfterDrawHistogram(object sender, Graphics3D g)
        {
            PositionRasterChart();
            histogramPaintMutex.ReleaseMutex();
        }

        private void OnBeforeDrawHistogram(object sender, Graphics3D g)
        {
            histogramPaintMutex.WaitOne();
        }

        /// <summary>
        /// Recovers each bin index from its centre: with w 50,000, x 0.175 gives round(3.5 - 0.5) =
        /// 3. Start and end are in bin-width units. Entries are keyed by index, so the extra -1
        /// point appears as a bin of its own.
        /// </summary>
        public Dictionary<int, string> GetBinInfo()
        {
            var binInfo = new Dictionary<int, string>();

            for (var i = 0; i < psth.XValues.Count; i++)
            {
                var x = psth.XValues[i];
                var binIndex = (int)Math.Round(x / (Settings.HistogramBinWidth * 1e-6) - 0.5);
                var startTime = binIndex * Settings.HistogramBinWidth;
                var endTime = startTime + Settings.HistogramBinWidth;
                binInfo[binIndex] = binIndex + ", " + startTime + ", " + endTime + ", " + Settings.HistogramBinWidth;
            }

            return binInfo;
        }

        /// <summary>
        /// Continuous mode reads the plotted points. The third field is y divided by 1e6/w, so 20
        /// spikes/s with w 50,000 gives 1.0; the second field is that value truncated. Triggered
        /// mode reads spikeCounts per bin: trigger count, count, mean spike count and rate, rounded
        /// to three digits.
        /// </summary>
        public Dictionary<int, string> GetData()
        {
            var data = new Dictionary<int, string>();

            if (Settings.DisplayMode == PSTHPlotSettings.enDisplayMode.Continuous)
            {
                // This field is the constant 1 for every continuous-mode row.
                var spikeCount = 1;
                for (var i = 0; i < psth.XValues.Count; i++)
                {
                    var x = psth.XValues[i];
                    var binIndex = (int)Math.Round(x / (Settings.HistogramBinWidth * 1e-6) - 0.5);
                    var y = psth.YValues[i];
                    var spikesPerSecond = y / (1e6 / Settings.HistogramBinWidth);
                    var spikeCountPerSecond = (int)spikesPerSecond;
                    data[binIndex] = spikeCount + ", " + spikeCountPerSecond + ", " + spikesPerSecond.ToRoundedString(3) + ", " + y.ToRoundedString(3);
                }
            }
            else
            {
                foreach (var bin in spikeCounts.GetBins())
                {
                    var binIndex = bin.BinIndex;
                    var spikeCount = bin.TriggerCount;
                    var spikeCountPerSecond = bin.SpikesPerSecond;
                    var meanSpikeCount = bin.MeanSpikeCount;
                    var count = bin.Count;
                    data[binIndex] = spikeCount + ", " + count + ", " + meanSpikeCount.ToRoundedString(3) + ", " + spikeCountPerSecond.ToRoundedString(3);
                }
            }

            return data;
        }

        /// <summary>
        /// Turns off buffering while the bitmap is taken, then restores the previous buffer style.
        /// </summary>
        public Bitmap GetHistogramBitmap()
        {
            var oldBufferStyle = tChartHist.Graphics3D.BufferStyle;
            tChartHist.Graphics3D.BufferStyle = BufferStyle.None;

            var bitmap = tChartHist.Bitmap;

            tChartHist.Graphics3D.BufferStyle = oldBufferStyle;

            return bitmap;
        }

        /// <summary>
        /// Renders the histogram to PNG at its on-screen size and returns it as an Image. The font
        /// and text-rendering changes below stay on the live chart after the export.
        /// </summary>
        public Image ExportHistogram()
        {
            var oldBufferStyle = tChartHist.Graphics3D.BufferStyle;
            tChartHist.Graphics3D.BufferStyle = BufferStyle.None;

            // The stream is left open because an Image from Image.FromStream keeps reading from
            // its stream.
            var m = new MemoryStream();

            tChartHist.Axes.Bottom.Labels.Font = new ChartFont(tChartHist.Chart, labelFont);
            tChartHist.Axes.Bottom.Title.Font = new ChartFont(tChartHist.Chart, labelFont);
            tChartHist.Axes.Left.Labels.Font = new ChartFont(tChartHist.Chart, labelFont);
            tChartHist.Axes.Left.Title.Font = new ChartFont(tChartHist.Chart, labelFont);
            tChartHist.Header.Font = new ChartFont(tChartHist.Chart, labelFont);
            tChartHist.Legend.Font = new ChartFont(tChartHist.Chart, labelFont);
            tChartHist.Aspect.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            // Repaints now so the PNG uses the new fonts; the draw handlers take and release the
            // mutex on this thread.
            tChartHist.Refresh();
            tChartHist.Export.Image.PNG.Width = tChartHist.Width;
            tChartHist.Export.Image.PNG.Height = tChartHist.Height;
            tChartHist.Export.Image.PNG.Save(m);
            // Rewinds to the start so Image.FromStream reads the PNG just written.
            m.Position = 0;

            tChartHist.Graphics3D.BufferStyle = oldBufferStyle;
            return Image.FromStream(m);
        }

        public Point GetHistogramLocation()
        {
            return tChartHist.Location;
        }

        /// <summary>
        /// Each call replaces the pen and repaints the control, which draws the border in OnPaint.
        /// </summary>
        public void SetChannelBorder(Color color, int lineWidth)
        {
            if (InvokeRequired) BeginInvoke(new DelegateSetChannelBoder(SetChannelBorder), color, lineWidth);
            else
            {
                borderPen = new Pen(color, lineWidth);
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            // The rectangle is inset by one pixel so its right and bottom edges stay inside the
            // control.
            if (borderPen != null) g.DrawRectangle(borderPen, 0, 0, Width - 1, Height - 1);

            if (Label?.Length > 0)
            {
                g.DrawString(Label, labelFont, LabelBrush, labelRect, labelFormat);
            }
        }

        private void OnClick(object sender, EventArgs e)
        {
            EvtClick?.Invoke(this, new ClickEventArgs(ID));
        }

        public bool HasMoreRasterTracesThanRepresentable()
        {
            return ((RasterTrace)tChartRaster.Traces).HasMoreTracesThanRepresentable();
        }

        public int GetNumberOfVisibleTraces()
        {
            return ((RasterTrace)tChartRaster.Traces).MaxVisibleNumberOfTraces();
        }

        /// <summary>
        /// If all traces fit on screen, the whole trigger range is reported. Otherwise the raster's
        /// left axis is read as trace positions: minimum 12.0, maximum 42.0 and 100 triggers give
        /// indexes 12 to 41. Returns null when spikeCounts is null.
        /// </summary>
        public PSTHVisibleAxisRangeInfo GetVisibleRangeInfo()
        {
            var info = new PSTHVisibleAxisRangeInfo();
            if (spikeCounts == null) return null;

            if (!HasMoreRasterTracesThanRepresentable())
            {
                info.StartTrigger = 0;
                // With no triggers this is -1.
                info.EndTrigger = spikeCounts.TriggerCount - 1;
                // Without any trigger in the PSTH both times are left at 0.
                info.StartTime = spikeCounts.GetTriggers().FirstOrDefault();
                info.EndTime = spikeCounts.GetTriggers().LastOrDefault();
                return info;
            }

            var min = tChartRaster.TChart.Axes.Left.Minimum;
            var max = tChartRaster.TChart.Axes.Left.Maximum;

            info.StartTrigger = Math.Max((int)min, 0);
            info.EndTrigger = Math.Max(0, Math.Min((int)max - 1, spikeCounts.TriggerCount - 1));

            var triggers = spikeCounts.GetTriggers();
            // Times whose index lies past the trigger list stay 0.
            if (triggers.Count > info.StartTrigger) info.StartTime = spikeCounts.GetTriggers()[info.StartTrigger];
            if (triggers.Count > info.EndTrigger) info.EndTime = spikeCounts.GetTriggers()[info.EndTrigger];

            return info;
        }

        /// <summary>
        /// Disabling sets the maximum to 0 until YAxisMaximum or the next bin update sets a range.
        /// </summary>
        public void EnableYAxisAutomaticMaximum(bool enable)
        {
            tChartHist.Axes.Left.AutomaticMaximum = enable;
            if (!enable) tChartHist.Axes.Left.Maximum = 0;
        }

        public double GetHistogramMaxValue()
        {
            return psth.MaxYValue();
        }

        /// <summary>
        /// tChartHist and tableLayoutPanel are child controls, so base.Dispose disposes them; the
        /// objects created in code are disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                labelFormat?.Dispose();
                labelFont?.Dispose();
                borderPen?.Dispose();
                colorLineHist?.Dispose();
                tChartRaster?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Auto-generated code
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel;
        private Steema.TeeChart.TChart tChartHist;
        private Steema.TeeChart.Styles.Histogram psth;
        
        /// <summary>
        /// Designer layout: a two-row table with the histogram in row 1, and a histogram series
        /// whose XValues stay in ascending order, which the trimming in SetContinuousBins relies
        /// on. The initial 0 to 24 s bottom axis is replaced in Initialize.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Branelor.Multiwell.GUI.PSTHPlot));
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.tChartHist = new Steema.TeeChart.TChart();
            this.psth = new Steema.TeeChart.Styles.Histogram();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel.Controls.Add(this.tChartHist, 0, 1);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(533, 397);
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // tChartHist
            // 
            this.tChartHist.Aspect.ColorPaletteIndex = 20;
            this.tChartHist.Aspect.View3D = false;
            this.tChartHist.Axes.Automatic = true;
            this.tChartHist.Axes.Bottom.Automatic = false;
            this.tChartHist.Axes.Bottom.AutomaticMaximum = false;
            this.tChartHist.Axes.Bottom.AutomaticMinimum = false;
            this.tChartHist.Axes.Bottom.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartHist.Axes.Bottom.Maximum = 24D;
            this.tChartHist.Axes.Bottom.Minimum = 0D;
            this.tChartHist.Axes.Bottom.Title.Caption = "Time [s]";
            this.tChartHist.Axes.Bottom.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChartHist.Axes.Bottom.Title.Lines = new string[] {
        "Time [s]"};
            this.tChartHist.Axes.Left.Labels.Font.Brush.Color = System.Drawing.Color.Gray;
            this.tChartHist.Axes.Left.Title.Caption = "Spikes/sec";
            this.tChartHist.Axes.Left.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChartHist.Axes.Left.Title.Lines = new string[] {
        "Spikes/sec"};
            this.tChartHist.Axes.Right.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChartHist.Axes.Right.Visible = false;
            this.tChartHist.Axes.Top.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChartHist.Axes.Top.Visible = false;
            this.tChartHist.CurrentTheme = Steema.TeeChart.ThemeType.Office2016DarkGray;
            this.tChartHist.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tChartHist.Header.Font.Brush.Color = System.Drawing.Color.Gray;
            this.tChartHist.Header.Visible = false;
            this.tChartHist.Legend.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChartHist.Legend.Shadow.Visible = false;
            this.tChartHist.Legend.Transparent = true;
            this.tChartHist.Legend.Visible = false;
            this.tChartHist.Location = new System.Drawing.Point(3, 198);
            this.tChartHist.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.tChartHist.Name = "tChartHist";
            this.tChartHist.Panel.Bevel.ColorTwo = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartHist.Panel.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartHist.Panel.Bevel.StringColorTwo = "FFFFFFFF";
            this.tChartHist.Panel.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartHist.Panel.Brush.Gradient.Visible = false;
            this.tChartHist.Panel.MarginUnits = Steema.TeeChart.PanelMarginUnits.Pixels;
            this.tChartHist.Panel.Pen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartHist.Panel.Pen.Width = 0;
            this.tChartHist.Panning.Allow = Steema.TeeChart.ScrollModes.Both;
            this.tChartHist.Series.Add(this.psth);
            this.tChartHist.Size = new System.Drawing.Size(527, 196);
            this.tChartHist.TabIndex = 3;
            this.tChartHist.Walls.Back.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartHist.Walls.Back.Brush.Visible = false;
            this.tChartHist.Walls.Back.Transparent = true;
            this.tChartHist.Walls.Back.Visible = false;
            this.tChartHist.Walls.Visible = false;
            // 
            // psth
            // 
            this.psth.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.psth.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.psth.ColorEach = false;
            this.psth.LinePen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(61)))), ((int)(((byte)(98)))));
            this.psth.LinesPen.Color = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(61)))), ((int)(((byte)(98)))));
            this.psth.Marks.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.psth.Marks.Brush.Gradient.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.psth.Marks.Brush.Gradient.MiddleColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.psth.Marks.Brush.Gradient.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(215)))), ((int)(((byte)(0)))));
            this.psth.Marks.Brush.Gradient.UseMiddle = true;
            this.psth.Marks.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(17)))), ((int)(((byte)(17)))), ((int)(((byte)(17)))));
            this.psth.Marks.Shadow.Visible = false;
            this.psth.Marks.TailParams.CustomPointPos = ((System.Drawing.PointF)(resources.GetObject("resource.CustomPointPos")));
            this.psth.Marks.TailParams.Margin = 0F;
            this.psth.Marks.TailParams.PointerHeight = 8D;
            this.psth.Marks.TailParams.PointerWidth = 8D;
            this.psth.Marks.TailStyle = Steema.TeeChart.Styles.MarksTail.Auto;
            this.psth.OriginalCursor = null;
            this.psth.Title = "histogram1";
            this.psth.UseExtendedNumRange = false;
            this.psth.UseYOrigin = false;
            this.psth.XValues.DataMember = "X";
            this.psth.XValues.Order = Steema.TeeChart.Styles.ValueListOrder.Ascending;
            this.psth.YOrigin = 0;
            this.psth.YValues.DataMember = "Y";
            // 
            // PSTHPlot
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "PSTHPlot";
            this.Size = new System.Drawing.Size(533, 397);
            this.tableLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
