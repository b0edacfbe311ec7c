// Stand-in for Branelor.DataStream (the maker's library, not served): InfoMarker, the description of a marker entity and of its stored record (marker ID, time stamp, source, type, label).
using System;
using System.Collections.Generic;
using System.IO;

namespace Branelor.DataStream
{
    public class InfoMarker : InfoEntity
    {
        public List<Tuple<string, enRawDataType>> GetMarkerDataType()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("MarkerID", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("TimeStamp", enRawDataType.raw64_i),
                new Tuple<string, enRawDataType>("Source", enRawDataType.String),
                new Tuple<string, enRawDataType>("Type", enRawDataType.String),
                new Tuple<string, enRawDataType>("Label", enRawDataType.String)
            };
        }

        public void ToObject(byte[] buffer, int version)
        {
            using (var reader = new BinaryReader(new MemoryStream(buffer)))
            {
                ID = reader.ReadInt32();
                GroupID = reader.ReadInt32();
            }
        }
    }
}