/*
 * Shows the averaged cardio traces of the first selected channel as overlays, puts one draggable T
 * marker on each dose, and reports the user's edits as events. SetAverages adds one mean trace per
 * dose. SetQTIntervals builds marker definitions, registers them as timestamp entities, then
 * places the markers at each interval's T position. Chart drag and legend events are turned into
 * settings entity IDs and dose labels before they are raised again. Two toolstrip combo boxes
 * choose the T detection target and the parameter set, and the userAction flag keeps changes made
 * from code from raising events.
 */
using Branelor.CardioTools;
using Branelor.DataStream;
using Branelor.MeaTraceAndTChart;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Utilities;
using Branelor.TChart.FastLine;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI
{
    // Cardio Display
    public class QTEditDisplay : SegmentDisplay, IDisposable
    {
        // The Cardio application gives this display an averages chart.
        private new MeaTraceAndTChartAverages Display => (MeaTraceAndTChartAverages)base.Display;

        /// <summary>
        /// Carries the channel, the dose label with the " T" title suffix already removed, and the
        /// legend checkbox state.
        /// </summary>
        public class QTLegendClickedEventArgs : EventArgs
        {
            public QTLegendClickedEventArgs(int channelID, string dose, bool @checked)
            {
                Dose = dose;
                Checked = @checked;
                ChannelID = channelID;
            }

            public string Dose { get; private set; }

            public bool Checked { get; private set; }

            public int ChannelID { get; private set; }
        }

        /// <summary>
        /// DoseIndex is the settings timestamp entity ID, and MakeQTMarkerDefinitions takes that ID
        /// from the dose's index in the dilution series. TimeStamp and Amplitude are the drag's X
        /// and Y.
        /// </summary>
        public class QTMarkerDraggedEventArgs : EventArgs
        {
            public QTMarkerDraggedEventArgs(int chID, int doseIndex, long timeStamp, long amplitude)
            {
                ChannelID = chID;
                DoseIndex = doseIndex;
                TimeStamp = timeStamp;
                Amplitude = amplitude;
            }

            public int ChannelID { get; private set; }

            public int DoseIndex { get; private set; }

            public long TimeStamp { get; private set; }

            public long Amplitude { get; private set; }
        }

        /// <summary>
        /// Raised after the last dragged event of a drag, once the chart reports the drag finished.
        /// </summary>
        public class QTMarkerDragFinished : EventArgs
        {
            public QTMarkerDragFinished(int channelID, int doseIndex)
            {
                DoseIndex = doseIndex;
                ChannelID = channelID;
            }

            public int ChannelID { get; private set; }

            public int DoseIndex { get; private set; }
        }

        /// <summary>
        /// Carries the T detection target the user picked in the selection combo box.
        /// </summary>
        public class QTSelectionEventArgs : EventArgs
        {
            public QTSelectionEventArgs(enTDetectionTarget selectionAlgorithm)
            {
                SelectionAlgorithm = selectionAlgorithm;
            }

            public enTDetectionTarget SelectionAlgorithm { get; private set; }
        }

        /// <summary>
        /// ParameterSetName is the combo box text, so it can also be "User Defined". This class
        /// always sends GlobalExtremum as the target.
        /// </summary>
        public class QTParameterSetEventArgs : EventArgs
        {
            public QTParameterSetEventArgs(string parameterSetName, enTDetectionTarget detectionTarget)
            {
                ParameterSetName = parameterSetName;
                DetectionTarget = detectionTarget;
            }

            public string ParameterSetName { get; private set; }

            public enTDetectionTarget DetectionTarget { get; private set; }
        }

        /// <summary>
        /// Pairs a dose's averaged QT interval with whether its marker is shown and movable.
        /// </summary>
        public class QTIntervalVisibility
        {
            public bool Visible { get; }

            public QTIntervalAve QT { get; }

            public QTIntervalVisibility(QTIntervalAve qt, bool visible)
            {
                QT = qt;
                Visible = visible;
            }
        }

        /// <summary>
        /// Toolstrip controls created in MakeTChartToolStrip and released in Dispose(bool).
        /// </summary>
        private ToolStripComboBox comboBoxSelection;
        private ToolStripComboBox comboBoxParameter;
        private ToolStripButton buttonSelectionBack;
        private ToolStripButton buttonSelectionNext;
        private ToolStripButton buttonParameterBack;
        private ToolStripButton buttonParameterNext;

        // dispose flag
        private bool disposed;

        public event EventHandler<QTLegendClickedEventArgs> EvtQTLegendClicked;

        public event EventHandler<QTMarkerDraggedEventArgs> EvtQTMarkerDragged;

        public event EventHandler<QTMarkerDragFinished> EvtQTMarkerDragFinished;

        public event EventHandler<QTSelectionEventArgs> EvtQTSelection;

        public event EventHandler<QTParameterSetEventArgs> EvtQTParameterSet;

        /// <summary>
        /// Pointer style for markers whose interval was changed by hand. AutomaticQTPointerStyle
        /// covers the rest. Both are read whenever a marker is created or moved from code.
        /// </summary>
        public MarkerTool.enPointerStyle ManualQTPointerStyle { get; set; }

        public MarkerTool.enPointerStyle AutomaticQTPointerStyle { get; set; }

        /// <summary>
        /// True from the first drag event until the chart reports the drag finished.
        /// </summary>
        public bool QTEditInProgress { get; private set; }

        /// <summary>
        /// Set to false while SetQTSelectionAlgorithm or SetQTParameterSet change a combo box, so
        /// the SelectedIndexChanged handlers raise no event.
        /// </summary>
        private bool userAction = true;

        /// <summary>
        /// Uses overlay-only mode with the mean trace hidden, so only the per-dose traces and their
        /// T markers are drawn.
        /// </summary>
        public QTEditDisplay(int id, string name, bool asynchron)
            : base(id, name, asynchron, MultiwellSettings.enApplication.Cardio, MeaTraceAndTChartAverages.enOverlayMode.OverlayOnly)
        {
            ManualQTPointerStyle = MarkerTool.enPointerStyle.XCross;
            AutomaticQTPointerStyle = MarkerTool.enPointerStyle.Square;
            Display.ShowMeanTraceInOverlay = false;

            Display.EvtLegendClicked += OnLegendClicked;
            Display.EvtMarkerDragged += OnMarkerDragged;

            MakeTChartToolStrip();

            QTEditInProgress = false;
        }

        /// <summary>
        /// Forwards every drag step. It needs at least one selected channel, because the channel is
        /// taken from index 0 of the selection.
        /// </summary>
        private void OnMarkerDragged(object sender, MarkerTool.MarkerDragEventArgs e)
        {
            QTEditInProgress = true;

            int chID = Display.SelectedChannelIDs[0];

            // MarkerTool.MarkerDragEventArgs reports the internal marker entity,
            // not the entity ID defined in the MultiwellSettings.
            // We need to get the actual entity ID to look up the DoseIndex.
            int entityID = e.MarkerEntity;
            // Maps the internal marker ID back to the settings ID by linear search. For example,
            // if settings ID 3 maps to internal 17, a drag of entity 17 is reported as 3. If
            // nothing matches, the internal ID is passed on unchanged.
            foreach (int id in Settings.GetAllTimeStampIDs())
            {
                if (Settings.GetInternalTimeStampID(id) == e.MarkerEntity)
                {
                    entityID = id;
                    break;
                }
            }

            EvtQTMarkerDragged?.Invoke(this, new QTMarkerDraggedEventArgs(chID, entityID, e.X, e.Y));

            // The finished notice follows the last position update, so listeners get the final
            // position before they commit it.
            if (e.Finished)
            {
                EvtQTMarkerDragFinished?.Invoke(this, new QTMarkerDragFinished(chID, entityID));
                QTEditInProgress = false;
            }
        }

        /// <summary>
        /// markerIndex is the settings entity ID. The pointer style is changed too, so a marker
        /// moved by hand can look different from one placed by detection. Unlike the other marker
        /// setters, there is no check that the ID is registered.
        /// </summary>
        public void SetQTMarkerPosition(int markerIndex, long timeStamp, long amplitude, bool manual = true)
        {
            int entityID = Settings.GetInternalTimeStampID(markerIndex);
            Display.SetMarkerPosition(entityID, 0, timeStamp, amplitude, true);
            Display.Settings.MarkerEntitySettings[entityID].PointerStyle = manual ? ManualQTPointerStyle : AutomaticQTPointerStyle;
        }

        /// <summary>
        /// IDs that are not registered timestamp entities are ignored.
        /// </summary>
        public void SetMarkerTransparency(int markerIndex, int transparency)
        {
            if (Settings.GetAllTimeStampIDs().Contains(markerIndex))
            {
                Display.Settings.MarkerEntitySettings[Settings.GetInternalTimeStampID(markerIndex)].Transparency = transparency;
            }
        }

        /// <summary>
        /// Only "Points" series (the T markers) raise an event. Clicks on trace legend entries are
        /// dropped.
        /// </summary>
        private void OnLegendClicked(object sender, FastLine.LegendClickedEventArgs e)
        {
            string title = e.SeriesTitle;

            if (e.Type == "Points")
            {
                // Marker titles are set in MakeQTMarkers as label + " T", so removing the last two
                // characters gives back the dose label, e.g. "Dose1 T" becomes "Dose1".
                title = title.Remove(title.Length - 2); // remove " T" at the end
                EvtQTLegendClicked?.Invoke(this, new QTLegendClickedEventArgs(Display.SelectedChannelIDs[0], title, e.Checked));
            }
        }
        /// <summary>
        /// Visibility and movability are switched together, so a hidden marker can't be dragged.
        /// </summary>
        public void ActivateQTMarker(int markerIndex, bool active)
        {
            if (Settings.GetAllTimeStampIDs().Contains(markerIndex))
            {
                Display.Settings.MarkerEntitySettings[Settings.GetInternalTimeStampID(markerIndex)].Visible = active;
                Display.SetMarkerMovable(Settings.GetInternalTimeStampID(markerIndex), active);
            }
        }

        /// <summary>
        /// Each average becomes a segment that holds only the selected channel's mean trace, keyed
        /// by its dose so later calls can address it by label.
        /// </summary>
        public void SetAverages(Dictionary<string, Average> averages)
        {
            // Repainting is held off while traces are added, so the chart redraws once after the
            // loop. Resume undoes these two steps in reverse order.
            Display.Suspend(true);
            Display.SetAutoRepaintMode(false);

            int chID = Display.SelectedChannelIDs[0];
            var overlayAdds = new Dictionary<string, DataSegment<int>>();
            foreach (string key in averages.Keys)
            {
                Average average = averages[key];
                var channelData = new Dictionary<int, int[]>();
                channelData.Add(chID, average.Mean);
                DataSegment<int> segment = new DataSegment<int>(0, average.PreInterval, false, channelData, -1);
                overlayAdds.Add(key, segment);
            }

            Display.AddTracesToOverlay(chID, overlayAdds);

            Display.SetAutoRepaintMode(true);
            Display.Resume(true);
        }

        /// <summary>
        /// The order matters. RegisterQTMarkers creates the entities that MakeQTMarkers looks up
        /// through GetInternalTimeStampID and MarkerEntitySettings, so the markers can only be
        /// built after registration.
        /// </summary>
        public void SetQTIntervals(DilutionSeries dilutionSeries, Dictionary<string, QTIntervalVisibility> qtIntervals)
        {
            Display.Suspend(true);
            Display.SetAutoRepaintMode(false);

            List<QTMarkerDefinition> markerDefinitions = MakeQTMarkerDefinitions(dilutionSeries, qtIntervals);
            RegisterQTMarkers(markerDefinitions);

            MakeQTMarkers(markerDefinitions);

            Display.SetAutoRepaintMode(true);
            Display.Resume(true);
        }

        /// <summary>
        /// Values needed to register and place one dose's T marker.
        /// </summary>
        private class QTMarkerDefinition
        {
            public QTMarkerDefinition(int markerEntityID, string label, Color color, QTIntervalAve qt, bool visible)
            {
                MarkerEntityID = markerEntityID;
                Label = label;
                Color = color;
                QTInterval = qt;
                Visible = visible;
            }

            public int MarkerEntityID { get; }

            public string Label { get; }

            public Color Color { get; }

            public QTIntervalAve QTInterval { get; }

            public bool Visible { get; }
        }

        /// <summary>
        /// The entity ID is the dose's index in the dilution series, which is what later events
        /// report as DoseIndex. The color matches the dose's trace. Doses with no trace color fall
        /// back to Magenta.
        /// </summary>
        private List<QTMarkerDefinition> MakeQTMarkerDefinitions(DilutionSeries dilutionSeries, Dictionary<string, QTIntervalVisibility> qtIntervals)
        {
            List<QTMarkerDefinition> qtMarkerDefinitions = new List<QTMarkerDefinition>();
            Dictionary<string, Color> traceColors = GetTraceColors(Display.SelectedChannelIDs[0]);
            foreach (KeyValuePair<string, QTIntervalVisibility> kvp in qtIntervals)
            {
                int markerEntityID = dilutionSeries.IndexOf(kvp.Key);
                Color color = traceColors.ContainsKey(kvp.Key) ? traceColors[kvp.Key] : Color.Magenta;
                qtMarkerDefinitions.Add(new QTMarkerDefinition(markerEntityID, kvp.Key, color, kvp.Value.QT, kvp.Value.Visible));
            }

            return qtMarkerDefinitions;
        }

        /// <summary>
        /// Builds one timestamp stream entry and one marker setting per definition, keyed by entity
        /// ID. Both are handed over only after the loop, so the entities arrive as one set.
        /// </summary>
        private void RegisterQTMarkers(IEnumerable<QTMarkerDefinition> markerDefinitions)
        {
            InfoStreamTimeStamp infoStreamTimeStamp = new InfoStreamTimeStamp();
            Dictionary<int, BaseDisplaySettings.EventMarkerSettings> qtMarkerSettings = new Dictionary<int, BaseDisplaySettings.EventMarkerSettings>();
            foreach (QTMarkerDefinition markerDefinition in markerDefinitions)
            {
                infoStreamTimeStamp.Entities.Add(MakeQTTimeStampStreamEntry(markerDefinition.MarkerEntityID, markerDefinition.Label));
                qtMarkerSettings.Add(markerDefinition.MarkerEntityID, MakeQTEventMarker(markerDefinition.MarkerEntityID, markerDefinition.QTInterval.ManuallyChanged, markerDefinition.Color));
            }
            SetInputTimeStampStream(infoStreamTimeStamp);
            RegisterTimeStampEntities(qtMarkerSettings);
        }

        /// <summary>
        /// Chooses the manual or automatic pointer style from the interval's ManuallyChanged flag.
        /// Every marker gets a 6x6 pointer anchored top-left in the dose color.
        /// </summary>
        private BaseDisplaySettings.EventMarkerSettings MakeQTEventMarker(int entityID, bool manual, Color color)
        {
            MarkerTool.enPointerStyle pointerStyle = manual ? ManualQTPointerStyle : AutomaticQTPointerStyle;
            return new BaseDisplaySettings.EventMarkerSettings(entityID,
                pointerStyle,
                new Size(6, 6),
                MarkerTool.enMarkerPos.TopLeft,
                color
            );
        }

        /// <summary>
        /// Entries are created with no source channels. MakeQTMarkers later binds each marker to
        /// the selected channel through its marker settings.
        /// </summary>
        private InfoTimeStamp MakeQTTimeStampStreamEntry(int entityID, string label)
        {
            return new InfoTimeStamp
            {
                ID = entityID,
                Label = label,
                SourceChannels = new Dictionary<int, InfoChannel>()
            };
        }

        /// <summary>
        /// Places each marker at its T time stamp and amplitude, then sets its movability, legend
        /// entry, title and visibility.
        /// </summary>
        private void MakeQTMarkers(IEnumerable<QTMarkerDefinition> markerDefinitions)
        {
            foreach (QTMarkerDefinition markerDefinition in markerDefinitions)
            {
                int internalEntityID = Settings.GetInternalTimeStampID(markerDefinition.MarkerEntityID);
                Display.Settings.MarkerEntitySettings[internalEntityID].SourceChannels = new List<int> { Display.SelectedChannelIDs[0] };
                // The single T time stamp is used for every time value of the event.
                var tMarker = new DataTimeStamp(markerDefinition.MarkerEntityID, markerDefinition.QTInterval.TTimeStamp, markerDefinition.QTInterval.TTimeStamp, false, new long[] { markerDefinition.QTInterval.TTimeStamp });
                // The amplitude is first rescaled to the chart's signal exponent.
                this.AddEventsForTimeStamps(markerDefinition.MarkerEntityID, tMarker, ConvertTAmplitude(markerDefinition.QTInterval), true);
                // Only visible markers can be dragged.
                Display.SetMarkerMovable(internalEntityID, markerDefinition.Visible);
                Display.Settings.MarkerEntitySettings[internalEntityID].VisibilityInLegend = true;
                // The " T" suffix is what OnLegendClicked removes to recover the dose label.
                Display.Settings.MarkerEntitySettings[internalEntityID].Title = markerDefinition.Label + " T";
                Display.Settings.MarkerEntitySettings[internalEntityID].Visible = markerDefinition.Visible;
            }
        }

        /// <summary>
        /// Rescales the T amplitude by the difference between the interval's exponent and the
        /// chart's exponent. For example, exponents -6 and -9 give 10^3, so 2.5 becomes 2500. The
        /// cast to long drops any fractional part.
        /// </summary>
        private List<long> ConvertTAmplitude(QTIntervalAve qt)
        {
            double multiplier = Math.Pow(10.0, qt.SignalExponent - Display.Settings.SettingsMeaTrace.SignalExponent);
            return new List<long> { (long)(qt.TAmplitude * multiplier) };
        }

        public void SetTraceTransparency(string label, int transparency)
        {
            Display.SetTraceTransparency(label, transparency);
        }

        public void SetTraceWidth(string label, int width)
        {
            Display.SetTraceWidth(label, width);
        }

        private Dictionary<string, Color> GetTraceColors(int chID)
        {
            return Display.GetTraceColors(chID);
        }

        /// <summary>
        /// Suspends the chart with false around the base reset and resumes it afterwards, unlike
        /// the true used by the trace and marker setters.
        /// </summary>
        public override void ResetDisplay()
        {
            Display.Suspend(false);
            base.ResetDisplay();
            Display.Resume(false);
        }

        public long GetXAxisMax()
        {
            return Display.GetTChartXAxisMaximum();
        }

        public void RemoveTraceFromOverlay(int chID, string dose)
        {
            Display.RemoveTraceFromOverlay(chID, dose);
        }

        public void ClearChannelInOverview(int chID)
        {
            Display.ClearChannelInOverview(chID);
        }

        /// <summary>
        /// The order of the AddControlToTChartToolStrip calls sets the left-to-right order:
        /// separator, back/combo/next for the selection, then back/combo/next for the parameter
        /// set.
        /// </summary>
        private void MakeTChartToolStrip()
        {
            // Selection Back Toolstrip Button
            Display.AddControlToTChartToolStrip(new ToolStripSeparator());

            this.buttonSelectionBack = new ToolStripButton(Properties.Resources.Multiwell_copy_left);
            this.buttonSelectionBack.Click += new EventHandler(OnButtonSelectionBackClick);
            this.buttonSelectionBack.Text = "Last Selection";
            this.buttonSelectionBack.DisplayStyle = ToolStripItemDisplayStyle.Image;
            Display.AddControlToTChartToolStrip(this.buttonSelectionBack);

            // Detection Algorithm Toolbox
            this.comboBoxSelection = new ToolStripComboBox();
            // The items are the enum names, so GetSelectedDetectionAlgorithm can parse the
            // selected text back into the value.
            foreach (string name in Enum.GetNames(typeof(enTDetectionTarget)))
            {
                this.comboBoxSelection.Items.Add(name);
            }
            // Set before the handler is attached, so building the toolstrip raises no selection
            // event.
            this.comboBoxSelection.SelectedIndex = 0;
            this.comboBoxSelection.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxSelection.SelectedIndexChanged += new EventHandler(OnComboBoxSelectionSelectedIndexChanged);
            Display.AddControlToTChartToolStrip(comboBoxSelection);

            // Selection Next Toolstrip Button
            this.buttonSelectionNext = new ToolStripButton(Properties.Resources.Multiwell_copy_right);
            this.buttonSelectionNext.Click += new EventHandler(OnButtonSelectionNextClick);
            this.buttonSelectionNext.Text = "Next Selection";
            this.buttonSelectionNext.DisplayStyle = ToolStripItemDisplayStyle.Image;
            Display.AddControlToTChartToolStrip(this.buttonSelectionNext);

            // Parameter Back Toolstrip Button
            this.buttonParameterBack = new ToolStripButton(Properties.Resources.Multiwell_copy_left);
            this.buttonParameterBack.Click += new EventHandler(OnButtonParameterBackClick);
            this.buttonParameterBack.Text = "Last Selection";
            this.buttonParameterBack.DisplayStyle = ToolStripItemDisplayStyle.Image;
            Display.AddControlToTChartToolStrip(this.buttonParameterBack);

            // Parameter Set Toolbox
            this.comboBoxParameter = new ToolStripComboBox();
            this.comboBoxParameter.AutoSize = false;
            this.comboBoxParameter.Width = 170;
            this.comboBoxParameter.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (string name in QTDetectorAlgorithmSettings.PredefinedParameterSets.Keys)
            {
                this.comboBoxParameter.Items.Add(name);
            }
            // "User Defined" is added after the predefined sets, so it is the last item and the
            // Back button wraps to it from index 0.
            this.comboBoxParameter.Items.Add("User Defined");
            // Set before subscribing, so no parameter event is raised while the toolstrip is
            // built.
            this.comboBoxParameter.SelectedIndex = 0;
            this.comboBoxParameter.SelectedIndexChanged += new EventHandler(OnComboBoxParameterSelectedIndexChanged);
            Display.AddControlToTChartToolStrip(comboBoxParameter);

            // Parameter Set Next Toolstrip Button
            this.buttonParameterNext = new ToolStripButton(Properties.Resources.Multiwell_copy_right);
            this.buttonParameterNext.Click += new EventHandler(OnButtonParameterNextClick);
            this.buttonParameterNext.Text = "Next Selection";
            this.buttonParameterNext.DisplayStyle = ToolStripItemDisplayStyle.Image;
            Display.AddControlToTChartToolStrip(this.buttonParameterNext);
        }

        /// <summary>
        /// Resets the selection combo with events suppressed, then raises one parameter event.
        /// SetQTSelectionAlgorithm sets userAction back to true before this event is raised.
        /// </summary>
        private void OnComboBoxParameterSelectedIndexChanged(object sender, EventArgs e)
        {
            if (userAction)
            {
                // setting a parameter set automatically resets the selection algorithm to GlobalExtremum (all detections) -> no events, to avoid two detector runs
                SetQTSelectionAlgorithm(enTDetectionTarget.GlobalExtremum);
                EvtQTParameterSet?.Invoke(this, new QTParameterSetEventArgs(comboBoxParameter.Text, enTDetectionTarget.GlobalExtremum));
            }
        }

        /// <summary>
        /// Raises nothing when the change came from SetQTSelectionAlgorithm.
        /// </summary>
        private void OnComboBoxSelectionSelectedIndexChanged(object sender, EventArgs e)
        {
            if (userAction)
            {
                enTDetectionTarget selection = GetSelectedDetectionAlgorithm();
                EvtQTSelection?.Invoke(this, new QTSelectionEventArgs(selection));
            }
        }
        private enTDetectionTarget GetSelectedDetectionAlgorithm()
        {
            // Parses the combo text, which is always one of the enum names added in
            // MakeTChartToolStrip.
            return (enTDetectionTarget)Enum.Parse(typeof(enTDetectionTarget), comboBoxSelection.Text);
        }

        /// <summary>
        /// Moves forward with wrap-around. With 4 items, index 3 goes to 0. Setting SelectedIndex
        /// raises the change handler like a user pick.
        /// </summary>
        private void OnButtonParameterNextClick(object sender, EventArgs e)
        {
            comboBoxParameter.SelectedIndex = (comboBoxParameter.SelectedIndex + 1) % comboBoxParameter.Items.Count;
        }

        /// <summary>
        /// Moves back with wrap-around. Index 0 goes to the last item.
        /// </summary>
        private void OnButtonParameterBackClick(object sender, EventArgs e)
        {
            int index = comboBoxParameter.SelectedIndex - 1;
            index = index < 0 ? (comboBoxParameter.Items.Count - 1) : index;
            comboBoxParameter.SelectedIndex = index;
        }

        /// <summary>
        /// Same wrap-around as the parameter Next button, applied to the detection target list.
        /// </summary>
        private void OnButtonSelectionNextClick(object sender, EventArgs e)
        {
            comboBoxSelection.SelectedIndex = (comboBoxSelection.SelectedIndex + 1) % comboBoxSelection.Items.Count;
        }

        /// <summary>
        /// Same wrap-around as the parameter Back button, e.g. index 0 goes to the last enum name.
        /// </summary>
        private void OnButtonSelectionBackClick(object sender, EventArgs e)
        {
            int index = comboBoxSelection.SelectedIndex - 1;
            index = index < 0 ? (comboBoxSelection.Items.Count - 1) : index;
            comboBoxSelection.SelectedIndex = index;
        }

        /// <summary>
        /// Sets the combo box on the UI thread through Invoke. Because Invoke waits for the change,
        /// the handler runs while userAction is false and raises no event. Nothing changes if the
        /// chart's handle is not created yet or it is disposed.
        /// </summary>
        public void SetQTSelectionAlgorithm(enTDetectionTarget target)
        {
            if (comboBoxSelection != null)
            {
                userAction = false;

                if (Display.IsHandleCreated && !Display.IsDisposed)
                {
                    Display.Invoke(new MethodInvoker(() => comboBoxSelection.SelectedIndex = comboBoxSelection.FindStringExact(target.ToString()))); // cardio Activities can't iterate ComboBox in case of Dispose
                }

                userAction = true;
            }
        }

        /// <summary>
        /// The name must match an item's text exactly. Like SetQTSelectionAlgorithm, it suppresses
        /// the change event and does nothing if the chart has no live handle.
        /// </summary>
        public void SetQTParameterSet(string parameterSet)
        {
            if (comboBoxParameter != null)
            {
                userAction = false;

                if (Display.IsHandleCreated && !Display.IsDisposed)
                {
                    Display.Invoke(new MethodInvoker(() => comboBoxParameter.SelectedIndex = comboBoxParameter.FindStringExact(parameterSet))); // cardio Activities can't iterate ComboBox in case of Dispose
                }

                userAction = true;
            }
        }

        /// <summary>
        /// Turns the six navigation controls off while an analysis runs and back on afterwards, on
        /// the UI thread.
        /// </summary>
        public void SetAnalysisRunning(bool running)
        {
            bool controlValue = !running;
            if (Display.IsHandleCreated && !Display.IsDisposed)
            {
                Display.Invoke(new MethodInvoker(() =>
                    {
                        this.buttonSelectionBack.Enabled = controlValue;
                        this.buttonSelectionNext.Enabled = controlValue;
                        this.buttonParameterBack.Enabled = controlValue;
                        this.buttonParameterNext.Enabled = controlValue;
                        comboBoxSelection.Enabled = controlValue;
                        comboBoxParameter.Enabled = controlValue;
                    }
                ));
            }
        }

        /// <summary>
        /// Releases only the toolstrip controls this class created. The disposed flag makes later
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    this.buttonSelectionBack?.Dispose();
                    this.buttonSelectionNext?.Dispose();
                    this.buttonParameterBack?.Dispose();
                    this.buttonParameterNext?.Dispose();
                    comboBoxSelection?.Dispose();
                    comboBoxParameter?.Dispose();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Suppresses finalization after the managed cleanup in Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
