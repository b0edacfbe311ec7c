// Stand-in for Branelor.TChart.FastLine (the maker's library, not served): SettingsRasterTrace, the settings
// of a raster (spike train) chart; here how its y axis is adjusted.
namespace Branelor.TChart.FastLine
{
    public class SettingsRasterTrace : SettingsFastLine
    {
        public enum enYAxisAdjustMode
        {
            Triangle,
            AdjustToSpecifiedAxis,
            YAxisFixed
        }
    }
}
