/*
 * Asks the protocol server to advance to the next phase and turns its JSON reply into a
 * ResultTuple.
 */
using System.Threading.Tasks;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Tools;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Commands
{
    public class NextDoseCommand
    {
        public enBranelorProtocolEndpoints Endpoint => enBranelorProtocolEndpoints.NextPhase;

        public async Task<ResultTuple> Next(IRestCommunicator communicator)
        {
            var response = await communicator.PostAsync(this.Endpoint, new JObject());

            // {"result":"success"} gives an OK tuple. {"result":"error","message":"tip missing"}
            // gives a failure reading "error: tip missing". Any other result value, or "error"
            // without a message, becomes a failure carrying just that value. A null reply or one
            // without "result" gives "Invalid Response".
            if (response != null && response.ContainsKey("result"))
            {
                var result = response["result"].ToString();
                if (result == "success")
                {
                    return ResultTuple.CreateOkTuple();
                }

                if (result == "error" && response.ContainsKey("message"))
                {
                    return ResultTuple.CreateFailTuple(result + ": " + response["message"]?.ToString());
                }
                else
                {
                    return ResultTuple.CreateFailTuple(result);
                }
            }

            return ResultTuple.CreateFailTuple("Invalid Response");
        }
    }
}
