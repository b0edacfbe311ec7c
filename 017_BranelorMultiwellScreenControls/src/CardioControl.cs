/*
 * Runs a cardio screen session by building a chain of analysis instruments over the electrode data
 * stream, binding displays to their output streams, and storing detections in a results tree keyed
 * by compound, dose label, well and channel. Raw packets enter through Work and reach HBDetector
 * and HBAverager. Detector events feed the averager and, wrapped as a packet, the HB2D analyzer,
 * whose timestamps drive the mapping tools. Averager segments feed the segment display, the
 * overview bitmap tool and, after each dose, the QTDetector. InitializeDisplays and
 * InitializeSettings read fields that InitializeInstruments creates, and ResetPlateInfo rewires
 * streams, results and displays in that order. Current well, channel and dose index are shared by
 * nearly every handler to decide where results and markers go.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Branelor.Tools;
using GalmeNex;
using System.Diagnostics;
using Branelor.Multiwell.Settings;

using Branelor.DataStream;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings.Displays;

using Branelor.CardioTools;
using Branelor.Multiwell.Cardio;
using HBDetector = Branelor.Multiwell.Cardio.HBDetector;
using HBAverager = Branelor.Multiwell.Cardio.HBAverager;
using Branelor.InstrumentBase;

using Branelor.Multiwell.GUI;
using Branelor.MeaTraceAndTChart;
using Branelor.TChart.FastLine;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.GUI.ViewModels;

namespace Branelor.Multiwell.ScreenControls
{
    /// <summary>Contains Cardio(Screen) experiment specific settings, analyzer, displays and their control logic.</summary>
    public class CardioControl : CardioNeuroBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// First stage of the chain, reading the electrode stream. Its detection events feed the
        /// averager, HB2D and the raw display, its Na peak events fill results, and its progress
        /// and watchdog events drive HB2D progress and the end-of-dose flush. Its output timestamp
        /// stream is also the averager's and HB2D's timestamp input.
        /// </summary>
        private HBDetector hbDetector;
        /// <summary>
        /// Cuts a segment around each detector timestamp per channel, using the well's PreInterval
        /// and PostInterval. Its output segment stream is published as CutoutStream and read by the
        /// segment display, the overview bitmap tool and the QT detector.
        /// </summary>
        private HBAverager hbAverager;
        /// <summary>
        /// Per-well analyzer that receives detector timestamps wrapped as a packet keyed by well
        /// ID. Its latency events feed the mapping tools and its 2D Na peak events are stored on
        /// each well's default result segment.
        /// </summary>
        private HB2D hb2DAnalyzer;
        /// <summary>
        /// Mapping tool limited to the well shown in the map display. Latency packets reach it only
        /// for the current well, and the map display redraws from its EvtNewMap event.
        /// </summary>
        private MappingTool mappingToolSelectedWell;
        /// <summary>
        /// Works on the stored averages handed over in DoPostDoseAnalysis. It reports one selected
        /// interval per channel through OnQTInterval, and its completion refreshes dose-response
        /// results unless Finish is running.
        /// </summary>
        private QTDetector qtDetector;
        /// <summary>
        /// Collects Na peaks during explore runs and, once a well's window has passed, proposes one
        /// channel per well through CheckAutomaticChannelSelection.
        /// </summary>
        private CardioOnlineChannelSelection channelSelector;
        /// <summary>
        /// Keeps raw traces of selected channels per dose index for the report. It is filled in
        /// Work, cleared on experiment start and per well when the selection changes, and scaled
        /// before a report is generated.
        /// </summary>
        private Report.ReportTraceTool reportTraceTool;
        /// <summary>
        /// The most recent settings dialog. Start and Stop disable and re-enable its controls
        /// around an experiment, and Dispose releases it.
        /// </summary>
        private CardioAnalyzerConfigDlg analyzerSettingsDlg;
        /// <summary>
        /// Set by PerformPostDoseAnalysis and cleared at the start of DoPostDoseAnalysis. The two
        /// watchdog handlers act only while it is true.
        /// </summary>
        private bool waitForDetection;
        /// <summary>
        /// Makes sure the detector is flushed at most once per wait. The averager watchdog also
        /// requires it before starting the post-dose analysis.
        /// </summary>
        private bool hbDetectorFinished;
        /// <summary>
        /// Makes sure the averager watchdog starts the post-dose analysis at most once per wait.
        /// DoPostDoseAnalysis resets it together with the detector flag.
        /// </summary>
        private bool hbAveragerFinished;
        private bool disposed;
        /// <summary>
        /// True only while Finish runs. Cancelling the QT detector there can raise its finished
        /// event, and OnQTAnalysisFinished returns early while this flag is set.
        /// </summary>
        private bool isFinishing;

        /// <summary>
        /// Signature used to run AddRawDataTracesToTraceTool through the raw data display's Invoke,
        /// so the trace tool is filled on that control's thread.
        /// </summary>
        private delegate void DelegateAddRawDataTrace();

        #endregion

        #region Constructor

        /// <summary>Instantiate the specific measurement and analyzer settings as a result of the hardware configuration. The precondition is that hardware and DSP have been identified before.</summary>
        public CardioControl(DataSourceSettings dataSourceSettings, InfoPlate plate, bool isReplayer)
            : base(dataSourceSettings, plate, isReplayer)
        {
        }

        #endregion

        #region Setup

        /// <summary>
        /// Removes all instruments from the pipeline
        /// </summary>
        private void RemoveAllInstruments()
        {
            // Removes every per-channel and per-well unit from each instrument. AddAllInstruments
            // rebuilds them from the current electrode selection, so the two are always called as
            // a pair around a layout or settings change.
            hbDetector.RemoveAllDetectors();
            hbAverager.RemoveAllAveragers();
            hb2DAnalyzer.RemoveAll2DDetectors();
            qtDetector.RemoveAllDetectors();

            // Clears the entity list of the QT detector's output timestamp stream in addition to
            // its detectors, before the channel selectors are dropped.
            qtDetector.Settings.OutputTimeStampStream.Entities.Clear();
            channelSelector.RemoveAllSelectors();
        }

        /// <summary>
        /// Adds all instruments in the pipeline
        /// </summary>
        private void AddAllInstruments()
        {
            // With an undefined plate layout no units are added, so the instruments stay empty
            // until a layout exists.
            if (plateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined)
            {
                // Group IDs of the electrode stream are wells, and the IDs inside a group are
                // channels. For example, a well with four selected electrodes gets four detector,
                // averager and QT units, but only one selector and one HB2D unit.
                foreach (int wellID in DataSourceSettings.OutputStreamElectrodeData.Entities.GetGroupIDs())
                {
                    foreach (int chID in DataSourceSettings.OutputStreamElectrodeData.Entities.GetIDs(wellID))
                    {
                        hbDetector.AddDetector(chID);
                        hbAverager.AddAverager(chID);
                        qtDetector.AddDetector(chID);
                    }

                    // The channel selector and HB2D work per well, so they are keyed by the
                    // WellIdentifier built from the group ID and the current experiment.
                    WellIdentifier id = GetWellID(wellID);
                    channelSelector.AddSelector(id);
                    hb2DAnalyzer.Add2DDetector(id);

                    // Lets the segment display follow PreInterval and PostInterval edits for the
                    // current well. The subscription sits inside the well loop, so it is added
                    // once per well on every rebuild.
                    hbAverager.Settings.EvtWellReset += OnHbAveragerSettingChanged;
                }
            }
        }

        /// <summary>
        /// Creates the displays and binds them to instrument streams and settings created in
        /// InitializeInstruments, so that method has to run first. The settings objects of these
        /// displays are later gathered by InitializeSettings.
        /// </summary>
        protected override void InitializeDisplays()
        {
            RawDataDisplay = new RawDataDisplay(1, "RawDataDisplay", true);
            RawDataDisplay.Settings.SetInputAnalogStream(DataSourceSettings.OutputStreamElectrodeData);
            RawDataDisplay.Settings.Plate = plateInfo;
            // Detector timestamps from the same stream the averager uses appear as markers on the
            // raw traces.
            RawDataDisplay.SetInputTimeStampStream(hbDetector.Settings.OutputTimeStampStream);

            RawDataDisplay.Display.EvtChannelClick += OnRawDataDisplayEvtChannelClick;
            RawDataDisplay.Display.EvtChannelSelectButtonClick += OnChannelSelectButtonClick;

            SegmentDisplay = new SegmentDisplay(1, "SegmentDisplay",
                                                    true, MultiwellSettings.enApplication.Cardio, MeaTraceAndTChartAverages.enOverlayMode.SingleAndOverlay);
            SegmentDisplay.Settings.SetInputSegmentStream(hbAverager.Settings.OutputSegmentStream);
            SegmentDisplay.Settings.Plate = plateInfo;
            SegmentDisplay.SetInputTimeStampStream(qtDetector.Settings.OutputTimeStampStream);
            // Sets the initial segment window. SetCurrentWell and OnHbAveragerSettingChanged
            // replace it with the averager's intervals for the shown well.
            SegmentDisplay.SetPrePostInterval(10000, 500000);

            SegmentDisplay.Display.EvtChannelClick += OnAveragerDisplayEvtChannelClick;
            SegmentDisplay.Settings.EvtWellIDChanged += OnAveragerDisplayMeaIDChanged;
            SegmentDisplay.Display.EvtChannelSelectButtonClick += OnChannelSelectButtonClick;
            SegmentDisplay.EvtRequestStoredSegments += OnRequestStoredSegments;
            ((MeaTraceAndTChartAverages)SegmentDisplay.Display).EvtCheckBoxOverlayChecked += OnOverlayButtonChecked;

            // The map display is given the mapping tool's MapCreatorSettings. When the display
            // reports a settings change, OnMapDisplayMapCreatorSettingChanged redraws the map and
            // copies the settings to the overview latency maps.
            MapDisplay = new MapDisplay();
            MapDisplay.Settings.ShowUpdateAndWidthControls = false;
            MapDisplay.MapCreatorSettings = mappingToolSelectedWell.Settings.MapCreatorSettings;
            MapDisplay.SizeChanged += OnMapDisplaySizeChanged;
            MapDisplay.EvtMapCreatorSettingChanged += OnMapDisplayMapCreatorSettingChanged;

            DoseResponseDisplay = new DoseResponseDisplay();
            DoseResponseDisplay.EvtRequestResults += OnRequestDoseResponseResults;
            // Gives each configured compound's dilution series to the dose-response display, keyed
            // by its internal compound ID.
            foreach (Compound c in Compounds)
            {
                DoseResponseDisplay.SetDilutionSeries(c.InternalCompoundID, c.DilutionSeries);
            }

            DoseResponseDisplay.Settings.Plate = plateInfo;
            // The fourth argument is the unit exponent: -6 for the time-based parameters, the
            // signal exponent for voltage, and 0 for slope and velocity. SetSignalExponent removes
            // and re-adds the Peak-to-Peak entry when the exponent changes.
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.FPDuration, "FP Duration", "s", -6, "Normalized FP Duration [%]", true);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.HBSlope, "Slope", "V/s", 0, "Normalized Slope [%]", true);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.RRInterval, "RR Interval", "s", -6, "Normalized RR Interval [%]", true);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.PeakToPeak, "Peak-to-Peak", "V", DataSourceSettings.SignalExponent, "Normalized Peak-to-Peak [%]", true);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.ConductionVelocity, "Conduction Velocity", "cm/s", 0, "Normalized Velocity [%]", false);
            // The layout is built once, after all parameters are added. ReadResults and
            // ResetDisplays call BuildDisplay again after changing plots.
            DoseResponseDisplay.BuildDisplay();

            // Values arrive in two ways: pulled through OnRequestSingleParameterResults, and
            // pushed by the results channel events that ConnectParameterDisplayWithChannel
            // subscribes to.
            ParameterDisplay = new ParameterDisplay();
            ParameterDisplay.AddParameter(ParameterDisplaySettings.enParameter.RRInterval, "RR Interval", "s", -6, true);
            ParameterDisplay.AddParameter(ParameterDisplaySettings.enParameter.NaPeakToPeak, "Peak-to-Peak", "V", DataSourceSettings.SignalExponent, true);
            ParameterDisplay.AddParameter(ParameterDisplaySettings.enParameter.ConductionVelocity, "Conduction Velocity", "cm/s", 0, false);
            ParameterDisplay.EvtRequestValues += OnRequestSingleParameterResults;

            reportTraceTool = new Report.ReportTraceTool();

            // Overview of all raw traces. A click on a channel there can switch the current well
            // through OnOverviewDisplaychannelClick.
            OverviewDisplay = new RawDataOverviewDisplay(2, "Overview Display", true);
            OverviewDisplay.Display.Settings.Plate = plateInfo;
            OverviewDisplay.Display.EvtChannelClick += OnOverviewDisplaychannelClick;
        }

        /// <summary>
        /// Gathers the settings of every display and instrument into one CardioSettings and
        /// publishes it as ApplicationSettings. It reads fields made by both InitializeInstruments
        /// and InitializeDisplays, so it has to run after them.
        /// </summary>
        protected override void InitializeSettings()
        {
            CardioSettings settings = new CardioSettings(false);
            settings.DisplaySettings.SegmentDisplaySettings = SegmentDisplay.Settings;
            settings.DisplaySettings.DoseResponseDisplaySettings = DoseResponseDisplay.Settings;
            settings.DisplaySettings.MappingToolMultiwellSettings = OverviewBitmapTool.Settings.MappingToolSettings;
            settings.DisplaySettings.MappingToolSelectedWellSettings = mappingToolSelectedWell.Settings;
            settings.DisplaySettings.ParameterDisplaySettings = ParameterDisplay.Settings;
            settings.DisplaySettings.RawDataDisplaySettings = RawDataDisplay.Settings;
            settings.DisplaySettings.OverviewDisplaySettings = OverviewDisplay.Display.Settings;
            settings.AnalyzerSettings.HB2DSettings = hb2DAnalyzer.Settings;
            settings.AnalyzerSettings.HBAveragerSettings = hbAverager.Settings;
            settings.AnalyzerSettings.HBDetectorSettings = hbDetector.Settings;
            settings.AnalyzerSettings.QTDetectorSettings = qtDetector.Settings;
            settings.AnalyzerSettings.ChannelSelectionSettings = channelSelector.Settings;

            ApplicationSettings = settings;
        }

        /// <summary>
        /// Creates each instrument and wires its inputs. The detector reads the electrode stream.
        /// The averager reads the electrode stream plus detector timestamps. HB2D reads detector
        /// timestamps. The mapping and overview tools read HB2D timestamps and averager segments.
        /// The QT detector reads averager segments. ReconnectStreams repeats this wiring after a
        /// plate change.
        /// </summary>
        protected override void InitializeInstruments()
        {
            // Replay mode creates the detector, averager and HB2D as not online and turns on
            // DistributedAnalysis for the detector, averager and QT detector.
            bool isOnline = !isReplayer;

            hbDetector = new HBDetector(2, "HBDetector", isOnline);
            hbDetector.Settings.SetInputAnalogStream(DataSourceSettings.OutputStreamElectrodeData);
            hbDetector.Settings.Plate = plateInfo;
            hbDetector.Settings.DistributedAnalysis = isReplayer;
            hbDetector.SetExperimentGuid(ExperimentGuid);
            hbDetector.EvtHBDetect += OnHBDetected;
            hbDetector.EvtNaPeak += OnNaPeak;
            hbDetector.EvtWatchdog += OnHBDetectorWatchdog;
            hbDetector.EvtProgress += OnHBDetectorProgress;

            hbAverager = new HBAverager(2, "HBAverager", isOnline);
            hbAverager.Settings.SetInputAnalogStream(DataSourceSettings.OutputStreamElectrodeData);
            hbAverager.Settings.SetInputTimeStampStream(hbDetector.Settings.OutputTimeStampStream);
            hbAverager.Settings.DistributedAnalysis = isReplayer;
            // Publishes the averager's segment output as CutoutStream. ReconnectStreams publishes
            // it again after rewiring.
            CutoutStream = hbAverager.Settings.OutputSegmentStream;
            hbAverager.Settings.Plate = plateInfo;
            hbDetector.SetExperimentGuid(ExperimentGuid);
            hbAverager.EvtAverage += OnHbAveragerEvtAverage;
            hbAverager.EvtWatchdog += OnHBAveragerWatchdog;

            hb2DAnalyzer = new HB2D(2, "HB2D", isOnline);
            hb2DAnalyzer.Settings.SetInputTimeStampStream(hbDetector.Settings.OutputTimeStampStream);
            hb2DAnalyzer.Settings.Plate = plateInfo;
            hb2DAnalyzer.SetExperimentGuid(ExperimentGuid);
            hb2DAnalyzer.EvtLatency += OnHB2DAnalyzerEvtLatency;
            hb2DAnalyzer.EvtNaPeak2D += OnHB2DAnalyzerEvtNaPeak2D;

            channelSelector = new CardioOnlineChannelSelection();
            channelSelector.Settings.Plate = plateInfo;
            channelSelector.SetExperimentGuid(ExperimentGuid);

            mappingToolSelectedWell = new MappingTool(2, "MappingTool for selected well", true, MultiwellSettings.enApplication.Cardio);
            mappingToolSelectedWell.Settings.SetInputTimeStampStream(hb2DAnalyzer.Settings.OutputTimeStampStream);
            mappingToolSelectedWell.Settings.Plate = plateInfo;
            // Fixed rendering choices for the single-well map: size capped at 1000, scale factor
            // 200, line contours, and no border, outer region or masking of missing data.
            mappingToolSelectedWell.Settings.MaxSize = 1000;
            mappingToolSelectedWell.Settings.MapCreatorSettings.ScaleFactor = 200;
            mappingToolSelectedWell.Settings.MapCreatorSettings.DrawBorder = false;
            mappingToolSelectedWell.Settings.MapCreatorSettings.MaskMissingData = false;
            mappingToolSelectedWell.Settings.MapCreatorSettings.Contour = Mapping.enMapContour.Line;
            mappingToolSelectedWell.Settings.MapCreatorSettings.DrawOuterRegion = false;
            mappingToolSelectedWell.EvtNewMap += OnMappingToolSelectedWellEvtNewMap;

            OverviewBitmapTool = new OverviewBitmapTool(MultiwellSettings.enApplication.Cardio);
            OverviewBitmapTool.Settings.Plate = plateInfo;
            OverviewBitmapTool.Settings.SetInputTimeStampStream(hb2DAnalyzer.Settings.OutputTimeStampStream);
            OverviewBitmapTool.Settings.SetInputSegmentStream(hbAverager.Settings.OutputSegmentStream);
            // The overview y axis runs from -100 µV over a 200 µV span, up to +100 µV. Both values
            // are converted to integer signal units with the current exponent, and
            // SetSignalExponent recomputes them.
            OverviewBitmapTool.Settings.YAxisMin = Branelor.Tools.Convert.Voltage("-100 µV", DataSourceSettings.SignalExponent);
            OverviewBitmapTool.Settings.YAxisSpan = Branelor.Tools.Convert.Voltage("200 µV", DataSourceSettings.SignalExponent);
            OverviewBitmapTool.SetCurrentParameter(OverviewBitmapTool.enParameter.Peak2PeakAmplitude);

            // Unlike the other analyzers, the QT detector is created with true whatever the replay
            // mode is. Its input is the averager's segment stream, set a few lines below.
            qtDetector = new QTDetector(2, "QT Detector", true);
            qtDetector.Settings.DistributedAnalysis = isReplayer;
            qtDetector.SetExperimentGuid(ExperimentGuid);
            qtDetector.EvtQTIntervalSelection += OnQTInterval;
            qtDetector.EvtAnalysisFinished += OnQTAnalysisFinished;
            qtDetector.Settings.SetInputSegmentStream(hbAverager.Settings.OutputSegmentStream);
            qtDetector.Settings.Plate = plateInfo;
        }

        #endregion Setup

        #region Work

        /// <summary>
        /// Sets the explore and experiment flags used by many handlers, prepares the views for the
        /// chosen mode, then resets and starts all tools. Explore re-arms the channel selector from
        /// time 0 and disables the overlay checkbox. Experiment labels the legend with the dose,
        /// locks channel selection and the settings dialog, and collects report traces.
        /// </summary>
        public override void Start(enStart startProcess)
        {
            exploreRunning = startProcess == CardioNeuroBase.enStart.Explore;
            experimentRunning = startProcess == CardioNeuroBase.enStart.Experiment;

            if (startProcess == CardioNeuroBase.enStart.Explore)
            {
                ConnectParameterDisplayWithChannel(currentChannelID);

                // The channel selector starts at timestamp 0 with the wells of the current plate
                // region. UpdatePlateRegion restarts it at the switch timestamp when the region
                // changes during explore.
                channelSelector.Start(0, GetCurrentRegionWellIDs(), hbDetector.Settings, false);

                ((MeaTraceAndTChartAverages)SegmentDisplay.Display).SetOverlayCheckBoxEnabled(false);
                // -1 marks that no channel is selected, so no legend entry is set.
                if (currentChannelID != -1)
                {
                    SegmentDisplay.Display.SetLegendLabel(currentChannelID, "Explore");
                }
            }
            else if (startProcess == CardioNeuroBase.enStart.Experiment)
            {
                if (currentChannelID != -1)
                {
                    // The legend shows the dose label for the current well and dose. Wells without
                    // an entry in the dose list keep their previous label.
                    ResultsAccessInfo info = GetResultsAccessInfo(currentWellID, currentDoseIndex);
                    if (info != null)
                    {
                        SegmentDisplay.Display.SetLegendLabel(currentChannelID, info.Dose);
                    }
                }
                
                // Channel selection and include or exclude clicks are blocked during an
                // experiment. Stop turns them back on.
                SegmentDisplay.Display.SetSelectButtonState(false);
                RawDataDisplay.Display.SetSelectButtonState(false);
                SegmentDisplay.Display.Settings.ChannelExcludeAllowed = false;
                RawDataDisplay.Display.Settings.ChannelExcludeAllowed = false;
                
                this.analyzerSettingsDlg?.EnableControls(false);
                
                if (isReplayer)
                {
                    // In replay mode the map is cleared so maps from an earlier run are not shown
                    // beside the new one.
                    MapDisplay.Clear();
                }

                reportTraceTool.Clear();
                // Invoke runs the trace registration on the raw display's thread and waits until
                // it returns, so the tool is ready before the first packet reaches Work.
                RawDataDisplay.Display.Invoke(new DelegateAddRawDataTrace(AddRawDataTracesToTraceTool));
            }

            // Buffers are reset before the tools start, so the new run begins with empty displays,
            // averages and QT state.
            ResetToolsForProcessStart();
            if(startProcess == CardioNeuroBase.enStart.Explore)
            {
                hbDetector.Reset(); //necessary because the hbDetetor is never told to reset if the experiment rundown does not happen anymore
            }
            StartTools();

            // Reapplies the current well to the displays, which restores its intervals, map and
            // channel borders after the reset.
            SetCurrentWell(currentWellID);

            RawDataDisplay.SetXAxisMinimum(0);
            OverviewDisplay.SetXAxisMinimum(0);

            SetAllChannelLabelBitmaps();
        }
        /// <summary>
        /// Registers report traces for each compound that has both a definition in Compounds and at
        /// least one dose. The wells and selected channels come only from the first dose entry in
        /// the compound's dose dictionary.
        /// </summary>
        private void AddRawDataTracesToTraceTool()
        {
            foreach (ResultsCompound compound in results.Compounds.Values)
            {
                Compound comp = Compounds.Find(x => x.InternalCompoundID == compound.CompoundID);
                if (comp != null
                    && compound.Doses.Count > 0)
                {
                    ResultsDose firstDose = compound.Doses.Values.First();
                    foreach (KeyValuePair<WellIdentifier, ResultsWell> well in firstDose.Wells)
                    {
                        foreach (int channel in well.Value.SelectedChannelsIndex)
                        {
                            DilutionSeries series = comp.WellSeries(well.Key.ID);
                            // The channel's well dilution series is passed along so the trace tool
                            // can relate recorded doses to labels. The numeric arguments are
                            // passed through unchanged.
                            reportTraceTool.AddTracesForChannel(well.Key, channel, 140, 140, 4, series);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the displays first, then the analyzers in chain order. The averager is started
        /// once globally and once per channel with that channel's well intervals. For example, a
        /// channel in a well with PreInterval 10000 and PostInterval 500000 cuts segments with
        /// exactly those bounds.
        /// </summary>
        private void StartTools()
        {
            RawDataDisplay.Start();
            SegmentDisplay.Start();
            OverviewDisplay.Start();

            hbDetector.Start();
            hbAverager.Start();

            foreach (int chID in hbAverager.GetAveragerIDs())
            {
                WellIdentifier id = GetWellIDFromChannel(chID);
                hbAverager.Start(chID, hbAverager.Settings.AlgorithmSettings[id].PreInterval, hbAverager.Settings.AlgorithmSettings[id].PostInterval);
            }

            hb2DAnalyzer.Start();
            qtDetector.Start();
            mappingToolSelectedWell.Start();

            OverviewBitmapTool.Start();
        }

        /// <summary>
        /// Clears display contents and analyzer state before a run. The QT detector is cancelled
        /// before it is reset, so an analysis still running is stopped first.
        /// </summary>
        private void ResetToolsForProcessStart()
        {
            RawDataDisplay.ResetDisplay();
            RawDataDisplay.SetXAxisMinimum(0);
            SegmentDisplay.ResetDisplay();
            SegmentDisplay.Display.ClearStoredSegments();
            ParameterDisplay.Clear();
            DoseResponseDisplay.ClearAllData(false);

            // Only the detector buffer is emptied here. A full detector Reset is added by Start
            // for explore runs.
            hbDetector.ResetBuffer();
            hbAverager.Reset();
            hb2DAnalyzer.Reset();
            qtDetector.Cancel();
            qtDetector.Reset();

            OverviewDisplay.ResetDisplay();
            OverviewDisplay.SetXAxisMinimum(0);
            // Hands each compound's saved channel selection to the overview display, one call per
            // compound.
            foreach (int compoundID in results.Compounds.Keys)
            {
                OverviewDisplay.SetSelectedChannels(results.Compounds[compoundID].SelectedChannels);
            }
        }

        /// <summary>
        /// Per packet: displays are fed only while DisplayData is set, and analysis only while
        /// AnalyzeData is set. When analysis is on, the packet must hold at least one entry,
        /// because First throws on an empty dictionary.
        /// </summary>
        public override void Work(Dictionary<int, RawDataPacket<int>> packet)
        {
            if (DisplayData)
            {
                RawDataDisplay.Work(packet);
                OverviewDisplay.Work(packet);
            }

            if (AnalyzeData)
            {
                // Uses the end timestamp of the first channel in the packet to move the current
                // dose's stop time forward for the active plate region.
                UpdateDoseStopTimeStampForCurrentPacket(packet.First().Value.To, plateRegion);

                // The detector runs before the averager. The averager receives its timestamps
                // through OnHBDetected, not from this packet.
                hbDetector.Work(packet);
                hbAverager.Work(packet);

                // Traces are stored under the current dose index, so SetCurrentDoseIndex decides
                // where later data lands.
                reportTraceTool.Work(packet, currentDoseIndex);
            }
        }

        /// <summary>
        /// Only an experiment run recomputes the dose-response results and re-enables channel
        /// selection and the settings dialog. Only an explore run re-enables the overlay checkbox.
        /// Both flags are cleared at the end, so a second Stop does nothing.
        /// </summary>
        public override void Stop()
        {
            if (experimentRunning)
            {
                UpdateResults();

                SegmentDisplay.Display.SetSelectButtonState(true);
                RawDataDisplay.Display.SetSelectButtonState(true);
                SegmentDisplay.Display.Settings.ChannelExcludeAllowed = true;
                RawDataDisplay.Display.Settings.ChannelExcludeAllowed = true;
                
                this.analyzerSettingsDlg?.EnableControls(true);
            }

            if (exploreRunning)
            {
                ((MeaTraceAndTChartAverages)SegmentDisplay.Display).SetOverlayCheckBoxEnabled(true);
            }

            exploreRunning = false;
            experimentRunning = false;
        }

        /// <summary>
        /// Shuts the session down. It detaches display and analyzer handlers, finishes the
        /// displays, then finishes the analyzers in chain order. isFinishing stays set throughout,
        /// so the QT completion raised by Cancel does not update the interface.
        /// </summary>
        public override void Finish()
        {
            isFinishing = true;

            hbDetector.EvtHBDetect -= OnHBDetected;
            hbDetector.EvtNaPeak -= OnNaPeak;
            hbDetector.EvtProgress -= OnHBDetectorProgress;
            hbAverager.EvtAverage -= OnHbAveragerEvtAverage;
            hb2DAnalyzer.EvtLatency -= OnHB2DAnalyzerEvtLatency;
            hb2DAnalyzer.EvtNaPeak2D -= OnHB2DAnalyzerEvtNaPeak2D;
            mappingToolSelectedWell.EvtNewMap -= OnMappingToolSelectedWellEvtNewMap;
            qtDetector.EvtQTIntervalSelection -= OnQTInterval;
            RawDataDisplay.Display.EvtChannelClick -= OnRawDataDisplayEvtChannelClick;

            SegmentDisplay.Display.EvtChannelClick -= OnAveragerDisplayEvtChannelClick;
            SegmentDisplay.Settings.EvtWellIDChanged -= OnAveragerDisplayMeaIDChanged;
            SegmentDisplay.Display.EvtChannelSelectButtonClick -= OnChannelSelectButtonClick;
            SegmentDisplay.EvtRequestStoredSegments -= OnRequestStoredSegments;
            ((MeaTraceAndTChartAverages)SegmentDisplay.Display).EvtCheckBoxOverlayChecked -= OnOverlayButtonChecked;

            RawDataDisplay.Finish();
            SegmentDisplay.Finish();
            OverviewDisplay.Finish();

            MapDisplay.SizeChanged -= OnMapDisplaySizeChanged;
            MapDisplay.EvtMapCreatorSettingChanged -= OnMapDisplayMapCreatorSettingChanged;

            hbDetector.Finish();
            hbAverager.Finish();
            // Flushing HB2D up to long.MaxValue pushes out everything it still holds before it is
            // finished.
            hb2DAnalyzer.Flush(long.MaxValue);
            hb2DAnalyzer.Finish();
            qtDetector.Cancel();
            qtDetector.Finish();

            mappingToolSelectedWell.Finish();
            OverviewBitmapTool.Finish();
            isFinishing = false;
        }

        /// <summary>
        /// Forwards per-channel detection progress to HB2D for the channel's well. Channels that
        /// belong to no plate well are ignored.
        /// </summary>
        private void OnHBDetectorProgress(object sender, HBDetector.HBProgressEventArgs e)
        {
            InfoWell well = plateInfo.GetWell(e.ChID);

            if (well != null)
            {
                hb2DAnalyzer.SetProgress(GetWellID(well.ID), e.ChID, e.TimeStampTo);
            }
        }

        /// <summary>
        /// Rebuilds the segment display for the current well and dose. Markers and traces are
        /// cleared first, and with the overlay active the stored averages and T markers are redrawn
        /// for the first selected channel. It then reconnects the parameter display and marks the
        /// dose.
        /// </summary>
        public override void RestartDisplays(long timeStamp)
        {
            SegmentDisplay.Display.ClearAllMarkers();
            SegmentDisplay.Display.ClearAllTraces();
            ResultsAccessInfo info = GetResultsAccessInfo(currentWellID, currentDoseIndex);

            if (SegmentDisplay.Display.IsOverlayActive())
            {
                SegmentDisplay.Display.RemoveOverlayTraces();
                // First throws if no channel is selected, so overlay mode is expected to have a
                // selection.
                int chID = SegmentDisplay.Display.SelectedChannelIDs.First();
                AddAverageOverlayForChannel(chID);

                if (info != null)
                {
                    SegmentDisplay.Display.SetLegendLabel(chID, info.Dose);
                }
                else
                {
                    // Used when there is no results entry for the current dose. If the dose index
                    // is past the end of the well's series, the legend gets the last dose label.
                    // For example, with four doses and currentDoseIndex 4 it shows the label at
                    // index 3.
                    int wellID = plateInfo.GetWell(chID).ID;
                    DilutionSeries series = GetCompoundForWell(wellID).WellSeries(wellID);
                    if (series.Count <= currentDoseIndex && series.Count > 0)
                    {
                        SegmentDisplay.Display.SetLegendLabel(chID, series.Last().Label);
                    }
                }
                SetQTIntervalsInSegmentDisplay(chID);
            }

            ConnectParameterDisplayWithChannel(currentChannelID);
            if (info != null)
            {
                ParameterDisplay.MarkDose(info.Dose);
            }
        }

        /// <summary>
        /// Opens at most one analyzer settings dialog, as reported by IsShowing. Each instrument's
        /// per-well algorithm settings go into new dictionaries keyed as in the instruments, and
        /// edits are reported through OnSettingModified.
        /// </summary>
        public override void DisplayAnalyzerSettingsDlg(ExperimentDefinitionSettings set)
        {
            if (!CardioAnalyzerConfigDlg.IsShowing)
            {
                CardioAnalyzerConfigViewModel.AnalyzerInstrumentSettings currentSettings
                    = new CardioAnalyzerConfigViewModel.AnalyzerInstrumentSettings();

                currentSettings.HBDetectSettings = hbDetector.Settings.AlgorithmSettings.Get().ToDictionary(x => x.Key, x => x.Value);
                currentSettings.HBAveragerSettings = hbAverager.Settings.AlgorithmSettings.Get().ToDictionary(x => x.Key, x => x.Value);
                currentSettings.HB2DSettings = hb2DAnalyzer.Settings.AlgorithmSettings.Get().ToDictionary(x => x.Key, x => x.Value);
                currentSettings.QTSettings = qtDetector.Settings.AlgorithmSettings.Get().ToDictionary(x => x.Key, x => x.Value);
                // Channel selection settings are cast to the online selection type. Any entry of
                // another type would throw InvalidCastException here.
                currentSettings.ChannelSelectionSettings = channelSelector.Settings.AlgorithmSettings.Get()
                                                                           .ToDictionary(x => x.Key, x => (CardioOnlineChannelSelectionAlgorithmSettings)x.Value);

                ExperimentIdentifier experimentID = new ExperimentIdentifier(ExperimentGuid, 0, 0);

                analyzerSettingsDlg = new CardioAnalyzerConfigDlg(plateInfo, currentSettings, Compounds, experimentID, this.currentWellID);

                // Editing is allowed only outside an experiment and when the plate has a defined
                // layout. Start and Stop toggle the same state later.
                analyzerSettingsDlg.EnableControls(!experimentRunning && plateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined);
                analyzerSettingsDlg.EvtSettingModified += OnSettingModified;
                analyzerSettingsDlg.Show();
            }
        }

        private void OnSettingModified(object sender, EventArgs e)
        {
            SignalSettingModified();
        }

        /// <summary>
        /// Brackets a settings load together with EndReadSettings. Analyzer units are removed
        /// before new settings are read, and display loads clear all map creators.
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
        /// Rebuilds the analyzer units after a load. Stream notifications are muted during the
        /// rebuild, and turning them back on re-binds the displays once.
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

        #endregion Work

        #region Export

        /// <summary>
        /// Well IDs become WellIdentifiers of the current experiment, so only results recorded
        /// under this ExperimentGuid are written. An unknown compound writes nothing.
        /// </summary>
        public override void WriteResults(XmlWriter writer, int internalCompoundID, List<int> wellIDs, List<string> doses)
        {
            if (results.Contains(internalCompoundID))
            {
                results.Compounds[internalCompoundID].Write(writer, wellIDs.Select(x => new WellIdentifier(ExperimentGuid, x)).ToList(), doses);
            }
        }

        /// <summary>
        /// Replaces all results with the single compound read from XML. Compounds without a
        /// matching internal ID are dropped, and the dose-response plots, dose-response data and
        /// ExperimentGuid are rebuilt from what was read.
        /// </summary>
        public override void ReadResults(XmlReader reader)
        {
            ResultsCompound resultsCompound = new ResultsCompound(-1, DataSourceSettings.SignalExponent);
            resultsCompound.Read(reader);

            results.Clear();
            // AddCompound creates the slot, and the next line replaces it with the read object so
            // its doses and selections are kept.
            results.AddCompound(resultsCompound.CompoundID, resultsCompound.SignalExponent);
            results.Compounds[resultsCompound.CompoundID] = resultsCompound;

            DoseResponseDisplay.RemoveAllDoseResponsePlots();
            // Iterates over a ToList copy because compounds are removed from Compounds inside the
            // loop, which would break enumeration of the live collection.
            foreach (var compound in Compounds.ToList())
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

            UpdateResults();

            // The experiment GUID is taken from the first well of the first dose of the first
            // compound. Results without any dose or well make First throw.
            ExperimentGuid = results.Compounds.Values.First().Doses.Values.First().Wells.Keys.First().ExperimentGuid;
        }

        /// <summary>
        /// Exports results through the chosen engine. Errors are reported in a message box instead
        /// of being thrown. The voltage unit is set only for exponents -9 and -12, so other
        /// exponents keep the exporter's default.
        /// </summary>
        public override void ExportResults(Stream stream, FileIO.ExportConfiguration config, CardioNeuroBase.enExportFormat format)
        {
            FileIO.ResultsExporter exporter = new FileIO.ResultsExporter();

            exporter.Compounds = Compounds;
            exporter.ExportConfig = config;
            exporter.Plate = config.Plate;
            exporter.Results = results;
            if (DataSourceSettings.SignalExponent == -9)
            {
                exporter.VoltageUnit = "nV";
            }
            else if (DataSourceSettings.SignalExponent == -12)
            {
                exporter.VoltageUnit = "pV";
            }

            if (format == CardioNeuroBase.enExportFormat.CSV)
            {
                using (FileIO.CsvResultsExportEngine csvExport = new FileIO.CsvResultsExportEngine(stream))
                {
                    exporter.ExportEngine = csvExport;

                    ResultTuple writeResult = exporter.Write();
                    if (!writeResult.IsOK())
                    {
                        MessageBox.Show(writeResult.Message, "Error writing results", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            else if (format == CardioNeuroBase.enExportFormat.XLSX)
            {
                using (FileIO.ExcelResultsExportEngine excelExport = new FileIO.ExcelResultsExportEngine(stream))
                {
                    exporter.ExportEngine = excelExport;

                    ResultTuple writeResult = exporter.Write();
                    if (!writeResult.IsOK())
                    {
                        MessageBox.Show(writeResult.Message, "Error writing results", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    // The XLSX branch closes and disposes the caller's stream itself. The CSV
                    // branch leaves it to the engine's disposal and the caller.
                    stream.Close();
                    stream.Dispose();
                }
            }
        }

        #endregion Export

        #region Run

        /// <summary>
        /// Builds the dose, well and channel skeleton for one compound whose results entry already
        /// exists. For each well on the plate and each dose of its series, it adds the dose if
        /// missing, the well, a default segment and one channel per recording electrode. For
        /// example, 2 wells, 3 doses and 4 electrodes give 3 doses, each holding 2 wells with 4
        /// channels.
        /// </summary>
        private void ResetResultsStructureCompoundInternal(Compound comp, bool reuseSelectedChannels, Dictionary<WellIdentifier, List<int>> resultChannels)
        {
            if (comp == null)
            {
                return;
            }

            foreach (int wellID in comp.WellIDs)
            {
                foreach (var dose in comp.WellSeries(wellID))
                {
                    // Wells that the compound lists but the current plate lacks are skipped, so a
                    // plate change quietly drops them from the results.
                    if (plateInfo.Wells.ContainsKey(wellID))
                    {
                        if (!results.Contains(comp.InternalCompoundID, dose.Label))
                        {
                            results.Compounds[comp.InternalCompoundID].AddDose(dose.Label);
                        }

                        results.Compounds[comp.InternalCompoundID].Doses[dose.Label].AddCardioWell(ExperimentGuid, wellID, plateInfo.Wells[wellID]);
                        var id = new WellIdentifier(ExperimentGuid, wellID);
                        results.Compounds[comp.InternalCompoundID].Doses[dose.Label].Wells[id].AddDefaultSegment();
                        foreach (var electrode in plateInfo.Wells[wellID].RecordingElectrodes)
                        {
                            results.Compounds[comp.InternalCompoundID].AddChannel(dose.Label, id, electrode.ChannelID);
                        }
                    }
                }
            }

            if (reuseSelectedChannels)
            {
                foreach (var well in resultChannels.Keys)
                {
                    // The saved key is rebuilt with the current ExperimentGuid, so selections
                    // saved under another experiment are matched by well number alone.
                    WellIdentifier id = new WellIdentifier(ExperimentGuid, well.ID);
                    if (results.Contains(comp.InternalCompoundID, id))
                    {
                        results.Compounds[comp.InternalCompoundID].SetResultChannelsForWell(id, resultChannels[well]);
                        foreach(var chID in resultChannels[well])
                        {
                            // Only the wells shown in the segment and raw displays get the blue
                            // selection border. Other wells show theirs when SetCurrentWell marks
                            // them.
                            if(well.ID == SegmentDisplay.Settings.WellID)                        
                            {
                                SegmentDisplay.Display.SetChannelBorder(chID, Multiwell.GUI.Utils.Colors.ControlIconBlue, 5);
                            }
                            if(well.ID == RawDataDisplay.Settings.WellID)
                            {
                                RawDataDisplay.Display.SetChannelBorder(chID, Multiwell.GUI.Utils.Colors.ControlIconBlue, 5);
                            }
                        }
                    }
                }
            }
            // The dilution series reaches the results only when the layout is defined.
            if (plateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined)
            {
                results.Compounds[comp.InternalCompoundID].SetDilutionSeries(comp.DilutionSeries);
            }
        }

        /// <summary>
        /// Rebuilds one compound's results and, if asked, keeps the channel selections. Selections
        /// are gathered from all compounds into one map keyed by well. A later compound overwrites
        /// an earlier one's entry for the same well.
        /// </summary>
        private void ResetResultsStructureCompound(int compID, bool reuseSelectedChannels)
        {
            Dictionary<WellIdentifier, List<int>> savedResultChannels = new Dictionary<WellIdentifier, List<int>>();

            if (reuseSelectedChannels)
            {
                foreach (var compoundID in results.Compounds.Keys)
                {
                    foreach (var element in results.Compounds[compoundID].SelectedChannels
                                                                          .ToDictionary(kvp => kvp.Key, kvp => kvp.Value))
                    {
                        savedResultChannels[element.Key] = element.Value;
                    }
                }
            }

            // An existing compound entry is emptied in place. A missing one is created with the
            // current signal exponent.
            if (results.Contains(compID))
            {
                results.Compounds[compID].Clear();
            }
            else
            {
                results.AddCompound(compID, DataSourceSettings.SignalExponent);
            }

            // Find returns null for an unknown internal ID, and the internal method then returns
            // without building anything.
            ResetResultsStructureCompoundInternal(Compounds.Find(c => c.InternalCompoundID == compID), reuseSelectedChannels, savedResultChannels);
        }

        /// <summary>
        /// Rebuilds the whole results tree from Compounds and creates the root on first use. With
        /// reuseSelectedChannels, the selections of all compounds are saved before the clear and
        /// reapplied per well afterwards.
        /// </summary>
        public override void ResetResultsStructure(bool reuseSelectedChannels)
        {
            if (results == null)
            {
                results = new Branelor.Multiwell.Results.Results();
            }

            Dictionary<WellIdentifier, List<int>> savedResultChannels = new Dictionary<WellIdentifier, List<int>>();

            if (reuseSelectedChannels)
            {
                foreach (var compoundID in results.Compounds.Keys)
                {
                    foreach (var element in results.Compounds[compoundID].SelectedChannels
                                                                          .ToDictionary(kvp => kvp.Key, kvp => kvp.Value)) //clone dictionary, so we avoid to modify the dictionary we are iterating over
                    {
                        savedResultChannels[element.Key] = element.Value;
                    }
                }
            }

            // Everything is cleared, so all averages, peaks and QT intervals are lost. Only the
            // saved channel selections survive.
            results.Clear();

            foreach (Compound comp in Compounds)
            {
                results.AddCompound(comp.InternalCompoundID, DataSourceSettings.SignalExponent);
                ResetResultsStructureCompoundInternal(comp, reuseSelectedChannels, savedResultChannels);
            }
        }

        /// <summary>
        /// Prepares the analyzers for the next recording phase. The detector buffer is emptied, the
        /// averager is restarted per channel with its well intervals, and HB2D and QT state are
        /// reset. Dose-response results are refreshed, and from the second dose on a compound
        /// without a baseline gets the control label as baseline.
        /// </summary>
        public override void ResetInstrumentsForRecordingPhaseStart(long timeStamp)
        {
            hbDetector.ResetBuffer();
            hbAverager.Reset();
            hbAverager.Start();
            foreach (int chID in hbAverager.GetAveragerIDs())
            {
                WellIdentifier id = GetWellIDFromChannel(chID);
                hbAverager.Start(chID, hbAverager.Settings.AlgorithmSettings[id].PreInterval, hbAverager.Settings.AlgorithmSettings[id].PostInterval);
            }
            hb2DAnalyzer.Reset();
            qtDetector.Reset();
            // UpdateResults adds any compound missing from results, so the indexer in the baseline
            // loop finds an entry for each compound.
            UpdateResults();
            if (currentDoseIndex != 0)
            {
                foreach (Compound comp in Compounds)
                {
                    if (String.IsNullOrEmpty(results.Compounds[comp.InternalCompoundID].BaseLineDose))
                    {
                        results.Compounds[comp.InternalCompoundID].SetBaseLineDose(DilutionSeries.ControlLabel);
                    }
                }
            }
        }

        /// <summary>
        /// With a defined layout, rebuilds the display wiring. It makes a fresh Na peak event
        /// stream with one entity per electrode, registers markers, lays out the grids, recreates
        /// the dose-response plots and restores the current well. The selected-well map is rescaled
        /// in every case.
        /// </summary>
        public override void ResetDisplays()
        {
            if (plateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined)
            {
                InfoStreamEvent infoStreamEventNaPeak = new InfoStreamEvent();
                infoStreamEventNaPeak.StreamType = enStreamType.Event;
                infoStreamEventNaPeak.DataSubType = enEventSubType.Position;
                infoStreamEventNaPeak.Label = "Na_Peaks";
                // Each call creates a new stream GUID, so the raw display receives a different
                // event stream identity after every reset.
                infoStreamEventNaPeak.Stream = System.Guid.NewGuid();
                infoStreamEventNaPeak.SourceStream = System.Guid.Empty;

                var dictEventMarkerSettingsID = new Dictionary<int, BaseDisplaySettings.EventMarkerSettings>();
                var timeStampKeyDictView      = new Dictionary<int, BaseDisplaySettings.EventMarkerSettings>();
                var segmentKeyView            = new Dictionary<int, BaseDisplaySettings.EventMarkerSettings>();                

                //Event stream events with label text linked to electrode number
                foreach (int wellID in DataSourceSettings.OutputStreamElectrodeData.Entities.GetGroupIDs())
                {
                    foreach (int elecID in DataSourceSettings.OutputStreamElectrodeData.Entities.GetIDs(wellID))
                    {
                        InfoEvent infoEvent      = new InfoEvent();
                        infoEvent.Label          = "NaPeak_" + elecID.ToString();
                        infoEvent.ID             = elecID;
                        infoEvent.SourceChannels = new Dictionary<int, InfoChannel>();
                        infoEvent.SourceChannels.Add(elecID, DataSourceSettings.AvailableElectrodeDataChannels.Entities.GetItem(elecID));
                        infoEvent.GroupID        = wellID;
                        infoStreamEventNaPeak.Entities.Add(infoEvent);

                        // Three marker styles per electrode: red rectangles for detector
                        // timestamps on raw traces, blue discs at the envelope top for Na peak
                        // events, and chartreuse discs for QT timestamps on the segment display.
                        timeStampKeyDictView.Add(elecID, new BaseDisplaySettings.EventMarkerSettings(elecID, MarkerTool.enPointerStyle.Rectangle, new Size(4, 4), MarkerTool.enMarkerPos.Center, Color.Red));

                        dictEventMarkerSettingsID.Add(infoEvent.ID, new BaseDisplaySettings.EventMarkerSettings(infoEvent.ID, MarkerTool.enPointerStyle.Disc, new Size(4, 4), MarkerTool.enMarkerPos.EnvelopeTop, new Color?(Multiwell.GUI.Utils.Colors.ControlIconBlue)));
                        segmentKeyView.Add(elecID, new BaseDisplaySettings.EventMarkerSettings(elecID, MarkerTool.enPointerStyle.Disc, new Size(4, 4), MarkerTool.enMarkerPos.EnvelopeTop, new Color?(Color.Chartreuse)));

                        RawDataDisplay.SetChannelLabelAsMEAChannelName(elecID);
                        SegmentDisplay.SetChannelLabelAsMEAChannelName(elecID);
                    }                    

                    mappingToolSelectedWell.AddMapCreator(wellID);
                    OverviewBitmapTool.AddMapCreator(wellID);
                }

                // The event stream is set before its marker settings are registered, so the entity
                // IDs registered next belong to this stream.
                RawDataDisplay.SetInputEventStream(infoStreamEventNaPeak);
                RawDataDisplay.RegisterEventEntities(dictEventMarkerSettingsID);

                RawDataDisplay.RegisterTimeStampEntities(timeStampKeyDictView);
                SegmentDisplay.SetInputTimeStampStream(qtDetector.Settings.OutputTimeStampStream);
                SegmentDisplay.RegisterTimeStampEntities(segmentKeyView);

                MakeRawDataAndSegmentDisplayLayout();
                OverviewDisplay.ResetDisplay();

                DoseResponseDisplay.RemoveAllDoseResponsePlots();
                foreach (var compound in Compounds)
                {
                    DoseResponseDisplay.AddDoseResponsePlot(compound.InternalCompoundID, compound.CompoundID);
                    DoseResponseDisplay.SetDilutionSeries(compound.InternalCompoundID, compound.DilutionSeries);
                }
                DoseResponseDisplay.BuildDisplay();
                MapDisplay.Clear();
                ParameterDisplay.Clear();
                ConnectParameterDisplayWithChannel(currentChannelID);

                // Keeps the current well if the plate still has it, otherwise falls back to the
                // first well. An empty plate leaves the current well unchanged.
                if (plateInfo.Wells.ContainsKey(currentWellID.ID))
                {
                    SetCurrentWell(currentWellID);
                }
                else if (plateInfo.WellCount > 0)
                {
                    SetCurrentWell(GetWellID(plateInfo.Wells.First().Value.ID));
                }
            }

            RescaleSelectedWellMapCreator();
        }

        /// <summary>
        /// Order matters: streams and instrument units follow the new plate, the results tree is
        /// then rebuilt without the old selections, and the displays last, because they read both
        /// the plate and the results.
        /// </summary>
        public override void ResetPlateInfo(InfoPlate infoPlate)
        {
            plateInfo = infoPlate;

            ReconnectStreams();
            ResetResultsStructure(false);
            ResetDisplays();
        }

        /// <summary>
        /// Repeats the input wiring of InitializeInstruments for the current electrode stream. It
        /// then rebuilds all units with notifications muted and restarts each averager channel with
        /// its well intervals, as StartTools does.
        /// </summary>
        public override void ReconnectStreams()
        {
            RemoveAllInstruments();
            mappingToolSelectedWell.RemoveAllMapCreators();
            OverviewBitmapTool.Clear();

            hbDetector.Settings.SetInputAnalogStream(DataSourceSettings.OutputStreamElectrodeData);
            hbAverager.Settings.SetInputAnalogStream(DataSourceSettings.OutputStreamElectrodeData);

            hbAverager.Settings.SetInputTimeStampStream(hbDetector.Settings.OutputTimeStampStream);
            CutoutStream = hbAverager.Settings.OutputSegmentStream;
            hb2DAnalyzer.Settings.SetInputTimeStampStream(hbDetector.Settings.OutputTimeStampStream);

            mappingToolSelectedWell.Settings.SetInputTimeStampStream(hb2DAnalyzer.Settings.OutputTimeStampStream);
            OverviewBitmapTool.Settings.SetInputTimeStampStream(hb2DAnalyzer.Settings.OutputTimeStampStream);
            OverviewBitmapTool.Settings.SetInputSegmentStream(hbAverager.Settings.OutputSegmentStream);

            qtDetector.Settings.SetInputSegmentStream(hbAverager.Settings.OutputSegmentStream);

            // Muting notifications keeps the timestamp streams from signalling each entity as
            // units are added one by one.
            EnableStreamNotify(false);

            AddAllInstruments();
            foreach (int chID in hbAverager.GetAveragerIDs())
            {
                WellIdentifier id = GetWellIDFromChannel(chID);
                hbAverager.Start(chID, hbAverager.Settings.AlgorithmSettings[id].PreInterval, hbAverager.Settings.AlgorithmSettings[id].PostInterval);
            }

            EnableStreamNotify(true);
        }

        /// <summary>
        /// Turns change notifications on the detector and QT output timestamp entities off or on.
        /// When turning on, it also re-binds the raw and segment displays to their streams, so they
        /// pick up the rebuilt entity lists in one step.
        /// </summary>
        private void EnableStreamNotify(bool enable)
        {
            hbDetector.Settings.OutputTimeStampStream.Entities.Notify = enable;
            qtDetector.Settings.OutputTimeStampStream.Entities.Notify = enable;

            if (enable)
            {
                RawDataDisplay.Settings.SetInputAnalogStream(DataSourceSettings.OutputStreamElectrodeData);
                RawDataDisplay.SetInputTimeStampStream(hbDetector.Settings.OutputTimeStampStream);
                SegmentDisplay.Settings.SetInputSegmentStream(hbAverager.Settings.OutputSegmentStream);
                SegmentDisplay.SetInputTimeStampStream(qtDetector.Settings.OutputTimeStampStream);
            }
        }

        /// <summary>
        /// Lays out both trace displays for the current well, or for the first plate well if the
        /// current one is missing. The plate therefore needs at least one well. Grid width and
        /// height are the largest electrode X and Y. For example, electrodes at (0,0), (100,0),
        /// (0,100) and (100,100) give 100 by 100.
        /// </summary>
        private void MakeRawDataAndSegmentDisplayLayout()
        {
            InfoWell initialWell;
            if (plateInfo.Wells.ContainsKey(currentWellID.ID))
            {
                initialWell = plateInfo.Wells[currentWellID.ID];
            }
            else
            {
                initialWell = plateInfo.Wells.First().Value;
            }

            Dictionary<int, ChannelSettings> channelSettings = new Dictionary<int, ChannelSettings>();
            int maxX = 0;
            int maxY = 0;
            foreach (InfoElectrode electrode in initialWell.RecordingElectrodes)
            {
                ChannelSettings channel = new ChannelSettings();

                channel.DisplayGridColumn = electrode.GridLocation.X;
                channel.DisplayGridRow = electrode.GridLocation.Y;
                channel.ElectrodeX = electrode.Location.X;
                channel.ElectrodeY = electrode.Location.Y;
                channel.ElectrodeZ = 0;
                channel.ID = electrode.ID;
                channel.Name = electrode.Label;
                channelSettings.Add(electrode.ID, channel);

                if (electrode.Location.X > maxX)
                {
                    maxX = electrode.Location.X;
                }

                if (electrode.Location.Y > maxY)
                {
                    maxY = electrode.Location.Y;
                }
            }
            // Notify is switched off while the grid settings are set and switched back on
            // afterwards.
            RawDataDisplay.Display.Settings.Notify = false;
            RawDataDisplay.Settings.WellID = initialWell.ID;
            RawDataDisplay.Display.Settings.LayoutSettings = channelSettings;
            RawDataDisplay.Display.Settings.GridColumns = initialWell.ElectrodeGridColumns;
            RawDataDisplay.Display.Settings.GridRows = initialWell.ElectrodeGridRows;
            RawDataDisplay.Display.Settings.GridWidth = maxX;

            RawDataDisplay.Display.Settings.Notify = true;
            RawDataDisplay.Display.Settings.GridHeight = maxY;

            SegmentDisplay.Display.Settings.Notify = false;
            SegmentDisplay.Display.Settings.LayoutSettings = channelSettings;
            SegmentDisplay.Display.Settings.GridColumns = initialWell.ElectrodeGridColumns;
            SegmentDisplay.Display.Settings.GridRows = initialWell.ElectrodeGridRows;
            SegmentDisplay.Display.Settings.GridWidth = maxX;
            SegmentDisplay.Display.Settings.GridHeight = maxY;
            SegmentDisplay.Display.Settings.Notify = true;
        }

        public override void SetCurrentChannel(int channelID)
        {
            currentChannelID = channelID;
        }

        /// <summary>
        /// Moves all views to a well. The raw and segment displays show it, the segment window
        /// takes its averager intervals when it has settings, and the map is refreshed while
        /// displaying. Its saved selected channels get borders, and the first of them is selected
        /// in the raw and overview displays.
        /// </summary>
        public override void SetCurrentWell(WellIdentifier wellID)
        {
            currentWellID = wellID;
            RawDataDisplay.Settings.WellID = wellID.ID;

            if ((hbAverager.Settings.Contains(wellID)))
            {
                SegmentDisplay.SetPrePostInterval(hbAverager.Settings.AlgorithmSettings[wellID].PreInterval, hbAverager.Settings.AlgorithmSettings[wellID].PostInterval);
            }

            SegmentDisplay.Settings.WellID = wellID.ID;

            if (DisplayData)
            {
                // Map
                MapDisplay.WellID = wellID.ID;
                UpdateMapDisplay(); // update map to new well
            }

            // Dose index 0 is enough here because SelectedChannels is stored per compound and
            // well, not per dose.
            ResultsAccessInfo info = GetResultsAccessInfo(wellID, 0);
            if (info != null && results.Contains(info.CompoundID, info.Dose, info.Well)
                && results.Compounds[info.CompoundID].SelectedChannels.ContainsKey(info.Well))
            {
                List<int> chs = results.Compounds[info.CompoundID].SelectedChannels[info.Well];
                foreach (int chID in chs)
                {
                    MarkChannelInDisplay(chID);
                }
                if (chs.Count > 0)
                {
                    RawDataDisplay.Display.SelectChannel(chs[0], true);
                    OverviewDisplay.Display.SelectChannel(chs[0]);
                }
            }
        }

        /// <summary>
        /// The display is disconnected before the index changes, because the disconnect looks up
        /// the channel under the old dose, and then reconnected under the new one.
        /// </summary>
        public override void SetCurrentDoseIndex(int doseIndex)
        {
            DisconnectParameterDisplayFromChannel(currentChannelID);
            currentDoseIndex = doseIndex;
            ConnectParameterDisplayWithChannel(currentChannelID);
        }

        /// <summary>
        /// For each well in the region that has a result entry at that dose, replaces the dose time
        /// range's start and keeps its end. For example, a range of 500 to 9000 becomes 1200 to
        /// 9000 for timestamp 1200.
        /// </summary>
        public override void SetDoseStartTimeStamp(int doseIndex, long timeStamp, PlateRegion region)
        {
            foreach (Compound comp in Compounds)
            {
                foreach (int wellID in comp.WellIDs)
                {
                    ResultsAccessInfo info = GetResultsAccessInfo(wellID, doseIndex);
                    if (info != null &&
                        results.Contains(info.CompoundID, info.Dose, info.Well) &&
                        region.Wells.Contains(wellID))
                    {
                        long end = results.Compounds[info.CompoundID].Doses[info.Dose].Wells[info.Well].DoseTimeRange.To;
                        results.Compounds[info.CompoundID].Doses[info.Dose].Wells[info.Well].DoseTimeRange = new TimeRange(timeStamp, end);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of SetDoseStartTimeStamp: replaces the end of the range and keeps its start. Work
        /// calls it with each packet's end time during analysis.
        /// </summary>
        public override void SetDoseStopTimeStamp(int doseIndex, long timeStamp, PlateRegion region)
        {
            foreach (Compound comp in Compounds)
            {
                foreach (int wellID in comp.WellIDs)
                {
                    ResultsAccessInfo info = GetResultsAccessInfo(wellID, doseIndex);
                    if (info != null &&
                        results.Contains(info.CompoundID, info.Dose, info.Well) &&
                        region.Wells.Contains(wellID))
                    {
                        long start = results.Compounds[info.CompoundID].Doses[info.Dose].Wells[info.Well].DoseTimeRange.From;
                        results.Compounds[info.CompoundID].Doses[info.Dose].Wells[info.Well].DoseTimeRange = new TimeRange(start, timeStamp);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the compound's results skeleton for the new series and keeps its channel
        /// selections, then hands the series to the dose-response display and to the results. The
        /// rebuild adds the compound if missing, so the indexer afterwards finds it.
        /// </summary>
        public override void SetDilutionSeries(int compoundID, DilutionSeries newDilutionSeries)
        {
            ResetResultsStructureCompound(compoundID, true);
            DoseResponseDisplay.SetDilutionSeries(compoundID, newDilutionSeries);
            results.Compounds[compoundID].SetDilutionSeries(newDilutionSeries);
        }


        /// <summary>
        /// Propagates the sampling tick to every per-well algorithm settings of the detector,
        /// averager, HB2D and QT detector, and to the three trace displays and the report trace
        /// tool.
        /// </summary>
        public override void SetTick(long tick)
        {
            foreach (var detSet in hbDetector.Settings.AlgorithmSettings.Get())
            {
                detSet.Value.Tick = tick;
            }

            foreach (var avgSet in hbAverager.Settings.AlgorithmSettings.Get())
            {
                avgSet.Value.Tick = tick;
            }

            foreach (var it2d in hb2DAnalyzer.Settings.AlgorithmSettings.Get())
            {
                it2d.Value.Tick = tick;
            }

            foreach(var qt in qtDetector.Settings.AlgorithmSettings.Get())
            {
                qt.Value.Tick = tick;
            }

            RawDataDisplay.Display.SetTick(tick);
            SegmentDisplay.Display.SetTick(tick);
            OverviewDisplay.Display.Tick = tick;
            reportTraceTool.SetTick(tick);
        }

        /// <summary>
        /// Stores the conversion factor for later report chapters and propagates it to the
        /// detector, averager and QT algorithm settings and to the trace displays and trace tool.
        /// </summary>
        public override void SetConversionFactor(long convFactor)
        {
            this.conversionFactor = convFactor;

            foreach (var detSet in hbDetector.Settings.AlgorithmSettings.Get())
            {
                detSet.Value.ConversionFactor = this.conversionFactor;
            }

            foreach (var avgSet in hbAverager.Settings.AlgorithmSettings.Get())
            {
                avgSet.Value.ConversionFactor = this.conversionFactor;
            }

            foreach (var qtSet in qtDetector.Settings.AlgorithmSettings.Get())
            {
                qtSet.Value.ConversionFactor = this.conversionFactor;
            }

            RawDataDisplay.Display.SetConversionFactor(conversionFactor);
            SegmentDisplay.Display.SetConversionFactor(conversionFactor);
            OverviewDisplay.Display.ConversionFactor = conversionFactor;
            reportTraceTool.SetConversionFactor(conversionFactor);
        }

        /// <summary>
        /// Updates the exponent in the detector's algorithm settings and the trace displays. The
        /// Peak-to-Peak parameters are removed and re-added with the new exponent, and the overview
        /// y axis is reconverted so it stays at -100 µV to +100 µV.
        /// </summary>
        public override void SetSignalExponent(int signalExponent)
        {
            foreach (var detSet in hbDetector.Settings.AlgorithmSettings.Get())
            {
                detSet.Value.SignalExponent = signalExponent;
            }

            RawDataDisplay.Display.SetSignalExponent(signalExponent);
            SegmentDisplay.Display.SetSignalExponent(signalExponent);
            OverviewDisplay.SetSignalExponent(signalExponent);
            DoseResponseDisplay.RemoveParameter(DoseResponsePlotSettings.enParameter.PeakToPeak);
            DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.PeakToPeak, "Peak-to-Peak", "V", signalExponent, "Normalized Peak-to-Peak [%]", true);
            ParameterDisplay.RemoveParameter(ParameterDisplaySettings.enParameter.NaPeakToPeak);
            ParameterDisplay.AddParameter(ParameterDisplaySettings.enParameter.NaPeakToPeak, "Na Peak-to-peak", "V", signalExponent, true);

            OverviewBitmapTool.Settings.YAxisMin = Branelor.Tools.Convert.Voltage("-100 µV", signalExponent);
            OverviewBitmapTool.Settings.YAxisSpan = Branelor.Tools.Convert.Voltage("200 µV", signalExponent);
        }

        /// <summary>
        /// Adds a stimulation marker only while displaying and only when the current well contains
        /// a stimulating electrode.
        /// </summary>
        public override void SignalStimulationTime(long stimulusStartTimeStamp)
        {
            if (DisplayData && GetWellsWithStimulation().Contains(currentWellID))
            {
                RawDataDisplay.AddStimulationMarker(stimulusStartTimeStamp);
            }
        }

        public override void SignalLedStimulationTime(int led, long timeStamp, long duration)
        {
            if (DisplayData && GetWellsWithLedStimulation(led).Contains(currentWellID))
            {
                RawDataDisplay.AddLedStimulationMarker(led, timeStamp, duration);
            }
        }

        /// <summary>
        /// ActiveWells maps an LED number to well numbers. An LED without an entry gives an empty
        /// list, so no marker is drawn.
        /// </summary>
        private List<WellIdentifier> GetWellsWithLedStimulation(int led)
        {
            List<int> wellIds = new List<int>();
            if (ApplicationSettings.LedStimulatorSettings.StimulusDefinition.ActiveWells.ContainsKey(led))
            {
                wellIds.AddRange(ApplicationSettings.LedStimulatorSettings.StimulusDefinition.ActiveWells[led]);
            }

            // return corresponding well identifiers
            return wellIds.Select<int, WellIdentifier>(GetWellID).ToList();
        }

        /// <summary>
        /// During explore, a region switch empties the detector buffer and restarts the channel
        /// selector from the switch timestamp for the new region's wells. The overview x axis moves
        /// to that timestamp in every mode.
        /// </summary>
        protected override void UpdatePlateRegion(long timeStamp)
        {
            if (exploreRunning)
            {
                hbDetector.ResetBuffer();
                channelSelector.Start(timeStamp, GetCurrentRegionWellIDs(), hbDetector.Settings, true);
            }
            OverviewDisplay.Display.SetXAxisMin(timeStamp);
        }

        /// <summary>
        /// The null-conditional calls let this run while instruments or settings do not exist yet.
        /// The current well is rebuilt with the same number under the new experiment, so
        /// comparisons with new identifiers still match.
        /// </summary>
        protected override void SetExperimentGuid(Guid experiment)
        {
            ApplicationSettings?.SetExperimentGuid(experiment);
            hbDetector?.SetExperimentGuid(experiment);
            hbAverager?.SetExperimentGuid(experiment);
            hb2DAnalyzer?.SetExperimentGuid(experiment);
            qtDetector?.SetExperimentGuid(experiment);
            channelSelector?.SetExperimentGuid(experiment);
            currentWellID = new WellIdentifier(experiment, currentWellID.ID);
        }

        /// <summary>
        /// The slower of the detector and averager defines how far analysis has got. For example,
        /// detector 5000 and averager 4200 give 4200.
        /// </summary>
        public override long GetLastAnalyzedTimestamp()
        {
            return (new long[]{hbDetector.CurrentTimeStamp, hbAverager.CurrentTimeStamp}).Min();
        }

        /// <summary>
        /// Maps the electrode IDs of both stimulation patterns to their wells, drops IDs that
        /// belong to no well, and removes duplicates. For example, electrodes 3 and 5 in well 1
        /// plus an unknown electrode 99 yield only well 1.
        /// </summary>
        private List<WellIdentifier> GetWellsWithStimulation()
        {
            List<int> combinedWellIDsList = new List<int>();
            combinedWellIDsList.AddRange(ApplicationSettings.StimulatorSettings.StimulationElectrodeIDsDefinedPattern);
            combinedWellIDsList.AddRange(ApplicationSettings.StimulatorSettings.StimulationElectrodeIDsInvertedPattern);

            return combinedWellIDsList.Select(x => plateInfo.GetWell(x))
                                        .Where(x => x != null)
                                        .Select(x => x.ID)
                                        .Distinct()
                                        .Select(x => GetWellID(x)).ToList();
        }
        #endregion Run        

        #region HBDetector

        /// <summary>
        /// Fans a detection batch out to three consumers in order: raw display markers when
        /// displaying, timestamps to the averager, and a packet to HB2D keyed by the event's well.
        /// </summary>
        private void OnHBDetected(object sender, HBDetector.HBDetectEventArgs e)
        {
            // Raw Data Display
            if (DisplayData)
            {
                foreach (int viewID in e.TimeStamps.Keys)
                {
                    RawDataDisplay.AddEventsForTimeStamps(viewID, e.TimeStamps[viewID]);
                }
            }

            // HB Averager
            hbAverager.AddTimeStamps(e.TimeStamps);

            // HB2D
            hb2DAnalyzer.Work(WrapHBInRawDataPacket(e.WellID, e.TimeStamps));
        }

        /// <summary>
        /// Builds one packet for HB2D under the well's ID, with one chunk per channel holding the
        /// timestamps of all tags. The packet spans the smallest From to the largest To. For
        /// example, 100–200 and 150–260 give 100–260, and an empty input leaves long.MaxValue to
        /// long.MinValue.
        /// </summary>
        private Dictionary<int, RawDataPacket<long>> WrapHBInRawDataPacket(WellIdentifier wellID, Dictionary<int, DataTimeStamp> timeStamps)
        {
            Dictionary<int, RawDataPacket<long>> wrap = new Dictionary<int, RawDataPacket<long>>();
            Dictionary<int, DataChunk<long>> dataChunks = new Dictionary<int, DataChunk<long>>();
            long from = long.MaxValue;
            long to = long.MinValue;

            foreach (int chID in timeStamps.Keys)
            {
                DataChunk<long> dataChunk = new DataChunk<long>(chID, timeStamps[chID].From, false, timeStamps[chID].GetTimeStampsForAllTags());
                dataChunks.Add(chID, dataChunk);
                from = from > timeStamps[chID].From ? timeStamps[chID].From : from;
                to = to < timeStamps[chID].To ? timeStamps[chID].To : to;
            }

            RawDataPacket<long> measuredTimeStamps = new RawDataPacket<long>(from, to, dataChunks);

            wrap.Add(wellID.ID, measuredTimeStamps);

            return wrap;
        }

        /// <summary>
        /// Draws minimum, maximum and slope markers for a Na peak and stores the peak under the
        /// channel's current dose. During explore the peak also goes to the channel selector.
        /// </summary>
        private void OnNaPeak(object sender, HBDetector.HBNaPeakEventArgs e)
        {
            // Raw Data Display
            if (DisplayData)
            {
                RawDataDisplay.AddEventMarker(e.ChID, e.NaPeak.MinimumTimeStamp, e.NaPeak.MinimumAmplitude, true);
                RawDataDisplay.AddEventMarker(e.ChID, e.NaPeak.MaximumTimeStamp, e.NaPeak.MaximumAmplitude, true);
                RawDataDisplay.AddEventMarker(e.ChID, e.NaPeak.SlopeAtTimeStamp, e.NaPeak.SlopeAtAmplitude, true);
            }

            // Results
            int wellID = plateInfo.GetWell(e.ChID).ID;
            ResultsAccessInfo info = GetResultsAccessInfo(wellID, currentDoseIndex);
            if (info != null && results.Contains(info.CompoundID))
            {
                ChannelResultAddress addr = new ChannelResultAddress(info.Dose, info.Well, 0, e.ChID);
                enHBTimeStampType timestampType = hbDetector.Settings.AlgorithmSettings[info.Well].HBTimeStampType;
                
                // During explore, the peak is flagged as new when the last stored peak predates
                // the most recent plate region switch. The flag is passed to AddNaPeak with the
                // peak.
                bool newNaPeak = false;
                if (exploreRunning)
                {
                    var naPeaks = results.Compounds[info.CompoundID].GetNaPeaks(addr);

                    if (naPeaks.Count > 0 && naPeaks.Last().GetTimeStamp(timestampType) < lastPlateRegionSwitchTimestamp)
                    {
                        newNaPeak = true;
                    }

                    channelSelector.AddNaPeak(info.Well, e.ChID, e.NaPeak);
                }
                results.Compounds[info.CompoundID].AddNaPeak(addr, e.NaPeak, timestampType, newNaPeak);                
            }
        }

        /// <summary>
        /// Flushes the detector once when a post-dose wait is active, its queue is empty and its
        /// current packet is done.
        /// </summary>
        private void OnHBDetectorWatchdog(WatchdogEventArgs obj)
        {
            if (waitForDetection && obj.DataQueueSize == 0 && hbDetector.PacketIsFinished && !hbDetectorFinished)
            {
                hbDetector.Flush();
                hbDetectorFinished = true;
            }
        }

        #endregion HBDetector

        #region HBAverager

        /// <summary>
        /// Only PreInterval or PostInterval changes for the current well resize the segment window.
        /// Changes for other wells are picked up when SetCurrentWell selects them.
        /// </summary>
        private void OnHbAveragerSettingChanged(object sender, BaseInstrumentSettings<HBAveragerAlgorithmSettings>.WellResetEventArgs e)
        {
            if (e.Well == currentWellID)
            {
                if (e.LastChanged == "PreInterval" || e.LastChanged == "PostInterval")
                {
                    SegmentDisplay.SetPrePostInterval(hbAverager.Settings.AlgorithmSettings[currentWellID].PreInterval, hbAverager.Settings.AlgorithmSettings[currentWellID].PostInterval);
                }
            }
        }

        /// <summary>
        /// Turns an averager result into an Average for one channel, draws it in the segment
        /// display and stores it under the current dose. For selected channels it also updates the
        /// overview peak-to-peak bitmap while displaying. Channels outside the available electrode
        /// list, and wells without results access info, are ignored.
        /// </summary>
        private void OnHbAveragerEvtAverage(object sender, HBAverager.HBAveragerEventArgs e)
        {
            if (DataSourceSettings.AvailableElectrodeDataChannels.Entities.Contains(e.ChID))
            {
                int wellID = plateInfo.GetWell(e.ChID).ID;
                ResultsAccessInfo info = GetResultsAccessInfo(wellID, currentDoseIndex);

                if (info == null)
                {
                    return;
                }

                // The stored start offset is the negated PreInterval. For example, a PreInterval
                // of 10000 gives a segment running from -10000 to the PostInterval.
                Average avg = new Average(e.From, e.To, e.Average.Segments[e.ChID], e.StdDev.Segments[e.ChID], e.Samples,
                                                  -hbAverager.Settings.AlgorithmSettings[info.Well].PreInterval, // Preinterval will always be negative!!!
                                                   hbAverager.Settings.AlgorithmSettings[info.Well].PostInterval);

                Dictionary<int, RawDataPacket<int>> wrapToSegmentDisplay = WrapAverageInRawDataPacket(e.ChID, avg);
                SegmentDisplay.Work(wrapToSegmentDisplay);

                if (results.Contains(info.CompoundID))
                {
                    ChannelResultAddress address = new ChannelResultAddress(info.Dose, info.Well, 0, e.ChID);
                    results.Compounds[info.CompoundID].SetAverage(address, avg);

                    if (results.Compounds[info.CompoundID].SelectedChannels.ContainsKey(info.Well) &&
                        results.Compounds[info.CompoundID].SelectedChannels[info.Well].Contains(e.ChID) &&
                        DisplayData)
                    {
                        OverviewBitmapTool.ExtractBitmap(OverviewBitmapTool.enParameter.Peak2PeakAmplitude, wrapToSegmentDisplay);
                    }
                }
            }
        }

        /// <summary>
        /// Packs one average into the shape the segment display expects. Key 0 holds the mean, key
        /// 1 the standard deviation, and key 2 a one-element array with the sample count. The
        /// packet range is the relative pre/post interval, not absolute time.
        /// </summary>
        private Dictionary<int, RawDataPacket<int>> WrapAverageInRawDataPacket(int chID, Average avg)
        {
            // Make data chunks
            Dictionary<int, DataChunk<int>> averageDataChunk = new Dictionary<int, DataChunk<int>>();
            DataChunk<int> meanDataChunk = new DataChunk<int>(chID, avg.From, false, avg.Mean);
            averageDataChunk.Add(0, meanDataChunk);
            DataChunk<int> stdDevDataChunk = new DataChunk<int>(chID, avg.From, false, avg.StdDev);
            averageDataChunk.Add(1, stdDevDataChunk);
            DataChunk<int> samplesDataChunk = new DataChunk<int>(chID, avg.From, false, new int[] { avg.Samples });
            averageDataChunk.Add(2, samplesDataChunk);

            // Make raw data packet
            RawDataPacket<int> rawDataPacket = new RawDataPacket<int>(avg.PreInterval, avg.PostInterval, averageDataChunk);

            Dictionary<int, RawDataPacket<int>> wrap = new Dictionary<int, RawDataPacket<int>>
                                                       {
                                                           { chID, rawDataPacket }
                                                       };
            return wrap;
        }

        /// <summary>
        /// Starts the post-dose analysis for all wells once a wait is active, the averager queue is
        /// empty and its packet is done, and only after the detector has been flushed, so the
        /// averager has seen every timestamp.
        /// </summary>
        private void OnHBAveragerWatchdog(WatchdogEventArgs obj)
        {
            if (waitForDetection && obj.DataQueueSize == 0 && hbDetectorFinished && hbAverager.PacketIsFinished && !hbAveragerFinished)
            {
                hbAveragerFinished = true;
                DoPostDoseAnalysis(null);                
            }
        }

        #endregion HBAverager

        #region HB2D

        /// <summary>
        /// Wraps latencies once per event. The selected-well mapping tool receives them only for
        /// the current well, while the overview latency bitmap is updated for every well.
        /// </summary>
        private void OnHB2DAnalyzerEvtLatency(object sender, HB2D.LatencyEventArgs e)
        {
            if (DisplayData)
            {
                // Mapping tool selected well
                Dictionary<int, RawDataPacket<long>> toWell = WrapHB2DInRawDataPacket(e.Latencies, e.InterpolatedLatencies);
                if (e.WellID == currentWellID.ID)
                {
                    mappingToolSelectedWell.Work(toWell);
                }

                // Overview Display
                OverviewBitmapTool.ExtractBitmap(OverviewBitmapTool.enParameter.Latency, toWell);
            }
        }

        /// <summary>
        /// Packet 0 holds measured latencies and packet 1 interpolated ones, each with one chunk
        /// per channel. The interpolated packet reuses the time range computed from the measured
        /// latencies.
        /// </summary>
        private Dictionary<int, RawDataPacket<long>> WrapHB2DInRawDataPacket(Dictionary<int, DataTimeStamp> measuredLatencies,
                                                                               Dictionary<int, DataTimeStamp> interpolatedLatencies)
        {
            Dictionary<int, DataChunk<long>> dataChunksMeasured = new Dictionary<int, DataChunk<long>>();
            long from = long.MaxValue;
            long to = long.MinValue;
            foreach (KeyValuePair<int, DataTimeStamp> latency in measuredLatencies)
            {
                DataChunk<long> dataChunk = new DataChunk<long>(latency.Key, latency.Value.From, latency.Value.Last, latency.Value.GetTimeStampsForAllTags());
                dataChunksMeasured.Add(latency.Key, dataChunk);
                from = from > latency.Value.From ? latency.Value.From : from;
                to = to < latency.Value.To ? latency.Value.To : to;
            }

            RawDataPacket<long> measuredRawDataPacket = new RawDataPacket<long>(from, to, dataChunksMeasured);

            Dictionary<int, DataChunk<long>> dataChunksInterpolated = new Dictionary<int, DataChunk<long>>();
            foreach (KeyValuePair<int, DataTimeStamp> latency in interpolatedLatencies)
            {
                DataChunk<long> dataChunk = new DataChunk<long>(latency.Key, latency.Value.From, latency.Value.Last, latency.Value.GetTimeStampsForAllTags());
                dataChunksInterpolated.Add(latency.Key, dataChunk);
            }

            RawDataPacket<long> interpolatedRawDataPacket = new RawDataPacket<long>(from, to, dataChunksInterpolated);

            return new Dictionary<int, RawDataPacket<long>>
            {
                { 0, measuredRawDataPacket},
                { 1, interpolatedRawDataPacket}
            };
        }

        /// <summary>
        /// The peak's ID is used as the well number. The peak goes to the default segment of the
        /// current dose.
        /// </summary>
        private void OnHB2DAnalyzerEvtNaPeak2D(object sender, HB2D.NaPeak2DDetectedEventArgs e)
        {
            // Results
            int wellID = e.Peak.ID;
            ResultsAccessInfo info = GetResultsAccessInfo(wellID, currentDoseIndex);
            if (info != null && results.Contains(info.CompoundID))
            {
                SegmentResultAddress addr = new SegmentResultAddress(info.Dose, info.Well, 0);
                results.Compounds[info.CompoundID].AddNaPeak2D(addr, e.Peak);
            }
        }

        #endregion HB2D

        #region Results

        private void OnMappingToolSelectedWellEvtNewMap(object sender, MappingTool.MapEventArgs mapEventArgs)
        {
            MapDisplay.OnNewMap(mapEventArgs.WellID, mapEventArgs.NewMap);
        }

        /// <summary>
        /// Marks that a post-dose wait is active, passes the finished-signal choice to the QT
        /// detector, then runs the analysis for the given wells. Passing null means every well.
        /// </summary>
        public override void PerformPostDoseAnalysis(List<int> wellsForAnalysis, bool signalFinished = true)
        {
            waitForDetection = true;
            qtDetector.SignalAnalysisFinished = signalFinished;
            DoPostDoseAnalysis(wellsForAnalysis);
        }

        /// <summary>
        /// Gathers the stored average of every channel for the current dose in the chosen wells.
        /// Each one is announced through SignalNewAverage, and all means go to the QT detector as
        /// one packet under key 0. Wells whose series has no dose at the current index are skipped.
        /// For example, dose index 2 with a two-dose series is skipped.
        /// </summary>
        private void DoPostDoseAnalysis(List<int> wellsForAnalysis)
        {
            waitForDetection = false;
            hbAveragerFinished = false;
            hbDetectorFinished = false;
            Dictionary<int, DataChunk<int>> chunks = new Dictionary<int, DataChunk<int>>();
            long segmentStart = -1;
            long segmentEnd = -1;
            foreach (int compound in results.Compounds.Keys)
            {
                var internalCompound = Compounds.Find(c=>c.InternalCompoundID == compound);
                foreach (int wellIdent in internalCompound.WellIDs)
                {
                    if (wellsForAnalysis == null || wellsForAnalysis.Contains(wellIdent))
                    {
                        WellIdentifier well = new WellIdentifier(ExperimentGuid, wellIdent);
                        DilutionSeries series = internalCompound.WellSeries(wellIdent);
                        if (results.Contains(compound, well) && series.Count > currentDoseIndex)
                        {
                            string doseID = series.DoseAtIndex(currentDoseIndex).Label;
                            foreach (int chIdent in results.Compounds[compound].Doses[doseID].Wells[well].DefaultSegment.Channels.Keys)
                            {
                                Average average = ((ResultsChannelCardio)results.Compounds[compound].Doses[doseID].Wells[well].DefaultSegment.Channels[chIdent]).GetAverage();
                                DataChunk<int> chunk = new DataChunk<int>(chIdent, average.From, false, average.Mean);
                                // Chunks are keyed by channel ID across all compounds, and Add
                                // throws if a channel ID appears twice.
                                chunks.Add(chIdent, chunk);

                                segmentStart = segmentStart < average.From ? segmentStart : average.From;
                                segmentEnd = segmentEnd > average.To ? segmentEnd : average.To;
                                SignalNewAverage(hbAverager.Settings.OutputSegmentStream.Stream,
                                                 hbAverager.Settings.OutputSegmentStream.DataSubType,
                                                 chIdent, average);                                
                            }
                        }
                    }
                }
            }
            RawDataPacket<int> raw = new RawDataPacket<int>(segmentStart, segmentEnd, chunks);
            Dictionary<int, RawDataPacket<int>> wrap = new Dictionary<int, RawDataPacket<int>>();
            wrap.Add(0, raw);
            qtDetector.Work(wrap);
        }

        /// <summary>
        /// Uses only the first reported interval. A T timestamp of -1, an empty list, or a channel
        /// outside the electrode stream are ignored.
        /// </summary>
        private void OnQTInterval(object sender, QTDetector.QTIntervalEventArgs e)
        {
            if (e.QTIntervals.Count == 0 || e.QTIntervals[0].TTimeStamp == -1 || !DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(e.ChID))
            {
                return;
            }

            int wellID = plateInfo.GetWell(e.ChID).ID;

            ResultsAccessInfo info = GetResultsAccessInfo(wellID, currentDoseIndex);

            if (info == null || !results.Contains(info.CompoundID))
            {
                return;
            }
            QTIntervalAve ave = e.QTIntervals[0];
            ChannelResultAddress cha = new ChannelResultAddress(info.Dose, info.Well, e.SegmentID, e.ChID);
            results.Compounds[info.CompoundID].SetSelectedQTInterval(cha, ave);

            // The T marker is drawn only when the interval's channel is the first channel selected
            // in the segment display. Other channels get their markers through
            // SetQTIntervalsInSegmentDisplay.
            if (SegmentDisplay.Display.SelectedChannelIDs.Count > 0 && SegmentDisplay.Display.SelectedChannelIDs[0] == e.ChID)
            {
                DataTimeStamp stamp = new DataTimeStamp(e.ChID, ave.TTimeStamp, ave.TTimeStamp, false, new long[] { ave.TTimeStamp });
                List<long> amp = new List<long>();
                amp.Add(ave.TAmplitude);

                SegmentDisplay.AddEventsForTimeStamps(e.ChID, stamp, amp, true);
            }
        }

        private void OnQTAnalysisFinished(object sender, EventArgs e)
        {
            if (isFinishing)
            {
                return; // the QT detector is cancelled while finishing; do not update the GUI then
            }

            // The QT results feed the dose-response plots, so they are recomputed before analysis
            // completion is signalled.
            UpdateResults();
            SignalAnalysisFinished();
        }

        #endregion Results

        #region RawDataDisplay

        /// <summary>
        /// The selected-channel look: a blue border of width 5 in the trace displays and 3 in the
        /// overview. UnMarkChannelInDisplay restores the black width-1 border.
        /// </summary>
        private void MarkChannelInDisplay(int chID)
        {
            RawDataDisplay.Display.SetChannelBorder(chID, Multiwell.GUI.Utils.Colors.ControlIconBlue, 5);
            SegmentDisplay.Display.SetChannelBorder(chID, Multiwell.GUI.Utils.Colors.ControlIconBlue, 5);
            OverviewDisplay.Display.SetChannelBorder(chID, Multiwell.GUI.Utils.Colors.ControlIconBlue, 3);
        }

        private void UnMarkChannelInDisplay(int chID)
        {
            RawDataDisplay.Display.SetChannelBorder(chID, System.Drawing.Color.Black, 1);
            SegmentDisplay.Display.SetChannelBorder(chID, System.Drawing.Color.Black, 1);
            OverviewDisplay.Display.SetChannelBorder(chID, System.Drawing.Color.Black, 1);
        }

        /// <summary>
        /// Handles the three click states of the raw display. Select makes the channel current
        /// everywhere. Include and Exclude change the electrode selection, but only outside an
        /// experiment and only when the state actually changes.
        /// </summary>
        private void OnRawDataDisplayEvtChannelClick(object sender, MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs obj)
        {
            if (obj.State == MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs.enState.Select)
            {
                if (currentChannelID != obj.ChID)
                {
                    SetCurrentChannel(obj.ChID);
                    SegmentDisplay.Display.SelectChannel(obj.ChID, true);
                    ParameterDisplaySetChannel(obj.ChID);
                    OverviewDisplay.Display.SelectChannel(obj.ChID);
                }
            }
            else if (obj.State == MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs.enState.Include)
            {
                if (false == DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(obj.ChID) && !experimentRunning)
                {
                    // A re-included channel gets fresh detector and averager units, and its
                    // averager is restarted with its well's intervals before the electrode
                    // selection grows.
                    hbDetector.Reset(obj.ChID);
                    hbAverager.Reset(obj.ChID);
                    WellIdentifier id = GetWellIDFromChannel(obj.ChID);
                    hbAverager.Start(obj.ChID, hbAverager.Settings.AlgorithmSettings[id].PreInterval, hbAverager.Settings.AlgorithmSettings[id].PostInterval);

                    List<int> newElectrodeSelection = DataSourceSettings.OutputStreamElectrodeData.Entities.GetIDs();
                    newElectrodeSelection.Add(obj.ChID);

                    DataSourceSettings.SetSelectedElectrodes(newElectrodeSelection);
                    SegmentDisplay.Display.IncludeChannel(obj.ChID, true);
                }
            }
            else if (obj.State == MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs.enState.Exclude)
            {
                if (DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(obj.ChID) && !experimentRunning)
                {
                    List<int> newElectrodeSelection = DataSourceSettings.OutputStreamElectrodeData.Entities.GetIDs();
                    newElectrodeSelection.Remove(obj.ChID);

                    DataSourceSettings.SetSelectedElectrodes(newElectrodeSelection);
                    SegmentDisplay.Display.IncludeChannel(obj.ChID, false);
                }
            }
        }

        /// <summary>
        /// Each well whose selection window has ended is processed once. The result is applied on a
        /// worker task, one well at a time.
        /// </summary>
        public override void CheckAutomaticChannelSelection(long currentTimeStamp)
        {
            // Only wells of the current plate region are checked, and the selector decides when a
            // well's window has ended at the given timestamp.
            foreach (WellIdentifier wellID in GetCurrentRegionWellIDs())
            {
                if (channelSelector.IsFinished(wellID, currentTimeStamp))
                {
                    WellIdentifier id = wellID;
                    channelSelector.PerformChannelSelection(id, currentTimeStamp);
                    // The chosen channel is read on the calling thread before the task starts, and
                    // the lock runs the results updates of several wells one after another.
                    int chID = channelSelector.SelectedChannel(wellID);
                    System.Threading.Tasks.Task.Factory.StartNew(() => { lock (channelSelectionLock) DoAutomaticChannelSelection(id, chID); });
                }
            }
        }

        /// <summary>
        /// Applies an automatic choice to a well's results under the current dose's compound. It
        /// stops when no results access info exists, or when a selection already exists and
        /// overwriting is off. A choice of -1 keeps the old selection. Otherwise the old borders
        /// are removed and the single chosen channel is stored and marked.
        /// </summary>
        private void DoAutomaticChannelSelection(WellIdentifier wellID, int selectedChannel)
        {
            ResultsAccessInfo info = GetResultsAccessInfo(wellID, currentDoseIndex);
            if (info == null)
            {
                return;
            }

            List<int> oldChIDs = new List<int>();

            if (results.Compounds[info.CompoundID].SelectedChannels.ContainsKey(info.Well))
            {
                oldChIDs = results.Compounds[info.CompoundID].SelectedChannels[info.Well];
            }

            if (SkipAutomaticChannelSelectionForWell(wellID, oldChIDs))
            {
                return;
            }

            if (selectedChannel != -1)
            {
                foreach (int oldChID in oldChIDs)
                {
                    UnMarkChannelInDisplay(oldChID);
                }

                results.Compounds[info.CompoundID].SetResultChannelForWell(info.Well, selectedChannel);
                MarkChannelInDisplay(selectedChannel);
            }
        }

        /// <summary>
        /// Skips when overwriting is disabled for the well and at least one channel is already
        /// chosen. For example, an existing selection of channel 7 with overwrite off is kept.
        /// </summary>
        private bool SkipAutomaticChannelSelectionForWell(WellIdentifier wellID, List<int> oldSelectedChannels)
        {
            return !channelSelector.OverwriteSelectionEnabled(wellID) && oldSelectedChannels.Count > 0;
        }

        #endregion RawDataDisplay

        #region SegmentDisplay

        /// <summary>
        /// Mirror of the raw display handler for the segment display. Select also sets the dose
        /// legend and, outside explore with a defined layout, draws the channel's T markers.
        /// Include and Exclude change the electrode selection without resetting detector or
        /// averager units.
        /// </summary>
        private void OnAveragerDisplayEvtChannelClick(object sender, MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs obj)
        {
            if (obj.State == MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs.enState.Select)
            {
                if (currentChannelID != obj.ChID)
                {
                    SetCurrentChannel(obj.ChID);
                    RawDataDisplay.Display.SelectChannel(obj.ChID, true);
                    ParameterDisplaySetChannel(obj.ChID);
                    OverviewDisplay.Display.SelectChannel(obj.ChID);
                    if (currentChannelID != -1)
                    {
                        ResultsAccessInfo info = GetResultsAccessInfo(currentWellID, currentDoseIndex);
                        if (info != null)
                        {
                            SegmentDisplay.Display.SetLegendLabel(currentChannelID, info.Dose);
                        }
                        else
                        {
                            int wellID = plateInfo.GetWell(obj.ChID).ID;
                            DilutionSeries series = GetCompoundForWell(wellID).WellSeries(wellID);
                            // Falls back to the last dose label when the dose index has run past
                            // the series. For example, index 3 on a three-dose series shows the
                            // label at index 2.
                            if (series.Count <= currentDoseIndex && series.Count > 0)
                            {
                                SegmentDisplay.Display.SetLegendLabel(currentChannelID, series.Last().Label);
                            }
                        }
                    }
                    if (!exploreRunning && plateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined)
                    {
                        SetQTIntervalsInSegmentDisplay(obj.ChID);
                    }
                }
            }
            else if (obj.State == MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs.enState.Include)
            {
                if (false == DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(obj.ChID) && !experimentRunning)
                {
                    List<int> newElectrodeSelection = DataSourceSettings.OutputStreamElectrodeData.Entities.GetIDs();
                    newElectrodeSelection.Add(obj.ChID);

                    DataSourceSettings.SetSelectedElectrodes(newElectrodeSelection);
                    RawDataDisplay.Display.IncludeChannel(obj.ChID, true);
                }
            }
            else if (obj.State == MeaTraceAndTChart.MeaTraceAndTChart.ChannelClickStateEventArgs.enState.Exclude)
            {
                if (DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(obj.ChID) && !experimentRunning)
                {
                    List<int> newElectrodeSelection = DataSourceSettings.OutputStreamElectrodeData.Entities.GetIDs();
                    newElectrodeSelection.Remove(obj.ChID);

                    DataSourceSettings.SetSelectedElectrodes(newElectrodeSelection);
                    RawDataDisplay.Display.IncludeChannel(obj.ChID, false);
                }
            }
        }

        /// <summary>
        /// When the segment display changes well, it redraws each channel's average. It walks back
        /// from the current dose until a dose with a mean is found, and redraws T markers for the
        /// first selected channel. For example, if dose 2 has no mean yet but dose 1 does, dose 1
        /// is shown.
        /// </summary>
        private void OnAveragerDisplayMeaIDChanged(object sender, BaseDisplaySettings.ResetEventArgs obj)
        {
            ResultsAccessInfo info = GetResultsAccessInfo(SegmentDisplay.Settings.WellID, currentDoseIndex);
            if (info == null || false == results.Contains(info.CompoundID, info.Dose, info.Well))
            {
                return;
            }

            foreach (int channelID in results.Compounds[info.CompoundID].Doses[info.Dose].Wells[info.Well].DefaultSegment.Channels.Keys)
            {
                Average avg = new Average();
                DilutionSeries series = Compounds.GetDilutionSeries(info.CompoundID, info.Well.ID);
                int i;
                // The walk starts at the position the series reports for currentDoseIndex and
                // stops at the first average with a mean, or after index 0.
                for (i = series.IndexOf(currentDoseIndex); avg.Mean == null && i >= 0; i--)
                {
                    string doseLbl = series.DoseAtIndex(i).Label;
                    avg = ((ResultsChannelCardio)results.Compounds[info.CompoundID].Doses[doseLbl].Wells[info.Well].DefaultSegment.Channels[channelID]).GetAverage();
                }
                if (avg.Mean != null)
                {
                    SegmentDisplay.Work(WrapAverageInRawDataPacket(channelID, avg));

                    if (channelID == SegmentDisplay.Display.SelectedChannelIDs[0])
                    {
                        SetQTIntervalsInSegmentDisplay(channelID);
                    }
                }
            }
        }

        /// <summary>
        /// Toggling the overlay clears all markers and redraws T markers for the listed channels in
        /// the new mode.
        /// </summary>
        private void OnOverlayButtonChecked(object sender, MeaTraceAndTChartAverages.CheckBoxStateEventArgs e)
        {
            SegmentDisplay.Display.ClearAllMarkers();
            foreach (int chID in e.Channels)
            {
                SetQTIntervalsInSegmentDisplay(chID);
            }
        }

        /// <summary>
        /// Gathers the selected T points of a channel and draws them as one timestamp set. With the
        /// overlay active it takes every dose, from last to first. Otherwise it takes only the
        /// current dose. For example, T at 3000 and 3400 across two doses gives a stamp spanning
        /// 3000 to 3400.
        /// </summary>
        private void SetQTIntervalsInSegmentDisplay(int chID)
        {
            if (plateInfo.PlateLayout == InfoPlate.enPlateLayout.Undefined)
            {
                return;
            }

            int wellID = plateInfo.GetWell(chID).ID;

            ResultsAccessInfo info = GetResultsAccessInfo(wellID, 0);

            if (info == null || !results.Contains(info.CompoundID))
            {
                return;
            }

            List<long> timestamps = new List<long>();
            List<long> amplitudes = new List<long>();

            DilutionSeries series = Compounds.GetDilutionSeries(info.CompoundID, wellID);

            if (SegmentDisplay.Display.IsOverlayActive())
            {
                for (int doseIndex = series.Count - 1; doseIndex >= 0; doseIndex--)
                {
                    ChannelResultAddress address = new ChannelResultAddress(series.DoseAtIndex(doseIndex).Label, info.Well, 0, chID);
                    if (results.Contains(info.CompoundID) && results.Compounds[info.CompoundID].Contains(address))
                    {
                        QTIntervalAve interval = results.Compounds[info.CompoundID].GetSelectedQTInterval(address);
                        if (interval != null)
                        {
                            timestamps.Add(interval.TTimeStamp);
                            amplitudes.Add(interval.TAmplitude);
                        }
                    }
                }
            }
            else if (currentDoseIndex >= 0 && currentDoseIndex < series.Count)
            {
                ChannelResultAddress address = new ChannelResultAddress(series.DoseAtIndex(currentDoseIndex).Label, info.Well, 0, chID);
                if (results.Contains(info.CompoundID) && results.Compounds[info.CompoundID].Contains(address))
                {
                    QTIntervalAve interval = results.Compounds[info.CompoundID].GetSelectedQTInterval(address);
                    if (interval != null)
                    {
                        timestamps.Add(interval.TTimeStamp);
                        amplitudes.Add(interval.TAmplitude);
                    }
                }
            }

            if (timestamps.Count > 0)
            {
                DataTimeStamp stamp = new DataTimeStamp(chID, timestamps.Min(), timestamps.Max(), false, timestamps.ToArray());

                SegmentDisplay.AddEventsForTimeStamps(chID, stamp, amplitudes, true);
            }
        }

        private void OnRequestStoredSegments(object sender, SegmentDisplay.RequestEventArgs e)
        {
            foreach (int chID in e.Channels)
            {
                AddAverageOverlayForChannel(chID);
            }
        }

        /// <summary>
        /// Adds the stored average of every dose except the current one as an overlay trace
        /// labelled with the dose. Doses without an average or with zero samples are left out.
        /// Channels without a well return early.
        /// </summary>
        private void AddAverageOverlayForChannel(int chID)
        {
            if (plateInfo.GetWell(chID) == null)
            {
                return;
            }
            int wellID = plateInfo.GetWell(chID).ID;
            ResultsAccessInfo info = GetResultsAccessInfo(wellID, 0);
            if (info == null || !results.Contains(info.CompoundID))
            {
                return;
            }

            Dictionary<string, DataSegment<int>> dataSegments = new Dictionary<string, DataSegment<int>>();

            DilutionSeries series = Compounds.GetDilutionSeries(info.CompoundID, info.Well.ID);

            foreach (var d in series)
            {
                var addr = new ChannelResultAddress(d.Label, new WellIdentifier(ExperimentGuid, wellID), 0, chID);
                Average avg = results.Compounds[info.CompoundID].GetAverage(addr);
                if (avg != null && series.IndexOf(d) != currentDoseIndex && avg.Samples != 0)
                {
                    Dictionary<int, Int32[]> channelSegments = new Dictionary<int, int[]>();
                    channelSegments.Add(chID, avg.Mean);

                    DataSegment<int> dataSegment = new DataSegment<int>(0, avg.PreInterval, false, channelSegments);

                    dataSegments.Add(d.Label, dataSegment);
                }
            }

            SegmentDisplay.Display.AddTracesToOverlay(chID, dataSegments);
        }

        /// <summary>
        /// Toggles the selection of the first clicked channel in the current well. If it was
        /// selected, it is removed and un-marked. Otherwise the whole selection is replaced by it.
        /// The result is stored or cleared, the well's report traces are dropped, and dose-response
        /// results are refreshed.
        /// </summary>
        private void OnChannelSelectButtonClick(object sender, MeaTraceAndTChart.MeaTraceAndTChart.ChannelSelectButtonEventArgs e)
        {
            if (e.Channels.Count == 0)
            {
                return;
            }
            ResultsAccessInfo info = GetResultsAccessInfo(currentWellID, 0);
            if (info == null || !results.Contains(info.CompoundID))
            {
                return;
            }

            List<int> oldChIDs = new List<int>();
            if (results.Compounds[info.CompoundID].SelectedChannels.ContainsKey(info.Well))
            {
                oldChIDs = results.Compounds[info.CompoundID].SelectedChannels[info.Well];
            }

            int newChID = e.Channels[0];
            if (oldChIDs.Contains(newChID))
            {
                oldChIDs.Remove(newChID);
                RawDataDisplay.Display.SetChannelBorder(newChID, System.Drawing.Color.Black, 1);
                SegmentDisplay.Display.SetChannelBorder(newChID, System.Drawing.Color.Black, 1);
                OverviewDisplay.Display.SetChannelBorder(newChID, System.Drawing.Color.Black, 1);
            }
            else
            {
                foreach (int oldChID in oldChIDs)
                {
                    RawDataDisplay.Display.SetChannelBorder(oldChID, System.Drawing.Color.Black, 1);
                    SegmentDisplay.Display.SetChannelBorder(oldChID, System.Drawing.Color.Black, 1);
                    OverviewDisplay.Display.SetChannelBorder(oldChID, System.Drawing.Color.Black, 1);
                }
                oldChIDs.Clear();
                oldChIDs.Add(newChID);
                MarkChannelInDisplay(newChID);
            }

            if (oldChIDs.Count > 0)
            {
                // An empty list after the toggle clears the well's selection instead of storing an
                // empty list.
                results.Compounds[info.CompoundID].SetResultChannelsForWell(info.Well, oldChIDs);
            }
            else
            {
                results.Compounds[info.CompoundID].ClearResultChannelForWell(info.Well);
            }

            reportTraceTool.Clear(info.Well);

            UpdateResults();
        }

        #endregion SegmentDisplay

        #region OverviewDisplay

        /// <summary>
        /// Clicks on channels outside the current plate region are ignored. A click in another well
        /// asks for a well switch first, then the channel becomes current in every view.
        /// </summary>
        private void OnOverviewDisplaychannelClick(object sender, RawDataOverviewDisplayControl.ChannelClickedEventArgs e)
        {
            WellIdentifier newWellID = GetWellIDFromChannel(e.ChannelID);
            if (!GetCurrentRegionWellIDs().Contains(newWellID))
            {
                // clicked channel has to be part of current plate region
                return;
            }

            if (newWellID != currentWellID)
            {
                SignalSelectWell(newWellID);
            }

            SetCurrentChannel(e.ChannelID);
            RawDataDisplay.Display.SelectChannel(e.ChannelID, true);
            SegmentDisplay.Display.SelectChannel(e.ChannelID, true);
            ParameterDisplaySetChannel(e.ChannelID);
            OverviewDisplay.Display.SelectChannel(e.ChannelID);
        }

        #endregion OverviewDisplay

        #region MapDisplay

        /// <summary>
        /// Redraws the map with the changed creator settings and copies them to the overview's
        /// latency maps, so both views render latencies the same way.
        /// </summary>
        private void OnMapDisplayMapCreatorSettingChanged(object sender, EventArgs e)
        {
            UpdateMapDisplay();
            OverviewBitmapTool.CopyMappingToolSettings(mappingToolSelectedWell.Settings.MapCreatorSettings, OverviewBitmapTool.enParameter.Latency);
        }

        private void OnMapDisplaySizeChanged(object sender, EventArgs e)
        {
            RescaleSelectedWellMapCreator();
            UpdateMapDisplay();
        }

        /// <summary>
        /// The multiwell overview bitmaps are square, with the given size as the side.
        /// </summary>
        public override void RescaleMultiwellMapCreator(int newSize)
        {
            OverviewBitmapTool.Settings.BitmapSize = new Size(newSize, newSize);
        }        

        /// <summary>
        /// Keeps the single-well map square. The side is the smaller of the display width and its
        /// height minus 50. For example, a 400 by 380 display gives min(400, 330) = 330.
        /// </summary>
        private void RescaleSelectedWellMapCreator()
        {
            if (plateInfo.Wells.ContainsKey(currentWellID.ID))
            {
                int newSize = Math.Min(MapDisplay.ClientSize.Width, MapDisplay.ClientSize.Height - 50);
                mappingToolSelectedWell.Rescale(newSize, newSize);
            }
        }

        /// <summary>
        /// Redraws the map for the map display's well from the latest 2D Na peak. It walks back
        /// from the current dose until a dose with peaks is found, and clears the map if none has
        /// any. Nothing happens without the well, display mode, compounds or a results entry for
        /// the current dose.
        /// </summary>
        private void UpdateMapDisplay()
        {
            if (!plateInfo.Wells.ContainsKey(MapDisplay.WellID) || !DisplayData || Compounds.Count == 0)
            {
                return;
            }

            ResultsAccessInfo info = GetResultsAccessInfo(MapDisplay.WellID, currentDoseIndex);
            if (info == null)
            {
                return;
            }

            WellIdentifier wid = info.Well;
            DilutionSeries series = Compounds.GetDilutionSeries(info.CompoundID, wid.ID);
            int doseIndex = currentDoseIndex;

            if (false == results.Contains(info.CompoundID, info.Dose, info.Well))
            {
                return;
            }

            // For example, at dose index 2 the loop checks doses 2, 1 and 0 in turn and stops at
            // the first with peaks.
            List<NaPeak2DWithVelocity> peaks;
            do
            {
                string doseLbl = series.DoseAtIndex(doseIndex).Label;
                peaks = ((ResultsSegmentCardio)results.Compounds[info.CompoundID].Doses[doseLbl].Wells[wid].DefaultSegment).GetNaPeak2Ds();
                doseIndex--;
            }
            while (peaks.Count == 0 && doseIndex >= 0);

            if (peaks.Count > 0)
            {
                // Only the most recent peak is mapped. Every latency chunk is stamped with that
                // peak's time, so the packet range is a single timestamp.
                NaPeak2D peak = peaks[peaks.Count - 1].Peak2D;

                // Make data chunks
                Dictionary<int, DataChunk<long>> naPeakDataChunks = new Dictionary<int, DataChunk<long>>();
                long from = long.MaxValue;
                long to = long.MinValue;

                foreach (KeyValuePair<int, long> latency in peak.Latencies)
                {
                    DataChunk<long> dataChunk = new DataChunk<long>(latency.Key, peak.TimeStamp, false, new long[] { latency.Value });
                    naPeakDataChunks.Add(latency.Key, dataChunk);

                    from = from > peak.TimeStamp ? peak.TimeStamp : from;
                    to = to < peak.TimeStamp ? peak.TimeStamp : to;
                }

                RawDataPacket<long> naPeakRawDataPacket = new RawDataPacket<long>(from, to, naPeakDataChunks);

                Dictionary<int, DataChunk<long>> interpolatedDataChunks = new Dictionary<int, DataChunk<long>>();
                foreach (KeyValuePair<int, long> latency in peak.InterpolatedLatencies)
                {
                    DataChunk<long> dataChunk = new DataChunk<long>(latency.Key, peak.TimeStamp, false, new long[] { latency.Value });
                    interpolatedDataChunks.Add(latency.Key, dataChunk);
                }

                RawDataPacket<long> interpolatedRawDataPacket = new RawDataPacket<long>(from, to, interpolatedDataChunks);

                Dictionary<int, RawDataPacket<long>> wrapToWell = new Dictionary<int, RawDataPacket<long>>
                {
                    { 0, naPeakRawDataPacket},
                    { 1, interpolatedRawDataPacket}
                };

                mappingToolSelectedWell.Work(wrapToWell);
            }
            else
            {
                MapDisplay.Clear();
            }
        }

        #endregion MapDisplay

        #region ParameterDisplay

        /// <summary>
        /// Fills the parameter display for the current channel. During explore it shows only the
        /// control dose under the label Explore. Otherwise it shows every dose that holds the
        /// channel, keyed by dose label. The dictionary is passed even when empty.
        /// </summary>
        private void OnRequestSingleParameterResults(object sender, EventArgs e)
        {
            Dictionary<string, ResultsChannel> values = new Dictionary<string, ResultsChannel>();

            ResultsAccessInfo info = GetResultsAccessInfo(currentWellID, 0);
            if (info == null)
            {
                return;
            }

            if (results.Contains(info.CompoundID))
            {
                if (exploreRunning)
                {
                    ResultsDose doseResult = results.Compounds[info.CompoundID].Doses[DilutionSeries.ControlLabel];
                    if (results.Compounds[info.CompoundID].Contains(doseResult.Dose, info.Well, 0, currentChannelID))
                    {
                        values.Add("Explore", doseResult.Wells[info.Well].DefaultSegment.Channels[currentChannelID]);
                    }
                }
                else
                {
                    foreach (var kvp in results.Compounds[info.CompoundID].Doses)
                    {
                        if (kvp.Value.Wells.ContainsKey(info.Well) &&
                            kvp.Value.Wells[info.Well].DefaultSegment.Channels.ContainsKey(currentChannelID))
                        {
                            values.Add(kvp.Key, kvp.Value.Wells[info.Well].DefaultSegment.Channels[currentChannelID]);
                        }
                    }
                }
            }

            ParameterDisplay.SetAllValues(values);
        }

        /// <summary>
        /// Moves the display's live subscriptions from the previously selected channel to the new
        /// one.
        /// </summary>
        private void ParameterDisplaySetChannel(int chID)
        {
            DisconnectParameterDisplayFromChannel(ParameterDisplay.Settings.SelectedChannel);
            ParameterDisplay.Settings.SelectedChannel = chID;
            ConnectParameterDisplayWithChannel(chID);
        }

        /// <summary>
        /// Removes the parameter display handlers from the channel's result entry at the current
        /// dose. It does nothing for -1, an undefined layout, a channel without a well, or a
        /// missing entry.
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

            ResultsAccessInfo info = GetResultsAccessInfo(well.ID, currentDoseIndex);

            if (info != null && results.Contains(info.CompoundID, info.Dose, info.Well, 0, chID))
            {
                ResultsChannelCardio channel = (ResultsChannelCardio)results.Compounds[info.CompoundID].Doses[info.Dose].Wells[info.Well].DefaultSegment.Channels[chID];
                channel.EvtNewNaPeak -= OnNaPeakForParameterDisplay;
                channel.EvtNewRRInterval -= OnRRIntervalForParameterDisplay;

                ((ResultsSegmentCardio)results.Compounds[info.CompoundID].Doses[info.Dose].Wells[info.Well].DefaultSegment).EvtNewNaPeak2D -= OnNaPeak2DForParameterDisplay;
            }
        }

        /// <summary>
        /// Subscribes the parameter display to Na peak and interval events of the channel and to 2D
        /// Na peak events of its well segment at the current dose. Each handler is removed before
        /// it is added, so repeated calls leave one subscription each. The title shows the
        /// electrode label.
        /// </summary>
        private void ConnectParameterDisplayWithChannel(int chID)
        {
            if (chID == -1 || plateInfo.PlateLayout == InfoPlate.enPlateLayout.Undefined || Compounds.Count == 0)
            {
                return;
            }

            int wellID = plateInfo.GetWell(chID).ID;

            ResultsAccessInfo info = GetResultsAccessInfo(wellID, currentDoseIndex);

            if (info != null && results.Contains(info.CompoundID, info.Well))
            {
                if (results.Compounds[info.CompoundID].Doses[info.Dose].Wells[info.Well].DefaultSegment.Channels.ContainsKey(chID))
                {
                    ResultsChannelCardio channel = (ResultsChannelCardio)results.Compounds[info.CompoundID].Doses[info.Dose].Wells[info.Well].DefaultSegment.Channels[chID];
                    channel.EvtNewNaPeak -= OnNaPeakForParameterDisplay;
                    channel.EvtNewRRInterval -= OnRRIntervalForParameterDisplay;
                    channel.EvtNewNaPeak += OnNaPeakForParameterDisplay;
                    channel.EvtNewRRInterval += OnRRIntervalForParameterDisplay;
                }

                ResultsSegmentCardio segment = (ResultsSegmentCardio)results.Compounds[info.CompoundID].Doses[info.Dose].Wells[info.Well].DefaultSegment;
                segment.EvtNewNaPeak2D -= OnNaPeak2DForParameterDisplay;
                segment.EvtNewNaPeak2D += OnNaPeak2DForParameterDisplay;

                ParameterDisplay.SetTitle("Channel " + GetElectrodeForChannelID(chID).Label);
            }
        }

        /// <summary>
        /// Finds the recording electrode of a channel in its well. Without a match it returns a new
        /// blank InfoElectrode instead of null.
        /// </summary>
        private InfoElectrode GetElectrodeForChannelID(int chID)
        {
            InfoWell well = plateInfo.GetWell(chID);
            InfoElectrode electrode = new InfoElectrode();

            foreach (var elec in well.RecordingElectrodes)
            {
                if (elec.ChannelID == chID)
                {
                    electrode = elec;
                    break;
                }
            }

            return electrode;
        }

        /// <summary>
        /// Interval values go to an Explore series during explore and to the current dose's series
        /// otherwise.
        /// </summary>
        private void OnRRIntervalForParameterDisplay(object sender, ResultsChannelCardio.RRIntervalEventArgs e)
        {
            if (exploreRunning)
            {
                ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.RRInterval, e.ChannelID,
                                          "Explore", e.RRInterval);
            }
            else
            {
                ResultsAccessInfo info = GetResultsAccessInfo(e.WellID.ID, currentDoseIndex);

                if (info != null)
                {
                    ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.RRInterval, e.ChannelID,
                                              info.Dose, e.RRInterval);
                }
            }
        }

        private void OnNaPeakForParameterDisplay(object sender, ResultsChannelCardio.NaPeakEventArgs e)
        {
            // Peak-to-peak is maximum minus minimum amplitude. For example, 120 and -80 give 200
            // in signal units.
            double amp = e.NaPeak.MaximumAmplitude - e.NaPeak.MinimumAmplitude;
            if (exploreRunning)
            {
                ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.NaPeakToPeak,
                                          e.ChannelID, "Explore", amp);
            }
            else
            {
                ResultsAccessInfo info = GetResultsAccessInfo(e.WellID.ID, currentDoseIndex);

                if (info != null)
                {
                    ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.NaPeakToPeak,
                                              e.ChannelID, info.Dose, amp);
                }
            }
        }

        /// <summary>
        /// Events from wells that do not contain the selected parameter channel are ignored. The
        /// velocity is plotted against the selected channel, because it belongs to the whole well.
        /// </summary>
        private void OnNaPeak2DForParameterDisplay(object sender, ResultsSegmentCardio.NaPeak2DEventArgs e)
        {
            if (!plateInfo.Wells.ContainsKey(e.WellID.ID) ||
                plateInfo.Wells[e.WellID.ID].RecordingElectrodes.All(x => x.ChannelID != ParameterDisplay.Settings.SelectedChannel))
            {
                return;
            }

            if (exploreRunning)
            {
                ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.ConductionVelocity,
                                          ParameterDisplay.Settings.SelectedChannel, "Explore", e.NaPeak2D.ConductionVelocityInCmPerSec);
            }
            else
            {
                ResultsAccessInfo info = GetResultsAccessInfo(e.WellID.ID, currentDoseIndex);

                if (info != null)
                {
                    ParameterDisplay.AddValue(ParameterDisplaySettings.enParameter.ConductionVelocity,
                                              ParameterDisplay.Settings.SelectedChannel, info.Dose, e.NaPeak2D.ConductionVelocityInCmPerSec);
                }
            }
        }

        #endregion ParameterDisplay

        #region DoseResponseDisplay

        /// <summary>
        /// Clears the dose-response data and refills it for each compound and parameter from the
        /// results. Compounds missing from results are added first, so every one gets an entry.
        /// </summary>
        private void UpdateResults()
        {
            DoseResponseDisplay.ClearAllData(false);
            foreach (var comp in Compounds)
            {
                int compoundID = comp.InternalCompoundID;

                if (!results.Contains(compoundID))
                {
                    results.AddCompound(compoundID, DataSourceSettings.SignalExponent);
                }

                foreach (DoseResponsePlotSettings.enParameter param in DoseResponseDisplay.GetParameters())
                {
                    Branelor.Multiwell.Results.Results.enParameter resParam = DoseResponseDisplay.GetResultParameter(param);
                    Dictionary<string, DoseResponseResult> doseResults = results.Compounds[compoundID].GetDoseResponse(resParam);
                    DoseResponseDisplay.SetAllResults(compoundID, param, doseResults);
                }
            }
        }

        /// <summary>
        /// Requests during explore are ignored. Only the five listed parameters are answered. A
        /// missing compound is added before its dose response is read.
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
                case DoseResponsePlotSettings.enParameter.RRInterval:
                case DoseResponsePlotSettings.enParameter.PeakToPeak:
                case DoseResponsePlotSettings.enParameter.HBSlope:
                case DoseResponsePlotSettings.enParameter.FPDuration:
                case DoseResponsePlotSettings.enParameter.ConductionVelocity:
                    {
                        Branelor.Multiwell.Results.Results.enParameter param = DoseResponseDisplay.GetResultParameter(e.Parameter);
                        Dictionary<string, DoseResponseResult> doseResults = results.Compounds[e.ID].GetDoseResponse(param);
                        DoseResponseDisplay.SetAllResults(e.ID, e.Parameter, doseResults);
                    }
                    break;
            }
        }

        #endregion DoseResponseDisplay

        #region ReportGenerator
        /// <summary>
        /// Builds a report with a title page, lab book, settings chapter and one chapter per
        /// compound, then generates the file on a worker task. Any exception becomes a fail tuple
        /// holding the message and stack trace. The trace tool is scaled to its value range first.
        /// </summary>
        public override async Task<ResultTuple> GenerateReportAsync(string fileName, MultiwellSettings settings)
        {
            try
            {
                using (Report.ReportGenerator reportGenerator = new Report.ReportGenerator())
                {
                    reportTraceTool.ScaleToMinMax();

                    //TitlePage
                    Report.TitlePage titlePage = new Report.TitlePage();
                    titlePage.Title = "Report";
                    titlePage.SubTitle = "Generated by " + Application.ProductName + " " + Application.ProductVersion;

                    //Add a logo from the control panel to the title page
                    if (ApplicationSettings.ReportSheetSettings.LogoEnabled
                        && System.IO.File.Exists(ApplicationSettings.ReportSheetSettings.LogoFileName))
                    {
                        titlePage.LogoFileName = ApplicationSettings.ReportSheetSettings.LogoFileName;
                    }

                    reportGenerator.TitlePage = titlePage;

                    //Lab Book
                    Report.LabbookChapter labBook = new Report.LabbookChapter("Lab Book", settings.LabBook);
                    reportGenerator.Chapters.Add(labBook);

                    // Add Settings
                    Report.ExperimentSettingsChapter settingsChapter = new Report.ExperimentSettingsChapter("Experiment Settings", settings);
                    reportGenerator.Chapters.Add(settingsChapter);

                    // Compounds
                    foreach (Compound compound in Compounds)
                    {
                        //sections for the table of content
                        List<String> sections = new List<string>();
                        sections.Add("Dose-Response-Curves");
                        // Only wells that belong to the compound and appear in the recorded
                        // electrode stream get a table-of-contents section and are passed to the
                        // chapter.
                        sections.AddRange(plateInfo.Wells.Where(x => compound.WellIDs.Contains(x.Key) &&
                                                                     DataSourceSettings.OutputStreamElectrodeData.Entities.GetGroupIDs().Contains(x.Key))
                                                        .Select(x => "Well " + x.Value.Label));

                        Dictionary<WellIdentifier, InfoWell> wells = new Dictionary<WellIdentifier, InfoWell>();

                        foreach (int wellID in compound.WellIDs)
                        {
                            if (DataSourceSettings.OutputStreamElectrodeData.Entities.GetGroupIDs().Contains(wellID))
                            {
                                wells.Add(new WellIdentifier(ExperimentGuid, wellID), plateInfo.Wells[wellID]);
                            }
                        }

                        Report.CompoundChapterCardio compoundChapter = new Report.CompoundChapterCardio(compound, wells, results.Compounds[compound.InternalCompoundID], settings.ExperimentSettings, sections);
                        compoundChapter.SignalExponent = this.DataSourceSettings.SignalExponent;
                        compoundChapter.Tick = this.DataSourceSettings.Tick;
                        compoundChapter.ConversionFactor = this.conversionFactor;
                        // Na peak plots use a window from -10 ms to +10 ms around each peak.
                        compoundChapter.NaPeakStart = Branelor.Tools.Convert.Time("-10 ms");
                        compoundChapter.NaPeakStop = Branelor.Tools.Convert.Time("10 ms");
                        compoundChapter.DoseResponsePlotStyle = ApplicationSettings.ReportSheetSettings.DoseResponsePlotStyle;
                        compoundChapter.ReportTraceTool = reportTraceTool;
                        compoundChapter.CumulativeDilutionSeries = settings.ExperimentSettings.CumulativeDilutionSeries;
                        // The raw display serves as the chapter's UI invoker for work that has to
                        // run on the interface thread.
                        compoundChapter.UiThreadInvoker = RawDataDisplay.Display;
                        foreach (int wellID in compound.WellIDs)
                        {
                            WellIdentifier id = GetWellID(wellID);
                            // T detection offsets are added only for wells that have QT settings.
                            // Other wells have no entries in these maps.
                            if (qtDetector.Settings.Contains(id))
                            {
                                compoundChapter.TDetectionStart[id] = qtDetector.Settings.AlgorithmSettings[id].SearchIntervalStartOffset;
                                compoundChapter.TDetectionStop[id] = qtDetector.Settings.AlgorithmSettings[id].SearchIntervalStopOffset;
                            }
                        }
                        
                        compoundChapter.ShowTraces = ApplicationSettings.ReportSheetSettings.ShowTracePlots;
                        compoundChapter.ShowNaPeakPlots = ApplicationSettings.ReportSheetSettings.ShowNaPeakPlots;
                        compoundChapter.ShowTDetectionPlots = ApplicationSettings.ReportSheetSettings.ShowTDetectionPlots;
                        compoundChapter.ShowResultTables = ApplicationSettings.ReportSheetSettings.ShowResultTables;
                        compoundChapter.InvertSlopeYAxis = ApplicationSettings.ReportSheetSettings.InvertSlopeYAxis;
                        reportGenerator.Chapters.Add(compoundChapter);
                    }

                    // The await sits inside the using block, so the generator is disposed only
                    // after GenerateReport has finished on the worker task.
                    await Task.Factory.StartNew(() => reportGenerator.GenerateReport(fileName));
                }
            }
            catch (Exception ex)
            {
                return ResultTuple.CreateFailTuple("Report Generation Error: " + ex.Message + Environment.NewLine + "Trace: " + ex.StackTrace);
            }
            return ResultTuple.CreateOkTuple();
        }
        #endregion ReportGenerator

        #region Dispose

        /// <summary>
        /// Releases the settings dialog once when called from Dispose. The disposed flag makes
        /// further calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // free managed resources
                    analyzerSettingsDlg?.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Tells the runtime that no finalizer call is needed after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
