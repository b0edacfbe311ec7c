using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.Multiwell.Neuro;
using Branelor.NeuroTools;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorMultiwellNeuroTests
    {
        [Fact]
        public void SpikeDetectorFindsTheSpikesOfATraceAtItsDefaultThreshold()
        {
            // One channel of well 0: a sample every 50 µs, 1 µV per AD step, values in pV.
            var detector = new SpikeDetector(1, "Spikes", false);
            detector.Settings.InputAnalogStream.Entities.Add(new InfoChannel { ID = 7, GroupID = 0, Tick = 50, ConversionFactor = 1000000, Unit = new Unit(enUnit.Volt, -12) });
            detector.AddDetector(7);
            var found = new List<long>();
            var cutouts = new List<Spike>();
            detector.EvtSpikeTimeStamps += (s, e) => { Assert.Equal(7, e.ID); found.AddRange(e.TimeStamps); };
            detector.EvtSpikeCutout += (s, e) => cutouts.AddRange(e.Spikes);

            // 1 s of noise within ±10 µV with spikes of -120 µV; the one at 252 ms falls in the 3 ms dead time
            // after 250 ms, the one at 499.5 ms has its cutout cut by the packet boundary at 500 ms.
            int[] trace = Enumerable.Range(0, 20000).Select(i => i * 7919 % 21 - 10).ToArray();
            foreach (int spike in new[] { 2000, 5000, 5040, 9990, 12000 })
            {
                trace[spike] = -120;
                trace[spike + 1] = -70;
            }
            for (int start = 0; start < trace.Length; start += 10000)
            {
                var chunk = new DataChunk<int>(7, start * 50L, false, trace.Skip(start).Take(10000).ToArray());
                detector.DoWork(new Dictionary<int, RawDataPacket<int>> { { 0, new RawDataPacket<int>(start * 50L, (start + 10000) * 50L, new Dictionary<int, DataChunk<int>> { { 7, chunk } }) } });
            }

            Assert.Equal(new long[] { 100000, 250000, 499500, 600000 }, found);
            Assert.Equal(found, cutouts.Select(x => x.Timestamp));
            // 1 ms before and 2 ms after the spike, the spike's own sample 20 samples in.
            Assert.All(cutouts, x => Assert.Equal(60, x.Cutout.Length));
            Assert.All(cutouts, x => Assert.Equal(-120, x.Cutout[20]));
            Assert.Equal(1000000, detector.CurrentTimeStamp);
        }

        [Fact]
        public void SpikeDetectorFindsTheSpikesOfASecondAcquisition()
        {
            // Two acquisitions of the same 1 s trace, each started as NeuroControl starts one; the second one's
            // time stamps begin at 0 again, before the first one's last spike.
            var detector = new SpikeDetector(1, "Spikes", false);
            detector.Settings.InputAnalogStream.Entities.Add(new InfoChannel { ID = 7, GroupID = 0, Tick = 50, ConversionFactor = 1000000, Unit = new Unit(enUnit.Volt, -12) });
            detector.AddDetector(7);
            var found = new List<long>();
            detector.EvtSpikeTimeStamps += (s, e) => found.AddRange(e.TimeStamps);
            int[] trace = new int[20000];
            trace[2000] = trace[18000] = -120;
            for (int run = 0; run < 2; run++)
            {
                detector.ResetBuffer();
                detector.ResetFirstPacket();
                var chunk = new DataChunk<int>(7, 0, false, trace);
                detector.DoWork(new Dictionary<int, RawDataPacket<int>> { { 0, new RawDataPacket<int>(0, 1000000, new Dictionary<int, DataChunk<int>> { { 7, chunk } }) } });
            }

            Assert.Equal(new long[] { 100000, 900000, 100000, 900000 }, found);
        }
    }
}
