/*
 * Hosts the neuro channel selection settings form inside the shared runner configuration shell and
 * edits a per-experiment, per-well collection of channel selection settings. The tree lists ten
 * channel selector fields. Checked fields become typed commands that carry one well's value to
 * another. Executing these commands feeds values back through PushSettingToLocalSettings and
 * PushSettingToDialog. Populate shows a well's entry together with its dilution series and
 * electrode count, and SendRunnerConfigs raises one config per active well, built from the local
 * collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// A shell dialog for the neuro channel selection settings.
    /// </summary>
    public class NeuroChannelSelectionConfigDlg : BaseRunnerConfigDlg
    {
        #region Private fields

        // local container for the channel selection settings
        private NeuroOfflineChannelSelectionAnalysisSettingsCollection localSettings = null;

        /// <summary>
        /// Container for the designer components.
        /// </summary>
        private IContainer components = null;

        // settings dialog
        private NeuroChannelSelectionSettingsDlg settingsDlg = new NeuroChannelSelectionSettingsDlg();

        #endregion

        #region Constructor and destructor

        /// <summary>
        /// Create a dialog for channel selection.
        /// </summary>
        public NeuroChannelSelectionConfigDlg(AnalyzerSettingsCollection settings, NeuroAnalysisSettingsHandler settingsHandler,
            ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, bool isRunning)
            : base(enAnalysisInstrument.ChannelSelector, settings, settingsHandler, selectedExperiment, selectedWell, isRunning)
        {
            Initialize(settingsDlg);

            this.Text = "Channel Selection Configuration";
            // The window is made 650 pixels tall, which is taller than the designer default, to
            // fit the channel selection form.
            this.Height = 650;

            this.localSettings = new NeuroOfflineChannelSelectionAnalysisSettingsCollection();
            // The dialog edits its own collection, filled by CloneFrom from the handler's
            // ChannelSelectionSettings. ResetLocalSettings runs the same CloneFrom again, and
            // GenerateConfigs reads only this collection.
            this.localSettings.CloneFrom(settingsHandler.ChannelSelectionSettings);
        }
        #endregion

        #region Implementation of abstract stuff

        /// <summary>
        /// Commands that are not for the channel selector are ignored. The form first receives the
        /// value by field name and is then repopulated, so the display reflects the new value.
        /// </summary>
        protected override void PushSettingToDialog<T>(RunnerSettingsCommand<T> command, T value)
        {
            if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.ChannelSelector)
            {
                this.settingsDlg.EnterSetting(command.SettingState.FieldName, value);
                this.settingsDlg.Populate();
            }
        }

        /// <summary>
        /// Writes a command's value into the local collection only. The command's experiment must
        /// exist in localSettings, and a well missing under that experiment causes the value to be
        /// dropped without an error.
        /// </summary>
        protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
        {
            if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.ChannelSelector)
            {
                if (localSettings[command.ExperimentID].ContainsKey(command.WellID))
                {
                    localSettings[command.ExperimentID][command.WellID].ModifySetting(command.SettingState.FieldName, value);
                }
            }
        }

        protected override void Populate(ExperimentIdentifier compID, WellIdentifier wellID)
        {
            // The dilution series is always taken from the first compound of the experiment
            // settings, so at least one compound must exist or indexing [0] throws.
            var dilution = settings[compID].ExperimentSettings.Compounds[0].WellSeries(wellID.ID);
            // Unlike the dilution lookup, the electrode count indexes Plate.Wells directly with no
            // fallback. The well must therefore exist on the plate as well as in
            // localSettings[compID].
            settingsDlg.Populate(this.localSettings[compID][wellID], dilution, settings[compID].Plate.Wells[wellID.ID].RecordingElectrodes.Count);
        }

        protected override void SendRunnerConfigs()
        {
            NeuroOfflineChannelSelectorRunnerConfigList runnerConfigs = GenerateConfigs();
            // No event is raised when no well is active, so listeners never receive an empty
            // channel selector list.
            if (runnerConfigs.Count > 0)
            {
                SignalRunnerConfig(new RunnerConfigEventArgs(enAnalysisInstrument.ChannelSelector, runnerConfigs));
            }
        }

        // generate the runner configs
        private NeuroOfflineChannelSelectorRunnerConfigList GenerateConfigs()
        {
            NeuroOfflineChannelSelectorRunnerConfigList list = new NeuroOfflineChannelSelectorRunnerConfigList();
            // One config is built per well that passes IsActiveWell, visiting experiments in key
            // order and wells in the order GetWellsForCompound returns them. For example, 8 wells
            // with 5 active give 5 configs.
            foreach (var experimentID in this.settings.Keys) // iterate over experiments
            {
                foreach (int wellId in GetWellsForCompound(experimentID)) // wettID is analog to a dose point
                {
                    WellIdentifier wellIdentifier = new WellIdentifier(experimentID.ExperimentGuid, wellId);
                    if (IsActiveWell(experimentID, wellIdentifier)) // check if config is ok and well containsSelected settings    
                    {
                        NeuroOfflineChannelSelectorRunnerConfig runner = new NeuroOfflineChannelSelectorRunnerConfig();
                        runner.ExperimentID = experimentID;
                        runner.WellID = wellIdentifier;
                        // Each config takes the well's settings from the local collection, so
                        // edits made in this dialog reach the runner directly.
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
            // The tree has the shape "All settings", then "Channel Selector", then the ten field
            // labels. MakeWellCommandList indexes checkedItems with the same "Channel Selector"
            // string.
            TreeNode rootNode = new TreeNode("All settings");
            TreeNode treeNode = GenerateTreeNodeList(tree, this.MakeChannelSelectorTreeViewLabels());
            treeNode.Text = "Channel Selector";
            rootNode.Nodes.Add(treeNode);
            tree.Nodes.Add(rootNode);
        }

        // make the list of fields for the channel selector configuration
        private Dictionary<string, bool> MakeChannelSelectorTreeViewLabels()
        {
            // Each label needs a case in MakeChannelSelectorCommandList that maps it to an
            // internal field name; a label without a case keeps an empty internal name.
            // Dictionary.Add throws if the same label is added twice.
            Dictionary<string, bool> fieldList = new Dictionary<string, bool>();
            fieldList.Add("Use Min. Spikes per Minute", true);
            fieldList.Add("Min. Spikes per Minute", true);
            fieldList.Add("Use Min. Amplitude", true);
            fieldList.Add("Min. Amplitude", true);
            fieldList.Add("Min. Active Channels", true);
            fieldList.Add("Selection Type", true);
            fieldList.Add("Selection for Dose", true);
            fieldList.Add("Include Previous Doses", true);
            fieldList.Add("Only Active Wells", true);
            fieldList.Add("Auto Update Selection", true);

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

            // The Dictionary indexer throws KeyNotFoundException if checkedItems lacks the
            // "Channel Selector" key.
            commands.AddRange(MakeChannelSelectorCommandList(
                checkedItems["Channel Selector"],
                fromExperiment,
                toExperiment,
                fromWellID,
                toWellID));

            return commands;
        }

        private IEnumerable<ICommand> MakeChannelSelectorCommandList(
            List<string> checkedItem,
            ExperimentIdentifier fromExperiment,
            ExperimentIdentifier toExperiment,
            WellIdentifier fromWellID,
            WellIdentifier toWellID)
        {
            List<ICommand> commands = new List<ICommand>();
            // The switch turns each display label into the field name used by GetSetting and
            // ModifySetting.
            foreach (string fieldName in checkedItem)
            {
                string internalFieldName = "";
                switch(fieldName)
                {
                    case "Use Min. Spikes per Minute": 
                        internalFieldName = "UseMinSpikesPerMinute";
                        break;
                    case "Min. Spikes per Minute":
                        internalFieldName = "MinSpikesPerMinute";
                        break;
                    case "Use Min. Amplitude":
                        internalFieldName = "UseMinSpikeAmplitude";
                        break;
                    case "Min. Amplitude":
                        internalFieldName = "MinSpikeAmplitude";
                        break;
                    case "Min. Active Channels":
                        internalFieldName = "MinActiveChannelsPerWell";
                        break;
                    case "Selection Type":
                        internalFieldName = "ChannelSelectionType";
                        break;
                        case "Selection for Dose":
                        internalFieldName = "SelectionForDose";
                        break;
                    case "Include Previous Doses":
                        internalFieldName = "IncludePreviousDoses";
                        break;
                    case "Only Active Wells":
                        internalFieldName = "OnlyActiveWells";
                        break;
                    case "Auto Update Selection":
                        internalFieldName = "AutoUpdateSelection";
                        break;
               }

                // The type parameter has to match what GetSetting returns for the field, because
                // MakeCommand casts to T. ChannelSelectionType and SelectionForDose are string
                // fields and MinSpikeAmplitude is long. MinActiveChannelsPerWell and
                // MinSpikesPerMinute are int, and the remaining five fields fall through to bool.
                // For example, "Use Min. Amplitude" maps to UseMinSpikeAmplitude and produces
                // MakeCommand<bool>.
                if (internalFieldName == "ChannelSelectionType" || internalFieldName == "SelectionForDose")
                    commands.Add(this.MakeCommand(SettingStateChange<string>.enAnalyzerInstrument.ChannelSelector, internalFieldName,
                        fromExperiment, toExperiment, fromWellID, toWellID));
                else if (internalFieldName == "MinSpikeAmplitude")
                    commands.Add(this.MakeCommand(SettingStateChange<long>.enAnalyzerInstrument.ChannelSelector, internalFieldName,
                        fromExperiment, toExperiment, fromWellID, toWellID));
                else if  (internalFieldName == "MinActiveChannelsPerWell"
                    || internalFieldName == "MinSpikesPerMinute")
                    commands.Add(this.MakeCommand(SettingStateChange<int>.enAnalyzerInstrument.ChannelSelector, internalFieldName,
                        fromExperiment, toExperiment, fromWellID, toWellID));
                else
                    commands.Add(this.MakeCommand(SettingStateChange<bool>.enAnalyzerInstrument.ChannelSelector, internalFieldName,
                        fromExperiment, toExperiment, fromWellID, toWellID));
            }

            return commands;
        }

        private RunnerSettingsCommand<T> MakeCommand<T>(SettingStateChange<T>.enAnalyzerInstrument instrument, string field,
               ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment,
               WellIdentifier fromWellID, WellIdentifier toWellID)
        {
            // Builds one field-copy command addressed to the target experiment and well.
            var cmd = new RunnerSettingsCommand<T>();
            var setting = new SettingStateChange<T>();
            setting.Instrument = instrument;
            setting.FieldName = field;

            // NewValue holds the source well's current value and OldValue the target well's
            // current value. Copying MinSpikesPerMinute from a well set to 10 to a well set to 4
            // gives NewValue 10 and OldValue 4. Both lookups require the wells to exist in
            // localSettings.
            if (instrument == SettingStateChange<T>.enAnalyzerInstrument.ChannelSelector)
            {
                setting.NewValue = (T)this.localSettings[fromExperiment][fromWellID].GetSetting(field);
                setting.OldValue = (T)this.localSettings[toExperiment][toWellID].GetSetting(field);
            }
            cmd.SettingState = setting;
            cmd.ExperimentID = toExperiment;
            cmd.WellID = toWellID;

            // Execute and undo are routed to the base dialog's OnExecuteCommand and
            // OnUnExecuteCommand handlers.
            cmd.EvtExecute += OnExecuteCommand;
            cmd.EvtUnExecute += OnUnExecuteCommand;

            return cmd;
        }
        protected override void ResetLocalSettings()
        {
            // The cast assumes that the base holds the NeuroAnalysisSettingsHandler passed to the
            // constructor; any other handler type throws InvalidCastException.
            this.localSettings.CloneFrom(((NeuroAnalysisSettingsHandler)this.settingsHandler).ChannelSelectionSettings);
        }
        #endregion
        #region Clean-up

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only when disposal is explicit. The base class is
            // disposed in every case.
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
        /// Designer shell: creates the component container, sets font-based scaling and sets a
        /// placeholder title that the constructor later replaces.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Text = "NeuroChannelSelectionConfigDlg";
        }
        #endregion
    }
}
