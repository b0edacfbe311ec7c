/*
 * Edits time segment settings for a TimeSegment runner on a local clone of the handler's
 * TimeSegmentSettings. Registered command templates turn transfers and applies into
 * RunnerSettingsCommand objects. When those commands run, PushSettingToLocalSettings writes their
 * values into the clone, clamping start and duration against the shortest dose in group or well
 * scope. Custom segment copies that cannot be fitted to a target well are recorded by experiment
 * name and well label, and GetFailedCustomCopies exposes them. HasConsensus adds a rule for
 * "Custom": the wells in scope count as agreeing only if they share an identical custom
 * segmentation relative to their doses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.RawData;

namespace Branelor.Multiwell.GUI.ViewModels
{
    /// <summary>
    /// A view model for the time segment runner config.
    /// </summary>
    internal class TimeSegmentRunnerConfigViewModel : BaseRunnerConfigViewModel<TimeSegmentRunnerConfigList, TimeSegmentRunnerConfig>
    {
        /// <summary>
        /// Failed custom copies dictionary.
        /// Tells the user experiments and their inner wells where the custom calculation failed.
        /// Reasons are: not the same dilution series length, the experiments cannot be averaged or the timerange is out of bounds.
        /// </summary>
        private Dictionary<string, List<string>> failedCustomCopies = new Dictionary<string, List<string>>();

        #region accessors
        /// <summary>
        /// Ctor for a oneOff instance
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="settingsHandler"></param>
        public TimeSegmentRunnerConfigViewModel(AnalyzerSettingsCollection settings, BaseAnalysisSettingsHandler settingsHandler, ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, BaseRunnerSettingsViewModel settingsVm)
            : base(enAnalysisInstrument.TimeSegment, settings, settingsHandler, selectedExperiment, selectedWell, settingsVm)
        {
            // Commands write their edits into this clone, and ResetLocalSettings copies the
            // handler's settings over it again.
            this.localSettings = new TimeSegmentAnalysisSettingsCollection();
            ((TimeSegmentAnalysisSettingsCollection)this.localSettings).CloneFrom(settingsHandler.TimeSegmentSettings);
            RegisterCommandTemplates();
        }

        /// <summary>
        /// Register the command templates for TimeSegmentFilter
        /// Has a segment mode, custom, general time ranges and arrays.
        /// </summary>
        private void RegisterCommandTemplates()
        {
            // The type arguments match the value kinds: segment mode is a string, and the common
            // start and duration are longs.
            CommandTemplate template = new CommandTemplate("SegmentMode", "Segment Mode",
                MakeSimpleTransferCommand<string>(),
                MakeSimpleApplyCommand<string>());

            RegisterCommandTemplate(template);

            // "Custom" uses the class's own delegates, because a segmented range has to be
            // refitted to the target well's doses instead of being copied as a plain value.
            CommandTemplate customTemplate = new CommandTemplate("Custom", "Custom",
                MakeCustomTransferCommand,
                MakeCustomApplyCommand);
            RegisterCommandTemplate(customTemplate);

            CommandTemplate defaultTimeRangeStart = new CommandTemplate("DefaultTimeRangeStart", "Common Analysis Start",
                MakeSimpleTransferCommand<long>(),
                MakeSimpleApplyCommand<long>());
            RegisterCommandTemplate(defaultTimeRangeStart);

            CommandTemplate defaultTimeRangeDuration = new CommandTemplate("DefaultTimeRangeDuration", "Common Analysis Duration",
                MakeSimpleTransferCommand<long>(),
                MakeSimpleApplyCommand<long>());
            RegisterCommandTemplate(defaultTimeRangeDuration);
        }      
        #endregion

        #region private interface
        /// <summary>
        /// Custom Transfer Command
        /// </summary>
        private void MakeCustomTransferCommand(List<ICommand> commands, string fieldName, SettingTransferInfo transferInfo)
        {
            // Both dilution series are taken from the first compound of their experiment, looked
            // up by well ID.
            DilutionSeries fromDilutionSeries = settings[transferInfo.FromExperiment].ExperimentSettings.Compounds[0].WellSeries(transferInfo.FromWell.ID);
            DilutionSeries toDilutionSeries = settings[transferInfo.ToExperiment].ExperimentSettings.Compounds[0].WellSeries(transferInfo.ToWell.ID);

            // The source range is read from the local clone, so transfers carry edits that have
            // not yet been pushed back to the handler.
            SegmentedTimeRange timeRange = (SegmentedTimeRange)localSettings.Get(transferInfo.FromExperiment, transferInfo.FromWell).GetSetting("SegmentedTimeRange");

            // The transfer is checked first. Only a feasible transfer produces a command, and any
            // other case is logged as a failed copy.
            if(SegmentedTimeRangeUtils.IsSegmentTransferPossible(fromDilutionSeries, timeRange, toDilutionSeries))
            {
                SegmentedTimeRange transferSeries = SegmentedTimeRangeUtils.TransferSegments(fromDilutionSeries, timeRange, toDilutionSeries);
                commands.Add(MakeCustomCommand(transferSeries, transferInfo.ToExperiment, transferInfo.ToWell));
            }
            else
            {
                //Tell the user that the custom copy failed because {"Reasons"}
                if (!failedCustomCopies.ContainsKey(settings[transferInfo.ToExperiment].FileNameInfos.ExperimentName))
                {
                    // Failures are grouped under the target experiment's name. The label list is
                    // not deduplicated, so a well appears once for each failed attempt.
                    failedCustomCopies.Add(settings[transferInfo.ToExperiment].FileNameInfos.ExperimentName, new List<string>());
                }
                string labelName = settings[transferInfo.ToExperiment].Plate.Wells[transferInfo.ToWell.ID].Label;
                failedCustomCopies[settings[transferInfo.ToExperiment].FileNameInfos.ExperimentName].Add(labelName);
            }
        }

        /// <summary>
        /// Custom Apply Command
        /// </summary>
        private void MakeCustomApplyCommand(List<ICommand> commands, string fieldName, object value, SettingTransferInfo transferInfo)
        {
            // Apply receives a ready-made range rather than a source well. The target's own series
            // is therefore used as both source and destination, which refits the given segments to
            // the target's doses.
            DilutionSeries toDilutionSeries = settings[transferInfo.ToExperiment].ExperimentSettings.Compounds[0].WellSeries(transferInfo.ToWell.ID);

            SegmentedTimeRange transferSeries = (SegmentedTimeRange)value;

            try
            {
                // Unlike transfer, feasibility is not checked beforehand here. Any exception from
                // TransferSegments is treated as a failed copy and recorded the same way.
                SegmentedTimeRange resultTransfer = SegmentedTimeRangeUtils.TransferSegments(toDilutionSeries, transferSeries, toDilutionSeries);
                commands.Add(MakeCustomCommand(resultTransfer, transferInfo.ToExperiment, transferInfo.ToWell));
            }
            catch (Exception)
            {
                //Tell the user that the custom copy failed because {"Reasons"}
                if (!failedCustomCopies.ContainsKey(settings[transferInfo.ToExperiment].FileNameInfos.ExperimentName))
                {
                    failedCustomCopies.Add(settings[transferInfo.ToExperiment].FileNameInfos.ExperimentName, new List<string>());
                }
                string labelName = settings[transferInfo.ToExperiment].Plate.Wells[transferInfo.ToWell.ID].Label;
                failedCustomCopies[settings[transferInfo.ToExperiment].FileNameInfos.ExperimentName].Add(labelName);
            }
        }

        /// <summary>
        /// Returns a runner settings command for a custom type
        /// </summary>
        /// <returns></returns>
        private RunnerSettingsCommand<SegmentedTimeRange> MakeCustomCommand(SegmentedTimeRange transferSeries, ExperimentIdentifier toExperiment, WellIdentifier toWellID)
        {
            // Builds an undoable command for the "SegmentedTimeRange" field of one target well.
            RunnerSettingsCommand<SegmentedTimeRange> command = new RunnerSettingsCommand<SegmentedTimeRange>();
            
            SettingStateChange<SegmentedTimeRange> stateChange = new SettingStateChange<SegmentedTimeRange>();
            stateChange.Instrument = enAnalysisInstrument.TimeSegment;
            stateChange.FieldName = "SegmentedTimeRange";
            stateChange.NewValue = transferSeries;
            // The old value is read from the local clone when the command is created, and the
            // unexecute handler uses it to undo.
            stateChange.OldValue = (SegmentedTimeRange)localSettings.Get(toExperiment, toWellID).GetSetting(stateChange.FieldName);

            command.SettingState = stateChange;
            command.ExperimentID = toExperiment;
            command.WellID = toWellID;
            // Execution and undo are both routed to the base class handlers.
            command.EvtExecute += OnExecuteCommand;
            command.EvtUnExecute += OnUnExecuteCommand;
            return command;
        }

        /// <summary>
        /// This actually pushes the setting into our settings
        /// and updates our child UI with it
        /// </summary>
        protected override void Populate(enAnalysisInstrument instrument)
        {
            TimeSegmentRunnerSettingsViewModel vm = settingsVm as TimeSegmentRunnerSettingsViewModel;

            //if we are in a state where we are populating our analyser settings on start up,
            //we will not have a view model
            if (vm != null)
            {
                // Collects dilution series and current segment ranges, keyed by well, for the
                // wells covered by the current scope. The child view model can then show them
                // together.
                Dictionary<WellIdentifier, DilutionSeries> series = new Dictionary<WellIdentifier, DilutionSeries>();
                Dictionary<WellIdentifier, SegmentedTimeRange> timeRanges = new Dictionary<WellIdentifier, SegmentedTimeRange>();
                // Read for the current well: the Well scope uses it directly, and it is passed to
                // the child in every scope.
                TimeSegmentFilterAlgorithmSettings currentSetting = (TimeSegmentFilterAlgorithmSettings)localSettings.Get(currentExperiment, currentWell);

                switch(SettingChangeScope)
                {
                    case enSettingChangeScope.All:
                        foreach (ExperimentIdentifier exp in localSettings.Experiments())
                        {
                            foreach (WellIdentifier well in localSettings.Wells(exp))
                            {
                                TimeSegmentFilterAlgorithmSettings setting = (TimeSegmentFilterAlgorithmSettings)localSettings.Get(exp, well);
                                // In All scope the maps cover every well of every experiment in
                                // the local clone.
                                series.Add(well, settings[exp].ExperimentSettings.Compounds[0].WellSeries(well.ID));
                                timeRanges.Add(well, setting.SegmentedTimeRange);
                            }
                        }
                        break;
                    case enSettingChangeScope.Group:
                        foreach (WellIdentifier well in localSettings.Wells(currentExperiment))
                        {
                            TimeSegmentFilterAlgorithmSettings setting = (TimeSegmentFilterAlgorithmSettings)localSettings.Get(currentExperiment, well);
                            series.Add(well, settings[currentExperiment].ExperimentSettings.Compounds[0].WellSeries(well.ID));
                            timeRanges.Add(well, setting.SegmentedTimeRange);
                        }
                        break;
                    case enSettingChangeScope.Well:
                        series.Add(currentWell, settings[currentExperiment].ExperimentSettings.Compounds[0].WellSeries(currentWell.ID));
                        timeRanges.Add(currentWell, currentSetting.SegmentedTimeRange);
                        break;
                }

                // The consensus values from the base class go to the child together with the
                // collected maps.
                vm.Populate(currentSetting, series, timeRanges, GetConsensus());
            }
        }

        /// <summary>
        /// Only commands for the TimeSegment instrument that address a well present in the clone
        /// are applied; any other command is ignored here.
        /// </summary>
        protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
        {
            if (command.SettingState.Instrument == enAnalysisInstrument.TimeSegment && localSettings.Contains(command.ExperimentID, command.WellID))
            {
                TimeSegmentFilterAlgorithmSettings setting = localSettings.Get(command.ExperimentID, command.WellID) as TimeSegmentFilterAlgorithmSettings;

                if (setting != null)
                {
                    if (command.SettingState.FieldName == "DefaultTimeRangeStart")
                    {
                        // In All scope the new start is stored as given, keeping the current
                        // duration and skipping the range adjustment.
                        if (SettingChangeScope == enSettingChangeScope.All)
                        {
                            setting.SetDefaultStartDurationUnchecked(Convert.ToInt64(value), setting.DefaultTimeRangeDuration);
                        }
                        else    //group or well
                        {
                            // In Group or Well scope, start and duration are passed to the
                            // adjustment helpers and may come back changed.
                            long? start = Convert.ToInt64(value);
                            long? duration = setting.DefaultTimeRangeDuration;
                            // The shortest dose duration is used as the limit. For example, doses
                            // of 300 and 600 give 300.
                            long durationLowest = setting.DilutionSeries.Min((x) => x.Duration);
                            // CommonEndSegment keeps the end fixed, so it uses the end-based
                            // adjustment; other modes adjust from the start.
                            if (setting.SegmentMode != TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment)
                            {
                                // The final argument is true when the start was the edited value,
                                // and false in the duration branch below.
                                TimeSegmentRunnerSettingsViewModel.AdjustStartDuration(durationLowest, ref start, ref duration, true);
                            }
                            else
                            {
                                TimeSegmentRunnerSettingsViewModel.AdjustEndDuration(durationLowest, ref start, ref duration, true);
                            }
                            setting.SetDefaultStartDurationUnchecked(start, duration);
                        }
                    }
                    else if (command.SettingState.FieldName == "DefaultTimeRangeDuration")
                    {
                        // Mirrors the start branch, except that the duration is the new value and
                        // the stored start is kept.
                        if (SettingChangeScope == enSettingChangeScope.All)
                        {
                            setting.SetDefaultStartDurationUnchecked(setting.DefaultTimeRangeStart, Convert.ToInt64(value));
                        }
                        else
                        {
                            long? start = setting.DefaultTimeRangeStart;
                            long? duration = Convert.ToInt64(value);
                            // As with a start change, the shortest dose duration bounds the
                            // adjustment. Doses of 300 and 600 give 300.
                            long durationLowest = setting.DilutionSeries.Min((x) => x.Duration);
                            if (setting.SegmentMode != TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment)
                            {
                                TimeSegmentRunnerSettingsViewModel.AdjustStartDuration(durationLowest, ref start, ref duration, false);
                            }
                            else
                            {
                                TimeSegmentRunnerSettingsViewModel.AdjustEndDuration(durationLowest, ref start, ref duration, false);
                            }
                            setting.SetDefaultStartDurationUnchecked(start, duration);
                        }
                    }
                    else if (command.SettingState.FieldName == "SegmentedTimeRange")
                    {
                        // The values are copied into the well's existing SegmentedTimeRange
                        // instance instead of replacing it.
                        setting.SegmentedTimeRange.Copy(value as SegmentedTimeRange);
                    }
                    else
                    {
                        // Any other field, including SegmentMode, is stored through the generic
                        // ModifySetting.
                        setting.ModifySetting<T>(command.SettingState.FieldName, value);
                    }
                }
            }
        }      
        
        /// <summary>
        /// Throws away all local edits by cloning the handler's time segment settings again.
        /// </summary>
        protected override void ResetLocalSettings()
        {
            ((TimeSegmentAnalysisSettingsCollection)this.localSettings).CloneFrom(settingsHandler.TimeSegmentSettings);
        }

        /// <summary>
        /// Helper function.
        /// Checks if the current well in the time segment analysis is using a custom segment.
        /// </summary>
        private bool IsCustomSegment()
        {
            // The experiment is resolved from the well through GetCompoundIDForWellID instead of
            // using currentExperiment. A missing entry or an entry of another type gives false.
            ExperimentIdentifier currentCompoundID = GetCompoundIDForWellID(currentWell);
            if (localSettings.Contains(currentCompoundID, currentWell))
            {
                TimeSegmentFilterAlgorithmSettings currentSetting = localSettings.Get(currentCompoundID, currentWell) as TimeSegmentFilterAlgorithmSettings;
                if (currentSetting != null)
                {
                    return currentSetting.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment;
                }
            }
            return false;
        }

        /// <summary>
        /// For "Custom", returns true only if every setting in scope is in CustomSegment mode and
        /// all have the same number of segments. Every segment must also have one shared duration,
        /// and each dose must start its segment at the same offset from the dose start. Every other
        /// field name falls through to the base rule.
        /// </summary>
        protected override bool HasConsensus(string fieldName, IAnalysisSettingsCollection collection = null)
        {
            if (fieldName == "Custom")
            {
                // Falls back to the local clone when no collection is given.
                collection = collection ?? localSettings;

                // Starts empty. With no settings in scope, every check below passes and the method
                // returns true.
                IEnumerable<IAnalysisSettings> all = new List<IAnalysisSettings>();
                switch (SettingChangeScope)
                {
                    case enSettingChangeScope.All:
                        all = collection.Get();
                        break;
                    case enSettingChangeScope.Group:
                        all = collection.Get(currentExperiment);
                        break;
                    case enSettingChangeScope.Well:
                        // In Well scope there is only one well to agree with, so the answer is
                        // simply whether that well is custom.
                        return IsCustomSegment();                        
                }

                // Segment modes are compared by their string names, because GetSetting returns the
                // mode as a string.
                if (all.Select((x) => (string)x.GetSetting("SegmentMode")).Any((x) => x != TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment.ToString()))
                {
                    return false; //if applicable --> not all modes are custom
                }

                List<SegmentedTimeRange> timeRanges = all.Select((x) => (SegmentedTimeRange)x.GetSetting("SegmentedTimeRange")).ToList();

                // Ranges with 3 and 3 segments pass this check, while 3 and 4 return false.
                if (timeRanges.Select((x) => x.GetNumberOfSegments()).Distinct().Count() > 1)
                {
                    return false; //different amount of segments
                }

                // Durations are pooled across all segments of all wells, so segments within one
                // well must also match. 60, 60 and 60 pass, while 60 and 120 return false.
                if(timeRanges.SelectMany((x) => x.GetSegments()).Select((x) => x.Duration).Distinct().Count() > 1)
                {
                    return false; //different durations
                }

                // Positions in series line up with timeRanges, since both lists are built from all
                // in the same order.
                List<DilutionSeries> series = all.Select((x) => ((TimeSegmentFilterAlgorithmSettings)x).DilutionSeries).ToList();

                List<long> offsets = new List<long>();
                for (int i = 0; i < series.Count; i++) //for each experiment
                {
                    // Maps each dose label to the range that the segmentation produces inside that
                    // dose.
                    Dictionary<string, SegmentedTimeRange> offsetsForDose = SegmentedTimeRangeUtils.GetTimeRangesForDoses(series[i], timeRanges[i]); //get the calculated segments on every dose
                    if (i == 0)
                    {
                        foreach (InfoDose dose in series[i])
                        {
                            // The first series sets the reference offsets. A dose from 1000 whose
                            // segment starts at 1200 records 200.
                            offsets.Add(offsetsForDose[dose.Label].From - dose.From); //save for every dose
                        }
                    }
                    else
                    {
                        //compare doses
                        for (int j = 0; j < series[i].Count; j++)
                        {
                            // Doses are matched by position, so the j-th dose of each later series
                            // is compared with the j-th offset of the first series.
                            InfoDose dose = series[i].DoseAtIndex(j);
                            long offset = offsetsForDose[dose.Label].From - dose.From;
                            if (offsets[j] != offset) //if not the same for every dose
                            {
                                return false; //not the same doses
                            }
                        }
                    }
                }

                // Reached only after every series has matched the reference offsets for each of
                // its doses.
                return true;
            }
            return base.HasConsensus(fieldName, collection);
        }
        #endregion

        #region public interface
        /// <summary>
        /// Returns the live dictionary, so the caller sees failures added later.
        /// </summary>
        public Dictionary<string, List<string>> GetFailedCustomCopies()
        {
            return this.failedCustomCopies;
        }
        #endregion
    }
}
