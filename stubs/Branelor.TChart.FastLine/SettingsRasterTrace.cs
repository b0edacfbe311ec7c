// Stand-in for Branelor.TChart.FastLine (the maker's library, not served): SettingsRasterTrace, the settings
// of a raster (spike train) chart: how its y axis is adjusted and scrolled, and how many time stamps
// (lines) a trace (row) shows at most.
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

        public int MaximumLinesPerTrace { get; set; } = 1000;

        public enYAxisAdjustMode YAxisAdjustMode { get; set; }

        /// <summary>0 shows the first traces, 1 the last.</summary>
        public double YAxisScrollPosition { get; set; }
    }
}
