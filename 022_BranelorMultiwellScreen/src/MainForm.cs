/*
 * Main window that runs either a live measurement controller or a replay controller, and
 * implements IMultiwellScreen, which it hands to each controller it creates. The constructor
 * reserves a program-instance slot from a handler created with a limit of four and runs the
 * startup sequence into startupInfo. SetUpExperiment then builds the designer controls, the
 * controller, the menus and two Syncfusion docking hosts; if any step fails, the form closes
 * itself at Load. Controller state events, device-change events and interface calls can arrive off
 * the UI thread, and they are re-entered on it through Invoke or BeginInvoke using the private
 * delegates at the end. Changing the experiment, the devices or the mode tears down the docked
 * panels and the controller and rebuilds them in a fixed order. Requests that arrive while
 * initializationRunning is set are parked in reinitializeInfo and replayed afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.GUI.Utils;
using static Branelor.Multiwell.GUI.WellPanel;
using Branelor.Multiwell.Pipet;
using Branelor.Multiwell.Remote.IPC;
using Branelor.Multiwell.ScreenControls;
using Branelor.Multiwell.ScreenControls.Interfaces;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.MultiwellScreen.Dialogs;
using Branelor.MultiwellScreen.Properties;
using Branelor.Tools;
using Branelor.WebUpdate;
using Branelor.WebUpdate.Dialog;
using GalmeNex;
using Syncfusion.Drawing;
using Syncfusion.Runtime.Serialization;
using Syncfusion.Windows.Forms.Tools;

namespace Branelor.MultiwellScreen
{
  public class MainForm : Form, IMultiwellScreen
  {
    #region Fields

    /// <summary>
    /// The active controller: a MultiwellControl for live hardware or a ReplayerControl for
    /// recorded files. It is replaced whenever the experiment, the devices or the mode change, and
    /// most menu handlers dereference it without a null check, so they rely on setup having
    /// succeeded.
    /// </summary>
    private BaseControl control;
    /// <summary>
    /// Docking host for the settings, experiment-control, well-selection, logfile and temperature
    /// panels; it is placed in the left panel of splitContainerMain. Like dockData, it is rebuilt
    /// by InitializeDocking and detached by FinishDocking.
    /// </summary>
    private DockControl dockControl;
    /// <summary>
    /// Docking host for the data displays (raw data, segments, overview, map, parameters, dose
    /// response, PSTH); it is placed in the right panel of splitContainerMain.
    /// </summary>
    private DockData dockData;
    /// <summary>
    /// Set when an unidentified-plate dialog is requested before the window handle exists, so that
    /// OnHandleCreated can show it once a handle is available.
    /// </summary>
    private bool openUnidentifiedPlateDialog;
    /// <summary>
    /// True while the controller, GUI or docking are being built. While it is set,
    /// ReinitializeAfterExperimentChange only records its request in reinitializeInfo, and a
    /// cancelled device selection throws instead of ending the process.
    /// </summary>
    private bool initializationRunning;
    private bool experimentInitialized;
    /// <summary>
    /// The dialog fields below hold the most recent instance of each non-modal dialog; the static
    /// IsShowing flags on the dialog classes decide whether the instance is closed or raised.
    /// </summary>
    private UsbVendorWarningDlg usbVendorWarningDlg;
    private UsbSpeedWarningDlg usbSpeedWarningDlg;
    private UnidentifiedPlateDlg unidentifiedPlateDlg;
    private PlateTypeSelectionDlg plateTypeSelectionDlg;
    private PipetCompoundOverviewDlg pipetteDlg;
    private LiquidHandlerDlg liquidHandlerDlg;
    private RecorderErrorDlg recorderErrorDlg;
    private AboutDlg aboutDlg;
    /// <summary>
    /// Result of the startup sequence: the application, the experiment definition, the preferred
    /// headstage, LED and liquid-handler devices, and the replayer file. Define Experiment and
    /// device selection overwrite its members later.
    /// </summary>
    private StartupControl.StartupInfo startupInfo;
    private ExperimentDeviceSelectionDlg deviceSelectionDlg;
    /// <summary>
    /// Coordinates this program with other running instances through shared memory; it assigns
    /// instanceIndex and raises EvtDeviceChanged.
    /// </summary>
    private ProgramInstanceHandler programInstanceHandler;
    /// <summary>
    /// Zero-based slot of this instance; the window title shows it plus one, so slot 0 appears as
    /// "Instance: 1".
    /// </summary>
    private int instanceIndex;
    /// <summary>
    /// True while a MultiwellControl is being constructed. OnEvtDeviceChanged waits while it is
    /// set, and ShowDeviceSelection clears it before opening its modal dialog.
    /// </summary>
    private bool inDeviceSelectionDlgInitialize;
    private string productName;
    /// <summary>
    /// Instance limit passed to the ProgramInstanceHandler constructor.
    /// </summary>
    private const int maxInstanceCount = 4;
    /// <summary>
    /// Last powerDown argument given to ShowUnidentifiedPlateDialog; it is passed on again when the
    /// call is marshalled or replayed from OnHandleCreated.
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
    private ToolStripMenuItem menuItemOverridePlateType;
    private ToolStripMenuItem menuItemCheckForUpdate;
    private ToolStripSeparator toolStripSeparator6;
    private ToolStripSeparator toolStripSeparator7;
    private ToolStripMenuItem menuItemStartStopLedStimulation;
    private ToolStripMenuItem menuItemLedStimulatorSettings;
    private ToolTip toolTipUpdate;
    private ToolStripStatusLabel toolStripStatusLabelLiquidHandler;
    private ToolStripMenuItem menuItemConfigureMEAXpress;
    private ToolStripMenuItem menuItemViewMeaXpressManual;
    private ToolStripMenuItem menuItemDeleteDefault;
    private ToolStripMenuItem menuItemCodeScannerSettings;
    private ToolStripMenuItem menuItemDigInDigOutSettings;
    private ToolStripSeparator toolStripSeparator8;

    #endregion Fields

    #region Properties

    /// <summary>
    /// The application the controller was built for. It changes through Define Experiment, device
    /// selection or a replay file recorded with another application, and it becomes part of the
    /// dock-layout file names and chooses the dock labels.
    /// </summary>
    public MultiwellSettings.enApplication Application { get; private set; }

    /// <summary>
    /// DisableScanner
    /// </summary>
    public bool DisableScanner
    {
      get
      {
        // Read from the command line on every access, so no state is cached. The exact argument
        // must be present, and it only takes effect when the controller is live and its currently
        // selected headstage reports IsSysavik; in every other case the result is false.
        string[] args = Environment.GetCommandLineArgs();
        if (args.Length > 0 && args.Contains("-disableScanner"))
        {
          InfoHeadstage info = control is MultiwellControl multiwellControl ? multiwellControl.deviceControl?.GetVelvaVia()?.SelectedHeadstageInfo : null;
          return info is {IsSysavik: true};
        }

        return false;
      }
    }

    /// <summary>
    /// AllowOverwritePlateType
    /// </summary>
    public bool AllowOverwritePlateType
    {
      get
      {
        string[] args = Environment.GetCommandLineArgs();
        // True only when the exact argument "-aopt" is on the command line. It lifts the Sysavik
        // plate-type restriction in SetLoadSaveMenuState and is passed to the plate-type selection
        // dialog.
        return args.Length > 0 && args.Contains("-aopt");
      }
    }


    /// <summary>
    /// TestMode
    /// </summary>
    public bool TestMode
    {
      get
      {
        string[] args = Environment.GetCommandLineArgs();
        // True only when the exact argument "-t" is on the command line; it is passed to the
        // plate-type selection dialog as its test-mode flag.
        return args.Length > 0 && args.Contains("-t");
      }
    }

    /// <summary>
    /// IsExperimentInitialized
    /// </summary>
    public bool IsExperimentInitialized => experimentInitialized && deviceSelectionDlg is null;

    #endregion Properties

    #region Constructor

    /// <summary>Construct the main form.</summary>
    public MainForm()
    {
      // This readonly field hides the inherited Form.ProductName inside this class; it and
      // productName end up holding the same application product name.
      ProductName = System.Windows.Forms.Application.ProductName;
      // The idle tuple: no pending reinitialization, no full init, load the dock layout, no
      // experiment. CheckForNecessaryReinitialization restores exactly this tuple after it
      // consumes a request.
      reinitializeInfo = (false, false, true, null);
      experimentInitialized = false;
      productName = ProductName;
      programInstanceHandler = new (maxInstanceCount, productName);
      // Fills instanceIndex through the ref argument; a result that is not OK means no slot could
      // be reserved for this process.
      ResultTuple result = programInstanceHandler.InitInstanceIndex(ref instanceIndex);

      if (result.IsOK())
      {
        // The device-change subscription is made only when a slot was obtained, because the
        // handler depends on the shared-memory instance coordination.
        programInstanceHandler.EvtDeviceChanged += OnEvtDeviceChanged;
        Text = $"{productName}(Instance: {instanceIndex + 1})";
      }
      else
      {
        MessageBox.Show(result.Message, $"Error opening {ProductName}", MessageBoxButtons.OK, MessageBoxIcon.Error);
        // The constructor cannot finish normally here, so the form closes itself as soon as it
        // loads and none of the setup below runs; control stays null, which OnMainFormClosing
        // tolerates.
        Load += (_, _) => { Close(); };
        return;
      }

      StartupControl startupControl = new StartupControl();
      // Runs the startup sequence with the instance handler; the returned info either carries Quit
      // or carries the application, experiment and devices that SetUpExperiment needs.
      startupInfo = startupControl.Start(programInstanceHandler);

      if (startupInfo.Quit)
      {
        Load += (_, _) =>
        {
          Close();
        };

        return;
      }

      // All remaining setup, including InitializeComponent, happens in SetUpExperiment, so
      // designer controls exist only after a defined application is chosen.
      SetUpExperiment();
    }

    private readonly string ProductName;

    private (bool reinit, bool fullInit, bool loadDockState, ExperimentDefinitionSettings experiment) reinitializeInfo;

    private void OnEvtDeviceChanged(object sender, SharedMemoryEventArgs e)
    {
      // Converts the shared-memory entries to headstage infos and merges them into the startup
      // device list before the controller and any open selection dialog see the change.
      List<InfoHeadstage> infoHeadstages = e.SharedMemoryInfos.Select(i => i.HeadstageInfo).ToList();
      if (startupInfo != null)
      {
        SharedMemoryInfoHelper.UpdateHeadstageInfosFromSharedMemoryInfos(startupInfo.VelvaVia.AvailableSysavikDevices, infoHeadstages);
      }

      // Do not update headstage info while selection dialog is initialized
      while (inDeviceSelectionDlgInitialize)
      {
        // Polls every 100 ms and blocks the thread that raised the event until the controller
        // constructor in InitializeMultiwellControl or ShowDeviceSelection clears the flag.
        Thread.Sleep(100);
      }

      // Both receivers are optional: control is null before setup, and deviceSelectionDlg is null
      // unless the selection dialog is open.
      control?.DeviceChanged(e);
      deviceSelectionDlg?.DeviceChanged(e);
    }

    #endregion Constructor

    #region Setup

    private void SetUpExperiment()
    {
      // Set before anything else so that any device selection or reinitialization request raised
      // during controller construction is deferred into reinitializeInfo instead of rebuilding a
      // half-built window.
      initializationRunning = true;
      Application = startupInfo.Application;
      // Undefined means the startup sequence produced no application; the form then closes at Load
      // without creating any controls.
      if (Application != MultiwellSettings.enApplication.Undefined)
      {
        LoadWaitDlg loadWaitDialog = new ();
        loadWaitDialog.Show();
        // Persists the user settings before the controller is built, so values changed during
        // startup survive a failed setup.
        Settings.Default.Save();

        WindowState = FormWindowState.Maximized;

        // Designer controls are created here, after the wait dialog is up, because the controller
        // setup below refers to the menu items.
        InitializeComponent();
        loadWaitDialog.SetStep(10, "Setting up controls...");
        // DoEvents lets the wait dialog repaint its progress (10, 60 and then 90) between the long
        // steps, since everything runs on the UI thread.
        System.Windows.Forms.Application.DoEvents();

        if (startupInfo.StartReplayer)
        {
          // InitializeReplayerControl returns false when no file is given, the .mws settings file
          // is missing or the load fails; in each of these cases the form closes at Load.
          if (!InitializeReplayerControl(startupInfo.ReplayerFile))
          {
            loadWaitDialog.Close();
            loadWaitDialog.Dispose();
            Load += (_, _) => { Close(); };
            return;
          }
        } else {
          try
          {
            // Any exception while building the live controller ends setup. ShowDeviceSelection
            // throws one when its dialog is cancelled while initializationRunning is set.
            InitializeMultiwellControl();
          }
          catch (Exception)
          {
            loadWaitDialog.Close();
            loadWaitDialog.Dispose();
            Load += (_, _) => { Close(); };
            return;
          }
        }

        loadWaitDialog.SetStep(60, "Setting up UI...");
        System.Windows.Forms.Application.DoEvents();

        // InitializeGUI has to run before InitializeDocking: it sizes the left split panel and
        // sets the panels to fill before they are docked.
        InitializeGUI();
        InitializeDocking();

        loadWaitDialog.SetStep(90, "Loading plate...");
        System.Windows.Forms.Application.DoEvents();

        loadWaitDialog.Close();
        loadWaitDialog.Dispose();

        // Warning dialogs opened by the controller during setup are raised again after the wait
        // dialog is closed, so they are not left behind other windows.
        if (UsbVendorWarningDlg.IsShowing)
        {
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

        initializationRunning = false;
        // From here IsExperimentInitialized can become true, once no device-selection dialog is
        // open.
        experimentInitialized = true;

        // check if reinitialization is necessary after user entering experiment during setting up
        CheckForNecessaryReinitialization();

        // With automatic headstage boot configured in the data source settings, the live
        // controller is told to power down the headstage once setup has finished.
        if (control is MultiwellControl multiwellControl && startupInfo.VelvaVia.DataSource.Settings.AutomaticHeadstageBoot)
        {
          multiwellControl.PowerDownHeadstage(false);
        }

      } else {
        Load += (_, _) => { Close(); };
      }
    }

    private void InitializeMultiwellControl()
    {
      // One factory feeds both the settings panel and the experiment panel of the new controller.
      PanelControlItemFactory panelControlItemFactory = new PanelControlItemFactory();
      PanelSettingsControls panelSettingsControls = new PanelSettingsControls(panelControlItemFactory);
      // The experiment definition can only be applied once the form has a handle; during the first
      // setup from the constructor it has none, and OnHandleCreated applies the definition later.
      if (IsHandleCreated)
      {
        panelSettingsControls.ApplyExperimentDefinition(startupInfo.Experiment);
      }

      PanelExperimentControls panelExperimentControls = new PanelExperimentControls(PanelExperimentControls.enControlMode.Measurement, panelControlItemFactory);
      if (IsHandleCreated)
      {
        panelExperimentControls.ApplyExperimentDefinition(startupInfo.Experiment, new ExperimentSettings());
      }

      // Marks the construction window in which OnEvtDeviceChanged must wait; ShowDeviceSelection
      // clears the flag early if it opens during construction.
      inDeviceSelectionDlgInitialize = true;
      if (control is MultiwellControl mwControl)
      {
        // The previous live controller still sits in control at this point, so its device
        // connection is released before the new controller takes over the hardware.
        mwControl.DisconnectDeviceControl();
      }


      // The new controller receives this form as its screen, the startup experiment, the pipette
      // controller, the instance handler and the startup VelvaVia object.
      control = new MultiwellControl(this, panelSettingsControls, panelExperimentControls, Application, startupInfo.Experiment,
        startupInfo.PipetController, programInstanceHandler, startupInfo.VelvaVia);

      inDeviceSelectionDlgInitialize = false;

      // Pipette settings and a robot address chosen at startup are applied only when present; both
      // casts are valid because control was just assigned a MultiwellControl.
      if (startupInfo.PipetSettings != null)
      {
        ((MultiwellControl)control).ApplyPipetSettings(startupInfo.PipetSettings);
      }
      if (startupInfo.RobotAddress != null)
      {
        ((MultiwellControl)control).ConnectToRobot(startupInfo.RobotAddress);
      }

      // Subscriptions go to the new controller; the overview display's enable flag comes from user
      // settings and is written back in SaveOverviewDisplayEnableState when the form closes.
      control.EvtState += OnControlEvtState;
      control.MultiwellOverviewDisplay.EvtWellFocused += OnMultiWellPanelEvtWellFocused;
      control.PlateInfo.EvtReset += OnPlateInfoEvtReset;
      control.ApplicationControl.OverviewDisplay.Display.Settings.Enable = Settings.Default.EnableOverviewDisplay;

      // Called after the EvtState subscription, so any state event it raises reaches
      // OnControlEvtState and sets the menu items.
      control.SignalState();

      // Live mode hides the replay-only items; LED items start hidden and UpdateLedItemsVisibility
      // below shows them if an LED stimulator is present.
      menuItemLoadReplayerFile.Visible = false;
      menuItemSaveResults.Visible = false;
      menuItemStartStopStimulation.Visible = true;
      menuItemStartStopLedStimulation.Visible = false;
      menuItemOverridePlateType.Visible = true;
      menuItemLedStimulatorSettings.Visible = false;

      if (control is MultiwellControl mwControl2)
      {
        // The Code Scanner settings item is shown only when the device control reports a scanner.
        menuItemCodeScannerSettings.Visible = mwControl2.deviceControl.CodeScanner != null;
      }

      // This first visibility for the liquid-handler item is later replaced by
      // UpdateLiquidHandlerItemsVisibility (device presence) and again by InitializeGUI
      // (experiment pipetting).
      menuItemConfigureMEAXpress.Visible = startupInfo.Experiment.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot;

      UpdateLedItemsVisibility();
      UpdateLiquidHandlerItemsVisibility();
    }

    /// <summary>
    /// Returns true only when a file name is given, its .mws settings file exists and the replay
    /// load succeeds. Example: "D:\run.raw" gives "D:\run.mwd" as the events file and "D:\run.mws"
    /// as the settings file.
    /// </summary>
    private bool InitializeReplayerControl(string replayFileName = null)
    {
      PanelControlItemFactory panelControlItemFactory = new PanelControlItemFactory();
      PanelSettingsControls settingsControls = new PanelSettingsControls(panelControlItemFactory);

      PanelExperimentControls panelExperimentControls =
        new PanelExperimentControls(PanelExperimentControls.enControlMode.Replayer, panelControlItemFactory);

      // Replay uses the same panel types as live mode, with the experiment panel in Replayer
      // control mode, and no hardware objects are passed in.
      control = new ReplayerControl(this, settingsControls, panelExperimentControls, Application);
      control.EvtState += OnControlEvtState;
      control.MultiwellOverviewDisplay.EvtWellFocused += OnMultiWellPanelEvtWellFocused;
      control.PlateInfo.EvtReset += OnPlateInfoEvtReset;
      // In replay the overview display is always enabled, regardless of the saved user setting.
      control.ApplicationControl.OverviewDisplay.Display.Settings.Enable = true;

      menuItemLoadReplayerFile.Visible = true;
      menuItemLoadReplayerFile.Enabled = true;
      menuItemLoadReplayerFile.Image = ControlIcons.OpenFile;

      menuItemSaveResults.Visible = true;
      // Save Results starts disabled and becomes enabled when a state event reports
      // SaveReplayerResults as not Disabled.
      menuItemSaveResults.Enabled = false;
      menuItemSaveResults.Image = ControlIcons.SaveResults;

      menuItemStartStopStimulation.Visible = false;
      menuItemStartStopLedStimulation.Visible = false;
      menuItemOverridePlateType.Visible = false;
      menuItemLedStimulatorSettings.Visible = false;
      menuItemConfigureMEAXpress.Visible = false;

      UpdateLedItemsVisibility();

      if (!string.IsNullOrEmpty(replayFileName))
      {
        if (control is ReplayerControl replayerControl)
        {
          string eventsFileName = Path.ChangeExtension(replayFileName, ".mwd");
          string settingsFileName = Path.ChangeExtension(replayFileName, ".mws");
          if (File.Exists(settingsFileName))
          {
            MultiwellSettings.enApplication fileApplication = MultiwellSettings.ReadApplicationFromFile(settingsFileName);
            // If the recording was made with the current application, the file is loaded into this
            // controller and the load's result is returned.
            if (fileApplication == Application)
            {
              return replayerControl.LoadReplayerFile(eventsFileName, settingsFileName);
            }
            else
            {
              // Otherwise Application is switched and a new ReplayerControl is built for the
              // recorded application. The recursion ends on the next pass because the two
              // applications then match.
              Application = fileApplication;
              return InitializeReplayerControl(replayFileName);
            }
          }
        }
      }

      return false;
    }

    private void OnControlEvtState(object sender, BaseControl.StateEventArgs e)
    {
      // State events can come from worker threads; BeginInvoke posts the update to the UI thread
      // and returns without waiting, so menus change slightly after the event.
      if (this.InvokeRequired)
      {
        this.BeginInvoke(new DelegateOnControlEvtState(this.OnControlEvtState), sender, e);
      }
      else
      {
        // Each item is enabled for any task state except Disabled, so Running still counts as
        // enabled.
        menuItemLoadReplayerFile.Enabled = e.TaskStateHandler.GetState(enTask.LoadReplayerFile) != enTaskState.Disabled;
        menuItemSaveResults.Enabled = e.TaskStateHandler.GetState(enTask.SaveReplayerResults) != enTaskState.Disabled;

        // Load Results is enabled with Save Results (after a replay or a load of results).
        menuItemLoadResults.Enabled = e.TaskStateHandler.GetState(enTask.SaveReplayerResults) != enTaskState.Disabled;

        // The four start/stop items each flip their text and icon between Start and Stop according
        // to their own task's state.
        SetExploreMenuState(e.TaskStateHandler.GetState(enTask.Explore));
        SetExperimentMenuState(e.TaskStateHandler.GetState(enTask.Experiment));
        SetStimulationMenuState(e.TaskStateHandler.GetState(enTask.Stimulate));
        SetLedStimulationMenuState(e.TaskStateHandler.GetState(enTask.StimulateLed));

        // Load/save and mode items depend on several tasks together and therefore get the whole
        // handler.
        SetLoadSaveMenuState(e.TaskStateHandler);
        SetApplicationModeMenuState(e.TaskStateHandler);

        UpdateLedItemsVisibility();
      }
    }

    /// <summary>
    /// Live mode asks the hardware whether an LED stimulator is present; replay uses whether one
    /// was present in the recording. With neither controller, all three items are hidden.
    /// </summary>
    public void UpdateLedItemsVisibility()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateUpdate(UpdateLedItemsVisibility));
      }
      else
      {
        bool isLedStimulatorPresent = false;
        if (control is MultiwellControl mwControl)
        {
          isLedStimulatorPresent = mwControl.IsLedStimulatorPresent();
        }
        else if (control is ReplayerControl replayControl)
        {
          isLedStimulatorPresent = replayControl.WasLedStimulatorPresent();
        }

        toolStripStatusLabelLedStimulation.Visible = isLedStimulatorPresent;
        menuItemStartStopLedStimulation.Visible = isLedStimulatorPresent;
        menuItemLedStimulatorSettings.Visible = isLedStimulatorPresent;
      }
    }

    /// <summary>
    /// Only a live controller changes the liquid-handler items; in replay their visibility is left
    /// as it was.
    /// </summary>
    public void UpdateLiquidHandlerItemsVisibility()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateUpdate(UpdateLiquidHandlerItemsVisibility));
      }
      else
      {
        if (control is MultiwellControl mwControl)
        {
          bool isLiquidHandlerPresent = mwControl.IsLiquidHandlerPresent();
          toolStripStatusLabelLiquidHandler.Visible = isLiquidHandlerPresent;
          menuItemConfigureMEAXpress.Visible = isLiquidHandlerPresent;
        }
      }
    }

    /// <summary>
    /// Enables Define Experiment and Load Recordings. Replay: enabled whenever none of explore,
    /// experiment or stimulation is running. Live: additionally at least one of the four tasks must
    /// not be Disabled.
    /// </summary>
    private void SetApplicationModeMenuState(TaskStateHandler stateHandler)
    {
      enTaskState stateExperiment = stateHandler.GetState(enTask.Experiment);
      enTaskState stateExplore = stateHandler.GetState(enTask.Explore);
      enTaskState stateStimulation = stateHandler.GetState(enTask.Stimulate);
      enTaskState stateExportResults = stateHandler.GetState(enTask.SaveReplayerResults);

      bool state
        = stateExplore != enTaskState.Running &&
          stateExperiment != enTaskState.Running &&
          stateStimulation != enTaskState.Running;

      bool notReplayer = control is not ReplayerControl;
      state &= !notReplayer ||
               stateExportResults != enTaskState.Disabled ||
               stateExplore != enTaskState.Disabled ||
               stateExperiment != enTaskState.Disabled ||
               stateStimulation != enTaskState.Disabled;

      // Live override: while results export runs and neither explore nor experiment is Disabled,
      // the items are enabled even if another task is running. Example: live, export Running,
      // explore Idle, experiment Running gives true.
      state |= notReplayer && stateExportResults == enTaskState.Running &&
               stateExplore != enTaskState.Disabled && stateExperiment != enTaskState.Disabled;

      menuItemDefineExperiment.Enabled = state;
      menuItemLoadRecordings.Enabled = state;
    }

    private void SetLoadSaveMenuState(TaskStateHandler stateHandler)
    {
      enTaskState stateExperiment = stateHandler.GetState(enTask.Experiment);
      enTaskState stateExplore = stateHandler.GetState(enTask.Explore);
      enTaskState stateStimulation = stateHandler.GetState(enTask.Stimulate);
      enTaskState stateExportResults = stateHandler.GetState(enTask.SaveReplayerResults);

      // Override Plate Type is allowed only while none of the four tasks runs; the Sysavik check
      // below can still turn it off.
      menuItemOverridePlateType.Enabled = stateExplore != enTaskState.Running &&
                                          stateExperiment != enTaskState.Running &&
                                          stateStimulation != enTaskState.Running &&
                                          stateExportResults != enTaskState.Running;

      if (
        stateExplore != enTaskState.Running &&
        stateExperiment != enTaskState.Running &&
        stateStimulation != enTaskState.Running &&
        stateExportResults != enTaskState.Running
      )
      {
        // With no task running, a live controller offers every configuration action; Restore and
        // Delete Default additionally require an existing default configuration file.
        if (control is MultiwellControl multiwellControl)
        {
          menuItemSaveConfiguration.Enabled = true;
          menuItemLoadConfiguration.Enabled = true;
          menuItemSaveDefault.Enabled = true;
          menuItemRestoreDefault.Enabled = control.DefaultConfigurationFileExists();
          menuItemDeleteDefault.Enabled = control.DefaultConfigurationFileExists();

          InfoHeadstage headstageInfo = multiwellControl.deviceControl?.GetVelvaVia()?.SelectedHeadstageInfo;
          // For Sysavik headstages, overriding the plate type is only allowed for the special
          // layout and plate-type pairs, unless the -aopt command-line switch is given.
          if (headstageInfo is {IsSysavik: true})
          {
            if (!AllowOverwritePlateType)
            {
              // The pair of the current plate layout and the plate type cast to the Sysavik
              // plate-type enum must be a key of the special layout table; otherwise the override
              // stays disabled.
              if (!InfoPlate.GetAllSpecialIncub8Layouts().ContainsKey(new Tuple<InfoPlate.enPlateLayout, InfoPlate.SysavikPlateTypeEnum>(control.PlateInfo.PlateLayout, (InfoPlate.SysavikPlateTypeEnum)control.PlateSupportInfo.PlateType)))
              {
                menuItemOverridePlateType.Enabled = false;
              }
            }
          }
        }
        else
        {
          // Replay can only save its configuration; loading and default-configuration handling are
          // live-only.
          menuItemSaveConfiguration.Enabled = true;
          menuItemLoadConfiguration.Enabled = false;
          menuItemSaveDefault.Enabled = false;
          menuItemRestoreDefault.Enabled = false;
          menuItemDeleteDefault.Enabled = false;
        }
      }
      else
      {
        // While any task runs, every configuration action and Export Results are disabled; the
        // export item is re-enabled only through SetResultsExportEnabledState.
        menuItemSaveConfiguration.Enabled = false;
        menuItemLoadConfiguration.Enabled = false;
        menuItemSaveDefault.Enabled = false;
        menuItemRestoreDefault.Enabled = false;
        menuItemDeleteDefault.Enabled = false;
        menuItemExportResults.Enabled = false;
      }
    }

    /// <summary>
    /// Disabled greys the item out; Running shows the Stop icon and text; every other state shows
    /// the start variant. The three methods below follow the same rule for their own items.
    /// </summary>
    private void SetStimulationMenuState(enTaskState stimulatorState)
    {
      menuItemStartStopStimulation.Enabled = stimulatorState != enTaskState.Disabled;

      if (stimulatorState == enTaskState.Running)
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
      menuItemStartStopLedStimulation.Enabled = stimulatorState != enTaskState.Disabled;

      if (stimulatorState == enTaskState.Running)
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
      menuItemStartStopExperiment.Enabled = experimentState != enTaskState.Disabled;

      if (experimentState == enTaskState.Running)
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
      menuItemStartStopExplore.Enabled = exploreState != enTaskState.Disabled;

      if (exploreState == enTaskState.Running)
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

    private void InitializeGUI()
    {
      if (control is MultiwellControl multiwellControl)
      {
        InfoHeadstage info = multiwellControl.deviceControl?.GetVelvaVia()?.SelectedHeadstageInfo;
        // The title shows the headstage, SCU and Sysavik serials of the selected headstage; each
        // is null if there is no device control or no selection.
        UpdateText((info?.Serial, info?.ScuSerial, info?.SysavikSerial));
      }
      else if (control is ReplayerControl replayerControl)
      {
        // In replay the headstage slot shows "Replayer" and the second slot shows the lab book's
        // headstage ID, which is printed as "Headstage: Replayer" because the third value is null.
        UpdateText(("Replayer", replayerControl.LabBook?.HeadStageID, null));
      }
      else
      {
        UpdateText((null, null, null));
      }

      // A zero-width split container means layout has not happened yet; the title is still
      // updated, but sizing, icons and menu visibility are skipped.
      if (splitContainerMain.Width == 0)
      {
        return;
      }

      splitContainerMain.FixedPanel = FixedPanel.Panel1;
      // The settings panel's width is its preferred width plus its left and right margins, never
      // below 380. Example: 300 + 3 + 3 = 306 gives 380; 420 + 3 + 3 = 426 stays 426.
      splitContainerMain.SplitterDistance =
        Math.Max(
          control.SettingsControls.Control.PreferredSize.Width +
          control.SettingsControls.Control.Margin.Left + control.SettingsControls.Control.Margin.Right, 380);
      control.SettingsControls.Control.Dock = DockStyle.Fill;
      control.ExperimentControls.Control.Dock = DockStyle.Fill;

      menuItemStartStopExperiment.Image = ControlIcons.StartExperimentSmall;
      menuItemStartStopExplore.Image = ControlIcons.StartExploringSmall;
      menuItemStartStopStimulation.Image = ControlIcons.StartStimulatorSmall;
      menuItemStartStopLedStimulation.Image = ControlIcons.StartLedStimulatorSmall;

      menuItemAnalyzerSettings.Image = ControlIcons.AnalyzerSettingsSmall;
      menuItemDataSourceSettings.Image = ControlIcons.DataSourceSettingsSmall;
      menuItemCodeScannerSettings.Image = ControlIcons.CodeScannerSmall;
      menuItemDigInDigOutSettings.Image = ControlIcons.DigInDigOutSmall;
      // The Compounds item's icon follows the experiment kind: compounds, cells, or groups for
      // every other kind.
      switch (startupInfo.Experiment.Experiment)
      {
        case ExperimentDefinitionSettings.enExperiment.CompoundTesting:
          menuItemCompounds.Image = ControlIcons.CompoundsSmall;
          break;
        case ExperimentDefinitionSettings.enExperiment.CellTesting:
          menuItemCompounds.Image = ControlIcons.CellsSmall;
          break;
        default:
          menuItemCompounds.Image = ControlIcons.GroupsSmall;
          break;
      }

      ExperimentAlias alias = ExperimentAliasGenerator.GetExperimentAliases(control.MultiwellSettings.ExperimentDefinition.Experiment);
      // The item text is the alias's compound word with an "s" added, so an alias of "Cell" gives
      // "Cells".
      menuItemCompounds.Text = alias.Compound + "s";
      menuItemExperimentalFlow.Image = ControlIcons.ExperimentalFlowSmall;
      menuItemLabBook.Image = ControlIcons.LabBookSmall;
      menuItemRecorderSettings.Image = ControlIcons.RecorderSettingsSmall;
      menuItemReportSheetSettings.Image = ControlIcons.ReportSheetSettingsSmall;
      menuItemStimulatorSettings.Image = ControlIcons.StimulatorSettingsSmall;
      menuItemLedStimulatorSettings.Image = ControlIcons.LedStimulatorSettingsSmall;

      menuItemConfigureMEAXpress.Image = ControlIcons.MeaXpressSmall;

      // The electrical stimulator items appear for Electrical or Both, the LED items for LED or
      // Both, so Both shows all four items.
      menuItemStartStopStimulation.Visible = startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.Electrical ||
                                             startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.Both;
      menuItemStimulatorSettings.Visible = startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.Electrical ||
                                           startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.Both;

      menuItemStartStopLedStimulation.Visible = startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.LED ||
                                             startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.Both;
      menuItemLedStimulatorSettings.Visible = startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.LED ||
                                              startupInfo.Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.Both;
      menuItemReportSheetSettings.Visible = startupInfo.Experiment.Reporting == ExperimentDefinitionSettings.enReporting.Pdf;
      // Visibility and enabled state both follow the experiment's Robot pipetting here, replacing
      // the presence-based value set in UpdateLiquidHandlerItemsVisibility.
      menuItemConfigureMEAXpress.Visible = startupInfo.Experiment.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot;
      menuItemConfigureMEAXpress.Enabled = startupInfo.Experiment.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot;
    
      // Export stays disabled until the controller calls SetResultsExportEnabledState.
      menuItemExportResults.Enabled = false;
      menuItemDefineExperiment.Visible = control is MultiwellControl;
      // Load Recordings is shown only when the replayer option is available, in either mode.
      menuItemLoadRecordings.Visible = ReplayerControl.HasReplayerOption();
    }

    /// <summary>
    /// Rebuilds the title from scratch each call. Example: slot 0 with ("H1", null, null) gives
    /// "Name (Instance: 1, Headstage: H1)"; ("I1", "S1", "H2") gives "Name (Instance: 1, IFB: I1,
    /// SCU: S1, Headstage: H2)". Empty parts are left out in the second form.
    /// </summary>
    private void UpdateText((string headstageId, string scuSerial, string ifbSerial) info)
    {
      Text = productName + " (Instance: " + (instanceIndex + 1);

      if (string.IsNullOrEmpty(info.ifbSerial))
      {
        Text += $", Headstage: {info.headstageId}";
      }
      else
      {
        if (!string.IsNullOrEmpty(info.headstageId))
        {
          Text += $", IFB: {info.headstageId}";
        }

        if (!string.IsNullOrEmpty(info.scuSerial))
        {
          Text += $", SCU: {info.scuSerial}";
        }

        if (!string.IsNullOrEmpty(info.ifbSerial))
        {
          Text += $", Headstage: {info.ifbSerial}";
        }
      }

      Text += ")";
    }

    /// <summary>
    /// Creates two fresh docking hosts and docks the current controller's panels into them. With
    /// loadDockState the saved layouts are applied on top, but only when they contain every panel
    /// listed as locked.
    /// </summary>
    private void InitializeDocking(bool loadDockState = true)
    {
      ExperimentAlias alias = ExperimentAliasGenerator.GetExperimentAliases(control.MultiwellSettings.ExperimentDefinition.Experiment);

      dockControl = new DockControl();
      dockControl.Dock = DockStyle.Fill;
      dockControl.DockingManager.VisualStyle = Syncfusion.Windows.Forms.VisualStyle.Default;
      dockControl.DockingManager.ActiveCaptionBackground = new BrushInfo(Colors.ControlIconBlue);
      dockControl.DockingManager.ActiveCaptionFont = new Font("Segoe UI", 9.0f, FontStyle.Bold);
      dockControl.DockingManager.ActiveCaptionForeGround = Color.White;
      dockControl.DockingManager.InActiveCaptionBackground = new BrushInfo(Colors.DisabledGray);
      dockControl.DockingManager.InActiveCaptionFont = new Font("Segoe UI", 9.0f, FontStyle.Bold);
      dockControl.DockingManager.InActiveCaptionForeGround = Color.Black;
      // Automatic persistence is off; layouts are written by SaveDockState and read by
      // LoadDockState instead.
      dockControl.DockingManager.PersistState = false;

      dockData = new DockData();
      dockData.Dock = DockStyle.Fill;
      dockData.DockingManager.VisualStyle = Syncfusion.Windows.Forms.VisualStyle.Default;
      dockData.DockingManager.ActiveCaptionBackground = new BrushInfo(Colors.ControlIconBlue);
      dockData.DockingManager.ActiveCaptionFont = new Font("Segoe UI", 9.0f, FontStyle.Bold);
      dockData.DockingManager.ActiveCaptionForeGround = Color.White;
      dockData.DockingManager.InActiveCaptionBackground = new BrushInfo(Colors.DisabledGray);
      dockData.DockingManager.InActiveCaptionFont = new Font("Segoe UI", 9.0f, FontStyle.Bold);
      dockData.DockingManager.InActiveCaptionForeGround = Color.Black;
      dockData.DockingManager.PersistState = false;

      dockData.DockingManager.SetEnableDocking(control.ApplicationControl.RawDataDisplay.Display, true);
      dockData.DockingManager.SetDockLabel(control.ApplicationControl.RawDataDisplay.Display, "Raw Data");
      dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.RawDataDisplay.Display, false);

      // Names of panels that a saved layout must mention before LoadDockState will apply it: one
      // list for the control host, one for the data host.
      List<string> lockedDockingControls = new List<string>();
      List<string> lockedDataDisplayControls = new List<string>();

      dockData.DockingManager.SetEnableDocking(control.ApplicationControl.SegmentDisplay.Display, true);
      lockedDataDisplayControls.Add(control.ApplicationControl.SegmentDisplay.Display.Name);
      // Segment and map labels depend on the application. Neuro requires ApplicationControl to be
      // a NeuroControl, because it is cast directly to reach the PSTH display.
      if (Application == MultiwellSettings.enApplication.Cardio)
      {
        dockData.DockingManager.SetDockLabel(control.ApplicationControl.SegmentDisplay.Display, "Averages");
      }
      else if (Application == MultiwellSettings.enApplication.Neuro)
      {
        dockData.DockingManager.SetDockLabel(control.ApplicationControl.SegmentDisplay.Display, "Cutouts");
        dockData.DockingManager.SetDockLabel(((NeuroControl)control.ApplicationControl).PSTHDisplay.Display, "PSTH Plots");
      }

      dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.SegmentDisplay.Display, false);

      dockData.DockingManager.SetEnableDocking(control.ApplicationControl.OverviewDisplay.Display, true);
      dockData.DockingManager.SetDockLabel(control.ApplicationControl.OverviewDisplay.Display, "Raw Data Overview");
      dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.OverviewDisplay.Display, false);
      lockedDataDisplayControls.Add(control.ApplicationControl.OverviewDisplay.Display.Name);

      if (Application == MultiwellSettings.enApplication.Cardio)
      {
        dockData.DockingManager.SetEnableDocking(control.ApplicationControl.MapDisplay, true);
        dockData.DockingManager.SetDockLabel(control.ApplicationControl.MapDisplay, "2D Latency");
        dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.MapDisplay, false);
      }
      else if (Application == MultiwellSettings.enApplication.Neuro)
      {
        dockData.DockingManager.SetEnableDocking(control.ApplicationControl.MapDisplay, true);
        dockData.DockingManager.SetDockLabel(control.ApplicationControl.MapDisplay, "Spike Counts");
        dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.MapDisplay, false);
      }
      lockedDataDisplayControls.Add(control.ApplicationControl.MapDisplay.Name);

      dockData.DockingManager.SetEnableDocking(control.ApplicationControl.ParameterDisplay, true);
      dockData.DockingManager.SetDockLabel(control.ApplicationControl.ParameterDisplay, "Result per channel");
      dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.ParameterDisplay, false);
      lockedDataDisplayControls.Add(control.ApplicationControl.ParameterDisplay.Name);

      // Raw data docks to the left half of the data host, and segments and overview are tabbed
      // onto it, so these three share one pane.
      dockData.DockingManager.DockControl(control.ApplicationControl.RawDataDisplay.Display, dockData, DockingStyle.Left, dockData.Width / 2);
      dockData.DockingManager.DockControl(control.ApplicationControl.SegmentDisplay.Display, control.ApplicationControl.RawDataDisplay.Display, DockingStyle.Tabbed, dockData.Width / 2);
      dockData.DockingManager.DockControl(control.ApplicationControl.OverviewDisplay.Display, control.ApplicationControl.SegmentDisplay.Display, DockingStyle.Tabbed, dockData.Width / 2);

      // Experiments other than SimpleRecording have a dose-response graph on the right half. The
      // map sits below it at a third of the height, and the parameter display sits to the map's
      // right at a quarter of the width.
      if (startupInfo.Experiment.Experiment != ExperimentDefinitionSettings.enExperiment.SimpleRecording)
      {
        dockData.DockingManager.SetEnableDocking(control.ApplicationControl.DoseResponseDisplay, true);
        dockData.DockingManager.SetDockLabel(control.ApplicationControl.DoseResponseDisplay, alias.DoseResponse);
        dockData.DockingManager.SetCloseButtonVisibility(control.ApplicationControl.DoseResponseDisplay, false);
        dockData.DockingManager.DockControl(control.ApplicationControl.DoseResponseDisplay, dockData, DockingStyle.Right, dockData.Width / 2);
        dockData.DockingManager.DockControl(control.ApplicationControl.MapDisplay, control.ApplicationControl.DoseResponseDisplay, DockingStyle.Bottom, dockData.Height / 3);
        dockData.DockingManager.DockControl(control.ApplicationControl.ParameterDisplay, control.ApplicationControl.MapDisplay, DockingStyle.Right, dockData.Width / 4);

        lockedDataDisplayControls.Add(control.ApplicationControl.DoseResponseDisplay.Name);
      }
      else
      {
        // if no Dose Response graph is available, make sure Map and Parameter display are visible
        dockData.DockingManager.DockControl(control.ApplicationControl.MapDisplay, dockData, DockingStyle.Right, dockData.Width / 4);
        dockData.DockingManager.DockControl(control.ApplicationControl.ParameterDisplay, control.ApplicationControl.MapDisplay, DockingStyle.Bottom, dockData.Height / 2);
      }

      // The PSTH tab is added to the raw-data pane only for Neuro with some stimulation; otherwise
      // it receives a label but is not docked here.
      if (Application == MultiwellSettings.enApplication.Neuro && startupInfo.Experiment.Stimulation != ExperimentDefinitionSettings.enStimulation.None)
      {
        dockData.DockingManager.DockControl(((NeuroControl)control.ApplicationControl).PSTHDisplay.Display, control.ApplicationControl.RawDataDisplay.Display, DockingStyle.Tabbed, dockData.Width / 2);
      }

      dockControl.DockingManager.SetEnableDocking(control.SettingsControls.Control, true);
      dockControl.DockingManager.SetDockLabel(control.SettingsControls.Control, "Settings");
      dockControl.DockingManager.SetCloseButtonVisibility(control.SettingsControls.Control, false);
      lockedDockingControls.Add(control.SettingsControls.Control.Name);

      dockControl.DockingManager.SetEnableDocking(control.ExperimentControls.Control, true);
      dockControl.DockingManager.SetDockLabel(control.ExperimentControls.Control, "Experiment Control");
      dockControl.DockingManager.SetCloseButtonVisibility(control.ExperimentControls.Control, false);
      lockedDockingControls.Add(control.ExperimentControls.Control.Name);

      dockControl.DockingManager.SetEnableDocking(control.MultiwellOverviewDisplay, true);
      dockControl.DockingManager.SetDockLabel(control.MultiwellOverviewDisplay, "Multiwell Selection Panel");
      dockControl.DockingManager.SetCloseButtonVisibility(control.MultiwellOverviewDisplay, false);
      lockedDockingControls.Add(control.MultiwellOverviewDisplay.Name);

      dockControl.DockingManager.SetEnableDocking(control.LogfileTextBox, true);
      dockControl.DockingManager.SetDockLabel(control.LogfileTextBox, "Logfile");
      dockControl.DockingManager.SetCloseButtonVisibility(control.LogfileTextBox, false);
      lockedDockingControls.Add(control.LogfileTextBox.Name);
      // The logfile docks at the bottom of the control host, taking a quarter of its height.
      dockControl.DockingManager.DockControl(control.LogfileTextBox, dockControl, DockingStyle.Bottom, dockControl.Height / 4);

      if (control is MultiwellControl mwControl && mwControl.MultiwellSettings.DataSourceSettings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
      {
        dockControl.DockingManager.SetEnableDocking(mwControl.TemperatureDisplay, true);
        dockControl.DockingManager.SetDockLabel(mwControl.TemperatureDisplay, "Temperature Control");
        dockControl.DockingManager.SetCloseButtonVisibility(mwControl.TemperatureDisplay, false);
        lockedDockingControls.Add(mwControl.TemperatureDisplay.Name);
        // The height is computed from dockData, not dockControl. Only Sysavik8 data sources get a
        // temperature panel, tabbed with the logfile.
        dockControl.DockingManager.DockControl(mwControl.TemperatureDisplay, control.LogfileTextBox, DockingStyle.Tabbed, dockData.Height / 4);
      }

      // Well selection, experiment controls and settings are docked at the top in this order, with
      // heights of a half, a third and a seventh of the host height.
      dockControl.DockingManager.DockControl(control.MultiwellOverviewDisplay, dockControl, DockingStyle.Top, dockControl.Height / 2);
      dockControl.DockingManager.DockControl(control.ExperimentControls.Control, dockControl, DockingStyle.Top, dockControl.Height / 3);
      dockControl.DockingManager.DockControl(control.SettingsControls.Control, dockControl, DockingStyle.Top,
        dockControl.Height / 7);

      // The hosts become visible only once added to the split container, which FinishDocking has
      // hidden; it is shown again below.
      splitContainerMain.Panel1.Controls.Add(dockControl);
      splitContainerMain.Panel2.Controls.Add(dockData);

      if (loadDockState)
      {
        LoadDockState(lockedDockingControls, lockedDataDisplayControls);

        if (startupInfo.Experiment.Experiment != ExperimentDefinitionSettings.enExperiment.SimpleRecording)
        {
          // The dose-response label is set again after loading, so it follows the current
          // experiment's alias rather than the text the loaded layout brought back.
          dockData.DockingManager.SetDockLabel(control.ApplicationControl.DoseResponseDisplay, alias.DoseResponse);
        }
      }

      // Raw data becomes the active tab, and the settings panel receives the experiment definition
      // for the newly built layout.
      dockData.DockingManager.ActivateControl(control.ApplicationControl.RawDataDisplay.Display);
      splitContainerMain.Visible = true;
      control.SettingsControls.ApplyExperimentDefinition(startupInfo.Experiment);
    }

    #endregion Setup

    #region Shutdown

    /// <summary>
    /// Refuses to close while an experiment, explore or stimulation runs, showing one message in
    /// that order of priority. Otherwise it saves state, stops the controller and frees the
    /// instance slot.
    /// </summary>
    private void OnMainFormClosing(object sender, FormClosingEventArgs e)
    {
      if (control != null)
      {
        bool showWarning = false;
        if (control.GetTaskState(enTask.Experiment) == enTaskState.Running)
        {
          MessageBox.Show("Please stop the experiment before closing " + ProductName + "!");
          showWarning = true;
        }
        else if (control.GetTaskState(enTask.Explore) == enTaskState.Running)
        {
          MessageBox.Show("Please stop the explore phase before closing " + ProductName + "!");
          showWarning = true;
        }
        else if (control.GetTaskState(enTask.Stimulate) == enTaskState.Running)
        {
          MessageBox.Show("Please stop the stimulation before closing " + ProductName);
          showWarning = true;
        }

        if (showWarning)
        {
          // Cancelling the close keeps the form open with no state saved, so the user can stop the
          // task and close again.
          e.Cancel = true;
          return;
        }

        SaveOverviewDisplayEnableState();
      }

      // Called even when control is null; SaveDockState returns early when the docking hosts were
      // never built.
      SaveDockState();

      control?.Finish();
      control?.Disconnect();

      // Releases this instance's slot so another program instance can reuse its index.
      programInstanceHandler?.CloseDownInstance(instanceIndex);
    }

    #endregion Shutdown

    #region Persistency

    private void LoadDockState(List<string> dockControlNames, List<string> dockDataNames)
    {
      // Each host is restored independently; a layout missing a needed panel is skipped without
      // affecting the other.
      LoadDockState("DataDockState", dockData.DockingManager, dockDataNames);
      LoadDockState("ControlDockState", dockControl.DockingManager, dockControlNames);
    }

    /// <summary>
    /// The file name is the roaming folder, an optional "Replayer" prefix, the base name and the
    /// application enum name. For example, live Neuro gives
    /// "&lt;roaming&gt;DataDockStateNeuro.xml".
    /// </summary>
    private void LoadDockState(string baseName, DockingManager manager, List<string> neededControls)
    {
      string fileName = DefinedPaths.RoamingFolder();
      
      if (control is MultiwellControl)
      {
        fileName += baseName;
      } else { 
        fileName += "Replayer" + baseName;
      }
      
      fileName += Application;

      if (File.Exists(fileName + ".xml"))
      {
        //check if view contains all needed controls
        string dockState = File.ReadAllText(fileName + ".xml");

        bool loadState = true;
        foreach (var controlName in neededControls)
        {
          // A plain substring test on the XML text: one missing panel name rejects the whole
          // layout and leaves the default arrangement docked above.
          if (!dockState.Contains(controlName))
          {
            loadState = false;
            break;
          }
        }

        //if state is fine, load it, otherwise don't (prevents Syncfusion bug that '>' furthest right in tabs if a control misses in saved view)
        if (loadState) 
        {
          // The serializer receives the name without ".xml", matching how SaveDockState writes the
          // same file.
          AppStateSerializer dockStateFormat = new (SerializeMode.XMLFile, fileName);
          manager.LoadDockState(dockStateFormat);
        }
      }
    }

    private void SaveDockState()
    {
      // Both hosts exist only after InitializeDocking; a form that closed during setup has nothing
      // to save.
      if (dockData == null || dockControl == null)
      {
        return;
      }

      string dataDockStateFile = DefinedPaths.RoamingFolder();
      
      // The name is built exactly as in LoadDockState, so live and replay, Cardio and Neuro each
      // keep separate layout files.
      if (control is MultiwellControl)
      {
        dataDockStateFile += "DataDockState";
      } else { 
        dataDockStateFile += "ReplayerDataDockState";
      }
      
      dataDockStateFile += Application;
      
      AppStateSerializer dockStateFormat = new (SerializeMode.XMLFile, dataDockStateFile);
      dockData.DockingManager.SaveDockState(dockStateFormat);
      // PersistNow writes the XML file immediately rather than waiting for the serializer to be
      // disposed.
      dockStateFormat.PersistNow();

      string controlDockStateFile = DefinedPaths.RoamingFolder();
      
      if (control is MultiwellControl)
      {
        controlDockStateFile += "ControlDockState";
      } else {     
        controlDockStateFile += "ReplayerControlDockState";
      }
      
      controlDockStateFile += Application;
      
      dockStateFormat = new AppStateSerializer(SerializeMode.XMLFile, controlDockStateFile);
      dockControl.DockingManager.SaveDockState(dockStateFormat);
      dockStateFormat.PersistNow();
    }

    private void SaveOverviewDisplayEnableState()
    {
      // Only the live overview enable flag is persisted; replay forces the display on and does not
      // store it.
      if (control is MultiwellControl)
      {
        Settings.Default.EnableOverviewDisplay = control.ApplicationControl.OverviewDisplay.Display.Settings.Enable;
        Settings.Default.Save();
      }
    }

    #endregion Persistency

    #region Event Handling

    private void OnMenuItemExitClick(object sender, EventArgs e)
    {
      Close();
    }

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

    private void OnMenuItemDigInDigOutSettings_Click(object sender, EventArgs e)
    {
      control.SettingsDigInDigOutClick();
    }

    private void OnMenuItemCodeScannerSettings_Click(object sender, EventArgs e)
    {
      // The scanner dialog is live-only. An exception while creating or showing it is reported
      // from a thread-pool thread, so the message box does not block the UI thread.
      if (control is MultiwellControl multiwellControl)
      {
        try
        {
          SelectScannerDlg selectScannerDlg = new SelectScannerDlg(multiwellControl.deviceControl.CodeScanner);
          selectScannerDlg.ShowDialog();
        }
        catch (Exception exception)
        {
          Task.Run(() =>
          {
            MessageBox.Show("Exception occurred:\n" + exception.Message, "Exception", MessageBoxButtons.OK,
              MessageBoxIcon.Error);
          });
        }
      }
      else
      {
        // Replay has no scanner, so a fixed error text is shown instead.
        MessageBox.Show("Error: E954AC32-F508-4CA8-B21A-D2AE49FD0646\nCouldn't open SelectScannerDlg.");
      }
    }

    /// <summary>
    /// Toggles the headstage: when linked, power-down runs on the thread pool; otherwise the
    /// controller boots it until it links. Both steps are awaited on the UI thread.
    /// </summary>
    private async void OnMenuItemBootHeadstageClick(object sender, EventArgs e)
    {
      BaseControl baseControl = control;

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

    private void OnMenuItemLoadReplayerFileClick(object sender, EventArgs e)
    {
      ReplayerControl replayerControl = control as ReplayerControl;
      if (replayerControl != null)
      {
        (bool success, string newRawFile, string newSettingsFile) = GetReplayerFileName();
        if (success)
        {
          replayerControl.LoadReplayerFile(newRawFile, newSettingsFile);
        }
      }
    }

    private void OnMenuItemSaveResultsClick(object sender, EventArgs e)
    {
      ReplayerControl replayerControl = control as ReplayerControl;
      if (replayerControl != null)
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
      using (OpenFileDialog dlg = new OpenFileDialog())
      {
        dlg.Title = "Load results";
        dlg.Filter = "Results files (*.mwr)|*.mwr";

        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
          // Reads the chosen .mwr file into the controller with a default LoadConfiguration.
          control.ReadResultsFromFile(dlg.FileName, new Multiwell.Settings.LoadConfiguration());
        }
      }
    }

    private void OnMenuItemExportResultsClick(object sender, EventArgs e)
    {
      control.ExportResultsClick();
    }

    private void OnMenuItemAboutClick(object sender, EventArgs e)
    {
      // Any About dialog that is still open is closed and a new one is created, so at most one
      // from this form is shown.
      if (AboutDlg.IsShowing)
      {
        aboutDlg?.Close();
      }

      aboutDlg = new ();

      if (control is MultiwellControl mwControl)
      {
        // Data source information is shown for live controllers only. LED information is shown
        // only when an LED stimulator is configured and also detected; otherwise it is set to
        // null.
        aboutDlg.DataSourceInfo = control.MultiwellSettings.DataSourceSettings;

        if (control.MultiwellSettings.ApplicationSettings.LedStimulatorSettings?.LedStimulator != null)
        {
          aboutDlg.LedStimulatorInfo = mwControl.IsLedStimulatorPresent()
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

    private void OnMenuItemResetWindowClick(object sender, EventArgs e)
    {
      // Rebuilds both docking hosts without reading the saved files, which gives the default
      // arrangement; that arrangement overwrites the saved files when the form next closes.
      FinishDocking();
      InitializeDocking(false);
    }

    private void OnMultiWellPanelEvtWellFocused(object sender, WellClickedEventArgs e)
    {
      // Well IDs not in the current plate are ignored, so captions never show a stale or unknown
      // well.
      if (!control.PlateInfo.Wells.ContainsKey(e.WellID))
      {
        return;
      }

      string label = control.PlateInfo.Wells[e.WellID].Label;
      SetWellLabelInDockCaption(label);
    }

    private void OnPlateInfoEvtReset(object sender, EventArgs e)
    {
      // Plate resets can happen during setup, before a handle exists; with no handle, Invoke would
      // not work, so the event is dropped.
      if (!IsHandleCreated)
      {
        return;
      }

      if (InvokeRequired)
      {
        // Invoke waits until the captions are updated on the UI thread before the raising thread
        // continues.
        Invoke(new DelegatePlateReset(OnPlateInfoEvtReset), sender, e);
      }
      else
      {
        if (control.PlateInfo.Wells.Count > 0)
        {
          // Uses the first well in the dictionary's enumeration order and falls back to "A1" when
          // that entry's value is null; an empty plate leaves the captions unchanged.
          string label = control.PlateInfo.Wells.FirstOrDefault().Value?.Label ?? "A1";
          SetWellLabelInDockCaption(label);
        }
      }
    }

    /// <summary>
    /// Adds the well to each data caption; for example "B3" gives "Raw Data (Well B3)". The Neuro
    /// segment caption here reads "Spike Cutouts", not the "Cutouts" set by InitializeDocking.
    /// </summary>
    private void SetWellLabelInDockCaption(string wellLabel)
    {
      // Docking may not be built yet, or may have been torn down during a rebuild.
      if (dockData == null)
      {
        return;
      }

      dockData.DockingManager.SetDockLabel(control.ApplicationControl.RawDataDisplay.Display, $"Raw Data (Well {wellLabel})");

      if (Application == MultiwellSettings.enApplication.Cardio)
      {
        if (control.ApplicationControl is CardioControl cardioControl)
        {
          dockData.DockingManager.SetDockLabel(cardioControl.SegmentDisplay.Display, "Averages (Well " + wellLabel + ")");
          dockData.DockingManager.SetDockLabel(cardioControl.MapDisplay, "2D Latency (Well " + wellLabel + ")");
        }
      }
      else if (Application == MultiwellSettings.enApplication.Neuro)
      {
        if (control.ApplicationControl is NeuroControl neuroControl)
        {
          dockData.DockingManager.SetDockLabel(neuroControl.SegmentDisplay.Display, "Spike Cutouts (Well " + wellLabel + ")");
          dockData.DockingManager.SetDockLabel(neuroControl.PSTHDisplay.Display, "PSTH Plots (Well " + wellLabel + ")");
          dockData.DockingManager.SetDockLabel(neuroControl.MapDisplay, "Spike Counts (Well " + wellLabel + ")");
        }
      }

      dockData.DockingManager.SetDockLabel(control.ApplicationControl.ParameterDisplay, "Result per channel (Well " + wellLabel + ")");
    }

    /// <summary>
    /// Start and stop handlers are async void, so exceptions from the awaited controller calls are
    /// raised on the UI thread's context and not returned to the menu.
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
    /// Stimulation and LED stimulation are live-only; in replay these clicks do nothing.
    /// </summary>
    private async void OnMenuItemStartStopStimulationClick(object sender, EventArgs e)
    {
      if (control is MultiwellControl mwControl)
      {
        await mwControl.StimulationStartStopClick();
      }
    }

    private async void OnMenuItemStartStopLedStimulationClick(object sender, EventArgs e)
    {
      if (control is MultiwellControl mwControl)
      {
        await mwControl.LedStimulationStartStopClick();
      }
    }

    private void OnMenuItemSaveConfigurationClick(object sender, EventArgs e)
    {
      SaveConfiguration();
    }

    private void SaveConfiguration()
    {
      using (SaveFileDialog dlg = new SaveFileDialog())
      {
        // The FileOk handler from the extension checker runs before the dialog closes and is given
        // ".xml" as the required extension.
        dlg.FileOk += SaveFileDialogExtensionChecker.CheckForExtension(".xml");
        dlg.Title = "Save settings";
        dlg.Filter = "Settings files (*.xml)|*.xml";
        if (dlg.ShowDialog(this) == DialogResult.OK && !string.IsNullOrEmpty(dlg.FileName))
        {
          // Saves the controller settings to the chosen file, with 0 as the second argument.
          control.SaveSettingsToFile(dlg.FileName, 0);
        }
      }
    }

    private void OnMenuItemLoadConfigurationClick(object sender, EventArgs e)
    {
      using (OpenFileDialog dlg = new OpenFileDialog())
      {
        dlg.Title = "Load settings";
        dlg.Filter = "Settings files (*.xml, *.mws)|*.xml;*.mws";

        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
          // Only a successful read rebuilds the menus and docking, and the rebuild uses the
          // default arrangement rather than the saved layout.
          if (control.ReadSettingsFromFile(dlg.FileName, true, false))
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
      // After writing the default, live mode re-reads whether the file exists to enable Restore
      // and Delete.
      control.WriteDefaultConfiguration();

      if (control is MultiwellControl)
      {
        menuItemRestoreDefault.Enabled = control.DefaultConfigurationFileExists();
        menuItemDeleteDefault.Enabled = control.DefaultConfigurationFileExists();
      }
    }

    private void OnMenuItemRestoreDefaultClick(object sender, EventArgs e)
    {
      // The modified-settings check runs before the default configuration replaces the current
      // settings.
      control.CheckIfSettingsModified();
      control.LoadDefaultConfiguration(false);
    }

    private void OnMenuItemDeleteDefaultClick(object sender, EventArgs e)
    {
      // After deleting, live mode refreshes Restore and Delete from the file's existence, which
      // normally disables both.
      control.DeleteDefaultConfigurationFile();
      if (control is MultiwellControl)
      {
        menuItemRestoreDefault.Enabled = control.DefaultConfigurationFileExists();
        menuItemDeleteDefault.Enabled = control.DefaultConfigurationFileExists();
      }
    }

    private void OnMenuItemDefineExperimentClick(object sender, EventArgs e)
    {
      using (var experimentSelectionDlg = new ExperimentSelectionDlg())
      {
        // The dialog receives a copy, so edits made there do not touch startupInfo.Experiment
        // until a selection is accepted.
        ExperimentDefinitionSettings backUp = new ExperimentDefinitionSettings();
        backUp.Copy(startupInfo.Experiment, true);

        experimentSelectionDlg.Initialize(backUp, startupInfo.Experiment.LedStimulationAvailable, startupInfo.Experiment.LiquidHandlerAvailable);
        experimentSelectionDlg.ShowDialog();

        // The chosen application is stored by name in user settings. Undefined means nothing was
        // chosen and is ignored; any other value throws.
        switch (experimentSelectionDlg.SelectedApplication)
        {
          case MultiwellSettings.enApplication.Cardio:
            Settings.Default.Application = "Cardio";
            break;
          case MultiwellSettings.enApplication.Neuro:
            Settings.Default.Application = "Neuro";
            break;
          case MultiwellSettings.enApplication.Undefined:
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }

        // Undefined means the dialog produced no selection, and the whole rebuild block is
        // skipped.
        if (experimentSelectionDlg.SelectedApplication != MultiwellSettings.enApplication.Undefined)
        {
          initializationRunning = true;
          // The application is written into the current experiment before the comparison below, so
          // a change of application alone is caught by the first test.
          startupInfo.Experiment.Application = experimentSelectionDlg.SelectedApplication;
          if (experimentSelectionDlg.SelectedApplication != Application ||
              !startupInfo.Experiment.Equals(experimentSelectionDlg.SelectedExperiment))
          {
            // A saved layout is reused only if neither the old nor the new experiment is
            // SimpleRecording, since SimpleRecording docks its panels without a dose-response
            // graph.
            bool loadDockState = experimentSelectionDlg.SelectedExperiment.Experiment != ExperimentDefinitionSettings.enExperiment.SimpleRecording &&
                                startupInfo.Experiment.Experiment != ExperimentDefinitionSettings.enExperiment.SimpleRecording;
            startupInfo.Experiment = experimentSelectionDlg.SelectedExperiment;
            // The layout is saved before Application changes, so it goes to the file of the
            // application that produced it.
            SaveDockState();
            Application = experimentSelectionDlg.SelectedApplication;
            // Rebuild order: dispose docked panels and finish the controller (the hardware stays
            // connected), build the new controller, update the menus, detach the old hosts, then
            // dock again.
            FinishControl(false);
            InitializeMultiwellControl();
            InitializeGUI();
            FinishDocking();
            InitializeDocking(loadDockState);
          }
          else
          {
            // An unchanged application and experiment only resets the existing controller.
            control.Reset();
          }

          // The accepted experiment becomes the default for the next start, and user settings are
          // saved along with it.
          startupInfo.Experiment.WriteToDefaultExperimentFile();
          Settings.Default.Save();

          initializationRunning = false;

          // check if reinitialization is necessary after closing the experiment selection dialog
          CheckForNecessaryReinitialization();
        }
      }

    }

    /// <summary>
    /// Disposes every docked panel of both hosts and finishes the controller, disconnecting it only
    /// when requested. Update locks taken here are released in FinishDocking, so every call is
    /// followed by FinishDocking.
    /// </summary>
    private void FinishControl(bool disconnect)
    {
      if (dockControl != null && dockData != null)
      {
        dockControl.DockingManager.LockHostFormUpdate();
        dockData.DockingManager.LockHostFormUpdate();
        dockControl.DockingManager.LockDockPanelsUpdate();
        dockData.DockingManager.LockDockPanelsUpdate();

        // The loop variable shadows the field control, so these lines dispose panels; the
        // controller is finished below through the field.
        foreach (Control control in dockControl.DockingManager.ControlsArray)
        {
          dockControl.DockingManager.SetEnableDocking(control, false);
          control.Dispose();
        }

        foreach (Control control in dockData.DockingManager.ControlsArray)
        {
          dockData.DockingManager.SetEnableDocking(control, false);
          control.Dispose();
        }
      }

      control?.Finish();

      if (disconnect)
      {
        control?.Disconnect();
      }
    }

    /// <summary>
    /// Hides the split area while it is empty and detaches both hosts. Unlocking also covers hosts
    /// that FinishControl never locked.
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
      using (FileSelectionDlg dlg = new FileSelectionDlg())
      {
        // The analyzer event is subscribed only while the file dialog is open and removed
        // afterwards.
        dlg.EvtOpenAnalyzer += OnOpenAnalyzer;

        if (dlg.ShowDialog() == DialogResult.OK)
        {
          // Replay starts from the chosen settings file; InitializeReplayerControl derives the
          // .mwd events file from it.
          StartReplayer(dlg.SelectedSettingsFile);
        }

        dlg.EvtOpenAnalyzer -= OnOpenAnalyzer;
      }
    }

    private void OnOpenAnalyzer(object sender, EventArgs e)
    {
      if (sender is FileSelectionDlg fileSelectionDlg)
      {
        // Opens the selected results file with the program Windows associates with its extension.
        ProcessStartInfo info = new ProcessStartInfo();
        info.FileName = fileSelectionDlg.SelectedResultsFile;
        info.UseShellExecute = true;

        Process process = new Process();
        process.StartInfo = info;
        process.EnableRaisingEvents = true;
        process.Start();
      }
    }

    private void StartReplayer(string replayerFileName = null)
    {
      // The current layout is saved under the current mode's name before the switch, so the live
      // and replay layouts do not overwrite each other.
      SaveDockState();
      // Leaving live mode disconnects the hardware; the GUI is then rebuilt in replay mode whether
      // or not the file loaded.
      FinishControl(true);
      InitializeReplayerControl(replayerFileName);
      InitializeGUI();
      FinishDocking();
      InitializeDocking();
    }

    #endregion Event Handling

    #region IMultiwellScreen

    public void ShowErrorPopup(string message)
    {
      // Error popups requested before the window handle exists are dropped; once it exists they
      // are shown on the UI thread, on the default desktop.
      if (IsHandleCreated)
      {
        if (InvokeRequired)
        {
          this.BeginInvoke(new ErrorPopupDelegate(this.ShowErrorPopup), message);
        }
        else
        {
          MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }
      }
    }

    public void SetResultsExportEnabledState(bool state)
    {
      // ReSharper disable once InvertIf
      if (InvokeRequired)
      {
        // Posted without waiting, so the caller continues before the menu item changes.
        BeginInvoke(new DelegateSetState(SetResultsExportEnabledState), state);
      }
      else
      {
        menuItemExportResults.Enabled = state;
      }
    }

    public void ShowModifiedSettingsDialog()
    {
      if (InvokeRequired)
      {
        // Invoke blocks the caller until the user answers, so the controller can rely on the
        // choice having been applied when the call returns.
        Invoke(new DelegateModifiedSettings(this.ShowModifiedSettingsDialog));
      }
      else
      {
        using (ModifiedSettingsDlg dlg = new ModifiedSettingsDlg())
        {
          dlg.ShowDialog();

          // Ignore rewrites the default configuration with the current settings; Save opens the
          // save dialog; any other selection does nothing.
          if (dlg.Selection == ModifiedSettingsDlg.enSelection.Ignore)
          {
            control.WriteDefaultConfiguration();
          }
          else if (dlg.Selection == ModifiedSettingsDlg.enSelection.Save)
          {
            SaveConfiguration();
          }
        }
      }
    }

    public void SetStatusString(enStatusItem item, string text)
    {
      if (this.InvokeRequired)
      {
        // Posted asynchronously; an unknown status item therefore throws on the UI thread, not in
        // the caller.
        this.BeginInvoke(new DelegateSetStatusString(SetStatusString), item, text);
      }
      else
      {
        switch (item)
        {
          case enStatusItem.MultiwellSystem:
            toolStripStatusLabelHardware.Text = text;
            break;
          case enStatusItem.DataSource:
            toolStripStatusLabelDataSource.Text = text;
            break;
          case enStatusItem.Stimulation:
            toolStripStatusLabelStimulation.Text = text;
            break;
          case enStatusItem.Recorder:
            toolStripStatusLabelRecorder.Text = text;
            break;
          case enStatusItem.LedStimulation:
            toolStripStatusLabelLedStimulation.Text = text;
            break;
          case enStatusItem.LiquidHandler:
            toolStripStatusLabelLiquidHandler.Text = text;
            break;

          default:
            throw new ArgumentOutOfRangeException(nameof(item), item, null);
        }
      }
    }

    /// <summary>
    /// Enables or disables all eleven Settings menu entries together; an off-thread call is posted
    /// and returns at once.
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
      menuItemCodeScannerSettings.Enabled = enable;
      menuItemDigInDigOutSettings.Enabled = enable;
    }


    /// <summary>
    /// async void: an off-thread call only posts itself; on the UI thread the report generation is
    /// awaited there.
    /// </summary>
    public async void StartReportGeneration()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateShowDialog(StartReportGeneration));
      }
      else
      {
        await control.GenerateReport();
      }
    }

    /// <summary>
    /// ShowUsbVendorWarningDialog
    /// </summary>
    /// <param name="usbVendor"></param>
    public void ShowUsbVendorWarningDialog(string usbVendor)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateShowUsbWarningDialog(ShowUsbVendorWarningDialog), usbVendor);
      }
      else
      {
        // A new dialog is created on every call; the field keeps only the latest one for
        // CloseUsbWarningDialog.
        usbVendorWarningDlg = new (usbVendor);
        usbVendorWarningDlg.Show();
      }
    }

    /// <summary>
    /// ShowUsbSpeedWarningDialog
    /// </summary>
    /// <param name="speed"></param>
    public void ShowUsbSpeedWarningDialog(string speed)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateShowUsbWarningDialog(ShowUsbSpeedWarningDialog), speed);
      }
      else
      {
        usbSpeedWarningDlg = new (speed);
        usbSpeedWarningDlg.Show();
      }
    }

    /// <summary>
    /// CloseUsbWarningDialog
    /// </summary>
    public void CloseUsbWarningDialog()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateCloseDialog(CloseUsbWarningDialog));
      }
      else
      {
        // Each dialog is closed only when its class reports one showing, so the call does nothing
        // when none is open.
        if (UsbVendorWarningDlg.IsShowing)
        {
          usbVendorWarningDlg.Close();
        }

        if (UsbSpeedWarningDlg.IsShowing)
        {
          usbSpeedWarningDlg.Close();
        }
      }
    }

    /// <summary>
    /// Shows the plate dialog for an unidentified plate. powerDown is stored for use after a plate
    /// type is chosen. While an Sysavik reinitialization is pending, the request is skipped.
    /// Before the handle exists, it is remembered and repeated in OnHandleCreated.
    /// </summary>
    public void ShowUnidentifiedPlateDialog(bool powerDown)
    {
      powerDownAfterPlateTypeSelection = powerDown;

      if (reinitializeInfo.reinit && startupInfo.MultiwellSerial.IsSysavik)
      {
        return;
      }

      if (IsDisposed)
      {
        return;
      }

      if (IsHandleCreated)
      {
        if (InvokeRequired)
        {
          // The stored powerDown value is passed on, and Invoke makes the caller wait until the
          // dialog exists.
          Invoke(new DelegateShowUnidentifiedPlateDialog(ShowUnidentifiedPlateDialog), powerDownAfterPlateTypeSelection);
        }
        else
        {
          unidentifiedPlateDlg = new ();
          // Closing this dialog with Retry leads to the plate-type selection in
          // OnUnidentifiedPlateDialogClosed.
          unidentifiedPlateDlg.FormClosed += OnUnidentifiedPlateDialogClosed;
          unidentifiedPlateDlg.TopMost = true;
          unidentifiedPlateDlg.Show();
        }
      }
      else
      {
        openUnidentifiedPlateDialog = true;
      }
    }

    /// <summary>
    /// ShowRecorderErrorDialog
    /// </summary>
    /// <param name="errorMsg"></param>
    public void ShowRecorderErrorDialog(string errorMsg)
    {
      if (InvokeRequired)
      {
        // Invoke makes the caller wait until the error dialog is created and shown; TopMost keeps
        // it above other windows.
        Invoke(new DelegateShowRecorderErrorDialog(ShowRecorderErrorDialog), errorMsg);
      }
      else
      {
        recorderErrorDlg = new RecorderErrorDlg(errorMsg);
        recorderErrorDlg.FormClosed += OnRecorderErrorDialogClosed;
        recorderErrorDlg.TopMost = true; //Do top most for now, this is a intrusive warning to the user that needs his attention.
        recorderErrorDlg.Show();
      }
    }

    /// <summary>
    /// CloseRecorderErrorDialog
    /// </summary>
    public void CloseRecorderErrorDialog()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateCloseRecorderErrorDialog(CloseRecorderErrorDialog));
      }
      else
      {
        if (RecorderErrorDlg.IsShowing)
        {
          recorderErrorDlg.Close();
        }

        if (RecorderErrorDlg.IsShowing)
        {
          recorderErrorDlg.Close();
        }
      }
    }

    /// <summary>
    /// OnRecorderErrorDialogClosed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnRecorderErrorDialogClosed(object sender, FormClosedEventArgs e)
    {
      DialogResult result = recorderErrorDlg.DialogResult;
    }

    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);
      // Replays a plate-dialog request that arrived before the handle existed.
      if (openUnidentifiedPlateDialog)
      {
        ShowUnidentifiedPlateDialog(powerDownAfterPlateTypeSelection);
      }

      if (control != null)
      {
        // Applies the experiment definitions that InitializeMultiwellControl skipped because the
        // handle did not exist during the first setup.
        control.ExperimentControls.ApplyExperimentDefinition(startupInfo.Experiment, control.MultiwellSettings.ExperimentSettings);
        control.SettingsControls.ApplyExperimentDefinition(startupInfo.Experiment);
      }
    }

    /// <summary>
    /// OnUnidentifiedPlateDialogClosed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnUnidentifiedPlateDialogClosed(object sender, FormClosedEventArgs e)
    {
      if (unidentifiedPlateDlg.DialogResult == DialogResult.Retry)
      {
        // Retry opens the plate-type selection with the command-line switches, the data source,
        // the current layout and the plate support info; the cast requires a live controller.
        plateTypeSelectionDlg = new (AllowOverwritePlateType, TestMode, control.MultiwellSettings.DataSourceSettings.SelectedDataSource, control.PlateInfo.PlateLayout,
          ((MultiwellControl) control).deviceControl?.GetVelvaVia().PlateHandler.PlateSupportInfo);
        plateTypeSelectionDlg.FormClosed += OnPlateTypeSelectionDialogClosed;
        plateTypeSelectionDlg.Show();
      }
    }

    /// <summary>
    /// OnPlateTypeSelectionDialogClosed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnPlateTypeSelectionDialogClosed(object sender, FormClosedEventArgs e)
    {
      if (plateTypeSelectionDlg.DialogResult == DialogResult.OK)
      {
        // Only OK applies the chosen layout and plate type to the controller; other results leave
        // the plate unchanged.
        control.SetPlateLayout(plateTypeSelectionDlg.SelectedLayout, plateTypeSelectionDlg.SelectedPlateType);
      }
    }

    /// <summary>
    /// CloseUnidentifiedPlateDialog
    /// </summary>
    public void CloseUnidentifiedPlateDialog()
    {
      // Calls arriving after the form is disposed are ignored.
      if (IsDisposed)
      {
        return;
      }

      if (InvokeRequired)
      {
        BeginInvoke(new DelegateCloseDialog(CloseUnidentifiedPlateDialog));
      }
      else
      {
        // Closes both stages of the plate flow: the unidentified-plate notice and any plate-type
        // selection opened from it.
        if (UnidentifiedPlateDlg.IsShowing)
        {
          unidentifiedPlateDlg.Close();
        }

        if (PlateTypeSelectionDlg.IsShowing)
        {
          plateTypeSelectionDlg.Close();
        }
      }
    }

    /// <summary>
    /// ConstructPipetDialog
    /// </summary>
    /// <param name="plate"></param>
    /// <param name="settings"></param>
    /// <param name="useLiquidHandler"></param>
    public void ConstructPipetDialog(InfoPlate plate, ExperimentSettings settings, bool useLiquidHandler)
    {
      if (InvokeRequired)
      {
        // Invoke is synchronous, so the pipette dialog exists when the caller returns and can be
        // shown later with ShowPipetDialog.
        Invoke(new DelegateConstructPipet(this.ConstructPipetDialog), plate, settings, useLiquidHandler);
      }
      else
      {
        pipetteDlg = new (plate, settings);
        pipetteDlg.EvtPipettingFinishedClicked += OnDlgPipetteEvtPipettingFinishedClicked;
        
        if (useLiquidHandler)
        {
          // The liquid-handler dialog created here is replaced by a fresh one in
          // ShowLiquidHandlerDialog.
          liquidHandlerDlg = new ();
        }
      }
    }

    /// <summary>
    /// FinishPipetDialog
    /// </summary>
    public void FinishPipetDialog()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateDestructPipet(FinishPipetDialog));
      }
      else
      {
        // After teardown the field is null, so a second call does nothing.
        if (pipetteDlg != null)
        {
          pipetteDlg.Finish();
          pipetteDlg.Close();
          pipetteDlg.EvtPipettingFinishedClicked -= OnDlgPipetteEvtPipettingFinishedClicked;
          pipetteDlg.Dispose();
          pipetteDlg = null;
        }
      }
    }

    /// <summary>
    /// ShowPipetDialog
    /// </summary>
    /// <param name="currentDoseIndex"></param>
    /// <param name="availableWells"></param>
    public void ShowPipetDialog(int currentDoseIndex, List<int> availableWells)
    {
      if (InvokeRequired)
      {
        // Requires an earlier ConstructPipetDialog. The dialog is shown and then initialized with
        // the dose index and the available wells.
        BeginInvoke(new DelegateShowPipet(ShowPipetDialog), currentDoseIndex, availableWells);
      }
      else
      {
        pipetteDlg.StartPosition = FormStartPosition.CenterScreen;
        pipetteDlg.Show();
        pipetteDlg.Initialize(currentDoseIndex, availableWells);
      }
    }

    /// <summary>
    /// ShowLiquidHandlerDialog
    /// </summary>
    /// <param name="pipetControl"></param>
    /// <param name="title"></param>
    public void ShowLiquidHandlerDialog(IPipetControl pipetControl, string title)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateShowLiquidHandler(ShowLiquidHandlerDialog), pipetControl, title);
      }
      else
      {
        // Any previous liquid-handler dialog is disconnected and closed before a new one is
        // created and initialized with the given pipette control.
        liquidHandlerDlg?.DisconnectAndClose();

        liquidHandlerDlg = new();

        liquidHandlerDlg.StartPosition = FormStartPosition.CenterScreen;
        liquidHandlerDlg.Initialize(pipetControl);
        liquidHandlerDlg.SetTitle(title);
        liquidHandlerDlg.Show();
      }
    }

    /// <summary>
    /// CloseLiquidHandlerDialog
    /// </summary>
    public void CloseLiquidHandlerDialog()
    {
      liquidHandlerDlg?.DisconnectAndClose();
    }

    /// <summary>
    /// ShowFileDialogModal
    /// </summary>
    /// <param name="dlg"></param>
    /// <returns></returns>
    public DialogResult ShowFileDialogModal(FileDialog dlg)
    {
      // Shows the caller's file dialog modally with this form as owner and returns its result.
      return dlg.ShowDialog(this);
    }

    /// <summary>
    /// ShowMessageBox
    /// </summary>
    /// <param name="message"></param>
    /// <param name="caption"></param>
    /// <param name="buttons"></param>
    /// <param name="icon"></param>
    /// <returns></returns>
    public DialogResult ShowMessageBox(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
      // Shown on the default desktop, with the first button as default, and the result returned to
      // the caller.
      return MessageBox.Show(message, caption, buttons, icon, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
    }

    /// <summary>
    /// GetSavePath
    /// </summary>
    /// <returns></returns>
    public string GetSavePath()
    {
      return Settings.Default.SavePath;
    }

    /// <summary>
    /// SetSavePath
    /// </summary>
    /// <param name="path"></param>
    public void SetSavePath(string path)
    {
      // The save path is persisted at once, so it survives a crash or a forced shutdown.
      Settings.Default.SavePath = path;
      Settings.Default.Save();
    }

    /// <summary>
    /// GetReplayerFileName
    /// </summary>
    /// <returns></returns>
    public (bool ok, string filePath, string directory) GetReplayerFileName()
    {
      using (LoadReplayerFileDlg dlg = new LoadReplayerFileDlg())
      {
        dlg.ShowDialog();
        if (dlg.DialogResult != DialogResult.OK)
        {
          // Cancel returns false with two empty strings; on OK the second element is the raw data
          // file and the third the settings file.
          return (false, "", "");
        }

        return (true, dlg.RawDataFileName, dlg.SettingsFileName);
      }
    }

    #endregion IMultiwellScreen

    #region Pipetting

    /// <summary>
    /// OnDlgPipetteEvtPipettingFinishedClicked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnDlgPipetteEvtPipettingFinishedClicked(object sender, EventArgs e)
    {
      if (control is MultiwellControl mwControl)
      {
        // Finished pipetting is forwarded only to a live controller.
        mwControl.OnPipetFinishedClick();
      }
    }

    #endregion Pipetting

    #region plate type

    private void OnMenuItemOverridePlateTypeClick(object sender, EventArgs e)
    {
      // The direct cast to MultiwellControl relies on this item being hidden in replay mode.
      plateTypeSelectionDlg = new(AllowOverwritePlateType, TestMode, control.MultiwellSettings.DataSourceSettings.SelectedDataSource, control.PlateInfo.PlateLayout,
        ((MultiwellControl) control).deviceControl?.GetVelvaVia().PlateHandler.PlateSupportInfo);
      plateTypeSelectionDlg.FormClosed += OnPlateTypeSelectionDialogClosed;
      plateTypeSelectionDlg.Show();
    }

    #endregion plate type

    #region Updates

    private void OnMenuItemCheckForUpdateClick(object sender, EventArgs e)
    {
      try
      {
        // Manual check: the dialog shows the result itself, and a finished download goes to
        // OnDownloadUpdateFinished; errors are reported in a message box.
        Branelor.WebUpdate.WebUpdate webUpdate = new Branelor.WebUpdate.WebUpdate(new WebUpdateSettings("Incub8Screen"), GetVersionString(), true);
        webUpdate.EvtDownloadFinished += OnDownloadUpdateFinished;
        webUpdate.ShowDialogAndCheck(null);
      }
      catch (Exception exception)
      {
        MessageBox.Show("Error checking for update!\r\n\r\n" + exception.Message, "Error checking for update", MessageBoxButtons.OK);
      }
    }

    /// <summary>
    /// CheckForUpdate
    /// </summary>
    /// <returns></returns>
    private async Task CheckForUpdate()
    {

      try
      {
        WebUpdateSettings webUpdateSettings = new WebUpdateSettings("Incub8Screen");
        Branelor.WebUpdate.WebUpdate update = new Branelor.WebUpdate.WebUpdate(webUpdateSettings, GetVersionString(), false);
        UpdateInfo updateInfo = await update.CheckForUpdate();

        if (updateInfo.HasNewerVersion())
        {
          VersionInfo.enUpdateLevel updateLevel = updateInfo.GetHighestUpdateLevel();

          if (updateLevel == VersionInfo.enUpdateLevel.Critical)
          {
            MessageBox.Show("A critical update was found for " + ProductName + "! Please download and install the update.", "Critical Software Update",
              MessageBoxButtons.OK, MessageBoxIcon.Warning);
            update.EvtDownloadFinished += OnDownloadUpdateFinished;

            // A false result from the critical-update dialog ends the process through
            // ForceShutdown.
            if (!update.ShowDialogWithCheckResult(updateInfo, true, null))
            {
              ForceShutdown();
            }
          }
          else if (updateLevel == VersionInfo.enUpdateLevel.Minor)
          {
            update.EvtDownloadFinished += OnDownloadUpdateFinished;
            update.ShowDialogWithCheckResult(updateInfo, true, null);
          }

          ShowUpdateAvailable(updateInfo.NewestVersion.Version.ToString());
        }
      }
      catch (Exception exception)
      {
        Console.WriteLine("Error checking for update! " + exception.Message);
      }
    }

    private void ForceShutdown()
    {
      // Environment.Exit ends the process at once, so OnMainFormClosing does not run: no dock
      // layouts are saved and the instance slot is not released here.
      Environment.Exit(0);
    }

    /// <summary>
    /// ShowUpdateAvailable
    /// </summary>
    /// <param name="newVersion"></param>
    private void ShowUpdateAvailable(string newVersion)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateShowUpdateAvailable(ShowUpdateAvailable), newVersion);
      }
      else
      {
        // The balloon is first shown with empty text and then with the message at (255, 15)
        // relative to the menu strip, for 10 * 1000 = 10000 ms.
        toolTipUpdate.Show(string.Empty, menuStrip, 0);
        toolTipUpdate.Show($"An update to version {newVersion} is available.", menuStrip, new Point(255, 15), 10 * 1000);
        // The Check for Update item is relabeled so the next click leads to the download.
        menuItemCheckForUpdate.Text = "Download Update...";
        menuItemCheckForUpdate.Image = Resources.DownArrow;
      }
    }

    /// <summary>
    /// GetVersionString
    /// </summary>
    /// <returns></returns>
    private string GetVersionString()
    {
      // ReSharper disable once AssignNullToNotNullAttribute
      return Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }

    /// <summary>
    /// OnDownloadUpdateFinished
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnDownloadUpdateFinished(object sender, FileDownloadFinishedEventArgs e)
    {
      // Nothing happens unless the downloaded installer file exists.
      if (File.Exists(e.FileName))
      {
        // Installing is refused while any stimulation, LED stimulation, explore or experiment
        // runs, because the form would have to close.
        if (control.IsStimulationActive() || control.IsLedStimulationActive() || control.IsExploreActive() || control.IsExperimentActive())
        {
          MessageBox.Show("Automatic update not possible because some tasks are still running.\r\n\r\nPlease close " + ProductName + " and update manually.", "Download Finished",
            MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        else
        {
          if (MessageBox.Show("Close Software and install update?", "Update Available", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
          {
            // The sender is taken to be the update dialog; it is unsubscribed and closed before
            // the installer starts hidden, and the form then closes through the normal closing
            // path.
            IUpdateCheckDialog dialog = sender as IUpdateCheckDialog;
            dialog.EvtFileDownloadFinished -= OnDownloadUpdateFinished;
            dialog.Close();
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = e.FileName;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.CreateNoWindow = true;
            Process.Start(info);
            Close();
          }
        }
      }
    }

    #endregion Updates

    /// <summary>
    /// OnMainFormLoad
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnMainFormLoad(object sender, EventArgs e)
    {
      // Starts the update check without awaiting it, so the UI does not wait for the network.
      // Its dialogs continue on the UI thread.
      _ = CheckForUpdate();
    }

    #region Multiwell Setup

    /// <summary>
    /// GetPreferredMultiwellDevice
    /// </summary>
    /// <returns></returns>
    public InfoHeadstage GetPreferredMultiwellDevice()
    {
      // Preferred devices come from startupInfo; the headstage may be null, and the liquid-handler
      // address is null when no robot was chosen.
      return startupInfo.MultiwellSerial;
    }

    /// <summary>
    /// GetPreferredLedDevice
    /// </summary>
    /// <returns></returns>
    public string GetPreferredLedDevice()
    {
      return startupInfo.LedSerial;
    }

    /// <summary>
    /// GetPreferredPipetDevice
    /// </summary>
    /// <returns></returns>
    public string GetPreferredPipetDevice()
    {
      return startupInfo.RobotAddress?.Address;
    }

    /// <summary>
    /// ShowDeviceSelection
    /// </summary>
    /// <param name="deviceControl"></param>
    /// <param name="upgradeFirmware"></param>
    /// <param name="async"></param>
    public void ShowDeviceSelection(DeviceControl deviceControl, Func<InfoHeadstage, bool> upgradeFirmware, bool async)
    {
      // While a selection dialog is open, further requests are ignored, so only one dialog is
      // active at a time.
      if (deviceSelectionDlg != null && !deviceSelectionDlg.IsDisposed)
      {
        return;
      }

      if (InvokeRequired)
      {
        // The caller chooses whether to wait: async posts the request, otherwise Invoke blocks
        // until the whole selection has finished.
        if (async)
        {
          BeginInvoke(new DelegateShowDeviceSelection(ShowDeviceSelection), deviceControl, upgradeFirmware, async);
        }
        else
        {
          Invoke(new DelegateShowDeviceSelection(ShowDeviceSelection), deviceControl, upgradeFirmware, async);
        }
      }
      else
      {
        if (deviceSelectionDlg == null || deviceSelectionDlg.IsDisposed)
        {
          deviceSelectionDlg = new ExperimentDeviceSelectionDlg();
        }

        ExperimentDefinitionSettings backUp = new ExperimentDefinitionSettings();
        // A copy of the experiment before the dialog, used below to detect which parts changed.
        backUp.Copy(startupInfo.Experiment, false);

        // Cleared before the modal dialog opens, so OnEvtDeviceChanged stops waiting and can
        // forward device changes to the dialog even when it opened during controller construction.
        inDeviceSelectionDlgInitialize = false;

        bool retry = true;
        // The dialog is shown again while the firmware upgrade fails or the selected headstage
        // vanishes, for example an Sysavik that reappears under a different identity after power
        // changes.
        while (retry)
        {
          deviceSelectionDlg.Initialize(deviceControl);
          deviceSelectionDlg.ShowDialog();
          retry = false;
          if (deviceSelectionDlg.DialogResult == DialogResult.OK)
          {
            if (upgradeFirmware != null && deviceSelectionDlg.ViewModel.SelectedHeadstage != null)
            {
              _ = deviceSelectionDlg.ViewModel.SelectedHeadstage;

              // A failed firmware upgrade for the selected headstage shows the dialog again.
              retry = !upgradeFirmware.Invoke(deviceSelectionDlg.ViewModel.SelectedHeadstage);

              if (deviceSelectionDlg.ViewModel.SelectedHeadstage == null)
              {
                Thread.Sleep(50); // Give some time to see if sysavik reemerges as sysavik != sysavik non-powered
                retry = deviceSelectionDlg.ViewModel.SelectedHeadstage == null;
              }
            }
          }
        }

        // The outcome is taken from the last pass of the retry loop.
        if (deviceSelectionDlg.DialogResult == DialogResult.OK)
        {
          if (deviceSelectionDlg.ViewModel.SelectedHeadstage != null)
            DataSourceConnected(deviceSelectionDlg.ViewModel.SelectedHeadstage);

          // A different headstage, LED serial or liquid-handler address stores all three and the
          // experiment, then forces a full reinitialization.
          if (
            !Equals(deviceSelectionDlg.ViewModel.SelectedHeadstage, startupInfo.MultiwellSerial) ||
            deviceSelectionDlg.ViewModel.SelectedLedStimulator?.SerialNumber != startupInfo.LedSerial ||
            deviceSelectionDlg.ViewModel.SelectedLiquidHandler?.Address != startupInfo.RobotAddress?.Address
          )
          {
            startupInfo.MultiwellSerial = deviceSelectionDlg.ViewModel.SelectedHeadstage;
            startupInfo.LedSerial = deviceSelectionDlg.ViewModel.SelectedLedStimulator?.SerialNumber;
            startupInfo.RobotAddress = deviceSelectionDlg.ViewModel.SelectedLiquidHandler;
            startupInfo.Experiment = deviceSelectionDlg.ViewModel.SelectedExperiment;
            bool loadDockState = backUp.Experiment != ExperimentDefinitionSettings.enExperiment.SimpleRecording && startupInfo.Experiment.Experiment != ExperimentDefinitionSettings.enExperiment.SimpleRecording;
            ReinitializeAfterExperimentChange(deviceSelectionDlg.ViewModel.SelectedExperiment, true, loadDockState);
          }
          else if (!backUp.Equals(deviceSelectionDlg.ViewModel.SelectedExperiment))
          {
            startupInfo.Experiment = deviceSelectionDlg.ViewModel.SelectedExperiment;
            // With the same devices but a changed experiment, the controller is rebuilt only when
            // the dosing protocol or the pipetting changed; otherwise only the docking is rebuilt.
            bool fullInit = backUp.DosingProtocol != startupInfo.Experiment.DosingProtocol || backUp.Pipetting != startupInfo.Experiment.Pipetting;
            bool loadDockState = backUp.Experiment != ExperimentDefinitionSettings.enExperiment.SimpleRecording && startupInfo.Experiment.Experiment != ExperimentDefinitionSettings.enExperiment.SimpleRecording;

            // If control not yet defined, then defer the experiment update until it is defined. The experiment is updated at end of SetUpExperiment method through ApplyExperimentDefinition
            if (control != null)
            {
              ReinitializeAfterExperimentChange(deviceSelectionDlg.ViewModel.SelectedExperiment, fullInit, loadDockState);
            }
          }
          else
          {
            // Nothing changed, so the existing controller just connects to the selected headstage.
            control?.ConnectToHeadstage(deviceSelectionDlg.ViewModel.SelectedHeadstage);
          }
        }
        else
        {
          if (initializationRunning)
          {
            // Cancelling during setup throws so that SetUpExperiment ends the setup; cancelling
            // later ends the process.
            throw new Exception("User has cancelled. No valid experiment!");
          }

          ForceShutdown();
        }

        // The dialog is disposed and the field cleared, which lets the next call open a new dialog
        // and lets IsExperimentInitialized become true.
        deviceSelectionDlg.Dispose();
        deviceSelectionDlg = null;
      }
    }

    /// <summary>
    /// DataSourceConnected
    /// </summary>
    /// <param name="headstageInfo"></param>
    private void DataSourceConnected(InfoHeadstage headstageInfo)
    {
      // The title is updated, and the instance handler is notified of the newly used headstage
      // with false as the enabled argument.
      UpdateText((headstageInfo.Serial, headstageInfo.ScuSerial, headstageInfo.SysavikSerial));
      programInstanceHandler.NotifyDeviceEnabledChange(instanceIndex, headstageInfo, false);

      if (control is MultiwellControl mwControl)
      {
        if (mwControl.deviceControl?.CodeScanner != null)
        {
          // The headstage ID comes from Serial, with SysavikSerial used when Serial is null.
          mwControl.deviceControl.CodeScanner.LastUsedHeadStageId = headstageInfo.Serial ?? headstageInfo.SysavikSerial;
        }

        mwControl.LabBook.HeadStageID = headstageInfo.Serial ?? headstageInfo.SysavikSerial;
      }
    }

    /// <summary>
    /// ReinitializeAfterExperimentChange
    /// </summary>
    /// <param name="experiment"></param>
    /// <param name="fullInitialization"></param>
    /// <param name="loadDockState"></param>
    private void ReinitializeAfterExperimentChange(ExperimentDefinitionSettings experiment, bool fullInitialization, bool loadDockState = true)
    {
      // set up reinitialization if task is still busy now
      if (initializationRunning)
      {
        // While another build runs, only the latest request is kept; it is replayed by
        // CheckForNecessaryReinitialization when that build ends.
        reinitializeInfo = (true, fullInitialization, loadDockState, experiment);
      }
      else
      {
        initializationRunning = true;
        
        // A partial reinitialization keeps the controller and only rebuilds the docking; a full
        // one also rebuilds the controller and the menus, without disconnecting the hardware.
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

        // The new definition is written into the controller's settings after the rebuild.
        control.MultiwellSettings.ExperimentDefinition = experiment;

        initializationRunning = false;

        // Picks up a request that arrived during this rebuild, for example from a device-selection
        // dialog opened while the controller was being built.
        CheckForNecessaryReinitialization();
      }
    }

    /// <summary>
    /// CheckForNecessaryReinitialization
    /// </summary>
    private void CheckForNecessaryReinitialization()
    {
      if (reinitializeInfo.reinit)
      {
        (_, bool fullInit, bool loadDockState, ExperimentDefinitionSettings experiment) = reinitializeInfo;

        // The pending tuple is cleared before replaying, so a request queued during the replay is
        // kept for a later pass and the same request does not loop.
        reinitializeInfo = (false, false, true, null);

        ReinitializeAfterExperimentChange(experiment, fullInit, loadDockState);
      }
    }

    /// <summary>
    /// OnMenuItemConfigureMeaXpressClick
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void OnMenuItemConfigureMeaXpressClick(object sender, EventArgs e)
    {
      if (control is MultiwellControl mwControl)
      {
        // Opens the pipette wizard of a live controller; replay ignores the click.
        await mwControl.ShowPipetWizard();
      }
    }

    /// <summary>
    /// ShowScanIncub8DevicesDlg
    /// </summary>
    public void ShowScanIncub8DevicesDlg()
    {
      // Only a live controller with a non-empty plate ID shows the dialog; the caller returns at
      // once because the work runs on a background thread.
      if (control is MultiwellControl multiwellControl && !string.IsNullOrEmpty(multiwellControl.LabBook.PlateID))
      {
        DataSourceSettings.enDataSource dataSource =
          multiwellControl.MultiwellSettings.DataSourceSettings.SelectedDataSource;

        Thread thread = new (() =>
        {
          if (InvokeRequired)
          {
            // The background thread hands the dialog to the UI thread with Invoke and waits there
            // until the dialog closes, so the caller is never blocked.
            Invoke(new Action(() =>
            {
              using var dlg = new ScanIncub8DevicesDlg(
                multiwellControl.deviceControl.CodeScanner,
                multiwellControl.LabBook.HeadStageID,
                multiwellControl.LabBook.PlateID,
                dataSource,
                DisableScanner);

              // OK continues with the plate removal or insertion; Cancel toggles the experiment on
              // the thread pool without awaiting it, and any other result does nothing.
              switch (dlg.ShowDialog(this))
              {
                case DialogResult.OK:
                  multiwellControl.RemoveInsertIncubatorPlateClick();
                  break;
                case DialogResult.Cancel:
                  Task.Run(() => { control.OnExperimentStartStopClick(); });
                  break;
              }
            }));
          }
        })
        {
          IsBackground = true
        };

        thread.Start();
      }
    }

    /// <summary>
    /// ShowTriggerWarningDlg
    /// </summary>
    public void ShowTriggerWarningDlg()
    {
      // The same background-thread pattern shows the trigger warning without blocking the caller;
      // all listed results are ignored, and any other value throws on the UI thread.
      Thread thread = new (() =>
      {
        if (InvokeRequired)
        {
          Invoke(new Action(() =>
          {
            using var dlg = new TriggerWarningDlg();

            switch (dlg.ShowDialog(this))
            {
              case DialogResult.None:
              case DialogResult.OK:
              case DialogResult.Cancel:
              case DialogResult.Abort:
              case DialogResult.Retry:
              case DialogResult.Ignore:
              case DialogResult.Yes:
              case DialogResult.No:
                break;
              default:
                throw new ArgumentOutOfRangeException();
            }
          }));
        }
      })
      {
        IsBackground = true
      };

      thread.Start();
    }

    #endregion Multiwell Setup

    protected override void Dispose(bool disposing)
    {
      // Managed resources are released only on an explicit dispose: designer components, the
      // controller, the tracked dialogs and both docking hosts.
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

    #region Designer

    /// <summary>
    /// Designer layout: creates the menus, status labels and update balloon and wires their click
    /// handlers. Most command and settings items start disabled until state events enable them, and
    /// FormClosing and Load are hooked here as well.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
      splitContainerMain = new SplitContainer();
      splitter1 = new Splitter();
      menuStrip = new MenuStrip();
      menuItemApplication = new ToolStripMenuItem();
      menuItemDefineExperiment = new ToolStripMenuItem();
      menuItemLoadRecordings = new ToolStripMenuItem();
      toolStripSeparator3 = new ToolStripSeparator();
      menuItemSaveConfiguration = new ToolStripMenuItem();
      menuItemLoadConfiguration = new ToolStripMenuItem();
      toolStripSeparator1 = new ToolStripSeparator();
      menuItemSaveDefault = new ToolStripMenuItem();
      menuItemRestoreDefault = new ToolStripMenuItem();
      menuItemDeleteDefault = new ToolStripMenuItem();
      toolStripSeparator2 = new ToolStripSeparator();
      menuItemExportResults = new ToolStripMenuItem();
      menuItemLoadResults = new ToolStripMenuItem();
      toolStripSeparator4 = new ToolStripSeparator();
      menuItemResetWindow = new ToolStripMenuItem();
      toolStripSeparator5 = new ToolStripSeparator();
      menuItemExit = new ToolStripMenuItem();
      menuItemCommands = new ToolStripMenuItem();
      menuItemLoadReplayerFile = new ToolStripMenuItem();
      menuItemStartStopExplore = new ToolStripMenuItem();
      menuItemStartStopExperiment = new ToolStripMenuItem();
      menuItemStartStopStimulation = new ToolStripMenuItem();
      menuItemStartStopLedStimulation = new ToolStripMenuItem();
      menuItemConfigureMEAXpress = new ToolStripMenuItem();
      menuItemSaveResults = new ToolStripMenuItem();
      toolStripSeparator7 = new ToolStripSeparator();
      menuItemOverridePlateType = new ToolStripMenuItem();
      menuItemSettings = new ToolStripMenuItem();
      menuItemLabBook = new ToolStripMenuItem();
      menuItemCompounds = new ToolStripMenuItem();
      menuItemExperimentalFlow = new ToolStripMenuItem();
      menuItemAnalyzerSettings = new ToolStripMenuItem();
      menuItemStimulatorSettings = new ToolStripMenuItem();
      menuItemLedStimulatorSettings = new ToolStripMenuItem();
      toolStripSeparator8 = new ToolStripSeparator();
      menuItemDataSourceSettings = new ToolStripMenuItem();
      menuItemRecorderSettings = new ToolStripMenuItem();
      menuItemDigInDigOutSettings = new ToolStripMenuItem();
      menuItemReportSheetSettings = new ToolStripMenuItem();
      menuItemCodeScannerSettings = new ToolStripMenuItem();
      menuItemHelp = new ToolStripMenuItem();
      menuItemViewMultiwellManual = new ToolStripMenuItem();
      menuItemViewMeaXpressManual = new ToolStripMenuItem();
      menuItemCheckForUpdate = new ToolStripMenuItem();
      toolStripSeparator6 = new ToolStripSeparator();
      menuItemAbout = new ToolStripMenuItem();
      statusStrip1 = new StatusStrip();
      toolStripStatusLabelHardware = new ToolStripStatusLabel();
      toolStripStatusLabelDataSource = new ToolStripStatusLabel();
      toolStripStatusLabelStimulation = new ToolStripStatusLabel();
      toolStripStatusLabelRecorder = new ToolStripStatusLabel();
      toolStripStatusLabelLedStimulation = new ToolStripStatusLabel();
      toolStripStatusLabelLiquidHandler = new ToolStripStatusLabel();
      toolTipUpdate = new ToolTip(components);
      ((ISupportInitialize)splitContainerMain).BeginInit();
      splitContainerMain.Panel1.SuspendLayout();
      splitContainerMain.SuspendLayout();
      menuStrip.SuspendLayout();
      statusStrip1.SuspendLayout();
      SuspendLayout();
      // 
      // splitContainerMain
      // 
      splitContainerMain.BorderStyle = BorderStyle.FixedSingle;
      splitContainerMain.Dock = DockStyle.Fill;
      splitContainerMain.FixedPanel = FixedPanel.Panel1;
      splitContainerMain.Location = new Point(0, 24);
      splitContainerMain.Name = "splitContainerMain";
      splitContainerMain.Panel1.Controls.Add(splitter1);
      splitContainerMain.Panel1.RightToLeft = RightToLeft.No;
      splitContainerMain.Panel2.RightToLeft = RightToLeft.No;
      splitContainerMain.Size = new Size(1203, 636);
      splitContainerMain.SplitterDistance = 213;
      splitContainerMain.TabIndex = 0;
      // 
      // splitter1
      // 
      splitter1.Location = new Point(0, 0);
      splitter1.Name = "splitter1";
      splitter1.Size = new Size(3, 634);
      splitter1.TabIndex = 1;
      splitter1.TabStop = false;
      // 
      // menuStrip
      // 
      menuStrip.ImageScalingSize = new Size(20, 20);
      menuStrip.Items.AddRange(new ToolStripItem[] { menuItemApplication, menuItemCommands, menuItemSettings, menuItemHelp });
      menuStrip.Location = new Point(0, 0);
      menuStrip.Name = "menuStrip";
      menuStrip.Padding = new Padding(4, 2, 0, 2);
      menuStrip.Size = new Size(1203, 24);
      menuStrip.TabIndex = 1;
      menuStrip.Text = "menuStrip";
      // 
      // menuItemApplication
      // 
      menuItemApplication.DropDownItems.AddRange(new ToolStripItem[] { menuItemDefineExperiment, menuItemLoadRecordings, toolStripSeparator3, menuItemSaveConfiguration, menuItemLoadConfiguration, toolStripSeparator1, menuItemSaveDefault, menuItemRestoreDefault, menuItemDeleteDefault, toolStripSeparator2, menuItemExportResults, menuItemLoadResults, toolStripSeparator4, menuItemResetWindow, toolStripSeparator5, menuItemExit });
      menuItemApplication.Name = "menuItemApplication";
      menuItemApplication.Size = new Size(80, 20);
      menuItemApplication.Text = "Application";
      // 
      // menuItemDefineExperiment
      // 
      menuItemDefineExperiment.Name = "menuItemDefineExperiment";
      menuItemDefineExperiment.Size = new Size(231, 22);
      menuItemDefineExperiment.Text = "Define Experiment";
      menuItemDefineExperiment.Click += OnMenuItemDefineExperimentClick;
      // 
      // menuItemLoadRecordings
      // 
      menuItemLoadRecordings.Name = "menuItemLoadRecordings";
      menuItemLoadRecordings.Size = new Size(231, 22);
      menuItemLoadRecordings.Text = "Load Recordings";
      menuItemLoadRecordings.Click += OnMenuItemLoadRecordingsClick;
      // 
      // toolStripSeparator3
      // 
      toolStripSeparator3.Name = "toolStripSeparator3";
      toolStripSeparator3.Size = new Size(228, 6);
      // 
      // menuItemSaveConfiguration
      // 
      menuItemSaveConfiguration.Enabled = false;
      menuItemSaveConfiguration.Name = "menuItemSaveConfiguration";
      menuItemSaveConfiguration.Size = new Size(231, 22);
      menuItemSaveConfiguration.Text = "Save Configuration As ...";
      menuItemSaveConfiguration.Click += OnMenuItemSaveConfigurationClick;
      // 
      // menuItemLoadConfiguration
      // 
      menuItemLoadConfiguration.Enabled = false;
      menuItemLoadConfiguration.Name = "menuItemLoadConfiguration";
      menuItemLoadConfiguration.Size = new Size(231, 22);
      menuItemLoadConfiguration.Text = "Load Configuration";
      menuItemLoadConfiguration.Click += OnMenuItemLoadConfigurationClick;
      // 
      // toolStripSeparator1
      // 
      toolStripSeparator1.Name = "toolStripSeparator1";
      toolStripSeparator1.Size = new Size(228, 6);
      // 
      // menuItemSaveDefault
      // 
      menuItemSaveDefault.Enabled = false;
      menuItemSaveDefault.Name = "menuItemSaveDefault";
      menuItemSaveDefault.Size = new Size(231, 22);
      menuItemSaveDefault.Text = "Save as Default Configuration";
      menuItemSaveDefault.Click += OnMenuItemSaveDefaultClick;
      // 
      // menuItemRestoreDefault
      // 
      menuItemRestoreDefault.Enabled = false;
      menuItemRestoreDefault.Name = "menuItemRestoreDefault";
      menuItemRestoreDefault.Size = new Size(231, 22);
      menuItemRestoreDefault.Text = "Restore Default Configuration";
      menuItemRestoreDefault.Click += OnMenuItemRestoreDefaultClick;
      // 
      // menuItemDeleteDefault
      // 
      menuItemDeleteDefault.Enabled = false;
      menuItemDeleteDefault.Name = "menuItemDeleteDefault";
      menuItemDeleteDefault.Size = new Size(231, 22);
      menuItemDeleteDefault.Text = "Delete Default Configuration";
      menuItemDeleteDefault.Click += OnMenuItemDeleteDefaultClick;
      // 
      // toolStripSeparator2
      // 
      toolStripSeparator2.Name = "toolStripSeparator2";
      toolStripSeparator2.Size = new Size(228, 6);
      // 
      // menuItemExportResults
      // 
      menuItemExportResults.Enabled = false;
      menuItemExportResults.Name = "menuItemExportResults";
      menuItemExportResults.Size = new Size(231, 22);
      menuItemExportResults.Text = "Export Results";
      menuItemExportResults.Click += OnMenuItemExportResultsClick;
      // 
      // menuItemLoadResults
      // 
      menuItemLoadResults.Name = "menuItemLoadResults";
      menuItemLoadResults.Size = new Size(231, 22);
      menuItemLoadResults.Text = "Load Results";
      menuItemLoadResults.Click += OnMenuItemLoadResultsClick;
      // 
      // toolStripSeparator4
      // 
      toolStripSeparator4.Name = "toolStripSeparator4";
      toolStripSeparator4.Size = new Size(228, 6);
      // 
      // menuItemResetWindow
      // 
      menuItemResetWindow.Name = "menuItemResetWindow";
      menuItemResetWindow.Size = new Size(231, 22);
      menuItemResetWindow.Text = "Reset Window Arrangement";
      menuItemResetWindow.Click += OnMenuItemResetWindowClick;
      // 
      // toolStripSeparator5
      // 
      toolStripSeparator5.Name = "toolStripSeparator5";
      toolStripSeparator5.Size = new Size(228, 6);
      // 
      // menuItemExit
      // 
      menuItemExit.Name = "menuItemExit";
      menuItemExit.ShortcutKeys = Keys.Alt | Keys.F4;
      menuItemExit.Size = new Size(231, 22);
      menuItemExit.Text = "Exit";
      menuItemExit.Click += OnMenuItemExitClick;
      // 
      // menuItemCommands
      // 
      menuItemCommands.DropDownItems.AddRange(new ToolStripItem[] { menuItemLoadReplayerFile, menuItemStartStopExplore, menuItemStartStopExperiment, menuItemStartStopStimulation, menuItemStartStopLedStimulation, menuItemConfigureMEAXpress, menuItemSaveResults, toolStripSeparator7, menuItemOverridePlateType });
      menuItemCommands.Name = "menuItemCommands";
      menuItemCommands.Size = new Size(81, 20);
      menuItemCommands.Text = "Commands";
      // 
      // menuItemLoadReplayerFile
      // 
      menuItemLoadReplayerFile.Enabled = false;
      menuItemLoadReplayerFile.Name = "menuItemLoadReplayerFile";
      menuItemLoadReplayerFile.Size = new Size(192, 22);
      menuItemLoadReplayerFile.Text = "Load Replayer File";
      menuItemLoadReplayerFile.Visible = false;
      menuItemLoadReplayerFile.Click += OnMenuItemLoadReplayerFileClick;
      // 
      // menuItemStartStopExplore
      // 
      menuItemStartStopExplore.Enabled = false;
      menuItemStartStopExplore.Name = "menuItemStartStopExplore";
      menuItemStartStopExplore.Size = new Size(192, 22);
      menuItemStartStopExplore.Text = "Explore Cell Culture";
      menuItemStartStopExplore.Click += OnMenuItemStartStopExploreClick;
      // 
      // menuItemStartStopExperiment
      // 
      menuItemStartStopExperiment.Enabled = false;
      menuItemStartStopExperiment.Name = "menuItemStartStopExperiment";
      menuItemStartStopExperiment.Size = new Size(192, 22);
      menuItemStartStopExperiment.Text = "Start Experiment";
      menuItemStartStopExperiment.Click += OnMenuItemStartStopExperimentClick;
      // 
      // menuItemStartStopStimulation
      // 
      menuItemStartStopStimulation.Enabled = false;
      menuItemStartStopStimulation.Name = "menuItemStartStopStimulation";
      menuItemStartStopStimulation.Size = new Size(192, 22);
      menuItemStartStopStimulation.Text = "Start Stimulator";
      menuItemStartStopStimulation.Click += OnMenuItemStartStopStimulationClick;
      // 
      // menuItemStartStopLedStimulation
      // 
      menuItemStartStopLedStimulation.Enabled = false;
      menuItemStartStopLedStimulation.Name = "menuItemStartStopLedStimulation";
      menuItemStartStopLedStimulation.Size = new Size(192, 22);
      menuItemStartStopLedStimulation.Text = "Start LED Stimulator";
      menuItemStartStopLedStimulation.Visible = false;
      menuItemStartStopLedStimulation.Click += OnMenuItemStartStopLedStimulationClick;
      // 
      // menuItemConfigureMEAXpress
      // 
      menuItemConfigureMEAXpress.Enabled = false;
      menuItemConfigureMEAXpress.Name = "menuItemConfigureMEAXpress";
      menuItemConfigureMEAXpress.Size = new Size(192, 22);
      menuItemConfigureMEAXpress.Text = "Configure MEA Xpress";
      menuItemConfigureMEAXpress.Click += OnMenuItemConfigureMeaXpressClick;
      // 
      // menuItemSaveResults
      // 
      menuItemSaveResults.Enabled = false;
      menuItemSaveResults.Name = "menuItemSaveResults";
      menuItemSaveResults.Size = new Size(192, 22);
      menuItemSaveResults.Text = "Save Results";
      menuItemSaveResults.Visible = false;
      menuItemSaveResults.Click += OnMenuItemSaveResultsClick;
      // 
      // toolStripSeparator7
      // 
      toolStripSeparator7.Name = "toolStripSeparator7";
      toolStripSeparator7.Size = new Size(189, 6);
      // 
      // menuItemOverridePlateType
      // 
      menuItemOverridePlateType.Enabled = false;
      menuItemOverridePlateType.Name = "menuItemOverridePlateType";
      menuItemOverridePlateType.Size = new Size(192, 22);
      menuItemOverridePlateType.Text = "Override Plate Type";
      menuItemOverridePlateType.Click += OnMenuItemOverridePlateTypeClick;
      // 
      // menuItemSettings
      // 
      menuItemSettings.DropDownItems.AddRange(new ToolStripItem[] { menuItemLabBook, menuItemCompounds, menuItemExperimentalFlow, menuItemAnalyzerSettings, menuItemStimulatorSettings, menuItemLedStimulatorSettings, menuItemReportSheetSettings, toolStripSeparator8, menuItemDataSourceSettings, menuItemRecorderSettings, menuItemDigInDigOutSettings, menuItemCodeScannerSettings });
      menuItemSettings.Name = "menuItemSettings";
      menuItemSettings.Size = new Size(61, 20);
      menuItemSettings.Text = "Settings";
      // 
      // menuItemLabBook
      // 
      menuItemLabBook.Enabled = false;
      menuItemLabBook.Name = "menuItemLabBook";
      menuItemLabBook.Size = new Size(180, 22);
      menuItemLabBook.Text = "Lab Book";
      menuItemLabBook.Click += OnMenuItemLabBookClick;
      // 
      // menuItemCompounds
      // 
      menuItemCompounds.Enabled = false;
      menuItemCompounds.Name = "menuItemCompounds";
      menuItemCompounds.Size = new Size(180, 22);
      menuItemCompounds.Text = "Compounds";
      menuItemCompounds.Click += OnMenuItemCompoundsClick;
      // 
      // menuItemExperimentalFlow
      // 
      menuItemExperimentalFlow.Enabled = false;
      menuItemExperimentalFlow.Name = "menuItemExperimentalFlow";
      menuItemExperimentalFlow.Size = new Size(180, 22);
      menuItemExperimentalFlow.Text = "Experimental Flow";
      menuItemExperimentalFlow.Click += OnMenuItemExperimentalFlowClick;
      // 
      // menuItemAnalyzerSettings
      // 
      menuItemAnalyzerSettings.Enabled = false;
      menuItemAnalyzerSettings.Name = "menuItemAnalyzerSettings";
      menuItemAnalyzerSettings.Size = new Size(180, 22);
      menuItemAnalyzerSettings.Text = "Analyzer";
      menuItemAnalyzerSettings.Click += OnMenuItemAnalyzerClick;
      // 
      // menuItemStimulatorSettings
      // 
      menuItemStimulatorSettings.Enabled = false;
      menuItemStimulatorSettings.Name = "menuItemStimulatorSettings";
      menuItemStimulatorSettings.Size = new Size(180, 22);
      menuItemStimulatorSettings.Text = "Stimulator";
      menuItemStimulatorSettings.Click += OnMenuItemStimulatorClick;
      // 
      // menuItemLedStimulatorSettings
      // 
      menuItemLedStimulatorSettings.Enabled = false;
      menuItemLedStimulatorSettings.Name = "menuItemLedStimulatorSettings";
      menuItemLedStimulatorSettings.Size = new Size(180, 22);
      menuItemLedStimulatorSettings.Text = "LED Stimulator";
      menuItemLedStimulatorSettings.Visible = false;
      menuItemLedStimulatorSettings.Click += OnMenuItemLedStimulatorSettingsClick;
      // 
      // toolStripSeparator8
      // 
      toolStripSeparator8.Name = "toolStripSeparator8";
      toolStripSeparator8.Size = new Size(177, 6);
      // 
      // menuItemDataSourceSettings
      // 
      menuItemDataSourceSettings.Enabled = false;
      menuItemDataSourceSettings.Name = "menuItemDataSourceSettings";
      menuItemDataSourceSettings.Size = new Size(180, 22);
      menuItemDataSourceSettings.Text = "Data Acquisition";
      menuItemDataSourceSettings.Click += OnMenuItemDataAcquisitionClick;
      // 
      // menuItemRecorderSettings
      // 
      menuItemRecorderSettings.Enabled = false;
      menuItemRecorderSettings.Name = "menuItemRecorderSettings";
      menuItemRecorderSettings.Size = new Size(180, 22);
      menuItemRecorderSettings.Text = "Recorder";
      menuItemRecorderSettings.Click += OnMenuItemRecorderClick;
      // 
      // menuItemDigInDigOutSettings
      // 
      menuItemDigInDigOutSettings.Enabled = false;
      menuItemDigInDigOutSettings.Name = "menuItemDigInDigOutSettings";
      menuItemDigInDigOutSettings.Size = new Size(180, 22);
      menuItemDigInDigOutSettings.Text = "Digital Out";
      menuItemDigInDigOutSettings.Click += OnMenuItemDigInDigOutSettings_Click;
      // 
      // menuItemReportSheetSettings
      // 
      menuItemReportSheetSettings.Enabled = false;
      menuItemReportSheetSettings.Name = "menuItemReportSheetSettings";
      menuItemReportSheetSettings.Size = new Size(180, 22);
      menuItemReportSheetSettings.Text = "Report Sheet";
      menuItemReportSheetSettings.Click += OnMenuItemReportSheetClick;
      // 
      // menuItemCodeScannerSettings
      // 
      menuItemCodeScannerSettings.Enabled = false;
      menuItemCodeScannerSettings.Name = "menuItemCodeScannerSettings";
      menuItemCodeScannerSettings.Size = new Size(180, 22);
      menuItemCodeScannerSettings.Text = "Code Scanner";
      menuItemCodeScannerSettings.Click += OnMenuItemCodeScannerSettings_Click;
      // 
      // menuItemHelp
      // 
      menuItemHelp.DropDownItems.AddRange(new ToolStripItem[] { menuItemViewMultiwellManual, menuItemViewMeaXpressManual, menuItemCheckForUpdate, toolStripSeparator6, menuItemAbout });
      menuItemHelp.Name = "menuItemHelp";
      menuItemHelp.Size = new Size(44, 20);
      menuItemHelp.Text = "Help";
      // 
      // menuItemViewMultiwellManual
      // 
      menuItemViewMultiwellManual.Name = "menuItemViewMultiwellManual";
      menuItemViewMultiwellManual.Size = new Size(225, 22);
      menuItemViewMultiwellManual.Text = "Open Incub8-Screen Manual";
      menuItemViewMultiwellManual.Click += OnMenuItemViewMultiwellScreenManualClick;
      // 
      // menuItemViewMeaXpressManual
      // 
      menuItemViewMeaXpressManual.Name = "menuItemViewMeaXpressManual";
      menuItemViewMeaXpressManual.Size = new Size(225, 22);
      menuItemViewMeaXpressManual.Text = "Open MEA Xpress Manual";
      menuItemViewMeaXpressManual.Click += OnMenuItemViewMeaXpressManualClick;
      // 
      // menuItemCheckForUpdate
      // 
      menuItemCheckForUpdate.Name = "menuItemCheckForUpdate";
      menuItemCheckForUpdate.Size = new Size(225, 22);
      menuItemCheckForUpdate.Text = "Check for Update...";
      menuItemCheckForUpdate.Click += OnMenuItemCheckForUpdateClick;
      // 
      // toolStripSeparator6
      // 
      toolStripSeparator6.Name = "toolStripSeparator6";
      toolStripSeparator6.Size = new Size(222, 6);
      // 
      // menuItemAbout
      // 
      menuItemAbout.Name = "menuItemAbout";
      menuItemAbout.Size = new Size(225, 22);
      menuItemAbout.Text = "About";
      menuItemAbout.Click += OnMenuItemAboutClick;
      // 
      // statusStrip1
      // 
      statusStrip1.ImageScalingSize = new Size(20, 20);
      statusStrip1.Items.AddRange(new ToolStripItem[] { toolStripStatusLabelHardware, toolStripStatusLabelDataSource, toolStripStatusLabelStimulation, toolStripStatusLabelRecorder, toolStripStatusLabelLedStimulation, toolStripStatusLabelLiquidHandler });
      statusStrip1.Location = new Point(0, 660);
      statusStrip1.Name = "statusStrip1";
      statusStrip1.Size = new Size(1203, 22);
      statusStrip1.SizingGrip = false;
      statusStrip1.TabIndex = 2;
      statusStrip1.Text = "statusStrip1";
      // 
      // toolStripStatusLabelHardware
      // 
      toolStripStatusLabelHardware.Name = "toolStripStatusLabelHardware";
      toolStripStatusLabelHardware.Size = new Size(214, 17);
      toolStripStatusLabelHardware.Text = "Multiwell-MEA-System: Not connected";
      // 
      // toolStripStatusLabelDataSource
      // 
      toolStripStatusLabelDataSource.Name = "toolStripStatusLabelDataSource";
      toolStripStatusLabelDataSource.Size = new Size(154, 17);
      toolStripStatusLabelDataSource.Text = "Data Acquisition: Not active";
      // 
      // toolStripStatusLabelStimulation
      // 
      toolStripStatusLabelStimulation.Name = "toolStripStatusLabelStimulation";
      toolStripStatusLabelStimulation.RightToLeft = RightToLeft.No;
      toolStripStatusLabelStimulation.Size = new Size(122, 17);
      toolStripStatusLabelStimulation.Text = "Stimulator: Not active";
      // 
      // toolStripStatusLabelRecorder
      // 
      toolStripStatusLabelRecorder.Name = "toolStripStatusLabelRecorder";
      toolStripStatusLabelRecorder.Size = new Size(114, 17);
      toolStripStatusLabelRecorder.Text = "Recorder: Not active";
      // 
      // toolStripStatusLabelLedStimulation
      // 
      toolStripStatusLabelLedStimulation.Name = "toolStripStatusLabelLedStimulation";
      toolStripStatusLabelLedStimulation.RightToLeft = RightToLeft.No;
      toolStripStatusLabelLedStimulation.Size = new Size(147, 17);
      toolStripStatusLabelLedStimulation.Text = "LED-Stimulator: Not active";
      toolStripStatusLabelLedStimulation.Visible = false;
      // 
      // toolStripStatusLabelLiquidHandler
      // 
      toolStripStatusLabelLiquidHandler.Name = "toolStripStatusLabelLiquidHandler";
      toolStripStatusLabelLiquidHandler.Size = new Size(145, 17);
      toolStripStatusLabelLiquidHandler.Text = "Liquid Handler: Not active";
      toolStripStatusLabelLiquidHandler.Visible = false;
      // 
      // toolTipUpdate
      // 
      toolTipUpdate.IsBalloon = true;
      toolTipUpdate.ToolTipIcon = ToolTipIcon.Info;
      toolTipUpdate.ToolTipTitle = "Software Update Available";
      // 
      // MainForm
      // 
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(1203, 682);
      Controls.Add(splitContainerMain);
      Controls.Add(menuStrip);
      Controls.Add(statusStrip1);
      Icon = (Icon)resources.GetObject("$this.Icon");
      MainMenuStrip = menuStrip;
      MinimumSize = new Size(399, 398);
      Name = "MainForm";
      Text = "Incub8-Screen";
      FormClosing += OnMainFormClosing;
      Load += OnMainFormLoad;
      splitContainerMain.Panel1.ResumeLayout(false);
      ((ISupportInitialize)splitContainerMain).EndInit();
      splitContainerMain.ResumeLayout(false);
      menuStrip.ResumeLayout(false);
      menuStrip.PerformLayout();
      statusStrip1.ResumeLayout(false);
      statusStrip1.PerformLayout();
      ResumeLayout(false);
      PerformLayout();
    }

    #endregion Designer

    /// <summary>
    /// These delegates let each public or handler method call itself again on the UI thread through
    /// Invoke or BeginInvoke; each signature matches its target method.
    /// </summary>
    private delegate void DelegateShowDialog();

    private delegate void DelegateShowUsbWarningDialog(string info);

    private delegate void DelegateCloseDialog();

    private delegate void DelegateModifiedSettings();

    private delegate void DelegateShowDeviceSelection(DeviceControl deviceControl,
      Func<InfoHeadstage, bool> upgradeFirmware, bool async);

    private delegate void DelegateSetPowered(bool powered);

    private delegate void DelegateUpdate();

    private delegate void DelegateOnControlEvtState(object sender, BaseControl.StateEventArgs obj);

    private delegate void DelegatePlateReset(object sender, EventArgs e);

    private delegate void DelegateSetState(bool state);

    private delegate void DelegateSetStatusString(enStatusItem item, string text);

    #region Pipette

    /// <summary>
    /// Delegates for the pipette and liquid-handler dialog methods, which are called from the
    /// controller's threads.
    /// </summary>
    private delegate void DelegateConstructPipet(InfoPlate plate, ExperimentSettings settings, bool useLiquidHandler);

    private delegate void DelegateDestructPipet();

    private delegate void DelegateShowPipet(int currentDoseIndex, List<int> availableWells);

    private delegate void DelegateShowLiquidHandler(IPipetControl pipetControl, string title);

    #endregion Pipette

    #region RecorderErrorDisplay

    private delegate void DelegateShowRecorderErrorDialog(string errorMsg);

    private delegate void DelegateCloseRecorderErrorDialog();

    #endregion RecorderErrorDisplay

    #region PlateTypeId

    private delegate void DelegateShowUnidentifiedPlateDialog(bool powerDown);

    #endregion PlateTypeId

    private delegate void DelegateEnableSettings(bool enable);

    private delegate void ErrorPopupDelegate(string message);

    private delegate void DelegateShowUpdateAvailable(string newVersion);
  }
}
