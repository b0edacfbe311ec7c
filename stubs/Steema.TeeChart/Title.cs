// Stand-in for Steema TeeChart (not served): Title, a chart's header text with its look.
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart
{
    public class Title
    {
        public ChartFont Font { get; set; } = new ChartFont();

        public bool Visible { get; set; } = true;

        public string[] Lines { get; set; } = new string[0];

        /// <summary>The lines joined by line breaks.</summary>
        public string Text
        {
            get { return string.Join("\n", Lines); }
            set { Lines = (value ?? "").Split('\n'); }
        }

        public ChartBrush Brush { get; } = new ChartBrush();

        public ChartPen Pen { get; } = new ChartPen();

        public Shadow Shadow { get; } = new Shadow();

        public System.Drawing.Point[] ShapePolygonBounds { get; set; }
    }
}
