/*
 * Displays recorded signal segments for one well of one experiment and keeps channel selection in
 * step with ResultsCompound. The base class caches the current experiment, the current well, the
 * well's dilution series, tick and conversion factor from the settings. The single-view class
 * wires the display's events to the results. A channel-select button click toggles the result
 * channel for the well. The results' change event then repaints the channel borders.
 * SetCurrentWell runs a fixed sequence under updateLock: clear, refresh cached settings, let the
 * subclass build the display and overlay, mark selection, resume updating.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;

using Branelor.Multiwell.Utilities;

using Branelor.Multiwell.GUI;
using Branelor.MeaTraceAndTChart;
using GalmeNex;
using Branelor.Multiwell.Settings.Displays;
using System.Drawing;
using System.Linq;

namespace Branelor.Multiwell.AnalyzerNodes
{
    public abstract class SegmentDisplayNode : BaseAnalysisNode
    {
        protected WellIdentifier?               currentWell;
        protected ExperimentIdentifier          currentExperimentIdentifier;
        protected DilutionSeries?               dilutionSeries;
        protected readonly object               updateLock = new();
        protected long                          tick = 0;
        /// <summary>
        /// Tick and conversionFactor stay zero until UpdateLocalSettings finds the experiment in
        /// the settings.
        /// </summary>
        protected long                          conversionFactor = 0;
        protected SegmentDisplayNode(string name, ResultsCompound results, AnalyzerSettingsCollection settings) : base(name, results, settings)
        {
        }

        /// <summary>
        /// The well and experiment are stored even when the settings lack the experiment. In that
        /// case the dilution series, tick and conversion factor keep their previous values. The
        /// series is always read from the first compound of the experiment.
        /// </summary>
        protected void UpdateLocalSettings(ExperimentIdentifier compID, WellIdentifier well)
        {
            currentWell = well;
            currentExperimentIdentifier = compID;
            if (settings.ContainsKey(currentExperimentIdentifier))
            {
                dilutionSeries = settings[currentExperimentIdentifier].ExperimentSettings.Compounds![0].WellSeries(well.ID);
                this.tick = settings[currentExperimentIdentifier].DataSourceSettings.Tick;
                this.conversionFactor = settings[currentExperimentIdentifier].DataSourceSettings.ConversionFactor;
            }
        }

        public abstract void     Clear();
        /// <summary>
        /// Calls GetDisplay on every access, so it reflects whichever display the subclass holds at
        /// that moment.
        /// </summary>
        public          UserControl? SegmentDisplay => GetDisplay();
        public abstract void     SetCurrentWell(ExperimentIdentifier compID, WellIdentifier well);
        public abstract void     SetCurrentChannel(int channelID);
        protected abstract UserControl? GetDisplay();

        public virtual void SetAnalysisIsRunning(bool running)
        {
        }
    }

    //
    // Base class for segment displays which show one selected well/MEA
    //
    public abstract class SegmentDisplayNodeSingleView : SegmentDisplayNode
    {
        /// <summary>
        /// True only while SetCurrentChannel runs, so a selection made in code is not sent back out
        /// as a channel change.
        /// </summary>
        bool             externalChannelSelection = false;
        protected SegmentDisplay segmentDisplay;

        protected SegmentDisplayNodeSingleView(string name, ResultsCompound results, AnalyzerSettingsCollection settings) : base(name, results, settings)
        {
            // Subscribed at construction and never removed in this class, so every selection
            // change in the results reaches this node.
            results.EvtSelectedChannelChanged += OnResultsSelectedChannelChanged;
        }

        public override void Clear()
        {
            segmentDisplay.Clear();
        }

        public override void Finish()
        {
            segmentDisplay.Finish();
            base.Finish();
        }

        /// <summary>
        /// Dereferences segmentDisplay, so a subclass must assign it before calling this method.
        /// </summary>
        protected virtual void Initialize()
        {
            segmentDisplay.Display.EvtChannelSelectButtonClick += OnChannelSelectButtonClick;
            segmentDisplay.Settings.EvtWellIDChanged += OnMeaIDChanged;
            segmentDisplay.Display.EvtChannelClick += OnChannelClick;
            segmentDisplay.Start();
        }

        /// <summary>
        /// Only the first channel in the event is used. With selected channels {5}, clicking 5
        /// clears the well's result channel, while clicking 7 sets 7. The display itself is
        /// repainted later by OnResultsSelectedChannelChanged.
        /// </summary>
        private void OnChannelSelectButtonClick(object sender, MeaTraceAndTChart.MeaTraceAndTChart.ChannelSelectButtonEventArgs e)
        {
            var selectedChannels = results.SelectedChannels[currentWell];

            var channelID = e.Channels[0];
            if(!selectedChannels.Contains(channelID))
            {
                results.SetResultChannelForWell(currentWell, channelID);
            }
            else
            {
                results.ClearResultChannelForWell(currentWell);
            }
        }

        /// <summary>
        /// Changes for other wells are ignored. For the current well, all borders are reset before
        /// the selected ones are drawn, so a channel that was deselected loses its highlight.
        /// </summary>
        private void OnResultsSelectedChannelChanged(object? sender, ResultsCompound.SelectedChannelChangedEventArgs e)
        {
            if(e.WellID != currentWell)
            {
                return;
            }
            UnmarkAllChannels();
            MarkSelectedChannel(currentWell);
        }

        /// <summary>
        /// Calls this node's Update whenever the display's well ID changes.
        /// </summary>
        private void OnMeaIDChanged(object? sender, Settings.Displays.BaseDisplaySettings.ResetEventArgs e)
        {
            this.Update();
        }

        /// <summary>
        /// Only Select-state clicks made by the user are forwarded; deselections are ignored.
        /// </summary>
        private void OnChannelClick(object? sender, MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs e)
        {
            if(!externalChannelSelection && e.State == MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs.enState.Select)
            {
                SignalChannelChanged(e.ChID);
            }
        }

        protected void MakeDisplayLayout()
        {
            // MEA and wells might be reordered wrt. original plate layout, so we have to extract the itw matching this well
            InfoWell iw;
            if (settings[currentExperimentIdentifier].Plate!.Wells.ContainsKey(currentWell!.ID))
            {
                iw = settings[currentExperimentIdentifier].Plate!.Wells[currentWell!.ID];
            }
            else
            {
                // Virtual Plate: each well has been modified to have the same electrode set, so get any well
                iw = settings[currentExperimentIdentifier].Plate!.Wells.Values.First();
            }

            segmentDisplay.MakeDisplayLayout(iw);
            // Tick and conversion factor come from the values cached by UpdateLocalSettings, so
            // that method must run before this one.
            segmentDisplay.Display.SetTick(tick);
            segmentDisplay.Display.SetConversionFactor(conversionFactor);
            segmentDisplay.Display.SetSignalExponent(settings[currentExperimentIdentifier].DataSourceSettings.SignalExponent);
        }

        protected override UserControl GetDisplay()
        {
            return segmentDisplay.Display;
        }

        public override void SetCurrentWell(ExperimentIdentifier compID, WellIdentifier well)
        {
            // An unknown experiment, or a well that is not in that experiment's well list, leaves
            // the display and the cached state unchanged.
            if(!settings.ContainsKey(compID) || !settings[compID].Wells.Contains(well))
            {
                return;
            }
            lock(updateLock)
            {
                // Must run before UpdateLocalSettings, because it compares against the previous
                // currentExperimentIdentifier.
                ClearSegmentDisplay(compID);
                UpdateLocalSettings(compID, well);
                BuildSegmentDisplay(compID, well);
                BuildSegmentOverlay();
                MarkSelectedChannel(well);
                ContinueUpdateLoop();
            }
        }

        private void ClearSegmentDisplay(ExperimentIdentifier compID)
        {
            // With clearStoredSegments false, moving to another well of the same experiment keeps
            // stored segments; switching experiments discards them.
            segmentDisplay.Display.Suspend();
            // Stored segments are cleared when the experiment changes.
            segmentDisplay.Clear(clearStoredSegments: compID != currentExperimentIdentifier);
        }

        protected void MarkSelectedChannel(WellIdentifier well)
        {
            foreach(var channelID in results.SelectedChannels[well])
            {
                // Selected channels get a blue border of width 5; UnmarkAllChannels restores black
                // width 1.
                segmentDisplay.Display.SetChannelBorder(channelID, GUI.Utils.Colors.ControlIconBlue, 5);
                segmentDisplay.Display.SelectChannel(channelID, true);
            }
        }

        private void UnmarkAllChannels()
        {
            foreach(var channelID in GetCurrentChannels())
            {
                segmentDisplay.Display.SetChannelBorder(channelID, Color.Black, 1);
            }
        }

        /// <summary>
        /// Returns the channel IDs of the recording electrodes, so UnmarkAllChannels resets exactly
        /// the channels shown in the layout.
        /// </summary>
        private List<int> GetCurrentChannels()
        {
            // Like MakeDisplayLayout, wells missing from a virtual plate fall back to any well,
            // since each well has been modified to have the same electrode set.
            var wells = settings[currentExperimentIdentifier].Plate!.Wells;
            var iw = wells.ContainsKey(currentWell!.ID) ? wells[currentWell!.ID] : wells.Values.First();
            return iw.RecordingElectrodes.Select(x => x.ChannelID).ToList();
        }

        public override void SetCurrentChannel(int channelID)
        {
            // Reset right after SelectChannel, so only events raised during that call are
            // suppressed.
            externalChannelSelection = true;
            segmentDisplay.Display.SelectChannel(channelID, true);
            externalChannelSelection = false;
        }

        // Each subclass creates and updates the display tailored to its needs here.
        protected abstract void  BuildSegmentDisplay(ExperimentIdentifier compID, WellIdentifier well);

        /// <summary>
        /// Called after BuildSegmentDisplay in SetCurrentWell, so the overlay can rely on the
        /// display already built for the new well.
        /// </summary>
        protected abstract void  BuildSegmentOverlay();
    }
}
