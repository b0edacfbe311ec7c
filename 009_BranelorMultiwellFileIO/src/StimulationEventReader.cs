/*
 * Finds the stimulation event streams of an IEventReader by label prefix and reads their
 * timestamps. The constructor scans the streams once and stores the GUIDs of the "Digital Events"
 * stream and the "LED Stimulation" stream. Both getters then read events through the same reader
 * and return an empty list when their stream was not found.
 */
using Branelor.DataStream;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.FileIO
{
    public class StimulationEventReader
    {
        #region Locals
        IEventReader fileReader;
        /// <summary>
        /// These stay Guid.Empty when no stream label matches, and the ContainsKey checks in the
        /// getters rely on that.
        /// </summary>
        Guid stimulationStream = Guid.Empty;
        Guid ledStimulationStream = Guid.Empty;
        #endregion
        #region Construction
        public StimulationEventReader(IEventReader reader)
        {
            fileReader = reader;
            foreach (KeyValuePair<Guid, InfoStreamEvent> pair in fileReader.GetEventStreams())
            {
                // Labels are matched by prefix. When several streams share a prefix, the last one
                // enumerated wins because each match overwrites the field.
                if (pair.Value.Label.StartsWith("Digital Events")) stimulationStream = pair.Key;
                else if (pair.Value.Label.StartsWith("LED Stimulation")) ledStimulationStream = pair.Key;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Returns the timestamps of the events of the entity labelled exactly "Stimulator Blanking
        /// Start", or an empty list when neither the stream nor that entity exists.
        /// </summary>
        public List<long> GetStimulationTimestamps()
        {
            List<long> results = new List<long>();
            if (fileReader.GetEventStreams().ContainsKey(stimulationStream))
                foreach (InfoEvent se in fileReader.GetEventStreams()[stimulationStream].Entities.GetItems().Values)
                    if (se.Label == "Stimulator Blanking Start")
                    {
                        List<DataEvent<long>> events = fileReader.GetEvents(stimulationStream, se.ID);
                        if (events.Count > 0) results.AddRange(events.Select(x => x.TimeStamp));
                        // Stops after the first entity with that label even if it had no events,
                        // so later entities with the same label are never read.
                        break;
                    }
            return results;
        }
        /// <summary>
        /// Uses the LED's ID as the entity ID in the LED stimulation stream and returns each event
        /// as a (TimeStamp, Duration) pair.
        /// </summary>
        public List<(long, long)> GetLedStimulationTimeStamps(InfoLed led)
        {
            List<(long, long)> results = new List<(long, long)>();
            if (fileReader.GetEventStreams().ContainsKey(ledStimulationStream))
            {
                List<DataEvent<long>> events = fileReader.GetEvents(ledStimulationStream, led.ID);
                if (events.Count > 0)
                    results.AddRange(events.Select(x => (x.TimeStamp, x.Duration)));
            }
            return results;
        }
        #endregion
    }
}
