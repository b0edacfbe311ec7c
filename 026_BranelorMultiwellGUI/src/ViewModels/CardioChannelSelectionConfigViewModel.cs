/*
 * Edits channel-selection settings for the offline cardio analysis on a private copy of the
 * handler's settings. The constructor clones that copy and registers one command template per
 * editable field. Each template pairs a transfer factory, which copies a field from one experiment
 * and well to another, with an apply factory, which sets a given value. Most fields use the plain
 * generic factories, but the minimum amplitude is rescaled by the difference in signal exponents
 * between the source and target experiments. Populate hands the current well's settings, its
 * dilution series, a channel cap and the exponent to the settings view model.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.GUI.Commands;

namespace Branelor.Multiwell.GUI.ViewModels
{
    class CardioChannelSelectionConfigViewModel : BaseRunnerConfigViewModel<CardioOfflineChannelSelectorRunnerConfigList, CardioOfflineChannelSelectorRunnerConfig>
    {
        #region Constructors

        public CardioChannelSelectionConfigViewModel(AnalyzerSettingsCollection settings, CardioAnalysisSettingsHandler settingsHandler, ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell,
            BaseRunnerSettingsViewModel settingsVm)
            : base(enAnalysisInstrument.ChannelSelector, settings, settingsHandler, selectedExperiment, selectedWell, settingsVm)
        {
            // Edits land in this copy, not in settingsHandler.ChannelSelectionSettings;
            // ResetLocalSettings clones again to drop them.
            localSettings = new CardioOfflineChannelSelectionAnalysisSettingsCollection();
            ((CardioOfflineChannelSelectionAnalysisSettingsCollection)localSettings).CloneFrom(settingsHandler.ChannelSelectionSettings);
            RegisterCommandTemplates();
        }

        private void RegisterCommandTemplates()
        {
            // The first argument is the field name and must match the strings the settings view
            // model passes to its Process and Get methods; the second is the display label.
            RegisterCommandTemplate(new CommandTemplate("UseMinBeatsPerMinute",            "Use Min. Beats per Minute",    MakeSimpleTransferCommand<bool>(), MakeSimpleApplyCommand<bool>()));
            RegisterCommandTemplate(new CommandTemplate("MinBeatsPerMinute",               "Min. Beats per Minute",        MakeSimpleTransferCommand<int>(),  MakeSimpleApplyCommand<int>()));
            RegisterCommandTemplate(new CommandTemplate("UseMinNaPeakAmplitude",           "Use Min. Amplitude",           MakeSimpleTransferCommand<bool>(), MakeSimpleApplyCommand<bool>()));
            // Amplitude is stored as a long in units set by each experiment's SignalExponent, so
            // it gets custom factories that rescale across experiments.
            RegisterCommandTemplate(new CommandTemplate("MinNaPeakAmplitude",              "Min. Amplitude",               MakeNaPeakAmplitudeTransferCommand, MakeNaPeakAmplitudeApplyCommand));
            RegisterCommandTemplate(new CommandTemplate("UseHasTDetection",                "Use Has T Detection",          MakeSimpleTransferCommand<bool>(), MakeSimpleApplyCommand<bool>()));
            RegisterCommandTemplate(new CommandTemplate("MinActiveChannelsPerWell",        "Min. Active Channels",         MakeSimpleTransferCommand<int>(),  MakeSimpleApplyCommand<int>()));
            RegisterCommandTemplate(new CommandTemplate("ChannelSelectionType",            "Selection Type",               MakeSimpleTransferCommand<string>(), MakeSimpleApplyCommand<string>()));
            RegisterCommandTemplate(new CommandTemplate("SelectionForDose",                "Selection for Dose",           MakeSimpleTransferCommand<string>(), MakeSimpleApplyCommand<string>()));
            RegisterCommandTemplate(new CommandTemplate("IncludePreviousDoses",            "Include Previous Doses",       MakeSimpleTransferCommand<bool>(), MakeSimpleApplyCommand<bool>()));
            RegisterCommandTemplate(new CommandTemplate("OnlyActiveWells",                 "Only Active Wells",            MakeSimpleTransferCommand<bool>(), MakeSimpleApplyCommand<bool>()));
            RegisterCommandTemplate(new CommandTemplate("AutoUpdateSelection",             "Auto Update Selection",        MakeSimpleTransferCommand<bool>(), MakeSimpleApplyCommand<bool>()));
        }

        private void MakeNaPeakAmplitudeTransferCommand(List<ICommand> commands, string fieldName, SettingTransferInfo transferInfo)
        {
            int exponentFrom = settings[transferInfo.FromExperiment].DataSourceSettings.SignalExponent;
            int exponentTo   = settings[transferInfo.ToExperiment].DataSourceSettings.SignalExponent;

            // With equal exponents the values are directly comparable, so the generic transfer is
            // used unchanged.
            if(exponentFrom == exponentTo)
            {
                commands.Add(this.MakeTransferCommand<long>(enAnalysisInstrument.ChannelSelector, fieldName, transferInfo));
                return;
            }

            var command = new RunnerSettingsCommand<long>();
            var stateFrom = new SettingStateChange<long>();
            stateFrom.Instrument = enAnalysisInstrument.ChannelSelector;
            stateFrom.FieldName = fieldName;
            // From exponent -9 to -12 the factor is 10^3, so 5 becomes 5000; from -12 to -9 it is
            // 10^-3 and 1500 becomes 1, because the cast to long drops the fraction. The casts
            // from GetSetting unbox, so the stored value must be a boxed long or an
            // InvalidCastException is thrown.
            stateFrom.NewValue = (long) ((long) localSettings.Get(transferInfo.FromExperiment, transferInfo.FromWell).GetSetting(stateFrom.FieldName) * Math.Pow(10d, exponentFrom - exponentTo));
            // OldValue records the target well's current value next to the rescaled NewValue.
            stateFrom.OldValue = (long) localSettings.Get(transferInfo.ToExperiment, transferInfo.ToWell).GetSetting(stateFrom.FieldName);
            command.SettingState = stateFrom;
            command.ExperimentID = transferInfo.ToExperiment;
            command.WellID = transferInfo.ToWell;
            // Execution and undo of this command are routed back to this view model's handlers, as
            // for the generic commands.
            command.EvtExecute += OnExecuteCommand;
            command.EvtUnExecute += OnUnExecuteCommand;

            commands.Add(command);
        }

        /// <summary>
        /// Same as the transfer factory except the new value is the supplied value, which must be a
        /// boxed long, rather than the source well's stored one.
        /// </summary>
        private void MakeNaPeakAmplitudeApplyCommand(List<ICommand> commands, string fieldName, object value, SettingTransferInfo transferInfo)
        {
            int exponentFrom = settings[transferInfo.FromExperiment].DataSourceSettings.SignalExponent;
            int exponentTo = settings[transferInfo.ToExperiment].DataSourceSettings.SignalExponent;

            if(exponentFrom == exponentTo)
            {
                commands.Add(this.MakeTransferCommand<long>(enAnalysisInstrument.ChannelSelector, fieldName, transferInfo));
                return;
            }

            var command = new RunnerSettingsCommand<long>();
            var stateFrom = new SettingStateChange<long>();
            stateFrom.Instrument = enAnalysisInstrument.ChannelSelector;
            stateFrom.FieldName = fieldName;
            // A value of 2 given for a source at exponent -9 and a target at -12 becomes 2000.
            stateFrom.NewValue = (long)( (long)value * Math.Pow(10d, exponentFrom - exponentTo));
            stateFrom.OldValue = (long)localSettings.Get(transferInfo.ToExperiment, transferInfo.ToWell).GetSetting(stateFrom.FieldName);
            command.SettingState = stateFrom;
            command.ExperimentID = transferInfo.ToExperiment;
            command.WellID = transferInfo.ToWell;
            command.EvtExecute += OnExecuteCommand;
            command.EvtUnExecute += OnUnExecuteCommand;

            commands.Add(command);
        }

        #endregion // Constructors

        /// <summary>
        /// Only acts when settingsVm is a CardioChannelSelectionSettingsViewModel; for any other
        /// type nothing is populated.
        /// </summary>
        protected override void Populate(enAnalysisInstrument instrument)
        {
            var settingsVmCardioSelection = settingsVm as CardioChannelSelectionSettingsViewModel;
            if( settingsVmCardioSelection != null )
            {
                // The dilution series is taken from the first compound of the current experiment.
                var series = settings[currentExperiment].ExperimentSettings.Compounds[0].WellSeries(currentWell.ID);
                // 12 is the fallback when the current well is absent from the plate's well map;
                // otherwise the well's recording-electrode count is used.
                int maxActiveChannels = 12;
                int signalExponent = settings[currentExperiment].DataSourceSettings.SignalExponent;
                 if( settings[currentExperiment].Plate.Wells.ContainsKey(currentWell.ID))
                {
                    maxActiveChannels = settings[currentExperiment].Plate.Wells[currentWell.ID].RecordingElectrodes.Count;
                }

                if(SettingChangeScope == enSettingChangeScope.All)
                {
                    // In All scope one value applies everywhere, so the cap is the smallest
                    // electrode count over every well of every experiment's plate; plates with 12
                    // and 8 electrodes per well give 8. DefaultIfEmpty makes the result 0 when
                    // there are no wells at all.
                    maxActiveChannels = settings.Values.Select(x => x.Plate).SelectMany(x => x.Wells.Values).Select(x => x.RecordingElectrodes.Count).DefaultIfEmpty().Min();
                }
                settingsVmCardioSelection.Populate((CardioOfflineChannelSelectionAlgorithmSettings)localSettings.Get(currentExperiment, currentWell), series, maxActiveChannels, signalExponent, GetConsensus());
            }
        }

        /// <summary>
        /// Discards local edits by cloning the handler's channel-selection settings again into the
        /// same collection object.
        /// </summary>
        protected override void ResetLocalSettings()
        {
            ((CardioOfflineChannelSelectionAnalysisSettingsCollection)localSettings).CloneFrom(((CardioAnalysisSettingsHandler)settingsHandler).ChannelSelectionSettings);
        }
    }
}
