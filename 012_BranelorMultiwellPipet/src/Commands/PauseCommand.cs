/*
 * Asks the protocol server to pause by posting an empty JSON body to its Pause endpoint; the reply
 * is not inspected.
 */
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Commands
{
    public class PauseCommand
    {
        public enBranelorProtocolEndpoints Endpoint => enBranelorProtocolEndpoints.Pause;

        public async Task Pause(IRestCommunicator communicator)
        {
            await communicator.PostAsync(this.Endpoint, new JObject());
        }
    }
}
