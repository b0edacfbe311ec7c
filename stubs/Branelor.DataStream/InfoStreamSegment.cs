// Stand-in for Branelor.DataStream (the maker's library, not served): InfoStreamSegment, the description of a segment stream and its segment entities; Copy takes over another one.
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

        /// <summary>Takes over the description and the segment entities of another stream.</summary>
        public void Copy(InfoStreamSegment source)
        {
            CopyDescription(source);
            DataSubType = source.DataSubType;
            Entities.CopyFrom(source.Entities);
        }
    }
}
