/*
 * Controls the robot's lights. LightCommand sets them explicitly on the LightControl endpoint and
 * reads their current state back from the same endpoint. LightCommandBranelor only posts an empty
 * body to the LightToggle endpoint, so it flips the state without knowing or returning it.
 */
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Commands
{
    public class LightCommand
    {
        public enOpentronsEndpoints Endpoint { get; }

        public LightCommand()
        {
            this.Endpoint = enOpentronsEndpoints.LightControl;
        }

        /// <summary>
        /// bool.ToString gives "True" or "False", so lowering it sends "true" or "false" as a JSON
        /// string, not as a JSON boolean.
        /// </summary>
        private JObject GetBody(bool enable)
        {
            return new JObject()
            {
                ["on"] = enable.ToString().ToLower()
            };
        }

        public async Task SetLights(IRestCommunicator communicator, bool enable)
        {
            await communicator.PostAsync(this.Endpoint, this.GetBody(enable));
        }

        public async Task<bool> GetLights(IRestCommunicator communicator)
        {
            var response = await communicator.GetAsync(enOpentronsEndpoints.LightControl);
            // A reply without "on" counts as lights off; otherwise the token is converted with
            // ToObject<bool>.
            return response.ContainsKey("on") && response["on"].ToObject<bool>();
        }
    }

    public class LightCommandBranelor
    {
        public enBranelorProtocolEndpoints Endpoint { get; }

        public LightCommandBranelor()
        {
            this.Endpoint = enBranelorProtocolEndpoints.LightToggle;
        }

        private JObject GetBody()
        {
            return new JObject();
        }

        public async Task ToggleLights(IRestCommunicator communicator)
        {
            await communicator.PostAsync(this.Endpoint, this.GetBody());
        }
    }
}
