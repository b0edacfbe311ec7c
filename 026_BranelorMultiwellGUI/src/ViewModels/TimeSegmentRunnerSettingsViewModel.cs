/*
 * Edits the time-segment filter settings for a set of wells, each of which has its own dilution
 * series and segmented time range. Populate must run first, because it loads the settings, the
 * per-well series and ranges, and the has-value flags. For custom ranges, all wells' series are
 * merged into one consensus series. Each dose's start offset and duration are then clamped by
 * AdjustStartDuration and written back into every well's time range. For the common start and
 * duration, the segment mode picks AdjustStartDuration or AdjustEndDuration, and the result is
 * stored in the settings and sent out as setting changes.
 */
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.GUI.ViewModels
{
    internal class TimeSegmentRunnerSettingsViewModel : BaseRunnerSettingsViewModel
    {
        /// <summary>
        /// Keyed by well. ValidateCustomEntry looks up each key of timeRanges here, so every well
        /// in timeRanges needs an entry in this dictionary.
        /// </summary>
        private Dictionary<WellIdentifier, DilutionSeries> wellSeries;
        /// <summary>
        /// Populate assigns the caller's dictionary rather than a copy. ValidateCustomEntry edits
        /// the ranges it holds in place.
        /// </summary>
        private Dictionary<WellIdentifier, SegmentedTimeRange> timeRanges;

        /// <summary>
        /// Starts with empty dictionaries, so methods such as IsCustomAllowed can run before
        /// Populate.
        /// </summary>
        public TimeSegmentRunnerSettingsViewModel()
            : base()
        {
            settings = new TimeSegmentFilterAlgorithmSettings(0, 1L);

            wellSeries = new Dictionary<WellIdentifier, DilutionSeries>();
            timeRanges = new Dictionary<WellIdentifier, SegmentedTimeRange>();
        }

        /// <summary>
        /// userAction is cleared while the populate signal goes out. Any
        /// ProcessCommonStartDurationResult or SignalCommonStartDurationChange call reached during
        /// loading therefore does nothing and sends no change.
        /// </summary>
        public void Populate(TimeSegmentFilterAlgorithmSettings settings, Dictionary<WellIdentifier, DilutionSeries> wellSeries, Dictionary<WellIdentifier, SegmentedTimeRange> timeRanges, Dictionary<string, bool> hasValue)
        {
            userAction = false;

            this.settings = settings;
            this.hasValue = hasValue;
            this.wellSeries = wellSeries;
            this.timeRanges = timeRanges;

            SignalPopulate(enAnalysisInstrument.TimeSegment);

            userAction = true;
        }

        /// <summary>
        /// True only when every well's series has the same dose count. With no wells, Distinct
        /// yields no counts, so the result is false.
        /// </summary>
        public bool IsCustomAllowed()
        {
            return wellSeries.Values.Select(x => x.Count).Distinct().Count() == 1;
        }

        /// <summary>
        /// Builds one row per consensus dose: its label, its start offset from the dose's own
        /// start, and its duration. Validating each row also rewrites that dose's range in every
        /// well's timeRanges.
        /// </summary>
        public List<(string, TimeInfo, TimeInfo)> GetCustomRows()
        {
            List<(string, TimeInfo, TimeInfo)> rows = new List<(string, TimeInfo, TimeInfo)>();

            DilutionSeries series = GetConsensusSeries();
            var doseRanges = SegmentedTimeRangeUtils.GetTimeRangesForDoses(series, ((TimeSegmentFilterAlgorithmSettings)settings).SegmentedTimeRange);
            for (int i = 0; i < series.Count; i++)
            {
                string label = series.DoseAtIndex(i).Label;
                // doseRanges is keyed by label, so each consensus label must appear in it.
                SegmentedTimeRange doseRange = doseRanges[label];
                (TimeInfo start, TimeInfo duration) = GetStartDurationCustom(series, label, doseRange);

                // Validate values received from the UI, while also mutating timeRanges
                long? startTime = TimeInfo.GetTime(start.Time, start.Unit);
                long? durationTime = TimeInfo.GetTime(duration.Time, duration.Unit);
                // The limit is the consensus dose duration, which is the shortest one across
                // wells. The row values are clamped so the range fits that dose in every well.
                ValidateCustomEntry(i, series.DoseAtIndex(i).Duration, ref startTime, ref durationTime, true);
                start = TimeInfo.GetTimeInfo(startTime.Value);
                duration = TimeInfo.GetTimeInfo(durationTime.Value);

                rows.Add((label, start, duration));
            }

            return rows;
        }

        private (TimeInfo, TimeInfo) GetStartDurationCustom(DilutionSeries series, string doseLabel, SegmentedTimeRange doseRange)
        {
            // The start is measured from the dose's beginning. For example, a range at 130–160 in
            // a dose starting at 100 gives a start of 30 and a duration of 30.
            long start = doseRange.From - series[doseLabel].From;
            long duration = doseRange.To - doseRange.From;

            TimeInfo timeInfoStart = TimeInfo.GetTimeInfo(start);
            TimeInfo timeInfoDuration = TimeInfo.GetTimeInfo(duration);

            return (timeInfoStart, timeInfoDuration);
        }

        /// <summary>
        /// Each value is null when GetLongResult returns null for that setting; otherwise it is
        /// converted to a TimeInfo.
        /// </summary>
        public (TimeInfo? start, TimeInfo? duration) GetStartDurationCommon()
        {
            long? start = GetLongResult(nameof(TimeSegmentFilterAlgorithmSettings.DefaultTimeRangeStart));
            long? duration = GetLongResult(nameof(TimeSegmentFilterAlgorithmSettings.DefaultTimeRangeDuration));

            TimeInfo?
                startInfo = (start == null) ? (TimeInfo?)null : TimeInfo.GetTimeInfo(start.Value),
                durationInfo = (duration == null) ? (TimeInfo?)null : TimeInfo.GetTimeInfo(duration.Value);

            return (startInfo, durationInfo);
        }

        /// <summary>
        /// The clamping limit is the duration of the consensus dose at this index.
        /// </summary>
        public void ValidateCustomEntry(int index, ref long? start, ref long? duration, bool adjustDuration)
        {
            long doseDuration = GetConsensusSeries().DoseAtIndex(index).Duration;
            ValidateCustomEntry(index, doseDuration, ref start, ref duration, adjustDuration);
        }

        /// <summary>
        /// After adjustment, start and duration must both be non-null, because .Value is read for
        /// each well.
        /// </summary>
        private void ValidateCustomEntry(int index, long doseDuration, ref long? start, ref long? duration, bool adjustDuration)
        {
            AdjustStartDuration(doseDuration, ref start, ref duration, adjustDuration);

            // Each well applies the same offset and duration from its own dose start. For example,
            // start 10 and duration 20 on a dose starting at 500 give the range 510–530.
            foreach (var well in timeRanges)
            {
                InfoDose dose = wellSeries[well.Key].DoseAtIndex(index);

                // Clear the specified dose's range (in arbitrary unit files we may have multiple ranges
                // but in bursts only one)
                foreach (var existing in well.Value.GetTimeRangeWithin(dose).GetSegments())
                    well.Value.Exclude(existing);

                // And then set the dose's range to the designated values
                well.Value.Include(new TimeRange(start.Value + dose.From, start.Value + dose.From + duration.Value));
            }
        }

        /// <summary>
        /// Returns true when start or duration was changed. Comparisons with a null operand are
        /// false, so each branch only fires when its values are present.
        /// </summary>
        public static bool AdjustStartDuration(long maxDuration, ref long? start, ref long? duration, bool adjustDuration)
        {
            // Only the start is set, so it is capped at maxDuration.
            if (duration == null && start > maxDuration)
            {
                start = maxDuration;
                return true;
            }

            if (start == null && duration > maxDuration)
            {
                duration = maxDuration;
                return true;
            }

            // Example with maxDuration 10 s, start 8 s, duration 5 s: adjustDuration gives a
            // duration of 2 s. Otherwise the start becomes 5 s.
            if ((start + duration) > maxDuration)
            {
                if (adjustDuration)
                {
                    duration = maxDuration - start;

                    // A duration below one second is raised to one second, and the start moves
                    // back to make room. For example, start 9.5 s with max 10 s becomes start 9 s
                    // and duration 1 s.
                    if (duration < Convert.Time("1 s"))
                    {
                        duration = Convert.Time("1 s");
                        start = maxDuration - duration;
                    }
                }
                else
                {
                    start = maxDuration - duration;

                    // If the duration alone exceeds maxDuration, the range becomes 0 to
                    // maxDuration.
                    if (start < 0)
                    {
                        duration = maxDuration;
                        start = 0;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Used for the common-end segment mode. It keeps start at or below maxDuration and
        /// duration at or below start. It returns true if anything changed.
        /// </summary>
        public static bool AdjustEndDuration(long maxDuration, ref long? start, ref long? duration, bool adjustDuration)
        {
            if (start == null && duration > maxDuration)
            {
                duration = maxDuration;
                return true;
            }

            if (duration == null && start > maxDuration)
            {
                start = maxDuration;
                return true;
            }

            bool adjusted = false;

            // Capping start here can by itself mark the values as adjusted, even when duration
            // fits.
            if (start > maxDuration)
            {
                start = maxDuration;
                adjusted = true;
            }

            // Example with start 4 s and duration 6 s: adjustDuration shrinks the duration to 4 s.
            // Otherwise the start grows to 6 s.
            if (duration > start)
            {
                if (adjustDuration)
                {
                    duration = start;

                    // Start is pushed up to one second as well, so duration never exceeds start.
                    if (duration < Convert.Time("1 s"))
                    {
                        duration = Convert.Time("1 s");
                        start = duration;
                    }
                }
                else
                {
                    start = duration;

                    // If raising start passes maxDuration, both values become maxDuration.
                    if (start > maxDuration)
                    {
                        duration = maxDuration;
                        start = duration;
                    }
                }

                return true;
            }

            return adjusted;
        }

        private DilutionSeries GetConsensusSeries() // For legacy arb unit support -- consensus series combines differently labeled series together and appends WashOut if all series have one
        {
            // With no wells, an empty numeric series is returned. With one well, its own series is
            // returned as is.
            if (wellSeries.Count == 0)
                return new DilutionSeries(DilutionSeries.enSeriesType.Numeric);
            else
            {
                DilutionSeries first = wellSeries.Values.First();
                if (wellSeries.Count == 1)
                    return first;

                // Merging requires equal dose counts; otherwise an exception is thrown.
                if (!IsCustomAllowed())
                    throw new Exception("Can't create consensus series");

                DilutionSeries consensus = new DilutionSeries(DilutionSeries.enSeriesType.Labelled);
                // The first series' labels are reused only when the distinct labels across all
                // wells number the same as the first series' doses.
                if (wellSeries.Values.SelectMany(x => x.GetLabels()).Distinct().ToList().Count == first.Count)
                    consensus.Copy(first);
                else
                {
                    // Otherwise generic labels are built: a control, then "Phase 1" up to "Phase
                    // n-1". The last phase is swapped for a washout only when every series has a
                    // washout phase.
                    consensus.AddControl();
                    for (int i = 1; i < first.Count; ++i)
                        consensus.Add("Phase " + i);

                    if (wellSeries.Values.All(x => x.HasWashOutPhase))
                    {
                        consensus.Remove(consensus.DoseAtIndex(consensus.Count - 1));
                        consensus.AddWashOut();
                    }
                }

                for (int i = 0; i < first.Count; ++i)
                {
                    // Each consensus dose starts at the earliest start and lasts the shortest
                    // duration across wells. For example, starts 100 and 120 with durations 50 and
                    // 40 give 100–140.
                    long start = wellSeries.Values.Min(x => x.DoseAtIndex(i).From);
                    long end = start + wellSeries.Values.Min(x => x.DoseAtIndex(i).Duration);

                    consensus.DoseAtIndex(i).SetTimeRange(new TimeRange(start, end));
                }

                return consensus;
            }
        }

        /// <summary>
        /// Longest dose duration in any well. LINQ's Max throws on an empty sequence, so at least
        /// one dose must exist.
        /// </summary>
        private long GetMaxDuration()
        {
            return wellSeries.Values.SelectMany(x => (IEnumerable<InfoDose>)x).Max(x => x.Duration);
        }

        public void ProcessSegmentModeResult(TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode? newValue)
        {
            ProcessEnumResult(enAnalysisInstrument.TimeSegment, newValue, nameof(TimeSegmentFilterAlgorithmSettings.SegmentMode));
        }

        /// <summary>
        /// Null when the segment mode has no value set, which makes
        /// ProcessCommonStartDurationResult skip clamping.
        /// </summary>
        public TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode? GetSegmentMode()
        {
            return hasValue[nameof(TimeSegmentFilterAlgorithmSettings.SegmentMode)] ? ((TimeSegmentFilterAlgorithmSettings)settings).SegmentMode : (TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode?)null;
        }

        /// <summary>
        /// Clamps the entered values by the segment mode, stores and signals them, and returns
        /// whether the values were altered.
        /// </summary>
        public bool ProcessCommonStartDurationResult(ref long? start, ref long? duration, bool adjustDuration)
        {
            if (!userAction)
                return false;

            long maxDuration = GetMaxDuration();
            var segmentMode = GetSegmentMode();

            bool adjusted;
            if (!segmentMode.HasValue)
                return false;
            else if (segmentMode.Value == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment)
                adjusted = AdjustEndDuration(maxDuration, ref start, ref duration, adjustDuration);
            else
                adjusted = AdjustStartDuration(maxDuration, ref start, ref duration, adjustDuration);

            SignalCommonStartDurationChange(start, duration, adjustDuration);

            return adjusted;
        }

        private void SignalCommonStartDurationChange(long? start, long? duration, bool adjustDuration)
        {
            // The old values are read from the settings only where hasValue marks them as set;
            // otherwise they count as null.
            SettingStateChange<long?> stateStart = new SettingStateChange<long?>() { Instrument = enAnalysisInstrument.TimeSegment, FieldName = nameof(TimeSegmentFilterAlgorithmSettings.DefaultTimeRangeStart), OldValue = hasValue[nameof(TimeSegmentFilterAlgorithmSettings.DefaultTimeRangeStart)] ? (long?)settings.GetSetting(nameof(TimeSegmentFilterAlgorithmSettings.DefaultTimeRangeStart)) : null };
            SettingStateChange<long?> stateDuration = new SettingStateChange<long?>() { Instrument = enAnalysisInstrument.TimeSegment, FieldName = nameof(TimeSegmentFilterAlgorithmSettings.DefaultTimeRangeDuration), OldValue = hasValue[nameof(TimeSegmentFilterAlgorithmSettings.DefaultTimeRangeDuration)] ? (long?)settings.GetSetting(nameof(TimeSegmentFilterAlgorithmSettings.DefaultTimeRangeDuration)) : null };

            // Signal only if user action and something changes
            if (userAction && (start != null || duration != null) && (stateStart.OldValue != start || stateDuration.OldValue != duration))
            {
                stateStart.NewValue = start;
                stateDuration.NewValue = duration;
                ((TimeSegmentFilterAlgorithmSettings)settings).SetDefaultStartDurationUnchecked(start, duration);
                hasValue[stateStart.FieldName] = start != null;
                hasValue[stateDuration.FieldName] = duration != null;

                // With adjustDuration, the duration change is sent before the start change;
                // otherwise the start change is sent first.
                if (adjustDuration)
                {
                    if (duration != null)
                        SendSettingChangeLong(this, stateDuration);
                    if (start != null)
                        SendSettingChangeLong(this, stateStart);
                }
                else
                {
                    if (start != null)
                        SendSettingChangeLong(this, stateStart);
                    if (duration != null)
                        SendSettingChangeLong(this, stateDuration);
                }
            }
        }
    }
}
