// Stand-in for Branelor.DataStream (the maker's library, not served): InfoStreamBase, what every stream description holds (kind, id, source stream, label), its copy, and the event that its entities changed.
using System;

namespace Branelor.DataStream
{
    public abstract class InfoStreamBase
    {
        public enStreamType StreamType { get; set; }
        public Guid Stream { get; set; }
        public Guid SourceStream { get; set; }
        public string Label { get; set; }

        /// <summary>Takes over the kind, id, source stream and label of another stream.</summary>
        protected void CopyDescription(InfoStreamBase source)
        {
            StreamType = source.StreamType;
            Stream = source.Stream;
            SourceStream = source.SourceStream;
            Label = source.Label;
        }

        public class EntitiesEventArgs : EventArgs
        {
            public EntitiesEventArgs(enStreamType type, Guid stream)
            {
                Type = type;
                Stream = stream;
            }

            public enStreamType Type { get; }
            public Guid Stream { get; }
        }

        public delegate void EntitiesEventHandler(EntitiesEventArgs e);

        /// <summary>Raised when entities are added to or cleared from the stream.</summary>
        public event EntitiesEventHandler EvtEntities;

        protected void OnEntitiesChanged()
        {
            EvtEntities?.Invoke(new EntitiesEventArgs(StreamType, Stream));
        }
    }
}
