/*
 * Sends a homing request to the robot in two forms. HomeCommand posts an empty JSON body to the
 * Home endpoint of the protocol server set. The internal HomeCommandOpentrons posts {"target":
 * "robot"} to the Home endpoint of the enOpentronsEndpoints set. Neither reads the reply.
 */
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Commands
{
    public class HomeCommand
    {
        public enBranelorProtocolEndpoints Endpoint { get; }

        public HomeCommand()
        {
            this.Endpoint = enBranelorProtocolEndpoints.Home;
        }

        private JObject GetBody()
        {
            return new JObject();
        }

        public async Task SendHome(IRestCommunicator communicator)
        {
            await communicator.PostAsync(this.Endpoint, this.GetBody());
        }
    }

    internal class HomeCommandOpentrons
    {
        public enOpentronsEndpoints Endpoint { get; }

        public HomeCommandOpentrons()
        {
            this.Endpoint = enOpentronsEndpoints.Home;
        }

        private JObject GetBody()
        {
            return new JObject()
            {
                ["target"] = "robot"
            };
        }

        /// <summary>
        /// Completes when PostAsync completes; whatever it returns is discarded.
        /// </summary>
        public async Task SendHome(IRestCommunicator communicator)
        {
            await communicator.PostAsync(this.Endpoint, this.GetBody());
        }
    }
}
