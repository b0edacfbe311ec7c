using Multiwell.License;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

using Branelor.Multiwell.Remote.IPC;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

using Branelor.Multiwell.ScreenControls;
using Branelor.Multiwell.ScreenControls.ViewModels;
using Branelor.MultiwellScreen.Dialogs;
using Branelor.MultiwellScreen.Utilities;
using Branelor.Multiwell.GUI.SettingsDialogs;

using Branelor.Multiwell.Remote.Opentrons;
using GalmeNex;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Pipet;
using Branelor.Multiwell.Pipet.ProtocolGeneration.Templates;
using Branelor.Multiwell.Simulator;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.GUI.PipetWizard;
using VelvaVia;

namespace Branelor.MultiwellScreen
{
    /// <summary>
    /// Start-up process Incub8-Screen, after a new program instance is about to start.
    /// </summary>
    class StartupControl
    {
        /// <summary>
        /// Starts a new program instance
        /// </summary>
        /// <param name="programInstanceHandler">object to notify that the program instance is started</param>
        /// <returns>instance informations</returns>
        public StartupInfo Start(ProgramInstanceHandler programInstanceHandler)
        {
            StartupInfo info = new StartupInfo();
            CheckUserSettingsConfig();
            CheckAppDataPath();
            CheckFirstRun();
            CheckExperimentDefinition(info);
            CheckCanStart(info, programInstanceHandler);
            WriteDefaultExperiment(info);
            return info;
        }

