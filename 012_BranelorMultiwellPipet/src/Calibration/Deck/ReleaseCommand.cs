/*
 * Sends the Release deck calibration command, with only the token and command name in its body.
 */
using Branelor.Multiwell.Remote.Opentrons;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    public class ReleaseCommand : DeckCalibrationCommand
    {
        public ReleaseCommand(string token)
            : base(enDeckCalibrationCommands.Release, token)
        {
        }
    }
}
