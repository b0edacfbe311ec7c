// Stand-in for Branelor.FormsTools (the maker's library, not served): SettingsGUI, the shared trace colours of the displays.
using System.Drawing;

namespace Branelor.FormsTools
{
    public static class SettingsGUI
    {
        private static readonly Color[] traceColors =
        {
            Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple, Color.Teal, Color.Brown, Color.Magenta
        };

        // The palette repeats for indexes past its end.
        public static Color GetTraceColor(int index)
        {
            return traceColors[index % traceColors.Length];
        }
    }
}
