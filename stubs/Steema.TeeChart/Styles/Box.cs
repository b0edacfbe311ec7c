// Stand-in for Steema TeeChart (not served): Box, a box-plot series of its sample values (see CustomBox).
namespace Steema.TeeChart.Styles
{
    public class Box : CustomBox
    {
    }
}
