// Stand-in for Steema TeeChart (not served): Chart, the chart behind a TChart control: its walls, axes and plot rectangle.
using System.Drawing;

namespace Steema.TeeChart
{
    public class Chart
    {
        private readonly TChart control;

        public Chart(TChart control)
        {
            this.control = control;
        }

        public Walls Walls { get; } = new Walls();

        public Title Header => control.Header;

        internal SeriesCollection Series => control.Series;

        public Axes Axes => control.Axes;

        public Steema.TeeChart.Tools.ToolsCollection Tools => control.Tools;

        /// <summary>The plot area; the stand-in draws none, so it is the whole control.</summary>
        public Rectangle ChartRect => control.ClientRectangle;
    }
}
