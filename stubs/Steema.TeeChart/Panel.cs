// Stand-in for Steema TeeChart (not served): Panel, the background panel of a chart.
using System.Drawing;
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart
{
    /// <summary>
    /// These settings are only stored here; the stub paints no panel, so colour, bevel and margins
    /// never change the picture.
    /// </summary>
    public class Panel
    {
        public Bevel Bevel { get; } = new Bevel();

        public ChartBrush Brush { get; } = new ChartBrush();

        public Color Color
        {
            get { return Brush.Color; }
            set { Brush.Color = value; }
        }

        public Gradient Gradient => Brush.Gradient;

        public ChartPen Pen { get; } = new ChartPen();

        public Shadow Shadow { get; } = new Shadow();

        public System.Drawing.Point[] ShapePolygonBounds { get; set; }

        public PanelMarginUnits MarginUnits { get; set; }

        public double MarginLeft { get; set; }
    }
}
