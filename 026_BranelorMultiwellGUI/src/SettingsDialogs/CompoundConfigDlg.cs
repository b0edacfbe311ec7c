using System;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Window around a compound settings panel: the simple panel when the experiment uses no
    /// dosing protocol, otherwise the full one with dilution series. The panel edits a copy; OK
    /// writes it into the experiment settings and reports the change.
    /// </summary>
    public class CompoundConfigDlg : Form
    {
        private readonly ICompoundSettingsDlg settingsDlg;
        private readonly Button buttonOK;

        public event EventHandler<EventArgs> EvtSettingModified;

        public CompoundConfigDlg(InfoPlate plate, MultiwellSettings settings)
        {
            StartPosition = FormStartPosition.Manual;
            Location = MousePosition;
            Text = "Compound Settings";

            var experiment = settings.ExperimentDefinition.Experiment;
            if (settings.ExperimentDefinition.DosingProtocol == ExperimentDefinitionSettings.enDosingProtocol.None)
            {
                settingsDlg = new CompoundSettingsSimpleDlg(plate, settings.ExperimentSettings, experiment);
            }
            else
            {
                settingsDlg = new CompoundSettingsDlg(plate, settings.ExperimentSettings, experiment);
            }
            ClientSize = new System.Drawing.Size(settingsDlg.Control.Width, settingsDlg.Control.Height + 40);
            settingsDlg.Control.Dock = DockStyle.Fill;
            buttonOK = SettingsDlgButtons.AddOkCancel(this, OnButtonOKClick);
            Controls.Add(settingsDlg.Control);
            settingsDlg.Control.BringToFront();

            FormClosed += (s, e) => settingsDlg.Finish();
        }

        public void EnableControls(bool enable, bool enableCompoundSelect)
        {
            settingsDlg.EnableControls(enable, enableCompoundSelect);
            buttonOK.Enabled = enable;
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            settingsDlg.ReadOut();
            EvtSettingModified?.Invoke(this, EventArgs.Empty);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
