// Stand-in for Steema TeeChart (not served): ColorLine, a line tool across a chart at a value of an axis.
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Tools
{
    public class ColorLine : Tool
    {
        /// <summary>A line on the chart, placed among its tools.</summary>
        public ColorLine(Chart chart)
        {
            chart.Tools.Add(this);
        }

        public Axis Axis { get; set; }

        public double Value { get; set; }

        public bool AllowDrag { get; set; } = true;

        public bool DrawBehind { get; set; }

        public ChartPen Pen { get; } = new ChartPen();
    }
}
