/*
 * Shows check results through the main form's message box. A question is a warning with Yes/No
 * buttons, and an error has a single OK button.
 */
using System.Windows.Forms;
using Branelor.Multiwell.ScreenControls.Interfaces;

namespace Branelor.Multiwell.ScreenControls
{
    public class ResultVisualizer
    {
        private readonly IMultiwellScreen mainForm;

        public ResultVisualizer(IMultiwellScreen mainForm)
        {
            this.mainForm = mainForm;
        }

        public bool ShowQuestion(string caption, string message)
        {
            // Any result other than Yes, including closing the box, counts as false.
            return mainForm.ShowMessageBox(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        public void ShowError(string caption, string message)
        {
            mainForm.ShowMessageBox(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
