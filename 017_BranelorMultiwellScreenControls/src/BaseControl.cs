/*
 * Coordinates a multiwell recording screen. It joins a device connection object, its data source,
 * two recorders, a digital event detector and a Cardio or Neuro analysis control into one
 * experiment workflow. Initialize must run first: it subscribes to device and data events, builds
 * the settings, recorders and event streams, and then starts loading the compound database on a
 * background task. Incoming packets are routed by task state to analysis and, while an experiment
 * runs, to the raw-data recorder under the writeData lock. A TaskStateHandler drives the UI, an
 * ExperimentStateHandler advances phases through registered callbacks, and Finish and Dispose tear
 * things down.
 */
using Branelor.DataStream;
using Branelor.DigitalEventTool;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.GUI;
using static Branelor.Multiwell.GUI.PanelControls;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Remote.IPC;
using Branelor.Multiwell.Report;
using Branelor.Multiwell.ScreenControls.Interfaces;
using Branelor.Multiwell.ScreenControls.Stimulation;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.Multiwell.Simulator;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using VelvaVia;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace Branelor.Multiwell.ScreenControls
{
    /// <summary>
    /// Base for the screen controllers. Subclasses supply the five abstract task entry points and
    /// may override the device-connection, plate and trigger hooks, which are empty here. Many
    /// branches test `this is MultiwellControl` or `this is ReplayerControl`. As a result, trigger
    /// handling, device auto-connect, plate layout changes and the data-source stop after a report
    /// take effect only in the MultiwellControl subclass, and the analysis control learns whether
    /// it runs under a replayer.
    /// </summary>
    public abstract class BaseControl : IDisposable
    {
        /// <summary>
        /// Hands the whole TaskStateHandler to EvtState subscribers. A listener can therefore query
        /// every task's state at once, rather than only the task whose change raised the event.
        /// </summary>
        public class StateEventArgs : EventArgs
        {
            public TaskStateHandler TaskStateHandler { get; }

            public StateEventArgs(TaskStateHandler stateHandler)
            {
                TaskStateHandler = stateHandler;
            }
        }

        /// <summary>
        /// Identifier passed to both Recorder constructors in Initialize. It is a public static,
        /// non-readonly field, so any code can reassign it, and recorders created after that would
        /// receive the new value.
        /// </summary>
        public static Guid ProgramID = new Guid("260086A7-53A8-4E3B-AC11-80019691C274");

        #region Abstract Methods

        /// <summary>
        /// StartExperiment runs when the data source reports acquisition Start while the Experiment
        /// task is Starting, or when a start trigger arrives while it is WaitingForTrigger.
        /// StopExperiment runs on acquisition Finished while Experiment is Stopping, or directly
        /// from GenerateReport for data sources that are not multiwell sources. StartExplore and
        /// StopExplore follow the same Starting and Stopping pattern for the Explore task.
        /// </summary>
        protected abstract void StartExperiment();
        protected abstract void PrepareStopExperiment();
        protected abstract void StopExperiment();
        protected abstract void StartExplore();
        protected abstract void StopExplore();

        #endregion

        #region Public Events

        /// <summary>
        /// Raised by SignalState after every task-state change. The handler is read through ?. so
        /// raising it with no subscribers does nothing.
        /// </summary>
        public event EventHandler<StateEventArgs> EvtState;

        #endregion

        #region Protected Properties

        protected IMultiwellScreen mainForm;
        protected IVelvaVia velvaVia;
        protected IDataSource dataSource;
        protected Recorder rawDataFileRecorder;
        protected Recorder cutoutRecorder;
        protected DigitalEventTool.DigitalEventTool digitalEventTool;
        private DataSourceSettingsDlg dataSourceSettingsDlg;
        protected StimulatorSettingsDlg stimulatorSettingsDlg;
        protected LedStimulatorConfigDlg ledStimulatorSettingsDlg;
        /// <summary>
        /// Every AddLogfileEntry call writes here with the same timestamp as the on-screen log box.
        /// InitializeMultiwellSettings assigns this object to MultiwellSettings.ExperimentLog.
        /// </summary>
        protected ExperimentLog experimentLog = new ExperimentLog();
        protected ExperimentStateHandler experimentStateHandler;
        protected MultiwellSettings.enApplication application;
        protected TaskStateHandler taskStateHandler;
        /// <summary>
        /// Index of the dose currently applied. It selects entries from the dilution-series labels,
        /// decides in RemoveFinishedCompounds which wells are finished, and is passed to every
        /// phase callback. It is volatile, so data callbacks read the latest written value. Within
        /// this class its only write is the reset to 0 in ResetExperimentFlowStatusFields.
        /// </summary>
        protected volatile int currentDoseIndex;
        /// <summary>
        /// Stays -1 until a well is focused. OnMultiWellPanelEvtWellFocused stores only IDs that
        /// exist in PlateInfo.Wells, so any other value here is a real well key.
        /// </summary>
        protected int currentWellID = -1;
        /// <summary>
        /// End timestamp of the latest packet handled while Explore or Experiment is Running.
        /// HandlePacketTimestampsBeforeNewPacket and HandleDataPacket both set it to the same To
        /// value.
        /// </summary>
        protected long currentPacketTo;
        /// <summary>
        /// This class only reads the flag: at the end of every acquisition-state event,
        /// SetDataSourceConnected receives its negation.
        /// </summary>
        protected bool dataSourceHasError;
        /// <summary>
        /// Serializes every write to rawDataFileRecorder and cutoutRecorder. Data-packet handlers,
        /// experiment-state, dose, LED and digital-event writes all take this lock, so two
        /// callbacks never write into the recorders at the same time.
        /// </summary>
        protected readonly object writeData = new object();
        protected InfoStreamEvent experimentStateStream;
        protected CompoundCollectionConfigurator configurator;
        /// <summary>
        /// Maps a dose label ("Control" or "Dose n") to its event ID in doseEventStream.
        /// CreateDoseEvents rebuilds the map. SetDoseStartEvent and SetDoseStopEvent skip any label
        /// that is not in it without writing anything.
        /// </summary>
        private readonly Dictionary<string, int> doseStartEventID = new Dictionary<string, int>();
        private readonly Dictionary<string, int> doseStopEventID = new Dictionary<string, int>();
        private InfoStreamEvent doseEventStream;
        protected RecorderInfoCollection recorderInfos = new RecorderInfoCollection();
        /// <summary>
        /// Stays -1 until MakeDigitalEventDefinitions sees the stimulator sideband channel
        /// selected. OnDigitalInEventToolEvtDetect compares every detected event ID with it.
        /// </summary>
        protected int stimulationTriggerEventID = -1;
        protected InfoStreamEvent ledStimulationStream;
        /// <summary>
        /// Created at the end of Initialize. The phase callbacks and the well-selection handler
        /// read CurrentPlateRegion from it, so those paths need Initialize to have completed.
        /// </summary>
        protected PlateRegionHandler plateRegionHandler;
        /// <summary>
        /// Layout last passed to ResetPlateInfo. OnDataSourceSettingsEvtReset refreshes tick and
        /// conversion factor only while the current plate still has this layout.
        /// </summary>
        private InfoPlate.enPlateLayout applicationPlateLayoutSetting;
        /// <summary>
        /// Layout read from the last loaded results file. ExportResultsClick falls back to it when
        /// no plate layout is currently defined.
        /// </summary>
        private InfoPlate.enPlateLayout resultsFilePlateLayoutSetting;
        /// <summary>
        /// Prefixes for the default-configuration file names. Cardio uses the Cardio prefix; every
        /// other application value uses the Neuro prefix.
        /// </summary>
        private const string defaultCardioSettingsPrefix = "DefaultSettingsCardio";
        private const string defaultNeuroSettingsPrefix = "DefaultSettingsNeuro";
        /// <summary>
        /// Timestamp of the latest RecordingAnalysisStop callback, set in StopAnalysisPhase. This
        /// class does not read it elsewhere.
        /// </summary>
        protected long lastAnalysisStopTimestamp;
        /// <summary>
        /// Separate from writeData, so writing a results XML file does not hold up recorder writes.
        /// Two SaveResultsToFile calls still cannot write at the same time.
        /// </summary>
        private object resultWriteLock = new object();

        #endregion

        #region Properties

        public MultiwellOverviewDisplay MultiwellOverviewDisplay { get; private set; }

        public ISettingsControls SettingsControls { get; }

        public IExperimentControls ExperimentControls { get; }

        public LogfileTextbox LogfileTextBox { get; private set; }

        public LabBook LabBook { get; private set; }

        public InfoPlate PlateInfo { get; private set; }
        public PlateSupportInfo PlateSupportInfo { get; private set; }

        public CardioNeuroBase ApplicationControl { get; private set; }

        public MultiwellSettings MultiwellSettings { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stores the three collaborators only. Initialize must run before anything else, because
        /// velvaVia, ApplicationControl, MultiwellSettings, the recorders and the state handlers
        /// are all created there.
        /// </summary>
        protected BaseControl(IMultiwellScreen mainform, ISettingsControls settingsControls,
            IExperimentControls experimentControls)
        {
            mainForm = mainform;
            SettingsControls = settingsControls;
            ExperimentControls = experimentControls;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Order matters. velvaVia must be set before the overview display and the application
        /// control read its PlateHandler. The application must be stored before
        /// InitializeOverviewDisplay branches on it, and LogfileTextBox must exist before the first
        /// log entry. ApplicationControl and rawDataFileRecorder must exist before
        /// InitializeMultiwellSettings reads their settings. The state handler and the event tool
        /// must exist before SetRecorderStreams asks them for IDs and streams.
        /// </summary>
        protected virtual void Initialize(MultiwellSettings.enApplication application,
            ExperimentDefinitionSettings definition, SharedMemoryInfo[] sharedMemoryInfos, IVelvaVia xPress)
        {
            this.application = application;
            InitializeVelvaVia(sharedMemoryInfos, xPress);

            // Clicks in the settings panel reach the Settings*Click methods through
            // OnSettingsControlEvtItemClicked. Finish removes this handler.
            SettingsControls.EvtItemActivate += OnSettingsControlEvtItemClicked;

            InitializeOverviewDisplay();

            LogfileTextBox = new LogfileTextbox();
            AddLogfileEntry(Application.ProductName + " " + Application.ProductVersion + " started");

            taskStateHandler = new TaskStateHandler();
            // Every task change passes through OnTaskStateChanged, which updates
            // ExperimentControls and the status bar and then raises EvtState.
            taskStateHandler.EvtStateChanged += OnTaskStateChanged;

            // One lab book, created with a fresh GUID, is given to both recorders and to
            // MultiwellSettings. The lab-book dialog edits this same object.
            LabBook = new LabBook("LabBook", Guid.NewGuid());

            ExperimentSettings experimentSettings = InitializeExperimentSettings(definition);
            InitializeApplicationControl(application, experimentSettings);

            // The raw-data recorder writes into the main form's save path and carries the lab book
            // and the experiment settings. The cutout recorder copies only the RecordCutouts flag,
            // and UpdateRecorderFileName copies that flag again whenever recorder or lab-book
            // settings are confirmed.
            rawDataFileRecorder = new Recorder(Recorder.enFileType.RawData, ProgramID)
            {
                Settings =
                {
                    Path = mainForm.GetSavePath()
                },
                LabBook = LabBook,
                ExperimentSettings = experimentSettings
            };
            cutoutRecorder = new Recorder(Recorder.enFileType.Cutouts, ProgramID)
            {
                Settings =
                {
                    RecordCutouts = rawDataFileRecorder.Settings.RecordCutouts
                },
                LabBook = LabBook
            };

            InitializeMultiwellSettings(application, definition, experimentSettings);
            InitializeExperimentStateHandler();
            InitializeEventStreams();

            // Must be set before the background compound read, whose error message builds its path
            // from this value. The default-configuration file names are also built from it.
            applicationSettingsPath = DefinedPaths.RoamingFolder();

            InitializeDigitalEventTools();

            // Runs after InitializeExperimentStateHandler and InitializeDigitalEventTools, because
            // it needs the state IDs and the event tool's output stream.
            SetRecorderStreams();

            SettingsControls.Enable(false);

            mainForm.EnableSettingsIcons(false);

            // Handlers such as OnApplicationControlSelectWell and the analysis phase callbacks
            // dereference CurrentPlateRegion from this object.
            plateRegionHandler = new PlateRegionHandler(velvaVia.PlateHandler, decimal.Zero);

            // Not awaited. The compound list may still be loading when Initialize returns, and a
            // failure shows up only as the error popup.
            Task.Run(ReadCompoundDatabase);
        }

        /// <summary>
        /// Adopts the passed connection object. It subscribes to its connection, arrival, USB and
        /// acquisition events, and to the data source's data, reset and trigger events; Finish
        /// removes the same subscriptions. When shared-memory infos are given, their headstage
        /// infos are merged into the Sysavik device list first. If the object is already connected,
        /// the headstage type is applied for MEA or Sysavik sources, and any other source leaves
        /// the controls untouched.
        /// </summary>
        private void InitializeVelvaVia(SharedMemoryInfo[] sharedMemoryInfos, IVelvaVia xPress)
        {
            velvaVia = xPress;

            if (sharedMemoryInfos != null)
            {
                List<InfoHeadstage> availableDevices =
                    sharedMemoryInfos.Select(i => i.HeadstageInfo).ToList();
                SharedMemoryInfoHelper.UpdateHeadstageInfosFromSharedMemoryInfos(velvaVia.AvailableSysavikDevices,
                    availableDevices);
            }

            velvaVia.EvtConnectionState += OnVelvaViaEvtConnectionState;
            velvaVia.EvtDeviceArrivalRemoval += OnVelvaViaDeviceArrivalRemoval;
            velvaVia.EvtUsbInfo += OnVelvaViaUsbInfo;
            velvaVia.DataSource.EvtAcquisitionState += OnDataSourceEvtAcquisitionState;
            // From here on, dataSource and velvaVia.DataSource refer to the same object, and later
            // code uses both names.
            dataSource = velvaVia.DataSource;

            dataSource.EvtElectrodeData += OnElectrodeDataEvent;
            dataSource.EvtAuxiliaryData += OnAuxiliaryDataEvent;
            dataSource.EvtDigitalData += OnDigitalDataEvent;
            dataSource.Settings.EvtReset += OnDataSourceSettingsEvtReset;

            dataSource.EvtExperimentStartTriggerFound += OnDataSourceExperimentStartTriggerFound;
            dataSource.EvtExperimentStopTriggerFound += OnDataSourceExperimentStopTriggerFound;
            dataSource.EvtRecordingStartTriggerFound += OnDataSourceRecordingStartTriggerFound;
            dataSource.EvtRecordingStopTriggerFound += OnDataSourceRecordingStopTriggerFound;

            // References are taken once here. Later plate changes must therefore go through this
            // same InfoPlate object, for example through Initialize as Reset does, to stay visible
            // through PlateInfo.
            PlateInfo = velvaVia.PlateHandler.Plate;
            PlateSupportInfo = velvaVia.PlateHandler.PlateSupportInfo;

            if (velvaVia.IsConnected)
            {
                if (velvaVia.DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA)
                {
                    ExperimentControls.ApplyHeadstageType(
                        DataSourceSettings.enDataSource.MultiwellMEA,
                        velvaVia.DataSource.Settings.AutomaticHeadstageBoot);
                }
                else if (velvaVia.DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
                {
                    ExperimentControls.ApplyHeadstageType(
                        DataSourceSettings.enDataSource.MultiwellSysavik,
                        velvaVia.DataSource.Settings.AutomaticHeadstageBoot);
                }
            }
        }

        /// <summary>
        /// Registers the overview styles for the current application and selects the first one.
        /// Cardio gets latency map, averages and selected channel. Neuro gets spike, burst and
        /// network-burst counts, network-burst events and selected channel. Any other application
        /// gets no styles. EvtParameterChanged is attached before the display's Initialize call and
        /// the other four events after it. Finish detaches only those four.
        /// </summary>
        private void InitializeOverviewDisplay()
        {
            MultiwellOverviewDisplay = new MultiwellOverviewDisplay(this is MultiwellControl);
            
            if (application == MultiwellSettings.enApplication.Cardio)
            {
                MultiwellOverviewDisplay.AddDisplayStyle(OverviewBitmapTool.enParameter.LatencyMap, "Latency Map");
                MultiwellOverviewDisplay.AddDisplayStyle(OverviewBitmapTool.enParameter.Average, "Averages");
                MultiwellOverviewDisplay.AddDisplayStyle(OverviewBitmapTool.enParameter.SelectedChannel, "Selected Channel");
                MultiwellOverviewDisplay.SetDisplayStyle(OverviewBitmapTool.enParameter.LatencyMap);
            }
            else if (application == MultiwellSettings.enApplication.Neuro)
            {
                MultiwellOverviewDisplay.AddDisplayStyle(OverviewBitmapTool.enParameter.SpikeCount, "Spike Count");
                MultiwellOverviewDisplay.AddDisplayStyle(OverviewBitmapTool.enParameter.BurstCount, "Burst Count");
                MultiwellOverviewDisplay.AddDisplayStyle(OverviewBitmapTool.enParameter.NetworkBurstCount, "Network Burst Count");
                MultiwellOverviewDisplay.AddDisplayStyle(OverviewBitmapTool.enParameter.NetworkBurstEvents, "Network Burst Events");
                MultiwellOverviewDisplay.AddDisplayStyle(OverviewBitmapTool.enParameter.SelectedChannel, "Selected Channel");
                MultiwellOverviewDisplay.SetDisplayStyle(OverviewBitmapTool.enParameter.SpikeCount);
            }

            MultiwellOverviewDisplay.EvtParameterChanged += OnMultiwellOverviewDisplayParameterChanged;
            MultiwellOverviewDisplay.Initialize(velvaVia.PlateHandler.Plate);
            MultiwellOverviewDisplay.EvtWellFocused += OnMultiWellPanelEvtWellFocused;
            MultiwellOverviewDisplay.EvtWellActiveStateChanged += OnMultiWellPanelEvtWellActiveStateChanged;
            MultiwellOverviewDisplay.EvtReset += OnMultiWellPanelEvtReset;
            MultiwellOverviewDisplay.EvtActivityMapSize += OnMultiWellPanelEvtActivityMapSize;
        }
        
        /// <summary>
        /// The application must be Cardio or Neuro. Otherwise ApplicationControl stays null and the
        /// Initialize call after the switch throws. The new control learns whether it runs under a
        /// ReplayerControl, receives each compound's dilution series and the compound list, and
        /// resets its results. Its events are then subscribed, and Finish removes them.
        /// </summary>
        private void InitializeApplicationControl(MultiwellSettings.enApplication application, ExperimentSettings experimentSettings)
        {
            switch (application)
            {
                case MultiwellSettings.enApplication.Cardio:
                    ApplicationControl = new CardioControl(velvaVia.DataSource.Settings, velvaVia.PlateHandler.Plate,
                        this is ReplayerControl);
                    break;
                case MultiwellSettings.enApplication.Neuro:
                    ApplicationControl = new NeuroControl(velvaVia.DataSource.Settings, velvaVia.PlateHandler.Plate,
                        this is ReplayerControl);
                    break;
            }

            ApplicationControl.Initialize();
            
            // Series are pushed per InternalCompoundID before the Compounds list is assigned.
            // ResetResultsStructure then runs after both.
            foreach (Compound compound in experimentSettings.Compounds)
            {
                ApplicationControl.SetDilutionSeries(compound.InternalCompoundID, compound.DilutionSeries);
            }

            ApplicationControl.Compounds = experimentSettings.Compounds;
            ApplicationControl.ResetResultsStructure();

            ApplicationControl.EvtAnalysisFinished += OnApplicationControlEvtAnalysisFinished;
            ApplicationControl.EvtCutout += OnApplicationControlCutout;
            ApplicationControl.EvtSettingModified += OnSettingModified;
            ApplicationControl.OverviewBitmapTool.EvtNewBitmap += OnApplicationControlEvtBitmap;
            ApplicationControl.EvtSelectWell += OnApplicationControlSelectWell;

            // Mirrors the default style chosen in InitializeOverviewDisplay for the same
            // application. OnApplicationControlEvtBitmap forwards only bitmaps whose parameter
            // equals the display style.
            if (application == MultiwellSettings.enApplication.Cardio)
            {
                ApplicationControl.OverviewBitmapTool.SetCurrentParameter(OverviewBitmapTool.enParameter.LatencyMap);
                }
                else if (application == MultiwellSettings.enApplication.Neuro)
                {
                    ApplicationControl.OverviewBitmapTool.SetCurrentParameter(OverviewBitmapTool.enParameter.SpikeCount);
                }
        }

        /// <summary>
        /// Creates three event streams with fresh GUIDs and no source stream. Experiment state
        /// changes and applied doses are Digital events; LED stimulation is a Trigger event.
        /// Entities for the first two are added by CreateExperimentStateEvents and
        /// CreateDoseEvents. SetRecorderStreams attaches the streams to the recorders, the LED
        /// stream only while the LED stimulator is connected.
        /// </summary>
        private void InitializeEventStreams()
        {
            experimentStateStream = new InfoStreamEvent()
            {
                StreamType = enStreamType.Event,
                DataSubType = enEventSubType.Digital,
                Stream = Guid.NewGuid(),
                SourceStream = Guid.Empty,
                Label = "Experiment State Changes"
            };

            doseEventStream = new InfoStreamEvent()
            {
                StreamType = enStreamType.Event,
                DataSubType = enEventSubType.Digital,
                Stream = Guid.NewGuid(),
                SourceStream = Guid.Empty,
                Label = "Applied Dilution Series"
            };
            
            ledStimulationStream = new InfoStreamEvent()
            {
                StreamType = enStreamType.Event,
                DataSubType = enEventSubType.Trigger,
                Stream = Guid.NewGuid(),
                SourceStream = Guid.Empty,
                Label = "LED Stimulation Events"
            };
        }

        /// <summary>
        /// Builds experiment settings from the definition: one common phase timing and no per-dose
        /// timings. Compound testing with a dosing protocol and manual pipetting gets the
        /// GetDilutionSeriesDefault1To3 series; every other combination gets a control-only numeric
        /// series. Dosing None gives no wash-out, no pipet or wash-in phase, and a pause phase
        /// instead. NonCumulative is the only protocol that clears CumulativeDilutionSeries.
        /// </summary>
        private ExperimentSettings InitializeExperimentSettings(ExperimentDefinitionSettings experimentDefinition)
        {
            ExperimentSettings experimentSettings = new ExperimentSettings("ExperimentSettings", Guid.NewGuid());

            experimentSettings.HasCommonPhaseTiming = true;
            experimentSettings.CommonPhaseTiming = new PhaseTimingSettings(-1, true, true);
            experimentSettings.PhaseTimings.Clear();

            // True for every dosing protocol except None. The value also feeds the default series
            // builder below, so set it before that call.
            experimentSettings.WashOutPhase = 
                !(experimentDefinition.DosingProtocol == ExperimentDefinitionSettings.enDosingProtocol.None);

            if (experimentDefinition.Experiment == ExperimentDefinitionSettings.enExperiment.CompoundTesting &&
                experimentDefinition.DosingProtocol != ExperimentDefinitionSettings.enDosingProtocol.None &&
                experimentDefinition.Pipetting == ExperimentDefinitionSettings.enPipetting.Manual)
            {
                experimentSettings.SetDefaultDilutionSeries(ExperimentSettings.GetDilutionSeriesDefault1To3(experimentSettings.WashOutPhase));
            }
            else
            {
                experimentSettings.SetDefaultDilutionSeries(DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.Numeric);
            }

            experimentSettings.CumulativeDilutionSeries = 
                !(experimentDefinition.DosingProtocol == ExperimentDefinitionSettings.enDosingProtocol.NonCumulative);

            if (experimentDefinition.DosingProtocol == ExperimentDefinitionSettings.enDosingProtocol.None)
            {
                experimentSettings.CommonPhaseTiming.HasPipetPhase = false;
                experimentSettings.CommonPhaseTiming.HasWashInPhase = false;
                experimentSettings.CommonPhaseTiming.HasPausePhase = true;
            }

            // Later series changes refresh the experiment controls and the analysis control
            // through OnNewDilutionSeries. Finish detaches the handler through
            // MultiwellSettings.ExperimentSettings, which is this same object.
            experimentSettings.EvtDilutionSeries += OnNewDilutionSeries;

            // This field configurator wraps the new settings object. ResetPlateInfo,
            // GetDilutionSeriesLabels and LoadDefaultConfiguration work through it.
            configurator = new CompoundCollectionConfigurator(experimentSettings);

            return experimentSettings;
        }

        /// <summary>
        /// Bundles the plate, lab book, recorder settings, application settings, data source
        /// settings, log and definition into one MultiwellSettings instance. Saving, loading and
        /// most later lookups go through it. It is created with the application and a false flag,
        /// and the report sheet is enabled only when the definition asks for PDF reporting.
        /// </summary>
        private void InitializeMultiwellSettings(MultiwellSettings.enApplication application,
            ExperimentDefinitionSettings experimentDefinition, ExperimentSettings experimentSettings)
        {
            foreach (Compound compound in experimentSettings.Compounds)
            {
                ApplicationControl.SetDilutionSeries(compound.InternalCompoundID, compound.DilutionSeries);
            }

            MultiwellSettings = new MultiwellSettings(application, false)
            {
                Plate = PlateInfo,
                PlateSupportInfo = PlateSupportInfo,
                ExperimentSettings = experimentSettings,
                LabBook = LabBook,
                RecorderSettings = rawDataFileRecorder.Settings,
                ApplicationSettings = ApplicationControl.ApplicationSettings,
                DataSourceSettings = velvaVia.DataSource.Settings,
                ExperimentLog = experimentLog,
                ExperimentDefinition = experimentDefinition
            };

            MultiwellSettings.ApplicationSettings.ReportSheetSettings.Enabled = 
                experimentDefinition.Reporting == ExperimentDefinitionSettings.enReporting.Pdf;
        }

        /// <summary>
        /// Registers the phase callbacks: warm-up start, recording start, analysis start and stop,
        /// and post-dose analysis start. The handler raises EvtStateChange carrying the callback.
        /// OnExperimentStateChange runs it with currentDoseIndex and the event timestamp. Its
        /// digital-out download request goes to ExperimentStateHandlerOnEvtDownloadDigitalOut.
        /// </summary>
        private void InitializeExperimentStateHandler()
        {
            experimentStateHandler = new ExperimentStateHandler(MultiwellSettings.ExperimentSettings,
                MultiwellSettings.DataSourceSettings.DigitalInSettings,
                MultiwellSettings.DataSourceSettings.DigitalOutSettings);

            experimentStateHandler.EvtStateChange += OnExperimentStateChange;
            experimentStateHandler.EvtDownloadDigitalOut += ExperimentStateHandlerOnEvtDownloadDigitalOut;

            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.WarmupStart,
                StartWarmupPhase);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.RecordingStart,
                StartRecordingPhase);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.RecordingAnalysisStart,
                StartAnalysisPhase);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.RecordingAnalysisStop,
                StopAnalysisPhase);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.PostDoseAnalysisStart,
                StartPostDoseAnalysisPhase);
        }

        /// <summary>
        /// Makes the digital-out download below run only once per experiment.
        /// OnExperimentStartStopClick clears it after each successful start.
        /// </summary>
        protected bool suppressAdditionalDigOuts;

        /// <summary>
        /// Acts only when the Experiment digital output is enabled and has not been loaded since
        /// the last start. The output is stopped, loaded with a length, then restarted. Example:
        /// Duration 10 gives 10 × 1000 + 3000 × 1000 × 1000 = 3,000,010,000. The long casts keep
        /// the constant product out of int, which cannot hold 3,000,000,000.
        /// </summary>
        protected void ExperimentStateHandlerOnEvtDownloadDigitalOut(object sender,
            ExperimentStateHandler.DigOutEventArgs e)
        {
            if (MultiwellSettings.DataSourceSettings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.Experiment]
                .Enabled && !suppressAdditionalDigOuts)
            {
                suppressAdditionalDigOuts = true;
                int bit =
                    MultiwellSettings.DataSourceSettings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.Experiment]
                        .Bit;
                dataSource.StartStopDigitalOut(bit, false);
                dataSource.DownloadDigitalOut(bit, e.Duration * (long) 1000 + (long) 3000 * (long) 1000 * (long) 1000);
                dataSource.StartStopDigitalOut(bit, true);
            }
        }

        /// <summary>
        /// Replaces any existing tool. The old tool's handlers are detached and Break is called
        /// before the new one is made, so its detections no longer reach this class. The new tool
        /// is set to 16 digital bits. Whenever its selected channels change, the event definitions
        /// are rebuilt.
        /// </summary>
        private void InitializeDigitalEventTools()
        {
            if (digitalEventTool != null)
            {
                digitalEventTool.EvtDetect -= OnDigitalInEventToolEvtDetect;
                digitalEventTool.Settings.EvtSelectedChannels -= OnDigitalEventToolSettingsEvtSelectedChannels;
                digitalEventTool.Break();
            }

            digitalEventTool = new DigitalEventTool.DigitalEventTool(9, "DigitalInEventTool", true);
            digitalEventTool.SetDigitalBits(16);
            digitalEventTool.EvtDetect += OnDigitalInEventToolEvtDetect;
            digitalEventTool.Settings.EvtSelectedChannels += OnDigitalEventToolSettingsEvtSelectedChannels;
        }

        /// <summary>
        /// Runs on a thread-pool task started by Initialize. Any exception is caught and shown with
        /// the Compounds.xml path under applicationSettingsPath, and CompoundsInDatabase is then
        /// left unassigned by this call.
        /// </summary>
        private void ReadCompoundDatabase()
        {
            try
            {
                MultiwellSettings.ExperimentSettings.CompoundsInDatabase = CompoundFileIO.ReadCompounds("");
            }
            catch(Exception e)
            {
                mainForm.ShowErrorPopup("Error reading compound database at " +
                                        Path.Combine(applicationSettingsPath, "Compounds.xml") + ":\n\n" + e.Message);
            }
        }

        /// <summary>
        /// Applies a new plate to the analysis control and the lab book, then rebuilds the
        /// compound-dependent displays. Lab-book plate data is set only for MEA or Sysavik sources
        /// with a defined layout. Simulator, replay and any other source get PlateType -1 and
        /// IsSysavik false. An unassigned compound is added when needed, results are reset, and the
        /// dose-response plots are recreated: one per compound, built, then given each series.
        /// </summary>
        protected void ResetPlateInfo(InfoPlate obj)
        {
            ApplicationControl.ResetPlateInfo(obj);
            // Stored so that OnDataSourceSettingsEvtReset can tell whether a later data-source
            // reset still matches this plate.
            applicationPlateLayoutSetting = obj.PlateLayout;

            if (dataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
            {
                if (obj.PlateLayout != InfoPlate.enPlateLayout.Undefined)
                {
                    LabBook.PlateType = velvaVia.PlateHandler.PlateSupportInfo.PlateType;
                    LabBook.Incub8Adapter = PlateSupportInfo.enIncub8Adapter.Incub8Native;
                    LabBook.IsSysavik = true;
                }
            }
            else if (dataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA)
            {
                if (obj.PlateLayout != InfoPlate.enPlateLayout.Undefined)
                {
                    LabBook.PlateType = velvaVia.PlateHandler.PlateSupportInfo.PlateType;
                    LabBook.Incub8Adapter = PlateSupportInfo.enIncub8Adapter.NoIncub8;
                    LabBook.IsSysavik = false;
                }
            }
            else if (dataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.Simulator ||
                     dataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.ReplayFile)
            {
                LabBook.PlateType = -1;
                LabBook.IsSysavik = false;
            }
            else
            {
                LabBook.PlateType = -1;
                LabBook.IsSysavik = false;
            }

            // Runs before the compound and display rebuild, so the analysis control has the new
            // tick and conversion factor when its results are reset.
            SetTickConversionFactorSignalExponent();

            ExperimentAlias aliases =
                ExperimentAliasGenerator.GetExperimentAliases(MultiwellSettings.ExperimentDefinition.Experiment);
            
            configurator.AddUnassignedCompoundIfNecessary(obj, aliases.NoCompound, aliases.Dose);

            ApplicationControl.ResetResultsStructure();
            ApplicationControl.DoseResponseDisplay.RemoveAllDoseResponsePlots();

            foreach (Compound compound in MultiwellSettings.ExperimentSettings.Compounds)
            {
                ApplicationControl.DoseResponseDisplay.AddDoseResponsePlot(compound.InternalCompoundID, compound.CompoundID);
            }

            ApplicationControl.DoseResponseDisplay.BuildDisplay();

            foreach (Compound compound in MultiwellSettings.ExperimentSettings.Compounds)
            {
                ApplicationControl.DoseResponseDisplay.SetDilutionSeries(compound.InternalCompoundID, compound.DilutionSeries);
            }
        }
        /// <summary>
        /// Advancing only while an experiment is active keeps explore-mode analysis from moving the
        /// experiment phase.
        /// </summary>
        protected virtual void OnApplicationControlEvtAnalysisFinished(object sender, EventArgs e)
        {
            if (IsExperimentActive())
            {
                ProceedToNextExperimentPhase();
            }
        }

        /// <summary>
        /// Forwards a well's bitmap only when it was made for the parameter the overview currently
        /// shows. Bitmaps for other parameters are dropped.
        /// </summary>
        private void OnApplicationControlEvtBitmap(object sender, OverviewBitmapTool.BitmapEventArgs bitmapEventArgs)
        {
            if (bitmapEventArgs.Parameter == MultiwellOverviewDisplay.DisplayStyle)
            {
                MultiwellOverviewDisplay.SetActivityMap(bitmapEventArgs.WellID,
                    bitmapEventArgs.Bitmap);
            }
        }

        /// <summary>
        /// Detaches the handlers attached in Initialize, InitializeVelvaVia,
        /// InitializeApplicationControl and InitializeDigitalEventTools. It also stops the event
        /// tool and finishes the overview display, the plate handler and the application control,
        /// the last of these at the end. Dialogs and the connection object are released in Dispose,
        /// not here.
        /// </summary>
        public virtual void Finish()
        {
            MultiwellOverviewDisplay.EvtWellFocused -= OnMultiWellPanelEvtWellFocused;
            MultiwellOverviewDisplay.EvtWellActiveStateChanged -= OnMultiWellPanelEvtWellActiveStateChanged;
            MultiwellOverviewDisplay.EvtReset -= OnMultiWellPanelEvtReset;
            MultiwellOverviewDisplay.EvtActivityMapSize -= OnMultiWellPanelEvtActivityMapSize;
            MultiwellOverviewDisplay.Finish();

            velvaVia.EvtConnectionState -= OnVelvaViaEvtConnectionState;
            velvaVia.EvtDeviceArrivalRemoval -= OnVelvaViaDeviceArrivalRemoval;
            velvaVia.EvtUsbInfo -= OnVelvaViaUsbInfo;
            velvaVia.DataSource.EvtAcquisitionState -= OnDataSourceEvtAcquisitionState;
            velvaVia.PlateHandler.Finish();
            velvaVia.PlateHandler.EvtClampState -= OnVelvaViaPlateHandlerClampState;
            dataSource.EvtElectrodeData -= OnElectrodeDataEvent;
            dataSource.EvtAuxiliaryData -= OnAuxiliaryDataEvent;
            dataSource.EvtDigitalData -= OnDigitalDataEvent;
            dataSource.Settings.EvtReset -= OnDataSourceSettingsEvtReset;

            dataSource.EvtExperimentStartTriggerFound -= OnDataSourceExperimentStartTriggerFound;
            dataSource.EvtExperimentStopTriggerFound -= OnDataSourceExperimentStopTriggerFound;
            dataSource.EvtRecordingStartTriggerFound -= OnDataSourceRecordingStartTriggerFound;
            dataSource.EvtRecordingStopTriggerFound -= OnDataSourceRecordingStopTriggerFound;

            SettingsControls.EvtItemActivate -= OnSettingsControlEvtItemClicked;
            MultiwellSettings.ExperimentSettings.EvtDilutionSeries -= OnNewDilutionSeries;
            ApplicationControl.EvtAnalysisFinished -= OnApplicationControlEvtAnalysisFinished;
            ApplicationControl.OverviewBitmapTool.EvtNewBitmap -= OnApplicationControlEvtBitmap;
            ApplicationControl.EvtCutout -= OnApplicationControlCutout;
            ApplicationControl.EvtSettingModified -= OnSettingModified;
            ApplicationControl.EvtSelectWell -= OnApplicationControlSelectWell;

            digitalEventTool.EvtDetect -= OnDigitalInEventToolEvtDetect;
            digitalEventTool.Settings.EvtSelectedChannels -= OnDigitalEventToolSettingsEvtSelectedChannels;
            digitalEventTool.Break();

            ApplicationControl.Finish();
        }

        /// <summary>
        /// ?. makes this a no-op when velvaVia has not been set.
        /// </summary>
        public virtual void Disconnect()
        {
            velvaVia?.Disconnect(false);
        }

        /// <summary>
        /// Focuses the well only if it belongs to the current plate region; other wells are
        /// ignored.
        /// </summary>
        private void OnApplicationControlSelectWell(object sender, CardioNeuroBase.SelectWellEventArgs e)
        {
            if (plateRegionHandler.CurrentPlateRegion.Wells.Contains(e.WellID.ID))
            {
                MultiwellOverviewDisplay.SetFocusedWell(e.WellID.ID, true);
            }
        }

        /// <summary>
        /// Initializes the plate through Undefined and back to its own layout, so it ends with the
        /// layout it started with. Displays, the map display and the results structure are then
        /// cleared.
        /// </summary>
        public void Reset()
        {
            InfoPlate.enPlateLayout currentPlateLayout = PlateInfo.PlateLayout;
            PlateInfo.Initialize(InfoPlate.enPlateLayout.Undefined);
            PlateInfo.Initialize(currentPlateLayout);
            ApplicationControl.ResetDisplays();
            ApplicationControl.MapDisplay.Clear();
            ApplicationControl.ResetResultsStructure();
        }

        /// <summary>
        /// Uses the first ID of the available electrode channels as the reference. Its tick and
        /// conversion factor, plus the data source's signal exponent, go to the analysis control
        /// and the raw-data recorder. With no channels nothing is changed, and both keep their
        /// earlier values.
        /// </summary>
        protected void SetTickConversionFactorSignalExponent()
        {
            if (velvaVia.DataSource.Settings.AvailableElectrodeDataChannels.Entities.Count > 0)
            {
                int electrode0ID = velvaVia.DataSource.Settings.AvailableElectrodeDataChannels.Entities.GetIDs().First();

                long tick = velvaVia.DataSource.Settings.AvailableElectrodeDataChannels.Entities.GetItem(electrode0ID)
                    .Tick;
                ApplicationControl.SetTick(tick);

                long cf = velvaVia.DataSource.Settings.AvailableElectrodeDataChannels.Entities.GetItem(electrode0ID)
                    .ConversionFactor;
                ApplicationControl.SetConversionFactor(cf);
                ApplicationControl.SetSignalExponent(velvaVia.DataSource.Settings.SignalExponent);

                rawDataFileRecorder.SetTick(tick);
                rawDataFileRecorder.SetChannel(cf, velvaVia.DataSource.Settings.SignalExponent);
            }
        }

        /// <summary>
        /// Initializes the data source. On success with a multiwell source, it also initializes the
        /// plate handler, listens for headstage power changes and sets the movement offset. Channel
        /// selection or task disabling follows, and the connection state is always reported to the
        /// controls at the end.
        /// </summary>
        protected void InitializeDataSource()
        {
            bool result = dataSource.Initialize();

            if (result)
            {
                IMultiwellDataSource baseDataSource = dataSource as IMultiwellDataSource;
                if (baseDataSource != null)
                {
                    velvaVia.PlateHandler.Initialize();

                    baseDataSource.EvtHeadstagePower += OnHeadstagePowerChanged;
                    // OnDataSourceSettingModified adds this value to the plate movement offset
                    // when pipetting is done by robot. Example: an offset of 50 becomes 250.
                    dataSource.Settings.MEAXpressPlateMovementOffset = 200;
                }
            }

            // A successful start with a defined plate selects every available electrode, auxiliary
            // and digital channel. A failed start or an undefined layout disables Explore,
            // Stimulate and Experiment instead.
            if (result && velvaVia.PlateHandler.Plate.PlateLayout != InfoPlate.enPlateLayout.Undefined)
            {
                dataSource.Settings.SetSelectedElectrodes(dataSource.Settings.AvailableElectrodeDataChannels.Entities
                    .GetIDs());
                dataSource.Settings.SetSelectedAuxChannels(
                    dataSource.Settings.AvailableAuxiliaryDataChannels.Entities.GetIDs());
                dataSource.Settings.SetSelectedDigitalChannels(dataSource.Settings.AvailableDigitalDataChannels.Entities
                    .GetIDs());
            }
            else
            {
                SetTaskState(enTask.Explore, enTaskState.Disabled);
                SetTaskState(enTask.Stimulate, enTaskState.Disabled);
                SetTaskState(enTask.Experiment, enTaskState.Disabled);
            }

            ExperimentControls.SetDataSourceConnected(velvaVia.DataSource.IsConnected);
        }

        private void OnHeadstagePowerChanged(object sender, MultiwellDataSource.PowerEventArgs e)
        {
            ExperimentControls.SetHeadstagePowered(e.IsPowered);
        }

        /// <summary>
        /// Records auxiliary data only while the experiment runs and auxiliary recording is on. A
        /// write failure is logged and then rethrown, so it propagates to whatever raised the data
        /// event.
        /// </summary>
        protected void OnAuxiliaryDataEvent(object sender, DataEventArgs e)
        {
            if (GetTaskState(enTask.Experiment) == enTaskState.Running && rawDataFileRecorder.Settings.RecordAuxiliary)
            {
                try
                {
                    lock (writeData)
                    {
                        rawDataFileRecorder.AnalogStream(dataSource.Settings.OutputStreamAuxiliaryData.Stream,
                            e.DataPacket);
                    }
                }
                catch (Exception ex)
                {
                    AddLogfileEntry("Exception write AuxiliaryData stream: " + ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Records digital data under the same rules as auxiliary data, then feeds the event
        /// detector in every task state. The detector takes unsigned chunks, so each chunk is
        /// copied with its values cast from int to uint. In C#'s default unchecked context that
        /// keeps the bit pattern, for example -1 becomes 4294967295.
        /// </summary>
        protected virtual void OnDigitalDataEvent(object sender, DataEventArgs e)
        {
            if (GetTaskState(enTask.Experiment) == enTaskState.Running && rawDataFileRecorder.Settings.RecordDigitalIn)
            {
                try
                {
                    lock (writeData)
                    {
                        rawDataFileRecorder.AnalogStream(dataSource.Settings.OutputStreamDigitalData.Stream,
                            e.DataPacket);
                    }
                }
                catch (Exception ex)
                {
                    AddLogfileEntry("Exception write DigitalData stream: " + ex.Message);
                    throw;
                }
            }

            Dictionary<int, DataChunk<uint>> newChunks = new Dictionary<int, DataChunk<uint>>();
            foreach (KeyValuePair<int, DataChunk<int>> keyValuePair in e.DataPacket.Data)
            {
                newChunks.Add(keyValuePair.Key,
                    new DataChunk<uint>(
                        keyValuePair.Value.ID,
                        keyValuePair.Value.TimeStamp,
                        keyValuePair.Value.Last,
                        keyValuePair.Value.Data.Select(x => (uint) x).ToArray()));
            }

            RawDataPacket<uint> dataPacket =
                new RawDataPacket<uint>(
                    e.DataPacket.From,
                    e.DataPacket.To,
                    newChunks);

            // The detector is given the packet's end time before it processes the packet.
            digitalEventTool.SetTimeStamp(e.DataPacket.To);
            digitalEventTool.Work(dataPacket);
        }

        /// <summary>
        /// Acts only in MultiwellControl, and only when a digital start trigger or the Experiment
        /// digital output is configured. It also requires the experiment to be WaitingForTrigger,
        /// so triggers after the start are ignored.
        /// </summary>
        private void OnDataSourceExperimentStartTriggerFound(object sender, EventArgs e)
        {
            if (this is MultiwellControl)
            {
                if (dataSource.Settings.DigitalInSettings.HasExperimentDigitalTrigger ||
                    dataSource.Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.Experiment].Enabled)
                {
                    if (GetTaskState(enTask.Experiment) == enTaskState.WaitingForTrigger)
                    {
                        AddLogfileEntry("Experiment started");
                        StartExperiment();
                    }
                }
            }
        }

        /// <summary>
        /// Stops only when a digital-in experiment trigger is configured; unlike the start path, an
        /// enabled digital output alone does not qualify. Both Running and WaitingForTrigger accept
        /// the stop.
        /// </summary>
        private void OnDataSourceExperimentStopTriggerFound(object sender, EventArgs e)
        {
            if (this is MultiwellControl)
            {
                if (dataSource.Settings.DigitalInSettings.HasExperimentDigitalTrigger)
                {
                    if (GetTaskState(enTask.Experiment) == enTaskState.Running 
                        || GetTaskState(enTask.Experiment) == enTaskState.WaitingForTrigger)
                    {
                        AddLogfileEntry("Stop trigger detected");
                        StopTriggeredExperiment();
                    }
                }
            }
        }

        /// <summary>
        /// Empty hooks that subclasses override to react to recording start and stop triggers.
        /// </summary>
        protected virtual void OnDataSourceRecordingStartTriggerFound(object sender, EventArgs e)
        {
        }

        protected virtual void OnDataSourceRecordingStopTriggerFound(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// HandlePacketTimestampsBeforeNewPacket can return false in an override to drop the
        /// packet. On true, the packet is handled, and then the elapsed time or the channel
        /// selection is updated.
        /// </summary>
        protected virtual void OnElectrodeDataEvent(object sender, DataEventArgs e)
        {
            if (HandlePacketTimestampsBeforeNewPacket(e.DataPacket.From, e.DataPacket.To))
            {
                HandleDataPacket(e);
                HandlePacketTimestampsAfterNewPacket(e.DataPacket.From, e.DataPacket.To);
            }
        }

        /// <summary>
        /// Explore sends the packet unchanged to analysis under key 1. Experiment first strips
        /// channels of finished wells, records what remains, and sends analysis a new packet that
        /// wraps the same data dictionary. When neither task is Running, the packet is ignored
        /// here.
        /// </summary>
        private void HandleDataPacket(DataEventArgs e)
        {
            if (GetTaskState(enTask.Explore) == enTaskState.Running)
            {
                currentPacketTo = e.DataPacket.To;

                Dictionary<int, RawDataPacket<int>> dataPackets =
                    new Dictionary<int, RawDataPacket<int>>
                    {
                        {
                            1, e.DataPacket
                        }
                    };
                ApplicationControl.Work(dataPackets);
            }
            else if (GetTaskState(enTask.Experiment) == enTaskState.Running)
            {
                currentPacketTo = e.DataPacket.To;

                // Runs before recording, so the recorder and the analysis see the same channel
                // set.
                RemoveFinishedCompounds(e.DataPacket);

                if (rawDataFileRecorder.Settings.RecordElectrodeData)
                {
                    try
                    {
                        lock (writeData)
                        {
                            rawDataFileRecorder.AnalogStream(dataSource.Settings.OutputStreamElectrodeData.Stream,
                                e.DataPacket, e.DataPacket.From, e.DataPacket.To, true);
                        }
                    }
                    catch (Exception x)
                    {
                        AddLogfileEntry("Exception write ElectrodeData stream: " + x.Message);
                        throw;
                    }
                }

                Dictionary<int, RawDataPacket<int>> dataPackets =
                    new Dictionary<int, RawDataPacket<int>>
                    {
                        {
                            1, new RawDataPacket<int>(e.DataPacket.From, e.DataPacket.To, e.DataPacket.Data)
                        }
                    };
                ApplicationControl.Work(dataPackets);
            }
        }

        /// <summary>
        /// Always moves the overview clock, even when idle, and returns true. Overrides can reject
        /// the packet by returning false.
        /// </summary>
        protected virtual bool HandlePacketTimestampsBeforeNewPacket(long from, long to, bool isActualDataPacket = true)
        {
            MultiwellOverviewDisplay.SetCurrentTime(to);
            
            if (GetTaskState(enTask.Explore) == enTaskState.Running || GetTaskState(enTask.Experiment) == enTaskState.Running)
            {
                currentPacketTo = to;
            }

            return true;
        }

        /// <summary>
        /// Experiment example: a packet from 1000 to 1500 adds 500 to the elapsed time, which the
        /// state handler uses to advance phases. In explore mode, CheckAutomaticChannelSelection is
        /// called with the packet end instead.
        /// </summary>
        protected virtual void HandlePacketTimestampsAfterNewPacket(long from, long to)
        {
            if (GetTaskState(enTask.Explore) == enTaskState.Running)
            {
                ApplicationControl.CheckAutomaticChannelSelection(to);
            }
            else if (GetTaskState(enTask.Experiment) == enTaskState.Running)
            {
                experimentStateHandler.IncrementElapsedTime(to - from);
            }
        }

        /// <summary>
        /// A well is finished when its own series has no entry at currentDoseIndex. Example: a well
        /// with three doses (indices 0 to 2) stops contributing once the index reaches 3, and its
        /// recording electrodes are removed from packet.Data. The dictionary is changed in place,
        /// so every holder of this packet sees the removal.
        /// </summary>
        private void RemoveFinishedCompounds(RawDataPacket<int> packet)
        {
            foreach (Compound compound in MultiwellSettings.ExperimentSettings.Compounds)
            {
                foreach (int wellID in compound.WellIDs)
                {
                    if (compound.WellSeries(wellID).Count <= currentDoseIndex)
                    {
                        foreach (InfoElectrode electrode in PlateInfo.Wells[wellID].RecordingElectrodes)
                        {
                            if (packet.Data.ContainsKey(electrode.ChannelID))
                            {
                                packet.Data.Remove(electrode.ChannelID);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes the state-change event to the recorders when asked, either for all plate regions
        /// or for the current one. Experiment controls are updated on a Start-type change, and then
        /// the registered phase callback runs. In a digital-in timed setup, a pause start can also
        /// rearm the data source's start trigger.
        /// </summary>
        protected virtual void OnExperimentStateChange(object sender,
            ExperimentStateHandler.ExperimentStateChangeEventArgs e)
        {
            if (e.WriteEventID)
            {
                if (e.WriteToAllPlateRegions)
                {
                    SetExperimentStateEvent(e.StateChange, e.TimeStamp);
                }
                else
                {
                    // Falls back to region 0 when there is no handler or no current region.
                    SetExperimentStateEvent(e.StateChange, e.TimeStamp, plateRegionHandler?.CurrentPlateRegion?.ID ?? 0);
                }
            }

            if (e.StateChangeType == ExperimentStateHandler.ExperimentStateChangeEventArgs.enStateChangeType.Start)
            {
                ExperimentControls.SetTaskState(enTask.Experiment, GetTaskState(enTask.Experiment),
                    e.ExperimentPhase);
            }

            // Runs the phase callback carried by the event args, with the dose index read at this
            // moment.
            e.StateChangeHandler(currentDoseIndex, e.TimeStamp);

            // Needs a common timing with a digital-in test timer and the pass-through-after-stop
            // option. Under those, a pause start puts the data source back to waiting for the next
            // start trigger.
            if (MultiwellSettings.ExperimentSettings.HasCommonPhaseTiming &&
                MultiwellSettings.ExperimentSettings.CommonPhaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.DigitalIn &&
                MultiwellSettings.DataSourceSettings.DigitalInSettings.SwitchMeasurementFilterToPassThroughAfterStopTrigger &&
                e.StateChange == EventStreamCreator.enExperimentStateChange.PauseStart)
            {
                dataSource.SwitchFromPassThroughToWaitingForStartTrigger();
            }
        }

        /// <summary>
        /// When the state handler reports no further phase, its state is reset and the dose index
        /// returns to 0.
        /// </summary>
        protected void ProceedToNextExperimentPhase(bool fromPipetFinishedClick = false)
        {
            if (!experimentStateHandler.ProceedToNextExperimentPhase(fromPipetFinishedClick))
            {
                ResetExperimentFlowStatusFields();
            }
        }
        
        protected void StartWarmupPhase(int doseIndex, long timeStamp)
        {
            AddLogfileEntry("Performing headstage warmup");
        }

        /// <summary>
        /// Looks up the dose label by index, so doseIndex must be within the labels list or the
        /// indexer throws. The analysis control is set to the dose and its instruments and displays
        /// are restarted at the phase timestamp. The log message depends on whether the label is
        /// control, wash-out or a dose.
        /// </summary>
        protected void StartRecordingPhase(int doseIndex, long timeStamp)
        {
            string doseLabel = GetDilutionSeriesLabels()[doseIndex];

            ApplicationControl.SetCurrentDoseIndex(doseIndex);
            ApplicationControl.ResetInstrumentsForRecordingPhaseStart(timeStamp);
            ApplicationControl.RestartDisplays(timeStamp);

            if (doseLabel == DilutionSeries.ControlLabel)
            {
                AddLogfileEntry("Performing control measurement");

                // && binds tighter than ||, so this reads: (common timing with a digital-in timer)
                // or (Experiment digital output enabled). The wait message is logged in either
                // case.
                if (MultiwellSettings.ExperimentSettings.HasCommonPhaseTiming &&
                    MultiwellSettings.ExperimentSettings.CommonPhaseTiming.TestPhaseTimer ==
                    ExperimentSettings.enPhaseTimer.DigitalIn ||
                    MultiwellSettings.DataSourceSettings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.Experiment]
                        .Enabled)
                {
                    AddLogfileEntry("Waiting for control measurement stop trigger");
                }
            }
            else if (doseLabel == DilutionSeries.WashOutLabel)
            {
                AddLogfileEntry("Performing measurement after wash out");
            }
            else
            {
                AddLogfileEntry("Performing measurement with " + doseLabel);

                if (MultiwellSettings.ExperimentSettings.HasCommonPhaseTiming &&
                    MultiwellSettings.ExperimentSettings.CommonPhaseTiming.TestPhaseTimer ==
                    ExperimentSettings.enPhaseTimer.DigitalIn ||
                    MultiwellSettings.DataSourceSettings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.Experiment]
                        .Enabled)
                {
                    AddLogfileEntry("Waiting for measurement stop trigger");
                }
            }
        }

        /// <summary>
        /// Turns analysis on and records the dose start time for the current plate region. A log
        /// line is written only when this dose's timing analyses in segments.
        /// </summary>
        protected void StartAnalysisPhase(int doseIndex, long timeStamp)
        {
            ApplicationControl.AnalyzeData = true;
            ApplicationControl.SetDoseStartTimeStamp(doseIndex, timeStamp, plateRegionHandler.CurrentPlateRegion);

            if (MultiwellSettings.ExperimentSettings.GetPhaseTimingForDoseIndex(doseIndex).AnalysisInTestPhase ==
                ExperimentSettings.enAnalysisInTestPhase.Segment)
            {
                string doseLabel = GetDilutionSeriesLabels()[doseIndex];

                if (doseLabel == DilutionSeries.ControlLabel)
                {
                    AddLogfileEntry("Starting analysis during control measurement");
                }
                else if (doseLabel == DilutionSeries.WashOutLabel)
                {
                    AddLogfileEntry("Starting analysis during wash out measurement");
                }
                else
                {
                    AddLogfileEntry("Starting analysis during " + doseLabel + " measurement");
                }
            }
        }

        /// <summary>
        /// Mirror of StartAnalysisPhase. It also stores the timestamp in lastAnalysisStopTimestamp
        /// before turning analysis off.
        /// </summary>
        private void StopAnalysisPhase(int doseIndex, long timeStamp)
        {
            lastAnalysisStopTimestamp = timeStamp;
            ApplicationControl.AnalyzeData = false;
            ApplicationControl.SetDoseStopTimeStamp(doseIndex, timeStamp, plateRegionHandler.CurrentPlateRegion);

            if (MultiwellSettings.ExperimentSettings.GetPhaseTimingForDoseIndex(doseIndex).AnalysisInTestPhase ==
                ExperimentSettings.enAnalysisInTestPhase.Segment)
            {
                string doseLabel = GetDilutionSeriesLabels()[doseIndex];

                if (doseLabel == DilutionSeries.ControlLabel)
                {
                    AddLogfileEntry("Finished analysis during control measurement");
                }
                else if (doseLabel == DilutionSeries.WashOutLabel)
                {
                    AddLogfileEntry("Finished analysis during wash out measurement");
                }
                else
                {
                    AddLogfileEntry("Finished analysis during " + doseLabel + " measurement");
                }
            }
        }

        /// <summary>
        /// Logs by dose label, then runs post-dose analysis over the wells of the current plate
        /// region only.
        /// </summary>
        private void StartPostDoseAnalysisPhase(int doseIndex, long timeStamp)
        {
            string doseLabel = GetDilutionSeriesLabels()[doseIndex];

            if (doseLabel == DilutionSeries.ControlLabel)
            {
                AddLogfileEntry("Performing analysis after control phase");
            }
            else if (doseLabel == DilutionSeries.WashOutLabel)
            {
                AddLogfileEntry("Performing analysis after wash out");
            }
            else
            {
                AddLogfileEntry("Performing analysis after " + doseLabel);
            }

            ApplicationControl.PerformPostDoseAnalysis(plateRegionHandler.CurrentPlateRegion.Wells, true);
        }

        /// <summary>
        /// Writes the PDF report when reporting is enabled, asking for a file name as needed and
        /// offering retry on failure. Afterwards a MultiwellControl always ends the experiment,
        /// whether the report was written, cancelled or disabled.
        /// </summary>
        public async Task GenerateReport()
        {
            AddLogfileEntry("Generating report");

            ReportSheetSettings settings = MultiwellSettings.ApplicationSettings.ReportSheetSettings;

            // With reporting disabled, the flag starts true and the loop below is skipped
            // entirely.
            bool reportGenerated = !settings.Enabled;

            // A chooser is shown first when the stored name is empty, has no directory part,
            // points to a missing directory, or names a file that already exists.
            bool askForFileName = string.IsNullOrEmpty(settings.FileName) ||
                                  string.IsNullOrEmpty(Path.GetDirectoryName(settings.FileName)) ||
                                  !Directory.Exists(Path.GetDirectoryName(settings.FileName)) ||
                                  File.Exists(settings.FileName);

            while (!reportGenerated)
            {
                if (askForFileName)
                {
                    var fileChoosingDialog = new SaveFileDialog();
                    // The checker is attached to FileOk with ".pdf" before the dialog is shown.
                    fileChoosingDialog.FileOk += SaveFileDialogExtensionChecker.CheckForExtension(".pdf");
                    fileChoosingDialog.Title = "Location of report file";
                    fileChoosingDialog.Filter = "PDF files (*.pdf)|*.pdf";
                    if (mainForm.ShowFileDialogModal(fileChoosingDialog) == DialogResult.OK)
                    {
                        // On OK with an empty name, the previous FileName is kept and the report
                        // attempt uses it.
                        if (!string.IsNullOrEmpty(fileChoosingDialog.FileName))
                        {
                            settings.FileName = fileChoosingDialog.FileName;
                        }
                    }
                    else
                    {
                        AddLogfileEntry("Report cancelled");
                        // Cancelling the chooser leaves the loop at once; the stop logic after the
                        // loop still runs.
                        break;
                    }

                    askForFileName = false;
                }

                // The loop repeats until the report succeeds, the chooser is cancelled, or Cancel
                // is chosen on the error box.
                var result = await ApplicationControl.GenerateReportAsync(settings.FileName, MultiwellSettings);
                reportGenerated = result.IsOK();

                if (!reportGenerated)
                {
                    string message;

                    // The message depends on whether the target file already exists. The report's
                    // own error text is appended after a blank line.
                    if (File.Exists(settings.FileName))
                    {
                        message = "Writing to " + settings.FileName +
                                  " failed! Please make sure that you have write access to the file and that it is not opened in another program.";
                    }
                    else
                    {
                        message = "Writing to " + settings.FileName +
                                  " failed! Please make sure that you have write access to the file location.";
                    }

                    message += Environment.NewLine + Environment.NewLine;
                    message += result.Message;

                    if (mainForm.ShowMessageBox(message, "Error", MessageBoxButtons.RetryCancel,
                            MessageBoxIcon.Error) == DialogResult.Retry)
                    {
                        // Retry asks for a file name again before the next attempt.
                        askForFileName = true;
                    }
                    else
                    {
                        reportGenerated = true;
                        AddLogfileEntry("Report cancelled");
                    }
                }
                else
                {
                    AddLogfileEntry("Report finished");
                }
            }

            // Discard is cleared and Experiment set to Stopping. A multiwell data source is then
            // stopped, and StopExperiment follows later from the acquisition Finished event. Any
            // other source runs StopExperiment immediately.
            if (this is MultiwellControl)
            {
                dataSource.Discard = false;
                SetTaskState(enTask.Experiment, enTaskState.Stopping);

                if (dataSource is IMultiwellDataSource)
                {
                    dataSource.Stop();
                }
                else
                {
                    AddLogfileEntry("Experiment stopped");
                    StopExperiment();
                }
            }
        }

        public enTaskState GetTaskState(enTask task)
        {
            return taskStateHandler.GetState(task);
        }

        protected void SetTaskState(enTask task, enTaskState state)
        {
            taskStateHandler.SetState(task, state);
        }

        /// <summary>
        /// Experiment changes also push the current phase and the active dose. Stimulate and
        /// StimulateLed pass the phase only while an experiment is active, and set their status
        /// text to Active for Running or Starting, Not active otherwise. Every other task passes
        /// only the state. EvtState is raised in all cases.
        /// </summary>
        private void OnTaskStateChanged(object sender, TaskStateHandler.TaskStateChangedEventArgs e)
        {
            if (e.Task == enTask.Experiment)
            {
                ExperimentControls.SetTaskState(e.Task, e.State, experimentStateHandler.CurrentExperimentPhase);
                ExperimentControls.SetActiveDose(currentDoseIndex);
            }
            else if (e.Task == enTask.Stimulate)
            {
                if (IsExperimentActive())
                {
                    ExperimentControls.SetTaskState(e.Task, e.State, experimentStateHandler.CurrentExperimentPhase);
                }
                else
                {
                    ExperimentControls.SetTaskState(e.Task, e.State);
                }

                if (e.State == enTaskState.Running || e.State == enTaskState.Starting)
                {
                    mainForm.SetStatusString(enStatusItem.Stimulation, "Stimulator: Active");
                }
                else
                {
                    mainForm.SetStatusString(enStatusItem.Stimulation, "Stimulator: Not active");
                }
            }
            else if (e.Task == enTask.StimulateLed)
            {
                if (IsExperimentActive())
                {
                    ExperimentControls.SetTaskState(e.Task, e.State, experimentStateHandler.CurrentExperimentPhase);
                }
                else
                {
                    ExperimentControls.SetTaskState(e.Task, e.State);
                }

                if (e.State == enTaskState.Running || e.State == enTaskState.Starting)
                {
                    mainForm.SetStatusString(enStatusItem.LedStimulation, "LED-Stimulator: Active");
                }
                else
                {
                    mainForm.SetStatusString(enStatusItem.LedStimulation, "LED-Stimulator: Not active");
                }
            }
            else
            {
                ExperimentControls.SetTaskState(e.Task, e.State);
            }

            SignalState();
        }

        /// <summary>
        /// Public so callers can push the current state to subscribers without a state change.
        /// </summary>
        public void SignalState()
        {
            EvtState?.Invoke(this, new StateEventArgs(taskStateHandler));
        }

        public bool IsExploreActive()
        {
            return taskStateHandler.IsExploreActive();
        }

        public bool IsExperimentActive()
        {
            return taskStateHandler.IsExperimentActive();
        }

        public bool IsStimulationActive()
        {
            return taskStateHandler.IsStimulationActive();
        }

        public bool IsLedStimulationActive()
        {
            return taskStateHandler.IsLedStimulationActive();
        }

        /// <summary>
        /// False when there is no connection object or the data source is not a multiwell source.
        /// </summary>
        public bool IsHeadstageLinked()
        {
            IMultiwellDataSource baseDataSource = velvaVia?.DataSource as IMultiwellDataSource;
            return baseDataSource != null && baseDataSource.IsLinked;
        }

        /// <summary>
        /// Called when the phase flow ends; the next experiment starts again at dose 0.
        /// </summary>
        protected void ResetExperimentFlowStatusFields()
        {
            experimentStateHandler.Reset();
            currentDoseIndex = 0;
        }

        /// <summary>
        /// Refreshes tick and conversion factor only while the plate still has the layout stored by
        /// the last ResetPlateInfo.
        /// </summary>
        protected void OnDataSourceSettingsEvtReset(object sender, DataSourceSettings.ResetEventArgs e)
        {
            if (applicationPlateLayoutSetting == PlateInfo.PlateLayout)
            {
                SetTickConversionFactorSignalExponent();
            }
        }

        /// <summary>
        /// Dispatches by device type. Connection events for other device types are ignored.
        /// </summary>
        private void OnVelvaViaEvtConnectionState(object sender, VelvaVia.VelvaVia.ConnectionStateEventArgs e)
        {
            if (e.ConnectionDevice == VelvaVia.VelvaVia.enDeviceType.MultiwellMEA)
            {
                HandleMultiwellMeaConnectionState(e);
            }
            else if (e.ConnectionDevice == VelvaVia.VelvaVia.enDeviceType.MultiwellLedStim)
            {
                HandleMultiwellLedStimConnectionState(e);
            }
            else if (e.ConnectionDevice == VelvaVia.VelvaVia.enDeviceType.MultiwellSysavik)
            {
                HandleMultiwellSysavikConnectionState(e);
            }
        }

        /// <summary>
        /// On full connection, the subclass hook runs, the status shows connected and the MEA
        /// headstage type is applied. Otherwise the hook for disconnection runs and the system,
        /// data source and recorder status strings are reset.
        /// </summary>
        private void HandleMultiwellMeaConnectionState(VelvaVia.VelvaVia.ConnectionStateEventArgs e)
        {
            if (e.AllComponentsConnected)
            {
                OnXpressConnect();
                mainForm.SetStatusString(enStatusItem.MultiwellSystem,
                    "Multiwell-MEA-System: Connected");
                ExperimentControls.ApplyHeadstageType(DataSourceSettings.enDataSource.MultiwellMEA,
                                         velvaVia.DataSource.Settings.AutomaticHeadstageBoot);
            }
            else
            {
                OnXpressDisconnect();
                mainForm.SetStatusString(enStatusItem.MultiwellSystem,
                    "Multiwell-MEA-System: Not connected");
                mainForm.SetStatusString(enStatusItem.DataSource, "Data Source: Not active");
                mainForm.SetStatusString(enStatusItem.Recorder, "Recorder: Not active");
            }
        }

        /// <summary>
        /// Like the MEA path, but with Sysavik status text. It also reports headstage power: the
        /// live state when connected through a multiwell source, false on disconnect.
        /// </summary>
        private void HandleMultiwellSysavikConnectionState(VelvaVia.VelvaVia.ConnectionStateEventArgs e)
        {
            if (e.AllComponentsConnected)
            {
                OnXpressConnect();
                mainForm.SetStatusString(enStatusItem.MultiwellSystem,
                    "Incub8-System: Connected");
                ExperimentControls.ApplyHeadstageType(DataSourceSettings.enDataSource.MultiwellSysavik,
                                         velvaVia.DataSource.Settings.AutomaticHeadstageBoot);
                IMultiwellDataSource baseDataSource = dataSource as IMultiwellDataSource;
                if (baseDataSource != null)
                {
                    ExperimentControls.SetHeadstagePowered(baseDataSource.IsPowered);
                }
            }
            else
            {
                OnXpressDisconnect();
                mainForm.SetStatusString(enStatusItem.MultiwellSystem,
                    "Incub8-System: Not connected");
                mainForm.SetStatusString(enStatusItem.DataSource, "Data Source: Not active");
                mainForm.SetStatusString(enStatusItem.Recorder, "Recorder: Not active");
                ExperimentControls.SetHeadstagePowered(false);
            }
        }

        /// <summary>
        /// Only forwards to the LED hooks, which are empty in this class.
        /// </summary>
        private void HandleMultiwellLedStimConnectionState(VelvaVia.VelvaVia.ConnectionStateEventArgs e)
        {
            if (e.AllComponentsConnected)
            {
                OnLedStimConnect();
            }
            else
            {
                OnLedStimDisconnect();
            }
        }
        
        /// <summary>
        /// Dispatches arrival and removal by device type. Sysavik events also pass the SCU serial,
        /// Sysavik serial and connector index.
        /// </summary>
        private void OnVelvaViaDeviceArrivalRemoval(object sender, VelvaVia.VelvaVia.ArrivalRemovalEventArgs e)
        {
            if (e.Device == VelvaVia.VelvaVia.enDeviceType.MultiwellMEA)
            {
                HandleMultiwellMeaArrivalRemoval(e.ArrivalRemovalState, e.DeviceSerial);
            }
            else if (e.Device == VelvaVia.VelvaVia.enDeviceType.MultiwellLedStim)
            {
                HandleMultiwellLedStimArrivalRemoval(e.ArrivalRemovalState, e.DeviceSerial);
            }
            else if (e.Device == VelvaVia.VelvaVia.enDeviceType.MultiwellSysavik)
            {
                HandleMultiwellSysavikArrivalRemoval(e.ArrivalRemovalState, e.DeviceSerial, e.ScuSerial,
                    e.SysavikSerial,
                    e.SysavikConnectorIndex);
            }
        }

        /// <summary>
        /// Default accepts every device. Subclasses can override it to restrict auto-connect.
        /// </summary>
        protected virtual bool IsPreferredDeviceConnection(InfoHeadstage serial)
        {
            return true;
        }

        /// <summary>
        /// MultiwellControl only. Arrivals are ignored until the main form reports an initialized
        /// experiment. A removal of the selected device disconnects, disables the settings entry
        /// points and dialogs, and closes the USB warning.
        /// </summary>
        private void HandleMultiwellMeaArrivalRemoval(VelvaVia.VelvaVia.enDeviceArrivalRemoval state, string serial)
        {
            if (this is MultiwellControl)
            {
                if (state == VelvaVia.VelvaVia.enDeviceArrivalRemoval.DeviceArrived ||
                    state == VelvaVia.VelvaVia.enDeviceArrivalRemoval.SelectedDeviceArrived)
                {
                    if (!mainForm.IsExperimentInitialized)
                    {
                        return;
                    }

                    // Connects only when the MEA list has a non-null first entry, the device is
                    // preferred and no connection exists yet.
                    if (velvaVia.AvailableMultiwellDevices.Count > 0 &&
                        velvaVia.AvailableMultiwellDevices.First() != null &&
                        IsPreferredDeviceConnection(new InfoHeadstage(serial)) &&
                        !velvaVia.IsConnected)
                    {
                        ConnectToMultiwellMeaDevice(new InfoHeadstage(serial));
                    }
                }
                else if (state == VelvaVia.VelvaVia.enDeviceArrivalRemoval.SelectedDeviceRemoved)
                {
                    velvaVia.Disconnect(false);

                    mainForm.EnableSettingsIcons(false);
                    SettingsControls.Enable(false);

                    if (DataSourceSettingsDlg.IsShowing)
                    {
                        dataSourceSettingsDlg.EnableControls(false, false);
                    }

                    stimulatorSettingsDlg?.EnableControls(false);

                    mainForm.CloseUsbWarningDialog();
                }
            }
        }
        
        private void HandleMultiwellSysavikArrivalRemoval(VelvaVia.VelvaVia.enDeviceArrivalRemoval state, string serial,
            string scuSerial, string sysavikSerial, int sysavikConnectorIndex)
        {
            if (this is MultiwellControl)
            {
                // The sysavik path reacts only to Init, not to a plain DeviceArrival.
                if (state == VelvaVia.VelvaVia.enDeviceArrivalRemoval.SelectedDeviceArrived)
                {
                    if (!mainForm.IsExperimentInitialized)
                    {
                        return;
                    }

                    // Unlike the MEA path, this does not check IsConnected before connecting.
                    if (velvaVia.AvailableSysavikDevices.Count > 0 &&
                        velvaVia.AvailableSysavikDevices.First() != null &&
                        IsPreferredDeviceConnection(new InfoHeadstage(serial, scuSerial, sysavikSerial,
                            sysavikConnectorIndex)))
                    {
                        ConnectToMultiwellSysavikDevice(new InfoHeadstage(serial, scuSerial, sysavikSerial,
                            sysavikConnectorIndex));

                        // With a Sysavik serial, the plate layout is read in the background and
                        // the clamp state then drives OnPlateEjected for Open or OnPlateInserted
                        // for Closed. Other states call neither hook.
                        if (!string.IsNullOrEmpty(sysavikSerial))
                        {
                            PlateHandler.enClampState clampState = velvaVia.PlateHandler.GetClampState();

                            clampState = ReadIncub8PlateLayout(true) ?? clampState;

                            if (clampState == PlateHandler.enClampState.Open)
                            {
                                OnPlateEjected();
                            }
                            else if (clampState == PlateHandler.enClampState.Closed)
                            {
                                OnPlateInserted();
                            }
                        }
                    }
                }
                else if (state == VelvaVia.VelvaVia.enDeviceArrivalRemoval.SelectedDeviceRemoved)
                {
                    velvaVia.Disconnect(false);

                    mainForm.EnableSettingsIcons(false);
                    SettingsControls.Enable(false);

                    if (DataSourceSettingsDlg.IsShowing)
                    {
                        dataSourceSettingsDlg.EnableControls(false, false);
                    }

                    stimulatorSettingsDlg?.EnableControls(false);

                    mainForm.CloseUsbWarningDialog();
                }
            }
        }

        /// <summary>
        /// Passes one of two flag pairs to ReadPlateLayout depending on inBackground, then returns
        /// the plate handler's clamp state as a nullable value.
        /// </summary>
        protected PlateHandler.enClampState? ReadIncub8PlateLayout(bool inBackground)
        {
            if (inBackground)
            {
                velvaVia.PlateHandler.ReadPlateLayout(false, true);
            }
            else
            {
                velvaVia.PlateHandler.ReadPlateLayout(true, false);
            }

            return velvaVia.PlateHandler.GetClampState();
        }

        /// <summary>
        /// Default accepts every LED stimulator; overrides can restrict which serial is used.
        /// </summary>
        protected virtual bool IsPreferredLedStimConnection(string serial)
        {
            return true;
        }

        /// <summary>
        /// Acts only when the definition asks for LED or both kinds of stimulation, and only in a
        /// MultiwellControl with a preferred serial. Arrival connects and shows the LED items.
        /// Removal disconnects, closes and disposes any open LED dialog, and hides the items.
        /// </summary>
        private void HandleMultiwellLedStimArrivalRemoval(VelvaVia.VelvaVia.enDeviceArrivalRemoval state, string serial)
        {
            if (MultiwellSettings.ExperimentDefinition.Stimulation == ExperimentDefinitionSettings.enStimulation.LED ||
                MultiwellSettings.ExperimentDefinition.Stimulation == ExperimentDefinitionSettings.enStimulation.Both)
            {
                if (state == VelvaVia.VelvaVia.enDeviceArrivalRemoval.DeviceArrived || 
                    state == VelvaVia.VelvaVia.enDeviceArrivalRemoval.SelectedDeviceArrived)
                {
                    if (this is MultiwellControl && IsPreferredLedStimConnection(serial))
                    {
                        ConnectToLedStimDevice(serial);
                        SettingsControls.ShowLedStimItems(true);
                        ExperimentControls.SetLedStimulatorConnected(true);

                        mainForm.UpdateLedItemsVisibility();
                    }
                }
                else if (state == VelvaVia.VelvaVia.enDeviceArrivalRemoval.SelectedDeviceRemoved)
                {
                    if (this is MultiwellControl && IsPreferredLedStimConnection(serial))
                    {
                        velvaVia.DisconnectLedStimulator();

                        ledStimulatorSettingsDlg?.Close();
                        ledStimulatorSettingsDlg?.Dispose();

                        SettingsControls.ShowLedStimItems(false);
                        ExperimentControls.SetLedStimulatorConnected(false);

                        mainForm.UpdateLedItemsVisibility();
                    }
                }
            }
        }

        /// <summary>
        /// The two checks are independent, so a non-Intel controller at a lower speed shows both
        /// warnings.
        /// </summary>
        private void OnVelvaViaUsbInfo(object sender, VelvaVia.VelvaVia.UsbInfoEventArgs e)
        {
            if (e.UsbVendorEnum != VelvaVia.VelvaVia.UsbInfoEventArgs.enUsbVendorId.Intel)
            {
                mainForm.ShowUsbVendorWarningDialog(e.UsbVendorName);
            }

            if (e.UsbSpeed != VelvaVia.VelvaVia.UsbInfoEventArgs.enUsbSpeed.SuperSpeed)
            {
                mainForm.ShowUsbSpeedWarningDialog(e.UsbSpeedName);
            }
        }

        /// <summary>
        /// Routes by the headstage info's Sysavik flag. Both targets are empty here and are
        /// overridden by subclasses.
        /// </summary>
        public void ConnectToHeadstage(InfoHeadstage hsInfo)
        {
            if (hsInfo.IsSysavik)
            {
                ConnectToMultiwellSysavikDevice(hsInfo);
            }
            else
            {
                ConnectToMultiwellMeaDevice(hsInfo);
            }
        }

        protected virtual void ConnectToMultiwellMeaDevice(InfoHeadstage hsInfo)
        {
        }
        
        protected virtual void ConnectToMultiwellSysavikDevice(InfoHeadstage hsInfo)
        {
        }

        public virtual void ConnectToLedStimDevice(String serial)
        {
        }

        protected virtual void OnXpressConnect()
        {
        }

        protected virtual void OnXpressDisconnect()
        {
        }

        protected virtual void OnLedStimConnect()
        {
        }

        protected virtual void OnLedStimDisconnect()
        {
        }

        /// <summary>
        /// Start moves a Starting explore or experiment into its running entry point; explore is
        /// checked first. A WaitingForTrigger experiment only logs, and the start trigger handler
        /// starts it later. Finished moves a Stopping explore or experiment into its stop method.
        /// </summary>
        protected virtual void OnDataSourceEvtAcquisitionState(object sender, DataSource.AcquisitionStateEventArgs e)
        {
            if (e.State == DataSource.enAcquisitionState.Start)
            {
                if (GetTaskState(enTask.Explore) == enTaskState.Starting)
                {
                    AddLogfileEntry("Data Acquisition started");
                    StartExplore();
                }
                else if (GetTaskState(enTask.Experiment) == enTaskState.Starting)
                {
                    AddLogfileEntry("Experiment started");
                    StartExperiment();
                }
                else if (GetTaskState(enTask.Experiment) == enTaskState.WaitingForTrigger)
                {
                    AddLogfileEntry("Waiting for experiment start trigger");
                }
            }
            else if (e.State == DataSource.enAcquisitionState.Finished)
            {
                if (GetTaskState(enTask.Explore) == enTaskState.Stopping)
                {
                    AddLogfileEntry("Data Acquisition stopped");
                    StopExplore();
                }
                else if (GetTaskState(enTask.Experiment) == enTaskState.Stopping)
                {
                    AddLogfileEntry("Experiment stopped");
                    StopExperiment();
                }
            }

            ExperimentControls.SetDataSourceConnected(!dataSourceHasError);
        }
        
        /// <summary>
        /// Focus on an unknown well is ignored, so currentWellID keeps its previous value.
        /// </summary>
        private void OnMultiWellPanelEvtWellFocused(object sender, WellPanel.WellClickedEventArgs e)
        {
            if (!PlateInfo.Wells.ContainsKey(e.WellID))
            {
                return;
            }

            currentWellID = e.WellID;

            ApplicationControl.SetCurrentWell(currentWellID);
        }

        /// <summary>
        /// Ignored while exploring or running an experiment. Activating a well adds its recording
        /// electrodes to the electrode selection, and deactivating removes them. The analysis
        /// streams are then reconnected and the displays reset.
        /// </summary>
        private void OnMultiWellPanelEvtWellActiveStateChanged(object sender, WellPanel.WellActiveStateChangedEventArgs e)
        {
            if (IsExploreActive() || IsExperimentActive())
            {
                return;
            }

            if (e.IsActive)
            {
                List<int> selectedElectrodes = 
                    dataSource.Settings.OutputStreamElectrodeData.Entities.GetIDs();
                foreach (InfoElectrode electrode in PlateInfo.Wells[e.WellID].RecordingElectrodes)
                {
                    selectedElectrodes.Add(electrode.ChannelID);
                }
                dataSource.Settings.SetSelectedElectrodes(selectedElectrodes);
            }
            else
            {
                List<int> selectedElectrodes = 
                    dataSource.Settings.OutputStreamElectrodeData.Entities.GetIDs();
                foreach (InfoElectrode electrode in PlateInfo.Wells[e.WellID].RecordingElectrodes)
                {
                    selectedElectrodes.Remove(electrode.ChannelID);
                }
                dataSource.Settings.SetSelectedElectrodes(selectedElectrodes);
            }
            
            ApplicationControl.ReconnectStreams();
            ApplicationControl.ResetDisplays();
        }

        /// <summary>
        /// Both events rescale the activity-map creator, one to the display's preferred length and
        /// the other to the reported side length.
        /// </summary>
        private void OnMultiWellPanelEvtReset(object sender, EventArgs e)
        {
            ApplicationControl.RescaleMultiwellMapCreator(MultiwellOverviewDisplay.GetPreferredActivityMapLength());
        }

        private void OnMultiWellPanelEvtActivityMapSize(object sender, BitmapMultiwellSelection.ActivityMapSizeEventArgs obj)
        {
            ApplicationControl.RescaleMultiwellMapCreator(obj.ActivityMapSideLength);
        }

        private void OnMultiwellOverviewDisplayParameterChanged(object sender,
            MultiwellOverviewDisplay.ParameterEventArgs obj)
        {
            ApplicationControl.SetCurrentOverviewDisplayParameter(obj.Parameter);
        }
        
        /// <summary>
        /// Panel items without a case here are ignored.
        /// </summary>
        private void OnSettingsControlEvtItemClicked(object sender, PanelItemActivateEventArgs e)
        {
            switch (e.ControlItem)
            {
                case enPanelControlItem.Analyzer:
                    SettingsAnalyzerClick();
                    break;
                case enPanelControlItem.Compounds:
                    SettingsCompoundsClick();
                    break;
                case enPanelControlItem.ExperimentalFlow:
                    SettingsExperimentalFlowClick();
                    break;
                case enPanelControlItem.DataSource:
                    SettingsDataSourceClick();
                    break;
                case enPanelControlItem.LabBook:
                    SettingsLabBookClick();
                    break;
                case enPanelControlItem.Recorder:
                    SettingsRecorderClick();
                    break;
                case enPanelControlItem.Stimulator:
                    SettingsStimulatorClick();
                    break;
                case enPanelControlItem.Report:
                    SettingsReportSheetClick();
                    break;
                case enPanelControlItem.LightStimulator:
                    SettingsLedStimulatorClick();
                    break;
            }
        }

        public void SettingsAnalyzerClick()
        {
            ApplicationControl.DisplayAnalyzerSettingsDlg(MultiwellSettings.ExperimentDefinition);
        }

        /// <summary>
        /// Editing is allowed only when no experiment or explore runs, no replay is active and
        /// pipetting is not done by robot. After the modal dialog closes, analysis and controls are
        /// refreshed only if editing was allowed and the plate layout is defined.
        /// </summary>
        public void SettingsCompoundsClick()
        {
            using (var dlg = new CompoundConfigDlg(velvaVia.PlateHandler.Plate, MultiwellSettings))
            {
                bool enabled = !IsExperimentActive() && !IsExploreActive() && !IsReplayMode() && !UsesLiquidHandler();
                dlg.EnableControls(enabled, enabled);
                dlg.EvtSettingModified += OnSettingModified;
                dlg.ShowDialog();

                if (enabled && PlateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined)
                {
                    UpdateForNewCompoundSettings();
                }
            }
        }
        
        /// <summary>
        /// Labels go to the experiment controls and series go to the analysis control per
        /// InternalCompoundID, with the compound list assigned again after the loop.
        /// </summary>
        protected void UpdateForNewCompoundSettings()
        {
            ApplicationControl.Compounds = MultiwellSettings.ExperimentSettings.Compounds;
            ExperimentControls.SetDilutionSeries(GetDilutionSeriesLabels());

            foreach (Compound compound in MultiwellSettings.ExperimentSettings.Compounds)
            {
                ApplicationControl.SetDilutionSeries(compound.InternalCompoundID, compound.DilutionSeries);
            }

            ApplicationControl.Compounds = MultiwellSettings.ExperimentSettings.Compounds;
        }

        /// <summary>
        /// Labels come from the configurator using the experiment's dose alias. The phase callbacks
        /// index into this list by dose index.
        /// </summary>
        protected List<string> GetDilutionSeriesLabels()
        {
            ExperimentAlias aliases = ExperimentAliasGenerator.GetExperimentAliases(MultiwellSettings.ExperimentDefinition.Experiment);
            return configurator.GetDilutionSeriesLabels(aliases.Dose);
        }

        /// <summary>
        /// Opens the timing dialog, which is read-only during an experiment or replay. On OK with a
        /// common timing, pause and stimulator phases are set from the trigger source and dosing
        /// protocol, then the new definition goes to the experiment controls and any open
        /// stimulator dialog.
        /// </summary>
        public void SettingsExperimentalFlowClick(bool showInScreenCenter = false)
        {
            using (var dlg = new ExperimentTimingConfigDlg(MultiwellSettings.ExperimentSettings,
                       MultiwellSettings.DataSourceSettings.DigitalInSettings,
                       MultiwellSettings.DataSourceSettings.AutomaticHeadstageBoot,
                       IsReplayMode(),
                       IsMultiplex(),
                       IsDigitalOutEnabled()))
            {
                if (showInScreenCenter)
                {
                    dlg.StartPosition = FormStartPosition.CenterScreen;
                }

                dlg.EnableControls(!IsExperimentActive() && !IsReplayMode());
                dlg.ApplyExperimentDefinition(MultiwellSettings.ExperimentDefinition,
                    MultiwellSettings.DataSourceSettings.AutomaticHeadstageBoot);
                dlg.EvtSettingModified += OnSettingModified;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Digital-in recording trigger: pause on with duration -1, stimulator in
                    // Protocol mode, and the Undefined and Pipet stimulator phases disabled.
                    // Dosing None: pause on, and a -1 duration becomes 0. Otherwise: pause off
                    // with duration 0.
                    if (MultiwellSettings.ExperimentSettings.HasCommonPhaseTiming)
                    {
                        if (MultiwellSettings.DataSourceSettings.DigitalInSettings.RecordingTriggerSource ==
                            DigitalInSettings.enRecordingTriggerSource.DigitalIn)
                        {
                            MultiwellSettings.ExperimentSettings.CommonPhaseTiming.HasPausePhase = true;
                            MultiwellSettings.ExperimentSettings.CommonPhaseTiming.PauseDuration = -1;
                            MultiwellSettings.ApplicationSettings.StimulatorSettings.Timing.StartStopMode =
                                StimulatorTiming.enStimulatorStartStopMode.Protocol;
                            StimulatorPhaseTiming warmUpTiming;
                            if (MultiwellSettings.ApplicationSettings.StimulatorSettings.Timing.PhaseTiming.TryGetValue(
                                    StimulatorTiming.enStimulatorExperimentPhase.Undefined, out warmUpTiming))
                            {
                                warmUpTiming.Enabled = false;
                            }
                            StimulatorPhaseTiming pipetTiming;
                            if (MultiwellSettings.ApplicationSettings.StimulatorSettings.Timing.PhaseTiming.TryGetValue(
                                    StimulatorTiming.enStimulatorExperimentPhase.Pipet, out pipetTiming))
                            {
                                pipetTiming.Enabled = false;
                            }
                        }
                        else if (MultiwellSettings.ExperimentDefinition.DosingProtocol ==
                                 ExperimentDefinitionSettings.enDosingProtocol.None)
                        {
                            MultiwellSettings.ExperimentSettings.CommonPhaseTiming.HasPausePhase = true;
                            if (MultiwellSettings.ExperimentSettings.CommonPhaseTiming.PauseDuration == -1)
                            {
                                MultiwellSettings.ExperimentSettings.CommonPhaseTiming.PauseDuration = 0;
                            }
                        }
                        else
                        {
                            MultiwellSettings.ExperimentSettings.CommonPhaseTiming.HasPausePhase = false;
                            MultiwellSettings.ExperimentSettings.CommonPhaseTiming.PauseDuration = 0;
                        }
                    }

                    ExperimentControls.ApplyExperimentDefinition(MultiwellSettings.ExperimentDefinition,
                        MultiwellSettings.ExperimentSettings);

                    if (stimulatorSettingsDlg != null && StimulatorSettingsDlg.IsShowing)
                    {
                        stimulatorSettingsDlg.UpdateStimulatorTimingDlg();
                    }
                }
            }
        }

        /// <summary>
        /// False when there is no plate.
        /// </summary>
        protected bool IsMultiplex()
        {
            return PlateInfo?.IsMultiplexPlate() ?? false;
        }

        /// <summary>
        /// True if any digital output source is enabled, not only the Experiment one.
        /// </summary>
        private bool IsDigitalOutEnabled()
        {
            return MultiwellSettings.DataSourceSettings.DigitalOutSettings.DigitalOutInfos.Values.Any(i => i.Enabled);
        }

        /// <summary>
        /// Labels are regenerated for all compounds, while only the changed compound's series is
        /// sent to the analysis control.
        /// </summary>
        private void OnNewDilutionSeries(object sender, ExperimentSettings.DilutionSeriesEventArgs e)
        {
            ExperimentControls.SetDilutionSeries(GetDilutionSeriesLabels());
            ApplicationControl.SetDilutionSeries(e.CompoundID, e.DilutionSeries);
        }

        /// <summary>
        /// Example: index 0 gives ControlLabel and index 2 gives "Dose 2", the same "Dose n" form
        /// CreateDoseEvents uses as keys for non-control entries.
        /// </summary>
        protected string GetCurrentDoseLabelForEvent()
        {
            if (currentDoseIndex == 0)
            {
                return DilutionSeries.ControlLabel;
            }

            return "Dose " + currentDoseIndex;
        }
        
        /// <summary>
        /// Opens a non-modal data source dialog unless one is already showing. A replay source or a
        /// linked headstage counts as linked. Full controls need no experiment, explore or replay;
        /// settings controls stay editable during explore. The previous dialog is unsubscribed and
        /// disposed before the new one is created.
        /// </summary>
        public void SettingsDataSourceClick()
        {
            if (!DataSourceSettingsDlg.IsShowing)
            {
                bool mwHsLinked = velvaVia.DataSource is FileReplayerDataSource
                                  || ((velvaVia.DataSource as IMultiwellDataSource)?.IsLinked ?? false);

                bool enabled = mwHsLinked && !IsExperimentActive() && !IsExploreActive() && !IsReplayMode();
                bool settingsEnabled = mwHsLinked && !IsExperimentActive() && !IsReplayMode();

                // Filter settings are read back from the hardware only when linked, before the
                // dialog is built from the settings.
                if (mwHsLinked)
                {
                    dataSource.ReadOutFilterSettings();
                }

                if (dataSourceSettingsDlg != null)
                {
                    dataSourceSettingsDlg.EvtSettingModified -= OnDataSourceSettingModified;
                    dataSourceSettingsDlg.EvtFilterChanged -= OnFilterChanged;
                    dataSourceSettingsDlg.EvtMakeFilterPermanent -= OnMakeFilterPermanent;
                    dataSourceSettingsDlg.EvtMakePowerStateAtStartupPermanent -=
                        OnMakePowerStateAtStartupPermanent;
                    dataSourceSettingsDlg.Dispose();
                }

                dataSourceSettingsDlg = new DataSourceSettingsDlg(dataSource.Settings, mwHsLinked,
                    dataSource.PowerStateAtStartup);
                dataSourceSettingsDlg.EvtSettingModified += OnDataSourceSettingModified;
                dataSourceSettingsDlg.EvtFilterChanged += OnFilterChanged;
                dataSourceSettingsDlg.EvtMakeFilterPermanent += OnMakeFilterPermanent;
                dataSourceSettingsDlg.EvtMakePowerStateAtStartupPermanent += OnMakePowerStateAtStartupPermanent;
                dataSourceSettingsDlg.EnableControls(enabled, settingsEnabled);
                dataSourceSettingsDlg.Show();
            }
        }

        /// <summary>
        /// Ignored during an experiment. With automatic headstage boot, the headstage is powered
        /// before the change and powered down afterwards, unless explore is running.
        /// </summary>
        private void OnMakePowerStateAtStartupPermanent(object sender, bool powerStateAtStartup)
        {
            if (IsExperimentActive())
            {
                return;
            }

            IMultiwellDataSource baseDataSource = dataSource as IMultiwellDataSource;
            if (baseDataSource != null)
            {
                if (MultiwellSettings.DataSourceSettings.AutomaticHeadstageBoot)
                {
                    baseDataSource.PowerHeadstageAndWaitIfNecessary();
                }

                baseDataSource.PowerStateAtStartup = powerStateAtStartup;

                if (MultiwellSettings.DataSourceSettings.AutomaticHeadstageBoot && !IsExploreActive())
                {
                    baseDataSource.PowerDownHeadstage();
                }
            }
        }

        /// <summary>
        /// Outside experiment, explore and replay, a multiwell source refreshes tick and conversion
        /// factor. A MultiwellControl also sends the plate movement offset, adding the extra offset
        /// for robot pipetting; both sums are cast to int. The change is always marked as a
        /// settings modification.
        /// </summary>
        private void OnDataSourceSettingModified(object sender, EventArgs e)
        {
            if (!(IsExperimentActive() || IsExploreActive() || IsReplayMode()) && 
                dataSource is IMultiwellDataSource)
            {
                SetTickConversionFactorSignalExponent();

                if (this is MultiwellControl)
                {
                    if (MultiwellSettings.ExperimentDefinition.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot)
                    {
                        velvaVia.PlateHandler.SetPlateMovementOffset(
                            (int) (MultiwellSettings.DataSourceSettings.PlateMovementOffset +
                                   MultiwellSettings.DataSourceSettings.MEAXpressPlateMovementOffset));
                    }
                    else
                    {
                        velvaVia.PlateHandler.SetPlateMovementOffset(
                            (int) (MultiwellSettings.DataSourceSettings.PlateMovementOffset));
                    }
                }
            }

            OnSettingModified(sender, e);
        }

        /// <summary>
        /// Same power bracket as the startup power handler. Only the band named in the event is
        /// made permanent, and any other band does nothing.
        /// </summary>
        private void OnMakeFilterPermanent(object sender, DataSourceConfigDlg.FilterPermanentEventArgs e)
        {
            if (IsExperimentActive())
            {
                return;
            }

            IMultiwellDataSource baseDataSource = dataSource as IMultiwellDataSource;
            if (baseDataSource != null)
            {
                if (MultiwellSettings.DataSourceSettings.AutomaticHeadstageBoot)
                {
                    baseDataSource.PowerHeadstageAndWaitIfNecessary();
                }

                if (e.FilterBand == FilterSummary.enFilterBand.Highpass)
                {
                    baseDataSource.MakeHighpassFilterPermanent();
                }
                else if (e.FilterBand == FilterSummary.enFilterBand.Lowpass)
                {
                    baseDataSource.MakeLowpassFilterPermanent();
                }

                if (MultiwellSettings.DataSourceSettings.AutomaticHeadstageBoot && !IsExploreActive())
                {
                    baseDataSource.PowerDownHeadstage();
                }
            }
        }

        /// <summary>
        /// Only multiwell sources receive filter changes; other sources ignore them.
        /// </summary>
        protected virtual void OnFilterChanged(object sender, DataSourceConfigDlg.FilterChangedEventArgs e)
        {
            IMultiwellDataSource baseDataSource = dataSource as IMultiwellDataSource;
            if (baseDataSource != null)
            {
                baseDataSource.SetFilter(e.Highpass, e.Lowpass);
            }
        }

        /// <summary>
        /// The lab book is editable only outside an experiment. After an editable session, the
        /// recorder file name is rebuilt from the lab-book fields.
        /// </summary>
        public void SettingsLabBookClick()
        {
            if (!LabBookConfigDlg.IsShowing)
            {
                bool enabled = !IsExperimentActive();

                ShowLabBookDialog(enabled, false);
                
                if (enabled)
                {
                    UpdateRecorderFileName();
                }
            }
        }

        /// <summary>
        /// Modal. Plate ID edits go straight to the overview display through its handler.
        /// </summary>
        protected virtual void ShowLabBookDialog(bool enabled, bool centerDialog)
        {
            using (var dlg = new LabBookConfigDlg(LabBook,
                       mainForm.DisableScanner,
                       centerDialog))
            {
                dlg.EnableControls(enabled, dataSource.Settings.SelectedDataSource, true);
                dlg.EvtSettingModified += OnSettingModified;
                dlg.EvtPlateIdModified += MultiwellOverviewDisplay.OnPlateIdChanged;
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Modal and read-only during an experiment. After an editable session, the file name and
        /// the cutout flag are resynced.
        /// </summary>
        public void SettingsRecorderClick()
        {
            if (!RecorderSettingsDlg.IsShowing)
            {
                bool enabled = !IsExperimentActive();

                using (var dlg = new RecorderSettingsDlg(rawDataFileRecorder.Settings, application,
                           PlateInfo?.IsMultiplexPlate() ?? false,
                           MultiwellSettings.ExperimentDefinition.Recording ==
                               ExperimentDefinitionSettings.enRecording.MultiFile))
                {
                    dlg.EnableControls(enabled);
                    dlg.EvtSettingModified += OnSettingModified;
                    dlg.ShowDialog();
                }

                if (enabled)
                {
                    UpdateRecorderFileName();
                }
            }
        }

        /// <summary>
        /// Modal. It edits the live digital in and out settings and is read-only during an
        /// experiment.
        /// </summary>
        public void SettingsDigInDigOutClick()
        {
            if (!DigInDigOutSettingsDlg.IsShowing)
            {
                bool enabled = !IsExperimentActive();
                using (var dlg = new DigInDigOutSettingsDlg(
                           MultiwellSettings.DataSourceSettings.DigitalOutSettings,
                           MultiwellSettings.DataSourceSettings.DigitalInSettings))
                {
                    dlg.EnableControls(enabled);
                    dlg.EvtSettingModified += OnSettingModified;
                    dlg.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Builds the file-name core from the chosen lab-book field, using a placeholder for null
        /// values. Example: StudyID "S1" with a null ExperimentID gives "S1_undefinedExperimentID".
        /// Other modes leave the core unchanged. The cutout flag and the main form's save path are
        /// updated either way.
        /// </summary>
        protected void UpdateRecorderFileName()
        {
            switch (rawDataFileRecorder.Settings.AutoFileNameCore)
            {
                case RecorderSettings.enAutoFileNameCore.CellLine:
                    rawDataFileRecorder.Settings.FileNameCore = LabBook.CellLineName ?? "undefinedCellLine";
                    break;
                case RecorderSettings.enAutoFileNameCore.ExperimentID:
                    rawDataFileRecorder.Settings.FileNameCore = LabBook.ExperimentID ?? "undefinedExperimentID";
                    break;
                case RecorderSettings.enAutoFileNameCore.StudyID:
                    rawDataFileRecorder.Settings.FileNameCore = LabBook.StudyID ?? "undefinedStudyID";
                    break;
                case RecorderSettings.enAutoFileNameCore.StudyIDExperimentID:
                    rawDataFileRecorder.Settings.FileNameCore = LabBook.StudyID ?? "undefinedStudyID";
                    rawDataFileRecorder.Settings.FileNameCore += "_";
                    rawDataFileRecorder.Settings.FileNameCore += (LabBook.ExperimentID ?? "undefinedExperimentID");
                    break;
            }

            cutoutRecorder.Settings.RecordCutouts = rawDataFileRecorder.Settings.RecordCutouts;

            mainForm.SetSavePath(rawDataFileRecorder.Settings.Path);
        }

        /// <summary>
        /// Creates a new non-modal stimulator dialog whenever none is showing, always with controls
        /// disabled. If one is showing, it is brought to front instead.
        /// </summary>
        public virtual void SettingsStimulatorClick()
        {
            if (!StimulatorSettingsDlg.IsShowing)
            {
                stimulatorSettingsDlg = new StimulatorSettingsDlg(MultiwellSettings.ApplicationSettings.StimulatorSettings,
                    PlateInfo,
                    MultiwellSettings.ExperimentSettings.Compounds,
                    application,
                    StimulatorConfigurator.GetStimulatorInfo(velvaVia.Stimulator),
                    MultiwellSettings.ExperimentSettings);
                stimulatorSettingsDlg.EnableControls(false);
                stimulatorSettingsDlg.Show();
            }
            else
            {
                stimulatorSettingsDlg.BringToFront();
            }
        }

        /// <summary>
        /// Fills in the LED stimulator definition from its own stimulator when none exists, then
        /// opens a non-modal dialog with controls and auto-sync disabled. If one is showing, it is
        /// brought to front.
        /// </summary>
        public virtual void SettingsLedStimulatorClick(bool standalone = false)
        {
            if (!LedStimulatorConfigDlg.IsShowing)
            {
                if (!MultiwellSettings.ApplicationSettings.LedStimulatorSettings.HasDefinition())
                {
                    MultiwellSettings.ApplicationSettings.LedStimulatorSettings.Initialize(
                        MultiwellSettings.ApplicationSettings.LedStimulatorSettings.LedStimulator);
                }

                ledStimulatorSettingsDlg = new LedStimulatorConfigDlg(MultiwellSettings.ApplicationSettings.LedStimulatorSettings, 
                    MultiwellSettings.ExperimentSettings.Compounds,
                    MultiwellSettings.ApplicationSettings.LedStimulatorSettings.LedStimulator,
                    standalone);
                ledStimulatorSettingsDlg.EnableControls(false);
                ledStimulatorSettingsDlg.EnableAutoSyncControls(false);
                ledStimulatorSettingsDlg.Show();
            }
            else
            {
                ledStimulatorSettingsDlg.BringToFront();
            }
        }

        /// <summary>
        /// Modal and always editable, even during an experiment.
        /// </summary>
        public void SettingsReportSheetClick()
        {
            if (!ReportSheetSettingsDlg.IsShowing)
            {
                using (var dlg = new ReportSheetSettingsDlg(MultiwellSettings.ApplicationSettings.ReportSheetSettings, MultiwellSettings.Application, false))
                {
                    dlg.EnableControls(true);
                    dlg.EvtSettingModified += OnSettingModified;
                    dlg.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Any dialog edit marks settings as changed. CheckIfSettingsModified uses this flag, and
        /// LoadDefaultConfiguration clears it.
        /// </summary>
        protected virtual void OnSettingModified(object sender, EventArgs e)
        {
            settingsTainted = true;
        }

        /// <summary>
        /// From Idle with a connection, the start handler checks conditions, runs prepare actions
        /// and starts the experiment, with replay mode passed through. From Running, the report
        /// phase is shown and detection stops, while the task state stays Running. Other states do
        /// nothing.
        /// </summary>
        public virtual async Task OnExperimentStartStopClick()
        {
            if (GetTaskState(enTask.Experiment) == enTaskState.Idle && velvaVia.IsConnected)
            {
                ExperimentStartHandler startHandler =
                    new ExperimentStartHandler(taskStateHandler, dataSource, IsDigitalTriggeredExperiment());

                AddStartConditionsForExperiment(startHandler);
                AddPrepareActionsForExperiment(startHandler);

                bool replayMode = this is ReplayerControl;

                ResultTuple result = await startHandler.StartExperiment(replayMode);
                // The dialog is refreshed even when the start fails, so it matches the resulting
                // task state.
                UpdateDataSourceSettingsDlg();
                if (!result.IsOK())
                {
                    return;
                }

                // After a successful start, the Experiment output is stopped and the one-shot
                // download is rearmed.
                dataSource.StartStopDigitalOut(dataSource.Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.Experiment].Bit, false);
                suppressAdditionalDigOuts = false;
            }
            else if (GetTaskState(enTask.Experiment) == enTaskState.Running)
            {
                dataSource.StartStopDigitalOut(dataSource.Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.Experiment].Bit, false);

                ExperimentControls.SetTaskState(enTask.Experiment, enTaskState.Running,
                    ExperimentStateHandler.enExperimentPhase.ReportSheet);
                digitalEventTool.Break();

                if (DataSourceSettingsDlg.IsShowing)
                {
                    dataSourceSettingsDlg.EnableControls(!IsReplayMode(), !IsReplayMode());
                }
            }
        }

        /// <summary>
        /// The trigger stop path does the same as a manual stop, except that it leaves the digital
        /// output alone.
        /// </summary>
        protected virtual void StopTriggeredExperiment()
        {
            ExperimentControls.SetTaskState(enTask.Experiment, enTaskState.Running,
                ExperimentStateHandler.enExperimentPhase.ReportSheet);
            digitalEventTool.Break();
            if (DataSourceSettingsDlg.IsShowing)
            {
                dataSourceSettingsDlg.EnableControls(!IsReplayMode(), !IsReplayMode());
            }
        }

        /// <summary>
        /// Same condition the start trigger handler checks, so the start handler knows to wait for
        /// a trigger.
        /// </summary>
        private bool IsDigitalTriggeredExperiment()
        {
            return (
                       this is MultiwellControl &&
                       (dataSource.Settings.DigitalInSettings.HasExperimentDigitalTrigger
                        || dataSource.Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.Experiment].Enabled)
                   );
        }

        /// <summary>
        /// Builds the start checks and adds them in this order: scheduler, output directory, LED
        /// validity and disk space (MultiwellControl only), multiplex regions visited, at least one
        /// channel selected. A scheduler failure opens the experimental-flow dialog centred on
        /// screen.
        /// </summary>
        protected virtual void AddStartConditionsForExperiment(
            ExperimentStartHandler startHandler)
        {
            ResultVisualizer visualizer = new ResultVisualizer(mainForm);

            IsSchedulerCorrectlyConfigured schedulerCorrectlyConfigured = new IsSchedulerCorrectlyConfigured(
                MultiwellSettings, visualizer);
            schedulerCorrectlyConfigured.EvtFailure += (s, e) => SettingsExperimentalFlowClick(true);

            IsLedExperimentValid LedExperimentValid = new IsLedExperimentValid(velvaVia, PlateInfo, taskStateHandler, visualizer);

            IsOutputDirectoryAccessible outputDirectoryAccessible =
                new IsOutputDirectoryAccessible(MultiwellSettings.RecorderSettings, visualizer);

            DriveHasEnoughAvailableSpace driveHasEnoughAvailableSpace = new DriveHasEnoughAvailableSpace(
                MultiwellSettings.ExperimentSettings, velvaVia.DataSource.Settings,
                MultiwellSettings.RecorderSettings, PlateInfo, visualizer);

            AreAllMultiplexRegionsVisited allMultiplexRegionsVisited =
                new AreAllMultiplexRegionsVisited(plateRegionHandler, visualizer);

            IsAtLeastOneChannelSelected islAtLeastOneChannelSelected =
                new IsAtLeastOneChannelSelected(MultiwellSettings.ExperimentDefinition,
                    ApplicationControl, visualizer);

            startHandler.AddStartCondition(schedulerCorrectlyConfigured);
            startHandler.AddStartCondition(outputDirectoryAccessible);
            if (this is MultiwellControl)
            {
                startHandler.AddStartCondition(LedExperimentValid);
                startHandler.AddStartCondition(driveHasEnoughAvailableSpace);
            }
            startHandler.AddStartCondition(allMultiplexRegionsVisited);
            startHandler.AddStartCondition(islAtLeastOneChannelSelected);
        }

        /// <summary>
        /// Prepare actions are added in this order: arm the digital event detector, build the
        /// experiment state machine, then disable the dialogs that are passed in at this moment.
        /// </summary>
        protected virtual void AddPrepareActionsForExperiment(
            ExperimentStartHandler startHandler)
        {
            InitializeDigitalEventDetector initializeDigitalEventDetector =
                new InitializeDigitalEventDetector(dataSource.Settings, digitalEventTool);
            startHandler.AddPrepareAction(initializeDigitalEventDetector);

            CreateExperimentStateMachine createExperimentStateMachine = new CreateExperimentStateMachine(velvaVia,
                experimentStateHandler, plateRegionHandler, MultiwellSettings);
            startHandler.AddPrepareAction(createExperimentStateMachine);

            DisableDialogs disableDialogs =
                new DisableDialogs(dataSourceSettingsDlg, dataSource, stimulatorSettingsDlg, ledStimulatorSettingsDlg);
            startHandler.AddPrepareAction(disableDialogs);
        }

        /// <summary>
        /// From Idle with a connection, the detector is armed, Experiment is disabled and Explore
        /// set to Starting; StartExplore runs when acquisition Start arrives. From Running, Explore
        /// is set to Stopping and StopExplore runs on acquisition Finished. Nothing here is
        /// awaited.
        /// </summary>
        public virtual Task OnExploreStartStopClick()
        {
            if (GetTaskState(enTask.Explore) == enTaskState.Idle && velvaVia.IsConnected)
            {
                InitializeDigitalEventDetector initializeDigitalEventDetector =
                    new InitializeDigitalEventDetector(dataSource.Settings, digitalEventTool);
                initializeDigitalEventDetector.PrepareForStart();

                SetTaskState(enTask.Experiment, enTaskState.Disabled);
                SetTaskState(enTask.Explore, enTaskState.Starting);

                if (DataSourceSettingsDlg.IsShowing)
                {
                    dataSourceSettingsDlg.EnableControls(false, !IsReplayMode());
                }
            }
            else if (GetTaskState(enTask.Explore) == enTaskState.Running)
            {
                SetTaskState(enTask.Explore, enTaskState.Stopping);
                digitalEventTool.Break();
                if (DataSourceSettingsDlg.IsShowing)
                {
                    dataSourceSettingsDlg.EnableControls(!IsReplayMode(), !IsReplayMode());
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike SettingsDataSourceClick, the headstage is treated as linked without checking, and
        /// the open dialog is reinitialized in place.
        /// </summary>
        protected void UpdateDataSourceSettingsDlg()
        {
            if (DataSourceSettingsDlg.IsShowing)
            {
                bool mwHsLinked = true;
                bool enabled = mwHsLinked && !IsExperimentActive() && !IsExploreActive() && !IsReplayMode();
                bool settingsEnabled = mwHsLinked && !IsExperimentActive() && !IsReplayMode();

                if (mwHsLinked)
                {
                    dataSource.ReadOutFilterSettings();
                }

                dataSourceSettingsDlg?.Initialize(dataSource.Settings, mwHsLinked,
                    dataSource.PowerStateAtStartup);
                dataSourceSettingsDlg?.EnableControls(enabled, settingsEnabled);
            }
        }

        protected bool UsesLiquidHandler()
        {
            return MultiwellSettings.ExperimentDefinition.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Writes the state's event ID with a one-element info array into the raw-data file. The
        /// cutout file gets it only when cutouts are recorded, and the lock keeps it from
        /// interleaving with packet writes.
        /// </summary>
        protected void SetExperimentStateEvent(EventStreamCreator.enExperimentStateChange state, long timeStamp)
        {
            lock (writeData)
            {
                long[] info = new long[1];
                int eventID = experimentStateHandler.GetExperimentStateID(state);

                rawDataFileRecorder.EventStream(experimentStateStream.Stream, eventID, timeStamp, 0, info);

                if (cutoutRecorder.Settings.RecordCutouts)
                {
                    cutoutRecorder.EventStream(experimentStateStream.Stream, eventID, timeStamp, 0, info);
                }
            }
        }

        /// <summary>
        /// Same as the overload above, but tags the event with a plate region.
        /// </summary>
        private void SetExperimentStateEvent(EventStreamCreator.enExperimentStateChange state, long timeStamp,
            int plateRegion)
        {
            lock (writeData)
            {
                int eventID = experimentStateHandler.GetExperimentStateID(state);

                rawDataFileRecorder.EventStream(experimentStateStream.Stream, eventID, timeStamp, 0, new long[1],
                    plateRegion);

                if (cutoutRecorder.Settings.RecordCutouts)
                {
                    cutoutRecorder.EventStream(experimentStateStream.Stream, eventID, timeStamp, 0, new long[1],
                        plateRegion);
                }
            }
        }

        /// <summary>
        /// Adds one entity per enum value, each using the state handler's ID and the value's name
        /// as label.
        /// </summary>
        protected void CreateExperimentStateEvents()
        {
            foreach (object value in Enum.GetValues(typeof(EventStreamCreator.enExperimentStateChange)))
            {
                CreateExperimentStateEntity((EventStreamCreator.enExperimentStateChange) value);
            }
        }

        private void CreateExperimentStateEntity(EventStreamCreator.enExperimentStateChange state)
        {
            InfoEvent ev = new InfoEvent
            {
                ID = experimentStateHandler.GetExperimentStateID(state),
                Label = state.ToString(),
                RawDataType = enRawDataType.Int32,
                SourceChannels = new Dictionary<int, InfoChannel>()
            };
            experimentStateStream.Entities.Add(ev);
        }

        /// <summary>
        /// Writes the start event for a known dose label and ignores unknown labels. The stop
        /// method mirrors it.
        /// </summary>
        protected void SetDoseStartEvent(string dose, long timeStamp)
        {
            lock (writeData)
            {
                if (doseStartEventID.ContainsKey(dose))
                {
                    rawDataFileRecorder.EventStream(doseEventStream.Stream, doseStartEventID[dose], timeStamp,
                        0, new long[1]);

                    if (cutoutRecorder.Settings.RecordCutouts)
                    {
                        cutoutRecorder.EventStream(doseEventStream.Stream, doseStartEventID[dose], timeStamp, 0,
                            new long[1]);
                    }
                }
            }
        }

        protected void SetDoseStopEvent(string dose, long timeStamp)
        {
            lock (writeData)
            {
                if (doseStopEventID.ContainsKey(dose))
                {
                    rawDataFileRecorder.EventStream(doseEventStream.Stream, doseStopEventID[dose], timeStamp,
                        0, new long[1]);

                    if (cutoutRecorder.Settings.RecordCutouts)
                    {
                        cutoutRecorder.EventStream(doseEventStream.Stream, doseStopEventID[dose], timeStamp, 0,
                            new long[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the dose event IDs from the longest well series across all compounds. A control
        /// entry is keyed "Control" and every other entry "Dose " plus its index.
        /// </summary>
        protected void CreateDoseEvents()
        {
            doseStartEventID.Clear();
            doseStopEventID.Clear();

            DilutionSeries longestSeries = GetLongestDilutionSeries();

            foreach (InfoDose item in longestSeries)
            {
                if (item.Label == DilutionSeries.ControlLabel)
                {
                    CreateDoseEventEntities("Control", longestSeries.IndexOf(item));
                }
                else
                {
                    CreateDoseEventEntities("Dose " + longestSeries.IndexOf(item), longestSeries.IndexOf(item));
                }
            }
        }

        /// <summary>
        /// Start gets an even ID and stop the next odd one. Example: dose index 2 gives start 4 and
        /// stop 5.
        /// </summary>
        private void CreateDoseEventEntities(string dose, int doseID)
        {
            doseStartEventID.Add(dose, doseID * 2 + 0);
            CreateDoseStartEventEntity(dose);
            doseStopEventID.Add(dose, doseID * 2 + 1);
            CreateDoseStopEventEntity(dose);
        }

        private void CreateDoseStartEventEntity(string dose)
        {
            InfoEvent ev = new InfoEvent
            {
                ID = doseStartEventID[dose],
                Label = dose + " Start",
                RawDataType = enRawDataType.Int32,
                SourceChannels = new Dictionary<int, InfoChannel>()
            };
            doseEventStream.Entities.Add(ev);
        }

        private void CreateDoseStopEventEntity(string dose)
        {
            InfoEvent ev = new InfoEvent
            {
                ID = doseStopEventID[dose],
                Label = dose + " Stop",
                RawDataType = enRawDataType.Int32,
                SourceChannels = new Dictionary<int, InfoChannel>()
            };
            doseEventStream.Entities.Add(ev);
        }

        /// <summary>
        /// Scans every well of every compound. Only a strictly longer series replaces the current
        /// one, so the first of equal-length series wins. With no compounds or wells, the new
        /// None-type series is returned unchanged.
        /// </summary>
        private DilutionSeries GetLongestDilutionSeries()
        {
            int maxCount = 0;
            DilutionSeries longestSeries = new DilutionSeries(DilutionSeries.enSeriesType.None);

            foreach (var compound in MultiwellSettings.ExperimentSettings.Compounds)
            {
                foreach (int wellID in compound.WellIDs)
                {
                    DilutionSeries ds = compound.WellSeries(wellID);
                    
                    if (ds.Count > maxCount)
                    {
                        maxCount = ds.Count;
                        longestSeries.Copy(ds);
                    }
                }
            }

            return longestSeries;
        }

        /// <summary>
        /// Average cutouts go only to the cutout recorder. Spike cutouts go to both recorders when
        /// the args are spike args. Other subtypes write nothing.
        /// </summary>
        private void OnApplicationControlCutout(object sender, CardioNeuroBase.CutoutEventArgs e)
        {
            lock (writeData)
            {
                if (e.DataSubType == enSegmentSubType.Average)
                {
                    CardioNeuroBase.AverageCutoutEventArgs args = (CardioNeuroBase.AverageCutoutEventArgs) e;
                    cutoutRecorder.AverageStream(e.Stream, e.ChID, args.Average);
                }
                else if (e.DataSubType == enSegmentSubType.Spike)
                {
                    if (e is CardioNeuroBase.SpikeCutoutEventArgs)
                    {
                        CardioNeuroBase.SpikeCutoutEventArgs args = (CardioNeuroBase.SpikeCutoutEventArgs) e;
                        rawDataFileRecorder.SpikeStream(args.Stream, args.ChID, args.Spikes);
                        cutoutRecorder.SpikeStream(args.Stream, args.ChID, args.Spikes);
                    }
                }
            }
        }

        /// <summary>
        /// Clears both recorders and attaches streams by settings. Electrode, auxiliary and digital
        /// data are gated by the recording start and stop IDs. Event, cutout, dose, state and LED
        /// streams are gated by the experiment start and stop IDs. LED streams are attached only if
        /// the stimulator is connected now, so call this again after that changes.
        /// </summary>
        protected void SetRecorderStreams()
        {
            rawDataFileRecorder.ClearStreams();
            cutoutRecorder.ClearStreams();

            int start = experimentStateHandler.GetExperimentStateID(EventStreamCreator.enExperimentStateChange
                .RecordingStart);
            int end =
                experimentStateHandler.GetExperimentStateID(
                    EventStreamCreator.enExperimentStateChange.RecordingStop);
            int experimentStart = experimentStateHandler.GetExperimentStateID(EventStreamCreator.enExperimentStateChange
                .ExperimentStart);
            int experimentEnd =
                experimentStateHandler.GetExperimentStateID(
                    EventStreamCreator.enExperimentStateChange.ExperimentStop);

            if (rawDataFileRecorder.Settings.RecordElectrodeData)
            {
                rawDataFileRecorder.AddStream(dataSource.Settings.OutputStreamElectrodeData, experimentStateStream,
                    start,
                    end);
            }

            if (rawDataFileRecorder.Settings.RecordAuxiliary)
            {
                rawDataFileRecorder.AddStream(dataSource.Settings.OutputStreamAuxiliaryData, experimentStateStream,
                    start,
                    end);
            }

            if (rawDataFileRecorder.Settings.RecordDigitalIn)
            {
                rawDataFileRecorder.AddStream(dataSource.Settings.OutputStreamDigitalData, experimentStateStream, start,
                    end);
                rawDataFileRecorder.AddStream(digitalEventTool.Settings.OutputStreamEvent, experimentStateStream,
                    experimentStart,
                    experimentEnd);
            }

            if (cutoutRecorder.Settings.RecordCutouts && ApplicationControl.CutoutStream != null)
            {
                if (ApplicationControl.CutoutStream.DataSubType == enSegmentSubType.Spike)
                {
                    rawDataFileRecorder.AddStream(ApplicationControl.CutoutStream, experimentStateStream,
                        experimentStart, experimentEnd);
                }
            }

            rawDataFileRecorder.AddStream(experimentStateStream, experimentStateStream, experimentStart, experimentEnd);

            rawDataFileRecorder.AddStream(doseEventStream, experimentStateStream, experimentStart,
                experimentEnd);

            if (velvaVia.LedStimulator.IsConnected)
            {
                rawDataFileRecorder.AddStream(ledStimulationStream, experimentStateStream,
                    experimentStart,
                    experimentEnd);
            }

            if (cutoutRecorder.Settings.RecordCutouts && ApplicationControl.CutoutStream != null)
            {
                cutoutRecorder.AddStream(ApplicationControl.CutoutStream, experimentStateStream, experimentStart,
                    experimentEnd);
                cutoutRecorder.AddStream(experimentStateStream, experimentStateStream, experimentStart,
                    experimentEnd);
                cutoutRecorder.AddStream(doseEventStream, experimentStateStream, experimentStart,
                    experimentEnd);
                cutoutRecorder.AddStream(digitalEventTool.Settings.OutputStreamEvent, experimentStateStream,
                    experimentStart,
                    experimentEnd);
                if (velvaVia.LedStimulator.IsConnected)
                {
                    cutoutRecorder.AddStream(ledStimulationStream, experimentStateStream,
                        experimentStart,
                        experimentEnd);
                }
            }
        }

        /// <summary>
        /// One timestamp is shared by the on-screen log and the experiment log, so both show
        /// identical times.
        /// </summary>
        protected void AddLogfileEntry(string entry)
        {
            DateTime now = DateTime.Now;
            LogfileTextBox.AddEntry(now, entry);
            experimentLog.AddEntry(now, entry);
        }

        /// <summary>
        /// Writes indented XML for one plate region. XmlWriter.Create overwrites an existing file.
        /// </summary>
        public void SaveSettingsToFile(string fileName, int plateRegion)
        {
            XmlWriterSettings set = new XmlWriterSettings();
            set.Indent = true;

            using (XmlWriter w = XmlWriter.Create(fileName, set))
            {
                MultiwellSettings.Write(w, false, plateRegion, true);
            }
        }

        private bool CheckSettingsFile(string fileName)
        {
            int plateWellCount = MultiwellSettings.ReadWellCountFromFile(fileName);
            InfoPlate.enPlateLayout plateSetting = MultiwellSettings.ReadPlateLayoutFromFile(fileName);
            DataSourceSettings.enDataSource fileDataSource = MultiwellSettings.ReadSelectedDataSourceFromFile(fileName);

            // Plate layout, data source and application of the file must all match. The replayer
            // does not check the data source.
            if (plateWellCount != PlateInfo.WellCount ||
                PlateInfo.IsMultiplexPlate() != InfoPlate.IsMultiplexPlate(plateSetting))
            {
                mainForm.ShowMessageBox("The plate layout of the settings file does not " +
                                        "match the current plate layout!", "Error Reading Settings File",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (MultiwellSettings.DataSourceSettings.SelectedDataSource !=
                DataSourceSettings.enDataSource.ReplayFile &&
                MultiwellSettings.DataSourceSettings.SelectedDataSource != fileDataSource)
            {
                mainForm.ShowMessageBox("The selected data source of the settings file " +
                                        "(" + fileDataSource.ToString() + ") " +
                                        "does not match the current (" +
                                        MultiwellSettings.DataSourceSettings.SelectedDataSource +
                                        ") data source!",
                    "Error Reading Settings File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            MultiwellSettings.enApplication fileApplication = MultiwellSettings.ReadApplicationFromFile(fileName);

            if (fileApplication != MultiwellSettings.Application)
            {
                mainForm.ShowMessageBox("The application type of the settings file " +
                                        "(" + fileApplication.ToString() + ") " +
                                        "does not match the current application " +
                                        "(" + MultiwellSettings.Application.ToString() + ")!",
                    "Error Reading Settings File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Reads only when the file passes CheckSettingsFile and at least one section is selected.
        /// The analysis control's Begin and End calls bracket the read, and settings are marked
        /// modified afterwards. On success it returns true and the file's plate region; otherwise
        /// it returns false and -1.
        /// </summary>
        protected virtual (bool, int) ReadSettingsFromFile(
            string fileName, LoadConfiguration config, bool overwriteLabbookSerialNumbers = true)
        {
            int plateRegion = -1;

            if (CheckSettingsFile(fileName) && config.Any())
            {
                ApplicationControl.BeginReadSettings(config);

                using (XmlReader r = XmlReader.Create(fileName))
                {
                    var settings = MultiwellSettings.Read(r, config, overwriteLabbookSerialNumbers);
                    plateRegion = settings.PlateRegion;
                }

                if (config.Experiment)
                {
                    ExperimentControls.SetDilutionSeries(GetDilutionSeriesLabels());
                }

                ApplicationControl.EndReadSettings(config);

                SetTickConversionFactorSignalExponent();

                settingsTainted = true;

                return (true, plateRegion);
            }

            return (false, plateRegion);
        }

        /// <summary>
        /// Validates the file and builds a load configuration, optionally from a modal dialog whose
        /// Cancel aborts. It then reads the file and applies the definition or enforces the current
        /// one. Returns whether the experiment definition was loaded.
        /// </summary>
        public bool ReadSettingsFromFile(string fileName, bool showConfigDialog, 
            bool overwriteLabbookSerialNumbers = true)
        {
            if (CheckSettingsFile(fileName))
            {
                bool showStimulatorFlag = MultiwellSettings.ExperimentDefinition.Stimulation !=
                                          ExperimentDefinitionSettings.enStimulation.None;
                LoadConfiguration config = new LoadConfiguration();
                config.ExperimentDefinition = false;

                if (showConfigDialog)
                {
                    using (var loadConfigurationDlg =
                           new LoadConfigurationDlg(showStimulatorFlag))
                    {
                        loadConfigurationDlg.Initialize(config);
                        loadConfigurationDlg.ShowDialog();

                        if (loadConfigurationDlg.DialogResult == DialogResult.Cancel)
                        {
                            return false;
                        }

                        config = loadConfigurationDlg.Config;
                    }
                }
                
                // The plate is never loaded from file. Stimulator and report sections load only
                // when the current definition uses stimulation or PDF reporting.
                config.Plate = false;
                config.Stimulator &= showStimulatorFlag;
                config.Report &= MultiwellSettings.ExperimentDefinition.Reporting ==
                                 ExperimentDefinitionSettings.enReporting.Pdf;

                ReadSettingsFromFile(fileName, config, overwriteLabbookSerialNumbers);

                if (config.Experiment && !config.ExperimentDefinition)
                {
                    ExperimentControls.ApplyExperimentDefinition(MultiwellSettings.ExperimentDefinition,
                        MultiwellSettings.ExperimentSettings);
                }

                if (config.ExperimentDefinition)
                {
                    ExperimentControls.ApplyExperimentDefinition(MultiwellSettings.ExperimentDefinition,
                        MultiwellSettings.ExperimentSettings);
                    SettingsControls.ApplyExperimentDefinition(MultiwellSettings.ExperimentDefinition);
                }
                else
                {
                    // Without a loaded definition, the loaded series and phases are adjusted to
                    // fit the definition already in use.
                    EnforceExperimentModulesOnLoadedSettings();
                }

                if (config.Experiment)
                {
                    ExperimentControls.SetDilutionSeries(GetDilutionSeriesLabels());
                }

                ApplicationControl.ResetDisplays();

                return config.ExperimentDefinition;
            }

            return false;
        }

        /// <summary>
        /// Time-effect testing resets every compound and the default to a control-only series. A
        /// mismatch between the loaded cumulative flag and the dosing protocol rebuilds all well
        /// series. The flag, the phase switches for dosing None, and PDF reporting are then set
        /// from the definition. A local configurator wraps the current settings.
        /// </summary>
        private void EnforceExperimentModulesOnLoadedSettings()
        {
            CompoundCollectionConfigurator configurator = new CompoundCollectionConfigurator(MultiwellSettings.ExperimentSettings);
            if (MultiwellSettings.ExperimentDefinition.Experiment == ExperimentDefinitionSettings.enExperiment.TimeEffectTesting)
            {
                foreach (Compound compound in MultiwellSettings.ExperimentSettings.Compounds)
                {
                    configurator.SetAllWellSeriesForCompound(compound,
                        new DilutionSeries(DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.None));
                }
                configurator.SetDefaultSeries(
                    new DilutionSeries(DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.None));
            }

            if (MultiwellSettings.ExperimentSettings.CumulativeDilutionSeries &&
                MultiwellSettings.ExperimentDefinition.DosingProtocol ==
                ExperimentDefinitionSettings.enDosingProtocol.NonCumulative)
            {
                foreach (Compound compound in MultiwellSettings.ExperimentSettings.Compounds)
                {
                    configurator.SetAllWellSeriesForCompound(compound,
                        new DilutionSeries(DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.None));
                }
            }
            else if (!MultiwellSettings.ExperimentSettings.CumulativeDilutionSeries &&
                     MultiwellSettings.ExperimentDefinition.DosingProtocol !=
                     ExperimentDefinitionSettings.enDosingProtocol.NonCumulative)
            {
                foreach (Compound compound in MultiwellSettings.ExperimentSettings.Compounds)
                {
                    configurator.SetAllWellSeriesForCompound(compound,
                        new DilutionSeries(compound.DilutionSeries));
                }
            }

            MultiwellSettings.ExperimentSettings.CumulativeDilutionSeries =
                !(MultiwellSettings.ExperimentDefinition.DosingProtocol ==
                  ExperimentDefinitionSettings.enDosingProtocol.NonCumulative);

            if (MultiwellSettings.ExperimentDefinition.DosingProtocol ==
                ExperimentDefinitionSettings.enDosingProtocol.None)
            {
                MultiwellSettings.ExperimentSettings.CommonPhaseTiming.HasPipetPhase = false;
                MultiwellSettings.ExperimentSettings.CommonPhaseTiming.HasWashInPhase = false;
                MultiwellSettings.ExperimentSettings.CommonPhaseTiming.HasPausePhase = true;
            }
            
            MultiwellSettings.ApplicationSettings.ReportSheetSettings.Enabled = 
                MultiwellSettings.ExperimentDefinition.Reporting ==
                ExperimentDefinitionSettings.enReporting.Pdf;
        }
        
        /// <summary>
        /// Prompts only when settings changed and a default file under the layout-based name
        /// exists.
        /// </summary>
        public void CheckIfSettingsModified()
        {
            if (settingsTainted && File.Exists(GetDefaultConfigurationFileName()))
            {
                mainForm.ShowModifiedSettingsDialog();
            }
        }

        /// <summary>
        /// Does nothing for an undefined plate. An existing default file is read without a dialog,
        /// and the modified flag is then cleared again because the read sets it. Without a file, an
        /// unassigned compound is added and passed to the analysis control.
        /// </summary>
        public void LoadDefaultConfiguration(bool overwriteLabbookSerialNumbers = false)
        {
            if (PlateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined)
            {
                if (DefaultConfigurationFileExists())
                {
                    ReadSettingsFromFile(GetExistingDefaultConfigurationFile(), false, overwriteLabbookSerialNumbers);
                    settingsTainted = false;
                }
                else
                {
                    ExperimentAlias aliases =
                        ExperimentAliasGenerator.GetExperimentAliases(MultiwellSettings.ExperimentDefinition
                            .Experiment);
            
                    configurator.AddUnassignedCompoundIfNecessary(PlateInfo, aliases.NoCompound, aliases.Dose);
                    ApplicationControl.Compounds = MultiwellSettings.ExperimentSettings.Compounds;
                }
            }
        }

        /// <summary>
        /// Deletes the newer-named default file if present, otherwise the older one. A delete error
        /// is shown in a popup rather than thrown.
        /// </summary>
        public void DeleteDefaultConfigurationFile()
        {
            string defaultFile = GetExistingDefaultConfigurationFile();

            if (!string.IsNullOrEmpty(defaultFile) && File.Exists(defaultFile))
            {
                try
                {
                    File.Delete(defaultFile);
                }
                catch(Exception e)
                {
                    mainForm.ShowErrorPopup("Error deleting default configuration file " + defaultFile + ": " + e.Message);
                }
            }
        }

        public bool DefaultConfigurationFileExists()
        {
            return (File.Exists(GetDefaultConfigurationFileName()) || 
                    File.Exists(GetDefaultConfigurationFileNameOld()));
        }

        /// <summary>
        /// Returns an empty string when neither default file exists, and prefers the layout-based
        /// name when both do.
        /// </summary>
        private string GetExistingDefaultConfigurationFile()
        {
            if (!DefaultConfigurationFileExists())
            {
                return "";
            }

            string newFile = GetDefaultConfigurationFileName();
            if (File.Exists(newFile))
            {
                return newFile;
            }
            return GetDefaultConfigurationFileNameOld();
        }
        
        /// <summary>
        /// Older scheme keyed by well count. Example: a Cardio plate with 24 wells gives
        /// "DefaultSettingsCardio_Plate24.xml" appended directly to applicationSettingsPath.
        /// </summary>
        private string GetDefaultConfigurationFileNameOld()
        {
            string fileName = application == MultiwellSettings.enApplication.Cardio
                ? defaultCardioSettingsPrefix
                : defaultNeuroSettingsPrefix;
            fileName += "_Plate" + PlateInfo.WellCount + ".xml";
            fileName = applicationSettingsPath + fileName;
            return fileName;
        }
        
        /// <summary>
        /// Newer scheme that uses the layout's enum name in place of the well count.
        /// </summary>
        private string GetDefaultConfigurationFileName()
        {
            string fileName = application == MultiwellSettings.enApplication.Cardio
                ? defaultCardioSettingsPrefix
                : defaultNeuroSettingsPrefix;
            fileName += "_Plate" + PlateInfo.PlateLayout + ".xml";
            fileName = applicationSettingsPath + fileName;
            return fileName;
        }
        
        /// <summary>
        /// Always writes under the newer name, for plate region 0, and only for a defined layout.
        /// </summary>
        public void WriteDefaultConfiguration()
        {
            if (PlateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined)
            {
                SaveSettingsToFile(GetDefaultConfigurationFileName(), 0);
            }
        }

        /// <summary>
        /// Uses the labels of the compound with this InternalCompoundID. First throws
        /// InvalidOperationException if no compound has that ID.
        /// </summary>
        protected void SaveResultsToFile(string fileName, int internalCompoundID, int plateRegion, List<int> wellIDs)
        {
            SaveResultsToFile(fileName, internalCompoundID, plateRegion, wellIDs,
                MultiwellSettings.ExperimentSettings.Compounds.First(x => x.InternalCompoundID == internalCompoundID).DilutionSeries.GetLabels().ToList());
        }

        /// <summary>
        /// Writes a MultiwellResults version 2 document containing file info, a Settings section
        /// and a Results section. On any exception a Retry/Cancel box is shown, and Retry calls
        /// this method again, so it repeats until success or Cancel.
        /// </summary>
        protected void SaveResultsToFile(string fileName, int internalCompoundID, int plateRegion, List<int> wellIDs,
            List<string> doses)
        {
            try
            {
                lock (resultWriteLock)
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;

                    using (XmlWriter w = XmlWriter.Create(fileName, settings))
                    {
                        w.WriteStartDocument();
                        w.WriteStartElement("MultiwellResults");
                        w.WriteAttributeString("Version", "2");

                        MwrFileInfoIO.FileInfo fileInfo = new MwrFileInfoIO.FileInfo(
                            new ExperimentIdentifier(ApplicationControl.ExperimentGuid, internalCompoundID, plateRegion),
                            MultiwellSettings.ExperimentDefinition.Recording ==
                            ExperimentDefinitionSettings.enRecording.MultiFile,
                            doses,
                            wellIDs);
                        MwrFileInfoIO.Write(w, fileInfo);

                        w.WriteStartElement("Settings");
                        MultiwellSettings.Write(w, true, plateRegion, true);
                        w.WriteEndElement();

                        w.WriteStartElement("Results");
                        ApplicationControl.WriteResults(w, internalCompoundID, wellIDs, doses);
                        w.WriteEndElement();

                        w.WriteEndElement();
                        w.WriteEndDocument();
                    }
                }
            }
            catch (Exception e)
            {

                if (MessageBox.Show("Error writing results to file: " + e.Message, "Error Writing Results",
                    MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry)
                {
                    SaveResultsToFile(fileName, internalCompoundID, plateRegion, wellIDs, doses);
                }
            }
        }

        /// <summary>
        /// Rejects files from another application with a message. Otherwise it stores the file's
        /// layout and reads the Settings and Results elements until the closing MultiwellResults
        /// tag. Export is then enabled.
        /// </summary>
        public virtual void ReadResultsFromFile(string fileName, LoadConfiguration config)
        {
            var fileApplication = MultiwellSettings.ReadApplicationFromFile(fileName);

            if (fileApplication != application)
            {
                mainForm.ShowMessageBox("The application type of the results file " +
                                        "(" + fileApplication.ToString() + ") " +
                                        "does not match the current application" +
                                        "(" + MultiwellSettings.Application.ToString() + ")!",
                    "Error Reading Results File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            resultsFilePlateLayoutSetting = MultiwellSettings.ReadPlateLayoutFromFile(fileName);

            using (XmlReader r = XmlReader.Create(fileName))
            {
                r.IsStartElement();
                while (r.Read())
                {
                    if (r.NodeType == XmlNodeType.EndElement && r.Name == "MultiwellResults")
                    {
                        break;
                    }

                    // Empty elements are skipped, so a self-closing Settings or Results element
                    // leaves current values untouched.
                    if (r.NodeType == XmlNodeType.Element && !r.IsEmptyElement)
                    {
                        if ("Settings" == r.Name)
                        {
                            MultiwellSettings.Read(r, config, true);
                        }
                        else if ("Results" == r.Name)
                        {
                            ApplicationControl.ReadResults(r);
                        }
                    }
                }
            }

            SetResultsExportEnabledState(true);
        }

        /// <summary>
        /// Offers only compounds that have at least one result well. The plate is built from the
        /// current layout, or from the results file's layout when no plate is defined.
        /// </summary>
        public void ExportResultsClick()
        {
            if (resultsExportPossible)
            {
                using (var dlg = new ExportResultsDlg())
                {
                    var resultCompoundsAndWells = ApplicationControl.GetResultCompoundsAndWells();

                    List<Compound> usedCompounds = new List<Compound>();
                    foreach (Compound compound in MultiwellSettings.ExperimentSettings.Compounds)
                    {
                        if (resultCompoundsAndWells.ContainsKey(compound.InternalCompoundID) &&
                            resultCompoundsAndWells[compound.InternalCompoundID].Count > 0)
                        {
                            usedCompounds.Add(compound);
                        }
                    }

                    InfoPlate plateInfo = new InfoPlate();
                    if (PlateInfo.PlateLayout == InfoPlate.enPlateLayout.Undefined)
                    {
                        plateInfo.Initialize(resultsFilePlateLayoutSetting);
                    }
                    else
                    {
                        plateInfo.Initialize(PlateInfo.PlateLayout);
                    }

                    dlg.Initialize(application, plateInfo, usedCompounds,
                        resultCompoundsAndWells);
                    dlg.EvtExport += OnExportResults;
                    dlg.ShowDialog();
                }
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. Filter index 2 selects XLSX and anything
        /// else CSV. Only IOException is caught; other exceptions propagate.
        /// </summary>
        private void OnExportResults(object sender, ExportResultsDlg.ExportEventArgs e)
        {
            SaveFileDialog savefile = new SaveFileDialog();
            savefile.FileOk += SaveFileDialogExtensionChecker.CheckForExtensions(new Dictionary<int, string>
            {
                [1] = ".csv",
                [2] = ".xlsx"
            });
            savefile.Title = "Export Results";
            savefile.Filter = "CSV files (*.csv)|*.csv|Excel files (*.xlsx)|*.xlsx";
            savefile.AddExtension = true;

            if (mainForm.ShowFileDialogModal(savefile) == DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(savefile.FileName))
                {
                    FileInfo fi = new FileInfo(savefile.FileName);
                    try
                    {
                        using (FileStream fs = fi.Open(FileMode.Create, FileAccess.ReadWrite))
                        {
                            CardioNeuroBase.enExportFormat format = CardioNeuroBase.enExportFormat.CSV;
                            if (savefile.FilterIndex == 2)
                            {
                                format = CardioNeuroBase.enExportFormat.XLSX;
                            }

                            ApplicationControl.ExportResults(fs, e.ExportConfig, format);
                        }
                    }
                    catch (IOException)
                    {
                        mainForm.ShowMessageBox(
                            "An error occurred while writing the file. " +
                            "Please make sure that the file is accessible and not already open.",
                            "Error writing file",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Set only through SetResultsExportEnabledState, which also updates the main form's export
        /// control.
        /// </summary>
        private bool resultsExportPossible;
        private string applicationSettingsPath;
        /// <summary>
        /// Set by any settings change or settings-file read, and cleared only after the default
        /// configuration is loaded.
        /// </summary>
        private bool settingsTainted;

        protected void SetResultsExportEnabledState(bool state)
        {
            resultsExportPossible = state;
            mainForm.SetResultsExportEnabledState(state);
        }

        /// <summary>
        /// Maps clamp states to the plate hooks: Open ejects, Closed inserts, Moving reports
        /// movement. Other states are ignored.
        /// </summary>
        protected void OnVelvaViaPlateHandlerClampState(object sender, PlateHandler.ClampStateEventArgs e)
        {
            if (e.ClampState == PlateHandler.enClampState.Open)
            {
                OnPlateEjected();
            }
            else if (e.ClampState == PlateHandler.enClampState.Closed)
            {
                OnPlateInserted();
            }
            else if (e.ClampState == PlateHandler.enClampState.Moving)
            {
                OnPlateMoving();
            }
        }

        protected virtual void OnPlateInserted()
        {
        }

        protected virtual void OnPlateEjected()
        {
        }

        protected virtual void OnPlateMoving()
        {
        }

        /// <summary>
        /// Writes detected events only while the experiment runs, with info values widened to long.
        /// The stimulation-trigger and LED checks run in every state, so analysis still gets
        /// stimulation times during explore.
        /// </summary>
        private void OnDigitalInEventToolEvtDetect(DigitalEventTool.DigitalEventTool.DetectEventArgs e)
        {
            if (GetTaskState(enTask.Experiment) == enTaskState.Running)
            {
                lock (writeData)
                {
                    rawDataFileRecorder.EventStream(e.Stream,
                        e.DataEvent.EventID,
                        e.DataEvent.TimeStamp,
                        e.DataEvent.Duration,
                        e.DataEvent.Info.Select(x => (long) x).ToArray());
                    if (cutoutRecorder.Settings.RecordCutouts)
                    {
                        cutoutRecorder.EventStream(e.Stream,
                            e.DataEvent.EventID,
                            e.DataEvent.TimeStamp,
                            e.DataEvent.Duration,
                            e.DataEvent.Info.Select(x => (long) x).ToArray());
                    }
                }
            }

            if (e.DataEvent.EventID == stimulationTriggerEventID)
            {
                ApplicationControl.SignalStimulationTime(e.DataEvent.TimeStamp);
            }

            if (IsLedTriggerEvent(e.DataEvent.EventID))
            {
                if (MultiwellSettings.ApplicationSettings.LedStimulatorSettings.LedStimulator.SyncChannels ==
                    InfoLedStimulator.enSyncChannels.Single)
                {
                    HandleLedTriggerReceivedSingleSync(e.DataEvent);
                }
                else
                {
                    HandleLedTriggerReceivedMultiSync(e.DataEvent);
                }
            }
        }

        /// <summary>
        /// Treats an odd ID as a rising edge of the digital-in channel (ID - 1) / 2 and accepts it
        /// only if some sync output is assigned to that channel. Example: ID 7 maps to channel 3.
        /// </summary>
        private bool IsLedTriggerEvent(int eventID)
        {
            return ((eventID % 2 == 1) && 
                    MultiwellSettings.ApplicationSettings.LedStimulatorSettings.SyncOutToDigInAssignment
                    .ContainsValue((eventID - 1) / 2));
        }

        /// <summary>
        /// Finds the first sync output assigned to this digital-in channel and its pulse. A missing
        /// or disabled pulse ends the handler. The LED event is recorded only during an experiment,
        /// but analysis is told about the stimulation in every state.
        /// </summary>
        private void HandleLedTriggerReceivedMultiSync(DataEvent<uint> e)
        {
            int digInChannel = (e.EventID - 1) / 2;
            if (MultiwellSettings.ApplicationSettings.LedStimulatorSettings.SyncOutToDigInAssignment.
                ContainsValue(digInChannel))
            {
                int syncOutChannel =
                    MultiwellSettings.ApplicationSettings.LedStimulatorSettings.SyncOutToDigInAssignment.First(
                        x => x.Value == digInChannel).Key;
                ISingleLedPulse pulse =
                    MultiwellSettings.ApplicationSettings.LedStimulatorSettings.StimulusDefinition.
                    GetLedPulseDefinition(syncOutChannel);

                if (pulse == null || !pulse.Enabled)
                {
                    return;
                }

                if (IsExperimentActive())
                {
                    long[] info = new long[1];
                    int eventID = MultiwellSettings.ApplicationSettings.LedStimulatorSettings.LedStimulator
                        .GetLedInfo(syncOutChannel).ID;
                    lock (writeData)
                    {
                        rawDataFileRecorder.EventStream(ledStimulationStream.Stream, eventID, e.TimeStamp, pulse.Duration,
                            info);
                        if (cutoutRecorder.Settings.RecordCutouts)
                        {
                            cutoutRecorder.EventStream(ledStimulationStream.Stream, eventID, e.TimeStamp, pulse.Duration,
                                info);
                        }
                    }
                }
                ApplicationControl.SignalLedStimulationTime(syncOutChannel, e.TimeStamp,
                    pulse.Duration);
            }
        }

        /// <summary>
        /// One sync edge fires every enabled LED pulse in turn. Each pulse is offset by the
        /// durations plus pauses of the pulses before it. Example: durations 100 and pauses 50
        /// place the second pulse at T + 150.
        /// </summary>
        private void HandleLedTriggerReceivedSingleSync(DataEvent<uint> e)
        {
            long pulseDelay = 0;
            foreach (var led in MultiwellSettings.ApplicationSettings.LedStimulatorSettings.LedStimulator.Leds)
            {
                ISingleLedPulse pulse =
                    MultiwellSettings.ApplicationSettings.LedStimulatorSettings.StimulusDefinition.
                    GetLedPulseDefinition(led.ID);

                if (pulse != null && pulse.Enabled)
                {
                    if (IsExperimentActive())
                    {
                        long[] info = new long[1];
                        int eventID = MultiwellSettings.ApplicationSettings.LedStimulatorSettings.LedStimulator
                            .GetLedInfo(pulse.Led).ID;
                        lock (writeData)
                        {
                            rawDataFileRecorder.EventStream(ledStimulationStream.Stream, eventID, e.TimeStamp + pulseDelay, pulse.Duration,
                                info);
                            if (cutoutRecorder.Settings.RecordCutouts)
                            {
                                cutoutRecorder.EventStream(ledStimulationStream.Stream, eventID, e.TimeStamp + pulseDelay, pulse.Duration,
                                    info);
                            }
                        }
                    }
                    ApplicationControl.SignalLedStimulationTime(pulse.Led, e.TimeStamp + pulseDelay,
                        pulse.Duration);
                    pulseDelay += pulse.Duration + pulse.Pause;
                    Console.WriteLine("LED Trigger: " + pulse.Led + ": " + e.TimeStamp + pulseDelay);
                }
            }
        }

        /// <summary>
        /// Definitions are cleared before new ones are set, so removed channels leave no stale
        /// events.
        /// </summary>
        private void OnDigitalEventToolSettingsEvtSelectedChannels(SettingsDigitalEventTool.ResetEventArgs obj)
        {
            digitalEventTool.Settings.ClearEventDefinitions();

            List<EventDefinition> definitions = MakeDigitalEventDefinitions(obj);
            foreach (EventDefinition definition in definitions)
            {
                digitalEventTool.Settings.SetEventDefinition(definition);
            }
        }

        /// <summary>
        /// Builds definitions for the selected channels in this order: digital in, digital out,
        /// stimulator sideband and its markers. eventID is passed by ref through each call, so the
        /// IDs of later groups depend on earlier groups and on this order.
        /// </summary>
        protected virtual List<EventDefinition> MakeDigitalEventDefinitions(
            SettingsDigitalEventTool.ResetEventArgs obj)
        {
            int eventID = 0;
            List<EventDefinition> definitions = new List<EventDefinition>();

            if (obj.Settings.SelectedChannels.Contains(DataSource.DigitalInChannelID))
            {
                definitions.AddRange(
                    DigitalEventConfigurator.MakeDigitalInEventDefinitions(ref eventID,
                        DataSource.DigitalInChannelID));
            }

            if (obj.Settings.SelectedChannels.Contains(DataSource.DigitalOutChannelID))
            {
                definitions.AddRange(
                    DigitalEventConfigurator.MakeDigitalOutEventDefinitions(ref eventID,
                        DataSource.DigitalOutChannelID));
            }


            if (obj.Settings.SelectedChannels.Contains(DataSource.STGSidebandChannelID))
            {
                definitions.AddRange(
                    DigitalEventConfigurator.MakeStgEventDefinitions(ref eventID,
                        DataSource.STGSidebandChannelID));
                // Set to five below the next free ID after the sideband definitions. Example: if
                // eventID is 20 after that call, the trigger ID is 15.
                stimulationTriggerEventID = eventID - 5;
                definitions.AddRange(
                    DigitalEventConfigurator.MakeStgMarkerEventDefinitions(ref eventID,
                        DataSource.STGSidebandChannelID));
            }

            return definitions;
        }
        #endregion

        #region Other Methods

        /// <summary>
        /// Replay is decided only by the data source type.
        /// </summary>
        private bool IsReplayMode()
        {
            return dataSource is FileReplayerDataSource;
        }

        /// <summary>
        /// Only a MultiwellControl changes the hardware plate layout; other controls ignore the
        /// call.
        /// </summary>
        public void SetPlateLayout(InfoPlate.enPlateLayout layout, int plateType)
        {
            if (this is MultiwellControl)
            {
                velvaVia.PlateHandler.SetPlateLayout(layout, plateType);
            }
        }

        public virtual void DeviceChanged(SharedMemoryEventArgs sharedMemoryInfos)
        {
        }

        #endregion

        #region Dispose

        private bool disposed;

        /// <summary>
        /// Only the owned dialogs and a concrete VelvaVia are disposed. Event handlers are
        /// removed in Finish, not here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    dataSourceSettingsDlg?.Dispose();
                    stimulatorSettingsDlg?.Dispose();
                    ledStimulatorSettingsDlg?.Dispose();
                    if (velvaVia is VelvaVia.VelvaVia xpress)
                    {
                        xpress.Dispose();
                    }
                }
            }

            // Set even when disposing is false, so a later Dispose(true) releases nothing.
            disposed = true;
        }

        /// <summary>
        /// Finish is not called here; callers must call it separately to detach event handlers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
