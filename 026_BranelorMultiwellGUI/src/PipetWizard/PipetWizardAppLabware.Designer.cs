namespace Branelor.Multiwell.GUI.PipetWizard
{
	partial class PipetWizardAppLabware
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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
			this.tableLayoutPanelOuter = new System.Windows.Forms.TableLayoutPanel();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBoxCompounds = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.groupBoxTipRack = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanelTipRacks = new System.Windows.Forms.FlowLayoutPanel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanelLabware = new System.Windows.Forms.FlowLayoutPanel();
			this.tableLayoutPanelOuter.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.groupBoxTipRack.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelOuter
			// 
			this.tableLayoutPanelOuter.ColumnCount = 1;
			this.tableLayoutPanelOuter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelOuter.Controls.Add(this.label1, 0, 0);
			this.tableLayoutPanelOuter.Controls.Add(this.groupBoxCompounds, 0, 2);
			this.tableLayoutPanelOuter.Controls.Add(this.tableLayoutPanel2, 0, 1);
			this.tableLayoutPanelOuter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelOuter.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanelOuter.Name = "tableLayoutPanelOuter";
			this.tableLayoutPanelOuter.RowCount = 3;
			this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanelOuter.Size = new System.Drawing.Size(644, 434);
			this.tableLayoutPanelOuter.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(59, 3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(526, 24);
			this.label1.TabIndex = 0;
			this.label1.Text = "Confirm Labware needed for the Multiwell-MEA measurement";
			// 
			// groupBoxCompounds
			// 
			this.groupBoxCompounds.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxCompounds.Location = new System.Drawing.Point(3, 235);
			this.groupBoxCompounds.Name = "groupBoxCompounds";
			this.groupBoxCompounds.Size = new System.Drawing.Size(638, 196);
			this.groupBoxCompounds.TabIndex = 1;
			this.groupBoxCompounds.TabStop = false;
			this.groupBoxCompounds.Text = "Resulting MEA plate layout";
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.ColumnCount = 2;
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
			this.tableLayoutPanel2.Controls.Add(this.groupBoxTipRack, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.groupBox1, 1, 0);
			this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 33);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 1;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel2.Size = new System.Drawing.Size(638, 196);
			this.tableLayoutPanel2.TabIndex = 2;
			// 
			// groupBoxTipRack
			// 
			this.groupBoxTipRack.Controls.Add(this.flowLayoutPanelTipRacks);
			this.groupBoxTipRack.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxTipRack.Location = new System.Drawing.Point(3, 3);
			this.groupBoxTipRack.Name = "groupBoxTipRack";
			this.groupBoxTipRack.Size = new System.Drawing.Size(249, 190);
			this.groupBoxTipRack.TabIndex = 0;
			this.groupBoxTipRack.TabStop = false;
			this.groupBoxTipRack.Text = "Tip Racks";
			// 
			// flowLayoutPanelTipRacks
			// 
			this.flowLayoutPanelTipRacks.AutoScroll = true;
			this.flowLayoutPanelTipRacks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanelTipRacks.Location = new System.Drawing.Point(3, 16);
			this.flowLayoutPanelTipRacks.Name = "flowLayoutPanelTipRacks";
			this.flowLayoutPanelTipRacks.Size = new System.Drawing.Size(243, 171);
			this.flowLayoutPanelTipRacks.TabIndex = 0;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.flowLayoutPanelLabware);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(258, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(377, 190);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Other Labware";
			// 
			// flowLayoutPanelLabware
			// 
			this.flowLayoutPanelLabware.AutoScroll = true;
			this.flowLayoutPanelLabware.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanelLabware.Location = new System.Drawing.Point(3, 16);
			this.flowLayoutPanelLabware.Name = "flowLayoutPanelLabware";
			this.flowLayoutPanelLabware.Size = new System.Drawing.Size(371, 171);
			this.flowLayoutPanelLabware.TabIndex = 0;
			// 
			// PipetWizardAppLabware
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.tableLayoutPanelOuter);
			this.Name = "PipetWizardAppLabware";
			this.Size = new System.Drawing.Size(644, 434);
			this.tableLayoutPanelOuter.ResumeLayout(false);
			this.tableLayoutPanelOuter.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.groupBoxTipRack.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOuter;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBoxCompounds;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.GroupBox groupBoxTipRack;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelTipRacks;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelLabware;
	}
}
