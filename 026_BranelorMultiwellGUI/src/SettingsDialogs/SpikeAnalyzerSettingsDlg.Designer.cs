namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class SpikeAnalyzerSettingsDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox groupBoxBinning;
        private System.Windows.Forms.Label labelPostTrigger;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown nudPostTrigger;
        private System.Windows.Forms.Label labelPreTrigger;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown nudPreTrigger;
        private System.Windows.Forms.Label labelBinWidth;
        private System.Windows.Forms.Label labelBinWidthUnit;
        private System.Windows.Forms.NumericUpDown nudBinWidth;

        private System.Windows.Forms.ToolTip toolTip;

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
            this.groupBoxBinning = new System.Windows.Forms.GroupBox();
            this.labelPostTrigger = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.nudPostTrigger = new System.Windows.Forms.NumericUpDown();
            this.labelPreTrigger = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.nudPreTrigger = new System.Windows.Forms.NumericUpDown();
            this.labelBinWidth = new System.Windows.Forms.Label();
            this.labelBinWidthUnit = new System.Windows.Forms.Label();
            this.nudBinWidth = new System.Windows.Forms.NumericUpDown();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxBinning.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPostTrigger)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPreTrigger)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBinWidth)).BeginInit();
            this.SuspendLayout();
            //
            // groupBoxBinning
            //
            this.groupBoxBinning.Controls.Add(this.labelPostTrigger);
            this.groupBoxBinning.Controls.Add(this.label4);
            this.groupBoxBinning.Controls.Add(this.nudPostTrigger);
            this.groupBoxBinning.Controls.Add(this.labelPreTrigger);
            this.groupBoxBinning.Controls.Add(this.label2);
            this.groupBoxBinning.Controls.Add(this.nudPreTrigger);
            this.groupBoxBinning.Controls.Add(this.labelBinWidth);
            this.groupBoxBinning.Controls.Add(this.labelBinWidthUnit);
            this.groupBoxBinning.Controls.Add(this.nudBinWidth);
            this.groupBoxBinning.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxBinning.Location = new System.Drawing.Point(0, 0);
            this.groupBoxBinning.Name = "groupBoxBinning";
            this.groupBoxBinning.Size = new System.Drawing.Size(287, 117);
            this.groupBoxBinning.TabIndex = 1;
            this.groupBoxBinning.TabStop = false;
            this.groupBoxBinning.Text = "Triggered Spike Analysis";
            //
            // labelPostTrigger
            //
            this.labelPostTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.labelPostTrigger.AutoSize = true;
            this.labelPostTrigger.Location = new System.Drawing.Point(56, 52);
            this.labelPostTrigger.Name = "labelPostTrigger";
            this.labelPostTrigger.Size = new System.Drawing.Size(67, 13);
            this.labelPostTrigger.TabIndex = 41;
            this.labelPostTrigger.Text = "Post Trigger:";
            //
            // label4
            //
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(215, 52);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(20, 13);
            this.label4.TabIndex = 40;
            this.label4.Text = "ms";
            //
            // nudPostTrigger
            //
            this.nudPostTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.nudPostTrigger.Increment = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.nudPostTrigger.Location = new System.Drawing.Point(129, 50);
            this.nudPostTrigger.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nudPostTrigger.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudPostTrigger.Name = "nudPostTrigger";
            this.nudPostTrigger.Size = new System.Drawing.Size(80, 20);
            this.nudPostTrigger.TabIndex = 39;
            this.toolTip.SetToolTip(this.nudPostTrigger, "Post-stimulus duration included in the triggered Analysis");
            this.nudPostTrigger.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudPostTrigger.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudPostTrigger.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            //
            // labelPreTrigger
            //
            this.labelPreTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.labelPreTrigger.AutoSize = true;
            this.labelPreTrigger.Location = new System.Drawing.Point(61, 26);
            this.labelPreTrigger.Name = "labelPreTrigger";
            this.labelPreTrigger.Size = new System.Drawing.Size(62, 13);
            this.labelPreTrigger.TabIndex = 38;
            this.labelPreTrigger.Text = "Pre Trigger:";
            //
            // label2
            //
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(215, 26);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 13);
            this.label2.TabIndex = 37;
            this.label2.Text = "ms";
            //
            // nudPreTrigger
            //
            this.nudPreTrigger.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.nudPreTrigger.Increment = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.nudPreTrigger.Location = new System.Drawing.Point(129, 24);
            this.nudPreTrigger.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nudPreTrigger.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
            this.nudPreTrigger.Name = "nudPreTrigger";
            this.nudPreTrigger.Size = new System.Drawing.Size(80, 20);
            this.nudPreTrigger.TabIndex = 36;
            this.toolTip.SetToolTip(this.nudPreTrigger, "Pre-stimulus duration included in the triggered Analysis. Use negative values for p" +
        "ost-stimulus only analysis.");
            this.nudPreTrigger.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.nudPreTrigger.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudPreTrigger.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            //
            // labelBinWidth
            //
            this.labelBinWidth.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.labelBinWidth.AutoSize = true;
            this.labelBinWidth.Location = new System.Drawing.Point(35, 89);
            this.labelBinWidth.Name = "labelBinWidth";
            this.labelBinWidth.Size = new System.Drawing.Size(88, 13);
            this.labelBinWidth.TabIndex = 35;
            this.labelBinWidth.Text = "PSTH Bin Width:";
            //
            // labelBinWidthUnit
            //
            this.labelBinWidthUnit.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.labelBinWidthUnit.AutoSize = true;
            this.labelBinWidthUnit.Location = new System.Drawing.Point(215, 89);
            this.labelBinWidthUnit.Name = "labelBinWidthUnit";
            this.labelBinWidthUnit.Size = new System.Drawing.Size(20, 13);
            this.labelBinWidthUnit.TabIndex = 34;
            this.labelBinWidthUnit.Text = "ms";
            //
            // nudBinWidth
            //
            this.nudBinWidth.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.nudBinWidth.Location = new System.Drawing.Point(129, 87);
            this.nudBinWidth.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nudBinWidth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudBinWidth.Name = "nudBinWidth";
            this.nudBinWidth.Size = new System.Drawing.Size(80, 20);
            this.nudBinWidth.TabIndex = 33;
            this.toolTip.SetToolTip(this.nudBinWidth, "Duration of Histogram bins in the PSTH Display");
            this.nudBinWidth.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudBinWidth.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudBinWidth.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            //
            // SpikeAnalyzerSettingsDlg
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxBinning);
            this.Name = "SpikeAnalyzerSettingsDlg";
            this.Size = new System.Drawing.Size(287, 117);
            this.groupBoxBinning.ResumeLayout(false);
            this.groupBoxBinning.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPostTrigger)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPreTrigger)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBinWidth)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
