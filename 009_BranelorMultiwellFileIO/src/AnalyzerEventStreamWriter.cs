/*
 * Base class for writers that build an event stream and copy its events from a recording file into
 * an experiment writer. Subclasses create the stream descriptor and the per-dose events. The
 * caller must assign Stream before calling TransferEventsFromFile, because that method reads
 * Stream's entities and its stream Guid.
 */
using Branelor.DataStream;
using Branelor.Multiwell.Utilities;
using System.IO;

namespace Branelor.Multiwell.FileIO
{
    public abstract class AnalyzerEventStreamWriter : IEventStreamWriter
    {
        public InfoStreamEvent Stream { get; set; }
        public abstract InfoStreamEvent MakeNewStream(DilutionSeries series);
        public abstract EventStreamDoseEvents CreateDoseEvents(DilutionSeries series, RecordingInfo info);
        public void TransferEventsFromFile(RecordingInfo info, IExperimentWriter writer)
        {
            // If the source file is missing, nothing is written. Otherwise each entity's events
            // are read by stream Guid and entity ID, and written back under the same stream Guid.
            if (File.Exists(info.SourceFileName))
            {
                foreach (var eventsSource in this.Stream.Entities.GetItems())
                {
                    foreach (var dataEvent in info.EventReader.GetEvents(this.Stream.Stream, eventsSource.Value.ID))
                    {
                        writer.WriteEvent(this.Stream.Stream, dataEvent);
                    }
                }
            }
        }
    }
}
