/*
 * Lets the user edit spike detector and spike analyzer settings per experiment and well, then
 * sends them out as runner configurations. The constructor clones both settings sets from the
 * handler into local collections, and all edits happen on those copies. Registered templates turn
 * user edits into commands, which call back into PushSettingToLocalSettings and
 * SetStateCommandValues to read and write the copies. Populate feeds the current well's values and
 * their consensus flags to the settings view. SendRunnerConfigs then raises one event per
 * instrument from the same copies.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.ViewModels
{
    internal class SpikeRunnerConfigViewModel : BaseRunnerConfigViewModel<SpikeRunnerConfigList, SpikeRunnerConfig>
    {
        /// <summary>
        /// Working copy of detector settings, indexed by experiment and then well; the handler's
        /// collection is left untouched until this copy is re-cloned from it.
        /// </summary>
        private SpikeAnalysisSettingsCollection localSpikeSettings;
        /// <summary>
        /// Working copy of analyzer settings, kept in parallel with the detector copy and indexed
        /// the same way.
        /// </summary>
        private SpikeAnalyzerAnalysisSettingsCollection localAnalyzerSettings;

        public SpikeRunnerConfigViewModel(AnalyzerSettingsCollection settings, NeuroAnalysisSettingsHandler settingsHandler, ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, BaseRunnerSettingsViewModel settingsVm)
            : base(enAnalysisInstrument.SpikeDetector, settings, settingsHandler, selectedExperiment, selectedWell, settingsVm)
        {
            // Cloning rather than sharing the handler's collections means abandoned edits can be
            // dropped by ResetLocalSettings without touching the handler.
            localSpikeSettings = new SpikeAnalysisSettingsCollection();
            localSpikeSettings.CloneFrom(settingsHandler.SpikeSettings);
            this.localAnalyzerSettings = new SpikeAnalyzerAnalysisSettingsCollection();
            localAnalyzerSettings.CloneFrom(settingsHandler.SpikeAnalyzerSettings);

            // Runs last so that both local copies exist before any template can be used.
            RegisterCommandTemplates();
        }

        private void RegisterCommandTemplates()
        {
            // These templates use the simple transfer and apply factories and pass no instrument
            // argument. The analyzer ones below name SpikeAnalyzer explicitly. The type argument
            // must match the type GetSetting returns for the field, because the stored value is
            // unboxed with a cast. For example, a boxed int read back as long throws.
            RegisterCommandTemplate(new CommandTemplate("DetectionType", "Detection Mode", MakeSimpleTransferCommand<string>(), MakeSimpleApplyCommand<string>()));
            RegisterCommandTemplate(new CommandTemplate("MinSlopeAmplitude", "Slope Amplitude", MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
            RegisterCommandTemplate(new CommandTemplate("MinSlopeStdDev", "Slope Std.Dev.", MakeSimpleTransferCommand<decimal>(), MakeSimpleApplyCommand<decimal>()));
            RegisterCommandTemplate(new CommandTemplate("RisingThreshold", "Use Rising Edge", MakeSimpleTransferCommand<bool>(), MakeSimpleApplyCommand<bool>()));
            RegisterCommandTemplate(new CommandTemplate("FallingThreshold", "Use Falling Edge", MakeSimpleTransferCommand<bool>(), MakeSimpleApplyCommand<bool>()));
            RegisterCommandTemplate(new CommandTemplate("RisingStdDevFactor", "Rising Edge Std.Dev. Factor", MakeSimpleTransferCommand<decimal>(), MakeSimpleApplyCommand<decimal>()));
            RegisterCommandTemplate(new CommandTemplate("FallingStdDevFactor", "Falling Edge Std.Dev. Factor", MakeSimpleTransferCommand<decimal>(), MakeSimpleApplyCommand<decimal>()));
            RegisterCommandTemplate(new CommandTemplate("MaxSlopeRiseTime", "Maximum Rise Time", MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
            RegisterCommandTemplate(new CommandTemplate("MinSlopeRiseTime", "Minimum Rise Time", MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
            RegisterCommandTemplate(new CommandTemplate("SlopeDetection", "Slope Detection", MakeSimpleTransferCommand<string>(), MakeSimpleApplyCommand<string>()));
            RegisterCommandTemplate(new CommandTemplate("DeadTime", "Dead Time", MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
            RegisterCommandTemplate(new CommandTemplate("PreTrigger", "Pre Trigger", MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
            RegisterCommandTemplate(new CommandTemplate("PostTrigger", "Post Trigger", MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
            RegisterCommandTemplate(new CommandTemplate("MeasureTime", "Baseline Duration", MakeSimpleTransferCommand<long>(), MakeSimpleApplyCommand<long>()));
            RegisterCommandTemplate(new CommandTemplate("BaselineRepetitions", "Number of Segments", MakeSimpleTransferCommand<int>(), MakeSimpleApplyCommand<int>()));

            // The analyzer fields use the analyzer-specific factories so their commands carry
            // SpikeAnalyzer. The commands are then routed to localAnalyzerSettings rather than the
            // detector copy.
            RegisterCommandTemplate(new CommandTemplate("BinWidth", "Bin Width", MakeAnalyzerTransferCommand<long>(), MakeAnalyzerApplyCommand<long>()), enAnalysisInstrument.SpikeAnalyzer);
            RegisterCommandTemplate(new CommandTemplate("PreTriggerDuration", "Pre Trigger Duration", MakeAnalyzerTransferCommand<long>(), MakeAnalyzerApplyCommand<long>()), enAnalysisInstrument.SpikeAnalyzer);
            RegisterCommandTemplate(new CommandTemplate("PostTriggerDuration", "Post Trigger Duration", MakeAnalyzerTransferCommand<long>(), MakeAnalyzerApplyCommand<long>()), enAnalysisInstrument.SpikeAnalyzer);
        }

        /// <summary>
        /// Builds a callback that appends exactly one transfer command, tagged SpikeAnalyzer, to
        /// the list it is handed. The caller owns that list and may gather several commands into
        /// it.
        /// </summary>
        protected BaseConfigViewModel.DelegateTransferCommand MakeAnalyzerTransferCommand<T>()
        {
            return new BaseConfigViewModel.DelegateTransferCommand((commands, field, transferInfo) =>
            {
                commands.Add(MakeTransferCommand<T>(enAnalysisInstrument.SpikeAnalyzer, field, transferInfo));
            });
        }

        /// <summary>
        /// Same as the transfer factory, but for applying a typed value. The object value is cast
        /// to T, so a value of another type throws InvalidCastException when the command is built.
        /// </summary>
        protected BaseConfigViewModel.DelegateApplyCommand MakeAnalyzerApplyCommand<T>()
        {
            return new BaseConfigViewModel.DelegateApplyCommand((commands, field, value, transferInfo) =>
            {
                commands.Add(MakeApplyCommand(enAnalysisInstrument.SpikeAnalyzer, field, (T)value, transferInfo));
            });
        }

        protected override void Populate(enAnalysisInstrument instrument)
        {
            // Nothing is populated unless the bound settings view is the spike-specific one.
            if (settingsVm is SpikeRunnerSettingsViewModel vm)
            {
                // Fallback objects built from fixed constructor arguments; which one is kept
                // depends on the scope below.
                SpikeDetectorAlgorithmSettings originalSettings = new SpikeDetectorAlgorithmSettings(0, 1, 1);
                SpikeAnalyzerAlgorithmSettings originalAnalyzerSettings = new SpikeAnalyzerAlgorithmSettings(0, 1);

                if (SettingChangeScope == enSettingChangeScope.Well)
                {
                    // In Well scope the view model is bound to the live local settings object
                    // for the current well, so edits made through it change the local copy
                    // directly.
                    originalSettings = localSpikeSettings[currentExperiment][currentWell];
                    originalAnalyzerSettings = localAnalyzerSettings[currentExperiment][currentWell];
                }
                else
                {
                    // Outside Well scope the view model edits a detached copy seeded with
                    // default values, so edits to it never reach the stored well settings
                    // directly; they must come back through commands.
                    originalSettings.Copy(localSpikeSettings[currentExperiment][currentWell], true);
                    originalAnalyzerSettings.Copy(localAnalyzerSettings[currentExperiment][currentWell], true);
                }

                // The view gets the settings objects, the current experiment's data source
                // settings, a tick value derived from the detector copy, and the per-field
                // consensus map.
                vm.Populate(originalSettings, originalAnalyzerSettings, settings[currentExperiment].DataSourceSettings, GetTick(localSpikeSettings), GetConsensus());
            }
        }

        /// <summary>
        /// Writes a command's value into the matching working copy. A well missing from the
        /// experiment is skipped silently. An instrument other than the two spike ones is ignored.
        /// </summary>
        protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
        {
            if (command.SettingState.Instrument == enAnalysisInstrument.SpikeDetector)
            {
                if (localSpikeSettings[command.ExperimentID].ContainsKey(command.WellID))
                {
                    localSpikeSettings[command.ExperimentID][command.WellID].ModifySetting(command.SettingState.FieldName, value);
                }
            }
            else if (command.SettingState.Instrument == enAnalysisInstrument.SpikeAnalyzer)
            {
                if (localAnalyzerSettings[command.ExperimentID].ContainsKey(command.WellID))
                {
                    localAnalyzerSettings[command.ExperimentID][command.WellID].ModifySetting(command.SettingState.FieldName, value);
                }
            }
        }

        /// <summary>
        /// Discards every local edit by re-cloning both copies from the handler. The cast relies on
        /// the handler being the neuro handler the constructor receives.
        /// </summary>
        protected override void ResetLocalSettings()
        {
            localSpikeSettings.CloneFrom(((NeuroAnalysisSettingsHandler)settingsHandler).SpikeSettings);
            localAnalyzerSettings.CloneFrom(((NeuroAnalysisSettingsHandler)settingsHandler).SpikeAnalyzerSettings);
        }

        /// <summary>
        /// Detector runner configs take their settings from the local copy, so pending edits go out
        /// with them.
        /// </summary>
        protected override void SetAnalysisSettings(SpikeRunnerConfig config)
        {
            config.AnalysisSettings = localSpikeSettings[config.ExperimentID][config.WellID];
        }

        /// <summary>
        /// Transfer between wells: NewValue is read from the source well and OldValue from the
        /// destination. This lets the command restore the destination's previous value. Both reads
        /// must unbox to T.
        /// </summary>
        protected override void SetStateCommandValues<T>(SettingStateChange<T> state, BaseConfigViewModel.SettingTransferInfo transferInfo)
        {
            if (state.Instrument == enAnalysisInstrument.SpikeDetector)
            {
                state.NewValue = (T)localSpikeSettings[transferInfo.FromExperiment][transferInfo.FromWell].GetSetting(state.FieldName);
                state.OldValue = (T)localSpikeSettings[transferInfo.ToExperiment][transferInfo.ToWell].GetSetting(state.FieldName);
            }
            else if (state.Instrument == enAnalysisInstrument.SpikeAnalyzer)
            {
                state.NewValue = (T)localAnalyzerSettings[transferInfo.FromExperiment][transferInfo.FromWell].GetSetting(state.FieldName);
                state.OldValue = (T)localAnalyzerSettings[transferInfo.ToExperiment][transferInfo.ToWell].GetSetting(state.FieldName);
            }
        }

        /// <summary>
        /// Direct apply: NewValue is the supplied value, and only OldValue comes from the target
        /// well's current setting.
        /// </summary>
        protected override void SetStateCommandValues<T>(SettingStateChange<T> state, T value, BaseConfigViewModel.SettingTransferInfo transferInfo)
        {
            if (state.Instrument == enAnalysisInstrument.SpikeDetector)
            {
                state.NewValue = value;
                state.OldValue = (T)localSpikeSettings[transferInfo.ToExperiment][transferInfo.ToWell].GetSetting(state.FieldName);
            }
            else if (state.Instrument == enAnalysisInstrument.SpikeAnalyzer)
            {
                state.NewValue = value;
                state.OldValue = (T)localAnalyzerSettings[transferInfo.ToExperiment][transferInfo.ToWell].GetSetting(state.FieldName);
            }
        }

        /// <summary>
        /// Detector configs are signalled before analyzer configs, as two separate events. An event
        /// is raised only when its list is non-empty, so empty lists raise none.
        /// </summary>
        public override void SendRunnerConfigs()
        {
            SpikeRunnerConfigList runnerConfig = GenerateConfigs();

            if (runnerConfig.Count > 0)
            {
                SignalRunnerConfig(new RunnerConfigEventArgs(enAnalysisInstrument.SpikeDetector, runnerConfig));
            }

            SpikeAnalyzerRunnerConfigList runnerAnalyzerConfig = GenerateAnalyzerConfigs();

            if (runnerAnalyzerConfig.Count > 0)
            {
                SignalRunnerConfig(new RunnerConfigEventArgs(enAnalysisInstrument.SpikeAnalyzer, runnerAnalyzerConfig));
            }
        }

        /// <summary>
        /// Builds one analyzer config per well returned by GetWellsForCompound for each experiment.
        /// Each config gets the well's analyzer settings from the local copy.
        /// </summary>
        private SpikeAnalyzerRunnerConfigList GenerateAnalyzerConfigs()
        {
            SpikeAnalyzerRunnerConfigList runnerAnalyzerConfig = new SpikeAnalyzerRunnerConfigList();

            foreach (ExperimentIdentifier experimentID in settings.Keys)
            {
                var wellsForCompound = GetWellsForCompound(experimentID);

                foreach (int wellID in wellsForCompound)
                {
                    // The well identifier pairs the experiment's GUID with the integer well
                    // number, giving the key used by the local collection.
                    WellIdentifier wellIdentifier = new WellIdentifier(experimentID.ExperimentGuid, wellID);
                    SpikeAnalyzerRunnerConfig wellConfig = new SpikeAnalyzerRunnerConfig();
                    wellConfig.ExperimentID = experimentID;
                    wellConfig.WellID = wellIdentifier;

                    wellConfig.AnalysisSettings = localAnalyzerSettings[wellConfig.ExperimentID][wellConfig.WellID];
                    runnerAnalyzerConfig.Add(wellConfig);
                }
            }

            return runnerAnalyzerConfig;
        }

        /// <summary>
        /// Returns the detector template keys whose field has consensus across wells, each mapped
        /// to true. Fields without consensus are left out rather than set to false.
        /// </summary>
        public Dictionary<string, bool> MakeCheckedDetectorLabels()
        {
            Dictionary<string, bool> checkedLabels = new Dictionary<string, bool>();

            foreach (var keyvalue in commandTemplates
                .Where(x => x.Value.Instrument == enAnalysisInstrument.SpikeDetector)
                .Where(x => HasConsensus(x.Value.FieldName, localSpikeSettings))
                .OrderBy(x => x.Key))
            {
                checkedLabels[keyvalue.Key] = true;
            }

            return checkedLabels;
        }

        /// <summary>
        /// Analyzer counterpart of MakeCheckedDetectorLabels, checking consensus against the
        /// analyzer copy instead.
        /// </summary>
        public Dictionary<string, bool> MakeCheckedAnalyzerLabels()
        {
            Dictionary<string, bool> checkedLabels = new Dictionary<string, bool>();

            foreach (var keyvalue in commandTemplates
                .Where(x => x.Value.Instrument == enAnalysisInstrument.SpikeAnalyzer)
                .Where(x => HasConsensus(x.Value.FieldName, localAnalyzerSettings))
                .OrderBy(x => x.Key))
            {
                checkedLabels[keyvalue.Key] = true;
            }

            return checkedLabels;
        }

        /// <summary>
        /// Builds one flag per parameter name of the current well, taken from both copies into one
        /// dictionary. If a name appears in both, the analyzer loop runs second, so its flag
        /// replaces the detector flag.
        /// </summary>
        protected override Dictionary<string, bool> GetConsensus()
        {
            Dictionary<string, bool> consensus = new Dictionary<string, bool>();

            var spikeNames = localSpikeSettings.Get(currentExperiment, currentWell).GetParameterNames();
            var spikeAnalyzerNames = localAnalyzerSettings.Get(currentExperiment, currentWell).GetParameterNames();
            foreach (var name in spikeNames)
            {
                consensus[name] = HasConsensus(name, localSpikeSettings);
            }
            foreach (var name in spikeAnalyzerNames)
            {
                consensus[name] = HasConsensus(name, localAnalyzerSettings);
            }

            return consensus;
        }
    }
}
