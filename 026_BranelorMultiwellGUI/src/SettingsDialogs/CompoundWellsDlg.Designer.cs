using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
  partial class CompoundWellsDlg
  {
    private IContainer components;
    private TableLayoutPanel tableLayoutPanel1;
    private Panel panelButtons;
    private Panel panelWells;
    private Panel panelLabel;
    private Label labelTitle;
    private Button buttonNext;
    private Button buttonCancel;

    private void InitializeComponent()
    {
      var resources = new ComponentResourceManager(typeof(CompoundWellsDlg));
      this.tableLayoutPanel1 = new TableLayoutPanel();
      this.panelButtons = new Panel();
      this.buttonNext = new Button();
      this.buttonCancel = new Button();
      this.panelWells = new Panel();
      this.panelLabel = new Panel();
      this.labelTitle = new Label();
      this.tableLayoutPanel1.SuspendLayout();
      this.panelButtons.SuspendLayout();
      this.panelLabel.SuspendLayout();
      this.SuspendLayout();

      // tableLayoutPanel1
      this.tableLayoutPanel1.ColumnCount = 1;
      this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      this.tableLayoutPanel1.Controls.Add(this.panelButtons, 0, 2);
      this.tableLayoutPanel1.Controls.Add(this.panelWells, 0, 1);
      this.tableLayoutPanel1.Controls.Add(this.panelLabel, 0, 0);
      this.tableLayoutPanel1.Dock = DockStyle.Fill;
      this.tableLayoutPanel1.Location = new Point(0, 0);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 3;
      this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
      this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
      this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
      this.tableLayoutPanel1.Size = new Size(468, 408);
      this.tableLayoutPanel1.TabIndex = 0;

      // panelButtons
      this.panelButtons.Controls.Add(this.buttonNext);
      this.panelButtons.Controls.Add(this.buttonCancel);
      this.panelButtons.Dock = DockStyle.Fill;
      this.panelButtons.Location = new Point(3, 361);
      this.panelButtons.Name = "panelButtons";
      this.panelButtons.Size = new Size(462, 44);
      this.panelButtons.TabIndex = 0;

      // buttonNext
      this.buttonNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.buttonNext.Enabled = false;
      this.buttonNext.Location = new Point(264, 3);
      this.buttonNext.Name = "buttonNext";
      this.buttonNext.Size = new Size(93, 38);
      this.buttonNext.TabIndex = 13;
      this.buttonNext.Text = "Next";
      this.buttonNext.UseVisualStyleBackColor = true;
      this.buttonNext.Click += OnButtonNextClick;

      // buttonCancel
      this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.buttonCancel.DialogResult = DialogResult.Cancel;
      this.buttonCancel.Location = new Point(363, 3);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new Size(93, 38);
      this.buttonCancel.TabIndex = 14;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += OnButtonCancelClick;

      // panelWells
      this.panelWells.BackgroundImageLayout = ImageLayout.Center;
      this.panelWells.Dock = DockStyle.Fill;
      this.panelWells.Location = new Point(3, 33);
      this.panelWells.Name = "panelWells";
      this.panelWells.Size = new Size(462, 322);
      this.panelWells.TabIndex = 1;

      // panelLabel
      this.panelLabel.Controls.Add(this.labelTitle);
      this.panelLabel.Dock = DockStyle.Fill;
      this.panelLabel.Location = new Point(3, 3);
      this.panelLabel.Name = "panelLabel";
      this.panelLabel.Size = new Size(462, 24);
      this.panelLabel.TabIndex = 2;

      // labelTitle
      this.labelTitle.AutoSize = true;
      this.labelTitle.Location = new Point(86, 6);
      this.labelTitle.Name = "labelTitle";
      this.labelTitle.Size = new Size(308, 13);
      this.labelTitle.TabIndex = 0;
      this.labelTitle.Text = "Assign wells to the compound per mouse click or drag and drop.";

      // CompoundWellsDlg
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(468, 408);
      this.ControlBox = false;
      this.Controls.Add(this.tableLayoutPanel1);
      this.FormBorderStyle = FormBorderStyle.FixedSingle;
      this.Icon = (Icon)resources.GetObject("$this.Icon");
      this.Name = "CompoundWellsDlg";
      this.Text = "Assign Wells";
      this.Load += OnCompoundWellsDlgLoad;
      this.tableLayoutPanel1.ResumeLayout(false);
      this.panelButtons.ResumeLayout(false);
      this.panelLabel.ResumeLayout(false);
      this.panelLabel.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
