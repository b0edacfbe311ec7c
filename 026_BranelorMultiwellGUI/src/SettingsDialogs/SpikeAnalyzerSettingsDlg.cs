/*
 * Binds three spin boxes (PSTH bin width, pre-trigger and post-trigger, all shown in ms) to a
 * SpikeAnalyzerSettingsViewModel in both directions. When the view model raises EvtPopulate for
 * the SpikeAnalyzer instrument, each box is snapped to the view model's tick or bin-width grid and
 * then loaded from it. User edits go back through ValueChanged, or through Enter/Tab in the box,
 * into ProcessNumericUpDownResult. That method reads the value and rejects a pre-trigger that is
 * not below the post-trigger, or the reverse. Other keystrokes only mark the box as pending, and
 * ProcessPendingNumericUpDownChanges later pushes that box's value.
 */
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using System;
using System.Windows.Forms;

#pragma warning disable SA1516
#pragma warning disable SA1201 // Elements should appear in the correct order

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class SpikeAnalyzerSettingsDlg : UserControl, IRunnerSettingsDlg
    {
        /// <summary>
        /// Holds the spin box that received keystrokes other than Enter or Tab and has not been
        /// pushed to the view model since; null when nothing is pending.
        /// </summary>
        private NumericUpDown nudWithUnprocessedKeyPresses = null;

        public SpikeAnalyzerSettingsDlg()
        {
            // Must run before the subscriptions below, because their handlers use the spin boxes
            // it creates.
            InitializeComponent();

            ViewModel = new SpikeAnalyzerSettingsViewModel();
            ViewModel.EvtPopulate += OnPopulate;
            // Raised by the view model when the pre/post-trigger step has to follow a new bin
            // width.
            ViewModel.EvtUpdatePrePostTriggerIncrement += OnUpdatePrePostTriggerIncrement;
        }

        public SpikeAnalyzerSettingsViewModel ViewModel { get; }

        public Control Control => this;

#pragma warning disable SA1202 // Elements should be ordered by access

        /// <summary>
        /// Explicit interface member that forwards to the control's own Enabled property.
        /// </summary>
        bool IRunnerSettingsDlg.Enabled
        {
            get { return Enabled; }
            set { Enabled = value; }
        }
#pragma warning restore SA1202 // Elements should be ordered by access

        private void OnUpdatePrePostTriggerIncrement(object sender, EventArgs e)
        {
            SetPrePostTriggerIncrement(ViewModel.GetBinWidth());
        }

        private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            // Populate requests for other instruments are ignored, so only SpikeAnalyzer settings
            // reload these boxes.
            if (e.Instrument == enAnalysisInstrument.SpikeAnalyzer)
            {
                Populate();
            }
        }

        private void Populate()
        {
            // The bin width is snapped and written first, so the pre/post corrections below are
            // checked against the bin width the view model holds.
            CheckTimeNudAndTick(nudBinWidth);
            nudBinWidth.WriteUnitValue(ViewModel.GetBinWidth(), "ms", -12);
            CheckTimeNudAndBinWidth(nudPreTrigger);
            CheckTimeNudAndBinWidth(nudPostTrigger);
            nudPreTrigger.WriteUnitValue(ViewModel.GetPreTrigger(), "ms", -12);
            nudPostTrigger.WriteUnitValue(ViewModel.GetPostTrigger(), "ms", -12);
        }

        private void CheckTimeNudAndTick(NumericUpDown nud)
        {
            // The view model works in units 1000 times finer than the displayed value, so the
            // value and step are scaled up here and divided back after. For example, 100 with step
            // 1 goes in as 100000 and 1000.
            var (value, increment) =
                ViewModel.CorrectValueAndIncrementForTick(nud.Value * 1000, nud.Increment * 1000);

            nud.Increment = increment / 1000;
            // The step is set before the value so the new value is held to the corrected step; a
            // changed Value raises ValueChanged and is pushed back to the view model.
            nud.Value = value / 1000;
        }

        private void CheckTimeNudAndBinWidth(NumericUpDown nud)
        {
            var binWidth = ViewModel.GetBinWidth();

            // With no bin width in the view model, the box keeps its current value and step.
            if (binWidth.HasValue)
            {
                var (value, increment) =
                    ViewModel.CorrectValueAndIncrement(nud.Value * 1000, nud.Increment * 1000, binWidth.Value);

                nud.Increment = increment / 1000;
                nud.Value = value / 1000;
            }
        }

        /// <summary>
        /// The argument is a bin width in the view model's finer units. For example, 50000 gives
        /// both trigger boxes a step of 50 ms; null leaves them unchanged.
        /// </summary>
        private void SetPrePostTriggerIncrement(long? increment)
        {
            if (!increment.HasValue)
            {
                return;
            }

            nudPreTrigger.Increment = increment.Value / 1000m;
            nudPostTrigger.Increment = increment.Value / 1000m;

            // Runs after the steps are set, so CorrectValueForIncrement works with the new step
            // and stays within each box's Minimum and Maximum.
            nudPreTrigger.Value = ViewModel.CorrectValueForIncrement(
                nudPreTrigger.Value,
                nudPreTrigger.Increment,
                nudPreTrigger.Maximum,
                nudPreTrigger.Minimum);
            nudPostTrigger.Value = ViewModel.CorrectValueForIncrement(
                nudPostTrigger.Value,
                nudPostTrigger.Increment,
                nudPostTrigger.Maximum,
                nudPostTrigger.Minimum);
        }

        public void EnableControls(bool enable)
        {
            // Controls become read-only rather than disabled, so their values stay readable.
            nudBinWidth.SetReadOnly(!enable);
            nudPreTrigger.SetReadOnly(!enable);
            nudPostTrigger.SetReadOnly(!enable);
        }

        private void OnNumericUpDownKeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter or Tab pushes the typed value at once; any other key only records the box as
            // holding text that has not yet been pushed.
            if (e.KeyChar == (char)Keys.Enter || e.KeyChar == (char)Keys.Tab)
            {
                ProcessNumericUpDownResult(sender);
            }
            else if (sender is NumericUpDown res)
            {
                this.nudWithUnprocessedKeyPresses = res;
            }
        }

        private void OnNumericUpDownValueChanged(object sender, EventArgs e)
        {
            ProcessNumericUpDownResult(sender);
        }

        private void ProcessNumericUpDownResult(object sender)
        {
            // Clears the pending marker only when the box being processed is the one that was
            // pending.
            if (sender == this.nudWithUnprocessedKeyPresses)
            {
                this.nudWithUnprocessedKeyPresses = null;
            }

            if (sender is NumericUpDown snd)
            {
                snd.InitializeState();

                if (snd == nudBinWidth)
                {
                    ViewModel.ProcessBinWidthResults(nudBinWidth.ReadValue("ms", -12));
                }
                else if (snd == nudPreTrigger)
                {
                    var nudValue = nudPreTrigger.ReadValue("ms", -12);
                    if (!nudValue.HasValue)
                    {
                        // An empty or unreadable value clears the setting in the view model and
                        // skips the ordering check.
                        ViewModel.ProcessPreTriggerResults(null);
                        return;
                    }

                    // A null answer from the view model counts as valid, so the value is accepted.
                    if (ViewModel.IsValidPreTriggerInterval(nudValue.Value) ?? true)
                    {
                        ViewModel.ProcessPreTriggerResults(nudValue.Value);
                    }
                    else
                    {
                        MessageBox.Show(
                            "Error setting Pre Trigger: The value has to be smaller than the Post Trigger value.",
                            "Error Setting Value",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        // After the error, the box is reset to the value the view model still
                        // holds, which keeps the two in step.
                        nudPreTrigger.WriteUnitValue(ViewModel.GetPreTrigger(), "ms", -12);
                    }
                }
                else if (snd == nudPostTrigger)
                {
                    var nudValue = nudPostTrigger.ReadValue("ms", -12);
                    if (!nudValue.HasValue)
                    {
                        ViewModel.ProcessPostTriggerResults(null);
                        return;
                    }

                    // Same rule as the pre-trigger branch, with the comparison turned around: a
                    // null answer is accepted.
                    if (ViewModel.IsValidPostTriggerInterval(nudValue.Value) ?? true)
                    {
                        ViewModel.ProcessPostTriggerResults(nudValue.Value);
                    }
                    else
                    {
                        MessageBox.Show(
                            "Error setting Post Trigger: The value has to be greater than the Pre Trigger value.",
                            "Error Setting Value",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        nudPostTrigger.WriteUnitValue(ViewModel.GetPostTrigger(), "ms", -12);
                    }
                }
            }
        }

        /// <summary>
        /// Lets the owning dialog push a value the user typed but never committed with Enter or
        /// Tab, for example 200 typed into the pre-trigger box before confirming the dialog.
        /// </summary>
        public void ProcessPendingNumericUpDownChanges()
        {
            if (this.nudWithUnprocessedKeyPresses != null)
            {
                ProcessNumericUpDownResult(this.nudWithUnprocessedKeyPresses);
            }
        }
    }
}
