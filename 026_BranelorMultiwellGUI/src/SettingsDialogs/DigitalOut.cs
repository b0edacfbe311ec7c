/*
 * Edits three digital-output sources (Experiment, Test/Control and Stimulation Pulse), each with
 * an on/off flag and a bit number. The values live in a DigitalOutSettings object held by
 * reference. Initialize stores that object and copies its values into the controls through
 * Populate, and ReadOut later writes the controls back into the same object, so Initialize must
 * run first. Bits are stored zero-based and shown one-based.
 */
using GalmeNex;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class DigitalOut : UserControl
    {
        /// <summary>
        /// Set only by Initialize. Populate and ReadOut dereference it, so calling either before
        /// Initialize throws NullReferenceException.
        /// </summary>
        private DigitalOutSettings externalSettings;

        private bool initInProgress;

        public DigitalOut()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The check boxes follow the argument, but the three bit pickers are disabled whatever it
        /// is, so this method never makes a bit editable.
        /// </summary>
        public void EnableControls(bool enabled)
        {
            this.checkBoxExperiment.Enabled = enabled;
            this.numericUpDownExperimentStartBit.Enabled = false;
            this.checkBoxTestControl.Enabled = enabled;
            this.numericUpDownTestControlStartBit.Enabled = false;
            this.checkBoxStimulationPulse.Enabled = enabled;
            this.numericUpDownStimulationPulseStartBit.Enabled = false;
        }

        private delegate void DelegateInitialize(DigitalOutSettings set);

        public void Initialize(DigitalOutSettings set)
        {
            // When called from another thread, the call is re-issued on the UI thread with Invoke,
            // which blocks until it finishes; the return keeps it from running twice.
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateInitialize(this.Initialize), set);
                return;
            }

            this.initInProgress = true;
            this.externalSettings = set;
            this.Populate();
            this.initInProgress = false;
        }

        /// <summary>
        /// Each stored bit gets 1 added for display, so Bit 0 shows as 1 and Bit 15 as 16. The
        /// pickers allow only 1 to 16, so a stored bit outside 0 to 15 makes the Value setter throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Populate()
        {
            this.checkBoxExperiment.CheckState = this.externalSettings.DigitalOutInfos[enDigitalOutSource.Experiment].Enabled ? CheckState.Checked : CheckState.Unchecked;
            this.numericUpDownExperimentStartBit.Value = this.externalSettings.DigitalOutInfos[enDigitalOutSource.Experiment].Bit + 1;
            this.checkBoxTestControl.CheckState = this.externalSettings.DigitalOutInfos[enDigitalOutSource.TestControl].Enabled ? CheckState.Checked : CheckState.Unchecked;
            this.numericUpDownTestControlStartBit.Value = this.externalSettings.DigitalOutInfos[enDigitalOutSource.TestControl].Bit + 1;
            this.checkBoxStimulationPulse.CheckState = this.externalSettings.DigitalOutInfos[enDigitalOutSource.StimulationPulse].Enabled ? CheckState.Checked : CheckState.Unchecked;
            this.numericUpDownStimulationPulseStartBit.Value = this.externalSettings.DigitalOutInfos[enDigitalOutSource.StimulationPulse].Bit + 1;
        }

        /// <summary>
        /// Reverses Populate's offset, so a picker showing 16 stores Bit 15. A flag becomes true
        /// only for a box in the Checked state.
        /// </summary>
        public void ReadOut()
        {
            this.externalSettings.DigitalOutInfos[enDigitalOutSource.Experiment].Enabled = this.checkBoxExperiment.CheckState == CheckState.Checked;
            this.externalSettings.DigitalOutInfos[enDigitalOutSource.Experiment].Bit = (int)this.numericUpDownExperimentStartBit.Value - 1;
            this.externalSettings.DigitalOutInfos[enDigitalOutSource.TestControl].Enabled = this.checkBoxTestControl.CheckState == CheckState.Checked;
            this.externalSettings.DigitalOutInfos[enDigitalOutSource.TestControl].Bit = (int)this.numericUpDownTestControlStartBit.Value - 1;
            this.externalSettings.DigitalOutInfos[enDigitalOutSource.StimulationPulse].Enabled = this.checkBoxStimulationPulse.CheckState == CheckState.Checked;
            this.externalSettings.DigitalOutInfos[enDigitalOutSource.StimulationPulse].Bit = (int)this.numericUpDownStimulationPulseStartBit.Value - 1;
        }

        /// <summary>
        /// Swallows every character except the digits 1 to 9, so 0 and control keys such as
        /// Backspace cannot be typed into the pickers.
        /// </summary>
        private void numericUpDown_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar < '1' || e.KeyChar > '9')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lets through digits, control characters and the current culture's decimal separator,
        /// comparing the key as a one-character string with that separator.
        /// </summary>
        private void numericUpDownPulseDuration_KeyPress(object sender, KeyPressEventArgs e)
        {
            string decimalSep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            if (!char.IsDigit(e.KeyChar))
            {
                if ((e.KeyChar.ToString() != decimalSep) && !char.IsControl(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }
    }
}
