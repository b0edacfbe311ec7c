// Stand-in for Branelor.DataStream (the maker's library, not served): InfoStreamSegment, the description of a segment stream and its segment entities.
namespace Branelor.DataStream
{
    public class InfoStreamSegment : InfoStreamBase
    {
        public enSegmentSubType DataSubType { get; set; }
        public EntityCollection<InfoSegment> Entities { get; } = new EntityCollection<InfoSegment>();

        public InfoStreamSegment()
        {
            Entities.Changed += OnEntitiesChanged;
        }
    }
}
