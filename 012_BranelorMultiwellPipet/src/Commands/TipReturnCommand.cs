/*
 * Asks the protocol server to return the tips on one pipette, identified by lowercased mount and
 * model, and then marks that pipette as holding no tips.
 */
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Commands
{
    class TipReturnCommand
    {
        public enBranelorProtocolEndpoints Endpoint { get { return enBranelorProtocolEndpoints.ReturnTips; } }

        private JObject GetBody(InfoPipette pipette)
        {
            JObject body = new JObject()
            {
                { "mount", pipette.Mount.ToString().ToLower() },
                { "model", pipette.GetOpentronsNameString() }
            };

            return body;
        }

        public async Task Return(IRestCommunicator communicator, InfoPipette pipette)
        {
            await communicator.PostAsync(Endpoint, GetBody(pipette));
            // Runs only after the post completes; if PostAsync throws, the flag keeps its old
            // value.
            pipette.HasTips = false;
        }
    }
}
