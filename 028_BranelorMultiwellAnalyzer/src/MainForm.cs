/*
 * Builds the main analyzer window and keeps its two Syncfusion docking layouts, one per
 * application mode (Cardio or Neuro), in step with that mode. The constructor first repairs the
 * user settings file if needed, makes sure the per-user data folder exists, clears saved layouts
 * on first run and picks the mode, and only then builds the form, the `Control` object and the
 * docking hosts. Switching modes saves the current data layout, tears down the docked panels and
 * the `Control`, then rebuilds both for the new mode. The data layout is written to an XML file
 * named after the current mode, so the mode must not change before `SaveDockState` has run. The
 * form also opens the manual, checks for updates, and gives other threads entry points that
 * marshal onto the UI thread.
 */
using Branelor.Multiwell.Settings;
using Branelor.MultiwellAnalyzer.Dialogs;
using Branelor.MultiwellAnalyzer.Properties;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.AnalyzerNodes;
using Branelor.Multiwell.GUI.Utils;
using Branelor.WebUpdate;
using Branelor.WebUpdate.Dialog;
using Microsoft.Win32;
using Syncfusion.Runtime.Serialization;
using Syncfusion.Windows.Forms.Tools;

namespace Branelor.MultiwellAnalyzer
{
    public partial class MainForm : Form
    {
        #region Members

        /// <summary>
        /// Built anew by `InitializeControl` on each mode switch; its panels and displays are what
        /// the two docking managers host.
        /// </summary>
        private Control control;
        /// <summary>
        /// Docking host for the data displays, placed in the right panel of the split container;
        /// its layout is the only one saved and restored.
        /// </summary>
        private FormsTools.DockableUserControl dockData;
        /// <summary>
        /// Docking host for the experiment view and the analysis and file panels, placed in the
        /// left panel; its layout is rebuilt from code each time and is never saved.
        /// </summary>
        private FormsTools.DockableUserControl dockControl;

        #endregion

        #region Properties

        /// <summary>
        /// Holds the current mode; it also names the dock-state file, so it must still hold the old
        /// mode whenever `SaveDockState` runs during a switch.
        /// </summary>
        public MultiwellSettings.enApplication Application { get; private set; }

        #endregion

        #region Constructors

