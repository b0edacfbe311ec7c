namespace Branelor.Multiwell.GUI.SettingsDialogs
{
	partial class LedStimulusSettingsDlg
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.tableLayoutPanelStimulus = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanelOuter = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanelOuter.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelStimulus
			// 
			this.tableLayoutPanelStimulus.ColumnCount = 3;
			this.tableLayoutPanelStimulus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this.tableLayoutPanelStimulus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this.tableLayoutPanelStimulus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this.tableLayoutPanelStimulus.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelStimulus.Location = new System.Drawing.Point(3, 3);
			this.tableLayoutPanelStimulus.Name = "tableLayoutPanelStimulus";
			this.tableLayoutPanelStimulus.RowCount = 1;
			this.tableLayoutPanelStimulus.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelStimulus.Size = new System.Drawing.Size(757, 204);
			this.tableLayoutPanelStimulus.TabIndex = 2;
			// 
			// tableLayoutPanelOuter
			// 
			this.tableLayoutPanelOuter.ColumnCount = 1;
			this.tableLayoutPanelOuter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanelOuter.Controls.Add(this.tableLayoutPanelStimulus, 0, 0);
			this.tableLayoutPanelOuter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelOuter.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanelOuter.Name = "tableLayoutPanelOuter";
			this.tableLayoutPanelOuter.RowCount = 2;
			this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanelOuter.Size = new System.Drawing.Size(763, 420);
			this.tableLayoutPanelOuter.TabIndex = 3;
			// 
			// LedStimulusSettingsDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanelOuter);
			this.Name = "LedStimulusSettingsDlg";
			this.Size = new System.Drawing.Size(763, 420);
			this.tableLayoutPanelOuter.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanelStimulus;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOuter;
	}
}
