/*
 * Turns button clicks into EvtPreparationControl requests and shows what comes back. The host
 * reports run state, door state and a message through SetState, and the final outcome through
 * SetPreparationResult. Both methods may be called from any thread and are moved onto the UI
 * thread. SetState decides which buttons are enabled and raises EvtIsBusy when a run starts or
 * stops. SetPreparationResult sets HasSuccessfullyFinished, which drives CanContinue and
 * EvtCanContinue. The page itself starts nothing; it only sends requests.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// Runs the preparation protocol on the robot: start, pause, resume and abort are handed to the
    /// host; the run state reported by the robot is shown. The page is busy while the protocol runs
    /// and lets the wizard go on once the preparation succeeded.
    /// </summary>
    public class PipetWizardPreparePage : UserControl, IPipetWizardPage
    {
        public enum enPreparationControl
        {
            Start,
            Pause,
            Resume,
            Abort
        }

        public enum enPrepareState
        {
            NotRunning,
            Running,
            Paused,
            Finished,
            Error,
            Cancelled
        }

        public class PreparationControlEventArgs : EventArgs
        {
            public enPreparationControl ControlCommand { get; }

            public PreparationControlEventArgs(enPreparationControl command)
            {
                ControlCommand = command;
            }
        }

        private delegate void DelegateSetState(enPrepareState state, enDoorState doorState, string message);
        private delegate void DelegateSetResult(ResultTuple result);

        public event EventHandler<PreparationControlEventArgs> EvtPreparationControl;
        public event EventHandler<WizardCanContinueEventArgs> EvtCanContinue;
        public event EventHandler<WizardIsBusyEventArgs> EvtIsBusy;

        private bool canContinue;
        private bool isBusy;
        private bool hasSuccessfullyFinished;
        private enDoorState currentDoorState;
        /// <summary>
        /// Kept so the Pause button can tell whether a click means pause or resume.
        /// </summary>
        private enPrepareState state = enPrepareState.NotRunning;

        private readonly Label labelState;
        private readonly Label labelMessage;
        private readonly Label labelResult;
        private readonly Button buttonStart;
        private readonly Button buttonPause;
        private readonly Button buttonAbort;

        public Control Control => this;

        public bool CanContinue
        {
            get { return canContinue; }
            private set
            {
                // Raising only on an actual change keeps the wizard from reacting to repeated
                // identical updates.
                if (canContinue != value)
                {
                    canContinue = value;
                    EvtCanContinue?.Invoke(this, new WizardCanContinueEventArgs(canContinue));
                }
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            private set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    EvtIsBusy?.Invoke(this, new WizardIsBusyEventArgs(isBusy));
                }
            }
        }

        public enDoorState CurrentDoorState
        {
            get { return currentDoorState; }
            set
            {
                // A changed door state re-runs the evaluation, although the result here depends
                // only on HasSuccessfullyFinished.
                if (value != currentDoorState)
                {
                    currentDoorState = value;
                    EvaluateCanContinue();
                }
            }
        }

        public bool HasSuccessfullyFinished
        {
            get { return hasSuccessfullyFinished; }
            set
            {
                if (value != hasSuccessfullyFinished)
                {
                    hasSuccessfullyFinished = value;
                    EvaluateCanContinue();
                }
            }
        }

        public void EvaluateCanContinue()
        {
            // CanContinue follows the last reported result, so a failed result after a success
            // turns it false again.
            CanContinue = HasSuccessfullyFinished;
        }

        public PipetWizardPreparePage()
        {
            // Rows from the top: title 50 px, state 40, message 60, buttons 60, and the result
            // label in whatever height is left.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            var labelTitle = new Label
            {
                Text = "Prepare the dilution series on the liquid handler", Anchor = AnchorStyles.None, AutoSize = true,
                Font = new Font("Microsoft Sans Serif", 14.25F)
            };
            labelState = new Label { Anchor = AnchorStyles.None, AutoSize = true, Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold) };
            // Limits the message to 800 px wide, so long robot messages wrap instead of widening
            // the page.
            labelMessage = new Label { Anchor = AnchorStyles.None, AutoSize = true, MaximumSize = new Size(800, 0) };
            var buttons = new FlowLayoutPanel { Anchor = AnchorStyles.None, AutoSize = true };
            buttonStart = new Button { Text = "Start", Size = new Size(110, 38), Image = Properties.Resources.Multiwell_start_en, ImageAlign = ContentAlignment.MiddleLeft, TextAlign = ContentAlignment.MiddleRight };
            buttonPause = new Button { Text = "Pause", Size = new Size(110, 38), Image = Properties.Resources.Multiwell_pause_en, ImageAlign = ContentAlignment.MiddleLeft, TextAlign = ContentAlignment.MiddleRight };
            buttonAbort = new Button { Text = "Abort", Size = new Size(110, 38), Image = Properties.Resources.Multiwell_stop_en, ImageAlign = ContentAlignment.MiddleLeft, TextAlign = ContentAlignment.MiddleRight };
            buttonStart.Click += (s, e) => Send(enPreparationControl.Start);
            // One button serves both directions: while paused it sends Resume, otherwise Pause,
            // matching the caption SetState gives it.
            buttonPause.Click += (s, e) => Send(state == enPrepareState.Paused ? enPreparationControl.Resume : enPreparationControl.Pause);
            buttonAbort.Click += (s, e) =>
            {
                // Abort is sent only after the user confirms; Cancel sends nothing.
                if (MessageBox.Show("Abort the preparation?", "Abort Preparation", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    Send(enPreparationControl.Abort);
                }
            };
            buttons.Controls.AddRange(new Control[] { buttonStart, buttonPause, buttonAbort });
            labelResult = new Label { Anchor = AnchorStyles.None, AutoSize = true };

            layout.Controls.Add(labelTitle, 0, 0);
            layout.Controls.Add(labelState, 0, 1);
            layout.Controls.Add(labelMessage, 0, 2);
            layout.Controls.Add(buttons, 0, 3);
            layout.Controls.Add(labelResult, 0, 4);
            Controls.Add(layout);
            BackColor = Color.Transparent;
            Size = new Size(1000, 480);
            // With the door Unknown, Start stays disabled until the host reports a closed door.
            SetState(enPrepareState.NotRunning, enDoorState.Unknown, string.Empty);
        }

        private void Send(enPreparationControl command)
        {
            EvtPreparationControl?.Invoke(this, new PreparationControlEventArgs(command));
        }

        /// <summary>
        /// Shows the run state reported by the robot. Starting needs a closed door.
        /// </summary>
        public void SetState(enPrepareState newState, enDoorState doorState, string message)
        {
            if (InvokeRequired)
            {
                // Host callbacks may arrive on another thread; the call is queued to the UI thread
                // and this invocation returns.
                BeginInvoke(new DelegateSetState(SetState), newState, doorState, message);
                return;
            }
            state = newState;
            // The field is written directly, bypassing the CurrentDoorState setter, so this update
            // does not re-run EvaluateCanContinue.
            currentDoorState = doorState;
            // Paused counts as running, so Pause/Resume and Abort stay usable and the page stays
            // busy while a run is suspended.
            bool running = newState == enPrepareState.Running || newState == enPrepareState.Paused;
            labelState.Text = "State: " + newState + (doorState == enDoorState.Open ? " (Door Open)" : string.Empty);
            labelMessage.Text = message ?? string.Empty;
            // Start needs three things: no active run, a state other than Finished, and a closed
            // door. Error or Cancelled with the door closed enables it, so a failed run can be
            // restarted; Finished keeps it off.
            buttonStart.Enabled = !running && newState != enPrepareState.Finished && doorState == enDoorState.Closed;
            buttonPause.Enabled = running;
            buttonPause.Text = newState == enPrepareState.Paused ? "Resume" : "Pause";
            buttonAbort.Enabled = running;
            if (newState == enPrepareState.Running)
            {
                // Clears the previous result when a new run starts, so an old error is not shown
                // next to a live run.
                labelResult.Text = string.Empty;
            }
            // Raises EvtIsBusy only on the change into or out of a running or paused state.
            IsBusy = running;
        }

        public void SetPreparationResult(ResultTuple result)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetResult(SetPreparationResult), result);
                return;
            }
            labelResult.ForeColor = result.IsOK() ? Color.DarkGreen : Color.Red;
            labelResult.Text = result.IsOK() ? "The dilution series has been prepared." : result.Message;
            // Going through the setter updates CanContinue, which raises EvtCanContinue if its
            // value flips.
            HasSuccessfullyFinished = result.IsOK();
        }
    }
}
