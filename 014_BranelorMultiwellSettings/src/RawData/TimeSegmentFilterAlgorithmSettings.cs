/*
 * Keeps the settings of one time-segment filter step: a tick, a segment mode, a default start and
 * duration, and a SegmentedTimeRange, all registered as parameters with the base class. Whenever
 * the mode, the default start or duration, or the dilution series changes, ReadOutTimeRange
 * rebuilds the range from the series' doses, one segment per dose. It skips the rebuild when the
 * mode is CustomSegment or no series is set. The start and duration setters first clamp their
 * value against the shortest dose in the series. Write stores ID, mode, defaults and the range
 * with its segments, and TimeRangeReader rebuilds that range from XML.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using Branelor.Multiwell.Settings.RawData;

namespace Branelor.Multiwell.Settings.RawData
{
    public class TimeSegmentFilterAlgorithmSettings : BaseAlgorithmSettings
    {
        private const int writeVersion = 1;
        private const string name = "TimeSegmentFilterAlgorithmSettings";

        /// <summary>
        /// Full takes each whole dose. CommonStartSegment and CommonEndSegment place a window of
        /// DefaultTimeRangeDuration at an offset from each dose's start or end. CustomSegment
        /// leaves the range for the caller to set.
        /// </summary>
        public enum enAnalysisSegmentMode
        {
            Full = 0,
            CommonStartSegment = 1,
            CommonEndSegment = 2,
            CustomSegment = 3
        }

        /// <summary>
        /// Null until DilutionSeries is assigned; while null, ReadOutTimeRange and both clamping
        /// helpers leave values unchanged.
        /// </summary>
        DilutionSeries series = null;

        AlgorithmParameter<Int64> paramTick = null;
        public Int64 Tick
        {
            get { return paramTick.Value; }
            set { ChangeParameter(paramTick, value); }
        }

        /// <summary>
        /// Has a reader but no writer, so Write serializes it through WriteTimeRange instead. The
        /// setter is protected, so outside code changes the range through the mode and defaults or
        /// by mutating the returned object, as InitializeIfEmpty does.
        /// </summary>
        AlgorithmClassParameter<SegmentedTimeRange> paramTimeRange = null;
        public SegmentedTimeRange SegmentedTimeRange
        {
            get { return paramTimeRange.Value; }
            protected set { ChangeParameter(paramTimeRange, value); }
        }

        AlgorithmParameter<Int64> paramDefaultStart = null;
        public Int64 DefaultTimeRangeStart
        {
            get { return paramDefaultStart.Value; }
            set
            {
                // The value is clamped before it is stored, and in CommonEndSegment the clamping
                // may itself change DefaultTimeRangeDuration through its setter; the range is then
                // rebuilt from the stored values.
                ChangeParameter(paramDefaultStart, CorrectStartForDoseDuration(value));
                ReadOutTimeRange();
            }
        }

        AlgorithmParameter<Int64> paramDefaultDuration = null;
        public Int64 DefaultTimeRangeDuration
        {
            get { return paramDefaultDuration.Value; }
            set
            {
                // Clamped first; outside CommonEndSegment the clamping may also lower
                // DefaultTimeRangeStart through its setter before the range is rebuilt.
                ChangeParameter(paramDefaultDuration, CorrectDurationForDoseDuration(value));
                ReadOutTimeRange();
            }
        }

        AlgorithmEnumParameter<enAnalysisSegmentMode> paramMode = null;
        public enAnalysisSegmentMode SegmentMode
        {
            get { return paramMode.Value; }
            set
            {
                // Switching to CustomSegment keeps whatever range is current, because
                // ReadOutTimeRange returns early in that mode.
                ChangeParameter(paramMode, value);
                ReadOutTimeRange();
            }
        }

        public DilutionSeries DilutionSeries
        {
            get
            {
                return series;
            }
            set
            {
                // The series must be stored before the two assignments below, since the clamping
                // helpers read it. Re-assigning the current defaults through their setters clamps
                // them against the new series' shortest dose.
                series = value;
                DefaultTimeRangeStart = paramDefaultStart.Value;
                DefaultTimeRangeDuration = paramDefaultDuration.Value;
                ReadOutTimeRange();
            }
        }

        public TimeSegmentFilterAlgorithmSettings(int id, Int64 tick)
            : base(id)
        {
            // Parameters must exist before Tick is set, because every property dereferences its
            // parameter field.
            InitializeParameter();
            Tick = tick;
        }

        private void InitializeParameter()
        {
            paramTick = new AlgorithmParameter<Int64>("Tick", 1, LongWriter, LongReader);
            AddParameter(paramTick);

            // A range from 0 to 0 has From equal to To, which InitializeIfEmpty treats as not yet
            // initialized.
            paramTimeRange = new AlgorithmClassParameter<SegmentedTimeRange>("SegmentedTimeRange", new SegmentedTimeRange(0, 0), TimeRangeReader);
            AddParameter(paramTimeRange);

            paramDefaultStart = new AlgorithmParameter<Int64>("DefaultTimeRangeStart", 0, LongWriter, LongReader);
            AddParameter(paramDefaultStart);

            // The default duration is the value Branelor.Tools.Convert.Time returns for "1 s".
            paramDefaultDuration = new AlgorithmParameter<Int64>("DefaultTimeRangeDuration", Branelor.Tools.Convert.Time("1 s"), LongWriter, LongReader);
            AddParameter(paramDefaultDuration);

            paramMode = new AlgorithmEnumParameter<enAnalysisSegmentMode>("SegmentMode", enAnalysisSegmentMode.Full, EnumWriter<enAnalysisSegmentMode>, ModeReader);
            AddParameter(paramMode);
        }

        private enAnalysisSegmentMode ModeReader(string s)
        {
            // The stored text "CommonSegment" is accepted as CommonStartSegment; every other
            // string goes to EnumReader.
            if (s == "CommonSegment") return enAnalysisSegmentMode.CommonStartSegment;
            return EnumReader<enAnalysisSegmentMode>(s);
        }


        private SegmentedTimeRange TimeRangeReader(XmlReader reader)
        {
            // Starts from a zero-length range at the stored From and grows it by including each
            // child segment; the stored To attribute is not read. Example: From=0, Count=2 with
            // children 0..5 and 10..15 gives (0,0) extended by both segments. Int64.Parse throws
            // if From or Count is missing.
            Int64 start = Int64.Parse(reader.GetAttribute("From"));
            SegmentedTimeRange timeRange = new SegmentedTimeRange(start, start);

            int count = Int32.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < count; i++)
            {
                // Each pass advances to the next TimeRange start element, and the inner break
                // stops after one segment, so Count must equal the number of child elements
                // WriteTimeRange wrote.
                while (reader.Read())
                {
                    if (reader.Name == "TimeRange" && reader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        Int64 From = Int64.Parse(reader.GetAttribute("From"));
                        Int64 To = Int64.Parse(reader.GetAttribute("To"));
                        timeRange.Include(new TimeRange(From, To));
                        break;
                    }
                }
            }
            return timeRange;
        }

        private void WriteTimeRange(XmlWriter writer)
        {
            writer.WriteStartElement("SegmentedTimeRange");
            // Count, From and To are written as attributes before the children; TimeRangeReader
            // relies on Count and From.
            List<TimeRange> timeRanges = paramTimeRange.Value.GetSegments();
            writer.WriteAttributeString("Count", timeRanges.Count.ToString());
            writer.WriteAttributeString("From", paramTimeRange.Value.From.ToString());
            writer.WriteAttributeString("To", paramTimeRange.Value.To.ToString());

            foreach (TimeRange r in timeRanges)
            {
                writer.WriteStartElement("TimeRange");
                writer.WriteAttributeString("From", r.From.ToString());
                writer.WriteAttributeString("To", r.To.ToString());
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Tick is not part of this element, so a reader takes it from the constructor argument.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            
            WriteParameter(paramID, writer);
            WriteParameter(paramMode, writer);
            WriteParameter(paramDefaultStart, writer);
            WriteParameter(paramDefaultDuration, writer);
            WriteTimeRange(writer);
            
            writer.WriteEndElement();
        }

        protected override string GetName() { return name; }

        /// <summary>
        /// Prepares the SegmentedTimeRange if it has not been initialized with actual ranges.
        /// If it has been initialized with ranges, this won't change anything
        /// </summary>
        /// <param name="ranges"></param>
        public void InitializeIfEmpty(List<TimeRange> ranges)
        {
            // From equal to To marks a range with no length, such as the default 0..0. The object
            // returned by the getter is cleared and filled in place rather than replaced through
            // ChangeParameter.
            if (SegmentedTimeRange.From == SegmentedTimeRange.To)
            {
                SegmentedTimeRange.Clear();
                foreach (TimeRange range in ranges)
                {
                    SegmentedTimeRange.Include(range);
                }
            }
        }

        // ========================================
        // TimeRange computation
        // ========================================
        private void ReadOutTimeRange()
        {
            // In CustomSegment mode the range belongs to the caller, and without a series there
            // are no doses to derive it from.
            if (SegmentMode == enAnalysisSegmentMode.CustomSegment || series == null) return;

            // Stays null for an empty series, in which case the current range is kept.
            SegmentedTimeRange timeRange = null;

            foreach (InfoDose dose in series)
            {
                Int64 start = 0, end = 0;

                switch (SegmentMode)
                {
                    case enAnalysisSegmentMode.Full:
                        start = dose.From;
                        end = dose.To;
                        break;

                    // The start offset is measured from the dose start and capped at "1 s" before
                    // the dose end, and the end never passes the dose end. Example in seconds,
                    // dose 10..40, start 5, duration 10: start min(15, 39)=15, end min(25, 40)=25.
                    // With start 35 the start becomes 39 and the end 40.
                    case enAnalysisSegmentMode.CommonStartSegment:
                        start = Math.Min(DefaultTimeRangeStart + dose.From, dose.To - Branelor.Tools.Convert.Time("1 s"));
                        end = Math.Min(start + DefaultTimeRangeDuration, dose.To);
                        break;

                    case enAnalysisSegmentMode.CommonEndSegment:
                        // Here DefaultTimeRangeStart counts back from the dose end. It is clamped
                        // so it does not fall before the dose start or later than "1 s" before the
                        // dose end. Example: dose 10..40, start 20, duration 10 gives
                        // max(20,10)=20, then min(20,39)=20, end min(30,40)=30.
                        start = Math.Max(dose.To - DefaultTimeRangeStart, dose.From);
                        start = Math.Min(start, dose.To - Branelor.Tools.Convert.Time("1 s"));
                        end = Math.Min(start + DefaultTimeRangeDuration, dose.To);
                        break;
                }

                if (timeRange == null)
                {
                    // The first dose creates the range; later doses are merged in with Include.
                    timeRange = new SegmentedTimeRange(start, end);
                }
                else
                {
                    timeRange.Include(new TimeRange(start, end));
                }
            }

            if (timeRange != null)
            {
                // Replaced through the protected setter, so the change goes through
                // ChangeParameter.
                SegmentedTimeRange = timeRange;
            }
        }

        /// <summary>
        /// This ensures that the start is not larger than the smallest dose size
        /// </summary>
        /// <param name="start"></param>
        /// <returns></returns>
        private Int64 CorrectStartForDoseDuration(Int64 start)
        {
            if (series == null || series.Count == 0) return start;
            // The shortest dose duration is the bound that every dose's window must fit.
            Int64 minDoseDuration = series.Min(x => x.Duration);
            if (SegmentMode == enAnalysisSegmentMode.CommonEndSegment)
            {
                // In CommonEndSegment the window starts back from the dose end by start. The
                // duration is first capped at the shortest dose through its setter, which also
                // rebuilds the range. Then start is raised to at least the duration, so start plus
                // duration from there ends at or before the dose end.
                if (DefaultTimeRangeDuration > minDoseDuration) DefaultTimeRangeDuration = minDoseDuration;

                if (DefaultTimeRangeDuration > start) start = DefaultTimeRangeDuration;
            }
            else
            {
                // Otherwise start plus duration must fit inside the shortest dose, and the start
                // is pulled back but not below 0. Example: shortest 30, duration 10, start 25
                // gives 35 > 30, so start becomes 20.
                if (start + DefaultTimeRangeDuration > minDoseDuration)
                {
                    start = Math.Max(0, minDoseDuration - DefaultTimeRangeDuration);
                }
            }
            return start;
        }

        /// <summary>
        /// This ensures that the duration is not larger than the smallest dose size
        /// </summary>
        /// <param name="duration"></param>
        /// <returns></returns>
        private Int64 CorrectDurationForDoseDuration(Int64 duration)
        {
            if (series == null || series.Count == 0) return duration;
            Int64 minDoseDuration = series.Min(x => x.Duration);

            if (SegmentMode == enAnalysisSegmentMode.CommonEndSegment)
            {
                // Counting back from the dose end by DefaultTimeRangeStart leaves only that much
                // room, so the duration is capped at the start.
                if (duration > DefaultTimeRangeStart) duration = DefaultTimeRangeStart;
            }
            else
            {
                if (DefaultTimeRangeStart + duration > minDoseDuration)
                {
                    // The duration shrinks to what remains after the start, but not below "1 s".
                    // When that floor still overruns, the start is moved back through its setter,
                    // which clamps it again. Example in seconds, shortest 30, start 25, duration
                    // 10: 35 > 30, so the duration becomes 5.
                    duration = Math.Max(Branelor.Tools.Convert.Time("1 s"), minDoseDuration - DefaultTimeRangeStart);
                    if (DefaultTimeRangeStart + duration > minDoseDuration) DefaultTimeRangeStart = minDoseDuration - duration;
                }
            }
            return duration;
        }

        public bool Equals(BaseAlgorithmSettings other)
        {
            if (!base.Equals(other)) return false;
            if (!(other is TimeSegmentFilterAlgorithmSettings)) return false;
            // Beyond the base comparison only the segmented ranges are compared; mode and defaults
            // take no part.
            return SegmentedTimeRange.Equals((other as TimeSegmentFilterAlgorithmSettings).SegmentedTimeRange);
        }

        public void SetDefaultStartDurationUnchecked(Int64? start, Int64? duration)
        {
            // Writes the parameter values directly, skipping ChangeParameter and the dose-duration
            // clamping, then rebuilds the range.
            if (start.HasValue) paramDefaultStart.Value = start.Value;
            if (duration.HasValue) paramDefaultDuration.Value = duration.Value;
            ReadOutTimeRange();
            
        }
    }
}
