/*
 * Collects the three XY reference points of deck calibration. One abstract step moves to its
 * point, lets the user adjust the position with the shared jogger, and then saves that point. The
 * three subclasses differ only in the point and the major step they pass in. The same point value
 * feeds both the move and the save, so a saved position always belongs to the point just visited.
 */
using Branelor.Multiwell.Remote;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    internal abstract class DeckCalibrationStepGetXY : DeckCalibrationStep
    {
        /// <summary>
        /// This is also the base's interactive step. It is kept here as InteractiveDeckJog so that
        /// its Start overload taking the session token can be called.
        /// </summary>
        private readonly InteractiveDeckJog jogger;
        private readonly MoveCommand.enCalibrationMovePoints point;

        protected DeckCalibrationStepGetXY(InteractiveDeckJog jogger, MoveCommand.enCalibrationMovePoints point , enDeckCalibrationMajorStep majorStep, IRestCommunicator communicator, string token) : base(jogger, majorStep, communicator, token)
        {
            this.jogger = jogger;
            this.point = point;
        }

        public override async Task<bool> Execute()
        {
            //Move to get xy position.
            var moveCommand = new MoveCommand(token, point);
            await SendCommand(moveCommand);

            //Wait for interactivity
            jogger.Start(token);
            // If the user does not complete the jog, the point is not saved and the step returns
            // false.
            if (!await jogger.WaitForCompletion())
            {
                return false;
            }

            //Save position.
            var saveXYCommand = new SaveXYCommand(token, point);
            await SendCommand(saveXYCommand);

            return true;
        }
    }

    /// <summary>
    /// Pairs Point1 with GetXY1. The next two classes pair Point2 and Point3 in the same way.
    /// </summary>
    internal class DeckCalibrationStepGetXY1 : DeckCalibrationStepGetXY
    {
        public DeckCalibrationStepGetXY1(InteractiveDeckJog jogger, IRestCommunicator communicator, string token) : base(jogger, MoveCommand.enCalibrationMovePoints.Point1, enDeckCalibrationMajorStep.GetXY1, communicator, token)
        {
        }
    }

    internal class DeckCalibrationStepGetXY2 : DeckCalibrationStepGetXY
    {
        public DeckCalibrationStepGetXY2(InteractiveDeckJog jogger, IRestCommunicator communicator, string token) : base(jogger, MoveCommand.enCalibrationMovePoints.Point2, enDeckCalibrationMajorStep.GetXY2, communicator, token)
        {
        }
    }

    internal class DeckCalibrationStepGetXY3 : DeckCalibrationStepGetXY
    {
        public DeckCalibrationStepGetXY3(InteractiveDeckJog jogger, IRestCommunicator communicator, string token) : base(jogger, MoveCommand.enCalibrationMovePoints.Point3, enDeckCalibrationMajorStep.GetXY3, communicator, token)
        {
        }
    }
}
