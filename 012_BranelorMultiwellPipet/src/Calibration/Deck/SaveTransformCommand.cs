/*
 * Sends the SaveTransform deck calibration command, whose body holds only the session token and
 * command name.
 */
using Branelor.Multiwell.Remote.Opentrons;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    public class SaveTransformCommand : DeckCalibrationCommand
    {
        public SaveTransformCommand(string token)
            : base(enDeckCalibrationCommands.SaveTransform, token)
        {
        }
    }
}
