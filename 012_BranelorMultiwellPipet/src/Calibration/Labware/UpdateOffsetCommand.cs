/*
 * Tells the calibration-finished endpoint which pipette and slot are done. The body sends
 * lowercase mount, model and the slot as a string, and carries no offset values.
 */
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
    internal class UpdateOffsetCommand : LabwareCalibrationCommand
    {
        private readonly int slot;

        public UpdateOffsetCommand(InfoPipette pipette, int slot)
            : base(enBranelorProtocolEndpoints.LabwareCalibrationCommandsCalibrationFinished, pipette)
        {
            this.slot = slot;
        }

        protected override JObject GetBody()
        {
            return new JObject
            {
                ["mount"] = pipette.Mount.ToString().ToLower(),
                ["model"] = pipette.GetOpentronsNameString(),
                ["slot"] = slot.ToString()
            };
        }
    }
}
