/*
 * Shows a USB vendor warning naming the given vendor. A static IsShowing flag is set on Load and
 * cleared on FormClosed, so other code can check whether a warning is open. MoveToFront keeps the
 * dialog on top, and OK closes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.MultiwellScreen.Dialogs
{
	/// <summary>
	/// Warning that the device is on a USB controller of a vendor it may not work with; the sibling
	/// of UsbSpeedWarningDlg, which shares this dialog's icon.
	/// </summary>
	public class UsbVendorWarningDlg : Form
	{
		private Button buttonOK;
		private RichTextBox textBoxMessage;

		/// <summary>
		/// Static, so the flag is shared by every instance; with two dialogs open, closing one
		/// clears it.
		/// </summary>
		public static bool IsShowing { get; private set; }

		public UsbVendorWarningDlg(string usbVendor)
		{
			this.StartPosition = FormStartPosition.CenterParent;
			this.InitializeComponent();
			this.textBoxMessage.Text = "The Multiwell device is connected to a USB controller of "
				+ usbVendor
				+ " and may not work properly!"
				+ "\n\nPlease connect it to a USB 3.0 port of another controller.";
			// This resets the flag at construction, before Load sets it again.
			IsShowing = false;
		}

		public void MoveToFront()
		{
			// TopMost stays set until the form closes.
			this.TopMost = true;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.DrawIcon(SystemIcons.Warning, 10, 10);
			base.OnPaint(e);
		}

		private void OnButtonOKClick(object sender, EventArgs e)
		{
			this.Close();
		}

		private void OnUsbVendorWarningDlgLoad(object sender, EventArgs e)
		{
			IsShowing = true;
		}

		private void OnUsbVendorWarningDlgFormClosed(object sender, FormClosedEventArgs e)
		{
			IsShowing = false;
		}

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
			// UsbVendorWarningDlg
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
			this.FormClosed += new FormClosedEventHandler(this.OnUsbVendorWarningDlgFormClosed);
			this.Load += new EventHandler(this.OnUsbVendorWarningDlgLoad);
			this.ResumeLayout(false);
		}
	}
}
