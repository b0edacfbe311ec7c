/*
 * Finds the deck height. It first jogs the pipette along Z by a step of 100 in the negative
 * direction, then lets the user fine-tune with the shared jogger, and then saves Z.
 */
using Branelor.Multiwell.Remote;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    internal class DeckCalibrationStepGetZ : DeckCalibrationStep
    {
        private readonly InteractiveDeckJog jogger;

        public DeckCalibrationStepGetZ(InteractiveDeckJog jogger, IRestCommunicator communicator, string token) : base(jogger, enDeckCalibrationMajorStep.GetZ, communicator, token)
        {
            this.jogger = jogger;
        }

        public override async Task<bool> Execute()
        {
            //Ask for jog down.
            var jogCommand = new JogCommand(token, JogCommand.enJogAxis.Z, false, 100);
            await SendCommand(jogCommand);

            //Wait for interactivity
            jogger.Start(token);
            // If the user does not complete, Z is not saved and the step returns false.
            if (!await jogger.WaitForCompletion())
            {
                return false;
            }

            //Save Z offset
            var saveZCommand = new SaveZCommand(token);
            await SendCommand(saveZCommand);

            return true;
        }
    }
}
