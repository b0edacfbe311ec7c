/*
 * Acts as the main window of a multiwell screening application. It hosts one experiment control at
 * a time in `control`: either a live MultiwellControl that talks to hardware or a ReplayerControl
 * that replays recorded files. The constructor first claims an instance slot and runs the startup
 * step, then SetUpExperiment builds the control, the menus and two docking hosts (settings on the
 * left, data displays on the right). The dock layouts are saved and restored as XML per
 * application and mode. State changes and requests from the control arrive through
 * OnControlEvtState and the IMultiwellScreen methods, often from other threads, so most of them
 * re-post themselves to the UI thread first. Rebuilds after experiment or device changes are
 * serialized by initializationRunning and reinitializeInfo: a rebuild requested during another one
 * is stored and run once the current one ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.MultiwellScreen.Dialogs;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.WellPanel;
using Branelor.Multiwell.Pipet;
using Branelor.Multiwell.Remote.IPC;
using Branelor.Multiwell.ScreenControls;
using Branelor.Multiwell.ScreenControls.Interfaces;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using Branelor.WebUpdate;
using Branelor.WebUpdate.Dialog;
using GalmeNex;
using Syncfusion.Drawing;
using Syncfusion.Windows.Forms.Tools;
using System.Threading;
using AppStateSerializer = Syncfusion.Runtime.Serialization.AppStateSerializer;

namespace Branelor.MultiwellScreen
{
	/// <summary>
	/// The form is also the IMultiwellScreen handed to each new control, so the control reaches
	/// back into it to show dialogs, set status texts and change menu states.
	/// </summary>
	public class MainForm : Form, IMultiwellScreen
    {
        /// <summary>
        /// Delegate types used to re-post public methods onto the UI thread. Each one matches the
        /// signature of the method that passes itself to Invoke or BeginInvoke, and some are
        /// shared: DelegateShowUsbWarningDialog serves both USB warnings, and DelegateShowDialog
        /// serves StartReportGeneration.
        /// </summary>
        private delegate void DelegateCloseDialog();
        private delegate void DelegateConstructPipet(InfoPlate plate, ExperimentSettings settings, bool useLiquidHandler);
        private delegate void DelegateDestructPipet();
        private delegate void DelegateEnableSettings(bool enable);
        private delegate void DelegateModifiedSettings();
        private delegate void DelegateOnControlEvtState(object sender, BaseControl.StateEventArgs obj);
        private delegate void DelegatePlateReset(object sender, EventArgs e);
        private delegate void DelegateSetPowered(bool powered);
        private delegate void DelegateSetState(bool state);
        private delegate void DelegateSetStatusString(enStatusItem item, string text);
        private delegate void DelegateShowDeviceSelection(DeviceControl deviceControl);
        private delegate void DelegateShowDialog();
        private delegate void DelegateShowLiquidHandler(IPipetControl pipetControl, string title);
        private delegate void DelegateShowPipet(int currentDoseIndex, List<int> availableWells);
        private delegate void DelegateShowUnidentifiedPlateDialog(bool powerDown);
        private delegate void DelegateShowUpdateAvailable(string newVersion);
        private delegate void DelegateShowUsbWarningDialog(string info);
        private delegate void DelegateUpdate();
        private delegate void ErrorPopupDelegate(string message);

        /// <summary>
        /// The active experiment control, either MultiwellControl for connected hardware or
        /// ReplayerControl for recordings. It is replaced by a new instance, never reconfigured,
        /// when the mode or the experiment changes. Event handlers are subscribed again on each new
        /// instance.
        /// </summary>
        private BaseControl control;
        /// <summary>
        /// Docking host for the settings, experiment control, well selection, log and temperature
        /// panels; it is placed in the left panel of the split container.
        /// </summary>
        private DockControl dockControl;
        /// <summary>
        /// Docking host for the raw data, segment, overview, map, parameter, dose-response and PSTH
        /// displays; it is placed in the right panel of the split container.
        /// </summary>
        private DockData dockData;
        /// <summary>
        /// Set when the unidentified plate dialog is requested before the window handle exists.
        /// OnHandleCreated checks it and replays the request once a handle is available.
        /// </summary>
        private bool openUnidentifiedPlateDialog;
        /// <summary>
        /// True while SetUpExperiment, the define-experiment handler or
        /// ReinitializeAfterExperimentChange is rebuilding. A reinitialization requested during
        /// that time is parked in reinitializeInfo instead of running nested.
        /// </summary>
        private bool initializationRunning;
        private UsbVendorWarningDlg usbVendorWarningDlg;
        private UsbSpeedWarningDlg usbSpeedWarningDlg;
        private UnidentifiedPlateDlg unidentifiedPlateDlg;
        private PlateTypeSelectionDlg plateTypeSelectionDlg;
        private PipetCompoundOverviewDlg pipetteDlg;
        private LiquidHandlerDlg liquidHandlerDlg;
        private AboutDlg aboutDlg;
        /// <summary>
        /// Result of StartupControl: chosen application, experiment definition, preferred
        /// headstage, LED serial, robot address and replay file. Device selection and Define
        /// Experiment overwrite parts of it, and later rebuilds read from it.
        /// </summary>
        private StartupControl.StartupInfo startupInfo;
        private ExperimentDeviceSelectionDlg deviceSelectionDlg;
        /// <summary>
        /// Registers this process under an instance index shared with other running instances and
        /// raises device change events that carry shared memory information.
        /// </summary>
        private ProgramInstanceHandler programInstanceHandler;
        /// <summary>
        /// Zero-based slot index filled by InitInstanceIndex; titles show it plus one.
        /// </summary>
        private int instanceIndex;
        /// <summary>
        /// True while a new MultiwellControl is being constructed. OnEvtDeviceChanged waits on it
        /// before forwarding device changes, and ShowDeviceSelection clears it before opening its
        /// modal dialog.
        /// </summary>
        private bool inDeviceSelectionDlgInitialize;
        private string productName;
        /// <summary>
        /// Headstage last confirmed in the device selection dialog; null until then, which keeps
        /// serial numbers out of the title.
        /// </summary>
        private InfoHeadstage connectedHeadstageInfo;
        /// <summary>
        /// Remembers whether the headstage should be powered down once a plate type has been chosen
        /// in the dialog chain that starts at ShowUnidentifiedPlateDialog.
        /// </summary>
        private bool powerDownAfterPlateTypeSelection;

        private IContainer components;
        private SplitContainer splitContainerMain;
        private MenuStrip menuStrip;
        private ToolStripMenuItem menuItemApplication;
        private ToolStripMenuItem menuItemSaveConfiguration;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuItemSaveDefault;
        private ToolStripMenuItem menuItemRestoreDefault;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem menuItemExit;
        private ToolStripMenuItem menuItemLoadConfiguration;
        private ToolStripMenuItem menuItemDefineExperiment;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem menuItemSettings;
        private ToolStripMenuItem menuItemDataSourceSettings;
        private ToolStripMenuItem menuItemCompounds;
        private ToolStripMenuItem menuItemAnalyzerSettings;
        private ToolStripMenuItem menuItemStimulatorSettings;
        private ToolStripMenuItem menuItemRecorderSettings;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabelDataSource;
        private ToolStripStatusLabel toolStripStatusLabelRecorder;
        private ToolStripStatusLabel toolStripStatusLabelStimulation;
        private ToolStripStatusLabel toolStripStatusLabelLedStimulation;
        private ToolStripMenuItem menuItemHelp;
        private ToolStripMenuItem menuItemViewMultiwellManual;
        private ToolStripMenuItem menuItemAbout;
        private ToolStripStatusLabel toolStripStatusLabelHardware;
        private Splitter splitter1;
        private ToolStripMenuItem menuItemLabBook;
        private ToolStripMenuItem menuItemReportSheetSettings;
        private ToolStripMenuItem menuItemCommands;
        private ToolStripMenuItem menuItemStartStopExplore;
        private ToolStripMenuItem menuItemStartStopExperiment;
        private ToolStripMenuItem menuItemExperimentalFlow;
        private ToolStripMenuItem menuItemLoadResults;
        private ToolStripMenuItem menuItemExportResults;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem menuItemStartStopStimulation;
        private ToolStripMenuItem menuItemLoadRecordings;
        private ToolStripMenuItem menuItemLoadReplayerFile;
        private ToolStripMenuItem menuItemSaveResults;
        private ToolStripMenuItem menuItemResetWindow;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripStatusLabel toolStripStatusLabelPlate;
        private ToolStripMenuItem menuItemOverridePlateType;
        private ToolStripMenuItem menuItemCheckForUpdate;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem menuItemStartStopLedStimulation;
        private ToolStripMenuItem menuItemLedStimulatorSettings;
        private ToolTip toolTipUpdate;
        private ToolStripMenuItem menuItemBootHeadstage;
        private ToolStripStatusLabel toolStripStatusLabelLiquidHandler;
        private ToolStripMenuItem menuItemConfigureMEAXpress;
        private ToolStripMenuItem menuItemViewMeaXpressManual;
        private ToolStripMenuItem menuItemDeleteDefault;

        /// <summary>
        /// Because this property has the same name as the WinForms Application class, the code
        /// calls that class by its full name (System.Windows.Forms.Application) wherever it needs
        /// DoEvents or Exit.
        /// </summary>
        public MultiwellSettings.enApplication Application { get; private set; }

		public MainForm()
		{
            // Name of the entry assembly; it is used both in the title and as the key the instance
            // handler uses to tell programs apart.
            productName = Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);
            programInstanceHandler = new ProgramInstanceHandler(8, productName);
            // InitInstanceIndex writes the assigned slot into instanceIndex through the ref
            // parameter and reports success or failure in the returned tuple.
            ResultTuple initResultTuple = programInstanceHandler.InitInstanceIndex(ref instanceIndex);
			if (initResultTuple.IsOK())
			{
                // Device change events are subscribed only once a slot was obtained, so a failed
                // start never receives them.
                programInstanceHandler.EvtDeviceChanged += OnEvtDeviceChanged;

                // Provisional title; InitializeGUI later replaces it through UpdateText.
                Text = productName + $"(Instance: {(instanceIndex + 1)})";
			}
			else
			{
                // Closing a form inside its constructor has no effect because it is not shown yet,
                // so Close is queued on the Load event and the constructor returns.
                MessageBox.Show(initResultTuple.Message, @"Error opening Multiwell-Screen", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Load += (s, e) => { Close(); };
				return;
			}

            // StartupControl runs the startup selection using the instance handler and returns the
            // user's choices in StartupInfo.
            StartupControl startup = new StartupControl();
            startupInfo = startup.Start(programInstanceHandler);

            // The user left the startup step; the form closes as soon as it loads.
            if (startupInfo.Quit)
			{
                Load += (s, e) => { Close(); };
                return;
            }

            // InitializeComponent is called inside SetUpExperiment, not here. On both early-return
            // paths above, no designer controls are created and the designer's FormClosing and
            // Load handlers are never attached.
            SetUpExperiment();
        }

        (bool start, bool init, bool dock, ExperimentDefinitionSettings experiment) reinitializeInfo = (false, false, true, null);

		private void OnEvtDeviceChanged(object sender, SharedMemoryEventArgs e)
		{
			// Projects each shared memory entry to its headstage information so it can be merged
			// into the startup device list.
			List<InfoHeadstage> infoHeadstages = e.SharedMemoryInfos.Select(i => i.HeadstageInfo).ToList();
			if (startupInfo != null)
			{
				// startupInfo is still null while StartupControl.Start is running, so events
				// raised that early skip the merge but are still forwarded below.
				SharedMemoryInfoHelper.UpdateHeadstageInfosFromSharedMemoryInfos(startupInfo.VelvaVia.AvailableSysavikDevices, infoHeadstages);
			}

			// Dont update headstage info or show any controls until DeviceSelectionDlg.Update() is finished!
			while (inDeviceSelectionDlgInitialize)
			{
				// Blocks the raising thread in 100 ms steps until InitializeMultiwellControl or
				// ShowDeviceSelection clears the flag. This keeps a half-built control from
				// receiving device changes.
				Thread.Sleep(100);
            }

			// Either receiver may be absent: there is no control before setup and no device dialog
			// outside ShowDeviceSelection.
			control?.DeviceChanged(e);

			deviceSelectionDlg?.DeviceChanged(e);
		}

		/// <summary>
		/// Main program control. Configures all different parts of the experiment
		/// Sets up the process, initializing and connecting the hardware, showing all dialogs and starting the experiment
		/// </summary>
		private void SetUpExperiment()
		{
			initializationRunning = true;
			// Copied from the startup result; every later choice of dock label, display cast and
			// layout file name depends on it.
			Application = startupInfo.Application;

			// Exit if user did not choose to run one of the two applications
			if (Application != MultiwellSettings.enApplication.NOT_SET)
			{
				// The wait dialog is modeless and all of the work below runs on the UI thread, so
				// the DoEvents calls between steps let the dialog repaint its progress.
				LoadWaitDlg loadWaitDlg = new LoadWaitDlg();
				loadWaitDlg.Show();

				// Persists user settings that the startup step may have changed before the long
				// setup starts.
				Properties.Settings.Default.Save();

				// Fix default MainForm resizing issue
				// https://stackoverflow.com/a/1989905
				WindowState = FormWindowState.Maximized;
				InitializeComponent();

				// The step values advance the wait dialog; they do not measure any work.
				loadWaitDlg.SetStep(10, "Setting up controls...");
				System.Windows.Forms.Application.DoEvents();

				// Replay mode: if the file named at startup cannot be loaded (missing name,
				// missing settings file or a failed load), the wait dialog is removed and the
				// application closes on Load.
				if (startupInfo.StartReplayer)
				{
					if (!InitializeReplayerControl(startupInfo.ReplayerFile))
					{
						loadWaitDlg.Close();
						loadWaitDlg.Dispose();
                        Load += (s, e) => { Close(); };
                        return;
                    }
				}
				else
				{
					// Live mode builds a MultiwellControl, which may call back into this form to
					// show USB, plate or device dialogs while it is being constructed.
					InitializeMultiwellControl();
				}
                loadWaitDlg.SetStep(60, "Setting up UI...");
				System.Windows.Forms.Application.DoEvents();
				// InitializeGUI must run first, because it sizes the split container and sets Dock
				// on the settings panels that InitializeDocking then places in the docking hosts.
				InitializeGUI();

				InitializeDocking();

                loadWaitDlg.SetStep(90, "Loading plate...");
				System.Windows.Forms.Application.DoEvents();

                // The wait dialog is closed before the warnings below are moved to the front, so
                // nothing covers them.
                loadWaitDlg.Close();
				loadWaitDlg.Dispose();

				// Show wizards and dialogs. Make them ontop of mainform
                if (UsbVendorWarningDlg.IsShowing)
                {
                    // Dialogs opened during control construction were created before the main
                    // window was laid out. They are moved to the front so they stay above it.
                    usbVendorWarningDlg.MoveToFront();                    
                }

                if (UsbSpeedWarningDlg.IsShowing)
                {
                    usbSpeedWarningDlg.MoveToFront();
                }

                if (UnidentifiedPlateDlg.IsShowing)
                {
                    unidentifiedPlateDlg.MoveToFront();
                }

                // Setup is finished, so any reinitialization requested meanwhile, for example by
                // device selection, is now run.
                initializationRunning = false;
                CheckForNecessaryReinitialization();

                if (control is MultiwellControl multiwellControl)
                {
                    // After a live setup the headstage is powered down through the control; replay
                    // mode has no headstage.
                    multiwellControl.PowerDownHeadstage(false);
                }
			}
			else
			{
				// No application was chosen, so the form closes on Load without building any
				// controls.
				Load += (s, e) => { Close(); };
				return;
            }
		}

        /// <summary>
        /// Initializes the UI control
        /// </summary>
        private void InitializeMultiwellControl()
        {
	        // One factory is shared by the settings and experiment panels so that both create
	        // their items the same way.
	        PanelControlItemFactory controlItemFactory = new PanelControlItemFactory();
            PanelSettingsControls panelSettingsControls = new PanelSettingsControls(controlItemFactory);
            // Before the window handle exists the definition is not applied here; OnHandleCreated
            // applies it to both panels later.
            if (IsHandleCreated)
            {
                panelSettingsControls.ApplyExperimentDefinition(startupInfo.Experiment);
            }

            PanelExperimentControls panelExperimentControls = new PanelExperimentControls(PanelExperimentControls.enControlMode.Measurement, controlItemFactory);
            if (IsHandleCreated)
            {
                // The experiment panel starts from empty ExperimentSettings; OnHandleCreated later
                // applies the control's own ExperimentSettings.
                panelExperimentControls.ApplyExperimentDefinition(startupInfo.Experiment, new ExperimentSettings { });
            }

            // Raised around construction so that OnEvtDeviceChanged holds device events back until
            // the new control exists.
            inDeviceSelectionDlgInitialize = true;

            // When a control is being replaced, the old one is detached from its device control
            // before the new one is built with the same instance handler and device list.
            if (control is MultiwellControl oldMultiwellControl)
            {
	            oldMultiwellControl.DisconnectDeviceControl();
            }
            // The form passes itself as the screen interface, so the constructor can already call
            // the public methods below.
            control = new MultiwellControl(this, panelSettingsControls, panelExperimentControls, Application,
                startupInfo.Experiment, startupInfo.PipetController, programInstanceHandler, startupInfo.VelvaVia);

            inDeviceSelectionDlgInitialize = false;

            // Pipet settings and the robot connection are optional startup results; each is
            // applied only when the startup step supplied it.
            if (startupInfo.PipetSettings != null)
            {
                ((MultiwellControl) control).ApplyPipetSettings(startupInfo.PipetSettings);
            }

            if (startupInfo.RobotAddress != null)
            {
                ((MultiwellControl) control).ConnectToRobot(startupInfo.RobotAddress);
            }

            // Handlers are attached to the new control before SignalState, so the first state
            // event already updates the menus.
            control.EvtState += OnControlEvtState;

            control.MultiwellOverviewDisplay.EvtWellFocused += OnMultiWellPanelEvtWellFocused;
            control.PlateInfo.EvtReset += OnPlateInfoEvtReset;

            // Restores the overview display switch that SaveOverviewDisplayEnableState stored when
            // the application was last closed in live mode.
            control.ApplicationControl.OverviewDisplay.Display.Settings.Enable = Properties.Settings.Default
                .EnableOverviewDisplay;

            // Makes the control raise EvtState with its current task states, which sets every
            // task-dependent menu item.
            control.SignalState();

            // Replay-only items are hidden in live mode; MEA Xpress configuration is shown only
            // when the experiment uses that pipetting.
            menuItemLoadReplayerFile.Visible = false;
            menuItemSaveResults.Visible = false;

            menuItemStartStopStimulation.Visible = true;
            menuItemStartStopLedStimulation.Visible = false;

            menuItemOverridePlateType.Visible = true;

            menuItemLedStimulatorSettings.Visible = false;
            menuItemConfigureMEAXpress.Visible = startupInfo.Experiment.Pipetting ==
                                                 ExperimentDefinitionSettings.enPipetting.MEA_XPRESS;

            // Hardware presence then overrides LED and liquid handler visibility; InitializeGUI
            // may override it again from the experiment definition.
            UpdateLedItemsVisibility();
            UpdateLiquidHandlerItemsVisibility();
        }

        /// <summary>
        /// Initializes the UI control for replayer
        /// </summary>
        /// <returns>Initialisation successful</returns>
        private bool InitializeReplayerControl(string replayFileName = null)
        {
            // Replay mode builds its experiment panel in Replayer mode and gives the control a
            // fresh settings panel that shares the same factory.
            PanelControlItemFactory controlItemFactory = new PanelControlItemFactory();
            PanelExperimentControls panelExperimentControls =
                new PanelExperimentControls(PanelExperimentControls.enControlMode.Replayer, controlItemFactory);

            control = new ReplayerControl(this, new PanelSettingsControls(controlItemFactory), panelExperimentControls,
                Application);

            control.EvtState += OnControlEvtState;

            control.MultiwellOverviewDisplay.EvtWellFocused += OnMultiWellPanelEvtWellFocused;
            control.PlateInfo.EvtReset += OnPlateInfoEvtReset;

            // Overview display is always on while replaying; its live-mode setting is neither read
            // nor saved here.
            control.ApplicationControl.OverviewDisplay.Display.Settings.Enable = true;

            // Load Replayer File is shown and enabled; Save Results is shown but disabled until a
            // task state enables it.
            menuItemLoadReplayerFile.Visible = true;
            menuItemLoadReplayerFile.Enabled = true;
            menuItemLoadReplayerFile.Image = ControlIcons.OpenFile;

            menuItemSaveResults.Visible = true;
            menuItemSaveResults.Enabled = false;
            menuItemSaveResults.Image = ControlIcons.SaveResults;

            // Stimulation, plate override, LED settings and MEA Xpress commands do not apply to
            // recordings and are hidden.
            menuItemStartStopStimulation.Visible = false;
            menuItemStartStopLedStimulation.Visible = false;

            menuItemOverridePlateType.Visible = false;
            menuItemLedStimulatorSettings.Visible = false;
            menuItemConfigureMEAXpress.Visible = false;

            UpdateLedItemsVisibility();

            // Without a file name the control is built but nothing is loaded, and the method
            // returns false. StartReplayer ignores this result, while SetUpExperiment closes the
            // application on it.
            if (!string.IsNullOrEmpty(replayFileName))
            {
                if (control is ReplayerControl replayerControl)
                {
                    // Both companion files come from the same base path: "plate1.mwr" gives
                    // "plate1.mwd" for raw data and "plate1.mws" for settings.
                    string rawDataFileName = Path.ChangeExtension(replayFileName, ".mwd");
                    
                    string settingsFileName = Path.ChangeExtension(replayFileName, ".mws");
                    if (File.Exists(settingsFileName))
                    {
                        // The recording's own application decides which kind of replayer is
                        // needed. If it matches the current Application, the files are loaded
                        // directly.
                        MultiwellSettings.enApplication application =
                            MultiwellSettings.ReadApplicationFromFile(settingsFileName);
                        if (application == Application)
                        {
                            return replayerControl.LoadReplayerFile(rawDataFileName, settingsFileName);
                        }

                        // On a mismatch, Application is switched and the replayer control is
                        // rebuilt for the recording's application. The recursive call then finds a
                        // matching application and loads the files.
                        Application = application;
                        return InitializeReplayerControl(replayFileName);
                    }
                }
            }

            // Reached when no name was given, the settings file does not exist or the control is
            // not a replayer.
            return false;
        }

        private void OnControlEvtState(object sender, BaseControl.StateEventArgs e)
        {
            // The control raises this event from its own threads; the update is posted
            // asynchronously so the raising thread never waits on the UI.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateOnControlEvtState(OnControlEvtState), sender, e);
                return;
            }

            // For these items IDLE means unavailable, and any other state enables them. Load
            // Results, however, is enabled only while its task is exactly ACTIVE.
            menuItemLoadReplayerFile.Enabled = e.TaskStateHandler.GetState(enTask.LOAD_SAVE) != enTaskState.IDLE;
            menuItemSaveResults.Enabled = e.TaskStateHandler.GetState(enTask.SAVE_RESULTS) != enTaskState.IDLE;
            menuItemLoadResults.Enabled = e.TaskStateHandler.GetState(enTask.LOAD_RESULTS) == enTaskState.ACTIVE;

            // Each task's state drives its start/stop item; the combined rules for configuration,
            // application mode and headstage power follow.
            SetExploreMenuState(e.TaskStateHandler.GetState(enTask.EXPLORE));
            SetExperimentMenuState(e.TaskStateHandler.GetState(enTask.SWEEP));
            SetStimulationMenuState(e.TaskStateHandler.GetState(enTask.STIM));
            SetLedStimulationMenuState(e.TaskStateHandler.GetState(enTask.LED_STIM));
            SetLoadSaveMenuState(e.TaskStateHandler);
            SetApplicationModeMenuState(e.TaskStateHandler);
            SetHeadstagePowerState(e.TaskStateHandler);

            // LED items are re-evaluated on each state change because LED hardware can appear or
            // disappear while running.
            UpdateLedItemsVisibility();
        }

        /// <summary>
        /// Public so the control can call it from any thread. Live mode asks whether an LED
        /// stimulator is connected now, replay mode asks whether the recording had one, and any
        /// other control hides the items.
        /// </summary>
        public void UpdateLedItemsVisibility()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateUpdate(UpdateLedItemsVisibility));
                return;
            }

            bool ledStimulatorIsPresent = false;
            if (control is MultiwellControl multiwellControl)
            {
                ledStimulatorIsPresent = multiwellControl.IsLedStimulatorPresent();
            }
            else if (control is ReplayerControl replayerControl)
            {
                ledStimulatorIsPresent = replayerControl.WasLedStimulatorPresent();
            }

            toolStripStatusLabelLedStimulation.Visible = ledStimulatorIsPresent;
            menuItemStartStopLedStimulation.Visible = ledStimulatorIsPresent;
            menuItemLedStimulatorSettings.Visible = ledStimulatorIsPresent;
        }

        /// <summary>
        /// Only live mode changes liquid handler items; in replay mode they keep the visibility set
        /// when the replayer was built.
        /// </summary>
        public void UpdateLiquidHandlerItemsVisibility()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateUpdate(UpdateLiquidHandlerItemsVisibility));
                return;
            }

            if (control is MultiwellControl multiwellControl)
            {
                bool liquidHandlerIsPresent = multiwellControl.IsLiquidHandlerPresent();
                toolStripStatusLabelLiquidHandler.Visible = liquidHandlerIsPresent;
                menuItemConfigureMEAXpress.Visible = liquidHandlerIsPresent;
            }
        }

        /// <summary>
        /// Decides whether the user may switch experiments or load recordings.
        /// </summary>
        private void SetApplicationModeMenuState(TaskStateHandler stateHandler)
        {
            enTaskState sweepState = stateHandler.GetState(enTask.SWEEP);
            enTaskState exploreState = stateHandler.GetState(enTask.EXPLORE);
            enTaskState stimState = stateHandler.GetState(enTask.STIM);
            enTaskState loadResultsState = stateHandler.GetState(enTask.LOAD_RESULTS);

            // Starts true only when explore, sweep and stimulation are all not ACTIVE.
            bool state = exploreState != enTaskState.ACTIVE &&
                         sweepState != enTaskState.ACTIVE &&
                         stimState != enTaskState.ACTIVE;

            // Replay mode stops at the rule above; live mode adds two more rules.
            if (!(control is ReplayerControl))
            {
                // Live mode also needs at least one of the four tasks to be non-IDLE. Example: all
                // four IDLE gives true AND false = false, so both items are disabled.
                state &= loadResultsState != enTaskState.IDLE ||
                         exploreState != enTaskState.IDLE ||
                         sweepState != enTaskState.IDLE ||
                         stimState != enTaskState.IDLE;

                // Exception: while results loading is ACTIVE and neither explore nor sweep is
                // IDLE, the items are enabled even if sweep is ACTIVE. Example: sweep ACTIVE,
                // results ACTIVE, explore non-IDLE gives false, then true.
                state |= loadResultsState == enTaskState.ACTIVE &&
                         exploreState != enTaskState.IDLE &&
                         sweepState != enTaskState.IDLE;
            }

            menuItemDefineExperiment.Enabled = state;
            menuItemLoadRecordings.Enabled = state;
        }

        private void SetLoadSaveMenuState(TaskStateHandler stateHandler)
        {
            enTaskState sweepState = stateHandler.GetState(enTask.SWEEP);
            enTaskState exploreState = stateHandler.GetState(enTask.EXPLORE);
            enTaskState stimState = stateHandler.GetState(enTask.STIM);
            enTaskState loadResultsState = stateHandler.GetState(enTask.LOAD_RESULTS);

            // Plate override needs all four tasks, including results loading, to be not ACTIVE.
            bool state = exploreState != enTaskState.ACTIVE &&
                         sweepState != enTaskState.ACTIVE &&
                         stimState != enTaskState.ACTIVE &&
                         loadResultsState != enTaskState.ACTIVE;

            menuItemOverridePlateType.Enabled = state;

            // Configuration items need no acquisition running and explore not IDLE. A non-IDLE
            // explore state here marks a control that is ready for use.
            if (exploreState != enTaskState.ACTIVE && sweepState != enTaskState.ACTIVE &&
                stimState != enTaskState.ACTIVE && exploreState != enTaskState.IDLE)
            {
                // Live mode can load and save configurations and defaults; Restore and Delete
                // Default depend on whether the default file exists.
                if (control is MultiwellControl)
                {
                    menuItemSaveConfiguration.Enabled = true;
                    menuItemLoadConfiguration.Enabled = true;
                    menuItemSaveDefault.Enabled = true;
                    menuItemRestoreDefault.Enabled = control.DefaultConfigurationFileExists();
                    menuItemDeleteDefault.Enabled = control.DefaultConfigurationFileExists();
                }
                else
                {
                    // A replayer can only save its current configuration.
                    menuItemSaveConfiguration.Enabled = true;
                    menuItemLoadConfiguration.Enabled = false;
                    menuItemSaveDefault.Enabled = false;
                    menuItemRestoreDefault.Enabled = false;
                    menuItemDeleteDefault.Enabled = false;
                }
            }
            else
            {
                // Export Results is disabled here but not enabled in the other branch; only
                // SetResultsExportEnabledState turns it on.
                menuItemSaveConfiguration.Enabled = false;
                menuItemLoadConfiguration.Enabled = false;
                menuItemSaveDefault.Enabled = false;
                menuItemRestoreDefault.Enabled = false;
                menuItemDeleteDefault.Enabled = false;

                menuItemExportResults.Enabled = false;
            }
        }

        /// <summary>
        /// Shared pattern of the four start/stop items: enabled unless IDLE, and while ACTIVE the
        /// item turns into a Stop command with the stop icon.
        /// </summary>
        private void SetStimulationMenuState(enTaskState stimulatorState)
        {
            menuItemStartStopStimulation.Enabled = stimulatorState != enTaskState.IDLE;

            if (stimulatorState == enTaskState.ACTIVE)
            {
                menuItemStartStopStimulation.Image = ControlIcons.Stop;
                menuItemStartStopStimulation.Text = "Stop Stimulator";
            }
            else
            {
                menuItemStartStopStimulation.Image = ControlIcons.StartStimulator;
                menuItemStartStopStimulation.Text = "Start Stimulator";
            }
        }

        private void SetLedStimulationMenuState(enTaskState stimulatorState)
        {
            menuItemStartStopLedStimulation.Enabled = stimulatorState != enTaskState.IDLE;

            if (stimulatorState == enTaskState.ACTIVE)
            {
                menuItemStartStopLedStimulation.Image = ControlIcons.Stop;
                menuItemStartStopLedStimulation.Text = "Stop LED Stimulator";
            }
            else
            {
                menuItemStartStopLedStimulation.Image = ControlIcons.StartLedStimulator;
                menuItemStartStopLedStimulation.Text = "Start LED Stimulator";
            }
        }

        private void SetExperimentMenuState(enTaskState experimentState)
        {
            menuItemStartStopExperiment.Enabled = experimentState != enTaskState.IDLE;

            if (experimentState == enTaskState.ACTIVE)
            {
                menuItemStartStopExperiment.Image = ControlIcons.Stop;
                menuItemStartStopExperiment.Text = "Stop Experiment";
            }
            else
            {
                menuItemStartStopExperiment.Image = ControlIcons.StartExperiment;
                menuItemStartStopExperiment.Text = "Start Experiment";
            }
        }

        private void SetExploreMenuState(enTaskState exploreState)
        {
            menuItemStartStopExplore.Enabled = exploreState != enTaskState.IDLE;

            if (exploreState == enTaskState.ACTIVE)
            {
                menuItemStartStopExplore.Image = ControlIcons.Stop;
                menuItemStartStopExplore.Text = "Stop Exploring";
            }
            else
            {
                menuItemStartStopExplore.Image = ControlIcons.StartExploring;
                menuItemStartStopExplore.Text = "Explore Cell Culture";
            }
        }

        /// <summary>
        /// Rebuilds the menu appearance and the split container for the current control. It also
        /// runs after a configuration load and after each control replacement.
        /// </summary>
        private void InitializeGUI()
        {
	        // Rebuilds the title so a newly connected headstage shows up.
	        productName = Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);
	        UpdateText();

            // With a zero-width split container, everything below is skipped, including icons,
            // labels and the visibility rules.
            if (splitContainerMain.Width == 0)
            {
                return;
            }

            // Left side
            splitContainerMain.FixedPanel = FixedPanel.Panel1;
            // The settings side gets the panel's preferred width plus its horizontal margins, but
            // at least 380. For example, 340 plus 3 plus 3 gives 346, which becomes 380, while 420
            // plus 6 gives 426.
            splitContainerMain.SplitterDistance = Math.Max(control.SettingsControls.Control.PreferredSize.Width + control.SettingsControls.Control.Margin.Left + control.SettingsControls.Control.Margin.Right, 380);

            control.SettingsControls.Control.Dock = DockStyle.Fill;
            control.ExperimentControls.Control.Dock = DockStyle.Fill;

            // Menu icons
            menuItemStartStopExperiment.Image = ControlIcons.StartExperimentSmall;
            menuItemStartStopExplore.Image = ControlIcons.StartExploringSmall;
            menuItemStartStopStimulation.Image = ControlIcons.StartStimulatorSmall;
            menuItemStartStopLedStimulation.Image = ControlIcons.StartLedStimulatorSmall;

            menuItemAnalyzerSettings.Image = ControlIcons.AnalyzerSettingsSmall;
            menuItemDataSourceSettings.Image = ControlIcons.DataSourceSettingsSmall;

            // The compounds item icon follows the experiment type; every type other than COMPOUNDS
            // and CELLS uses the groups icon.
            switch (startupInfo.Experiment.Experiment)
            {
                case ExperimentDefinitionSettings.enExperiment.COMPOUNDS:
                    menuItemCompounds.Image = ControlIcons.CompoundsSmall;
                    break;
                case ExperimentDefinitionSettings.enExperiment.CELLS:
                    menuItemCompounds.Image = ControlIcons.CellsSmall;
                    break;
                default:
                    menuItemCompounds.Image = ControlIcons.GroupsSmall;
                    break;
            }

            // The item label comes from the experiment's alias plus "s", so it reads, for example,
            // "Compounds" or the plural of the experiment's own alias.
            ExperimentAlias ea =
                ExperimentAliasGenerator.GetExperimentAliases(control.MultiwellSettings.ExperimentDefinition
                    .Experiment);
            menuItemCompounds.Text = ea.Compound + "s";

            menuItemExperimentalFlow.Image = ControlIcons.ExperimentalFlowSmall;
            menuItemLabBook.Image = ControlIcons.LabBookSmall;
            menuItemRecorderSettings.Image = ControlIcons.RecorderSettingsSmall;
            menuItemReportSheetSettings.Image = ControlIcons.ReportSheetSettingsSmall;
            menuItemStimulatorSettings.Image = ControlIcons.StimulatorSettingsSmall;
            menuItemLedStimulatorSettings.Image = ControlIcons.LedStimulatorSettingsSmall;
            menuItemConfigureMEAXpress.Image = ControlIcons.MeaXpressSmall;


            // Enable/disable stimulator and report sheet menu items depending on ExperimentDefinition
            menuItemStartStopStimulation.Visible =
                startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.ELECTRODE ||
                startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.BOTH;
            // Electrode stimulator items are shown for ELECTRODE or BOTH, and LED items for LED or
            // BOTH. This replaces the hardware-based LED visibility until the next state event
            // calls UpdateLedItemsVisibility again.
            menuItemStimulatorSettings.Visible =
                startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.ELECTRODE ||
                startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.BOTH;

            menuItemStartStopLedStimulation.Visible =
                startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.LED ||
                startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.BOTH;
            menuItemLedStimulatorSettings.Visible =
                startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.LED ||
                startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.BOTH;

            // Report sheet settings only make sense when the experiment reports to a report sheet.
            menuItemReportSheetSettings.Visible =
                startupInfo.Experiment.Reporting == ExperimentDefinitionSettings.enReporting.REPORT_SHEET;

            // MEA Xpress items are both shown and enabled only for MEA_XPRESS pipetting;
            // UpdateLiquidHandlerItemsVisibility may later change their visibility.
            menuItemConfigureMEAXpress.Visible =
                startupInfo.Experiment.Pipetting == ExperimentDefinitionSettings.enPipetting.MEA_XPRESS;
            menuItemConfigureMEAXpress.Enabled =
                startupInfo.Experiment.Pipetting == ExperimentDefinitionSettings.enPipetting.MEA_XPRESS;

            // Control dependend menu items
            menuItemExportResults.Enabled = false;

            // Only live mode can define a new experiment; loading recordings is offered in both
            // modes.
            menuItemDefineExperiment.Visible = control is MultiwellControl;
            menuItemLoadRecordings.Visible = true;
        }

        private void UpdateText()
        {
	        // Example title: "Screen (Instance: 2, Serial Number: 123, Headstage: 456)". The
	        // Headstage part appears only for sysavik headstages.
	        Text = productName + $" (Instance: {(instanceIndex + 1)}";
	        // Set by DataSourceConnected after device selection; until then the title shows only
	        // the instance number.
	        if(connectedHeadstageInfo != null)
	        {
                Text += $", Serial Number: {connectedHeadstageInfo.Serial}";
		        if(connectedHeadstageInfo.IsSysavik)
		        {
                    Text += $", Headstage: {connectedHeadstageInfo.SysavikSerial}";
		        }
	        }
	        Text += ")";
        }

        /// <summary>
        /// loadDockState false builds the default arrangement and ignores saved files; this is used
        /// by Reset Window Arrangement and Load Configuration.
        /// </summary>
        private void InitializeDocking(bool loadDockState = true)
        {
            // Aliases for the current experiment supply the dose-response label.
            var ea =
                ExperimentAliasGenerator.GetExperimentAliases(control.MultiwellSettings.ExperimentDefinition
                    .Experiment);

            // Control
            dockControl = new DockControl();
            // Both hosts get the same caption styling: blue with white text when active, gray with
            // black text when inactive.
            dockControl.Dock = DockStyle.Fill;
            dockControl.DockingManager.VisualStyle = Syncfusion.Windows.Forms.VisualStyle.Default;

            dockControl.DockingManager.ActiveCaptionBackground =
                new BrushInfo(Multiwell.GUI.Utils.Colors.ControlIconBlue);
            dockControl.DockingManager.ActiveCaptionFont = new Font("Segoe UI", 9, FontStyle.Bold);
            dockControl.DockingManager.ActiveCaptionForeGround = Color.White;
            dockControl.DockingManager.InActiveCaptionBackground =
                new BrushInfo(Multiwell.GUI.Utils.Colors.DisabledGray);
            dockControl.DockingManager.InActiveCaptionFont = new Font("Segoe UI", 9, FontStyle.Bold);
            dockControl.DockingManager.InActiveCaptionForeGround = Color.Black;

            // Automatic persistence is turned off; SaveDockState and LoadDockState handle the
            // layout files explicitly.
            dockControl.DockingManager.PersistState = false;

            // Data
            dockData = new DockData();
            // The data host is styled exactly like the control host.
            dockData.Dock = DockStyle.Fill;
            dockData.DockingManager.VisualStyle = Syncfusion.Windows.Forms.VisualStyle.Default;

            dockData.DockingManager.ActiveCaptionBackground = new BrushInfo(Multiwell.GUI.Utils.Colors.ControlIconBlue);
            dockData.DockingManager.ActiveCaptionFont = new Font("Segoe UI", 9, FontStyle.Bold);
            dockData.DockingManager.ActiveCaptionForeGround = Color.White;
            dockData.DockingManager.InActiveCaptionBackground =
                new BrushInfo(Multiwell.GUI.Utils.Colors.DisabledGray);
            dockData.DockingManager.InActiveCaptionFont = new Font("Segoe UI", 9, FontStyle.Bold);
            dockData.DockingManager.InActiveCaptionForeGround = Color.Black;

            dockData.DockingManager.PersistState = false;

            // The raw data display is docked but not added to dockDataNames, so a saved layout is
            // accepted whether or not it mentions it.
            dockData.DockingManager.SetEnableDocking(control.ApplicationControl.RawDataDisplay.Display, true);
            dockData.DockingManager.SetDockLabel(control.ApplicationControl.RawDataDisplay.Display, "Raw Data");
            dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.RawDataDisplay.Display, false);

            // Names of docked controls; LoadDockState accepts a saved layout only if its text
            // contains every name in the list.
            List<string> dockControlNames = new List<string>();
            List<string> dockDataNames = new List<string>();

            dockData.DockingManager.SetEnableDocking(control.ApplicationControl.SegmentDisplay.Display, true);
            dockDataNames.Add(control.ApplicationControl.SegmentDisplay.Display.Name);

            // Segment labels depend on the application: averages for cardio, cutouts for neuro.
            // Neuro also labels the PSTH display, which it reaches by casting ApplicationControl
            // to NeuroControl.
            if (Application == MultiwellSettings.enApplication.CARDIO)
            {
                dockData.DockingManager.SetDockLabel(control.ApplicationControl.SegmentDisplay.Display,
                    "Averages");
            }
            else if (Application == MultiwellSettings.enApplication.NEURO)
            {
                dockData.DockingManager.SetDockLabel(control.ApplicationControl.SegmentDisplay.Display,
                    "Cutouts");

                dockData.DockingManager.SetDockLabel(((NeuroControl) control.ApplicationControl).PSTHDisplay.Display,
                    "PSTH Plots");
            }

            dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.SegmentDisplay.Display, false);

            dockData.DockingManager.SetEnableDocking(control.ApplicationControl.OverviewDisplay.Display, true);
            dockData.DockingManager.SetDockLabel(control.ApplicationControl.OverviewDisplay.Display,
                "Raw Data Overview");
            dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.OverviewDisplay.Display, false);
            dockDataNames.Add(control.ApplicationControl.OverviewDisplay.Display.Name);

            // The map display exists in both applications and shows 2D latency for cardio or spike
            // counts for neuro.
            if (Application == MultiwellSettings.enApplication.CARDIO)
            {
                dockData.DockingManager.SetEnableDocking(control.ApplicationControl.MapDisplay, true);
                dockData.DockingManager.SetDockLabel(control.ApplicationControl.MapDisplay, "2D Latency");
                dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.MapDisplay, false);
            }
            else if (Application == MultiwellSettings.enApplication.NEURO)
            {
                dockData.DockingManager.SetEnableDocking(control.ApplicationControl.MapDisplay, true);
                dockData.DockingManager.SetDockLabel(control.ApplicationControl.MapDisplay, "Spike Counts");
                dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.MapDisplay, false);
            }

            dockDataNames.Add(control.ApplicationControl.MapDisplay.Name);

            dockData.DockingManager.SetEnableDocking(control.ApplicationControl.ParameterDisplay, true);
            dockData.DockingManager.SetDockLabel(control.ApplicationControl.ParameterDisplay, "Result per channel");
            dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.ParameterDisplay, false);
            dockDataNames.Add(control.ApplicationControl.ParameterDisplay.Name);

            // Raw data is docked left at half the host width, and segment and overview are tabbed
            // onto it. Sizes use dockData's size before it is added to the split container at the
            // end.
            dockData.DockingManager.DockControl(control.ApplicationControl.RawDataDisplay.Display, dockData,
                DockingStyle.Left, dockData.Width / 2);
            dockData.DockingManager.DockControl(control.ApplicationControl.SegmentDisplay.Display,
                control.ApplicationControl.RawDataDisplay.Display, DockingStyle.Tabbed, dockData.Width / 2);
            dockData.DockingManager.DockControl(control.ApplicationControl.OverviewDisplay.Display,
                control.ApplicationControl.SegmentDisplay.Display, DockingStyle.Tabbed, dockData.Width / 2);

            // Experiments other than GROUPS have a dose-response display. It goes on the right,
            // the map goes below it at a third of the height, and the parameter display sits right
            // of the map at a quarter of the width. For example, a width of 1200 gives 600 and
            // 300.
            if (startupInfo.Experiment.Experiment != ExperimentDefinitionSettings.enExperiment.GROUPS)
            {
                dockData.DockingManager.SetEnableDocking(control.ApplicationControl.DoseResponseDisplay, true);
                dockData.DockingManager.SetDockLabel(control.ApplicationControl.DoseResponseDisplay,
                    ea.DoseResponse);
                dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.DoseResponseDisplay,
                    false);

                dockData.DockingManager.DockControl(control.ApplicationControl.DoseResponseDisplay, dockData,
                    DockingStyle.Right, dockData.Width / 2);

                dockData.DockingManager.DockControl(control.ApplicationControl.MapDisplay,
                    control.ApplicationControl.DoseResponseDisplay,
                    DockingStyle.Bottom, dockData.Height / 3);

                dockData.DockingManager.DockControl(control.ApplicationControl.ParameterDisplay,
                    control.ApplicationControl.MapDisplay,
                    DockingStyle.Right, dockData.Width / 4);

                // The dose-response name is required in saved layouts only when the display is
                // docked.
                dockDataNames.Add(control.ApplicationControl.DoseResponseDisplay.Name);
            }
            else
            {
                // GROUPS layout: the map sits on the right at a quarter of the width, and the
                // parameter display sits below it at half the height.
                dockData.DockingManager.DockControl(control.ApplicationControl.MapDisplay, dockData,
                    DockingStyle.Right, dockData.Width / 4);

                dockData.DockingManager.DockControl(control.ApplicationControl.ParameterDisplay,
                    control.ApplicationControl.MapDisplay,
                    DockingStyle.Bottom, dockData.Height / 2);
            }

            // The PSTH display is added as a tab next to raw data only for neuro experiments that
            // use some kind of stimulation.
            if (Application == MultiwellSettings.enApplication.NEURO &&
                startupInfo.Experiment.Stimulation != ExperimentDefinitionSettings.enStimulation.NOT_SET)
            {
                dockData.DockingManager.DockControl(((NeuroControl) control.ApplicationControl).PSTHDisplay.Display,
                    control.ApplicationControl.RawDataDisplay.Display,
                    DockingStyle.Tabbed, dockData.Width / 2);
            }

            // Settings, experiment control, well selection and log panels go into the left host
            // and are recorded for layout validation.
            dockControl.DockingManager.SetEnableDocking(control.SettingsControls.Control, true);
            dockControl.DockingManager.SetDockLabel(control.SettingsControls.Control, "Settings");
            dockControl.DockingManager.SetCloseButtonVisibility(control.SettingsControls.Control, false);
            dockControlNames.Add(control.SettingsControls.Control.Name);

            dockControl.DockingManager.SetEnableDocking(control.ExperimentControls.Control, true);
            dockControl.DockingManager.SetDockLabel(control.ExperimentControls.Control, "Experiment Control");
            dockControl.DockingManager.SetCloseButtonVisibility(control.ExperimentControls.Control, false);
            dockControlNames.Add(control.ExperimentControls.Control.Name);

            dockControl.DockingManager.SetEnableDocking(control.MultiwellOverviewDisplay, true);
            dockControl.DockingManager.SetDockLabel(control.MultiwellOverviewDisplay, "Multiwell Selection Panel");
            dockControl.DockingManager.SetCloseButtonVisibility(control.MultiwellOverviewDisplay, false);
            dockControlNames.Add(control.MultiwellOverviewDisplay.Name);

            dockControl.DockingManager.SetEnableDocking(control.LogfileTextBox, true);
            dockControl.DockingManager.SetDockLabel(control.LogfileTextBox, "Logfile");
            dockControl.DockingManager.SetCloseButtonVisibility(control.LogfileTextBox, false);
            dockControlNames.Add(control.LogfileTextBox.Name);

            // The log is docked at the bottom at a quarter of the host height.
            dockControl.DockingManager.DockControl(control.LogfileTextBox, dockControl, DockingStyle.Bottom,
                dockControl.Height / 4);
            // Temperature control exists only for a live control whose data source is HEADSTAGE;
            // it is tabbed onto the log.
            if (control is MultiwellControl multiwellControl &&
                multiwellControl.MultiwellSettings.DataSourceSettings.SelectedDataSource ==
                DataSourceSettings.enDataSource.HEADSTAGE)
            {
                dockControl.DockingManager.SetEnableDocking(multiwellControl.TemperatureDisplay, true);
                dockControl.DockingManager.SetDockLabel(multiwellControl.TemperatureDisplay,
                    "Temperature Control");
                dockControl.DockingManager.SetCloseButtonVisibility(multiwellControl.TemperatureDisplay, false);
                dockControlNames.Add(multiwellControl.TemperatureDisplay.Name);
                dockControl.DockingManager.DockControl(multiwellControl.TemperatureDisplay, control.LogfileTextBox,
                    DockingStyle.Tabbed, dockData.Height / 4);
            }

            // The three main panels are docked to the top in this order, with heights of one half,
            // one third and one seventh of the host height.
            dockControl.DockingManager.DockControl(control.MultiwellOverviewDisplay, dockControl, DockingStyle.Top,
                dockControl.Height / 2);
            dockControl.DockingManager.DockControl(control.ExperimentControls.Control, dockControl, DockingStyle.Top,
                dockControl.Height / 3);
            dockControl.DockingManager.DockControl(control.SettingsControls.Control, dockControl, DockingStyle.Top,
                dockControl.Height / 7);

            // The hosts are added to the split container only after everything is docked;
            // FinishDocking removes them again before a rebuild.
            splitContainerMain.Panel1.Controls.Add(dockControl);
            splitContainerMain.Panel2.Controls.Add(dockData);

            if (loadDockState)
            {
                // Data layout loads first, then control layout, each from the file for the current
                // mode and application.
                LoadDockState(dockControlNames, dockDataNames);

                // The dose-response label is set again after loading so the caption shows the
                // current experiment's alias.
                if (startupInfo.Experiment.Experiment != ExperimentDefinitionSettings.enExperiment.GROUPS)
                {
                    dockData.DockingManager.SetDockLabel(control.ApplicationControl.DoseResponseDisplay,
                        ea.DoseResponse);
                }
            }

            // Brings the raw data tab to the front regardless of which tab the loaded layout had
            // active.
            dockData.DockingManager.ActivateControl(control.ApplicationControl.RawDataDisplay.Display);
            
            // FinishDocking hid the split container during a rebuild; showing it again here ends
            // the rebuild.
            splitContainerMain.Visible = true;
            // Applied again because the settings panel was just placed into a new host.
            control.SettingsControls.ApplyExperimentDefinition(startupInfo.Experiment);
        }

        private void OnMainFormClosing(object sender, FormClosingEventArgs e)
        {
            // Without a control, closing goes straight to saving dock state and releasing the
            // instance slot.
            if (control != null)
            {
                bool isActive = false;
                // Closing is refused while an experiment, explore phase or stimulation is ACTIVE.
                // Only the first matching task is reported, and e.Cancel keeps the window open.
                if (control.GetTaskState(enTask.SWEEP) == enTaskState.ACTIVE)
                {
                    MessageBox.Show("Please stop the experiment before closing Multiwell-Screen!");
                    isActive = true;
                }
                else if (control.GetTaskState(enTask.EXPLORE) == enTaskState.ACTIVE)
                {
                    MessageBox.Show("Please stop the explore phase before closing Multiwell-Screen!");
                    isActive = true;
                }
                else if (control.GetTaskState(enTask.STIM) == enTaskState.ACTIVE)
                {
                    MessageBox.Show("Please stop the stimulation before closing Multiwell-Screen");
                    isActive = true;
                }

                if (isActive)
                {
                    e.Cancel = true;
                    return;
                }

                // The overview display switch is stored only when the close really proceeds.
                SaveOverviewDisplayEnableState();
            }

            // Layout is saved while the control still exists, since the file name depends on its
            // type. The control is then finished and disconnected, and finally the instance slot
            // is released for other instances.
            SaveDockState();
            control?.Finish();
            control?.Disconnect();

			programInstanceHandler?.CloseDownInstance(instanceIndex);
        }

        private void LoadDockState(List<string> dockControlNames, List<string> dockDataNames)
        {
            // Data layout first, then control layout; each file is checked on its own, so one can
            // load while the other keeps its default.
            LoadDockState("DataDockState", dockData.DockingManager, dockDataNames);
            LoadDockState("ControlDockState", dockControl.DockingManager, dockControlNames);
        }

        private void LoadDockState(string baseName, DockingManager manager, List<string> neededControls)
        {
            // File name: the roaming folder, the optional "Replayer" prefix, the base name and
            // then the application enum name. For example, live cardio control gives
            // "ControlDockStateCARDIO.xml".
            string fileName = DefinedPaths.RoamingFolder();
            if (control is MultiwellControl)
            {
                fileName += baseName;
            }
            else
            {
                fileName = fileName + @"Replayer" + baseName;
            }

            fileName += Application.ToString();

            if (File.Exists(fileName + ".xml"))
            {
                string dockState = File.ReadAllText(fileName + ".xml");

                // A saved layout is applied only if its text contains every needed control name.
                // If any is missing, for example a display added for a new experiment type, the
                // default layout stays.
                bool load = true;
                foreach (string controlName in neededControls)
                {
                    if (!dockState.Contains(controlName))
                    {
                        load = false;
                        break;
                    }
                }

                if (load)
                {
                    // The serializer is given the name without ".xml", the same way SaveDockState
                    // creates it.
                    AppStateSerializer dockSerializer = new AppStateSerializer(Syncfusion.Runtime.Serialization.SerializeMode.XMLFile, fileName);

                    manager.LoadDockState(dockSerializer);
                }
            }
        }

        private void SaveDockState()
        {
	        // Nothing to save when docking was never built, as on early exits from setup.
	        if (dockData == null || dockControl == null)
	        {
	            return;
	        }
            // File names mirror LoadDockState: "DataDockState" or "ReplayerDataDockState" plus the
            // application name.
            string fileName = DefinedPaths.RoamingFolder();
            if (control is MultiwellControl)
            {
                fileName += "DataDockState";
            }
            else
            {
                fileName += @"ReplayerDataDockState";
            }

            fileName += Application.ToString();

            AppStateSerializer dockSerializer =
                new AppStateSerializer(Syncfusion.Runtime.Serialization.SerializeMode.XMLFile, fileName);

            dockData.DockingManager.SaveDockState(dockSerializer);
            // PersistNow writes the file at once instead of waiting for the serializer to be
            // released.
            dockSerializer.PersistNow();

            // The control host layout goes to its own file in the same naming scheme.
            fileName = DefinedPaths.RoamingFolder();
            if (control is MultiwellControl)
            {
                fileName += "ControlDockState";
            }
            else
            {
                fileName += @"ReplayerControlDockState";
            }

            fileName += Application.ToString();

            dockSerializer = new AppStateSerializer(Syncfusion.Runtime.Serialization.SerializeMode.XMLFile, fileName);

            dockControl.DockingManager.SaveDockState(dockSerializer);
            dockSerializer.PersistNow();
        }

        /// <summary>
        /// Only live mode stores the overview switch; replay mode always turns it on and must not
        /// overwrite the saved choice.
        /// </summary>
        private void SaveOverviewDisplayEnableState()
        {
            if (control is MultiwellControl)
            {
                Properties.Settings.Default.EnableOverviewDisplay =
                    control.ApplicationControl.OverviewDisplay.Display.Settings.Enable;
                Properties.Settings.Default.Save();
            }
        }

        private void OnMenuItemExitClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The settings menu handlers forward to the control, which opens the matching settings
        /// dialog.
        /// </summary>
        private void OnMenuItemLabBookClick(object sender, EventArgs e)
        {
            control.SettingsLabBookClick();
        }

        private void OnMenuItemCompoundsClick(object sender, EventArgs e)
        {
            control.SettingsCompoundsClick();
        }

        private void OnMenuItemExperimentalFlowClick(object sender, EventArgs e)
        {
            control.SettingsExperimentalFlowClick(false);
        }

        private void OnMenuItemAnalyzerClick(object sender, EventArgs e)
        {
            control.SettingsAnalyzerClick();
        }

        private void OnMenuItemDataAcquisitionClick(object sender, EventArgs e)
        {
            control.SettingsDataSourceClick();
        }

        private void OnMenuItemStimulatorClick(object sender, EventArgs e)
        {
            control.SettingsStimulatorClick();
        }

        private void OnMenuItemLedStimulatorSettingsClick(object sender, EventArgs e)
        {
            control.SettingsLedStimulatorClick(false);
        }

        /// <summary>
        /// Toggles headstage power: if linked it powers down on a thread-pool task, otherwise it
        /// boots until linked. The current control is captured first, so awaited work targets it
        /// even if the field is replaced meanwhile.
        /// </summary>
        private async void OnMenuItemBootHeadstageClick(object sender, EventArgs e)
        {
            var baseControl = control;
            if (baseControl is MultiwellControl multiwellControl)
            {
	            if (multiwellControl.IsHeadstageLinked())
	            {
		            await Task.Run(() => { multiwellControl.PowerDownHeadstage(false); });
	            }
	            else
	            {
		            await multiwellControl.BootHeadstageUntilLinked(false);
	            }
            }
        }

		/// <summary>
		/// Called by the control when power changes. Only the item text changes here;
		/// SetHeadstagePowerState controls enabled state and visibility.
		/// </summary>
		public void SetHeadstagePowered(bool powered)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetPowered(SetHeadstagePowered), powered);
                return;
            }

            menuItemBootHeadstage.Text = powered ? @"Power Down Headstage" : @"Boot Headstage";
        }

        private void SetHeadstagePowerState(TaskStateHandler stateHandler)
        {
            // Only live mode touches the boot item; in replay mode it keeps its designer defaults.
            if (control is MultiwellControl multiwellControl)
            {
                bool sweepStarted = stateHandler.IsExploreActive() || stateHandler.IsExperimentActive();
                bool stimulationStarted = stateHandler.IsStimulationActive();

                menuItemBootHeadstage.Enabled = !sweepStarted && !stimulationStarted;
                // Booting the headstage from the menu is offered only for the SYSAVIK data
                // source, and only while no sweep or stimulation is running.
                menuItemBootHeadstage.Visible = multiwellControl.MultiwellSettings.DataSourceSettings.
                    SelectedDataSource == DataSourceSettings.enDataSource.SYSAVIK;
            }
        }

        private void OnMenuItemLoadReplayerFileClick(object sender, EventArgs e)
        {
            if (control is ReplayerControl replayerControl)
            {
                // The dialog result carries ok plus both file names; a cancelled dialog returns
                // false with empty names and nothing is loaded.
                var fileNameTuple = GetReplayerFileName();
                if (fileNameTuple.ok)
                {
                    replayerControl.LoadReplayerFile(fileNameTuple.rawDataFileName, fileNameTuple.settingsFileName);
                }
            }
        }

        /// <summary>
        /// Saving results exists only in replay mode.
        /// </summary>
        private void OnMenuItemSaveResultsClick(object sender, EventArgs e)
        {
            if (control is ReplayerControl replayerControl)
            {
                replayerControl.SaveResults();
            }
        }

        private void OnMenuItemRecorderClick(object sender, EventArgs e)
        {
            control.SettingsRecorderClick();
        }

        private void OnMenuItemReportSheetClick(object sender, EventArgs e)
        {
            control.SettingsReportSheetClick();
        }

        private void OnMenuItemLoadResultsClick(object sender, EventArgs e)
        {
            // Loads a results file (.mwr) into the control with a default LoadConfiguration.
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = @"Load results";
                dlg.Filter = @"Results files (*.mwr)|*.mwr";

                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    control.ReadResultsFromFile(dlg.FileName, new LoadConfiguration());
                }
            }
        }

        private void OnMenuItemExportResultsClick(object sender, EventArgs e)
        {
            control.ExportResultsClick();
        }

        private void OnMenuItemAboutClick(object sender, EventArgs e)
        {
	        // Any About dialog still open is closed before a new one is created, so at most one is
	        // shown.
	        if (AboutDlg.IsShowing)
	        {
	            aboutDlg?.Close();
	        }

            aboutDlg = new AboutDlg();

			// Data source info is shown only in live mode. LED stimulator info appears only when
			// the settings name an LED stimulator and one is present now; otherwise it is null.
			if (control is MultiwellControl)
			{
                aboutDlg.DataSourceInfo = control.MultiwellSettings.DataSourceSettings;
				if (control.MultiwellSettings.ApplicationSettings.LedStimulatorSettings?.LedStimulator != null)
				{
                    aboutDlg.LedStimulatorInfo = (control as MultiwellControl)?.IsLedStimulatorPresent() == true
						? control.MultiwellSettings.ApplicationSettings.LedStimulatorSettings?.LedStimulator
						: null;
				}
			}

            aboutDlg.Show();
        }

        private async void OnMenuItemViewMultiwellScreenManualClick(object sender, EventArgs e)
        {
            await HelpViewer.ShowMultiwellManual();
        }

        private async void OnMenuItemViewMeaXpressManualClick(object sender, EventArgs e)
        {
            await HelpViewer.ShowMeaXpressManual();
        }

        /// <summary>
        /// Throws away the current arrangement and rebuilds the default layout without loading the
        /// saved files; the control and its displays stay.
        /// </summary>
        private void OnMenuItemResetWindowClick(object sender, EventArgs e)
        {
	        FinishDocking();
	        InitializeDocking(false);
        }

        private void OnMultiWellPanelEvtWellFocused(object sender, WellClickedEventArgs e)
        {
            // Focus events for well IDs not on the plate are ignored.
            if (control.PlateInfo.Wells.ContainsKey(e.WellID))
            {
                string well = control.PlateInfo.Wells[e.WellID].Label;
                SetWellLabelInDockCaption(well);                
            }
        }

        private void OnPlateInfoEvtReset(object sender, EventArgs e)
        {
            // Resets that come before the window handle exists are dropped, since there is nothing
            // to label yet.
            if (!IsHandleCreated)
            {
                return;
            }

            if (InvokeRequired)
            {
                // A synchronous Invoke: the thread that reset the plate waits until the captions
                // are updated.
                Invoke(new DelegatePlateReset(OnPlateInfoEvtReset), sender, e);
                return;
            }

            if (control.PlateInfo.Wells.Count > 0)
            {
                // Captions switch to the first well in the dictionary; "A1" is used when that
                // entry has no value.
                string well = (control.PlateInfo.Wells.FirstOrDefault().Value?.Label) ?? "A1";
                SetWellLabelInDockCaption(well);                
            }
        }

        /// <summary>
        /// Adds the focused well to the data captions, for example "Raw Data (Well B3)". It does
        /// nothing until docking exists.
        /// </summary>
        private void SetWellLabelInDockCaption(string wellLabel)
        {
	        if (dockData == null)
	        {
	            return;
	        }

            dockData.DockingManager.SetDockLabel(control.ApplicationControl.RawDataDisplay.Display,
					    "Raw Data (Well " + wellLabel + ")");

                    // Labels depend on the application; the neuro segment caption becomes "Spike
                    // Cutouts", and the PSTH and map captions get the well too.
                    if (Application == MultiwellSettings.enApplication.CARDIO)
                    {
                        if (control.ApplicationControl is CardioControl cardioControl)
                        {
                            dockData.DockingManager.SetDockLabel(cardioControl.SegmentDisplay.Display,
                                "Averages (Well " + wellLabel + ")");
                            dockData.DockingManager.SetDockLabel(cardioControl.MapDisplay,
                                "2D Latency (Well " + wellLabel + ")");
                        }
                    }
                    else if (Application == MultiwellSettings.enApplication.NEURO)
                    {
                        if (control.ApplicationControl is NeuroControl neuroControl)
                        {
                            dockData.DockingManager.SetDockLabel(neuroControl.SegmentDisplay.Display,
                                "Spike Cutouts (Well " + wellLabel + ")");
                            dockData.DockingManager.SetDockLabel(neuroControl.PSTHDisplay.Display,
                                "PSTH Plots (Well " + wellLabel + ")");
                            dockData.DockingManager.SetDockLabel(neuroControl.MapDisplay,
                                "Spike Counts (Well " + wellLabel + ")");
                        }
                    }

                    dockData.DockingManager.SetDockLabel(control.ApplicationControl.ParameterDisplay,
                        "Result per channel (Well " + wellLabel + ")");
        }

        /// <summary>
        /// The start/stop items forward to the control, which decides from its own state whether to
        /// start or stop.
        /// </summary>
        private async void OnMenuItemStartStopExploreClick(object sender, EventArgs e)
        {
			await control.OnExploreStartStopClick();
        }

        private async void OnMenuItemStartStopExperimentClick(object sender, EventArgs e)
        {
	        await control.OnExperimentStartStopClick();
        }

        /// <summary>
        /// Electrode and LED stimulation exist only in live mode; in replay mode these clicks do
        /// nothing.
        /// </summary>
        private async void OnMenuItemStartStopStimulationClick(object sender, EventArgs e)
        {
            if (control is MultiwellControl multiwellControl)
            {
                await multiwellControl.StimulationStartStopClick();
            }
        }

        private async void OnMenuItemStartStopLedStimulationClick(object sender, EventArgs e)
        {
            if (control is MultiwellControl multiwellControl)
            {
                await multiwellControl.LedStimulationStartStopClick();
            }
        }

        private void OnMenuItemSaveConfigurationClick(object sender, EventArgs e)
        {
            SaveConfiguration();
        }

        /// <summary>
        /// Shared by the menu and by ShowModifiedSettingsDialog's Save choice. The FileOk check
        /// enforces the ".xml" extension before the dialog closes.
        /// </summary>
        private void SaveConfiguration()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.FileOk += Multiwell.GUI.Utils.SaveFileDialogExtensionChecker.CheckForExtension(".xml");
                dlg.Title = @"Save settings";
                dlg.Filter = @"Settings files (*.xml)|*.xml";

                // An empty file name is skipped even after OK.
                if (dlg.ShowDialog(this) == DialogResult.OK && !string.IsNullOrEmpty(dlg.FileName))
                {
                    control.SaveSettingsToFile(dlg.FileName, 0);
                }
            }
        }

        private void OnMenuItemLoadConfigurationClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = @"Load settings";
                // Settings can come from a saved configuration (.xml) or from a recording's
                // settings file (.mws).
                dlg.Filter = @"Settings files (*.xml, *.mws)|*.xml;*.mws";

                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // Only a successful read rebuilds the window. Docking is removed first, the
                    // GUI rules are applied for the new settings, and the default layout is built
                    // without saved files.
                    if (control.ReadSettingsFromFile(dlg.FileName, true))
                    {
                        FinishDocking();
                        InitializeGUI();

                        InitializeDocking(false);
                    }
                }
            }
        }

        private void OnMenuItemSaveDefaultClick(object sender, EventArgs e)
        {
            // After writing or deleting the default file, Restore and Delete are re-enabled from
            // whether the file now exists; in replay mode they stay as they are.
            control.WriteDefaultConfiguration();
            if (control is MultiwellControl)
            {
                menuItemRestoreDefault.Enabled = control.DefaultConfigurationFileExists();
                menuItemDeleteDefault.Enabled = control.DefaultConfigurationFileExists();
            }
        }

        private void OnMenuItemRestoreDefaultClick(object sender, EventArgs e)
        {
            // The modified-settings check runs before the default is loaded, while the current
            // settings are still in place.
            control.CheckIfSettingsModified();
            control.LoadDefaultConfiguration();
        }

        private void OnMenuItemDeleteDefaultClick(object sender, EventArgs e)
        {
            control.DeleteDefaultConfigurationFile();
            if (control is MultiwellControl)
            {
                menuItemRestoreDefault.Enabled = control.DefaultConfigurationFileExists();
                menuItemDeleteDefault.Enabled = control.DefaultConfigurationFileExists();
            }
        }

        private void OnMenuItemDefineExperimentClick(object sender, EventArgs e)
        {
            // The dialog edits a copy of the current definition, so cancelling leaves startupInfo
            // unchanged.
            using (ExperimentSelectionDlg dlg = new ExperimentSelectionDlg())
            {
                ExperimentDefinitionSettings experiment = new ExperimentDefinitionSettings();
                experiment.Copy(startupInfo.Experiment, true);

                dlg.Initialize(experiment, startupInfo.Experiment.LedStimulationAvailable,
                    startupInfo.Experiment.LiquidHandlerAvailable);

                dlg.ShowDialog();

                // Cardio and neuro store their name in user settings and then jump to the common
                // NOT_SET branch. A NOT_SET result (nothing chosen) skips the work there, and any
                // other value throws.
                switch (dlg.SelectedApplication)
                {
                    case MultiwellSettings.enApplication.CARDIO:
                        Properties.Settings.Default.Application = "Cardio";
                        goto case MultiwellSettings.enApplication.NOT_SET;
                    case MultiwellSettings.enApplication.NEURO:
                        Properties.Settings.Default.Application = "Neuro";
                        goto case MultiwellSettings.enApplication.NOT_SET;
                    case MultiwellSettings.enApplication.NOT_SET:
                        if (dlg.SelectedApplication != MultiwellSettings.enApplication.NOT_SET)
                        {
                            // Marks a rebuild in progress so device changes that arrive meanwhile
                            // are queued, not nested.
                            initializationRunning = true;
                            startupInfo.Experiment.Application = dlg.SelectedApplication;
                            // A full rebuild happens only when the application or the definition
                            // changed; otherwise the existing control is just reset.
                            if (dlg.SelectedApplication != Application || !startupInfo.Experiment.Equals(dlg.SelectedExperiment))
                            {
                                // Saved layouts are used only if neither the old nor the new
                                // experiment is GROUPS, since GROUPS docks a different set of
                                // displays.
                                bool loadDockState = dlg.SelectedExperiment.Experiment != ExperimentDefinitionSettings.enExperiment.GROUPS &&
                                                     startupInfo.Experiment.Experiment != ExperimentDefinitionSettings.enExperiment.GROUPS;
                                startupInfo.Experiment = dlg.SelectedExperiment;

                                // Layout is saved before Application changes, so it goes into the
                                // old application's file.
                                SaveDockState();

                                Application = dlg.SelectedApplication;

                                // Docked displays are disposed but the hardware stays connected,
                                // and the new MultiwellControl reuses the same instance handler
                                // and devices.
                                FinishControl(false);
                                InitializeMultiwellControl();
                                InitializeGUI();

                                FinishDocking();

                                InitializeDocking(loadDockState);
                            }
                            else
                            {
                                control.Reset();
                            }

                            // The chosen definition becomes the default for the next start, and
                            // user settings are saved with it.
                            startupInfo.Experiment.WriteToDefaultExperimentFile();
                            Properties.Settings.Default.Save();
                            // Any reinitialization queued during the rebuild runs now.
                            initializationRunning = false;
                            CheckForNecessaryReinitialization();
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Tears down the docked content of the current control. Updates in both hosts are locked,
        /// every docked control is undocked and disposed, and the control is finished. Disconnect
        /// is optional so an experiment change can keep the hardware link.
        /// </summary>
        private void FinishControl(bool disconnect)
        {
            if (dockControl != null && dockData != null)
            {
                // These locks are released in FinishDocking, which each caller runs after building
                // the new control and GUI.
                dockControl.DockingManager.LockHostFormUpdate();
                dockData.DockingManager.LockHostFormUpdate();

                dockControl.DockingManager.LockDockPanelsUpdate();
                dockData.DockingManager.LockDockPanelsUpdate();

                foreach (Control ctrl in dockControl.DockingManager.ControlsArray)
                {
                    dockControl.DockingManager.SetEnableDocking(ctrl, false);
                    ctrl.Dispose();
                }

                foreach (Control ctrl in dockData.DockingManager.ControlsArray)
                {
                    dockData.DockingManager.SetEnableDocking(ctrl, false);
                    ctrl.Dispose();
                }
            }

            // Finish runs in both cases; Disconnect only when the hardware is being left, as in
            // StartReplayer.
            control?.Finish();
            if (disconnect)
            {
                control?.Disconnect();
            }
        }

        /// <summary>
        /// Hides the split container and detaches both hosts before a new layout is built. The
        /// update locks taken in FinishControl are released here.
        /// </summary>
        private void FinishDocking()
        {
            splitContainerMain.Visible = false;
            splitContainerMain.Panel1.Controls.Remove(dockControl);
            splitContainerMain.Panel2.Controls.Remove(dockData);
            dockControl?.DockingManager?.UnlockHostFormUpdate();
            dockData?.DockingManager?.UnlockHostFormUpdate();

            dockControl?.DockingManager?.UnlockDockPanelsUpdate();
            dockData?.DockingManager?.UnlockDockPanelsUpdate();
        }

        private void OnMenuItemLoadRecordingsClick(object sender, EventArgs e)
        {
            // The analyzer event is attached only while the dialog is open and removed afterwards.
            using (FileSelectionDlg dlg = new FileSelectionDlg())
            {
                dlg.EvtOpenAnalyzer += OnOpenAnalyzer;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // OK starts replay mode with the settings file the user picked.
                    StartReplayer(dlg.SelectedSettingsFile);
                }

                dlg.EvtOpenAnalyzer -= OnOpenAnalyzer;
            }
        }

        private void OnOpenAnalyzer(object sender, EventArgs e)
        {
            // Opens the selected results file with the program Windows associates with it
            // (UseShellExecute). A Win32Exception, for example from a missing association, is
            // shown as a message box.
            FileSelectionDlg dlg = sender as FileSelectionDlg;

            if (dlg != null && !string.IsNullOrEmpty(dlg.SelectedResultsFile))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = dlg.SelectedResultsFile;
                startInfo.UseShellExecute = true;
                Process bootUpUsbCameraProc = new Process {StartInfo = startInfo, EnableRaisingEvents = true};
                try
                {
                    bootUpUsbCameraProc.Start();
                }
                catch (Win32Exception exception)
                {
                    MessageBox.Show(exception.Message, @"Error opening results", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Switches to replay mode. The current layout is saved under the current mode's file name
        /// before the control is replaced, the hardware is disconnected, and the replayer is built.
        /// Its saved layout is then loaded.
        /// </summary>
        private void StartReplayer(string replayerFileName = null)
        {
            SaveDockState();
            FinishControl(true);
            InitializeReplayerControl(replayerFileName);
            InitializeGUI();

            FinishDocking();
            
            InitializeDocking();
        }

        public void ShowErrorPopup(string message)
        {
            // Errors reported before the window handle exists are dropped.
            if (!IsHandleCreated)
            {
                return;
            }

            if (InvokeRequired)
            {
                BeginInvoke(new ErrorPopupDelegate(ShowErrorPopup), message);
                return;
            }

            // DefaultDesktopOnly shows the box on the active desktop without an owner window, so
            // it can appear even while other dialogs are open.
            MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error,
                MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }

        /// <summary>
        /// The only place that enables Export Results; SetLoadSaveMenuState only disables it.
        /// </summary>
        public void SetResultsExportEnabledState(bool state)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetState(SetResultsExportEnabledState), state);
                return;
            }

            menuItemExportResults.Enabled = state;
        }

        public void ShowModifiedSettingsDialog()
        {
            if (InvokeRequired)
            {
                // A synchronous Invoke: the caller waits until the user has made a choice and it
                // has been carried out.
                Invoke(new DelegateModifiedSettings(ShowModifiedSettingsDialog));
                return;
            }

            using (ModifiedSettingsDlg dlg = new ModifiedSettingsDlg())
            {
                dlg.ShowDialog();

                // Leave writes the current settings as the default configuration, Save opens the
                // save dialog, and any other choice does nothing.
                if (dlg.Selection == ModifiedSettingsDlg.enSelection.Leave)
                {
                    control.WriteDefaultConfiguration();
                }
                else if (dlg.Selection == ModifiedSettingsDlg.enSelection.Save)
                {
                    SaveConfiguration();
                }
            }
        }

        public void SetStatusString(enStatusItem item, string text)
        {
            if (InvokeRequired)
            {
                // The update is posted asynchronously, so an unknown status item throws on the UI
                // thread, not in the caller.
                BeginInvoke(new DelegateSetStatusString(SetStatusString), item, text);
                return;
            }

            switch (item)
            {
                case enStatusItem.HARDWIRE:
                    toolStripStatusLabelHardware.Text = text;
                    break;
                case enStatusItem.DATA_SOURCE:
                    toolStripStatusLabelDataSource.Text = text;
                    break;
                case enStatusItem.STIMULATION:
                    toolStripStatusLabelStimulation.Text = text;
                    break;
                case enStatusItem.RECORDER:
                    toolStripStatusLabelRecorder.Text = text;
                    break;
                case enStatusItem.PLATE:
                    toolStripStatusLabelPlate.Text = text;
                    break;
                case enStatusItem.LED_STIMULATION:
                    toolStripStatusLabelLedStimulation.Text = text;
                    break;
                case enStatusItem.LIQUID_HANDLER:
                    toolStripStatusLabelLiquidHandler.Text = text;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(item), item, null);
            }
        }

        /// <summary>
        /// Turns all settings menu entries on or off together, for example while a task is running.
        /// </summary>
        public void EnableSettingsIcons(bool enable)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateEnableSettings(EnableSettingsIcons), enable);
                return;
            }

            menuItemAnalyzerSettings.Enabled = enable;
            menuItemCompounds.Enabled = enable;
            menuItemDataSourceSettings.Enabled = enable;
            menuItemExperimentalFlow.Enabled = enable;
            menuItemLabBook.Enabled = enable;
            menuItemRecorderSettings.Enabled = enable;
            menuItemReportSheetSettings.Enabled = enable;
            menuItemStimulatorSettings.Enabled = enable;
            menuItemLedStimulatorSettings.Enabled = enable;
        }

        /// <summary>
        /// Runs report generation on the UI thread; the async void method ends when the control's
        /// report task completes.
        /// </summary>
        public async void StartReportGeneration()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateShowDialog(StartReportGeneration));
                return;
            }

            await control.GenerateReport();
        }

        public void ShowUsbVendorWarningDialog(string usbVendor)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateShowUsbWarningDialog(ShowUsbVendorWarningDialog), usbVendor);
                return;
            }

            // Each call creates a new dialog and overwrites the field, which CloseUsbWarningDialog
            // and SetUpExperiment use later.
            usbVendorWarningDlg = new UsbVendorWarningDlg(usbVendor);
            usbVendorWarningDlg.Show();
        }

        public void ShowUsbSpeedWarningDialog(string speed)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateShowUsbWarningDialog(ShowUsbSpeedWarningDialog), speed);
                return;
            }

            usbSpeedWarningDlg = new UsbSpeedWarningDlg(speed);
            usbSpeedWarningDlg.Show();
        }

        public void CloseUsbWarningDialog()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateCloseDialog(CloseUsbWarningDialog));
                return;
            }

            // The static IsShowing flags decide whether a close is needed, so a dialog that was
            // never opened is not touched.
            if (UsbVendorWarningDlg.IsShowing)
            {
                usbVendorWarningDlg.Close();
            }

            if (UsbSpeedWarningDlg.IsShowing)
            {
                usbSpeedWarningDlg.Close();
            }
        }

        public void ShowUnidentifiedPlateDialog(bool powerDown)
        {
            // Stored before any check, so a deferred or marshalled request later uses the same
            // power-down choice.
            powerDownAfterPlateTypeSelection = powerDown;

            // While a reinitialization is pending for an sysavik headstage, the plate dialog is
            // suppressed, because the control that reported the unidentified plate is about to be
            // replaced.
            if (reinitializeInfo.start && startupInfo.MultiwellSerial.IsSysavik)
            {
                return;
            }
            
            // After disposal there is no window to attach the dialog to.
            if (IsDisposed)
            {
                return;
            }

            if (IsHandleCreated)
            {
                if (InvokeRequired)
                {
                    // A synchronous Invoke re-enters this method on the UI thread with the stored
                    // flag.
                    Invoke(new DelegateShowUnidentifiedPlateDialog(ShowUnidentifiedPlateDialog),
                        powerDownAfterPlateTypeSelection);
                    return;
                }

                // The dialog is topmost so it stays visible above the main form, and closing it
                // may lead to plate type selection.
                unidentifiedPlateDlg = new UnidentifiedPlateDlg();

                unidentifiedPlateDlg.FormClosed += OnUnidentifiedPlateDialogClosed;
                unidentifiedPlateDlg.TopMost = true;
                unidentifiedPlateDlg.Show();
            }
            else
            {
                // Without a handle the request is only remembered; OnHandleCreated shows the
                // dialog later.
                openUnidentifiedPlateDialog = true;
            }
        }

        /// <summary>
        /// Handle creation replays a plate dialog request made earlier. It also applies the
        /// experiment definition that InitializeMultiwellControl skipped because no handle existed
        /// then.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (openUnidentifiedPlateDialog)
            {
                ShowUnidentifiedPlateDialog(powerDownAfterPlateTypeSelection);
            }

            if (control != null)
            {
                control.ExperimentControls.ApplyExperimentDefinition(startupInfo.Experiment,
                    control.MultiwellSettings.ExperimentSettings);
                control.SettingsControls.ApplyExperimentDefinition(startupInfo.Experiment);
            }
        }

        private void OnUnidentifiedPlateDialogClosed(object sender, FormClosedEventArgs e)
        {
            // Retry lets the user pick the plate layout by hand, starting from an undefined
            // layout.
            if (unidentifiedPlateDlg.DialogResult == DialogResult.Retry)
            {
                plateTypeSelectionDlg =
                    new PlateTypeSelectionDlg(InfoPlate.enPlateLayout.PLATE_UNDEFINED);
                plateTypeSelectionDlg.FormClosed += OnPlateTypeSelectionDialogClosed;
                plateTypeSelectionDlg.Show();
            }
        }

        /// <summary>
        /// Shared by the unidentified-plate chain and the Override Plate Type menu. OK applies the
        /// layout, and a pending power-down request is carried out once and then cleared.
        /// </summary>
        private void OnPlateTypeSelectionDialogClosed(object sender, FormClosedEventArgs e)
        {
	        if (plateTypeSelectionDlg.DialogResult == DialogResult.OK)
            {
                control.SetPlateLayout(plateTypeSelectionDlg.SelectedLayout);

                if (powerDownAfterPlateTypeSelection)
                {
	                ((MultiwellControl)control).PowerDownHeadstage(false);
                    powerDownAfterPlateTypeSelection = false;
                }
            }
        }

        public void CloseUnidentifiedPlateDialog()
        {
            if (IsDisposed)
            {
                return;
            }
            
            // Posted asynchronously so the caller does not wait for the dialogs to close.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateCloseDialog(CloseUnidentifiedPlateDialog));
                return;
            }

            // Closes whichever of the two plate dialogs is open.
            if (UnidentifiedPlateDlg.IsShowing)
            {
                unidentifiedPlateDlg.Close();
            }

            if (PlateTypeSelectionDlg.IsShowing)
            {
                plateTypeSelectionDlg.Close();
            }
        }

        public void ConstructPipetDialog(InfoPlate plate, ExperimentSettings settings, bool useLiquidHandler)
        {
            if (InvokeRequired)
            {
                // A synchronous Invoke, so the dialog exists before the caller goes on to
                // ShowPipetDialog.
                Invoke(new DelegateConstructPipet(ConstructPipetDialog), plate, settings, useLiquidHandler);
                return;
            }

            pipetteDlg = new PipetCompoundOverviewDlg(plate, settings);
            pipetteDlg.EvtPipettingFinishedClicked += OnDlgPipetteEvtPipettingFinishedClicked;

            // A liquid handler dialog is created only when liquid handling is used;
            // ShowLiquidHandlerDialog replaces it later anyway.
            if (useLiquidHandler)
            {
                liquidHandlerDlg = new LiquidHandlerDlg();
            }
        }

        public void FinishPipetDialog()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateDestructPipet(FinishPipetDialog));
                return;
            }

            // Ends the pipetting dialog: finish, close, detach the event, dispose and clear the
            // field. A repeated call finds null and does nothing.
            if (pipetteDlg != null)
            {
                pipetteDlg.Finish();
                pipetteDlg.Close();

                pipetteDlg.EvtPipettingFinishedClicked -= OnDlgPipetteEvtPipettingFinishedClicked;
                pipetteDlg.Dispose();

                pipetteDlg = null;
            }
        }

        public void ShowPipetDialog(int currentDoseIndex, List<int> availableWells)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateShowPipet(ShowPipetDialog), currentDoseIndex, availableWells);
                return;
            }

            // Needs a dialog built by ConstructPipetDialog. It is shown first and then initialized
            // with the current dose index and the wells available for it.
            pipetteDlg.StartPosition = FormStartPosition.CenterScreen;
            pipetteDlg.Show();
            pipetteDlg.Initialize(currentDoseIndex, availableWells);
        }

        public void ShowLiquidHandlerDialog(IPipetControl pipetControl, string title)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateShowLiquidHandler(ShowLiquidHandlerDialog), pipetControl, title);
                return;
            }

            // Any earlier liquid handler dialog is disconnected and closed, and a new one is built
            // for the given pipet control and title.
            liquidHandlerDlg?.DisconnectAndClose();
            liquidHandlerDlg = new LiquidHandlerDlg();
            liquidHandlerDlg.StartPosition = FormStartPosition.CenterScreen;
            liquidHandlerDlg.Initialize(pipetControl);
            liquidHandlerDlg.SetTitle(title);
            liquidHandlerDlg.Show();
        }

        public void CloseLiquidHandlerDialog()
        {
	        // Closes directly, without moving to the UI thread; the field keeps the closed dialog.
	        liquidHandlerDlg?.DisconnectAndClose();
        }

        public DialogResult ShowFileDialogModal(FileDialog dlg)
        {
            // The form is the owner, so the file dialog stays modal over the main window.
            return dlg.ShowDialog(this);
        }

        public DialogResult ShowMessageBox(string message, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon)
        {
            // Shown with DefaultDesktopOnly like ShowErrorPopup, and the pressed button is
            // returned to the caller.
            return MessageBox.Show(message, caption, buttons, icon, MessageBoxDefaultButton.Button1,
                MessageBoxOptions.DefaultDesktopOnly);
        }

        /// <summary>
        /// The save path lives in user settings; SetSavePath saves it at once so it survives a
        /// crash.
        /// </summary>
        public string GetSavePath()
        {
            return Properties.Settings.Default.SavePath;
        }

        public void SetSavePath(string path)
        {
            Properties.Settings.Default.SavePath = path;
            Properties.Settings.Default.Save();
        }

        public (bool ok, string rawDataFileName, string settingsFileName) GetReplayerFileName()
        {
            using (LoadReplayerFileDlg dlg = new LoadReplayerFileDlg())
            {
                // The dialog result, not the return value of ShowDialog, decides success; a cancel
                // yields (false, "", "").
                dlg.ShowDialog();

                return dlg.DialogResult != DialogResult.OK
                    ? (false, "", "")
                    : (true, dlg.RawDataFileName, dlg.SettingsFileName);
            }
        }

        /// <summary>
        /// A live-mode-only signal that pipetting is finished; in replay mode it is ignored.
        /// </summary>
        private void OnDlgPipetteEvtPipettingFinishedClicked(object sender, EventArgs e)
        {
            (control as MultiwellControl)?.OnPipetFinishedClick();
        }

        private void OnMenuItemOverridePlateTypeClick(object sender, EventArgs e)
        {
            // Starts from the current plate layout; the closed handler is the same one used after
            // an unidentified plate.
            plateTypeSelectionDlg = new PlateTypeSelectionDlg(control.PlateInfo.PlateLayout);
            plateTypeSelectionDlg.FormClosed += OnPlateTypeSelectionDialogClosed;
            plateTypeSelectionDlg.Show();
        }

        private void OnMenuItemCheckForUpdateClick(object sender, EventArgs e)
        {
	        // A manual check passes true as the third argument and opens the update dialog itself.
	        // A finished download goes to OnDownloadUpdateFinished, and failures are shown to the
	        // user.
	        try
	        {
		        WebUpdateSettings settings = new WebUpdateSettings(SoftwareName.enSoftwareName.MULTIWELL_SCREEN.ToString());
                Branelor.WebUpdate.WebUpdate webUpdate = new Branelor.WebUpdate.WebUpdate(settings, GetVersionString(), true);
                webUpdate.EvtDownloadFinished += OnDownloadUpdateFinished;
                webUpdate.ShowDialogAndCheck(null);
	        }
			catch (Exception exception)
	        {
		        MessageBox.Show(@"Error checking for update!" + "\r\n\r\n" + exception.Message, @"Error checking for update", MessageBoxButtons.OK);
	        }
        }

		/// <summary>
		/// Automatic check started from Load. Only the result decides whether any dialog appears,
		/// and errors only go to the console.
		/// </summary>
		private async Task CheckForUpdate()
		{
			try
			{
				WebUpdateSettings settings = new WebUpdateSettings(SoftwareName.enSoftwareName.MULTIWELL_SCREEN.ToString());
				Branelor.WebUpdate.WebUpdate update = new Branelor.WebUpdate.WebUpdate(settings, GetVersionString(), false);
				UpdateInfo info = await update.CheckForUpdate();

				if (info.HasNewerVersion())
				{
					VersionInfo.enUpdateLevel updateLevel = info.GetHighestUpdateLevel();

					// A critical update is announced first. If the update dialog then returns
					// false, the application exits.
					if (updateLevel == VersionInfo.enUpdateLevel.CRITICAL)
					{
						MessageBox.Show("A critical update was found for Multiwell-Screen! Please download and install the update.", "Critical Software Update", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						update.EvtDownloadFinished += OnDownloadUpdateFinished;
						if (update.ShowDialogWithCheckResult(info, true, null) == false)
						{
							ForceShutdown();
						}
					}
					else if (updateLevel == VersionInfo.enUpdateLevel.REGULAR)
					{
						update.EvtDownloadFinished += OnDownloadUpdateFinished;
						update.ShowDialogWithCheckResult(info, true, null);
					}

                    // Any newer version, whatever its level, changes the menu item and shows the
                    // tooltip.
                    ShowUpdateAvailable(info.NewestVersion.Version.ToString());
				}
			}
			catch (Exception exception)
			{
				Console.WriteLine(@"Error checking for update! " + exception.Message);
			}
		}

		/// <summary>
		/// Ends the message loop of the whole application, not just this form.
		/// </summary>
		private void ForceShutdown()
		{
			System.Windows.Forms.Application.Exit();
		}

		private void ShowUpdateAvailable(string newVersion)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateShowUpdateAvailable(ShowUpdateAvailable), newVersion);
				return;
			}

            // An empty tooltip is shown first with zero duration, then the message is shown at
            // offset (255, 15) from the menu strip for 10 × 1000 ms, that is, 10 seconds.
            toolTipUpdate.Show(string.Empty, menuStrip, 0);
            toolTipUpdate.Show("An update to version " + newVersion + " is available.", menuStrip, new Point(255, 15), 10 * 1000);

            // The check item becomes the download entry and gets the down-arrow icon.
            menuItemCheckForUpdate.Text = @"Download Update...";
            menuItemCheckForUpdate.Image = Properties.Resources.DownArrow;
		}

		/// <summary>
		/// Uses the version of the executing assembly, the same one passed to every update check.
		/// </summary>
		private string GetVersionString()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		private void OnDownloadUpdateFinished(object sender, FileDownloadFinishedEventArgs e)
		{
			// Nothing happens if the downloaded file does not exist.
			if (File.Exists(e.FileName))
			{
                // Installing is refused while stimulation, LED stimulation, explore or an
                // experiment is running; the user is told to update by hand.
                if (control.IsStimulationActive() 
                    || control.IsLedStimulationActive() 
                    || control.IsExploreActive() 
                    || control.IsExperimentActive())
                {
                    MessageBox.Show("Automatic update not possible because some tasks are still running.\r\n\r\nPlease close Multiwell-Screen and update manually.", 
                        "Download Finished", MessageBoxButtons.OK ,MessageBoxIcon.Information);
                    return;
                }

				// Yes: the event is detached, the update dialog (the sender) is closed, the
				// installer is started without a window, and the form is closed through the normal
				// closing path.
				if (MessageBox.Show(@"Close Software and install update?", @"Update Available", MessageBoxButtons.YesNo,
					MessageBoxIcon.Question) == DialogResult.Yes)
                {
	                ((IUpdateCheckDialog) sender).EvtFileDownloadFinished -= OnDownloadUpdateFinished;
                    ((IUpdateCheckDialog) sender).Close();

                    Process.Start(new ProcessStartInfo() { FileName = e.FileName, WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true });
                    Close();
				}
			}
		}

		private void OnMainFormLoad(object sender, EventArgs e)
		{
            // The update check is started without being awaited, so the form finishes loading
            // without waiting for the network. Its dialogs continue on the UI thread.
            _ = CheckForUpdate();
		}

		/// <summary>
		/// These getters expose the startup choices to the control; a missing robot address yields
		/// null.
		/// </summary>
		public InfoHeadstage GetPreferredMultiwellDevice()
		{
			return startupInfo.MultiwellSerial;
		}

        public string GetPreferredLedDevice()
        {
            return startupInfo.LedSerial;
        }

        public string GetPreferredPipetDevice()
        {
            return startupInfo.RobotAddress?.Address;
        }

		public void ShowDeviceSelection(DeviceControl deviceControl)
		{
			// While a device dialog is open, further requests are ignored.
			if (deviceSelectionDlg != null && !deviceSelectionDlg.IsDisposed)
			{
				return;
			}

			if (InvokeRequired)
			{
				BeginInvoke(new DelegateShowDeviceSelection(ShowDeviceSelection), deviceControl);
				return;
			}

			if (deviceSelectionDlg == null || deviceSelectionDlg.IsDisposed)
			{
				deviceSelectionDlg = new ExperimentDeviceSelectionDlg();
			}

			// The experiment is copied before the dialog can change it, so old and new can be
			// compared afterwards.
			ExperimentDefinitionSettings oldExperiment = new ExperimentDefinitionSettings();
			oldExperiment.Copy(startupInfo.Experiment, false);

			deviceSelectionDlg.Initialize(deviceControl);

			// Cleared before the modal dialog opens, so OnEvtDeviceChanged calls waiting on the
			// flag can continue and reach the dialog.
			inDeviceSelectionDlgInitialize = false;
			deviceSelectionDlg.ShowDialog();

			// Cancel shuts the whole application down; OK first records the chosen headstage as
			// the connected data source.
			if (deviceSelectionDlg.DialogResult == DialogResult.OK)
			{
				// Connect and raise events
				DataSourceConnected(deviceSelectionDlg.ViewModel.SelectedHeadstage);

				// If the headstage, LED stimulator or liquid handler changed, the new devices are
				// stored and a full rebuild is requested.
				if (!deviceSelectionDlg.ViewModel.SelectedHeadstage.Equals(startupInfo.MultiwellSerial) 
					|| deviceSelectionDlg.ViewModel.SelectedLedStimulator?.SerialNumber != startupInfo.LedSerial 
					|| deviceSelectionDlg.ViewModel.SelectedLiquidHandler?.Address != startupInfo.RobotAddress?.Address)
				{
					startupInfo.MultiwellSerial = deviceSelectionDlg.ViewModel.SelectedHeadstage;
                    startupInfo.LedSerial = deviceSelectionDlg.ViewModel.SelectedLedStimulator?.SerialNumber;
                    startupInfo.RobotAddress = deviceSelectionDlg.ViewModel.SelectedLiquidHandler;

					startupInfo.Experiment = deviceSelectionDlg.ViewModel.SelectedExperiment;
					// Saved layouts are used only when neither the old nor the new experiment is
					// GROUPS.
					bool loadDockState = oldExperiment.Experiment != ExperimentDefinitionSettings.enExperiment.GROUPS &&
					                     startupInfo.Experiment.Experiment != ExperimentDefinitionSettings.enExperiment.GROUPS;
					ReinitializeAfterExperimentChange(deviceSelectionDlg.ViewModel.SelectedExperiment, true, loadDockState);
				}
				else if (!oldExperiment.Equals(deviceSelectionDlg.ViewModel.SelectedExperiment))
				{
					// Same devices but a changed experiment: only a changed dosing protocol or
					// pipetting needs a full rebuild, otherwise only docking is rebuilt. For
					// example, a change in another field of the definition keeps the control.
					startupInfo.Experiment = deviceSelectionDlg.ViewModel.SelectedExperiment;
					bool fullInitialization = oldExperiment.DosingProtocol != startupInfo.Experiment.DosingProtocol ||
					                          oldExperiment.Pipetting != startupInfo.Experiment.Pipetting;
					bool loadDockState = oldExperiment.Experiment != ExperimentDefinitionSettings.enExperiment.GROUPS &&
					                     startupInfo.Experiment.Experiment != ExperimentDefinitionSettings.enExperiment.GROUPS;
					if (control != null)
					{
						ReinitializeAfterExperimentChange(deviceSelectionDlg.ViewModel.SelectedExperiment, fullInitialization, loadDockState);
					}
				}
				else
				{
					// Nothing changed, so the existing control just connects to the chosen
					// headstage.
					control?.ConnectToHeadstage(deviceSelectionDlg.ViewModel.SelectedHeadstage);
				}
            }
			else
			{
				ForceShutdown();
			}

            // The dialog is disposed and the field cleared, so the next request creates a new one.
            deviceSelectionDlg.Dispose();
			deviceSelectionDlg = null;
		}

		private void DataSourceConnected(InfoHeadstage headstageInfo)
		{
			// Stores the headstage for the title and tells the instance handler which device this
			// instance now uses.
			connectedHeadstageInfo = headstageInfo;
			UpdateText();
			programInstanceHandler.NotifyDeviceEnabledChange(instanceIndex, headstageInfo, false);
			
			if (control is MultiwellControl multiwellControl)
			{
				// Serial is used for the code scanner's head stage id. The sysavik serial is used
				// only when Serial is null.
				multiwellControl.deviceControl.CodeScanner.LastUsedHeadStageId = headstageInfo.Serial ?? headstageInfo.SysavikSerial;
			}
		}

		private void ReinitializeAfterExperimentChange(ExperimentDefinitionSettings experiment, bool fullInitialization, bool loadDockState = true)
		{
			// During another rebuild only the newest request is kept, overwriting any earlier
			// pending one, and it runs when that rebuild ends.
			if (initializationRunning)
			{
                reinitializeInfo = (true, fullInitialization, loadDockState, experiment);
				return;
            }

			initializationRunning = true;
			// A partial rebuild only recreates docking. A full one finishes the control without
			// disconnecting, builds a new MultiwellControl and reapplies the GUI rules before
			// docking.
			if (!fullInitialization)
			{
				FinishDocking();
				InitializeDocking(loadDockState);
			}
			else
			{
				FinishControl(false);
				InitializeMultiwellControl();
				InitializeGUI();

				FinishDocking();
				InitializeDocking(loadDockState);
			}

			// The new definition is written into the control's settings after the rebuild, then
			// pending requests are checked.
			control.MultiwellSettings.ExperimentDefinition = experiment;
			initializationRunning = false;
			CheckForNecessaryReinitialization();
		}

		private void CheckForNecessaryReinitialization()
		{
            // The pending tuple is reset before the call, so the rebuild it triggers does not find
            // the same request again; a request queued during that rebuild is handled by its own
            // check.
            if (reinitializeInfo.start)
			{
				ExperimentDefinitionSettings experiment = reinitializeInfo.experiment;
				bool fullInitialization = reinitializeInfo.init;
				bool loadDockState = reinitializeInfo.dock;
                reinitializeInfo = (false, false, true, null);
                ReinitializeAfterExperimentChange(experiment, fullInitialization, loadDockState);
			}
        }

        /// <summary>
        /// The MEA Xpress wizard exists only for a live control.
        /// </summary>
        private async void OnMenuItemConfigureMeaXpressClick(object sender, EventArgs e)
        {
            if (control is MultiwellControl ctrl)
            {
                await ctrl.ShowPipetWizard();
            }
        }

        /// <summary>
        /// Disposes the container components, the control, every dialog the form may have created
        /// and both docking hosts.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                control?.Dispose();
                aboutDlg?.Dispose();
                pipetteDlg?.Dispose();
                plateTypeSelectionDlg?.Dispose();
                unidentifiedPlateDlg?.Dispose();
                usbVendorWarningDlg?.Dispose();
                usbSpeedWarningDlg?.Dispose();
                deviceSelectionDlg?.Dispose();
                liquidHandlerDlg?.Dispose();
                dockData?.Dispose();
                dockControl?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout. It creates the menu strip, the status strip and the split
        /// container, wires every click handler plus FormClosing and Load, and starts most command
        /// and settings items disabled until task states enable them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.splitContainerMain = new System.Windows.Forms.SplitContainer();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.menuItemApplication = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemDefineExperiment = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemLoadRecordings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemSaveConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemLoadConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemSaveDefault = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemRestoreDefault = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemDeleteDefault = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemExportResults = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemLoadResults = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemResetWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemCommands = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemLoadReplayerFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemStartStopExplore = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemStartStopExperiment = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemStartStopStimulation = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemStartStopLedStimulation = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemConfigureMEAXpress = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSaveResults = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemOverridePlateType = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemBootHeadstage = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemLabBook = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemCompounds = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemExperimentalFlow = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAnalyzerSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemDataSourceSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemStimulatorSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemLedStimulatorSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemRecorderSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemReportSheetSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemViewMultiwellManual = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemViewMeaXpressManual = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemCheckForUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelHardware = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelPlate = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelDataSource = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelStimulation = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelRecorder = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelLedStimulation = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelLiquidHandler = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolTipUpdate = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).BeginInit();
            this.splitContainerMain.Panel1.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            this.menuStrip.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainerMain
            // 
            this.splitContainerMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainerMain.Location = new System.Drawing.Point(0, 30);
            this.splitContainerMain.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.splitContainerMain.Name = "splitContainerMain";
            // 
            // splitContainerMain.Panel1
            // 
            this.splitContainerMain.Panel1.Controls.Add(this.splitter1);
            this.splitContainerMain.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // splitContainerMain.Panel2
            // 
            this.splitContainerMain.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.splitContainerMain.Size = new System.Drawing.Size(1685, 783);
            this.splitContainerMain.SplitterDistance = 213;
            this.splitContainerMain.SplitterWidth = 5;
            this.splitContainerMain.TabIndex = 0;
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(0, 0);
            this.splitter1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(4, 781);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            // 
            // menuStrip
            // 
            this.menuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemApplication,
            this.menuItemCommands,
            this.menuItemSettings,
            this.menuItemHelp});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(1685, 30);
            this.menuStrip.TabIndex = 1;
            this.menuStrip.Text = "menuStrip";
            // 
            // menuItemApplication
            // 
            this.menuItemApplication.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemDefineExperiment,
            this.menuItemLoadRecordings,
            this.toolStripSeparator3,
            this.menuItemSaveConfiguration,
            this.menuItemLoadConfiguration,
            this.toolStripSeparator1,
            this.menuItemSaveDefault,
            this.menuItemRestoreDefault,
            this.menuItemDeleteDefault,
            this.toolStripSeparator2,
            this.menuItemExportResults,
            this.menuItemLoadResults,
            this.toolStripSeparator4,
            this.menuItemResetWindow,
            this.toolStripSeparator5,
            this.menuItemExit});
            this.menuItemApplication.Name = "menuItemApplication";
            this.menuItemApplication.Size = new System.Drawing.Size(100, 26);
            this.menuItemApplication.Text = "Application";
            // 
            // menuItemDefineExperiment
            // 
            this.menuItemDefineExperiment.Name = "menuItemDefineExperiment";
            this.menuItemDefineExperiment.Size = new System.Drawing.Size(290, 26);
            this.menuItemDefineExperiment.Text = "Define Experiment";
            this.menuItemDefineExperiment.Click += new System.EventHandler(this.OnMenuItemDefineExperimentClick);
            // 
            // menuItemLoadRecordings
            // 
            this.menuItemLoadRecordings.Name = "menuItemLoadRecordings";
            this.menuItemLoadRecordings.Size = new System.Drawing.Size(290, 26);
            this.menuItemLoadRecordings.Text = "Load Recordings";
            this.menuItemLoadRecordings.Click += new System.EventHandler(this.OnMenuItemLoadRecordingsClick);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(287, 6);
            // 
            // menuItemSaveConfiguration
            // 
            this.menuItemSaveConfiguration.Enabled = false;
            this.menuItemSaveConfiguration.Name = "menuItemSaveConfiguration";
            this.menuItemSaveConfiguration.Size = new System.Drawing.Size(290, 26);
            this.menuItemSaveConfiguration.Text = "Save Configuration As ...";
            this.menuItemSaveConfiguration.Click += new System.EventHandler(this.OnMenuItemSaveConfigurationClick);
            // 
            // menuItemLoadConfiguration
            // 
            this.menuItemLoadConfiguration.Enabled = false;
            this.menuItemLoadConfiguration.Name = "menuItemLoadConfiguration";
            this.menuItemLoadConfiguration.Size = new System.Drawing.Size(290, 26);
            this.menuItemLoadConfiguration.Text = "Load Configuration";
            this.menuItemLoadConfiguration.Click += new System.EventHandler(this.OnMenuItemLoadConfigurationClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(287, 6);
            // 
            // menuItemSaveDefault
            // 
            this.menuItemSaveDefault.Enabled = false;
            this.menuItemSaveDefault.Name = "menuItemSaveDefault";
            this.menuItemSaveDefault.Size = new System.Drawing.Size(290, 26);
            this.menuItemSaveDefault.Text = "Save as Default Configuration";
            this.menuItemSaveDefault.Click += new System.EventHandler(this.OnMenuItemSaveDefaultClick);
            // 
            // menuItemRestoreDefault
            // 
            this.menuItemRestoreDefault.Enabled = false;
            this.menuItemRestoreDefault.Name = "menuItemRestoreDefault";
            this.menuItemRestoreDefault.Size = new System.Drawing.Size(290, 26);
            this.menuItemRestoreDefault.Text = "Restore Default Configuration";
            this.menuItemRestoreDefault.Click += new System.EventHandler(this.OnMenuItemRestoreDefaultClick);
            // 
            // menuItemDeleteDefault
            // 
            this.menuItemDeleteDefault.Enabled = false;
            this.menuItemDeleteDefault.Name = "menuItemDeleteDefault";
            this.menuItemDeleteDefault.Size = new System.Drawing.Size(290, 26);
            this.menuItemDeleteDefault.Text = "Delete Default Configuration";
            this.menuItemDeleteDefault.Click += new System.EventHandler(this.OnMenuItemDeleteDefaultClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(287, 6);
            // 
            // menuItemExportResults
            // 
            this.menuItemExportResults.Enabled = false;
            this.menuItemExportResults.Name = "menuItemExportResults";
            this.menuItemExportResults.Size = new System.Drawing.Size(290, 26);
            this.menuItemExportResults.Text = "Export Results";
            this.menuItemExportResults.Click += new System.EventHandler(this.OnMenuItemExportResultsClick);
            // 
            // menuItemLoadResults
            // 
            this.menuItemLoadResults.Name = "menuItemLoadResults";
            this.menuItemLoadResults.Size = new System.Drawing.Size(290, 26);
            this.menuItemLoadResults.Text = "Load Results";
            this.menuItemLoadResults.Click += new System.EventHandler(this.OnMenuItemLoadResultsClick);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(287, 6);
            // 
            // menuItemResetWindow
            // 
            this.menuItemResetWindow.Name = "menuItemResetWindow";
            this.menuItemResetWindow.Size = new System.Drawing.Size(290, 26);
            this.menuItemResetWindow.Text = "Reset Window Arrangement";
            this.menuItemResetWindow.Click += new System.EventHandler(this.OnMenuItemResetWindowClick);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(287, 6);
            // 
            // menuItemExit
            // 
            this.menuItemExit.Name = "menuItemExit";
            this.menuItemExit.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F4)));
            this.menuItemExit.Size = new System.Drawing.Size(290, 26);
            this.menuItemExit.Text = "Exit";
            this.menuItemExit.Click += new System.EventHandler(this.OnMenuItemExitClick);
            // 
            // menuItemCommands
            // 
            this.menuItemCommands.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemLoadReplayerFile,
            this.menuItemStartStopExplore,
            this.menuItemStartStopExperiment,
            this.menuItemStartStopStimulation,
            this.menuItemStartStopLedStimulation,
            this.menuItemConfigureMEAXpress,
            this.menuItemSaveResults,
            this.toolStripSeparator7,
            this.menuItemOverridePlateType,
            this.menuItemBootHeadstage});
            this.menuItemCommands.Name = "menuItemCommands";
            this.menuItemCommands.Size = new System.Drawing.Size(98, 26);
            this.menuItemCommands.Text = "Commands";
            // 
            // menuItemLoadReplayerFile
            // 
            this.menuItemLoadReplayerFile.Enabled = false;
            this.menuItemLoadReplayerFile.Name = "menuItemLoadReplayerFile";
            this.menuItemLoadReplayerFile.Size = new System.Drawing.Size(239, 26);
            this.menuItemLoadReplayerFile.Text = "Load Replayer File";
            this.menuItemLoadReplayerFile.Visible = false;
            this.menuItemLoadReplayerFile.Click += new System.EventHandler(this.OnMenuItemLoadReplayerFileClick);
            // 
            // menuItemStartStopExplore
            // 
            this.menuItemStartStopExplore.Enabled = false;
            this.menuItemStartStopExplore.Name = "menuItemStartStopExplore";
            this.menuItemStartStopExplore.Size = new System.Drawing.Size(239, 26);
            this.menuItemStartStopExplore.Text = "Explore Cell Culture";
            this.menuItemStartStopExplore.Click += new System.EventHandler(this.OnMenuItemStartStopExploreClick);
            // 
            // menuItemStartStopExperiment
            // 
            this.menuItemStartStopExperiment.Enabled = false;
            this.menuItemStartStopExperiment.Name = "menuItemStartStopExperiment";
            this.menuItemStartStopExperiment.Size = new System.Drawing.Size(239, 26);
            this.menuItemStartStopExperiment.Text = "Start Experiment";
            this.menuItemStartStopExperiment.Click += new System.EventHandler(this.OnMenuItemStartStopExperimentClick);
            // 
            // menuItemStartStopStimulation
            // 
            this.menuItemStartStopStimulation.Enabled = false;
            this.menuItemStartStopStimulation.Name = "menuItemStartStopStimulation";
            this.menuItemStartStopStimulation.Size = new System.Drawing.Size(239, 26);
            this.menuItemStartStopStimulation.Text = "Start Stimulator";
            this.menuItemStartStopStimulation.Click += new System.EventHandler(this.OnMenuItemStartStopStimulationClick);
            // 
            // menuItemStartStopLedStimulation
            // 
            this.menuItemStartStopLedStimulation.Enabled = false;
            this.menuItemStartStopLedStimulation.Name = "menuItemStartStopLedStimulation";
            this.menuItemStartStopLedStimulation.Size = new System.Drawing.Size(239, 26);
            this.menuItemStartStopLedStimulation.Text = "Start LED Stimulator";
            this.menuItemStartStopLedStimulation.Visible = false;
            this.menuItemStartStopLedStimulation.Click += new System.EventHandler(this.OnMenuItemStartStopLedStimulationClick);
            // 
            // menuItemConfigureMEAXpress
            // 
            this.menuItemConfigureMEAXpress.Enabled = false;
            this.menuItemConfigureMEAXpress.Name = "menuItemConfigureMEAXpress";
            this.menuItemConfigureMEAXpress.Size = new System.Drawing.Size(239, 26);
            this.menuItemConfigureMEAXpress.Text = "Configure MEA Xpress";
            this.menuItemConfigureMEAXpress.Click += new System.EventHandler(this.OnMenuItemConfigureMeaXpressClick);
            // 
            // menuItemSaveResults
            // 
            this.menuItemSaveResults.Enabled = false;
            this.menuItemSaveResults.Name = "menuItemSaveResults";
            this.menuItemSaveResults.Size = new System.Drawing.Size(239, 26);
            this.menuItemSaveResults.Text = "Save Results";
            this.menuItemSaveResults.Visible = false;
            this.menuItemSaveResults.Click += new System.EventHandler(this.OnMenuItemSaveResultsClick);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(236, 6);
            // 
            // menuItemOverridePlateType
            // 
            this.menuItemOverridePlateType.Enabled = false;
            this.menuItemOverridePlateType.Name = "menuItemOverridePlateType";
            this.menuItemOverridePlateType.Size = new System.Drawing.Size(239, 26);
            this.menuItemOverridePlateType.Text = "Override Plate Type";
            this.menuItemOverridePlateType.Click += new System.EventHandler(this.OnMenuItemOverridePlateTypeClick);
            // 
            // menuItemBootHeadstage
            // 
            this.menuItemBootHeadstage.Enabled = false;
            this.menuItemBootHeadstage.Name = "menuItemBootHeadstage";
            this.menuItemBootHeadstage.Size = new System.Drawing.Size(239, 26);
            this.menuItemBootHeadstage.Text = "Boot Headstage";
            this.menuItemBootHeadstage.Click += new System.EventHandler(this.OnMenuItemBootHeadstageClick);
            // 
            // menuItemSettings
            // 
            this.menuItemSettings.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemLabBook,
            this.menuItemCompounds,
            this.menuItemExperimentalFlow,
            this.menuItemAnalyzerSettings,
            this.menuItemDataSourceSettings,
            this.menuItemStimulatorSettings,
            this.menuItemLedStimulatorSettings,
            this.menuItemRecorderSettings,
            this.menuItemReportSheetSettings});
            this.menuItemSettings.Name = "menuItemSettings";
            this.menuItemSettings.Size = new System.Drawing.Size(76, 26);
            this.menuItemSettings.Text = "Settings";
            // 
            // menuItemLabBook
            // 
            this.menuItemLabBook.Enabled = false;
            this.menuItemLabBook.Name = "menuItemLabBook";
            this.menuItemLabBook.Size = new System.Drawing.Size(214, 26);
            this.menuItemLabBook.Text = "Lab Book";
            this.menuItemLabBook.Click += new System.EventHandler(this.OnMenuItemLabBookClick);
            // 
            // menuItemCompounds
            // 
            this.menuItemCompounds.Enabled = false;
            this.menuItemCompounds.Name = "menuItemCompounds";
            this.menuItemCompounds.Size = new System.Drawing.Size(214, 26);
            this.menuItemCompounds.Text = "Compounds";
            this.menuItemCompounds.Click += new System.EventHandler(this.OnMenuItemCompoundsClick);
            // 
            // menuItemExperimentalFlow
            // 
            this.menuItemExperimentalFlow.Enabled = false;
            this.menuItemExperimentalFlow.Name = "menuItemExperimentalFlow";
            this.menuItemExperimentalFlow.Size = new System.Drawing.Size(214, 26);
            this.menuItemExperimentalFlow.Text = "Experimental Flow";
            this.menuItemExperimentalFlow.Click += new System.EventHandler(this.OnMenuItemExperimentalFlowClick);
            // 
            // menuItemAnalyzerSettings
            // 
            this.menuItemAnalyzerSettings.Enabled = false;
            this.menuItemAnalyzerSettings.Name = "menuItemAnalyzerSettings";
            this.menuItemAnalyzerSettings.Size = new System.Drawing.Size(214, 26);
            this.menuItemAnalyzerSettings.Text = "Analyzer";
            this.menuItemAnalyzerSettings.Click += new System.EventHandler(this.OnMenuItemAnalyzerClick);
            // 
            // menuItemDataSourceSettings
            // 
            this.menuItemDataSourceSettings.Enabled = false;
            this.menuItemDataSourceSettings.Name = "menuItemDataSourceSettings";
            this.menuItemDataSourceSettings.Size = new System.Drawing.Size(214, 26);
            this.menuItemDataSourceSettings.Text = "Data Acquisition";
            this.menuItemDataSourceSettings.Click += new System.EventHandler(this.OnMenuItemDataAcquisitionClick);
            // 
            // menuItemStimulatorSettings
            // 
            this.menuItemStimulatorSettings.Enabled = false;
            this.menuItemStimulatorSettings.Name = "menuItemStimulatorSettings";
            this.menuItemStimulatorSettings.Size = new System.Drawing.Size(214, 26);
            this.menuItemStimulatorSettings.Text = "Stimulator";
            this.menuItemStimulatorSettings.Click += new System.EventHandler(this.OnMenuItemStimulatorClick);
            // 
            // menuItemLedStimulatorSettings
            // 
            this.menuItemLedStimulatorSettings.Enabled = false;
            this.menuItemLedStimulatorSettings.Name = "menuItemLedStimulatorSettings";
            this.menuItemLedStimulatorSettings.Size = new System.Drawing.Size(214, 26);
            this.menuItemLedStimulatorSettings.Text = "LED Stimulator";
            this.menuItemLedStimulatorSettings.Visible = false;
            this.menuItemLedStimulatorSettings.Click += new System.EventHandler(this.OnMenuItemLedStimulatorSettingsClick);
            // 
            // menuItemRecorderSettings
            // 
            this.menuItemRecorderSettings.Enabled = false;
            this.menuItemRecorderSettings.Name = "menuItemRecorderSettings";
            this.menuItemRecorderSettings.Size = new System.Drawing.Size(214, 26);
            this.menuItemRecorderSettings.Text = "Recorder";
            this.menuItemRecorderSettings.Click += new System.EventHandler(this.OnMenuItemRecorderClick);
            // 
            // menuItemReportSheetSettings
            // 
            this.menuItemReportSheetSettings.Enabled = false;
            this.menuItemReportSheetSettings.Name = "menuItemReportSheetSettings";
            this.menuItemReportSheetSettings.Size = new System.Drawing.Size(214, 26);
            this.menuItemReportSheetSettings.Text = "Report Sheet";
            this.menuItemReportSheetSettings.Click += new System.EventHandler(this.OnMenuItemReportSheetClick);
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemViewMultiwellManual,
            this.menuItemViewMeaXpressManual,
            this.menuItemCheckForUpdate,
            this.toolStripSeparator6,
            this.menuItemAbout});
            this.menuItemHelp.Name = "menuItemHelp";
            this.menuItemHelp.Size = new System.Drawing.Size(55, 26);
            this.menuItemHelp.Text = "Help";
            // 
            // menuItemViewMultiwellManual
            // 
            this.menuItemViewMultiwellManual.Name = "menuItemViewMultiwellManual";
            this.menuItemViewMultiwellManual.Size = new System.Drawing.Size(296, 26);
            this.menuItemViewMultiwellManual.Text = "Open Multiwell-Screen Manual";
            this.menuItemViewMultiwellManual.Click += new System.EventHandler(this.OnMenuItemViewMultiwellScreenManualClick);
            // 
            // menuItemViewMeaXpressManual
            // 
            this.menuItemViewMeaXpressManual.Name = "menuItemViewMeaXpressManual";
            this.menuItemViewMeaXpressManual.Size = new System.Drawing.Size(296, 26);
            this.menuItemViewMeaXpressManual.Text = "Open MEA Xpress Manual";
            this.menuItemViewMeaXpressManual.Click += new System.EventHandler(this.OnMenuItemViewMeaXpressManualClick);
            // 
            // menuItemCheckForUpdate
            // 
            this.menuItemCheckForUpdate.Name = "menuItemCheckForUpdate";
            this.menuItemCheckForUpdate.Size = new System.Drawing.Size(296, 26);
            this.menuItemCheckForUpdate.Text = "Check for Update...";
            this.menuItemCheckForUpdate.Click += new System.EventHandler(this.OnMenuItemCheckForUpdateClick);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(293, 6);
            // 
            // menuItemAbout
            // 
            this.menuItemAbout.Name = "menuItemAbout";
            this.menuItemAbout.Size = new System.Drawing.Size(296, 26);
            this.menuItemAbout.Text = "About";
            this.menuItemAbout.Click += new System.EventHandler(this.OnMenuItemAboutClick);
            // 
            // statusStrip1
            // 
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelHardware,
            this.toolStripStatusLabelPlate,
            this.toolStripStatusLabelDataSource,
            this.toolStripStatusLabelStimulation,
            this.toolStripStatusLabelRecorder,
            this.toolStripStatusLabelLedStimulation,
            this.toolStripStatusLabelLiquidHandler});
            this.statusStrip1.Location = new System.Drawing.Point(0, 813);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.statusStrip1.Size = new System.Drawing.Size(1685, 26);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabelHardware
            // 
            this.toolStripStatusLabelHardware.Name = "toolStripStatusLabelHardware";
            this.toolStripStatusLabelHardware.Size = new System.Drawing.Size(265, 20);
            this.toolStripStatusLabelHardware.Text = "Multiwell-MEA-System: Not connected";
            // 
            // toolStripStatusLabelPlate
            // 
            this.toolStripStatusLabelPlate.Name = "toolStripStatusLabelPlate";
            this.toolStripStatusLabelPlate.Size = new System.Drawing.Size(131, 20);
            this.toolStripStatusLabelPlate.Text = "Plate: Not inserted";
            // 
            // toolStripStatusLabelDataSource
            // 
            this.toolStripStatusLabelDataSource.Name = "toolStripStatusLabelDataSource";
            this.toolStripStatusLabelDataSource.Size = new System.Drawing.Size(194, 20);
            this.toolStripStatusLabelDataSource.Text = "Data Acquisition: Not active";
            // 
            // toolStripStatusLabelStimulation
            // 
            this.toolStripStatusLabelStimulation.Name = "toolStripStatusLabelStimulation";
            this.toolStripStatusLabelStimulation.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.toolStripStatusLabelStimulation.Size = new System.Drawing.Size(153, 20);
            this.toolStripStatusLabelStimulation.Text = "Stimulator: Not active";
            // 
            // toolStripStatusLabelRecorder
            // 
            this.toolStripStatusLabelRecorder.Name = "toolStripStatusLabelRecorder";
            this.toolStripStatusLabelRecorder.Size = new System.Drawing.Size(144, 20);
            this.toolStripStatusLabelRecorder.Text = "Recorder: Not active";
            // 
            // toolStripStatusLabelLedStimulation
            // 
            this.toolStripStatusLabelLedStimulation.Name = "toolStripStatusLabelLedStimulation";
            this.toolStripStatusLabelLedStimulation.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.toolStripStatusLabelLedStimulation.Size = new System.Drawing.Size(185, 20);
            this.toolStripStatusLabelLedStimulation.Text = "LED-Stimulator: Not active";
            this.toolStripStatusLabelLedStimulation.Visible = false;
            // 
            // toolStripStatusLabelLiquidHandler
            // 
            this.toolStripStatusLabelLiquidHandler.Name = "toolStripStatusLabelLiquidHandler";
            this.toolStripStatusLabelLiquidHandler.Size = new System.Drawing.Size(182, 20);
            this.toolStripStatusLabelLiquidHandler.Text = "Liquid Handler: Not active";
            this.toolStripStatusLabelLiquidHandler.Visible = false;
            // 
            // toolTipUpdate
            // 
            this.toolTipUpdate.IsBalloon = true;
            this.toolTipUpdate.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTipUpdate.ToolTipTitle = "Software Update Available";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1685, 839);
            this.Controls.Add(this.splitContainerMain);
            this.Controls.Add(this.menuStrip);
            this.Controls.Add(this.statusStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MinimumSize = new System.Drawing.Size(527, 481);
            this.Name = "MainForm";
            this.Text = "Multiwell-Screen";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnMainFormClosing);
            this.Load += new System.EventHandler(this.OnMainFormLoad);
            this.splitContainerMain.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).EndInit();
            this.splitContainerMain.ResumeLayout(false);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
