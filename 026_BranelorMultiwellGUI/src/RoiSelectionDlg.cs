/*
 * A WinForms dialog in which the user picks one time segment per dose of a dilution series, drawn
 * as rectangles on a RoiPanelControl. Initialize must run before the dialog is used; it stores the
 * settings, the series and the timing values and then calls Populate. Mouse drags on navigation
 * windows become Include and Exclude calls on settings.SegmentedTimeRange, which is edited in
 * place and shared with the caller through Settings. After each edit SetRois rebuilds every
 * rectangle from that range. The positionLocked flag decides whether one shared window moves all
 * doses together or each dose has its own window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.GUI
{
    public partial class RoiSelectionDlg : Form
    {
        /// <summary>
        /// Resize offsets are truncated toward zero to multiples of this step, and any resize
        /// smaller than one step is ignored.
        /// </summary>
        long minResizeStep = Convert.Time("100 ms");
        /// <summary>
        /// Move offsets are truncated to multiples of this step, and any move smaller than one step
        /// is ignored.
        /// </summary>
        long minMoveStep = Convert.Time("1 ms");

        TimeSegmentAnalysisSettings settings;
        DilutionSeries dilutionSeries;
        WellIdentifier currentWell;
        /// <summary>
        /// Mouse positions are snapped to whole multiples of tick, counted from the dose start; it
        /// must be nonzero because it is used as a divisor.
        /// </summary>
        long tick;
        /// <summary>
        /// Passed unchanged to roiPanelControl.UpdateChannels on every channel refresh.
        /// </summary>
        long conversionFactor;
        /// <summary>
        /// Duration of the longest dose; the full width of the navigation panel stands for this
        /// time.
        /// </summary>
        long totalDuration;
        /// <summary>
        /// Counts binning updates modulo 200, so the display is refreshed on every 200th update.
        /// </summary>
        int updateCount;
        /// <summary>
        /// Set while a background channel refresh runs, so a second request is dropped instead of
        /// overlapping it.
        /// </summary>
        bool navUpdateInProgress = false;
        bool positionLocked;

        public bool IsShowing { get; set; }
        public TimeSegmentAnalysisSettings Settings => settings;
        /// <summary>
        /// True only after Start Analysis; Save Settings also returns OK but leaves this false,
        /// which is how a caller tells the two apart.
        /// </summary>
        public bool StartAnalysis { get; private set; }

        public RoiSelectionDlg()
        {
            StartPosition = FormStartPosition.CenterParent;
            InitializeComponent();
            // Subscribed here rather than in the designer file; mode changes rebuild the
            // rectangles and may rewrite the default start and duration.
            roiPanelControl.EvtSegmentModeChanged += OnSegmentModeChanged;
            roiPanelControl.SetTraceNameWidth(60);
            IsShowing = false;
        }

        /// <summary>
        /// Must be called before the dialog is shown. The settings object is kept by reference, so
        /// every edit made in the dialog changes the caller's instance.
        /// </summary>
        public void Initialize(
            TimeSegmentAnalysisSettings settings,
            DilutionSeries dilutionSeries,
            WellIdentifier currentWell,
            long tick,
            long conversionFactor)
        {
            this.settings = settings;
            this.dilutionSeries = dilutionSeries;
            this.currentWell = currentWell;
            this.tick = tick;
            // Every mode except CustomSegment locks positions: one shared navigation window moves and
            // resizes the segments of all doses together.
            positionLocked = settings.SegmentMode != TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment;
            this.conversionFactor = conversionFactor;
            totalDuration = dilutionSeries.Max(x => x.Duration);
            
            roiPanelControl.Initialize(settings, dilutionSeries);
            Populate();
        }

        /// <summary>
        /// Load and SizeChanged of the panel can fire before Initialize, so the null check makes
        /// those early calls do nothing.
        /// </summary>
        void Populate()
        {
            if (roiPanelControl == null || settings == null)
                return;
            SetRois();
            SetTraceNames();
            roiPanelControl.UpdateChannels(GetCurrentChannels(), conversionFactor);
        }

        /// <summary>
        /// Labels are set only when the series yields at least one.
        /// </summary>
        void SetTraceNames()
        {
            var labels = dilutionSeries.Select(x => x.Label).ToList();
            if (labels.Count > 0)
                roiPanelControl.SetTraceNames(labels);
        }

        /// <summary>
        /// Rebuilds all rectangles from the current segmented range: one rectangle per segment of
        /// each dose, in panel pixels. When positions are unlocked each rectangle gets its own
        /// navigation window, and MoveRoi and the resize methods treat the window index as the dose
        /// index. When locked, one window spanning almost the full panel height is placed over the
        /// first rectangle, which belongs to the first dose.
        /// </summary>
        void SetRois()
        {
            roiPanelControl.ClearRois();
            roiPanelControl.ClearNavWindows();
            var segmentedRange = settings.SegmentedTimeRange;
            var roiRectList = new List<Rectangle>();
            foreach (var d in dilutionSeries)
            {
                foreach (var r in segmentedRange.GetTimeRangeWithin(d).GetSegments())
                {
                    // CommonEndSegment aligns the doses at their ends, so shorter doses are
                    // drawn shifted to the right.
                    var roi = settings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment
                        ? MakeRoiRectangleEnd(r, dilutionSeries.IndexOf(d))
                        : MakeRoiRectangle(r, dilutionSeries.IndexOf(d));
                    roiRectList.Add(roi);
                    if (!positionLocked)
                        roiPanelControl.AddNavWindow(roi);
                }
            }
            roiPanelControl.AddRois(roiRectList);
            if (positionLocked)
            {
                var navRect = new Rectangle()
                {
                    X = roiRectList[0].X,
                    Y = 1,
                    Width = roiRectList[0].Width,
                    Height = roiPanelControl.NavPanelHeight - 2
                };
                roiPanelControl.AddNavWindow(navRect);
            }
        }

        /// <summary>
        /// Maps a time range to a rectangle in the row of its dose, with times measured from the
        /// dose start. For example, a 1000-pixel panel, totalDuration 10,000,000, dose start
        /// 2,000,000 and range 3,000,000 to 5,000,000 give ratio 0.0001, left 100 and right 300;
        /// with a 300-pixel height and three doses, dose 1 spans rows 100 to 200.
        /// </summary>
        Rectangle MakeRoiRectangle(TimeRange range, int doseIndex)
        {
            var ratio = (double) roiPanelControl.NavPanelWidth / totalDuration;
            var left = (int) ((range.From - dilutionSeries.DoseAtIndex(doseIndex).From) * ratio);
            var right = (int) ((range.To - dilutionSeries.DoseAtIndex(doseIndex).From) * ratio);
            var verticalSubDevisions = dilutionSeries.Count;
            var vertRatio = (double) roiPanelControl.NavPanelHeight / verticalSubDevisions;
            var top = (int) (doseIndex * vertRatio);
            var bottom = (int) ((doseIndex + 1) * vertRatio);
            return new Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Same mapping, but shifted right by the difference between the longest dose and this one,
        /// so every dose's end lands at the right edge. For example, a 6 s dose in a series whose
        /// longest dose is 10 s is shifted by 4 s, so a segment starting at its start is drawn at
        /// 40 percent of the width.
        /// </summary>
        Rectangle MakeRoiRectangleEnd(TimeRange range, int doseIndex)
        {
            var offset = dilutionSeries.Max(x => x.Duration) - dilutionSeries.DoseAtIndex(doseIndex).Duration;
            var ratio = (double)roiPanelControl.NavPanelWidth / totalDuration;
            var left = (int)((range.From - dilutionSeries.DoseAtIndex(doseIndex).From + offset) * ratio);
            var right = (int)((range.To - dilutionSeries.DoseAtIndex(doseIndex).From + offset) * ratio);
            var verticalSubDevisions = dilutionSeries.Count;
            var vertRatio = (double)roiPanelControl.NavPanelHeight / verticalSubDevisions;
            var top = (int)(doseIndex * vertRatio);
            var bottom = (int)((doseIndex + 1) * vertRatio);
            return new Rectangle(left, top, right - left, bottom - top);
        }

        void OnButtonStartAnalysisClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            StartAnalysis = true;
            Close();
        }

        void OnButtonCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            StartAnalysis = false;
            Close();
        }

        void OnButtonSaveSettingsClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            StartAnalysis = false;
            Close();
        }

        /// <summary>
        /// Recomputes the default start and duration from the first segment of the control dose.
        /// For CommonEndSegment the start is stored as the distance from the control's end back to
        /// the segment start, and both values are at least 1 s. A switch to CustomSegment with the
        /// duration lock on trims all segments to equal length. The flag is updated before SetRois
        /// so the rebuild uses the new windowing.
        /// </summary>
        void OnSegmentModeChanged(object sender, RoiPanelControl.SegmentModeChangedEventArgs e)
        {
            if (e.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonStartSegment)
            {
                var controlRange = 
                    settings.SegmentedTimeRange.
                        GetTimeRangeWithin(dilutionSeries[DilutionSeries.ControlLabel]).
                            GetSegments()[0];
                settings.DefaultTimeRangeStart = controlRange.From;
                settings.DefaultTimeRangeDuration = controlRange.Duration;
            }
            else if (e.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment)
            {
                var controlRange =
                    settings.SegmentedTimeRange.GetTimeRangeWithin(dilutionSeries[DilutionSeries.ControlLabel]).
                            GetSegments()[0];
                settings.DefaultTimeRangeStart = 
                    Math.Max(dilutionSeries[DilutionSeries.ControlLabel].To - controlRange.From, Convert.Time("1 s"));
                settings.DefaultTimeRangeDuration = Math.Max(controlRange.Duration, Convert.Time("1 s"));
            }   
            else if(e.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment
                && roiPanelControl.DurationLock)
            {
                CorrectForUnequalDuration();
            }
            positionLocked = e.SegmentMode != TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment;
            SetRois();
        }

        void OnRoiPanelControlEvtMouseAction(object sender, NavPanelControl.NavigationMouseEventArgs e)
        {
            // An index of -1 means the mouse is over no navigation window.
            if (e.NavWindowIndex == -1)
                return;
            if (e.MouseMode == NavPanelControl.enMouseMode.ResizeLeft)
                ResizeRoiLeft(e.NavWindowIndex, e.RelativeXPosition);
            else if (e.MouseMode == NavPanelControl.enMouseMode.ResizeRight)
                ResizeRoiRight(e.NavWindowIndex, e.RelativeXPosition);
            else if (e.MouseMode == NavPanelControl.enMouseMode.Move)
                MoveRoi(e.NavWindowIndex, e.RelativeXPosition);
            // Redraws after every mouse event, including one that changed nothing.
            SetRois();
        }

        /// <summary>
        /// Moves the dose's first segment so it is centred on the mouse, keeping its duration. When
        /// locked, the same offset is applied to each dose; otherwise only this dose moves and its
        /// end is clamped to the dose end.
        /// </summary>
        void MoveRoi(int windowIndex, double relativePosition)
        {
            var dose = dilutionSeries.DoseAtIndex(windowIndex);
            var currentRange = 
                settings.SegmentedTimeRange.GetTimeRangeWithin(dose).GetSegments()[0];
            var newStart = GetNavStartTimestamp(relativePosition, windowIndex, currentRange.Duration);
            if (positionLocked)
            {
                // A positive offset moves the shared window earlier. The clamps keep every dose's
                // window inside the shortest dose: counted back from the end for
                // CommonEndSegment, forward from the start otherwise.
                var offset = currentRange.From - newStart;
                var minDuration = dilutionSeries.Min(x => x.Duration);
                if (settings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment)
                {
                    if (currentRange.From - offset < dose.To - minDuration)
                        offset = currentRange.From - (dose.To - minDuration);
                }
                else
                {
                    if (currentRange.From - offset + currentRange.Duration > dose.From + minDuration)
                        offset = currentRange.From - (dose.From + minDuration - currentRange.Duration);
                }
                // Integer division truncates toward zero, so 2.7 steps become 2 steps and -2.7
                // steps become -2 steps.
                offset = (offset / minMoveStep) * minMoveStep;

                if (Math.Abs(offset) < minMoveStep)
                    return;
                foreach (var d in dilutionSeries)
                {
                    var range =
                        settings.SegmentedTimeRange
                            .GetTimeRangeWithin(d)
                            .GetSegments()[0];
                    // A negative offset moves segments later: the vacated start is excluded and
                    // the shifted range included. For example, 10 s to 20 s with an offset of -3
                    // ms loses 10 s to 10.003 s and gains 10.003 s to 20.003 s.
                    if (offset < 0)
                    {
                        settings.SegmentedTimeRange.Exclude(
                            new TimeRange(range.From, range.From - offset));
                        settings.SegmentedTimeRange.Include(
                            new TimeRange(range.From - offset, range.To - offset));
                    }
                    else
                    {
                        settings.SegmentedTimeRange.Exclude(
                            new TimeRange(range.To - offset, range.To));
                        settings.SegmentedTimeRange.Include(
                            new TimeRange(range.From - offset, range.To - offset));
                    }
                }
                // Keeps the stored default start and duration in step with the shared window.
                UpdateDefaultDurations();
            }
            else
            {
                if (newStart + currentRange.Duration > dose.To)
                    newStart = dose.To - currentRange.Duration;
                if (Math.Abs(newStart - currentRange.From) < minMoveStep)
                    return;
                // Only the change from the current start is snapped to whole steps, so the start
                // keeps its alignment to its old position.
                newStart = currentRange.From +
                                         ((newStart - currentRange.From) / minMoveStep) * minMoveStep;

                var range = new TimeRange(newStart, newStart + currentRange.Duration);
                // Moving later excludes the vacated head; moving earlier excludes the vacated
                // tail. Including the full new range then fills the newly covered part.
                if (newStart > currentRange.From)
                {
                    settings.SegmentedTimeRange.Exclude(new TimeRange(currentRange.From, newStart));
                    settings.SegmentedTimeRange.Include(range);
                }
                else
                {
                    settings.SegmentedTimeRange.Exclude(
                        new TimeRange(newStart + currentRange.Duration, currentRange.To));
                    settings.SegmentedTimeRange.Include(range);
                }
            }
        }

        /// <summary>
        /// A positive offset moves the start earlier and lengthens the segment. The corrections run
        /// in this order, with the 1 s minimum last, so it takes priority over the maximum cap;
        /// only then is the result truncated to whole resize steps.
        /// </summary>
        void ResizeRoiLeft(int windowIndex, double relativePosition)
        {
            var dose = dilutionSeries.DoseAtIndex(windowIndex);
            var currentRange =
                settings.SegmentedTimeRange.GetTimeRangeWithin(dose).GetSegments()[0];
            var allRanges = settings.SegmentedTimeRange.GetSegments();
            var offset = currentRange.From - GetResizeStartTimestamp(relativePosition, windowIndex);
            offset = CorrectOffsetForCommonEnd(offset, currentRange);
            offset = CorrectOffsetForMaxDuration(offset, currentRange, allRanges);
            offset = CorrectOffsetForMinDuration(offset, currentRange, allRanges);
            offset = (offset / minResizeStep) * minResizeStep;

            if (Math.Abs(offset) < minResizeStep)
                return;
            // Only CustomSegment without a duration lock resizes a single dose. Otherwise every dose
            // changes by the same offset, which keeps their durations equal.
            if (settings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment
                && !roiPanelControl.DurationLock)
            {
                CorrectSegmentForResizeLeft(dose, offset);
            }
            else
            {
                foreach (var d in dilutionSeries)
                    CorrectSegmentForResizeLeft(d, offset);
            }
            UpdateDefaultDurations();
        }

        /// <summary>
        /// Applies a left resize to one dose's first segment. If growing would pass the dose start,
        /// the start is clamped to it and the remainder is added after the end, so the duration
        /// still grows by the full offset. For example, with the start 1 s after the dose start and
        /// an offset of 3 s, the start moves back 1 s and 2 s are appended. A negative offset cuts
        /// that much off the start.
        /// </summary>
        void CorrectSegmentForResizeLeft(InfoDose d, long offset)
        {
            var currentRange =
                settings.SegmentedTimeRange.GetTimeRangeWithin(d).GetSegments()[0];
            if (offset > 0)
            {
                var newStart = currentRange.From - offset;
                if (newStart < d.From)
                {
                    newStart = d.From;
                    settings.SegmentedTimeRange.Include(new TimeRange(
                        currentRange.To,
                        currentRange.To + offset - (currentRange.From - newStart)));
                }
                settings.SegmentedTimeRange.Include(
                    new TimeRange(newStart, currentRange.From));
            }
            else
            {
                settings.SegmentedTimeRange.Exclude(
                    new TimeRange(currentRange.From, currentRange.From - offset));
            }
        }

        /// <summary>
        /// Used only for right resizes. When locked outside CommonEndSegment it caps growth so the
        /// segment, placed at the same distance from the start of the first dose, still ends within
        /// the shortest dose. For example, a 5 s shortest dose, a start 1 s in, a 3 s duration and
        /// an offset of 2 s reach 6 s, so the offset becomes 1 s.
        /// </summary>
        long CorrectOffsetForPositionLock(long offset, TimeRange currentRange)
        {
            if (positionLocked && settings.SegmentMode != TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment)
            {
                var minDuration = dilutionSeries.Min(x => x.Duration);
                var offsetToControl = currentRange.From - dilutionSeries.DoseAtIndex(0).From;
                var minDoseRange = dilutionSeries.First(x => x.Duration == minDuration);
                if (minDoseRange.From + offsetToControl + currentRange.Duration + offset > minDoseRange.To)
                    return minDoseRange.To - (minDoseRange.From + offsetToControl + currentRange.Duration);
            }
            return offset;
        }

        /// <summary>
        /// With the duration lock in CustomSegment the cap is checked against each segment and the
        /// smallest permitted offset wins. For example, a 5 s limit with segments of 3 s and 4 s
        /// and an offset of 2 s gives candidates 2 s and 1 s, so 1 s is used.
        /// </summary>
        long CorrectOffsetForMaxDuration(long offset, TimeRange currentRange, List<TimeRange> allRanges)
        {
            // Unlocked CustomSegment has no cap. Otherwise durations may not exceed the shortest dose.
            if (settings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment
                && !roiPanelControl.DurationLock)
            {
                return offset;
            }
            var minDuration = dilutionSeries.Min(x => x.Duration);
            if (settings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment
                && roiPanelControl.DurationLock)
            {
                if (allRanges.TrueForAll(x => x.Duration + offset <= minDuration))
                    return offset;
                return allRanges.Select(x => 
                    Math.Min(minDuration, x.Duration + offset) - x.Duration).Min();
            }
            if (currentRange.Duration + offset <= minDuration)
                return offset;
            return Math.Min(minDuration, currentRange.Duration + offset) - currentRange.Duration;
        }

        /// <summary>
        /// Keeps segments at least 1 s long. With the duration lock the largest candidate wins so
        /// no segment falls below 1 s. For example, segments of 1.5 s and 3 s with an offset of -1
        /// s give -0.5 s and -1 s, so -0.5 s is used.
        /// </summary>
        long CorrectOffsetForMinDuration(long offset, TimeRange currentRange, List<TimeRange> allRanges)
        {
            var minDuration = Convert.Time("1 s");
            if (settings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment
                && roiPanelControl.DurationLock)
            {
                if (allRanges.TrueForAll(x => x.Duration + offset >= minDuration))
                    return offset;
                return allRanges.Select(x =>
                    Math.Max(minDuration, x.Duration + offset) - x.Duration).Max();
            }
            if (currentRange.Duration + offset >= minDuration)
                return offset;
            return Math.Max(minDuration, currentRange.Duration + offset) - currentRange.Duration;
        }

        /// <summary>
        /// Used only for left resizes in locked CommonEndSegment mode. The segment is measured back
        /// from the first dose's end, and growth is capped so it still fits inside the shortest
        /// dose. For example, a 5 s shortest dose, 3 s from the end to the segment start and an
        /// offset of 4 s would pass that dose's start, so the offset becomes 2 s.
        /// </summary>
        long CorrectOffsetForCommonEnd(long offset, TimeRange currentRange)
        {
            if (positionLocked && settings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment)
            {
                var minDuration = dilutionSeries.Min(x => x.Duration);
                var offsetToControl = dilutionSeries.DoseAtIndex(0).To - currentRange.From;
                var minDoseRange = dilutionSeries.First(x => x.Duration == minDuration);
                if (minDoseRange.To - offsetToControl - offset < minDoseRange.From)
                    return minDoseRange.Duration - offsetToControl;
            }
            return offset;
        }

        /// <summary>
        /// Cuts the tail of each longer segment so every segment matches the shortest one. For
        /// example, segments of 2 s and 3 s leave the 3 s segment losing its last 1 s.
        /// </summary>
        void CorrectForUnequalDuration()
        {
            var segments = settings.SegmentedTimeRange.GetSegments();
            var minDuration = segments.Min(x => x.Duration);
            if (segments.Count > 0 && segments.Any(x => x.Duration != minDuration))
            {
                foreach (var s in segments)
                {
                    if (s.Duration != minDuration)
                    {
                        var rangeToRemove = new TimeRange(s.From + minDuration, s.To);
                        settings.SegmentedTimeRange.Exclude(rangeToRemove);
                    }
                }
            }
        }

        /// <summary>
        /// Only in locked modes: stores where the first dose's segment sits as the default start
        /// and duration. The start is measured back from the dose end for CommonEndSegment and
        /// forward from the dose start otherwise.
        /// </summary>
        void UpdateDefaultDurations()
        {
            if (positionLocked)
            {
                var dose = dilutionSeries.DoseAtIndex(0);
                var controlRange =
                    settings.SegmentedTimeRange.GetTimeRangeWithin(dose).GetSegments()[0];
                if (settings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment)
                {
                    settings.SetDefaultStartDurationUnchecked(dose.To - controlRange.From, controlRange.Duration);
                }
                else
                {
                    settings.SetDefaultStartDurationUnchecked(controlRange.From - dose.From, controlRange.Duration);
                }
            }
        }

        /// <summary>
        /// Mirror of ResizeRoiLeft for the end: a positive offset moves the end later. The
        /// position-lock check replaces the common-end check, and the same maximum, minimum and
        /// step rules follow.
        /// </summary>
        void ResizeRoiRight(int windowIndex, double relativePosition)
        {
            var dose = dilutionSeries.DoseAtIndex(windowIndex);
            var currentRange =
                settings.SegmentedTimeRange.GetTimeRangeWithin(dose).GetSegments()[0];
            var allRanges = settings.SegmentedTimeRange.GetSegments();
            var offset = GetResizeStopTimestamp(relativePosition, windowIndex) - currentRange.To;
            offset = CorrectOffsetForPositionLock(offset, currentRange);
            offset = CorrectOffsetForMaxDuration(offset, currentRange, allRanges);
            offset = CorrectOffsetForMinDuration(offset, currentRange, allRanges);
            offset = (offset / minResizeStep) * minResizeStep;

            if (Math.Abs(offset) < minResizeStep)
                return;
            if (settings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment
                && !roiPanelControl.DurationLock)
            {
                CorrectSegmentForResizeRight(dose, offset);
            }
            else
            {
                foreach (var d in dilutionSeries)
                    CorrectSegmentForResizeRight(d, offset);
            }
            UpdateDefaultDurations();
        }

        /// <summary>
        /// If growing would pass the dose end, the end is clamped to it and the remainder is added
        /// before the start. For example, with the end 1 s before the dose end and an offset of 3
        /// s, 1 s is added at the end and 2 s in front. A negative offset cuts that much off the
        /// end.
        /// </summary>
        void CorrectSegmentForResizeRight(InfoDose d, long offset)
        {
            var currentRange =
                settings.SegmentedTimeRange.GetTimeRangeWithin(d).GetSegments()[0];
            if (offset > 0)
            {
                var newStop = currentRange.To + offset;
                if (newStop > d.To)
                {
                    newStop = d.To;
                    settings.SegmentedTimeRange.Include(new TimeRange(
                        currentRange.From - (offset - (d.To - currentRange.To)),
                        currentRange.From));
                }
                settings.SegmentedTimeRange.Include(
                    new TimeRange(currentRange.To, newStop));
            }
            else
            {
                settings.SegmentedTimeRange.Exclude(
                    new TimeRange(currentRange.To + offset, currentRange.To));
            }
        }

        /// <summary>
        /// Converts a mouse position, taken as a fraction of the panel width, into a window start.
        /// The CommonEndSegment shift used in drawing is undone, half the window width is
        /// subtracted to centre it, and the result is clamped and snapped down to the tick grid.
        /// For example, position 0.5 with totalDuration 10 s, dose start 20 s and a 2 s window
        /// gives 25 s - 1 s = 24 s. The upper clamp uses totalDuration, so for a shorter dose the
        /// result can lie past its end, and MoveRoi clamps it further.
        /// </summary>
        long GetNavStartTimestamp(double relativePosition, int doseIndex, long windowWidth)
        {
            var dose = dilutionSeries.DoseAtIndex(doseIndex);
            var offset = settings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment
                           ?
                               dilutionSeries.Max(x => x.Duration) - dose.Duration
                           : 0;
            var newStart = (long) (relativePosition * totalDuration) + dose.From - offset;
            newStart -= windowWidth / 2;
            newStart = Math.Max(dose.From, newStart);
            newStart = Math.Min(dose.From + totalDuration - windowWidth, newStart);
            newStart = dose.From + ((newStart - dose.From) / tick) * tick;
            return newStart;
        }

        /// <summary>
        /// Same conversion for the left edge of a resize, without centring; the result lies between
        /// the dose start and the dose start plus totalDuration.
        /// </summary>
        long GetResizeStartTimestamp(double relativePosition, int doseIndex)
        {
            var dose = dilutionSeries.DoseAtIndex(doseIndex);
            var offset = settings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment
                            ? 
                                dilutionSeries.Max(x => x.Duration) - dose.Duration
                            : 0;
            var newStart = (long) (relativePosition * totalDuration) + dose.From - offset;
            newStart = Math.Max(dose.From, newStart);
            newStart = Math.Min(dose.From + totalDuration, newStart);
            newStart = dose.From + ((newStart - dose.From) / tick) * tick;
            return newStart;
        }

        /// <summary>
        /// Same conversion for the right edge of a resize.
        /// </summary>
        long GetResizeStopTimestamp(double relativePosition, int doseIndex)
        {
            var dose = dilutionSeries.DoseAtIndex(doseIndex);
            var offset = settings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment
                           ? 
                                dilutionSeries.Max(x => x.Duration) - dose.Duration
                            : 0;
            var newStop = (long) (relativePosition * totalDuration) + dose.From - offset;
            newStop = Math.Max(dose.From, newStop);
            newStop = Math.Min(dose.From + totalDuration, newStop);
            newStop = dose.From + ((newStop - dose.From) / tick) * tick;
            return newStop;
        }

        /// <summary>
        /// Rectangles are stored in pixels, so a size change rebuilds them from the time ranges.
        /// </summary>
        void OnRoiPanelControlSizeChanged(object sender, EventArgs e)
        {
            Populate();
        }

        /// <summary>
        /// Updates are ignored unless the duration is relative. Each one updates that dose's
        /// binning, and only every 200th call also refreshes the channel display.
        /// </summary>
        public void UpdateChannelBinning(string dose, Binning binning, bool isRelativeDuration)
        {
            if (!isRelativeDuration)
                return;
            roiPanelControl.UpdateRawDataBinning(dilutionSeries.IndexOf(dose), binning);
            updateCount++;
            updateCount %= 200;
            if (updateCount == 0)
                UpdateNavDisplay(dilutionSeries.IndexOf(dose));
        }

        public void UpdateNavDisplay(string dose)
        {
            UpdateNavDisplay(dilutionSeries.IndexOf(dose));
        }

        /// <summary>
        /// Bins the timestamps against a synthetic control dose that spans 0 to totalDuration. The
        /// timestamps are first shifted so that zero is the start of their own dose, which places
        /// them in that range.
        /// </summary>
        public void MakeNavigationRaster(string dose, List<long> timeStamps)
        {
            var control = new InfoDose(DilutionSeries.ControlLabel, 0);
            control.SetTimeRange(new TimeRange(0, totalDuration));
            var binning = new EventBinning(currentWell, dilutionSeries.IndexOf(dose), 4000, tick, control);
            if (timeStamps.Count > 0)
            {
                timeStamps =
                    timeStamps.Select(x => x - dilutionSeries[dose].From).ToList();
            }
            binning.Add(timeStamps);
            roiPanelControl.UpdateEventBinning(dilutionSeries.IndexOf(dose), binning.GetAll());
        }

        /// <summary>
        /// Lets UpdateNavDisplay post itself to the UI thread through BeginInvoke.
        /// </summary>
        delegate void DelegateUpdateNavDisplay(int channel);

        /// <summary>
        /// Calls from other threads are posted to the UI thread and return at once. The in-progress
        /// flag is checked and set on the UI thread, and after the await it is cleared there too,
        /// so a refresh that is already running drops new requests. The channel update runs on a
        /// worker thread. If the control has been disposed, the ObjectDisposedException is caught
        /// and the worker task ends without an error.
        /// </summary>
        async void UpdateNavDisplay(int channel)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateUpdateNavDisplay(UpdateNavDisplay), channel);
                return;
            }
            if (navUpdateInProgress)
                return;
            var currentChans = GetCurrentChannels();
            navUpdateInProgress = true;
            await Task.Run(() =>
            {
                try
                {
                    roiPanelControl.UpdateChannels(currentChans, conversionFactor);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            });
            navUpdateInProgress = false;
        }

        /// <summary>
        /// Every dose index from 0 to Count - 1, so every refresh redraws all channels.
        /// </summary>
        List<int> GetCurrentChannels()
        {
            return Enumerable.Range(0, dilutionSeries.Count).ToList();
        }

        /// <summary>
        /// Covers the case where the panel loads after Initialize has already stored the settings.
        /// </summary>
        void OnRoiPanelControlLoad(object sender, EventArgs e)
        {
            Populate();
        }

        /// <summary>
        /// IsShowing is true only between Load and FormClosed.
        /// </summary>
        void OnRoiSelectionDlgLoad(object sender, EventArgs e)
        {
            IsShowing = true;
        }

        void OnRoiSelectionDlgFormClosed(object sender, FormClosedEventArgs e)
        {
            IsShowing = false;
        }
    }
}
