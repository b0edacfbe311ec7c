/*
 * Edits the digital output and digital input settings in one window, with the two panels side by
 * side. The constructor lays out both panels and the OK/Cancel row, then loads each panel from its
 * settings object. OK has both panels write back and raises EvtSettingModified. Cancel closes the
 * window without reading either panel.
 */
using System;
using System.Windows.Forms;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Window with the digital output and digital input panels side by side. OK writes both
    /// panels into their settings and reports the change.
    /// </summary>
    public class DigInDigOutSettingsDlg : Form
    {
        private readonly DigitalOut digitalOut;
        private readonly DigitalIn digitalIn;
        /// <summary>
        /// This is the button returned by AddOkCancel. It is kept so that EnableControls can
        /// disable it together with the panels.
        /// </summary>
        private readonly Button buttonOK;

        /// <summary>
        /// Static, so it is shared by all instances: true from Load until the form has closed.
        /// </summary>
        public static bool IsShowing { get; private set; }

        public event EventHandler<EventArgs> EvtSettingModified;

        public DigInDigOutSettingsDlg(DigitalOutSettings digitalOutSettings, DigitalInSettings digitalInSettings)
        {
            StartPosition = FormStartPosition.Manual;
            // The window opens with its top-left corner at the mouse pointer, which only works
            // with a manual start position.
            Location = MousePosition;
            Text = "Digital In/Out Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(520, 260);

            digitalOut = new DigitalOut { Dock = DockStyle.Fill };
            digitalIn = new DigitalIn { Dock = DockStyle.Fill };
            var groupBoxOut = new GroupBox { Text = "Digital Out", Dock = DockStyle.Left, Width = 200 };
            var groupBoxIn = new GroupBox { Text = "Digital In", Dock = DockStyle.Fill };
            groupBoxOut.Controls.Add(digitalOut);
            groupBoxIn.Controls.Add(digitalIn);
            buttonOK = SettingsDlgButtons.AddOkCancel(this, OnButtonOKClick);
            Controls.Add(groupBoxIn);
            Controls.Add(groupBoxOut);
            // Docking is laid out from the back of the z-order forward. Bringing the Fill box to
            // the front makes it take the space left after the bottom button row and the 200-pixel
            // Left box.
            groupBoxIn.BringToFront();

            Load += (s, e) => IsShowing = true;
            FormClosed += (s, e) => IsShowing = false;

            digitalOut.Initialize(digitalOutSettings);
            digitalIn.Initialize(digitalInSettings);
        }

        public void EnableControls(bool enabled)
        {
            digitalOut.EnableControls(enabled);
            digitalIn.EnableControls(enabled);
            // OK is disabled along with the panels, so panels that cannot be edited cannot be read
            // out.
            buttonOK.Enabled = enabled;
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            // Both panels write into their settings before the event is raised, so listeners see
            // the new values.
            digitalOut.ReadOut();
            digitalIn.ReadOut();
            EvtSettingModified?.Invoke(this, EventArgs.Empty);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
