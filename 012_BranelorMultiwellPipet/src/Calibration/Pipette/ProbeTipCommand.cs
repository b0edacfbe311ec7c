/*
 * Posts the probe-tip calibration endpoint for one pipette, sending only the mount and model body
 * built by the shared base helper.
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
    public class ProbeTipCommand : PipetteCalibrationCommand
    {
        public ProbeTipCommand(InfoPipette pipette) : base(enBranelorProtocolEndpoints.CalibrationProbeTip, pipette)
        {
        }

        protected override JObject GetBody()
        {
            return GetPipetteBody();
        }
    }
}
