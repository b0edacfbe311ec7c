using Branelor.Multiwell.GUI.ViewModels;
using System;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
	partial class BurstRunnerSettingsDlg
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		// Private members
		private GroupBox groupBoxBurst;
		private Label labelMinSpikeCount;
		private NumericUpDown nudMinSpikeCount;
		private Label labelMinDurationBurst;
		private Label labelMinBurstDuration;
		private NumericUpDown nudMinDuration;
		private Label labelMinIntervalBetween;
		private Label labelMinIntervalBetweenUnit;
		private NumericUpDown nudMinIntervalBetween;
		private Label labelMaxEndInterval;
		private Label labelMaxEndIntervalUnit;
		private NumericUpDown nudMaxIntervalEnd;
		private Label labelMaxStartInterval;
		private Label labelMaxStartIntervalUnit;
		private NumericUpDown nudMaxIntervalStart;
		private ToolTip toolTip;
		// Private members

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
			this.components = new System.ComponentModel.Container();
			this.groupBoxBurst = new System.Windows.Forms.GroupBox();
			this.labelMinSpikeCount = new System.Windows.Forms.Label();
			this.nudMinSpikeCount = new System.Windows.Forms.NumericUpDown();
			this.labelMinDurationBurst = new System.Windows.Forms.Label();
			this.labelMinBurstDuration = new System.Windows.Forms.Label();
			this.nudMinDuration = new System.Windows.Forms.NumericUpDown();
			this.labelMinIntervalBetween = new System.Windows.Forms.Label();
			this.labelMinIntervalBetweenUnit = new System.Windows.Forms.Label();
			this.nudMinIntervalBetween = new System.Windows.Forms.NumericUpDown();
			this.labelMaxEndInterval = new System.Windows.Forms.Label();
			this.labelMaxEndIntervalUnit = new System.Windows.Forms.Label();
			this.nudMaxIntervalEnd = new System.Windows.Forms.NumericUpDown();
			this.labelMaxStartInterval = new System.Windows.Forms.Label();
			this.labelMaxStartIntervalUnit = new System.Windows.Forms.Label();
			this.nudMaxIntervalStart = new System.Windows.Forms.NumericUpDown();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.groupBoxBurst.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudMinSpikeCount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMinDuration)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMinIntervalBetween)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMaxIntervalEnd)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMaxIntervalStart)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBoxBurst
			// 
			this.groupBoxBurst.Controls.Add(this.labelMinSpikeCount);
			this.groupBoxBurst.Controls.Add(this.nudMinSpikeCount);
			this.groupBoxBurst.Controls.Add(this.labelMinDurationBurst);
			this.groupBoxBurst.Controls.Add(this.labelMinBurstDuration);
			this.groupBoxBurst.Controls.Add(this.nudMinDuration);
			this.groupBoxBurst.Controls.Add(this.labelMinIntervalBetween);
			this.groupBoxBurst.Controls.Add(this.labelMinIntervalBetweenUnit);
			this.groupBoxBurst.Controls.Add(this.nudMinIntervalBetween);
			this.groupBoxBurst.Controls.Add(this.labelMaxEndInterval);
			this.groupBoxBurst.Controls.Add(this.labelMaxEndIntervalUnit);
			this.groupBoxBurst.Controls.Add(this.nudMaxIntervalEnd);
			this.groupBoxBurst.Controls.Add(this.labelMaxStartInterval);
			this.groupBoxBurst.Controls.Add(this.labelMaxStartIntervalUnit);
			this.groupBoxBurst.Controls.Add(this.nudMaxIntervalStart);
			this.groupBoxBurst.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBoxBurst.Location = new System.Drawing.Point(0, 0);
			this.groupBoxBurst.Name = "groupBoxBurst";
			this.groupBoxBurst.Size = new System.Drawing.Size(329, 175);
			this.groupBoxBurst.TabIndex = 3;
			this.groupBoxBurst.TabStop = false;
			this.groupBoxBurst.Text = "Burst Detector";
			// 
			// labelMinSpikeCount
			// 
			this.labelMinSpikeCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelMinSpikeCount.AutoSize = true;
			this.labelMinSpikeCount.Location = new System.Drawing.Point(54, 131);
			this.labelMinSpikeCount.Name = "labelMinSpikeCount";
			this.labelMinSpikeCount.Size = new System.Drawing.Size(129, 13);
			this.labelMinSpikeCount.TabIndex = 56;
			this.labelMinSpikeCount.Text = "Min. Spike Count in Burst:";
			// 
			// nudMinSpikeCount
			// 
			this.nudMinSpikeCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.nudMinSpikeCount.Location = new System.Drawing.Point(189, 129);
			this.nudMinSpikeCount.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.nudMinSpikeCount.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.nudMinSpikeCount.Name = "nudMinSpikeCount";
			this.nudMinSpikeCount.Size = new System.Drawing.Size(80, 20);
			this.nudMinSpikeCount.TabIndex = 54;
			this.toolTip.SetToolTip(this.nudMinSpikeCount, "Minimum number of spikes in a burst");
			this.nudMinSpikeCount.Value = new decimal(new int[] {
            4,
            0,
            0,
            0});
			this.nudMinSpikeCount.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
			this.nudMinSpikeCount.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
			// 
			// labelMinDurationBurst
			// 
			this.labelMinDurationBurst.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelMinDurationBurst.AutoSize = true;
			this.labelMinDurationBurst.Location = new System.Drawing.Point(71, 105);
			this.labelMinDurationBurst.Name = "labelMinDurationBurst";
			this.labelMinDurationBurst.Size = new System.Drawing.Size(112, 13);
			this.labelMinDurationBurst.TabIndex = 53;
			this.labelMinDurationBurst.Text = "Min. Duration of Burst:";
			// 
			// labelMinBurstDuration
			// 
			this.labelMinBurstDuration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelMinBurstDuration.AutoSize = true;
			this.labelMinBurstDuration.Location = new System.Drawing.Point(275, 105);
			this.labelMinBurstDuration.Name = "labelMinBurstDuration";
			this.labelMinBurstDuration.Size = new System.Drawing.Size(20, 13);
			this.labelMinBurstDuration.TabIndex = 52;
			this.labelMinBurstDuration.Text = "ms";
			// 
			// nudMinDuration
			// 
			this.nudMinDuration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.nudMinDuration.Location = new System.Drawing.Point(189, 103);
			this.nudMinDuration.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.nudMinDuration.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudMinDuration.Name = "nudMinDuration";
			this.nudMinDuration.Size = new System.Drawing.Size(80, 20);
			this.nudMinDuration.TabIndex = 51;
			this.toolTip.SetToolTip(this.nudMinDuration, "Minimum duration of a burst");
			this.nudMinDuration.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.nudMinDuration.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
			this.nudMinDuration.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
			// 
			// labelMinIntervalBetween
			// 
			this.labelMinIntervalBetween.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelMinIntervalBetween.AutoSize = true;
			this.labelMinIntervalBetween.Location = new System.Drawing.Point(38, 79);
			this.labelMinIntervalBetween.Name = "labelMinIntervalBetween";
			this.labelMinIntervalBetween.Size = new System.Drawing.Size(145, 13);
			this.labelMinIntervalBetween.TabIndex = 50;
			this.labelMinIntervalBetween.Text = "Min. Interval Between Bursts:";
			// 
			// labelMinIntervalBetweenUnit
			// 
			this.labelMinIntervalBetweenUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelMinIntervalBetweenUnit.AutoSize = true;
			this.labelMinIntervalBetweenUnit.Location = new System.Drawing.Point(275, 79);
			this.labelMinIntervalBetweenUnit.Name = "labelMinIntervalBetweenUnit";
			this.labelMinIntervalBetweenUnit.Size = new System.Drawing.Size(20, 13);
			this.labelMinIntervalBetweenUnit.TabIndex = 49;
			this.labelMinIntervalBetweenUnit.Text = "ms";
			// 
			// nudMinIntervalBetween
			// 
			this.nudMinIntervalBetween.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.nudMinIntervalBetween.Location = new System.Drawing.Point(189, 77);
			this.nudMinIntervalBetween.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.nudMinIntervalBetween.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudMinIntervalBetween.Name = "nudMinIntervalBetween";
			this.nudMinIntervalBetween.Size = new System.Drawing.Size(80, 20);
			this.nudMinIntervalBetween.TabIndex = 48;
			this.toolTip.SetToolTip(this.nudMinIntervalBetween, "Minimum interval between the end of one burst and");
			this.nudMinIntervalBetween.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudMinIntervalBetween.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
			this.nudMinIntervalBetween.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
			// 
			// labelMaxEndInterval
			// 
			this.labelMaxEndInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelMaxEndInterval.AutoSize = true;
			this.labelMaxEndInterval.Location = new System.Drawing.Point(51, 53);
			this.labelMaxEndInterval.Name = "labelMaxEndInterval";
			this.labelMaxEndInterval.Size = new System.Drawing.Size(132, 13);
			this.labelMaxEndInterval.TabIndex = 47;
			this.labelMaxEndInterval.Text = "Max. Interval to End Burst:";
			// 
			// labelMaxEndIntervalUnit
			// 
			this.labelMaxEndIntervalUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelMaxEndIntervalUnit.AutoSize = true;
			this.labelMaxEndIntervalUnit.Location = new System.Drawing.Point(275, 53);
			this.labelMaxEndIntervalUnit.Name = "labelMaxEndIntervalUnit";
			this.labelMaxEndIntervalUnit.Size = new System.Drawing.Size(20, 13);
			this.labelMaxEndIntervalUnit.TabIndex = 46;
			this.labelMaxEndIntervalUnit.Text = "ms";
			// 
			// nudMaxIntervalEnd
			// 
			this.nudMaxIntervalEnd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.nudMaxIntervalEnd.Location = new System.Drawing.Point(189, 51);
			this.nudMaxIntervalEnd.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.nudMaxIntervalEnd.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudMaxIntervalEnd.Name = "nudMaxIntervalEnd";
			this.nudMaxIntervalEnd.Size = new System.Drawing.Size(80, 20);
			this.nudMaxIntervalEnd.TabIndex = 45;
			this.toolTip.SetToolTip(this.nudMaxIntervalEnd, "Maximum Interval between two spikes to end a burst.");
			this.nudMaxIntervalEnd.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudMaxIntervalEnd.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
			this.nudMaxIntervalEnd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
			// 
			// labelMaxStartInterval
			// 
			this.labelMaxStartInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelMaxStartInterval.AutoSize = true;
			this.labelMaxStartInterval.Location = new System.Drawing.Point(48, 27);
			this.labelMaxStartInterval.Name = "labelMaxStartInterval";
			this.labelMaxStartInterval.Size = new System.Drawing.Size(135, 13);
			this.labelMaxStartInterval.TabIndex = 44;
			this.labelMaxStartInterval.Text = "Max. Interval to Start Burst:";
			// 
			// labelMaxStartIntervalUnit
			// 
			this.labelMaxStartIntervalUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelMaxStartIntervalUnit.AutoSize = true;
			this.labelMaxStartIntervalUnit.Location = new System.Drawing.Point(275, 27);
			this.labelMaxStartIntervalUnit.Name = "labelMaxStartIntervalUnit";
			this.labelMaxStartIntervalUnit.Size = new System.Drawing.Size(20, 13);
			this.labelMaxStartIntervalUnit.TabIndex = 43;
			this.labelMaxStartIntervalUnit.Text = "ms";
			// 
			// nudMaxIntervalStart
			// 
			this.nudMaxIntervalStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.nudMaxIntervalStart.Location = new System.Drawing.Point(189, 25);
			this.nudMaxIntervalStart.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.nudMaxIntervalStart.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudMaxIntervalStart.Name = "nudMaxIntervalStart";
			this.nudMaxIntervalStart.Size = new System.Drawing.Size(80, 20);
			this.nudMaxIntervalStart.TabIndex = 42;
			this.toolTip.SetToolTip(this.nudMaxIntervalStart, "Maximum Interval between two spikes to start a burst.");
			this.nudMaxIntervalStart.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudMaxIntervalStart.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
			this.nudMaxIntervalStart.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
			// 
			// BurstRunnerSettingsDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBoxBurst);
			this.Name = "BurstRunnerSettingsDlg";
			this.Size = new System.Drawing.Size(329, 315);
			this.groupBoxBurst.ResumeLayout(false);
			this.groupBoxBurst.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudMinSpikeCount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMinDuration)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMinIntervalBetween)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMaxIntervalEnd)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudMaxIntervalStart)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		#region IRunnerSettingsDlg

		bool IRunnerSettingsDlg.Enabled
		{
			get
			{
				return this.Enabled;
			}

			set
			{
				this.Enabled = value;
			}
		}

		#endregion
	}
}
