// Stand-in for Branelor.NeuroTools (the maker's library, not served): SpikeDetectorAlgorithm, the spike detector of one channel; here its detection modes,
// threshold-crossing and slope detection on the samples handed in, spike cutouts, and thresholds estimated from the noise (factor x standard deviation).
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;

namespace Branelor.NeuroTools
{
    public class SpikeDetectorAlgorithm
    {
        public enum enDetectionType
        {
            Falling,
            FallingAndRisingThreshold,
            IndependentChannels,
            Manual,
            RelativeThreshold,
            Slope,
            Threshold
        }

        public enum enSlopeDetectionType
        {
            None,
            eFixedAmplitude,
            eSignalDependent
        }

        public class SpikeEventArgs : EventArgs
        {
            public SpikeEventArgs(int id, List<Spike> spikes)
            {
                ID = id;
                Spikes = spikes;
            }

            public int ID { get; }
            public List<Spike> Spikes { get; }
        }

        /// <summary>The spikes found in the samples From..To of one packet (in time order).</summary>
        public class SpikeTimeStampsEventArgs : EventArgs
        {
            public SpikeTimeStampsEventArgs(int id, List<long> timeStamps, long from, long to)
            {
                ID = id;
                TimeStamps = timeStamps;
                From = from;
                To = to;
            }

            public int ID { get; }
            public List<long> TimeStamps { get; }
            public long From { get; }
            public long To { get; }
        }

        public class SpikeThresholdsEventArgs : EventArgs
        {
            public SpikeThresholdsEventArgs(int id, long risingThreshold, long fallingThreshold)
            {
                ID = id;
                RisingThreshold = risingThreshold;
                FallingThreshold = fallingThreshold;
            }

            public int ID { get; }
            public long RisingThreshold { get; }
            public long FallingThreshold { get; }
        }

        public event EventHandler<SpikeEventArgs> EvtSpikes;
        public event EventHandler<SpikeTimeStampsEventArgs> EvtSpikeTimeStamps;
        public event EventHandler<SpikeThresholdsEventArgs> EvtThresholdsEstimated;

        public SpikeDetectorAlgorithm(int id)
        {
            ID = id;
        }

        public int ID { get; }
        /// <summary>Time between two samples (µs).</summary>
        public long Tick { get; set; } = 1;
        /// <summary>Signal value of one AD step; thresholds and amplitudes are compared with sample x ConversionFactor.</summary>
        public long ConversionFactor { get; set; } = 1;
        public int SignalExponent { get; set; }
        public bool RisingThreshold { get; set; } = true;
        public bool FallingThreshold { get; set; } = true;
        public decimal RisingStdDevFactor { get; set; } = 5;
        public decimal FallingStdDevFactor { get; set; } = -5;
        /// <summary>No new spike within this time after a spike.</summary>
        public long DeadTime { get; set; }
        public long RisingThresholdValue { get; set; }
        public long FallingThresholdValue { get; set; }
        public long PreTrigger { get; set; }
        public long PostTrigger { get; set; }
        public long MinSlopeRiseTime { get; set; }
        public long MaxSlopeRiseTime { get; set; }
        public enSlopeDetectionType SlopeDetection { get; set; }
        public enDetectionType DetectionType { get; set; }
        public long MinSlopeAmplitude { get; set; }
        public decimal MinSlopeStdDev { get; set; }
        /// <summary>Length of one noise window of a threshold estimate.</summary>
        public long MeasureTime { get; set; }
        /// <summary>Windows of MeasureTime whose standard deviations are averaged.</summary>
        public int BaselineRepetitions { get; set; } = 1;

        private readonly List<int> buffer = new List<int>();
        private long bufferStart;
        private int scanned;
        private readonly List<long> pending = new List<long>();
        private long lastSpike = long.MinValue;
        private bool firstPacket = true;
        private bool estimationEnabled = true;
        private bool estimating;
        private bool relativeKnown;
        private double noiseStdDev;
        private readonly List<double> noise = new List<double>();

        private bool Relative => DetectionType == enDetectionType.RelativeThreshold || DetectionType == enDetectionType.IndependentChannels;

