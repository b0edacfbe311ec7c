/*
 * Binds the heartbeat-detector settings controls to an HBRunnerSettingsViewModel that this control
 * creates and owns. When the view model raises EvtPopulate for the HBDetector instrument, Populate
 * copies its values into the controls, and the isPopulating flag keeps the radio-button handlers
 * from sending those values back. User edits flow the other way: radio changes, the combo
 * selection, and numeric changes or Enter/Tab key presses each reach a matching ViewModel.Process*
 * method. A value typed but not yet committed is remembered, so the owner can flush it through
 * ProcessPendingNumericUpDownChanges.
 */
using System;
using System.Windows.Forms;
using Branelor.CardioTools;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class HBDetectorSettingsDlg : UserControl, IRunnerSettingsDlg
    {
        /// <summary>
        /// True only while Populate runs; checked by the two radio-button handlers, which return
        /// early so programmatic Checked changes are not reported to the view model.
        /// </summary>
        bool isPopulating;
        /// <summary>
        /// The one numeric control typed into since its value was last processed, or null; typing
        /// into a second control replaces the first.
        /// </summary>
        NumericUpDown? nudWithUnprocessedKeyPresses;

        public HBDetectorSettingsDlg()
        {
            // Controls are built before the view model is subscribed, so a populate request always
            // finds them in place.
            InitializeComponent();

            ViewModel = new HBRunnerSettingsViewModel();
            // This subscription is the only path into Populate.
            ViewModel.EvtPopulate += OnPopulate;
        }

        public HBRunnerSettingsViewModel ViewModel { get; }

        public Control Control => this;

        /// <summary>
        /// Populate requests for any instrument other than HBDetector are ignored.
        /// </summary>
        void OnPopulate(object? sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            if (e.Instrument is enAnalysisInstrument.HBDetector) {
                Populate();
            }
        }

        /// <summary>
        /// Radio buttons and the combo box are switched with Enabled, while the numeric controls go
        /// through SetReadOnly instead.
        /// </summary>
        public void EnableControls(bool enable)
        {
            // radiobuttons
            radioButtonUserDefinedThreshold.Enabled = enable;
            radioButtonSignalDefinedThreshold.Enabled = enable;
            radioButtonLocalMinMax.Enabled = enable;
            radioButtonGlobalMinMax.Enabled = enable;

            // numeric textboxes
            nudDeadTime.SetReadOnly(!enable);
            nudDuration.SetReadOnly(!enable);
            nudMaxRiseTime.SetReadOnly(!enable);
            nudMinRiseTime.SetReadOnly(!enable);
            nudSearchInterval.SetReadOnly(!enable);
            nudThreshold.SetReadOnly(!enable);

            // combobox
            comboBoxTimeStampType.Enabled = enable;
        }

        void Populate()
        {
            // Set for the whole method and cleared only at its end.
            isPopulating = true;

            // Each rise-time control's Value and Increment are aligned with the view model before
            // any rise time is written into it.
            CheckRiseTimeNudAndTick(nudMinRiseTime);
            CheckRiseTimeNudAndTick(nudMaxRiseTime);

            var hbThresholdMode = ViewModel.GetHBDetectMode();

            // undefined threshold mode
            if (hbThresholdMode == null) {
                radioButtonUserDefinedThreshold.Checked = false;
                radioButtonSignalDefinedThreshold.Checked = false;
                nudThreshold.Visible = false;
                labelThreshold.Visible = false;
                labelThresholdUnit.Visible = false;
            }
            // user-defined threshold mode
            else if (hbThresholdMode == enHBDetectMode.UserDefinedThreshold) {
                // Setting Checked here may raise CheckedChanged, which returns while isPopulating
                // is set, so the mode helper is called directly.
                radioButtonUserDefinedThreshold.Checked = true;
                SetUserDefinedThresholdMode();
                nudThreshold.WriteUnitValue(ViewModel.GetUserDefinedThreshold(), "µV", ViewModel.SignalExponent);
                nudThreshold.Visible = true;
                labelThreshold.Visible = true;
                labelThresholdUnit.Visible = true;
            }
            // signal-defined threshold mode
            else {
                radioButtonSignalDefinedThreshold.Checked = true;
                SetSignalDefinedThresholdMode();
                // In signal-defined mode the threshold is written with an empty unit and no
                // SignalExponent, unlike the µV path above.
                nudThreshold.WriteUnitValue(ViewModel.GetSignalDefinedThreshold(), string.Empty);
                nudDuration.WriteUnitValue(ViewModel.GetSignalDefinedThresholdDuration(), "ms");
                nudThreshold.Visible = true;
                labelThreshold.Visible = true;
                labelThresholdUnit.Visible = true;
            }

            // Min rise time
            nudMinRiseTime.WriteUnitValue(ViewModel.GetMinRiseTime(), "µs");

            // Max rise time
            nudMaxRiseTime.WriteUnitValue(ViewModel.GetMaxRiseTime(), "µs");

            var hbMinMaxMode = ViewModel.GetHBMinMaxMode();

            // undefined min max mode
            if (hbMinMaxMode == null) {
                // An undefined min/max mode just clears both radios; unlike the threshold block,
                // no controls are hidden.
                radioButtonLocalMinMax.Checked = false;
                radioButtonGlobalMinMax.Checked = false;
            }
            // local min max mode
            else if (hbMinMaxMode == enHBMinMaxMode.Local) {
                radioButtonLocalMinMax.Checked = true;
            }
            // global min max mode
            else {
                radioButtonGlobalMinMax.Checked = true;
            }

            nudSearchInterval.WriteUnitValue(ViewModel.GetDetectSearchInterval(), "ms");
            nudDeadTime.WriteUnitValue(ViewModel.GetDeadTime(), "ms");

            // Selection is made by text, which must match one of the combo items: Minimum, Maximum
            // or Maximum Slope.
            comboBoxTimeStampType.SetSelection(ViewModel.GetTimeStampTypeText());

            isPopulating = false;
        }

        void CheckRiseTimeNudAndTick(NumericUpDown nud)
        {
            // The view model returns the corrected value together with the increment to use for
            // this control.
            var (checkedValue, increment) = ViewModel.CorrectValueAndIncrementForTick(
                nud.Value, nud.Increment);

            // Increment is set before Value. Assigning a Value outside Minimum and Maximum (0 to
            // 10000 here) throws, and a changed Value raises ValueChanged, which reaches
            // ProcessNumericUpDownResult.
            nud.Increment = increment;
            nud.Value = checkedValue;
        }

        /// <summary>
        /// Both threshold radio buttons share this handler, so it reads both Checked states rather
        /// than relying on the sender.
        /// </summary>
        void OnRadioButtonUserDefinedThresholdCheckedChanged(object? sender, EventArgs e)
        {
            if (isPopulating) {
                return;
            }

            // undefined mode
            if (!radioButtonSignalDefinedThreshold.Checked && !radioButtonUserDefinedThreshold.Checked) {
                ViewModel.ProcessThresholdModeResult(null);
                SetUnDefinedThresholdMode();
            }
            else {
                // Signal-defined is chosen only when its radio is checked. The mode reaches the
                // view model before the helper runs, so the helper reads the threshold for the new
                // mode.
                var processOk = radioButtonSignalDefinedThreshold.Checked
                    ? enHBDetectMode.SignalDefinedThreshold
                    : enHBDetectMode.UserDefinedThreshold;
                ViewModel.ProcessThresholdModeResult(processOk);

                if (radioButtonUserDefinedThreshold.Checked) {
                    SetUserDefinedThresholdMode();
                }
                else {
                    SetSignalDefinedThresholdMode();
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the threshold handler, but no control visibility changes
        /// with this mode.
        /// </summary>
        void OnRadioButtonLocalMinMaxCheckedChanged(object? sender, EventArgs e)
        {
            if (isPopulating) {
                return;
            }

            // undefined min max mode
            if (!radioButtonGlobalMinMax.Checked && !radioButtonLocalMinMax.Checked) {
                ViewModel.ProcessMinMaxModeResult(null);
            }
            else {
                var minMaxMode = radioButtonGlobalMinMax.Checked ? enHBMinMaxMode.Global : enHBMinMaxMode.Local;
                ViewModel.ProcessMinMaxModeResult(minMaxMode);
            }
        }

        void OnComboBoxTimeStampTypeSelectedIndexChanged(object? sender, EventArgs e)
        {
            // The selected text is parsed back into a timestamp type by the view model; this
            // handler has no isPopulating check.
            ViewModel.ProcessTimeStampTypeResult(ViewModel.ParseTimeStampType(comboBoxTimeStampType.GetSelection()));
        }

        void OnNumericUpDownValueChanged(object? sender, EventArgs e)
        {
            // Spin clicks and programmatic Value assignments both arrive here.
            ProcessNumericUpDownResult(sender);
        }

        void OnNumericUpDownKeyPress(object? sender, KeyPressEventArgs e)
        {
            // process value immediately on tap of Enter or Tabulator
            if (e.KeyChar is '\r' or '\t') {
                ProcessNumericUpDownResult(sender);
            }
            // save sender with unprocessed key presses
            else if (sender is NumericUpDown nud) {
                nudWithUnprocessedKeyPresses = nud;
            }
        }

        /// <summary>
        /// Hides both the threshold and duration rows; the radio buttons stay visible.
        /// </summary>
        void SetUnDefinedThresholdMode()
        {
            labelDuration.Visible = false;
            nudDuration.Visible = false;
            nudThreshold.Visible = false;
            labelThreshold.Visible = false;
            labelThresholdUnit.Visible = false;
            labelDurationUnit.Visible = false;
        }

        void SetUserDefinedThresholdMode()
        {
            // duration not needed for user defined threshold mode
            labelDuration.Visible = false;
            nudDuration.Visible = false;
            labelDurationUnit.Visible = false;

            // threshold as a user defined value, e.g. 10 µV
            labelThreshold.Visible = true;
            labelThresholdUnit.Visible = true;
            nudThreshold.Visible = true;
            toolTip.SetToolTip(labelThreshold,
                "Specify the detection threshold in physical units, e.g. -50 µV.");
            toolTip.SetToolTip(nudThreshold, "Specify the detection threshold in physical units, e.g. -50 µV.");
            labelThresholdUnit.Text = "µV";
            // The value is written in µV and scaled by SignalExponent, the inverse of the read in
            // ProcessNumericUpDownResult.
            nudThreshold.WriteUnitValue(ViewModel.GetUserDefinedThreshold(), "µV", ViewModel.SignalExponent);
        }

        void SetSignalDefinedThresholdMode()
        {
            // SD duration is needed here
            labelDuration.Visible = true;
            nudDuration.Visible = true;
            labelDurationUnit.Visible = true;

            // threshold as a factor of the SD, e.g. 2x SD --> no unit needed here
            labelThreshold.Visible = true;
            labelThresholdUnit.Visible = true;
            nudThreshold.Visible = true;
            toolTip.SetToolTip(labelThreshold, "This value is multiplied with the standard deviation of\n" +
                                               " the signal to compute the detection threshold.");
            toolTip.SetToolTip(nudThreshold, "This value is multiplied with the standard deviation of\n" +
                                             " the signal to compute the detection threshold.");
            // The unit label is emptied but left visible, keeping the row layout.
            labelThresholdUnit.Text = "";
            nudThreshold.WriteUnitValue(ViewModel.GetSignalDefinedThreshold(), string.Empty);
        }

        /// <summary>
        /// Central dispatcher for all six numeric controls. It identifies the sender by reference,
        /// reads the value in that control's unit and hands it to the matching view-model method.
        /// </summary>
        void ProcessNumericUpDownResult(object? sender)
        {
            // reset sender with unprocessed key presses
            if (ReferenceEquals(sender, nudWithUnprocessedKeyPresses)) {
                nudWithUnprocessedKeyPresses = null;
            }

            // process numeric up down value
            if (sender is NumericUpDown nud) {
                nud.InitializeState();

                // Dead Time
                if (ReferenceEquals(nud, nudDeadTime)) {
                    ViewModel.ProcessDeadTimeResult(nudDeadTime.ReadValue("ms"));
                }
                // Duration
                else if (ReferenceEquals(nud, nudDuration)) {
                    ViewModel.ProcessDurationResult(nudDuration.ReadValue("ms"));
                }
                // Max rise time
                else if (ReferenceEquals(nud, nudMaxRiseTime)) {
                    // Only a value that CorrectRiseTime leaves unchanged is reported to the view
                    // model. A value it changes is written back to the control and is not reported
                    // in this call.
                    var processResult = nudMaxRiseTime.ReadValue("µs");
                    var checkedValue = ViewModel.CorrectRiseTime(processResult);
                    
                    if (checkedValue != processResult) {
                        nudMaxRiseTime.WriteUnitValue(checkedValue, "µs");
                    }
                    else {
                        ViewModel.ProcessMaxRiseTimeResult(processResult);
                    }
                }
                // Min rise time
                else if (ReferenceEquals(nud, nudMinRiseTime)) {
                    var processResult = nudMinRiseTime.ReadValue("µs");
                    var checkedValue = ViewModel.CorrectRiseTime(processResult);

                    if (checkedValue != processResult) {
                        nudMinRiseTime.WriteUnitValue(checkedValue, "µs");
                    }
                    else {
                        ViewModel.ProcessMinRiseTimeResult(processResult);
                    }
                }
                // Search interval
                else if (ReferenceEquals(nud, nudSearchInterval)) {
                    ViewModel.ProcessSearchIntervalResult(nudSearchInterval.ReadValue("ms"));
                }
                // Threshold
                else if (ReferenceEquals(nud, nudThreshold)) {
                    // The read depends on the view model's current mode, not on the radios:
                    // unitless for signal-defined, µV with SignalExponent for user-defined, and
                    // null when no mode is set.
                    var hbThresholdMode = ViewModel.GetHBDetectMode();
                    
                    if (hbThresholdMode != null) {
                        var processResult = hbThresholdMode == enHBDetectMode.SignalDefinedThreshold
                            ? nudThreshold.ReadValue(string.Empty)
                            : nudThreshold.ReadValue("µV", ViewModel.SignalExponent);
                        ViewModel.ProcessThresholdResult(processResult);
                    }
                    else {
                        ViewModel.ProcessThresholdResult(null);
                    }
                }
            }
        }

        /// <summary>
        /// Lets the owner commit a value that was typed but never processed by ValueChanged or
        /// Enter/Tab; does nothing when no control is pending.
        /// </summary>
        public void ProcessPendingNumericUpDownChanges()
        {
            if (nudWithUnprocessedKeyPresses != null) {
                ProcessNumericUpDownResult(nudWithUnprocessedKeyPresses);
            }
        }

        /// <summary>
        /// Forwards to Control.Enabled for the whole user control, separate from EnableControls,
        /// which makes the numeric controls read-only rather than disabled.
        /// </summary>
        bool IRunnerSettingsDlg.Enabled
        {
            get => Enabled;
            set => Enabled = value;
        }
    }
}
