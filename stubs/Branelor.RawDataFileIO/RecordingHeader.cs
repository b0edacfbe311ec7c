// Stand-in for Branelor.RawDataFileIO (the maker's library, not served): RecordingHeader, one recording of a
// file: its description and its streams with their entities.
using System;
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    public class RecordingHeader
    {
        public int RecordingID { get; set; }
        public string RecordingType { get; set; }
        public long TimeStamp { get; set; }
        public long Duration { get; set; }
        public string Label { get; set; }
        public string Comment { get; set; }
        public Dictionary<Guid, InfoStreamSegment> SegmentStreams { get; } = new Dictionary<Guid, InfoStreamSegment>();
        public Dictionary<Guid, InfoStreamAnalog> AnalogStreams { get; } = new Dictionary<Guid, InfoStreamAnalog>();
        public Dictionary<Guid, InfoStreamEvent> EventStreams { get; } = new Dictionary<Guid, InfoStreamEvent>();
        public Dictionary<Guid, InfoStreamTimeStamp> TimeStampStreams { get; } = new Dictionary<Guid, InfoStreamTimeStamp>();
        public Dictionary<Guid, InfoStreamFrame> FrameStreams { get; } = new Dictionary<Guid, InfoStreamFrame>();

        /// <summary>The kind of a stream of this recording: the collection that holds it.</summary>
        public enStreamType GetStreamType(Guid stream)
        {
            if (AnalogStreams.ContainsKey(stream))
                return enStreamType.Analog;
            if (SegmentStreams.ContainsKey(stream))
                return enStreamType.Segment;
            if (EventStreams.ContainsKey(stream))
                return enStreamType.Event;
            if (TimeStampStreams.ContainsKey(stream))
                return enStreamType.TimeStamp;
            if (FrameStreams.ContainsKey(stream))
                return enStreamType.Frame;
            throw new KeyNotFoundException("Stream " + stream + " is not in recording " + RecordingID + ".");
        }

        public void AddSegmentStream(Guid stream, Guid sourceStream, enSegmentSubType dataSubType, string label)
        {
            SegmentStreams.Add(stream, new InfoStreamSegment { Stream = stream, SourceStream = sourceStream, DataSubType = dataSubType, Label = label });
        }

        public void AddSegmentStreamEntity(Guid stream, InfoSegment segment)
        {
            SegmentStreams[stream].Entities.Add(segment);
        }

        public void AddAnalogStream(Guid stream, Guid sourceStream, enAnalogSubType dataSubType, string label)
        {
            AnalogStreams.Add(stream, new InfoStreamAnalog { Stream = stream, SourceStream = sourceStream, DataSubType = dataSubType, Label = label });
        }

        public void AddAnalogStreamChannel(Guid stream, InfoChannel channel)
        {
            AnalogStreams[stream].Entities.Add(channel);
        }

        public void AddEventStream(Guid stream, Guid sourceStream, enEventSubType dataSubType, string label)
        {
            EventStreams.Add(stream, new InfoStreamEvent { Stream = stream, SourceStream = sourceStream, DataSubType = dataSubType, Label = label });
        }

        public void AddEventStreamEntity(Guid stream, InfoEvent evt)
        {
            EventStreams[stream].Entities.Add(evt);
        }
    }
}
