/*
 * Keeps a spike detector's slope settings in sync between this control's spinners and radio
 * buttons and a SpikeDetectorSlopeSettingsViewModel. When the view model raises its populate event
 * for the spike detector, Populate copies its values into the controls and shows the threshold
 * rows that fit the detection mode. User edits flow the other way: a spinner value change, or
 * Enter/Tab in a spinner, goes through ProcessNumericUpDownResult to the matching Process method
 * on the view model. The isPopulating flag, shared by Populate and the radio handler, keeps radio
 * changes made in code from being sent back.
 */
using System;
using System.Windows.Forms;

using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class SpikeDetectorSlopeSettingsDlg : UserControl
    {
        /// <summary>
        /// True only while Populate runs; the radio handler returns early while it is set, so
        /// checking a radio button in code is not reported as a user choice.
        /// </summary>
        private bool isPopulating = false;

        public SpikeDetectorSlopeSettingsViewModel ViewModel { get; }

        public SpikeDetectorSlopeSettingsDlg()
        {
            InitializeComponent();

            this.ViewModel = new SpikeDetectorSlopeSettingsViewModel();

            this.ViewModel.EvtPopulate += this.OnPopulate;
        }

        private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            // The event may be raised for other instruments; only SpikeDetector requests refresh
            // this control.
            if (e.Instrument == Settings.enAnalysisInstrument.SpikeDetector)
            {
                this.Populate();
            }
        }

        void Populate()
        {
            this.isPopulating = true;

            // The time spinners' increment and value are adjusted through the view model before
            // the new values are written into them; the baseline spinner is not adjusted.
            CheckTimeNudAndTick(this.nudMinRiseTime);
            CheckTimeNudAndTick(this.nudMaxRiseTime);
            CheckTimeNudAndTick(this.nudDeadTime);
            CheckTimeNudAndTick(this.nudPreTrigger);
            CheckTimeNudAndTick(this.nudPostTrigger);

            this.nudDeadTime.WriteUnitValue(this.ViewModel.GetDeadTime(), "µs", -12);
            this.nudMaxRiseTime.WriteUnitValue(this.ViewModel.GetMaxSlopeRiseTime(), "µs", -12);
            this.nudMinRiseTime.WriteUnitValue(this.ViewModel.GetMinSlopeRiseTime(), "µs", -12);
            this.nudPreTrigger.WriteUnitValue(this.ViewModel.GetPreTrigger(), "µs", -12);
            this.nudPostTrigger.WriteUnitValue(this.ViewModel.GetPostTrigger(), "µs", -12);
            this.nudBaseline.WriteUnitValue(this.ViewModel.GetMeasureTime(), "ms", -12);

            var detectionMode = this.ViewModel.GetSlopeDetection();

            // A null mode means no detection type is set: both radio buttons are cleared, the
            // threshold and baseline rows are hidden and no threshold is written.
            if (detectionMode == null)
            {
                this.SetUndefinedDetectionMode();
            }
            else if (detectionMode == NeuroTools.SpikeDetectorAlgorithm.enSlopeDetectionType.eFixedAmplitude)
            {
                this.SetFixedAmplitudeMode();
                this.nudThreshold.WriteUnitValue(this.ViewModel.GetMinSlopeAmplitude(), "µV", this.ViewModel.SignalExponent);
            }
            else
            {
                this.SetSignalDependentMode();
                this.nudThreshold.WriteUnitValue(this.ViewModel.GetMinSlopeStdDev(), string.Empty, -12);                
            }

            this.isPopulating = false;
        }

        /// <summary>
        /// Replaces the spinner's increment and value with the pair the view model returns for the
        /// current ones, setting the increment first.
        /// </summary>
        private void CheckTimeNudAndTick(NumericUpDown nud)
        {
            (decimal value, decimal increment) = ViewModel.CorrectValueAndIncrementForTick(nud.Value, nud.Increment);

            nud.Increment = increment;
            nud.Value = value;
        }

        /// <summary>
        /// The threshold row is hidden along with the baseline row because
        /// ProcessNumericUpDownResult drops threshold edits while no mode is set.
        /// </summary>
        void SetUndefinedDetectionMode()
        {
            this.radioButtonFixed.Checked = false;
            this.radioButtonSignal.Checked = false;

            this.nudBaseline.Visible = false;
            this.labelBaseline.Visible = false;
            this.labelBaselineUnit.Visible = false;

            this.labelThresholdUnit.Visible = false;
            this.nudThreshold.Visible = false;
            this.labelThreshold.Visible = false;
        }

        /// <summary>
        /// Fixed mode shows the threshold in µV, scaled with the view model's SignalExponent, and
        /// hides the baseline row.
        /// </summary>
        void SetFixedAmplitudeMode()
        {
            this.radioButtonFixed.Checked = true;

            this.nudBaseline.Visible = false;
            this.labelBaseline.Visible = false;
            this.labelBaselineUnit.Visible = false;

            this.nudThreshold.Visible = true;
            this.labelThreshold.Visible = true;
            this.labelThresholdUnit.Text = "µV";
            this.labelThresholdUnit.Visible = true;
            this.nudThreshold.WriteUnitValue(this.ViewModel.GetMinSlopeAmplitude(), "µV", this.ViewModel.SignalExponent);
        }

        /// <summary>
        /// Signal-dependent mode shows the baseline row and writes the threshold with no unit,
        /// labelled as a number of standard deviations.
        /// </summary>
        void SetSignalDependentMode()
        {
            this.radioButtonSignal.Checked = true;

            this.nudBaseline.Visible = true;
            this.labelBaseline.Visible = true;
            this.labelBaselineUnit.Visible = true;

            this.nudThreshold.Visible = true;
            this.labelThreshold.Visible = true;
            this.labelThresholdUnit.Text = "Std. Dev.";
            this.labelThresholdUnit.Visible = true;
            this.nudThreshold.WriteUnitValue(this.ViewModel.GetMinSlopeStdDev(), string.Empty, -12);
        }

        /// <summary>
        /// Spinners are made read-only rather than disabled, while the radio buttons are disabled
        /// outright.
        /// </summary>
        public void EnableControls(bool enable)
        {
            this.nudDeadTime.SetReadOnly(!enable);
            this.nudMaxRiseTime.SetReadOnly(!enable);
            this.nudMinRiseTime.SetReadOnly(!enable);
            this.nudPostTrigger.SetReadOnly(!enable);
            this.nudPreTrigger.SetReadOnly(!enable);
            this.nudThreshold.SetReadOnly(!enable);
            this.nudBaseline.SetReadOnly(!enable);

            this.radioButtonFixed.Enabled = enable;
            this.radioButtonSignal.Enabled = enable;
        }

        /// <summary>
        /// Both radio buttons are wired to this handler, so it reads the state of both rather than
        /// the sender. For example, checking Signal Dependent sends eSignalDependent to the view
        /// model and shows the baseline row.
        /// </summary>
        private void OnRadioButtonFixedCheckedChanged(object sender, EventArgs e)
        {
            if (this.isPopulating)
            {
                return;
            }

            if (!this.radioButtonFixed.Checked && !this.radioButtonSignal.Checked)
            {
                this.ViewModel.ProcessThresholdModeResult(null);

                this.SetUndefinedDetectionMode();

                return;
            }

            NeuroTools.SpikeDetectorAlgorithm.enSlopeDetectionType mode = this.radioButtonFixed.Checked ?
                NeuroTools.SpikeDetectorAlgorithm.enSlopeDetectionType.eFixedAmplitude :
                NeuroTools.SpikeDetectorAlgorithm.enSlopeDetectionType.eSignalDependent;

            this.ViewModel.ProcessThresholdModeResult(mode);

            if (this.radioButtonFixed.Checked)
            {
                this.SetFixedAmplitudeMode();
            }
            else
            {
                this.SetSignalDependentMode();
            }
        }

        private void OnNumericUpDownKeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter or Tab commits the spinner at once; any other key only marks it as having
            // uncommitted input.
            if ((e.KeyChar == '\r') || (e.KeyChar == '\t'))
            {
                this.ProcessNumericUpDownResult(sender);
            }
            else
            {
                // Remeber this NUD has unprocessed key presses
                if (sender is NumericUpDown nud)
                {
                    // Only one spinner is remembered: typing in a second spinner before committing
                    // the first replaces the marker, so a later flush commits only the second.
                    this.nudWithUnprocessedKeyPresses = nud;
                }
            }
        }

        private void OnNumericUpDownValueChanged(object sender, EventArgs e)
        {
            this.ProcessNumericUpDownResult(sender);
        }

        /// <summary>
        /// Shared commit path for value changes, Enter/Tab and pending flushes: it clears the
        /// pending marker if it points at this spinner, then sends the spinner's reading, in its
        /// unit, to the view model method that matches the sender.
        /// </summary>
        private void ProcessNumericUpDownResult(object sender)
        {
            if (sender == nudWithUnprocessedKeyPresses)
            {
                this.nudWithUnprocessedKeyPresses = null;
            }

            if (sender is NumericUpDown nud)
            {
                nud.InitializeState();

                if (nud == this.nudDeadTime)
                {
                    this.ViewModel.ProcessDeadTimeResults(this.nudDeadTime.ReadValue("µs", -12));
                }
                else if (nud == this.nudMinRiseTime)
                {
                    this.ViewModel.ProcessMinRiseTimeResult(this.nudMinRiseTime.ReadValue("µs", -12));
                }
                else if (nud == this.nudMaxRiseTime)
                {
                    this.ViewModel.ProcessMaxRiseTimeResult(this.nudMaxRiseTime.ReadValue("µs", -12));
                }
                else if (nud == this.nudPreTrigger)
                {
                    this.ViewModel.ProcessPreTriggerResult(this.nudPreTrigger.ReadValue("µs", -12));
                }
                else if (nud == this.nudPostTrigger)
                {
                    this.ViewModel.ProcessPostTriggerResult(this.nudPostTrigger.ReadValue("µs", -12));
                }
                else if (nud == this.nudThreshold)
                {
                    // The threshold means an amplitude or a standard-deviation multiple depending
                    // on the mode, so the mode is read again from the view model; with no mode the
                    // value is not sent.
                    NeuroTools.SpikeDetectorAlgorithm.enSlopeDetectionType? mode = this.ViewModel.GetSlopeDetection();

                    if (mode != null)
                    {
                        if (mode == NeuroTools.SpikeDetectorAlgorithm.enSlopeDetectionType.eFixedAmplitude)
                        {
                            this.ViewModel.ProcessThresholdResultAmplitude(this.nudThreshold.ReadValue("µV", this.ViewModel.SignalExponent));
                        }
                        else
                        {
                            this.ViewModel.ProcessThresholdResultStdDev(this.nudThreshold.ReadValue(string.Empty, -12));
                        }
                    }
                }
                else if (nud == this.nudBaseline)
                {
                    this.ViewModel.ProcessBaselineDurationResult(this.nudBaseline.ReadValue("ms", -12));
                }
            }
        }

        /// <summary>
        /// Commits input typed into the last marked spinner that Enter, Tab or a value change has
        /// not yet committed; does nothing when no spinner is marked.
        /// </summary>
        public void ProcessPendingNumericUpDownChanges()
        {
            if (this.nudWithUnprocessedKeyPresses != null)
            {
                this.ProcessNumericUpDownResult(this.nudWithUnprocessedKeyPresses);
            }
        }
    }
}
