/*
 * Runs a modeless-style settings form for spike and burst analysis. The form puts an embedded
 * settings view in the left cell of the outer table, and a scope/well picker above the OK/Cancel
 * buttons on the right. A view model built over the embedded view's own view model holds the
 * edits. The scope picker's events set which scope the edits apply to and which experiment and
 * well are current. Threshold-estimation and channel-selection requests first get a Yes/No/Cancel
 * copy prompt and are then re-raised to subscribers. A static flag reports whether a form is open:
 * it is set on Load and cleared on construction and on closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class NeuroAnalyzerConfigDlg : Form
    {
        /// <summary>
        /// StartPosition Manual is what makes the form honour Location, so it opens at the cursor.
        /// InitializeComponent must run before the embedded view is added, because it creates the
        /// table that hosts it. The view model is built from dlg.ViewModel, so dlg must exist
        /// first. ApplyScope(All) comes last because it reads both the view model and the scope
        /// picker; with All it hides the apply buttons and changes no selection.
        /// </summary>
        public NeuroAnalyzerConfigDlg(InfoPlate plate, NeuroAnalyzerConfigViewModel.AnalyzerInstrumentSettings settings, CompoundCollection compounds,
                                      List<InfoLed> leds, ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell)
        {
            StartPosition = FormStartPosition.Manual;
            Location = MousePosition;
            IsShowing = false;
            InitializeComponent();
            dlg = new NeuroAnalyzerSettingsDlg();
            dlg.Dock = DockStyle.Fill;
            tableLayoutPanelOuter.Controls.Add(dlg, 0, 0);
            currentExperiment = selectedExperiment;
            currentWell = selectedWell;
            viewModel = new NeuroAnalyzerConfigViewModel(plate, settings, compounds, leds, selectedExperiment, selectedWell, dlg.ViewModel);
            viewModel.EvtSelectChannel += OnSelectChannel;
            viewModel.EvtEstimateThreshold += OnEstimateThreshold;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            // Re-raises the view model's notification with this form as sender, so subscribers see
            // the dialog rather than the view model.
            viewModel.EvtSettingModified += (s, e) =>
            {
                EvtSettingModified?.Invoke(this, e);
            };
            experimentWellOverview = new ConfigChangeScopeDlg(BaseConfigViewModel.enSettingChangeScope.All, false);
            experimentWellOverview.Initialize(compounds, plate, selectedExperiment.ExperimentGuid);
            experimentWellOverview.ViewModel.EvtScopeChanged += OnScopeChanged;
            experimentWellOverview.ViewModel.EvtSelectionAll += OnAllSelected;
            experimentWellOverview.ViewModel.EvtSelectionGroup += OnGroupSelected;
            experimentWellOverview.ViewModel.EvtSelectionWell += OnWellSelected;
            ApplyScope(BaseConfigViewModel.enSettingChangeScope.All);
            experimentWellOverview.Dock = DockStyle.Fill;
            tableLayoutPanelInner.Controls.Add(experimentWellOverview, 0, 0);
            experimentWellOverview.BringToFront();
        }

        public event EventHandler<NeuroAnalyzerConfigViewModel.EstimateThresholdEventArgs> EvtEstimateThreshold;
        public event EventHandler<SpikeProcessingSettingsViewModel.SelectChannelEventArgs> EvtSelectChannel;
        public event EventHandler EvtSettingModified;

        public void ApplyExperimentDefinition(ExperimentDefinitionSettings settings)
        {
            dlg.ApplyExperimentDefinition(settings);
        }

        private delegate void DelegateEnableControls(bool enableState);

        private bool isEnabled = true;

        /// <summary>
        /// Off the UI thread the call is queued with BeginInvoke and returns before the change is
        /// applied. On the UI thread it also records the state, which FormClosing reads to decide
        /// whether to copy settings.
        /// </summary>
        public void EnableControls(bool enableState)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateEnableControls(EnableControls), enableState);
            }
            else
            {
                isEnabled = enableState;
                toolStrip1.Enabled = enableState;
                dlg.EnableControls(enableState);
            }
        }

        private void OnNeuroAnalyzerSettingsDlgFormClosing(object sender, FormClosingEventArgs formClosingEventArgs)
        {
            IsShowing = false;
            if (DialogResult != DialogResult.OK && isEnabled)
            {
                // Runs only when the dialog closes without OK while controls are enabled. Edits
                // made in this session are then reverted by copying the local settings back to the
                // initial ones, on the UI thread. Closing waits for the copy to finish.
                viewModel.CopyLocalToInitialSettings();
            }
        }

        /// <summary>
        /// Static, so it is one flag shared by every instance of this form.
        /// </summary>
        public static bool IsShowing { get; private set; }

        /// <summary>
        /// Selecting the initial well is done here, after the form has loaded, not in the
        /// constructor.
        /// </summary>
        private void OnNeuroAnalyzerSettingsDlgLoad(object sender, EventArgs e)
        {
            IsShowing = true;
            experimentWellOverview.SelectWell(currentExperiment, currentWell);
        }

        /// <summary>
        /// The prompt appears only for an estimate over all wells while the scope is Well or Group.
        /// Cancel drops the request, so subscribers never hear of it. Yes copies the current
        /// settings to all wells and then forwards the request. No forwards it unchanged. Example:
        /// in Well scope the prompt reads "Copy the edge selection and threshold settings of the
        /// current well &lt;name&gt; to all wells before estimating the thresholds?".
        /// </summary>
        private void OnEstimateThreshold(object sender, NeuroAnalyzerConfigViewModel.EstimateThresholdEventArgs e)
        {
            if (e.EstimateAll && viewModel.SettingChangeScope != BaseConfigViewModel.enSettingChangeScope.All)
            {
                string message = "Copy the edge selection and threshold settings of the current ";
                switch (viewModel.SettingChangeScope)
                {
                    case BaseConfigViewModel.enSettingChangeScope.Well:
                        message += "well " + viewModel.GetCurrentWellName() + " to all wells";
                        break;

                    case BaseConfigViewModel.enSettingChangeScope.Group:
                        message += "group " + viewModel.GetCurrentGroupName() + " to all groups";
                        break;
                }
                message += " before estimating the thresholds?";
                DialogResult result = MessageBox.Show(message, "Copy Settings", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Cancel)
                {
                    return;
                }
                if (result == DialogResult.Yes)
                {
                    viewModel.UpdateThresholdEstimationForAllWells();
                }
            }
            EvtEstimateThreshold?.Invoke(this, e);
        }

        /// <summary>
        /// Unlike threshold estimation, this prompt is shown whatever the scope. e.WellID must
        /// index viewModel.Plate.Wells. Cancel stops the event, Yes copies before forwarding and No
        /// forwards without copying.
        /// </summary>
        private void OnSelectChannel(object sender, SpikeProcessingSettingsViewModel.SelectChannelEventArgs e)
        {
            String message = "Copy the channel selection settings of the current well " + viewModel.Plate.Wells[e.WellID].Label + " to all wells before running the automatic channel selection?";
            DialogResult result = MessageBox.Show(message, "Copy Settings", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (result == DialogResult.Cancel)
            {
                return;
            }
            if (result == DialogResult.Yes)
            {
                viewModel.UpdateChannelSelectionForAllWells();
            }
            EvtSelectChannel?.Invoke(this, e);
        }

        /// <summary>
        /// Only these two property names are handled. Both buttons start disabled, so they only
        /// become usable after the view model raises these notifications.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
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

        /// <summary>
        /// Inside the using block, dlg is the tree dialog and hides the embedded-settings field of
        /// the same name. The checked tree items are applied to the current group, and the local
        /// settings are then pushed to storage, only on OK.
        /// </summary>
        private void OnToolStripButtonApplyToCompoundClick(object sender, EventArgs e)
        {
            using (AnalyzerTreeViewDlg dlg = new AnalyzerTreeViewDlg())
            {
                FillTree(dlg.treeView);
                dlg.UpdateTree();
                dlg.treeView.ExpandAll();
                dlg.ShowDialog();
                if (dlg.DialogResult == DialogResult.OK)
                {
                    viewModel.ApplyTreeToCurrentGroup(dlg.GetCheckedItems());
                    viewModel.PushLocalSettingsToStorage();
                }
            }
        }

        /// <summary>
        /// Same flow as the compound button, but the checked items are applied to all wells.
        /// </summary>
        private void OnToolStripButtonApplyToAllClick(object sender, EventArgs e)
        {
            using (AnalyzerTreeViewDlg dlg = new AnalyzerTreeViewDlg())
            {
                FillTree(dlg.treeView);
                dlg.UpdateTree();
                dlg.treeView.ExpandAll();
                dlg.ShowDialog();
                if (dlg.DialogResult == DialogResult.OK)
                {
                    viewModel.ApplyTreeToAllWells(dlg.GetCheckedItems());
                    viewModel.PushLocalSettingsToStorage();
                }
            }
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Builds an "All settings" root with five children, one per analysis instrument in fixed
        /// order. Each child is renamed after GenerateTreeNodeList returns, because that method
        /// leaves the text empty.
        /// </summary>
        private void FillTree(TreeView tree)
        {
            TreeNode root = new TreeNode("All settings");
            TreeNode node = GenerateTreeNodeList(tree, viewModel.MakeCheckedItemsWithMarkedDifferences(enAnalysisInstrument.SpikeDetector));
            node.Text = "Spike Detector";
            root.Nodes.Add(node);
            node = GenerateTreeNodeList(tree, viewModel.MakeCheckedItemsWithMarkedDifferences(enAnalysisInstrument.SpikeAnalyzer));
            node.Text = "Spike Analyzer";
            root.Nodes.Add(node);
            node = GenerateTreeNodeList(tree, viewModel.MakeCheckedItemsWithMarkedDifferences(enAnalysisInstrument.BurstDetector));
            node.Text = "Burst Detector";
            root.Nodes.Add(node);
            node = GenerateTreeNodeList(tree, viewModel.MakeCheckedItemsWithMarkedDifferences(enAnalysisInstrument.ChannelSelector));
            node.Text = "Channel Selection";
            root.Nodes.Add(node);
            node = GenerateTreeNodeList(tree, viewModel.MakeCheckedItemsWithMarkedDifferences(enAnalysisInstrument.NetworkBurstDetector));
            node.Text = "Network Burst Detector";
            root.Nodes.Add(node);
            tree.Nodes.Add(root);
        }

        /// <summary>
        /// Each key becomes a child node. A true value marks the property as differing, so the node
        /// is shown bold and checked. The parent is checked only if every child is marked, which
        /// also holds for an empty dictionary. Example: {"A": true, "B": false} gives A bold and
        /// checked, B unchecked, and an unchecked parent.
        /// </summary>
        private TreeNode GenerateTreeNodeList(TreeView tree, Dictionary<string, bool> propertiesWithDifferingMarked)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            bool allMarked = true;
            foreach (string label in propertiesWithDifferingMarked.Keys)
            {
                TreeNode node = new TreeNode(label);
                if (propertiesWithDifferingMarked[label])
                {
                    node.NodeFont = new System.Drawing.Font(tree.Font, System.Drawing.FontStyle.Bold);
                    node.Checked = true;
                }
                else
                {
                    node.Checked = false;
                    allMarked = false;
                }
                nodes.Add(node);
            }
            TreeNode root = new TreeNode("", nodes.ToArray());
            root.Checked = allMarked;
            return root;
        }

        private void OnScopeChanged(object sender, BaseConfigChangeScopeViewModel.ScopeChangeEventArgs e)
        {
            ApplyScope(e.ChangeScope);
        }

        /// <summary>
        /// Well shows both apply buttons and the separator. Group hides only apply-to-compound. All
        /// hides all three. In Well scope the current group and well are re-read from the picker
        /// and selected again before the picker's own scope is set.
        /// </summary>
        private void ApplyScope(BaseConfigViewModel.enSettingChangeScope scope)
        {
            toolStripButtonApplyToCompound.Visible = (scope == BaseConfigViewModel.enSettingChangeScope.Well);
            toolStripButtonApplyToAll.Visible = (scope != BaseConfigViewModel.enSettingChangeScope.All);
            toolStripSeparator1.Visible = (scope != BaseConfigViewModel.enSettingChangeScope.All);
            viewModel.SettingChangeScope = scope;
            switch (scope)
            {
                case BaseConfigViewModel.enSettingChangeScope.Well:
                    currentExperiment = experimentWellOverview.ViewModel.CurrentGroup;
                    currentWell = experimentWellOverview.ViewModel.CurrentWell;
                    experimentWellOverview.SelectWell(currentExperiment, currentWell);
                    break;
            }
            experimentWellOverview.ViewModel.Scope = scope;
        }

        /// <summary>
        /// Lets the embedded view process pending numeric up-down edits before the selection
        /// changes.
        /// </summary>
        private void OnAllSelected(object sender, EventArgs e)
        {
            dlg.ProcessPendingNumericUpDownChanges();
        }

        /// <summary>
        /// The group's first well becomes the current well, so GroupWells must not be empty or
        /// indexing throws. Pending numeric edits are processed before the view model switches to
        /// the new selection.
        /// </summary>
        private void OnGroupSelected(object sender, BaseConfigChangeScopeViewModel.SelectionGroupEventArgs e)
        {
            dlg.ProcessPendingNumericUpDownChanges();
            currentExperiment = e.SelectedGroup;
            currentWell = e.GroupWells[0];
            viewModel.SetCurrentExperiment(currentExperiment, currentWell);
        }

        /// <summary>
        /// Processes pending numeric edits first, then moves the view model to the chosen group and
        /// well.
        /// </summary>
        private void OnWellSelected(object sender, BaseConfigChangeScopeViewModel.SelectionWellEventArgs e)
        {
            dlg.ProcessPendingNumericUpDownChanges();
            currentWell = e.SelectedWell;
            currentExperiment = e.SelectedGroup;
            viewModel.SetCurrentExperiment(currentExperiment, currentWell);
        }

        /// <summary>
        /// The embedded settings view and the scope picker are added in the constructor rather than
        /// by the designer, so they are disposed here explicitly.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                experimentWellOverview?.Dispose();
                dlg?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Cancel is the form's CancelButton and carries DialogResult.Cancel, so Escape also closes
        /// it as Cancel. OK sets its result in the click handler instead. Undo and Redo start
        /// disabled.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NeuroAnalyzerConfigDlg));
            tableLayoutPanelOuter = new TableLayoutPanel();
            panel = new Panel();
            tableLayoutPanelInner = new TableLayoutPanel();
            panelButtons = new Panel();
            buttonOK = new Button();
            buttonCancel = new Button();
            toolStrip1 = new ToolStrip();
            toolStripButtonUndo = new ToolStripButton();
            toolStripButtonRedo = new ToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            toolStripButtonApplyToCompound = new ToolStripButton();
            toolStripButtonApplyToAll = new ToolStripButton();
            tableLayoutPanelOuter.SuspendLayout();
            panel.SuspendLayout();
            tableLayoutPanelInner.SuspendLayout();
            panelButtons.SuspendLayout();
            toolStrip1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanelOuter.ColumnCount = 2;
            tableLayoutPanelOuter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanelOuter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanelOuter.Controls.Add(panel, 1, 0);
            tableLayoutPanelOuter.Dock = DockStyle.Fill;
            tableLayoutPanelOuter.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanelOuter.Name = "tableLayoutPanelOuter";
            tableLayoutPanelOuter.RowCount = 1;
            tableLayoutPanelOuter.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanelOuter.Size = new System.Drawing.Size(729, 512);
            tableLayoutPanelOuter.TabIndex = 0;

            panel.Controls.Add(tableLayoutPanelInner);
            panel.Controls.Add(toolStrip1);
            panel.Dock = DockStyle.Fill;
            panel.Location = new System.Drawing.Point(367, 3);
            panel.Name = "panel";
            panel.Size = new System.Drawing.Size(359, 506);
            panel.TabIndex = 1;

            tableLayoutPanelInner.ColumnCount = 1;
            tableLayoutPanelInner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanelInner.Controls.Add(panelButtons, 0, 1);
            tableLayoutPanelInner.Dock = DockStyle.Fill;
            tableLayoutPanelInner.Location = new System.Drawing.Point(36, 0);
            tableLayoutPanelInner.Name = "tableLayoutPanelInner";
            tableLayoutPanelInner.RowCount = 2;
            tableLayoutPanelInner.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanelInner.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tableLayoutPanelInner.Size = new System.Drawing.Size(323, 506);
            tableLayoutPanelInner.TabIndex = 1;

            panelButtons.Controls.Add(buttonOK);
            panelButtons.Controls.Add(buttonCancel);
            panelButtons.Dock = DockStyle.Fill;
            panelButtons.Location = new System.Drawing.Point(3, 459);
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new System.Drawing.Size(317, 44);
            panelButtons.TabIndex = 1;

            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.Location = new System.Drawing.Point(122, 3);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(93, 38);
            buttonOK.TabIndex = 1;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += OnButtonOKClick;

            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(221, 3);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(93, 38);
            buttonCancel.TabIndex = 0;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += OnButtonCancelClick;

            toolStrip1.AutoSize = false;
            toolStrip1.Dock = DockStyle.Left;
            toolStrip1.Items.AddRange(new ToolStripItem[] {
                toolStripButtonUndo,
                toolStripButtonRedo,
                toolStripSeparator1,
                toolStripButtonApplyToCompound,
                toolStripButtonApplyToAll});
            toolStrip1.Location = new System.Drawing.Point(0, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new System.Drawing.Size(36, 506);
            toolStrip1.TabIndex = 0;
            toolStrip1.Text = "toolStrip1";

            toolStripButtonUndo.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButtonUndo.Enabled = false;
            toolStripButtonUndo.Image = Branelor.Multiwell.GUI.Properties.Resources.Multiwell_undo;
            toolStripButtonUndo.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButtonUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonUndo.Name = "toolStripButtonUndo";
            toolStripButtonUndo.Size = new System.Drawing.Size(34, 28);
            toolStripButtonUndo.Text = "Undo";
            toolStripButtonUndo.Click += OnToolStripButtonUndoClick;

            toolStripButtonRedo.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButtonRedo.Enabled = false;
            toolStripButtonRedo.Image = Branelor.Multiwell.GUI.Properties.Resources.Multiwell_redo;
            toolStripButtonRedo.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButtonRedo.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonRedo.Name = "toolStripButtonRedo";
            toolStripButtonRedo.Size = new System.Drawing.Size(34, 28);
            toolStripButtonRedo.Text = "Redo";
            toolStripButtonRedo.Click += OnToolStripButtonRedoClick;

            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(34, 6);

            toolStripButtonApplyToCompound.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButtonApplyToCompound.Image = Branelor.Multiwell.GUI.Properties.Resources.Multiwell_apply_to_compound;
            toolStripButtonApplyToCompound.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButtonApplyToCompound.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonApplyToCompound.Name = "toolStripButtonApplyToCompound";
            toolStripButtonApplyToCompound.Size = new System.Drawing.Size(34, 28);
            toolStripButtonApplyToCompound.Text = "Apply changes to all wells with the same compound";
            toolStripButtonApplyToCompound.Click += OnToolStripButtonApplyToCompoundClick;

            toolStripButtonApplyToAll.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButtonApplyToAll.Image = Branelor.Multiwell.GUI.Properties.Resources.Multiwell_apply_to_wells;
            toolStripButtonApplyToAll.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButtonApplyToAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonApplyToAll.Name = "toolStripButtonApplyToAll";
            toolStripButtonApplyToAll.Size = new System.Drawing.Size(34, 28);
            toolStripButtonApplyToAll.Text = "Apply changes to all wells";
            toolStripButtonApplyToAll.Click += OnToolStripButtonApplyToAllClick;

            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(729, 600);
            Controls.Add(tableLayoutPanelOuter);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "NeuroAnalyzerSettingsDlg";
            Text = "Analyzer Settings";
            FormClosing += OnNeuroAnalyzerSettingsDlgFormClosing;
            Load += OnNeuroAnalyzerSettingsDlgLoad;
            tableLayoutPanelOuter.ResumeLayout(false);
            panel.ResumeLayout(false);
            tableLayoutPanelInner.ResumeLayout(false);
            panelButtons.ResumeLayout(false);
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Holds the edited settings, the undo history and the change scope. It is built over the
        /// embedded view's view model.
        /// </summary>
        private NeuroAnalyzerConfigViewModel viewModel;

        /// <summary>
        /// Embedded settings view shown in the left cell of the outer table.
        /// </summary>
        private NeuroAnalyzerSettingsDlg dlg;
        /// <summary>
        /// Scope and well picker. Its events drive ApplyScope and the current selection.
        /// </summary>
        private ConfigChangeScopeDlg experimentWellOverview;
        /// <summary>
        /// Current group and well. They are updated from the picker's selection events and from
        /// ApplyScope in Well scope.
        /// </summary>
        private ExperimentIdentifier currentExperiment;
        private WellIdentifier currentWell;

        private IContainer components;
        private TableLayoutPanel tableLayoutPanelOuter;
        private Panel panel;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButtonUndo;
        private ToolStripButton toolStripButtonRedo;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButtonApplyToCompound;
        private ToolStripButton toolStripButtonApplyToAll;
        private TableLayoutPanel tableLayoutPanelInner;
        private Panel panelButtons;
        private Button buttonCancel;
        private Button buttonOK;
    }
}
