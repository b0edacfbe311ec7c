using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    ///     Reads events from an mws file into the passed in MEA configuration
    /// </summary>
    public class DilutionSeriesReaderV1 : DilutionSeriesSingleRecordingReader
    {
        #region Fields

        /// <summary>
        /// Dose ranges keyed by dose label, rebuilt on every ReadDoses call.
        /// </summary>
        private DilutionSeries dilutionSeries;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DilutionSeriesReaderV1" /> class.
        /// </summary>
        /// <param name="fileReader">The file reader.</param>
        /// <param name="settings">The settings.</param>
        public DilutionSeriesReaderV1(IEventReader fileReader, ExperimentSettings settings) : base(fileReader, settings)
        {
        }

        #endregion

        #region Protected Methods

        /// <summary>
        ///     Reads the doses from the file and sets doseTimeRanges
        /// </summary>
        protected override void ReadDoses()
        {
            // Start and Stop events arrive separately, so each dose is filled in two halves: start
            // sets From and keeps To, stop sets To and keeps From.
            dilutionSeries = new DilutionSeries(DilutionSeries.enSeriesType.Numeric);
            foreach (var e in fileReader.GetEventStreams()[doseStream].Entities.GetItems().Values)
                if (e.Label.Contains("Start"))
                    AddStartEvent(e);
                else if (e.Label.Contains("Stop"))
                    AddStopEvent(e);
        }

        private void AddStartEvent(DataStream.InfoEvent entity)
        {
            // The dose label is the entity label with "Start" removed, so "Dose 3 Start" becomes
            // "Dose 3".
            var dose = entity.Label.Replace("Start", "").Trim();
            var events = fileReader.GetEvents(doseStream, entity.ID);
            if (!IsValidEventList(events))
                return;

            if (!dilutionSeries.Contains(dose))
                dilutionSeries.Add(dose);
            // Only the first timestamp is used; a second, Last-flagged event is ignored.
            dilutionSeries[dose].SetTimeRange(new TimeRange(events[0].TimeStamp, dilutionSeries[dose].To));
        }

        private void AddStopEvent(DataStream.InfoEvent entity)
        {
            var dose = entity.Label.Replace("Stop", "").Trim();
            var events = fileReader.GetEvents(doseStream, entity.ID);
            if (!IsValidEventList(events))
                return;

            if (!dilutionSeries.Contains(dose))
                dilutionSeries.Add(dose);

            dilutionSeries[dose].SetTimeRange(new TimeRange(dilutionSeries[dose].From, events[0].TimeStamp));
        }

        /// <summary>
        ///     Restricts doseTimeRanges to those doses that applied during the recording phase.
        /// </summary>
        /// <param name="recordingRanges">The set of recording intervals</param>
        protected override void RestrictToRecordingPhase(List<TimeRange> recordingRanges)
        {
            foreach (var p in dilutionSeries)
            {
                foreach (var r in recordingRanges)
                {
                    // A recording range matches when it starts at or after the dose start and ends
                    // no more than 100000 time units after the dose end; for a dose 0–500000, a
                    // recording 200000–590000 matches.
                    if (r.From >= p.From && r.To <= p.To + 100000)
                    {
                        // The first matching recording range replaces the dose's range; later
                        // matches are ignored.
                        p.SetTimeRange(r);
                        break;
                    }
                }
            }
        }

        /// <summary>
        ///     Removes doses from the dilution series if they were not applied during recording phase
        /// </summary>
        /// <param name="recordingRanges">The set of recording intervals.</param>
        protected override void RemoveMissingDoses(List<TimeRange> recordingRanges)
        {
            var doses = new List<InfoDose>();
            foreach (var p in dilutionSeries)
            {
                var found = false;
                foreach (var r in recordingRanges)
                    if (r.From >= p.From && r.To <= p.To + 100000)
                    {
                        found = true;
                        break;
                    }

                if (!found)
                    doses.Add(p);
            }

            // Removal is deferred to a second loop because the series cannot be changed while it
            // is being enumerated.
            foreach (var p in doses) dilutionSeries.Remove(p);
        }

        /// <summary>
        ///     Uses the doses in doseTimeRanges to repopulate the associated wells with new dilution serieses.
        /// </summary>
        /// <param name="removeMissing">
        ///     Whether to remove the missing doses from the file or simply set them as a Missing dose
        ///     series
        /// </param>
        protected override void UpdateWellSeries(bool removeMissing = true)
        {
            var configurator = new CompoundCollectionConfigurator(settings);
            // Only the first compound receives the series, and every well gets the same one.
            configurator.SetAllWellSeriesForCompound(settings.Compounds[0], dilutionSeries);
        }

        #endregion
    }
}
