/*
 * Shows a warning form that inserts the USB speed text from its constructor into a fixed message.
 * It draws a warning icon at the top left and closes on OK, which is also the Enter accept button.
 * A static IsShowing flag is set by the Load handler and cleared by the FormClosed handler, both
 * wired in InitializeComponent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.MultiwellScreen.Dialogs
{
	public class UsbSpeedWarningDlg : Form
	{
		#region Fields ------------------------------------------------------------
		private IContainer components;
		private Button buttonOK;
		private RichTextBox textBoxMessage;
		#endregion Fields

		#region Properties --------------------------------------------------------
		public static bool IsShowing { get; private set; }
		#endregion Properties

		#region Constructor -------------------------------------------------------
		public UsbSpeedWarningDlg(string usbSpeed)
		{
			this.StartPosition = FormStartPosition.CenterParent;
			this.InitializeComponent();
			// The text is inserted verbatim, so "High Speed" gives "...with a High Speed
			// connection and may not work properly!".
			this.textBoxMessage.Text = "The Multiwell device is connected to a USB port with a "
				+ usbSpeed
				+ " connection and may not work properly!"
				+ "\n\nPlease connect it to a USB 3.0 port with SuperSpeed (300 MB/s).";
			// Because the flag is shared, constructing a new instance clears a true value set by
			// any dialog already open.
			IsShowing = false;
		}
		#endregion Constructor

		#region Methods -----------------------------------------------------------
		public void MoveToFront()
		{
			this.TopMost = true;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The icon is drawn at (10, 10), in the margin left of the message box at x = 60.
			e.Graphics.DrawIcon(SystemIcons.Warning, 10, 10);
			base.OnPaint(e);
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

		#region Event Handling ----------------------------------------------------
		private void OnButtonOKClick(object sender, EventArgs e)
		{
			// No DialogResult is set here, so a modal ShowDialog call returns Cancel.
			this.Close();
		}

		private void OnUsbSpeedWarningDlgLoad(object sender, EventArgs e)
		{
			IsShowing = true;
		}

		private void OnUsbSpeedWarningDlgFormClosed(object sender, FormClosedEventArgs e)
		{
			IsShowing = false;
		}
		#endregion Event Handling

		#region Windows Form Designer generated code ------------------------------
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(UsbVendorWarningDlg));
			this.buttonOK = new Button();
			this.textBoxMessage = new RichTextBox();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new Point(169, 98);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new EventHandler(this.OnButtonOKClick);
			// 
			// textBoxMessage
			// 
			this.textBoxMessage.BackColor = SystemColors.Control;
			this.textBoxMessage.BorderStyle = BorderStyle.None;
			this.textBoxMessage.Location = new Point(60, 13);
			this.textBoxMessage.Name = "textBoxMessage";
			this.textBoxMessage.Size = new Size(322, 53);
			this.textBoxMessage.TabIndex = 2;
			this.textBoxMessage.Text = "";
			// 
			// UsbSpeedWarningDlg
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(408, 133);
			this.ControlBox = false;
			this.Controls.Add(this.textBoxMessage);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.Name = "UsbVendorWarningDlg";
			this.Text = "Warning";
			this.FormClosed += new FormClosedEventHandler(this.OnUsbSpeedWarningDlgFormClosed);
			this.Load += new EventHandler(this.OnUsbSpeedWarningDlgLoad);
			this.ResumeLayout(false);
		}
		#endregion Windows Form Designer generated code
	}
}
