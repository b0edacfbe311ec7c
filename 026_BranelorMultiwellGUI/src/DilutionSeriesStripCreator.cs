/*
 * Renders dilution series as small bitmaps for the GUI: a horizontal strip of dose labels
 * separated by arrows or vertical bars, and single arrow-shaped dose tags. CreateStrip and
 * CreateStripHighlight first call GetTotalWidth, whose width sums must mirror the drawing loops' x
 * advances so the bitmap fits. They then walk the series left to right, drawing each label and
 * passing the running x position through DrawArrow or DrawVerticalLine, which draw a separator and
 * return the advanced position. The normal variants paint white on Colors.ControlIconBlue and the
 * highlight variants invert to blue on white, all sharing the geometry fixed in the static fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.GUI.Utils;

namespace Branelor.Multiwell.GUI
{
    internal static class DilutionSeriesStripCreator
    {
        /// <summary>
        /// Pixel height of every strip; the single-dose bitmaps are this plus a 5-pixel vertical
        /// offset.
        /// </summary>
        private static int height = 26;
        /// <summary>
        /// Horizontal advance after an arrow separator: 11 for the arrow itself plus 5 of spacing
        /// before the next label.
        /// </summary>
        private static int labelDistanceCumulative = 16;
        /// <summary>
        /// Horizontal advance after a vertical-bar separator; the bar is drawn borderDistance in,
        /// at the middle of this gap.
        /// </summary>
        private static int labelDistanceNonCumulative = 10;
        /// <summary>
        /// Horizontal depth of an arrow separator, and of the head and notched tail of the
        /// single-dose arrow tags.
        /// </summary>
        private static int arrowLength = 11;
        private static int borderDistance = 5;


        /// <summary>
        /// Draws white labels on a blue fill. A separator follows every label but the last: an
        /// arrow everywhere when cumulative; otherwise an arrow after the first label and, if the
        /// series has a washout phase, after the second-to-last, with vertical bars elsewhere.
        /// Example, non-cumulative with four doses and a washout phase: label0 &gt; label1 | label2
        /// &gt; label3.
        /// </summary>
        public static Bitmap CreateStrip(DilutionSeries series, bool cumulative)
        {
            int width = GetTotalWidth(series, cumulative);
            Bitmap bitmap = new Bitmap(width, height);

            using (Graphics gBitmap = Graphics.FromImage(bitmap))
            {
                gBitmap.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                using (SolidBrush blueBrush = new SolidBrush(Colors.ControlIconBlue))
                {
                    gBitmap.FillRectangle(blueBrush, 0, 0, width, height);
                }

                using (SolidBrush unSelectedBrush = new SolidBrush(Color.White))
                using (Pen unSelectedPen = new Pen(Color.White, 2))
                {
                    // Left margin of 5, matching the starting width in GetTotalWidth.
                    float xPosition = 5;
                    SizeF controlSize = gBitmap.MeasureString(DilutionSeries.ControlLabel, Control.DefaultFont);
                    // Baseline shared by all labels: half the strip height plus half the control
                    // label's height; each label is drawn its own height above it, so labels of
                    // differing height line up at the bottom.
                    float yPosition = height / 2f + controlSize.Height / 2f;

                    foreach (InfoDose dose in series)
                    {
                        // draw text
                        SizeF doseSize = gBitmap.MeasureString(dose.Label, Control.DefaultFont);
                        gBitmap.DrawString(dose.Label, Control.DefaultFont, unSelectedBrush, xPosition, yPosition - doseSize.Height);
                        xPosition += doseSize.Width;
                        // The position comes from IndexOf on the series, and these tests must stay
                        // in step with the matching branches in GetTotalWidth or the last label
                        // would be clipped or trailed by blank space.
                        if (series.IndexOf(dose) != series.Count - 1)
                        {
                            if (cumulative)
                            {
                                xPosition = DrawArrow(gBitmap, unSelectedPen, xPosition);
                            }
                            else if (series.IndexOf(dose) == 0)
                            {
                                xPosition = DrawArrow(gBitmap, unSelectedPen, xPosition);
                            }
                            else if (series.IndexOf(dose) == series.Count - 2 && series.HasWashOutPhase)
                            {
                                xPosition = DrawArrow(gBitmap, unSelectedPen, xPosition);
                            }
                            else
                            {
                                xPosition = DrawVerticalLine(gBitmap, unSelectedPen, xPosition);
                            }
                        }
                    }
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Same layout and separator rules as CreateStrip with the colours inverted: blue text and
        /// separators on white, inside a 2-pixel blue frame.
        /// </summary>
        public static Bitmap CreateStripHighlight(DilutionSeries series, bool cumulative)
        {
            int width = GetTotalWidth(series, cumulative);
            Bitmap bitmap = new Bitmap(width, height);

            using (Graphics gBitmap = Graphics.FromImage(bitmap))
            {
                gBitmap.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                using (SolidBrush whiteBrush = new SolidBrush(Color.White))
                {
                    gBitmap.FillRectangle(whiteBrush, 0, 0, width, height);
                }

                using (SolidBrush blueBrush = new SolidBrush(Colors.ControlIconBlue))
                using (Pen highlightPen = new Pen(Colors.ControlIconBlue, 2))
                {
                    // Width and height are reduced by one so the right and bottom edges of the
                    // frame fall inside the bitmap.
                    gBitmap.DrawRectangle(highlightPen, 0, 0, width - 1, height - 1);

                    float xPosition = 5;
                    SizeF controlSize = gBitmap.MeasureString(DilutionSeries.ControlLabel, Control.DefaultFont);
                    float yPosition = height / 2f + controlSize.Height / 2f;

                    foreach (InfoDose dose in series)
                    {
                        // draw text
                        SizeF doseSize = gBitmap.MeasureString(dose.Label, Control.DefaultFont);
                        gBitmap.DrawString(dose.Label, Control.DefaultFont, blueBrush, xPosition, yPosition - doseSize.Height);
                        xPosition += doseSize.Width;
                        if (series.IndexOf(dose) != series.Count - 1)
                        {
                            if (cumulative)
                            {
                                xPosition = DrawArrow(gBitmap, highlightPen, xPosition);
                            }
                            else if (series.IndexOf(dose) == 0)
                            {
                                xPosition = DrawArrow(gBitmap, highlightPen, xPosition);
                            }
                            else if (series.IndexOf(dose) == series.Count - 2 && series.HasWashOutPhase)
                            {
                                xPosition = DrawArrow(gBitmap, highlightPen, xPosition);
                            }
                            else
                            {
                                xPosition = DrawVerticalLine(gBitmap, highlightPen, xPosition);
                            }
                        }
                    }
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Draws a full-height bar 5 pixels right of the label's end and advances 10, so the bar
        /// sits midway in the gap before the next label.
        /// </summary>
        private static float DrawVerticalLine(Graphics g, Pen p, float xPosition)
        {
            g.DrawLine(p, xPosition + borderDistance, 0, xPosition + borderDistance, height);
            xPosition += labelDistanceNonCumulative;
            return xPosition;
        }

        /// <summary>
        /// Draws a chevron: lines from the top and bottom at xPosition meet at mid-height (13) 11
        /// pixels to the right; the 16-pixel advance leaves 5 pixels before the next label.
        /// </summary>
        private static float DrawArrow(Graphics g, Pen p, float xPosition)
        {
            // draw line to middle of arrow
            g.DrawLine(p, xPosition, 0, xPosition + arrowLength, ((float)height) / 2);
            g.DrawLine(p, xPosition, height, xPosition + arrowLength, ((float)height) / 2);
            xPosition += labelDistanceCumulative;
            return xPosition;
        }

        /// <summary>
        /// Measures on a 1-pixel scratch bitmap: 5 left margin, each label width truncated to int,
        /// then the advance that follows that label. The last label gets a 5-pixel right margin,
        /// tested first so a one-dose series gets only that. Example, cumulative with labels 30, 40
        /// and 50 wide: 5+30+16+40+16+50+5 = 162; non-cumulative without washout:
        /// 5+30+16+40+10+50+5 = 156. An empty series gives 5.
        /// </summary>
        private static int GetTotalWidth(DilutionSeries series, bool cumulative)
        {
            int width = 5;
            using (Bitmap bitmap = new Bitmap(1, height))
            using (Graphics gBitmap = Graphics.FromImage(bitmap))
            {
                foreach (var dose in series)
                {
                    var titleSize = gBitmap.MeasureString(dose.Label, Control.DefaultFont);
                    width += (int)titleSize.Width;
                    if (series.IndexOf(dose) == series.Count - 1 )
                    {
                        width += 5;
                    }
                    else if (series.IndexOf(dose) == 0)
                    {
                        width += labelDistanceCumulative;
                    }
                    else if (series.IndexOf(dose) == series.Count - 2 && !cumulative && series.HasWashOutPhase)
                    {
                        width += labelDistanceCumulative;
                    }
                    else
                    {
                        width += cumulative ? labelDistanceCumulative : labelDistanceNonCumulative;
                    }
                }
            }
            return width;
        }

        /// <summary>
        /// Draws one dose label inside a blue arrow tag with white text. The bitmap is 22 pixels
        /// wider than the label to hold head and tail, and 31 tall with the shape shifted 5 down.
        /// The control label gets a flat-tailed arrow with text at x 5; other doses get a tail
        /// notched 11 pixels in, so their text starts at 13 to clear it.
        /// </summary>
        public static Bitmap DrawSingleDose(string dose)
        {
            // first get size
            int width;
            float doseHeight;
            using (Bitmap measureBitmap = new Bitmap(1, height))
            using (Graphics gBitmap = Graphics.FromImage(measureBitmap))
            {
                var doseSize = gBitmap.MeasureString(dose, Control.DefaultFont);
                width = (int)doseSize.Width + arrowLength * 2;
                doseHeight = doseSize.Height;
            }

            int arrowYOffset = 5;
            int hTransformed = height + arrowYOffset;
            // bitmap is transformed to fit the arrow head and tail (two times arrowLength xWidth) and the arrowYOffset height avoid trunced edges
            Bitmap bitmap = new Bitmap(width, hTransformed);

            using (Graphics gBitmap = Graphics.FromImage(bitmap))
            {
                gBitmap.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                int yOffset = 5;
                using (SolidBrush selectedBrush = new SolidBrush(Colors.ControlIconBlue))
                {
                    if (dose == Branelor.Multiwell.Utilities.DilutionSeries.ControlLabel)
                    {
                        //fills an arrow with a quadrangle
                        gBitmap.FillPolygon(selectedBrush, new[] { new PointF(0f, arrowYOffset),
                            new PointF(width - arrowLength, arrowYOffset),
                            new PointF(width, height / 2f + arrowYOffset),
                            new PointF(width - arrowLength, hTransformed),
                            new PointF(0f, hTransformed)});
                    }
                    else
                    {
                        gBitmap.FillPolygon(selectedBrush, new[] {
                        new PointF(0f, arrowYOffset),
                        new PointF(width - arrowLength, arrowYOffset),
                        new PointF(width, height / 2f + arrowYOffset),
                        new PointF(width - arrowLength, hTransformed),
                        new PointF(0f, hTransformed),
                        new PointF(arrowLength, height / 2f + arrowYOffset) });
                        yOffset = arrowLength + 2;
                    }
                    // The baseline is derived from the control label's height, as in the strips,
                    // then shifted down by arrowYOffset to sit on the shifted shape.
                    var controlSize = gBitmap.MeasureString(Branelor.Multiwell.Utilities.DilutionSeries.ControlLabel, Control.DefaultFont);
                    float yPosition = height / 2f + controlSize.Height / 2f;
                    gBitmap.DrawString(dose, Control.DefaultFont, Brushes.White, yOffset, arrowYOffset + yPosition - doseHeight);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Highlighted tag: the blue shape sits at the top of the 31-pixel bitmap, unshifted. For
        /// non-control doses a dark grey copy shifted 5 down is painted first so only its lower
        /// edge shows below the blue; the control label has no grey copy, leaving its bottom 5 rows
        /// unpainted.
        /// </summary>
        public static Bitmap DrawSingleDoseHighlight(string dose)
        {
            // first get size
            int width;
            float doseHeight;
            using (Bitmap measureBitmap = new Bitmap(1, height))
            using (Graphics gBitmap = Graphics.FromImage(measureBitmap))
            {
                var doseSize = gBitmap.MeasureString(dose, Control.DefaultFont);
                width = (int)doseSize.Width + arrowLength * 2;
                doseHeight = doseSize.Height;
            }

            int arrowYOffset = 5;
            int hTransformed =  height + arrowYOffset;
            // bitmap is transformed to fit the arrow head and tail (two times arrowLength xWidth) and the arrowYOffset height avoid trunced edges
            Bitmap bitmap = new Bitmap(width, hTransformed);

            using (Graphics gBitmap = Graphics.FromImage(bitmap))
            {
                gBitmap.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                int yOffset = 5;
                using (SolidBrush blueBrush = new SolidBrush(Colors.ControlIconBlue))
                {
                    if (dose == Branelor.Multiwell.Utilities.DilutionSeries.ControlLabel)
                    {
                        //fills an arrow with a quadrangle
                        gBitmap.FillPolygon(blueBrush, new[] { new PointF(0f, 0f), new PointF(width - arrowLength, 0f), new PointF(width, height / 2f), new PointF(width - arrowLength, height), new PointF(0f, height)});
                    }
                    else
                    {
                        using (SolidBrush greyBrush = new SolidBrush(System.Drawing.Color.DarkGray))
                        {
                            //fills an arrow with a quadrangle
                            // draw backline
                            gBitmap.FillPolygon(greyBrush, new[] {  new PointF(0f, arrowYOffset),
                            new PointF(width - arrowLength, arrowYOffset),
                            new PointF(width, height / 2f + arrowYOffset),
                            new PointF(width - arrowLength, hTransformed),
                            new PointF(0f, hTransformed),
                            new PointF(arrowLength, height / 2f + arrowYOffset) });
                        }
                        // Must come after the grey fill, otherwise the grey shape would cover the
                        // blue one.
                        gBitmap.FillPolygon(blueBrush, new[] {
                            new PointF(0f, 0f),
                            new PointF(width - arrowLength, 0f),
                            new PointF(width, height / 2f),
                            new PointF(width - arrowLength, height),
                            new PointF(0f, height),
                            new PointF(arrowLength, height / 2f) });
                        yOffset = arrowLength + 2;
                    }
                    var controlSize = gBitmap.MeasureString(Branelor.Multiwell.Utilities.DilutionSeries.ControlLabel, Control.DefaultFont);
                    float yPosition = height / 2f + controlSize.Height / 2f;
                    // Unlike DrawSingleDose, no arrowYOffset is added here, because the blue shape
                    // is not shifted.
                    gBitmap.DrawString(dose, Control.DefaultFont, Brushes.White, yOffset, yPosition - doseHeight);
                }
            }
            return bitmap;
        }
    }
}
