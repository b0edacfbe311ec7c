using System.Drawing;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;

namespace Branelor.Multiwell.GUI.Utils
{
    /// <summary>
    /// Contains static methods that convert TeeCharts to a 'classic' style that was used with Multiwell 1
    /// </summary>
    internal static class TeeChartStyler
    {
        /// <summary>
        /// Convert a chart to the classic style (mainly fonts and colors).
        /// </summary>
        /// <param name="tChart">The <see cref="TChart"/> to apply the classic style to.</param>
        public static void ConvertToClassicStyle(Steema.TeeChart.TChart tChart)
        {
            // Define a font that we will use for the chart
            Font chartTextFont = new Font(new FontFamily("Verdana"), 8);

            // Change the axes titles and labels
            ConvertToClassicStyle(tChart, tChart.Axes.Bottom);
            // Only the bottom and left axes are restyled; top and right keep their current fonts.
            ConvertToClassicStyle(tChart, tChart.Axes.Left);

            // And the header
            tChart.Header.Font = new ChartFont(tChart.Chart, chartTextFont);
            // Change the background of the Chart area to get rid of the weird gradient
            tChart.Chart.Walls.Back.Visible = true;
            // Transparent must be off, or the white back color is not drawn.
            tChart.Chart.Walls.Back.Transparent = false;
            tChart.Chart.Walls.Back.Color = Color.White;
            tChart.Chart.Walls.Back.Pen.Visible = true;
            tChart.Chart.Walls.Back.Pen.Color = Color.Black;
            tChart.Chart.Walls.Back.Pen.Width = 1;
        }

        /// <summary>
        /// Convert a single axis to the classic style.
        /// </summary>
        /// <param name="tChart">The parent <see cref="TChart"/> of the axis inside - is used as an additional information for the title font</param>
        /// <param name="axis">The axis to apply the classic style to.</param>
        public static void ConvertToClassicStyle(Steema.TeeChart.TChart tChart, Axis axis)
        {
            // Define a font that we will use for the chart
            Font chartTextFont = new Font(new FontFamily("Verdana"), 8);

            // Title and labels get the same 8 pt Verdana font.
            axis.Title.Font = new ChartFont(tChart.Chart, chartTextFont);
            axis.Labels.Font = new ChartFont(tChart.Chart, chartTextFont);
        }
    }
}
