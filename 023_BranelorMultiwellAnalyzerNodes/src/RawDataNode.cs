/*
 * Connects a raw-data explorer view, a raw-data manager that reads and caches samples, a
 * time-segment ROI dialog and the shared results selection for one experiment and well at a time.
 * SetCurrentWell picks the experiment and well, rebuilds the reader when the experiment changes,
 * and then sets up the views and requests data. Explorer events for dose and channel selection,
 * data requests and mode switches are passed to the manager. The manager's cache and binning
 * events flow back to the explorer and the dialog, filtered to the current well. The fields
 * currentExperiment, currentWell, currentDose and CurrentChannel are shared by nearly every
 * method, and the externalSelection flag stops selections pushed in from outside from being
 * signalled back out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using Branelor.Tools;

namespace Branelor.Multiwell.AnalyzerNodes
{
    /// <summary>
    /// Subclasses supply detection timestamps, data fetching, view setup and detection markers
    /// through the abstract members near the end. Most other methods key off currentExperiment and
    /// return early, or fall back to empty defaults, when that experiment is not in settings.
    /// </summary>
    public abstract class RawDataNode : BaseAnalysisNode
    {
        protected RawDataManager rawDataManager;
        protected WellIdentifier currentWell;
        /// <summary>
        /// Stays null until a dose is chosen. SetCurrentWell replaces it with the first dose of the
        /// new well's series when the stored label is missing from that series, and switching to
        /// channel mode sets it to the control label.
        /// </summary>
        private string currentDose = null;
        protected ExperimentIdentifier currentExperiment;
        /// <summary>
        /// True only while SetCurrentChannel or SetCurrentDose push a selection into the explorer.
        /// The explorer callbacks triggered by that push then skip SignalChannelChanged and
        /// SignalDoseChanged.
        /// </summary>
        private bool externalSelection;
        /// <summary>
        /// Reset at the start of every SetCurrentWell call. It is set only when the reader is
        /// rebuilt for a new experiment and reports an electrode stream, and it is forced back to
        /// false while the node is disabled.
        /// </summary>
        private bool hasRawData = false;
        private RoiSelectionDlg roiSelectionDlg;
        /// <summary>
        /// Set by SignalAnalysisStart for spectral filter or time segment runs, and consumed and
        /// reset by the next SignalAnalysisStop.
        /// </summary>
        private bool updateDisplaysWhenAnalysisFinished = false;
        /// <summary>
        /// Chooses between toggling a channel within a multi-channel selection and keeping at most
        /// one selected channel in OnExplorerRepresentativeSelection.
        /// </summary>
        protected bool allowMultipleSelectedChannels;
        private bool analysisIsRunning = false;
        /// <summary>
        /// Mirrors the explorer's enabled state. While it is false, SetCurrentWell only records the
        /// well and experiment, and the channel, dose and marking setters do nothing.
        /// </summary>
        protected bool enabled = true;

        public RawDataExplorer RawDataExplorer { get; }
        /// <summary>
        /// Holds a channel ID, not an electrode label. It becomes -1 when a selected label matches
        /// no recording electrode of the well.
        /// </summary>
        public int CurrentChannel { get; private set; }

        public bool AnalysisIsRunning => analysisIsRunning;


        public bool HasRawData => hasRawData;


        public event EventHandler<TimeSegmentConfigEventArgs> EvtTimeSegmentConfig;
        /// <summary>
        /// Raised when the explorer asks to edit segments. The reply arrives through
        /// SetTimeSegmentSettingsAndShowRoiDialog, which accepts it only if the experiment and well
        /// still match the current ones.
        /// </summary>
        public event EventHandler<TimeSegmentSettingsRequestEventArgs> EvtTimeSegmentSettingsRequest;

        /// <summary>
        /// Raised only for mode switches started in the explorer; SetAccessMode applies a mode
        /// without raising it.
        /// </summary>
        public event EventHandler<RawDataManager.enAccessMode> EvtAccessModeSwitch;


        /// <summary>
        /// Wraps a single runner config, built from one experiment, one well and one settings
        /// object, together with the flag that says whether the analysis should start immediately.
        /// </summary>
        public class TimeSegmentConfigEventArgs : EventArgs
        {
            public TimeSegmentConfigEventArgs(ExperimentIdentifier experiment, WellIdentifier well, TimeSegmentAnalysisSettings settings, bool startAnalysis)
            {
                RunnerConfig = new TimeSegmentRunnerConfigList();
                TimeSegmentRunnerConfig config = new TimeSegmentRunnerConfig();
                config.AnalysisSettings = settings;
                config.ExperimentID = experiment;
                config.WellID = well;
                RunnerConfig.Add(config);
                StartAnalysis = startAnalysis;
            }


            public TimeSegmentRunnerConfigList RunnerConfig { get; }

            public bool StartAnalysis { get; }
        }


        /// <summary>
        /// Carries the experiment and well the settings are requested for, so that the reply can be
        /// matched against the selection current at that time.
        /// </summary>
        public class TimeSegmentSettingsRequestEventArgs : EventArgs
        {
            public TimeSegmentSettingsRequestEventArgs(ExperimentIdentifier experiment, WellIdentifier well)
            {
                Experiment = experiment;
                Well = well;
            }


            public ExperimentIdentifier Experiment { get; }

            public WellIdentifier Well { get; }
        }


        /// <summary>
        /// Subscribes to the results selection, the explorer and the manager before any well is
        /// set. The manager starts with a multiwell analog reader, which SetCurrentWell replaces
        /// whenever a new experiment is selected. The ROI dialog is created once, reused for every
        /// edit and disposed in Dispose.
        /// </summary>
        protected RawDataNode(Results.ResultsCompound results, AnalyzerSettingsCollection settings)
            : base("Raw Data Explorer", results, settings)
        {
            this.settings = settings;
            this.results = results;


            this.results.EvtSelectedChannelChanged += OnSelectedChannelChanged;


            RawDataExplorer = new RawDataExplorer();
            RawDataExplorer.EvtDataRequest += OnExplorerDataRequested;
            RawDataExplorer.EvtDoseSelection += OnExplorerDoseSelected;
            RawDataExplorer.EvtChannelSelection += OnExplorerChannelSelected;
            RawDataExplorer.EvtModeSwitch += OnExplorerModeSwitch;
            RawDataExplorer.EvtEnabledChanged += OnExplorerEnabledChanged;
            RawDataExplorer.EvtEditSegments += OnExplorerEditSegments;
            RawDataExplorer.EvtRepresentativeChannelSelection += OnExplorerRepresentativeSelection;
            RawDataExplorer.EvtDetectionBinningRequest += OnExplorerDetectionBinningRequest;
            RawDataExplorer.EvtTriggerChanged += OnExplorerTriggerChanged;


            AnalogFileReader analogReader = new AnalogFileReader();
            RawDataReader rawDataReader = new RawDataReader(settings, analogReader);
            CacheAccessPrefetchRegistry registry = new CacheAccessPrefetchRegistry();
            rawDataManager = new RawDataManager(registry, rawDataReader);
            rawDataManager.MemoryLimit = 2;
            rawDataManager.EvtCacheAdded += OnRawDataCacheAdded;
            rawDataManager.EvtCacheRemoved += OnRawDataCacheRemoved;
            rawDataManager.EvtBinningFinished += OnRawDataBinningFinished;
            rawDataManager.EvtBinningModified += OnRawDataBinningModified;

            roiSelectionDlg = new RoiSelectionDlg();
        }



        #region Raw data explorer events


        /// <summary>
        /// Asks the subclass to refresh the navigation-panel detections of the requested dose and
        /// well, one channel at a time.
        /// </summary>
        private void OnExplorerDetectionBinningRequest(object sender, RawDataExplorerView.DetectionBinningUpdateRequestEventArgs e)
        {
            foreach(int channel in e.Channels)
            {
                UpdateDetectionsInNavPanel(e.Dose, e.Well, channel);
            }
        }


        /// <summary>
        /// Toggles the representative channel of the current well. In channel mode the clicked
        /// channel is CurrentChannel; otherwise it is the first entry of e.Selection. For example,
        /// with multiple selection allowed, {3,5} and a click on 5 gives {3}. With single
        /// selection, {3} and a click on 5 gives {5}, and a click on 3 gives an empty selection.
        /// </summary>
        private void OnExplorerRepresentativeSelection(object sender, RawDataExplorerView.RepresentativeChannelSelectEventArgs e)
        {
            List<int> selection = results.SelectedChannels[currentWell];
            int newSelection = rawDataManager.AccessMode == RawDataManager.enAccessMode.Channel ? CurrentChannel : e.Selection[0];

            if (allowMultipleSelectedChannels)
            {
                // In this branch the list obtained from results is changed in place before it is
                // handed back to SetResultChannelsForWell.
                if (selection.Contains(newSelection))
                {
                    selection.Remove(newSelection);
                }
                else
                {
                    selection.Add(newSelection);
                }
            }
            else
            {
                if (selection.Contains(newSelection))
                {
                    selection = new List<int>();
                }
                else
                {
                    selection = new List<int> { newSelection };
                }
            }
            // An empty selection is cleared in results instead of being stored as an empty list.
            if (selection.Count > 0)
            {
                results.SetResultChannelsForWell(currentWell, selection);
            }
            else
            {
                results.ClearResultChannelForWell(currentWell);
            }
        }


        private void OnExplorerEditSegments(object sender, EventArgs e)
        {
            EvtTimeSegmentSettingsRequest?.Invoke(this, new TimeSegmentSettingsRequestEventArgs(currentExperiment, currentWell));
        }

        /// <summary>
        /// Ignored when the experiment or well has changed since the request. The incoming filter
        /// settings are copied into fresh time-segment settings for the current well, and the first
        /// compound's dilution series for the well is attached before the dialog opens.
        /// </summary>
        public void SetTimeSegmentSettingsAndShowRoiDialog(ExperimentIdentifier exp, WellIdentifier well, Branelor.Multiwell.Settings.RawData.TimeSegmentFilterAlgorithmSettings set)
        {
            if (exp == currentExperiment && well == currentWell)
            {
                TimeSegmentAnalysisSettings settings = new TimeSegmentAnalysisSettings(currentWell.ID, 1);
                settings.Copy(set, true);

                DilutionSeries series = this.settings[currentExperiment].ExperimentSettings.Compounds[0].WellSeries(currentWell.ID);

                settings.DilutionSeries = series;

                ShowRoiConfigDlg(settings, series);
            }
        }

        /// <summary>
        /// Prepares the dialog with the experiment's tick and conversion factor. For every dose it
        /// draws a navigation raster from the subclass detections and the current relative-duration
        /// binning of the current channel. It then requests full-channel data, so binning events
        /// arriving while the dialog is modal keep it updated through OnRawDataBinningModified and
        /// OnRawDataBinningFinished. Only an OK result raises EvtTimeSegmentConfig, using the
        /// dialog's settings and start flag.
        /// </summary>
        private void ShowRoiConfigDlg(TimeSegmentAnalysisSettings localSet, DilutionSeries series)
        {
            roiSelectionDlg.Initialize(localSet, series, currentWell, settings[currentExperiment].DataSourceSettings.Tick, settings[currentExperiment].DataSourceSettings.ConversionFactor);

            int channel = CurrentChannel;
            foreach (InfoDose dose in series)
            {
                List<long> detectedSpikes = GetDetectionTimestamps(dose.Label, currentWell, channel, dose.From, dose.To);
                roiSelectionDlg.MakeNavigationRaster(dose.Label, detectedSpikes);
                roiSelectionDlg.UpdateChannelBinning(dose.Label, rawDataManager.GetRelativeDurationBinning(currentWell, dose.Label, CurrentChannel), true);
            }
            rawDataManager.RequestDataFullChannel(currentWell, CurrentChannel);


            DialogResult result = roiSelectionDlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                EvtTimeSegmentConfig?.Invoke(this, new TimeSegmentConfigEventArgs(currentExperiment, currentWell, roiSelectionDlg.Settings, roiSelectionDlg.StartAnalysis));
            }
        }

        /// <summary>
        /// The enabled flag is stored before the early return, so even an experiment without raw
        /// files records the new state. On enable, the manager is emptied and reloaded with the
        /// current experiment's settings, dilution series and stimulation timestamps before the
        /// well is selected again; on disable, the view and the manager are emptied.
        /// </summary>
        private void OnExplorerEnabledChanged(object sender, RawDataExplorer.EnabledEventArgs e)
        {
            enabled = e.Enabled;

            // All() over an empty file list is true, so an experiment with no raw data file names
            // also returns here.
            if (!settings.ContainsKey(currentExperiment) || settings[currentExperiment].FileNameInfos.GetRawDataFileNames().All(x => !File.Exists(x))) return;

            if (e.Enabled)
            {
                RawDataExplorer.EnableControls(true);

                rawDataManager.Finish();
                rawDataManager.Clear();
                rawDataManager.Settings = settings[currentExperiment];
                // The dilution series is read with true only for Multiwell data sources, whereas
                // SetCurrentWell always passes false.
                rawDataManager.ReadDilutionSeries(settings[currentExperiment].RawDataSource == AnalyzerSettings.enDataSource.Multiwell);
                rawDataManager.ReadStimulationTimestamps();

                // Without a current well SetCurrentWell rebuilds the reader, as the experiment may
                // have changed while the node was disabled.
                WellIdentifier well = currentWell;
                currentWell = null;
                SetCurrentWell(currentExperiment, well);
            }
            else
            {
                RawDataExplorer.EnableControls(false);
                RawDataExplorer.Clear();

                rawDataManager.Finish();
                rawDataManager.Clear();
            }
        }


        /// <summary>
        /// Converts the clicked label into a channel ID through the current experiment's plate. In
        /// channel mode the displays are refreshed for the new channel before the manager switches
        /// to it. The change is signalled outward only when the explorer itself started it.
        /// </summary>
        private void OnExplorerChannelSelected(object sender, RawDataExplorer.ChannelSelectionEventArgs e)
        {
            if (!settings.ContainsKey(currentExperiment)) return;

            CurrentChannel = GetChannelIDFromLabel(e.Well.ID, e.ChannelLabel);

            if (rawDataManager.AccessMode == RawDataManager.enAccessMode.Channel)
            {
                UpdateDisplays();
                rawDataManager.SetCurrentChannel(CurrentChannel);
            }

            if (!externalSelection) SignalChannelChanged(CurrentChannel);
        }


        /// <summary>
        /// Linear search over the well's recording electrodes. It returns the first electrode whose
        /// label matches, or -1 when none does.
        /// </summary>
        private int GetChannelIDFromLabel(int wellID, string channelLabel)
        {
            List<InfoElectrode> electrodes = settings[currentExperiment].Plate.Wells[wellID].RecordingElectrodes;
            foreach (InfoElectrode electrode in electrodes)
            {
                if (electrode.Label == channelLabel) return electrode.ChannelID;
            }
            return -1;
        }


        /// <summary>
        /// Applies the mode chosen in the explorer, then notifies listeners with the same mode.
        /// </summary>
        private void OnExplorerModeSwitch(object sender, RawDataExplorer.ModeSwitchEventArgs e)
        {
            SetAccessModeInternal(e.AccessMode);
            EvtAccessModeSwitch?.Invoke(this, e.AccessMode);
        }


        public void EnableForSafeProcessing(bool enable)
        {
            RawDataExplorer.EnableForSafeProcessing(enable);
        }


        /// <summary>
        /// Used for mode changes from outside. It updates the explorer first, then runs the same
        /// rebuild as an explorer-initiated switch, without raising EvtAccessModeSwitch.
        /// </summary>
        public void SetAccessMode(RawDataManager.enAccessMode accessMode)
        {
            RawDataExplorer.SetAccessMode(accessMode, false);
            SetAccessModeInternal(accessMode);
        }


        public RawDataManager.enAccessMode GetAccessMode()
        {
            return rawDataManager.AccessMode;
        }


        /// <summary>
        /// When the mode before the switch is Dose, the explorer's channel is copied into
        /// CurrentChannel before anything is cleared. The reader is then cancelled and the view is
        /// rebuilt in this order: subclass views, stimulation marks, selected-channel marks without
        /// moving, the current channel, and trigger controls. UpdateDisplays runs last so that data
        /// is requested for the new mode.
        /// </summary>
        public void SetAccessModeInternal(RawDataManager.enAccessMode accessMode)
        {
            if (rawDataManager.AccessMode == RawDataManager.enAccessMode.Dose)
            {
                CurrentChannel = RawDataExplorer.GetCurrentChannel();
            }

            rawDataManager.AccessMode = accessMode;
            rawDataManager.CancelReader();

            // In channel mode one channel is shown across all doses, so the dose is reset to the
            // control label.
            if (accessMode == RawDataManager.enAccessMode.Channel)
            {
                currentDose = DilutionSeries.ControlLabel;
            }

            RawDataExplorer.Clear();
            InitializeExplorerViews();
            UpdateStimulationTimeStamps();
            MarkSelectedChannels(false);
            SetCurrentChannel(CurrentChannel);

            if (WellHasStimulation(currentExperiment, currentWell))
            {
                RawDataExplorer.SetStimulationTimestamps(rawDataManager.StimulationTimestamps);
            }

            RawDataExplorer.ShowTriggerControls(TriggerControlsVisible());

            UpdateDisplays();
        }


        /// <summary>
        /// Labels missing from the well's series are ignored. Unlike SetCurrentDose, this handler
        /// passes the dose to the manager in either access mode.
        /// </summary>
        private void OnExplorerDoseSelected(object sender, RawDataExplorer.DoseSelectionEventArgs e)
        {
            DilutionSeries series = GetDilutionSeriesForWell(e.Well);
            if (series.Contains(e.Dose))
            {
                currentDose = e.Dose;
                rawDataManager.SetCurrentDose(series[e.Dose]);
                UpdateDisplays();

                if (!externalSelection) SignalDoseChanged(currentDose);
            }
        }


        /// <summary>
        /// Only the end of the requested range is clamped to the dose. For example, a request from
        /// 0 to 5,000,000 on a dose ending at 3,000,000 fetches 0 to 3,000,000, while the start is
        /// passed through unchanged.
        /// </summary>
        private void OnExplorerDataRequested(object sender, RawDataExplorerView.DataRequestEventArgs e)
        {
            DilutionSeries series = GetDilutionSeriesForWell(e.Well);
            if (!series.Contains(e.Dose)) return;

            InfoDose doseInfo = series[e.Dose];
            if(doseInfo == null) return;

            long exportEnd = Math.Min(e.TimeRange.To, doseInfo.To);
            GetData(doseInfo, e.Well, e.Channels, e.TimeRange.From, exportEnd, e.JustFromCache);
        }


        /// <summary>
        /// Returns false in channel mode whenever the manager has no segment cache. Otherwise a
        /// file read is needed only when the data is not already cached and the request is not
        /// limited to the cache. For example, inCache false with justFromCache false gives true;
        /// either flag set gives false.
        /// </summary>
        protected bool IsFileRequestNecessary(bool inCache, bool justFromCache)
        {
            bool channelModeNotPrefetching = rawDataManager.AccessMode == RawDataManager.enAccessMode.Channel &&
                                             !rawDataManager.HasSegmentCache;
            if (channelModeNotPrefetching) return false;
            return !inCache && !justFromCache;
        }


        /// <summary>
        /// Events for other wells are dropped. In dose mode the cached span is mapped onto a 0–4000
        /// indicator scale over the whole dose. For example, a dose starting at 1,000,000 and
        /// lasting 2,000,000, with 1,500,000 to 2,000,000 cached, gives start 1000 and end 2000. In
        /// channel mode the full bar is shown.
        /// </summary>
        private void OnRawDataCacheAdded(object sender, RawDataManager.CacheUpdateEventArgs e)
        {
            if (e.Well != currentWell) return;

            RawDataExplorer.SignalDataAvailable(e.Dose.Label, e.Channel, e.From, e.To);

            if (rawDataManager.AccessMode == RawDataManager.enAccessMode.Dose)
            {
                TimeRange rangeInCache = rawDataManager.RangeInCache(currentWell, e.Dose);
                long doseDuration = e.Dose.Duration;
                int start = (int)((double)(rangeInCache.From - e.Dose.From) / (double)doseDuration * 4000.0);
                int end = (int)((double)(rangeInCache.To - e.Dose.From) / (double)doseDuration * 4000.0);
                RawDataExplorer.SetCacheIndicator(e.Dose.Label, e.Channel, start, end);
            }
            else
            {
                RawDataExplorer.SetCacheIndicator(e.Dose.Label, e.Channel, 0, 4000);
            }
        }

        /// <summary>
        /// Ignored for other wells and in channel mode. The remaining cached range of the dose is
        /// recomputed on the same 0–4000 scale as OnRawDataCacheAdded.
        /// </summary>
        private void OnRawDataCacheRemoved(object sender, RawDataManager.CacheUpdateEventArgs e)
        {
            if (e.Well != currentWell) return;
            if (rawDataManager.AccessMode == RawDataManager.enAccessMode.Channel) return;

            TimeRange rangeInCache = rawDataManager.RangeInCache(currentWell, e.Dose);
            // A range of long.MaxValue to long.MinValue is treated as nothing cached, so the
            // indicator is cleared instead of drawn.
            if (rangeInCache.From == long.MaxValue && rangeInCache.To == long.MinValue)
            {
                RawDataExplorer.ClearCacheIndicator(e.Dose.Label, e.Channel);
            }
            else
            {
                long doseDuration = e.Dose.Duration;
                int start = (int)((double)(rangeInCache.From - e.Dose.From) / (double)doseDuration * 4000.0);
                int end = (int)((double)(rangeInCache.To - e.Dose.From) / (double)doseDuration * 4000.0);
                RawDataExplorer.SetCacheIndicator(e.Dose.Label, e.Channel, start, end);
            }
        }

        /// <summary>
        /// Forwards new binning to the explorer, and also to the open ROI dialog when the event
        /// concerns the channel the dialog shows.
        /// </summary>
        private void OnRawDataBinningModified(object sender, RawDataManager.BinningEventArgs e)
        {
            if (e.Well != currentWell) return;

            RawDataExplorer.UpdateChannelBinning(e.Dose, e.Channel, e.Binning, e.RelativeDuration);

            if (roiSelectionDlg.IsShowing && e.Channel == CurrentChannel)
            {
                roiSelectionDlg.UpdateChannelBinning(e.Dose, e.Binning, e.RelativeDuration);
            }
        }


        /// <summary>
        /// Same filtering as OnRawDataBinningModified, but it redraws the navigation display once
        /// binning has finished.
        /// </summary>
        private void OnRawDataBinningFinished(object sender, RawDataChannelBinning.BinningFinishedEventArgs e)
        {
            if (e.Well != currentWell) return;

            RawDataExplorer.UpdateNavDisplay(e.Dose, e.Channel);

            if (roiSelectionDlg.IsShowing && e.Channel == CurrentChannel)
            {
                roiSelectionDlg.UpdateNavDisplay(e.Dose);
            }
        }


        #endregion


        #region Public methods


        /// <summary>
        /// Unknown experiments and wells that are not part of the experiment return without
        /// changing the current selection. After the current well and experiment are recorded, the
        /// view and manager are pointed at the well, the dose is resolved, the selection is marked
        /// and the trigger info starts at trigger 0.
        /// </summary>
        public virtual void SetCurrentWell(ExperimentIdentifier compID, WellIdentifier well)
        {
            hasRawData = false;

            // When none of the raw data files of the selected experiment exist, the view is cleared
            // and the selection is ignored.
            if (settings.ContainsKey(compID) && settings[compID].FileNameInfos.GetRawDataFileNames().All(x => !File.Exists(x)))
            {
                Clear();
                return;
            }

            if (!settings.ContainsKey(compID)) return;
            if (!settings[compID].Wells.Contains(well)) return;

            // The reader and manager are rebuilt only when the experiment changes, which is
            // detected by comparing the new experiment GUID with the experiment of the current
            // well (none before the first well).
            if (enabled && compID.ExperimentGuid != currentWell?.ExperimentGuid)
            {
                rawDataManager.Finish();
                rawDataManager.Clear();
                rawDataManager.Settings = settings[compID];

                // For Multiwell sources a fresh reader is built, and both the dilution series and
                // the electrical and LED stimulation timestamps are read. hasRawData then follows
                // whether the reader found an electrode stream.
                if (settings[compID].RawDataSource == AnalyzerSettings.enDataSource.Multiwell)
                {
                    AnalogFileReader analogReader = new AnalogFileReader();
                    RawDataReader rawDataReader = new RawDataReader(settings, analogReader);
                    rawDataManager.SetRawDataProvider(rawDataReader);
                    rawDataManager.ReadDilutionSeries(false);
                    rawDataManager.ReadStimulationTimestamps();

                    hasRawData = rawDataReader.HasElectrodeStream();
                }
                else if (settings[compID].RawDataSource == AnalyzerSettings.enDataSource.Cardio2D)
                {
                    // For Cardio2D sources the analog reader is built from the plate well of the
                    // experiment's first listed well and the first compound's dilution series. The
                    // first raw data file is then opened directly, and no stimulation timestamps
                    // are read. For any other data source the manager gets the new settings but
                    // keeps its previous reader, and hasRawData stays false.
                    AnalogFileReaderCardio2D analogReader = new AnalogFileReaderCardio2D(settings[compID].Plate.Wells[settings[compID].Wells[0].ID], settings[compID].ExperimentSettings.Compounds[0].DilutionSeries);
                    RawDataReader rawDataReader = new RawDataReader(settings, analogReader);
                    rawDataManager.SetRawDataProvider(rawDataReader);
                    rawDataManager.ReadDilutionSeries(false);

                    analogReader.FileOpen(rawDataManager.Settings.FileNameInfos.GetRawDataFileNames().First());

                    hasRawData = rawDataReader.HasElectrodeStream();
                }
            }

            // Recorded even when the node is disabled, so that enabling it later can reselect this
            // well through OnExplorerEnabledChanged.
            currentWell = well;
            currentExperiment = compID;

            // While disabled, neither the explorer nor the manager is told about the well.
            if (!enabled)
            {
                hasRawData = false;
                return;
            }

            RawDataExplorer.SetWell(well, settings[compID]);

            rawDataManager.Settings = settings[compID];
            rawDataManager.Tick = settings[compID].DataSourceSettings.Tick;
            rawDataManager.SetCurrentWell(well);

            // The explorer is hidden while the subclass rebuilds its views and the stimulation
            // marks are applied, then shown again.
            RawDataExplorer.Visible = false;
            InitializeExplorerViews();
            UpdateStimulationTimeStamps();
            RawDataExplorer.Visible = true;

            // A label that is null or missing from the new well's series falls back to the first
            // dose. For example, moving from a well with doses "Control" and "1" to one without
            // "1" selects that well's first dose.
            DilutionSeries series = GetDilutionSeriesForWell(currentWell);
            if (!series.Contains(currentDose))
            {
                currentDose = series.DoseAtIndex(0).Label;
            }

            // In dose mode the manager follows the dose and the explorer selects it; in channel
            // mode the manager follows CurrentChannel. The explorer shows CurrentChannel in both
            // modes.
            if (rawDataManager.AccessMode == RawDataManager.enAccessMode.Dose)
            {
                rawDataManager.SetCurrentDose(series[currentDose]);
                rawDataManager.Settings = settings[compID];
                RawDataExplorer.SelectDose(currentDose);
                RawDataExplorer.SetCurrentChannel(CurrentChannel);
            }
            else
            {
                rawDataManager.SetCurrentChannel(CurrentChannel);
                rawDataManager.Settings = settings[compID];
                RawDataExplorer.SetCurrentChannel(CurrentChannel);
            }

            // Moving to a channel here puts the explorer on the first selected channel of the
            // well, or on its first recording electrode when nothing is selected.
            MarkSelectedChannels(true);
            UpdateDisplays();

            RawDataExplorer.ShowTriggerControls(TriggerControlsVisible());
            UpdateTriggerInfo(0);
        }


        #endregion
        
        /// <summary>
        /// Electrical stimulation marks are set only for wells that contain a stimulation
        /// electrode. LED marks are set for each LED active in the well for which the manager holds
        /// timestamps under that LED ID.
        /// </summary>
        private void UpdateStimulationTimeStamps()
        {
            if (WellHasStimulation(currentExperiment, currentWell))
            {
                RawDataExplorer.SetStimulationTimestamps(rawDataManager.StimulationTimestamps);
            }
            foreach(InfoLed led in StimulatedLedsInWell(currentExperiment, currentWell))
            {
                if(rawDataManager.LedStimulationTimestamps.ContainsKey(led.ID))
                RawDataExplorer.SetLedStimulationTimestamps(led, rawDataManager.LedStimulationTimestamps[led.ID]);
            }
        }

        /// <summary>
        /// Collects the electrode IDs of both the defined and the inverted stimulation patterns and
        /// maps each one to its plate well. It returns true as soon as one lies in the given well.
        /// An electrode ID without a well never matches, and an unknown experiment gives false.
        /// </summary>
        private bool WellHasStimulation(ExperimentIdentifier exp, WellIdentifier well)
        {
            if (!settings.ContainsKey(exp)) return false;

            List<int> stimulatorIDs = new List<int>();
            stimulatorIDs.AddRange(settings[exp].ApplicationSettings.StimulatorSettings.StimulationElectrodeIDsDefinedPattern);
            stimulatorIDs.AddRange(settings[exp].ApplicationSettings.StimulatorSettings.StimulationElectrodeIDsInvertedPattern);

            foreach (int stimID in stimulatorIDs)
            {
                if (settings[exp].Plate.GetWell(stimID)?.ID == well.ID) return true;
            }

            return false;
        }

        /// <summary>
        /// Asks the LED stimulus definition of the experiment whether the well is active.
        /// </summary>
        private bool WellHasLedStimulation(ExperimentIdentifier exp, WellIdentifier well)
        {
            LedStimulatorSettings settings = this.settings[exp].ApplicationSettings.LedStimulatorSettings;            
            return settings.StimulusDefinition.IsWellActive(well.ID);
        }

        /// <summary>
        /// Keeps the stimulator's LEDs, in their original order, that the stimulus definition marks
        /// as active for the well.
        /// </summary>
        private List<InfoLed> StimulatedLedsInWell(ExperimentIdentifier exp, WellIdentifier well)
        {
            List<InfoLed> ledsInWell = new List<InfoLed>();
            LedStimulatorSettings settings = this.settings[exp].ApplicationSettings.LedStimulatorSettings;
            foreach (InfoLed led in settings.LedStimulator.Leds)
            {
                if (settings.StimulusDefinition.IsLedActiveForWell(well.ID, led.ID))
                {
                    ledsInWell.Add(led);
                }
            }
            return ledsInWell;
        }

        /// <summary>
        /// Draws the navigation raster from the subclass detections over the dose's full time
        /// range. Unknown or null doses leave the raster untouched.
        /// </summary>
        protected void UpdateEventRaster(string dose, WellIdentifier well, int channel)
        {
            DilutionSeries series = GetDilutionSeriesForWell(well);
            if (!series.Contains(dose)) return;

            InfoDose doseInfo = series[dose];
            if (doseInfo == null) return;

            List<long> detectedSpikes = GetDetectionTimestamps(dose, well, channel, doseInfo.From, doseInfo.To);
            RawDataExplorer.MakeNavigationRaster(dose, channel, detectedSpikes);
        }

        /// <summary>
        /// Wells without electrical stimulation get an empty raster even before the dose is
        /// checked, so earlier marks are replaced. Otherwise the stimulations falling in the
        /// half-open range from dose start to dose end are kept. For example, with a dose from 0 to
        /// 10,000,000, a stimulus at 10,000,000 is excluded.
        /// </summary>
        protected void UpdateStimulationRaster(string dose, WellIdentifier well, int channel)
        {
            if (!WellHasStimulation(currentExperiment, well))
            {
                RawDataExplorer.MakeStimulationRaster(dose, channel, new List<long>());
                return;
            }

            DilutionSeries series = GetDilutionSeriesForWell(well);
            if (!series.Contains(dose)) return;

            InfoDose doseInfo = series[dose];
            if (doseInfo == null) return;


            IEnumerable<long> stimulations = rawDataManager.StimulationTimestamps.Where(x => x >= doseInfo.From && x < doseInfo.To);
            RawDataExplorer.MakeStimulationRaster(dose, channel, stimulations.ToList());
        }

        /// <summary>
        /// Every LED ID held by the manager gets an entry, so the raster has a row for each one.
        /// LEDs inactive for the well get empty lists, and active ones keep only the pulse start
        /// times inside the half-open dose range. Wells without any LED stimulation get an empty
        /// dictionary.
        /// </summary>
        protected void UpdateLedStimulationRaster(string dose, WellIdentifier well, int channel)
        {
            if (!WellHasLedStimulation(currentExperiment, well))
            {
                RawDataExplorer.MakeLedStimulationRaster(dose, channel, new Dictionary<int, List<long>>(), settings[currentExperiment].ApplicationSettings.LedStimulatorSettings.LedStimulator);
                return;
            }

            DilutionSeries series = GetDilutionSeriesForWell(well);
            if (!series.Contains(dose)) return;

            InfoDose doseInfo = series[dose];
            if (doseInfo == null) return;

            Dictionary<int, List<long>> stimulations = new Dictionary<int, List<long>>();
            foreach(KeyValuePair<int, List<(long start, long end)>> stimset in rawDataManager.LedStimulationTimestamps)
            {                
                if (settings[currentExperiment].ApplicationSettings.LedStimulatorSettings.StimulusDefinition.IsLedActiveForWell(well.ID, stimset.Key))
                {
                    stimulations.Add(stimset.Key, stimset.Value.Where(x => x.start >= doseInfo.From && x.start < doseInfo.To).Select(x => x.start).ToList());
                } else
                {
                    stimulations.Add(stimset.Key, new List<long>());
                }
            }
            
            RawDataExplorer.MakeLedStimulationRaster(dose, channel, stimulations, settings[currentExperiment].ApplicationSettings.LedStimulatorSettings.LedStimulator);
        }

        /// <summary>
        /// Does nothing but sleep for one second while no known experiment is selected. Otherwise
        /// it starts one task for each dose and channel pair, without awaiting them, and then
        /// sleeps one second. For example, 3 doses and 12 channels start 36 tasks per pass. Dose
        /// mode orders the tasks dose by dose, and channel mode orders them channel by channel.
        /// </summary>
        protected override void Update()
        {
            if (!settings.ContainsKey(currentExperiment))
            {
                Thread.Sleep(1000);
                return;
            }

            DilutionSeries doses = GetDilutionSeriesForWell(currentWell);
            if (rawDataManager.AccessMode == RawDataManager.enAccessMode.Dose)
            {
                foreach (InfoDose dose in doses)
                {
                    foreach (int ch in GetChannelsForWell(currentWell))
                    {
                        Task.Factory.StartNew(() => UpdateDetectionMarkers(dose.Label, ch));
                    }
                }
            }
            else
            {
                foreach (int channel in GetChannelsForWell(currentWell))
                {
                    foreach (InfoDose dose in doses)
                    {
                        Task.Factory.StartNew(() => UpdateDetectionMarkers(dose.Label, channel));
                    }
                }
            }

            Thread.Sleep(1000);
        }


        /// <summary>
        /// Finishes the base node first, then the raw-data manager.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            rawDataManager.Finish();
        }


        #region Private methods


        /// <summary>
        /// Returns early unless the current dose exists in the well's series. Dose mode requests
        /// the whole dose for all channels with full-range binning. Channel mode requests the whole
        /// current channel across every dose with relative-duration binning. In both modes each
        /// indicator is cleared and then filled completely only when the full dose range of that
        /// channel is cached.
        /// </summary>
        private void UpdateDisplays()
        {
            if (currentDose == null) return;

            DilutionSeries doses = GetDilutionSeriesForWell(currentWell);
            if (!doses.Contains(currentDose)) return;

            InfoDose dose = doses[currentDose];
            if(dose == null) return;

            RawDataExplorer.SetStartTimestamp(dose, CurrentChannel);

            if (rawDataManager.AccessMode == RawDataManager.enAccessMode.Dose)
            {
                rawDataManager.RequestDataFullDose(currentWell, dose);

                foreach (int ch in GetChannelsForWell(currentWell))
                {
                    RawDataExplorer.UpdateChannelBinning(currentDose, ch, rawDataManager.GetFullRangeBinning(currentWell, currentDose, ch), false);

                    RawDataExplorer.ClearCacheIndicator(currentDose, ch);
                    if (rawDataManager.HasInCache(currentWell, dose, ch, dose.From, dose.To))
                    {
                        RawDataExplorer.SetCacheIndicator(currentDose, ch, 0, 4000);
                    }
                }

                RawDataExplorer.UpdateNavDisplay(currentDose, CurrentChannel);
            }
            else
            {
                rawDataManager.RequestDataFullChannel(currentWell, CurrentChannel);

                foreach (InfoDose d in doses)
                {
                    RawDataExplorer.UpdateChannelBinning(d.Label, CurrentChannel, rawDataManager.GetRelativeDurationBinning(currentWell, d.Label, CurrentChannel), true);

                    RawDataExplorer.ClearCacheIndicator(d.Label, CurrentChannel);
                    if (rawDataManager.HasInCache(currentWell, d, CurrentChannel, d.From, d.To))
                    {
                        RawDataExplorer.SetCacheIndicator(d.Label, CurrentChannel, 0, 4000);
                    }
                }

                RawDataExplorer.UpdateNavDisplay(currentDose, CurrentChannel);
            }
        }


        /// <summary>
        /// Returns the channel IDs of the well's recording electrodes, looked up in the current
        /// experiment rather than the well's own. An unknown experiment or any exception during the
        /// lookup yields an empty list.
        /// </summary>
        protected List<int> GetChannelsForWell(WellIdentifier well)
        {
            List<int> channels = new List<int>();

            try
            {
                if (settings.ContainsKey(currentExperiment))
                {
                    channels = settings[currentExperiment].Plate.Wells[well.ID].RecordingElectrodes.Select(x => x.ChannelID).ToList();
                }
            }
            catch (Exception) { }

            return channels;
        }



        #endregion


        /// <summary>
        /// Called for each channel of a detection binning request from the explorer.
        /// </summary>
        protected abstract void UpdateDetectionsInNavPanel(string dose, WellIdentifier well, int channel);

        /// <summary>
        /// Called with the end already clamped to the dose end. IsFileRequestNecessary combines the
        /// cache state with justFromCache to decide whether the file must be read.
        /// </summary>
        protected abstract void GetData(InfoDose dose, WellIdentifier well, List<int> channels, long from, long to, bool justFromCache = false);

        /// <summary>
        /// Called after the explorer is cleared on a mode switch, and while the explorer is hidden
        /// in SetCurrentWell.
        /// </summary>
        protected abstract void InitializeExplorerViews();

        /// <summary>
        /// Supplies the detections between from and to that feed the navigation rasters of the
        /// explorer and of the ROI dialog.
        /// </summary>
        protected abstract List<long> GetDetectionTimestamps(string dose, WellIdentifier well, int channel, long from, long to);

        /// <summary>
        /// Called from tasks started in Update, possibly for many dose and channel pairs at the
        /// same time.
        /// </summary>
        protected abstract void UpdateDetectionMarkers(string dose, int channel);


        /// <summary>
        /// Empties the manager's cache and the view, but keeps the current experiment, well, dose
        /// and channel fields.
        /// </summary>
        public void Clear()
        {
            rawDataManager.Clear();
            RawDataExplorer.Clear();
        }


        /// <summary>
        /// Does nothing while disabled. The explorer is moved inside the externalSelection window,
        /// so its channel callback does not signal the change back out. The manager follows only in
        /// channel mode, and no display refresh is triggered here.
        /// </summary>
        public void SetCurrentChannel(int channelID)
        {
            if (enabled)
            {
                externalSelection = true;
                CurrentChannel = channelID;
                RawDataExplorer.SetCurrentChannel(channelID);

                if (rawDataManager.AccessMode == RawDataManager.enAccessMode.Channel)
                {
                    rawDataManager.SetCurrentChannel(CurrentChannel);
                }

                externalSelection = false;
            }
        }


        /// <summary>
        /// Accepted only while enabled and when the label exists in the current well's series. The
        /// manager follows only in dose mode, and the trigger display is reset to trigger 0.
        /// </summary>
        public void SetCurrentDose(string dose)
        {
            DilutionSeries doses = GetDilutionSeriesForWell(currentWell);

            if (enabled && doses.Contains(dose))
            {
                externalSelection = true;
                currentDose = dose;
                RawDataExplorer.SelectDose(dose);
                if (rawDataManager.AccessMode == RawDataManager.enAccessMode.Dose)
                {
                    rawDataManager.SetCurrentDose(doses[dose]);
                }

                UpdateTriggerInfo(0);
                externalSelection = false;
            }
        }


        /// <summary>
        /// Replaces all channel marks with the well's selection from results. When moving, the
        /// first branch only sets the explorer's channel. The fallback goes through
        /// SetCurrentChannel, which also updates CurrentChannel and, in channel mode, the manager.
        /// </summary>
        private void MarkSelectedChannels(bool moveToChannel)
        {
            if (enabled)
            {
                RawDataExplorer.UnmarkAllChannels();
                RawDataExplorer.MarkSelectedChannels(results.SelectedChannels[currentWell]);

                if (moveToChannel)
                {
                    if (results.SelectedChannels[currentWell].Count > 0)
                    {
                        RawDataExplorer.SetCurrentChannel(results.SelectedChannels[currentWell][0]);
                    }
                    else
                    {
                        IEnumerable<int> channelIds = settings[currentExperiment].Plate.Wells[currentWell.ID].RecordingElectrodes.Select(x => x.ChannelID);
                        SetCurrentChannel(channelIds.First());
                    }
                }
            }
        }


        /// <summary>
        /// Re-marks channels only for the current well while enabled, without moving the explorer.
        /// </summary>
        private void OnSelectedChannelChanged(object sender, ResultsCompound.SelectedChannelChangedEventArgs e)
        {
            if (enabled && e.WellID == currentWell)
                MarkSelectedChannels(false);
        }


        /// <summary>
        /// Uses the first compound's series for the well. An unknown experiment, a null series or
        /// any exception yields a new empty numeric series, so callers always get an object to call
        /// Contains on.
        /// </summary>
        protected DilutionSeries GetDilutionSeriesForWell(WellIdentifier well)
        {
            if (!settings.ContainsKey(currentExperiment))
                return new DilutionSeries(DilutionSeries.enSeriesType.Numeric);

            try
            {
                DilutionSeries series = this.settings[currentExperiment].ExperimentSettings.Compounds[0].WellSeries(well.ID);
                if (series != null)
                    return series;

                return new DilutionSeries(DilutionSeries.enSeriesType.Numeric);
            }
            catch (Exception)
            {
                return new DilutionSeries(DilutionSeries.enSeriesType.Numeric);
            }
        }

        /// <summary>
        /// Locks threshold lines and segment editing, and refreshes the ROIs for the run.
        /// </summary>
        public void SignalAnalysisStart(enAnalysisInstrument rootInstrument)
        {
            UpdateAnalysisRunning(true);

            RawDataExplorer.UpdateRois();
            // Only filter and time segment analyses cause the cache and displays to be rebuilt once
            // the analysis stops.
            if (rootInstrument == enAnalysisInstrument.SpectralFilter || rootInstrument == enAnalysisInstrument.TimeSegment)
                updateDisplaysWhenAnalysisFinished = true;
        }

        /// <summary>
        /// Unlocks the controls and resets the trigger info. When a filter or time segment run is
        /// pending, the cache is emptied and filter and time-segment settings are refreshed for
        /// every well of the current experiment before the displays are redrawn. The pending flag
        /// is cleared even when the experiment is unknown.
        /// </summary>
        public void SignalAnalysisStop()
        {
            UpdateAnalysisRunning(false);
            UpdateTriggerInfo(0);

            if (updateDisplaysWhenAnalysisFinished)
            {
                RawDataExplorer.UpdateRois();

                rawDataManager.Finish();
                rawDataManager.Clear();
                if (settings.ContainsKey(currentExperiment))
                {
                    foreach (var well in settings[currentExperiment].Wells)
                    {
                        rawDataManager.RefreshFilterSettings(well);
                        rawDataManager.RefreshTimeSegmentSettings(well);
                    }
                    UpdateDisplays();
                }

                updateDisplaysWhenAnalysisFinished = false;
            }
        }


        /// <summary>
        /// Threshold lines and the edit-segments button stay locked while an analysis runs, and
        /// trigger control visibility is re-evaluated on each change.
        /// </summary>
        private void UpdateAnalysisRunning(bool running)
        {
            analysisIsRunning = running;

            RawDataExplorer.SetThresholdLinesMovable(!running);
            RawDataExplorer.EnableButtonEditSegments(!running);
            RawDataExplorer.ShowTriggerControls(TriggerControlsVisible());
        }


        /// <summary>
        /// Hidden when triggered analysis is disabled, in channel mode, or on any exception. Shown
        /// as soon as any dose's results hold at least one segment for the current well.
        /// </summary>
        private bool TriggerControlsVisible()
        {
            try
            {
                if ((settings.GetTriggeredAnalysis() == enAnalysisTriggerSource.Disabled)) return false;
                if (rawDataManager.AccessMode == RawDataManager.enAccessMode.Channel) return false;

                foreach (string key in results.Doses.Keys)
                {
                    if (results.Doses[key].Wells.ContainsKey(currentWell) && results.Doses[key].Wells[currentWell].Segments.Count > 0)
                        return true;
                }
                return false;
            }
            catch (Exception) { return false; }
        }


        /// <summary>
        /// Moves the display start to the chosen trigger's time. For Neuro wells with spike
        /// analyzer settings, the start is shifted back by the pre-trigger duration. For example, a
        /// trigger at 12,000,000 with a pre-trigger duration of 500,000 starts the view at
        /// 11,500,000.
        /// </summary>
        private void OnExplorerTriggerChanged(object sender, RawDataExplorer.TriggerChangedEventArgs e)
        {
            UpdateTriggerInfo(e.Trigger);

            if (currentDose == null) return;
            DilutionSeries doses = GetDilutionSeriesForWell(currentWell);
            if (!doses.Contains(currentDose)) return;

            InfoDose dose = doses[currentDose];
            if (dose == null) return;


            long triggerTime = GetTriggerTime(currentDose, e.Trigger);

            if (settings.Application == MultiwellSettings.enApplication.Neuro)
            {
                AnalyzerSettings wellSettings = settings.GetSettingsForWell(currentWell);

                if (((NeuroSettings)wellSettings.ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings.Contains(currentWell))
                {
                    SpikeAnalyzerAlgorithmSettings algSettings = ((NeuroSettings)wellSettings.ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings.AlgorithmSettings[currentWell];
                    triggerTime -= algSettings.PreTriggerDuration;
                }
            }

            RawDataExplorer.SetStartTimestamp(dose, CurrentChannel, triggerTime);
        }


        /// <summary>
        /// Shows nothing unless results exist for the current dose and well and contain the trigger
        /// index. The time is divided by 1,000,000 and shown with the " s" suffix. For example,
        /// 2,500,000 becomes 2.5 before it is passed to ToRoundedString(3).
        /// </summary>
        private void UpdateTriggerInfo(int trigger)
        {
            if (currentDose == null || currentWell == null) return;

            if (results.Contains(currentDose, currentWell))
            {
                Dictionary<int, ResultsSegment> triggers = results.Doses[currentDose].Wells[currentWell].Segments;
                if (triggers.ContainsKey(trigger))
                {
                    double triggerTime = GetTriggerTime(currentDose, trigger) / 1000000.0;
                    RawDataExplorer.SetTriggerInfo(trigger, triggers.Count, triggerTime.ToRoundedString(3) + " s");
                }
            }
        }


        /// <summary>
        /// Returns 0 when the dose, the well or the trigger index is missing from the results.
        /// </summary>
        private long GetTriggerTime(string dose, int trigger)
        {
            if (results.Contains(dose, currentWell))
            {
                Dictionary<int, ResultsSegment> triggers = results.Doses[dose].Wells[currentWell].Segments;
                if (triggers.ContainsKey(trigger))
                {
                    return triggers[trigger].TriggerTime;
                }
            }
            return 0;
        }


        /// <summary>
        /// The ROI dialog belongs to this node and is disposed only on the disposing path, before
        /// the base class releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                roiSelectionDlg?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
