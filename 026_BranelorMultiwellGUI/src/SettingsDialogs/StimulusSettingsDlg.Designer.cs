namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class StimulusSettingsDlg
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
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelStimulus = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxStimulus = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.labelPhase2Duration = new System.Windows.Forms.Label();
            this.labelPhase1Duration = new System.Windows.Forms.Label();
            this.labelPhase2Amplitude = new System.Windows.Forms.Label();
            this.labelPhase1Amplitude = new System.Windows.Forms.Label();
            this.labelIPI = new System.Windows.Forms.Label();
            this.labelPhase2 = new System.Windows.Forms.Label();
            this.labelPhase1 = new System.Windows.Forms.Label();
            this.checkBoxSymmetric = new System.Windows.Forms.CheckBox();
            this.groupBoxStimulationMode = new System.Windows.Forms.GroupBox();
            this.radioButtonCurrent = new System.Windows.Forms.RadioButton();
            this.radioButtonVoltage = new System.Windows.Forms.RadioButton();
            this.groupBoxBurst = new System.Windows.Forms.GroupBox();
            this.labelIBIUnit = new System.Windows.Forms.Label();
            this.labelIBI = new System.Windows.Forms.Label();
            this.labelPulseCount = new System.Windows.Forms.Label();
            this.checkBoxBurstOn = new System.Windows.Forms.CheckBox();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tChart = new Steema.TeeChart.TChart();
            this.tChartTiming = new Steema.TeeChart.TChart();
            this.nudUnitIPI = new System.Windows.Forms.NumericUpDown();
            this.nudUnitPhase2Amplitude = new System.Windows.Forms.NumericUpDown();
            this.nudUnitPhase2Duration = new System.Windows.Forms.NumericUpDown();
            this.nudUnitPhase1Amplitude = new System.Windows.Forms.NumericUpDown();
            this.nudUnitPhase1Duration = new System.Windows.Forms.NumericUpDown();
            this.nudIBI = new System.Windows.Forms.NumericUpDown();
            this.nudPulseCount = new System.Windows.Forms.NumericUpDown();
            this.groupBoxImport = new System.Windows.Forms.GroupBox();
            this.buttonImportAscii = new System.Windows.Forms.Button();
            this.tableLayoutPanel.SuspendLayout();
            this.tableLayoutPanelStimulus.SuspendLayout();
            this.groupBoxStimulus.SuspendLayout();
            this.groupBoxStimulationMode.SuspendLayout();
            this.groupBoxBurst.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudUnitIPI)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudUnitPhase2Amplitude)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudUnitPhase2Duration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudUnitPhase1Amplitude)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudUnitPhase1Duration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudIBI)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPulseCount)).BeginInit();
            this.groupBoxImport.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.tableLayoutPanelStimulus, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.splitContainer, 0, 1);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 39.3617F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 60.6383F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(835, 376);
            this.tableLayoutPanel.TabIndex = 1;
            // 
            // tableLayoutPanelStimulus
            // 
            this.tableLayoutPanelStimulus.ColumnCount = 5;
            this.tableLayoutPanelStimulus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanelStimulus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 17.31224F));
            this.tableLayoutPanelStimulus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.28988F));
            this.tableLayoutPanelStimulus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 24.69894F));
            this.tableLayoutPanelStimulus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 24.69894F));
            this.tableLayoutPanelStimulus.Controls.Add(this.groupBoxStimulus, 2, 0);
            this.tableLayoutPanelStimulus.Controls.Add(this.groupBoxStimulationMode, 1, 0);
            this.tableLayoutPanelStimulus.Controls.Add(this.groupBoxBurst, 3, 0);
            this.tableLayoutPanelStimulus.Controls.Add(this.groupBoxImport, 0, 0);
            this.tableLayoutPanelStimulus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelStimulus.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelStimulus.Name = "tableLayoutPanelStimulus";
            this.tableLayoutPanelStimulus.RowCount = 1;
            this.tableLayoutPanelStimulus.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelStimulus.Size = new System.Drawing.Size(829, 141);
            this.tableLayoutPanelStimulus.TabIndex = 1;
            // 
            // groupBoxStimulus
            // 
            this.groupBoxStimulus.Controls.Add(this.label1);
            this.groupBoxStimulus.Controls.Add(this.labelPhase2Duration);
            this.groupBoxStimulus.Controls.Add(this.labelPhase1Duration);
            this.groupBoxStimulus.Controls.Add(this.labelPhase2Amplitude);
            this.groupBoxStimulus.Controls.Add(this.labelPhase1Amplitude);
            this.groupBoxStimulus.Controls.Add(this.nudUnitIPI);
            this.groupBoxStimulus.Controls.Add(this.nudUnitPhase2Amplitude);
            this.groupBoxStimulus.Controls.Add(this.nudUnitPhase2Duration);
            this.groupBoxStimulus.Controls.Add(this.nudUnitPhase1Amplitude);
            this.groupBoxStimulus.Controls.Add(this.nudUnitPhase1Duration);
            this.groupBoxStimulus.Controls.Add(this.labelIPI);
            this.groupBoxStimulus.Controls.Add(this.labelPhase2);
            this.groupBoxStimulus.Controls.Add(this.labelPhase1);
            this.groupBoxStimulus.Controls.Add(this.checkBoxSymmetric);
            this.groupBoxStimulus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxStimulus.Location = new System.Drawing.Point(196, 3);
            this.groupBoxStimulus.Name = "groupBoxStimulus";
            this.groupBoxStimulus.Size = new System.Drawing.Size(249, 135);
            this.groupBoxStimulus.TabIndex = 0;
            this.groupBoxStimulus.TabStop = false;
            this.groupBoxStimulus.Text = "Stimulus";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(134, 101);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(20, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "ms";
            this.toolTip.SetToolTip(this.label1, "Interval between two pulses");
            // 
            // labelPhase2Duration
            // 
            this.labelPhase2Duration.AutoSize = true;
            this.labelPhase2Duration.Location = new System.Drawing.Point(134, 75);
            this.labelPhase2Duration.Name = "labelPhase2Duration";
            this.labelPhase2Duration.Size = new System.Drawing.Size(18, 13);
            this.labelPhase2Duration.TabIndex = 12;
            this.labelPhase2Duration.Text = "µs";
            this.toolTip.SetToolTip(this.labelPhase2Duration, "Duration of the 2nd rectangular phase");
            // 
            // labelPhase1Duration
            // 
            this.labelPhase1Duration.AutoSize = true;
            this.labelPhase1Duration.Location = new System.Drawing.Point(134, 49);
            this.labelPhase1Duration.Name = "labelPhase1Duration";
            this.labelPhase1Duration.Size = new System.Drawing.Size(18, 13);
            this.labelPhase1Duration.TabIndex = 11;
            this.labelPhase1Duration.Text = "µs";
            this.toolTip.SetToolTip(this.labelPhase1Duration, "Duration of the 1st rectangular phase");
            // 
            // labelPhase2Amplitude
            // 
            this.labelPhase2Amplitude.AutoSize = true;
            this.labelPhase2Amplitude.Location = new System.Drawing.Point(223, 75);
            this.labelPhase2Amplitude.Name = "labelPhase2Amplitude";
            this.labelPhase2Amplitude.Size = new System.Drawing.Size(22, 13);
            this.labelPhase2Amplitude.TabIndex = 10;
            this.labelPhase2Amplitude.Text = "mV";
            this.toolTip.SetToolTip(this.labelPhase2Amplitude, "Amplitude of the 2nd rectangular phase");
            // 
            // labelPhase1Amplitude
            // 
            this.labelPhase1Amplitude.AutoSize = true;
            this.labelPhase1Amplitude.Location = new System.Drawing.Point(223, 49);
            this.labelPhase1Amplitude.Name = "labelPhase1Amplitude";
            this.labelPhase1Amplitude.Size = new System.Drawing.Size(22, 13);
            this.labelPhase1Amplitude.TabIndex = 9;
            this.labelPhase1Amplitude.Text = "mV";
            this.toolTip.SetToolTip(this.labelPhase1Amplitude, "Amplitude of the 1st rectangular phase");
            // 
            // labelIPI
            // 
            this.labelIPI.AutoSize = true;
            this.labelIPI.Location = new System.Drawing.Point(51, 101);
            this.labelIPI.Name = "labelIPI";
            this.labelIPI.Size = new System.Drawing.Size(23, 13);
            this.labelIPI.TabIndex = 3;
            this.labelIPI.Text = "IPI:";
            this.toolTip.SetToolTip(this.labelIPI, "Interval between two pulses");
            // 
            // labelPhase2
            // 
            this.labelPhase2.AutoSize = true;
            this.labelPhase2.Location = new System.Drawing.Point(22, 75);
            this.labelPhase2.Name = "labelPhase2";
            this.labelPhase2.Size = new System.Drawing.Size(52, 13);
            this.labelPhase2.TabIndex = 2;
            this.labelPhase2.Text = "2. Phase:";
            this.toolTip.SetToolTip(this.labelPhase2, "Duration of the 2nd rectangular phase");
            // 
            // labelPhase1
            // 
            this.labelPhase1.AutoSize = true;
            this.labelPhase1.Location = new System.Drawing.Point(22, 49);
            this.labelPhase1.Name = "labelPhase1";
            this.labelPhase1.Size = new System.Drawing.Size(52, 13);
            this.labelPhase1.TabIndex = 1;
            this.labelPhase1.Text = "1. Phase:";
            this.toolTip.SetToolTip(this.labelPhase1, "Duration of the 1st rectangular phase");
            // 
            // checkBoxSymmetric
            // 
            this.checkBoxSymmetric.AutoSize = true;
            this.checkBoxSymmetric.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxSymmetric.Location = new System.Drawing.Point(17, 19);
            this.checkBoxSymmetric.Name = "checkBoxSymmetric";
            this.checkBoxSymmetric.Size = new System.Drawing.Size(77, 17);
            this.checkBoxSymmetric.TabIndex = 0;
            this.checkBoxSymmetric.Text = "Symmetric:";
            this.toolTip.SetToolTip(this.checkBoxSymmetric, "Define symmetric or asymmetric pulse");
            this.checkBoxSymmetric.UseVisualStyleBackColor = true;
            this.checkBoxSymmetric.CheckedChanged += new System.EventHandler(this.OnCheckBoxSymmetricCheckedChanged);
            // 
            // groupBoxStimulationMode
            // 
            this.groupBoxStimulationMode.Controls.Add(this.radioButtonCurrent);
            this.groupBoxStimulationMode.Controls.Add(this.radioButtonVoltage);
            this.groupBoxStimulationMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxStimulationMode.Location = new System.Drawing.Point(63, 3);
            this.groupBoxStimulationMode.Name = "groupBoxStimulationMode";
            this.groupBoxStimulationMode.Size = new System.Drawing.Size(127, 135);
            this.groupBoxStimulationMode.TabIndex = 2;
            this.groupBoxStimulationMode.TabStop = false;
            this.groupBoxStimulationMode.Text = "Stimulation Mode";
            // 
            // radioButtonCurrent
            // 
            this.radioButtonCurrent.AutoSize = true;
            this.radioButtonCurrent.Location = new System.Drawing.Point(37, 71);
            this.radioButtonCurrent.Name = "radioButtonCurrent";
            this.radioButtonCurrent.Size = new System.Drawing.Size(59, 17);
            this.radioButtonCurrent.TabIndex = 1;
            this.radioButtonCurrent.Text = "Current";
            this.toolTip.SetToolTip(this.radioButtonCurrent, "Current-controlled stimulation");
            this.radioButtonCurrent.UseVisualStyleBackColor = true;
            // 
            // radioButtonVoltage
            // 
            this.radioButtonVoltage.AutoSize = true;
            this.radioButtonVoltage.Checked = true;
            this.radioButtonVoltage.Location = new System.Drawing.Point(37, 43);
            this.radioButtonVoltage.Name = "radioButtonVoltage";
            this.radioButtonVoltage.Size = new System.Drawing.Size(61, 17);
            this.radioButtonVoltage.TabIndex = 0;
            this.radioButtonVoltage.TabStop = true;
            this.radioButtonVoltage.Text = "Voltage";
            this.toolTip.SetToolTip(this.radioButtonVoltage, "Voltage-controlled stimulation");
            this.radioButtonVoltage.UseVisualStyleBackColor = true;
            this.radioButtonVoltage.CheckedChanged += new System.EventHandler(this.OnRadioButtonVoltageCheckedChanged);
            // 
            // groupBoxBurst
            // 
            this.groupBoxBurst.Controls.Add(this.labelIBIUnit);
            this.groupBoxBurst.Controls.Add(this.nudIBI);
            this.groupBoxBurst.Controls.Add(this.nudPulseCount);
            this.groupBoxBurst.Controls.Add(this.labelIBI);
            this.groupBoxBurst.Controls.Add(this.labelPulseCount);
            this.groupBoxBurst.Controls.Add(this.checkBoxBurstOn);
            this.groupBoxBurst.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxBurst.Location = new System.Drawing.Point(640, 3);
            this.groupBoxBurst.Name = "groupBoxBurst";
            this.groupBoxBurst.Size = new System.Drawing.Size(186, 135);
            this.groupBoxBurst.TabIndex = 3;
            this.groupBoxBurst.TabStop = false;
            this.groupBoxBurst.Text = "Burst";
            // 
            // labelIBIUnit
            // 
            this.labelIBIUnit.AutoSize = true;
            this.labelIBIUnit.Location = new System.Drawing.Point(152, 77);
            this.labelIBIUnit.Name = "labelIBIUnit";
            this.labelIBIUnit.Size = new System.Drawing.Size(20, 13);
            this.labelIBIUnit.TabIndex = 19;
            this.labelIBIUnit.Text = "ms";
            this.toolTip.SetToolTip(this.labelIBIUnit, "Duration of the pause between two bursts");
            // 
            // labelIBI
            // 
            this.labelIBI.AutoSize = true;
            this.labelIBI.Location = new System.Drawing.Point(58, 77);
            this.labelIBI.Name = "labelIBI";
            this.labelIBI.Size = new System.Drawing.Size(23, 13);
            this.labelIBI.TabIndex = 15;
            this.labelIBI.Text = "IBI:";
            this.toolTip.SetToolTip(this.labelIBI, "Duration of the pause between two bursts");
            // 
            // labelPulseCount
            // 
            this.labelPulseCount.AutoSize = true;
            this.labelPulseCount.Location = new System.Drawing.Point(13, 51);
            this.labelPulseCount.Name = "labelPulseCount";
            this.labelPulseCount.Size = new System.Drawing.Size(67, 13);
            this.labelPulseCount.TabIndex = 14;
            this.labelPulseCount.Text = "Pulse Count:";
            this.toolTip.SetToolTip(this.labelPulseCount, "Number of pulses in a burst");
            // 
            // checkBoxBurstOn
            // 
            this.checkBoxBurstOn.AutoSize = true;
            this.checkBoxBurstOn.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxBurstOn.Location = new System.Drawing.Point(57, 19);
            this.checkBoxBurstOn.Name = "checkBoxBurstOn";
            this.checkBoxBurstOn.Size = new System.Drawing.Size(43, 17);
            this.checkBoxBurstOn.TabIndex = 10;
            this.checkBoxBurstOn.Text = "On:";
            this.toolTip.SetToolTip(this.checkBoxBurstOn, "Enable/disable burst stimulation");
            this.checkBoxBurstOn.UseVisualStyleBackColor = true;
            this.checkBoxBurstOn.CheckedChanged += new System.EventHandler(this.OnCheckBoxBurstOnCheckedChanged);
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(3, 150);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.panel1);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.panel2);
            this.splitContainer.Size = new System.Drawing.Size(829, 223);
            this.splitContainer.SplitterDistance = 361;
            this.splitContainer.TabIndex = 2;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tChart);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(361, 223);
            this.panel1.TabIndex = 4;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.tChartTiming);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(464, 223);
            this.panel2.TabIndex = 5;
            // 
            // tChart
            // 
            this.tChart.Aspect.ColorPaletteIndex = 20;
            this.tChart.Aspect.View3D = false;
            this.tChart.Axes.Automatic = false;
            this.tChart.Axes.Bottom.Automatic = false;
            this.tChart.Axes.Bottom.AutomaticMaximum = false;
            this.tChart.Axes.Bottom.AutomaticMinimum = false;
            this.tChart.Axes.Bottom.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChart.Axes.Bottom.Labels.ShapePolygonBounds = null;
            this.tChart.Axes.Bottom.Maximum = 0D;
            this.tChart.Axes.Bottom.Minimum = 0D;
            this.tChart.Axes.Bottom.Title.Caption = "Time [µs]";
            this.tChart.Axes.Bottom.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChart.Axes.Bottom.Title.Lines = new string[] {
        "Time [µs]"};
            this.tChart.Axes.Bottom.Title.ShapePolygonBounds = null;
            this.tChart.Axes.Depth.Automatic = false;
            this.tChart.Axes.Depth.AutomaticMaximum = false;
            this.tChart.Axes.Depth.AutomaticMinimum = false;
            this.tChart.Axes.Depth.Labels.ShapePolygonBounds = null;
            this.tChart.Axes.Depth.Maximum = 0D;
            this.tChart.Axes.Depth.Minimum = 0D;
            this.tChart.Axes.Depth.Title.ShapePolygonBounds = null;
            this.tChart.Axes.DepthTop.Automatic = false;
            this.tChart.Axes.DepthTop.AutomaticMaximum = false;
            this.tChart.Axes.DepthTop.AutomaticMinimum = false;
            this.tChart.Axes.DepthTop.Labels.ShapePolygonBounds = null;
            this.tChart.Axes.DepthTop.Maximum = 0D;
            this.tChart.Axes.DepthTop.Minimum = 0D;
            this.tChart.Axes.DepthTop.Title.ShapePolygonBounds = null;
            this.tChart.Axes.Left.Automatic = false;
            this.tChart.Axes.Left.AutomaticMaximum = false;
            this.tChart.Axes.Left.AutomaticMinimum = false;
            this.tChart.Axes.Left.Labels.Font.Brush.Color = System.Drawing.Color.Gray;
            this.tChart.Axes.Left.Labels.ShapePolygonBounds = null;
            this.tChart.Axes.Left.Maximum = 1.5D;
            this.tChart.Axes.Left.Minimum = 0D;
            this.tChart.Axes.Left.Title.Caption = "Voltage [mV]";
            this.tChart.Axes.Left.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChart.Axes.Left.Title.Lines = new string[] {
        "Voltage [mV]"};
            this.tChart.Axes.Left.Title.ShapePolygonBounds = null;
            this.tChart.Axes.Right.Automatic = false;
            this.tChart.Axes.Right.AutomaticMaximum = false;
            this.tChart.Axes.Right.AutomaticMinimum = false;
            this.tChart.Axes.Right.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChart.Axes.Right.Labels.ShapePolygonBounds = null;
            this.tChart.Axes.Right.Maximum = 0D;
            this.tChart.Axes.Right.Minimum = 0D;
            this.tChart.Axes.Right.Title.Caption = "Sync";
            this.tChart.Axes.Right.Title.Lines = new string[] {
        "Sync"};
            this.tChart.Axes.Right.Title.ShapePolygonBounds = null;
            this.tChart.Axes.Right.Title.Visible = false;
            this.tChart.Axes.Top.Automatic = false;
            this.tChart.Axes.Top.AutomaticMaximum = false;
            this.tChart.Axes.Top.AutomaticMinimum = false;
            this.tChart.Axes.Top.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChart.Axes.Top.Labels.ShapePolygonBounds = null;
            this.tChart.Axes.Top.Maximum = 0D;
            this.tChart.Axes.Top.Minimum = 0D;
            this.tChart.Axes.Top.Title.ShapePolygonBounds = null;
            this.tChart.Axes.Top.Visible = false;
            this.tChart.BackColor = System.Drawing.Color.White;
            this.tChart.CurrentTheme = Steema.TeeChart.ThemeType.Report;
            this.tChart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tChart.Footer.ShapePolygonBounds = null;
            this.tChart.Header.Font.Brush.Color = System.Drawing.Color.Gray;
            this.tChart.Header.Lines = new string[] {
        "Single Pulse"};
            this.tChart.Header.ShapePolygonBounds = null;
            this.tChart.Legend.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChart.Legend.Shadow.Visible = false;
            this.tChart.Legend.ShapePolygonBounds = null;
            this.tChart.Legend.Title.ShapePolygonBounds = null;
            this.tChart.Location = new System.Drawing.Point(0, 0);
            this.tChart.Name = "tChart";
            this.tChart.Panel.Bevel.ColorOne = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChart.Panel.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChart.Panel.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChart.Panel.Brush.Gradient.Visible = false;
            this.tChart.Panel.ShapePolygonBounds = null;
            this.tChart.Size = new System.Drawing.Size(361, 223);
            this.tChart.SubFooter.ShapePolygonBounds = null;
            this.tChart.SubHeader.ShapePolygonBounds = null;
            this.tChart.TabIndex = 3;
            this.toolTip.SetToolTip(this.tChart, "Stimulation pulse (red) and (optional) Sync Out pulse (blue) ");
            this.tChart.Walls.Back.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChart.Walls.Back.Brush.Gradient.Visible = false;
            this.tChart.Walls.Back.Brush.Visible = false;
            this.tChart.Walls.Back.ShapePolygonBounds = null;
            this.tChart.Walls.Back.Visible = false;
            this.tChart.Walls.Bottom.ShapePolygonBounds = null;
            this.tChart.Walls.Left.ShapePolygonBounds = null;
            this.tChart.Walls.Right.ShapePolygonBounds = null;
            // 
            // tChartTiming
            // 
            this.tChartTiming.Aspect.ColorPaletteIndex = 20;
            this.tChartTiming.Aspect.View3D = false;
            this.tChartTiming.Axes.Automatic = false;
            this.tChartTiming.Axes.Bottom.Automatic = false;
            this.tChartTiming.Axes.Bottom.AutomaticMaximum = false;
            this.tChartTiming.Axes.Bottom.AutomaticMinimum = false;
            this.tChartTiming.Axes.Bottom.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.tChartTiming.Axes.Bottom.Labels.ShapePolygonBounds = null;
            this.tChartTiming.Axes.Bottom.Maximum = 0D;
            this.tChartTiming.Axes.Bottom.Minimum = 0D;
            this.tChartTiming.Axes.Bottom.Title.Caption = "Time [s]";
            this.tChartTiming.Axes.Bottom.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChartTiming.Axes.Bottom.Title.Lines = new string[] {
        "Time [s]"};
            this.tChartTiming.Axes.Bottom.Title.ShapePolygonBounds = null;
            this.tChartTiming.Axes.Depth.Automatic = false;
            this.tChartTiming.Axes.Depth.AutomaticMaximum = false;
            this.tChartTiming.Axes.Depth.AutomaticMinimum = false;
            this.tChartTiming.Axes.Depth.Labels.ShapePolygonBounds = null;
            this.tChartTiming.Axes.Depth.Maximum = 0D;
            this.tChartTiming.Axes.Depth.Minimum = 0D;
            this.tChartTiming.Axes.Depth.Title.ShapePolygonBounds = null;
            this.tChartTiming.Axes.DepthTop.Automatic = false;
            this.tChartTiming.Axes.DepthTop.AutomaticMaximum = false;
            this.tChartTiming.Axes.DepthTop.AutomaticMinimum = false;
            this.tChartTiming.Axes.DepthTop.Labels.ShapePolygonBounds = null;
            this.tChartTiming.Axes.DepthTop.Maximum = 0D;
            this.tChartTiming.Axes.DepthTop.Minimum = 0D;
            this.tChartTiming.Axes.DepthTop.Title.ShapePolygonBounds = null;
            this.tChartTiming.Axes.Left.Automatic = false;
            this.tChartTiming.Axes.Left.AutomaticMaximum = false;
            this.tChartTiming.Axes.Left.AutomaticMinimum = false;
            this.tChartTiming.Axes.Left.Labels.Font.Brush.Color = System.Drawing.Color.Gray;
            this.tChartTiming.Axes.Left.Labels.ShapePolygonBounds = null;
            this.tChartTiming.Axes.Left.Maximum = 1.5D;
            this.tChartTiming.Axes.Left.Minimum = 0D;
            this.tChartTiming.Axes.Left.Title.Caption = "Voltage [mV]";
            this.tChartTiming.Axes.Left.Title.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChartTiming.Axes.Left.Title.Lines = new string[] {
        "Voltage [mV]"};
            this.tChartTiming.Axes.Left.Title.ShapePolygonBounds = null;
            this.tChartTiming.Axes.Right.Automatic = false;
            this.tChartTiming.Axes.Right.AutomaticMaximum = false;
            this.tChartTiming.Axes.Right.AutomaticMinimum = false;
            this.tChartTiming.Axes.Right.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChartTiming.Axes.Right.Labels.ShapePolygonBounds = null;
            this.tChartTiming.Axes.Right.Maximum = 0D;
            this.tChartTiming.Axes.Right.Minimum = 0D;
            this.tChartTiming.Axes.Right.Title.Caption = "Sync";
            this.tChartTiming.Axes.Right.Title.Lines = new string[] {
        "Sync"};
            this.tChartTiming.Axes.Right.Title.ShapePolygonBounds = null;
            this.tChartTiming.Axes.Right.Title.Visible = false;
            this.tChartTiming.Axes.Top.Automatic = false;
            this.tChartTiming.Axes.Top.AutomaticMaximum = false;
            this.tChartTiming.Axes.Top.AutomaticMinimum = false;
            this.tChartTiming.Axes.Top.Labels.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChartTiming.Axes.Top.Labels.ShapePolygonBounds = null;
            this.tChartTiming.Axes.Top.Maximum = 0D;
            this.tChartTiming.Axes.Top.Minimum = 0D;
            this.tChartTiming.Axes.Top.Title.ShapePolygonBounds = null;
            this.tChartTiming.Axes.Top.Visible = false;
            this.tChartTiming.BackColor = System.Drawing.Color.White;
            this.tChartTiming.CurrentTheme = Steema.TeeChart.ThemeType.Report;
            this.tChartTiming.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tChartTiming.Footer.ShapePolygonBounds = null;
            this.tChartTiming.Header.Font.Brush.Color = System.Drawing.Color.Gray;
            this.tChartTiming.Header.Lines = new string[] {
        "Stimulation Timing"};
            this.tChartTiming.Header.ShapePolygonBounds = null;
            this.tChartTiming.Legend.Font.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.tChartTiming.Legend.Shadow.Visible = false;
            this.tChartTiming.Legend.ShapePolygonBounds = null;
            this.tChartTiming.Legend.Title.ShapePolygonBounds = null;
            this.tChartTiming.Location = new System.Drawing.Point(0, 0);
            this.tChartTiming.Name = "tChartTiming";
            this.tChartTiming.Panel.Bevel.ColorOne = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartTiming.Panel.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            this.tChartTiming.Panel.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartTiming.Panel.Brush.Gradient.Visible = false;
            this.tChartTiming.Panel.ShapePolygonBounds = null;
            this.tChartTiming.Size = new System.Drawing.Size(464, 223);
            this.tChartTiming.SubFooter.ShapePolygonBounds = null;
            this.tChartTiming.SubHeader.ShapePolygonBounds = null;
            this.tChartTiming.TabIndex = 4;
            this.toolTip.SetToolTip(this.tChartTiming, "Stimulation timing");
            this.tChartTiming.Walls.Back.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.tChartTiming.Walls.Back.Brush.Gradient.Visible = false;
            this.tChartTiming.Walls.Back.Brush.Visible = false;
            this.tChartTiming.Walls.Back.ShapePolygonBounds = null;
            this.tChartTiming.Walls.Back.Visible = false;
            this.tChartTiming.Walls.Bottom.ShapePolygonBounds = null;
            this.tChartTiming.Walls.Left.ShapePolygonBounds = null;
            this.tChartTiming.Walls.Right.ShapePolygonBounds = null;
            // 
            // nudUnitIPI
            // 
            this.nudUnitIPI.Location = new System.Drawing.Point(80, 99);
            this.nudUnitIPI.Maximum = new decimal(new int[] {
            60000,
            0,
            0,
            0});
            this.nudUnitIPI.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudUnitIPI.Name = "nudUnitIPI";
            this.nudUnitIPI.Size = new System.Drawing.Size(53, 20);
            this.nudUnitIPI.TabIndex = 8;
            this.toolTip.SetToolTip(this.nudUnitIPI, "Interval between two pulses");
            this.nudUnitIPI.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudUnitIPI.ValueChanged += new System.EventHandler(this.NudUnitIPIValueChanged);
            // 
            // nudUnitPhase2Amplitude
            // 
            this.nudUnitPhase2Amplitude.Location = new System.Drawing.Point(169, 73);
            this.nudUnitPhase2Amplitude.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudUnitPhase2Amplitude.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.nudUnitPhase2Amplitude.Name = "nudUnitPhase2Amplitude";
            this.nudUnitPhase2Amplitude.Size = new System.Drawing.Size(53, 20);
            this.nudUnitPhase2Amplitude.TabIndex = 7;
            this.toolTip.SetToolTip(this.nudUnitPhase2Amplitude, "Amplitude of the 2nd rectangular phase");
            this.nudUnitPhase2Amplitude.ValueChanged += new System.EventHandler(this.NudUnitPhase2AmplitudeValueChanged);
            // 
            // nudUnitPhase2Duration
            // 
            this.nudUnitPhase2Duration.Increment = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nudUnitPhase2Duration.Location = new System.Drawing.Point(80, 73);
            this.nudUnitPhase2Duration.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.nudUnitPhase2Duration.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudUnitPhase2Duration.Name = "nudUnitPhase2Duration";
            this.nudUnitPhase2Duration.Size = new System.Drawing.Size(53, 20);
            this.nudUnitPhase2Duration.TabIndex = 6;
            this.toolTip.SetToolTip(this.nudUnitPhase2Duration, "Duration of the 2nd rectangular phase");
            this.nudUnitPhase2Duration.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudUnitPhase2Duration.ValueChanged += new System.EventHandler(this.NudUnitPhase2DurationValueChanged);
            // 
            // nudUnitPhase1Amplitude
            // 
            this.nudUnitPhase1Amplitude.Location = new System.Drawing.Point(169, 47);
            this.nudUnitPhase1Amplitude.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudUnitPhase1Amplitude.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.nudUnitPhase1Amplitude.Name = "nudUnitPhase1Amplitude";
            this.nudUnitPhase1Amplitude.Size = new System.Drawing.Size(53, 20);
            this.nudUnitPhase1Amplitude.TabIndex = 5;
            this.toolTip.SetToolTip(this.nudUnitPhase1Amplitude, "Amplitude of the 1st rectangular phase");
            this.nudUnitPhase1Amplitude.ValueChanged += new System.EventHandler(this.NudUnitPhase1AmplitudeValueChanged);
            // 
            // nudUnitPhase1Duration
            // 
            this.nudUnitPhase1Duration.Increment = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nudUnitPhase1Duration.Location = new System.Drawing.Point(80, 47);
            this.nudUnitPhase1Duration.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.nudUnitPhase1Duration.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudUnitPhase1Duration.Name = "nudUnitPhase1Duration";
            this.nudUnitPhase1Duration.Size = new System.Drawing.Size(53, 20);
            this.nudUnitPhase1Duration.TabIndex = 4;
            this.toolTip.SetToolTip(this.nudUnitPhase1Duration, "Duration of the 1st rectangular phase");
            this.nudUnitPhase1Duration.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudUnitPhase1Duration.ValueChanged += new System.EventHandler(this.NudUnitPhase1DurationValueChanged);
            // 
            // nudIBI
            // 
            this.nudIBI.Location = new System.Drawing.Point(87, 75);
            this.nudIBI.Maximum = new decimal(new int[] {
            600000,
            0,
            0,
            0});
            this.nudIBI.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudIBI.Name = "nudIBI";
            this.nudIBI.Size = new System.Drawing.Size(64, 20);
            this.nudIBI.TabIndex = 17;
            this.toolTip.SetToolTip(this.nudIBI, "Duration of the pause between two bursts");
            this.nudIBI.Value = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudIBI.ValueChanged += new System.EventHandler(this.OnNudIbiValueChanged);
            // 
            // nudPulseCount
            // 
            this.nudPulseCount.Location = new System.Drawing.Point(87, 49);
            this.nudPulseCount.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nudPulseCount.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.nudPulseCount.Name = "nudPulseCount";
            this.nudPulseCount.Size = new System.Drawing.Size(64, 20);
            this.nudPulseCount.TabIndex = 16;
            this.toolTip.SetToolTip(this.nudPulseCount, "Number of pulses in a burst");
            this.nudPulseCount.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudPulseCount.ValueChanged += new System.EventHandler(this.OnNudPulseCountValueChanged);
            // 
            // groupBoxImport
            // 
            this.groupBoxImport.Controls.Add(this.buttonImportAscii);
            this.groupBoxImport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxImport.Location = new System.Drawing.Point(3, 3);
            this.groupBoxImport.Name = "groupBoxImport";
            this.groupBoxImport.Size = new System.Drawing.Size(54, 135);
            this.groupBoxImport.TabIndex = 4;
            this.groupBoxImport.TabStop = false;
            this.groupBoxImport.Text = "Import";
            // 
            // buttonImportAscii
            // 
            this.buttonImportAscii.BackgroundImage = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_open_file_en;
            this.buttonImportAscii.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonImportAscii.Location = new System.Drawing.Point(9, 32);
            this.buttonImportAscii.Name = "buttonImportAscii";
            this.buttonImportAscii.Size = new System.Drawing.Size(36, 36);
            this.buttonImportAscii.TabIndex = 0;
            this.toolTip.SetToolTip(this.buttonImportAscii, "Import ASCII file exported \r\nfrom MC_Stimulus II");
            this.buttonImportAscii.UseVisualStyleBackColor = true;
            this.buttonImportAscii.Click += new System.EventHandler(this.OnButtonImportAsciiClick);
            // 
            // StimulusSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "StimulusSettingsDlg";
            this.Size = new System.Drawing.Size(835, 376);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanelStimulus.ResumeLayout(false);
            this.groupBoxStimulus.ResumeLayout(false);
            this.groupBoxStimulus.PerformLayout();
            this.groupBoxStimulationMode.ResumeLayout(false);
            this.groupBoxStimulationMode.PerformLayout();
            this.groupBoxBurst.ResumeLayout(false);
            this.groupBoxBurst.PerformLayout();
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudUnitIPI)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudUnitPhase2Amplitude)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudUnitPhase2Duration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudUnitPhase1Amplitude)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudUnitPhase1Duration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudIBI)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPulseCount)).EndInit();
            this.groupBoxImport.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelStimulus;
        private System.Windows.Forms.GroupBox groupBoxStimulus;
        private System.Windows.Forms.NumericUpDown nudUnitIPI;
        private System.Windows.Forms.NumericUpDown nudUnitPhase2Amplitude;
        private System.Windows.Forms.NumericUpDown nudUnitPhase2Duration;
        private System.Windows.Forms.NumericUpDown nudUnitPhase1Amplitude;
        private System.Windows.Forms.NumericUpDown nudUnitPhase1Duration;
        private System.Windows.Forms.Label labelIPI;
        private System.Windows.Forms.Label labelPhase2;
        private System.Windows.Forms.Label labelPhase1;
        private System.Windows.Forms.CheckBox checkBoxSymmetric;
        public Steema.TeeChart.TChart tChart;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelPhase2Duration;
        private System.Windows.Forms.Label labelPhase1Duration;
        private System.Windows.Forms.Label labelPhase2Amplitude;
        private System.Windows.Forms.Label labelPhase1Amplitude;
        private System.Windows.Forms.GroupBox groupBoxStimulationMode;
        private System.Windows.Forms.RadioButton radioButtonCurrent;
        private System.Windows.Forms.RadioButton radioButtonVoltage;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.GroupBox groupBoxBurst;
        private System.Windows.Forms.Label labelIBIUnit;
        private System.Windows.Forms.NumericUpDown nudIBI;
        private System.Windows.Forms.NumericUpDown nudPulseCount;
        private System.Windows.Forms.Label labelIBI;
        private System.Windows.Forms.Label labelPulseCount;
        private System.Windows.Forms.CheckBox checkBoxBurstOn;
        private System.Windows.Forms.SplitContainer splitContainer;
        public Steema.TeeChart.TChart tChartTiming;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.GroupBox groupBoxImport;
        private System.Windows.Forms.Button buttonImportAscii;
    }
}
