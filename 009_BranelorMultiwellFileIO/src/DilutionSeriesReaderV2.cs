namespace Branelor.Multiwell.FileIO
{
    using System.Collections.Generic;
    using System.Linq;
    using Utilities;
    using Settings;
    using Branelor.Tools;

    /// <summary>
    /// Reads doses from an mcd file for a single recording
    /// </summary>
    public class DilutionSeriesReaderV2 : DilutionSeriesSingleRecordingReader
    {
        /// <summary>
        /// Dose ranges keyed by dose index, which is the event entity ID divided by two.
        /// </summary>
        private Dictionary<int, TimeRange> doseTimeRanges;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DilutionSeriesReaderV2"/> class.
        /// </summary>
        /// <param name="fileReader">The file reader.</param>
        /// <param name="settings">The settings.</param>
        public DilutionSeriesReaderV2(IEventReader fileReader, ExperimentSettings settings)
            : base(fileReader, settings)
        {
        }

        /// <summary>
        /// Reads the doses from the file and sets doseTimeRanges
        /// </summary>
        protected override void ReadDoses()
        {
            doseTimeRanges = new Dictionary<int, TimeRange>();
            foreach (var e in fileReader.GetEventStreams()[doseStream].Entities.GetItems().Values)
                if (e.Label.Contains("Start"))
                    AddStartEvent(e);
                else if (e.Label.Contains("Stop"))
                    AddStopEvent(e);
        }

        private void AddStartEvent(DataStream.InfoEvent entity)
        {
            // Start and stop entities of one dose share an index, e.g. IDs 6 and 7 both give index
            // 3.
            var doseIndex = EventStreamCreator.GetDoseIndexFromDoseEventEntityID(entity.ID);
            var events = fileReader.GetEvents(doseStream, entity.ID);
            if (!IsValidEventList(events))
                return;
            
            if (!doseTimeRanges.ContainsKey(doseIndex))
                doseTimeRanges.Add(doseIndex, new TimeRange());
            // A struct-like TimeRange is replaced whole rather than changed in place, keeping the
            // other end from any earlier event.
            doseTimeRanges[doseIndex] = new TimeRange(events[0].TimeStamp, doseTimeRanges[doseIndex].To);
        }

        private void AddStopEvent(DataStream.InfoEvent entity)
        {
            var doseIndex = EventStreamCreator.GetDoseIndexFromDoseEventEntityID(entity.ID);
            var events = fileReader.GetEvents(doseStream, entity.ID);
            if (!IsValidEventList(events))
                return;
            
            if (!doseTimeRanges.ContainsKey(doseIndex))
                doseTimeRanges.Add(doseIndex, new TimeRange());

            doseTimeRanges[doseIndex] = new TimeRange(doseTimeRanges[doseIndex].From, events[0].TimeStamp);
        }

        /// <summary>
        /// Restricts doseTimeRanges to those doses that applied during the recording phase.
        /// </summary>
        /// <param name="recordingRanges">The set of recording intervals</param>
        protected override void RestrictToRecordingPhase(List<TimeRange> recordingRanges)
        {
            // Keys are copied to a list because the dictionary values are reassigned inside the
            // loop.
            foreach (var key in doseTimeRanges.Keys.ToList())
            {
                foreach (var r in recordingRanges)
                    if (r.From >= doseTimeRanges[key].From && r.To <= doseTimeRanges[key].To + 100000)
                    {
                        doseTimeRanges[key] = r;
                        break;
                    }
            }
        }

        /// <summary>
        /// Removes doses from the dilution series if they were not applied during recording phase
        /// </summary>
        /// <param name="recordingRanges">The set of recording intervals.</param>
        protected override void RemoveMissingDoses(List<TimeRange> recordingRanges)
        {
            var doses = new List<int>();
            foreach (var key in doseTimeRanges.Keys.ToList())
            {
                var found = false;
                foreach (var r in recordingRanges)
                    if (r.From >= doseTimeRanges[key].From && r.To <= doseTimeRanges[key].To + 100000)
                    {
                        found = true;
                        break;
                    }
                if (!found)
                    doses.Add(key);
            }
            foreach (var d in doses)
                doseTimeRanges.Remove(d);
        }

        /// <summary>
        /// Uses the doses in doseTimeRanges to repopulate the associated wells with new dilution serieses.
        /// </summary>
        protected override void UpdateWellSeries(bool removeMissing=true)
        {
            var compound = settings.Compounds[0];
            foreach (var well in compound.WellIDs)
            {
                var oldSeries = compound.WellSeries(well);
                var newSeries = new DilutionSeries(oldSeries.SeriesType);
                // With removeMissing false the old doses are kept and only those with read ranges
                // are overwritten.
                if(!removeMissing)
                    newSeries.Copy(oldSeries);
                
                foreach (var i in doseTimeRanges.Keys.OrderBy(x=>x))
                {
                    // Indexes beyond the well's old series are skipped, since there is no dose
                    // label to map them to.
                    if(oldSeries.Count> i)
                    {
                        var dose = oldSeries.DoseAtIndex(i);
                        if (!newSeries.Contains(dose.Label))
                            newSeries.Add(dose.Label);
                        newSeries[dose.Label].SetTimeRange(doseTimeRanges[i]);
                        // The recording ID comes from the old dose, so the read-in time range does
                        // not change which recording the dose belongs to.
                        newSeries[dose.Label].RecordingID = dose.RecordingID;
                    }
                }
                compound.SetDilutionSeriesForWell(well, newSeries);
            }
        }
    }
}
