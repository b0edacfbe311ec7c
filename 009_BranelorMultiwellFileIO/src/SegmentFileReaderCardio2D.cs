/*
 * Serves one recording of a segment data file through the segment, event and file reader
 * interfaces, and reads segments and averages as long samples instead of int. Apart from that
 * sample type and the 8 passed with it, its members match SegmentFileReader. RecordingID selects
 * the recording for positioning, stream lists and events, so assign it before calling those.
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
    public class SegmentFileReaderCardio2D : Reader, ISegmentReader<long>, IEventReader, IFileReader
    {
        /// <summary>
        /// Assign this before the position, stream or event calls; GetRecordings supplies the valid
        /// IDs.
        /// </summary>
        public int RecordingID { get; set; }

        public bool SetReaderPosition(Guid stream, int id)
        {
            return this.SetReaderPosition(this.RecordingID, stream, id);
        }

        public DataAverage<long> ReadNextAverage(Guid stream, int id)
        {
            // The 8 goes together with the long sample type; SegmentFileReader passes 4 with int.
            return this.ReadNextAverage<long>(stream, id, 8);
        }

        public DataSegment<long> ReadNextSegment(Guid stream, int id)
        {
            return this.ReadNextSegment<long>(stream, id, 8);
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
        /// Events come back as long values, the same as in SegmentFileReader.
        /// </summary>
        public List<DataEvent<long>> GetEvents(Guid stream, int id)
        {
            return this.GetEvents<long>(this.RecordingID, stream, id);
        }

        /// <summary>
        /// Lists all recording IDs in the header, whatever RecordingID is set to.
        /// </summary>
        public List<int> GetRecordings()
        {
            List<int> recordings = RecordingHdr.Keys.ToList();
            return recordings;
        }

    }
}
