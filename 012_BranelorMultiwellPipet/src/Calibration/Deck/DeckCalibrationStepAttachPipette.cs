/*
 * Runs the deck step that moves the pipette to the attach point and waits for the user on the
 * interactive prompt. Once the user confirms, it sends the tip length.
 */
using Branelor.Multiwell.Remote;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    internal class DeckCalibrationStepAttachPipette : DeckCalibrationStep
    {
        /// <summary>
        /// The constructor sets this to 51.7. It can be changed before Execute to send a different
        /// length.
        /// </summary>
        public double TipLength { get; set; }

        public DeckCalibrationStepAttachPipette(InteractiveCalibrationStep attachStep, IRestCommunicator communicator, string sessionToken) : base(attachStep, enDeckCalibrationMajorStep.AttachPipette, communicator, sessionToken)
        {
            TipLength = 51.7;
        }

        public override async Task<bool> Execute()
        {
            //Move to front
            var move2FrontCommand = new MoveCommand(token, MoveCommand.enCalibrationMovePoints.AttachTip);
            await SendCommand(move2FrontCommand);

            InteractiveStep.Start();
            // If the prompt completes with false, the step returns before the tip length is sent.
            if (!await InteractiveStep.WaitForCompletion())
            {
                return false;
            }

            //set tip length
            var attachTipCommand = new AttachTipCommand(token, TipLength);
            await SendCommand(attachTipCommand);
            
            return true;
        }
    }
}
