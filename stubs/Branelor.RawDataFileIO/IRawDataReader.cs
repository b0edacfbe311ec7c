// Stand-in for Branelor.RawDataFileIO (the maker's library, not served): IRawDataReader, what a reader of a
// recorded data file offers a dispatcher: the headers, positioned reading of channel and frame data, and the
// events, time stamps, segments and averages of an entity in a time window.
using System;
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    public interface IRawDataReader
    {
        FileHeader FileHdr { get; }
        Dictionary<int, RecordingHeader> RecordingHdr { get; }
        List<int> Recordings { get; }

        InfoFile GetFileInfo(string fileName);
        void FileOpen(string fileName);
        void FileClose();

        /// <summary>Points the channel (or frame) reading of all entities of a stream at time from.</summary>
        void SetReaderPosition(int recording, Guid stream, long from);
        void SetReaderPosition(int recording, Guid stream, List<int> ids, long from);
        /// <summary>The next stored chunk of a channel after the position, or null after its last one.</summary>
        DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int rawDataBytes) where T : struct;
        /// <summary>The next stored row (one tick) of a frame after the position, or null after its last one.</summary>
        DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int rawDataBytes) where T : struct;

        List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int id) where T : struct;
        /// <summary>The samples of a channel in [from, to), keyed by the time of each chunk's first sample.</summary>
        Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int id, long from, long to) where T : struct;

        // Window readers: the items of [from, to); with stopAtDispatchTo nothing after dispatchTo counts.
        // A null result means that nothing is left; the last item (or block) carries Last when none follow.
        DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int id, long from, long to, long dispatchTo, bool stopAtDispatchTo);
        /// <summary>Item1 is true when the window reached dispatchTo while stopping there; iteration is set when items follow the window.</summary>
        (bool, List<DataSegment<int>>) GetDataSegment(int recording, Guid stream, int id, long from, long to, long dispatchTo, bool stopAtDispatchTo, ref bool iteration);
        (bool, List<DataAverage<int>>) GetDataAverage(int recording, Guid stream, int id, long from, long to, long dispatchTo, bool stopAtDispatchTo, ref bool iteration);
        List<DataEvent<int>> GetDataEvents(int recording, Guid stream, int id, long from, long to, long dispatchTo, bool stopAtDispatchTo);
    }
}
