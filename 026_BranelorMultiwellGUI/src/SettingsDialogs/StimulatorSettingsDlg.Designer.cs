namespace Branelor.Multiwell.GUI.SettingsDialogs
{
   partial class StimulatorSettingsDlg
   {
      private System.ComponentModel.IContainer components = null;

      #region Windows Form Designer generated code

      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StimulatorSettingsDlg));
         this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
         this.tabControl = new System.Windows.Forms.TabControl();
         this.tabPageStimulus = new System.Windows.Forms.TabPage();
         this.stimulusSettingsDlg = new StimulusSettingsDlg();
         this.tabPageElectrode = new System.Windows.Forms.TabPage();
         this.multiwellElectrodeSelection = new MultiwellElectrodeSelection();
         this.tabPageSchedule = new System.Windows.Forms.TabPage();
         this.stimulatorTimingDlg = new StimulatorTimingDlg();
         this.panelButtons = new System.Windows.Forms.Panel();
         this.textBoxWarning = new System.Windows.Forms.TextBox();
         this.buttonDownload = new System.Windows.Forms.Button();
         this.buttonClose = new System.Windows.Forms.Button();
         this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
         this.toolTip2 = new System.Windows.Forms.ToolTip(this.components);
         this.toolTip3 = new System.Windows.Forms.ToolTip(this.components);
         this.toolTip4 = new System.Windows.Forms.ToolTip(this.components);
         this.toolTip5 = new System.Windows.Forms.ToolTip(this.components);
         this.tableLayoutPanel.SuspendLayout();
         this.tabControl.SuspendLayout();
         this.tabPageStimulus.SuspendLayout();
         this.tabPageElectrode.SuspendLayout();
         this.tabPageSchedule.SuspendLayout();
         this.panelButtons.SuspendLayout();
         this.SuspendLayout();
         // 
         // tableLayoutPanel
         // 
         this.tableLayoutPanel.ColumnCount = 1;
         this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
         this.tableLayoutPanel.Controls.Add(this.tabControl, 0, 0);
         this.tableLayoutPanel.Controls.Add(this.panelButtons, 0, 1);
         this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
         this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
         this.tableLayoutPanel.Name = "tableLayoutPanel";
         this.tableLayoutPanel.RowCount = 2;
         this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
         this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
         this.tableLayoutPanel.Size = new System.Drawing.Size(989, 524);
         this.tableLayoutPanel.TabIndex = 0;
         // 
         // tabControl
         // 
         this.tabControl.Controls.Add(this.tabPageStimulus);
         this.tabControl.Controls.Add(this.tabPageElectrode);
         this.tabControl.Controls.Add(this.tabPageSchedule);
         this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
         this.tabControl.Location = new System.Drawing.Point(3, 3);
         this.tabControl.Name = "tabControl";
         this.tabControl.SelectedIndex = 0;
         this.tabControl.Size = new System.Drawing.Size(983, 468);
         this.tabControl.TabIndex = 0;
         // 
         // tabPageStimulus
         // 
         this.tabPageStimulus.Controls.Add(this.stimulusSettingsDlg);
         this.tabPageStimulus.Location = new System.Drawing.Point(4, 22);
         this.tabPageStimulus.Name = "tabPageStimulus";
         this.tabPageStimulus.Padding = new System.Windows.Forms.Padding(3);
         this.tabPageStimulus.Size = new System.Drawing.Size(975, 442);
         this.tabPageStimulus.TabIndex = 0;
         this.tabPageStimulus.Text = "Stimulus Definition";
         this.tabPageStimulus.UseVisualStyleBackColor = true;
         // 
         // stimulusSettingsDlg
         // 
         this.stimulusSettingsDlg.Dock = System.Windows.Forms.DockStyle.Fill;
         this.stimulusSettingsDlg.Location = new System.Drawing.Point(3, 3);
         this.stimulusSettingsDlg.Name = "stimulusSettingsDlg";
         this.stimulusSettingsDlg.Size = new System.Drawing.Size(969, 436);
         this.stimulusSettingsDlg.StimulusColor = System.Drawing.Color.Red;
         this.stimulusSettingsDlg.SyncColor = System.Drawing.Color.FromArgb(0, 111, 180);
         this.stimulusSettingsDlg.TabIndex = 0;
         this.stimulusSettingsDlg.TimingColor = System.Drawing.Color.Black;
         // 
         // tabPageElectrode
         // 
         this.tabPageElectrode.Controls.Add(this.multiwellElectrodeSelection);
         this.tabPageElectrode.Location = new System.Drawing.Point(4, 22);
         this.tabPageElectrode.Name = "tabPageElectrode";
         this.tabPageElectrode.Size = new System.Drawing.Size(975, 442);
         this.tabPageElectrode.TabIndex = 2;
         this.tabPageElectrode.Text = "Stimulation Electrodes";
         this.tabPageElectrode.UseVisualStyleBackColor = true;
         // 
         // multiwellElectrodeSelection
         // 
         this.multiwellElectrodeSelection.AllowWellActiveStateChange = true;
         this.multiwellElectrodeSelection.ButtonSelectAllVisible = false;
         this.multiwellElectrodeSelection.Dock = System.Windows.Forms.DockStyle.Fill;
         this.multiwellElectrodeSelection.Location = new System.Drawing.Point(0, 0);
         this.multiwellElectrodeSelection.MultiSelect = false;
         this.multiwellElectrodeSelection.Name = "multiwellElectrodeSelection";
         this.multiwellElectrodeSelection.SelectedGroup = 0;
         this.multiwellElectrodeSelection.Size = new System.Drawing.Size(975, 442);
         this.multiwellElectrodeSelection.TabIndex = 0;
         // 
         // tabPageSchedule
         // 
         this.tabPageSchedule.Controls.Add(this.stimulatorTimingDlg);
         this.tabPageSchedule.Location = new System.Drawing.Point(4, 22);
         this.tabPageSchedule.Name = "tabPageSchedule";
         this.tabPageSchedule.Padding = new System.Windows.Forms.Padding(3);
         this.tabPageSchedule.Size = new System.Drawing.Size(975, 442);
         this.tabPageSchedule.TabIndex = 1;
         this.tabPageSchedule.Text = "Schedule";
         this.tabPageSchedule.UseVisualStyleBackColor = true;
         // 
         // stimulatorTimingDlg
         // 
         this.stimulatorTimingDlg.Dock = System.Windows.Forms.DockStyle.Fill;
         this.stimulatorTimingDlg.Location = new System.Drawing.Point(3, 3);
         this.stimulatorTimingDlg.Name = "stimulatorTimingDlg";
         this.stimulatorTimingDlg.Size = new System.Drawing.Size(969, 436);
         this.stimulatorTimingDlg.TabIndex = 0;
         // 
         // panelButtons
         // 
         this.panelButtons.Controls.Add(this.textBoxWarning);
         this.panelButtons.Controls.Add(this.buttonDownload);
         this.panelButtons.Controls.Add(this.buttonClose);
         this.panelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
         this.panelButtons.Location = new System.Drawing.Point(3, 477);
         this.panelButtons.Name = "panelButtons";
         this.panelButtons.Size = new System.Drawing.Size(983, 44);
         this.panelButtons.TabIndex = 1;
         // 
         // textBoxWarning
         // 
         this.textBoxWarning.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.textBoxWarning.BackColor = System.Drawing.SystemColors.Control;
         this.textBoxWarning.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.textBoxWarning.ForeColor = System.Drawing.Color.Black;
         this.textBoxWarning.Location = new System.Drawing.Point(115, 7);
         this.textBoxWarning.Multiline = true;
         this.textBoxWarning.Name = "textBoxWarning";
         this.textBoxWarning.Size = new System.Drawing.Size(491, 31);
         this.textBoxWarning.TabIndex = 3;
         this.textBoxWarning.Text = resources.GetString("textBoxWarning.Text");
         this.textBoxWarning.Visible = false;
         // 
         // buttonDownload
         // 
         this.buttonDownload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.buttonDownload.Location = new System.Drawing.Point(788, 3);
         this.buttonDownload.Name = "buttonDownload";
         this.buttonDownload.Size = new System.Drawing.Size(93, 38);
         this.buttonDownload.TabIndex = 2;
         this.buttonDownload.Text = "Set";
         this.toolTip4.SetToolTip(this.buttonDownload, "Save and download settings to the device");
         this.buttonDownload.UseVisualStyleBackColor = true;
         this.buttonDownload.Click += new System.EventHandler(this.OnButtonDownloadClick);
         // 
         // buttonClose
         // 
         this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.buttonClose.Location = new System.Drawing.Point(887, 3);
         this.buttonClose.Name = "buttonClose";
         this.buttonClose.Size = new System.Drawing.Size(93, 38);
         this.buttonClose.TabIndex = 0;
         this.buttonClose.Text = "Close";
         this.toolTip5.SetToolTip(this.buttonClose, "Discard unsaved changes \r\nand close the dialog");
         this.buttonClose.UseVisualStyleBackColor = true;
         this.buttonClose.Click += new System.EventHandler(this.OnButtonCloseClick);
         // 
         // StimulatorSettingsDlg
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.buttonClose;
         this.ClientSize = new System.Drawing.Size(989, 524);
         this.Controls.Add(this.tableLayoutPanel);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "StimulatorSettingsDlg";
         this.Text = "Stimulator Settings";
         this.tableLayoutPanel.ResumeLayout(false);
         this.tabControl.ResumeLayout(false);
         this.tabPageStimulus.ResumeLayout(false);
         this.tabPageElectrode.ResumeLayout(false);
         this.tabPageSchedule.ResumeLayout(false);
         this.panelButtons.ResumeLayout(false);
         this.panelButtons.PerformLayout();
         this.ResumeLayout(false);
      }

      #endregion

      private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
      private System.Windows.Forms.TabControl tabControl;
      private System.Windows.Forms.TabPage tabPageStimulus;
      private System.Windows.Forms.TabPage tabPageSchedule;
      private System.Windows.Forms.TabPage tabPageElectrode;
      private StimulusSettingsDlg stimulusSettingsDlg;
      private MultiwellElectrodeSelection multiwellElectrodeSelection;
      private System.Windows.Forms.Panel panelButtons;
      private System.Windows.Forms.Button buttonClose;
      private System.Windows.Forms.Button buttonDownload;
      private StimulatorTimingDlg stimulatorTimingDlg;
      private System.Windows.Forms.ToolTip toolTip1;
      private System.Windows.Forms.ToolTip toolTip3;
      private System.Windows.Forms.ToolTip toolTip2;
      private System.Windows.Forms.ToolTip toolTip4;
      private System.Windows.Forms.ToolTip toolTip5;
      private System.Windows.Forms.TextBox textBoxWarning;
   }
}
