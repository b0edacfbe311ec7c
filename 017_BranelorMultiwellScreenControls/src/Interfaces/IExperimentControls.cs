/*
 * Defines a hostable experiment-control panel. It exposes its WinForms Control and raises command
 * and explore-dose events back to its host. The host pushes device, plate, dose and task state
 * into it through setter calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Branelor.Multiwell.ScreenControls.Interfaces
{
    public interface IExperimentControls
    {
        Control Control { get; }

        event EventHandler<CommandEventArgs> EvtCommand;
        event EventHandler<ExploreDoseEventArgs> EvtExploreDoseChanged;

        void Initialize(Settings.MultiwellSettings.enApplication application);

        void SetActiveDose(int doseIndex);

        void SetCurrentPhaseCountDown(int remainingSeconds);

        void SetDataSourceConnected (bool connected);
        /// <summary>
        /// Doses arrive as display strings, while SetActiveDose selects one by integer index.
        /// </summary>
        void SetDilutionSeries(List<string> doses);
        void SetPlateInserted(bool inserted);

        void SetPlateMoving(bool moving);
        void SetLedStimulatorConnected (bool connected);

        void SetTaskState(enTask task, enTaskState state);
        /// <summary>
        /// This overload also carries the experiment phase, so the panel can show phase-specific
        /// state alongside the task state.
        /// </summary>
        void SetTaskState(enTask task, enTaskState state, ExperimentStateHandler.enExperimentPhase phase);

        void ApplyHeadstageType(GalmeNex.DataSourceSettings.enDataSource dataSource, bool automaticHeadstageBoot);
        void SetHeadstagePowered(bool powered);
        void SetSysavikPlateInserted(bool incubatorPlateInserted);

        /// <summary>
        /// Takes a connection-state enum rather than the bool used by the other connection setters.
        /// </summary>
        void SetMeaXpressConnected(Pipet.Commands.enBranelorProtocolServerConnectionState connected);

        /// <summary>
        /// Unlike ISettingsControls, this receives the experiment settings as well as the
        /// definition.
        /// </summary>
        void ApplyExperimentDefinition(Settings.ExperimentDefinitionSettings definition,
                                       Multiwell.Settings.ExperimentSettings experimentSettings);
    }
}
