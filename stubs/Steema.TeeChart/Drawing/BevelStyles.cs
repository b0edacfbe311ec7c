// Stand-in for Steema TeeChart (not served): BevelStyles, the look of a bevel.
namespace Steema.TeeChart.Drawing
{
    public enum BevelStyles
    {
        None
    }
}
