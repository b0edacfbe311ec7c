/*
 * Shows a fixed-size modal form, with no control box, that reports that the plate type could not
 * be identified. An error icon is painted onto the warning panel. The select-plate-type button
 * closes the form with Retry, and OK closes it with Cancel. A static IsShowing flag is set on load
 * and cleared on close so other code can check whether the dialog is open. MoveToFront makes the
 * dialog topmost.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Branelor.MultiwellScreen.Dialogs
{
	public class UnidentifiedPlateDlg : Form
	{
		#region Fields ------------------------------------------------------
		private IContainer components;
		private TableLayoutPanel tableLayoutPanel1;
		private Panel panelButtons;
		private Panel panelWarning;
		private RichTextBox richTextBoxWarning;
		private Button buttonSelectType;
		private Button buttonOK;
		private RichTextBox richTextBox2;
		#endregion Fields

		#region Properties --------------------------------------------------
		/// <summary>
		/// The flag is static, so every instance shares it; it reflects the most recent load or
		/// close, not a count of open dialogs.
		/// </summary>
		public static bool IsShowing { get; private set; }
		#endregion Properties

		#region Constructor -------------------------------------------------
		public UnidentifiedPlateDlg()
		{
			this.StartPosition = FormStartPosition.CenterParent;

			InitializeComponent();

			// This is hooked up after InitializeComponent because panelWarning only exists once
			// that call has created it.
			this.panelWarning.Paint += this.OnPanelPaint;
		}

		private void OnPanelPaint(object sender, PaintEventArgs e)
		{
			// The offset (50, 35) is relative to the panel and puts the icon just left of the
			// headline text, which starts at x = 93.
			e.Graphics.DrawIcon(SystemIcons.Error, 50, 35);
		}
		#endregion Constructor

		#region Event handlers ----------------------------------------------
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			IsShowing = true;
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			IsShowing = false;
		}

		private void OnButtonSelectPlateTypeClick(object sender, EventArgs e)
		{
			// Retry is what the caller receives for the select-type choice, while the OK button
			// below maps to Cancel.
			this.DialogResult = DialogResult.Retry;
			this.Close();
		}

		private void OnButtonOKClick(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
		#endregion Event handlers

		#region Methods -----------------------------------------------------
		public void MoveToFront()
		{
			// Nothing here resets TopMost, so it stays set for the rest of the dialog's life.
			this.TopMost = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion Methods

		#region Windows Form Designer generated code ------------------------
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(UnidentifiedPlateDlg));
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.panelButtons = new Panel();
			this.buttonSelectType = new Button();
			this.buttonOK = new Button();
			this.panelWarning = new Panel();
			this.richTextBox2 = new RichTextBox();
			this.richTextBoxWarning = new RichTextBox();
			this.tableLayoutPanel1.SuspendLayout();
			this.panelButtons.SuspendLayout();
			this.panelWarning.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.BackColor = Color.White;
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.panelButtons, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.panelWarning, 0, 0);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
			this.tableLayoutPanel1.Size = new Size(437, 202);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// panelButtons
			// 
			this.panelButtons.BackColor = Color.White;
			this.panelButtons.Controls.Add(this.buttonSelectType);
			this.panelButtons.Controls.Add(this.buttonOK);
			this.panelButtons.Dock = DockStyle.Fill;
			this.panelButtons.Location = new Point(3, 155);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new Size(431, 44);
			this.panelButtons.TabIndex = 0;
			// 
			// buttonSelectType
			// 
			this.buttonSelectType.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonSelectType.Location = new Point(203, 3);
			this.buttonSelectType.Name = "buttonSelectType";
			this.buttonSelectType.Size = new Size(113, 38);
			this.buttonSelectType.TabIndex = 4;
			this.buttonSelectType.Text = "Select Plate Type...";
			this.buttonSelectType.UseVisualStyleBackColor = true;
			this.buttonSelectType.Click += new EventHandler(this.OnButtonSelectPlateTypeClick);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonOK.Location = new Point(322, 3);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new Size(100, 38);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new EventHandler(this.OnButtonOKClick);
			// 
			// panelWarning
			// 
			this.panelWarning.BackColor = Color.White;
			this.panelWarning.Controls.Add(this.richTextBox2);
			this.panelWarning.Controls.Add(this.richTextBoxWarning);
			this.panelWarning.Dock = DockStyle.Fill;
			this.panelWarning.Location = new Point(3, 3);
			this.panelWarning.Name = "panelWarning";
			this.panelWarning.Size = new Size(431, 146);
			this.panelWarning.TabIndex = 1;
			// 
			// richTextBox2
			// 
			this.richTextBox2.BackColor = Color.White;
			this.richTextBox2.BorderStyle = BorderStyle.None;
			this.richTextBox2.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.richTextBox2.Location = new Point(93, 43);
			this.richTextBox2.Name = "richTextBox2";
			this.richTextBox2.Size = new Size(244, 20);
			this.richTextBox2.TabIndex = 1;
			this.richTextBox2.Text = "The plate type could not be identified!";
			// 
			// richTextBoxWarning
			// 
			this.richTextBoxWarning.BackColor = Color.White;
			this.richTextBoxWarning.BorderStyle = BorderStyle.None;
			this.richTextBoxWarning.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.richTextBoxWarning.Location = new Point(28, 95);
			this.richTextBoxWarning.Name = "richTextBoxWarning";
			this.richTextBoxWarning.Size = new Size(400, 44);
			this.richTextBoxWarning.TabIndex = 0;
			this.richTextBoxWarning.Text = "Please make sure that the plate has been inserted properly and\nthat the contacts between the plate and the device are clean.";
			// 
			// UnidentifiedPlateDlg
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(437, 202);
			this.ControlBox = false;
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.Name = "UnidentifiedPlateDlg";
			this.Text = "Plate identification failed!";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.panelButtons.ResumeLayout(false);
			this.panelWarning.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion Windows Form Designer generated code
	}
}
