/*
 * Hosts the analyzer's main window. Before any UI is built, the constructor repairs a corrupt user
 * config, makes sure the roaming data folder exists, clears saved dock layouts on first run,
 * validates the license and settles on Cardio or Neuro mode. With a mode set, a Control object is
 * built around the form and its panels are placed in two docking hosts, one on each side of the
 * split container; the data-side layout is restored from a per-mode file. Switching mode saves
 * that layout, disposes every docked panel and the Control, and rebuilds both in the same order.
 * Public setters check InvokeRequired and re-post themselves with BeginInvoke, so they can be
 * called from worker threads.
 */
namespace Branelor.MultiwellAnalyzer {
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Multiwell.AnalyzerNodes;
    using Multiwell.GUI.Utils;
    using Multiwell.Settings;
    using Multiwell.Utilities;
    using global::Multiwell.License;
    using Branelor.WebUpdate;
    using Branelor.WebUpdate.Dialog;
    using Branelor.MultiwellAnalyzer.Dialogs;
    using Branelor.MultiwellAnalyzer.Properties;
    using Utilities;
    using Branelor.FormsTools;
    using Syncfusion.Windows.Forms.Tools;

    public partial class MainForm : Form {
        /// <summary>
        /// Set by GetApplication, by the menu switch and by SwitchApplicationAndCheckCommandLine.
        /// It decides which mode-specific display InitializeDocking docks and which dock-state file
        /// SaveDockState and LoadDockState use.
        /// </summary>
        public MultiwellSettings.enApplication Application { get; private set; }
        /// <summary>
        /// Created by InitializeControl with this form as its argument and replaced on every mode
        /// switch. Its panels are what the two docking hosts arrange, and Finish is called on it
        /// before the form closes or before it is replaced.
        /// </summary>
        private Control control;
        /// <summary>
        /// Data host placed in Panel2. It is the only host whose layout is written by SaveDockState
        /// and read back by LoadDockState.
        /// </summary>
        private DockableUserControl dockData;
        /// <summary>
        /// Control host placed in Panel1. Its layout is rebuilt from the fixed docking calls in
        /// InitializeDocking each time and is never saved.
        /// </summary>
        private DockableUserControl dockControl;

        #region INIT

        /// <summary>
        /// The order matters: the user config must parse before Settings is touched, and
        /// GetApplication may show a dialog before the form's own components exist. A
        /// LicenseException thrown by CheckFirstRun is not caught here, so it leaves the
        /// constructor.
        /// </summary>
        public MainForm() {
            this.CheckUserSettingsConfig();
            this.CheckAppDataPath();
            this.CheckFirstRun();
            this.GetApplication();

            if (this.Application != MultiwellSettings.enApplication.Undefined) {
                // Persists the chosen mode string, together with anything changed above, so the
                // next start skips the selection dialog.
                Settings.Default.Save();
                this.WindowState = FormWindowState.Maximized;
                this.InitializeComponent();
                this.InitializeControl();
                this.InitializeDocking();
            }
            else {
                // InitializeComponent is skipped in this branch, so OnMainFormClosing and
                // OnMainFormLoad are never subscribed and never run with a null control. The close
                // is deferred to Load because a form cannot close before it is shown.
                this.Load += (s, e) => this.Close();
            }
        }

