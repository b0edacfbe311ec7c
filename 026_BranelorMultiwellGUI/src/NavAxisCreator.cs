/*
 * Draws a horizontal time axis into a new bitmap: a black baseline along the top edge, gray ticks
 * a quarter of the height long, and a label centred at three quarters of the height under each
 * tick. GetIncrement picks a tick spacing of 1, 2 or 5 times a power of ten from the time span and
 * the pixel width. CreateAxis starts at the first multiple of that spacing at or after from, and
 * GetPixelPosition maps each tick time linearly onto the width. Each label shows the tick time
 * divided by one million, rounded to two places.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI
{
    internal static class NavAxisCreator
    {
        private static Font defaultFont = new Font(FontFamily.GenericSansSerif, 7.5f, FontStyle.Regular);

        public static Bitmap CreateAxis(long from, long to, int width, int height)
        {
            Bitmap b = new Bitmap(width, height);

            using (Graphics g = Graphics.FromImage(b))
            {
                DrawAxisLine(g, width);

                long duration = to - from;
                // Rounding and the floor of 1 keep the loop moving forward; with a duration of 0,
                // GetIncrement returns 0 and the increment becomes 1.
                long increment = Math.Max(1, (long)Math.Round(GetIncrement(duration, width)));

                // This is the first multiple of increment at or after from; for example, from
                // 3,500,000 with increment 2,000,000 gives 4,000,000.
                long timeIndex = from % increment == 0 ? from : (from / increment + 1) * increment;

                // loop over the axis
                while (timeIndex <= to)
                {
                    int pixel = GetPixelPosition(duration, timeIndex - from, width);
                    pixel = Math.Max(0, pixel);
                    pixel = Math.Min(pixel, width - 1);

                    //draw axis tick and label
                    DrawAxisTick(g, pixel, height / 4);

                    string text = (timeIndex / 1000000.0).ToRoundedString(2);
                    DrawAxisLabel(g, pixel, height / 4 * 3, width, text);

                    timeIndex += increment;
                }
            }

            return b;
        }

        private static void DrawAxisLine(Graphics g, int width)
        {
            using (Pen pen = new Pen(Color.Black))
            {
                g.DrawLine(pen, new Point(0, 0), new Point(width, 0));
            }
        }

        private static void DrawAxisTick(Graphics g, int x, int tickHeight)
        {
            using (Pen pen = new Pen(Color.Gray))
            {
                g.DrawLine(pen, new Point(x, 0), new Point(x, tickHeight));
            }
        }

        private static void DrawAxisLabel(Graphics g, float x, int y, int width, string text)
        {
            using (SolidBrush brush = new SolidBrush(Color.Black))
            {
                var size = g.MeasureString(text, defaultFont);
                x = Math.Max(0, x - size.Width / 2);
                // Centres the label on the tick and then pulls it inside the bitmap; because Min
                // runs last, a label wider than the bitmap starts left of 0.
                x = Math.Min(width - size.Width, x);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
                g.DrawString(text, defaultFont, brush, x, y - size.Height / 2);
            }
        }

        /// <summary>
        /// The first value is the time span each label of about 145 pixels covers. Trace for
        /// duration 10,000,000 and width 290: 10,000,000 / 2 = 5,000,000, step = 10^-6 and
        /// newLabels = 5, which is above 2 but not above 5, so grid is 2 and the result is
        /// 2,000,000.
        /// </summary>
        private static double GetIncrement(long duration, int width)
        {
            // rough estimate, each label is about 145 pixels wide
            var estimateOfMaximumLabels = duration / (width / 145.0);

            // calculate a unified label step size
            var step = Math.Pow(10, -Math.Floor(Math.Log10(estimateOfMaximumLabels)));

            // new estimation of labels
            var newLabels = estimateOfMaximumLabels * step;

            // select the outer grid
            var grid = 1.0;
            if (newLabels > 5)
            {
                grid = 5.0;
            }
            else if (newLabels > 2)
            {
                grid = 2.0;
            }

            return step > 0 ? grid / step : 1;
        }

        private static int GetPixelPosition(long duration, long value, int width)
        {
            if (duration <= 0)
            {
                return 0;
            }

            // Multiplying before dividing in long arithmetic keeps small offsets from truncating
            // to 0, and an offset equal to duration lands on the last pixel, width - 1.
            return (int)(((width - 1) * value) / duration);
        }
    }
}
