namespace Branelor.Multiwell.GUI.SettingsDialogs
{
	partial class LedStimulusSyncOutDlg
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LedStimulusSyncOutDlg));
			this.panelSingleSync = new System.Windows.Forms.Panel();
			this.buttonSingleSyncAuto = new System.Windows.Forms.Button();
			this.comboBoxSingleSync = new System.Windows.Forms.ComboBox();
			this.labelSingleSync = new System.Windows.Forms.Label();
			this.panelMultiSync = new System.Windows.Forms.TableLayoutPanel();
			this.buttonMultiSyncAuto = new System.Windows.Forms.Button();
			this.groupBoxMultiSync0 = new System.Windows.Forms.GroupBox();
			this.comboBoxMultiSync0 = new System.Windows.Forms.ComboBox();
			this.groupBoxMultiSync1 = new System.Windows.Forms.GroupBox();
			this.comboBoxMultiSync1 = new System.Windows.Forms.ComboBox();
			this.groupBoxMultiSync2 = new System.Windows.Forms.GroupBox();
			this.comboBoxMultiSync2 = new System.Windows.Forms.ComboBox();
			this.panelAutoDetectResult = new System.Windows.Forms.TableLayoutPanel();
			this.label1 = new System.Windows.Forms.Label();
			this.labelAutoResult = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panelSingleSync.SuspendLayout();
			this.panelMultiSync.SuspendLayout();
			this.groupBoxMultiSync0.SuspendLayout();
			this.groupBoxMultiSync1.SuspendLayout();
			this.groupBoxMultiSync2.SuspendLayout();
			this.panelAutoDetectResult.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelSingleSync
			// 
			this.panelSingleSync.Controls.Add(this.buttonSingleSyncAuto);
			this.panelSingleSync.Controls.Add(this.comboBoxSingleSync);
			this.panelSingleSync.Controls.Add(this.labelSingleSync);
			this.panelSingleSync.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelSingleSync.Location = new System.Drawing.Point(0, 0);
			this.panelSingleSync.Name = "panelSingleSync";
			this.panelSingleSync.Size = new System.Drawing.Size(491, 100);
			this.panelSingleSync.TabIndex = 0;
			// 
			// buttonSingleSyncAuto
			// 
			this.buttonSingleSyncAuto.Location = new System.Drawing.Point(350, 36);
			this.buttonSingleSyncAuto.Margin = new System.Windows.Forms.Padding(0);
			this.buttonSingleSyncAuto.Name = "buttonSingleSyncAuto";
			this.buttonSingleSyncAuto.Size = new System.Drawing.Size(75, 25);
			this.buttonSingleSyncAuto.TabIndex = 2;
			this.buttonSingleSyncAuto.Text = "Auto-Detect";
            this.toolTip.SetToolTip(this.buttonSingleSyncAuto, resources.GetString("buttonSingleSyncAuto.ToolTip"));
            this.buttonSingleSyncAuto.UseVisualStyleBackColor = true;
			this.buttonSingleSyncAuto.Click += new System.EventHandler(this.OnButtonAutoDetectClick);
			// 
			// comboBoxSingleSync
			// 
			this.comboBoxSingleSync.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSingleSync.FormattingEnabled = true;
			this.comboBoxSingleSync.Location = new System.Drawing.Point(181, 38);
			this.comboBoxSingleSync.Name = "comboBoxSingleSync";
			this.comboBoxSingleSync.Size = new System.Drawing.Size(121, 21);
			this.comboBoxSingleSync.TabIndex = 1;
            this.toolTip.SetToolTip(this.comboBoxSingleSync, "Select the Dig-In port on the IFB that is connected\r\nto the Sync Out port of the " +
        "LED stimulator.");
			this.comboBoxSingleSync.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSingleSyncSelectedIndexChanged);
			// 
			// labelSingleSync
			// 
			this.labelSingleSync.AutoSize = true;
			this.labelSingleSync.Location = new System.Drawing.Point(63, 41);
			this.labelSingleSync.Name = "labelSingleSync";
			this.labelSingleSync.Size = new System.Drawing.Size(112, 13);
			this.labelSingleSync.TabIndex = 0;
			this.labelSingleSync.Text = "Synchronization Input:";
			// 
			// panelMultiSync
			// 
			this.panelMultiSync.ColumnCount = 4;
			this.panelMultiSync.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
			this.panelMultiSync.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
			this.panelMultiSync.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
			this.panelMultiSync.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
			this.panelMultiSync.Controls.Add(this.buttonMultiSyncAuto, 3, 0);
			this.panelMultiSync.Controls.Add(this.groupBoxMultiSync0, 0, 0);
			this.panelMultiSync.Controls.Add(this.groupBoxMultiSync1, 1, 0);
			this.panelMultiSync.Controls.Add(this.groupBoxMultiSync2, 2, 0);
			this.panelMultiSync.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelMultiSync.Location = new System.Drawing.Point(0, 100);
			this.panelMultiSync.Name = "panelMultiSync";
			this.panelMultiSync.RowCount = 1;
			this.panelMultiSync.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.panelMultiSync.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 119F));
			this.panelMultiSync.Size = new System.Drawing.Size(491, 119);
			this.panelMultiSync.TabIndex = 1;
			// 
			// buttonMultiSyncAuto
			// 
			this.buttonMultiSyncAuto.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.buttonMultiSyncAuto.Location = new System.Drawing.Point(391, 47);
			this.buttonMultiSyncAuto.Margin = new System.Windows.Forms.Padding(0);
			this.buttonMultiSyncAuto.Name = "buttonMultiSyncAuto";
			this.buttonMultiSyncAuto.Size = new System.Drawing.Size(75, 25);
			this.buttonMultiSyncAuto.TabIndex = 3;
			this.buttonMultiSyncAuto.Text = "Auto-Detect";
            this.toolTip.SetToolTip(this.buttonMultiSyncAuto, resources.GetString("buttonMultiSyncAuto.ToolTip"));
            this.buttonMultiSyncAuto.UseVisualStyleBackColor = true;
			this.buttonMultiSyncAuto.Click += new System.EventHandler(this.OnButtonAutoDetectClick);
			// 
			// groupBoxMultiSync0
			// 
			this.groupBoxMultiSync0.Controls.Add(this.comboBoxMultiSync0);
			this.groupBoxMultiSync0.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxMultiSync0.Location = new System.Drawing.Point(3, 3);
			this.groupBoxMultiSync0.Name = "groupBoxMultiSync0";
			this.groupBoxMultiSync0.Size = new System.Drawing.Size(116, 113);
			this.groupBoxMultiSync0.TabIndex = 0;
			this.groupBoxMultiSync0.TabStop = false;
			this.groupBoxMultiSync0.Text = "Color 0 (Port 0)";
			// 
			// comboBoxMultiSync0
			// 
			this.comboBoxMultiSync0.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxMultiSync0.FormattingEnabled = true;
			this.comboBoxMultiSync0.Location = new System.Drawing.Point(6, 46);
			this.comboBoxMultiSync0.Name = "comboBoxMultiSync0";
			this.comboBoxMultiSync0.Size = new System.Drawing.Size(104, 21);
			this.comboBoxMultiSync0.TabIndex = 2;
            this.toolTip.SetToolTip(this.comboBoxMultiSync0, "Select the Dig-In port on the IFB that is connected\r\nto the Sync Out port 2 of the" +
        " LED stimulator.");
			this.comboBoxMultiSync0.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxMultiSync0SelectedIndexChanged);
			// 
			// groupBoxMultiSync1
			// 
			this.groupBoxMultiSync1.Controls.Add(this.comboBoxMultiSync1);
			this.groupBoxMultiSync1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxMultiSync1.Location = new System.Drawing.Point(125, 3);
			this.groupBoxMultiSync1.Name = "groupBoxMultiSync1";
			this.groupBoxMultiSync1.Size = new System.Drawing.Size(116, 113);
			this.groupBoxMultiSync1.TabIndex = 1;
			this.groupBoxMultiSync1.TabStop = false;
			this.groupBoxMultiSync1.Text = "Color 1 (Port 1)";
			// 
			// comboBoxMultiSync1
			// 
			this.comboBoxMultiSync1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxMultiSync1.FormattingEnabled = true;
			this.comboBoxMultiSync1.Location = new System.Drawing.Point(6, 46);
			this.comboBoxMultiSync1.Name = "comboBoxMultiSync1";
			this.comboBoxMultiSync1.Size = new System.Drawing.Size(104, 21);
			this.comboBoxMultiSync1.TabIndex = 3;
            this.toolTip.SetToolTip(this.comboBoxMultiSync1, "Select the Dig-In port on the IFB that is connected\r\nto the Sync Out port 3 of the" +
        " LED stimulator.\r\n");
			this.comboBoxMultiSync1.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxMultiSync1SelectedIndexChanged);
			// 
			// groupBoxMultiSync2
			// 
			this.groupBoxMultiSync2.Controls.Add(this.comboBoxMultiSync2);
			this.groupBoxMultiSync2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxMultiSync2.Location = new System.Drawing.Point(247, 3);
			this.groupBoxMultiSync2.Name = "groupBoxMultiSync2";
			this.groupBoxMultiSync2.Size = new System.Drawing.Size(116, 113);
			this.groupBoxMultiSync2.TabIndex = 2;
			this.groupBoxMultiSync2.TabStop = false;
			this.groupBoxMultiSync2.Text = "Color 2 (Port 2)";
			// 
			// comboBoxMultiSync2
			// 
			this.comboBoxMultiSync2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxMultiSync2.FormattingEnabled = true;
			this.comboBoxMultiSync2.Location = new System.Drawing.Point(6, 47);
			this.comboBoxMultiSync2.Name = "comboBoxMultiSync2";
			this.comboBoxMultiSync2.Size = new System.Drawing.Size(104, 21);
			this.comboBoxMultiSync2.TabIndex = 4;
            this.toolTip.SetToolTip(this.comboBoxMultiSync2, "Select the Dig-In port on the IFB that is connected\r\nto the Sync Out port 4 of the" +
        " LED stimulator.\r\n");
			this.comboBoxMultiSync2.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxMultiSync2SelectedIndexChanged);
			// 
			// panelAutoDetectResult
			// 
			this.panelAutoDetectResult.ColumnCount = 2;
			this.panelAutoDetectResult.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150F));
			this.panelAutoDetectResult.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.panelAutoDetectResult.Controls.Add(this.label1, 0, 0);
			this.panelAutoDetectResult.Controls.Add(this.labelAutoResult, 1, 0);
			this.panelAutoDetectResult.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelAutoDetectResult.Location = new System.Drawing.Point(0, 219);
			this.panelAutoDetectResult.Name = "panelAutoDetectResult";
			this.panelAutoDetectResult.RowCount = 1;
			this.panelAutoDetectResult.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.panelAutoDetectResult.Size = new System.Drawing.Size(491, 76);
			this.panelAutoDetectResult.TabIndex = 2;
			this.panelAutoDetectResult.Visible = false;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(7, 20);
			this.label1.Margin = new System.Windows.Forms.Padding(3, 20, 3, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(140, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Auto-Detection Result:";
			// 
			// labelAutoResult
			// 
			this.labelAutoResult.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelAutoResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelAutoResult.Location = new System.Drawing.Point(153, 20);
			this.labelAutoResult.Margin = new System.Windows.Forms.Padding(3, 20, 3, 0);
			this.labelAutoResult.Name = "labelAutoResult";
			this.labelAutoResult.Size = new System.Drawing.Size(335, 56);
			this.labelAutoResult.TabIndex = 0;
			this.labelAutoResult.Text = "Auto-Detection Result";
			// 
			// LedStimulusSyncOutDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panelAutoDetectResult);
			this.Controls.Add(this.panelMultiSync);
			this.Controls.Add(this.panelSingleSync);
			this.Name = "LedStimulusSyncOutDlg";
			this.Size = new System.Drawing.Size(491, 295);
			this.panelSingleSync.ResumeLayout(false);
			this.panelSingleSync.PerformLayout();
			this.panelMultiSync.ResumeLayout(false);
			this.groupBoxMultiSync0.ResumeLayout(false);
			this.groupBoxMultiSync1.ResumeLayout(false);
			this.groupBoxMultiSync2.ResumeLayout(false);
			this.panelAutoDetectResult.ResumeLayout(false);
			this.panelAutoDetectResult.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Panel panelSingleSync;
		private System.Windows.Forms.Label labelSingleSync;
		private System.Windows.Forms.ComboBox comboBoxSingleSync;
		private System.Windows.Forms.TableLayoutPanel panelMultiSync;
		private System.Windows.Forms.GroupBox groupBoxMultiSync0;
		private System.Windows.Forms.GroupBox groupBoxMultiSync1;
		private System.Windows.Forms.GroupBox groupBoxMultiSync2;
		private System.Windows.Forms.TableLayoutPanel panelAutoDetectResult;
		private System.Windows.Forms.Label labelAutoResult;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonMultiSyncAuto;
		private System.Windows.Forms.Button buttonSingleSyncAuto;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ComboBox comboBoxMultiSync0;
		private System.Windows.Forms.ComboBox comboBoxMultiSync1;
		private System.Windows.Forms.ComboBox comboBoxMultiSync2;
	}
}
