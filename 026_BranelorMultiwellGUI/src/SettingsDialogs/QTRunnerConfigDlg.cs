/*
 * Edits the QT detector and QT runner settings for each well of each experiment through an
 * embedded QTRunnerSettingsDlg, keeping all edits in a local collection filled from the handler's
 * QTSettings. The QT runner part holds a single OverwriteManualQT flag per well, kept in a
 * dictionary keyed by well. That flag is mirrored into the local QT settings, and Populate copies
 * it back, so both stores stay in step. Copy commands built by MakeCommand read values from a
 * source well and target a destination well. SendRunnerConfigs then turns every active well into a
 * QTRunnerConfig.
 */
using System;
using System.Collections.Generic;
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using System.Windows.Forms;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Settings.Units;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{    
    public class QTRunnerConfigDlg : BaseRunnerConfigDlg
    {
        /// <summary>
        /// Edits are made here, indexed by experiment and then well, rather than on the handler's
        /// QTSettings; ResetLocalSettings refills it from the handler.
        /// </summary>
        private QTAnalysisSettingsCollection localQTSettings;

        private QTRunnerSettingsDlg qtRunnerSettingsDlg = new QTRunnerSettingsDlg();
        /// <summary>
        /// Keyed by well only, not by experiment. BuildDisplay fills one entry per well, and
        /// Populate refreshes the flag from localQTSettings each time a well is shown.
        /// </summary>
        private Dictionary<WellIdentifier, QTRunnerSettings> runnerSettings = new Dictionary<WellIdentifier, QTRunnerSettings>();
        
        public QTRunnerConfigDlg(AnalyzerSettingsCollection settings, CardioAnalysisSettingsHandler settingsHandler, ExperimentIdentifier exp, 
                                 WellIdentifier well, bool isRunning) :
         
            base(enAnalysisInstrument.QTRunner, settings, settingsHandler, exp, well, isRunning)
        {
            Initialize(qtRunnerSettingsDlg);
            this.Text = "QT Analysis Configuration";

            localQTSettings = new QTAnalysisSettingsCollection();
            // ResetLocalSettings repeats this same CloneFrom call to drop local edits.
            localQTSettings.CloneFrom(settingsHandler.QTSettings);
        }    

        protected override void PushSettingToDialog<T>(RunnerSettingsCommand<T> command, T value)
        {
            // Routes a command's value by instrument: detector fields go to EnterQTSetting and the
            // runner flag to EnterRunnerSetting, and both repaint with Populate. Other instruments
            // are ignored.
            switch (command.SettingState.Instrument)
            {
                case SettingStateChange<T>.enAnalyzerInstrument.QTDetector:
                    qtRunnerSettingsDlg.EnterQTSetting(command.SettingState.FieldName, value);
                    qtRunnerSettingsDlg.Populate();
                    break;
                case SettingStateChange<T>.enAnalyzerInstrument.QTRunner:
                    qtRunnerSettingsDlg.EnterRunnerSetting(command.SettingState.FieldName, value);
                    qtRunnerSettingsDlg.Populate(); 
                    break;
                default:
                    break;
            }
        }

        protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
        {
            switch (command.SettingState.Instrument)
            {
                case SettingStateChange<T>.enAnalyzerInstrument.QTDetector:
                    // A well that is missing from the experiment's QT collection is skipped
                    // without error.
                    if (localQTSettings[command.ExperimentID].ContainsKey(command.WellID))
                    {
                        localQTSettings[command.ExperimentID][command.WellID].ModifySetting(command.SettingState.FieldName, value);
                    }                   
                    break;
                case SettingStateChange<T>.enAnalyzerInstrument.QTRunner:
                    if (runnerSettings.ContainsKey(command.WellID))
                    {
                        runnerSettings[command.WellID].ModifySetting(command.SettingState.FieldName, value);
                        // The flag is also written into the QT analysis settings because Populate
                        // copies it from there back into runnerSettings; without this line the
                        // next Populate would undo the change.
                        if (command.SettingState.FieldName.Equals("OverwriteManualQT"))
                        {
                            localQTSettings[command.ExperimentID][command.WellID].OverwriteManualQT = Convert.ToBoolean(value);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        protected override void BuildDisplay()
        {
            // Create the runner settings for each well despite the fact QT runner settings are a single item (boolean) to avoid more code
            // than is necessary for this relatively trivial additional setting
            foreach (ExperimentIdentifier exp in settings.Keys)
            {
                // Each well index is combined with the experiment's Guid to form the
                // WellIdentifier key used by the other methods.
                List<int> wells = GetWellsForCompound(exp);

                foreach (int index in wells)
                {
                    WellIdentifier well = new WellIdentifier(exp.ExperimentGuid, index);
                    // Every entry starts as false. The real value comes from localQTSettings when
                    // Populate runs for that well.
                    runnerSettings[well] = new QTRunnerSettings(false);
                }
            }

            // runnerSettings is filled first so that lookups by well in Populate, MakeCommand and
            // GenerateConfigs find an entry.
            base.BuildDisplay();
        }

        protected override void Populate(ExperimentIdentifier compID, WellIdentifier wellID)
        {
            qtRunnerSettingsDlg.PopulateQT(localQTSettings[compID][wellID], settings[compID].DataSourceSettings);
            // The offset limit is the averager's PostInterval for the same well, the same bound
            // MakeCommand applies when copying SearchIntervalStopOffset.
            qtRunnerSettingsDlg.SetQTOffsetMaximum(((CardioAnalysisSettingsHandler)settingsHandler).AveragerSettings[compID][wellID].PostInterval);
            // Syncs the runner flag from the QT settings before the runner panel is shown, so both
            // panels show the same value.
            runnerSettings[wellID].OverwriteManualQT = localQTSettings[compID][wellID].OverwriteManualQT;
            qtRunnerSettingsDlg.PopulateRunner(runnerSettings[wellID]);
        }

        protected override void SendRunnerConfigs()
        {
            QTRunnerConfigList configs = GenerateConfigs();

            // When no well is active, the list is empty and no event is raised.
            if (configs.Count > 0)
                SignalRunnerConfig(new RunnerConfigEventArgs(enAnalysisInstrument.QTRunner, configs));
        }

        private QTRunnerConfigList GenerateConfigs()
        {
            var configs = new QTRunnerConfigList();

            foreach (ExperimentIdentifier exp in settings.Keys)
            {
                var wells = GetWellsForCompound(exp);

                foreach (int index in wells)
                {
                    WellIdentifier wellID = new WellIdentifier(exp.ExperimentGuid, index);

                    // Inactive wells get no config. Active wells take their flag from
                    // runnerSettings and their detector settings from the local collection.
                    if (IsActiveWell(exp, wellID))
                    {
                        var config = new QTRunnerConfig();

                        config.ExperimentID = exp;
                        config.WellID = wellID;
                        config.OverwriteManual = runnerSettings[config.WellID].OverwriteManualQT;
                        config.AnalysisSettings = localQTSettings[config.ExperimentID][config.WellID];
                        configs.Add(config);
                    }
                }
            }

            return configs;
        }

        protected override void FillTree(TreeView tree)
        {
            // The child texts "QT Detector" and "QT Runner" must match the keys
            // MakeWellCommandList reads from checkedItems; the Dictionary indexer throws
            // KeyNotFoundException for a missing key.
            TreeNode allSettings = new TreeNode("All settings");

            TreeNode breathAverager = GenerateTreeNodeList(tree, MakeQTDetectorTreeViewLabels());
            breathAverager.Text = "QT Detector";
            allSettings.Nodes.Add(breathAverager);

            breathAverager = GenerateTreeNodeList(tree, MakeQTRunnerTreeViewLabels());
            breathAverager.Text = "QT Runner";
            allSettings.Nodes.Add(breathAverager);

            tree.Nodes.Add(allSettings);
        }

        /// <summary>
        /// These labels must match the cases in MakeQTDetectorCommandList, which maps each one to a
        /// settings field name.
        /// </summary>
        private Dictionary<string, bool> MakeQTDetectorTreeViewLabels()
        {
            return new Dictionary<string, bool>
            {
                { "Search Start Offset", true },
                { "Search Stop Offset", true },
                { "T Detection Target", true },
                { "Noise Suppression", true },
                { "Peak Factor", true },
                { "Inter-Peak Noise Time", true }
            };
        }

        /// <summary>
        /// Its single label maps to the OverwriteManualQT field in MakeQTRunnerCommandList.
        /// </summary>
        private Dictionary<string, bool> MakeQTRunnerTreeViewLabels()
        {
            return new Dictionary<string, bool>
            {
                { "Overwrite Manual QT", true }
            };
        }

        #region Support for copy command

        /// <summary>
        /// Builds the commands that copy each checked setting from one well to another, detector
        /// settings first and then runner settings.
        /// </summary>
        protected override List<ICommand> MakeWellCommandList(Dictionary<string, List<string>> checkedItems, ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment,
                                                              WellIdentifier fromWellID, WellIdentifier toWellID)
        {
            List<ICommand> commands = new List<ICommand>();

            commands.AddRange(MakeQTDetectorCommandList(checkedItems["QT Detector"], fromExperiment, toExperiment, fromWellID, toWellID));
            commands.AddRange(MakeQTRunnerCommandList(checkedItems["QT Runner"], fromExperiment, toExperiment, fromWellID, toWellID));

            return commands;
        }

        private List<ICommand> MakeQTDetectorCommandList(List<string> fieldNames, ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment,
                                                         WellIdentifier fromWellID, WellIdentifier toWellID)
        {
            List<ICommand> commands = new List<ICommand>();

            foreach (var fieldName in fieldNames)
            {
                string field = "";

                // Converts the label shown in the tree into the property name that GetSetting and
                // ModifySetting expect.
                switch (fieldName)
                {
                    case "Search Start Offset":
                        field = "SearchIntervalStartOffset";
                        break;
                    case "Search Stop Offset":
                        field = "SearchIntervalStopOffset";
                        break;
                    case "T Detection Target":
                        field = "TDetectionMode";
                        break;
                    case "Noise Suppression":
                        field = "NoiseSuppression";
                        break;
                    case "Peak Factor":
                        field = "PeakFactor";
                        break;
                    case "Inter-Peak Noise Time":
                        field = "InterPeakNoiseTime";
                        break;
                }

                // The generic type must match the stored setting's type, because MakeCommand casts
                // the boxed value to T. For example, "Peak Factor" becomes "PeakFactor" and
                // MakeCommand<int>, while "Search Stop Offset" falls to MakeCommand<long>.
                if (field == "NoiseSuppression" || field == "PeakFactor")
                {
                    commands.Add(MakeCommand<int>(SettingStateChange<int>.enAnalyzerInstrument.QTDetector, field, fromExperiment, toExperiment, fromWellID, toWellID));
                }
                else if (field == "TDetectionMode")
                {
                    commands.Add(MakeCommand<string>(SettingStateChange<string>.enAnalyzerInstrument.QTDetector, field, fromExperiment, toExperiment, fromWellID, toWellID));
                }
                else 
                {
                    commands.Add(MakeCommand<long>(SettingStateChange<long>.enAnalyzerInstrument.QTDetector, field, fromExperiment, toExperiment, fromWellID, toWellID));
                }
            }

            return commands;
        }

        private List<ICommand> MakeQTRunnerCommandList(List<string> fieldNames, ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment,
                                                       WellIdentifier fromWellID, WellIdentifier toWellID)
        {
            List<ICommand> commands = new List<ICommand>();

            foreach (var fieldName in fieldNames)
            {
                string field = "";

                switch (fieldName)
                {
                    case "Overwrite Manual QT":
                        field = "OverwriteManualQT";
                        break;
                    case "Doses":
                        field = "Doses";
                        break;
                }

				// OverwriteManualQT is copied as bool, matching the QTRunnerSettings property.
				if (field == "OverwriteManualQT")
                {
                    commands.Add(MakeCommand<bool>(SettingStateChange<bool>.enAnalyzerInstrument.QTRunner, field, fromExperiment, toExperiment, fromWellID, toWellID));
                }
                else if (field == "Doses")
                {
                    commands.Add(MakeCommand<List<string>>(SettingStateChange<List<string>>.enAnalyzerInstrument.QTRunner, field, fromExperiment, toExperiment, fromWellID, toWellID));
                }
            }

            return commands;
        }

        /// <summary>
        /// Make the commands required to copy a setting from one well to another
        /// </summary>
        private RunnerSettingsCommand<T> MakeCommand<T>(SettingStateChange<T>.enAnalyzerInstrument instrument, string field, ExperimentIdentifier fromExperiment, 
                                                        ExperimentIdentifier toExperiment, WellIdentifier fromWellID, WellIdentifier toWellID)
        {
            // NewValue is read from the source well and OldValue from the target well, so the
            // command carries both the value to apply and the value it replaces.
            RunnerSettingsCommand<T> command = new RunnerSettingsCommand<T>();
            SettingStateChange<T> settingState = new SettingStateChange<T>();

            settingState.Instrument = instrument;
            settingState.FieldName = field;

            switch (instrument)
            {
                case SettingStateChange<T>.enAnalyzerInstrument.QTDetector:
                    settingState.NewValue = (T)localQTSettings[fromExperiment][fromWellID].GetSetting(field);
                    settingState.OldValue = (T)localQTSettings[toExperiment][toWellID].GetSetting(field);

                    // The copied stop offset is capped at the target well's averager PostInterval.
                    // For example, a source offset of 300 and a target PostInterval of 250 set
                    // NewValue to 250, while 200 against 250 is copied unchanged. T is long here,
                    // matching the long branch in MakeQTDetectorCommandList.
                    if (field == "SearchIntervalStopOffset")
                    {
                        long averagerPost = ((CardioAnalysisSettingsHandler)settingsHandler).AveragerSettings[toExperiment][toWellID].PostInterval;
                        long copyPost = localQTSettings[fromExperiment][fromWellID].SearchIntervalStopOffset;
                        if (averagerPost < copyPost)
                        {
                            settingState.NewValue = (T)((CardioAnalysisSettingsHandler)settingsHandler).AveragerSettings[toExperiment][toWellID].GetSetting("PostInterval");
                            
                        }
                    }

                    break;
                case SettingStateChange<T>.enAnalyzerInstrument.QTRunner:
                    // Runner settings are looked up by well only, so the experiments play no part
                    // in this lookup.
                    settingState.NewValue = (T)runnerSettings[fromWellID].GetSetting(field);
                    settingState.OldValue = (T)runnerSettings[toWellID].GetSetting(field);
                    break;
            }

            command.SettingState = settingState;
            // The command is addressed to the destination, and PushSettingToLocalSettings uses
            // these IDs to find the entry to change.
            command.ExperimentID = toExperiment;
            command.WellID = toWellID;
            // Executing or undoing the command goes through OnExecuteCommand and
            // OnUnExecuteCommand, which receive this command with its SettingState.
            command.EvtExecute += new Action<RunnerSettingsCommand<T>>(OnExecuteCommand);
            command.EvtUnExecute += new Action<RunnerSettingsCommand<T>>(OnUnExecuteCommand);

            return command;
        }

        #endregion

        protected override void ResetLocalSettings()
        {
            // Replaces the local QT edits with the handler's values. runnerSettings is not touched
            // here, but Populate re-syncs its flag from the refreshed collection.
            localQTSettings.CloneFrom(((CardioAnalysisSettingsHandler)settingsHandler).QTSettings);
            
        }

        /// <summary>
        /// Per-well holder for the runner's one setting. Access by field name goes through
        /// reflection and is limited to "OverwriteManualQT".
        /// </summary>
        public class QTRunnerSettings
        {
            public bool OverwriteManualQT { get; set; }

            public QTRunnerSettings(bool overwriteManualQT)
            {
                OverwriteManualQT = overwriteManualQT;
            }

            public void ModifySetting<T>(string fieldName, T value)
            {
                // Any exception from reflection, such as SetValue with a value that is not a bool,
                // is caught, and the flag keeps its old value.
                try
                {
                    if (fieldName == "OverwriteManualQT")
                    {
                        GetType().GetProperty(fieldName).SetValue(this, value, null);
                    }
                }
                catch
                {
                }
            }

            public object GetSetting(string fieldName)
            {
                try
                {
                    if (fieldName == "OverwriteManualQT")
                    {
                        return GetType().GetProperty(fieldName).GetValue(this, null);
                    }
                }
                catch
                {
                }

                // Any other field name, or a failed read, returns null.
                return null;
            }
        }
    }
}
