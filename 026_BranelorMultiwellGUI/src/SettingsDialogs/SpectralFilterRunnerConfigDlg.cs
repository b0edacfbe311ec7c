/*
 * Keeps a working copy of the handler's spectral filter settings, edits it through an embedded
 * settings dialog, and turns it into per-well runner configurations. The base dialog drives the
 * overridden hooks: Populate shows one well's local values, the two Push methods apply a command's
 * value to the embedded dialog or to the working copy, and SendRunnerConfigs raises a
 * runner-config event. Copying settings between wells goes through FillTree, which offers fixed
 * field labels, and MakeWellCommandList, which maps the checked labels to setting field names and
 * builds typed commands that carry both the new and the old value. ResetLocalSettings throws away
 * local edits by cloning again from the handler.
 */
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class SpectralFilterRunnerConfigDlg : BaseRunnerConfigDlg
    {
        #region Members

        /// <summary>
        /// Working copy indexed first by experiment, then by well; every edit and command lands
        /// here, and runners see it only through SendRunnerConfigs.
        /// </summary>
        SpectralFilterAnalysisSettingsCollection localSettings;

        SpectralFilterRunnerSettingsDlg settingsDlg = new SpectralFilterRunnerSettingsDlg();

        #endregion

        #region Construction

        public SpectralFilterRunnerConfigDlg(AnalyzerSettingsCollection settings,
            BaseAnalysisSettingsHandler settingsHandler, ExperimentIdentifier exp, WellIdentifier well,
            bool isRunning) :
            base(enAnalysisInstrument.SpectralFilter, settings, settingsHandler, exp, well, isRunning)
        {
            // Hands the embedded settings dialog to the base class.
            Initialize(settingsDlg);

            this.Text = "Spectral Filter Configuration";
            this.Height = 650;

            // local settings that are being manipulated locally but won't be 
            // applied to the well settings and actual runners until the user
            // hit the "Apply" button.
            localSettings = new SpectralFilterAnalysisSettingsCollection();

            // ResetLocalSettings repeats this same clone later to drop unapplied edits.
            localSettings.CloneFrom(settingsHandler.SpectralFilterSettings);
        }        

        #endregion

        #region Abstract Function Implementation
        
        protected override void PushSettingToDialog<T>(RunnerSettingsCommand<T> command, T value)
        {
            // Commands tagged for another instrument are ignored.
            if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.SpectralFilter)
            {
                settingsDlg.EnterSetting(command.SettingState.FieldName, value);

                // EnterSetting only writes the one named field; Populate then refreshes the
                // displayed controls.
                settingsDlg.Populate();
            }
        }

        protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
        {
            if (command.SettingState.Instrument == SettingStateChange<T>.enAnalyzerInstrument.SpectralFilter)
            {
                // A well the experiment's local map does not contain is skipped rather than added.
                if (localSettings[command.ExperimentID].ContainsKey(command.WellID))
                {
                    localSettings[command.ExperimentID][command.WellID].ModifySetting(
                        command.SettingState.FieldName, value);
                }
            }
        }

        protected override void Populate(ExperimentIdentifier compID, WellIdentifier wellID)
        {
            // The local entry is cast to the spectral filter type and shown together with the data
            // source settings of the same experiment from the base settings.
            settingsDlg.Populate((SpectralFilterAlgorithmSettings)localSettings[compID][wellID],
                settings[compID].DataSourceSettings);
        }

        protected override void SendRunnerConfigs()
        {
            SpectralFilterRunnerConfigList configs = GenerateConfigs();

            // An empty list raises no event.
            if (configs.Count > 0)
                SignalRunnerConfig(new RunnerConfigEventArgs(enAnalysisInstrument.SpectralFilter, configs));
        }

        #endregion

        #region Runner Configurations

        private SpectralFilterRunnerConfigList GenerateConfigs()
        {
            SpectralFilterRunnerConfigList configs = new SpectralFilterRunnerConfigList();

            // Visits every experiment in the base settings, but only wells that IsActiveWell
            // accepts produce a config.
            foreach (ExperimentIdentifier compKey in settings.Keys)
            {
                foreach (int wellID in GetWellsForCompound(compKey))
                {
                    // The well identifier is rebuilt from the experiment's guid and the integer
                    // well number.
                    WellIdentifier well = new WellIdentifier(compKey.ExperimentGuid, wellID);

                    if (IsActiveWell(compKey, well))
                    {
                        SpectralFilterRunnerConfig config = new SpectralFilterRunnerConfig();
                        config.ExperimentID = compKey;
                        config.WellID = well;
                        // Each config gets its own settings object, filled by Copy from the local
                        // entry, rather than the local collection's instance.
                        config.AnalysisSettings = new SpectralFilterAlgorithmSettings(0, 1L);
                        config.AnalysisSettings.Copy(localSettings[config.ExperimentID][config.WellID]);

                        configs.Add(config);
                    }
                }
            }

            return configs;
        }

        #endregion

        #region Command List Abstract functions

        protected override void FillTree(TreeView tree)
        {
            TreeNode node = new TreeNode("All settings");

            // The node is renamed to "Spectral Filter", which must equal the key
            // MakeWellCommandList reads from checkedItems.
            TreeNode spectralFilterNode = GenerateTreeNodeList(tree, MakeTreeViewLabels());                        
            spectralFilterNode.Text = "Spectral Filter";
            node.Nodes.Add(spectralFilterNode);                        

            tree.Nodes.Add(node);
        }

        private Dictionary<string, bool> MakeTreeViewLabels()
        {
            Dictionary<string, bool> labels = new Dictionary<string, bool>();

            // These label texts must match the case labels in MakeCommandList, which turn them
            // into field names.
            labels["High-Pass Active"] = true;
            labels["High-Pass Filter"] = true;
            labels["High-Pass Frequency"] = true;
            labels["High-Pass Order"] = true;
            labels["High-Pass Ripple"] = true;
            labels["Low-Pass Active"] = true;
            labels["Low-Pass Filter"] = true;
            labels["Low-Pass Frequency"] = true;
            labels["Low-Pass Order"] = true;
            labels["Low-Pass Ripple"] = true;
            labels["Notch Active"] = true;
            labels["Notch Frequency"] = true;

            return labels;
        }

        protected override List<ICommand> MakeWellCommandList(Dictionary<string, List<string>> checkedItems,
            ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment, WellIdentifier fromWellID,
            WellIdentifier toWellID)
        {
            List<ICommand> commandList = new List<ICommand>();                        
            // The Dictionary indexer throws KeyNotFoundException if no "Spectral Filter" entry was
            // passed in.
            commandList.AddRange(MakeCommandList(checkedItems["Spectral Filter"],                 
                fromExperiment, toExperiment, fromWellID, toWellID));

            return commandList;
        }

        private List<ICommand> MakeCommandList(List<string> fieldNames, 
            ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment, WellIdentifier fromWellID,
            WellIdentifier toWellID)
        {
            List<ICommand> commandList = new List<ICommand>();

            foreach (string name in fieldNames)
            {
                // A label that matches no case leaves this empty, so it reaches the Decimal branch
                // with an empty field name.
                string field = "";

                switch (name)
                {
                    case "High-Pass Active":
                        field = "HighPassActive";
                        break;

                    case "High-Pass Filter":
                        field = "HighPassFamilyType";
                        break;

                    case "High-Pass Frequency":
                        field = "HighPassFrequency";
                        break;

                    case "High-Pass Order":
                        field = "HighPassOrder";
                        break;

                    case "High-Pass Ripple":
                        field = "HighPassRippleDb";
                        break;

                    case "Low-Pass Active":
                        field = "LowPassActive";
                        break;

                    case "Low-Pass Filter":
                        field = "LowPassFamilyType";
                        break;

                    case "Low-Pass Frequency":
                        field = "LowPassFrequency";
                        break;

                    case "Low-Pass Order":
                        field = "LowPassOrder";
                        break;

                    case "Low-Pass Ripple":
                        field = "LowPassRippleDb";
                        break;

                    case "Notch Active":
                        field = "NotchActive";
                        break;

                    case "Notch Frequency":
                        field = "NotchFrequency";
                        break;
                }

                // The generic type is chosen from the field: family types are String, active flags
                // Boolean, orders Int32, and frequencies and ripple Decimal. For example, "Notch
                // Frequency" maps to NotchFrequency and takes the Decimal branch. T must match the
                // runtime type GetSetting returns, or the cast in MakeCommand throws
                // InvalidCastException.
                if ((field == "HighPassFamilyType") || (field == "LowPassFamilyType"))
                {
                    commandList.Add(MakeCommand(
                        SettingStateChange<String>.enAnalyzerInstrument.SpectralFilter, 
                        field, fromExperiment, toExperiment, fromWellID, toWellID));
                }
                else if ((field == "HighPassActive") || (field == "LowPassActive") || (field == "NotchActive"))
                {
                    commandList.Add(MakeCommand(
                        SettingStateChange<Boolean>.enAnalyzerInstrument.SpectralFilter,
                        field, fromExperiment, toExperiment, fromWellID, toWellID));
                }
                else if ((field == "HighPassOrder") || (field == "LowPassOrder"))
                {
                    commandList.Add(MakeCommand(
                        SettingStateChange<Int32>.enAnalyzerInstrument.SpectralFilter,
                        field, fromExperiment, toExperiment, fromWellID, toWellID));
                }
                else
                {
                    commandList.Add(MakeCommand(
                        SettingStateChange<Decimal>.enAnalyzerInstrument.SpectralFilter,
                        field, fromExperiment, toExperiment, fromWellID, toWellID));
                }
            }

            return commandList;
        }

        /// <summary>
        /// Builds one command that copies a single field from the source well to the target well.
        /// </summary>
        private RunnerSettingsCommand<T> MakeCommand<T>(SettingStateChange<T>.enAnalyzerInstrument instrument,
            string field, ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment,
            WellIdentifier fromWellID, WellIdentifier toWellID)
        {
            RunnerSettingsCommand<T> command = new RunnerSettingsCommand<T>();

            SettingStateChange<T> change = new SettingStateChange<T>();            
            change.Instrument = instrument;
            change.FieldName = field;                        

            // Every caller in this dialog passes SpectralFilter, so both values are always read
            // from the working copy.
            if (instrument == SettingStateChange<T>.enAnalyzerInstrument.SpectralFilter)
            {
                // The new value comes from the source well and the old value from the target, so
                // unexecuting can restore what the target held.
                change.NewValue = (T)localSettings[fromExperiment][fromWellID].GetSetting(field);
                change.OldValue = (T)localSettings[toExperiment][toWellID].GetSetting(field);
            }

            command.SettingState = change;
            // The command targets the destination well; PushSettingToLocalSettings writes there
            // using these IDs.
            command.ExperimentID = toExperiment;
            command.WellID = toWellID;         
            
            // Execution and undo are routed to the base handlers, which in turn call the Push
            // methods above.
            command.EvtExecute += OnExecuteCommand;
            command.EvtUnExecute += OnUnExecuteCommand;

            return command;
        }
        #endregion

        protected override void ResetLocalSettings()
        {
            // Overwrites the working copy with the handler's current settings, discarding every
            // edit not yet applied.
            localSettings.CloneFrom(settingsHandler.SpectralFilterSettings);
        }
    }
}
