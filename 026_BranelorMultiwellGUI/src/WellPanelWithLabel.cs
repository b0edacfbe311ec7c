using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// Represents a plate cell as a colored panel.
    /// </summary>
    public class WellPanelWithLabel : WellPanel
    {
        private Label wellLabel;
        private Font defaultFont;

        /// <summary>
        /// The label is a child control laid over the panel centre; its mouse events are forwarded
        /// so clicks on the text act on the well.
        /// </summary>
        public WellPanelWithLabel(int id, string label, MultiwellSelection.enSelectionMode selectionMode, Size size, Utils.SvgWellPanels svgPanels)
            : base(id, label, selectionMode, size, svgPanels)
        {
            wellLabel = new Label()
            {
                Text = label
            };
            // Keeps the starting size, because every fit pass shrinks from this size and so
            // repeated calls don't compound the shrinking.
            defaultFont = new Font(wellLabel.Font.FontFamily, wellLabel.Font.Size, wellLabel.Font.Style);
            Controls.Add(wellLabel);
            wellLabel.BringToFront();
            // -> make sure the label is within the bitmap
            wellLabel.MaximumSize = new Size(100, 0);
            wellLabel.AutoSize = true;
            UpdateLabelLocation();

            // forward events to the base well panel
            wellLabel.MouseClick += OnLabelMouseClick;
            wellLabel.MouseDown += OnLabelMouseDown;
            wellLabel.MouseMove += OnLabelMouseMove;
            wellLabel.MouseUp += OnLabelMouseUp;
            wellLabel.MouseLeave += OnLabelMouseLeave;
            wellLabel.MouseEnter += OnLabelMouseEnter;
        }

        /// <summary>
        /// Sets the style of the well label font.
        /// </summary>
        /// <param name="style">New font style.</param>
        public void SetFontStyle(FontStyle style)
        {
            wellLabel.Font = new Font(wellLabel.Font, style);
            UpdateLabelLocation();
        }

        #region Event Handlers for well label

        /// <summary>
        /// Forwarded event args keep label-relative coordinates, not panel coordinates.
        /// </summary>
        private void OnLabelMouseClick(object sender, MouseEventArgs e)
        {
            OnMouseClick(e);
        }

        private void OnLabelMouseDown(object sender, MouseEventArgs e)
        {
            OnMouseDown(e);
        }

        private void OnLabelMouseMove(object sender, MouseEventArgs e)
        {
            OnMouseMove(e);
        }

        private void OnLabelMouseUp(object sender, MouseEventArgs e)
        {
            OnMouseUp(e);
        }

        private void OnLabelMouseEnter(object sender, EventArgs e)
        {
            OnMouseEnter(e);
        }

        private void OnLabelMouseLeave(object sender, EventArgs e)
        {
            OnMouseLeave(e);
        }

        #endregion

        /// <summary>
        /// Shows/Hides the label of the well panel.
        /// </summary>
        /// <param name="visible">True to show label, false otherwise.</param>
        public void SetLabelVisibility(bool visible)
        {
            this.wellLabel.Visible = visible;
        }

        /// <summary>
        /// Changes label text.
        /// </summary>
        /// <param name="label">New label text.</param>
        public void SetLabel(string label)
        {
            wellLabel.Text = label;
            UpdateLabelLocation();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            UpdateLabelLocation();
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// The fit loop runs at least once because width starts at MaxValue, so the font always
        /// ends at least 0.25 pt below the default, e.g. 8.25 -&gt; 8.0 or smaller. Measuring
        /// ignores the current style.
        /// </summary>
        private void UpdateLabelLocation()
        {
            using (Graphics g = CreateGraphics())
            {
                float width = float.MaxValue;
                float fontSize = defaultFont.Size;
                SizeF sizeF = new SizeF();

                while (Width < width && fontSize > 0.25f)
                {
                    // this is used to decrease the font size until the label fits the panel
                    fontSize = fontSize - 0.25f;

                    using (var labelFont = new Font(defaultFont.FontFamily, fontSize))
                    {
                        sizeF = g.MeasureString(wellLabel.Text, labelFont);
                        width = sizeF.Width;
                    }
                }
                // Centred using the size measured with the final fit font.
                wellLabel.Location = new Point((int)(this.Width - sizeF.Width) / 2, (int)(this.Height - sizeF.Height) / 2);

                // I know this is stupid but otherwise it doesn't work properly
                if (wellLabel.Font.Style == FontStyle.Bold)
                {
                    // this compensates different behavior in WinForms and drawing the Font in the bitmap file
                    wellLabel.Location -= new Size(2, 0);
                }

                // Size comes from the fit loop and style from the current font, so bold set
                // through SetFontStyle survives.
                wellLabel.Font = new Font(defaultFont.FontFamily, fontSize, wellLabel.Font.Style);
            }
        }

        /// <summary>
        /// Pair with AfterDrawToBitmap, which brings the picture box and then the label back to the
        /// front, with the label on top.
        /// </summary>
        public void BeforeDrawToBitmap()
        {
            pictureBox.SendToBack();
            wellLabel.SendToBack();
        }

        public void AfterDrawToBitmap()
        {
            pictureBox.BringToFront();
            wellLabel.BringToFront();
        }

        /// <summary>
        /// Also set on the child controls, since they cover the panel and hovering them would
        /// otherwise show no tip.
        /// </summary>
        public void SetToolTip(ToolTip toolTip, string toolTipString)
        {
            toolTip.SetToolTip(this, toolTipString);
            toolTip.SetToolTip(this.wellLabel, toolTipString);
            toolTip.SetToolTip(this.pictureBox, toolTipString);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                wellLabel?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
