// Stand-in for Branelor.DataStream (the maker's library, not served): InfoEvent, the description of one event entity and of its stored record (event ID, time stamp, duration).
using System;
using System.Collections.Generic;
using System.IO;

namespace Branelor.DataStream
{
    public class InfoEvent : InfoEntity
    {
        /// <summary>The channels the events were found in, keyed by channel ID.</summary>
        public Dictionary<int, InfoChannel> SourceChannels { get; set; }
        public enRawDataType RawDataType { get; set; }

        /// <summary>Bytes of one info value of RawDataType.</summary>
        public int RawDataBytes => RawDataTypeSize.Of(RawDataType);

        /// <summary>The members of one stored event: 4 bytes ID, 8 bytes time stamp, 8 bytes duration.</summary>
        public List<Tuple<string, enRawDataType>> GetEventDataType()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("EventID", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("TimeStamp", enRawDataType.raw64_i),
                new Tuple<string, enRawDataType>("Duration", enRawDataType.raw64_i)
            };
        }

        /// <summary>The fixed-size record that an HDF5 file stores for this entity; ToObject reads it back.</summary>
        public byte[] ToArray()
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(ID);
                writer.Write(GroupID);
                writer.Write((int)RawDataType);
            }
            return stream.ToArray();
        }

        public void ToObject(byte[] buffer, int version)
        {
            using (var reader = new BinaryReader(new MemoryStream(buffer)))
            {
                ID = reader.ReadInt32();
                GroupID = reader.ReadInt32();
                RawDataType = (enRawDataType)reader.ReadInt32();
            }
        }
    }
}