// Stand-in for Branelor.DataStream (the maker's library, not served): InfoStreamSpike, the description of a spike stream and its spike entities.
namespace Branelor.DataStream
{
    public class InfoStreamSpike : InfoStreamBase
    {
        public enSpikeSubType DataSubType { get; set; }
        public EntityCollection<InfoSpike> Entities { get; } = new EntityCollection<InfoSpike>();

        public InfoStreamSpike()
        {
            Entities.Changed += OnEntitiesChanged;
        }
    }
}
