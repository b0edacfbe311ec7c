// Stand-in for Steema TeeChart (not served): LegendStyles, what a legend lists.
namespace Steema.TeeChart
{
    public enum LegendStyles
    {
        Auto
    }
}
