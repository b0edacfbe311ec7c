namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class DigitalOut
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanelDigitalOut = new System.Windows.Forms.TableLayoutPanel();
            this.checkBoxStimulationPulse = new System.Windows.Forms.CheckBox();
            this.checkBoxExperiment = new System.Windows.Forms.CheckBox();
            this.checkBoxTestControl = new System.Windows.Forms.CheckBox();
            this.labelExperiment = new System.Windows.Forms.Label();
            this.labelStimulationPulse = new System.Windows.Forms.Label();
            this.labelTestControl = new System.Windows.Forms.Label();
            this.numericUpDownExperimentStartBit = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownTestControlStartBit = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownStimulationPulseStartBit = new System.Windows.Forms.NumericUpDown();
            this.labelStartBit = new System.Windows.Forms.Label();
            this.tableLayoutPanelDigitalOut.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExperimentStartBit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTestControlStartBit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStimulationPulseStartBit)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanelDigitalOut
            // 
            this.tableLayoutPanelDigitalOut.AutoSize = true;
            this.tableLayoutPanelDigitalOut.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelDigitalOut.ColumnCount = 3;
            this.tableLayoutPanelDigitalOut.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelDigitalOut.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelDigitalOut.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelDigitalOut.Controls.Add(this.checkBoxStimulationPulse, 0, 3);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.checkBoxExperiment, 0, 1);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.checkBoxTestControl, 0, 2);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.labelExperiment, 1, 1);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.labelStimulationPulse, 1, 3);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.labelTestControl, 1, 2);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.numericUpDownExperimentStartBit, 2, 1);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.numericUpDownTestControlStartBit, 2, 2);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.numericUpDownStimulationPulseStartBit, 2, 3);
            this.tableLayoutPanelDigitalOut.Controls.Add(this.labelStartBit, 2, 0);
            this.tableLayoutPanelDigitalOut.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelDigitalOut.MaximumSize = new System.Drawing.Size(500, 500);
            this.tableLayoutPanelDigitalOut.Name = "tableLayoutPanelDigitalOut";
            this.tableLayoutPanelDigitalOut.RowCount = 4;
            this.tableLayoutPanelDigitalOut.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelDigitalOut.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelDigitalOut.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelDigitalOut.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelDigitalOut.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelDigitalOut.Size = new System.Drawing.Size(155, 111);
            this.tableLayoutPanelDigitalOut.TabIndex = 1;
            // 
            // checkBoxStimulationPulse
            // 
            this.checkBoxStimulationPulse.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkBoxStimulationPulse.AutoSize = true;
            this.checkBoxStimulationPulse.Location = new System.Drawing.Point(3, 91);
            this.checkBoxStimulationPulse.Name = "checkBoxStimulationPulse";
            this.checkBoxStimulationPulse.Size = new System.Drawing.Size(15, 14);
            this.checkBoxStimulationPulse.TabIndex = 1;
            this.checkBoxStimulationPulse.UseVisualStyleBackColor = true;
            this.checkBoxStimulationPulse.Visible = false;
            // 
            // checkBoxExperiment
            // 
            this.checkBoxExperiment.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkBoxExperiment.AutoSize = true;
            this.checkBoxExperiment.Location = new System.Drawing.Point(3, 39);
            this.checkBoxExperiment.Name = "checkBoxExperiment";
            this.checkBoxExperiment.Size = new System.Drawing.Size(15, 14);
            this.checkBoxExperiment.TabIndex = 1;
            this.checkBoxExperiment.UseVisualStyleBackColor = true;
            this.checkBoxExperiment.Visible = false;
            // 
            // checkBoxTestControl
            // 
            this.checkBoxTestControl.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.checkBoxTestControl.AutoSize = true;
            this.checkBoxTestControl.Location = new System.Drawing.Point(3, 65);
            this.checkBoxTestControl.Name = "checkBoxTestControl";
            this.checkBoxTestControl.Size = new System.Drawing.Size(15, 14);
            this.checkBoxTestControl.TabIndex = 2;
            this.checkBoxTestControl.UseVisualStyleBackColor = true;
            // 
            // labelExperiment
            // 
            this.labelExperiment.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelExperiment.AutoSize = true;
            this.labelExperiment.Location = new System.Drawing.Point(24, 39);
            this.labelExperiment.Name = "labelExperiment";
            this.labelExperiment.Size = new System.Drawing.Size(59, 13);
            this.labelExperiment.TabIndex = 4;
            this.labelExperiment.Text = "Experiment";
            this.labelExperiment.Visible = false;
            // 
            // labelStimulationPulse
            // 
            this.labelStimulationPulse.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelStimulationPulse.AutoSize = true;
            this.labelStimulationPulse.Location = new System.Drawing.Point(24, 91);
            this.labelStimulationPulse.Name = "labelStimulationPulse";
            this.labelStimulationPulse.Size = new System.Drawing.Size(87, 13);
            this.labelStimulationPulse.TabIndex = 6;
            this.labelStimulationPulse.Text = "Stimulation Pulse";
            this.labelStimulationPulse.Visible = false;
            // 
            // labelTestControl
            // 
            this.labelTestControl.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelTestControl.AutoSize = true;
            this.labelTestControl.Location = new System.Drawing.Point(24, 65);
            this.labelTestControl.Name = "labelTestControl";
            this.labelTestControl.Size = new System.Drawing.Size(66, 13);
            this.labelTestControl.TabIndex = 5;
            this.labelTestControl.Text = "Test/Control";
            // 
            // numericUpDownExperimentStartBit
            // 
            this.numericUpDownExperimentStartBit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.numericUpDownExperimentStartBit.Location = new System.Drawing.Point(117, 36);
            this.numericUpDownExperimentStartBit.Maximum = new decimal(new int[] { 16, 0, 0, 0 });
            this.numericUpDownExperimentStartBit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownExperimentStartBit.Name = "numericUpDownExperimentStartBit";
            this.numericUpDownExperimentStartBit.Size = new System.Drawing.Size(35, 20);
            this.numericUpDownExperimentStartBit.TabIndex = 7;
            this.numericUpDownExperimentStartBit.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownExperimentStartBit.Visible = false;
            this.numericUpDownExperimentStartBit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.numericUpDown_KeyPress);
            // 
            // numericUpDownTestControlStartBit
            // 
            this.numericUpDownTestControlStartBit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.numericUpDownTestControlStartBit.Location = new System.Drawing.Point(117, 62);
            this.numericUpDownTestControlStartBit.Maximum = new decimal(new int[] { 16, 0, 0, 0 });
            this.numericUpDownTestControlStartBit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownTestControlStartBit.Name = "numericUpDownTestControlStartBit";
            this.numericUpDownTestControlStartBit.Size = new System.Drawing.Size(35, 20);
            this.numericUpDownTestControlStartBit.TabIndex = 9;
            this.numericUpDownTestControlStartBit.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownTestControlStartBit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.numericUpDown_KeyPress);
            // 
            // numericUpDownStimulationPulseStartBit
            // 
            this.numericUpDownStimulationPulseStartBit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.numericUpDownStimulationPulseStartBit.Location = new System.Drawing.Point(117, 88);
            this.numericUpDownStimulationPulseStartBit.Maximum = new decimal(new int[] { 16, 0, 0, 0 });
            this.numericUpDownStimulationPulseStartBit.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownStimulationPulseStartBit.Name = "numericUpDownStimulationPulseStartBit";
            this.numericUpDownStimulationPulseStartBit.Size = new System.Drawing.Size(35, 20);
            this.numericUpDownStimulationPulseStartBit.TabIndex = 11;
            this.numericUpDownStimulationPulseStartBit.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownStimulationPulseStartBit.Visible = false;
            this.numericUpDownStimulationPulseStartBit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.numericUpDown_KeyPress);
            // 
            // labelStartBit
            // 
            this.labelStartBit.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelStartBit.AutoSize = true;
            this.labelStartBit.Location = new System.Drawing.Point(125, 15);
            this.labelStartBit.Margin = new System.Windows.Forms.Padding(3, 15, 3, 5);
            this.labelStartBit.Name = "labelStartBit";
            this.labelStartBit.Size = new System.Drawing.Size(19, 13);
            this.labelStartBit.TabIndex = 5;
            this.labelStartBit.Text = "Bit";
            // 
            // DigitalOut
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayoutPanelDigitalOut);
            this.Name = "DigitalOut";
            this.Size = new System.Drawing.Size(161, 117);
            this.tableLayoutPanelDigitalOut.ResumeLayout(false);
            this.tableLayoutPanelDigitalOut.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExperimentStartBit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTestControlStartBit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStimulationPulseStartBit)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelDigitalOut;
        private System.Windows.Forms.CheckBox checkBoxExperiment;
        private System.Windows.Forms.CheckBox checkBoxTestControl;
        private System.Windows.Forms.Label labelExperiment;
        private System.Windows.Forms.Label labelTestControl;
        private System.Windows.Forms.NumericUpDown numericUpDownExperimentStartBit;
        private System.Windows.Forms.NumericUpDown numericUpDownTestControlStartBit;
        private System.Windows.Forms.Label labelStartBit;
        private System.Windows.Forms.CheckBox checkBoxStimulationPulse;
        private System.Windows.Forms.Label labelStimulationPulse;
        private System.Windows.Forms.NumericUpDown numericUpDownStimulationPulseStartBit;
    }
}
