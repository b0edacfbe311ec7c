using System;
using System.Collections.Generic;
using System.Drawing;
using GalmeNex;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// Creates the electrode layout map bitmap.
    /// </summary>
    public class ElectrodeLayoutMapCreator
    {
        /// <summary>
        /// Gets or sets the current well object.
        /// </summary>
        public InfoWell Well { get; set; }
        /// <summary>
        /// Gets or sets the electrodes' fill colors.
        /// </summary>
        public Dictionary<InfoElectrode, Color> ElectrodeFillColors { get; set; }
        /// <summary>
        /// Gets or sets the electrodes' border colors.
        /// </summary>
        public Dictionary<InfoElectrode, Color> ElectrodeBorderColors { get; set; }
        /// <summary>
        /// Gets or sets the back color.
        /// </summary>
        public Color BackColor { get; set; }
        /// <summary>
        /// Gets or sets the well size.
        /// </summary>
        public Size Size { get; set; }
        /// <summary>
        /// Gets or sets the well ID.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ElectrodeLayoutMapCreator()
        {
            // Defaults give a 40×40 white canvas and an ID of -1; the well and both colour maps
            // start empty.
            this.Well = new InfoWell();
            this.ElectrodeFillColors = new Dictionary<InfoElectrode, Color>();
            this.ElectrodeBorderColors = new Dictionary<InfoElectrode, Color>();
            this.BackColor = Color.White;
            this.Size = new Size(40, 40);
            this.ID = -1;
        }

        /// <summary>
        /// Creates a bitmap of the specified electrode layout.
        /// </summary>
        public virtual Bitmap CreateBitmap()
        {
            // The caller owns the returned bitmap and must dispose it.
            Bitmap bitmap = new Bitmap(this.Size.Width, this.Size.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // fill the well area with the back color
                using (SolidBrush brushBack = new SolidBrush(this.BackColor))
                    graphics.FillEllipse(brushBack, 0, 0, this.Size.Width, this.Size.Height);
                // calculate dimensions of electrode image
                int border = (this.Well.ElectrodeGridColumns > 3) ? 8 : 4;
                // With more than three grid columns, electrodes span the full width less 1 px and
                // are sized at 1/8 of the inner area. Otherwise a fifth of the width and height is
                // kept as margin and electrodes are 1/4 of the inner area. Example: 40×40 with 3
                // columns gives margin 8, inner 24, electrode 6 and step 9, so electrodes start at
                // 8, 17 and 26.
                int borderX = (this.Well.ElectrodeGridColumns > 3) ? 1 : this.Size.Width / 5;
                int borderY = (this.Well.ElectrodeGridColumns > 3) ? 1 : this.Size.Height / 5;
                int innerWidth, innerHeight;
                innerWidth = this.Size.Width - borderX * 2;
                innerHeight = this.Size.Height - borderY * 2;
                // Clamped to at least 2 px so very small sizes still show electrodes.
                int electrodeSize = Math.Min(innerWidth, innerHeight) / border;
                electrodeSize = Math.Max(2, electrodeSize);
                // Requires at least two grid columns and two grid rows; with one, these divisions
                // throw. The step lets the last electrode end exactly at the inner edge.
                int xOffset = (innerWidth - electrodeSize) / (this.Well.ElectrodeGridColumns - 1);
                int yOffset = (innerHeight - electrodeSize) / (this.Well.ElectrodeGridRows - 1);
                // draw the electrodes
                foreach (KeyValuePair<InfoElectrode, Color> entry in this.ElectrodeFillColors)
                {
                    // Only electrodes present in ElectrodeFillColors are drawn; border colours
                    // without a fill entry are ignored.
                    int x = borderX + entry.Key.GridLocation.X * xOffset;
                    int y = borderY + entry.Key.GridLocation.Y * yOffset;

                    // draw border
                    if (this.ElectrodeBorderColors.ContainsKey(entry.Key))
                    {
                        // The border is painted as a rectangle 1 px larger on each side, then
                        // covered by the fill, which leaves a 1 px frame. Reversing the order
                        // would hide the fill.
                        using (SolidBrush brushBorder = new SolidBrush(this.ElectrodeBorderColors[entry.Key]))
                            graphics.FillRectangle(brushBorder, x - 1, y - 1, electrodeSize + 2, electrodeSize + 2);
                    }

                    // draw fill
                    using (SolidBrush brushFill = new SolidBrush(entry.Value))
                        graphics.FillRectangle(brushFill, x, y, electrodeSize, electrodeSize);
                }
            }
            return bitmap;
        }
    }
}
