// Stand-in for Branelor.DataStream (the maker's library, not served): DataEvent<T>, one event (ID, time stamp, duration, info values) and its stored record.
using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    public class DataEvent<T> where T : struct
    {
        public int EventID { get; }
        public long TimeStamp { get; }
        public long Duration { get; }
        public T[] Info { get; }
        /// <summary>True for the entity's last event in its recording (set by a reader).</summary>
        public bool Last { get; set; }

        public DataEvent(int eventID, long timeStamp, long duration, T[] info)
        {
            EventID = eventID;
            TimeStamp = timeStamp;
            Duration = duration;
            Info = info;
        }

        /// <summary>4 bytes event ID, 8 bytes time stamp, 8 bytes duration, then sizeT bytes for each info value.</summary>
        public byte[] ToArray(int sizeT)
        {
            var arr = new List<byte>();
            arr.AddRange(BitConverter.GetBytes(EventID));
            arr.AddRange(BitConverter.GetBytes(TimeStamp));
            arr.AddRange(BitConverter.GetBytes(Duration));
            if (Info != null)
            {
                var info = new byte[Info.Length * sizeT];
                Buffer.BlockCopy(Info, 0, info, 0, info.Length);
                arr.AddRange(info);
            }
            return arr.ToArray();
        }
    }
}