        /// <summary>
        /// Checks whether the user settings configuration file can be accessed. If not, ask the user to reset the settings.
        /// </summary>
        private void CheckUserSettingsConfig()
        {
            try
            {
                // Opening the per-user configuration fails with ConfigurationErrorsException when
                // the user.config file cannot be parsed.
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException e)
            {
                string fileName = e.Filename;
                if (MessageBox.Show("Your user settings file has become corrupted, possibly due to a crash or improper exiting of " + Application.ProductName + ".\n\n"
                                  + "Reset settings to default?",
                                    "Corrupt user settings", 
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    // Deleting the damaged file and reloading makes the settings fall back to
                    // their defaults.
                    File.Delete(fileName);
                    Properties.Settings.Default.Reload();
                }
                else
                {
                    // Kill ends the process at once, so nothing later in start-up runs on
                    // unreadable settings.
                    Process.GetCurrentProcess().Kill();
                }
            }
        }

        /// <summary>
        /// Checks whether the app data path exists. If not, create it.
        /// </summary>
        private void CheckAppDataPath()
        {
            String appDataPath = DefinedPaths.RoamingFolder();

            if (!Directory.Exists(appDataPath))
                Directory.CreateDirectory(appDataPath);
        }

        /// <summary>
        /// Checks whether this is the first run of the program. 
        /// Deletes stored dock states.
        /// </summary>
        private void CheckFirstRun()
        {
            // Runs once per settings file; a reset settings file counts as a first run again.
            if (Properties.Settings.Default.FirstRun)
            {
                Properties.Settings.Default.FirstRun = false;
                DeleteDockState(GetDataDockStatePath(MultiwellSettings.enApplication.Neuro, true));
                DeleteDockState(GetDataDockStatePath(MultiwellSettings.enApplication.Neuro, false));
                DeleteDockState(GetControlDockStatePath(MultiwellSettings.enApplication.Neuro, true));
                DeleteDockState(GetControlDockStatePath(MultiwellSettings.enApplication.Neuro, false));
                DeleteDockState(GetDataDockStatePath(MultiwellSettings.enApplication.Cardio, true));
                DeleteDockState(GetDataDockStatePath(MultiwellSettings.enApplication.Cardio, false));
                DeleteDockState(GetControlDockStatePath(MultiwellSettings.enApplication.Cardio, true));
                DeleteDockState(GetControlDockStatePath(MultiwellSettings.enApplication.Cardio, false));
                // Save is needed so FirstRun stays false at the next start.
                Properties.Settings.Default.Save();
            }

            // Check license. Activation is important due to volume models of pipetting device.
            LicenseHelper licenseHelper = new LicenseHelper("Incub8", Application.ProductVersion);
            LicenseResult setting = licenseHelper.ValidateLicense();
            if (!setting.HasValidLicense)
            {
                if (setting.Expiration != null)
                {
                    // The expiry notice is shown only for a past date; the registration dialog
                    // opens in any case without a valid license.
                    if (setting.Expiration < DateTime.Now)
                    {
                        MessageBox.Show($"The license expired on {setting.Expiration.ToString()}.\r\n" +
                                        "The program must be re-registered.",
                                        "License expired",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Information);
                    }
                }
                LicenseRegistrationDlg dlg = new LicenseRegistrationDlg(licenseHelper);    // check license remote
                DialogResult result = dlg.ShowDialog();
                if (result != DialogResult.OK)
                {
                    // The exception carries a freshly validated result, and whether the user
                    // cancelled or aborted instead of failing.
                    throw new LicenseException(licenseHelper.ValidateLicense(), result==DialogResult.Cancel || result==DialogResult.Abort);
                }
                else
                {
                    licenseHelper.StoreLicense();
                }
            }
            // store license if it's Incub8 but it's not licensed
            else if (licenseHelper.IsFallBackLicense)
            {
                // A fallback license is valid, but is stored so it is kept for the next start.
                licenseHelper.StoreLicense();
            }
        }

        /// <summary>
        /// Deletes a dock state specified by its file path name.
        /// </summary>
        /// <param name="fileName">file path name</param>
        private void DeleteDockState(string fileName)
        {
            if (File.Exists(fileName))
                File.Delete(fileName);
        }

        /// <summary>
        /// Returns the file path name of a dock state.
        /// </summary>
        /// <param name="application">application the dock state belongs to</param>
        /// <param name="replayer">replayer is running or not</param>
        /// <returns>file path name</returns>
        private string GetDataDockStatePath(MultiwellSettings.enApplication application, bool replayer)
        {
            // The folder path is joined by plain concatenation, so it must end with a path
            // separator; e.g. replayer and PharmaScreen give
            // "ReplayerDataDockStatePharmaScreen.xml".
            string filePath = DefinedPaths.RoamingFolder();
            if (replayer)
                filePath += "Replayer";
            filePath += "DataDockState";
            filePath += application.ToString();
            filePath += ".xml";
            return filePath;
        }

        /// <summary>
        /// Returns the file path name of a dock state.
        /// </summary>
        /// <param name="application">application the dock state belongs to</param>
        /// <param name="replayer">replayer is running or not</param>
        /// <returns>file path name</returns>
        private string GetControlDockStatePath(MultiwellSettings.enApplication application, bool replayer)
        {
            string filePath = DefinedPaths.RoamingFolder();
            if (replayer)
                filePath += "Replayer";
            filePath += "ControlDockState";
            filePath += application.ToString();
            filePath += ".xml";
            return filePath;
        }

        /// <summary>
        /// Reads file with default experiment definition if existing and sets the properties in the startup info accordingly.
        /// </summary>
        /// <param name="info">startup info</param>
        private void CheckExperimentDefinition(StartupInfo info)
        {
            info.Experiment = ReadDefaultExperimentDefinition();
        }

        /// <summary>
        /// Returns the default experiment definition loaded from file if existing or null
        /// </summary>
        /// <returns>default experment definition</returns>
		private static ExperimentDefinitionSettings ReadDefaultExperimentDefinition()
        {
            string filePath = DefinedPaths.RoamingFolder();
            filePath += "Experiment.xml";
            // No file means no stored experiment; null then sends start-up to the start dialog.
            if (File.Exists(filePath))
            {
                ExperimentDefinitionSettings definition = new ExperimentDefinitionSettings();
                definition.ReadFromFile(filePath);
                return definition;
            }
            return null;
        }

        /// <summary>
        /// Checks whether the programis ready to start by observing connections and evtl. ask the user for input.
        /// </summary>
		/// <param name="info">start up info</param>
        /// <param name="programInstanceHandler">object to notify that the program instance is started</param>
        private void CheckCanStart(StartupInfo info, ProgramInstanceHandler programInstanceHandler)
        {
            // The shared-memory infos let this instance see devices that other running instances
            // already hold.
            DeviceControl deviceControl = MultiwellControl.GetDeviceControl(programInstanceHandler.GetSharedMemoryInfos());
            // With -simulate, the simulated devices are the ones added in the simulator's window.
            // It is shown modally first, so they can be added before the dialogs that need them
            // (under Mono a modal dialog disables every other form), and stays open once closed.
            if (deviceControl.GetVelvaVia() is FakeXpress fakeXpress && deviceControl.GetLiquidHandler() is FakePipetControl fakeRobot)
            {
                HardwareSimulationDlg simulationDlg = new HardwareSimulationDlg(fakeXpress, fakeRobot, Point.Empty);
                simulationDlg.ShowDialog();
                simulationDlg.Show();
            }
            // With no stored experiment, the device control is asked about devices for a pipetting
            // experiment, so liquid handlers count as needed during detection; info.Experiment
            // itself stays null.
            deviceControl.Experiment = info.Experiment ?? new ExperimentDefinitionSettings() { Pipetting = ExperimentDefinitionSettings.enPipetting.Robot };

            DeviceControl.DeviceStates state = deviceControl.GetState();
            bool anyAvailableMea = state.MultiwellMeaHeadstages.IsAvailable;
            // An incubator headstage counts only if at least one available unit is enabled; an MEA
            // headstage counts as soon as any is available.
            bool anyAvailableIncubator = state.MultiwellSysavikHeadstages.IsAvailable && state.MultiwellSysavikHeadstages.Available.Any(i => i.Enabled);
            bool anyAvailableMultiwellHeadstage = anyAvailableMea || anyAvailableIncubator;

            if (info.Experiment != null)
            {
                info.Experiment.LedStimulationAvailable = state.LedStimulators.IsAvailable;
                info.Experiment.LiquidHandlerAvailable = state.LiquidHandlers.IsAvailable;
            }
            info.VelvaVia = deviceControl.GetVelvaVia();
            info.PipetController = deviceControl.GetLiquidHandler();

            // Without a stored experiment or without any usable headstage there is nothing to
            // start directly, so the user chooses through the start dialog instead.
            if (info.Experiment == null || !anyAvailableMultiwellHeadstage)
            {
                ShowStartupDialog(info, deviceControl);
                return;
            }
            if (info.Experiment.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot)
            {
                if (state.MultiwellSysavikHeadstages.IsNeeded || state.MultiwellMeaHeadstages.IsNeeded)
                {
                    //State does not include RobotAddress.RobotName
                    if (!state.LiquidHandlers.IsAvailable || state.LiquidHandlers.Available.Count > 1)
                    {
                        using (ExperimentDeviceSelectionDlg dlg = new ExperimentDeviceSelectionDlg())
                        {
                            dlg.Initialize(deviceControl);
                            // Cancelling the selection ends start-up; info.Quit is set and the
                            // device control stays connected.
                            if (dlg.ShowDialog() != DialogResult.OK)
                            {
                                info.Quit = true;
                                return;
                            }
                            info.RobotAddress = dlg.ViewModel.SelectedLiquidHandler;
                            // The selection dialog may have changed the experiment on the device
                            // control, so it is copied back along with the matching liquid
                            // handler.
                            info.Experiment = deviceControl.Experiment;
                            info.PipetController = deviceControl.GetLiquidHandler();
                        }
                    }
                    // The pipetting path is taken only once a robot with a non-empty address is
                    // known; otherwise execution falls through to plain headstage selection.
                    if (!string.IsNullOrEmpty(info.RobotAddress?.Address))
                    {
                        StartMeaXpressExperiment(info, deviceControl, deviceControl.GetState());
                        return;    // Will start the pipet wizard, not the measurement screen
                    }
                }
            }
            // A headstage is picked automatically only when exactly one enabled headstage exists;
            // with more, MultiwellSerial stays null and is chosen later.
            if (state.TotalEnabledHeadstageCount() == 1 && state.MultiwellMeaHeadstages.IsNeeded)
            {
                // When there is not exactly one MEA headstage, the single enabled one must be an
                // incubator; First would throw if none were enabled.
                info.MultiwellSerial = state.MultiwellMeaHeadstages.Available.Count == 1
                                     ? state.MultiwellMeaHeadstages.Available[0]
                                     : state.MultiwellSysavikHeadstages.Available.First(i => i.Enabled);
                // Tells the other program instances that this headstage is now in use, so they do
                // not offer it too.
                programInstanceHandler.NotifyDeviceEnabledChange(programInstanceHandler.InstanceHandlerInstanceIndex, info.MultiwellSerial, false);
            }
            if (state.LedStimulators.Available.Count == 1 && state.LedStimulators.IsNeeded)
            {
                info.LedSerial = state.LedStimulators.Available[0].SerialNumber;
            }
            if (state.LiquidHandlers.Available.Count == 1 && state.LiquidHandlers.IsNeeded)
            {
                info.RobotAddress = state.LiquidHandlers.Available[0];
            }
            // The state is read again because the choices above may have changed which devices are
            // connected.
            state = deviceControl.GetState();
            info.Experiment.LedStimulationAvailable = state.LedStimulators.IsAvailable;
            info.Experiment.LiquidHandlerAvailable  = state.LiquidHandlers.IsAvailable;
            // The connections are released so the measurement screen can open the devices itself.
            deviceControl.Disconnect();
        }

        /// <summary>
        /// Displays app start dialog, where one can start a new analysis or in case of meaXpress OptiDriver, a new experiment.
        /// </summary>
        /// <param name="info">startup info</param>
        /// <param name="deviceControl"></param>
        private static void ShowStartupDialog(StartupInfo info, DeviceControl deviceControl)
        {
            using (StartupDlg dlg = new StartupDlg())
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.Initialize(deviceControl);
                dlg.ShowDialog();

                // The state is read after the dialog closes, since the user may have connected or
                // enabled devices meanwhile.
                DeviceControl.DeviceStates state = deviceControl.GetState();
                info.VelvaVia = deviceControl.GetVelvaVia();
                info.PipetController = deviceControl.GetLiquidHandler();
                switch (dlg.Task)
                {
                    // ReSharper disable once RedundantCaseLabel
                    case StartupDlg.enTask.Default:
                        break;
                    case StartupDlg.enTask.Quit:
                        // Quit and Files dispose the device control; the experiment paths only
                        // disconnect it, and Default leaves it as it is.
                        deviceControl.Dispose();
                        info.Quit = true;
                        break;
                    case StartupDlg.enTask.MultiwellExperiment:
                        StartMultiwellExperiment(info, deviceControl, state);
                        break;
                    case StartupDlg.enTask.MeaXpressExperiment:
                        StartMeaXpressExperiment(info, deviceControl, state);
                        break;
                    case StartupDlg.enTask.StandaloneLed:
                        StartStandaloneLed(info, deviceControl, state);
                        break;
                    case StartupDlg.enTask.StandalonePipet:
                        StartStandalonePipet(info, deviceControl, state);
                        break;
                    case StartupDlg.enTask.Files:
                        StartFileSelection(info, deviceControl);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Shows file selection dialog and checks whether the user has selected a data file.
        /// </summary>
        /// <param name="info">start up info</param>
        /// <param name="deviceControl">device control to perform actions</param>
        private static void StartFileSelection(StartupInfo info, DeviceControl deviceControl)
        {
            // Only stored results are opened, so no device connection is kept.
            deviceControl.Dispose();
            using (FileSelectionDlg dlg = new FileSelectionDlg())
            {
                dlg.EvtOpenAnalyzer += new EventHandler(OnOpenAnalyzer);
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // The handler is detached on both outcomes so the dialog holds no reference to
                    // it after closing.
                    dlg.EvtOpenAnalyzer -= new EventHandler(OnOpenAnalyzer);
                    // StartReplayer also stops WriteDefaultExperiment from overwriting the stored
                    // experiment with the one read from the results.
                    info.StartReplayer = true;
                    info.ReplayerFile = dlg.SelectedSettingsFile;
                    info.Experiment = dlg.SelectedExperiment;
                }
                else
                {
                    dlg.EvtOpenAnalyzer -= new EventHandler(OnOpenAnalyzer);
                    info.Quit = true;
                }
            }
        }

        /// <summary>
        /// Starts the meaXpress Analyzer.
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">event arguments</param>
        private static void OnOpenAnalyzer(object sender, EventArgs e)
        {
            FileSelectionDlg dlg = sender as FileSelectionDlg;
            if (null != dlg)
            {
                ProcessStartInfo pi = new ProcessStartInfo();
                // UseShellExecute opens the results file with whatever program Windows associates
                // with it.
                pi.FileName = dlg.SelectedResultsFile;
                pi.UseShellExecute = true;
                Process proc = new Process { StartInfo = pi, EnableRaisingEvents = true };
                proc.Start();
            }
        }

        /// <summary>
        /// Starts a standalone pipet dialog
        /// </summary>
        /// <param name="info">start up info</param>
        /// <param name="deviceControl">device control</param>
        /// <param name="deviceStates">current device state</param>
        private static void StartStandalonePipet(StartupInfo info, DeviceControl deviceControl, DeviceControl.DeviceStates deviceStates)
        {
            info.Experiment = info.Experiment ?? new ExperimentDefinitionSettings();
            info.Experiment.Experiment = ExperimentDefinitionSettings.enExperiment.PipetOnly;
            deviceControl.Experiment = info.Experiment;
            // Index 0 throws if no liquid handler is available, so this task needs at least one
            // robot.
            RobotCommunicationInfo connectTarget = deviceStates.LiquidHandlers.Available[0];    // only one available
            if (deviceStates.LiquidHandlers.Available.Count > 1)
            {
                // Let user pick from a list of robots
                using (var dlg = new ExperimentDeviceSelectionDlg())
                {
                    dlg.Initialize(deviceControl);
                    // The selection is read before the result is checked, so RobotAddress is set
                    // even when the user cancels.
                    DialogResult variable = dlg.ShowDialog();
                    connectTarget = dlg.ViewModel.SelectedLiquidHandler;
                    info.RobotAddress = connectTarget;

                    if (variable != DialogResult.OK)
                    {
                        deviceControl.Dispose();
                        info.Quit = true;
                        return;
                    }
                }
            }
            // Must be run in separate thread, otherwise => Deadlock
            Task<PipetWizardViewModel> taskPipetWizard = Task.Run(() => deviceControl.CreateViewModelForPipetWizard(info.Experiment.Experiment, connectTarget, info.MultiwellSerial?.Serial));
            // Wait rethrows any failure from the task wrapped in an AggregateException.
            taskPipetWizard.Wait();
            PipetWizardViewModel pipetWVm = taskPipetWizard.Result;
            // A null view model means no wizard could be built; start-up still ends with Quit.
            if (pipetWVm != null)
            {
                using (PipetWizardControl dlg = new PipetWizardControl(pipetWVm, ProtocolKeywords.GetKeywords()))
                {
                    dlg.ShowDialog();
                }
            }
            deviceControl.Dispose();
            // Standalone tools run entirely inside start-up, so the main program never starts
            // afterwards.
            info.Quit = true;
        }

        /// <summary>
        /// Starts a standalone led stimulation dialog
        /// </summary>
        /// <param name="info">start up info</param>
        /// <param name="deviceControl">device control</param>
        /// <param name="deviceStates">current device state</param>
        private static void StartStandaloneLed(StartupInfo info, DeviceControl deviceControl, DeviceControl.DeviceStates deviceStates)
        {
            info.Experiment = info.Experiment ?? new ExperimentDefinitionSettings();
            info.Experiment.Experiment = ExperimentDefinitionSettings.enExperiment.LedOnly;
            info.Experiment.Stimulation = ExperimentDefinitionSettings.enStimulation.LED;

            deviceControl.Experiment = info.Experiment;
            if (deviceStates.LedStimulators.Available.Count > 1)
            {
                // Let user pick from a list of LED stimulators
                using (var dlg = new ExperimentDeviceSelectionDlg())
                {
                    dlg.Initialize(deviceControl);
                    // The dialog result is ignored; if nothing is chosen, LedSerial stays null and
                    // the view model gets null.
                    dlg.ShowDialog();
                    info.LedSerial = dlg.ViewModel.SelectedLedStimulator?.SerialNumber;
                }
            }
            else
            {
                // Single LED selected by default
                info.LedSerial = deviceStates.LedStimulators.Available[0].SerialNumber;
            }
            LedOnlyViewModel ledVm = new LedOnlyViewModel(deviceControl, info.LedSerial);
            ledVm.Initialize();
            using (LedStimulatorConfigDlg ledDlg = new LedStimulatorConfigDlg(ledVm.Settings,
                new List<Compound>(),
                ledVm.InfoStimulator, true))
            {
                // The handler is kept in a variable so the same delegate can be detached once the
                // dialog closes.
                EventHandler disconnectHandler = (s,ev) => ledDlg.ShowDisconnect();

                // Enable GUI controls:
                ledDlg.EnableControls(true);
                // Auto-sync controls are turned off because in standalone mode no recording runs
                // alongside the stimulator.
                ledDlg.EnableAutoSyncControls(false);
                // Wire up events to handle stimulator interaction:
                ledDlg.EvtDownloadStimulusClicked += (s,ev) => ledVm.DownloadStimulus();
                ledDlg.EvtDownloadStimulusStart += (s,ev)   => ledVm.Start();
                ledDlg.EvtDownloadStimulusStop  += (s,ev)   => ledVm.Stop();
                ledVm.EvtDisconnect += disconnectHandler;
                ledDlg.ShowDialog();
                // Detaching before Finish means a disconnect raised while shutting down does not
                // reach the closed dialog.
                ledVm.EvtDisconnect -= disconnectHandler;
            }
            ledVm.Finish();
            deviceControl.Dispose();
            info.Quit = true;
        }

        /// <summary>
        /// Starts a MeaXpress experiment really located in the pipet dialog
        /// </summary>
        /// <param name="info">start up info</param>
        /// <param name="deviceControl">device control</param>
        /// <param name="deviceStates">current device state</param>
        private static void StartMeaXpressExperiment(StartupInfo info, DeviceControl deviceControl, DeviceControl.DeviceStates deviceStates)
        {
            // Application is Undefined whenever the experiment is null, so an experiment without
            // an application is also asked for again.
            if (info.Experiment == null || info.Application == MultiwellSettings.enApplication.Undefined)
            {
                info.Experiment = new ExperimentDefinitionSettings
                {
                    Experiment = ExperimentDefinitionSettings.enExperiment.CompoundTesting,
                    Pipetting = ExperimentDefinitionSettings.enPipetting.Robot,
                    Stimulation = ExperimentDefinitionSettings.enStimulation.None
                };
                // Enum.Parse throws if the stored setting names no member of enApplication.
                info.Experiment.Application = (MultiwellSettings.enApplication)Enum.Parse(typeof(MultiwellSettings.enApplication), Properties.Settings.Default.Application);

                using (ExperimentSelectionDlg dlg = new ExperimentSelectionDlg())
                {
                    dlg.Initialize(info.Experiment, deviceStates.LedStimulators.IsAvailable, deviceStates.LiquidHandlers.IsAvailable);
                    dlg.ShowDialog();
                    // Closing the selection dialog any way other than OK ends start-up.
                    if (dlg.DialogResult == DialogResult.OK)
                    {
                        info.Experiment = dlg.SelectedExperiment;
                        info.Experiment.Application = dlg.SelectedApplication;
                    }
                    else
                    {
                        info.Quit = true;
                        return;
                    }
                }
            }

            // This path always pipettes, whatever the chosen experiment said.
            info.Experiment.Pipetting = ExperimentDefinitionSettings.enPipetting.Robot;
            deviceControl.Experiment = info.Experiment;

            // One MEA headstage is taken automatically only if it is the sole headstage of any
            // kind.
            if (deviceStates.TotalAvailableHeadstageCount == 1 &&
                deviceStates.MultiwellMeaHeadstages.IsAvailable)
            {
                info.MultiwellSerial = deviceStates.MultiwellMeaHeadstages.Available[0];
            }
            if (deviceStates.LiquidHandlers.Available.Count == 1 &&
                deviceStates.LiquidHandlers.IsAvailable)
            {
                info.RobotAddress = deviceStates.LiquidHandlers.Available[0];
            }
            if (deviceStates.LedStimulators.Available.Count == 1 &&
                deviceStates.LedStimulators.IsAvailable)
            {
                info.LedSerial = deviceStates.LedStimulators.Available[0].SerialNumber;
            }
            // If any device kind has more than one candidate, one dialog lets the user pick all of
            // them; a null pick keeps the automatic choice.
            if (deviceStates.TotalAvailableHeadstageCount > 1
             || deviceStates.LiquidHandlers.Available.Count > 1
             || deviceStates.LedStimulators.Available.Count > 1)
            {
                using (ExperimentDeviceSelectionDlg dlg = new ExperimentDeviceSelectionDlg())
                {
                    dlg.Initialize(deviceControl);
                    dlg.ShowDialog();
                    if (dlg.ViewModel.SelectedHeadstage != null)
                    {
                        info.MultiwellSerial = dlg.ViewModel.SelectedHeadstage;
                    }
                    if (dlg.ViewModel.SelectedLiquidHandler != null)
                    {
                        info.RobotAddress = dlg.ViewModel.SelectedLiquidHandler;
                    }
                    if (dlg.ViewModel.SelectedLedStimulator != null)
                    {
                        info.LedSerial = dlg.ViewModel.SelectedLedStimulator.SerialNumber;
                    }
                }
            }

            // Ensure that a value is always filled in, otherwise we reach a null pointer exception in PipeSetupControl.SetDefaultSecondLiquid
            if(info.RobotAddress==null)
            {
                // Throws when no liquid handler is available at all, so this path needs at least
                // one robot.
                RobotCommunicationInfo device = deviceStates.LiquidHandlers.Available[0];
                info.RobotAddress = device;
            }

            deviceStates = deviceControl.GetState();
            info.Experiment.LedStimulationAvailable = deviceStates.LedStimulators.IsAvailable;
            info.Experiment.LiquidHandlerAvailable  = deviceStates.LiquidHandlers.IsAvailable;
            deviceControl.Disconnect();
        }

        /// <summary>
        /// Starts a multiwell experiment in the meaXpress app like cell survival
        /// </summary>
        /// <param name="info">start up info</param>
        /// <param name="deviceControl">device control</param>
        /// <param name="deviceStates">current device state</param>
        private static void StartMultiwellExperiment(StartupInfo info, DeviceControl deviceControl, DeviceControl.DeviceStates deviceStates)
        {
            if (info.Experiment == null)
            {
                using (ExperimentSelectionDlg expDlg = new ExperimentSelectionDlg())
                {
                    // info.Experiment is always null here, so the dialog starts without a preset
                    // experiment.
                    expDlg.Initialize(info.Experiment, deviceStates.LedStimulators.IsAvailable, deviceStates.LiquidHandlers.IsAvailable);
                    expDlg.ShowDialog();
                    if (expDlg.DialogResult == DialogResult.OK)
                    {
                        info.Experiment = expDlg.SelectedExperiment;
                        info.Experiment.Application = expDlg.SelectedApplication;
                        // The device control learns the experiment only when it was chosen here; a
                        // stored experiment is not passed on.
                        deviceControl.Experiment = info.Experiment;
                    }
                    else
                    {
                        info.Quit = true;
                        return;
                    }
                }
            }

            // This path never pipettes, even if the stored experiment did.
            info.Experiment.Pipetting = ExperimentDefinitionSettings.enPipetting.Manual;
            if (deviceStates.TotalAvailableHeadstageCount == 1)
            {
                // With one headstage in total, an incubator is preferred over an MEA headstage.
                if (deviceStates.MultiwellSysavikHeadstages.IsAvailable)
                {
                    info.MultiwellSerial = deviceStates.MultiwellSysavikHeadstages.Available[0];
                }
                else
                {
                    if (deviceStates.MultiwellMeaHeadstages.IsAvailable)
                    {
                        info.MultiwellSerial = deviceStates.MultiwellMeaHeadstages.Available[0];
                    }
                }
            }
            deviceStates = deviceControl.GetState();
            info.Experiment.LedStimulationAvailable = deviceStates.LedStimulators.IsAvailable;
            info.Experiment.LiquidHandlerAvailable  = deviceStates.LiquidHandlers.IsAvailable;
            deviceControl.Disconnect();
        }

        /// <summary>
        /// Writes the experiment definition to file in order to be loaded on next start up.
        /// </summary>
        /// <param name="info">start up info</param>
        private void WriteDefaultExperiment(StartupInfo info)
        {
            // The experiment is stored only when the main screen will really start for a known
            // application; quitting, replaying or Undefined leave the earlier file untouched.
            if (!info.Quit && !info.StartReplayer && info.Experiment != null && info.Experiment.Application != MultiwellSettings.enApplication.Undefined)
            {
                info.Experiment.WriteToDefaultExperimentFile();
            }
        }

        /// <summary>
        /// Information describing a new instance of a program.
        /// </summary>
        public class StartupInfo
        {
            /// <summary>
            /// Defines which application is running (MeaXpress Screener or incub8 Screener)
            /// </summary>
            public MultiwellSettings.enApplication Application => Experiment?.Application ?? MultiwellSettings.enApplication.Undefined;

            /// <summary>
            /// Gets/sets experiment definition
            /// </summary>
            public ExperimentDefinitionSettings Experiment { get; set; }

            /// <summary>
            /// Gets/sets meaXpress multiwell headstage (serial number)
            /// </summary>
            public InfoHeadstage MultiwellSerial { get; set; }

            /// <summary>
            /// Gets/sets meaXpress led stimulator (serial number)
            /// </summary>
            public string LedSerial { get; set; }

            /// <summary>
            /// Gets/sets the ip address of a selected Opentrons robot
            /// </summary>
            public RobotCommunicationInfo RobotAddress {get;set;}

            /// <summary>
            /// Gets/sets whether to quit the program.
            /// </summary>
            public bool Quit { get; set; }

            /// <summary>
            /// Gets/sets whether to start the file browser.
            /// </summary>
            public bool StartReplayer { get; set; }

            /// <summary>
            /// Gets/sets the file path name of the result file to start.
            /// </summary>
            public string ReplayerFile { get; set; }

            /// <summary>
            /// Gets/sets pipetting settings
            /// </summary>
            public PipetAutomationSettings PipetSettings { get; set; }

            /// <summary>
            /// Gets/sets VelvaVia.
            /// </summary>
            public IVelvaVia VelvaVia { get; set; }

            /// <summary>
            /// Gets/sets the pipetting instrument.
            /// </summary>
            public IPipetControl PipetController { get; set; }
        }
    }
}
