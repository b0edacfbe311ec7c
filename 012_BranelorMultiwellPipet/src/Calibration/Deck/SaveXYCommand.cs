/*
 * Saves the jogged XY position for one reference point. The body adds the point name from
 * MoveCommand.GetPointString to the base token and command, so it matches the name used when
 * moving to that point.
 */
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    public class SaveXYCommand : DeckCalibrationCommand
    {
        public MoveCommand.enCalibrationMovePoints Point { get; }

        public string PointString => MoveCommand.GetPointString(Point);

        public SaveXYCommand(string token, MoveCommand.enCalibrationMovePoints point)
            : base(enDeckCalibrationCommands.SaveXY, token)
        {
            Point = point;
        }

        protected override JObject GetBody()
        {
            var body = base.GetBody();
            body.Add("point", PointString);
            return body;
        }
    }
}
