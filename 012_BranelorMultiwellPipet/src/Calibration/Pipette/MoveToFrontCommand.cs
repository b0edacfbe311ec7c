/*
 * Posts the pipette-to-front calibration endpoint for one pipette, with a body holding only that
 * pipette's mount and model, built by the shared base helper.
 */
#region Using Directives

using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using Newtonsoft.Json.Linq;

#endregion Using Directives

namespace Branelor.Multiwell.Pipet.Calibration.Pipette
{
    public class MoveToFrontCommand : PipetteCalibrationCommand
    {
        public MoveToFrontCommand(InfoPipette pipette) : base(enBranelorProtocolEndpoints.CalibrationPipetteToFront, pipette)
        {
        }

        protected override JObject GetBody()
        {
            return GetPipetteBody();
        }
    }
}
