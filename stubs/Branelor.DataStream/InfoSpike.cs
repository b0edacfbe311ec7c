// Stand-in for Branelor.DataStream (the maker's library, not served): InfoSpike, the description of the spikes of one channel and of their stored record (sensor ID, time stamp, waveform).
using System;
using System.Collections.Generic;
using System.IO;

namespace Branelor.DataStream
{
    public class InfoSpike : InfoEntity
    {
        public long Tick { get; set; }
        public long PreInterval { get; set; }
        public long PostInterval { get; set; }
        public enRawDataType DataType { get; set; }
        public Unit Unit { get; set; }

        /// <summary>Sensor ID, time stamp, then one double for each tick of the pre and post interval.</summary>
        public List<Tuple<string, enRawDataType>> GetSpikeDataType()
        {
            var members = new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("SensorID", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("TimeStamp", enRawDataType.raw64_i)
            };
            long samples = Tick > 0 ? (Math.Abs(PreInterval) + PostInterval) / Tick : 0;
            for (int i = 0; i < samples; i++)
            {
                members.Add(new Tuple<string, enRawDataType>("W" + i, enRawDataType.Double));
            }
            return members;
        }

        /// <summary>The fixed-size record that an HDF5 file stores for this entity; ToObject reads it back.</summary>
        public byte[] ToArray()
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(ID);
                writer.Write(GroupID);
                writer.Write(Tick);
                writer.Write(PreInterval);
                writer.Write(PostInterval);
            }
            return stream.ToArray();
        }

        public void ToObject(byte[] buffer, int version)
        {
            using (var reader = new BinaryReader(new MemoryStream(buffer)))
            {
                ID = reader.ReadInt32();
                GroupID = reader.ReadInt32();
                Tick = reader.ReadInt64();
                PreInterval = reader.ReadInt64();
                PostInterval = reader.ReadInt64();
            }
        }
    }
}