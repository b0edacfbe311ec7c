/*
 * Collects flags about the current run into one config and passes it to the state handler to set
 * up the experiment flow. The flags are: replay source, multiplex plate, a plate-region filter
 * wait in progress, Sysavik automatic boot, robot pipetting, and an unlinked Sysavik headstage.
 * Each flag is read from the live objects at the moment PrepareForStart runs.
 */
using Branelor.Multiwell.Settings;
using Branelor.Tools;
using VelvaVia;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls
{
    internal class CreateExperimentStateMachine : ExperimentPrepareAction
    {
        private readonly IVelvaVia velvaVia;
        private readonly ExperimentStateHandler stateHandler;
        private readonly PlateRegionHandler plateRegionHandler;
        private readonly MultiwellSettings settings;

        public CreateExperimentStateMachine(IVelvaVia velvaVia, ExperimentStateHandler stateHandler, PlateRegionHandler plateRegionHandler, MultiwellSettings settings)
        {
            this.velvaVia = velvaVia;
            this.stateHandler = stateHandler;
            this.plateRegionHandler = plateRegionHandler;
            this.settings = settings;
        }

        public override System.Threading.Tasks.Task<ResultTuple> PrepareForStart()
        {
            var autoConfig = new ExperimentStateHandler.ExperimentStateMachineConfig
            {
                IsReplayer = IsReplayMode(),
                IsMultiplexPlate = IsMultiplex(),
                PlateRegionSwitchInProgress = plateRegionHandler.FilterWaitInProgress,
                AutoBootHeadstage = IsSysavikWithAutoBoot(),
                UseLiquidHandler = UsesLiquidHandler(),
                HeadstagePoweredDown = IsSysavikPoweredDown()
            };

            stateHandler.PrepareExperimentFlow(autoConfig);

            return System.Threading.Tasks.Task.FromResult(ResultTuple.CreateOkTuple());
        }

        private bool IsSysavikPoweredDown()
        {
            // Only a MultiwellSysavik source can be reported as powered down. All other sources,
            // and a missing source, give false.
            if (velvaVia.DataSource != null && velvaVia.DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
                return !(velvaVia.DataSource as IMultiwellDataSource)?.IsLinked ?? false;

            return false;
        }

        private bool IsSysavikWithAutoBoot()
        {
            // All three must hold: a source exists, it is MultiwellSysavik, and its
            // AutomaticHeadstageBoot setting is on.
            return velvaVia.DataSource != null && velvaVia.DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik &&
                   velvaVia.DataSource.Settings.AutomaticHeadstageBoot;
        }

        private bool IsReplayMode()
        {
            // A null data source is not a FileReplayerDataSource, so the result is false in that
            // case.
            return velvaVia.DataSource is FileReplayerDataSource;
        }

        private bool IsMultiplex()
        {
            return velvaVia.PlateHandler.Plate.IsMultiplexPlate();
        }

        private bool UsesLiquidHandler()
        {
            // Same pipetting test as in UpdateUI: only the Robot setting counts as using a liquid
            // handler.
            return settings.ExperimentDefinition.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot;
        }
    }
}
