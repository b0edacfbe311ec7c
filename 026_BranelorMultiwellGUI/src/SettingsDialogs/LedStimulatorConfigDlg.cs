using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Window around the LedStimulatorSettingsDlg panel, which edits the given settings in place.
    /// Download first stores the LED well selection in the settings, then asks the owner to
    /// download them; Start and Stop ask the owner to start or stop the stimulator.
    /// </summary>
    public class LedStimulatorConfigDlg : Form
    {
        private readonly LedStimulatorSettingsDlg settingsDlg;
        private readonly Button buttonDownload;

        /// <summary>
        /// Static, so it is shared by all instances: true from Load until the form has closed.
        /// </summary>
        public static bool IsShowing { get; private set; }

        public event EventHandler EvtDownloadStimulusClicked;
        public event EventHandler EvtDownloadStimulusStart;
        public event EventHandler EvtDownloadStimulusStop;

        public event EventHandler EvtSyncOutAutoDetectRequested
        {
            add => settingsDlg.EvtSyncOutAutoDetectRequested += value;
            remove => settingsDlg.EvtSyncOutAutoDetectRequested -= value;
        }

        public LedStimulatorConfigDlg(LedStimulatorSettings settings, List<Compound> compounds, InfoLedStimulator stimulator, bool standalone)
        {
            StartPosition = FormStartPosition.Manual;
            Location = MousePosition;
            Text = "LED Stimulator Settings";
            ClientSize = new System.Drawing.Size(760, 600);

            settingsDlg = new LedStimulatorSettingsDlg(standalone) { Dock = DockStyle.Fill };
            buttonDownload = SettingsDlgButtons.AddOkCancel(this, OnButtonDownloadClick, "Download", "Close");
            var buttonStart = new Button { Text = "Start", Size = buttonDownload.Size, Location = new System.Drawing.Point(6, 5) };
            var buttonStop = new Button { Text = "Stop", Size = buttonDownload.Size, Location = new System.Drawing.Point(105, 5) };
            buttonStart.Click += (s, e) => EvtDownloadStimulusStart?.Invoke(this, EventArgs.Empty);
            buttonStop.Click += (s, e) => EvtDownloadStimulusStop?.Invoke(this, EventArgs.Empty);
            buttonDownload.Parent.Controls.AddRange(new Control[] { buttonStart, buttonStop });
            Controls.Add(settingsDlg);
            settingsDlg.BringToFront();

            Load += (s, e) => IsShowing = true;
            FormClosed += (s, e) => IsShowing = false;

            settingsDlg.Initialize(settings, compounds, stimulator);
        }

        private delegate void DelegateEnable(bool enable);

        /// <summary>
        /// May be called from a worker thread; the call is then posted to the UI thread.
        /// </summary>
        public void EnableControls(bool enable)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateEnable(EnableControls), enable);
                return;
            }
            settingsDlg.EnableControls(enable);
            buttonDownload.Enabled = enable;
        }

        public void EnableAutoSyncControls(bool enable)
        {
            settingsDlg.EnableAutoSyncControls(enable);
        }

        public void SetSyncOutAutoDetectResults(ResultTuple result, Dictionary<int, int> syncOutToDigInAssignment)
        {
            settingsDlg.SetSyncOutAutoDetectResults(result, syncOutToDigInAssignment);
        }

        /// <summary>
        /// Called when the stimulator is lost, possibly from a device thread: tells the user and
        /// closes the dialog on the UI thread.
        /// </summary>
        public void ShowDisconnect()
        {
            BeginInvoke(new MethodInvoker(() =>
            {
                MessageBox.Show(this, "The LED stimulator was disconnected.", "LED Stimulator", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Close();
            }));
        }

        private void OnButtonDownloadClick(object sender, EventArgs e)
        {
            settingsDlg.UpdateLedSelection();
            EvtDownloadStimulusClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
