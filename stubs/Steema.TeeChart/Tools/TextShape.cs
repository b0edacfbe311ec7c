// Stand-in for Steema TeeChart (not served): TextShape, the box around an annotation's text.
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Tools
{
    public class TextShape
    {
        public Shadow Shadow { get; } = new Shadow();

        public ChartBrush Brush { get; } = new ChartBrush();

        public ChartFont Font { get; set; } = new ChartFont();
    }
}
