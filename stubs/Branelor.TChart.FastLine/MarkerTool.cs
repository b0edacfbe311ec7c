// Stand-in for Branelor.TChart.FastLine (the maker's library, not served): MarkerTool, the marker
// entities of a FastLine chart, keyed by ID. Each entity is a TeeChart Points series below the traces,
// tied to the traces it marks (its sources). A time stamp entity holds one point per marker; a duration
// entity holds two per duration, its start and its end. Points are x = time * XAxisUnitFactor and a y
// in signal values: a y given unconverted is in samples and takes the first source trace's
// ConversionFactor; markers placed by position (not by value) get y = 0.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Branelor.TChart.FastLine
{
    public class MarkerTool
    {
        public enum enMarkerPos
        {
            Left,
            value,
            BottomLeft,
            PointToPeak,
            Position0,
            TopLeft,
            Center,
            EnvelopeTop,
            Bottom,
            Top
        }

        // The parts name the styles they use; 004 names none.
        public enum enPointerStyle
        {
            Bomb,
            HorizontalLine,
            Line,
            Rectangle,
            Square,
            TriangleDown,
            TriangleUp,
            VerticalLine,
            XCross,
            Disc,
            VerticalSolidLine,
            Diagonal
        }

        /// <summary>A marker of an entity dragged to (X, Y); Finished on release. The stand-in's markers are not dragged.</summary>
        public class MarkerDragEventArgs : EventArgs
        {
            public MarkerDragEventArgs(int markerEntity, long x, long y, bool finished)
            {
                MarkerEntity = markerEntity;
                X = x;
                Y = y;
                Finished = finished;
            }

            public int MarkerEntity { get; }
            public long X { get; }
            public long Y { get; }
            public bool Finished { get; }
        }

        private class MarkerEntity
        {
            public List<int> Sources;
            public bool Duration;
            public readonly Steema.TeeChart.Styles.Points Series = new Steema.TeeChart.Styles.Points();
            public enMarkerPos Position;
            public int VerticalOffset;
            public enPointerStyle PointerStyle;
            public Size PointerSize;
            public int Transparency;
            public bool Movable;
        }

        private readonly FastLine chart;
        private readonly Dictionary<int, MarkerEntity> entities = new Dictionary<int, MarkerEntity>();

        internal MarkerTool(FastLine chart)
        {
            this.chart = chart;
        }

        public event EventHandler<MarkerDragEventArgs> EvtMarkerDrag;

        public void AddNewMarkerEntity(int id, List<int> sources)
        {
            AddEntity(id, sources, false);
        }

        public void AddNewDurationEntity(int id, List<int> sources)
        {
            AddEntity(id, sources, true);
        }

        private void AddEntity(int id, List<int> sources, bool duration)
        {
            lock (chart.Sync)
            {
                RemoveMarkerEntity(id);
                var entity = new MarkerEntity { Sources = sources, Duration = duration };
                entities.Add(id, entity);
                chart.TChart.Series.Insert(0, entity.Series);
            }
        }

        public bool IsMarkerEntityPresent(int id)
        {
            lock (chart.Sync)
            {
                return entities.ContainsKey(id);
            }
        }

        public void RemoveMarkerEntity(int id)
        {
            lock (chart.Sync)
            {
                if (entities.TryGetValue(id, out var entity))
                {
                    chart.TChart.Series.Remove(entity.Series);
                    entities.Remove(id);
                }
            }
        }

        internal void RemoveMarkerEntities()
        {
            lock (chart.Sync)
            {
                foreach (int id in entities.Keys.ToList())
                {
                    RemoveMarkerEntity(id);
                }
            }
        }

        /// <summary>Puts the marker series back below every trace.</summary>
        public void ReAddMarkerSeries()
        {
            lock (chart.Sync)
            {
                foreach (var entity in entities.Values)
                {
                    chart.TChart.Series.Remove(entity.Series);
                    chart.TChart.Series.Insert(0, entity.Series);
                }
            }
        }

        /// <summary>A time stamp marker, or the start of a duration, at timeStamp.</summary>
        public void AddMarker(int id, long timeStamp)
        {
            lock (chart.Sync)
            {
                AddPoint(entities[id], timeStamp, 0);
            }
        }

        /// <summary>A marker at (timeStamp, y); one not visible is not drawn.</summary>
        public void AddMarker(int id, long timeStamp, long y, bool converted = false, bool visible = true)
        {
            lock (chart.Sync)
            {
                var entity = entities[id];
                if (visible)
                    AddPoint(entity, timeStamp, ToSignal(entity, y, converted));
            }
        }

        private void AddPoint(MarkerEntity entity, long timeStamp, double y)
        {
            double x = timeStamp * chart.Settings.XAxisUnitFactor;
            entity.Series.Add(x, y);
            if (entity.Duration)
            {
                entity.Series.Add(x, y);
            }
        }

        /// <summary>Moves the end of the entity's last duration to 'to'.</summary>
        public void ExtendDuration(int id, long to)
        {
            lock (chart.Sync)
            {
                var series = entities[id].Series;
                if (series.Count > 0)
                {
                    series.XValues[series.Count - 1] = to * chart.Settings.XAxisUnitFactor;
                }
            }
        }

        public void ExtendDuration(int id, long to, long y, bool converted)
        {
            lock (chart.Sync)
            {
                var entity = entities[id];
                if (entity.Series.Count > 0)
                {
                    entity.Series.XValues[entity.Series.Count - 1] = to * chart.Settings.XAxisUnitFactor;
                    entity.Series.YValues[entity.Series.Count - 1] = ToSignal(entity, y, converted);
                }
            }
        }

        public void SetMarkerPosition(int id, int index, long timeStamp, long y, bool converted)
        {
            lock (chart.Sync)
            {
                var entity = entities[id];
                entity.Series.XValues[index] = timeStamp * chart.Settings.XAxisUnitFactor;
                entity.Series.YValues[index] = ToSignal(entity, y, converted);
            }
        }

        /// <summary>The time stamp and the signal value of point pointIndex of the entity.</summary>
        public Tuple<long, long> GetMarkerPosition(int id, int pointIndex)
        {
            lock (chart.Sync)
            {
                var series = entities[id].Series;
                return Tuple.Create((long)Math.Round(series.XValues[pointIndex] / chart.Settings.XAxisUnitFactor),
                    (long)Math.Round(series.YValues[pointIndex]));
            }
        }

        private double ToSignal(MarkerEntity entity, long y, bool converted)
        {
            if (converted || entity.Sources.Count == 0 || !chart.Settings.SettingsTrace.TryGetValue(entity.Sources[0], out var trace))
            {
                return y;
            }
            return (double)y * trace.ConversionFactor;
        }

        public void ClearMarker(int id)
        {
            lock (chart.Sync)
            {
                entities[id].Series.Clear();
            }
        }

        public void ClearMarkers()
        {
            lock (chart.Sync)
            {
                foreach (var entity in entities.Values)
                {
                    entity.Series.Clear();
                }
            }
        }

        /// <summary>No colour (null) takes the colour of the first source trace.</summary>
        public void SetMarkerEntityColor(int id, Color? color)
        {
            lock (chart.Sync)
            {
                var entity = entities[id];
                if (color.HasValue)
                {
                    entity.Series.Color = color.Value;
                }
                else if (entity.Sources.Count > 0 && chart.Settings.SettingsTrace.TryGetValue(entity.Sources[0], out var trace))
                {
                    entity.Series.Color = trace.Color;
                }
            }
        }

        public void SetMarkerEntityPosition(int id, enMarkerPos position, int verticalOffset = 0)
        {
            lock (chart.Sync)
            {
                entities[id].Position = position;
                entities[id].VerticalOffset = verticalOffset;
            }
        }

        public void SetMarkerEntityPointer(int id, enPointerStyle style, Size size)
        {
            lock (chart.Sync)
            {
                entities[id].PointerStyle = style;
                entities[id].PointerSize = size;
            }
        }

        public void SetMarkerEntityTitle(int id, string title)
        {
            lock (chart.Sync)
            {
                entities[id].Series.Title = title;
            }
        }

        public void SetVisibilityInLegend(int id, bool visible)
        {
            lock (chart.Sync)
            {
                entities[id].Series.ShowInLegend = visible;
            }
        }

        public void SetMarkerEntityTransparency(int id, int transparency)
        {
            lock (chart.Sync)
            {
                entities[id].Transparency = transparency;
            }
        }

        public void SetMarkerEntityVisible(int id, bool visible)
        {
            lock (chart.Sync)
            {
                entities[id].Series.Visible = visible;
            }
        }

        public void SetMarkerEntityMovable(int id, bool movable)
        {
            lock (chart.Sync)
            {
                entities[id].Movable = movable;
            }
        }
    }
}
