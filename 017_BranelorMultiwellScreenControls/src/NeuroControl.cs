/*
 * Runs the spike and burst analysis side of a multiwell screen. Electrode data packets enter
 * through Work and go to a spike detector. The detector's time stamp and cutout events then fan
 * out to a spike analyzer, a burst detector, a per-well network burst detector, the channel
 * selector and the displays. Each spike, burst, network burst and histogram is also written into
 * the results tree, addressed by compound, dose label, well, segment and channel through
 * GetResultsAccessInfo and the current dose index; the dose-response, parameter, map and report
 * outputs are read back from that tree. The Initialize overrides depend on each other's objects
 * (displays read detector streams, settings read both), and a run goes Start, repeated Work calls,
 * then Stop. ResetPlateInfo, ReconnectStreams and the settings load pair rebuild the per-channel
 * instruments and stream wiring, muting stream notifications while instruments are re-added.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using Branelor.Mapping;
using Branelor.MeaTraceAndTChart;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Neuro;
using Branelor.Multiwell.Report;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using Branelor.Tools;
using GalmeNex;
using Branelor.TChart.FastLine;

namespace Branelor.Multiwell.ScreenControls
{
    /// <summary>
    /// Screen control that owns the analysis instruments and displays. The state it reads but does
    /// not declare comes from CardioNeuroBase: plateInfo, results, Compounds, currentWellID,
    /// currentChannelID, currentDoseIndex, DisplayData, AnalyzeData and the explore and experiment
    /// flags. The Initialize overrides create the objects, Finish detaches their events and
    /// finishes them, and Dispose only disposes the analyzer settings dialog.
    /// </summary>
    public class NeuroControl : CardioNeuroBase, IDisposable
    {
        #region Analyzer-related members

        /// <summary>
        /// First stage of the analysis chain. It takes electrode data packets in Work and raises
        /// the time stamp, cutout and threshold events handled below. Its output time stamp stream
        /// is also the input of the analyzer, the burst detector, the raw display and the overview
        /// bitmap tool.
        /// </summary>
        private SpikeDetector spikeDetector;
        /// <summary>
        /// Builds per-channel triggered and continuous histograms from the spike time stamps handed
        /// over in OnSpikeDetectorTimeStamps. The stimulation handlers switch its channels into
        /// continuous mode or start new repeats through TriggerSpikeAnalyzer.
        /// </summary>
        private SpikeAnalyzer spikeAnalyzer;
        /// <summary>
        /// Finds per-channel bursts in the spike time stamps. Its start, update and end events draw
        /// display markers, store bursts in results and pass each burst to the network burst
        /// detector.
        /// </summary>
        private BurstDetector burstDetector;
        /// <summary>
        /// Per-well automatic channel selection used in explore runs. It is started per plate
        /// region, fed spike time stamps and cutouts while exploring, and polled through
        /// CheckAutomaticChannelSelection.
        /// </summary>
        private NeuroOnlineChannelSelection channelSelector;
        /// <summary>
        /// Map creator for the selected well only. UpdateMapDisplay feeds it per-channel spike
        /// counts, and its EvtNewMap result is forwarded to MapDisplay.
        /// </summary>
        private MappingTool mappingToolSelectedWell;
        /// <summary>
        /// Keyed by well rather than channel: AddAllInstruments adds one detector per well. It has
        /// no input stream and is fed only through CollectBurst in the burst handlers; it asks back
        /// for spike counts through EvtRequestSpikeCount.
        /// </summary>
        private NetworkBurstDetector networkBurstDetector;
        /// <summary>
        /// Most recently opened analyzer dialog. It stays null until DisplayAnalyzerSettingsDlg
        /// runs, which is why Start and Stop reach it through null-conditional calls.
        /// </summary>
        private NeuroAnalyzerConfigDlg analyzerSettingsDlg;

        #endregion

        #region Displays

        /// <summary>
        /// Histogram display for the current well. SetWellInPSTH chooses triggered or continuous
        /// mode from the analyzer's state for the well's first channel.
        /// </summary>
        public PSTHDisplayControl PSTHDisplay { get; private set; }

        #endregion

        #region Members

        /// <summary>
        /// From value of the latest packet given to Work, reset to 0 by Start and Stop. It serves
        /// as "now" for the map windows, PSTH ranges and the time stamp replays in the analyzer
        /// handlers.
        /// </summary>
        private long currentTimeStamp;
        /// <summary>
        /// currentTimeStamp at the last map refresh; CheckForNewMap adds the map update interval to
        /// it to decide when to refresh again.
        /// </summary>
        private long lastMapUpdate;

        /// <summary>
        /// Set once by Dispose(bool) so a second Dispose call does nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Last exponent given to SetSignalExponent, which also pushes it to the detector settings
        /// and the displays.
        /// </summary>
        private int signalExponent;

        #endregion

        /// <summary>
        /// All work is left to the base constructor; instruments, displays and settings are not
        /// created here but in the Initialize overrides.
        /// </summary>
        public NeuroControl(DataSourceSettings dataSourceSettings, InfoPlate plate, bool isReplayer)
            : base(dataSourceSettings, plate, isReplayer)
        {
        }

        /// <summary>
        /// Creates and wires every display. It reads spikeDetector's output streams and
        /// mappingToolSelectedWell's map settings, so both must already exist from
        /// InitializeInstruments or these lines throw NullReferenceException.
        /// </summary>
        protected override void InitializeDisplays()
        {
            RawDataDisplay = new RawDataDisplay(1, "RawDataDisplay", true);
            RawDataDisplay.Settings.SetInputAnalogStream(DataSourceSettings.OutputStreamElectrodeData);
            RawDataDisplay.Settings.Plate = plateInfo;
            RawDataDisplay.Settings.EventStreamMarksDurations = true;
            // Spike time stamps from the detector appear as events on the raw traces.
            // EnableStreamNotify and ReconnectStreams repeat this binding when the detector's
            // streams change.
            RawDataDisplay.SetInputTimeStampStream(spikeDetector.Settings.OutputTimeStampStream);
            RawDataDisplay.Display.EvtChannelClick += OnRawDataDisplayEvtChannelClick;
            RawDataDisplay.Display.EvtChannelSelectButtonClick += OnChannelSelectButtonClick;
            RawDataDisplay.Settings.EvtWellIDChanged += OnRawDataDisplayMeaIDChanged;
            RawDataDisplay.Display.EvtLineDragged += OnRawDataDisplayLineDragged;

            // A single marker entity for network bursts, registered under int.MinValue instead of
            // a channel ID; OnNetworkBurstDetected draws on it through AddNetworkBurstMarker.
            BaseDisplaySettings.EventMarkerSettings networkBurstMarkerSettings =
                new BaseDisplaySettings.EventMarkerSettings(int.MinValue, MarkerTool.enPointerStyle.VerticalLine,
                    new Size(5, 5), MarkerTool.enMarkerPos.Bottom, Colors.ControlIconBlue);
            // Inside the traces the marker uses the same blue with alpha 100 of 255, so the band
            // is partly transparent over the signal.
            networkBurstMarkerSettings.ColorInMeaTrace = Color.FromArgb(100, Colors.ControlIconBlue);
            RawDataDisplay.AddNetworkBurstMarkerEntity(networkBurstMarkerSettings);

            // The segment display gets the detector's cutout stream; OnSpikeDetectorCutout also
            // pushes wrapped spikes into it directly.
            SegmentDisplay = new SegmentDisplay(1, "SegmentDisplay", true, MultiwellSettings.enApplication.Neuro, MeaTraceAndTChartAverages.enOverlayMode.OverlayOnly);
            SegmentDisplay.Settings.SetInputSegmentStream(spikeDetector.Settings.OutputSegmentStream);
            SegmentDisplay.Settings.Plate = plateInfo;
            // Starting cutout window only; OnSpikeDetectorSettingChanged and
            // OnAnalyzerSettingsDlgClose replace it with the current well's PreTrigger and
            // PostTrigger values from the detector settings.
            SegmentDisplay.SetPrePostInterval(1200, 2200);
            SegmentDisplay.Display.EvtChannelClick += OnSegmentDisplayEvtChannelClick;
            SegmentDisplay.Settings.EvtWellIDChanged += OnSegmentDisplayMeaIDChanged;
            SegmentDisplay.Display.EvtChannelSelectButtonClick += OnChannelSelectButtonClick;
            SegmentDisplay.EvtRequestStoredSegments += OnRequestStoredSegments;

            MapDisplay = new MapDisplay();
            MapDisplay.Settings.ShowUpdateAndWidthControls = true;
            // The map display is handed the selected-well tool's map creator settings object, and
            // OnMapDisplayMapCreatorSettingChanged later copies these same settings into the
            // overview bitmap tool.
            MapDisplay.MapCreatorSettings = mappingToolSelectedWell.Settings.MapCreatorSettings;
            MapDisplay.SizeChanged += OnMapDisplaySizeChanged;
            MapDisplay.EvtMapCreatorSettingChanged += OnMapDisplayMapCreatorSettingChanged;

            DoseResponseDisplay = new DoseResponseDisplay();
            DoseResponseDisplay.EvtRequestResults += OnRequestDoseResponseResults;

            // Each compound's dilution series is registered under its internal ID, the same key
            // the results tree and AddDoseResponsePlot use.
            foreach (Compound compound in Compounds)
            {
                DoseResponseDisplay.SetDilutionSeries(compound.InternalCompoundID, compound.DilutionSeries);
            }
            DoseResponseDisplay.Settings.Plate = plateInfo;
            // Registers fourteen dose-response parameters in a fixed order.
            // OnRequestDoseResponseResults lists the same fourteen in its switch and UpdateResults
            // walks GetParameters, so a parameter added here also needs a case there or requests
            // for it are ignored.
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.SpikeCount, "Spike Count", "", 0,
                "Normalized Spike Count [%]", false);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.SpikeRate, "Spike Rate", "Hz", 0,
                "Normalized Spike Rate [%]", false);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.BurstCount, "Burst Count", "", 0,
                "Normalized Burst Count [%]", false);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.BurstDuration, "Burst Duration", "s",
                -6, "Normalized Burst Duration [%]", true);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.BurstSpikeCount,
                "Burst Spike Count", "", 0, "Normalized Burst Spike Count [%]", false);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.BurstSpikeFrequency, "Burst Spike Rate",
                "Hz", 0, "Normalized Burst Spike Rate [%]", true);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.BurstSpikePercentage,
                "Percentage Spikes in Burst", "%", 0, "Normalized Percentage Spikes in Burst [%]", false);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.InterBurstInterval,
                "Interburst Interval", "s", -6, "Normalized Interburst Interval [%]", true);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.NetworkBurstCount,
                "Network Burst Count", "", 0, "Normalized Network Burst Count [%]", false);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.NetworkBurstDuration,
                "Network Burst Duration", "s", -6, "Normalized Network Burst Duration [%]", true);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.NetworkBurstSpikeCount,
                "Network Burst Spike Count", "", 0, "Normalized Network Spike Count [%]", false);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.NetworkBurstSpikeFrequency,
                "Network Burst Spike Rate", "Hz", 0, "Normalized Network Burst Spike Rate [%]", true);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.NetworkBurstSpikePercentage,
                "Percentage Spikes in Network Burst", "%", 0,
                "Normalized Percentage Spikes in Network Burst [%]", false);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.InterNetworkBurstInterval,
                "Network Interburst Interval", "s", -6, "Normalized Network Interburst Interval [%]", true);
            // BuildDisplay comes after every AddParameter call; ReadResults and ResetDisplays call
            // it again after changing the plots.
            DoseResponseDisplay.BuildDisplay();

            ParameterDisplay = new ParameterDisplay();

            // Only the six duration, spike rate and interval parameters for bursts and network
            // bursts. The four ...ForParameterDisplay handlers push values for exactly these.
            ParameterDisplay.AddParameter(ParameterDisplaySettings.enParameter.BurstDuration, "Burst Duration", "s", -6, true);
            ParameterDisplay.AddParameter(ParameterDisplaySettings.enParameter.BurstSpikeRate, "Burst Spike Rate", "Hz", 0, false);
            ParameterDisplay.AddParameter(ParameterDisplaySettings.enParameter.InterburstInterval, "Interburst Interval", "s", -6, true);
            ParameterDisplay.AddParameter(ParameterDisplaySettings.enParameter.NetworkBurstDuration, "Network Burst Duration", "s", -6, true);
            ParameterDisplay.AddParameter(ParameterDisplaySettings.enParameter.NetworkBurstSpikeRate, "Network Burst Spike Rate", "Hz", 0, false);
            ParameterDisplay.AddParameter(ParameterDisplaySettings.enParameter.NetworkInterburstInterval, "Network Interburst Interval", "s", -6, true);
            // The parameter display pulls a full refill through OnRequestSingleParameterResults,
            // which reads every dose of the current channel from results.
            ParameterDisplay.EvtRequestValues += OnRequestSingleParameterResults;

            // The colour line and valid line colours reuse the control's blue and orange.
            PSTHDisplay = new PSTHDisplayControl(2, "PSTHDisplay", true);
            PSTHDisplay.Display.Settings.Plate = plateInfo;
            PSTHDisplay.Display.Settings.ColorLineColor = Colors.ControlIconBlue;
            PSTHDisplay.Display.Settings.ValidLineColor = Colors.ControlIconOrange;

            OverviewDisplay = new RawDataOverviewDisplay(2, "Overview Display", true);
            OverviewDisplay.Display.Settings.Plate = plateInfo;
            // Clicking a channel in the overview can switch the current well; see
            // OnOverviewDisplayChannelClick.
            OverviewDisplay.Display.EvtChannelClick += OnOverviewDisplayChannelClick;
        }

        /// <summary>
        /// Creates the instruments and their stream wiring. In replay mode they are built as
        /// non-master and the spike detector has distributed analysis on; otherwise they are
        /// master.
        /// </summary>
        protected override void InitializeInstruments()
        {
            bool isMaster = !isReplayer;

            //prepare spike detector instrument
            spikeDetector = new SpikeDetector(1, "SpikeDetector", isMaster);
            // Electrode data is the only external input. Every later stage reads either the
            // detector's output streams or packets built in the detector's event handlers.
            spikeDetector.Settings.SetInputAnalogStream(DataSourceSettings.OutputStreamElectrodeData);
            spikeDetector.Settings.Plate = plateInfo;
            spikeDetector.Settings.DistributedAnalysis = isReplayer;
            spikeDetector.SetExperimentGuid(ExperimentGuid);
            // Well resets from the detector settings handle cutout window, threshold and stored
            // segment updates in OnSpikeDetectorSettingChanged.
            spikeDetector.Settings.EvtWellReset += OnSpikeDetectorSettingChanged;
            spikeDetector.EvtSpikeCutout += OnSpikeDetectorCutout;
            spikeDetector.EvtSpikeThresholds += OnSpikeDetectorThresholds;
            spikeDetector.EvtSpikeTimeStamps += OnSpikeDetectorTimeStamps;
            // CutoutStream exposes the detector's segment stream to the base; ReconnectStreams
            // reassigns it when the detector's streams change.
            CutoutStream = spikeDetector.Settings.OutputSegmentStream;

            //prepare spike analyzer instrument
            spikeAnalyzer = new SpikeAnalyzer(2, "SpikeAnalyzer", isMaster);
            // Analyzer input is the detector's time stamp stream; OnSpikeDetectorTimeStamps
            // additionally calls spikeAnalyzer.Work with each wrapped time stamp batch.
            spikeAnalyzer.Settings.SetInputTimeStampStream(spikeDetector.Settings.OutputTimeStampStream);
            spikeAnalyzer.Settings.Plate = plateInfo;
            spikeAnalyzer.SetExperimentGuid(ExperimentGuid);
            // A well reset of analyzer settings triggers OnSpikeAnalyzerReset, which rescales the
            // PSTH and replays stored spikes through the analyzer.
            spikeAnalyzer.Settings.EvtWellReset += OnSpikeAnalyzerReset;
            spikeAnalyzer.EvtPSTH += OnSpikeAnalyzerPSTH;
            spikeAnalyzer.EvtContinuousHistogram += OnSpikeAnalyzerContinuous;
            // The analyzer asks for earlier time stamps when it needs a pre-trigger range;
            // OnSpikeAnalyzerRequestTimeStamps answers from results.
            spikeAnalyzer.EvtRequestTimeStamps += OnSpikeAnalyzerRequestTimeStamps;

            //prepare burst detector instrument
            burstDetector = new BurstDetector(3, "BurstDetector", isMaster);
            // The burst detector reads the same time stamp stream and is also driven directly from
            // OnSpikeDetectorTimeStamps.
            burstDetector.Settings.SetInputTimeStampStream(spikeDetector.Settings.OutputTimeStampStream);
            burstDetector.Settings.Plate = plateInfo;
            burstDetector.SetExperimentGuid(ExperimentGuid);
            burstDetector.EvtBurstStart += OnBurstDetectorBurstStart;
            burstDetector.EvtBurstUpdate += OnBurstDetectorBurstUpdate;
            burstDetector.EvtBurstEnd += OnBurstDetectorBurstEnd;

            //prepare channel selection 
            channelSelector = new NeuroOnlineChannelSelection();
            // No events are attached here; the selector's results are pulled by
            // CheckAutomaticChannelSelection.
            channelSelector.Settings.Plate = plateInfo;
            channelSelector.SetExperimentGuid(ExperimentGuid);

            //prepare network burst detector
            networkBurstDetector = new NetworkBurstDetector(4, "NetworkBurstDetector", isMaster);
            // Needs only the plate; per-well detectors are added in AddAllInstruments.
            networkBurstDetector.Settings.Plate = plateInfo;
            networkBurstDetector.SetExperimentGuid(ExperimentGuid);
            networkBurstDetector.EvtNetworkBurstDetected += OnNetworkBurstDetected;
            networkBurstDetector.EvtRequestSpikeCount += OnNetworkBurstRequestSpikeCount;

            //prepare mapping tool for selected well
            mappingToolSelectedWell = new MappingTool(2, "MappingTool for selected well", true, MultiwellSettings.enApplication.Neuro);
            // Fixed look for the selected-well map: nearest-neighbour resampling, a custom map
            // parameter, an inverted colour map and electrodes drawn at diameter 10.
            mappingToolSelectedWell.Settings.MapCreatorSettings.DrawOuterRegion = true;
            mappingToolSelectedWell.Settings.Plate = plateInfo;
            mappingToolSelectedWell.Settings.MaxSize = 1000;

            mappingToolSelectedWell.Settings.MapCreatorSettings.ScaleFactor = 200;
            mappingToolSelectedWell.Settings.MapCreatorSettings.DrawBorder = false;
            mappingToolSelectedWell.Settings.MapCreatorSettings.MaskMissingData = false;
            mappingToolSelectedWell.Settings.MapCreatorSettings.Contour = enMapContour.NoContour;
            mappingToolSelectedWell.Settings.MapCreatorSettings.MapInterpolation = en2DResample.NearestNeighbor;
            mappingToolSelectedWell.Settings.MapCreatorSettings.MapParameter = MapParameter.Create(enMapParameter.Custom);
            mappingToolSelectedWell.Settings.MapCreatorSettings.ColorMap = enMapColor.Wheat;
            mappingToolSelectedWell.Settings.MapCreatorSettings.ColorMapInvert = true;
            mappingToolSelectedWell.Settings.MapCreatorSettings.ShowElectrodes = true;
            mappingToolSelectedWell.Settings.MapCreatorSettings.ElectrodeDiameter = 10;
            // Auto scaling is off and the range is pinned to 0 through 50, so the same colour
            // means the same count in every refresh; counts above 50 fall outside the range.
            mappingToolSelectedWell.Settings.MapCreatorSettings.MaxAuto = false;
            mappingToolSelectedWell.Settings.MapCreatorSettings.MinAuto = false;
            mappingToolSelectedWell.Settings.MapCreatorSettings.Min = 0;
            mappingToolSelectedWell.Settings.MapCreatorSettings.Max = 50;

            // New maps from this tool go straight to MapDisplay.
            mappingToolSelectedWell.EvtNewMap += OnMappingToolSelectedWellEvtNewMap;

            //prepare overview bitmap tool
            OverviewBitmapTool = new OverviewBitmapTool(MultiwellSettings.enApplication.Neuro);
            // The overview bitmap tool reads spike time stamps and starts on the mean spike
            // frequency parameter, the same one OnMapDisplayMapCreatorSettingChanged later copies
            // settings for.
            OverviewBitmapTool.Settings.Plate = plateInfo;
            OverviewBitmapTool.Settings.SetInputTimeStampStream(spikeDetector.Settings.OutputTimeStampStream);
            OverviewBitmapTool.SetCurrentParameter(OverviewBitmapTool.enParameter.MeanSpikeFrequency);
        }

        protected override void InitializeSettings()
        {
            // Collects each display's and instrument's Settings object into one NeuroSettings. It
            // reads the Settings of objects made in both other Initialize methods, so it has to
            // run after them. The repeated cast to NeuroSettings always succeeds, because
            // ApplicationSettings is assigned a NeuroSettings on the line before.
            ApplicationSettings = new NeuroSettings(false);

            ((NeuroSettings)ApplicationSettings).DisplaySettings.SegmentDisplaySettings = SegmentDisplay.Settings;
            ((NeuroSettings)ApplicationSettings).DisplaySettings.DoseResponseDisplaySettings = DoseResponseDisplay.Settings;
            ((NeuroSettings)ApplicationSettings).DisplaySettings.MappingToolMultiwellSettings = OverviewBitmapTool.Settings.MappingToolSettings;
            ((NeuroSettings)ApplicationSettings).DisplaySettings.MappingToolSelectedWellSettings = mappingToolSelectedWell.Settings;
            ((NeuroSettings)ApplicationSettings).DisplaySettings.ParameterDisplaySettings = ParameterDisplay.Settings;
            ((NeuroSettings)ApplicationSettings).DisplaySettings.RawDataDisplaySettings = RawDataDisplay.Settings;
            ((NeuroSettings)ApplicationSettings).DisplaySettings.PSTHDisplaySettings = PSTHDisplay.Display.Settings;
            ((NeuroSettings)ApplicationSettings).DisplaySettings.OverviewDisplaySettings = OverviewDisplay.Display.Settings;
            
            ((NeuroSettings)ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings = spikeDetector.Settings;
            ((NeuroSettings)ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings = spikeAnalyzer.Settings;
            ((NeuroSettings)ApplicationSettings).AnalyzerSettings.BurstDetectorSettings = burstDetector.Settings;
            ((NeuroSettings)ApplicationSettings).AnalyzerSettings.ChannelSelectionSettings = channelSelector.Settings;
            ((NeuroSettings)ApplicationSettings).AnalyzerSettings.NetworkBurstDetectorSettings = networkBurstDetector.Settings;
        }

        /// <summary>
        /// Prepares and starts an explore or experiment run. Flags are set first because the reset
        /// and display steps below read them. The explore branch connects the parameter display and
        /// starts channel selection from time 0 for the region's wells; the experiment branch locks
        /// channel selection and exclusion. After that, state is reset, tools are started, and
        /// displays are pointed at the current well.
        /// </summary>
        public override void Start(enStart startProcess)
        {
            // Any value other than Explore or Experiment clears both flags and runs only the
            // common reset and start steps.
            exploreRunning = startProcess == enStart.Explore;
            experimentRunning = startProcess == enStart.Experiment;
            if (startProcess == enStart.Explore)
            {
                ConnectParameterDisplayWithChannel(currentChannelID);

                channelSelector.Start(0, GetCurrentRegionWellIDs(), spikeDetector.Settings, false);
            }
            else if (startProcess == enStart.Experiment)
            {
                // During an experiment the user cannot change result channels or exclude channels;
                // Stop re-enables both when experimentRunning was set.
                SegmentDisplay.Display.SetSelectButtonState(false);
                RawDataDisplay.Display.SetSelectButtonState(false);
                SegmentDisplay.Display.Settings.ChannelExcludeAllowed = false;
                RawDataDisplay.Display.Settings.ChannelExcludeAllowed = false;
                analyzerSettingsDlg?.EnableControls(false);
            }

            // Both counters are zeroed before the reset so that CheckForNewMap and the PSTH range
            // calculations start over from time 0.
            currentTimeStamp = 0;
            lastMapUpdate = 0;
            ResetToolsForProcessStart();

            if (startProcess == enStart.Experiment)
            {
                // Threshold estimation is switched off for the duration of an experiment; Stop
                // turns it back on only in the experiment case.
                spikeDetector.SetThresholdEstimationEnabled(false);
            }

            StartTools();
            // Re-applies the current well so displays, map and PSTH pick up the fresh state after
            // the reset.
            SetCurrentWell(currentWellID); //tells displays to use this well
            RestartDisplays(0);
            ResetThresholdLines();
            RawDataDisplay.SetXAxisMinimum(0);
            OverviewDisplay.SetXAxisMinimum(0);
            // Labels are set after the displays restart; the method is defined outside the shown
            // code.
            SetAllChannelLabelBitmaps();
        }

        /// <summary>
        /// Displays start before the instruments that feed them, and the map and overview bitmap
        /// tools and the PSTH display come last.
        /// </summary>
        private void StartTools()
        {
            RawDataDisplay.Start();
            SegmentDisplay.Start();
            OverviewDisplay.Start();

            spikeDetector.Start();
            spikeAnalyzer.Start();
            burstDetector.Start();
            networkBurstDetector.Start();

            mappingToolSelectedWell.Start();
            OverviewBitmapTool.Start();
            PSTHDisplay.Start();
        }

        /// <summary>
        /// Clears displays and instrument state to a clean start at time 0. The detector's buffer
        /// and first-packet state are reset, the analyzer gets timestamp 0 for its reset and new
        /// repeats, and the burst and network burst detectors are reset.
        /// </summary>
        private void ResetToolsForProcessStart()
        {
            RawDataDisplay.ResetDisplay();
            RawDataDisplay.SetXAxisMinimum(0);
            SegmentDisplay.ResetDisplay();
            SegmentDisplay.Display.ClearStoredSegments();
            ParameterDisplay.Clear();
            // The false argument is passed to the dose-response display's ClearAllData; its
            // meaning lies in that class.
            DoseResponseDisplay.ClearAllData(false);

            spikeDetector.ResetBuffer();
            spikeDetector.ResetFirstPacket();

            spikeAnalyzer.Reset(0);
            spikeAnalyzer.StartNewRepeats(0);

            burstDetector.Reset();
            networkBurstDetector.Reset();

            OverviewDisplay.ResetDisplay();
            OverviewDisplay.SetXAxisMinimum(0);
            // Each compound's selected channels are handed to the overview display one after
            // another.
            foreach (int internalCompoundID in results.Compounds.Keys)
            {
                OverviewDisplay.SetSelectedChannels(results.Compounds[internalCompoundID].SelectedChannels);
            }
        }

        /// <summary>
        /// Entry point for each batch of electrode data, keyed by channel. Display work runs only
        /// when DisplayData is set and analysis only when AnalyzeData is set, so either can run
        /// alone.
        /// </summary>
        public override void Work(Dictionary<int, RawDataPacket<int>> packet)
        {

            // The first entry's From is taken as the packet time; the code assumes all channels of
            // one batch share it, and an empty dictionary would make First throw.
            currentTimeStamp = packet[packet.Keys.First()].From;

            if (DisplayData)
            {
                RawDataDisplay.Work(packet);
                OverviewDisplay.Work(packet);

                // In continuous PSTH mode the x axis grows with time. With no triggers the maximum
                // is currentTimeStamp itself; otherwise it is the time since the first trigger,
                // e.g. currentTimeStamp 5,000,000 and first trigger 1,200,000 give 3,800,000.
                if (PSTHDisplay.Display.Settings.DisplayMode == PSTHPlotSettings.enDisplayMode.Continuous)
                {
                    List<long> triggers = spikeAnalyzer.GetTriggerTimeStamps(currentChannelID);
                    long preTrigger = triggers.Count == 0 ? currentTimeStamp : currentTimeStamp - triggers[0];
                    PSTHDisplay.SetContinuousDisplayMaximum(preTrigger);
                }
            }

            if (AnalyzeData)
            {
                // The dose stop time follows the end of the newest packet for the current plate
                // region.
                UpdateDoseStopTimeStampForCurrentPacket(packet[packet.Keys.First()].To, plateRegion);

                // Bursts collected from earlier packets are analysed before the timestamp moves
                // forward and before the detector processes this packet, so the network burst
                // detector sees only bursts that ended by the previous packet.
                networkBurstDetector.AnalyzeCollectedBursts();
                networkBurstDetector.SetCurrentTimestamp(currentTimeStamp);
                spikeDetector.Work(packet);

                // Maps refresh from inside Work, at most once per map update interval.
                CheckForNewMap();
            }
        }

        /// <summary>
        /// Ends a run. Pending bursts are flushed first, then collected bursts are analysed and the
        /// network burst detector is flushed, so whatever they still hold is reported before
        /// UpdateResults refills the dose-response display.
        /// </summary>
        public override void Stop()
        {
            burstDetector.Flush();
            networkBurstDetector.AnalyzeCollectedBursts();
            networkBurstDetector.Flush();

            // Only an experiment run recalculates results and restores channel selection, channel
            // exclusion, dialog controls and threshold estimation; an explore run skips this.
            if (experimentRunning)
            {
                UpdateResults();

                SegmentDisplay.Display.SetSelectButtonState(true);
                RawDataDisplay.Display.SetSelectButtonState(true);
                SegmentDisplay.Display.Settings.ChannelExcludeAllowed = true;
                RawDataDisplay.Display.Settings.ChannelExcludeAllowed = true;
                analyzerSettingsDlg?.EnableControls(true);
                spikeDetector.SetThresholdEstimationEnabled(true);
            }

            // Thresholds are redrawn after experimentRunning changes here and below, which affects
            // whether the lines can be dragged.
            ResetThresholdLines();
            exploreRunning = false;
            experimentRunning = false;
            currentTimeStamp = 0;
        }

        /// <summary>
        /// Detaches the event handlers attached in the Initialize methods and finishes every
        /// display and instrument. Handlers are removed before Finish is called on their sources,
        /// so no event raised during finishing reaches this control through them.
        /// </summary>
        public override void Finish()
        {
            spikeDetector.EvtSpikeCutout -= OnSpikeDetectorCutout;
            spikeDetector.EvtSpikeThresholds -= OnSpikeDetectorThresholds;
            spikeDetector.EvtSpikeTimeStamps -= OnSpikeDetectorTimeStamps;

            spikeAnalyzer.EvtPSTH -= OnSpikeAnalyzerPSTH;
            spikeAnalyzer.EvtContinuousHistogram -= OnSpikeAnalyzerContinuous;
            spikeAnalyzer.EvtRequestTimeStamps -= OnSpikeAnalyzerRequestTimeStamps;

            burstDetector.EvtBurstStart -= OnBurstDetectorBurstStart;
            burstDetector.EvtBurstUpdate -= OnBurstDetectorBurstUpdate;
            burstDetector.EvtBurstEnd -= OnBurstDetectorBurstEnd;

            networkBurstDetector.EvtNetworkBurstDetected -= OnNetworkBurstDetected;
            networkBurstDetector.EvtRequestSpikeCount -= OnNetworkBurstRequestSpikeCount;

            mappingToolSelectedWell.EvtNewMap -= OnMappingToolSelectedWellEvtNewMap;

            RawDataDisplay.Display.EvtChannelClick -= OnRawDataDisplayEvtChannelClick;
            RawDataDisplay.Settings.EvtWellIDChanged -= OnRawDataDisplayMeaIDChanged;
            RawDataDisplay.Display.EvtLineDragged -= OnRawDataDisplayLineDragged;

            SegmentDisplay.Display.EvtChannelClick -= OnSegmentDisplayEvtChannelClick;
            SegmentDisplay.Settings.EvtWellIDChanged -= OnSegmentDisplayMeaIDChanged;
            
            RawDataDisplay.Finish();
            SegmentDisplay.Finish();
            OverviewDisplay.Finish();

            MapDisplay.SizeChanged -= OnMapDisplaySizeChanged;
            MapDisplay.EvtMapCreatorSettingChanged -= OnMapDisplayMapCreatorSettingChanged;

            spikeDetector.Finish();
            spikeAnalyzer.Finish();
            burstDetector.Finish();
            networkBurstDetector.Finish();

            mappingToolSelectedWell.Finish();
            OverviewBitmapTool.Finish();

            PSTHDisplay.Finish();
        }

        /// <summary>
        /// Clears the segment display's markers, traces and any overlay, resets the PSTH to
        /// continuous mode at the given time, and re-attaches the parameter display to the current
        /// channel. The dose is marked only when results know the current well at the current dose.
        /// </summary>
        public override void RestartDisplays(long timeStamp)
        {
            SegmentDisplay.Display.ClearAllMarkers();
            SegmentDisplay.Display.ClearAllTraces();
            if (SegmentDisplay.Display.IsOverlayActive())
            {
                SegmentDisplay.Display.RemoveOverlayTraces();
            }

            PSTHDisplay.ResetToContinuousDisplay(timeStamp);

            ResultsAccessInfo accessInfo = GetResultsAccessInfo(currentWellID, currentDoseIndex);
            ConnectParameterDisplayWithChannel(currentChannelID);

            if (accessInfo != null)
            {
                ParameterDisplay.MarkDose(accessInfo.Dose);
            }
        }

        /// <summary>
        /// Opens the analyzer settings dialog unless one is already showing. The dialog gets new
        /// dictionaries built from each instrument's per-well algorithm settings, plus the
        /// compounds, the LED list and the current well. Its controls are enabled only when no
        /// experiment runs and the plate layout is defined.
        /// </summary>
        public override void DisplayAnalyzerSettingsDlg(ExperimentDefinitionSettings settings)
        {
            if (!NeuroAnalyzerConfigDlg.IsShowing)
            {
                var neuroSettings =
                    new NeuroAnalyzerConfigViewModel.AnalyzerInstrumentSettings()
                    {
                        SpikeDetectorSettings = spikeDetector.Settings.AlgorithmSettings.Get().ToDictionary(x => x.Key, x => x.Value),
                        SpikeAnalyzerSettings = spikeAnalyzer.Settings.AlgorithmSettings.Get().ToDictionary(x => x.Key, x => x.Value),
                        ChannelSelectionSettings = channelSelector.Settings.AlgorithmSettings.Get().ToDictionary(x => x.Key, x => (NeuroOnlineChannelSelectionAlgorithmSettings)x.Value),
                        BurstDetectorSettings = burstDetector.Settings.AlgorithmSettings.Get().ToDictionary(x => x.Key, x => x.Value),
                        NetworkBurstDetectorSettings = networkBurstDetector.Settings.AlgorithmSettings.Get().ToDictionary(x => x.Key, x => x.Value)
                    };

                analyzerSettingsDlg =
                    new NeuroAnalyzerConfigDlg(plateInfo,
                        neuroSettings,
                        this.Compounds,
                        ApplicationSettings.LedStimulatorSettings.LedStimulator.Leds,  
                        new ExperimentIdentifier(ExperimentGuid, 0, 0),
                        currentWellID);

                // The experiment definition is applied before Show so the dialog opens with it;
                // handlers are attached after Show and threshold lines are redrawn last.
                analyzerSettingsDlg.ApplyExperimentDefinition(settings);
                analyzerSettingsDlg.Show();
                analyzerSettingsDlg.EnableControls(!experimentRunning &&
                                                   plateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined);

                analyzerSettingsDlg.EvtEstimateThreshold += OnSpikeDetectorEstimateThreshold;
                analyzerSettingsDlg.EvtSelectChannel += OnButtonRunAutomaticChannelSelectionClicked;
                analyzerSettingsDlg.EvtSettingModified += OnSettingModified;
                analyzerSettingsDlg.Closed += OnAnalyzerSettingsDlgClose;
                ResetThresholdLines();
            }
        }

        /// <summary>
        /// Forwards any edit in the dialog to the base's settings-modified signal.
        /// </summary>
        private void OnSettingModified(object sender, EventArgs e)
        {
            SignalSettingModified();
        }

        /// <summary>
        /// On close the threshold lines are redrawn. When the result is anything but OK, the
        /// segment display's cutout window is restored from the detector's current settings for the
        /// current well, if that well has settings.
        /// </summary>
        private void OnAnalyzerSettingsDlgClose(object sender, EventArgs e)
        {
            ResetThresholdLines();
            if (analyzerSettingsDlg.DialogResult != DialogResult.OK)
            {
                if (spikeDetector.Settings.Contains(currentWellID))
                {
                    SegmentDisplay.SetPrePostInterval(spikeDetector.Settings.AlgorithmSettings[currentWellID].PreTrigger,
                        spikeDetector.Settings.AlgorithmSettings[currentWellID].PostTrigger);
                }
            }
        }

        /// <summary>
        /// Either all wells or only the listed wells get absolute thresholds estimated from the
        /// detector's statistics.
        /// </summary>
        private void OnSpikeDetectorEstimateThreshold(object sender, NeuroAnalyzerConfigViewModel.EstimateThresholdEventArgs e)
        {
            if (e.EstimateAll)
            {
                spikeDetector.EstimateAbsoluteThresholdsFromStatistics();
            }
            else
            {
                spikeDetector.EstimateAbsoluteThresholdsFromStatistics(e.WellIDs);
            }
        }

        /// <summary>
        /// First half of a settings load. When the analyzer part will be loaded, all per-channel
        /// and per-well instruments are removed; when displays will be loaded, the map creators and
        /// overview bitmaps are cleared. EndReadSettings must follow to add instruments back.
        /// </summary>
        public override void BeginReadSettings(LoadConfiguration config)
        {
            if (config.Analyzer)
            {
                RemoveAllInstruments();
            }

            if (config.Displays)
            {
                mappingToolSelectedWell.RemoveAllMapCreators();
                OverviewBitmapTool.Clear();
            }
        }

        /// <summary>
        /// Second half of a settings load: instruments are re-added with stream notifications off,
        /// then notifications are turned back on, which also rebinds the consumer streams in
        /// EnableStreamNotify.
        /// </summary>
        public override void EndReadSettings(LoadConfiguration config)
        {
            if (config.Analyzer)
            {
                EnableStreamNotify(false);

                AddAllInstruments();

                EnableStreamNotify(true);
            }
        }

        /// <summary>
        /// Writes one compound's results for the given wells and doses. Plain well IDs become
        /// WellIdentifiers under the current ExperimentGuid; an unknown compound writes nothing.
        /// </summary>
        public override void WriteResults(XmlWriter writer, int internalCompoundID, List<int> wellIDs, List<string> doses)
        {
            if (results.Contains(internalCompoundID))
            {
                results.Compounds[internalCompoundID].Write(writer, 
                    wellIDs.Select(x => new WellIdentifier(ExperimentGuid, x)).ToList(),
                    doses);
            }
        }

        /// <summary>
        /// Loads one compound's results, replacing the results tree. The compound list is reduced
        /// to the compound that was read, and the dose-response display is rebuilt with just its
        /// plot.
        /// </summary>
        public override void ReadResults(XmlReader reader)
        {
            // The -1 here is the compound ID given before Read; the compound's real ID and
            // exponent come from the reader.
            ResultsCompound resultsCompound = new ResultsCompound(-1, DataSourceSettings.SignalExponent);
            resultsCompound.Read(reader);

            results.Clear();
            if (results.Contains(resultsCompound.CompoundID))
            {
                results.Compounds[resultsCompound.CompoundID].Clear();
            }
            else
            {
                results.AddCompound(resultsCompound.CompoundID, resultsCompound.SignalExponent);
            }
            results.Compounds[resultsCompound.CompoundID] = resultsCompound;

            DoseResponseDisplay.RemoveAllDoseResponsePlots();
            // ToList makes a separate list, so removing other compounds from Compounds inside the
            // loop does not disturb the enumeration.
            foreach (Compound compound in Compounds.ToList())
            {
                if (compound.InternalCompoundID == resultsCompound.CompoundID)
                {
                    DoseResponseDisplay.AddDoseResponsePlot(resultsCompound.CompoundID, compound.CompoundID);
                    DoseResponseDisplay.SetDilutionSeries(resultsCompound.CompoundID, compound.DilutionSeries);
                }
                else
                {
                    Compounds.Remove(compound);
                }
            }
            DoseResponseDisplay.BuildDisplay();

            // UpdateResults fills the rebuilt dose-response display from the loaded results.
            UpdateResults();

            // ExperimentGuid is taken from the first well of the first dose of the first compound;
            // this needs at least one of each, otherwise First throws InvalidOperationException.
            ExperimentGuid = results.Compounds.Values.First().Doses.Values.First().Wells.Keys.First().ExperimentGuid;
        }

        /// <summary>
        /// Exports results as CSV or XLSX through a ResultsExporter. Failures reported by the
        /// exporter are shown in a message box rather than thrown.
        /// </summary>
        public override void ExportResults(Stream stream, ExportConfiguration config, enExportFormat format)
        {
            ResultsExporter exporter = new ResultsExporter();
            exporter.Compounds = Compounds;
            exporter.ExportConfig = config;
            exporter.Plate = config.Plate;
            exporter.Results = results;

            // Only exponents -9 and -12 set a voltage unit; any other exponent leaves the
            // exporter's own VoltageUnit unchanged.
            if (DataSourceSettings.SignalExponent == -9)
            {
                exporter.VoltageUnit = "nV";
            }
            else if (DataSourceSettings.SignalExponent == -12)
            {
                exporter.VoltageUnit = "pV";
            }

            if (format == enExportFormat.CSV)
            {
                // In the CSV branch the stream is left open for the caller; only the XLSX branch
                // below closes and disposes it.
                using (CsvResultsExportEngine engine = new CsvResultsExportEngine(stream))
                {
                    exporter.ExportEngine = engine;

                    ResultTuple resultTuple = exporter.Write();
                    if (!resultTuple.IsOK())
                    {
                        MessageBox.Show(resultTuple.Message, "Error writing results", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            else if (format == enExportFormat.XLSX)
            {
                using (ExcelResultsExportEngine engine = new ExcelResultsExportEngine(stream))
                {
                    exporter.ExportEngine = engine;

                    ResultTuple resultTuple = exporter.Write();
                    if (!resultTuple.IsOK())
                    {
                        MessageBox.Show(resultTuple.Message, "Error writing results", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    // Closing and disposing the stream here happens before the engine's using
                    // block ends.
                    stream.Close();
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Fills one compound's part of results. For every well of the compound that exists on the
        /// plate and every dose in that well's series, it ensures the dose, adds the well with a
        /// default segment and adds one channel per recording electrode. Wells missing from the
        /// plate are skipped entirely. The compound entry must already exist in results.
        /// </summary>
        private void ResetResultsStructureCompoundInternal(Compound compound, bool reuseSelectedChannels, Dictionary<WellIdentifier, List<int>> resultChannels)
        {
            foreach (int wellID in compound.WellIDs)
            {
                foreach (InfoDose infoDose in compound.WellSeries(wellID))
                {
                    if (plateInfo.Wells.ContainsKey(wellID))
                    {
                        if (!results.Contains(compound.InternalCompoundID, infoDose.Label))
                        {
                            results.Compounds[compound.InternalCompoundID].AddDose(infoDose.Label);
                        }

                        results.Compounds[compound.InternalCompoundID].Doses[infoDose.Label].AddNeuroWell(ExperimentGuid, wellID, plateInfo.Wells[wellID]);

                        WellIdentifier wellIdentifier = new WellIdentifier(ExperimentGuid, wellID);
                        results.Compounds[compound.InternalCompoundID].Doses[infoDose.Label].Wells[wellIdentifier].AddDefaultSegment();

                        foreach (InfoElectrode electrode in plateInfo.Wells[wellID].RecordingElectrodes)
                        {
                            results.Compounds[compound.InternalCompoundID].AddChannel(infoDose.Label, wellIdentifier, electrode.ChannelID);
                        } 
                    }
                }
            }

            // Saved selections are re-keyed with the current ExperimentGuid, so a selection made
            // under an earlier experiment ID carries over by well number. Wells that no longer
            // exist under this compound are ignored.
            if (reuseSelectedChannels)
            {
                foreach(WellIdentifier wellIdentifier in resultChannels.Keys)
                {
                    WellIdentifier newWellIdentifier = new WellIdentifier(ExperimentGuid, wellIdentifier.ID);
                    if (results.Contains(compound.InternalCompoundID, newWellIdentifier))
                    {
                        results.Compounds[compound.InternalCompoundID].SetResultChannelsForWell(newWellIdentifier, resultChannels[wellIdentifier]);

                        foreach (int selectedChannel in resultChannels[wellIdentifier])
                        {
                            // Borders are drawn only for wells the raw or segment display
                            // currently shows.
                            if (wellIdentifier.ID == SegmentDisplay.Settings.WellID)
                            {
                                SegmentDisplay.Display.SetChannelBorder(selectedChannel, Colors.ControlIconBlue, 5);
                            }

                            if (wellIdentifier.ID == RawDataDisplay.Settings.WellID)
                            {
                                RawDataDisplay.Display.SetChannelBorder(selectedChannel, Colors.ControlIconBlue, 5);
                            }
                        }
                    }
                }
            }

            // The dilution series is applied only for a defined plate layout.
            if (plateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined)
            {
                results.Compounds[compound.InternalCompoundID].SetDilutionSeries(compound.DilutionSeries);
            }
        }

        //reuseSelectedChannels false: default path when plate structure changes, e.g. instrument was really connected,
        //true: used when changing a dilution series
        private void ResetResultsStructureCompound(int compID, bool reuseSelectedChannels)
        {
            // Rebuilds the results of one compound. With reuseSelectedChannels, selections from
            // every compound are gathered first, not just this one, so a well's selection carries
            // over whichever compound held it.
            Dictionary<WellIdentifier, List<int>> savedSelectedChannels = new Dictionary<WellIdentifier, List<int>>();

            if (reuseSelectedChannels)
            {
                foreach (int internalCompoundID in results.Compounds.Keys)
                {
                    foreach (KeyValuePair<WellIdentifier, List<int>> keyValuePair in results.Compounds[internalCompoundID].SelectedChannels.ToDictionary(kvp => kvp.Key, kvp => kvp.Value))
                    {
                        savedSelectedChannels[keyValuePair.Key] = keyValuePair.Value;
                    }
                }
            }

            // Clearing keeps the compound's entry; a compound not yet known is added with the
            // current signal exponent.
            if (results.Contains(compID))
            {
                results.Compounds[compID].Clear();
            }
            else
            {
                results.AddCompound(compID, DataSourceSettings.SignalExponent);
            }

            // The compound is looked up by internal ID; if none matches, Find returns null and the
            // call below receives null.
            Compound compound = Compounds.Find(c => c.InternalCompoundID == compID);
            ResetResultsStructureCompoundInternal(compound, reuseSelectedChannels, savedSelectedChannels);
        }

        /// <summary>
        /// Rebuilds the whole results tree from Compounds and the plate, creating it on first use.
        /// </summary>
        public override void ResetResultsStructure(bool reuseSelectedChannels)
        {
            if (results == null)
            {
                results = new Results.Results();
            }

            // Selections are copied out before Clear below, since Clear would otherwise drop them.
            Dictionary<WellIdentifier, List<int>> savedSelectedChannels = new Dictionary<WellIdentifier, List<int>>();

            //save old channel selection
            if (reuseSelectedChannels)
            {
                foreach (int internalCompoundID in results.Compounds.Keys)
                {
                    foreach (KeyValuePair<WellIdentifier, List<int>> keyValuePair in results.Compounds[internalCompoundID].SelectedChannels.ToDictionary(kvp => kvp.Key, kvp => kvp.Value))
                    {
                        savedSelectedChannels[keyValuePair.Key] = keyValuePair.Value;
                    }
                }
            }

            results.Clear();

            foreach (Compound compound in Compounds)
            {
                // Each compound gets a fresh entry before its wells and channels are filled in.
                results.AddCompound(compound.InternalCompoundID, DataSourceSettings.SignalExponent);
                ResetResultsStructureCompoundInternal(compound, reuseSelectedChannels, savedSelectedChannels);
            }
        }

        /// <summary>
        /// Called when a recording phase begins at the given time. It resets the detector buffer,
        /// restarts the analyzer and its repeats at that time, re-applies the current well to the
        /// PSTH, and resets both burst detectors. It then refreshes dose-response results.
        /// </summary>
        public override void ResetInstrumentsForRecordingPhaseStart(long timeStamp)
        {
            spikeDetector.ResetBuffer();

            spikeAnalyzer.Reset(timeStamp);
            spikeAnalyzer.StartNewRepeats(timeStamp);
            SetWellInPSTH(currentWellID);

            burstDetector.Reset();
            networkBurstDetector.Reset();

            UpdateResults();

            // For any dose after the first, a compound without a baseline dose gets the control
            // label as its baseline; compounds that already have one keep it.
            if (currentDoseIndex != 0)
            {
                foreach (Compound compound in Compounds)
                {
                    if (string.IsNullOrEmpty(results.Compounds[compound.InternalCompoundID].BaseLineDose))
                    {
                        results.Compounds[compound.InternalCompoundID].SetBaseLineDose(DilutionSeries.ControlLabel);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds display layout and per-channel markers after the plate or streams change.
        /// Nothing but the map rescale happens while the plate layout is undefined.
        /// </summary>
        public override void ResetDisplays()
        {
            if (plateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined)
            {
                InfoStreamEvent outputEventStream = burstDetector.Settings.OutputEventStream;

                Dictionary<int, BaseDisplaySettings.EventMarkerSettings> burstMarkers =
                    new Dictionary<int, BaseDisplaySettings.EventMarkerSettings>();

                Dictionary<int, BaseDisplaySettings.EventMarkerSettings> stimulationMarkers =
                    new Dictionary<int, BaseDisplaySettings.EventMarkerSettings>();

                // Every recorded channel gets a red vertical solid line marker for bursts and a
                // red upward triangle for stimulation, and its label is set to the MEA channel
                // name; each group, that is each well, gets a map creator in both map tools.
                foreach (int groupID in DataSourceSettings.OutputStreamElectrodeData.Entities.GetGroupIDs())
                {
                    foreach (int chID in DataSourceSettings.OutputStreamElectrodeData.Entities.GetIDs(groupID))
                    {
                        burstMarkers.Add(chID, new BaseDisplaySettings.EventMarkerSettings(chID, MarkerTool.enPointerStyle.VerticalSolidLine, new Size(5, 5), MarkerTool.enMarkerPos.Bottom, Color.Red));
                        stimulationMarkers.Add(chID, new BaseDisplaySettings.EventMarkerSettings(chID, MarkerTool.enPointerStyle.TriangleUp, new Size(1, 8), MarkerTool.enMarkerPos.Bottom, Color.Red));
                        RawDataDisplay.SetChannelLabelAsMEAChannelName(chID);
                        SegmentDisplay.SetChannelLabelAsMEAChannelName(chID);
                    }

                    mappingToolSelectedWell.AddMapCreator(groupID);
                    OverviewBitmapTool.AddMapCreator(groupID);
                }

                // The marker dictionaries are registered after the loop, once all channels are in
                // them.
                RawDataDisplay.SetInputEventStream(outputEventStream);
                RawDataDisplay.RegisterEventEntities(burstMarkers);
                RawDataDisplay.RegisterTimeStampEntities(stimulationMarkers);

                // Layout uses the current well, or the first well when it is not on the plate.
                MakeDisplayLayout();

                OverviewDisplay.ResetDisplay();
                DoseResponseDisplay.RemoveAllDoseResponsePlots();
                // One dose-response plot per compound, then BuildDisplay once.
                foreach (Compound compound in Compounds)
                {
                    DoseResponseDisplay.AddDoseResponsePlot(compound.InternalCompoundID, compound.CompoundID);
                    DoseResponseDisplay.SetDilutionSeries(compound.InternalCompoundID, compound.DilutionSeries);
                }
                DoseResponseDisplay.BuildDisplay();

                ParameterDisplay.Clear();

                ConnectParameterDisplayWithChannel(currentChannelID);

                // Falls back to the plate's first well when the current well is not on the new
                // plate; First throws if the plate has no wells.
                if (plateInfo.Wells.ContainsKey(currentWellID.ID))
                {
                    SetCurrentWell(currentWellID);
                }
                else
                {                   
                    SetCurrentWell(plateInfo.Wells.First().Value.ID);
                }

                PSTHDisplay.Initialize();
                // Plates with 24 wells and the two named 96-well layouts get at most 20 PSTH
                // traces; all other plates get 40.
                if (plateInfo.WellCount == 24 || plateInfo.PlateLayout == InfoPlate.enPlateLayout.Plate_96W300_80_1152FMA || plateInfo.PlateLayout == InfoPlate.enPlateLayout.Plate_96W400_80_1152FMB)
                {
                    PSTHDisplay.Display.Settings.MaxNumberOfTraces = 20;
                }
                else
                {
                    PSTHDisplay.Display.Settings.MaxNumberOfTraces = 40;
                }
            }

            RescaleSelectedWellMapCreator();
        }

        /// <summary>
        /// Switches to a new plate. The order matters: instruments are removed and map creators
        /// cleared, streams are rewired to the new electrode data, instruments are re-added with
        /// notifications off, results are rebuilt without reusing selections, and the current
        /// channel becomes the first recording electrode of the current well before displays reset.
        /// </summary>
        public override void ResetPlateInfo(InfoPlate infoPlate)
        {
            plateInfo = infoPlate;

            RemoveAllInstruments();

            mappingToolSelectedWell.RemoveAllMapCreators();
            OverviewBitmapTool.Clear();

            ReconnectStreams();

            EnableStreamNotify(false);
            AddAllInstruments();
            EnableStreamNotify(true);

            ResetResultsStructure(false);
            if (plateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined && plateInfo.Wells.ContainsKey(currentWellID.ID))
            {
                currentChannelID = plateInfo.Wells[currentWellID.ID].RecordingElectrodes.First().ChannelID;
            }
            ResetDisplays();
        }

        /// <summary>
        /// Turns entity notifications on or off for the detector's time stamp and segment streams
        /// and the burst detector's event stream. On enable, the raw display, segment display and
        /// overview bitmap tool are bound to those streams again.
        /// </summary>
        private void EnableStreamNotify(bool enable)
        {
            spikeDetector.Settings.OutputTimeStampStream.Entities.Notify = enable;
            spikeDetector.Settings.OutputSegmentStream.Entities.Notify = enable;
            burstDetector.Settings.OutputEventStream.Entities.Notify = enable;

            if (enable)
            {
                RawDataDisplay.SetInputTimeStampStream(spikeDetector.Settings.OutputTimeStampStream);
                SegmentDisplay.Settings.SetInputSegmentStream(spikeDetector.Settings.OutputSegmentStream);
                OverviewBitmapTool.Settings.SetInputTimeStampStream(spikeDetector.Settings.OutputTimeStampStream);
                RawDataDisplay.Settings.SetInputEventStream(burstDetector.Settings.OutputEventStream);
            }
        }

        /// <summary>
        /// Rewires the chain to the current electrode data stream. Map creators are cleared first,
        /// the detector gets the new input, and every consumer is bound again to the detector's
        /// time stamp and segment outputs and the burst detector's event output.
        /// </summary>
        public override void ReconnectStreams()
        {
            mappingToolSelectedWell.RemoveAllMapCreators();
            OverviewBitmapTool.Clear();

            spikeDetector.Settings.SetInputAnalogStream(DataSourceSettings.OutputStreamElectrodeData);
            CutoutStream = spikeDetector.Settings.OutputSegmentStream;

            RawDataDisplay.Settings.SetInputAnalogStream(DataSourceSettings.OutputStreamElectrodeData);
            RawDataDisplay.SetInputTimeStampStream(spikeDetector.Settings.OutputTimeStampStream);
            SegmentDisplay.Settings.SetInputSegmentStream(spikeDetector.Settings.OutputSegmentStream);
            OverviewBitmapTool.Settings.SetInputTimeStampStream(spikeDetector.Settings.OutputTimeStampStream);

            spikeAnalyzer.Settings.SetInputTimeStampStream(spikeDetector.Settings.OutputTimeStampStream);

            burstDetector.Settings.SetInputTimeStampStream(spikeDetector.Settings.OutputTimeStampStream);
            RawDataDisplay.Settings.SetInputEventStream(burstDetector.Settings.OutputEventStream);
        }

        private void MakeDisplayLayout()
        {
            // Uses the current well, or the plate's first well when the current well is not on the
            // plate.
            InfoWell well = plateInfo.Wells.ContainsKey(currentWellID.ID) ? plateInfo.Wells[currentWellID.ID] : plateInfo.Wells.First().Value;

            // Channel layout entries are keyed by electrode ID. xMax and yMax are the largest
            // electrode coordinates and become the grid width and height, e.g. electrodes at x 0,
            // 200, 400 give a width of 400.
            Dictionary<int, ChannelSettings> chSettingsRaw = new Dictionary<int, ChannelSettings>();
            int xMax = 0;
            int yMax = 0;
            foreach (InfoElectrode recordingElectrode in well.RecordingElectrodes)
            {
                var electrodeChSettings = new ChannelSettings();
                electrodeChSettings.DisplayGridColumn = recordingElectrode.GridLocation.X;
                electrodeChSettings.DisplayGridRow = recordingElectrode.GridLocation.Y;
                electrodeChSettings.ElectrodeX = recordingElectrode.Location.X;
                electrodeChSettings.ElectrodeY = recordingElectrode.Location.Y;
                electrodeChSettings.ElectrodeZ = 0;
                electrodeChSettings.ID = recordingElectrode.ID;
                electrodeChSettings.Name = recordingElectrode.Label;
                chSettingsRaw.Add(recordingElectrode.ID, electrodeChSettings);

                if (recordingElectrode.Location.X > xMax)
                {
                    xMax = recordingElectrode.Location.X;
                }

                if (recordingElectrode.Location.Y > yMax)
                {
                    yMax = recordingElectrode.Location.Y;
                }
            }

            //0: raw data display
            RawDataDisplay.Display.Settings.Notify = false;
            // Notify is off while the layout properties are set, so they are applied as one change
            // when it goes back on.
            RawDataDisplay.Settings.WellID = well.ID;
            RawDataDisplay.Display.Settings.LayoutSettings = chSettingsRaw;
            RawDataDisplay.Display.Settings.GridColumns = well.ElectrodeGridColumns;
            RawDataDisplay.Display.Settings.GridRows = well.ElectrodeGridRows;
            RawDataDisplay.Display.Settings.GridWidth = xMax;
            RawDataDisplay.Display.Settings.Notify = true;
            RawDataDisplay.Display.Settings.GridHeight = yMax;

            //1: segment display
            SegmentDisplay.Display.Settings.Notify = false;

            // The segment display gets the same channel layout, grid size and extents as the raw
            // display.
            SegmentDisplay.Display.Settings.LayoutSettings = chSettingsRaw;
            SegmentDisplay.Display.Settings.GridColumns = well.ElectrodeGridColumns;
            SegmentDisplay.Display.Settings.GridRows = well.ElectrodeGridRows;
            SegmentDisplay.Display.Settings.GridWidth = xMax;
            SegmentDisplay.Display.Settings.GridHeight = yMax;
            SegmentDisplay.Display.Settings.Notify = true;
        }

        /// <summary>
        /// Only stores the channel; callers redraw thresholds and reconnect the parameter display
        /// themselves.
        /// </summary>
        public override void SetCurrentChannel(int channelID)
        {
            currentChannelID = channelID;
        }

        /// <summary>
        /// Points the raw and segment displays, the map (when displaying) and the PSTH at a well.
        /// Channels selected in results for dose index 0 get a blue border, and the first of them
        /// is selected in the raw and overview displays.
        /// </summary>
        public override void SetCurrentWell(WellIdentifier wellID)
        {
            currentWellID = wellID;
            RawDataDisplay.Settings.WellID = wellID.ID;
            SegmentDisplay.Settings.WellID = wellID.ID;

            if (DisplayData)
            {
                MapDisplay.WellID = wellID.ID;
                UpdateMapDisplay();
            }

            ResultsAccessInfo accessInfo = GetResultsAccessInfo(wellID, 0);
            if (accessInfo != null && results.Contains(accessInfo.CompoundID, accessInfo.Dose, accessInfo.Well))
            {
                if (results.Compounds[accessInfo.CompoundID].SelectedChannels.ContainsKey(accessInfo.Well))
                {
                    List<int> selectedChannels = results.Compounds[accessInfo.CompoundID].SelectedChannels[accessInfo.Well];
                    foreach (int channel in selectedChannels)
                    {
                        MarkChannelInDisplay(channel);
                    }

                    if (selectedChannels.Count > 0)
                    {
                        RawDataDisplay.Display.SelectChannel(selectedChannels[0], true);
                        OverviewDisplay.Display.SelectChannel(selectedChannels[0]);
                    }
                }
            }
            SetWellInPSTH(wellID);
        }

        /// <summary>
        /// The parameter display is detached while the old dose index is still set, because
        /// detaching looks up the channel under currentDoseIndex. It is then reattached under the
        /// new index.
        /// </summary>
        public override void SetCurrentDoseIndex(int doseIndex)
        {
            //refresh parameter display
            DisconnectParameterDisplayFromChannel(currentChannelID);
            currentDoseIndex = doseIndex;
            ConnectParameterDisplayWithChannel(currentChannelID);
        }

        /// <summary>
        /// Sets the start of each matching well's dose time range and keeps its old stop. Only
        /// wells in the given region that are known to results at that dose are changed.
        /// </summary>
        public override void SetDoseStartTimeStamp(int doseIndex, long timeStamp, Multiwell.Utilities.PlateRegion region)
        {
            foreach (Compound compound in Compounds)
            {
                foreach (int wellID in compound.WellIDs)
                {
                    ResultsAccessInfo accessInfo = GetResultsAccessInfo(wellID, doseIndex);
                    if (accessInfo != null && results.Contains(accessInfo.CompoundID, accessInfo.Dose, accessInfo.Well) && region.Wells.Contains(wellID))
                    {
                        long oldStop = results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well]
                            .DoseTimeRange.To;
                        results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well].DoseTimeRange
                            = new TimeRange(timeStamp, oldStop);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the stop of each matching well's dose time range and keeps its old start. For wells
        /// with selected channels, the spike lists of those channels are then cut at the new stop.
        /// </summary>
        public override void SetDoseStopTimeStamp(int doseIndex, long timeStamp, Multiwell.Utilities.PlateRegion region)
        {
            foreach (Compound compound in Compounds)
            {
                foreach (int wellID in compound.WellIDs)
                {
                    ResultsAccessInfo accessInfo = GetResultsAccessInfo(wellID, doseIndex);
                    if (accessInfo != null && results.Contains(accessInfo.CompoundID, accessInfo.Dose, accessInfo.Well) && region.Wells.Contains(wellID))
                    {
                        long oldStart = results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well]
                            .DoseTimeRange.From;
                        results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well].DoseTimeRange
                            = new TimeRange(oldStart, timeStamp);
                        
                        if (results.Compounds[accessInfo.CompoundID].SelectedChannels.ContainsKey(accessInfo.Well))
                        {
                            foreach (int channelID in results.Compounds[accessInfo.CompoundID].SelectedChannels[accessInfo.Well])
                            {
                                foreach (var pair in results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well].Segments)
                                {
                                    // Every segment of the well is processed with the same
                                    // selected channel.
                                    ChannelResultAddress channelResultAddress =
                                        new ChannelResultAddress(accessInfo.Dose, accessInfo.Well, pair.Key, channelID);

                                    // After the stop moves, the spike list of each selected
                                    // channel's segment is trimmed to the spikes up to the new stop.
                                    List<long> spikeTimeStampsBeforeStop =
                                        results.Compounds[accessInfo.CompoundID].GetSpikeTimeStamps(channelResultAddress)
                                            .Where(x => x <= timeStamp).ToList();

                                    results.Compounds[accessInfo.CompoundID]
                                        .SetSpikeTimeStamps(channelResultAddress, spikeTimeStampsBeforeStop);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the tick on every well's detector and analyzer algorithm settings and on the three
        /// trace displays.
        /// </summary>
        public override void SetTick(long tick)
        {
            foreach (KeyValuePair<WellIdentifier, SpikeDetectorAlgorithmSettings> keyValuePair in spikeDetector
                .Settings.AlgorithmSettings.Get())
            {
                keyValuePair.Value.Tick = tick;
            }

            foreach (KeyValuePair<WellIdentifier, SpikeAnalyzerAlgorithmSettings> keyValuePair in spikeAnalyzer.Settings
                .AlgorithmSettings.Get())
            {
                keyValuePair.Value.Tick = tick;
            }

            RawDataDisplay.Display.SetTick(tick);
            SegmentDisplay.Display.SetTick(tick);
            OverviewDisplay.Display.Tick = tick;
        }

        /// <summary>
        /// The conversion factor goes to the detector's per-well settings and the three trace
        /// displays, and is stored for GenerateReportAsync.
        /// </summary>
        public override void SetConversionFactor(long convFactor)
        {
            conversionFactor = convFactor;

            foreach (KeyValuePair<WellIdentifier, SpikeDetectorAlgorithmSettings> keyValuePair in spikeDetector.Settings
                .AlgorithmSettings.Get())
            {
                keyValuePair.Value.ConversionFactor = conversionFactor;
            }

            RawDataDisplay.Display.SetConversionFactor(conversionFactor);
            SegmentDisplay.Display.SetConversionFactor(conversionFactor);
            OverviewDisplay.Display.ConversionFactor = conversionFactor;
        }

        /// <summary>
        /// The exponent goes to the detector's per-well settings and the three trace displays.
        /// </summary>
        public override void SetSignalExponent(int signalExponent)
        {
            this.signalExponent = signalExponent;

            foreach (KeyValuePair<WellIdentifier, SpikeDetectorAlgorithmSettings> keyValuePair in spikeDetector.Settings
                .AlgorithmSettings.Get())
            {
                keyValuePair.Value.SignalExponent = signalExponent;
            }

            RawDataDisplay.Display.SetSignalExponent(signalExponent);
            SegmentDisplay.Display.SetSignalExponent(signalExponent);
            OverviewDisplay.SetSignalExponent(signalExponent);
        }

        /// <summary>
        /// Handles an electrical stimulus. Only with DisplayData set does anything happen.
        /// </summary>
        public override void SignalStimulationTime(long stimulusStartTimeStamp)
        {
            if (DisplayData)
            {
                List<WellIdentifier> stimulatedWells = GetWellsWithStimulation();

                foreach (WellIdentifier wellID in stimulatedWells)
                {
                    // Wells whose first channel is not yet in continuous mode and whose trigger
                    // source is electrical stimulation have their analyzer pre- and post-trigger
                    // durations capped at the stimulus inter-pulse interval, e.g. a post-trigger
                    // of 500,000 with an interval of 200,000 becomes 200,000.
                    if (spikeAnalyzer.GetAnalysisMode(plateInfo.Wells[wellID.ID].RecordingElectrodes.First().ChannelID)
                        != SpikeAnalyzerAlgorithm.enAnalysisMode.Continuous &&
                        spikeAnalyzer.Settings.AlgorithmSettings[wellID].TriggerSource == enAnalysisTriggerSource.ElectricalStimulation)
                    {
                        long stimChange = ApplicationSettings.StimulatorSettings.StimulusPattern.InterPulseIntervalDuration;
                        if (spikeAnalyzer.Settings.AlgorithmSettings[wellID].PostTriggerDuration > stimChange)
                        {
                            spikeAnalyzer.Settings.AlgorithmSettings[wellID].PostTriggerDuration = stimChange;
                        }

                        if (spikeAnalyzer.Settings.AlgorithmSettings[wellID].PreTriggerDuration > stimChange)
                        {
                            spikeAnalyzer.Settings.AlgorithmSettings[wellID].PreTriggerDuration = stimChange;
                        }
                    }
                }

                if (AnalyzeData)
                {
                    // With analysis on, the stimulated wells' analyzers are triggered; if the
                    // current well is among them and triggered electrically, the PSTH gets the
                    // trigger window and is fed spikes since the display's pre-trigger.
                    TriggerSpikeAnalyzer(stimulusStartTimeStamp, stimulatedWells, enAnalysisTriggerSource.ElectricalStimulation);

                    if (stimulatedWells.Contains(currentWellID))
                    {
                        if (spikeAnalyzer.Settings.AlgorithmSettings[currentWellID]
                                .TriggerSource == enAnalysisTriggerSource.ElectricalStimulation)
                        {
                            PSTHDisplay.SetStimulationTrigger(stimulusStartTimeStamp,
                                -1 * spikeAnalyzer.Settings.AlgorithmSettings[currentWellID].PreTriggerDuration,
                                spikeAnalyzer.Settings.AlgorithmSettings[currentWellID].PostTriggerDuration);

                            // Spikes are taken from currentTimeStamp minus the display's
                            // pre-trigger up to the stimulus time.
                            long from = currentTimeStamp - PSTHDisplay.Display.Settings.PreTrigger;
                            Dictionary<int, List<long>> wellTimeStamps =
                                GetWellTimeStamps(currentWellID, from);
                            PSTHDisplay.Work(
                                WrapSpikeTimeStampsInRawDataPacket(wellTimeStamps,
                                    from,
                                    stimulusStartTimeStamp));
                        }
                    }
                }

                // The stimulation marker is drawn only for the current well.
                if (stimulatedWells.Contains(currentWellID))
                {
                    RawDataDisplay.AddStimulationMarker(stimulusStartTimeStamp);
                }
            }
        }

        /// <summary>
        /// Same flow as SignalStimulationTime, for an LED pulse. A well takes part when its trigger
        /// source is either the generic LED source or the source for this LED.
        /// </summary>
        public override void SignalLedStimulationTime(int led, long timeStamp, long duration)
        {
            if (DisplayData)
            {
                List<WellIdentifier> stimulatedWells = GetWellsWithLedStimulation(led);

                foreach (WellIdentifier wellID in stimulatedWells)
                {
                    if (spikeAnalyzer.GetAnalysisMode(plateInfo.Wells[wellID.ID].RecordingElectrodes.First().ChannelID) !=
                        SpikeAnalyzerAlgorithm.enAnalysisMode.Continuous)
                    {
                        if (spikeAnalyzer.Settings.AlgorithmSettings[wellID].TriggerSource ==
                            enAnalysisTriggerSource.LedStimulation ||
                            spikeAnalyzer.Settings.AlgorithmSettings[wellID].TriggerSource ==
                            GetTriggerSourceForLed(led))
                        {
                            long stimChange = ApplicationSettings.StimulatorSettings.StimulusPattern.InterPulseIntervalDuration;
                            if (spikeAnalyzer.Settings.AlgorithmSettings[wellID].PostTriggerDuration > stimChange)
                            {
                                spikeAnalyzer.Settings.AlgorithmSettings[wellID].PostTriggerDuration = stimChange;
                            }

                            if (spikeAnalyzer.Settings.AlgorithmSettings[wellID].PreTriggerDuration > stimChange)
                            {
                                spikeAnalyzer.Settings.AlgorithmSettings[wellID].PreTriggerDuration = stimChange;
                            }
                        }
                    }
                }

                if (AnalyzeData)
                {
                    // The analyzer is triggered once per source; TriggerSpikeAnalyzer keeps only
                    // wells whose single trigger source equals the one passed, so each well is
                    // triggered by at most one of these calls.
                    TriggerSpikeAnalyzer(timeStamp, stimulatedWells, enAnalysisTriggerSource.LedStimulation);
                    TriggerSpikeAnalyzer(timeStamp, stimulatedWells, GetTriggerSourceForLed(led));
                    if (stimulatedWells.Contains(currentWellID))
                    {
                        if (spikeAnalyzer.Settings.AlgorithmSettings[currentWellID]
                                .TriggerSource == enAnalysisTriggerSource.LedStimulation ||
                            spikeAnalyzer.Settings.AlgorithmSettings[currentWellID]
                                .TriggerSource == GetTriggerSourceForLed(led))
                        {
                            PSTHDisplay.SetStimulationTrigger(timeStamp,
                                -1 * spikeAnalyzer.Settings.AlgorithmSettings[currentWellID].PreTriggerDuration,
                                spikeAnalyzer.Settings.AlgorithmSettings[currentWellID].PostTriggerDuration);

                            long from = currentTimeStamp - PSTHDisplay.Display.Settings.PreTrigger;
                            Dictionary<int, List<long>> wellTimeStamps =
                                GetWellTimeStamps(currentWellID, from);
                            PSTHDisplay.Work(
                                WrapSpikeTimeStampsInRawDataPacket(wellTimeStamps,
                                    from,
                                    timeStamp));
                        }
                    }
                }

                if (stimulatedWells.Contains(currentWellID))
                {
                    RawDataDisplay.AddLedStimulationMarker(led, timeStamp, duration);
                }
            }
        }

        /// <summary>
        /// Maps an LED's ID to its trigger source. IDs 0, 1 and 2 map to Led0 to Led2; an unknown
        /// LED or any other ID gives Disabled.
        /// </summary>
        private enAnalysisTriggerSource GetTriggerSourceForLed(int ledID)
        {
            InfoLed led = ApplicationSettings.LedStimulatorSettings.LedStimulator.GetLedInfo(ledID);
            if (led != null)
            {
                switch (led.ID)
                {
                    case 0:
                        return enAnalysisTriggerSource.Led0;
                    case 1:
                        return enAnalysisTriggerSource.Led1;
                    case 2:
                        return enAnalysisTriggerSource.Led2;
                }
            }

            return enAnalysisTriggerSource.Disabled;
        }

        /// <summary>
        /// On a region switch during explore, the detector buffer is cleared and channel selection
        /// restarts at the given time for the new region's wells; the overview's x axis starts
        /// there in any mode.
        /// </summary>
        protected override void UpdatePlateRegion(long timeStamp)
        {
            if (exploreRunning)
            {
                spikeDetector.ResetBuffer();
                channelSelector.Start(timeStamp, GetCurrentRegionWellIDs(), spikeDetector.Settings, true);
            }

            OverviewDisplay.Display.SetXAxisMin(timeStamp);
        }

        /// <summary>
        /// Pushes a new experiment ID into settings and instruments. The null-conditional calls let
        /// it run before the instruments exist; currentWellID keeps its number under the new ID.
        /// </summary>
        protected override void SetExperimentGuid(Guid experiment)
        {
            ApplicationSettings?.SetExperimentGuid(experiment);

            spikeDetector?.SetExperimentGuid(experiment);
            spikeAnalyzer?.SetExperimentGuid(experiment);
            burstDetector?.SetExperimentGuid(experiment);
            channelSelector?.SetExperimentGuid(experiment);
            networkBurstDetector?.SetExperimentGuid(experiment);
            currentWellID = new WellIdentifier(experiment, currentWellID.ID);
        }

        /// <summary>
        /// The latest time all three stages have reached, their minimum; e.g. detector 900,
        /// analyzer 850, burst detector 870 gives 850.
        /// </summary>
        public override long GetLastAnalyzedTimestamp()
        {
            return Math.Min(spikeDetector.CurrentTimeStamp,
                            Math.Min(
                                spikeAnalyzer.CurrentTimeStamp,
                                burstDetector.CurrentTimeStamp));
        }

        /// <summary>
        /// Wells that own any electrode of the defined or inverted stimulation pattern. Electrodes
        /// not on a well are dropped and each well appears once.
        /// </summary>
        private List<WellIdentifier> GetWellsWithStimulation()
        {
            List<int> stimulationElectrodes = new List<int>();
            stimulationElectrodes.AddRange(ApplicationSettings.StimulatorSettings.StimulationElectrodeIDsDefinedPattern);
            stimulationElectrodes.AddRange(ApplicationSettings.StimulatorSettings.StimulationElectrodeIDsInvertedPattern);

            return
                stimulationElectrodes.Select(x => plateInfo.GetWell(x))
                    .Where(x => x != null)
                    .Select(x => x.ID)
                    .Distinct()
                    .Select(x => GetWellID(x))
                    .ToList();
        }

        /// <summary>
        /// Wells activated for the given LED; an LED with no entry gives an empty list.
        /// </summary>
        private List<WellIdentifier> GetWellsWithLedStimulation(int led)
        {
            List<int> stimulationWells = new List<int>();
            if (ApplicationSettings.LedStimulatorSettings.StimulusDefinition.ActiveWells.ContainsKey(led))
            {
                stimulationWells = ApplicationSettings.LedStimulatorSettings.StimulusDefinition.ActiveWells[led].ToList();
            }
            
            return stimulationWells.Select(x => GetWellID(x)).ToList();
        }

        /// <summary>
        /// All spike time stamps of the well's channels, keyed by channel ID. Channels without
        /// results are left out, and each list is a new List built with ToList.
        /// </summary>
        private Dictionary<int, List<long>> GetWellTimeStamps(WellIdentifier wellID)
        {
            Dictionary<int, List<long>> timeStamps = new Dictionary<int, List<long>>();
            foreach (InfoElectrode electrode in plateInfo.Wells[wellID.ID].RecordingElectrodes)
            {
                List<long> channelTimeStamps = GetSpikeTimeStamps(electrode.ChannelID);
                if (channelTimeStamps != null)
                {
                    timeStamps.Add(electrode.ChannelID, channelTimeStamps.ToList());
                }
            }

            return timeStamps;
        }

        /// <summary>
        /// Same as the overload above, limited to spikes from preTriggerTimeStamp onward.
        /// </summary>
        private Dictionary<int, List<long>> GetWellTimeStamps(WellIdentifier wellID, long preTriggerTimeStamp)
        {
            Dictionary<int, List<long>> timeStamps = new Dictionary<int, List<long>>();
            foreach (InfoElectrode electrode in plateInfo.Wells[wellID.ID].RecordingElectrodes)
            {
                List<long> channelTimeStamps = GetSpikeTimeStamps(electrode.ChannelID, preTriggerTimeStamp);
                if (channelTimeStamps != null)
                {
                    timeStamps.Add(electrode.ChannelID, channelTimeStamps.ToList());
                }
            }

            return timeStamps;
        }

        /// <summary>
        /// Triggers the analyzer for wells whose trigger source matches. A channel not yet in
        /// continuous mode is switched to continuous mode with this time as its only trigger; a
        /// channel already in that mode starts a new repeat at this time.
        /// </summary>
        private void TriggerSpikeAnalyzer(long timeStamp, List<WellIdentifier> stimulatedWells, enAnalysisTriggerSource source)
        {
            foreach (WellIdentifier wellID in stimulatedWells)
            {
                if (spikeAnalyzer.Settings.AlgorithmSettings[wellID].TriggerSource == source)
                {
                    foreach (InfoElectrode electrode in plateInfo.Wells[wellID.ID].RecordingElectrodes)
                    {
                        if (spikeAnalyzer.GetAnalysisMode(electrode.ChannelID) !=
                            SpikeAnalyzerAlgorithm.enAnalysisMode.Continuous)
                        {
                            spikeAnalyzer.SetAnalysisMode(electrode.ChannelID, new List<long> { timeStamp },
                                SpikeAnalyzerAlgorithm.enAnalysisMode.Continuous);
                        }
                        else
                        {
                            spikeAnalyzer.StartNewRepeat(electrode.ChannelID, timeStamp);
                        } 
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the compound's results while keeping selections, then updates its series in the
        /// display and in results; the rebuild must come first because it clears the compound's
        /// entry.
        /// </summary>
        public override void SetDilutionSeries(int compoundID, DilutionSeries newDilutionSeries)
        {
            ResetResultsStructureCompound(compoundID, true);
            DoseResponseDisplay.SetDilutionSeries(compoundID, newDilutionSeries);
            results.Compounds[compoundID].SetDilutionSeries(newDilutionSeries);
        }

        /// <summary>
        /// Removes per-channel and per-well instruments from all five analyzers; AddAllInstruments
        /// puts them back.
        /// </summary>
        private void RemoveAllInstruments()
        {
            spikeDetector.RemoveAllDetectors();
            spikeAnalyzer.RemoveAllAnalyzers();
            burstDetector.RemoveAllDetectors();
            channelSelector.RemoveAllSelectors();
            networkBurstDetector.RemoveAllDetectors();
        }

        /// <summary>
        /// Adds instruments for every recorded channel, but only with a defined plate layout. The
        /// detector gets all channels first; then, group by group, each channel gets an analyzer
        /// and burst detector, and each group, a well, gets a channel selector and network burst
        /// detector.
        /// </summary>
        private void AddAllInstruments()
        {
            if (plateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined)
            {
                foreach (int groupID in DataSourceSettings.OutputStreamElectrodeData.Entities.GetGroupIDs())
                {
                    foreach (int channelID in DataSourceSettings.OutputStreamElectrodeData.Entities.GetIDs(groupID))
                    {
                        spikeDetector.AddDetector(channelID);
                    }
                }

                foreach (int groupID in DataSourceSettings.OutputStreamElectrodeData.Entities.GetGroupIDs())
                {
                    foreach (int channelID in DataSourceSettings.OutputStreamElectrodeData.Entities.GetIDs(groupID))
                    {
                        spikeAnalyzer.AddAnalyzer(channelID);
                        burstDetector.AddDetector(channelID);
                    }

                    channelSelector.AddSelector(GetWellID(groupID));
                    networkBurstDetector.AddDetector(GetWellID(groupID));
                }
            }
        }

        /// <summary>
        /// Refreshes results and signals the end of analysis only when signalFinished is true.
        /// </summary>
        public override void PerformPostDoseAnalysis(List<int> wellsForAnalysis, bool signalFinished = true)
        {
            if (signalFinished)
            {
                UpdateResults();
                SignalAnalysisFinished();
            }
        }

        /// <summary>
        /// Restarts automatic channel selection for the region's wells at the current time, but
        /// only during explore.
        /// </summary>
        private void OnButtonRunAutomaticChannelSelectionClicked(object sender,
            SpikeProcessingSettingsViewModel.SelectChannelEventArgs e)
        {
            if (exploreRunning)
            {
                channelSelector.Start(currentTimeStamp, GetCurrentRegionWellIDs(), spikeDetector.Settings, false);
            }
        }

        /// <summary>
        /// Polls each well of the current region and starts a selection task for every well whose
        /// selector reports finished at the given time.
        /// </summary>
        public override void CheckAutomaticChannelSelection(long timeStamp)
        {
            foreach (WellIdentifier wellID in GetCurrentRegionWellIDs())
            {
                if (channelSelector.IsFinished(wellID, timeStamp))
                {
                    int selectedChannel = channelSelector.SelectedChannel(wellID);
                    // Channel selection runs off the calling thread, one well at a time, and reads
                    // the current dose index when it runs.
                    Task.Factory.StartNew(() => { lock (channelSelectionLock) DoAutomaticChannelSelection(wellID, selectedChannel); });
                }
            }
        }

        /// <summary>
        /// Applies the selector's result to results for the current dose. It does nothing when the
        /// well is unknown, when overwriting is off and a selection already exists, or when the
        /// selector returned -1. Otherwise the old border is removed and the new channel is marked.
        /// </summary>
        private void DoAutomaticChannelSelection(WellIdentifier wellID, int selectedChannel)
        {
            ResultsAccessInfo accessInfo = GetResultsAccessInfo(wellID, currentDoseIndex);

            if (accessInfo == null)
            {
                return;
            }

            List<int> oldSelectedChannels = new List<int>();
            if (results.Compounds[accessInfo.CompoundID].SelectedChannels.ContainsKey(accessInfo.Well))
            {
                oldSelectedChannels = results.Compounds[accessInfo.CompoundID].SelectedChannels[accessInfo.Well];
            }

            if (SkipAutomaticChannelSelectionForWell(wellID, oldSelectedChannels))
            {
                return;
            }

            if (selectedChannel != -1)
            {
                foreach (int oldChannel in oldSelectedChannels)
                {
                    UnMarkChannelInDisplay(oldChannel);
                }

                results.Compounds[accessInfo.CompoundID]
                    .SetResultChannelForWell(accessInfo.Well, selectedChannel);

                MarkChannelInDisplay(selectedChannel);
            }
        }

        /// <summary>
        /// True when the well already has a selection that must not be overwritten.
        /// </summary>
        private bool SkipAutomaticChannelSelectionForWell(WellIdentifier wellID, List<int> oldSelectedChannels)
        {
            return !channelSelector.OverwriteSelectionEnabled(wellID) && oldSelectedChannels.Count > 0;
        }

        /// <summary>
        /// Central fan-out for one batch of spike time stamps from one channel. Spikes are drawn as
        /// events, stored in the results segment that holds the first time stamp, and passed as one
        /// packet to the analyzer and burst detector.
        /// </summary>
        private void OnSpikeDetectorTimeStamps(object sender, SpikeDetectorAlgorithm.SpikeTimeStampsEventArgs e)
        {
            List<long> spikeTimeStamps = e.TimeStamps;
            int chID = e.ID;

            // Default well with an empty Guid; it stays so when the batch is empty or the channel
            // has no results, so the PSTH check below fails and explore selection receives this
            // default well.
            WellIdentifier wellID = new WellIdentifier(Guid.Empty, 0);
            if (spikeTimeStamps.Count > 0 &&
                DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(chID))
            {
                int groupID = DataSourceSettings.OutputStreamElectrodeData.Entities.GetItem(chID).GroupID;

                if (DisplayData)
                {
                    // The packet spans from the smallest to the largest time stamp of the batch.
                    DataTimeStamp packet = new DataTimeStamp(chID,
                        spikeTimeStamps.Min(),
                        spikeTimeStamps.Max(),
                        false,
                        spikeTimeStamps.ToArray());

                    RawDataDisplay.AddEventsForTimeStamps(chID, packet);
                }

                ResultsAccessInfo accessInfo = GetResultsAccessInfo(groupID, currentDoseIndex);
                if (accessInfo != null)
                {
                    // The whole batch goes into the segment found for its first time stamp, e.g. a
                    // batch at 1,000 to 1,400 lands in the segment containing 1,000.
                    ResultsSegment segment = results.Compounds[accessInfo.CompoundID]
                        .GetWellSegmentForTimestamp(new WellResultAddress(accessInfo.Dose, accessInfo.Well), spikeTimeStamps[0]);
                    if (segment != null)
                    {
                        if (results.Compounds[accessInfo.CompoundID].Contains(accessInfo.Dose, accessInfo.Well,
                            segment.ID, chID))
                        {
                            ChannelResultAddress channelResultAddress = new ChannelResultAddress(accessInfo.Dose, accessInfo.Well, segment.ID, chID);
                            results.Compounds[accessInfo.CompoundID].AddSpikeTimeStamps(channelResultAddress, spikeTimeStamps);
                        }
                    }
                    wellID = accessInfo.Well;
                }
            }

            // The analyzer and burst detector get the packet for every batch, including empty
            // ones, with the detector's From and To.
            Dictionary<int, RawDataPacket<long>> asPacket = WrapSpikeTimeStampsInRawDataPacket(chID, spikeTimeStamps, e.From, e.To);

            spikeAnalyzer.Work(asPacket);
            burstDetector.Work(asPacket);

            if (DisplayData)
            {
                if (wellID == currentWellID)
                {
                    PSTHDisplay.Work(asPacket);
                }
            }

            if (exploreRunning)
            {
                channelSelector.AddSpikeTimestamps(wellID, asPacket);
            }
        }

        /// <summary>
        /// Thresholds are redrawn only when they belong to the channel on screen.
        /// </summary>
        private void OnSpikeDetectorThresholds(object sender, SpikeDetectorAlgorithm.SpikeThresholdsEventArgs spikeThresholdsEventArgs)
        {
            if (spikeThresholdsEventArgs.ID == currentChannelID)
            {
                ResetThresholdLines();
            }
        }

        /// <summary>
        /// Passes non-empty cutout batches on to the base signal, the segment display and, during
        /// explore, the channel selector of the channel's well.
        /// </summary>
        private void OnSpikeDetectorCutout(object sender, SpikeDetectorAlgorithm.SpikeEventArgs spikeEventArgs)
        {
            if (spikeEventArgs.Spikes.Count > 0)
            {
                int channelID = spikeEventArgs.ID;
                List<Spike> spikes = spikeEventArgs.Spikes;
                SignalNewSpikes(spikeDetector.Settings.OutputSegmentStream.Stream, spikeDetector.Settings.OutputSegmentStream.DataSubType, channelID, spikes);

                Dictionary<int, RawDataPacket<int>> dataPacket = WrapSpikesInRawDataPacket(channelID, spikes);

                SegmentDisplay.Work(dataPacket);

                if (exploreRunning)
                {
                    WellIdentifier wellID = GetWellID(plateInfo.GetWell(channelID).ID);
                    channelSelector.AddSpikeCutouts(wellID, dataPacket);
                }
            }
        }

        /// <summary>
        /// Wraps spikes into one packet for the channel. Chunks are keyed 0, 1, 2 in list order,
        /// and the packet range is the last spike's pre and post interval, with the pre interval
        /// negated; an empty list would give 0 and 0.
        /// </summary>
        private Dictionary<int, RawDataPacket<int>> WrapSpikesInRawDataPacket(int chID, List<Spike> spikes)
        {
            Dictionary<int, RawDataPacket<int>> dataPacket = new Dictionary<int, RawDataPacket<int>>();
            Dictionary<int, DataChunk<int>> datachunkPacket = new Dictionary<int, DataChunk<int>>();
            int i = 0;
            long preTrigger = 0;
            long postTrigger = 0;
            foreach (Spike spike in spikes)
            {
                DataChunk<int> dataChunk = new DataChunk<int>(chID, spike.Timestamp, false, spike.Cutout.ToArray());
                datachunkPacket.Add(i++, dataChunk);
                preTrigger = -spike.PreInterval;
                postTrigger = spike.PostInterval;
            }
            RawDataPacket<int> packet = new RawDataPacket<int>(preTrigger, postTrigger, datachunkPacket);
            dataPacket.Add(chID, packet);

            return dataPacket;
        }

        /// <summary>
        /// Reacts to detector setting changes by the name of the last changed property. For the
        /// current well, pre or post trigger changes update the cutout window and threshold or
        /// detection type changes redraw thresholds. For other wells, pre or post trigger changes
        /// clear those wells' stored segments.
        /// </summary>
        private void OnSpikeDetectorSettingChanged(object sender,
            BaseInstrumentSettings<SpikeDetectorAlgorithmSettings>.WellResetEventArgs e)
        {
            if (e.Well == currentWellID)
            {
                if (e.LastChanged == "PreTrigger" || e.LastChanged == "PostTrigger")
                {
                    SegmentDisplay.SetPrePostInterval(e.Settings.PreTrigger, e.Settings.PostTrigger);
                }

                if (e.LastChanged == "FallingThreshold" || e.LastChanged == "RisingThreshold" || e.LastChanged == "DetectionType")
                {
                    ResetThresholdLines();
                }
            }
            else 
            {
                if (e.LastChanged == "PreTrigger" || e.LastChanged == "PostTrigger")
                {
                    foreach (InfoElectrode electrode in plateInfo.Wells[e.Settings.ID].RecordingElectrodes)
                    {
                        ((MeaTraceAndTChartCutouts)SegmentDisplay.Display).ClearStoredSegments(electrode.ChannelID);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the histogram when displaying and always stores it in results for the channel's
        /// well at the current dose.
        /// </summary>
        private void OnSpikeAnalyzerPSTH(object sender, SpikeAnalyzerAlgorithm.PSTHEventArgs e)
        {
            if (DisplayData)
            {
                PSTHDisplay.Display.SetHistogram(e.ID, e.PSTH);
            }

            int chID = e.ID;

            if (DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(chID))
            {
                int groupID = DataSourceSettings.OutputStreamElectrodeData.Entities.GetItem(chID).GroupID;

                ResultsAccessInfo accessInfo = GetResultsAccessInfo(groupID, currentDoseIndex);
                if (accessInfo != null)
                {
                    results.Compounds[accessInfo.CompoundID]
                        .SetPSTH(accessInfo.Dose, accessInfo.Well, chID, e.PSTH);
                }
            }
        }

        /// <summary>
        /// Continuous histograms only go to the display; they are not stored.
        /// </summary>
        private void OnSpikeAnalyzerContinuous(object sender, SpikeAnalyzerAlgorithm.ContinuousHistogramEventArgs e)
        {
            if (DisplayData)
            {
                PSTHDisplay.Display.SetContinuousHistogram(e.ID, e.ContinuousBins);
            }
        }

        /// <summary>
        /// One packet for one channel, with a single chunk that starts at from and holds all time
        /// stamps.
        /// </summary>
        private Dictionary<int, RawDataPacket<long>> WrapSpikeTimeStampsInRawDataPacket(int chID, List<long> timeStamps, long from, long to)
        {
            Dictionary<int, RawDataPacket<long>> dataPacket = new Dictionary<int, RawDataPacket<long>>();
            Dictionary<int, DataChunk<long>> dataChunkPacket = new Dictionary<int, DataChunk<long>>();
            DataChunk<long> datachunk = new DataChunk<long>(chID, from, false, timeStamps.ToArray());
            dataChunkPacket.Add(chID, datachunk);
            RawDataPacket<long> packet = new RawDataPacket<long>(from, to, dataChunkPacket);
            dataPacket.Add(chID, packet);
            return dataPacket;
        }

        /// <summary>
        /// One packet per channel, each covering from to to, keyed by channel ID; each chunk starts
        /// at from.
        /// </summary>
        private Dictionary<int, RawDataPacket<long>> WrapSpikeTimeStampsInRawDataPacket(Dictionary<int, List<long>> timeStamps, long from, long to)
        {
            Dictionary<int, RawDataPacket<long>> dataPacket = new Dictionary<int, RawDataPacket<long>>();
            Dictionary<int, DataChunk<long>> dataChunkPacket = new Dictionary<int, DataChunk<long>>();
            foreach (var waveletTimeStamp in timeStamps.Keys)
            {
                DataChunk<long> datachunk = new DataChunk<long>(waveletTimeStamp, from, false, timeStamps[waveletTimeStamp].ToArray());
                dataChunkPacket.Add(waveletTimeStamp, datachunk);
                RawDataPacket<long> packet = new RawDataPacket<long>(from, to, dataChunkPacket);
                dataPacket.Add(waveletTimeStamp, packet);
            }
            return dataPacket;
        }

        /// <summary>
        /// After analyzer settings for a well reset, the PSTH is rescaled if that well is current,
        /// and every stored spike of the well is replayed through the analyzer on a background task
        /// from 0 to currentTimeStamp. As an async void handler, exceptions from the task are not
        /// returned to the caller.
        /// </summary>
        private async void OnSpikeAnalyzerReset(object sender,
            BaseInstrumentSettings<SpikeAnalyzerAlgorithmSettings>.WellResetEventArgs e)
        {
            if (plateInfo.Wells.ContainsKey(e.Settings.ID))
            {
                if (DisplayData)
                {
                    if (e.Well == currentWellID)
                    {
                        SpikeAnalyzerAlgorithmSettings settings = (SpikeAnalyzerAlgorithmSettings)e.Settings;
                        PSTHDisplay.ResetForNewAnalyzerSettings(settings.BinWidth, settings.PreTriggerDuration,
                            settings.PostTriggerDuration);
                    }
                }

                await Task.Factory.StartNew(() =>
                {
                    foreach (InfoElectrode electrode in plateInfo.Wells[e.Settings.ID].RecordingElectrodes)
                    {
                        List<long> timeStampsBeforeCurrentTimeStamp = GetSpikeTimeStamps(electrode.ChannelID);
                        if (timeStampsBeforeCurrentTimeStamp != null)
                        {
                            Dictionary<int, RawDataPacket<long>> asPacket = WrapSpikeTimeStampsInRawDataPacket(electrode.ChannelID, timeStampsBeforeCurrentTimeStamp, 0, currentTimeStamp);
                            spikeAnalyzer.DoWork(asPacket);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Answers the analyzer's request with the channel's stored spikes from the requested time
        /// up to currentTimeStamp.
        /// </summary>
        private void OnSpikeAnalyzerRequestTimeStamps(object sender, SpikeAnalyzerAlgorithm.RequestTimeStampsEventArgs obj)
        {
            List<long> timeStampsBeforeCurrentTimeStamp = GetSpikeTimeStamps(obj.ID, obj.From);
            if (timeStampsBeforeCurrentTimeStamp != null)
            {
                spikeAnalyzer.AddPreTriggerTimeStamps(WrapSpikeTimeStampsInRawDataPacket(obj.ID, timeStampsBeforeCurrentTimeStamp, obj.From, currentTimeStamp));
            }
        }

        /// <summary>
        /// A new burst gets a marker and is passed to the network burst detector.
        /// </summary>
        private void OnBurstDetectorBurstStart(object sender, BurstDetectorAlgorithm.BurstEventArgs e)
        {
            if (DisplayData)
            {
                RawDataDisplay.AddEventMarker(e.ChannelID, e.Burst.Timestamp);
            }

            networkBurstDetector.CollectBurst(e.ChannelID, e.Burst);
        }

        /// <summary>
        /// Stretches the channel's burst marker to the burst's current end.
        /// </summary>
        private void OnBurstDetectorBurstUpdate(object sender, BurstDetectorAlgorithm.BurstEventArgs e)
        {
            if (DisplayData)
            {
                RawDataDisplay.Display.ExtendDurationMarker(RawDataDisplay.Settings.GetInternalEventID(e.ChannelID),
                    e.Burst.Timestamp, e.Burst.Timestamp + e.Burst.Duration);
            }
        }

        /// <summary>
        /// Finalises the marker, stores the burst in the results segment holding its start time,
        /// and passes the burst to the network burst detector again. Channels not on a well stop
        /// after the marker update.
        /// </summary>
        private void OnBurstDetectorBurstEnd(object sender, BurstDetectorAlgorithm.BurstEventArgs e)
        {
            if (DisplayData)
            {
                RawDataDisplay.Display.ExtendDurationMarker(RawDataDisplay.Settings.GetInternalEventID(e.ChannelID),
                    e.Burst.Timestamp, e.Burst.Timestamp + e.Burst.Duration);
            }

            InfoWell well = plateInfo.GetWell(e.ChannelID);

            if (well == null)
            {
                return;
            }

            ResultsAccessInfo accessInfo = GetResultsAccessInfo(well.ID, currentDoseIndex);

            if (accessInfo != null
                && results.Contains(accessInfo.CompoundID))
            {
                bool isLastBurst = false;
                ResultsSegment segment = results.Compounds[accessInfo.CompoundID]
                    .GetWellSegmentForTimestamp(new WellResultAddress(accessInfo.Dose, accessInfo.Well), e.Burst.Timestamp);
                if (segment != null)
                {
                    if (results.Compounds[accessInfo.CompoundID].Contains(accessInfo.Dose, accessInfo.Well,
                        segment.ID, e.ChannelID))
                    {                        
                        ChannelResultAddress channelResultAddress = new ChannelResultAddress(accessInfo.Dose, accessInfo.Well, segment.ID, e.ChannelID);
                        // In explore mode, if the channel's last stored burst began before the
                        // last region switch, the new burst is stored with isLastBurst true.
                        if (exploreRunning)
                        {
                            List<Burst> lastChannelBursts =
                                results.Compounds[accessInfo.CompoundID].GetSpikeBursts(channelResultAddress);
                            if (lastChannelBursts.Count > 0 && lastChannelBursts.Last().Timestamp < lastPlateRegionSwitchTimestamp)
                            {
                                isLastBurst = true;
                            }
                        }
                        results.Compounds[accessInfo.CompoundID]
                            .AddSpikeBurst(channelResultAddress, e.Burst, isLastBurst);
                    }
                }
            }

            networkBurstDetector.CollectBurst(e.ChannelID, e.Burst);
        }

        /// <summary>
        /// Rebuilds the PSTH display for a well from the analyzer's histograms and triggers and all
        /// stored spikes from 0 to currentTimeStamp. Wells not in results at the current dose are
        /// skipped.
        /// </summary>
        private void RecomputePSTH(WellIdentifier wellID)
        {
            if (NotContainedInResults(wellID))
            {
                return;
            }

            Dictionary<int, PSTH> psths = new Dictionary<int, PSTH>();
            Dictionary<int, List<long>> triggers = new Dictionary<int, List<long>>();

            foreach (InfoElectrode electrode in plateInfo.Wells[wellID.ID].RecordingElectrodes)
            {
                PSTH psth = spikeAnalyzer.GetHistogram(electrode.ChannelID);
                psths.Add(electrode.ChannelID, psth);
                List<long> trigger =
                    spikeAnalyzer.GetTriggerTimeStamps(electrode.ChannelID);
                triggers.Add(electrode.ChannelID, trigger);
            }

            Dictionary<int, List<long>> wellTimeStamps = GetWellTimeStamps(wellID);

            PSTHDisplay.Clear();
            PSTHDisplay.SetHistograms(psths);
            PSTHDisplay.SetTriggerTimeStamps(triggers);
            PSTHDisplay.DoWork(WrapSpikeTimeStampsInRawDataPacket(wellTimeStamps, 0, currentTimeStamp));


            //adjust pre/post trigger 
            if (PSTHDisplay.Display.Settings.DisplayMode == PSTHPlotSettings.enDisplayMode.Triggered)
            {
                // In triggered mode the x axis runs from minus the pre-trigger to the post-trigger
                // of the current well's settings.
                PSTHDisplay.SetXAxisLimits(
                    -1 * spikeAnalyzer.Settings.AlgorithmSettings[currentWellID].PreTriggerDuration,
                    spikeAnalyzer.Settings.AlgorithmSettings[currentWellID].PostTriggerDuration);
            }
        }

        /// <summary>
        /// Shows a well in the PSTH. The mode is taken from the well's first channel: continuous
        /// clears the display and starts a trace per channel at its first trigger, otherwise
        /// triggered mode is used. The PSTH is then recomputed. Nothing happens when not displaying
        /// or when the analyzer has no settings or analyzer for the well.
        /// </summary>
        private void SetWellInPSTH(WellIdentifier wellID)
        {
            if (!DisplayData)
            {
                return;
            }
            List<int> signalStreamIDs = plateInfo.Wells[wellID.ID].RecordingElectrodes.Select(x => x.ChannelID).ToList();
            PSTHDisplay.SetWell(wellID.ID, signalStreamIDs);

            if (spikeAnalyzer.Settings.Contains(wellID))
            {
                PSTHDisplay.Display.Settings.HistogramBinWidth =
                    spikeAnalyzer.Settings.AlgorithmSettings[wellID].BinWidth;

                int firstChID = signalStreamIDs[0];

                if (spikeAnalyzer.GetAnalyzerIDs().Contains(firstChID))
                {
                    if (spikeAnalyzer.GetAnalysisMode(firstChID) == SpikeAnalyzerAlgorithm.enAnalysisMode.Continuous)
                    {
                        PSTHDisplay.Display.Settings.DisplayMode = PSTHPlotSettings.enDisplayMode.Continuous;

                        PSTHDisplay.Display.ClearAllData();
                        foreach (int channelID in signalStreamIDs)
                        {
                            List<long> triggerTimeStamps = spikeAnalyzer.GetTriggerTimeStamps(channelID);
                            if (triggerTimeStamps.Count > 0)
                            {
                                PSTHDisplay.Display.StartNewTrace(channelID, triggerTimeStamps[0]);
                            }
                        }
                    }
                    else
                    {
                        PSTHDisplay.Display.Settings.DisplayMode =
                            PSTHPlotSettings.enDisplayMode.Triggered;
                    }

                    RecomputePSTH(wellID);
                }
            }
        }

        /// <summary>
        /// Select switches the current channel across displays, unless it is already current.
        /// Include and Exclude add or remove the channel from the recorded electrode set, only
        /// outside experiments and only when the set does not already reflect the change.
        /// </summary>
        private void OnRawDataDisplayEvtChannelClick(object sender,
            Branelor.MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs obj)
        {
            if (obj.State == Branelor.MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs.enState.Select && currentChannelID != obj.ChID)
            {
                SetCurrentChannel(obj.ChID);
                SegmentDisplay.Display.SelectChannel(obj.ChID, true);
                ResetThresholdLines();
                ParameterDisplaySetChannel(obj.ChID);
                OverviewDisplay.Display.SelectChannel(obj.ChID);
            }
            else if (obj.State == Branelor.MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs.enState.Include)
            {
                if (!DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(obj.ChID) && !experimentRunning)
                {
                    List<int> newSelectedChannels = DataSourceSettings.OutputStreamElectrodeData.Entities.GetIDs();
                    newSelectedChannels.Add(obj.ChID);

                    DataSourceSettings.SetSelectedElectrodes(newSelectedChannels);

                    SegmentDisplay.Display.IncludeChannel(obj.ChID, true);
                }
            }
            else if (obj.State == Branelor.MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs.enState.Exclude)
            {
                if (DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(obj.ChID) && !experimentRunning)
                {
                    List<int> newSelectedChannels = DataSourceSettings.OutputStreamElectrodeData.Entities.GetIDs();
                    newSelectedChannels.Remove(obj.ChID);

                    DataSourceSettings.SetSelectedElectrodes(newSelectedChannels);

                    SegmentDisplay.Display.IncludeChannel(obj.ChID, false);
                }
            }
        }

        /// <summary>
        /// The old channel is detached from result events before the new one is attached, so values
        /// from one channel at a time reach the parameter display.
        /// </summary>
        private void ParameterDisplaySetChannel(int chID)
        {
            DisconnectParameterDisplayFromChannel(ParameterDisplay.Settings.SelectedChannel);
            ParameterDisplay.Settings.SelectedChannel = chID;
            ConnectParameterDisplayWithChannel(chID);
        }

        private void OnRawDataDisplayMeaIDChanged(object sender, BaseDisplaySettings.ResetEventArgs obj)
        {
            ResetThresholdLines();
        }

        /// <summary>
        /// Draws draggable threshold lines for the current channel when its well uses falling and
        /// rising thresholds. The rising line uses the channel ID and the falling line uses minus
        /// the channel ID minus one, so both can exist at once; lines cannot be moved during an
        /// experiment.
        /// </summary>
        private void ResetThresholdLines()
        {
            RawDataDisplay.Display.RemoveAllColorLines();

            if (spikeDetector.Settings.Contains(currentWellID)
                && spikeDetector.GetDetectorIDs().Contains(currentChannelID)
                && spikeDetector.Settings.AlgorithmSettings[currentWellID].DetectionType == SpikeDetectorAlgorithm.enDetectionType.FallingAndRisingThreshold)
            {
                if (spikeDetector.Settings.AlgorithmSettings[currentWellID].RisingThreshold &&
                    spikeDetector.Settings.AlgorithmSettings[currentWellID].RisingThresholdValues.ContainsKey(
                        currentChannelID))
                {
                    RawDataDisplay.Display.AddColorLine(currentChannelID, ColorLineTool.enLineOrientation.Horizontal, Color.Red, "Rising threshold");
                    RawDataDisplay.Display.SetColorLinePosition(currentChannelID, spikeDetector.Settings.AlgorithmSettings[currentWellID].RisingThresholdValues[currentChannelID]);
                    RawDataDisplay.Display.SetColorLineVisible(currentChannelID, true);
                    RawDataDisplay.Display.SetColorLineMovable(currentChannelID, !experimentRunning);
                }

                if (spikeDetector.Settings.AlgorithmSettings[currentWellID].FallingThreshold &&
                    spikeDetector.Settings.AlgorithmSettings[currentWellID].FallingThresholdValues.ContainsKey(
                        currentChannelID))
                {
                    // Channel 5 gives -6 and channel 0 gives -1, so the falling line's ID is
                    // always negative and never equals a channel ID.
                    int fallingThreaholdChID = -1 * currentChannelID - 1;
                    RawDataDisplay.Display.AddColorLine(fallingThreaholdChID, ColorLineTool.enLineOrientation.Horizontal, Color.Blue, "Falling threshold");
                    RawDataDisplay.Display.SetColorLinePosition(fallingThreaholdChID, spikeDetector.Settings.AlgorithmSettings[currentWellID].FallingThresholdValues[currentChannelID]);
                    RawDataDisplay.Display.SetColorLineVisible(fallingThreaholdChID, true);
                    RawDataDisplay.Display.SetColorLineMovable(fallingThreaholdChID, !experimentRunning);
                }
            }
        }

        /// <summary>
        /// Turns a dragged line back into a threshold: the channel ID sets the rising threshold,
        /// and minus the ID minus one, e.g. -6 to 5, sets the falling threshold.
        /// </summary>
        private void OnRawDataDisplayLineDragged(object sender, ColorLineTool.LinePositionEventArgs e)
        {
            if (e.ID == currentChannelID)
            {
                spikeDetector.SetRisingThreshold(e.ID, e.Position);
            }
            else if(e.ID == -1 * currentChannelID - 1)
            {
                spikeDetector.SetFallingThreshold(-e.ID - 1, e.Position);
            }

            if (e.Finished)
            {
                RawDataDisplay.Display.SetTChartCursor(Cursors.Default);
            }
        }

        /// <summary>
        /// Stores a network burst in the segment holding its start time. During explore, it is
        /// flagged as the last one when the segment's previous network burst began before the last
        /// region switch. For the current well a marker is drawn.
        /// </summary>
        private void OnNetworkBurstDetected(object sender, NetworkBurstDetectorAlgorithm.NetworkBurstEventArgs e)
        {
            ResultsAccessInfo accessInfo = GetResultsAccessInfo(e.ID, currentDoseIndex);
            if (accessInfo != null
                && results.Contains(accessInfo.CompoundID))
            {
                ResultsSegment segment = results.Compounds[accessInfo.CompoundID]
                    .GetWellSegmentForTimestamp(new WellResultAddress(accessInfo.Dose, accessInfo.Well), e.NetworkBurst.Timestamp);
                if (segment != null)
                {
                    bool isLastNetworkBurst = false;
                    if (exploreRunning)
                    {
                        List<NetworkBurst> lastNetworkBursts =
                            results.Compounds[accessInfo.CompoundID].GetNetworkBursts(segment.GetResultAddress());
                        if (lastNetworkBursts.Count > 0 && lastNetworkBursts.Last().Timestamp < lastPlateRegionSwitchTimestamp)
                        {
                            isLastNetworkBurst = true;
                        }
                    }

                    results.Compounds[accessInfo.CompoundID].AddNetworkBurst(segment.GetResultAddress(), e.NetworkBurst, isLastNetworkBurst);

                    if (DisplayData && accessInfo.Well == currentWellID)
                    {
                        List<NetworkBurst> networkBursts =
                            results.Compounds[accessInfo.CompoundID].GetNetworkBursts(segment.GetResultAddress());
                        // The marker fades out when the burst is the first one or the previous
                        // burst ended before this one starts; e.g. previous 1,000 plus 300 ends at
                        // 1,300, so a start at 1,500 fades out and a start at 1,200 does not.
                        bool fadeOut = true;
                        if (networkBursts.Count > 1)
                        {
                            NetworkBurst lastNetworkBurst = networkBursts[networkBursts.Count - 2];
                            fadeOut = lastNetworkBurst.Timestamp + lastNetworkBurst.Duration < e.NetworkBurst.Timestamp;
                        }

                        RawDataDisplay.AddNetworkBurstMarker(e.NetworkBurst.Timestamp, e.NetworkBurst.Duration, fadeOut);
                    }
                }
            }
        }

        /// <summary>
        /// Answers the network burst detector's spike count request for a well, by the requested
        /// mode. None sends no answer and an unknown mode throws ArgumentOutOfRangeException.
        /// </summary>
        private void OnNetworkBurstRequestSpikeCount(object sender, NetworkBurstDetectorAlgorithm.SpikeCountRequestEventArgs e)
        {
            ResultsAccessInfo accessInfo = GetResultsAccessInfo(e.ID, currentDoseIndex);

            // The well size is the number of recording electrodes and goes back with the count.
            int wellSize = plateInfo.Wells[e.ID].RecordingElectrodes.Count;

            if (accessInfo != null && results.Contains(accessInfo.CompoundID))
            {
                switch (e.SpikeCountMode)
                {
                    case NetworkBurstDetectorAlgorithm.enSpikeCountMode.None:
                        break;
                    case NetworkBurstDetectorAlgorithm.enSpikeCountMode.ParticipatingIndividualTimerange:
                        int spikeCountNetworkBurstParticipatingOnly = GetSpikeCountInNetworkBurstParticipatingOnly(accessInfo, e.From, e.To, e.Participating);
                        e.SetSpikeCountCallback(spikeCountNetworkBurstParticipatingOnly, wellSize);
                        break;
                    case NetworkBurstDetectorAlgorithm.enSpikeCountMode.WholeTimerange:
                        int spikeCountNetworkBurstTotalRange = GetSpikeCountInNetworkBurstTotalRange(accessInfo, e.From, e.To);
                        e.SetSpikeCountCallback(spikeCountNetworkBurstTotalRange, wellSize);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }                
            }
        }

        /// <summary>
        /// Sums every recording channel's spikes between from and to in the well's results at the
        /// current dose; 0 when the compound is unknown.
        /// </summary>
        private int GetSpikeCountInNetworkBurstTotalRange(ResultsAccessInfo info, long from, long to)
        {
            if (info != null && results.Contains(info.CompoundID))
            {
                int count = 0;
                foreach (int chID in plateInfo.Wells[info.Well.ID].RecordingElectrodes.Select(x => x.ChannelID))
                {
                    count += results.Compounds[info.CompoundID].GetSpikeTimeStamps(info.Dose, info.Well,
                        chID, from, to, true).Count;
                }

                return count;
            }

            return 0;
        }

        /// <summary>
        /// Counts spikes only while channels take part. Between each pair of consecutive activity
        /// entries, it adds each bursting channel's spikes from the first entry's time up to the
        /// second, plus one for each channel that stops bursting. E.g. channel 3 bursting from 100
        /// to 200 with 4 spikes and not bursting at 200 counts 5. The list must not be empty.
        /// </summary>
        private int GetSpikeCountInNetworkBurstParticipatingOnly(ResultsAccessInfo info, long from, long to,
            List<ChannelBurstActivity> activities)
        {
            if (info != null && results.Contains(info.CompoundID))
            {
                Dictionary<int, List<long>> spikeTimeStampsChannelMode = new Dictionary<int, List<long>>();
                foreach (int chID in plateInfo.Wells[info.Well.ID].RecordingElectrodes.Select(x => x.ChannelID))
                {
                    spikeTimeStampsChannelMode.Add(chID, results.Compounds[info.CompoundID].GetSpikeTimeStamps(info.Dose, info.Well,
                        chID, from, to, true));
                }

                int count = 0;
                ChannelBurstActivity activityStart = activities[0];
                foreach (ChannelBurstActivity activityEnd in activities.Skip(1))
                {
                    foreach (int chID in activityStart.BurstingChannels)
                    {
                        count += spikeTimeStampsChannelMode[chID].Count(x =>
                            x >= activityStart.Timestamp && x < activityEnd.Timestamp);
                        if (!activityEnd.BurstingChannels.Contains(chID))
                        {
                            count++;
                        }
                    }
                    activityStart = activityEnd;
                }

                return count;
            }

            return 0;
        }

        /// <summary>
        /// Marks a selected channel with a blue border, width 5 on the trace displays and 3 on the
        /// overview.
        /// </summary>
        private void MarkChannelInDisplay(int chID)
        {
            RawDataDisplay.Display.SetChannelBorder(chID, Colors.ControlIconBlue, 5);
            SegmentDisplay.Display.SetChannelBorder(chID, Colors.ControlIconBlue, 5);
            OverviewDisplay.Display.SetChannelBorder(chID, Colors.ControlIconBlue, 3);
        }

        /// <summary>
        /// Restores the plain black border of width 1 on all three displays.
        /// </summary>
        private void UnMarkChannelInDisplay(int chID)
        {
            RawDataDisplay.Display.SetChannelBorder(chID, Color.Black, 1);
            SegmentDisplay.Display.SetChannelBorder(chID, Color.Black, 1);
            OverviewDisplay.Display.SetChannelBorder(chID, Color.Black, 1);
        }

        /// <summary>
        /// Clicks on wells outside the current region are ignored; a click on another well in the
        /// region asks to switch well before the channel is selected everywhere.
        /// </summary>
        private void OnOverviewDisplayChannelClick(object sender, RawDataOverviewDisplayControl.ChannelClickedEventArgs e)
        {
            WellIdentifier wellID = GetWellID(plateInfo.GetWell(e.ChannelID).ID);

            if (!GetCurrentRegionWellIDs().Contains(wellID))
            {
                return;
            }
            
            if (wellID != currentWellID)
            {
                SignalSelectWell(wellID);
            }

            SetCurrentChannel(e.ChannelID);
            RawDataDisplay.Display.SelectChannel(e.ChannelID, true);
            SegmentDisplay.Display.SelectChannel(e.ChannelID, true);
            ParameterDisplaySetChannel(e.ChannelID);
            OverviewDisplay.Display.SelectChannel(e.ChannelID);
        }

        /// <summary>
        /// Segment display selection mirrors the raw display's select path, apart from selecting in
        /// the segment display itself.
        /// </summary>
        private void OnSegmentDisplayEvtChannelClick(object sender, Branelor.MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs obj)
        {
            if (obj.State == Branelor.MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs.enState.Select
                && currentChannelID != obj.ChID)
            {
                SetCurrentChannel(obj.ChID);
                RawDataDisplay.Display.SelectChannel(obj.ChID, true);
                ResetThresholdLines();
                ParameterDisplaySetChannel(obj.ChID);
                OverviewDisplay.Display.SelectChannel(obj.ChID);
            }
        }

        private void OnSegmentDisplayMeaIDChanged(object sender, BaseDisplaySettings.ResetEventArgs obj)
        { 
        }

        private void OnRequestStoredSegments(object sender, SegmentDisplay.RequestEventArgs e)
        {
        }

        /// <summary>
        /// Toggles a single result channel for the current well at dose index 0. Clicking the
        /// selected channel clears the selection; clicking another replaces the selection with it,
        /// e.g. [7] then 9 gives [9]. Results are refreshed afterwards.
        /// </summary>
        private void OnChannelSelectButtonClick(object sender, Branelor.MeaTraceAndTChart.MeaTraceAndTChart.ChannelSelectButtonEventArgs e)
        {
            ResultsAccessInfo accessInfo = GetResultsAccessInfo(currentWellID, 0);
            if (accessInfo == null || !results.Contains(accessInfo.CompoundID))
            {
                return;
            }

            List<int> currentSelection = new List<int>();

            if (results.Compounds[accessInfo.CompoundID].SelectedChannels
                .ContainsKey(accessInfo.Well))
            {
                currentSelection =
                    results.Compounds[accessInfo.CompoundID].SelectedChannels[accessInfo.Well];
            }

            int chID;
            try
            {
                chID = e.Channels[0];
            }
            catch (Exception)
            {
                MessageBox.Show("Selecting a new channel didn't work. Please try again later.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (currentSelection.Contains(chID))
            {
                currentSelection.Remove(chID);
                UnMarkChannelInDisplay(chID);
            }
            else
            {
                foreach (int oldChID in currentSelection)
                {
                    UnMarkChannelInDisplay(oldChID);
                }

                currentSelection.Clear();
                currentSelection.Add(chID);
                MarkChannelInDisplay(chID);
            }

            if (currentSelection.Count > 0)
            {
                results.Compounds[accessInfo.CompoundID]
                    .SetResultChannelsForWell(accessInfo.Well, currentSelection);
            }
            else
            {
                results.Compounds[accessInfo.CompoundID]
                    .ClearResultChannelForWell(accessInfo.Well);
            }

            UpdateResults();
        }

        /// <summary>
        /// Redraws the map and copies its creator settings into the overview tool's mean spike
        /// frequency bitmaps.
        /// </summary>
        private void OnMapDisplayMapCreatorSettingChanged(object sender, EventArgs e)
        {
            UpdateMapDisplay();
            OverviewBitmapTool.CopyMappingToolSettings(mappingToolSelectedWell.Settings.MapCreatorSettings, OverviewBitmapTool.enParameter.MeanSpikeFrequency);
        }

        private void OnMapDisplaySizeChanged(object sender, EventArgs e)
        {
            RescaleSelectedWellMapCreator();
            UpdateMapDisplay();
        }

        /// <summary>
        /// Multiwell overview bitmaps are square with the given edge.
        /// </summary>
        public override void RescaleMultiwellMapCreator(int newSize)
        {
            OverviewBitmapTool.Settings.BitmapSize = new Size(newSize, newSize);
        }

        /// <summary>
        /// The selected-well map is square, sized by the smaller of the width and the height less
        /// 50; a 400 by 300 client area gives 250.
        /// </summary>
        private void RescaleSelectedWellMapCreator()
        {
            if (plateInfo.Wells.ContainsKey(currentWellID.ID))
            {
                int squareEdgeLength = Math.Min(MapDisplay.ClientSize.Width, MapDisplay.ClientSize.Height - 50);
                mappingToolSelectedWell.Rescale(squareEdgeLength, squareEdgeLength);
            }
        }

        /// <summary>
        /// Refreshes when the update interval has passed since the last refresh; with interval
        /// 1,000 and last 2,000, the first refresh comes at currentTimeStamp 3,000 or later.
        /// </summary>
        private void CheckForNewMap()
        {
            if (lastMapUpdate + MapDisplay.Settings.UpdateInterval <= currentTimeStamp)
            {
                UpdateMapDisplay();
            }
        }

        /// <summary>
        /// Updates the network burst view and the mean activity maps of every well known to results
        /// at the current dose.
        /// </summary>
        private void UpdateMapDisplay()
        {
            //do not update if showing wrong well if not disply data and not exceeding display window
            bool doUpdateNetworkBurstView = DisplayData
                                            && currentTimeStamp >= MapDisplay.Settings.UpdateInterval;
            // The mean activity maps need a full window of data: nothing is drawn before
            // currentTimeStamp reaches WindowWidth.
            bool doUpdateMeanCenterOfActivity = DisplayData
                                                && currentTimeStamp >= MapDisplay.Settings.WindowWidth;

            // lastMapUpdate moves only when something will be drawn.
            if (doUpdateNetworkBurstView || doUpdateMeanCenterOfActivity)
            {
                lastMapUpdate = currentTimeStamp;
            }
            else
            {
                return;
            }

            foreach (var wellID in plateInfo.Wells.Keys)
            {
                if (NotContainedInResults(GetWellID(wellID)))
                {
                    continue;
                }

                if (doUpdateNetworkBurstView)
                {
                    // Network burst view counts bursts in the last update interval.
                    int networkBurstCountNetworkBurstView =
                        GetNetworkBurstCount(wellID, currentTimeStamp - MapDisplay.Settings.UpdateInterval);
                    OverviewBitmapTool.ExtractNetworkBurstEventBitmap(wellID, networkBurstCountNetworkBurstView);
                }

                if (doUpdateMeanCenterOfActivity)
                {
                    Dictionary<int,int> channelsSpikeCounts = new Dictionary<int, int>();
                    Dictionary<int,int> channelsBurstCounts = new Dictionary<int, int>();

                    // Spike and burst counts are taken per channel over the last window; a channel
                    // without results gets no spike count but a burst count of 0.
                    foreach (InfoElectrode electrode in plateInfo.Wells[wellID].RecordingElectrodes)
                    {
                        List<long> spikeTimestamps =
                            GetSpikeTimeStamps(electrode.ChannelID, currentTimeStamp - MapDisplay.Settings.WindowWidth);
                        if (spikeTimestamps != null)
                        {
                            channelsSpikeCounts.Add(electrode.ChannelID, spikeTimestamps.Count);
                        }

                        channelsBurstCounts.Add(electrode.ChannelID, 
                            GetBurstCount(electrode.ChannelID, currentTimeStamp - MapDisplay.Settings.WindowWidth));
                    }

                    Dictionary<int, RawDataPacket<long>> map =
                        WrapSpikeCountsInRawDataPacket(channelsSpikeCounts);

                    // Only the current well goes to the selected-well map; every well goes to the
                    // overview bitmaps.
                    if (GetWellID(wellID) == currentWellID)
                    {
                        mappingToolSelectedWell.Work(map);
                    }
                    OverviewBitmapTool.ExtractBitmap(OverviewBitmapTool.enParameter.MeanSpikeFrequency, map);

                    map = WrapSpikeCountsInRawDataPacket(channelsBurstCounts);
                    OverviewBitmapTool.ExtractBitmap(OverviewBitmapTool.enParameter.MeanBurstFrequency, map);

                    int networkBurstCountMeanSpikeView =
                        GetNetworkBurstCount(wellID, currentTimeStamp - MapDisplay.Settings.WindowWidth);
                    OverviewBitmapTool.ExtractNetworkBurstCountBitmap(wellID, networkBurstCountMeanSpikeView);
                }
            }
        }

        /// <summary>
        /// True when the well has no results at the current dose.
        /// </summary>
        private bool NotContainedInResults(WellIdentifier wellID)
        {
            ResultsAccessInfo accessInfo = GetResultsAccessInfo(wellID, currentDoseIndex);

            return accessInfo == null || !results.Contains(accessInfo.CompoundID, accessInfo.Dose, accessInfo.Well);
        }

        /// <summary>
        /// All spikes of a channel in the default segment at the current dose, or null when results
        /// do not hold it; a missing key is also turned into null.
        /// </summary>
        private List<long> GetSpikeTimeStamps(int chID)
        {
            int wellID = plateInfo.GetWell(chID).ID;

            ResultsAccessInfo accessInfo = GetResultsAccessInfo(wellID, currentDoseIndex);

            if (accessInfo == null
                || !results.Contains(accessInfo.CompoundID, accessInfo.Dose, accessInfo.Well, 0, chID))
            {
                return null;
            }

            try
            {
                return ((ResultsChannelNeuro)results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well]
                    .DefaultSegment.Channels[chID]).GetSpikeTimeStamps();
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Spikes from fromTimeStamp onward in the default segment; null when results do not hold
        /// the channel.
        /// </summary>
        private List<long> GetSpikeTimeStamps(int chID, long fromTimeStamp)
        {
            int wellID = plateInfo.GetWell(chID).ID;

            ResultsAccessInfo accessInfo = GetResultsAccessInfo(wellID, currentDoseIndex);

            if (accessInfo == null
                || !results.Contains(accessInfo.CompoundID, accessInfo.Dose, accessInfo.Well, 0, chID))
            {
                return null;
            }

            return (results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well]
                .DefaultSegment.Channels[chID] as ResultsChannelNeuro).GetSpikeTimeStamps(fromTimeStamp);
        }

        /// <summary>
        /// Bursts from fromTimeStamp onward in the default segment; 0 when results do not hold the
        /// channel.
        /// </summary>
        private int GetBurstCount(int chID, long fromTimeStamp)
        {
            int wellID = plateInfo.GetWell(chID).ID;
            ResultsAccessInfo accessInfo = GetResultsAccessInfo(wellID, currentDoseIndex);
            if (accessInfo == null
                || !results.Contains(accessInfo.CompoundID, accessInfo.Dose, accessInfo.Well, 0, chID))
            {
                return 0;
            }

            return (results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well].DefaultSegment.Channels[chID] as ResultsChannelNeuro).GetBursts(fromTimeStamp).Count;
        }

        /// <summary>
        /// Network bursts of the well from fromTimeStamp onward; 0 when the well has no results.
        /// </summary>
        private int GetNetworkBurstCount(int wellID, long fromTimeStamp)
        {
            ResultsAccessInfo accessInfo = GetResultsAccessInfo(wellID, currentDoseIndex);
            if (accessInfo == null
                || !results.Contains(accessInfo.CompoundID, accessInfo.Dose, accessInfo.Well))
            {
                return 0;
            }

            return (results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well].DefaultSegment as ResultsSegmentNeuro).GetNetworkBursts(fromTimeStamp).Count;
        }

        /// <summary>
        /// Key 0 holds one chunk per channel, each holding its count at currentTimeStamp; key 1
        /// holds an empty chunk set. Both span the last map window.
        /// </summary>
        private Dictionary<int, RawDataPacket<long>> WrapSpikeCountsInRawDataPacket(Dictionary<int, int> spikeCounts)
        {
            Dictionary<int, RawDataPacket<long>> dataPacket = new Dictionary<int, RawDataPacket<long>>();

            long from = currentTimeStamp - MapDisplay.Settings.WindowWidth;
            long to = currentTimeStamp;

            Dictionary<int, DataChunk<long>> spikeRateDataChunk = new Dictionary<int, DataChunk<long>>();
            foreach (int chID in spikeCounts.Keys)
            {
                DataChunk<long> spikeRateChunk = new DataChunk<long>(chID, currentTimeStamp, false, new[] { (long)spikeCounts[chID] });
                spikeRateDataChunk.Add(chID, spikeRateChunk);
            }

            RawDataPacket<long> spikeRateData = new RawDataPacket<long>(from, to, spikeRateDataChunk);
            dataPacket.Add(0, spikeRateData);

            Dictionary<int, DataChunk<long>> burstRateDataChunk = new Dictionary<int, DataChunk<long>>();
            RawDataPacket<long> burstRateData = new RawDataPacket<long>(from, to, burstRateDataChunk);
            dataPacket.Add(1, burstRateData);

            return dataPacket;
        }

        /// <summary>
        /// Forwards each new selected-well map to the map display.
        /// </summary>
        private void OnMappingToolSelectedWellEvtNewMap(object sender, MappingTool.MapEventArgs mapEventArgs)
        {
            MapDisplay.OnNewMap(mapEventArgs.WellID, mapEventArgs.NewMap);
        }

        /// <summary>
        /// Clears the dose-response display, ensures an entry for each compound, and sets all
        /// results for each parameter the display lists.
        /// </summary>
        private void UpdateResults()
        {
            DoseResponseDisplay.ClearAllData(false);
            foreach (Compound compound in Compounds)
            {
                int compoundID = compound.InternalCompoundID;

                if (!results.Contains(compoundID))
                {
                    results.AddCompound(compoundID, DataSourceSettings.SignalExponent);
                }

                foreach (DoseResponsePlotSettings.enParameter parameter in DoseResponseDisplay.GetParameters())
                {
                    Results.Results.enParameter resultParameter = DoseResponseDisplay.GetResultParameter(parameter);
                    Dictionary<string, DoseResponseResult> oldDoseResponse =
                        results.Compounds[compoundID].GetDoseResponse(resultParameter);
                    DoseResponseDisplay.SetAllResults(compoundID, parameter, oldDoseResponse);
                }
            }
        }

        /// <summary>
        /// Fills one parameter for one compound on request, adding the compound if missing.
        /// Requests are ignored during explore.
        /// </summary>
        private void OnRequestDoseResponseResults(object sender, DoseResponseDisplay.RequestEventArgs e)
        {
            if (exploreRunning)
            {
                return;
            }

            if (!results.Contains(e.ID))
            {
                results.AddCompound(e.ID, DataSourceSettings.SignalExponent);
            }

            switch (e.Parameter)
            {
                case DoseResponsePlotSettings.enParameter.SpikeCount:
                case DoseResponsePlotSettings.enParameter.SpikeRate:
                case DoseResponsePlotSettings.enParameter.BurstCount:
                case DoseResponsePlotSettings.enParameter.BurstDuration:
                case DoseResponsePlotSettings.enParameter.BurstSpikeCount:
                case DoseResponsePlotSettings.enParameter.BurstSpikeFrequency:
                case DoseResponsePlotSettings.enParameter.BurstSpikePercentage:
                case DoseResponsePlotSettings.enParameter.InterBurstInterval:
                case DoseResponsePlotSettings.enParameter.NetworkBurstCount:
                case DoseResponsePlotSettings.enParameter.NetworkBurstDuration:
                case DoseResponsePlotSettings.enParameter.NetworkBurstSpikeCount:
                case DoseResponsePlotSettings.enParameter.NetworkBurstSpikeFrequency:
                case DoseResponsePlotSettings.enParameter.NetworkBurstSpikePercentage:
                case DoseResponsePlotSettings.enParameter.InterNetworkBurstInterval:
                    Results.Results.enParameter resultParameter = DoseResponseDisplay.GetResultParameter(e.Parameter);
                    Dictionary<string, DoseResponseResult> oldDoseResponse =
                        results.Compounds[e.ID].GetDoseResponse(resultParameter);
                    DoseResponseDisplay.SetAllResults(e.ID, e.Parameter, oldDoseResponse);
                    break;
            }
        }

        /// <summary>
        /// Builds and writes a report: title page with optional logo, lab book, experiment settings
        /// and one chapter per compound. Writing runs on a background task, and any exception is
        /// returned as a failed tuple with message and stack trace.
        /// </summary>
        public override async Task<ResultTuple> GenerateReportAsync(string fileName, MultiwellSettings settings)
        {
            try
            {
                using (ReportGenerator reportGenerator = new ReportGenerator())
                {
                    TitlePage titlePage = new TitlePage();
                    titlePage.Title = "Report";
                    titlePage.SubTitle =
                        string.Format("Generated by {0} {1}", Application.ProductName, Application.ProductVersion);

                    if (ApplicationSettings.ReportSheetSettings.LogoEnabled && File.Exists(ApplicationSettings.ReportSheetSettings.LogoFileName))
                    {
                        titlePage.LogoFileName = ApplicationSettings.ReportSheetSettings.LogoFileName;
                    }

                    reportGenerator.TitlePage = titlePage;

                    LabbookChapter labbookChapter = new LabbookChapter("Lab Book", settings.LabBook);
                    reportGenerator.Chapters.Add(labbookChapter);

                    ExperimentSettingsChapter experimentSettingsChapter =
                        new ExperimentSettingsChapter("Experiment Settings", settings);
                    reportGenerator.Chapters.Add(experimentSettingsChapter);

                    foreach (Compound compound in Compounds)
                    {
                        List<string> tableOfContents = new List<string>();
                        tableOfContents.Add("Dose-Response-Curves");
                        // Contents and chapter wells are limited to the compound's wells that are
                        // also recorded groups.
                        tableOfContents.AddRange(
                            plateInfo.Wells.Where(
                                x =>
                                    compound.WellIDs.Contains(x.Key) &&
                                    DataSourceSettings.OutputStreamElectrodeData.Entities.GetGroupIDs().Contains(x.Key))
                                .Select(x => "Well " + x.Value.Label));

                        Dictionary<WellIdentifier, InfoWell> wellsForChapter = new Dictionary<WellIdentifier, InfoWell>();

                        foreach (int wellID in compound.WellIDs)
                        {
                            if (DataSourceSettings.OutputStreamElectrodeData.Entities.GetGroupIDs().Contains(wellID))
                            {
                                wellsForChapter.Add(new WellIdentifier(ExperimentGuid, wellID), plateInfo.Wells[wellID]);
                            }
                        }

                        CompoundChapter compoundChapter = new CompoundChapterNeuro(compound,
                            wellsForChapter,
                            results.Compounds[compound.InternalCompoundID],
                            settings, tableOfContents)
                        {
                            SignalExponent = DataSourceSettings.SignalExponent,
                            Tick = DataSourceSettings.Tick,
                            ConversionFactor = conversionFactor,
                            DoseResponsePlotStyle = ApplicationSettings.ReportSheetSettings.DoseResponsePlotStyle,
                            ShowResultTables = ApplicationSettings.ReportSheetSettings.ShowResultTables,
                            CumulativeDilutionSeries = settings.ExperimentSettings.CumulativeDilutionSeries
                        };
                        reportGenerator.Chapters.Add(compoundChapter);
                    }

                    await Task.Factory.StartNew(() => { reportGenerator.GenerateReport(fileName, null); });
                }
            }
            catch (Exception e)
            {
                return ResultTuple.CreateFailTuple($"Report Generation Error: {e.Message}" + Environment.NewLine + "Trace: " + e.StackTrace);
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Refills the parameter display for the current channel. During explore only the control
        /// dose is shown, under the key "Explore"; otherwise every dose holding the channel is
        /// shown under its label.
        /// </summary>
        private void OnRequestSingleParameterResults(object sender, EventArgs e)
        {
            Dictionary<string, ResultsChannel> channels = new Dictionary<string, ResultsChannel>();

            ResultsAccessInfo accessInfo = GetResultsAccessInfo(currentWellID, 0);

            if (accessInfo == null)
            {
                return;
            }

            if (results.Contains(accessInfo.CompoundID))
            {
                if (exploreRunning)
                {
                    ResultsDose doseResult = results.Compounds[accessInfo.CompoundID].Doses[DilutionSeries.ControlLabel];
                    if (doseResult.Wells.ContainsKey(accessInfo.Well)
                            && doseResult.Wells[accessInfo.Well].DefaultSegment.Channels.ContainsKey(currentChannelID))
                    {
                        channels.Add("Explore", doseResult.Wells[accessInfo.Well].DefaultSegment.Channels[currentChannelID]);
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, ResultsDose> keyValuePair in results.Compounds[accessInfo.CompoundID].Doses)
                    {
                        if (keyValuePair.Value.Wells.ContainsKey(accessInfo.Well)
                            && keyValuePair.Value.Wells[accessInfo.Well].DefaultSegment.Channels.ContainsKey(currentChannelID))
                        {
                            channels.Add(keyValuePair.Key, keyValuePair.Value.Wells[accessInfo.Well].DefaultSegment.Channels[currentChannelID]);
                        }
                    }
                }
            }

            ParameterDisplay.SetAllValues(channels);
        }

        /// <summary>
        /// Detaches the parameter display from a channel's burst events and its well's network
        /// burst events at the current dose; -1, an undefined layout or an unknown channel do
        /// nothing.
        /// </summary>
        private void DisconnectParameterDisplayFromChannel(int chID)
        {
            if (chID == -1 || plateInfo.PlateLayout == InfoPlate.enPlateLayout.Undefined)
            {
                return;
            }

            InfoWell well = plateInfo.GetWell(chID);
            if (well == null)
            {
                return;
            }

            ResultsAccessInfo accessInfo = GetResultsAccessInfo(well.ID, currentDoseIndex);
            if (accessInfo != null)
            {
                if (results.Contains(accessInfo.CompoundID, accessInfo.Dose, accessInfo.Well, 0, chID))
                {
                    ResultsChannelNeuro channel = results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well].DefaultSegment.Channels[chID] as ResultsChannelNeuro;
                    channel.EvtNewBurst -= OnBurstForParameterDisplay;
                    channel.EvtNewInterBurstInterval -= OnInterburstIntervalForParameterDisplay;

                    ResultsSegmentNeuro segment = results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well].DefaultSegment as ResultsSegmentNeuro;
                    segment.EvtNewNetworkBurst -= OnNetworkBurstForParameterDisplay;
                    segment.EvtNewInterNetworkBurstInterval -= OnInterNetworkBurstForParameterDisplay;
                }
            }
        }

        /// <summary>
        /// Attaches the parameter display to a channel and its well at the current dose. Each
        /// handler is removed before it is added, so repeated calls never add it twice.
        /// </summary>
        private void ConnectParameterDisplayWithChannel(int chID)
        {
            if (chID == -1 || plateInfo.PlateLayout == InfoPlate.enPlateLayout.Undefined || Compounds.Count == 0)
            {
                return;
            }

            int wellID = plateInfo.GetWell(chID).ID;
            ResultsAccessInfo accessInfo = GetResultsAccessInfo(wellID, currentDoseIndex);

            if (accessInfo != null)
            {
                if (results.Contains(accessInfo.CompoundID, accessInfo.Well))
                {
                    if (results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well]
                            .DefaultSegment.Channels.ContainsKey(chID))
                    {
                        ResultsChannelNeuro channel = results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well].DefaultSegment.Channels[chID] as ResultsChannelNeuro;
                        channel.EvtNewBurst -= OnBurstForParameterDisplay;
                        channel.EvtNewInterBurstInterval -= OnInterburstIntervalForParameterDisplay;
                        channel.EvtNewBurst += OnBurstForParameterDisplay;
                        channel.EvtNewInterBurstInterval += OnInterburstIntervalForParameterDisplay;
                        ParameterDisplay.SetTitle(String.Format("Channel {0}", GetElectrodeForChannelID(chID).Label));
                    }

                    ResultsSegmentNeuro segment = results.Compounds[accessInfo.CompoundID].Doses[accessInfo.Dose].Wells[accessInfo.Well].DefaultSegment as ResultsSegmentNeuro;
                    segment.EvtNewNetworkBurst -= OnNetworkBurstForParameterDisplay;
                    segment.EvtNewInterNetworkBurstInterval -= OnInterNetworkBurstForParameterDisplay;
                    segment.EvtNewNetworkBurst += OnNetworkBurstForParameterDisplay;
                    segment.EvtNewInterNetworkBurstInterval += OnInterNetworkBurstForParameterDisplay;
                }
            }
        }

        /// <summary>
        /// The recording electrode with the given channel ID, or a new empty InfoElectrode when
        /// none matches.
        /// </summary>
        private InfoElectrode GetElectrodeForChannelID(int chID)
        {
            InfoWell well = plateInfo.GetWell(chID);
            InfoElectrode electrode = new InfoElectrode();
            foreach (var electrodeIter in well.RecordingElectrodes)
            {
                if (electrodeIter.ChannelID == chID)
                {
                    electrode = electrodeIter;
                    break;
                }
            }

            return electrode;
        }

        /// <summary>
        /// Burst duration and spike rate go to the parameter display, under "Explore" or under the
        /// dose label.
        /// </summary>
        private void OnBurstForParameterDisplay(object sender, ResultsChannelNeuro.BurstEventArgs e)
        {
            long burstDuration = e.Burst.Duration;
            double burstFrequency = e.Burst.SpikeFrequency;

            if (exploreRunning)
            {
                ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.BurstDuration, e.ChannelID, "Explore", burstDuration);
                ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.BurstSpikeRate, e.ChannelID, "Explore", burstFrequency);
            }
            else
            {
                ResultsAccessInfo accessInfo =
                    GetResultsAccessInfo(e.WellID.ID, currentDoseIndex);
                if (accessInfo != null)
                {
                    ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.BurstDuration, e.ChannelID, accessInfo.Dose, burstDuration);
                    ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.BurstSpikeRate, e.ChannelID, accessInfo.Dose, burstFrequency);
                }
            }
        }

        /// <summary>
        /// Interburst interval goes under "Explore" or under the dose label.
        /// </summary>
        private void OnInterburstIntervalForParameterDisplay(object sender, ResultsChannelNeuro.InterBurstIntervalEventArgs e)
        {
            if (exploreRunning)
            {
                ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.InterburstInterval, e.ChannelID, "Explore", e.InterBurstInterval);
            }
            else
            {
                ResultsAccessInfo accessInfo =
                    GetResultsAccessInfo(e.WellID.ID, currentDoseIndex);
                if (accessInfo != null)
                {
                    ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.InterburstInterval, e.ChannelID, accessInfo.Dose, e.InterBurstInterval);
                }
            }
        }

        /// <summary>
        /// Network burst values are shown only when the selected channel belongs to the burst's
        /// well.
        /// </summary>
        private void OnNetworkBurstForParameterDisplay(object sender, ResultsSegmentNeuro.NetworkBurstEventArgs e)
        {
            if (!plateInfo.Wells.ContainsKey(e.WellID.ID))
            {
                return;
            }

            if (plateInfo.Wells[e.WellID.ID].RecordingElectrodes.All(x => x.ChannelID != ParameterDisplay.Settings.SelectedChannel))
            {
                return;
            }

            if (exploreRunning)
            {
                ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.NetworkBurstDuration, ParameterDisplay.Settings.SelectedChannel, "Explore", e.NetworkBurst.Duration);
                ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.NetworkBurstSpikeRate, ParameterDisplay.Settings.SelectedChannel, "Explore", e.NetworkBurst.SpikeFrequency);
            }
            else
            {
                ResultsAccessInfo accessInfo =
                    GetResultsAccessInfo(e.WellID.ID, currentDoseIndex);
                if (accessInfo != null)
                {
                    ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.NetworkBurstDuration, ParameterDisplay.Settings.SelectedChannel, accessInfo.Dose, e.NetworkBurst.Duration);
                    ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.NetworkBurstSpikeRate, ParameterDisplay.Settings.SelectedChannel, accessInfo.Dose, e.NetworkBurst.SpikeFrequency);
                }
            }
        }

        /// <summary>
        /// Network interburst intervals follow the same well and channel check.
        /// </summary>
        private void OnInterNetworkBurstForParameterDisplay(object sender, ResultsSegmentNeuro.InterNetworkBurstIntervalEventArgs e)
        {
            if (!plateInfo.Wells.ContainsKey(e.WellID.ID))
            {
                return;
            }

            if (plateInfo.Wells[e.WellID.ID].RecordingElectrodes.All(x => x.ChannelID != ParameterDisplay.Settings.SelectedChannel))
            {
                return;
            }

            if (exploreRunning)
            {
                ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.NetworkInterburstInterval, ParameterDisplay.Settings.SelectedChannel, "Explore",
                    e.Interval);
            }
            else
            {
                ResultsAccessInfo accessInfo =
                    GetResultsAccessInfo(e.WellID.ID, currentDoseIndex);
                if (accessInfo != null)
                {
                    ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.NetworkInterburstInterval,
                        ParameterDisplay.Settings.SelectedChannel, accessInfo.Dose,
                        e.Interval);
                }
            }
        }

        /// <summary>
        /// Runs once; only the settings dialog is disposed when disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.analyzerSettingsDlg?.Dispose();
                }

                this.disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
