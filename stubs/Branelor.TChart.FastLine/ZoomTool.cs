// Stand-in for Branelor.TChart.FastLine (the maker's library, not served): ZoomTool, the y zoom of a
// FastLine chart: zooming halves or doubles the y range about its middle and remembers the range it
// left (the zoom history); adjusting fits the range to the visible traces' points.
using System.Collections.Generic;
using System.Linq;

namespace Branelor.TChart.FastLine
{
    public class ZoomTool
    {
        private readonly FastLine chart;
        private readonly Stack<(double Min, double Max)> history = new Stack<(double Min, double Max)>();

        internal ZoomTool(FastLine chart)
        {
            this.chart = chart;
        }

        public void YZoomIn()
        {
            ScaleY(0.5);
        }

        public void YZoomOut()
        {
            ScaleY(2);
        }

        private void ScaleY(double factor)
        {
            var axis = chart.TChart.Axes.Left;
            history.Push((axis.Minimum, axis.Maximum));
            double middle = (axis.Minimum + axis.Maximum) / 2;
            double half = (axis.Maximum - axis.Minimum) / 2 * factor;
            axis.Minimum = middle - half;
            axis.Maximum = middle + half;
        }

        /// <summary>Fits the y range to the points of the visible traces; without points it stays.</summary>
        public void YAdjustSignal()
        {
            lock (chart.Sync)
            {
                var ys = new List<double>();
                foreach (var series in chart.Traces.AllSeries.Where(s => s.Visible))
                {
                    for (int i = 0; i < series.Count; i++)
                    {
                        ys.Add(series.YValues[i]);
                    }
                }
                if (ys.Count > 0)
                {
                    chart.TChart.Axes.Left.Minimum = ys.Min();
                    chart.TChart.Axes.Left.Maximum = ys.Max();
                }
            }
        }

        /// <summary>Forgets the zoom history; with adjust, fits the y range to the traces afresh.</summary>
        public void ResetZoomHistory(bool adjust)
        {
            history.Clear();
            if (adjust)
            {
                YAdjustSignal();
            }
        }
    }
}
