namespace Branelor.Multiwell.FileIO
{
    using System;
    using System.Collections.Generic;
    using DataStream;
    using Utilities;

    /// <summary>
    /// Constructs Event Streams from timepoint times.
    /// </summary>
    public static class EventStreamCreator        
    {
        #region Fields
        
        /// <summary>
        ///     Enum for MEA Experiment State Changes
        /// </summary>
        public enum enExperimentStateChange
        {
            /// <summary>
            /// Experiment start, MaterialChange
            /// </summary>
            ExperimentStart,

            /// <summary>
            /// Experiment end
            /// </summary>
            ExperimentStop,

            /// <summary>
            /// Pipetting on all wells started
            /// </summary>
            PipetStart,

            /// <summary>
            /// Pipetting on all wells stoped
            /// </summary>
            PipetStop,

            /// <summary>
            /// WashIn started
            /// </summary>
            WashInStart,

            /// <summary>
            /// WashIn finished,
            /// </summary>
            WashInStop,

            /// <summary>
            /// Control measurement started
            /// </summary>
            ControlStart,

            /// <summary>
            /// Control measurememt stopped
            /// </summary>
            ControlStop,

            /// <summary>
            /// Test measurement started
            /// </summary>
            TestStart,

            /// <summary>
            /// Test measurement ended
            /// </summary>
            TestStop,

            /// <summary>
            /// Individual recording analysis started
            /// </summary>
            [Obsolete("Unused in 1.0.7 and later -- kept for backwards compatibility")]
            RecordingAnalysisStart,

            /// <summary>
            /// Individual recording analysis stopped
            /// </summary>
            [Obsolete("Unused in 1.0.7 and later -- kept for backwards compatibility")]
            RecordingAnalysisStop,

            /// <summary>
            /// PostDose analysis started
            /// </summary>
            [Obsolete("Unused in 1.0.7 and later -- kept for backwards compatibility")]  PostDoseAnalysisStart,

            /// <summary>
            /// PostDose analysis ended
            /// </summary>
            [Obsolete("Unused in 1.0.7 and later -- kept for backwards compatibility")] PostDoseAnalysisStop,

            /// <summary>
            /// Recording started for a well or group of wells
            /// </summary>
            RecordingStart,

            /// <summary>
            /// Recording ended for a well or group of wells
            /// </summary>
            RecordingStop,

            /// <summary>
            /// Change from one plate region group of wells to another
            /// </summary>
            ChangePlateRegionStart,

            /// <summary>
            /// The change completed
            /// </summary>
            ChangePlateRegionStop,

            /// <summary>
            /// First event for a dose
            /// </summary>
            ChangeDoseStart,

            /// <summary>
            /// Second event for a dose
            /// </summary>
            ChangeDoseStop,

            /// <summary>
            /// Experiment paused start
            /// </summary>
            PauseStart,

            /// <summary>
            /// Experiment paused stop
            /// </summary>
            PauseStop,

            /// <summary>
            /// Liquid handler pipetting start
            /// </summary>
            LiquidHandlerStart,

            /// <summary>
            /// Liquid handler pipetting finished
            /// </summary>
            LiquidHandlerStop,

            /// <summary>
            /// Headstage firmware boot start
            /// </summary>
            HeadstageBootStart,

            /// <summary>
            /// Headstage firmware boot finished
            /// </summary>
            HeadstageBootStop,

            /// <summary>
            /// Headstage powering down for firmware update start
            /// </summary>
            HeadstagePowerDownStart,

            /// <summary>
            /// Headstage powering down for firmware update end
            /// </summary>
            HeadstagePowerDownStop,

            /// <summary>
            /// Headstage warming up start
            /// </summary>
            WarmupStart,

