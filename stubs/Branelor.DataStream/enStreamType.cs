// Stand-in for Branelor.DataStream (the maker's library, not served): enStreamType, the kind of a data stream.
namespace Branelor.DataStream
{
    public enum enStreamType
    {
        Analog,
        Channel = Analog,
        StreamAnalog = Analog,
        TimeStamp,
        StreamTimeStamp = TimeStamp,
        Segment,
        StreamSegment = Segment,
        SegmentStream = Segment,
        AreaOfInterest,
        CUSTOM,
        Event,
        Frame,
        Spike,
        BRANELOR_EVENT = Event,
        BRANELOR_TIMESTAMP = TimeStamp,
        AnalogStream = Analog,
        SEGMENT_STREAM = Segment,
        Neural = Segment
    }
}
