/*
 * MultiwellControl sits between the multiwell hardware, reached through `velvaVia` (plate handler,
 * stimulators, data source, temperature controller), the liquid-handling robot, the code scanner
 * and the experiment UI. Initialize subscribes to hardware and UI events and maps each experiment
 * state change to a phase callback. It then connects the preferred devices and sets the UI from
 * the current plate clamp state. During acquisition, each packet goes through
 * HandlePacketTimestampsBeforeNewPacket and OnElectrodeDataEvent, which move the experiment state
 * handler forward. Its callbacks start stimulation, open pipetting dialogs or drive the robot, and
 * roll recorder files over at each dose change. Stopping must go through PrepareStopExperiment,
 * which closes files and saves results, before StopExperiment resets the UI. The two wait handles,
 * the proceed flags and currentDoseIndex are shared across UI, data-source and thread-pool
 * threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.DataStream;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.PipetWizard;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Pipet;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Pipet.ProtocolGeneration.Templates;
using Branelor.Multiwell.Remote.IPC;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.ScreenControls.Interfaces;
using Branelor.Multiwell.ScreenControls.Pipetting;
using Branelor.Multiwell.ScreenControls.Stimulation;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.Multiwell.Simulator;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using VelvaVia;
using static VelvaVia.PlateHandler;
using GalmeNex;
using static VelvaVia.TemperatureControl;
using AutoDetectionResult = System.ValueTuple<Branelor.Tools.ResultTuple, System.Collections.Generic.Dictionary<int, int>>;
using LeadDriverAssignment = System.Collections.Generic.Dictionary<int, int>;
using ImportResult = Branelor.Multiwell.FileIO.StimulationAsciiFileReader.ImportResult;

namespace Branelor.Multiwell.ScreenControls {
    /// <summary>
    /// Extends BaseControl, which supplies the shared fields used here (velvaVia, dataSource, the
    /// recorders, experimentStateHandler, plateRegionHandler, recorderInfos, currentDoseIndex,
    /// currentPacketTo and the task state helpers). Most methods are overrides or callbacks that
    /// the base class, the data source or the experiment state handler invoke.
    /// </summary>
    public class MultiwellControl : BaseControl {
        /// <summary>
        /// Created in Initialize and wired there to the temperature controller. The UI polls
        /// through EvtRequestTemperature, sends set points through EvtTemperatureSetPoint and
        /// switches control on or off through EvtEnableChanged, and each is forwarded to
        /// velvaVia.TemperatureControl only while the device is connected.
        /// </summary>
        public TemperatureControlDisplay TemperatureDisplay { get; private set; }

        /// <summary>
        /// Owns electrical and LED stimulation. It is built early in Initialize but only gets its
        /// settings and handlers at the end of Initialize and again on every plate insert. Test,
        /// control, pipet, wash-in, pause and liquid-handler phases all call its
        /// CheckStimulatorStart or CheckStimulatorStop.
        /// </summary>
        private Stimulation.StimulationControl stimulationControl;
        private const int maxSuccessiveDataSourceErrors = 5;

        /// <summary>
        /// Re-entry guard for PrepareStopExperiment. A plate eject, a device error, a disconnect
        /// and the stop button can all try to stop at the same time, and only the first call does
        /// the work. It is volatile because these paths run on different threads.
        /// </summary>
        private volatile bool isStopping;

        /// <summary>
        /// Set by the skip-phase command. It is only read and cleared inside OnElectrodeDataEvent,
        /// so the skip takes effect on the next electrode data packet rather than at once.
        /// </summary>
        private bool proceedManually;
        /// <summary>
        /// Set when a recording start trigger arrives while the incubator plate is inserted. Like
        /// the stop flag below, it is consumed by the next electrode data packet, which moves the
        /// state handler to the next phase.
        /// </summary>
        private bool proceedAfterStartTrigger;
        /// <summary>
        /// Stop-trigger counterpart of proceedAfterStartTrigger, set and consumed the same way.
        /// </summary>
        private bool proceedAfterStopTrigger;

        /// <summary>
        /// Handshake for a mux region switch. ChangeMuxState resets it, asks the data source to
        /// pause and blocks until OnDataSourceEvtAcquisitionState sets it on the Pause state. It
        /// starts signaled, so an unmatched wait does not hang.
        /// </summary>
        private ManualResetEvent waitForPause = new ManualResetEvent(true);
        /// <summary>
        /// Set when the acquisition reports Finished. HandleStopExperimentClick resets it and
        /// blocks on it in a background task, so the headstage is powered down only after
        /// acquisition has ended.
        /// </summary>
        private ManualResetEvent waitForFinished = new ManualResetEvent(true);
        /// <summary>
        /// Exists only after ConnectToMultiwellSysavikDevice has run and stays null for the MEA
        /// headstage. Most uses check for null, so boot logic is skipped when it is absent.
        /// </summary>
        private HeadstageBootHandler headstageBootHandler;

        /// <summary>
        /// Non-null only while the modal dialog from ShowLabBookDialog is open. This lets a plate
        /// ID arriving from another program instance refresh the open dialog's text box.
        /// </summary>
        private LabBookConfigDlg labBookSettingsDlg;

        /// <summary>
        /// Either injected through the constructor or created in Initialize or ConnectToRobot.
        /// deviceControl is given the same instance as its liquid handler.
        /// </summary>
        private IPipetControl pipetControl;
        public DeviceControl deviceControl;
        public ProgramInstanceHandler programInstanceHandler;
        /// <summary>
        /// Makes sure the trigger warning appears only once while the incubator plate is out.
        /// SetIncubatorPlateInserted and StopExperiment clear it, so a later removal can warn
        /// again.
        /// </summary>
        private bool missingTriggerDuringRemovedIncubatorPlate;

        /// <summary>
        /// The pipet controller and the instance handler are stored before Initialize runs, because
        /// Initialize reads both fields (pipetControl null check, shared memory slot lookup).
        /// </summary>
        public MultiwellControl(
            IMultiwellScreen mainform,
            ISettingsControls settingsControls,
            IExperimentControls experimentControls,
            MultiwellSettings.enApplication application,
            ExperimentDefinitionSettings experimentDefinition,
            IPipetControl pipetController,
            ProgramInstanceHandler instanceHandler,
            IVelvaVia xPress
        ) : base(
            mainform,
            settingsControls,
            experimentControls) {
            pipetControl = pipetController;
            programInstanceHandler = instanceHandler;
            // The shared memory infos hold one entry per running program instance. They are
            // fetched here and passed on so Initialize can sync the headstage list before any
            // device is connected.
            Initialize(application, experimentDefinition, instanceHandler.GetSharedMemoryInfos(), xPress);
        }

        /// <summary>
        /// The order matters. Event subscriptions and phase callbacks come first, then device
        /// selection and connection. The data source is wired and the UI set from the clamp state
        /// only after a device may be connected, and the clamp-state event is subscribed last.
        /// </summary>
        protected sealed override void Initialize(
            MultiwellSettings.enApplication application,
            ExperimentDefinitionSettings definition,
            SharedMemoryInfo[] sharedMemoryInfos,
            IVelvaVia xPress
        ) {
            // The base class sets up velvaVia, the state, region and task handlers and the display
            // objects used below, so it must run first.
            base.Initialize(application, definition, sharedMemoryInfos, xPress);

            // Plate handler events are hooked now. The clamp-state event is only hooked at the end
            // of Initialize, after the clamp state has been read and applied once by hand.
            velvaVia.PlateHandler.EvtTactileSwitchState += OnVelvaViaPlateHandlerTactileSwitchState;
            velvaVia.PlateHandler.EvtUnidentifiedPlate += OnVelvaViaPlateHandlerUnidentifiedPlate;
            velvaVia.PlateHandler.EvtPlateEjected += OnVelvaViaPlateEjected;

            // Only constructed here. The stimulator settings and the region, state and task
            // handlers are passed in later by stimulationControl.Initialize, once a data source
            // and plate are known.
            stimulationControl = new StimulationControl(velvaVia.Stimulator, velvaVia.LedStimulator, velvaVia.DataSource);
            stimulationControl.EvtLedStimulatorDisconnected += OnLedStimulatorDisconnectWhileRunning;

            // The dilution series labels fill the dose list in the UI. The same labels are indexed
            // by dose index in the pipet, liquid-handler and wash-in phases.
            ExperimentControls.SetDilutionSeries(GetDilutionSeriesLabels());
            ExperimentControls.EvtCommand += OnExperimentControlsEvtCommand;
            ExperimentControls.Initialize(application);

            // The display starts out disconnected. It is marked connected below only when the
            // device and its temperature controller both report Connected.
            TemperatureDisplay = new TemperatureControlDisplay();
            TemperatureDisplay.EvtRequestTemperature += OnTemperatureRequested;
            TemperatureDisplay.EvtTemperatureSetPoint += OnTemperatureSetPoint;
            TemperatureDisplay.EvtEnableChanged += OnTemperatureControllerEnabledChanged;
            velvaVia.TemperatureControl.EvtState += OnTemperatureControllerStateChanged;
            InitializeTemperatureController();
            if (velvaVia.IsConnected && velvaVia.TemperatureControl.ConnectionState == enConnectionState.Connected)
                TemperatureDisplay.IsConnected = true;
            // The display's settings object is handed to MultiwellSettings so it is saved and
            // loaded with the other settings.
            MultiwellSettings.TemperatureControlDisplaySettings = TemperatureDisplay.Settings;

            // Each program instance publishes its headstage in shared memory. Here the Sysavik
            // device list is updated from those entries before any preferred-device check reads
            // it.
            var headstageInfos = sharedMemoryInfos.Select(i => i.HeadstageInfo).ToList();
            SharedMemoryInfoHelper.UpdateHeadstageInfosFromSharedMemoryInfos(velvaVia.AvailableSysavikDevices, headstageInfos);

            // From here on, dataSource is the device's data source. Its settings are handed to
            // both the application and the multiwell settings, and the digital event tool reads
            // that source's digital output stream.
            dataSource = velvaVia.DataSource;
            ApplicationControl.DataSourceSettings = dataSource.Settings;
            MultiwellSettings.DataSourceSettings = dataSource.Settings;
            digitalEventTool.Settings.SetInputStream(dataSource.Settings.OutputStreamDigitalData);

            // Forwards the state handler's remaining-seconds updates to the UI countdown.
            experimentStateHandler.EvtCountDownUpdate += OnCountDownUpdate;

            // Test and Control both start stimulation, and their stops stop it. The end of
            // every liquid phase also checks the stimulator stop.
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.TestStart,
                StartTestPhase);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.ControlStop,
                StopTestPhase);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.ControlStart,
                StartTestPhase);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.TestStop,
                StopTestPhase);
            // Pipetting, wash-in and liquid-handler starts each go to their own handler. Their
            // stops, as the comment above says, only check whether stimulation should end.
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.PipetStart,
                StartPipetPhase);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.PipetStop,
                CheckStimulatorStop);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.WashInStart,
                StartWashInPhase);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.WashInStop,
                CheckStimulatorStop);
            // The experiment's final state change does not stop at once. StartReportSheetPhase
            // logs the finish and runs PrepareStopExperiment, which saves results and starts
            // report generation or the stop.
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.ExperimentStop,
                StartReportSheetPhase);
            // A region change starts a background mux switch (multiplex plates only). Its end only
            // writes a log line, because the actual phase advance happens in
            // HandlePacketTimestampsBeforeNewPacket when the switch is reported finished.
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.ChangePlateRegionStart,
                StartChangePlateRegion);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.ChangePlateRegionStop,
                StopChangePlateRegion);
            // Dose changes close the files of the finished dose and open files for the next one.
            // See ChangeDose.
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.ChangeDoseStart,
                ChangeDose);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.PauseStart,
                StartPausePhase);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.PauseStop,
                StopPausePhase);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.LiquidHandlerStart,
                StartLiquidHandlerPhase);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.LiquidHandlerStop,
                CheckStimulatorStop);
            // Headstage boot and power-down are experiment phases of their own. Their handlers run
            // the slow device work on background tasks.
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.HeadstageBootStart,
                StartHeadstageBoot);
            experimentStateHandler.SetExperimentStateChange(
                EventStreamCreator.enExperimentStateChange.HeadstagePowerDownStart,
                StartHeadstagePowerDown);

            // Lets the operator pick a mux region in the overview display. The switch pauses and
            // resumes acquisition when it is running.
            MultiwellOverviewDisplay.EvtMuxChanged += OnMuxChanged;

            // deviceControl gathers the headstages, LED stimulators and liquid handlers. Its state
            // is checked right away and again on every EvtDeviceControlState event.
            deviceControl = new DeviceControl("MultiwellControlInit", GetFirmwarePath());
            deviceControl.SetVelvaVia(velvaVia);

            // With no injected controller, a new one scans with every server requirement set to
            // true. The static GetDeviceControl path asks only for the robot server.
            if (pipetControl == null) {
                pipetControl = new PipetControl();
                pipetControl.InitializeScan(initializeToDefault: true, needsOpentronsServer: true, needsBranelorControl: true, needsBranelorProtocol: true);
            }
            deviceControl.SetLiquidHandler(pipetControl);

            deviceControl.Experiment = MultiwellSettings.ExperimentDefinition;
            deviceControl.EvtDeviceControlState += OnDeviceControlState;

            // Checks the devices once before connecting. Passing false here, while the
            // event-driven path keeps the default true, is forwarded as the async argument of
            // ShowDeviceSelection.
            CheckDeviceControlState(deviceControl.GetState(), false);

            // When this instance's shared memory slot has an empty serial, the instance claims a
            // headstage. It takes the preferred device if one is set, otherwise the headstage the
            // code scanner last used. The preferred device gets the full four-field InfoHeadstage
            // only when it has a Sysavik serial.
            var preferredHeadstage = mainForm.GetPreferredMultiwellDevice();
            if (preferredHeadstage != null) {
                if (programInstanceHandler.GetSharedMemoryInfos()[programInstanceHandler.InstanceHandlerInstanceIndex].HeadstageInfo.Serial == "") {
                    var hs = string.IsNullOrEmpty(preferredHeadstage.SysavikSerial) ? new InfoHeadstage(preferredHeadstage.Serial) : new InfoHeadstage(preferredHeadstage.Serial, preferredHeadstage.ScuSerial, preferredHeadstage.SysavikSerial, preferredHeadstage.SysavikHeadstageConnectorIndex);
                    programInstanceHandler.NotifyDeviceEnabledChange(programInstanceHandler.InstanceHandlerInstanceIndex, hs, true);
                }
            }
            else {
                // The scanner may not exist yet, so its last-used ID can be null. Any exception is
                // shown in a message box from a thread-pool task, so Initialize does not block on
                // the dialog.
                try {
                    if (programInstanceHandler.GetSharedMemoryInfos()[programInstanceHandler.InstanceHandlerInstanceIndex].HeadstageInfo.Serial == "") {
                        programInstanceHandler.NotifyDeviceEnabledChange(
                            programInstanceHandler.InstanceHandlerInstanceIndex,
                            new InfoHeadstage(deviceControl.CodeScanner?.LastUsedHeadStageId), true);
                    }
                }
                catch (Exception ex) {
                    Task.Run(() => { MessageBox.Show("Couldn't set initial Headstage.\nMessage: " + ex.Message); });
                }
            }

            // Only the first preferred MEA device is connected. Its stimulator's tick, voltage
            // range and current range are then copied into the stimulator settings for this
            // application.
            foreach (var available in velvaVia.AvailableMultiwellDevices) {
                if (IsPreferredDeviceConnection(available))
                {
                    ConnectToMultiwellMeaDevice(available);
                    if (xPress.Stimulator?.Settings != null)
                    {
                        MultiwellSettings.ApplicationSettings.StimulatorSettings.SetStimulatorTickAndVoltageRange(
                            application,
                            xPress.Stimulator.Settings.Tick,
                            xPress.Stimulator.Settings.VoltageRange,
                            xPress.Stimulator.Settings.CurrentRange);
                    }
                    break;
                }
            }

            // The same search for Sysavik headstages. A match also creates the code scanner, so
            // `deviceControl.CodeScanner` is only set on this path.
            foreach (var available in velvaVia.AvailableSysavikDevices)
            {
                if (IsPreferredDeviceConnection(available))
                {
                    ConnectToMultiwellSysavikDevice(available);
                    if (xPress.Stimulator?.Settings != null)
                    {
                        MultiwellSettings.ApplicationSettings.StimulatorSettings.SetStimulatorTickAndVoltageRange(
                            application,
                            xPress.Stimulator.Settings.Tick,
                            xPress.Stimulator.Settings.VoltageRange,
                            xPress.Stimulator.Settings.CurrentRange);
                    }

                    // A fresh scanner is created with all of its handlers attached. It loads its
                    // settings from file before the initial headstage ID is set, so the file
                    // contents do not replace that ID.
                    deviceControl.CodeScanner = new CodeScannerControl(null);
                    deviceControl.CodeScanner.EvtDisConnectScanner += OnEvtDisConnectScanner;
                    programInstanceHandler.EvtPlateIdChanged += ProgramInstanceHandlerOnEvtPlateIdChanged;
                    deviceControl.CodeScanner.EvtNewLastUsedHsId += CodeScannerOnEvtNewLastUsedHsId;
                    deviceControl.CodeScanner.EvtUpdateAvailableHeadstageSerialNumbers += MwCOnEvtUpdateAvailableHeadstageSerialNumbers;
                    deviceControl.CodeScanner.EvtScannerDataReceived += CodeScannerOnEvtScannerDataReceived;
                    deviceControl.CodeScanner.Settings.EvtSetLastUsedMacAddressAutomatically += SettingsOnEvtSetLastUsedMacAddressAutomatically;
                    deviceControl.CodeScanner.Settings.FillPropertiesWithInfosFromFile();
                    deviceControl.CodeScanner.SetInitialLastUsedHeadStageId(available.SysavikSerial);
                    break;
                }
            }

            // Connects the first preferred LED stimulator, if any.
            foreach (var available in velvaVia.AvailableMultiwellLedStimDevices)
            {
                if (IsPreferredLedStimConnection(available))
                {
                    ConnectToLedStimDevice(available);
                    break;
                }
            }

            var multiwellDataSource = dataSource as IMultiwellDataSource;
            // True only for the Sysavik data source. Boot handler reset and plate layout readout
            // are Sysavik-only.
            var readingCorrectEnv = multiwellDataSource is { Settings: { SelectedDataSource: DataSourceSettings.enDataSource.MultiwellSysavik } };

            if (readingCorrectEnv) {
                // The boot handler exists only if a Sysavik device was just connected above, hence
                // the null check.
                headstageBootHandler?.Reset();
            }

            // ConnectDataSource removes the handlers before adding them, so running it again never
            // leaves duplicate subscriptions.
            ConnectDataSource();
            SetTaskState(enTask.SetupDataSource, enTaskState.Disabled);
            // Filter settings are read from the device only when it is connected.
            // UpdateHighPassFilter depends on them later.
            if (velvaVia.IsConnected) {
                InitializeDataSource();
                dataSource.ReadOutFilterSettings();
            }
            // Clamp state decides the initial UI. For Sysavik, the plate layout readout may return
            // a clamp state, which is used instead. A null result keeps the plate handler's own
            // value.
            if (dataSource.IsConnected) {
                velvaVia.PlateHandler.Initialize();
                var clampState = velvaVia.PlateHandler.GetClampState();

                if (readingCorrectEnv) {
                    clampState = ReadIncub8PlateLayout(true) ?? clampState;
                    MultiwellSettings.RecorderSettings.SysavikSerialNumber = velvaVia.SelectedHeadstageInfo.SysavikSerial;
                }
                // The touch pad and the plate movement offset are MEA-only settings and return
                // early for other sources.
                SetTouchPadState();
                ApplyPlateMovementOffset();
                SetTaskState(enTask.SetupDataSource, enTaskState.Running);
                // Only these four clamp states have a branch. For example, Closed runs the full
                // OnPlateInserted setup, and Open leaves only the data source setup task enabled.
                if (clampState == enClampState.Open) {
                    OnPlateEjected();
                }
                else if (clampState == enClampState.Closed) {
                    OnPlateInserted();
                }
                else if (clampState == enClampState.Moving) {
                    OnPlateMoving();
                }
                else if (clampState == enClampState.Unknown) {
                    OnPlateClampStateUnknown();
                }
            }
            else
                ExperimentControls.SetDataSourceConnected(false);
            MultiwellOverviewDisplay.SetMuxUIVisible(IsMultiplex());

            mainForm.SetStatusString(enStatusItem.Recorder, "Recorder: Not active");

            // Now that the data source and plate are known, stimulation gets its settings and the
            // region, state and task handlers.
            stimulationControl.Initialize(MultiwellSettings.ApplicationSettings.StimulatorSettings, MultiwellSettings.ApplicationSettings.LedStimulatorSettings, plateRegionHandler, experimentStateHandler, taskStateHandler);

            // LED stimulation UI appears only when an LED stimulator is connected and the
            // experiment definition asks for LED or Both stimulation.
            var ledStimInit = IsLedStimulatorPresent() && IsLedStimulationNeeded();
            SettingsControls.ShowLedStimItems(ledStimInit);
            ExperimentControls.SetLedStimulatorConnected(ledStimInit);

            // Only warns. An unsupported hardware combination does not stop initialization.
            CheckCompatibleHardware();

            // Syncs the temperature display with the controller's current connection state,
            // enabled state and set point.
            TemperatureDisplay.HandleControllerStateChanged(
                velvaVia.TemperatureControl.ConnectionState == enConnectionState.Connected,
                velvaVia.TemperatureControl.ControllerState == enControllerState.Enabled,
                velvaVia.TemperatureControl.GetSetPointTemperature());

            // PlateInfo is re-initialized with its own current layout.
            PlateInfo.Initialize(PlateInfo.PlateLayout);
            // Subscribed last, so clamp changes during initialization are handled only by the
            // explicit dispatch above.
            velvaVia.PlateHandler.EvtClampState += OnVelvaViaPlateHandlerClampState;
            // Each program instance writes its own instance index as the digital out bit.
            // ReadSettingsFromFile sets it again because loaded settings may change it.
            velvaVia.SetDigitalOutBit(programInstanceHandler.InstanceHandlerInstanceIndex);
        }

        /// <summary>
        /// Handles Automatic mac address search in the CodeScanner settings.
        /// An Eventhandler is fired in the CodeScannerSettings when a set of mac addresses is to be
        /// compared to what is saved in the file
        /// </summary>
        private void SettingsOnEvtSetLastUsedMacAddressAutomatically(CodeScannerSettings.SetLastUsedMacAddressAutomaticallyEventArgs e) {
            // Logs the outcome of the scanner settings' automatic MAC address match.
            AddLogfileEntry(e.Success
                ? "Automatically found scanner with mac address \"" + e.NewMacAddress + "\""
                : "No matching scanners have been found...");
        }

        /// <summary>
        /// Handles Connect/Disconnect events for the code scanner To show corresponding message
        /// in the MW-Screen logfile
        /// </summary>
        private void OnEvtDisConnectScanner(object sender, DisConnectedScannerEventArgs e) {
            // Connect and disconnect each log success or failure with the scanner's MAC address.
            // Other values are ignored.
            switch (e.DisOrConnect) {
                case enDisOrConnect.Connect:
                    AddLogfileEntry(e.Result.IsOK() ? "Connected to scanner with mac address: \"" + e.MacAddress + "\"."
                        : "Failed to connect to scanner with mac address: \"" + e.MacAddress + "\".");
                    break;
                case enDisOrConnect.Disconnect:
                    AddLogfileEntry(e.Result.IsOK() ? "Disconnected from scanner with mac address: \"" + e.MacAddress + "\"."
                        : "Failed to disconnect from scanner with mac address: \"" + e.MacAddress + "\".");
                    break;
            }
        }

        /// <summary>
        /// Fires when the codescanner was successfully read out the plate id and send it to the
        /// headstage
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgramInstanceHandlerOnEvtPlateIdChanged(object sender, SharedMemoryEventArgs e) {
            // The plate ID comes from this instance's own shared memory slot. The log shows the
            // scanner's last-used headstage ID next to it, and an open lab book dialog is
            // refreshed.
            rawDataFileRecorder.LabBook.PlateID = e.SharedMemoryInfos[programInstanceHandler.InstanceHandlerInstanceIndex].PlateId;
            AddLogfileEntry("PlateId " + LabBook.PlateID + " has been assigned to Headstage: " + deviceControl.CodeScanner.LastUsedHeadStageId);
            labBookSettingsDlg?.UpdatePlateIdTextBox();
        }

        private void CodeScannerOnEvtNewLastUsedHsId(object sender, LastHeadStageIdSetEventArgs e) { }

        #region EventHandlersVelvaVia

        /// <summary>
        /// Opening the headstage during acquisition ends the experiment or explore run and shows
        /// the given message.
        /// </summary>
        private void OnVelvaViaPlateEjected(object sender, EventArgs e) {
            StopExperimentOrExplore("Data acquisition stopped because headstage is open!");
        }

        /// <summary>
        /// Does nothing unless an experiment or explore run is active. It is like
        /// HandleDataSourceError but leaves dataSourceHasError unset, so StopExperiment and
        /// StopExplore still return the tasks to idle before they are disabled again here. With
        /// automatic boot it expects the Sysavik boot handler to exist.
        /// </summary>
        private void StopExperimentOrExplore(string msg) {
            if (IsExperimentActive() || IsExploreActive()) {
                if (velvaVia.DataSource.Settings.AutomaticHeadstageBoot) {
                    headstageBootHandler!.PowerDownHeadstage();
                }

                UpdateDataSourceSettingsDlg();

                if (IsExperimentActive()) {
                    PrepareStopExperiment();
                }
                if (IsExploreActive()) {
                    StopExplore();
                }

                // After stopping, the plate is locked and all acquisition tasks and settings are
                // disabled until a plate insert re-enables them.
                velvaVia.PlateHandler.SetLockState(enLockState.Locked);
                SetTaskState(enTask.Experiment, enTaskState.Disabled);
                SetTaskState(enTask.Explore, enTaskState.Disabled);
                SetTaskState(enTask.Stimulate, enTaskState.Disabled);
                mainForm.EnableSettingsIcons(false);
                SettingsControls.Enable(false);
                ExperimentControls.SetDataSourceConnected(velvaVia.DataSource.IsConnected);
                mainForm.ShowErrorPopup(msg);
            }
        }

        #endregion EventHandlersVelvaVia

        /// <summary>
        /// Tears down in order: base cleanup, the unidentified-plate dialog, plate and UI event
        /// handlers, stimulation and temperature display handlers. It then saves scanner settings
        /// if a scanner exists and detaches the data source handlers.
        /// </summary>
        public override void Finish() {
            base.Finish();
            mainForm.CloseUnidentifiedPlateDialog();

            velvaVia.PlateHandler.EvtTactileSwitchState -= OnVelvaViaPlateHandlerTactileSwitchState;
            velvaVia.PlateHandler.EvtUnidentifiedPlate -= OnVelvaViaPlateHandlerUnidentifiedPlate;
            ExperimentControls.EvtCommand -= OnExperimentControlsEvtCommand;
            stimulationControl.Finish();

            TemperatureDisplay.EvtRequestTemperature -= OnTemperatureRequested;
            TemperatureDisplay.EvtTemperatureSetPoint -= OnTemperatureSetPoint;
            TemperatureDisplay.EvtEnableChanged -= OnTemperatureControllerEnabledChanged;

            // The scanner, its settings and deviceControl may each be null, so every step is
            // null-conditional.
            deviceControl?.CodeScanner?.Settings?.SaveSettingsInFile();
            DisconnectDataSource();
        }

        /// <summary>
        /// The base disconnect runs first. The LED stimulator, which this class connects, is then
        /// disconnected on its own.
        /// </summary>
        public override void Disconnect() {
            base.Disconnect();
            velvaVia.DisconnectLedStimulator();
        }

        #region EventHandlersDataSource

        /// <summary>
        /// Runs for every electrode data packet. Free space is divided by 1024*1024 to get MiB and
        /// compared with 1024 MiB. With 900 MiB left during a running experiment, it logs, toggles
        /// the experiment off and shows a recorder error. The returned task is not awaited.
        /// </summary>
        protected override void OnElectrodeDataEvent(object sender, DataEventArgs e) {
            if (GetTaskState(enTask.Experiment) == enTaskState.Running && DiskFreeSpace.GetAvailableFreeBytes(MultiwellSettings.RecorderSettings.Path) / (1024L * 1024L) < 1024L) {
                AddLogfileEntry("Insufficient disk space.");
                OnExperimentStartStopClick();
                mainForm.ShowRecorderErrorDialog("Insufficient disk space."
                                                 + "Stopped experiment.");
            }

            // The packet is processed by the base class before any pending proceed request is
            // acted on.
            base.OnElectrodeDataEvent(this, e);

            // A manual skip with the test/control digital output enabled does not simply advance
            // the phase. In Control or Test the digital out bit is switched off, and in any other
            // phase the state handler starts the digital output. All three proceed flags are
            // cleared in both cases.
            if (proceedManually && dataSource.Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.TestControl].Enabled) {
                proceedManually = false;
                proceedAfterStartTrigger = false;
                proceedAfterStopTrigger = false;

                if (experimentStateHandler.CurrentExperimentPhase == ExperimentStateHandler.enExperimentPhase.Control || experimentStateHandler.CurrentExperimentPhase == ExperimentStateHandler.enExperimentPhase.Test) {
                    //Digital out and potentially stimulation are running, stop them
                    dataSource.StartStopDigitalOut(dataSource.Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.TestControl].Bit, false);
                    suppressAdditionalDigOuts = false;
                }
                else {
                    experimentStateHandler.StartDigOut();
                }
            }
            else if (proceedManually || proceedAfterStartTrigger || proceedAfterStopTrigger) {
                proceedManually = false;
                proceedAfterStartTrigger = false;
                proceedAfterStopTrigger = false;
                experimentStateHandler.ProceedToNextExperimentPhase(false);
                suppressAdditionalDigOuts = false;
            }
        }

        /// <summary>
        /// A start trigger counts only while the incubator plate is inserted. Otherwise the trigger
        /// warning dialog is shown, at most once until the flag is cleared.
        /// </summary>
        protected override void OnDataSourceRecordingStartTriggerFound(object sender, EventArgs e) {
            if (experimentStateHandler.IncubatorPlateInserted) {
                proceedAfterStartTrigger = true;
            }
            else if (!missingTriggerDuringRemovedIncubatorPlate) {
                mainForm.ShowTriggerWarningDlg();
                missingTriggerDuringRemovedIncubatorPlate = true;
            }
        }

        /// <summary>
        /// Same rule as the start trigger: the flag is set only with the plate inserted, otherwise
        /// the warning is shown at most once.
        /// </summary>
        protected override void OnDataSourceRecordingStopTriggerFound(object sender, EventArgs e) {
            if (experimentStateHandler.IncubatorPlateInserted) {
                proceedAfterStopTrigger = true;
            }
            else if (!missingTriggerDuringRemovedIncubatorPlate) {
                mainForm.ShowTriggerWarningDlg();
                missingTriggerDuringRemovedIncubatorPlate = true;
            }
        }

        /// <summary>
        /// Holds the data source lock so the inserted state and the trigger warning flag change
        /// together with packet handling. On insert with a digital-in test timer or the
        /// test/control digital out enabled, the data source resumes waiting for the start trigger.
        /// </summary>
        public void SetIncubatorPlateInserted(bool incubatorPlateInserted) {
            lock (dataSource.LockObject) {
                experimentStateHandler.IncubatorPlateInserted = incubatorPlateInserted;
                ExperimentControls.SetSysavikPlateInserted(incubatorPlateInserted);
                missingTriggerDuringRemovedIncubatorPlate = false;
                if (incubatorPlateInserted && ((MultiwellSettings.ExperimentSettings.HasCommonPhaseTiming &&
                                                MultiwellSettings.ExperimentSettings.CommonPhaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.DigitalIn)
                                               || MultiwellSettings.DataSourceSettings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.TestControl].Enabled)) {
                    dataSource.ResumeWaitingForStartTrigger();
                }
            }
        }

        /// <summary>
        /// Runs before each packet with its time range. It advances phase timing, checks headstage
        /// boot progress and handles a running plate region switch. While a switch is ongoing or
        /// has just finished it returns false without calling the base handler.
        /// </summary>
        protected override bool HandlePacketTimestampsBeforeNewPacket(long from, long to, bool isActualDataPacket = true) {
            if (GetTaskState(enTask.Experiment) == enTaskState.Running) {
                experimentStateHandler.UpdateExperimentPhaseWithNewPacket(from);
            }

            // Headstage Boot Stuff
            if (headstageBootHandler != null) {
                // Boot progress is evaluated for every packet but acted on only for real data
                // packets. The first one after boot completes logs it and either advances the
                // experiment phase or turns on analysis for explore.
                var bootProgress = headstageBootHandler.EvaluateBootProgress(from, to);
                if (isActualDataPacket && bootProgress.BootState == HeadstageBootHandler.enBootState.Running &&
                    bootProgress.FirstPacketAfterBoot) {
                    AddLogfileEntry("Finished Headstage Boot");
                    if (GetTaskState(enTask.Experiment) == enTaskState.Running) {
                        ProceedToNextExperimentPhase(false);
                    }
                    else if (GetTaskState(enTask.Explore) == enTaskState.Running) {
                        ApplicationControl.AnalyzeData = true;
                    }
                    // Cleared on the returned progress so the finish is logged and acted on once.
                    bootProgress.FirstPacketAfterBoot = false;
                }
                else if (isActualDataPacket && bootProgress.FirstPacketInBoot) {
                    AddLogfileEntry("Waiting for headstage filter");
                }
            }

            //Plate Switch stuff
            var switchProgress = plateRegionHandler.EvaluateSwitchProgress(to);
            // The first packet of a switch restarts the current phase's start time at this
            // packet's start.
            if (switchProgress.FirstPacketInSwitch) {
                experimentStateHandler.SetCurrentPhaseStartTimeStamp(from, true);
            }

            // During a switch, the packet still advances currentPacketTo and the phase's elapsed
            // time by its length (to - from). For a packet from 1000 to 1500 that adds 500, but
            // the packet is not handed to the base class.
            if (switchProgress.SwitchProgress == PlateRegionHandler.enSwitchProgress.Ongoing) {
                MultiwellOverviewDisplay.SetPlateSwitchProgress(switchProgress.SwitchPercentage);
                currentPacketTo = to;
                experimentStateHandler.IncrementElapsedTime(to - from);
                return false;
            }
            // When the switch ends during a ChangePlateRegion phase, the packet length is counted
            // and the next phase starts at this packet's end. In every case the application gets
            // the new region with this packet's end time.
            if (switchProgress.SwitchProgress == PlateRegionHandler.enSwitchProgress.JustFinished) {
                MultiwellOverviewDisplay.HidePlateSwitchOverlay();
                if (experimentStateHandler.CurrentExperimentPhase == ExperimentStateHandler.enExperimentPhase.ChangePlateRegion) {
                    experimentStateHandler.IncrementElapsedTime(to - from);
                    experimentStateHandler.ProceedToNextExperimentPhase(false);
                    experimentStateHandler.SetCurrentPhaseStartTimeStamp(to, false);
                }

                ApplicationControl.SetCurrentPlateRegion(plateRegionHandler.CurrentPlateRegion, to);
                currentPacketTo = to;
                return false;
            }

            return base.HandlePacketTimestampsBeforeNewPacket(from, to);
        }

        /// <summary>
        /// Forwards the remaining seconds of the timed phase to the experiment controls.
        /// </summary>
        private void OnCountDownUpdate(object sender, ExperimentStateHandler.CountDownUpdateEventArgs e) {
            ExperimentControls.SetCurrentPhaseCountDown(e.Seconds);
        }

        /// <summary>
        /// Both test and control starts use this handler. Dose index and timestamp are ignored, and
        /// stimulation decides for itself whether to start.
        /// </summary>
        private void StartTestPhase(int doseIndex, long timeStamp) {
            CheckStimulatorStart();
        }

        private void StopTestPhase(int doseIndex, long timeStamp) {
            CheckStimulatorStop(doseIndex, timeStamp);
        }

        private void StopPausePhase(int doseIndex, long timeStamp) {
            CheckStimulatorStop(doseIndex, timeStamp);
        }

        /// <summary>
        /// Skips the boot when the data source is powered and linked and either is an MEA source or
        /// is a Sysavik source whose boot state is already Running. Otherwise it boots on a
        /// thread-pool task, with startAcquisition true for any dose after the first.
        /// </summary>
        private void StartHeadstageBoot(int doseIndex, long timeStamp) {
            var multiwellDataSource = dataSource as IMultiwellDataSource;
            if (multiwellDataSource != null && multiwellDataSource.IsPowered && multiwellDataSource.IsLinked) {
                if(multiwellDataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA ||
                   multiwellDataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik && headstageBootHandler.CurrentBootState == HeadstageBootHandler.enBootState.Running) return;
            }

            // The continuation polls the boot state every 50 ms until Running. It gives up if the
            // headstage is powering down or off. Nothing waits on the continuation.
            Task.Run(async () => await BootHeadstageUntilLinked(doseIndex > 0))
                .ContinueWith(async t => {
                    while (headstageBootHandler.CurrentBootState != HeadstageBootHandler.enBootState.Running) {
                        if (headstageBootHandler.CurrentBootState == HeadstageBootHandler.enBootState.PoweringDown || headstageBootHandler.CurrentBootState == HeadstageBootHandler.enBootState.Off) {
                            return;
                        }
                        await Task.Delay(50);
                    }
                });
        }

        /// <summary>
        /// startTimer is true for every dose but the last. With 4 dilution labels, dose indexes 0
        /// to 2 pass true and index 3 passes false. After power-down the experiment moves to the
        /// next phase.
        /// </summary>
        private void StartHeadstagePowerDown(int doseIndex, long timeStamp) {
            Task.Run(() => PowerDownHeadstage(doseIndex < GetDilutionSeriesLabels().Count - 1))
                .ContinueWith(t => ProceedToNextExperimentPhase(false));
        }

        #endregion EventHandlersDataSource

        private void CheckStimulatorStop(int doseIndex, long timeStamp) {
            stimulationControl.CheckStimulatorStop();
        }

        /// <summary>
        /// Reached on the ExperimentStop state change. Logs the finish and runs the full stop
        /// preparation.
        /// </summary>
        private void StartReportSheetPhase(int doseIndex, long timeStamp) {
            AddLogfileEntry("Experiment finished");
            PrepareStopExperiment();
        }

        /// <summary>
        /// Marks compounds whose dose series is used up as finished in the recorders and lists the
        /// others in the status bar. A compound is checked by its first well's series: count equal
        /// to currentDoseIndex means finished, larger means still active. With 3 doses and
        /// currentDoseIndex 3 it is finished. Compounds without wells are skipped.
        /// </summary>
        private void StopFinishedCompounds(int doseIndex) {
            var activeCompounds = new List<int>();

            // A single-file recording has only one recorder index, so file-level calls use index 0
            // while the finished check still compares against currentDoseIndex.
            if (MultiwellSettings.ExperimentDefinition.Recording == ExperimentDefinitionSettings.enRecording.SingleFile)
                doseIndex = 0;

            foreach (var compound in MultiwellSettings.ExperimentSettings.Compounds)
            {
                var wellIDs = compound.WellIDs;
                if (wellIDs.Count > 0) {
                    var series = compound.WellSeries(wellIDs[0]);
                    if (series.Count == currentDoseIndex) {
                        rawDataFileRecorder.SetCompoundFinished(compound.InternalCompoundID,
                            experimentStateStream.Stream, experimentStateHandler.GetExperimentStateID(EventStreamCreator.enExperimentStateChange.ExperimentStop), currentPacketTo, doseIndex);
                        if (cutoutRecorder.Settings.RecordCutouts) {
                            cutoutRecorder.SetCompoundFinished(compound.InternalCompoundID,
                                experimentStateStream.Stream, experimentStateHandler.GetExperimentStateID(EventStreamCreator.enExperimentStateChange.ExperimentStop), currentPacketTo, doseIndex);
                        }
                    }
                    else if (series.Count > currentDoseIndex)
                        activeCompounds.Add(compound.InternalCompoundID);
                }
            }

            ShowFilesInRecorderStatusString(activeCompounds, doseIndex);
        }

        /// <summary>
        /// The control label only checks stimulation, with no log entry or pipet dialog here.
        /// Wash-out and real doses log a message worded by experiment type and open the pipet
        /// dialog, which may advance at once (see ShowDlgPipette).
        /// </summary>
        private void StartPipetPhase(int doseIndexLocal, long startTimeStampLocal) {
            var label = GetDilutionSeriesLabels()[doseIndexLocal];
            CheckStimulatorStart();

            var alias = ExperimentAliasGenerator.GetExperimentAliases(MultiwellSettings.ExperimentDefinition.Experiment);
            if (label == DilutionSeries.ControlLabel) { }
            else if (label == DilutionSeries.WashOutLabel) {
                AddLogfileEntry(MultiwellSettings.ExperimentDefinition.Experiment == ExperimentDefinitionSettings.enExperiment.CompoundTesting ? "Washing out compounds" : "Washing out");
                ShowDlgPipette();
            }
            else {
                AddLogfileEntry(MultiwellSettings.ExperimentDefinition.Experiment == ExperimentDefinitionSettings.enExperiment.CompoundTesting ? "Applying dose: " + label : $"Preparing for {alias.Dose} {label}");
                ShowDlgPipette();
            }
        }

        /// <summary>
        /// The robot path for a dose. If either the robot server or the protocol server is not
        /// Connected, it falls back to manual handling. At dose 0 the robot is prepared on a
        /// background task, and later doses are applied by the robot.
        /// </summary>
        private void StartLiquidHandlerPhase(int doseIndex, long startTimeStamp) {
            var label = GetDilutionSeriesLabels()[doseIndex];
            CheckStimulatorStart();

            if (pipetControl.BranelorProtocolServerState != enBranelorProtocolServerConnectionState.Connected ||
                pipetControl.OpentronsServerState != enOpentronsServerConnectionState.Connected) {
                ApplyDoseAfterLiquidHandlerDisconnect(doseIndex, startTimeStamp);
                return;
            }

            if (doseIndex == 0) {
                // A protocol that is waiting for input, paused or cancelled has to be stopped
                // before the robot can be reconfigured, so it takes the longer preparation path.
                if (pipetControl.CurrentRunState == enProtocolRunState.WaitingForInput || pipetControl.CurrentRunState == enProtocolRunState.Paused
                                                                                    || pipetControl.CurrentRunState == enProtocolRunState.Cancelled) {
                    Task.Run(PrepareRunningLiquidHandlerForExperiment);
                }
                else {
                    Task.Run(PrepareLiquidHandlerForExperiment);
                }
            }
            else {
                ApplyDoseWithLiquidHandler(label);
            }
        }

        /// <summary>
        /// Shows a blocking message with the robot, server and protocol states. Dose 0 just
        /// advances to the next phase, while later doses fall back to the manual pipet phase for
        /// the same dose index.
        /// </summary>
        private void ApplyDoseAfterLiquidHandlerDisconnect(int doseIndex, long startTimeStamp) {
            MessageBox.Show($"Liquid Handler Robot not ready. RobotState: {pipetControl.OpentronsServerState}, ServerState: {pipetControl.BranelorProtocolServerState}, ProtocolState: {pipetControl.CurrentRunState}" +
                            $"{Environment.NewLine}Falling back to manual pipetting!",
                        "Robot Not Ready",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);

            //Fall back to manual pipetting
            if (doseIndex > 0) {
                StartPipetPhase(doseIndex, startTimeStamp);
            } else {
                ProceedToNextExperimentPhase(false);
            }
        }

        /// <summary>
        /// Opens a progress dialog on the calling thread, then runs the dose on the thread pool.
        /// Success or failure is logged (failures also show a popup), and the phase advances only
        /// if the experiment is still running, so a stop made meanwhile is not undone.
        /// </summary>
        private void ApplyDoseWithLiquidHandler(string doseLabel) {
            AddLogfileEntry("Applying dose with liquid handler: " + doseLabel);
            mainForm.ShowLiquidHandlerDialog(pipetControl, "Liquid Handling in progress for " + doseLabel);

            Task.Run(
                async () =>
                {
                    var result = await pipetControl.ApplyNextDose();

                    if (result.IsOK())
                        AddLogfileEntry("Finished applying dose");
                    else
                    {
                        AddLogfileEntry("Dose application failed: " + result.Message);
                        mainForm.ShowErrorPopup("Dose application failed: " + result.Message);
                    }

                    if (GetTaskState(enTask.Experiment) == enTaskState.Running) {
                        ProceedToNextExperimentPhase(false);
                    }
                });
        }

        /// <summary>
        /// Warns that the robot may move, stops it and waits without limit for a closed door. It
        /// then starts the application and waits up to 2 minutes for WaitingForInput. A failure
        /// stops the experiment, and because StopExperiment leaves the task idle or disabled, the
        /// final check then skips the phase advance.
        /// </summary>
        private async Task PrepareRunningLiquidHandlerForExperiment() {
            MessageBox.Show("The robot is currently waiting for input and needs to be stopped before it can be reconfigured. This might lead to a robot movement, please stay clear!",
                "Stopping Robot",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

            await pipetControl.Stop();

            if (pipetControl.DoorState == enDoorState.Open) {
                mainForm.ShowLiquidHandlerDialog(pipetControl, "Waiting for Liquid Handler");
                ResultTuple door = await pipetControl.WaitForDoorClose(System.Threading.Timeout.InfiniteTimeSpan);
                if (!door.IsOK()) {
                    MessageBox.Show($"Failure waiting for door closing! {door.Message}",
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
                    StopExperiment();
                }

                mainForm.CloseLiquidHandlerDialog();
            }

            // StartApplication is not awaited. Waiting for the run state is what tells when the
            // robot is ready.
            Task.Run(() => pipetControl.StartApplication());
            var result = await pipetControl.WaitForRunState(enProtocolRunState.WaitingForInput,
                TimeSpan.FromMinutes(2));
            if (!result.IsOK()) {
                MessageBox.Show($"Failure stopping the robot! {result.Message}",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
                StopExperiment();
            }

            if (GetTaskState(enTask.Experiment) == enTaskState.Running) {
                ProceedToNextExperimentPhase(false);
            }
        }

        /// <summary>
        /// Same as PrepareRunningLiquidHandlerForExperiment without the initial stop, and the wait
        /// for WaitingForInput has no time limit.
        /// </summary>
        private async Task PrepareLiquidHandlerForExperiment() {
            if (pipetControl.DoorState == enDoorState.Open) {
                mainForm.ShowLiquidHandlerDialog(pipetControl, "Waiting for Liquid Handler");
                ResultTuple door = await pipetControl.WaitForDoorClose(System.Threading.Timeout.InfiniteTimeSpan);
                if (!door.IsOK()) {
                    MessageBox.Show($"Failure waiting for door closing! {door.Message}",
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
                    StopExperiment();
                }

                mainForm.CloseLiquidHandlerDialog();
            }

            Task.Run(() => pipetControl.StartApplication());
            var result = await pipetControl.WaitForRunState(enProtocolRunState.WaitingForInput,
                System.Threading.Timeout.InfiniteTimeSpan);
            if (!result.IsOK()) {
                MessageBox.Show($"Failure waiting for liquid handling stop! {result.Message}",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
                StopExperiment();
            }

            if (GetTaskState(enTask.Experiment) == enTaskState.Running) {
                ProceedToNextExperimentPhase(false);
            }
        }

        /// <summary>
        /// Closes one dose and opens the next. It writes the dose stop event and, for multi-file
        /// recording, finishes this dose's files. It then increments currentDoseIndex, finishes
        /// used-up compounds, opens the next dose's files and writes its start event, all before
        /// the phase advance at the end.
        /// </summary>
        private void ChangeDose(int doseIndex, long timestamp) {
            var doseLabel = GetCurrentDoseLabelForEvent();
            SetDoseStopEvent(doseLabel, timestamp);

            if (MultiwellSettings.ExperimentDefinition.Recording == ExperimentDefinitionSettings.enRecording.MultiFile) {
                AddLogfileEntry("Writing results to file");
                // Discarding new data keeps packets out while results are written. The flag is
                // cleared once all results files for this dose are saved.
                dataSource.Discard = true;

                // Wait until data has been analyzed!!!
                var lastTimeStamp = ApplicationControl.GetLastAnalyzedTimestamp();
                // Blocks the calling thread, checking every 100 ms, until analysis has reached
                // lastAnalysisStopTimestamp. Results saved any earlier would miss the last
                // analyzed data.
                while (lastTimeStamp < lastAnalysisStopTimestamp)
                {
                    Console.WriteLine("Waiting for analysis to finish: " + lastTimeStamp + " vs. " + lastAnalysisStopTimestamp);
                    Task.Delay(100).Wait();
                    lastTimeStamp = ApplicationControl.GetLastAnalyzedTimestamp();
                }

                // Stopping the recorders under writeData keeps a packet write from overlapping the
                // file close.
                lock (writeData) {
                    rawDataFileRecorder.Stop();
                    if (cutoutRecorder.Settings.RecordCutouts) {
                        cutoutRecorder.Stop();
                    }
                }

                // One results file per recorder info of the dose being closed. Compounds no longer
                // defined are skipped.
                foreach (var recorderInfo in recorderInfos[doseIndex].Values) {
                    var compound = MultiwellSettings.ExperimentSettings.Compounds.FirstOrDefault(x => x.InternalCompoundID == recorderInfo.InternalCompoundID);

                    // Do not record results for compounds that are not active (not defined)
                    if (compound == null)
                        continue;

                    var doseLabelsFromDoseIndex = compound.GetDoseLabelsAtIndex(doseIndex).ToList();
                    var doseLabelsForRecorderInfo = recorderInfo.WellIDs.SelectMany(x => compound.WellSeries(x)).Select(x => x.Label).Distinct();

                    // Only dose labels present at this dose index and also in the series of this
                    // recorder's wells are saved. At this index, labels {A, B} against well series
                    // {B, C} give a save range of {B}.
                    var doseLabelsForRecordingRanges = doseLabelsFromDoseIndex.Intersect(doseLabelsForRecorderInfo).ToList();

                    SaveResultsToFile(recorderInfo.FileNames.ResultsFile, recorderInfo.InternalCompoundID,
                        recorderInfo.PlateRegion, recorderInfo.WellIDs, doseLabelsForRecordingRanges);
                }

                dataSource.Discard = false;
            }

            // The increment is atomic because other threads read currentDoseIndex. doseIndex then
            // takes the new value, so the file calls below target the next dose.
            Interlocked.Increment(ref currentDoseIndex);
            doseIndex = currentDoseIndex;
            StopFinishedCompounds(doseIndex);

            if (MultiwellSettings.ExperimentDefinition.Recording == ExperimentDefinitionSettings.enRecording.MultiFile) {
                // A missing plate ID is written as "undefined" in the new file set.
                rawDataFileRecorder.UpdateFileWriter(recorderInfos, PlateInfo, LabBook.PlateID ?? "undefined", doseIndex);
                rawDataFileRecorder.Start(ApplicationControl.ExperimentGuid, doseIndex);
                if (cutoutRecorder.Settings.RecordCutouts) {
                    cutoutRecorder.UpdateFileWriter(recorderInfos, PlateInfo, LabBook.PlateID ?? "undefined", doseIndex);
                    cutoutRecorder.Start(ApplicationControl.ExperimentGuid, doseIndex);
                }
                foreach (var recorderInfo in recorderInfos[doseIndex].Values) {
                    SaveSettingsToFile(recorderInfo.FileNames.SettingsFile, recorderInfo.PlateRegion);
                }
            }

            ExperimentControls.SetActiveDose(doseIndex);

            //Set Start Event for next dose
            doseLabel = GetCurrentDoseLabelForEvent();
            SetDoseStartEvent(doseLabel, timestamp);

            //Proceed to next Phase
            experimentStateHandler.ProceedToNextExperimentPhase(false);
        }

        private void CheckStimulatorStart() {
            stimulationControl.CheckStimulatorStart();
        }

        /// <summary>
        /// WashInDuration is divided by 1,000,000 for the log. For example, 300,000,000 is logged
        /// as 300 s. The message says wash-out for the wash-out label and wash-in otherwise, or
        /// names a manual phase when no timer is used.
        /// </summary>
        private void StartWashInPhase(int doseIndexLocal, long startTimeStampLocal) {
            var timing = MultiwellSettings.ExperimentSettings.GetPhaseTimingForDoseIndex(doseIndexLocal);

            if (timing.WashInTimer == ExperimentSettings.enPhaseTimer.Timer) {
                if (GetDilutionSeriesLabels()[doseIndexLocal] == DilutionSeries.WashOutLabel) {
                    AddLogfileEntry("Starting Wash-Out Time for " + (timing.WashInDuration / 1000000) + " s");
                }
                else {
                    AddLogfileEntry("Starting Wash-In Time for " + (timing.WashInDuration / 1000000) + " s");
                }
            }
            else {
                if (GetDilutionSeriesLabels()[doseIndexLocal] == DilutionSeries.WashOutLabel) {
                    AddLogfileEntry("Manual Wash-Out Time");
                }
                else {
                    AddLogfileEntry("Manual Wash-In Time");
                }
            }

            CheckStimulatorStart();
        }

        /// <summary>
        /// When the test phase is timed by digital input or the test/control digital out is
        /// enabled, the pause waits for the start trigger. Otherwise it uses this dose's pause
        /// timer (duration divided by 1,000,000 for the log) or is manual.
        /// </summary>
        private void StartPausePhase(int doseIndexLocal, long startTimeStampLocal) {
            if ((MultiwellSettings.ExperimentSettings.HasCommonPhaseTiming &&
                 MultiwellSettings.ExperimentSettings.CommonPhaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.DigitalIn)
                    || MultiwellSettings.DataSourceSettings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.TestControl].Enabled) {
                AddLogfileEntry("Pause. Waiting for measurement start trigger");
            }
            else {
                var timing = MultiwellSettings.ExperimentSettings.GetPhaseTimingForDoseIndex(doseIndexLocal);
                if (timing.PauseTimer == ExperimentSettings.enPhaseTimer.Timer) {
                    AddLogfileEntry("Pause for " + (timing.PauseDuration / 1000000) + " s");
                }
                else {
                    AddLogfileEntry("Manual Pause");
                }
            }

            CheckStimulatorStart();
        }

        /// <summary>
        /// Order matters. Result files and events are set up first, the headstage is booted if
        /// needed, then analysis and recorders start. The state becomes Running only after that,
        /// and the first phase advance comes last.
        /// </summary>
        protected override void StartExperiment() {
            LogfileTextBox.AddBlank();
            experimentLog.ClearLog();

            dataSourceHasError = false;
            // The plate stays unlocked while the experiment runs. Every stop path locks it again.
            velvaVia.PlateHandler.SetLockState(enLockState.Unlocked);


            UpdateRecorderFileName();

            // Multi-file recording gets one set of recorder infos per dose index, and single-file
            // recording has index 0 only. Index 0 always supplies the first settings and raw data
            // files.
            if (MultiwellSettings.ExperimentDefinition.Recording == ExperimentDefinitionSettings.enRecording.MultiFile) {
                var alias = ExperimentAliasGenerator.GetExperimentAliases(MultiwellSettings.ExperimentDefinition.Experiment);
                recorderInfos = RecorderConfigurator.GenerateMultiRecorderInfos(rawDataFileRecorder.Settings,
                    MultiwellSettings.ExperimentSettings, plateRegionHandler, PlateInfo, alias.Dose);
            }
            else {
                recorderInfos = RecorderConfigurator.GenerateRecorderInfos(rawDataFileRecorder.Settings,
                    MultiwellSettings.ExperimentSettings.Compounds, plateRegionHandler, PlateInfo);
            }

            foreach (var recorderInfo in recorderInfos[0].Values) {
                SaveSettingsToFile(recorderInfo.FileNames.SettingsFile, recorderInfo.PlateRegion);
            }

            // The state stream is rebuilt for each experiment so event IDs and labels match the
            // current dose plan.
            experimentStateStream.Entities.Clear();

            CreateExperimentStateEvents();
            CreateDoseEvents();

            // A Sysavik headstage that is off or unlinked is booted synchronously before
            // acquisition, and the caller blocks until it is linked.
            var multiwellDataSource = dataSource as IMultiwellDataSource;
            if (multiwellDataSource != null) {
                if (!multiwellDataSource.IsPowered || !multiwellDataSource.IsLinked) {
                    Task.Run(() => BootHeadstageUntilLinked(false)).Wait();
                }
            }

            dataSource.ReadOutFilterSettings();

            MultiwellOverviewDisplay.AllowActiveStateChange(false);
            MultiwellOverviewDisplay.ClearMultiwellPanel();

            // A new GUID per experiment labels every recorder file of this run, including those
            // opened later in ChangeDose.
            ApplicationControl.ExperimentGuid = Guid.NewGuid();
            ApplicationControl.ResetResultsStructure(true);
            ApplicationControl.Start(CardioNeuroBase.enStart.Experiment);

            // InitializeLedEventStream rebuilds the LED stream only while the experiment task is
            // not Running, which still holds here because Running is set just below.
            InitializeLedEventStream();

            SetRecorderStreams();
            rawDataFileRecorder.UpdateFileWriter(recorderInfos, PlateInfo, LabBook.PlateID ?? "undefined", 0);
            rawDataFileRecorder.Start(ApplicationControl.ExperimentGuid, 0);
            if (cutoutRecorder.Settings.RecordCutouts) {
                cutoutRecorder.UpdateFileWriter(recorderInfos, PlateInfo, LabBook.PlateID ?? "undefined", 0);
                cutoutRecorder.Start(ApplicationControl.ExperimentGuid, 0);
            }

            // Start events are stamped at timestamp 0, the start of the recording.
            SetExperimentStateEvent(EventStreamCreator.enExperimentStateChange.ExperimentStart, 0);
            SetDoseStartEvent(GetCurrentDoseLabelForEvent(), 0);

            SetTaskState(enTask.Experiment, enTaskState.Running);

            stimulationControl.StartExperiment();

            if (plateRegionHandler.FilterWaitInProgress)
                MultiwellOverviewDisplay.ShowPlateSwitchOverlay();

            // Clears leftover flags from the last run before the first phase is entered at
            // timestamp 0.
            ResetExperimentFlowStatusFields();

            experimentStateHandler.SetCurrentPhaseStartTimeStamp(0, true);
            ProceedToNextExperimentPhase(false);

            ShowFilesInRecorderStatusString(recorderInfos[0].Values.Select(x => x.InternalCompoundID).Distinct().ToList(), 0);
            mainForm.SetStatusString(enStatusItem.DataSource, "Data source: Active");
            UpdateLedStimulatorAutoSyncControls();
            ledStimulatorSettingsDlg?.EnableControls(false);
        }

        /// <summary>
        /// Joins the raw data file names of the given compounds at this dose index with " | ". For
        /// files a and b the builder holds "a | b | ". Removing two characters from Length - 3
        /// drops " |", leaving "a | b " after "Recorder: ". An empty list gives "Recorder: ".
        /// </summary>
        private void ShowFilesInRecorderStatusString(List<int> activeCompounds, int doseIndex) {
            StringBuilder sb = new StringBuilder();
            foreach (int compoundID in activeCompounds)
            {
                foreach (RecorderInfo x in recorderInfos[doseIndex].Values.Where(x => x.InternalCompoundID == compoundID))
                {
                    sb.Append(Path.GetFileNameWithoutExtension(x.FileNames.RawDataFile));
                    sb.Append(" | ");
                }
            }
            if (sb.Length >= 3)
                sb.Remove(sb.Length - 3, 2);
            mainForm.SetStatusString( enStatusItem.Recorder,"Recorder: " + sb);
        }

        /// <summary>
        /// Ends the current phase and writes the dose and experiment stop events at the last packet
        /// end, then stops stimulation and closes the recorders under writeData. It then saves
        /// results and either starts report generation or stops the acquisition. A second call
        /// while one is running returns at once.
        /// </summary>
        protected override void PrepareStopExperiment() {
            if (isStopping)
                return;

            isStopping = true;

            // Discarding incoming data keeps new packets out of the files being closed. It is
            // cleared again only in the branch without report generation.
            dataSource.Discard = true;

            var stopEventTimestamp = currentPacketTo;

            experimentStateHandler.StopCurrentExperimentPhase(stopEventTimestamp);

            //Set Stop Event for current Dose
            var doseLabel = GetCurrentDoseLabelForEvent();

            SetDoseStopEvent(doseLabel, stopEventTimestamp);

            SetExperimentStateEvent(EventStreamCreator.enExperimentStateChange.ExperimentStop, stopEventTimestamp);

            stimulationControl.PrepareStopExperiment();

            lock (writeData) {
                rawDataFileRecorder.Stop();
                if (cutoutRecorder.Settings.RecordCutouts) {
                    cutoutRecorder.Stop();
                }
            }

            if (MultiwellSettings.ExperimentDefinition.Recording == ExperimentDefinitionSettings.enRecording.MultiFile) {
                // For multi-file recording, only the current dose's results are saved, and only if
                // currentDoseIndex is within recorderInfos. Otherwise nothing is saved here. The
                // dose labels are filtered the same way as in ChangeDose.
                if (recorderInfos.Count > currentDoseIndex) {
                    foreach (var recorderInfo in recorderInfos[currentDoseIndex].Values) {
                        var compound = MultiwellSettings.ExperimentSettings.Compounds.FirstOrDefault(x => x.InternalCompoundID == recorderInfo.InternalCompoundID);

                        // Do not record results for compounds that are not active (not defined)
                        if (compound == null)
                            continue;

                        var doseLabelsFromDoseIndex = compound.GetDoseLabelsAtIndex(currentDoseIndex).ToList();
                        var doseLabelsForRecorderInfo = recorderInfo.WellIDs.SelectMany(x => compound.WellSeries(x)).Select(x => x.Label).Distinct();

                        var doseLabelsForRecordingRanges = doseLabelsFromDoseIndex.Intersect(doseLabelsForRecorderInfo).ToList();

                        SaveResultsToFile(recorderInfo.FileNames.ResultsFile, recorderInfo.InternalCompoundID,
                            recorderInfo.PlateRegion, recorderInfo.WellIDs, doseLabelsForRecordingRanges);
                    }
                }
            }
            else if (recorderInfos.Count > 0) {
                foreach (var recorderInfo in recorderInfos[0].Values) {
                    SaveResultsToFile(recorderInfo.FileNames.ResultsFile, recorderInfo.InternalCompoundID,
                        recorderInfo.PlateRegion, recorderInfo.WellIDs);
                }
            }

            // With report sheets enabled, the stop continues through report generation. Otherwise
            // a connected multiwell data source is told to stop, and in any other case
            // StopExperiment runs directly.
            if (MultiwellSettings.ApplicationSettings.ReportSheetSettings.Enabled) {
                mainForm.StartReportGeneration();
            }
            else {
                dataSource.Discard = false;

                SetTaskState(enTask.Experiment, enTaskState.Stopping);
                if (dataSource.IsConnected && dataSource is IMultiwellDataSource)
                    dataSource.Stop();
                else {
                    AddLogfileEntry("Experiment stopped");
                    StopExperiment();
                }
            }
            // Cleared before the mux overlay and robot stop, so those last steps are not covered
            // by the guard.
            isStopping = false;

            if (PlateInfo.IsMultiplexPlate()) {
                MultiwellOverviewDisplay.HidePlateSwitchOverlay();
                MultiwellOverviewDisplay.SetMuxUIVisible(true);
            }

            // For robot pipetting, the robot is stopped and not awaited.
            if (MultiwellSettings.ExperimentDefinition.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot)
                pipetControl.Stop();
        }

        /// <summary>
        /// Returns to a clean state: plate treated as inserted, trigger warning reset, flow flags
        /// cleared, pipet dialog closed, analysis stopped. After a data source error both tasks
        /// stay disabled and stimulation is not stopped here. Otherwise the experiment task is set
        /// to idle or disabled by the liquid-handler state.
        /// </summary>
        protected override void StopExperiment() {
            experimentStateHandler.IncubatorPlateInserted = true;
            ExperimentControls.SetSysavikPlateInserted(true);
            missingTriggerDuringRemovedIncubatorPlate = false;
            ResetExperimentFlowStatusFields();
            mainForm.FinishPipetDialog();

            ApplicationControl.Stop();
            if (dataSourceHasError) {
                SetTaskState(enTask.Explore, enTaskState.Disabled);
                SetTaskState(enTask.Experiment, enTaskState.Disabled);
            }
            else {
                SetExperimentIdle();
                SetTaskState(enTask.Explore, enTaskState.Idle);
                stimulationControl.StopExperiment();
            }

            MultiwellOverviewDisplay.AllowActiveStateChange(true);
            SetResultsExportEnabledState(true);
            velvaVia.PlateHandler.SetLockState(enLockState.Locked);
            mainForm.SetStatusString(enStatusItem.Recorder, "Recorder: Not active");
            mainForm.SetStatusString(enStatusItem.DataSource, "Data source: Not active");
            UpdateLedStimulatorAutoSyncControls();
            ledStimulatorSettingsDlg?.EnableControls(true);
        }

        /// <summary>
        /// Starts explore at dose 0. Analysis runs at once only when there is no boot handler or
        /// the headstage has already booted. Otherwise HandlePacketTimestampsBeforeNewPacket turns
        /// it on after the first packet that follows the boot.
        /// </summary>
        protected override void StartExplore() {
            velvaVia.PlateHandler.SetLockState(enLockState.Unlocked);
            MultiwellOverviewDisplay.AllowActiveStateChange(false);
            MultiwellOverviewDisplay.ClearMultiwellPanel();
            ApplicationControl.SetCurrentDoseIndex(0);
            ApplicationControl.ResetResultsStructure(true);
            ApplicationControl.Start(CardioNeuroBase.enStart.Explore);
            if (headstageBootHandler == null || headstageBootHandler.CurrentBootState == HeadstageBootHandler.enBootState.Running) {
                ApplicationControl.AnalyzeData = true;
            }
            ApplicationControl.SetCurrentPlateRegion(plateRegionHandler.CurrentPlateRegion, 0);
            dataSourceHasError = false;

            SetTaskState(enTask.Explore, enTaskState.Running);
            mainForm.SetStatusString(enStatusItem.DataSource, "Data source: Active");
            UpdateLedStimulatorAutoSyncControls();

            // During a running filter wait the switch overlay is shown. Otherwise the current
            // region is marked as visited now.
            if (plateRegionHandler.FilterWaitInProgress)
                MultiwellOverviewDisplay.ShowPlateSwitchOverlay();
            else
                plateRegionHandler.CurrentPlateRegion.Visited = true;

            UpdateDataSourceSettingsDlg();
        }

        /// <summary>
        /// Stops acquisition and analysis, then runs post-dose analysis on the current region's
        /// wells. Tasks become idle unless a data source error disabled them. With automatic
        /// headstage boot, the headstage is powered down and the stimulator stopped.
        /// </summary>
        protected override void StopExplore() {
            velvaVia.DataSource.Stop();
            ApplicationControl.Stop();
            ApplicationControl.AnalyzeData = false;
            ApplicationControl.PerformPostDoseAnalysis(plateRegionHandler.CurrentPlateRegion.Wells, false);
            if (dataSourceHasError) {
                SetTaskState(enTask.Explore, enTaskState.Disabled);
                SetTaskState(enTask.Experiment, enTaskState.Disabled);
            }
            else {
                SetTaskState(enTask.Explore, enTaskState.Idle);
                SetExperimentIdle();
            }
            MultiwellOverviewDisplay.AllowActiveStateChange(true);
            SetResultsExportEnabledState(false);
            velvaVia.PlateHandler.SetLockState(enLockState.Locked);
            mainForm.SetStatusString(enStatusItem.DataSource, "Data source: Not active");
            UpdateLedStimulatorAutoSyncControls();

            if (dataSource.Settings.AutomaticHeadstageBoot) {
                PowerDownHeadstage(false);
                velvaVia.Stimulator.Stop();
            }

            UpdateDataSourceSettingsDlg();
        }

        /// <summary>
        /// On device reconnect, the data source is re-initialized and the UI set from the clamp
        /// state. Unlike Initialize there is no branch for Moving. Stimulation is reconnected and
        /// the temperature controller is re-initialized only if it is still disconnected.
        /// </summary>
        protected override void OnXpressConnect() {
            AddLogfileEntry("Device connected");
            if (dataSource != null)
                InitializeDataSource();
            if (dataSource != null && dataSource.IsConnected) {
                ExperimentControls.SetDataSourceConnected(true);
                var clampState = velvaVia.PlateHandler.GetClampState();
                if (clampState == enClampState.Open) {
                    OnPlateEjected();
                }
                else if (clampState == enClampState.Closed) {
                    OnPlateInserted();
                }
                else if (clampState == enClampState.Unknown) {
                    OnPlateClampStateUnknown();
                }
            }

            stimulationControl.ConnectStimulator();

            if (velvaVia.TemperatureControl.ConnectionState == enConnectionState.Disconnected)
                InitializeTemperatureController();
            else
                TemperatureDisplay.HandleControllerStateChanged(
                    velvaVia.TemperatureControl.ConnectionState == enConnectionState.Connected,
                    velvaVia.TemperatureControl.ControllerState == enControllerState.Enabled,
                    velvaVia.TemperatureControl.GetSetPointTemperature());
        }

        /// <summary>
        /// If no data source error was already handled, a running experiment is shown in the report
        /// sheet phase and stopped, or explore is stopped. The data source is then finished and
        /// every acquisition task disabled, whatever the earlier state.
        /// </summary>
        protected override void OnXpressDisconnect() {
            AddLogfileEntry("Device disconnected");
            if (!dataSourceHasError) {
                if (IsExperimentActive()) {
                    AddLogfileEntry("Experiment stopped");
                    ExperimentControls.SetTaskState(enTask.Experiment, enTaskState.Running, ExperimentStateHandler.enExperimentPhase.ReportSheet);
                    PrepareStopExperiment();
                }
                else if (IsExploreActive()) {
                    SetTaskState(enTask.Explore, enTaskState.Stopping);
                    AddLogfileEntry("Data Acquisition stopped");
                    StopExplore();
                }
            }
            dataSource.Finish();
            SetTaskState(enTask.Explore, enTaskState.Disabled);
            SetTaskState(enTask.Experiment, enTaskState.Disabled);
            SetTaskState(enTask.SetupDataSource, enTaskState.Disabled);
            ExperimentControls.SetDataSourceConnected(false);
            stimulationControl.DisconnectStimulator();
            mainForm.CloseUnidentifiedPlateDialog();
        }

        /// <summary>
        /// Connects LED stimulation, builds the LED settings from the stimulator's info and shows
        /// the LED UI only if the experiment definition uses LED stimulation.
        /// </summary>
        protected override void OnLedStimConnect() {
            stimulationControl.ConnectLedStimulator();
            MultiwellSettings.ApplicationSettings.LedStimulatorSettings.Initialize(velvaVia.LedStimulator.StimulatorInfo);
            var ledStimConnected = IsLedStimulationNeeded();
            SettingsControls.ShowLedStimItems(ledStimConnected);
            ExperimentControls.SetLedStimulatorConnected(ledStimConnected);
            ApplicationControl.RawDataDisplay.InitializeLeds(velvaVia.LedStimulator.StimulatorInfo.Leds);
        }

        /// <summary>
        /// True for LED and for Both stimulation definitions.
        /// </summary>
        private bool IsLedStimulationNeeded() {
            return MultiwellSettings.ExperimentDefinition.Stimulation == ExperimentDefinitionSettings.enStimulation.LED || MultiwellSettings.ExperimentDefinition.Stimulation == ExperimentDefinitionSettings.enStimulation.Both;
        }

        /// <summary>
        /// The disconnect popup appears only if LED stimulation was starting or running. The LED UI
        /// is hidden in any case.
        /// </summary>
        protected override void OnLedStimDisconnect() {
            if (GetTaskState(enTask.StimulateLed) == enTaskState.Running || GetTaskState(enTask.StimulateLed) == enTaskState.Starting) {
                ShowLedStimulatorDisconnectMessage();
            }

            SettingsControls.ShowLedStimItems(false);
            ExperimentControls.SetLedStimulatorConnected(false);
            stimulationControl.DisconnectLedStimulator();
        }

        /// <summary>
        /// Raised by stimulationControl. The popup is shown only during an active experiment.
        /// </summary>
        private void OnLedStimulatorDisconnectWhileRunning(object sender, EventArgs e) {
            if (IsExperimentActive()) {
                ShowLedStimulatorDisconnectMessage();
            }
        }

        /// <summary>
        /// Builds one event per LED. Its channels are the wells listed for that LED in the stimulus
        /// definition, in ascending well order and labelled from PlateInfo. An LED without listed
        /// wells gets an empty channel set. With no LED stimulator connected the stream stays
        /// empty.
        /// </summary>
        private void InitializeLedEventStream() {
            if (GetTaskState(enTask.Experiment) != enTaskState.Running) {
                ledStimulationStream.Entities.Clear();
                if (!velvaVia.LedStimulator.IsConnected) {
                    return;
                }

                foreach (var led in velvaVia.LedStimulator.StimulatorInfo.Leds) {
                    var cycle = new InfoEvent();
                    cycle.ID = led.ID;
                    cycle.Label = led.Name;
                    cycle.RawDataType = enRawDataType.Int32;
                    cycle.SourceChannels = new Dictionary<int, InfoChannel>();
                    if (MultiwellSettings.ApplicationSettings.LedStimulatorSettings.StimulusDefinition.ActiveWells.ContainsKey(led.ID)) {
                        foreach (var well in MultiwellSettings.ApplicationSettings.LedStimulatorSettings.StimulusDefinition.ActiveWells[led.ID].OrderBy(x => x)) {
                            var newChannel = new InfoChannel();
                            newChannel.ID = well;
                            newChannel.Label = PlateInfo.Wells[well].Label;
                            cycle.SourceChannels.Add(well, newChannel);
                        }
                    }

                    ledStimulationStream.Entities.Add(cycle);
                }
            }
        }

        /// <summary>
        /// An async void UI handler, so each command runs until its first await and control then
        /// returns to the caller. Unlisted commands are ignored.
        /// </summary>
        private async void OnExperimentControlsEvtCommand(object sender, CommandEventArgs e) {
            switch (e.Command) {
                case enCommand.ExperimentStartStop:
                    await OnExperimentStartStopClick();
                    break;

                case enCommand.ExplorerStartStop:
                    await OnExploreStartStopClick();
                    break;

                case enCommand.StimulationStartStop:
                    await StimulationStartStopClick();
                    break;

                // The skip is logged only for timer-driven phases. It is ignored while the
                // headstage boots, and otherwise takes effect on the next electrode data packet.
                case enCommand.SkipCurrentExperimentPhase:
                {
                    var timing = MultiwellSettings.ExperimentSettings.GetPhaseTimingForDoseIndex(currentDoseIndex);
                    if (IsTimedExperimentPhase(timing, experimentStateHandler.CurrentExperimentPhase)) {
                        AddLogfileEntry("Manually proceeded to next experiment phase");
                    }

                    if (headstageBootHandler != null && headstageBootHandler.IsBooting) {
                        return;
                    }
                    proceedManually = true;
                    break;
                }

                case enCommand.PlateInsertEject:
                    PlateInsertEjectClick();
                    break;

                case enCommand.RemoveInsertIncubatorPlate:
                    await RemoveInsertIncubatorPlateClick();
                    break;

                case enCommand.LedStimulationStartStop:
                    await LedStimulationStartStopClick();
                    break;
                case enCommand.MeaXpress:
                    await ShowPipetWizard();
                    break;
            }
        }

        /// <summary>
        /// Toggles the incubator plate state only while the experiment is running or waiting for a
        /// trigger, under the data source lock. Taking the plate out opens the device scan dialog.
        /// </summary>
        public async Task RemoveInsertIncubatorPlateClick() {
            lock (dataSource.LockObject) {
                switch (GetTaskState(enTask.Experiment)) {
                    case enTaskState.Running:
                    case enTaskState.WaitingForTrigger:
                        SetIncubatorPlateInserted(!experimentStateHandler.IncubatorPlateInserted);
                        if (!experimentStateHandler.IncubatorPlateInserted) {
                            mainForm.ShowScanIncub8DevicesDlg();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// True only for phases that run on a timer: Control and Test by the test timer, WashInTime
        /// and Pause by their own timers. Every other phase returns false.
        /// </summary>
        private bool IsTimedExperimentPhase(PhaseTimingSettings timing, ExperimentStateHandler.enExperimentPhase phase) {
            switch (phase) {
                case ExperimentStateHandler.enExperimentPhase.Control:
                case ExperimentStateHandler.enExperimentPhase.Test:
                    return timing.TestPhaseTimer == ExperimentSettings.enPhaseTimer.Timer;

                case ExperimentStateHandler.enExperimentPhase.WashInTime:
                    return timing.WashInTimer == ExperimentSettings.enPhaseTimer.Timer;

                case ExperimentStateHandler.enExperimentPhase.Pause:
                    return timing.PauseTimer == ExperimentSettings.enPhaseTimer.Timer;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Replayed files and doses without a pipet phase advance at once. A multiplex plate with
        /// per-region pipetting shows the dialog for the current region's wells, and null means the
        /// whole plate.
        /// </summary>
        private void ShowDlgPipette() {
            var timing = MultiwellSettings.ExperimentSettings.GetPhaseTimingForDoseIndex(currentDoseIndex);

            if (dataSource is FileReplayerDataSource || !timing.HasPipetPhase) {
                ProceedToNextExperimentPhase(false);
                return;
            }

            if (IsMultiplex() && timing.PipetPhase == ExperimentSettings.enPipetPhase.PerRegion) {
                Console.Write("current region: ID: " + plateRegionHandler.CurrentPlateRegion.ID + " Mux: " + plateRegionHandler.CurrentPlateRegion.InternalPlateMux + " wells: " + plateRegionHandler.CurrentPlateRegion.Wells.Count);
                mainForm.ShowPipetDialog(currentDoseIndex, plateRegionHandler.CurrentPlateRegion.Wells);
            }
            else {
                mainForm.ShowPipetDialog(currentDoseIndex, null);
            }
        }

        /// <summary>
        /// Called when the user finishes pipetting, passing true where every other caller in this
        /// class passes false.
        /// </summary>
        public void OnPipetFinishedClick() {
            ProceedToNextExperimentPhase(true);
        }

        /// <summary>
        /// Allows a single dialog through the static IsShowing flag, and a second click only brings
        /// it to the front. Controls are enabled only when no experiment is active and the
        /// headstage is linked.
        /// </summary>
        public override void SettingsStimulatorClick() {
            if (!StimulatorSettingsDlg.IsShowing) {
                stimulatorSettingsDlg = new StimulatorSettingsDlg(MultiwellSettings.ApplicationSettings.StimulatorSettings, PlateInfo, (List<Compound>)MultiwellSettings.ExperimentSettings.Compounds, application,
                    StimulatorConfigurator.GetStimulatorInfo(velvaVia.Stimulator), MultiwellSettings.ExperimentSettings);

                stimulatorSettingsDlg.EnableControls(!IsExperimentActive() && IsHeadstageLinked());
                stimulatorSettingsDlg.EvtDownloadStimulusClicked += OnStimulatorSettingsDlgEvtDownloadStimulusClicked;
                stimulatorSettingsDlg.EvtLoadAsciiStimulus += OnStimulatorSettingsDlgEvtLoadAsciiStimulus;
                stimulatorSettingsDlg.Closed += OnStimulatorSettingsDlgClosed;
                stimulatorSettingsDlg.Show();
            }
            else {
                stimulatorSettingsDlg.BringToFront();
            }
        }

        /// <summary>
        /// The file is read on the thread pool. ConfigureAwait(true) resumes on the UI context for
        /// the dialogs. Post-import checks may reject the stimulus or correct it; a non-empty
        /// message after a successful check lists the corrections as a warning.
        /// </summary>
        private async void OnStimulatorSettingsDlgEvtLoadAsciiStimulus(object sender, EventArgs e) {
            using (var dlg = new OpenFileDialog()) {
                dlg.Title = "Select ASCII file for import";
                dlg.Filter = "ASCII file (*.dat)|*.dat";
                if (dlg.ShowDialog() == DialogResult.OK) {
                    var reader = new StimulationAsciiFileReader();
                    // ReSharper disable once AsyncConverter.AsyncWait
                    var importResult = await Task.Run(() => reader.ImportFile(dlg.FileName)).ConfigureAwait(true);

                    if (importResult.Result.IsOK()) {
                        var (result, stimulus) = StimulatorConfigurator.PerformPostImportChecks(importResult, velvaVia.Stimulator);
                        if (!result.IsOK()) {
                            DlgError.Show("Error Importing ASCII File", result.Message);
                            return;
                        }
                        if (stimulus.IsValid) {
                            stimulatorSettingsDlg?.DisplayLoadedAsciiStimulus(stimulus);
                        }
                        if (!string.IsNullOrEmpty(result.Message)) {
                            MessageBox.Show(result.Message, "Corrected Incompatible Values", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    } else {
                        DlgError.Show("Error Importing ASCII File", "An error occurred while reading the file " + dlg.FileName + ":\n\n" + importResult.Result.Message);
                    }
                }
            }
        }

        public async Task StimulationStartStopClick() {
            await stimulationControl.StimulationStartStop();
        }

        /// <summary>
        /// Downloads the stimulus only when no experiment is running and the device is connected.
        /// </summary>
        private void OnStimulatorSettingsDlgEvtDownloadStimulusClicked(object sender, EventArgs obj) {
            if (GetTaskState(enTask.Experiment) != enTaskState.Running && velvaVia.IsConnected) {
                stimulationControl.DownloadStimulus();
            }
        }

        private void OnStimulatorSettingsDlgClosed(object sender, EventArgs e) {
            ((StimulatorSettingsDlg)sender).EvtDownloadStimulusClicked -= OnStimulatorSettingsDlgEvtDownloadStimulusClicked;
            ((StimulatorSettingsDlg)sender).Closed -= OnStimulatorSettingsDlgClosed;
            // Clearing the field lets a later click create a new dialog.
            stimulatorSettingsDlg = null;
        }

        /// <summary>
        /// Returns if the LED stimulator has no info. In standalone mode with no LEDs, a 96-well
        /// single-LED layout with one blue LED (color 0, 0, 255) is created so the dialog has
        /// something to edit. Only one dialog is allowed, and its controls are locked during an
        /// experiment.
        /// </summary>
        public override void SettingsLedStimulatorClick(bool standalone = false) {
            if (velvaVia.LedStimulator.StimulatorInfo == null) {
                return;
            }
            if (!MultiwellSettings.ApplicationSettings.LedStimulatorSettings.HasDefinition()) {
                MultiwellSettings.ApplicationSettings.LedStimulatorSettings.Initialize(velvaVia.LedStimulator.StimulatorInfo);
            }
            if (!LedStimulatorConfigDlg.IsShowing) {
                if (standalone && velvaVia.LedStimulator.StimulatorInfo.Leds.Count == 0) {
                    velvaVia.LedStimulator.StimulatorInfo.Initialize96Well1Leds();
                    velvaVia.LedStimulator.StimulatorInfo.Leds.Add(new InfoLed(0) {
                        Name = "Blue",
                        Wavelength = 123,
                        MaxCurrent = 1000 * 100_000L
                    });
                    velvaVia.LedStimulator.StimulatorInfo.Leds[0].Color[0] = 0;
                    velvaVia.LedStimulator.StimulatorInfo.Leds[0].Color[1] = 0;
                    velvaVia.LedStimulator.StimulatorInfo.Leds[0].Color[2] = 255;
                    MultiwellSettings.ApplicationSettings.LedStimulatorSettings.Initialize(velvaVia.LedStimulator.StimulatorInfo);
                }

                ledStimulatorSettingsDlg = new LedStimulatorConfigDlg(MultiwellSettings.ApplicationSettings.LedStimulatorSettings, (List<Compound>)MultiwellSettings.ExperimentSettings.Compounds, velvaVia.LedStimulator.StimulatorInfo, standalone);

                ledStimulatorSettingsDlg.EnableControls(!IsExperimentActive());
                UpdateLedStimulatorAutoSyncControls();
                ledStimulatorSettingsDlg.EvtDownloadStimulusClicked += OnLedStimulatorSettingsDlgEvtDownloadStimulusClicked;
                ledStimulatorSettingsDlg.EvtDownloadStimulusStart += OnLedStimulatorSettingsDlgEvtStart;
                ledStimulatorSettingsDlg.EvtDownloadStimulusStop += OnLedStimulatorSettingsDlgEvtStop;
                ledStimulatorSettingsDlg.EvtSyncOutAutoDetectRequested += OnLedStimulatorSettingsDlgEvtSyncOutAutoDetectRequested;
                ledStimulatorSettingsDlg.Show();
            }
            else {
                ledStimulatorSettingsDlg.BringToFront();
            }
        }

        /// <summary>
        /// The start and stop events both toggle the same start/stop method, so the stimulator's
        /// current state decides which happens.
        /// </summary>
        private async void OnLedStimulatorSettingsDlgEvtStop(object sender, EventArgs e) {
            await stimulationControl.LedStimulationStartStop();
        }

        private async void OnLedStimulatorSettingsDlgEvtStart(object sender, EventArgs e) {
            await stimulationControl.LedStimulationStartStop();
        }

        /// <summary>
        /// Runs only when no explore, experiment or LED stimulation is active and the data source
        /// is a multiwell source. The data source handlers are detached during detection and
        /// reattached afterwards, and the LED stimulus is downloaded again. The stored assignment
        /// is replaced only on success, and the dialog gets the result either way.
        /// </summary>
        private void OnLedStimulatorSettingsDlgEvtSyncOutAutoDetectRequested(object sender, EventArgs e) {
            if (!IsExploreActive() && !IsExperimentActive() && !IsLedStimulationActive() && velvaVia.DataSource is IMultiwellDataSource ds) {
                Task.Run(
                    () =>
                    {
                        DisconnectDataSource();

                        var syncOutAndInInputDetector = new LedSyncOutToDigInDetector();
                        var (result, detectedSyncOutToDigitalInAssignment) =
                            syncOutAndInInputDetector.AutoDetectSyncOuts(velvaVia.LedStimulator, ds);
                        syncOutAndInInputDetector.Dispose();

                        ConnectDataSource();
                        stimulationControl.DownloadLedStimulus();

                        if (result.IsOK()) {
                            MultiwellSettings.ApplicationSettings.LedStimulatorSettings.SyncOutToDigInAssignment.Clear();
                            foreach (var assignment in detectedSyncOutToDigitalInAssignment) {
                                MultiwellSettings.ApplicationSettings.LedStimulatorSettings.SyncOutToDigInAssignment.Add(
                                    assignment.Key, assignment.Value);
                            }
                        }

                        ledStimulatorSettingsDlg.SetSyncOutAutoDetectResults(result, MultiwellSettings.ApplicationSettings.LedStimulatorSettings.SyncOutToDigInAssignment);
                    });
            }
        }

        /// <summary>
        /// Downloads the LED stimulus only when no experiment is running and the stimulator is
        /// connected.
        /// </summary>
        private void OnLedStimulatorSettingsDlgEvtDownloadStimulusClicked(object sender, EventArgs e) {
            if (GetTaskState(enTask.Experiment) != enTaskState.Running &&
                velvaVia.LedStimulator.IsConnected) {
                stimulationControl.DownloadLedStimulus();
            }
        }

        /// <summary>
        /// The 100 ms delay gives the stimulator state time to change before the auto-sync controls
        /// are enabled or disabled from it.
        /// </summary>
        public async Task LedStimulationStartStopClick() {
            await stimulationControl.LedStimulationStartStop();
            await Task.Delay(100);
            UpdateLedStimulatorAutoSyncControls();
        }

        /// <summary>
        /// Auto-sync is offered only when the LED stimulator and the device are both connected and
        /// no explore, experiment or LED stimulation is active.
        /// </summary>
        private void UpdateLedStimulatorAutoSyncControls() {
            ledStimulatorSettingsDlg?.EnableAutoSyncControls(
                velvaVia.LedStimulator != null &&
                velvaVia.LedStimulator.IsConnected &&
                velvaVia.IsConnected &&
                !IsExperimentActive() &&
                !IsExploreActive() &&
                !IsLedStimulationActive());
        }

        public bool IsLedStimulatorPresent() {
            return velvaVia.LedStimulator?.IsConnected ?? false;
        }

        /// <summary>
        /// Shown for a disconnect during an active experiment or while LED stimulation starts or
        /// runs.
        /// </summary>
        private void ShowLedStimulatorDisconnectMessage() {
            var message = "The LED stimulator was disconnected while running!" + Environment.NewLine +
                          Environment.NewLine;
            message +=
                "If this was not intended, please check the USB and power connection to the LED stimulator. ";
            mainForm.ShowErrorPopup(message);
        }

        /// <summary>
        /// The running state is read before the base call changes it. A start with a required lab
        /// book checks the plate ID first. Sysavik needs a non-empty ID that verifies as a plate ID
        /// after adding "MWP", else it blocks. MEA only warns when the ID is empty, and any other
        /// source asks for OK.
        /// </summary>
        public override async Task OnExperimentStartStopClick() {
            bool experimentRunningOrWaiting = GetTaskState(enTask.Experiment) == enTaskState.Running ||
                                              GetTaskState(enTask.Experiment) == enTaskState.WaitingForTrigger;
            if (LabBook.IsRequired && !experimentRunningOrWaiting) {
                if (MultiwellSettings.DataSourceSettings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik) {
                    if (string.IsNullOrEmpty(MultiwellSettings.LabBook.PlateID) || CodeScannerControlBase.VerifyData("MWP" + MultiwellSettings.LabBook.PlateID).Item1 is not enScannerDataType.PlateId) {
                        if (MessageBox.Show("While PlateId is required, you cannot start an experiment without a PlateId.\nWould you like to open the LabBook?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes) {
                            ShowLabBookDialog(true, true);
                        }

                        return;
                    }
                }
                else if (MultiwellSettings.DataSourceSettings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA) {
                    if (string.IsNullOrEmpty(MultiwellSettings.LabBook.PlateID)) {
                        if (MessageBox.Show("While PlateId is required, you shouldn't start an experiment without a PlateId.\nWould you like to continue anyways?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) {
                            return;
                        }
                    }
                }
                else {
                    if (MessageBox.Show("You've checked that a PlateID is required, but none could be found.", "No PlateId found", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) != DialogResult.OK) {
                        return;
                    }
                }
            }

            // Cleared before every start or stop so extra digital outs are allowed again.
            suppressAdditionalDigOuts = false;
            await base.OnExperimentStartStopClick();

            // A click while running or waiting stops the experiment. A start whose next phase is
            // Control, with the test/control digital out enabled, downloads the digital output for
            // that phase's duration.
            if (experimentRunningOrWaiting)
                HandleStopExperimentClick();
            else {
                var nextPhase = experimentStateHandler.NextExperimentPhase;
                if (MultiwellSettings.DataSourceSettings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.TestControl].Enabled && nextPhase == ExperimentStateHandler.enExperimentPhase.Control) {
                    ExperimentStateHandlerOnEvtDownloadDigitalOut(this, new ExperimentStateHandler.DigOutEventArgs(experimentStateHandler.NextExperimentPhaseDuration));
                }
            }
        }

        protected override void StopTriggeredExperiment() {
            base.StopTriggeredExperiment();
            HandleStopExperimentClick();
        }

        /// <summary>
        /// With automatic boot and a powered headstage, a background task waits for acquisition
        /// Finished before powering down, while the stop runs on the caller's thread. The wait is
        /// only entered if explore or the experiment is still active when the task runs.
        /// </summary>
        private void HandleStopExperimentClick() {
            if (dataSource.Settings.AutomaticHeadstageBoot) {
                var multiwellDataSource = dataSource as MultiwellDataSource;
                if (multiwellDataSource != null && multiwellDataSource.IsPowered) {
                    Task.Run(() => {
                        if (IsExploreActive() || IsExperimentActive()) {
                            waitForFinished.Reset();
                            waitForFinished.WaitOne();

                            headstageBootHandler!.PowerDownHeadstage();
                        }
                    });
                }
            }
            PrepareStopExperiment();

            ExperimentControls.SetDataSourceConnected(velvaVia.DataSource.IsConnected);
            UpdateDataSourceSettingsDlg();
        }

        /// <summary>
        /// Extra start steps after the base ones: prepare the stimulator, boot the headstage, apply
        /// the high-pass filter, then update the UI.
        /// </summary>
        protected override void AddPrepareActionsForExperiment(ExperimentStartHandler startHandler) {
            base.AddPrepareActionsForExperiment(startHandler);
            startHandler.AddPrepareAction(new PrepareStimulator(stimulationControl));
            startHandler.AddPrepareAction(new BootHeadstage(headstageBootHandler, dataSource, velvaVia));
            startHandler.AddPrepareAction(new ApplyHighPassFilter(dataSource, plateRegionHandler, headstageBootHandler));
            startHandler.AddPrepareAction(new UpdateUI(MultiwellSettings, PlateInfo, mainForm, MultiwellOverviewDisplay, ExperimentControls));
        }

        /// <summary>
        /// Acts on the state the base call has set. When starting with a multiwell source, the boot
        /// and region handlers are reset to timestamp 0. An unlinked headstage is booted first,
        /// with analysis left off until its first packet after boot, and the filter is applied
        /// before manual acquisition starts. Stopping halts the data source.
        /// </summary>
        public override async Task OnExploreStartStopClick() {
            await base.OnExploreStartStopClick();

            if (GetTaskState(enTask.Explore) == enTaskState.Starting && velvaVia.IsConnected) {
                if (dataSource is IMultiwellDataSource multiwellDataSource) {
                    headstageBootHandler?.ResetToTimestamp(0);
                    if (!multiwellDataSource.IsPowered || !multiwellDataSource.IsLinked) {
                        await BootHeadstageUntilLinked(false);
                        UpdateHighPassFilter();
                        plateRegionHandler.ResetToTimestamp(0);
                        ApplicationControl.AnalyzeData = false;
                        dataSource.StartManual();
                    }
                    else {
                        UpdateHighPassFilter();
                        plateRegionHandler.ResetToTimestamp(0);
                        dataSource.StartManual();
                    }
                    ExperimentControls.SetDataSourceConnected(false);
                }
            }
            else if (GetTaskState(enTask.Explore) == enTaskState.Stopping) {
                ExperimentControls.SetDataSourceConnected(false);
                dataSource.Stop();
                if (IsMultiplex())
                    MultiwellOverviewDisplay.HidePlateSwitchOverlay();
            }
        }

        /// <summary>
        /// Unsubscribing first makes this safe to call again without double events. The direct cast
        /// means a data source that does not implement IMultiwellDataSource throws
        /// InvalidCastException here.
        /// </summary>
        private void ConnectDataSource() {
            DisconnectDataSource();
            velvaVia.DataSource.EvtElectrodeData += OnElectrodeDataEvent;
            velvaVia.DataSource.EvtAuxiliaryData += OnAuxiliaryDataEvent;
            velvaVia.DataSource.EvtDigitalData += OnDigitalDataEvent;
            velvaVia.DataSource.Settings.EvtReset += OnDataSourceSettingsEvtReset;
            velvaVia.DataSource.EvtAcquisitionState += OnDataSourceEvtAcquisitionState;
            ((IMultiwellDataSource)velvaVia.DataSource).EvtDeviceError += OnMultiwellDataSourceError;
        }

        private void DisconnectDataSource() {
            velvaVia.DataSource.EvtElectrodeData -= OnElectrodeDataEvent;
            velvaVia.DataSource.EvtAuxiliaryData -= OnAuxiliaryDataEvent;
            velvaVia.DataSource.EvtDigitalData -= OnDigitalDataEvent;
            velvaVia.DataSource.Settings.EvtReset -= OnDataSourceSettingsEvtReset;
            velvaVia.DataSource.EvtAcquisitionState -= OnDataSourceEvtAcquisitionState;
            ((IMultiwellDataSource)velvaVia.DataSource).EvtDeviceError -= OnMultiwellDataSourceError;
        }

        /// <summary>
        /// Logs the device error with the local date and time, then hands it to
        /// HandleDataSourceError.
        /// </summary>
        private void OnMultiwellDataSourceError(object sender, MultiwellDataSource.DeviceErrorArgs e) {
            var message = "An error occurred during data acquisition:" +
                          "Time of occurrence: " +
                          DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "\r\n" +
                          "Error message: " + e.Message + "\r\n" +
                          "Please restart your Multiwell device.";
            AddLogfileEntry(message);
            HandleDataSourceError();
        }

        /// <summary>
        /// Only the first error during an active run acts. Setting dataSourceHasError before
        /// stopping makes StopExperiment and StopExplore leave the tasks disabled, and later errors
        /// are ignored until the flag is cleared by a new start.
        /// </summary>
        private void HandleDataSourceError() {
            if (!dataSourceHasError) {
                if (IsExperimentActive() || IsExploreActive()) {
                    dataSourceHasError = true;

                    if (IsExperimentActive()) {
                        PrepareStopExperiment();
                    }

                    if (IsExploreActive()) {
                        StopExplore();
                    }

                    velvaVia.PlateHandler.SetLockState(enLockState.Locked);
                    SetTaskState(enTask.Experiment, enTaskState.Disabled);
                    SetTaskState(enTask.Explore, enTaskState.Disabled);
                    SetTaskState(enTask.Stimulate, enTaskState.Disabled);
                    mainForm.EnableSettingsIcons(false);
                    SettingsControls.Enable(false);
                    ExperimentControls.SetDataSourceConnected(velvaVia.DataSource.IsConnected);
                }
            }
        }

        /// <summary>
        /// Works only with a connected device and a locked plate. An open clamp gets the movement
        /// offset and an insert, and any other clamp state gets an eject.
        /// </summary>
        private void PlateInsertEjectClick() {
            if (velvaVia.IsConnected) {
                var lockState = velvaVia.PlateHandler.GetLockState();
                var clampState = velvaVia.PlateHandler.GetClampState();

                if (lockState == enLockState.Locked) {
                    if (clampState == enClampState.Open) {
                        ApplyPlateMovementOffset();
                        velvaVia.PlateHandler.InsertPlate();
                    }
                    else {
                        velvaVia.PlateHandler.EjectPlate();
                    }
                }
            }
        }

        /// <summary>
        /// Tactile switch states need no action. A value outside the enum throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void OnVelvaViaPlateHandlerTactileSwitchState(object sender, TactileSwitchStateEventArgs obj) {
            switch (obj.TactileSwitchState) {
                case enTactileSwitchState.EjectPressed:
                    break;

                case enTactileSwitchState.NotPressed:
                    break;

                case enTactileSwitchState.InsertPressed:
                    break;

                case enTactileSwitchState.Unknown:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnVelvaViaPlateHandlerUnidentifiedPlate(object sender, UnidentifiedPlateEventArgs obj) {
            mainForm.ShowUnidentifiedPlateDialog(obj.PowerDown);
        }

        /// <summary>
        /// With a defined plate layout, all tasks and the overview are disabled during setup. The
        /// data source, plate info, stimulation and default configuration are reloaded, compounds
        /// are checked against the wells, and the first well is focused before explore returns to
        /// idle. An exception anywhere is only written to the console.
        /// </summary>
        protected override void OnPlateInserted() {
            try {
                if (PlateInfo.PlateLayout != InfoPlate.enPlateLayout.Undefined) {
                    SetTaskState(enTask.Explore, enTaskState.Disabled);
                    SetTaskState(enTask.Stimulate, enTaskState.Disabled);
                    SetTaskState(enTask.Experiment, enTaskState.Disabled);
                    MultiwellOverviewDisplay?.SetEnabled(false);

                    InitializeDataSource();
                    CheckIfSettingsModified();
                    ResetPlateInfo(PlateInfo);
                    stimulationControl.Initialize(MultiwellSettings.ApplicationSettings.StimulatorSettings, MultiwellSettings.ApplicationSettings.LedStimulatorSettings, plateRegionHandler, experimentStateHandler, taskStateHandler);
                    LoadDefaultConfiguration(false);
                    mainForm.UpdateLiquidHandlerItemsVisibility();

                    CheckIfCompoundsValid();

                    SettingsControls.Enable(true);
                    mainForm.EnableSettingsIcons(true);

                    // Min on an empty group ID list throws InvalidOperationException, which lands
                    // in the catch below.
                    ApplicationControl.SetCurrentWell(dataSource.Settings.AvailableElectrodeDataChannels.Entities.GetGroupIDs().Min());
                    ApplicationControl.SegmentDisplay.Display.ClearStoredSegments();
                    ApplicationControl.SegmentDisplay.ResetDisplay();

                    SetTaskState(enTask.Explore, enTaskState.Idle);
                    stimulationControl.CheckPlateInserted();
                    SetExperimentIdle();

                    if (PlateInfo.IsMultiplexPlate()) {
                        UpdateDisplayForMux();
                    }
                    MultiwellOverviewDisplay?.SetEnabled(true);

                    ApplicationControl.SetCurrentPlateRegion(plateRegionHandler.CurrentPlateRegion, 0);
                }

                // Runs even for an undefined layout, so the UI always shows the plate as inserted.
                SetTaskState(enTask.SetupDataSource, enTaskState.Disabled);

                ExperimentControls.SetPlateInserted(true);
                ExperimentControls.SetPlateMoving(false);
            }
            catch (Exception e) {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// If any compound refers to a well this plate lacks, all compounds are dropped and
        /// replaced by the unassigned compound. The application gets the new list.
        /// </summary>
        private void CheckIfCompoundsValid() {
            if (MultiwellSettings.ExperimentSettings.Compounds.SelectMany(x => x.WellIDs).Any(x => !PlateInfo.Wells.ContainsKey(x))) {
                MultiwellSettings.ExperimentSettings.Compounds.Clear();
                var alias = ExperimentAliasGenerator.GetExperimentAliases(MultiwellSettings.ExperimentDefinition.Experiment);
                configurator.AddUnassignedCompoundIfNecessary(PlateInfo, alias.NoCompound, alias.Dose);
                ApplicationControl.Compounds = MultiwellSettings.ExperimentSettings.Compounds;
            }
        }

        /// <summary>
        /// An open plate leaves only the data source setup task running. Stimulation is told of the
        /// ejection and plate info is reset.
        /// </summary>
        protected override void OnPlateEjected() {
            ExperimentControls.SetPlateInserted(false);
            ExperimentControls.SetPlateMoving(false);
            SetTaskState(enTask.SetupDataSource, enTaskState.Running);
            SetTaskState(enTask.Explore, enTaskState.Disabled);
            SetTaskState(enTask.Stimulate, enTaskState.Disabled);
            SetTaskState(enTask.Experiment, enTaskState.Disabled);
            stimulationControl.CheckPlateEjected();
            SettingsControls.Enable(false);
            mainForm.EnableSettingsIcons(false);
            ResetPlateInfo(PlateInfo);
        }

        /// <summary>
        /// While the plate moves, every task and the settings are disabled and the
        /// unidentified-plate dialog is closed.
        /// </summary>
        protected override void OnPlateMoving() {
            ExperimentControls.SetPlateInserted(false);
            ExperimentControls.SetPlateMoving(true);
            SetTaskState(enTask.SetupDataSource, enTaskState.Disabled);
            SetTaskState(enTask.Explore, enTaskState.Disabled);
            SetTaskState(enTask.Stimulate, enTaskState.Disabled);
            SetTaskState(enTask.Experiment, enTaskState.Disabled);
            SettingsControls.Enable(false);
            mainForm.EnableSettingsIcons(false);
            mainForm.CloseUnidentifiedPlateDialog();
        }

        /// <summary>
        /// An unknown clamp state is shown as inserted but with every task disabled, so nothing can
        /// start until a known state arrives.
        /// </summary>
        private void OnPlateClampStateUnknown() {
            SetTaskState(enTask.SetupDataSource, enTaskState.Disabled);
            SetTaskState(enTask.Explore, enTaskState.Disabled);
            SetTaskState(enTask.Stimulate, enTaskState.Disabled);
            SetTaskState(enTask.Experiment, enTaskState.Disabled);
            ExperimentControls.SetPlateInserted(true);
            ExperimentControls.SetPlateMoving(false);
        }

        /// <summary>
        /// The display may not exist yet on early calls, hence the null check.
        /// </summary>
        private void InitializeTemperatureController() {
            velvaVia.TemperatureControl.Initialize();
            if (TemperatureDisplay != null)
                TemperatureDisplay.IsConnected = velvaVia.TemperatureControl.ConnectionState == enConnectionState.Connected;
        }

        /// <summary>
        /// Polled by the display. When the device is disconnected or control is disabled, the
        /// display is marked disconnected instead of getting a value.
        /// </summary>
        private void OnTemperatureRequested(object sender, EventArgs e) {
            if (velvaVia.IsConnected && velvaVia.TemperatureControl.ControllerState == enControllerState.Enabled) {
                double currentTemp = velvaVia.TemperatureControl.GetMeasuredTemperature();
                double setTemp = velvaVia.TemperatureControl.GetSetPointTemperature();
                TemperatureDisplay.AddMeasuredValue(currentTemp, setTemp);
            }
            else {
                TemperatureDisplay.IsConnected = false;
            }
        }

        /// <summary>
        /// Set points are passed on only while connected and enabled, and are otherwise dropped.
        /// </summary>
        private void OnTemperatureSetPoint(object sender, TemperatureControlDisplay.TemperatureSetPointEventArgs e) {
            if (velvaVia.IsConnected && velvaVia.TemperatureControl.ControllerState == enControllerState.Enabled) {
                velvaVia.TemperatureControl.SetSetPointTemperature(e.SetPoint);
            }
        }

        /// <summary>
        /// Enabling or disabling requires a connected device and temperature controller.
        /// </summary>
        private void OnTemperatureControllerEnabledChanged(object sender, TemperatureControlDisplay.EnableEventArgs e) {
            if (velvaVia.IsConnected && velvaVia.TemperatureControl.ConnectionState == enConnectionState.Connected) {
                if (e.Enabled)
                    velvaVia.TemperatureControl.EnableController();
                else
                    velvaVia.TemperatureControl.DisableController();
            }
        }

        /// <summary>
        /// Controller state changes from the device update the display's connected state, enabled
        /// state and set point.
        /// </summary>
        private void OnTemperatureControllerStateChanged(object sender, VelvaVia.TemperatureControl.StateEventArgs e) {
            TemperatureDisplay.HandleControllerStateChanged(
                e.ConnectionState == enConnectionState.Connected,
                e.ControllerState == enControllerState.Enabled,
                e.SetPoint);
        }

        /// <summary>
        /// Needs the firmware directory so the connect can check for updates. Connects only a
        /// listed device while nothing is connected. If already connected, only the lab book
        /// headstage ID is set and the update prompt is skipped. Errors are shown, not thrown.
        /// </summary>
        protected override void ConnectToMultiwellMeaDevice(InfoHeadstage hsInfo) {
            var firmwarePath = GetFirmwarePath();

            if (!Directory.Exists(firmwarePath)) {
                mainForm.ShowMessageBox($"Firmware directory {firmwarePath} not found!", "Firmware update check failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try {
                if (velvaVia.AvailableMultiwellDevices.Any(x => x.Serial == hsInfo.Serial) && !velvaVia.IsConnected) {
                    velvaVia.SetDataSource(DataSourceSettings.enDataSource.MultiwellMEA);
                    velvaVia.Connect(hsInfo, checkForFirmwareUpdate: true, firmwarePath: firmwarePath);
                    MultiwellSettings.LabBook.HeadStageID = hsInfo.Serial ?? "N/A";
                }
                else if (velvaVia.AvailableMultiwellDevices.Any(x => x.Serial == hsInfo.Serial) && velvaVia.IsConnected) { //Update Prompt Skipped, because headstage was already connected
                    MultiwellSettings.LabBook.HeadStageID = hsInfo.Serial ?? "N/A";
                }
            }
            catch (Exception exception) {
                mainForm.ShowMessageBox("Error connecting to device: \r\n\r\n" + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns the Firmware folder next to the executable. An empty string comes back when the
        /// directory name cannot be taken, and the connect methods then fail their Directory.Exists
        /// check and show the warning.
        /// </summary>
        private string GetFirmwarePath() {
            string exePath = Path.GetDirectoryName(Application.ExecutablePath);
            if (string.IsNullOrEmpty(exePath))
                return string.Empty;
            return Path.Combine(exePath, "Firmware");
        }

        /// <summary>
        /// Reconnects when the requested headstage differs from the selected one or the data source
        /// is disconnected. A new boot handler is created on every successful call, watching the
        /// current data source, with its state event logged.
        /// </summary>
        protected override void ConnectToMultiwellSysavikDevice(InfoHeadstage hsInfo) {
            var firmwarePath = GetFirmwarePath();

            if (!Directory.Exists(firmwarePath)) {
                mainForm.ShowMessageBox($"Firmware directory {firmwarePath} not found!", "Firmware update check failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try {
                if (velvaVia.AvailableSysavikDevices.Any(x => x.Serial == hsInfo.Serial)) {
                    if ((!hsInfo.Equals(velvaVia.SelectedHeadstageInfo)) || !velvaVia.DataSource.IsConnected) {
                        velvaVia.SetDataSource(DataSourceSettings.enDataSource.MultiwellSysavik);
                        velvaVia.Connect(hsInfo, checkForFirmwareUpdate: true, firmwarePath: firmwarePath);
                    }
                    MultiwellSettings.LabBook.HeadStageID = hsInfo.SysavikSerial ?? "N/A";
                    headstageBootHandler = new HeadstageBootHandler(0, (IMultiwellDataSource)velvaVia.DataSource);
                    headstageBootHandler.EvtCurrentBootState += HeadstageBootHandler_EvtCurrentBootState;
                }
            }
            catch (Exception exception) {
                mainForm.ShowMessageBox("Error connecting to device: \r\n\r\n" + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Only Booting and PoweringDown are logged, and other boot states are ignored.
        /// </summary>
        private void HeadstageBootHandler_EvtCurrentBootState(object sender, HeadstageBootHandler.enBootState e) {
            switch (e) {
                case HeadstageBootHandler.enBootState.Booting:
                    AddLogfileEntry("Booting Headstage");
                    break;
                case HeadstageBootHandler.enBootState.PoweringDown:
                    AddLogfileEntry("Powering down Headstage");
                    break;
            }
        }

        /// <summary>
        /// With no preferred device the base class decides. Otherwise the headstage must equal the
        /// preferred one.
        /// </summary>
        protected override bool IsPreferredDeviceConnection(InfoHeadstage serial) {
            var preferredSerial = mainForm.GetPreferredMultiwellDevice();
            return preferredSerial == null
                ? base.IsPreferredDeviceConnection(serial)
                : preferredSerial.Equals(serial);
        }

        /// <summary>
        /// With no preferred LED serial, the base headstage check decides, called with null.
        /// Otherwise serials match ignoring case.
        /// </summary>
        protected override bool IsPreferredLedStimConnection(string serial) {
            var preferredSerial = mainForm.GetPreferredLedDevice();
            return string.IsNullOrEmpty(preferredSerial)
                ? base.IsPreferredDeviceConnection(null)
                : string.Equals(preferredSerial, serial, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The status reads Connected only when the robot server, control server and protocol
        /// server are all connected. It reads Connecting while the protocol server connects, and
        /// Not Connected otherwise. The experiment task is re-evaluated when it is idle, or when it
        /// is disabled while explore is idle.
        /// </summary>
        private void OnPipetRobotStateChanged(object sender, RobotStateCheck.RobotStateEventArgs e) {
            var message = $"Liquid Handler: ";

            if (e.State.OpentronsServerState == enOpentronsServerConnectionState.Connected &&
                e.State.BranelorControlServerState == enBranelorControlServerConnectionState.Connected &&
                e.State.BranelorProtocolServerState == enBranelorProtocolServerConnectionState.Connected) {
                message += $"Connected";
            }
            else if (e.State.BranelorProtocolServerState == enBranelorProtocolServerConnectionState.Connecting) {
                message += $"Connecting";
            }
            else {
                message += $"Not Connected";
            }

            ExperimentControls.SetMeaXpressConnected(e.State.BranelorProtocolServerState);
            mainForm.SetStatusString(enStatusItem.LiquidHandler, message);

            var state = GetTaskState(enTask.Experiment);
            if (state == enTaskState.Idle || (state == enTaskState.Disabled && GetTaskState(enTask.Explore) == enTaskState.Idle))
                SetExperimentIdle();
        }

        public bool IsLiquidHandlerPresent() {
            return pipetControl != null && UsesLiquidHandler();
        }

        /// <summary>
        /// A null serial connects the first available LED stimulator. First throws when there is
        /// none, and the catch below shows that as an error. With a multiwell source whose IO level
        /// check fails, the user is asked whether to change the level.
        /// </summary>
        public override void ConnectToLedStimDevice(string serial) {
            var firmwarePath = GetFirmwarePath();

            if (!Directory.Exists(firmwarePath)) {
                mainForm.ShowMessageBox($"Firmware directory {firmwarePath} not found!", "Firmware update check failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try {
                if (serial == null) {
                    velvaVia.ConnectLedStimulator(velvaVia.AvailableMultiwellLedStimDevices.First(), true, firmwarePath);
                }
                else if (velvaVia.AvailableMultiwellLedStimDevices.Any(x => x == serial)) {
                    velvaVia.ConnectLedStimulator(serial, true, firmwarePath);
                }

                if (velvaVia.DataSource is IMultiwellDataSource multiwellDataSource && !multiwellDataSource.HasCorrectIFBIOLevel()) {
                    if (mainForm.ShowMessageBox("The IFB is configured with a Digital IO Level of 5 V. For synchronization with the MW-Opto-Stim, this needs to be lowered to 3.3 V,otherwise " + Application.ProductName + " won't be able to detect when optical stimulation pulses are delivered. " + Environment.NewLine + Environment.NewLine + "Set Digital IO Level to 3.3 V?", "Modify Digital IO Level?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                        multiwellDataSource.SetIFBIOLevel();
                    }
                }
            }
            catch (Exception exception) {
                mainForm.ShowMessageBox("Error connecting to device: \r\n\r\n" + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Works only on multiplex plates with a region handler. First throws if no well is
        /// focused, which happens when the region has no available well.
        /// </summary>
        private void UpdateDisplayForMux() {
            if (!PlateInfo.IsMultiplexPlate() || plateRegionHandler == null)
                return;

            var plateRegion = plateRegionHandler.CurrentPlateRegion;

            var allWellIDs = dataSource.Settings.AvailableElectrodeDataChannels.Entities.GetGroupIDs();
            var availableWellIDs = dataSource.Settings.OutputStreamElectrodeData.Entities.GetGroupIDs();

            var wellStates = GetWellStatesForCurrentRegion(allWellIDs, availableWellIDs);

            var focusedWellID = wellStates.First(x => x.Value == BitmapWellPanel.enState.Focused).Key;
            currentWellID = focusedWellID;

            MultiwellOverviewDisplay.SetMuxState(plateRegion.ID);
            MultiwellOverviewDisplay.SetWellStates(wellStates, false);
            MultiwellOverviewDisplay.SetFocusedWell(focusedWellID, true);
        }

        /// <summary>
        /// Assigns a display state to every plate well. Wells outside the region are Deactivated.
        /// Within the region, the first available well (in PlateInfo key order) is Focused and the
        /// rest Active, and missing ones are Disabled. For region wells {1, 2, 3} with only 2 and 3
        /// available, 2 is Focused, 3 Active and 1 Disabled.
        /// </summary>
        private Dictionary<int, BitmapWellPanel.enState> GetWellStatesForCurrentRegion(List<int> allWellIDs,
            List<int> availableWellIDs) {
            var plateRegion = plateRegionHandler.CurrentPlateRegion;
            var wellStates = new Dictionary<int, BitmapWellPanel.enState>();

            int firstActiveID = -1;
            var missingWells = new HashSet<int>(allWellIDs.Except(availableWellIDs));

            foreach (int wellId in PlateInfo.Wells.Keys) {
                if (plateRegion.Wells.Contains(PlateInfo.Wells[wellId].ID)) {
                    if (availableWellIDs.Contains(wellId)) {
                        if (firstActiveID == -1) {
                            wellStates.Add(wellId, BitmapWellPanel.enState.Focused); //mark the first active well as selected
                            firstActiveID = wellId;
                        }
                        else {
                            wellStates.Add(wellId, BitmapWellPanel.enState.Active);
                        }
                    }
                    else if (missingWells.Contains(wellId)) {
                        wellStates.Add(wellId, BitmapWellPanel.enState.Disabled);
                    }
                }
                else {
                    wellStates.Add(wellId, BitmapWellPanel.enState.Deactivated);
                }
            }

            return wellStates;
        }

        private void OnMuxChanged(object sender, MultiwellOverviewDisplay.MuxChangedEventArgs e) {
            Console.WriteLine("Changing mux from OverviewDisplay");
            ChangeMuxState(e.Mux);
        }

        /// <summary>
        /// -1 means switch to the next region and any other value a specific one, while the current
        /// region is a no-op. During a run, acquisition is paused and the thread blocks until the
        /// Pause state sets waitForPause. Explore instruments restart at the last packet end, and
        /// acquisition resumes with the switch overlay.
        /// </summary>
        private void ChangeMuxState(int nextRegionID = -1) {
            if (plateRegionHandler.CurrentPlateRegion.ID == nextRegionID)
                return;

            bool recording = IsExploreActive() || IsExperimentActive();

            if (recording) {
                waitForPause.Reset();
                dataSource.Pause();
                waitForPause.WaitOne();
            }

            if (nextRegionID == -1) {
                plateRegionHandler.SwitchRegion();
            }
            else {
                plateRegionHandler.SwitchRegion(nextRegionID);
            }
            stimulationControl.SwitchToNextRegion();
            UpdateDisplayForMux();
            if (IsExploreActive()) {
                ApplicationControl.ResetInstrumentsForRecordingPhaseStart(currentPacketTo);
            }

            if (recording) {
                MultiwellOverviewDisplay.ShowPlateSwitchOverlay();
                dataSource.Resume();
            }
        }

        /// <summary>
        /// -1 marks that no high-pass filter is known, whether the setting is missing or its
        /// frequency is -1, and the filter is then read from the device. The region handler and any
        /// boot handler get the value stamped with the last packet end.
        /// </summary>
        private void UpdateHighPassFilter() {
            decimal filterRate = (decimal)(dataSource.Settings.HighPassFilter?.Frequency ?? -1);
            if (filterRate == -1) {
                dataSource.ReadOutFilterSettings();
                filterRate = (decimal)dataSource.Settings.HighPassFilter.Frequency;
            }

            plateRegionHandler.SetHighPassFilter(filterRate, currentPacketTo);
            headstageBootHandler?.SetHighPassFilter(filterRate, currentPacketTo);
        }

        /// <summary>
        /// The Pause state is handled only here, to release ChangeMuxState, and is not passed to
        /// the base class. Finished goes to the base class and also releases
        /// HandleStopExperimentClick.
        /// </summary>
        protected override void OnDataSourceEvtAcquisitionState(object sender, DataSource.AcquisitionStateEventArgs e) {
            if (e.State == DataSource.enAcquisitionState.Pause) {
                waitForPause.Set();
            }
            else {
                base.OnDataSourceEvtAcquisitionState(sender, e);
            }
            if (e.State == DataSource.enAcquisitionState.Finished) {
                waitForFinished.Set();
            }
        }

        /// <summary>
        /// Only multiplex plates switch. A zero timestamp is skipped because the experiment starts
        /// in its first region. The switch runs on the thread pool since ChangeMuxState blocks
        /// until the pause is confirmed.
        /// </summary>
        private void StartChangePlateRegion(int doseIndex, long timeStamp) {
            if (IsMultiplex() && timeStamp != 0)
                Task.Run(() => ChangeMuxState());
        }

        private void StopChangePlateRegion(int doseIndex, long timeStamp) {
            AddLogfileEntry("Finished Plate Region Switch");
        }

        /// <summary>
        /// Filter changes are ignored during an experiment. With automatic boot, the headstage is
        /// powered for the change and powered down again unless explore is running. Non-multiwell
        /// sources are not passed to the base class here.
        /// </summary>
        protected override void OnFilterChanged(object sender, DataSourceConfigDlg.FilterChangedEventArgs e) {
            if (IsExperimentActive())
                return;

            if (dataSource is IMultiwellDataSource multiwellDataSource) {
                if (MultiwellSettings.DataSourceSettings.AutomaticHeadstageBoot) {
                    multiwellDataSource.PowerHeadstageAndWaitIfNecessary();
                }

                base.OnFilterChanged(sender, e);
                UpdateHighPassFilter();

                if (MultiwellSettings.DataSourceSettings.AutomaticHeadstageBoot && !IsExploreActive()) {
                    multiwellDataSource.PowerDownHeadstage();
                }
            }
        }

        /// <summary>
        /// After loading, the instance's digital out bit is restored, stimulator settings are
        /// applied when the configuration includes them, and the plate movement offset is set
        /// again.
        /// </summary>
        protected override (bool, int) ReadSettingsFromFile(string fileName,
            LoadConfiguration config, bool overwriteLabbookSerialNumbers = true) {
            var result = base.ReadSettingsFromFile(fileName, config, overwriteLabbookSerialNumbers);

            velvaVia.SetDigitalOutBit(programInstanceHandler.InstanceHandlerInstanceIndex);

            if (config.Stimulator) {
                stimulationControl.ApplySettings();
            }
            ApplyPlateMovementOffset();
            return result;
        }

        /// <summary>
        /// MEA only. The touch pad is enabled only for manual pipetting.
        /// </summary>
        private void SetTouchPadState() {
            if (MultiwellSettings.DataSourceSettings.SelectedDataSource != DataSourceSettings.enDataSource.MultiwellMEA) {
                return;
            }

            velvaVia.PlateHandler.EnableTouchPad(MultiwellSettings.ExperimentDefinition.Pipetting == ExperimentDefinitionSettings.enPipetting.Manual);
        }

        /// <summary>
        /// MEA only. Robot pipetting with the pipetting lid adds the extra lid offset to the normal
        /// one, so 10 plus 5 gives 15. Manual pipetting and robot runs without the lid use the
        /// plain offset.
        /// </summary>
        private void ApplyPlateMovementOffset() {
            if (MultiwellSettings.DataSourceSettings.SelectedDataSource != DataSourceSettings.enDataSource.MultiwellMEA) {
                return;
            }

            if (MultiwellSettings.ExperimentDefinition.Pipetting == ExperimentDefinitionSettings.enPipetting.Manual) {
                velvaVia.PlateHandler.SetPlateMovementOffset((int)MultiwellSettings.DataSourceSettings.PlateMovementOffset);
            }
            else if (MultiwellSettings.PipetAutomation?.UsePipettingLid ?? false) {
                velvaVia.PlateHandler.SetPlateMovementOffset((int)(MultiwellSettings.DataSourceSettings.PlateMovementOffset + MultiwellSettings.DataSourceSettings.MEAXpressPlateMovementOffset));
            }
            else {
                velvaVia.PlateHandler.SetPlateMovementOffset((int)MultiwellSettings.DataSourceSettings.PlateMovementOffset);
            }
        }

        /// <summary>
        /// Powers down only a Sysavik headstage that is powered, then refreshes the data source
        /// dialog.
        /// </summary>
        public void PowerDownHeadstage(bool startTimer) {
            var multiwellDataSource = dataSource as IMultiwellDataSource;
            if (multiwellDataSource != null && multiwellDataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik && multiwellDataSource.IsPowered) {
                headstageBootHandler.PowerDownHeadstage();
                UpdateDataSourceSettingsDlg();
            }
        }

        /// <summary>
        /// Returns false without doing anything when the source is not a Sysavik multiwell source
        /// or is already powered and linked. Otherwise it boots with the current high- and low-pass
        /// filters, without cancellation, and returns true once linked.
        /// </summary>
        public async Task<bool> BootHeadstageUntilLinked(bool startAcquisition) {
            if (!(dataSource is IMultiwellDataSource multiwellDataSource) || multiwellDataSource.Settings.SelectedDataSource != DataSourceSettings.enDataSource.MultiwellSysavik || (multiwellDataSource.IsPowered && multiwellDataSource.IsLinked)) {
                return false;
            }

            await headstageBootHandler.BootHeadstageUntilLinkedAsync(multiwellDataSource.Settings.HighPassFilter, multiwellDataSource.Settings.LowPassFilter, CancellationToken.None);
            UpdateDataSourceSettingsDlg();
            return true;
        }

        /// <summary>
        /// Builds a device control without an instance. The -simulate command-line argument uses
        /// fake hardware and a fake robot. Otherwise it creates the real device, syncs Sysavik
        /// headstages from shared memory and scans for a robot, requiring only its robot server.
        /// </summary>
        public static DeviceControl GetDeviceControl(SharedMemoryInfo[] sharedMemoryInfos) {
            DeviceControl deviceControl = new DeviceControl("Static init", "");
            if (Environment.GetCommandLineArgs().Contains("-simulate")) {
                FakeXpress fakeXpress = new FakeXpress();
                deviceControl.SetVelvaVia(fakeXpress);
                FakePipetControl fakePipetControl = new FakePipetControl();
                deviceControl.SetLiquidHandler(fakePipetControl);
            }
            else {
                var velvaVia = new VelvaVia.VelvaVia();
                var availableHeadstages = sharedMemoryInfos.Select(i => i.HeadstageInfo).ToList();
                SharedMemoryInfoHelper.UpdateHeadstageInfosFromSharedMemoryInfos(velvaVia.AvailableSysavikDevices, availableHeadstages);

                deviceControl.SetVelvaVia(velvaVia);

                PipetControl pipetControl = new PipetControl();
                pipetControl.InitializeScan(initializeToDefault: true, needsOpentronsServer: true, needsBranelorControl: false, needsBranelorProtocol: false);
                deviceControl.SetLiquidHandler(pipetControl);
            }
            return deviceControl;
        }

        private void OnDeviceControlState(object sender, DeviceControl.DeviceControlStateEventArgs e) {
            CheckDeviceControlState(e.States);
        }

        /// <summary>
        /// The headstage is fine with no preference and exactly one enabled headstage, or with the
        /// preferred one available as MEA or Sysavik. LED and robot are fine with no preference and
        /// no need, or with the preferred one available. Any failure shows device selection, and a
        /// missing headstage first stops an active run.
        /// </summary>
        private void CheckDeviceControlState(DeviceControl.DeviceStates state, bool async = true) {
            var preferredHeadstage = mainForm.GetPreferredMultiwellDevice();
            var preferredLed = mainForm.GetPreferredLedDevice();
            var preferredRobot = mainForm.GetPreferredPipetDevice();
            var isHeadstageOK = (preferredHeadstage == null && state.TotalEnabledHeadstageCount() == 1)
                                || state.MultiwellMeaHeadstages.Available.Any(x => x.Equals(preferredHeadstage)) || state.MultiwellSysavikHeadstages.Available.Any(x => x.Equals(preferredHeadstage));
            var isLedOK = (preferredLed == null && !state.LedStimulators.IsNeeded) ||
                       state.LedStimulators.Available.Any(x => x.SerialNumber == preferredLed);
            var isRobotOK = (preferredRobot == null && !state.LiquidHandlers.IsNeeded) ||
                         state.LiquidHandlers.Available.Any(x => x.Address == preferredRobot);

            if (!isHeadstageOK || !isLedOK || !isRobotOK) {
                if (!isHeadstageOK) {
                    if (IsExperimentActive()) {
                        StopExperiment();
                    }
                    else if (IsExploreActive()) {
                        StopExplore();
                    }
                }

                // The device selection can call this to prepare a headstage for a firmware upgrade
                // from the firmware folder.
                Func<InfoHeadstage, bool> firmwareAction = (headstage) => {
                    return velvaVia.PreMultiwellDeviceUpgrade(headstage, GetFirmwarePath());
                };
                mainForm.ShowDeviceSelection(deviceControl, firmwareAction, async);
            }
        }

        /// <summary>
        /// Takes compounds and dilution series from the wizard and switches the definition to robot
        /// pipetting. It rebuilds the compound configurator so wells without a compound get the
        /// unassigned compound, then refreshes the UI and the experiment task state.
        /// </summary>
        public void ApplyPipetSettings(PipetAutomationSettings settings) {
            MultiwellSettings.ExperimentSettings.Compounds = settings.Compounds;
            MultiwellSettings.ExperimentSettings.CumulativeDilutionSeries =
                settings.CumulativeDilutionSeries;
            MultiwellSettings.ExperimentSettings.SetDefaultDilutionSeries(
                settings.DefaultDilutionSeries);
            MultiwellSettings.ExperimentDefinition.Pipetting = ExperimentDefinitionSettings.enPipetting.Robot;
            MultiwellSettings.PipetAutomation = settings;

            configurator = new CompoundCollectionConfigurator(MultiwellSettings.ExperimentSettings);
            var experimentAlias =
                ExperimentAliasGenerator.GetExperimentAliases(MultiwellSettings.ExperimentDefinition.Experiment);
            configurator.AddUnassignedCompoundIfNecessary(PlateInfo, experimentAlias.NoCompound,
                experimentAlias.Dose);

            UpdateForNewCompoundSettings();
            SetExperimentIdle();
        }

        /// <summary>
        /// Creates a controller if needed and registers it with deviceControl. The connection runs
        /// on the thread pool and is not awaited. Each call adds another robot-state subscription.
        /// </summary>
        public void ConnectToRobot(RobotCommunicationInfo robot) {
            if (pipetControl == null)
                pipetControl = new PipetControl();

            deviceControl.SetLiquidHandler(pipetControl);
            pipetControl.EvtRobotStateChanged += OnPipetRobotStateChanged;

            Task.Run(async () => {
                await pipetControl.ConnectToRobot(robot);
            });
        }

        /// <summary>
        /// A robot waiting, paused or cancelled is stopped first. Since SetExperimentIdle sets Idle
        /// only for a ready application, an idle experiment task means an existing setup, so the
        /// user must confirm. A dosing protocol of None is rejected. The wizard's settings are
        /// applied only on OK with a serial number, a non-Custom experiment and a wizard that
        /// prepares an experiment.
        /// </summary>
        public async Task ShowPipetWizard() {
            if (pipetControl.CurrentRunState == enProtocolRunState.WaitingForInput || pipetControl.CurrentRunState == enProtocolRunState.Paused
                                                                                || pipetControl.CurrentRunState == enProtocolRunState.Cancelled) {
                MessageBox.Show("The robot is currently waiting for input and needs to be stopped before it can be reconfigured. This might lead to a robot movement, please stay clear!",
                    "Stopping Robot",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                await pipetControl.Stop();
            }

            if (GetTaskState(enTask.Experiment) == enTaskState.Idle) {
                if (MessageBox.Show(
                        $"The MEA Xpress liquid handler is already configured for an experiment. Re-running the MEA Xpress Wizard might override the current configuration. {Environment.NewLine}{Environment.NewLine}" +
                        $"Are you sure?",
                        "Confirm Opening MEA Xpress Wizard",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning) == DialogResult.No) {
                    return;
                }
            }

            if (MultiwellSettings.ExperimentDefinition.DosingProtocol == ExperimentDefinitionSettings.enDosingProtocol.None) {
                MessageBox.Show($"The Dosing Protocol \"None\" is not compatible with the MEA Xpress. Please configure either Cumulative or Non-Cumulative Dosing!",
                    "Invalid Dosing Protocol",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            PipetWizardViewModel viewModel = await deviceControl.CreateViewModelForPipetWizard(MultiwellSettings.ExperimentDefinition.Experiment, pipetControl.ConnectedRobotAddress, MultiwellSettings.DataSourceSettings.SerialNumber, MultiwellSettings.PipetAutomation);

            using (PipetWizardControl pipetWizard = new PipetWizardControl(viewModel, ProtocolKeywords.GetKeywords())) {
                var result = pipetWizard.ShowDialog();

                if (result == DialogResult.OK && !string.IsNullOrEmpty(MultiwellSettings.DataSourceSettings.SerialNumber) && MultiwellSettings.ExperimentDefinition.Experiment != ExperimentDefinitionSettings.enExperiment.Custom && viewModel.WizardPreparesMeaExperiment) {
                    ApplyPipetSettings(viewModel.Settings);
                }
            }

            // Runs after the wizard closes, whatever its result.
            deviceControl.CleanUpViewModelForPipetWizard();
        }

        /// <summary>
        /// Manual pipetting is always idle. Robot pipetting is idle only when a liquid handler is
        /// available, neither server is disconnected, the run state is none of the six listed, and
        /// the uploaded protocol is an application. Every other case leaves the experiment task
        /// disabled.
        /// </summary>
        private void SetExperimentIdle() {
            if (MultiwellSettings.ExperimentDefinition.Pipetting == ExperimentDefinitionSettings.enPipetting.Manual) {
                SetTaskState(enTask.Experiment, enTaskState.Idle);
            }
            else if (!deviceControl.GetState().LiquidHandlers.IsAvailable || pipetControl.OpentronsServerState == enOpentronsServerConnectionState.Disconnected || pipetControl.BranelorProtocolServerState == enBranelorProtocolServerConnectionState.Disconnected) {
                SetTaskState(enTask.Experiment, enTaskState.Disabled);
            }
            else if (pipetControl.CurrentRunState == enProtocolRunState.NotRunning
                     || pipetControl.CurrentRunState == enProtocolRunState.Finished
                     || pipetControl.CurrentRunState == enProtocolRunState.Paused
                     || pipetControl.CurrentRunState == enProtocolRunState.Cancelled
                     || pipetControl.CurrentRunState == enProtocolRunState.Error
                     || pipetControl.CurrentRunState == enProtocolRunState.WaitingForInput) {
                SetTaskState(enTask.Experiment, enTaskState.Disabled);
            }
            else if (pipetControl.CurrentProtocolType == enUploadedProtocolType.Application) {
                SetTaskState(enTask.Experiment, enTaskState.Idle);
            }
            else {
                SetTaskState(enTask.Experiment, enTaskState.Disabled);
            }
        }

        /// <summary>
        /// Robot pipetting warns about a Sysavik headstage, or failing that about an LED
        /// stimulation definition. Without robot pipetting, an LED definition runs the LED validity
        /// check, which shows its results through the main form.
        /// </summary>
        private void CheckCompatibleHardware() {
            var isPipettingExperimentDefinition = MultiwellSettings.ExperimentDefinition.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot;
            var isMultiwellSysavikSelected = dataSource is IMultiwellDataSource { Settings: { SelectedDataSource: DataSourceSettings.enDataSource.MultiwellSysavik } };
            var isLedStimDefinition = MultiwellSettings.ExperimentDefinition.Stimulation == ExperimentDefinitionSettings.enStimulation.LED ||
                                      MultiwellSettings.ExperimentDefinition.Stimulation == ExperimentDefinitionSettings.enStimulation.Both;

            if (isPipettingExperimentDefinition) {
                if (isMultiwellSysavikSelected) {
                    MessageBox.Show("The Multiwell Incub8 Headstage is not compatible with the MEA Xpress system!", "Incompatible Hardware", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (isLedStimDefinition) {
                    MessageBox.Show("The MW-opto-stim LED stimulator is not compatible with the MEA Xpress system!", "Incompatible Hardware", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else if (isLedStimDefinition) {
                var compatibility = new IsLedExperimentValid(velvaVia, PlateInfo, taskStateHandler, new ResultVisualizer(mainForm));
                compatibility.Check();
            }
        }

        /// <summary>
        /// Modal. The field refers to the dialog only while it is open, so plate ID updates from
        /// other instances can reach it.
        /// </summary>
        protected override void ShowLabBookDialog(bool enabled, bool centerDialog) {
            labBookSettingsDlg = new LabBookConfigDlg(LabBook, mainForm.DisableScanner, centerDialog);
            labBookSettingsDlg.EnableControls(enabled, dataSource.Settings.SelectedDataSource);
            labBookSettingsDlg.EvtSettingModified += OnSettingModified;
            labBookSettingsDlg.EvtPlateIdModified += MultiwellOverviewDisplay.OnPlateIdChanged;
            labBookSettingsDlg.ShowDialog();
            labBookSettingsDlg = null;
        }

        /// <summary>
        /// Syncs Sysavik headstages from the new shared memory infos before deviceControl
        /// re-evaluates the devices.
        /// </summary>
        public override void DeviceChanged(SharedMemoryEventArgs sharedMemoryEventArgs) {
            var availableHeadstages = sharedMemoryEventArgs.SharedMemoryInfos.Select(i => i.HeadstageInfo).ToList();
            SharedMemoryInfoHelper.UpdateHeadstageInfosFromSharedMemoryInfos(velvaVia.AvailableSysavikDevices, availableHeadstages);
            deviceControl.DeviceChanged();
        }

        public void DisconnectDeviceControl() {
            deviceControl?.Disconnect();
        }

        /// <summary>
        /// Releases the wait handles, the LED dialog and deviceControl only when disposing
        /// explicitly, then the base.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                waitForPause?.Dispose();
                waitForFinished?.Dispose();
                ledStimulatorSettingsDlg?.Dispose();
                deviceControl?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Logs each scan and shows a balloon at the right edge above the log box for 5000 ms. The
        /// Invoke moves it to the UI thread when needed. One fixed data value shows a fixed short
        /// text instead of the message.
        /// </summary>
        private void CodeScannerOnEvtScannerDataReceived(object sender, ScannerDataEventArgs e) {
            var toolTipBalloon = new ToolTip {
                IsBalloon = true
            };
            var message = $"Received {e.DataType} Scanner-Data: {e.Data}";

            AddLogfileEntry(message);
            if (LogfileTextBox.InvokeRequired) {
                LogfileTextBox.Invoke(new MethodInvoker(() => {
                    toolTipBalloon.Show(e.Data == "14151801" ? ":^)" : message, LogfileTextBox,
                        LogfileTextBox.Width - 40, -40, 5000);
                }));
            }
            else {
                toolTipBalloon.Show(e.Data == "14151801" ? ":^)" : message, LogfileTextBox,
                    LogfileTextBox.Width - 40, -40, 5000);
            }
        }

        /// <summary>
        /// Fills one serial per program instance slot, up to maxInstanceCount, for the code
        /// scanner. Sysavik serials are used when no device is preferred or the preferred one is
        /// Sysavik, and plain serials otherwise.
        /// </summary>
        private void MwCOnEvtUpdateAvailableHeadstageSerialNumbers(object sender, EventArgs e) {
            var memoryInfos = programInstanceHandler.GetSharedMemoryInfos();
            var preferred = mainForm.GetPreferredMultiwellDevice();
            var serials = new string[programInstanceHandler.maxInstanceCount];

            if (preferred == null || preferred.IsSysavik) {
                for (int i = 0; i < programInstanceHandler.maxInstanceCount; i++) {
                    serials[i] = memoryInfos[i].HeadstageInfo.SysavikSerial;
                }
            }
            else {
                for (int i = 0; i < programInstanceHandler.maxInstanceCount; i++) {
                    serials[i] = memoryInfos[i].HeadstageInfo.Serial;
                }
            }
            
            deviceControl.CodeScanner.HeadstageSerialNumbers = serials;
        }
    }
}
