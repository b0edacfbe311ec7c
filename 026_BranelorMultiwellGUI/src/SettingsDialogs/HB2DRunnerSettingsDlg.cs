/*
 * Shows the heartbeat 2D runner settings as two numeric fields and passes edits to a view model.
 * The constructor creates that view model and subscribes to its populate event, which refills the
 * fields only for the HB2D instrument. A value change, Enter or Tab sends that field's value to
 * the view model. Other keys only mark the field as pending, and
 * ProcessPendingNumericUpDownChanges later commits it when called.
 */
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using System;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class HB2DRunnerSettingsDlg : UserControl, IRunnerSettingsDlg
    {
        public HB2DRunnerSettingsViewModel ViewModel { get; }
        public Control Control { get => this; }

        /// <summary>
        /// Holds the last field typed into without a commit, so at most one pending field is
        /// tracked; null when nothing is pending.
        /// </summary>
        private NumericUpDown nudWithUnprocessedKeyPresses;

        public HB2DRunnerSettingsDlg()
        {
            InitializeComponent();
            this.ViewModel = new HB2DRunnerSettingsViewModel();
            this.ViewModel.EvtPopulate += OnPopulate;
        }

        private void OnPopulate(object sender,
                                BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            // Populate events for other instruments leave the fields untouched.
            if (e.Instrument == enAnalysisInstrument.HB2D)
            {
                this.Populate();
            }
        }

        private void Populate()
        {
            this.nud2DPropagationTime.WriteUnitValue(this.ViewModel.GetPropagationTime(), "ms");
            this.nud2DMinClusterChannels.WriteUnitValue(this.ViewModel.GetMinimumClusterChannels(), string.Empty);
        }

        private void OnNumericUpDownValueChanged(object sender,
                                                 EventArgs e)
        {
            this.ProcessNumericUpDownResult(sender);
        }

        private void OnNumericUpDownKeyPress(object sender,
                                              KeyPressEventArgs e)
        {
            // Enter and Tab commit the typed value at once; any other key only records the field
            // as pending.
            if ((e.KeyChar == '\r') || (e.KeyChar == '\t'))
            {
                this.ProcessNumericUpDownResult(sender);
            }
            else
            {
                if (sender is NumericUpDown nud)
                {
                    this.nudWithUnprocessedKeyPresses = nud;
                }
            }
        }

        private void ProcessNumericUpDownResult(object sender)
        {
            // Clearing this first means a later ProcessPendingNumericUpDownChanges call won't
            // process the same field twice.
            if (sender == this.nudWithUnprocessedKeyPresses)
            {
                this.nudWithUnprocessedKeyPresses = null;
            }

            if (sender is NumericUpDown nud)
            {
                nud.InitializeState();

                if (nud == this.nud2DPropagationTime)
                {
                    this.ViewModel.Process2DPropagationTime(this.nud2DPropagationTime.ReadValue("ms"));
                }
                else if (nud == this.nud2DMinClusterChannels)
                {
                    // Only the channel count is cast to a nullable integer; the propagation time
                    // is passed on as read.
                    this.ViewModel.Process2DMinClusterChannels((int?)this.nud2DMinClusterChannels.ReadValue(string.Empty));
                }
            }
        }

        /// <summary>
        /// Does nothing when no field is pending.
        /// </summary>
        public void ProcessPendingNumericUpDownChanges()
        {
            if (this.nudWithUnprocessedKeyPresses != null)
            {
                this.ProcessNumericUpDownResult(this.nudWithUnprocessedKeyPresses);
            }
        }

        bool IRunnerSettingsDlg.Enabled { get => this.Enabled; set => this.Enabled = value; }
    }
}
