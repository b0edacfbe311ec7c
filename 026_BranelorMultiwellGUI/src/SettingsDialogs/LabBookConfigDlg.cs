using System;
using System.Windows.Forms;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Window around the LabBookSettingsDlg panel. OK writes the panel into the lab book, reports
    /// the change, and reports a new plate ID with the ID as sender.
    /// </summary>
    public class LabBookConfigDlg : Form
    {
        private readonly LabBookSettingsDlg settingsDlg;
        private readonly Settings.LabBook labBook;

        /// <summary>
        /// Static, so it is shared by all instances: true from Load until the form has closed.
        /// </summary>
        public static bool IsShowing { get; private set; }

        public event EventHandler<EventArgs> EvtSettingModified;
        public event EventHandler EvtPlateIdModified;

        public LabBookConfigDlg(Settings.LabBook labBook, bool disableScanner, bool centerDialog)
        {
            this.labBook = labBook;
            if (centerDialog)
            {
                StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                StartPosition = FormStartPosition.Manual;
                Location = MousePosition;
            }
            Text = "Lab Book";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(444, 551);

            settingsDlg = new LabBookSettingsDlg(labBook, disableScanner) { Dock = DockStyle.Fill };
            SettingsDlgButtons.AddOkCancel(this, OnButtonOKClick);
            Controls.Add(settingsDlg);
            settingsDlg.BringToFront();

            Load += (s, e) => IsShowing = true;
            FormClosed += (s, e) =>
            {
                IsShowing = false;
                settingsDlg.OnFormClosed();
            };
        }

        /// <summary>
        /// The third argument is taken for the callers that pass it; the data source type already
        /// tells the panel which fields a replayed file leaves read-only.
        /// </summary>
        public void EnableControls(bool enable, DataSourceSettings.enDataSource experimentType, bool replay = false)
        {
            settingsDlg.EnableControls(enable, experimentType);
        }

        /// <summary>
        /// Shows the plate ID currently in the lab book; may be called from a worker thread.
        /// </summary>
        public void UpdatePlateIdTextBox()
        {
            settingsDlg.SetPlateId(labBook.PlateID);
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            string plateId = labBook.PlateID;
            settingsDlg.ReadOut();
            EvtSettingModified?.Invoke(this, EventArgs.Empty);
            if (labBook.PlateID != plateId)
            {
                EvtPlateIdModified?.Invoke(labBook.PlateID, EventArgs.Empty);
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
