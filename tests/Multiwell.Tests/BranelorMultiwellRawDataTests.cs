using System;
using System.Linq;
using Branelor.DataStream;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellRawDataTests
    {
        /// <summary>
        /// A dose of 40000 samples falls into 4000 bins of 10 samples each; every bin keeps the min and
        /// max of its own samples, whatever way the chunks cut the signal, and the binning reports
        /// itself finished once the dose end is reached.
        /// </summary>
        [Fact]
        public void BinsHoldTheMinAndMaxOfTheirSamples()
        {
            var well = new WellIdentifier(Guid.NewGuid(), 3);
            var dose = new InfoDose("Control", 0);
            dose.SetTimeRange(new TimeRange(1000, 1000 + 40000 * 50));
            int[] signal = Enumerable.Range(0, 40000).Select(i => (int)(1000 * Math.Sin(i / 37.0)) + i % 7).ToArray();
            var binning = new RawDataBinning { Tick = 50 };
            string finished = null;
            binning.EvtBinningFinished += (s, e) => finished = e.Dose;

            binning.AddData(new DataChunk<int>(5, 1000, false, signal.Take(15003).ToArray()), well, dose, 5);
            Assert.Equal(1501, binning.Get(well, "Control", 5).Count);
            Assert.Null(finished);
            binning.AddData(new DataChunk<int>(5, 1000 + 15003 * 50, true, signal.Skip(15003).ToArray()), well, dose, 5);

            Binning bins = binning.Get(well, "Control", 5);
            Assert.Equal(4000, bins.Count);
            for (int b = 0; b < bins.Count; b++)
            {
                var samples = signal.Skip(b * 10).Take(10).ToArray();
                Assert.Equal((1000 + b * 500L, samples.Min(), samples.Max()), (bins[b].From, bins[b].Min, bins[b].Max));
            }
            Assert.Equal("Control", finished);
        }

        /// <summary>
        /// Chunks that come before the cached ones, as when the view goes back in time, get new
        /// segments in front; every sample reads back as added, also in a one-segment cache.
        /// </summary>
        [Fact]
        public void SegmentCacheKeepsChunksAddedBeforeItsStart()
        {
            long start = 120000000;
            int[] data = Enumerable.Range(1, 10).ToArray();
            // Almost a minute (one segment) of samples up to the cached ones, 100 µs apart.
            int[] minute = Enumerable.Range(1, (int)(ChannelSegmentCache.SegmentLength / 100) - 5).ToArray();
            long minuteStart = start - 1000 - minute.Length * 100L;
            var cache = new ChannelSegmentCache(3, 100);
            cache.Add(new DataChunk<int>(5, start, false, data));
            cache.Add(new DataChunk<int>(5, start - 1000, false, data));
            cache.Add(new DataChunk<int>(5, minuteStart, false, minute));
            Assert.Equal(minute, cache.Get(minuteStart, start - 1000));

            var single = new ChannelSegmentCache(1, 100);
            single.Add(new DataChunk<int>(5, start, false, data));
            single.Add(new DataChunk<int>(5, start - 1000, false, data));
            Assert.Equal(data, single.Get(start - 1000, start));
        }
    }
}
