// Stand-in for Steema TeeChart (not served): Line, a series drawn as a line through its points.
namespace Steema.TeeChart.Styles
{
    public class Line : Series
    {
    }
}
