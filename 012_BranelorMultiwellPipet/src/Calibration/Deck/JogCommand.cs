/*
 * Deck jog request. It adds axis, direction and step to the base body, sending the axis as a
 * lowercase letter and the direction as 1 or -1.
 */
using System;
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    public class JogCommand : DeckCalibrationCommand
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
        /// For example, JogCommand(token, Z, false, 100) sends axis "z", direction -1 and step 100.
        /// </summary>
        public int DirectionInt => PositiveDirection ? 1 : -1;

        public double Step { get; }

        public JogCommand(string token, enJogAxis axis, bool positive, double step)
            :base(enDeckCalibrationCommands.Jog, token)
        {
            Axis = axis;
            PositiveDirection = positive;
            Step = step;
        }

        protected override JObject GetBody()
        {
            var body = base.GetBody();
            body.Add("axis", AxisString);
            body.Add("direction", DirectionInt);
            body.Add("step", Step);

            return body;
        }
    }
}
