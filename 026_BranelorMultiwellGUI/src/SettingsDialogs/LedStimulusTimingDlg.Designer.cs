namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class LedStimulusTimingDlg
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.tableLayoutPanelTiming = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelTimingDefinition = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.nudInterBurstInterval = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.nudBurstStimulusCount = new System.Windows.Forms.NumericUpDown();
            this.checkBoxEnableBurst = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelIpiLed3 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.labelIpiLed2 = new System.Windows.Forms.Label();
            this.textBoxIpiLed1 = new System.Windows.Forms.TextBox();
            this.labelIpiLed1 = new System.Windows.Forms.Label();
            this.textBoxIpiLed2 = new System.Windows.Forms.TextBox();
            this.textBoxIpiLed3 = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.nudRepeatPause = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.tableLayoutPanelTiming.SuspendLayout();
            this.tableLayoutPanelTimingDefinition.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudInterBurstInterval)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBurstStimulusCount)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudRepeatPause)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanelTiming
            // 
            this.tableLayoutPanelTiming.ColumnCount = 1;
            this.tableLayoutPanelTiming.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelTiming.Controls.Add(this.tableLayoutPanelTimingDefinition, 0, 0);
            this.tableLayoutPanelTiming.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelTiming.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelTiming.Name = "tableLayoutPanelTiming";
            this.tableLayoutPanelTiming.RowCount = 2;
            this.tableLayoutPanelTiming.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelTiming.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelTiming.Size = new System.Drawing.Size(658, 379);
            this.tableLayoutPanelTiming.TabIndex = 1;
            // 
            // tableLayoutPanelTimingDefinition
            // 
            this.tableLayoutPanelTimingDefinition.ColumnCount = 2;
            this.tableLayoutPanelTimingDefinition.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelTimingDefinition.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelTimingDefinition.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelTimingDefinition.Controls.Add(this.groupBox4, 1, 0);
            this.tableLayoutPanelTimingDefinition.Controls.Add(this.groupBox3, 0, 0);
            this.tableLayoutPanelTimingDefinition.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelTimingDefinition.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelTimingDefinition.Name = "tableLayoutPanelTimingDefinition";
            this.tableLayoutPanelTimingDefinition.RowCount = 1;
            this.tableLayoutPanelTimingDefinition.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelTimingDefinition.Size = new System.Drawing.Size(652, 183);
            this.tableLayoutPanelTimingDefinition.TabIndex = 1;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.label3);
            this.groupBox4.Controls.Add(this.nudInterBurstInterval);
            this.groupBox4.Controls.Add(this.label2);
            this.groupBox4.Controls.Add(this.label1);
            this.groupBox4.Controls.Add(this.nudBurstStimulusCount);
            this.groupBox4.Controls.Add(this.checkBoxEnableBurst);
            this.groupBox4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox4.Location = new System.Drawing.Point(329, 3);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(320, 177);
            this.groupBox4.TabIndex = 1;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Burst Mode";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(226, 110);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(20, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "ms";
            // 
            // nudInterBurstInterval
            // 
            this.nudInterBurstInterval.Enabled = false;
            this.nudInterBurstInterval.Location = new System.Drawing.Point(148, 108);
            this.nudInterBurstInterval.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.nudInterBurstInterval.Minimum = new decimal(new int[] { 5, 0, 0, 0 });
            this.nudInterBurstInterval.Name = "nudInterBurstInterval";
            this.nudInterBurstInterval.Size = new System.Drawing.Size(74, 20);
            this.nudInterBurstInterval.TabIndex = 4;
            this.nudInterBurstInterval.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudInterBurstInterval.ValueChanged += new System.EventHandler(this.OnNudInterBurstIntervalValueChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(73, 103);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(62, 28);
            this.label2.TabIndex = 3;
            this.label2.Text = "Inter-Burst Interval";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(71, 70);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(73, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Repeat Count";
            // 
            // nudBurstStimulusCount
            // 
            this.nudBurstStimulusCount.Enabled = false;
            this.nudBurstStimulusCount.Location = new System.Drawing.Point(148, 68);
            this.nudBurstStimulusCount.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudBurstStimulusCount.Name = "nudBurstStimulusCount";
            this.nudBurstStimulusCount.Size = new System.Drawing.Size(74, 20);
            this.nudBurstStimulusCount.TabIndex = 1;
            this.nudBurstStimulusCount.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudBurstStimulusCount.ValueChanged += new System.EventHandler(this.OnNudBurstStimulusCountValueChanged);
            this.nudBurstStimulusCount.VisibleChanged += new System.EventHandler(this.OnNudBurstStimulusCountValueChanged);
            // 
            // checkBoxEnableBurst
            // 
            this.checkBoxEnableBurst.AutoSize = true;
            this.checkBoxEnableBurst.Location = new System.Drawing.Point(76, 28);
            this.checkBoxEnableBurst.Name = "checkBoxEnableBurst";
            this.checkBoxEnableBurst.Size = new System.Drawing.Size(59, 17);
            this.checkBoxEnableBurst.TabIndex = 0;
            this.checkBoxEnableBurst.Text = "Enable";
            this.checkBoxEnableBurst.UseVisualStyleBackColor = true;
            this.checkBoxEnableBurst.CheckedChanged += new System.EventHandler(this.OnCheckBoxEnableBurstCheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.groupBox5);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.nudRepeatPause);
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox3.Location = new System.Drawing.Point(3, 3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(320, 177);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Inter-Stimulus Interval";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.tableLayoutPanel1);
            this.groupBox5.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBox5.Location = new System.Drawing.Point(3, 85);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(314, 89);
            this.groupBox5.TabIndex = 9;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Inter-Pulse Interval per Color";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayoutPanel1.Controls.Add(this.labelIpiLed3, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.label6, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelIpiLed2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.textBoxIpiLed1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelIpiLed1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBoxIpiLed2, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.textBoxIpiLed3, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.label7, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.label8, 2, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(308, 70);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // labelIpiLed3
            // 
            this.labelIpiLed3.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelIpiLed3.AutoSize = true;
            this.labelIpiLed3.Location = new System.Drawing.Point(101, 51);
            this.labelIpiLed3.Name = "labelIpiLed3";
            this.labelIpiLed3.Size = new System.Drawing.Size(34, 13);
            this.labelIpiLed3.TabIndex = 14;
            this.labelIpiLed3.Text = "LED3";
            // 
            // label6
            // 
            this.label6.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(279, 5);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(20, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "ms";
            // 
            // labelIpiLed2
            // 
            this.labelIpiLed2.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelIpiLed2.AutoSize = true;
            this.labelIpiLed2.Location = new System.Drawing.Point(101, 28);
            this.labelIpiLed2.Name = "labelIpiLed2";
            this.labelIpiLed2.Size = new System.Drawing.Size(34, 13);
            this.labelIpiLed2.TabIndex = 13;
            this.labelIpiLed2.Text = "LED2";
            // 
            // textBoxIpiLed1
            // 
            this.textBoxIpiLed1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxIpiLed1.Enabled = false;
            this.textBoxIpiLed1.Location = new System.Drawing.Point(141, 3);
            this.textBoxIpiLed1.Name = "textBoxIpiLed1";
            this.textBoxIpiLed1.Size = new System.Drawing.Size(132, 20);
            this.textBoxIpiLed1.TabIndex = 0;
            // 
            // labelIpiLed1
            // 
            this.labelIpiLed1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelIpiLed1.AutoSize = true;
            this.labelIpiLed1.Location = new System.Drawing.Point(101, 5);
            this.labelIpiLed1.Name = "labelIpiLed1";
            this.labelIpiLed1.Size = new System.Drawing.Size(34, 13);
            this.labelIpiLed1.TabIndex = 10;
            this.labelIpiLed1.Text = "LED1";
            // 
            // textBoxIpiLed2
            // 
            this.textBoxIpiLed2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxIpiLed2.Enabled = false;
            this.textBoxIpiLed2.Location = new System.Drawing.Point(141, 26);
            this.textBoxIpiLed2.Name = "textBoxIpiLed2";
            this.textBoxIpiLed2.Size = new System.Drawing.Size(132, 20);
            this.textBoxIpiLed2.TabIndex = 1;
            // 
            // textBoxIpiLed3
            // 
            this.textBoxIpiLed3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxIpiLed3.Enabled = false;
            this.textBoxIpiLed3.Location = new System.Drawing.Point(141, 49);
            this.textBoxIpiLed3.Name = "textBoxIpiLed3";
            this.textBoxIpiLed3.Size = new System.Drawing.Size(132, 20);
            this.textBoxIpiLed3.TabIndex = 2;
            // 
            // label7
            // 
            this.label7.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(279, 28);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(20, 13);
            this.label7.TabIndex = 11;
            this.label7.Text = "ms";
            // 
            // label8
            // 
            this.label8.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(279, 51);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(20, 13);
            this.label8.TabIndex = 12;
            this.label8.Text = "ms";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(180, 36);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(20, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "ms";
            // 
            // nudRepeatPause
            // 
            this.nudRepeatPause.Location = new System.Drawing.Point(102, 34);
            this.nudRepeatPause.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.nudRepeatPause.Name = "nudRepeatPause";
            this.nudRepeatPause.Size = new System.Drawing.Size(74, 20);
            this.nudRepeatPause.TabIndex = 7;
            this.nudRepeatPause.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudRepeatPause.ValueChanged += new System.EventHandler(this.OnNudRepeatPauseValueChanged);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(15, 29);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(81, 31);
            this.label5.TabIndex = 6;
            this.label5.Text = "Pause between Repeats";
            // 
            // LedStimulusTimingDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanelTiming);
            this.Name = "LedStimulusTimingDlg";
            this.Size = new System.Drawing.Size(658, 379);
            this.tableLayoutPanelTiming.ResumeLayout(false);
            this.tableLayoutPanelTimingDefinition.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudInterBurstInterval)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBurstStimulusCount)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudRepeatPause)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelTiming;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelTimingDefinition;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown nudInterBurstInterval;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown nudBurstStimulusCount;
        private System.Windows.Forms.CheckBox checkBoxEnableBurst;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label labelIpiLed3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label labelIpiLed2;
        private System.Windows.Forms.TextBox textBoxIpiLed1;
        private System.Windows.Forms.Label labelIpiLed1;
        private System.Windows.Forms.TextBox textBoxIpiLed2;
        private System.Windows.Forms.TextBox textBoxIpiLed3;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown nudRepeatPause;
        private System.Windows.Forms.Label label5;
    }
}
