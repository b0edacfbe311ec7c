namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class ExperimentSettingsTimingDlg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExperimentSettingsTimingDlg));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.comboBoxTestPhaseDurationUnit = new System.Windows.Forms.ComboBox();
            this.comboBoxWashInDurationUnit = new System.Windows.Forms.ComboBox();
            this.labelTestPhaseDuration = new System.Windows.Forms.Label();
            this.labelTestTimer = new System.Windows.Forms.Label();
            this.numericUpDownTestPhaseDuration = new System.Windows.Forms.NumericUpDown();
            this.comboBoxTestPhaseTimer = new System.Windows.Forms.ComboBox();
            this.labelWashInDuration = new System.Windows.Forms.Label();
            this.labelWashInTimer = new System.Windows.Forms.Label();
            this.numericUpDownWashInDuration = new System.Windows.Forms.NumericUpDown();
            this.comboBoxWashInTimer = new System.Windows.Forms.ComboBox();
            this.checkBoxWashIn = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBoxWashIn = new System.Windows.Forms.GroupBox();
            this.groupBoxRecordingPhase = new System.Windows.Forms.GroupBox();
            this.groupBoxAnalysisPhase = new System.Windows.Forms.GroupBox();
            this.checkBoxUseAnalysisPhase = new System.Windows.Forms.CheckBox();
            this.nudAnalysisPhaseStart = new System.Windows.Forms.NumericUpDown();
            this.labelAnalysisPhaseStart = new System.Windows.Forms.Label();
            this.comboBoxAnalysisPhaseStartUnit = new System.Windows.Forms.ComboBox();
            this.nudAnalysisPhaseDuration = new System.Windows.Forms.NumericUpDown();
            this.labelAnalysisPhaseDuration = new System.Windows.Forms.Label();
            this.comboBoxAnalysisPhaseDurationUnit = new System.Windows.Forms.ComboBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.comboBoxPipetPhase = new System.Windows.Forms.ComboBox();
            this.groupBoxPipetPhase = new System.Windows.Forms.GroupBox();
            this.labelPipetPhase = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTestPhaseDuration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWashInDuration)).BeginInit();
            this.panel1.SuspendLayout();
            this.groupBoxWashIn.SuspendLayout();
            this.groupBoxRecordingPhase.SuspendLayout();
            this.groupBoxAnalysisPhase.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnalysisPhaseStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnalysisPhaseDuration)).BeginInit();
            this.groupBoxPipetPhase.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(51, 3);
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
            this.buttonCancel.Location = new System.Drawing.Point(150, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(93, 38);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.OnButtonCancelClick);
            // 
            // comboBoxTestPhaseDurationUnit
            // 
            this.comboBoxTestPhaseDurationUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTestPhaseDurationUnit.FormattingEnabled = true;
            this.comboBoxTestPhaseDurationUnit.Location = new System.Drawing.Point(214, 50);
            this.comboBoxTestPhaseDurationUnit.Name = "comboBoxTestPhaseDurationUnit";
            this.comboBoxTestPhaseDurationUnit.Size = new System.Drawing.Size(39, 21);
            this.comboBoxTestPhaseDurationUnit.TabIndex = 5;
            this.toolTip.SetToolTip(this.comboBoxTestPhaseDurationUnit, "Specify the duration of each recording phase");
            this.comboBoxTestPhaseDurationUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxTestPhaseDurationUnitSelectedIndexChanged);
            // 
            // comboBoxWashInDurationUnit
            // 
            this.comboBoxWashInDurationUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxWashInDurationUnit.FormattingEnabled = true;
            this.comboBoxWashInDurationUnit.Location = new System.Drawing.Point(214, 77);
            this.comboBoxWashInDurationUnit.Name = "comboBoxWashInDurationUnit";
            this.comboBoxWashInDurationUnit.Size = new System.Drawing.Size(39, 21);
            this.comboBoxWashInDurationUnit.TabIndex = 14;
            this.toolTip.SetToolTip(this.comboBoxWashInDurationUnit, "Specify the duration of each wash-in phase");
            this.comboBoxWashInDurationUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxWashInDurationUnitSelectedIndexChanged);
            // 
            // labelTestPhaseDuration
            // 
            this.labelTestPhaseDuration.AutoSize = true;
            this.labelTestPhaseDuration.Location = new System.Drawing.Point(18, 53);
            this.labelTestPhaseDuration.Name = "labelTestPhaseDuration";
            this.labelTestPhaseDuration.Size = new System.Drawing.Size(132, 13);
            this.labelTestPhaseDuration.TabIndex = 27;
            this.labelTestPhaseDuration.Text = "Recording Phase Duration";
            this.toolTip.SetToolTip(this.labelTestPhaseDuration, "Specify the duration of each recording phase");
            // 
            // labelTestTimer
            // 
            this.labelTestTimer.AutoSize = true;
            this.labelTestTimer.Location = new System.Drawing.Point(18, 27);
            this.labelTestTimer.Name = "labelTestTimer";
            this.labelTestTimer.Size = new System.Drawing.Size(123, 13);
            this.labelTestTimer.TabIndex = 26;
            this.labelTestTimer.Text = "Recording Phase Timing";
            this.toolTip.SetToolTip(this.labelTestTimer, "Timer: Duration of the test phase is controlled by a timer to get equal durations for all doses.\r\nManual: Each test phase has to be stopped manually by clicking the test phase icon.");
            // 
            // numericUpDownTestPhaseDuration
            // 
            this.numericUpDownTestPhaseDuration.Location = new System.Drawing.Point(157, 51);
            this.numericUpDownTestPhaseDuration.Name = "numericUpDownTestPhaseDuration";
            this.numericUpDownTestPhaseDuration.Size = new System.Drawing.Size(50, 20);
            this.numericUpDownTestPhaseDuration.TabIndex = 4;
            this.toolTip.SetToolTip(this.numericUpDownTestPhaseDuration, "Specify the duration of each recording phase");
            this.numericUpDownTestPhaseDuration.ValueChanged += new System.EventHandler(this.OnNumericUpDownTestPhaseDurationValueChanged);
            // 
            // comboBoxTestPhaseTimer
            // 
            this.comboBoxTestPhaseTimer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTestPhaseTimer.FormattingEnabled = true;
            this.comboBoxTestPhaseTimer.Location = new System.Drawing.Point(157, 24);
            this.comboBoxTestPhaseTimer.Name = "comboBoxTestPhaseTimer";
            this.comboBoxTestPhaseTimer.Size = new System.Drawing.Size(96, 21);
            this.comboBoxTestPhaseTimer.TabIndex = 3;
            this.toolTip.SetToolTip(this.comboBoxTestPhaseTimer, "Timer: Duration of the test phase is controlled by a timer to get equal durations for all doses.\r\nManual: Each test phase has to be stopped manually by clicking the test phase icon.\r\n");
            this.comboBoxTestPhaseTimer.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxTestPhaseTimerSelectedIndexChanged);
            // 
            // labelWashInDuration
            // 
            this.labelWashInDuration.AutoSize = true;
            this.labelWashInDuration.Location = new System.Drawing.Point(18, 79);
            this.labelWashInDuration.Name = "labelWashInDuration";
            this.labelWashInDuration.Size = new System.Drawing.Size(90, 13);
            this.labelWashInDuration.TabIndex = 23;
            this.labelWashInDuration.Text = "Wash-In Duration";
            this.toolTip.SetToolTip(this.labelWashInDuration, "Specify the duration of each wash-in phase\r\n");
            // 
            // labelWashInTimer
            // 
            this.labelWashInTimer.AutoSize = true;
            this.labelWashInTimer.Location = new System.Drawing.Point(18, 53);
            this.labelWashInTimer.Name = "labelWashInTimer";
            this.labelWashInTimer.Size = new System.Drawing.Size(81, 13);
            this.labelWashInTimer.TabIndex = 22;
            this.labelWashInTimer.Text = "Wash-In Timing";
            this.toolTip.SetToolTip(this.labelWashInTimer, "Timer: Duration of the wash-in phase is controlled by a timer to get equal durations for all doses.\r\nManual: Each wash-inphase has to be stopped manually by clicking the wash-in phase icon.");
            // 
            // numericUpDownWashInDuration
            // 
            this.numericUpDownWashInDuration.Location = new System.Drawing.Point(157, 77);
            this.numericUpDownWashInDuration.Name = "numericUpDownWashInDuration";
            this.numericUpDownWashInDuration.Size = new System.Drawing.Size(50, 20);
            this.numericUpDownWashInDuration.TabIndex = 13;
            this.toolTip.SetToolTip(this.numericUpDownWashInDuration, "Specify the duration of each wash-in phase");
            this.numericUpDownWashInDuration.ValueChanged += new System.EventHandler(this.OnNumericUpDownWashInDurationValueChanged);
            // 
            // comboBoxWashInTimer
            // 
            this.comboBoxWashInTimer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxWashInTimer.FormattingEnabled = true;
            this.comboBoxWashInTimer.Location = new System.Drawing.Point(157, 50);
            this.comboBoxWashInTimer.Name = "comboBoxWashInTimer";
            this.comboBoxWashInTimer.Size = new System.Drawing.Size(96, 21);
            this.comboBoxWashInTimer.TabIndex = 12;
            this.toolTip.SetToolTip(this.comboBoxWashInTimer, "Timer: Duration of the wash-in phase is controlled by a timer to get equal durations for all doses.\r\nManual: Each wash-in phase has to be stopped manually by clicking the wash-in phase icon.\r\n");
            this.comboBoxWashInTimer.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxWashInTimerSelectedIndexChanged);
            // 
            // checkBoxWashIn
            // 
            this.checkBoxWashIn.AutoSize = true;
            this.checkBoxWashIn.Location = new System.Drawing.Point(21, 27);
            this.checkBoxWashIn.Name = "checkBoxWashIn";
            this.checkBoxWashIn.Size = new System.Drawing.Size(121, 17);
            this.checkBoxWashIn.TabIndex = 11;
            this.checkBoxWashIn.Text = "Use Wash-In Phase";
            this.toolTip.SetToolTip(this.checkBoxWashIn, "If checked, a wash-in phase is added between the pipet phase and the recording phase.\r\nNo recording or data analysis occurs in this phase.");
            this.checkBoxWashIn.UseVisualStyleBackColor = true;
            this.checkBoxWashIn.CheckedChanged += new System.EventHandler(this.OnCheckBoxWashInCheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonCancel);
            this.panel1.Controls.Add(this.buttonOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 379);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(283, 44);
            this.panel1.TabIndex = 33;
            // 
            // groupBoxWashIn
            // 
            this.groupBoxWashIn.Controls.Add(this.checkBoxWashIn);
            this.groupBoxWashIn.Controls.Add(this.comboBoxWashInTimer);
            this.groupBoxWashIn.Controls.Add(this.numericUpDownWashInDuration);
            this.groupBoxWashIn.Controls.Add(this.labelWashInTimer);
            this.groupBoxWashIn.Controls.Add(this.comboBoxWashInDurationUnit);
            this.groupBoxWashIn.Controls.Add(this.labelWashInDuration);
            this.groupBoxWashIn.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxWashIn.Location = new System.Drawing.Point(0, 208);
            this.groupBoxWashIn.Name = "groupBoxWashIn";
            this.groupBoxWashIn.Size = new System.Drawing.Size(283, 110);
            this.groupBoxWashIn.TabIndex = 35;
            this.groupBoxWashIn.TabStop = false;
            this.groupBoxWashIn.Text = "Wash-In Phase";
            // 
            // groupBoxRecordingPhase
            // 
            this.groupBoxRecordingPhase.Controls.Add(this.groupBoxAnalysisPhase);
            this.groupBoxRecordingPhase.Controls.Add(this.labelTestTimer);
            this.groupBoxRecordingPhase.Controls.Add(this.comboBoxTestPhaseTimer);
            this.groupBoxRecordingPhase.Controls.Add(this.numericUpDownTestPhaseDuration);
            this.groupBoxRecordingPhase.Controls.Add(this.labelTestPhaseDuration);
            this.groupBoxRecordingPhase.Controls.Add(this.comboBoxTestPhaseDurationUnit);
            this.groupBoxRecordingPhase.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxRecordingPhase.Location = new System.Drawing.Point(0, 0);
            this.groupBoxRecordingPhase.Name = "groupBoxRecordingPhase";
            this.groupBoxRecordingPhase.Size = new System.Drawing.Size(283, 208);
            this.groupBoxRecordingPhase.TabIndex = 36;
            this.groupBoxRecordingPhase.TabStop = false;
            this.groupBoxRecordingPhase.Text = "Recording Phase";
            // 
            // groupBoxAnalysisPhase
            // 
            this.groupBoxAnalysisPhase.Controls.Add(this.checkBoxUseAnalysisPhase);
            this.groupBoxAnalysisPhase.Controls.Add(this.nudAnalysisPhaseStart);
            this.groupBoxAnalysisPhase.Controls.Add(this.labelAnalysisPhaseStart);
            this.groupBoxAnalysisPhase.Controls.Add(this.comboBoxAnalysisPhaseStartUnit);
            this.groupBoxAnalysisPhase.Controls.Add(this.nudAnalysisPhaseDuration);
            this.groupBoxAnalysisPhase.Controls.Add(this.labelAnalysisPhaseDuration);
            this.groupBoxAnalysisPhase.Controls.Add(this.comboBoxAnalysisPhaseDurationUnit);
            this.groupBoxAnalysisPhase.Location = new System.Drawing.Point(12, 92);
            this.groupBoxAnalysisPhase.Name = "groupBoxAnalysisPhase";
            this.groupBoxAnalysisPhase.Size = new System.Drawing.Size(251, 110);
            this.groupBoxAnalysisPhase.TabIndex = 30;
            this.groupBoxAnalysisPhase.TabStop = false;
            this.groupBoxAnalysisPhase.Text = "Analysis Phase";
            // 
            // checkBoxUseAnalysisPhase
            // 
            this.checkBoxUseAnalysisPhase.AutoSize = true;
            this.checkBoxUseAnalysisPhase.Location = new System.Drawing.Point(10, 23);
            this.checkBoxUseAnalysisPhase.Name = "checkBoxUseAnalysisPhase";
            this.checkBoxUseAnalysisPhase.Size = new System.Drawing.Size(186, 17);
            this.checkBoxUseAnalysisPhase.TabIndex = 6;
            this.checkBoxUseAnalysisPhase.Text = "Restrict Analysis to Time Segment";
            this.toolTip.SetToolTip(this.checkBoxUseAnalysisPhase, "If unchecked, the whole recording phase will be analyzed.\r\nOtherwise, specify start and duration of the time segment within\r\nthe recording phase where the analysis should run.");
            this.checkBoxUseAnalysisPhase.UseVisualStyleBackColor = true;
            this.checkBoxUseAnalysisPhase.CheckedChanged += new System.EventHandler(this.OnCheckBoxAnalyzeFullRecordingPhaseCheckedChanged);
            // 
            // nudAnalysisPhaseStart
            // 
            this.nudAnalysisPhaseStart.Location = new System.Drawing.Point(145, 46);
            this.nudAnalysisPhaseStart.Name = "nudAnalysisPhaseStart";
            this.nudAnalysisPhaseStart.Size = new System.Drawing.Size(50, 20);
            this.nudAnalysisPhaseStart.TabIndex = 7;
            this.toolTip.SetToolTip(this.nudAnalysisPhaseStart, "Specify the start of the analysis phase relative to the start of the recording phase");
            this.nudAnalysisPhaseStart.ValueChanged += new System.EventHandler(this.OnNudAnalysisPhaseStartValueChanged);
            // 
            // labelAnalysisPhaseStart
            // 
            this.labelAnalysisPhaseStart.AutoSize = true;
            this.labelAnalysisPhaseStart.Location = new System.Drawing.Point(7, 49);
            this.labelAnalysisPhaseStart.Name = "labelAnalysisPhaseStart";
            this.labelAnalysisPhaseStart.Size = new System.Drawing.Size(103, 13);
            this.labelAnalysisPhaseStart.TabIndex = 34;
            this.labelAnalysisPhaseStart.Text = "Analysis Phase Start";
            this.toolTip.SetToolTip(this.labelAnalysisPhaseStart, "Specify the start of the analysis phase relative to the start of the recording phase");
            // 
            // comboBoxAnalysisPhaseStartUnit
            // 
            this.comboBoxAnalysisPhaseStartUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAnalysisPhaseStartUnit.FormattingEnabled = true;
            this.comboBoxAnalysisPhaseStartUnit.Location = new System.Drawing.Point(202, 46);
            this.comboBoxAnalysisPhaseStartUnit.Name = "comboBoxAnalysisPhaseStartUnit";
            this.comboBoxAnalysisPhaseStartUnit.Size = new System.Drawing.Size(39, 21);
            this.comboBoxAnalysisPhaseStartUnit.TabIndex = 8;
            this.toolTip.SetToolTip(this.comboBoxAnalysisPhaseStartUnit, "Specify the start of the analysis phase relative to the start of the recording phase");
            this.comboBoxAnalysisPhaseStartUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxAnalysisPhaseStartUnitSelectedIndexChanged);
            // 
            // nudAnalysisPhaseDuration
            // 
            this.nudAnalysisPhaseDuration.Location = new System.Drawing.Point(145, 75);
            this.nudAnalysisPhaseDuration.Name = "nudAnalysisPhaseDuration";
            this.nudAnalysisPhaseDuration.Size = new System.Drawing.Size(50, 20);
            this.nudAnalysisPhaseDuration.TabIndex = 9;
            this.toolTip.SetToolTip(this.nudAnalysisPhaseDuration, "Specify the duration of the analysis phase within the recording phase");
            this.nudAnalysisPhaseDuration.ValueChanged += new System.EventHandler(this.OnNudAnalysisPhaseDurationValueChanged);
            // 
            // labelAnalysisPhaseDuration
            // 
            this.labelAnalysisPhaseDuration.AutoSize = true;
            this.labelAnalysisPhaseDuration.Location = new System.Drawing.Point(7, 78);
            this.labelAnalysisPhaseDuration.Name = "labelAnalysisPhaseDuration";
            this.labelAnalysisPhaseDuration.Size = new System.Drawing.Size(121, 13);
            this.labelAnalysisPhaseDuration.TabIndex = 31;
            this.labelAnalysisPhaseDuration.Text = "Analysis Phase Duration";
            this.toolTip.SetToolTip(this.labelAnalysisPhaseDuration, "Specify the duration of the analysis phase within the recording phase");
            // 
            // comboBoxAnalysisPhaseDurationUnit
            // 
            this.comboBoxAnalysisPhaseDurationUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAnalysisPhaseDurationUnit.FormattingEnabled = true;
            this.comboBoxAnalysisPhaseDurationUnit.Location = new System.Drawing.Point(202, 75);
            this.comboBoxAnalysisPhaseDurationUnit.Name = "comboBoxAnalysisPhaseDurationUnit";
            this.comboBoxAnalysisPhaseDurationUnit.Size = new System.Drawing.Size(39, 21);
            this.comboBoxAnalysisPhaseDurationUnit.TabIndex = 10;
            this.toolTip.SetToolTip(this.comboBoxAnalysisPhaseDurationUnit, "Specify the duration of the analysis phase within the recording phase");
            this.comboBoxAnalysisPhaseDurationUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxAnalysisPhaseDurationUnitSelectedIndexChanged);
            // 
            // comboBoxPipetPhase
            // 
            this.comboBoxPipetPhase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPipetPhase.FormattingEnabled = true;
            this.comboBoxPipetPhase.Location = new System.Drawing.Point(157, 24);
            this.comboBoxPipetPhase.Name = "comboBoxPipetPhase";
            this.comboBoxPipetPhase.Size = new System.Drawing.Size(96, 21);
            this.comboBoxPipetPhase.TabIndex = 24;
            this.toolTip.SetToolTip(this.comboBoxPipetPhase, resources.GetString("comboBoxPipetPhase.ToolTip"));
            this.comboBoxPipetPhase.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxPipetPhaseSelectedIndexChanged);
            // 
            // groupBoxPipetPhase
            // 
            this.groupBoxPipetPhase.Controls.Add(this.comboBoxPipetPhase);
            this.groupBoxPipetPhase.Controls.Add(this.labelPipetPhase);
            this.groupBoxPipetPhase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxPipetPhase.Location = new System.Drawing.Point(0, 318);
            this.groupBoxPipetPhase.Name = "groupBoxPipetPhase";
            this.groupBoxPipetPhase.Size = new System.Drawing.Size(283, 61);
            this.groupBoxPipetPhase.TabIndex = 37;
            this.groupBoxPipetPhase.TabStop = false;
            this.groupBoxPipetPhase.Text = "Pipet Phase";
            // 
            // labelPipetPhase
            // 
            this.labelPipetPhase.AutoSize = true;
            this.labelPipetPhase.Location = new System.Drawing.Point(19, 27);
            this.labelPipetPhase.Name = "labelPipetPhase";
            this.labelPipetPhase.Size = new System.Drawing.Size(64, 13);
            this.labelPipetPhase.TabIndex = 0;
            this.labelPipetPhase.Text = "Pipet Phase";
            // 
            // ExperimentSettingsTimingDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(283, 423);
            this.Controls.Add(this.groupBoxPipetPhase);
            this.Controls.Add(this.groupBoxWashIn);
            this.Controls.Add(this.groupBoxRecordingPhase);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExperimentSettingsTimingDlg";
            this.Text = "Experimental Flow";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTestPhaseDuration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWashInDuration)).EndInit();
            this.panel1.ResumeLayout(false);
            this.groupBoxWashIn.ResumeLayout(false);
            this.groupBoxWashIn.PerformLayout();
            this.groupBoxRecordingPhase.ResumeLayout(false);
            this.groupBoxRecordingPhase.PerformLayout();
            this.groupBoxAnalysisPhase.ResumeLayout(false);
            this.groupBoxAnalysisPhase.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnalysisPhaseStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnalysisPhaseDuration)).EndInit();
            this.groupBoxPipetPhase.ResumeLayout(false);
            this.groupBoxPipetPhase.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ComboBox comboBoxTestPhaseDurationUnit;
        private System.Windows.Forms.ComboBox comboBoxWashInDurationUnit;
        private System.Windows.Forms.Label labelTestPhaseDuration;
        private System.Windows.Forms.Label labelTestTimer;
        private System.Windows.Forms.NumericUpDown numericUpDownTestPhaseDuration;
        private System.Windows.Forms.ComboBox comboBoxTestPhaseTimer;
        private System.Windows.Forms.Label labelWashInDuration;
        private System.Windows.Forms.Label labelWashInTimer;
        private System.Windows.Forms.NumericUpDown numericUpDownWashInDuration;
        private System.Windows.Forms.ComboBox comboBoxWashInTimer;
        private System.Windows.Forms.CheckBox checkBoxWashIn;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox groupBoxWashIn;
        private System.Windows.Forms.GroupBox groupBoxRecordingPhase;
        private System.Windows.Forms.GroupBox groupBoxAnalysisPhase;
        private System.Windows.Forms.CheckBox checkBoxUseAnalysisPhase;
        private System.Windows.Forms.NumericUpDown nudAnalysisPhaseStart;
        private System.Windows.Forms.Label labelAnalysisPhaseStart;
        private System.Windows.Forms.ComboBox comboBoxAnalysisPhaseStartUnit;
        private System.Windows.Forms.NumericUpDown nudAnalysisPhaseDuration;
        private System.Windows.Forms.Label labelAnalysisPhaseDuration;
        private System.Windows.Forms.ComboBox comboBoxAnalysisPhaseDurationUnit;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.GroupBox groupBoxPipetPhase;
        private System.Windows.Forms.ComboBox comboBoxPipetPhase;
        private System.Windows.Forms.Label labelPipetPhase;
    }
}
