/*
 * Builds a 96-entry compound color table keyed 0 to 95, plus three shared UI colors.
 * CompoundColors stores 24 named colors unchanged, then makes three more rounds of 24 derived
 * colors. Each round brightens the previous round's color for the same slot. A new dictionary and
 * palette are built on every call, so callers share no state.
 */
namespace Branelor.Multiwell.GUI.Utils
{
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    ///   Class containing the color definitions.
    /// </summary>
    public static class Colors
    {
        public static Dictionary<int, Color> CompoundColors()
        {
            var retval = new Dictionary<int, Color>();
            var startcolors = new List<Color>();

            // The order of these 24 entries fixes which key gets which base color; the derived
            // rounds index this list by i % 24, so it must hold exactly 24 entries.
            startcolors.Add(Color.CornflowerBlue);
            startcolors.Add(Color.Orange);
            startcolors.Add(Color.GreenYellow);
            startcolors.Add(Color.Gold);
            startcolors.Add(Color.Plum);
            startcolors.Add(Color.Cyan);
            startcolors.Add(Color.LightPink);
            startcolors.Add(Color.MediumSpringGreen);
            startcolors.Add(Color.Khaki);
            startcolors.Add(Color.LightGray);
            startcolors.Add(Color.PowderBlue);
            startcolors.Add(Color.BurlyWood);
            startcolors.Add(Color.PaleGreen);
            startcolors.Add(Color.Yellow);
            startcolors.Add(Color.Thistle);
            startcolors.Add(Color.DeepSkyBlue);
            startcolors.Add(Color.NavajoWhite);
            startcolors.Add(Color.MediumAquamarine);
            startcolors.Add(Color.MistyRose);
            startcolors.Add(Color.LightSteelBlue);
            startcolors.Add(Color.SkyBlue);
            startcolors.Add(Color.LightCoral);
            startcolors.Add(Color.YellowGreen);
            startcolors.Add(Color.Goldenrod);

            for (int i = 0; i < startcolors.Count; i++)
            {
                // Keys 0–23 hold the palette colors as named known colors.
                retval.Add(i, Color.FromKnownColor(startcolors[i].ToKnownColor()));
            }

            int red;
            int green;
            int blue;
            // Each channel is scaled by 1.1 and wrapped modulo 256, so a channel above 232 wraps
            // to a small value: CornflowerBlue (100,149,237) becomes (110,163,4).
            const double alpha = 1.1;
            // The two channels other than the smallest are raised until each is at least 150; the
            // smallest keeps its scaled value.
            const int current_min_level = 150;
            const int current_max_level = 255;
            for (int i = 24; i < 96; i++)
            {
                Color color = startcolors[i % 24];
                red = (int)((color.R * alpha) % (current_max_level + 1));
                green = (int)((color.G * alpha) % (current_max_level + 1));
                blue = (int)((color.B * alpha) % (current_max_level + 1));
                // Ties take the first matching branch, so with equal channels blue is left alone
                // before green, and green before red.
                if ((blue <= green) && (blue <= red))
                {
                    // Continuing the CornflowerBlue case, green 163 needs nothing and red goes
                    // 110, 121, 133, 146, 160, giving (160,163,4); a channel never leaves these
                    // loops above 163.
                    while (green < current_min_level)
                    {
                        int temp = (int)((green * alpha) % (current_max_level + 1));
                        if (green != temp)
                        {
                            green = temp;
                        }
                        else
                        {
                            // Scaling stalls on small values, since 0 or 5 times 1.1 truncates
                            // back to itself; adding 10 lets the loop keep climbing.
                            green = green + 10;
                        }
                    }

                    while (red < current_min_level)
                    {
                        int temp = (int)((red * alpha) % (current_max_level + 1));
                        if (red != temp)
                        {
                            red = temp;
                        }
                        else
                        {
                            red = red + 10;
                        }
                    }
                }
                else if ((green <= red) && (green <= blue))
                {
                    while (blue < current_min_level)
                    {
                        int temp = (int)((blue * alpha) % (current_max_level + 1));
                        if (blue != temp)
                        {
                            blue = temp;
                        }
                        else
                        {
                            blue = blue + 10;
                        }
                    }

                    while (red < current_min_level)
                    {
                        int temp = (int)((red * alpha) % (current_max_level + 1));
                        if (red != temp)
                        {
                            red = temp;
                        }
                        else
                        {
                            red = red + 10;
                        }
                    }
                }
                else if ((red <= blue) && (red <= green))
                {
                    // When neither earlier test holds, red is the strict minimum, so this branch
                    // covers every remaining case.
                    while (blue < current_min_level)
                    {
                        int temp = (int)((blue * alpha) % (current_max_level + 1));
                        if (blue != temp)
                        {
                            blue = temp;
                        }
                        else
                        {
                            blue = blue + 10;
                        }
                    }

                    while (green < current_min_level)
                    {
                        int temp = (int)((green * alpha) % (current_max_level + 1));
                        if (green != temp)
                        {
                            green = temp;
                        }
                        else
                        {
                            green = green + 10;
                        }
                    }
                }

                retval.Add(i, Color.FromArgb(red, green, blue));
                // Writing back makes the next round for this slot start from the adjusted color,
                // so keys 48–71 derive from 24–47 and keys 72–95 derive from 48–71.
                startcolors[i % 24] = Color.FromArgb(red, green, blue);
            }

            return retval;
        }

        /// <summary>
        ///   Control feature blue.
        /// </summary>
        public static Color ControlIconBlue = Color.FromArgb(0, 111, 180);

        /// <summary>
        ///   Control feature orange.
        /// </summary>
        public static Color ControlIconOrange = Color.FromArgb(255, 156, 26);

        /// <summary>
        ///   Disabled gray color.
        /// </summary>
        public static Color DisabledGray = Color.FromArgb(179, 179, 179);
    }
}
