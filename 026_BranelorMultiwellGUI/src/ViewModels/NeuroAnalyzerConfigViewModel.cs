/*
 * Edits the per-well settings of five analysis sections (spike detector, spike analyzer, channel
 * selection, burst detector, network burst detector) and keeps three copies of them. The first is
 * the caller's settings object, which commands change in place. The second is a stored clone that
 * PushLocalSettingsToStorage refreshes and that MakeCheckedItemsWithMarkedDifferences compares
 * against. The third is an initial clone taken at construction, which CopyLocalToInitialSettings
 * writes back into the local copy. Commands built from the registered templates reach
 * PushSettingToLocalSettings, which changes one well's entry, and Populate then refills the
 * settings view model with the current well's values and a consensus flag per field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.GUI.ViewModels
{
    /// <summary>
    /// View model for configuration of Neuro Analyzer settings.
    /// </summary>
    public class NeuroAnalyzerConfigViewModel : BaseScreenConfigViewModel
    {
        /// <summary>
        /// The caller's own settings object, kept by reference and changed in place by every
        /// command; Populate, the consensus flags and both SetStateCommandValues overloads read
        /// from it.
        /// </summary>
        private AnalyzerInstrumentSettings localAnalyzerSettings;
        /// <summary>
        /// A separate clone that only PushLocalSettingsToStorage refreshes;
        /// MakeCheckedItemsWithMarkedDifferences compares the local entries against it.
        /// </summary>
        private AnalyzerInstrumentSettings storedAnalyzerSettings;
        /// <summary>
        /// A clone taken once in the constructor and never reassigned in this class;
        /// CopyLocalToInitialSettings copies its values back into the local entries.
        /// </summary>
        private AnalyzerInstrumentSettings initialAnalyzerSettings;

        #region Nested Types

        /// <summary>
        /// Collection of all settings for all wells for one measurement instrument.
        /// </summary>
        public class AnalyzerInstrumentSettings
        {
            /// <summary>
            /// Settings for the spike detector background task.
            /// </summary>
            public Dictionary<WellIdentifier, SpikeDetectorAlgorithmSettings> SpikeDetectorSettings { get; set; }

            /// <summary>
            /// Settings for the spike analyzer background task.
            /// </summary>
            public Dictionary<WellIdentifier, SpikeAnalyzerAlgorithmSettings> SpikeAnalyzerSettings { get; set; }

            /// <summary>
            /// Settings for the channel selection background task.
            /// </summary>
            public Dictionary<WellIdentifier, NeuroOnlineChannelSelectionAlgorithmSettings> ChannelSelectionSettings { get; set; }

            /// <summary>
            /// Settings for the burst detector background task.
            /// </summary>
            public Dictionary<WellIdentifier, BurstDetectorAlgorithmSettings> BurstDetectorSettings { get; set; }

            /// <summary>
            /// Settings for the network burst detector background task.
            /// </summary>
            public Dictionary<WellIdentifier, NetworkBurstDetectorAlgorithmSettings> NetworkBurstDetectorSettings { get; set; }

            /// <summary>
            /// Constructor for default (empty) AnalyzerInstrumentSettings.
            /// </summary>
            public AnalyzerInstrumentSettings()
            {
                // Every dictionary starts empty but not null, so CloneFrom and the outer class's
                // loops can enumerate any of them without a null check.
                this.SpikeDetectorSettings = new Dictionary<WellIdentifier, SpikeDetectorAlgorithmSettings>();
                this.SpikeAnalyzerSettings = new Dictionary<WellIdentifier, SpikeAnalyzerAlgorithmSettings>();
                this.ChannelSelectionSettings = new Dictionary<WellIdentifier, NeuroOnlineChannelSelectionAlgorithmSettings>();
                this.BurstDetectorSettings = new Dictionary<WellIdentifier, BurstDetectorAlgorithmSettings>();
                this.NetworkBurstDetectorSettings = new Dictionary<WellIdentifier, NetworkBurstDetectorAlgorithmSettings>();
            }

            /// <summary>
            /// Replace current contents with clone of provided AnalyzerInstrumentSettings.
            /// </summary>
            /// <param name="source">
            /// Settings to copy from.
            /// </param>
            public void CloneFrom(AnalyzerInstrumentSettings source)
            {
                // Fresh dictionaries replace the old ones instead of being cleared, so wells
                // missing from the source drop out, and code still holding a previous dictionary
                // keeps seeing its old contents; a null source throws NullReferenceException at
                // the first loop.
                this.SpikeDetectorSettings = new Dictionary<WellIdentifier, SpikeDetectorAlgorithmSettings>();
                this.SpikeAnalyzerSettings = new Dictionary<WellIdentifier, SpikeAnalyzerAlgorithmSettings>();
                this.ChannelSelectionSettings = new Dictionary<WellIdentifier, NeuroOnlineChannelSelectionAlgorithmSettings>();
                this.BurstDetectorSettings = new Dictionary<WellIdentifier, BurstDetectorAlgorithmSettings>();
                this.NetworkBurstDetectorSettings = new Dictionary<WellIdentifier, NetworkBurstDetectorAlgorithmSettings>();

                foreach (var pair in source.SpikeDetectorSettings)
                {
                    // Each entry is a newly constructed object that Copy then fills from the
                    // source entry, so the clone and the source never share entry objects for the
                    // same well.
                    this.SpikeDetectorSettings.Add(pair.Key, new SpikeDetectorAlgorithmSettings(0, 1L, 0L));
                    this.SpikeDetectorSettings[pair.Key].Copy(pair.Value, true);
                }

                foreach (var pair in source.SpikeAnalyzerSettings)
                {
                    this.SpikeAnalyzerSettings.Add(pair.Key, new SpikeAnalyzerAlgorithmSettings(0, 1L));
                    this.SpikeAnalyzerSettings[pair.Key].Copy(pair.Value, true);
                }

                foreach (var pair in source.ChannelSelectionSettings)
                {
                    this.ChannelSelectionSettings.Add(pair.Key, new NeuroOnlineChannelSelectionAlgorithmSettings(0));
                    this.ChannelSelectionSettings[pair.Key].Copy(pair.Value, true);
                }

                foreach (var pair in source.BurstDetectorSettings)
                {
                    this.BurstDetectorSettings.Add(pair.Key, new BurstDetectorAlgorithmSettings(0));
                    this.BurstDetectorSettings[pair.Key].Copy(pair.Value, true);
                }

                foreach (var pair in source.NetworkBurstDetectorSettings)
                {
                    this.NetworkBurstDetectorSettings.Add(pair.Key, new NetworkBurstDetectorAlgorithmSettings(0));
                    this.NetworkBurstDetectorSettings[pair.Key].Copy(pair.Value, true);
                }
            }
        }

        /// <summary>
        /// Event arguments for EstimateThreshold event
        /// </summary>
        public class EstimateThresholdEventArgs : EventArgs
        {
            /// <summary>
            /// The well IDs that OnEstimateThreshold resolved from the change scope.
            /// </summary>
            public List<int> WellIDs { get; }
            public bool EstimateAll { get; }

            public EstimateThresholdEventArgs(List<int> wellIDs, bool estimateAll)
            {
                // The list reference is kept as given, not copied, so later changes the sender
                // makes to that list show through here.
                this.WellIDs = wellIDs;
                this.EstimateAll = estimateAll;
            }
        }
        #endregion Nested Types

        #region Events

        /// <summary>
        /// Event for requesting threshold estimation
        /// </summary>
        public event EventHandler<EstimateThresholdEventArgs> EvtEstimateThreshold;

        /// <summary>
        /// Event for requesting select channel
        /// </summary>
        public event EventHandler<SpikeProcessingSettingsViewModel.SelectChannelEventArgs> EvtSelectChannel;

        #endregion // Events

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="plate"> Plate </param>
        /// <param name="settings"> Analyzer Instrument Settings </param>
        /// <param name="compounds"> Plate compounds </param>
        /// <param name="selectedExperiment"> Currently selected experiment </param>
        /// <param name="selectedWell">Currently selected well (for single well scope)</param>
        /// <param name="settingsVm">Analysis settings view model</param>
        public NeuroAnalyzerConfigViewModel(InfoPlate plate, AnalyzerInstrumentSettings settings, List<Compound> compounds,
                List<InfoLed> leds, ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, NeuroAnalyzerSettingsViewModel settingsVm)
            : base(plate, compounds, selectedExperiment, selectedWell, settingsVm)
        {
            // Kept by reference, so every edit made through this view model changes the caller's
            // object directly; only the two clones below are independent of it.
            this.localAnalyzerSettings = settings;

            this.storedAnalyzerSettings = new AnalyzerInstrumentSettings();
            this.initialAnalyzerSettings = new AnalyzerInstrumentSettings();

            // Both clones start equal to the incoming settings. Stored moves forward with each
            // PushLocalSettingsToStorage, while initial stays as the restore point for
            // CopyLocalToInitialSettings.
            this.storedAnalyzerSettings.CloneFrom(settings);
            this.initialAnalyzerSettings.CloneFrom(settings);

            settingsVm.AnalyzerViewModel.SetLeds(leds);
            // Threshold requests go through OnEstimateThreshold so that the well list can be
            // resolved from the change scope before the event is raised outward.
            settingsVm.ThresholdViewModel.EvtEstimateThreshold += OnEstimateThreshold;
            // Channel-select requests are passed on unchanged with their original sender. The
            // lambda reads this object's event, so it captures this, and the analyzer view model
            // holds a reference to this object while subscribed.
            settingsVm.AnalyzerViewModel.EvtSelectChannel += (s, e) => EvtSelectChannel?.Invoke(s, e);

            this.RegisterCommandTemplates();

            // Populate indexes all five local dictionaries by currentWell, so construction throws
            // KeyNotFoundException if that well has no entry in any one of them.
            this.Populate();
        }

        /// <summary>
        /// Handler for threshold calculation
        /// </summary>
        /// <param name="sender"> The sender </param>
        /// <param name="e"> Event arguments </param>
        private void OnEstimateThreshold(object sender, SpikeDetectorThresholdSettingsViewModel.EstimateWellEventArgs e)
        {
            List<int> wellList;

            // EstimateAll overrides the scope: a request with EstimateAll true in well scope still
            // lists every well that GetAllWells returns.
            if (e.EstimateAll || this.SettingChangeScope == enSettingChangeScope.All)
            {
                wellList = GetAllWells().Select(x => x.ID).ToList();
            }
            else if (this.SettingChangeScope == enSettingChangeScope.Group)
            {
                var compound = this.GetCurrentCompound();
                // When no compound is current, the event is still raised, but with an empty well
                // list.
                wellList = compound?.WellIDs ?? new List<int>();
            }
            else
            {
                // Well scope, and any other scope value, sends only the current well's ID.
                wellList = new List<int> { this.currentWell.ID };
            }

            // The original sender is forwarded, and EstimateAll is passed along unchanged next to
            // the resolved list.
            EvtEstimateThreshold?.Invoke(sender, new EstimateThresholdEventArgs(wellList, e.EstimateAll));
        }

        /// <summary>
        /// Add transfer commands for each of the neuro analyzer settings
        /// </summary>
        private void RegisterCommandTemplates()
        {
            // Each template ties a setting field name to a label string, a factory for transfer
            // commands and one for apply commands, and the instrument whose dictionary holds the
            // field. The type argument has to match the setting's stored type, because
            // SetStateCommandValues casts each GetSetting result to T.
            this.RegisterCommandTemplate(new CommandTemplate("DetectionType",
                "Detection Mode",
                MakeSimpleTransferCommand<string>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<string>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("MinSlopeAmplitude",
                "Slope Amplitude",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("MinSlopeStdDev",
                "Slope Std.Dev.",
                MakeSimpleTransferCommand<decimal>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<decimal>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("RisingThreshold",
                "Use Rising Edge",
                MakeSimpleTransferCommand<bool>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<bool>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("FallingThreshold",
                "Use Falling Edge",
                MakeSimpleTransferCommand<bool>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<bool>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("RisingStdDevFactor",
                "Rising Edge Std.Dev. Factor",
                MakeSimpleTransferCommand<decimal>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<decimal>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("FallingStdDevFactor",
                "Falling Edge Std.Dev. Factor",
                MakeSimpleTransferCommand<decimal>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<decimal>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("MaxSlopeRiseTime",
                "Maximum Rise Time",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("MinSlopeRiseTime",
                "Minimum Rise Time",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("SlopeDetection",
                "Slope Detection",
                MakeSimpleTransferCommand<string>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<string>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("DeadTime",
                "Dead Time",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("PreTrigger",
                "Pre Trigger",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("PostTrigger",
                "Post Trigger",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("MeasureTime",
                "Baseline Duration",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            this.RegisterCommandTemplate(new CommandTemplate("BaselineRepetitions",
                "Number of Segments",
                MakeSimpleTransferCommand<int>(enAnalysisInstrument.SpikeDetector),
                MakeSimpleApplyCommand<int>(enAnalysisInstrument.SpikeDetector)),
                enAnalysisInstrument.SpikeDetector);

            // From here the templates address the spike analyzer dictionary; in every simple
            // template the instrument given to both factories matches the one given to
            // RegisterCommandTemplate.
            this.RegisterCommandTemplate(new CommandTemplate("BinWidth",
                "Bin Width",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.SpikeAnalyzer),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.SpikeAnalyzer)),
                enAnalysisInstrument.SpikeAnalyzer);

            this.RegisterCommandTemplate(new CommandTemplate("TriggerSource",
                "Trigger Source",
                MakeSimpleTransferCommand<string>(enAnalysisInstrument.SpikeAnalyzer),
                MakeSimpleApplyCommand<string>(enAnalysisInstrument.SpikeAnalyzer)),
                enAnalysisInstrument.SpikeAnalyzer);

            this.RegisterCommandTemplate(new CommandTemplate("PreTriggerDuration",
                "Pre Trigger Duration",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.SpikeAnalyzer),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.SpikeAnalyzer)),
                enAnalysisInstrument.SpikeAnalyzer);

            this.RegisterCommandTemplate(new CommandTemplate("PostTriggerDuration",
                "Post Trigger Duration",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.SpikeAnalyzer),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.SpikeAnalyzer)),
                enAnalysisInstrument.SpikeAnalyzer);

            // Channel selection templates, written to ChannelSelectionSettings by
            // PushSettingToLocalSettings.
            this.RegisterCommandTemplate(new CommandTemplate("SelectionDuration",
                "Selection Duration",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.ChannelSelector),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.ChannelSelector)),
                enAnalysisInstrument.ChannelSelector);

            this.RegisterCommandTemplate(new CommandTemplate("SelectionMode",
                "Selection Mode",
                MakeSimpleTransferCommand<string>(enAnalysisInstrument.ChannelSelector),
                MakeSimpleApplyCommand<string>(enAnalysisInstrument.ChannelSelector)),
                enAnalysisInstrument.ChannelSelector);

            // Burst detector templates; every change to one of these fields also recomputes the
            // network burst delay in PushSettingToLocalSettings.
            this.RegisterCommandTemplate(new CommandTemplate("MaxIntervalStart",
                "Max. Interval to Start Burst",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.BurstDetector),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.BurstDetector)),
                enAnalysisInstrument.BurstDetector);

            this.RegisterCommandTemplate(new CommandTemplate("MaxIntervalEnd",
                "Max. Interval to End Burst",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.BurstDetector),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.BurstDetector)),
                enAnalysisInstrument.BurstDetector);

            this.RegisterCommandTemplate(new CommandTemplate("MinIntervalBetween",
                "Min. Interval Between Bursts",
                MakeSimpleTransferCommand<long>(enAnalysisInstrument.BurstDetector),
                MakeSimpleApplyCommand<long>(enAnalysisInstrument.BurstDetector)),
                enAnalysisInstrument.BurstDetector);

            // MinDuration is the only template with custom factories: each transfer or apply
            // yields two commands, so that one change also writes the network burst detector's
            // MaxSpikeBurstDecisionDelay.
            this.RegisterCommandTemplate(new CommandTemplate("MinDuration",
                "Min. Duration of Burst",
                MakeBurstDurationTransferCommand, MakeBurstDurationApplyCommand),
                enAnalysisInstrument.BurstDetector);

            this.RegisterCommandTemplate(new CommandTemplate("MinSpikeCount",
                 "Min. Spike Count in Burst",
                 MakeSimpleTransferCommand<int>(enAnalysisInstrument.BurstDetector),
                 MakeSimpleApplyCommand<int>(enAnalysisInstrument.BurstDetector)),
                 enAnalysisInstrument.BurstDetector);

            // Network burst detector templates, written to NetworkBurstDetectorSettings.
            this.RegisterCommandTemplate(new CommandTemplate("MinChannelsActive",
                "Min. Participating Channels",
                MakeSimpleTransferCommand<int>(enAnalysisInstrument.NetworkBurstDetector),
                MakeSimpleApplyCommand<int>(enAnalysisInstrument.NetworkBurstDetector)),
                enAnalysisInstrument.NetworkBurstDetector);

            this.RegisterCommandTemplate(new CommandTemplate("MinSimultaneousChannels",
                "Min. Simultaneous Channels",
                MakeSimpleTransferCommand<int>(enAnalysisInstrument.NetworkBurstDetector),
                MakeSimpleApplyCommand<int>(enAnalysisInstrument.NetworkBurstDetector)),
                enAnalysisInstrument.NetworkBurstDetector);

            this.RegisterCommandTemplate(new CommandTemplate("SpikeCountMode",
                "Spike Count Mode",
                MakeSimpleTransferCommand<string>(enAnalysisInstrument.NetworkBurstDetector),
                MakeSimpleApplyCommand<string>(enAnalysisInstrument.NetworkBurstDetector)),
                enAnalysisInstrument.NetworkBurstDetector);
        }

        /// <summary>
        /// Adds the burst detector command for the requested field, then one for the network burst
        /// detector's MaxSpikeBurstDecisionDelay, both with the same transfer info, so both values
        /// move between the same pair of wells together.
        /// </summary>
        private void MakeBurstDurationTransferCommand(List<ICommand> commands, string fieldName, SettingTransferInfo transferInfo)
        {
            commands.Add(MakeTransferCommand<long>(enAnalysisInstrument.BurstDetector, fieldName, transferInfo));
            commands.Add(MakeTransferCommand<long>(enAnalysisInstrument.NetworkBurstDetector, "MaxSpikeBurstDecisionDelay", transferInfo));
        }

        /// <summary>
        /// The value arrives as object and is unboxed to long, so a value boxed as any other type
        /// throws InvalidCastException. Both commands carry the same number: an applied MinDuration
        /// of 100 also asks for MaxSpikeBurstDecisionDelay 100.
        /// </summary>
        private void MakeBurstDurationApplyCommand(List<ICommand> commands, string fieldName, object value, SettingTransferInfo transferInfo)
        {
            commands.Add(MakeApplyCommand<long>(enAnalysisInstrument.BurstDetector, fieldName, (long)value, transferInfo));
            commands.Add(MakeApplyCommand<long>(enAnalysisInstrument.NetworkBurstDetector, "MaxSpikeBurstDecisionDelay", (long)value, transferInfo));
        }
        #endregion

        #region Comparing Settings

        /// <summary>
        /// Populates the settings view model with the settings of the current well and
        /// the consensus of all wells in the current scope.
        /// </summary>
        protected override void Populate()
        {
            // The settingsVm field comes from the base class; the as cast makes Populate do
            // nothing when that field holds a different view model type.
            var analyzerSettingsVm = this.settingsVm as NeuroAnalyzerSettingsViewModel;
            if (analyzerSettingsVm != null)
            {
                // Reads the current well's entry from each of the five dictionaries, so a well
                // missing from any of them throws KeyNotFoundException. The consensus flags are
                // computed afresh on every call.
                analyzerSettingsVm.Populate(this.localAnalyzerSettings.SpikeDetectorSettings[this.currentWell],
                    this.localAnalyzerSettings.SpikeAnalyzerSettings[this.currentWell],
                    this.localAnalyzerSettings.ChannelSelectionSettings[this.currentWell],
                    this.localAnalyzerSettings.BurstDetectorSettings[this.currentWell],
                    this.localAnalyzerSettings.NetworkBurstDetectorSettings[this.currentWell],
                    Plate.Wells[this.currentWell.ID].RecordingElectrodes.Count, // Get the number of channels for the well
                    GetConsensus());
            }
        }

        /// <summary>
        /// Builds one flag per parameter name from HasConsensus, applied to the wells that
        /// GetScopeSettings selects for the current scope, over all five sections.
        /// </summary>
        private Dictionary<string, bool> GetConsensus()
        {
            // Create the list of checked properties
            var checkedFields = new Dictionary<string, bool>();

            // Each typed dictionary is copied into a new dictionary of base-type values so that
            // all five sections fit the one GetScopeSettings signature. Only the dictionary is
            // new; its values are the same entry objects.
            var spikeDetectorSettings = GetScopeSettings(this.localAnalyzerSettings.SpikeDetectorSettings.ToDictionary(x => x.Key, x => (BaseAlgorithmSettings)x.Value));
            var spikeAnalyzerSettings = GetScopeSettings(this.localAnalyzerSettings.SpikeAnalyzerSettings.ToDictionary(x => x.Key, x => (BaseAlgorithmSettings)x.Value));
            var channelSelectionSettings = GetScopeSettings(this.localAnalyzerSettings.ChannelSelectionSettings.ToDictionary(x => x.Key, x => (BaseAlgorithmSettings)x.Value));
            var burstSettings = GetScopeSettings(this.localAnalyzerSettings.BurstDetectorSettings.ToDictionary(x => x.Key, x => (BaseAlgorithmSettings)x.Value));
            var networkSettings = GetScopeSettings(this.localAnalyzerSettings.NetworkBurstDetectorSettings.ToDictionary(x => x.Key, x => (BaseAlgorithmSettings)x.Value));

            // Parameter names come only from the first scoped entry, so an empty scope makes First
            // throw InvalidOperationException, and names exposed by other entries are never
            // consulted.
            foreach (string key in spikeDetectorSettings.Values.First().GetParameterNames())
            {
                // Indexer assignment rather than Add means that a name shared by two sections does
                // not throw. The later loop replaces the earlier flag, so network burst flags win
                // over all the others.
                checkedFields[key] = HasConsensus(key, spikeDetectorSettings);
            }

            foreach (string key in spikeAnalyzerSettings.Values.First().GetParameterNames())
            {
                checkedFields[key] = HasConsensus(key, spikeAnalyzerSettings);
            }

            foreach (string key in channelSelectionSettings.Values.First().GetParameterNames())
            {
                checkedFields[key] = HasConsensus(key, channelSelectionSettings);
            }

            foreach (string key in burstSettings.Values.First().GetParameterNames())
            {
                checkedFields[key] = HasConsensus(key, burstSettings);
            }

            foreach (string key in networkSettings.Values.First().GetParameterNames())
            {
                checkedFields[key] = HasConsensus(key, networkSettings);
            }

            return checkedFields;
        }
        #endregion

        #region Settings Transfer

        /// <summary>
        /// The instrument argument is ignored: every refresh rebuilds all five sections and the
        /// full set of consensus flags.
        /// </summary>
        protected override void Populate(enAnalysisInstrument instrument)
        {
            this.Populate();
        }

        /// <summary>
        /// Apply the given setting to the local settings
        /// </summary>
        /// <typeparam name="T"> Type of value </typeparam>
        /// <param name="command"> Command template </param>
        /// <param name="value"> Value to set </param>
        protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
        {
            // Each case writes into the dictionary for the command's instrument and well. A well
            // without an entry is skipped without an exception, and any instrument not listed
            // changes nothing.
            switch (command.SettingState.Instrument)
            {
                case enAnalysisInstrument.SpikeDetector:
                    if (this.localAnalyzerSettings.SpikeDetectorSettings.ContainsKey(command.WellID))
                    {
                        this.localAnalyzerSettings.SpikeDetectorSettings[command.WellID].ModifySetting(command.SettingState.FieldName, value);
                    }

                    break;
                case enAnalysisInstrument.SpikeAnalyzer:
                    if (this.localAnalyzerSettings.SpikeAnalyzerSettings.ContainsKey(command.WellID))
                    {
                        this.localAnalyzerSettings.SpikeAnalyzerSettings[command.WellID].ModifySetting(command.SettingState.FieldName, value);
                    }
                    break;
                case enAnalysisInstrument.BurstDetector:
                    if (this.localAnalyzerSettings.BurstDetectorSettings.ContainsKey(command.WellID))
                    {
                        // Every burst detector change, whichever field it touches, recomputes the
                        // network delay from the updated burst entry.
                        this.localAnalyzerSettings.BurstDetectorSettings[command.WellID].ModifySetting(command.SettingState.FieldName, value);

                        // Keep NetworkBurstDetectionSetting in sync for MaxSpikeBurstDecisionDelay
                        long max = NetworkBurstDetectorAlgorithmSettings.GetMaxSpikeBurstDecisionDelay(this.localAnalyzerSettings.BurstDetectorSettings[command.WellID]);

                        // The network entry is indexed with no ContainsKey check, so a well
                        // present in the burst dictionary but absent from the network one throws
                        // KeyNotFoundException. The delay is written only when the computed value
                        // differs from the current one.
                        if (max != this.localAnalyzerSettings.NetworkBurstDetectorSettings[command.WellID].MaxSpikeBurstDecisionDelay)
                        {
                            this.localAnalyzerSettings.NetworkBurstDetectorSettings[command.WellID].MaxSpikeBurstDecisionDelay = max;
                        }
                    }

                    break;
                case enAnalysisInstrument.NetworkBurstDetector:
                    if (this.localAnalyzerSettings.NetworkBurstDetectorSettings.ContainsKey(command.WellID))
                    {
                        this.localAnalyzerSettings.NetworkBurstDetectorSettings[command.WellID].ModifySetting(command.SettingState.FieldName, value);
                    }
                    break;
                case enAnalysisInstrument.ChannelSelector:
                    if (this.localAnalyzerSettings.ChannelSelectionSettings.ContainsKey(command.WellID))
                    {
                        this.localAnalyzerSettings.ChannelSelectionSettings[command.WellID].ModifySetting(command.SettingState.FieldName, value);
                    }
                    break;
            }

            // The modified signal fires for every command, including skipped wells.
            this.SignalSettingsModified();
        }

        /// <summary>
        /// Copy the initial settings back into the local settings used in the local setting dialog
        /// </summary>
        public void CopyLocalToInitialSettings()
        {
            // Overwrites each local entry in place with the values captured at construction. The
            // caller's object reverts but keeps its entry objects, and the stored copy is left
            // untouched. Keys come from the local dictionaries, so a local well missing from the
            // initial copy throws KeyNotFoundException, and wells that exist only in the initial
            // copy are ignored.
            foreach (WellIdentifier key in this.localAnalyzerSettings.SpikeDetectorSettings.Keys)
            {
                this.localAnalyzerSettings.SpikeDetectorSettings[key].Copy(this.initialAnalyzerSettings.SpikeDetectorSettings[key], true);
            }

            foreach (WellIdentifier key in this.localAnalyzerSettings.SpikeAnalyzerSettings.Keys)
            {
                this.localAnalyzerSettings.SpikeAnalyzerSettings[key].Copy(this.initialAnalyzerSettings.SpikeAnalyzerSettings[key], true);
            }

            foreach (WellIdentifier key in this.localAnalyzerSettings.ChannelSelectionSettings.Keys)
            {
                this.localAnalyzerSettings.ChannelSelectionSettings[key].Copy(this.initialAnalyzerSettings.ChannelSelectionSettings[key], true);
            }

            foreach (WellIdentifier key in this.localAnalyzerSettings.BurstDetectorSettings.Keys)
            {
                this.localAnalyzerSettings.BurstDetectorSettings[key].Copy(this.initialAnalyzerSettings.BurstDetectorSettings[key], true);
            }

            foreach (WellIdentifier key in this.localAnalyzerSettings.NetworkBurstDetectorSettings.Keys)
            {
                this.localAnalyzerSettings.NetworkBurstDetectorSettings[key].Copy(this.initialAnalyzerSettings.NetworkBurstDetectorSettings[key], true);
            }
        }

        /// <summary>
        /// Update thresholds for all wells when in well scope
        /// </summary>
        public void UpdateThresholdEstimationForAllWells()
        {
            // The tree names all five sections even where their lists stay empty. The entries it
            // lists are the label strings registered in RegisterCommandTemplates, such as
            // "Detection Mode", not the field names such as "DetectionType".
            Dictionary<string, List<string>> fieldNames = new Dictionary<string, List<string>>();

            fieldNames.Add("Spike Detector", new List<string>());
            fieldNames.Add("Spike Analyzer", new List<string>());
            fieldNames.Add("Burst Detector", new List<string>());
            fieldNames.Add("Channel Selection", new List<string>());
            fieldNames.Add("Network Burst Detector", new List<string>());

            // Only these seven spike detector labels are spread to all wells.
            fieldNames["Spike Detector"].Add("Detection Mode");
            fieldNames["Spike Detector"].Add("Use Rising Edge");
            fieldNames["Spike Detector"].Add("Use Falling Edge");
            fieldNames["Spike Detector"].Add("Baseline Duration");
            fieldNames["Spike Detector"].Add("Number of Segments");
            fieldNames["Spike Detector"].Add("Rising Edge Std.Dev. Factor");
            fieldNames["Spike Detector"].Add("Falling Edge Std.Dev. Factor");

            // After the copy across wells, the whole local set is cloned into storage, so the
            // stored copy matches local for every well and field, not just the seven listed.
            this.ApplyTreeToAllWells(fieldNames);
            this.PushLocalSettingsToStorage();
        }

        /// <summary>
        /// Update channel selection for all wells when in well scope
        /// </summary>
        public void UpdateChannelSelectionForAllWells()
        {
            // Same shape as the threshold variant, but only the two channel selection labels are
            // filled in before the copy and the push to storage.
            Dictionary<string, List<string>> fieldNames = new Dictionary<string, List<string>>();

            fieldNames.Add("Spike Detector", new List<string>());
            fieldNames.Add("Spike Analyzer", new List<string>());
            fieldNames.Add("Burst Detector", new List<string>());
            fieldNames.Add("Channel Selection", new List<string>());
            fieldNames.Add("Network Burst Detector", new List<string>());

            fieldNames["Channel Selection"].Add("Selection Duration");
            fieldNames["Channel Selection"].Add("Selection Mode");

            this.ApplyTreeToAllWells(fieldNames);
            this.PushLocalSettingsToStorage();
        }

        /// <summary>
        /// Copy the local setting to the stored setting
        /// </summary>
        public void PushLocalSettingsToStorage()
        {
            // CloneFrom replaces the stored dictionaries wholesale, so wells added to or dropped
            // from local are mirrored as well; the local settings are not changed.
            this.storedAnalyzerSettings.CloneFrom(this.localAnalyzerSettings);
        }

        /// <summary>
        /// Compares the current well's local entry for one section with its stored entry and
        /// returns what CompareSettingsAndMarkDifferences produces. Both dictionaries must hold the
        /// current well, or the indexer throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, bool> MakeCheckedItemsWithMarkedDifferences(enAnalysisInstrument instrument)
        {
            switch (instrument)
            {
                case enAnalysisInstrument.SpikeDetector:
                    return CompareSettingsAndMarkDifferences(instrument, this.localAnalyzerSettings.SpikeDetectorSettings[this.currentWell],
                        this.storedAnalyzerSettings.SpikeDetectorSettings[this.currentWell]);
                case enAnalysisInstrument.SpikeAnalyzer:
                    return CompareSettingsAndMarkDifferences(instrument, this.localAnalyzerSettings.SpikeAnalyzerSettings[this.currentWell],
                        this.storedAnalyzerSettings.SpikeAnalyzerSettings[this.currentWell]);
                case enAnalysisInstrument.BurstDetector:
                    return CompareSettingsAndMarkDifferences(instrument, this.localAnalyzerSettings.BurstDetectorSettings[this.currentWell],
                        this.storedAnalyzerSettings.BurstDetectorSettings[this.currentWell]);
                case enAnalysisInstrument.NetworkBurstDetector:
                    return CompareSettingsAndMarkDifferences(instrument, this.localAnalyzerSettings.NetworkBurstDetectorSettings[this.currentWell],
                        this.storedAnalyzerSettings.NetworkBurstDetectorSettings[this.currentWell]);
                case enAnalysisInstrument.ChannelSelector:
                    return CompareSettingsAndMarkDifferences(instrument, this.localAnalyzerSettings.ChannelSelectionSettings[this.currentWell], this.storedAnalyzerSettings.ChannelSelectionSettings[this.currentWell]);
                // Any other value not listed throws ArgumentException,
                // because there is no stored counterpart to compare.
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Fills a transfer command from two wells of the local settings: NewValue is the source
        /// well's setting and OldValue is the target's. For example, moving DeadTime from a well
        /// holding 5 to a well holding 3 gives NewValue 5 and OldValue 3. Both wells need entries,
        /// T must match the setting's type, and an unlisted instrument leaves the state unchanged.
        /// </summary>
        protected override void SetStateCommandValues<T>(enAnalysisInstrument instrument, SettingStateChange<T> state, SettingTransferInfo transferInfo)
        {
            switch (instrument)
            {
                case enAnalysisInstrument.SpikeDetector:
                    state.NewValue = (T)this.localAnalyzerSettings.SpikeDetectorSettings[transferInfo.FromWell].GetSetting(state.FieldName);
                    state.OldValue = (T)this.localAnalyzerSettings.SpikeDetectorSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.SpikeAnalyzer:
                    state.NewValue = (T)this.localAnalyzerSettings.SpikeAnalyzerSettings[transferInfo.FromWell].GetSetting(state.FieldName);
                    state.OldValue = (T)this.localAnalyzerSettings.SpikeAnalyzerSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.ChannelSelector:
                    state.NewValue = (T)this.localAnalyzerSettings.ChannelSelectionSettings[transferInfo.FromWell].GetSetting(state.FieldName);
                    state.OldValue = (T)this.localAnalyzerSettings.ChannelSelectionSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.BurstDetector:
                    state.NewValue = (T)this.localAnalyzerSettings.BurstDetectorSettings[transferInfo.FromWell].GetSetting(state.FieldName);
                    state.OldValue = (T)this.localAnalyzerSettings.BurstDetectorSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.NetworkBurstDetector:
                    state.NewValue = (T)this.localAnalyzerSettings.NetworkBurstDetectorSettings[transferInfo.FromWell].GetSetting(state.FieldName);
                    state.OldValue = (T)this.localAnalyzerSettings.NetworkBurstDetectorSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// In this apply variant, NewValue is the value given, and only the target well's current
        /// setting is read as OldValue, so no source well is involved.
        /// </summary>
        protected override void SetStateCommandValues<T>(enAnalysisInstrument instrument, SettingStateChange<T> state, T value, SettingTransferInfo transferInfo)
        {
            switch (instrument)
            {
                case enAnalysisInstrument.SpikeDetector:
                    state.NewValue = value;
                    state.OldValue = (T)this.localAnalyzerSettings.SpikeDetectorSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.SpikeAnalyzer:
                    state.NewValue = value;
                    state.OldValue = (T)this.localAnalyzerSettings.SpikeAnalyzerSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.ChannelSelector:
                    state.NewValue = value;
                    state.OldValue = (T)this.localAnalyzerSettings.ChannelSelectionSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.BurstDetector:
                    state.NewValue = value;
                    state.OldValue = (T)this.localAnalyzerSettings.BurstDetectorSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                case enAnalysisInstrument.NetworkBurstDetector:
                    state.NewValue = value;
                    state.OldValue = (T)this.localAnalyzerSettings.NetworkBurstDetectorSettings[transferInfo.ToWell].GetSetting(state.FieldName);
                    break;
                // Any other instrument falls through to the default case and leaves the state
                // unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Gets list of all wells that have a settings entry
        /// </summary>
        /// <returns>List of all wells</returns>
        protected override IEnumerable<WellIdentifier> GetAllWells()
        {
            // Only the spike detector dictionary defines the well list, so a well that has entries
            // only in other dictionaries is left out. The key collection is a live view and
            // reflects later additions or removals in that dictionary.
            return this.localAnalyzerSettings.SpikeDetectorSettings.Keys;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the current group name
        /// </summary>
        /// <returns>Group Name if the focus group or empty string</returns>
        public string GetCurrentGroupName()
        {
            // An empty string stands for no current compound, and it is also returned when the
            // compound's CompoundID is null.
            var compound = this.GetCurrentCompound();
            return compound?.CompoundID ?? string.Empty;
        }

        /// <summary>
        /// Gets the current well name
        /// </summary>
        /// <returns>Well cell name of well location</returns>
        public string GetCurrentWellName()
        {
            // A missing plate and an unknown well ID both give an empty string instead of an
            // exception.
            if (this.Plate != null && this.Plate.Wells.ContainsKey(this.currentWell.ID))
            {
                return this.Plate.Wells[this.currentWell.ID].Label;
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
