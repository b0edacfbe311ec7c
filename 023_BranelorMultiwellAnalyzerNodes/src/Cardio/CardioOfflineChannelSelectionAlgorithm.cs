/*
 * Cardio-specific offline channel selection. SetSelectionCriteria registers one criterion function
 * for each enabled option (beat rate, Na peak amplitude, T detection) in the base class's
 * SelectionCriteria map, and GetCriterionValue supplies each criterion's threshold. Each static
 * criterion casts the channel to cardio results, computes a raw value, and sets IsActive against
 * the threshold. It also tags the result with the channel and segment IDs and marks whether larger
 * values are better.
 */
using System;
using System.Linq;

using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
	public class CardioOfflineChannelSelectionAlgorithm : BaseOfflineChannelSelectionAlgorithm
	{
		#region Properties

		public bool UseMinBeatsPerMinute { get; set; }
		public int MinBeatsPerMinute { get; set; }

		public bool UseMinNaPeakAmplitude { get; set; }
		public long MinNaPeakAmplitude { get; set; }

		public bool UseHasTDetection { get; set; }

		#endregion

		#region CTOR

		public CardioOfflineChannelSelectionAlgorithm(ResultsCompound results, WellIdentifier well, DilutionSeries series)
			: base(results, well, series)
		{
		}

		#endregion

		protected override void SetSelectionCriteria()
		{
			// Cleared first so that each call rebuilds the map from the current Use* flags, rather
			// than keeping criteria that have since been switched off.
			this.SelectionCriteria.Clear();

			if (this.UseMinBeatsPerMinute)
			{
				this.SelectionCriteria.Add(
					BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.MinBeatsPerMinute,
					MinBeatsPerMinuteCriterion);
			}
			if (this.UseMinNaPeakAmplitude)
			{
				this.SelectionCriteria.Add(
					BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.MinNaPeakAmplitude,
					MinNaPeakAmplitudeCriterion);
			}
			if (UseHasTDetection)
			{
				this.SelectionCriteria.Add(
					BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.HasTDetection,
					HasTDetectionCriterion);
			}
		}

		protected override double GetCriterionValue(BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion criterion)
		{
			switch (criterion)
			{
				case BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.MinBeatsPerMinute:
					return this.MinBeatsPerMinute;
				case BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.MinNaPeakAmplitude:
					return this.MinNaPeakAmplitude;
				case BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.HasTDetection:
					// HasTDetectionCriterion never reads its threshold argument, so the value
					// returned here has no effect.
					return 0.0;

				default:
					// Any other criterion, including MaxBeatRateCV, has no threshold here and
					// throws.
					throw new ArgumentOutOfRangeException("criterion", criterion, null);
			}
		}

		#region Selection criteria

		public static SelectionCriterionResult MinBeatsPerMinuteCriterion(ResultsWell well, ResultsChannel results, double minBeatsPerMinute)
		{
			var naPeaks = ((ResultsChannelCardio) results).GetNaPeaks();

			// The rate is the Na peak count divided by the dose time range in minutes, where
			// Duration is multiplied by 1E-6 and then divided by 60. For example, a Duration of
			// 120,000,000 gives 2 minutes, so 150 Na peaks yield 75 per minute.
			var criterionResult = new SelectionCriterionResult
			{
				ChannelID = results.ID,
				SegmentID = results.ParentSegment.ID,
				Criterion = BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.MinBeatsPerMinute,
				IsFlag = false,
				Maximize = true,
				RawResult = naPeaks.Count / ((well.DoseTimeRange.Duration * 1E-6) / 60)
			};

			// The comparison is inclusive: a channel exactly at the minimum rate is active.
			criterionResult.IsActive = criterionResult.RawResult >= minBeatsPerMinute;

			return criterionResult;
		}

		public static SelectionCriterionResult MinNaPeakAmplitudeCriterion(ResultsWell well, ResultsChannel results, double minNaPeakAmplitude)
		{
			var naPeaks = ((ResultsChannelCardio) results).GetNaPeaks();

			var criterionResult = new SelectionCriterionResult();

			criterionResult.ChannelID = results.ID;
			criterionResult.SegmentID = results.ParentSegment.ID;
			criterionResult.Criterion = BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.MinNaPeakAmplitude;
			criterionResult.IsFlag = false;
			criterionResult.Maximize = true;

			// Average throws on an empty sequence, so a channel without Na peaks gets 0 and is
			// inactive.
			if (naPeaks.Count > 0)
			{
				criterionResult.RawResult = naPeaks.Select(x => x.AmplitudePeakToPeak).Average();
				criterionResult.IsActive = criterionResult.RawResult >= minNaPeakAmplitude;
			}
			else
			{
				criterionResult.RawResult = 0;
				criterionResult.IsActive = false;
			}

			return criterionResult;
		}

		/// <summary>
		/// Scores beat-rate regularity as log10 of statistic.CV over the RR intervals. Lower is
		/// better (Maximize is false), and the channel is active when the score is at or below the
		/// limit. For example, a CV of 0.1 gives -1, which is active for a limit of -0.5.
		/// </summary>
		public static SelectionCriterionResult MaxBeatRateCVLogCriterion(ResultsChannel results, double maxBeatRateCVLog)
		{
			var rrIntervals = ((ResultsChannelCardio) results).GetRRIntervals();

			var criterionResult = new SelectionCriterionResult();

			criterionResult.ChannelID = results.ID;
			criterionResult.SegmentID = results.ParentSegment.ID;
			criterionResult.Criterion = BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.MaxBeatRateCV;
			criterionResult.IsFlag = false;
			criterionResult.Maximize = false;

			if (rrIntervals.Count > 0)
			{
				var statistic = new Statistic();
				statistic.Set(rrIntervals.Select(x => (double) x).ToList());

				criterionResult.RawResult = Math.Log10(statistic.CV);

				// A negative or NaN CV gives NaN, which becomes double.MinValue and so passes
				// every finite limit. A CV of exactly 0 gives negative infinity, which also
				// passes.
				if (double.IsNaN(criterionResult.RawResult))
					criterionResult.RawResult = double.MinValue;

				criterionResult.IsActive = criterionResult.RawResult <= maxBeatRateCVLog;

			}
			else
			{
				criterionResult.RawResult = 0;
				criterionResult.IsActive = false;
			}

			return criterionResult;
		}

		public static SelectionCriterionResult HasTDetectionCriterion(ResultsWell well, ResultsChannel results, double ignore)
		{
			var qTInterval = ((ResultsChannelCardio) results).GetSelectedQTInterval();

			var criterionResult = new SelectionCriterionResult();

			criterionResult.ChannelID = results.ID;
			criterionResult.SegmentID = results.ParentSegment.ID;
			criterionResult.Criterion = BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionCriterion.HasTDetection;
			// This is a flag criterion: RawResult is only 1 or 0, and Maximize is left at its
			// default.
			criterionResult.IsFlag = true;

			// The channel is active only when a QT interval has been selected and the channel's
			// AnalyzeQT is set.
			if (qTInterval != null && ((ResultsChannelCardio) results).AnalyzeQT)
			{
				criterionResult.RawResult = 1.0;
				criterionResult.IsActive = true;
			}
			else
			{
				criterionResult.RawResult = 0.0;
				criterionResult.IsActive = false;
			}

			return criterionResult;
		}

		#endregion
	}
}
