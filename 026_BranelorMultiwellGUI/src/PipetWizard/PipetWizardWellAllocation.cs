/*
 * Implements a wizard page where the user picks a plate layout, a replicate count and the rows and
 * columns that may receive compounds, and then sees the resulting well allocation. Populate builds
 * an InfoPlate and a new CompoundAllocationPanel from the settings, rebuilds the row and column
 * check boxes when the grid size changes, and ends by raising EvtAllocateWells with the checked
 * rows, checked columns, replicate count and layout. The allocation itself is left to the event's
 * handler. UpdateVisualization then reads settings.WellAllocation and each compound's WellIDs and
 * paints them onto the panel. The notify flag stops control events raised inside Populate from
 * sending requests, and HasSuccessfullyFinished drives CanContinue.
 */
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    public partial class PipetWizardWellAllocation : UserControl, IPipetWizardPage
    {
        /// <summary>
        /// Maps layouts to display names in both directions. The combo box shows the names, and
        /// GetPlateLayout looks a layout up by its name. Populate adds an entry for any layout that
        /// is not listed here, using the plate's own layout string.
        /// </summary>
        BiDirectionalDictionary<InfoPlate.enPlateLayout, string> layoutName = new BiDirectionalDictionary<InfoPlate.enPlateLayout, string>();
        /// <summary>
        /// Plate drawing panel hosted in cell (1,1) of tableLayoutPanelPlate. Every Populate call
        /// disposes the old panel and creates a new one, so handlers must be re-attached each time.
        /// </summary>
        private CompoundAllocationPanel allocation;
        private InfoPlate plate;
        private PipetAutomationSettings settings;
        /// <summary>
        /// Row header check boxes, keyed by zero-based row index. That index matches the Y of a
        /// well's GridLocation used in UpdateVisualization.
        /// </summary>
        private Dictionary<int, CheckBox> rowBoxes;
        /// <summary>
        /// Column header check boxes, keyed by zero-based column index. That index matches the X of
        /// a well's GridLocation.
        /// </summary>
        private Dictionary<int, CheckBox> columnBoxes;
        /// <summary>
        /// Set by the Load handler. Populate uses it to decide whether a newly created panel is
        /// visible at once or stays hidden until the delayed Load step shows it.
        /// </summary>
        private bool hasLoaded;
        bool canContinue;
        private bool isBusy;
        private bool canEditWells;
        /// <summary>
        /// While false, the check box, replicate and combo box handlers ignore change events.
        /// Populate sets it to false so that its own updates to those controls do not send
        /// allocation requests, and back to true at the end.
        /// </summary>
        private bool notify;
        /// <summary>
        /// Layout of the plate reported as inserted, passed in through Populate. The combo box
        /// handler compares it with the user's choice to warn about a mismatch in well count.
        /// </summary>
        private InfoPlate.enPlateLayout layoutInsertedPlate;
        private enDoorState currentDoorState;
        private bool hasSuccessfullyFinished;

        /// <summary>
        /// Carries the request raised by RequestAllocateWells. The row and column lists are sorted
        /// ascending and hold only the checked indices.
        /// </summary>
        public class WellAllocationEventArgs : EventArgs
        {
            public List<int> AvailableRows { get; }
            public List<int> AvailableColumns { get; }
            public int NumReplicates { get; }
            public InfoPlate.enPlateLayout Layout { get; }

            public WellAllocationEventArgs(int numReplicates, List<int> availableRows, List<int> availableColumns, InfoPlate.enPlateLayout layout)
            {
                NumReplicates = numReplicates;
                AvailableRows = availableRows;
                AvailableColumns = availableColumns;
                Layout = layout;
            }
        }

        public Control Control => this;

        /// <summary>
        /// Raises EvtCanContinue only when the value actually changes, so repeated evaluations with
        /// the same result stay silent.
        /// </summary>
        public bool CanContinue
        {
            get => canContinue;
            private set
            {
                if (canContinue != value)
                {
                    canContinue = value;
                    EvtCanContinue?.Invoke(this, new WizardCanContinueEventArgs(canContinue));
                }
            }
        }

        /// <summary>
        /// The result depends only on HasSuccessfullyFinished. A change of door state re-runs this
        /// evaluation but does not itself affect the outcome.
        /// </summary>
        public void EvaluateCanContinue()
        {
            CanContinue = HasSuccessfullyFinished;
        }

        public event EventHandler<WizardCanContinueEventArgs> EvtCanContinue;

        /// <summary>
        /// Raises EvtIsBusy only on a real change. Nothing shown in this class assigns it.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            private set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    EvtIsBusy?.Invoke(this, new WizardIsBusyEventArgs(isBusy));
                }
            }
        }

        public enDoorState CurrentDoorState
        {
            get => currentDoorState;
            // Re-evaluates CanContinue only when the door state changes.
            set
            {
                if (value != currentDoorState)
                {
                    currentDoorState = value;
                    EvaluateCanContinue();
                }
            }
        }

        public bool HasSuccessfullyFinished
        {
            get => hasSuccessfullyFinished;
            // Set by UpdateVisualization. Every change pushes through EvaluateCanContinue to
            // CanContinue and, from there, to EvtCanContinue.
            set
            {
                if (value != hasSuccessfullyFinished)
                {
                    hasSuccessfullyFinished = value;
                    EvaluateCanContinue();
                }
            }
        }

        public event EventHandler<WizardIsBusyEventArgs> EvtIsBusy;

        /// <summary>
        /// Raised with the current row, column and replicate selection. The handler is expected to
        /// fill settings.WellAllocation and the compounds' WellIDs, which UpdateVisualization reads
        /// afterwards.
        /// </summary>
        public event EventHandler<WellAllocationEventArgs> EvtAllocateWells;

        public PipetWizardWellAllocation()
        {
            InitializeComponent();

            // Must run before the loop below, because that loop takes its display names from
            // layoutName.
            InitializeLayoutNames();


            rowBoxes = new Dictionary<int, CheckBox>();
            columnBoxes = new Dictionary<int, CheckBox>();

            Utils.ControlExtensions.DoubleBuffered(listBoxCompounds, true);

            // Lists the layouts in the order of their enum member names, not their display names.
            // Layouts without a display name return an empty string and are left out, so Undefined
            // and any unmapped layouts never appear here.
            foreach (var layout in Enum.GetValues(typeof(InfoPlate.enPlateLayout)).Cast<InfoPlate.enPlateLayout>().OrderBy(x => x.ToString()))
            {
                // This local variable hides the field of the same name within the loop.
                string layoutName = GetPlateName(layout);
                if (layoutName.Length > 0)
                {
                    toolStripComboBoxPlateTypes.Items.Add(layoutName);
                }
            }

            HasSuccessfullyFinished = false;
        }

        protected override void OnLoad(EventArgs e)
        {
            // base.OnLoad raises the Load event, which runs OnPipetWizardWellAllocationLoad before
            // the code below.
            base.OnLoad(e);

            //Double buffering for smoothness            
            typeof(TableLayoutPanel).InvokeMember("DoubleBuffered",
                System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, tableLayoutPanel1, new object[] { true });
            typeof(TableLayoutPanel).InvokeMember("DoubleBuffered",
                System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, tableLayoutPanelColumns, new object[] { true });
            typeof(TableLayoutPanel).InvokeMember("DoubleBuffered",
                System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, tableLayoutPanelRows, new object[] { true });
            typeof(TableLayoutPanel).InvokeMember("DoubleBuffered",
                System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, tableLayoutPanelPlate, new object[] { true });

            if (plate != null)
            {
                // With no layout chosen yet, the plate-type list is opened after half a second on
                // a worker task, which prompts the user to pick one.
                if (plate.PlateLayout == InfoPlate.enPlateLayout.Undefined)
                {
                    Task.Run(async () =>
                    {
                        await Task.Delay(500);
                        ShowPlateLayoutList();
                    });
                }
            }
        }

        delegate void DelegateShow();

        /// <summary>
        /// Can be called from a worker thread. In that case it re-queues itself on the control's UI
        /// thread with BeginInvoke and returns at once.
        /// </summary>
        private void ShowPlateLayoutList()
        {
            // Make sure the Control is on its parent Form's Thread
            // Required since we're in a Task
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateShow(ShowPlateLayoutList));
                return;
            }

            //Show the dropdown to get user's attention for choosing the correct plate layout
            toolStripComboBoxPlateTypes.DroppedDown = true;
        }

        private void InitializeLayoutNames()
        {
            layoutName.Add(InfoPlate.enPlateLayout.Dummy, "MW288-Testplate");
            layoutName.Add(InfoPlate.enPlateLayout.Plate_24W300_30GBA, "24-Well Plate Glass, 288 electrodes (24W300/30G-288) V.195");
            layoutName.Add(InfoPlate.enPlateLayout.Plate_24W300_30GBB, "24-Well Plate Glass, 288 electrodes (24W300/30G-288) V.232");
            layoutName.Add(InfoPlate.enPlateLayout.Plate_24W700_100FMA, "24-Well Plate Epoxy, 288 electrodes (24W700/100F-288)");
            layoutName.Add(InfoPlate.enPlateLayout.Plate_96W700_100FMA, "96-Well Plate Epoxy, 288 electrodes (96W700/100F-288)");
            layoutName.Add(InfoPlate.enPlateLayout.Plate_96W700_100GMA, "96-Well Plate Glass, 288 electrodes (96W700/100G-288)");
            layoutName.Add(InfoPlate.enPlateLayout.Plate_96W300_80_1152FMA, "96-Well Plate Epoxy, 1152 electrodes (96W400/80F-1152)");
            layoutName.Add(InfoPlate.enPlateLayout.Plate_24W300_30_1152GBA, "24-Well Plate Glass, 1152 electrodes (24W300/30G-1152)");
        }

        /// <summary>
        /// Get the string for displaying the respective plate type
        /// </summary>
        /// <returns></returns>
        private string GetPlateName(InfoPlate.enPlateLayout layout)
        {
            // Unknown layouts give an empty string. The constructor's loop relies on that to skip
            // them.
            if (layoutName.ContainsKey(layout))
            {
                return layoutName[layout];
            }

            return ""; // empty String for None since this is not a valid option to choose
        }

        /// <summary>
        /// Get the respective platelayout for the displayed plate names
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private InfoPlate.enPlateLayout GetPlateLayout(string name)
        {
            // Looks up by value through the bidirectional map. A name that is not known maps to
            // Undefined.
            if (layoutName.ContainsValue(name))
            {
                return layoutName[name];
            }

            return InfoPlate.enPlateLayout.Undefined;
        }

        /// <summary>
        /// Resets the page for a layout. Extra dialogs may appear from the volume checks. doPrepare
        /// decides whether the row, column, replicate and plate-type controls can be edited. It
        /// ends by raising EvtAllocateWells once.
        /// </summary>
        public void Populate(PipetAutomationSettings settings, InfoPlate.enPlateLayout layout, bool doPrepare, InfoPlate.enPlateLayout insertedPlateLayout)
        {
            canEditWells = doPrepare;
            layoutInsertedPlate = insertedPlateLayout;
            
            this.settings = settings;
            this.notify = false;
            // The plate is rebuilt only when the requested layout differs from the current one.
            // The defaulting below applies only to a newly built plate.
            if (plate == null || plate.PlateLayout != layout)
            {
                plate = new InfoPlate();
                // An Undefined layout with a known well count of 24 or 96 falls back to a fixed
                // layout of that size. Any other count keeps Undefined.
                if (layout == InfoPlate.enPlateLayout.Undefined && settings.MeaPlateWellCount > 0)
                {
                    if (settings.MeaPlateWellCount == 24)
                    {
                        layout = InfoPlate.enPlateLayout.Plate_24W300_30GBB;
                    }
                    else if (settings.MeaPlateWellCount == 96)
                    {
                        layout = InfoPlate.enPlateLayout.Plate_96W400_80_1152FMB;
                    }
                }

                plate.Initialize(layout);
            }

            //Check the volume settings and show a dialog in case the target volume is too high or the transfer volume is too high
            CheckWellVolumeForPlateLayout(layout);
            //Check the configured volume for a 24 well plate and show a dialog in case pippetting with 8 channel is true and target volume is too low
            Check24WellVolumeForMultiChannelPipette(layout);

            // Writes the chosen plate's well count back into the settings, so a later call with an
            // Undefined layout can apply the default above.
            settings.MeaPlateWellCount = plate.WellCount;

            // A layout missing from the map, such as the 96-well default chosen above, is
            // registered under its own layout string. This lets the combo box show it and map it
            // back.
            if (!layoutName.ContainsKey(layout) && layout != InfoPlate.enPlateLayout.Undefined)
            {
                layoutName.Add(layout, plate.GetLayoutString());
                toolStripComboBoxPlateTypes.Items.Add(plate.GetLayoutString());
            }

            if (layoutName.ContainsKey(layout))
            {
                string name = GetPlateName(layout);
                // Selecting the item raises SelectedIndexChanged, but notify is false at this
                // point, so the handler does nothing.
                toolStripComboBoxPlateTypes.SelectedItem = name;
            }

            if (allocation != null)
            {
                tableLayoutPanelPlate.Controls.Remove(allocation);
                // Unhooks HandleCreated before disposing the old panel, so it can no longer
                // trigger a request.
                allocation.HandleCreated -= OnPlateHandleCreated;
                allocation.Dispose();
            }

            allocation = new CompoundAllocationPanel(settings);
            allocation.Dock = DockStyle.Fill;
            allocation.Margin = new Padding(0);
            // The panel is display only. Wells are chosen through the row and column check boxes
            // and the allocation handler, not by clicking.
            allocation.AllowMouseClick = false;
            allocation.AllowActiveStateChange = false;
            allocation.Initialize(plate, BitmapMultiwellSelection.enSelectionMode.Groups, BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors);
            allocation.HandleCreated += OnPlateHandleCreated;
            allocation.SizeChanged += OnAllocationSizeChanged;
            // Before Load has finished, the panel stays hidden. OnPipetWizardWellAllocationLoad
            // makes it visible after its delay.
            allocation.Visible = hasLoaded;
            tableLayoutPanelPlate.Controls.Add(allocation, 1, 1);

            // The check boxes are rebuilt only when the grid size changes. The header panels start
            // with one row and one column, so the first Populate for a multi-row plate always
            // rebuilds them. Otherwise only their Enabled state is refreshed.
            if (plate.Rows != tableLayoutPanelRows.RowCount)
            {
                AddRowButtons();
            }
            else
            {
                foreach (var button in rowBoxes.Values)
                {
                    button.Enabled = canEditWells;
                }
            }

            if (plate.Columns != tableLayoutPanelColumns.ColumnCount)
            {
                AddColumnButtons();
            }
            else
            {
                foreach (var button in columnBoxes.Values)
                {
                    button.Enabled = canEditWells;
                }
            }

            // If the new panel has not been laid out yet, its plate size is empty and this returns
            // at once. OnAllocationSizeChanged aligns the headers later.
            PlaceRowColumnButtons();

            listBoxCompounds.Items.Clear();
            foreach (var compound in settings.Compounds)
            {
                listBoxCompounds.Items.Add(compound);
            }

            // Restores a saved allocation. A row or column is unchecked only when the saved
            // assignment is non-empty and lists it as disabled. The indexing below assumes the
            // check box dictionaries cover every row and column of the plate.
            if (settings.WellAllocation != null)
            {
                if (settings.WellAllocation.NumReplicates > 0)
                {
                    // Zero or negative saved counts keep the current value, which stays within the
                    // 1 to 12 range of the up-down control.
                    toolStripNudReplicates.Value = settings.WellAllocation.NumReplicates;
                }

                if (settings.WellAllocation.AssignedRows.Count > 0)
                {
                    for (int iRow = 0; iRow < plate.Rows; ++iRow)
                    {
                        rowBoxes[iRow].Checked = !settings.WellAllocation.DisabledRows.Contains(iRow);
                    }
                }
                if (settings.WellAllocation.AssignedColumns.Count > 0)
                {
                    for (int iColumn = 0; iColumn < plate.Columns; ++iColumn)
                    {
                        columnBoxes[iColumn].Checked = !settings.WellAllocation.DisabledColumns.Contains(iColumn);
                    }
                }
            }

            toolStripNudReplicates.Enabled = canEditWells;
            toolStripComboBoxPlateTypes.Enabled = canEditWells;

            this.notify = true;

            // One request covers all the changes made above, because notify suppressed the
            // individual events.
            RequestAllocateWells();
        }

        public void UpdateVisualization()
        {
            // Returns before any drawing while the panel has no window handle.
            // OnPlateHandleCreated sends a new request once the handle exists.
            if (settings == null || (allocation != null && !allocation.IsHandleCreated))
            {
                return;
            }

            WellAllocationInfo allocationInfo = settings.WellAllocation;

            // A null allocation means the handler could not place every compound. The error is
            // shown only when a real layout is selected, and the page is marked unfinished in
            // either case.
            if (allocationInfo == null)
            {
                if (plate.PlateLayout != InfoPlate.enPlateLayout.Undefined)
                {
                    // The message depends on the dilution mode. With a cumulative series it
                    // suggests enabling more rows; otherwise it mentions doses and more wells.
                    MessageBox.Show(settings.CumulativeDilutionSeries
                        ? "Unable to allocate all compounds to wells! Please try reducing the number of compounds or enabling more rows on the MEA plate"
                        : "Unable to allocate all compounds and doses to wells! Please try reducing the number of compounds or doses or enabling more wells on the MEA plate",
                        "Error Allocating Wells!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                HasSuccessfullyFinished = false;
                return;
            }

            HasSuccessfullyFinished = true;

            // If the allocation used a different replicate count, the up-down control is updated
            // and drawing stops here. The value change raises ValueChanged, which, while notify is
            // true, sends a new request with that count.
            if (toolStripNudReplicates.Value != allocationInfo.NumReplicates)
            {
                toolStripNudReplicates.Value = allocationInfo.NumReplicates;
                return;
            }

            List<int> availableRows = rowBoxes.Where(x => x.Value.Checked).Select(x => x.Key).OrderBy(x => x).ToList();
            List<int> availableColumns = columnBoxes.Where(x => x.Value.Checked).Select(x => x.Key).OrderBy(x => x).ToList();

            allocation.SuspendUpdate();

            var allocatedWells = allocationInfo.WellsToCompounds.Keys;
            // Every well starts Active. For example, on an 8 by 12 plate with row 0 unchecked, the
            // 12 wells whose GridLocation.Y is 0 become Disabled below.
            Dictionary<int, BitmapWellPanel.enState> wellStates = plate.Wells.Keys.ToDictionary(x => x, x => BitmapWellPanel.enState.Active);

            // A well is unavailable when either its column (GridLocation.X) or its row
            // (GridLocation.Y) is unchecked.
            List<int> wellsNotAvailable = plate.Wells.Where(x => !availableColumns.Contains(x.Value.GridLocation.X) || !availableRows.Contains(x.Value.GridLocation.Y)).Select(x => x.Key).ToList();
            // Wells that are neither allocated nor unavailable make up the free set. Group -1
            // draws them in white.
            IEnumerable<int> wellsAvailable = plate.Wells.Keys.Except(allocatedWells).Except(wellsNotAvailable);

            foreach (var wellData in wellsNotAvailable)
            {
                wellStates[wellData] = BitmapWellPanel.enState.Disabled;
            }

            // The panel stays suspended, so the state, group and selection calls are not redrawn
            // one by one. ResumeUpdate and Redraw apply them together.
            allocation.SetWellStates(wellStates, false);

            foreach (var compound in settings.Compounds)
            {
                allocation.SetGroup(compound.InternalCompoundID, compound.Color);
                allocation.SetGroupSelection(compound.InternalCompoundID, compound.WellIDs, false);
            }

            allocation.SetGroup(-1, Color.White);
            allocation.SetGroupSelection(-1, wellsAvailable.ToList(), false);

            allocation.ResumeUpdate();
            allocation.Redraw();

            // A successful allocation with no compounds still leaves the page unfinished.
            HasSuccessfullyFinished = settings.Compounds.Count > 0;
        }
        /// <summary>
        /// Keeps the header check boxes aligned with the drawn plate whenever the panel is resized.
        /// </summary>
        private void OnAllocationSizeChanged(object sender, EventArgs e)
        {
            PlaceRowColumnButtons();
        }

        /// <summary>
        /// Stretches the column header panel across the plate's width and the row header panel down
        /// its height. This lines up each check box with its row or column of wells.
        /// </summary>
        private void PlaceRowColumnButtons()
        {
            Point location = allocation.PlateLocation;
            Size size = allocation.PlateSize;
            if (size.IsEmpty)
            {
                return;
            }

            tableLayoutPanelColumns.SuspendLayout();
            tableLayoutPanelColumns.Left = location.X;
            tableLayoutPanelColumns.Width = size.Width;
            tableLayoutPanelColumns.ResumeLayout(true);

            tableLayoutPanelRows.SuspendLayout();
            tableLayoutPanelRows.Top = location.Y;
            tableLayoutPanelRows.Height = size.Height;
            tableLayoutPanelRows.ResumeLayout(true);
        }

        private void OnPlateHandleCreated(object sender, EventArgs e)
        {
            if (notify)
            {
                RequestAllocateWells();
            }
        }

        private void AddRowButtons()
        {
            // Saves the checked state of the old boxes before they are disposed. That state is
            // reused only if the old set had exactly as many boxes as the new plate has rows.
            Dictionary<int, bool> checkedBefore = rowBoxes.ToDictionary(x => x.Key, x => x.Value.Checked);

            foreach (var rowBox in rowBoxes.Values)
            {
                tableLayoutPanelRows.Controls.Remove(rowBox);
                rowBox.CheckedChanged -= OnRowBoxCheckedChanged;
                rowBox.Dispose();
            }

            rowBoxes.Clear();

            // Styles are added until there is one per row. Every style is then reset to an equal
            // share, so 16 rows give 100 / 16 = 6.25 percent each.
            tableLayoutPanelRows.RowCount = plate.Rows;

            while (tableLayoutPanelRows.RowCount > tableLayoutPanelRows.RowStyles.Count)
            {
                tableLayoutPanelRows.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            }

            foreach (RowStyle rowStyle in tableLayoutPanelRows.RowStyles)
            {
                rowStyle.SizeType = SizeType.Percent;
                rowStyle.Height = 100F / plate.Rows;
            }

            for (int iRow = 0; iRow < plate.Rows; ++iRow)
            {
                CheckBox rowBox = new CheckBox();

                // A row starts checked unless a non-empty saved assignment lists it among
                // DisabledRows.
                bool enabled = settings.WellAllocation == null || settings.WellAllocation.AssignedRows.Count == 0 || !settings.WellAllocation.DisabledRows.Contains(iRow);

                if (checkedBefore.Count == plate.Rows && checkedBefore.ContainsKey(iRow))
                {
                    // A row that was checked before stays checked only if the saved settings also
                    // allow it.
                    rowBox.Checked = checkedBefore[iRow] && enabled;
                }
                else
                {
                    rowBox.Checked = enabled;
                }

                // The Tag holds the row index, which the CheckedChanged handler reads back.
                rowBox.Tag = iRow;
                rowBox.Anchor = AnchorStyles.None;
                rowBox.CheckAlign = ContentAlignment.MiddleCenter;
                rowBox.CheckedChanged += OnRowBoxCheckedChanged;
                rowBox.Enabled = canEditWells;
                rowBoxes.Add(iRow, rowBox);
                tableLayoutPanelRows.Controls.Add(rowBox, 0, iRow);
            }
        }

        /// <summary>
        /// Keeps DisabledRows in step with the box, when an allocation exists, and then asks for a
        /// new allocation. Changes made while notify is false are ignored.
        /// </summary>
        private void OnRowBoxCheckedChanged(object sender, EventArgs e)
        {
            if (!notify)
            {
                return;
            }

            if (sender is CheckBox checkBox)
            {
                if (checkBox.Tag is int rowIndex)
                {
                    if (checkBox.Checked)
                    {
                        settings.WellAllocation?.DisabledRows.Remove(rowIndex);
                    }
                    else
                    {
                        settings.WellAllocation?.DisabledRows.Add(rowIndex);
                    }

                    RequestAllocateWells();
                }
            }
        }

        private void AddColumnButtons()
        {
            // Same preservation rule as for rows. Earlier states are reused only when the old and
            // new column counts match.
            Dictionary<int, bool> checkedBefore = columnBoxes.ToDictionary(x => x.Key, x => x.Value.Checked);

            foreach (var columnBox in columnBoxes.Values)
            {
                tableLayoutPanelColumns.Controls.Remove(columnBox);
                columnBox.CheckedChanged -= OnColumnBoxCheckedChanged;
                columnBox.Dispose();
            }

            columnBoxes.Clear();

            tableLayoutPanelColumns.SuspendLayout();
            tableLayoutPanelColumns.ColumnCount = plate.Columns;
            // The old styles are cleared and one style per column is added. Because every column
            // gets the same percentage, the columns share the width equally.
            tableLayoutPanelColumns.ColumnStyles.Clear();
            while (tableLayoutPanelColumns.ColumnCount > tableLayoutPanelColumns.ColumnStyles.Count)
            {
                tableLayoutPanelColumns.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            }

            for (int iColumn = 0; iColumn < plate.Columns; ++iColumn)
            {
                CheckBox columnBox = new CheckBox();

                // A column starts checked when there is no saved assignment or the assignment is
                // empty. Otherwise it is checked only if AssignedColumns contains it.
                bool enabled = settings.WellAllocation == null || settings.WellAllocation.AssignedColumns.Count == 0 || settings.WellAllocation.AssignedColumns.Contains(iColumn);

                if (checkedBefore.Count == plate.Columns && checkedBefore.ContainsKey(iColumn))
                {
                    columnBox.Checked = checkedBefore[iColumn] && enabled;
                }
                else
                {
                    columnBox.Checked = enabled;
                }

                columnBox.Tag = iColumn;
                columnBox.Width = 30;
                columnBox.Anchor = AnchorStyles.None;
                columnBox.CheckAlign = ContentAlignment.MiddleCenter;
                columnBox.CheckedChanged += OnColumnBoxCheckedChanged;
                columnBox.Enabled = canEditWells;
                columnBoxes.Add(iColumn, columnBox);
                tableLayoutPanelColumns.Controls.Add(columnBox, iColumn, 0);
            }
            tableLayoutPanelColumns.ResumeLayout();
        }

        /// <summary>
        /// Counterpart of OnRowBoxCheckedChanged for columns. It updates DisabledColumns and
        /// requests a new allocation.
        /// </summary>
        private void OnColumnBoxCheckedChanged(object sender, EventArgs e)
        {
            if (!notify)
            {
                return;
            }

            if (sender is CheckBox checkBox)
            {
                if (checkBox.Tag is int columnIndex)
                {
                    if (checkBox.Checked)
                    {
                        settings.WellAllocation?.DisabledColumns.Remove(columnIndex);
                    }
                    else
                    {
                        settings.WellAllocation?.DisabledColumns.Add(columnIndex);
                    }

                    RequestAllocateWells();
                }
            }
        }

        private void OnListBoxCompoundsSelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void OnListBoxCompoundsMeasureItem(object sender, MeasureItemEventArgs e)
        {
            // A fixed height of 50 leaves room for both text lines drawn in
            // OnListBoxCompoundsDrawItem.
            e.ItemHeight = 50;
        }

        private void OnListBoxCompoundsDrawItem(object sender, DrawItemEventArgs e)
        {
            // The list box can ask to draw index -1, for example when it is empty, and there is no
            // item to draw then.
            if (e.Index < 0)
            {
                return;
            }

            Brush blackBrush = Brushes.Black;

            Compound compound = (Compound)listBoxCompounds.Items[e.Index];

            // Each item is drawn into an off-screen bitmap of the item's size and then copied in
            // one step. Because the item is always filled with the compound's colour, the
            // selection highlight is not shown.
            using (var bitmap = new Bitmap(e.Bounds.Width, e.Bounds.Height))
            {
                using (Graphics bge = Graphics.FromImage(bitmap))
                {
                    using (var brush = new SolidBrush(compound.Color))
                    {
                        bge.FillRectangle(brush, new Rectangle(0, 0, e.Bounds.Width, e.Bounds.Height));
                    }

                    using (var font = new Font(FontFamily.GenericSansSerif, 12))
                    using (var smallFont = new Font(FontFamily.GenericSansSerif, 9))
                    {
                        string text = compound.CompoundID;
                        SizeF textSize = bge.MeasureString(text, font);
                        // Places the ID so that its bottom edge sits at the vertical middle. For
                        // example, with a height of 50 and text 19 high, the top is at 50 / 2 - 19
                        // = 6.
                        var textRect = new RectangleF(10, (e.Bounds.Height / 2) - textSize.Height, textSize.Width, textSize.Height);
                        bge.DrawString(text, font, blackBrush, textRect, StringFormat.GenericDefault);

                        if (compound.IsControl)
                        {
                            text = "Control";
                        }
                        else
                        {
                            // Non-control compounds show their dilution series as the second line,
                            // drawn in the smaller font.
                            text = compound.DilutionSeries.ToString(true);
                        }
                        textSize = bge.MeasureString(text, smallFont);
                        // The second line's bottom edge sits 5 pixels above the bottom of the
                        // item.
                        textRect = new RectangleF(10, e.Bounds.Height - 5 - textSize.Height, textSize.Width, textSize.Height);
                        bge.DrawString(text, smallFont, blackBrush, textRect, StringFormat.GenericDefault);

                        // The height is reduced by 1 so that the bottom border line falls inside
                        // the bitmap.
                        bge.DrawRectangle(Pens.Gray, new Rectangle(0, 0, e.Bounds.Width, e.Bounds.Height - 1));
                    }
                }
                e.Graphics.DrawImage(bitmap, new PointF(e.Bounds.Left, e.Bounds.Top));
            }
        }

        /// <summary>
        /// Any user change to the replicate count sends a new allocation request, unless Populate
        /// is running.
        /// </summary>
        private void OnToolStripNudReplicatesValueChanged(object sender, EventArgs e)
        {
            if (!notify)
            {
                return;
            }

            RequestAllocateWells();
        }

        private void RequestAllocateWells()
        {
            // The same selection that UpdateVisualization rebuilds, taken from the checked boxes
            // in ascending index order.
            List<int> availableRows = rowBoxes.Where(x => x.Value.Checked).Select(x => x.Key).OrderBy(x => x).ToList();
            List<int> availableColumns = columnBoxes.Where(x => x.Value.Checked).Select(x => x.Key).OrderBy(x => x).ToList();

            // Suspends the panel's updates while the handler runs, so it does not redraw for each
            // intermediate change.
            allocation.SuspendUpdate();
            EvtAllocateWells?.Invoke(this, new WellAllocationEventArgs((int)toolStripNudReplicates.Value, availableRows, availableColumns, plate.PlateLayout));
            allocation.ResumeUpdate();
        }

        /// <summary>
        /// Handles the Load event. The continuation after the await runs again on the UI thread,
        /// where it shows the panel and sets hasLoaded for later Populate calls.
        /// </summary>
        private async void OnPipetWizardWellAllocationLoad(object sender, EventArgs e)
        {
            //Wait seems to be needed to fix double-buffered painting
            await Task.Delay(100);
            allocation.Visible = true;
            hasLoaded = true;
        }

        private void OnToolStripComboBoxPlateTypesSelectedIndexChanged(object sender, EventArgs e)
        {
            if (notify)
            {
                // -1 means nothing is selected, for example when the items are cleared, and there
                // is no layout to apply.
                if (toolStripComboBoxPlateTypes.SelectedIndex == -1)
                {
                    return;
                }
                else
                {
                    InfoPlate.enPlateLayout pl = GetPlateLayout((string)toolStripComboBoxPlateTypes.SelectedItem);

                    //Check if wells available for pipetting and warn if the inserted plate is different
                    if(layoutInsertedPlate != pl)
                    {
                        // Warns only about a differing well count. The user's choice is applied
                        // either way.
                        CheckWellCountForNewPlateLayout(pl);
                    }
                    
                    // Rebuilds the page for the chosen layout with the current settings and edit
                    // mode. Populate itself ends with an allocation request.
                    Populate(settings, pl, canEditWells, layoutInsertedPlate);
                    RequestAllocateWells();
                }
            }
        }

        /// <summary>
        /// Checks the count of wells of the new layout and the existing layout and presents an warning if the number is not equal.
        /// The user can then decide whether to continue or to change the selected plate layout
        /// </summary>
        /// <param name="newLayout"></param>
        private void CheckWellCountForNewPlateLayout(InfoPlate.enPlateLayout newLayout)
        {
            // Compares only when the inserted plate's layout is known. With Undefined there is
            // nothing to compare against.
            if(layoutInsertedPlate != InfoPlate.enPlateLayout.Undefined)
            {
                InfoPlate newPlate = new InfoPlate(newLayout);
                InfoPlate oldPlate = new InfoPlate(layoutInsertedPlate);

                if(newPlate.WellCount != oldPlate.WellCount)
                {
                    MessageBox.Show("The well count of the selected plate differs from the well count of the inserted MEA plate. Please make sure to insert a MEA plate with the correct well count before starting the MEA experiment, otherwise this might lead to errors.", "Well count differs from inserted MEA Plate", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Check the possible chosen volumes for the new selected plate layout and adjust them if necessary
        /// </summary>
        /// <param name="newLayout"></param>
        private void CheckWellVolumeForPlateLayout(InfoPlate.enPlateLayout newLayout)
        {
            // With no layout selected, no volume limits can be derived.
            if (newLayout == InfoPlate.enPlateLayout.Undefined)
            {
                return;
            }

            var newPlate = new InfoPlate(newLayout);
            var max = PipetAutomationSettings.GetMaxVolumePerMeaWell(newPlate);
            var target = PipetAutomationSettings.GetDefaultTargetVolumePerMeaWell(newPlate);

            // Uses the smaller minimum volume of the two pipettes. A missing pipette counts as
            // 500, so with neither pipette present the floor is 500.
            var minVolume = (int)Math.Min(settings.Pipettor.LeftPipette?.MinimalVolume ?? 500, settings.Pipettor.RightPipette?.MinimalVolume ?? 500);

            var newMaxTargetVolume = false;
            var newDefaultTargetVolume = false;
            var newTransferVolume = false;

            // A target above the plate maximum is reset to the plate's default target. A target
            // that is within the maximum but differs from the default is kept and only reported.
            if (settings.TargetVolumePerMeaWell > max)
            {
                //Max volume exceeded --> adjust target volume to default
                newMaxTargetVolume = true;
                settings.TargetVolumePerMeaWell = target;
            }
            else if (settings.TargetVolumePerMeaWell != target)
            {
                //Target volume not equal to the recommended target volume but max is fine --> only notify
                newDefaultTargetVolume = true;
            }


            // When consolidating first, the transfer may not exceed the target. Otherwise, the
            // target plus the transfer may not exceed the maximum. For example, with max 1000,
            // target 600 and transfer 500, the transfer becomes 400. The floor of minVolume is
            // applied afterwards, so the result can still exceed the cap.
            if (settings.FirstConsolidateThenDispense && settings.TransferVolumeToMeaWell > settings.TargetVolumePerMeaWell)
            {
                newTransferVolume = true;
                settings.TransferVolumeToMeaWell = (long)Math.Min(settings.TransferVolumeToMeaWell, settings.TargetVolumePerMeaWell);
                settings.TransferVolumeToMeaWell = (long)Math.Max(settings.TransferVolumeToMeaWell, minVolume);
            }
            else if (!settings.FirstConsolidateThenDispense && settings.TransferVolumeToMeaWell > (max - settings.TargetVolumePerMeaWell))
            {
                newTransferVolume = true;
                settings.TransferVolumeToMeaWell = (long)Math.Min(settings.TransferVolumeToMeaWell, max - settings.TargetVolumePerMeaWell);
                settings.TransferVolumeToMeaWell = (long)Math.Max(settings.TransferVolumeToMeaWell, minVolume);
            }

            // No dialog is shown when no value was changed or flagged.
            if (!newMaxTargetVolume && !newDefaultTargetVolume && !newTransferVolume)
            {
                //Nothing to do --> return
                return;
            }

            // The message is built from one sentence for each condition that was hit, followed by
            // the final values for the user to check.
            var message = newMaxTargetVolume ? $"The configured Target Volume in Well exceeded the maximum well volume of the selected plate ({max} µl) and has been adjusted. " : String.Empty;
            message += newDefaultTargetVolume ? $"The configured Target Volume in Well differs from the recommended target volume ({target} µl) for the selected plate. " : string.Empty;
            message += newTransferVolume ? $"The configured Transfer Volume has been adjusted based on the configured Target Volume in Well and the maximum well volume. ": string.Empty;

            message += Environment.NewLine + Environment.NewLine + $"Please make sure that the Target Volume in Well ({settings.TargetVolumePerMeaWell} µl) and the Transfer Volume ({settings.TransferVolumeToMeaWell} µl) are correct or adjust them in the Global Settings!";
            MessageBox.Show(message, "Check Configured Volumes", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Check the configured volume for the 24 well plate if "Use multi-piepette for 24 well MEA" is set and show a dialog if volume is lower than 500 µl
        /// </summary>
        /// <param name="newLayout"></param>
        private void Check24WellVolumeForMultiChannelPipette(InfoPlate.enPlateLayout newLayout)
        {
            InfoPlate newPlate = new InfoPlate(newLayout);

            // Warns when a 24-well plate is used with the multi-pipette option and the target is
            // below 500. The settings are not changed here.
            if(newPlate.WellCount == 24 && settings.UseMultiPipetteFor24Well && settings.TargetVolumePerMeaWell < 500)
            {
                MessageBox.Show($"In order to use the 8-channel pipette with a 24 well MEA plate, the Target Volume in Well needs to be at least 500 µl. Please adjust either the Target Volume in Well in the Global Settings and make sure that enough volume is present in the MEA plate. Otherwise, please disable \"Use Multi-Channel Pipette for 24 Well MEA\" in the Global Settings.", "Incompatible Target Well Volume", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }
    }
}
