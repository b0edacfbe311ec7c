namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class DataSourceConfigDlg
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
            this.groupBoxDataSource = new System.Windows.Forms.GroupBox();
            this.labelHz = new System.Windows.Forms.Label();
            this.cbSamplingRate = new System.Windows.Forms.ComboBox();
            this.labelSamplingRate = new System.Windows.Forms.Label();
            this.cbWakeUpModeEnabled = new System.Windows.Forms.CheckBox();
            this.groupBoxFilter = new System.Windows.Forms.GroupBox();
            this.LPPermanent = new System.Windows.Forms.Button();
            this.HPPermanent = new System.Windows.Forms.Button();
            this.cbLPOrder = new System.Windows.Forms.ComboBox();
            this.cbLPFreq = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cbHPOrder = new System.Windows.Forms.ComboBox();
            this.cbHPFreq = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBoxPlateOffset = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.nudMovementOffset = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxDataSource.SuspendLayout();
            this.groupBoxFilter.SuspendLayout();
            this.groupBoxPlateOffset.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMovementOffset)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxDataSource
            // 
            this.groupBoxDataSource.Controls.Add(this.cbWakeUpModeEnabled);
            this.groupBoxDataSource.Controls.Add(this.labelHz);
            this.groupBoxDataSource.Controls.Add(this.cbSamplingRate);
            this.groupBoxDataSource.Controls.Add(this.labelSamplingRate);
            this.groupBoxDataSource.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxDataSource.Location = new System.Drawing.Point(0, 0);
            this.groupBoxDataSource.Name = "groupBoxDataSource";
            this.groupBoxDataSource.Size = new System.Drawing.Size(436, 103);
            this.groupBoxDataSource.TabIndex = 2;
            this.groupBoxDataSource.TabStop = false;
            this.groupBoxDataSource.Text = "Data Source";
            // 
            // labelHz
            // 
            this.labelHz.AutoSize = true;
            this.labelHz.Location = new System.Drawing.Point(251, 50);
            this.labelHz.Name = "labelHz";
            this.labelHz.Size = new System.Drawing.Size(20, 13);
            this.labelHz.TabIndex = 2;
            this.labelHz.Text = "Hz";
            // 
            // cbSamplingRate
            // 
            this.cbSamplingRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSamplingRate.FormattingEnabled = true;
            this.cbSamplingRate.Items.AddRange(new object[] {
            "1000",
            "5000",
            "10000",
            "20000",
            "25000",
            "40000",
            "50000"});
            this.cbSamplingRate.Location = new System.Drawing.Point(124, 47);
            this.cbSamplingRate.Name = "cbSamplingRate";
            this.cbSamplingRate.Size = new System.Drawing.Size(121, 21);
            this.cbSamplingRate.TabIndex = 1;
            this.toolTip1.SetToolTip(this.cbSamplingRate, "Select Sampling Rate in Hz");
            // 
            // labelSamplingRate
            // 
            this.labelSamplingRate.AutoSize = true;
            this.labelSamplingRate.Location = new System.Drawing.Point(27, 50);
            this.labelSamplingRate.Name = "labelSamplingRate";
            this.labelSamplingRate.Size = new System.Drawing.Size(79, 13);
            this.labelSamplingRate.TabIndex = 0;
            this.labelSamplingRate.Text = "Sampling Rate:";
            // 
            // cbWakeUpModeEnabled
            // 
            this.cbWakeUpModeEnabled.AutoSize = true;
            this.cbWakeUpModeEnabled.Checked = false;
            this.cbWakeUpModeEnabled.CheckState = System.Windows.Forms.CheckState.Unchecked;
            this.cbWakeUpModeEnabled.Location = new System.Drawing.Point(124, 77);
            this.cbWakeUpModeEnabled.Name = "cbPowerStateAtStartup";
            this.cbWakeUpModeEnabled.Size = new System.Drawing.Size(236, 17);
            this.cbWakeUpModeEnabled.TabIndex = 3;
            this.cbWakeUpModeEnabled.Text = "Enable Wake-Up Mode";
            this.cbWakeUpModeEnabled.UseVisualStyleBackColor = true;
            this.cbWakeUpModeEnabled.Visible = false;
            this.toolTip1.SetToolTip(this.cbWakeUpModeEnabled, "If checked, the headstage powers on only when needed with required warm-up phase.\r\nIf unchecked, the headstage is always enabled.");
            this.cbWakeUpModeEnabled.CheckedChanged += new System.EventHandler(this.OnCheckBoxPowerStateAtStartup);
            // 
            // groupBoxFilter
            // 
            this.groupBoxFilter.Controls.Add(this.LPPermanent);
            this.groupBoxFilter.Controls.Add(this.HPPermanent);
            this.groupBoxFilter.Controls.Add(this.cbLPOrder);
            this.groupBoxFilter.Controls.Add(this.cbLPFreq);
            this.groupBoxFilter.Controls.Add(this.label4);
            this.groupBoxFilter.Controls.Add(this.cbHPOrder);
            this.groupBoxFilter.Controls.Add(this.cbHPFreq);
            this.groupBoxFilter.Controls.Add(this.label1);
            this.groupBoxFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxFilter.Location = new System.Drawing.Point(0, 103);
            this.groupBoxFilter.Name = "groupBoxFilter";
            this.groupBoxFilter.Size = new System.Drawing.Size(436, 108);
            this.groupBoxFilter.TabIndex = 3;
            this.groupBoxFilter.TabStop = false;
            this.groupBoxFilter.Text = "Filter Settings";
            // 
            // LPPermanent
            // 
            this.LPPermanent.Location = new System.Drawing.Point(301, 69);
            this.LPPermanent.Name = "LPPermanent";
            this.LPPermanent.Size = new System.Drawing.Size(111, 23);
            this.LPPermanent.TabIndex = 24;
            this.LPPermanent.Text = "Make Permanent";
            this.toolTip1.SetToolTip(this.LPPermanent, "Make the selected low-pass filter permanent. This filter will stay active even if the device is rebooted");
            this.LPPermanent.UseVisualStyleBackColor = true;
            this.LPPermanent.Click += new System.EventHandler(this.OnLpPermanentClick);
            // 
            // HPPermanent
            // 
            this.HPPermanent.Location = new System.Drawing.Point(301, 33);
            this.HPPermanent.Name = "HPPermanent";
            this.HPPermanent.Size = new System.Drawing.Size(111, 23);
            this.HPPermanent.TabIndex = 23;
            this.HPPermanent.Text = "Make Permanent";
            this.toolTip1.SetToolTip(this.HPPermanent, "Make the selected high-pass filter permanent. This filter will stay active even if the device is rebooted");
            this.HPPermanent.UseVisualStyleBackColor = true;
            this.HPPermanent.Click += new System.EventHandler(this.OnHpPermanentClick);
            // 
            // cbLPOrder
            // 
            this.cbLPOrder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLPOrder.FormattingEnabled = true;
            this.cbLPOrder.Items.AddRange(new object[] {
            "1. order",
            "2. order",
            "3. order",
            "4. order"});
            this.cbLPOrder.Location = new System.Drawing.Point(124, 71);
            this.cbLPOrder.Name = "cbLPOrder";
            this.cbLPOrder.Size = new System.Drawing.Size(65, 21);
            this.cbLPOrder.TabIndex = 22;
            this.toolTip1.SetToolTip(this.cbLPOrder, "Select the low-pass filter order");
            this.cbLPOrder.SelectedIndexChanged += new System.EventHandler(this.OnCbLpOrderSelectedIndexChanged);
            // 
            // cbLPFreq
            // 
            this.cbLPFreq.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLPFreq.FormattingEnabled = true;
            this.cbLPFreq.Location = new System.Drawing.Point(204, 71);
            this.cbLPFreq.Name = "cbLPFreq";
            this.cbLPFreq.Size = new System.Drawing.Size(76, 21);
            this.cbLPFreq.TabIndex = 21;
            this.toolTip1.SetToolTip(this.cbLPFreq, "Select the low-pass filter cutoff frequency");
            this.cbLPFreq.SelectedIndexChanged += new System.EventHandler(this.OnCbLpFreqSelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(28, 74);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(81, 13);
            this.label4.TabIndex = 20;
            this.label4.Text = "Low-Pass Filter:";
            // 
            // cbHPOrder
            // 
            this.cbHPOrder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHPOrder.FormattingEnabled = true;
            this.cbHPOrder.Items.AddRange(new object[] {
            "1. order",
            "2. order"});
            this.cbHPOrder.Location = new System.Drawing.Point(124, 35);
            this.cbHPOrder.Name = "cbHPOrder";
            this.cbHPOrder.Size = new System.Drawing.Size(65, 21);
            this.cbHPOrder.TabIndex = 19;
            this.toolTip1.SetToolTip(this.cbHPOrder, "Select the high-pass filter order");
            this.cbHPOrder.SelectedIndexChanged += new System.EventHandler(this.OnCbHpOrderSelectedIndexChanged);
            // 
            // cbHPFreq
            // 
            this.cbHPFreq.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHPFreq.FormattingEnabled = true;
            this.cbHPFreq.Location = new System.Drawing.Point(204, 35);
            this.cbHPFreq.Name = "cbHPFreq";
            this.cbHPFreq.Size = new System.Drawing.Size(76, 21);
            this.cbHPFreq.TabIndex = 18;
            this.toolTip1.SetToolTip(this.cbHPFreq, "Select the high-pass filter cutoff frequency");
            this.cbHPFreq.SelectedIndexChanged += new System.EventHandler(this.OnCbHpFreqSelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(28, 38);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(83, 13);
            this.label1.TabIndex = 17;
            this.label1.Text = "High-Pass Filter:";
            // 
            // groupBoxPlateOffset
            // 
            this.groupBoxPlateOffset.Controls.Add(this.label3);
            this.groupBoxPlateOffset.Controls.Add(this.nudMovementOffset);
            this.groupBoxPlateOffset.Controls.Add(this.label2);
            this.groupBoxPlateOffset.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxPlateOffset.Location = new System.Drawing.Point(0, 311);
            this.groupBoxPlateOffset.Name = "groupBoxPlateOffset";
            this.groupBoxPlateOffset.Size = new System.Drawing.Size(436, 53);
            this.groupBoxPlateOffset.TabIndex = 4;
            this.groupBoxPlateOffset.TabStop = false;
            this.groupBoxPlateOffset.Text = "Plate Movement ";
            this.groupBoxPlateOffset.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(191, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(21, 13);
            this.label3.TabIndex = 27;
            this.label3.Text = "µm";
            // 
            // nudMovementOffset
            // 
            this.nudMovementOffset.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudMovementOffset.Location = new System.Drawing.Point(124, 25);
            this.nudMovementOffset.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudMovementOffset.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.nudMovementOffset.Name = "nudMovementOffset";
            this.nudMovementOffset.Size = new System.Drawing.Size(65, 20);
            this.nudMovementOffset.TabIndex = 26;
            this.toolTip1.SetToolTip(this.nudMovementOffset, "Set an offset for the plate insertion movement. A positive offset will reduce the moved distance, a negative offset will increase it");
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(68, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 25;
            this.label2.Text = "Offset:";
            // 
            // DataSourceConfigDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxPlateOffset);
            this.Controls.Add(this.groupBoxFilter);
            this.Controls.Add(this.groupBoxDataSource);
            this.Name = "DataSourceConfigDlg";
            this.Size = new System.Drawing.Size(436, 364);
            this.groupBoxDataSource.ResumeLayout(false);
            this.groupBoxDataSource.PerformLayout();
            this.groupBoxFilter.ResumeLayout(false);
            this.groupBoxFilter.PerformLayout();
            this.groupBoxPlateOffset.ResumeLayout(false);
            this.groupBoxPlateOffset.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMovementOffset)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxDataSource;
        private System.Windows.Forms.Label labelHz;
        private System.Windows.Forms.ComboBox cbSamplingRate;
        private System.Windows.Forms.Label labelSamplingRate;
        private System.Windows.Forms.GroupBox groupBoxFilter;
        private System.Windows.Forms.Button LPPermanent;
        private System.Windows.Forms.Button HPPermanent;
        private System.Windows.Forms.ComboBox cbLPOrder;
        private System.Windows.Forms.ComboBox cbLPFreq;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cbHPOrder;
        private System.Windows.Forms.ComboBox cbHPFreq;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.GroupBox groupBoxPlateOffset;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown nudMovementOffset;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox cbWakeUpModeEnabled;
    }
}
