// Stand-in for Steema TeeChart (not served): ChartPen, the pen a chart draws lines and borders with.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Steema.TeeChart.Drawing
{
    public class ChartPen
    {
        public bool Visible { get; set; } = true;

        public Color Color { get; set; } = Color.Black;

        public int Width { get; set; } = 1;

        public DashStyle Style { get; set; }
    }
}
