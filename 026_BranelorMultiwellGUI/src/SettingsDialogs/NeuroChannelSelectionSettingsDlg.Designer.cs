namespace Branelor.Multiwell.GUI.SettingsDialogs
{
  partial class NeuroChannelSelectionSettingsDlg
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

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.groupBoxChannelSelection = new System.Windows.Forms.GroupBox();
      this.rbMultipleChannels = new System.Windows.Forms.RadioButton();
      this.rbBestChannel = new System.Windows.Forms.RadioButton();
      this.cbIncludingPreviousDoses = new System.Windows.Forms.CheckBox();
      this.comboBoxDoseSelection = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.cbAutoUpdateSelection = new System.Windows.Forms.CheckBox();
      this.cbOnlyActiveWells = new System.Windows.Forms.CheckBox();
      this.groupBoxActiveWells = new System.Windows.Forms.GroupBox();
      this.nudMinActiveChannels = new System.Windows.Forms.NumericUpDown();
      this.label2 = new System.Windows.Forms.Label();
      this.groupBoxActiveChannel = new System.Windows.Forms.GroupBox();
      this.labelMinAmplitudeUnit = new System.Windows.Forms.Label();
      this.nudMinAmplitude = new System.Windows.Forms.NumericUpDown();
      this.nudMinSpikesPerMinute = new System.Windows.Forms.NumericUpDown();
      this.cbMinAmplitude = new System.Windows.Forms.CheckBox();
      this.cbMinSpikesPerMinute = new System.Windows.Forms.CheckBox();
      this.groupBoxChannelSelection.SuspendLayout();
      this.groupBoxActiveWells.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudMinActiveChannels)).BeginInit();
      this.groupBoxActiveChannel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudMinAmplitude)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudMinSpikesPerMinute)).BeginInit();
      this.SuspendLayout();
      // 
      // groupBoxChannelSelection
      // 
      this.groupBoxChannelSelection.Controls.Add(this.rbMultipleChannels);
      this.groupBoxChannelSelection.Controls.Add(this.rbBestChannel);
      this.groupBoxChannelSelection.Controls.Add(this.cbIncludingPreviousDoses);
      this.groupBoxChannelSelection.Controls.Add(this.comboBoxDoseSelection);
      this.groupBoxChannelSelection.Controls.Add(this.label3);
      this.groupBoxChannelSelection.Controls.Add(this.cbAutoUpdateSelection);
      this.groupBoxChannelSelection.Controls.Add(this.cbOnlyActiveWells);
      this.groupBoxChannelSelection.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBoxChannelSelection.Location = new System.Drawing.Point(0, 203);
      this.groupBoxChannelSelection.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.groupBoxChannelSelection.Name = "groupBoxChannelSelection";
      this.groupBoxChannelSelection.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.groupBoxChannelSelection.Size = new System.Drawing.Size(400, 262);
      this.groupBoxChannelSelection.TabIndex = 5;
      this.groupBoxChannelSelection.TabStop = false;
      this.groupBoxChannelSelection.Text = "Channel Selection for Dose-Response Curve";
      // 
      // rbMultipleChannels
      // 
      this.rbMultipleChannels.AutoSize = true;
      this.rbMultipleChannels.Location = new System.Drawing.Point(224, 37);
      this.rbMultipleChannels.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.rbMultipleChannels.Name = "rbMultipleChannels";
      this.rbMultipleChannels.Size = new System.Drawing.Size(140, 21);
      this.rbMultipleChannels.TabIndex = 10;
      this.rbMultipleChannels.Text = "Multiple Channels";
      this.rbMultipleChannels.UseVisualStyleBackColor = true;
      this.rbMultipleChannels.CheckedChanged += new System.EventHandler(this.OnRbBestChannelCheckedChanged);
      // 
      // rbBestChannel
      // 
      this.rbBestChannel.AutoSize = true;
      this.rbBestChannel.Checked = true;
      this.rbBestChannel.Location = new System.Drawing.Point(44, 37);
      this.rbBestChannel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.rbBestChannel.Name = "rbBestChannel";
      this.rbBestChannel.Size = new System.Drawing.Size(113, 21);
      this.rbBestChannel.TabIndex = 9;
      this.rbBestChannel.TabStop = true;
      this.rbBestChannel.Text = "Best Channel";
      this.rbBestChannel.UseVisualStyleBackColor = true;
      this.rbBestChannel.CheckedChanged += new System.EventHandler(this.OnRbBestChannelCheckedChanged);
      // 
      // cbIncludingPreviousDoses
      // 
      this.cbIncludingPreviousDoses.AutoSize = true;
      this.cbIncludingPreviousDoses.Location = new System.Drawing.Point(44, 140);
      this.cbIncludingPreviousDoses.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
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
      this.comboBoxDoseSelection.Location = new System.Drawing.Point(224, 105);
      this.comboBoxDoseSelection.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.comboBoxDoseSelection.Name = "comboBoxDoseSelection";
      this.comboBoxDoseSelection.Size = new System.Drawing.Size(119, 24);
      this.comboBoxDoseSelection.TabIndex = 7;
      this.comboBoxDoseSelection.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxDoseSelectionSelectedIndexChanged);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(44, 108);
      this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(124, 17);
      this.label3.TabIndex = 6;
      this.label3.Text = "Selection for Dose";
      // 
      // cbAutoUpdateSelection
      // 
      this.cbAutoUpdateSelection.AutoSize = true;
      this.cbAutoUpdateSelection.Location = new System.Drawing.Point(44, 226);
      this.cbAutoUpdateSelection.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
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
      this.cbOnlyActiveWells.Location = new System.Drawing.Point(44, 169);
      this.cbOnlyActiveWells.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.cbOnlyActiveWells.Name = "cbOnlyActiveWells";
      this.cbOnlyActiveWells.Size = new System.Drawing.Size(139, 21);
      this.cbOnlyActiveWells.TabIndex = 4;
      this.cbOnlyActiveWells.Text = "Only Active Wells";
      this.cbOnlyActiveWells.UseVisualStyleBackColor = true;
      this.cbOnlyActiveWells.CheckedChanged += new System.EventHandler(this.OnCbOnlyActiveWellsCheckedChanged);
      // 
      // groupBoxActiveWells
      // 
      this.groupBoxActiveWells.Controls.Add(this.nudMinActiveChannels);
      this.groupBoxActiveWells.Controls.Add(this.label2);
      this.groupBoxActiveWells.Dock = System.Windows.Forms.DockStyle.Top;
      this.groupBoxActiveWells.Location = new System.Drawing.Point(0, 118);
      this.groupBoxActiveWells.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.groupBoxActiveWells.Name = "groupBoxActiveWells";
      this.groupBoxActiveWells.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.groupBoxActiveWells.Size = new System.Drawing.Size(400, 85);
      this.groupBoxActiveWells.TabIndex = 4;
      this.groupBoxActiveWells.TabStop = false;
      this.groupBoxActiveWells.Text = "Active Wells";
      // 
      // nudMinActiveChannels
      // 
      this.nudMinActiveChannels.Location = new System.Drawing.Point(224, 34);
      this.nudMinActiveChannels.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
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
      // groupBoxActiveChannel
      // 
      this.groupBoxActiveChannel.Controls.Add(this.labelMinAmplitudeUnit);
      this.groupBoxActiveChannel.Controls.Add(this.nudMinAmplitude);
      this.groupBoxActiveChannel.Controls.Add(this.nudMinSpikesPerMinute);
      this.groupBoxActiveChannel.Controls.Add(this.cbMinAmplitude);
      this.groupBoxActiveChannel.Controls.Add(this.cbMinSpikesPerMinute);
      this.groupBoxActiveChannel.Dock = System.Windows.Forms.DockStyle.Top;
      this.groupBoxActiveChannel.Location = new System.Drawing.Point(0, 0);
      this.groupBoxActiveChannel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.groupBoxActiveChannel.Name = "groupBoxActiveChannel";
      this.groupBoxActiveChannel.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.groupBoxActiveChannel.Size = new System.Drawing.Size(400, 118);
      this.groupBoxActiveChannel.TabIndex = 3;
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
      this.nudMinAmplitude.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.nudMinAmplitude.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
      this.nudMinAmplitude.Name = "nudMinAmplitude";
      this.nudMinAmplitude.Size = new System.Drawing.Size(81, 22);
      this.nudMinAmplitude.TabIndex = 5;
      this.nudMinAmplitude.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
      this.nudMinAmplitude.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
      this.nudMinAmplitude.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
      // 
      // nudMinSpikesPerMinute
      // 
      this.nudMinSpikesPerMinute.Location = new System.Drawing.Point(224, 41);
      this.nudMinSpikesPerMinute.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.nudMinSpikesPerMinute.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
      this.nudMinSpikesPerMinute.Name = "nudMinSpikesPerMinute";
      this.nudMinSpikesPerMinute.Size = new System.Drawing.Size(81, 22);
      this.nudMinSpikesPerMinute.TabIndex = 4;
      this.nudMinSpikesPerMinute.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
      this.nudMinSpikesPerMinute.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
      this.nudMinSpikesPerMinute.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
      // 
      // cbMinAmplitude
      // 
      this.cbMinAmplitude.AutoSize = true;
      this.cbMinAmplitude.Checked = true;
      this.cbMinAmplitude.CheckState = System.Windows.Forms.CheckState.Checked;
      this.cbMinAmplitude.Location = new System.Drawing.Point(44, 73);
      this.cbMinAmplitude.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.cbMinAmplitude.Name = "cbMinAmplitude";
      this.cbMinAmplitude.Size = new System.Drawing.Size(122, 21);
      this.cbMinAmplitude.TabIndex = 1;
      this.cbMinAmplitude.Text = "Min. Amplitude";
      this.cbMinAmplitude.UseVisualStyleBackColor = true;
      this.cbMinAmplitude.CheckedChanged += new System.EventHandler(this.OnCbMinAmplitudeCheckedChanged);
      // 
      // cbMinSpikesPerMinute
      // 
      this.cbMinSpikesPerMinute.AutoSize = true;
      this.cbMinSpikesPerMinute.Checked = true;
      this.cbMinSpikesPerMinute.CheckState = System.Windows.Forms.CheckState.Checked;
      this.cbMinSpikesPerMinute.Location = new System.Drawing.Point(44, 44);
      this.cbMinSpikesPerMinute.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.cbMinSpikesPerMinute.Name = "cbMinSpikesPerMinute";
      this.cbMinSpikesPerMinute.Size = new System.Drawing.Size(173, 21);
      this.cbMinSpikesPerMinute.TabIndex = 0;
      this.cbMinSpikesPerMinute.Text = "Min. Spikes per Minute";
      this.cbMinSpikesPerMinute.UseVisualStyleBackColor = true;
      this.cbMinSpikesPerMinute.CheckedChanged += new System.EventHandler(this.OnCbMinSpikesPerMinuteCheckedChanged);
      // 
      // NeuroChannelSelectionSettingsDlg
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.groupBoxChannelSelection);
      this.Controls.Add(this.groupBoxActiveWells);
      this.Controls.Add(this.groupBoxActiveChannel);
      this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
      this.Name = "NeuroChannelSelectionSettingsDlg";
      this.Size = new System.Drawing.Size(400, 465);
      this.groupBoxChannelSelection.ResumeLayout(false);
      this.groupBoxChannelSelection.PerformLayout();
      this.groupBoxActiveWells.ResumeLayout(false);
      this.groupBoxActiveWells.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudMinActiveChannels)).EndInit();
      this.groupBoxActiveChannel.ResumeLayout(false);
      this.groupBoxActiveChannel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudMinAmplitude)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudMinSpikesPerMinute)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.GroupBox groupBoxChannelSelection;
    private System.Windows.Forms.RadioButton rbMultipleChannels;
    private System.Windows.Forms.RadioButton rbBestChannel;
    private System.Windows.Forms.CheckBox cbIncludingPreviousDoses;
    private System.Windows.Forms.ComboBox comboBoxDoseSelection;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.CheckBox cbAutoUpdateSelection;
    private System.Windows.Forms.CheckBox cbOnlyActiveWells;
    private System.Windows.Forms.GroupBox groupBoxActiveWells;
    private System.Windows.Forms.NumericUpDown nudMinActiveChannels;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.GroupBox groupBoxActiveChannel;
    private System.Windows.Forms.Label labelMinAmplitudeUnit;
    private System.Windows.Forms.NumericUpDown nudMinAmplitude;
    private System.Windows.Forms.NumericUpDown nudMinSpikesPerMinute;
    private System.Windows.Forms.CheckBox cbMinAmplitude;
    private System.Windows.Forms.CheckBox cbMinSpikesPerMinute;
  }
}
