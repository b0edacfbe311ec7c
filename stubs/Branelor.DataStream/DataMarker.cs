// Stand-in for Branelor.DataStream (the maker's library, not served): DataMarker, a labelled marker at a time stamp.
namespace Branelor.DataStream
{
    public class DataMarker
    {
        public int MarkerID { get; }
        public long TimeStamp { get; }
        public EnMarkerSource Source { get; }
        public EnMarkerType Type { get; }
        public string Label { get; }

        public DataMarker(int markerID, long timeStamp, EnMarkerSource source, EnMarkerType type, string label)
        {
            MarkerID = markerID;
            TimeStamp = timeStamp;
            Source = source;
            Type = type;
            Label = label;
        }
    }
}