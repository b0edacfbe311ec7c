/*
 * Provides WinForms helpers: filling a combo box from an enum with description texts, and
 * extension methods that read and write NumericUpDown, CheckBox and ComboBox values, with null
 * meaning no value. A NumericUpDown counts as blank only when its text is empty and its Tag holds
 * a NudState with Empty set. WriteUnitValue with null sets that flag, InitializeState clears it,
 * and ReadValue and ReadDecimalValue check it. SetReadOnly keeps its saved increment in the same
 * object.
 */
namespace Branelor.Multiwell.GUI.Utils
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using Clr = Branelor.Tools.Convert;

    /// <summary>
    /// The combo box finds these properties by the names DisplayText and Value, so renaming them
    /// breaks the binding.
    /// </summary>
    public class ComboBoxItem
    {
        public string DisplayText { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// This class provides methods to populate a combo box for an enumeration type.
    ///
    /// The individual items of the combo box are getting a display text that corresponds to the
    /// description attribute of the values of the enumeration.
    /// </summary>
    public static class ComboBoxHelper
    {
        /// <summary>
        /// Binds one item per value from Enum.GetValues, in that order, and shows each value's
        /// Description text or, without one, its name; SelectedValue then yields the enum value
        /// itself.
        /// </summary>
        public static void PopulateWithEnum<TEnum>(ComboBox comboBox)
            where TEnum : Enum
        {
            if (comboBox == null)
            {
                throw new ArgumentNullException("comboBox");
            }

            var items = Enum.GetValues(typeof(TEnum))
                .Cast<TEnum>()
                .Select(e => new ComboBoxItem { Value = e, DisplayText = GetEnumDescription(e) })
                .ToList();

            comboBox.DataSource = items;
            comboBox.DisplayMember = "DisplayText";
            comboBox.ValueMember = "Value";
        }

        private static string GetEnumDescription<TEnum>(TEnum value)
        {
            var fi = typeof(TEnum).GetField(value.ToString());
            // Only attributes declared directly on the field are read, and only the first is used.
            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }

    /// <summary>
    /// Kept in a NumericUpDown's Tag: Empty marks a control that reads as holding no value, and
    /// Increment is the step SetReadOnly restores.
    /// </summary>
    internal class NudState
    {
        public bool Empty
        {
            get;
            set;
        }

        public decimal Increment
        {
            get;
            set;
        }

        public NudState(bool empty, decimal increment)
        {
            this.Empty = empty;
            this.Increment = increment;
        }
    }

    /// <summary>
    /// This class provides extension methods to set and read controls for common utilities.
    /// </summary>
    public static class ControlExtensions
    {
        /// <summary>
        /// Widens Minimum or Maximum to include the value first, because the Value setter rejects
        /// values outside that range; with Maximum 100, writing 150 moves Maximum to 150.
        /// </summary>
        public static void SafeSetValue(this NumericUpDown nud, decimal value)
        {
            nud.SuspendLayout();
            if (value < nud.Minimum)
            {
                nud.Minimum = value;
            }

            if (value > nud.Maximum)
            {
                nud.Maximum = value;
            }

            // Captured before assigning: a blank control that already holds this value raises no
            // change on assignment, so the nudge below is needed.
            var isValueEqual = nud.Value == value && IsEmpty(nud);
            nud.Value = value;
            // Text is written directly while it is still blank with the flag set; once Text is
            // non-empty, IsEmpty returns false even though the flag stays set.
            if (IsEmpty(nud))
            {
                nud.Text = value.ToString();
            }

            //// manipulate nud a bit to trigger validation
            if (isValueEqual)
            {
                // The order keeps the intermediate value in range: at Minimum the value is raised
                // first, otherwise it is lowered first.
                if (nud.Value > nud.Minimum)
                {
                    nud.Value -= 0.001M;
                    nud.Value += 0.001M;
                }
                else
                {
                    nud.Value += 0.001M;
                    nud.Value -= 0.001M;
                }
            }

            nud.ResumeLayout();
        }

        /// <summary>
        /// A control without a NudState in Tag never reads as empty, whatever its text.
        /// </summary>
        private static bool IsEmpty(NumericUpDown nud)
        {
            if (string.IsNullOrEmpty(nud.Text))
            {
                var state = nud.Tag as NudState;
                if (state != null)
                {
                    return state.Empty;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads a value from a <see cref="NumericUpDown"/> control, converts it if necessary and returns it.
        ///
        /// If the control is empty (see <see cref="IsEmpty"/>), the method returns null, indicating that no value
        /// has been provided by the user.
        /// </summary>
        /// <param name="nud">The <see cref="NumericUpDown"/> control.</param>
        /// <param name="unitLabel">The label displayed on the hardware libarys unit objects along with the numeric value. (i.e: "Dose", "Voltage", or "ms").</param>
        /// <param name="signalExponent">The exponent used for Voltage. Null is tolerated if not voltage is used.</param>
        /// <returns>The value of the conrol. The value will be converted if the provided unit differs
        ///          from API standard units.</returns>
        /// <exception cref="ArgumentException">Thrown if the specified unit is not supported.</exception>
        public static long? ReadValue(this NumericUpDown nud, string unitLabel, int signalExponent = -12)
        {
            if (ControlExtensions.IsEmpty(nud))
            {
                return null;
            }

            // Fractions are kept for conversion and rounded only when no unit is given.
            var value = nud.Value;

            // With no unit, midpoints round to the even neighbour: 2.5 gives 2 and 3.5 gives 4.
            if (unitLabel.Length == 0)
            {
                return (long)decimal.Round(value);
            }

            // Only the last character chooses the converter, so "ms" and "s" both go to Clr.Time;
            // the invariant culture makes 1.5 with "ms" into "1.5 ms".
            var unit = unitLabel[unitLabel.Length - 1];
            var text = value.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + unitLabel;
            switch (unit)
            {
                case 's':
                    return Clr.Time(text);
                case 'V':
                    return Clr.Voltage(text, signalExponent);
                case 'm':
                    return Clr.Dose(text);
            }

            throw new ArgumentException("The value of the numericUpDown control is not convertable");
        }

        /// <summary>
        /// Unlike ReadValue, returns the raw decimal with no rounding or unit handling.
        /// </summary>
        public static decimal? ReadDecimalValue(this NumericUpDown nud)
        {
            if (ControlExtensions.IsEmpty(nud))
            {
                return null;
            }

            var value = nud.Value;
            return value;
        }

        public static void WriteUnitValue(this NumericUpDown nud, long? value, string unitLabel, int signalExponent = -12)
        {
            // Null blanks the control and sets the flag, creating a NudState that keeps the
            // current Increment if Tag holds none.
            if (value == null)
            {
                nud.Text = string.Empty;
                var state = nud.Tag as NudState;
                if (state != null)
                {
                    state.Empty = true;
                }
                else
                {
                    nud.Tag = new NudState(true, nud.Increment);
                }

                return;
            }

            var convertedValue = (decimal)value;

            // "ms" divides by 1000 and "s" by 1,000,000, while "µV" divides by 1000 at exponent -9
            // and by 1,000,000 at -12; any other label or exponent leaves the number unscaled.
            if (unitLabel.Length > 0)
            {
                if (unitLabel == "ms")
                {
                    double factor = 0.001;
                    var valueDouble = (double?)value;
                    var valConv = factor * valueDouble;
                    convertedValue = (decimal)valConv;
                }
                else if (unitLabel == "s")
                {
                    double factor = 0.000001;
                    var valueDouble = (double?)value;
                    var valConv = factor * valueDouble;
                    convertedValue = (decimal)valConv;
                }
                else if (unitLabel == "µV")
                {
                    if (signalExponent == -9)
                    {
                        double factor = 0.001;
                        var valueDouble = (double?)value;
                        var valConv = factor * valueDouble;
                        convertedValue = (decimal)valConv;
                    }
                    else if (signalExponent == -12)
                    {
                        double factor = 0.000001;
                        var valueDouble = (double?)value;
                        var valConv = factor * valueDouble;
                        convertedValue = (decimal)valConv;
                    }
                }
            }

            // Scaling went through double, and this rounds to DecimalPlaces, midpoints to even:
            // 1234 with "ms" and two places gives 1.234, then 1.23.
            convertedValue = Math.Round(convertedValue, nud.DecimalPlaces);

            ControlExtensions.SafeSetValue(nud, convertedValue);
        }

        /// <summary>
        /// Unlike the long overload, this does no rounding to DecimalPlaces, and an unlisted label
        /// or exponent leaves the control unchanged.
        /// </summary>
        public static void WriteUnitValue(this NumericUpDown nud, decimal? value, string unitLabel, int signalExponent = -12)
        {
            if (value == null)
            {
                nud.Text = string.Empty;
                var state = nud.Tag as NudState;
                if (state != null)
                {
                    state.Empty = true;
                }
                else
                {
                    nud.Tag = new NudState(true, nud.Increment);
                }

                return;
            }

            if (unitLabel.Length == 0)
            {
                SafeSetValue(nud, (decimal)value);
                return;
            }

            if (unitLabel == "µs")
            {
                SafeSetValue(nud, (decimal)value);
            }
            else if (unitLabel == "ms")
            {
                SafeSetValue(nud, 0.001m * (decimal)value);
            }
            else if (unitLabel == "s")
            {
                SafeSetValue(nud, 0.000001m * (decimal)value);
            }
            else if (unitLabel == "µV")
            {
                if (signalExponent == -9)
                {
                    SafeSetValue(nud, 0.001m * (decimal)value);
                }
                else if (signalExponent == -12)
                {
                    SafeSetValue(nud, 0.000001m * (decimal)value);
                }
            }
        }

        public static void SetReadOnly(this NumericUpDown nud, bool readOnly)
        {
            // Before the handle exists or after disposal the call has no effect.
            if (!nud.IsHandleCreated || nud.IsDisposed)
            {
                return;
            }

            if (!(nud.Tag is NudState))
            {
                // A control already read-only gets 1.0 to restore, since its current Increment may
                // be the 0 set below.
                nud.Tag = new NudState(false, nud.ReadOnly ? 1.0M : nud.Increment);
            }

            var state = (NudState)nud.Tag;
            // Only transitions act, so a repeated call cannot overwrite the saved increment with
            // 0; the zero Increment makes the spin buttons change nothing.
            if (readOnly && !nud.ReadOnly)
            {
                state.Increment = nud.Increment;
                nud.ReadOnly = true;
                nud.Increment = 0;
            }
            else if (!readOnly && nud.ReadOnly)
            {
                nud.ReadOnly = false;
                nud.Increment = state.Increment;
            }
        }

        public static void InitializeState(this NumericUpDown nud)
        {
            // Any other object in Tag is left alone, so IsEmpty keeps treating the control as not
            // empty.
            if (nud.Tag == null)
            {
                nud.Tag = new NudState(false, nud.Increment);
            }
            else
            {
                var state = nud.Tag as NudState;

                if (state != null)
                {
                    state.Empty = false;
                }
            }
        }

        public static void SetChecked(this CheckBox cb, bool? isChecked)
        {
            if (isChecked == null)
            {
                cb.ThreeState = true;
                cb.CheckState = CheckState.Indeterminate;
                return;
            }

            cb.ThreeState = false;

            // Here Checked already reports the target while CheckState is indeterminate, so
            // assigning it alone would change nothing; flipping first forces a real change.
            if (cb.CheckState == CheckState.Indeterminate && cb.Checked == isChecked)
            {
                cb.Checked = !(bool)isChecked;
                cb.Checked = (bool)isChecked;
            }
            else
            {
                cb.Checked = (bool)isChecked;
            }
        }

        public static bool? GetChecked(this CheckBox cb)
        {
            // Null comes back only for a three-state box in the indeterminate state.
            if (cb.ThreeState && cb.CheckState == CheckState.Indeterminate)
            {
                return null;
            }

            return cb.Checked;
        }

        public static void SetSelection(this ComboBox cb, string selection)
        {
            if (string.IsNullOrEmpty(selection))
            {
                cb.SelectedIndex = -1;
                return;
            }

            // FindStringExact returns -1 when nothing matches, so unknown text also clears the
            // selection.
            cb.SelectedIndex = cb.FindStringExact(selection);
        }

        public static string GetSelection(this ComboBox cb)
        {
            if (cb.SelectedIndex == -1)
            {
                return null;
            }

            // Returns the displayed text, which may differ from the item's underlying value.
            return cb.Text;
        }

        public static void DoubleBuffered(this Control control, bool enable)
        {
            // DoubleBuffered is a non-public instance property, so it is reached through
            // reflection.
            var doubleBufferPropertyInfo = control.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            doubleBufferPropertyInfo.SetValue(control, enable, null);
        }
    }
}
