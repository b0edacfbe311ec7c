/*
 * Posts an empty body to the protocol server's run endpoint with no client-side timeout. The await
 * therefore lasts as long as the server takes to reply, and the reply is discarded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Commands
{
    public class StartCommand
    {
        public enBranelorProtocolEndpoints Endpoint { get { return enBranelorProtocolEndpoints.Run; } }

        public async Task Start(IRestCommunicator communicator)
        {
            await communicator.PostAsync(Endpoint, new JObject(), Timeout.InfiniteTimeSpan);
        }
    }
}
