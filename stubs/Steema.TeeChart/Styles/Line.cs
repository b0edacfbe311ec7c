// Stand-in for Steema TeeChart (not served): Line, a series drawn as a line through its points.
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Styles
{
    public class Line : Series
    {
        public ChartPen LinePen { get; } = new ChartPen();

        public SeriesPointer Pointer { get; } = new SeriesPointer { Visible = false };

        public HorizontalAxis HorizAxis { get; set; }

        public VerticalAxis VertAxis { get; set; }
    }
}
