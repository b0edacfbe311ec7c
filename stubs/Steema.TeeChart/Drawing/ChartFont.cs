// Stand-in for Steema TeeChart (not served): ChartFont, a font of a chart's texts.
using System.Drawing;

namespace Steema.TeeChart.Drawing
{
    public class ChartFont
    {
        public ChartFont()
        {
        }

        public ChartFont(Chart chart, Font font)
        {
            Name = font.Name;
            Size = font.SizeInPoints;
        }

        public string Name { get; set; } = "Arial";

        public float Size { get; set; } = 8;

        public ChartBrush Brush { get; } = new ChartBrush { Color = Color.Black };
    }
}
