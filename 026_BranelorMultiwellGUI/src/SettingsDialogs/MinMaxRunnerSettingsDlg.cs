using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class MinMaxRunnerSettingsDlg : UserControl, IRunnerSettingsDlg
    {
        /// <summary>
        /// The up-down box that received keystrokes not yet committed by Enter, Tab or a value
        /// change; null when nothing is pending.
        /// </summary>
        private NumericUpDown nudWithUnprocessedKeyPresses;

        public MinMaxRunnerSettingsViewModel ViewModel { get; }

        //implementation of IRunnerSettingsDlg interface requirements
        public Control Control => this;

        bool IRunnerSettingsDlg.Enabled
        {
            get { return Enabled; }
            set { Enabled = value; }
        }

        //---

        public MinMaxRunnerSettingsDlg()
        {
            InitializeComponent();

            ViewModel = new MinMaxRunnerSettingsViewModel();
            ViewModel.EvtPopulate += OnPopulate;

            //add combobox entries for trigger source types
            comboBoxTriggerType.Items.Clear();
            // The two entries are the Heartbeat trigger in automatic and in manual mode; the view
            // model maps these labels back via GetTriggerTypeFromLabel and
            // GetTriggerAutoFromLabel.
            comboBoxTriggerType.Items.Add(ViewModel.GetTriggerSourceTypeLabel(AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat, true));
            comboBoxTriggerType.Items.Add(ViewModel.GetTriggerSourceTypeLabel(AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat, false));
        }

        private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            // Only MinMaxDetector populate requests refresh this panel; other instruments are
            // ignored.
            if (e.Instrument == enAnalysisInstrument.MinMaxDetector)
                Populate();
        }
        private void Populate()
        {
            //general
            checkBoxEnabled.SetChecked(ViewModel.GetEnabled());

            //raw data source
            IEnumerable<string> modelItems = ViewModel.GetChannelLabels();
            HashSet<string> comboBoxItems = new HashSet<string>();

            foreach (object item in this.comboBoxRawDataChannelLabel.Items)
            {
                comboBoxItems.Add(item.ToString());
            }

            bool hasNewItems = true;

            // The list is rebuilt only when the labels differ as a set; an equal set keeps the
            // current items even if their order differs.
            if ((modelItems.Count() == comboBoxItems.Count) && !modelItems.Any(x => !comboBoxItems.Contains(x)))
            {
                hasNewItems = false;
            }

            if (hasNewItems)
            {
                comboBoxRawDataChannelLabel.Items.Clear();
                foreach (string label in ViewModel.GetChannelLabels())
                    comboBoxRawDataChannelLabel.Items.Add(label);
            }

            comboBoxRawDataChannelLabel.SetSelection(ViewModel.GetRawDataSourceChannelLabel());

            //trigger Source
            comboBoxTriggerType.SetSelection(ViewModel.GetTriggerSourceTypeLabel());

            //neurotype source: also populate the trigger channel list:
            UpdateTriggerChannelVisibility();
            // Must run after the trigger type selection is set, because the channel list depends
            // on the trigger source type and the auto flag.
            PopulateTriggerChannel();

            //interval
            nudPreTrigger.WriteUnitValue(-ViewModel.GetPreTriggerInterval(), "ms", -12); //ms to us! take also care with negative values, as the ui wants to show those as positive values (twice the circumvolution...)
            nudPostTrigger.WriteUnitValue(ViewModel.GetPostTriggerInterval(), "ms", -12); //ms to us! (-12)

            EnableControlsForEnableState(ViewModel.GetEnabled());
        }

        private void UpdateTriggerChannelVisibility()
        {
            //show only for ecg triggers, with combobox if the trigger type is not automatic, with fixed electrode nr if it is manual:
            bool visible = ViewModel.ShowTriggerChannel();
            labelTriggerChannel.Visible = visible;
            comboBoxTriggerChannel.Visible = visible;
        }

        private void PopulateTriggerChannel()
        {
            comboBoxTriggerChannel.BeginUpdate();
            // Items are always cleared, so Stimulator, automatic Heartbeat and a null type all leave
            // an empty list.
            comboBoxTriggerChannel.Items.Clear(); //always clear the items, will repopulate conditionally if needed...

            var triggerSourceType = ViewModel.GetTriggerSourceType();
            if (triggerSourceType == null) //this actual never should happen in the UI -> the TriggerTyppeLabel selection determines the enTriggerSource, which builds and defines the trigger source type...
            {
                comboBoxTriggerChannel.Visible = false; //...so in UI, the box is always visible if a trigger source type is set. This state is when no TriggerSourceType at all is set...
                comboBoxTriggerChannel.EndUpdate();
                return;
            }

            comboBoxTriggerChannel.Visible = ViewModel.ShowTriggerChannel();
            bool? triggerChannelAuto;
            switch (triggerSourceType)
            {
                case AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat:
                    triggerChannelAuto = ViewModel.GetTriggerChannelAuto();
                    // A null auto flag is treated like automatic, so no channels are listed.
                    if (triggerChannelAuto != null && triggerChannelAuto.Value == false) // only show entries to select from when the trigger channel ist not set to "automatic"!
                    {
                        foreach (string label in ViewModel.GetChannelLabels()) //in neuro mode the labels shouldd be intialized from the data "possible mea channel labels" ("L1" etc.)
                            comboBoxTriggerChannel.Items.Add(label);
                    }
                    break;
                case AverageMinMaxAlgorithmSettings.enTriggerSource.Stimulator:
                    break;
                case AverageMinMaxAlgorithmSettings.enTriggerSource.DigitalIn:
                    // DigitalIn offers the fixed channel numbers 0 to 15 as text.
                    for (int i = 0; i < 16; i++)
                        comboBoxTriggerChannel.Items.Add(i.ToString());
                    break;
                default:
                    // Any trigger source beyond these three is rejected here rather than shown
                    // with an empty list.
                    throw new ArgumentOutOfRangeException();
            }

            // When the stored label is not in the list, the first entry is selected; an empty list
            // leaves the selection untouched.
            if (comboBoxTriggerChannel.Items.Count > 0)
            {
                int outIndex = comboBoxTriggerChannel.FindStringExact(ViewModel.GetTriggerSourceChannelLabel());
                comboBoxTriggerChannel.SelectedIndex = outIndex >= 0 ? outIndex : 0; //if we dont find our value, use -> 0
            }

            comboBoxTriggerChannel.EndUpdate();
        }

        //since we have updowns with unit-conversion, we have to handle some keystrokes manually:
        private void OnNumericUpDownValueChanged(object sender, EventArgs e)
        {
            ProcessNumericUpDownResult(sender); //MCSNEURO-146 we should also process the value changes right away...
        }

        private void OnNumericUpDownKeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter and Tab commit the typed value at once; any other key only marks this box as
            // holding unprocessed input.
            if (e.KeyChar == '\r' || e.KeyChar == '\t')
            {
                ProcessNumericUpDownResult(sender);
                return;
            }

            var cntrl = sender as NumericUpDown;
            if (cntrl != null)
                nudWithUnprocessedKeyPresses = cntrl;
        }
        //---

        private void ProcessNumericUpDownResult(object sender) //tab and -1 values should update triggerintervals!!
        {
            // Clearing the pending marker first keeps ProcessPendingNumericUpDownChanges from
            // handling the same input a second time.
            if (sender == nudWithUnprocessedKeyPresses)
                nudWithUnprocessedKeyPresses = null;

            var cntrl = sender as NumericUpDown;
            if (cntrl != null)
            {
                // Forces the control to commit typed text into its value before it is read, so
                // input typed but not yet confirmed is included.
                cntrl.InitializeState(); // update value, if key is pressed before
                if (cntrl == nudPreTrigger)
                {

                    // ReadValue returns null when the box holds no value; the view model is then
                    // told null and no range check runs.
                    long? pre = nudPreTrigger.ReadValue("ms", -12); //ms -> us, change pre-trigger to positive values on ui
                    if (pre == null)
                    {
                        ViewModel.ProcessPreTriggerResult(null);
                        return; //no value!
                    }

                    // ms->us: correct for the inversion of the value; adjustment for the negative values (sign)
                    if (ViewModel.IsValidPreTriggerInterval(-pre.Value) != false)
                        ViewModel.ProcessPreTriggerResult(-pre.Value); // correct for the displayed value (positive
                    else
                    {
                        MessageBox.Show("Error setting Average Pre: The value has to be smaller than the Average Post value.", "Error Setting Value", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        // On a rejected value the box is rewritten from the view model, using the
                        // same sign flip as Populate, so the display never keeps a value the view
                        // model refused.
                        nudPreTrigger.WriteUnitValue(-ViewModel.GetPreTriggerInterval(), "ms", -12); // write the old value back
                    }
                }
                else if (cntrl == nudPostTrigger)
                {
                    long? post = nudPostTrigger.ReadValue("ms", -12); //ms -> us
                    if (post == null)
                    {
                        ViewModel.ProcessPostTriggerResult(null);
                        return; //no value!
                    }

                    if (ViewModel.IsValidPostTriggerInterval(post.Value) != false)
                        ViewModel.ProcessPostTriggerResult(post.Value);
                    else
                    {
                        MessageBox.Show("Error setting Average Post: The value has to be greater than the Average Pre value.", "Error Setting Value", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        // Rewrites the last accepted post value so the box matches the view model
                        // after a rejection.
                        nudPostTrigger.WriteUnitValue(ViewModel.GetPostTriggerInterval(), "ms", -12); // write the value back
                    }
                }
            }
        }

        //check box change
        private void OnCheckBoxEnabledCheckedChanged(object sender, EventArgs e)
        {
            // The controls are updated before the view model so the UI reflects the check even if
            // processing the result raises.
            EnableControlsForEnableState(checkBoxEnabled.Checked);
            ViewModel.ProcessEnabledResult(checkBoxEnabled.Checked);
        }

        //enable/disable controls
        private void EnableControlsForEnableState(bool? enable)
        {
            // Controls stay disabled while the whole panel is disabled or the enabled state is
            // unknown (null).
            bool controlsEnabled = Enabled && enable != null && enable.Value;
            groupBoxInterval.Enabled = controlsEnabled;
            groupBoxRawDataSource.Enabled = controlsEnabled;
            groupBoxTriggerSource.Enabled = controlsEnabled;
        }

        //combbox changes
        private void OnComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            var cntrl = sender as ComboBox;
            if (cntrl == comboBoxRawDataChannelLabel)
                ViewModel.ProcessRawDataChannelLabelResult(comboBoxRawDataChannelLabel.Text);
            else if (cntrl == comboBoxTriggerChannel)
                ViewModel.ProcessTriggerChannelResult(comboBoxTriggerChannel.Text);
            else if (cntrl == comboBoxTriggerType)
            {
                // chain 2 calls/processing here:
                var triggerType = ViewModel.GetTriggerTypeFromLabel(comboBoxTriggerType.Text);
                var triggerTypeAuto = ViewModel.GetTriggerAutoFromLabel(comboBoxTriggerType.Text);

                ViewModel.ProcessTriggerTypeResult(triggerType, triggerTypeAuto);
                // Changing the trigger type changes which channels apply, so visibility and the
                // channel list are rebuilt after the view model has the new type.
                UpdateTriggerChannelVisibility(); //also needs to call, because of chain! (also updates the visibility of the entries...)
                PopulateTriggerChannel();  //also needs to call, because of chain!
            }
        }

        /// <summary>
        /// Transfers the results of pending NumericUpDown input to the view model.
        /// This method can be called to synchronize the controls with the view model
        /// before settings are saved.
        /// </summary>
        public void ProcessPendingNumericUpDownChanges()
        {
            // Call before saving so a value typed without Enter or Tab still reaches the view
            // model.
            if (nudWithUnprocessedKeyPresses != null)
            {
                ProcessNumericUpDownResult(nudWithUnprocessedKeyPresses);
            }
        }


    }
}
