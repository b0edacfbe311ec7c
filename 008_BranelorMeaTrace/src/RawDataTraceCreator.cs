/*
 * Reduces raw samples to buckets that each keep the minimum and maximum of samplesPerPixel
 * consecutive samples, and turns those buckets into a pixel polyline plus marker, duration and
 * area overlays for GDI+ painting. AddData or AddConvertedData fill the bucket list under
 * traceLock and then call ScaleY. ScaleY rebuilds the polyline and maps the stored marker,
 * duration and area timestamps onto bucket columns. NewMarker, NewDuration and NewArea only record
 * timestamps, so their pixels appear at the next ScaleY. PaintToGraphics then draws the prepared
 * lists while holding the same lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;


namespace Branelor.MeaTrace
{
    public class RawDataTraceCreator : TraceCreator
    {
        /// <summary>
        /// One bucket per entry, oldest first; each is stamped with the time of the sample that
        /// closed it, and the count is capped at the number of buckets the X span holds.
        /// </summary>
        private List<PlotPoint> yData;
        /// <summary>
        /// Screen points with left and top already added, two per bucket (minimum, then maximum) at
        /// the same x, so DrawLines gives one vertical stroke per column joined to its neighbours.
        /// </summary>
        private List<Point> trace;
        /// <summary>
        /// Sorted, duplicate-free timestamps; the ascending order lets ExtractMarkerPixel match
        /// them to buckets in a single forward pass.
        /// </summary>
        private SortedSet<long> marker;
        private List<int> markerPixel;
        /// <summary>
        /// Ranges keyed by start timestamp with the end as value, so a new range with an existing
        /// start replaces the old end.
        /// </summary>
        private Dictionary<long, long> durations;
        private Dictionary<long, long> areas;
        /// <summary>
        /// Each Point holds a range's start x in X and its end x in Y, both relative to left, not
        /// an x/y pair.
        /// </summary>
        private List<Point> durationPixel;
        private List<Point> areaPixel;

        private Color markerColor = Color.Red;
        private Color durationColor = Color.Red;
        private Color areaColor = Color.LawnGreen;

        public RawDataTraceCreator() 
            : base()
        {
            yData = new List<PlotPoint>();
            trace = new List<Point>();
            marker = new SortedSet<long>();
            markerPixel = new List<int>();
            durations = new Dictionary<long, long>();
            areas = new Dictionary<long, long>();
            durationPixel = new List<Point>();
            areaPixel = new List<Point>();
            Offset = 0;
        }

        /// <summary>
        /// Each sample advances currentTime by Tick, and the first sample takes timeStamp. Every
        /// samplesPerPixel samples close one bucket, whose extremes are multiplied by
        /// ConversionFactor (zero unless set). The open bucket's counter and extremes persist
        /// between calls, so one bucket can span two arrays. Convert.ToInt64 rounds floating
        /// samples.
        /// </summary>
        public void AddData<T>(T[] data, long timeStamp) where T : struct
        {
            if (width - Offset <= 0)
            {
                return;
            }

            lock (traceLock)
            {
                currentTime = timeStamp;
                // Integer division, e.g. span 10000, Tick 10 and 4 samples per pixel allow 250
                // buckets.
                int yDataMaxCountForAxisXSpan = (int)(AxisXSpan / Tick / samplesPerPixel);

                foreach (T sample in data)
                {
                    sampleCounter++;
                    long newSample = Convert.ToInt64(sample);
                    if (newSample > currentYMax)
                    {
                        currentYMax = newSample;
                    }
                    if (newSample < currentYMin)
                    {
                        currentYMin = newSample;
                    }
                    if (sampleCounter >= samplesPerPixel)
                    {
                        sampleCounter = 0;
                        // Stamped before currentTime moves on, so the timestamp is that of the
                        // bucket's last sample.
                        yData.Add(new PlotPoint(currentTime, currentYMin * ConversionFactor, currentYMax * ConversionFactor));
                        currentYMax = long.MinValue;
                        currentYMin = long.MaxValue;
                        if (yData.Count > yDataMaxCountForAxisXSpan)
                        {
                            yData.RemoveRange(0, yData.Count - yDataMaxCountForAxisXSpan); // Remove too old yData
                        }
                    }
                    currentTime += Tick;
                }
            }
            // Runs after the lock is released; ScaleY takes traceLock itself and rebuilds every
            // pixel list.
            ScaleY();
        }

        /// <summary>
        /// Same bucketing as AddData, but stores the extremes unscaled; only a width exactly equal
        /// to Offset returns early.
        /// </summary>
        public void AddConvertedData<T>(T[] data, long timeStamp) where T : struct
        {
            if (width - Offset == 0)
            {
                return;
            }

            lock (traceLock)
            {
                currentTime = timeStamp;
                int yDataMaxCountForAxisXSpan = (int)(AxisXSpan / Tick / samplesPerPixel);

                foreach (T sample in data)
                {
                    sampleCounter++;
                    long newSample = Convert.ToInt64(sample);
                    if (newSample > currentYMax)
                    {
                        currentYMax = newSample;
                    }
                    if (newSample < currentYMin)
                    {
                        currentYMin = newSample;
                    }
                    if (sampleCounter >= samplesPerPixel)
                    {
                        sampleCounter = 0;
                        yData.Add(new PlotPoint(currentTime, currentYMin, currentYMax));
                        currentYMax = long.MinValue;
                        currentYMin = long.MaxValue;
                        if (yData.Count > yDataMaxCountForAxisXSpan)
                        {
                            yData.RemoveRange(0, yData.Count - yDataMaxCountForAxisXSpan); // Remove too old yData
                        }
                    }
                    currentTime += Tick;
                }
            }
            ScaleY();
        }

        /// <summary>
        /// Colors change under traceLock so a running paint keeps one set of brushes; the change
        /// shows on the next paint.
        /// </summary>
        public void SetMarkerColor(Color color)
        {
            lock (traceLock)
            {
                markerColor = color;
            }
        }

        public void SetDurationColor(Color color)
        {
            lock (traceLock)
            {
                durationColor = color;
            }
        }

        public void SetAreaColor(Color color)
        {
            lock (traceLock)
            {
                areaColor = color;
            }
        }

        /// <summary>
        /// Runs from the AxisXMin and AxisXSpan setters; keeps the polyline until the next ScaleY
        /// and keeps the open bucket's counter and extremes.
        /// </summary>
        protected override void ClearContent()
        {
            lock (traceLock)
            {
                yData.Clear();
                marker.Clear();
                durations.Clear();
                areas.Clear();
                markerPixel.Clear();
                durationPixel.Clear();
                areaPixel.Clear();
            }
        }

        /// <summary>
        /// Unlike ClearContent, also empties the polyline and restarts bucket filling with the next
        /// sample.
        /// </summary>
        public void Clear()
        {
            lock (traceLock)
            {
                yData.Clear();
                trace.Clear();
                marker.Clear();
                markerPixel.Clear();
                durations.Clear();
                durationPixel.Clear();
                areas.Clear();
                areaPixel.Clear();
                sampleCounter = 0;
            }

            currentYMax = int.MinValue;
            currentYMin = int.MaxValue;
        }

        public void ClearMarker()
        {
            lock (traceLock)
            {
                marker.Clear();
                markerPixel.Clear();
                durations.Clear();
                durationPixel.Clear();
                areas.Clear();
                areaPixel.Clear();
            }
        }

        public void PaintToGraphics(Graphics g)
        {
            PaintToGraphics(g, CancellationToken.None);
        }

        /// <summary>
        /// Holds traceLock for the whole paint, so data calls wait. The token is checked between
        /// layers; a cancelled paint leaves the layers already drawn on g.
        /// </summary>
        public void PaintToGraphics(Graphics g, CancellationToken token)
        {
            // Smoothing is only ever switched on here; otherwise g keeps its current mode.
            if (UseAntiAliasing)
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
            }

            lock (traceLock)
            {
                using (Pen penTrace = new Pen(penColor, penWidth))
                using (SolidBrush brushMarker = new SolidBrush(markerColor))
                using (SolidBrush brushDuration = new SolidBrush(durationColor))
                using (SolidBrush brushArea = new SolidBrush(areaColor))
                {
                    if (token.IsCancellationRequested) return;

                    // Areas come first as full-height bands from X to Y so the trace and markers
                    // stay visible on top.
                    foreach (Point area in areaPixel)
                    {
                        g.FillPolygon(brushArea, new[]
                        {
                            new Point(area.X + left, top + height),
                            new Point(area.X + left, top),
                            new Point(area.Y + left, top),
                            new Point(area.Y + left, top + height)
                        });
                    }

                    if (token.IsCancellationRequested) return;

                    if (trace.Count > 1)
                    {
                        g.DrawLines(penTrace, trace.ToArray());
                    }

                    if (token.IsCancellationRequested) return;

                    // Each marker is a short bar at the bottom edge, about two pixels wide and six
                    // tall.
                    foreach (int pixel in markerPixel)
                    {
                        g.FillPolygon(brushMarker, new[]
                        {
                            new Point(pixel - 1 + left, height - 1 + top),
                            new Point(pixel - 1 + left, height - 7 + top),
                            new Point(pixel + 1 + left, height - 7 + top),
                            new Point(pixel + 1 + left, height - 1 + top)
                        });
                    }

                    if (token.IsCancellationRequested) return;

                    foreach (Point duration in durationPixel)
                    {
                        g.FillPolygon(brushDuration, new[]
                        {
                            new Point(duration.X + left, height - 10 + top),
                            new Point(duration.X + left, height - 12 + top),
                            new Point(duration.Y + left, height - 12 + top),
                            new Point(duration.Y + left, height - 10 + top)
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The set ignores a repeated timestamp; no pixel exists until ScaleY finds a later bucket.
        /// </summary>
        public void NewMarker(long timeStamp)
        {
            lock (traceLock)
            {
                marker.Add(timeStamp);
            }
        }

        public void NewDuration(long from, long to)
        {
            lock (traceLock)
            {
                durations[from] = to;
            }
        }

        public void NewArea(long from, long to)
        {
            lock (traceLock)
            {
                areas[from] = to;
            }
        }

        /// <summary>
        /// Rebuilds the polyline, then the marker pixels, then drops expired ranges before mapping
        /// the rest. ConvertedYMin and ConvertedYMax cover only the buckets drawn; with none they
        /// stay at long.MaxValue and long.MinValue.
        /// </summary>
        protected override void ScaleY()
        {
            lock (traceLock)
            {
                var xValue = Offset;
                int pixelIncrement = GetPixelsPerSample();
                trace.Clear();
                convertedYMin = long.MaxValue;
                convertedYMax = long.MinValue;

                if (yData.Count > 0)
                {
                    foreach (PlotPoint plotPoint in yData)
                    {
                        // Min maps to the larger y, since PointToPixel counts down from the top of
                        // the Y axis.
                        int y1 = PointToPixel(plotPoint.Min);
                        int y2 = PointToPixel(plotPoint.Max);

                        if (ClipToRectangle)
                        {
                            // Stops at the first bucket past the width, so later buckets are
                            // neither drawn nor counted in the converted range.
                            if (xValue > width) break; 

                            y1 = Math.Max(0, Math.Min(y1, height));
                            y2 = Math.Max(0, Math.Min(y2, height));
                        }

                        trace.Add(new Point(xValue + left, y1 + top));
                        trace.Add(new Point(xValue + left, y2 + top));

                        xValue += pixelIncrement;
                        convertedYMin = Math.Min((long)plotPoint.Min, convertedYMin);
                        convertedYMax = Math.Max((long)plotPoint.Max, convertedYMax);
                    }
                }

                if (marker.Count > 0 && yData.Count > 0)
                {
                    ExtractMarkerPixel(pixelIncrement);
                }

                // When data and ranges exist, this pass clears the pixel list, so it must precede
                // extraction or entries would be appended twice.
                RemoveUnusedDurations(durations, durationPixel);
                RemoveUnusedDurations(areas, areaPixel);

                ExtractDurationPixels(durations, durationPixel);
                ExtractDurationPixels(areas, areaPixel);
            }
        }

        /// <summary>
        /// Drops markers up to the start of the oldest bucket, e.g. first stamp 1000 with 4 samples
        /// per pixel and Tick 10 removes markers at or before 960. Each remaining marker goes to
        /// the first bucket stamped after it: with stamps 1000, 1040 and 1080, a marker at 1010
        /// lands on index 1 and one at 1040 on index 2. The index is never reset, which relies on
        /// the sorted order. Markers at or after the newest stamp get no pixel yet.
        /// </summary>
        private void ExtractMarkerPixel(int pixelIncrement)
        {
            markerPixel.Clear();
            marker.RemoveWhere(x => x <= yData[0].Timestamp - samplesPerPixel * Tick);
            var plotPointIndex = 0;
            foreach (long timestamp in marker)
            {
                for (; plotPointIndex < yData.Count; plotPointIndex++)
                {
                    if (yData[plotPointIndex].Timestamp > timestamp)
                    {
                        markerPixel.Add(plotPointIndex * pixelIncrement);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Skips ranges starting after the newest bucket. X is the first bucket stamped at or after
        /// the start; Y is the first at or after the end, searched onward from X. With stamps 1000,
        /// 1040 and 1080 and one pixel per bucket, 1010 to 1050 gives X 1 and Y 2. With no buckets
        /// every range gets (0, 0).
        /// </summary>
        private void ExtractDurationPixels(Dictionary<long, long> fromTos, List<Point> pixels)
        {
            int pixelIncrement = GetPixelsPerSample();
            foreach (var fromTo in fromTos)
            {
                if (yData.Count > 0)
                {
                    if (fromTo.Key > yData[yData.Count - 1].Timestamp)
                    {
                        continue;
                    }
                }

                // Defaults cover ranges that begin before the window (column 0) or are still open
                // (last column, yData.Count). These are point indexes multiplied by
                // pixelIncrement.
                var pixel = new Point(0, yData.Count * pixelIncrement);

                int i = 0;
                for (; i < yData.Count; i++)
                {
                    if (yData[i].Timestamp >= fromTo.Key)
                    {
                        pixel.X = i * pixelIncrement;
                        break;
                    }
                }

                for (; i < yData.Count; i++)
                {
                    if (yData[i].Timestamp >= fromTo.Value)
                    {
                        pixel.Y = i * pixelIncrement;
                        break;
                    }
                }

                pixels.Add(pixel);
            }
        }

        /// <summary>
        /// Uses the same cutoff as markers, applied to a range's end. Keys are collected first
        /// because removing from a Dictionary while enumerating it throws.
        /// </summary>
        private void RemoveUnusedDurations(Dictionary<long, long> fromTos, List<Point> pixels)
        {
            if (fromTos.Count > 0 && yData.Count > 0)
            {
                pixels.Clear();
                List<long> removePositions = new List<long>();
                foreach (var fromTo in fromTos)
                {
                    if (fromTo.Value <= yData[0].Timestamp - samplesPerPixel * Tick)
                    {
                        removePositions.Add(fromTo.Key);
                        continue;
                    }
                }
                foreach (var position in removePositions)
                {
                    fromTos.Remove(position);
                }
            }
        }
    }
}
