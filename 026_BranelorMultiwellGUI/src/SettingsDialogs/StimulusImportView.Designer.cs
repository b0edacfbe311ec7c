namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class StimulusImportView
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                mutex?.Dispose();
                sync?.Dispose();
                stimulus?.Dispose();
                syncAxis?.Dispose();
                tChart?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanelOuter = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxImport = new System.Windows.Forms.GroupBox();
            this.buttonDiscard = new System.Windows.Forms.Button();
            this.buttonImportAscii = new System.Windows.Forms.Button();
            this.groupBoxImportedPattern = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanelInner = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbTimeUnit = new System.Windows.Forms.ComboBox();
            this.nudRepeatPause = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.labelOutputMode = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelFileName = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panelStimulus = new System.Windows.Forms.Panel();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanelOuter.SuspendLayout();
            this.groupBoxImport.SuspendLayout();
            this.groupBoxImportedPattern.SuspendLayout();
            this.tableLayoutPanelInner.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudRepeatPause)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanelOuter
            // 
            this.tableLayoutPanelOuter.ColumnCount = 2;
            this.tableLayoutPanelOuter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanelOuter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelOuter.Controls.Add(this.groupBoxImport, 0, 0);
            this.tableLayoutPanelOuter.Controls.Add(this.groupBoxImportedPattern, 1, 0);
            this.tableLayoutPanelOuter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelOuter.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelOuter.Name = "tableLayoutPanelOuter";
            this.tableLayoutPanelOuter.RowCount = 1;
            this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelOuter.Size = new System.Drawing.Size(656, 276);
            this.tableLayoutPanelOuter.TabIndex = 0;
            // 
            // groupBoxImport
            // 
            this.groupBoxImport.Controls.Add(this.buttonDiscard);
            this.groupBoxImport.Controls.Add(this.buttonImportAscii);
            this.groupBoxImport.Location = new System.Drawing.Point(3, 3);
            this.groupBoxImport.Name = "groupBoxImport";
            this.groupBoxImport.Size = new System.Drawing.Size(54, 159);
            this.groupBoxImport.TabIndex = 0;
            this.groupBoxImport.TabStop = false;
            this.groupBoxImport.Text = "Import";
            // 
            // buttonDiscard
            // 
            this.buttonDiscard.BackgroundImage = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_reset;
            this.buttonDiscard.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonDiscard.Location = new System.Drawing.Point(9, 74);
            this.buttonDiscard.Name = "buttonDiscard";
            this.buttonDiscard.Size = new System.Drawing.Size(36, 36);
            this.buttonDiscard.TabIndex = 2;
            this.toolTip.SetToolTip(this.buttonDiscard, "Discard imported stimulus");
            this.buttonDiscard.UseVisualStyleBackColor = true;
            this.buttonDiscard.Click += new System.EventHandler(this.OnButtonDiscardClick);
            // 
            // buttonImportAscii
            // 
            this.buttonImportAscii.BackgroundImage = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_open_file_en;
            this.buttonImportAscii.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.buttonImportAscii.Location = new System.Drawing.Point(9, 32);
            this.buttonImportAscii.Name = "buttonImportAscii";
            this.buttonImportAscii.Size = new System.Drawing.Size(36, 36);
            this.buttonImportAscii.TabIndex = 1;
            this.toolTip.SetToolTip(this.buttonImportAscii, "Import ASCII file exported \r\nfrom MC_Stimulus II\r\n");
            this.buttonImportAscii.UseVisualStyleBackColor = true;
            this.buttonImportAscii.Click += new System.EventHandler(this.OnButtonImportAsciiClick);
            // 
            // groupBoxImportedPattern
            // 
            this.groupBoxImportedPattern.Controls.Add(this.tableLayoutPanelInner);
            this.groupBoxImportedPattern.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxImportedPattern.Location = new System.Drawing.Point(63, 3);
            this.groupBoxImportedPattern.Name = "groupBoxImportedPattern";
            this.groupBoxImportedPattern.Size = new System.Drawing.Size(590, 270);
            this.groupBoxImportedPattern.TabIndex = 1;
            this.groupBoxImportedPattern.TabStop = false;
            this.groupBoxImportedPattern.Text = "Imported Stimulus Pattern";
            // 
            // tableLayoutPanelInner
            // 
            this.tableLayoutPanelInner.ColumnCount = 1;
            this.tableLayoutPanelInner.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelInner.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanelInner.Controls.Add(this.panelStimulus, 0, 1);
            this.tableLayoutPanelInner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelInner.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanelInner.Name = "tableLayoutPanelInner";
            this.tableLayoutPanelInner.RowCount = 2;
            this.tableLayoutPanelInner.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanelInner.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelInner.Size = new System.Drawing.Size(584, 251);
            this.tableLayoutPanelInner.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cbTimeUnit);
            this.panel1.Controls.Add(this.nudRepeatPause);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.labelOutputMode);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.labelFileName);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(578, 54);
            this.panel1.TabIndex = 0;
            // 
            // cbTimeUnit
            // 
            this.cbTimeUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbTimeUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTimeUnit.FormattingEnabled = true;
            this.cbTimeUnit.Items.AddRange(new object[] {
            "ms",
            "s"});
            this.cbTimeUnit.Location = new System.Drawing.Point(511, 28);
            this.cbTimeUnit.Name = "cbTimeUnit";
            this.cbTimeUnit.Size = new System.Drawing.Size(46, 21);
            this.cbTimeUnit.TabIndex = 8;
            // 
            // nudRepeatPause
            // 
            this.nudRepeatPause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudRepeatPause.Location = new System.Drawing.Point(440, 29);
            this.nudRepeatPause.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nudRepeatPause.Name = "nudRepeatPause";
            this.nudRepeatPause.Size = new System.Drawing.Size(65, 20);
            this.nudRepeatPause.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(356, 31);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Repeat Pause:";
            // 
            // labelOutputMode
            // 
            this.labelOutputMode.AutoSize = true;
            this.labelOutputMode.Location = new System.Drawing.Point(116, 31);
            this.labelOutputMode.Name = "labelOutputMode";
            this.labelOutputMode.Size = new System.Drawing.Size(128, 13);
            this.labelOutputMode.TabIndex = 5;
            this.labelOutputMode.Text = "Output Mode goes here...";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(38, 31);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Output Mode:";
            // 
            // labelFileName
            // 
            this.labelFileName.AutoSize = true;
            this.labelFileName.Location = new System.Drawing.Point(116, 6);
            this.labelFileName.Name = "labelFileName";
            this.labelFileName.Size = new System.Drawing.Size(108, 13);
            this.labelFileName.TabIndex = 3;
            this.labelFileName.Text = "Filename goes here...";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(53, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "File Name:";
            // 
            // panelStimulus
            // 
            this.panelStimulus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelStimulus.Location = new System.Drawing.Point(3, 63);
            this.panelStimulus.Name = "panelStimulus";
            this.panelStimulus.Size = new System.Drawing.Size(578, 185);
            this.panelStimulus.TabIndex = 1;
            // 
            // StimulusImportView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanelOuter);
            this.Name = "StimulusImportView";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(662, 282);
            this.tableLayoutPanelOuter.ResumeLayout(false);
            this.groupBoxImport.ResumeLayout(false);
            this.groupBoxImportedPattern.ResumeLayout(false);
            this.tableLayoutPanelInner.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudRepeatPause)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOuter;
        private System.Windows.Forms.GroupBox groupBoxImport;
        private System.Windows.Forms.Button buttonDiscard;
        private System.Windows.Forms.Button buttonImportAscii;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.GroupBox groupBoxImportedPattern;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelInner;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labelFileName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelOutputMode;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panelStimulus;
        private System.Windows.Forms.NumericUpDown nudRepeatPause;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbTimeUnit;
        private TChart.FastLine.TChartWithMutex tChart;
        private Steema.TeeChart.Axis stimulusAxis;
        private Steema.TeeChart.Axis syncAxis;
        private Steema.TeeChart.Styles.FastLine stimulus;
        private Steema.TeeChart.Styles.FastLine sync;
        private System.Threading.Mutex mutex = new System.Threading.Mutex();
    }
}
