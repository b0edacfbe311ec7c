namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class CommonTimingSettingsDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxPipetPhase = new System.Windows.Forms.GroupBox();
            this.comboBoxPipetPhase = new System.Windows.Forms.ComboBox();
            this.labelPipetPhase = new System.Windows.Forms.Label();
            this.groupBoxWashIn = new System.Windows.Forms.GroupBox();
            this.checkBoxWashIn = new System.Windows.Forms.CheckBox();
            this.comboBoxWashInTimer = new System.Windows.Forms.ComboBox();
            this.numericUpDownWashInDuration = new System.Windows.Forms.NumericUpDown();
            this.labelWashInTimer = new System.Windows.Forms.Label();
            this.comboBoxWashInDurationUnit = new System.Windows.Forms.ComboBox();
            this.labelWashInDuration = new System.Windows.Forms.Label();
            this.groupBoxRecordingPhase = new System.Windows.Forms.GroupBox();
            this.checkBoxDisableAnalysis = new System.Windows.Forms.CheckBox();
            this.numericUpDownRecordingStartStopBit = new System.Windows.Forms.NumericUpDown();
            this.labelRecordingStartBit = new System.Windows.Forms.Label();
            this.groupBoxAnalysisPhase = new System.Windows.Forms.GroupBox();
            this.checkBoxUseAnalysisPhase = new System.Windows.Forms.CheckBox();
            this.nudAnalysisPhaseStart = new System.Windows.Forms.NumericUpDown();
            this.labelAnalysisPhaseStart = new System.Windows.Forms.Label();
            this.comboBoxAnalysisPhaseStartUnit = new System.Windows.Forms.ComboBox();
            this.nudAnalysisPhaseDuration = new System.Windows.Forms.NumericUpDown();
            this.labelAnalysisPhaseDuration = new System.Windows.Forms.Label();
            this.comboBoxAnalysisPhaseDurationUnit = new System.Windows.Forms.ComboBox();
            this.labelTestTimer = new System.Windows.Forms.Label();
            this.comboBoxTestPhaseTimer = new System.Windows.Forms.ComboBox();
            this.numericUpDownTestPhaseDuration = new System.Windows.Forms.NumericUpDown();
            this.labelTestPhaseDuration = new System.Windows.Forms.Label();
            this.comboBoxTestPhaseDurationUnit = new System.Windows.Forms.ComboBox();
            this.groupBoxPause = new System.Windows.Forms.GroupBox();
            this.comboBoxPauseTimer = new System.Windows.Forms.ComboBox();
            this.numericUpDownPauseDuration = new System.Windows.Forms.NumericUpDown();
            this.labelPauseTimer = new System.Windows.Forms.Label();
            this.comboBoxPauseDurationUnit = new System.Windows.Forms.ComboBox();
            this.labelPauseDuration = new System.Windows.Forms.Label();
            this.groupBoxExperimentStartStop = new System.Windows.Forms.GroupBox();
            this.numericUpDownExperimentStartStopBit = new System.Windows.Forms.NumericUpDown();
            this.comboBoxExperimentStartStopMode = new System.Windows.Forms.ComboBox();
            this.labelExperimentStartBit = new System.Windows.Forms.Label();
            this.labelExperimentStartStopMode = new System.Windows.Forms.Label();
            this.groupBoxWarmupPhase = new System.Windows.Forms.GroupBox();
            this.numericUpDownWarmupPhaseDuration = new System.Windows.Forms.NumericUpDown();
            this.comboBoxWarmupPhaseDurationUnit = new System.Windows.Forms.ComboBox();
            this.labelWarmupDuration = new System.Windows.Forms.Label();
            this.groupBoxPipetPhase.SuspendLayout();
            this.groupBoxWashIn.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWashInDuration)).BeginInit();
            this.groupBoxRecordingPhase.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRecordingStartStopBit)).BeginInit();
            this.groupBoxAnalysisPhase.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnalysisPhaseStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnalysisPhaseDuration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTestPhaseDuration)).BeginInit();
            this.groupBoxPause.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPauseDuration)).BeginInit();
            this.groupBoxExperimentStartStop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExperimentStartStopBit)).BeginInit();
            this.groupBoxWarmupPhase.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWarmupPhaseDuration)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxPipetPhase
            // 
            this.groupBoxPipetPhase.Controls.Add(this.comboBoxPipetPhase);
            this.groupBoxPipetPhase.Controls.Add(this.labelPipetPhase);
            this.groupBoxPipetPhase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxPipetPhase.Location = new System.Drawing.Point(0, 596);
            this.groupBoxPipetPhase.Name = "groupBoxPipetPhase";
            this.groupBoxPipetPhase.Size = new System.Drawing.Size(361, 404);
            this.groupBoxPipetPhase.TabIndex = 40;
            this.groupBoxPipetPhase.TabStop = false;
            this.groupBoxPipetPhase.Text = "Pipet Phase";
            // 
            // comboBoxPipetPhase
            // 
            this.comboBoxPipetPhase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPipetPhase.FormattingEnabled = true;
            this.comboBoxPipetPhase.Location = new System.Drawing.Point(157, 24);
            this.comboBoxPipetPhase.Name = "comboBoxPipetPhase";
            this.comboBoxPipetPhase.Size = new System.Drawing.Size(96, 21);
            this.comboBoxPipetPhase.TabIndex = 24;
            this.comboBoxPipetPhase.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxPipetPhaseSelectedIndexChanged);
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
            // groupBoxWashIn
            // 
            this.groupBoxWashIn.Controls.Add(this.checkBoxWashIn);
            this.groupBoxWashIn.Controls.Add(this.comboBoxWashInTimer);
            this.groupBoxWashIn.Controls.Add(this.numericUpDownWashInDuration);
            this.groupBoxWashIn.Controls.Add(this.labelWashInTimer);
            this.groupBoxWashIn.Controls.Add(this.comboBoxWashInDurationUnit);
            this.groupBoxWashIn.Controls.Add(this.labelWashInDuration);
            this.groupBoxWashIn.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxWashIn.Location = new System.Drawing.Point(0, 490);
            this.groupBoxWashIn.Name = "groupBoxWashIn";
            this.groupBoxWashIn.Size = new System.Drawing.Size(361, 106);
            this.groupBoxWashIn.TabIndex = 38;
            this.groupBoxWashIn.TabStop = false;
            this.groupBoxWashIn.Text = "Wash-In Phase";
            // 
            // checkBoxWashIn
            // 
            this.checkBoxWashIn.AutoSize = true;
            this.checkBoxWashIn.Location = new System.Drawing.Point(21, 27);
            this.checkBoxWashIn.Name = "checkBoxWashIn";
            this.checkBoxWashIn.Size = new System.Drawing.Size(121, 17);
            this.checkBoxWashIn.TabIndex = 11;
            this.checkBoxWashIn.Text = "Use Wash-In Phase";
            this.checkBoxWashIn.UseVisualStyleBackColor = true;
            this.checkBoxWashIn.CheckedChanged += new System.EventHandler(this.OnCheckBoxWashInCheckedChanged);
            // 
            // comboBoxWashInTimer
            // 
            this.comboBoxWashInTimer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxWashInTimer.FormattingEnabled = true;
            this.comboBoxWashInTimer.Location = new System.Drawing.Point(157, 50);
            this.comboBoxWashInTimer.Name = "comboBoxWashInTimer";
            this.comboBoxWashInTimer.Size = new System.Drawing.Size(96, 21);
            this.comboBoxWashInTimer.TabIndex = 12;
            this.comboBoxWashInTimer.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxWashInTimerSelectedIndexChanged);
            // 
            // numericUpDownWashInDuration
            // 
            this.numericUpDownWashInDuration.Location = new System.Drawing.Point(157, 77);
            this.numericUpDownWashInDuration.Name = "numericUpDownWashInDuration";
            this.numericUpDownWashInDuration.Size = new System.Drawing.Size(50, 20);
            this.numericUpDownWashInDuration.TabIndex = 13;
            this.numericUpDownWashInDuration.ValueChanged += new System.EventHandler(this.OnNumericUpDownWashInDurationValueChanged);
            // 
            // labelWashInTimer
            // 
            this.labelWashInTimer.AutoSize = true;
            this.labelWashInTimer.Location = new System.Drawing.Point(18, 53);
            this.labelWashInTimer.Name = "labelWashInTimer";
            this.labelWashInTimer.Size = new System.Drawing.Size(81, 13);
            this.labelWashInTimer.TabIndex = 22;
            this.labelWashInTimer.Text = "Wash-In Timing";
            // 
            // comboBoxWashInDurationUnit
            // 
            this.comboBoxWashInDurationUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxWashInDurationUnit.FormattingEnabled = true;
            this.comboBoxWashInDurationUnit.Location = new System.Drawing.Point(214, 77);
            this.comboBoxWashInDurationUnit.Name = "comboBoxWashInDurationUnit";
            this.comboBoxWashInDurationUnit.Size = new System.Drawing.Size(39, 21);
            this.comboBoxWashInDurationUnit.TabIndex = 14;
            this.comboBoxWashInDurationUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxWashInDurationUnitSelectedIndexChanged);
            // 
            // labelWashInDuration
            // 
            this.labelWashInDuration.AutoSize = true;
            this.labelWashInDuration.Location = new System.Drawing.Point(18, 79);
            this.labelWashInDuration.Name = "labelWashInDuration";
            this.labelWashInDuration.Size = new System.Drawing.Size(90, 13);
            this.labelWashInDuration.TabIndex = 23;
            this.labelWashInDuration.Text = "Wash-In Duration";
            // 
            // groupBoxRecordingPhase
            // 
            this.groupBoxRecordingPhase.Controls.Add(this.checkBoxDisableAnalysis);
            this.groupBoxRecordingPhase.Controls.Add(this.numericUpDownRecordingStartStopBit);
            this.groupBoxRecordingPhase.Controls.Add(this.labelRecordingStartBit);
            this.groupBoxRecordingPhase.Controls.Add(this.groupBoxAnalysisPhase);
            this.groupBoxRecordingPhase.Controls.Add(this.labelTestTimer);
            this.groupBoxRecordingPhase.Controls.Add(this.comboBoxTestPhaseTimer);
            this.groupBoxRecordingPhase.Controls.Add(this.numericUpDownTestPhaseDuration);
            this.groupBoxRecordingPhase.Controls.Add(this.labelTestPhaseDuration);
            this.groupBoxRecordingPhase.Controls.Add(this.comboBoxTestPhaseDurationUnit);
            this.groupBoxRecordingPhase.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxRecordingPhase.Location = new System.Drawing.Point(0, 138);
            this.groupBoxRecordingPhase.Name = "groupBoxRecordingPhase";
            this.groupBoxRecordingPhase.Size = new System.Drawing.Size(361, 268);
            this.groupBoxRecordingPhase.TabIndex = 39;
            this.groupBoxRecordingPhase.TabStop = false;
            this.groupBoxRecordingPhase.Text = "Recording Phase";
            // 
            // checkBoxDisableAnalysis
            // 
            this.checkBoxDisableAnalysis.AutoSize = true;
            this.checkBoxDisableAnalysis.Location = new System.Drawing.Point(21, 123);
            this.checkBoxDisableAnalysis.Name = "checkBoxDisableAnalysis";
            this.checkBoxDisableAnalysis.Size = new System.Drawing.Size(135, 17);
            this.checkBoxDisableAnalysis.TabIndex = 42;
            this.checkBoxDisableAnalysis.Text = "Disable Analysis Phase";
            this.checkBoxDisableAnalysis.UseVisualStyleBackColor = true;
            this.checkBoxDisableAnalysis.CheckedChanged += new System.EventHandler(this.OnCheckBoxDisableAnalysis_CheckedChanged);
            // 
            // numericUpDownRecordingStartStopBit
            // 
            this.numericUpDownRecordingStartStopBit.AutoSize = true;
            this.numericUpDownRecordingStartStopBit.Location = new System.Drawing.Point(157, 80);
            this.numericUpDownRecordingStartStopBit.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this.numericUpDownRecordingStartStopBit.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownRecordingStartStopBit.Name = "numericUpDownRecordingStartStopBit";
            this.numericUpDownRecordingStartStopBit.Size = new System.Drawing.Size(41, 20);
            this.numericUpDownRecordingStartStopBit.TabIndex = 33;
            this.numericUpDownRecordingStartStopBit.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownRecordingStartStopBit.ValueChanged += new System.EventHandler(this.numericUpDownRecordingStartStopBit_ValueChanged);
            this.numericUpDownRecordingStartStopBit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.numericUpDownRecordingStartBit_KeyPress);
            // 
            // labelRecordingStartBit
            // 
            this.labelRecordingStartBit.AutoSize = true;
            this.labelRecordingStartBit.Location = new System.Drawing.Point(18, 82);
            this.labelRecordingStartBit.Name = "labelRecordingStartBit";
            this.labelRecordingStartBit.Size = new System.Drawing.Size(19, 13);
            this.labelRecordingStartBit.TabIndex = 31;
            this.labelRecordingStartBit.Text = "Bit";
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
            this.groupBoxAnalysisPhase.Location = new System.Drawing.Point(12, 148);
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
            this.checkBoxUseAnalysisPhase.UseVisualStyleBackColor = true;
            this.checkBoxUseAnalysisPhase.CheckedChanged += new System.EventHandler(this.OnCheckBoxAnalyzeFullRecordingPhaseCheckedChanged);
            // 
            // nudAnalysisPhaseStart
            // 
            this.nudAnalysisPhaseStart.Location = new System.Drawing.Point(145, 46);
            this.nudAnalysisPhaseStart.Name = "nudAnalysisPhaseStart";
            this.nudAnalysisPhaseStart.Size = new System.Drawing.Size(50, 20);
            this.nudAnalysisPhaseStart.TabIndex = 7;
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
            // 
            // comboBoxAnalysisPhaseStartUnit
            // 
            this.comboBoxAnalysisPhaseStartUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAnalysisPhaseStartUnit.FormattingEnabled = true;
            this.comboBoxAnalysisPhaseStartUnit.Location = new System.Drawing.Point(202, 46);
            this.comboBoxAnalysisPhaseStartUnit.Name = "comboBoxAnalysisPhaseStartUnit";
            this.comboBoxAnalysisPhaseStartUnit.Size = new System.Drawing.Size(39, 21);
            this.comboBoxAnalysisPhaseStartUnit.TabIndex = 8;
            this.comboBoxAnalysisPhaseStartUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxAnalysisPhaseStartUnitSelectedIndexChanged);
            // 
            // nudAnalysisPhaseDuration
            // 
            this.nudAnalysisPhaseDuration.Location = new System.Drawing.Point(145, 75);
            this.nudAnalysisPhaseDuration.Name = "nudAnalysisPhaseDuration";
            this.nudAnalysisPhaseDuration.Size = new System.Drawing.Size(50, 20);
            this.nudAnalysisPhaseDuration.TabIndex = 9;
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
            // 
            // comboBoxAnalysisPhaseDurationUnit
            // 
            this.comboBoxAnalysisPhaseDurationUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAnalysisPhaseDurationUnit.FormattingEnabled = true;
            this.comboBoxAnalysisPhaseDurationUnit.Location = new System.Drawing.Point(202, 75);
            this.comboBoxAnalysisPhaseDurationUnit.Name = "comboBoxAnalysisPhaseDurationUnit";
            this.comboBoxAnalysisPhaseDurationUnit.Size = new System.Drawing.Size(39, 21);
            this.comboBoxAnalysisPhaseDurationUnit.TabIndex = 10;
            this.comboBoxAnalysisPhaseDurationUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxAnalysisPhaseDurationUnitSelectedIndexChanged);
            // 
            // labelTestTimer
            // 
            this.labelTestTimer.AutoSize = true;
            this.labelTestTimer.Location = new System.Drawing.Point(18, 27);
            this.labelTestTimer.Name = "labelTestTimer";
            this.labelTestTimer.Size = new System.Drawing.Size(123, 13);
            this.labelTestTimer.TabIndex = 26;
            this.labelTestTimer.Text = "Recording Phase Timing";
            // 
            // comboBoxTestPhaseTimer
            // 
            this.comboBoxTestPhaseTimer.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxTestPhaseTimer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTestPhaseTimer.FormattingEnabled = true;
            this.comboBoxTestPhaseTimer.Location = new System.Drawing.Point(157, 24);
            this.comboBoxTestPhaseTimer.Name = "comboBoxTestPhaseTimer";
            this.comboBoxTestPhaseTimer.Size = new System.Drawing.Size(96, 21);
            this.comboBoxTestPhaseTimer.TabIndex = 3;
            this.comboBoxTestPhaseTimer.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxTestPhaseTimer_DrawItem);
            this.comboBoxTestPhaseTimer.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxTestPhaseTimerSelectedIndexChanged);
            // 
            // numericUpDownTestPhaseDuration
            // 
            this.numericUpDownTestPhaseDuration.Location = new System.Drawing.Point(157, 51);
            this.numericUpDownTestPhaseDuration.Name = "numericUpDownTestPhaseDuration";
            this.numericUpDownTestPhaseDuration.Size = new System.Drawing.Size(50, 20);
            this.numericUpDownTestPhaseDuration.TabIndex = 4;
            this.numericUpDownTestPhaseDuration.ValueChanged += new System.EventHandler(this.OnNumericUpDownTestPhaseDurationValueChanged);
            // 
            // labelTestPhaseDuration
            // 
            this.labelTestPhaseDuration.AutoSize = true;
            this.labelTestPhaseDuration.Location = new System.Drawing.Point(18, 53);
            this.labelTestPhaseDuration.Name = "labelTestPhaseDuration";
            this.labelTestPhaseDuration.Size = new System.Drawing.Size(132, 13);
            this.labelTestPhaseDuration.TabIndex = 27;
            this.labelTestPhaseDuration.Text = "Recording Phase Duration";
            // 
            // comboBoxTestPhaseDurationUnit
            // 
            this.comboBoxTestPhaseDurationUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTestPhaseDurationUnit.FormattingEnabled = true;
            this.comboBoxTestPhaseDurationUnit.Location = new System.Drawing.Point(214, 50);
            this.comboBoxTestPhaseDurationUnit.Name = "comboBoxTestPhaseDurationUnit";
            this.comboBoxTestPhaseDurationUnit.Size = new System.Drawing.Size(39, 21);
            this.comboBoxTestPhaseDurationUnit.TabIndex = 5;
            this.comboBoxTestPhaseDurationUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxTestPhaseDurationUnitSelectedIndexChanged);
            // 
            // groupBoxPause
            // 
            this.groupBoxPause.Controls.Add(this.comboBoxPauseTimer);
            this.groupBoxPause.Controls.Add(this.numericUpDownPauseDuration);
            this.groupBoxPause.Controls.Add(this.labelPauseTimer);
            this.groupBoxPause.Controls.Add(this.comboBoxPauseDurationUnit);
            this.groupBoxPause.Controls.Add(this.labelPauseDuration);
            this.groupBoxPause.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxPause.Location = new System.Drawing.Point(0, 406);
            this.groupBoxPause.Name = "groupBoxPause";
            this.groupBoxPause.Size = new System.Drawing.Size(361, 84);
            this.groupBoxPause.TabIndex = 39;
            this.groupBoxPause.TabStop = false;
            this.groupBoxPause.Text = "Pause Phase";
            // 
            // comboBoxPauseTimer
            // 
            this.comboBoxPauseTimer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPauseTimer.FormattingEnabled = true;
            this.comboBoxPauseTimer.Location = new System.Drawing.Point(157, 24);
            this.comboBoxPauseTimer.Name = "comboBoxPauseTimer";
            this.comboBoxPauseTimer.Size = new System.Drawing.Size(96, 21);
            this.comboBoxPauseTimer.TabIndex = 12;
            this.comboBoxPauseTimer.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxPauseTimerSelectedIndexChanged);
            // 
            // numericUpDownPauseDuration
            // 
            this.numericUpDownPauseDuration.Location = new System.Drawing.Point(157, 51);
            this.numericUpDownPauseDuration.Name = "numericUpDownPauseDuration";
            this.numericUpDownPauseDuration.Size = new System.Drawing.Size(50, 20);
            this.numericUpDownPauseDuration.TabIndex = 13;
            this.numericUpDownPauseDuration.ValueChanged += new System.EventHandler(this.OnNumericUpDownPauseDurationValueChanged);
            // 
            // labelPauseTimer
            // 
            this.labelPauseTimer.AutoSize = true;
            this.labelPauseTimer.Location = new System.Drawing.Point(18, 27);
            this.labelPauseTimer.Name = "labelPauseTimer";
            this.labelPauseTimer.Size = new System.Drawing.Size(71, 13);
            this.labelPauseTimer.TabIndex = 22;
            this.labelPauseTimer.Text = "Pause Timing";
            // 
            // comboBoxPauseDurationUnit
            // 
            this.comboBoxPauseDurationUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPauseDurationUnit.FormattingEnabled = true;
            this.comboBoxPauseDurationUnit.Location = new System.Drawing.Point(214, 51);
            this.comboBoxPauseDurationUnit.Name = "comboBoxPauseDurationUnit";
            this.comboBoxPauseDurationUnit.Size = new System.Drawing.Size(39, 21);
            this.comboBoxPauseDurationUnit.TabIndex = 14;
            this.comboBoxPauseDurationUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxPauseDurationUnitSelectedIndexChanged);
            // 
            // labelPauseDuration
            // 
            this.labelPauseDuration.AutoSize = true;
            this.labelPauseDuration.Location = new System.Drawing.Point(18, 55);
            this.labelPauseDuration.Name = "labelPauseDuration";
            this.labelPauseDuration.Size = new System.Drawing.Size(80, 13);
            this.labelPauseDuration.TabIndex = 23;
            this.labelPauseDuration.Text = "Pause Duration";
            // 
            // groupBoxExperimentStartStop
            // 
            this.groupBoxExperimentStartStop.Controls.Add(this.numericUpDownExperimentStartStopBit);
            this.groupBoxExperimentStartStop.Controls.Add(this.comboBoxExperimentStartStopMode);
            this.groupBoxExperimentStartStop.Controls.Add(this.labelExperimentStartBit);
            this.groupBoxExperimentStartStop.Controls.Add(this.labelExperimentStartStopMode);
            this.groupBoxExperimentStartStop.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxExperimentStartStop.Location = new System.Drawing.Point(0, 0);
            this.groupBoxExperimentStartStop.Name = "groupBoxExperimentStartStop";
            this.groupBoxExperimentStartStop.Size = new System.Drawing.Size(361, 74);
            this.groupBoxExperimentStartStop.TabIndex = 41;
            this.groupBoxExperimentStartStop.TabStop = false;
            this.groupBoxExperimentStartStop.Text = "Experiment";
            // 
            // numericUpDownExperimentStartStopBit
            // 
            this.numericUpDownExperimentStartStopBit.AutoSize = true;
            this.numericUpDownExperimentStartStopBit.Location = new System.Drawing.Point(117, 45);
            this.numericUpDownExperimentStartStopBit.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this.numericUpDownExperimentStartStopBit.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownExperimentStartStopBit.Name = "numericUpDownExperimentStartStopBit";
            this.numericUpDownExperimentStartStopBit.Size = new System.Drawing.Size(41, 20);
            this.numericUpDownExperimentStartStopBit.TabIndex = 8;
            this.numericUpDownExperimentStartStopBit.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownExperimentStartStopBit.ValueChanged += new System.EventHandler(this.numericUpDownExperimentStartStopBit_ValueChanged);
            this.numericUpDownExperimentStartStopBit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.numericUpDownExperimentStartBit_KeyPress);
            // 
            // comboBoxExperimentStartStopMode
            // 
            this.comboBoxExperimentStartStopMode.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxExperimentStartStopMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxExperimentStartStopMode.Location = new System.Drawing.Point(117, 18);
            this.comboBoxExperimentStartStopMode.Name = "comboBoxExperimentStartStopMode";
            this.comboBoxExperimentStartStopMode.Size = new System.Drawing.Size(96, 21);
            this.comboBoxExperimentStartStopMode.TabIndex = 0;
            this.comboBoxExperimentStartStopMode.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxExperimentStartStopMode_DrawItem);
            this.comboBoxExperimentStartStopMode.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxExperimentStartStopModeSelectedIndexChanged);
            // 
            // labelExperimentStartBit
            // 
            this.labelExperimentStartBit.AutoSize = true;
            this.labelExperimentStartBit.Location = new System.Drawing.Point(18, 47);
            this.labelExperimentStartBit.Name = "labelExperimentStartBit";
            this.labelExperimentStartBit.Size = new System.Drawing.Size(19, 13);
            this.labelExperimentStartBit.TabIndex = 0;
            this.labelExperimentStartBit.Text = "Bit";
            // 
            // labelExperimentStartStopMode
            // 
            this.labelExperimentStartStopMode.AutoSize = true;
            this.labelExperimentStartStopMode.Location = new System.Drawing.Point(18, 21);
            this.labelExperimentStartStopMode.Name = "labelExperimentStartStopMode";
            this.labelExperimentStartStopMode.Size = new System.Drawing.Size(86, 13);
            this.labelExperimentStartStopMode.TabIndex = 0;
            this.labelExperimentStartStopMode.Text = "Start/Stop-Mode";
            // 
            // groupBoxWarmupPhase
            // 
            this.groupBoxWarmupPhase.Controls.Add(this.numericUpDownWarmupPhaseDuration);
            this.groupBoxWarmupPhase.Controls.Add(this.comboBoxWarmupPhaseDurationUnit);
            this.groupBoxWarmupPhase.Controls.Add(this.labelWarmupDuration);
            this.groupBoxWarmupPhase.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxWarmupPhase.Location = new System.Drawing.Point(0, 74);
            this.groupBoxWarmupPhase.Name = "groupBoxWarmupPhase";
            this.groupBoxWarmupPhase.Size = new System.Drawing.Size(361, 64);
            this.groupBoxWarmupPhase.TabIndex = 42;
            this.groupBoxWarmupPhase.TabStop = false;
            this.groupBoxWarmupPhase.Text = "Warmup Phase";
            // 
            // numericUpDownWarmupPhaseDuration
            // 
            this.numericUpDownWarmupPhaseDuration.Location = new System.Drawing.Point(157, 29);
            this.numericUpDownWarmupPhaseDuration.Name = "numericUpDownWarmupPhaseDuration";
            this.numericUpDownWarmupPhaseDuration.Size = new System.Drawing.Size(50, 20);
            this.numericUpDownWarmupPhaseDuration.TabIndex = 13;
            this.numericUpDownWarmupPhaseDuration.ValueChanged += new System.EventHandler(this.OnNumericUpDownWarmupPhaseDurationValueChanged);
            // 
            // comboBoxWarmupPhaseDurationUnit
            // 
            this.comboBoxWarmupPhaseDurationUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxWarmupPhaseDurationUnit.FormattingEnabled = true;
            this.comboBoxWarmupPhaseDurationUnit.Location = new System.Drawing.Point(214, 29);
            this.comboBoxWarmupPhaseDurationUnit.Name = "comboBoxWarmupPhaseDurationUnit";
            this.comboBoxWarmupPhaseDurationUnit.Size = new System.Drawing.Size(39, 21);
            this.comboBoxWarmupPhaseDurationUnit.TabIndex = 14;
            this.comboBoxWarmupPhaseDurationUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxWarmupPhaseDurationUnitSelectedIndexChanged);
            // 
            // labelWarmupDuration
            // 
            this.labelWarmupDuration.AutoSize = true;
            this.labelWarmupDuration.Location = new System.Drawing.Point(18, 32);
            this.labelWarmupDuration.Name = "labelWarmupDuration";
            this.labelWarmupDuration.Size = new System.Drawing.Size(123, 13);
            this.labelWarmupDuration.TabIndex = 23;
            this.labelWarmupDuration.Text = "Warmup Phase Duration";
            // 
            // CommonTimingSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxPipetPhase);
            this.Controls.Add(this.groupBoxWashIn);
            this.Controls.Add(this.groupBoxPause);
            this.Controls.Add(this.groupBoxRecordingPhase);
            this.Controls.Add(this.groupBoxWarmupPhase);
            this.Controls.Add(this.groupBoxExperimentStartStop);
            this.Name = "CommonTimingSettingsDlg";
            this.Size = new System.Drawing.Size(361, 1000);
            this.groupBoxPipetPhase.ResumeLayout(false);
            this.groupBoxPipetPhase.PerformLayout();
            this.groupBoxWashIn.ResumeLayout(false);
            this.groupBoxWashIn.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWashInDuration)).EndInit();
            this.groupBoxRecordingPhase.ResumeLayout(false);
            this.groupBoxRecordingPhase.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRecordingStartStopBit)).EndInit();
            this.groupBoxAnalysisPhase.ResumeLayout(false);
            this.groupBoxAnalysisPhase.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnalysisPhaseStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnalysisPhaseDuration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTestPhaseDuration)).EndInit();
            this.groupBoxPause.ResumeLayout(false);
            this.groupBoxPause.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPauseDuration)).EndInit();
            this.groupBoxExperimentStartStop.ResumeLayout(false);
            this.groupBoxExperimentStartStop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExperimentStartStopBit)).EndInit();
            this.groupBoxWarmupPhase.ResumeLayout(false);
            this.groupBoxWarmupPhase.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownWarmupPhaseDuration)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxPipetPhase;
        private System.Windows.Forms.ComboBox comboBoxPipetPhase;
        private System.Windows.Forms.Label labelPipetPhase;
        private System.Windows.Forms.GroupBox groupBoxWashIn;
        private System.Windows.Forms.CheckBox checkBoxWashIn;
        private System.Windows.Forms.ComboBox comboBoxWashInTimer;
        private System.Windows.Forms.NumericUpDown numericUpDownWashInDuration;
        private System.Windows.Forms.Label labelWashInTimer;
        private System.Windows.Forms.ComboBox comboBoxWashInDurationUnit;
        private System.Windows.Forms.Label labelWashInDuration;
        private System.Windows.Forms.GroupBox groupBoxRecordingPhase;
        private System.Windows.Forms.GroupBox groupBoxAnalysisPhase;
        private System.Windows.Forms.CheckBox checkBoxUseAnalysisPhase;
        private System.Windows.Forms.NumericUpDown nudAnalysisPhaseStart;
        private System.Windows.Forms.Label labelAnalysisPhaseStart;
        private System.Windows.Forms.ComboBox comboBoxAnalysisPhaseStartUnit;
        private System.Windows.Forms.NumericUpDown nudAnalysisPhaseDuration;
        private System.Windows.Forms.Label labelAnalysisPhaseDuration;
        private System.Windows.Forms.ComboBox comboBoxAnalysisPhaseDurationUnit;
        private System.Windows.Forms.Label labelTestTimer;
        private System.Windows.Forms.ComboBox comboBoxTestPhaseTimer;
        private System.Windows.Forms.NumericUpDown numericUpDownTestPhaseDuration;
        private System.Windows.Forms.Label labelTestPhaseDuration;
        private System.Windows.Forms.ComboBox comboBoxTestPhaseDurationUnit;
        private System.Windows.Forms.GroupBox groupBoxPause;
        private System.Windows.Forms.ComboBox comboBoxPauseTimer;
        private System.Windows.Forms.NumericUpDown numericUpDownPauseDuration;
        private System.Windows.Forms.Label labelPauseTimer;
        private System.Windows.Forms.ComboBox comboBoxPauseDurationUnit;
        private System.Windows.Forms.Label labelPauseDuration;
        private System.Windows.Forms.GroupBox groupBoxExperimentStartStop;
        private System.Windows.Forms.ComboBox comboBoxExperimentStartStopMode;
        private System.Windows.Forms.Label labelExperimentStartBit;
        private System.Windows.Forms.Label labelExperimentStartStopMode;
        private System.Windows.Forms.NumericUpDown numericUpDownExperimentStartStopBit;
        private System.Windows.Forms.NumericUpDown numericUpDownRecordingStartStopBit;
        private System.Windows.Forms.Label labelRecordingStartBit;
        private System.Windows.Forms.CheckBox checkBoxDisableAnalysis;
        private System.Windows.Forms.GroupBox groupBoxWarmupPhase;
        private System.Windows.Forms.NumericUpDown numericUpDownWarmupPhaseDuration;
        private System.Windows.Forms.ComboBox comboBoxWarmupPhaseDurationUnit;
        private System.Windows.Forms.Label labelWarmupDuration;

    }
}
