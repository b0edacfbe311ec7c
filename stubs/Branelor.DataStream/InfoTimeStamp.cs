// Stand-in for Branelor.DataStream (the maker's library, not served): InfoTimeStamp, the description of one entity of a time stamp stream.
namespace Branelor.DataStream
{
    public class InfoTimeStamp : InfoEntity
    {
        /// <summary>The channels the time stamps were found in, keyed by channel ID.</summary>
        public System.Collections.Generic.Dictionary<int, InfoChannel> SourceChannels { get; set; }
        /// <summary>Microseconds unless set: the displays' own marker entities (QT, MinMax) give none and read it.</summary>
        public Unit Unit { get; set; } = new Unit(enUnit.Second, -6);
    }
}
