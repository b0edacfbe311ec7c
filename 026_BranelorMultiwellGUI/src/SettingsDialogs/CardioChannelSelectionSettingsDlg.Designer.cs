namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class CardioChannelSelectionSettingsDlg
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxActiveChannel = new System.Windows.Forms.GroupBox();
            this.labelMinAmplitudeUnit = new System.Windows.Forms.Label();
            this.nudMinAmplitude = new System.Windows.Forms.NumericUpDown();
            this.nudMinBeatsPerMinute = new System.Windows.Forms.NumericUpDown();
            this.cbHasTDetection = new System.Windows.Forms.CheckBox();
            this.cbMinAmplitude = new System.Windows.Forms.CheckBox();
            this.cbMinBeatsPerMinute = new System.Windows.Forms.CheckBox();
            this.groupBoxActiveWells = new System.Windows.Forms.GroupBox();
            this.nudMinActiveChannels = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBoxChannelSelection = new System.Windows.Forms.GroupBox();
            this.cbIncludingPreviousDoses = new System.Windows.Forms.CheckBox();
            this.comboBoxDoseSelection = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cbAutoUpdateSelection = new System.Windows.Forms.CheckBox();
            this.cbOnlyActiveWells = new System.Windows.Forms.CheckBox();
            this.groupBoxActiveChannel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinAmplitude)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinBeatsPerMinute)).BeginInit();
            this.groupBoxActiveWells.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinActiveChannels)).BeginInit();
            this.groupBoxChannelSelection.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxActiveChannel
            // 
            this.groupBoxActiveChannel.Controls.Add(this.labelMinAmplitudeUnit);
            this.groupBoxActiveChannel.Controls.Add(this.nudMinAmplitude);
            this.groupBoxActiveChannel.Controls.Add(this.nudMinBeatsPerMinute);
            this.groupBoxActiveChannel.Controls.Add(this.cbHasTDetection);
            this.groupBoxActiveChannel.Controls.Add(this.cbMinAmplitude);
            this.groupBoxActiveChannel.Controls.Add(this.cbMinBeatsPerMinute);
            this.groupBoxActiveChannel.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxActiveChannel.Location = new System.Drawing.Point(0, 0);
            this.groupBoxActiveChannel.Margin = new System.Windows.Forms.Padding(4);
            this.groupBoxActiveChannel.Name = "groupBoxActiveChannel";
            this.groupBoxActiveChannel.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxActiveChannel.Size = new System.Drawing.Size(371, 183);
            this.groupBoxActiveChannel.TabIndex = 0;
            this.groupBoxActiveChannel.TabStop = false;
            this.groupBoxActiveChannel.Text = "Active Channels";
            // 
            // labelMinAmplitudeUnit
            // 
            this.labelMinAmplitudeUnit.AutoSize = true;
            this.labelMinAmplitudeUnit.Location = new System.Drawing.Point(308, 74);
            this.labelMinAmplitudeUnit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelMinAmplitudeUnit.Name = "labelMinAmplitudeUnit";
            this.labelMinAmplitudeUnit.Size = new System.Drawing.Size(25, 17);
            this.labelMinAmplitudeUnit.TabIndex = 6;
            this.labelMinAmplitudeUnit.Text = "µV";
            // 
            // nudMinAmplitude
            // 
            this.nudMinAmplitude.Location = new System.Drawing.Point(224, 69);
            this.nudMinAmplitude.Margin = new System.Windows.Forms.Padding(4);
            this.nudMinAmplitude.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.nudMinAmplitude.Name = "nudMinAmplitude";
            this.nudMinAmplitude.Size = new System.Drawing.Size(81, 22);
            this.nudMinAmplitude.TabIndex = 5;
            this.nudMinAmplitude.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudMinAmplitude.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudMinAmplitude.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudMinBeatsPerMinute
            // 
            this.nudMinBeatsPerMinute.Location = new System.Drawing.Point(224, 41);
            this.nudMinBeatsPerMinute.Margin = new System.Windows.Forms.Padding(4);
            this.nudMinBeatsPerMinute.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudMinBeatsPerMinute.Name = "nudMinBeatsPerMinute";
            this.nudMinBeatsPerMinute.Size = new System.Drawing.Size(81, 22);
            this.nudMinBeatsPerMinute.TabIndex = 4;
            this.nudMinBeatsPerMinute.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudMinBeatsPerMinute.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudMinBeatsPerMinute.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // cbHasTDetection
            // 
            this.cbHasTDetection.AutoSize = true;
            this.cbHasTDetection.Checked = true;
            this.cbHasTDetection.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbHasTDetection.Location = new System.Drawing.Point(44, 117);
            this.cbHasTDetection.Margin = new System.Windows.Forms.Padding(4);
            this.cbHasTDetection.Name = "cbHasTDetection";
            this.cbHasTDetection.Size = new System.Drawing.Size(132, 21);
            this.cbHasTDetection.TabIndex = 3;
            this.cbHasTDetection.Text = "Has T Detection";
            this.cbHasTDetection.UseVisualStyleBackColor = true;
            this.cbHasTDetection.CheckedChanged += new System.EventHandler(this.OnCbHasTDetectionCheckedChanged);
            // 
            // cbMinAmplitude
            // 
            this.cbMinAmplitude.AutoSize = true;
            this.cbMinAmplitude.Checked = true;
            this.cbMinAmplitude.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbMinAmplitude.Location = new System.Drawing.Point(44, 73);
            this.cbMinAmplitude.Margin = new System.Windows.Forms.Padding(4);
            this.cbMinAmplitude.Name = "cbMinAmplitude";
            this.cbMinAmplitude.Size = new System.Drawing.Size(122, 21);
            this.cbMinAmplitude.TabIndex = 1;
            this.cbMinAmplitude.Text = "Min. Amplitude";
            this.cbMinAmplitude.UseVisualStyleBackColor = true;
            this.cbMinAmplitude.CheckedChanged += new System.EventHandler(this.OnCbMinAmplitudeCheckedChanged);
            // 
            // cbMinBeatsPerMinute
            // 
            this.cbMinBeatsPerMinute.AutoSize = true;
            this.cbMinBeatsPerMinute.Checked = true;
            this.cbMinBeatsPerMinute.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbMinBeatsPerMinute.Location = new System.Drawing.Point(44, 44);
            this.cbMinBeatsPerMinute.Margin = new System.Windows.Forms.Padding(4);
            this.cbMinBeatsPerMinute.Name = "cbMinBeatsPerMinute";
            this.cbMinBeatsPerMinute.Size = new System.Drawing.Size(167, 21);
            this.cbMinBeatsPerMinute.TabIndex = 0;
            this.cbMinBeatsPerMinute.Text = "Min. Beats per Minute";
            this.cbMinBeatsPerMinute.UseVisualStyleBackColor = true;
            this.cbMinBeatsPerMinute.CheckedChanged += new System.EventHandler(this.OnCbMinBeatsPerMinuteCheckedChanged);
            // 
            // groupBoxActiveWells
            // 
            this.groupBoxActiveWells.Controls.Add(this.nudMinActiveChannels);
            this.groupBoxActiveWells.Controls.Add(this.label2);
            this.groupBoxActiveWells.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxActiveWells.Location = new System.Drawing.Point(0, 183);
            this.groupBoxActiveWells.Margin = new System.Windows.Forms.Padding(4);
            this.groupBoxActiveWells.Name = "groupBoxActiveWells";
            this.groupBoxActiveWells.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxActiveWells.Size = new System.Drawing.Size(371, 85);
            this.groupBoxActiveWells.TabIndex = 1;
            this.groupBoxActiveWells.TabStop = false;
            this.groupBoxActiveWells.Text = "Active Wells";
            // 
            // nudMinActiveChannels
            // 
            this.nudMinActiveChannels.Location = new System.Drawing.Point(224, 34);
            this.nudMinActiveChannels.Margin = new System.Windows.Forms.Padding(4);
            this.nudMinActiveChannels.Maximum = new decimal(new int[] {
            12,
            0,
            0,
            0});
            this.nudMinActiveChannels.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudMinActiveChannels.Name = "nudMinActiveChannels";
            this.nudMinActiveChannels.Size = new System.Drawing.Size(81, 22);
            this.nudMinActiveChannels.TabIndex = 8;
            this.nudMinActiveChannels.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.nudMinActiveChannels.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudMinActiveChannels.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(64, 37);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(139, 17);
            this.label2.TabIndex = 0;
            this.label2.Text = "Min. Active Channels";
            // 
            // groupBoxChannelSelection
            // 
            this.groupBoxChannelSelection.Controls.Add(this.cbIncludingPreviousDoses);
            this.groupBoxChannelSelection.Controls.Add(this.comboBoxDoseSelection);
            this.groupBoxChannelSelection.Controls.Add(this.label3);
            this.groupBoxChannelSelection.Controls.Add(this.cbAutoUpdateSelection);
            this.groupBoxChannelSelection.Controls.Add(this.cbOnlyActiveWells);
            this.groupBoxChannelSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxChannelSelection.Location = new System.Drawing.Point(0, 268);
            this.groupBoxChannelSelection.Margin = new System.Windows.Forms.Padding(4);
            this.groupBoxChannelSelection.Name = "groupBoxChannelSelection";
            this.groupBoxChannelSelection.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxChannelSelection.Size = new System.Drawing.Size(371, 206);
            this.groupBoxChannelSelection.TabIndex = 2;
            this.groupBoxChannelSelection.TabStop = false;
            this.groupBoxChannelSelection.Text = "Channel Selection for Dose-Response Curve";
            // 
            // cbIncludingPreviousDoses
            // 
            this.cbIncludingPreviousDoses.AutoSize = true;
            this.cbIncludingPreviousDoses.Location = new System.Drawing.Point(44, 76);
            this.cbIncludingPreviousDoses.Margin = new System.Windows.Forms.Padding(4);
            this.cbIncludingPreviousDoses.Name = "cbIncludingPreviousDoses";
            this.cbIncludingPreviousDoses.Size = new System.Drawing.Size(189, 21);
            this.cbIncludingPreviousDoses.TabIndex = 8;
            this.cbIncludingPreviousDoses.Text = "Including Previous Doses";
            this.cbIncludingPreviousDoses.UseVisualStyleBackColor = true;
            this.cbIncludingPreviousDoses.CheckedChanged += new System.EventHandler(this.OnCbIncludingPreviousDosesCheckedChanged);
            // 
            // comboBoxDoseSelection
            // 
            this.comboBoxDoseSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDoseSelection.FormattingEnabled = true;
            this.comboBoxDoseSelection.Location = new System.Drawing.Point(224, 41);
            this.comboBoxDoseSelection.Margin = new System.Windows.Forms.Padding(4);
            this.comboBoxDoseSelection.Name = "comboBoxDoseSelection";
            this.comboBoxDoseSelection.Size = new System.Drawing.Size(119, 24);
            this.comboBoxDoseSelection.TabIndex = 7;
            this.comboBoxDoseSelection.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxDoseSelectionSelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(44, 44);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(124, 17);
            this.label3.TabIndex = 6;
            this.label3.Text = "Selection for Dose";
            // 
            // cbAutoUpdateSelection
            // 
            this.cbAutoUpdateSelection.AutoSize = true;
            this.cbAutoUpdateSelection.Location = new System.Drawing.Point(44, 162);
            this.cbAutoUpdateSelection.Margin = new System.Windows.Forms.Padding(4);
            this.cbAutoUpdateSelection.Name = "cbAutoUpdateSelection";
            this.cbAutoUpdateSelection.Size = new System.Drawing.Size(281, 21);
            this.cbAutoUpdateSelection.TabIndex = 5;
            this.cbAutoUpdateSelection.Text = "Update Channel Selection Automatically";
            this.cbAutoUpdateSelection.UseVisualStyleBackColor = true;
            this.cbAutoUpdateSelection.CheckedChanged += new System.EventHandler(this.OnCbAutoUpdateSelectionCheckedChanged);
            // 
            // cbOnlyActiveWells
            // 
            this.cbOnlyActiveWells.AutoSize = true;
            this.cbOnlyActiveWells.Location = new System.Drawing.Point(44, 105);
            this.cbOnlyActiveWells.Margin = new System.Windows.Forms.Padding(4);
            this.cbOnlyActiveWells.Name = "cbOnlyActiveWells";
            this.cbOnlyActiveWells.Size = new System.Drawing.Size(139, 21);
            this.cbOnlyActiveWells.TabIndex = 4;
            this.cbOnlyActiveWells.Text = "Only Active Wells";
            this.cbOnlyActiveWells.UseVisualStyleBackColor = true;
            this.cbOnlyActiveWells.CheckedChanged += new System.EventHandler(this.OnCbOnlyActiveWellsCheckedChanged);
            // 
            // CardioChannelSelectionSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxChannelSelection);
            this.Controls.Add(this.groupBoxActiveWells);
            this.Controls.Add(this.groupBoxActiveChannel);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "CardioChannelSelectionSettingsDlg";
            this.Size = new System.Drawing.Size(371, 474);
            this.groupBoxActiveChannel.ResumeLayout(false);
            this.groupBoxActiveChannel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinAmplitude)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinBeatsPerMinute)).EndInit();
            this.groupBoxActiveWells.ResumeLayout(false);
            this.groupBoxActiveWells.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinActiveChannels)).EndInit();
            this.groupBoxChannelSelection.ResumeLayout(false);
            this.groupBoxChannelSelection.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.NumericUpDown nudWithUnprocessedKeyPresses;
        private System.Windows.Forms.GroupBox groupBoxActiveChannel;
        private System.Windows.Forms.Label labelMinAmplitudeUnit;
        private System.Windows.Forms.NumericUpDown nudMinAmplitude;
        private System.Windows.Forms.NumericUpDown nudMinBeatsPerMinute;
        private System.Windows.Forms.CheckBox cbHasTDetection;
        private System.Windows.Forms.CheckBox cbMinAmplitude;
        private System.Windows.Forms.CheckBox cbMinBeatsPerMinute;
        private System.Windows.Forms.GroupBox groupBoxActiveWells;
        private System.Windows.Forms.GroupBox groupBoxChannelSelection;
        private System.Windows.Forms.NumericUpDown nudMinActiveChannels;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox cbOnlyActiveWells;
        private System.Windows.Forms.CheckBox cbIncludingPreviousDoses;
        private System.Windows.Forms.ComboBox comboBoxDoseSelection;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox cbAutoUpdateSelection;
    }
}
