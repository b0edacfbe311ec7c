// Stand-in for Branelor.DataStream (the maker's library, not served): InfoStreamAnalog, the description of an analog stream and its channels.
namespace Branelor.DataStream
{
    public class InfoStreamAnalog : InfoStreamBase
    {
        public enAnalogSubType DataSubType { get; set; }
        public EntityCollection<InfoChannel> Entities { get; } = new EntityCollection<InfoChannel>();

        public InfoStreamAnalog()
        {
            Entities.Changed += OnEntitiesChanged;
        }
    }
}
