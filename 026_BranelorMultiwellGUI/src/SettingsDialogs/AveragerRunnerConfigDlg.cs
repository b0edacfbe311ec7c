/*
 * Configures heartbeat averager runs for a set of experiments and wells, working on a local
 * settings collection filled from the cardio settings handler's averager settings. Populate shows
 * one well's entry from that local collection. Setting commands write changes back into the
 * collection through PushSettingToLocalSettings and into the embedded panel through
 * PushSettingToDialog. Checked tree labels become commands that copy Duration Pre or Duration Post
 * from one well to another, mapped to the PreInterval and PostInterval fields. SendRunnerConfigs
 * turns each active well into an averager run config, and ResetLocalSettings refills the local
 * collection from the handler.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings.Cardio;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class AveragerRunnerConfigDlg : BaseRunnerConfigDlg
    {
        /// <summary>
        /// Settings panel passed to Initialize in the constructor; the overrides below refresh it
        /// when a setting command targets the averager.
        /// </summary>
        private AverageRunnerSettingsDlg averageRunnerSettingsDlg = new AverageRunnerSettingsDlg();

        /// <summary>
        /// Per-experiment, per-well averager settings that this dialog reads and modifies in place
        /// of the handler's collection; indexed first by ExperimentIdentifier, then by
        /// WellIdentifier.
        /// </summary>
        private AveragerAnalysisSettingsCollection localAvgSettings;

        public AveragerRunnerConfigDlg(AnalyzerSettingsCollection settings,
                            CardioAnalysisSettingsHandler settingsHandler,
                            ExperimentIdentifier exp, WellIdentifier well, bool isRunning)
                   :base(enAnalysisInstrument.HBAverager,
                            settings, settingsHandler, exp, well, isRunning) 
        {
            Initialize(averageRunnerSettingsDlg);
            Text = "Heartbeat Averager Configuration";

            // The collection is created once and filled with CloneFrom; ResetLocalSettings later
            // calls CloneFrom again on this same instance.
            localAvgSettings = new AveragerAnalysisSettingsCollection();
            localAvgSettings.CloneFrom(settingsHandler.AveragerSettings);
        }

        protected override void PushSettingToDialog<T>(RunnerSettingsCommand<T> command, T value)
        {
            // Commands for other instruments are ignored, so this dialog reacts only to averager
            // setting changes.
            if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.HBAverager)
            {
                averageRunnerSettingsDlg.EnterSetting(command.SettingState.FieldName, value);
                // Populate runs after EnterSetting so the panel shows the value just entered.
                averageRunnerSettingsDlg.Populate();
            }
        }

        protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
        {
            if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.HBAverager)
            {
                // Only the well lookup is guarded: a command for a well that the experiment's
                // collection lacks is dropped without changing anything.
                if (localAvgSettings[command.ExperimentID].ContainsKey(command.WellID))
                    localAvgSettings[command.ExperimentID][command.WellID].ModifySetting(command.SettingState.FieldName, value);
            }
        }

        protected override void Populate(ExperimentIdentifier compID, WellIdentifier wellID)
        {
            // The stored entry is cast to HBAveragerAlgorithmSettings, so every entry in the local
            // collection must be of that type; the experiment's data source settings are passed
            // alongside.
            averageRunnerSettingsDlg.Populate((HBAveragerAlgorithmSettings)localAvgSettings[compID][wellID],
                                            settings[compID].DataSourceSettings);
        }

        protected override void SendRunnerConfigs()
        {
            AveragerRunnerConfigList averagerConfigList = GenerateConfigs();

            // An empty list raises no event, so nothing is signalled when no well is active.
            if (averagerConfigList.Count > 0)
            {
                SignalRunnerConfig(new RunnerConfigEventArgs(enAnalysisInstrument.HBAverager, averagerConfigList));
            }
        }

        AveragerRunnerConfigList GenerateConfigs()
        {
            AveragerRunnerConfigList configList = new AveragerRunnerConfigList();
            // Walks each experiment in settings and each well it reports, keeping only active
            // wells; two experiments with three wells each, four of them active, yield four
            // configs.
            foreach (var exp in settings.Keys)
            {
                foreach (var wellID in GetWellsForCompound(exp))
                {
                    // The identifier is rebuilt from the experiment's GUID and the well, and the
                    // same identifier indexes the local collection below.
                    var wellIdentifyer = new WellIdentifier(exp.ExperimentGuid, wellID);
                    if (IsActiveWell(exp, wellIdentifyer))
                    {
                        var cfg = new AveragerRunnerConfig();
                        cfg.ExperimentID = exp;
                        cfg.WellID = wellIdentifyer;
                        cfg.AnalysisSettings = (HBAveragerAlgorithmSettings)localAvgSettings[cfg.ExperimentID][cfg.WellID];

                        configList.Add(cfg);
                    }
                }
            }
            return configList;
        }

        protected override void FillTree(TreeView tree)
        {
            TreeNode rootNode = new TreeNode("All settings");

            // The group node gets the same literal that MakeWellCommandList later looks up in
            // checkedItems.
            TreeNode hbAveragerNode = GenerateTreeNodeList(tree, MakeAveragerTreeViewLabels());
            hbAveragerNode.Text = "Heartbeat Averager";

            rootNode.Nodes.Add(hbAveragerNode);

            tree.Nodes.Add(rootNode);
        }

        private Dictionary<string, bool> MakeAveragerTreeViewLabels()
        {
            // Each label must equal a case in MakeAveragerCommandList to map to a settings field;
            // every entry's value is true.
            var treeViewItemlabels = new Dictionary<string, bool>();

            treeViewItemlabels.Add("Duration Pre", true);
            treeViewItemlabels.Add("Duration Post", true);

            return treeViewItemlabels;
        }

        protected override List<ICommand> MakeWellCommandList(Dictionary<string, List<string>> checkedItems,
                                                ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment,
                                                WellIdentifier fromWellID, WellIdentifier toWellID)
        {
            var commandList = new List<ICommand>();

            // Dictionary indexing throws KeyNotFoundException if checkedItems has no "Heartbeat
            // Averager" entry.
            commandList.AddRange(MakeAveragerCommandList(checkedItems["Heartbeat Averager"],
                fromExperiment, toExperiment, fromWellID, toWellID));

            return commandList;
        }

        List<ICommand> MakeAveragerCommandList(List<string> fieldNames, 
                                                    ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment,
                                                    WellIdentifier fromWellID, WellIdentifier toWellID)
        {
            var commandList = new List<ICommand>();

            foreach (var field in fieldNames)
            {
                var fieldName = "";
                switch (field)
                {
                    case "Duration Pre":
                        fieldName = "PreInterval";
                        break;
                    case "Duration Post":
                        fieldName = "PostInterval";
                        break;
                }

                // Both averager fields are built as long commands, so the values stored under
                // PreInterval and PostInterval must unbox to long in MakeCommand's cast.
                commandList.Add(MakeCommand<long>(SettingStateChange<long>.enAnalyzerInstrument.HBAverager,
                                            fieldName, fromExperiment, toExperiment, fromWellID, toWellID));
            }
            return commandList;
        }

        RunnerSettingsCommand<T> MakeCommand<T>(SettingStateChange<T>.enAnalyzerInstrument instrument, 
                                                    string field,
                                                    ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment,
                                                    WellIdentifier fromWellID, WellIdentifier toWellID)
        {
            var command = new RunnerSettingsCommand<T>();

            var settingState = new SettingStateChange<T>();
            settingState.Instrument = instrument;
            settingState.FieldName = field;

            if (instrument == SettingStateChange<T>.enAnalyzerInstrument.HBAverager)
            {
                // NewValue is the source well's value and OldValue the target's current one;
                // copying a PreInterval of 200 onto a well holding 100 gives NewValue 200 and
                // OldValue 100, with the command aimed at the target.
                settingState.NewValue = (T)localAvgSettings[fromExperiment][fromWellID].GetSetting(field);
                settingState.OldValue = (T)localAvgSettings[toExperiment][toWellID].GetSetting(field);
            }

            command.SettingState = settingState;
            command.ExperimentID = toExperiment;
            command.WellID = toWellID;

            // Execution and undo go to the inherited OnExecuteCommand and OnUnExecuteCommand
            // handlers.
            command.EvtExecute += OnExecuteCommand;
            command.EvtUnExecute += OnUnExecuteCommand;

            return command;
        }

        /// <summary>
        /// Reset local settings to settings from instrument settings handler
        /// </summary>
        protected override void ResetLocalSettings()
        {
            // The handler field is cast back to CardioAnalysisSettingsHandler to reach
            // AveragerSettings, the same source the constructor filled the collection from.
            localAvgSettings.CloneFrom(((CardioAnalysisSettingsHandler)settingsHandler).AveragerSettings);
        }

    }
}
