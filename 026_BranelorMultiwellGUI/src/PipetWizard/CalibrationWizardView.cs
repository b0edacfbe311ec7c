/*
 * Shared base of the pipette calibration wizard views. A subclass attaches a handler and calls
 * RunSteps, which starts the handler and then, step by step, prepares the next step, lets the
 * subclass show it and awaits the handler's Next. The view is disabled while a step runs and is
 * enabled again when the handler signals an interactive step. OK and Cancel execute the finish and
 * cancel commands of that step. When RequiresClosedDoor is set, the door state decides whether OK
 * and the extra button are enabled and whether a warning follows the step text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet.Calibration;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// The layout that the labware, MEA plate and pipette calibration wizards share with the
    /// <see cref="TipRackCalibrationWizard"/>: title, step text, jog control beside the step picture,
    /// and OK, Cancel and one extra button. The OK and extra buttons act on the current interactive
    /// step of the running handler.
    /// </summary>
    public abstract class CalibrationWizardView : UserControl
    {
        /// <summary>
        /// The leading newline puts the warning on its own line; the text is appended while the
        /// door is not closed and removed again by Replace.
        /// </summary>
        private const string DoorWarning = "\nClose the door for your own safety before continuing.";

        protected readonly Label labelTitle;
        protected readonly Label labelCurrentStepTitle;
        protected readonly PictureBox pictureBoxStepImage;
        protected readonly TableLayoutPanel tableLayoutPanelInner;
        protected readonly Button buttonOK;
        protected readonly Button buttonCancel;
        protected readonly Button buttonExtra;
        protected readonly PipetteJogControl jogControl;
        /// <summary>
        /// Null until AttachHandler runs; the button handlers use null-conditional calls, so clicks
        /// before then do nothing.
        /// </summary>
        protected BaseCalibrationHandler currentHandler;
        /// <summary>
        /// Set by the handler's EvtFinished; RunSteps uses it to tell a finished run from a
        /// cancelled one when Next returns false.
        /// </summary>
        protected bool hasFinished;
        /// <summary>
        /// Unknown counts as not closed in UpdateButtonEnabledState.
        /// </summary>
        private enDoorState currentDoorState = enDoorState.Unknown;

        /// <summary>
        /// Whether OK needs a closed door; the wizards that get no door state leave it false.
        /// </summary>
        protected bool RequiresClosedDoor { get; set; }

        /// <summary>
        /// The setter forwards the state to the jog control and checks the button states again.
        /// </summary>
        public enDoorState CurrentDoorState
        {
            get { return currentDoorState; }
            set
            {
                currentDoorState = value;
                jogControl.CurrentDoorState = value;
                UpdateButtonEnabledState();
            }
        }

        protected CalibrationWizardView()
        {
            // Four rows: title and step text at 50 px each, the jog/picture area filling the rest,
            // and the buttons at 50 px.
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));

            labelTitle = new Label { Anchor = AnchorStyles.None, AutoSize = true, Font = new Font("Microsoft Sans Serif", 14.25F) };
            labelCurrentStepTitle = new Label { Anchor = AnchorStyles.None, AutoSize = true, MaximumSize = new Size(520, 0) };
            pictureBoxStepImage = new PictureBox { Dock = DockStyle.Fill, BackgroundImageLayout = ImageLayout.Zoom };
            jogControl = new PipetteJogControl { Dock = DockStyle.Fill };

            tableLayoutPanelInner = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            // The jog column starts at 0 % so that only the picture shows until
            // ShowJogControl(true).
            tableLayoutPanelInner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 0F));
            tableLayoutPanelInner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanelInner.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanelInner.Controls.Add(jogControl, 0, 0);
            tableLayoutPanelInner.Controls.Add(pictureBoxStepImage, 1, 0);

            var panelButtons = new Panel { Dock = DockStyle.Fill, Size = new Size(533, 44) };
            // The buttons are anchored top-right so they stay at the right edge on resize; the
            // extra button stays hidden until a subclass shows it.
            buttonExtra = new Button { Location = new Point(210, 7), Size = new Size(97, 34), Anchor = AnchorStyles.Top | AnchorStyles.Right, Visible = false };
            buttonCancel = new Button { Text = "Cancel", Location = new Point(313, 7), Size = new Size(97, 34), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            buttonOK = new Button { Text = "OK", Location = new Point(416, 7), Size = new Size(97, 34), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            buttonExtra.Click += (s, e) => OnButtonExtraClick();
            // Does nothing when no handler is attached or no interactive step is waiting.
            buttonCancel.Click += (s, e) => currentHandler?.CurrentInteractiveStep?.CmdCancel.Execute(null);
            buttonOK.Click += (s, e) => currentHandler?.CurrentInteractiveStep?.CmdFinish.Execute(null);
            panelButtons.Controls.AddRange(new Control[] { buttonExtra, buttonCancel, buttonOK });

            table.Controls.Add(labelTitle, 0, 0);
            table.Controls.Add(labelCurrentStepTitle, 0, 1);
            table.Controls.Add(tableLayoutPanelInner, 0, 2);
            table.Controls.Add(panelButtons, 0, 3);

            BackColor = Color.Transparent;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(table);
            Size = new Size(541, 360);
        }

        protected virtual void OnButtonExtraClick()
        {
        }

        /// <summary>
        /// Hooks the handler's events for one calibration run, unhooking the previous handler first.
        /// </summary>
        protected void AttachHandler(BaseCalibrationHandler handler)
        {
            // Unhooks the previous handler so its events no longer reach this view on a later run.
            if (currentHandler != null)
            {
                currentHandler.EvtInteractiveStart -= OnInteractiveStart;
                currentHandler.EvtFinished -= OnHandlerFinished;
            }
            // Reset for each run, so a finish flag from the previous run cannot end this one
            // early.
            hasFinished = false;
            currentHandler = handler;
            currentHandler.EvtInteractiveStart += OnInteractiveStart;
            currentHandler.EvtFinished += OnHandlerFinished;
            Enabled = true;
        }

        private void OnHandlerFinished(object sender, EventArgs e)
        {
            hasFinished = true;
        }

        private void OnInteractiveStart(object sender, EventArgs e)
        {
            SetEnabled(true);
        }

        /// <summary>
        /// Handler events may arrive off the UI thread; BeginInvoke posts the change without
        /// blocking the handler.
        /// </summary>
        private void SetEnabled(bool enabled)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<bool>(SetEnabled), enabled);
                return;
            }
            Enabled = enabled;
        }

        /// <summary>
        /// Starts the attached handler and runs its steps, showing each, until the handler has
        /// finished (OK) or a step is cancelled.
        /// </summary>
        protected async System.Threading.Tasks.Task<ResultTuple> RunSteps(Action showCurrentStep)
        {
            // If Start returns false, the run is reported as cancelled and no step is shown.
            if (!await currentHandler.Start())
            {
                return ResultTuple.CreateFailTuple("Calibration was cancelled!");
            }

            // The loop exits only when Next returns false. It counts as OK only if EvtFinished was
            // raised before that; otherwise it counts as cancelled. E.g. start, position and save
            // each return true, then the final step raises EvtFinished and returns false → OK.
            while (true)
            {
                currentHandler.InitializeNextStep();
                showCurrentStep();
                if (!await ExecuteStep())
                {
                    if (hasFinished)
                    {
                        break;
                    }
                    return ResultTuple.CreateFailTuple("Calibration was cancelled!");
                }
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Runs the current step with the control disabled until the step asks for the user.
        /// </summary>
        protected async System.Threading.Tasks.Task<bool> ExecuteStep()
        {
            // Disabled so clicks cannot act on a step that is not waiting for the user;
            // OnInteractiveStart enables the view again.
            Enabled = false;
            return await currentHandler.Next();
        }

        /// <summary>
        /// Shows the jog control (65/35) or only the picture.
        /// </summary>
        protected void ShowJogControl(bool show)
        {
            // Percent widths: with the jog control 65/35, without it 0/100 for the picture.
            tableLayoutPanelInner.ColumnStyles[0].Width = show ? 65 : 0;
            tableLayoutPanelInner.ColumnStyles[1].Width = show ? 35 : 100;
        }

        protected void UpdateButtonEnabledState()
        {
            // Posted rather than blocking, so it may be called from handler threads.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(UpdateButtonEnabledState));
                return;
            }
            // Without the door requirement the buttons and step text are left untouched.
            if (!RequiresClosedDoor)
            {
                return;
            }
            bool closed = currentDoorState == enDoorState.Closed;
            // The Contains check keeps the warning from being appended twice. A subclass that sets
            // new step text has to call this again so the warning returns.
            if (!closed && !labelCurrentStepTitle.Text.Contains(DoorWarning))
            {
                labelCurrentStepTitle.Text += DoorWarning;
            }
            else if (closed)
            {
                labelCurrentStepTitle.Text = labelCurrentStepTitle.Text.Replace(DoorWarning, "");
            }
            // Only OK and the extra button depend on the door; Cancel stays usable.
            buttonOK.Enabled = closed;
            buttonExtra.Enabled = closed;
        }
    }
}
