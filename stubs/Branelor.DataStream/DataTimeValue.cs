// Stand-in for Branelor.DataStream (the maker's library, not served): DataTimeValue, one value at a time stamp decoded from its stored record (ID, time stamp, value).
using System;

namespace Branelor.DataStream
{
    public class DataTimeValue
    {
        public int ID { get; }
        public long TimeStamp { get; }
        public double Value { get; }

        public DataTimeValue(byte[] record)
        {
            ID = BitConverter.ToInt32(record, 0);
            TimeStamp = BitConverter.ToInt64(record, 4);
            Value = BitConverter.ToDouble(record, 12);
        }
    }
}