/*
 * Edits an experiment's phase timing and digital trigger settings through grouped controls,
 * writing user changes straight into the ExperimentSettings and DigitalInSettings objects passed
 * to the constructor. The constructor fills the lists and numeric ranges first. Populate then
 * copies stored values into the controls while the initInProgress flag makes the guarded change
 * handlers return at once, so loading does not write back. Duration handlers turn a number and a
 * unit into millionths of a second and call EnableControls so that dependent controls follow the
 * chosen timers. Analysis segment edits are reconciled by the timing settings, and the controls
 * are refilled from the result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Contains common timing settings.
    /// </summary>
    public partial class CommonTimingSettingsDlg : UserControl
    {
        #region Private members

        /// <summary>
        /// Index of the last accepted start/stop mode. When digital out is enabled and DigitalIn is
        /// picked, the handler restores this index instead of storing the choice.
        /// </summary>
        private int previousSelectedExperimentStartStopModeIndex;
        /// <summary>
        /// Plays the same role for the recording phase timer list. Populate and each accepted
        /// selection set it, and it is used to undo a DigitalIn pick while digital out is enabled.
        /// </summary>
        private int previousSelectedTestStartStopModeIndex;


        /// <summary>
        /// Both settings objects are kept by reference here, so handler edits land in the caller's
        /// objects. CommonPhaseTiming is read through this field each time rather than held
        /// separately.
        /// </summary>
        private ExperimentSettings settingsInternal;
        private DigitalInSettings digitalInSettingsInternal;
        /// <summary>
        /// Holds the last state applied by EnableControls. Handlers call EnableControls(enabled) to
        /// refresh dependent controls without switching between edit and locked mode. It starts
        /// true and stays unchanged while a disable is deferred.
        /// </summary>
        private bool enabled = true;

        /// <summary>
        /// Read only in DisableControlsInternal, where it keeps the analysis segment controls
        /// editable while the rest of the panel is locked.
        /// </summary>
        private readonly bool isReplayMode;
        /// <summary>
        /// Chooses the pipet list items: the Common and PerRegion strings plus Disabled, or just
        /// Enabled and Disabled. GetPipetPhaseString and UpdatePipetPhase branch on the same flag,
        /// so all three must agree on the texts.
        /// </summary>
        private readonly bool showMultiplexPipet;

        /// <summary>
        /// While true, guarded handlers return at once. Programmatic control changes during setup,
        /// Populate or the analysis refresh then neither write into the settings nor re-run
        /// EnableControls.
        /// </summary>
        private bool initInProgress;
        /// <summary>
        /// Set when a disable is requested before the window handle exists. OnLoad reads it and
        /// repeats the disable.
        /// </summary>
        private bool needsControlsDisableAfterLoad;

        /// <summary>
        /// When true, DigitalIn is drawn in gray in the start/stop mode and recording timer lists,
        /// and any selection of it is rolled back.
        /// </summary>
        private bool digitalOutEnabled;

        /// <summary>
        /// Signature that BeginInvoke uses to re-run ApplyExperimentDefinition on the thread that
        /// owns the control.
        /// </summary>
        private delegate void DelegateApplyExperimentDefinition(ExperimentDefinitionSettings settings, bool automaticHeadstageBoot);

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="experimentSettings">Defines experiment related settings.</param>
        /// <param name="digitalInSettings">Defines the settings related to digital trigger input.</param>
        /// <param name="isReplayMode">True when replay mode</param>
        /// <param name="showMultiplexPipet">True when showing multiplex.</param>
        public CommonTimingSettingsDlg(
            ExperimentSettings experimentSettings,
            DigitalInSettings digitalInSettings,
            bool isReplayMode,
            bool showMultiplexPipet,
            bool isDigitalOutEnabled)
        {
            // Raising the flag before InitializeComponent keeps the guarded handlers inert while
            // the designer code and InitializeControls build the controls.
            initInProgress = true;
            InitializeComponent();

            this.isReplayMode = isReplayMode;
            this.showMultiplexPipet = showMultiplexPipet;

            this.settingsInternal = experimentSettings;
            this.digitalInSettingsInternal = digitalInSettings;
            this.digitalOutEnabled = isDigitalOutEnabled;

            // The lists and ranges must exist before Populate, because Populate selects items by
            // their text and sets values inside these ranges.
            InitializeControls();
            EnableControls(enabled);

            groupBoxPipetPhase.Visible = true;

            // Lowering the flag here has no effect on Populate, which raises and lowers the flag
            // itself.
            initInProgress = false;

            // After the stored values are loaded, EnableControls runs again. Enabling reads
            // checkbox states such as the analysis segment box, and those are only correct once
            // Populate has set them.
            Populate(experimentSettings.CommonPhaseTiming);
            EnableControls(enabled);


        }

        /// <summary>
        /// Shows or hides phase groups for the chosen experiment and dosing protocol, and changes
        /// no setting values. When called off the UI thread, it queues itself with BeginInvoke and
        /// returns before anything is applied.
        /// </summary>
        public void ApplyExperimentDefinition(ExperimentDefinitionSettings settings, bool automaticHeadstageBoot)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateApplyExperimentDefinition(ApplyExperimentDefinition), settings, automaticHeadstageBoot);
                return;
            }

            // The warmup group follows only the automatic headstage boot flag, independent of the
            // protocol branches below.
            groupBoxWarmupPhase.Visible = automaticHeadstageBoot;
            // SimpleRecording shows only start/stop, warm-up and recording; dosing None swaps pipetting
            // and wash-in for a pause; every other protocol shows pipetting and wash-in with no
            // pause.
            if (settings.Experiment == ExperimentDefinitionSettings.enExperiment.SimpleRecording)
            {
                groupBoxAnalysisPhase.Visible = false;
                groupBoxPipetPhase.Visible = false;
                groupBoxWashIn.Visible = false;
                groupBoxPause.Visible = false;
            }
            else if (settings.DosingProtocol == ExperimentDefinitionSettings.enDosingProtocol.None)
            {
                groupBoxAnalysisPhase.Visible = true;
                groupBoxPipetPhase.Visible = false;
                groupBoxWashIn.Visible = false;
                groupBoxPause.Visible = true;
            }
            else
            {
                groupBoxAnalysisPhase.Visible = true;
                groupBoxPipetPhase.Visible = true;
                groupBoxWashIn.Visible = true;
                groupBoxPause.Visible = false;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Populates all controls in the dialog with their respective default values.
        /// </summary>
        private void InitializeControls()
        {

            // Experiment, Start-Stop-Mode
            ComboBoxHelper.PopulateWithEnum<DigitalInSettings.enExperimentTriggerSource>(comboBoxExperimentStartStopMode);


            // Test Phase Duration Timer
            ComboBoxHelper.PopulateWithEnum<ExperimentSettings.enPhaseTimer>(comboBoxTestPhaseTimer);

            // The unit lists hold enTimerUnit values in the order s, min, h. Populate finds an
            // item by the unit's text and the Set methods parse the selected item's text back, so
            // the item text must equal the enum name.
            comboBoxTestPhaseDurationUnit.Items.Add(enTimerUnit.s);
            comboBoxTestPhaseDurationUnit.Items.Add(enTimerUnit.min);
            comboBoxTestPhaseDurationUnit.Items.Add(enTimerUnit.h);

            // The recording duration must be at least 1. The largest input, 1000 h, is 1000 × 3600
            // × 1,000,000 = 3,600,000,000,000, which fits in a long.
            numericUpDownTestPhaseDuration.Minimum = 1;
            numericUpDownTestPhaseDuration.Maximum = 1000;
            numericUpDownTestPhaseDuration.Increment = 1;


            // Analysis Phase Start and Duration

            comboBoxAnalysisPhaseStartUnit.Items.Add(enTimerUnit.s);
            comboBoxAnalysisPhaseStartUnit.Items.Add(enTimerUnit.min);
            comboBoxAnalysisPhaseStartUnit.Items.Add(enTimerUnit.h);

            // The analysis start may be 0, while the analysis duration below must be at least 1.
            nudAnalysisPhaseStart.Minimum = 0;
            nudAnalysisPhaseStart.Maximum = 1000;
            nudAnalysisPhaseStart.Increment = 1;

            comboBoxAnalysisPhaseDurationUnit.Items.Add(enTimerUnit.s);
            comboBoxAnalysisPhaseDurationUnit.Items.Add(enTimerUnit.min);
            comboBoxAnalysisPhaseDurationUnit.Items.Add(enTimerUnit.h);

            nudAnalysisPhaseDuration.Minimum = 1;
            nudAnalysisPhaseDuration.Maximum = 1000;
            nudAnalysisPhaseDuration.Increment = 1;


            //Wash In Phase

            comboBoxWashInTimer.Items.Add(ExperimentSettings.enPhaseTimer.Timer);
            // Wash-in offers the two enum values themselves, so its handler can parse the item
            // text back with Enum.Parse.
            comboBoxWashInTimer.Items.Add(ExperimentSettings.enPhaseTimer.DigitalIn);


            comboBoxWashInDurationUnit.Items.Add(enTimerUnit.s);
            comboBoxWashInDurationUnit.Items.Add(enTimerUnit.min);
            comboBoxWashInDurationUnit.Items.Add(enTimerUnit.h);

            numericUpDownWashInDuration.Minimum = 1;
            numericUpDownWashInDuration.Maximum = 1000;
            numericUpDownWashInDuration.Increment = 1;

            //Pipet Phase

            comboBoxPipetPhase.Items.Clear();
            // These item texts match the strings GetPipetPhaseString returns, so Populate can find
            // the stored state by text. With multiplex shown there are three items, otherwise two.
            if(showMultiplexPipet)
            {
                comboBoxPipetPhase.Items.Add(ExperimentSettings.GetPipetPhaseString(ExperimentSettings.enPipetPhase.Common));
                comboBoxPipetPhase.Items.Add(ExperimentSettings.GetPipetPhaseString(ExperimentSettings.enPipetPhase.PerRegion));
            }
            else
            {
                comboBoxPipetPhase.Items.Add("Enabled");
            }

            // Disabled is added in both modes, and UpdatePipetPhase tests for it first.
            comboBoxPipetPhase.Items.Add("Disabled");

            //Pause Phase
            comboBoxPauseDurationUnit.Items.Add(enTimerUnit.s);
            comboBoxPauseDurationUnit.Items.Add(enTimerUnit.min);
            comboBoxPauseDurationUnit.Items.Add(enTimerUnit.h);

            // Pause and warmup durations accept 0. Recording duration, analysis duration and
            // wash-in duration have a minimum of 1.
            numericUpDownPauseDuration.Minimum = 0;
            numericUpDownPauseDuration.Maximum = 1000;
            numericUpDownPauseDuration.Increment = 1;

            comboBoxWarmupPhaseDurationUnit.Items.Add(enTimerUnit.s);
            comboBoxWarmupPhaseDurationUnit.Items.Add(enTimerUnit.min);
            comboBoxWarmupPhaseDurationUnit.Items.Add(enTimerUnit.h);

            numericUpDownWarmupPhaseDuration.Minimum = 0;
            numericUpDownWarmupPhaseDuration.Maximum = 1000;
            numericUpDownWarmupPhaseDuration.Increment = 1;

            // Only Timer and DigitalIn are offered for the pause, as for wash-in.
            comboBoxPauseTimer.Items.Add(ExperimentSettings.enPhaseTimer.Timer);
            comboBoxPauseTimer.Items.Add(ExperimentSettings.enPhaseTimer.DigitalIn);
        }

        /// <summary>
        /// Fills the controls of the dialog with their respective values.
        /// </summary>
        private void Populate(PhaseTimingSettings timing)
        {
            // Populate sets the flag itself because it is also called from the analysis refresh
            // paths after construction. The bit field handlers are not guarded, so setting their
            // values here writes the same channel back.
            initInProgress = true;

            // The index recorded next is the one the DigitalIn rollback returns to.
            comboBoxExperimentStartStopMode.SelectedValue = digitalInSettingsInternal.ExperimentTriggerSource;
            previousSelectedExperimentStartStopModeIndex = comboBoxExperimentStartStopMode.SelectedIndex;

            // Stored channels count from 0 while the field shows bits from 1, so channel 0 appears
            // as bit 1 and channel 15 as bit 16. A channel outside 0 to 15 gives a value outside
            // the designer's 1 to 16 range, which the NumericUpDown.Value setter rejects with an
            // exception.
            numericUpDownExperimentStartStopBit.Value = digitalInSettingsInternal.ExperimentTriggerChannel + 1;

            // TimeInfo splits each duration into a number and a unit. The unit item is selected by
            // its text before the number is set. If the text is not in the list, FindStringExact
            // returns -1 and the selection is cleared.
            TimeInfo timeinfo = TimeInfo.GetTimeInfo(timing.WarmupPhaseDuration);
            comboBoxWarmupPhaseDurationUnit.SelectedIndex = comboBoxWarmupPhaseDurationUnit.FindStringExact(timeinfo.Unit.ToString());
            numericUpDownWarmupPhaseDuration.SafeSetValue((decimal)timeinfo.Time);

            comboBoxTestPhaseTimer.SelectedValue = timing.TestPhaseTimer;
            previousSelectedTestStartStopModeIndex = comboBoxTestPhaseTimer.SelectedIndex;

            timeinfo = TimeInfo.GetTimeInfo(timing.TestPhaseRecordingDuration);
            comboBoxTestPhaseDurationUnit.SelectedIndex = comboBoxTestPhaseDurationUnit.FindStringExact(timeinfo.Unit.ToString());
            numericUpDownTestPhaseDuration.SafeSetValue((decimal)timeinfo.Time);

            numericUpDownRecordingStartStopBit.Value = digitalInSettingsInternal.RecordingTriggerChannel + 1;
            // The checkbox is the inverse of the stored flag: checked means the measurement filter
            // is not switched to pass-through after the stop trigger.
            checkBoxDisableAnalysis.Checked = !digitalInSettingsInternal.SwitchMeasurementFilterToPassThroughAfterStopTrigger;

            // Only Segment checks the box; any other stored mode shows it unchecked.
            checkBoxUseAnalysisPhase.Checked = timing.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment;

            timeinfo = TimeInfo.GetTimeInfo(timing.TestPhaseAnalysisStart);
            comboBoxAnalysisPhaseStartUnit.SelectedIndex = comboBoxAnalysisPhaseStartUnit.FindStringExact(timeinfo.Unit.ToString());
            nudAnalysisPhaseStart.SafeSetValue((decimal)timeinfo.Time);

            timeinfo = TimeInfo.GetTimeInfo(timing.TestPhaseAnalysisDuration);
            comboBoxAnalysisPhaseDurationUnit.SelectedIndex = comboBoxAnalysisPhaseDurationUnit.FindStringExact(timeinfo.Unit.ToString());
            nudAnalysisPhaseDuration.SafeSetValue((decimal)timeinfo.Time);


            checkBoxWashIn.Checked = timing.HasWashInPhase;
            // The timer is matched by its enum name against the Timer and DigitalIn items. Any
            // other stored timer finds no item and leaves the list unselected.
            comboBoxWashInTimer.SelectedIndex = comboBoxWashInTimer.FindStringExact(timing.WashInTimer.ToString());
            timeinfo = TimeInfo.GetTimeInfo(timing.WashInDuration);
            comboBoxWashInDurationUnit.SelectedIndex = comboBoxWashInDurationUnit.FindStringExact(timeinfo.Unit.ToString());
            numericUpDownWashInDuration.SafeSetValue((decimal)timeinfo.Time);

            // FindString matches by prefix, not by exact text, against the string built by
            // GetPipetPhaseString.
            comboBoxPipetPhase.SelectedIndex = comboBoxPipetPhase.FindString(GetPipetPhaseString(timing));

            comboBoxPauseTimer.SelectedIndex = comboBoxPauseTimer.FindStringExact(timing.PauseTimer.ToString());
            timeinfo = TimeInfo.GetTimeInfo(timing.PauseDuration);
            comboBoxPauseDurationUnit.SelectedIndex = comboBoxPauseDurationUnit.FindStringExact(timeinfo.Unit.ToString());
            numericUpDownPauseDuration.SafeSetValue((decimal)timeinfo.Time);

            // Listeners learn after every load whether recording is triggered by DigitalIn. This
            // is the same signal the timer handler raises after an accepted change.
            EvtTestPhaseTimerChanged?.Invoke(this, timing.TestPhaseTimer == ExperimentSettings.enPhaseTimer.DigitalIn);

            initInProgress = false;
        }

        /// <summary>
        /// Maps the stored pipet state to list text. It returns Disabled when there is no pipet
        /// phase, otherwise the multiplex mode string or plain Enabled, matching the items
        /// InitializeControls added.
        /// </summary>
        private string GetPipetPhaseString(PhaseTimingSettings timing)
        {
            if (!timing.HasPipetPhase)
            {
                return "Disabled";
            }

            if (showMultiplexPipet)
            {
                return ExperimentSettings.GetPipetPhaseString(timing.PipetPhase);
            }

            return "Enabled";
        }

        /// <summary>
        /// Fills the adjusts the Analysis Phase controls
        /// </summary>
        private void PopulateAnalysisAdjustDurationUnit(PhaseTimingSettings timing)
        {
            // Refreshes only the analysis controls after a start edit. The start is shown in the
            // unit the user selected, and only the duration may move to another unit chosen by
            // TimeInfo.
            initInProgress = true;


            checkBoxUseAnalysisPhase.Checked = timing.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment;

            // Enum.Parse needs the start unit text to name an enTimerUnit, so a start unit must
            // already be selected. The calling handlers have just read that same selection.
            enTimerUnit timerUnit = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), comboBoxAnalysisPhaseStartUnit.Text);
            TimeInfo timeinfo = TimeInfo.GetTimeInfoKeepUnit(timing.TestPhaseAnalysisStart, timerUnit);
            nudAnalysisPhaseStart.SafeSetValue((decimal)timeinfo.Time);
            timeinfo = TimeInfo.GetTimeInfo(timing.TestPhaseAnalysisDuration);
            comboBoxAnalysisPhaseDurationUnit.SelectedIndex = comboBoxAnalysisPhaseDurationUnit.FindStringExact(timeinfo.Unit.ToString());
            nudAnalysisPhaseDuration.SafeSetValue((decimal)timeinfo.Time);

            initInProgress = false;
        }


        /// <summary>
        /// Fills the adjusts the Analysis Phase controls
        /// </summary>
        private void PopulateAnalysisAdjustStartUnit(PhaseTimingSettings timing)
        {
            // Mirror of the method above, used after edits to the recording length or the analysis
            // duration. The duration keeps its selected unit and the start is reformatted.
            initInProgress = true;


            checkBoxUseAnalysisPhase.Checked = timing.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment;

            enTimerUnit timerUnit = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), comboBoxAnalysisPhaseDurationUnit.Text);
            TimeInfo timeinfo = TimeInfo.GetTimeInfoKeepUnit(timing.TestPhaseAnalysisDuration, timerUnit);
            nudAnalysisPhaseDuration.SafeSetValue((decimal)timeinfo.Time);

            timeinfo = TimeInfo.GetTimeInfo(timing.TestPhaseAnalysisStart);
            comboBoxAnalysisPhaseStartUnit.SelectedIndex = comboBoxAnalysisPhaseStartUnit.FindStringExact(timeinfo.Unit.ToString());
            nudAnalysisPhaseStart.SafeSetValue((decimal)timeinfo.Time);

            initInProgress = false;
        }





        /// <summary>
        /// Enables/disables all controls in the dialog
        /// </summary>
        public void EnableControls(bool enable)
        {
            // A disable without a window handle is deferred to OnLoad; an enable proceeds at once.
            if (!enable && !this.IsHandleCreated)
            {
                // Controls can change only after handle is created.
                // So do a deferred setting to after OnLoad event or later.
                needsControlsDisableAfterLoad = true;
                return;
            }

            // The field is updated only here, after the deferral check.
            enabled = enable;
            if (enabled)
            {
                // Enabling reads the current timing because which controls are usable depends on
                // the chosen timers and flags.
                EnableControlsInternal(settingsInternal.CommonPhaseTiming);
            }
            else
            {
                DisableControlsInternal();
            }
        }

        /// <summary>
        /// disables all controls in the dialog
        /// </summary>
        private void DisableControlsInternal()
        {
            // Experiment Start/Stop

            comboBoxExperimentStartStopMode.Enabled = false;
            // Numeric fields are locked through SetReadOnly, while combo boxes and checkboxes are
            // disabled outright.
            numericUpDownExperimentStartStopBit.SetReadOnly(true);
            numericUpDownRecordingStartStopBit.SetReadOnly(true);

            // Test Phase

            labelTestPhaseDuration.Enabled = true;
            numericUpDownTestPhaseDuration.SetReadOnly(true);
            comboBoxTestPhaseDurationUnit.Enabled = false;

            // Test Phase Start/Stop
            checkBoxDisableAnalysis.Enabled = false;

            // Warmup Phase

            labelWarmupDuration.Enabled = true;
            // Warmup follows the same pattern: the label stays enabled, the value is read-only and
            // the unit list is disabled.
            numericUpDownWarmupPhaseDuration.SetReadOnly(true);
            comboBoxWarmupPhaseDurationUnit.Enabled = false;

            //Analysis Phase

            checkBoxUseAnalysisPhase.Enabled = isReplayMode;

            // The analysis labels follow the checkbox even when locked, so they still show whether
            // a segment is in use.
            labelAnalysisPhaseStart.Enabled = checkBoxUseAnalysisPhase.Checked;
            labelAnalysisPhaseDuration.Enabled = checkBoxUseAnalysisPhase.Checked;

            // Outside replay mode these fields are always locked. In replay mode they stay
            // editable only while the segment box is checked; for example, replay with the box
            // checked leaves start, duration and both unit lists usable.
            nudAnalysisPhaseStart.SetReadOnly(!isReplayMode || !checkBoxUseAnalysisPhase.Checked);
            nudAnalysisPhaseDuration.SetReadOnly(!isReplayMode || !checkBoxUseAnalysisPhase.Checked);
            comboBoxAnalysisPhaseStartUnit.Enabled = isReplayMode && checkBoxUseAnalysisPhase.Checked;
            comboBoxAnalysisPhaseDurationUnit.Enabled = isReplayMode && checkBoxUseAnalysisPhase.Checked;

            // Wash-In Phase
            checkBoxWashIn.Enabled = false;

            // While the phase is on, the wash-in labels and duration field stay enabled for
            // display, but the field is read-only and both lists are disabled.
            labelWashInTimer.Enabled = checkBoxWashIn.Checked;
            labelWashInDuration.Enabled = checkBoxWashIn.Checked;

            comboBoxWashInTimer.Enabled = false;
            numericUpDownWashInDuration.Enabled = checkBoxWashIn.Checked;
            numericUpDownWashInDuration.SetReadOnly(true);
            comboBoxWashInDurationUnit.Enabled = false;

            // Pipet Phase
            comboBoxTestPhaseTimer.Enabled = false;
            comboBoxPipetPhase.Enabled = false;

            // Pause Phase
            labelPauseDuration.Enabled = false;
            // The pause controls are disabled outright here, labels included, unlike the wash-in
            // labels above.
            labelPauseTimer.Enabled = false;
            comboBoxPauseDurationUnit.Enabled = false;
            comboBoxPauseTimer.Enabled = false;
            numericUpDownPauseDuration.SetReadOnly(true);
        }

        /// <summary>
        /// Sets each control's enabled state from the timing and the current checkbox states.
        /// Read-only is cleared on every numeric field, so only Enabled decides what stays locked.
        /// </summary>
        private void EnableControlsInternal(PhaseTimingSettings timing)
        {
            // Experiment

            comboBoxExperimentStartStopMode.Enabled = true;
            // The start/stop bit matters only for the DigitalIn trigger source.
            numericUpDownExperimentStartStopBit.Enabled = digitalInSettingsInternal.ExperimentTriggerSource == DigitalInSettings.enExperimentTriggerSource.DigitalIn;
            numericUpDownExperimentStartStopBit.SetReadOnly(false);

            // Warmup Phase

            labelWarmupDuration.Enabled = timing.WarmupPhaseTimer == ExperimentSettings.enPhaseTimer.Timer;
            // The warmup fields are usable only when the warmup timer is Timer. This control reads
            // that value but never writes it.
            numericUpDownWarmupPhaseDuration.Enabled = timing.WarmupPhaseTimer == ExperimentSettings.enPhaseTimer.Timer;
            numericUpDownWarmupPhaseDuration.SetReadOnly(false);
            comboBoxWarmupPhaseDurationUnit.Enabled = timing.WarmupPhaseTimer == ExperimentSettings.enPhaseTimer.Timer;

            // Test Phase

            labelTestPhaseDuration.Enabled = timing.TestPhaseTimer == ExperimentSettings.enPhaseTimer.Timer;
            // A Timer recording phase uses the duration fields, and a DigitalIn phase uses the bit
            // field and the disable-analysis checkbox. A timer that is neither leaves both sets
            // disabled.
            numericUpDownTestPhaseDuration.Enabled = timing.TestPhaseTimer == ExperimentSettings.enPhaseTimer.Timer;
            numericUpDownTestPhaseDuration.SetReadOnly(false);
            comboBoxTestPhaseDurationUnit.Enabled = timing.TestPhaseTimer == ExperimentSettings.enPhaseTimer.Timer;

            numericUpDownRecordingStartStopBit.Enabled = timing.TestPhaseTimer == ExperimentSettings.enPhaseTimer.DigitalIn;
            numericUpDownRecordingStartStopBit.SetReadOnly(false);

            // Test Phase Stop

            checkBoxDisableAnalysis.Enabled = timing.TestPhaseTimer == ExperimentSettings.enPhaseTimer.DigitalIn;

            // Analysis Phase

            checkBoxUseAnalysisPhase.Enabled = true;

            // These read the checkbox control rather than timing.AnalysisInTestPhase, so the
            // checkbox must already match the settings.
            labelAnalysisPhaseStart.Enabled = checkBoxUseAnalysisPhase.Checked;
            labelAnalysisPhaseDuration.Enabled = checkBoxUseAnalysisPhase.Checked;

            nudAnalysisPhaseStart.Enabled = checkBoxUseAnalysisPhase.Checked;
            nudAnalysisPhaseStart.SetReadOnly(false);
            nudAnalysisPhaseDuration.Enabled = checkBoxUseAnalysisPhase.Checked;
            nudAnalysisPhaseDuration.SetReadOnly(false);
            comboBoxAnalysisPhaseStartUnit.Enabled = checkBoxUseAnalysisPhase.Checked;
            comboBoxAnalysisPhaseDurationUnit.Enabled = checkBoxUseAnalysisPhase.Checked;

            // With a DigitalIn recording trigger, the analysis, wash-in, pipet and pause groups
            // are disabled as wholes. A disabled group box disables its children, overriding the
            // per-control states set inside it.
            groupBoxAnalysisPhase.Enabled = settingsInternal.CommonPhaseTiming.TestPhaseTimer != ExperimentSettings.enPhaseTimer.DigitalIn;


            // Wash-In Phase
            checkBoxWashIn.Enabled = true;

            // The wash-in timer list follows the wash-in flag; the duration fields below also need
            // the Timer timer.
            labelWashInTimer.Enabled = timing.HasWashInPhase;
            comboBoxWashInTimer.Enabled = timing.HasWashInPhase;

            // Wash-in duration applies only when wash-in runs on Timer; under DigitalIn the length
            // comes from the trigger, so the duration fields are disabled.
            if (timing.WashInTimer == ExperimentSettings.enPhaseTimer.Timer)
            {
                labelWashInDuration.Enabled = timing.HasWashInPhase;
                numericUpDownWashInDuration.Enabled = timing.HasWashInPhase;
                numericUpDownWashInDuration.SetReadOnly(false);
                comboBoxWashInDurationUnit.Enabled = timing.HasWashInPhase;
            }
            else
            {
                labelWashInDuration.Enabled = false;
                numericUpDownWashInDuration.Enabled = false;
                numericUpDownWashInDuration.SetReadOnly(false);
                comboBoxWashInDurationUnit.Enabled = false;
            }

            groupBoxWashIn.Enabled = settingsInternal.CommonPhaseTiming.TestPhaseTimer != ExperimentSettings.enPhaseTimer.DigitalIn;

            //Pipet Phase
            comboBoxTestPhaseTimer.Enabled = true;
            comboBoxPipetPhase.Enabled = true;

            groupBoxPipetPhase.Enabled = settingsInternal.CommonPhaseTiming.TestPhaseTimer != ExperimentSettings.enPhaseTimer.DigitalIn;

            // Pause Phase
            comboBoxPauseTimer.Enabled = true;

            // The pause timer list stays enabled, but the duration fields work only for a Timer
            // pause.
            labelPauseDuration.Enabled = timing.PauseTimer == ExperimentSettings.enPhaseTimer.Timer;
            comboBoxPauseDurationUnit.Enabled = timing.PauseTimer == ExperimentSettings.enPhaseTimer.Timer;

            numericUpDownPauseDuration.Enabled = timing.PauseTimer == ExperimentSettings.enPhaseTimer.Timer;
            numericUpDownPauseDuration.SetReadOnly(false);

            groupBoxPause.Enabled = settingsInternal.CommonPhaseTiming.TestPhaseTimer != ExperimentSettings.enPhaseTimer.DigitalIn;

        }

        /// <summary>
        /// Storing the flag and then refreshing enabling switches the wash-in timer and duration
        /// controls on or off.
        /// </summary>
        private void OnCheckBoxWashInCheckedChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            settingsInternal.CommonPhaseTiming.HasWashInPhase = checkBoxWashIn.Checked;
            EnableControls(enabled);
        }

        private void OnComboBoxWashInTimerSelectedIndexChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            try
            {
                // The selected item is an enPhaseTimer value, so its text parses back. A null
                // selection throws, and the catch leaves the settings unchanged.
                ExperimentSettings.enPhaseTimer timer = (ExperimentSettings.enPhaseTimer)Enum.Parse(typeof(ExperimentSettings.enPhaseTimer), comboBoxWashInTimer.SelectedItem.ToString()); ;

                settingsInternal.CommonPhaseTiming.WashInTimer = timer;
                EnableControls(enabled);
            }
            catch (Exception)
            {
            }
        }

        private void OnComboBoxPipetPhaseSelectedIndexChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            try
            {
                // Passes the item text on; UpdatePipetPhase decides from the text alone.
                string pipetSetting = comboBoxPipetPhase.SelectedItem.ToString();

                UpdatePipetPhase(settingsInternal.CommonPhaseTiming, pipetSetting);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns list text back into the pipet flag and mode. Disabled is tested first. In
        /// non-multiplex mode, Enabled sets only the flag and leaves PipetPhase as it was. Any
        /// other text goes to ExperimentSettings.ParsePipetPhase.
        /// </summary>
        private void UpdatePipetPhase(PhaseTimingSettings timing, string pipetSetting)
        {
            if(pipetSetting == "Disabled")
            {
                timing.HasPipetPhase = false;
                return;
            }
            if (!showMultiplexPipet && pipetSetting == "Enabled")
            {
                timing.HasPipetPhase = true;
                return;
            }
             
            // Parsing comes before both assignments, so if it throws, neither HasPipetPhase nor
            // PipetPhase changes.
            ExperimentSettings.enPipetPhase newPipetPhase = ExperimentSettings.ParsePipetPhase(pipetSetting);

            timing.HasPipetPhase = true;
            timing.PipetPhase = newPipetPhase;
        }

        /// <summary>
        /// Value and unit changes both rebuild the whole duration from the two controls.
        /// </summary>
        private void OnNumericUpDownWashInDurationValueChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            SetWashInDuration(settingsInternal.CommonPhaseTiming);
        }

        private void OnComboBoxWashInDurationUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            SetWashInDuration(settingsInternal.CommonPhaseTiming);
        }

        /// <summary>
        /// Converts a number and a unit into millionths of a second; for example, 5 min gives 5 ×
        /// 60 × 1,000,000 = 300,000,000. A missing unit selection throws, and the catch keeps the
        /// previous value.
        /// </summary>
        private void SetWashInDuration(PhaseTimingSettings timing)
        {
            try
            {
                // The cast to long drops any fractional part of the value.
                long numericValue = (long)numericUpDownWashInDuration.Value;

                enTimerUnit timerUnit = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), comboBoxWashInDurationUnit.SelectedItem.ToString());

                switch (timerUnit)
                {
                    case enTimerUnit.s:
                        {
                            timing.WashInDuration = numericValue * 1000000L;
                            break;
                        }
                    case enTimerUnit.min:
                        {
                            timing.WashInDuration = numericValue * 60L * 1000000L;
                            break;
                        }
                    case enTimerUnit.h:
                        {
                            timing.WashInDuration = numericValue * 3600L * 1000000L;
                            break;
                        }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raised with true when the recording phase timer is DigitalIn and with false otherwise.
        /// It fires after every Populate and after every accepted timer change.
        /// </summary>
        public event EventHandler<bool> EvtTestPhaseTimerChanged;

        private void OnComboBoxTestPhaseTimerSelectedIndexChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.
            try
            {
                // With digital out enabled, DigitalIn cannot be kept. Restoring the old index
                // raises this handler again with an allowed value, which then takes the else
                // branch.
                if (digitalOutEnabled && (ExperimentSettings.enPhaseTimer)comboBoxTestPhaseTimer.SelectedValue == ExperimentSettings.enPhaseTimer.DigitalIn)
                {
                    comboBoxTestPhaseTimer.SelectedIndex = previousSelectedTestStartStopModeIndex;
                }
                else
                {
                    // The index is recorded first, so a later rollback returns to this choice.
                    previousSelectedTestStartStopModeIndex = comboBoxTestPhaseTimer.SelectedIndex;
                    settingsInternal.CommonPhaseTiming.TestPhaseTimer = (ExperimentSettings.enPhaseTimer)comboBoxTestPhaseTimer.SelectedValue;
                    // The recording trigger source in the digital-in settings is kept in step with
                    // the phase timer: DigitalIn for DigitalIn, TimerOrManual for every other timer.
                    digitalInSettingsInternal.RecordingTriggerSource = settingsInternal.CommonPhaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.DigitalIn
                        ? DigitalInSettings.enRecordingTriggerSource.DigitalIn
                        : DigitalInSettings.enRecordingTriggerSource.TimerOrManual;
                    if (settingsInternal.CommonPhaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.DigitalIn)
                    {
                        // Switching to DigitalIn clears the analysis segment, wash-in and pipet
                        // phase. Each control that actually changes raises its own handler, which
                        // writes Full, no wash-in and no pipet phase into the settings.
                        checkBoxUseAnalysisPhase.Checked = false;
                        checkBoxWashIn.Checked = false;

                        comboBoxPipetPhase.SelectedIndex = comboBoxPipetPhase.FindString("Disabled");
                    }

                    // Enabling runs after the settings are updated because it reads the new timer
                    // to disable the four phase groups.
                    EnableControls(enabled);
                    EvtTestPhaseTimerChanged?.Invoke(this, settingsInternal.CommonPhaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.DigitalIn);
                }
            }
            catch (Exception)
            {
            }

            // Runs in every case, including a rollback or a parse failure, and moves focus from
            // the list to its label.
            ActiveControl = labelTestTimer;
        }

        private void OnNumericUpDownTestPhaseDurationValueChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            SetTestPhaseDuration(settingsInternal.CommonPhaseTiming);
            // The analysis segment is rechecked against the new recording length through the
            // AdjustStart path, which keeps the duration unit.
            UpdateAnalysisPhaseSettingsAdjustStart();
        }

        private void OnComboBoxTestPhaseDurationUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            SetTestPhaseDuration(settingsInternal.CommonPhaseTiming);
            UpdateAnalysisPhaseSettingsAdjustStart();
        }

        /// <summary>
        /// Same conversion as for wash-in; for example, 2 h stores 2 × 3600 × 1,000,000 =
        /// 7,200,000,000 in TestPhaseRecordingDuration.
        /// </summary>
        private void SetTestPhaseDuration(PhaseTimingSettings timing)
        {
            try
            {
                long numericValue = (long)numericUpDownTestPhaseDuration.Value;

                enTimerUnit timerUnit = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), comboBoxTestPhaseDurationUnit.SelectedItem.ToString());

                switch (timerUnit)
                {
                    case enTimerUnit.s:
                        {
                            timing.TestPhaseRecordingDuration = numericValue * 1000000L;
                            break;
                        }
                    case enTimerUnit.min:
                        {
                            timing.TestPhaseRecordingDuration = numericValue * 60L * 1000000L;
                            break;
                        }
                    case enTimerUnit.h:
                        {
                            timing.TestPhaseRecordingDuration = numericValue * 3600L * 1000000L;
                            break;
                        }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A unit change keeps the number. For example, 5 with s switched to min turns a start of
        /// 5,000,000 into 300,000,000 before the segment is rechecked.
        /// </summary>
        private void OnComboBoxAnalysisPhaseStartUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // The start is stored first because the settings-side check works on the stored
            // values.
            SetAnalysisStart(settingsInternal.CommonPhaseTiming);
            UpdateAnalysisPhaseSettingsAdjustDuration();

        }


        /// <summary>
        /// Asks the timing settings to reconcile the segment after a start edit. True refreshes
        /// only the analysis controls, keeping the start unit; false reloads every control through
        /// Populate.
        /// </summary>
        private void UpdateAnalysisPhaseSettingsAdjustDuration()
        {
            if (settingsInternal.CommonPhaseTiming.UpdateAnalysisPhaseSettingsAdjustDuration())
            {
                PopulateAnalysisAdjustDurationUnit(settingsInternal.CommonPhaseTiming);
            }
            else
            {
                Populate(settingsInternal.CommonPhaseTiming);
            }
        }



        private void OnNudAnalysisPhaseStartValueChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            SetAnalysisStart(settingsInternal.CommonPhaseTiming);
            UpdateAnalysisPhaseSettingsAdjustDuration();
        }

        /// <summary>
        /// Writes TestPhaseAnalysisStart. A start of 0 stays 0 in any unit, and 30 s gives
        /// 30,000,000.
        /// </summary>
        private void SetAnalysisStart(PhaseTimingSettings timing)
        {
            try
            {
                long numericValue = (long)nudAnalysisPhaseStart.Value;

                enTimerUnit timerUnit = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), comboBoxAnalysisPhaseStartUnit.SelectedItem.ToString());

                switch (timerUnit)
                {
                    case enTimerUnit.s:
                        {
                            timing.TestPhaseAnalysisStart = numericValue * 1000000L;
                            break;
                        }
                    case enTimerUnit.min:
                        {
                            timing.TestPhaseAnalysisStart = numericValue * 60L * 1000000L;
                            break;
                        }
                    case enTimerUnit.h:
                        {
                            timing.TestPhaseAnalysisStart = numericValue * 3600L * 1000000L;
                            break;
                        }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checking the box selects a time segment; unchecking it selects the full recording phase.
        /// Turning it on rechecks the segment before enabling, so the start and duration fields
        /// show reconciled values; turning it off changes only the mode.
        /// </summary>
        private void OnCheckBoxAnalyzeFullRecordingPhaseCheckedChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            settingsInternal.CommonPhaseTiming.AnalysisInTestPhase = checkBoxUseAnalysisPhase.Checked ? ExperimentSettings.enAnalysisInTestPhase.Segment : ExperimentSettings.enAnalysisInTestPhase.Full;
            if (checkBoxUseAnalysisPhase.Checked)
            {
                UpdateAnalysisPhaseSettingsAdjustStart();
            }
            EnableControls(enabled);
        }

        /// <summary>
        /// Counterpart used after recording length or analysis duration edits. True refreshes the
        /// analysis controls and keeps the duration unit; false runs a full Populate.
        /// </summary>
        private void UpdateAnalysisPhaseSettingsAdjustStart()
        {
            if (settingsInternal.CommonPhaseTiming.UpdateAnalysisPhaseSettingsAdjustStart())
            {
                PopulateAnalysisAdjustStartUnit(settingsInternal.CommonPhaseTiming);
            }
            else
            {
                Populate(settingsInternal.CommonPhaseTiming);
            }
        }

        private void OnComboBoxAnalysisPhaseDurationUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            SetAnalysisDuration(settingsInternal.CommonPhaseTiming);
            // Duration edits use the AdjustStart path, the reverse of start edits, which use
            // AdjustDuration.
            UpdateAnalysisPhaseSettingsAdjustStart();
        }

        private void OnNudAnalysisPhaseDurationValueChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            SetAnalysisDuration(settingsInternal.CommonPhaseTiming);
            UpdateAnalysisPhaseSettingsAdjustStart();
        }

        /// <summary>
        /// Writes TestPhaseAnalysisDuration with the unit taken from the list; for example, 90 s
        /// stores 90,000,000, the same time as 1.5 min.
        /// </summary>
        private void SetAnalysisDuration(PhaseTimingSettings timing)
        {
            try
            {
                long numericValue = (long)nudAnalysisPhaseDuration.Value;

                enTimerUnit timerUnit = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), comboBoxAnalysisPhaseDurationUnit.SelectedItem.ToString());

                switch (timerUnit)
                {
                    case enTimerUnit.s:
                        {
                            timing.TestPhaseAnalysisDuration = numericValue * 1000000L;
                            break;
                        }
                    case enTimerUnit.min:
                        {
                            timing.TestPhaseAnalysisDuration = numericValue * 60L * 1000000L;
                            break;
                        }
                    case enTimerUnit.h:
                        {
                            timing.TestPhaseAnalysisDuration = numericValue * 3600L * 1000000L;
                            break;
                        }
                }
            }
            catch (Exception)
            {
            }
        }


        private void OnComboBoxPauseTimerSelectedIndexChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            try
            {
                // Same parsing as for the wash-in timer: the item is an enPhaseTimer, and the
                // catch absorbs a null selection.
                ExperimentSettings.enPhaseTimer timer = (ExperimentSettings.enPhaseTimer)Enum.Parse(typeof(ExperimentSettings.enPhaseTimer), comboBoxPauseTimer.SelectedItem.ToString()); ;

                settingsInternal.CommonPhaseTiming.PauseTimer = timer;
                // The refresh makes the pause duration fields follow the new timer.
                EnableControls(enabled);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Both pause handlers rebuild the duration from the value and the unit together.
        /// </summary>
        private void OnComboBoxPauseDurationUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            SetPauseDuration(settingsInternal.CommonPhaseTiming);
        }

        private void OnNumericUpDownPauseDurationValueChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            SetPauseDuration(settingsInternal.CommonPhaseTiming);
        }

        /// <summary>
        /// A pause of 0 stores 0 in every unit, and 10 min stores 600,000,000.
        /// </summary>
        private void SetPauseDuration(PhaseTimingSettings timing)
        {
            try
            {
                long numericValue = (long)numericUpDownPauseDuration.Value;

                enTimerUnit timerUnit = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), comboBoxPauseDurationUnit.SelectedItem.ToString());

                switch (timerUnit)
                {
                    case enTimerUnit.s:
                        {
                            timing.PauseDuration = numericValue * 1000000L;
                            break;
                        }
                    case enTimerUnit.min:
                        {
                            timing.PauseDuration = numericValue * 60L * 1000000L;
                            break;
                        }
                    case enTimerUnit.h:
                        {
                            timing.PauseDuration = numericValue * 3600L * 1000000L;
                            break;
                        }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Private methods

        /// <summary>
        /// The handle exists by the time Load is raised, so a disable deferred by EnableControls
        /// can now be applied.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (needsControlsDisableAfterLoad)
            {
                // Deferred disabling of controls.
                needsControlsDisableAfterLoad = false;
                // The flag is cleared before the call, and with the handle created, EnableControls
                // does not set it again.
                EnableControls(false);
            }
        }

        private void OnComboBoxExperimentStartStopModeSelectedIndexChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            if (digitalOutEnabled && (DigitalInSettings.enExperimentTriggerSource)comboBoxExperimentStartStopMode.SelectedValue == DigitalInSettings.enExperimentTriggerSource.DigitalIn)
            {
                // Same DigitalIn rollback as for the recording timer: restoring the old index
                // raises this handler again with the allowed value.
                comboBoxExperimentStartStopMode.SelectedIndex = previousSelectedExperimentStartStopModeIndex;
            }
            else
            {
                previousSelectedExperimentStartStopModeIndex = comboBoxExperimentStartStopMode.SelectedIndex;
                // If the selected item is not a ComboBoxItem, nothing is stored and enabling is
                // not refreshed.
                ComboBoxItem item = comboBoxExperimentStartStopMode.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    digitalInSettingsInternal.ExperimentTriggerSource = (DigitalInSettings.enExperimentTriggerSource)item.Value;
                    // The refresh enables the bit field only for a DigitalIn trigger source.
                    EnableControls(enabled);
                }
            }

            // Focus moves to the label in every outcome, including a rollback.
            ActiveControl = labelExperimentStartStopMode;
        }

        /// <summary>
        /// Only the keys '1' to '9' reach the experiment bit field. Every other key, including '0'
        /// and control keys, is marked handled.
        /// </summary>
        private void numericUpDownExperimentStartBit_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar < '1' || e.KeyChar > '9')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Not guarded by initInProgress, so every value change, including the one Populate makes,
        /// writes the channel at once. Bit 1 becomes channel 0 and bit 16 becomes channel 15.
        /// </summary>
        private void numericUpDownExperimentStartStopBit_ValueChanged(object sender, EventArgs e)
        {
            digitalInSettingsInternal.ExperimentTriggerChannel = ((int)numericUpDownExperimentStartStopBit.Value) - 1;
        }

        private void numericUpDownExperimentStopBit_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar < '1' || e.KeyChar > '9')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same key filter for the recording bit field.
        /// </summary>
        private void numericUpDownRecordingStartBit_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar < '1' || e.KeyChar > '9')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The stored recording channel is the shown bit minus one; bit 4 is stored as 3.
        /// </summary>
        private void numericUpDownRecordingStartStopBit_ValueChanged(object sender, EventArgs e)
        {
            digitalInSettingsInternal.RecordingTriggerChannel = ((int)numericUpDownRecordingStartStopBit.Value) - 1;
        }

        private void numericUpDownRecordingStopBit_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar < '1' || e.KeyChar > '9')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Inverted as in Populate: checking the box clears
        /// SwitchMeasurementFilterToPassThroughAfterStopTrigger.
        /// </summary>
        private void OnCheckBoxDisableAnalysis_CheckedChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            digitalInSettingsInternal.SwitchMeasurementFilterToPassThroughAfterStopTrigger = !checkBoxDisableAnalysis.Checked;
            EnableControls(enabled);
        }

        /// <summary>
        /// Draws each item's text in gray for DigitalIn when digital out is enabled and in black
        /// otherwise. A gray item can still be chosen, and the selection handler rolls it back. A
        /// negative index gets only the background.
        /// </summary>
        private void comboBoxExperimentStartStopMode_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index < 0)
            {
                return;
            }
            // Every item must be a ComboBoxItem, or this cast throws while drawing.
            ComboBoxItem item = (ComboBoxItem)comboBoxExperimentStartStopMode.Items[e.Index];
            e.Graphics.DrawString(item.DisplayText, e.Font, digitalOutEnabled && (DigitalInSettings.enExperimentTriggerSource)item.Value == DigitalInSettings.enExperimentTriggerSource.DigitalIn ? Brushes.Gray : Brushes.Black, e.Bounds);
        }

        /// <summary>
        /// Same drawing rule for the recording timer list, graying DigitalIn when digital out is
        /// enabled.
        /// </summary>
        private void comboBoxTestPhaseTimer_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index < 0)
            {
                return;
            }
            ComboBoxItem item = (ComboBoxItem)comboBoxTestPhaseTimer.Items[e.Index];
            e.Graphics.DrawString(item.DisplayText, e.Font, digitalOutEnabled && (ExperimentSettings.enPhaseTimer)item.Value == ExperimentSettings.enPhaseTimer.DigitalIn ? Brushes.Gray : Brushes.Black, e.Bounds);
        }

        /// <summary>
        /// Unit and value changes both route to SetWarmupPhaseDuration, which rebuilds the duration
        /// from both controls.
        /// </summary>
        private void OnComboBoxWarmupPhaseDurationUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            SetWarmupPhaseDuration(settingsInternal.CommonPhaseTiming);
        }

        private void OnNumericUpDownWarmupPhaseDurationValueChanged(object sender, EventArgs e)
        {
            // Code generated by Visual Studio designer.
            if (initInProgress)
            {
                return;
            }
            // Code added to forward changes to the settings.

            SetWarmupPhaseDuration(settingsInternal.CommonPhaseTiming);
        }

        /// <summary>
        /// Writes WarmupPhaseDuration in millionths of a second. Zero is allowed, and the largest
        /// input, 1000 h, gives 3,600,000,000,000.
        /// </summary>
        private void SetWarmupPhaseDuration(PhaseTimingSettings timing)
        {
            try
            {
                long numericValue = (long)numericUpDownWarmupPhaseDuration.Value;

                enTimerUnit timerUnit = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), comboBoxWarmupPhaseDurationUnit.SelectedItem.ToString());

                switch (timerUnit)
                {
                    case enTimerUnit.s:
                        {
                            timing.WarmupPhaseDuration = numericValue * 1000000L;
                            break;
                        }
                    case enTimerUnit.min:
                        {
                            timing.WarmupPhaseDuration = numericValue * 60L * 1000000L;
                            break;
                        }
                    case enTimerUnit.h:
                        {
                            timing.WarmupPhaseDuration = numericValue * 3600L * 1000000L;
                            break;
                        }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
