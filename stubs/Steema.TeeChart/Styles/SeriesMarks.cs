// Stand-in for Steema TeeChart (not served): SeriesMarks, the value marks of a series' points.
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Styles
{
    public class SeriesMarks
    {
        public bool Visible { get; set; }

        public ChartBrush Brush { get; } = new ChartBrush();

        public ChartFont Font { get; set; } = new ChartFont();

        public Shadow Shadow { get; } = new Shadow();

        public TailParams TailParams { get; } = new TailParams();

        public MarksTail TailStyle { get; set; }
    }
}
