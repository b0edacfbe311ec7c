using System.Drawing;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Display colour of a stimulation LED, taken from the r,g,b entries of its info.
    /// </summary>
    public static class LedColorCreator
    {
        public static Color GetLedColor(InfoLed led)
        {
            return Color.FromArgb(led.Color[0], led.Color[1], led.Color[2]);
        }
    }
}
