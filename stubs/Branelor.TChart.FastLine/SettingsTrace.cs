// Stand-in for Branelor.TChart.FastLine (the maker's library, not served): SettingsTrace, the settings of
// one trace of a FastLine chart: the factor from samples to signal values, colour, width, transparency.
using System.Drawing;

namespace Branelor.TChart.FastLine
{
    public class SettingsTrace
    {
        public long ConversionFactor { get; set; } = 1;

        public Color Color { get; set; }

        public int Width { get; set; } = 1;

        public int Transparency { get; set; }
    }
}
