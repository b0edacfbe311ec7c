// Stand-in for Steema TeeChart (not served): Points, a series drawn as separate pointers at its points.
namespace Steema.TeeChart.Styles
{
    public class Points : Series
    {
    }
}
