/*
 * Cuts channel time ranges into intervals and moves range segments from one dose series to
 * another. The partition gathers the segment edges of all channels into one sorted set and splits
 * the timeline at those points. The transfer methods first rewrite a range as segments relative to
 * each dose's start. They then match each source dose to the target dose at the same position and
 * shift the segments by that target dose's start.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.RawData
{
	public static class SegmentedTimeRangeUtils
	{
		/// <summary>
		/// Each region runs between two neighbouring change points and lists the channels whose
		/// range contains its start. For example, segments 0–10 and 5–20 give the points 0, 5, 10
		/// and 20, and so the regions 0–5, 5–10 and 10–20. An empty dictionary gives an empty list.
		/// </summary>
		public static List<RoiWithChannels> GetRoiFullPartition(Dictionary<int, SegmentedTimeRange> timeRanges)
		{
			List<RoiWithChannels> roisWithChannel = new List<RoiWithChannels>();

			SortedSet<long> changesPerRange = ExtractPointsOfChanges(timeRanges);

			RoiWithChannels newWithChannels = null;
			foreach (var point in changesPerRange)
			{
				if (newWithChannels != null)
				{
					// A gap where no channel is present is skipped rather than returned.
					if (newWithChannels.Channels.Count > 0)
					{
						newWithChannels.Roi.To = point;
						roisWithChannel.Add(newWithChannels);
					}
				}

				// The region opened at the final point is never closed or returned.
				newWithChannels = MakeNewRoi(timeRanges, point);
			}

			return roisWithChannel;
		}

		private static RoiWithChannels MakeNewRoi(Dictionary<int, SegmentedTimeRange> timeRanges, long point)
		{
			RoiWithChannels roisWithChannel = new RoiWithChannels();

			roisWithChannel.Roi.From = point;

			foreach (var timeRange in timeRanges)
			{
				if (timeRange.Value.Contains(point))
				{
					roisWithChannel.Channels.Add(timeRange.Key);
				}
			}

			return roisWithChannel;
		}

		private static SortedSet<long> ExtractPointsOfChanges(Dictionary<int, SegmentedTimeRange> timeRanges)
		{
			SortedSet<long> changesPerRange = new SortedSet<long>();

			foreach (SegmentedTimeRange range in timeRanges.Values)
			{
				foreach (TimeRange segment in range.GetSegments())
				{
					changesPerRange.Add(segment.From);
					changesPerRange.Add(segment.To);
				}
			}

			return changesPerRange;
		}

		/// <summary>
		/// Doses whose part of the range comes back null are left out, and a repeated dose label
		/// makes Dictionary.Add throw.
		/// </summary>
		public static Dictionary<string, SegmentedTimeRange> GetTimeRangesForDoses(DilutionSeries series, SegmentedTimeRange range)
		{
			Dictionary<string, SegmentedTimeRange> outDict = new Dictionary<string, SegmentedTimeRange>();

			foreach (InfoDose dose in series)
			{
				SegmentedTimeRange segmentedTimeRange = range.GetTimeRangeWithin(dose);

				if (segmentedTimeRange != null)
				{
					outDict.Add(dose.Label, segmentedTimeRange);
				}
			}

			return outDict;
		}

		/// <summary>
		/// Runs the same checks as TransferSegments but builds no result. For example, a segment at
		/// 2–8 relative to its source dose fails when the target dose at the same index lasts only
		/// 6.
		/// </summary>
		public static bool IsSegmentTransferPossible(DilutionSeries fromSeries, SegmentedTimeRange range, DilutionSeries toSeries)
		{
			if (fromSeries.Count != toSeries.Count)
			{
				return false;
			}

			Dictionary<string, SegmentedTimeRange> segmentsForDoses = GetCorrectedTimeRangesForDoses(fromSeries, range);

			foreach (string doseLabel in segmentsForDoses.Keys)
			{
				int doseIndexFromSeries = fromSeries.IndexOf(doseLabel);
				InfoDose doseTransfer = toSeries.DoseAtIndex(doseIndexFromSeries);

				foreach (TimeRange segment in segmentsForDoses[doseLabel].GetSegments())
				{
					if (segment.From < 0 || segment.To > doseTransfer.Duration)
					{
						return false;
					}
				}
			}

			return true;
		}

		public static SegmentedTimeRange TransferSegments(DilutionSeries fromSeries, SegmentedTimeRange range, DilutionSeries toSeries)
		{
			if (fromSeries.Count != toSeries.Count)
			{
				throw new System.ArgumentException("Dose count does not match!");
			}

			// The output spans the whole target series and is emptied right away, so it holds only
			// the shifted segments included below.
			SegmentedTimeRange outRange = new SegmentedTimeRange(0, toSeries.Last().To);
			outRange.Exclude(new TimeRange(outRange.From, outRange.To));

			Dictionary<string, SegmentedTimeRange> segmentsForDoses = GetCorrectedTimeRangesForDoses(fromSeries, range);

			foreach (string doseLabel in segmentsForDoses.Keys)
			{
				int doseIndexFromSeries = fromSeries.IndexOf(doseLabel);
				InfoDose doseTransfer = toSeries.DoseAtIndex(doseIndexFromSeries);

				foreach (TimeRange segment in segmentsForDoses[doseLabel].GetSegments())
				{
					if (segment.From < 0 || segment.To > doseTransfer.Duration)
					{
						throw new System.ArgumentException("Unable to transfer segment!");
					}

					// Moves the segment from dose-relative time back to absolute time: a segment
					// at 2–4 in a target dose starting at 100 becomes 102–104.
					outRange.Include(new TimeRange(segment.From + doseTransfer.From, segment.To + doseTransfer.From));
				}
			}

			return outRange;
		}

		/// <summary>
		/// Rebases each dose's part of the range onto that dose's start; with a dose starting at
		/// 100, a segment at 110–130 becomes 10–30.
		/// </summary>
		private static Dictionary<string, SegmentedTimeRange> GetCorrectedTimeRangesForDoses(DilutionSeries series, SegmentedTimeRange range)
		{
			Dictionary<string, SegmentedTimeRange> outDict = new Dictionary<string, SegmentedTimeRange>();

			foreach (InfoDose dose in series)
			{
				SegmentedTimeRange segmentedTimeRange = range.GetTimeRangeWithin(dose);

				if (segmentedTimeRange != null)
				{
					SegmentedTimeRange correctedTimeRange = new SegmentedTimeRange(
						segmentedTimeRange.From - dose.From,
						segmentedTimeRange.To - dose.From);
					// Clears the new range over the dose's whole length, so it holds only the
					// rebased segments added next.
					correctedTimeRange.Exclude(new TimeRange(0, dose.Duration));

					foreach (TimeRange kinetictimeRange in segmentedTimeRange.GetSegments())
					{
						correctedTimeRange.Include(new TimeRange(
							kinetictimeRange.From - dose.From,
							kinetictimeRange.To - dose.From));
					}

					outDict.Add(dose.Label, correctedTimeRange);
				}
			}

			return outDict;
		}
	}
}
