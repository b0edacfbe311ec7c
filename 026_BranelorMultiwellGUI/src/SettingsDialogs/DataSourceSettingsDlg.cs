using System;
using System.Windows.Forms;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Window around the DataSourceConfigDlg panel. OK writes the panel into the settings and
    /// reports it; filter and power-state changes are passed on at once, as the panel raises them.
    /// </summary>
    public class DataSourceSettingsDlg : Form
    {
        private readonly DataSourceConfigDlg configDlg;
        private readonly Button buttonOK;

        /// <summary>
        /// Static, so it is shared by all instances: true from Load until the form has closed.
        /// </summary>
        public static bool IsShowing { get; private set; }

        public event EventHandler<EventArgs> EvtSettingModified;

        public event EventHandler<DataSourceConfigDlg.FilterChangedEventArgs> EvtFilterChanged
        {
            add => configDlg.EvtFilterChanged += value;
            remove => configDlg.EvtFilterChanged -= value;
        }

        public event EventHandler<DataSourceConfigDlg.FilterPermanentEventArgs> EvtMakeFilterPermanent
        {
            add => configDlg.EvtMakeFilterPermanent += value;
            remove => configDlg.EvtMakeFilterPermanent -= value;
        }

        public event EventHandler<bool> EvtMakePowerStateAtStartupPermanent
        {
            add => configDlg.EvtMakePowerStateAtStartupPermanent += value;
            remove => configDlg.EvtMakePowerStateAtStartupPermanent -= value;
        }

        public DataSourceSettingsDlg(DataSourceSettings set, bool headstageLinked, bool powerStateAtStartup)
        {
            // The dialog opens at the mouse pointer, which needs a manual start position.
            StartPosition = FormStartPosition.Manual;
            Location = MousePosition;
            Text = "Data Source Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(436, 404);

            configDlg = new DataSourceConfigDlg { Dock = DockStyle.Fill };
            buttonOK = SettingsDlgButtons.AddOkCancel(this, OnButtonOKClick);
            Controls.Add(configDlg);
            configDlg.BringToFront();

            Load += (s, e) => IsShowing = true;
            FormClosed += (s, e) => IsShowing = false;

            Initialize(set, headstageLinked, powerStateAtStartup);
        }

        public void Initialize(DataSourceSettings set, bool headstageLinked, bool powerStateAtStartup)
        {
            configDlg.Initialize(set, headstageLinked, powerStateAtStartup);
        }

        public void EnableControls(bool samplingRateEnabled, bool filterEnabled)
        {
            configDlg.EnableControls(samplingRateEnabled, filterEnabled);
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            configDlg.ReadOut();
            EvtSettingModified?.Invoke(this, EventArgs.Empty);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
