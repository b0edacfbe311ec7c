// Stand-in for Branelor.DataStream (the maker's library, not served): DataEventExtensions, decodes a stored event record (the layout of DataEvent<T>.ToArray).
using System;

namespace Branelor.DataStream
{
    public static class DataEventExtensions
    {
        public static DataEvent<T> ToEvent<T>(this byte[] record, int sizeT) where T : struct
        {
            var info = new T[(record.Length - 20) / sizeT];
            Buffer.BlockCopy(record, 20, info, 0, info.Length * sizeT);
            return new DataEvent<T>(BitConverter.ToInt32(record, 0), BitConverter.ToInt64(record, 4), BitConverter.ToInt64(record, 12), info);
        }
    }
}