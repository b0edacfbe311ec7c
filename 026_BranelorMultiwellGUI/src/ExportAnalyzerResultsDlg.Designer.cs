namespace Branelor.Multiwell.GUI
{
    partial class ExportAnalyzerResultsDlg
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportAnalyzerResultsDlg));
            this.tableLayoutPanelOuter = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.tabControlNeuro = new System.Windows.Forms.TabControl();
            this.tabPageTimeStamps = new System.Windows.Forms.TabPage();
            this.groupBoxTimestamps = new System.Windows.Forms.GroupBox();
            this.checkBoxSpikePeakToPeak = new System.Windows.Forms.CheckBox();
            this.checkBoxSpikeMinAmplitude = new System.Windows.Forms.CheckBox();
            this.checkBoxSpikeMaxAmplitude = new System.Windows.Forms.CheckBox();
            this.checkBoxSpikeTimestamp = new System.Windows.Forms.CheckBox();
            this.buttonExportSpikes = new System.Windows.Forms.Button();
            this.tabPagePSTH = new System.Windows.Forms.TabPage();
            this.groupBoxPSTH = new System.Windows.Forms.GroupBox();
            this.buttonExportPSTH = new System.Windows.Forms.Button();
            this.tabPageBursts = new System.Windows.Forms.TabPage();
            this.groupBoxBursts = new System.Windows.Forms.GroupBox();
            this.buttonExportBursts = new System.Windows.Forms.Button();
            this.checkBoxSpikeRate = new System.Windows.Forms.CheckBox();
            this.checkBoxSpikeCount = new System.Windows.Forms.CheckBox();
            this.checkBoxDuration = new System.Windows.Forms.CheckBox();
            this.checkBoxStartTimeStamp = new System.Windows.Forms.CheckBox();
            this.tabPageNetworkBursts = new System.Windows.Forms.TabPage();
            this.groupBoxNetworkBursts = new System.Windows.Forms.GroupBox();
            this.checkBoxNBSpikeFrequency = new System.Windows.Forms.CheckBox();
            this.checkBoxNBSpikeCount = new System.Windows.Forms.CheckBox();
            this.buttonExportNetworkBursts = new System.Windows.Forms.Button();
            this.checkBoxNBDuration = new System.Windows.Forms.CheckBox();
            this.checkBoxNBStartTimestamp = new System.Windows.Forms.CheckBox();
            this.tabPageDoseResponseNeuro = new System.Windows.Forms.TabPage();
            this.groupBoxDoseResponse = new System.Windows.Forms.GroupBox();
            this.buttonDoseResponseNeuro = new System.Windows.Forms.Button();
            this.checkBoxDRNetworkBursts = new System.Windows.Forms.CheckBox();
            this.checkBoxDRBursts = new System.Windows.Forms.CheckBox();
            this.checkBoxDRSpikes = new System.Windows.Forms.CheckBox();
            this.checkBoxDRActiveChannelsNeuro = new System.Windows.Forms.CheckBox();
            this.tabControlCardio = new System.Windows.Forms.TabControl();
            this.tabPageHeartbeat = new System.Windows.Forms.TabPage();
            this.tableLayoutPanelHeartbeats = new System.Windows.Forms.TableLayoutPanel();
            this.buttonExportHeartBeats = new System.Windows.Forms.Button();
            this.groupBoxNaPeaks = new System.Windows.Forms.GroupBox();
            this.checkBoxHBRRInterval = new System.Windows.Forms.CheckBox();
            this.checkBoxHBAmplitude = new System.Windows.Forms.CheckBox();
            this.checkBoxHBSlope = new System.Windows.Forms.CheckBox();
            this.checkBoxHBDuration = new System.Windows.Forms.CheckBox();
            this.checkBoxHBMaxSlope = new System.Windows.Forms.CheckBox();
            this.checkBoxHBMin = new System.Windows.Forms.CheckBox();
            this.checkBoxHBMax = new System.Windows.Forms.CheckBox();
            this.tabPageHeartbeat2D = new System.Windows.Forms.TabPage();
            this.tableLayoutPanelHB2D = new System.Windows.Forms.TableLayoutPanel();
            this.buttonExportHB2D = new System.Windows.Forms.Button();
            this.groupBoxHB2D = new System.Windows.Forms.GroupBox();
            this.checkBox2DVelocity = new System.Windows.Forms.CheckBox();
            this.checkBox2DActiveElectrodes = new System.Windows.Forms.CheckBox();
            this.checkBox2DTimeStamps = new System.Windows.Forms.CheckBox();
            this.tabPageQT = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonExportQT = new System.Windows.Forms.Button();
            this.groupBoxQT = new System.Windows.Forms.GroupBox();
            this.checkBoxQTAmplitude = new System.Windows.Forms.CheckBox();
            this.checkBoxQTTimeStamp = new System.Windows.Forms.CheckBox();
            this.tabPageMinMax = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonMinMax = new System.Windows.Forms.Button();
            this.groupBoxMinMax = new System.Windows.Forms.GroupBox();
            this.radioButtonTrace = new System.Windows.Forms.RadioButton();
            this.radioButtonAggregated = new System.Windows.Forms.RadioButton();
            this.checkBoxMinMaxSamples = new System.Windows.Forms.CheckBox();
            this.checkBoxMinMaxDifference = new System.Windows.Forms.CheckBox();
            this.checkBoxMinMaxMaxTS = new System.Windows.Forms.CheckBox();
            this.checkBoxMinMaxMinTS = new System.Windows.Forms.CheckBox();
            this.checkBoxMinMaxMax = new System.Windows.Forms.CheckBox();
            this.checkBoxMinMaxMin = new System.Windows.Forms.CheckBox();
            this.tabPageDoseResponse = new System.Windows.Forms.TabPage();
            this.tableLayoutPanelDRCardio = new System.Windows.Forms.TableLayoutPanel();
            this.buttonDoseResponseCardio = new System.Windows.Forms.Button();
            this.groupBoxDRCardio = new System.Windows.Forms.GroupBox();
            this.checkBoxDR2DVelocity = new System.Windows.Forms.CheckBox();
            this.checkBoxDRMinMax = new System.Windows.Forms.CheckBox();
            this.checkBoxDRRRIntervalCV = new System.Windows.Forms.CheckBox();
            this.checkBoxDRPeak2Peak = new System.Windows.Forms.CheckBox();
            this.checkBoxDRRRInterval = new System.Windows.Forms.CheckBox();
            this.checkBoxDRSlope = new System.Windows.Forms.CheckBox();
            this.checkBoxDRFPDuration = new System.Windows.Forms.CheckBox();
            this.checkBoxDRActiveChannelsCardio = new System.Windows.Forms.CheckBox();
            this.tabPageCipaTemplate = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonExportCipa = new System.Windows.Forms.Button();
            this.checkBoxPSTHMeanSpikeCount = new System.Windows.Forms.CheckBox();
            this.checkBoxPSTHSpikesPerSecond = new System.Windows.Forms.CheckBox();
            this.checkBoxPSTHSpikeCount = new System.Windows.Forms.CheckBox();
            this.checkBoxPSTHTraceCount = new System.Windows.Forms.CheckBox();
            this.experimentElectrodeSelection = new Branelor.Multiwell.GUI.SettingsDialogs.MultiExperimentElectrodeSelection();
            this.tableLayoutPanelOuter.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.tabControlNeuro.SuspendLayout();
            this.tabPageTimeStamps.SuspendLayout();
            this.groupBoxTimestamps.SuspendLayout();
            this.tabPagePSTH.SuspendLayout();
            this.groupBoxPSTH.SuspendLayout();
            this.tabPageBursts.SuspendLayout();
            this.groupBoxBursts.SuspendLayout();
            this.tabPageNetworkBursts.SuspendLayout();
            this.groupBoxNetworkBursts.SuspendLayout();
            this.tabPageDoseResponseNeuro.SuspendLayout();
            this.groupBoxDoseResponse.SuspendLayout();
            this.tabControlCardio.SuspendLayout();
            this.tabPageHeartbeat.SuspendLayout();
            this.tableLayoutPanelHeartbeats.SuspendLayout();
            this.groupBoxNaPeaks.SuspendLayout();
            this.tabPageHeartbeat2D.SuspendLayout();
            this.tableLayoutPanelHB2D.SuspendLayout();
            this.groupBoxHB2D.SuspendLayout();
            this.tabPageQT.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBoxQT.SuspendLayout();
            this.tabPageMinMax.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.groupBoxMinMax.SuspendLayout();
            this.tabPageDoseResponse.SuspendLayout();
            this.tableLayoutPanelDRCardio.SuspendLayout();
            this.groupBoxDRCardio.SuspendLayout();
            this.tabPageCipaTemplate.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelOuter
            // 
            this.tableLayoutPanelOuter.ColumnCount = 2;
            this.tableLayoutPanelOuter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tableLayoutPanelOuter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 70F));
            this.tableLayoutPanelOuter.Controls.Add(this.panel1, 1, 0);
            this.tableLayoutPanelOuter.Controls.Add(this.panel2, 0, 0);
            this.tableLayoutPanelOuter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelOuter.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelOuter.Name = "tableLayoutPanelOuter";
            this.tableLayoutPanelOuter.RowCount = 1;
            this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelOuter.Size = new System.Drawing.Size(1155, 442);
            this.tableLayoutPanelOuter.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.experimentElectrodeSelection);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(349, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(803, 436);
            this.panel1.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.tabControlNeuro);
            this.panel2.Controls.Add(this.tabControlCardio);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(3, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(340, 436);
            this.panel2.TabIndex = 2;
            // 
            // tabControlNeuro
            // 
            this.tabControlNeuro.Alignment = System.Windows.Forms.TabAlignment.Left;
            this.tabControlNeuro.Controls.Add(this.tabPageTimeStamps);
            this.tabControlNeuro.Controls.Add(this.tabPagePSTH);
            this.tabControlNeuro.Controls.Add(this.tabPageBursts);
            this.tabControlNeuro.Controls.Add(this.tabPageNetworkBursts);
            this.tabControlNeuro.Controls.Add(this.tabPageDoseResponseNeuro);
            this.tabControlNeuro.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
            this.tabControlNeuro.ItemSize = new System.Drawing.Size(30, 120);
            this.tabControlNeuro.Location = new System.Drawing.Point(9, 294);
            this.tabControlNeuro.Multiline = true;
            this.tabControlNeuro.Name = "tabControlNeuro";
            this.tabControlNeuro.SelectedIndex = 0;
            this.tabControlNeuro.Size = new System.Drawing.Size(292, 313);
            this.tabControlNeuro.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.tabControlNeuro.TabIndex = 4;
            this.tabControlNeuro.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnTabControlDrawItem);
            // 
            // tabPageTimeStamps
            // 
            this.tabPageTimeStamps.Controls.Add(this.groupBoxTimestamps);
            this.tabPageTimeStamps.Location = new System.Drawing.Point(124, 4);
            this.tabPageTimeStamps.Name = "tabPageTimeStamps";
            this.tabPageTimeStamps.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageTimeStamps.Size = new System.Drawing.Size(164, 305);
            this.tabPageTimeStamps.TabIndex = 0;
            this.tabPageTimeStamps.Text = "Timestamps";
            this.tabPageTimeStamps.UseVisualStyleBackColor = true;
            // 
            // groupBoxTimestamps
            // 
            this.groupBoxTimestamps.Controls.Add(this.checkBoxSpikePeakToPeak);
            this.groupBoxTimestamps.Controls.Add(this.checkBoxSpikeMinAmplitude);
            this.groupBoxTimestamps.Controls.Add(this.checkBoxSpikeMaxAmplitude);
            this.groupBoxTimestamps.Controls.Add(this.checkBoxSpikeTimestamp);
            this.groupBoxTimestamps.Controls.Add(this.buttonExportSpikes);
            this.groupBoxTimestamps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxTimestamps.Location = new System.Drawing.Point(3, 3);
            this.groupBoxTimestamps.Name = "groupBoxTimestamps";
            this.groupBoxTimestamps.Size = new System.Drawing.Size(158, 299);
            this.groupBoxTimestamps.TabIndex = 3;
            this.groupBoxTimestamps.TabStop = false;
            this.groupBoxTimestamps.Text = "Spike Timestamps";
            // 
            // checkBoxSpikePeakToPeak
            // 
            this.checkBoxSpikePeakToPeak.AutoSize = true;
            this.checkBoxSpikePeakToPeak.Checked = true;
            this.checkBoxSpikePeakToPeak.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSpikePeakToPeak.Location = new System.Drawing.Point(9, 97);
            this.checkBoxSpikePeakToPeak.Name = "checkBoxSpikePeakToPeak";
            this.checkBoxSpikePeakToPeak.Size = new System.Drawing.Size(139, 17);
            this.checkBoxSpikePeakToPeak.TabIndex = 11;
            this.checkBoxSpikePeakToPeak.Text = "Peak-to-peak Amplitude";
            this.checkBoxSpikePeakToPeak.UseVisualStyleBackColor = true;
            // 
            // checkBoxSpikeMinAmplitude
            // 
            this.checkBoxSpikeMinAmplitude.AutoSize = true;
            this.checkBoxSpikeMinAmplitude.Checked = true;
            this.checkBoxSpikeMinAmplitude.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSpikeMinAmplitude.Location = new System.Drawing.Point(9, 74);
            this.checkBoxSpikeMinAmplitude.Name = "checkBoxSpikeMinAmplitude";
            this.checkBoxSpikeMinAmplitude.Size = new System.Drawing.Size(116, 17);
            this.checkBoxSpikeMinAmplitude.TabIndex = 10;
            this.checkBoxSpikeMinAmplitude.Text = "Minimum Amplitude";
            this.checkBoxSpikeMinAmplitude.UseVisualStyleBackColor = true;
            // 
            // checkBoxSpikeMaxAmplitude
            // 
            this.checkBoxSpikeMaxAmplitude.AutoSize = true;
            this.checkBoxSpikeMaxAmplitude.Checked = true;
            this.checkBoxSpikeMaxAmplitude.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSpikeMaxAmplitude.Location = new System.Drawing.Point(9, 51);
            this.checkBoxSpikeMaxAmplitude.Name = "checkBoxSpikeMaxAmplitude";
            this.checkBoxSpikeMaxAmplitude.Size = new System.Drawing.Size(119, 17);
            this.checkBoxSpikeMaxAmplitude.TabIndex = 9;
            this.checkBoxSpikeMaxAmplitude.Text = "Maximum Amplitude";
            this.checkBoxSpikeMaxAmplitude.UseVisualStyleBackColor = true;
            // 
            // checkBoxSpikeTimestamp
            // 
            this.checkBoxSpikeTimestamp.AutoSize = true;
            this.checkBoxSpikeTimestamp.Checked = true;
            this.checkBoxSpikeTimestamp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSpikeTimestamp.Location = new System.Drawing.Point(9, 27);
            this.checkBoxSpikeTimestamp.Name = "checkBoxSpikeTimestamp";
            this.checkBoxSpikeTimestamp.Size = new System.Drawing.Size(107, 17);
            this.checkBoxSpikeTimestamp.TabIndex = 8;
            this.checkBoxSpikeTimestamp.Text = "Spike Timestamp";
            this.checkBoxSpikeTimestamp.UseVisualStyleBackColor = true;
            // 
            // buttonExportSpikes
            // 
            this.buttonExportSpikes.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonExportSpikes.Location = new System.Drawing.Point(5, 256);
            this.buttonExportSpikes.Name = "buttonExportSpikes";
            this.buttonExportSpikes.Size = new System.Drawing.Size(150, 38);
            this.buttonExportSpikes.TabIndex = 2;
            this.buttonExportSpikes.Text = "Export Timestamps";
            this.buttonExportSpikes.UseVisualStyleBackColor = true;
            this.buttonExportSpikes.Click += new System.EventHandler(this.OnButtonExportSpikesClick);
            // 
            // tabPagePSTH
            // 
            this.tabPagePSTH.Controls.Add(this.groupBoxPSTH);
            this.tabPagePSTH.Location = new System.Drawing.Point(124, 4);
            this.tabPagePSTH.Name = "tabPagePSTH";
            this.tabPagePSTH.Padding = new System.Windows.Forms.Padding(3);
            this.tabPagePSTH.Size = new System.Drawing.Size(164, 305);
            this.tabPagePSTH.TabIndex = 4;
            this.tabPagePSTH.Text = "PSTH";
            this.tabPagePSTH.UseVisualStyleBackColor = true;
            // 
            // groupBoxPSTH
            // 
            this.groupBoxPSTH.Controls.Add(this.checkBoxPSTHMeanSpikeCount);
            this.groupBoxPSTH.Controls.Add(this.checkBoxPSTHSpikesPerSecond);
            this.groupBoxPSTH.Controls.Add(this.checkBoxPSTHSpikeCount);
            this.groupBoxPSTH.Controls.Add(this.checkBoxPSTHTraceCount);
            this.groupBoxPSTH.Controls.Add(this.buttonExportPSTH);
            this.groupBoxPSTH.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxPSTH.Location = new System.Drawing.Point(3, 3);
            this.groupBoxPSTH.Name = "groupBoxPSTH";
            this.groupBoxPSTH.Size = new System.Drawing.Size(158, 299);
            this.groupBoxPSTH.TabIndex = 0;
            this.groupBoxPSTH.TabStop = false;
            this.groupBoxPSTH.Text = "PSTH";
            // 
            // buttonExportPSTH
            // 
            this.buttonExportPSTH.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonExportPSTH.Location = new System.Drawing.Point(5, 256);
            this.buttonExportPSTH.Name = "buttonExportPSTH";
            this.buttonExportPSTH.Size = new System.Drawing.Size(150, 38);
            this.buttonExportPSTH.TabIndex = 3;
            this.buttonExportPSTH.Text = "Export PSTH";
            this.buttonExportPSTH.UseVisualStyleBackColor = true;
            this.buttonExportPSTH.Click += new System.EventHandler(this.OnButtonExportPsthClick);
            // 
            // tabPageBursts
            // 
            this.tabPageBursts.Controls.Add(this.groupBoxBursts);
            this.tabPageBursts.Location = new System.Drawing.Point(124, 4);
            this.tabPageBursts.Name = "tabPageBursts";
            this.tabPageBursts.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageBursts.Size = new System.Drawing.Size(164, 305);
            this.tabPageBursts.TabIndex = 1;
            this.tabPageBursts.Text = "Bursts";
            this.tabPageBursts.UseVisualStyleBackColor = true;
            // 
            // groupBoxBursts
            // 
            this.groupBoxBursts.Controls.Add(this.buttonExportBursts);
            this.groupBoxBursts.Controls.Add(this.checkBoxSpikeRate);
            this.groupBoxBursts.Controls.Add(this.checkBoxSpikeCount);
            this.groupBoxBursts.Controls.Add(this.checkBoxDuration);
            this.groupBoxBursts.Controls.Add(this.checkBoxStartTimeStamp);
            this.groupBoxBursts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxBursts.Location = new System.Drawing.Point(3, 3);
            this.groupBoxBursts.Name = "groupBoxBursts";
            this.groupBoxBursts.Size = new System.Drawing.Size(158, 299);
            this.groupBoxBursts.TabIndex = 0;
            this.groupBoxBursts.TabStop = false;
            this.groupBoxBursts.Text = "Spike Bursts";
            // 
            // buttonExportBursts
            // 
            this.buttonExportBursts.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonExportBursts.Location = new System.Drawing.Point(5, 256);
            this.buttonExportBursts.Name = "buttonExportBursts";
            this.buttonExportBursts.Size = new System.Drawing.Size(150, 38);
            this.buttonExportBursts.TabIndex = 4;
            this.buttonExportBursts.Text = "Export Bursts";
            this.buttonExportBursts.UseVisualStyleBackColor = true;
            this.buttonExportBursts.Click += new System.EventHandler(this.OnButtonExportBurstsClick);
            // 
            // checkBoxSpikeRate
            // 
            this.checkBoxSpikeRate.AutoSize = true;
            this.checkBoxSpikeRate.Checked = true;
            this.checkBoxSpikeRate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSpikeRate.Location = new System.Drawing.Point(9, 97);
            this.checkBoxSpikeRate.Name = "checkBoxSpikeRate";
            this.checkBoxSpikeRate.Size = new System.Drawing.Size(106, 17);
            this.checkBoxSpikeRate.TabIndex = 3;
            this.checkBoxSpikeRate.Text = "Spike Frequency";
            this.checkBoxSpikeRate.UseVisualStyleBackColor = true;
            // 
            // checkBoxSpikeCount
            // 
            this.checkBoxSpikeCount.AutoSize = true;
            this.checkBoxSpikeCount.Checked = true;
            this.checkBoxSpikeCount.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSpikeCount.Location = new System.Drawing.Point(9, 74);
            this.checkBoxSpikeCount.Name = "checkBoxSpikeCount";
            this.checkBoxSpikeCount.Size = new System.Drawing.Size(84, 17);
            this.checkBoxSpikeCount.TabIndex = 2;
            this.checkBoxSpikeCount.Text = "Spike Count";
            this.checkBoxSpikeCount.UseVisualStyleBackColor = true;
            // 
            // checkBoxDuration
            // 
            this.checkBoxDuration.AutoSize = true;
            this.checkBoxDuration.Checked = true;
            this.checkBoxDuration.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDuration.Location = new System.Drawing.Point(9, 51);
            this.checkBoxDuration.Name = "checkBoxDuration";
            this.checkBoxDuration.Size = new System.Drawing.Size(66, 17);
            this.checkBoxDuration.TabIndex = 1;
            this.checkBoxDuration.Text = "Duration";
            this.checkBoxDuration.UseVisualStyleBackColor = true;
            // 
            // checkBoxStartTimeStamp
            // 
            this.checkBoxStartTimeStamp.AutoSize = true;
            this.checkBoxStartTimeStamp.Checked = true;
            this.checkBoxStartTimeStamp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxStartTimeStamp.Location = new System.Drawing.Point(9, 27);
            this.checkBoxStartTimeStamp.Name = "checkBoxStartTimeStamp";
            this.checkBoxStartTimeStamp.Size = new System.Drawing.Size(102, 17);
            this.checkBoxStartTimeStamp.TabIndex = 0;
            this.checkBoxStartTimeStamp.Text = "Start Timestamp";
            this.checkBoxStartTimeStamp.UseVisualStyleBackColor = true;
            // 
            // tabPageNetworkBursts
            // 
            this.tabPageNetworkBursts.Controls.Add(this.groupBoxNetworkBursts);
            this.tabPageNetworkBursts.Location = new System.Drawing.Point(124, 4);
            this.tabPageNetworkBursts.Name = "tabPageNetworkBursts";
            this.tabPageNetworkBursts.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageNetworkBursts.Size = new System.Drawing.Size(164, 305);
            this.tabPageNetworkBursts.TabIndex = 3;
            this.tabPageNetworkBursts.Text = "Network Bursts";
            this.tabPageNetworkBursts.UseVisualStyleBackColor = true;
            // 
            // groupBoxNetworkBursts
            // 
            this.groupBoxNetworkBursts.Controls.Add(this.checkBoxNBSpikeFrequency);
            this.groupBoxNetworkBursts.Controls.Add(this.checkBoxNBSpikeCount);
            this.groupBoxNetworkBursts.Controls.Add(this.buttonExportNetworkBursts);
            this.groupBoxNetworkBursts.Controls.Add(this.checkBoxNBDuration);
            this.groupBoxNetworkBursts.Controls.Add(this.checkBoxNBStartTimestamp);
            this.groupBoxNetworkBursts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxNetworkBursts.Location = new System.Drawing.Point(3, 3);
            this.groupBoxNetworkBursts.Name = "groupBoxNetworkBursts";
            this.groupBoxNetworkBursts.Size = new System.Drawing.Size(158, 299);
            this.groupBoxNetworkBursts.TabIndex = 1;
            this.groupBoxNetworkBursts.TabStop = false;
            this.groupBoxNetworkBursts.Text = "Network Bursts";
            // 
            // checkBoxNBSpikeFrequency
            // 
            this.checkBoxNBSpikeFrequency.AutoSize = true;
            this.checkBoxNBSpikeFrequency.Checked = true;
            this.checkBoxNBSpikeFrequency.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNBSpikeFrequency.Location = new System.Drawing.Point(9, 97);
            this.checkBoxNBSpikeFrequency.Name = "checkBoxNBSpikeFrequency";
            this.checkBoxNBSpikeFrequency.Size = new System.Drawing.Size(106, 17);
            this.checkBoxNBSpikeFrequency.TabIndex = 6;
            this.checkBoxNBSpikeFrequency.Text = "Spike Frequency";
            this.checkBoxNBSpikeFrequency.UseVisualStyleBackColor = true;
            // 
            // checkBoxNBSpikeCount
            // 
            this.checkBoxNBSpikeCount.AutoSize = true;
            this.checkBoxNBSpikeCount.Checked = true;
            this.checkBoxNBSpikeCount.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNBSpikeCount.Location = new System.Drawing.Point(9, 74);
            this.checkBoxNBSpikeCount.Name = "checkBoxNBSpikeCount";
            this.checkBoxNBSpikeCount.Size = new System.Drawing.Size(84, 17);
            this.checkBoxNBSpikeCount.TabIndex = 5;
            this.checkBoxNBSpikeCount.Text = "Spike Count";
            this.checkBoxNBSpikeCount.UseVisualStyleBackColor = true;
            // 
            // buttonExportNetworkBursts
            // 
            this.buttonExportNetworkBursts.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonExportNetworkBursts.Location = new System.Drawing.Point(5, 256);
            this.buttonExportNetworkBursts.Name = "buttonExportNetworkBursts";
            this.buttonExportNetworkBursts.Size = new System.Drawing.Size(150, 38);
            this.buttonExportNetworkBursts.TabIndex = 4;
            this.buttonExportNetworkBursts.Text = "Export Network Bursts";
            this.buttonExportNetworkBursts.UseVisualStyleBackColor = true;
            this.buttonExportNetworkBursts.Click += new System.EventHandler(this.OnButtonExportNetworkBurstsClick);
            // 
            // checkBoxNBDuration
            // 
            this.checkBoxNBDuration.AutoSize = true;
            this.checkBoxNBDuration.Checked = true;
            this.checkBoxNBDuration.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNBDuration.Location = new System.Drawing.Point(9, 51);
            this.checkBoxNBDuration.Name = "checkBoxNBDuration";
            this.checkBoxNBDuration.Size = new System.Drawing.Size(66, 17);
            this.checkBoxNBDuration.TabIndex = 1;
            this.checkBoxNBDuration.Text = "Duration";
            this.checkBoxNBDuration.UseVisualStyleBackColor = true;
            // 
            // checkBoxNBStartTimestamp
            // 
            this.checkBoxNBStartTimestamp.AutoSize = true;
            this.checkBoxNBStartTimestamp.Checked = true;
            this.checkBoxNBStartTimestamp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNBStartTimestamp.Location = new System.Drawing.Point(9, 27);
            this.checkBoxNBStartTimestamp.Name = "checkBoxNBStartTimestamp";
            this.checkBoxNBStartTimestamp.Size = new System.Drawing.Size(102, 17);
            this.checkBoxNBStartTimestamp.TabIndex = 0;
            this.checkBoxNBStartTimestamp.Text = "Start Timestamp";
            this.checkBoxNBStartTimestamp.UseVisualStyleBackColor = true;
            // 
            // tabPageDoseResponseNeuro
            // 
            this.tabPageDoseResponseNeuro.Controls.Add(this.groupBoxDoseResponse);
            this.tabPageDoseResponseNeuro.Location = new System.Drawing.Point(124, 4);
            this.tabPageDoseResponseNeuro.Name = "tabPageDoseResponseNeuro";
            this.tabPageDoseResponseNeuro.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDoseResponseNeuro.Size = new System.Drawing.Size(164, 305);
            this.tabPageDoseResponseNeuro.TabIndex = 2;
            this.tabPageDoseResponseNeuro.Text = "Dose Response";
            this.tabPageDoseResponseNeuro.UseVisualStyleBackColor = true;
            // 
            // groupBoxDoseResponse
            // 
            this.groupBoxDoseResponse.Controls.Add(this.buttonDoseResponseNeuro);
            this.groupBoxDoseResponse.Controls.Add(this.checkBoxDRNetworkBursts);
            this.groupBoxDoseResponse.Controls.Add(this.checkBoxDRBursts);
            this.groupBoxDoseResponse.Controls.Add(this.checkBoxDRSpikes);
            this.groupBoxDoseResponse.Controls.Add(this.checkBoxDRActiveChannelsNeuro);
            this.groupBoxDoseResponse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxDoseResponse.Location = new System.Drawing.Point(3, 3);
            this.groupBoxDoseResponse.Name = "groupBoxDoseResponse";
            this.groupBoxDoseResponse.Size = new System.Drawing.Size(158, 299);
            this.groupBoxDoseResponse.TabIndex = 1;
            this.groupBoxDoseResponse.TabStop = false;
            this.groupBoxDoseResponse.Text = "Dose-Response Results";
            // 
            // buttonDoseResponseNeuro
            // 
            this.buttonDoseResponseNeuro.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonDoseResponseNeuro.Location = new System.Drawing.Point(5, 256);
            this.buttonDoseResponseNeuro.Name = "buttonDoseResponseNeuro";
            this.buttonDoseResponseNeuro.Size = new System.Drawing.Size(150, 38);
            this.buttonDoseResponseNeuro.TabIndex = 6;
            this.buttonDoseResponseNeuro.Text = "Export Dose-Response";
            this.buttonDoseResponseNeuro.UseVisualStyleBackColor = true;
            this.buttonDoseResponseNeuro.Click += new System.EventHandler(this.OnButtonDoseResponseNeuroClick);
            // 
            // checkBoxDRNetworkBursts
            // 
            this.checkBoxDRNetworkBursts.AutoSize = true;
            this.checkBoxDRNetworkBursts.Checked = true;
            this.checkBoxDRNetworkBursts.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRNetworkBursts.Location = new System.Drawing.Point(9, 74);
            this.checkBoxDRNetworkBursts.Name = "checkBoxDRNetworkBursts";
            this.checkBoxDRNetworkBursts.Size = new System.Drawing.Size(98, 17);
            this.checkBoxDRNetworkBursts.TabIndex = 6;
            this.checkBoxDRNetworkBursts.Text = "Network Bursts";
            this.checkBoxDRNetworkBursts.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRBursts
            // 
            this.checkBoxDRBursts.AutoSize = true;
            this.checkBoxDRBursts.Checked = true;
            this.checkBoxDRBursts.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRBursts.Location = new System.Drawing.Point(9, 51);
            this.checkBoxDRBursts.Name = "checkBoxDRBursts";
            this.checkBoxDRBursts.Size = new System.Drawing.Size(55, 17);
            this.checkBoxDRBursts.TabIndex = 5;
            this.checkBoxDRBursts.Text = "Bursts";
            this.checkBoxDRBursts.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRSpikes
            // 
            this.checkBoxDRSpikes.AutoSize = true;
            this.checkBoxDRSpikes.Checked = true;
            this.checkBoxDRSpikes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRSpikes.Location = new System.Drawing.Point(9, 27);
            this.checkBoxDRSpikes.Name = "checkBoxDRSpikes";
            this.checkBoxDRSpikes.Size = new System.Drawing.Size(58, 17);
            this.checkBoxDRSpikes.TabIndex = 4;
            this.checkBoxDRSpikes.Text = "Spikes";
            this.checkBoxDRSpikes.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRActiveChannelsNeuro
            // 
            this.checkBoxDRActiveChannelsNeuro.AutoSize = true;
            this.checkBoxDRActiveChannelsNeuro.Checked = true;
            this.checkBoxDRActiveChannelsNeuro.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRActiveChannelsNeuro.Location = new System.Drawing.Point(9, 97);
            this.checkBoxDRActiveChannelsNeuro.Name = "checkBoxDRActiveChannelsNeuro";
            this.checkBoxDRActiveChannelsNeuro.Size = new System.Drawing.Size(103, 17);
            this.checkBoxDRActiveChannelsNeuro.TabIndex = 3;
            this.checkBoxDRActiveChannelsNeuro.Text = "Active Channels";
            this.checkBoxDRActiveChannelsNeuro.UseVisualStyleBackColor = true;
            // 
            // tabControlCardio
            // 
            this.tabControlCardio.Alignment = System.Windows.Forms.TabAlignment.Left;
            this.tabControlCardio.Controls.Add(this.tabPageHeartbeat);
            this.tabControlCardio.Controls.Add(this.tabPageHeartbeat2D);
            this.tabControlCardio.Controls.Add(this.tabPageQT);
            this.tabControlCardio.Controls.Add(this.tabPageMinMax);
            this.tabControlCardio.Controls.Add(this.tabPageDoseResponse);
            this.tabControlCardio.Controls.Add(this.tabPageCipaTemplate);
            this.tabControlCardio.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
            this.tabControlCardio.ItemSize = new System.Drawing.Size(30, 120);
            this.tabControlCardio.Location = new System.Drawing.Point(0, 0);
            this.tabControlCardio.Multiline = true;
            this.tabControlCardio.Name = "tabControlCardio";
            this.tabControlCardio.SelectedIndex = 0;
            this.tabControlCardio.Size = new System.Drawing.Size(292, 263);
            this.tabControlCardio.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.tabControlCardio.TabIndex = 0;
            this.tabControlCardio.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnTabControlDrawItem);
            // 
            // tabPageHeartbeat
            // 
            this.tabPageHeartbeat.Controls.Add(this.tableLayoutPanelHeartbeats);
            this.tabPageHeartbeat.Location = new System.Drawing.Point(124, 4);
            this.tabPageHeartbeat.Name = "tabPageHeartbeat";
            this.tabPageHeartbeat.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageHeartbeat.Size = new System.Drawing.Size(164, 255);
            this.tabPageHeartbeat.TabIndex = 0;
            this.tabPageHeartbeat.Text = "Heartbeat";
            this.tabPageHeartbeat.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelHeartbeats
            // 
            this.tableLayoutPanelHeartbeats.ColumnCount = 1;
            this.tableLayoutPanelHeartbeats.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelHeartbeats.Controls.Add(this.buttonExportHeartBeats, 0, 1);
            this.tableLayoutPanelHeartbeats.Controls.Add(this.groupBoxNaPeaks, 0, 0);
            this.tableLayoutPanelHeartbeats.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelHeartbeats.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelHeartbeats.Name = "tableLayoutPanelHeartbeats";
            this.tableLayoutPanelHeartbeats.RowCount = 2;
            this.tableLayoutPanelHeartbeats.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelHeartbeats.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelHeartbeats.Size = new System.Drawing.Size(158, 249);
            this.tableLayoutPanelHeartbeats.TabIndex = 0;
            // 
            // buttonExportHeartBeats
            // 
            this.buttonExportHeartBeats.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonExportHeartBeats.Location = new System.Drawing.Point(4, 205);
            this.buttonExportHeartBeats.Name = "buttonExportHeartBeats";
            this.buttonExportHeartBeats.Size = new System.Drawing.Size(150, 38);
            this.buttonExportHeartBeats.TabIndex = 3;
            this.buttonExportHeartBeats.Text = "Export Heart Beats";
            this.buttonExportHeartBeats.UseVisualStyleBackColor = true;
            this.buttonExportHeartBeats.Click += new System.EventHandler(this.OnButtonExportHeartBeatsClick);
            // 
            // groupBoxNaPeaks
            // 
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBRRInterval);
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBAmplitude);
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBSlope);
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBDuration);
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBMaxSlope);
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBMin);
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBMax);
            this.groupBoxNaPeaks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxNaPeaks.Location = new System.Drawing.Point(3, 3);
            this.groupBoxNaPeaks.Name = "groupBoxNaPeaks";
            this.groupBoxNaPeaks.Size = new System.Drawing.Size(152, 193);
            this.groupBoxNaPeaks.TabIndex = 1;
            this.groupBoxNaPeaks.TabStop = false;
            this.groupBoxNaPeaks.Text = "Na Peaks";
            // 
            // checkBoxHBRRInterval
            // 
            this.checkBoxHBRRInterval.AutoSize = true;
            this.checkBoxHBRRInterval.Checked = true;
            this.checkBoxHBRRInterval.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBRRInterval.Location = new System.Drawing.Point(6, 172);
            this.checkBoxHBRRInterval.Name = "checkBoxHBRRInterval";
            this.checkBoxHBRRInterval.Size = new System.Drawing.Size(80, 17);
            this.checkBoxHBRRInterval.TabIndex = 12;
            this.checkBoxHBRRInterval.Text = "RR Interval";
            this.checkBoxHBRRInterval.UseVisualStyleBackColor = true;
            // 
            // checkBoxHBAmplitude
            // 
            this.checkBoxHBAmplitude.AutoSize = true;
            this.checkBoxHBAmplitude.Checked = true;
            this.checkBoxHBAmplitude.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBAmplitude.Location = new System.Drawing.Point(6, 77);
            this.checkBoxHBAmplitude.Name = "checkBoxHBAmplitude";
            this.checkBoxHBAmplitude.Size = new System.Drawing.Size(140, 17);
            this.checkBoxHBAmplitude.TabIndex = 8;
            this.checkBoxHBAmplitude.Text = "Peak-to-Peak Amplitude";
            this.checkBoxHBAmplitude.UseVisualStyleBackColor = true;
            // 
            // checkBoxHBSlope
            // 
            this.checkBoxHBSlope.AutoSize = true;
            this.checkBoxHBSlope.Checked = true;
            this.checkBoxHBSlope.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBSlope.Location = new System.Drawing.Point(6, 125);
            this.checkBoxHBSlope.Name = "checkBoxHBSlope";
            this.checkBoxHBSlope.Size = new System.Drawing.Size(121, 17);
            this.checkBoxHBSlope.TabIndex = 10;
            this.checkBoxHBSlope.Text = "Peak-to-Peak Slope";
            this.checkBoxHBSlope.UseVisualStyleBackColor = true;
            // 
            // checkBoxHBDuration
            // 
            this.checkBoxHBDuration.AutoSize = true;
            this.checkBoxHBDuration.Checked = true;
            this.checkBoxHBDuration.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBDuration.Location = new System.Drawing.Point(6, 101);
            this.checkBoxHBDuration.Name = "checkBoxHBDuration";
            this.checkBoxHBDuration.Size = new System.Drawing.Size(134, 17);
            this.checkBoxHBDuration.TabIndex = 9;
            this.checkBoxHBDuration.Text = "Peak-to-Peak Duration";
            this.checkBoxHBDuration.UseVisualStyleBackColor = true;
            // 
            // checkBoxHBMaxSlope
            // 
            this.checkBoxHBMaxSlope.AutoSize = true;
            this.checkBoxHBMaxSlope.Checked = true;
            this.checkBoxHBMaxSlope.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBMaxSlope.Location = new System.Drawing.Point(6, 149);
            this.checkBoxHBMaxSlope.Name = "checkBoxHBMaxSlope";
            this.checkBoxHBMaxSlope.Size = new System.Drawing.Size(79, 17);
            this.checkBoxHBMaxSlope.TabIndex = 11;
            this.checkBoxHBMaxSlope.Text = "Max. Slope";
            this.checkBoxHBMaxSlope.UseVisualStyleBackColor = true;
            // 
            // checkBoxHBMin
            // 
            this.checkBoxHBMin.AutoSize = true;
            this.checkBoxHBMin.Checked = true;
            this.checkBoxHBMin.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBMin.Location = new System.Drawing.Point(6, 53);
            this.checkBoxHBMin.Name = "checkBoxHBMin";
            this.checkBoxHBMin.Size = new System.Drawing.Size(67, 17);
            this.checkBoxHBMin.TabIndex = 7;
            this.checkBoxHBMin.Text = "Minimum";
            this.checkBoxHBMin.UseVisualStyleBackColor = true;
            // 
            // checkBoxHBMax
            // 
            this.checkBoxHBMax.AutoSize = true;
            this.checkBoxHBMax.Checked = true;
            this.checkBoxHBMax.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBMax.Location = new System.Drawing.Point(6, 29);
            this.checkBoxHBMax.Name = "checkBoxHBMax";
            this.checkBoxHBMax.Size = new System.Drawing.Size(70, 17);
            this.checkBoxHBMax.TabIndex = 6;
            this.checkBoxHBMax.Text = "Maximum";
            this.checkBoxHBMax.UseVisualStyleBackColor = true;
            // 
            // tabPageHeartbeat2D
            // 
            this.tabPageHeartbeat2D.Controls.Add(this.tableLayoutPanelHB2D);
            this.tabPageHeartbeat2D.Location = new System.Drawing.Point(124, 4);
            this.tabPageHeartbeat2D.Name = "tabPageHeartbeat2D";
            this.tabPageHeartbeat2D.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageHeartbeat2D.Size = new System.Drawing.Size(164, 255);
            this.tabPageHeartbeat2D.TabIndex = 1;
            this.tabPageHeartbeat2D.Text = "Heartbeat 2D";
            this.tabPageHeartbeat2D.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelHB2D
            // 
            this.tableLayoutPanelHB2D.ColumnCount = 1;
            this.tableLayoutPanelHB2D.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelHB2D.Controls.Add(this.buttonExportHB2D, 0, 1);
            this.tableLayoutPanelHB2D.Controls.Add(this.groupBoxHB2D, 0, 0);
            this.tableLayoutPanelHB2D.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelHB2D.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelHB2D.Name = "tableLayoutPanelHB2D";
            this.tableLayoutPanelHB2D.RowCount = 2;
            this.tableLayoutPanelHB2D.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelHB2D.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelHB2D.Size = new System.Drawing.Size(158, 249);
            this.tableLayoutPanelHB2D.TabIndex = 0;
            // 
            // buttonExportHB2D
            // 
            this.buttonExportHB2D.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonExportHB2D.Location = new System.Drawing.Point(4, 205);
            this.buttonExportHB2D.Name = "buttonExportHB2D";
            this.buttonExportHB2D.Size = new System.Drawing.Size(150, 38);
            this.buttonExportHB2D.TabIndex = 4;
            this.buttonExportHB2D.Text = "Export 2D Heart Beat Data";
            this.buttonExportHB2D.UseVisualStyleBackColor = true;
            this.buttonExportHB2D.Click += new System.EventHandler(this.OnButtonExportHB2DClick);
            // 
            // groupBoxHB2D
            // 
            this.groupBoxHB2D.Controls.Add(this.checkBox2DVelocity);
            this.groupBoxHB2D.Controls.Add(this.checkBox2DActiveElectrodes);
            this.groupBoxHB2D.Controls.Add(this.checkBox2DTimeStamps);
            this.groupBoxHB2D.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxHB2D.Location = new System.Drawing.Point(3, 3);
            this.groupBoxHB2D.Name = "groupBoxHB2D";
            this.groupBoxHB2D.Size = new System.Drawing.Size(152, 193);
            this.groupBoxHB2D.TabIndex = 1;
            this.groupBoxHB2D.TabStop = false;
            this.groupBoxHB2D.Text = "2D Heart Beat Data";
            // 
            // checkBox2DVelocity
            // 
            this.checkBox2DVelocity.AutoSize = true;
            this.checkBox2DVelocity.Checked = true;
            this.checkBox2DVelocity.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox2DVelocity.Location = new System.Drawing.Point(6, 53);
            this.checkBox2DVelocity.Name = "checkBox2DVelocity";
            this.checkBox2DVelocity.Size = new System.Drawing.Size(120, 17);
            this.checkBox2DVelocity.TabIndex = 12;
            this.checkBox2DVelocity.Text = "Conduction Velocity";
            this.checkBox2DVelocity.UseVisualStyleBackColor = true;
            // 
            // checkBox2DActiveElectrodes
            // 
            this.checkBox2DActiveElectrodes.AutoSize = true;
            this.checkBox2DActiveElectrodes.Checked = true;
            this.checkBox2DActiveElectrodes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox2DActiveElectrodes.Location = new System.Drawing.Point(6, 29);
            this.checkBox2DActiveElectrodes.Name = "checkBox2DActiveElectrodes";
            this.checkBox2DActiveElectrodes.Size = new System.Drawing.Size(161, 17);
            this.checkBox2DActiveElectrodes.TabIndex = 11;
            this.checkBox2DActiveElectrodes.Text = "Number of Active Electrodes";
            this.checkBox2DActiveElectrodes.UseVisualStyleBackColor = true;
            // 
            // checkBox2DTimeStamps
            // 
            this.checkBox2DTimeStamps.AutoSize = true;
            this.checkBox2DTimeStamps.Checked = true;
            this.checkBox2DTimeStamps.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox2DTimeStamps.Location = new System.Drawing.Point(6, 77);
            this.checkBox2DTimeStamps.Name = "checkBox2DTimeStamps";
            this.checkBox2DTimeStamps.Size = new System.Drawing.Size(120, 17);
            this.checkBox2DTimeStamps.TabIndex = 10;
            this.checkBox2DTimeStamps.Text = "Electrode Latencies";
            this.checkBox2DTimeStamps.UseVisualStyleBackColor = true;
            // 
            // tabPageQT
            // 
            this.tabPageQT.Controls.Add(this.tableLayoutPanel1);
            this.tabPageQT.Location = new System.Drawing.Point(124, 4);
            this.tabPageQT.Name = "tabPageQT";
            this.tabPageQT.Size = new System.Drawing.Size(164, 255);
            this.tabPageQT.TabIndex = 2;
            this.tabPageQT.Text = "QT Interval";
            this.tabPageQT.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.buttonExportQT, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.groupBoxQT, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(3);
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(164, 255);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // buttonExportQT
            // 
            this.buttonExportQT.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonExportQT.Location = new System.Drawing.Point(7, 208);
            this.buttonExportQT.Name = "buttonExportQT";
            this.buttonExportQT.Size = new System.Drawing.Size(150, 38);
            this.buttonExportQT.TabIndex = 6;
            this.buttonExportQT.Text = "Export QT Interval Data";
            this.buttonExportQT.UseVisualStyleBackColor = true;
            this.buttonExportQT.Click += new System.EventHandler(this.OnButtonExportQTClick);
            // 
            // groupBoxQT
            // 
            this.groupBoxQT.Controls.Add(this.checkBoxQTAmplitude);
            this.groupBoxQT.Controls.Add(this.checkBoxQTTimeStamp);
            this.groupBoxQT.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxQT.Location = new System.Drawing.Point(6, 6);
            this.groupBoxQT.Name = "groupBoxQT";
            this.groupBoxQT.Size = new System.Drawing.Size(152, 193);
            this.groupBoxQT.TabIndex = 1;
            this.groupBoxQT.TabStop = false;
            this.groupBoxQT.Text = "QT from Averages";
            // 
            // checkBoxQTAmplitude
            // 
            this.checkBoxQTAmplitude.AutoSize = true;
            this.checkBoxQTAmplitude.Checked = true;
            this.checkBoxQTAmplitude.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxQTAmplitude.Location = new System.Drawing.Point(6, 53);
            this.checkBoxQTAmplitude.Name = "checkBoxQTAmplitude";
            this.checkBoxQTAmplitude.Size = new System.Drawing.Size(131, 17);
            this.checkBoxQTAmplitude.TabIndex = 3;
            this.checkBoxQTAmplitude.Text = "T Detection Amplitude";
            this.checkBoxQTAmplitude.UseVisualStyleBackColor = true;
            // 
            // checkBoxQTTimeStamp
            // 
            this.checkBoxQTTimeStamp.AutoSize = true;
            this.checkBoxQTTimeStamp.Checked = true;
            this.checkBoxQTTimeStamp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxQTTimeStamp.Location = new System.Drawing.Point(6, 29);
            this.checkBoxQTTimeStamp.Name = "checkBoxQTTimeStamp";
            this.checkBoxQTTimeStamp.Size = new System.Drawing.Size(136, 17);
            this.checkBoxQTTimeStamp.TabIndex = 2;
            this.checkBoxQTTimeStamp.Text = "T Detection Timestamp";
            this.checkBoxQTTimeStamp.UseVisualStyleBackColor = true;
            // 
            // tabPageMinMax
            // 
            this.tabPageMinMax.Controls.Add(this.tableLayoutPanel4);
            this.tabPageMinMax.Location = new System.Drawing.Point(124, 4);
            this.tabPageMinMax.Name = "tabPageMinMax";
            this.tabPageMinMax.Size = new System.Drawing.Size(164, 255);
            this.tabPageMinMax.TabIndex = 5;
            this.tabPageMinMax.Text = "Min-Max";
            this.tabPageMinMax.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 1;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Controls.Add(this.buttonMinMax, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.groupBoxMinMax, 0, 0);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.Padding = new System.Windows.Forms.Padding(3);
            this.tableLayoutPanel4.RowCount = 2;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(164, 255);
            this.tableLayoutPanel4.TabIndex = 3;
            // 
            // buttonMinMax
            // 
            this.buttonMinMax.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonMinMax.Location = new System.Drawing.Point(7, 208);
            this.buttonMinMax.Name = "buttonMinMax";
            this.buttonMinMax.Size = new System.Drawing.Size(150, 38);
            this.buttonMinMax.TabIndex = 7;
            this.buttonMinMax.Text = "Export Min-Max";
            this.buttonMinMax.UseVisualStyleBackColor = true;
            this.buttonMinMax.Click += new System.EventHandler(this.OnButtonMinMaxClick);
            // 
            // groupBoxMinMax
            // 
            this.groupBoxMinMax.Controls.Add(this.radioButtonTrace);
            this.groupBoxMinMax.Controls.Add(this.radioButtonAggregated);
            this.groupBoxMinMax.Controls.Add(this.checkBoxMinMaxSamples);
            this.groupBoxMinMax.Controls.Add(this.checkBoxMinMaxDifference);
            this.groupBoxMinMax.Controls.Add(this.checkBoxMinMaxMaxTS);
            this.groupBoxMinMax.Controls.Add(this.checkBoxMinMaxMinTS);
            this.groupBoxMinMax.Controls.Add(this.checkBoxMinMaxMax);
            this.groupBoxMinMax.Controls.Add(this.checkBoxMinMaxMin);
            this.groupBoxMinMax.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxMinMax.Location = new System.Drawing.Point(6, 6);
            this.groupBoxMinMax.Name = "groupBoxMinMax";
            this.groupBoxMinMax.Size = new System.Drawing.Size(152, 193);
            this.groupBoxMinMax.TabIndex = 2;
            this.groupBoxMinMax.TabStop = false;
            this.groupBoxMinMax.Text = "Min-Max Analysis";
            // 
            // radioButtonTrace
            // 
            this.radioButtonTrace.AutoSize = true;
            this.radioButtonTrace.Location = new System.Drawing.Point(98, 19);
            this.radioButtonTrace.Name = "radioButtonTrace";
            this.radioButtonTrace.Size = new System.Drawing.Size(102, 17);
            this.radioButtonTrace.TabIndex = 19;
            this.radioButtonTrace.Text = "Averaged Trace";
            this.radioButtonTrace.UseVisualStyleBackColor = true;
            this.radioButtonTrace.CheckedChanged += new System.EventHandler(this.OnRadioButtonTraceCheckedChanged);
            // 
            // radioButtonAggregated
            // 
            this.radioButtonAggregated.AutoSize = true;
            this.radioButtonAggregated.Checked = true;
            this.radioButtonAggregated.Location = new System.Drawing.Point(6, 19);
            this.radioButtonAggregated.Name = "radioButtonAggregated";
            this.radioButtonAggregated.Size = new System.Drawing.Size(80, 17);
            this.radioButtonAggregated.TabIndex = 18;
            this.radioButtonAggregated.TabStop = true;
            this.radioButtonAggregated.Text = "Aggregated";
            this.radioButtonAggregated.UseVisualStyleBackColor = true;
            // 
            // checkBoxMinMaxSamples
            // 
            this.checkBoxMinMaxSamples.AutoSize = true;
            this.checkBoxMinMaxSamples.Checked = true;
            this.checkBoxMinMaxSamples.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMinMaxSamples.Location = new System.Drawing.Point(6, 160);
            this.checkBoxMinMaxSamples.Name = "checkBoxMinMaxSamples";
            this.checkBoxMinMaxSamples.Size = new System.Drawing.Size(66, 17);
            this.checkBoxMinMaxSamples.TabIndex = 17;
            this.checkBoxMinMaxSamples.Text = "Samples";
            this.checkBoxMinMaxSamples.UseVisualStyleBackColor = true;
            // 
            // checkBoxMinMaxDifference
            // 
            this.checkBoxMinMaxDifference.AutoSize = true;
            this.checkBoxMinMaxDifference.Checked = true;
            this.checkBoxMinMaxDifference.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMinMaxDifference.Location = new System.Drawing.Point(6, 137);
            this.checkBoxMinMaxDifference.Name = "checkBoxMinMaxDifference";
            this.checkBoxMinMaxDifference.Size = new System.Drawing.Size(75, 17);
            this.checkBoxMinMaxDifference.TabIndex = 16;
            this.checkBoxMinMaxDifference.Text = "Difference";
            this.checkBoxMinMaxDifference.UseVisualStyleBackColor = true;
            // 
            // checkBoxMinMaxMaxTS
            // 
            this.checkBoxMinMaxMaxTS.AutoSize = true;
            this.checkBoxMinMaxMaxTS.Checked = true;
            this.checkBoxMinMaxMaxTS.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMinMaxMaxTS.Location = new System.Drawing.Point(6, 114);
            this.checkBoxMinMaxMaxTS.Name = "checkBoxMinMaxMaxTS";
            this.checkBoxMinMaxMaxTS.Size = new System.Drawing.Size(124, 17);
            this.checkBoxMinMaxMaxTS.TabIndex = 15;
            this.checkBoxMinMaxMaxTS.Text = "Maximum Timestamp";
            this.checkBoxMinMaxMaxTS.UseVisualStyleBackColor = true;
            // 
            // checkBoxMinMaxMinTS
            // 
            this.checkBoxMinMaxMinTS.AutoSize = true;
            this.checkBoxMinMaxMinTS.Checked = true;
            this.checkBoxMinMaxMinTS.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMinMaxMinTS.Location = new System.Drawing.Point(6, 91);
            this.checkBoxMinMaxMinTS.Name = "checkBoxMinMaxMinTS";
            this.checkBoxMinMaxMinTS.Size = new System.Drawing.Size(121, 17);
            this.checkBoxMinMaxMinTS.TabIndex = 14;
            this.checkBoxMinMaxMinTS.Text = "Minimum Timestamp";
            this.checkBoxMinMaxMinTS.UseVisualStyleBackColor = true;
            // 
            // checkBoxMinMaxMax
            // 
            this.checkBoxMinMaxMax.AutoSize = true;
            this.checkBoxMinMaxMax.Checked = true;
            this.checkBoxMinMaxMax.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMinMaxMax.Location = new System.Drawing.Point(6, 68);
            this.checkBoxMinMaxMax.Name = "checkBoxMinMaxMax";
            this.checkBoxMinMaxMax.Size = new System.Drawing.Size(70, 17);
            this.checkBoxMinMaxMax.TabIndex = 13;
            this.checkBoxMinMaxMax.Text = "Maximum";
            this.checkBoxMinMaxMax.UseVisualStyleBackColor = true;
            // 
            // checkBoxMinMaxMin
            // 
            this.checkBoxMinMaxMin.AutoSize = true;
            this.checkBoxMinMaxMin.Checked = true;
            this.checkBoxMinMaxMin.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMinMaxMin.Location = new System.Drawing.Point(6, 44);
            this.checkBoxMinMaxMin.Name = "checkBoxMinMaxMin";
            this.checkBoxMinMaxMin.Size = new System.Drawing.Size(67, 17);
            this.checkBoxMinMaxMin.TabIndex = 12;
            this.checkBoxMinMaxMin.Text = "Minimum";
            this.checkBoxMinMaxMin.UseVisualStyleBackColor = true;
            // 
            // tabPageDoseResponse
            // 
            this.tabPageDoseResponse.Controls.Add(this.tableLayoutPanelDRCardio);
            this.tabPageDoseResponse.Location = new System.Drawing.Point(124, 4);
            this.tabPageDoseResponse.Name = "tabPageDoseResponse";
            this.tabPageDoseResponse.Size = new System.Drawing.Size(164, 255);
            this.tabPageDoseResponse.TabIndex = 3;
            this.tabPageDoseResponse.Text = "Dose Response";
            this.tabPageDoseResponse.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelDRCardio
            // 
            this.tableLayoutPanelDRCardio.ColumnCount = 1;
            this.tableLayoutPanelDRCardio.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelDRCardio.Controls.Add(this.buttonDoseResponseCardio, 0, 1);
            this.tableLayoutPanelDRCardio.Controls.Add(this.groupBoxDRCardio, 0, 0);
            this.tableLayoutPanelDRCardio.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelDRCardio.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelDRCardio.Name = "tableLayoutPanelDRCardio";
            this.tableLayoutPanelDRCardio.Padding = new System.Windows.Forms.Padding(3);
            this.tableLayoutPanelDRCardio.RowCount = 2;
            this.tableLayoutPanelDRCardio.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelDRCardio.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelDRCardio.Size = new System.Drawing.Size(164, 255);
            this.tableLayoutPanelDRCardio.TabIndex = 1;
            // 
            // buttonDoseResponseCardio
            // 
            this.buttonDoseResponseCardio.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonDoseResponseCardio.Location = new System.Drawing.Point(7, 208);
            this.buttonDoseResponseCardio.Name = "buttonDoseResponseCardio";
            this.buttonDoseResponseCardio.Size = new System.Drawing.Size(150, 38);
            this.buttonDoseResponseCardio.TabIndex = 6;
            this.buttonDoseResponseCardio.Text = "Export Dose-Response";
            this.buttonDoseResponseCardio.UseVisualStyleBackColor = true;
            this.buttonDoseResponseCardio.Click += new System.EventHandler(this.OnButtonDoseResponseCardioClick);
            // 
            // groupBoxDRCardio
            // 
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDR2DVelocity);
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDRMinMax);
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDRRRIntervalCV);
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDRPeak2Peak);
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDRRRInterval);
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDRSlope);
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDRFPDuration);
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDRActiveChannelsCardio);
            this.groupBoxDRCardio.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxDRCardio.Location = new System.Drawing.Point(6, 6);
            this.groupBoxDRCardio.Name = "groupBoxDRCardio";
            this.groupBoxDRCardio.Size = new System.Drawing.Size(152, 193);
            this.groupBoxDRCardio.TabIndex = 0;
            this.groupBoxDRCardio.TabStop = false;
            this.groupBoxDRCardio.Text = "Dose-Response Results";
            // 
            // checkBoxDR2DVelocity
            // 
            this.checkBoxDR2DVelocity.AutoSize = true;
            this.checkBoxDR2DVelocity.Checked = true;
            this.checkBoxDR2DVelocity.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDR2DVelocity.Location = new System.Drawing.Point(6, 190);
            this.checkBoxDR2DVelocity.Name = "checkBoxDR2DVelocity";
            this.checkBoxDR2DVelocity.Size = new System.Drawing.Size(93, 17);
            this.checkBoxDR2DVelocity.TabIndex = 12;
            this.checkBoxDR2DVelocity.Text = "Mean Velocity";
            this.checkBoxDR2DVelocity.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRMinMax
            // 
            this.checkBoxDRMinMax.AutoSize = true;
            this.checkBoxDRMinMax.Checked = true;
            this.checkBoxDRMinMax.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRMinMax.Location = new System.Drawing.Point(6, 167);
            this.checkBoxDRMinMax.Name = "checkBoxDRMinMax";
            this.checkBoxDRMinMax.Size = new System.Drawing.Size(66, 17);
            this.checkBoxDRMinMax.TabIndex = 9;
            this.checkBoxDRMinMax.Text = "Min-Max";
            this.checkBoxDRMinMax.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRRRIntervalCV
            // 
            this.checkBoxDRRRIntervalCV.AutoSize = true;
            this.checkBoxDRRRIntervalCV.Checked = true;
            this.checkBoxDRRRIntervalCV.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRRRIntervalCV.Location = new System.Drawing.Point(6, 99);
            this.checkBoxDRRRIntervalCV.Name = "checkBoxDRRRIntervalCV";
            this.checkBoxDRRRIntervalCV.Size = new System.Drawing.Size(97, 17);
            this.checkBoxDRRRIntervalCV.TabIndex = 8;
            this.checkBoxDRRRIntervalCV.Text = "CV RR Interval";
            this.checkBoxDRRRIntervalCV.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRPeak2Peak
            // 
            this.checkBoxDRPeak2Peak.AutoSize = true;
            this.checkBoxDRPeak2Peak.Checked = true;
            this.checkBoxDRPeak2Peak.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRPeak2Peak.Location = new System.Drawing.Point(6, 121);
            this.checkBoxDRPeak2Peak.Name = "checkBoxDRPeak2Peak";
            this.checkBoxDRPeak2Peak.Size = new System.Drawing.Size(170, 17);
            this.checkBoxDRPeak2Peak.TabIndex = 7;
            this.checkBoxDRPeak2Peak.Text = "Mean Peak-to-Peak Amplitude";
            this.checkBoxDRPeak2Peak.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRRRInterval
            // 
            this.checkBoxDRRRInterval.AutoSize = true;
            this.checkBoxDRRRInterval.Checked = true;
            this.checkBoxDRRRInterval.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRRRInterval.Location = new System.Drawing.Point(6, 76);
            this.checkBoxDRRRInterval.Name = "checkBoxDRRRInterval";
            this.checkBoxDRRRInterval.Size = new System.Drawing.Size(110, 17);
            this.checkBoxDRRRInterval.TabIndex = 6;
            this.checkBoxDRRRInterval.Text = "Mean RR Interval";
            this.checkBoxDRRRInterval.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRSlope
            // 
            this.checkBoxDRSlope.AutoSize = true;
            this.checkBoxDRSlope.Checked = true;
            this.checkBoxDRSlope.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRSlope.Location = new System.Drawing.Point(6, 53);
            this.checkBoxDRSlope.Name = "checkBoxDRSlope";
            this.checkBoxDRSlope.Size = new System.Drawing.Size(83, 17);
            this.checkBoxDRSlope.TabIndex = 5;
            this.checkBoxDRSlope.Text = "Mean Slope";
            this.checkBoxDRSlope.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRFPDuration
            // 
            this.checkBoxDRFPDuration.AutoSize = true;
            this.checkBoxDRFPDuration.Checked = true;
            this.checkBoxDRFPDuration.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRFPDuration.Location = new System.Drawing.Point(6, 29);
            this.checkBoxDRFPDuration.Name = "checkBoxDRFPDuration";
            this.checkBoxDRFPDuration.Size = new System.Drawing.Size(82, 17);
            this.checkBoxDRFPDuration.TabIndex = 4;
            this.checkBoxDRFPDuration.Text = "FP Duration";
            this.checkBoxDRFPDuration.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRActiveChannelsCardio
            // 
            this.checkBoxDRActiveChannelsCardio.AutoSize = true;
            this.checkBoxDRActiveChannelsCardio.Checked = true;
            this.checkBoxDRActiveChannelsCardio.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRActiveChannelsCardio.Location = new System.Drawing.Point(6, 144);
            this.checkBoxDRActiveChannelsCardio.Name = "checkBoxDRActiveChannelsCardio";
            this.checkBoxDRActiveChannelsCardio.Size = new System.Drawing.Size(103, 17);
            this.checkBoxDRActiveChannelsCardio.TabIndex = 4;
            this.checkBoxDRActiveChannelsCardio.Text = "Active Channels";
            this.checkBoxDRActiveChannelsCardio.UseVisualStyleBackColor = true;
            // 
            // tabPageCipaTemplate
            // 
            this.tabPageCipaTemplate.Controls.Add(this.tableLayoutPanel3);
            this.tabPageCipaTemplate.Location = new System.Drawing.Point(124, 4);
            this.tabPageCipaTemplate.Name = "tabPageCipaTemplate";
            this.tabPageCipaTemplate.Size = new System.Drawing.Size(164, 255);
            this.tabPageCipaTemplate.TabIndex = 4;
            this.tabPageCipaTemplate.Text = "CiPA Template";
            this.tabPageCipaTemplate.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.buttonExportCipa, 0, 1);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.Padding = new System.Windows.Forms.Padding(3);
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(164, 255);
            this.tableLayoutPanel3.TabIndex = 2;
            // 
            // buttonExportCipa
            // 
            this.buttonExportCipa.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonExportCipa.Location = new System.Drawing.Point(7, 208);
            this.buttonExportCipa.Name = "buttonExportCipa";
            this.buttonExportCipa.Size = new System.Drawing.Size(150, 38);
            this.buttonExportCipa.TabIndex = 6;
            this.buttonExportCipa.Text = "Export CiPA Template";
            this.buttonExportCipa.UseVisualStyleBackColor = true;
            this.buttonExportCipa.Click += new System.EventHandler(this.OnButtonExportCipaClick);
            // 
            // checkBoxPSTHMeanSpikeCount
            // 
            this.checkBoxPSTHMeanSpikeCount.AutoSize = true;
            this.checkBoxPSTHMeanSpikeCount.Checked = true;
            this.checkBoxPSTHMeanSpikeCount.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxPSTHMeanSpikeCount.Location = new System.Drawing.Point(9, 75);
            this.checkBoxPSTHMeanSpikeCount.Name = "checkBoxPSTHMeanSpikeCount";
            this.checkBoxPSTHMeanSpikeCount.Size = new System.Drawing.Size(114, 17);
            this.checkBoxPSTHMeanSpikeCount.TabIndex = 12;
            this.checkBoxPSTHMeanSpikeCount.Text = "Mean Spike Count";
            this.checkBoxPSTHMeanSpikeCount.UseVisualStyleBackColor = true;
            // 
            // checkBoxPSTHSpikesPerSecond
            // 
            this.checkBoxPSTHSpikesPerSecond.AutoSize = true;
            this.checkBoxPSTHSpikesPerSecond.Checked = true;
            this.checkBoxPSTHSpikesPerSecond.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxPSTHSpikesPerSecond.Location = new System.Drawing.Point(9, 99);
            this.checkBoxPSTHSpikesPerSecond.Name = "checkBoxPSTHSpikesPerSecond";
            this.checkBoxPSTHSpikesPerSecond.Size = new System.Drawing.Size(117, 17);
            this.checkBoxPSTHSpikesPerSecond.TabIndex = 13;
            this.checkBoxPSTHSpikesPerSecond.Text = "Spikes Per Second";
            this.checkBoxPSTHSpikesPerSecond.UseVisualStyleBackColor = true;
            // 
            // checkBoxPSTHSpikeCount
            // 
            this.checkBoxPSTHSpikeCount.AutoSize = true;
            this.checkBoxPSTHSpikeCount.Checked = true;
            this.checkBoxPSTHSpikeCount.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxPSTHSpikeCount.Location = new System.Drawing.Point(9, 51);
            this.checkBoxPSTHSpikeCount.Name = "checkBoxPSTHSpikeCount";
            this.checkBoxPSTHSpikeCount.Size = new System.Drawing.Size(111, 17);
            this.checkBoxPSTHSpikeCount.TabIndex = 11;
            this.checkBoxPSTHSpikeCount.Text = "Total Spike Count";
            this.checkBoxPSTHSpikeCount.UseVisualStyleBackColor = true;
            // 
            // checkBoxPSTHTraceCount
            // 
            this.checkBoxPSTHTraceCount.AutoSize = true;
            this.checkBoxPSTHTraceCount.Checked = true;
            this.checkBoxPSTHTraceCount.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxPSTHTraceCount.Location = new System.Drawing.Point(9, 27);
            this.checkBoxPSTHTraceCount.Name = "checkBoxPSTHTraceCount";
            this.checkBoxPSTHTraceCount.Size = new System.Drawing.Size(85, 17);
            this.checkBoxPSTHTraceCount.TabIndex = 10;
            this.checkBoxPSTHTraceCount.Text = "Trace Count";
            this.checkBoxPSTHTraceCount.UseVisualStyleBackColor = true;
            // 
            // experimentElectrodeSelection
            // 
            this.experimentElectrodeSelection.AllowWellActiveStateChange = false;
            this.experimentElectrodeSelection.ButtonSelectAllVisible = false;
            this.experimentElectrodeSelection.ClearSelectedGroupButtonVisible = true;
            this.experimentElectrodeSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.experimentElectrodeSelection.GroupButtonsEnabled = true;
            this.experimentElectrodeSelection.GroupButtonsVisible = true;
            this.experimentElectrodeSelection.Location = new System.Drawing.Point(0, 0);
            this.experimentElectrodeSelection.MultiSelect = false;
            this.experimentElectrodeSelection.Name = "experimentElectrodeSelection";
            this.experimentElectrodeSelection.SelectedGroup = 0;
            this.experimentElectrodeSelection.Size = new System.Drawing.Size(803, 436);
            this.experimentElectrodeSelection.TabIndex = 0;
            // 
            // ExportAnalyzerResultsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1155, 442);
            this.Controls.Add(this.tableLayoutPanelOuter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportAnalyzerResultsDlg";
            this.Text = "Export Results";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnExportAnalyzerResultsDlgFormClosing);
            this.Load += new System.EventHandler(this.OnExportResultsDlgLoad);
            this.tableLayoutPanelOuter.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.tabControlNeuro.ResumeLayout(false);
            this.tabPageTimeStamps.ResumeLayout(false);
            this.groupBoxTimestamps.ResumeLayout(false);
            this.groupBoxTimestamps.PerformLayout();
            this.tabPagePSTH.ResumeLayout(false);
            this.groupBoxPSTH.ResumeLayout(false);
            this.groupBoxPSTH.PerformLayout();
            this.tabPageBursts.ResumeLayout(false);
            this.groupBoxBursts.ResumeLayout(false);
            this.groupBoxBursts.PerformLayout();
            this.tabPageNetworkBursts.ResumeLayout(false);
            this.groupBoxNetworkBursts.ResumeLayout(false);
            this.groupBoxNetworkBursts.PerformLayout();
            this.tabPageDoseResponseNeuro.ResumeLayout(false);
            this.groupBoxDoseResponse.ResumeLayout(false);
            this.groupBoxDoseResponse.PerformLayout();
            this.tabControlCardio.ResumeLayout(false);
            this.tabPageHeartbeat.ResumeLayout(false);
            this.tableLayoutPanelHeartbeats.ResumeLayout(false);
            this.groupBoxNaPeaks.ResumeLayout(false);
            this.groupBoxNaPeaks.PerformLayout();
            this.tabPageHeartbeat2D.ResumeLayout(false);
            this.tableLayoutPanelHB2D.ResumeLayout(false);
            this.groupBoxHB2D.ResumeLayout(false);
            this.groupBoxHB2D.PerformLayout();
            this.tabPageQT.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.groupBoxQT.ResumeLayout(false);
            this.groupBoxQT.PerformLayout();
            this.tabPageMinMax.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.groupBoxMinMax.ResumeLayout(false);
            this.groupBoxMinMax.PerformLayout();
            this.tabPageDoseResponse.ResumeLayout(false);
            this.tableLayoutPanelDRCardio.ResumeLayout(false);
            this.groupBoxDRCardio.ResumeLayout(false);
            this.groupBoxDRCardio.PerformLayout();
            this.tabPageCipaTemplate.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOuter;
        private System.Windows.Forms.Panel panel1;
        private Multiwell.GUI.SettingsDialogs.MultiExperimentElectrodeSelection 
            experimentElectrodeSelection;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TabControl tabControlCardio;
        private System.Windows.Forms.TabPage tabPageHeartbeat;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelHeartbeats;
        private System.Windows.Forms.GroupBox groupBoxNaPeaks;
        private System.Windows.Forms.CheckBox checkBoxHBRRInterval;
        private System.Windows.Forms.CheckBox checkBoxHBAmplitude;
        private System.Windows.Forms.CheckBox checkBoxHBSlope;
        private System.Windows.Forms.CheckBox checkBoxHBDuration;
        private System.Windows.Forms.CheckBox checkBoxHBMaxSlope;
        private System.Windows.Forms.CheckBox checkBoxHBMin;
        private System.Windows.Forms.CheckBox checkBoxHBMax;
        private System.Windows.Forms.TabPage tabPageHeartbeat2D;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelHB2D;
        private System.Windows.Forms.GroupBox groupBoxHB2D;
        private System.Windows.Forms.CheckBox checkBox2DActiveElectrodes;
        private System.Windows.Forms.CheckBox checkBox2DTimeStamps;
        private System.Windows.Forms.TabPage tabPageQT;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.GroupBox groupBoxQT;
        private System.Windows.Forms.CheckBox checkBoxQTAmplitude;
        private System.Windows.Forms.CheckBox checkBoxQTTimeStamp;
        private System.Windows.Forms.TabControl tabControlNeuro;
        private System.Windows.Forms.TabPage tabPageTimeStamps;
        private System.Windows.Forms.GroupBox groupBoxTimestamps;
        private System.Windows.Forms.Button buttonExportSpikes;
        private System.Windows.Forms.TabPage tabPageBursts;
        private System.Windows.Forms.GroupBox groupBoxBursts;
        private System.Windows.Forms.Button buttonExportBursts;
        private System.Windows.Forms.CheckBox checkBoxSpikeRate;
        private System.Windows.Forms.CheckBox checkBoxSpikeCount;
        private System.Windows.Forms.CheckBox checkBoxDuration;
        private System.Windows.Forms.CheckBox checkBoxStartTimeStamp;
        private System.Windows.Forms.TabPage tabPageDoseResponseNeuro;
        private System.Windows.Forms.TabPage tabPageDoseResponse;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelDRCardio;
        private System.Windows.Forms.GroupBox groupBoxDRCardio;
        private System.Windows.Forms.CheckBox checkBoxDRPeak2Peak;
        private System.Windows.Forms.CheckBox checkBoxDRRRInterval;
        private System.Windows.Forms.CheckBox checkBoxDRSlope;
        private System.Windows.Forms.CheckBox checkBoxDRFPDuration;
        private System.Windows.Forms.CheckBox checkBoxDRActiveChannelsCardio;
        private System.Windows.Forms.CheckBox checkBoxSpikeMaxAmplitude; 
        private System.Windows.Forms.CheckBox checkBoxSpikeTimestamp;
        private System.Windows.Forms.CheckBox checkBoxSpikePeakToPeak;
        private System.Windows.Forms.CheckBox checkBoxSpikeMinAmplitude;
        private System.Windows.Forms.TabPage tabPageCipaTemplate;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.CheckBox checkBoxDRRRIntervalCV;
        private System.Windows.Forms.TabPage tabPageMinMax;
        private System.Windows.Forms.GroupBox groupBoxMinMax;
        private System.Windows.Forms.CheckBox checkBoxMinMaxMaxTS;
        private System.Windows.Forms.CheckBox checkBoxMinMaxMinTS;
        private System.Windows.Forms.CheckBox checkBoxMinMaxMax;
        private System.Windows.Forms.CheckBox checkBoxMinMaxMin;
        private System.Windows.Forms.CheckBox checkBoxMinMaxSamples;
        private System.Windows.Forms.CheckBox checkBoxMinMaxDifference;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.Button buttonExportHeartBeats;
        private System.Windows.Forms.CheckBox checkBoxDRMinMax;
        private System.Windows.Forms.Button buttonExportHB2D;
        private System.Windows.Forms.Button buttonExportQT;
        private System.Windows.Forms.Button buttonMinMax;
        private System.Windows.Forms.Button buttonDoseResponseCardio;
        private System.Windows.Forms.Button buttonExportCipa;
        private System.Windows.Forms.RadioButton radioButtonTrace;
        private System.Windows.Forms.RadioButton radioButtonAggregated;
        private System.Windows.Forms.TabPage tabPageNetworkBursts;
        private System.Windows.Forms.GroupBox groupBoxNetworkBursts;
        private System.Windows.Forms.Button buttonExportNetworkBursts;
        private System.Windows.Forms.CheckBox checkBoxNBDuration;
        private System.Windows.Forms.CheckBox checkBoxNBStartTimestamp;
        private System.Windows.Forms.GroupBox groupBoxDoseResponse;
        private System.Windows.Forms.Button buttonDoseResponseNeuro;
        private System.Windows.Forms.CheckBox checkBoxDRNetworkBursts;
        private System.Windows.Forms.CheckBox checkBoxDRBursts;
        private System.Windows.Forms.CheckBox checkBoxDRSpikes;
        private System.Windows.Forms.CheckBox checkBoxDRActiveChannelsNeuro;
        private System.Windows.Forms.CheckBox checkBoxNBSpikeFrequency;
        private System.Windows.Forms.CheckBox checkBoxNBSpikeCount;
        private System.Windows.Forms.CheckBox checkBox2DVelocity;
        private System.Windows.Forms.CheckBox checkBoxDR2DVelocity;
        private System.Windows.Forms.TabPage tabPagePSTH;
        private System.Windows.Forms.GroupBox groupBoxPSTH;
        private System.Windows.Forms.Button buttonExportPSTH;
        private System.Windows.Forms.CheckBox checkBoxPSTHMeanSpikeCount;
        private System.Windows.Forms.CheckBox checkBoxPSTHSpikesPerSecond;
        private System.Windows.Forms.CheckBox checkBoxPSTHSpikeCount;
        private System.Windows.Forms.CheckBox checkBoxPSTHTraceCount;
    }
}
