// Stand-in for Branelor.DataStream (the maker's library, not served): InfoStreamSpike, the description of a spike stream and its spike entities; Copy takes over another one.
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

        /// <summary>Takes over the description and the spike entities of another stream.</summary>
        public void Copy(InfoStreamSpike source)
        {
            StreamType = source.StreamType;
            Stream = source.Stream;
            SourceStream = source.SourceStream;
            Label = source.Label;
            DataSubType = source.DataSubType;
            Entities.Clear();
            foreach (InfoSpike spike in source.Entities)
                Entities.Add(spike);
        }
    }
}
