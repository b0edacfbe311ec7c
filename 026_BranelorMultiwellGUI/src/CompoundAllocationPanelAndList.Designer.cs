namespace Branelor.Multiwell.GUI
{
    partial class CompoundAllocationPanelAndList
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                allocationPanel?.Dispose();
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.panelWells = new System.Windows.Forms.Panel();
            this.panelCompounds = new System.Windows.Forms.Panel();
            this.flowLayoutPanelCompoundSelect = new System.Windows.Forms.FlowLayoutPanel();
            this.tableLayoutPanel.SuspendLayout();
            this.panelCompounds.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 2;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 155F));
            this.tableLayoutPanel.Controls.Add(this.panelWells, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.panelCompounds, 1, 0);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 1;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 424F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(500, 300);
            this.tableLayoutPanel.TabIndex = 1;
            // 
            // panelWells
            // 
            this.panelWells.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelWells.Location = new System.Drawing.Point(3, 3);
            this.panelWells.Name = "panelWells";
            this.panelWells.Size = new System.Drawing.Size(339, 294);
            this.panelWells.TabIndex = 1;
            // 
            // panelCompounds
            // 
            this.panelCompounds.Controls.Add(this.flowLayoutPanelCompoundSelect);
            this.panelCompounds.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCompounds.Location = new System.Drawing.Point(348, 3);
            this.panelCompounds.Name = "panelCompounds";
            this.panelCompounds.Size = new System.Drawing.Size(149, 294);
            this.panelCompounds.TabIndex = 2;
            // 
            // flowLayoutPanelCompoundSelect
            // 
            this.flowLayoutPanelCompoundSelect.AutoScroll = true;
            this.flowLayoutPanelCompoundSelect.BackColor = System.Drawing.Color.White;
            this.flowLayoutPanelCompoundSelect.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.flowLayoutPanelCompoundSelect.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanelCompoundSelect.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelCompoundSelect.Enabled = false;
            this.flowLayoutPanelCompoundSelect.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelCompoundSelect.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanelCompoundSelect.Name = "flowLayoutPanelCompoundSelect";
            this.flowLayoutPanelCompoundSelect.Size = new System.Drawing.Size(149, 294);
            this.flowLayoutPanelCompoundSelect.TabIndex = 31;
            // 
            // CompoundAllocationPanelAndList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "CompoundAllocationPanelAndList";
            this.Size = new System.Drawing.Size(500, 300);
            this.tableLayoutPanel.ResumeLayout(false);
            this.panelCompounds.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Panel panelWells;
        private System.Windows.Forms.Panel panelCompounds;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelCompoundSelect;
    }
}
