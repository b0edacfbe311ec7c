/*
 * A user control that walks the operator through tip rack calibration by driving a
 * TipRackCalibrationHandler one step at a time. Calibrate loops over the handler's steps,
 * refreshing the instruction text, picture and layout for each one, then awaits the handler's
 * Next. The OK, Cancel and Redo buttons finish or cancel the handler's current interactive step,
 * which lets that awaited call return. The loop reads the redoPositioning and hasFinished flags,
 * which the buttons and handler events set. The door state gates the OK and Redo buttons and adds
 * a safety warning.
 */
using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    public partial class TipRackCalibrationWizard : UserControl
    {
        /// <summary>
        /// The jog control is added after InitializeComponent because it goes into
        /// tableLayoutPanelInner. Its column 0 starts at 0 percent width, so it stays hidden until
        /// the PositionOnLabware step widens that column.
        /// </summary>
        public TipRackCalibrationWizard()
        {
            InitializeComponent();

            jogControl = new PipetteJogControl();
            jogControl.CurrentDoorState = currentDoorState;
            jogControl.Dock = DockStyle.Fill;
            tableLayoutPanelInner.Controls.Add(jogControl, 0, 0);
        }

        /// <summary>
        /// Setting the door state passes it to the jog control and refreshes the buttons and
        /// warning text right away.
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

        /// <summary>
        /// Marshals itself onto the UI thread with Invoke when called from another thread. The
        /// Contains checks make the warning appear at most once, even when a not-closed state is
        /// set repeatedly, and remove it once the door closes. OK and Redo are enabled only for
        /// Closed, so Unknown also blocks them; Cancel is never disabled here.
        /// </summary>
        private void UpdateButtonEnabledState()
        {
            if (InvokeRequired)
            {
                Invoke(new UpdateButtonEnabledStateDelegate(UpdateButtonEnabledState));
            }
            else
            {
                if (currentDoorState != enDoorState.Closed)
                {
                    if (!labelCurrentStepTitle.Text.Contains("\nClose the door for your own safety before continuing."))
                    {
                        labelCurrentStepTitle.Text += "\nClose the door for your own safety before continuing.";
                    }
                }
                else
                {
                    if (labelCurrentStepTitle.Text.Contains("\nClose the door for your own safety before continuing."))
                    {
                        labelCurrentStepTitle.Text = labelCurrentStepTitle.Text.Replace("\nClose the door for your own safety before continuing.", "");
                    }
                }

                buttonOK.Enabled = currentDoorState == enDoorState.Closed;
                buttonRedoPositioning.Enabled = currentDoorState == enDoorState.Closed;
            }
        }

        /// <summary>
        /// If the control is reused, the old handler's events are detached first so they can't
        /// re-enable this control or flag the new run as finished. hasFinished is cleared at the
        /// same time.
        /// </summary>
        public async Task<ResultTuple> Calibrate(TipRackCalibrationHandler handler, InfoSlotCalibration calibration, bool is24WellReady)
        {
            if (this.handler != null)
            {
                hasFinished = false;
                this.handler.EvtInteractiveStart -= OnInteractiveStart;
                this.handler.EvtFinished -= OnHandlerFinished;
            }

            this.handler = handler;

            this.handler.EvtInteractiveStart += OnInteractiveStart;
            this.handler.EvtFinished += OnHandlerFinished;

            // Start
            jogControl.Initialize(handler.JogToLabware);
            // Must be assigned before the Start step's UI update below, which picks the
            // multi-channel image from this flag.
            this.is24WellReady = is24WellReady;
            UpdateUIForNextStep(LabwareCalibrationStep.enLabwareCalibrationStep.Start);
            labelTitle.Text = "Calibrating " + calibration.Labware.Name + " in Slot " + calibration.Slot;
            Enabled = true;
            // The start confirmation is finished in code here, not through the OK button, before
            // the handler is started.
            handler.ConfirmStart.CmdFinish.Execute(null);

            if (!await handler.Start())
            {
                return ResultTuple.CreateFailTuple("Starting the calibration handler failed!");
            }

            // The only normal exit is a false result from Next after EvtFinished has set
            // hasFinished. A false result at PickUpTip after Redo was clicked goes on to the
            // handler's next step. Any other false result counts as a cancellation.
            while (true)
            {
                // Cleared at the start of each step, so a Redo click affects only the step during
                // which it was made.
                redoPositioning = false;

                handler.InitializeNextStep();
                UpdateUIForNextStep(handler.CurrentStepType);

                // ExecuteStep disables the control. OnInteractiveStart enables it again when the
                // handler needs user input.
                if (!await ExecuteStep())
                {
                    if (hasFinished)
                    {
                        break;
                    }

                    if (handler.CurrentStepType == LabwareCalibrationStep.enLabwareCalibrationStep.PickUpTip && redoPositioning)
                    {
                        continue;
                    }

                    return ResultTuple.CreateFailTuple("Calibration was cancelled!");
                }

                if (redoPositioning)
                {
                    continue;
                }
            }

            return ResultTuple.CreateOkTuple();
        }

        private void OnHandlerFinished(object sender, EventArgs e)
        {
            hasFinished = true;
        }

        private void OnInteractiveStart(object sender, EventArgs e)
        {
            Enabled = true;
        }

        /// <summary>
        /// Column widths of 0/100 hide the jog control beside the picture, and 65/35 shows it.
        /// SaveOffset, ReturnOtherTip, ReturnTip and Finish don't touch the layout or the image, so
        /// they keep whatever the previous step set. An unlisted step value throws.
        /// </summary>
        private void UpdateUIForNextStep(LabwareCalibrationStep.enLabwareCalibrationStep stepType)
        {
            // Redo is offered only while the tip pickup result is being confirmed.
            buttonRedoPositioning.Visible = stepType == LabwareCalibrationStep.enLabwareCalibrationStep.PickUpTip;
            buttonOK.Text = (stepType == LabwareCalibrationStep.enLabwareCalibrationStep.PositionOnLabware) ? "Pick Up Tip" : "OK";
            switch (stepType)
            {
                case LabwareCalibrationStep.enLabwareCalibrationStep.NotRunning:
                    labelCurrentStepTitle.Text = "Calibration not running";
                    tableLayoutPanelInner.ColumnStyles[0].Width = 0;
                    tableLayoutPanelInner.ColumnStyles[1].Width = 100;
                    pictureBoxStepImage.BackgroundImage = null;
                    break;
                case LabwareCalibrationStep.enLabwareCalibrationStep.Start:
                    tableLayoutPanelInner.ColumnStyles[0].Width = 0;
                    tableLayoutPanelInner.ColumnStyles[1].Width = 100;
                    pictureBoxStepImage.BackgroundImage = null;

                    // The multi-channel image depends on is24WellReady. The single-channel pipette
                    // always gets the same image.
                    if (handler.Pipette.PipetteType == InfoPipette.enPipetteType.Multi)
                    {
                        labelCurrentStepTitle.Text = "Ensure that tips are present in column 1, then press OK to start the Tip Rack Calibration. The pipette will move to column 1.";
                        pictureBoxStepImage.BackgroundImage = is24WellReady ? Properties.Resources.step_1_tiprack_24_multi : Properties.Resources.step_1_tiprack_multi;
                    }
                    else
                    {
                        labelCurrentStepTitle.Text = "Ensure that tip A1 is present, then press OK to start the Tip Rack Calibration. The pipette will move to tip A1.";
                        pictureBoxStepImage.BackgroundImage = Properties.Resources.step_1_tiprack_single;
                    }
                    break;

                case LabwareCalibrationStep.enLabwareCalibrationStep.PositionOnLabware:
                    if (handler.Pipette.PipetteType == InfoPipette.enPipetteType.Multi)
                    {
                        labelCurrentStepTitle.Text = "Use the arrow buttons to position the pipette on column 1. The bottom of the pipette channels needs to be centered above the tips and flush with the top of the pipette tip.";
                        pictureBoxStepImage.BackgroundImage = Properties.Resources.step_2_tiprack_multi;
                    }
                    else
                    {
                        labelCurrentStepTitle.Text = "Use the arrow buttons to position the pipette on tip A1. The bottom of the pipette channel needs to be centered above the tip and flush with the top of the pipette tip.";
                        pictureBoxStepImage.BackgroundImage = Properties.Resources.step_2_tiprack_single;
                    }
                    tableLayoutPanelInner.ColumnStyles[0].Width = 65;
                    tableLayoutPanelInner.ColumnStyles[1].Width = 35;
                    break;
                case LabwareCalibrationStep.enLabwareCalibrationStep.SaveOffset:
                    labelCurrentStepTitle.Text = "Press OK to save the calibration.";
                    break;
                case LabwareCalibrationStep.enLabwareCalibrationStep.PickUpTip:
                    labelCurrentStepTitle.Text = "Press OK if the Tip pickup was successful. Otherwise, redo the pipette positioning.";
                    tableLayoutPanelInner.ColumnStyles[0].Width = 0;
                    tableLayoutPanelInner.ColumnStyles[1].Width = 100;
                    pictureBoxStepImage.BackgroundImage = null;
                    break;
                case LabwareCalibrationStep.enLabwareCalibrationStep.ReturnOtherTip:
                    if (handler.Pipette.PipetteType == InfoPipette.enPipetteType.Multi)
                    {
                        labelCurrentStepTitle.Text = "Press OK to return the tip from the other pipette to tip rack.";
                    }
                    else
                    {
                        labelCurrentStepTitle.Text = "Press OK to return the tips from the other pipette to tip rack.";
                    }
                    break;
                case LabwareCalibrationStep.enLabwareCalibrationStep.ReturnTip:
                    if (handler.Pipette.PipetteType == InfoPipette.enPipetteType.Multi)
                    {
                        labelCurrentStepTitle.Text = "Press OK to return the tips to tip rack.";
                    }
                    else
                    {
                        labelCurrentStepTitle.Text = "Press OK to return the tip to tip rack.";
                    }
                    break;
                case LabwareCalibrationStep.enLabwareCalibrationStep.Finish:
                    labelCurrentStepTitle.Text = "Finished calibration";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            UpdateButtonEnabledState(); // still required in case we are notified about a door opening before entering any step, or when all steps are finished
        }

        /// <summary>
        /// The whole control is disabled while the handler works, which blocks all buttons and
        /// jogging until the next interactive start.
        /// </summary>
        private async Task<bool> ExecuteStep()
        {
            Enabled = false;

            return await handler.Next();
        }

        /// <summary>
        /// Does nothing before Calibrate has set a handler or while no interactive step is active.
        /// </summary>
        private void OnButtonOKClick(object sender, EventArgs e)
        {
            handler?.CurrentInteractiveStep?.CmdFinish.Execute(null);
        }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            handler?.CurrentInteractiveStep?.CmdCancel.Execute(null);
        }

        /// <summary>
        /// The flag must be set before the cancel command runs, so that the loop in Calibrate sees
        /// it when the awaited Next returns.
        /// </summary>
        private void OnButtonRedoPositioningClick(object sender, EventArgs e)
        {
            this.redoPositioning = true;
            handler?.CurrentInteractiveStep?.CmdCancel.Execute(null);
        }

        /// <summary>
        /// Keys go to the jog control only during PositionOnLabware. Otherwise false is returned so
        /// the caller can handle the key itself.
        /// </summary>
        public bool HandleKeyDown(Keys keys)
        {
            if (handler?.CurrentStepType == LabwareCalibrationStep.enLabwareCalibrationStep.PositionOnLabware)
            {
                return jogControl?.HandleKeyDown(keys) ?? false;
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Lets UpdateButtonEnabledState be passed to Invoke when it is called off the UI thread.
        /// </summary>
        private delegate void UpdateButtonEnabledStateDelegate();

        /// <summary>
        /// Built in the constructor and placed in column 0 of tableLayoutPanelInner.
        /// </summary>
        private PipetteJogControl jogControl;
        /// <summary>
        /// Null until the first Calibrate call. Button and key handlers check for this with
        /// null-conditional access.
        /// </summary>
        private TipRackCalibrationHandler handler;
        /// <summary>
        /// Set by the Redo button and read by the Calibrate loop after Next returns.
        /// </summary>
        private bool redoPositioning;
        /// <summary>
        /// Set by the handler's EvtFinished and checked when Next returns false, to tell a finished
        /// run from a cancellation.
        /// </summary>
        private bool hasFinished;

        private bool is24WellReady;
        /// <summary>
        /// Starts as Unknown, which counts as not closed, so OK stays disabled until a Closed state
        /// is reported.
        /// </summary>
        private enDoorState currentDoorState = enDoorState.Unknown;
    }
}
