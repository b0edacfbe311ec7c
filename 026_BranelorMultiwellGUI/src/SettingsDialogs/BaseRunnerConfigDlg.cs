/*
 * A base dialog that pairs an IRunnerSettingsDlg panel with an IRunnerConfigViewModel for one
 * analysis instrument. The nine-argument constructor calls Initialize. A derived class that uses
 * the five-argument constructor must call Initialize itself before the dialog is used, because
 * every handler here relies on settingsDlg and viewModel. The view model's PropertyChanged drives
 * the undo and redo buttons, and its EvtRunnerConfig is re-raised as the dialog's own. The two
 * copy buttons show a tree of labels built from the view model and pass the checked items back to
 * it, applied either to wells with the same compound or to all wells.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Configuration dialog of one analysis instrument: hosts the instrument's settings panel and
    /// its view model, with undo, redo and copying of settings to other wells. OK and Run hand the
    /// runner configs on through EvtRunnerConfig; Run also raises EvtRunCommand.
    /// </summary>
    public class BaseRunnerConfigDlg : Form
    {
        protected readonly enAnalysisInstrument instrument;
        protected readonly AnalyzerSettingsCollection settings;
        /// <summary>
        /// Passed to the view model once in Initialize; nothing here changes it afterwards.
        /// </summary>
        protected ExperimentIdentifier currentExperiment;
        protected WellIdentifier currentWell;
        /// <summary>
        /// Fixed at construction. It decides whether Initialize locks the panel and tool strip, and
        /// whether OK and Run send configs.
        /// </summary>
        protected readonly bool isRunning;

        /// <summary>
        /// Owned by the dialog and disposed in Dispose.
        /// </summary>
        protected IRunnerSettingsDlg settingsDlg;
        protected IRunnerConfigViewModel viewModel;
        /// <summary>
        /// Text of the settings node in the copy tree.
        /// </summary>
        private string treeTitle;

        public event EventHandler<RunnerConfigEventArgs> EvtRunnerConfig;
        public event EventHandler<RunEventArgs> EvtRunCommand;

        public BaseRunnerConfigDlg(enAnalysisInstrument instrument, AnalyzerSettingsCollection settings,
                                   ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, bool isRunning)
        {
            this.instrument = instrument;
            this.settings = settings;
            currentExperiment = selectedExperiment;
            currentWell = selectedWell;
            this.isRunning = isRunning;
            // Builds the fixed controls only; settingsDlg and viewModel stay null until Initialize
            // runs.
            InitializeComponent();
        }

        public BaseRunnerConfigDlg(enAnalysisInstrument instrument, AnalyzerSettingsCollection settings,
                                   ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, bool isRunning,
                                   IRunnerSettingsDlg dlg, IRunnerConfigViewModel vm, string title, string treeTitle)
            : this(instrument, settings, selectedExperiment, selectedWell, isRunning)
        {
            Initialize(dlg, vm, treeTitle);
            // The title is set after Initialize, so it replaces whatever the form had before.
            Text = title;
        }

        /// <summary>
        /// Puts the settings panel into the dialog and binds the view model to the selected
        /// experiment and well. While an analysis runs the panel is read-only and Run cancels it.
        /// </summary>
        protected void Initialize(IRunnerSettingsDlg dlg, IRunnerConfigViewModel vm, string treeTitle)
        {
            settingsDlg = dlg;
            viewModel = vm;
            this.treeTitle = treeTitle;

            // The panel fills row 0 of the table; row 1 holds the Run, OK and Cancel buttons.
            settingsDlg.Dock = DockStyle.Fill;
            tableLayoutPanel.Controls.Add(settingsDlg.Control, 0, 0);
            settingsDlg.Enabled = !isRunning;
            // Disabling the tool strip also removes undo, redo and copying during a run.
            toolStrip.Enabled = !isRunning;
            buttonRun.Text = isRunning ? "Cancel Analysis" : "Run";

            // Subscribed before SetCurrentExperiment, so any CanUndo or CanRedo change raised
            // while binding already reaches the buttons.
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            // Re-raised with this dialog as sender; the event args pass through unchanged.
            viewModel.EvtRunnerConfig += (s, e) => EvtRunnerConfig?.Invoke(this, e);
            viewModel.SetCurrentExperiment(currentExperiment, currentWell);
        }

        /// <summary>
        /// One "All settings" root with the view model's labels under the tree title.
        /// </summary>
        protected virtual void FillTree(TreeView tree)
        {
            // Produces three levels: "All settings", then the tree title, then one node per label.
            TreeNode root = new TreeNode("All settings");
            // The unnamed parent returned here is renamed to the tree title.
            TreeNode node = GenerateTreeNodeList(tree, viewModel.MakeCheckedLabels());
            node.Text = treeTitle;
            root.Nodes.Add(node);
            tree.Nodes.Add(root);
        }

        /// <summary>
        /// Checked labels are shown bold. The unnamed parent is checked only if every child is.
        /// </summary>
        protected internal static TreeNode GenerateTreeNodeList(TreeView tree, Dictionary<string, bool> checkedLabels)
        {
            // Nodes follow the dictionary's enumeration order.
            List<TreeNode> nodes = new List<TreeNode>();
            // Starts true, so an empty dictionary gives a checked parent with no children; for
            // example, {A: true, B: false} makes A bold and leaves the parent unchecked.
            bool allChecked = true;
            foreach (string label in checkedLabels.Keys)
            {
                TreeNode node = new TreeNode(label);
                node.Checked = checkedLabels[label];
                if (node.Checked)
                    node.NodeFont = new System.Drawing.Font(tree.Font, System.Drawing.FontStyle.Bold);
                else
                    allChecked = false;
                nodes.Add(node);
            }
            TreeNode root = new TreeNode("", nodes.ToArray());
            root.Checked = allChecked;
            return root;
        }

        /// <summary>
        /// Called after settings were copied to other wells; dialogs that collect copy failures
        /// show them here.
        /// </summary>
        protected virtual void DisplayMessagesAfterCopy()
        {
        }

        private void ApplyTree(bool toAllWells)
        {
            // Commits a value typed into a numeric box but not yet committed, so the copy uses it.
            settingsDlg.ProcessPendingNumericUpDownChanges();
            using (AnalyzerTreeViewDlg dlg = new AnalyzerTreeViewDlg())
            {
                FillTree(dlg.treeView);
                dlg.UpdateTree();
                dlg.treeView.ExpandAll();
                // Only OK applies the copy; Cancel leaves the settings unchanged and shows no
                // messages.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // True for the "all wells" button, false for the same-compound button.
                    if (toAllWells)
                        viewModel.ApplyTreeToAllWells(dlg.GetCheckedItems());
                    else
                        viewModel.ApplyTreeToCurrentGroup(dlg.GetCheckedItems());
                    DisplayMessagesAfterCopy();
                }
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names are ignored.
            switch (e.PropertyName)
            {
                case "CanUndo":
                    toolStripButtonUndo.Enabled = viewModel.CanUndo;
                    break;

                case "CanRedo":
                    toolStripButtonRedo.Enabled = viewModel.CanRedo;
                    break;
            }
        }

        private void OnToolStripButtonUndoClick(object sender, EventArgs e)
        {
            viewModel.UndoHistory();
        }

        private void OnToolStripButtonRedoClick(object sender, EventArgs e)
        {
            viewModel.RedoHistory();
        }

        private void OnToolStripButtonApplyToCompoundClick(object sender, EventArgs e)
        {
            ApplyTree(false);
        }

        private void OnToolStripButtonApplyToAllClick(object sender, EventArgs e)
        {
            ApplyTree(true);
        }

        private void OnButtonRunClick(object sender, EventArgs e)
        {
            // Cancel is the default because, during a run, this button reads "Cancel Analysis" and
            // sends no configs.
            var command = BaseAnalysisSettingsHandler.enAnalysisState.Cancel;
            if (!isRunning)
            {
                // The configs reach the handler before the run starts.
                settingsDlg.ProcessPendingNumericUpDownChanges();
                viewModel.SendRunnerConfigs();
                command = BaseAnalysisSettingsHandler.enAnalysisState.Start;
            }
            // Closed before the command: the analysis starts with the forms behind this modal
            // dialog enabled again (under Mono they read as disabled while it is open).
            DialogResult = DialogResult.OK;
            Close();
            // Carries the instrument and either Start or Cancel.
            EvtRunCommand?.Invoke(this, new RunEventArgs(instrument, command));
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            // During a run, OK sends nothing and only closes the dialog.
            if (!isRunning)
            {
                settingsDlg.ProcessPendingNumericUpDownChanges();
                viewModel.SendRunnerConfigs();
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            // The same result as Escape, which CancelButton maps to this button.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                // The dialog disposes the settings panel it was given, so callers must not reuse
                // that panel.
                settingsDlg?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style layout: a tool strip docked left and a table with a filling settings row
        /// over a 50-pixel button row. Undo and redo start disabled until the view model reports
        /// CanUndo or CanRedo.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel = new TableLayoutPanel();
            panelButtons = new Panel();
            buttonRun = new Button();
            buttonOK = new Button();
            buttonCancel = new Button();
            toolStrip = new ToolStrip();
            toolStripButtonUndo = new ToolStripButton();
            toolStripButtonRedo = new ToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            toolStripButtonApplyToCompound = new ToolStripButton();
            toolStripButtonApplyToAll = new ToolStripButton();
            tableLayoutPanel.SuspendLayout();
            panelButtons.SuspendLayout();
            toolStrip.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel.ColumnCount = 1;
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel.Controls.Add(panelButtons, 0, 1);
            tableLayoutPanel.Dock = DockStyle.Fill;
            tableLayoutPanel.Name = "tableLayoutPanel";
            tableLayoutPanel.RowCount = 2;
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tableLayoutPanel.TabIndex = 1;

            panelButtons.Controls.Add(buttonRun);
            panelButtons.Controls.Add(buttonOK);
            panelButtons.Controls.Add(buttonCancel);
            panelButtons.Dock = DockStyle.Fill;
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new System.Drawing.Size(398, 44);

            buttonRun.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonRun.Location = new System.Drawing.Point(3, 3);
            buttonRun.Name = "buttonRun";
            buttonRun.Size = new System.Drawing.Size(110, 38);
            buttonRun.TabIndex = 2;
            buttonRun.Text = "Run";
            buttonRun.UseVisualStyleBackColor = true;
            buttonRun.Click += OnButtonRunClick;

            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.Location = new System.Drawing.Point(203, 3);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(93, 38);
            buttonOK.TabIndex = 1;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += OnButtonOKClick;

            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(302, 3);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(93, 38);
            buttonCancel.TabIndex = 0;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += OnButtonCancelClick;

            toolStrip.AutoSize = false;
            toolStrip.Dock = DockStyle.Left;
            toolStrip.Items.AddRange(new ToolStripItem[] {
                toolStripButtonUndo,
                toolStripButtonRedo,
                toolStripSeparator1,
                toolStripButtonApplyToCompound,
                toolStripButtonApplyToAll});
            toolStrip.Name = "toolStrip";
            toolStrip.Size = new System.Drawing.Size(36, 500);
            toolStrip.TabIndex = 0;

            toolStripButtonUndo.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButtonUndo.Enabled = false;
            toolStripButtonUndo.Image = Branelor.Multiwell.GUI.Properties.Resources.Multiwell_undo;
            toolStripButtonUndo.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButtonUndo.Name = "toolStripButtonUndo";
            toolStripButtonUndo.Text = "Undo";
            toolStripButtonUndo.Click += OnToolStripButtonUndoClick;

            toolStripButtonRedo.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButtonRedo.Enabled = false;
            toolStripButtonRedo.Image = Branelor.Multiwell.GUI.Properties.Resources.Multiwell_redo;
            toolStripButtonRedo.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButtonRedo.Name = "toolStripButtonRedo";
            toolStripButtonRedo.Text = "Redo";
            toolStripButtonRedo.Click += OnToolStripButtonRedoClick;

            toolStripSeparator1.Name = "toolStripSeparator1";

            toolStripButtonApplyToCompound.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButtonApplyToCompound.Image = Branelor.Multiwell.GUI.Properties.Resources.Multiwell_apply_to_compound;
            toolStripButtonApplyToCompound.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButtonApplyToCompound.Name = "toolStripButtonApplyToCompound";
            toolStripButtonApplyToCompound.Text = "Apply settings to all wells with the same compound";
            toolStripButtonApplyToCompound.Click += OnToolStripButtonApplyToCompoundClick;

            toolStripButtonApplyToAll.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButtonApplyToAll.Image = Branelor.Multiwell.GUI.Properties.Resources.Multiwell_apply_to_wells;
            toolStripButtonApplyToAll.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButtonApplyToAll.Name = "toolStripButtonApplyToAll";
            toolStripButtonApplyToAll.Text = "Apply settings to all wells";
            toolStripButtonApplyToAll.Click += OnToolStripButtonApplyToAllClick;

            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(440, 560);
            Controls.Add(tableLayoutPanel);
            Controls.Add(toolStrip);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "BaseRunnerConfigDlg";
            StartPosition = FormStartPosition.CenterParent;
            tableLayoutPanel.ResumeLayout(false);
            panelButtons.ResumeLayout(false);
            toolStrip.ResumeLayout(false);
            toolStrip.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Never assigned here, which is why Dispose checks it for null.
        /// </summary>
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel;
        private Panel panelButtons;
        private Button buttonRun;
        private Button buttonOK;
        private Button buttonCancel;
        private ToolStrip toolStrip;
        private ToolStripButton toolStripButtonUndo;
        private ToolStripButton toolStripButtonRedo;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButtonApplyToCompound;
        private ToolStripButton toolStripButtonApplyToAll;
    }
}
