namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class MinMaxRunnerSettingsDlg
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MinMaxRunnerSettingsDlg));
            this.groupBoxRawDataSource = new System.Windows.Forms.GroupBox();
            this.comboBoxRawDataChannelLabel = new System.Windows.Forms.ComboBox();
            this.labelRawDataChannelLabel = new System.Windows.Forms.Label();
            this.groupBoxTriggerSource = new System.Windows.Forms.GroupBox();
            this.comboBoxTriggerChannel = new System.Windows.Forms.ComboBox();
            this.labelTriggerChannel = new System.Windows.Forms.Label();
            this.comboBoxTriggerType = new System.Windows.Forms.ComboBox();
            this.labelTriggerSourceType = new System.Windows.Forms.Label();
            this.groupBoxInterval = new System.Windows.Forms.GroupBox();
            this.labelDurationPostUnit = new System.Windows.Forms.Label();
            this.labelDurationPreUnit = new System.Windows.Forms.Label();
            this.nudPostTrigger = new System.Windows.Forms.NumericUpDown();
            this.nudPreTrigger = new System.Windows.Forms.NumericUpDown();
            this.labelAveragerStart = new System.Windows.Forms.Label();
            this.labelAveragerPost = new System.Windows.Forms.Label();
            this.groupBoxActive = new System.Windows.Forms.GroupBox();
            this.checkBoxEnabled = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxRawDataSource.SuspendLayout();
            this.groupBoxTriggerSource.SuspendLayout();
            this.groupBoxInterval.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPostTrigger)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPreTrigger)).BeginInit();
            this.groupBoxActive.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxRawDataSource
            // 
            this.groupBoxRawDataSource.Controls.Add(this.comboBoxRawDataChannelLabel);
            this.groupBoxRawDataSource.Controls.Add(this.labelRawDataChannelLabel);
            this.groupBoxRawDataSource.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxRawDataSource.Location = new System.Drawing.Point(0, 58);
            this.groupBoxRawDataSource.Name = "groupBoxRawDataSource";
            this.groupBoxRawDataSource.Size = new System.Drawing.Size(271, 87);
            this.groupBoxRawDataSource.TabIndex = 0;
            this.groupBoxRawDataSource.TabStop = false;
            this.groupBoxRawDataSource.Text = "Raw Data Source Channel";
            // 
            // comboBoxRawDataChannelLabel
            // 
            this.comboBoxRawDataChannelLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxRawDataChannelLabel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRawDataChannelLabel.FormattingEnabled = true;
            this.comboBoxRawDataChannelLabel.Location = new System.Drawing.Point(104, 34);
            this.comboBoxRawDataChannelLabel.Name = "comboBoxRawDataChannelLabel";
            this.comboBoxRawDataChannelLabel.Size = new System.Drawing.Size(152, 21);
            this.comboBoxRawDataChannelLabel.TabIndex = 34;
            this.toolTip1.SetToolTip(this.comboBoxRawDataChannelLabel, "Select the channel used as raw data source");
            this.comboBoxRawDataChannelLabel.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSelectedIndexChanged);
            // 
            // labelRawDataChannelLabel
            // 
            this.labelRawDataChannelLabel.AutoSize = true;
            this.labelRawDataChannelLabel.Location = new System.Drawing.Point(35, 37);
            this.labelRawDataChannelLabel.Name = "labelRawDataChannelLabel";
            this.labelRawDataChannelLabel.Size = new System.Drawing.Size(78, 13);
            this.labelRawDataChannelLabel.TabIndex = 33;
            this.labelRawDataChannelLabel.Text = "Channel Label:";
            // 
            // groupBoxTriggerSource
            // 
            this.groupBoxTriggerSource.Controls.Add(this.comboBoxTriggerChannel);
            this.groupBoxTriggerSource.Controls.Add(this.labelTriggerChannel);
            this.groupBoxTriggerSource.Controls.Add(this.comboBoxTriggerType);
            this.groupBoxTriggerSource.Controls.Add(this.labelTriggerSourceType);
            this.groupBoxTriggerSource.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxTriggerSource.Location = new System.Drawing.Point(0, 145);
            this.groupBoxTriggerSource.Name = "groupBoxTriggerSource";
            this.groupBoxTriggerSource.Size = new System.Drawing.Size(271, 100);
            this.groupBoxTriggerSource.TabIndex = 1;
            this.groupBoxTriggerSource.TabStop = false;
            this.groupBoxTriggerSource.Text = "Trigger Source";
            // 
            // comboBoxTriggerChannel
            // 
            this.comboBoxTriggerChannel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxTriggerChannel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTriggerChannel.FormattingEnabled = true;
            this.comboBoxTriggerChannel.Location = new System.Drawing.Point(104, 57);
            this.comboBoxTriggerChannel.Name = "comboBoxTriggerChannel";
            this.comboBoxTriggerChannel.Size = new System.Drawing.Size(152, 21);
            this.comboBoxTriggerChannel.TabIndex = 38;
            this.toolTip1.SetToolTip(this.comboBoxTriggerChannel, "Select from which channel to take the heartbeats");
            this.comboBoxTriggerChannel.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSelectedIndexChanged);
            // 
            // labelTriggerChannel
            // 
            this.labelTriggerChannel.AutoSize = true;
            this.labelTriggerChannel.Location = new System.Drawing.Point(35, 60);
            this.labelTriggerChannel.Name = "labelTriggerChannel";
            this.labelTriggerChannel.Size = new System.Drawing.Size(85, 13);
            this.labelTriggerChannel.TabIndex = 37;
            this.labelTriggerChannel.Text = "Trigger Channel:";
            // 
            // comboBoxTriggerType
            // 
            this.comboBoxTriggerType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxTriggerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTriggerType.FormattingEnabled = true;
            this.comboBoxTriggerType.Location = new System.Drawing.Point(104, 30);
            this.comboBoxTriggerType.Name = "comboBoxTriggerType";
            this.comboBoxTriggerType.Size = new System.Drawing.Size(152, 21);
            this.comboBoxTriggerType.TabIndex = 36;
            this.toolTip1.SetToolTip(this.comboBoxTriggerType, resources.GetString("comboBoxTriggerType.ToolTip"));
            this.comboBoxTriggerType.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSelectedIndexChanged);
            // 
            // labelTriggerSourceType
            // 
            this.labelTriggerSourceType.AutoSize = true;
            this.labelTriggerSourceType.Location = new System.Drawing.Point(35, 33);
            this.labelTriggerSourceType.Name = "labelTriggerSourceType";
            this.labelTriggerSourceType.Size = new System.Drawing.Size(70, 13);
            this.labelTriggerSourceType.TabIndex = 35;
            this.labelTriggerSourceType.Text = "Trigger Type:";
            // 
            // groupBoxInterval
            // 
            this.groupBoxInterval.Controls.Add(this.labelDurationPostUnit);
            this.groupBoxInterval.Controls.Add(this.labelDurationPreUnit);
            this.groupBoxInterval.Controls.Add(this.nudPostTrigger);
            this.groupBoxInterval.Controls.Add(this.nudPreTrigger);
            this.groupBoxInterval.Controls.Add(this.labelAveragerStart);
            this.groupBoxInterval.Controls.Add(this.labelAveragerPost);
            this.groupBoxInterval.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxInterval.Location = new System.Drawing.Point(0, 245);
            this.groupBoxInterval.Name = "groupBoxInterval";
            this.groupBoxInterval.Size = new System.Drawing.Size(271, 117);
            this.groupBoxInterval.TabIndex = 2;
            this.groupBoxInterval.TabStop = false;
            this.groupBoxInterval.Text = "Interval";
            // 
            // labelDurationPostUnit
            // 
            this.labelDurationPostUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDurationPostUnit.AutoSize = true;
            this.labelDurationPostUnit.Location = new System.Drawing.Point(230, 52);
            this.labelDurationPostUnit.Name = "labelDurationPostUnit";
            this.labelDurationPostUnit.Size = new System.Drawing.Size(20, 13);
            this.labelDurationPostUnit.TabIndex = 22;
            this.labelDurationPostUnit.Text = "ms";
            // 
            // labelDurationPreUnit
            // 
            this.labelDurationPreUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDurationPreUnit.AutoSize = true;
            this.labelDurationPreUnit.Location = new System.Drawing.Point(230, 21);
            this.labelDurationPreUnit.Name = "labelDurationPreUnit";
            this.labelDurationPreUnit.Size = new System.Drawing.Size(20, 13);
            this.labelDurationPreUnit.TabIndex = 21;
            this.labelDurationPreUnit.Text = "ms";
            // 
            // nudPostTrigger
            // 
            this.nudPostTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudPostTrigger.Location = new System.Drawing.Point(135, 50);
            this.nudPostTrigger.Maximum = new decimal(new int[] {
            9900,
            0,
            0,
            0});
            this.nudPostTrigger.Name = "nudPostTrigger";
            this.nudPostTrigger.Size = new System.Drawing.Size(94, 20);
            this.nudPostTrigger.TabIndex = 18;
            this.toolTip1.SetToolTip(this.nudPostTrigger, "Set the stop timestamp for the averaging relative to the trigger timestamp.");
            this.nudPostTrigger.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.nudPostTrigger.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudPostTrigger.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudPreTrigger
            // 
            this.nudPreTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudPreTrigger.Location = new System.Drawing.Point(135, 19);
            this.nudPreTrigger.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudPreTrigger.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            -2147483648});
            this.nudPreTrigger.Name = "nudPreTrigger";
            this.nudPreTrigger.Size = new System.Drawing.Size(94, 20);
            this.nudPreTrigger.TabIndex = 17;
            this.toolTip1.SetToolTip(this.nudPreTrigger, "Set the start timestamp of the averaging relative to the trigger timestamp.\r\nSpecify negative values to start before the trigger timestamps, positive\r\nvalues to start after the trigger.");
            this.nudPreTrigger.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudPreTrigger.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudPreTrigger.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelAveragerStart
            // 
            this.labelAveragerStart.AutoSize = true;
            this.labelAveragerStart.Location = new System.Drawing.Point(35, 26);
            this.labelAveragerStart.Name = "labelAveragerStart";
            this.labelAveragerStart.Size = new System.Drawing.Size(83, 13);
            this.labelAveragerStart.TabIndex = 19;
            this.labelAveragerStart.Text = "Averaging Start:";
            // 
            // labelAveragerPost
            // 
            this.labelAveragerPost.AutoSize = true;
            this.labelAveragerPost.Location = new System.Drawing.Point(35, 52);
            this.labelAveragerPost.Name = "labelAveragerPost";
            this.labelAveragerPost.Size = new System.Drawing.Size(83, 13);
            this.labelAveragerPost.TabIndex = 20;
            this.labelAveragerPost.Text = "Averaging Stop:";
            // 
            // groupBoxActive
            // 
            this.groupBoxActive.Controls.Add(this.checkBoxEnabled);
            this.groupBoxActive.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxActive.Location = new System.Drawing.Point(0, 0);
            this.groupBoxActive.Name = "groupBoxActive";
            this.groupBoxActive.Size = new System.Drawing.Size(271, 58);
            this.groupBoxActive.TabIndex = 3;
            this.groupBoxActive.TabStop = false;
            this.groupBoxActive.Text = "General";
            // 
            // checkBoxEnabled
            // 
            this.checkBoxEnabled.AutoSize = true;
            this.checkBoxEnabled.Location = new System.Drawing.Point(38, 24);
            this.checkBoxEnabled.Name = "checkBoxEnabled";
            this.checkBoxEnabled.Size = new System.Drawing.Size(65, 17);
            this.checkBoxEnabled.TabIndex = 0;
            this.checkBoxEnabled.Text = "Enabled";
            this.toolTip1.SetToolTip(this.checkBoxEnabled, "Enable/Disable the Min-Max Analysis");
            this.checkBoxEnabled.UseVisualStyleBackColor = true;
            this.checkBoxEnabled.CheckedChanged += new System.EventHandler(this.OnCheckBoxEnabledCheckedChanged);
            // 
            // MinMaxRunnerSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxInterval);
            this.Controls.Add(this.groupBoxTriggerSource);
            this.Controls.Add(this.groupBoxRawDataSource);
            this.Controls.Add(this.groupBoxActive);
            this.Name = "MinMaxRunnerSettingsDlg";
            this.Size = new System.Drawing.Size(271, 362);
            this.groupBoxRawDataSource.ResumeLayout(false);
            this.groupBoxRawDataSource.PerformLayout();
            this.groupBoxTriggerSource.ResumeLayout(false);
            this.groupBoxTriggerSource.PerformLayout();
            this.groupBoxInterval.ResumeLayout(false);
            this.groupBoxInterval.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPostTrigger)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPreTrigger)).EndInit();
            this.groupBoxActive.ResumeLayout(false);
            this.groupBoxActive.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxRawDataSource;
        private System.Windows.Forms.Label labelRawDataChannelLabel;
        private System.Windows.Forms.ComboBox comboBoxRawDataChannelLabel;
        private System.Windows.Forms.GroupBox groupBoxTriggerSource;
        private System.Windows.Forms.ComboBox comboBoxTriggerChannel;
        private System.Windows.Forms.Label labelTriggerChannel;
        private System.Windows.Forms.ComboBox comboBoxTriggerType;
        private System.Windows.Forms.Label labelTriggerSourceType;
        private System.Windows.Forms.GroupBox groupBoxInterval;
        private System.Windows.Forms.Label labelDurationPostUnit;
        private System.Windows.Forms.Label labelDurationPreUnit;
        private System.Windows.Forms.NumericUpDown nudPostTrigger;
        private System.Windows.Forms.NumericUpDown nudPreTrigger;
        private System.Windows.Forms.Label labelAveragerStart;
        private System.Windows.Forms.Label labelAveragerPost;
        private System.Windows.Forms.GroupBox groupBoxActive;
        private System.Windows.Forms.CheckBox checkBoxEnabled;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
