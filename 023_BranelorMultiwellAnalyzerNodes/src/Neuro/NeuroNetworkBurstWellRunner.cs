/*
 * Finds network bursts for one well by feeding each segment's per-channel spike bursts into a
 * NetworkBurstDetectorAlgorithm and storing whatever it reports. Run walks every dose that holds
 * the well and every segment in it. For each segment it sets currentAddress, empties that
 * segment's network-burst list, resets the detector and calls Detect. The detector reports back
 * through two events. One asks for spike counts, which are answered from the stored spike
 * timestamps. The other delivers a finished burst, which is added to the results. Both handlers
 * read currentAddress, so it must point at the segment being detected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using static Branelor.NeuroTools.NetworkBurstDetectorAlgorithm;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
    internal class NeuroNetworkBurstWellRunner : BaseInstrumentWellRunner
    {
        #region Fields
        readonly NetworkBurstDetectorAlgorithm detector;
        /// <summary>
        /// Result address of the segment under detection; Run updates it before each Detect call so
        /// both event handlers read and write that segment.
        /// </summary>
        SegmentResultAddress currentAddress;
        #endregion

        public NeuroNetworkBurstWellRunner(
            ResultsCompound results,
            NetworkBurstDetectorAnalysisSettings settings,
            WellIdentifier well,
            List<int> channels) : base(results, settings, well, channels)
        {
            // The handlers are attached once here, and the detector object is reused for every
            // dose and segment of this well.
            detector = new NetworkBurstDetectorAlgorithm(well.ID);
            detector.EvtNetworkBurstDetected += OnNetworkBurstDetected;
            detector.EvtRequestSpikeCount += OnRequestSpikeCount;
            UpdateDetectorSettings(settings);
        }

        void UpdateDetectorSettings(NetworkBurstDetectorAlgorithmSettings settings)
        {
            detector.MinChannelsActive = settings.MinChannelsActive;
            detector.MinSimultaneousChannels = settings.MinSimultaneousChannels;
            detector.SpikeCountMode = settings.SpikeCountMode;
        }

        void OnRequestSpikeCount(object sender, SpikeCountRequestEventArgs e)
        {
            // In ParticipatingOnly mode only spikes of the channels that are bursting in each
            // sub-interval count, while TotalRange counts every spike on every channel of the well
            // in [From, To].
            switch (e.SpikeCountMode)
            {
                case enSpikeCountMode.ParticipatingOnly:
                    int spikeCountPart = GetSpikeCountInNetworkBurstParticipatingOnly(e.From, e.To, e.Participating);
                    // The well's channel count is handed back together with the spike count.
                    e.SetSpikeCountCallback(spikeCountPart, channels.Count);
                    break;
                case enSpikeCountMode.TotalRange:
                    int spikeCount = GetSpikeCountInNetworkBurstTotalRange(e.From, e.To);
                    e.SetSpikeCountCallback(spikeCount, channels.Count);
                    break;
                case enSpikeCountMode.None:
                    // With None the callback is never invoked, so the detector gets no count for
                    // this burst.
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        int GetSpikeCountInNetworkBurstTotalRange(long from, long to)
        {
            int count = 0;
            foreach (int channel in channels)
            {
                // Adds the number of timestamps returned for each channel over the burst range.
                count += results.GetSpikeTimeStamps(currentAddress.Dose, currentAddress.WellID, channel, from, to, true).Count;
            }
            return count;
        }

        /// <summary>
        /// Needs at least one activity entry, because activities[0] is read unconditionally, and
        /// every channel named in BurstingChannels must be one of this runner's channels, or the
        /// dictionary lookup throws.
        /// </summary>
        int GetSpikeCountInNetworkBurstParticipatingOnly(long from, long to, List<ChannelBurstActivity> activities)
        {
            Dictionary<int, List<long>> spikes = new Dictionary<int, List<long>>();
            foreach (int channel in channels)
            {
                spikes.Add(channel,
                    results.GetSpikeTimeStamps(currentAddress.Dose, currentAddress.WellID, channel, from, to, true)
                );
            }

            int count = 0;
            // Consecutive entries form half-open intervals [start, next), and only start's
            // bursting channels are counted in each. For example, activities at 100 {1,2}, 150 {2}
            // and 200 {} count channels 1 and 2 in [100,150) and channel 2 in [150,200). The last
            // entry's channels add nothing.
            ChannelBurstActivity activityStart = activities[0];
            foreach (ChannelBurstActivity activityEnd in activities.Skip(1))
            {
                foreach (int ch in activityStart.BurstingChannels)
                {
                    // The upper bound is exclusive, so a spike exactly on a boundary is counted in
                    // just one interval.
                    count += spikes[ch].Count(x => x >= activityStart.Timestamp && x < activityEnd.Timestamp);
                }
                activityStart = activityEnd;
            }

            return count;
        }

        void OnNetworkBurstDetected(object sender, NetworkBurstEventArgs e)
        {
            // The burst is attached to whichever segment currentAddress names at the moment the
            // event fires.
            results.AddNetworkBurst(currentAddress, e.NetworkBurst, false);
        }

        public override void Run(CancellationToken token)
        {
            // Cancellation is checked only between doses, so a dose that has already started
            // finishes all its segments.
            foreach (string dose in results.Doses.Keys)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                if (results.Contains(dose, well))
                {
                    foreach (ResultsSegment segment in results.Doses[dose].Wells[well].Segments.Values)
                    {
                        currentAddress = segment.GetResultAddress();
                        // Each segment starts from an empty list, and OnNetworkBurstDetected adds
                        // every burst found in this pass to it.
                        results.SetNetworkBursts(currentAddress, new List<NetworkBurst>());

                        detector.Reset();               // Necessary for multiple calculations with same instance of NetworkBurstDetector
                        Dictionary<int, List<Burst>> channelBursts = new Dictionary<int, List<Burst>>();
                        foreach (int channel in channels)
                        {
                            // Each channel of this runner must exist in the segment, or the lookup
                            // throws.
                            channelBursts.Add(channel, results.GetSpikeBursts(segment.Channels[channel].GetResultAddress()));
                        }

                        detector.Detect(channelBursts);
                    }
                }
            }
        }
    }
}
