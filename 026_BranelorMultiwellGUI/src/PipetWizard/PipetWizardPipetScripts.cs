/*
 * Lets the user view and edit two Python pipetting scripts, preparation and application, in one
 * Scintilla editor, and shows a preparation plan on a third tab. The editor is created once and
 * moved between the two script tabs whenever the selected tab changes. ShowText then loads the
 * matching script from the settings, and every text change writes the editor text back into that
 * script property. Populate must run before tabs are switched or text is edited, because both
 * paths read the settings field. Save-plate requests from the plan view are relayed outward
 * through this control's own event.
 */
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Settings.Pipetting;
using VelvaVia.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// User control to edit the pipetting scripts and show the preparation plan
    /// </summary>
    public class PipetWizardPipetScripts : UserControl, IPipetWizardPage
    {
        /// <summary>
        /// Source and sink of both script texts; null until Populate runs.
        /// </summary>
        private Settings.Pipetting.PipetAutomationSettings settings;
        /// <summary>
        /// The only editor instance, shared by both script tabs; its parent changes with the
        /// selected tab, so only one script is visible at a time.
        /// </summary>
        private ScintillaNET.Scintilla scintilla;
        private bool canContinue;
        /// <summary>
        /// When false, the editor is read-only on that tab, its Load button is disabled and the
        /// locked label is shown; Save stays enabled.
        /// </summary>
        private bool enablePreparationScript;
        private bool enableApplicationScript;
        private bool isBusy;
        private PipetWizardPrepAllocation preparation;
        private enDoorState currentDoorState;

        private IContainer components;
        private TabControl tabControl;
        private TabPage tabPagePrep;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButtonLoadPreparation;
        private ToolStripButton toolStripButtonSavePreparation;
        private TabPage tabPageApply;
        private ToolStrip toolStrip2;
        private ToolStripButton toolStripButtonLoadApplication;
        private ToolStripButton toolStripButtonSaveApplication;
        private TabPage tabPageOverview;
        private ToolStripLabel toolStripLabelPrepLocked;
        private ToolStripLabel toolStripLabelAppLocked;
        private ToolTip toolTip1;

        public Control Control => this;

        /// <summary>
        /// Raises EvtCanContinue only when the value actually changes.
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
        /// Always reports true, whatever the door state or finish flag, so this page never holds
        /// the wizard back.
        /// </summary>
        public void EvaluateCanContinue()
        {
            CanContinue = true;
        }

        public event EventHandler<WizardCanContinueEventArgs> EvtCanContinue;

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

        /// <summary>
        /// Re-evaluation happens only on a real change; setting the same state again does nothing.
        /// </summary>
        public enDoorState CurrentDoorState
        {
            get => currentDoorState;
            set
            {
                if (value != currentDoorState)
                {
                    currentDoorState = value;
                    EvaluateCanContinue();
                }
            }
        }

        private bool hasSuccessfullyFinished;

        public bool HasSuccessfullyFinished
        {
            get => hasSuccessfullyFinished;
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
        /// Raised with this control as sender, forwarding the arguments from the embedded plan view
        /// unchanged.
        /// </summary>
        public event EventHandler<PipetWizardPrepAllocation.SavePlatesEventArgs> EvtSavePlates;

        /// <summary>
        /// Creates a new instance of PipetWizardPipetScripts
        /// </summary>
        public PipetWizardPipetScripts()
        {
            // Must run first so the tab pages exist before the editor and plan view are added to
            // them.
            InitializeComponent();
            this.scintilla = new ScintillaNET.Scintilla
            {
                Dock = DockStyle.Fill
            };
            this.scintilla.TextChanged += OnTextEditorChanged;
            this.tabPagePrep.Controls.Add(this.scintilla);
            // Moving the editor to the front of the z-order makes it dock last, so the Fill takes
            // only the space left below the tool strip.
            this.scintilla.BringToFront();

            this.preparation = new PipetWizardPrepAllocation();
            this.preparation.EvtSavePlates += this.OnSavePlates;
            this.preparation.Dock = DockStyle.Fill;
            this.tabPageOverview.Controls.Add(this.preparation);

            // Set on the field rather than the property, so no event fires during construction.
            this.canContinue = true;
        }

        private void OnSavePlates(object sender, PipetWizardPrepAllocation.SavePlatesEventArgs e)
        {
            EvtSavePlates?.Invoke(this, e);
        }

        /// <summary>
        /// Stores the settings and lock flags, configures Python highlighting, loads the script for
        /// whichever tab is selected, and hands the settings and plate layout to the plan view.
        /// </summary>
        public void Populate(PipetAutomationSettings set, List<string> editorKeyWords, GalmeNex.InfoPlate.enPlateLayout meaPlate, bool doPrepare, bool doApply)
        {
            this.settings = set;
            enableApplicationScript = doApply;
            enablePreparationScript = doPrepare;

            // Update the controls
            this.toolStripButtonLoadApplication.Enabled = enableApplicationScript;
            this.toolStripLabelAppLocked.Visible = !enableApplicationScript;
            this.toolStripButtonLoadPreparation.Enabled = enablePreparationScript;
            this.toolStripLabelPrepLocked.Visible = !enablePreparationScript;

            EditorHelper.ConfigurePython(this.scintilla, editorKeyWords);
            ShowText();

            this.preparation.Populate(set, meaPlate);
        }

        /// <summary>
        /// Read-only is lifted before the text is replaced, because a read-only Scintilla document
        /// rejects changes. Setting Text also raises TextChanged, which writes the same text
        /// straight back to the same property. On the overview tab nothing is loaded.
        /// </summary>
        private void ShowText()
        {
            if (this.tabControl.SelectedTab == this.tabPageApply)
            {
                this.scintilla.ReadOnly = false;
                this.scintilla.Text = this.settings.ApplicationScript;
                this.scintilla.ReadOnly = !enableApplicationScript;
            }
            else if (this.tabControl.SelectedTab == this.tabPagePrep)
            {
                this.scintilla.ReadOnly = false;
                this.scintilla.Text = this.settings.PreparationScript;
                this.scintilla.ReadOnly = !enablePreparationScript;
            }
        }

        /// <summary>
        /// The selected tab decides the target property, so the editor must already be on the right
        /// tab when its text changes; on the overview tab edits are not stored.
        /// </summary>
        private void OnTextEditorChanged(object sender, EventArgs e)
        {
            if (this.tabControl.SelectedTab == this.tabPageApply)
            {
                this.settings.ApplicationScript = this.scintilla.Text;
            }
            else if (this.tabControl.SelectedTab == this.tabPagePrep)
            {
                this.settings.PreparationScript = this.scintilla.Text;
            }
        }

        /// <summary>
        /// Removing the editor from the other page before adding it keeps it in one parent.
        /// Selecting the overview returns early, leaving the editor and its text where they were.
        /// </summary>
        private void OnTabControlSelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.tabControl.SelectedTab == this.tabPagePrep)
            {
                this.tabPageApply.Controls.Remove(this.scintilla);
                this.tabPagePrep.Controls.Add(this.scintilla);
            }
            else if (this.tabControl.SelectedTab == this.tabPageApply)
            {
                this.tabPagePrep.Controls.Remove(this.scintilla);
                this.tabPageApply.Controls.Add(this.scintilla);
            }
            else return;

            this.scintilla.BringToFront();
            ShowText();
        }

        /// <summary>
        /// The new text reaches settings.PreparationScript through the TextChanged handler, because
        /// this button sits on the preparation tab, which is selected while it is clicked.
        /// </summary>
        private void OnToolStripButtonLoadPreparationClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Select Preparation Script File";
                dialog.Filter = "Python Files (*.py)|*.py";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // A read failure, for example a missing or locked file, is not caught here and
                    // propagates out of the click handler.
                    string content = File.ReadAllText(dialog.FileName);
                    this.scintilla.Text = content;
                }
            }
        }

        private void OnToolStripButtonSavePreparationClick(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = "Select Location to Save Preparation Script";
                dialog.Filter = "Python Files (*.py)|*.py";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Writes the stored script rather than the editor text; the two match because
                    // every edit is copied into the settings.
                    File.WriteAllText(dialog.FileName, this.settings.PreparationScript);
                }
            }
        }

        /// <summary>
        /// Same flow as the preparation load: the text reaches settings.ApplicationScript through
        /// TextChanged.
        /// </summary>
        private void OnToolStripButtonLoadApplicationClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Select Application Script File";
                dialog.Filter = "Python Files (*.py)|*.py";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    string content = File.ReadAllText(dialog.FileName);
                    this.scintilla.Text = content;
                }
            }
        }

        private void OnToolStripButtonSaveApplicationClick(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = "Select Location to Save Application Script";
                dialog.Filter = "Python Files (*.py)|*.py";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    File.WriteAllText(dialog.FileName, this.settings.ApplicationScript);
                }
            }
        }

        /// <summary>
        /// Clean up resources
        /// </summary>
        /// <param name="disposing">True to dispose managed resources</param>
        protected override void Dispose(bool disposing)
        {
            // The editor is created outside the designer container, so it is disposed explicitly
            // alongside the components.
            if (disposing)
            {
                this.scintilla?.Dispose();
                this.components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds three tabs in this order: preparation, application and plan. Index 0 is selected
        /// at start, which matches the constructor placing the editor on the preparation tab.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.tabControl = new TabControl();
            this.tabPagePrep = new TabPage();
            this.toolStrip1 = new ToolStrip();
            this.toolStripButtonLoadPreparation = new ToolStripButton();
            this.toolStripButtonSavePreparation = new ToolStripButton();
            this.toolStripLabelPrepLocked = new ToolStripLabel();
            this.tabPageApply = new TabPage();
            this.toolStrip2 = new ToolStrip();
            this.toolStripButtonLoadApplication = new ToolStripButton();
            this.toolStripButtonSaveApplication = new ToolStripButton();
            this.toolStripLabelAppLocked = new ToolStripLabel();
            this.tabPageOverview = new TabPage();
            this.toolTip1 = new ToolTip(this.components);
            this.tabControl.SuspendLayout();
            this.tabPagePrep.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.tabPageApply.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPagePrep);
            this.tabControl.Controls.Add(this.tabPageApply);
            this.tabControl.Controls.Add(this.tabPageOverview);
            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.Location = new Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(585, 363);
            this.tabControl.TabIndex = 0;
            this.tabControl.SelectedIndexChanged += this.OnTabControlSelectedIndexChanged;
            // 
            // tabPagePrep
            // 
            this.tabPagePrep.Controls.Add(this.toolStrip1);
            this.tabPagePrep.Location = new Point(4, 22);
            this.tabPagePrep.Name = "tabPagePrep";
            this.tabPagePrep.Padding = new Padding(3);
            this.tabPagePrep.Size = new Size(577, 337);
            this.tabPagePrep.TabIndex = 0;
            this.tabPagePrep.Text = "Preparation Script";
            this.tabPagePrep.UseVisualStyleBackColor = true;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.toolStripButtonLoadPreparation,
                this.toolStripButtonSavePreparation,
                this.toolStripLabelPrepLocked});
            this.toolStrip1.Location = new Point(3, 3);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(571, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButtonLoadPreparation
            // 
            this.toolStripButtonLoadPreparation.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonLoadPreparation.Image = Properties.Resources.Multiwell_open_file_en;
            this.toolStripButtonLoadPreparation.ImageTransparentColor = Color.Magenta;
            this.toolStripButtonLoadPreparation.Name = "toolStripButtonLoadPreparation";
            this.toolStripButtonLoadPreparation.Size = new Size(23, 22);
            this.toolStripButtonLoadPreparation.Text = "Load";
            this.toolStripButtonLoadPreparation.ToolTipText = "Load Script from File";
            this.toolStripButtonLoadPreparation.Click += this.OnToolStripButtonLoadPreparationClick;
            // 
            // toolStripButtonSavePreparation
            // 
            this.toolStripButtonSavePreparation.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSavePreparation.Image = Properties.Resources.Export;
            this.toolStripButtonSavePreparation.ImageTransparentColor = Color.Magenta;
            this.toolStripButtonSavePreparation.Name = "toolStripButtonSavePreparation";
            this.toolStripButtonSavePreparation.Size = new Size(23, 22);
            this.toolStripButtonSavePreparation.Text = "Save";
            this.toolStripButtonSavePreparation.ToolTipText = "Save Script to File";
            this.toolStripButtonSavePreparation.Click += this.OnToolStripButtonSavePreparationClick;
            // 
            // toolStripLabelPrepLocked
            // 
            this.toolStripLabelPrepLocked.Font = new Font("Segoe UI", 9F, FontStyle.Italic);
            this.toolStripLabelPrepLocked.Name = "toolStripLabelPrepLocked";
            this.toolStripLabelPrepLocked.Size = new Size(151, 22);
            this.toolStripLabelPrepLocked.Text = "Preparation Script is Locked";
            this.toolStripLabelPrepLocked.Visible = false;
            // 
            // tabPageApply
            // 
            this.tabPageApply.Controls.Add(this.toolStrip2);
            this.tabPageApply.Location = new Point(4, 22);
            this.tabPageApply.Name = "tabPageApply";
            this.tabPageApply.Padding = new Padding(3);
            this.tabPageApply.Size = new Size(577, 337);
            this.tabPageApply.TabIndex = 1;
            this.tabPageApply.Text = "Application Script";
            this.tabPageApply.UseVisualStyleBackColor = true;
            // 
            // toolStrip2
            // 
            this.toolStrip2.Font = new Font("Segoe UI", 9F, FontStyle.Italic);
            this.toolStrip2.Items.AddRange(new ToolStripItem[] {
                this.toolStripButtonLoadApplication,
                this.toolStripButtonSaveApplication,
                this.toolStripLabelAppLocked});
            this.toolStrip2.Location = new Point(3, 3);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new Size(571, 25);
            this.toolStrip2.TabIndex = 0;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // toolStripButtonLoadApplication
            // 
            this.toolStripButtonLoadApplication.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonLoadApplication.Image = Properties.Resources.Multiwell_open_file_en;
            this.toolStripButtonLoadApplication.ImageTransparentColor = Color.Magenta;
            this.toolStripButtonLoadApplication.Name = "toolStripButtonLoadApplication";
            this.toolStripButtonLoadApplication.Size = new Size(23, 22);
            this.toolStripButtonLoadApplication.Text = "Load";
            this.toolStripButtonLoadApplication.ToolTipText = "Load Script from File";
            this.toolStripButtonLoadApplication.Click += this.OnToolStripButtonLoadApplicationClick;
            // 
            // toolStripButtonSaveApplication
            // 
            this.toolStripButtonSaveApplication.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSaveApplication.Image = Properties.Resources.Export;
            this.toolStripButtonSaveApplication.ImageTransparentColor = Color.Magenta;
            this.toolStripButtonSaveApplication.Name = "toolStripButtonSaveApplication";
            this.toolStripButtonSaveApplication.Size = new Size(23, 22);
            this.toolStripButtonSaveApplication.Text = "Save";
            this.toolStripButtonSaveApplication.ToolTipText = "Save Script to File";
            this.toolStripButtonSaveApplication.Click += this.OnToolStripButtonSaveApplicationClick;
            // 
            // toolStripLabelAppLocked
            // 
            this.toolStripLabelAppLocked.Name = "toolStripLabelAppLocked";
            this.toolStripLabelAppLocked.Size = new Size(149, 22);
            this.toolStripLabelAppLocked.Text = "Application Script is Locked";
            this.toolStripLabelAppLocked.Visible = false;
            // 
            // tabPageOverview
            // 
            this.tabPageOverview.Location = new Point(4, 22);
            this.tabPageOverview.Name = "tabPageOverview";
            this.tabPageOverview.Size = new Size(577, 337);
            this.tabPageOverview.TabIndex = 2;
            this.tabPageOverview.Text = "Preparation Plan";
            this.tabPageOverview.UseVisualStyleBackColor = true;
            // 
            // PipetWizardPipetScripts
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "PipetWizardPipetScripts";
            this.Size = new Size(585, 363);
            this.tabControl.ResumeLayout(false);
            this.tabPagePrep.ResumeLayout(false);
            this.tabPagePrep.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tabPageApply.ResumeLayout(false);
            this.tabPageApply.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
