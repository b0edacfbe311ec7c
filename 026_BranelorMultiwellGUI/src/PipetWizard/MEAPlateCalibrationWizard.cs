/*
 * Drives the MEA plate calibration step by step and redraws the shared wizard controls for
 * whatever step the handler reports. The insertion state arrives from outside through
 * SetIsInserted, possibly on another thread. It is kept in fields and pushed into the handler, so
 * it still counts if it arrives before Calibrate. The eject/insert button only raises
 * EvtEjectInsertPlate; the host does the moving.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// Calibrates the MEA plate: the plate must be inserted into the headstage first (the
    /// eject/insert button asks the host to move it), then the pipette is jogged onto well A1.
    /// </summary>
    public class MEAPlateCalibrationWizard : CalibrationWizardView
    {
        /// <summary>
        /// Null until Calibrate runs; SetIsInserted and HandleKeyDown both allow for that.
        /// </summary>
        private MeaPlateCalibrationHandler handler;
        /// <summary>
        /// Kept so that an insertion reported before Calibrate reaches the handler when calibration
        /// starts, and so the InsertPlate message can name the layout.
        /// </summary>
        private bool isInserted;
        private InfoPlate.enPlateLayout insertedLayout = InfoPlate.enPlateLayout.Undefined;

        public event EventHandler EvtEjectInsertPlate;

        public MEAPlateCalibrationWizard()
        {
            buttonExtra.Text = "Eject / Insert Plate";
        }

        public async Task<ResultTuple> Calibrate(MeaPlateCalibrationHandler handler, InfoSlotCalibration calibration)
        {
            this.handler = handler;
            AttachHandler(handler);
            // Hands over an insertion reported earlier, so the InsertPlate step can be passed at
            // once.
            handler.SetInserted(isInserted);
            jogControl.Initialize(handler.JogToLabware);
            labelTitle.Text = "Calibrating " + calibration.Labware.Name + " in Slot " + calibration.Slot;
            UpdateUIForNextStep(LabwareCalibrationStep.enLabwareCalibrationStep.Start);

            // After each step the callback redraws the page from the handler's current step, so
            // the UI follows the handler rather than a local counter.
            return await RunSteps(() => UpdateUIForNextStep(handler.CurrentStepType));
        }

        private delegate void DelegateSetIsInserted(bool inserted, InfoPlate.enPlateLayout layout);

        public void SetIsInserted(bool inserted, InfoPlate.enPlateLayout layout)
        {
            // Insertion reports may come from a non-UI thread; BeginInvoke re-enters this method
            // on the UI thread without blocking the caller.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetIsInserted(SetIsInserted), inserted, layout);
                return;
            }
            isInserted = inserted;
            insertedLayout = layout;
            handler?.SetInserted(inserted);
            if (handler != null)
            {
                // Redrawing at once enables OK if the InsertPlate step is showing and the plate
                // has just been reported inserted.
                UpdateUIForNextStep(handler.CurrentStepType);
            }
        }

        protected override void OnButtonExtraClick()
        {
            EvtEjectInsertPlate?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateUIForNextStep(LabwareCalibrationStep.enLabwareCalibrationStep stepType)
        {
            buttonExtra.Visible = stepType == LabwareCalibrationStep.enLabwareCalibrationStep.InsertPlate;
            // OK is enabled for every step by default; only the InsertPlate case below can switch
            // it off, until a plate is reported inserted.
            buttonOK.Enabled = true;
            switch (stepType)
            {
                case LabwareCalibrationStep.enLabwareCalibrationStep.Start:
                    labelCurrentStepTitle.Text = "Press OK to start the MEA plate calibration.";
                    ShowJogControl(false);
                    pictureBoxStepImage.BackgroundImage = null;
                    break;
                case LabwareCalibrationStep.enLabwareCalibrationStep.InsertPlate:
                    labelCurrentStepTitle.Text = isInserted
                        ? "The MEA plate (" + insertedLayout + ") is inserted. Press OK to continue."
                        : "Insert the MEA plate into the headstage, then press OK.";
                    buttonOK.Enabled = isInserted;
                    ShowJogControl(false);
                    break;
                case LabwareCalibrationStep.enLabwareCalibrationStep.PositionOnLabware:
                    labelCurrentStepTitle.Text = "Use the arrow buttons to position the pipette on well A1. The bottom of the pipette needs to be centered above the well and flush with its top. Press OK to save the position.";
                    ShowJogControl(true);
                    break;
                case LabwareCalibrationStep.enLabwareCalibrationStep.SaveOffset:
                    labelCurrentStepTitle.Text = "Saving the calibration...";
                    ShowJogControl(false);
                    break;
                // Any other step value shows the closing text with the jog control hidden.
                default:
                    labelCurrentStepTitle.Text = "Finished calibration";
                    ShowJogControl(false);
                    break;
            }
        }

        /// <summary>
        /// Jog keys are handled only while the pipette is being positioned.
        /// </summary>
        public bool HandleKeyDown(Keys keys)
        {
            if (handler?.CurrentStepType == LabwareCalibrationStep.enLabwareCalibrationStep.PositionOnLabware)
            {
                return jogControl.HandleKeyDown(keys);
            }
            // False tells the caller the key was not consumed, so the caller can handle it itself.
            return false;
        }
    }
}
