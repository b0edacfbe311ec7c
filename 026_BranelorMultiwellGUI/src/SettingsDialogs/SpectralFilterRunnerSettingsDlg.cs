/*
 * Links a WinForms panel of high-pass, low-pass and notch filter controls to a
 * SpectralFilterRunnerSettingsViewModel in both directions. The constructor fills every combo box
 * with the fixed choice lists, then waits for the view model's populate event; when that event
 * names the spectral filter instrument, the Populate methods copy the view model's current values
 * into the controls. User edits go the other way: the CheckedChanged handlers and a single shared
 * SelectedIndexChanged handler turn control state into typed values and pass them to the view
 * model's Process methods. A recording box above shows read-only sampling-rate and hardware filter
 * text, filled only when the view model has entities.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using static Branelor.Multiwell.GUI.ViewModels.SpectralFilterRunnerSettingsViewModel;
using static Branelor.Multiwell.Settings.RawData.SpectralFilterAlgorithmSettings;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.GUI.ViewModels;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class SpectralFilterRunnerSettingsDlg : UserControl,IRunnerSettingsDlg
    {
        /// <summary>
        /// Created once in the constructor and read-only, so this control and its view model stay
        /// paired for the control's lifetime.
        /// </summary>
        public SpectralFilterRunnerSettingsViewModel ViewModel { get; }

        /// <summary>
        /// Lets a host place the dialog in its layout through the interface without knowing the
        /// concrete UserControl type.
        /// </summary>
        public Control Control => this;

        /// <summary>
        /// Explicit interface member that forwards to UserControl.Enabled, so disabling through the
        /// interface greys out every child control.
        /// </summary>
        bool IRunnerSettingsDlg.Enabled { get => this.Enabled; set => this.Enabled = value; }

        public SpectralFilterRunnerSettingsDlg()
        {
            InitializeComponent();
            // The view model must exist before the combo boxes are filled, because the family
            // lists get their display text from ViewModel.GetFilterFamilyString.
            ViewModel = new SpectralFilterRunnerSettingsViewModel();
            ViewModel.EvtPopulate += OnPopulate;
            InitializeHighPassComboBoxes();
            InitializeLowPassComboBoxes();
            InitializeNotchComboBox();
        }

        /// <summary>
        /// The populate event can name other instruments, so this dialog reloads its controls only
        /// when the event is for SpectralFilter.
        /// </summary>
        private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            if (e.Instrument == enAnalysisInstrument.SpectralFilter)
            {
                Populate();
            }
        }

        /// <summary>
        /// Frequencies are stored as invariant-culture strings, so they match the strings later
        /// passed to SetSelection. Order and ripple are stored as boxed int and decimal, so the
        /// casts in OnComboBoxSelectedIndexChanged and the SelectedItem assignments in
        /// PopulateHighPass work on the same types.
        /// </summary>
        private void InitializeHighPassComboBoxes()
        {
            cbHighPassFamily.Items.Clear();
            foreach (enFamilyType family in FilterFamilies)
            {
                cbHighPassFamily.Items.Add(ViewModel.GetFilterFamilyString(family));
            }
            cbHighPassFrequency.Items.Clear();
            foreach (decimal freq in HighPassFrequencySelection)
            {
                cbHighPassFrequency.Items.Add(freq.ToString(CultureInfo.InvariantCulture));
            }
            cbHighPassOrder.Items.Clear();
            foreach (int order in HighPassOrderSelection)
            {
                cbHighPassOrder.Items.Add(order);
            }
            cbHighPassRipple.Items.Clear();
            foreach (decimal ripple in RippleDbSelection)
            {
                cbHighPassRipple.Items.Add(ripple);
            }
        }

        /// <summary>
        /// Builds the low-pass lists in the same way as the high-pass ones, with its own frequency
        /// and order lists but the same family and ripple lists.
        /// </summary>
        private void InitializeLowPassComboBoxes()
        {
            cbLowPassFamily.Items.Clear();
            foreach (enFamilyType family in FilterFamilies)
            {
                cbLowPassFamily.Items.Add(ViewModel.GetFilterFamilyString(family));
            }
            cbLowPassFrequency.Items.Clear();
            foreach (decimal freq in LowPassFrequencySelection)
            {
                cbLowPassFrequency.Items.Add(freq.ToString(CultureInfo.InvariantCulture));
            }
            cbLowPassOrder.Items.Clear();
            foreach (int order in LowPassOrderSelection)
            {
                cbLowPassOrder.Items.Add(order);
            }
            cbLowPassRipple.Items.Clear();
            foreach (decimal ripple in RippleDbSelection)
            {
                cbLowPassRipple.Items.Add(ripple);
            }
        }

        /// <summary>
        /// Notch items are added as raw decimals, with no string formatting, which is why the
        /// handler casts SelectedItem straight to decimal.
        /// </summary>
        private void InitializeNotchComboBox()
        {
            cbNotchFrequency.Items.Clear();
            foreach (decimal freq in ResonatorFrequencySelection)
            {
                cbNotchFrequency.Items.Add(freq);
            }
        }

        /// <summary>
        /// Recording info is refreshed first, then each filter section independently; each section
        /// sets its values before working out which controls are enabled.
        /// </summary>
        private void Populate()
        {
            PopulateRecording();
            PopulateHighPass();
            PopulateLowPass();
            PopulateNotch();
        }

        private void PopulateRecording()
        {
            // With no entities the recording labels keep their earlier text, which at first is the
            // designer placeholder.
            if (ViewModel.HasEntities())
            {
                labelSamplingRateValue.Text = ViewModel.GetSamplingRateString();
                labelHPRecordingString.Text = ViewModel.GetHighPassString();
                labelLPRecordingString.Text = ViewModel.GetLowPassString();
            }
        }

        private void PopulateHighPass()
        {
            checkBoxHighPassActive.SetChecked(ViewModel.GetHighPassActive());
            cbHighPassFamily.SetSelection(ViewModel.GetHighPassFamilyString());
            cbHighPassFrequency.SetSelection(ViewModel.GetHighPassFrequencyString());
            // Assigning SelectedItem looks up an equal item in the list, so the boxed int returned
            // by the view model must match one of the HighPassOrderSelection values.
            cbHighPassOrder.SelectedItem = ViewModel.GetHighPassOrder();
            cbHighPassRipple.SelectedItem = ViewModel.GetHighPassRippleDb();
            // Visibility comes from the stored family type, not from the combo text, so it is
            // correct even before any selection event fires.
            SetHighPassRippleVisible(ViewModel.IsRippleVisible(ViewModel.GetHighPassFamilyType()));
            // GetValueOrDefault maps a null (indeterminate) check state to false, so every
            // high-pass combo box is disabled unless the box is clearly checked.
            bool? enabled = checkBoxHighPassActive.GetChecked();
            cbHighPassFamily.Enabled = enabled.GetValueOrDefault();
            cbHighPassFrequency.Enabled = enabled.GetValueOrDefault();
            cbHighPassOrder.Enabled = enabled.GetValueOrDefault();
            cbHighPassRipple.Enabled = enabled.GetValueOrDefault();
        }

        /// <summary>
        /// Hides the ripple label together with its combo box so that no caption is left without a
        /// control.
        /// </summary>
        private void SetHighPassRippleVisible(bool visible)
        {
            cbHighPassRipple.Visible = visible;
            labelHPRipple.Visible = visible;
        }

        /// <summary>
        /// Mirrors PopulateHighPass for the low-pass group, using the low-pass getters and the
        /// low-pass ripple visibility.
        /// </summary>
        private void PopulateLowPass()
        {
            checkBoxLowPassActive.SetChecked(ViewModel.GetLowPassActive());
            cbLowPassFamily.SetSelection(ViewModel.GetLowPassFamilyString());
            cbLowPassFrequency.SetSelection(ViewModel.GetLowPassFrequencyString());
            cbLowPassOrder.SelectedItem = ViewModel.GetLowPassOrder();
            cbLowPassRipple.SelectedItem = ViewModel.GetLowPassRippleDb();
            SetLowPassRippleVisible(ViewModel.IsRippleVisible(ViewModel.GetLowPassFamilyType()));
            bool? enabled = checkBoxLowPassActive.GetChecked();
            cbLowPassFamily.Enabled = enabled.GetValueOrDefault();
            cbLowPassFrequency.Enabled = enabled.GetValueOrDefault();
            cbLowPassOrder.Enabled = enabled.GetValueOrDefault();
            cbLowPassRipple.Enabled = enabled.GetValueOrDefault();
        }

        private void SetLowPassRippleVisible(bool visible)
        {
            cbLowPassRipple.Visible = visible;
            labelLPRipple.Visible = visible;
        }

        private void PopulateNotch()
        {
            checkBoxNotchActive.SetChecked(ViewModel.GetNotchActive());
            cbNotchFrequency.SetSelection(ViewModel.GetNotchFrequencyString());
            bool? enabled = checkBoxNotchActive.GetChecked();
            cbNotchFrequency.Enabled = enabled.GetValueOrDefault();
        }

        /// <summary>
        /// Disables the controls before telling the view model, passing it the raw nullable state
        /// so that it decides how to treat an indeterminate box.
        /// </summary>
        private void OnCheckBoxHighPassActiveCheckedChanged(object sender, EventArgs e)
        {
            bool? enabled = checkBoxHighPassActive.GetChecked();
            cbHighPassFamily.Enabled = enabled.GetValueOrDefault();
            cbHighPassFrequency.Enabled = enabled.GetValueOrDefault();
            cbHighPassOrder.Enabled = enabled.GetValueOrDefault();
            cbHighPassRipple.Enabled = enabled.GetValueOrDefault();
            ViewModel.ProcessHighPassActiveResult(enabled);
        }

        private void OnCheckBoxLowPassActiveCheckedChanged(object sender, EventArgs e)
        {
            bool? enabled = checkBoxLowPassActive.GetChecked();
            cbLowPassFamily.Enabled = enabled.GetValueOrDefault();
            cbLowPassFrequency.Enabled = enabled.GetValueOrDefault();
            cbLowPassOrder.Enabled = enabled.GetValueOrDefault();
            cbLowPassRipple.Enabled = enabled.GetValueOrDefault();
            ViewModel.ProcessLowPassActiveResult(enabled);
        }

        private void OnCheckBoxNotchActiveCheckedChanged(object sender, EventArgs e)
        {
            bool? enabled = checkBoxNotchActive.GetChecked();
            cbNotchFrequency.Enabled = enabled.GetValueOrDefault();
            ViewModel.ProcessNotchActiveResult(enabled);
        }

        /// <summary>
        /// One handler serves all nine combo boxes. It tells them apart by comparing the sender's
        /// reference, so a new combo box wired to this handler needs its own branch or its changes
        /// are ignored.
        /// </summary>
        private void OnComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cbox = (ComboBox)sender;
            if (cbox == cbHighPassFamily)
            {
                enFamilyType? family = ViewModel.ParseFilterFamily(cbHighPassFamily.GetSelection());
                ViewModel.ProcessHighPassFamilyResult(family);
                // Ripple visibility follows the family just picked; ParseFilterFamily may return
                // null, and that null is passed on to IsRippleVisible as it is.
                SetHighPassRippleVisible(ViewModel.IsRippleVisible(family));
            }
            else if (cbox == cbHighPassFrequency)
            {
                // When the selection is cleared, the high-pass frequency is sent as 0 (default
                // decimal) instead of being skipped.
                if (cbHighPassFrequency.SelectedItem == null)
                {
                    ViewModel.ProcessHighPassFrequencyResult(default(decimal));
                }
                else
                {
                    string frequency = cbHighPassFrequency.GetSelection();
                    if (!string.IsNullOrEmpty(frequency))
                    {
                        // Parsing with the invariant culture reverses the invariant formatting
                        // used when the list was filled, so an item such as "0.5" gives 0.5m even
                        // where the local decimal separator is a comma.
                        ViewModel.ProcessHighPassFrequencyResult(decimal.Parse(frequency, CultureInfo.InvariantCulture));
                    }
                }
            }
            else if (cbox == cbHighPassOrder)
            {
                if (cbHighPassOrder.SelectedItem != null)
                {
                    ViewModel.ProcessHighPassOrderResult((int)cbHighPassOrder.SelectedItem);
                }
            }
            else if (cbox == cbHighPassRipple)
            {
                if (cbHighPassRipple.SelectedItem != null)
                {
                    ViewModel.ProcessHighPassRippleResult((decimal)cbHighPassRipple.SelectedItem);
                }
            }
            else if (cbox == cbLowPassFamily)
            {
                enFamilyType? family = ViewModel.ParseFilterFamily(cbLowPassFamily.GetSelection());
                ViewModel.ProcessLowPassFamilyResult(family);
                SetLowPassRippleVisible(ViewModel.IsRippleVisible(family));
            }
            else if (cbox == cbLowPassFrequency)
            {
                // Unlike the high-pass branch, an empty or cleared low-pass selection sends
                // nothing to the view model.
                string frequency = cbLowPassFrequency.GetSelection();
                if (!string.IsNullOrEmpty(frequency))
                {
                    ViewModel.ProcessLowPassFrequencyResult(decimal.Parse(frequency, CultureInfo.InvariantCulture));
                }
            }
            else if (cbox == cbLowPassOrder)
            {
                if (cbLowPassOrder.SelectedItem != null)
                {
                    ViewModel.ProcessLowPassOrderResult((int)cbLowPassOrder.SelectedItem);
                }
            }
            else if (cbox == cbLowPassRipple)
            {
                if (cbLowPassRipple.SelectedItem != null)
                {
                    ViewModel.ProcessLowPassRippleResult((decimal)cbLowPassRipple.SelectedItem);
                }
            }
            else if (cbox == cbNotchFrequency)
            {
                if (cbNotchFrequency.SelectedItem != null)
                {
                    ViewModel.ProcessNotchFrequencyResult((decimal)cbNotchFrequency.SelectedItem);
                }                
            }
        }

        /// <summary>
        /// Required by IRunnerSettingsDlg; this panel has only combo boxes and check boxes, and
        /// each change is sent to the view model as it happens, so there is nothing left to flush.
        /// </summary>
        public void ProcessPendingNumericUpDownChanges()
        {
         // nothing to do here   
        }
    }
}
