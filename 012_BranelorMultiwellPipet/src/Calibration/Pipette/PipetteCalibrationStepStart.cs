/*
 * First step of pipette calibration. It waits on the confirm prompt when one is given and
 * otherwise succeeds at once, without contacting the robot.
 */
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.Pipet.Calibration.Pipette
{
    public class PipetteCalibrationStepStart : PipetteCalibrationStep
    {
        public PipetteCalibrationStepStart(InteractiveCalibrationStep interactive, IRestCommunicator communicator, InfoPipette pipette)
            : base(interactive, enPipetteCalibrationStep.Start, communicator, pipette)
        {
        }

        public override async Task<bool> Execute()
        {
            // A null prompt is allowed here and makes the start succeed without any user input.
            if (InteractiveStep != null)
            {
                InteractiveStep.Start();
                return await InteractiveStep.WaitForCompletion();
            }

            return true;
        }
    }
}
