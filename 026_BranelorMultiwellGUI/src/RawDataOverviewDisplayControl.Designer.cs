namespace Branelor.Multiwell.GUI
{
    partial class RawDataOverviewDisplayControl
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.pictureBoxTraces = new System.Windows.Forms.PictureBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelYAxis = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonAdjust = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonZoomIn = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonZoomOut = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripNumericUpDownXRange = new Branelor.FormsTools.ToolStripNumericUpDown();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonExport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripCheckBoxEnable = new Branelor.FormsTools.ToolStripCheckBox();
            this.toolStripLabelWarning = new System.Windows.Forms.ToolStripLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTraces)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBoxTraces
            // 
            this.pictureBoxTraces.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBoxTraces.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxTraces.Name = "pictureBoxTraces";
            this.pictureBoxTraces.Size = new System.Drawing.Size(791, 306);
            this.pictureBoxTraces.TabIndex = 0;
            this.pictureBoxTraces.TabStop = false;
            this.pictureBoxTraces.SizeChanged += new System.EventHandler(this.OnPictureBoxTracesSizeChanged);
            this.pictureBoxTraces.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnPictureBoxTracesMouseClick);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelYAxis,
            this.toolStripSeparator2,
            this.toolStripButtonAdjust,
            this.toolStripButtonZoomIn,
            this.toolStripButtonZoomOut,
            this.toolStripSeparator1,
            this.toolStripNumericUpDownXRange,
            this.toolStripLabel2,
            this.toolStripSeparator3,
            this.toolStripButtonExport,
            this.toolStripSeparator4,
            this.toolStripCheckBoxEnable,
            this.toolStripLabelWarning});
            this.toolStrip1.Location = new System.Drawing.Point(0, 306);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(791, 31);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabelYAxis
            // 
            this.toolStripLabelYAxis.AutoSize = false;
            this.toolStripLabelYAxis.Name = "toolStripLabelYAxis";
            this.toolStripLabelYAxis.Size = new System.Drawing.Size(86, 28);
            this.toolStripLabelYAxis.Text = "axis range";
            this.toolStripLabelYAxis.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonAdjust
            // 
            this.toolStripButtonAdjust.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonAdjust.Image = global::Branelor.Multiwell.GUI.Properties.Resources.AdjustSignal;
            this.toolStripButtonAdjust.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonAdjust.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonAdjust.Name = "toolStripButtonAdjust";
            this.toolStripButtonAdjust.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonAdjust.Text = "Adjust Y Axis Scaling";
            this.toolStripButtonAdjust.Click += new System.EventHandler(this.OnToolStripButtonAdjustClick);
            // 
            // toolStripButtonZoomIn
            // 
            this.toolStripButtonZoomIn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonZoomIn.Image = global::Branelor.Multiwell.GUI.Properties.Resources.ZoomIn;
            this.toolStripButtonZoomIn.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonZoomIn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonZoomIn.Name = "toolStripButtonZoomIn";
            this.toolStripButtonZoomIn.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonZoomIn.Text = "Zoom in";
            this.toolStripButtonZoomIn.Click += new System.EventHandler(this.OnToolStripButtonZoomInClick);
            // 
            // toolStripButtonZoomOut
            // 
            this.toolStripButtonZoomOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonZoomOut.Image = global::Branelor.Multiwell.GUI.Properties.Resources.ZoomOut;
            this.toolStripButtonZoomOut.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonZoomOut.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonZoomOut.Name = "toolStripButtonZoomOut";
            this.toolStripButtonZoomOut.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonZoomOut.Text = "Zoom Out";
            this.toolStripButtonZoomOut.Click += new System.EventHandler(this.OnToolStripButtonZoomOutClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripNumericUpDownXRange
            // 
            this.toolStripNumericUpDownXRange.DecimalPlaces = 0;
            this.toolStripNumericUpDownXRange.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNumericUpDownXRange.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.toolStripNumericUpDownXRange.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNumericUpDownXRange.Name = "toolStripNumericUpDownXRange";
            this.toolStripNumericUpDownXRange.Size = new System.Drawing.Size(41, 28);
            this.toolStripNumericUpDownXRange.Text = "5";
            this.toolStripNumericUpDownXRange.ToolTipText = "Adjust X Axis Range";
            this.toolStripNumericUpDownXRange.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.toolStripNumericUpDownXRange.ValueChanged += new System.EventHandler(this.OnToolStripNumericUpDownXRangeValueChanged);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(12, 28);
            this.toolStripLabel2.Text = "s";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonExport
            // 
            this.toolStripButtonExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonExport.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Export;
            this.toolStripButtonExport.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonExport.Name = "toolStripButtonExport";
            this.toolStripButtonExport.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonExport.Text = "Export to Image File";
            this.toolStripButtonExport.Click += new System.EventHandler(this.OnToolStripButtonExportClick);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripCheckBoxEnable
            // 
            this.toolStripCheckBoxEnable.Checked = true;
            this.toolStripCheckBoxEnable.Name = "toolStripCheckBoxEnable";
            this.toolStripCheckBoxEnable.Size = new System.Drawing.Size(68, 28);
            this.toolStripCheckBoxEnable.Text = "Enabled";
            this.toolStripCheckBoxEnable.ToolTipText = "Enable or Disable Display";
            this.toolStripCheckBoxEnable.CheckedChanged += new System.EventHandler(this.OnToolStripCheckBoxEnableCheckedChanged);
            // 
            // toolStripLabelWarning
            // 
            this.toolStripLabelWarning.ForeColor = System.Drawing.Color.Red;
            this.toolStripLabelWarning.Name = "toolStripLabelWarning";
            this.toolStripLabelWarning.Size = new System.Drawing.Size(307, 28);
            this.toolStripLabelWarning.Text = "Warning: Display disabled due to performance problems!";
            this.toolStripLabelWarning.Visible = false;
            // 
            // RawDataOverviewDisplayControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBoxTraces);
            this.Controls.Add(this.toolStrip1);
            this.Name = "RawDataOverviewDisplayControl";
            this.Size = new System.Drawing.Size(791, 337);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTraces)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox pictureBoxTraces;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonAdjust;
        private System.Windows.Forms.ToolStripButton toolStripButtonZoomIn;
        private System.Windows.Forms.ToolStripButton toolStripButtonZoomOut;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private Branelor.FormsTools.ToolStripNumericUpDown toolStripNumericUpDownXRange;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripLabel toolStripLabelYAxis;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private Branelor.FormsTools.ToolStripCheckBox toolStripCheckBoxEnable;
        private System.Windows.Forms.ToolStripLabel toolStripLabelWarning;
        private System.Windows.Forms.ToolStripButton toolStripButtonExport;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
    }
}
