// Stand-in for Steema TeeChart (not served): Legend, the legend of a chart.
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart
{
    /// <summary>
    /// This stub only stores these settings: its chart paints no legend, so none of them changes
    /// the drawn or exported picture, unlike TeeChart.
    /// </summary>
    public class Legend
    {
        public bool Visible { get; set; } = true;

        public LegendAlignments Alignment { get; set; }

        public LegendStyles LegendStyle { get; set; }

        public bool CheckBoxes { get; set; }

        public bool ResizeChart { get; set; } = true;

        public int TopLeftPos { get; set; }

        public bool Transparent { get; set; }

        public ChartFont Font { get; set; } = new ChartFont();

        public ChartBrush Brush { get; } = new ChartBrush();

        public ChartPen Pen { get; } = new ChartPen();

        public Shadow Shadow { get; } = new Shadow();

        public Title Title { get; } = new Title();

        public System.Drawing.Point[] ShapePolygonBounds { get; set; }
    }
}
