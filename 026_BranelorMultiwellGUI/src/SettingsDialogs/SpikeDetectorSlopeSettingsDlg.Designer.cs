using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class SpikeDetectorSlopeSettingsDlg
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
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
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
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxDetection = new System.Windows.Forms.GroupBox();
            this.labelBaselineUnit = new System.Windows.Forms.Label();
            this.nudBaseline = new System.Windows.Forms.NumericUpDown();
            this.labelBaseline = new System.Windows.Forms.Label();
            this.labelDeadTime = new System.Windows.Forms.Label();
            this.labelDeadTimeUnit = new System.Windows.Forms.Label();
            this.nudDeadTime = new System.Windows.Forms.NumericUpDown();
            this.labelThresholdUnit = new System.Windows.Forms.Label();
            this.nudThreshold = new System.Windows.Forms.NumericUpDown();
            this.labelThreshold = new System.Windows.Forms.Label();
            this.radioButtonSignal = new System.Windows.Forms.RadioButton();
            this.radioButtonFixed = new System.Windows.Forms.RadioButton();
            this.labelMaxRiseTime = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.nudMaxRiseTime = new System.Windows.Forms.NumericUpDown();
            this.labelMinRiseTime = new System.Windows.Forms.Label();
            this.labelMinRiseTimUnit = new System.Windows.Forms.Label();
            this.nudMinRiseTime = new System.Windows.Forms.NumericUpDown();
            this.groupBoxCutout = new System.Windows.Forms.GroupBox();
            this.labelPostTrigger = new System.Windows.Forms.Label();
            this.labelPostUnit = new System.Windows.Forms.Label();
            this.nudPostTrigger = new System.Windows.Forms.NumericUpDown();
            this.labelPreTrigger = new System.Windows.Forms.Label();
            this.labelPreUnit = new System.Windows.Forms.Label();
            this.nudPreTrigger = new System.Windows.Forms.NumericUpDown();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel.SuspendLayout();
            this.groupBoxDetection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudBaseline)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDeadTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudThreshold)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMaxRiseTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinRiseTime)).BeginInit();
            this.groupBoxCutout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPostTrigger)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPreTrigger)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.groupBoxDetection, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.groupBoxCutout, 0, 1);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 70F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(420, 450);
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // groupBoxDetection
            // 
            this.groupBoxDetection.Controls.Add(this.labelBaselineUnit);
            this.groupBoxDetection.Controls.Add(this.nudBaseline);
            this.groupBoxDetection.Controls.Add(this.labelBaseline);
            this.groupBoxDetection.Controls.Add(this.labelDeadTime);
            this.groupBoxDetection.Controls.Add(this.labelDeadTimeUnit);
            this.groupBoxDetection.Controls.Add(this.nudDeadTime);
            this.groupBoxDetection.Controls.Add(this.labelThresholdUnit);
            this.groupBoxDetection.Controls.Add(this.nudThreshold);
            this.groupBoxDetection.Controls.Add(this.labelThreshold);
            this.groupBoxDetection.Controls.Add(this.radioButtonSignal);
            this.groupBoxDetection.Controls.Add(this.radioButtonFixed);
            this.groupBoxDetection.Controls.Add(this.labelMaxRiseTime);
            this.groupBoxDetection.Controls.Add(this.label6);
            this.groupBoxDetection.Controls.Add(this.nudMaxRiseTime);
            this.groupBoxDetection.Controls.Add(this.labelMinRiseTime);
            this.groupBoxDetection.Controls.Add(this.labelMinRiseTimUnit);
            this.groupBoxDetection.Controls.Add(this.nudMinRiseTime);
            this.groupBoxDetection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxDetection.Location = new System.Drawing.Point(4, 4);
            this.groupBoxDetection.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.groupBoxDetection.Name = "groupBoxDetection";
            this.groupBoxDetection.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.groupBoxDetection.Size = new System.Drawing.Size(412, 307);
            this.groupBoxDetection.TabIndex = 0;
            this.groupBoxDetection.TabStop = false;
            this.groupBoxDetection.Text = "Slope Detection";
            // 
            // labelBaselineUnit
            // 
            this.labelBaselineUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelBaselineUnit.AutoSize = true;
            this.labelBaselineUnit.Location = new System.Drawing.Point(339, 219);
            this.labelBaselineUnit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelBaselineUnit.Name = "labelBaselineUnit";
            this.labelBaselineUnit.Size = new System.Drawing.Size(26, 17);
            this.labelBaselineUnit.TabIndex = 37;
            this.labelBaselineUnit.Text = "ms";
            // 
            // nudBaseline
            // 
            this.nudBaseline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudBaseline.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudBaseline.Location = new System.Drawing.Point(224, 217);
            this.nudBaseline.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.nudBaseline.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudBaseline.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudBaseline.Name = "nudBaseline";
            this.nudBaseline.Size = new System.Drawing.Size(107, 22);
            this.nudBaseline.TabIndex = 36;
            this.nudBaseline.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudBaseline.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudBaseline.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelBaseline
            // 
            this.labelBaseline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelBaseline.AutoSize = true;
            this.labelBaseline.Location = new System.Drawing.Point(92, 219);
            this.labelBaseline.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelBaseline.Name = "labelBaseline";
            this.labelBaseline.Size = new System.Drawing.Size(128, 17);
            this.labelBaseline.TabIndex = 35;
            this.labelBaseline.Text = "Baseline Duration: ";
            // 
            // labelDeadTime
            // 
            this.labelDeadTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDeadTime.AutoSize = true;
            this.labelDeadTime.Location = new System.Drawing.Point(133, 51);
            this.labelDeadTime.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDeadTime.Name = "labelDeadTime";
            this.labelDeadTime.Size = new System.Drawing.Size(81, 17);
            this.labelDeadTime.TabIndex = 34;
            this.labelDeadTime.Text = "Dead Time:";
            // 
            // labelDeadTimeUnit
            // 
            this.labelDeadTimeUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDeadTimeUnit.AutoSize = true;
            this.labelDeadTimeUnit.Location = new System.Drawing.Point(339, 51);
            this.labelDeadTimeUnit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDeadTimeUnit.Name = "labelDeadTimeUnit";
            this.labelDeadTimeUnit.Size = new System.Drawing.Size(23, 17);
            this.labelDeadTimeUnit.TabIndex = 33;
            this.labelDeadTimeUnit.Text = "µs";
            // 
            // nudDeadTime
            // 
            this.nudDeadTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudDeadTime.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudDeadTime.Location = new System.Drawing.Point(224, 48);
            this.nudDeadTime.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.nudDeadTime.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.nudDeadTime.Minimum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.nudDeadTime.Name = "nudDeadTime";
            this.nudDeadTime.Size = new System.Drawing.Size(107, 22);
            this.nudDeadTime.TabIndex = 32;
            this.toolTip.SetToolTip(this.nudDeadTime, "Amount of time after a detected spike where\r\nno further detection is performed");
            this.nudDeadTime.Value = new decimal(new int[] {
            3000,
            0,
            0,
            0});
            this.nudDeadTime.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudDeadTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelThresholdUnit
            // 
            this.labelThresholdUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelThresholdUnit.AutoSize = true;
            this.labelThresholdUnit.Location = new System.Drawing.Point(339, 251);
            this.labelThresholdUnit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelThresholdUnit.Name = "labelThresholdUnit";
            this.labelThresholdUnit.Size = new System.Drawing.Size(25, 17);
            this.labelThresholdUnit.TabIndex = 31;
            this.labelThresholdUnit.Text = "µV";
            // 
            // nudThreshold
            // 
            this.nudThreshold.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudThreshold.Location = new System.Drawing.Point(224, 249);
            this.nudThreshold.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.nudThreshold.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudThreshold.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.nudThreshold.Name = "nudThreshold";
            this.nudThreshold.Size = new System.Drawing.Size(107, 22);
            this.nudThreshold.TabIndex = 30;
            this.nudThreshold.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudThreshold.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudThreshold.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelThreshold
            // 
            this.labelThreshold.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelThreshold.AutoSize = true;
            this.labelThreshold.Location = new System.Drawing.Point(140, 251);
            this.labelThreshold.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelThreshold.Name = "labelThreshold";
            this.labelThreshold.Size = new System.Drawing.Size(76, 17);
            this.labelThreshold.TabIndex = 29;
            this.labelThreshold.Text = "Threshold:";
            // 
            // radioButtonSignal
            // 
            this.radioButtonSignal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonSignal.AutoSize = true;
            this.radioButtonSignal.Location = new System.Drawing.Point(228, 178);
            this.radioButtonSignal.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.radioButtonSignal.Name = "radioButtonSignal";
            this.radioButtonSignal.Size = new System.Drawing.Size(142, 21);
            this.radioButtonSignal.TabIndex = 28;
            this.radioButtonSignal.Text = "Signal Dependent";
            this.radioButtonSignal.UseVisualStyleBackColor = true;
            this.radioButtonSignal.CheckedChanged += new System.EventHandler(this.OnRadioButtonFixedCheckedChanged);
            // 
            // radioButtonFixed
            // 
            this.radioButtonFixed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonFixed.AutoSize = true;
            this.radioButtonFixed.Checked = true;
            this.radioButtonFixed.Location = new System.Drawing.Point(55, 178);
            this.radioButtonFixed.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.radioButtonFixed.Name = "radioButtonFixed";
            this.radioButtonFixed.Size = new System.Drawing.Size(128, 21);
            this.radioButtonFixed.TabIndex = 27;
            this.radioButtonFixed.TabStop = true;
            this.radioButtonFixed.Text = "Fixed Amplitude";
            this.radioButtonFixed.UseVisualStyleBackColor = true;
            this.radioButtonFixed.CheckedChanged += new System.EventHandler(this.OnRadioButtonFixedCheckedChanged);
            // 
            // labelMaxRiseTime
            // 
            this.labelMaxRiseTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMaxRiseTime.AutoSize = true;
            this.labelMaxRiseTime.Location = new System.Drawing.Point(77, 128);
            this.labelMaxRiseTime.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelMaxRiseTime.Name = "labelMaxRiseTime";
            this.labelMaxRiseTime.Size = new System.Drawing.Size(137, 17);
            this.labelMaxRiseTime.TabIndex = 26;
            this.labelMaxRiseTime.Text = "Maximum Rise Time:";
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(339, 128);
            this.label6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(23, 17);
            this.label6.TabIndex = 25;
            this.label6.Text = "µs";
            // 
            // nudMaxRiseTime
            // 
            this.nudMaxRiseTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudMaxRiseTime.Location = new System.Drawing.Point(224, 126);
            this.nudMaxRiseTime.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.nudMaxRiseTime.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.nudMaxRiseTime.Minimum = new decimal(new int[] {
            200,
            0,
            0,
            0});
            this.nudMaxRiseTime.Name = "nudMaxRiseTime";
            this.nudMaxRiseTime.Size = new System.Drawing.Size(107, 22);
            this.nudMaxRiseTime.TabIndex = 24;
            this.nudMaxRiseTime.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudMaxRiseTime.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudMaxRiseTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelMinRiseTime
            // 
            this.labelMinRiseTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMinRiseTime.AutoSize = true;
            this.labelMinRiseTime.Location = new System.Drawing.Point(81, 96);
            this.labelMinRiseTime.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelMinRiseTime.Name = "labelMinRiseTime";
            this.labelMinRiseTime.Size = new System.Drawing.Size(134, 17);
            this.labelMinRiseTime.TabIndex = 17;
            this.labelMinRiseTime.Text = "Minimum Rise Time:";
            // 
            // labelMinRiseTimUnit
            // 
            this.labelMinRiseTimUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMinRiseTimUnit.AutoSize = true;
            this.labelMinRiseTimUnit.Location = new System.Drawing.Point(339, 96);
            this.labelMinRiseTimUnit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelMinRiseTimUnit.Name = "labelMinRiseTimUnit";
            this.labelMinRiseTimUnit.Size = new System.Drawing.Size(23, 17);
            this.labelMinRiseTimUnit.TabIndex = 16;
            this.labelMinRiseTimUnit.Text = "µs";
            // 
            // nudMinRiseTime
            // 
            this.nudMinRiseTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudMinRiseTime.Location = new System.Drawing.Point(224, 94);
            this.nudMinRiseTime.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.nudMinRiseTime.Maximum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.nudMinRiseTime.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudMinRiseTime.Name = "nudMinRiseTime";
            this.nudMinRiseTime.Size = new System.Drawing.Size(107, 22);
            this.nudMinRiseTime.TabIndex = 15;
            this.nudMinRiseTime.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudMinRiseTime.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudMinRiseTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // groupBoxCutout
            // 
            this.groupBoxCutout.Controls.Add(this.labelPostTrigger);
            this.groupBoxCutout.Controls.Add(this.labelPostUnit);
            this.groupBoxCutout.Controls.Add(this.nudPostTrigger);
            this.groupBoxCutout.Controls.Add(this.labelPreTrigger);
            this.groupBoxCutout.Controls.Add(this.labelPreUnit);
            this.groupBoxCutout.Controls.Add(this.nudPreTrigger);
            this.groupBoxCutout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxCutout.Location = new System.Drawing.Point(4, 319);
            this.groupBoxCutout.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.groupBoxCutout.Name = "groupBoxCutout";
            this.groupBoxCutout.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.groupBoxCutout.Size = new System.Drawing.Size(412, 127);
            this.groupBoxCutout.TabIndex = 1;
            this.groupBoxCutout.TabStop = false;
            this.groupBoxCutout.Text = "Cutout";
            // 
            // labelPostTrigger
            // 
            this.labelPostTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPostTrigger.AutoSize = true;
            this.labelPostTrigger.Location = new System.Drawing.Point(127, 58);
            this.labelPostTrigger.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelPostTrigger.Name = "labelPostTrigger";
            this.labelPostTrigger.Size = new System.Drawing.Size(90, 17);
            this.labelPostTrigger.TabIndex = 23;
            this.labelPostTrigger.Text = "Post Trigger:";
            // 
            // labelPostUnit
            // 
            this.labelPostUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPostUnit.AutoSize = true;
            this.labelPostUnit.Location = new System.Drawing.Point(339, 58);
            this.labelPostUnit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelPostUnit.Name = "labelPostUnit";
            this.labelPostUnit.Size = new System.Drawing.Size(23, 17);
            this.labelPostUnit.TabIndex = 22;
            this.labelPostUnit.Text = "µs";
            // 
            // nudPostTrigger
            // 
            this.nudPostTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudPostTrigger.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudPostTrigger.Location = new System.Drawing.Point(224, 56);
            this.nudPostTrigger.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.nudPostTrigger.Maximum = new decimal(new int[] {
            15000,
            0,
            0,
            0});
            this.nudPostTrigger.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudPostTrigger.Name = "nudPostTrigger";
            this.nudPostTrigger.Size = new System.Drawing.Size(107, 22);
            this.nudPostTrigger.TabIndex = 21;
            this.toolTip.SetToolTip(this.nudPostTrigger, "Length of the spike cutout after the detection time point.");
            this.nudPostTrigger.Value = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.nudPostTrigger.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudPostTrigger.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelPreTrigger
            // 
            this.labelPreTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPreTrigger.AutoSize = true;
            this.labelPreTrigger.Location = new System.Drawing.Point(133, 25);
            this.labelPreTrigger.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelPreTrigger.Name = "labelPreTrigger";
            this.labelPreTrigger.Size = new System.Drawing.Size(84, 17);
            this.labelPreTrigger.TabIndex = 20;
            this.labelPreTrigger.Text = "Pre Trigger:";
            // 
            // labelPreUnit
            // 
            this.labelPreUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPreUnit.AutoSize = true;
            this.labelPreUnit.Location = new System.Drawing.Point(339, 25);
            this.labelPreUnit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelPreUnit.Name = "labelPreUnit";
            this.labelPreUnit.Size = new System.Drawing.Size(23, 17);
            this.labelPreUnit.TabIndex = 19;
            this.labelPreUnit.Text = "µs";
            // 
            // nudPreTrigger
            // 
            this.nudPreTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudPreTrigger.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudPreTrigger.Location = new System.Drawing.Point(224, 22);
            this.nudPreTrigger.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.nudPreTrigger.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.nudPreTrigger.Name = "nudPreTrigger";
            this.nudPreTrigger.Size = new System.Drawing.Size(107, 22);
            this.nudPreTrigger.TabIndex = 18;
            this.toolTip.SetToolTip(this.nudPreTrigger, "Length of the spike cutout before the detection time point.");
            this.nudPreTrigger.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudPreTrigger.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudPreTrigger.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // SpikeDetectorSlopeSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "SpikeDetectorSlopeSettingsDlg";
            this.Size = new System.Drawing.Size(420, 450);
            this.tableLayoutPanel.ResumeLayout(false);
            this.groupBoxDetection.ResumeLayout(false);
            this.groupBoxDetection.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudBaseline)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudDeadTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudThreshold)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMaxRiseTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinRiseTime)).EndInit();
            this.groupBoxCutout.ResumeLayout(false);
            this.groupBoxCutout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPostTrigger)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPreTrigger)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private TableLayoutPanel tableLayoutPanel;
        private GroupBox groupBoxDetection;
        private GroupBox groupBoxCutout;
        private RadioButton radioButtonSignal;
        private RadioButton radioButtonFixed;
        private Label labelMaxRiseTime;
        private Label label6;
        private NumericUpDown nudMaxRiseTime;
        private Label labelMinRiseTime;
        private Label labelMinRiseTimUnit;
        private NumericUpDown nudMinRiseTime;
        private Label labelThresholdUnit;
        private NumericUpDown nudThreshold;
        private Label labelThreshold;
        private Label labelPostTrigger;
        private Label labelPostUnit;
        private NumericUpDown nudPostTrigger;
        private Label labelPreTrigger;
        private Label labelPreUnit;
        private NumericUpDown nudPreTrigger;
        private Label labelDeadTime;
        private Label labelDeadTimeUnit;
        private NumericUpDown nudDeadTime;
        private Label labelBaselineUnit;
        private NumericUpDown nudBaseline;
        private Label labelBaseline;
        private ToolTip toolTip;
        private NumericUpDown nudWithUnprocessedKeyPresses;
    }
}
