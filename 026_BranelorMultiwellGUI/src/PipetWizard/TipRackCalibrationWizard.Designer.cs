using System.Drawing;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    public partial class TipRackCalibrationWizard
    {
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            tableLayoutPanel = new TableLayoutPanel();
            labelCurrentStepTitle = new Label();
            labelTitle = new Label();
            pictureBoxStepImage = new PictureBox();
            panel1 = new Panel();
            buttonRedoPositioning = new Button();
            buttonCancel = new Button();
            buttonOK = new Button();
            toolTip1 = new ToolTip(components);
            tableLayoutPanelInner = new TableLayoutPanel();
            tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBoxStepImage).BeginInit();
            panel1.SuspendLayout();
            tableLayoutPanelInner.SuspendLayout();
            SuspendLayout();
            //
            // tableLayoutPanel
            //
            tableLayoutPanel.ColumnCount = 1;
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel.Controls.Add(labelTitle, 0, 0);
            tableLayoutPanel.Controls.Add(panel1, 0, 3);
            tableLayoutPanel.Controls.Add(labelCurrentStepTitle, 0, 1);
            tableLayoutPanel.Controls.Add(tableLayoutPanelInner, 0, 2);
            tableLayoutPanel.Dock = DockStyle.Fill;
            tableLayoutPanel.Location = new Point(0, 0);
            tableLayoutPanel.Name = "tableLayoutPanel";
            tableLayoutPanel.RowCount = 4;
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tableLayoutPanel.Size = new Size(541, 360);
            tableLayoutPanel.TabIndex = 1;
            //
            // labelCurrentStepTitle
            //
            labelCurrentStepTitle.Anchor = AnchorStyles.None;
            labelCurrentStepTitle.AutoSize = true;
            labelCurrentStepTitle.Location = new Point(207, 68);
            labelCurrentStepTitle.Name = "labelCurrentStepTitle";
            labelCurrentStepTitle.Size = new Size(127, 13);
            labelCurrentStepTitle.TabIndex = 1;
            labelCurrentStepTitle.Text = "Current Calibration Step...";
            //
            // labelTitle
            //
            labelTitle.Anchor = AnchorStyles.None;
            labelTitle.AutoSize = true;
            labelTitle.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            labelTitle.Location = new Point(161, 13);
            labelTitle.Name = "labelTitle";
            labelTitle.Size = new Size(218, 24);
            labelTitle.TabIndex = 0;
            labelTitle.Text = "Calibrating Labware XYZ";
            //
            // pictureBoxStepImage
            //
            pictureBoxStepImage.BackgroundImageLayout = ImageLayout.Zoom;
            pictureBoxStepImage.Dock = DockStyle.Fill;
            pictureBoxStepImage.Location = new Point(3, 3);
            pictureBoxStepImage.Name = "pictureBoxStepImage";
            pictureBoxStepImage.Size = new Size(529, 198);
            pictureBoxStepImage.TabIndex = 2;
            pictureBoxStepImage.TabStop = false;
            //
            // panel1
            //
            panel1.Controls.Add(buttonRedoPositioning);
            panel1.Controls.Add(buttonCancel);
            panel1.Controls.Add(buttonOK);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new Point(3, 313);
            panel1.Name = "panel1";
            panel1.Size = new Size(535, 44);
            panel1.TabIndex = 3;
            //
            // buttonRedoPositioning
            //
            buttonRedoPositioning.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonRedoPositioning.Location = new Point(210, 7);
            buttonRedoPositioning.Name = "buttonRedoPositioning";
            buttonRedoPositioning.Size = new Size(97, 34);
            buttonRedoPositioning.TabIndex = 2;
            buttonRedoPositioning.Text = "Redo Positioning";
            toolTip1.SetToolTip(buttonRedoPositioning, "Redo the positioning of the pipette on the labware");
            buttonRedoPositioning.UseVisualStyleBackColor = true;
            buttonRedoPositioning.Visible = false;
            buttonRedoPositioning.Click += new System.EventHandler(OnButtonRedoPositioningClick);
            //
            // buttonCancel
            //
            buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonCancel.Location = new Point(313, 7);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(97, 34);
            buttonCancel.TabIndex = 1;
            buttonCancel.Text = "Cancel";
            toolTip1.SetToolTip(buttonCancel, "Cancel the calibration");
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += new System.EventHandler(OnButtonCancelClick);
            //
            // buttonOK
            //
            buttonOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonOK.Location = new Point(416, 7);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(97, 34);
            buttonOK.TabIndex = 0;
            buttonOK.Text = "OK";
            toolTip1.SetToolTip(buttonOK, "Proceed to the next step");
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += new System.EventHandler(OnButtonOKClick);
            //
            // tableLayoutPanelInner
            //
            tableLayoutPanelInner.ColumnCount = 2;
            tableLayoutPanelInner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 0F));
            tableLayoutPanelInner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanelInner.Controls.Add(pictureBoxStepImage, 1, 0);
            tableLayoutPanelInner.Dock = DockStyle.Fill;
            tableLayoutPanelInner.Location = new Point(3, 103);
            tableLayoutPanelInner.Name = "tableLayoutPanelInner";
            tableLayoutPanelInner.RowCount = 1;
            tableLayoutPanelInner.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanelInner.Size = new Size(535, 204);
            tableLayoutPanelInner.TabIndex = 4;
            //
            // TipRackCalibrationWizard
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Transparent;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(tableLayoutPanel);
            Name = "TipRackCalibrationWizard";
            Size = new Size(541, 360);
            tableLayoutPanel.ResumeLayout(false);
            tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBoxStepImage).EndInit();
            panel1.ResumeLayout(false);
            tableLayoutPanelInner.ResumeLayout(false);
            ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel;
        private Label labelCurrentStepTitle;
        private Label labelTitle;
        private PictureBox pictureBoxStepImage;
        private Panel panel1;
        private Button buttonCancel;
        private Button buttonOK;
        private Button buttonRedoPositioning;
        private ToolTip toolTip1;
        private TableLayoutPanel tableLayoutPanelInner;
    }
}
