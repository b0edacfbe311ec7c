// Stand-in for Steema TeeChart (not served): Zoom, how the mouse zooms a chart.
namespace Steema.TeeChart
{
    public class Zoom
    {
        public ZoomDirections Direction { get; set; }
    }
}
