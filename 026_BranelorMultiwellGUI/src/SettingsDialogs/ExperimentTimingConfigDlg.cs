/*
 * Shows a dialog that edits copies of the experiment and digital-in settings and writes them into
 * the caller's objects only on OK. Two child views share the internal experiment copy: a common
 * timing view and a scheduler. ShowScheduler swaps between them and resizes the form. The
 * constructor copies the settings before creating the children, because both are bound to
 * settingsInternal. OK reads the scheduler back when it is active, copies both internal objects
 * into the external ones in place and raises EvtSettingModified; Cancel closes without copying.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.GUI.Properties;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class ExperimentTimingConfigDlg : Form
    {
        private ExperimentSettings settingsInternal;  // internal settings used in dialog
        private ExperimentSettings settingsExternal;  // settings externally used, to be replaced on OK, remains untouched on Cancel

        private DigitalInSettings digitalInSettingsInternal; // copy of digitalIn external settings
        private DigitalInSettings digitalInSettingsExternal; // externally used copy

        private readonly bool isReplayMode;

        /// <summary>
        /// Both child views live in Controls at the same time, and ShowScheduler keeps exactly one
        /// of them visible.
        /// </summary>
        private SchedulerSettingsDlg schedulerSettings;
        private CommonTimingSettingsDlg commonSettings;
        /// <summary>
        /// This stays false until ApplyExperimentDefinition runs, so the first scheduler view opens
        /// at the wider 1200-pixel width.
        /// </summary>
        private bool hideWarmupColumns;

        public event EventHandler<EventArgs> EvtSettingModified;
        public ExperimentTimingConfigDlg(ExperimentSettings experimentSettings, DigitalInSettings digitalInSettings,
                                            bool automaticHeadstageBoot, bool isReplayMode, bool showMultiplexPipet, bool isDigitalOutEnabled)
        {
            StartPosition = FormStartPosition.Manual;
            // With a Manual start position, the form opens at the mouse pointer in screen
            // coordinates.
            Location = MousePosition;
            InitializeComponent();

            // settings
            settingsExternal = experimentSettings;
            digitalInSettingsExternal = digitalInSettings;
            this.isReplayMode = isReplayMode;

            // copies for internal use
            settingsInternal = new ExperimentSettings();
            // Copy fills a fresh object, so edits in the child views leave the caller's settings
            // alone until OK.
            settingsInternal.Copy(settingsExternal);          
            digitalInSettingsInternal = new DigitalInSettings();
            digitalInSettingsInternal.Copy(digitalInSettingsExternal);

            // scheduler
            schedulerSettings = new SchedulerSettingsDlg(showMultiplexPipet);
            schedulerSettings.Visible = false;
            schedulerSettings.Dock = DockStyle.Fill;
            // The scheduler and the common view below both receive the same settingsInternal
            // instance.
            schedulerSettings.Initialize(settingsInternal, automaticHeadstageBoot);
            Controls.Add(schedulerSettings);

            // common
            commonSettings = new CommonTimingSettingsDlg(settingsInternal, digitalInSettingsInternal, isReplayMode, showMultiplexPipet, isDigitalOutEnabled);
            commonSettings.Visible = true;
            commonSettings.Dock = DockStyle.Fill;
            commonSettings.EvtTestPhaseTimerChanged += OnTestPhaseTimerChanged;
            
            Controls.Add(commonSettings);          

            // The enabled field is initialised to true, so this enables the controls and applies
            // the DigitalIn rule to the scheduler toggle.
            EnableControls(enabled);
            // The scheduler opens first only when the settings do not use common phase timing.
            ShowScheduler(!experimentSettings.HasCommonPhaseTiming);
        }

        private void OnTestPhaseTimerChanged(object sender, bool isTestPhaseTimerDigitalIn)
        {
            // A DigitalIn test phase timer locks the scheduler toggle; EnableControlsInternal
            // applies the same rule.
            buttonToggleScheduler.Enabled = !isTestPhaseTimerDigitalIn;
        }

        public void ApplyExperimentDefinition(ExperimentDefinitionSettings settings, bool automaticHeadstageBoot)
        {
            if (InvokeRequired)
            {
                // Calls from other threads are posted to the UI thread and return at once, so the
                // changes take effect later.
                BeginInvoke(new DelegateApplyExperimentDefinition(ApplyExperimentDefinition),
                            settings, automaticHeadstageBoot);
                return;
            }

            hideWarmupColumns = !automaticHeadstageBoot;

            commonSettings.ApplyExperimentDefinition(settings, automaticHeadstageBoot);
            
            // SimpleRecording experiments always use common timing, so the scheduler and its toggle are
            // hidden.
            if (settings.Experiment == ExperimentDefinitionSettings.enExperiment.SimpleRecording)
            {
                settingsInternal.HasCommonPhaseTiming = true;
                ShowScheduler(false);
                buttonToggleScheduler.Visible = false; 
                // The height is set after ShowScheduler, which raises it to at least 400, so that
                // 360 holds.
                Height = 360;
            }
            else if (settings.DosingProtocol == ExperimentDefinitionSettings.enDosingProtocol.None)
                Height = 600;
        }

        private delegate void DelegateApplyExperimentDefinition(ExperimentDefinitionSettings settings,
                                                                bool automaticHeadstageBoot);

        private void ShowScheduler(bool visible)
        {
            commonSettings.Visible = !visible;
            schedulerSettings.Visible = visible;
            buttonToggleScheduler.Image = visible ? Resources.Multiwell_reset : Resources.Multiwell_table_schedule;
            toolTip.SetToolTip(buttonToggleScheduler, visible ? "Disable Scheduler and revert to global timing definition" : "Enable Scheduler and configure individual timing");
            // The scheduler needs 1200 pixels with warm-up columns and 1020 without them; the
            // common view uses 300.
            Width = visible ? (hideWarmupColumns ? 1020 : 1200) : 300;
            Height = Math.Max(Height, 400);
            if (visible)
            {
                schedulerSettings.BringToFront();
                FormBorderStyle = FormBorderStyle.Sizable;
            }
            else
            {
                FormBorderStyle = FormBorderStyle.FixedSingle;
            }
        }


        #region Enabling controls

        private bool enabled = true;

        public void EnableControls(bool enable)
        {
            enabled = enable;
            if (enabled)
                EnableControlsInternal();
            else
                DisableControlsInternal();
        }

        private void DisableControlsInternal()
        {
            // In replay mode, OK stays clickable while everything else is locked.
            buttonOK.Enabled = isReplayMode;
            buttonToggleScheduler.Enabled = false;

            schedulerSettings.EnableControls(false);
            commonSettings.EnableControls(false);
        }

        private void EnableControlsInternal()
        {
            buttonOK.Enabled = true;
            buttonToggleScheduler.Enabled = settingsInternal.CommonPhaseTiming.TestPhaseTimer !=
                                            ExperimentSettings.enPhaseTimer.DigitalIn;
            schedulerSettings.EnableControls(true);
            commonSettings.EnableControls(true);
        }

        #endregion Enabling controls

        #region Button handlers

        private void OnButtonOkClick(object sender, EventArgs e)
        {
            // The scheduler's values are read into settingsInternal only when it is the active
            // view.
            if(!settingsInternal.HasCommonPhaseTiming)
                schedulerSettings.ReadOut();

            // store internal settings to external
            settingsExternal.Copy(settingsInternal);
            digitalInSettingsExternal.Copy(digitalInSettingsInternal);

            // DialogResult is set before the event fires and before Close.
            DialogResult = DialogResult.OK;

            // signal the form that contains it, that the settings were changed
            EvtSettingModified?.Invoke(this, new EventArgs());
            Close();
        }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            // go back to original settings 
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void OnButtonToggleSchedulerClick(object sender, EventArgs e)
        {
            // The flag is flipped first, the common test phase timer is then passed to the
            // scheduler, and the view is swapped based on the scheduler's current visibility.
            settingsInternal.HasCommonPhaseTiming = !settingsInternal.HasCommonPhaseTiming;
            schedulerSettings.UpdateCommonPhaseTimerInSettingsEdit(settingsInternal.CommonPhaseTiming.TestPhaseTimer);
            ShowScheduler(!schedulerSettings.Visible);
        }

        #endregion Button handlers

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                // The null checks on the child views cover disposal before the constructor
                // finished creating them.
                commonSettings?.Dispose();
                schedulerSettings?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExperimentTimingConfigDlg));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonToggleScheduler = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(88, 3);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(93, 38);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.OnButtonOkClick);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(187, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(93, 38);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.OnButtonCancelClick);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonToggleScheduler);
            this.panel1.Controls.Add(this.buttonCancel);
            this.panel1.Controls.Add(this.buttonOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 615);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(283, 46);
            this.panel1.TabIndex = 33;
            // 
            // buttonToggleScheduler
            // 
            this.buttonToggleScheduler.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_reset;
            this.buttonToggleScheduler.Location = new System.Drawing.Point(22, 3);
            this.buttonToggleScheduler.Name = "buttonToggleScheduler";
            this.buttonToggleScheduler.Size = new System.Drawing.Size(38, 38);
            this.buttonToggleScheduler.TabIndex = 3;
            this.toolTip.SetToolTip(this.buttonToggleScheduler, "Enable Scheduler");
            this.buttonToggleScheduler.UseVisualStyleBackColor = true;
            this.buttonToggleScheduler.Click += new System.EventHandler(this.OnButtonToggleSchedulerClick);
            // 
            // ExperimentTimingConfigDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(283, 661);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExperimentTimingConfigDlg";
            this.Text = "Experimental Flow";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Button buttonToggleScheduler;
    }
}
