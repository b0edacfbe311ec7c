/*
 * Binds the cardio channel-selection settings between WinForms controls and a view model created
 * in the constructor. When the view model raises its populate event for the channel selector,
 * Populate copies its values into the controls. Edits flow back one at a time: each checkbox and
 * the dose combo box forward a change to the matching Process...Result method, and the numeric
 * up-downs forward theirs on value change or on Enter or Tab. Any other keystroke only records
 * that up-down as pending, so the host calls ProcessPendingNumericUpDownChanges to push a typed
 * edit that has not been committed yet.
 */
using System;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class CardioChannelSelectionSettingsDlg : UserControl, IRunnerSettingsDlg
    {
        public Control Control
        {
            get { return this; }
        }

        public CardioChannelSelectionSettingsViewModel ViewModel { get; }

        public CardioChannelSelectionSettingsDlg()
        {
            InitializeComponent();
            ViewModel = new CardioChannelSelectionSettingsViewModel();
            // Until the view model raises EvtPopulate, the controls keep the defaults set in
            // InitializeComponent.
            ViewModel.EvtPopulate += OnPopulate;
        }

        private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            // Populate requests for any other instrument are ignored.
            if (e.Instrument == enAnalysisInstrument.ChannelSelector)
            {
                Populate();
            }
        }

        private void Populate()
        {
            // Each up-down is written with the same unit text and exponent that
            // ProcessNumericUpDownResult later reads it with: amplitude uses µV and the view
            // model's SignalExponent, and the two counts use no unit and UnitExponent.One.
            nudMinActiveChannels.WriteUnitValue(ViewModel.GetMinActiveChannelsPerWell(), string.Empty, UnitExponent.One);
            nudMinAmplitude.WriteUnitValue(ViewModel.GetMinNaPeakAmplitude(), "µV", ViewModel.SignalExponent);
            nudMinBeatsPerMinute.WriteUnitValue(ViewModel.GetMinBeatsPerMinute(), string.Empty, UnitExponent.One);

            nudMinActiveChannels.Maximum = ViewModel.MaxActiveChannels;

            cbMinAmplitude.SetChecked(ViewModel.GetUseMinNaPeakAmplitude());
            cbMinBeatsPerMinute.SetChecked(ViewModel.GetUseMinBeatsPerMinute());
            cbHasTDetection.SetChecked(ViewModel.GetUseHasTDetection());
            cbIncludingPreviousDoses.SetChecked(ViewModel.GetIncludePreviousDoses());
            cbOnlyActiveWells.SetChecked(ViewModel.GetOnlyActiveWells());
            cbAutoUpdateSelection.SetChecked(ViewModel.GetAutoUpdateSelection());

            // A null check state counts as unchecked, matching the checkbox handlers, where only
            // true enables the paired controls.
            nudMinBeatsPerMinute.Enabled    = cbMinBeatsPerMinute.GetChecked() ?? false;
            nudMinAmplitude.Enabled         = cbMinAmplitude.GetChecked() ?? false;
            labelMinAmplitudeUnit.Enabled   = cbMinAmplitude.GetChecked() ?? false;

            // The list is cleared and refilled on every populate, so its entries follow the
            // current Series labels in the same order.
            comboBoxDoseSelection.Items.Clear();

            foreach (var info in ViewModel.Series)
            {
                comboBoxDoseSelection.Items.Add(info.Label);
            }
            comboBoxDoseSelection.SetSelection(ViewModel.GetSelectionForDose());
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the control's own Enabled property.
        /// </summary>
        bool IRunnerSettingsDlg.Enabled
        {
            get { return Enabled; }
            set { Enabled = value; }
        }

        private void OnNumericUpDownKeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter or Tab commits the typed value immediately; for example, typing 25 into the
            // amplitude box and pressing Tab sends it at once, while typing 25 alone only marks
            // that box as pending.
            if ((e.KeyChar == '\r') || (e.KeyChar == '\t'))
            {
                ProcessNumericUpDownResult(sender);
            }
            else
            {
                var nudControl = sender as NumericUpDown;

                if (nudControl != null)
                {
                    nudWithUnprocessedKeyPresses = nudControl;
                }
            }
        }

        private void OnNumericUpDownValueChanged(object sender, System.EventArgs e)
        {
            ProcessNumericUpDownResult(sender);
        }

        private void ProcessNumericUpDownResult(object sender)
        {
            // The pending marker is cleared only when it belongs to this sender, so an uncommitted
            // edit in a different up-down stays pending.
            if (sender == nudWithUnprocessedKeyPresses)
            {
                nudWithUnprocessedKeyPresses = null;
            }

            var nudControl = sender as NumericUpDown;

            if (nudControl != null)
            {
                nudControl.InitializeState();

                // Routes by control identity; the two count values are cast to int? before being
                // handed to the view model.
                if (nudControl == nudMinActiveChannels)
                {
                    ViewModel.ProcessMinActiveChannelsResult((int?) nudMinActiveChannels.ReadValue(string.Empty, UnitExponent.One));
                }
                else if (nudControl == nudMinAmplitude)
                {
                    ViewModel.ProcessMinAmplitudeResult(nudMinAmplitude.ReadValue("µV", ViewModel.SignalExponent));
                }
                else if (nudControl == nudMinBeatsPerMinute)
                {
                    ViewModel.ProcessMinBeatsPerMinuteResult((int?) nudMinBeatsPerMinute.ReadValue(string.Empty, UnitExponent.One));
                }
            }
        }

        private void OnCbMinBeatsPerMinuteCheckedChanged(object sender, System.EventArgs e)
        {
            var result = cbMinBeatsPerMinute.GetChecked();

            // result is a nullable bool, so both false and null disable the up-down.
            if (result == true)
            {
                nudMinBeatsPerMinute.Enabled = true;
            }
            else
            {
                nudMinBeatsPerMinute.Enabled = false;
            }

            ViewModel.ProcessUseMinBeatsPerMinuteResult(result);
        }

        private void OnCbMinAmplitudeCheckedChanged(object sender, System.EventArgs e)
        {
            var result = cbMinAmplitude.GetChecked();

            // The unit label is toggled together with the amplitude box so that both appear
            // enabled or disabled as one.
            if (result == true)
            {
                labelMinAmplitudeUnit.Enabled = true;
                nudMinAmplitude.Enabled = true;
            }
            else
            {
                labelMinAmplitudeUnit.Enabled = false;
                nudMinAmplitude.Enabled = false;
            }

            ViewModel.ProcessUseMinAmplitudeResult(result);
        }

        private void OnCbHasTDetectionCheckedChanged(object sender, System.EventArgs e)
        {
            ViewModel.ProcessUseHasTDetectionResult(cbHasTDetection.GetChecked());
        }

        private void OnCbIncludingPreviousDosesCheckedChanged(object sender, EventArgs e)
        {
            ViewModel.ProcessIncludePreviousDosesResult(cbIncludingPreviousDoses.GetChecked());
        }

        private void OnCbOnlyActiveWellsCheckedChanged(object sender, System.EventArgs e)
        {
            ViewModel.ProcessOnlyActiveWellsResult(cbOnlyActiveWells.GetChecked());
        }

        private void OnCbAutoUpdateSelectionCheckedChanged(object sender, EventArgs e)
        {
            ViewModel.ProcessAutoUpdateSelectionResult(cbAutoUpdateSelection.GetChecked());
        }

        private void OnComboBoxDoseSelectionSelectedIndexChanged(object sender, EventArgs e)
        {
            ViewModel.ProcessDoseSelectionResult(comboBoxDoseSelection.GetSelection());
        }

        public void ProcessPendingNumericUpDownChanges()
        {
            // Does nothing when no keystroke is pending; otherwise it commits that up-down as if
            // Enter had been pressed.
            if (nudWithUnprocessedKeyPresses != null)
            {
                ProcessNumericUpDownResult(nudWithUnprocessedKeyPresses);
            }
        }
    }
}
