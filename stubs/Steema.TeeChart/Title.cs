// Stand-in for Steema TeeChart (not served): Title, a chart's header text with its font.
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart
{
    public class Title
    {
        public ChartFont Font { get; set; }
    }
}
