/*
 * Shows the message passed to the constructor, with the system error icon painted at the top left,
 * next to the label that starts at x 60. OK sets DialogResult and closes the form. The static
 * IsShowing is set in OnLoad and cleared in OnClosed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// Non-modal error of the recorder, e.g. too little disk space. IsShowing is static, set on load
    /// and cleared on close, so the main window can tell whether one is open.
    /// </summary>
    public class RecorderErrorDlg : Form
    {
        private Label labelMessage;
        private Button buttonOK;

        public static bool IsShowing { get; private set; }

        public RecorderErrorDlg(string errorMsg)
        {
            InitializeComponent();
            labelMessage.Text = errorMsg;
        }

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

        protected override void OnPaint(PaintEventArgs e)
        {
            // The icon is drawn before base.OnPaint, so Paint handlers draw over it.
            e.Graphics.DrawIcon(SystemIcons.Error, 10, 10);
            base.OnPaint(e);
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            // Needed when the dialog is shown non-modally, where setting DialogResult does not
            // close the form.
            Close();
        }

        private void InitializeComponent()
        {
            labelMessage = new Label();
            buttonOK = new Button();
            SuspendLayout();
            // 
            // labelMessage
            // 
            labelMessage.Location = new Point(60, 13);
            labelMessage.Name = "labelMessage";
            labelMessage.Size = new Size(322, 80);
            // 
            // buttonOK
            // 
            buttonOK.Location = new Point(169, 100);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += OnButtonOKClick;
            // 
            // RecorderErrorDlg
            // 
            AcceptButton = buttonOK;
            ClientSize = new Size(408, 135);
            Controls.Add(labelMessage);
            Controls.Add(buttonOK);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "RecorderErrorDlg";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Recorder Error";
            ResumeLayout(false);
        }
    }
}
