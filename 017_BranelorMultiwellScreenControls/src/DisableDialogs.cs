/*
 * Disables the controls of each settings dialog that is open: data source, stimulator, and LED
 * stimulator including its auto-sync controls. This keeps their settings from changing while the
 * experiment starts. Rollback enables the controls again. Whether a dialog is open is read from
 * its class's static IsShowing flag, and the change is applied to the instance passed in.
 */
using Branelor.Tools;
using Branelor.Multiwell.GUI.SettingsDialogs;
using VelvaVia;

namespace Branelor.Multiwell.ScreenControls
{
    internal class DisableDialogs : ExperimentPrepareAction
    {
        private readonly DataSourceSettingsDlg dataSourceSettingsDlg;
        private readonly IDataSource dataSource;
        private readonly StimulatorSettingsDlg stimulatorSettingsDlg;
        private readonly LedStimulatorConfigDlg ledStimulatorSettingsDlg;

        public DisableDialogs(DataSourceSettingsDlg dataSourceSettingsDlg, IDataSource dataSource, StimulatorSettingsDlg stimulatorSettingsDlg, LedStimulatorConfigDlg ledStimulatorSettingsDlg)
        {
            this.dataSourceSettingsDlg = dataSourceSettingsDlg;
            this.dataSource = dataSource;
            this.stimulatorSettingsDlg = stimulatorSettingsDlg;
            this.ledStimulatorSettingsDlg = ledStimulatorSettingsDlg;
        }

        public override System.Threading.Tasks.Task<ResultTuple> PrepareForStart()
        {
            if (DataSourceSettingsDlg.IsShowing)
                dataSourceSettingsDlg.EnableControls(false, false);
            if (StimulatorSettingsDlg.IsShowing)
                stimulatorSettingsDlg.EnableControls(false);
            if (LedStimulatorConfigDlg.IsShowing)
            {
                ledStimulatorSettingsDlg.EnableControls(false);
                ledStimulatorSettingsDlg.EnableAutoSyncControls(false);
            }

            return System.Threading.Tasks.Task.FromResult(ResultTuple.CreateOkTuple());
        }

        public override void Rollback()
        {
            // Rollback does not simply pass true. With a FileReplayerDataSource every argument is
            // false, so the controls stay disabled in replay mode. Dialogs closed in the meantime
            // are skipped.
            if (DataSourceSettingsDlg.IsShowing)
                dataSourceSettingsDlg.EnableControls(!IsReplayMode(), !IsReplayMode());
            if (StimulatorSettingsDlg.IsShowing)
                stimulatorSettingsDlg.EnableControls(!IsReplayMode());
            if (LedStimulatorConfigDlg.IsShowing)
            {
                ledStimulatorSettingsDlg.EnableControls(!IsReplayMode());
                ledStimulatorSettingsDlg.EnableAutoSyncControls(!IsReplayMode());
            }
        }

        private bool IsReplayMode()
        {
            // A null data source counts as not replaying, so Rollback enables the controls.
            return dataSource is FileReplayerDataSource;
        }
    }
}
