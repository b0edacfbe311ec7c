// Stand-in for Branelor.DataStream (the maker's library, not served): DataSpike, one spike decoded from its stored record (sensor ID, time stamp, waveform of doubles).
using System;

namespace Branelor.DataStream
{
    public class DataSpike
    {
        public int SensorID { get; }
        public long TimeStamp { get; }
        public double[] Waveform { get; }

        public DataSpike(byte[] record)
        {
            SensorID = BitConverter.ToInt32(record, 0);
            TimeStamp = BitConverter.ToInt64(record, 4);
            Waveform = new double[(record.Length - 12) / 8];
            Buffer.BlockCopy(record, 12, Waveform, 0, Waveform.Length * 8);
        }
    }
}