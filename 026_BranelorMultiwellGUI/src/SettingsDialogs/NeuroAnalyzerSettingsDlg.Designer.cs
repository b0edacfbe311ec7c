namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class NeuroAnalyzerSettingsDlg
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
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (slopeControl != null)
                {
                    slopeControl.Dispose();
                }
                if (thresholdControl != null)
                {
                    thresholdControl.Dispose();
                }
                if (analyzerControl != null)
                {
                    analyzerControl.Dispose();
                }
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
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageSpikeDetector = new System.Windows.Forms.TabPage();
            this.tabPageSpikeProcessing = new System.Windows.Forms.TabPage();
            this.tableLayoutPanelDetector = new System.Windows.Forms.TableLayoutPanel();
            this.panelDetectionMode = new System.Windows.Forms.Panel();
            this.cbDetectionType = new System.Windows.Forms.ComboBox();
            this.labelDetectionType = new System.Windows.Forms.Label();
            this.groupBoxDetection = new System.Windows.Forms.GroupBox();
            this.tabControl.SuspendLayout();
            this.tabPageSpikeDetector.SuspendLayout();
            this.tableLayoutPanelDetector.SuspendLayout();
            this.panelDetectionMode.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageSpikeDetector);
            this.tabControl.Controls.Add(this.tabPageSpikeProcessing);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(271, 252);
            this.tabControl.TabIndex = 0;
            // 
            // tabPageSpikeDetector
            // 
            this.tabPageSpikeDetector.Controls.Add(this.tableLayoutPanelDetector);
            this.tabPageSpikeDetector.Location = new System.Drawing.Point(4, 22);
            this.tabPageSpikeDetector.Name = "tabPageSpikeDetector";
            this.tabPageSpikeDetector.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSpikeDetector.Size = new System.Drawing.Size(263, 226);
            this.tabPageSpikeDetector.TabIndex = 0;
            this.tabPageSpikeDetector.Text = "Spike Detector";
            this.tabPageSpikeDetector.UseVisualStyleBackColor = true;
            // 
            // tabPageSpikeProcessing
            // 
            this.tabPageSpikeProcessing.Location = new System.Drawing.Point(4, 22);
            this.tabPageSpikeProcessing.Name = "tabPageSpikeProcessing";
            this.tabPageSpikeProcessing.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSpikeProcessing.Size = new System.Drawing.Size(263, 226);
            this.tabPageSpikeProcessing.TabIndex = 1;
            this.tabPageSpikeProcessing.Text = "Spike Processing";
            this.tabPageSpikeProcessing.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelDetector
            // 
            this.tableLayoutPanelDetector.ColumnCount = 1;
            this.tableLayoutPanelDetector.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelDetector.Controls.Add(this.panelDetectionMode, 0, 0);
            this.tableLayoutPanelDetector.Controls.Add(this.groupBoxDetection, 0, 1);
            this.tableLayoutPanelDetector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelDetector.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelDetector.Name = "tableLayoutPanelDetector";
            this.tableLayoutPanelDetector.RowCount = 2;
            this.tableLayoutPanelDetector.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanelDetector.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelDetector.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.tableLayoutPanelDetector.Size = new System.Drawing.Size(257, 220);
            this.tableLayoutPanelDetector.TabIndex = 2;
            // 
            // panelDetectionMode
            // 
            this.panelDetectionMode.Controls.Add(this.cbDetectionType);
            this.panelDetectionMode.Controls.Add(this.labelDetectionType);
            this.panelDetectionMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelDetectionMode.Location = new System.Drawing.Point(3, 3);
            this.panelDetectionMode.Name = "panelDetectionMode";
            this.panelDetectionMode.Size = new System.Drawing.Size(251, 54);
            this.panelDetectionMode.TabIndex = 0;
            // 
            // cbDetectionType
            // 
            this.cbDetectionType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cbDetectionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDetectionType.FormattingEnabled = true;
            this.cbDetectionType.Items.AddRange(new object[] {
            "Threshold",
            "Slope"});
            this.cbDetectionType.Location = new System.Drawing.Point(115, 15);
            this.cbDetectionType.Name = "cbDetectionType";
            this.cbDetectionType.Size = new System.Drawing.Size(121, 21);
            this.cbDetectionType.TabIndex = 1;
            this.cbDetectionType.SelectedIndexChanged += new System.EventHandler(this.OnCbDetectionTypeSelectedIndexChanged);
            // 
            // labelDetectionType
            // 
            this.labelDetectionType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDetectionType.AutoSize = true;
            this.labelDetectionType.Location = new System.Drawing.Point(27, 18);
            this.labelDetectionType.Name = "labelDetectionType";
            this.labelDetectionType.Size = new System.Drawing.Size(82, 13);
            this.labelDetectionType.TabIndex = 0;
            this.labelDetectionType.Text = "Detection type: ";
            // 
            // groupBoxDetection
            // 
            this.groupBoxDetection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxDetection.Location = new System.Drawing.Point(3, 63);
            this.groupBoxDetection.Name = "groupBoxDetection";
            this.groupBoxDetection.Size = new System.Drawing.Size(251, 154);
            this.groupBoxDetection.TabIndex = 1;
            this.groupBoxDetection.TabStop = false;
            this.groupBoxDetection.Text = "Detection";
            // 
            // NeuroAnalyzerSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "NeuroAnalyzerSettingsDlg";
            this.Size = new System.Drawing.Size(271, 252);
            this.tabControl.ResumeLayout(false);
            this.tabPageSpikeDetector.ResumeLayout(false);
            this.tableLayoutPanelDetector.ResumeLayout(false);
            this.panelDetectionMode.ResumeLayout(false);
            this.panelDetectionMode.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageSpikeDetector;
        private System.Windows.Forms.TabPage tabPageSpikeProcessing;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelDetector;
        private System.Windows.Forms.Panel panelDetectionMode;
        private System.Windows.Forms.ComboBox cbDetectionType;
        private System.Windows.Forms.Label labelDetectionType;
        private System.Windows.Forms.GroupBox groupBoxDetection;
    }
}
