using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.GUI;

namespace Branelor.MultiwellAnalyzer
{
    /// <summary>
    /// A control-panel button that shows, while it runs, how far its work is: a bar under the image
    /// filled by the count done out of the count expected.
    /// </summary>
    public class PanelControlProgressItem : PanelControlItem
    {
        private readonly Panel bar = new Panel { Height = 4, Width = 0, BackColor = Color.FromArgb(57, 181, 74), Visible = false };
        private int imageOffset;
        private int imageWidth;
        private int expected;
        private int count;

        public PanelControlProgressItem(PanelControls.enPanelControlItem id, Point location, bool showText, PanelControlItemConfiguration config)
            : base(id, location, showText, config)
        {
            Controls.Add(bar);
            bar.BringToFront();
        }

        public override void SetLayout(int imageOffset, Size imageSize, int textOffset)
        {
            base.SetLayout(imageOffset, imageSize, textOffset);
            this.imageOffset = imageOffset;
            imageWidth = imageSize.Width;
            bar.Top = imageSize.Height - bar.Height;
            UpdateBar();
        }

        /// <summary>Starts a new count: count 0 of expected.</summary>
        public void SetExpected(int expected)
        {
            Apply(() =>
            {
                this.expected = expected;
                count = 0;
            });
        }

        public void Increment(int value)
        {
            Apply(() => count += value);
        }

        /// <summary>Sets the count done, out of the count expected (e.g. a percentage when 100 are expected).</summary>
        public void SetProgress(int value)
        {
            Apply(() => count = value);
        }

        protected override void SetState(enGUIItemState itemState)
        {
            base.SetState(itemState);
            bar.Visible = itemState == enGUIItemState.Running || itemState == enGUIItemState.RunningMouseOver;
        }

        private void Apply(Action change)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<Action>(Apply), change);
                return;
            }

            change();
            UpdateBar();
        }

        private void UpdateBar()
        {
            bar.Left = imageOffset;
            bar.Width = expected > 0 ? imageWidth * Math.Max(0, Math.Min(count, expected)) / expected : 0;
        }
    }
}
