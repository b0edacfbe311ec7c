/*
 * Edits a DigitalInSettings object held by reference. Initialize stores it and fills the controls,
 * and ReadOut writes the experiment trigger source back into that same object. Initialize must run
 * before Populate or ReadOut, because both dereference externalSettings.
 */
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.Serialization;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class DigitalIn : UserControl
    {
        public DigitalIn()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set only by Initialize and null until then.
        /// </summary>
        private DigitalInSettings externalSettings;

        /// <summary>
        /// Toggles the nine editing controls together and leaves the labels as they are.
        /// </summary>
        public void EnableControls(bool enabled)
        {
            checkBoxExperiment.Enabled = enabled;
            numericUpDownExperimentStartBit.Enabled = enabled;
            numericUpDownExperimentStopBit.Enabled = enabled;
            checkBoxTestControl.Enabled = enabled;
            numericUpDownTestControlStartBit.Enabled = enabled;
            numericUpDownTestControlStopBit.Enabled = enabled;
            checkBoxStimulationPulse.Enabled = enabled;
            numericUpDownStimulationPulseStartBit.Enabled = enabled;
            numericUpDownStimulationPulseStopBit.Enabled = enabled;
        }

        public void Initialize(DigitalInSettings set)
        {
            // A call from a non-UI thread is re-run on the control's thread through Invoke, which
            // blocks until it finishes there.
            if (InvokeRequired)
            {
                Invoke(new DelegateInitialize(Initialize), set);
                return;
            }

            externalSettings = set;
            Populate();
        }

        public void Populate()
        {
            // Only the trigger source is shown here: Checked maps to DigitalIn and any other source
            // shows as Unchecked, so a third enum value is lost on a round trip through ReadOut.
            checkBoxExperiment.CheckState = externalSettings.ExperimentTriggerSource == DigitalInSettings.enExperimentTriggerSource.DigitalIn ? CheckState.Checked : CheckState.Unchecked;
        }

        /// <summary>
        /// Writes into the object passed to Initialize, so the caller sees the change without a
        /// return value.
        /// </summary>
        public void ReadOut()
        {
            externalSettings.ExperimentTriggerSource = checkBoxExperiment.CheckState == CheckState.Checked ? DigitalInSettings.enExperimentTriggerSource.DigitalIn : DigitalInSettings.enExperimentTriggerSource.Manual;
        }

        #region Events

        /// <summary>
        /// Matches Initialize's signature so Invoke can call it again.
        /// </summary>
        private delegate void DelegateInitialize(DigitalInSettings set);

        #endregion Events
    }
}
