/*
 * Opening step of the pipette labware calibration: it starts the interactive prompt, if there is
 * one, and returns whether the user continued. Without an interactive step it succeeds at once.
 */
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
    internal class LabwarePipetteCalibrationStepStart : LabwarePipetteCalibrationStep
    {
        public LabwarePipetteCalibrationStepStart(InteractiveCalibrationStep interactive, IRestCommunicator communicator, InfoPipette pipette)
                                                   : base(interactive, enLabwarePipetteCalibrationStep.Start, communicator, pipette)
        { }

        public override async Task<bool> Execute()
        {
            // With no interactive step there is nothing to confirm, so the step passes with true.
            if (InteractiveStep != null)
            {
                InteractiveStep.Start();

                // ask user to continue or cancel
                return await InteractiveStep.WaitForCompletion();
            }
            else return true;
        }
    }
}
