namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class AverageRunnerSettingsDlg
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
            this.groupBoxAverager = new System.Windows.Forms.GroupBox();
            this.labelDurationPostUnit = new System.Windows.Forms.Label();
            this.labelDurationPreUnit = new System.Windows.Forms.Label();
            this.nudAveragerPost = new System.Windows.Forms.NumericUpDown();
            this.nudAveragerPre = new System.Windows.Forms.NumericUpDown();
            this.labelAveragerPre = new System.Windows.Forms.Label();
            this.labelAveragerPost = new System.Windows.Forms.Label();
            this.groupBoxAverager.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAveragerPost)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAveragerPre)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxAverager
            // 
            this.groupBoxAverager.Controls.Add(this.labelDurationPostUnit);
            this.groupBoxAverager.Controls.Add(this.labelDurationPreUnit);
            this.groupBoxAverager.Controls.Add(this.nudAveragerPost);
            this.groupBoxAverager.Controls.Add(this.nudAveragerPre);
            this.groupBoxAverager.Controls.Add(this.labelAveragerPre);
            this.groupBoxAverager.Controls.Add(this.labelAveragerPost);
            this.groupBoxAverager.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxAverager.Location = new System.Drawing.Point(0, 0);
            this.groupBoxAverager.Name = "groupBoxAverager";
            this.groupBoxAverager.Size = new System.Drawing.Size(277, 100);
            this.groupBoxAverager.TabIndex = 1;
            this.groupBoxAverager.TabStop = false;
            this.groupBoxAverager.Text = "Heartbeat Averager";
            // 
            // labelDurationPostUnit
            // 
            this.labelDurationPostUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDurationPostUnit.AutoSize = true;
            this.labelDurationPostUnit.Location = new System.Drawing.Point(246, 60);
            this.labelDurationPostUnit.Name = "labelDurationPostUnit";
            this.labelDurationPostUnit.Size = new System.Drawing.Size(20, 13);
            this.labelDurationPostUnit.TabIndex = 16;
            this.labelDurationPostUnit.Text = "ms";
            // 
            // labelDurationPreUnit
            // 
            this.labelDurationPreUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDurationPreUnit.AutoSize = true;
            this.labelDurationPreUnit.Location = new System.Drawing.Point(246, 29);
            this.labelDurationPreUnit.Name = "labelDurationPreUnit";
            this.labelDurationPreUnit.Size = new System.Drawing.Size(20, 13);
            this.labelDurationPreUnit.TabIndex = 15;
            this.labelDurationPreUnit.Text = "ms";
            // 
            // nudAveragerPost
            // 
            this.nudAveragerPost.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudAveragerPost.Location = new System.Drawing.Point(151, 58);
            this.nudAveragerPost.Maximum = new decimal(new int[] { 9900, 0, 0, 0 });
            this.nudAveragerPost.Name = "nudAveragerPost";
            this.nudAveragerPost.Size = new System.Drawing.Size(94, 20);
            this.nudAveragerPost.TabIndex = 2;
            this.nudAveragerPost.Value = new decimal(new int[] { 500, 0, 0, 0 });
            this.nudAveragerPost.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudAveragerPost.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // nudAveragerPre
            // 
            this.nudAveragerPre.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.nudAveragerPre.Location = new System.Drawing.Point(151, 27);
            this.nudAveragerPre.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudAveragerPre.Name = "nudAveragerPre";
            this.nudAveragerPre.Size = new System.Drawing.Size(94, 20);
            this.nudAveragerPre.TabIndex = 1;
            this.nudAveragerPre.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudAveragerPre.ValueChanged += new System.EventHandler(this.OnNumericUpDownValueChanged);
            this.nudAveragerPre.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnNumericUpDownKeyPress);
            // 
            // labelAveragerPre
            // 
            this.labelAveragerPre.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelAveragerPre.AutoSize = true;
            this.labelAveragerPre.Location = new System.Drawing.Point(63, 27);
            this.labelAveragerPre.Name = "labelAveragerPre";
            this.labelAveragerPre.Size = new System.Drawing.Size(68, 13);
            this.labelAveragerPre.TabIndex = 9;
            this.labelAveragerPre.Text = "Duration pre:";
            // 
            // labelAveragerPost
            // 
            this.labelAveragerPost.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelAveragerPost.AutoSize = true;
            this.labelAveragerPost.Location = new System.Drawing.Point(58, 60);
            this.labelAveragerPost.Name = "labelAveragerPost";
            this.labelAveragerPost.Size = new System.Drawing.Size(73, 13);
            this.labelAveragerPost.TabIndex = 10;
            this.labelAveragerPost.Text = "Duration post:";
            // 
            // AverageRunnerSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxAverager);
            this.Name = "AverageRunnerSettingsDlg";
            this.Size = new System.Drawing.Size(277, 211);
            this.groupBoxAverager.ResumeLayout(false);
            this.groupBoxAverager.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAveragerPost)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAveragerPre)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxAverager;
        private System.Windows.Forms.Label labelDurationPostUnit;
        private System.Windows.Forms.Label labelDurationPreUnit;
        private System.Windows.Forms.NumericUpDown nudAveragerPost;
        private System.Windows.Forms.NumericUpDown nudAveragerPre;
        private System.Windows.Forms.Label labelAveragerPre;
        private System.Windows.Forms.Label labelAveragerPost;
    }
}
