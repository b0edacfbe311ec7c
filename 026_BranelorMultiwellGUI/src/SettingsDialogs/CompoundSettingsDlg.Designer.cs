namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class CompoundSettingsDlg
    {
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBoxCompoundSettings = new System.Windows.Forms.GroupBox();
            this.checkBoxUseDefaultSeries = new System.Windows.Forms.CheckBox();
            this.buttonEditSeries = new System.Windows.Forms.Button();
            this.textBoxCompoundSeries = new System.Windows.Forms.TextBox();
            this.labelSeries = new System.Windows.Forms.Label();
            this.textBoxCompoundNotes = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxCompoundMedium = new System.Windows.Forms.TextBox();
            this.textBoxCompoundName = new System.Windows.Forms.TextBox();
            this.textBoxCompoundID = new System.Windows.Forms.TextBox();
            this.labelNewCompoundID = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBoxCompounds = new System.Windows.Forms.GroupBox();
            this.buttonLoadCompound = new System.Windows.Forms.Button();
            this.buttonSaveCompound = new System.Windows.Forms.Button();
            this.buttonNewCompound = new System.Windows.Forms.Button();
            this.buttonDeleteCompound = new System.Windows.Forms.Button();
            this.buttonDeleteAllCompounds = new System.Windows.Forms.Button();
            this.buttonClearAllocation = new System.Windows.Forms.Button();
            this.flowLayoutPanelCompoundSelect = new System.Windows.Forms.FlowLayoutPanel();
            this.groupBoxDefaultSeries = new System.Windows.Forms.GroupBox();
            this.panelCompoundAllocation = new System.Windows.Forms.Panel();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxCompoundSettings.SuspendLayout();
            this.groupBoxCompounds.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxCompoundSettings
            // 
            this.groupBoxCompoundSettings.Controls.Add(this.checkBoxUseDefaultSeries);
            this.groupBoxCompoundSettings.Controls.Add(this.buttonEditSeries);
            this.groupBoxCompoundSettings.Controls.Add(this.textBoxCompoundSeries);
            this.groupBoxCompoundSettings.Controls.Add(this.labelSeries);
            this.groupBoxCompoundSettings.Controls.Add(this.textBoxCompoundNotes);
            this.groupBoxCompoundSettings.Controls.Add(this.label2);
            this.groupBoxCompoundSettings.Controls.Add(this.textBoxCompoundMedium);
            this.groupBoxCompoundSettings.Controls.Add(this.textBoxCompoundName);
            this.groupBoxCompoundSettings.Controls.Add(this.textBoxCompoundID);
            this.groupBoxCompoundSettings.Controls.Add(this.labelNewCompoundID);
            this.groupBoxCompoundSettings.Controls.Add(this.label1);
            this.groupBoxCompoundSettings.Controls.Add(this.label3);
            this.groupBoxCompoundSettings.Location = new System.Drawing.Point(754, 121);
            this.groupBoxCompoundSettings.Name = "groupBoxCompoundSettings";
            this.groupBoxCompoundSettings.Size = new System.Drawing.Size(204, 374);
            this.groupBoxCompoundSettings.TabIndex = 52;
            this.groupBoxCompoundSettings.TabStop = false;
            this.groupBoxCompoundSettings.Text = "Compound Settings";
            // 
            // checkBoxUseDefaultSeries
            // 
            this.checkBoxUseDefaultSeries.AutoSize = true;
            this.checkBoxUseDefaultSeries.Checked = true;
            this.checkBoxUseDefaultSeries.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxUseDefaultSeries.Location = new System.Drawing.Point(96, 153);
            this.checkBoxUseDefaultSeries.Name = "checkBoxUseDefaultSeries";
            this.checkBoxUseDefaultSeries.Size = new System.Drawing.Size(82, 17);
            this.checkBoxUseDefaultSeries.TabIndex = 47;
            this.checkBoxUseDefaultSeries.Text = "Use Default";
            this.checkBoxUseDefaultSeries.UseVisualStyleBackColor = true;
            this.checkBoxUseDefaultSeries.CheckedChanged += new System.EventHandler(this.OnCheckBoxDefaultSeriesCheckedChanged);
            // 
            // buttonEditSeries
            // 
            this.buttonEditSeries.Location = new System.Drawing.Point(8, 248);
            this.buttonEditSeries.Name = "buttonEditSeries";
            this.buttonEditSeries.Size = new System.Drawing.Size(172, 25);
            this.buttonEditSeries.TabIndex = 46;
            this.buttonEditSeries.Text = "Edit Series";
            this.buttonEditSeries.UseVisualStyleBackColor = true;
            this.buttonEditSeries.Click += new System.EventHandler(this.OnButtonEditSeriesClick);
            // 
            // textBoxCompoundSeries
            // 
            this.textBoxCompoundSeries.Location = new System.Drawing.Point(8, 170);
            this.textBoxCompoundSeries.Multiline = true;
            this.textBoxCompoundSeries.Name = "textBoxCompoundSeries";
            this.textBoxCompoundSeries.ReadOnly = true;
            this.textBoxCompoundSeries.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxCompoundSeries.Size = new System.Drawing.Size(170, 71);
            this.textBoxCompoundSeries.TabIndex = 45;
            // 
            // labelSeries
            // 
            this.labelSeries.AutoSize = true;
            this.labelSeries.Location = new System.Drawing.Point(6, 154);
            this.labelSeries.Name = "labelSeries";
            this.labelSeries.Size = new System.Drawing.Size(36, 13);
            this.labelSeries.TabIndex = 44;
            this.labelSeries.Text = "Series";
            // 
            // textBoxCompoundNotes
            // 
            this.textBoxCompoundNotes.Location = new System.Drawing.Point(8, 300);
            this.textBoxCompoundNotes.Multiline = true;
            this.textBoxCompoundNotes.Name = "textBoxCompoundNotes";
            this.textBoxCompoundNotes.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxCompoundNotes.Size = new System.Drawing.Size(172, 68);
            this.textBoxCompoundNotes.TabIndex = 29;
            this.textBoxCompoundNotes.Validating += new System.ComponentModel.CancelEventHandler(this.OnTextBoxValidating);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 111);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 13);
            this.label2.TabIndex = 26;
            this.label2.Text = "Medium";
            // 
            // textBoxCompoundMedium
            // 
            this.textBoxCompoundMedium.Location = new System.Drawing.Point(8, 127);
            this.textBoxCompoundMedium.Name = "textBoxCompoundMedium";
            this.textBoxCompoundMedium.Size = new System.Drawing.Size(170, 20);
            this.textBoxCompoundMedium.TabIndex = 27;
            this.textBoxCompoundMedium.Validating += new System.ComponentModel.CancelEventHandler(this.OnTextBoxValidating);
            // 
            // textBoxCompoundName
            // 
            this.textBoxCompoundName.Location = new System.Drawing.Point(8, 81);
            this.textBoxCompoundName.Name = "textBoxCompoundName";
            this.textBoxCompoundName.Size = new System.Drawing.Size(170, 20);
            this.textBoxCompoundName.TabIndex = 25;
            this.textBoxCompoundName.Validating += new System.ComponentModel.CancelEventHandler(this.OnTextBoxValidating);
            // 
            // textBoxCompoundID
            // 
            this.textBoxCompoundID.Location = new System.Drawing.Point(8, 34);
            this.textBoxCompoundID.Name = "textBoxCompoundID";
            this.textBoxCompoundID.Size = new System.Drawing.Size(170, 20);
            this.textBoxCompoundID.TabIndex = 23;
            this.textBoxCompoundID.Validating += new System.ComponentModel.CancelEventHandler(this.OnTextBoxCompoundIDValidating);
            // 
            // labelNewCompoundID
            // 
            this.labelNewCompoundID.AutoSize = true;
            this.labelNewCompoundID.Location = new System.Drawing.Point(6, 19);
            this.labelNewCompoundID.Name = "labelNewCompoundID";
            this.labelNewCompoundID.Size = new System.Drawing.Size(18, 13);
            this.labelNewCompoundID.TabIndex = 22;
            this.labelNewCompoundID.Text = "ID";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 66);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 24;
            this.label1.Text = "Name";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 282);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(35, 13);
            this.label3.TabIndex = 28;
            this.label3.Text = "Notes";
            // 
            // groupBoxCompounds
            // 
            this.groupBoxCompounds.Controls.Add(this.buttonLoadCompound);
            this.groupBoxCompounds.Controls.Add(this.buttonSaveCompound);
            this.groupBoxCompounds.Controls.Add(this.buttonNewCompound);
            this.groupBoxCompounds.Controls.Add(this.buttonDeleteCompound);
            this.groupBoxCompounds.Controls.Add(this.buttonDeleteAllCompounds);
            this.groupBoxCompounds.Controls.Add(this.buttonClearAllocation);
            this.groupBoxCompounds.Controls.Add(this.flowLayoutPanelCompoundSelect);
            this.groupBoxCompounds.Location = new System.Drawing.Point(536, 121);
            this.groupBoxCompounds.Name = "groupBoxCompounds";
            this.groupBoxCompounds.Size = new System.Drawing.Size(212, 374);
            this.groupBoxCompounds.TabIndex = 53;
            this.groupBoxCompounds.TabStop = false;
            this.groupBoxCompounds.Text = "Compounds";
            // 
            // buttonLoadCompound
            // 
            this.buttonLoadCompound.Enabled = false;
            this.buttonLoadCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_compounds_load;
            this.buttonLoadCompound.Location = new System.Drawing.Point(6, 157);
            this.buttonLoadCompound.Name = "buttonLoadCompound";
            this.buttonLoadCompound.Size = new System.Drawing.Size(40, 40);
            this.buttonLoadCompound.TabIndex = 43;
            this.buttonLoadCompound.UseVisualStyleBackColor = true;
            this.buttonLoadCompound.Click += new System.EventHandler(this.OnButtonLoadCompoundClick);
            // 
            // buttonSaveCompound
            // 
            this.buttonSaveCompound.Enabled = false;
            this.buttonSaveCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_compounds_save;
            this.buttonSaveCompound.Location = new System.Drawing.Point(6, 203);
            this.buttonSaveCompound.Name = "buttonSaveCompound";
            this.buttonSaveCompound.Size = new System.Drawing.Size(40, 40);
            this.buttonSaveCompound.TabIndex = 44;
            this.buttonSaveCompound.UseVisualStyleBackColor = true;
            this.buttonSaveCompound.Click += new System.EventHandler(this.OnButtonSaveCompoundClick);
            // 
            // buttonNewCompound
            // 
            this.buttonNewCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_add_compound;
            this.buttonNewCompound.Location = new System.Drawing.Point(6, 48);
            this.buttonNewCompound.Name = "buttonNewCompound";
            this.buttonNewCompound.Size = new System.Drawing.Size(40, 40);
            this.buttonNewCompound.TabIndex = 39;
            this.buttonNewCompound.UseVisualStyleBackColor = true;
            this.buttonNewCompound.Click += new System.EventHandler(this.OnButtonNewCompoundClick);
            // 
            // buttonDeleteCompound
            // 
            this.buttonDeleteCompound.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_delete_compound;
            this.buttonDeleteCompound.Location = new System.Drawing.Point(6, 94);
            this.buttonDeleteCompound.Name = "buttonDeleteCompound";
            this.buttonDeleteCompound.Size = new System.Drawing.Size(40, 40);
            this.buttonDeleteCompound.TabIndex = 40;
            this.buttonDeleteCompound.UseVisualStyleBackColor = true;
            this.buttonDeleteCompound.Click += new System.EventHandler(this.OnButtonDeleteCompoundClick);
            // 
            // buttonDeleteAllCompounds
            // 
            this.buttonDeleteAllCompounds.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_delete_all_compounds;
            this.buttonDeleteAllCompounds.Location = new System.Drawing.Point(6, 311);
            this.buttonDeleteAllCompounds.Name = "buttonDeleteAllCompounds";
            this.buttonDeleteAllCompounds.Size = new System.Drawing.Size(40, 40);
            this.buttonDeleteAllCompounds.TabIndex = 41;
            this.buttonDeleteAllCompounds.UseVisualStyleBackColor = true;
            this.buttonDeleteAllCompounds.Click += new System.EventHandler(this.OnButtonDeleteAllCompoundsClick);
            // 
            // buttonClearAllocation
            // 
            this.buttonClearAllocation.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_clear_compounds;
            this.buttonClearAllocation.Location = new System.Drawing.Point(6, 265);
            this.buttonClearAllocation.Name = "buttonClearAllocation";
            this.buttonClearAllocation.Size = new System.Drawing.Size(40, 40);
            this.buttonClearAllocation.TabIndex = 42;
            this.buttonClearAllocation.UseVisualStyleBackColor = true;
            this.buttonClearAllocation.Click += new System.EventHandler(this.OnButtonClearAllocationClick);
            // 
            // flowLayoutPanelCompoundSelect
            // 
            this.flowLayoutPanelCompoundSelect.AutoScroll = true;
            this.flowLayoutPanelCompoundSelect.BackColor = System.Drawing.Color.White;
            this.flowLayoutPanelCompoundSelect.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.flowLayoutPanelCompoundSelect.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanelCompoundSelect.Location = new System.Drawing.Point(49, 33);
            this.flowLayoutPanelCompoundSelect.Name = "flowLayoutPanelCompoundSelect";
            this.flowLayoutPanelCompoundSelect.Size = new System.Drawing.Size(157, 335);
            this.flowLayoutPanelCompoundSelect.TabIndex = 30;
            // 
            // groupBoxDefaultSeries
            // 
            this.groupBoxDefaultSeries.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxDefaultSeries.Location = new System.Drawing.Point(0, 0);
            this.groupBoxDefaultSeries.Margin = new System.Windows.Forms.Padding(10);
            this.groupBoxDefaultSeries.Name = "groupBoxDefaultSeries";
            this.groupBoxDefaultSeries.Size = new System.Drawing.Size(962, 105);
            this.groupBoxDefaultSeries.TabIndex = 55;
            this.groupBoxDefaultSeries.TabStop = false;
            this.groupBoxDefaultSeries.Text = "Default Series";
            // 
            // panelCompoundAllocation
            // 
            this.panelCompoundAllocation.BackColor = System.Drawing.Color.Transparent;
            this.panelCompoundAllocation.Location = new System.Drawing.Point(-1, 121);
            this.panelCompoundAllocation.Name = "panelCompoundAllocation";
            this.panelCompoundAllocation.Size = new System.Drawing.Size(531, 374);
            this.panelCompoundAllocation.TabIndex = 51;
            // 
            // CompoundSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxCompoundSettings);
            this.Controls.Add(this.groupBoxCompounds);
            this.Controls.Add(this.groupBoxDefaultSeries);
            this.Controls.Add(this.panelCompoundAllocation);
            this.Name = "CompoundSettingsDlg";
            this.Size = new System.Drawing.Size(962, 498);
            this.groupBoxCompoundSettings.ResumeLayout(false);
            this.groupBoxCompoundSettings.PerformLayout();
            this.groupBoxCompounds.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBoxCompoundSettings;
        private System.Windows.Forms.CheckBox checkBoxUseDefaultSeries;
        private System.Windows.Forms.Button buttonEditSeries;
        private System.Windows.Forms.TextBox textBoxCompoundSeries;
        private System.Windows.Forms.Label labelSeries;
        private System.Windows.Forms.TextBox textBoxCompoundNotes;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxCompoundMedium;
        private System.Windows.Forms.TextBox textBoxCompoundName;
        private System.Windows.Forms.TextBox textBoxCompoundID;
        private System.Windows.Forms.Label labelNewCompoundID;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBoxCompounds;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelCompoundSelect;
        private System.Windows.Forms.GroupBox groupBoxDefaultSeries;
        private System.Windows.Forms.Panel panelCompoundAllocation;
        private System.Windows.Forms.Button buttonLoadCompound;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Button buttonSaveCompound;
        private System.Windows.Forms.Button buttonNewCompound;
        private System.Windows.Forms.Button buttonDeleteCompound;
        private System.Windows.Forms.Button buttonDeleteAllCompounds;
        private System.Windows.Forms.Button buttonClearAllocation;
    }
}
