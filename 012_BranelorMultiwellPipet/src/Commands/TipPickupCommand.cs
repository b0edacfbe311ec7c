/*
 * Builds the request for picking up a tip. The endpoint and pipette go to the
 * LabwareCalibrationCommand base, and GetBody supplies the JSON naming the pipette by mount and
 * model plus the slot and well to pick from.
 */
using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Newtonsoft.Json.Linq;
using System;

namespace Branelor.Multiwell.Pipet.Commands
{
    class TipPickupCommand : LabwareCalibrationCommand
    {
        private readonly int slot;
        private readonly int well;

        public TipPickupCommand(InfoPipette pipette, int slot, int well) : base(enBranelorProtocolEndpoints.Pickup, pipette)
        {
            this.slot = slot;
            this.well = well;
        }

        /// <summary>
        /// The mount name is lowercased, so Left becomes "left". The slot is sent as a string while
        /// the well stays a number.
        /// </summary>
        protected override JObject GetBody()
        {
            JObject body = new JObject()
            {
                { "mount", pipette.Mount.ToString().ToLower() },
                { "model", pipette.GetOpentronsNameString() },
                { "slot", slot.ToString() },
                { "well", well }
            };

            return body;
        }
    }
}
