/*
 * Lets the user edit the timing of an experiment's phases on a private copy of the caller's
 * ExperimentSettings: the recording phase, an optional analysis segment inside it, an optional
 * wash-in phase and the pipet phase mode. The copy is written back only when OK is clicked. Each
 * change handler turns the shown value and unit into microseconds on the copy. It then either
 * re-evaluates which controls are enabled or, for the analysis segment, clamps the segment to fit
 * inside a timed recording phase and redisplays the corrected values. Redisplay goes through
 * Populate and its two narrower variants, which set initInProgress so that the change events they
 * raise are ignored. EnableControls switches between an editable layout and a locked one; in the
 * locked one, replay mode keeps the analysis segment and OK usable.
 */
using System;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class ExperimentSettingsTimingDlg : Form
    {
        /// <summary>
        /// Only matters in the locked state (EnableControls(false)), where it decides whether the
        /// analysis-segment controls and the OK button still work; the editable state ignores it.
        /// </summary>
        private readonly bool isReplayMode;
        /// <summary>
        /// Working copy that every handler edits; the caller's object stays untouched until OK
        /// copies this back.
        /// </summary>
        private ExperimentSettings settingsInternal;
        /// <summary>
        /// The caller's settings object; written only by OnButtonOkClick, so Cancel or closing the
        /// window leaves it unchanged.
        /// </summary>
        private ExperimentSettings settingsExternal;
        /// <summary>
        /// Last value passed to EnableControls; handlers pass it back in, so a change of state
        /// recomputes the dependent controls without unlocking a locked dialog.
        /// </summary>
        private bool enabled = true;
        /// <summary>
        /// While true, every change handler returns at once, so values set from code in the
        /// constructor and the Populate methods are neither written back into the settings nor
        /// clamped again.
        /// </summary>
        private bool initInProgress;

        public ExperimentSettingsTimingDlg(ExperimentSettings experimentSettings, 
            bool isReplayMode,
            bool showPipet)
        {
            // Set before InitializeComponent and InitializeControls so that events raised while
            // the controls are built and filled are ignored.
            initInProgress = true;
            this.StartPosition = FormStartPosition.Manual;
            // With a manual start position, the dialog opens with its top-left corner at the mouse
            // pointer, in screen coordinates.
            Location = MousePosition;
            InitializeComponent();
            settingsExternal = experimentSettings;
            this.isReplayMode = isReplayMode;
            settingsInternal = new ExperimentSettings();
            // Copying into a fresh object keeps the edits made in the dialog private until OK.
            CopyParameters(settingsExternal, settingsInternal);
            InitializeControls();
            EnableControls(enabled);

            if (!showPipet)
            {
                // The pipet group box is docked to fill the space above the button panel, so
                // taking its height off the form removes that area.
                Height -= groupBoxPipetPhase.Height;
            }
            groupBoxPipetPhase.Visible = showPipet;

            initInProgress = false;

            Populate();
            // The analysis controls follow the check box, which Populate has only now set.
            EnableControls(enabled);
        }

        /// <summary>
        /// Raised after OK has copied the working values into the caller's object and before the
        /// dialog closes, so subscribers already read the new settings.
        /// </summary>
        public event EventHandler<EventArgs> EvtSettingModified;

        /// <summary>
        /// Copies exactly the nine CommonPhaseTiming values this dialog edits. It is used in both
        /// directions: caller to working copy at start, and back on OK. Any other setting in copyTo
        /// is not touched.
        /// </summary>
        private void CopyParameters(ExperimentSettings copyFrom, ExperimentSettings copyTo)
        {
            copyTo.CommonPhaseTiming.TestPhaseRecordingDuration = copyFrom.CommonPhaseTiming.TestPhaseRecordingDuration;
            copyTo.CommonPhaseTiming.TestPhaseTimer = copyFrom.CommonPhaseTiming.TestPhaseTimer;
            copyTo.CommonPhaseTiming.TestPhaseAnalysisStart = copyFrom.CommonPhaseTiming.TestPhaseAnalysisStart;
            copyTo.CommonPhaseTiming.TestPhaseAnalysisDuration = copyFrom.CommonPhaseTiming.TestPhaseAnalysisDuration;
            copyTo.CommonPhaseTiming.AnalysisInTestPhase = copyFrom.CommonPhaseTiming.AnalysisInTestPhase;
            copyTo.CommonPhaseTiming.WashInDuration = copyFrom.CommonPhaseTiming.WashInDuration;
            copyTo.CommonPhaseTiming.WashInTimer = copyFrom.CommonPhaseTiming.WashInTimer;
            copyTo.CommonPhaseTiming.HasWashInPhase = copyFrom.CommonPhaseTiming.HasWashInPhase;
            copyTo.CommonPhaseTiming.PipetPhase = copyFrom.CommonPhaseTiming.PipetPhase;
        }

        /// <summary>
        /// Fills the choice lists and numeric ranges once; it must run before Populate, whose
        /// FindStringExact lookups need the items to exist.
        /// </summary>
        void InitializeControls()
        {
            // The items are the enum values themselves, so each is shown and found by its member
            // name, such as "Timer". The handlers rely on this when they turn the text back into a
            // value with Enum.Parse.
            this.comboBoxTestPhaseTimer.Items.Add(ExperimentSettings.enPhaseTimer.Timer);
            this.comboBoxTestPhaseTimer.Items.Add(ExperimentSettings.enPhaseTimer.Manual);
            // Each unit box gets its items in the order s, min, h.
            this.comboBoxTestPhaseDurationUnit.Items.Add(enTimerUnit.s);
            this.comboBoxTestPhaseDurationUnit.Items.Add(enTimerUnit.min);
            this.comboBoxTestPhaseDurationUnit.Items.Add(enTimerUnit.h);
            this.numericUpDownTestPhaseDuration.Minimum = 1;
            this.numericUpDownTestPhaseDuration.Maximum = 1000;
            this.numericUpDownTestPhaseDuration.Increment = 1;

            this.comboBoxAnalysisPhaseStartUnit.Items.Add(enTimerUnit.s);
            this.comboBoxAnalysisPhaseStartUnit.Items.Add(enTimerUnit.min);
            this.comboBoxAnalysisPhaseStartUnit.Items.Add(enTimerUnit.h);
            // The start may be zero, meaning the segment begins with the recording phase, while
            // the durations below start at 1.
            this.nudAnalysisPhaseStart.Minimum = 0;
            this.nudAnalysisPhaseStart.Maximum = 1000;
            this.nudAnalysisPhaseStart.Increment = 1;

            this.comboBoxAnalysisPhaseDurationUnit.Items.Add(enTimerUnit.s);
            this.comboBoxAnalysisPhaseDurationUnit.Items.Add(enTimerUnit.min);
            this.comboBoxAnalysisPhaseDurationUnit.Items.Add(enTimerUnit.h);
            this.nudAnalysisPhaseDuration.Minimum = 1;
            this.nudAnalysisPhaseDuration.Maximum = 1000;
            this.nudAnalysisPhaseDuration.Increment = 1;

            this.comboBoxWashInTimer.Items.Add(ExperimentSettings.enPhaseTimer.Timer);
            this.comboBoxWashInTimer.Items.Add(ExperimentSettings.enPhaseTimer.Manual);
            this.comboBoxWashInDurationUnit.Items.Add(enTimerUnit.s);
            this.comboBoxWashInDurationUnit.Items.Add(enTimerUnit.min);
            this.comboBoxWashInDurationUnit.Items.Add(enTimerUnit.h);
            this.numericUpDownWashInDuration.Minimum = 1;
            this.numericUpDownWashInDuration.Maximum = 1000;
            this.numericUpDownWashInDuration.Increment = 1;

            // These items are display strings rather than enum values, so GetPipetPhaseString and
            // GetPipetPhase must stay inverse to each other and to these entries.
            comboBoxPipetPhase.Items.Add(GetPipetPhaseString(ExperimentSettings.enPipetPhase.Common));
            comboBoxPipetPhase.Items.Add(GetPipetPhaseString(ExperimentSettings.enPipetPhase.PerRegion));
        }

        /// <summary>
        /// Redisplays every working value, showing each microsecond value in the largest unit that
        /// divides it exactly. It leaves initInProgress false on return, whatever it was before.
        /// </summary>
        private void Populate()
        {
            initInProgress = true;
            // FindStringExact returns -1 when no item matches, which clears the selection rather
            // than throwing.
            this.comboBoxTestPhaseTimer.SelectedIndex = this.comboBoxTestPhaseTimer.FindStringExact(settingsInternal.CommonPhaseTiming.TestPhaseTimer.ToString());
            TimeInfo timeInformation = GetTimeInfo(settingsInternal.CommonPhaseTiming.TestPhaseRecordingDuration);
            this.comboBoxTestPhaseDurationUnit.SelectedIndex = this.comboBoxTestPhaseDurationUnit.FindStringExact(timeInformation.Unit.ToString());
            // Goes through SetNudValueSafe because a stored value may fall outside the 1 to 1000
            // range set in InitializeControls. For example, 1500 s is shown as 25 min, but 1001 s
            // stays 1001 s and exceeds the range.
            SetNudValueSafe(numericUpDownTestPhaseDuration, timeInformation.Time);

            // Checked means the analysis is limited to a segment; unchecked means it covers the
            // full recording phase.
            this.checkBoxUseAnalysisPhase.Checked = settingsInternal.CommonPhaseTiming.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment;
            timeInformation = GetTimeInfo(settingsInternal.CommonPhaseTiming.TestPhaseAnalysisStart);
            this.comboBoxAnalysisPhaseStartUnit.SelectedIndex = this.comboBoxAnalysisPhaseStartUnit.FindStringExact(timeInformation.Unit.ToString());
            SetNudValueSafe(this.nudAnalysisPhaseStart, timeInformation.Time);
            timeInformation = GetTimeInfo(settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration);
            this.comboBoxAnalysisPhaseDurationUnit.SelectedIndex = this.comboBoxAnalysisPhaseDurationUnit.FindStringExact(timeInformation.Unit.ToString());
            SetNudValueSafe(this.nudAnalysisPhaseDuration, (long)timeInformation.Time);

            this.checkBoxWashIn.Checked = settingsInternal.CommonPhaseTiming.HasWashInPhase;
            this.comboBoxWashInTimer.SelectedIndex = this.comboBoxTestPhaseTimer.FindStringExact(settingsInternal.CommonPhaseTiming.WashInTimer.ToString());
            timeInformation = GetTimeInfo(settingsInternal.CommonPhaseTiming.WashInDuration);
            this.comboBoxWashInDurationUnit.SelectedIndex = this.comboBoxWashInDurationUnit.FindStringExact(timeInformation.Unit.ToString());
            SetNudValueSafe(numericUpDownWashInDuration, timeInformation.Time);

            // FindString matches by prefix rather than exactly, against the display strings from
            // GetPipetPhaseString.
            comboBoxPipetPhase.SelectedIndex = comboBoxPipetPhase.FindString(GetPipetPhaseString(settingsInternal.CommonPhaseTiming.PipetPhase));
            initInProgress = false;
        }

        /// <summary>
        /// Converts microseconds to whole seconds, dropping any fraction, then picks the largest
        /// unit that divides the seconds exactly. Example: 7,200,000,000 µs is 7200 s, and 7200 %
        /// 3600 == 0, so the result is 2 h. 90,000,000 µs is 90 s, which neither 3600 nor 60
        /// divides, so the result stays 90 s.
        /// </summary>
        private TimeInfo GetTimeInfo(long timeInMicroSeconds)
        {
            var time = (long)(timeInMicroSeconds * 0.000001);
            enTimerUnit unit;
            // The time > 0 test keeps zero in seconds instead of reporting it as 0 h.
            if (time % 3600 == 0 && time > 0)
            {
                time = time / 3600;
                unit = enTimerUnit.h;
            }
            else
            {
                if (time % 60 == 0 && time > 0)
                {
                    time = time / 60;
                    unit = enTimerUnit.min;
                }
                else
                {
                    unit = enTimerUnit.s;
                }
            }
            return new TimeInfo(time, unit);
        }

        /// <summary>
        /// Expresses the time in a given unit with integer division, dropping the remainder: 90 s
        /// in min gives 1. Used where the shown unit of one field must not jump while the other
        /// field is corrected.
        /// </summary>
        private TimeInfo GetTimeInfoKeepUnit(long timeInMicroSeconds, enTimerUnit timerUnit)
        {
            var time = (long)(timeInMicroSeconds * 0.000001);
            switch (timerUnit)
            {
                case enTimerUnit.s:
                    break;
                case enTimerUnit.min:
                    time = time / 60;
                    break;
                case enTimerUnit.h:
                    time = time / 3600;
                    break;
                default:
                    // Reachable only for a value outside the three enTimerUnit members.
                    throw new ArgumentOutOfRangeException(nameof(timerUnit));
            }

            return new TimeInfo(time, timerUnit);
        }

        /// <summary>
        /// Refreshes the analysis fields after the start was edited and the duration corrected. The
        /// start keeps the unit the user selected, while GetTimeInfo chooses the duration's unit
        /// afresh.
        /// </summary>
        private void PopulateAnalysisAdjustDurationUnit()
        {
            initInProgress = true;
            this.checkBoxUseAnalysisPhase.Checked = settingsInternal.CommonPhaseTiming.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment;
            // Reads the unit from the combo box text, which holds the enum member name because the
            // items are enum values.
            var comboBoxUnit = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), this.comboBoxAnalysisPhaseStartUnit.Text);
            var timeInformation = GetTimeInfoKeepUnit(settingsInternal.CommonPhaseTiming.TestPhaseAnalysisStart, comboBoxUnit);
            SetNudValueSafe(this.nudAnalysisPhaseStart, timeInformation.Time);
            timeInformation = GetTimeInfo(settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration);
            this.comboBoxAnalysisPhaseDurationUnit.SelectedIndex = this.comboBoxAnalysisPhaseDurationUnit.FindStringExact(timeInformation.Unit.ToString());
            SetNudValueSafe(this.nudAnalysisPhaseDuration, timeInformation.Time);
            initInProgress = false;
        }

        /// <summary>
        /// Mirror of PopulateAnalysisAdjustDurationUnit for when the duration was edited and the
        /// start moved: the duration keeps its selected unit and the start gets a new one.
        /// </summary>
        private void PopulateAnalysisAdjustStartUnit()
        {
            initInProgress = true;
            this.checkBoxUseAnalysisPhase.Checked = settingsInternal.CommonPhaseTiming.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment;
            var comboBoxUnit = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), this.comboBoxAnalysisPhaseDurationUnit.Text);
            var timeInformation = GetTimeInfoKeepUnit(settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration, comboBoxUnit);
            SetNudValueSafe(this.nudAnalysisPhaseDuration, timeInformation.Time);
            timeInformation = GetTimeInfo(settingsInternal.CommonPhaseTiming.TestPhaseAnalysisStart);
            this.comboBoxAnalysisPhaseStartUnit.SelectedIndex = this.comboBoxAnalysisPhaseStartUnit.FindStringExact(timeInformation.Unit.ToString());
            SetNudValueSafe(this.nudAnalysisPhaseStart, timeInformation.Time);
            initInProgress = false;
        }

        /// <summary>
        /// NumericUpDown.Value throws when set outside Minimum and Maximum, so the range is widened
        /// first. The widened limit stays, so the user can later step up to it as well. Callers set
        /// initInProgress first, because assigning Value raises ValueChanged.
        /// </summary>
        private void SetNudValueSafe(NumericUpDown nud, long value)
        {
            if (value > nud.Maximum)
            {
                nud.Maximum = value;
            }

            if (value < nud.Minimum)
            {
                nud.Minimum = value;
            }

            nud.Value = value;
        }

        /// <summary>
        /// Locks or unlocks the editable controls. The flag is kept so that later re-evaluations
        /// from the handlers stay in the same mode.
        /// </summary>
        public void EnableControls(bool enable)
        {
            enabled = enable;

            if (enabled)
            {
                EnableControlsInternal();
            }
            else
            {
                DisableControlsInternal();
            }
        }

        /// <summary>
        /// Locked mode turns every edit control off, except in replay mode: the analysis-segment
        /// check box, its fields while it is checked, and OK. The duration labels and the wash-in
        /// timer label stay enabled so their text remains readable.
        /// </summary>
        private void DisableControlsInternal()
        {
            this.labelTestPhaseDuration.Enabled = true;
            this.numericUpDownTestPhaseDuration.Enabled = false;
            this.comboBoxTestPhaseDurationUnit.Enabled = false;

            this.checkBoxUseAnalysisPhase.Enabled = isReplayMode;
            // Analysis labels follow the check box even outside replay mode, so they still show
            // whether a segment is set.
            this.labelAnalysisPhaseStart.Enabled = this.checkBoxUseAnalysisPhase.Checked;
            this.labelAnalysisPhaseDuration.Enabled = this.checkBoxUseAnalysisPhase.Checked;
            this.nudAnalysisPhaseStart.Enabled = isReplayMode && this.checkBoxUseAnalysisPhase.Checked;
            this.nudAnalysisPhaseDuration.Enabled = isReplayMode && this.checkBoxUseAnalysisPhase.Checked;
            this.comboBoxAnalysisPhaseStartUnit.Enabled = isReplayMode && this.checkBoxUseAnalysisPhase.Checked;
            this.comboBoxAnalysisPhaseDurationUnit.Enabled = isReplayMode && this.checkBoxUseAnalysisPhase.Checked;

            this.checkBoxWashIn.Enabled = false;
            this.labelWashInTimer.Enabled = true;
            this.comboBoxWashInTimer.Enabled = false;
            this.labelWashInDuration.Enabled = true;
            this.numericUpDownWashInDuration.Enabled = false;
            this.comboBoxWashInDurationUnit.Enabled = false;

            this.comboBoxTestPhaseTimer.Enabled = false;
            // OK works only in replay mode here, so in the locked state outside replay mode the
            // dialog can only be cancelled.
            this.buttonOK.Enabled = isReplayMode;
            comboBoxPipetPhase.Enabled = false;
        }

        /// <summary>
        /// Most rules here read the working settings, not the combo boxes, so a handler must store
        /// its change in settingsInternal before calling EnableControls. The analysis fields
        /// instead follow the check box state directly.
        /// </summary>
        private void EnableControlsInternal()
        {
            // The duration fields only matter when the recording phase is timer-controlled; with
            // Manual they are greyed out.
            this.labelTestPhaseDuration.Enabled = settingsInternal.CommonPhaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.Timer;
            this.numericUpDownTestPhaseDuration.Enabled = settingsInternal.CommonPhaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.Timer;
            this.comboBoxTestPhaseDurationUnit.Enabled = settingsInternal.CommonPhaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.Timer;

            this.checkBoxUseAnalysisPhase.Enabled = true;
            this.labelAnalysisPhaseStart.Enabled = this.checkBoxUseAnalysisPhase.Checked;
            this.labelAnalysisPhaseDuration.Enabled = this.checkBoxUseAnalysisPhase.Checked;
            this.nudAnalysisPhaseStart.Enabled = this.checkBoxUseAnalysisPhase.Checked;
            this.nudAnalysisPhaseDuration.Enabled = this.checkBoxUseAnalysisPhase.Checked;
            this.comboBoxAnalysisPhaseStartUnit.Enabled = this.checkBoxUseAnalysisPhase.Checked;
            this.comboBoxAnalysisPhaseDurationUnit.Enabled = this.checkBoxUseAnalysisPhase.Checked;

            this.checkBoxWashIn.Enabled = true;
            this.labelWashInTimer.Enabled = settingsInternal.CommonPhaseTiming.HasWashInPhase;
            this.comboBoxWashInTimer.Enabled = settingsInternal.CommonPhaseTiming.HasWashInPhase;
            // Editing the wash-in duration needs both a wash-in phase and timer mode; with Manual
            // timing it stays off even when wash-in is on.
            if (settingsInternal.CommonPhaseTiming.WashInTimer == ExperimentSettings.enPhaseTimer.Timer)
            {
                this.labelWashInDuration.Enabled = settingsInternal.CommonPhaseTiming.HasWashInPhase;
                this.numericUpDownWashInDuration.Enabled = settingsInternal.CommonPhaseTiming.HasWashInPhase;
                this.comboBoxWashInDurationUnit.Enabled = settingsInternal.CommonPhaseTiming.HasWashInPhase;
            }
            else
            {
                this.labelWashInDuration.Enabled = false;
                this.numericUpDownWashInDuration.Enabled = false;
                this.comboBoxWashInDurationUnit.Enabled = false;
            }

            this.comboBoxTestPhaseTimer.Enabled = true;
            this.buttonOK.Enabled = true;
            comboBoxPipetPhase.Enabled = true;
        }

        /// <summary>
        /// Stores the wash-in switch and re-evaluates which wash-in fields can be edited.
        /// </summary>
        private void OnCheckBoxWashInCheckedChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }
            settingsInternal.CommonPhaseTiming.HasWashInPhase = checkBoxWashIn.Checked;
            EnableControls(enabled);
        }

        private void OnComboBoxWashInTimerSelectedIndexChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }

            // The selected item's text is parsed back to the enum. Any exception, such as one from
            // having no selection, is swallowed and leaves the setting unchanged.
            try
            {
                var comboBoxValue = (ExperimentSettings.enPhaseTimer)Enum.Parse(typeof(ExperimentSettings.enPhaseTimer), this.comboBoxWashInTimer.SelectedItem.ToString());
                settingsInternal.CommonPhaseTiming.WashInTimer = comboBoxValue;
                EnableControls(enabled);
            }
            catch (Exception)
            { }
        }

        private void OnComboBoxPipetPhaseSelectedIndexChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }

            try
            {
                // Turns the display string back into the enum; an unknown string makes
                // GetPipetPhase throw inside the try, and the exception is ignored.
                var pipetPhase = GetPipetPhase(comboBoxPipetPhase.SelectedItem.ToString());
                settingsInternal.CommonPhaseTiming.PipetPhase = pipetPhase;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The value handler and the unit handler both call SetWashInDuration, so the stored
        /// duration is always recomputed from the pair as shown.
        /// </summary>
        private void OnNumericUpDownWashInDurationValueChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }
            SetWashInDuration();
        }

        private void OnComboBoxWashInDurationUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }
            SetWashInDuration();
       }

        /// <summary>
        /// Stores value times unit as microseconds: 2 with min gives 2 × 60 × 1,000,000 =
        /// 120,000,000. The wash-in duration does not bear on the analysis segment, so no clamping
        /// follows.
        /// </summary>
        private void SetWashInDuration()
        {
            try
            {
                var value = (long)numericUpDownWashInDuration.Value;
                var comboBoxValue = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), this.comboBoxWashInDurationUnit.SelectedItem.ToString());
                switch (comboBoxValue)
                {
                    case enTimerUnit.s:
                        settingsInternal.CommonPhaseTiming.WashInDuration = value * 1000000;
                        break;
                    case enTimerUnit.min:
                        settingsInternal.CommonPhaseTiming.WashInDuration = value * 60 * 1000000;
                        break;
                    case enTimerUnit.h:
                        settingsInternal.CommonPhaseTiming.WashInDuration = value * 3600 * 1000000;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Stores the timer mode and re-evaluates whether the recording duration fields can be
        /// edited.
        /// </summary>
        private void OnComboBoxTestPhaseTimerSelectedIndexChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }
            try
            {
                var comboBoxValue = (ExperimentSettings.enPhaseTimer)Enum.Parse(typeof(ExperimentSettings.enPhaseTimer), this.comboBoxTestPhaseTimer.SelectedItem.ToString());
                settingsInternal.CommonPhaseTiming.TestPhaseTimer = comboBoxValue;
                EnableControls(enabled);
              }
            catch (Exception)
            { }
        }

        /// <summary>
        /// A shorter recording phase may no longer hold the analysis segment. After storing the new
        /// duration, the segment's start is moved earlier to fit, or the segment is reset.
        /// </summary>
        private void OnNumericUpDownTestPhaseDurationValueChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }
            SetTestPhaseDuration();
            UpdateAnalysisPhaseSettingsAdjustStart();
        }

        private void OnComboBoxTestPhaseDurationUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }
            SetTestPhaseDuration();
            UpdateAnalysisPhaseSettingsAdjustStart();
        }

        /// <summary>
        /// Same microsecond conversion as SetWashInDuration. At the default maximum of 1000 h this
        /// is 3,600,000,000,000 µs, well within a long.
        /// </summary>
        private void SetTestPhaseDuration()
        {
            try
            {
                var value = (long)numericUpDownTestPhaseDuration.Value;
                var comboBoxValue = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), this.comboBoxTestPhaseDurationUnit.SelectedItem.ToString());
                switch (comboBoxValue)
                {
                    case enTimerUnit.s:
                        settingsInternal.CommonPhaseTiming.TestPhaseRecordingDuration = value * 1000000;
                        break;
                    case enTimerUnit.min:
                        settingsInternal.CommonPhaseTiming.TestPhaseRecordingDuration = value * 60 * 1000000;
                        break;
                    case enTimerUnit.h:
                        settingsInternal.CommonPhaseTiming.TestPhaseRecordingDuration = value * 3600 * 1000000;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Writes back before the event is raised; the form closes only after the subscribers have
        /// run.
        /// </summary>
        private void OnButtonOkClick(object sender, EventArgs e)
        {
            CopyParameters(settingsInternal, settingsExternal);
            // Setting DialogResult lets a caller that used ShowDialog see OK.
            DialogResult = DialogResult.OK;
            if (EvtSettingModified != null)
            {
                EvtSettingModified(this, new EventArgs());
            }
            this.Close();
        }

        /// <summary>
        /// Only sets the result and closes; the caller's settings are never written, so all edits
        /// are dropped.
        /// </summary>
        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Editing the start keeps the start the user chose and shortens the duration if the
        /// segment then runs past the recording phase.
        /// </summary>
        private void OnComboBoxAnalysisPhaseStartUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }
            SetAnalysisStart();
            UpdateAnalysisPhaseSettingsAdjustDuration();
        }

        private void OnNudAnalysisPhaseStartValueChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }
            SetAnalysisStart();
            UpdateAnalysisPhaseSettingsAdjustDuration();
        }

        private void SetAnalysisStart()
        {
            try
            {
                var value = (long)nudAnalysisPhaseStart.Value;
                var comboBoxValue = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), this.comboBoxAnalysisPhaseStartUnit.SelectedItem.ToString());
                switch (comboBoxValue)
                {
                    case enTimerUnit.s:
                        settingsInternal.CommonPhaseTiming.TestPhaseAnalysisStart = value * 1000000;
                        break;
                    case enTimerUnit.min:
                        settingsInternal.CommonPhaseTiming.TestPhaseAnalysisStart = value * 60 * 1000000;
                        break;
                    case enTimerUnit.h:
                        settingsInternal.CommonPhaseTiming.TestPhaseAnalysisStart = value * 3600 * 1000000;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// True only when three things hold: a segment is in use, the recording phase is
        /// timer-controlled (with Manual there is no fixed end), and start plus duration passes the
        /// recording duration. Example: start 50 s, duration 20 s and recording 60 s give 70 s &gt;
        /// 60 s.
        /// </summary>
        private bool AnalysisPhaseExceedsTestPhase()
        {
            return settingsInternal.CommonPhaseTiming.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment &&
                   settingsInternal.CommonPhaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.Timer &&
                   settingsInternal.CommonPhaseTiming.TestPhaseAnalysisStart + settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration > settingsInternal.CommonPhaseTiming.TestPhaseRecordingDuration;
        }

        /// <summary>
        /// Fits the segment by moving its start; used after the recording duration or the analysis
        /// duration changed. Example: recording 60 s, duration 20 s and start 50 s give a new start
        /// of 40 s. If the duration alone is longer than the recording, the segment becomes the
        /// whole recording phase.
        /// </summary>
        private void UpdateAnalysisPhaseSettingsAdjustStart()
        {
            if (AnalysisPhaseExceedsTestPhase())
            {
                if (settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration <= settingsInternal.CommonPhaseTiming.TestPhaseRecordingDuration)
                {
                    settingsInternal.CommonPhaseTiming.TestPhaseAnalysisStart = settingsInternal.CommonPhaseTiming.TestPhaseRecordingDuration - settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration;
                    // Only the start changed, so the narrow refresh keeps the duration's unit and
                    // picks the start's unit again.
                    PopulateAnalysisAdjustStartUnit();
                }
                else
                {
                    settingsInternal.CommonPhaseTiming.TestPhaseAnalysisStart = 0;
                    settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration = settingsInternal.CommonPhaseTiming.TestPhaseRecordingDuration;
                    // Both values changed, so every field is redisplayed.
                    Populate();
                }
            }
        }

        /// <summary>
        /// Fits the segment by shortening its duration; used after the start changed. The user's
        /// start is kept unless the remaining duration would fall below the floor that
        /// Branelor.Tools.Convert.Time gives for "1 s".
        /// </summary>
        private void UpdateAnalysisPhaseSettingsAdjustDuration()
        {
            if (AnalysisPhaseExceedsTestPhase())
            {
                if (settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration <= settingsInternal.CommonPhaseTiming.TestPhaseRecordingDuration)
                {
                    // Example: recording 60 s and start 50 s give a duration of 10 s.
                    settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration = settingsInternal.CommonPhaseTiming.TestPhaseRecordingDuration - settingsInternal.CommonPhaseTiming.TestPhaseAnalysisStart;
                    if (settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration < Branelor.Tools.Convert.Time("1 s"))
                    {
                        // When the start is at or past the recording end, the remaining duration
                        // is zero or negative. It is raised to the floor and the start pulled back
                        // by that amount, so the segment ends exactly at the recording end.
                        settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration = Math.Max(settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration, Branelor.Tools.Convert.Time("1 s"));
                        settingsInternal.CommonPhaseTiming.TestPhaseAnalysisStart = settingsInternal.CommonPhaseTiming.TestPhaseRecordingDuration - settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration;
                        Populate();
                    }
                    else
                    {
                        PopulateAnalysisAdjustDurationUnit();
                    }
                }
                else
                {
                    settingsInternal.CommonPhaseTiming.TestPhaseAnalysisStart = 0;
                    settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration = settingsInternal.CommonPhaseTiming.TestPhaseRecordingDuration;
                    // The duration alone already exceeds the recording phase, so the segment is
                    // reset to cover the whole recording phase.
                    Populate();
                }
            }
        }

        /// <summary>
        /// Checked means a segment. Turning it on clamps the stored segment at once, because
        /// changes to the recording duration do not clamp it while analysis covers the full phase.
        /// </summary>
        private void OnCheckBoxAnalyzeFullRecordingPhaseCheckedChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }

            settingsInternal.CommonPhaseTiming.AnalysisInTestPhase = checkBoxUseAnalysisPhase.Checked ? ExperimentSettings.enAnalysisInTestPhase.Segment : ExperimentSettings.enAnalysisInTestPhase.Full;
            if (checkBoxUseAnalysisPhase.Checked)
            {
                UpdateAnalysisPhaseSettingsAdjustStart();
            }

            // Re-evaluated after the clamp so the segment fields follow the new check state.
            EnableControls(enabled);
        }

        /// <summary>
        /// Editing the duration keeps the duration and moves the start instead.
        /// </summary>
        private void OnComboBoxAnalysisPhaseDurationUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }
            SetAnalysisDuration();
            UpdateAnalysisPhaseSettingsAdjustStart();
        }

        private void OnNudAnalysisPhaseDurationValueChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }
            SetAnalysisDuration();
            UpdateAnalysisPhaseSettingsAdjustStart();
        }

        /// <summary>
        /// Same microsecond conversion as the other setters, here for the analysis duration.
        /// </summary>
        private void SetAnalysisDuration()
        {
            try
            {
                var value = (long)nudAnalysisPhaseDuration.Value;
                var comboBoxValue = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), this.comboBoxAnalysisPhaseDurationUnit.SelectedItem.ToString());
                switch (comboBoxValue)
                {
                    case enTimerUnit.s:
                        settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration = value * 1000000;
                        break;
                    case enTimerUnit.min:
                        settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration = value * 60 * 1000000;
                        break;
                    case enTimerUnit.h:
                        settingsInternal.CommonPhaseTiming.TestPhaseAnalysisDuration = value * 3600 * 1000000;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Display text for each pipet mode; it must match the strings GetPipetPhase accepts.
        /// </summary>
        private string GetPipetPhaseString(ExperimentSettings.enPipetPhase phase)
        {
            switch (phase)
            {
                case ExperimentSettings.enPipetPhase.Common:
                    return "Common";
                case ExperimentSettings.enPipetPhase.PerRegion:
                    return "Per Region";
            }

            // Reached only for an enum value outside the two handled members.
            throw new ArgumentOutOfRangeException(nameof(phase), phase, null);
        }

        /// <summary>
        /// Inverse of GetPipetPhaseString; the input is the text of a combo item.
        /// </summary>
        private ExperimentSettings.enPipetPhase GetPipetPhase(string phaseString)
        {
            switch (phaseString)
            {
                case "Common":
                    return ExperimentSettings.enPipetPhase.Common;
                case "Per Region":
                    return ExperimentSettings.enPipetPhase.PerRegion;
            }

            throw new ArgumentOutOfRangeException(nameof(phaseString), phaseString, null);
        }

        /// <summary>
        /// Immutable pair of a whole number and its unit, as shown in a value field and its unit
        /// box.
        /// </summary>
        private struct TimeInfo
        {
            public TimeInfo(long time, enTimerUnit unit) : this()
            {
                Time = time;
                Unit = unit;
            }

            public long Time { get; }
            public enTimerUnit Unit { get; }
        }

        /// <summary>
        /// The member names are the text shown in the unit boxes and are parsed back with
        /// Enum.Parse, so renaming a member changes both.
        /// </summary>
        private enum enTimerUnit
        {
            s,
            min,
            h
        }
    }
}
