// Stand-in for Branelor.DataStream (the maker's library, not served): InfoStreamAnalog, the description of an analog stream and its channels; Copy takes over another one.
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

        /// <summary>Takes over the description and the channels of another stream.</summary>
        public void Copy(InfoStreamAnalog source)
        {
            StreamType = source.StreamType;
            Stream = source.Stream;
            SourceStream = source.SourceStream;
            Label = source.Label;
            DataSubType = source.DataSubType;
            Entities.Clear();
            foreach (InfoChannel channel in source.Entities)
                Entities.Add(channel);
        }
    }
}
