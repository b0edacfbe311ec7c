// Stand-in for Branelor.DataStream (the maker's library, not served): RingBuffer<T>, keeps the latest chunks of one channel and reads time windows out of them.
using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    public class RingBuffer<T>
    {
        public class NewDataEventArgs : EventArgs
        {
            /// <summary>Time of the first buffered sample.</summary>
            public long From { get; }
            /// <summary>Time just after the last buffered sample.</summary>
            public long To { get; }

            public NewDataEventArgs(long from, long to)
            {
                From = from;
                To = to;
            }
        }

        /// <summary>Raised after each Write, outside the buffer's lock.</summary>
        public event EventHandler<NewDataEventArgs> EvtNewData;

        private readonly object sync = new object();
        private readonly List<DataChunk<T>> chunks = new List<DataChunk<T>>();
        private int size = 50;
        private long tick;

        public long From
        {
            get { lock (sync) { return chunks.Count == 0 ? -1 : chunks[0].TimeStamp; } }
        }

        public long To
        {
            get { lock (sync) { return chunks.Count == 0 ? -1 : End(chunks[chunks.Count - 1]); } }
        }

        private long End(DataChunk<T> chunk)
        {
            return chunk.TimeStamp + chunk.Data.Length * tick;
        }

        /// <summary>Empties the buffer; it then keeps up to size chunks of samples one tick apart.</summary>
        public void Reset(int size, long tick)
        {
            lock (sync)
            {
                this.size = size;
                this.tick = tick;
                chunks.Clear();
            }
        }

        public void Reset()
        {
            lock (sync)
            {
                chunks.Clear();
            }
        }

        public void Write(DataChunk<T> chunk)
        {
            long from, to;
            lock (sync)
            {
                chunks.Add(chunk);
                while (chunks.Count > size)
                {
                    chunks.RemoveAt(0);
                }
                from = chunks[0].TimeStamp;
                to = End(chunk);
            }
            EvtNewData?.Invoke(this, new NewDataEventArgs(from, to));
        }

        /// <summary>The chunk written last, or null.</summary>
        public DataChunk<T> GetCurrentChunk()
        {
            lock (sync)
            {
                return chunks.Count == 0 ? null : chunks[chunks.Count - 1];
            }
        }

        /// <summary>The chunk written before the last one, or null.</summary>
        public DataChunk<T> GetPreviousChunk()
        {
            lock (sync)
            {
                return chunks.Count < 2 ? null : chunks[chunks.Count - 2];
            }
        }

        /// <summary>
        /// The samples at from, from + tick, ... before to; null when the buffer does not hold all of
        /// them.
        /// </summary>
        public T[] Read(long from, long to)
        {
            lock (sync)
            {
                if (tick <= 0 || to < from)
                {
                    return null;
                }
                var result = new T[(to - from) / tick];
                int filled = 0;
                foreach (var chunk in chunks)
                {
                    // first sample of this chunk at or after from
                    long i = from > chunk.TimeStamp ? (from - chunk.TimeStamp + tick - 1) / tick : 0;
                    long j = (chunk.TimeStamp + i * tick - from) / tick;
                    for (; i < chunk.Data.Length && j < result.Length; i++, j++)
                    {
                        result[j] = chunk.Data[i];
                        filled++;
                    }
                }
                return filled == result.Length ? result : null;
            }
        }
    }
}
