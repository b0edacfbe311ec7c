namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class SpikeProcessingSettingsDlg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SpikeProcessingSettingsDlg));
            this.groupBoxBinning = new System.Windows.Forms.GroupBox();
            this.comboBoxTriggerSource = new System.Windows.Forms.ComboBox();
            this.labelTriggerSource = new System.Windows.Forms.Label();
            this.labelPostTrigger = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.nudPostTrigger = new System.Windows.Forms.NumericUpDown();
            this.labelPreTrigger = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.nudPreTrigger = new System.Windows.Forms.NumericUpDown();
            this.labelBinWidth = new System.Windows.Forms.Label();
            this.labelBinWidthUnit = new System.Windows.Forms.Label();
            this.nudBinWidth = new System.Windows.Forms.NumericUpDown();
            this.groupBoxAutomaticSelection = new System.Windows.Forms.GroupBox();
            this.buttonSelectAllWells = new System.Windows.Forms.Button();
            this.radioButtonMaxRate = new System.Windows.Forms.RadioButton();
            this.radioButtonMaxAmplitude = new System.Windows.Forms.RadioButton();
            this.labelSelectionDuration = new System.Windows.Forms.Label();
            this.labelSelectionDurationUnit = new System.Windows.Forms.Label();
            this.nudSelectionDuration = new System.Windows.Forms.NumericUpDown();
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
            this.nudNBMinSimultaneousChannels = new System.Windows.Forms.NumericUpDown();
            this.nudNBMinChannelsParticipating = new System.Windows.Forms.NumericUpDown();
            this.comboBoxNBSpikeCountMode = new System.Windows.Forms.ComboBox();
            this.labelNBSpikeCountMode = new System.Windows.Forms.Label();
            this.groupBoxNetworkBurst = new System.Windows.Forms.GroupBox();
            this.labelNBMinSimultaneous = new System.Windows.Forms.Label();
            this.labelNBMinActive = new System.Windows.Forms.Label();
            this.groupBoxBinning.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPostTrigger)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPreTrigger)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBinWidth)).BeginInit();
            this.groupBoxAutomaticSelection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSelectionDuration)).BeginInit();
            this.groupBoxBurst.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinSpikeCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinDuration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinIntervalBetween)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMaxIntervalEnd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMaxIntervalStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNBMinSimultaneousChannels)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNBMinChannelsParticipating)).BeginInit();
            this.groupBoxNetworkBurst.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxBinning
            // 
            this.groupBoxBinning.Controls.Add(this.comboBoxTriggerSource);
            this.groupBoxBinning.Controls.Add(this.labelTriggerSource);
            this.groupBoxBinning.Controls.Add(this.labelPostTrigger);
            this.groupBoxBinning.Controls.Add(this.label4);
            this.groupBoxBinning.Controls.Add(this.nudPostTrigger);
            this.groupBoxBinning.Controls.Add(this.labelPreTrigger);
            this.groupBoxBinning.Controls.Add(this.label2);
            this.groupBoxBinning.Controls.Add(this.nudPreTrigger);
            this.groupBoxBinning.Controls.Add(this.labelBinWidth);
            this.groupBoxBinning.Controls.Add(this.labelBinWidthUnit);
            this.groupBoxBinning.Controls.Add(this.nudBinWidth);
            this.groupBoxBinning.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxBinning.Location = new System.Drawing.Point(0, 0);
            this.groupBoxBinning.Name = "groupBoxBinning";
            this.groupBoxBinning.Size = new System.Drawing.Size(314, 131);
            this.groupBoxBinning.TabIndex = 0;
            this.groupBoxBinning.TabStop = false;
            this.groupBoxBinning.Text = "Spike Binning";
            // 
            // comboBoxTriggerSource
            // 
            this.comboBoxTriggerSource.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxTriggerSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTriggerSource.FormattingEnabled = true;
            this.comboBoxTriggerSource.Location = new System.Drawing.Point(151, 41);
            this.comboBoxTriggerSource.Name = "comboBoxTriggerSource";
            this.comboBoxTriggerSource.Size = new System.Drawing.Size(106, 21);
            this.comboBoxTriggerSource.TabIndex = 43;
            this.comboBoxTriggerSource.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxTriggerSourceSelectedIndexChanged);
            // 
            // labelTriggerSource
            // 
            this.labelTriggerSource.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTriggerSource.AutoSize = true;
            this.labelTriggerSource.Location = new System.Drawing.Point(65, 44);
            this.labelTriggerSource.Name = "labelTriggerSource";
            this.labelTriggerSource.Size = new System.Drawing.Size(80, 13);
            this.labelTriggerSource.TabIndex = 42;
            this.labelTriggerSource.Text = "Trigger Source:";
            // 
            // labelPostTrigger
            // 
            this.labelPostTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPostTrigger.AutoSize = true;
            this.labelPostTrigger.Location = new System.Drawing.Point(78, 94);
            this.labelPostTrigger.Name = "labelPostTrigger";
            this.labelPostTrigger.Size = new System.Drawing.Size(67, 13);
            this.labelPostTrigger.TabIndex = 41;
            this.labelPostTrigger.Text = "Post Trigger:";
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(237, 94);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(20, 13);
            this.label4.TabIndex = 40;
            this.label4.Text = "ms";
            // 
            // nudPostTrigger
            // 
            this.nudPostTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudPostTrigger.Increment = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudPostTrigger.Location = new System.Drawing.Point(151, 92);
            this.nudPostTrigger.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.nudPostTrigger.Minimum = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudPostTrigger.Name = "nudPostTrigger";
            this.nudPostTrigger.Size = new System.Drawing.Size(80, 20);
            this.nudPostTrigger.TabIndex = 39;
            this.toolTip.SetToolTip(this.nudPostTrigger, "Post-stimulus duration included in the PSTH Display");
            this.nudPostTrigger.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudPostTrigger.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudPostTrigger.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelPreTrigger
            // 
            this.labelPreTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPreTrigger.AutoSize = true;
            this.labelPreTrigger.Location = new System.Drawing.Point(83, 68);
            this.labelPreTrigger.Name = "labelPreTrigger";
            this.labelPreTrigger.Size = new System.Drawing.Size(62, 13);
            this.labelPreTrigger.TabIndex = 38;
            this.labelPreTrigger.Text = "Pre Trigger:";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(237, 68);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 13);
            this.label2.TabIndex = 37;
            this.label2.Text = "ms";
            // 
            // nudPreTrigger
            // 
            this.nudPreTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudPreTrigger.Increment = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudPreTrigger.Location = new System.Drawing.Point(151, 66);
            this.nudPreTrigger.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.nudPreTrigger.Name = "nudPreTrigger";
            this.nudPreTrigger.Size = new System.Drawing.Size(80, 20);
            this.nudPreTrigger.TabIndex = 36;
            this.toolTip.SetToolTip(this.nudPreTrigger, "Pre-stimulus duration included in the PSTH Display");
            this.nudPreTrigger.Value = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudPreTrigger.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudPreTrigger.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelBinWidth
            // 
            this.labelBinWidth.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelBinWidth.AutoSize = true;
            this.labelBinWidth.Location = new System.Drawing.Point(89, 18);
            this.labelBinWidth.Name = "labelBinWidth";
            this.labelBinWidth.Size = new System.Drawing.Size(56, 13);
            this.labelBinWidth.TabIndex = 35;
            this.labelBinWidth.Text = "Bin Width:";
            // 
            // labelBinWidthUnit
            // 
            this.labelBinWidthUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelBinWidthUnit.AutoSize = true;
            this.labelBinWidthUnit.Location = new System.Drawing.Point(237, 18);
            this.labelBinWidthUnit.Name = "labelBinWidthUnit";
            this.labelBinWidthUnit.Size = new System.Drawing.Size(20, 13);
            this.labelBinWidthUnit.TabIndex = 34;
            this.labelBinWidthUnit.Text = "ms";
            // 
            // nudBinWidth
            // 
            this.nudBinWidth.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nudBinWidth.Location = new System.Drawing.Point(151, 16);
            this.nudBinWidth.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.nudBinWidth.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudBinWidth.Name = "nudBinWidth";
            this.nudBinWidth.Size = new System.Drawing.Size(80, 20);
            this.nudBinWidth.TabIndex = 33;
            this.toolTip.SetToolTip(this.nudBinWidth, "Duration of Histogram bins in the PSTH Display");
            this.nudBinWidth.Value = new decimal(new int[] { 100, 0, 0, 0 });
            this.nudBinWidth.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudBinWidth.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // groupBoxAutomaticSelection
            // 
            this.groupBoxAutomaticSelection.Controls.Add(this.buttonSelectAllWells);
            this.groupBoxAutomaticSelection.Controls.Add(this.radioButtonMaxRate);
            this.groupBoxAutomaticSelection.Controls.Add(this.radioButtonMaxAmplitude);
            this.groupBoxAutomaticSelection.Controls.Add(this.labelSelectionDuration);
            this.groupBoxAutomaticSelection.Controls.Add(this.labelSelectionDurationUnit);
            this.groupBoxAutomaticSelection.Controls.Add(this.nudSelectionDuration);
            this.groupBoxAutomaticSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxAutomaticSelection.Location = new System.Drawing.Point(0, 406);
            this.groupBoxAutomaticSelection.Name = "groupBoxAutomaticSelection";
            this.groupBoxAutomaticSelection.Size = new System.Drawing.Size(314, 134);
            this.groupBoxAutomaticSelection.TabIndex = 1;
            this.groupBoxAutomaticSelection.TabStop = false;
            this.groupBoxAutomaticSelection.Text = "Automatic Channel Selection";
            // 
            // buttonSelectAllWells
            // 
            this.buttonSelectAllWells.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectAllWells.Location = new System.Drawing.Point(60, 93);
            this.buttonSelectAllWells.Name = "buttonSelectAllWells";
            this.buttonSelectAllWells.Size = new System.Drawing.Size(189, 31);
            this.buttonSelectAllWells.TabIndex = 47;
            this.buttonSelectAllWells.Text = "Run channel selection for all wells";
            this.buttonSelectAllWells.UseVisualStyleBackColor = true;
            this.buttonSelectAllWells.Click += new System.EventHandler(this.OnButtonSelectAllWellsClick);
            // 
            // radioButtonMaxRate
            // 
            this.radioButtonMaxRate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonMaxRate.AutoSize = true;
            this.radioButtonMaxRate.Checked = true;
            this.radioButtonMaxRate.Location = new System.Drawing.Point(44, 64);
            this.radioButtonMaxRate.Name = "radioButtonMaxRate";
            this.radioButtonMaxRate.Size = new System.Drawing.Size(101, 17);
            this.radioButtonMaxRate.TabIndex = 46;
            this.radioButtonMaxRate.TabStop = true;
            this.radioButtonMaxRate.Text = "Max Spike Rate";
            this.toolTip.SetToolTip(this.radioButtonMaxRate, "The channel with highest spike rate in a well is selected");
            this.radioButtonMaxRate.UseVisualStyleBackColor = true;
            this.radioButtonMaxRate.CheckedChanged += new System.EventHandler(this.OnRadioButtonMaxRateCheckedChanged);
            // 
            // radioButtonMaxAmplitude
            // 
            this.radioButtonMaxAmplitude.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonMaxAmplitude.AutoSize = true;
            this.radioButtonMaxAmplitude.Location = new System.Drawing.Point(179, 64);
            this.radioButtonMaxAmplitude.Name = "radioButtonMaxAmplitude";
            this.radioButtonMaxAmplitude.Size = new System.Drawing.Size(94, 17);
            this.radioButtonMaxAmplitude.TabIndex = 45;
            this.radioButtonMaxAmplitude.Text = "Max Amplitude";
            this.toolTip.SetToolTip(this.radioButtonMaxAmplitude, "The channel with highest spike peak-to-peak amplitude \r\nin a well is selected.");
            this.radioButtonMaxAmplitude.UseVisualStyleBackColor = true;
            this.radioButtonMaxAmplitude.CheckedChanged += new System.EventHandler(this.OnRadioButtonMaxRateCheckedChanged);
            // 
            // labelSelectionDuration
            // 
            this.labelSelectionDuration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSelectionDuration.AutoSize = true;
            this.labelSelectionDuration.Location = new System.Drawing.Point(95, 37);
            this.labelSelectionDuration.Name = "labelSelectionDuration";
            this.labelSelectionDuration.Size = new System.Drawing.Size(50, 13);
            this.labelSelectionDuration.TabIndex = 44;
            this.labelSelectionDuration.Text = "Duration:";
            // 
            // labelSelectionDurationUnit
            // 
            this.labelSelectionDurationUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSelectionDurationUnit.AutoSize = true;
            this.labelSelectionDurationUnit.Location = new System.Drawing.Point(237, 37);
            this.labelSelectionDurationUnit.Name = "labelSelectionDurationUnit";
            this.labelSelectionDurationUnit.Size = new System.Drawing.Size(12, 13);
            this.labelSelectionDurationUnit.TabIndex = 43;
            this.labelSelectionDurationUnit.Text = "s";
            // 
            // nudSelectionDuration
            // 
            this.nudSelectionDuration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudSelectionDuration.Location = new System.Drawing.Point(151, 35);
            this.nudSelectionDuration.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudSelectionDuration.Name = "nudSelectionDuration";
            this.nudSelectionDuration.Size = new System.Drawing.Size(80, 20);
            this.nudSelectionDuration.TabIndex = 42;
            this.toolTip.SetToolTip(this.nudSelectionDuration, "Duration of the time window used for channel selection.\r\nWithin this window, spike rates and spikes amplitudes are\r\ncollected to select the representative channels for each well.");
            this.nudSelectionDuration.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudSelectionDuration.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudSelectionDuration.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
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
            this.groupBoxBurst.Location = new System.Drawing.Point(0, 131);
            this.groupBoxBurst.Name = "groupBoxBurst";
            this.groupBoxBurst.Size = new System.Drawing.Size(314, 175);
            this.groupBoxBurst.TabIndex = 2;
            this.groupBoxBurst.TabStop = false;
            this.groupBoxBurst.Text = "Burst Detector";
            // 
            // labelMinSpikeCount
            // 
            this.labelMinSpikeCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMinSpikeCount.AutoSize = true;
            this.labelMinSpikeCount.Location = new System.Drawing.Point(16, 131);
            this.labelMinSpikeCount.Name = "labelMinSpikeCount";
            this.labelMinSpikeCount.Size = new System.Drawing.Size(129, 13);
            this.labelMinSpikeCount.TabIndex = 56;
            this.labelMinSpikeCount.Text = "Min. Spike Count in Burst:";
            // 
            // nudMinSpikeCount
            // 
            this.nudMinSpikeCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudMinSpikeCount.Location = new System.Drawing.Point(151, 129);
            this.nudMinSpikeCount.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudMinSpikeCount.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
            this.nudMinSpikeCount.Name = "nudMinSpikeCount";
            this.nudMinSpikeCount.Size = new System.Drawing.Size(80, 20);
            this.nudMinSpikeCount.TabIndex = 54;
            this.toolTip.SetToolTip(this.nudMinSpikeCount, "Minimum number of spikes in a burst");
            this.nudMinSpikeCount.Value = new decimal(new int[] { 4, 0, 0, 0 });
            this.nudMinSpikeCount.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudMinSpikeCount.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelMinDurationBurst
            // 
            this.labelMinDurationBurst.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMinDurationBurst.AutoSize = true;
            this.labelMinDurationBurst.Location = new System.Drawing.Point(33, 105);
            this.labelMinDurationBurst.Name = "labelMinDurationBurst";
            this.labelMinDurationBurst.Size = new System.Drawing.Size(112, 13);
            this.labelMinDurationBurst.TabIndex = 53;
            this.labelMinDurationBurst.Text = "Min. Duration of Burst:";
            // 
            // labelMinBurstDuration
            // 
            this.labelMinBurstDuration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMinBurstDuration.AutoSize = true;
            this.labelMinBurstDuration.Location = new System.Drawing.Point(237, 105);
            this.labelMinBurstDuration.Name = "labelMinBurstDuration";
            this.labelMinBurstDuration.Size = new System.Drawing.Size(20, 13);
            this.labelMinBurstDuration.TabIndex = 52;
            this.labelMinBurstDuration.Text = "ms";
            // 
            // nudMinDuration
            // 
            this.nudMinDuration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudMinDuration.Location = new System.Drawing.Point(151, 103);
            this.nudMinDuration.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudMinDuration.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudMinDuration.Name = "nudMinDuration";
            this.nudMinDuration.Size = new System.Drawing.Size(80, 20);
            this.nudMinDuration.TabIndex = 51;
            this.toolTip.SetToolTip(this.nudMinDuration, "Minimum duration of a burst");
            this.nudMinDuration.Value = new decimal(new int[] { 20, 0, 0, 0 });
            this.nudMinDuration.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudMinDuration.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelMinIntervalBetween
            // 
            this.labelMinIntervalBetween.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMinIntervalBetween.AutoSize = true;
            this.labelMinIntervalBetween.Location = new System.Drawing.Point(0, 79);
            this.labelMinIntervalBetween.Name = "labelMinIntervalBetween";
            this.labelMinIntervalBetween.Size = new System.Drawing.Size(145, 13);
            this.labelMinIntervalBetween.TabIndex = 50;
            this.labelMinIntervalBetween.Text = "Min. Interval Between Bursts:";
            // 
            // labelMinIntervalBetweenUnit
            // 
            this.labelMinIntervalBetweenUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMinIntervalBetweenUnit.AutoSize = true;
            this.labelMinIntervalBetweenUnit.Location = new System.Drawing.Point(237, 79);
            this.labelMinIntervalBetweenUnit.Name = "labelMinIntervalBetweenUnit";
            this.labelMinIntervalBetweenUnit.Size = new System.Drawing.Size(20, 13);
            this.labelMinIntervalBetweenUnit.TabIndex = 49;
            this.labelMinIntervalBetweenUnit.Text = "ms";
            // 
            // nudMinIntervalBetween
            // 
            this.nudMinIntervalBetween.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudMinIntervalBetween.Location = new System.Drawing.Point(151, 77);
            this.nudMinIntervalBetween.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudMinIntervalBetween.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudMinIntervalBetween.Name = "nudMinIntervalBetween";
            this.nudMinIntervalBetween.Size = new System.Drawing.Size(80, 20);
            this.nudMinIntervalBetween.TabIndex = 48;
            this.toolTip.SetToolTip(this.nudMinIntervalBetween, "Minimum interval between the end of one burst and\r\nthe start of the next. Bursts with shorter intervals are \r\nmerged into one burst.");
            this.nudMinIntervalBetween.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudMinIntervalBetween.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudMinIntervalBetween.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelMaxEndInterval
            // 
            this.labelMaxEndInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMaxEndInterval.AutoSize = true;
            this.labelMaxEndInterval.Location = new System.Drawing.Point(13, 53);
            this.labelMaxEndInterval.Name = "labelMaxEndInterval";
            this.labelMaxEndInterval.Size = new System.Drawing.Size(132, 13);
            this.labelMaxEndInterval.TabIndex = 47;
            this.labelMaxEndInterval.Text = "Max. Interval to End Burst:";
            // 
            // labelMaxEndIntervalUnit
            // 
            this.labelMaxEndIntervalUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMaxEndIntervalUnit.AutoSize = true;
            this.labelMaxEndIntervalUnit.Location = new System.Drawing.Point(237, 53);
            this.labelMaxEndIntervalUnit.Name = "labelMaxEndIntervalUnit";
            this.labelMaxEndIntervalUnit.Size = new System.Drawing.Size(20, 13);
            this.labelMaxEndIntervalUnit.TabIndex = 46;
            this.labelMaxEndIntervalUnit.Text = "ms";
            // 
            // nudMaxIntervalEnd
            // 
            this.nudMaxIntervalEnd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudMaxIntervalEnd.Location = new System.Drawing.Point(151, 51);
            this.nudMaxIntervalEnd.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudMaxIntervalEnd.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudMaxIntervalEnd.Name = "nudMaxIntervalEnd";
            this.nudMaxIntervalEnd.Size = new System.Drawing.Size(80, 20);
            this.nudMaxIntervalEnd.TabIndex = 45;
            this.toolTip.SetToolTip(this.nudMaxIntervalEnd, "Maximum Interval between two spikes to end a burst.");
            this.nudMaxIntervalEnd.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudMaxIntervalEnd.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudMaxIntervalEnd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelMaxStartInterval
            // 
            this.labelMaxStartInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMaxStartInterval.AutoSize = true;
            this.labelMaxStartInterval.Location = new System.Drawing.Point(10, 27);
            this.labelMaxStartInterval.Name = "labelMaxStartInterval";
            this.labelMaxStartInterval.Size = new System.Drawing.Size(135, 13);
            this.labelMaxStartInterval.TabIndex = 44;
            this.labelMaxStartInterval.Text = "Max. Interval to Start Burst:";
            // 
            // labelMaxStartIntervalUnit
            // 
            this.labelMaxStartIntervalUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMaxStartIntervalUnit.AutoSize = true;
            this.labelMaxStartIntervalUnit.Location = new System.Drawing.Point(237, 27);
            this.labelMaxStartIntervalUnit.Name = "labelMaxStartIntervalUnit";
            this.labelMaxStartIntervalUnit.Size = new System.Drawing.Size(20, 13);
            this.labelMaxStartIntervalUnit.TabIndex = 43;
            this.labelMaxStartIntervalUnit.Text = "ms";
            // 
            // nudMaxIntervalStart
            // 
            this.nudMaxIntervalStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudMaxIntervalStart.Location = new System.Drawing.Point(151, 25);
            this.nudMaxIntervalStart.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudMaxIntervalStart.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudMaxIntervalStart.Name = "nudMaxIntervalStart";
            this.nudMaxIntervalStart.Size = new System.Drawing.Size(80, 20);
            this.nudMaxIntervalStart.TabIndex = 42;
            this.toolTip.SetToolTip(this.nudMaxIntervalStart, "Maximum Interval between two spikes to start a burst.");
            this.nudMaxIntervalStart.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudMaxIntervalStart.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudMaxIntervalStart.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudNBMinSimultaneousChannels
            // 
            this.nudNBMinSimultaneousChannels.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudNBMinSimultaneousChannels.Location = new System.Drawing.Point(151, 48);
            this.nudNBMinSimultaneousChannels.Maximum = new decimal(new int[] { 12, 0, 0, 0 });
            this.nudNBMinSimultaneousChannels.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudNBMinSimultaneousChannels.Name = "nudNBMinSimultaneousChannels";
            this.nudNBMinSimultaneousChannels.Size = new System.Drawing.Size(80, 20);
            this.nudNBMinSimultaneousChannels.TabIndex = 50;
            this.toolTip.SetToolTip(this.nudNBMinSimultaneousChannels, "Minimum number of channels that are simultaneously bursting");
            this.nudNBMinSimultaneousChannels.Value = new decimal(new int[] { 3, 0, 0, 0 });
            this.nudNBMinSimultaneousChannels.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudNBMinSimultaneousChannels.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudNBMinChannelsParticipating
            // 
            this.nudNBMinChannelsParticipating.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudNBMinChannelsParticipating.Location = new System.Drawing.Point(151, 22);
            this.nudNBMinChannelsParticipating.Maximum = new decimal(new int[] { 12, 0, 0, 0 });
            this.nudNBMinChannelsParticipating.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
            this.nudNBMinChannelsParticipating.Name = "nudNBMinChannelsParticipating";
            this.nudNBMinChannelsParticipating.Size = new System.Drawing.Size(80, 20);
            this.nudNBMinChannelsParticipating.TabIndex = 48;
            this.toolTip.SetToolTip(this.nudNBMinChannelsParticipating, "Minimum number of channels participating in the network burst");
            this.nudNBMinChannelsParticipating.Value = new decimal(new int[] { 6, 0, 0, 0 });
            this.nudNBMinChannelsParticipating.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudNBMinChannelsParticipating.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // comboBoxNBSpikeCountMode
            // 
            this.comboBoxNBSpikeCountMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxNBSpikeCountMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxNBSpikeCountMode.FormattingEnabled = true;
            this.comboBoxNBSpikeCountMode.Items.AddRange(new object[] {
            "All in Duration",
            "Participating Bursts"});
            this.comboBoxNBSpikeCountMode.Location = new System.Drawing.Point(151, 73);
            this.comboBoxNBSpikeCountMode.Name = "comboBoxNBSpikeCountMode";
            this.comboBoxNBSpikeCountMode.Size = new System.Drawing.Size(122, 21);
            this.comboBoxNBSpikeCountMode.TabIndex = 52;
            this.toolTip.SetToolTip(this.comboBoxNBSpikeCountMode, resources.GetString("comboBoxNBSpikeCountMode.ToolTip"));
            this.comboBoxNBSpikeCountMode.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSpikeCountModeSelectedIndexChanged);
            // 
            // labelNBSpikeCountMode
            // 
            this.labelNBSpikeCountMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNBSpikeCountMode.AutoSize = true;
            this.labelNBSpikeCountMode.Location = new System.Drawing.Point(47, 76);
            this.labelNBSpikeCountMode.Name = "labelNBSpikeCountMode";
            this.labelNBSpikeCountMode.Size = new System.Drawing.Size(98, 13);
            this.labelNBSpikeCountMode.TabIndex = 53;
            this.labelNBSpikeCountMode.Text = "Spike Count Mode:";
            this.toolTip.SetToolTip(this.labelNBSpikeCountMode, resources.GetString("labelNBSpikeCountMode.ToolTip"));
            // 
            // groupBoxNetworkBurst
            // 
            this.groupBoxNetworkBurst.Controls.Add(this.comboBoxNBSpikeCountMode);
            this.groupBoxNetworkBurst.Controls.Add(this.labelNBSpikeCountMode);
            this.groupBoxNetworkBurst.Controls.Add(this.labelNBMinSimultaneous);
            this.groupBoxNetworkBurst.Controls.Add(this.nudNBMinSimultaneousChannels);
            this.groupBoxNetworkBurst.Controls.Add(this.labelNBMinActive);
            this.groupBoxNetworkBurst.Controls.Add(this.nudNBMinChannelsParticipating);
            this.groupBoxNetworkBurst.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxNetworkBurst.Location = new System.Drawing.Point(0, 306);
            this.groupBoxNetworkBurst.Name = "groupBoxNetworkBurst";
            this.groupBoxNetworkBurst.Size = new System.Drawing.Size(314, 100);
            this.groupBoxNetworkBurst.TabIndex = 3;
            this.groupBoxNetworkBurst.TabStop = false;
            this.groupBoxNetworkBurst.Text = "Network Burst Detector";
            // 
            // labelNBMinSimultaneous
            // 
            this.labelNBMinSimultaneous.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNBMinSimultaneous.AutoSize = true;
            this.labelNBMinSimultaneous.Location = new System.Drawing.Point(2, 50);
            this.labelNBMinSimultaneous.Name = "labelNBMinSimultaneous";
            this.labelNBMinSimultaneous.Size = new System.Drawing.Size(143, 13);
            this.labelNBMinSimultaneous.TabIndex = 51;
            this.labelNBMinSimultaneous.Text = "Min. Simultaneous Channels:";
            // 
            // labelNBMinActive
            // 
            this.labelNBMinActive.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNBMinActive.AutoSize = true;
            this.labelNBMinActive.Location = new System.Drawing.Point(7, 24);
            this.labelNBMinActive.Name = "labelNBMinActive";
            this.labelNBMinActive.Size = new System.Drawing.Size(138, 13);
            this.labelNBMinActive.TabIndex = 49;
            this.labelNBMinActive.Text = "Min. Channels Participating:";
            // 
            // SpikeProcessingSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxAutomaticSelection);
            this.Controls.Add(this.groupBoxNetworkBurst);
            this.Controls.Add(this.groupBoxBurst);
            this.Controls.Add(this.groupBoxBinning);
            this.Name = "SpikeProcessingSettingsDlg";
            this.Size = new System.Drawing.Size(314, 540);
            this.groupBoxBinning.ResumeLayout(false);
            this.groupBoxBinning.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPostTrigger)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPreTrigger)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBinWidth)).EndInit();
            this.groupBoxAutomaticSelection.ResumeLayout(false);
            this.groupBoxAutomaticSelection.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSelectionDuration)).EndInit();
            this.groupBoxBurst.ResumeLayout(false);
            this.groupBoxBurst.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinSpikeCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinDuration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinIntervalBetween)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMaxIntervalEnd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMaxIntervalStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNBMinSimultaneousChannels)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudNBMinChannelsParticipating)).EndInit();
            this.groupBoxNetworkBurst.ResumeLayout(false);
            this.groupBoxNetworkBurst.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox groupBoxBinning;
        private System.Windows.Forms.Label labelBinWidth;
        private System.Windows.Forms.Label labelBinWidthUnit;
        private System.Windows.Forms.NumericUpDown nudBinWidth;
        private System.Windows.Forms.Label labelPostTrigger;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown nudPostTrigger;
        private System.Windows.Forms.Label labelPreTrigger;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown nudPreTrigger;
        private System.Windows.Forms.GroupBox groupBoxAutomaticSelection;
        private System.Windows.Forms.RadioButton radioButtonMaxRate;
        private System.Windows.Forms.RadioButton radioButtonMaxAmplitude;
        private System.Windows.Forms.Label labelSelectionDuration;
        private System.Windows.Forms.Label labelSelectionDurationUnit;
        private System.Windows.Forms.NumericUpDown nudSelectionDuration;
        private System.Windows.Forms.Button buttonSelectAllWells;
        private System.Windows.Forms.GroupBox groupBoxBurst;
        private System.Windows.Forms.Label labelMinSpikeCount;
        private System.Windows.Forms.NumericUpDown nudMinSpikeCount;
        private System.Windows.Forms.Label labelMinDurationBurst;
        private System.Windows.Forms.Label labelMinBurstDuration;
        private System.Windows.Forms.NumericUpDown nudMinDuration;
        private System.Windows.Forms.Label labelMinIntervalBetween;
        private System.Windows.Forms.Label labelMinIntervalBetweenUnit;
        private System.Windows.Forms.NumericUpDown nudMinIntervalBetween;
        private System.Windows.Forms.Label labelMaxEndInterval;
        private System.Windows.Forms.Label labelMaxEndIntervalUnit;
        private System.Windows.Forms.NumericUpDown nudMaxIntervalEnd;
        private System.Windows.Forms.Label labelMaxStartInterval;
        private System.Windows.Forms.Label labelMaxStartIntervalUnit;
        private System.Windows.Forms.NumericUpDown nudMaxIntervalStart;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.GroupBox groupBoxNetworkBurst;
        private System.Windows.Forms.Label labelNBMinSimultaneous;
        private System.Windows.Forms.ComboBox comboBoxTriggerSource;
        private System.Windows.Forms.Label labelTriggerSource;
        private System.Windows.Forms.NumericUpDown nudNBMinSimultaneousChannels;
        private System.Windows.Forms.Label labelNBMinActive;
        private System.Windows.Forms.NumericUpDown nudNBMinChannelsParticipating;
        private System.Windows.Forms.ComboBox comboBoxNBSpikeCountMode;
        private System.Windows.Forms.Label labelNBSpikeCountMode;
    }
}
