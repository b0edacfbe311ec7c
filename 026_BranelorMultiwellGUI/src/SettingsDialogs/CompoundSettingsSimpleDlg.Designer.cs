namespace Branelor.Multiwell.GUI.SettingsDialogs
{
	partial class CompoundSettingsSimpleDlg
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
			this.components = new System.ComponentModel.Container();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.flowLayoutPanelCompoundSelect = new System.Windows.Forms.FlowLayoutPanel();
			this.panelButtons = new System.Windows.Forms.Panel();
			this.buttonDeleteAllCompounds = new System.Windows.Forms.Button();
			this.buttonDeleteCompound = new System.Windows.Forms.Button();
			this.buttonNewCompound = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.tableLayoutPanel1.SuspendLayout();
			this.panelButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanelCompoundSelect, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.panelButtons, 1, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(653, 432);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// flowLayoutPanelCompoundSelect
			// 
			this.flowLayoutPanelCompoundSelect.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanelCompoundSelect.Location = new System.Drawing.Point(456, 3);
			this.flowLayoutPanelCompoundSelect.Name = "flowLayoutPanelCompoundSelect";
			this.flowLayoutPanelCompoundSelect.Size = new System.Drawing.Size(194, 426);
			this.flowLayoutPanelCompoundSelect.TabIndex = 0;
			// 
			// panelButtons
			// 
			this.panelButtons.Controls.Add(this.buttonDeleteAllCompounds);
			this.panelButtons.Controls.Add(this.buttonDeleteCompound);
			this.panelButtons.Controls.Add(this.buttonNewCompound);
			this.panelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelButtons.Location = new System.Drawing.Point(406, 3);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new System.Drawing.Size(44, 426);
			this.panelButtons.TabIndex = 1;
			// 
			// buttonDeleteAllCompounds
			// 
			this.buttonDeleteAllCompounds.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_delete_all_compounds;
			this.buttonDeleteAllCompounds.Location = new System.Drawing.Point(3, 201);
			this.buttonDeleteAllCompounds.Name = "buttonDeleteAllCompounds";
			this.buttonDeleteAllCompounds.Size = new System.Drawing.Size(40, 40);
			this.buttonDeleteAllCompounds.TabIndex = 2;
			this.buttonDeleteAllCompounds.UseVisualStyleBackColor = true;
			this.buttonDeleteAllCompounds.Click += new System.EventHandler(this.OnButtonDeleteAllCompoundsClick);
			// 
			// buttonDeleteCompound
			// 
			this.buttonDeleteCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_delete_compound;
			this.buttonDeleteCompound.Location = new System.Drawing.Point(2, 115);
			this.buttonDeleteCompound.Name = "buttonDeleteCompound";
			this.buttonDeleteCompound.Size = new System.Drawing.Size(40, 40);
			this.buttonDeleteCompound.TabIndex = 1;
			this.buttonDeleteCompound.UseVisualStyleBackColor = true;
			this.buttonDeleteCompound.Click += new System.EventHandler(this.OnButtonDeleteCompoundClick);
			// 
			// buttonNewCompound
			// 
			this.buttonNewCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_add_compound;
			this.buttonNewCompound.Location = new System.Drawing.Point(2, 69);
			this.buttonNewCompound.Name = "buttonNewCompound";
			this.buttonNewCompound.Size = new System.Drawing.Size(40, 40);
			this.buttonNewCompound.TabIndex = 0;
			this.buttonNewCompound.UseVisualStyleBackColor = true;
			this.buttonNewCompound.Click += new System.EventHandler(this.OnButtonNewCompoundClick);
			// 
			// CompoundSettingsSimpleDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "CompoundSettingsSimpleDlg";
			this.Size = new System.Drawing.Size(653, 432);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.panelButtons.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelCompoundSelect;
		private System.Windows.Forms.Panel panelButtons;
		private System.Windows.Forms.Button buttonNewCompound;
		private System.Windows.Forms.Button buttonDeleteAllCompounds;
		private System.Windows.Forms.Button buttonDeleteCompound;
		private System.Windows.Forms.ToolTip toolTip;
	}
}
