using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
    {
    /// <summary>
    /// An improvent of the NumericUpDown that allowss for the displaying of a unit after the value
    /// </summary>
    public class NumericUpDownUnit : NumericUpDown
        {
        private string unit = "";

        /// <summary>
        /// Creates a new NumericUpDownUnit with an empty unit
        /// </summary>
        public NumericUpDownUnit() : base()
            {}

        /// <summary>
        /// Gets or sets a value indicating the unit to display after Value
        /// </summary>
        public string Unit
            {
            set
                {
                unit = value;
                // Refresh the text right away, because the base control redraws only when Value
                // changes and a new unit would otherwise not show until then.
                UpdateEditText();
                }
            get
                {
                return unit;
                }
            }

        /// <summary>
        /// Reads a typed value with its unit text before an arrow steps from it.
        /// </summary>
        public override void UpButton()
            {
            if(UserEdit)
                UpdateEditText();
            base.UpButton();
            }

        public override void DownButton()
            {
            if(UserEdit)
                UpdateEditText();
            base.DownButton();
            }

        /// <summary>
        /// Replaces the base text, which shows only the number, so the unit follows every value
        /// shown.
        /// </summary>
        protected override void UpdateEditText()
            {
            // Read a typed value first, without the unit text that may still follow it.
            if(UserEdit)
                {
                if(this.unit != "" && this.Text.EndsWith(this.unit))
                    this.Text = this.Text.Substring(0, this.Text.Length - this.unit.Length).Trim();
                ParseEditText();
                }
            // An empty unit shows the bare number, with no trailing space.
            if(this.unit != "")
                this.Text = Value.ToString() + " " + this.unit;
            else
                this.Text = Value.ToString();
            }
        }
    }
