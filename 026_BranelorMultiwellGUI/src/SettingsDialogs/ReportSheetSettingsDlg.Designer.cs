namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class ReportSheetSettingsDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportSheetSettingsDlg));
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBoxSheet = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxWell = new System.Windows.Forms.GroupBox();
            this.cbShowPSTH = new System.Windows.Forms.CheckBox();
            this.cbShowMinMax = new System.Windows.Forms.CheckBox();
            this.cbTDetection = new System.Windows.Forms.CheckBox();
            this.cbResultTables = new System.Windows.Forms.CheckBox();
            this.cbNaPeak = new System.Windows.Forms.CheckBox();
            this.cbRawData = new System.Windows.Forms.CheckBox();
            this.groupBoxDoseResponse = new System.Windows.Forms.GroupBox();
            this.comboBoxDoseResponsePlotStyle = new System.Windows.Forms.ComboBox();
            this.cbInvertSlope = new System.Windows.Forms.CheckBox();
            this.labelDoseResponsePlotStyle = new System.Windows.Forms.Label();
            this.groupBoxLogo = new System.Windows.Forms.GroupBox();
            this.buttonLogo = new System.Windows.Forms.Button();
            this.textBoxLogo = new System.Windows.Forms.TextBox();
            this.cbLogo = new System.Windows.Forms.CheckBox();
            this.labelLogo = new System.Windows.Forms.Label();
            this.groupBoxGeneral = new System.Windows.Forms.GroupBox();
            this.labelFileName = new System.Windows.Forms.Label();
            this.textBoxFileName = new System.Windows.Forms.TextBox();
            this.buttonSelectFileName = new System.Windows.Forms.Button();
            this.cbGenerateSheet = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.groupBoxSheet.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBoxWell.SuspendLayout();
            this.groupBoxDoseResponse.SuspendLayout();
            this.groupBoxLogo.SuspendLayout();
            this.groupBoxGeneral.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.panelButtons, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.groupBoxSheet, 0, 0);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(476, 450);
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.buttonOK);
            this.panelButtons.Controls.Add(this.buttonCancel);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelButtons.Location = new System.Drawing.Point(3, 403);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(470, 44);
            this.panelButtons.TabIndex = 0;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(269, 3);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(93, 38);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.OnButtonOKClick);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(368, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(93, 38);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.OnButtonCancelClick);
            // 
            // groupBoxSheet
            // 
            this.groupBoxSheet.Controls.Add(this.tableLayoutPanel1);
            this.groupBoxSheet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxSheet.Location = new System.Drawing.Point(3, 3);
            this.groupBoxSheet.Name = "groupBoxSheet";
            this.groupBoxSheet.Size = new System.Drawing.Size(470, 394);
            this.groupBoxSheet.TabIndex = 1;
            this.groupBoxSheet.TabStop = false;
            this.groupBoxSheet.Text = "Report Sheet";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.groupBoxWell, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.groupBoxDoseResponse, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.groupBoxLogo, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.groupBoxGeneral, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(464, 375);
            this.tableLayoutPanel1.TabIndex = 15;
            // 
            // groupBoxWell
            // 
            this.groupBoxWell.Controls.Add(this.cbShowPSTH);
            this.groupBoxWell.Controls.Add(this.cbShowMinMax);
            this.groupBoxWell.Controls.Add(this.cbTDetection);
            this.groupBoxWell.Controls.Add(this.cbResultTables);
            this.groupBoxWell.Controls.Add(this.cbNaPeak);
            this.groupBoxWell.Controls.Add(this.cbRawData);
            this.groupBoxWell.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxWell.Location = new System.Drawing.Point(3, 282);
            this.groupBoxWell.Name = "groupBoxWell";
            this.groupBoxWell.Size = new System.Drawing.Size(458, 90);
            this.groupBoxWell.TabIndex = 3;
            this.groupBoxWell.TabStop = false;
            this.groupBoxWell.Text = "Results per Well";
            // 
            // cbShowPSTH
            // 
            this.cbShowPSTH.AutoSize = true;
            this.cbShowPSTH.Checked = true;
            this.cbShowPSTH.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbShowPSTH.Location = new System.Drawing.Point(31, 53);
            this.cbShowPSTH.Name = "cbShowPSTH";
            this.cbShowPSTH.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbShowPSTH.Size = new System.Drawing.Size(90, 17);
            this.cbShowPSTH.TabIndex = 15;
            this.cbShowPSTH.Text = "Show PSTHs";
            this.toolTip1.SetToolTip(this.cbShowPSTH, "If enabled, PSTH plots are included in the pdf report");
            this.cbShowPSTH.UseVisualStyleBackColor = true;
            this.cbShowPSTH.Visible = false;
            // 
            // cbShowMinMax
            // 
            this.cbShowMinMax.AutoSize = true;
            this.cbShowMinMax.Checked = true;
            this.cbShowMinMax.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbShowMinMax.Location = new System.Drawing.Point(330, 30);
            this.cbShowMinMax.Name = "cbShowMinMax";
            this.cbShowMinMax.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbShowMinMax.Size = new System.Drawing.Size(96, 17);
            this.cbShowMinMax.TabIndex = 14;
            this.cbShowMinMax.Text = "Show Min-Max";
            this.toolTip1.SetToolTip(this.cbShowMinMax, "If enabled, results of the Min-Max analysis are included in the pdf report");
            this.cbShowMinMax.UseVisualStyleBackColor = true;
            // 
            // cbTDetection
            // 
            this.cbTDetection.AutoSize = true;
            this.cbTDetection.Checked = true;
            this.cbTDetection.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbTDetection.Location = new System.Drawing.Point(165, 30);
            this.cbTDetection.Name = "cbTDetection";
            this.cbTDetection.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbTDetection.Size = new System.Drawing.Size(121, 17);
            this.cbTDetection.TabIndex = 11;
            this.cbTDetection.Text = "T Detection Overlay";
            this.toolTip1.SetToolTip(this.cbTDetection, "If enabled, graphics with the averaged beat waveforms per recording phase\r\nand th" +
        "e detected T waves are included in the pdf report");
            this.cbTDetection.UseVisualStyleBackColor = true;
            // 
            // cbResultTables
            // 
            this.cbResultTables.AutoSize = true;
            this.cbResultTables.Checked = true;
            this.cbResultTables.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbResultTables.Location = new System.Drawing.Point(30, 30);
            this.cbResultTables.Name = "cbResultTables";
            this.cbResultTables.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbResultTables.Size = new System.Drawing.Size(91, 17);
            this.cbResultTables.TabIndex = 13;
            this.cbResultTables.Text = "Result Tables";
            this.toolTip1.SetToolTip(this.cbResultTables, "If enabled, tables with the results per well are included in the pdf report");
            this.cbResultTables.UseVisualStyleBackColor = true;
            // 
            // cbNaPeak
            // 
            this.cbNaPeak.AutoSize = true;
            this.cbNaPeak.Checked = true;
            this.cbNaPeak.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbNaPeak.Location = new System.Drawing.Point(165, 53);
            this.cbNaPeak.Name = "cbNaPeak";
            this.cbNaPeak.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbNaPeak.Size = new System.Drawing.Size(107, 17);
            this.cbNaPeak.TabIndex = 10;
            this.cbNaPeak.Text = "Na Peak Overlay";
            this.toolTip1.SetToolTip(this.cbNaPeak, "If enabled, graphics of the Na-peak waveforms per recording phase are included in" +
        " the pdf report");
            this.cbNaPeak.UseVisualStyleBackColor = true;
            // 
            // cbRawData
            // 
            this.cbRawData.AutoSize = true;
            this.cbRawData.Checked = true;
            this.cbRawData.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbRawData.Location = new System.Drawing.Point(30, 53);
            this.cbRawData.Name = "cbRawData";
            this.cbRawData.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbRawData.Size = new System.Drawing.Size(100, 17);
            this.cbRawData.TabIndex = 12;
            this.cbRawData.Text = "Raw Data Plots";
            this.toolTip1.SetToolTip(this.cbRawData, "If enabled, plots of the last 10 seconds of recorded electrode data are included " +
        "in the pdf report");
            this.cbRawData.UseVisualStyleBackColor = true;
            // 
            // groupBoxDoseResponse
            // 
            this.groupBoxDoseResponse.Controls.Add(this.comboBoxDoseResponsePlotStyle);
            this.groupBoxDoseResponse.Controls.Add(this.cbInvertSlope);
            this.groupBoxDoseResponse.Controls.Add(this.labelDoseResponsePlotStyle);
            this.groupBoxDoseResponse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxDoseResponse.Location = new System.Drawing.Point(3, 189);
            this.groupBoxDoseResponse.Name = "groupBoxDoseResponse";
            this.groupBoxDoseResponse.Size = new System.Drawing.Size(458, 87);
            this.groupBoxDoseResponse.TabIndex = 2;
            this.groupBoxDoseResponse.TabStop = false;
            this.groupBoxDoseResponse.Text = "Dose-Response Plots";
            // 
            // comboBoxDoseResponsePlotStyle
            // 
            this.comboBoxDoseResponsePlotStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDoseResponsePlotStyle.FormattingEnabled = true;
            this.comboBoxDoseResponsePlotStyle.Items.AddRange(new object[] {
            "Mean",
            "Mean +- StdDev",
            "Mean +- SEM",
            "Mean + Scatter",
            "BoxPlot",
            "CV"});
            this.comboBoxDoseResponsePlotStyle.Location = new System.Drawing.Point(191, 29);
            this.comboBoxDoseResponsePlotStyle.Name = "comboBoxDoseResponsePlotStyle";
            this.comboBoxDoseResponsePlotStyle.Size = new System.Drawing.Size(164, 21);
            this.comboBoxDoseResponsePlotStyle.TabIndex = 9;
            this.toolTip1.SetToolTip(this.comboBoxDoseResponsePlotStyle, "Select the style of the dose-response plots in the pdf report");
            // 
            // cbInvertSlope
            // 
            this.cbInvertSlope.AutoSize = true;
            this.cbInvertSlope.Checked = true;
            this.cbInvertSlope.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbInvertSlope.Location = new System.Drawing.Point(32, 57);
            this.cbInvertSlope.Name = "cbInvertSlope";
            this.cbInvertSlope.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbInvertSlope.Size = new System.Drawing.Size(130, 17);
            this.cbInvertSlope.TabIndex = 14;
            this.cbInvertSlope.Text = "Invert Y-Axis for Slope";
            this.toolTip1.SetToolTip(this.cbInvertSlope, "If enable, the Y axis of the dose-response plots for the \"Slope\" parameter will b" +
        "e inverted in the pdf report");
            this.cbInvertSlope.UseVisualStyleBackColor = true;
            // 
            // labelDoseResponsePlotStyle
            // 
            this.labelDoseResponsePlotStyle.AutoSize = true;
            this.labelDoseResponsePlotStyle.Location = new System.Drawing.Point(32, 32);
            this.labelDoseResponsePlotStyle.Name = "labelDoseResponsePlotStyle";
            this.labelDoseResponsePlotStyle.Size = new System.Drawing.Size(153, 13);
            this.labelDoseResponsePlotStyle.TabIndex = 8;
            this.labelDoseResponsePlotStyle.Text = "Style of Dose-Response-Plots: ";
            // 
            // groupBoxLogo
            // 
            this.groupBoxLogo.Controls.Add(this.buttonLogo);
            this.groupBoxLogo.Controls.Add(this.textBoxLogo);
            this.groupBoxLogo.Controls.Add(this.cbLogo);
            this.groupBoxLogo.Controls.Add(this.labelLogo);
            this.groupBoxLogo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxLogo.Location = new System.Drawing.Point(3, 96);
            this.groupBoxLogo.Name = "groupBoxLogo";
            this.groupBoxLogo.Size = new System.Drawing.Size(458, 87);
            this.groupBoxLogo.TabIndex = 1;
            this.groupBoxLogo.TabStop = false;
            this.groupBoxLogo.Text = "Logo";
            // 
            // buttonLogo
            // 
            this.buttonLogo.Enabled = false;
            this.buttonLogo.Location = new System.Drawing.Point(415, 47);
            this.buttonLogo.Name = "buttonLogo";
            this.buttonLogo.Size = new System.Drawing.Size(37, 20);
            this.buttonLogo.TabIndex = 6;
            this.buttonLogo.Text = "...";
            this.toolTip1.SetToolTip(this.buttonLogo, "Select the location for the logo image file");
            this.buttonLogo.UseVisualStyleBackColor = true;
            this.buttonLogo.Click += new System.EventHandler(this.OnButtonLogoClick);
            // 
            // textBoxLogo
            // 
            this.textBoxLogo.Enabled = false;
            this.textBoxLogo.Location = new System.Drawing.Point(126, 47);
            this.textBoxLogo.Name = "textBoxLogo";
            this.textBoxLogo.Size = new System.Drawing.Size(284, 20);
            this.textBoxLogo.TabIndex = 5;
            this.toolTip1.SetToolTip(this.textBoxLogo, "Name of the logo image file");
            // 
            // cbLogo
            // 
            this.cbLogo.AutoSize = true;
            this.cbLogo.Location = new System.Drawing.Point(30, 21);
            this.cbLogo.Name = "cbLogo";
            this.cbLogo.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbLogo.Size = new System.Drawing.Size(116, 17);
            this.cbLogo.TabIndex = 7;
            this.cbLogo.Text = "Logo on Title Page";
            this.toolTip1.SetToolTip(this.cbLogo, "If enabled, an image can be placed on the title page of the pdf report");
            this.cbLogo.UseVisualStyleBackColor = true;
            this.cbLogo.CheckedChanged += new System.EventHandler(this.OnCbLogoCheckedChanged);
            // 
            // labelLogo
            // 
            this.labelLogo.AutoSize = true;
            this.labelLogo.Enabled = false;
            this.labelLogo.Location = new System.Drawing.Point(31, 50);
            this.labelLogo.Name = "labelLogo";
            this.labelLogo.Size = new System.Drawing.Size(84, 13);
            this.labelLogo.TabIndex = 4;
            this.labelLogo.Text = "Logo File Name:";
            // 
            // groupBoxGeneral
            // 
            this.groupBoxGeneral.Controls.Add(this.labelFileName);
            this.groupBoxGeneral.Controls.Add(this.textBoxFileName);
            this.groupBoxGeneral.Controls.Add(this.buttonSelectFileName);
            this.groupBoxGeneral.Controls.Add(this.cbGenerateSheet);
            this.groupBoxGeneral.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxGeneral.Location = new System.Drawing.Point(3, 3);
            this.groupBoxGeneral.Name = "groupBoxGeneral";
            this.groupBoxGeneral.Size = new System.Drawing.Size(458, 87);
            this.groupBoxGeneral.TabIndex = 0;
            this.groupBoxGeneral.TabStop = false;
            this.groupBoxGeneral.Text = "General";
            // 
            // labelFileName
            // 
            this.labelFileName.AutoSize = true;
            this.labelFileName.Location = new System.Drawing.Point(28, 52);
            this.labelFileName.Name = "labelFileName";
            this.labelFileName.Size = new System.Drawing.Size(92, 13);
            this.labelFileName.TabIndex = 0;
            this.labelFileName.Text = "Report File Name:";
            // 
            // textBoxFileName
            // 
            this.textBoxFileName.Enabled = false;
            this.textBoxFileName.Location = new System.Drawing.Point(126, 49);
            this.textBoxFileName.Name = "textBoxFileName";
            this.textBoxFileName.Size = new System.Drawing.Size(284, 20);
            this.textBoxFileName.TabIndex = 1;
            this.toolTip1.SetToolTip(this.textBoxFileName, "Name of the pdf report file");
            // 
            // buttonSelectFileName
            // 
            this.buttonSelectFileName.Location = new System.Drawing.Point(415, 49);
            this.buttonSelectFileName.Name = "buttonSelectFileName";
            this.buttonSelectFileName.Size = new System.Drawing.Size(37, 20);
            this.buttonSelectFileName.TabIndex = 2;
            this.buttonSelectFileName.Text = "...";
            this.toolTip1.SetToolTip(this.buttonSelectFileName, "Select the location for the pdf report file");
            this.buttonSelectFileName.UseVisualStyleBackColor = true;
            this.buttonSelectFileName.Click += new System.EventHandler(this.OnButtonSelectFileNameClick);
            // 
            // cbGenerateSheet
            // 
            this.cbGenerateSheet.AutoSize = true;
            this.cbGenerateSheet.Checked = true;
            this.cbGenerateSheet.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbGenerateSheet.Location = new System.Drawing.Point(27, 26);
            this.cbGenerateSheet.Name = "cbGenerateSheet";
            this.cbGenerateSheet.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbGenerateSheet.Size = new System.Drawing.Size(136, 17);
            this.cbGenerateSheet.TabIndex = 3;
            this.cbGenerateSheet.Text = "Generate Report Sheet";
            this.toolTip1.SetToolTip(this.cbGenerateSheet, "If enabled, a pdf report will be generated");
            this.cbGenerateSheet.UseVisualStyleBackColor = true;
            this.cbGenerateSheet.CheckedChanged += new System.EventHandler(this.OnCbGenerateSheetCheckedChanged);
            // 
            // ReportSheetSettingsDlg
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(476, 450);
            this.Controls.Add(this.tableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ReportSheetSettingsDlg";
            this.Text = "Report Sheet Settings";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnDataSourceSettingsDlgFormClosed);
            this.Load += new System.EventHandler(this.OnReportSheetSettingsDlgLoad);
            this.tableLayoutPanel.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            this.groupBoxSheet.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.groupBoxWell.ResumeLayout(false);
            this.groupBoxWell.PerformLayout();
            this.groupBoxDoseResponse.ResumeLayout(false);
            this.groupBoxDoseResponse.PerformLayout();
            this.groupBoxLogo.ResumeLayout(false);
            this.groupBoxLogo.PerformLayout();
            this.groupBoxGeneral.ResumeLayout(false);
            this.groupBoxGeneral.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.GroupBox groupBoxSheet;
        private System.Windows.Forms.Button buttonSelectFileName;
        private System.Windows.Forms.TextBox textBoxFileName;
        private System.Windows.Forms.Label labelFileName;
        private System.Windows.Forms.CheckBox cbGenerateSheet;
        private System.Windows.Forms.CheckBox cbLogo;
        private System.Windows.Forms.Button buttonLogo;
        private System.Windows.Forms.TextBox textBoxLogo;
        private System.Windows.Forms.Label labelLogo;
        private System.Windows.Forms.CheckBox cbRawData;
        private System.Windows.Forms.CheckBox cbTDetection;
        private System.Windows.Forms.CheckBox cbNaPeak;
        private System.Windows.Forms.ComboBox comboBoxDoseResponsePlotStyle;
        private System.Windows.Forms.Label labelDoseResponsePlotStyle;
        private System.Windows.Forms.CheckBox cbResultTables;
        private System.Windows.Forms.CheckBox cbInvertSlope;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.GroupBox groupBoxWell;
        private System.Windows.Forms.GroupBox groupBoxDoseResponse;
        private System.Windows.Forms.GroupBox groupBoxLogo;
        private System.Windows.Forms.GroupBox groupBoxGeneral;
        private System.Windows.Forms.CheckBox cbShowMinMax;
        private System.Windows.Forms.CheckBox cbShowPSTH;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
