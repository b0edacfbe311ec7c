/*
 * Adjusts the screen before start. On a multiplex plate whose first dose uses a timer-driven test
 * phase, it hides the overview display's multiplex UI. It then has the main form build the
 * pipetting dialog for the plate and experiment settings, passing whether robot pipetting is
 * configured. Finally it marks the data source as not connected in the experiment controls.
 */
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.ScreenControls.Interfaces;
using Branelor.Multiwell.Settings;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls
{
    internal class UpdateUI : ExperimentPrepareAction
    {
        private readonly MultiwellSettings settings;
        private readonly InfoPlate plate;
        private readonly IMultiwellScreen mainForm;
        private readonly MultiwellOverviewDisplay overviewDisplay;
        private readonly IExperimentControls experimentControls;

        public UpdateUI(MultiwellSettings settings, InfoPlate plate, IMultiwellScreen mainForm, MultiwellOverviewDisplay overviewDisplay, IExperimentControls experimentControls)
        {
            this.settings = settings;
            this.plate = plate;
            this.mainForm = mainForm;
            this.overviewDisplay = overviewDisplay;
            this.experimentControls = experimentControls;
        }

        public override System.Threading.Tasks.Task<ResultTuple> PrepareForStart()
        {
            // Only the phase timing of dose index 0 decides whether the multiplex UI is hidden.
            // The timers of later doses are not checked.
            PhaseTimingSettings phaseTiming = settings.ExperimentSettings.GetPhaseTimingForDoseIndex(0);
            if (plate.IsMultiplexPlate() && phaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.Timer) //Use timer for mux plate recorder sweeps
                overviewDisplay.SetMuxUIVisible(false);

            mainForm.ConstructPipetDialog(plate, settings.ExperimentSettings, UsesLiquidHandler());
            experimentControls.SetDataSourceConnected(false);

            return System.Threading.Tasks.Task.FromResult(ResultTuple.CreateOkTuple());
        }

        private bool UsesLiquidHandler()
        {
            // Only the Robot pipetting setting is passed to the dialog as using a liquid handler.
            return settings.ExperimentDefinition.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot;
        }
    }
}
