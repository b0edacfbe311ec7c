// Stand-in for Steema TeeChart (not served): AxisLabels, the value labels along an axis with their font.
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart
{
    public class AxisLabels
    {
        public ChartFont Font { get; set; }
    }
}
