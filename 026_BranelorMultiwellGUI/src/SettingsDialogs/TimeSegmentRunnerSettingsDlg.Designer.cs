namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class TimeSegmentRunnerSettingsDlg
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
            if (disposing && (components != null)) {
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
            this.groupBoxTimeSegments = new System.Windows.Forms.GroupBox();
            this.groupBoxCommonPhase = new System.Windows.Forms.GroupBox();
            this.labelAnalysisPhaseStart = new System.Windows.Forms.Label();
            this.nudAnalysisPhaseStart = new System.Windows.Forms.NumericUpDown();
            this.comboBoxAnalysisPhaseDurationUnit = new System.Windows.Forms.ComboBox();
            this.labelAnalysisPhaseDuration = new System.Windows.Forms.Label();
            this.comboBoxAnalysisPhaseStartUnit = new System.Windows.Forms.ComboBox();
            this.nudAnalysisPhaseDuration = new System.Windows.Forms.NumericUpDown();
            this.groupBoxCustomPhase = new System.Windows.Forms.GroupBox();
            this.dataGridViewDoses = new System.Windows.Forms.DataGridView();
            this.groupBoxGeneral = new System.Windows.Forms.GroupBox();
            this.comboBoxAnalysisMode = new System.Windows.Forms.ComboBox();
            this.groupBoxTimeSegments.SuspendLayout();
            this.groupBoxCommonPhase.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnalysisPhaseStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnalysisPhaseDuration)).BeginInit();
            this.groupBoxCustomPhase.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDoses)).BeginInit();
            this.groupBoxGeneral.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxTimeSegments
            // 
            this.groupBoxTimeSegments.Controls.Add(this.groupBoxCommonPhase);
            this.groupBoxTimeSegments.Controls.Add(this.groupBoxCustomPhase);
            this.groupBoxTimeSegments.Controls.Add(this.groupBoxGeneral);
            this.groupBoxTimeSegments.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxTimeSegments.Location = new System.Drawing.Point(0, 0);
            this.groupBoxTimeSegments.Name = "groupBoxTimeSegments";
            this.groupBoxTimeSegments.Size = new System.Drawing.Size(295, 430);
            this.groupBoxTimeSegments.TabIndex = 0;
            this.groupBoxTimeSegments.TabStop = false;
            this.groupBoxTimeSegments.Text = "Analysis Segments";
            // 
            // groupBoxCommonPhase
            // 
            this.groupBoxCommonPhase.Controls.Add(this.labelAnalysisPhaseStart);
            this.groupBoxCommonPhase.Controls.Add(this.nudAnalysisPhaseStart);
            this.groupBoxCommonPhase.Controls.Add(this.comboBoxAnalysisPhaseDurationUnit);
            this.groupBoxCommonPhase.Controls.Add(this.labelAnalysisPhaseDuration);
            this.groupBoxCommonPhase.Controls.Add(this.comboBoxAnalysisPhaseStartUnit);
            this.groupBoxCommonPhase.Controls.Add(this.nudAnalysisPhaseDuration);
            this.groupBoxCommonPhase.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxCommonPhase.Location = new System.Drawing.Point(3, 110);
            this.groupBoxCommonPhase.Name = "groupBoxCommonPhase";
            this.groupBoxCommonPhase.Size = new System.Drawing.Size(289, 116);
            this.groupBoxCommonPhase.TabIndex = 2;
            this.groupBoxCommonPhase.TabStop = false;
            this.groupBoxCommonPhase.Text = "Common Analysis Segment for all Doses";
            this.groupBoxCommonPhase.Visible = false;
            // 
            // labelAnalysisPhaseStart
            // 
            this.labelAnalysisPhaseStart.AutoSize = true;
            this.labelAnalysisPhaseStart.Location = new System.Drawing.Point(12, 40);
            this.labelAnalysisPhaseStart.Name = "labelAnalysisPhaseStart";
            this.labelAnalysisPhaseStart.Size = new System.Drawing.Size(152, 13);
            this.labelAnalysisPhaseStart.TabIndex = 41;
            this.labelAnalysisPhaseStart.Text = "Analysis Segment Offset (Start)";
            // 
            // nudAnalysisPhaseStart
            // 
            this.nudAnalysisPhaseStart.Location = new System.Drawing.Point(165, 38);
            this.nudAnalysisPhaseStart.Name = "nudAnalysisPhaseStart";
            this.nudAnalysisPhaseStart.Size = new System.Drawing.Size(50, 20);
            this.nudAnalysisPhaseStart.TabIndex = 36;
            this.nudAnalysisPhaseStart.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudAnalysisPhaseStart.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // comboBoxAnalysisPhaseDurationUnit
            // 
            this.comboBoxAnalysisPhaseDurationUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAnalysisPhaseDurationUnit.FormattingEnabled = true;
            this.comboBoxAnalysisPhaseDurationUnit.Location = new System.Drawing.Point(222, 67);
            this.comboBoxAnalysisPhaseDurationUnit.Name = "comboBoxAnalysisPhaseDurationUnit";
            this.comboBoxAnalysisPhaseDurationUnit.Size = new System.Drawing.Size(39, 21);
            this.comboBoxAnalysisPhaseDurationUnit.TabIndex = 39;
            this.comboBoxAnalysisPhaseDurationUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxAnalysisPhaseDurationUnitSelectedIndexChanged);
            // 
            // labelAnalysisPhaseDuration
            // 
            this.labelAnalysisPhaseDuration.AutoSize = true;
            this.labelAnalysisPhaseDuration.Location = new System.Drawing.Point(12, 69);
            this.labelAnalysisPhaseDuration.Name = "labelAnalysisPhaseDuration";
            this.labelAnalysisPhaseDuration.Size = new System.Drawing.Size(133, 13);
            this.labelAnalysisPhaseDuration.TabIndex = 40;
            this.labelAnalysisPhaseDuration.Text = "Analysis Segment Duration";
            // 
            // comboBoxAnalysisPhaseStartUnit
            // 
            this.comboBoxAnalysisPhaseStartUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAnalysisPhaseStartUnit.FormattingEnabled = true;
            this.comboBoxAnalysisPhaseStartUnit.Location = new System.Drawing.Point(222, 38);
            this.comboBoxAnalysisPhaseStartUnit.Name = "comboBoxAnalysisPhaseStartUnit";
            this.comboBoxAnalysisPhaseStartUnit.Size = new System.Drawing.Size(39, 21);
            this.comboBoxAnalysisPhaseStartUnit.TabIndex = 37;
            this.comboBoxAnalysisPhaseStartUnit.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxAnalysisPhaseStartUnitSelectedIndexChanged);
            // 
            // nudAnalysisPhaseDuration
            // 
            this.nudAnalysisPhaseDuration.Location = new System.Drawing.Point(165, 67);
            this.nudAnalysisPhaseDuration.Name = "nudAnalysisPhaseDuration";
            this.nudAnalysisPhaseDuration.Size = new System.Drawing.Size(50, 20);
            this.nudAnalysisPhaseDuration.TabIndex = 38;
            this.nudAnalysisPhaseDuration.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudAnalysisPhaseDuration.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // groupBoxCustomPhase
            // 
            this.groupBoxCustomPhase.Controls.Add(this.dataGridViewDoses);
            this.groupBoxCustomPhase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxCustomPhase.Location = new System.Drawing.Point(3, 110);
            this.groupBoxCustomPhase.Name = "groupBoxCustomPhase";
            this.groupBoxCustomPhase.Size = new System.Drawing.Size(289, 317);
            this.groupBoxCustomPhase.TabIndex = 1;
            this.groupBoxCustomPhase.TabStop = false;
            this.groupBoxCustomPhase.Text = "Custom Analysis Segment per Dose";
            this.groupBoxCustomPhase.Visible = false;
            // 
            // dataGridViewDoses
            // 
            this.dataGridViewDoses.AllowUserToAddRows = false;
            this.dataGridViewDoses.AllowUserToDeleteRows = false;
            this.dataGridViewDoses.AllowUserToResizeRows = false;
            this.dataGridViewDoses.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewDoses.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dataGridViewDoses.Location = new System.Drawing.Point(21, 31);
            this.dataGridViewDoses.MultiSelect = false;
            this.dataGridViewDoses.Name = "dataGridViewDoses";
            this.dataGridViewDoses.ReadOnly = false;
            this.dataGridViewDoses.Size = new System.Drawing.Size(245, 237);
            this.dataGridViewDoses.TabIndex = 1;
            // 
            // groupBoxGeneral
            // 
            this.groupBoxGeneral.Controls.Add(this.comboBoxAnalysisMode);
            this.groupBoxGeneral.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxGeneral.Location = new System.Drawing.Point(3, 16);
            this.groupBoxGeneral.Name = "groupBoxGeneral";
            this.groupBoxGeneral.Size = new System.Drawing.Size(289, 94);
            this.groupBoxGeneral.TabIndex = 0;
            this.groupBoxGeneral.TabStop = false;
            this.groupBoxGeneral.Text = "General";
            // 
            // comboBoxAnalysisMode
            // 
            this.comboBoxAnalysisMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAnalysisMode.FormattingEnabled = true;
            this.comboBoxAnalysisMode.Items.AddRange(new object[] {
            "Analyze Full Recording",
            "Common Analysis Segments (Start)",
            "Common Analysis Segments (End)",
            "Custom Analysis Segments"});
            this.comboBoxAnalysisMode.Location = new System.Drawing.Point(44, 39);
            this.comboBoxAnalysisMode.Name = "comboBoxAnalysisMode";
            this.comboBoxAnalysisMode.Size = new System.Drawing.Size(198, 21);
            this.comboBoxAnalysisMode.TabIndex = 0;
            this.comboBoxAnalysisMode.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxAnalysisModeSelectedIndexChanged);
            // 
            // TimeSegmentRunnerSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxTimeSegments);
            this.Name = "TimeSegmentRunnerSettingsDlg";
            this.Size = new System.Drawing.Size(295, 430);
            this.groupBoxTimeSegments.ResumeLayout(false);
            this.groupBoxCommonPhase.ResumeLayout(false);
            this.groupBoxCommonPhase.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnalysisPhaseStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnalysisPhaseDuration)).EndInit();
            this.groupBoxCustomPhase.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDoses)).EndInit();
            this.groupBoxGeneral.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.NumericUpDown nudWithUnprocessedKeyPresses;
        private System.Windows.Forms.GroupBox groupBoxTimeSegments;
        private System.Windows.Forms.GroupBox groupBoxGeneral;
        private System.Windows.Forms.GroupBox groupBoxCustomPhase;
        private System.Windows.Forms.DataGridView dataGridViewDoses;
        private System.Windows.Forms.NumericUpDown nudAnalysisPhaseStart;
        private System.Windows.Forms.Label labelAnalysisPhaseStart;
        private System.Windows.Forms.ComboBox comboBoxAnalysisPhaseStartUnit;
        private System.Windows.Forms.NumericUpDown nudAnalysisPhaseDuration;
        private System.Windows.Forms.Label labelAnalysisPhaseDuration;
        private System.Windows.Forms.ComboBox comboBoxAnalysisPhaseDurationUnit;
        private System.Windows.Forms.GroupBox groupBoxCommonPhase;
        private System.Windows.Forms.ComboBox comboBoxAnalysisMode;

        #endregion
    }
}
