// Stand-in for Steema TeeChart (not served): Graphics3D, the canvas a chart draws on.
using System.Drawing.Drawing2D;

namespace Steema.TeeChart.Drawing
{
    public class Graphics3D
    {
        public BufferStyle BufferStyle { get; set; } = BufferStyle.DoubleBuffer;

        public SmoothingMode SmoothingMode { get; set; }
    }
}
