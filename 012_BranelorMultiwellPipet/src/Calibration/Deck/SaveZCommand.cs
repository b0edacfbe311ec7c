/*
 * Sends the SaveZ deck calibration command, with only the token and command name in its body.
 */
using Branelor.Multiwell.Remote.Opentrons;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    public class SaveZCommand : DeckCalibrationCommand
    {
        public SaveZCommand(string token)
            : base(enDeckCalibrationCommands.SaveZ, token)
        {
        }
    }
}
