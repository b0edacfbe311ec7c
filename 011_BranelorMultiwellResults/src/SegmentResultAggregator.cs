/*
 * Collects per-channel values of one segment into one AggregatedResult per enParameter value, and
 * relays each aggregate's mean change as an event that carries the segment's address. Values
 * arrive in two ways: the OnNew handlers, which take ResultsChannelCardio and ResultsChannelNeuro
 * event args, add single detections as they occur, while the Set methods replace a channel's whole
 * value list. Derived parameters are computed here from the raw inputs: peak-to-peak, spike rate,
 * running spike and burst counts, and the percentage of spikes in bursts. Clear and Remove drop
 * the values of all channels or of one channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.CardioTools;
using Branelor.NeuroTools;


namespace Branelor.Multiwell.Results
{
    #region SegmentResultAggregator
    /* A SegmentResultsAggregator contains the mean results of all channels of the given segment.
     * Events from the channels are relayed using a unique identifier for this well.
     */
    public class SegmentResultAggregator
    {
        public class MeanChangedEventArgs : EventArgs
        {
            public SegmentResultAddress ResultAddress { get; private set; }
            public enParameter Parameter { get; private set; }

            public MeanChangedEventArgs(SegmentResultAddress address, enParameter parameter)
            {
                ResultAddress = address;
                Parameter = parameter;
            }
        }
        /// <summary>
        /// Raised whenever any parameter's aggregate reports a changed mean.
        /// </summary>
        public event EventHandler<MeanChangedEventArgs> EvtMeanChanged;

        /// <summary>
        /// Holds an entry for each enParameter value after construction and after Clear, so the
        /// indexer lookups below find each parameter.
        /// </summary>
        internal Dictionary<enParameter, AggregatedResult<int, SegmentResultAddress>> Aggregated { get; private set; }
        public SegmentResultAddress Address { get; private set; }

        public SegmentResultAggregator(SegmentResultAddress address)
        {
            Address = address;
            Aggregated = new Dictionary<enParameter, AggregatedResult<int, SegmentResultAddress>>();

            foreach(enParameter p in Enum.GetValues(typeof(enParameter)))
            {
                var ag = new AggregatedResult<int, SegmentResultAddress>(address, p);
                ag.EvtMeanChanged += OnAggregateChanged;
                Aggregated.Add(p, ag);
            }
        }

        void OnAggregateChanged(object sender, AggregatedResult<int, SegmentResultAddress>.MeanChangedEventArgs e)
        {
            EvtMeanChanged?.Invoke(this, new MeanChangedEventArgs(Address, e.Parameter));
        }



        /*===============================================================================*/

        internal void OnNewNaPeak(object sender, ResultsChannelCardio.NaPeakEventArgs e)
        {
            Aggregated[enParameter.NaPeakMaximumAmplitude].Add(e.ChannelID, e.NaPeak.MaximumAmplitude);
            Aggregated[enParameter.NaPeakMinimumAmplitude].Add(e.ChannelID, e.NaPeak.MinimumAmplitude);
            Aggregated[enParameter.NaPeakSlope].Add(e.ChannelID, e.NaPeak.Slope);
            Aggregated[enParameter.NaPeakSlopeAtAmplitude].Add(e.ChannelID, e.NaPeak.SlopeAtAmplitude);
            // Peak-to-peak is maximum minus minimum amplitude; for example, 80 and -40 give 120.
            Aggregated[enParameter.NaPeakToPeak].Add(e.ChannelID, e.NaPeak.MaximumAmplitude - e.NaPeak.MinimumAmplitude);
        }

        internal void OnNewQTInterval(object sender, ResultsChannelCardio.QTIntervalEventArgs e)
        {
            SetQTInterval(e.ChannelID, e.QTInterval);
        }

        internal void SetQTInterval(int channel, QTIntervalAve qtInterval)
        {
            // A null QT interval resets FPDuration and TAmplitude for the channel instead of
            // setting them; otherwise FPDuration takes the T time stamp.
            if (qtInterval == null)
            {
                Aggregated[enParameter.FPDuration].Reset(channel);
                Aggregated[enParameter.TAmplitude].Reset(channel);
                return;
            }

            Aggregated[enParameter.FPDuration].Set(channel, qtInterval.TTimeStamp);
            Aggregated[enParameter.TAmplitude].Set(channel, qtInterval.TAmplitude);
        }


        internal void OnNewRRInterval(object sender, ResultsChannelCardio.RRIntervalEventArgs e)
        {
            Aggregated[enParameter.RRInterval].Add(e.ChannelID, e.RRInterval);
        }



        internal void OnNewSpikeTimeStamps(object sender, ResultsChannelNeuro.TimeStampsEventArgs e)
        {
            double prev = 0;
            // SpikeCount is a running total: the previous value comes from RawMeans, or 0 if the
            // channel has none, and the batch size is added, so 30 earlier plus 20 new gives 50.
            if (Aggregated[enParameter.SpikeCount].RawMeans.ContainsKey(e.ChannelID))
            {
                prev = Aggregated[enParameter.SpikeCount].RawMeans[e.ChannelID];
            }

            Aggregated[enParameter.SpikeCount].Set(e.ChannelID, prev + e.TimeStamps.Count);
            // The rate uses the updated total, divided by this batch's Duration.
            SetSpikeRate(e.ChannelID, (int)prev + e.TimeStamps.Count, e.Duration);
            UpdatePercentageSpikesInBurst(e.ChannelID);
        }

        /// <summary>
        /// The rate is spikes per second: 50 spikes over 10,000,000 µs give 50 / 10 = 5. A zero
        /// duration leaves the previous rate in place.
        /// </summary>
        internal void SetSpikeRate(int channel, int count, long duration)
        {
            // duration unit is µs
            if (duration != 0) Aggregated[enParameter.SpikeRate].Set(channel, count/((double)duration/1E6));
        }

        void UpdatePercentageSpikesInBurst(int channel)
        {
            // Spikes in bursts are estimated as the channel's raw mean of spikes per burst times
            // its burst count; for example, 4 × 5 = 20 out of 80 spikes gives 25%.
            if (Aggregated[enParameter.SpikeCount].RawMeans.ContainsKey(channel) &&
                Aggregated[enParameter.BurstCount].RawMeans.ContainsKey(channel) &&
                Aggregated[enParameter.BurstSpikeCount].RawMeans.ContainsKey(channel) &&
                Aggregated[enParameter.SpikeCount].RawMeans[channel] > 0)
            {
                double spikes = Aggregated[enParameter.SpikeCount].RawMeans[channel];
                double spikesInBursts = Aggregated[enParameter.BurstSpikeCount].RawMeans[channel] * Aggregated[enParameter.BurstCount].RawMeans[channel];
                Aggregated[enParameter.BurstSpikePercentage].Set(channel, 100.0 * spikesInBursts / spikes);
                return;
            }

            // Important to delete wrongly calculated percentages after removing spikes from analysis!
            if (Aggregated[enParameter.SpikeCount].RawMeans.ContainsKey(channel) && 
                Aggregated[enParameter.SpikeCount].RawMeans[channel] > 0)
            {
                // Spikes without burst data yield 0%; with no spikes at all, the entry is removed.
                Aggregated[enParameter.BurstSpikePercentage].Set(channel, 0);
                return;
            }

            Aggregated[enParameter.BurstSpikePercentage].Remove(channel);
        }

        internal void OnNewSpikeBurst(object sender, ResultsChannelNeuro.BurstEventArgs e)
        {
            var address = e.ChannelID;
            // Burst statistics are added once per burst, while BurstCount is raised by one from
            // its previous value in RawMeans.
            Aggregated[enParameter.BurstSpikeCount].Add(address, e.Burst.SpikeCount);
            Aggregated[enParameter.BurstSpikeFrequency].Add(address, e.Burst.SpikeFrequency);
            Aggregated[enParameter.BurstDuration].Add(address, e.Burst.Duration);

            double prev = 0;
            if (Aggregated[enParameter.BurstCount].RawMeans.ContainsKey(address))
            {
                prev = Aggregated[enParameter.BurstCount].RawMeans[address];
            }
            Aggregated[enParameter.BurstCount].Set(address, prev + 1);
            UpdatePercentageSpikesInBurst(address);
        }

        internal void OnNewInterBurstInterval(object sender, ResultsChannelNeuro.InterBurstIntervalEventArgs e)
        {
            Aggregated[enParameter.InterBurstInterval].Add(e.ChannelID, e.InterBurstInterval);
        }

        internal void Clear()
        {
            // Old aggregates are unsubscribed before being dropped, and a fresh set is built as in
            // the constructor, so no discarded aggregate can still raise EvtMeanChanged through
            // this object.
            foreach (var ag in Aggregated.Values)
            {
                ag.EvtMeanChanged -= OnAggregateChanged;
            }
            Aggregated.Clear();
            foreach (enParameter p in Enum.GetValues(typeof(enParameter)))
            {
                var ag = new AggregatedResult<int, SegmentResultAddress>(Address, p);
                ag.EvtMeanChanged += OnAggregateChanged;
                Aggregated.Add(p, ag);
            }
        }

        internal void Remove(ChannelResultAddress address)
        {
            foreach (enParameter p in Enum.GetValues(typeof(enParameter)))
            {
                // Only the channel part of the address is used; parameters with no data for that
                // channel are skipped.
                if (Aggregated[p].RawMeans.ContainsKey(address.ChannelID))
                {
                    Aggregated[p].Remove(address.ChannelID);
                }
            }
        }


        internal void SetNaPeaks(int channel, List<NaPeak> peaks)
        {
            // Replaces the channel's values with the given lists; ResultsWellCardio.SetNaPeaks
            // passes empty lists here for selected channels.
            Aggregated[enParameter.NaPeakMaximumAmplitude].Set(channel, peaks.Select(y => (double)y.MaximumAmplitude).ToList());
            Aggregated[enParameter.NaPeakMinimumAmplitude].Set(channel, peaks.Select(y => (double)y.MinimumAmplitude).ToList());
            Aggregated[enParameter.NaPeakSlope].Set(channel, peaks.Select(y => (double)y.Slope).ToList());
            Aggregated[enParameter.NaPeakSlopeAtAmplitude].Set(channel, peaks.Select(y => (double)y.SlopeAtAmplitude).ToList());
            Aggregated[enParameter.NaPeakToPeak].Set(channel, peaks.Select(y => (double)y.MaximumAmplitude - (double)y.MinimumAmplitude).ToList());
        }

        internal void SetRRIntervals(int channel, List<long> rrIntervals)
        {
            Aggregated[enParameter.RRInterval].Set(channel, rrIntervals.Select(y => (double)y).ToList());
        }

        internal void SetSpikeCount(int channel, int count)
        {
            // Replaces the running spike total built by OnNewSpikeTimeStamps and recomputes the
            // burst percentage.
            Aggregated[enParameter.SpikeCount].Set(channel, count);
            UpdatePercentageSpikesInBurst(channel);
        }

        internal void SetSpikeBursts(int channel, List<Burst> bursts)
        {
            // BurstCount becomes the list size, replacing any running count from OnNewSpikeBurst;
            // an empty list gives 0 bursts.
            Aggregated[enParameter.BurstCount].Set(channel, bursts.Count);
            Aggregated[enParameter.BurstDuration].Set(channel, bursts.Select(y => Convert.ToDouble(y.Duration)).ToList());
            Aggregated[enParameter.BurstSpikeCount].Set(channel, bursts.Select(y => Convert.ToDouble(y.SpikeCount)).ToList());
            Aggregated[enParameter.BurstSpikeFrequency].Set(channel, bursts.Select(y => Convert.ToDouble(y.SpikeFrequency)).ToList());
            UpdatePercentageSpikesInBurst(channel);
        }

        internal void SetInterburstIntervals(int channel, List<long> ibis)
        {
            Aggregated[enParameter.InterBurstInterval].Set(channel, ibis.Select(y => Convert.ToDouble(y)).ToList());
        }
    }
    #endregion // SegmentResultAggregator
}
