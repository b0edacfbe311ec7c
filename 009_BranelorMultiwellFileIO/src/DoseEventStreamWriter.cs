/*
 * Builds the dose event stream through EventStreamCreator and keeps the map from dose names to
 * start/stop event IDs returned with it. CreateDoseEvents pairs each dose's From and To times with
 * the start and stop IDs found in the recording info.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;

namespace Branelor.Multiwell.FileIO
{
    public class DoseEventStreamWriter : AnalyzerEventStreamWriter
    {
        public Dictionary<string, (int, int)> DoseStartStopIDs { get; private set; }
        
        public override InfoStreamEvent MakeNewStream(DilutionSeries series)
        {
            var results = EventStreamCreator.CreateDoseEventStream(series);
            // DoseStartStopIDs stays null until MakeNewStream has run.
            this.DoseStartStopIDs = results.Item2;
            return results.Item1;
        }
        public override EventStreamDoseEvents CreateDoseEvents(DilutionSeries series, RecordingInfo info)
        {
            var doseEvents = new EventStreamDoseEvents();
            foreach (var dose in series)
            {
                // The control keeps its label, and every other dose is named by its position in
                // the series. For example, a dose at index 2 becomes "Dose 2". These names must
                // match the keys of info.DoseStartStopEvents.
                var doseName = dose.Label == DilutionSeries.ControlLabel ? DilutionSeries.ControlLabel : "Dose " + series.IndexOf(dose).ToString();
                doseEvents.SetStateEvent(doseName, info.DoseStartStopEvents[doseName].startID, dose.From);
                doseEvents.SetStateEvent(doseName, info.DoseStartStopEvents[doseName].stopID, dose.To);
            }
            return doseEvents;
        }
    }
}
