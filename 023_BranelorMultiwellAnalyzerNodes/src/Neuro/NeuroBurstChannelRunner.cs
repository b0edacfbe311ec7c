/*
 * Finds spike bursts for one channel of one well, segment by segment, across every dose in the
 * results. For each segment it points currentAddress at the channel's result slot and empties the
 * burst list there. It then resets the detector and feeds it the stored spike timestamps. Bursts
 * the detector reports through EvtBurstEnd are appended at whatever address currentAddress holds
 * at that moment.
 */
using System.Collections.Generic;
using System.Threading;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
    internal class NeuroBurstChannelRunner : BaseInstrumentChannelRunner
    {
        private BurstDetectorAlgorithm burstDetector;
        /// <summary>
        /// Shared between Run and OnBurstEnd: it must name the segment being fed before any
        /// timestamps reach the detector, or bursts would be filed under the previous segment.
        /// </summary>
        private ChannelResultAddress currentAddress;

        public NeuroBurstChannelRunner(ResultsCompound results, 
            BurstDetectorAnalysisSettings settings, WellIdentifier well, int chID) : base(results, settings, well, chID)
        {
            burstDetector = new BurstDetectorAlgorithm(chID);
            burstDetector.EvtBurstEnd += OnBurstEnd;
            UpdateDetectorSettings(settings);
        }

        /// <summary>
        /// Detector criteria are only assigned here, and this is called only from the constructor.
        /// </summary>
        private void UpdateDetectorSettings(BurstDetectorAlgorithmSettings settings)
        {
            burstDetector.MaxIntervalEnd = settings.MaxIntervalEnd;
            burstDetector.MaxIntervalStart = settings.MaxIntervalStart;
            burstDetector.MinDuration = settings.MinDuration;
            burstDetector.MinIntervalBetween = settings.MinIntervalBetween;
            burstDetector.MinSpikeCount = settings.MinSpikeCount;
        }

        private void OnBurstEnd(object sender, BurstDetectorAlgorithm.BurstEventArgs e)
        {
            results.AddSpikeBurst(currentAddress, e.Burst, false);
        }

        public override void Run(CancellationToken token)
        {
            // Cancellation is only checked between doses, so a dose that has started finishes all
            // of its segments.
            foreach (string doseLabel in results.Doses.Keys)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                if (results.Contains(doseLabel, well))
                {
                    foreach (ResultsSegment segment in results.Doses[doseLabel].Wells[well].Segments.Values)
                    {
                        currentAddress = segment.Channels[channelID].GetResultAddress();
                        // The burst list is replaced with an empty one before detection, so bursts
                        // raised for this segment are appended to a fresh list.
                        results.SetSpikeBursts(currentAddress, new List<Burst>());

                        burstDetector.Reset();

                        var timestamps = results.GetSpikeTimeStamps(currentAddress);

                        burstDetector.AddTimestamps(timestamps);
                        if (results.Contains(doseLabel, well))
                        {
                            // The end of the dose's time range, not the segment's range, is passed
                            // as the current time before Flush.
                            burstDetector.SetCurrentTimestamp(results.Doses[doseLabel].Wells[well].DoseTimeRange.To);
                        }
                        burstDetector.Flush();
                    }
                }
            }
        }
    }
}