        public MainForm()
        {
            // The settings file is checked first, because every later step reads or writes
            // `Settings.Default`.
            this.CheckUserSettingsConfig();
            this.CheckAppDataPath();
            this.CheckFirstRun();
            this.GetApplication();

            // An undefined mode means the selection dialog returned no choice, so the form is
            // never built.
            if (this.Application != MultiwellSettings.enApplication.Undefined)
            {
                // Saving here stores the `FirstRun` flag and the mode that `GetApplication` chose,
                // since neither helper saves a mode picked in the dialog.
                Settings.Default.Save();
                this.WindowState = FormWindowState.Maximized;
                this.InitializeComponent();
                this.InitializeControl();
                this.InitializeDocking();
            }
            else
            {
                // `InitializeComponent` never runs on this path, so the designer's `Load` and
                // `FormClosing` handlers are not attached; only this handler runs, and the form
                // closes without touching `control` or the docking fields.
                this.Load += (s, e) => this.Close();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Must run before `InitializeDocking`, which docks the panels and displays created here;
        /// the `Dock` values set here decide how each one fills its dock pane.
        /// </summary>
        private void InitializeControl()
        {
            this.control = new Control(this);
            this.control.PanelFileControls.Dock = DockStyle.Top;
            this.control.PanelAnalysisGraph.Dock = DockStyle.Top;
            this.control.StatisticsNode.DoseResponseDisplay.Dock = DockStyle.Fill;
            this.control.SegmentDisplayNode.SegmentDisplay.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Asks for a mode only while the stored setting is "Undefined", then maps the stored
        /// string to the enum. For example, a stored "Neuro" skips the dialog and sets
        /// `Application` to Neuro, while a fresh install shows the dialog and stores the user's
        /// pick.
        /// </summary>
        private void GetApplication()
        {
            if (Settings.Default.Application == "Undefined")
            {
                CardioNeuroSelectionDlg dlg = new CardioNeuroSelectionDlg();
                dlg.ShowDialog();

                // The dialog's pick is written only to the string setting, and the checks below
                // turn it into the enum; an Undefined pick is assigned directly so the constructor
                // can see it.
                switch (dlg.Application)
                {
                        case MultiwellSettings.enApplication.Cardio:
                            Settings.Default.Application = "Cardio";
                            break;
                        case MultiwellSettings.enApplication.Neuro:
                            Settings.Default.Application = "Neuro";
                            break;
                        case MultiwellSettings.enApplication.Undefined:
                            this.Application = dlg.Application;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(); ;
                }
            }

            if (Settings.Default.Application == "Cardio")
            {
                this.Application = MultiwellSettings.enApplication.Cardio;
            }
            else if (Settings.Default.Application == "Neuro")
            {
                this.Application = MultiwellSettings.enApplication.Neuro;
            }
        }

        /// <summary>
        /// Opening the per-user configuration makes a malformed user settings file fail here,
        /// before `Settings.Default` is used anywhere else.
        /// </summary>
        private void CheckUserSettingsConfig()
        {
            try
            {
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException e)
            {
                // The exception carries the path of the file that failed to parse, so exactly that
                // file can be deleted.
                string file = e.Filename;

                if (MessageBox.Show("Your user settings file has become corrupted, possibly due to a crash or improper exiting of the Multiwell-Analyzer.\n\n" + "Reset settings to default?", "Corrupt user settings",
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    File.Delete(file);
                    // Reloading after the delete makes `Settings.Default` fall back to its default
                    // values; answering No ends the process at once.
                    Settings.Default.Reload();
                }
                else
                    Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Creates the per-user folder, one level at a time, under the roaming application data
        /// folder, where the dock-state files are read and written.
        /// </summary>
        private void CheckAppDataPath()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            path += "\\Example Instruments";

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            path += "\\Multiwell";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// On the first run, any dock-state file left from an earlier install is deleted for both
        /// modes, so the first layout comes from the code in `InitializeDocking`. The flag is
        /// cleared and saved, so this happens once per settings file.
        /// </summary>
        private void CheckFirstRun()
        {
            if (Settings.Default.FirstRun)
            {
                Settings.Default.FirstRun = false;

                string cardioPath = this.GetDockStatePath(MultiwellSettings.enApplication.Cardio);
                if (File.Exists(cardioPath))
                    File.Delete(cardioPath);
                string neuroPath = this.GetDockStatePath(MultiwellSettings.enApplication.Neuro);
                if (File.Exists(neuroPath))
                    File.Delete(neuroPath);

                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Builds both docking hosts and docks the current `control`'s views into them, then
        /// applies any saved data layout. The order matters: the segment display must be docked
        /// before the min/max display and the raw data explorer, because both are tabbed onto it.
        /// </summary>
        private void InitializeDocking()
        {
            #region Data Docking Manager

            this.dockData = new FormsTools.DockableUserControl
                                {
                                    Dock = DockStyle.Fill,
                                };
            // Both managers get the same caption styling: blue active captions with white text,
            // gray inactive captions with black text.
            this.dockData.DockingManager.VisualStyle = Syncfusion.Windows.Forms.VisualStyle.Default;
            this.dockData.DockingManager.ActiveCaptionBackground = new Syncfusion.Drawing.BrushInfo(Colors.ControlIconBlue);
            this.dockData.DockingManager.ActiveCaptionFont = new Font("Segoe UI", 10f, FontStyle.Bold);
            this.dockData.DockingManager.ActiveCaptionForeGround = Color.White;
            this.dockData.DockingManager.InActiveCaptionBackground = new Syncfusion.Drawing.BrushInfo(Colors.DisabledGray);
            this.dockData.DockingManager.InActiveCaptionFont = new Font("Segoe UI", 10f, FontStyle.Bold);
            this.dockData.DockingManager.InActiveCaptionForeGround = Color.Black;
            // Automatic persistence is turned off, because the layout is saved and loaded
            // explicitly, per mode, by `SaveDockState` and `LoadDockState`.
            this.dockData.DockingManager.PersistState = false;
            //
            // Dose Response Display
            //
            this.dockData.DockingManager.SetEnableDocking(this.control.StatisticsNode.DoseResponseDisplay, true);
            this.dockData.DockingManager.SetDockLabel(this.control.StatisticsNode.DoseResponseDisplay, this.control.StatisticsNode.Name);
            this.dockData.DockingManager.SetCloseButtonVisibility(this.control.StatisticsNode.DoseResponseDisplay, false);
            // The requested width is a quarter of the host's width at this moment; for a host 800
            // pixels wide that gives 200.
            this.dockData.DockingManager.DockControl(this.control.StatisticsNode.DoseResponseDisplay, this.dockData, DockingStyle.Left, this.dockData.Width / 4);
            //
            // Segment Display
            //
            this.dockData.DockingManager.SetEnableDocking(this.control.SegmentDisplayNode.SegmentDisplay, true);
            this.dockData.DockingManager.SetDockLabel(this.control.SegmentDisplayNode.SegmentDisplay, this.control.SegmentDisplayNode.Name);
            this.dockData.DockingManager.SetCloseButtonVisibility(this.control.SegmentDisplayNode.SegmentDisplay, false);
            this.dockData.DockingManager.DockControl(this.control.SegmentDisplayNode.SegmentDisplay, this.dockData, DockingStyle.Left, this.dockData.Width / 4);
            //
            // MinMax Display
            //
            if (this.Application == MultiwellSettings.enApplication.Cardio)
            {
                this.dockData.DockingManager.SetEnableDocking(this.control.MinMaxDisplayNode.SegmentDisplay, true);
                this.dockData.DockingManager.SetDockLabel(this.control.MinMaxDisplayNode.SegmentDisplay, this.control.MinMaxDisplayNode.Name);
                this.dockData.DockingManager.SetCloseButtonVisibility(this.control.MinMaxDisplayNode.SegmentDisplay, false);
                // Tabbed onto the segment display rather than onto the host, so it shares that
                // pane as a tab; its width argument is passed as well.
                this.dockData.DockingManager.DockControl(this.control.MinMaxDisplayNode.SegmentDisplay, this.control.SegmentDisplayNode.SegmentDisplay, DockingStyle.Tabbed, this.dockData.Width / 4);
            }
            //
            // Raw Data Explorer
            //
            this.dockData.DockingManager.SetEnableDocking(this.control.RawDataNode.RawDataExplorer, true);
            this.dockData.DockingManager.SetDockLabel(this.control.RawDataNode.RawDataExplorer, this.control.RawDataNode.Name);
            this.dockData.DockingManager.SetCloseButtonVisibility(this.control.RawDataNode.RawDataExplorer, false);
            this.dockData.DockingManager.DockControl(this.control.RawDataNode.RawDataExplorer, this.control.SegmentDisplayNode.SegmentDisplay, DockingStyle.Tabbed, this.dockData.Width / 4);

            // Adding the host to the right panel puts the data displays beside the left-side
            // control panels.
            this.splitContainerDock.Panel2.Controls.Add(this.dockData);
            #endregion

            #region Grid Docking Manager

            this.dockControl = new FormsTools.DockableUserControl
                                   {
                                       Dock = DockStyle.Fill,
                                   };
            this.dockControl.DockingManager.VisualStyle = Syncfusion.Windows.Forms.VisualStyle.Default;
            this.dockControl.DockingManager.ActiveCaptionBackground = new Syncfusion.Drawing.BrushInfo(Colors.ControlIconBlue);
            this.dockControl.DockingManager.ActiveCaptionFont = new Font("Segoe UI", 10f, FontStyle.Bold);
            this.dockControl.DockingManager.ActiveCaptionForeGround = Color.White;
            this.dockControl.DockingManager.InActiveCaptionBackground = new Syncfusion.Drawing.BrushInfo(Colors.DisabledGray);
            this.dockControl.DockingManager.InActiveCaptionFont = new Font("Segoe UI", 10f, FontStyle.Bold);
            this.dockControl.DockingManager.InActiveCaptionForeGround = Color.Black;
            this.dockControl.DockingManager.PersistState = false;
            //
            // Experiment View
            //
            this.dockControl.DockingManager.SetEnableDocking(this.control.ExperimentView, true);
            this.dockControl.DockingManager.SetDockLabel(this.control.ExperimentView, "Experiment View");
            this.dockControl.DockingManager.SetCloseButtonVisibility(this.control.ExperimentView, false);
            // The heights come from the host's current height: an eighth for the experiment view
            // and the file panel, a fifth for the analysis panel; at 480 pixels that is 60 and 96.
            this.dockControl.DockingManager.DockControl(this.control.ExperimentView, this.dockControl, DockingStyle.Top, this.dockControl.Height / 8);
            //
            // Panel Analysis Graph
            //
            this.dockControl.DockingManager.SetEnableDocking(this.control.PanelAnalysisGraph, true);
            this.dockControl.DockingManager.SetDockLabel(this.control.PanelAnalysisGraph, "Analysis Control");
            this.dockControl.DockingManager.SetCloseButtonVisibility(this.control.PanelAnalysisGraph, false);
            this.dockControl.DockingManager.DockControl(this.control.PanelAnalysisGraph, this.dockControl, DockingStyle.Top, this.dockControl.Height / 5);
            //
            // Panel File Control
            //
            this.dockControl.DockingManager.SetEnableDocking(this.control.PanelFileControls, true);
            this.dockControl.DockingManager.SetDockLabel(this.control.PanelFileControls, "File Control");
            this.dockControl.DockingManager.SetCloseButtonVisibility(this.control.PanelFileControls, false);
            this.dockControl.DockingManager.DockControl(this.control.PanelFileControls, this.dockControl, DockingStyle.Top, this.dockControl.Height / 8);

            this.splitContainerDock.Panel1.Controls.Add(this.dockControl);
            #endregion

            // The saved layout is applied after all panels are docked, so it can rearrange them.
            // The split container is shown again afterwards, because `FinishDocking` hides it
            // during a mode switch.
            this.LoadDockState();
            this.splitContainerDock.Visible = true;
        }

        /// <summary>
        /// Builds the same folder and mode-based name as the save and load methods, then adds
        /// ".xml"; for Cardio the name ends in "AnalyzerDockStateCardio.xml".
        /// </summary>
        private string GetDockStatePath(MultiwellSettings.enApplication application)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                   "\\Example Instruments\\Multiwell\\AnalyzerDockState" + application.ToString() +
                   ".xml";
        }

        /// <summary>
        /// Only the data host's layout is written, under a name keyed by the current `Application`;
        /// `PersistNow` flushes it to the file at once.
        /// </summary>
        private void SaveDockState()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            path += "\\Example Instruments\\Multiwell\\AnalyzerDockState";
            path += this.Application.ToString();
            //
            // Data Control
            //
            AppStateSerializer serializer = new AppStateSerializer(SerializeMode.XMLFile, path);
            this.dockData.DockingManager.SaveDockState(serializer);
            serializer.PersistNow();
        }

        /// <summary>
        /// Reads the layout saved under the current mode's name into the data host.
        /// </summary>
        private void LoadDockState()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            path += "\\Example Instruments\\Multiwell\\AnalyzerDockState";
            path += this.Application.ToString();
            //
            // Data Control
            //
            AppStateSerializer serializer = new AppStateSerializer(SerializeMode.XMLFile, path);
            this.dockData.DockingManager.LoadDockState(serializer);
        }

        /// <summary>
        /// Saves the layout before `control.Finish` runs, while the docked displays still exist.
        /// </summary>
        private void OnMainFormClosing(object sender, FormClosingEventArgs e)
        {
            this.SaveDockState();
            this.control.Finish();
        }

        private void OnToolStripMenuItemExitClick(object sender, EventArgs e)
        {
            this.Close();
        }

        private void OnToolStripMenuItemAboutClick(object sender, EventArgs e)
        {
            // The static `IsShowing` flag keeps to one About window at a time; the dialog is
            // opened modeless.
            if (!AboutDlg.IsShowing)
                new AboutDlg().Show();
        }

        private void OnToolStripMenuItemExportResultsClick(object sender, EventArgs e)
        {
            this.control.ExportResults();
        }

        private void OnToolStripMenuItemHelpClick(object sender, EventArgs e)
        {
            var onlineManual = "http://www.example-instruments.example/sites/example-instruments.example/files/documents/manuals/Multiwell-MEA-System_Manual.pdf";
            // This lookup runs outside the try block, so an exception thrown by it is not caught
            // by this handler.
            string browserPath = GetDefaultBrowserPath();
            try
            {
                Process.Start(browserPath, "\"" + onlineManual + "\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error opening online manual!" + Environment.NewLine + Environment.NewLine + ex.Message, "Error showing help", MessageBoxButtons.OK);
                string localManual = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "/Manual/Multiwell-MEA-System_Manual.pdf";
                if (File.Exists(localManual))
                {
                    try
                    {
                        Process.Start(GetDefaultBrowserPath(), "\"file:///" + localManual + "\"");
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Error opening local manual!", "Error showing help", MessageBoxButtons.OK);
                    }
                }
                else
                {
                    MessageBox.Show("Help file at location " + localManual + " not found!", "Error showing help", MessageBoxButtons.OK);
                }
            }

        }

        /// <summary>
        /// Finds the browser executable from the registry. It first reads the generic HTTP open
        /// command, then prefers the program set in the user's URL association, and falls back to
        /// the first value when that association or its command key is missing or cannot be parsed.
        /// </summary>
        private static string GetDefaultBrowserPath()
        {
            var browserPath = "";
            const string ieName = "HTTP\\shell\\open\\command";
            using (var key = Registry.ClassesRoot.OpenSubKey(ieName, false))
            {
                // The command's default value starts with a quoted path, so the second part of a
                // split on quotes is that path; for example, `"C:\b\b.exe" -- "%1"` yields
                // `C:\b\b.exe`.
                browserPath = key.GetValue(null, null).ToString().Split('"')[1];
            }

            const string urlAssociation = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
            using (var userChoiceKey = Registry.CurrentUser.OpenSubKey(urlAssociation))
            {
                if (userChoiceKey == null)
                    return browserPath;
                // The ProgId points to a class key whose shell open command holds the user's
                // chosen browser.
                var progId = userChoiceKey.GetValue("Progid").ToString() + @"\shell\open\command";
                using (var progIdCommandKey = Registry.ClassesRoot.OpenSubKey(progId))
                {
                    if (progIdCommandKey == null)
                        return browserPath;
                    try
                    {
                        // The command is lowercased and its quotes are removed; anything after the
                        // last ".exe" is cut off. For example, `"C:\P\B.exe" --single-argument %1`
                        // becomes `c:\p\b.exe`.
                        progId = progIdCommandKey.GetValue(null).ToString().ToLower().Replace("\"", "");
                        if (!progId.EndsWith(".exe"))
                            progId = progId.Substring(0, progId.LastIndexOf(".exe", System.StringComparison.Ordinal) + 4);

                        return progId;
                    }
                    catch
                    {
                        return browserPath;
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user change the mode at run time. Cancelling (Undefined) changes nothing.
        /// Choosing the current mode only saves the setting, and choosing the other mode rebuilds
        /// the whole UI.
        /// </summary>
        private void OnToolStripMenuItemSelectApplicationClick(object sender, EventArgs e)
        {
            CardioNeuroSelectionDlg dlg = new CardioNeuroSelectionDlg();
            dlg.ShowDialog();

            switch (dlg.Application)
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
                    throw new ArgumentOutOfRangeException(); ;
            }

            if (dlg.Application != MultiwellSettings.enApplication.Undefined)
            {
                if (dlg.Application != this.Application)
                {
                    // Must run before `Application` changes, so the layout is stored under the old
                    // mode's name.
                    this.SaveDockState();
                    this.Application = dlg.Application;
                    // Locks the docking updates and disposes the old panels; `FinishDocking`
                    // unlocks them after the new `control` exists, so the steps must stay in this
                    // order.
                    this.FinishControl();
                    this.InitializeControl();
                    this.FinishDocking();
                    this.InitializeDocking();
                }

                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Runs the same teardown and rebuild as a menu switch, but always, even when `app` is the
        /// current mode, and then has the new `control` look for a file passed on the command line.
        /// </summary>
        public void SwitchApplicationAndCheckCommandLine(MultiwellSettings.enApplication app)
        {
            this.SaveDockState();
            this.Application = app;
            this.FinishControl();
            this.InitializeControl();
            this.FinishDocking();
            this.InitializeDocking();
            control.CheckLoadFileFromCommandLine();
        }

        /// <summary>
        /// Locks both managers against redraw, disables docking for each hosted control and
        /// disposes it, then finishes the old `control`. The locks stay on until `FinishDocking`
        /// removes the hosts.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private void FinishControl()
        {
            this.dockControl.DockingManager.LockHostFormUpdate();
            this.dockData.DockingManager.LockHostFormUpdate();
            this.dockControl.DockingManager.LockDockPanelsUpdate();
            this.dockData.DockingManager.LockDockPanelsUpdate();

            foreach (System.Windows.Forms.Control control in this.dockControl.DockingManager.ControlsArray)
            {
                this.dockControl.DockingManager.SetEnableDocking(control, false);
                control.Dispose();
            }

            foreach (System.Windows.Forms.Control control in this.dockData.DockingManager.ControlsArray)
            {
                this.dockData.DockingManager.SetEnableDocking(control, false);
                control.Dispose();
            }

            this.control.Finish();
        }

        /// <summary>
        /// Hides the split container and removes both hosts. The unlock calls here act on the
        /// managers that `FinishControl` locked, because `InitializeDocking` has not yet replaced
        /// the hosts.
        /// </summary>
        private void FinishDocking()
        {
            this.splitContainerDock.Visible = false;
            this.splitContainerDock.Panel1.Controls.Remove(this.dockControl);
            this.splitContainerDock.Panel2.Controls.Remove(this.dockData);

            this.dockControl.DockingManager.UnlockHostFormUpdate();
            this.dockData.DockingManager.UnlockHostFormUpdate();
            this.dockControl.DockingManager.UnlockDockPanelsUpdate();
            this.dockData.DockingManager.UnlockDockPanelsUpdate();
        }

        private delegate void DelegateEnableControls(bool enable);

        /// <summary>
        /// Can be called from any thread; off the UI thread it queues itself with `BeginInvoke` and
        /// returns at once. It only toggles Export Results, which the designer starts disabled.
        /// </summary>
        public void EnableControls(bool enable)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateEnableControls(this.EnableControls), enable);
                return;
            }

            this.toolStripMenuItemExportResults.Enabled = enable;
        }

        /// <summary>
        /// The update check is started but not awaited, so loading continues; errors inside it are
        /// caught and written to the console.
        /// </summary>
        private void OnMainFormLoad(object sender, EventArgs e)
        {
            this.control.CheckLoadFileFromCommandLine();
            this.CheckForUpdate();
        }

        private delegate void DelegateSetTaskbarProgress(int value);

        /// <summary>
        /// The value is shown against a maximum of 100; any value of 100 or more is sent as 0, so
        /// 42 shows at 42 percent while 100 shows as 0.
        /// </summary>
        public void SetTaskbarProgress(int value)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetTaskbarProgress(this.SetTaskbarProgress), value);
                return;
            }

            TaskbarProgress.SetValue(this.Handle, value < 100 ? value : 0, 100.0);
        }

        private delegate void DelegateSetTaskbarState(TaskbarProgress.enTaskbarStates state);

        /// <summary>
        /// Marshals to the UI thread like the other public setters, then sets the taskbar button's
        /// progress state through the window handle.
        /// </summary>
        public void SetTaskbarState(TaskbarProgress.enTaskbarStates state)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetTaskbarState(this.SetTaskbarState), state);
                return;
            }

            TaskbarProgress.SetState(this.Handle, state);
        }

        /// <summary>
        /// Manual check: passes `true` for the last constructor argument and shows the update
        /// dialog itself; any error is reported in a message box.
        /// </summary>
        private void OnToolStripMenuItemCheckForUpdatesClick(object sender, EventArgs e)
        {
            try
            {
                var update = new WebUpdate.WebUpdate(new WebUpdateSettings(SoftwareName.enSoftwareName.MultiwellAnalyzer), this.GetVersionString(), true);
                update.EvtDownloadFinished += this.OnDownloadUpdateFinished;
                update.ShowDialogAndCheck();
            }
            catch (Exception exc)
            {
                MessageBox.Show($"Error checking for update!\r\n\r\n{exc.Message}", "Error checking for update", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Background check at startup, using `false` for the same argument. A critical update
        /// forces the update dialog, and the application exits if that dialog returns false. A
        /// suggested update shows the dialog without that consequence. Any newer version, whatever
        /// its level, also gets the balloon and the menu change.
        /// </summary>
        private async Task CheckForUpdate()
        {
            try
            {
                var settings = new WebUpdateSettings(SoftwareName.enSoftwareName.MultiwellAnalyzer);
                var update = new WebUpdate.WebUpdate(settings, this.GetVersionString(), false);
                UpdateInfo result = await update.CheckForUpdate();

                if (result.HasNewerVersion())
                {
                    VersionInfo.enUpdateLevel updateLevel = result.GetHighestUpdateLevel();
                    if (updateLevel == VersionInfo.enUpdateLevel.Critical)
                    {
                        MessageBox.Show("A critical update was found for Multiwell-Analyzer! Please download and install the update.", "Critical Software Update",
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        update.EvtDownloadFinished += this.OnDownloadUpdateFinished;
                        if (!update.ShowDialogWithCheckResult(result, true))
                            this.ForceShutdown();
                    }
                    else if (updateLevel == VersionInfo.enUpdateLevel.Suggested)
                    {
                        update.EvtDownloadFinished += this.OnDownloadUpdateFinished;
                        update.ShowDialogWithCheckResult(result, true);
                    }

                    this.ShowUpdateAvailable(result.NewestVersion.Version.ToString());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error checking for update! " + ex.Message);
            }
        }

        private void ForceShutdown()
        {
            System.Windows.Forms.Application.Exit();
        }

        private delegate void DelegateShowUpdateAvailable(string newVersion);

        /// <summary>
        /// Marshals to the UI thread, shows a 10-second info balloon over the menu strip at offset
        /// (115, 15), and renames the update menu item to "Download Update..." with a download
        /// icon.
        /// </summary>
        private void ShowUpdateAvailable(string newVersion)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateShowUpdateAvailable(this.ShowUpdateAvailable), newVersion);
                return;
            }

            var fuckingHackSWDontKillMe = new ToolTip() { ToolTipIcon = ToolTipIcon.Info, IsBalloon = true, ToolTipTitle = "Software Update Available" };
            fuckingHackSWDontKillMe.Show(string.Empty, this.menuStrip, 0);
            fuckingHackSWDontKillMe.Show($"An update to version {newVersion} is available.", this.menuStrip, new Point(115, 15), 10000);

            this.toolStripMenuItemCheckForUpdate.Text = "Download Update...";
            this.toolStripMenuItemCheckForUpdate.Image = Resources.DownArrow;
        }

        /// <summary>
        /// Runs only when the downloaded file exists and the user agrees. It assumes the sender is
        /// the update dialog, detaches this handler, closes the dialog, starts the downloaded file
        /// with no visible window and closes the form, which also saves the layout.
        /// </summary>
        private void OnDownloadUpdateFinished(object sender, FileDownloadFinishedEventArgs e)
        {
            if (File.Exists(e.FileName) && MessageBox.Show("Close Software and install update?", "Update Available", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                var updateCheckDialog = (IUpdateCheckDialog)sender;
                updateCheckDialog.EvtFileDownloadFinished -= this.OnDownloadUpdateFinished;
                updateCheckDialog.Close();
                Process.Start(new ProcessStartInfo() { FileName = e.FileName, WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true });
                this.Close();
            }
        }

        private string GetVersionString()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        #endregion
    }
}
