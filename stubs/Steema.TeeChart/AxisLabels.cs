// Stand-in for Steema TeeChart (not served): AxisLabels, the value labels along an axis: their look and format, and custom labels.
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart
{
    public class AxisLabels
    {
        public ChartFont Font { get; set; } = new ChartFont();

        public bool Visible { get; set; } = true;

        public int Angle { get; set; }

        public bool Exponent { get; set; }

        public string ValueFormat { get; set; } = "#,##0.###";

        public AxisLabelsItems Items { get; } = new AxisLabelsItems();

        public System.Drawing.Point[] ShapePolygonBounds { get; set; }
    }
}
