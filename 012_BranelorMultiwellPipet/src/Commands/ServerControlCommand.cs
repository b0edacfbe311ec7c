/*
 * Thin wrappers that post an empty JSON body to the control server's restart, stop-Opentrons and
 * start-Opentrons endpoints. Each reply is discarded, so callers get no status back; the effect
 * shows only in later state polls, such as those of RobotStateCheck.
 */
using System;
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Commands
{
    public class ServerControlCommand
    {
        public async Task RestartProtocolServer(IRestCommunicator communicator)
        {
            await communicator.PostAsync(enBranelorControlEndpoints.Restart, new JObject());
        }

        public async Task StopOpentronsServer(IRestCommunicator communicator)
        {
            await communicator.PostAsync(enBranelorControlEndpoints.StopOpentronsServer, new JObject());
        }

        public async Task StartOpentronsServer(IRestCommunicator communicator)
        {
            await communicator.PostAsync(enBranelorControlEndpoints.StartOpentronsServer, new JObject());
        }
    }
}
