/*
 * Keeps two paths in text boxes, which are filled by typing or through the browse buttons. Every
 * text change checks that both files exist and enables OK only then. OK closes the dialog through
 * its DialogResult, and the caller reads both paths from the text boxes afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// Picks a recording to replay: its raw data file (.mwd) and the settings file (.mws) recorded
    /// with it, which is taken from the same name when it lies beside the data file.
    /// </summary>
    public class LoadReplayerFileDlg : Form
    {
        private Label labelRawData;
        private TextBox textBoxRawData;
        private Button buttonBrowseRawData;
        private Label labelSettings;
        private TextBox textBoxSettings;
        private Button buttonBrowseSettings;
        private Button buttonOK;
        private Button buttonCancel;

        public string RawDataFileName => textBoxRawData.Text;

        public string SettingsFileName => textBoxSettings.Text;

        public LoadReplayerFileDlg()
        {
            InitializeComponent();
            // Both boxes are empty at first, and File.Exists is false for an empty path, so OK
            // starts disabled.
            UpdateOKButton();
        }

        private void OnButtonBrowseRawDataClick(object sender, EventArgs e)
        {
            string fileName = SelectFile("Select raw data file", "Multiwell raw data files (*.mwd)|*.mwd");
            if (fileName != null)
            {
                textBoxRawData.Text = fileName;
                // For example, run1.mwd in a folder becomes run1.mws in the same folder.
                string settingsFile = Path.ChangeExtension(fileName, ".mws");
                // If no such file exists, any settings path already entered is kept.
                if (File.Exists(settingsFile))
                {
                    textBoxSettings.Text = settingsFile;
                }
            }
        }

        private void OnButtonBrowseSettingsClick(object sender, EventArgs e)
        {
            string fileName = SelectFile("Select settings file", "Multiwell settings files (*.mws)|*.mws");
            if (fileName != null)
            {
                textBoxSettings.Text = fileName;
            }
        }

        private static string SelectFile(string title, string filter)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = title;
                dlg.Filter = filter;
                // Null means the user cancelled, and callers then leave their text box unchanged.
                return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : null;
            }
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            UpdateOKButton();
        }

        private void UpdateOKButton()
        {
            // Runs on every text change, including each keystroke, so a partly typed path disables
            // OK until it names an existing file.
            buttonOK.Enabled = File.Exists(RawDataFileName) && File.Exists(SettingsFileName);
        }

        private void InitializeComponent()
        {
            labelRawData = new Label();
            textBoxRawData = new TextBox();
            buttonBrowseRawData = new Button();
            labelSettings = new Label();
            textBoxSettings = new TextBox();
            buttonBrowseSettings = new Button();
            buttonOK = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // labelRawData
            // 
            labelRawData.Location = new Point(12, 15);
            labelRawData.Name = "labelRawData";
            labelRawData.Size = new Size(90, 20);
            labelRawData.Text = "Raw data file:";
            // 
            // textBoxRawData
            // 
            textBoxRawData.Location = new Point(105, 12);
            textBoxRawData.Name = "textBoxRawData";
            textBoxRawData.Size = new Size(360, 20);
            textBoxRawData.TextChanged += OnTextChanged;
            // 
            // buttonBrowseRawData
            // 
            buttonBrowseRawData.Location = new Point(471, 10);
            buttonBrowseRawData.Name = "buttonBrowseRawData";
            buttonBrowseRawData.Size = new Size(30, 23);
            buttonBrowseRawData.Text = "...";
            buttonBrowseRawData.Click += OnButtonBrowseRawDataClick;
            // 
            // labelSettings
            // 
            labelSettings.Location = new Point(12, 45);
            labelSettings.Name = "labelSettings";
            labelSettings.Size = new Size(90, 20);
            labelSettings.Text = "Settings file:";
            // 
            // textBoxSettings
            // 
            textBoxSettings.Location = new Point(105, 42);
            textBoxSettings.Name = "textBoxSettings";
            textBoxSettings.Size = new Size(360, 20);
            textBoxSettings.TextChanged += OnTextChanged;
            // 
            // buttonBrowseSettings
            // 
            buttonBrowseSettings.Location = new Point(471, 40);
            buttonBrowseSettings.Name = "buttonBrowseSettings";
            buttonBrowseSettings.Size = new Size(30, 23);
            buttonBrowseSettings.Text = "...";
            buttonBrowseSettings.Click += OnButtonBrowseSettingsClick;
            // 
            // buttonOK
            // 
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point(345, 78);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(426, 78);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.Text = "Cancel";
            // 
            // LoadReplayerFileDlg
            // 
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(513, 113);
            Controls.Add(labelRawData);
            Controls.Add(textBoxRawData);
            Controls.Add(buttonBrowseRawData);
            Controls.Add(labelSettings);
            Controls.Add(textBoxSettings);
            Controls.Add(buttonBrowseSettings);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoadReplayerFileDlg";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Load Replayer File";
            ResumeLayout(false);
        }
    }
}
