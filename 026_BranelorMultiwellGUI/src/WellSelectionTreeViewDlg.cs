/*
 * Shows a dialog with a tree of every experiment and its wells, checking the wells passed in. The
 * checked labels can then be read back as an ExperimentWellSet. Populate builds one child node per
 * experiment from the settings collection, and GenerateTreeNodeList turns a label-to-marked map
 * into well nodes. GetMarkedWells does the reverse, turning experiment names and well labels back
 * into experiment and well identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.SettingsDialogs;
using System.Drawing;

namespace Branelor.Multiwell.GUI
{
    public class WellSelectionTreeViewDlg : AnalyzerTreeViewDlg
    {
        private AnalyzerSettingsCollection settings;
        private TreeNode root;

        public WellSelectionTreeViewDlg(AnalyzerSettingsCollection settings, ExperimentWellSet markedWells)
            : base()
        {
            this.StartPosition = FormStartPosition.CenterParent;
            this.settings = settings;

            InitializeComponent();

            this.Width = 400;

            // OK starts disabled when nothing is marked.
            buttonOK.Enabled = markedWells.Count > 0;

            Populate(settings, markedWells);
            UpdateTree();
        }

        // get all wells that should be enabled for further analysis
        public ExperimentWellSet GetMarkedWells()
        {
            // Experiment names and well labels are the only link back to IDs, so both must be
            // unique. First throws if a name or label has no match, and with duplicates it takes
            // the first match.
            ExperimentWellSet result = new ExperimentWellSet();

            var checkeditems = GetCheckedItems();
            foreach (string expName in checkeditems.Keys)
            {
                var expID = settings.Values.First(x => x.FileNameInfos.ExperimentName == expName).ExperimentID;

                HashSet<WellIdentifier> wellIDs = new HashSet<WellIdentifier>();
                foreach (string well in checkeditems[expName])
                {
                    // -> find the real well ID by comparing the well label
                    int wellID = settings[expID].Plate.Wells.Values.First(x => x.Label == well).ID;
                    wellIDs.Add(new WellIdentifier(expID.ExperimentGuid, wellID));
                }

                // Experiments with no checked wells are left out of the result rather than added
                // with an empty set.
                if (wellIDs.Count > 0)
                { 
                    result.Add(expID, wellIDs);
                }
            }
            return result;
        }

        private void Populate(AnalyzerSettingsCollection settings, ExperimentWellSet markedWells)
        {
            root = new TreeNode("All Experiments");
            root.Expand();

            foreach (var settingPair in settings)
            {
                TreeNode current;

                // Experiments without an entry in markedWells get every well unchecked.
                if (markedWells.ContainsKey( settingPair.Key))
                {
                    current = GenerateExperimentNode(settingPair.Value, markedWells[settingPair.Key]);
                }
                else
                {
                    current = GenerateExperimentNode(settingPair.Value);
                }

                // Replaces the empty text given by GenerateTreeNodeList.
                current.Text = settingPair.Value.FileNameInfos.ExperimentName;
                root.Nodes.Add(current);
            }

            treeView.Nodes.Add(root);
        }

        private TreeNode GenerateExperimentNode(AnalyzerSettings setting)
        {
            Dictionary<string, bool> propertiesWithDifferingMarked = new Dictionary<string, bool>();
            foreach (var well in setting.Wells)
            {
                // Keys are well labels, so Add throws if two wells on a plate share a label.
                propertiesWithDifferingMarked.Add(setting.Plate.Wells[well.ID].Label, false);
            }

            return GenerateTreeNodeList(treeView, propertiesWithDifferingMarked);
        }

        private TreeNode GenerateExperimentNode(AnalyzerSettings setting, HashSet<WellIdentifier> markedWells)
        {
            Dictionary<string, bool> propertiesWithDifferingMarked = new Dictionary<string, bool>();
            foreach (var well in setting.Wells)
            {
                propertiesWithDifferingMarked.Add(setting.Plate.Wells[well.ID].Label, markedWells.Contains(well));
            }

            return GenerateTreeNodeList(treeView, propertiesWithDifferingMarked);
        }

        private TreeNode GenerateTreeNodeList(TreeView tree, Dictionary<string, bool> propertiesWithDifferingMarked)
        {
            List<TreeNode> children = new List<TreeNode>();

            // The experiment node is checked only if every well is marked; an experiment with no
            // wells gives true.
            bool allMarked = true;

            foreach (string prop in propertiesWithDifferingMarked.Keys)
            {
                TreeNode node = new TreeNode(prop);
                if (propertiesWithDifferingMarked[prop])
                {
                    // Marked wells get an explicit Regular font; unmarked ones keep the tree
                    // default.
                    node.NodeFont = new System.Drawing.Font(tree.Font, FontStyle.Regular);
                    node.Checked = true;
                }
                else
                {
                    node.Checked = false;
                    allMarked = false;
                }
                children.Add(node);
            }

            return new TreeNode("", children.ToArray()) { Checked = allMarked };
        }

        protected override void OnNodeClicked(object sender, TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeClicked(sender, e);
            // After the base handling, OK is enabled whenever the root node's SelectedImageIndex
            // is anything other than 1.
            buttonOK.Enabled = root.SelectedImageIndex != 1;
        }

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(60, 4);
            // 
            // btnCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(151, 4);
            // 
            // TreeViewDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(251, 492);
            this.Name = "WellSelectionTreeViewDlg";
            this.Text = "Select Wells for Analysis";
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Stays null unless designer components are added; Dispose checks for that.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
