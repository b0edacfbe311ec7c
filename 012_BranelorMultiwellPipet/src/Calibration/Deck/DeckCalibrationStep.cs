/*
 * Common base for the deck steps. It stores the session token and the major step this instance
 * represents, and passes the communicator and interactive prompt on to BaseCalibrationStep.
 */
using Branelor.Multiwell.Remote;

namespace Branelor.Multiwell.Pipet.Calibration.Deck
{
    public abstract class DeckCalibrationStep : BaseCalibrationStep
    {
        /// <summary>
        /// NotRunning stands for "no current step" in the handler and has no step class. The other
        /// values follow the handler's sequence order.
        /// </summary>
        public enum enDeckCalibrationMajorStep
        {
            NotRunning,
            Start,
            AttachPipette,
            GetZ,
            GetXY1,
            GetXY2,
            GetXY3,
            Finish
        }

        protected readonly string token;

        public enDeckCalibrationMajorStep Step { get; }

        protected DeckCalibrationStep(InteractiveCalibrationStep interactive, enDeckCalibrationMajorStep majorStep, IRestCommunicator communicator, string sessionToken)
            : base(communicator, interactive)
        {
            token = sessionToken;
            Step = majorStep;
        }
        
    }
}
