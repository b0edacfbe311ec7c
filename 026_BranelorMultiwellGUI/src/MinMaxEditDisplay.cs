/*
 * Shows the mean traces of a Cardio average response as overlays, one per dose, and puts one
 * draggable minimum marker and one draggable maximum marker on each trace. SetMinMaxTraces adds
 * the traces. SetMinMaxPoints turns each dose's MinMax into two marker definitions, registers them
 * as time stamp entities, records them by internal ID and then creates the visible markers. Chart
 * drag and legend events arrive at OnMarkerDragged and OnLegendClicked, which use that recorded
 * mapping to re-raise them as well, dose and min/max events. SetMinMaxPoints therefore has to run
 * before markers can be dragged or positioned.
 */
using Branelor.DataStream;
using Branelor.MeaTraceAndTChart;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Utilities;
using Branelor.TChart.FastLine;
using static Branelor.TChart.FastLine.MarkerTool;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// Display lets the user edit the min max traces of the average response
    /// </summary>
    public class MinMaxEditDisplay : SegmentDisplay
    {
        // The Cardio application gives this display an averages chart.
        private new MeaTraceAndTChartAverages Display => (MeaTraceAndTChartAverages)base.Display;

        /// <summary>
        /// Tells apart the two markers of a dose; it picks the pointer style, the MinMax fields
        /// that are read and the " Min"/" Max" legend suffix.
        /// </summary>
        public enum enMinMaxType
        {
            Minimum,
            Maximum
        }

        /// <summary>
        /// Input to SetMinMaxPoints for one dose; Visible sets both whether the dose's markers are
        /// shown and whether they can be dragged.
        /// </summary>
        public class MinMaxVisibility
        {
            public bool Visible
            {
                get;
            }

            public MinMax MinMax
            {
                get;
            }

            public MinMaxVisibility(MinMax minMax, bool visible)
            {
                this.MinMax = minMax;
                this.Visible = visible;
            }
        }

        /// <summary>
        /// Dose is the marker legend title with its four-character " Min" or " Max" suffix removed,
        /// so it matches the dose label.
        /// </summary>
        public class MinMaxLegendClickedEventArgs : EventArgs
        {
            public string Dose
            {
                get;
            }

            public bool Checked
            {
                get;
            }

            public int WellID
            {
                get;
            }

            public MinMaxLegendClickedEventArgs(int wellID, string dose, bool isChecked)
            {
                this.Dose = dose;
                this.Checked = isChecked;
                this.WellID = wellID;
            }
        }

        /// <summary>
        /// TimeStamp and Amplitude are the chart's X and Y for the marker at this step of the drag.
        /// </summary>
        public class MinMaxMarkerDraggedEventArgs : EventArgs
        {
            public MinMaxMarkerDraggedEventArgs(int wellID, int doseIndex, enMinMaxType markerType, long timeStamp, long amplitude)
            {
                this.WellID = wellID;
                this.DoseIndex = doseIndex;
                this.MarkerType = markerType;
                this.TimeStamp = timeStamp;
                this.Amplitude = amplitude;
            }

            public int WellID
            {
                get;
            }

            public int DoseIndex
            {
                get;
            }

            public long TimeStamp
            {
                get;
            }

            public long Amplitude
            {
                get;
            }

            public enMinMaxType MarkerType
            {
                get;
            }
        }

        /// <summary>
        /// Raised once when a drag ends, after the last dragged event for that drag.
        /// </summary>
        public class MinMaxMarkerDragFinished : EventArgs
        {
            public MinMaxMarkerDragFinished(int wellID, int doseIndex)
            {
                this.DoseIndex = doseIndex;
                this.WellID = wellID;
            }

            public int WellID
            {
                get;
            }

            public int DoseIndex
            {
                get;
            }
        }

        /// <summary>
        /// MarkerEntityID is the signed marker index from DoseIndexToMinMarkerIndex or
        /// DoseIndexToMaxMarkerIndex, not the chart's internal ID.
        /// </summary>
        private class MinMaxMarkerDefinition
        {
            public MinMaxMarkerDefinition(int markerEntityID, int doseIndex, string label, Color color,
                MinMax minMax, enMinMaxType markerType, bool visible)
            {
                this.MarkerEntityID = markerEntityID;
                this.DoseIndex = doseIndex;
                this.Label = label;
                this.MinMax = minMax;
                this.Color = color;
                this.MarkerType = markerType;
                this.Visible = visible;
            }

            public int MarkerEntityID
            {
                get;
            }

            public int DoseIndex
            {
                get;
            }

            public string Label
            {
                get;
            }

            public MinMax MinMax
            {
                get;
            }

            public Color Color
            {
                get;
            }

            public enMinMaxType MarkerType
            {
                get;
            }

            
            public bool Visible
            {
                get;
            }
        }

        /// <summary>
        /// Read by MakeMinMaxEventMarker, so a change only affects markers registered by later
        /// SetMinMaxPoints calls.
        /// </summary>
        public MarkerTool.enPointerStyle MinPointerStyle { get; set; }

        public MarkerTool.enPointerStyle MaxPointerStyle { get; set; }

        /// <summary>
        /// Keyed by the internal ID from Settings.GetInternalTimeStampID, which is the ID the chart
        /// reports in MarkerDragEventArgs.MarkerEntity. Re-registering a marker overwrites its
        /// entry, and entries are never removed.
        /// </summary>
        private Dictionary<int, MinMaxMarkerDefinition> internalMarkerIDToDefinition = new Dictionary<int, MinMaxMarkerDefinition>();

        /// <summary>
        /// True from the first drag event until the event that reports the drag as finished.
        /// </summary>
        public bool MinMaxEditInProgress
        {
            get;
            private set;
        }

        public event EventHandler<MinMaxLegendClickedEventArgs> EvtMinMaxLegendClicked;

        public event EventHandler<MinMaxMarkerDraggedEventArgs> EvtMinMaxMarkerDragged;

        public event EventHandler<MinMaxMarkerDragFinished> EvtMinMaxMarkerDragFinished;

        /// <summary>
        /// By default minimum markers are horizontal lines and maximum markers vertical lines; the
        /// mean trace and the raw trace are hidden so only the per-dose overlays show.
        /// </summary>
        public MinMaxEditDisplay(int id, string name, bool asynchron)
            : base(id, name, asynchron, MultiwellSettings.enApplication.Cardio, MeaTraceAndTChartAverages.enOverlayMode.OverlayOnly)
        {
            this.MinPointerStyle = MarkerTool.enPointerStyle.HorizontalLine;

            this.MaxPointerStyle = MarkerTool.enPointerStyle.VerticalLine;

            this.Display.ShowMeanTraceInOverlay = false;

            this.Display.Settings.MeaTraceVisible = false;

            this.Display.SetTChartNumericUpDownPreLimits(new decimal(-1000), new decimal(1000));

            this.Display.EvtLegendClicked += OnLegendClicked;

            this.Display.EvtMarkerDragged += OnMarkerDragged;

            this.MinMaxEditInProgress = false;
        }

        private void OnLegendClicked(object sender, FastLine.LegendClickedEventArgs e)
        {
            string doseOrLabel = e.SeriesTitle;

            // Only marker legend entries are handled. Their titles come from MakeMinMaxMarkers, so
            // "10 Min" becomes "10"; both suffixes are four characters long.
            if (e.Type == "Points")
            {
                doseOrLabel = doseOrLabel.Substring(0, doseOrLabel.Length - 4);// Remove the " Min" / " Max" appendix of the label

                this.EvtMinMaxLegendClicked?.Invoke(this, new MinMaxLegendClickedEventArgs(Settings.WellID, doseOrLabel, e.Checked));
            }
        }

        private void OnMarkerDragged(object sender, MarkerDragEventArgs e)
        {
            this.MinMaxEditInProgress = true;
            // The lookup throws KeyNotFoundException for a marker that was not registered through
            // SetMinMaxPoints.
            int doseIndex = this.internalMarkerIDToDefinition[e.MarkerEntity].DoseIndex;
            enMinMaxType markerType = this.internalMarkerIDToDefinition[e.MarkerEntity].MarkerType;

            // Raised on every drag step, including the final one, so listeners can follow the
            // marker while it moves.
            EvtMinMaxMarkerDragged?.Invoke(this, new MinMaxMarkerDraggedEventArgs(Settings.WellID, doseIndex, markerType, e.X, e.Y));

            // When the drag ends, the dragged event above has already carried the final position
            // before the finished event is raised.
            if (e.Finished)
            {
                EvtMinMaxMarkerDragFinished?.Invoke(this, new MinMaxMarkerDragFinished(Settings.WellID, doseIndex));

                this.MinMaxEditInProgress = false;
            }
        }

        public void SetMinMarkerPosition(int doseIndex, long timeStamp, long amplitude)
        {
            // The dose's markers are expected to have been created by SetMinMaxPoints; the signed
            // marker index is turned into the chart's internal ID before the marker is moved.
            int minMarkerIndex = DoseIndexToMinMarkerIndex(doseIndex);

            int internalEntityID = Settings.GetInternalTimeStampID(minMarkerIndex);

            Display.SetMarkerPosition(internalEntityID, 0, timeStamp, amplitude, true);
        }

        public void SetMaxMarkerPosition(int doseIndex, long timeStamp, long amplitude)
        {
            int maxMarkerIndex = DoseIndexToMaxMarkerIndex(doseIndex);

            int internalEntityID = Settings.GetInternalTimeStampID(maxMarkerIndex);

            Display.SetMarkerPosition(internalEntityID, 0, timeStamp, amplitude, true);
        }

        public void SetMarkerTransparency(int doseIndex, int transparency)
        {
            int minMarkerIndex = DoseIndexToMinMarkerIndex(doseIndex);
            int maxMarkerIndex = DoseIndexToMaxMarkerIndex(doseIndex);

            // Markers are looked up by their signed index, so a dose with no registered markers is
            // skipped here and nothing changes for it.
            if (Settings.GetAllTimeStampIDs().Contains(minMarkerIndex))
            {
                Display.Settings.MarkerEntitySettings[Settings.GetInternalTimeStampID(minMarkerIndex)].Transparency = transparency;
            }

            if (Settings.GetAllTimeStampIDs().Contains(maxMarkerIndex))
            {
                Display.Settings.MarkerEntitySettings[Settings.GetInternalTimeStampID(maxMarkerIndex)].Transparency = transparency;
            }
        }

        /// <summary>
        /// Visibility and movability are switched together, so a hidden marker can't be dragged.
        /// </summary>
        public void ActivateMinMaxMarkers(int doseIndex, bool active)
        {
            int minMarkerIndex = DoseIndexToMinMarkerIndex(doseIndex);
            int maxMarkerIndex = DoseIndexToMaxMarkerIndex(doseIndex);

            if (Settings.GetAllTimeStampIDs().Contains(minMarkerIndex))
            {
                Display.Settings.MarkerEntitySettings[Settings.GetInternalTimeStampID(minMarkerIndex)].Visible = active;
                Display.SetMarkerMovable(Settings.GetInternalTimeStampID(minMarkerIndex), active);
            }

            if (Settings.GetAllTimeStampIDs().Contains(maxMarkerIndex))
            {
                Display.Settings.MarkerEntitySettings[Settings.GetInternalTimeStampID(maxMarkerIndex)].Visible = active;
                Display.SetMarkerMovable(Settings.GetInternalTimeStampID(maxMarkerIndex), active);
            }
        }

        /// <summary>
        /// Painting is suspended while the overlays are added, so the chart repaints once for all
        /// doses and not once per trace.
        /// </summary>
        public void SetMinMaxTraces(Dictionary<string, Average> minMaxTraces)
        {
            Display.Suspend(true);

            Display.SetAutoRepaintMode(false);

            var segmentDatas = new Dictionary<string, DataSegment<int>>();
            foreach (string dose in minMaxTraces.Keys)
            {
                // The dose label is the overlay key; GetTraceColors later looks up marker colours
                // by the same label, so it has to match the keys passed to SetMinMaxPoints.
                Average minMaxTrace = minMaxTraces[dose];
                var tracesOfChannels = new Dictionary<int, int[]>();
                // Only the Mean array of each Average is drawn, and it goes on the first selected
                // channel.
                tracesOfChannels.Add(GetChannelId(), minMaxTrace.Mean);

                var dataSegment = new DataSegment<int>(0, minMaxTrace.PreInterval, false, tracesOfChannels, -1);

                segmentDatas.Add(dose, dataSegment);
            }

            Display.AddTracesToOverlay(GetChannelId(), segmentDatas);
            Display.SetAutoRepaintMode(true);
            Display.Resume(true);
        }

        /// <summary>
        /// The order matters: the entities are registered before MakeMinMaxMarkers, which reads
        /// their entity settings by internal ID.
        /// </summary>
        public void SetMinMaxPoints(DilutionSeries series, Dictionary<string, MinMaxVisibility> minMax)
        {
            Display.Suspend(true);

            Display.SetAutoRepaintMode(false);

            List<MinMaxMarkerDefinition> markerDefinitions = MakeMarkerDefinitions(series, minMax);

            RegisterMinMaxMarkers(markerDefinitions);

            MakeMinMaxMarkers(markerDefinitions);

            Display.SetAutoRepaintMode(true);

            Display.Resume(true);
        }

        private int GetChannelId()
        {
            // All overlays and markers of this display sit on the first selected channel.
            return Display.SelectedChannelIDs[0];
        }

        /// <summary>
        /// Builds two definitions per dose, minimum first and then maximum, both sharing the dose's
        /// label, colour, MinMax and visibility.
        /// </summary>
        private List<MinMaxMarkerDefinition> MakeMarkerDefinitions(DilutionSeries series, Dictionary<string, MinMaxVisibility> minMaxDict)
        {
            var markerDefinitions = new List<MinMaxMarkerDefinition>();
            var traceColors = Display.GetTraceColors(GetChannelId());

            foreach (var entry in minMaxDict)
            {
                int doseIndex = series.IndexOf(entry.Key);
                // Magenta is used when the dose has no overlay trace, for example when
                // SetMinMaxTraces was not called for it.
                Color traceColor = traceColors.ContainsKey(entry.Key) ? traceColors[entry.Key] : Color.Magenta;
                markerDefinitions.Add(new MinMaxMarkerDefinition(DoseIndexToMinMarkerIndex(doseIndex), doseIndex, entry.Key, traceColor, entry.Value.MinMax, enMinMaxType.Minimum, entry.Value.Visible));
                markerDefinitions.Add(new MinMaxMarkerDefinition(DoseIndexToMaxMarkerIndex(doseIndex), doseIndex, entry.Key, traceColor, entry.Value.MinMax, enMinMaxType.Maximum, entry.Value.Visible));
            }

            return markerDefinitions;
        }

        private void RegisterMinMaxMarkers(List<MinMaxMarkerDefinition> markerDefinitions)
        {
            // Creates one stream entity and one marker setting per definition, both keyed by the
            // signed marker index. A repeated index makes Dictionary.Add throw.
            var inputTimeStampStream = new InfoStreamTimeStamp();

            var registerEntities = new Dictionary<int, BaseDisplaySettings.EventMarkerSettings>();

            foreach (var markerDefinition in markerDefinitions)
            {
                inputTimeStampStream.Entities.Add(MakeMinMaxTimeStampStreamEntry(markerDefinition.MarkerEntityID, markerDefinition.Label));
                registerEntities.Add(markerDefinition.MarkerEntityID, MakeMinMaxEventMarker(markerDefinition.MarkerEntityID, markerDefinition.MarkerType, markerDefinition.Color));
            }

            this.SetInputTimeStampStream(inputTimeStampStream);
            RegisterTimeStampEntities(registerEntities);

            // Filled after RegisterTimeStampEntities, and existing keys are overwritten, so a
            // second call replaces the definitions of the same doses.
            foreach (var markerDefinition in markerDefinitions)
            {
                this.internalMarkerIDToDefinition[this.Settings.GetInternalTimeStampID(markerDefinition.MarkerEntityID)] = markerDefinition;
            }
        }

        private BaseDisplaySettings.EventMarkerSettings MakeMinMaxEventMarker(int entityID, enMinMaxType markerType, Color markerColor)
        {
            // Markers are 6 by 6 pixels and are placed with PointToPeak.
            var pointerStyle = markerType == enMinMaxType.Minimum ? this.MinPointerStyle : this.MaxPointerStyle;
            const int pointerSize = 6;

            return new BaseDisplaySettings.EventMarkerSettings(entityID, pointerStyle, new Size(pointerSize, pointerSize), enMarkerPos.PointToPeak, markerColor);
        }

        private InfoTimeStamp MakeMinMaxTimeStampStreamEntry(int entityID, string label)
        {
            // SourceChannels starts empty; MakeMinMaxMarkers later sets the selected channel on
            // the marker settings.
            var timeStampEntityInfo = new InfoTimeStamp();
            timeStampEntityInfo.ID = entityID;
            timeStampEntityInfo.Label = label;
            timeStampEntityInfo.SourceChannels = new Dictionary<int, InfoChannel>();
            return timeStampEntityInfo;
        }

        private void MakeMinMaxMarkers(IEnumerable<MinMaxMarkerDefinition> markerDefinitions)
        {
            foreach (var markerDefinition in markerDefinitions)
            {
                int internalEntityID = this.Settings.GetInternalTimeStampID(markerDefinition.MarkerEntityID);
                // A minimum marker takes MinTimeStamp and Min, and a maximum marker takes
                // MaxTimeStamp and Max, from the same MinMax.
                long timeStamp = markerDefinition.MarkerType == enMinMaxType.Minimum ? markerDefinition.MinMax.MinTimeStamp : markerDefinition.MinMax.MaxTimeStamp;
                long amplitude = markerDefinition.MarkerType == enMinMaxType.Minimum ? markerDefinition.MinMax.Min : markerDefinition.MinMax.Max;

                Display.Settings.MarkerEntitySettings[internalEntityID].SourceChannels = new List<int> { GetChannelId() };//Needed to show marker

                // One time stamp event whose start and end are both at the marker's time, carrying
                // that single time.
                var timeStamp_userPoint = new DataTimeStamp(markerDefinition.MarkerEntityID, timeStamp, timeStamp, false, new long[] { timeStamp });

                //We have to create at least one time stamp event, otherwise there will be an exception. We don't show the event, 
                //so the user does not notice this
                AddEventsForTimeStamps(markerDefinition.MarkerEntityID, timeStamp_userPoint, new List<long> { amplitude }, true);

                // Always listed in the legend, even when hidden, so the user can click the entry
                // and OnLegendClicked can report the dose.
                Display.SetMarkerMovable(internalEntityID, markerDefinition.Visible);
                Display.Settings.MarkerEntitySettings[internalEntityID].VisibilityInLegend = true;
                // The suffix here is the one OnLegendClicked removes by length.
                Display.Settings.MarkerEntitySettings[internalEntityID].Title = markerDefinition.Label + (markerDefinition.MarkerType == enMinMaxType.Minimum ? " Min" : " Max");
                Display.Settings.MarkerEntitySettings[internalEntityID].Visible = markerDefinition.Visible;
            }
        }

        /// <summary>
        /// Works by the overlay label, which is the dose string used in SetMinMaxTraces.
        /// </summary>
        public void SetTraceTransparency(string label, int transparency)
        {
            this.Display.SetTraceTransparency(label, transparency);
        }

        /// <summary>
        /// Works by the overlay label, which is the dose string used in SetMinMaxTraces.
        /// </summary>
        public void SetTraceWidth(string label, int width)
        {
            this.Display.SetTraceWidth(label, width);
        }

        /// <summary>
        /// The base reset runs between Suspend(false) and Resume(false), so the chart is not
        /// redrawn while it is being reset.
        /// </summary>
        public override void ResetDisplay()
        {
            this.Display.Suspend(false);

            base.ResetDisplay();

            this.Display.Resume(false);
        }

        /// <summary>
        /// Only the trace is removed; the dose's markers and their entries in
        /// internalMarkerIDToDefinition stay.
        /// </summary>
        public void RemoveTraceFromOverlay(string dose)
        {
            this.Display.RemoveTraceFromOverlay(GetChannelId(), dose);
        }

        /// <summary>
        /// Converts a dose index into the index of the minimum marker
        /// </summary>
        /// <remarks>
        /// There is a correspondance between the dose index i and the index of the minimum marker -(i + 1)
        /// </remarks>
        /// <param name="doseIndex">A dose index</param>
        /// <returns>Returns the index of the minimum marker that corresponds to the dose index</returns>
        private int DoseIndexToMinMarkerIndex(int doseIndex)
        {
            // Dose 0 gives -1 and dose 2 gives -3, while the maximum markers give 1 and 3. Minimum
            // and maximum indices never collide and are never 0, so the markers of all doses fit
            // in one ID space.
            return (-doseIndex - 1);
        }

        /// <summary>
        /// Converts a dose index into the index of the maximum marker
        /// </summary>
        /// <remarks>
        /// There is a correspondance between the dose index i and the index of the maximum marker i + 1
        /// </remarks>
        /// <param name="doseIndex">A dose index</param>
        /// <returns>Returns the index of the maximum marker that corresponds to the dose index</returns>
        private int DoseIndexToMaxMarkerIndex(int doseIndex)
        {
            // Dose 0 gives 1 and dose 2 gives 3, the positive counterparts of the minimum indices.
            return (doseIndex + 1);
        }
    }
}
