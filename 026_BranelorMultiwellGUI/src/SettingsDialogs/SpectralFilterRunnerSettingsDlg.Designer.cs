namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class SpectralFilterRunnerSettingsDlg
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

        private void InitializeComponent()
        {
            this.groupBoxHighPass = new System.Windows.Forms.GroupBox();
            this.checkBoxHighPassActive = new System.Windows.Forms.CheckBox();
            this.cbHighPassRipple = new System.Windows.Forms.ComboBox();
            this.labelHPRipple = new System.Windows.Forms.Label();
            this.cbHighPassOrder = new System.Windows.Forms.ComboBox();
            this.labelHPOrder = new System.Windows.Forms.Label();
            this.cbHighPassFrequency = new System.Windows.Forms.ComboBox();
            this.labelHPFrequency = new System.Windows.Forms.Label();
            this.cbHighPassFamily = new System.Windows.Forms.ComboBox();
            this.labelHPFilter = new System.Windows.Forms.Label();
            this.groupBoxLowPass = new System.Windows.Forms.GroupBox();
            this.checkBoxLowPassActive = new System.Windows.Forms.CheckBox();
            this.cbLowPassRipple = new System.Windows.Forms.ComboBox();
            this.labelLPRipple = new System.Windows.Forms.Label();
            this.cbLowPassOrder = new System.Windows.Forms.ComboBox();
            this.labelLPOrder = new System.Windows.Forms.Label();
            this.cbLowPassFrequency = new System.Windows.Forms.ComboBox();
            this.labelLPFrequency = new System.Windows.Forms.Label();
            this.cbLowPassFamily = new System.Windows.Forms.ComboBox();
            this.labelLPFilter = new System.Windows.Forms.Label();
            this.groupBoxNotch = new System.Windows.Forms.GroupBox();
            this.checkBoxNotchActive = new System.Windows.Forms.CheckBox();
            this.cbNotchFrequency = new System.Windows.Forms.ComboBox();
            this.labelNotchFrequency = new System.Windows.Forms.Label();
            this.groupBoxRecording = new System.Windows.Forms.GroupBox();
            this.labelHPRecording = new System.Windows.Forms.Label();
            this.labelLPRecording = new System.Windows.Forms.Label();
            this.labelSamplingRate = new System.Windows.Forms.Label();
            this.labelSamplingRateValue = new System.Windows.Forms.Label();
            this.labelHPRecordingString = new System.Windows.Forms.Label();
            this.labelLPRecordingString = new System.Windows.Forms.Label();
            this.groupBoxHighPass.SuspendLayout();
            this.groupBoxLowPass.SuspendLayout();
            this.groupBoxNotch.SuspendLayout();
            this.groupBoxRecording.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxHighPass
            // 
            this.groupBoxHighPass.Controls.Add(this.checkBoxHighPassActive);
            this.groupBoxHighPass.Controls.Add(this.cbHighPassRipple);
            this.groupBoxHighPass.Controls.Add(this.labelHPRipple);
            this.groupBoxHighPass.Controls.Add(this.cbHighPassOrder);
            this.groupBoxHighPass.Controls.Add(this.labelHPOrder);
            this.groupBoxHighPass.Controls.Add(this.cbHighPassFrequency);
            this.groupBoxHighPass.Controls.Add(this.labelHPFrequency);
            this.groupBoxHighPass.Controls.Add(this.cbHighPassFamily);
            this.groupBoxHighPass.Controls.Add(this.labelHPFilter);
            this.groupBoxHighPass.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxHighPass.Location = new System.Drawing.Point(0, 100);
            this.groupBoxHighPass.Name = "groupBoxHighPass";
            this.groupBoxHighPass.Size = new System.Drawing.Size(300, 175);
            this.groupBoxHighPass.TabIndex = 0;
            this.groupBoxHighPass.TabStop = false;
            this.groupBoxHighPass.Text = "High-Pass";
            // 
            // checkBoxHighPassActive
            // 
            this.checkBoxHighPassActive.AutoSize = true;
            this.checkBoxHighPassActive.Checked = true;
            this.checkBoxHighPassActive.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHighPassActive.Location = new System.Drawing.Point(27, 24);
            this.checkBoxHighPassActive.Name = "checkBoxHighPassActive";
            this.checkBoxHighPassActive.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBoxHighPassActive.Size = new System.Drawing.Size(56, 17);
            this.checkBoxHighPassActive.TabIndex = 8;
            this.checkBoxHighPassActive.Text = "Active";
            this.checkBoxHighPassActive.UseVisualStyleBackColor = true;
            this.checkBoxHighPassActive.CheckedChanged += new System.EventHandler(this.OnCheckBoxHighPassActiveCheckedChanged);
            // 
            // cbHighPassRipple
            // 
            this.cbHighPassRipple.FormattingEnabled = true;
            this.cbHighPassRipple.Location = new System.Drawing.Point(114, 129);
            this.cbHighPassRipple.Name = "cbHighPassRipple";
            this.cbHighPassRipple.Size = new System.Drawing.Size(121, 21);
            this.cbHighPassRipple.TabIndex = 7;
            this.cbHighPassRipple.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHighPassRipple.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSelectedIndexChanged);
            // 
            // labelHPRipple
            // 
            this.labelHPRipple.AutoSize = true;
            this.labelHPRipple.Location = new System.Drawing.Point(27, 132);
            this.labelHPRipple.Name = "labelHPRipple";
            this.labelHPRipple.Size = new System.Drawing.Size(59, 13);
            this.labelHPRipple.TabIndex = 6;
            this.labelHPRipple.Text = "Ripple [dB]";
            // 
            // cbHighPassOrder
            // 
            this.cbHighPassOrder.FormattingEnabled = true;
            this.cbHighPassOrder.Location = new System.Drawing.Point(114, 103);
            this.cbHighPassOrder.Name = "cbHighPassOrder";
            this.cbHighPassOrder.Size = new System.Drawing.Size(121, 21);
            this.cbHighPassOrder.TabIndex = 5;
            this.cbHighPassOrder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHighPassOrder.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSelectedIndexChanged);
            // 
            // labelHPOrder
            // 
            this.labelHPOrder.AutoSize = true;
            this.labelHPOrder.Location = new System.Drawing.Point(27, 107);
            this.labelHPOrder.Name = "labelHPOrder";
            this.labelHPOrder.Size = new System.Drawing.Size(33, 13);
            this.labelHPOrder.TabIndex = 4;
            this.labelHPOrder.Text = "Order";
            // 
            // cbHighPassFrequency
            // 
            this.cbHighPassFrequency.FormattingEnabled = true;
            this.cbHighPassFrequency.Location = new System.Drawing.Point(114, 77);
            this.cbHighPassFrequency.Name = "cbHighPassFrequency";
            this.cbHighPassFrequency.Size = new System.Drawing.Size(121, 21);
            this.cbHighPassFrequency.TabIndex = 3;
            this.cbHighPassFrequency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHighPassFrequency.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSelectedIndexChanged);
            // 
            // labelHPFrequency
            // 
            this.labelHPFrequency.AutoSize = true;
            this.labelHPFrequency.Location = new System.Drawing.Point(27, 81);
            this.labelHPFrequency.Name = "labelHPFrequency";
            this.labelHPFrequency.Size = new System.Drawing.Size(79, 13);
            this.labelHPFrequency.TabIndex = 2;
            this.labelHPFrequency.Text = "Frequency [Hz]";
            // 
            // cbHighPassFamily
            // 
            this.cbHighPassFamily.FormattingEnabled = true;
            this.cbHighPassFamily.Location = new System.Drawing.Point(114, 51);
            this.cbHighPassFamily.Name = "cbHighPassFamily";
            this.cbHighPassFamily.Size = new System.Drawing.Size(121, 21);
            this.cbHighPassFamily.TabIndex = 1;
            this.cbHighPassFamily.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbHighPassFamily.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSelectedIndexChanged);
            // 
            // labelHPFilter
            // 
            this.labelHPFilter.AutoSize = true;
            this.labelHPFilter.Location = new System.Drawing.Point(27, 54);
            this.labelHPFilter.Name = "labelHPFilter";
            this.labelHPFilter.Size = new System.Drawing.Size(29, 13);
            this.labelHPFilter.TabIndex = 0;
            this.labelHPFilter.Text = "Filter";
            // 
            // groupBoxLowPass
            // 
            this.groupBoxLowPass.Controls.Add(this.checkBoxLowPassActive);
            this.groupBoxLowPass.Controls.Add(this.cbLowPassRipple);
            this.groupBoxLowPass.Controls.Add(this.labelLPRipple);
            this.groupBoxLowPass.Controls.Add(this.cbLowPassOrder);
            this.groupBoxLowPass.Controls.Add(this.labelLPOrder);
            this.groupBoxLowPass.Controls.Add(this.cbLowPassFrequency);
            this.groupBoxLowPass.Controls.Add(this.labelLPFrequency);
            this.groupBoxLowPass.Controls.Add(this.cbLowPassFamily);
            this.groupBoxLowPass.Controls.Add(this.labelLPFilter);
            this.groupBoxLowPass.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxLowPass.Location = new System.Drawing.Point(0, 275);
            this.groupBoxLowPass.Name = "groupBoxLowPass";
            this.groupBoxLowPass.Size = new System.Drawing.Size(300, 175);
            this.groupBoxLowPass.TabIndex = 1;
            this.groupBoxLowPass.TabStop = false;
            this.groupBoxLowPass.Text = "Low-Pass";
            // 
            // checkBoxLowPassActive
            // 
            this.checkBoxLowPassActive.AutoSize = true;
            this.checkBoxLowPassActive.Checked = true;
            this.checkBoxLowPassActive.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxLowPassActive.Location = new System.Drawing.Point(28, 26);
            this.checkBoxLowPassActive.Name = "checkBoxLowPassActive";
            this.checkBoxLowPassActive.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBoxLowPassActive.Size = new System.Drawing.Size(56, 17);
            this.checkBoxLowPassActive.TabIndex = 16;
            this.checkBoxLowPassActive.Text = "Active";
            this.checkBoxLowPassActive.UseVisualStyleBackColor = true;
            this.checkBoxLowPassActive.CheckedChanged += new System.EventHandler(this.OnCheckBoxLowPassActiveCheckedChanged);
            // 
            // cbLowPassRipple
            // 
            this.cbLowPassRipple.FormattingEnabled = true;
            this.cbLowPassRipple.Location = new System.Drawing.Point(114, 128);
            this.cbLowPassRipple.Name = "cbLowPassRipple";
            this.cbLowPassRipple.Size = new System.Drawing.Size(121, 21);
            this.cbLowPassRipple.TabIndex = 15;
            this.cbLowPassRipple.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLowPassRipple.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSelectedIndexChanged);
            // 
            // labelLPRipple
            // 
            this.labelLPRipple.AutoSize = true;
            this.labelLPRipple.Location = new System.Drawing.Point(27, 131);
            this.labelLPRipple.Name = "labelLPRipple";
            this.labelLPRipple.Size = new System.Drawing.Size(59, 13);
            this.labelLPRipple.TabIndex = 14;
            this.labelLPRipple.Text = "Ripple [dB]";
            // 
            // cbLowPassOrder
            // 
            this.cbLowPassOrder.FormattingEnabled = true;
            this.cbLowPassOrder.Location = new System.Drawing.Point(114, 102);
            this.cbLowPassOrder.Name = "cbLowPassOrder";
            this.cbLowPassOrder.Size = new System.Drawing.Size(121, 21);
            this.cbLowPassOrder.TabIndex = 13;
            this.cbLowPassOrder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLowPassOrder.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSelectedIndexChanged);
            // 
            // labelLPOrder
            // 
            this.labelLPOrder.AutoSize = true;
            this.labelLPOrder.Location = new System.Drawing.Point(27, 105);
            this.labelLPOrder.Name = "labelLPOrder";
            this.labelLPOrder.Size = new System.Drawing.Size(33, 13);
            this.labelLPOrder.TabIndex = 12;
            this.labelLPOrder.Text = "Order";
            // 
            // cbLowPassFrequency
            // 
            this.cbLowPassFrequency.FormattingEnabled = true;
            this.cbLowPassFrequency.Location = new System.Drawing.Point(114, 76);
            this.cbLowPassFrequency.Name = "cbLowPassFrequency";
            this.cbLowPassFrequency.Size = new System.Drawing.Size(121, 21);
            this.cbLowPassFrequency.TabIndex = 11;
            this.cbLowPassFrequency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLowPassFrequency.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSelectedIndexChanged);
            // 
            // labelLPFrequency
            // 
            this.labelLPFrequency.AutoSize = true;
            this.labelLPFrequency.Location = new System.Drawing.Point(27, 80);
            this.labelLPFrequency.Name = "labelLPFrequency";
            this.labelLPFrequency.Size = new System.Drawing.Size(79, 13);
            this.labelLPFrequency.TabIndex = 10;
            this.labelLPFrequency.Text = "Frequency [Hz]";
            // 
            // cbLowPassFamily
            // 
            this.cbLowPassFamily.FormattingEnabled = true;
            this.cbLowPassFamily.Location = new System.Drawing.Point(114, 50);
            this.cbLowPassFamily.Name = "cbLowPassFamily";
            this.cbLowPassFamily.Size = new System.Drawing.Size(121, 21);
            this.cbLowPassFamily.TabIndex = 9;
            this.cbLowPassFamily.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLowPassFamily.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSelectedIndexChanged);
            // 
            // labelLPFilter
            // 
            this.labelLPFilter.AutoSize = true;
            this.labelLPFilter.Location = new System.Drawing.Point(27, 53);
            this.labelLPFilter.Name = "labelLPFilter";
            this.labelLPFilter.Size = new System.Drawing.Size(29, 13);
            this.labelLPFilter.TabIndex = 8;
            this.labelLPFilter.Text = "Filter";
            // 
            // groupBoxNotch
            // 
            this.groupBoxNotch.Controls.Add(this.checkBoxNotchActive);
            this.groupBoxNotch.Controls.Add(this.cbNotchFrequency);
            this.groupBoxNotch.Controls.Add(this.labelNotchFrequency);
            this.groupBoxNotch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxNotch.Location = new System.Drawing.Point(0, 450);
            this.groupBoxNotch.Name = "groupBoxNotch";
            this.groupBoxNotch.Size = new System.Drawing.Size(300, 112);
            this.groupBoxNotch.TabIndex = 2;
            this.groupBoxNotch.TabStop = false;
            this.groupBoxNotch.Text = "Notch";
            // 
            // checkBoxNotchActive
            // 
            this.checkBoxNotchActive.AutoSize = true;
            this.checkBoxNotchActive.Checked = true;
            this.checkBoxNotchActive.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNotchActive.Location = new System.Drawing.Point(27, 22);
            this.checkBoxNotchActive.Name = "checkBoxNotchActive";
            this.checkBoxNotchActive.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBoxNotchActive.Size = new System.Drawing.Size(56, 17);
            this.checkBoxNotchActive.TabIndex = 17;
            this.checkBoxNotchActive.Text = "Active";
            this.checkBoxNotchActive.UseVisualStyleBackColor = true;
            this.checkBoxNotchActive.CheckedChanged += new System.EventHandler(this.OnCheckBoxNotchActiveCheckedChanged);
            // 
            // cbNotchFrequency
            // 
            this.cbNotchFrequency.FormattingEnabled = true;
            this.cbNotchFrequency.Location = new System.Drawing.Point(114, 47);
            this.cbNotchFrequency.Name = "cbNotchFrequency";
            this.cbNotchFrequency.Size = new System.Drawing.Size(121, 21);
            this.cbNotchFrequency.TabIndex = 13;
            this.cbNotchFrequency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbNotchFrequency.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSelectedIndexChanged);
            // 
            // labelNotchFrequency
            // 
            this.labelNotchFrequency.AutoSize = true;
            this.labelNotchFrequency.Location = new System.Drawing.Point(27, 50);
            this.labelNotchFrequency.Name = "labelNotchFrequency";
            this.labelNotchFrequency.Size = new System.Drawing.Size(79, 13);
            this.labelNotchFrequency.TabIndex = 12;
            this.labelNotchFrequency.Text = "Frequency [Hz]";
            // 
            // groupBoxRecording
            // 
            this.groupBoxRecording.Controls.Add(this.labelLPRecordingString);
            this.groupBoxRecording.Controls.Add(this.labelHPRecordingString);
            this.groupBoxRecording.Controls.Add(this.labelSamplingRateValue);
            this.groupBoxRecording.Controls.Add(this.labelSamplingRate);
            this.groupBoxRecording.Controls.Add(this.labelLPRecording);
            this.groupBoxRecording.Controls.Add(this.labelHPRecording);
            this.groupBoxRecording.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxRecording.Location = new System.Drawing.Point(0, 0);
            this.groupBoxRecording.Name = "groupBoxRecording";
            this.groupBoxRecording.Size = new System.Drawing.Size(300, 100);
            this.groupBoxRecording.TabIndex = 3;
            this.groupBoxRecording.TabStop = false;
            this.groupBoxRecording.Text = "Recording";
            // 
            // labelHPRecording
            // 
            this.labelHPRecording.AutoSize = true;
            this.labelHPRecording.Location = new System.Drawing.Point(29, 50);
            this.labelHPRecording.Name = "labelHPRecording";
            this.labelHPRecording.Size = new System.Drawing.Size(58, 13);
            this.labelHPRecording.TabIndex = 0;
            this.labelHPRecording.Text = "High-Pass:";
            // 
            // labelLPRecording
            // 
            this.labelLPRecording.AutoSize = true;
            this.labelLPRecording.Location = new System.Drawing.Point(28, 71);
            this.labelLPRecording.Name = "labelLPRecording";
            this.labelLPRecording.Size = new System.Drawing.Size(56, 13);
            this.labelLPRecording.TabIndex = 1;
            this.labelLPRecording.Text = "Low-Pass:";
            // 
            // labelSamplingRate
            // 
            this.labelSamplingRate.AutoSize = true;
            this.labelSamplingRate.Location = new System.Drawing.Point(29, 28);
            this.labelSamplingRate.Name = "labelSamplingRate";
            this.labelSamplingRate.Size = new System.Drawing.Size(79, 13);
            this.labelSamplingRate.TabIndex = 2;
            this.labelSamplingRate.Text = "Sampling Rate:";
            // 
            // labelSamplingRateValue
            // 
            this.labelSamplingRateValue.AutoSize = true;
            this.labelSamplingRateValue.Location = new System.Drawing.Point(114, 28);
            this.labelSamplingRateValue.Name = "labelSamplingRateValue";
            this.labelSamplingRateValue.Size = new System.Drawing.Size(38, 13);
            this.labelSamplingRateValue.TabIndex = 3;
            this.labelSamplingRateValue.Text = "xxx Hz";
            // 
            // labelHPRecordingString
            // 
            this.labelHPRecordingString.AutoSize = true;
            this.labelHPRecordingString.Location = new System.Drawing.Point(114, 50);
            this.labelHPRecordingString.Name = "labelHPRecordingString";
            this.labelHPRecordingString.Size = new System.Drawing.Size(47, 13);
            this.labelHPRecordingString.TabIndex = 4;
            this.labelHPRecordingString.Text = "Bessel...";
            // 
            // labelLPRecordingString
            // 
            this.labelLPRecordingString.AutoSize = true;
            this.labelLPRecordingString.Location = new System.Drawing.Point(114, 71);
            this.labelLPRecordingString.Name = "labelLPRecordingString";
            this.labelLPRecordingString.Size = new System.Drawing.Size(47, 13);
            this.labelLPRecordingString.TabIndex = 5;
            this.labelLPRecordingString.Text = "Bessel...";
            // 
            // SpectralFilterRunnerSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxNotch);
            this.Controls.Add(this.groupBoxLowPass);
            this.Controls.Add(this.groupBoxHighPass);
            this.Controls.Add(this.groupBoxRecording);
            this.Name = "SpectralFilterRunnerSettingsDlg";
            this.Size = new System.Drawing.Size(300, 562);
            this.groupBoxHighPass.ResumeLayout(false);
            this.groupBoxHighPass.PerformLayout();
            this.groupBoxLowPass.ResumeLayout(false);
            this.groupBoxLowPass.PerformLayout();
            this.groupBoxNotch.ResumeLayout(false);
            this.groupBoxNotch.PerformLayout();
            this.groupBoxRecording.ResumeLayout(false);
            this.groupBoxRecording.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBoxHighPass;
        private System.Windows.Forms.GroupBox groupBoxLowPass;
        private System.Windows.Forms.GroupBox groupBoxNotch;
        private System.Windows.Forms.ComboBox cbHighPassRipple;
        private System.Windows.Forms.Label labelHPRipple;
        private System.Windows.Forms.ComboBox cbHighPassOrder;
        private System.Windows.Forms.Label labelHPOrder;
        private System.Windows.Forms.ComboBox cbHighPassFrequency;
        private System.Windows.Forms.Label labelHPFrequency;
        private System.Windows.Forms.ComboBox cbHighPassFamily;
        private System.Windows.Forms.Label labelHPFilter;
        private System.Windows.Forms.ComboBox cbLowPassRipple;
        private System.Windows.Forms.Label labelLPRipple;
        private System.Windows.Forms.ComboBox cbLowPassOrder;
        private System.Windows.Forms.Label labelLPOrder;
        private System.Windows.Forms.ComboBox cbLowPassFrequency;
        private System.Windows.Forms.Label labelLPFrequency;
        private System.Windows.Forms.ComboBox cbLowPassFamily;
        private System.Windows.Forms.Label labelLPFilter;
        private System.Windows.Forms.ComboBox cbNotchFrequency;
        private System.Windows.Forms.Label labelNotchFrequency;
        private System.Windows.Forms.CheckBox checkBoxHighPassActive;
        private System.Windows.Forms.CheckBox checkBoxLowPassActive;
        private System.Windows.Forms.CheckBox checkBoxNotchActive;
        private System.Windows.Forms.GroupBox groupBoxRecording;
        private System.Windows.Forms.Label labelLPRecordingString;
        private System.Windows.Forms.Label labelHPRecordingString;
        private System.Windows.Forms.Label labelSamplingRateValue;
        private System.Windows.Forms.Label labelSamplingRate;
        private System.Windows.Forms.Label labelLPRecording;
        private System.Windows.Forms.Label labelHPRecording;
    }
}
