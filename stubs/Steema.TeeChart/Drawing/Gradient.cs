// Stand-in for Steema TeeChart (not served): Gradient, a gradient fill.
using System.Drawing;

namespace Steema.TeeChart.Drawing
{
    public class Gradient
    {
        public bool Visible { get; set; }

        public Color StartColor { get; set; }

        public Color MiddleColor { get; set; }

        public Color EndColor { get; set; }

        public bool UseMiddle { get; set; }

        public float SigmaFocus { get; set; }

        public float SigmaScale { get; set; }
    }
}
