namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class DigitalIn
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.tableLayoutPanelDigitalOut = new System.Windows.Forms.TableLayoutPanel();
            this.labelStopBit = new System.Windows.Forms.Label();
            this.checkBoxStimulationPulse = new System.Windows.Forms.CheckBox();
            this.checkBoxExperiment = new System.Windows.Forms.CheckBox();
            this.checkBoxTestControl = new System.Windows.Forms.CheckBox();
            this.labelExperiment = new System.Windows.Forms.Label();
            this.labelStimulationPulse = new System.Windows.Forms.Label();
            this.labelTestControl = new System.Windows.Forms.Label();
            this.numericUpDownExperimentStartBit = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownExperimentStopBit = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownTestControlStartBit = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownTestControlStopBit = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownStimulationPulseStartBit = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownStimulationPulseStopBit = new System.Windows.Forms.NumericUpDown();
            this.labelStartBit = new System.Windows.Forms.Label();
            this.tableLayoutPanelDigitalOut.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExperimentStartBit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExperimentStopBit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTestControlStartBit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTestControlStopBit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStimulationPulseStartBit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStimulationPulseStopBit)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanelDigitalOut
            // 
            this.tableLayoutPanelDigitalOut.AutoSize = true;
            this.tableLayoutPanelDigitalOut.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelDigitalOut.ColumnCount = 4;
            this.tableLayoutPanelDigitalOut.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelDigitalOut.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelDigitalOut.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelDigitalOut.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelDigitalOut.Controls.Add(this.labelStopBit, 3, 0);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.checkBoxStimulationPulse, 0, 3);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.checkBoxExperiment, 0, 1);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.checkBoxTestControl, 0, 2);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.labelExperiment, 1, 1);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.labelStimulationPulse, 1, 3);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.labelTestControl, 1, 2);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.numericUpDownExperimentStartBit, 2, 1);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.numericUpDownExperimentStopBit, 3, 1);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.numericUpDownTestControlStartBit, 2, 2);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.numericUpDownTestControlStopBit, 3, 2);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.numericUpDownStimulationPulseStartBit, 2, 3);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.numericUpDownStimulationPulseStopBit, 3, 3);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.labelStartBit, 2, 0);
            this.tableLayoutPanelDigitalOut.Location = new System.Drawing.Point(6, 6);
            this.tableLayoutPanelDigitalOut.Margin = new System.Windows.Forms.Padding(6);
            this.tableLayoutPanelDigitalOut.MaximumSize = new System.Drawing.Size(1000, 962);
            this.tableLayoutPanelDigitalOut.Name = "tableLayoutPanelDigitalOut";
            this.tableLayoutPanelDigitalOut.RowCount = 4;
            this.tableLayoutPanelDigitalOut.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelDigitalOut.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelDigitalOut.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelDigitalOut.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelDigitalOut.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 38F));
            this.tableLayoutPanelDigitalOut.Size = new System.Drawing.Size(429, 193);
            this.tableLayoutPanelDigitalOut.TabIndex = 2;
            // 
            // labelStopBit
            // 
            this.labelStopBit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelStopBit.AutoSize = true;
            this.labelStopBit.Location = new System.Drawing.Point(336, 29);
            this.labelStopBit.Margin = new System.Windows.Forms.Padding(6, 29, 6, 10);
            this.labelStopBit.Name = "labelStopBit";
            this.labelStopBit.Size = new System.Drawing.Size(87, 25);
            this.labelStopBit.TabIndex = 6;
            this.labelStopBit.Text = "Stop Bit";
            // 
            // checkBoxStimulationPulse
            // 
            this.checkBoxStimulationPulse.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkBoxStimulationPulse.AutoSize = true;
            this.checkBoxStimulationPulse.Location = new System.Drawing.Point(6, 158);
            this.checkBoxStimulationPulse.Margin = new System.Windows.Forms.Padding(6);
            this.checkBoxStimulationPulse.Name = "checkBoxStimulationPulse";
            this.checkBoxStimulationPulse.Size = new System.Drawing.Size(28, 27);
            this.checkBoxStimulationPulse.TabIndex = 1;
            this.checkBoxStimulationPulse.UseVisualStyleBackColor = true;
            // 
            // checkBoxExperiment
            // 
            this.checkBoxExperiment.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkBoxExperiment.AutoSize = true;
            this.checkBoxExperiment.Location = new System.Drawing.Point(6, 72);
            this.checkBoxExperiment.Margin = new System.Windows.Forms.Padding(6);
            this.checkBoxExperiment.Name = "checkBoxExperiment";
            this.checkBoxExperiment.Size = new System.Drawing.Size(28, 27);
            this.checkBoxExperiment.TabIndex = 1;
            this.checkBoxExperiment.UseVisualStyleBackColor = true;
            // 
            // checkBoxTestControl
            // 
            this.checkBoxTestControl.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkBoxTestControl.AutoSize = true;
            this.checkBoxTestControl.Location = new System.Drawing.Point(6, 115);
            this.checkBoxTestControl.Margin = new System.Windows.Forms.Padding(6);
            this.checkBoxTestControl.Name = "checkBoxTestControl";
            this.checkBoxTestControl.Size = new System.Drawing.Size(28, 27);
            this.checkBoxTestControl.TabIndex = 2;
            this.checkBoxTestControl.UseVisualStyleBackColor = true;
            // 
            // labelExperiment
            // 
            this.labelExperiment.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelExperiment.AutoSize = true;
            this.labelExperiment.Location = new System.Drawing.Point(46, 73);
            this.labelExperiment.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelExperiment.Name = "labelExperiment";
            this.labelExperiment.Size = new System.Drawing.Size(120, 25);
            this.labelExperiment.TabIndex = 4;
            this.labelExperiment.Text = "Experiment";
            // 
            // labelStimulationPulse
            // 
            this.labelStimulationPulse.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelStimulationPulse.AutoSize = true;
            this.labelStimulationPulse.Location = new System.Drawing.Point(46, 159);
            this.labelStimulationPulse.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelStimulationPulse.Name = "labelStimulationPulse";
            this.labelStimulationPulse.Size = new System.Drawing.Size(178, 25);
            this.labelStimulationPulse.TabIndex = 6;
            this.labelStimulationPulse.Text = "Stimulation Pulse";
            // 
            // labelTestControl
            // 
            this.labelTestControl.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelTestControl.AutoSize = true;
            this.labelTestControl.Location = new System.Drawing.Point(46, 116);
            this.labelTestControl.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelTestControl.Name = "labelTestControl";
            this.labelTestControl.Size = new System.Drawing.Size(129, 25);
            this.labelTestControl.TabIndex = 5;
            this.labelTestControl.Text = "Test/Control";
            // 
            // numericUpDownExperimentStartBit
            // 
            this.numericUpDownExperimentStartBit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.numericUpDownExperimentStartBit.Location = new System.Drawing.Point(246, 70);
            this.numericUpDownExperimentStartBit.Margin = new System.Windows.Forms.Padding(6);
            this.numericUpDownExperimentStartBit.Maximum = new decimal(new int[] { 16, 0, 0, 0 });
            this.numericUpDownExperimentStartBit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownExperimentStartBit.Name = "numericUpDownExperimentStartBit";
            this.numericUpDownExperimentStartBit.Size = new System.Drawing.Size(68, 31);
            this.numericUpDownExperimentStartBit.TabIndex = 7;
            this.numericUpDownExperimentStartBit.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // numericUpDownExperimentStopBit
            // 
            this.numericUpDownExperimentStopBit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.numericUpDownExperimentStopBit.Location = new System.Drawing.Point(345, 70);
            this.numericUpDownExperimentStopBit.Margin = new System.Windows.Forms.Padding(6);
            this.numericUpDownExperimentStopBit.Maximum = new decimal(new int[] { 16, 0, 0, 0 });
            this.numericUpDownExperimentStopBit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownExperimentStopBit.Name = "numericUpDownExperimentStopBit";
            this.numericUpDownExperimentStopBit.Size = new System.Drawing.Size(68, 31);
            this.numericUpDownExperimentStopBit.TabIndex = 8;
            this.numericUpDownExperimentStopBit.Value = new decimal(new int[] { 2, 0, 0, 0 });
            // 
            // numericUpDownTestControlStartBit
            // 
            this.numericUpDownTestControlStartBit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.numericUpDownTestControlStartBit.Location = new System.Drawing.Point(246, 113);
            this.numericUpDownTestControlStartBit.Margin = new System.Windows.Forms.Padding(6);
            this.numericUpDownTestControlStartBit.Maximum = new decimal(new int[] { 16, 0, 0, 0 });
            this.numericUpDownTestControlStartBit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownTestControlStartBit.Name = "numericUpDownTestControlStartBit";
            this.numericUpDownTestControlStartBit.Size = new System.Drawing.Size(68, 31);
            this.numericUpDownTestControlStartBit.TabIndex = 9;
            this.numericUpDownTestControlStartBit.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // numericUpDownTestControlStopBit
            // 
            this.numericUpDownTestControlStopBit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.numericUpDownTestControlStopBit.Location = new System.Drawing.Point(345, 113);
            this.numericUpDownTestControlStopBit.Margin = new System.Windows.Forms.Padding(6);
            this.numericUpDownTestControlStopBit.Maximum = new decimal(new int[] { 16, 0, 0, 0 });
            this.numericUpDownTestControlStopBit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownTestControlStopBit.Name = "numericUpDownTestControlStopBit";
            this.numericUpDownTestControlStopBit.Size = new System.Drawing.Size(68, 31);
            this.numericUpDownTestControlStopBit.TabIndex = 10;
            this.numericUpDownTestControlStopBit.Value = new decimal(new int[] { 2, 0, 0, 0 });
            // 
            // numericUpDownStimulationPulseStartBit
            // 
            this.numericUpDownStimulationPulseStartBit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.numericUpDownStimulationPulseStartBit.Location = new System.Drawing.Point(246, 156);
            this.numericUpDownStimulationPulseStartBit.Margin = new System.Windows.Forms.Padding(6);
            this.numericUpDownStimulationPulseStartBit.Maximum = new decimal(new int[] { 16, 0, 0, 0 });
            this.numericUpDownStimulationPulseStartBit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownStimulationPulseStartBit.Name = "numericUpDownStimulationPulseStartBit";
            this.numericUpDownStimulationPulseStartBit.Size = new System.Drawing.Size(68, 31);
            this.numericUpDownStimulationPulseStartBit.TabIndex = 11;
            this.numericUpDownStimulationPulseStartBit.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // numericUpDownStimulationPulseStopBit
            // 
            this.numericUpDownStimulationPulseStopBit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.numericUpDownStimulationPulseStopBit.Location = new System.Drawing.Point(345, 156);
            this.numericUpDownStimulationPulseStopBit.Margin = new System.Windows.Forms.Padding(6);
            this.numericUpDownStimulationPulseStopBit.Maximum = new decimal(new int[] { 16, 0, 0, 0 });
            this.numericUpDownStimulationPulseStopBit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownStimulationPulseStopBit.Name = "numericUpDownStimulationPulseStopBit";
            this.numericUpDownStimulationPulseStopBit.Size = new System.Drawing.Size(68, 31);
            this.numericUpDownStimulationPulseStopBit.TabIndex = 12;
            this.numericUpDownStimulationPulseStopBit.Value = new decimal(new int[] { 2, 0, 0, 0 });
            // 
            // labelStartBit
            // 
            this.labelStartBit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelStartBit.AutoSize = true;
            this.labelStartBit.Location = new System.Drawing.Point(236, 29);
            this.labelStartBit.Margin = new System.Windows.Forms.Padding(6, 29, 6, 10);
            this.labelStartBit.Name = "labelStartBit";
            this.labelStartBit.Size = new System.Drawing.Size(88, 25);
            this.labelStartBit.TabIndex = 5;
            this.labelStartBit.Text = "Start Bit";
            // 
            // DigitalIn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.tableLayoutPanelDigitalOut);
            this.Margin = new System.Windows.Forms.Padding(6);
            this.Name = "DigitalIn";
            this.Size = new System.Drawing.Size(1641, 858);
            this.tableLayoutPanelDigitalOut.ResumeLayout(false);
            this.tableLayoutPanelDigitalOut.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExperimentStartBit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExperimentStopBit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTestControlStartBit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTestControlStopBit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStimulationPulseStartBit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStimulationPulseStopBit)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelDigitalOut;
        private System.Windows.Forms.Label labelStopBit;
        private System.Windows.Forms.CheckBox checkBoxStimulationPulse;
        private System.Windows.Forms.CheckBox checkBoxExperiment;
        private System.Windows.Forms.CheckBox checkBoxTestControl;
        private System.Windows.Forms.Label labelExperiment;
        private System.Windows.Forms.Label labelStimulationPulse;
        private System.Windows.Forms.Label labelTestControl;
        private System.Windows.Forms.NumericUpDown numericUpDownExperimentStartBit;
        private System.Windows.Forms.NumericUpDown numericUpDownExperimentStopBit;
        private System.Windows.Forms.NumericUpDown numericUpDownTestControlStartBit;
        private System.Windows.Forms.NumericUpDown numericUpDownTestControlStopBit;
        private System.Windows.Forms.NumericUpDown numericUpDownStimulationPulseStartBit;
        private System.Windows.Forms.NumericUpDown numericUpDownStimulationPulseStopBit;
        private System.Windows.Forms.Label labelStartBit;
    }
}
