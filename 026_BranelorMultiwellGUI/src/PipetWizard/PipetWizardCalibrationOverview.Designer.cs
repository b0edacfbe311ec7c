namespace Branelor.Multiwell.GUI.PipetWizard {
    partial class PipetWizardCalibrationOverview {
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing ) {
            if( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        private void InitializeComponent() {
            this.tableLayoutPanelOuter = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxPipetteCalibration = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanelPipettes = new System.Windows.Forms.TableLayoutPanel();
            this.panelPipetteCalibrationHelp = new System.Windows.Forms.Panel();
            this.tableLayoutPanelPipetteCalibrationHelp = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBoxPipetteCalibration = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanelOuter.SuspendLayout();
            this.groupBoxPipetteCalibration.SuspendLayout();
            this.panelPipetteCalibrationHelp.SuspendLayout();
            this.tableLayoutPanelPipetteCalibrationHelp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPipetteCalibration)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanelOuter
            // 
            this.tableLayoutPanelOuter.ColumnCount = 1;
            this.tableLayoutPanelOuter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelOuter.Controls.Add(this.groupBoxPipetteCalibration, 0, 0);
            this.tableLayoutPanelOuter.Controls.Add(this.panelPipetteCalibrationHelp, 0, 1);
            this.tableLayoutPanelOuter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelOuter.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelOuter.Name = "tableLayoutPanelOuter";
            this.tableLayoutPanelOuter.RowCount = 2;
            this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelOuter.Size = new System.Drawing.Size(500, 387);
            this.tableLayoutPanelOuter.TabIndex = 0;
            // 
            // groupBoxPipetteCalibration
            // 
            this.groupBoxPipetteCalibration.Controls.Add(this.tableLayoutPanelPipettes);
            this.groupBoxPipetteCalibration.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxPipetteCalibration.Location = new System.Drawing.Point( 3, 3 );
            this.groupBoxPipetteCalibration.Name = "groupBoxPipetteCalibration";
            this.groupBoxPipetteCalibration.Size = new System.Drawing.Size( 494, 144 );
            this.groupBoxPipetteCalibration.TabIndex = 0;
            this.groupBoxPipetteCalibration.TabStop = false;
            this.groupBoxPipetteCalibration.Text = "Pipette Calibration";
            // 
            // tableLayoutPanelPipettes
            // 
            this.tableLayoutPanelPipettes.ColumnCount = 1;
            this.tableLayoutPanelPipettes.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelPipettes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelPipettes.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanelPipettes.Name = "tableLayoutPanelPipettes";
            this.tableLayoutPanelPipettes.RowCount = 2;
            this.tableLayoutPanelPipettes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelPipettes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelPipettes.Size = new System.Drawing.Size( 488, 125 );
            this.tableLayoutPanelPipettes.TabIndex = 0;
            // 
            // panelPipetteCalibrationHelp
            // 
            this.panelPipetteCalibrationHelp.Controls.Add(this.tableLayoutPanelPipetteCalibrationHelp);
            this.panelPipetteCalibrationHelp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPipetteCalibrationHelp.Location = new System.Drawing.Point(3, 153);
            this.panelPipetteCalibrationHelp.Name = "panelPipetteCalibrationHelp";
            this.panelPipetteCalibrationHelp.Size = new System.Drawing.Size(494, 231);
            this.panelPipetteCalibrationHelp.TabIndex = 1;
            // 
            // tableLayoutPanelPipetteCalibrationHelp
            // 
            this.tableLayoutPanelPipetteCalibrationHelp.ColumnCount = 1;
            this.tableLayoutPanelPipetteCalibrationHelp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelPipetteCalibrationHelp.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanelPipetteCalibrationHelp.Controls.Add(this.pictureBoxPipetteCalibration, 0, 0);
            this.tableLayoutPanelPipetteCalibrationHelp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelPipetteCalibrationHelp.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelPipetteCalibrationHelp.Name = "tableLayoutPanelPipetteCalibrationHelp";
            this.tableLayoutPanelPipetteCalibrationHelp.RowCount = 2;
            this.tableLayoutPanelPipetteCalibrationHelp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.tableLayoutPanelPipetteCalibrationHelp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanelPipetteCalibrationHelp.Size = new System.Drawing.Size(494, 231);
            this.tableLayoutPanelPipetteCalibrationHelp.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(11, 160);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(471, 48);
            this.label1.TabIndex = 0;
            this.label1.Text = "Make sure to remove the trash lid and all other labware from the robot before pip" +
    "ette calibration!";
            // 
            // pictureBoxPipetteCalibration
            // 
            this.pictureBoxPipetteCalibration.BackgroundImage = global::Branelor.Multiwell.GUI.Properties.Resources.remove_trash;
            this.pictureBoxPipetteCalibration.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pictureBoxPipetteCalibration.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBoxPipetteCalibration.Location = new System.Drawing.Point(3, 3);
            this.pictureBoxPipetteCalibration.Name = "pictureBoxPipetteCalibration";
            this.pictureBoxPipetteCalibration.Size = new System.Drawing.Size(488, 132);
            this.pictureBoxPipetteCalibration.TabIndex = 1;
            this.pictureBoxPipetteCalibration.TabStop = false;
            // 
            // PipetWizardCalibrationOverview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.tableLayoutPanelOuter);
            this.Name = "PipetWizardCalibrationOverview";
            this.Size = new System.Drawing.Size(500, 387);
            this.tableLayoutPanelOuter.ResumeLayout(false);
            this.groupBoxPipetteCalibration.ResumeLayout(false);
            this.panelPipetteCalibrationHelp.ResumeLayout(false);
            this.tableLayoutPanelPipetteCalibrationHelp.ResumeLayout(false);
            this.tableLayoutPanelPipetteCalibrationHelp.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPipetteCalibration)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOuter;
        private System.Windows.Forms.GroupBox groupBoxPipetteCalibration;
        private System.Windows.Forms.Panel panelPipetteCalibrationHelp;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelPipetteCalibrationHelp;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBoxPipetteCalibration;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelPipettes;
    }
}
