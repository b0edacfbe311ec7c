// Stand-in for Branelor.DataStream (the maker's library, not served): InfoStreamTimeStamp, the description of a time stamp stream; Copy takes over another one.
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

        /// <summary>Takes over the description and the time stamp entities of another stream.</summary>
        public void Copy(InfoStreamTimeStamp source)
        {
            CopyDescription(source);
            DataSubType = source.DataSubType;
            Entities.CopyFrom(source.Entities);
        }
    }
}
