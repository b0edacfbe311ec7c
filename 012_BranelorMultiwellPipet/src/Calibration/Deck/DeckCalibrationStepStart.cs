/*
 * Opens a deck calibration session. It posts force set to "true" to the calibration check endpoint
 * and keeps the token from the response for the handler.
 */
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    internal class DeckCalibrationStepStart : DeckCalibrationStep
    {
        public string Token { get; private set; }

        /// <summary>
        /// There is no prompt and the token is empty, because no session exists before this step
        /// runs.
        /// </summary>
        public DeckCalibrationStepStart(IRestCommunicator communicator) : base(null, enDeckCalibrationMajorStep.Start, communicator, string.Empty)
        {
        }

        public override async Task<bool> Execute()
        {
            var body = new JObject();
            body["force"] = "true";

            var responseBody = await communicator.PostAsync(enOpentronsEndpoints.CalibrationCheck, body);
            // Success needs a token key whose value is not empty. A missing key leaves Token null,
            // and an empty value returns false.
            if (responseBody.ContainsKey("token"))
            {
                Token = responseBody["token"].ToString();
                return !string.IsNullOrEmpty(Token);
            }

            return false;
        }
    }
}
