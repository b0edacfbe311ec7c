/*
 * A user control that edits per-dose phase timings in a grid, one row per entry of a private
 * working copy of the experiment settings. Initialize copies the caller's settings into
 * settingsEdit, builds a consistent list of timings and fills one row for each. Each committed
 * cell change is read back through ReadOutRow into a fresh PhaseTimingSettings and applied through
 * a SchedulerSettingsCommand; when isUserAction is set, that command also goes into the undo/redo
 * history. After each change, the cells that depend on it are locked or unlocked, and locked cells
 * are greyed out or drawn blank. ReadOut copies the working copy back into the object given to
 * Initialize, and Initialize must run before UpdateCommonPhaseTimerInSettingsEdit or ReadOut,
 * because both dereference settingsEdit or settingsRef.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    ///     User interface to edit the phase tinings and to toggle pipet usage.
    /// </summary>
    public partial class SchedulerSettingsDlg : UserControl
    {
        /// <summary>
        /// Chooses between a three-item pipet combo (Disabled plus the Common and PerRegion
        /// strings) and a two-item Disabled/Enabled combo; CreateRowData uses the same flag to pick
        /// which text a row shows.
        /// </summary>
        private readonly bool showPipetOptions;

        /// <summary>
        /// Working copy created anew by each Initialize; grid row i edits PhaseTimings[i], and
        /// every handler indexes this list by row index.
        /// </summary>
        private ExperimentSettings settingsEdit;
        /// <summary>
        /// The caller's settings object; in this class it is written only by ReadOut.
        /// </summary>
        private ExperimentSettings settingsRef;
        private UndoRedo history;
        /// <summary>
        /// When true, OnCellValueChanged records an undoable command, and the lock handlers read
        /// the cell's EditedFormattedValue. When false (filling rows, undo, redo, copy), a changed
        /// cell is copied straight into settingsEdit and the lock handlers read the committed
        /// Value.
        /// </summary>
        private bool isUserAction = true;
        /// <summary>
        /// Set from the automaticHeadstageBoot argument of Initialize and applied each time a row
        /// is added or updated.
        /// </summary>
        private bool hideWarmupColumns;

        /// <summary>
        /// These indexes must match the order in which the constructor adds the columns, and they
        /// index the 13-slot array built by CreateRowData; for example, index 4 is the warmup
        /// timing combo, the fifth column added.
        /// </summary>
        private const int doseColumn = 0;
        private const int hasPipetColumn = 1;
        private const int hasWashInColumn = 2;
        private const int washInDurationColumn = 3;
        private const int warmupPhaseColumn = 4;
        private const int warmupPhaseDurationColumn = 5;
        private const int testPhaseRecordingColumn = 6;
        private const int testPhaseRecordingDurationColumn = 7;
        private const int testAnalysisPhaseColumn = 8;
        private const int testAnalysisPhaseStartColumn = 9;
        private const int testAnalysisPhaseDurationColumn = 10;
        private const int hasPauseColumn = 11;
        private const int pauseDurationColumn = 12;

        /// <summary>
        ///     Creates a new instance of the <see cref="SchedulerSettingsDlg" /> class.
        /// </summary>
        /// <param name="showPipetOptions">
        ///     <c>true</c>, if the pipet options should be shown in the setting dialog
        ///     (non-pipet systems have only the options enabled/disabled).
        /// </param>
        public SchedulerSettingsDlg(bool showPipetOptions)
        {
            this.showPipetOptions = showPipetOptions;

            InitializeComponent();

            // One history per control; Initialize clears it so undo never reaches timings from
            // earlier settings.
            history = new UndoRedo();

            // Column 0 holds the dose label: it is read-only and takes the leftover width, and
            // OnPhaseTimingReset reads the label back from it.
            var textColumn = new DataGridViewTextBoxColumn();
            textColumn.ReadOnly = true;
            textColumn.HeaderText = "Phase";
            textColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            textColumn.MinimumWidth = 100;
            textColumn.Width = 100;
            dataGridViewScheduler.Columns.Add(textColumn);

            // Use Pipet
            var comboBoxUsePipetColumn = new DataGridViewComboBoxColumn();
            comboBoxUsePipetColumn.HeaderText = "Use Pipet";
            comboBoxUsePipetColumn.MinimumWidth = 85;
            comboBoxUsePipetColumn.Width = 85;
            // The item texts must equal exactly what CreateRowData writes and what ReadOutRow
            // compares and parses, or the cell value will not match any entry.
            if (showPipetOptions)
            {
                comboBoxUsePipetColumn.Items.AddRange(
                    "Disabled",
                    ExperimentSettings.GetPipetPhaseString(ExperimentSettings.enPipetPhase.Common),
                    ExperimentSettings.GetPipetPhaseString(ExperimentSettings.enPipetPhase.PerRegion));
            }
            else
            {
                // When ReadOutRow reads "Enabled", it sets HasPipetPhase and leaves PipetPhase at
                // whatever the factory-created timing holds.
                comboBoxUsePipetColumn.Items.AddRange("Disabled", "Enabled");
            }

            dataGridViewScheduler.Columns.Add(comboBoxUsePipetColumn);

            // Wash-In Timing
            var comboBoxWashInColumn = new DataGridViewComboBoxColumn();
            comboBoxWashInColumn.HeaderText = "Wash-In Timing";
            comboBoxWashInColumn.MinimumWidth = 75;
            comboBoxWashInColumn.Width = 75;
            // Apart from "Disabled", the items are enum names, because ReadOutRow maps "Disabled"
            // to false and passes any other text to Enum.Parse.
            comboBoxWashInColumn.Items.AddRange(
                "Disabled",
                ExperimentSettings.enPhaseTimer.Manual.ToString(),
                ExperimentSettings.enPhaseTimer.Timer.ToString());
            dataGridViewScheduler.Columns.Add(comboBoxWashInColumn);

            var washInDurationColumn = new SchedulerTimeUnitColumn();
            washInDurationColumn.HeaderText = "Wash-In Duration";
            washInDurationColumn.MinimumWidth = 100;
            washInDurationColumn.Width = 100;
            dataGridViewScheduler.Columns.Add(washInDurationColumn);

            // Warmup Timing
            var comboBoxWarmupTimingColumn = new DataGridViewComboBoxColumn();
            comboBoxWarmupTimingColumn.HeaderText = "Warmup Phase Timing";
            comboBoxWarmupTimingColumn.MinimumWidth = 75;
            comboBoxWarmupTimingColumn.Width = 75;
            // Only Manual is offered, and ReadOutRow parses the text with Enum.Parse without a
            // Disabled check, so the warmup phase has no off state here.
            comboBoxWarmupTimingColumn.Items.Add(ExperimentSettings.enPhaseTimer.Manual.ToString());
            dataGridViewScheduler.Columns.Add(comboBoxWarmupTimingColumn);

            var warmupDurationColumn = new SchedulerTimeUnitColumn();
            warmupDurationColumn.HeaderText = "Warmup Phase Duration";
            warmupDurationColumn.MinimumWidth = 100;
            warmupDurationColumn.Width = 100;
            dataGridViewScheduler.Columns.Add(warmupDurationColumn);

            // Recording Timers
            var comboBoxTestTimingColumn = new DataGridViewComboBoxColumn();
            comboBoxTestTimingColumn.HeaderText = "Recording Phase Timing";
            comboBoxTestTimingColumn.MinimumWidth = 75;
            comboBoxTestTimingColumn.Width = 75;
            // The recording phase has no Disabled item; choosing Timer unlocks the recording
            // duration cell through OnHasTestPhaseChanged.
            comboBoxTestTimingColumn.Items.AddRange(
                ExperimentSettings.enPhaseTimer.Manual.ToString(),
                ExperimentSettings.enPhaseTimer.Timer.ToString());
            dataGridViewScheduler.Columns.Add(comboBoxTestTimingColumn);

            var testPhaseDuration = new SchedulerTimeUnitColumn();
            testPhaseDuration.HeaderText = "Recording Phase Duration";
            testPhaseDuration.MinimumWidth = 100;
            testPhaseDuration.Width = 100;
            dataGridViewScheduler.Columns.Add(testPhaseDuration);

            // A two-state check box whose value is a bool, which ReadOutRow and
            // OnRestrictAnalysisChanged cast directly; checked means the analysis is restricted to
            // a segment.
            var checkBoxAnalysisInTestDuration = new DataGridViewCheckBoxColumn(false);
            checkBoxAnalysisInTestDuration.HeaderText = "Restrict Analysis to Segment";
            checkBoxAnalysisInTestDuration.MinimumWidth = 75;
            checkBoxAnalysisInTestDuration.Width = 75;
            dataGridViewScheduler.Columns.Add(checkBoxAnalysisInTestDuration);

            var analysisPhaseStartColumn = new SchedulerTimeUnitColumn();
            analysisPhaseStartColumn.HeaderText = "Analysis Phase Start";
            analysisPhaseStartColumn.MinimumWidth = 100;
            analysisPhaseStartColumn.Width = 100;
            dataGridViewScheduler.Columns.Add(analysisPhaseStartColumn);

            var analysisPhaseDurationColumn = new SchedulerTimeUnitColumn();
            analysisPhaseDurationColumn.HeaderText = "Analysis Phase Duration";
            analysisPhaseDurationColumn.MinimumWidth = 100;
            analysisPhaseDurationColumn.Width = 100;
            dataGridViewScheduler.Columns.Add(analysisPhaseDurationColumn);

            // Pause Timing
            var comboBoxPauseTimingColumn = new DataGridViewComboBoxColumn();
            comboBoxPauseTimingColumn.HeaderText = "Pause Timing";
            comboBoxPauseTimingColumn.MinimumWidth = 75;
            comboBoxPauseTimingColumn.Width = 75;
            comboBoxPauseTimingColumn.Items.AddRange(
                "Disabled",
                ExperimentSettings.enPhaseTimer.Manual.ToString(),
                ExperimentSettings.enPhaseTimer.Timer.ToString());
            dataGridViewScheduler.Columns.Add(comboBoxPauseTimingColumn);

            var pauseDurationColumn = new SchedulerTimeUnitColumn();
            pauseDurationColumn.HeaderText = "Pause Duration";
            pauseDurationColumn.MinimumWidth = 100;
            pauseDurationColumn.Width = 100;
            dataGridViewScheduler.Columns.Add(pauseDurationColumn);

            // CellValueChanged drives the model and history, CurrentCellDirtyStateChanged makes it
            // fire at once, and the formatting and painting handlers render locked cells.
            dataGridViewScheduler.CellValueChanged += OnCellValueChanged;
            dataGridViewScheduler.SelectionChanged += OnSelectionChanged;
            dataGridViewScheduler.CellFormatting += OnCellFormatting;
            dataGridViewScheduler.CurrentCellDirtyStateChanged += OnCellDirtyStateChanged;
            dataGridViewScheduler.CellEnter += OnCellEnter;
            dataGridViewScheduler.CellPainting += OnCellPainting;

            // The buttons start disabled; selection and history state enable them later. The
            // copy-row button is not toggled anywhere in this class.
            toolStripButtonCopyCell.Enabled = false;
            toolStripButtonUndo.Enabled = false;
            toolStripButtonRedo.Enabled = false;
        }

        /// <summary>
        ///     Apply change in test phase timers to all phases.
        /// </summary>
        /// <param name="testPhaseTimer">manual or timer</param>
        public void UpdateCommonPhaseTimerInSettingsEdit(ExperimentSettings.enPhaseTimer testPhaseTimer)
        {
            // Changes only the working copy's common timing; no grid row is rewritten here, and it
            // throws if Initialize has not run yet.
            settingsEdit.CommonPhaseTiming.TestPhaseTimer = testPhaseTimer;
        }

        /// <summary>
        ///     Sets all new controls according to current settings.
        /// </summary>
        /// <param name="settings">Experimental settings (copies of relevant information are saved internally).</param>
        /// <param name="automaticHeadstageBoot">true or false (has special restriction in this case)</param>
        public void Initialize(ExperimentSettings settings, bool automaticHeadstageBoot)
        {
            // Warmup columns are hidden when the headstage does not boot automatically; the flag
            // takes effect in AddOrUpdatePhaseTimingRow.
            hideWarmupColumns = !automaticHeadstageBoot;
            
            // Filling the rows raises CellValueChanged; with this flag off, those changes go
            // straight into settingsEdit instead of into the history.
            isUserAction = false;
            // Detaching from the previous timings stops them from rewriting rows of the new table
            // through OnPhaseTimingReset after they have been replaced.
            if (settingsEdit != null)
            {
                foreach (var phaseTiming in settingsEdit.PhaseTimings)
                {
                    phaseTiming.EvtReset -= OnPhaseTimingReset;
                }
            }

            settingsRef = settings;
            settingsEdit = new ExperimentSettings();
            settingsEdit.Copy(settingsRef);
            // The working copy is switched to per-phase timings because every grid row edits its
            // own entry in PhaseTimings.
            settingsEdit.HasCommonPhaseTiming = false;

            // Rows and history are reset together, so no undo entry can refer to a row or timing
            // from the previous settings.
            dataGridViewScheduler.Rows.Clear();

            history.Clear();
            UpdateUndoRedoStates();

            (var consistentPhaseTimings, var consistentPhaseTimings_DoseLabels) =
                PhaseTimingSettingsFactory.CreateConsistentTiming(settingsRef);
            // The list is replaced in place by the consistent timings, so PhaseTimings[i] and grid
            // row i describe the same dose; both tuple lists are indexed by the same i.
            settingsEdit.PhaseTimings.Clear();
            settingsEdit.PhaseTimings.AddRange(consistentPhaseTimings);

            // Fill rows 
            for (int i = 0; i < consistentPhaseTimings.Count; i++)
            {
                // Rows are added in list order, so the row index equals i; later lookups by
                // timing.ID rely on each ID matching that position.
                AddPhaseTimingRow(consistentPhaseTimings_DoseLabels[i], consistentPhaseTimings[i]);
                // The handler is attached only after the row exists, so a reset can never look up
                // a missing row.
                settingsEdit.PhaseTimings[i].EvtReset += OnPhaseTimingReset;
            }

            isUserAction = true;
        }

        /// <summary>
        /// Rewrites a row when its timing reports a reset; the dose label is not kept on the
        /// timing, so it is read back from column 0 of row timing.ID. A sender that is not a
        /// PhaseTimingSettings is ignored.
        /// </summary>
        private void OnPhaseTimingReset(object sender, EventArgs e)
        {
            var timing = sender as PhaseTimingSettings;
            if (timing != null)
            {
                var doseLabel = (string)dataGridViewScheduler.Rows[timing.ID].Cells[doseColumn].Value;
                UpdatePhaseTimingRow(doseLabel, timing);
            }
        }

        private void AddPhaseTimingRow(string doseLabel, PhaseTimingSettings timing)
        {
            AddOrUpdatePhaseTimingRow(doseLabel, timing, true);
        }

        private void UpdatePhaseTimingRow(string doseLabel, PhaseTimingSettings timing)
        {
            AddOrUpdatePhaseTimingRow(doseLabel, timing, false);
        }

        /// <summary>
        /// Builds the 13 cell values, then either appends a new row or overwrites row timing.ID. It
        /// then reapplies the timer-based lock states, locks the control and last-phase cells, and
        /// sets duration minimums. In the add path, timing.ID must equal the new row's index: with
        /// two rows present, the new row gets index 2, and the cell lookups below use ID 2.
        /// </summary>
        private void AddOrUpdatePhaseTimingRow(string doseLabel, PhaseTimingSettings timing, bool addRow)
        {
            // A dose only counts as the control when it is labelled as such and is the first row;
            // a control label later in the table gets a normal editable row.
            var isControl =
                doseLabel == DilutionSeries.ControlLabel &&
                (addRow ? dataGridViewScheduler.RowCount == 0 : timing.ID == 0);
            // A timing that cannot have a pause phase is treated as the last phase, so its pause
            // cells are shown blank and locked.
            var isLastPhase = !timing.CanHavePausePhase;
            var rowData = CreateRowData(doseLabel, timing, isControl, isLastPhase);

            if (addRow)
            {
                // The row is filled before it is added: Mono's Rows.Add(values) adds it first and
                // then sets the values one by one, raising CellValueChanged on a half-filled row.
                var row = new DataGridViewRow();
                row.CreateCells(dataGridViewScheduler, rowData);
                dataGridViewScheduler.Rows.Add(row);
                // A row just added is always the last one, so its index is RowCount - 1.
                var rowIndex = dataGridViewScheduler.RowCount - 1;
                // During Initialize, isUserAction is already false, so the lock handlers read the
                // committed Value of the new cells.
                ReactToChangeInRow(rowIndex);
            }
            else
            {
                // SetValues replaces all 13 cells at once; if the current cell is in this row,
                // RefreshEdit makes its open editor show the new value instead of the old one.
                dataGridViewScheduler.Rows[timing.ID].SetValues(rowData);
                if (dataGridViewScheduler.CurrentCell.RowIndex == timing.ID)
                {
                    dataGridViewScheduler.RefreshEdit();
                }
                
                // The row is repainted so that its grey or blank styling follows the new values.
                dataGridViewScheduler.InvalidateRow(timing.ID);

                // The flag is switched off only around the lock update so that the handlers read
                // Value, and it is then restored to the caller's state.
                var oldValue = isUserAction;
                isUserAction = false;
                ReactToChangeInRow(timing.ID);
                isUserAction = oldValue;
            }

            // Control has no predefined pipet board timings. Reason: controls are per chip during training
            // not per dose!
            if (isControl)
            {
                // These locks are set after ReactToChangeInRow, so they hold whatever lock state
                // the timer handlers just set for these cells.
                dataGridViewScheduler.Rows[timing.ID].Cells[hasPipetColumn].ReadOnly = true; //no pipet on or off
                dataGridViewScheduler.Rows[timing.ID].Cells[hasWashInColumn].ReadOnly = true;
                dataGridViewScheduler.Rows[timing.ID].Cells[washInDurationColumn].ReadOnly = true;
            }
            
            if (isLastPhase)
            {
                // The last phase has no following pause, so its pause combo and pause duration are
                // locked after the timer-based update as well.
                dataGridViewScheduler.Rows[timing.ID].Cells[hasPauseColumn].ReadOnly = true;
                dataGridViewScheduler.Rows[timing.ID].Cells[pauseDurationColumn].ReadOnly = true;
            }

            // The wash-in, recording, analysis-duration and pause-duration cells get a minimum of
            // 1; the warmup duration and analysis start cells keep their default.
            if (dataGridViewScheduler.Rows[timing.ID].Cells[washInDurationColumn] is SchedulerTimeUnitCell c)
            {
                c.Minimum = 1;
            }

            if (dataGridViewScheduler.Rows[timing.ID].Cells[testPhaseRecordingDurationColumn] is SchedulerTimeUnitCell t)
            {
                t.Minimum = 1;
            }

            if (dataGridViewScheduler.Rows[timing.ID].Cells[testAnalysisPhaseDurationColumn] is SchedulerTimeUnitCell a)
            {
                a.Minimum = 1;
            }

            if (dataGridViewScheduler.Rows[timing.ID].Cells[pauseDurationColumn] is SchedulerTimeUnitCell p)
            {
                p.Minimum = 1;
            }

            // Visibility belongs to the column but is set on each row call, so if there are no
            // rows, the warmup columns keep their current visibility.
            if (hideWarmupColumns)
            {
                dataGridViewScheduler.Columns[warmupPhaseColumn].Visible = false;
                dataGridViewScheduler.Columns[warmupPhaseDurationColumn].Visible = false;
            }
        }

        private object[] CreateRowData(
            string doseLabel,
            PhaseTimingSettings timing,
            bool isControl,
            bool isLastPhase)
        {
            // One slot for each column constant from 0 to 12.
            var rowData = new object[13];

            rowData[doseColumn] = doseLabel;

            // Control rows and rows without a pipet phase show "Disabled", whatever PipetPhase
            // holds.
            if (isControl || (!timing.HasPipetPhase))
            {
                rowData[hasPipetColumn] = "Disabled";
            }
            else
            {
                // Without pipet options, any active pipet phase collapses to "Enabled"; its exact
                // PipetPhase is not shown.
                rowData[hasPipetColumn] = showPipetOptions
                    ? ExperimentSettings.GetPipetPhaseString(timing.PipetPhase)
                    : "Enabled";
            }

            if (isControl || (!timing.HasWashInPhase))
            {
                rowData[hasWashInColumn] = "Disabled";
            }
            else
            {
                rowData[hasWashInColumn] = timing.WashInTimer.ToString();
            }

            // The control row's wash-in duration is blank; ReadOutRow stores 0 if that text does
            // not convert to a time.
            rowData[washInDurationColumn] = isControl ? "" : TimeToString(timing.WashInDuration);

            rowData[warmupPhaseColumn] = timing.WarmupPhaseTimer.ToString();
            rowData[warmupPhaseDurationColumn] = TimeToString(timing.WarmupPhaseDuration);
            rowData[testPhaseRecordingColumn] = timing.TestPhaseTimer.ToString();
            rowData[testPhaseRecordingDurationColumn] = TimeToString(timing.TestPhaseRecordingDuration);
            // Only Segment checks the box; every other value is shown unchecked, and ReadOutRow
            // reads it back as Full.
            rowData[testAnalysisPhaseColumn] =
                timing.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment;
            rowData[testAnalysisPhaseStartColumn] = TimeToString(timing.TestPhaseAnalysisStart);
            rowData[testAnalysisPhaseDurationColumn] = TimeToString(timing.TestPhaseAnalysisDuration);

            if (isLastPhase || (!timing.HasPausePhase))
            {
                rowData[hasPauseColumn] = "Disabled";
            }
            else
            {
                rowData[hasPauseColumn] = timing.PauseTimer.ToString();
            }

            // The last phase's pause duration is blank and locked, and its pause combo shows
            // "Disabled".
            rowData[pauseDurationColumn] = isLastPhase ? "" : TimeToString(timing.PauseDuration);
            return rowData;
        }

        /// <summary>
        /// A zero duration is written as "0 s", for example 0 gives "0 s"; every other value uses
        /// Convert.Time's text.
        /// </summary>
        private string TimeToString(long time)
        {
            if (time == 0)
            {
                return "0 s";
            }

            return Convert.Time(time);
        }

        /// <summary>
        /// Each of the four handlers sets the lock state of a different set of cells (pause
        /// duration, recording duration, wash-in duration, analysis start and duration), so their
        /// order does not matter.
        /// </summary>
        private void ReactToChangeInRow(int rowIndex)
        {
            OnHasPauseChanged(rowIndex);
            OnHasTestPhaseChanged(rowIndex);
            OnHasWashInChanged(rowIndex);
            OnRestrictAnalysisChanged(rowIndex);
        }

        /// <summary>
        /// Undo runs with isUserAction off, so any cell changes it causes update settingsEdit
        /// directly and add no new history entries.
        /// </summary>
        private void OnToolStripButtonUndoClick(object sender, EventArgs e)
        {
            if (history.CanUndo())
            {
                isUserAction = false;
                history.Undo();
                isUserAction = true;
            }

            UpdateUndoRedoStates();
        }

        /// <summary>
        /// Redo is guarded the same way as undo, so the cell changes it triggers are not recorded
        /// as new edits.
        /// </summary>
        private void OnToolStripButtonRedoClick(object sender, EventArgs e)
        {
            if (history.CanRedo())
            {
                isUserAction = false;
                history.Redo();
                isUserAction = true;
            }

            UpdateUndoRedoStates();
        }

        /// <summary>
        /// Writes the selected cell's shown value into the same column of every row, reads each row
        /// back and wraps the per-row commands in one MultiCommand, so a single undo reverts the
        /// whole copy. For example, copying "30 s" from a pause duration cell across four rows
        /// stores four commands under one history entry.
        /// </summary>
        private void OnToolStripButtonCopyCellClick(object sender, EventArgs e)
        {
            if (dataGridViewScheduler.SelectedCells.Count == 0)
            {
                return; // Do nothing right now
            }

            // MultiSelect is off, so at most one cell is selected; the dose label column cannot be
            // copied.
            DataGridViewCell selected = dataGridViewScheduler.SelectedCells[0];
            if (selected.ColumnIndex == doseColumn)
            {
                return;
            }

            var commands = new List<ICommand>();

            // EditedFormattedValue also copies a value that is still being edited and not yet
            // committed.
            object valueToCopy = selected.EditedFormattedValue;

            // Each cell write below raises CellValueChanged; with the flag off, that event only
            // copies the row into settingsEdit instead of recording its own command.
            isUserAction = false;

            foreach (DataGridViewRow row in dataGridViewScheduler.Rows)
            {
                // The read-only skip applies only to the three timing combos; read-only duration
                // cells in other rows are still overwritten.
                if (row.Cells[selected.ColumnIndex].ReadOnly &&
                    (selected.ColumnIndex == hasPipetColumn ||
                     selected.ColumnIndex == hasWashInColumn ||
                     selected.ColumnIndex == hasPauseColumn))
                {
                    continue;
                }

                // The before-snapshot must be taken before the cell is written, because that write
                // already copies the new row into settingsEdit through OnCellValueChanged.
                var command = new SchedulerSettingsCommand(settingsEdit.PhaseTimings[row.Index]);
                command.PhaseTimingBefore.Copy(settingsEdit.PhaseTimings[row.Index]);

                // Locked pipet, wash-in and pause cells of the control and last rows are skipped.
                row.Cells[selected.ColumnIndex].Value = valueToCopy;
                // ReadOutRow rebuilds the whole row, so the command's after-state holds every
                // column, not only the copied one.
                PhaseTimingSettings settings = ReadOutRow(row.Index);
                command.PhaseTimingAfter.Copy(settings);
                command.Execute();
                commands.Add(command);
            }

            var multiCommand = new MultiCommand(commands);
            history.Insert(multiCommand);
            UpdateUndoRedoStates();

            isUserAction = true;
        }

        /// <summary>
        /// Commits as soon as the current cell turns dirty, so a combo choice or check box click
        /// raises CellValueChanged immediately instead of when the cell is left.
        /// </summary>
        private void OnCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dataGridViewScheduler.IsCurrentCellDirty)
            {
                dataGridViewScheduler.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// Every committed change rereads the entire row into a new timing; a user edit goes
        /// through a command into the history, while a programmatic change is copied straight into
        /// settingsEdit. Dependent cells are updated in both cases.
        /// </summary>
        private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            System.Diagnostics.Debug.Assert(e.RowIndex < settingsEdit.PhaseTimings.Count);

            PhaseTimingSettings settings = ReadOutRow(e.RowIndex);

            if (isUserAction)
            {
                var command = new SchedulerSettingsCommand(settingsEdit.PhaseTimings[e.RowIndex]);
                command.PhaseTimingBefore.Copy(settingsEdit.PhaseTimings[e.RowIndex]);
                command.PhaseTimingAfter.Copy(settings);
                command.Execute();
                history.Insert(command);
                UpdateUndoRedoStates();
            }
            else
            {
                settingsEdit.PhaseTimings[e.RowIndex].Copy(settings);
            }

            ReactToChangeInCell(e.RowIndex, e.ColumnIndex);
        }

        /// <summary>
        /// Maps the changed column to the cells that depend on it. The analysis adjustments run on
        /// the settingsEdit entry, which has already been updated, and they write the start and
        /// duration cells back. Those writes can raise CellValueChanged again for the start and
        /// duration columns, which the cases below handle.
        /// </summary>
        private void ReactToChangeInCell(int rowIndex, int columnIndex)
        {
            switch (columnIndex)
            {
                case hasWashInColumn:
                    OnHasWashInChanged(rowIndex);
                    break;
                case hasPauseColumn:
                    OnHasPauseChanged(rowIndex);
                    break;
                // Toggling the segment restriction first adjusts the analysis range, then locks or
                // unlocks the start and duration cells to match.
                case testAnalysisPhaseColumn:
                    UpdateAnalysisPhaseSettingsAdjustStart(rowIndex);
                    OnRestrictAnalysisChanged(rowIndex);
                    break;
                case testPhaseRecordingColumn:
                    UpdateAnalysisPhaseSettingsAdjustStart(rowIndex);
                    OnHasTestPhaseChanged(rowIndex);
                    break;
                case testPhaseRecordingDurationColumn:
                    UpdateAnalysisPhaseSettingsAdjustStart(rowIndex);
                    break;
                // Editing the start is the only case that adjusts the duration; the other
                // analysis-related edits adjust the start.
                case testAnalysisPhaseStartColumn:
                    UpdateAnalysisPhaseSettingsAdjustDuration(rowIndex);
                    break;
                case testAnalysisPhaseDurationColumn:
                    UpdateAnalysisPhaseSettingsAdjustStart(rowIndex);
                    break;
                // These columns, and the dose and pipet columns, have no dependent cells.
                case washInDurationColumn:
                case warmupPhaseColumn:
                case warmupPhaseDurationColumn:
                    break;
            }
        }

        private void UpdateUndoRedoStates()
        {
            toolStripButtonUndo.Enabled = history.CanUndo();
            toolStripButtonRedo.Enabled = history.CanRedo();
        }

        /// <summary>
        /// The copy-cell button follows the selection; with nothing selected, the copy handlers
        /// return early anyway.
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            toolStripButtonCopyCell.Enabled = dataGridViewScheduler.SelectedCells.Count > 0;
        }

        /// <summary>
        /// Greys every read-only data cell; the always read-only dose column and the header row
        /// (index -1) keep their normal colours.
        /// </summary>
        private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var column = e.ColumnIndex;
            if (column > doseColumn && e.RowIndex >= 0 && dataGridViewScheduler[column, e.RowIndex].ReadOnly)
            {
                e.CellStyle.BackColor = Color.LightGray;
                e.CellStyle.ForeColor = Color.DimGray;
            }
        }

        /// <summary>
        /// Draws only the background of row 0's pipet, wash-in and wash-in duration cells and of
        /// the last row's pause cells, hiding their content. This depends only on row position, not
        /// on the dose label.
        /// </summary>
        private void OnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex == 0)
            {
                if (e.ColumnIndex == washInDurationColumn)
                {
                    DrawOnlyBackground(e);
                    return;
                }

                if ((e.ColumnIndex == hasPipetColumn) || (e.ColumnIndex == hasWashInColumn))
                {
                    DrawOnlyBackgroundForComboBoxCell(e);
                    return;
                }
            }

            if (e.RowIndex == dataGridViewScheduler.RowCount - 1)
            {
                if (e.ColumnIndex == pauseDurationColumn)
                {
                    DrawOnlyBackground(e);
                    return;
                }

                if (e.ColumnIndex == hasPauseColumn)
                {
                    DrawOnlyBackgroundForComboBoxCell(e);
                }
            }
        }

        /// <summary>
        /// Paints the combo cell as a flat rectangle without its drop-down button. The current cell
        /// is filled with the highlight colour, others with the style colour, and leaving out one
        /// pixel on the right and bottom keeps the grid lines visible.
        /// </summary>
        private void DrawOnlyBackgroundForComboBoxCell(DataGridViewCellPaintingEventArgs e)
        {
            e.PaintBackground(e.ClipBounds, true); // Only background
            if ((dataGridViewScheduler.CurrentCell.RowIndex == e.RowIndex) &&
                (dataGridViewScheduler.CurrentCell.ColumnIndex == e.ColumnIndex))
            {
                // For the current cell, we need to highlight the background manually.
                using (var b = new SolidBrush(SystemColors.Highlight))
                {
                    e.Graphics.FillRectangle(
                        b,
                        new Rectangle(
                            e.CellBounds.Left,
                            e.CellBounds.Top,
                            e.CellBounds.Width - 1,
                            e.CellBounds.Height - 1));
                }
            }
            else
            {
                using (var b = new SolidBrush(e.CellStyle.BackColor))
                {
                    e.Graphics.FillRectangle(
                        b,
                        new Rectangle(
                            e.CellBounds.Left,
                            e.CellBounds.Top,
                            e.CellBounds.Width - 1,
                            e.CellBounds.Height - 1));
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Setting Handled stops the grid from drawing the cell's content after its background.
        /// </summary>
        private static void DrawOnlyBackground(DataGridViewCellPaintingEventArgs e)
        {
            e.PaintBackground(e.ClipBounds, true); // Only background
            e.Handled = true;
        }

        /// <summary>
        /// Starts from a factory-made timing for this row, so any fields the grid does not show
        /// come from there, then overwrites every shown field from the cell values. Durations whose
        /// text does not convert become 0, except the analysis duration, which falls back to the
        /// recording duration. Timer texts go through Enum.Parse, which throws on text that is not
        /// an enum name.
        /// </summary>
        private PhaseTimingSettings ReadOutRow(int rowIndex)
        {
            PhaseTimingSettings phaseTimingRow = PhaseTimingSettingsFactory.Create(settingsEdit, rowIndex);

            DataGridViewRow row = dataGridViewScheduler.Rows[rowIndex];

            // Pipet Phase
            var hasPipetPhaseString = (string)row.Cells[hasPipetColumn].Value;
            if (hasPipetPhaseString == "Disabled")
            {
                phaseTimingRow.HasPipetPhase = false;
            }
            else if (hasPipetPhaseString == "Enabled")
            {
                phaseTimingRow.HasPipetPhase = true;
            }
            else
            {
                phaseTimingRow.HasPipetPhase = true;
                // Any other text must be one of the strings produced by GetPipetPhaseString.
                phaseTimingRow.PipetPhase = ExperimentSettings.ParsePipetPhase(hasPipetPhaseString);
            }

            // Wash in phase
            var hasWashInPhaseString = (string)row.Cells[hasWashInColumn].Value;
            if (hasWashInPhaseString == "Disabled")
            {
                phaseTimingRow.HasWashInPhase = false;
            }
            else
            {
                phaseTimingRow.HasWashInPhase = true;
                phaseTimingRow.WashInTimer =
                    (ExperimentSettings.enPhaseTimer)Enum.Parse(
                        typeof(ExperimentSettings.enPhaseTimer),
                        hasWashInPhaseString);
            }

            // The cast with as gives null for a non-string value; if conversion fails, the
            // duration is stored as 0.
            ResultTuple conversionResult =
                Convert.TryConvertTime(row.Cells[washInDurationColumn].Value as string, out long washInDuration);
            phaseTimingRow.WashInDuration = conversionResult.IsOK() ? washInDuration : 0;

            // Warmup
            var warmupTimerRowString = (string)row.Cells[warmupPhaseColumn].Value;
            phaseTimingRow.WarmupPhaseTimer =
                (ExperimentSettings.enPhaseTimer)Enum.Parse(
                    typeof(ExperimentSettings.enPhaseTimer),
                    warmupTimerRowString);
            conversionResult = Convert.TryConvertTime(
                row.Cells[warmupPhaseDurationColumn].Value as string,
                out long warmupDuration);
            phaseTimingRow.WarmupPhaseDuration = conversionResult.IsOK() ? warmupDuration : 0;

            // Recording
            var testTimerRowString =
                (string)row.Cells[testPhaseRecordingColumn].Value;
            phaseTimingRow.TestPhaseTimer =
                (ExperimentSettings.enPhaseTimer)Enum.Parse(
                    typeof(ExperimentSettings.enPhaseTimer),
                    testTimerRowString);
            conversionResult = Convert.TryConvertTime(
                row.Cells[testPhaseRecordingDurationColumn].Value as string,
                out long testPhaseDurationString);
            phaseTimingRow.TestPhaseRecordingDuration = conversionResult.IsOK() ? testPhaseDurationString : 0;

            //Analysis
            var analysisCheckBoxRowValue =
                (bool)row.Cells[testAnalysisPhaseColumn].Value;
            phaseTimingRow.AnalysisInTestPhase = analysisCheckBoxRowValue
                ? ExperimentSettings.enAnalysisInTestPhase.Segment
                : ExperimentSettings.enAnalysisInTestPhase.Full;
            conversionResult = Convert.TryConvertTime(
                row.Cells[testAnalysisPhaseStartColumn].Value as string,
                out long analysisPhaseStart);
            phaseTimingRow.TestPhaseAnalysisStart = conversionResult.IsOK() ? analysisPhaseStart : 0;
            conversionResult = Convert.TryConvertTime(
                row.Cells[testAnalysisPhaseDurationColumn].Value as string,
                out long analysisPhaseDuration);
            // For example, if the analysis duration text does not convert and the recording
            // duration is 60 s, the analysis covers the full 60 s.
            phaseTimingRow.TestPhaseAnalysisDuration = conversionResult.IsOK()
                ? analysisPhaseDuration
                : phaseTimingRow.TestPhaseRecordingDuration;

            // Pause phase
            var hasPausePhaseRowString = (string)row.Cells[hasPauseColumn].Value;
            if (hasPausePhaseRowString == "Disabled")
            {
                phaseTimingRow.HasPausePhase = false;
            }
            else
            {
                phaseTimingRow.HasPausePhase = true;
                phaseTimingRow.PauseTimer =
                    (ExperimentSettings.enPhaseTimer)Enum.Parse(
                        typeof(ExperimentSettings.enPhaseTimer),
                        hasPausePhaseRowString);
            }

            conversionResult = Convert.TryConvertTime(
                row.Cells[pauseDurationColumn].Value as string,
                out long pauseDuration);
            phaseTimingRow.PauseDuration = conversionResult.IsOK() ? pauseDuration : 0;

            return phaseTimingRow;
        }

        /// <summary>
        /// The wash-in duration is editable only when its timer is Timer; Manual and Disabled lock
        /// it. The whole grid is then invalidated so that the greying is redrawn.
        /// </summary>
        private void OnHasWashInChanged(int rowIndex)
        {
            DataGridViewCell washInDurationCell = dataGridViewScheduler.Rows[rowIndex].Cells[washInDurationColumn];
            var hasWashInTimer = isUserAction
                ? (string)dataGridViewScheduler.Rows[rowIndex].Cells[hasWashInColumn].EditedFormattedValue
                : (string)dataGridViewScheduler.Rows[rowIndex].Cells[hasWashInColumn].Value;
            washInDurationCell.ReadOnly = hasWashInTimer != ExperimentSettings.enPhaseTimer.Timer.ToString();
            dataGridViewScheduler.Invalidate();
        }

        /// <summary>
        /// The recording duration unlocks only for Timer; Manual locks it because there is no
        /// Disabled option.
        /// </summary>
        private void OnHasTestPhaseChanged(int rowIndex)
        {
            DataGridViewCell testPhaseDurationCell = dataGridViewScheduler.Rows[rowIndex].Cells[testPhaseRecordingDurationColumn];
            var testPhaseTimerString = isUserAction
                ? (string)dataGridViewScheduler.Rows[rowIndex].Cells[testPhaseRecordingColumn].EditedFormattedValue
                : (string)dataGridViewScheduler.Rows[rowIndex].Cells[testPhaseRecordingColumn].Value;
            testPhaseDurationCell.ReadOnly = testPhaseTimerString !=
                                             ExperimentSettings.enPhaseTimer.Timer.ToString();
            dataGridViewScheduler.Invalidate();
        }

        /// <summary>
        /// The pause duration is locked for Manual and Disabled, and editable only for Timer.
        /// </summary>
        private void OnHasPauseChanged(int rowIndex)
        {
            DataGridViewCell durationCell = dataGridViewScheduler.Rows[rowIndex].Cells[pauseDurationColumn];
            var hasPauseTimer = isUserAction
                ? (string)dataGridViewScheduler.Rows[rowIndex].Cells[hasPauseColumn].EditedFormattedValue
                : (string)dataGridViewScheduler.Rows[rowIndex].Cells[hasPauseColumn].Value;
            durationCell.ReadOnly = (hasPauseTimer != ExperimentSettings.enPhaseTimer.Timer.ToString());
            dataGridViewScheduler.Invalidate();
        }

        /// <summary>
        /// An unchecked restriction locks both the analysis start and the duration, because the
        /// analysis then covers the full recording.
        /// </summary>
        private void OnRestrictAnalysisChanged(int rowIndex)
        {
            var restrictAnalysis = isUserAction
                ? (bool)dataGridViewScheduler.Rows[rowIndex].Cells[testAnalysisPhaseColumn].EditedFormattedValue
                : (bool)dataGridViewScheduler.Rows[rowIndex].Cells[testAnalysisPhaseColumn].Value;
            dataGridViewScheduler.Rows[rowIndex].Cells[testAnalysisPhaseStartColumn].ReadOnly = !restrictAnalysis;
            dataGridViewScheduler.Rows[rowIndex].Cells[testAnalysisPhaseDurationColumn].ReadOnly = !restrictAnalysis;
            dataGridViewScheduler.Invalidate();
        }

        /// <summary>
        /// Used after the start is edited: the timing adjusts its own duration, and both values are
        /// written back as text.
        /// </summary>
        private void UpdateAnalysisPhaseSettingsAdjustDuration(int rowIndex)
        {
            PhaseTimingSettings changedTimings = settingsEdit.PhaseTimings[rowIndex];
            changedTimings.UpdateAnalysisPhaseSettingsAdjustDuration();
            dataGridViewScheduler.Rows[rowIndex].Cells[testAnalysisPhaseStartColumn].Value =
                TimeToString(changedTimings.TestPhaseAnalysisStart);
            dataGridViewScheduler.Rows[rowIndex].Cells[testAnalysisPhaseDurationColumn].Value =
                TimeToString(changedTimings.TestPhaseAnalysisDuration);
        }

        /// <summary>
        /// Used after changes to the recording or the analysis duration: the timing adjusts its
        /// start, and both cells are rewritten from the timing.
        /// </summary>
        private void UpdateAnalysisPhaseSettingsAdjustStart(int rowIndex)
        {
            PhaseTimingSettings changedTimings = settingsEdit.PhaseTimings[rowIndex];
            changedTimings.UpdateAnalysisPhaseSettingsAdjustStart();
            dataGridViewScheduler.Rows[rowIndex].Cells[testAnalysisPhaseStartColumn].Value =
                TimeToString(changedTimings.TestPhaseAnalysisStart);
            dataGridViewScheduler.Rows[rowIndex].Cells[testAnalysisPhaseDurationColumn].Value =
                TimeToString(changedTimings.TestPhaseAnalysisDuration);
        }

        /// <summary>
        /// With EditOnEnter, entering an editable combo cell opens its drop-down list at once;
        /// read-only cells and header positions do not start an edit.
        /// </summary>
        private void OnCellEnter(object sender, DataGridViewCellEventArgs e)
        {
            bool startingEdit = e.RowIndex != -1 && e.ColumnIndex != -1 &&
                                !dataGridViewScheduler.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly;
            if (dataGridViewScheduler.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn && startingEdit)
            {
                dataGridViewScheduler.BeginEdit(true);
                if (dataGridViewScheduler.EditingControl is ComboBox comboBox)
                {
                    comboBox.DroppedDown = true;
                }
            }
        }

        /// <summary>
        /// Copies the full settings of the selected row into every row's timing, including the
        /// control and last rows, as one undoable MultiCommand. Unlike copy-cell, no cell is
        /// written here; only the timings are changed, through the commands.
        /// </summary>
        private void OnToolStripButtonCopyRowClick(object sender, EventArgs e)
        {
            if (dataGridViewScheduler.SelectedCells.Count == 0)
            {
                return;
            }

            var rowIndex = dataGridViewScheduler.SelectedCells[0].RowIndex;
            if (rowIndex < 0)
            {
                return;
            }

            var commands = new List<ICommand>();
  
            // The source row is read once before the loop, so every row receives the same values
            // even as earlier rows change.
            PhaseTimingSettings selectedRowSettings = ReadOutRow(rowIndex);

            isUserAction = false;
            foreach (DataGridViewRow row in dataGridViewScheduler.Rows)
            {
                var command = new SchedulerSettingsCommand(settingsEdit.PhaseTimings[row.Index]);
                command.PhaseTimingBefore.Copy(settingsEdit.PhaseTimings[row.Index]);

                command.PhaseTimingAfter.Copy(selectedRowSettings);
                command.Execute();
                commands.Add(command);
            }

            var multiCommand = new MultiCommand(commands);
            history.Insert(multiCommand);
            UpdateUndoRedoStates();

            isUserAction = true;
        }

        /// <summary>
        ///     Applies all changes of the settings made in this <see cref="SchedulerSettingsDlg" />.
        /// </summary>
        public void ReadOut()
        {
            // Writes the working copy into the settings object passed to Initialize.
            settingsRef.Copy(settingsEdit);
        }

        /// <summary>
        ///     Enables/disables all controls of this <see cref="SchedulerSettingsDlg" />.
        /// </summary>
        /// <param name="enable">always disabled on running recording.</param>
        public void EnableControls(bool enable)
        {
            // Disabling the tool strip blocks copy, undo and redo; setting the grid read-only
            // blocks editing while the per-cell ReadOnly flags stay as they are.
            toolStrip1.Enabled = enable;
            dataGridViewScheduler.ReadOnly = !enable;
        }
    }
}