            /// <summary>
            /// Headstage warming up end
            /// </summary>
            WarmupStop
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Creates an Event Stream of all doses in a dilution series with a new GUID.
        /// </summary>
        /// <param name="series">The DilutionSeries to add events for.</param>
        /// <returns>The Event Stream with added doses.</returns>
        public static (InfoStreamEvent eventStream,Dictionary<string,(int startId,int stopId)> doseIds) CreateDoseEventStream(DilutionSeries series)
        {
            var doseEventStream = new InfoStreamEvent();
            doseEventStream.StreamType = enStreamType.Event;
            doseEventStream.DataSubType = enEventSubType.Digital;
            doseEventStream.Stream = Guid.NewGuid();
            doseEventStream.SourceStream = Guid.Empty;
            // This label is the prefix readers look for to find the dose stream, so changing it
            // breaks reading.
            doseEventStream.Label = "Applied Dilution Series";

            var ids = CreateDoseEvents(doseEventStream,series);

            return (doseEventStream,ids);
        }

        private static Dictionary<string, (int startId, int stopId)> CreateDoseEvents(InfoStreamEvent doseEventStream, DilutionSeries series)
        {
            var doseIds = new Dictionary<string, (int startId, int stopId)>();

            foreach (var dose in series)
            {
                // The control keeps its own label; every other dose is named by its position, e.g.
                // the third entry becomes "Dose 2".
                var doseLabel = dose.Label == DilutionSeries.ControlLabel ? DilutionSeries.ControlLabel : "Dose " + series.IndexOf(dose);

                if (dose.Label == DilutionSeries.ControlLabel)
                {
                    var ids =CreateDoseEventEntities(doseEventStream, "Control", series.IndexOf(dose));
                    doseIds.Add(doseLabel, ids);
                }
                else
                {
                    var ids =CreateDoseEventEntities(doseEventStream, "Dose " + series.IndexOf(dose), series.IndexOf(dose));
                    doseIds.Add(doseLabel,ids);
                }
            }
            return doseIds;
        }

        private static (int startId,int stopId) CreateDoseEventEntities(InfoStreamEvent doseEventStream, string dose, int doseID)
        {
            // Each dose takes two consecutive IDs: start at 2×index, stop at 2×index+1, so dose 3
            // uses 6 and 7.
            var (startId, stopId) = (startId: doseID * 2, stopId:(doseID * 2) + 1);
            CreateDoseStartEventEntity(doseEventStream, dose, startId);
            CreateDoseStopEventEntity(doseEventStream, dose, stopId);
            return (startId, stopId);
        }

        /// <summary>
        /// Given an Info ID used for the DoseEventStream, return the corresponding dose index
        /// </summary>
        /// <param name="id">The ID of the know MEA Info Entity from the DoseEventStream</param>
        /// <returns>The dose index</returns>
        public static int GetDoseIndexFromDoseEventEntityID(int id)
        {
            // Integer division inverts the ID scheme, mapping both 6 and 7 back to dose 3.
            return id / 2;
        }

        private static void CreateDoseStartEventEntity(InfoStreamEvent doseEventStream, string dose, int id)
        {
            // The " Start" suffix is what readers match with Contains("Start") to tell start from
            // stop.
            var doseStart = new InfoEvent {ID = id, Label = dose + " Start", RawDataType = enRawDataType.Digital};
            doseStart.SourceChannels = new Dictionary<int, InfoChannel>();
            doseEventStream.Entities.Add(doseStart);
        }

        private static void CreateDoseStopEventEntity(InfoStreamEvent doseEventStream, string dose, int id)
        {
            var doseStop = new InfoEvent {ID = id, Label = dose + " Stop", RawDataType = enRawDataType.Digital};
            doseStop.SourceChannels = new Dictionary<int, InfoChannel>();
            doseEventStream.Entities.Add(doseStop);
        }

        /// <summary>
        /// Creates the an Event Stream of all experiment phases
        /// </summary>
        /// <returns>The event stream with added experiment phases.</returns>
        public static InfoStreamEvent CreatePhaseEventStream()
        {
            var eventStream = new InfoStreamEvent();
            eventStream.StreamType = enStreamType.Event;
            eventStream.DataSubType = enEventSubType.Digital;
            eventStream.Stream = Guid.NewGuid();
            eventStream.SourceStream = Guid.Empty;
            // Readers find the phase stream by this label prefix.
            eventStream.Label = "Experiment State Changes";

            CreateExperimentStateEvents(eventStream);

            return eventStream;
        }

