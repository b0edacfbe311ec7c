namespace Branelor.Multiwell.GUI
{
    partial class RawDataExplorer
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RawDataExplorer));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonMode = new System.Windows.Forms.ToolStripButton();
            this.cbEnable = new Branelor.FormsTools.ToolStripCheckBox();
            this.toolStripSeparatorTrigger = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabelTrigger = new System.Windows.Forms.ToolStripLabel();
            this.toolStripNudTrigger = new Branelor.FormsTools.ToolStripNumericUpDown();
            this.toolStripLabelTriggerInfo = new System.Windows.Forms.ToolStripLabel();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(808, 503);
            this.tabControl.TabIndex = 0;
            // 
            // toolStrip
            // 
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonMode,
            this.cbEnable,
            this.toolStripSeparatorTrigger,
            this.toolStripLabelTrigger,
            this.toolStripNudTrigger,
            this.toolStripLabelTriggerInfo});
            this.toolStrip.Location = new System.Drawing.Point(0, 503);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(808, 28);
            this.toolStrip.TabIndex = 1;
            this.toolStrip.Text = "toolStrip";
            // 
            // toolStripButtonMode
            // 
            this.toolStripButtonMode.AutoToolTip = false;
            this.toolStripButtonMode.BackColor = System.Drawing.Color.FromArgb(0, 111, 180);
            this.toolStripButtonMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonMode.ForeColor = System.Drawing.Color.White;
            this.toolStripButtonMode.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonMode.Image")));
            this.toolStripButtonMode.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonMode.Name = "toolStripButtonMode";
            this.toolStripButtonMode.Size = new System.Drawing.Size(150, 25);
            this.toolStripButtonMode.Text = "Show Activity per Channel";
            this.toolStripButtonMode.Click += new System.EventHandler(this.OnToolStripButtonModeClick);
            this.toolStripButtonMode.MouseEnter += new System.EventHandler(this.OnToolStripButtonModeMouseEnter);
            this.toolStripButtonMode.MouseLeave += new System.EventHandler(this.OnToolStripButtonModeMouseLeave);
            // 
            // cbEnable
            // 
            this.cbEnable.Checked = true;
            this.cbEnable.Name = "cbEnable";
            this.cbEnable.Padding = new System.Windows.Forms.Padding(6, 3, 3, 3);
            this.cbEnable.Size = new System.Drawing.Size(70, 25);
            this.cbEnable.Text = "Enable";
            this.cbEnable.CheckedChanged += new System.EventHandler(this.OnCheckBoxEnableCheckedChanged);
            // 
            // toolStripSeparatorTrigger
            // 
            this.toolStripSeparatorTrigger.Name = "toolStripSeparatorTrigger";
            this.toolStripSeparatorTrigger.Size = new System.Drawing.Size(6, 28);
            this.toolStripSeparatorTrigger.Visible = false;
            // 
            // toolStripLabelTrigger
            // 
            this.toolStripLabelTrigger.Name = "toolStripLabelTrigger";
            this.toolStripLabelTrigger.Size = new System.Drawing.Size(44, 25);
            this.toolStripLabelTrigger.Text = "Trigger";
            this.toolStripLabelTrigger.Visible = false;
            // 
            // toolStripNudTrigger
            // 
            this.toolStripNudTrigger.DecimalPlaces = 0;
            this.toolStripNudTrigger.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNudTrigger.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.toolStripNudTrigger.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNudTrigger.Name = "toolStripNudTrigger";
            this.toolStripNudTrigger.Size = new System.Drawing.Size(41, 25);
            this.toolStripNudTrigger.Text = "1";
            this.toolStripNudTrigger.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNudTrigger.Visible = false;
            this.toolStripNudTrigger.ValueChanged += new System.EventHandler(this.OnToolStripNudTriggerValueChanged);
            // 
            // toolStripLabelTriggerInfo
            // 
            this.toolStripLabelTriggerInfo.Name = "toolStripLabelTriggerInfo";
            this.toolStripLabelTriggerInfo.Size = new System.Drawing.Size(68, 25);
            this.toolStripLabelTriggerInfo.Text = "Trigger Info";
            this.toolStripLabelTriggerInfo.Visible = false;
            // 
            // RawDataExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.toolStrip);
            this.Name = "RawDataExplorer";
            this.Size = new System.Drawing.Size(808, 531);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton toolStripButtonMode;
        private Branelor.FormsTools.ToolStripCheckBox cbEnable;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorTrigger;
        private System.Windows.Forms.ToolStripLabel toolStripLabelTrigger;
        private Branelor.FormsTools.ToolStripNumericUpDown toolStripNudTrigger;
        private System.Windows.Forms.ToolStripLabel toolStripLabelTriggerInfo;
    }
}