        /// <summary>
        /// Builds a fresh Control bound to this form and sets the dock style of its panels before
        /// they are handed to the docking managers. On a mode switch it runs after FinishControl
        /// has disposed the previous panels.
        /// </summary>
        private void InitializeControl() {
            this.control = new Control(this);
            this.control.PanelFileControls.Dock = DockStyle.Top;
            this.control.PanelAnalysisGraph.Dock = DockStyle.Top;
            this.control.StatisticsNode.DoseResponseDisplay.Dock = DockStyle.Fill;
            this.control.SegmentDisplayNode.SegmentDisplay.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// The dialog appears only when the stored setting is neither "Cardio" nor "Neuro".
        /// Choosing Cardio or Neuro writes the setting and then jumps to the Undefined case, which
        /// copies the dialog's value; any other enum value throws ArgumentOutOfRangeException.
        /// Example: with an unknown stored value, picking Neuro writes "Neuro", so the check below
        /// also yields Neuro.
        /// </summary>
        private void GetApplication() {
            if (Settings.Default.Application != "Cardio" && Settings.Default.Application != "Neuro") {
                CardioNeuroSelectionDlg selDlg = new CardioNeuroSelectionDlg();
                selDlg.ShowDialog();
                switch (selDlg.Application) {
                    default: throw new ArgumentOutOfRangeException();
                    case MultiwellSettings.enApplication.Cardio:
                        Settings.Default.Application = "Cardio";
                        goto case MultiwellSettings.enApplication.Undefined;
                    case MultiwellSettings.enApplication.Neuro:
                        Settings.Default.Application = "Neuro";
                        goto case MultiwellSettings.enApplication.Undefined;
                    case MultiwellSettings.enApplication.Undefined:
                        this.Application = selDlg.Application;
                        break;
                }
            }

            // The mode comes from the stored string, not from the dialog. If the dialog returned
            // Undefined, the setting keeps its other value and Application keeps its default, so
            // the form closes.
            if (Settings.Default.Application == "Cardio") {
                this.Application = MultiwellSettings.enApplication.Cardio;
            }
            else if (Settings.Default.Application == "Neuro") {
                this.Application = MultiwellSettings.enApplication.Neuro;
            }
        }

        /// <summary>
        /// Opening the per-user configuration forces the user config file to be parsed, so a
        /// corrupt file surfaces here as ConfigurationErrorsException, before the constructor reads
        /// Settings. Answering No kills the process at once, with no further cleanup.
        /// </summary>
        private void CheckUserSettingsConfig() {
            try {
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException e) {
                // The exception names the file that failed to parse; that exact file is deleted
                // before Settings is reloaded with defaults.
                string filename = e.Filename;

                if (MessageBox.Show("Your user settings file has become corrupted, possibly due to a crash or improper exiting of the " + this.ProductName + ".\n\nReset settings to default?", "Corrupt user settings", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes) {
                    // clear the user config & current settings
                    File.Delete(filename);
                    Settings.Default.Reload();
                }
                else {
                    // user config invalid; close program
                    Process.GetCurrentProcess().Kill();
                }
            }
        }

        /// <summary>
        /// The dock-state files are written under this folder, so it must exist before any layout
        /// is saved or loaded.
        /// </summary>
        private void CheckAppDataPath() {
            string appData = DefinedPaths.RoamingFolder();
            if (!Directory.Exists(appData)) {
                Directory.CreateDirectory(appData);
            }
        }

        /// <summary>
        /// Runs on every start. Only the first run clears FirstRun and deletes any saved dock
        /// layout for both modes, so a new install starts with the built-in docking. The license
        /// check below runs every time.
        /// </summary>
        private void CheckFirstRun() {
            if (Settings.Default.FirstRun) {
                Settings.Default.FirstRun = false;

                // Both deletions use GetDockStatePath, one for each mode name.
                string dockstateFile = this.GetDockStatePath(MultiwellSettings.enApplication.Cardio);
                if (File.Exists(dockstateFile)) {
                    File.Delete(dockstateFile);
                }
                dockstateFile = this.GetDockStatePath(MultiwellSettings.enApplication.Neuro);
                if (File.Exists(dockstateFile)) {
                    File.Delete(dockstateFile);
                }

                Settings.Default.Save();
            }

            LicenseHelper helper = new LicenseHelper("Incub8", this.ProductVersion);
            LicenseResult result = helper.ValidateLicense();

            // Expiration is compared only when it is not null. A past expiry shows a notice first;
            // other invalid cases go straight to the registration dialog.
            if (!result.HasValidLicense) {
                if (result.Expiration != null && result.Expiration < DateTime.Now) {
                    MessageBox.Show("The license expired on " + result.Expiration + ".\r\nThe program must be re-registered.", "License expired", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                LicenseRegistrationDlg dlg = new LicenseRegistrationDlg(helper);
                DialogResult licenceDiagRes;
#pragma warning disable 618
                licenceDiagRes = dlg.ShowDialog();
#pragma warning restore 618

                // Any result other than OK throws. The exception carries a fresh validation result
                // and a flag that is true only for Cancel or Abort.
                if (licenceDiagRes != DialogResult.OK) {
                    throw new LicenseException(helper.ValidateLicense(),licenceDiagRes == DialogResult.Cancel ||
                                         licenceDiagRes == DialogResult.Abort);
                }

                // The license is stored only after the dialog returned OK.
                helper.StoreLicense();
            }
            else {
                // A valid fallback license is stored as well; a valid non-fallback license is left
                // untouched.
                if (helper.IsFallBackLicense) {
                    helper.StoreLicense();
                }
            }
        }

        /// <summary>
        /// Builds both docking hosts from scratch on every call. The data host docks the
        /// dose-response display and the segment display on the left. It then tabs onto the segment
        /// display either the min/max display (Cardio) or the PSTH display, and finally the raw
        /// data explorer. Sizes are integer fractions of the host's current size; for example,
        /// Width / 4 with a width of 802 gives 200.
        /// </summary>
        private void InitializeDocking() {
            this.dockData = new DockableUserControl {Dock = DockStyle.Fill};
            this.dockData.DockingManager.VisualStyle = Syncfusion.Windows.Forms.VisualStyle.Default;
            this.dockData.DockingManager.ActiveCaptionBackground = new Syncfusion.Drawing.BrushInfo(Colors.ControlIconBlue);
            this.dockData.DockingManager.ActiveCaptionFont = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.dockData.DockingManager.ActiveCaptionForeGround = System.Drawing.Color.White;
            this.dockData.DockingManager.InActiveCaptionBackground = new Syncfusion.Drawing.BrushInfo(Colors.DisabledGray);
            this.dockData.DockingManager.InActiveCaptionFont = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.dockData.DockingManager.InActiveCaptionForeGround = System.Drawing.Color.Black;
            // Turns off the manager's own state persistence, so the layout changes only through
            // the explicit SaveDockState and LoadDockState calls.
            this.dockData.DockingManager.PersistState = false;

            this.dockData.DockingManager.SetEnableDocking(this.control.StatisticsNode.DoseResponseDisplay, true);
            this.dockData.DockingManager.SetDockLabel(this.control.StatisticsNode.DoseResponseDisplay, this.control.StatisticsNode.Name);
            this.dockData.DockingManager.SetCloseButtonVisibility(this.control.StatisticsNode.DoseResponseDisplay, false);
            this.dockData.DockingManager.DockControl(this.control.StatisticsNode.DoseResponseDisplay, this.dockData, DockingStyle.Left, this.dockData.Width / 4);

            this.dockData.DockingManager.SetEnableDocking(this.control.SegmentDisplayNode.SegmentDisplay, true);
            this.dockData.DockingManager.SetDockLabel(this.control.SegmentDisplayNode.SegmentDisplay, this.control.SegmentDisplayNode.Name);
            this.dockData.DockingManager.SetCloseButtonVisibility(this.control.SegmentDisplayNode.SegmentDisplay, false);
            this.dockData.DockingManager.DockControl(this.control.SegmentDisplayNode.SegmentDisplay, this.dockData, DockingStyle.Left, this.dockData.Width / 4);

            // Only one mode-specific display is docked. Every value other than Cardio takes the
            // PSTH branch.
            if (this.Application == MultiwellSettings.enApplication.Cardio) {
                this.dockData.DockingManager.SetEnableDocking(this.control.MinMaxDisplayNode.SegmentDisplay, true);
                this.dockData.DockingManager.SetDockLabel(this.control.MinMaxDisplayNode.SegmentDisplay, this.control.MinMaxDisplayNode.Name);
                this.dockData.DockingManager.SetCloseButtonVisibility(this.control.MinMaxDisplayNode.SegmentDisplay, false);
                this.dockData.DockingManager.DockControl(this.control.MinMaxDisplayNode.SegmentDisplay, this.control.SegmentDisplayNode.SegmentDisplay, DockingStyle.Tabbed, this.dockData.Width / 4);
            }
            else {
                this.dockData.DockingManager.SetEnableDocking(this.control.PSTHDisplayNode.TriggeredAnalysisDisplay, true);
                this.dockData.DockingManager.SetDockLabel(this.control.PSTHDisplayNode.TriggeredAnalysisDisplay, this.control.PSTHDisplayNode.Name);
                this.dockData.DockingManager.SetCloseButtonVisibility(this.control.PSTHDisplayNode.TriggeredAnalysisDisplay, false);
                this.dockData.DockingManager.DockControl(this.control.PSTHDisplayNode.TriggeredAnalysisDisplay, this.control.SegmentDisplayNode.SegmentDisplay, DockingStyle.Tabbed, this.dockData.Width / 4);
            }

            this.dockData.DockingManager.SetEnableDocking(this.control.RawDataNode.RawDataExplorer, true);
            this.dockData.DockingManager.SetDockLabel(this.control.RawDataNode.RawDataExplorer, this.control.RawDataNode.Name);
            this.dockData.DockingManager.SetCloseButtonVisibility(this.control.RawDataNode.RawDataExplorer, false);
            this.dockData.DockingManager.DockControl(this.control.RawDataNode.RawDataExplorer, this.control.SegmentDisplayNode.SegmentDisplay, DockingStyle.Tabbed, this.dockData.Width / 4);
            // Panel2 is the right-hand side, because the designer leaves the split container's
            // orientation at its vertical default.
            this.splitContainerDock.Panel2.Controls.Add(this.dockData);

            // The control host gets the same caption styling. The experiment view, analysis panel
            // and file panel are docked Top with heights of Height / 8, Height / 5 and Height / 8.
            this.dockControl = new DockableUserControl {Dock = DockStyle.Fill};
            this.dockControl.DockingManager.VisualStyle = Syncfusion.Windows.Forms.VisualStyle.Default;
            this.dockControl.DockingManager.ActiveCaptionBackground = new Syncfusion.Drawing.BrushInfo(Colors.ControlIconBlue);
            this.dockControl.DockingManager.ActiveCaptionFont = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.dockControl.DockingManager.ActiveCaptionForeGround = System.Drawing.Color.White;
            this.dockControl.DockingManager.InActiveCaptionBackground = new Syncfusion.Drawing.BrushInfo(Colors.DisabledGray);
            this.dockControl.DockingManager.InActiveCaptionFont = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.dockControl.DockingManager.InActiveCaptionForeGround = System.Drawing.Color.Black;
            this.dockControl.DockingManager.PersistState = false;

            this.dockControl.DockingManager.SetEnableDocking(this.control.ExperimentView, true);
            this.dockControl.DockingManager.SetDockLabel(this.control.ExperimentView, "Experiment View");
            this.dockControl.DockingManager.SetCloseButtonVisibility(this.control.ExperimentView, false);
            this.dockControl.DockingManager.DockControl(this.control.ExperimentView, this.dockControl, DockingStyle.Top, this.dockControl.Height / 8);

            this.dockControl.DockingManager.SetEnableDocking(this.control.PanelAnalysisGraph, true);
            this.dockControl.DockingManager.SetDockLabel(this.control.PanelAnalysisGraph, "Analysis Control");
            this.dockControl.DockingManager.SetCloseButtonVisibility(this.control.PanelAnalysisGraph, false);
            this.dockControl.DockingManager.DockControl(this.control.PanelAnalysisGraph, this.dockControl, DockingStyle.Top, this.dockControl.Height / 5);

            this.dockControl.DockingManager.SetEnableDocking(this.control.PanelFileControls, true);
            this.dockControl.DockingManager.SetDockLabel(this.control.PanelFileControls, "File Control");
            this.dockControl.DockingManager.SetCloseButtonVisibility(this.control.PanelFileControls, false);
            this.dockControl.DockingManager.DockControl(this.control.PanelFileControls, this.dockControl, DockingStyle.Top, this.dockControl.Height / 8);
            this.splitContainerDock.Panel1.Controls.Add(this.dockControl);

            // Only the data host's saved layout is applied. The split container is shown again
            // here because FinishDocking hides it during a mode switch.
            this.LoadDockState();
            this.splitContainerDock.Visible = true;
        }

        /// <summary>
        /// Builds a path such as RoamingFolder\AnalyzerDockStateCardio.xml, using the enum name of
        /// the mode passed in.
        /// </summary>
        private string GetDockStatePath(MultiwellSettings.enApplication application) {

            return DefinedPaths.RoamingFolder() + "\\AnalyzerDockState" + application + ".xml";
        }
        #endregion

        #region EVENTS
        /// <summary>
        /// The layout is saved before Control.Finish, while the docked panels still exist. This
        /// handler is attached only when InitializeComponent ran.
        /// </summary>
        private void OnMainFormClosing(object sender, FormClosingEventArgs e) {
            this.SaveDockState();
            this.control.Finish();
        }

        private void OnToolStripMenuItemExitClick(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// The static IsShowing check keeps a second modeless About window from opening.
        /// </summary>
        private void OnToolStripMenuItemAboutClick(object sender, EventArgs e) {
            if (!AboutDlg.IsShowing) {
                new AboutDlg().Show();
            }
        }

        private void OnToolStripMenuItemExportResultsClick(object sender, EventArgs e) {
            this.control.ExportResults();
        }

        /// <summary>
        /// In these async void handlers, an exception from the awaited task is raised on the UI
        /// synchronization context rather than returned to the menu.
        /// </summary>
        private async void OnToolStripMenuItemHelpClick(object sender, EventArgs e) {
            await HelpViewer.ShowMultiwellManual();
        }

        private async void OnToolStripMenuItemSaveTemplateClick(object sender, EventArgs e) {
            await this.control.StoreAnalysisTemplate();
        }

        private async void OnToolStripMenuItemLoadTemplateClick(object sender, EventArgs e) {
            await this.control.LoadAnalysisTemplate();
        }

        /// <summary>
        /// Uses the same switch as GetApplication, but disposes the dialog afterwards. Undefined
        /// changes nothing and saves nothing.
        /// </summary>
        private void OnToolStripMenuItemSelectApplicationClick(object sender, EventArgs e) {
            using (CardioNeuroSelectionDlg selDlg = new CardioNeuroSelectionDlg()) {
                selDlg.ShowDialog();
                switch (selDlg.Application) {
                    default: throw new ArgumentOutOfRangeException();
                    case MultiwellSettings.enApplication.Cardio:
                        Settings.Default.Application = "Cardio";
                        goto case MultiwellSettings.enApplication.Undefined;
                    case MultiwellSettings.enApplication.Neuro:
                        Settings.Default.Application = "Neuro";
                        goto case MultiwellSettings.enApplication.Undefined;
                    case MultiwellSettings.enApplication.Undefined:
                        // The rebuild runs only for a different mode. The old layout is saved
                        // under the old mode's name before Application changes, and
                        // InitializeDocking then loads the new mode's file. The result-dependent
                        // menu items are disabled again; Settings is saved even when the same mode
                        // is picked.
                        if (selDlg.Application != MultiwellSettings.enApplication.Undefined) {
                            if (selDlg.Application != this.Application) {
                                this.SaveDockState();
                                this.Application = selDlg.Application;
                                this.FinishControl();
                                this.InitializeControl();
                                
                                this.FinishDocking();
                                this.InitializeDocking();
                                this.EnableControls(false);
                            }

                            Settings.Default.Save();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Follows the same rebuild sequence as the menu switch, but without the dialog, without
        /// disabling menu items and without saving Settings. It then lets the new Control handle a
        /// file given on the command line.
        /// </summary>
        public void SwitchApplicationAndCheckCommandLine(MultiwellSettings.enApplication app) {
            this.SaveDockState();
            this.Application = app;
            this.FinishControl();
            this.InitializeControl();

            this.FinishDocking();
            this.InitializeDocking();
            this.control.CheckLoadFileFromCommandLine();
        }

        /// <summary>
        /// Locks host-form and dock-panel updates on both managers, turns off docking for every
        /// docked control and disposes it, then finishes the Control. The locks are released only
        /// in FinishDocking, so callers run these two methods as a pair, in this order.
        /// </summary>
        private void FinishControl() {
            this.dockControl.DockingManager.LockHostFormUpdate();
            this.dockData.DockingManager.LockHostFormUpdate();
            this.dockControl.DockingManager.LockDockPanelsUpdate();
            this.dockData.DockingManager.LockDockPanelsUpdate();

            foreach (System.Windows.Forms.Control con in this.dockControl.DockingManager.ControlsArray) {
                this.dockControl.DockingManager.SetEnableDocking(con, false);
                con.Dispose();
            }

            foreach (System.Windows.Forms.Control con in this.dockData.DockingManager.ControlsArray) {
                this.dockData.DockingManager.SetEnableDocking(con, false);
                con.Dispose();
            }

            this.control.Finish();
        }

        /// <summary>
        /// Hides the split container, detaches both hosts from their panels and releases the update
        /// locks taken in FinishControl. InitializeDocking then replaces both host fields.
        /// </summary>
        private void FinishDocking() {
            this.splitContainerDock.Visible = false;
            this.splitContainerDock.Panel1.Controls.Remove(this.dockControl);
            this.splitContainerDock.Panel2.Controls.Remove(this.dockData);

            this.dockControl.DockingManager.UnlockHostFormUpdate();
            this.dockData.DockingManager.UnlockHostFormUpdate();
            this.dockControl.DockingManager.UnlockDockPanelsUpdate();
            this.dockData.DockingManager.UnlockDockPanelsUpdate();
        }

        /// <summary>
        /// Writes only the data host's layout to RoamingFolder plus "\AnalyzerDockState" plus the
        /// current mode name, for example AnalyzerDockStateNeuro. PersistNow flushes it
        /// immediately. Because the current Application is used, callers save before changing the
        /// mode.
        /// </summary>
        private void SaveDockState() {
            string dockstateFile = DefinedPaths.RoamingFolder();
            dockstateFile += "\\AnalyzerDockState";
            dockstateFile += this.Application.ToString();
            Syncfusion.Runtime.Serialization.AppStateSerializer appStateSerializer = new Syncfusion.Runtime.Serialization.AppStateSerializer(Syncfusion.Runtime.Serialization.SerializeMode.XMLFile, dockstateFile);
            this.dockData.DockingManager.SaveDockState(appStateSerializer);
            appStateSerializer.PersistNow();
        }

        /// <summary>
        /// Reads from the same path that SaveDockState builds for the current mode. No existence
        /// check is made here.
        /// </summary>
        private void LoadDockState() {
            string dockstateFile = DefinedPaths.RoamingFolder();
            dockstateFile += "\\AnalyzerDockState";
            dockstateFile += this.Application.ToString();
            Syncfusion.Runtime.Serialization.AppStateSerializer appStateSerializer = new Syncfusion.Runtime.Serialization.AppStateSerializer(Syncfusion.Runtime.Serialization.SerializeMode.XMLFile, dockstateFile);
            this.dockData.DockingManager.LoadDockState(appStateSerializer);
        }

        /// <summary>
        /// From a non-UI thread, the call re-posts itself with BeginInvoke and returns, so the menu
        /// change happens later on the UI thread. The same three items start disabled in the
        /// designer.
        /// </summary>
        public void EnableControls(bool enable) {
            if (this.InvokeRequired) {
                this.BeginInvoke(new DelegateEnableControls(this.EnableControls), new object[] { enable });
                return;
            }

            this.toolStripMenuItemExportResults.Enabled = enable;
            this.toolStripMenuItemSaveTemplate.Enabled = enable;
            this.toolStripMenuItemLoadTemplate.Enabled = enable;
        }

        /// <summary>
        /// Subscribed only by InitializeComponent, so it runs only when a mode was set and control
        /// exists.
        /// </summary>
        private void OnMainFormLoad(object sender, EventArgs e) {
            this.control.CheckLoadFileFromCommandLine();

            // The update check starts on the UI thread and awaits the web request, so its dialogs
            // are shown on the UI thread. Errors are caught and written to the console inside
            // CheckForUpdate, so they never reach the user here.
            this.CheckForUpdate();
        }

        /// <summary>
        /// Values of 100 or more reset the bar to 0. For example, 45 shows 45 of 100, and 100
        /// clears it. Smaller values, including negatives, are passed through unchanged.
        /// </summary>
        public void SetTaskbarProgress(int value) {
            if (this.InvokeRequired) {
                this.BeginInvoke(new DelegateSetTaskbarProgress(this.SetTaskbarProgress), new object[] { value });
            }
            else {
                TaskbarProgress.SetValue(this.Handle, value < 100 ? value : 0, 100);
            }
        }

        /// <summary>
        /// Marshals to the UI thread the same way as SetTaskbarProgress, then applies the state to
        /// this window's taskbar button.
        /// </summary>
        public void SetTaskbarState(TaskbarProgress.enTaskbarStates state) {
            if (this.InvokeRequired) {
                this.BeginInvoke(new DelegateSetTaskbarState(this.SetTaskbarState), new object[] { state });
            }
            else {
                TaskbarProgress.SetState(this.Handle, state);
            }
        }

        /// <summary>
        /// Manual check, with true passed where the startup check passes false. The download
        /// handler is attached before the dialog opens, and any exception is reported in a message
        /// box instead of being rethrown.
        /// </summary>
        private void OnToolStripMenuItemCheckForUpdatesClick(object sender, EventArgs e) {
            try {
                WebUpdateSettings wuSettings = new WebUpdateSettings("Incub8Analyzer");
                Branelor.WebUpdate.WebUpdate wu = new Branelor.WebUpdate.WebUpdate(wuSettings, this.GetVersionString(), true);
                wu.EvtDownloadFinished += this.OnDownloadUpdateFinished;
                wu.ShowDialogAndCheck(null);
            }
            catch (Exception ex) {
                MessageBox.Show("Error checking for update!\r\n\r\n" + ex.Message, "Error checking for update", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Startup check. A Critical level warns first and opens the dialog; if the dialog returns
        /// false, the application exits. A Smart level opens the dialog without forcing anything.
        /// For every newer version, at any level, the balloon and menu change follow.
        /// </summary>
        private async Task CheckForUpdate() {
            try {
                WebUpdateSettings settings = new WebUpdateSettings("Incub8Analyzer");
                Branelor.WebUpdate.WebUpdate update = new Branelor.WebUpdate.WebUpdate(settings, this.GetVersionString(), false);
                UpdateInfo info = await update.CheckForUpdate();
                if (info.HasNewerVersion()) {
                    VersionInfo.enUpdateLevel level = info.GetHighestUpdateLevel();
                    if (level == VersionInfo.enUpdateLevel.Critical) {
                        MessageBox.Show("A critical update was found for " + this.ProductName + "! Please download and install the update.", "Critical Software Update", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        update.EvtDownloadFinished += this.OnDownloadUpdateFinished;
                        if (!update.ShowDialogWithCheckResult(info, true, null)) {
                            // cancelled update, shutdown
                            this.ForceShutdown();
                        }
                    }
                    else if (level == VersionInfo.enUpdateLevel.Smart) {
                        update.EvtDownloadFinished += this.OnDownloadUpdateFinished;
                        update.ShowDialogWithCheckResult(info, true, null);
                    }

                    this.ShowUpdateAvailable(info.NewestVersion.Version.ToString());
                }
            }
            catch (Exception e) {
                Console.WriteLine("Error checking for update! " + e.Message);
            }
        }

        /// <summary>
        /// Application.Exit raises FormClosing for open forms, so OnMainFormClosing still saves the
        /// layout.
        /// </summary>
        private void ForceShutdown() {
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Marshals itself onto the UI thread like EnableControls. It shows the balloon for 10000
        /// ms at (115, 15) relative to the menu strip, then relabels the update menu item. Its
        /// click handler stays the manual check.
        /// </summary>
        private void ShowUpdateAvailable(string newVersion) {
            if (this.InvokeRequired) {
                this.BeginInvoke(new DelegateShowUpdateAvailable(this.ShowUpdateAvailable), new object[] { newVersion });
                return;
            }

            this.toolTipUpdate.Show(string.Empty, this.menuStrip, 0); // make sure the tool tip appears for each note added (even if over the same control within the same window).

            this.toolTipUpdate.Show("An update to version " + newVersion + " is available.", this.menuStrip, new System.Drawing.Point(115, 15), 10000);

            this.toolStripMenuItemCheckForUpdate.Text = "Download Update...";
            this.toolStripMenuItemCheckForUpdate.Image = Resources.DownArrow;
        }

        /// <summary>
        /// Acts only when the downloaded file exists and the user agrees. It detaches this handler
        /// from the sending dialog, closes that dialog, starts the file with a hidden window and
        /// closes this form, which triggers the usual closing path.
        /// </summary>
        private void OnDownloadUpdateFinished(object sender, FileDownloadFinishedEventArgs e) {
            if (File.Exists(e.FileName)) {
                if (MessageBox.Show("Close Software and install update?", "Update Available", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                    ((IUpdateCheckDialog) sender).EvtFileDownloadFinished -= this.OnDownloadUpdateFinished;
                    ((IUpdateCheckDialog) sender).Close();

                    Process.Start(new ProcessStartInfo { FileName = e.FileName, WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true });
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Returns the full version of the executing assembly as a string; both update checks pass
        /// it to the update component.
        /// </summary>
        private string GetVersionString() {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// The null-conditional calls matter because control and both docking hosts stay null when
        /// no mode was chosen in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                this.components?.Dispose();
                this.control?.Dispose();
                this.dockControl?.Dispose();
                this.dockData?.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        /// <summary>
        /// Delegate types used with BeginInvoke by the methods above to re-post a call onto the UI
        /// thread with its single argument.
        /// </summary>
        private delegate void DelegateShowUpdateAvailable(string newVersion);

        private delegate void DelegateEnableControls(bool enable);

        private delegate void DelegateSetTaskbarProgress(int value);

        private delegate void DelegateSetTaskbarState(TaskbarProgress.enTaskbarStates state);
    }
}
