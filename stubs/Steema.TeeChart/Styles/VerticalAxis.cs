// Stand-in for Steema TeeChart (not served): VerticalAxis, the vertical axis a series uses.
namespace Steema.TeeChart.Styles
{
    public enum VerticalAxis
    {
        Left
    }
}
