/*
 * Builds a fixed 140×100 tile: a zoomed picture fills the area above an 18-pixel caption. Set
 * fills all three parts in one call and gives the picture and the caption the same tool tip text,
 * so hovering over either shows it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// A labware picture on the deck map with its type caption beneath; the labware name is the tool tip.
    /// </summary>
    public class LabwareImageWithLabel : UserControl
    {
        private readonly PictureBox pictureBox;
        private readonly Label label;
        private readonly ToolTip toolTip;

        public LabwareImageWithLabel()
        {
            pictureBox = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
            label = new Label { Dock = DockStyle.Bottom, TextAlign = ContentAlignment.MiddleCenter, Height = 18 };
            toolTip = new ToolTip();
            Controls.Add(pictureBox);
            Controls.Add(label);
            Size = new Size(140, 100);
        }

        public void Set(Image image, string name, string toolTipText)
        {
            pictureBox.Image = image;
            label.Text = name;
            toolTip.SetToolTip(pictureBox, toolTipText);
            toolTip.SetToolTip(label, toolTipText);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The tool tip is a component, not a child control, so base disposal does not
                // reach it; it is released here.
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
