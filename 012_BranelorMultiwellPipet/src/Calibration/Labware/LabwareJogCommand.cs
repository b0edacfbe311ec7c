/*
 * Labware calibration jog request. Unlike the deck jog, it carries no session token; it identifies
 * the pipette by lowercase mount and model. It sends these alongside axis, direction and step.
 */
using System;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
    public class LabwareJogCommand : LabwareCalibrationCommand
    {
        public enum enJogAxis
        {
            X,
            Y,
            Z
        }

        public enJogAxis Axis { get; }

        public string AxisString => Axis.ToString().ToLower();

        public bool PositiveDirection { get; }

        /// <summary>
        /// With positive false and step 0.5, the body carries direction -1 and step 0.5.
        /// </summary>
        public int DirectionInt => PositiveDirection ? 1 : -1;

        public double Step { get; }

        public LabwareJogCommand(InfoPipette pipette, enJogAxis axis, bool positive, double step)
            : base(enBranelorProtocolEndpoints.LabwareCalibrationCommandsStartCalibrationJog, pipette)
        {
            Axis = axis;
            PositiveDirection = positive;
            Step = step;
        }

        protected override JObject GetBody()
        {
            return new JObject
            {
                ["axis"] = AxisString,
                ["direction"] = DirectionInt,
                ["mount"] = pipette.Mount.ToString().ToLower(),
                ["model"] = pipette.GetOpentronsNameString(),
                ["step"] = Step
            };
        }
    }
}
