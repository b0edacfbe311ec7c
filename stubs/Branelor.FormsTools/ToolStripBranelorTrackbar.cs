// Stand-in for Branelor.FormsTools (the maker's library, not served): ToolStripBranelorTrackbar, a TrackBar hosted in a ToolStrip.
using System;
using System.Windows.Forms;

namespace Branelor.FormsTools
{
    public class ToolStripBranelorTrackbar : ToolStripControlHost
    {
        public ToolStripBranelorTrackbar() : base(new TrackBar { AutoSize = false })
        {
            TrackBar.ValueChanged += (s, e) => ValueChanged?.Invoke(this, e);
        }

        public event EventHandler ValueChanged;

        public TrackBar TrackBar => (TrackBar)Control;

        public int Value
        {
            get => TrackBar.Value;
            set => TrackBar.Value = value;
        }
    }
}
