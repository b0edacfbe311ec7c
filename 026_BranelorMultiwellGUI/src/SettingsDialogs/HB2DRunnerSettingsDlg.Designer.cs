namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class HB2DRunnerSettingsDlg
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox groupBoxHB2D;
        private System.Windows.Forms.Label labelPropagationTimeUnit;
        private System.Windows.Forms.NumericUpDown nud2DMinClusterChannels;
        private System.Windows.Forms.NumericUpDown nud2DPropagationTime;
        private System.Windows.Forms.Label label2DMinClusterChannels;
        private System.Windows.Forms.Label label2DPropagationTime;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.groupBoxHB2D = new System.Windows.Forms.GroupBox();
            this.labelPropagationTimeUnit = new System.Windows.Forms.Label();
            this.nud2DMinClusterChannels = new System.Windows.Forms.NumericUpDown();
            this.nud2DPropagationTime = new System.Windows.Forms.NumericUpDown();
            this.label2DMinClusterChannels = new System.Windows.Forms.Label();
            this.label2DPropagationTime = new System.Windows.Forms.Label();
            this.groupBoxHB2D.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud2DMinClusterChannels)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud2DPropagationTime)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxHB2D
            // 
            this.groupBoxHB2D.Controls.Add(this.labelPropagationTimeUnit);
            this.groupBoxHB2D.Controls.Add(this.nud2DMinClusterChannels);
            this.groupBoxHB2D.Controls.Add(this.nud2DPropagationTime);
            this.groupBoxHB2D.Controls.Add(this.label2DMinClusterChannels);
            this.groupBoxHB2D.Controls.Add(this.label2DPropagationTime);
            this.groupBoxHB2D.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxHB2D.Location = new System.Drawing.Point(0, 0);
            this.groupBoxHB2D.Name = "groupBoxHB2D";
            this.groupBoxHB2D.Size = new System.Drawing.Size(302, 100);
            this.groupBoxHB2D.TabIndex = 2;
            this.groupBoxHB2D.TabStop = false;
            this.groupBoxHB2D.Text = "Heartbeat 2D Analyzer";
            // 
            // labelPropagationTimeUnit
            // 
            this.labelPropagationTimeUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPropagationTimeUnit.AutoSize = true;
            this.labelPropagationTimeUnit.Location = new System.Drawing.Point(271, 39);
            this.labelPropagationTimeUnit.Name = "labelPropagationTimeUnit";
            this.labelPropagationTimeUnit.Size = new System.Drawing.Size(20, 13);
            this.labelPropagationTimeUnit.TabIndex = 17;
            this.labelPropagationTimeUnit.Text = "ms";
            // 
            // nud2DMinClusterChannels
            // 
            this.nud2DMinClusterChannels.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nud2DMinClusterChannels.Location = new System.Drawing.Point(176, 68);
            this.nud2DMinClusterChannels.Maximum = new decimal(new int[] {
            12,
            0,
            0,
            0});
            this.nud2DMinClusterChannels.Name = "nud2DMinClusterChannels";
            this.nud2DMinClusterChannels.Size = new System.Drawing.Size(94, 20);
            this.nud2DMinClusterChannels.TabIndex = 4;
            this.nud2DMinClusterChannels.Value = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.nud2DMinClusterChannels.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nud2DMinClusterChannels.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nud2DPropagationTime
            // 
            this.nud2DPropagationTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nud2DPropagationTime.Location = new System.Drawing.Point(176, 37);
            this.nud2DPropagationTime.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nud2DPropagationTime.Name = "nud2DPropagationTime";
            this.nud2DPropagationTime.Size = new System.Drawing.Size(94, 20);
            this.nud2DPropagationTime.TabIndex = 3;
            this.nud2DPropagationTime.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nud2DPropagationTime.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nud2DPropagationTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // label2DMinClusterChannels
            // 
            this.label2DMinClusterChannels.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2DMinClusterChannels.AutoSize = true;
            this.label2DMinClusterChannels.Location = new System.Drawing.Point(44, 70);
            this.label2DMinClusterChannels.Name = "label2DMinClusterChannels";
            this.label2DMinClusterChannels.Size = new System.Drawing.Size(112, 13);
            this.label2DMinClusterChannels.TabIndex = 15;
            this.label2DMinClusterChannels.Text = "Min. Cluster Channels:";
            // 
            // label2DPropagationTime
            // 
            this.label2DPropagationTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2DPropagationTime.AutoSize = true;
            this.label2DPropagationTime.Location = new System.Drawing.Point(63, 39);
            this.label2DPropagationTime.Name = "label2DPropagationTime";
            this.label2DPropagationTime.Size = new System.Drawing.Size(93, 13);
            this.label2DPropagationTime.TabIndex = 11;
            this.label2DPropagationTime.Text = "Propagation Time:";
            // 
            // HB2DRunnerSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxHB2D);
            this.Name = "HB2DRunnerSettingsDlg";
            this.Size = new System.Drawing.Size(302, 271);
            this.groupBoxHB2D.ResumeLayout(false);
            this.groupBoxHB2D.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nud2DMinClusterChannels)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nud2DPropagationTime)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
