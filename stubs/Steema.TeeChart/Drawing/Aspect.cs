// Stand-in for Steema TeeChart (not served): Aspect, how a chart is drawn (2D/3D, clipping, smoothing, palette).
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace Steema.TeeChart.Drawing
{
    public class Aspect
    {
        public bool View3D { get; set; } = true;

        public bool ClipPoints { get; set; } = true;

        public int ColorPaletteIndex { get; set; }

        public SmoothingMode SmoothingMode { get; set; }

        public TextRenderingHint TextRenderingHint { get; set; }
    }
}
