/*
 * Deck move request that names a target point. GetPointString turns the enum into the string that
 * is sent, and SaveXYCommand reuses the same method so that moves and saves use identical point
 * names.
 */
using Branelor.Multiwell.Remote.Opentrons;
using Newtonsoft.Json.Linq;
using System;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    public class MoveCommand : DeckCalibrationCommand
    {
        public enum enCalibrationMovePoints
        {
            AttachTip,
            SafeZ,
            Point1,
            Point2,
            Point3
        }

        public enCalibrationMovePoints Point { get; }

        public string PointString => GetPointString(Point);

        public MoveCommand(string token, enCalibrationMovePoints point)
            :base(enDeckCalibrationCommands.Move, token)
        {
            Point = point;
        }

        /// <summary>
        /// AttachTip maps to "attachTip" and SafeZ to "safeZ". The numbered points map to "1", "2"
        /// and "3". A value outside the enum, such as a cast integer, throws.
        /// </summary>
        internal static string GetPointString(enCalibrationMovePoints point)
        {
            switch (point)
            {
                case enCalibrationMovePoints.AttachTip:
                    return "attachTip";

                case enCalibrationMovePoints.SafeZ:
                    return "safeZ";

                case enCalibrationMovePoints.Point1:
                    return "1";

                case enCalibrationMovePoints.Point2:
                    return "2";

                case enCalibrationMovePoints.Point3:
                    return "3";

                default:
                    throw new ArgumentOutOfRangeException(nameof(point), point, null);
            }
        }

        protected override JObject GetBody()
        {
            var body = base.GetBody();
            // Adds point next to the base token and command fields.
            body.Add("point", PointString);
            return body;
        }
    }
}
