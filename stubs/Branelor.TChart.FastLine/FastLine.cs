// Stand-in for Branelor.TChart.FastLine (the maker's library, not served): FastLine, a chart control
// (a tool strip above a TeeChart) that draws traces of samples one Tick apart, with markers, colour
// lines and annotations. Samples become points x = time * XAxisUnitFactor, y = sample * the trace's
// ConversionFactor. In the Continuous style the x axis shows one span at a time and a new page starts
// (and the traces are emptied) when data arrive outside it; in the other styles data are appended.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.TChart.FastLine
{
    public class FastLine : UserControl
    {
        public enum enStyle
        {
            Continuous,
            Append,
            Fast,
            raster
        }

        public enum enImageFormat
        {
            Bitmap,
            PNG,
            JPEG
        }

        /// <summary>A legend entry (series title, series type such as "Points") checked or unchecked.</summary>
        public class LegendClickedEventArgs : EventArgs
        {
            public LegendClickedEventArgs(string seriesTitle, string type, bool isChecked)
            {
                SeriesTitle = seriesTitle;
                Type = type;
                Checked = isChecked;
            }

            public string SeriesTitle { get; }
            public string Type { get; }
            public bool Checked { get; }
        }

        private readonly enStyle style;
        private readonly ToolStrip toolStrip = new ToolStrip();
        private readonly NumericUpDown nudDuration = new NumericUpDown();
        private readonly NumericUpDown nudPre = new NumericUpDown();
        private readonly NumericUpDown nudPost = new NumericUpDown();

        /// <summary>Guards the series, which the callers fill from worker threads.</summary>
        internal readonly object Sync = new object();

        /// <param name="id">The number the caller gives the chart; the stand-in does not use it.</param>
        public FastLine(int id, enStyle style)
        {
            this.style = style;
            Settings = style == enStyle.raster ? new SettingsRasterTrace() : new SettingsFastLine();
            TChart = new Steema.TeeChart.TChart { Dock = DockStyle.Fill };
            Traces = style == enStyle.raster ? new RasterTrace(this) : new TraceTool(this);
            Markers = new MarkerTool(this);
            ColorLines = new ColorLineTool();
            Annotations = new AnnotationTool();
            Zoom = new ZoomTool(this);

            // The duration, pre and post up-downs belong to the segment (Append) style.
            foreach (var nud in new[] { nudDuration, nudPre, nudPost })
            {
                toolStrip.Items.Add(new ToolStripControlHost(nud) { Visible = style == enStyle.Append });
            }
            toolStrip.Dock = DockStyle.Top;
            Controls.Add(TChart);
            Controls.Add(toolStrip);
            XSpan(Settings.XAxesSpan);
        }

        public event EventHandler<LegendClickedEventArgs> EvtLegendClicked;

        public Steema.TeeChart.TChart TChart { get; }

        public SettingsFastLine Settings { get; }

        public bool ToolStripVisible
        {
            get { return toolStrip.Visible; }
            set { toolStrip.Visible = value; }
        }

        public bool XAxisVisible
        {
            get { return TChart.Axes.Bottom.Visible; }
            set { TChart.Axes.Bottom.Visible = value; }
        }

        /// <summary>Whether the mouse may zoom; the stand-in does not zoom by mouse.</summary>
        public bool ZoomAllowed { get; set; } = true;

        private Rectangle? chartRectangle;

        /// <summary>The plot area of the chart (the whole chart until set).</summary>
        public Rectangle ChartRectangle
        {
            get { return chartRectangle ?? TChart.Chart.ChartRect; }
            set { chartRectangle = value; }
        }

        public TraceTool Traces { get; }

        public MarkerTool Markers { get; }

        public ColorLineTool ColorLines { get; }

        public AnnotationTool Annotations { get; }

        public ZoomTool Zoom { get; }

        public string XAxisLabel
        {
            get { return TChart.Axes.Bottom.Title.Text; }
            set { TChart.Axes.Bottom.Title.Text = value; }
        }

        public Color BackgroundPanelColor
        {
            get { return TChart.Panel.Color; }
            set { TChart.Panel.Color = value; }
        }

        /// <summary>The chart drawn at the control's size, in the format.</summary>
        public Image GetImage(enImageFormat format)
        {
            var export = format == enImageFormat.JPEG ? TChart.Export.Image.JPEG
                : format == enImageFormat.PNG ? TChart.Export.Image.PNG : TChart.Export.Image.Bitmap;
            export.Width = Width;
            export.Height = Height;
            var stream = new System.IO.MemoryStream();
            export.Save(stream);
            return Image.FromStream(stream);
        }

        public bool LegendVisible
        {
            get { return TChart.Legend.Visible; }
            set { TChart.Legend.Visible = value; }
        }

        public double XAxisMaximum => TChart.Axes.Bottom.Maximum;

        public double XAxisMinimum => TChart.Axes.Bottom.Minimum;

        /// <summary>Whether the start/stop controls show; the stand-in's tool strip has none.</summary>
        public bool ToolStripStartStopControlsVisible { get; set; } = true;

        /// <summary>Shows span (µs) from the current minimum of the x axis on.</summary>
        public void XSpan(long span)
        {
            Settings.XAxesSpan = span;
            TChart.Axes.Bottom.Maximum = TChart.Axes.Bottom.Minimum + span * Settings.XAxisUnitFactor;
        }

        /// <summary>Lets the x axis start at timeStamp (µs), keeping the span.</summary>
        public void SetXAxisMinimum(long timeStamp)
        {
            TChart.Axes.Bottom.Minimum = timeStamp * Settings.XAxisUnitFactor;
            TChart.Axes.Bottom.Maximum = TChart.Axes.Bottom.Minimum + Settings.XAxesSpan * Settings.XAxisUnitFactor;
        }

        public void AddData(int traceID, long timeStamp, int[] data)
        {
            AddDataDict(timeStamp, new Dictionary<int, int[]> { { traceID, data } });
        }

        /// <summary>
        /// Appends the samples of each trace, the first at timeStamp (µs), the next one Tick later.
        /// Data for a trace the chart does not hold are skipped.
        /// </summary>
        public void AddDataDict(long timeStamp, Dictionary<int, int[]> data)
        {
            lock (Sync)
            {
                double x0 = timeStamp * Settings.XAxisUnitFactor;
                if (style == enStyle.Continuous && (x0 >= TChart.Axes.Bottom.Maximum || x0 < TChart.Axes.Bottom.Minimum))
                {
                    double span = Settings.XAxesSpan * Settings.XAxisUnitFactor;
                    SetXAxisMinimum((long)(Math.Floor(x0 / span) * Settings.XAxesSpan));
                    Traces.ClearData();
                }
                foreach (var trace in data)
                {
                    if (!Traces.ContainsTrace(trace.Key))
                    {
                        continue;
                    }
                    var series = Traces.GetSeries(trace.Key);
                    long factor = Settings.SettingsTrace[trace.Key].ConversionFactor;
                    for (int i = 0; i < trace.Value.Length; i++)
                    {
                        series.Add((timeStamp + i * Settings.Tick) * Settings.XAxisUnitFactor, (double)trace.Value[i] * factor);
                    }
                }
            }
        }

        /// <summary>Removes every trace, marker entity and annotation.</summary>
        public void RemoveAll()
        {
            Traces.RemoveTraces();
            Markers.RemoveMarkerEntities();
            Annotations.RemoveAnnotations();
        }

        /// <summary>The stand-in's legend keeps no state of its own (no check boxes) to reset.</summary>
        public void ResetLegend()
        {
        }

        public void SuspendPaint()
        {
            TChart.AutoRepaint = false;
        }

        public void ResumePaint()
        {
            TChart.AutoRepaint = true;
            TChart.Invalidate();
        }

        public void AddControlToToolStrip(ToolStripItem item)
        {
            toolStrip.Items.Add(item);
        }

        public void SetNumericUpDownDurationLimits(decimal minimum, decimal maximum)
        {
            SetLimits(nudDuration, minimum, maximum);
        }

        public void SetNumericUpDownPreLimits(decimal minimum, decimal maximum)
        {
            SetLimits(nudPre, minimum, maximum);
        }

        public void SetNumericUpDownPostLimits(decimal minimum, decimal maximum)
        {
            SetLimits(nudPost, minimum, maximum);
        }

        private static void SetLimits(NumericUpDown nud, decimal minimum, decimal maximum)
        {
            nud.Minimum = minimum;
            nud.Maximum = maximum;
        }
    }
}
