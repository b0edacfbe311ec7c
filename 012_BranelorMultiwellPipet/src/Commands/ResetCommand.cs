/*
 * Sends a reset request to the protocol server: an empty JSON object posted to the Reset endpoint,
 * with the reply ignored. GetBody builds a new object on each call.
 */
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Commands
{
    public class ResetCommand
    {
        public enBranelorProtocolEndpoints Endpoint { get; }

        public ResetCommand()
        {
            this.Endpoint = enBranelorProtocolEndpoints.Reset;
        }

        private JObject GetBody()
        {
            return new JObject();
        }

        public async Task Reset(IRestCommunicator communicator)
        {
            await communicator.PostAsync(this.Endpoint, this.GetBody());
        }
    }
}
