/*
 * Edits cardio analysis settings for each well of a plate. The settings are split into heartbeat
 * detection, averaging, 2D propagation, QT detection and channel selection, and each group is a
 * dictionary keyed by well. The view model keeps three copies: the caller's settings object, which
 * commands edit in place; a stored snapshot, refreshed by PushLocalSettingsToStorage and used to
 * mark changed fields; and an initial snapshot taken at construction, which
 * CopyLocalToInitialSettings writes back into the edited copy. RegisterCommandTemplates declares
 * each editable field with its display name, instrument and command factories, and
 * SetStateCommandValues and PushSettingToLocalSettings read and write the per-well values those
 * commands touch. Populate hands the current well's settings and a per-parameter consensus map to
 * the cardio settings view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.CardioTools;
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.GUI.ViewModels
{
    public class CardioAnalyzerConfigViewModel : BaseScreenConfigViewModel
    {
        /// <summary>
        /// The caller's own settings object, not a copy, so every edit pushed through commands
        /// changes the caller's data directly.
        /// </summary>
        private AnalyzerInstrumentSettings localAnalyzerSettings;
        /// <summary>
        /// A separate per-well copy, refreshed only by PushLocalSettingsToStorage;
        /// MakeCheckedItemsWithMarkedDifferences compares the edited settings against it.
        /// </summary>
        private AnalyzerInstrumentSettings storedAnalyzerSettings;
        /// <summary>
        /// A copy taken once in the constructor and never refreshed in this class;
        /// CopyLocalToInitialSettings reads from it to restore the edited settings.
        /// </summary>
        private AnalyzerInstrumentSettings initialAnalyzerSettings;

        public CardioAnalyzerConfigViewModel(InfoPlate plate, AnalyzerInstrumentSettings settings, List<Compound> compounds, ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, BaseRunnerSettingsViewModel settingsVm)
            : base(plate, compounds, selectedExperiment, selectedWell, settingsVm)
        {
            localAnalyzerSettings = settings;
            storedAnalyzerSettings = new AnalyzerInstrumentSettings();
            initialAnalyzerSettings = new AnalyzerInstrumentSettings();

            // Both snapshots start with the same per-well values as the incoming settings but as
            // separate objects, so later edits to local do not reach them.
            storedAnalyzerSettings.CloneFrom(settings);
            initialAnalyzerSettings.CloneFrom(settings);

            // The settings fields are assigned before these calls because Populate indexes the
            // local dictionaries by currentWell.
            RegisterCommandTemplates();
            Populate();
        }

        /// <summary>
        /// Each template pairs a settings field name with its user-facing label, a transfer factory
        /// (copy a field from one well to another) and an apply factory (set a given value), tagged
        /// with the instrument whose dictionary holds the field. The generic type chosen here must
        /// fit the field's stored type, because SetStateCommandValues casts values read via
        /// GetSetting to it.
        /// </summary>
        private void RegisterCommandTemplates()
        {
            RegisterCommandTemplate(new CommandTemplate("HBDetectMode", "Detection Threshold Mode",
                    MakeSimpleTransferCommand<string>(enAnalysisInstrument.HBDetector),
                    MakeSimpleApplyCommand<string>(enAnalysisInstrument.HBDetector)),
                enAnalysisInstrument.HBDetector);
            // Threshold has no fixed field, since which of two fields it edits depends on the
            // detection mode. The marker "N/A" stands in the field-name slot, custom factories
            // pick the real field, and AddIsDifferent checks for the same marker.
            RegisterCommandTemplate(new CommandTemplate("N/A", "Threshold",
                    MakeThresholdTransferCommand,
                    MakeThresholdTransferApply),
                enAnalysisInstrument.HBDetector);
            RegisterCommandTemplate(new CommandTemplate("SignalDefinedThresholdDuration", "Duration",
                    MakeSimpleTransferCommand<long>(enAnalysisInstrument.HBDetector),
                    MakeSimpleApplyCommand<long>(enAnalysisInstrument.HBDetector)),
                enAnalysisInstrument.HBDetector);
            RegisterCommandTemplate(new CommandTemplate("MinRiseTime", "Minimum Rise Time",
                    MakeSimpleTransferCommand<long>(enAnalysisInstrument.HBDetector),
                    MakeSimpleApplyCommand<long>(enAnalysisInstrument.HBDetector)),
                enAnalysisInstrument.HBDetector);
            RegisterCommandTemplate(new CommandTemplate("MaxRiseTime", "Maximum Rise Time",
                    MakeSimpleTransferCommand<long>(enAnalysisInstrument.HBDetector),
                    MakeSimpleApplyCommand<long>(enAnalysisInstrument.HBDetector)),
                enAnalysisInstrument.HBDetector);
            RegisterCommandTemplate(new CommandTemplate("HBMinMaxMode", "Min/Max Mode",
                    MakeSimpleTransferCommand<string>(enAnalysisInstrument.HBDetector),
                    MakeSimpleApplyCommand<string>(enAnalysisInstrument.HBDetector)),
                enAnalysisInstrument.HBDetector);
            RegisterCommandTemplate(new CommandTemplate("DetectSearchInterval", "Search Interval",
                    MakeSimpleTransferCommand<long>(enAnalysisInstrument.HBDetector),
                    MakeSimpleApplyCommand<long>(enAnalysisInstrument.HBDetector)),
                enAnalysisInstrument.HBDetector);
            RegisterCommandTemplate(new CommandTemplate("DeadTime", "Dead Time",
                    MakeSimpleTransferCommand<long>(enAnalysisInstrument.HBDetector),
                    MakeSimpleApplyCommand<long>(enAnalysisInstrument.HBDetector)),
                enAnalysisInstrument.HBDetector);
            RegisterCommandTemplate(new CommandTemplate("HBTimeStampType", "Timestamp Type",
                    MakeSimpleTransferCommand<string>(enAnalysisInstrument.HBDetector),
                    MakeSimpleApplyCommand<string>(enAnalysisInstrument.HBDetector)),
                enAnalysisInstrument.HBDetector);
            RegisterCommandTemplate(new CommandTemplate("PreInterval", "Duration Pre",
                    MakeSimpleTransferCommand<long>(enAnalysisInstrument.Averager),
                    MakeSimpleApplyCommand<long>(enAnalysisInstrument.Averager)),
                enAnalysisInstrument.Averager);
            RegisterCommandTemplate(new CommandTemplate("PostInterval", "Duration Post",
                    MakeSimpleTransferCommand<long>(enAnalysisInstrument.Averager),
                    MakeSimpleApplyCommand<long>(enAnalysisInstrument.Averager)),
                enAnalysisInstrument.Averager);
            RegisterCommandTemplate(new CommandTemplate("PropagationTime", "Propagation Time",
                    MakeSimpleTransferCommand<long>(enAnalysisInstrument.HB2D),
                    MakeSimpleApplyCommand<long>(enAnalysisInstrument.HB2D)),
                enAnalysisInstrument.HB2D);
            RegisterCommandTemplate(new CommandTemplate("MinimumClusterChannels", "Min. Cluster Channels",
                    MakeSimpleTransferCommand<int>(enAnalysisInstrument.HB2D),
                    MakeSimpleApplyCommand<int>(enAnalysisInstrument.HB2D)),
                enAnalysisInstrument.HB2D);
            RegisterCommandTemplate(new CommandTemplate("SearchIntervalStartOffset", "Search Start Offset",
                    MakeSimpleTransferCommand<long>(enAnalysisInstrument.QTDetector),
                    MakeSimpleApplyCommand<long>(enAnalysisInstrument.QTDetector)),
                enAnalysisInstrument.QTDetector);
            RegisterCommandTemplate(new CommandTemplate("SearchIntervalStopOffset", "Search Stop Offset",
                    MakeSimpleTransferCommand<long>(enAnalysisInstrument.QTDetector),
                    MakeSimpleApplyCommand<long>(enAnalysisInstrument.QTDetector)),
                enAnalysisInstrument.QTDetector);
            RegisterCommandTemplate(new CommandTemplate("TDetectionMode", "T Detection Target",
                    MakeSimpleTransferCommand<string>(enAnalysisInstrument.QTDetector),
                    MakeSimpleApplyCommand<string>(enAnalysisInstrument.QTDetector)),
                enAnalysisInstrument.QTDetector);
            RegisterCommandTemplate(new CommandTemplate("NoiseSuppression", "Noise Suppression",
                    MakeSimpleTransferCommand<int>(enAnalysisInstrument.QTDetector),
                    MakeSimpleApplyCommand<int>(enAnalysisInstrument.QTDetector)),
                enAnalysisInstrument.QTDetector);
            RegisterCommandTemplate(new CommandTemplate("PeakFactor", "Peak Factor",
                    MakeSimpleTransferCommand<int>(enAnalysisInstrument.QTDetector),
                    MakeSimpleApplyCommand<int>(enAnalysisInstrument.QTDetector)),
                enAnalysisInstrument.QTDetector);
            // Both concrete threshold fields appear under the one label used by the Threshold
            // template above.
            fieldNamesToDisplayNames["SignalDefinedThreshold"] = "Threshold";
            fieldNamesToDisplayNames["UserDefinedThreshold"] = "Threshold";
        }

        /// <summary>
        /// Chooses the field from the source well's detection mode: UserDefinedThreshold transfers
        /// the UserDefinedThreshold field, and any other mode transfers SignalDefinedThreshold. The
        /// fieldName argument is not used. Indexing throws KeyNotFoundException if the source well
        /// has no detector entry.
        /// </summary>
        private void MakeThresholdTransferCommand(List<ICommand> commands, string fieldName, SettingTransferInfo transferInfo)
        {
            if (localAnalyzerSettings.HBDetectSettings[transferInfo.FromWell].HBDetectMode == enHBDetectMode.UserDefinedThreshold)
            {
                commands.Add(MakeTransferCommand<long>(enAnalysisInstrument.HBDetector, "UserDefinedThreshold", transferInfo));
            }
            else
            {
                commands.Add(MakeTransferCommand<long>(enAnalysisInstrument.HBDetector, "SignalDefinedThreshold", transferInfo));
            }
        }

        /// <summary>
        /// Makes the same field choice as MakeThresholdTransferCommand, again from the FromWell's
        /// detection mode. The value must be a boxed long, because unboxing does not convert, so a
        /// boxed int here throws InvalidCastException.
        /// </summary>
        private void MakeThresholdTransferApply(List<ICommand> commands, string fieldName, object value, SettingTransferInfo transferInfo)
        {
            if (localAnalyzerSettings.HBDetectSettings[transferInfo.FromWell].HBDetectMode == enHBDetectMode.UserDefinedThreshold)
            {
                commands.Add(MakeApplyCommand<long>(enAnalysisInstrument.HBDetector, "UserDefinedThreshold", (long)value, transferInfo));
            }
            else
            {
                commands.Add(MakeApplyCommand<long>(enAnalysisInstrument.HBDetector, "SignalDefinedThreshold", (long)value, transferInfo));
            }
        }

        /// <summary>
        /// Does nothing unless the base-held settingsVm is a CardioAnalyzerSettingsViewModel.
        /// currentWell must be a key in all five dictionaries and its ID must be in Plate.Wells,
        /// otherwise indexing throws. Consensus is recomputed across all wells on every call.
        /// </summary>
        protected override void Populate()
        {
            var instrumentSettingsVm = settingsVm as CardioAnalyzerSettingsViewModel;

            if (instrumentSettingsVm != null)
            {
                instrumentSettingsVm.Populate(
                    localAnalyzerSettings.HBDetectSettings[currentWell],
                    localAnalyzerSettings.HBAveragerSettings[currentWell],
                    localAnalyzerSettings.HB2DSettings[currentWell],
                    localAnalyzerSettings.QTSettings[currentWell],
                    localAnalyzerSettings.ChannelSelectionSettings[currentWell],
                    Plate.Wells[currentWell.ID].RecordingElectrodes.Count,
                    GetConsensus());
            }
        }

        /// <summary>
        /// Maps each parameter name to the HasConsensus result over all wells, one settings group
        /// at a time. If two groups share a parameter name, the later group's result overwrites the
        /// earlier one, and QT settings are written last.
        /// </summary>
        private Dictionary<string, bool> GetConsensus()
        {
            var result = new Dictionary<string, bool>();

            // Each group is rebuilt as a dictionary of BaseAlgorithmSettings because Dictionary is
            // not covariant, so the typed dictionaries cannot be passed to the shared helpers
            // directly.
            var detSettings = GetScopeSettings(localAnalyzerSettings.HBDetectSettings.ToDictionary(x => x.Key, x => (BaseAlgorithmSettings)x.Value));
            var averSettings = GetScopeSettings(localAnalyzerSettings.HBAveragerSettings.ToDictionary(x => x.Key, x => (BaseAlgorithmSettings)x.Value));
            var chansSettings = GetScopeSettings(localAnalyzerSettings.ChannelSelectionSettings.ToDictionary(x => x.Key, x => (BaseAlgorithmSettings)x.Value));
            var hb2DSettings = GetScopeSettings(localAnalyzerSettings.HB2DSettings.ToDictionary(x => x.Key, x => (BaseAlgorithmSettings)x.Value));
            var qTSettings = GetScopeSettings(localAnalyzerSettings.QTSettings.ToDictionary(x => x.Key, x => (BaseAlgorithmSettings)x.Value));

            // Parameter names are taken from the first entry only, so every well in a group is
            // expected to expose the same names. First throws InvalidOperationException when a
            // group yields no entries.
            foreach (var detName in detSettings.Values.First().GetParameterNames())
            {
                result[detName] = HasConsensus(detName, detSettings);
            }

            foreach (var averName in averSettings.Values.First().GetParameterNames())
            {
                result[averName] = HasConsensus(averName, averSettings);
            }

            foreach (var chansName in chansSettings.Values.First().GetParameterNames())
            {
                result[chansName] = HasConsensus(chansName, chansSettings);
            }

            foreach (var hb2DName in hb2DSettings.Values.First().GetParameterNames())
            {
                result[hb2DName] = HasConsensus(hb2DName, hb2DSettings);
            }

            foreach (var qtName in qTSettings.Values.First().GetParameterNames())
            {
                result[qtName] = HasConsensus(qtName, qTSettings);
            }

            return result;
        }

        /// <summary>
        /// The instrument is ignored, so any refresh redraws all five groups for the current well.
        /// </summary>
        protected override void Populate(enAnalysisInstrument instrument)
        {
            Populate();
        }

        /// <summary>
        /// Per-well settings for each algorithm group. The five dictionaries are independent, so a
        /// well can be in one and missing from another, while GetAllWells uses only
        /// HBDetectSettings as the well list.
        /// </summary>
        public class AnalyzerInstrumentSettings
        {
            public Dictionary<WellIdentifier, HBDetectorAlgorithmSettings> HBDetectSettings { get; set; }
            public Dictionary<WellIdentifier, HBAveragerAlgorithmSettings> HBAveragerSettings { get; set; }
            public Dictionary<WellIdentifier, HB2DAlgorithmSettings> HB2DSettings { get; set; }
            public Dictionary<WellIdentifier, QTDetectorAlgorithmSettings> QTSettings { get; set; }
            public Dictionary<WellIdentifier, CardioOnlineChannelSelectionAlgorithmSettings> ChannelSelectionSettings { get; set; }

            public AnalyzerInstrumentSettings()
            {
                HBDetectSettings = new Dictionary<WellIdentifier, HBDetectorAlgorithmSettings>();
                HBAveragerSettings = new Dictionary<WellIdentifier, HBAveragerAlgorithmSettings>();
                HB2DSettings = new Dictionary<WellIdentifier, HB2DAlgorithmSettings>();
                QTSettings = new Dictionary<WellIdentifier, QTDetectorAlgorithmSettings>();
                ChannelSelectionSettings = new Dictionary<WellIdentifier, CardioOnlineChannelSelectionAlgorithmSettings>();
            }

            /// <summary>
            /// Replaces all five dictionaries instead of clearing them, so dictionaries previously
            /// read from this object keep their old contents. Wells held here but absent from the
            /// source are dropped. Each well gets a new settings object that Copy fills from the
            /// source entry, so this object and the source hold different per-well instances.
            /// </summary>
            public void CloneFrom(AnalyzerInstrumentSettings source)
            {
                HBDetectSettings = new Dictionary<WellIdentifier, HBDetectorAlgorithmSettings>();
                HBAveragerSettings = new Dictionary<WellIdentifier, HBAveragerAlgorithmSettings>();
                HB2DSettings = new Dictionary<WellIdentifier, HB2DAlgorithmSettings>();
                QTSettings = new Dictionary<WellIdentifier, QTDetectorAlgorithmSettings>();
                ChannelSelectionSettings = new Dictionary<WellIdentifier, CardioOnlineChannelSelectionAlgorithmSettings>();

                foreach (var k in source.HBDetectSettings)
                {
                    // A new object is created first so that the Copy on the next line writes into
                    // an instance owned only by this dictionary.
                    HBDetectSettings.Add(k.Key, new HBDetectorAlgorithmSettings(0, 1L, 0L));
                    HBDetectSettings[k.Key].Copy(k.Value, true);
                }

                foreach (var k in source.HBAveragerSettings)
                {
                    HBAveragerSettings.Add(k.Key, new HBAveragerAlgorithmSettings(0, 1L, 0L));
                    HBAveragerSettings[k.Key].Copy(k.Value, true);
                }

                foreach (var k in source.HB2DSettings)
                {
                    HB2DSettings.Add(k.Key, new HB2DAlgorithmSettings(0, 1L));
                    HB2DSettings[k.Key].Copy(k.Value, true);
                }

                foreach (var k in source.QTSettings)
                {
                    QTSettings.Add(k.Key, new QTDetectorAlgorithmSettings(0, 1L, 0L));
                    QTSettings[k.Key].Copy(k.Value, true);
                }

                foreach (var k in source.ChannelSelectionSettings)
                {
                    ChannelSelectionSettings.Add(k.Key, new CardioOnlineChannelSelectionAlgorithmSettings(0));
                    ChannelSelectionSettings[k.Key].Copy(k.Value, true);
                }
            }
        }

        /// <summary>
        /// Restores the edited settings from the constructor-time snapshot. For each well in each
        /// local dictionary, Copy writes the initial values into the existing local object, so code
        /// holding those objects sees the restored values. Every local well must also be in
        /// initial, or indexing throws KeyNotFoundException; this holds while the local
        /// dictionaries keep the wells they had at construction. The stored snapshot is not
        /// touched.
        /// </summary>
        public void CopyLocalToInitialSettings()
        {
            foreach (var well in localAnalyzerSettings.HB2DSettings.Keys)
            {
                localAnalyzerSettings.HB2DSettings[well].Copy(initialAnalyzerSettings.HB2DSettings[well], true);
            }

            foreach (var well in localAnalyzerSettings.HBAveragerSettings.Keys)
            {
                localAnalyzerSettings.HBAveragerSettings[well].Copy(initialAnalyzerSettings.HBAveragerSettings[well], true);
            }

            foreach (var well in localAnalyzerSettings.HBDetectSettings.Keys)
            {
                localAnalyzerSettings.HBDetectSettings[well].Copy(initialAnalyzerSettings.HBDetectSettings[well], true);
            }

            foreach (var well in localAnalyzerSettings.QTSettings.Keys)
            {
                localAnalyzerSettings.QTSettings[well].Copy(initialAnalyzerSettings.QTSettings[well], true);
            }

            foreach (var well in localAnalyzerSettings.ChannelSelectionSettings.Keys)
            {
                localAnalyzerSettings.ChannelSelectionSettings[well].Copy(initialAnalyzerSettings.ChannelSelectionSettings[well], true);
            }
        }

        /// <summary>
        /// Writes one command's value into the edited settings. The instrument picks the dictionary
        /// and command.WellID picks the entry. A well missing from that dictionary, or an
        /// instrument not listed, is skipped without error. Only localAnalyzerSettings changes;
        /// stored and initial keep their values.
        /// </summary>
        protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
        {
            switch (command.SettingState.Instrument)
            {
                case enAnalysisInstrument.HBDetector:
                    if (localAnalyzerSettings.HBDetectSettings.ContainsKey(command.WellID))
                    {
                        localAnalyzerSettings.HBDetectSettings[command.WellID].ModifySetting(command.SettingState.FieldName, value);
                    }

                    break;
                case enAnalysisInstrument.HB2D:
                    if (localAnalyzerSettings.HB2DSettings.ContainsKey(command.WellID))
                    {
                        localAnalyzerSettings.HB2DSettings[command.WellID].ModifySetting(command.SettingState.FieldName, value);
                    }

                    break;
                case enAnalysisInstrument.Averager:
                    if (localAnalyzerSettings.HBAveragerSettings.ContainsKey(command.WellID))
                    {
                        localAnalyzerSettings.HBAveragerSettings[command.WellID].ModifySetting(command.SettingState.FieldName, value);
                    }

                    break;
                case enAnalysisInstrument.QTDetector:
                    if (localAnalyzerSettings.QTSettings.ContainsKey(command.WellID))
                    {
                        localAnalyzerSettings.QTSettings[command.WellID].ModifySetting(command.SettingState.FieldName, value);
                    }

                    break;
                case enAnalysisInstrument.ChannelSelector:
                    if (localAnalyzerSettings.ChannelSelectionSettings.ContainsKey(command.WellID))
                    {
                        localAnalyzerSettings.ChannelSelectionSettings[command.WellID].ModifySetting(command.SettingState.FieldName, value);
                    }

                    break;
            }
        }

        /// <summary>
        /// Takes a fresh snapshot of the edited settings, so later comparisons only show edits made
        /// after this call.
        /// </summary>
        public void PushLocalSettingsToStorage()
        {
            storedAnalyzerSettings.CloneFrom(localAnalyzerSettings);
        }

        /// <summary>
        /// Compares the current well's edited settings with the stored snapshot for one instrument,
        /// using the base CompareSettingsAndMarkDifferences. ChannelSelector and any other unlisted
        /// instrument throw ArgumentException. The current well must be present in both the local
        /// and stored dictionaries.
        /// </summary>
        public Dictionary<string, bool> MakeCheckedItemsWithMarkedDifferences(enAnalysisInstrument instrument)
        {
            switch (instrument)
            {
                case enAnalysisInstrument.HBDetector:
                    return CompareSettingsAndMarkDifferences(instrument, localAnalyzerSettings.HBDetectSettings[currentWell], storedAnalyzerSettings.HBDetectSettings[currentWell]);
                case enAnalysisInstrument.Averager:
                    return CompareSettingsAndMarkDifferences(instrument, localAnalyzerSettings.HBAveragerSettings[currentWell], storedAnalyzerSettings.HBAveragerSettings[currentWell]);
                case enAnalysisInstrument.HB2D:
                    return CompareSettingsAndMarkDifferences(instrument, localAnalyzerSettings.HB2DSettings[currentWell], storedAnalyzerSettings.HB2DSettings[currentWell]);
                case enAnalysisInstrument.QTDetector:
                    return CompareSettingsAndMarkDifferences(instrument, localAnalyzerSettings.QTSettings[currentWell], storedAnalyzerSettings.QTSettings[currentWell]);
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Fills in a transfer's state from the edited settings: NewValue is the field read from
        /// the source well and OldValue is the same field in the target well. The cast to T must
        /// fit what GetSetting returns for that field. Unlisted instruments leave state unchanged.
        /// </summary>
        protected override void SetStateCommandValues<T>(enAnalysisInstrument instrument, SettingStateChange<T> state, SettingTransferInfo transferInfo)
        {
            switch (instrument)
            {
                case enAnalysisInstrument.HB2D:
                    state.NewValue = (T)localAnalyzerSettings.HB2DSettings[transferInfo.FromWell].GetSetting(state.FieldName);
                    state.OldValue = (T)localAnalyzerSettings.HB2DSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.Averager:
                    state.NewValue = (T)localAnalyzerSettings.HBAveragerSettings[transferInfo.FromWell].GetSetting(state.FieldName);
                    state.OldValue = (T)localAnalyzerSettings.HBAveragerSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.HBDetector:
                    state.NewValue = (T)localAnalyzerSettings.HBDetectSettings[transferInfo.FromWell].GetSetting(state.FieldName);
                    state.OldValue = (T)localAnalyzerSettings.HBDetectSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.QTDetector:
                    state.NewValue = (T)localAnalyzerSettings.QTSettings[transferInfo.FromWell].GetSetting(state.FieldName);
                    state.OldValue = (T)localAnalyzerSettings.QTSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.ChannelSelector:
                    state.NewValue = (T)localAnalyzerSettings.ChannelSelectionSettings[transferInfo.FromWell].GetSetting(state.FieldName);
                    state.OldValue = (T)localAnalyzerSettings.ChannelSelectionSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
            }
        }

        /// <summary>
        /// Apply variant: NewValue is the supplied value and only OldValue is read, from the target
        /// well. For example, applying 50 to a well whose field currently holds 20 gives NewValue
        /// 50 and OldValue 20.
        /// </summary>
        protected override void SetStateCommandValues<T>(enAnalysisInstrument instrument, SettingStateChange<T> state, T value, SettingTransferInfo transferInfo)
        {
            switch (instrument)
            {
                case enAnalysisInstrument.HB2D:
                    state.NewValue = value;
                    state.OldValue = (T)localAnalyzerSettings.HB2DSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.Averager:
                    state.NewValue = value;
                    state.OldValue = (T)localAnalyzerSettings.HBAveragerSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.HBDetector:
                    state.NewValue = value;
                    state.OldValue = (T)localAnalyzerSettings.HBDetectSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.QTDetector:
                    state.NewValue = value;
                    state.OldValue = (T)localAnalyzerSettings.QTSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.ChannelSelector:
                    state.NewValue = value;
                    state.OldValue = (T)localAnalyzerSettings.ChannelSelectionSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
            }
        }

        /// <summary>
        /// Only HBDetectSettings keys form the well list, so a well present only in other groups is
        /// not returned.
        /// </summary>
        protected override IEnumerable<WellIdentifier> GetAllWells()
        {
            return localAnalyzerSettings.HBDetectSettings.Keys;
        }

        /// <summary>
        /// Overrides the difference check for the threshold template only. Its entry is keyed by
        /// DisplayName ("Threshold") and compares whichever threshold field the local well's mode
        /// selects. For example, in UserDefinedThreshold mode with 10 locally and 10 stored, the
        /// entry is false even if SignalDefinedThreshold differs. If either argument is not
        /// detector settings, no entry is added. Every other template goes to the base logic.
        /// </summary>
        protected override void AddIsDifferent(Dictionary<string, bool> isDifferent, CommandTemplate template, BaseAlgorithmSettings local, BaseAlgorithmSettings stored)
        {
            if (template.FieldName == "N/A")
            {
                if (local is HBDetectorAlgorithmSettings localHBDetectorSettings && stored is HBDetectorAlgorithmSettings storedHBDetectorSettings)
                {
                    if (localHBDetectorSettings.HBDetectMode == enHBDetectMode.UserDefinedThreshold)
                    {
                        isDifferent[template.DisplayName] = localHBDetectorSettings.UserDefinedThreshold != storedHBDetectorSettings.UserDefinedThreshold;
                    }
                    else
                    {
                        isDifferent[template.DisplayName] = localHBDetectorSettings.SignalDefinedThreshold != storedHBDetectorSettings.SignalDefinedThreshold;
                    }
                }
            }
            else
            {
                base.AddIsDifferent(isDifferent, template, local, stored);
            }
        }
    }
}
