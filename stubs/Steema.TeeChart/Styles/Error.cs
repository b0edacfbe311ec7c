// Stand-in for Steema TeeChart (not served): Error, a series of error bars around its points.
namespace Steema.TeeChart.Styles
{
    public class Error : Series
    {
    }
}
