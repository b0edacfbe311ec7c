/*
 * Lets the user assign each dose of a dilution series to wells of a plate. Assignment state lives
 * in a view-model, and the form mostly relays events between its controls and that model. Edits in
 * the series text box replace the view-model's series, then rebuild the dose list and the well
 * labels. Wells selected on the plate panel go to the view-model, which raises add and remove
 * events so the panel's groups stay in step with it. Picking a dose in the list makes it the
 * panel's current group, so later well clicks go to that dose. Load reads the view-model's series
 * and compound, so it shows whatever the last Initialize call set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Branelor.Multiwell.Settings;
using System.Linq;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class WellDoseAssignmentDlg : Form
    {
        #region Public Members
        /// <summary>
        /// Reads straight through to the view-model, so callers see the compound as edited so far,
        /// whatever DialogResult the form ends with.
        /// </summary>
        public Compound ConfiguredCompound
        {
            get { return vm.ConfiguredCompound; }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Keeps the plate panel setup and its group-selection subscription in Load to a single
        /// run, so a repeated Load does not add a second handler.
        /// </summary>
        private bool firstLoad = true;
        private WellDoseAssignmentViewModel vm;

        /// <summary>
        /// Created by a factory from the experiment alias rather than by the designer, so it is
        /// placed and disposed by hand in this form.
        /// </summary>
        private IDilutionSeriesTextBox dilutionSeriesTextBox;

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanelOuter;
        private TableLayoutPanel tableLayoutPanelInner;
        private Panel panelButtons;
        private Button buttonOK;
        private Button buttonCancel;
        private Panel panelPlate;
        private BitmapMultiwellSelection multiwellPanel;
        private Panel panelDoses;
        private ListBox listBoxDoses;
        private Panel panelSeries;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private Label labelSeries;
        private Button buttonAutoFill;

        public WellDoseAssignmentDlg(GalmeNex.InfoPlate plate, ExperimentAlias aliases)
        {
            StartPosition = FormStartPosition.Manual;
            // Opens the dialog where the mouse pointer is, which works only because StartPosition
            // is set to Manual first.
            this.Location = Control.MousePosition;

            vm = new WellDoseAssignmentViewModel(plate);
            vm.EvtAddGroup += OnAddGroup;
            vm.EvtRemoveGroup += OnRemoveGroup;

            // The series box is added after this call because tableLayoutPanel1 only exists once
            // the designer code has run.
            InitializeComponent();

            dilutionSeriesTextBox = DilutionSeriesTextBoxFactory.Create(aliases.Experiment);
            dilutionSeriesTextBox.Control.Dock = DockStyle.Fill;
            // Goes into column 1 of the header row, the cell the designer leaves empty beside the
            // series label.
            tableLayoutPanel1.Controls.Add(dilutionSeriesTextBox.Control, 1, 0);

            listBoxDoses.ItemHeight = 20;
            listBoxDoses.DrawMode = DrawMode.OwnerDrawFixed;
            listBoxDoses.DrawItem += OnListBoxDrawItem;
            listBoxDoses.SelectedIndexChanged += OnSelectedIndexChanged;

            // Group -1 is drawn white and the current group starts at 0.
            multiwellPanel.SetGroup(-1, Color.White);
            multiwellPanel.CurrentGroupID = 0;

            dilutionSeriesTextBox.EvtDilutionSeries += OnNewDilutionSeries;

            // Load later replaces this title with one naming the compound ID.
            Text = "Assign " + aliases.Dose + "s to Wells";
            labelSeries.Text = aliases.SeriesShortPlural + ":";

            // OK and Auto Fill follow the view-model properties as the assignment changes (a data
            // binding would not: Mono's bindings do not listen to PropertyChanged).
            vm.PropertyChanged += (sender, e) =>
            {
                buttonOK.Enabled = vm.IsValidConfiguration;
                buttonAutoFill.Enabled = vm.IsValidForAutoFill;
            };
        }

        public void Initialize(Compound compound, DilutionSeries series)
        {
            vm.Initialize(compound, series);

            dilutionSeriesTextBox.SetDilutionSeries(series, false);

            multiwellPanel.CurrentGroupID = 0;
        }

        /// <summary>
        /// Releases the plate panel on its own, apart from Dispose, so the owner can end the panel
        /// while the form object still exists.
        /// </summary>
        public void Finish()
        {
            if (multiwellPanel != null)
            {
                multiwellPanel.Finish();
                multiwellPanel.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // The series box is not in the designer container, so it is disposed here by hand.
                dilutionSeriesTextBox?.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Events
        private void OnNewDilutionSeries(object sender, DilutionSeriesTextBox.DilutionSeriesEventArgs e)
        {
            vm.Series = e.DilutionSeries;

            // The list is rebuilt before the labels, because the new series can add or drop doses.
            UpdateListBox();
            UpdateWellLabels();
        }

        #region Group Selection Events
        private void OnGroupSelection(object sender, BitmapMultiwellSelection.GroupSelectionEventArgs e)
        {
            vm.UpdateGroupSelection(e.GroupSelection);
            // Redraws the list so each dose's bold or regular font matches the new assignment.
            listBoxDoses.Invalidate();
            UpdateWellLabels();
        }

        private void UpdateWellLabels()
        {
            Dictionary<int, string> doseLabels = vm.GetWellLabels();
            multiwellPanel.SetWellLabels(doseLabels, true);

        }
        #endregion

        #region Button Events
        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
        #endregion

        #region Form Events
        private void OnWellDoseAssignmentDlgLoad(object sender, EventArgs e)
        {
            if (firstLoad)
            {
                multiwellPanel.Initialize(vm.Plate, BitmapMultiwellSelection.enSelectionMode.Groups, BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors);
                multiwellPanel.EvtGroupSelection += OnGroupSelection;
                firstLoad = false;
            }

            // Every Load discards the panel's groups and makes one white group per series entry,
            // using indexes 0 to Count-1.
            multiwellPanel.ClearGroups(false);

            for (int i = 0; i < vm.Series.Count; i++)
            {
                multiwellPanel.SetGroup(i, Color.White);
            }

            Text = "Assign wells for " + ConfiguredCompound.CompoundID;

            Dictionary<int, BitmapWellPanel.enState> wellStates = vm.GetWellStates();
            multiwellPanel.SetWellStates(wellStates, true);


            dilutionSeriesTextBox.SetDilutionSeries(vm.Series, false);
        }
        #endregion

        #region ViewModel Event Handlers
        private void OnAddGroup(object sender, WellDoseAssignmentViewModel.GroupEventArgs e)
        {
            multiwellPanel.SetGroup(e.ID, Color.White);
        }

        private void OnRemoveGroup(object sender, WellDoseAssignmentViewModel.GroupEventArgs e)
        {
            multiwellPanel.RemoveGroup(e.ID, false);
        }
        #endregion

        #region ListBox Events

        /// <summary>
        /// Lists every dose label except the control and wash-out entries.
        /// </summary>
        private void UpdateListBox()
        {
            listBoxDoses.Items.Clear();
            foreach (InfoDose md in vm.Series)
            {
                if (md.Label != DilutionSeries.ControlLabel && md.Label != DilutionSeries.WashOutLabel)
                {
                    listBoxDoses.Items.Add(md.Label);
                }
            }
        }

        private void OnListBoxDrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();

            // THis is a fix because hte is an erro when you 
            // 1 start mcd
            // 2 load a setup that has more wells used than the plate definition allows
            // Then the error comes when you try and perform a new setup
            // In this case we have not initialized the list box properly
            if (e.Index < 0)
                return;

            FontStyle fontStyle;

            // List row i is drawn from series entry i+1. For example, row 0 shows the second
            // entry, so the first series entry is never reached through this lookup.
            string label = vm.Series.DoseAtIndex(e.Index + 1).Label;
            // A label already in the compound's stored series is drawn regular; a label that is
            // only in the edited series is drawn bold.
            if (ConfiguredCompound.DilutionSeries.Contains(label))
            {
                // Normal font
                fontStyle = FontStyle.Regular;
            }
            else
            {
                // New entry, make bold
                fontStyle = FontStyle.Bold;
            }

            e.Graphics.DrawString(label, new Font(FontFamily.GenericSansSerif, 10, fontStyle), new SolidBrush(Color.Black), e.Bounds);
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Get the dose from the currently selected item
            if (vm.Series.Count <= (listBoxDoses.SelectedIndex + 1)) return;

            string doseLabel = vm.Series.DoseAtIndex(listBoxDoses.SelectedIndex + 1).Label;
            // The label is mapped to its group ID through the view-model, so list position and
            // group number need not match.
            multiwellPanel.CurrentGroupID = vm.GetGroupID(doseLabel);
        }
        #endregion
        private void OnButtonAutoFillClick(object sender, EventArgs e)
        {
            // After the view-model assigns the wells, the labels and list fonts are refreshed
            // here, since AutoFill is not followed by any event handler in this form.
            vm.AutoFill();
            UpdateWellLabels();
            listBoxDoses.Invalidate();
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Builds a three-row layout: a 98-pixel header for the series label and text box, a middle
        /// row split about 77/23 between plate and dose list, and a 50-pixel button strip. OK and
        /// Auto Fill start disabled until view-model changes enable them.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanelOuter = new TableLayoutPanel();
            this.tableLayoutPanelInner = new TableLayoutPanel();
            this.panelPlate = new Panel();
            this.multiwellPanel = new BitmapMultiwellSelection();
            this.panelDoses = new Panel();
            this.buttonAutoFill = new Button();
            this.listBoxDoses = new ListBox();
            this.panelButtons = new Panel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.panelSeries = new Panel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.panel1 = new Panel();
            this.labelSeries = new Label();
            this.tableLayoutPanelOuter.SuspendLayout();
            this.tableLayoutPanelInner.SuspendLayout();
            this.panelPlate.SuspendLayout();
            this.panelDoses.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.panelSeries.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelOuter
            // 
            this.tableLayoutPanelOuter.ColumnCount = 1;
            this.tableLayoutPanelOuter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelOuter.Controls.Add(this.tableLayoutPanelInner, 0, 1);
            this.tableLayoutPanelOuter.Controls.Add(this.panelButtons, 0, 2);
            this.tableLayoutPanelOuter.Controls.Add(this.panelSeries, 0, 0);
            this.tableLayoutPanelOuter.Dock = DockStyle.Fill;
            this.tableLayoutPanelOuter.Location = new Point(0, 0);
            this.tableLayoutPanelOuter.Name = "tableLayoutPanelOuter";
            this.tableLayoutPanelOuter.RowCount = 3;
            this.tableLayoutPanelOuter.RowStyles.Add(new RowStyle(SizeType.Absolute, 98F));
            this.tableLayoutPanelOuter.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelOuter.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanelOuter.Size = new Size(668, 518);
            this.tableLayoutPanelOuter.TabIndex = 0;
            // 
            // tableLayoutPanelInner
            // 
            this.tableLayoutPanelInner.ColumnCount = 2;
            this.tableLayoutPanelInner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 77.31959F));
            this.tableLayoutPanelInner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 22.68041F));
            this.tableLayoutPanelInner.Controls.Add(this.panelPlate, 0, 0);
            this.tableLayoutPanelInner.Controls.Add(this.panelDoses, 1, 0);
            this.tableLayoutPanelInner.Dock = DockStyle.Fill;
            this.tableLayoutPanelInner.Location = new Point(3, 101);
            this.tableLayoutPanelInner.Name = "tableLayoutPanelInner";
            this.tableLayoutPanelInner.RowCount = 1;
            this.tableLayoutPanelInner.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelInner.Size = new Size(662, 364);
            this.tableLayoutPanelInner.TabIndex = 0;
            // 
            // panelPlate
            // 
            this.panelPlate.Controls.Add(this.multiwellPanel);
            this.panelPlate.Dock = DockStyle.Fill;
            this.panelPlate.Location = new Point(3, 3);
            this.panelPlate.Name = "panelPlate";
            this.panelPlate.Size = new Size(505, 358);
            this.panelPlate.TabIndex = 0;
            // 
            // multiwellPanel
            // 
            this.multiwellPanel.AllowActiveStateChange = true;
            this.multiwellPanel.AllowMouseClick = true;
            this.multiwellPanel.BackColor = Color.Transparent;
            this.multiwellPanel.CurrentGroupID = -1;
            this.multiwellPanel.Dock = DockStyle.Fill;
            this.multiwellPanel.Location = new Point(0, 0);
            this.multiwellPanel.Name = "multiwellPanel";
            this.multiwellPanel.Size = new Size(505, 358);
            this.multiwellPanel.TabIndex = 0;
            // 
            // panelDoses
            // 
            this.panelDoses.Controls.Add(this.buttonAutoFill);
            this.panelDoses.Controls.Add(this.listBoxDoses);
            this.panelDoses.Dock = DockStyle.Fill;
            this.panelDoses.Location = new Point(514, 3);
            this.panelDoses.Name = "panelDoses";
            this.panelDoses.Size = new Size(145, 358);
            this.panelDoses.TabIndex = 1;
            // 
            // buttonAutoFill
            // 
            this.buttonAutoFill.Enabled = false;
            this.buttonAutoFill.Location = new Point(27, 311);
            this.buttonAutoFill.Name = "buttonAutoFill";
            this.buttonAutoFill.Size = new Size(93, 38);
            this.buttonAutoFill.TabIndex = 11;
            this.buttonAutoFill.Text = "Auto Fill";
            this.buttonAutoFill.UseVisualStyleBackColor = true;
            this.buttonAutoFill.Click += new EventHandler(this.OnButtonAutoFillClick);
            // 
            // listBoxDoses
            // 
            this.listBoxDoses.FormattingEnabled = true;
            this.listBoxDoses.Location = new Point(9, 6);
            this.listBoxDoses.Name = "listBoxDoses";
            this.listBoxDoses.Size = new Size(130, 303);
            this.listBoxDoses.TabIndex = 0;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.buttonOK);
            this.panelButtons.Controls.Add(this.buttonCancel);
            this.panelButtons.Dock = DockStyle.Fill;
            this.panelButtons.Location = new Point(3, 471);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new Size(662, 44);
            this.panelButtons.TabIndex = 1;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new Point(462, 3);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(93, 38);
            this.buttonOK.TabIndex = 9;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.OnButtonOKClick);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(561, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(93, 38);
            this.buttonCancel.TabIndex = 10;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.OnButtonCancelClick);
            // 
            // panelSeries
            // 
            this.panelSeries.Controls.Add(this.tableLayoutPanel1);
            this.panelSeries.Dock = DockStyle.Fill;
            this.panelSeries.Location = new Point(3, 3);
            this.panelSeries.Name = "panelSeries";
            this.panelSeries.Size = new Size(662, 92);
            this.panelSeries.TabIndex = 2;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 7.657658F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 92.34234F));
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new Size(662, 92);
            this.tableLayoutPanel1.TabIndex = 27;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.labelSeries);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(44, 86);
            this.panel1.TabIndex = 0;
            // 
            // labelSeries
            // 
            this.labelSeries.AutoSize = true;
            this.labelSeries.Location = new Point(10, 12);
            this.labelSeries.Name = "label4";
            this.labelSeries.Size = new Size(39, 13);
            this.labelSeries.TabIndex = 26;
            this.labelSeries.Text = "Series:";
            // 
            // WellDoseAssignmentDlg
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(668, 518);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanelOuter);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Name = "WellDoseAssignmentDlg";
            this.ShowIcon = false;
            this.Text = "Assign Doses to Wells";
            this.Load += new EventHandler(this.OnWellDoseAssignmentDlgLoad);
            this.tableLayoutPanelOuter.ResumeLayout(false);
            this.tableLayoutPanelInner.ResumeLayout(false);
            this.panelPlate.ResumeLayout(false);
            this.panelDoses.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            this.panelSeries.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
