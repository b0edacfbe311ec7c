/*
 * Shows spike cutouts for one well as one tab per dose, each tab holding a SegmentDisplay whose
 * chart is a MeaTraceAndTChartCutouts. Tabs are built in a batch: BeginAddDisplays resets the
 * queue, AddDisplay queues one page per new dose, and EndAddDisplays adds them all and shows the
 * tabs. SetCurrentWell stores the well and settings that PopulateDose, UpdateCutoutLimit and
 * UpdateTriggeredAnalysis read, so it has to run before them. PopulateDose reads each channel's
 * spikes for the current dose, well and segment from ResultsCompound, wraps them into a
 * RawDataPacket and passes it to the display. Tab, channel and trigger clicks update the shared
 * current dose, channel and segment and raise this control's events, except while
 * externalSelection is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.DataStream;
using Branelor.MeaTraceAndTChart;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using InfoWell = GalmeNex.InfoWell;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro;

public class CutoutDisplayControl : UserControl
{
    #region Fields

    /// <summary>
    /// One SegmentDisplay per dose label; the same label is the tab page Name, so SelectTab(dose)
    /// and SelectedTab.Name both map back to this key.
    /// </summary>
    private readonly Dictionary<string, SegmentDisplay> displays = new Dictionary<string, SegmentDisplay>();

    private readonly ResultsCompound results;
    private AnalyzerSettings currentSettings;

    private string currentDose = "Control";
    private WellIdentifier currentWell;
    /// <summary>
    /// -1 means no channel is chosen; OnTabPageChanged then skips reselecting, and PopulateDose
    /// sets trace limits for no channel.
    /// </summary>
    private int currentChannel = -1;
    /// <summary>
    /// Index of the trigger segment whose spikes are shown; it is reset to 0 on a well change, on a
    /// user tab change and when triggered analysis is inactive.
    /// </summary>
    private int currentSegment;
    /// <summary>
    /// True only while SetCurrentDose or SetCurrentChannel run, so a tab-change or channel-click
    /// callback fired during them does not raise EvtDoseSelected or EvtChannelSelected back to the
    /// caller.
    /// </summary>
    private bool externalSelection;

    /// <summary>
    /// Pages built by AddDisplay wait here until EndAddDisplays adds them in one call.
    /// </summary>
    private readonly List<TabPage> temporaryPages = [];

    private IContainer components;
    private TabControl tabControl;

    #endregion Fields

    public CutoutDisplayControl(ResultsCompound results)
    {
        this.results = results;
        InitializeComponent();
        // The tabs stay hidden until EndAddDisplays has added the pages.
        tabControl.Visible = false;
        tabControl.SelectedIndexChanged += OnTabPageChanged;
    }

    #region UI-Methods

    #region Callbacks

    /// <summary>
    /// Reselects the current channel in the newly shown dose so the channel choice carries across
    /// tabs; a user-driven change also restarts at segment 0 and raises EvtDoseSelected, while a
    /// change from SetCurrentDose keeps the segment.
    /// </summary>
    private void OnTabPageChanged(object sender, EventArgs e)
    {
        if (tabControl.SelectedTab != null)
        {
            currentDose = tabControl.SelectedTab.Name;
            if (currentChannel != -1)
            {
                displays[currentDose].Display.SelectChannel(currentChannel, true);
            }

            if (!externalSelection)
            {
                currentSegment = 0;
                SignalDoseSelection(currentDose);
            }
        }
    }

    public void BeginAddDisplays()
    {
        // Called from a worker thread, the call is re-run on the UI thread through Invoke.
        if (InvokeRequired)
        {
            Invoke(new DelegateClear(BeginAddDisplays));
            return;
        }

        temporaryPages.Clear();
        tabControl.Visible = false;
    }

    /// <summary>
    /// Adds every page queued since BeginAddDisplays in a single AddRange, shows the tabs and
    /// empties the queue.
    /// </summary>
    public void EndAddDisplays()
    {
        tabControl.TabPages.AddRange(temporaryPages.ToArray());
        tabControl.Visible = true;
        temporaryPages.Clear();
    }

    /// <summary>
    /// A dose that already has a display is skipped, so a repeated label yields one tab. Trigger
    /// state is looked up with currentWell, not the well argument, so SetCurrentWell should be
    /// called first.
    /// </summary>
    public void AddDisplay(string dose, WellIdentifier well, AnalyzerSettings settings)
    {
        if (!displays.ContainsKey(dose))
        {
            var d = new SegmentDisplay(0, dose, true, MultiwellSettings.enApplication.Neuro, default(MeaTraceAndTChartAverages.enOverlayMode));
            d.Initialize();
            displays.Add(dose, d);

            d.Display.Dock = DockStyle.Fill;

            // hook up mouse-click-callback
            d.Display.EvtChannelClick += OnChannelClick;
            d.Display.EvtChannelSelectButtonClick += OnChannelSelectClick;

            d.Settings.Plate = settings.Plate;

            InfoWell info;

            // If the well is not on the plate, the layout uses the plate's first well; First
            // throws on a plate with no wells.
            if (settings.Plate.Wells.ContainsKey(well.ID))
            {
                info = settings.Plate.Wells[well.ID];
            }
            else
            {
                var w = settings.Plate.Wells.Values;
                info = w.First();
            }

            d.MakeDisplayLayout(info);
            d.Display.SetTick(settings.DataSourceSettings.Tick);
            d.Display.SetConversionFactor(settings.DataSourceSettings.ConversionFactor);
            d.Display.SetSignalExponent(settings.DataSourceSettings.SignalExponent);
            ((MeaTraceAndTChartCutouts)d.Display).NumberOfTracesDisplayed = 500;
            // Pre and post trigger lengths come from the spike detector settings of this well, so
            // the cutout window matches detection.
            long preTrigger = ((NeuroSettings)settings.ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings[well].PreTrigger;
            long postTrigger = ((NeuroSettings)settings.ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings[well].PostTrigger;
            d.SetPrePostInterval(preTrigger, postTrigger);

            // Trigger controls appear only when triggered analysis is enabled and the current well
            // has at least one segment for this dose; they start at segment 0.
            if (settings.TriggeredAnalysis != enAnalysisTriggerSource.Disabled)
            {
                if (results.Contains(dose, currentWell))
                {
                    int segments = results.Doses[dose].Wells[currentWell].Segments.Count;
                    if (segments > 0)
                    {
                        ((MeaTraceAndTChartCutouts)d.Display).ShowTriggerControls(true);
                        ((MeaTraceAndTChartCutouts)d.Display).SetTriggerInfo(0, segments, GetTriggerTimeString(dose, 0));
                    }
                }
            }

            ((MeaTraceAndTChartCutouts)d.Display).EvtTriggerChanged += OnDisplayTriggerChanged;

            d.Settings.WellID = well.ID;
            d.Start();

            // Name is set to the dose so the tab can be found by dose label.
            var tp = new TabPage(dose) { Name = dose };
            tp.Controls.Add(d.Display);

            temporaryPages.Add(tp);
        }
    }

    /// <summary>
    /// e.Trigger is the new segment index; the label is refreshed with the segment count and
    /// trigger time, then the current dose is redrawn for that segment.
    /// </summary>
    private void OnDisplayTriggerChanged(object sender, MeaTraceAndTChartCutouts.TriggerChangedEventArgs e)
    {
        if (results.Contains(currentDose, currentWell))
        {
            int segments = results.Doses[currentDose].Wells[currentWell].Segments.Count;
            if (segments > 0)
            {
                ((MeaTraceAndTChartCutouts)sender).SetTriggerInfo(e.Trigger, segments, GetTriggerTimeString(currentDose, e.Trigger));
            }
        }

        currentSegment = e.Trigger;
        PopulateDose(currentDose, currentWell);
    }

    private void OnChannelSelectClick(object sender, MeaTraceAndTChart.MeaTraceAndTChart.ChannelSelectButtonEventArgs e)
    {
        EvtChannelSelectButton?.Invoke(this, new RepresentativeChannelSelectEventArgs(e.Channels));
    }

    /// <summary>
    /// Only Select clicks act here. All spikes count toward MaxNumberOfTraces, but at most 500 are
    /// drawn. For example, 1200 spikes give max 1200 and 500 displayed.
    /// </summary>
    private void OnChannelClick(object sender, MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs e)
    {
        if (e.State == MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs.enState.Select && displays.ContainsKey(currentDose))
        {
            currentChannel = e.ChID;

            // The same dose, well and segment address that PopulateDose uses, so these counts
            // match the traces loaded for the channel.
            ChannelResultAddress address = new ChannelResultAddress(currentDose, currentWell, currentSegment, currentChannel);
            List<Spike> spikes = results.GetSpikeCutouts(address);
            ((MeaTraceAndTChartCutouts)displays[currentDose].Display).MaxNumberOfTraces = spikes.Count;

            int max = Math.Min(spikes.Count, 500);
            ((MeaTraceAndTChartCutouts)displays[currentDose].Display).NumberOfTracesDisplayed = max;

            // A click produced while an external selection is applied is not reported back.
            if (!externalSelection)
            {
                SignalChannelSelection(currentChannel);
            }
        }
    }

    private void SignalChannelSelection(int channel)
    {
        EvtChannelSelected?.Invoke(this, new ChannelSelectEventArgs(channel));
    }

    private void SignalDoseSelection(string dose)
    {
        EvtDoseSelected?.Invoke(this, new DoseSelectEventArgs(dose));
    }

    public void Finish()
    {
        // Finishes every dose display in parallel.
        Parallel.ForEach(displays.Values, display => { display.Finish(); });
    }

    /// <summary>
    /// Pages are emptied before the page collection is cleared. Each display is then finished, its
    /// handlers are removed and its chart is disposed, so no callback reaches this control
    /// afterwards. currentWell and currentSegment are kept.
    /// </summary>
    public void Clear()
    {
        if (InvokeRequired)
        {
            Invoke(new DelegateClear(Clear));
            return;
        }

        // TabPageCollection enumerates as object, hence the cast.
        foreach (object o in tabControl.TabPages)
        {
            var tabPage = (TabPage)o;
            tabPage.Controls.Clear();
        }

        tabControl.TabPages.Clear();

        Parallel.ForEach(displays.Values, display => { display.Finish(); });
        foreach (SegmentDisplay d in displays.Values)
        {
            d.Display.EvtChannelClick -= OnChannelClick;
            d.Display.EvtChannelSelectButtonClick -= OnChannelSelectClick;
            ((MeaTraceAndTChartCutouts)d.Display).EvtTriggerChanged -= OnDisplayTriggerChanged;
            d.Display.Dispose();
        }

        displays.Clear();
        currentChannel = -1;
        currentDose = "Control";
        tabControl.Visible = false;
        temporaryPages.Clear();
    }

    public void EnableControls(bool enable)
    {
        tabControl.Enabled = enable;
    }

    /// <summary>
    /// An unknown dose is ignored; a known one switches tabs without raising EvtDoseSelected or
    /// resetting the segment.
    /// </summary>
    public void SetCurrentDose(string dose)
    {
        externalSelection = true;
        if (displays.ContainsKey(dose))
        {
            tabControl.SelectTab(dose);
        }

        externalSelection = false;
    }

    /// <summary>
    /// Applies the selection to every dose display, not just the visible one.
    /// </summary>
    public void SetCurrentChannel(int channel)
    {
        externalSelection = true;
        foreach (SegmentDisplay d in displays.Values)
        {
            d.Display.SelectChannel(channel, true);
        }

        externalSelection = false;
    }

    /// <summary>
    /// Only stores state; nothing is redrawn until BuildSegmentOverlays or a trigger change.
    /// </summary>
    public void SetCurrentWell(WellIdentifier well, AnalyzerSettings settings)
    {
        currentSettings = settings;
        currentWell = well;
        currentSegment = 0;
    }

    public void MarkChannel(int channel, bool moveToChannel)
    {
        foreach (SegmentDisplay display in displays.Values)
        {
            // A marked channel gets a 5-pixel ControlIconBlue border in every dose; UnmarkChannel
            // restores the 1-pixel black border.
            display.Display.SetChannelBorder(channel, GUI.Utils.Colors.ControlIconBlue, 5);
            if (moveToChannel)
            {
                display.Display.SelectChannel(channel, true);
            }
        }
    }

    public void UnmarkChannel(int channel)
    {
        foreach (SegmentDisplay display in displays.Values)
        {
            display.Display.SetChannelBorder(channel, Color.Black, 1);
        }
    }

    /// <summary>
    /// Redraws every dose of the given well at the current segment.
    /// </summary>
    public void BuildSegmentOverlays(WellIdentifier well)
    {
        foreach (string dose in displays.Keys)
        {
            PopulateDose(dose, well);
        }
    }

    /// <summary>
    /// Clears overlays, stored segments and traces, then loads each recording electrode's spikes
    /// for this dose, well and segment and hands them over as one packet per channel. Only the
    /// current channel gets its limits: with 80 spikes, MaxNumberOfTraces is 80 and
    /// NumberOfTracesDisplayed is min(80, 500) = 80; with 1200 spikes they are 1200 and 500.
    /// </summary>
    private void PopulateDose(string dose, WellIdentifier well)
    {
        displays[dose].Display.RemoveOverlayTraces();
        displays[dose].Display.ClearStoredSegments();
        displays[dose].Display.ClearAllTraces();
        List<int> channels = currentSettings.Plate.Wells[well.ID].RecordingElectrodes.Select(x => x.ChannelID).ToList();

        foreach (int ch in channels)
        {
            ((MeaTraceAndTChartCutouts)displays[dose].Display).RemoveAllTraces(ch);

            var address = new ChannelResultAddress(dose, well, currentSegment, ch);
            List<Spike> spikes = results.GetSpikeCutouts(address).ToList();

            if (ch == currentChannel)
            {
                ((MeaTraceAndTChartCutouts)displays[dose].Display).MaxNumberOfTraces = spikes.Count;
            }

            int max = Math.Min(spikes.Count, 500);

            displays[dose].Work(WrapSpikesInRawDataPacket(ch, spikes));

            // The displayed count is set after Work has passed the spikes to the display.
            if (ch == currentChannel)
            {
                ((MeaTraceAndTChartCutouts)displays[dose].Display).NumberOfTracesDisplayed = max;
            }
        }
    }

    /// <summary>
    /// Builds one DataChunk per spike, keyed 0, 1, 2 and so on, with its timestamp and cutout
    /// samples. The packet's window comes from the last spike, with pre negated: PreInterval 1000
    /// and PostInterval 2000 give pre -1000 and post 2000. With no spikes, both stay 0 and the
    /// packet has no chunks.
    /// </summary>
    private Dictionary<int, RawDataPacket<int>> WrapSpikesInRawDataPacket(int chID, List<Spike> spikes)
    {
        var dict = new Dictionary<int, RawDataPacket<int>>();
        var chunks = new Dictionary<int, DataChunk<int>>();
        int chunkID = 0;
        long pre = 0;
        long post = 0;
        foreach (Spike spike in spikes)
        {
            var dc = new DataChunk<int>(chID, spike.Timestamp, false, spike.Cutout.ToArray());
            chunks.Add(chunkID++, dc);
            pre = -spike.PreInterval;
            post = spike.PostInterval;
        }

        var packet = new RawDataPacket<int>(pre, post, chunks);
        dict.Add(chID, packet);

        return dict;
    }

    /// <summary>
    /// Rereads the well's pre and post trigger lengths; only displays whose interval differs are
    /// cleared and reset, so unchanged settings keep their traces.
    /// </summary>
    public void UpdateCutoutLimit(WellIdentifier well)
    {
        long preTrigger = ((NeuroSettings)currentSettings.ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings[well].PreTrigger;
        long postTrigger = ((NeuroSettings)currentSettings.ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings.AlgorithmSettings[well].PostTrigger;

        foreach (SegmentDisplay display in displays.Values)
        {
            if (preTrigger != display.Settings.PreInterval || postTrigger != display.Settings.PostInterval)
            {
                display.Display.ClearAllMarkers();
                display.Display.ClearAllTraces();
                display.SetPrePostInterval(preTrigger, postTrigger);
            }
        }
    }

    /// <summary>
    /// Returns "N/A" when the dose has no results for the current well or no segment with this
    /// index. The trigger time is divided by 1e6, so 2,500,000 becomes 2.5 before rounding to 3
    /// places and adding " s".
    /// </summary>
    private string GetTriggerTimeString(string dose, int trigger)
    {
        string retVal = "N/A";
        if (results.Contains(dose, currentWell))
        {
            ResultsWell well = results.Doses[dose].Wells[currentWell];
            Dictionary<int, ResultsSegment> segments = well.Segments;

            if (segments.ContainsKey(trigger))
            {
                double tt = segments[trigger].TriggerTime;

                retVal = (tt / 1e6).ToRoundedString(3) + " s";
            }
        }

        return retVal;
    }

    /// <summary>
    /// Clamps the segment to the last one: segment 7 with 5 segments becomes 4. With 0 segments the
    /// clamp gives -1, but the fallback below sets it back to 0 and hides the controls. Controls
    /// are shown on every display, but only the current dose gets the segment label.
    /// </summary>
    public void UpdateTriggeredAnalysis()
    {
        bool activateTriggerChanging = false;
        if (currentSettings.TriggeredAnalysis != enAnalysisTriggerSource.Disabled)
        {
            if (results.Contains(currentDose, currentWell))
            {
                int segments = results.Doses[currentDose].Wells[currentWell].Segments.Count;
                currentSegment = Math.Min(currentSegment, segments - 1);
                if (segments > 0)
                {
                    foreach (SegmentDisplay display in displays.Values)
                    {
                        ((MeaTraceAndTChartCutouts)display.Display).ShowTriggerControls(true);
                    }

                    if (displays.ContainsKey(currentDose))
                    {
                        ((MeaTraceAndTChartCutouts)displays[currentDose].Display).SetTriggerInfo(currentSegment, segments, GetTriggerTimeString(currentDose, currentSegment));
                    }

                    activateTriggerChanging = true;
                }
            }
        }

        // Triggered analysis disabled, no results, or no segments all end here.
        if (!activateTriggerChanging)
        {
            currentSegment = 0;
            foreach (var display in displays.Values)
            {
                ((MeaTraceAndTChartCutouts)display.Display).ShowTriggerControls(false);
            }
        }
    }

    #endregion Callbacks

    #endregion UI-Methods

    #region Designer

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        tabControl = new TabControl();
        SuspendLayout();

        tabControl.Dock = DockStyle.Fill;
        tabControl.Location = new Point(0, 0);
        tabControl.Name = "tabControl";
        tabControl.SelectedIndex = 0;
        tabControl.Size = new Size(468, 482);
        tabControl.TabIndex = 0;

        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(tabControl);
        Name = "CutoutDisplayControl";
        Size = new Size(468, 482);
        ResumeLayout(false);
    }

    #endregion Designer

    #region Events and EventArgs

    public class ChannelSelectEventArgs(int channel) : EventArgs
    {
        public int Channel { get; private set; } = channel;
    }

    public class DoseSelectEventArgs(string dose) : EventArgs
    {
        public string Dose { get; private set; } = dose;
    }

    public class RepresentativeChannelSelectEventArgs(List<int> selectedIDs) : EventArgs
    {
        public List<int> SelectedIDs { get; private set; } = selectedIDs;
    }

    /// <summary>
    /// Raised only for channels chosen by a click on a display, not for channels set through
    /// SetCurrentChannel.
    /// </summary>
    public event EventHandler<ChannelSelectEventArgs> EvtChannelSelected;
    public event EventHandler<DoseSelectEventArgs> EvtDoseSelected;
    public event EventHandler<RepresentativeChannelSelectEventArgs> EvtChannelSelectButton;

    #endregion Events and EventArgs

    #region Delegates

    /// <summary>
    /// Lets BeginAddDisplays and Clear re-invoke themselves on the UI thread.
    /// </summary>
    private delegate void DelegateClear();

    #endregion Delegates
}
