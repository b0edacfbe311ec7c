// Stand-in for Steema TeeChart (not served): Histogram, a series drawn as bars, one a point.
namespace Steema.TeeChart.Styles
{
    public class Histogram : Series
    {
    }
}
