using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.MeaTrace
{
    /// <summary>
    /// Base view of one channel: background by selection state, label, border, its place in the
    /// grid as fractions of the grid panel, and clicks reported with the channel id.
    /// </summary>
    public class Plot : Control
    {
        public delegate void MouseClickEventHandler(object sender, MouseClickEventArgs e);

        public class MouseClickEventArgs : EventArgs
        {
            public MouseClickEventArgs(int chID)
            {
                ChID = chID;
            }

            public int ChID { get; }
        }

        private string label = "";
        private string labelAddOn = "";
        private bool selected;
        private bool excluded;
        private Color defaultColor;
        private Color selectColor;
        private Color excludColor;
        private Padding paddingControls;
        private bool borderVisible;
        private Color borderColor;
        private int borderWidth;

        public event MouseClickEventHandler EvtMouseClick;

        public Plot(int id)
        {
            ID = id;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public int ID { get; }

        public double RelativeWidth { get; set; }
        public double RelativeHeight { get; set; }
        public double RelativeLeft { get; set; }
        public double RelativeTop { get; set; }

        public string Label
        {
            get { return label; }
            set { label = value; Invalidate(); }
        }

        /// <summary>
        /// Text shown after the label, e.g. a sample count.
        /// </summary>
        public string LabelAddOn
        {
            get { return labelAddOn; }
            set { labelAddOn = value; Invalidate(); }
        }

        public Color DefaultColor
        {
            get { return defaultColor; }
            set { defaultColor = value; UpdateBackColor(); }
        }

        public Color SelectColor
        {
            get { return selectColor; }
            set { selectColor = value; UpdateBackColor(); }
        }

        public Color ExcludColor
        {
            get { return excludColor; }
            set { excludColor = value; UpdateBackColor(); }
        }

        public bool Selected
        {
            get { return selected; }
            set { selected = value; UpdateBackColor(); }
        }

        public bool Excluded
        {
            get { return excluded; }
            set { excluded = value; UpdateBackColor(); }
        }

        /// <summary>
        /// Space between the plot's edge and its label.
        /// </summary>
        public Padding PaddingControls
        {
            get { return paddingControls; }
            set { paddingControls = value; Invalidate(); }
        }

        public void SetBorderLine(bool visible, Color color, int width)
        {
            borderVisible = visible;
            borderColor = color;
            borderWidth = width;
            Invalidate();
        }

        public void SetPosition(Rectangle rectangle)
        {
            Bounds = rectangle;
        }

        // Exclusion shows over selection.
        private void UpdateBackColor()
        {
            BackColor = excluded ? excludColor : (selected ? selectColor : defaultColor);
        }

        /// <summary>
        /// The data, averaging and analysis threads ask the plots for a repaint. Under Mono,
        /// Invalidate from such a thread renewed the double-buffered plot's invalid region while
        /// the UI thread painted the plot, and the paint failed in Control.DoubleBuffer.End (GDI+
        /// InvalidParameter from Region.Exclude); so the plots invalidate on the UI thread.
        /// </summary>
        public new void Invalidate()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(base.Invalidate));
                return;
            }

            base.Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            EvtMouseClick?.Invoke(this, new MouseClickEventArgs(ID));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            string text = string.IsNullOrEmpty(labelAddOn) ? label : label + " " + labelAddOn;
            TextRenderer.DrawText(e.Graphics, text, Font, new Point(paddingControls.Left, paddingControls.Top), ForeColor);
            if (borderVisible)
            {
                using (Pen pen = new Pen(borderColor, borderWidth))
                {
                    e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                }
            }
        }
    }
}
