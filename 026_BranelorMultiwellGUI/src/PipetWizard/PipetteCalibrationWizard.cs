/*
 * Runs a pipette calibration through a PipetteCalibrationHandler inside the shared calibration
 * wizard view. Calibrate attaches the handler and shows the start step. If the handler's Start
 * succeeds, it loops: it asks the handler for the next step, updates the instructions and image,
 * and awaits ExecuteStep. The run ends successfully when a step returns false after the view has
 * finished. Any other false result ends it with a failure tuple, except a cancel caused by the
 * Redo button during probing, which keeps the loop going. OnButtonExtraClick and the loop
 * communicate only through the redoProbe flag.
 */
using System.Threading.Tasks;
using Branelor.Multiwell.Pipet.Calibration.Pipette;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// Calibrates a pipette: the user attaches a tip, the robot probes it, and the tip is removed
    /// again. A failed probe goes back to attaching the tip.
    /// </summary>
    public class PipetteCalibrationWizard : CalibrationWizardView
    {
        /// <summary>
        /// Set by Calibrate; read by the Redo button and by UpdateUIForNextStep, which assumes it
        /// is already set.
        /// </summary>
        private PipetteCalibrationHandler handler;
        /// <summary>
        /// Set by the Redo button and cleared at the top of each loop pass, so only a Redo pressed
        /// during the current step counts.
        /// </summary>
        private bool redoProbe;

        public PipetteCalibrationWizard()
        {
            RequiresClosedDoor = true;
            // The base view's extra button acts as Redo; UpdateUIForNextStep shows it only during
            // the ProbeTip step.
            buttonExtra.Text = "Redo";
            ShowJogControl(false);
        }

        public async Task<ResultTuple> Calibrate(PipetteCalibrationHandler handler, InfoPipettor.enMount mount)
        {
            this.handler = handler;
            AttachHandler(handler);
            labelTitle.Text = "Calibrating " + handler.Pipette + " Pipette on the " + mount + " Mount";
            // The start instructions are shown before awaiting Start, so the user sees what
            // pressing OK will do.
            UpdateUIForNextStep(PipetteCalibrationStep.enPipetteCalibrationStep.Start);

            // A false Start ends the calibration before any step runs.
            if (!await handler.Start())
            {
                return ResultTuple.CreateFailTuple("Calibration was cancelled!");
            }

            while (true)
            {
                // Reset before each step, so a Redo from an earlier step cannot turn a later
                // cancel into a repeat.
                redoProbe = false;
                handler.InitializeNextStep();
                UpdateUIForNextStep(handler.CurrentStepType);
                if (!await ExecuteStep())
                {
                    // A false result after the base view reports it has finished counts as
                    // completion and leads to the OK tuple.
                    if (hasFinished)
                    {
                        break;
                    }
                    // A cancelled probe goes back to attaching the tip (the handler repeats that step).
                    if (handler.CurrentStepType == PipetteCalibrationStep.enPipetteCalibrationStep.ProbeTip && redoProbe)
                    {
                        continue;
                    }
                    // Any other false result aborts the calibration, including a cancel during
                    // ProbeTip that did not come from Redo.
                    return ResultTuple.CreateFailTuple("Calibration was cancelled!");
                }
            }

            // Reached only through the break above.
            return ResultTuple.CreateOkTuple();
        }

        protected override void OnButtonExtraClick()
        {
            // Must be set before the cancel command, because the cancel makes ExecuteStep return
            // false and the loop then checks this flag.
            redoProbe = true;
            // Does nothing if there is no handler or no interactive step; the flag then stays set
            // until the next loop pass clears it.
            handler?.CurrentInteractiveStep?.CmdCancel.Execute(null);
        }

        private void UpdateUIForNextStep(PipetteCalibrationStep.enPipetteCalibrationStep stepType)
        {
            // For multichannel pipettes, the attach text and image refer to the first channel
            // only.
            bool multi = handler.Pipette.PipetteType == InfoPipette.enPipetteType.Multi;
            // Redo is visible only while the tip is being probed.
            buttonExtra.Visible = stepType == PipetteCalibrationStep.enPipetteCalibrationStep.ProbeTip;
            switch (stepType)
            {
                case PipetteCalibrationStep.enPipetteCalibrationStep.Start:
                    labelCurrentStepTitle.Text = "Press OK to start the pipette calibration. The pipette will move to the front.";
                    pictureBoxStepImage.BackgroundImage = null;
                    break;
                case PipetteCalibrationStep.enPipetteCalibrationStep.AttachPipette:
                    labelCurrentStepTitle.Text = multi
                        ? "Attach a tip to the first channel of the pipette, then press OK to probe the tip."
                        : "Attach a tip to the pipette, then press OK to probe the tip.";
                    pictureBoxStepImage.BackgroundImage = multi ? Properties.Resources.attach_tip_multi1 : Properties.Resources.attach_tip_single1;
                    break;
                case PipetteCalibrationStep.enPipetteCalibrationStep.ProbeTip:
                    labelCurrentStepTitle.Text = "Press OK if the tip was probed successfully. Otherwise, redo the probing.";
                    pictureBoxStepImage.BackgroundImage = null;
                    break;
                case PipetteCalibrationStep.enPipetteCalibrationStep.RemovePipette:
                    labelCurrentStepTitle.Text = "Remove the tip from the pipette, then press OK.";
                    pictureBoxStepImage.BackgroundImage = multi ? Properties.Resources.remove_tip_multi : Properties.Resources.remove_tip_single;
                    break;
                // Covers every other step type, including whatever the handler reports after the
                // last step.
                default:
                    labelCurrentStepTitle.Text = "Finished calibration";
                    pictureBoxStepImage.BackgroundImage = null;
                    break;
            }
            // Refreshes the base view's buttons after this step's visibility change.
            UpdateButtonEnabledState();
        }
    }
}
