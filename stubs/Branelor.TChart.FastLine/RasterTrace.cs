// Stand-in for Branelor.TChart.FastLine (the maker's library, not served): RasterTrace, the traces of a
// raster chart: each time stamp of a trace is a point at x = time * XAxisUnitFactor, y = the trace ID
// (its row); a trace shows at most MaximumLinesPerTrace time stamps.
using System.Collections.Generic;
using System.Linq;

namespace Branelor.TChart.FastLine
{
    public class RasterTrace : TraceTool
    {
        private readonly FastLine chart;

        internal RasterTrace(FastLine chart) : base(chart)
        {
            this.chart = chart;
        }

        /// <summary>Adds the time stamps of each trace (by trace ID), adding the traces it does not hold yet.</summary>
        public void AddRasterTimeStamps(Dictionary<int, List<long>> timeStampsByTrace)
        {
            var settings = (SettingsRasterTrace)chart.Settings;
            lock (chart.Sync)
            {
                foreach (var trace in timeStampsByTrace)
                {
                    AddTrace(trace.Key);
                    var series = GetSeries(trace.Key);
                    foreach (long t in trace.Value.Take(settings.MaximumLinesPerTrace - series.Count))
                        series.Add(t * settings.XAxisUnitFactor, trace.Key);
                }
            }
        }

        /// <summary>The rows the chart can show, one a pixel of its plot height.</summary>
        public int MaxVisibleNumberOfTraces()
        {
            return System.Math.Max(1, chart.ChartRectangle.Height);
        }

        public bool HasMoreTracesThanRepresentable()
        {
            lock (chart.Sync)
            {
                return AllSeries.Count() > MaxVisibleNumberOfTraces();
            }
        }
    }
}
