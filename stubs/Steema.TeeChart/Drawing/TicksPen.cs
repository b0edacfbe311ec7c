// Stand-in for Steema TeeChart (not served): TicksPen, the pen of an axis's ticks with their length.
namespace Steema.TeeChart.Drawing
{
    public class TicksPen : ChartPen
    {
        public int Length { get; set; } = 4;
    }
}
