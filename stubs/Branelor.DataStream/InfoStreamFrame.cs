// Stand-in for Branelor.DataStream (the maker's library, not served): InfoStreamFrame, the description of a sensor-frame stream and its frame entities.
namespace Branelor.DataStream
{
    public class InfoStreamFrame : InfoStreamBase
    {
        public EntityCollection<InfoFrame> Entities { get; } = new EntityCollection<InfoFrame>();

        public InfoStreamFrame()
        {
            Entities.Changed += OnEntitiesChanged;
        }
    }
}
