using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI
{
    partial class RoiSelectionDlg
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

        private void InitializeComponent()
        {
            TimeRange timeRange = new TimeRange(0L, 1000000L);
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.buttonSaveSettings = new System.Windows.Forms.Button();
            this.buttonStartAnalysis = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.roiPanelControl = new RoiPanelControl();
            this.tableLayoutPanel.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.panelButtons, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.roiPanelControl, 0, 0);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(1154, 562);
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.buttonSaveSettings);
            this.panelButtons.Controls.Add(this.buttonStartAnalysis);
            this.panelButtons.Controls.Add(this.buttonCancel);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelButtons.Location = new System.Drawing.Point(3, 515);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(1148, 44);
            this.panelButtons.TabIndex = 0;
            // 
            // buttonSaveSettings
            // 
            this.buttonSaveSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSaveSettings.Location = new System.Drawing.Point(850, 3);
            this.buttonSaveSettings.Name = "buttonSaveSettings";
            this.buttonSaveSettings.Size = new System.Drawing.Size(93, 38);
            this.buttonSaveSettings.TabIndex = 13;
            this.buttonSaveSettings.Text = "Save Settings";
            this.buttonSaveSettings.UseVisualStyleBackColor = true;
            this.buttonSaveSettings.Click += new System.EventHandler(this.OnButtonSaveSettingsClick);
            // 
            // buttonStartAnalysis
            // 
            this.buttonStartAnalysis.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonStartAnalysis.Location = new System.Drawing.Point(949, 3);
            this.buttonStartAnalysis.Name = "buttonStartAnalysis";
            this.buttonStartAnalysis.Size = new System.Drawing.Size(93, 38);
            this.buttonStartAnalysis.TabIndex = 11;
            this.buttonStartAnalysis.Text = "Start Analysis";
            this.buttonStartAnalysis.UseVisualStyleBackColor = true;
            this.buttonStartAnalysis.Click += new System.EventHandler(this.OnButtonStartAnalysisClick);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(1048, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(93, 38);
            this.buttonCancel.TabIndex = 12;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.OnButtonCancelClick);
            // 
            // roiPanelControl
            // 
            this.roiPanelControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.roiPanelControl.DragDropUpdateStep = 4;
            this.roiPanelControl.Location = new System.Drawing.Point(3, 3);
            this.roiPanelControl.Name = "roiPanelControl";
            this.roiPanelControl.ShowSegmentControls = false;
            this.roiPanelControl.Size = new System.Drawing.Size(1148, 506);
            this.roiPanelControl.TabIndex = 1;
            this.roiPanelControl.TimeRange = timeRange;
            this.roiPanelControl.EvtMouseAction += new System.EventHandler<NavPanelControl.NavigationMouseEventArgs>(this.OnRoiPanelControlEvtMouseAction);
            this.roiPanelControl.Load += new System.EventHandler(this.OnRoiPanelControlLoad);
            this.roiPanelControl.SizeChanged += new System.EventHandler(this.OnRoiPanelControlSizeChanged);
            // 
            // RoiSelectionDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1154, 562);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "RoiSelectionDlg";
            this.Text = "Define Analysis Segments";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnRoiSelectionDlgFormClosed);
            this.Load += new System.EventHandler(this.OnRoiSelectionDlgLoad);
            this.tableLayoutPanel.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Panel panelButtons;
        private RoiPanelControl roiPanelControl;
        private System.Windows.Forms.Button buttonStartAnalysis;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonSaveSettings;
    }
}
