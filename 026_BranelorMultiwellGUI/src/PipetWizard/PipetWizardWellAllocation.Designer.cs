namespace Branelor.Multiwell.GUI.PipetWizard
{
    partial class PipetWizardWellAllocation
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                allocation?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageAuto = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelPlate = new System.Windows.Forms.TableLayoutPanel();
            this.panelColumns = new System.Windows.Forms.Panel();
            this.tableLayoutPanelColumns = new System.Windows.Forms.TableLayoutPanel();
            this.panelRows = new System.Windows.Forms.Panel();
            this.tableLayoutPanelRows = new System.Windows.Forms.TableLayoutPanel();
            this.listBoxCompounds = new System.Windows.Forms.ListBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBoxPlateTypes = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripNudReplicates = new Branelor.FormsTools.ToolStripNumericUpDown();
            this.toolTip1 = new System.Windows.Forms.ToolTip();
            this.tabControl.SuspendLayout();
            this.tabPageAuto.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanelPlate.SuspendLayout();
            this.panelColumns.SuspendLayout();
            this.panelRows.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageAuto);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(920, 475);
            this.tabControl.TabIndex = 0;
            // 
            // tabPageAuto
            // 
            this.tabPageAuto.Controls.Add(this.tableLayoutPanel1);
            this.tabPageAuto.Controls.Add(this.toolStrip1);
            this.tabPageAuto.Location = new System.Drawing.Point(4, 25);
            this.tabPageAuto.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tabPageAuto.Name = "tabPageAuto";
            this.tabPageAuto.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tabPageAuto.Size = new System.Drawing.Size(912, 446);
            this.tabPageAuto.TabIndex = 0;
            this.tabPageAuto.Text = "Automatic Allocation";
            this.tabPageAuto.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 467F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanelPlate, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.listBoxCompounds, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(4, 35);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(904, 407);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // tableLayoutPanelPlate
            // 
            this.tableLayoutPanelPlate.ColumnCount = 2;
            this.tableLayoutPanelPlate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanelPlate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelPlate.Controls.Add(this.panelColumns, 1, 0);
            this.tableLayoutPanelPlate.Controls.Add(this.panelRows, 0, 1);
            this.tableLayoutPanelPlate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelPlate.Location = new System.Drawing.Point(4, 4);
            this.tableLayoutPanelPlate.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tableLayoutPanelPlate.Name = "tableLayoutPanelPlate";
            this.tableLayoutPanelPlate.RowCount = 2;
            this.tableLayoutPanelPlate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 37F));
            this.tableLayoutPanelPlate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelPlate.Size = new System.Drawing.Size(429, 399);
            this.tableLayoutPanelPlate.TabIndex = 0;
            // 
            // panelColumns
            // 
            this.panelColumns.Controls.Add(this.tableLayoutPanelColumns);
            this.panelColumns.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelColumns.Location = new System.Drawing.Point(40, 0);
            this.panelColumns.Margin = new System.Windows.Forms.Padding(0);
            this.panelColumns.Name = "panelColumns";
            this.panelColumns.Size = new System.Drawing.Size(389, 37);
            this.panelColumns.TabIndex = 2;
            // 
            // tableLayoutPanelColumns
            // 
            this.tableLayoutPanelColumns.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.tableLayoutPanelColumns.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
            this.tableLayoutPanelColumns.ColumnCount = 1;
            this.tableLayoutPanelColumns.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelColumns.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelColumns.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelColumns.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelColumns.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelColumns.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelColumns.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelColumns.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelColumns.Location = new System.Drawing.Point(-99, 0);
            this.tableLayoutPanelColumns.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanelColumns.Name = "tableLayoutPanelColumns";
            this.tableLayoutPanelColumns.RowCount = 1;
            this.tableLayoutPanelColumns.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelColumns.Size = new System.Drawing.Size(555, 37);
            this.tableLayoutPanelColumns.TabIndex = 1;
            // 
            // panelRows
            // 
            this.panelRows.Controls.Add(this.tableLayoutPanelRows);
            this.panelRows.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelRows.Location = new System.Drawing.Point(0, 37);
            this.panelRows.Margin = new System.Windows.Forms.Padding(0);
            this.panelRows.Name = "panelRows";
            this.panelRows.Size = new System.Drawing.Size(40, 362);
            this.panelRows.TabIndex = 3;
            // 
            // tableLayoutPanelRows
            // 
            this.tableLayoutPanelRows.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
            this.tableLayoutPanelRows.ColumnCount = 1;
            this.tableLayoutPanelRows.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelRows.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelRows.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanelRows.Name = "tableLayoutPanelRows";
            this.tableLayoutPanelRows.RowCount = 1;
            this.tableLayoutPanelRows.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelRows.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelRows.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelRows.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelRows.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelRows.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelRows.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelRows.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 12.5F));
            this.tableLayoutPanelRows.Size = new System.Drawing.Size(40, 359);
            this.tableLayoutPanelRows.TabIndex = 0;
            // 
            // listBoxCompounds
            // 
            this.listBoxCompounds.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxCompounds.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.listBoxCompounds.FormattingEnabled = true;
            this.listBoxCompounds.Location = new System.Drawing.Point(441, 4);
            this.listBoxCompounds.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.listBoxCompounds.Name = "listBoxCompounds";
            this.listBoxCompounds.Size = new System.Drawing.Size(459, 399);
            this.listBoxCompounds.TabIndex = 1;
            this.listBoxCompounds.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnListBoxCompoundsDrawItem);
            this.listBoxCompounds.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.OnListBoxCompoundsMeasureItem);
            this.listBoxCompounds.SelectedIndexChanged += new System.EventHandler(this.OnListBoxCompoundsSelectedIndexChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2,
            this.toolStripComboBoxPlateTypes,
            this.toolStripSeparator1,
            this.toolStripLabel1,
            this.toolStripNudReplicates});
            this.toolStrip1.Location = new System.Drawing.Point(4, 4);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(904, 31);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(80, 28);
            this.toolStripLabel2.Text = "Plate Type:";
            // 
            // toolStripComboBoxPlateTypes
            // 
            this.toolStripComboBoxPlateTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxPlateTypes.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.toolStripComboBoxPlateTypes.Name = "toolStripComboBoxPlateTypes";
            this.toolStripComboBoxPlateTypes.Size = new System.Drawing.Size(465, 31);
            this.toolStripComboBoxPlateTypes.ToolTipText = "Select the MEA plate layout. This has to match the MEA plate present during the experiment.";
            this.toolStripComboBoxPlateTypes.SelectedIndexChanged += new System.EventHandler(this.OnToolStripComboBoxPlateTypesSelectedIndexChanged);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(156, 28);
            this.toolStripLabel1.Text = "Number of Replicates:";
            // 
            // toolStripNudReplicates
            // 
            this.toolStripNudReplicates.DecimalPlaces = 0;
            this.toolStripNudReplicates.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNudReplicates.Maximum = new decimal(new int[] {
            12,
            0,
            0,
            0});
            this.toolStripNudReplicates.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNudReplicates.Name = "toolStripNudReplicates";
            this.toolStripNudReplicates.Size = new System.Drawing.Size(45, 28);
            this.toolStripNudReplicates.Text = "6";
            this.toolStripNudReplicates.ToolTipText = "Select the number of wells receiving the same treatment. ";
            this.toolStripNudReplicates.Value = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this.toolStripNudReplicates.ValueChanged += new System.EventHandler(this.OnToolStripNudReplicatesValueChanged);
            // 
            // PipetWizardWellAllocation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "PipetWizardWellAllocation";
            this.Size = new System.Drawing.Size(920, 475);
            this.Load += new System.EventHandler(this.OnPipetWizardWellAllocationLoad);
            this.tabControl.ResumeLayout(false);
            this.tabPageAuto.ResumeLayout(false);
            this.tabPageAuto.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanelPlate.ResumeLayout(false);
            this.panelColumns.ResumeLayout(false);
            this.panelRows.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageAuto;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private Branelor.FormsTools.ToolStripNumericUpDown toolStripNudReplicates;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelPlate;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelRows;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelColumns;
        private System.Windows.Forms.ListBox listBoxCompounds;
        private System.Windows.Forms.Panel panelColumns;
        private System.Windows.Forms.Panel panelRows;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxPlateTypes;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
