/*
 * Ends a deck calibration session. It saves the transform, sends release, moves to the attach
 * point and waits on the removal prompt, then homes the robot. Each command is awaited before the
 * next one is sent.
 */
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Remote;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    internal class DeckCalibrationStepFinish : DeckCalibrationStep
    {
        public DeckCalibrationStepFinish(InteractiveCalibrationStep removeStep, IRestCommunicator communicator, string token) : base(removeStep, enDeckCalibrationMajorStep.Finish, communicator, token)
        {
        }

        public override async Task<bool> Execute()
        {
            //Save transform
            var saveTransformCommand = new SaveTransformCommand(token);
            await SendCommand(saveTransformCommand);

            //Release
            var releaseCommand = new ReleaseCommand(token);
            await SendCommand(releaseCommand);

            //Move
            var moveCommand = new MoveCommand(token, MoveCommand.enCalibrationMovePoints.AttachTip);
            await SendCommand(moveCommand);

            //Wait for interactivity
            InteractiveStep.Start();
            // A false result from the prompt skips homing and reports the step as failed.
            if (!await InteractiveStep.WaitForCompletion())
            {
                return false;
            }

            //Home
            var homing = new HomeCommandOpentrons();
            // Homing goes through its own command object and the communicator directly, not
            // through SendCommand.
            await homing.SendHome(communicator);

            return true;
        }
    }
}
