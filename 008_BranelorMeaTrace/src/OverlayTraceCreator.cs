/*
 * Keeps overlaid signal snippets and turns them into polylines. Adding a cutout converts it to
 * long samples and may advance the current time, dropping cutouts stamped before current time
 * minus OverlayBufferTime. ScaleY rebuilds one point array per cutout, with sample i at axis time
 * i * Tick, and PaintToGraphics draws these arrays. The add and time methods call ScaleY after
 * releasing traceLock, and ScaleY locks again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Branelor.MeaTrace
{
    /// <summary>
    /// Keeps signal snippets (cutouts), each drawn from the left edge of the X axis, and drops those
    /// older than the overlay buffer time before the current time.
    /// </summary>
    public class OverlayTraceCreator : TraceCreator
    {
        private class Cutout
        {
            /// <summary>
            /// Only used to decide when the cutout expires, not where it is drawn.
            /// </summary>
            public long TimeStamp;
            public long[] Data;
            public Color? Color;
        }

        private readonly List<Cutout> cutouts = new List<Cutout>();
        private readonly List<KeyValuePair<Color?, Point[]>> traces = new List<KeyValuePair<Color?, Point[]>>();

        public long OverlayBufferTime { get; set; }

        public bool DisplaySampleCount { get; set; }

        public int NumTraces
        {
            get
            {
                lock (traceLock)
                {
                    return cutouts.Count;
                }
            }
        }

        /// <summary>
        /// A cutout without colour is drawn with the trace pen. With convertData the samples are
        /// multiplied by the conversion factor, as raw samples are in the continuous view.
        /// </summary>
        public void AddCutout<T>(T[] data, long timeStamp, Color? color, bool convertData) where T : struct
        {
            lock (traceLock)
            {
                Add(data, timeStamp, color, convertData);
                // Add runs first so a newer stamp moves the cutoff: with buffer 100000 and a
                // cutout at 200000, cutouts below 100000 go.
                RemoveOldCutouts();
            }
            ScaleY();
        }

        /// <summary>
        /// All cutouts of the list share one time stamp and colour, so they expire together.
        /// </summary>
        public void AddCutoutList<T>(IEnumerable<T[]> data, long timeStamp, Color color, bool convertData) where T : struct
        {
            lock (traceLock)
            {
                foreach (T[] cutout in data)
                {
                    Add(cutout, timeStamp, color, convertData);
                }
                RemoveOldCutouts();
            }
            ScaleY();
        }

        public void SetCurrentTime(long time)
        {
            lock (traceLock)
            {
                // Set as given, so unlike Add this can move the time back; cutouts already dropped
                // do not return.
                currentTime = time;
                RemoveOldCutouts();
            }
            ScaleY();
        }

        public void Clear()
        {
            lock (traceLock)
            {
                cutouts.Clear();
                traces.Clear();
            }
        }

        private void Add<T>(T[] data, long timeStamp, Color? color, bool convertData) where T : struct
        {
            long factor = convertData ? ConversionFactor : 1;
            // Convert.ToInt64 rounds floating-point samples to the nearest integer and throws for
            // values outside the long range or types it cannot convert.
            cutouts.Add(new Cutout { TimeStamp = timeStamp, Color = color, Data = data.Select(x => Convert.ToInt64(x) * factor).ToArray() });
            if (timeStamp > currentTime)
            {
                currentTime = timeStamp;
            }
        }

        private void RemoveOldCutouts()
        {
            // A cutout stamped exactly at the cutoff stays, as the test is strict.
            cutouts.RemoveAll(x => x.TimeStamp < currentTime - OverlayBufferTime);
        }

        /// <summary>
        /// Like the continuous view, the drawn traces remain until the next ScaleY.
        /// </summary>
        protected override void ClearContent()
        {
            lock (traceLock)
            {
                cutouts.Clear();
            }
        }

        /// <summary>
        /// Sample i of a cutout lies i ticks after the X axis start.
        /// </summary>
        protected override void ScaleY()
        {
            lock (traceLock)
            {
                traces.Clear();
                convertedYMin = long.MaxValue;
                convertedYMax = long.MinValue;
                // With a span of zero or less no traces are built and nothing is drawn.
                if (AxisXSpan <= 0)
                {
                    return;
                }

                double pixelsPerTime = (width - Offset) / (double)AxisXSpan;
                foreach (Cutout cutout in cutouts)
                {
                    var points = new Point[cutout.Data.Length];
                    for (int i = 0; i < cutout.Data.Length; i++)
                    {
                        // Example: width 500, Offset 0 and span 5000 give 0.1 px per unit; with
                        // Tick 100 and AxisXMin 0, sample 10 lands at x = 100 before left is
                        // added.
                        int x = Offset + (int)((i * Tick - AxisXMin) * pixelsPerTime);
                        points[i] = new Point(x + left, PointToPixel(cutout.Data[i]) + top);
                        // Min and max cover all samples, also those outside the X axis.
                        convertedYMin = Math.Min(cutout.Data[i], convertedYMin);
                        convertedYMax = Math.Max(cutout.Data[i], convertedYMax);
                    }
                    traces.Add(new KeyValuePair<Color?, Point[]>(cutout.Color, points));
                }
            }
        }

        public void PaintToGraphics(Graphics g)
        {
            if (UseAntiAliasing)
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
            }

            lock (traceLock)
            {
                foreach (var trace in traces)
                {
                    // DrawLines needs at least two points, so one-sample cutouts are not drawn.
                    if (trace.Value.Length > 1)
                    {
                        // A cutout without colour uses penColor; each pen is disposed after its
                        // trace.
                        using (Pen pen = new Pen(trace.Key ?? penColor, penWidth))
                        {
                            g.DrawLines(pen, trace.Value);
                        }
                    }
                }
            }
        }
    }
}
