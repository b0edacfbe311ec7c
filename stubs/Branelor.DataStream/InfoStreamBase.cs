// Stand-in for Branelor.DataStream (the maker's library, not served): InfoStreamBase, what every stream description holds (kind, id, source stream, label).
using System;

namespace Branelor.DataStream
{
    public abstract class InfoStreamBase
    {
        public enStreamType StreamType { get; set; }
        public Guid Stream { get; set; }
        public Guid SourceStream { get; set; }
        public string Label { get; set; }
    }
}
