// Stand-in for Steema TeeChart (not served): Scroll, how the mouse pans a chart (TChart.Panning).
using System.Windows.Forms;

namespace Steema.TeeChart
{
    public class Scroll
    {
        public ScrollModes Allow { get; set; }

        public MouseButtons MouseButton { get; set; } = MouseButtons.Right;
    }
}
