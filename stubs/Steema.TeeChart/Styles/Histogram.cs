// Stand-in for Steema TeeChart (not served): Histogram, a series drawn as bars, one a point.
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Styles
{
    public class Histogram : Series
    {
        public ChartBrush Brush { get; } = new ChartBrush();

        public ChartPen LinePen { get; } = new ChartPen();

        public ChartPen LinesPen { get; } = new ChartPen();

        public bool UseYOrigin { get; set; }

        public double YOrigin { get; set; }
    }
}
