// Stand-in for Steema TeeChart (not served): Bevel, the bevel frame of a chart panel.
using System.Drawing;

namespace Steema.TeeChart.Drawing
{
    public class Bevel
    {
        public BevelStyles Inner { get; set; }

        public BevelStyles Outer { get; set; }

        public int Width { get; set; } = 1;

        public Color ColorTwo { get; set; }

        public Color ColorOne { get; set; }

        /// <summary>ColorTwo as ARGB hex text, e.g. "FFFFFFFF".</summary>
        public string StringColorTwo
        {
            get { return ColorTwo.ToArgb().ToString("X8"); }
            set { ColorTwo = Color.FromArgb(int.Parse(value, System.Globalization.NumberStyles.HexNumber)); }
        }
    }
}
