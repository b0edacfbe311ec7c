/*
 * Hosts one raw-data view per dose, or per recording electrode of a single well, each on its own
 * tab, and sits between those views and outside code. A caller first calls SetWell to dispose the
 * old views and store the well and settings. It then calls BeginAddExplorerViews, AddExplorerView
 * once per dose or channel, and EndAddExplorerViews, which puts the collected pages on the tab
 * control and shows it. Incoming data and markers are routed to one view by GetExplorer, which
 * picks its key by the current access mode. Events from the views are re-raised as this control's
 * own events. A lock guards the view dictionary, while the selected dose, selected channel and
 * last layout carry over across tab changes and rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.DataStream;
using Branelor.FormsTools;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.GUI
{
    public partial class RawDataExplorer : UserControl
    {
        #region Events

        /// <summary>
        /// These delegate types let the matching public methods re-post themselves to the UI thread
        /// through BeginInvoke when called from another thread.
        /// </summary>
        private delegate void DelegateEnableForSafeProcessing(bool enable);
        private delegate void DelegateShowControls(bool visible);
        private delegate void DelegateSetTriggerInfo(int selectedTrigger, int totalTriggers, string selectedTriggerTimeString);

        /// <summary>
        /// Raised as EvtDoseSelection when a dose tab is chosen in dose mode, or when a channel
        /// view reports a dose choice in channel mode.
        /// </summary>
        public class DoseSelectionEventArgs : System.EventArgs
        {
            public DoseSelectionEventArgs(WellIdentifier well, string dose)
            {
                Well = well;
                Dose = dose;
            }

            public WellIdentifier Well { get; private set; }
            public string Dose { get; private set; }
        }

        /// <summary>
        /// Raised as EvtChannelSelection with the electrode label, not the channel ID. Receivers
        /// map it back through the plate's recording electrodes, as this class does.
        /// </summary>
        public class ChannelSelectionEventArgs : System.EventArgs
        {
            public ChannelSelectionEventArgs(WellIdentifier well, string channelLabel)
            {
                Well = well;
                ChannelLabel = channelLabel;
            }

            public WellIdentifier Well { get; private set; }
            public string ChannelLabel { get; private set; }
        }

        /// <summary>
        /// Carries the Enable checkbox state, or a forced false while safe processing runs in
        /// channel mode.
        /// </summary>
        public class EnabledEventArgs : System.EventArgs
        {
            public EnabledEventArgs(bool enabled)
            {
                Enabled = enabled;
            }

            public bool Enabled { get; private set; }
        }

        /// <summary>
        /// Carries the new access mode after the toolstrip button switches between dose and channel
        /// display.
        /// </summary>
        public class ModeSwitchEventArgs : System.EventArgs
        {
            public ModeSwitchEventArgs(RawDataManager.enAccessMode accessMode)
            {
                AccessMode = accessMode;
            }

            public RawDataManager.enAccessMode AccessMode { get; private set; }
        }


        /// <summary>
        /// The trigger index is zero-based, while the numeric box on the toolstrip shows it
        /// one-based.
        /// </summary>
        public class TriggerChangedEventArgs : EventArgs
        {
            public int Trigger { get; set; }

            public TriggerChangedEventArgs(int trigger)
            {
                Trigger = trigger;
            }
        }

        /// <summary>
        /// These events are re-raised from the hosted views or from toolstrip actions. The data,
        /// threshold-request and threshold-changed events are raised while the access lock is held.
        /// </summary>
        public event EventHandler<DoseSelectionEventArgs> EvtDoseSelection;

        public event EventHandler<RawDataExplorerView.DataRequestEventArgs> EvtDataRequest;
        public event EventHandler<ChannelSelectionEventArgs> EvtChannelSelection;
        public event EventHandler<EnabledEventArgs> EvtEnabledChanged;
        public event EventHandler<ModeSwitchEventArgs> EvtModeSwitch;
        public event EventHandler<RawDataExplorerView.ThresholdRequestEventArgs> EvtThresholdRequest;
        public event EventHandler<RawDataExplorerView.ThresholdLineChangedEventArgs> EvtThresholdChanged;
        public event EventHandler EvtEditSegments;
        public event EventHandler<RawDataExplorerView.RepresentativeChannelSelectEventArgs> EvtRepresentativeChannelSelection;

        public event EventHandler<RawDataExplorerView.DetectionBinningUpdateRequestEventArgs> EvtDetectionBinningRequest;
        public event EventHandler<TriggerChangedEventArgs> EvtTriggerChanged;


        #endregion

        /// <summary>
        /// Guards doseExplorers and the views it holds against SetWell, Clear and the data-push
        /// methods running concurrently. The lock is reentrant, so a handler that pushes data back
        /// on the same thread does not block.
        /// </summary>
        private object explorerAccessLock = new object();
        private WellIdentifier currentWell;
        private AnalyzerSettings currentSettings;

        private RawDataManager.enAccessMode currentMode;

        private DilutionSeries dilutionSeries = null;
        /// <summary>
        /// Holds the views of the current well. In dose mode the key is the dose label; in channel
        /// mode it is the channel ID as a string. The tab page names match these keys only in dose
        /// mode; in channel mode the pages are named by electrode label.
        /// </summary>
        Dictionary<string, RawDataExplorerView> doseExplorers = new Dictionary<string, RawDataExplorerView>();
        /// <summary>
        /// Layout taken from the last active view. New views and newly selected tabs receive it, so
        /// zoom and size survive tab switches and well changes.
        /// </summary>
        private RawDataExplorerView.RawDataExplorerViewLayout explorerLayout = null;
        /// <summary>
        /// Minus one means no channel has been chosen; its string form matches no dictionary key,
        /// so lookups with it fail quietly.
        /// </summary>
        private int selectedChannel = -1;
        /// <summary>
        /// The empty string stands for no dose chosen; dose lookups with it simply miss.
        /// </summary>
        private string selectedDose = "";
        /// <summary>
        /// Remembered so that views created later get the same Edit Segments button state as those
        /// already shown.
        /// </summary>
        private bool buttonEditSegmentsEnabled = true;
        /// <summary>
        /// Pages built by AddExplorerView wait here until EndAddExplorerViews adds them all at
        /// once.
        /// </summary>
        private List<TabPage> temporaryPages = new List<TabPage>();

        public RawDataExplorer()
        {
            InitializeComponent();
            // The tab control stays hidden until EndAddExplorerViews has added pages. The mode
            // button stays disabled until at least one view exists.
            tabControl.Visible = false;
            tabControl.SelectedIndexChanged += OnTabPageChanged;

            toolStripButtonMode.Enabled = false;
        }

        /// <summary>
        /// Only the designer container is disposed here. The hosted views are finished and disposed
        /// by SetWell or Clear.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #region UI callbacks
        /// <summary>
        /// Only reports the new checkbox state; what enabling means is left to the subscribers.
        /// </summary>
        private void OnCheckBoxEnableCheckedChanged(object sender, EventArgs e)
        {
            EvtEnabledChanged?.Invoke(this, new EnabledEventArgs(cbEnable.Checked));
        }

        /// <summary>
        /// Leaves the Enable checkbox and trigger controls untouched, so only the mode switch and
        /// the tabs are affected.
        /// </summary>
        public void EnableControls(bool enable)
        {
            toolStripButtonMode.Enabled = enable;
            tabControl.Enabled = enable;
        }

        /// <summary>
        /// Shows or hides the trigger controls on the bottom toolstrip
        /// </summary>
        /// <param name="visible"></param>
        public void ShowTriggerControls(bool visible)
        {
            // Before the handle exists, BeginInvoke cannot be used, so calls made that early are
            // dropped rather than queued.
            if (!IsHandleCreated || IsDisposed)
            {
                return;
            }
            // BeginInvoke queues the call and returns at once, so the caller does not wait for the
            // toolstrip to change.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateShowControls(ShowTriggerControls), visible);
                return;
            }

            // The controls appear only when requested and dose mode is active. Visibility is
            // computed from the mode at the time of this call.
            var showControls = visible && currentMode == RawDataManager.enAccessMode.Dose;

            toolStripSeparatorTrigger.Visible = showControls;
            toolStripLabelTrigger.Visible = showControls;
            toolStripNudTrigger.Visible = showControls;
            toolStripLabelTriggerInfo.Visible = showControls;
        }

        /// <summary>
        /// Updates the displayed trigger information
        /// </summary>
        /// <param name="selectedTrigger"></param>
        /// <param name="totalTriggers"></param>
        /// <param name="selectedTriggerTimeString"></param>
        public void SetTriggerInfo(int selectedTrigger, int totalTriggers, string selectedTriggerTimeString)
        {
            if (!IsHandleCreated || IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetTriggerInfo(SetTriggerInfo), selectedTrigger, totalTriggers, selectedTriggerTimeString);
                return;
            }

            // Maximum is set before Value so that the new value lies within the allowed range when
            // it is assigned.
            toolStripNudTrigger.Maximum = totalTriggers;
            // Converts the zero-based index to the one-based display and caps it at the total. For
            // example, index 0 of 5 shows 1, and index 5 of 5 shows 5 rather than 6.
            toolStripNudTrigger.Value = Math.Min(selectedTrigger + 1, totalTriggers); // Trigger index starts at 0
            // With 5 triggers and a time string of 12.3 s, the label reads "/5 (12.3 s)" beside
            // the numeric box.
            toolStripLabelTriggerInfo.Text = $@"/{totalTriggers} ({selectedTriggerTimeString})";
        }

        /// <summary>
        /// Runs on every tab change and is also called directly by SetCurrentChannelInternal when
        /// the wanted tab is already selected.
        /// </summary>
        void OnTabPageChanged(object sender, EventArgs e)
        {
            if (tabControl.SelectedTab != null)
            {
                var currentTabName = tabControl.SelectedTab.Name;
                // Every view is first deactivated, so at most the newly selected one ends up
                // active.
                foreach (var explorer in doseExplorers.Values)
                {
                    explorer.Active = false;
                }
                // The tab name is a dose label in dose mode and an electrode label in channel
                // mode; each branch interprets it accordingly.
                if (currentMode == RawDataManager.enAccessMode.Dose)
                {
                    MakeDoseViewSelection(currentTabName);
                }
                else if (currentMode == RawDataManager.enAccessMode.Channel)
                {
                    MakeChannelViewSelection(currentTabName);
                }
            }
        }

        /// <summary>
        /// The layout is first saved from the view of the previously selected channel. The label is
        /// then resolved to a channel ID through the well's recording electrodes, and that view is
        /// given the current dose, activated and given the saved layout. A label not found among
        /// the electrodes changes nothing except the saved layout.
        /// </summary>
        private void MakeChannelViewSelection(string channelLabel)
        {
            if (doseExplorers.ContainsKey(selectedChannel.ToString()))
            {
                explorerLayout = doseExplorers[selectedChannel.ToString()].GetLayout();
            }

            if (currentSettings.Plate.Wells[currentWell.ID].RecordingElectrodes.Any(x => x.Label == channelLabel))
            {
                var channelID = currentSettings.Plate.Wells[currentWell.ID].RecordingElectrodes.First(x => x.Label == channelLabel).ChannelID;
                ((RawDataExplorerChannelView)doseExplorers[channelID.ToString()]).SetCurrentDose(selectedDose);
                selectedChannel = channelID;
                doseExplorers[channelID.ToString()].Active = true;

                if (explorerLayout != null)
                {
                    doseExplorers[channelID.ToString()].SetLayout(explorerLayout);
                }

                EvtChannelSelection?.Invoke(this, new ChannelSelectionEventArgs(currentWell, channelLabel));
            }
        }
        /// <summary>
        /// Works like the channel case. It saves the layout of the previously selected dose view,
        /// then activates the new dose view with the currently selected channel and the saved
        /// layout. It acts only when the stored view really is a dose view.
        /// </summary>
        private void MakeDoseViewSelection(string doseLabel)
        {
            if (doseExplorers.ContainsKey(selectedDose) && doseExplorers[selectedDose] is RawDataExplorerDoseView)
            {
                explorerLayout = doseExplorers[selectedDose].GetLayout();
            }

            if (doseExplorers.ContainsKey(doseLabel) && doseExplorers[doseLabel] is RawDataExplorerDoseView)
            {
                ((RawDataExplorerDoseView)doseExplorers[doseLabel]).SetCurrentChannel(selectedChannel);
                selectedDose = doseLabel;
                doseExplorers[doseLabel].Active = true;

                if (explorerLayout != null)
                {
                    doseExplorers[doseLabel].SetLayout(explorerLayout);
                }
                
                EvtDoseSelection?.Invoke(this, new DoseSelectionEventArgs(currentWell, doseLabel));
            }
        }
        #endregion

        /// <summary>
        /// Must run before AddExplorerView, which builds views from the well and settings stored
        /// here.
        /// </summary>
        public void SetWell(WellIdentifier well, AnalyzerSettings settings)
        {
            lock (explorerAccessLock)
            {
                // The active view's layout is kept before teardown, so the views of the next well
                // open with the same layout.
                if (tabControl.TabCount > 0 && tabControl.SelectedTab != null)
                {
                    foreach (var cv in doseExplorers.Values)
                    {
                        if (cv.Active)
                        {
                            explorerLayout = cv.GetLayout();
                        }
                    }
                }

                // The views are detached from their pages first. Then they are unsubscribed,
                // finished and disposed, and only then are the pages and dictionary emptied.
                foreach (var page in tabControl.TabPages)
                {
                    ((TabPage)page).Controls.Clear();
                }
                foreach (var explorerTab in doseExplorers.Values)
                {
                    explorerTab.EvtDataRequest -= OnExplorerDataRequest;
                    explorerTab.EvtChannelSelection -= OnExplorerChannelSelection;
                    explorerTab.EvtThresholdChanged -= OnExplorerThresholdChanged;
                    explorerTab.EvtThresholdRequest -= OnExplorerThresholdRequest;
                    explorerTab.EvtEditSegments -= OnExplorerEditSegments;
                    explorerTab.Finish();
                    explorerTab.Dispose();
                }
                tabControl.TabPages.Clear();
                doseExplorers.Clear();
            }

            // These fields are assigned outside the lock, after the old views are gone.
            currentWell = well;
            currentSettings = settings;
        }

        /// <summary>
        /// Builds a channel view, wires its events into this control's forwarding handlers and
        /// prepares its tab page. The page only appears once EndAddExplorerViews runs.
        /// </summary>
        public void AddExplorerView(int channel, DilutionSeries series)
        {
            lock (explorerAccessLock)
            {
                // Each call replaces the stored series. The last one added is used by
                // SignalDataAvailable and GetDisplayedTimeRange.
                dilutionSeries = series;

                var channelView = new RawDataExplorerChannelView(currentWell, channel, currentSettings, series);

                channelView.EvtDataRequest += OnExplorerDataRequest;
                channelView.EvtChannelSelection += OnExplorerChannelSelection;
                channelView.EvtThresholdChanged += OnExplorerThresholdChanged;
                channelView.EvtThresholdRequest += OnExplorerThresholdRequest;
                channelView.EvtEditSegments += OnExplorerEditSegments;
                channelView.EvtRepresentativeSelection += OnExplorerRepresentativeSelection;
                channelView.EvtDetectionBinningRequest += OnExplorerDetectionBinningRequest;
                channelView.EnableButtonEditSegments(buttonEditSegmentsEnabled);
                // A second view for the same channel would throw here, since Dictionary.Add
                // rejects duplicate keys.
                doseExplorers.Add(channel.ToString(), channelView);


                // The page name is the electrode label, so OnTabPageChanged can turn the selected
                // tab back into a channel ID by label lookup.
                var page = new TabPage("Electrode " + currentSettings.Plate.GetElectrode(channel).Label);
                page.Name = currentSettings.Plate.GetElectrode(channel).Label;
                // As for a dose view (below), the page takes the tab control's page size before the
                // view is docked and laid out in it.
                page.Size = tabControl.DisplayRectangle.Size;
                channelView.Dock = DockStyle.Fill;
                page.Controls.Add(channelView);

                // Enabled once any view exists. Clear and EndAddExplorerViews handle hiding and
                // showing the tabs.
                toolStripButtonMode.Enabled = true;

                if (explorerLayout != null)
                {
                    channelView.SetLayout(explorerLayout);
                }

                // Restores the earlier channel choice so the rebuilt view for that channel starts
                // active.
                if (channel == selectedChannel)
                {
                    channelView.Active = true;
                }

                // The previously chosen dose is kept only if it still exists in the new series.
                if (dilutionSeries.Contains(selectedDose))
                {
                    channelView.SetCurrentDose(selectedDose);
                }

                temporaryPages.Add(page);
            }
        }

        /// <summary>
        /// Builds a dose view keyed and named by its dose label, so the tab name, dictionary key
        /// and selectedDose all compare as equal strings.
        /// </summary>
        public void AddExplorerView(InfoDose dose, DilutionSeries series)
        {
            lock (explorerAccessLock)
            {
                dilutionSeries = series;

                var doseView = new RawDataExplorerDoseView(currentWell, dose, currentSettings, series);


                doseView.EvtDataRequest += OnExplorerDataRequest;
                doseView.EvtThresholdChanged += OnExplorerThresholdChanged;
                doseView.EvtChannelSelection += OnExplorerChannelSelection;
                doseView.EvtThresholdRequest += OnExplorerThresholdRequest;
                doseView.EvtEditSegments += OnExplorerEditSegments;
                doseView.EvtRepresentativeSelection += OnExplorerRepresentativeSelection;
                doseView.EvtDetectionBinningRequest += OnExplorerDetectionBinningRequest;
                doseView.EnableButtonEditSegments(buttonEditSegmentsEnabled);
                // Two doses with the same label would throw here, since Dictionary.Add rejects
                // duplicate keys.
                doseExplorers.Add(dose.Label, doseView);

                var page = new TabPage(dose.Label);
                page.Name = dose.Label;
                // The page takes the tab control's page size before the view is docked and laid out
                // in it: the tab control creates the view's handles when it receives the page, before
                // it sizes it, and in a page of the default 200x100 the nav panel has no height.
                page.Size = tabControl.DisplayRectangle.Size;
                page.Controls.Add(doseView);

                toolStripButtonMode.Enabled = true;

                // With a saved layout, the page takes its stored size before the layout is
                // applied, so the view is laid out at that size.
                if (explorerLayout != null)
                {
                    page.Width = explorerLayout.Width;
                    page.Height = explorerLayout.Height;
                    doseView.SetLayout(explorerLayout);
                }

                // Docking happens after the layout is set, unlike the channel view, which is
                // docked before it is added.
                doseView.Dock = DockStyle.Fill;

                // Restores the earlier dose choice so the rebuilt tab for that dose starts active.
                if (dose.Label == selectedDose)
                {
                    doseView.Active = true;
                }

                temporaryPages.Add(page);
            }
        }



        /// <summary>
        /// Starts a batch. It drops any pages left from an unfinished batch and hides the tabs
        /// while views are built.
        /// </summary>
        public void BeginAddExplorerViews()
        {
            temporaryPages.Clear();

            tabControl.Visible = false;
        }

        /// <summary>
        /// Adds the whole batch at once and then restores the previous selection. In dose mode it
        /// selects the tab of the remembered dose. In channel mode it reselects the remembered
        /// channel, provided its view exists.
        /// </summary>
        public void EndAddExplorerViews()
        {
            tabControl.TabPages.AddRange(temporaryPages.ToArray());

            if (currentMode == RawDataManager.enAccessMode.Dose)
            {
                if (temporaryPages.Any(x => x.Name == selectedDose))
                {
                    tabControl.SelectTab(selectedDose);
                }
            }
            else
            {
                if (doseExplorers.ContainsKey(selectedChannel.ToString()))
                {
                    SetCurrentChannelInternal(selectedChannel);
                }
            }

            // The tabs are shown only now, after the pages and the selection are in place.
            tabControl.Visible = true;
            temporaryPages.Clear();
        }

        private void OnExplorerDetectionBinningRequest(object sender, RawDataExplorerView.DetectionBinningUpdateRequestEventArgs e)
        {
            EvtDetectionBinningRequest?.Invoke(this, e);
        }

        /// <summary>
        /// In dose mode, a channel click counts only if it comes from the view on the selected tab;
        /// selectedChannel is then updated. In channel mode the same event is treated as a dose
        /// choice and raised as EvtDoseSelection.
        /// </summary>
        private void OnExplorerChannelSelection(object sender, RawDataExplorerView.ChannelSelectionEventArgs e)
        {
            if (currentMode == RawDataManager.enAccessMode.Dose)
            {
                // The reported label must belong to a recording electrode of the current well,
                // because First throws when nothing matches.
                if (e.Dose == tabControl.SelectedTab.Name)
                {
                    var channel = currentSettings.Plate.Wells[currentWell.ID].RecordingElectrodes.First(x => x.Label == e.ChannelLabel).ChannelID;
                    selectedChannel = channel;
                    EvtChannelSelection?.Invoke(this, new ChannelSelectionEventArgs(e.Well, e.ChannelLabel));
                }
            }
            else
            {
                selectedDose = e.Dose;
                EvtDoseSelection?.Invoke(this, new DoseSelectionEventArgs(e.Well, e.Dose));
            }
        }

        private void OnExplorerRepresentativeSelection(object sender, RawDataExplorerView.RepresentativeChannelSelectEventArgs e)
        {
            EvtRepresentativeChannelSelection?.Invoke(this, e);
        }

        /// <summary>
        /// Always stores the dose. If a view keyed by that dose exists and tabs are present, its
        /// tab is selected and the view activated. Otherwise, in channel mode, the dose is passed
        /// to the selected channel's view.
        /// </summary>
        public void SelectDose(string dose)
        {
            lock (explorerAccessLock)
            {
                selectedDose = dose;

                if (doseExplorers.ContainsKey(dose) && tabControl.TabPages.Count > 0)
                {
                    tabControl.SelectTab(dose);
                    doseExplorers[dose].Active = true;
                }
                else if (currentMode == RawDataManager.enAccessMode.Channel)
                {
                    if (doseExplorers.ContainsKey(selectedChannel.ToString()))
                    {
                        ((RawDataExplorerChannelView)doseExplorers[selectedChannel.ToString()]).SetCurrentDose(dose);
                    }
                }
            }
        }

        private void OnExplorerEditSegments(object sender, EventArgs e)
        {
            EvtEditSegments?.Invoke(this, e);
        }

        /// <summary>
        /// Raised while the access lock is held, so SetWell and Clear wait until subscribers return
        /// and the views cannot be disposed mid-request.
        /// </summary>
        private void OnExplorerDataRequest(object sender, RawDataExplorerView.DataRequestEventArgs e)
        {
            lock (explorerAccessLock)
            {
                EvtDataRequest?.Invoke(this, e);
            }
        }

        private void OnExplorerThresholdChanged(object sender, RawDataExplorerView.ThresholdLineChangedEventArgs e)
        {
            lock (explorerAccessLock)
            {
                EvtThresholdChanged?.Invoke(this, e);
            }
        }

        private void OnExplorerThresholdRequest(object sender, RawDataExplorerView.ThresholdRequestEventArgs e)
        {
            lock (explorerAccessLock)
            {
                EvtThresholdRequest?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Data and marker pushes find their view through GetExplorer. They are silently ignored
        /// when no matching view exists, for example after a well change.
        /// </summary>
        public void AddRequestedData(string dose, int channel, DataChunk<int> data)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose, channel);
                if (explorer == null)
                {
                    return;
                }

                explorer.AddRequestedData(dose, channel, data);
            }
        }

        public void AddDetectionTimestamps(string dose, int channel, List<long> timeStamps)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose, channel);
                if (explorer == null)
                {
                    return;
                }

                explorer.AddDetectionTimestamps(dose, channel, timeStamps);
            }
        }

        public void AddDurationMarkers(string dose, int channel, List<TimeRange> durations)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose, channel);
                if (explorer == null)
                {
                    return;
                }

                explorer.AddDurationMarkers(dose, channel, durations);
            }
        }

        public void AddAreaMarkers(string dose, int channel, List<TimeRange> durations)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose, channel);
                if (explorer == null)
                {
                    return;
                }

                explorer.AddAreaMarkers(dose, channel, durations);
            }
        }

        public void ClearDetectionTimestamps(string dose, int channel)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose, channel);
                if (explorer == null)
                {
                    return;
                }

                explorer.ClearDetectionTimestamps(dose, channel);
            }
        }

        public void UpdateChannelBinning(string dose, int channel, Binning binning, bool isRelativeDuration)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose,channel);
                if (explorer == null)
                {
                    return;
                }
                explorer.UpdateChannelBinning(dose, channel, binning, isRelativeDuration);
            }
        }

        public void UpdateNavDisplay(string dose, int channel)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose, channel);
                if (explorer == null)
                {
                    return;
                }
                explorer.UpdateNavDisplay(channel);
            }
        }

        /// <summary>
        /// In dose mode the check flag drops the call unless the dose view currently shows this
        /// channel, so a stale indicator is not drawn for another channel.
        /// </summary>
        public void SetCacheIndicator(string dose, int channel, int from, int to)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose, channel, true);
                if (explorer == null)
                {
                    return;
                }

                explorer.SetCacheIndicator(from, to);
            }
        }

        public void ClearCacheIndicator(string dose, int channel)
        {
            lock (explorerAccessLock)
            {
                // In dose mode, a channel of minus one clears the indicator of the dose view
                // regardless of which channel it shows; any other channel must match.
                var explorer = GetExplorer(dose, channel, channel != -1);
                if (explorer == null)
                {
                    return;
                }

                explorer.ClearCacheIndicator();
            }
        }

        /// <summary>
        /// Redraws the trace only when the new data covers the right edge of what the view
        /// displays. Both the new data and the screen end are taken relative to their dose starts
        /// before they are compared.
        /// </summary>
        public void SignalDataAvailable(string dose, int channel, long from, long to)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose, channel, false);
                if (explorer != null)
                {
                    if (dilutionSeries != null && dilutionSeries.Contains(dose))
                    {
                        // For example, with a dose From of 1000 and new data from 1500 to 2500,
                        // the relative range is 500 to 1500. If the view shows up to 1800 and its
                        // own dose starts at 1000, the screen end is 800, which lies inside, so
                        // the trace updates.
                        var fromRel = from - dilutionSeries[dose].From;
                        var toRel = to - dilutionSeries[dose].From;
                        var screenEnd = explorer.DisplayedTimeRange.To - explorer.Dose.From;
                        if (toRel >= screenEnd && fromRel <= screenEnd)
                        {
                            // The displayed start is moved from the view's own dose into the named
                            // dose by the same offset. In channel mode the view's dose can differ
                            // from the dose the data belongs to.
                            explorer.UpdateSingleTrace(dose, channel,
                                                       explorer.DisplayedTimeRange.From - explorer.Dose.From + dilutionSeries[dose].From);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the view's current navigation start if it still lies within the dose; otherwise it
        /// falls back to the dose start. Dose mode looks the view up by label without checking its
        /// channel.
        /// </summary>
        public void SetStartTimestamp(InfoDose dose, int channel)
        {
            lock (explorerAccessLock)
            {
                if (currentMode == RawDataManager.enAccessMode.Dose)
                {
                    if (doseExplorers.ContainsKey(dose.Label))
                    {
                        var timestamp = doseExplorers[dose.Label].GetCurrentNavStartTimestamp();
                        if (dose.Contains(timestamp))
                        {
                            doseExplorers[dose.Label].SetStartTimeStamp(dose.Label, timestamp);
                        }
                        else
                        {
                            doseExplorers[dose.Label].SetStartTimeStamp(dose.Label, dose.From);
                        }
                    }
                }
                else
                {
                    var explorer = GetExplorer(dose.Label, channel);

                    if (explorer != null)
                    {
                        var timestamp = explorer.GetCurrentNavStartTimestamp();
                        if (dose.Contains(timestamp))
                        {
                            explorer.SetStartTimeStamp(dose.Label, timestamp);
                        }
                        else
                        {
                            explorer.SetStartTimeStamp(dose.Label, dose.From);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves both the navigation window and the start timestamp to the given time, or to the
        /// dose start when the time lies outside the dose.
        /// </summary>
        public void SetStartTimestamp(InfoDose dose, int channel, long timeStamp)
        {
            lock (explorerAccessLock)
            {
                if (currentMode == RawDataManager.enAccessMode.Dose)
                {
                    if (doseExplorers.ContainsKey(dose.Label))
                    {
                        if (dose.Contains(timeStamp))
                        {
                            doseExplorers[dose.Label].SetNavWindowStart(timeStamp);
                            doseExplorers[dose.Label].SetStartTimeStamp(dose.Label, timeStamp);
                        }
                        else
                        {
                            doseExplorers[dose.Label].SetNavWindowStart(dose.From);
                            doseExplorers[dose.Label].SetStartTimeStamp(dose.Label, dose.From);
                        }
                    }
                }
                else
                {
                    var explorer = GetExplorer(dose.Label, channel);
                    if (explorer != null)
                    {
                        if (dose.Contains(timeStamp))
                        {
                            explorer.SetNavWindowStart(timeStamp);
                            explorer.SetStartTimeStamp(dose.Label, timeStamp);
                        }
                        else
                        {
                            explorer.SetNavWindowStart(dose.From);
                            explorer.SetStartTimeStamp(dose.Label, dose.From);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The raster methods pass the view's current navigation panel width, so the raster is
        /// built for that pixel width.
        /// </summary>
        public void MakeNavigationRaster(string dose, int channel, List<long> timeStamps)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose, channel);

                if (explorer == null)
                {
                    return;
                }

                explorer.MakeNavigationRaster(dose, channel, timeStamps, explorer.GetNavPanelWidth());
            }
        }

        public void MakeStimulationRaster(string dose, int channel, List<long> timeStamps)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose, channel);

                if (explorer == null)
                {
                    return;
                }

                explorer.MakeStimulationRaster(dose, channel, timeStamps, explorer.GetNavPanelWidth());
            }
        }

        public void MakeLedStimulationRaster(string dose,
                                             int channel,
                                             Dictionary<int, List<long>> timeStamps,
                                             InfoLedStimulator stimulator)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose, channel);

                if (explorer == null)
                {
                    return;
                }

                explorer.MakeLedStimulationRaster(dose, channel, timeStamps, explorer.GetNavPanelWidth(), stimulator);
            }
        }


        public void MakeDurationRaster(string dose, int channel, List<TimeRange> durations)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose, channel);

                if (explorer == null)
                {
                    return;
                }

                explorer.MakeDurationRaster(dose, channel, durations, explorer.GetNavPanelWidth());
            }
        }

        public void MakeAreaRaster(string dose, int channel, List<TimeRange> durations)
        {
            lock (explorerAccessLock)
            {
                var explorer = GetExplorer(dose, channel);

                if (explorer == null)
                {
                    return;
                }

                explorer.MakeAreaRaster(dose, channel, durations, explorer.GetNavPanelWidth());
            }
        }


        /// <summary>
        /// In channel mode only the view for that channel gets the lines. In dose mode every dose
        /// view currently showing that channel gets them, since several dose tabs can show the same
        /// channel.
        /// </summary>
        public void SetThresholdLines(int channel, bool rising, long risingValue, bool falling, long fallingValue)
        {
            lock (explorerAccessLock)
            {
                if (currentMode == RawDataManager.enAccessMode.Channel)
                {
                    var explorer = GetExplorer("", channel);
                    if (explorer == null)
                    {
                        return;
                    }

                    explorer.SetThresholdLines(rising, risingValue, falling, fallingValue);
                }
                else
                {
                    foreach (var explorer in doseExplorers.Values)
                    {
                        if (explorer.CurrentChannel == channel)
                        {
                            explorer.SetThresholdLines(rising, risingValue, falling, fallingValue);
                        }
                    }
                }
            }
        }

        public void SetThresholdLinesMovable(bool movable)
        {
            lock (explorerAccessLock)
            {
                foreach (var explorer in doseExplorers.Values)
                {
                    explorer.SetThresholdLinesMovable(movable);
                }
            }
        }

        #region internal functions
        /// <summary>
        /// Resolves a view for a dose and channel pair. In dose mode the dose label is the key, and
        /// the channel matters only when check is set. In channel mode the channel ID is the key
        /// and the dose is ignored. Returns null when nothing matches.
        /// </summary>
        private RawDataExplorerView GetExplorer(string dose, int channel, bool check = false)
        {
            if (currentMode == RawDataManager.enAccessMode.Dose)
            {
                if (doseExplorers.ContainsKey(dose) && (!check || doseExplorers[dose].CurrentChannel == channel))
                {
                    return doseExplorers[dose];
                }
            }
            else
            {
                if (doseExplorers.ContainsKey(channel.ToString()))
                {
                    return doseExplorers[channel.ToString()];
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Unlike SetWell, this does not save the layout or change the stored well. It also
        /// disables the mode button and hides the tabs until the next batch of views is added.
        /// </summary>
        public void Clear()
        {
            lock (explorerAccessLock)
            {
                foreach (var cv in doseExplorers.Values)
                {
                    cv.EvtDataRequest -= OnExplorerDataRequest;
                    cv.EvtChannelSelection -= OnExplorerChannelSelection;
                    cv.EvtThresholdChanged -= OnExplorerThresholdChanged;
                    cv.EvtThresholdRequest -= OnExplorerThresholdRequest;
                    cv.EvtEditSegments -= OnExplorerEditSegments;
                    cv.Finish();
                    cv.Dispose();
                }

                tabControl.TabPages.Clear();
                doseExplorers.Clear();

                toolStripButtonMode.Enabled = false;
                tabControl.Visible = false;
            }
        }

        public void SetStimulationTimestamps(List<long> timestamps)
        {
            lock (explorerAccessLock)
            {
                foreach (var explorer in doseExplorers.Values)
                {
                    // In dose mode each view gets only the stimulation times inside its own dose.
                    // A channel view gets the full list because it spans all doses.
                    explorer.SetStimulationTimestamps(currentMode == RawDataManager.enAccessMode.Dose
                        ? timestamps.Where(t => explorer.Dose.Contains(t)).ToList()
                        : timestamps);
                }
            }
        }

        public void SetLedStimulationTimestamps(InfoLed led, List<(long from, long to)> timestamps)
        {
            lock (explorerAccessLock)
            {
                foreach (var explorer in doseExplorers.Values)
                {
                    // Ranges are filtered by their start only. A pulse that begins before a dose
                    // but ends inside it is therefore left out of that dose's view.
                    explorer.SetLedStimulationTimestamps(led, currentMode == RawDataManager.enAccessMode.Dose
                        ? timestamps.Where(t => explorer.Dose.Contains(t.from)).ToList()
                        : timestamps);
                }
            }
        }

        /// <summary>
        /// Only switches the mode and notifies subscribers. Rebuilding the views for the new mode
        /// is left to whoever handles EvtModeSwitch.
        /// </summary>
        private void OnToolStripButtonModeClick(object sender, EventArgs e)
        {
            // Mode switch
            if (currentMode == RawDataManager.enAccessMode.Dose)
            {
                SetAccessMode(RawDataManager.enAccessMode.Channel, true);
            }
            else
            {
                SetAccessMode(RawDataManager.enAccessMode.Dose, true);
            }
        }

        public void EnableForSafeProcessing(bool enable)
        {
            // The function can be called from the RSI thread
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateEnableForSafeProcessing(EnableForSafeProcessing), enable);
                return;
            }

            if (enable)
            {
                //Disable Enable-Checkbox when entering safe processing mode and we're operating in PerElectrode mode
                //because ElectrodeQcManager can't cope with that
                if (currentMode == RawDataManager.enAccessMode.Channel)
                {
                    EvtEnabledChanged?.Invoke(this, new EnabledEventArgs(false));
                }
            }
            else
            {
                //Enable Enable-Checkbox when leaving safe processing mode but restore its value to the one before
                //we entered safe processing mode or PerElectrode processing mode respectively
                if (currentMode == RawDataManager.enAccessMode.Channel)
                {
                    EvtEnabledChanged?.Invoke(this, new EnabledEventArgs(cbEnable.Checked));
                }
            }


            // The checkbox and the mode button are locked while safe processing runs and unlocked
            // afterwards. The checkbox is touched only when its hosted control exists.
            if (cbEnable.Control != null)
                cbEnable.Enabled = !enable;

            toolStripButtonMode.Enabled = !enable;
        }


        /// <summary>
        /// Sets the mode and the button text, which names the mode the button would switch to.
        /// Existing views are not rebuilt here, and the event is raised only when notify is set.
        /// </summary>
        public void SetAccessMode(RawDataManager.enAccessMode mode, bool notify = false)
        {
            currentMode = mode;

            if (currentMode == RawDataManager.enAccessMode.Dose)
            {
                toolStripButtonMode.Text = "Show Activity per Channel";
            }
            else
            {
                toolStripButtonMode.Text = "Show Activity per Concentration";
            }

            if (notify)
            {
                EvtModeSwitch?.Invoke(this, new ModeSwitchEventArgs(currentMode));
            }
        }

        //Highlight "Switch Mode" button for better visual experience 
        private void OnToolStripButtonModeMouseEnter(object sender, EventArgs e)
        {
            toolStripButtonMode.ForeColor = Colors.ControlIconBlue;
        }

        private void OnToolStripButtonModeMouseLeave(object sender, EventArgs e)
        {
            toolStripButtonMode.ForeColor = Color.White;
        }

        /// <summary>
        /// When there are no tabs yet, or the channel is not in the current well, the choice is
        /// only remembered. AddExplorerView and EndAddExplorerViews apply it later.
        /// </summary>
        public void SetCurrentChannel(int channelID)
        {
            if (tabControl.TabCount == 0 || !CurrentWellContainsChannel(channelID))
            {
                selectedChannel = channelID;
                return;
            }
            SetCurrentChannelInternal(channelID);
        }

        /// <summary>
        /// Needs SetWell to have run, since it reads the stored well and settings.
        /// </summary>
        private bool CurrentWellContainsChannel(int channelID)
        {
            return currentSettings.Plate.Wells[currentWell.ID].RecordingElectrodes.Any(x => x.ChannelID == channelID);
        }

        /// <summary>
        /// In dose mode it tells the selected dose view which channel to show. In channel mode it
        /// selects the electrode's tab, and the tab change then updates selectedChannel through
        /// MakeChannelViewSelection.
        /// </summary>
        private void SetCurrentChannelInternal(int channelID)
        {
            if (currentMode == RawDataManager.enAccessMode.Dose)
            {
                ((RawDataExplorerDoseView)doseExplorers[tabControl.SelectedTab.Name]).SetCurrentChannel(channelID);
                selectedChannel = channelID;
            }
            else
            {
                string selectedTabName = currentSettings.Plate.GetElectrode(channelID).Label;
                if (selectedTabName != tabControl.SelectedTab.Name)
                {
                    tabControl.SelectTab(selectedTabName);
                }
                else
                {
                    // Selecting the tab that is already selected raises no change event, so the
                    // selection logic is run directly.
                    OnTabPageChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Dose mode reads the channel shown on the selected tab. Channel mode reads the first view
        /// in the dictionary. This throws when no views exist.
        /// </summary>
        public int GetCurrentChannel()
        {
            lock (explorerAccessLock)
            {
                if (currentMode == RawDataManager.enAccessMode.Dose)
                {
                    return doseExplorers[tabControl.SelectedTab.Name].CurrentChannel;
                }
                return doseExplorers.Values.First().CurrentChannel;
            }
        }

        /// <summary>
        /// Marking applies only in dose mode, where every view is cast to a dose view; in channel
        /// mode the call does nothing.
        /// </summary>
        public void MarkSelectedChannels(List<int> channelIDs)
        {
            lock (explorerAccessLock)
            {
                if (currentMode == RawDataManager.enAccessMode.Dose)
                {
                    foreach (var explorer in doseExplorers.Values)
                    {
                        foreach (var channel in channelIDs)
                        {
                            ((RawDataExplorerDoseView)explorer).MarkChannel(channel);
                        }
                    }
                }
            }
        }

        public void UnmarkAllChannels()
        {
            lock (explorerAccessLock)
            {
                if (currentMode == RawDataManager.enAccessMode.Dose)
                {
                    foreach (var explorer in doseExplorers.Values)
                    {
                        ((RawDataExplorerDoseView)explorer).UnmarkAllChannels();
                    }
                }
            }
        }

        /// <summary>
        /// Dose mode returns the view's range unchanged. Channel mode shifts it from the view's
        /// dose into the named dose: with a view dose From of 1000, a displayed range of 1200 to
        /// 1700 and a named dose From of 5000, the result is 5200 to 5700.
        /// </summary>
        public TimeRange GetDisplayedTimeRange(string dose, int channel)
        {
            lock (explorerAccessLock)
            {
                if (currentMode == RawDataManager.enAccessMode.Dose)
                {
                    if (doseExplorers.ContainsKey(dose))
                    {
                        var explorer = doseExplorers[dose];
                        return explorer.DisplayedTimeRange;
                    }
                }
                else
                {
                    if (doseExplorers.ContainsKey(channel.ToString()))
                    {
                        var explorer = doseExplorers[channel.ToString()];
                        return new TimeRange(
                            explorer.DisplayedTimeRange.From - explorer.Dose.From + dilutionSeries[dose].From,
                            explorer.DisplayedTimeRange.To - explorer.Dose.From + dilutionSeries[dose].From);
                    }
                }
            }

            // Null means no view exists for the requested dose or channel in the current mode.
            return null;
        }

        /// <summary>
        /// Called when Activity Scan settings are changed. Set new rois...
        /// </summary>
        public void UpdateRois()
        {
            lock (explorerAccessLock)
            {
                foreach (var explorer in doseExplorers.Values)
                {
                    explorer.SetRois();
                }
            }
        }

        #region Restrictions

        /// <summary>
        /// Enables / Disables EditSegments Button in On Demand RD-Viewer
        /// </summary>
        /// <param name="enable"></param>
        public void EnableButtonEditSegments(bool enable)
        {
            lock (explorerAccessLock)
            {
                // Stored first, so views added later by AddExplorerView get the same state.
                buttonEditSegmentsEnabled = enable;
                foreach (var explorer in doseExplorers.Values)
                {
                    explorer.EnableButtonEditSegments(enable);
                }
            }
        }

        #endregion


        private void OnToolStripNudTriggerValueChanged(object sender, EventArgs e)
        {
            // Converts the one-based display value back to a zero-based index; for example, a
            // shown 3 is reported as trigger 2.
            var triggerIndex = (int)toolStripNudTrigger.Value - 1; // Trigger index starts at 0
            EvtTriggerChanged?.Invoke(this, new TriggerChangedEventArgs(triggerIndex));
        }
    }
}
