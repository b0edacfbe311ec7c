// Stand-in for Steema TeeChart (not served): ChartBrush, the fill of a chart element.
using System.Drawing;

namespace Steema.TeeChart.Drawing
{
    public class ChartBrush
    {
        public Color Color { get; set; } = Color.White;

        public bool Visible { get; set; } = true;

        public Gradient Gradient { get; } = new Gradient();
    }
}
