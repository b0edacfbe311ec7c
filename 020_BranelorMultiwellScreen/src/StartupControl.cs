/*
 * Runs the program's startup sequence before the main window opens and returns a StartupInfo that
 * says what to launch and with which devices, or that the program should quit. Start first repairs
 * or creates per-user state: the settings file, the roaming folder and, on a first run, the stored
 * dock layouts. It then loads the last saved experiment, probes the connected hardware and either
 * picks devices itself or shows dialogs until a task is chosen. Each path fills the shared
 * StartupInfo and then disconnects or disposes the DeviceControl. Finally, the experiment is saved
 * for the next start when a normal session follows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using Branelor.MultiwellScreen.Dialogs;

using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Pipet;
using Branelor.Multiwell.Pipet.ProtocolGeneration;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.ScreenControls;
using GalmeNex;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Remote.IPC;

namespace Branelor.MultiwellScreen
{
    internal class StartupControl
    {
        /// <summary>
        /// Result of Start. It is filled step by step by the check and Start* methods, and all of
        /// them write into the same instance.
        /// </summary>
        public class StartupInfo
        {
            /// <summary>
            /// Derived rather than stored, so it follows whatever Experiment currently holds. When
            /// there is no experiment it reads MultiwellOnly, which StartMeaXpressExperiment and
            /// WriteDefaultExperiment both test for.
            /// </summary>
            public MultiwellSettings.enApplication Application => Experiment?.Application ?? MultiwellSettings.enApplication.MultiwellOnly;
            public ExperimentDefinitionSettings Experiment { get; set; }
            public InfoHeadstage MultiwellSerial { get; set; }
            public string LedSerial { get; set; }
            public RobotCommunicationInfo RobotAddress { get; set; }
            /// <summary>
            /// Set by any path that ends the session, including a cancelled dialog or a finished
            /// standalone tool; it also stops WriteDefaultExperiment from saving.
            /// </summary>
            public bool Quit { get; set; } = false;
            /// <summary>
            /// Set only by the file selection path, together with ReplayerFile and Experiment.
            /// </summary>
            public bool StartReplayer { get; set; } = false;
            public string ReplayerFile { get; set; }
            public Multiwell.Settings.Pipetting.PipetAutomationSettings PipetSettings { get; set; } = null;
            public Xpress.IVelvaVia VelvaVia { get; set; }
            public IPipetControl PipetController { get; set; }
        }


        //--------------------------------------------------------------------------------------------------
        public StartupInfo Start(ProgramInstanceHandler programInstanceHandler)
        {
            // The same instance travels through every step below, and each step may overwrite
            // fields an earlier one set.
            var info = new StartupInfo();

            // Runs first because the later steps read and save Properties.Settings, which cannot
            // be used while the user.config file is corrupt.
            CheckUserSettingsConfig();
            // The roaming folder must exist before dock state paths are built and before
            // Experiment.xml is looked up there.
            CheckAppDataPath();
            CheckFirstRun();

            // Must come before CheckCanStart, which treats a null experiment as the signal to show
            // the startup dialog.
            CheckExperimentDefinition(info);
            CheckCanStart(info, programInstanceHandler);
            
            // Runs last so it saves the experiment as the user's choices left it.
            WriteDefaultExperiment(info);

            return info;
        }


        //--------------------------------------------------------------------------------------------------
        private void CheckUserSettingsConfig()
        {
            try
            {
                // Opening the per-user configuration forces the file to be parsed, so a corrupt
                // file surfaces here as ConfigurationErrorsException, whose Filename names the
                // damaged file.
                System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch(System.Configuration.ConfigurationErrorsException ex)
            {
                // There is a bug in .net that may lead to damaged user.config files. This leads to the application not being able to start.
                // Attempt to catch that and offer the user a way to restart with a default configuration.
                var filename = ex.Filename;

                // The user chooses Yes to reset the settings or No to end the program.
                if (MessageBox.Show("Your user settings file has become corrupted, possibly due to a crash or improper exiting of Multiwell-Screen.\n\nReset settings to default?", "Corrupt user settings", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    // Delete the corrupt file.
                    File.Delete(filename);
                    // Reloads the settings after the file is deleted so that the in-memory values
                    // fall back to their defaults.
                    MultiwellScreen.Properties.Settings.Default.Reload();
                }
                else
                {
                    // Kill ends the process at once, so nothing after this line runs when the user
                    // declines the reset.
                    Process.GetCurrentProcess().Kill();
                }
            }
        }


        //--------------------------------------------------------------------------------------------------
        private void CheckAppDataPath()
        {
            var roamingFolder = DefinedPaths.RoamingFolder();
            if (!Directory.Exists(roamingFolder))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(roamingFolder);
            }
        }


        //--------------------------------------------------------------------------------------------------
        private void CheckFirstRun()
        {
            // FirstRun is cleared and saved in one pass, so the stored layouts are deleted only
            // once per user settings file, or again after a reset to defaults.
            if (MultiwellScreen.Properties.Settings.Default.FirstRun)
            {
                MultiwellScreen.Properties.Settings.Default.FirstRun = false;
                // Covers every combination of the two applications, data or control dock, and
                // replayer or normal view, which makes eight files in all.
                DeleteDockState(GetDataDockStatePath(MultiwellSettings.enApplication.ESMultiwell, true));
                DeleteDockState(GetDataDockStatePath(MultiwellSettings.enApplication.ESMultiwell, false));
                DeleteDockState(GetControlDockStatePath(MultiwellSettings.enApplication.ESMultiwell, true));
                DeleteDockState(GetControlDockStatePath(MultiwellSettings.enApplication.ESMultiwell, false));
                DeleteDockState(GetDataDockStatePath(MultiwellSettings.enApplication.ESIllumination, true));
                DeleteDockState(GetDataDockStatePath(MultiwellSettings.enApplication.ESIllumination, false));
                DeleteDockState(GetControlDockStatePath(MultiwellSettings.enApplication.ESIllumination, true));
                DeleteDockState(GetControlDockStatePath(MultiwellSettings.enApplication.ESIllumination, false));
                MultiwellScreen.Properties.Settings.Default.Save();
            }
        }


        //--------------------------------------------------------------------------------------------------
        private void DeleteDockState(string fileName)
        {
            // A missing file is skipped, so the cleanup runs without error on a machine that never
            // stored a layout.
            if(File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }


        //--------------------------------------------------------------------------------------------------
        private string GetDataDockStatePath(MultiwellSettings.enApplication application, bool replayer)
        {
            var rootPath = DefinedPaths.RoamingFolder();

            // The name is appended straight onto the root with no separator inserted, so
            // RoamingFolder is expected to end with one. Example: replayer true with
            // ESIllumination gives root + "ReplayerDataDockStateESIllumination.xml".
            var fileName = rootPath;
            if (replayer)
            {
                fileName += "Replayer";
            }
            fileName += "DataDockState";
            fileName += application.ToString();
            fileName += ".xml";
            return fileName;
        }


        //--------------------------------------------------------------------------------------------------
        private string GetControlDockStatePath(MultiwellSettings.enApplication application, bool replayer)
        {
            var rootPath = DefinedPaths.RoamingFolder();

            var fileName = rootPath;
            if (replayer)
            {
                fileName += "Replayer";
            }
            // Same scheme as GetDataDockStatePath with "ControlDockState" in place of
            // "DataDockState", for example root + "ControlDockStateESMultiwell.xml".
            fileName += "ControlDockState";
            fileName += application.ToString();
            fileName += ".xml";
            return fileName;
        }


        //--------------------------------------------------------------------------------------------------
        private void CheckExperimentDefinition(StartupInfo info)
        {
            // Leaves Experiment null when no Experiment.xml exists, which sends CheckCanStart into
            // the startup dialog.
            info.Experiment = ReadDefaultExperimentDefinition();
        }


        //--------------------------------------------------------------------------------------------------
        private static ExperimentDefinitionSettings ReadDefaultExperimentDefinition()
        {
            var rootPath = DefinedPaths.RoamingFolder();
            // This is the same file that WriteDefaultExperiment saves at the end of a normal
            // start, so the last session's experiment is restored here.
            var experimentFile = rootPath + "Experiment.xml";

            if (File.Exists(experimentFile))
            {
                var experiment = new ExperimentDefinitionSettings();
                experiment.ReadFromFile(experimentFile);
                return experiment;
            }
            else
            {
                return null;
            }
        }


        //--------------------------------------------------------------------------------------------------
        /// <summary>
        /// Checks if we have senses a valid state and can go ahead hassle-free.
        /// If not, we show the startup dialog to set things straight.
        /// </summary>
        private void CheckCanStart(StartupInfo info, ProgramInstanceHandler programInstanceHandler)
        {
            // Launch the hardware set-up so that we can determine if a starup dialog needs to be shown.
            DeviceControl deviceControl = MultiwellControl.GetDeviceControl(programInstanceHandler.GetSharedMemoryInfos());
            // DeviceControl is given an experiment before GetState is called. When none was saved,
            // a default one with Falcon pipetting is used for probing only; info.Experiment stays
            // null.
            deviceControl.Experiment = info.Experiment ?? new ExperimentDefinitionSettings() { Pipetting = ExperimentDefinitionSettings.enPipetting.Falcon };
            var deviceStates = deviceControl.GetState();
            // True when any MEA headstage is available, or when Sysavik headstages are available
            // and at least one of them is enabled. Without either, the saved experiment cannot run
            // directly.
            var databank_applicable = deviceStates.MultiwellMeaHeadstages.IsAvailable || (deviceStates.MultiwellSysavikHeadstages.IsAvailable && deviceStates.MultiwellSysavikHeadstages.Available.Any(i => i.Enabled));
            // The availability flags can only be written onto an experiment that exists; the null
            // case is handled by the startup dialog below.
            if (info.Experiment != null)
            {
                info.Experiment.LedStimulationAvailable = deviceStates.LedStimulators.IsAvailable;
                info.Experiment.LiquidHandlerAvailable = deviceStates.LiquidHandlers.IsAvailable;
            }
            // Taken before branching so that every path leaves these set; ShowStartupDialog
            // refreshes them after its dialog closes.
            info.VelvaVia = deviceControl.GetVelvaVia();
            info.PipetController = deviceControl.GetLiquidHandler();

            // Returns right after the dialog because the code below dereferences info.Experiment,
            // and because ShowStartupDialog and the Start* methods handle their own disconnect or
            // dispose.
            if(info.Experiment == null || !databank_applicable)
            {
                ShowStartupDialog(info, deviceControl);
                return;
            }

            // The liquid-handler path is taken only for Falcon pipetting when a headstage of
            // either kind is needed.
            if (info.Experiment.Pipetting == ExperimentDefinitionSettings.enPipetting.Falcon && (deviceStates.MultiwellSysavikHeadstages.IsNeeded || deviceStates.MultiwellMeaHeadstages.IsNeeded))
            {
                // A single available handler skips the dialog. In that case RobotAddress is still
                // null at the check below, so control falls through, and RobotAddress is set from
                // the only handler further down.
                if (!deviceStates.LiquidHandlers.IsAvailable || deviceStates.LiquidHandlers.Available.Count > 1)
                {
                    // Ask the user which liquid handler to use.
                    using (var dlg = new ExperimentDeviceSelectionDlg())
                    {
                        dlg.Initialize(deviceControl);
                        if (dlg.ShowDialog() != DialogResult.OK)
                        {
                            info.Quit = true;
                            return;
                        }

                        // The dialog was initialized with deviceControl, so the experiment and
                        // liquid handler are read back from it in case the user's choice changed
                        // them.
                        info.RobotAddress = dlg.ViewModel.SelectedLiquidHandler;
                        info.Experiment = deviceControl.Experiment;
                        info.PipetController = deviceControl.GetLiquidHandler();
                    }
                }
                // Reached with an address only after the user picked a handler in the dialog
                // above.
                if (!String.IsNullOrEmpty(info.RobotAddress?.Address))
                {
                    // Launch MEA MW experiment
                    // in this configuration, always a device is available, otherwise we would have to show the startup dlg.
                    StartMeaXpressExperiment(info, deviceControl, deviceControl.GetState());
                    return;
                }
            }

            // Auto-selection happens only when exactly one headstage of any kind is available and
            // MEA headstages are needed. Otherwise MultiwellSerial stays null.
            if (deviceStates.TotalAvailableHeadstageCount == 1 && deviceStates.MultiwellMeaHeadstages.IsNeeded)
            {
                // Prefers the single MEA headstage; otherwise it takes the first enabled Sysavik
                // headstage.
                info.MultiwellSerial = deviceStates.MultiwellMeaHeadstages.Available.Count == 1 ? deviceStates.MultiwellMeaHeadstages.Available[0] : deviceStates.MultiwellSysavikHeadstages.Available.First(i=>i.Enabled);
                // Reports the chosen headstage to the program instance handler under this
                // instance's index.
                programInstanceHandler.NotifyDeviceEnabledChange(programInstanceHandler.InstanceHandlerInstanceIndex, info.MultiwellSerial, false);
            }

            // As with headstages, an LED stimulator or liquid handler is filled in only when
            // exactly one is available and the experiment needs it. With zero or several, the
            // field stays null.
            if(deviceStates.LedStimulators.Available.Count == 1 && deviceStates.LedStimulators.IsNeeded)
            {
                info.LedSerial = deviceStates.LedStimulators.Available[0].SerialNumber;
            }
            if (deviceStates.LiquidHandlers.Available.Count == 1 && deviceStates.LiquidHandlers.IsNeeded)
            {
                info.RobotAddress = deviceStates.LiquidHandlers.Available[0];
            }
            // State is read again so the saved availability flags match the hardware as last seen.
            // Disconnect then releases the devices. The Start* experiment methods end the same
            // way.
            deviceStates = deviceControl.GetState();
            info.Experiment.LedStimulationAvailable = deviceStates.LedStimulators.IsAvailable;
            info.Experiment.LiquidHandlerAvailable = deviceStates.LiquidHandlers.IsAvailable;
            deviceControl.Disconnect();
        }


        //--------------------------------------------------------------------------------------------------
        /// <summary>
        /// Show the startup dialog to choose an experiment or some other task.
        /// </summary>
        private static void ShowStartupDialog(StartupInfo info, DeviceControl deviceControl)
        {
            // The dialog's own result is not checked; the user's choice is read from dlg.Task.
            using (var dlg = new StartupDlg())
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.Initialize(deviceControl);
                dlg.ShowDialog();

                // Read after the dialog closes, since the dialog was given deviceControl and may
                // have connected or selected devices.
                var deviceStates = deviceControl.GetState();
                info.VelvaVia = deviceControl.GetVelvaVia();
                info.PipetController = deviceControl.GetLiquidHandler();

                // Any other Task value leaves info as it is, so Quit stays false.
                switch (dlg.Task)
                {
                    case StartupDlg.enTask.Quit:
                        deviceControl.Dispose();
                        info.Quit = true;
                        break;

                    case StartupDlg.enTask.MultiwellExperiment:
                        StartMultiwellExperiment(info, deviceControl, deviceStates);
                        break;

                    case StartupDlg.enTask.MeaXpressExperiment:
                        StartMeaXpressExperiment(info, deviceControl, deviceStates);
                        break;

                    case StartupDlg.enTask.StandaloneLed:
                        StartStandaloneLed(info, deviceControl, deviceStates);
                        break;

                    case StartupDlg.enTask.StandalonePipet:
                        StartStandalonePipet(info, deviceControl, deviceStates);
                        break;

                    case StartupDlg.enTask.Files:
                        StartFileSelection(info, deviceControl);
                        break;
                }
            }
        }


        //--------------------------------------------------------------------------------------------------
        private static void StartFileSelection(StartupInfo info, DeviceControl deviceControl)
        {
            // Disposed first because the replayer path uses no hardware from this DeviceControl.
            deviceControl.Dispose();

            using (var dlg = new FileSelectionDlg())
            {
                // Lets the dialog open a results file without closing itself. The handler is
                // detached in both branches before the dialog is disposed.
                dlg.EvtOpenAnalyzer += OnOpenAnalyzer;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    dlg.EvtOpenAnalyzer -= OnOpenAnalyzer;
                    // Setting StartReplayer also makes WriteDefaultExperiment skip saving, since
                    // this experiment comes from a file rather than from the user's setup.
                    info.StartReplayer = true;
                    info.ReplayerFile = dlg.SelectedSettingsFile;
                    info.Experiment = dlg.SelectedExperiment;
                }
                else
                {
                    dlg.EvtOpenAnalyzer -= OnOpenAnalyzer;
                    info.Quit = true;
                }
            }
        }


        //--------------------------------------------------------------------------------------------------
        private static void OnOpenAnalyzer(object sender, EventArgs e)
        {
            // Ignores events that do not come from a FileSelectionDlg, and does nothing when no
            // results file is selected.
            if (!(sender is FileSelectionDlg dlg))
                return;

            if (String.IsNullOrEmpty(dlg.SelectedResultsFile))
                return;

            // Open with the associated application
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = dlg.SelectedResultsFile,
                UseShellExecute = true,
            };

            var process = new Process()
            {
                StartInfo = startInfo,
                EnableRaisingEvents = true
            };

            // The process is started and not tracked further; startup continues without waiting
            // for it.
            process.Start();
        }


        //--------------------------------------------------------------------------------------------------
        private static void StartStandalonePipet(StartupInfo info, DeviceControl deviceControl, DeviceControl.DeviceStates deviceStates)
        {
            // Keeps a saved experiment's other settings but always switches its type to
            // CultivationSystem.
            info.Experiment = info.Experiment ?? new ExperimentDefinitionSettings();
            info.Experiment.Experiment = ExperimentDefinitionSettings.enExperiment.CultivationSystem;
            deviceControl.Experiment = info.Experiment;

            // Defaults to the first listed handler, so at least one liquid handler is expected to
            // be available here.
            RobotCommunicationInfo liquidDevice = deviceStates.LiquidHandlers.Available[0];
            PipetWizardViewModel pipetWizard;
            if (deviceStates.LiquidHandlers.Available.Count > 1)
            {
                using (var dlg = new ExperimentDeviceSelectionDlg())
                {
                    dlg.Initialize(deviceControl);
                    var dlgResult = dlg.ShowDialog();

                    // Save this value in info so it can be easily restored on a later startup
                    liquidDevice = dlg.ViewModel.SelectedLiquidHandler;
                    info.RobotAddress = liquidDevice;

                    if (dlgResult != DialogResult.OK)
                    {
                        deviceControl.Dispose();
                        info.Quit = true;
                        return;
                    }
                }
            }
            // Show the pipet control
            var pipetWizardTask = Task.Run(() => deviceControl.CreateViewModelForPipetWizard(info.Experiment.Experiment, liquidDevice, null, null));
            pipetWizardTask.Wait();
            pipetWizard = pipetWizardTask.Result;
            if(pipetWizard != null)
            {
                using (var dlg = new Multiwell.GUI.PipetWizard.PipetWizardControl(pipetWizard,Templates.ProtocolKeywords.GetKeywords()))
                {
                    dlg.ShowDialog();
                }
            }

            // Once the pipet wizard closes, we are done.
            deviceControl.Dispose();
            // Standalone pipetting never continues into the main program; Quit also stops the
            // experiment from being saved.
            info.Quit = true;
        }


        //--------------------------------------------------------------------------------------------------
        private static void StartStandaloneLed(StartupInfo info, DeviceControl deviceControl, DeviceControl.DeviceStates deviceStates)
        {
            // Reuses a saved experiment if one exists but forces it to LED-only standalone mode
            // without stimulation of other kinds.
            info.Experiment = info.Experiment ?? new ExperimentDefinitionSettings();
            info.Experiment.Experiment = ExperimentDefinitionSettings.enExperiment.LedStandalone;
            info.Experiment.Stimulation = ExperimentDefinitionSettings.enStimulation.LedOnly;
            deviceControl.Experiment = info.Experiment;

            // With more than one stimulator the user picks one. The dialog result is ignored, so a
            // dialog closed without a pick leaves LedSerial null.
            if (deviceStates.LedStimulators.Available.Count > 1)
            {
                using (var dlg = new ExperimentDeviceSelectionDlg())
                {
                    dlg.Initialize(deviceControl);
                    dlg.ShowDialog();

                    // Save this value in info so it can be easily restored on a later startup
                    info.LedSerial = dlg.ViewModel.SelectedLedStimulator?.SerialNumber;
                }
            }
            else
            {
                // With one or fewer stimulators it takes index 0, so at least one stimulator is
                // expected.
                info.LedSerial = deviceStates.LedStimulators.Available[0].SerialNumber;
            }

            var ledVm = new Branelor.Multiwell.ScreenControls.ViewModels.LedOnlyViewModel(deviceControl, info.LedSerial);
            // The view model must be initialized before its Settings and InfoStimulator are handed
            // to the configuration dialog.
            ledVm.Initialize();

            using (var ledDlg = new Multiwell.GUI.SettingsDialogs.LedStimulatorConfigDlg(ledVm.Settings, new System.Collections.Generic.List<Multiwell.Settings.Compound>(), ledVm.InfoStimulator, true))
            {
                // Kept in a variable so that exactly this handler can be removed from ledVm once
                // the dialog closes.
                EventHandler handler = (s, ev) => { ledDlg.ShowDisconnect(); };
                ledDlg.EnableControls(true);
                ledDlg.EnableAutoSyncControls(false);
                // The dialog's download, start and stop buttons are forwarded to the view model,
                // which talks to the stimulator.
                ledDlg.EvtDownloadStimulusClicked += (s, ev) => { ledVm.DownloadStimulus(); };
                ledDlg.EvtDownloadStimulusStart += (s, ev) => { ledVm.Start(); };
                ledDlg.EvtDownloadStimulusStop += (s, ev) => { ledVm.Stop(); };
                ledVm.EvtDisconnect += handler;
                ledDlg.ShowDialog();
                ledVm.EvtDisconnect -= handler;
            }
            // Finish runs after the dialog has closed and before the devices are disposed.
            ledVm.Finish();
            deviceControl.Dispose();
            info.Quit = true;
        }


        //--------------------------------------------------------------------------------------------------
        private static void StartMeaXpressExperiment(StartupInfo info, DeviceControl deviceControl, DeviceControl.DeviceStates deviceStates)
        {
            // A new experiment is built and offered for selection when none exists or when the
            // saved one is MultiwellOnly; any other saved experiment is used as it is.
            if (info.Experiment == null || info.Application == MultiwellSettings.enApplication.MultiwellOnly)
            {
                info.Experiment = new ExperimentDefinitionSettings()
                {
                    Experiment = ExperimentDefinitionSettings.enExperiment.MeaOnly,
                    Stimulation = ExperimentDefinitionSettings.enStimulation.NoStimulation,
                    Pipetting = ExperimentDefinitionSettings.enPipetting.Falcon
                };
                // The application type comes from a string in the user settings. Enum.Parse throws
                // if that string is not a member name of enApplication.
                info.Experiment.Application = (MultiwellSettings.enApplication)Enum.Parse(typeof(MultiwellSettings.enApplication), Properties.Settings.Default.Application);

                using (var dlg = new ExperimentSelectionDlg())
                {
                    dlg.Initialize(info.Experiment, deviceStates.LedStimulators.IsAvailable, deviceStates.LiquidHandlers.IsAvailable);
                    dlg.ShowDialog();
                    // Cancelling the selection sets Quit and returns before any device is chosen.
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

            // make sure the selected experiment uses the liquid handler
            info.Experiment.Pipetting = ExperimentDefinitionSettings.enPipetting.Falcon;

            deviceControl.Experiment = info.Experiment;

            // Auto-selection needs exactly one headstage overall and an available MEA headstage.
            // Otherwise the user picks one, and the dialog's result is not checked.
            if (deviceStates.TotalAvailableHeadstageCount == 1 && deviceStates.MultiwellMeaHeadstages.IsAvailable)
            {
                info.MultiwellSerial = deviceStates.MultiwellMeaHeadstages.Available[0];
            }
            else
            {
                // Ask the user which headstage to use.
                using (var dlg = new ExperimentDeviceSelectionDlg())
                {
                    dlg.Initialize(deviceControl);
                    dlg.ShowDialog();
                    info.MultiwellSerial = dlg.ViewModel.SelectedHeadstage;
                }
            }
            // Uses the first listed liquid handler, so at least one handler is expected to be
            // available on this path.
            var robotInfo = deviceStates.LiquidHandlers.Available[0];
            info.RobotAddress = robotInfo;

            deviceStates = deviceControl.GetState();
            info.Experiment.LedStimulationAvailable = deviceStates.LedStimulators.IsAvailable;
            info.Experiment.LiquidHandlerAvailable = deviceStates.LiquidHandlers.IsAvailable;
            deviceControl.Disconnect();
        }


        //--------------------------------------------------------------------------------------------------
        private static void StartMultiwellExperiment(StartupInfo info, DeviceControl deviceControl, DeviceControl.DeviceStates deviceStates)
        {
            // The selection dialog appears only without a saved experiment, so
            // deviceControl.Experiment is updated only in that case.
            if (info.Experiment == null)
            {
                using (var dlg = new ExperimentSelectionDlg())
                {
                    dlg.Initialize(info.Experiment, deviceStates.LedStimulators.IsAvailable, deviceStates.LiquidHandlers.IsAvailable);
                    dlg.ShowDialog();
                    if (dlg.DialogResult == DialogResult.OK)
                    {
                        info.Experiment = dlg.SelectedExperiment;
                        info.Experiment.Application = dlg.SelectedApplication;
                        deviceControl.Experiment = info.Experiment;
                    }
                    else
                    {
                        info.Quit = true;
                        return;
                    }
                }
            }

            // make sure the selected experiment is only a multiwell experiment
            info.Experiment.Pipetting = ExperimentDefinitionSettings.enPipetting.Off;

            // With exactly one headstage available, a Sysavik headstage is checked before an MEA
            // headstage. With several, MultiwellSerial stays null.
            if (deviceStates.TotalAvailableHeadstageCount == 1)
            {
                if (deviceStates.MultiwellSysavikHeadstages.IsAvailable)
                {
                    info.MultiwellSerial = deviceStates.MultiwellSysavikHeadstages.Available[0];
                }
                else if (deviceStates.MultiwellMeaHeadstages.IsAvailable)
                {
                    info.MultiwellSerial = deviceStates.MultiwellMeaHeadstages.Available[0];
                }
            }

            deviceStates = deviceControl.GetState();
            info.Experiment.LedStimulationAvailable = deviceStates.LedStimulators.IsAvailable;
            info.Experiment.LiquidHandlerAvailable = deviceStates.LiquidHandlers.IsAvailable;
            deviceControl.Disconnect();
        }


        //--------------------------------------------------------------------------------------------------
        private void WriteDefaultExperiment(StartupInfo info)
        {
            // Saves only for a session that continues normally: not quitting, not replaying, and
            // with an experiment present.
            if (!info.Quit && info.StartReplayer != true)
            {
                if (info.Experiment != null)
                {
                    // A MultiwellOnly experiment is not written, so Experiment.xml keeps whatever
                    // was saved earlier.
                    if (info.Experiment.Application != MultiwellSettings.enApplication.MultiwellOnly)
                    {
                        info.Experiment.WriteToDefaultExperimentFile();
                    }
                }
            }
        }
    }
}
