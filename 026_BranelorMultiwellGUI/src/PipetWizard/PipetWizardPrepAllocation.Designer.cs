namespace Branelor.Multiwell.GUI.PipetWizard
{
    partial class PipetWizardPrepAllocation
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
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonSaveLog = new System.Windows.Forms.Button();
            this.labelPlateAndWell = new System.Windows.Forms.Label();
            this.richTextBoxDetails = new System.Windows.Forms.RichTextBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxMeaPlate = new System.Windows.Forms.GroupBox();
            this.groupBoxCompounds = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanelPlates = new System.Windows.Forms.FlowLayoutPanel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonSavePlates = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 250F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(549, 349);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.labelPlateAndWell, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.richTextBoxDetails, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel5, 0, 2);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(282, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 3;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(244, 343);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // buttonSaveLog
            // 
            this.buttonSaveLog.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonSaveLog.Location = new System.Drawing.Point(3, 3);
            this.buttonSaveLog.Name = "buttonSaveLog";
            this.buttonSaveLog.Size = new System.Drawing.Size(113, 38);
            this.buttonSaveLog.TabIndex = 6;
            this.buttonSaveLog.Text = "Save Plan to File";
            this.toolTip1.SetToolTip(this.buttonSaveLog, "Save plan for Dilution Series preparation to a text file");
            this.buttonSaveLog.UseVisualStyleBackColor = true;
            this.buttonSaveLog.Click += new System.EventHandler(this.OnButtonSaveLogClick);
            // 
            // labelPlateAndWell
            // 
            this.labelPlateAndWell.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelPlateAndWell.AutoSize = true;
            this.labelPlateAndWell.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPlateAndWell.Location = new System.Drawing.Point(59, 15);
            this.labelPlateAndWell.Name = "labelPlateAndWell";
            this.labelPlateAndWell.Size = new System.Drawing.Size(125, 20);
            this.labelPlateAndWell.TabIndex = 0;
            this.labelPlateAndWell.Text = "Plate ID, Well ID";
            this.labelPlateAndWell.Visible = false;
            // 
            // richTextBoxDetails
            // 
            this.richTextBoxDetails.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxDetails.Location = new System.Drawing.Point(3, 53);
            this.richTextBoxDetails.Name = "richTextBoxDetails";
            this.richTextBoxDetails.ReadOnly = true;
            this.richTextBoxDetails.Size = new System.Drawing.Size(238, 237);
            this.richTextBoxDetails.TabIndex = 1;
            this.richTextBoxDetails.Text = "";
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel4, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.groupBox3, 0, 1);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(273, 343);
            this.tableLayoutPanel3.TabIndex = 2;
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel4.Controls.Add(this.groupBoxMeaPlate, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.groupBoxCompounds, 1, 0);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(267, 165);
            this.tableLayoutPanel4.TabIndex = 0;
            // 
            // groupBoxMeaPlate
            // 
            this.groupBoxMeaPlate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxMeaPlate.Location = new System.Drawing.Point(3, 3);
            this.groupBoxMeaPlate.Name = "groupBoxMeaPlate";
            this.groupBoxMeaPlate.Size = new System.Drawing.Size(127, 159);
            this.groupBoxMeaPlate.TabIndex = 0;
            this.groupBoxMeaPlate.TabStop = false;
            this.groupBoxMeaPlate.Text = "MEA Plate";
            // 
            // groupBoxCompounds
            // 
            this.groupBoxCompounds.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxCompounds.Location = new System.Drawing.Point(136, 3);
            this.groupBoxCompounds.Name = "groupBoxCompounds";
            this.groupBoxCompounds.Size = new System.Drawing.Size(128, 159);
            this.groupBoxCompounds.TabIndex = 1;
            this.groupBoxCompounds.TabStop = false;
            this.groupBoxCompounds.Text = "Compounds";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.flowLayoutPanelPlates);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox3.Location = new System.Drawing.Point(3, 174);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(267, 166);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Mix Plates";
            // 
            // flowLayoutPanelPlates
            // 
            this.flowLayoutPanelPlates.AutoScroll = true;
            this.flowLayoutPanelPlates.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelPlates.Location = new System.Drawing.Point(3, 16);
            this.flowLayoutPanelPlates.Name = "flowLayoutPanelPlates";
            this.flowLayoutPanelPlates.Size = new System.Drawing.Size(261, 147);
            this.flowLayoutPanelPlates.TabIndex = 1;
            this.flowLayoutPanelPlates.WrapContents = false;
            this.flowLayoutPanelPlates.SizeChanged += new System.EventHandler(this.OnFlowLayoutPanelPlatesSizeChanged);
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.ColumnCount = 2;
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel5.Controls.Add(this.buttonSavePlates, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.buttonSaveLog, 0, 0);
            this.tableLayoutPanel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel5.Location = new System.Drawing.Point(3, 296);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 1;
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel5.Size = new System.Drawing.Size(238, 44);
            this.tableLayoutPanel5.TabIndex = 2;
            // 
            // buttonSavePlates
            // 
            this.buttonSavePlates.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonSavePlates.Location = new System.Drawing.Point(122, 3);
            this.buttonSavePlates.Name = "buttonSavePlates";
            this.buttonSavePlates.Size = new System.Drawing.Size(113, 38);
            this.buttonSavePlates.TabIndex = 7;
            this.buttonSavePlates.Text = "Save Plates to File";
            this.toolTip1.SetToolTip(this.buttonSavePlates, "Save a graphical overview of the mix plates to a pdf file");
            this.buttonSavePlates.UseVisualStyleBackColor = true;
            this.buttonSavePlates.Click += new System.EventHandler(this.OnButtonSavePlatesClick);
            // 
            // PipetWizardPrepAllocation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "PipetWizardPrepAllocation";
            this.Size = new System.Drawing.Size(549, 349);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.tableLayoutPanel5.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label labelPlateAndWell;
        private System.Windows.Forms.RichTextBox richTextBoxDetails;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelPlates;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.GroupBox groupBoxMeaPlate;
        private System.Windows.Forms.GroupBox groupBoxCompounds;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button buttonSaveLog;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private System.Windows.Forms.Button buttonSavePlates;
    }
}
