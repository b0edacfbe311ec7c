// Stand-in for Branelor.DataStream (the maker's library, not served): InfoTimeValue, the description of a time-value entity and of its stored record (ID, time stamp, value).
using System;
using System.Collections.Generic;
using System.IO;

namespace Branelor.DataStream
{
    public class InfoTimeValue : InfoEntity
    {
        public List<Tuple<string, enRawDataType>> GetTimeValueDataType()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("ID", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("TimeStamp", enRawDataType.raw64_i),
                new Tuple<string, enRawDataType>("Value", enRawDataType.Double)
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