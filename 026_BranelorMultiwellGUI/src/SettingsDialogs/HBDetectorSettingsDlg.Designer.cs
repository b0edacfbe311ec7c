namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class HBDetectorSettingsDlg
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
            this.components = new System.ComponentModel.Container();
            this.labelThreshold = new System.Windows.Forms.Label();
            this.groupBoxThreshold = new System.Windows.Forms.GroupBox();
            this.labelMaxRiseTimeUnit = new System.Windows.Forms.Label();
            this.labelMinRiseTimeUnit = new System.Windows.Forms.Label();
            this.labelDurationUnit = new System.Windows.Forms.Label();
            this.labelThresholdUnit = new System.Windows.Forms.Label();
            this.nudMaxRiseTime = new System.Windows.Forms.NumericUpDown();
            this.nudMinRiseTime = new System.Windows.Forms.NumericUpDown();
            this.nudDuration = new System.Windows.Forms.NumericUpDown();
            this.nudThreshold = new System.Windows.Forms.NumericUpDown();
            this.radioButtonSignalDefinedThreshold = new System.Windows.Forms.RadioButton();
            this.radioButtonUserDefinedThreshold = new System.Windows.Forms.RadioButton();
            this.labelMaxRiseTime = new System.Windows.Forms.Label();
            this.labelMinRiseTime = new System.Windows.Forms.Label();
            this.labelDuration = new System.Windows.Forms.Label();
            this.groupBoxTiming = new System.Windows.Forms.GroupBox();
            this.labelDeadTimeUnit = new System.Windows.Forms.Label();
            this.labelSearchIntervalUnit = new System.Windows.Forms.Label();
            this.nudDeadTime = new System.Windows.Forms.NumericUpDown();
            this.nudSearchInterval = new System.Windows.Forms.NumericUpDown();
            this.radioButtonGlobalMinMax = new System.Windows.Forms.RadioButton();
            this.radioButtonLocalMinMax = new System.Windows.Forms.RadioButton();
            this.labelDeadTime = new System.Windows.Forms.Label();
            this.labelSearchInterval = new System.Windows.Forms.Label();
            this.groupBoxReporting = new System.Windows.Forms.GroupBox();
            this.comboBoxTimeStampType = new System.Windows.Forms.ComboBox();
            this.labelTimeStampType = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxThreshold.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMaxRiseTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinRiseTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDuration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudThreshold)).BeginInit();
            this.groupBoxTiming.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDeadTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSearchInterval)).BeginInit();
            this.groupBoxReporting.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelThreshold
            // 
            this.labelThreshold.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelThreshold.AutoSize = true;
            this.labelThreshold.Location = new System.Drawing.Point(102, 60);
            this.labelThreshold.Name = "labelThreshold";
            this.labelThreshold.Size = new System.Drawing.Size(57, 13);
            this.labelThreshold.TabIndex = 2;
            this.labelThreshold.Text = "Threshold:";
            this.toolTip.SetToolTip(this.labelThreshold, "Specify the detection threshold in physical units, e.g. -50 µV.");
            // 
            // groupBoxThreshold
            // 
            this.groupBoxThreshold.Controls.Add(this.labelMaxRiseTimeUnit);
            this.groupBoxThreshold.Controls.Add(this.labelMinRiseTimeUnit);
            this.groupBoxThreshold.Controls.Add(this.labelDurationUnit);
            this.groupBoxThreshold.Controls.Add(this.labelThresholdUnit);
            this.groupBoxThreshold.Controls.Add(this.nudMaxRiseTime);
            this.groupBoxThreshold.Controls.Add(this.nudMinRiseTime);
            this.groupBoxThreshold.Controls.Add(this.nudDuration);
            this.groupBoxThreshold.Controls.Add(this.nudThreshold);
            this.groupBoxThreshold.Controls.Add(this.radioButtonSignalDefinedThreshold);
            this.groupBoxThreshold.Controls.Add(this.radioButtonUserDefinedThreshold);
            this.groupBoxThreshold.Controls.Add(this.labelMaxRiseTime);
            this.groupBoxThreshold.Controls.Add(this.labelMinRiseTime);
            this.groupBoxThreshold.Controls.Add(this.labelThreshold);
            this.groupBoxThreshold.Controls.Add(this.labelDuration);
            this.groupBoxThreshold.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxThreshold.Location = new System.Drawing.Point(0, 0);
            this.groupBoxThreshold.Name = "groupBoxThreshold";
            this.groupBoxThreshold.Size = new System.Drawing.Size(305, 205);
            this.groupBoxThreshold.TabIndex = 5;
            this.groupBoxThreshold.TabStop = false;
            this.groupBoxThreshold.Text = "Detection Threshold";
            // 
            // labelMaxRiseTimeUnit
            // 
            this.labelMaxRiseTimeUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMaxRiseTimeUnit.AutoSize = true;
            this.labelMaxRiseTimeUnit.Location = new System.Drawing.Point(274, 160);
            this.labelMaxRiseTimeUnit.Name = "labelMaxRiseTimeUnit";
            this.labelMaxRiseTimeUnit.Size = new System.Drawing.Size(18, 13);
            this.labelMaxRiseTimeUnit.TabIndex = 16;
            this.labelMaxRiseTimeUnit.Text = "µs";
            // 
            // labelMinRiseTimeUnit
            // 
            this.labelMinRiseTimeUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMinRiseTimeUnit.AutoSize = true;
            this.labelMinRiseTimeUnit.Location = new System.Drawing.Point(274, 127);
            this.labelMinRiseTimeUnit.Name = "labelMinRiseTimeUnit";
            this.labelMinRiseTimeUnit.Size = new System.Drawing.Size(18, 13);
            this.labelMinRiseTimeUnit.TabIndex = 15;
            this.labelMinRiseTimeUnit.Text = "µs";
            // 
            // labelDurationUnit
            // 
            this.labelDurationUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDurationUnit.AutoSize = true;
            this.labelDurationUnit.Location = new System.Drawing.Point(274, 94);
            this.labelDurationUnit.Name = "labelDurationUnit";
            this.labelDurationUnit.Size = new System.Drawing.Size(20, 13);
            this.labelDurationUnit.TabIndex = 14;
            this.labelDurationUnit.Text = "ms";
            this.labelDurationUnit.Visible = false;
            // 
            // labelThresholdUnit
            // 
            this.labelThresholdUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelThresholdUnit.AutoSize = true;
            this.labelThresholdUnit.Location = new System.Drawing.Point(274, 60);
            this.labelThresholdUnit.Name = "labelThresholdUnit";
            this.labelThresholdUnit.Size = new System.Drawing.Size(20, 13);
            this.labelThresholdUnit.TabIndex = 13;
            this.labelThresholdUnit.Text = "µV";
            // 
            // nudMaxRiseTime
            // 
            this.nudMaxRiseTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudMaxRiseTime.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            this.nudMaxRiseTime.Location = new System.Drawing.Point(179, 158);
            this.nudMaxRiseTime.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudMaxRiseTime.Name = "nudMaxRiseTime";
            this.nudMaxRiseTime.Size = new System.Drawing.Size(94, 20);
            this.nudMaxRiseTime.TabIndex = 12;
            this.toolTip.SetToolTip(this.nudMaxRiseTime, "Specify the maximum amount of time allowed for the signal");
            this.nudMaxRiseTime.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudMaxRiseTime.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudMaxRiseTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudMinRiseTime
            // 
            this.nudMinRiseTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudMinRiseTime.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            this.nudMinRiseTime.Location = new System.Drawing.Point(179, 125);
            this.nudMinRiseTime.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudMinRiseTime.Name = "nudMinRiseTime";
            this.nudMinRiseTime.Size = new System.Drawing.Size(94, 20);
            this.nudMinRiseTime.TabIndex = 11;
            this.toolTip.SetToolTip(this.nudMinRiseTime, "Specify the minimum amount of time allowed for the signal");
            this.nudMinRiseTime.Value = new decimal(new int[] { 100, 0, 0, 0 });
            this.nudMinRiseTime.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudMinRiseTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudDuration
            // 
            this.nudDuration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudDuration.Location = new System.Drawing.Point(179, 92);
            this.nudDuration.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudDuration.Name = "nudDuration";
            this.nudDuration.Size = new System.Drawing.Size(94, 20);
            this.nudDuration.TabIndex = 10;
            this.toolTip.SetToolTip(this.nudDuration, "The amount of time of the signal used to get \r\nan estimate of the standard deviation, e.g. 500 ms.\r\n");
            this.nudDuration.Value = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudDuration.Visible = false;
            this.nudDuration.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudDuration.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudThreshold
            // 
            this.nudThreshold.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudThreshold.Location = new System.Drawing.Point(179, 58);
            this.nudThreshold.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudThreshold.Minimum = new decimal(new int[] { 10000, 0, 0, -2147483648 });
            this.nudThreshold.Name = "nudThreshold";
            this.nudThreshold.Size = new System.Drawing.Size(94, 20);
            this.nudThreshold.TabIndex = 9;
            this.toolTip.SetToolTip(this.nudThreshold, "Specify the detection threshold in physical units, e.g. -50 µV.");
            this.nudThreshold.Value = new decimal(new int[] { 50, 0, 0, -2147483648 });
            this.nudThreshold.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudThreshold.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // radioButtonSignalDefinedThreshold
            // 
            this.radioButtonSignalDefinedThreshold.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonSignalDefinedThreshold.AutoSize = true;
            this.radioButtonSignalDefinedThreshold.Location = new System.Drawing.Point(185, 30);
            this.radioButtonSignalDefinedThreshold.Name = "radioButtonSignalDefinedThreshold";
            this.radioButtonSignalDefinedThreshold.Size = new System.Drawing.Size(92, 17);
            this.radioButtonSignalDefinedThreshold.TabIndex = 1;
            this.radioButtonSignalDefinedThreshold.Text = "Signal-defined";
            this.toolTip.SetToolTip(this.radioButtonSignalDefinedThreshold, "The detection threshold is computed as a multiple of the\r\nstandard deviation of the signal.");
            this.radioButtonSignalDefinedThreshold.UseVisualStyleBackColor = true;
            this.radioButtonSignalDefinedThreshold.CheckedChanged += new System.EventHandler(this.OnRadioButtonUserDefinedThresholdCheckedChanged);
            // 
            // radioButtonUserDefinedThreshold
            // 
            this.radioButtonUserDefinedThreshold.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonUserDefinedThreshold.AutoSize = true;
            this.radioButtonUserDefinedThreshold.Checked = true;
            this.radioButtonUserDefinedThreshold.Location = new System.Drawing.Point(88, 30);
            this.radioButtonUserDefinedThreshold.Name = "radioButtonUserDefinedThreshold";
            this.radioButtonUserDefinedThreshold.Size = new System.Drawing.Size(85, 17);
            this.radioButtonUserDefinedThreshold.TabIndex = 0;
            this.radioButtonUserDefinedThreshold.TabStop = true;
            this.radioButtonUserDefinedThreshold.Text = "User-defined";
            this.toolTip.SetToolTip(this.radioButtonUserDefinedThreshold, "Specify the amplitude threshold for a heartbeat directly\r\nin physical units.");
            this.radioButtonUserDefinedThreshold.UseVisualStyleBackColor = true;
            this.radioButtonUserDefinedThreshold.CheckedChanged += new System.EventHandler(this.OnRadioButtonUserDefinedThresholdCheckedChanged);
            // 
            // labelMaxRiseTime
            // 
            this.labelMaxRiseTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMaxRiseTime.AutoSize = true;
            this.labelMaxRiseTime.Location = new System.Drawing.Point(55, 160);
            this.labelMaxRiseTime.Name = "labelMaxRiseTime";
            this.labelMaxRiseTime.Size = new System.Drawing.Size(104, 13);
            this.labelMaxRiseTime.TabIndex = 8;
            this.labelMaxRiseTime.Text = "Maximum Rise Time:";
            this.toolTip.SetToolTip(this.labelMaxRiseTime, "Specify the maximum amount of time allowed for the signal\r\nto exceed the detection threshold, e.g. 1 ms.\r\n");
            // 
            // labelMinRiseTime
            // 
            this.labelMinRiseTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMinRiseTime.AutoSize = true;
            this.labelMinRiseTime.Location = new System.Drawing.Point(58, 127);
            this.labelMinRiseTime.Name = "labelMinRiseTime";
            this.labelMinRiseTime.Size = new System.Drawing.Size(101, 13);
            this.labelMinRiseTime.TabIndex = 6;
            this.labelMinRiseTime.Text = "Minimum Rise Time:";
            this.toolTip.SetToolTip(this.labelMinRiseTime, "Specify the minimum amount of time allowed for the signal\r\nto reach a point where it exceeds the detection threshold, e.g. 100 µs.");
            // 
            // labelDuration
            // 
            this.labelDuration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDuration.AutoSize = true;
            this.labelDuration.Location = new System.Drawing.Point(40, 94);
            this.labelDuration.Name = "labelDuration";
            this.labelDuration.Size = new System.Drawing.Size(119, 13);
            this.labelDuration.TabIndex = 4;
            this.labelDuration.Text = "SD Estimation Duration:";
            this.toolTip.SetToolTip(this.labelDuration, "The amount of time of the signal used to get \r\nan estimate of the standard deviation, e.g. 500 ms.");
            this.labelDuration.Visible = false;
            // 
            // groupBoxTiming
            // 
            this.groupBoxTiming.Controls.Add(this.labelDeadTimeUnit);
            this.groupBoxTiming.Controls.Add(this.labelSearchIntervalUnit);
            this.groupBoxTiming.Controls.Add(this.nudDeadTime);
            this.groupBoxTiming.Controls.Add(this.nudSearchInterval);
            this.groupBoxTiming.Controls.Add(this.radioButtonGlobalMinMax);
            this.groupBoxTiming.Controls.Add(this.radioButtonLocalMinMax);
            this.groupBoxTiming.Controls.Add(this.labelDeadTime);
            this.groupBoxTiming.Controls.Add(this.labelSearchInterval);
            this.groupBoxTiming.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxTiming.Location = new System.Drawing.Point(0, 205);
            this.groupBoxTiming.Name = "groupBoxTiming";
            this.groupBoxTiming.Size = new System.Drawing.Size(305, 139);
            this.groupBoxTiming.TabIndex = 6;
            this.groupBoxTiming.TabStop = false;
            this.groupBoxTiming.Text = "Detection Timing";
            // 
            // labelDeadTimeUnit
            // 
            this.labelDeadTimeUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDeadTimeUnit.AutoSize = true;
            this.labelDeadTimeUnit.Location = new System.Drawing.Point(274, 98);
            this.labelDeadTimeUnit.Name = "labelDeadTimeUnit";
            this.labelDeadTimeUnit.Size = new System.Drawing.Size(20, 13);
            this.labelDeadTimeUnit.TabIndex = 18;
            this.labelDeadTimeUnit.Text = "ms";
            // 
            // labelSearchIntervalUnit
            // 
            this.labelSearchIntervalUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSearchIntervalUnit.AutoSize = true;
            this.labelSearchIntervalUnit.Location = new System.Drawing.Point(274, 65);
            this.labelSearchIntervalUnit.Name = "labelSearchIntervalUnit";
            this.labelSearchIntervalUnit.Size = new System.Drawing.Size(20, 13);
            this.labelSearchIntervalUnit.TabIndex = 17;
            this.labelSearchIntervalUnit.Text = "ms";
            // 
            // nudDeadTime
            // 
            this.nudDeadTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudDeadTime.Location = new System.Drawing.Point(179, 96);
            this.nudDeadTime.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudDeadTime.Name = "nudDeadTime";
            this.nudDeadTime.Size = new System.Drawing.Size(94, 20);
            this.nudDeadTime.TabIndex = 16;
            this.toolTip.SetToolTip(this.nudDeadTime, "Amount of time after a detected heartbeat where\r\nno detection is performed, e.g. 200 ms.\r\n");
            this.nudDeadTime.Value = new decimal(new int[] { 20, 0, 0, 0 });
            this.nudDeadTime.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudDeadTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudSearchInterval
            // 
            this.nudSearchInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudSearchInterval.Location = new System.Drawing.Point(179, 63);
            this.nudSearchInterval.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudSearchInterval.Name = "nudSearchInterval";
            this.nudSearchInterval.Size = new System.Drawing.Size(94, 20);
            this.nudSearchInterval.TabIndex = 15;
            this.toolTip.SetToolTip(this.nudSearchInterval, "Amount of time before and after the current time point to\r\nsearch for minima and maxima, e.g. 10 ms.");
            this.nudSearchInterval.Value = new decimal(new int[] { 20, 0, 0, 0 });
            this.nudSearchInterval.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudSearchInterval.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // radioButtonGlobalMinMax
            // 
            this.radioButtonGlobalMinMax.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonGlobalMinMax.AutoSize = true;
            this.radioButtonGlobalMinMax.Location = new System.Drawing.Point(185, 29);
            this.radioButtonGlobalMinMax.Name = "radioButtonGlobalMinMax";
            this.radioButtonGlobalMinMax.Size = new System.Drawing.Size(98, 17);
            this.radioButtonGlobalMinMax.TabIndex = 14;
            this.radioButtonGlobalMinMax.Text = "Global min/max";
            this.toolTip.SetToolTip(this.radioButtonGlobalMinMax, "Minima and maxima can happen in any sequence\r\nthroughout the search interval.");
            this.radioButtonGlobalMinMax.UseVisualStyleBackColor = true;
            this.radioButtonGlobalMinMax.CheckedChanged += new System.EventHandler(this.OnRadioButtonLocalMinMaxCheckedChanged);
            // 
            // radioButtonLocalMinMax
            // 
            this.radioButtonLocalMinMax.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonLocalMinMax.AutoSize = true;
            this.radioButtonLocalMinMax.Checked = true;
            this.radioButtonLocalMinMax.Location = new System.Drawing.Point(88, 29);
            this.radioButtonLocalMinMax.Name = "radioButtonLocalMinMax";
            this.radioButtonLocalMinMax.Size = new System.Drawing.Size(94, 17);
            this.radioButtonLocalMinMax.TabIndex = 13;
            this.radioButtonLocalMinMax.TabStop = true;
            this.radioButtonLocalMinMax.Text = "Local min/max";
            this.toolTip.SetToolTip(this.radioButtonLocalMinMax, "The minimum is expected to occur before the detection point\r\nand the maximum after the detection point.");
            this.radioButtonLocalMinMax.UseVisualStyleBackColor = true;
            this.radioButtonLocalMinMax.CheckedChanged += new System.EventHandler(this.OnRadioButtonLocalMinMaxCheckedChanged);
            // 
            // labelDeadTime
            // 
            this.labelDeadTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDeadTime.AutoSize = true;
            this.labelDeadTime.Location = new System.Drawing.Point(97, 98);
            this.labelDeadTime.Name = "labelDeadTime";
            this.labelDeadTime.Size = new System.Drawing.Size(62, 13);
            this.labelDeadTime.TabIndex = 14;
            this.labelDeadTime.Text = "Dead Time:";
            this.toolTip.SetToolTip(this.labelDeadTime, "Amount of time after a detected heartbeat where\r\nno detection is performed, e.g. 200 ms.");
            // 
            // labelSearchInterval
            // 
            this.labelSearchInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSearchInterval.AutoSize = true;
            this.labelSearchInterval.Location = new System.Drawing.Point(77, 65);
            this.labelSearchInterval.Name = "labelSearchInterval";
            this.labelSearchInterval.Size = new System.Drawing.Size(82, 13);
            this.labelSearchInterval.TabIndex = 12;
            this.labelSearchInterval.Text = "Search Interval:";
            this.toolTip.SetToolTip(this.labelSearchInterval, "Amount of time before and after the current time point to\r\nsearch for minima and maxima, e.g. 10 ms.");
            // 
            // groupBoxReporting
            // 
            this.groupBoxReporting.Controls.Add(this.comboBoxTimeStampType);
            this.groupBoxReporting.Controls.Add(this.labelTimeStampType);
            this.groupBoxReporting.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxReporting.Location = new System.Drawing.Point(0, 344);
            this.groupBoxReporting.Name = "groupBoxReporting";
            this.groupBoxReporting.Size = new System.Drawing.Size(305, 79);
            this.groupBoxReporting.TabIndex = 7;
            this.groupBoxReporting.TabStop = false;
            this.groupBoxReporting.Text = "Reporting";
            // 
            // comboBoxTimeStampType
            // 
            this.comboBoxTimeStampType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxTimeStampType.FormattingEnabled = true;
            this.comboBoxTimeStampType.Items.AddRange(new object[] {
            "Minimum",
            "Maximum",
            "Maximum Slope"});
            this.comboBoxTimeStampType.Location = new System.Drawing.Point(179, 30);
            this.comboBoxTimeStampType.Name = "comboBoxTimeStampType";
            this.comboBoxTimeStampType.Size = new System.Drawing.Size(118, 21);
            this.comboBoxTimeStampType.TabIndex = 18;
            this.comboBoxTimeStampType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolTip.SetToolTip(this.comboBoxTimeStampType, "Selects which timestamp is reported back to the application:\r\nThe timestamp of the minimum or the maximum of the Na-peak\r\nor the point of the maximum slope.\r\n");
            this.comboBoxTimeStampType.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxTimeStampTypeSelectedIndexChanged);
            // 
            // labelTimeStampType
            // 
            this.labelTimeStampType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTimeStampType.AutoSize = true;
            this.labelTimeStampType.Location = new System.Drawing.Point(66, 33);
            this.labelTimeStampType.Name = "labelTimeStampType";
            this.labelTimeStampType.Size = new System.Drawing.Size(93, 13);
            this.labelTimeStampType.TabIndex = 16;
            this.labelTimeStampType.Text = "Timestamp Type:";
            this.toolTip.SetToolTip(this.labelTimeStampType, "Selects which timestamp is reported back to the application:\r\nThe timestamp of the minimum or the maximum of the Na-peak\r\nor the point of the maximum slope.");
            // 
            // HBDetectorSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxReporting);
            this.Controls.Add(this.groupBoxTiming);
            this.Controls.Add(this.groupBoxThreshold);
            this.Name = "HBDetectorSettingsDlg";
            this.Size = new System.Drawing.Size(305, 423);
            this.groupBoxThreshold.ResumeLayout(false);
            this.groupBoxThreshold.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMaxRiseTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinRiseTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDuration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudThreshold)).EndInit();
            this.groupBoxTiming.ResumeLayout(false);
            this.groupBoxTiming.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDeadTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSearchInterval)).EndInit();
            this.groupBoxReporting.ResumeLayout(false);
            this.groupBoxReporting.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label labelThreshold;
        private System.Windows.Forms.GroupBox groupBoxThreshold;
        private System.Windows.Forms.Label labelMaxRiseTime;
        private System.Windows.Forms.Label labelMinRiseTime;
        private System.Windows.Forms.Label labelDuration;
        private System.Windows.Forms.GroupBox groupBoxTiming;
        private System.Windows.Forms.Label labelDeadTime;
        private System.Windows.Forms.Label labelSearchInterval;
        private System.Windows.Forms.GroupBox groupBoxReporting;
        private System.Windows.Forms.ComboBox comboBoxTimeStampType;
        private System.Windows.Forms.Label labelTimeStampType;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.RadioButton radioButtonSignalDefinedThreshold;
        private System.Windows.Forms.RadioButton radioButtonUserDefinedThreshold;
        private System.Windows.Forms.RadioButton radioButtonGlobalMinMax;
        private System.Windows.Forms.RadioButton radioButtonLocalMinMax;
        private System.Windows.Forms.NumericUpDown nudMaxRiseTime;
        private System.Windows.Forms.NumericUpDown nudMinRiseTime;
        private System.Windows.Forms.NumericUpDown nudDuration;
        private System.Windows.Forms.NumericUpDown nudThreshold;
        private System.Windows.Forms.NumericUpDown nudDeadTime;
        private System.Windows.Forms.NumericUpDown nudSearchInterval;
        private System.Windows.Forms.Label labelMaxRiseTimeUnit;
        private System.Windows.Forms.Label labelMinRiseTimeUnit;
        private System.Windows.Forms.Label labelDurationUnit;
        private System.Windows.Forms.Label labelThresholdUnit;
        private System.Windows.Forms.Label labelDeadTimeUnit;
        private System.Windows.Forms.Label labelSearchIntervalUnit;
    }
}
