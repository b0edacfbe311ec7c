namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class SpikeRunnerSettingsDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelDetector;
        private System.Windows.Forms.Panel panelDetectionMode;
        private System.Windows.Forms.ComboBox cbDetectionType;
        private System.Windows.Forms.Label labelDetectionType;
        private System.Windows.Forms.GroupBox groupBoxDetection;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanelDetector = new System.Windows.Forms.TableLayoutPanel();
            this.panelDetectionMode = new System.Windows.Forms.Panel();
            this.cbDetectionType = new System.Windows.Forms.ComboBox();
            this.labelDetectionType = new System.Windows.Forms.Label();
            this.groupBoxDetection = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanelDetector.SuspendLayout();
            this.panelDetectionMode.SuspendLayout();
            this.SuspendLayout();
            //
            // tableLayoutPanelDetector
            //
            this.tableLayoutPanelDetector.ColumnCount = 1;
            this.tableLayoutPanelDetector.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelDetector.Controls.Add(this.panelDetectionMode, 0, 0);
            this.tableLayoutPanelDetector.Controls.Add(this.groupBoxDetection, 0, 1);
            this.tableLayoutPanelDetector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelDetector.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelDetector.Name = "tableLayoutPanelDetector";
            this.tableLayoutPanelDetector.RowCount = 3;
            this.tableLayoutPanelDetector.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanelDetector.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelDetector.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.tableLayoutPanelDetector.Size = new System.Drawing.Size(259, 256);
            this.tableLayoutPanelDetector.TabIndex = 1;
            //
            // panelDetectionMode
            //
            this.panelDetectionMode.Controls.Add(this.cbDetectionType);
            this.panelDetectionMode.Controls.Add(this.labelDetectionType);
            this.panelDetectionMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelDetectionMode.Location = new System.Drawing.Point(3, 3);
            this.panelDetectionMode.Name = "panelDetectionMode";
            this.panelDetectionMode.Size = new System.Drawing.Size(253, 54);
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
            this.cbDetectionType.Location = new System.Drawing.Point(117, 15);
            this.cbDetectionType.Name = "cbDetectionType";
            this.cbDetectionType.Size = new System.Drawing.Size(121, 21);
            this.cbDetectionType.TabIndex = 1;
            this.cbDetectionType.SelectedIndexChanged += new System.EventHandler(this.OnCbDetectionTypeSelectedIndexChanged);
            //
            // labelDetectionType
            //
            this.labelDetectionType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDetectionType.AutoSize = true;
            this.labelDetectionType.Location = new System.Drawing.Point(29, 18);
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
            this.groupBoxDetection.Size = new System.Drawing.Size(253, 70);
            this.groupBoxDetection.TabIndex = 1;
            this.groupBoxDetection.TabStop = false;
            this.groupBoxDetection.Text = "Detection";
            //
            // SpikeRunnerSettingsDlg
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanelDetector);
            this.Name = "SpikeRunnerSettingsDlg";
            this.Size = new System.Drawing.Size(259, 256);
            this.tableLayoutPanelDetector.ResumeLayout(false);
            this.panelDetectionMode.ResumeLayout(false);
            this.panelDetectionMode.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
