/*
 * Serves one recording of a segment data file through the segment, event and file reader
 * interfaces, reading segments and averages as int samples. RecordingID decides which recording
 * the stream lists, the events and the reader positioning refer to, so set it before any of those
 * calls. GetRecordings lists the IDs that are available to choose from.
 */
namespace Branelor.Multiwell.FileIO
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Branelor.DataStream;
    using Branelor.RawDataFileIO;

    /// <summary>
    /// Reader for multiwell segment data analysis
    /// </summary>
    public class SegmentFileReader : Reader, ISegmentReader<int>, IEventReader, IFileReader
    {
        /// <summary>
        /// Set this, for example from GetRecordings, before using the stream, event or position
        /// calls.
        /// </summary>
        public int RecordingID { get; set; }

        public bool SetReaderPosition(Guid stream, int id)
        {
            return this.SetReaderPosition(this.RecordingID, stream, id);
        }

        public DataAverage<int> ReadNextAverage(Guid stream, int id)
        {
            // The 4 passed here goes together with the int sample type; SegmentFileReaderCardio2D
            // passes 8 with long.
            return this.ReadNextAverage<int>(stream, id, 4);
        }

        public DataSegment<int> ReadNextSegment(Guid stream, int id)
        {
            return this.ReadNextSegment<int>(stream, id, 4);
        }

        public Dictionary<Guid, InfoStreamSegment> GetSegmentStreams()
        {
            return this.RecordingHdr[this.RecordingID].SegmentStreams;
        }

        public Dictionary<Guid, InfoStreamEvent> GetEventStreams()
        {
            return this.RecordingHdr[this.RecordingID].EventStreams;
        }

        /// <summary>
        /// Events are read as long values whatever the int segment type is.
        /// </summary>
        public List<DataEvent<long>> GetEvents(Guid stream, int id)
        {
            return this.GetEvents<long>(this.RecordingID, stream, id);
        }

        /// <summary>
        /// Returns every recording ID in the header, whatever RecordingID is set to.
        /// </summary>
        public List<int> GetRecordings()
        {
            List<int> recordings = RecordingHdr.Keys.ToList();
            return recordings;
        }

    }
}
