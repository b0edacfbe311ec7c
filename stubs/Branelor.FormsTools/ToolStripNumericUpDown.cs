// Stand-in for Branelor.FormsTools (the maker's library, not served): ToolStripNumericUpDown, a NumericUpDown hosted in a ToolStrip.
using System;
using System.Windows.Forms;

namespace Branelor.FormsTools
{
    public class ToolStripNumericUpDown : ToolStripControlHost
    {
        public ToolStripNumericUpDown() : base(new NumericUpDown())
        {
            NumericUpDownControl.ValueChanged += (s, e) => ValueChanged?.Invoke(this, e);
        }

        public NumericUpDown NumericUpDownControl => (NumericUpDown)Control;

        public int DecimalPlaces
        {
            get => NumericUpDownControl.DecimalPlaces;
            set => NumericUpDownControl.DecimalPlaces = value;
        }

        public decimal Increment
        {
            get => NumericUpDownControl.Increment;
            set => NumericUpDownControl.Increment = value;
        }

        public decimal Minimum
        {
            get => NumericUpDownControl.Minimum;
            set => NumericUpDownControl.Minimum = value;
        }

        public decimal Maximum
        {
            get => NumericUpDownControl.Maximum;
            set => NumericUpDownControl.Maximum = value;
        }

        public decimal Value
        {
            get => NumericUpDownControl.Value;
            set => NumericUpDownControl.Value = value;
        }

        public event EventHandler ValueChanged;
    }
}
