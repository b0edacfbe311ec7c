/*
 * Drives the heartbeat detector, averager and cluster analyzer with built-up data and checks what
 * their events report. Each test subscribes a list or counter before feeding data, so the
 * assertions see only what the events delivered.
 */
using System;
using System.Collections.Generic;
using Branelor.CardioTools;
using Branelor.DataStream;
using Xunit;

namespace Multiwell.Tests
{
    public class BranelorCardioToolsTests
    {
        [Fact]
        public void HBDetectorLearnsTheNoiseThenFindsEachBeatAtItsMinimum()
        {
            const long tick = 100; // µs
            // 30000 samples at 100 µs give 3 s of noise from -2 to 2, since Random.Next leaves out
            // its upper bound.
            var signal = new int[30000];
            var random = new Random(1);
            for (int k = 0; k < signal.Length; k++)
                signal[k] = random.Next(-2, 3);
            foreach (long beat in new long[] { 1000000, 1830000, 2650000 })
            {
                // Beat 1000000 µs begins at sample 10000; the three-step fall reaches -500 at k0 +
                // 3, 300 µs later, where each expected timestamp lies.
                int k0 = (int)(beat / tick);
                for (int j = 1; j <= 3; j++) signal[k0 + j] += -500 * j / 3;       // fast fall
                for (int j = 1; j <= 50; j++) signal[k0 + 3 + j] += -500 + 10 * j; // slow recovery
            }

            var detector = new HBDetector(7) { Tick = tick, MinRiseTime = 200, MaxRiseTime = 1000, ConversionFactor = 1000,
                SignalDefinedThreshold = -10, DeadTime = 200000, DetectSearchInterval = 20000 };
            detector.Reset();
            detector.ResetBuffer();
            var found = new List<HBDetector.HBTimeStampEventArgs>();
            detector.EvtHBTimeStamp += found.Add;
            // The signal goes in as 30 chunks of 1000 samples, each stamped with its first
            // sample's time, c × 100000 µs.
            for (int c = 0; c < signal.Length / 1000; c++)
            {
                var data = new int[1000];
                Array.Copy(signal, c * 1000, data, 0, 1000);
                detector.AddRawData(new DataChunk<int>(7, c * 1000 * tick, false, data));
            }

            Assert.Equal(new[] { 1000300L, 1830300L, 2650300L }, found.ConvertAll(e => e.HBTimeStamp));
            // The first beat has no earlier beat, so its interval is null; 1830300 - 1000300 gives
            // 830000.
            Assert.Equal(new long?[] { null, 830000, 820000 }, found.ConvertAll(e => e.HBRRI));
            // -500 times ConversionFactor 1000 is -500000, and noise of ±2 widens that by ±2000.
            Assert.All(found, e => Assert.InRange(e.HBAmplitude, -502000, -498000));
        }

        [Fact]
        public void HBAveragerSkipsABeatBeforeTheBufferedDataAndAveragesTheNextOne()
        {
            var averager = new HBAverager(3) { Tick = 100 };
            var averages = new List<HBAverager.AverageHBEventArgs>();
            averager.EvtAverageHB += (s, e) => averages.Add(e);
            averager.Start(1000, 2000);
            averager.AddRawData(new DataChunk<int>(3, 0, false, new int[100])); // 0 to 10 ms
            averager.AddHBTimeStamp(500);  // its window starts 0.5 ms before the first sample
            // This beat lies well inside the buffered 0 to 10 ms, so it is the only one averaged.
            averager.AddHBTimeStamp(5000);

            Assert.Equal(1, Assert.Single(averages).Samples);
        }

        [Fact]
        public void ClusterAnalyzerFlushDeliversABeatThatOneChannelMissed()
        {
            var analyzer = new ClusterAnalyzer(1) { PropagationTime = 10000, MinimumClusterChannels = 2, Tick = 100 };
            for (int ch = 1; ch <= 3; ch++)
                analyzer.AddChannel(ch, ch, 0);
            var peaks = new List<NaPeak2D>();
            analyzer.EvtNaPeak2D += e => peaks.Add(e.NaPeak2D);
            // Channels 1 and 2 beat 1000 µs apart, inside PropagationTime; channel 3 never
            // reports, yet two channels reach MinimumClusterChannels.
            analyzer.NewHB(1, 100000);
            analyzer.NewHB(2, 101000);
            analyzer.Flush(long.MaxValue);

            // The peak carries the earlier of the two timestamps.
            Assert.Equal(100000, Assert.Single(peaks).TimeStamp);
        }
    }
}
