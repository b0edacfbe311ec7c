// Stand-in for Branelor.TChart.FastLine (the maker's library, not served): TraceTool, the traces of a
// FastLine chart, keyed by trace ID. Each trace is a TeeChart FastLine series in the chart and an entry
// in the chart's SettingsTrace.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Branelor.TChart.FastLine
{
    public class TraceTool
    {
        // New traces take the colours in turn.
        private static readonly Color[] palette =
        {
            Color.Red, Color.Green, Color.Blue, Color.DarkOrange, Color.Purple, Color.Teal, Color.Black, Color.Brown
        };

        private readonly FastLine chart;
        private readonly Dictionary<int, Steema.TeeChart.Styles.FastLine> series = new Dictionary<int, Steema.TeeChart.Styles.FastLine>();
        private int added;

        internal TraceTool(FastLine chart)
        {
            this.chart = chart;
        }

        internal Steema.TeeChart.Styles.FastLine GetSeries(int traceID) => series[traceID];

        internal IEnumerable<Steema.TeeChart.Styles.FastLine> AllSeries => series.Values;

        /// <summary>Adds an empty trace; a trace ID the chart holds already is left as it is.</summary>
        public void AddTrace(int traceID)
        {
            lock (chart.Sync)
            {
                if (series.ContainsKey(traceID))
                {
                    return;
                }
                var color = palette[added++ % palette.Length];
                var s = new Steema.TeeChart.Styles.FastLine { Color = color };
                series.Add(traceID, s);
                chart.TChart.Series.Add(s);
                chart.Settings.SettingsTrace[traceID] = new SettingsTrace { Color = color };
            }
        }

        public void AddTraces(List<int> traceIDs)
        {
            foreach (int traceID in traceIDs)
                AddTrace(traceID);
        }

        public void RemoveTrace(int traceID)
        {
            lock (chart.Sync)
            {
                if (series.TryGetValue(traceID, out var s))
                {
                    chart.TChart.Series.Remove(s);
                    series.Remove(traceID);
                    chart.Settings.SettingsTrace.Remove(traceID);
                }
            }
        }

        public void RemoveTraces()
        {
            lock (chart.Sync)
            {
                foreach (int traceID in series.Keys.ToList())
                {
                    RemoveTrace(traceID);
                }
            }
        }

        public bool ContainsTrace(int traceID)
        {
            lock (chart.Sync)
            {
                return series.ContainsKey(traceID);
            }
        }

        /// <summary>Empties every trace; the traces stay.</summary>
        public void ClearData()
        {
            lock (chart.Sync)
            {
                foreach (var s in series.Values)
                {
                    s.Clear();
                }
            }
        }

        public void ClearData(int traceID)
        {
            lock (chart.Sync)
            {
                if (series.TryGetValue(traceID, out var s))
                {
                    s.Clear();
                }
            }
        }

        // The setters pass over a trace ID the chart does not hold.
        public void SetTraceConversionFactor(int traceID, long conversionFactor)
        {
            lock (chart.Sync)
            {
                if (series.ContainsKey(traceID))
                    chart.Settings.SettingsTrace[traceID].ConversionFactor = conversionFactor;
            }
        }

        public void SetTraceLabel(int traceID, string label)
        {
            lock (chart.Sync)
            {
                if (series.TryGetValue(traceID, out var s))
                    s.Title = label;
            }
        }

        public void SetTraceColor(int traceID, Color color)
        {
            lock (chart.Sync)
            {
                if (series.TryGetValue(traceID, out var s))
                {
                    s.Color = color;
                    chart.Settings.SettingsTrace[traceID].Color = color;
                }
            }
        }

        public void SetTraceWidth(int traceID, int width)
        {
            lock (chart.Sync)
            {
                if (series.ContainsKey(traceID))
                    chart.Settings.SettingsTrace[traceID].Width = width;
            }
        }

        public void SetTraceTransparency(int traceID, int transparency)
        {
            lock (chart.Sync)
            {
                if (series.ContainsKey(traceID))
                    chart.Settings.SettingsTrace[traceID].Transparency = transparency;
            }
        }

        public void SetTraceVisibility(int traceID, bool visible)
        {
            lock (chart.Sync)
            {
                if (series.TryGetValue(traceID, out var s))
                    s.Visible = visible;
            }
        }
    }
}
