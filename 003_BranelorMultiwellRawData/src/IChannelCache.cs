/*
 * Declares a per-channel cache of integer samples that takes data chunks and returns the samples
 * for a time range.
 */
using Branelor.DataStream;
using System.Linq;

namespace Branelor.Multiwell.RawData
{
    public interface IChannelCache
    {
        long From { get; }
        long To { get; }
        long CompletedTo { get; }

        void Add(DataChunk<int> chunk);
        int[] Get(long from, long to);
    }
}
