// ReSharper disable once CheckNamespace
namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class RecorderSettingsDlg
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecorderSettingsDlg));
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.groupBoxFileName = new System.Windows.Forms.GroupBox();
            this.labelNamePreview = new System.Windows.Forms.Label();
            this.labelExample = new System.Windows.Forms.Label();
            this.textBoxUserDefinedName = new System.Windows.Forms.TextBox();
            this.labelUserDefinedName = new System.Windows.Forms.Label();
            this.comboBoxSuffix = new System.Windows.Forms.ComboBox();
            this.comboBoxCore = new System.Windows.Forms.ComboBox();
            this.comboBoxPrefix = new System.Windows.Forms.ComboBox();
            this.labelCore = new System.Windows.Forms.Label();
            this.labelSuffix = new System.Windows.Forms.Label();
            this.labelPrefix = new System.Windows.Forms.Label();
            this.labelPath = new System.Windows.Forms.Label();
            this.buttonSetPath = new System.Windows.Forms.Button();
            this.textBoxPath = new System.Windows.Forms.TextBox();
            this.groupBoxStreams = new System.Windows.Forms.GroupBox();
            this.cbElectrodeData = new System.Windows.Forms.CheckBox();
            this.cbCutouts = new System.Windows.Forms.CheckBox();
            this.cbStimulator = new System.Windows.Forms.CheckBox();
            this.cbAux = new System.Windows.Forms.CheckBox();
            this.groupBoxOtherSettings = new System.Windows.Forms.GroupBox();
            this.cbSaveHdf5 = new System.Windows.Forms.CheckBox();
            this.cbUnassignedWells = new System.Windows.Forms.CheckBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.groupBoxFileName.SuspendLayout();
            this.groupBoxStreams.SuspendLayout();
            this.groupBoxOtherSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.panelButtons, 0, 3);
            this.tableLayoutPanel.Controls.Add(this.groupBoxFileName, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.groupBoxStreams, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.groupBoxOtherSettings, 0, 2);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 4;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 81F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 85F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 53F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(451, 395);
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.buttonCancel);
            this.panelButtons.Controls.Add(this.buttonOK);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelButtons.Location = new System.Drawing.Point(3, 345);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(445, 47);
            this.panelButtons.TabIndex = 0;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(349, 6);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(93, 38);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.OnButtonCancelClick);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(250, 6);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(93, 38);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.OnButtonOKClick);
            // 
            // groupBoxFileName
            // 
            this.groupBoxFileName.Controls.Add(this.labelNamePreview);
            this.groupBoxFileName.Controls.Add(this.labelExample);
            this.groupBoxFileName.Controls.Add(this.textBoxUserDefinedName);
            this.groupBoxFileName.Controls.Add(this.labelUserDefinedName);
            this.groupBoxFileName.Controls.Add(this.comboBoxSuffix);
            this.groupBoxFileName.Controls.Add(this.comboBoxCore);
            this.groupBoxFileName.Controls.Add(this.comboBoxPrefix);
            this.groupBoxFileName.Controls.Add(this.labelCore);
            this.groupBoxFileName.Controls.Add(this.labelSuffix);
            this.groupBoxFileName.Controls.Add(this.labelPrefix);
            this.groupBoxFileName.Controls.Add(this.labelPath);
            this.groupBoxFileName.Controls.Add(this.buttonSetPath);
            this.groupBoxFileName.Controls.Add(this.textBoxPath);
            this.groupBoxFileName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxFileName.Location = new System.Drawing.Point(3, 3);
            this.groupBoxFileName.Name = "groupBoxFileName";
            this.groupBoxFileName.Size = new System.Drawing.Size(445, 170);
            this.groupBoxFileName.TabIndex = 1;
            this.groupBoxFileName.TabStop = false;
            this.groupBoxFileName.Text = "File name";
            // 
            // labelNamePreview
            // 
            this.labelNamePreview.AutoSize = true;
            this.labelNamePreview.Location = new System.Drawing.Point(116, 147);
            this.labelNamePreview.Name = "labelNamePreview";
            this.labelNamePreview.Size = new System.Drawing.Size(38, 13);
            this.labelNamePreview.TabIndex = 12;
            this.labelNamePreview.Text = "TODO";
            // 
            // labelExample
            // 
            this.labelExample.AutoSize = true;
            this.labelExample.Location = new System.Drawing.Point(60, 147);
            this.labelExample.Name = "labelExample";
            this.labelExample.Size = new System.Drawing.Size(50, 13);
            this.labelExample.TabIndex = 11;
            this.labelExample.Text = "Example:";
            // 
            // textBoxUserDefinedName
            // 
            this.textBoxUserDefinedName.Location = new System.Drawing.Point(295, 83);
            this.textBoxUserDefinedName.Name = "textBoxUserDefinedName";
            this.textBoxUserDefinedName.Size = new System.Drawing.Size(133, 20);
            this.textBoxUserDefinedName.TabIndex = 8;
            this.toolTip.SetToolTip(this.textBoxUserDefinedName, "Edit the custom file name core");
            this.textBoxUserDefinedName.TextChanged += new System.EventHandler(this.OnTextBoxUserDefinedNameTextChanged);
            // 
            // labelUserDefinedName
            // 
            this.labelUserDefinedName.AutoSize = true;
            this.labelUserDefinedName.Location = new System.Drawing.Point(251, 86);
            this.labelUserDefinedName.Name = "labelUserDefinedName";
            this.labelUserDefinedName.Size = new System.Drawing.Size(38, 13);
            this.labelUserDefinedName.TabIndex = 9;
            this.labelUserDefinedName.Text = "Name:";
            // 
            // comboBoxSuffix
            // 
            this.comboBoxSuffix.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSuffix.FormattingEnabled = true;
            this.comboBoxSuffix.Items.AddRange(new object[] {
            "None",
            "Date",
            "Time",
            "DateTime",
            "AutoIncrement"});
            this.comboBoxSuffix.Location = new System.Drawing.Point(116, 110);
            this.comboBoxSuffix.Name = "comboBoxSuffix";
            this.comboBoxSuffix.Size = new System.Drawing.Size(122, 21);
            this.comboBoxSuffix.TabIndex = 10;
            this.toolTip.SetToolTip(this.comboBoxSuffix, "Select the file name suffix");
            this.comboBoxSuffix.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxSuffixSelectedIndexChanged);
            // 
            // comboBoxCore
            // 
            this.comboBoxCore.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCore.FormattingEnabled = true;
            this.comboBoxCore.Items.AddRange(new object[] {
            "Custom",
            "CellLine",
            "ExperimentID",
            "StudyID",
            "StudyIDExperimentID"});
            this.comboBoxCore.Location = new System.Drawing.Point(116, 83);
            this.comboBoxCore.Name = "comboBoxCore";
            this.comboBoxCore.Size = new System.Drawing.Size(122, 21);
            this.comboBoxCore.TabIndex = 7;
            this.toolTip.SetToolTip(this.comboBoxCore, "Select the file name core");
            this.comboBoxCore.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxCoreSelectedIndexChanged);
            // 
            // comboBoxPrefix
            // 
            this.comboBoxPrefix.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPrefix.FormattingEnabled = true;
            this.comboBoxPrefix.Items.AddRange(new object[] {
            "None",
            "Date",
            "Time",
            "DateTime",
            "AutoIncrement"});
            this.comboBoxPrefix.Location = new System.Drawing.Point(116, 56);
            this.comboBoxPrefix.Name = "comboBoxPrefix";
            this.comboBoxPrefix.Size = new System.Drawing.Size(122, 21);
            this.comboBoxPrefix.TabIndex = 6;
            this.toolTip.SetToolTip(this.comboBoxPrefix, "Select the file name prefix");
            this.comboBoxPrefix.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxPrefixSelectedIndexChanged);
            // 
            // labelCore
            // 
            this.labelCore.AutoSize = true;
            this.labelCore.Location = new System.Drawing.Point(31, 86);
            this.labelCore.Name = "labelCore";
            this.labelCore.Size = new System.Drawing.Size(79, 13);
            this.labelCore.TabIndex = 5;
            this.labelCore.Text = "File name core:";
            // 
            // labelSuffix
            // 
            this.labelSuffix.AutoSize = true;
            this.labelSuffix.Location = new System.Drawing.Point(28, 113);
            this.labelSuffix.Name = "labelSuffix";
            this.labelSuffix.Size = new System.Drawing.Size(82, 13);
            this.labelSuffix.TabIndex = 4;
            this.labelSuffix.Text = "File name suffix:";
            // 
            // labelPrefix
            // 
            this.labelPrefix.AutoSize = true;
            this.labelPrefix.Location = new System.Drawing.Point(27, 59);
            this.labelPrefix.Name = "labelPrefix";
            this.labelPrefix.Size = new System.Drawing.Size(83, 13);
            this.labelPrefix.TabIndex = 3;
            this.labelPrefix.Text = "File name prefix:";
            // 
            // labelPath
            // 
            this.labelPath.AutoSize = true;
            this.labelPath.Location = new System.Drawing.Point(78, 29);
            this.labelPath.Name = "labelPath";
            this.labelPath.Size = new System.Drawing.Size(32, 13);
            this.labelPath.TabIndex = 2;
            this.labelPath.Text = "Path:";
            // 
            // buttonSetPath
            // 
            this.buttonSetPath.Location = new System.Drawing.Point(399, 24);
            this.buttonSetPath.Name = "buttonSetPath";
            this.buttonSetPath.Size = new System.Drawing.Size(28, 23);
            this.buttonSetPath.TabIndex = 1;
            this.buttonSetPath.Text = "...";
            this.toolTip.SetToolTip(this.buttonSetPath, "Modify the storage folder path");
            this.buttonSetPath.UseVisualStyleBackColor = true;
            this.buttonSetPath.Click += new System.EventHandler(this.OnButtonSetPathClick);
            // 
            // textBoxPath
            // 
            this.textBoxPath.Enabled = false;
            this.textBoxPath.Location = new System.Drawing.Point(116, 26);
            this.textBoxPath.Name = "textBoxPath";
            this.textBoxPath.Size = new System.Drawing.Size(277, 20);
            this.textBoxPath.TabIndex = 0;
            this.toolTip.SetToolTip(this.textBoxPath, "Path to the storage folder for recordings");
            // 
            // groupBoxStreams
            // 
            this.groupBoxStreams.Controls.Add(this.cbElectrodeData);
            this.groupBoxStreams.Controls.Add(this.cbCutouts);
            this.groupBoxStreams.Controls.Add(this.cbStimulator);
            this.groupBoxStreams.Controls.Add(this.cbAux);
            this.groupBoxStreams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxStreams.Location = new System.Drawing.Point(3, 179);
            this.groupBoxStreams.Name = "groupBoxStreams";
            this.groupBoxStreams.Size = new System.Drawing.Size(445, 75);
            this.groupBoxStreams.TabIndex = 2;
            this.groupBoxStreams.TabStop = false;
            this.groupBoxStreams.Text = "Data streams";
            // 
            // cbElectrodeData
            // 
            this.cbElectrodeData.AutoSize = true;
            this.cbElectrodeData.Checked = true;
            this.cbElectrodeData.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbElectrodeData.Location = new System.Drawing.Point(37, 42);
            this.cbElectrodeData.Name = "cbElectrodeData";
            this.cbElectrodeData.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbElectrodeData.Size = new System.Drawing.Size(97, 17);
            this.cbElectrodeData.TabIndex = 4;
            this.cbElectrodeData.Text = "Electrode Data";
            this.toolTip.SetToolTip(this.cbElectrodeData, "(De-)select recording of electrode digital in data");
            this.cbElectrodeData.UseVisualStyleBackColor = true;
            // 
            // cbCutouts
            // 
            this.cbCutouts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbCutouts.AutoSize = true;
            this.cbCutouts.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbCutouts.Checked = true;
            this.cbCutouts.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCutouts.Location = new System.Drawing.Point(237, 43);
            this.cbCutouts.Name = "cbCutouts";
            this.cbCutouts.Size = new System.Drawing.Size(71, 17);
            this.cbCutouts.TabIndex = 3;
            this.cbCutouts.Text = "Averages";
            this.toolTip.SetToolTip(this.cbCutouts, "(De-)select recording of cutouts");
            this.cbCutouts.UseVisualStyleBackColor = true;
            // 
            // cbStimulator
            // 
            this.cbStimulator.AutoSize = true;
            this.cbStimulator.Checked = true;
            this.cbStimulator.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbStimulator.Location = new System.Drawing.Point(236, 20);
            this.cbStimulator.Name = "cbStimulator";
            this.cbStimulator.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbStimulator.Size = new System.Drawing.Size(72, 17);
            this.cbStimulator.TabIndex = 2;
            this.cbStimulator.Text = "Stimulator";
            this.toolTip.SetToolTip(this.cbStimulator, "(De-)select recording of the stimulator data");
            this.cbStimulator.UseVisualStyleBackColor = true;
            // 
            // cbAux
            // 
            this.cbAux.AutoSize = true;
            this.cbAux.Checked = true;
            this.cbAux.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbAux.Location = new System.Drawing.Point(63, 20);
            this.cbAux.Name = "cbAux";
            this.cbAux.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbAux.Size = new System.Drawing.Size(71, 17);
            this.cbAux.TabIndex = 1;
            this.cbAux.Text = "Analog In";
            this.toolTip.SetToolTip(this.cbAux, "(De-)select recording of the IFB analog in data");
            this.cbAux.UseVisualStyleBackColor = true;
            // 
            // groupBoxOtherSettings
            // 
            this.groupBoxOtherSettings.Controls.Add(this.cbSaveHdf5);
            this.groupBoxOtherSettings.Controls.Add(this.cbUnassignedWells);
            this.groupBoxOtherSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxOtherSettings.Location = new System.Drawing.Point(3, 260);
            this.groupBoxOtherSettings.Name = "groupBoxOtherSettings";
            this.groupBoxOtherSettings.Size = new System.Drawing.Size(445, 79);
            this.groupBoxOtherSettings.TabIndex = 3;
            this.groupBoxOtherSettings.TabStop = false;
            this.groupBoxOtherSettings.Text = "Other Settings";
            // 
            // cbSaveHdf5
            // 
            this.cbSaveHdf5.AutoSize = true;
            this.cbSaveHdf5.Checked = true;
            this.cbSaveHdf5.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSaveHdf5.Location = new System.Drawing.Point(49, 51);
            this.cbSaveHdf5.Name = "cbSaveHdf5";
            this.cbSaveHdf5.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbSaveHdf5.Size = new System.Drawing.Size(137, 17);
            this.cbSaveHdf5.TabIndex = 3;
            this.cbSaveHdf5.Text = "Save RawData to Hdf5";
            this.toolTip.SetToolTip(this.cbSaveHdf5, "(De-)select recording of the IFB analog in data");
            this.cbSaveHdf5.UseVisualStyleBackColor = true;
            // 
            // cbUnassignedWells
            // 
            this.cbUnassignedWells.AutoSize = true;
            this.cbUnassignedWells.Checked = true;
            this.cbUnassignedWells.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbUnassignedWells.Location = new System.Drawing.Point(37, 28);
            this.cbUnassignedWells.Name = "cbUnassignedWells";
            this.cbUnassignedWells.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cbUnassignedWells.Size = new System.Drawing.Size(149, 17);
            this.cbUnassignedWells.TabIndex = 2;
            this.cbUnassignedWells.Text = "Record Unassigned Wells";
            this.toolTip.SetToolTip(this.cbUnassignedWells, "(De-)select recording of the IFB analog in data");
            this.cbUnassignedWells.UseVisualStyleBackColor = true;
            // 
            // RecorderSettingsDlg
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(451, 395);
            this.Controls.Add(this.tableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RecorderSettingsDlg";
            this.Text = "Recorder Settings";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnRecorderSettingsDlgFormClosed);
            this.Load += new System.EventHandler(this.OnRecorderSettingsDlgLoad);
            this.tableLayoutPanel.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            this.groupBoxFileName.ResumeLayout(false);
            this.groupBoxFileName.PerformLayout();
            this.groupBoxStreams.ResumeLayout(false);
            this.groupBoxStreams.PerformLayout();
            this.groupBoxOtherSettings.ResumeLayout(false);
            this.groupBoxOtherSettings.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.GroupBox groupBoxFileName;
        private System.Windows.Forms.TextBox textBoxUserDefinedName;
        private System.Windows.Forms.Label labelUserDefinedName;
        private System.Windows.Forms.ComboBox comboBoxSuffix;
        private System.Windows.Forms.ComboBox comboBoxCore;
        private System.Windows.Forms.ComboBox comboBoxPrefix;
        private System.Windows.Forms.Label labelCore;
        private System.Windows.Forms.Label labelSuffix;
        private System.Windows.Forms.Label labelPrefix;
        private System.Windows.Forms.Label labelPath;
        private System.Windows.Forms.Button buttonSetPath;
        private System.Windows.Forms.TextBox textBoxPath;
        private System.Windows.Forms.GroupBox groupBoxStreams;
        private System.Windows.Forms.Label labelNamePreview;
        private System.Windows.Forms.Label labelExample;
        private System.Windows.Forms.CheckBox cbStimulator;
        private System.Windows.Forms.CheckBox cbAux;
        private System.Windows.Forms.CheckBox cbCutouts;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.CheckBox cbElectrodeData;
        private System.Windows.Forms.GroupBox groupBoxOtherSettings;
        private System.Windows.Forms.CheckBox cbUnassignedWells;
        private System.Windows.Forms.CheckBox cbSaveHdf5;
    }
}
