/*
 * Base class for labware calibration requests to the protocol endpoints. Each subclass supplies
 * its endpoint and a JSON body built from the stored pipette, and PostAsync sends that body.
 */
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
    public abstract class LabwareCalibrationCommand : IBranelorCalibrationCommand
    {
        protected readonly InfoPipette pipette;

        protected abstract JObject GetBody();

        public string Name => BranelorProtocolEndpoints.GetEndpoint(Command);

        public enBranelorProtocolEndpoints Command { get; }

        protected LabwareCalibrationCommand(enBranelorProtocolEndpoints command, InfoPipette pipette)
        {
            this.pipette = pipette;
            Command = command;
        }

        public async Task<ResultTuple> PostAsync(IRestCommunicator communicator)
        {
            var result = await communicator.PostAsync(Command, GetBody());
            // A null response becomes a failure with the message "Action failed". Any other
            // response counts as OK without its content being read.
            return result == null ? ResultTuple.CreateFailTuple("Action failed") : ResultTuple.CreateOkTuple();
        }
    }
}
