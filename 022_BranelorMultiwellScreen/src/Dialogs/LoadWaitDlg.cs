using System.Drawing;
using System.Windows.Forms;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// Shown while the main window sets up its controls: a progress bar with the percentage and
    /// the text of the current step.
    /// </summary>
    public class LoadWaitDlg : Form
    {
        private Label labelStep;
        private ProgressBar progressBar;

        public LoadWaitDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The caller blocks the UI thread between steps, so the dialog is repainted here.
        /// </summary>
        public void SetStep(int percent, string text)
        {
            progressBar.Value = percent;
            labelStep.Text = text;
            Refresh();
        }

        private void InitializeComponent()
        {
            labelStep = new Label();
            progressBar = new ProgressBar();
            SuspendLayout();
            // 
            // labelStep
            // 
            labelStep.Location = new Point(12, 15);
            labelStep.Name = "labelStep";
            labelStep.Size = new Size(376, 20);
            labelStep.Text = "Loading...";
            // 
            // progressBar
            // 
            progressBar.Location = new Point(12, 42);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(376, 23);
            // 
            // LoadWaitDlg
            // 
            ClientSize = new Size(400, 80);
            ControlBox = false;
            Controls.Add(labelStep);
            Controls.Add(progressBar);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "LoadWaitDlg";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = Application.ProductName;
            ResumeLayout(false);
        }
    }
}
