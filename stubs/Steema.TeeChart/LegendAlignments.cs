// Stand-in for Steema TeeChart (not served): LegendAlignments, where a legend sits.
namespace Steema.TeeChart
{
    public enum LegendAlignments
    {
        Right
    }
}
