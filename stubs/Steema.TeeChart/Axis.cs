// Stand-in for Steema TeeChart (not served): Axis, one axis of a chart, keeping the range it is given (or,
// while Automatic, the range of the visible series' values on it), and AxisTitle, its title.
using System;
using System.Linq;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

namespace Steema.TeeChart
{
    public class Axis
    {
        private readonly SeriesCollection series;
        private bool horizontal;

        public Axis(SeriesCollection series, bool horizontal)
        {
            this.series = series;
            this.horizontal = horizontal;
        }

        /// <summary>A further (custom) axis, vertical until Horizontal is set; it is on no series.</summary>
        public Axis() : this(new SeriesCollection(), false)
        {
        }

        public bool Horizontal
        {
            get { return horizontal; }
            set { horizontal = value; }
        }

        /// <summary>A further (custom) axis of the chart.</summary>
        public Axis(bool horizontal, bool otherSide, Chart chart) : this(chart.Series, horizontal)
        {
        }

        /// <summary>Start and end of the axis, in percent of the plot area.</summary>
        public double StartPosition { get; set; }

        public double EndPosition { get; set; } = 100;

        /// <summary>The stand-in holds nothing to release.</summary>
        public void Dispose()
        {
        }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public AxisTitle Title { get; } = new AxisTitle();

        public AxisLabels Labels { get; } = new AxisLabels();

        public bool Visible { get; set; } = true;

        public bool Automatic { get; set; } = true;

        public bool AutomaticMaximum { get; set; } = true;

        public bool AutomaticMinimum { get; set; } = true;

        public bool Inverted { get; set; }

        public bool FixedLabelSize { get; set; } = true;

        public double Increment { get; set; }

        public int IGapSize { get; set; }

        public int MinorTickCount { get; set; } = 3;

        public int MaximumOffset { get; set; }

        public int MinimumOffset { get; set; }

        public ChartPen AxisPen { get; } = new ChartPen();

        public ChartPen Grid { get; } = new ChartPen();

        public TicksPen Ticks { get; } = new TicksPen();

        public TicksPen TicksInner { get; } = new TicksPen();

        public TicksPen MinorTicks { get; } = new TicksPen();

        /// <summary>Fixes the range and ends automatic scaling.</summary>
        public void SetMinMax(double minimum, double maximum)
        {
            Automatic = false;
            AutomaticMinimum = false;
            AutomaticMaximum = false;
            Minimum = minimum;
            Maximum = maximum;
        }

        /// <summary>The smallest and largest value of the visible series along this axis (unchanged when they hold none).</summary>
        public void CalcMinMax(ref double min, ref double max)
        {
            var values = series.Where(s => s.Visible).SelectMany(s => (horizontal ? s.XValues : s.YValues).Value.Take(s.Count)).ToList();
            if (values.Count == 0)
                return;
            min = values.Min();
            max = values.Max();
        }
    }

    public class AxisTitle
    {
        public string Text { get; set; } = "";

        /// <summary>The title's text.</summary>
        public string Caption
        {
            get { return Text; }
            set { Text = value; }
        }

        public string[] Lines
        {
            get { return Text.Split('\n'); }
            set { Text = string.Join("\n", value); }
        }

        public bool Visible { get; set; } = true;

        public ChartFont Font { get; set; } = new ChartFont();

        public int Angle { get; set; }

        public System.Drawing.Point[] ShapePolygonBounds { get; set; }
    }
}
