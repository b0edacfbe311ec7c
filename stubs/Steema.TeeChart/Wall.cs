// Stand-in for Steema TeeChart (not served): Wall, one wall of a chart's plot area with its fill and border.
using System.Drawing;
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart
{
    public class Wall
    {
        public bool Visible { get; set; } = true;

        public bool Transparent { get; set; }

        public Color Color { get; set; } = Color.White;

        public ChartPen Pen { get; } = new ChartPen();

        public ChartBrush Brush { get; } = new ChartBrush();

        public System.Drawing.Point[] ShapePolygonBounds { get; set; }
    }
}
