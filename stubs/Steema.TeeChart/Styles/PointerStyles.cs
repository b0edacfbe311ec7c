// Stand-in for Steema TeeChart (not served): PointerStyles, the shapes of a series pointer.
namespace Steema.TeeChart.Styles
{
    public enum PointerStyles
    {
        Rectangle,
        Circle
    }
}
