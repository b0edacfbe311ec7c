/*
 * Shows a status window while a pipetting robot runs a protocol, and closes it when the run ends.
 * Initialize subscribes to the control's state-changed and dose-finished events and applies the
 * current state. Those events may fire on another thread, so the update, title and close methods
 * re-post themselves to the UI thread with BeginInvoke. An open door swaps the wait image for a
 * warning label and hides the Pause/Resume/Stop row. Button clicks send robot commands on the
 * thread pool. Closing the form removes the event handlers.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.MultiwellScreen.Properties;

namespace Branelor.MultiwellScreen.Dialogs
{
    public class LiquidHandlerDlg : Form
    {
        /// <summary>
        /// The robot control whose events drive this dialog; Initialize replaces it and Disconnect
        /// unsubscribes from it.
        /// </summary>
        private IPipetControl control;
        /// <summary>
        /// This label is not in the designer container, so Dispose disposes it itself. It takes the
        /// wait image's cell in the middle row while the door is open.
        /// </summary>
        private Label doorWarningLabel;
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private PictureBox pictureBoxWait;
        private Label labelTitle;
        private TableLayoutPanel tableLayoutPanelRunningControls;
        private Button buttonCancel;
        private Button buttonResume;
        private Button buttonPause;

        public LiquidHandlerDlg()
        {
            InitializeComponent();

            // Built outside InitializeComponent, so it belongs to no panel until the first
            // door-open state.
            this.doorWarningLabel = new Label();
            this.doorWarningLabel.AutoSize = true;
            this.doorWarningLabel.Text = "Please close robot door before continuing.";
            this.doorWarningLabel.Font = new System.Drawing.Font(this.doorWarningLabel.Font.FontFamily, 12f);
            this.doorWarningLabel.Anchor = AnchorStyles.None;
        }

        public void Initialize(IPipetControl pipetControl)
        {
            // If Initialize is called again, the previous control is unsubscribed first, so it can
            // no longer update or close this dialog.
            if (control != null)
            {
                Disconnect();
            }

            control = pipetControl;

            control.EvtRobotStateChanged += OnRobotStateChanged;
            control.EvtDoseFinished      += OnDoseFinished;

            // If the form has no handle yet, this call does nothing; OnLoad applies the state
            // again once the form loads.
            UpdateForRunState(control.CurrentRunState, control.DoorState);
        }

        public void SetTitle(string title)
        {
            // Callers on other threads get an immediate return, and the text changes later on the
            // UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetTitle(SetTitle), title);
                return;
            }

            labelTitle.Text = title;
        }

        private void Disconnect()
        {
            if (control != null)
            {
                control.EvtRobotStateChanged -= OnRobotStateChanged;
                control.EvtDoseFinished      -= OnDoseFinished;
            }
        }

        //****************************************************************************
        /// <summary>
        /// Pause.
        /// </summary>
        private void OnButtonPauseClick(object sender, EventArgs e)
        {
            // The command runs off the UI thread. The buttons change only when the robot reports a
            // new state through its event, not here.
            Task.Run(() => control.Pause());
        }


        //****************************************************************************
        /// <summary>
        /// Resume.
        /// </summary>
        private void OnButtonResumeClick(object sender, EventArgs e)
        {
            Task.Run(() => control.Resume());
        }


        //****************************************************************************
        /// <summary>
        /// Stop.
        /// </summary>
        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            DialogResult res;

            // DefaultDesktopOnly shows the box on the active desktop rather than as a child of
            // this form.
            res = MessageBox.Show(
                "This will stop the robot and directly continue to the next phase. Are you sure?",
                "Confirm Cancel",
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button1,
                MessageBoxOptions.DefaultDesktopOnly);

            if (res == DialogResult.OK)
            {
                // Only an OK answer sends Stop; Cancel leaves the run untouched.
                Task.Run(() => control.Stop());
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Removing the handlers stops further robot events from reaching a closed form.
            Disconnect();
        }

        private void OnRobotStateChanged(object sender, RobotStateCheck.RobotStateEventArgs e)
        {
            // This may run on the robot's thread; UpdateForRunState marshals to the UI thread.
            UpdateForRunState(e.State.ProtocolRunState, e.State.DoorState);
        }

        private void UpdateForRunState(enProtocolRunState state, enDoorState doorState)
        {
            // Without a handle, InvokeRequired and BeginInvoke cannot be used, so the update is
            // dropped and OnLoad re-applies the current state.
            if(!IsHandleCreated)
            {
                return;
            }

            if (InvokeRequired)
            {
                BeginInvoke(new DelegateUpdate(UpdateForRunState), state, doorState);
                return;
            }

            if (doorState == enDoorState.Open)
            {
                // The Contains checks make the swap run once per change: for Open then Open again,
                // the first call swaps and the second finds no wait image and skips.
                if (tableLayoutPanel1.Controls.Contains(pictureBoxWait))
                {
                    tableLayoutPanel1.Controls.Remove(pictureBoxWait);
                    tableLayoutPanel1.Controls.Add(this.doorWarningLabel, 0, 1);
                }
            }
            else
            {
                if (tableLayoutPanel1.Controls.Contains(doorWarningLabel))
                {
                    tableLayoutPanel1.Controls.Remove(doorWarningLabel);
                    tableLayoutPanel1.Controls.Add(pictureBoxWait, 0, 1);
                }
            }

            // Running enables Pause and disables Resume, and Paused does the opposite; Stop is
            // enabled in both. The button row is hidden in either state unless the door is Closed.
            switch (state)
            {
                case enProtocolRunState.NotRunning:
                case enProtocolRunState.WaitingForUpload:
                case enProtocolRunState.WaitingForStart:
                    tableLayoutPanelRunningControls.Visible = false;
                    break;
                case enProtocolRunState.Running:
                    tableLayoutPanelRunningControls.Visible = (doorState == enDoorState.Closed);
                    buttonPause.Enabled                      = true;
                    buttonPause.Image                        = Resources.Multiwell_pause_en;
                    buttonResume.Enabled                     = false;
                    buttonResume.Image                       = Resources.Multiwell_start_dis;
                    buttonCancel.Enabled                     = true;
                    buttonCancel.Image                       = Resources.Multiwell_stop_en;
                    pictureBoxWait.Visible                   = true;
                    break;
                case enProtocolRunState.Paused:
                    tableLayoutPanelRunningControls.Visible = (doorState == enDoorState.Closed);
                    buttonPause.Enabled                      = false;
                    buttonPause.Image                        = Resources.Multiwell_pause_dis;
                    buttonResume.Enabled                     = true;
                    buttonResume.Image                       = Resources.Multiwell_start_en;
                    buttonCancel.Enabled                     = true;
                    buttonCancel.Image                       = Resources.Multiwell_stop_en;
                    pictureBoxWait.Visible                   = false;
                    break;
                // Terminal states end the dialog's life; the handlers are removed before Close.
                case enProtocolRunState.Finished:
                case enProtocolRunState.Cancelled:
                    DisconnectAndClose();
                    break;
                case enProtocolRunState.Error:
                    // The box blocks until the user dismisses it, and only then does the dialog
                    // close.
                    MessageBox.Show("An error occurred! " + control.CurrentRunMessage,
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.DefaultDesktopOnly);
                    DisconnectAndClose();
                    break;
                default:
                    // Any state not handled above throws on the UI thread.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The dialog closes when dosing finishes, whatever run state was last seen.
        /// </summary>
        private void OnDoseFinished(object sender, EventArgs e)
        {
            DisconnectAndClose();
        }

        public void DisconnectAndClose()
        {
            // Marshals to the UI thread because Close must run on the thread that owns the form.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateClose(DisconnectAndClose));
                return;
            }

            // Disconnect runs again in OnClosed; unsubscribing twice only repeats the removal.
            Disconnect();
            Close();
        }

        private void OnLoad(object sender, EventArgs e)
        {
            // If the form is shown before Initialize, the control is null and the layout stays as
            // designed.
            if (control != null)
            {
                UpdateForRunState(control.CurrentRunState, control.DoorState);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.components?.Dispose();
                // The label is disposed separately because it was never added to components.
                this.doorWarningLabel?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LiquidHandlerDlg));
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.pictureBoxWait = new PictureBox();
            this.labelTitle = new Label();
            this.tableLayoutPanelRunningControls = new TableLayoutPanel();
            this.buttonCancel = new Button();
            this.buttonResume = new Button();
            this.buttonPause = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWait)).BeginInit();
            this.tableLayoutPanelRunningControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.White;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.pictureBoxWait, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelTitle, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanelRunningControls, 0, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(712, 337);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // pictureBoxWait
            // 
            this.pictureBoxWait.Anchor = AnchorStyles.None;
            this.pictureBoxWait.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxWait.Image")));
            this.pictureBoxWait.Location = new System.Drawing.Point(331, 143);
            this.pictureBoxWait.Name = "pictureBoxWait";
            this.pictureBoxWait.Size = new System.Drawing.Size(49, 49);
            this.pictureBoxWait.TabIndex = 4;
            this.pictureBoxWait.TabStop = false;
            // 
            // labelTitle
            // 
            this.labelTitle.Anchor = AnchorStyles.None;
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.Location = new System.Drawing.Point(235, 47);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(242, 24);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Liquid Handling in Progress";
            // 
            // tableLayoutPanelRunningControls
            // 
            this.tableLayoutPanelRunningControls.Anchor = AnchorStyles.None;
            this.tableLayoutPanelRunningControls.ColumnCount = 3;
            this.tableLayoutPanelRunningControls.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanelRunningControls.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanelRunningControls.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanelRunningControls.Controls.Add(this.buttonCancel, 0, 0);
            this.tableLayoutPanelRunningControls.Controls.Add(this.buttonResume, 0, 0);
            this.tableLayoutPanelRunningControls.Controls.Add(this.buttonPause, 0, 0);
            this.tableLayoutPanelRunningControls.Location = new System.Drawing.Point(231, 237);
            this.tableLayoutPanelRunningControls.Name = "tableLayoutPanelRunningControls";
            this.tableLayoutPanelRunningControls.RowCount = 1;
            this.tableLayoutPanelRunningControls.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelRunningControls.Size = new System.Drawing.Size(250, 80);
            this.tableLayoutPanelRunningControls.TabIndex = 2;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.None;
            this.buttonCancel.Location = new System.Drawing.Point(173, 5);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(70, 70);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.OnButtonCancelClick);
            // 
            // buttonResume
            // 
            this.buttonResume.Anchor = AnchorStyles.None;
            this.buttonResume.Enabled = false;
            this.buttonResume.Location = new System.Drawing.Point(89, 5);
            this.buttonResume.Name = "buttonResume";
            this.buttonResume.Size = new System.Drawing.Size(70, 70);
            this.buttonResume.TabIndex = 3;
            this.buttonResume.UseVisualStyleBackColor = true;
            this.buttonResume.Click += new EventHandler(this.OnButtonResumeClick);
            // 
            // buttonPause
            // 
            this.buttonPause.Anchor = AnchorStyles.None;
            this.buttonPause.Location = new System.Drawing.Point(6, 5);
            this.buttonPause.Name = "buttonPause";
            this.buttonPause.Size = new System.Drawing.Size(70, 70);
            this.buttonPause.TabIndex = 2;
            this.buttonPause.UseVisualStyleBackColor = true;
            this.buttonPause.Click += new EventHandler(this.OnButtonPauseClick);
            // 
            // LiquidHandlerDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(712, 337);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LiquidHandlerDlg";
            this.Text = "Liquid Handling";
            this.Load += new EventHandler(this.OnLoad);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWait)).EndInit();
            this.tableLayoutPanelRunningControls.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// These delegate types carry the BeginInvoke calls that marshal to the UI thread.
        /// </summary>
        private delegate void DelegateClose();
        private delegate void DelegateUpdate(enProtocolRunState state, enDoorState doorState);
        private delegate void DelegateSetTitle(string title);
    }
}
