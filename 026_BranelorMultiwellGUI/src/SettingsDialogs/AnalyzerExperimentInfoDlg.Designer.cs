namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class AnalyzerExperimentInfoDlg
    {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AnalyzerExperimentInfoDlg));
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.buttonClose = new System.Windows.Forms.Button();
            this.tabControlInfos = new System.Windows.Forms.TabControl();
            this.tabPageLabBook = new System.Windows.Forms.TabPage();
            this.tabPageCompound = new System.Windows.Forms.TabPage();
            this.tabPageTiming = new System.Windows.Forms.TabPage();
            this.tabPageStimulation = new System.Windows.Forms.TabPage();
            this.tabControlStimulation = new System.Windows.Forms.TabControl();
            this.tabPageStimulusDefinition = new System.Windows.Forms.TabPage();
            this.tabPageStimulationElectrodes = new System.Windows.Forms.TabPage();
            this.tabPageSchedule = new System.Windows.Forms.TabPage();
            this.tabPageDataSource = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel.SuspendLayout();
            this.tabControlInfos.SuspendLayout();
            this.tabPageStimulation.SuspendLayout();
            this.tabControlStimulation.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.buttonClose, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.tabControlInfos, 0, 0);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(966, 593);
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonClose.Location = new System.Drawing.Point(863, 548);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(100, 39);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.OnButtonCloseClick);
            // 
            // tabControlInfos
            // 
            this.tabControlInfos.Controls.Add(this.tabPageLabBook);
            this.tabControlInfos.Controls.Add(this.tabPageCompound);
            this.tabControlInfos.Controls.Add(this.tabPageTiming);
            this.tabControlInfos.Controls.Add(this.tabPageStimulation);
            this.tabControlInfos.Controls.Add(this.tabPageDataSource);
            this.tabControlInfos.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlInfos.Location = new System.Drawing.Point(3, 3);
            this.tabControlInfos.Name = "tabControlInfos";
            this.tabControlInfos.SelectedIndex = 0;
            this.tabControlInfos.Size = new System.Drawing.Size(960, 537);
            this.tabControlInfos.TabIndex = 1;
            // 
            // tabPageLabBook
            // 
            this.tabPageLabBook.Location = new System.Drawing.Point(4, 22);
            this.tabPageLabBook.Name = "tabPageLabBook";
            this.tabPageLabBook.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageLabBook.Size = new System.Drawing.Size(952, 511);
            this.tabPageLabBook.TabIndex = 0;
            this.tabPageLabBook.Text = "Lab Book";
            this.tabPageLabBook.UseVisualStyleBackColor = true;
            // 
            // tabPageCompound
            // 
            this.tabPageCompound.Location = new System.Drawing.Point(4, 22);
            this.tabPageCompound.Name = "tabPageCompound";
            this.tabPageCompound.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageCompound.Size = new System.Drawing.Size(952, 511);
            this.tabPageCompound.TabIndex = 1;
            this.tabPageCompound.Text = "Compound";
            this.tabPageCompound.UseVisualStyleBackColor = true;
            // 
            // tabPageTiming
            // 
            this.tabPageTiming.Location = new System.Drawing.Point(4, 22);
            this.tabPageTiming.Name = "tabPageTiming";
            this.tabPageTiming.Size = new System.Drawing.Size(952, 511);
            this.tabPageTiming.TabIndex = 2;
            this.tabPageTiming.Text = "Timing";
            this.tabPageTiming.UseVisualStyleBackColor = true;
            // 
            // tabPageStimulation
            // 
            this.tabPageStimulation.Controls.Add(this.tabControlStimulation);
            this.tabPageStimulation.Location = new System.Drawing.Point(4, 22);
            this.tabPageStimulation.Name = "tabPageStimulation";
            this.tabPageStimulation.Size = new System.Drawing.Size(952, 511);
            this.tabPageStimulation.TabIndex = 3;
            this.tabPageStimulation.Text = "Stimulation";
            this.tabPageStimulation.UseVisualStyleBackColor = true;
            // 
            // tabControlStimulation
            // 
            this.tabControlStimulation.Controls.Add(this.tabPageStimulusDefinition);
            this.tabControlStimulation.Controls.Add(this.tabPageStimulationElectrodes);
            this.tabControlStimulation.Controls.Add(this.tabPageSchedule);
            this.tabControlStimulation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlStimulation.Location = new System.Drawing.Point(0, 0);
            this.tabControlStimulation.Name = "tabControlStimulation";
            this.tabControlStimulation.SelectedIndex = 0;
            this.tabControlStimulation.Size = new System.Drawing.Size(952, 511);
            this.tabControlStimulation.TabIndex = 0;
            // 
            // tabPageStimulusDefinition
            // 
            this.tabPageStimulusDefinition.Location = new System.Drawing.Point(4, 22);
            this.tabPageStimulusDefinition.Name = "tabPageStimulusDefinition";
            this.tabPageStimulusDefinition.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageStimulusDefinition.Size = new System.Drawing.Size(944, 485);
            this.tabPageStimulusDefinition.TabIndex = 0;
            this.tabPageStimulusDefinition.Text = "Stimulus Definition";
            this.tabPageStimulusDefinition.UseVisualStyleBackColor = true;
            // 
            // tabPageStimulationElectrodes
            // 
            this.tabPageStimulationElectrodes.Location = new System.Drawing.Point(4, 22);
            this.tabPageStimulationElectrodes.Name = "tabPageStimulationElectrodes";
            this.tabPageStimulationElectrodes.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageStimulationElectrodes.Size = new System.Drawing.Size(944, 485);
            this.tabPageStimulationElectrodes.TabIndex = 1;
            this.tabPageStimulationElectrodes.Text = "Stimulation Electrodes";
            this.tabPageStimulationElectrodes.UseVisualStyleBackColor = true;
            // 
            // tabPageSchedule
            // 
            this.tabPageSchedule.Location = new System.Drawing.Point(4, 22);
            this.tabPageSchedule.Name = "tabPageSchedule";
            this.tabPageSchedule.Size = new System.Drawing.Size(944, 485);
            this.tabPageSchedule.TabIndex = 2;
            this.tabPageSchedule.Text = "Schedule";
            this.tabPageSchedule.UseVisualStyleBackColor = true;
            // 
            // tabPageDataSource
            // 
            this.tabPageDataSource.Location = new System.Drawing.Point(4, 22);
            this.tabPageDataSource.Name = "tabPageDataSource";
            this.tabPageDataSource.Size = new System.Drawing.Size(952, 511);
            this.tabPageDataSource.TabIndex = 4;
            this.tabPageDataSource.Text = "Data Source";
            this.tabPageDataSource.UseVisualStyleBackColor = true;
            // 
            // AnalyzerExperimentInfoDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(966, 593);
            this.Controls.Add(this.tableLayoutPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AnalyzerExperimentInfoDlg";
            this.Text = "Experiment Info";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnAnalyzerExperimentInfoDlgFormClosing);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tabControlInfos.ResumeLayout(false);
            this.tabPageStimulation.ResumeLayout(false);
            this.tabControlStimulation.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.TabControl tabControlInfos;
        private System.Windows.Forms.TabPage tabPageLabBook;
        private System.Windows.Forms.TabPage tabPageCompound;
        private System.Windows.Forms.TabPage tabPageTiming;
        private System.Windows.Forms.TabPage tabPageStimulation;
        private System.Windows.Forms.TabControl tabControlStimulation;
        private System.Windows.Forms.TabPage tabPageStimulusDefinition;
        private System.Windows.Forms.TabPage tabPageStimulationElectrodes;
        private System.Windows.Forms.TabPage tabPageSchedule;
        private System.Windows.Forms.TabPage tabPageDataSource;
    }
}
