// Stand-in for Steema TeeChart (not served): SeriesPointer, the marker drawn at a series' points.
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Styles
{
    public class SeriesPointer
    {
        public PointerStyles Style { get; set; }

        public bool Visible { get; set; } = true;

        public int Transparency { get; set; }

        public int HorizSize { get; set; } = 4;

        public ChartPen Pen { get; } = new ChartPen();
    }
}
