// Stand-in for Steema TeeChart (not served): FastLine, a series drawn as a line through its points.
namespace Steema.TeeChart.Styles
{
    public class FastLine : Series
    {
    }
}
