/*
 * Collects dose-response results for one compound and dose, keeping one DoseResponseResult per
 * enParameter value in a shared dictionary. Cardio and neuro event handlers feed values in as they
 * arrive, either appending them or raising a running count per well and channel. The matching Set
 * methods replace a channel's or well's values with a full list instead. Spike, burst and
 * network-burst handlers then recompute the burst-percentage parameters from the stored means, so
 * those updates must run after the counts they read are written. Merge, Remove, Clear and
 * RenameDose act on every parameter at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;

using Branelor.CardioTools;
using Branelor.Multiwell.Cardio;

namespace Branelor.Multiwell.Results
{
    /// <summary>
    /// Well-level values, such as conduction velocity and network-burst metrics, are stored under
    /// channel -1, while the active-channel count uses channel 0.
    /// </summary>
    public class ResultAggregator
    {
        /// <summary>
        /// Every enParameter value gets an entry up front, so the dictionary lookups in the
        /// handlers below never miss a key.
        /// </summary>
        internal ResultAggregator(int compoundID, string dose)
        {
            Aggregated = new Dictionary<enParameter, DoseResponseResult>();
            Dose = dose;
            CompoundID = compoundID;
            foreach (var x in (enParameter[])Enum.GetValues(typeof(enParameter)))
                Aggregated.Add(x, new DoseResponseResult( compoundID, dose));
        }

        #region Event handlers

        internal void OnNewNaPeak(object sender, ResultsChannelCardio.NaPeakEventArgs e)
        {
            // Each peak contributes one value to each of five amplitude and slope parameters for
            // its well and channel.
            Aggregated[enParameter.NaPeakMaximumAmplitude].Add(e.WellID, e.ChannelID, (double)e.NaPeak.MaximumAmplitude);
            Aggregated[enParameter.NaPeakMinimumAmplitude].Add(e.WellID, e.ChannelID, (double)e.NaPeak.MinimumAmplitude);
            Aggregated[enParameter.NaPeakSlope].Add(e.WellID, e.ChannelID, (double)e.NaPeak.Slope);
            Aggregated[enParameter.NaPeakSlopeAtAmplitude].Add(e.WellID, e.ChannelID, (double)e.NaPeak.SlopeAtAmplitude);
            // Peak-to-peak is maximum minus minimum; for a maximum of 120 and a minimum of -80,
            // the stored value is 200.
            Aggregated[enParameter.NaPeakToPeak].Add(e.WellID, e.ChannelID, (double)e.NaPeak.MaximumAmplitude - (double)e.NaPeak.MinimumAmplitude);
        }

        internal void OnNewQTInterval(object sender, ResultsChannelCardio.QTIntervalEventArgs e)
        {
            // Goes through SetQTInterval, so each event replaces the channel's FPDuration and
            // TAmplitude values instead of appending to them.
            SetQTInterval(e.WellID, e.ChannelID, e.QTInterval);
        }

        internal void OnNewNaPeak2D(object sender, ResultsWellCardio.NaPeak2DEventArgs e)
        {
            // NaN velocities are skipped so they never enter the well's values.
            if (!double.IsNaN(e.NaPeak2D.ConductionVelocityInCmPerSec))
                Aggregated[enParameter.ConductionVelocity].Add(e.WellID, -1, e.NaPeak2D.ConductionVelocityInCmPerSec);
        }

        internal void OnNewRRInterval(object sender, ResultsChannelCardio.RRIntervalEventArgs e)
        {
            Aggregated[enParameter.RRInterval].Add(e.WellID, e.ChannelID, e.RRInterval);
        }

        internal void OnNewSpikeTimeStamps(object sender, ResultsChannelNeuro.TimeStampsEventArgs e)
        {
            // The channel's stored SpikeCount mean is read back as the running total so far, and
            // stays 0 the first time a well or channel is seen.
            double timeStampsCount = 0;

            if (Aggregated[enParameter.SpikeCount].RawChannelMeans.ContainsKey(e.WellID) &&
                Aggregated[enParameter.SpikeCount].RawChannelMeans[e.WellID].ContainsKey(e.ChannelID))
                timeStampsCount = Aggregated[enParameter.SpikeCount].RawChannelMeans[e.WellID][e.ChannelID];

            // The total is stored as a one-element list, so the next event reads it back through
            // RawChannelMeans and adds to it.
            Aggregated[enParameter.SpikeCount].Set(e.WellID, e.ChannelID, 
                new List<double> { timeStampsCount + e.TimeStamps.Count });

            // The spike rate uses the accumulated total, not just this event's time stamps.
            SetSpikeRate(e.WellID, e.ChannelID, (int)timeStampsCount + e.TimeStamps.Count, e.Duration);
            
            // Runs after SpikeCount is updated, so the burst percentage uses the new total.
            UpdatePercentageSpikesInBurst(e.WellID, e.ChannelID);
        }

        internal void OnNewSpikeBurst(object sender, ResultsChannelNeuro.BurstEventArgs e)
        {
            var wellID = e.WellID;
            var channelID = e.ChannelID;

            // Per-burst metrics are appended, while BurstCount below is kept as a single running
            // total.
            Aggregated[enParameter.BurstSpikeCount].Add(wellID, channelID, (double)e.Burst.SpikeCount);
            Aggregated[enParameter.BurstSpikeFrequency].Add(wellID, channelID, (double)e.Burst.SpikeFrequency);
            Aggregated[enParameter.BurstDuration].Add(wellID, channelID, (double)e.Burst.Duration);

            // Same read-back pattern as the spike count: the current channel mean is taken as the
            // number of bursts seen so far.
            double totalBursts = 0;
            if (Aggregated[enParameter.BurstCount].RawChannelMeans.ContainsKey(wellID) &&
                Aggregated[enParameter.BurstCount].RawChannelMeans[wellID].ContainsKey(channelID))
                totalBursts = Aggregated[enParameter.BurstCount].RawChannelMeans[wellID][channelID];

            Aggregated[enParameter.BurstCount].Set(wellID, channelID, new List<double> { totalBursts + 1 });

            // update percentage spikes in burst
            UpdatePercentageSpikesInBurst(wellID, channelID);
        }


        /// <summary>
        /// Each interval is appended as one more value for the channel.
        /// </summary>
        internal void OnNewInterBurstInterval(object sender, ResultsChannelNeuro.InterBurstIntervalEventArgs e)
        {
            Aggregated[enParameter.InterBurstInterval].Add(e.WellID, e.ChannelID, (double)e.InterBurstInterval);
        }

        public void OnNewMinMax(object sender, ResultsWellCardio.MinMaxEventArgs e)
        {
            // Replaces the well's MinMaxDifference value through SetMinMax.
            SetMinMax(e.WellID, e.MinMax);
        }

        internal void OnNewNetworkBurst(object sender, ResultsWellNeuro.NetworkBurstEventArgs e)
        {
            var wellID = e.WellID;

            // The network-burst count is stored per well, so the first channel mean found for the
            // well is taken as the running total.
            double totalBursts = 0;
            if (Aggregated[enParameter.NetworkBurstCount].RawChannelMeans.ContainsKey(wellID) &&
                Aggregated[enParameter.NetworkBurstCount].RawChannelMeans[wellID].Count > 0)
                totalBursts = Aggregated[enParameter.NetworkBurstCount].RawChannelMeans[wellID].First().Value;

            // SetWell replaces the well's count with the incremented total.
            Aggregated[enParameter.NetworkBurstCount].SetWell(wellID, new List<double> {  totalBursts + 1 });

            Aggregated[enParameter.NetworkBurstDuration].Add(wellID, -1, (double)e.NetworkBurst.Duration);
            Aggregated[enParameter.NetworkBurstSpikeCount].Add(wellID, -1, (double)e.NetworkBurst.SpikeCount);
            Aggregated[enParameter.NetworkBurstSpikeFrequency].Add(wellID, -1, (double)e.NetworkBurst.SpikeFrequency);

            // update percentage spikes in network burst
            UpdatePercentageSpikesInNetworkBurst(wellID, e.TotalWellSpikeCount);
        }

        internal void OnNewInterNetworkBurstInterval(object sender, ResultsWellNeuro.InterNetworkBurstIntervalEventArgs e)
        {
            // Network intervals are well-level values, appended under channel -1.
            Aggregated[enParameter.InterNetworkBurstInterval].Add(e.WellID, -1, (double)e.Interval);
        }

        /// <summary>
        /// Copies every well found in the other aggregator's RawWellMeans into this one,
        /// overwriting any data this aggregator already holds for that well; wells only present
        /// here are left as they are.
        /// </summary>
        internal void Merge(ResultAggregator agg)
        {
            foreach (var x in (enParameter[])Enum.GetValues(typeof(enParameter)))
            {
                foreach (var kv in agg.Aggregated[x].RawWellMeans)
                {
                    // Baselines and normalized means are copied only when the source has them, so
                    // an existing entry here stays in place otherwise.
                    if (agg.Aggregated[x].HasBaseLine(kv.Key))
                        Aggregated[x].SetBaseLine(kv.Key, agg.Aggregated[x].GetBaseLine(kv.Key));
                    // Assumes the source has channel results, channel means and well results for
                    // every well listed in its RawWellMeans.
                    Aggregated[x].RawChannelResults[kv.Key] = agg.Aggregated[x].RawChannelResults[kv.Key];
                    Aggregated[x].RawChannelMeans[kv.Key] = agg.Aggregated[x].RawChannelMeans[kv.Key];
                    Aggregated[x].RawWellMeans[kv.Key] = agg.Aggregated[x].RawWellMeans[kv.Key];
                    Aggregated[x].RawWellResults[kv.Key] = agg.Aggregated[x].RawWellResults[kv.Key];
                    if (agg.Aggregated[x].NormalizedWellMeans.ContainsKey(kv.Key))
                        Aggregated[x].NormalizedWellMeans[kv.Key] = agg.Aggregated[x].NormalizedWellMeans[kv.Key];
                }
            }
        }

        /// <summary>
        /// Rebuilds a fresh result per parameter using the current CompoundID and Dose, so a dose
        /// set by RenameDose survives clearing.
        /// </summary>
        internal void Clear()
        {
            Aggregated.Clear();
            foreach (var x in (enParameter[])Enum.GetValues(typeof(enParameter)))
                Aggregated.Add(x, new DoseResponseResult(CompoundID, Dose));
        }

        internal void Remove(WellIdentifier wellID)
        {
            foreach (var x in (enParameter[])Enum.GetValues(typeof(enParameter)))
            {
                // Wells are removed only from parameters that hold a well mean for them.
                if (Aggregated[x].RawWellMeans.ContainsKey(wellID))
                    Aggregated[x].RemoveWell(wellID);
            }
        }

        /// <summary>
        /// Recomputes the five peak parameters from the channel's full peak list, replacing
        /// whatever the NaPeak events had appended.
        /// </summary>
        internal void SetNaPeaks(WellIdentifier wellID, int channel, List<NaPeak> peaks)
        {
            Aggregated[enParameter.NaPeakMaximumAmplitude].RecomputeChannel(wellID, channel, peaks.Select(y => (double)y.MaximumAmplitude).ToList());
            Aggregated[enParameter.NaPeakMinimumAmplitude].RecomputeChannel(wellID, channel, peaks.Select(y => (double)y.MinimumAmplitude).ToList());
            Aggregated[enParameter.NaPeakSlope].RecomputeChannel(wellID, channel, peaks.Select(y => (double)y.Slope).ToList());
            Aggregated[enParameter.NaPeakSlopeAtAmplitude].RecomputeChannel(wellID, channel, peaks.Select(y => (double)y.SlopeAtAmplitude).ToList());
            Aggregated[enParameter.NaPeakToPeak].RecomputeChannel(wellID, channel, peaks.Select(y => (double)y.MaximumAmplitude - (double)y.MinimumAmplitude).ToList());
        }

        internal void SetRRIntervals(WellIdentifier wellID, int channel, List<long> rrIntervals)
        {
            Aggregated[enParameter.RRInterval].RecomputeChannel(wellID, channel, rrIntervals.Select(y => (double)y).ToList());
        }

        /// <summary>
        /// A null interval clears the channel's FPDuration and TAmplitude by recomputing them from
        /// empty lists; FPDuration takes the T time stamp.
        /// </summary>
        internal void SetQTInterval(WellIdentifier wellID, int channel, QTIntervalAve qtInterval)
        {
            if (qtInterval == null)
            {
                Aggregated[enParameter.FPDuration].RecomputeChannel(wellID, channel, new List<double>());
                Aggregated[enParameter.TAmplitude].RecomputeChannel(wellID, channel, new List<double>());
            }
            else
            {
                Aggregated[enParameter.FPDuration].RecomputeChannel(wellID, channel, new List<double>() { (double)qtInterval.TTimeStamp });
                Aggregated[enParameter.TAmplitude].RecomputeChannel(wellID, channel, new List<double>() { (double)qtInterval.TAmplitude });
            }
        }

        /// <summary>
        /// Replaces the well's conduction velocities with the non-NaN values from the list, which
        /// may leave the well with an empty list.
        /// </summary>
        internal void SetNaPeaks2D(WellIdentifier wellID, List<NaPeak2DWithVelocity> naPeaks2D)
        {
            Aggregated[enParameter.ConductionVelocity].SetWell(wellID,
                naPeaks2D.Select(x => x.ConductionVelocityInCmPerSec).Where(x => !double.IsNaN(x)).ToList());
        }

        /// <summary>
        /// Replaces the running total with an exact count, then refreshes the burst percentage from
        /// it.
        /// </summary>
        internal void SetSpikeCount(WellIdentifier wellID, int channel, int count)
        {
            Aggregated[enParameter.SpikeCount].RecomputeChannel(wellID, channel, new List<double>() {(double) count});

            UpdatePercentageSpikesInBurst(wellID, channel);
        }

        /// <summary>
        /// If the duration is zero, nothing is set and any earlier rate for the channel is kept.
        /// </summary>
        internal void SetSpikeRate(WellIdentifier wellID, int channel, int count, long duration)
        {
            var spikeRate = new List<double>();
            if (duration != 0)
            {
                // The duration is divided by 1,000,000 and treated as seconds; 500 spikes over
                // 10,000,000 gives 10 seconds and a rate of 50.
                var durationInSeconds = duration / 1000000.0;
                spikeRate.Add(count / durationInSeconds);
                Aggregated[enParameter.SpikeRate].Set(wellID, channel, spikeRate);
            }
        }

        internal void SetSpikeBursts(WellIdentifier wellID, int channel, List<Burst> bursts)
        {
            // BurstCount is stored as a one-element list holding the number of bursts, matching
            // the running-total form used by OnNewSpikeBurst.
            Aggregated[enParameter.BurstCount].RecomputeChannel(wellID, channel, new List<double>() {(double) bursts.Count});
            Aggregated[enParameter.BurstDuration].RecomputeChannel(wellID, channel, bursts.Select(y => (double)y.Duration).ToList());
            Aggregated[enParameter.BurstSpikeCount].RecomputeChannel(wellID, channel, bursts.Select(y => (double)y.SpikeCount).ToList());
            Aggregated[enParameter.BurstSpikeFrequency].RecomputeChannel(wellID, channel, bursts.Select(y => (double)y.SpikeFrequency).ToList());

            UpdatePercentageSpikesInBurst(wellID, channel);
        }

        /// <summary>
        /// Does nothing until the SpikeCount, BurstCount and BurstSpikeCount parameters all hold a
        /// mean for this well and channel.
        /// </summary>
        private void UpdatePercentageSpikesInBurst(WellIdentifier wellID, int channel)
        {
            if (Aggregated[enParameter.SpikeCount].RawChannelMeans.ContainsKey(wellID) &&
                Aggregated[enParameter.BurstCount].RawChannelMeans.ContainsKey(wellID) &&
                Aggregated[enParameter.BurstSpikeCount].RawChannelMeans.ContainsKey(wellID) &&
                 Aggregated[enParameter.SpikeCount].RawChannelMeans[wellID].ContainsKey(channel) &&
                Aggregated[enParameter.BurstCount].RawChannelMeans[wellID].ContainsKey(channel) &&
                Aggregated[enParameter.BurstSpikeCount].RawChannelMeans[wellID].ContainsKey(channel))
            {
                var totalSpikeCount = Aggregated[enParameter.SpikeCount].RawChannelMeans[wellID][channel];
                // The total number of spikes in bursts is the mean spikes per burst times the
                // burst count; 10 spikes per burst over 5 bursts gives 50.
                var burstSpikeCount = Aggregated[enParameter.BurstSpikeCount].RawChannelMeans[wellID][channel] * Aggregated[enParameter.BurstCount].RawChannelMeans[wellID][channel];

                // With 50 burst spikes out of 200 spikes in total, the stored percentage is 25.
                Aggregated[enParameter.BurstSpikePercentage].Set(wellID, channel, 
                    new List<double> { 100.0 * (double)burstSpikeCount / totalSpikeCount });
            }
        }

        /// <summary>
        /// Replaces the channel's inter-burst intervals with the full list.
        /// </summary>
        internal void SetInterburstIntervals(WellIdentifier wellID, int channel, List<long> ibis)
        {
            Aggregated[enParameter.InterBurstInterval].RecomputeChannel(wellID, channel, ibis.Select(y => (double)y).ToList());
        }

        internal void SetMinMax(WellIdentifier wellID, MinMax minMax)
        {
            // A null MinMax leaves the well with an empty list instead of a difference value.
            if (minMax != null)
                Aggregated[enParameter.MinMaxDifference].SetWell(wellID, new List<double> { (double)minMax.Difference });
            else
                Aggregated[enParameter.MinMaxDifference].SetWell(wellID, new List<double>());
        }

        /// <summary>
        /// Replaces the well's network-burst count and per-burst metrics with values from the full
        /// list, then recomputes the percentage from the given total.
        /// </summary>
        internal void SetNetworkBursts(WellIdentifier wellID, List<NetworkBurst> bursts, int totalSpikeCount)
        {
            Aggregated[enParameter.NetworkBurstCount].SetWell(wellID, new List<double>() { (double)bursts.Count });
            Aggregated[enParameter.NetworkBurstDuration].SetWell(wellID, bursts.Select(y => (double)y.Duration).ToList());
            Aggregated[enParameter.NetworkBurstSpikeCount].SetWell(wellID, bursts.Select(y => (double)y.SpikeCount).ToList());
            Aggregated[enParameter.NetworkBurstSpikeFrequency].SetWell(wellID, bursts.Select(y => (double)y.SpikeFrequency).ToList());

            UpdatePercentageSpikesInNetworkBurst(wellID, totalSpikeCount);
        }

        /// <summary>
        /// Runs only when both the network-burst spike count and the network-burst count have a
        /// mean for the well.
        /// </summary>
        private void UpdatePercentageSpikesInNetworkBurst(WellIdentifier wellID, int totalSpikeCount)
        {
            if (Aggregated[enParameter.NetworkBurstSpikeCount].RawWellMeans.ContainsKey(wellID) &&
                Aggregated[enParameter.NetworkBurstCount].RawWellMeans.ContainsKey(wellID))
            {
                // Mean spikes per network burst times the burst count; 40 × 3 gives 120, and with
                // 600 total spikes the percentage is 20.
                var networkBurstSpikeCount = Aggregated[enParameter.NetworkBurstSpikeCount].RawWellMeans[wellID] * Aggregated[enParameter.NetworkBurstCount].RawWellMeans[wellID];

                // A total spike count of zero or less stores 0 instead of dividing.
                if (totalSpikeCount > 0)
                    Aggregated[enParameter.NetworkBurstSpikePercentage].SetWell(wellID,
                        new List<double>() { 100.0 * (double)networkBurstSpikeCount / totalSpikeCount });
                else
                    Aggregated[enParameter.NetworkBurstSpikePercentage].SetWell(wellID, new List<double>() { 0 });
            }
        }

        internal void SetInterNetworkBurstIntervals(WellIdentifier wellID, List<long> ibis)
        {
            Aggregated[enParameter.InterNetworkBurstInterval].SetWell(wellID, ibis.Select(y => (double)y).ToList());
        }

        /// <summary>
        /// Keeps Dose and every result's DoseString in step.
        /// </summary>
        internal void RenameDose(string newDose)
        {
            Dose = newDose;
            foreach (var x in (enParameter[])Enum.GetValues(typeof(enParameter)))
                Aggregated[x].DoseString = newDose;
        }

        internal void SetActiveChannelsCountForWell(WellIdentifier wellID, int count)
        {
            // The active-channel count is a single value per well, stored under channel 0.
            Aggregated[enParameter.ActiveChannels].Set(wellID, 0, new List<double>() { (double)count});
        }

        #endregion

        #region Properties

        /// <summary>
        /// Keyed by enParameter, with one entry per enum value, created in the constructor and
        /// again in Clear.
        /// </summary>
        internal Dictionary<enParameter, DoseResponseResult> Aggregated { get; private set; }
        public string Dose { get; private set; }
        public int CompoundID { get; private set; }

        #endregion
    }
}
