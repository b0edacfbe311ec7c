/*
 * Fixed warning dialog that closes with OK; it has no state or logic beyond painting a warning
 * icon.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// Tells the user that a start or stop trigger came while the incubator plate was removed, and
    /// that it was not acted on.
    /// </summary>
    public class TriggerWarningDlg : Form
    {
        private Label labelMessage;
        private Button buttonOK;

        public TriggerWarningDlg()
        {
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The icon is painted in the left margin, which is left free because the label starts
            // at x = 60.
            e.Graphics.DrawIcon(SystemIcons.Warning, 10, 10);
            base.OnPaint(e);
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
            labelMessage.Size = new Size(322, 60);
            labelMessage.Text = "A recording trigger was received while the incubator plate is removed.\n\n"
                              + "The trigger was ignored. Please insert the plate again.";
            // 
            // buttonOK
            // 
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point(169, 85);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            // 
            // TriggerWarningDlg
            // 
            AcceptButton = buttonOK;
            ClientSize = new Size(408, 120);
            Controls.Add(labelMessage);
            Controls.Add(buttonOK);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "TriggerWarningDlg";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Trigger ignored";
            ResumeLayout(false);
        }
    }
}
