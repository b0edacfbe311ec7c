/*
 * Collects one well's per-segment results into one AggregatedResult per enParameter, keyed by
 * segment ID, and re-raises each aggregate's mean change as a well-level event. Results arrive
 * either one item at a time through the On* handlers or in bulk through the Set* methods, which
 * replace a segment's whole entry. The network burst spike percentage is derived from the burst
 * spike count and burst count, so both must be stored before it is recomputed. Clear rebuilds
 * every aggregate, and Remove drops one segment from each parameter that holds it.
 */
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Cardio;
using Branelor.NeuroTools;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Branelor.Multiwell.Results
{
    public class WellResultAggregator
    {
        /// <summary>
        /// Holds one entry for every enParameter value, built in the constructor and again in
        /// Clear, so indexing by a parameter does not miss.
        /// </summary>
        internal Dictionary<enParameter, AggregatedResult<int, WellResultAddress>> Aggregated { get; private set; }

        public WellResultAddress Address { get; private set; }

        public event EventHandler<MeanChangedEventArgs> EvtMeanChanged;

        public class MeanChangedEventArgs : EventArgs
        {
            public WellResultAddress ResultAddress { get; private set; }
            public enParameter Parameter { get; private set; }
            /// <summary>
            /// True only when raised from Clear, marking a rebuilt aggregate rather than an updated
            /// mean.
            /// </summary>
            public bool ForceClear { get; private set; }

            public MeanChangedEventArgs(WellResultAddress address, enParameter parameter, bool forceClear = false)
            {
                ResultAddress = address;
                Parameter = parameter;
                ForceClear = forceClear;
            }
        }

        public WellResultAggregator(WellResultAddress address)
        {
            this.Address = address;

            Aggregated = new Dictionary<enParameter, AggregatedResult<int, WellResultAddress>>();

            // Every enum value gets an aggregate here, which the later direct dictionary lookups
            // rely on.
            foreach (enParameter parameter in Enum.GetValues(typeof(enParameter)))
            {
                var aggregate = new AggregatedResult<int, WellResultAddress>(address, parameter);
                aggregate.EvtMeanChanged += OnAggregateMeanChanged;
                Aggregated.Add(parameter, aggregate);
            }
        }

        private void OnAggregateMeanChanged(object sender, AggregatedResult<int, WellResultAddress>.MeanChangedEventArgs e)
        {
            // The forwarded args carry the well address and leave ForceClear false; the sender
            // becomes this aggregator.
            EvtMeanChanged?.Invoke(this, new MeanChangedEventArgs(Address, e.Parameter));
        }

        /// <summary>
        /// Add segment result to aggregator
        /// </summary>
        internal void OnNewNaPeak2D(object sender, ResultsSegmentCardio.NaPeak2DEventArgs e)
        {
            // NaN velocities are skipped so they never enter the mean; SetNaPeaks2D applies the
            // same filter.
            if (!double.IsNaN(e.NaPeak2D.ConductionVelocityInCmPerSec))
            {
                Aggregated[enParameter.ConductionVelocity].Add(e.SegmentID, e.NaPeak2D.ConductionVelocityInCmPerSec);
            }
        }

        internal void OnNewMinMax(object sender, ResultsSegmentCardio.MinMaxEventArgs e)
        {
            SetMinMax(e.SegmentID, e.MinMax);
        }

        internal void SetMinMax(int segmentID, MinMax minMax)
        {
            // A null MinMax resets the segment's entry instead of storing a value.
            if (minMax != null)
            {
                Aggregated[enParameter.MinMaxDifference].Set(segmentID, minMax.Difference);
            }
            else
            {
                Aggregated[enParameter.MinMaxDifference].Reset(segmentID);
            }
        }

        internal void OnNewNetworkBurst(object sender, ResultsSegmentNeuro.NetworkBurstEventArgs e)
        {
            // The burst count is kept as one value per segment whose Mean is the running count:
            // after three bursts the mean is 3, so the fourth event sets 4. A missing or empty
            // entry starts from 0.
            double burstCount = 0;
            if (Aggregated[enParameter.NetworkBurstCount].RawResults.ContainsKey(e.SegmentID) && Aggregated[enParameter.NetworkBurstCount].RawResults[e.SegmentID].Count > 0)
            {
                burstCount = Aggregated[enParameter.NetworkBurstCount].RawResults[e.SegmentID].Mean;
            }
            Aggregated[enParameter.NetworkBurstCount].Set(e.SegmentID, burstCount + 1);

            Aggregated[enParameter.NetworkBurstDuration].Add(e.SegmentID, e.NetworkBurst.Duration);
            Aggregated[enParameter.NetworkBurstSpikeCount].Add(e.SegmentID, e.NetworkBurst.SpikeCount);
            Aggregated[enParameter.NetworkBurstSpikeFrequency].Add(e.SegmentID, e.NetworkBurst.SpikeFrequency);
            // Called after the spike count Add so the percentage uses the updated means.
            UpdatePercentageSpikesInNetworkBurst(e.SegmentID, e.TotalWellSpikeCount);
        }

        internal void OnNewInterNetworkBurstInterval(object sender, ResultsSegmentNeuro.InterNetworkBurstIntervalEventArgs e)
        {
            Aggregated[enParameter.InterNetworkBurstInterval].Add(e.SegmentID, e.Interval);
        }

        internal void SetNetworkBursts(int segmentID, List<NetworkBurst> bursts, int totalSpikeCount)
        {
            // Replaces the segment's burst values wholesale; an empty list stores a count of 0 and
            // empty lists for the rest.
            Aggregated[enParameter.NetworkBurstCount].Set(segmentID, bursts.Count);
            Aggregated[enParameter.NetworkBurstDuration].Set(segmentID, bursts.Select(x => (double)x.Duration).ToList());
            Aggregated[enParameter.NetworkBurstSpikeCount].Set(segmentID, bursts.Select(x => (double)x.SpikeCount).ToList());
            Aggregated[enParameter.NetworkBurstSpikeFrequency].Set(segmentID, bursts.Select(x => x.SpikeFrequency).ToList());
            UpdatePercentageSpikesInNetworkBurst(segmentID, totalSpikeCount);
        }

        private void UpdatePercentageSpikesInNetworkBurst(int segmentID, int totalSpikeCount)
        {
            // Both callers set the burst count before this, so its mean is present whenever the
            // spike count mean is.
            if (Aggregated[enParameter.NetworkBurstSpikeCount].RawMeans.ContainsKey(segmentID))
            {
                // Mean spikes per burst times burst count gives the spikes inside bursts: 50
                // spikes over 4 bursts is 200, and with 1000 well spikes the percentage is 100 *
                // 200 / 1000 = 20.
                double networkBurstSpikeCount = Aggregated[enParameter.NetworkBurstSpikeCount].RawMeans[segmentID] * Aggregated[enParameter.NetworkBurstCount].RawMeans[segmentID];
                // A zero total stores 0 instead of dividing by zero.
                if (totalSpikeCount > 0)
                {
                    Aggregated[enParameter.NetworkBurstSpikePercentage].Set(segmentID, 100 * networkBurstSpikeCount / totalSpikeCount);
                }
                else
                {
                    Aggregated[enParameter.NetworkBurstSpikePercentage].Set(segmentID, 0);
                }
            }
        }

        internal void Clear()
        {
            foreach (var aggregated in Aggregated)
            {
                // Unsubscribing keeps the discarded aggregates from raising well events.
                aggregated.Value.EvtMeanChanged -= OnAggregateMeanChanged;
            }
            Aggregated.Clear();
            foreach (enParameter parameter in Enum.GetValues(typeof(enParameter)))
            {
                var aggregate = new AggregatedResult<int, WellResultAddress>(Address, parameter);
                aggregate.EvtMeanChanged += OnAggregateMeanChanged;
                Aggregated.Add(parameter, aggregate);

                // Raised with ForceClear once the new aggregate is in place, so listeners can drop
                // what they showed.
                EvtMeanChanged?.Invoke(this, new MeanChangedEventArgs(Address, parameter, true));
            }
        }

        /// <summary>
        /// Remove segment result from aggregator
        /// </summary>
        internal void Remove(SegmentResultAddress address)
        {
            foreach (enParameter parameter in Enum.GetValues(typeof(enParameter)))
            {
                // Only parameters that hold a mean for this segment are touched.
                if (Aggregated[parameter].RawMeans.ContainsKey(address.SegmentID))
                {
                    Aggregated[parameter].Remove(address.SegmentID);
                }
            }
        }

        internal void SetNaPeaks2D(int segmentID, List<NaPeak2DWithVelocity> naPeaks2D)
        {
            Aggregated[enParameter.ConductionVelocity].Set(segmentID,
              naPeaks2D.Select(x => x.ConductionVelocityInCmPerSec).Where(x => !double.IsNaN(x)).ToList());
        }

        internal void SetInterNetworkBurstIntervals(int segmentID, List<long> ibis)
        {
            // Intervals are widened from long to double to match the aggregate's values.
            Aggregated[enParameter.InterNetworkBurstInterval].Set(segmentID, ibis.Select(y => (double)y).ToList());
        }

        internal void SetActiveChannelCountForSegment(int segmentID, int count)
        {
            Aggregated[enParameter.ActiveChannels].Set(segmentID, count);
        }

        internal void SetSegmentResult(enParameter parameter, AggregatedResult<int, SegmentResultAddress> result)
        {
            // An empty segment result removes the segment, except for spike and burst counts,
            // where zero is still a real value.
            if (result.RawResult.Count == 0 && !IsCountParameter(parameter))
            {
                Aggregated[parameter].Remove(result.Address.SegmentID);
                return;
            }

            // A single CV entry is taken as is; otherwise the CV of the raw result is used.
            if (result.CVs.Count == 1)
            {
                Aggregated[parameter].SetCV(result.Address.SegmentID, result.CVs.Values.First());
            }
            else
            {
                Aggregated[parameter].SetCV(result.Address.SegmentID, result.RawResult.CV);
            }

            Aggregated[parameter].Set(result.Address.SegmentID, result.RawResult.Mean);
            // If the segment already contributed, Update swaps its old normalized mean for the new
            // one; otherwise it is added once. The old value must be read here before it is
            // overwritten below.
            if (Aggregated[parameter].NormalizedMeans.ContainsKey(result.Address.SegmentID))
            {
                Aggregated[parameter].NormalizedResult.Update(Aggregated[parameter].NormalizedMeans[result.Address.SegmentID], result.NormalizedResult.Mean);
            }
            else
            {
                Aggregated[parameter].NormalizedResult.Add(result.NormalizedResult.Mean);
            }
            // Recorded so the next call for this segment replaces rather than duplicates its
            // contribution.
            Aggregated[parameter].NormalizedMeans[result.Address.SegmentID] = result.NormalizedResult.Mean;
        }

        /// <summary>
        /// Only SpikeCount and BurstCount count as count parameters.
        /// </summary>
        private bool IsCountParameter(enParameter parameter)
        {
            return parameter == enParameter.SpikeCount || parameter == enParameter.BurstCount;
        }
    }
}
