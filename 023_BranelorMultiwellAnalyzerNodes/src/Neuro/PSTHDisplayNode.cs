/*
 * Connects a PSTH control panel to the shared results and settings for one well of the current
 * experiment. Channel, dose, representative-channel and mode choices made on the panel update
 * local state and go out through the inherited signals or EvtAccessModeSwitch. The public setters
 * push selections back in, with externalSelection set so the panel's echo is not signalled again.
 * In Dose mode there is one panel per dose holding per-channel PSTHs, and in Channel mode one
 * panel per recording electrode holding per-dose PSTHs. Panel rebuilds and Update both hold
 * updateLock, so refreshes never run against half-built panels.
 */
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
    public class PSTHDisplayNode : TriggeredAnalysisDisplayNode
    {
        /// <summary>
        /// Created once in the constructor, returned by GetDisplay and disposed in Dispose.
        /// </summary>
        private readonly PSTHControlAnalyzer psthControl = null;

        /// <summary>
        /// Reset to the control label whenever Channel mode is entered.
        /// </summary>
        private string currentDose = DilutionSeries.ControlLabel;

        /// <summary>
        /// -1 until a channel is chosen.
        /// </summary>
        private int currentChannel = -1;

        /// <summary>
        /// True only while SetCurrentChannel or SetCurrentDose pass a value to the panel. Any
        /// selection event the panel raises during that call updates local state but is not
        /// signalled back out.
        /// </summary>
        private bool externalSelection = false;

        /// <summary>
        /// Starts in Dose mode.
        /// </summary>
        private RawDataManager.enAccessMode currentAccessMode = RawDataManager.enAccessMode.Dose;

        public PSTHDisplayNode(ResultsCompound results, AnalyzerSettingsCollection settings) : base("PSTH", results, settings)
        {
            this.results.EvtSelectedChannelChanged += OnResultsSelectedChannelChanged;
            psthControl = new PSTHControlAnalyzer();
            psthControl.EvtChannelSelection += OnControlChannelSelection;
            psthControl.EvtDoseSelection += OnControlDoseSelection;
            psthControl.EvtModeSwitch += OnControlModeSwitch;
            psthControl.EvtRepresentativeChannelSelection += OnControlRepresentativeChannelSelection;
        }

        private void OnResultsSelectedChannelChanged(object sender, ResultsCompound.SelectedChannelChangedEventArgs e)
        {
            // Changes for other wells are ignored because only the current well's panels are
            // shown.
            if (e.WellID == currentWell)
            {
                MarkSelectedChannels(e.WellID);
            }
        }

        private void OnControlChannelSelection(object sender, PSTHControlAnalyzer.ChannelSelectionEventArgs e)
        {
            // Selections that arrive before settings for the current experiment exist are dropped.
            if (!settings.ContainsKey(currentExperimentIdentifier))
            {
                return;
            }

            // Stored even during an external selection so local state matches the panel.
            currentChannel = e.ChannelID;
            if (!externalSelection)
            {
                SignalChannelChanged(currentChannel);
            }
        }

        private void OnControlDoseSelection(object sender, PSTHControlAnalyzer.DoseSelectionEventArgs e)
        {
            // Doses outside the well's dilution series are rejected. If settings are missing, this
            // check uses the fallback series from GetDilutionSeriesForWell.
            if (!GetDilutionSeriesForWell(currentWell).Contains(e.Dose))
            {
                return;
            }
            currentDose = e.Dose;
            if (!externalSelection)
            {
                SignalDoseChanged(currentDose);
            }
        }

        /// <summary>
        /// Carries the mode this node has just switched to.
        /// </summary>
        public class AccessModeSwitchEventArgs : EventArgs
        {
            public AccessModeSwitchEventArgs(RawDataManager.enAccessMode accessMode)
            {
                AccessMode = accessMode;
            }

            public RawDataManager.enAccessMode AccessMode { get; }
        }

        public event EventHandler<AccessModeSwitchEventArgs> EvtAccessModeSwitch;

        /// <summary>
        /// Toggles between the two modes, and any mode other than Dose goes to Dose. The panels are
        /// rebuilt before listeners are told, so handlers see the new layout.
        /// </summary>
        private void OnControlModeSwitch()
        {
            if (currentAccessMode == RawDataManager.enAccessMode.Dose)
            {
                SetAccessMode(RawDataManager.enAccessMode.Channel);
                EvtAccessModeSwitch?.Invoke(this, new AccessModeSwitchEventArgs(RawDataManager.enAccessMode.Channel));
            }
            else
            {
                SetAccessMode(RawDataManager.enAccessMode.Dose);
                EvtAccessModeSwitch?.Invoke(this, new AccessModeSwitchEventArgs(RawDataManager.enAccessMode.Dose));
            }
        }

        /// <summary>
        /// Sets the mode without raising EvtAccessModeSwitch. The lock keeps Update from writing
        /// into panels while they are cleared and rebuilt.
        /// </summary>
        public void SetAccessMode(RawDataManager.enAccessMode accessMode)
        {
            lock (updateLock)
            {
                currentAccessMode = accessMode;
                if (accessMode == RawDataManager.enAccessMode.Channel)
                {
                    currentDose = DilutionSeries.ControlLabel;
                }
                InitializeSelectAndFocus();
                ContinueUpdateLoop();
            }
        }

        private void OnControlRepresentativeChannelSelection()
        {
            // The well's selected-channel list is edited in place and then handed back to results.
            List<int> resultChannels = results.SelectedChannels[currentWell];
            // Toggles the current channel. For example, selected [3, 5] with current 5 gives [3],
            // which is set, while selected [5] gives an empty list, which clears the well.
            if (resultChannels.Contains(currentChannel))
            {
                _ = resultChannels.Remove(currentChannel);
            }
            else if(GetChannelsForWell(currentWell).Contains(currentChannel))
            {
                resultChannels.Add(currentChannel);
            }

            if (resultChannels.Count > 0)
            {
                results.SetResultChannelsForWell(currentWell, resultChannels);
            }
            else
            {
                results.ClearResultChannelForWell(currentWell);
            }
        }

        private void InitializeDisplayPanels(RawDataManager.enAccessMode accessMode)
        {
            // Clears the panel and rebuilds it for the given mode. BeginAddDisplayPanels and
            // EndAddDisplayPanels bracket every addition.
            psthControl.Clear();
            psthControl.SetAccessMode(accessMode);
            psthControl.BeginAddDisplayPanels();
            DilutionSeries dilutionSeries = GetDilutionSeriesForWell(currentWell);
            if (accessMode == RawDataManager.enAccessMode.Dose)
            {
                foreach (InfoDose dose in dilutionSeries)
                {
                    psthControl.AddDisplayPanel(dose, dilutionSeries);
                }
            }
            else
            {
                foreach (int channel in GetChannelsForWell(currentWell))
                {
                    psthControl.AddDisplayPanel(channel, dilutionSeries);
                }
            }
            psthControl.EndAddDisplayPanels();
        }

        /// <summary>
        /// Reads the first compound's series for the well under the current experiment. A null
        /// result or any exception gives a new numeric series instead.
        /// </summary>
        private DilutionSeries GetDilutionSeriesForWell(WellIdentifier well)
        {
            try
            {
                DilutionSeries ret = settings[currentExperimentIdentifier].ExperimentSettings.Compounds[0].WellSeries(well.ID);
                if (ret != null)
                {
                    return ret;
                }
            }
            catch (Exception)
            { }
            return new DilutionSeries(DilutionSeries.enSeriesType.Numeric);
        }

        private List<int> GetChannelsForWell(WellIdentifier well)
        {
            // Stays empty when settings are missing or the lookup throws.
            List<int> channels = new List<int>();
            try
            {
                if (settings.ContainsKey(currentExperimentIdentifier))
                {
                    channels = settings[currentExperimentIdentifier].Plate.Wells[well.ID].RecordingElectrodes.Select(x => x.ChannelID).ToList();
                }
            }
            catch (Exception)
            { }
            return channels;
        }

        protected override bool IsRelevantResultChange(BaseResults.ResultsChangedEventArgs e)
        {
            // Only PSTH results matter. In Channel mode the channel must match, in Dose mode the
            // dose must match, and in both cases the well must match, while any other mode rejects
            // the change.
            if (e.Parameter != Results.Results.enResultsInput.PSTH)
            {
                return false;
            }

            switch (currentAccessMode)
            {
                case RawDataManager.enAccessMode.Channel:
                    if (e.ChannelID != currentChannel)
                    {
                        return false;
                    }
                    break;
                case RawDataManager.enAccessMode.Dose:
                    if (e.Dose != currentDose)
                    {
                        return false;
                    }
                    break;
                default:
                    return false;
            }
            return e.WellID.Equals(currentWell);
        }

        protected override void Update()
        {
            // Skips everything when there are no doses yet.
            if (results == null || results.Doses.Count <= 0) return;   
            lock (updateLock) {   
                if (results.Contains(currentWell)) {   
                    UpdateResults();
                }   
            }
            // Runs after each pass, outside the lock, even when the well has no results, which
            // throttles refreshes to at most one per 100 ms pass.
            Thread.Sleep(100);  
        }

        /// <summary>
        /// Clears only the panel. Local selections are kept.
        /// </summary>
        public override void Clear()
        {
            psthControl.Clear();
        }

        public override void SetCurrentWell(ExperimentIdentifier compID, WellIdentifier well)
        {
            // Unknown experiments, or wells not in that experiment's settings, are ignored.
            if (!settings.ContainsKey(compID) || !settings[compID].Wells.Contains(well))
            {
                return;
            }

            lock (updateLock)
            {
                // The order matters: clear, load the well's local settings, give the panel the
                // well, then rebuild panels and reapply selections.
                Clear();
                UpdateLocalSettings(compID, well);
                psthControl.SetWell(well, settings[compID]);
                InitializeSelectAndFocus();
                ContinueUpdateLoop();
            }
        }

        private void UpdateResults()
        {
            // Dose mode walks the dilutionSeries member and sends each dose a channel-keyed set.
            // Channel mode walks the well's electrodes and sends each channel a dose-keyed set.
            if (currentAccessMode == RawDataManager.enAccessMode.Dose)
            {
                foreach (InfoDose dose in dilutionSeries)
                {
                    (Dictionary<int, PSTH> psths, Dictionary<int, List<long>> originalSpikeTimes) = ExtractResults(dose.Label, currentWell);
                    psthControl.UpdateResults(dose.Label, psths, originalSpikeTimes);
                }
            }
            else
            {
                foreach (InfoElectrode electrode in settings[currentExperimentIdentifier].Plate.Wells[currentWell.ID].RecordingElectrodes)
                {
                    (Dictionary<string, PSTH> psths, Dictionary<string, List<long>> originalSpikeTimes) = ExtractResults(electrode.ChannelID, currentWell);
                    psthControl.UpdateResults(electrode.ChannelID, psths, originalSpikeTimes);
                }
            }
        }

        /// <summary>
        /// Builds channel-keyed PSTHs and spike times for one dose across the well's recording
        /// electrodes.
        /// </summary>
        private (Dictionary<int, PSTH> psth, Dictionary<int, List<long>> originalSpikeTimes)
          ExtractResults(string dose, WellIdentifier well)
        {
            Dictionary<int, PSTH> psths = new Dictionary<int, PSTH>();
            Dictionary<int, List<long>> originalSpikeTimes = new Dictionary<int, List<long>>();
            foreach (int channelID in GetChannelsForWell(well))
            {
                (PSTH psth, List<long> spikeTimes) = ExtractResults(dose, channelID, well);
                psths.Add(channelID, psth);
                originalSpikeTimes.Add(channelID, spikeTimes);
            }
            return (psths, originalSpikeTimes);
        }

        /// <summary>
        /// Builds dose-keyed PSTHs and spike times for one channel. It covers every dose present in
        /// results, not just the well's dilution series.
        /// </summary>
        private (Dictionary<string, PSTH> psth, Dictionary<string, List<long>> originalSpikeTimes)
          ExtractResults(int channel, WellIdentifier well)
        {
            Dictionary<string, PSTH> psths = new Dictionary<string, PSTH>();
            Dictionary<string, List<long>> originalSpikeTimes = new Dictionary<string, List<long>>();
            foreach (string dose in results.Doses.Keys)
            {
                (PSTH psth, List<long> spikeTimes) = ExtractResults(dose, channel, well);
                psths.Add(dose, psth);
                originalSpikeTimes.Add(dose, spikeTimes);
            }
            return (psths, originalSpikeTimes);
        }

        private (PSTH psth, List<long> originalSpikeTimes)
          ExtractResults(string dose, int channel, WellIdentifier well)
        {
            PSTH psth = null;
            List<long> spikeTimeStamps = new List<long>();
            if (results != null && dose != null && results.Doses.ContainsKey(dose) &&
                results.Doses[dose].Wells.ContainsKey(well))
            {
                psth = results.GetPSTH(dose, well, channel);
                // Spike times from every segment that contains the channel are concatenated in the
                // order the segment values are enumerated. Null or empty segment lists add
                // nothing.
                foreach (ResultsSegment segment in results.Doses[dose].Wells[well].Segments.Values.ToList())
                {
                    if(segment.Channels.ContainsKey(channel))
                    {
                        ChannelResultAddress address = new ChannelResultAddress(dose, well, segment.ID, channel);
                        List<long> segmentTimes = results.GetSpikeTimeStamps(address);
                        if (segmentTimes?.Count > 0)
                            spikeTimeStamps.AddRange(segmentTimes);
                    }
                }
            }
            return (psth, spikeTimeStamps);
        }

        private void InitializeSelectAndFocus()
        {
            // Panels are rebuilt first so the marks and current selections below land on the new
            // panels.
            InitializeDisplayPanels(currentAccessMode);
            MarkSelectedChannels(currentWell);
            SetCurrentChannel(currentChannel);
            SetCurrentDose(currentDose);
        }

        private void MarkSelectedChannels(WellIdentifier well)
        {
            // Unmarks everything first so channels removed from the selection do not stay marked.
            psthControl.UnmarkAllChannels();
            psthControl.MarkSelectedChannels(results.SelectedChannels[well]);
        }

        public override void SetCurrentChannel(int channelID)
        {
            // Only channels that are recording electrodes of the current well are accepted, so
            // other values, including -1, change nothing.
            if (settings.ContainsKey(currentExperimentIdentifier) &&
                settings[currentExperimentIdentifier].Plate.Wells.ContainsKey(currentWell.ID))
            {
                foreach (InfoElectrode electrode in settings[currentExperimentIdentifier].Plate.Wells[currentWell.ID].RecordingElectrodes)
                {
                    if (electrode.ChannelID == channelID)
                    {
                        // Suppresses re-signalling of the selection event the panel may raise in
                        // response.
                        externalSelection = true;
                        currentChannel = channelID;
                        psthControl.SetCurrentChannel(channelID);
                        externalSelection = false;
                        break;
                    }
                }
            }
        }

        protected override System.Windows.Forms.UserControl GetDisplay()
        {
            return psthControl;
        }

        /// <summary>
        /// Does nothing here. Derived classes can override it.
        /// </summary>
        public virtual void SetAnalysisIsRunning(bool running)
        {
        }

        public void SetCurrentDose(string dose)
        {
            // Uses the same dilution-series check as panel dose selection. Unknown doses leave the
            // current dose unchanged.
            if (GetDilutionSeriesForWell(currentWell).Contains(dose))
            {
                externalSelection = true;
                currentDose = dose;
                psthControl.SetCurrentDose(dose);
                externalSelection = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The panel is disposed only on explicit disposal, then the base class cleans up.
            if (disposing)
            {
                psthControl?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
