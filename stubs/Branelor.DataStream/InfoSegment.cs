// Stand-in for Branelor.DataStream (the maker's library, not served): InfoSegment, the description of a segment (cutout) entity: its source frame or channels and its pre/post interval.
using System;
using System.Collections.Generic;
using System.IO;

namespace Branelor.DataStream
{
    public class InfoSegment : InfoEntity
    {
        /// <summary>The source when the segment is cut from a sensor frame, else null.</summary>
        public InfoFrame SourceFrame { get; set; }
        public Dictionary<int, InfoChannel> SourceChannels { get; set; } = new Dictionary<int, InfoChannel>();
        public enSegmentType SegmentType { get; set; }
        public int SegmentCount { get; set; }
        public long PreInterval { get; set; }
        public long PostInterval { get; set; }

        /// <summary>
        /// Reads ID, group, pre and post interval, the source frame ID (-1 for none), the segment count and
        /// that many source channel IDs; the sources are looked up in the given metadata.
        /// </summary>
        public void ToObject(byte[] buffer, Dictionary<int, InfoFrame> frames, Dictionary<int, InfoChannel> channels, int version)
        {
            using (var reader = new BinaryReader(new MemoryStream(buffer)))
            {
                ID = reader.ReadInt32();
                GroupID = reader.ReadInt32();
                PreInterval = reader.ReadInt64();
                PostInterval = reader.ReadInt64();
                int frameID = reader.ReadInt32();
                SourceFrame = frameID >= 0 ? frames[frameID] : null;
                SegmentCount = reader.ReadInt32();
                SourceChannels = new Dictionary<int, InfoChannel>();
                for (int i = 0; i < SegmentCount && frameID < 0; i++)
                {
                    int channelID = reader.ReadInt32();
                    SourceChannels.Add(channelID, channels[channelID]);
                }
            }
        }
    }
}