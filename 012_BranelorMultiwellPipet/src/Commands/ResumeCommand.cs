/*
 * Asks the protocol server to resume by posting an empty JSON body to its Resume endpoint, without
 * looking at the reply.
 */
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Commands
{
    public class ResumeCommand
    {
        public enBranelorProtocolEndpoints Endpoint => enBranelorProtocolEndpoints.Resume;

        public async Task Resume(IRestCommunicator communicator)
        {
            await communicator.PostAsync(this.Endpoint, new JObject());
        }
    }
}
