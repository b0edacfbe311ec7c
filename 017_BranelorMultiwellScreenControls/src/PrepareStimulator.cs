/*
 * Forwards to the stimulation control's own start preparation and then reports OK. It has no
 * Rollback of its own, so the base class's empty one applies.
 */
using Branelor.Multiwell.ScreenControls.Stimulation;
using Branelor.Tools;

namespace Branelor.Multiwell.ScreenControls
{
    internal class PrepareStimulator : ExperimentPrepareAction
    {
        private readonly StimulationControl stimulationControl;

        public PrepareStimulator(StimulationControl stimulationControl)
        {
            this.stimulationControl = stimulationControl;
        }

        public override System.Threading.Tasks.Task<ResultTuple> PrepareForStart()
        {
            stimulationControl.PrepareStartExperiment();

            return System.Threading.Tasks.Task.FromResult(ResultTuple.CreateOkTuple());
        }
    }
}
