/*
 * Non-skippable start condition on the scheduler. With common phase timing, it rejects only
 * DigitalIn-driven recording phases combined with automatic headstage boot. With per-phase timing,
 * it requires exactly one timing entry for each dilution-series label of the experiment's dose
 * alias.
 */
using Branelor.Multiwell.Settings;
using Branelor.Tools;

namespace Branelor.Multiwell.ScreenControls
{
    public class IsSchedulerCorrectlyConfigured : ExperimentStartCondition
    {
        private readonly MultiwellSettings settings;

        public IsSchedulerCorrectlyConfigured(MultiwellSettings settings, ResultVisualizer visualizer) : base("Invalid Scheduler Configuration", visualizer, false)
        {
            this.settings = settings;
        }

        protected override ResultTuple PerformCheck()
        {
            // if no individual phases are defined there is no need for comparison
            if (settings.ExperimentSettings.HasCommonPhaseTiming)
            {
                // Only both settings together fail. DigitalIn alone or automatic boot alone
                // passes.
                if (settings.ExperimentSettings.CommonPhaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.DigitalIn && settings.DataSourceSettings.AutomaticHeadstageBoot)
                    return ResultTuple.CreateFailTuple("You selected recording phases controlled by the DigitalIn. This option is not compatible with the power off/warmup feature. Select another option for 'Recording Phase Timing'!");
                else
                    return ResultTuple.CreateOkTuple();
            }

            CompoundCollectionConfigurator compoundCollectionConfigurator = new CompoundCollectionConfigurator(settings.ExperimentSettings);
            ExperimentAlias experiment = ExperimentAliasGenerator.GetExperimentAliases(settings.ExperimentDefinition.Experiment);
            // Example: 5 dilution-series labels against 4 scheduler entries fails.
            int phasesUsed = compoundCollectionConfigurator.GetDilutionSeriesLabels(experiment.Dose).Count;

            int phasesDefinedInScheduler = settings.ExperimentSettings.PhaseTimings.Count;

            // A difference in either direction fails, and the message does not say which side is
            // larger.
            if (phasesUsed != phasesDefinedInScheduler)
                return ResultTuple.CreateFailTuple("The number of phases defined in the Scheduler differs from the actual number of recording phases. " +
                                                   "Please use the Experiment Flow Dialog to review and confirm the updated schedule!");
            return ResultTuple.CreateOkTuple();
        }
    }
}
