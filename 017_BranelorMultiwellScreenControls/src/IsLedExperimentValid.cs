/*
 * Non-skippable start condition. When the system and the LED stimulator are both connected and the
 * StimulateLed task is not idle, the plate's well count must equal the stimulator's well count;
 * otherwise an error is shown.
 */
using Branelor.Tools;
using VelvaVia;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls
{
    public class IsLedExperimentValid : ExperimentStartCondition
    {
        private readonly IVelvaVia velvaVia;
        private readonly InfoPlate plate;
        private readonly TaskStateHandler stateHandler;

        public IsLedExperimentValid(IVelvaVia velvaVia, InfoPlate plate, TaskStateHandler stateHandler, ResultVisualizer visualizer) : base("Invalid OptoStim Device", visualizer, false)
        {
            this.velvaVia = velvaVia;
            this.plate = plate;
            this.stateHandler = stateHandler;
        }

        protected override ResultTuple PerformCheck()
        {
            // In any of these cases the well counts are not compared, and the check passes.
            if (!velvaVia.IsConnected || !velvaVia.LedStimulator.IsConnected || stateHandler.GetState(enTask.StimulateLed) == enTaskState.Idle)
                return ResultTuple.CreateOkTuple();

            if (plate.WellCount != velvaVia.LedStimulator.StimulatorInfo.NumWells)
                return ResultTuple.CreateFailTuple($"The well count of the LED stimulator ({velvaVia.LedStimulator.StimulatorInfo.NumWells}) " +
                    $"and the plate ({plate.WellCount}) does not match!");

            return ResultTuple.CreateOkTuple();
        }
    }
}
