using Branelor.DataStream;
using System;
using System.Collections.Generic;

namespace Branelor.Multiwell.FileIO
{
	/// <summary>
	/// Interface for a class to read a segmented data file for an event stream.
	/// </summary>
	public interface ISegmentReader<T> : IEventReader where T : struct
	{
		/// <summary>
		/// Positions the reader on the given stream and entity; the return value reports whether
		/// that succeeded.
		/// </summary>
		bool SetReaderPosition(Guid stream, int id);
        Dictionary<Guid, InfoStreamSegment> GetSegmentStreams();
        /// <summary>
        /// ReadNext methods continue from the current position, one item per call.
        /// </summary>
        DataAverage<T> ReadNextAverage(Guid stream, int id);
        DataSegment<T> ReadNextSegment(Guid stream, int id);
        List<int> GetRecordings();
    }
}