        private static void CreateExperimentStateEvents(InfoStreamEvent phaseEventStream)
        {
            // One entity is created for every enum value, so each must have an ID in
            // GetExperimentStateID or this throws.
            foreach (enExperimentStateChange state in Enum.GetValues(typeof(enExperimentStateChange)))
                CreateExperimentStateEntity(phaseEventStream, state);
        }

        private static void CreateExperimentStateEntity(InfoStreamEvent phaseEventStream,
            enExperimentStateChange state)
        {
            var entity = new InfoEvent
            {
                ID = GetExperimentStateID(state),
                Label = state.ToString(),
                RawDataType = enRawDataType.Digital
            };
            entity.SourceChannels = new Dictionary<int, InfoChannel>();
            phaseEventStream.Entities.Add(entity);
        }

        /// <summary>
        /// Get the ID associated with the specified experiment state
        /// </summary>
        /// <param name="state">
        /// An experiment state change that represents a particular phase of a multiwell experiment
        /// </param>
        /// <returns>An integer that identifies the state</returns>
        public static int GetExperimentStateID(enExperimentStateChange state)
        {
            switch (state)
            {
                    // EventID's 0-7 are reserved for global experiment phases.
                    // Those deduced from MaterialChanges are called 'States' here,
                    // the deliberately triggered ones 'Changes'

                case enExperimentStateChange.ExperimentStart:
                    return 0;
                case enExperimentStateChange.ExperimentStop:
                    return 1;
                case enExperimentStateChange.PipetStart:
                    return 2;
                case enExperimentStateChange.PipetStop:
                    return 3;
                case enExperimentStateChange.WashInStart:
                    return 4;
                case enExperimentStateChange.WashInStop:
                    return 5;
                case enExperimentStateChange.ControlStart:
                    return 6;
                case enExperimentStateChange.ControlStop:
                    return 7;

                    // EventID's 10-19 are experiment phases that are to be performed on a group of wells individually.
                    // They need to be able to overlay the global experiment phases
                case enExperimentStateChange.TestStart:
                    return 10;
                case enExperimentStateChange.TestStop:
                    return 11;
                // The analysis states take 8, 9, 16 and 17 rather than following enum order; IDs
                // must stay fixed because files store them.
                case enExperimentStateChange.RecordingAnalysisStart:
                    return 16;
                case enExperimentStateChange.RecordingAnalysisStop:
                    return 17;
                case enExperimentStateChange.PostDoseAnalysisStart:
                    return 8;
                case enExperimentStateChange.PostDoseAnalysisStop:
                    return 9;

                case enExperimentStateChange.RecordingStart:
                    return 14;
                case enExperimentStateChange.RecordingStop:
                    return 15;
                case enExperimentStateChange.ChangePlateRegionStart:
                    return 18;
                case enExperimentStateChange.ChangePlateRegionStop:
                    return 19;
                case enExperimentStateChange.ChangeDoseStart:
                    return 20;
                case enExperimentStateChange.ChangeDoseStop:
                    return 21;
                case enExperimentStateChange.PauseStart:
                    return 22;
                case enExperimentStateChange.PauseStop:
                    return 23;

                case enExperimentStateChange.LiquidHandlerStart:
                    return 24;
                case enExperimentStateChange.LiquidHandlerStop:
                    return 25;

                case enExperimentStateChange.HeadstageBootStart:
                    return 26;
                case enExperimentStateChange.HeadstageBootStop:
                    return 27;
                case enExperimentStateChange.HeadstagePowerDownStart:
                    return 28;
                case enExperimentStateChange.HeadstagePowerDownStop:
                    return 29;
                case enExperimentStateChange.WarmupStart:
                    return 30;
                case enExperimentStateChange.WarmupStop:
                    return 31;

                default:
                    // Reached only for values outside the enum, such as a cast integer.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        /// <summary>
        /// Gets the experiment state ids.
        /// </summary>
        /// <returns></returns>
        public static Dictionary<enExperimentStateChange, int> GetExperimentStateIDs()
        {
            var results = new Dictionary<enExperimentStateChange, int>();

            foreach (enExperimentStateChange state in Enum.GetValues(typeof(enExperimentStateChange)))
                results.Add(state, GetExperimentStateID(state));

            return results;
        }
        #endregion
    }
}
