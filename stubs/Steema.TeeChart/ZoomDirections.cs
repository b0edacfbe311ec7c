// Stand-in for Steema TeeChart (not served): ZoomDirections, the directions a chart zooms in.
namespace Steema.TeeChart
{
    public enum ZoomDirections
    {
        Both,
        None
    }
}
