// Stand-in for Steema TeeChart (not served): ScrollModes, the directions a chart pans in.
namespace Steema.TeeChart
{
    public enum ScrollModes
    {
        Both,
        Vertical
    }
}
