/*
 * Hosts the network burst detector settings form inside the shared runner configuration shell and
 * keeps its own per-experiment, per-well collection of network burst settings. Field-copy commands
 * are built from the checked labels in the tree and carry a value from one well to another. When
 * these commands run, their values come back through PushSettingToLocalSettings and
 * PushSettingToDialog. Populate shows one well's entry from the local collection and
 * ResetLocalSettings refills it from the handler. SendRunnerConfigs turns the entry of each active
 * well into a runner config and raises it with SignalRunnerConfig.
 */
#region Includes

using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;

#endregion

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// A shell dialog for the network burst detector settings.
    /// </summary>
    public class NetworkBurstRunnerConfigDlg : BaseRunnerConfigDlg
    {
        #region Private fields

        // local container for the Network Burst Detector settings
        private NetworkBurstDetectorAnalysisSettingsCollection localSettings = null;

        /// <summary>
        /// Container for the designer components.
        /// </summary>
        private IContainer components = null;

        // networkburst detector settings dialog
        private NetworkBurstRunnerSettingsDlg networkBurstSettingsDlg = new NetworkBurstRunnerSettingsDlg();

        #endregion

        #region Constructor and destructor

        /// <summary>
        /// Create a dialog for the network burst detector.
        /// </summary>
        public NetworkBurstRunnerConfigDlg(AnalyzerSettingsCollection settings, NeuroAnalysisSettingsHandler settingsHandler,
            ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, bool isRunning)
            : base(enAnalysisInstrument.NetworkBurstDetector, settings, settingsHandler, selectedExperiment, selectedWell, isRunning)
        {
            Initialize(networkBurstSettingsDlg);

            this.Text = "Network Burst Detector Configuration";

            // The dialog works on its own collection, filled by CloneFrom from the handler's
            // NetworkBurstSettings. ResetLocalSettings repeats that same CloneFrom, and
            // GenerateConfigs reads this collection rather than the handler.
            this.localSettings = new NetworkBurstDetectorAnalysisSettingsCollection();
            this.localSettings.CloneFrom(settingsHandler.NetworkBurstSettings);
        }
        #endregion

        #region Implementation of abstract stuff

        /// <summary>
        /// Commands for any other instrument are ignored. The value is entered into the form by
        /// field name first and Populate is called afterwards, so the redisplay includes the new
        /// value.
        /// </summary>
        protected override void PushSettingToDialog<T>(RunnerSettingsCommand<T> command, T value)
        {
            if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.NetworkBurstDetector)
            {
                this.networkBurstSettingsDlg.EnterSetting(command.SettingState.FieldName, value);
                this.networkBurstSettingsDlg.Populate();
            }
        }

        /// <summary>
        /// Applies a command's value to the local collection only; this method does not touch the
        /// handler. The command's experiment must be a key of localSettings. If that experiment has
        /// no entry for the well, the value is dropped without an error.
        /// </summary>
        protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
        {
            if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.NetworkBurstDetector)
            {
                if (localSettings[command.ExperimentID].ContainsKey(command.WellID))
                {
                    localSettings[command.ExperimentID][command.WellID].ModifySetting(command.SettingState.FieldName, value);
                }
            }
        }

        protected override void Populate(ExperimentIdentifier compID, WellIdentifier wellID)
        {
            int numElectrodes = 12; // default assumption
            // If the plate has no entry for this well, the form is still populated and is given 12
            // electrodes. Otherwise it is given the count of that well's recording electrodes.
            if (settings[compID].Plate.Wells.ContainsKey(wellID.ID))
            {
                numElectrodes = settings[compID].Plate.Wells[wellID.ID].RecordingElectrodes.Count;
            }
            // This indexer is not guarded, so the well must have an entry in
            // localSettings[compID].
            networkBurstSettingsDlg.Populate(this.localSettings[compID][wellID], numElectrodes);
        }

        protected override void SendRunnerConfigs()
        {
            NetworkBurstRunnerConfigList runnerConfigs = GenerateConfigs();
            // An empty list raises no event, so listeners never receive a network burst signal
            // with zero configs.
            if (runnerConfigs.Count > 0)
            {
                SignalRunnerConfig(new RunnerConfigEventArgs(enAnalysisInstrument.NetworkBurstDetector, runnerConfigs));
            }
        }

        // generate the runner configs
        private NetworkBurstRunnerConfigList GenerateConfigs()
        {
            NetworkBurstRunnerConfigList list = new NetworkBurstRunnerConfigList();
            // Produces one config per active well, in experiment-then-well order. For example, two
            // experiments with wells {1,2,3} and {4,5}, where wells 1, 3 and 5 pass IsActiveWell,
            // give three configs.
            foreach (var experimentID in this.settings.Keys) // iterate over experiments
            {
                foreach (int wellId in GetWellsForCompound(experimentID)) // wettID is analog to a dose point
                {
                    WellIdentifier wellIdentifier = new WellIdentifier(experimentID.ExperimentGuid, wellId);
                    if (IsActiveWell(experimentID, wellIdentifier)) // check if config is ok and well containsSelected settings    
                    {
                        NetworkBurstRunnerConfig runner = new NetworkBurstRunnerConfig();
                        runner.ExperimentID = experimentID;
                        runner.WellID = wellIdentifier;
                        // Settings are taken from the local collection, so values edited in this
                        // dialog reach the runner without passing through the handler.
                        runner.AnalysisSettings = localSettings[runner.ExperimentID][runner.WellID];
                        list.Add(runner);
                    }
                }
            }
            return list;
        }

        // fill the tree view with elements
        protected override void FillTree(TreeView tree)
        {
            // The tree has two levels below the root: "All settings", then "Network Burst
            // Detector", then one node per field label. MakeWellCommandList uses the same group
            // text as its checkedItems key.
            TreeNode rootNode = new TreeNode("All settings");
            TreeNode collNode = GenerateTreeNodeList(tree, this.MakeNetworkBurstDetectorTreeViewLabels());
            collNode.Text = "Network Burst Detector";
            rootNode.Nodes.Add(collNode);
            tree.Nodes.Add(rootNode);
        }

        // make the list of fields for the networkburst detector configuration
        private Dictionary<string, bool> MakeNetworkBurstDetectorTreeViewLabels()
        {
            // Every label added here needs a matching case in MakeNetworkBurstDetectorCommandList,
            // which maps it to the internal field name passed to GetSetting and ModifySetting.
            // Dictionary.Add throws if the same label is added twice.
            Dictionary<string, bool> fieldList = new Dictionary<string, bool>();
            fieldList.Add("Min. Participating Channels", true);
            fieldList.Add("Min. Simultaneous Channels", true);
            fieldList.Add("Spike Count Mode", true);

            return fieldList;
            }

        protected override List<ICommand> MakeWellCommandList(
            Dictionary<string, List<string>> checkedItems,
            ExperimentIdentifier fromExperiment,
            ExperimentIdentifier toExperiment,
            WellIdentifier fromWellID,
            WellIdentifier toWellID)
        {
            // generate well wise commands 
            List<ICommand> commands = new List<ICommand>();

            // checkedItems must contain the "Network Burst Detector" key; otherwise the Dictionary
            // indexer throws KeyNotFoundException.
            commands.AddRange(MakeNetworkBurstDetectorCommandList(
                checkedItems["Network Burst Detector"],
                fromExperiment,
                toExperiment,
                fromWellID,
                toWellID));

            return commands;
        }

        private List<ICommand> MakeNetworkBurstDetectorCommandList(
            List<string> fieldNames,
            ExperimentIdentifier fromExperiment,
            ExperimentIdentifier toExperiment,
            WellIdentifier fromWellID,
            WellIdentifier toWellID)
        {
            List<ICommand> commands = new List<ICommand>();
            foreach (string fieldName in fieldNames)
            {
                string internalFieldName = "";
                switch (fieldName)
                {
                    case "Min. Participating Channels":
                        internalFieldName = "MinChannelsActive";
                        break;
                    case "Min. Simultaneous Channels":
                        internalFieldName = "MinSimultaneousChannels";
                        break;
                    case "Spike Count Mode":
                        internalFieldName = "SpikeCountMode";
                        break;
                }

                // SpikeCountMode is the only string field, and every other name is built as an int
                // command. T must match the runtime type that GetSetting returns, because
                // MakeCommand casts to it. For example, "Min. Simultaneous Channels" maps to
                // MinSimultaneousChannels and produces MakeCommand<int>.
                if (internalFieldName == "SpikeCountMode")
                    commands.Add(this.MakeCommand(SettingStateChange<string>.enAnalyzerInstrument.NetworkBurstDetector, internalFieldName,
                        fromExperiment, toExperiment, fromWellID, toWellID));
                else
                    commands.Add(this.MakeCommand(SettingStateChange<int>.enAnalyzerInstrument.NetworkBurstDetector, internalFieldName,
                        fromExperiment, toExperiment, fromWellID, toWellID));
            }

            return commands;
        }

        private RunnerSettingsCommand<T> MakeCommand<T>(SettingStateChange<T>.enAnalyzerInstrument instrument, string field,
               ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment,
               WellIdentifier fromWellID, WellIdentifier toWellID)
        {
            var cmd = new RunnerSettingsCommand<T>();
            var setting = new SettingStateChange<T>();
            setting.Instrument = instrument;
            setting.FieldName = field;

            // NewValue is read from the source well and OldValue from the target well, and the
            // command is addressed to the target. For example, copying MinChannelsActive from a
            // well holding 5 to a well holding 3 gives NewValue 5 and OldValue 3, tagged with the
            // second well.
            if (instrument == SettingStateChange<T>.enAnalyzerInstrument.NetworkBurstDetector) 
            {
                setting.NewValue = (T)this.localSettings[fromExperiment][fromWellID].GetSetting(field);
                setting.OldValue = (T)this.localSettings[toExperiment][toWellID].GetSetting(field);
            }
            cmd.SettingState = setting;
            cmd.ExperimentID = toExperiment;
            cmd.WellID = toWellID;

            // The base dialog's OnExecuteCommand and OnUnExecuteCommand handlers receive this
            // command's execute and undo events.
            cmd.EvtExecute += OnExecuteCommand;
            cmd.EvtUnExecute += OnUnExecuteCommand;

            return cmd;
        }
        protected override void ResetLocalSettings()
        {
            // The cast throws InvalidCastException unless the base holds a
            // NeuroAnalysisSettingsHandler, which is the type the constructor accepts.
            this.localSettings.CloneFrom(((NeuroAnalysisSettingsHandler)this.settingsHandler).NetworkBurstSettings);
        }
        #endregion
        #region Clean-up

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on explicit disposal, not during finalization.
            // Base disposal runs in both cases.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Dialog shell setup
        /// <summary>
        /// Designer shell: creates the component container and sets font-based scaling, an 800×450
        /// client size and a placeholder title.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "NetworkBurstRunnerConfigDlg";
        }
        #endregion

    }
}
