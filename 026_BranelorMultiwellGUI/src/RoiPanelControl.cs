/*
 * Lets the user choose how a recording is split into analysis segments and whether segment
 * durations are locked, drawn on top of a navigation panel. Initialize binds the control to a
 * settings object and a dilution series. It then syncs the combo box, nav-window visibility,
 * anchoring and the lock checkbox from those settings. Picking a combo item writes the mode back
 * into the shared settings, re-syncs the view and raises EvtSegmentModeChanged. Toggling the lock
 * raises the same event with the mode unchanged. Initialize must run before any user input,
 * because both handlers dereference the settings.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.FormsTools;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI
{
    public class RoiPanelControl : NavPanelControl
    {
        /// <summary>
        /// Shared with the caller and written by OnComboBoxIndexChanged; null until Initialize is
        /// called.
        /// </summary>
        private TimeSegmentFilterAlgorithmSettings settings;
        private ToolStripComboBox toolStripComboBoxSegmentMode;
        private ToolStripCheckBox toolStripCheckBoxLockDuration;
        /// <summary>
        /// Copy of the mode taken at the last sync; it can differ from settings.SegmentMode if the
        /// caller changes the settings without calling Initialize again.
        /// </summary>
        private TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode segmentMode;

        /// <summary>
        /// Reads false and ignores writes until the tool strip has built the checkbox. Writing a
        /// different value changes Checked, which fires CheckedChanged and therefore
        /// EvtSegmentModeChanged.
        /// </summary>
        public bool DurationLock
        {
            get { return toolStripCheckBoxLockDuration?.Checked ?? false; }
            set
            {
                if (toolStripCheckBoxLockDuration != null)
                    toolStripCheckBoxLockDuration.Checked = value;
            }
        }

        /// <summary>
        /// Raised both when the segment mode changes and when the lock checkbox is toggled, so
        /// listeners should also read DurationLock.
        /// </summary>
        public event EventHandler<SegmentModeChangedEventArgs> EvtSegmentModeChanged;

        public class SegmentModeChangedEventArgs : EventArgs
        {
            public SegmentModeChangedEventArgs(TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode segmentMode)
            {
                SegmentMode = segmentMode;
            }

            public TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode SegmentMode { get; private set; }
        }

        public RoiPanelControl()
        {
            DragDropUpdateStep = 2;
            ShowSegmentControls = false;

            InitializeNavPanel();
            InitializeToolStrip();
        }

        public void Initialize(TimeSegmentFilterAlgorithmSettings algoSettings, DilutionSeries series)
        {
            settings = algoSettings;
            // The range spans zero to the longest well duration; for durations 300 and 600 it
            // becomes 0 to 600.
            TimeRange = new TimeRange(0, series.Max(x => x.Duration));
            // Setting SelectedIndex here fires SelectedIndexChanged only if the index actually
            // changes. When it fires, the handler writes the same mode back and raises
            // EvtSegmentModeChanged during initialization.
            UpdateSegmentMode();
            UpdateDurationLock();
            RefreshBitmap();
        }

        private void InitializeNavPanel()
        {
            navPanel.NavWindowColor = Color.FromArgb(255, 57, 181, 74);
            navPanel.RoiColor = Color.LightGreen;
            navPanel.ShowCacheIndicator = false;
            navPanel.ShowRois = true;
            navPanel.ShowOverlay = false;
        }

        private void InitializeToolStrip()
        {
            toolStrip.Dock = DockStyle.Top;

            toolStripComboBoxSegmentMode = new ToolStripComboBox();
            // These four strings must match the ones in GetComboBoxIndex and GetSegmentMode
            // exactly, because the mapping works by text in both directions.
            toolStripComboBoxSegmentMode.Items.Add("Analyze Full Recording");
            toolStripComboBoxSegmentMode.Items.Add("Common Analysis Segments (Start)");
            toolStripComboBoxSegmentMode.Items.Add("Common Analysis Segments (End)");
            toolStripComboBoxSegmentMode.Items.Add("Custom Analysis Segments");
            toolStripComboBoxSegmentMode.AutoSize = false;
            toolStripComboBoxSegmentMode.Width = 200;
            // DropDownList stops free typing, so Text can only be one of the four items or empty
            // when nothing is selected.
            toolStripComboBoxSegmentMode.DropDownStyle = ComboBoxStyle.DropDownList;
            toolStripComboBoxSegmentMode.SelectedIndexChanged += OnComboBoxIndexChanged;
            toolStrip.Items.Add(toolStripComboBoxSegmentMode);

            toolStripCheckBoxLockDuration = new ToolStripCheckBox();
            toolStripCheckBoxLockDuration.CheckBoxControl.Text = "Lock Duration";
            toolStripCheckBoxLockDuration.Margin = new Padding(5, 0, 0, 0);
            toolStripCheckBoxLockDuration.ToolTipText = "Lock Duration for all Segments";
            toolStripCheckBoxLockDuration.Visible = true;
            toolStripCheckBoxLockDuration.CheckedChanged += OnCheckBoxLockDurationCheckedChanged;
            toolStrip.Items.Add(toolStripCheckBoxLockDuration);

            // Hides the base panel's overlay toggles, which have no use in this segment view.
            toolStripCheckBoxTimestamps.Visible = false;
            toolStripCheckBoxBursts.Visible = false;
            toolStripCheckBoxNetwork.Visible = false;
            toolStripCheckBoxStimuli.Visible = false;
        }

        /// <summary>
        /// The mode is passed along unchanged; listeners tell a lock toggle apart from a mode
        /// change by reading DurationLock.
        /// </summary>
        private void OnCheckBoxLockDurationCheckedChanged(object sender, EventArgs e)
        {
            EvtSegmentModeChanged?.Invoke(this, new SegmentModeChangedEventArgs(settings.SegmentMode));
        }

        private void OnComboBoxIndexChanged(object sender, EventArgs e)
        {
            // The combo text is converted back to a mode before the view is re-synced, so
            // UpdateSegmentMode sees the new value.
            settings.SegmentMode = GetSegmentMode();
            UpdateSegmentMode();
            // The lock checkbox only appears in Custom mode, where segments can have their own
            // durations.
            toolStripCheckBoxLockDuration.Visible = settings.SegmentMode == TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment;
            RefreshBitmap();
            EvtSegmentModeChanged?.Invoke(this, new SegmentModeChangedEventArgs(settings.SegmentMode));
        }

        public void ClearNavWindows()
        {
            navPanel.ClearNavWindows();
        }

        public void AddNavWindow(Rectangle rect)
        {
            navPanel.AddNavWindow(rect);
        }

        /// <summary>
        /// The lock is on when every segment matches the first segment's duration. For example, 10,
        /// 10, 10 gives true and 10, 20 gives false. With no segments the lock defaults to on.
        /// </summary>
        private void UpdateDurationLock()
        {
            var segments = settings.SegmentedTimeRange.GetSegments();
            if (segments.Count > 0)
            {
                var firstDuration = segments[0].Duration;
                DurationLock = segments.TrueForAll(x => x.Duration == firstDuration);
            }
            else
            {
                DurationLock = true;
            }
        }

        private void UpdateSegmentMode()
        {
            segmentMode = settings.SegmentMode;
            if (toolStripComboBoxSegmentMode != null)
                toolStripComboBoxSegmentMode.SelectedIndex = GetComboBoxIndex(segmentMode);
            if (navPanel != null)
            {
                // The nav window is hidden only in Full mode, since the whole recording is
                // analyzed there.
                navPanel.ShowNavWindow = segmentMode != TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.Full;
                // Segments are anchored at the start for every mode except CommonEndSegment,
                // including Custom.
                FromStart = segmentMode != TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment;
            }
        }

        /// <summary>
        /// FindStringExact returns -1 when no item matches, and assigning -1 to SelectedIndex
        /// clears the selection. Modes outside the four known ones throw.
        /// </summary>
        private int GetComboBoxIndex(TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode mode)
        {
            switch (mode)
            {
                case TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.Full:
                    return toolStripComboBoxSegmentMode.FindStringExact("Analyze Full Recording");
                case TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonStartSegment:
                    return toolStripComboBoxSegmentMode.FindStringExact("Common Analysis Segments (Start)");
                case TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment:
                    return toolStripComboBoxSegmentMode.FindStringExact("Common Analysis Segments (End)");
                case TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment:
                    return toolStripComboBoxSegmentMode.FindStringExact("Custom Analysis Segments");
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }

        /// <summary>
        /// This is the inverse of GetComboBoxIndex. It throws for any text that is not one of the
        /// four items, including empty text when nothing is selected.
        /// </summary>
        private TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode GetSegmentMode()
        {
            switch (toolStripComboBoxSegmentMode.Text)
            {
                case "Analyze Full Recording":
                    return TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.Full;
                case "Common Analysis Segments (Start)":
                    return TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonStartSegment;
                case "Common Analysis Segments (End)":
                    return TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment;
                case "Custom Analysis Segments":
                    return TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Disposes the two tool strip items this class created itself before the base class cleans
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                toolStripCheckBoxLockDuration?.Dispose();
                toolStripComboBoxSegmentMode?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
