/*
 * A fixed dialog that shows text details of the connected liquid handler and four action buttons
 * whose clicks only raise events for the owner to handle. The actions start disabled and are
 * enabled when Populate receives a robot. Populate with null, or ShowRestartState(true) while the
 * server restarts, disables them again. Populate and UpdateRobotDoorState marshal themselves onto
 * the UI thread, so background threads may call them. ShowRestartState does not marshal and must
 * be called on the UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Remote.Opentrons;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// Shows the connected liquid handler (address, versions, servers, run and door state) and
    /// offers to toggle its lights, home it and restart its protocol server. The actions are
    /// handed to the owner through events.
    /// </summary>
    public class RobotInfoDlg : Form
    {
        /// <summary>
        /// All four events carry no data; the receiver acts on the robot it already knows.
        /// </summary>
        public event EventHandler EvtToggleLights;
        public event EventHandler EvtHomeRobot;
        public event EventHandler EvtRestartServer;
        public event EventHandler EvtRefreshServerState;

        private readonly Label labelInfo;
        private readonly Label labelDoor;
        private readonly Label labelRestart;
        private readonly Button buttonLights;
        private readonly Button buttonHome;
        private readonly Button buttonRestart;
        private readonly Button buttonRefresh;

        /// <summary>
        /// The initial door state is shown at once; later changes come through
        /// UpdateRobotDoorState.
        /// </summary>
        public RobotInfoDlg(enDoorState doorState)
        {
            Text = "Liquid Handler Information";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 300);

            // Fixed pixel layout; the 170-pixel info label holds the eight lines that Populate
            // writes.
            labelInfo = new Label { Location = new Point(12, 12), Size = new Size(396, 170), Text = "No liquid handler connected." };
            labelDoor = new Label { Location = new Point(12, 186), Size = new Size(396, 20) };
            // Hidden until ShowRestartState(true).
            labelRestart = new Label { Location = new Point(12, 208), Size = new Size(396, 20), ForeColor = Color.DarkOrange, Text = "Restarting the protocol server...", Visible = false };
            buttonLights = new Button { Text = "Toggle Lights", Location = new Point(12, 236), Size = new Size(95, 28) };
            buttonHome = new Button { Text = "Home Robot", Location = new Point(111, 236), Size = new Size(95, 28) };
            buttonRestart = new Button { Text = "Restart Server", Location = new Point(210, 236), Size = new Size(95, 28) };
            buttonRefresh = new Button { Text = "Refresh", Location = new Point(309, 236), Size = new Size(99, 28) };
            // Its OK DialogResult closes a modal dialog without a click handler; as AcceptButton
            // it also closes on Enter.
            var buttonClose = new Button { Text = "Close", Location = new Point(309, 268), Size = new Size(99, 26), DialogResult = DialogResult.OK };
            buttonLights.Click += (s, e) => EvtToggleLights?.Invoke(this, EventArgs.Empty);
            buttonHome.Click += (s, e) => EvtHomeRobot?.Invoke(this, EventArgs.Empty);
            buttonRestart.Click += (s, e) => EvtRestartServer?.Invoke(this, EventArgs.Empty);
            buttonRefresh.Click += (s, e) => EvtRefreshServerState?.Invoke(this, EventArgs.Empty);
            Controls.AddRange(new Control[] { labelInfo, labelDoor, labelRestart, buttonLights, buttonHome, buttonRestart, buttonRefresh, buttonClose });
            AcceptButton = buttonClose;
            // Actions stay disabled until Populate confirms that a robot is connected.
            SetActionsEnabled(false);
            UpdateRobotDoorState(doorState);
        }

        private void SetActionsEnabled(bool enabled)
        {
            buttonLights.Enabled = enabled;
            buttonHome.Enabled = enabled;
            buttonRestart.Enabled = enabled;
            buttonRefresh.Enabled = enabled;
        }

        public void Populate(RobotCommunicationInfo robot, enProtocolRunState runState)
        {
            if (InvokeRequired)
            {
                // Posted with BeginInvoke, so the call returns before the labels change.
                BeginInvoke(new Action<RobotCommunicationInfo, enProtocolRunState>(Populate), robot, runState);
                return;
            }
            // A null robot replaces any earlier robot's text and disables the actions.
            if (robot == null)
            {
                labelInfo.Text = "No liquid handler connected.";
                SetActionsEnabled(false);
                return;
            }
            // Tab-aligned lines. The address is followed by the port and " (USB)" for USB
            // connections. Each server shows Running or Not Running with its API version, and the
            // run state appears as its enum name.
            labelInfo.Text =
                "Name:\t\t" + robot.Name + Environment.NewLine +
                "Serial Number:\t" + robot.SerialNumber + Environment.NewLine +
                "Address:\t\t" + robot.Address + ":" + robot.Port + (robot.IsUsbConnection ? " (USB)" : string.Empty) + Environment.NewLine +
                "Opentrons API:\t" + robot.OpentronsApiVersion + Environment.NewLine +
                "Control Server:\t" + (robot.BranelorControlServerRunning ? "Running" : "Not Running") + " (API " + robot.BranelorControlApiVersion + ")" + Environment.NewLine +
                "Protocol Server:\t" + (robot.BranelorProtocolServerRunning ? "Running" : "Not Running") + " (API " + robot.BranelorProtocolApiVersion + ")" + Environment.NewLine +
                "Server Files:\t" + robot.BranelorServerFilesVersion + Environment.NewLine +
                "Protocol State:\t" + runState;
            // The actions are enabled whenever a robot is shown, whatever the run state.
            SetActionsEnabled(true);
        }

        /// <summary>
        /// Ending a restart re-enables all actions, even if the last Populate call received null.
        /// </summary>
        public void ShowRestartState(bool restarting)
        {
            labelRestart.Visible = restarting;
            SetActionsEnabled(!restarting);
        }

        public void UpdateRobotDoorState(enDoorState doorState)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<enDoorState>(UpdateRobotDoorState), doorState);
                return;
            }
            // Shows the door state's enum name.
            labelDoor.Text = "Door:\t\t" + doorState;
        }
    }
}
