// Stand-in for Branelor.DataStream (the maker's library, not served): InfoStreamTimeStamp, the description of a time stamp stream.
namespace Branelor.DataStream
{
    public class InfoStreamTimeStamp : InfoStreamBase
    {
        public enTimeStampSubType DataSubType { get; set; }
        public EntityCollection<InfoTimeStamp> Entities { get; } = new EntityCollection<InfoTimeStamp>();

        public InfoStreamTimeStamp()
        {
            Entities.Changed += OnEntitiesChanged;
        }
    }
}
