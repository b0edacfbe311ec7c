/*
 * Draws a round status image whose segments show which electrode fill colors are active.
 * CreateBitmap first collects candidate colors. These are the entries of ColorSequence, in that
 * order, that are both an electrode fill color and the active color of some ActiveToInactive pair,
 * followed by any other such fill colors. The size of that list picks the drawing: a BackColor
 * disc for none, one full disc, two halves, or three segments. With more than three colors nothing
 * is drawn and the blank bitmap is returned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using static System.Math;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    internal class LedLayoutMapCreator : ElectrodeLayoutMapCreator
    {
        /// <summary>
        /// Pairs of active and inactive colors; only the activeColor side is read here, to decide
        /// which fill colors count as active.
        /// </summary>
        public List<(Color activeColor, Color inactiveColor)> ActiveToInactive { get; set; }
        /// <summary>
        /// Preferred order of active colors, which fixes the segment each one lands in; entries
        /// that are not current fill colors are dropped.
        /// </summary>
        public List<Color> ColorSequence { get; set; }

        public LedLayoutMapCreator()
        {
            ActiveToInactive = new List<(Color activeColor, Color inactiveColor)>();
            ColorSequence = new List<Color>();
            // Gray is what the disc shows when no electrode has an active color.
            BackColor = Color.Gray;
        }
        public override Bitmap CreateBitmap()
        {
            var result = new Bitmap(Size.Width, Size.Height);

            using (var graphics = Graphics.FromImage(result))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                // Copies ColorSequence so the removals below leave the caller's list untouched;
                // duplicates in it survive and count toward the total.
                var activeColors = ColorSequence.ToList();
                activeColors.RemoveAll(
                    x => !ElectrodeFillColors.ContainsValue(x) || !ActiveToInactive.Any(y => y.activeColor.Equals(x)));
                // The Where runs lazily, so each color added here is seen by the Contains check
                // for later items, and a fill color shared by several electrodes is appended only
                // once.
                foreach (var electrodeColor in ElectrodeFillColors.Values.Where(x =>
                    ActiveToInactive.Any(y => y.activeColor.Equals(x) && !activeColors.Contains(x))))
                {
                    activeColors.Add(electrodeColor);
                }

                if (activeColors.Count == 0)
                {
                    using (var backgroundBrush = new SolidBrush(BackColor))
                    {
                        graphics.FillEllipse(backgroundBrush, 0, 0, Size.Width, Size.Height);
                        return result;
                    }
                }

                if (activeColors.Count == 1)
                {
                    using (var brush = new SolidBrush(activeColors[0]))
                    {
                        graphics.FillEllipse(brush, 0, 0, Size.Width, Size.Height);
                        return result;
                    }
                }

                // GDI+ angles run clockwise from the positive x axis, so 90 to 270 degrees is the
                // left half (colors[0]) and 270 to 450 the right half (colors[1]).
                if (activeColors.Count == 2)
                {
                    using (var brush = new SolidBrush(activeColors[0]))
                    {
                        graphics.FillPie(brush, 0, 0, Size.Width, Size.Height, 90, 180);
                    }

                    using (var brush = new SolidBrush(activeColors[1]))
                    {
                        graphics.FillPie(brush, 0, 0, Size.Width, Size.Height, 270, 180);
                        return result;
                    }
                }

                if (activeColors.Count == 3)
                {
                    const int rimWidth = 140;
                    using (var backgroundBrush = new SolidBrush(activeColors[1]))
                    {
                        graphics.FillEllipse(backgroundBrush, 0, 0, Size.Width, Size.Height);
                    }

                    using (var brush = new SolidBrush(activeColors[0]))
                    {
                        // With rimWidth 140 the start is (360 - 280) / 2 + 70 = 110, so this wedge
                        // spans 110 to 250 degrees, centred on the left at 180; the next one spans
                        // 290 to 430, centred on the right.
                        graphics.FillPie(brush, 0, 0, Size.Width, Size.Height,
                            (360 - 2 * rimWidth) / 2 + rimWidth / 2, rimWidth);
                    }

                    using (var brush = new SolidBrush(activeColors[2]))
                    {
                        graphics.FillPie(brush, 0, 0, Size.Width, Size.Height, 360 - rimWidth / 2, rimWidth);
                    }

                    // cos and sin of 70 degrees (about 0.342 and 0.940) size a strip 0.342 of the
                    // width, centred horizontally and running from 0.06 of the height to the
                    // bottom, repainted in colors[1] over the centre where the two wedges meet.
                    using (var brush = new SolidBrush(activeColors[1]))
                    {
                        var x = (float)Cos(rimWidth / 2d / 180d * PI);
                        var y = (float)Sin(rimWidth / 2d / 180d * PI);
                        graphics.FillRectangle(brush, Size.Width * (0.5f - x / 2f), Size.Height * (1 - y),
                            Size.Width * x, Size.Height * y);
                        return result;
                    }
                }
            }

            // Reached only with more than three colors, leaving the new bitmap transparent.
            return result;
        }
    }
}
