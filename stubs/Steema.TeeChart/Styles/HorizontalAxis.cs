// Stand-in for Steema TeeChart (not served): HorizontalAxis, the horizontal axis a series uses.
namespace Steema.TeeChart.Styles
{
    public enum HorizontalAxis
    {
        Bottom
    }
}
