namespace Branelor.Multiwell.FileIO
{
    using System.Collections.Generic;
    using System.Linq;
    using DataStream;
    using Utilities;
    using Settings;
    using Branelor.Tools;

    /// <summary>
    ///     An abstract class for reading doses from an mws file
    /// </summary>
    public abstract class DilutionSeriesSingleRecordingReader
    {
        #region Fields

        /// <summary>
        ///     The recording associated with the doses in the mws file
        /// </summary>
        protected readonly ExperimentSettings settings;

        /// <summary>
        ///     The GUID of the dose stream
        /// </summary>
        protected System.Guid doseStream;

        /// <summary>
        ///     The IRawDataReader instance
        /// </summary>
        protected readonly IEventReader fileReader;

        /// <summary>
        ///     The GUID of the phase stream
        /// </summary>
        protected System.Guid phaseStream;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DilutionSeriesSingleRecordingReader" /> class.
        /// </summary>
        /// <param name="fileReader">The file reader.</param>
        /// <param name="settings">The settings.</param>
        protected DilutionSeriesSingleRecordingReader(IEventReader fileReader, ExperimentSettings settings)
        {
            // The stream loop below keeps only the last matching stream for each label; if none
            // matches, the GUID stays Guid.Empty and later lookups by it depend on the reader's
            // dictionary.
            this.fileReader = fileReader;
            this.settings = settings;

            // Labels are matched by prefix, so a stream labelled "Applied Dilution Series 2" is
            // also taken as the dose stream.
            foreach (var p in fileReader.GetEventStreams())
                if (p.Value.Label.StartsWith("Applied Dilution Series"))
                {
                    doseStream = p.Key;
                }
                else if (p.Value.Label.StartsWith("Experiment State Changes"))
                {
                    phaseStream = p.Key;
                }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Reads in all doses from the file
        /// </summary>
        /// <param name="removeMissing">if set to <c>true</c> [remove missing].</param>
        public void ReadDilutionSeries(bool removeMissing = true)
        {
            // Doses must be read before ranges are used, because RemoveMissingDoses and
            // UpdateWellSeries work on the doses loaded here.
            ReadDoses();
            var ranges = ReadRecordingRanges();
            if (removeMissing) RemoveMissingDoses(ranges);
            UpdateWellSeries();
        }

        /// <summary>
        ///     Reads in all doses for the recordingID and loads them in into the recording.RecordingSeries
        /// </summary>
        /// <param name="removeMissing">if set to <c>true</c> [remove missing].</param>
        public void ReadRecordingSeries(bool removeMissing = true)
        {
            ReadDoses();
            var ranges = ReadRecordingRanges();
            // Restriction runs before removal, so removal tests the already narrowed ranges
            // against the recording ranges.
            RestrictToRecordingPhase(ranges);
            if (removeMissing)
            {
                RemoveMissingDoses(ranges);
            }

            // Unlike ReadDilutionSeries, this passes removeMissing through so the well update can
            // keep or drop doses that were not found.
            UpdateWellSeries(removeMissing);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        ///     Reads the doses from the file and sets doseTimeRanges
        /// </summary>
        protected abstract void ReadDoses();

        /// <summary>
        ///     Restricts doseTimeRanges to those doses that applied during the recording phase.
        /// </summary>
        /// <param name="recordingRanges">The set of recording intervals</param>
        protected abstract void RestrictToRecordingPhase(List<TimeRange> recordingRanges);

        /// <summary>
        ///     Removes doses from the dilution series if they were not applied during recording phase
        /// </summary>
        /// <param name="recordingRanges">The set of recording intervals.</param>
        protected abstract void RemoveMissingDoses(List<TimeRange> recordingRanges);

        /// <summary>
        ///     Uses the doses in doseTimeRanges to repopulate the associated wells with new dilution serieses.
        /// </summary>
        /// <param name="removeMissing">
        ///     Whether to remove the missing doses from the file or simply set them as a Missing dose
        ///     series
        /// </param>
        protected abstract void UpdateWellSeries(bool removeMissing = true);

        /// <summary>
        ///     Determines whether [is valid event list] [the specified event list].
        /// </summary>
        /// <param name="eventList">The event list.</param>
        /// <returns>whether eventsList contains more than one start or stop event</returns>
        protected bool IsValidEventList(List<DataStream.DataEvent<long>> eventList)
        {
            // An empty list means the event never fired, so the dose is skipped.
            if (eventList.Count == 0)
                return false;
            // More than one event is accepted only as exactly two where the second is flagged
            // Last; any other count is rejected.
            if (eventList.Count > 1)
                if (eventList.Count != 2 || !eventList[1].Last)
                    return false;
            return true;
        }

        /// <summary>
        ///     Gets the recording ranges from the file
        /// </summary>
        /// <returns></returns>
        protected List<TimeRange> ReadRecordingRanges()
        {
            // Starts and stops default to empty, so a phase stream without recording entities
            // yields no ranges.
            var starts = new List<long>();
            var stops = new List<long>();

            // If the RecordingStart or RecordingStop label appears more than once, the later
            // entity replaces the earlier list.
            foreach (var e in fileReader.GetEventStreams()[phaseStream].Entities.GetItems().Values)
            {
                if (e.Label == EventStreamCreator.enExperimentStateChange.RecordingStart.ToString())
                    starts = fileReader.GetEvents(phaseStream, e.ID).Select(x => x.TimeStamp).ToList();
                else if (e.Label == EventStreamCreator.enExperimentStateChange.RecordingStop.ToString())
                    stops = fileReader.GetEvents(phaseStream, e.ID).Select(x => x.TimeStamp).ToList();
            }

            var ranges = new List<TimeRange>();
            // Starts and stops are paired by index; a start without a matching stop yields no
            // range.
            for (var i = 0; i < starts.Count && i < stops.Count; i++)
                ranges.Add(new TimeRange(starts[i], stops[i]));
            return ranges;
        }

        #endregion
    }
}
