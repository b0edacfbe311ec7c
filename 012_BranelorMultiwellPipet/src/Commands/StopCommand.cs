/*
 * Posts an empty body to the protocol server's stop endpoint without a timeout argument, unlike
 * StartCommand, and ignores the reply.
 */
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Commands
{
    public class StopCommand
    {
        public enBranelorProtocolEndpoints Endpoint { get { return enBranelorProtocolEndpoints.Stop; } }

        public async Task Stop(IRestCommunicator communicator)
        {
            await communicator.PostAsync(Endpoint, new JObject());
        }

    }
}
