// Stand-in for Branelor.DataStream (the maker's library, not served): InfoStreamEvent, the description of an event stream and its event entities.
namespace Branelor.DataStream
{
    public class InfoStreamEvent : InfoStreamBase
    {
        public enEventSubType DataSubType { get; set; }
        public EntityCollection<InfoEvent> Entities { get; } = new EntityCollection<InfoEvent>();

        public InfoStreamEvent()
        {
            Entities.Changed += OnEntitiesChanged;
        }
    }
}