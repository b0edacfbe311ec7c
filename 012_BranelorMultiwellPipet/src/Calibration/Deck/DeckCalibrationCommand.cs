/*
 * Base class for every deck calibration request. Each subclass fixes its command through the enum
 * passed to the constructor and may extend GetBody. PostAsync then sends the resulting JSON to the
 * calibration endpoint.
 */
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Tools;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    public abstract class DeckCalibrationCommand : IOpentronsDeckCalibrationCommand
    {
        public enDeckCalibrationCommands Command { get; }

        public string Token { get; }

        public string Name => OpentronsEndpoints.GetCalibrationCommandString(Command);

        protected DeckCalibrationCommand(enDeckCalibrationCommands command, string token)
        {
            Command = command;
            Token = token;
        }

        protected virtual JObject GetBody()
        {
            // Every body starts with the session token and the command's string name. Overrides
            // call this method first and then add their own fields.
            return new JObject
            {
                ["token"] = Token,
                ["command"] = Name
            };
        }

        public async Task<ResultTuple> PostAsync(IRestCommunicator communicator)
        {
            // The response is awaited but never read, so this reports OK whenever the post returns
            // without throwing.
            await communicator.PostAsync(enOpentronsEndpoints.Calibration, GetBody());
            return ResultTuple.CreateOkTuple();
        }
    }
}
