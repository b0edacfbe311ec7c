/*
 * Step that prompts the user through the interactive step to insert the plate, skipped once
 * SetInserted(true) has been called.
 */
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
    internal class MeaPlateCalibrationStepInsert : LabwareCalibrationStep
    {
        private bool inserted;
        public MeaPlateCalibrationStepInsert(InteractiveCalibrationStep interactive, IRestCommunicator communicator, InfoPipette pipette) 
                                             : base(interactive, enLabwareCalibrationStep.InsertPlate, communicator, pipette)
        { }

        public override async Task<bool> Execute()
        {
            // Already inserted: returns true at once without starting the prompt.
            if (inserted) { return true; }

            // Unlike the start step there is no null check, so InteractiveStep must be set here.
            InteractiveStep.Start();
            return await InteractiveStep.WaitForCompletion();
        }

        public void SetInserted(bool isInserted)
        {
            inserted = isInserted;
        }
    }
}
