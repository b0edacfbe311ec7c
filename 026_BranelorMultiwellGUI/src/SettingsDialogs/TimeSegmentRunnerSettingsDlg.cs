/*
 * Edits the analysis segment settings of the TimeSegment instrument: a mode combo picks full
 * recording, a common start/duration segment, or a per-dose table, and shows the matching group
 * box. Values flow one way from the view model through Populate into the controls, and back from
 * each user edit to the view model, which may adjust start and duration by ref before they are
 * written back. The userAction flag is the shared state that tells the two directions apart: it is
 * cleared while code writes to controls so that the change events raised by those writes do not
 * feed back into the view model. Typed but uncommitted NumericUpDown text is tracked so the host
 * can flush it through ProcessPendingNumericUpDownChanges.
 */
using System;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings.RawData;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// A user interface to set Multiwell Runtime settings of instrument type TimeSegment.
    /// </summary>
    public partial class TimeSegmentRunnerSettingsDlg : UserControl, IRunnerSettingsDlg
    {
        /// <summary>
        /// True only while edits come from the user; the constructor, Populate and the Set helpers
        /// turn it off around programmatic writes, and the handlers that pass values to the view
        /// model return early while it is false.
        /// </summary>
        private bool userAction = false;

        /// <summary>
        /// Created once in the constructor; its EvtPopulate event is the only path that reloads the
        /// controls.
        /// </summary>
        internal TimeSegmentRunnerSettingsViewModel ViewModel { get; }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSegmentRunnerSettingsDlg"/> class.
        /// </summary>
        public TimeSegmentRunnerSettingsDlg()
        {
            InitializeComponent();

            ViewModel = new TimeSegmentRunnerSettingsViewModel();
            // Populate runs only for events whose instrument is TimeSegment.
            ViewModel.EvtPopulate += OnPopulate;

            dataGridViewDoses.EditingControlShowing += OnEditingControlShowing;

            // The unit combos and grid columns are filled with the flag off, so the events they
            // raise are ignored.
            userAction = false;
            InitializeCommonSegment();
            InitializeCustomSegment();
            userAction = true;
        }

        /// <summary>
        /// The grid reuses one editing control across cells, so the handler is detached first to
        /// keep it from being attached twice; it is attached again only for the Start (1) and
        /// Duration (3) text columns.
        /// </summary>
        private void OnEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            e.Control.KeyPress -= OnTextBoxKeyPress;
            if (dataGridViewDoses.CurrentCell.ColumnIndex == 1 || dataGridViewDoses.CurrentCell.ColumnIndex == 3) {
                if (e.Control is TextBox textBox) {
                    textBox.KeyPress += OnTextBoxKeyPress;
                }
            }
        }

        /// <summary>
        /// Non-digit, non-control keys are rejected; after that the key is marked handled once the
        /// box already holds six or more characters, which keeps typed times to six characters (at
        /// most 999999).
        /// </summary>
        private void OnTextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar)) {
                e.Handled = true;
                return;
            }

            if (sender is TextBox textBox) {
                e.Handled = textBox.TextLength >= 6;
            }
        }

        /// <summary>
        /// Item order s, min, h matches the unit list of the grid columns; the item text must equal
        /// enTimerUnit names because ProcessCommonStartDurationResult parses it with Enum.Parse.
        /// </summary>
        private void InitializeCommonSegment()
        {
            comboBoxAnalysisPhaseStartUnit.Items.Add(enTimerUnit.s);
            comboBoxAnalysisPhaseStartUnit.Items.Add(enTimerUnit.min);
            comboBoxAnalysisPhaseStartUnit.Items.Add(enTimerUnit.h);
            nudAnalysisPhaseStart.Minimum = 0;
            nudAnalysisPhaseStart.Maximum = 1000;
            nudAnalysisPhaseStart.Increment = 1;

            comboBoxAnalysisPhaseDurationUnit.Items.Add(enTimerUnit.s);
            comboBoxAnalysisPhaseDurationUnit.Items.Add(enTimerUnit.min);
            comboBoxAnalysisPhaseDurationUnit.Items.Add(enTimerUnit.h);
            // Duration starts at 1 rather than 0, so a common segment cannot be given zero length
            // through the spin box.
            nudAnalysisPhaseDuration.Minimum = 1;
            nudAnalysisPhaseDuration.Maximum = 1000;
            nudAnalysisPhaseDuration.Increment = 1;
        }

        /// <summary>
        /// The column order fixed here (0 Dose, 1 Start, 2 Unit, 3 Duration, 4 Unit) is assumed by
        /// index everywhere else; GetTimeFromCells reads the unit from the column right after each
        /// time.
        /// </summary>
        private void InitializeCustomSegment()
        {
            dataGridViewDoses.AutoGenerateColumns = false;

            DataGridViewTextBoxColumn columnDoseIDs = new DataGridViewTextBoxColumn();
            columnDoseIDs.HeaderText = @"Dose";
            columnDoseIDs.ReadOnly = true;

            DataGridViewTextBoxColumn columnStartTimes = new DataGridViewTextBoxColumn();
            columnStartTimes.HeaderText = @"Start";
            // The strings must match enTimerUnit.ToString(), since PopulateCustomSegment and
            // SetGridRow write those names into combo cells, and a combo cell value must exist in
            // its data source.
            var unitList = new System.Collections.Generic.List<string> {"s", "min", "h"};
            DataGridViewComboBoxColumn columnStartUnits = new DataGridViewComboBoxColumn();
            columnStartUnits.DataSource = unitList;
            columnStartUnits.HeaderText = @"Unit";

            DataGridViewTextBoxColumn columnDurationTimes = new DataGridViewTextBoxColumn();
            columnDurationTimes.HeaderText = @"Duration";
            DataGridViewComboBoxColumn columnDurationUnits = new DataGridViewComboBoxColumn();
            columnDurationUnits.DataSource = unitList;
            columnDurationUnits.HeaderText = @"Unit";

            dataGridViewDoses.Columns.AddRange(
                new DataGridViewColumn[] {columnDoseIDs, columnStartTimes, columnStartUnits, columnDurationTimes, columnDurationUnits});

            dataGridViewDoses.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridViewDoses.RowHeadersVisible = false;

            dataGridViewDoses.CellValueChanged += OnCellValueChanged;
        }

        private void OnPopulate(object sender, ViewModels.BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            if (e.Instrument == Settings.enAnalysisInstrument.TimeSegment) {
                Populate();
            }
        }

        /// <summary>
        /// Rebuilds every control from the view model with the flag off, so none of the handlers
        /// fired by these writes reaches the view model except the mode handler's
        /// ProcessSegmentModeResult call.
        /// </summary>
        private void Populate()
        {
            userAction = false;

            var mode = ViewModel.GetSegmentMode();
            // The Count checks make adding or removing the fourth "Custom" item idempotent across
            // repeated populates.
            if (!ViewModel.IsCustomAllowed()) {
                if (comboBoxAnalysisMode.Items.Count == 4) {
                    comboBoxAnalysisMode.Items.RemoveAt(3);
                }
            }
            else {
                if (comboBoxAnalysisMode.Items.Count == 3) {
                    comboBoxAnalysisMode.Items.Add("Custom Analysis Segments");
                }
            }

            // The enum value is used directly as the item index, matching the mapping in
            // ReadSegmentMode; a null mode, or Custom when custom is not allowed (index 3 is then
            // gone), gives -1, no selection.
            comboBoxAnalysisMode.SelectedIndex = mode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment && !ViewModel.IsCustomAllowed()
                ? -1
                : (int?)mode ?? -1;

            labelAnalysisPhaseStart.Text = Converter.TimeSegmentRunnerSettingsConverter.SegmentModeToPhaseString(ViewModel.GetSegmentMode());

            // Both panels are filled whatever the mode, so switching the mode later shows current
            // values.
            PopulateCommonSegment();
            PopulateCustomSegment();

            userAction = true;
        }

        private void PopulateCustomSegment()
        {
            dataGridViewDoses.Rows.Clear();
            foreach ((var doseId, var start, var duration) in ViewModel.GetCustomRows()) {
                // Each row is cloned from the template and given cells in column order, dose id
                // first, then the time and unit strings for start and duration.
                var row = (DataGridViewRow)dataGridViewDoses.RowTemplate.Clone();

                row.CreateCells(dataGridViewDoses,
                    doseId,
                    start.Time.ToString(),
                    start.Unit.ToString(),
                    duration.Time.ToString(),
                    duration.Unit.ToString());

                dataGridViewDoses.Rows.Add(row);
            }
        }

        private void PopulateCommonSegment()
        {
            (TimeInfo? start, TimeInfo? duration) = ViewModel.GetStartDurationCommon();

            // A missing start or duration blanks the spin box and disables it, matching the unit
            // handlers, which enable the box only when a unit is chosen.
            if (start != null) {
                nudAnalysisPhaseStart.SafeSetValue(start.Value.Time);
                comboBoxAnalysisPhaseStartUnit.SetSelection(start.Value.Unit.ToString());
                nudAnalysisPhaseStart.Enabled = true;
            }
            else {
                nudAnalysisPhaseStart.Text = string.Empty;
                comboBoxAnalysisPhaseStartUnit.SetSelection(null);
                nudAnalysisPhaseStart.Enabled = false;
            }

            if (duration != null) {
                nudAnalysisPhaseDuration.SafeSetValue(duration.Value.Time);
                comboBoxAnalysisPhaseDurationUnit.SetSelection(duration.Value.Unit.ToString());
                nudAnalysisPhaseDuration.Enabled = true;
            }
            else {
                nudAnalysisPhaseDuration.Text = string.Empty;
                comboBoxAnalysisPhaseDurationUnit.SetSelection(null);
                nudAnalysisPhaseDuration.Enabled = false;
            }
        }

        /// <summary>
        /// Writes made by Populate or SetGridRow arrive with the flag off and are skipped, which
        /// stops validation from re-entering itself.
        /// </summary>
        private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (!userAction) {
                return;
            }

            ValidateDataGridRow(e.RowIndex, e.ColumnIndex);
        }

        /// <summary>
        /// The last argument is true when the start time or start unit (columns 1 or 2) was edited,
        /// and false for the duration columns; the view model may change either value by ref, and
        /// the result is written back to the row.
        /// </summary>
        private void ValidateDataGridRow(int rowIndex, int modifiedColumn)
        {
            long? start = GetTimeFromCells(rowIndex, 1);
            long? duration = GetTimeFromCells(rowIndex, 3);

            ViewModel.ValidateCustomEntry(rowIndex, ref start, ref duration, modifiedColumn == 1 || modifiedColumn == 2);

            SetGridRow(rowIndex, start, duration);
        }

        /// <summary>
        /// An empty time cell counts as "0", but an empty unit cell yields null: for example time
        /// null and unit "min" passes ("0", "min") to TimeInfo.GetTime, while time "5" with no unit
        /// gives null.
        /// </summary>
        private long? GetTimeFromCells(int rowIndex, int cellIndex)
        {
            string timeString = dataGridViewDoses.Rows[rowIndex].Cells[cellIndex].Value?.ToString() ?? "0";
            string unitString = dataGridViewDoses.Rows[rowIndex].Cells[cellIndex + 1].Value?.ToString();

            return !string.IsNullOrEmpty(unitString)
                ? TimeInfo.GetTime(timeString, unitString)
                : (long?)null;
        }

        /// <summary>
        /// The previous flag is saved and restored rather than set to true, so this also works
        /// while Populate has the flag off. Writing a null value clears the time cell, and writing
        /// a null value clears the unit cell. GetTimeFromCells treats an empty unit as no value.
        /// </summary>
        private void SetGridRow(int rowIndex, long? start, long? duration)
        {
            // GetTimeInfo converts the stored totals back into a time and unit pair, so the row
            // may show a different unit than the one typed.
            bool backup = userAction;
            userAction = false;
            TimeInfo? tiStart = start.HasValue
                ? TimeInfo.GetTimeInfo(start.Value)
                : (TimeInfo?)null;

            TimeInfo? tiDuration = duration.HasValue
                ? TimeInfo.GetTimeInfo(duration.Value)
                : (TimeInfo?)null;

            dataGridViewDoses.Rows[rowIndex].Cells[1].Value = tiStart.HasValue ? tiStart.Value.Time.ToString() : null;
            dataGridViewDoses.Rows[rowIndex].Cells[2].Value = tiStart.HasValue ? tiStart.Value.Unit.ToString() : null;

            dataGridViewDoses.Rows[rowIndex].Cells[3].Value = tiDuration.HasValue ? tiDuration.Value.Time.ToString() : null;
            dataGridViewDoses.Rows[rowIndex].Cells[4].Value = tiDuration.HasValue ? tiDuration.Value.Unit.ToString() : null;
            
            userAction = backup;
        }

        /// <summary>
        /// Hides both group boxes for no selection or Full, shows the common box for the two Common
        /// modes and the table for Custom, then hands the mode to the view model.
        /// </summary>
        private void OnComboBoxAnalysisModeSelectedIndexChanged(object sender, EventArgs e)
        {
            var mode = ReadSegmentMode();

            if (mode == null) {
                groupBoxCommonPhase.Visible = false;
                groupBoxCustomPhase.Visible = false;
            }
            else {
                switch (mode.Value) {
                    case TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.Full:
                        groupBoxCommonPhase.Visible = false;
                        groupBoxCustomPhase.Visible = false;
                        break;
                    case TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonStartSegment:
                    case TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment:
                        groupBoxCommonPhase.Visible = true;
                        groupBoxCustomPhase.Visible = false;
                        break;
                    case TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment:
                        groupBoxCommonPhase.Visible = false;
                        groupBoxCustomPhase.Visible = true;
                        break;
                    default:
                        break;
                }
            }

            ViewModel.ProcessSegmentModeResult(mode);

            // Entering a common mode pushes the current common values to the view model with
            // adjustDuration false; during Populate this returns early because the flag is off.
            if (mode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonStartSegment || mode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment) {
                ProcessCommonStartDurationResult(false);
            }
        }

        private TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode? ReadSegmentMode()
        {
            // With a DropDownList combo, empty Text means no item is selected, so -1 never reaches
            // the switch.
            if (string.IsNullOrEmpty(comboBoxAnalysisMode.Text)) {
                return null;
            }

            switch (comboBoxAnalysisMode.SelectedIndex) {
                case 0:
                    return TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.Full;
                case 1:
                    return TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonStartSegment;
                case 2:
                    return TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment;
                case 3:
                    return TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment;
                default:
                    // Only four items exist, so any other index throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnNumericUpDownValueChanged(object sender, EventArgs e)
        {
            ProcessNumericUpDownResult(sender);
        }

        /// <summary>
        /// Enter or Tab commits the typed value at once; any other key marks this box as holding
        /// uncommitted text.
        /// </summary>
        private void OnNumericUpDownKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r' || e.KeyChar == '\t') {
                ProcessNumericUpDownResult(sender);
            }
            else if (sender is NumericUpDown nud) { 
                nudWithUnprocessedKeyPresses = nud;
            }
        }

        /// <summary>
        /// The pending marker is cleared before processing so a later flush does not handle the
        /// same box twice.
        /// </summary>
        private void ProcessNumericUpDownResult(object sender)
        {
            if (sender == nudWithUnprocessedKeyPresses) {
                nudWithUnprocessedKeyPresses = null;
            }

            if (sender is NumericUpDown nud) {
                nud.InitializeState();

                // Common segments
                if (nud == nudAnalysisPhaseStart) {
                    ProcessCommonStartDurationResult(true);
                }
                else if (nud == nudAnalysisPhaseDuration) {
                    ProcessCommonStartDurationResult(false);
                }
            }
        }

        private void OnComboBoxAnalysisPhaseStartUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            // The spin box is usable only while a unit is chosen, since a time without a unit is
            // read as no value.
            nudAnalysisPhaseStart.Enabled = !string.IsNullOrEmpty(comboBoxAnalysisPhaseStartUnit.GetSelection());

            ProcessCommonStartDurationResult(true);
        }

        private void OnComboBoxAnalysisPhaseDurationUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            nudAnalysisPhaseDuration.Enabled = !string.IsNullOrEmpty(comboBoxAnalysisPhaseDurationUnit.GetSelection());

            ProcessCommonStartDurationResult(false);
        }

        /// <summary>
        /// Reads both common values from the controls, treating a blank unit as null, lets the view
        /// model validate or adjust them by ref, and writes both back only when the view model
        /// returns true.
        /// </summary>
        private void ProcessCommonStartDurationResult(bool adjustDuration)
        {
            if (!userAction) {
                return;
            }

            long? start = null;
            long? duration = null;
            if (!string.IsNullOrEmpty(comboBoxAnalysisPhaseStartUnit.Text)) {
                var timerUnit = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), comboBoxAnalysisPhaseStartUnit.Text);
                // The decimal spin value is cast to long, dropping any fraction before conversion
                // with the parsed unit.
                start = TimeInfo.GetTime((long)(nudAnalysisPhaseStart.Value), timerUnit);
            }

            if (!string.IsNullOrEmpty(comboBoxAnalysisPhaseDurationUnit.Text)) {
                var timerUnit = (enTimerUnit)Enum.Parse(typeof(enTimerUnit), comboBoxAnalysisPhaseDurationUnit.Text);
                duration = TimeInfo.GetTime((long)(nudAnalysisPhaseDuration.Value), timerUnit);
            }

            if (ViewModel.ProcessCommonStartDurationResult(ref start, ref duration, adjustDuration)) {
                SetCommonStart(start != null ? TimeInfo.GetTimeInfo(start.Value) : (TimeInfo?)null);
                SetCommonDuration(duration != null ? TimeInfo.GetTimeInfo(duration.Value) : (TimeInfo?)null);
            }
        }

        /// <summary>
        /// The previous flag is saved and restored so that the ValueChanged and
        /// SelectedIndexChanged events raised by these writes do not call
        /// ProcessCommonStartDurationResult again; a null value blanks the box and clears the unit.
        /// </summary>
        private void SetCommonStart(TimeInfo? timeInfo)
        {
            bool backup = userAction;
            userAction = false;

            if (timeInfo != null) {
                nudAnalysisPhaseStart.SafeSetValue(timeInfo.Value.Time);
                comboBoxAnalysisPhaseStartUnit.SetSelection(timeInfo.Value.Unit.ToString());
            }
            else {
                nudAnalysisPhaseStart.WriteUnitValue(null, string.Empty, -12);
                comboBoxAnalysisPhaseStartUnit.SetSelection(string.Empty);
            }

            userAction = backup;
        }

        /// <summary>
        /// Mirrors SetCommonStart for the duration controls, with the same save and restore of the
        /// flag.
        /// </summary>
        private void SetCommonDuration(TimeInfo? timeInfo)
        {
            bool backup = userAction;
            userAction = false;

            if (timeInfo != null) {
                nudAnalysisPhaseDuration.SafeSetValue(timeInfo.Value.Time);
                comboBoxAnalysisPhaseDurationUnit.SetSelection(timeInfo.Value.Unit.ToString());
            }
            else {
                nudAnalysisPhaseDuration.WriteUnitValue(null, string.Empty, -12);
                comboBoxAnalysisPhaseDurationUnit.SetSelection(string.Empty);
            }

            userAction = backup;
        }

        #endregion

        #region IRunnerSettingsDlg

        /// <summary>
        /// Explicit implementation that forwards to the control's own Enabled property.
        /// </summary>
        bool IRunnerSettingsDlg.Enabled { get => Enabled; set => Enabled = value; }

        public Control Control => this;

        /// <summary>
        /// Commits a value that was typed into a spin box but not yet confirmed by Enter, Tab or
        /// ValueChanged, so the view model receives it before the host relies on the settings.
        /// </summary>
        public void ProcessPendingNumericUpDownChanges()
        {
            if (nudWithUnprocessedKeyPresses != null) {
                ProcessNumericUpDownResult(nudWithUnprocessedKeyPresses);
            }
        }
        #endregion
    }
}
