/*
 * Decides per channel whether it passes the neuro activity thresholds, using either the spike rate
 * or the mean spike amplitude. SetSelectionCriteria registers only the criteria whose Use flag is
 * set, pairing each with one of the static test methods. GetCriterionValue gives the configured
 * minimum for a criterion, scaling the amplitude threshold by ConversionFactor. Each test builds a
 * SelectionCriterionResult from the channel's spike data and marks the channel active when its raw
 * value reaches that threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
    public class NeuroOfflineChannelSelectionAlgorithm : BaseOfflineChannelSelectionAlgorithm
    {
        #region Properties

        public bool UseMinSpikesPerMinute { get; set; }
        public int MinSpikesPerMinute { get; set; }
        public bool UseMinSpikeAmplitude { get; set; }
        public long MinSpikeAmplitude { get; set; }

        #endregion

        public NeuroOfflineChannelSelectionAlgorithm(ResultsCompound results, WellIdentifier well, DilutionSeries series) :
            base(results, well, series) {}
        
        protected override void SetSelectionCriteria()
        {
            // The dictionary is rebuilt from scratch, so a criterion whose Use flag was turned off
            // is dropped.
            SelectionCriteria.Clear();

            if (UseMinSpikesPerMinute)
            {
                SelectionCriteria.Add(BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.MinSpikesPerMinute, MinSpikesPerMinuteCriterion);
            }
            if (UseMinSpikeAmplitude)
            {
                SelectionCriteria.Add(BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.MinSpikeAmplitude, MinSpikeAmplitudeCriterion);
            }
        }

        protected override double GetCriterionValue(BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion criterion)
        {
            switch (criterion)
            {
                case BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.MinSpikesPerMinute: return MinSpikesPerMinute;
                case BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.MinSpikeAmplitude:
                    // Only the amplitude threshold is divided by ConversionFactor; the
                    // spikes-per-minute threshold is returned unscaled.
                    return MinSpikeAmplitude / ConversionFactor;
                default:
                    throw new ArgumentOutOfRangeException(nameof(criterion), criterion, null);
            }
        }

        public static SelectionCriterionResult MinSpikesPerMinuteCriterion(ResultsWell well, ResultsChannel results,
            double minSpikesPerMinute)
        {
            // The cast throws if the channel is not a ResultsChannelNeuro.
            List<long> spikeTimestamps = ((ResultsChannelNeuro) results).GetSpikeTimeStamps();

            SelectionCriterionResult algorithmResult = new SelectionCriterionResult()
            {
                ChannelID = results.ID,
                SegmentID = results.ParentSegment.ID,
                Criterion = BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.MinSpikesPerMinute,
                IsFlag = false,
                Maximize = true,
                RawResult = spikeTimestamps.Count / (well.DoseTimeRange.Duration * 1e-6 / 60.0),
            };
            // A channel exactly at the threshold counts as active.
            algorithmResult.IsActive = algorithmResult.RawResult >= minSpikesPerMinute;
            return algorithmResult;
        }

        public static SelectionCriterionResult MinSpikeAmplitudeCriterion(ResultsWell well, ResultsChannel results,
            double minSpikeAmplitude)
        {
            // The cast throws if the channel is not a ResultsChannelNeuro.
            List<Spike> spikeCutouts = ((ResultsChannelNeuro) results).GetSpikeCutouts();

            SelectionCriterionResult algorithmResult = new SelectionCriterionResult
            {
                ChannelID = results.ID,
                SegmentID = results.ParentSegment.ID,
                Criterion = BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.MinSpikeAmplitude,
                IsFlag = false,
                Maximize = true
            };

            // Average() throws on an empty sequence, so a channel with no spike cutouts gets a raw
            // value of 0 and is marked inactive instead.
            if (spikeCutouts.Count > 0)
            {
                // Each spike's amplitude is peak to peak, the cutout's maximum minus its minimum.
                // For example, a cutout spanning -40 to 25 gives 65.
                IEnumerable<int> amplitudes = spikeCutouts.Select(x => x.Cutout.Max() - x.Cutout.Min());
                algorithmResult.RawResult = amplitudes.Average();
                algorithmResult.IsActive = algorithmResult.RawResult >= minSpikeAmplitude;
            }
            else
            {
                algorithmResult.RawResult = 0;
                algorithmResult.IsActive = false;
            }

            return algorithmResult;
        }
    }
}
