// Stand-in for Steema TeeChart (not served): PanelMarginUnits, the unit of a panel's margins.
namespace Steema.TeeChart
{
    public enum PanelMarginUnits
    {
        Pixels
    }
}
