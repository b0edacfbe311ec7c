/*
 * Configures burst detector runs per experiment and well, working on a local burst settings
 * collection filled from the neuro settings handler's burst settings. Populate shows one well's
 * entry in the embedded burst settings panel. Setting commands update that panel and the local
 * collection, each only when the command names the burst detector. Five tree labels select which
 * burst parameters to copy between wells, and each checked label becomes one command carrying the
 * source and target values. SendRunnerConfigs emits one burst run config per active well, and
 * ResetLocalSettings refills the local collection from the handler.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings.Neuro;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class BurstRunnerConfigDlg : BaseRunnerConfigDlg
    {
        /// <summary>
        /// Panel passed to Initialize in the constructor and refreshed by PushSettingToDialog.
        /// </summary>
        private BurstRunnerSettingsDlg burstRunnerSettingsDlg = new BurstRunnerSettingsDlg();

        /// <summary>
        /// Burst settings indexed by experiment and then by well; this dialog reads and modifies
        /// this collection rather than the handler's BurstSettings.
        /// </summary>
        private BurstAnalysisSettingsCollection localSettingsBurst;

        public BurstRunnerConfigDlg(AnalyzerSettingsCollection settings,
                            NeuroAnalysisSettingsHandler settingsHandler,
                            ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, bool isRunning)
                   :base(enAnalysisInstrument.BurstDetector,
                            settings, settingsHandler, selectedExperiment, selectedWell, isRunning) 
        {
            Initialize(burstRunnerSettingsDlg);
            Text = "Burst Detector Configuration";

            localSettingsBurst = new BurstAnalysisSettingsCollection();
            // Filled with CloneFrom here; ResetLocalSettings repeats CloneFrom on the same
            // instance.
            localSettingsBurst.CloneFrom(settingsHandler.BurstSettings);
        }

        protected override void PushSettingToDialog<T>(RunnerSettingsCommand<T> command, T value)
        {
            // Commands naming any other instrument leave the panel untouched.
            if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.BurstDetector)
            {
                burstRunnerSettingsDlg.EnterBurstSetting(command.SettingState.FieldName, value);
                // Populate follows EnterBurstSetting so the panel redraws with the entered value.
                burstRunnerSettingsDlg.Populate();
            }
        }

        protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
        {
            if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.BurstDetector)
            {
                // The experiment lookup is unguarded, but a well missing from that experiment's
                // collection makes the change a no-op.
                if (localSettingsBurst[command.ExperimentID].ContainsKey(command.WellID))
                    localSettingsBurst[command.ExperimentID][command.WellID].ModifySetting(command.SettingState.FieldName, value);
            }
        }

        protected override void Populate(ExperimentIdentifier compID, WellIdentifier wellID)
        {
             // The entry is cast to BurstDetectorAlgorithmSettings, so entries of any other type
             // cannot be shown; the experiment's data source settings accompany it.
             burstRunnerSettingsDlg.Populate((BurstDetectorAlgorithmSettings)localSettingsBurst[compID][wellID],
                                            settings[compID].DataSourceSettings);
        }

        protected override void SendRunnerConfigs()
        {
            var burstConfigList = GenerateBurstConfigs();
            // With no active wells the list is empty and no event is raised.
            if (burstConfigList.Count > 0)
            {
                SignalRunnerConfig(new RunnerConfigEventArgs(enAnalysisInstrument.BurstDetector, burstConfigList));
            }
        }

        private BurstRunnerConfigList GenerateBurstConfigs()
        {
            var configList = new BurstRunnerConfigList();
            // Nested walk over experiments and their reported wells; a well contributes a config
            // only when IsActiveWell accepts it, so three active wells in one experiment give
            // three configs.
            foreach (var exp in settings.Keys)
            {
                foreach (var wellID in GetWellsForCompound(exp))
                {
                    // The rebuilt identifier, made from the experiment's GUID and the well, is
                    // also the key into localSettingsBurst below.
                    var wellIdentifyer = new WellIdentifier(exp.ExperimentGuid, wellID);
                    if (IsActiveWell(exp, wellIdentifyer))
                    {
                        var cfg = new BurstRunnerConfig();
                        cfg.ExperimentID = exp;
                        cfg.WellID = wellIdentifyer;
                        cfg.AnalysisSettings =(BurstDetectorAlgorithmSettings)localSettingsBurst[cfg.ExperimentID][cfg.WellID];

                        configList.Add(cfg);
                    }
                }
            }
            return configList;
        }

        protected override void FillTree(TreeView tree)
        {
            TreeNode rootNode = new TreeNode("All settings");

            // The node text "Burst Detector" is the key MakeWellCommandList reads from
            // checkedItems.
            TreeNode burstDetectorNode = GenerateTreeNodeList(tree, MakeBurstDetectorTreeViewLabels());
            burstDetectorNode.Text = "Burst Detector";

            rootNode.Nodes.Add(burstDetectorNode);

            tree.Nodes.Add(rootNode);
        }

        private Dictionary<string, bool> MakeBurstDetectorTreeViewLabels()
        {
            // These labels must match the case strings in MakeBurstDetectorCommandList exactly to
            // map to settings fields; every value is true.
            var treeViewItemlabels = new Dictionary<string, bool>();

            treeViewItemlabels.Add("Max. Interval to Start Burst", true);
            treeViewItemlabels.Add("Max. Interval to End Burst", true);
            treeViewItemlabels.Add("Min. Interval Between Bursts", true);
            treeViewItemlabels.Add("Min. Duration of Burst", true);
            treeViewItemlabels.Add("Min. Spike Count in Burst", true);

            return treeViewItemlabels;
        }

        protected override List<ICommand> MakeWellCommandList(Dictionary<string, List<string>> checkedItems,
                                                ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment,
                                                WellIdentifier fromWellID, WellIdentifier toWellID)
        {
            var commandList = new List<ICommand>();

            // Dictionary indexing throws KeyNotFoundException when checkedItems lacks "Burst
            // Detector".
            commandList.AddRange(MakeBurstDetectorCommandList(checkedItems["Burst Detector"],
                fromExperiment, toExperiment, fromWellID, toWellID));

            return commandList;
        }

        List<ICommand> MakeBurstDetectorCommandList(List<string> fieldNames,
                                                    ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment,
                                                    WellIdentifier fromWellID, WellIdentifier toWellID)
        {
            var commandList = new List<ICommand>();

            foreach (var field in fieldNames)
            {
                var fieldName = "";
                // Translates a display label into the settings field name used by GetSetting and
                // ModifySetting; "Min. Spike Count in Burst", for example, becomes MinSpikeCount.
                switch (field)
                {
                    case "Max. Interval to Start Burst":
                        fieldName = "MaxIntervalStart";
                        break;
                    case "Max. Interval to End Burst":
                        fieldName = "MaxIntervalEnd";
                        break;
                    case "Min. Interval Between Bursts":
                        fieldName = "MinIntervalBetween";
                        break;
                    case "Min. Duration of Burst":
                        fieldName = "MinDuration";
                        break;
                    case "Min. Spike Count in Burst":
                        fieldName = "MinSpikeCount";
                        break;
                }

                // MinSpikeCount is built as an int command while the four interval and duration
                // fields are built as long, so each stored value must unbox to the type chosen
                // here.
                if (fieldName == "MinSpikeCount")
                {
                    commandList.Add(MakeCommand<int>(SettingStateChange<int>.enAnalyzerInstrument.BurstDetector,
                                            fieldName, fromExperiment, toExperiment, fromWellID, toWellID));
                }
                else
                {
                    commandList.Add(MakeCommand<long>(SettingStateChange<long>.enAnalyzerInstrument.BurstDetector,
                                               fieldName, fromExperiment, toExperiment, fromWellID, toWellID)); 
                }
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

            if (instrument == SettingStateChange<T>.enAnalyzerInstrument.BurstDetector)
            {
                // The source well supplies NewValue and the target well OldValue; copying a
                // MinSpikeCount of 5 onto a well holding 3 gives NewValue 5 and OldValue 3, with
                // ExperimentID and WellID naming the target.
                settingState.NewValue = (T)localSettingsBurst[fromExperiment][fromWellID].GetSetting(field);
                settingState.OldValue = (T)localSettingsBurst[toExperiment][toWellID].GetSetting(field);
            }

            command.SettingState = settingState;
            command.ExperimentID = toExperiment;
            command.WellID = toWellID;

            // Execution and undo are handled by the inherited OnExecuteCommand and
            // OnUnExecuteCommand.
            command.EvtExecute += OnExecuteCommand;
            command.EvtUnExecute += OnUnExecuteCommand;

            return command;
        }

        /// <summary>
        /// Reset local settings to settings from instrument settings handler
        /// </summary>
        protected override void ResetLocalSettings()
        {
            // The handler field is cast back to NeuroAnalysisSettingsHandler to reach
            // BurstSettings, the constructor's source for this collection.
            localSettingsBurst.CloneFrom(((NeuroAnalysisSettingsHandler)settingsHandler).BurstSettings);
        }

    }
}
