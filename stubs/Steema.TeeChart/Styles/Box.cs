// Stand-in for Steema TeeChart (not served): Box, a box-plot series of its sample values.
namespace Steema.TeeChart.Styles
{
    public class Box : Series
    {
    }
}
