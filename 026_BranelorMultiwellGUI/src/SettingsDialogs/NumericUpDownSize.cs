using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
    {
    /// <summary>
    /// An extended NumericUpDown that displays a size computed from the value instead of the value
    /// </summary>
    public class NumericUpDownSize : NumericUpDown
        {
        /// <summary>
        /// ValueWidth and ValueHeight are filled in only by UpdateEditText, so they stay 0 until
        /// the text has been drawn once.
        /// </summary>
        int valueMinWidth;
        int valueMinHeight;
        int valueWidth;
        int valueHeight;

        /// <summary>
        /// Gets or sets the scale factor of this upDown
        /// </summary>
        public int ValueScaleFactor
            {
            set
                {
                // NumericUpDown throws ArgumentOutOfRangeException when this lies outside
                // Minimum..Maximum.
                Value = value;
                }
            get
                {
                // The cast drops any fraction of the decimal Value, so 2.7 is read as a factor of
                // 2.
                return (int)Value;
                }
            }

        /// <summary>
        /// Gets or sets the minimum width computed due to the ValueScaleFactor
        /// </summary>
        public int ValueMinWidth
            {
            set
                {
                // This does not redraw the text, so the shown size stays the same until Value
                // changes.
                valueMinWidth = value;
                }
            get
                {
                return valueMinWidth;
                }
            }

        /// <summary>
        /// Gets or sets the minimum height computed due to the ValueScaleFactor
        /// </summary>
        public int ValueMinHeight
            {
            set
                {
                valueMinHeight = value;
                }
            get
                {
                return valueMinHeight;
                }
            }

        /// <summary>
        /// Gets the actual width as associated to the ValueScaleFactor
        /// </summary>
        public int ValueWidth
            {
            get
                {
                return valueWidth;
                }
            }

        /// <summary>
        /// Gets the actual height as associated to the ValueScaleFactor
        /// </summary>
        public int ValueHeight
            {
            get
                {
                return valueHeight;
                }
            }


        protected override void UpdateEditText()
            {
            // For example, a minimum of 64 x 48 with a factor of 3 shows "192 x 144".
            valueWidth = ValueMinWidth * ValueScaleFactor;
            valueHeight = ValueMinHeight * ValueScaleFactor;
            this.Text = valueWidth.ToString() + " x " + valueHeight.ToString();
            }
        }
    }
