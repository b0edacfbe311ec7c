/*
 * Lists Multiwell recordings, each found as a .mwd file with a same-named .mws settings file
 * beside it, and lets the user pick one to replay or to open in a separate analyzer. The
 * constructor fills the list from the saved default folder and checks the registry for the
 * analyzer; the toolbar buttons rebuild the list from chosen files or a chosen folder. Each row's
 * Tag and the recentExperiments list hold the same RecentFileInfo, so rows can be rebuilt with
 * re-shortened paths when the path column is resized. Selecting a row fills the info panel and
 * sets the public Selected* properties, which callers read after Replay closes the dialog with OK
 * or when EvtOpenAnalyzer is raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Branelor.Multiwell.GUI.Utils;
using Branelor.MultiwellScreen.Properties;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Settings;
using Branelor.Tools;
using Microsoft.Win32;

namespace Branelor.MultiwellScreen.Dialogs
{
    public class FileSelectionDlg : Form
    {
        /// <summary>
        /// One loaded recording: the .mws path, that file's last-write time and the settings parsed
        /// from it.
        /// </summary>
        private class RecentFileInfo
        {
            public string Name { get; }

            public string FullPath { get; }

            public MultiwellSettings Settings { get; }

            public DateTime Date { get; }

            public RecentFileInfo(string name, string path, DateTime date, MultiwellSettings settings)
            {
                Name = name;
                FullPath = path;
                Date = date;
                Settings = settings;
            }
        }

        /// <summary>
        /// Rows in load order. Column sorting reorders the list view but not this list, and the
        /// column-0 resize handler rebuilds every row from it.
        /// </summary>
        private readonly List<RecentFileInfo> recentExperiments;

        private readonly ExperimentFileInfoControl fileInfo;

        /// <summary>
        /// Set once in the constructor; gates the Analyze button.
        /// </summary>
        private bool analyzerInstalled;

        private ListViewColumnSorter lvwColumnSorter;

        /// <summary>
        /// Keeps the last selected row's .mws path even after the selection is cleared, because the
        /// selection handler resets nothing when no row is selected.
        /// </summary>
        public string SelectedSettingsFile { get; private set; }

        /// <summary>
        /// The .mwr file next to the settings file, else the .mwa file, else null.
        /// </summary>
        public string SelectedResultsFile { get; private set; }

        public ExperimentDefinitionSettings SelectedExperiment { get; private set; }

        /// <summary>
        /// Raised by the Analyze button; the dialog stays open, so the handler reads the Selected*
        /// properties itself.
        /// </summary>
        public event EventHandler EvtOpenAnalyzer;

        public FileSelectionDlg()
        {
            InitializeComponent();

            this.recentExperiments = new List<RecentFileInfo>();

            // The sorter is attached before any rows are added.
            lvwColumnSorter = new ListViewColumnSorter();
            this.listViewRecentExp.ListViewItemSorter = lvwColumnSorter;

            // Columns must exist before LoadFromFolder, because AddRecentExperiment measures paths
            // against Columns[0].Width.
            InitializeListView();

            this.fileInfo = new ExperimentFileInfoControl { Dock = DockStyle.Fill };
            this.groupBoxContinueSettings.Controls.Add(this.fileInfo);

            if (Directory.Exists(Settings.Default.SavePath))
            {
                LoadFromFolder(Settings.Default.SavePath);
            }

            CheckForAnalyzer();
        }

        /// <summary>
        /// Clear() removes columns as well as items, so the two columns are recreated here. The
        /// path column takes the list width minus 145, leaving 10 px beyond the 135 px date column;
        /// at a width of 388 it is 243.
        /// </summary>
        private void InitializeListView()
        {
            this.listViewRecentExp.Items.Clear();
            this.listViewRecentExp.Clear();
            this.listViewRecentExp.Columns.Add("FilePath", "File Path", this.listViewRecentExp.Width - 145);
            this.listViewRecentExp.Columns.Add("Date", "Date", 135);
        }

        /// <summary>
        /// The analyzer counts as installed when its App Paths key exists under HKLM; none of the
        /// key's values are read.
        /// </summary>
        private void CheckForAnalyzer()
        {
            string path = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\Multiwell-Analyzer.exe";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                if (key != null)
                {
                    this.analyzerInstalled = true;
                }
                else
                {
                    this.analyzerInstalled = false;
                }

            }
        }

        private void OnButtonReplayClick(object sender, EventArgs e)
        {
            // Callers see OK only from this button; the Selected* properties were set when the row
            // was selected.
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void OnButtonAnalyzeClick(object sender, EventArgs e)
        {
            EvtOpenAnalyzer?.Invoke(this, EventArgs.Empty);
        }

        private void OnToolStripButtonSelectFileClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "Multiwell raw data files (*.mwd)|*.mwd";
                dlg.Title = "Select Multiwell Files to Open";
                dlg.Multiselect = true;
                // The list is replaced only if the user confirms; cancelling keeps the current
                // rows.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    InitializeListView();
                    recentExperiments.Clear();
                    foreach (var selectedFile in dlg.FileNames)
                    {
                        // A selected file without a matching .mws is skipped without notice.
                        LoadFromFile(selectedFile);
                    }

                    this.listViewRecentExp.Refresh();

                    // Forces a column-width change so rows are rebuilt against the final column
                    // width.
                    JiggleColumnWidth();
                }
            }
        }

        private void OnToolStripButtonSelectFolderClick(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.Description = "Select Folder with Multiwell Files";
                fbd.SelectedPath = Settings.Default.SavePath;
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    InitializeListView();
                    recentExperiments.Clear();
                    LoadFromFolder(fbd.SelectedPath);

                    this.listViewRecentExp.Refresh();

                    JiggleColumnWidth();
                }
            }
        }

        /// <summary>
        /// Adds one row and its RecentFileInfo. A path wider than the path column is shortened to a
        /// length scaled by the column-to-text width ratio with a 10% margin: 100 characters
        /// measuring 500 px in a 250 px column gives (int)(0.9 * 100 * 250 / 500) = 45 characters.
        /// </summary>
        private void AddRecentExperiment(string path, DateTime date, MultiwellSettings recording)
        {
            Size textSize = TextRenderer.MeasureText(path, this.listViewRecentExp.Font);

            string shortPath = path;
            if (textSize.Width > this.listViewRecentExp.Columns[0].Width)
            {
                shortPath = StringTools.ShortenPathname(path, (int)(0.9 * path.Length * this.listViewRecentExp.Columns[0].Width / textSize.Width));
            }

            // remove the trailing 'Z' from the universal date string
            string dateStr = date.ToString("u");
            dateStr = dateStr.Remove(dateStr.Length - 1, 1);
            ListViewItem item = new ListViewItem(new[] { shortPath, dateStr });
            // The tooltip shows the full path, because the cell may hold the shortened one.
            item.ToolTipText = path;

            RecentFileInfo recentInfo = new RecentFileInfo(Path.GetFileNameWithoutExtension(path), path, date, recording);
            // The same instance goes into the Tag and into recentExperiments.
            item.Tag = recentInfo;

            this.listViewRecentExp.Items.Add(item);

            this.recentExperiments.Add(recentInfo);
        }

        /// <summary>
        /// Takes a .mwd path but loads and lists only the same-named .mws in the same folder, dated
        /// by the .mws write time. The settings file is read twice: first for the application to
        /// construct the settings, then in full with device info, after which the plate is
        /// initialized from the layout read. Parse errors are not caught here.
        /// </summary>
        private void LoadFromFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                var fileMws = Path.GetFileNameWithoutExtension(fileName) + ".mws";//get the settings file path from this path
                fileMws = Path.Combine(Path.GetDirectoryName(fileName), fileMws);
                if (File.Exists(fileMws))
                {
                    DateTime fileDate = File.GetLastWriteTime(fileMws);
                    MultiwellSettings recording = new MultiwellSettings(MultiwellSettings.ReadApplicationFromFile(fileMws), false);

                    using (XmlReader reader = XmlReader.Create(fileMws))
                    {
                        LoadConfiguration loadConfig = LoadConfiguration.Everything;
                        loadConfig.DeviceInfo = true;
                        var plateInfo = recording.Read(reader, loadConfig);

                        recording.Plate.Initialize(plateInfo.PlateLayout);

                    }
                    AddRecentExperiment(fileMws, fileDate, recording);
                }
            }
        }
        /// <summary>
        /// Does the same as LoadFromFile for each .mwd directly in the folder; subfolders are not
        /// searched.
        /// </summary>
        private void LoadFromFolder(string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                var di = new DirectoryInfo(folderPath);
                foreach (var fileHandle in di.EnumerateFiles("*.mwd"))
                {
                    var fileMws = Path.GetFileNameWithoutExtension(fileHandle.FullName) + ".mws";//get the settings file path from this path

                    fileMws = Path.Combine(folderPath, fileMws);
                    if (File.Exists(fileMws))
                    {
                        DateTime fileDate = File.GetLastWriteTime(fileMws);
                        MultiwellSettings recording = new MultiwellSettings(MultiwellSettings.ReadApplicationFromFile(fileMws), false);

                        using (XmlReader reader = XmlReader.Create(fileMws))
                        {
                            LoadConfiguration loadConfig = LoadConfiguration.Everything;
                            loadConfig.DeviceInfo = true;
                            var plateInfo = recording.Read(reader, loadConfig);

                            recording.Plate.Initialize(plateInfo.PlateLayout);

                        }
                        AddRecentExperiment(fileMws, fileDate, recording);
                    }
                }
            }
        }

        /// <summary>
        /// Analyze is enabled first on selection alone, then again below only when a results file
        /// also exists, so a row without .mwr or .mwa can be replayed but not analyzed.
        /// </summary>
        private void OnListViewRecentExpSelectedIndexChanged(object sender, EventArgs e)
        {
            this.buttonReplay.Enabled = this.listViewRecentExp.SelectedItems.Count > 0;
            this.buttonAnalyze.Enabled = this.listViewRecentExp.SelectedItems.Count > 0 && this.analyzerInstalled;

            if (this.listViewRecentExp.SelectedItems.Count > 0)
            {
                RecentFileInfo info = this.listViewRecentExp.SelectedItems[0].Tag as RecentFileInfo;
                if (info != null)
                {
                    this.fileInfo.Populate(info.FullPath, info.Settings);
                    SelectedSettingsFile = info.FullPath;

                    if (File.Exists(Path.ChangeExtension(info.FullPath, ".mwr")))
                    {
                        SelectedResultsFile = Path.ChangeExtension(info.FullPath, ".mwr");
                    }
                    else if (File.Exists(Path.ChangeExtension(info.FullPath, ".mwa")))
                    {
                        SelectedResultsFile = Path.ChangeExtension(info.FullPath, ".mwa");
                    }
                    else
                    {
                        SelectedResultsFile = null;
                    }

                    // A recording without an experiment definition gets an empty one. The
                    // application is copied onto it, so for a recording that has a definition,
                    // that object in the stored settings is changed.
                    SelectedExperiment = info.Settings.ExperimentDefinition ??
                                                                    new ExperimentDefinitionSettings();
                    SelectedExperiment.Application = info.Settings.Application;

                    this.buttonAnalyze.Enabled = this.analyzerInstalled && !string.IsNullOrEmpty(SelectedResultsFile);
                }
            }
        }

        /// <summary>
        /// Blocks a nested run of the column-0 handler while it is rebuilding the rows.
        /// </summary>
        private bool sizeChanging;

        /// <summary>
        /// Only a change to the path column rebuilds the rows, so each path is shortened again to
        /// the new width. Any exception is discarded.
        /// </summary>
        private void OnListViewRecentExpColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            try
            {
                if (e.ColumnIndex == 0)
                {
                    if (this.sizeChanging)
                    {
                        return;
                    }

                    this.sizeChanging = true;


                    // -1 means no row was selected.
                    int selectedIndex = -1;
                    if (this.listViewRecentExp.SelectedIndices.Count > 0)
                    {
                        selectedIndex = this.listViewRecentExp.SelectedIndices[0];
                    }

                    this.listViewRecentExp.Items.Clear();
                    var savedFiles = recentExperiments.ToList();
                    this.recentExperiments.Clear(); //this will get filled again later
                    foreach (var info in savedFiles)
                    {
                        AddRecentExperiment(info.FullPath, info.Date, info.Settings);
                    }


                    if (selectedIndex != -1)
                    { // don't try to access item at index -1
                        // Selecting the row raises SelectedIndexChanged again, which refreshes the
                        // info panel and the Selected* properties.
                        this.listViewRecentExp.Items[selectedIndex].Selected = true;
                    }


                    this.sizeChanging = false;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A click on the current sort column flips the order; a click on a different column sorts
        /// it ascending.
        /// </summary>
        private void OnListViewRecentExpColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (e.Column == lvwColumnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                lvwColumnSorter.SortColumn = e.Column;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            this.listViewRecentExp.Sort();
        }

        /// <summary>
        /// At a list width of 388 with a 135 px date column, the path column becomes 243 px.
        /// </summary>
        private void OnListViewRecentExpSizeChanged(object sender, EventArgs e)
        {
            // make the first column fit the list view
            if (this.listViewRecentExp.Columns.Count > 1)
            {
                // -10 to keep horizontal scrollbar from showing up
                this.listViewRecentExp.Columns[0].Width = this.listViewRecentExp.Width - this.listViewRecentExp.Columns[1].Width - 10;
            }
        }

        /// <summary>
        /// Sets the path column one pixel wider, then to the same final width as the size handler
        /// (for example 244, then 243). The second assignment is then always a real change, so the
        /// column-0 handler rebuilds the rows even when the width was already at its target.
        /// </summary>
        private void JiggleColumnWidth()
        {
            if (this.listViewRecentExp.Columns.Count > 1)
            {
                this.listViewRecentExp.Columns[0].Width = this.listViewRecentExp.Width - this.listViewRecentExp.Columns[1].Width - 9;
                this.listViewRecentExp.Columns[0].Width = this.listViewRecentExp.Width - this.listViewRecentExp.Columns[1].Width - 10;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            // The info control is created in code, not by the designer, so it is disposed here.
            this.fileInfo?.Dispose();

            // Any exception from the base disposal is discarded.
            try
            {
                base.Dispose(disposing);
            }
            catch(Exception) {

            }
        }

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        private Panel panel3;
        private ListView listViewRecentExp;
        private TableLayoutPanel tableLayoutPanel4;
        private GroupBox groupBoxContinueSettings;
        private Panel panel1;
        private Button buttonAnalyze;
        private Button buttonReplay;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButtonSelectFile;
        private ToolStripButton toolStripButtonSelectFolder;
        private ToolTip toolTip1;

        /// <summary>
        /// The form is split into two equal columns: on the left the recording list under a
        /// toolbar, on the right the File Info box above a 70 px row holding the Replay and Analyze
        /// buttons. Both buttons start disabled until the selection handler enables them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FileSelectionDlg));
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.panel3 = new Panel();
            this.listViewRecentExp = new ListView();
            this.toolStrip1 = new ToolStrip();
            this.toolStripButtonSelectFile = new ToolStripButton();
            this.toolStripButtonSelectFolder = new ToolStripButton();
            this.tableLayoutPanel4 = new TableLayoutPanel();
            this.groupBoxContinueSettings = new GroupBox();
            this.panel1 = new Panel();
            this.buttonAnalyze = new Button();
            this.buttonReplay = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.panel3.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel3, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel4, 1, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel2.Size = new Size(800, 450);
            this.tableLayoutPanel2.TabIndex = 1;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.panel3, 0, 0);
            this.tableLayoutPanel3.Dock = DockStyle.Fill;
            this.tableLayoutPanel3.Location = new Point(3, 3);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 70F));
            this.tableLayoutPanel3.Size = new Size(394, 444);
            this.tableLayoutPanel3.TabIndex = 1;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.listViewRecentExp);
            this.panel3.Controls.Add(this.toolStrip1);
            this.panel3.Dock = DockStyle.Fill;
            this.panel3.Location = new Point(3, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(388, 368);
            this.panel3.TabIndex = 3;
            // 
            // listViewRecentExp
            // 
            this.listViewRecentExp.Dock = DockStyle.Fill;
            this.listViewRecentExp.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.listViewRecentExp.FullRowSelect = true;
            this.listViewRecentExp.HideSelection = false;
            this.listViewRecentExp.Location = new Point(0, 25);
            this.listViewRecentExp.MultiSelect = false;
            this.listViewRecentExp.Name = "listViewRecentExp";
            this.listViewRecentExp.ShowItemToolTips = true;
            this.listViewRecentExp.Size = new Size(388, 343);
            this.listViewRecentExp.TabIndex = 1;
            this.listViewRecentExp.UseCompatibleStateImageBehavior = false;
            this.listViewRecentExp.View = View.Details;
            this.listViewRecentExp.ColumnClick += new ColumnClickEventHandler(this.OnListViewRecentExpColumnClick);
            this.listViewRecentExp.ColumnWidthChanged += new ColumnWidthChangedEventHandler(this.OnListViewRecentExpColumnWidthChanged);
            this.listViewRecentExp.SelectedIndexChanged += new EventHandler(this.OnListViewRecentExpSelectedIndexChanged);
            this.listViewRecentExp.SizeChanged += new EventHandler(this.OnListViewRecentExpSizeChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.toolStripButtonSelectFile,
            this.toolStripButtonSelectFolder});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(388, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButtonSelectFile
            // 
            this.toolStripButtonSelectFile.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectFile.Image = Resources.Multiwell_open_file_en;
            this.toolStripButtonSelectFile.ImageTransparentColor = Color.Magenta;
            this.toolStripButtonSelectFile.Name = "toolStripButtonSelectFile";
            this.toolStripButtonSelectFile.Size = new Size(23, 22);
            this.toolStripButtonSelectFile.Text = "Select File...";
            this.toolStripButtonSelectFile.Click += new EventHandler(this.OnToolStripButtonSelectFileClick);
            // 
            // toolStripButtonSelectFolder
            // 
            this.toolStripButtonSelectFolder.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSelectFolder.Image = Resources.Folder_en_24;
            this.toolStripButtonSelectFolder.ImageTransparentColor = Color.Magenta;
            this.toolStripButtonSelectFolder.Name = "toolStripButtonSelectFolder";
            this.toolStripButtonSelectFolder.Size = new Size(23, 22);
            this.toolStripButtonSelectFolder.Text = "Select Folder...";
            this.toolStripButtonSelectFolder.Click += new EventHandler(this.OnToolStripButtonSelectFolderClick);
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 1;
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel4.Controls.Add(this.groupBoxContinueSettings, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.panel1, 0, 1);
            this.tableLayoutPanel4.Dock = DockStyle.Fill;
            this.tableLayoutPanel4.Location = new Point(403, 3);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 2;
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Absolute, 70F));
            this.tableLayoutPanel4.Size = new Size(394, 444);
            this.tableLayoutPanel4.TabIndex = 2;
            // 
            // groupBoxContinueSettings
            // 
            this.groupBoxContinueSettings.Dock = DockStyle.Fill;
            this.groupBoxContinueSettings.Location = new Point(3, 3);
            this.groupBoxContinueSettings.Name = "groupBoxContinueSettings";
            this.groupBoxContinueSettings.Size = new Size(388, 368);
            this.groupBoxContinueSettings.TabIndex = 0;
            this.groupBoxContinueSettings.TabStop = false;
            this.groupBoxContinueSettings.Text = "File Info";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonAnalyze);
            this.panel1.Controls.Add(this.buttonReplay);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(3, 377);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(388, 64);
            this.panel1.TabIndex = 1;
            // 
            // buttonAnalyze
            // 
            this.buttonAnalyze.Anchor = AnchorStyles.None;
            this.buttonAnalyze.Enabled = false;
            this.buttonAnalyze.Location = new Point(202, 10);
            this.buttonAnalyze.Name = "buttonAnalyze";
            this.buttonAnalyze.Size = new Size(120, 45);
            this.buttonAnalyze.TabIndex = 4;
            this.buttonAnalyze.Text = "Analyze File";
            this.toolTip1.SetToolTip(this.buttonAnalyze, "Open the selected file in the Multiwell-Analyzer");
            this.buttonAnalyze.UseVisualStyleBackColor = true;
            this.buttonAnalyze.Click += new EventHandler(this.OnButtonAnalyzeClick);
            // 
            // buttonReplay
            // 
            this.buttonReplay.Anchor = AnchorStyles.None;
            this.buttonReplay.Enabled = false;
            this.buttonReplay.Location = new Point(67, 10);
            this.buttonReplay.Name = "buttonReplay";
            this.buttonReplay.Size = new Size(120, 45);
            this.buttonReplay.TabIndex = 3;
            this.buttonReplay.Text = "Replay File";
            this.toolTip1.SetToolTip(this.buttonReplay, "Open the selected file in the Multiwell-Screen Replayer");
            this.buttonReplay.UseVisualStyleBackColor = true;
            this.buttonReplay.Click += new EventHandler(this.OnButtonReplayClick);
            // 
            // FileSelectionDlg
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(this.tableLayoutPanel2);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FileSelectionDlg";
            this.Text = "Select Recording";
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
