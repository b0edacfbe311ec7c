/*
 * Runs the calibration of one non-tip-rack labware through the shared wizard view, with OK allowed
 * only while the door is closed. Calibrate stores and attaches the handler, points the jog control
 * at the handler's labware jog, shows the start text, and lets RunSteps drive the steps,
 * refreshing the text, the jog control and the picture for each step type. The host can forward
 * key presses through HandleKeyDown, and these jog the pipette only during positioning.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// Calibrates one labware that is no tip rack: the user jogs the pipette onto the first well,
    /// and the position is stored as the labware's offset.
    /// </summary>
    public class LabwareCalibrationWizard : CalibrationWizardView
    {
        /// <summary>
        /// Kept for the step-type and pipette-type checks; null before the first Calibrate, so
        /// HandleKeyDown returns false until then.
        /// </summary>
        private NonTipRackCalibrationHandler handler;

        public LabwareCalibrationWizard()
        {
            RequiresClosedDoor = true;
        }

        public async Task<ResultTuple> Calibrate(NonTipRackCalibrationHandler handler, InfoSlotCalibration calibration)
        {
            this.handler = handler;
            AttachHandler(handler);
            // The jog buttons and keys move the pipette through handler.JogToLabware.
            jogControl.Initialize(handler.JogToLabware);
            labelTitle.Text = "Calibrating " + calibration.Labware.Name + " in Slot " + calibration.Slot;
            // Shown before RunSteps because RunSteps shows a step only after the handler has
            // started.
            UpdateUIForNextStep(LabwareCalibrationStep.enLabwareCalibrationStep.Start);

            return await RunSteps(() => UpdateUIForNextStep(handler.CurrentStepType));
        }

        private void UpdateUIForNextStep(LabwareCalibrationStep.enLabwareCalibrationStep stepType)
        {
            // A multi-channel pipette is aimed at column 1, a single one at well A1.
            bool multi = handler.Pipette.PipetteType == InfoPipette.enPipetteType.Multi;
            switch (stepType)
            {
                case LabwareCalibrationStep.enLabwareCalibrationStep.Start:
                    labelCurrentStepTitle.Text = "Press OK to start the calibration. The pipette will move to " + (multi ? "column 1." : "well A1.");
                    ShowJogControl(false);
                    // Clears any picture left from an earlier run.
                    pictureBoxStepImage.BackgroundImage = null;
                    break;
                case LabwareCalibrationStep.enLabwareCalibrationStep.PositionOnLabware:
                    labelCurrentStepTitle.Text = "Use the arrow buttons to position the pipette " + (multi ? "on column 1" : "on well A1") +
                        ". The bottom of the pipette needs to be centered above the well and flush with its top. Press OK to save the position.";
                    ShowJogControl(true);
                    break;
                case LabwareCalibrationStep.enLabwareCalibrationStep.SaveOffset:
                    labelCurrentStepTitle.Text = "Saving the calibration...";
                    ShowJogControl(false);
                    break;
                // Every other step type is shown as finished.
                default:
                    labelCurrentStepTitle.Text = "Finished calibration";
                    ShowJogControl(false);
                    break;
            }
            // Called after the new text is set, so the door warning is appended to it again while
            // the door is open.
            UpdateButtonEnabledState();
        }

        /// <summary>
        /// Jog keys are handled only while the pipette is being positioned.
        /// </summary>
        public bool HandleKeyDown(Keys keys)
        {
            // Returns true only when the jog control used the key.
            if (handler?.CurrentStepType == LabwareCalibrationStep.enLabwareCalibrationStep.PositionOnLabware)
            {
                return jogControl.HandleKeyDown(keys);
            }
            return false;
        }
    }
}
