// Stand-in for Steema TeeChart (not served): ChartFont, a font of a chart's texts.
using System.Drawing;

namespace Steema.TeeChart.Drawing
{
    public class ChartFont
    {
        private readonly Chart chart;
        private readonly Font font;

        public ChartFont(Chart chart, Font font)
        {
            this.chart = chart;
            this.font = font;
        }
    }
}