        /// <summary>
        /// Searches the samples (one Tick apart from chunk.TimeStamp on) and raises EvtSpikeTimeStamps for them, then
        /// EvtSpikes with the cutouts that are complete. The relative modes first measure the channel's own noise.
        /// </summary>
        public void AddRawData(DataChunk<int> chunk)
        {
            long from = chunk.TimeStamp;
            if (firstPacket || from != bufferStart + buffer.Count * Tick)
            {
                ResetBuffer();
                bufferStart = from;
                firstPacket = false;
                lastSpike = long.MinValue;
            }
            buffer.AddRange(chunk.Data);

            bool measuring = Relative && !relativeKnown;
            if (estimating || measuring)
                Estimate(chunk.Data, measuring);

            var found = new List<long>();
            for (int i = Math.Max(scanned, 1); i < buffer.Count && !measuring; i++)
            {
                long t = bufferStart + i * Tick;
                if (lastSpike != long.MinValue && t < lastSpike + DeadTime)
                    continue;
                if (DetectionType == enDetectionType.Slope ? IsSlope(i) : IsCrossing(i))
                {
                    found.Add(t);
                    pending.Add(t);
                    lastSpike = t;
                }
            }
            scanned = buffer.Count;
            EvtSpikeTimeStamps?.Invoke(this, new SpikeTimeStampsEventArgs(ID, found, from, from + chunk.Data.Length * Tick));

            int pre = (int)(PreTrigger / Tick), post = (int)(PostTrigger / Tick);
            var spikes = new List<Spike>();
            foreach (long t in pending.ToList())
            {
                int index = (int)((t - bufferStart) / Tick);
                if (index + post > buffer.Count)
                    break;
                if (index - pre >= 0)
                    spikes.Add(new Spike { Timestamp = t, Cutout = buffer.GetRange(index - pre, pre + post).ToArray(), PreInterval = PreTrigger, PostInterval = PostTrigger });
                pending.Remove(t);
            }
            EvtSpikes?.Invoke(this, new SpikeEventArgs(ID, spikes));

            // Keeps the samples that later cutouts and the look-back of the search still need.
            int keep = buffer.Count - pre - (int)(MaxSlopeRiseTime / Tick) - 1;
            if (pending.Count > 0)
                keep = Math.Min(keep, (int)((pending[0] - bufferStart) / Tick) - pre);
            if (keep > 0)
            {
                buffer.RemoveRange(0, keep);
                bufferStart += keep * Tick;
                scanned -= keep;
            }
        }

        private long Value(int index) => buffer[index] * ConversionFactor;

        private bool IsCrossing(int i)
        {
            long v = Value(i), previous = Value(i - 1);
            return (FallingThreshold && v < FallingThresholdValue && previous >= FallingThresholdValue)
                || (RisingThreshold && DetectionType != enDetectionType.Falling && v > RisingThresholdValue && previous <= RisingThresholdValue);
        }

        /// <summary>
        /// A change of the minimum amplitude within MinSlopeRiseTime..MaxSlopeRiseTime before sample i: a negative
        /// amplitude asks for a fall by at least as much, a positive one for a rise.
        /// </summary>
        private bool IsSlope(int i)
        {
            double limit = SlopeDetection == enSlopeDetectionType.eSignalDependent && noiseStdDev > 0 ? (double)MinSlopeStdDev * noiseStdDev : MinSlopeAmplitude;
            long minK = Math.Max(1, MinSlopeRiseTime / Tick), maxK = Math.Max(minK, MaxSlopeRiseTime / Tick);
            for (long k = minK; k <= maxK && i - k >= 0; k++)
            {
                double change = Value(i) - Value(i - (int)k);
                if (limit != 0 && (limit < 0 ? change <= limit : change >= limit))
                    return true;
            }
            return false;
        }

        private void Estimate(int[] samples, bool relative)
        {
            noise.AddRange(samples.Select(x => (double)x * ConversionFactor));
            int window = (int)Math.Max(1, MeasureTime / Tick);
            int repetitions = Math.Max(1, BaselineRepetitions);
            if (noise.Count < window * repetitions)
                return;

            noiseStdDev = Enumerable.Range(0, repetitions).Select(r => StdDev(noise.Skip(r * window).Take(window).ToList())).Average();
            noise.Clear();
            estimating = false;
            relativeKnown |= relative;
            RisingThresholdValue = (long)((double)RisingStdDevFactor * noiseStdDev);
            FallingThresholdValue = (long)((double)FallingStdDevFactor * noiseStdDev);
            EvtThresholdsEstimated?.Invoke(this, new SpikeThresholdsEventArgs(ID, RisingThresholdValue, FallingThresholdValue));
        }

        private static double StdDev(List<double> values)
        {
            double mean = values.Average();
            return Math.Sqrt(values.Sum(x => (x - mean) * (x - mean)) / values.Count);
        }

        /// <summary>Estimates both thresholds from the next samples, if estimation is enabled.</summary>
        public void StartEstimatingThresholds()
        {
            noise.Clear();
            estimating = estimationEnabled;
        }

        public void SetThresholdEstimationEnabled(bool enabled)
        {
            estimationEnabled = enabled;
            estimating &= enabled;
        }

        public void Reset()
        {
            ResetBuffer();
            firstPacket = true;
            lastSpike = long.MinValue;
            estimating = false;
            relativeKnown = false;
            noise.Clear();
        }

        /// <summary>The next packet starts a new trace; nothing before it is joined to it.</summary>
        public void ResetFirstPacket()
        {
            firstPacket = true;
        }

        public void ResetBuffer()
        {
            buffer.Clear();
            pending.Clear();
            scanned = 0;
        }
    }
}
