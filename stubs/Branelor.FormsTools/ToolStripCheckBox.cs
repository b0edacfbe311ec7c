// Stand-in for Branelor.FormsTools (the maker's library, not served): ToolStripCheckBox, a CheckBox hosted in a ToolStrip.
using System;
using System.Windows.Forms;

namespace Branelor.FormsTools
{
    public class ToolStripCheckBox : ToolStripControlHost
    {
        public ToolStripCheckBox() : base(new CheckBox())
        {
            CheckBoxControl.CheckedChanged += (s, e) => CheckedChanged?.Invoke(this, e);
        }

        public event EventHandler CheckedChanged;

        public CheckBox CheckBoxControl => (CheckBox)Control;

        public bool Checked
        {
            get => CheckBoxControl.Checked;
            set => CheckBoxControl.Checked = value;
        }
    }
}
