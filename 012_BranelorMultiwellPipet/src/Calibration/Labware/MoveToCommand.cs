/*
 * Asks the protocol endpoint to move a pipette to a labware slot and well. The body identifies the
 * pipette by lowercase mount and model, sends the slot as a string and the well as a number. The
 * well defaults to 0.
 */
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
    internal class MoveToCommand : LabwareCalibrationCommand
    {
        private readonly int slot;
        private readonly int well;

        public MoveToCommand(InfoPipette pipette, int slot, int well = 0)
            : base(enBranelorProtocolEndpoints.LabwareCalibrationCommandsStartCalibrationMoveTo, pipette)
        {
            this.slot = slot;
            this.well = well;
        }

        protected override JObject GetBody()
        {
            return new JObject
            {
                ["mount"] = pipette.Mount.ToString().ToLower(),
                ["model"] = pipette.GetOpentronsNameString(),
                ["slot"] = slot.ToString(),
                ["well"] = well
            };
        }
    }
}
