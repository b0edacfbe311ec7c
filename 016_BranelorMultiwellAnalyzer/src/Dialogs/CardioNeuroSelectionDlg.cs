/*
 * A fixed dialog with two buttons that each close it with OK. The Application property is set by
 * the clicked button.
 */
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;

namespace Branelor.MultiwellAnalyzer.Dialogs
{
    /// <summary>
    /// Asks which application the Analyzer works in. Application stays Undefined when the dialog is
    /// closed without a choice.
    /// </summary>
    public class CardioNeuroSelectionDlg : Form
    {
        public MultiwellSettings.enApplication Application { get; private set; } = MultiwellSettings.enApplication.Undefined;

        public CardioNeuroSelectionDlg()
        {
            Text = "Select Application";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 130);

            Controls.Add(new Label { Text = "Please select the application to analyze:", AutoSize = true, Location = new Point(20, 20) });
            Controls.Add(CreateButton("Cardio", MultiwellSettings.enApplication.Cardio, new Point(20, 60)));
            Controls.Add(CreateButton("Neuro", MultiwellSettings.enApplication.Neuro, new Point(190, 60)));
        }

        private Button CreateButton(string text, MultiwellSettings.enApplication application, Point location)
        {
            // The button's DialogResult closes the modal form with OK, and the Click handler has
            // set Application by the time ShowDialog returns.
            var button = new Button { Text = text, Location = location, Size = new Size(150, 45), DialogResult = DialogResult.OK };
            // The lambda captures this call's application argument, so each button records its own
            // value.
            button.Click += (s, e) => Application = application;
            return button;
        }
    }
}
