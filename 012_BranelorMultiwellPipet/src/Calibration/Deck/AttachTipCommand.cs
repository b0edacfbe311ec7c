/*
 * Builds the deck calibration request that reports the tip length. It reuses the base token and
 * command body and adds a tipLength number, which defaults to 51.7 when the caller gives none.
 */
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    internal class AttachTipCommand: DeckCalibrationCommand
    {
        public double TipLength { get; }

        public AttachTipCommand(string token, double tipLength = 51.7)
            : base(enDeckCalibrationCommands.AttachTip, token)
        {
            TipLength = tipLength;
        }

        protected override JObject GetBody()
        {
            var body = base.GetBody();
            body.Add("tipLength", new JValue(TipLength));
            return body;
        }
    }
}
