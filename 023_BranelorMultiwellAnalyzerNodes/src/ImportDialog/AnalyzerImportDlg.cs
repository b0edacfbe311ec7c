/*
 * Lists experiment files found under an input folder in a grouped two-level grid, lets the user
 * repair raw data and cutout paths, and hands the chosen experiments back through
 * SelectedExperiments. Scanning runs on background tasks in phases kept in scanState: folders are
 * walked first and the reader's add events put rows into the grid and queue each file name, then
 * every queued file is read in full and its row is updated or removed. Grid changes are marshalled
 * to the UI thread through Invoke. The scanInProgress event lets one scan run at a time, and
 * scanCancellationTokenSource lets a refresh or closing the form stop the current scan.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel; // BindingList
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Syncfusion.Grouping;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Grid.Grouping;

using Branelor.Multiwell.Utilities;

using ValueTupleStringLong = System.ValueTuple<System.String, System.Int64>;

namespace Branelor.Multiwell.AnalyzerNodes.ImportDialog
{
    /// <summary>
    /// Callers read SelectedExperiments once ShowDialog returns OK. The entries there come from
    /// deep copies or fresh reads made in OpenSelectedFiles, so they are separate from the objects
    /// the grid shows.
    /// </summary>
    public class AnalyzerImportDlg : Form
    {
        /// <summary>
        /// InitializeComponent must run before ConfigureGrid, because the grid control and the
        /// buttons it touches are created there. The dictionaries are built before the reader
        /// because the reader is given the experiments and multiRecordingFiles instances.
        /// RefreshFileList later clears these same instances in place instead of replacing them.
        /// </summary>
        public AnalyzerImportDlg(OpenFileSettings openSet)
        {
            this.Settings = openSet;
            InitializeComponent();

            experiments = new Dictionary<string, ExperimentFileInfo>();
            multiRecordingFiles = new Dictionary<ExperimentIdentifier, string>();
            fileViews = new Dictionary<string, FileView>();

            SelectedExperiments = new HashSet<ExperimentInfo>();

            ConfigureGrid();
            checkBoxRecursive.Checked = this.Settings.SearchInputPathRecursively;
            buttonSetCutoutDataPath.Enabled = false;
            buttonSetRawDataPath.Enabled = false;
            buttonOK.Enabled = false;

            // A missing folder is replaced by the default path and written back into openSet,
            // which is also Settings, so the caller's settings keep the fallback.
            if (!Directory.Exists(openSet.InputPath))
                openSet.InputPath = DefinedPaths.DefaultAnalyzerInputPath();
 
            SetInputFolder(openSet.InputPath);


            // No scan starts here; the first scan is started from OnHandleCreated, after the
            // reader and its event handlers are in place.
            experimentReader = new ExperimentInfoReader(Settings.Application, experiments, multiRecordingFiles);
            experimentReader.EvtAddFile += OnExperimentReaderAddFile;
            experimentReader.EvtAddNestedFile += OnExperimentReaderAddNestedFile;
            experimentReader.EvtUpdateFileEntry += OnExperimentReaderUpdateFileEntry;
        }


        void OnExperimentReaderUpdateFileEntry(object sender, ExperimentInfoReader.UpdateFileEntryEventArgs e)
        {
            UpdateEntry(e.FileName);
        }


        void OnExperimentReaderAddNestedFile(object sender, ExperimentInfoReader.AddNestedFileEventArgs e)
        {
            AddNestedFileView(e.ExperimentInfo, e.FileName);
        }


        /// <summary>
        /// Besides adding the top-level row, this queues the file name in scanState.FilesToScan so
        /// the second phase, ScanForFilesIteratively, reads that file in full later.
        /// </summary>
        void OnExperimentReaderAddFile(object sender, ExperimentInfoReader.AddFileEventArgs e)
        {
            AddFileView(e.ExperimentInfo);
            scanState.FilesToScan.Add(e.FileName);
        }


        /// <summary>
        /// Sets up a master-details grid: top-level FileView rows come from fileList and are
        /// grouped by directory, and NestedFileView rows from nestedFileList sit under the parent
        /// whose ExperimentFile matches. The relation and both source lists are registered before
        /// DataSource is assigned. Columns are hidden and resized only after that assignment,
        /// because the column descriptors are built from the bound list. The column names used here
        /// must match the property names of the view classes.
        /// </summary>
        void ConfigureGrid()
        {
            gridGroupingControlFiles.TopLevelGroupOptions.ShowFilterBar = true;
            gridGroupingControlFiles.TopLevelGroupOptions.ShowCaption = false;
            gridGroupingControlFiles.TopLevelGroupOptions.ShowAddNewRecordBeforeDetails = false;
            gridGroupingControlFiles.TopLevelGroupOptions.ShowAddNewRecordAfterDetails = false;

            gridGroupingControlFiles.ChildGroupOptions.IsExpandedInitialValue = true;
            gridGroupingControlFiles.ChildGroupOptions.ShowAddNewRecordBeforeDetails = false;
            gridGroupingControlFiles.ChildGroupOptions.ShowAddNewRecordAfterDetails = false;
            gridGroupingControlFiles.ChildGroupOptions.ShowCaption = true;

            gridGroupingControlFiles.NestedTableGroupOptions.IsExpandedInitialValue = false;
            gridGroupingControlFiles.NestedTableGroupOptions.ShowAddNewRecordBeforeDetails = false;
            gridGroupingControlFiles.NestedTableGroupOptions.ShowAddNewRecordAfterDetails = false;
            gridGroupingControlFiles.NestedTableGroupOptions.ShowCaption = true;

            gridGroupingControlFiles.ActivateCurrentCellBehavior = GridCellActivateAction.None;
            gridGroupingControlFiles.ShowRowHeaders = false;
            gridGroupingControlFiles.TableOptions.ListBoxSelectionMode = SelectionMode.MultiExtended;
            gridGroupingControlFiles.TableOptions.AllowDragColumns = true;
            // Rows are grouped by Directory, but that column is hidden further down, so the
            // directory only appears in the group caption that OnQueryCellStyleInfo tidies up.
            gridGroupingControlFiles.TableDescriptor.GroupedColumns.Add("Directory");
            gridGroupingControlFiles.TableDescriptor.AllowEdit = false;
            gridGroupingControlFiles.TableDescriptor.Appearance.AnyRecordFieldCell.WrapText = false;
            gridGroupingControlFiles.TableDescriptor.Appearance.AnyRecordFieldCell.Trimming 
                = System.Drawing.StringTrimming.EllipsisCharacter;
            gridGroupingControlFiles.TableDescriptor.Appearance.AnyCell.VerticalAlignment = GridVerticalAlignment.Middle;
            

            gridGroupingControlFiles.QueryCellStyleInfo += OnQueryCellStyleInfo;
            gridGroupingControlFiles.TableControlCellDoubleClick += OnTableDoubleClick;
            gridGroupingControlFiles.SelectedRecordsChanged += OnSelectedRecordChanged;
            gridGroupingControlFiles.TableDescriptor.SortedColumns.Changing += OnSortedColumnsChanging;
            gridGroupingControlFiles.HandleCreated += OnHandleCreated;

            // Define the "Experiments" table
            GridRelationDescriptor relDesc = new GridRelationDescriptor();
            relDesc.ChildTableName = "Nested Experiments";
            relDesc.RelationKind = RelationKind.RelatedMasterDetails;
            // Child rows are matched to a parent by equal ExperimentFile values, so every
            // NestedFileView must carry the same ExperimentFile string as its parent FileView.
            relDesc.RelationKeys.Add("ExperimentFile", "ExperimentFile");
            gridGroupingControlFiles.TableDescriptor.Relations.Add(relDesc);

            // Link the child table to the "Nested Experiments" data
            gridGroupingControlFiles.Engine.SourceListSet.Add("ParentExperiments", fileList);
            gridGroupingControlFiles.Engine.SourceListSet.Add("Nested Experiments", nestedFileList);

            // Display data table
            gridGroupingControlFiles.DataSource = fileList;

            // These columns stay in the data for grouping, lookups and the relation key, but they
            // are not shown.
            gridGroupingControlFiles.TableDescriptor.VisibleColumns.Remove("Directory");
            gridGroupingControlFiles.TableDescriptor.VisibleColumns.Remove("FullFileName");
            gridGroupingControlFiles.TableDescriptor.VisibleColumns.Remove("ExperimentFile");

            // Set up column widths
            gridGroupingControlFiles.TableDescriptor.Columns["FileName"].Width = 370;
            gridGroupingControlFiles.TableDescriptor.Columns["Date"].Width = 100;
            gridGroupingControlFiles.TableDescriptor.Columns["Plate"].Width = 120;
            gridGroupingControlFiles.TableDescriptor.Columns["Compound"].Width = 100;
            gridGroupingControlFiles.TableDescriptor.Columns["DilutionSeries"].Width = 200;
            gridGroupingControlFiles.TableDescriptor.Columns["Stimulation"].Width = 100;
            gridGroupingControlFiles.TableDescriptor.Columns["RawDataSize"].Width = 80;
            gridGroupingControlFiles.TableDescriptor.Columns["HasRawData"].Width = 60;

            AdjustHeaderNames(gridGroupingControlFiles.TableDescriptor);
            CoupleParentAndChildColumnWidths(gridGroupingControlFiles.TableDescriptor);





            // Set up the child tables
            GridTableDescriptor childTable = gridGroupingControlFiles.GetTableDescriptor("Nested Experiments");
            AdjustHeaderNames(childTable);

            childTable.Appearance.AnyRecordFieldCell.BackColor = System.Drawing.Color.LightGray;
            childTable.Appearance.AnyHeaderCell.BackColor = System.Drawing.Color.LightGray;
            childTable.AllowEdit = false;

            gridGroupingControlFiles.GetTableModel("Nested Experiments").SelectedRecordsChanged
                += OnChildSelectedRecordsChanged;
            gridGroupingControlFiles.GetTableControl("Nested Experiments").CellDoubleClick
                += OnChildTableCellDoubleClick;

            // The filter bar is switched back on by ScanFolderAndPopulateGrid once a scan ends
            // without being cancelled.
            AllowFilter(false);
        }


        /// <summary>
        /// Called for both the parent and the child table descriptor, so both views must expose
        /// every column named here. The numeric CellCultureAge column is hidden and its string form
        /// is shown instead.
        /// </summary>
        void AdjustHeaderNames(GridTableDescriptor table)
        {
            table.Columns["FileName"].HeaderText = "File Name";
            table.Columns["DilutionSeries"].HeaderText = "Dilution Series";
            table.Columns["RawDataSize"].HeaderText = "Raw Data Size";
            table.Columns["HasRawData"].HeaderText = "Raw Data";

            table.Columns["LabBook_StudyID"].HeaderText = "Study ID";
            table.Columns["LabBook_StudyName"].HeaderText = "Study Name";
            table.Columns["LabBook_ExperimentID"].HeaderText = "Experiment ID";
            table.Columns["LabBook_PlateID"].HeaderText = "Plate ID";
            table.Columns["LabBook_CellLineID"].HeaderText = "Cell Line ID";
            table.Columns["LabBook_CellLineName"].HeaderText = "Cell Line Name";
            table.VisibleColumns.Remove("LabBook_CellCultureAge");
            table.Columns["LabBook_CellCultureAgeString"].HeaderText = "Cell Culture Age";
            table.Columns["LabBook_DilutionMedium"].HeaderText = "Dilution Medium";
            table.Columns["LabBook_Institution"].HeaderText = "Institution";
            table.Columns["LabBook_Director"].HeaderText = "Director";
            table.Columns["LabBook_Lab"].HeaderText = "Lab";
            table.Columns["LabBook_Scientist"].HeaderText = "Scientist";
            table.Columns["LabBook_Operator"].HeaderText = "Operator";
            table.Columns["LabBook_Notes"].HeaderText = "Notes";
        }


        /// <summary>
        /// The handle can be created more than once. The first time, a full refresh starts the
        /// scan. Later, if the scan has not reached Finished, it is restarted with a new token
        /// source and continues from the phase stored in scanState, because the grid helpers drop
        /// their updates while no handle exists.
        /// </summary>
        async void OnHandleCreated(object sender, EventArgs e)
        {
            if (firstRun)
            {
                firstRun = false;
                await RefreshFileList();
            }
            else if (scanState.State != FileScanState.enState.Finished)
            {
                scanCancellationTokenSource?.Dispose();
                scanCancellationTokenSource = new System.Threading.CancellationTokenSource();
                System.Threading.Tasks.Task.Run(() => ScanFolderAndPopulateGrid());
            }
        }


        /// <summary>
        /// Comparers are attached only when a sort column is added and has none yet. Size, date and
        /// dilution cells hold formatted text (see FileView.BytesToString and DateTimeToString),
        /// and plain text order would compare them character by character.
        /// </summary>
        void OnSortedColumnsChanging(object sender, Syncfusion.Collections.ListPropertyChangedEventArgs e)
        {
            if (e.Action == Syncfusion.Collections.ListPropertyChangedType.Add)
            {
                if (e.Item is SortColumnDescriptor desc)
                {
                    if (desc.Name == "RawDataSize" && desc.Comparer == null)
                        desc.Comparer = new SizeComparer();
                    else if (desc.Name == "Date" && desc.Comparer == null)
                        desc.Comparer = new DateComparer();
                    else if (desc.Name == "DilutionSeries" && desc.Comparer == null)
                        desc.Comparer = new DilutionSeriesComparer();
                }
            }
        }


        /// <summary>
        /// Walks the relation tree depth first. Each child column whose name also exists in the
        /// parent table is set to follow the parent column's width, so nested rows line up under
        /// their parent columns.
        /// </summary>
        void CoupleParentAndChildColumnWidths(GridTableDescriptor descriptor)
        {
            if (descriptor == null)
                return;
            foreach (GridRelationDescriptor relDesc in descriptor.Relations)
            {
                for (int iColumn = 0; iColumn < relDesc.ChildTableDescriptor.VisibleColumns.Count; iColumn++)
                {
                    string columnName = relDesc.ChildTableDescriptor.Columns[iColumn].Name;
                    if (relDesc.ParentTableDescriptor.Columns.Contains(columnName))
                    {
                        relDesc.ChildTableDescriptor.Columns[iColumn].ResetTrackWidthOfParentColumn();
                        relDesc.ChildTableDescriptor.Columns[iColumn].TrackWidthOfParentColumn = columnName;
                    }
                }
                CoupleParentAndChildColumnWidths(relDesc.ChildTableDescriptor);
            }
        }


        /// <summary>
        /// A child selection enables both path buttons but not OK. It also sets
        /// lastSelectionWasMainTable to false, so the path buttons then act on the nested
        /// experiment.
        /// </summary>
        void OnChildSelectedRecordsChanged(object sender, SelectedRecordsChangedEventArgs e)
        {
            if (e.Action == SelectedRecordsChangedType.Added)
            {
                ShowInfosForSelectedChildRow();
                buttonSetCutoutDataPath.Enabled = true;
                buttonSetRawDataPath.Enabled = true;
                lastSelectionWasMainTable = false;
            }
        }


        /// <summary>
        /// Removing a selection disables OK only when GetSelectedExperiments finds nothing in
        /// either table. A child row that is still selected therefore keeps OK enabled.
        /// </summary>
        void OnSelectedRecordChanged(object sender, SelectedRecordsChangedEventArgs e)
        {
            if (e.Action == SelectedRecordsChangedType.Added)
            {
                ShowInfosForSelectedRow();
                buttonSetCutoutDataPath.Enabled = true;
                buttonSetRawDataPath.Enabled = true;
                lastSelectionWasMainTable = true;
                buttonOK.Enabled = true;
            }
            else if (GetSelectedExperiments().Count == 0)
                buttonOK.Enabled = false;
        }


        /// <summary>
        /// Double-clicks in column 0 of the child table are ignored; any other column opens the
        /// current selection.
        /// </summary>
        async void OnChildTableCellDoubleClick(object sender, GridCellClickEventArgs e)
        {
            if (e.ColIndex > 0)
                await OpenSelectedFiles();
        }


        async void OnTableDoubleClick(object sender, GridTableControlCellClickEventArgs e)
        {
            // Only cells with both a row index and a column index above 2 open files.
            if (e.Inner.RowIndex > 2 && e.Inner.ColIndex > 2)
                await OpenSelectedFiles();
        }


        /// <summary>
        /// For a group caption, the "Directory: " prefix is removed, and a caption ending in " 1
        /// Items" is changed to end in " 1 Item". A caption ending in " 11 Items" does not match,
        /// because the suffix check includes the leading space.
        /// </summary>
        void OnQueryCellStyleInfo(object sender, GridTableCellStyleInfoEventArgs e)
        {
            if (e.TableCellIdentity.TableCellType == GridTableCellType.GroupCaption && e.TableCellIdentity.GroupedColumn != null)
            {
                if (e.Style.Text != null)
                {
                    e.Style.Text = e.Style.Text.Replace("Directory: ", "");
                    if (e.Style.Text.EndsWith(" 1 Items"))
                        e.Style.Text = e.Style.Text.Replace(" 1 Items", " 1 Item");
                }

                e.Style.Font.FontStyle = System.Drawing.FontStyle.Bold;
                e.Style.Font.Size = 9;
            }
            // The expand button of a parent row whose first nested table has no records after
            // filtering is turned into a Static cell, so the row shows no button that would open
            // an empty list.
            if (e.TableCellIdentity.TableCellType == GridTableCellType.NestedTableButton)
            {
                Record currentRecord = e.TableCellIdentity.DisplayElement.ParentRecord;
                if (currentRecord != null)
                {
                    if (currentRecord.NestedTables.Count > 0)
                    {
                        Table nested = currentRecord.NestedTables[0].ChildTable as Table;
                        if (nested.GetFilteredRecordCount() == 0)
                            e.Style.CellType = "Static";
                    }
                }
            }
            // Caption and summary text may be cut off in narrow cells, so the full text is also
            // set as the cell's tooltip.
            if (e.TableCellIdentity.TableCellType == GridTableCellType.NestedTableCaption ||
                e.TableCellIdentity.TableCellType == GridTableCellType.NestedTableTotalSummary)
            {
                e.Style.CellTipText = e.Style.Text;
            }
        }


        /// <summary>
        /// Looks the row up in experiments by FullFileName; the Dictionary indexer throws if that
        /// key is absent. The cutout label always shows the first experiment. The raw data row is
        /// hidden for a multi-experiment Mwa file and shown again in every other case, so a
        /// previous selection cannot leave it hidden.
        /// </summary>
        void ShowInfosForSelectedRow()
        {
            FileView view = GetSelectedFileView();
            if (view != null)
            {
                ExperimentFileInfo fileInfo = experiments[view.FullFileName];
                if (fileInfo.Count > 0)
                {
                    SetFileLabel(labelCutoutFile, fileInfo[0].CutoutFile, fileInfo[0].CutoutFileExists);

                    // For Mea Analyzer files show information only for the first experiment
                    if (fileInfo.FileType == ExperimentInfo.enFileType.Mwa && fileInfo.Count > 1)
                    {
                        labelRawDataLabel.Visible = false;
                        labelRawDataFile.Visible = false;
                        buttonSetRawDataPath.Visible = false;
                    }
                    else
                    {
                        labelRawDataLabel.Visible = true;
                        labelRawDataFile.Visible = true;
                        buttonSetRawDataPath.Visible = true;

                        SetFileLabel(labelRawDataFile, fileInfo[0].RawDataFile, fileInfo[0].RawDataFileExists);
                    }
                }
            }
        }


        /// <summary>
        /// Example: a missing file "D:\run.mwd" is shown as "D:\run.mwd (File not found!)" in red;
        /// an existing file is shown unchanged in black.
        /// </summary>
        void SetFileLabel(System.Windows.Forms.Label label, string fileName, bool fileExists)
        {
            label.Text = fileName;
            if (fileExists)
                label.ForeColor = System.Drawing.Color.Black;
            else
            {
                label.Text += " (File not found!)";
                label.ForeColor = System.Drawing.Color.Red;
            }
        }


        /// <summary>
        /// The nested row only carries a file name, so the matching experiment is the first one
        /// whose ResultFile ends with that name. The raw data row is made visible again because a
        /// previous parent selection may have hidden it.
        /// </summary>
        void ShowInfosForSelectedChildRow()
        {
            NestedFileView nestedView = GetSelectedChildFileView();
            if (nestedView != null)
            {
                // Get all infos for this file
                IEnumerable<ExperimentInfo> expInfos = experiments[nestedView.ExperimentFile];
                ExperimentInfo info = expInfos.FirstOrDefault(x => x.ResultFile.EndsWith(nestedView.FileName));
                if (info != null)
                {
                    labelRawDataLabel.Visible = true;
                    labelRawDataFile.Visible = true;
                    buttonSetRawDataPath.Visible = true;

                    SetFileLabel(labelCutoutFile, info.CutoutFile, info.CutoutFileExists);
                    SetFileLabel(labelRawDataFile, info.RawDataFile, info.RawDataFileExists);
                }
            }
        }


        /// <summary>
        /// Only the first selected record is returned, even when several are selected.
        /// </summary>
        FileView GetSelectedFileView()
        {
            if (gridGroupingControlFiles.TableModel.Table.SelectedRecords.Count > 0)
                return (FileView)gridGroupingControlFiles.TableModel.Table.SelectedRecords[0].Record.GetData();
            return null;
        }


        NestedFileView GetSelectedChildFileView()
        {
            GridTableModel model = gridGroupingControlFiles.GetTableModel("Nested Experiments");
            if (model.Table.SelectedRecords.Count > 0)
                return (NestedFileView)model.Table.SelectedRecords[0].Record.GetData();
            return null;
        }


        /// <summary>
        /// Merges the selections of both tables into a list of ExperimentFileInfo from experiments.
        /// A child row adds its parent file's entry, and Contains stops a file from being added
        /// twice when it is selected in both tables. Rows whose file is no longer in experiments
        /// are skipped. Main-table picks come first.
        /// </summary>
        List<ExperimentFileInfo> GetSelectedExperiments()
        {
            List<ExperimentFileInfo> result = new List<ExperimentFileInfo>();
            foreach (SelectedRecord sr in gridGroupingControlFiles.TableModel.Table.SelectedRecords)
            {
                string file = ((FileView)sr.Record.GetData()).FullFileName;
                if (experiments.ContainsKey(file) && !result.Contains(experiments[file]))
                    result.Add(experiments[file]);
            }
            foreach (SelectedRecord sr in gridGroupingControlFiles.GetTableModel("Nested Experiments").Table.SelectedRecords)
            {
                string file = ((NestedFileView)sr.Record.GetData()).ExperimentFile;
                if (experiments.ContainsKey(file) && !result.Contains(experiments[file]))
                    result.Add(experiments[file]);
            }

            return result;
        }

        /// <summary>
        /// Builds SelectedExperiments from the current selection, asks about missing raw data and
        /// large cutout files, then closes the form with OK. If the user cancels, or if no file
        /// survives the read step, the dialog stays open.
        /// </summary>
        async System.Threading.Tasks.Task OpenSelectedFiles()
        {
            // Cleared first so that pressing OK again after a Cancel in the raw data prompt starts
            // from an empty set.
            SelectedExperiments.Clear();

            // Copy the experiments because the code will work on them in background threads, while
            // preventing to refresh the plates in the GUI.
            List<ExperimentFileInfo> selected = GetSelectedExperiments().Select(x=>x.DeepCopy()).ToList();

            // If a file has not been scanned (i.e. no info available, only a file name), do it now
            foreach (ExperimentFileInfo unopened in selected.Where(x=>! x.HasBeenOpened).ToList())
            {
                // The Where result was copied with ToList, because entries are removed from and
                // added to selected inside this loop. A file whose read returns null is dropped
                // from the import.
                ExperimentFileInfo temp = await experimentReader.GetInfoFromFile(unopened.ExperimentFile, unopened.FileType);
                selected.Remove(unopened);
                if (temp != null)
                    selected.Add(temp);
            }

            // Experiments without a raw data file are left out of SelectedExperiments but listed
            // here for the prompt below.
            List<string> missingRawData = new List<string>();
            // Pairs of result file name and cutout size in bytes.
            List<ValueTupleStringLong> cutoutFilesWithSizeAbove1GB = new List<ValueTupleStringLong>();

            if (selected.Count > 0)
            {
                foreach (ExperimentFileInfo selection in selected)
                {
                    // If raw data file is missing, at that experiment to the list and skip it
                    foreach (ExperimentInfo exp in selection)
                    {
                        // Nasty fix: for mea-analyzer, we store the result file name in ExperimentFile!
                        if (selection.FileType == ExperimentInfo.enFileType.Mwa)
                            exp.ResultFile = selection.ExperimentFile;

                        // SelectedExperiments is a HashSet, so adding the same instance twice
                        // keeps a single entry.
                        if (exp.RawDataFileExists)
                            SelectedExperiments.Add(exp);
                        else
                        {
                            missingRawData.Add(exp.ResultFile);
                            continue;
                        }
                    }

                    // If cutout file is too large, store to ask whether to skip import
                    foreach (ExperimentInfo exp in selection)
                    {
                        // The limit is 1024³ = 1,073,741,824 bytes. Every experiment in the file
                        // is checked, including those skipped for missing raw data.
                        if (exp.CutoutFileSize > 1024L * 1024L * 1024L)
                            cutoutFilesWithSizeAbove1GB.Add(new ValueTupleStringLong(exp.ResultFile, exp.CutoutFileSize));
                    }
                }

                if (missingRawData.Count > 0)
                {
                    string message = "The following experiments cannot be loaded because they are missing raw data files: " + Environment.NewLine + Environment.NewLine;
                    foreach (string file in missingRawData)
                        message += file + Environment.NewLine;
                    message += Environment.NewLine + Environment.NewLine;
                    message += "Do you want to proceed without these files?";

                    // Cancel clears the partial result and returns without closing. OK continues
                    // with the experiments that have raw data.
                    if (MessageBox.Show(message, "Missing Raw Data Files", MessageBoxButtons.OKCancel, MessageBoxIcon.Question)
                        == DialogResult.Cancel)
                    {
                        SelectedExperiments.Clear();
                        return;
                    }
                }

                if (cutoutFilesWithSizeAbove1GB.Count > 0)
                {
                    string message = "The following experiments have cutout files (extension .mwc) with sizes exceeding 1 GB:" + Environment.NewLine + Environment.NewLine;
                    // The size is given in gigabytes with one decimal place; for example,
                    // 1,610,612,736 bytes / 1024 / 1024 / 1024 = 1.5, listed as "(1.5 GB)".
                    foreach ((string file, long size) in cutoutFilesWithSizeAbove1GB)
                        message += file + " (" + (size / 1024.0 / 1024 / 1024).ToRoundedString(1) + " GB)" + Environment.NewLine;
                    message += Environment.NewLine + "It might take a long time to import these files. Click \"Yes\" to import them anyway or \"No\" to skip importing these .mwc files";

                    // "No" does not drop the experiments. It sets SkipCutoutFile on every selected
                    // experiment whose ResultFile matches a listed file, so they are imported
                    // without their cutout data.
                    if (MessageBox.Show(message, "Importing Large Cutout Files", MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
                        == DialogResult.No)
                    {
                        foreach ((string file, long size) in cutoutFilesWithSizeAbove1GB)
                        {
                            foreach (ExperimentInfo experiment in SelectedExperiments.Where(x => x.ResultFile == file))
                                experiment.SkipCutoutFile = true;
                        }
                    }
                }

                // Closing here happens only when at least one file survived the read step, even if
                // SelectedExperiments ended up empty.
                DialogResult = DialogResult.OK;
                Close();
            }
        }


        /// <summary>
        /// The list is rescanned only when the user confirms a folder; Cancel leaves the current
        /// path and list unchanged.
        /// </summary>
        async void OnButtonSetInputFolderClick(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.ShowNewFolderButton = false;
                dlg.SelectedPath = Settings.InputPath;
                dlg.Description = "Select a folder containing Multiwell files.";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    SetInputFolder(dlg.SelectedPath);
                    await RefreshFileList();
                }
            }
        }


        void SetInputFolder(string path)
        {
            Settings.InputPath = path;
            labelInputFolder.Text = Settings.InputPath;
        }


        /// <summary>
        /// Cancels the current scan and waits for it to release scanInProgress before clearing the
        /// shared lists. The wait runs on a pool thread because the scan calls Invoke, which needs
        /// the UI thread to be free; blocking the UI thread here would stall both. After the await
        /// the code is back on the caller's context, so the bound lists are cleared on the UI
        /// thread. fileViews gets a new instance, while the dictionaries shared with the reader are
        /// cleared in place.
        /// </summary>
        async System.Threading.Tasks.Task RefreshFileList()
        {
            scanCancellationTokenSource?.Cancel();   // This will cancel the running task
            scanCancellationTokenSource?.Dispose();
            scanCancellationTokenSource = new System.Threading.CancellationTokenSource();

            // Wait until any currently running scan have stopped
            await System.Threading.Tasks.Task.Run(()=>scanInProgress.WaitOne());

            fileList.Clear();
            nestedFileList.Clear();
            experiments.Clear();
            multiRecordingFiles.Clear();
            fileViews = new Dictionary<string, FileView>();

            // Resetting scanState makes the next scan begin at the NotStarted phase. Set then
            // releases the event that WaitOne above consumed, so the new scan below can take it.
            scanState.Reset();
            AllowFilter(false);
            scanInProgress.Set();   // Release lock (so that a new scan can run)

            // Start the scan in the background.
            System.Threading.Tasks.Task.Run(() => ScanFolderAndPopulateGrid());
        }


        /// <summary>
        /// A small state machine: NotStarted collects folders, Folders adds file rows per
        /// directory, and Files reads each queued file. A phase moves on only if it was not
        /// cancelled, so a stopped scan can be resumed from its phase. The event is held for the
        /// whole run and is always released in finally.
        /// </summary>
        async System.Threading.Tasks.Task ScanFolderAndPopulateGrid()
        {
            scanInProgress.WaitOne();
            try
            {
                if (scanState.State == FileScanState.enState.NotStarted)
                {
                    // With recursion on, subfolders are appended depth first after the root. For a
                    // root A containing A\B\C and A\D, the list is A, A\B, A\B\C, A\D.
                    scanState.FoldersToScan = new List<string>() { Settings.InputPath };
                    if (Settings.SearchInputPathRecursively)
                        GetAllSubfolders(Settings.InputPath);

                    scanState.State = FileScanState.enState.Folders;
                }

                if (scanState.State == FileScanState.enState.Folders)
                    await ScanInputFolderByExtension(scanCancellationTokenSource.Token);

                if (scanState.State == FileScanState.enState.Files)
                    ScanInputFolder(scanCancellationTokenSource.Token);
            }
            finally
            {
                scanInProgress.Set();
                if (!scanCancellationTokenSource.Token.IsCancellationRequested)
                    AllowFilter(true);
            }
        }

        /// <summary>
        /// A folder that cannot be listed throws and is skipped together with its subtree. Entries
        /// already added before the failure stay in the list.
        /// </summary>
        void GetAllSubfolders(string folder)
        {
            try
            {
                foreach (string sub in Directory.GetDirectories(folder))
                {
                    scanState.FoldersToScan.Add(sub);
                    GetAllSubfolders(sub);
                }
            }
            catch (Exception)
            {
                // Skip subfolders which we cannot read
            }
        }


        /// <summary>
        /// Here the values from GetNext are used as directories, and null ends the loop. An
        /// exception in one directory is swallowed so the remaining directories are still
        /// processed. On cancellation the phase stays Folders.
        /// </summary>
        async System.Threading.Tasks.Task ScanInputFolderByExtension(System.Threading.CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested)
                return;
            string directory = scanState.GetNext();
            while (directory != null)
            {
                if (cancelToken.IsCancellationRequested)
                    return;

                try
                {
                    await AddFileNamesInDirectory(directory, cancelToken);
                }
                catch (Exception)
                {
                    
                }
                
                scanState.LastScanned = directory;
                directory = scanState.GetNext();
            }

            if (!cancelToken.IsCancellationRequested)
            {
                scanState.LastScanned = "";
                scanState.State = FileScanState.enState.Files;
            }
        }


        /// <summary>
        /// .mwr files are added before Mwa files, and the token is checked between the two. Rows
        /// reach the grid only through the reader's add events handled above.
        /// </summary>
        async System.Threading.Tasks.Task AddFileNamesInDirectory(string directory, System.Threading.CancellationToken token)
        {
            try
            {
                experimentReader.AddMwrFilesInDirectory(directory, token);
                if (token.IsCancellationRequested)
                    return;

                experimentReader.AddMwaFilesInDirectory(directory, token);
                if (token.IsCancellationRequested)
                    return;
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Without a handle, Control.Invoke cannot marshal the call, so the row is dropped;
        /// OnHandleCreated restarts an unfinished scan later. Invoke is synchronous, so the
        /// background scan waits until the row is in fileList. A file already present in fileViews
        /// is not added again.
        /// </summary>
        void AddFileView(ExperimentFileInfo fileInfo)
        {
            if (!IsHandleCreated)
                return;
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateAddFileView(AddFileView),
                    new object[] { fileInfo });
                return;
            }
            if (!fileViews.ContainsKey(fileInfo.ExperimentFile))
            {
                FileView view = new FileView(fileInfo.ExperimentFile);
                view.Date = FileView.DateTimeToString(fileInfo.DateTime);
                view.Type = fileInfo.FileType.ToString();
                fileList.Add(view);
                fileViews.Add(fileInfo.ExperimentFile, view);
            }
        }


        /// <summary>
        /// A file that failed to read loses both its grid row and its experiments entry. A
        /// successful read replaces the entry only if the file is still in experiments, then
        /// refreshes its row. Finished is set only after a pass that was not cancelled.
        /// </summary>
        void ScanInputFolder(System.Threading.CancellationToken token)
        {
            foreach (ExperimentFileInfo file in ScanForFilesIteratively(token))
            {
                if (token.IsCancellationRequested)
                    return;

                if (file.HasError)
                {
                    RemoveFileView(file);
                    if (experiments.ContainsKey(file.ExperimentFile))
                        experiments.Remove(file.ExperimentFile);
                }
                else
                {
                    if (experiments.ContainsKey(file.ExperimentFile))
                    {
                        experiments[file.ExperimentFile] = file;
                        UpdateEntry(file.ExperimentFile);
                    }
                }
            }

            if (!token.IsCancellationRequested)
            {
                scanState.LastScanned = "";
                scanState.State = FileScanState.enState.Finished;
            }
        }


        /// <summary>
        /// DelegateAddFileView has the matching signature (one ExperimentFileInfo, no result), so
        /// it is reused for this marshalled call.
        /// </summary>
        void RemoveFileView(ExperimentFileInfo file)
        {
            if (!IsHandleCreated)
                return;
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateAddFileView(RemoveFileView),
                    new object[] { file });
                return;
            }
            if (fileViews.ContainsKey(file.ExperimentFile))
            {
                FileView view = fileViews[file.ExperimentFile];
                fileList.Remove(view);
                fileViews.Remove(file.ExperimentFile);
            }
        }


        /// <summary>
        /// Acts only when both the data entry and the row exist for the key. TableDirty makes the
        /// grid re-read the changed view. The info labels are refreshed when the updated row is the
        /// one currently selected.
        /// </summary>
        void UpdateEntry(string entryKey)
        {
            if (!IsHandleCreated)
                return;
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateUpdateEntry(UpdateEntry), new object[] { entryKey });
                return;
            }

            if (experiments.TryGetValue(entryKey, out ExperimentFileInfo fileInfo)
                && fileViews.TryGetValue(entryKey, out FileView view))
            {
                view.UpdateForFileInfo(fileInfo);
                gridGroupingControlFiles.Table.TableDirty = true;
                FileView selectedView = GetSelectedFileView();
                if (selectedView != null && selectedView.ExperimentFile == view.ExperimentFile)
                    ShowInfosForSelectedRow();
            }
        }


        /// <summary>
        /// A lazy iterator that runs on the caller's background thread. Here the values from
        /// GetNext are file names, and names no longer in experiments are skipped. Each file is
        /// read on a pool task. GetInfoFromFile returns a task, and Task.Run unwraps it, so
        /// task.Result is the file info itself.
        /// </summary>
        IEnumerable<ExperimentFileInfo> ScanForFilesIteratively(System.Threading.CancellationToken cancelToken)
        {
            string file = scanState.GetNext();
            while (file != null)
            {
                if (cancelToken.IsCancellationRequested)
                    yield break;

                if (!experiments.ContainsKey(file))
                {
                    scanState.LastScanned = file;
                    file = scanState.GetNext();
                    continue;
                }
                // The lambda captures localFile instead of file, because file is reassigned at the
                // end of each pass.
                string localFile = file;

                System.Threading.Tasks.Task<ExperimentFileInfo> task =
                    System.Threading.Tasks.Task.Run(() =>
                        experimentReader.GetInfoFromFile(localFile, experiments[localFile].FileType));
                try
                {
                    // Wait(cancelToken) lets a cancel stop the waiting at once and end the
                    // iteration. The read task is not stopped by this and keeps running.
                    task.Wait(cancelToken);
                }
                catch (OperationCanceledException)
                {
                    yield break;
                }
                ExperimentFileInfo fileInfo = task.Result;

                if (fileInfo != null)
                    yield return fileInfo;
                else
                {
                    // A null read becomes an error entry, so ScanInputFolder removes the row
                    // instead of leaving it unread.
                    fileInfo = ExperimentFileInfo.FromError(file);
                    yield return fileInfo;
                }
                // LastScanned moves forward only after the caller has handled the yielded item,
                // because the iterator resumes here on the next MoveNext.
                scanState.LastScanned = file;
                file = scanState.GetNext();
            }
        }

        /// <summary>
        /// Unlike AddFileView, rows are appended without checking for an existing entry. The parent
        /// link comes from experimentName, which must equal the parent's ExperimentFile.
        /// </summary>
        void AddNestedFileView(ExperimentInfo info, string experimentName)
        {
            if (!IsHandleCreated)
                return;
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateAddNestedFileView(
                    AddNestedFileView),
                    new object[] { info, experimentName });
                return;
            }

            NestedFileView view = new NestedFileView(experimentName, info.ResultFile);
            view.UpdateForFileInfo(info);
            nestedFileList.Add(view);
        }


        async void OnButtonRefreshClick(object sender, EventArgs e)
        {
            await RefreshFileList();
        }


        /// <summary>
        /// Only the setting is stored. It is read when a scan starts from NotStarted, so it takes
        /// effect on the next refresh.
        /// </summary>
        void OnCheckBoxRecursiveCheckedChanged(object sender, EventArgs e)
        {
            Settings.SearchInputPathRecursively = checkBoxRecursive.Checked;
        }


        /// <summary>
        /// lastSelectionWasMainTable is set by the two selection handlers, so the button acts on
        /// whichever table was clicked last.
        /// </summary>
        void OnButtonSetRawDataPathClick(object sender, EventArgs e)
        {
            if (lastSelectionWasMainTable)
                SelectExperimentRawDataFile();
            else
                SelectedNestedRawDataFile();
        }


        /// <summary>
        /// Only the first experiment of the first selected file gets the new path. That object is
        /// the one held in experiments, so ShowInfosForSelectedRow shows the change right away.
        /// </summary>
        void SelectExperimentRawDataFile()
        {
            List<ExperimentFileInfo> selected = GetSelectedExperiments();
            if (selected.Count > 0)
            {
                ExperimentFileInfo fileInfo = selected[0];

                string kindOfChip = "Multiwell";
                string fileExtension = ".mwd";

                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Title = "Select " + kindOfChip + " raw data file";
                    openFileDialog.Filter = kindOfChip + " file (" + fileExtension + ")|*" + fileExtension;

                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        fileInfo[0].RawDataFile = openFileDialog.FileName;
                        ShowInfosForSelectedRow();
                    }
                }
            }
        }


        /// <summary>
        /// The chosen file's size and existence are written straight into the nested row. The
        /// matching experiment in experiments then gets the new path and size, and UpdateEntry
        /// refreshes the parent row. OpenFileDialog checks by default that the file exists, so
        /// reading the length expects an existing file.
        /// </summary>
        void SelectedNestedRawDataFile()
        {
            NestedFileView nestedView = GetSelectedChildFileView();
            if (nestedView != null && experiments.ContainsKey(nestedView.ExperimentFile))
            {
                ExperimentFileInfo fileInfo = experiments[nestedView.ExperimentFile];

                string kindOfChip = "Multiwell";
                string fileExtension = ".mwd";

                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Title = "Select " + kindOfChip + " raw data file";
                    openFileDialog.Filter = kindOfChip + " file (" + fileExtension + ")|*" + fileExtension;

                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        string newPath = openFileDialog.FileName;
                        long newSize = new FileInfo(newPath).Length;
                        nestedView.HasRawData = File.Exists(newPath);
                        nestedView.RawDataSize = FileView.BytesToString(newSize);

                        // There may several experiments in one Multiwell-Analyzer .mwr file.
                        // Must find the correct one.
                        ExperimentInfo experiment = fileInfo.FirstOrDefault(x => Path.GetFileName(x.ResultFile) == nestedView.FileName);
                        if (experiment != null)
                        {
                            experiment.RawDataFile = newPath;
                            experiment.RawDataFileSize = newSize;
                            UpdateEntry(fileInfo.ExperimentFile);
                        }

                        ShowInfosForSelectedChildRow();
                    }
                }
            }
        }


        void OnButtonSetCutoutDataPathClick(object sender, EventArgs e)
        {
            if (lastSelectionWasMainTable)
                SelectExperimentCutoutFile();
            else
                SelectNestedCutoutFile();
        }


        /// <summary>
        /// Assigns the cutout path of the first experiment in the first selected file, then redraws
        /// the labels from the same object.
        /// </summary>
        void SelectExperimentCutoutFile()
        {
            List<ExperimentFileInfo> selected = GetSelectedExperiments();
            if (selected.Count > 0)
            {
                ExperimentFileInfo fileInfo = selected[0];

                string kindOfChip = "Multiwell";
                string fileExtension = ".mwc";

                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Title = "Select " + kindOfChip + " cutout file";
                    openFileDialog.Filter = kindOfChip + " file (" + fileExtension + ")|*" + fileExtension;

                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        fileInfo[0].CutoutFile = openFileDialog.FileName;
                        ShowInfosForSelectedRow();
                    }
                }
            }
        }


        /// <summary>
        /// The size is read once from the chosen file and copied, together with the path, into
        /// every experiment of the container file. This size is what the 1 GB check in
        /// OpenSelectedFiles reads.
        /// </summary>
        void SelectNestedCutoutFile()
        {
            NestedFileView nestedView = GetSelectedChildFileView();
            if (nestedView != null && experiments.ContainsKey(nestedView.ExperimentFile))
            {
                ExperimentFileInfo fileInfo = experiments[nestedView.ExperimentFile];

                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Title = "Select Multiwell cutout data file";
                    openFileDialog.Filter = "Multiwell file (*.mwc)|*.mwc";

                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        string newFile = openFileDialog.FileName;

                        // There may several experiments in one Multiwell-Analyzer .mwr file.
                        // Must find the correct one and assign the cutout to _all_ experiments in this file.
                        ExperimentInfo experiment = fileInfo.FirstOrDefault(x => Path.GetFileName(x.ResultFile) == nestedView.FileName);
                        if (experiment != null)
                        {
                            experiment.CutoutFile = newFile;
                            UpdateEntry(fileInfo.ExperimentFile);

                            long newSize = new FileInfo(experiment.CutoutFile).Length;
                            foreach (ExperimentInfo exp in fileInfo)
                            {
                                exp.CutoutFile = experiment.CutoutFile;
                                exp.CutoutFileSize = newSize;
                            }
                        }

                        ShowInfosForSelectedChildRow();
                    }
                }
            }
        }


        /// <summary>
        /// Same path as a double-click: OpenSelectedFiles decides whether the dialog closes.
        /// </summary>
        async void OnButtonOKClick(object sender, EventArgs e)
        {
            await OpenSelectedFiles();
        }


        /// <summary>
        /// The button also has DialogResult set in the designer; this handler sets it again and
        /// closes explicitly.
        /// </summary>
        void OnButtonCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }


        /// <summary>
        /// Only signals cancellation here; the token source and the other resources are released in
        /// Dispose.
        /// </summary>
        void OnAnalyzerImportDlgNewFormClosed(object sender, FormClosedEventArgs e)
        {
            scanCancellationTokenSource?.Cancel();   // This will cancel the running task
        }


        /// <summary>
        /// Delegate types for Invoke, each matching the signature of the method it marshals back to
        /// the UI thread.
        /// </summary>
        private delegate void DelegateAddFileView(ExperimentFileInfo fileInfo);
        private delegate void DelegateUpdateEntry(string entryKey);
        private delegate void DelegateAddNestedFileView(ExperimentInfo info, string experimentName);
        private delegate void DelegateAllowFilter(bool allow);

        /// <summary>
        /// Toggles the filter bar and per-column filtering together. Custom filters stay disabled
        /// on every column in both states. Called from background scans, so it marshals itself like
        /// the grid helpers.
        /// </summary>
        private void AllowFilter(bool allowFilter)
        {
            if (!IsHandleCreated)
                return;
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateAllowFilter(AllowFilter), new object[] { allowFilter });
                return;
            }

            // Looks like filters should only be enabled when all files have been listed...?
            // Otherwise the filter box won't appear...
            gridGroupingControlFiles.TopLevelGroupOptions.ShowFilterBar = allowFilter;

            foreach (GridColumnDescriptor desc in gridGroupingControlFiles.TableDescriptor.Columns)
            {
                desc.AllowFilter = allowFilter;
                desc.FilterRowOptions.AllowCustomFilter = false;
            }
        }


        /// <summary>
        /// Lets OnHandleCreated tell the first handle creation, which does a full refresh, from
        /// later ones, which only resume.
        /// </summary>
        private bool firstRun = true;
        /// <summary>
        /// Routes the two path buttons: true means the main table was selected last, false means
        /// the nested table.
        /// </summary>
        private bool lastSelectionWasMainTable = true;

        /// <summary>
        /// Replaced on every refresh or resume; the scan reads its token through this field.
        /// </summary>
        private System.Threading.CancellationTokenSource scanCancellationTokenSource;
        /// <summary>
        /// Starts signalled so the first scan can take it at once. AutoResetEvent lets one waiter
        /// through per Set, so a scan and a refresh never work on the lists together.
        /// </summary>
        private System.Threading.AutoResetEvent scanInProgress = new System.Threading.AutoResetEvent(true);
        /// <summary>
        /// Holds the phase, queued folders and files, and the last scanned item; it lives across
        /// restarts so an interrupted scan can continue.
        /// </summary>
        private FileScanState scanState = new FileScanState();
        /// <summary>
        /// Bound to the grid. Changes go through the Invoke-marshalled helpers or run on the UI
        /// thread after an await in RefreshFileList.
        /// </summary>
        private BindingList<FileView> fileList = new BindingList<FileView>();
        private BindingList<NestedFileView> nestedFileList = new BindingList<NestedFileView>();

        /// <summary>
        /// Keyed by experiment file path. The same instance is shared with experimentReader and is
        /// read by the selection, update and open code.
        /// </summary>
        private Dictionary<string, ExperimentFileInfo> experiments;
        private Dictionary<ExperimentIdentifier, string> multiRecordingFiles;
        /// <summary>
        /// Maps ExperimentFile to its row in fileList, so rows can be found for updates and
        /// removals without searching the list.
        /// </summary>
        private Dictionary<string, FileView> fileViews;
        private ExperimentInfoReader experimentReader;

        public OpenFileSettings Settings { get; }
        /// <summary>
        /// Empty until OpenSelectedFiles fills it; an OK result means it holds the experiments to
        /// import.
        /// </summary>
        public HashSet<ExperimentInfo> SelectedExperiments { get; }


        /// <summary>
        /// Releases the scan event, the reader and the token source besides the designer
        /// components. FormClosed has already cancelled any running scan.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                if (scanInProgress != null)
                    scanInProgress.Dispose();
                if (experimentReader != null)
                    experimentReader.Dispose();
                scanCancellationTokenSource?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code


        /// <summary>
        /// Designer layout: an outer table of four rows holds the input-path bar (50 px), the grid
        /// (fills the rest), the raw data and cutout rows (80 px) and the OK and Cancel buttons (50
        /// px). The designer also wires the click and closed handlers here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AnalyzerImportDlg));
            this.tableLayoutPanelOuter = new System.Windows.Forms.TableLayoutPanel();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanelInput = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanelInputFolderControl = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.checkBoxRecursive = new System.Windows.Forms.CheckBox();
            this.buttonSetInputFolder = new System.Windows.Forms.Button();
            this.labelInputLabel = new System.Windows.Forms.Label();
            this.labelInputFolder = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.gridGroupingControlFiles = new Syncfusion.Windows.Forms.Grid.Grouping.GridGroupingControl();
            this.tableLayoutPanelRawDataCutouts = new System.Windows.Forms.TableLayoutPanel();
            this.label11 = new System.Windows.Forms.Label();
            this.labelRawDataLabel = new System.Windows.Forms.Label();
            this.buttonSetRawDataPath = new System.Windows.Forms.Button();
            this.labelCutoutFile = new System.Windows.Forms.Label();
            this.buttonSetCutoutDataPath = new System.Windows.Forms.Button();
            this.labelRawDataFile = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanelOuter.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.tableLayoutPanelInput.SuspendLayout();
            this.flowLayoutPanelInputFolderControl.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridGroupingControlFiles)).BeginInit();
            this.tableLayoutPanelRawDataCutouts.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelOuter
            // 
            this.tableLayoutPanelOuter.ColumnCount = 1;
            this.tableLayoutPanelOuter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelOuter.Controls.Add(this.panelButtons, 0, 3);
            this.tableLayoutPanelOuter.Controls.Add(this.tableLayoutPanelInput, 0, 0);
            this.tableLayoutPanelOuter.Controls.Add(this.panel1, 0, 1);
            this.tableLayoutPanelOuter.Controls.Add(this.tableLayoutPanelRawDataCutouts, 0, 2);
            this.tableLayoutPanelOuter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelOuter.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelOuter.Name = "tableLayoutPanelOuter";
            this.tableLayoutPanelOuter.RowCount = 4;
            this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelOuter.Size = new System.Drawing.Size(970, 701);
            this.tableLayoutPanelOuter.TabIndex = 0;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.buttonOK);
            this.panelButtons.Controls.Add(this.buttonCancel);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelButtons.Location = new System.Drawing.Point(3, 654);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(964, 44);
            this.panelButtons.TabIndex = 4;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(769, 2);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(93, 38);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "OK";
            this.toolTip.SetToolTip(this.buttonOK, "Open the currently selected experiment(s)");
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.OnButtonOKClick);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(868, 2);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(93, 38);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.toolTip.SetToolTip(this.buttonCancel, "Exit the dialog without loading an experiment");
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.OnButtonCancelClick);
            // 
            // tableLayoutPanelInput
            // 
            this.tableLayoutPanelInput.ColumnCount = 4;
            this.tableLayoutPanelInput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 116F));
            this.tableLayoutPanelInput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelInput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelInput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 169F));
            this.tableLayoutPanelInput.Controls.Add(this.flowLayoutPanelInputFolderControl, 3, 0);
            this.tableLayoutPanelInput.Controls.Add(this.buttonSetInputFolder, 1, 0);
            this.tableLayoutPanelInput.Controls.Add(this.labelInputLabel, 0, 0);
            this.tableLayoutPanelInput.Controls.Add(this.labelInputFolder, 2, 0);
            this.tableLayoutPanelInput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelInput.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelInput.Name = "tableLayoutPanelInput";
            this.tableLayoutPanelInput.RowCount = 1;
            this.tableLayoutPanelInput.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelInput.Size = new System.Drawing.Size(964, 44);
            this.tableLayoutPanelInput.TabIndex = 0;
            // 
            // flowLayoutPanelInputFolderControl
            // 
            this.flowLayoutPanelInputFolderControl.Controls.Add(this.buttonRefresh);
            this.flowLayoutPanelInputFolderControl.Controls.Add(this.checkBoxRecursive);
            this.flowLayoutPanelInputFolderControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelInputFolderControl.Location = new System.Drawing.Point(798, 3);
            this.flowLayoutPanelInputFolderControl.Name = "flowLayoutPanelInputFolderControl";
            this.flowLayoutPanelInputFolderControl.Size = new System.Drawing.Size(163, 38);
            this.flowLayoutPanelInputFolderControl.TabIndex = 13;
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Image = global::Branelor.Multiwell.AnalyzerNodes.Properties.Resources.CMOS_MEA_Control_refresh;
            this.buttonRefresh.Location = new System.Drawing.Point(3, 3);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(35, 35);
            this.buttonRefresh.TabIndex = 10;
            this.toolTip.SetToolTip(this.buttonRefresh, "Reload the files from the input path");
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.OnButtonRefreshClick);
            // 
            // checkBoxRecursive
            // 
            this.checkBoxRecursive.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkBoxRecursive.AutoSize = true;
            this.checkBoxRecursive.Checked = true;
            this.checkBoxRecursive.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxRecursive.Location = new System.Drawing.Point(44, 12);
            this.checkBoxRecursive.Name = "checkBoxRecursive";
            this.checkBoxRecursive.Size = new System.Drawing.Size(113, 17);
            this.checkBoxRecursive.TabIndex = 7;
            this.checkBoxRecursive.Text = "Search recursively";
            this.toolTip.SetToolTip(this.checkBoxRecursive, "Search all subfolders of the input path");
            this.checkBoxRecursive.UseVisualStyleBackColor = true;
            this.checkBoxRecursive.CheckedChanged += new System.EventHandler(this.OnCheckBoxRecursiveCheckedChanged);
            // 
            // buttonSetInputFolder
            // 
            this.buttonSetInputFolder.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonSetInputFolder.Image = global::Branelor.Multiwell.AnalyzerNodes.Properties.Resources.CMOS_MEA_Control_open_file;
            this.buttonSetInputFolder.Location = new System.Drawing.Point(119, 4);
            this.buttonSetInputFolder.Name = "buttonSetInputFolder";
            this.buttonSetInputFolder.Size = new System.Drawing.Size(35, 35);
            this.buttonSetInputFolder.TabIndex = 10;
            this.toolTip.SetToolTip(this.buttonSetInputFolder, "Change the input path");
            this.buttonSetInputFolder.UseVisualStyleBackColor = true;
            this.buttonSetInputFolder.Click += new System.EventHandler(this.OnButtonSetInputFolderClick);
            // 
            // labelInputLabel
            // 
            this.labelInputLabel.AutoSize = true;
            this.labelInputLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelInputLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelInputLabel.Location = new System.Drawing.Point(3, 0);
            this.labelInputLabel.Name = "labelInputLabel";
            this.labelInputLabel.Size = new System.Drawing.Size(110, 44);
            this.labelInputLabel.TabIndex = 0;
            this.labelInputLabel.Text = "Input Path:";
            this.labelInputLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelInputFolder
            // 
            this.labelInputFolder.AutoSize = true;
            this.labelInputFolder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelInputFolder.Location = new System.Drawing.Point(169, 0);
            this.labelInputFolder.Name = "labelInputFolder";
            this.labelInputFolder.Size = new System.Drawing.Size(623, 44);
            this.labelInputFolder.TabIndex = 11;
            this.labelInputFolder.Text = "C:\\";
            this.labelInputFolder.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip.SetToolTip(this.labelInputFolder, "The currently selected input path");
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.gridGroupingControlFiles);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 53);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(964, 515);
            this.panel1.TabIndex = 1;
            // 
            // gridGroupingControlFiles
            // 
            this.gridGroupingControlFiles.BackColor = System.Drawing.SystemColors.Window;
            this.gridGroupingControlFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridGroupingControlFiles.Location = new System.Drawing.Point(0, 0);
            this.gridGroupingControlFiles.Name = "gridGroupingControlFiles";
            this.gridGroupingControlFiles.ShowCurrentCellBorderBehavior = Syncfusion.Windows.Forms.Grid.GridShowCurrentCellBorder.VisibleOnGotFocus;
            this.gridGroupingControlFiles.Size = new System.Drawing.Size(964, 515);
            this.gridGroupingControlFiles.TabIndex = 5;
            this.gridGroupingControlFiles.Text = "List of files";
            this.gridGroupingControlFiles.UseRightToLeftCompatibleTextBox = true;
            this.gridGroupingControlFiles.VersionInfo = "15.4460.0.17";
            // 
            // tableLayoutPanelRawDataCutouts
            // 
            this.tableLayoutPanelRawDataCutouts.ColumnCount = 3;
            this.tableLayoutPanelRawDataCutouts.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 116F));
            this.tableLayoutPanelRawDataCutouts.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelRawDataCutouts.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelRawDataCutouts.Controls.Add(this.label11, 0, 1);
            this.tableLayoutPanelRawDataCutouts.Controls.Add(this.labelRawDataLabel, 0, 0);
            this.tableLayoutPanelRawDataCutouts.Controls.Add(this.buttonSetRawDataPath, 1, 0);
            this.tableLayoutPanelRawDataCutouts.Controls.Add(this.labelCutoutFile, 2, 1);
            this.tableLayoutPanelRawDataCutouts.Controls.Add(this.buttonSetCutoutDataPath, 1, 1);
            this.tableLayoutPanelRawDataCutouts.Controls.Add(this.labelRawDataFile, 2, 0);
            this.tableLayoutPanelRawDataCutouts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelRawDataCutouts.Location = new System.Drawing.Point(3, 574);
            this.tableLayoutPanelRawDataCutouts.Name = "tableLayoutPanelRawDataCutouts";
            this.tableLayoutPanelRawDataCutouts.RowCount = 2;
            this.tableLayoutPanelRawDataCutouts.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelRawDataCutouts.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelRawDataCutouts.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelRawDataCutouts.Size = new System.Drawing.Size(964, 74);
            this.tableLayoutPanelRawDataCutouts.TabIndex = 2;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.Location = new System.Drawing.Point(3, 37);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(110, 37);
            this.label11.TabIndex = 2;
            this.label11.Text = "Cutout Data Path:";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelRawDataLabel
            // 
            this.labelRawDataLabel.AutoSize = true;
            this.labelRawDataLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelRawDataLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelRawDataLabel.Location = new System.Drawing.Point(3, 0);
            this.labelRawDataLabel.Name = "labelRawDataLabel";
            this.labelRawDataLabel.Size = new System.Drawing.Size(110, 37);
            this.labelRawDataLabel.TabIndex = 1;
            this.labelRawDataLabel.Text = "Raw Data Path:";
            this.labelRawDataLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // buttonSetRawDataPath
            // 
            this.buttonSetRawDataPath.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonSetRawDataPath.Image = global::Branelor.Multiwell.AnalyzerNodes.Properties.Resources.CMOS_MEA_Control_open_file;
            this.buttonSetRawDataPath.Location = new System.Drawing.Point(119, 3);
            this.buttonSetRawDataPath.Name = "buttonSetRawDataPath";
            this.buttonSetRawDataPath.Size = new System.Drawing.Size(35, 31);
            this.buttonSetRawDataPath.TabIndex = 12;
            this.toolTip.SetToolTip(this.buttonSetRawDataPath, "Change the path to the raw data file for the current experiment");
            this.buttonSetRawDataPath.UseVisualStyleBackColor = true;
            this.buttonSetRawDataPath.Click += new System.EventHandler(this.OnButtonSetRawDataPathClick);
            // 
            // labelCutoutFile
            // 
            this.labelCutoutFile.AutoSize = true;
            this.labelCutoutFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelCutoutFile.Location = new System.Drawing.Point(169, 37);
            this.labelCutoutFile.Name = "labelCutoutFile";
            this.labelCutoutFile.Size = new System.Drawing.Size(792, 37);
            this.labelCutoutFile.TabIndex = 13;
            this.labelCutoutFile.Text = "C:\\";
            this.labelCutoutFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip.SetToolTip(this.labelCutoutFile, "The path to the cutout file for the current experiment");
            // 
            // buttonSetCutoutDataPath
            // 
            this.buttonSetCutoutDataPath.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonSetCutoutDataPath.Image = global::Branelor.Multiwell.AnalyzerNodes.Properties.Resources.CMOS_MEA_Control_open_file;
            this.buttonSetCutoutDataPath.Location = new System.Drawing.Point(119, 40);
            this.buttonSetCutoutDataPath.Name = "buttonSetCutoutDataPath";
            this.buttonSetCutoutDataPath.Size = new System.Drawing.Size(35, 31);
            this.buttonSetCutoutDataPath.TabIndex = 11;
            this.toolTip.SetToolTip(this.buttonSetCutoutDataPath, "Change the path to the cutout file for the current experiment");
            this.buttonSetCutoutDataPath.UseVisualStyleBackColor = true;
            this.buttonSetCutoutDataPath.Click += new System.EventHandler(this.OnButtonSetCutoutDataPathClick);
            // 
            // labelRawDataFile
            // 
            this.labelRawDataFile.AutoSize = true;
            this.labelRawDataFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelRawDataFile.Location = new System.Drawing.Point(169, 0);
            this.labelRawDataFile.Name = "labelRawDataFile";
            this.labelRawDataFile.Size = new System.Drawing.Size(792, 37);
            this.labelRawDataFile.TabIndex = 14;
            this.labelRawDataFile.Text = "C:\\";
            this.labelRawDataFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip.SetToolTip(this.labelRawDataFile, "The path to the raw data file for the current experiment");
            // 
            // AnalyzerImportDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(970, 701);
            this.Controls.Add(this.tableLayoutPanelOuter);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AnalyzerImportDlgNew";
            this.Text = "Import Files";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnAnalyzerImportDlgNewFormClosed);
            this.tableLayoutPanelOuter.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            this.tableLayoutPanelInput.ResumeLayout(false);
            this.tableLayoutPanelInput.PerformLayout();
            this.flowLayoutPanelInputFolderControl.ResumeLayout(false);
            this.flowLayoutPanelInputFolderControl.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridGroupingControlFiles)).EndInit();
            this.tableLayoutPanelRawDataCutouts.ResumeLayout(false);
            this.tableLayoutPanelRawDataCutouts.PerformLayout();
            this.ResumeLayout(false);

        }



        /// <summary>
        /// Holds the tooltip component so Dispose can release it together with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOuter;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelInput;
        private System.Windows.Forms.Button buttonSetInputFolder;
        private System.Windows.Forms.Label labelInputLabel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelInputFolderControl;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.CheckBox checkBoxRecursive;
        private System.Windows.Forms.Label labelInputFolder;
        private System.Windows.Forms.Panel panel1;
        private Syncfusion.Windows.Forms.Grid.Grouping.GridGroupingControl gridGroupingControlFiles;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelRawDataCutouts;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label labelRawDataLabel;
        private System.Windows.Forms.Button buttonSetRawDataPath;
        private System.Windows.Forms.Label labelCutoutFile;
        private System.Windows.Forms.Button buttonSetCutoutDataPath;
        private System.Windows.Forms.Label labelRawDataFile;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ToolTip toolTip;

        #endregion
    }
}
