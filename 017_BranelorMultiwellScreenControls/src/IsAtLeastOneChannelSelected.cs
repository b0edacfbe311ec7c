/*
 * Skippable start condition that fails if the application control reports no selected channel. The
 * question names the dose-response display by the alias generated for the configured experiment
 * and asks whether to continue anyway.
 */
using Branelor.Multiwell.Settings;
using Branelor.Tools;

namespace Branelor.Multiwell.ScreenControls
{
    public class IsAtLeastOneChannelSelected : ExperimentStartCondition
    {
        private readonly ExperimentDefinitionSettings experiment;
        private readonly CardioNeuroBase applicationControl;

        public IsAtLeastOneChannelSelected(ExperimentDefinitionSettings experiment, CardioNeuroBase applicationControl, ResultVisualizer visualizer) : base("No Selected Channels", visualizer, true)
        {
            this.experiment = experiment;
            this.applicationControl = applicationControl;
        }

        protected override ResultTuple PerformCheck()
        {
            if (!applicationControl.IsAtLeastOneChannelSelected())
            {
                // The alias is looked up only when the check fails, using the experiment type
                // stored at that moment.
                ExperimentAlias experimentAlias = ExperimentAliasGenerator.GetExperimentAliases(experiment.Experiment);
                return ResultTuple.CreateFailTuple($"No channels have been selected for the {experimentAlias.DoseResponse} display. Starting the Explore phase " +
                                                   "for automatic channel selection or manually selecting representative channels before the experiment will fix this." +
                                                   "\n\n" +
                                                   "Do you want to continue with the experiment anyway?");
            }

            return ResultTuple.CreateOkTuple();
        }
    }
}
