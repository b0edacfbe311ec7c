/*
 * Shows a dialog where the user picks wells and electrodes on a plate and chooses which result
 * values to export. The user then raises an export request carrying one configuration object per
 * result type. The caller must call Initialize before the form loads. Initialize stores the plate
 * and compound list and merges the per-analysis well map into compoundWellsChannels, and it shows
 * either the cardio tab set or the neuro tab set. The Load handler uses that stored state to fill
 * the electrode selection control, preselect the wells that have results, and deactivate all other
 * wells. Each export button reads its check boxes, gathers the current selection through
 * GetSelectedChannels, and raises EvtExport; the subscriber does the actual writing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.GUI.SettingsDialogs;
using GalmeNex;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// Designer layout and fields sit in the same class below the handlers, so any control renamed
    /// there must also be renamed in the handlers that read its Checked value.
    /// </summary>
    public class ExportResultsDlg : Form
    {
        /// <summary>
        /// Raised once per export button click, with the configuration built by that button's
        /// handler; with no subscriber the click has no effect.
        /// </summary>
        public event EventHandler<ExportEventArgs> EvtExport;

        // Dictionary containing compounds and all well and channels to display
        private Dictionary<WellIdentifier, List<int>> compoundWellsChannels;

        // Reference to plate information
        private InfoPlate plate;

        // Compound list that was used to collect results
        private List<Compound> compounds;

        #region Constructor
        /// <summary>
        /// The form opens at the mouse cursor because StartPosition is set to Manual before
        /// Location. MultiSelect is set after InitializeComponent because the designer sets it to
        /// false. Group 0 is the only electrode group the dialog reads back in GetSelectedChannels.
        /// </summary>
        public ExportResultsDlg()
        {
            StartPosition = FormStartPosition.Manual;
            Location = Control.MousePosition;
            InitializeComponent();
            multiwellElectrodeSelection.MultiSelect = true;
            multiwellElectrodeSelection.SetElectrodeGroup(0, Color.Red, "", "");
        }
        #endregion

        #region Initiailization
        /// <summary>
        /// Initializes the dialog box with the parameters
        /// </summary>
        /// <param name="application">Type of application to display user interface</param>
        /// <param name="plateInfo">Plate object</param>
        /// <param name="compoundList">List of compounds</param>
        /// <param name="compoundsAndWellsAndChannels">Dictionary with analysis and compound specific well identifieres</param>
        public void Initialize(MultiwellSettings.enApplication application, InfoPlate plateInfo, List<Compound> compoundList, Dictionary<int, Dictionary<WellIdentifier, List<int>>> compoundsAndWellsAndChannels)
        {
            // Save parameter
            plate = plateInfo;
            // The list is kept by reference and read again in the Load handler to decide which
            // plate wells belong to a compound.
            compounds = compoundList;
            // A fresh dictionary on each call, so calling Initialize again drops the wells from an
            // earlier call.
            compoundWellsChannels = new Dictionary<WellIdentifier, List<int>>();

            // Get new WellIdentifier from analysis to compound specific well identifier
            foreach (var analysisID in compoundsAndWellsAndChannels.Keys)
            {
                // Flattens the per-analysis maps into one map keyed by well identifier. If two
                // analyses hold the same identifier, the later analysis in key order overwrites
                // the channel list of the earlier one.
                foreach (var well in compoundsAndWellsAndChannels[analysisID].Keys)
                {
                    compoundWellsChannels[well] = compoundsAndWellsAndChannels[analysisID][well];
                }
            }

            // Decide which parts of the UI to display
            switch (application)
            {
                // Both panels share panel2 and start undocked at designer positions, so the chosen
                // one is docked to Fill and the other is hidden and undocked so it takes no space.
                case MultiwellSettings.enApplication.Cardio:
                    panelNeuro.Visible = false;
                    panelNeuro.Dock = DockStyle.None;
                    tabControlCardio.Visible = true;
                    tabControlCardio.Dock = DockStyle.Fill;
                    break;
                case MultiwellSettings.enApplication.Neuro:
                    tabControlCardio.Visible = false;
                    tabControlCardio.Dock = DockStyle.None;
                    panelNeuro.Visible = true;
                    panelNeuro.Dock = DockStyle.Fill;
                    break;
                // Any other application value keeps the designer layout, with neither panel docked
                // to fill.
                default:
                    break;
            }
        }

        #endregion

        #region Callbacks
        /// <summary>
        /// Exports heartbeats to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonExportHeartBeatsClick(object sender, EventArgs e)
        {
            // Every heartbeat value flag mirrors one check box on the Heartbeat tab. All of these
            // boxes start checked in the designer.
            var config = new HeartbeatExportConfiguration();
            config.ExportedChannels = GetSelectedChannels();
            config.Plate = plate;
            config.MaxSlope = checkBoxHBMaxSlope.Checked;
            config.Maximum = checkBoxHBMax.Checked;
            config.Minimum = checkBoxHBMin.Checked;
            config.PeakToPeakAmplitude = checkBoxHBAmplitude.Checked; ;
            config.PeakToPeakDuration = checkBoxHBDuration.Checked;
            config.PeakToPeakSlope = checkBoxHBSlope.Checked;
            config.RRInterval = checkBoxHBRRInterval.Checked;
            SignalExport(config);
        }

        /// <summary>
        /// Exports heartbeat 2d to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonExportHB2DClick(object sender, EventArgs e)
        {
            // Each 2D flag mirrors one check box on the Heartbeat 2D tab.
            var config = new Heartbeat2DExportConfiguration();
            config.ExportedChannels = GetSelectedChannels();
            config.Plate = plate;
            config.ElectrodeLatencies = checkBox2DTimeStamps.Checked;
            config.NumberOfActiveElectrodes = checkBox2DActiveElectrodes.Checked;
            config.ConductionVelocity = checkBox2DVelocity.Checked;
            SignalExport(config);
        }

        /// <summary>
        /// Exports QT interval to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonExportQTClick(object sender, EventArgs e)
        {
            // Timestamp and amplitude flags mirror the two boxes on the QT Interval tab.
            var config = new QTIntervalExportConfiguration();
            config.ExportedChannels = GetSelectedChannels();
            config.Plate = plate;
            config.QTTimeStamp = checkBoxQTTimeStamp.Checked;
            config.QTAmplitude = checkBoxQTAmplitude.Checked;
            SignalExport(config);
        }

        /// <summary>
        /// Exports dose-response cardio results to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonDoseResponseCardioClick(object sender, EventArgs e)
        {
            // The cardio dose-response flags mirror the six boxes on that tab.
            var config = new CardioSummaryExportConfiguration();
            config.ExportedChannels = GetSelectedChannels();
            config.Plate = plate;
            config.FPDuration = checkBoxDRFPDuration.Checked;
            config.PeakToPeak = checkBoxDRPeak2Peak.Checked;
            config.RRInterval = checkBoxDRRRInterval.Checked;
            config.Slope = checkBoxDRSlope.Checked;
            config.RRIntervalCV = checkBoxDRRRIntervalCV.Checked;
            config.ConductionVelocity = checkBoxDR2DVelocity.Checked;
            // No check box controls this flag; every cardio dose-response export sends it as
            // false.
            config.MinMax = false;

            SignalExport(config);
        }

        /// <summary>
        /// Exports spikes to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonExportSpikesClick(object sender, EventArgs e)
        {
            // The Timestamps group box has no check boxes, so this export always requests
            // timestamps.
            var config = new SpikeExportConfiguration();
            config.ExportedChannels = GetSelectedChannels();
            config.Plate = plate;
            config.TimeStamps = true;
            SignalExport(config);
        }

        /// <summary>
        /// Exports bursts to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonExportBurstsClick(object sender, EventArgs e)
        {
            // Burst flags come from the Bursts tab, which has its own boxes separate from the
            // Network Bursts tab.
            var config = new BurstExportConfiguration();
            config.ExportedChannels = GetSelectedChannels();
            config.Plate = plate;
            config.StartTimeStamp = checkBoxStartTimeStamp.Checked;
            config.Duration = checkBoxDuration.Checked;
            config.SpikeCount = checkBoxSpikeCount.Checked;
            config.SpikeRate = checkBoxSpikeRate.Checked;
            SignalExport(config);
        }

        /// <summary>
        /// Exports network bursts to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonExportNetworkBurstsClick(object sender, EventArgs e)
        {
            // Same four flags as the burst export, but read from the Network Bursts tab boxes.
            var config = new NetworkBurstsExportConfiguration();
            config.ExportedChannels = GetSelectedChannels();
            config.Plate = plate;
            config.StartTimeStamp = checkBoxNBStartTimestamp.Checked;
            config.Duration = checkBoxNBDuration.Checked;
            config.SpikeCount = checkBoxNBSpikeCount.Checked;
            config.SpikeRate = checkBoxNBSpikeFrequency.Checked;
            SignalExport(config);
        }

        /// <summary>
        /// Exports dose-response neuro results to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonDoseResponseNeuroClick(object sender, EventArgs e)
        {
            // The neuro dose-response tab has three boxes and each one switches a whole family of
            // flags. Bursts drives six flags, Spikes drives two, and Network Bursts drives six, so
            // those values can only be exported together within a family.
            var config = new NeuroSummaryExportConfiguration();
            config.ExportedChannels = GetSelectedChannels();
            config.Plate = plate;
            config.BurstCount = checkBoxDRBursts.Checked;
            config.BurstDuration = checkBoxDRBursts.Checked;
            config.BurstSpikeCount = checkBoxDRBursts.Checked;
            config.BurstSpikeRate = checkBoxDRBursts.Checked;
            config.InterburstInterval = checkBoxDRBursts.Checked;
            config.PercentageSpikesInBurst = checkBoxDRBursts.Checked;
            config.SpikeCount = checkBoxDRSpikes.Checked;
            config.SpikeRate = checkBoxDRSpikes.Checked;
            config.NetworkBurstCount = checkBoxDRNetworkBursts.Checked;
            config.NetworkBurstDuration = checkBoxDRNetworkBursts.Checked;
            config.NetworkBurstSpikeCount = checkBoxDRNetworkBursts.Checked;
            config.NetworkBurstSpikeRate = checkBoxDRNetworkBursts.Checked;
            config.NetworkInterburstInterval = checkBoxDRNetworkBursts.Checked;
            config.PercentageSpikesInNetworkBurst = checkBoxDRNetworkBursts.Checked;
            SignalExport(config);
        }

        /// <summary>
        /// Raises export event and informs parent form
        /// </summary>
        /// <param name="config"></param>
        private void SignalExport(ExportConfiguration config)
        {
            // The dialog stays open after raising the event, so the user can run several exports
            // one after another.
            EvtExport?.Invoke(this, new ExportEventArgs(config));
        }

        /// <summary>
        /// Gets selected wells and channels from multiwell electrode selection
        /// </summary>
        /// <returns>Dictionary with WellIdentifier and List of channels</returns>
        private Dictionary<WellIdentifier, List<int>> GetSelectedChannels()
        {
            // Builds a new map on each call from the control's current selection, so a later
            // change in the control does not alter a configuration that was already raised.
            var result = new Dictionary<WellIdentifier, List<int>>();
            foreach (var well in multiwellElectrodeSelection.SelectedElectrodes.Keys)
            {
                // Only group 0 is read. A well counts as selected only if it has at least one
                // group and group 0 holds at least one electrode.
                if (multiwellElectrodeSelection.SelectedElectrodes[well].Count > 0 &&
                    multiwellElectrodeSelection.SelectedElectrodes[well][0].Count > 0)
                {
                    // Find well identifier that matches file name, compound and well ID
                    var wellIdentifier = GetWellIdentifier(well);

                    // Ignore all ids that cannot be found
                    if (wellIdentifier.ExperimentGuid != Guid.Empty)
                    {
                        // Add rejects a key that is already present. Each selected well must
                        // therefore resolve to a distinct identifier through GetWellIdentifier.
                        result.Add(wellIdentifier, new List<int>());
                        foreach (var electrode in multiwellElectrodeSelection.SelectedElectrodes[well][0])
                        {
                            // Channel IDs are listed in the order the control returns the selected
                            // electrodes.
                            result[wellIdentifier].Add(electrode.ChannelID);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the corresponding well identifier for one parameter well id.
        /// </summary>
        /// <param name="well">Well Identifier with Experiment Identifier and Well ID</param>
        /// <returns>Well Identifier with Experiment Identifier and Compound ID</returns>
        private WellIdentifier GetWellIdentifier(WellIdentifier well)
        {
            // Matches on ID alone and ignores the experiment GUID of the argument, so the first
            // key with the same well ID wins in dictionary enumeration order. Example: keys (G1,
            // 3) and (G1, 7); a lookup of (anything, 7) returns (G1, 7), and a lookup of
            // (anything, 9) returns the sentinel.
            foreach (var id in compoundWellsChannels.Keys)
            {
                if (id.ID == well.ID)
                {
                    return id;
                }
            }
            // The sentinel has Guid.Empty as experiment and -1 as ID; both callers test
            // ExperimentGuid against Guid.Empty to detect a missing well.
            return new WellIdentifier(Guid.Empty, -1);
        }

        /// <summary>
        /// Finalize after dialog was loaded
        /// 
        /// Data is initialized in Load event, because parent form reloads data before loading this form.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExportResultsDlgLoad(object sender, EventArgs e)
        {
            // Get first file name as experiment identifier
            var experimentGuid = new Guid();
            // Requires Initialize to have run before the form loads; otherwise
            // compoundWellsChannels is null. With no entries, experimentGuid stays Guid.Empty, every
            // lookup below fails, and every well is deactivated.
            if (compoundWellsChannels.Count > 0)
            {
                // Only the first key's GUID is used to build the lookup identifiers below. Because
                // GetWellIdentifier compares IDs only, this GUID does not affect which well is
                // found.
                experimentGuid = compoundWellsChannels.Keys.First().ExperimentGuid;
            }

            // Initialize multiwell electrode selection control
            multiwellElectrodeSelection.Initialize(plate, compounds, BaseMultiwellElectrodeSelection.enElectrodeType.Recording, compoundWellsChannels);
            // Shows the control's select-all button and stops the user from toggling wells active
            // or inactive; the dialog sets active state itself below.
            multiwellElectrodeSelection.ButtonSelectAllVisible = true;
            // Together with SetDeactivatedWells, this keeps the set of usable wells fixed to those
            // with results.
            multiwellElectrodeSelection.AllowWellActiveStateChange = false;

            // Initialize selection of electrodes and find all wells that are not in the compounds list
            var deactivatedWells = new List<int>();
            // Set after the first well that resolves, so only one well is focused when the dialog
            // opens.
            bool stimulationWellFound = false;
            // Walks every well on the plate. A well ends in one of three states: preselected with
            // its recording electrodes, deactivated because no compound uses it, or deactivated
            // because no result identifier matches its ID.
            foreach (InfoWell well in plate.Wells.Values)
            {
                // A well belongs to a compound if any compound lists its ID; a well listed by
                // several compounds is still handled once.
                var wellInCompound = compounds.Any(x => x.WellIDs.Contains(well.ID));
                if (wellInCompound)
                {
                    // Generate all values for electrodes in selected wells
                    var selectedElectrodes = new Dictionary<int, List<InfoElectrode>>();
                    // There is only one group; it starts with all recording electrodes of the well
                    selectedElectrodes.Add(0, new List<InfoElectrode>(well.RecordingElectrodes));

                    // Get new well identifier that has compound as key
                    var comppoundWell = GetWellIdentifier(new WellIdentifier(experimentGuid, well.ID));
                    // A well with a compound but no matching result key is treated the same as a
                    // well without a compound.
                    if (comppoundWell.ExperimentGuid != Guid.Empty)
                    {
                        // Every resolved well starts with all of its recording electrodes
                        // selected, so exporting right away includes every channel of every well
                        // with results.
                        multiwellElectrodeSelection.SetSelectedElectrodes(comppoundWell, selectedElectrodes);
                    
                        // Select first found well and stimulation electrodes
                        if (!stimulationWellFound)
                        {
                            // Only the first well that resolves gets focus together with its
                            // stimulation electrodes. Later wells receive just the group set above.
                            multiwellElectrodeSelection.SelectWellAndElectrodes(comppoundWell, well.StimulationElectrodes, selectedElectrodes, true);
                            // Later wells skip SelectWellAndElectrodes and keep only the group set
                            // by SetSelectedElectrodes.
                            stimulationWellFound = true;
                        }
                    }
                    else
                    {
                        // If there are no results for this well, mark the well inactive
                        deactivatedWells.Add(well.ID);
                    }
                }
                else
                {
                    // Wells not named by any compound are deactivated even if the result map holds
                    // an entry with their ID.
                    deactivatedWells.Add(well.ID);
                }
            }

            // Deactivate all wells that are not part of the compounds
            multiwellElectrodeSelection.SetDeactivatedWells(deactivatedWells);
            // Runs after every selection and deactivation call above.
            multiwellElectrodeSelection.ClearHistory();
        }

        /// <summary>
        /// Handles drawing the tab headers to have normal horizontal text
        /// </summary>
        private void OnTabControlDrawItem(object sender, DrawItemEventArgs e)
        {
            // Both tab controls use OwnerDrawFixed, so tab captions appear only through this
            // handler.
            Graphics g = e.Graphics;

            // The handler serves both tab controls, so the control is taken from sender rather
            // than from a field.
            TabControl tc = sender as TabControl;

            if (tc != null)
            {
                // e.Index selects the page whose header is being drawn in this call.
                string txt = tc.TabPages[e.Index].Text;
                SizeF sz = g.MeasureString(txt, tc.Font);
                // Text starts 3 pixels inside the left edge of the header.
                int x = e.Bounds.Left + 3;
                // Centers the text vertically in the header. Example: Top 4, Height 30, text
                // height 13 gives y = 4 + (30 - 13) / 2 = 12.5.
                float y = e.Bounds.Top + (e.Bounds.Height - sz.Height) / 2;
                // An exact equality test, so a state that combines Selected with another flag is
                // drawn in the regular font.
                if (e.State == DrawItemState.Selected)
                {
                    // The selected tab's caption is drawn bold in the tab control's own font
                    // family and size.
                    Font newFont = new Font(tc.Font, FontStyle.Bold);
                    g.DrawString(txt, newFont, Brushes.Black, x, y);
                }
                else
                {
                    g.DrawString(txt, tc.Font, Brushes.Black, x, y);
                }
            }
        }

        #endregion

        #region Event Args
        /// <summary>
        /// Carries the configuration from a button handler to the EvtExport subscriber.
        /// </summary>
        public class ExportEventArgs : EventArgs
        {
            /// <summary>
            /// The private setter keeps the configuration reference fixed once the event args
            /// exist.
            /// </summary>
            public ExportConfiguration ExportConfig { get; private set; }

            public ExportEventArgs(ExportConfiguration exportConfig)
            {
                ExportConfig = exportConfig;
            }
        }
        #endregion

        #region Generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the controls are released by the base
            // Form disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree. The outer two-column table puts the option panel on the left at
        /// about a third of the width and the electrode selection on the right. The cardio and
        /// neuro tab sets both sit in panel2 until Initialize docks one of them. Every option check
        /// box starts checked, and each tab holds a two-row table with a fixed 50-pixel row for its
        /// export button.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportResultsDlg));
            this.tableLayoutPanelOuter = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.multiwellElectrodeSelection = new Branelor.Multiwell.GUI.SettingsDialogs.MultiwellElectrodeSelection();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panelNeuro = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.tabControlNeuro = new System.Windows.Forms.TabControl();
            this.tabPageTimeStamps = new System.Windows.Forms.TabPage();
            this.tableLayoutPanelSpikes = new System.Windows.Forms.TableLayoutPanel();
            this.buttonExportSpikes = new System.Windows.Forms.Button();
            this.groupBoxTimestamps = new System.Windows.Forms.GroupBox();
            this.tabPageBursts = new System.Windows.Forms.TabPage();
            this.tableLayoutPanelBursts = new System.Windows.Forms.TableLayoutPanel();
            this.buttonExportBursts = new System.Windows.Forms.Button();
            this.groupBoxBursts = new System.Windows.Forms.GroupBox();
            this.checkBoxSpikeRate = new System.Windows.Forms.CheckBox();
            this.checkBoxSpikeCount = new System.Windows.Forms.CheckBox();
            this.checkBoxDuration = new System.Windows.Forms.CheckBox();
            this.checkBoxStartTimeStamp = new System.Windows.Forms.CheckBox();
            this.tabPageNetworkBursts = new System.Windows.Forms.TabPage();
            this.tableLayoutPanelNetworkBursts = new System.Windows.Forms.TableLayoutPanel();
            this.buttonExportNetworkBursts = new System.Windows.Forms.Button();
            this.groupBoxNetworkBursts = new System.Windows.Forms.GroupBox();
            this.checkBoxNBSpikeFrequency = new System.Windows.Forms.CheckBox();
            this.checkBoxNBSpikeCount = new System.Windows.Forms.CheckBox();
            this.checkBoxNBDuration = new System.Windows.Forms.CheckBox();
            this.checkBoxNBStartTimestamp = new System.Windows.Forms.CheckBox();
            this.tabPageDoseResponse = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonDoseResponseNeuro = new System.Windows.Forms.Button();
            this.groupBoxDoseResponse = new System.Windows.Forms.GroupBox();
            this.checkBoxDRNetworkBursts = new System.Windows.Forms.CheckBox();
            this.checkBoxDRBursts = new System.Windows.Forms.CheckBox();
            this.checkBoxDRSpikes = new System.Windows.Forms.CheckBox();
            this.tabControlCardio = new System.Windows.Forms.TabControl();
            this.tabPageHeartbeat = new System.Windows.Forms.TabPage();
            this.tableLayoutPanelHeartbeats = new System.Windows.Forms.TableLayoutPanel();
            this.buttonExportHeartBeats = new System.Windows.Forms.Button();
            this.groupBoxNaPeaks = new System.Windows.Forms.GroupBox();
            this.checkBoxHBRRInterval = new System.Windows.Forms.CheckBox();
            this.checkBoxHBAmplitude = new System.Windows.Forms.CheckBox();
            this.checkBoxHBSlope = new System.Windows.Forms.CheckBox();
            this.checkBoxHBDuration = new System.Windows.Forms.CheckBox();
            this.checkBoxHBMaxSlope = new System.Windows.Forms.CheckBox();
            this.checkBoxHBMin = new System.Windows.Forms.CheckBox();
            this.checkBoxHBMax = new System.Windows.Forms.CheckBox();
            this.tabPageHeartbeat2D = new System.Windows.Forms.TabPage();
            this.tableLayoutPanelHB2D = new System.Windows.Forms.TableLayoutPanel();
            this.buttonExportHB2D = new System.Windows.Forms.Button();
            this.groupBoxHB2D = new System.Windows.Forms.GroupBox();
            this.checkBox2DActiveElectrodes = new System.Windows.Forms.CheckBox();
            this.checkBox2DTimeStamps = new System.Windows.Forms.CheckBox();
            this.tabPageQT = new System.Windows.Forms.TabPage();
            this.tableLayoutPanelQT = new System.Windows.Forms.TableLayoutPanel();
            this.buttonExportQT = new System.Windows.Forms.Button();
            this.groupBoxQT = new System.Windows.Forms.GroupBox();
            this.checkBoxQTAmplitude = new System.Windows.Forms.CheckBox();
            this.checkBoxQTTimeStamp = new System.Windows.Forms.CheckBox();
            this.tabPageDoseResponseCardio = new System.Windows.Forms.TabPage();
            this.tableLayoutPanelDRCardio = new System.Windows.Forms.TableLayoutPanel();
            this.buttonDoseResponseCardio = new System.Windows.Forms.Button();
            this.groupBoxDRCardio = new System.Windows.Forms.GroupBox();
            this.checkBoxDRRRIntervalCV = new System.Windows.Forms.CheckBox();
            this.checkBoxDRPeak2Peak = new System.Windows.Forms.CheckBox();
            this.checkBoxDRRRInterval = new System.Windows.Forms.CheckBox();
            this.checkBoxDRSlope = new System.Windows.Forms.CheckBox();
            this.checkBoxDRFPDuration = new System.Windows.Forms.CheckBox();
            this.checkBox2DVelocity = new System.Windows.Forms.CheckBox();
            this.checkBoxDR2DVelocity = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanelOuter.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panelNeuro.SuspendLayout();
            this.panel5.SuspendLayout();
            this.tabControlNeuro.SuspendLayout();
            this.tabPageTimeStamps.SuspendLayout();
            this.tableLayoutPanelSpikes.SuspendLayout();
            this.tabPageBursts.SuspendLayout();
            this.tableLayoutPanelBursts.SuspendLayout();
            this.groupBoxBursts.SuspendLayout();
            this.tabPageNetworkBursts.SuspendLayout();
            this.tableLayoutPanelNetworkBursts.SuspendLayout();
            this.groupBoxNetworkBursts.SuspendLayout();
            this.tabPageDoseResponse.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.groupBoxDoseResponse.SuspendLayout();
            this.tabControlCardio.SuspendLayout();
            this.tabPageHeartbeat.SuspendLayout();
            this.tableLayoutPanelHeartbeats.SuspendLayout();
            this.groupBoxNaPeaks.SuspendLayout();
            this.tabPageHeartbeat2D.SuspendLayout();
            this.tableLayoutPanelHB2D.SuspendLayout();
            this.groupBoxHB2D.SuspendLayout();
            this.tabPageQT.SuspendLayout();
            this.tableLayoutPanelQT.SuspendLayout();
            this.groupBoxQT.SuspendLayout();
            this.tabPageDoseResponseCardio.SuspendLayout();
            this.tableLayoutPanelDRCardio.SuspendLayout();
            this.groupBoxDRCardio.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelOuter
            // 
            this.tableLayoutPanelOuter.ColumnCount = 2;
            this.tableLayoutPanelOuter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 32.493F));
            this.tableLayoutPanelOuter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 67.507F));
            this.tableLayoutPanelOuter.Controls.Add(this.panel1, 1, 0);
            this.tableLayoutPanelOuter.Controls.Add(this.panel2, 0, 0);
            this.tableLayoutPanelOuter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelOuter.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelOuter.Name = "tableLayoutPanelOuter";
            this.tableLayoutPanelOuter.RowCount = 1;
            this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelOuter.Size = new System.Drawing.Size(1071, 332);
            this.tableLayoutPanelOuter.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.multiwellElectrodeSelection);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(351, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(717, 326);
            this.panel1.TabIndex = 1;
            // 
            // multiwellElectrodeSelection
            // 
            this.multiwellElectrodeSelection.AllowWellActiveStateChange = true;
            this.multiwellElectrodeSelection.ButtonSelectAllVisible = false;
            this.multiwellElectrodeSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.multiwellElectrodeSelection.Location = new System.Drawing.Point(0, 0);
            this.multiwellElectrodeSelection.MultiSelect = false;
            this.multiwellElectrodeSelection.Name = "multiwellElectrodeSelection";
            this.multiwellElectrodeSelection.SelectedGroup = 0;
            this.multiwellElectrodeSelection.Size = new System.Drawing.Size(717, 326);
            this.multiwellElectrodeSelection.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.Controls.Add(this.panelNeuro);
            this.panel2.Controls.Add(this.tabControlCardio);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(3, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(342, 326);
            this.panel2.TabIndex = 2;
            // 
            // panelNeuro
            // 
            this.panelNeuro.BackColor = System.Drawing.Color.White;
            this.panelNeuro.Controls.Add(this.panel5);
            this.panelNeuro.Location = new System.Drawing.Point(7, 240);
            this.panelNeuro.Name = "panelNeuro";
            this.panelNeuro.Size = new System.Drawing.Size(305, 299);
            this.panelNeuro.TabIndex = 1;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.tabControlNeuro);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel5.Location = new System.Drawing.Point(0, 0);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(305, 299);
            this.panel5.TabIndex = 0;
            // 
            // tabControlNeuro
            // 
            this.tabControlNeuro.Alignment = System.Windows.Forms.TabAlignment.Left;
            this.tabControlNeuro.Controls.Add(this.tabPageTimeStamps);
            this.tabControlNeuro.Controls.Add(this.tabPageBursts);
            this.tabControlNeuro.Controls.Add(this.tabPageNetworkBursts);
            this.tabControlNeuro.Controls.Add(this.tabPageDoseResponse);
            this.tabControlNeuro.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlNeuro.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
            this.tabControlNeuro.ItemSize = new System.Drawing.Size(30, 120);
            this.tabControlNeuro.Location = new System.Drawing.Point(0, 0);
            this.tabControlNeuro.Multiline = true;
            this.tabControlNeuro.Name = "tabControlNeuro";
            this.tabControlNeuro.SelectedIndex = 0;
            this.tabControlNeuro.Size = new System.Drawing.Size(305, 299);
            this.tabControlNeuro.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.tabControlNeuro.TabIndex = 3;
            this.tabControlNeuro.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnTabControlDrawItem);
            // 
            // tabPageTimeStamps
            // 
            this.tabPageTimeStamps.Controls.Add(this.tableLayoutPanelSpikes);
            this.tabPageTimeStamps.Location = new System.Drawing.Point(124, 4);
            this.tabPageTimeStamps.Name = "tabPageTimeStamps";
            this.tabPageTimeStamps.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageTimeStamps.Size = new System.Drawing.Size(177, 291);
            this.tabPageTimeStamps.TabIndex = 0;
            this.tabPageTimeStamps.Text = "Timestamps";
            this.tabPageTimeStamps.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelSpikes
            // 
            this.tableLayoutPanelSpikes.ColumnCount = 1;
            this.tableLayoutPanelSpikes.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelSpikes.Controls.Add(this.buttonExportSpikes, 0, 1);
            this.tableLayoutPanelSpikes.Controls.Add(this.groupBoxTimestamps, 0, 0);
            this.tableLayoutPanelSpikes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelSpikes.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelSpikes.Name = "tableLayoutPanelSpikes";
            this.tableLayoutPanelSpikes.RowCount = 2;
            this.tableLayoutPanelSpikes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelSpikes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelSpikes.Size = new System.Drawing.Size(171, 285);
            this.tableLayoutPanelSpikes.TabIndex = 4;
            // 
            // buttonExportSpikes
            // 
            this.buttonExportSpikes.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonExportSpikes.Location = new System.Drawing.Point(10, 241);
            this.buttonExportSpikes.Name = "buttonExportSpikes";
            this.buttonExportSpikes.Size = new System.Drawing.Size(150, 38);
            this.buttonExportSpikes.TabIndex = 4;
            this.buttonExportSpikes.Text = "Export Timestamps";
            this.buttonExportSpikes.UseVisualStyleBackColor = true;
            this.buttonExportSpikes.Click += new System.EventHandler(this.OnButtonExportSpikesClick);
            // 
            // groupBoxTimestamps
            // 
            this.groupBoxTimestamps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxTimestamps.Location = new System.Drawing.Point(3, 3);
            this.groupBoxTimestamps.Name = "groupBoxTimestamps";
            this.groupBoxTimestamps.Size = new System.Drawing.Size(165, 229);
            this.groupBoxTimestamps.TabIndex = 3;
            this.groupBoxTimestamps.TabStop = false;
            this.groupBoxTimestamps.Text = "Spike Timestamps";
            // 
            // tabPageBursts
            // 
            this.tabPageBursts.Controls.Add(this.tableLayoutPanelBursts);
            this.tabPageBursts.Location = new System.Drawing.Point(124, 4);
            this.tabPageBursts.Name = "tabPageBursts";
            this.tabPageBursts.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageBursts.Size = new System.Drawing.Size(177, 291);
            this.tabPageBursts.TabIndex = 1;
            this.tabPageBursts.Text = "Bursts";
            this.tabPageBursts.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelBursts
            // 
            this.tableLayoutPanelBursts.ColumnCount = 1;
            this.tableLayoutPanelBursts.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelBursts.Controls.Add(this.buttonExportBursts, 0, 1);
            this.tableLayoutPanelBursts.Controls.Add(this.groupBoxBursts, 0, 0);
            this.tableLayoutPanelBursts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelBursts.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelBursts.Name = "tableLayoutPanelBursts";
            this.tableLayoutPanelBursts.RowCount = 2;
            this.tableLayoutPanelBursts.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelBursts.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelBursts.Size = new System.Drawing.Size(171, 285);
            this.tableLayoutPanelBursts.TabIndex = 1;
            // 
            // buttonExportBursts
            // 
            this.buttonExportBursts.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonExportBursts.Location = new System.Drawing.Point(10, 241);
            this.buttonExportBursts.Name = "buttonExportBursts";
            this.buttonExportBursts.Size = new System.Drawing.Size(150, 38);
            this.buttonExportBursts.TabIndex = 5;
            this.buttonExportBursts.Text = "Export Bursts";
            this.buttonExportBursts.UseVisualStyleBackColor = true;
            this.buttonExportBursts.Click += new System.EventHandler(this.OnButtonExportBurstsClick);
            // 
            // groupBoxBursts
            // 
            this.groupBoxBursts.Controls.Add(this.checkBoxSpikeRate);
            this.groupBoxBursts.Controls.Add(this.checkBoxSpikeCount);
            this.groupBoxBursts.Controls.Add(this.checkBoxDuration);
            this.groupBoxBursts.Controls.Add(this.checkBoxStartTimeStamp);
            this.groupBoxBursts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxBursts.Location = new System.Drawing.Point(3, 3);
            this.groupBoxBursts.Name = "groupBoxBursts";
            this.groupBoxBursts.Size = new System.Drawing.Size(165, 229);
            this.groupBoxBursts.TabIndex = 0;
            this.groupBoxBursts.TabStop = false;
            this.groupBoxBursts.Text = "Spike Bursts";
            // 
            // checkBoxSpikeRate
            // 
            this.checkBoxSpikeRate.AutoSize = true;
            this.checkBoxSpikeRate.Checked = true;
            this.checkBoxSpikeRate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSpikeRate.Location = new System.Drawing.Point(6, 98);
            this.checkBoxSpikeRate.Name = "checkBoxSpikeRate";
            this.checkBoxSpikeRate.Size = new System.Drawing.Size(106, 17);
            this.checkBoxSpikeRate.TabIndex = 3;
            this.checkBoxSpikeRate.Text = "Spike Frequency";
            this.checkBoxSpikeRate.UseVisualStyleBackColor = true;
            // 
            // checkBoxSpikeCount
            // 
            this.checkBoxSpikeCount.AutoSize = true;
            this.checkBoxSpikeCount.Checked = true;
            this.checkBoxSpikeCount.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSpikeCount.Location = new System.Drawing.Point(6, 75);
            this.checkBoxSpikeCount.Name = "checkBoxSpikeCount";
            this.checkBoxSpikeCount.Size = new System.Drawing.Size(84, 17);
            this.checkBoxSpikeCount.TabIndex = 2;
            this.checkBoxSpikeCount.Text = "Spike Count";
            this.checkBoxSpikeCount.UseVisualStyleBackColor = true;
            // 
            // checkBoxDuration
            // 
            this.checkBoxDuration.AutoSize = true;
            this.checkBoxDuration.Checked = true;
            this.checkBoxDuration.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDuration.Location = new System.Drawing.Point(6, 52);
            this.checkBoxDuration.Name = "checkBoxDuration";
            this.checkBoxDuration.Size = new System.Drawing.Size(66, 17);
            this.checkBoxDuration.TabIndex = 1;
            this.checkBoxDuration.Text = "Duration";
            this.checkBoxDuration.UseVisualStyleBackColor = true;
            // 
            // checkBoxStartTimeStamp
            // 
            this.checkBoxStartTimeStamp.AutoSize = true;
            this.checkBoxStartTimeStamp.Checked = true;
            this.checkBoxStartTimeStamp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxStartTimeStamp.Location = new System.Drawing.Point(6, 29);
            this.checkBoxStartTimeStamp.Name = "checkBoxStartTimeStamp";
            this.checkBoxStartTimeStamp.Size = new System.Drawing.Size(102, 17);
            this.checkBoxStartTimeStamp.TabIndex = 0;
            this.checkBoxStartTimeStamp.Text = "Start Timestamp";
            this.checkBoxStartTimeStamp.UseVisualStyleBackColor = true;
            // 
            // tabPageNetworkBursts
            // 
            this.tabPageNetworkBursts.Controls.Add(this.tableLayoutPanelNetworkBursts);
            this.tabPageNetworkBursts.Location = new System.Drawing.Point(124, 4);
            this.tabPageNetworkBursts.Name = "tabPageNetworkBursts";
            this.tabPageNetworkBursts.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageNetworkBursts.Size = new System.Drawing.Size(177, 291);
            this.tabPageNetworkBursts.TabIndex = 3;
            this.tabPageNetworkBursts.Text = "Network Bursts";
            this.tabPageNetworkBursts.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelNetworkBursts
            // 
            this.tableLayoutPanelNetworkBursts.ColumnCount = 1;
            this.tableLayoutPanelNetworkBursts.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelNetworkBursts.Controls.Add(this.buttonExportNetworkBursts, 0, 1);
            this.tableLayoutPanelNetworkBursts.Controls.Add(this.groupBoxNetworkBursts, 0, 0);
            this.tableLayoutPanelNetworkBursts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelNetworkBursts.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelNetworkBursts.Name = "tableLayoutPanelNetworkBursts";
            this.tableLayoutPanelNetworkBursts.RowCount = 2;
            this.tableLayoutPanelNetworkBursts.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelNetworkBursts.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelNetworkBursts.Size = new System.Drawing.Size(171, 285);
            this.tableLayoutPanelNetworkBursts.TabIndex = 2;
            // 
            // buttonExportNetworkBursts
            // 
            this.buttonExportNetworkBursts.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonExportNetworkBursts.Location = new System.Drawing.Point(10, 241);
            this.buttonExportNetworkBursts.Name = "buttonExportNetworkBursts";
            this.buttonExportNetworkBursts.Size = new System.Drawing.Size(150, 38);
            this.buttonExportNetworkBursts.TabIndex = 5;
            this.buttonExportNetworkBursts.Text = "Export Network Bursts";
            this.buttonExportNetworkBursts.UseVisualStyleBackColor = true;
            this.buttonExportNetworkBursts.Click += new System.EventHandler(this.OnButtonExportNetworkBurstsClick);
            // 
            // groupBoxNetworkBursts
            // 
            this.groupBoxNetworkBursts.Controls.Add(this.checkBoxNBSpikeFrequency);
            this.groupBoxNetworkBursts.Controls.Add(this.checkBoxNBSpikeCount);
            this.groupBoxNetworkBursts.Controls.Add(this.checkBoxNBDuration);
            this.groupBoxNetworkBursts.Controls.Add(this.checkBoxNBStartTimestamp);
            this.groupBoxNetworkBursts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxNetworkBursts.Location = new System.Drawing.Point(3, 3);
            this.groupBoxNetworkBursts.Name = "groupBoxNetworkBursts";
            this.groupBoxNetworkBursts.Size = new System.Drawing.Size(165, 229);
            this.groupBoxNetworkBursts.TabIndex = 0;
            this.groupBoxNetworkBursts.TabStop = false;
            this.groupBoxNetworkBursts.Text = "Network Bursts";
            // 
            // checkBoxNBSpikeFrequency
            // 
            this.checkBoxNBSpikeFrequency.AutoSize = true;
            this.checkBoxNBSpikeFrequency.Checked = true;
            this.checkBoxNBSpikeFrequency.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNBSpikeFrequency.Location = new System.Drawing.Point(6, 98);
            this.checkBoxNBSpikeFrequency.Name = "checkBoxNBSpikeFrequency";
            this.checkBoxNBSpikeFrequency.Size = new System.Drawing.Size(106, 17);
            this.checkBoxNBSpikeFrequency.TabIndex = 3;
            this.checkBoxNBSpikeFrequency.Text = "Spike Frequency";
            this.checkBoxNBSpikeFrequency.UseVisualStyleBackColor = true;
            // 
            // checkBoxNBSpikeCount
            // 
            this.checkBoxNBSpikeCount.AutoSize = true;
            this.checkBoxNBSpikeCount.Checked = true;
            this.checkBoxNBSpikeCount.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNBSpikeCount.Location = new System.Drawing.Point(6, 75);
            this.checkBoxNBSpikeCount.Name = "checkBoxNBSpikeCount";
            this.checkBoxNBSpikeCount.Size = new System.Drawing.Size(84, 17);
            this.checkBoxNBSpikeCount.TabIndex = 2;
            this.checkBoxNBSpikeCount.Text = "Spike Count";
            this.checkBoxNBSpikeCount.UseVisualStyleBackColor = true;
            // 
            // checkBoxNBDuration
            // 
            this.checkBoxNBDuration.AutoSize = true;
            this.checkBoxNBDuration.Checked = true;
            this.checkBoxNBDuration.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNBDuration.Location = new System.Drawing.Point(6, 52);
            this.checkBoxNBDuration.Name = "checkBoxNBDuration";
            this.checkBoxNBDuration.Size = new System.Drawing.Size(66, 17);
            this.checkBoxNBDuration.TabIndex = 1;
            this.checkBoxNBDuration.Text = "Duration";
            this.checkBoxNBDuration.UseVisualStyleBackColor = true;
            // 
            // checkBoxNBStartTimestamp
            // 
            this.checkBoxNBStartTimestamp.AutoSize = true;
            this.checkBoxNBStartTimestamp.Checked = true;
            this.checkBoxNBStartTimestamp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNBStartTimestamp.Location = new System.Drawing.Point(6, 29);
            this.checkBoxNBStartTimestamp.Name = "checkBoxNBStartTimestamp";
            this.checkBoxNBStartTimestamp.Size = new System.Drawing.Size(102, 17);
            this.checkBoxNBStartTimestamp.TabIndex = 0;
            this.checkBoxNBStartTimestamp.Text = "Start Timestamp";
            this.checkBoxNBStartTimestamp.UseVisualStyleBackColor = true;
            // 
            // tabPageDoseResponse
            // 
            this.tabPageDoseResponse.Controls.Add(this.tableLayoutPanel2);
            this.tabPageDoseResponse.Location = new System.Drawing.Point(124, 4);
            this.tabPageDoseResponse.Name = "tabPageDoseResponse";
            this.tabPageDoseResponse.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDoseResponse.Size = new System.Drawing.Size(177, 291);
            this.tabPageDoseResponse.TabIndex = 2;
            this.tabPageDoseResponse.Text = "Dose Response";
            this.tabPageDoseResponse.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.buttonDoseResponseNeuro, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.groupBoxDoseResponse, 0, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(171, 285);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // buttonDoseResponseNeuro
            // 
            this.buttonDoseResponseNeuro.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonDoseResponseNeuro.Location = new System.Drawing.Point(10, 241);
            this.buttonDoseResponseNeuro.Name = "buttonDoseResponseNeuro";
            this.buttonDoseResponseNeuro.Size = new System.Drawing.Size(150, 38);
            this.buttonDoseResponseNeuro.TabIndex = 6;
            this.buttonDoseResponseNeuro.Text = "Export Dose-Response";
            this.buttonDoseResponseNeuro.UseVisualStyleBackColor = true;
            this.buttonDoseResponseNeuro.Click += new System.EventHandler(this.OnButtonDoseResponseNeuroClick);
            // 
            // groupBoxDoseResponse
            // 
            this.groupBoxDoseResponse.Controls.Add(this.checkBoxDRNetworkBursts);
            this.groupBoxDoseResponse.Controls.Add(this.checkBoxDRBursts);
            this.groupBoxDoseResponse.Controls.Add(this.checkBoxDRSpikes);
            this.groupBoxDoseResponse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxDoseResponse.Location = new System.Drawing.Point(3, 3);
            this.groupBoxDoseResponse.Name = "groupBoxDoseResponse";
            this.groupBoxDoseResponse.Size = new System.Drawing.Size(165, 229);
            this.groupBoxDoseResponse.TabIndex = 0;
            this.groupBoxDoseResponse.TabStop = false;
            this.groupBoxDoseResponse.Text = "Dose-Response Results";
            // 
            // checkBoxDRNetworkBursts
            // 
            this.checkBoxDRNetworkBursts.AutoSize = true;
            this.checkBoxDRNetworkBursts.Checked = true;
            this.checkBoxDRNetworkBursts.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRNetworkBursts.Location = new System.Drawing.Point(9, 76);
            this.checkBoxDRNetworkBursts.Name = "checkBoxDRNetworkBursts";
            this.checkBoxDRNetworkBursts.Size = new System.Drawing.Size(98, 17);
            this.checkBoxDRNetworkBursts.TabIndex = 6;
            this.checkBoxDRNetworkBursts.Text = "Network Bursts";
            this.checkBoxDRNetworkBursts.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRBursts
            // 
            this.checkBoxDRBursts.AutoSize = true;
            this.checkBoxDRBursts.Checked = true;
            this.checkBoxDRBursts.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRBursts.Location = new System.Drawing.Point(9, 53);
            this.checkBoxDRBursts.Name = "checkBoxDRBursts";
            this.checkBoxDRBursts.Size = new System.Drawing.Size(55, 17);
            this.checkBoxDRBursts.TabIndex = 5;
            this.checkBoxDRBursts.Text = "Bursts";
            this.checkBoxDRBursts.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRSpikes
            // 
            this.checkBoxDRSpikes.AutoSize = true;
            this.checkBoxDRSpikes.Checked = true;
            this.checkBoxDRSpikes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRSpikes.Location = new System.Drawing.Point(9, 30);
            this.checkBoxDRSpikes.Name = "checkBoxDRSpikes";
            this.checkBoxDRSpikes.Size = new System.Drawing.Size(58, 17);
            this.checkBoxDRSpikes.TabIndex = 4;
            this.checkBoxDRSpikes.Text = "Spikes";
            this.checkBoxDRSpikes.UseVisualStyleBackColor = true;
            // 
            // tabControlCardio
            // 
            this.tabControlCardio.Alignment = System.Windows.Forms.TabAlignment.Left;
            this.tabControlCardio.Controls.Add(this.tabPageHeartbeat);
            this.tabControlCardio.Controls.Add(this.tabPageHeartbeat2D);
            this.tabControlCardio.Controls.Add(this.tabPageQT);
            this.tabControlCardio.Controls.Add(this.tabPageDoseResponseCardio);
            this.tabControlCardio.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
            this.tabControlCardio.ItemSize = new System.Drawing.Size(30, 120);
            this.tabControlCardio.Location = new System.Drawing.Point(0, 3);
            this.tabControlCardio.Multiline = true;
            this.tabControlCardio.Name = "tabControlCardio";
            this.tabControlCardio.SelectedIndex = 0;
            this.tabControlCardio.Size = new System.Drawing.Size(348, 217);
            this.tabControlCardio.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.tabControlCardio.TabIndex = 0;
            this.tabControlCardio.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnTabControlDrawItem);
            // 
            // tabPageHeartbeat
            // 
            this.tabPageHeartbeat.Controls.Add(this.tableLayoutPanelHeartbeats);
            this.tabPageHeartbeat.Location = new System.Drawing.Point(124, 4);
            this.tabPageHeartbeat.Name = "tabPageHeartbeat";
            this.tabPageHeartbeat.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageHeartbeat.Size = new System.Drawing.Size(220, 209);
            this.tabPageHeartbeat.TabIndex = 0;
            this.tabPageHeartbeat.Text = "Heartbeat";
            this.tabPageHeartbeat.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelHeartbeats
            // 
            this.tableLayoutPanelHeartbeats.ColumnCount = 1;
            this.tableLayoutPanelHeartbeats.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelHeartbeats.Controls.Add(this.buttonExportHeartBeats, 0, 1);
            this.tableLayoutPanelHeartbeats.Controls.Add(this.groupBoxNaPeaks, 0, 0);
            this.tableLayoutPanelHeartbeats.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelHeartbeats.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelHeartbeats.Name = "tableLayoutPanelHeartbeats";
            this.tableLayoutPanelHeartbeats.RowCount = 2;
            this.tableLayoutPanelHeartbeats.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelHeartbeats.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelHeartbeats.Size = new System.Drawing.Size(214, 203);
            this.tableLayoutPanelHeartbeats.TabIndex = 0;
            // 
            // buttonExportHeartBeats
            // 
            this.buttonExportHeartBeats.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonExportHeartBeats.Location = new System.Drawing.Point(32, 159);
            this.buttonExportHeartBeats.Name = "buttonExportHeartBeats";
            this.buttonExportHeartBeats.Size = new System.Drawing.Size(150, 38);
            this.buttonExportHeartBeats.TabIndex = 3;
            this.buttonExportHeartBeats.Text = "Export Heartbeats";
            this.buttonExportHeartBeats.UseVisualStyleBackColor = true;
            this.buttonExportHeartBeats.Click += new System.EventHandler(this.OnButtonExportHeartBeatsClick);
            // 
            // groupBoxNaPeaks
            // 
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBRRInterval);
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBAmplitude);
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBSlope);
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBDuration);
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBMaxSlope);
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBMin);
            this.groupBoxNaPeaks.Controls.Add(this.checkBoxHBMax);
            this.groupBoxNaPeaks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxNaPeaks.Location = new System.Drawing.Point(3, 3);
            this.groupBoxNaPeaks.Name = "groupBoxNaPeaks";
            this.groupBoxNaPeaks.Size = new System.Drawing.Size(208, 147);
            this.groupBoxNaPeaks.TabIndex = 1;
            this.groupBoxNaPeaks.TabStop = false;
            this.groupBoxNaPeaks.Text = "Na Peaks";
            // 
            // checkBoxHBRRInterval
            // 
            this.checkBoxHBRRInterval.AutoSize = true;
            this.checkBoxHBRRInterval.Checked = true;
            this.checkBoxHBRRInterval.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBRRInterval.Location = new System.Drawing.Point(6, 172);
            this.checkBoxHBRRInterval.Name = "checkBoxHBRRInterval";
            this.checkBoxHBRRInterval.Size = new System.Drawing.Size(80, 17);
            this.checkBoxHBRRInterval.TabIndex = 12;
            this.checkBoxHBRRInterval.Text = "RR Interval";
            this.checkBoxHBRRInterval.UseVisualStyleBackColor = true;
            // 
            // checkBoxHBAmplitude
            // 
            this.checkBoxHBAmplitude.AutoSize = true;
            this.checkBoxHBAmplitude.Checked = true;
            this.checkBoxHBAmplitude.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBAmplitude.Location = new System.Drawing.Point(6, 77);
            this.checkBoxHBAmplitude.Name = "checkBoxHBAmplitude";
            this.checkBoxHBAmplitude.Size = new System.Drawing.Size(140, 17);
            this.checkBoxHBAmplitude.TabIndex = 8;
            this.checkBoxHBAmplitude.Text = "Peak-to-Peak Amplitude";
            this.checkBoxHBAmplitude.UseVisualStyleBackColor = true;
            // 
            // checkBoxHBSlope
            // 
            this.checkBoxHBSlope.AutoSize = true;
            this.checkBoxHBSlope.Checked = true;
            this.checkBoxHBSlope.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBSlope.Location = new System.Drawing.Point(6, 125);
            this.checkBoxHBSlope.Name = "checkBoxHBSlope";
            this.checkBoxHBSlope.Size = new System.Drawing.Size(121, 17);
            this.checkBoxHBSlope.TabIndex = 10;
            this.checkBoxHBSlope.Text = "Peak-to-Peak Slope";
            this.checkBoxHBSlope.UseVisualStyleBackColor = true;
            // 
            // checkBoxHBDuration
            // 
            this.checkBoxHBDuration.AutoSize = true;
            this.checkBoxHBDuration.Checked = true;
            this.checkBoxHBDuration.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBDuration.Location = new System.Drawing.Point(6, 101);
            this.checkBoxHBDuration.Name = "checkBoxHBDuration";
            this.checkBoxHBDuration.Size = new System.Drawing.Size(134, 17);
            this.checkBoxHBDuration.TabIndex = 9;
            this.checkBoxHBDuration.Text = "Peak-to-Peak Duration";
            this.checkBoxHBDuration.UseVisualStyleBackColor = true;
            // 
            // checkBoxHBMaxSlope
            // 
            this.checkBoxHBMaxSlope.AutoSize = true;
            this.checkBoxHBMaxSlope.Checked = true;
            this.checkBoxHBMaxSlope.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBMaxSlope.Location = new System.Drawing.Point(6, 149);
            this.checkBoxHBMaxSlope.Name = "checkBoxHBMaxSlope";
            this.checkBoxHBMaxSlope.Size = new System.Drawing.Size(79, 17);
            this.checkBoxHBMaxSlope.TabIndex = 11;
            this.checkBoxHBMaxSlope.Text = "Max. Slope";
            this.checkBoxHBMaxSlope.UseVisualStyleBackColor = true;
            // 
            // checkBoxHBMin
            // 
            this.checkBoxHBMin.AutoSize = true;
            this.checkBoxHBMin.Checked = true;
            this.checkBoxHBMin.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBMin.Location = new System.Drawing.Point(6, 53);
            this.checkBoxHBMin.Name = "checkBoxHBMin";
            this.checkBoxHBMin.Size = new System.Drawing.Size(67, 17);
            this.checkBoxHBMin.TabIndex = 7;
            this.checkBoxHBMin.Text = "Minimum";
            this.checkBoxHBMin.UseVisualStyleBackColor = true;
            // 
            // checkBoxHBMax
            // 
            this.checkBoxHBMax.AutoSize = true;
            this.checkBoxHBMax.Checked = true;
            this.checkBoxHBMax.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxHBMax.Location = new System.Drawing.Point(6, 29);
            this.checkBoxHBMax.Name = "checkBoxHBMax";
            this.checkBoxHBMax.Size = new System.Drawing.Size(70, 17);
            this.checkBoxHBMax.TabIndex = 6;
            this.checkBoxHBMax.Text = "Maximum";
            this.checkBoxHBMax.UseVisualStyleBackColor = true;
            // 
            // tabPageHeartbeat2D
            // 
            this.tabPageHeartbeat2D.Controls.Add(this.tableLayoutPanelHB2D);
            this.tabPageHeartbeat2D.Location = new System.Drawing.Point(124, 4);
            this.tabPageHeartbeat2D.Name = "tabPageHeartbeat2D";
            this.tabPageHeartbeat2D.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageHeartbeat2D.Size = new System.Drawing.Size(220, 209);
            this.tabPageHeartbeat2D.TabIndex = 1;
            this.tabPageHeartbeat2D.Text = "Heartbeat 2D";
            this.tabPageHeartbeat2D.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelHB2D
            // 
            this.tableLayoutPanelHB2D.ColumnCount = 1;
            this.tableLayoutPanelHB2D.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelHB2D.Controls.Add(this.buttonExportHB2D, 0, 1);
            this.tableLayoutPanelHB2D.Controls.Add(this.groupBoxHB2D, 0, 0);
            this.tableLayoutPanelHB2D.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelHB2D.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelHB2D.Name = "tableLayoutPanelHB2D";
            this.tableLayoutPanelHB2D.RowCount = 2;
            this.tableLayoutPanelHB2D.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelHB2D.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelHB2D.Size = new System.Drawing.Size(214, 203);
            this.tableLayoutPanelHB2D.TabIndex = 0;
            // 
            // buttonExportHB2D
            // 
            this.buttonExportHB2D.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonExportHB2D.Location = new System.Drawing.Point(32, 159);
            this.buttonExportHB2D.Name = "buttonExportHB2D";
            this.buttonExportHB2D.Size = new System.Drawing.Size(150, 38);
            this.buttonExportHB2D.TabIndex = 4;
            this.buttonExportHB2D.Text = "Export 2D Heartbeat Data";
            this.buttonExportHB2D.UseVisualStyleBackColor = true;
            this.buttonExportHB2D.Click += new System.EventHandler(this.OnButtonExportHB2DClick);
            // 
            // groupBoxHB2D
            // 
            this.groupBoxHB2D.Controls.Add(this.checkBox2DVelocity);
            this.groupBoxHB2D.Controls.Add(this.checkBox2DActiveElectrodes);
            this.groupBoxHB2D.Controls.Add(this.checkBox2DTimeStamps);
            this.groupBoxHB2D.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxHB2D.Location = new System.Drawing.Point(3, 3);
            this.groupBoxHB2D.Name = "groupBoxHB2D";
            this.groupBoxHB2D.Size = new System.Drawing.Size(208, 147);
            this.groupBoxHB2D.TabIndex = 1;
            this.groupBoxHB2D.TabStop = false;
            this.groupBoxHB2D.Text = "2D Heartbeat Data";
            // 
            // checkBox2DActiveElectrodes
            // 
            this.checkBox2DActiveElectrodes.AutoSize = true;
            this.checkBox2DActiveElectrodes.Checked = true;
            this.checkBox2DActiveElectrodes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox2DActiveElectrodes.Location = new System.Drawing.Point(6, 29);
            this.checkBox2DActiveElectrodes.Name = "checkBox2DActiveElectrodes";
            this.checkBox2DActiveElectrodes.Size = new System.Drawing.Size(161, 17);
            this.checkBox2DActiveElectrodes.TabIndex = 11;
            this.checkBox2DActiveElectrodes.Text = "Number of Active Electrodes";
            this.checkBox2DActiveElectrodes.UseVisualStyleBackColor = true;
            // 
            // checkBox2DTimeStamps
            // 
            this.checkBox2DTimeStamps.AutoSize = true;
            this.checkBox2DTimeStamps.Checked = true;
            this.checkBox2DTimeStamps.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox2DTimeStamps.Location = new System.Drawing.Point(6, 77);
            this.checkBox2DTimeStamps.Name = "checkBox2DTimeStamps";
            this.checkBox2DTimeStamps.Size = new System.Drawing.Size(120, 17);
            this.checkBox2DTimeStamps.TabIndex = 10;
            this.checkBox2DTimeStamps.Text = "Electrode Latencies";
            this.checkBox2DTimeStamps.UseVisualStyleBackColor = true;
            // 
            // tabPageQT
            // 
            this.tabPageQT.Controls.Add(this.tableLayoutPanelQT);
            this.tabPageQT.Location = new System.Drawing.Point(124, 4);
            this.tabPageQT.Name = "tabPageQT";
            this.tabPageQT.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageQT.Size = new System.Drawing.Size(220, 209);
            this.tabPageQT.TabIndex = 2;
            this.tabPageQT.Text = "QT Interval";
            this.tabPageQT.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelQT
            // 
            this.tableLayoutPanelQT.ColumnCount = 1;
            this.tableLayoutPanelQT.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelQT.Controls.Add(this.buttonExportQT, 0, 1);
            this.tableLayoutPanelQT.Controls.Add(this.groupBoxQT, 0, 0);
            this.tableLayoutPanelQT.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelQT.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelQT.Name = "tableLayoutPanelQT";
            this.tableLayoutPanelQT.RowCount = 2;
            this.tableLayoutPanelQT.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelQT.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelQT.Size = new System.Drawing.Size(214, 203);
            this.tableLayoutPanelQT.TabIndex = 0;
            // 
            // buttonExportQT
            // 
            this.buttonExportQT.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonExportQT.Location = new System.Drawing.Point(32, 159);
            this.buttonExportQT.Name = "buttonExportQT";
            this.buttonExportQT.Size = new System.Drawing.Size(150, 38);
            this.buttonExportQT.TabIndex = 5;
            this.buttonExportQT.Text = "Export QT Interval Data";
            this.buttonExportQT.UseVisualStyleBackColor = true;
            this.buttonExportQT.Click += new System.EventHandler(this.OnButtonExportQTClick);
            // 
            // groupBoxQT
            // 
            this.groupBoxQT.Controls.Add(this.checkBoxQTAmplitude);
            this.groupBoxQT.Controls.Add(this.checkBoxQTTimeStamp);
            this.groupBoxQT.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxQT.Location = new System.Drawing.Point(3, 3);
            this.groupBoxQT.Name = "groupBoxQT";
            this.groupBoxQT.Size = new System.Drawing.Size(208, 147);
            this.groupBoxQT.TabIndex = 1;
            this.groupBoxQT.TabStop = false;
            this.groupBoxQT.Text = "QT from Averages";
            // 
            // checkBoxQTAmplitude
            // 
            this.checkBoxQTAmplitude.AutoSize = true;
            this.checkBoxQTAmplitude.Checked = true;
            this.checkBoxQTAmplitude.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxQTAmplitude.Location = new System.Drawing.Point(6, 53);
            this.checkBoxQTAmplitude.Name = "checkBoxQTAmplitude";
            this.checkBoxQTAmplitude.Size = new System.Drawing.Size(131, 17);
            this.checkBoxQTAmplitude.TabIndex = 3;
            this.checkBoxQTAmplitude.Text = "T Detection Amplitude";
            this.checkBoxQTAmplitude.UseVisualStyleBackColor = true;
            // 
            // checkBoxQTTimeStamp
            // 
            this.checkBoxQTTimeStamp.AutoSize = true;
            this.checkBoxQTTimeStamp.Checked = true;
            this.checkBoxQTTimeStamp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxQTTimeStamp.Location = new System.Drawing.Point(6, 29);
            this.checkBoxQTTimeStamp.Name = "checkBoxQTTimeStamp";
            this.checkBoxQTTimeStamp.Size = new System.Drawing.Size(136, 17);
            this.checkBoxQTTimeStamp.TabIndex = 2;
            this.checkBoxQTTimeStamp.Text = "T Detection Timestamp";
            this.checkBoxQTTimeStamp.UseVisualStyleBackColor = true;
            // 
            // tabPageDoseResponseCardio
            // 
            this.tabPageDoseResponseCardio.Controls.Add(this.tableLayoutPanelDRCardio);
            this.tabPageDoseResponseCardio.Location = new System.Drawing.Point(124, 4);
            this.tabPageDoseResponseCardio.Name = "tabPageDoseResponseCardio";
            this.tabPageDoseResponseCardio.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDoseResponseCardio.Size = new System.Drawing.Size(220, 209);
            this.tabPageDoseResponseCardio.TabIndex = 3;
            this.tabPageDoseResponseCardio.Text = "Dose Response";
            this.tabPageDoseResponseCardio.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelDRCardio
            // 
            this.tableLayoutPanelDRCardio.ColumnCount = 1;
            this.tableLayoutPanelDRCardio.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelDRCardio.Controls.Add(this.buttonDoseResponseCardio, 0, 1);
            this.tableLayoutPanelDRCardio.Controls.Add(this.groupBoxDRCardio, 0, 0);
            this.tableLayoutPanelDRCardio.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelDRCardio.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelDRCardio.Name = "tableLayoutPanelDRCardio";
            this.tableLayoutPanelDRCardio.RowCount = 2;
            this.tableLayoutPanelDRCardio.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelDRCardio.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelDRCardio.Size = new System.Drawing.Size(214, 203);
            this.tableLayoutPanelDRCardio.TabIndex = 0;
            // 
            // buttonDoseResponseCardio
            // 
            this.buttonDoseResponseCardio.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonDoseResponseCardio.Location = new System.Drawing.Point(32, 159);
            this.buttonDoseResponseCardio.Name = "buttonDoseResponseCardio";
            this.buttonDoseResponseCardio.Size = new System.Drawing.Size(150, 38);
            this.buttonDoseResponseCardio.TabIndex = 6;
            this.buttonDoseResponseCardio.Text = "Export Dose-Response";
            this.buttonDoseResponseCardio.UseVisualStyleBackColor = true;
            this.buttonDoseResponseCardio.Click += new System.EventHandler(this.OnButtonDoseResponseCardioClick);
            // 
            // groupBoxDRCardio
            // 
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDRRRIntervalCV);
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDRPeak2Peak);
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDRRRInterval);
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDRSlope);
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDRFPDuration);
            this.groupBoxDRCardio.Controls.Add(this.checkBoxDR2DVelocity);
            this.groupBoxDRCardio.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxDRCardio.Location = new System.Drawing.Point(3, 3);
            this.groupBoxDRCardio.Name = "groupBoxDRCardio";
            this.groupBoxDRCardio.Size = new System.Drawing.Size(208, 147);
            this.groupBoxDRCardio.TabIndex = 0;
            this.groupBoxDRCardio.TabStop = false;
            this.groupBoxDRCardio.Text = "Dose-Response Results";
            // 
            // checkBoxDRRRIntervalCV
            // 
            this.checkBoxDRRRIntervalCV.AutoSize = true;
            this.checkBoxDRRRIntervalCV.Checked = true;
            this.checkBoxDRRRIntervalCV.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRRRIntervalCV.Location = new System.Drawing.Point(9, 89);
            this.checkBoxDRRRIntervalCV.Name = "checkBoxDRRRIntervalCV";
            this.checkBoxDRRRIntervalCV.Size = new System.Drawing.Size(97, 17);
            this.checkBoxDRRRIntervalCV.TabIndex = 9;
            this.checkBoxDRRRIntervalCV.Text = "CV RR Interval";
            this.checkBoxDRRRIntervalCV.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRPeak2Peak
            // 
            this.checkBoxDRPeak2Peak.AutoSize = true;
            this.checkBoxDRPeak2Peak.Checked = true;
            this.checkBoxDRPeak2Peak.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRPeak2Peak.Location = new System.Drawing.Point(9, 113);
            this.checkBoxDRPeak2Peak.Name = "checkBoxDRPeak2Peak";
            this.checkBoxDRPeak2Peak.Size = new System.Drawing.Size(170, 17);
            this.checkBoxDRPeak2Peak.TabIndex = 7;
            this.checkBoxDRPeak2Peak.Text = "Mean Peak-to-Peak Amplitude";
            this.checkBoxDRPeak2Peak.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRRRInterval
            // 
            this.checkBoxDRRRInterval.AutoSize = true;
            this.checkBoxDRRRInterval.Checked = true;
            this.checkBoxDRRRInterval.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRRRInterval.Location = new System.Drawing.Point(9, 66);
            this.checkBoxDRRRInterval.Name = "checkBoxDRRRInterval";
            this.checkBoxDRRRInterval.Size = new System.Drawing.Size(110, 17);
            this.checkBoxDRRRInterval.TabIndex = 6;
            this.checkBoxDRRRInterval.Text = "Mean RR Interval";
            this.checkBoxDRRRInterval.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRSlope
            // 
            this.checkBoxDRSlope.AutoSize = true;
            this.checkBoxDRSlope.Checked = true;
            this.checkBoxDRSlope.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRSlope.Location = new System.Drawing.Point(9, 43);
            this.checkBoxDRSlope.Name = "checkBoxDRSlope";
            this.checkBoxDRSlope.Size = new System.Drawing.Size(83, 17);
            this.checkBoxDRSlope.TabIndex = 5;
            this.checkBoxDRSlope.Text = "Mean Slope";
            this.checkBoxDRSlope.UseVisualStyleBackColor = true;
            // 
            // checkBoxDRFPDuration
            // 
            this.checkBoxDRFPDuration.AutoSize = true;
            this.checkBoxDRFPDuration.Checked = true;
            this.checkBoxDRFPDuration.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDRFPDuration.Location = new System.Drawing.Point(9, 19);
            this.checkBoxDRFPDuration.Name = "checkBoxDRFPDuration";
            this.checkBoxDRFPDuration.Size = new System.Drawing.Size(82, 17);
            this.checkBoxDRFPDuration.TabIndex = 4;
            this.checkBoxDRFPDuration.Text = "FP Duration";
            this.checkBoxDRFPDuration.UseVisualStyleBackColor = true;
            // 
            // checkBox2DVelocity
            // 
            this.checkBox2DVelocity.AutoSize = true;
            this.checkBox2DVelocity.Checked = true;
            this.checkBox2DVelocity.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox2DVelocity.Location = new System.Drawing.Point(6, 53);
            this.checkBox2DVelocity.Name = "checkBox2DVelocity";
            this.checkBox2DVelocity.Size = new System.Drawing.Size(120, 17);
            this.checkBox2DVelocity.TabIndex = 12;
            this.checkBox2DVelocity.Text = "Conduction Velocity";
            this.checkBox2DVelocity.UseVisualStyleBackColor = true;
            // 
            // checkBoxDR2DVelocity
            // 
            this.checkBoxDR2DVelocity.AutoSize = true;
            this.checkBoxDR2DVelocity.Checked = true;
            this.checkBoxDR2DVelocity.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDR2DVelocity.Location = new System.Drawing.Point(9, 136);
            this.checkBoxDR2DVelocity.Name = "checkBoxDR2DVelocity";
            this.checkBoxDR2DVelocity.Size = new System.Drawing.Size(120, 17);
            this.checkBoxDR2DVelocity.TabIndex = 12;
            this.checkBoxDR2DVelocity.Text = "Mean Velocity";
            this.checkBoxDR2DVelocity.UseVisualStyleBackColor = true;
            // 
            // ExportResultsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1071, 332);
            this.Controls.Add(this.tableLayoutPanelOuter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportResultsDlg";
            this.Text = "Export Results";
            this.Load += new System.EventHandler(this.OnExportResultsDlgLoad);
            this.tableLayoutPanelOuter.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panelNeuro.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.tabControlNeuro.ResumeLayout(false);
            this.tabPageTimeStamps.ResumeLayout(false);
            this.tableLayoutPanelSpikes.ResumeLayout(false);
            this.tabPageBursts.ResumeLayout(false);
            this.tableLayoutPanelBursts.ResumeLayout(false);
            this.groupBoxBursts.ResumeLayout(false);
            this.groupBoxBursts.PerformLayout();
            this.tabPageNetworkBursts.ResumeLayout(false);
            this.tableLayoutPanelNetworkBursts.ResumeLayout(false);
            this.groupBoxNetworkBursts.ResumeLayout(false);
            this.groupBoxNetworkBursts.PerformLayout();
            this.tabPageDoseResponse.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.groupBoxDoseResponse.ResumeLayout(false);
            this.groupBoxDoseResponse.PerformLayout();
            this.tabControlCardio.ResumeLayout(false);
            this.tabPageHeartbeat.ResumeLayout(false);
            this.tableLayoutPanelHeartbeats.ResumeLayout(false);
            this.groupBoxNaPeaks.ResumeLayout(false);
            this.groupBoxNaPeaks.PerformLayout();
            this.tabPageHeartbeat2D.ResumeLayout(false);
            this.tableLayoutPanelHB2D.ResumeLayout(false);
            this.groupBoxHB2D.ResumeLayout(false);
            this.groupBoxHB2D.PerformLayout();
            this.tabPageQT.ResumeLayout(false);
            this.tableLayoutPanelQT.ResumeLayout(false);
            this.groupBoxQT.ResumeLayout(false);
            this.groupBoxQT.PerformLayout();
            this.tabPageDoseResponseCardio.ResumeLayout(false);
            this.tableLayoutPanelDRCardio.ResumeLayout(false);
            this.groupBoxDRCardio.ResumeLayout(false);
            this.groupBoxDRCardio.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Controls created by InitializeComponent. The check boxes among them are the only source
        /// of the flags copied into each export configuration.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOuter;
        private System.Windows.Forms.TabControl tabControlCardio;
        private System.Windows.Forms.TabPage tabPageHeartbeat;
        private System.Windows.Forms.TabPage tabPageHeartbeat2D;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// The electrode selection control shared by all tabs; every export reads its current
        /// selection.
        /// </summary>
        private Branelor.Multiwell.GUI.SettingsDialogs.MultiwellElectrodeSelection multiwellElectrodeSelection;
        private System.Windows.Forms.Panel panel2;
        /// <summary>
        /// Holds the neuro tab set; Initialize toggles its visibility and docking against
        /// tabControlCardio.
        /// </summary>
        private System.Windows.Forms.Panel panelNeuro;
        private System.Windows.Forms.TabPage tabPageQT;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelHeartbeats;
        private System.Windows.Forms.GroupBox groupBoxNaPeaks;
        private System.Windows.Forms.CheckBox checkBoxHBAmplitude;
        private System.Windows.Forms.CheckBox checkBoxHBSlope;
        private System.Windows.Forms.CheckBox checkBoxHBDuration;
        private System.Windows.Forms.CheckBox checkBoxHBMaxSlope;
        private System.Windows.Forms.CheckBox checkBoxHBMin;
        private System.Windows.Forms.CheckBox checkBoxHBMax;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelHB2D;
        private System.Windows.Forms.GroupBox groupBoxHB2D;
        private System.Windows.Forms.CheckBox checkBox2DActiveElectrodes;
        private System.Windows.Forms.CheckBox checkBox2DTimeStamps;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelQT;
        private System.Windows.Forms.GroupBox groupBoxQT;
        private System.Windows.Forms.CheckBox checkBoxQTAmplitude;
        private System.Windows.Forms.CheckBox checkBoxQTTimeStamp;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.CheckBox checkBoxHBRRInterval;
        private System.Windows.Forms.TabControl tabControlNeuro;
        private System.Windows.Forms.TabPage tabPageTimeStamps;
        private System.Windows.Forms.GroupBox groupBoxTimestamps;
        private System.Windows.Forms.TabPage tabPageBursts;
        private System.Windows.Forms.GroupBox groupBoxBursts;
        private System.Windows.Forms.CheckBox checkBoxSpikeRate;
        private System.Windows.Forms.CheckBox checkBoxSpikeCount;
        private System.Windows.Forms.CheckBox checkBoxDuration;
        private System.Windows.Forms.CheckBox checkBoxStartTimeStamp;
        private System.Windows.Forms.TabPage tabPageDoseResponse;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSpikes;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelBursts;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.GroupBox groupBoxDoseResponse;
        private System.Windows.Forms.CheckBox checkBoxDRNetworkBursts;
        private System.Windows.Forms.CheckBox checkBoxDRBursts;
        private System.Windows.Forms.CheckBox checkBoxDRSpikes;
        private System.Windows.Forms.TabPage tabPageDoseResponseCardio;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelDRCardio;
        private System.Windows.Forms.GroupBox groupBoxDRCardio;
        private System.Windows.Forms.CheckBox checkBoxDRPeak2Peak;
        private System.Windows.Forms.CheckBox checkBoxDRRRInterval;
        private System.Windows.Forms.CheckBox checkBoxDRSlope;
        private System.Windows.Forms.CheckBox checkBoxDRFPDuration;
        private System.Windows.Forms.CheckBox checkBoxDRRRIntervalCV;
        private System.Windows.Forms.TabPage tabPageNetworkBursts;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelNetworkBursts;
        private System.Windows.Forms.GroupBox groupBoxNetworkBursts;
        private System.Windows.Forms.CheckBox checkBoxNBDuration;
        private System.Windows.Forms.CheckBox checkBoxNBStartTimestamp;
        private System.Windows.Forms.Button buttonExportBursts;
        private System.Windows.Forms.Button buttonExportNetworkBursts;
        private System.Windows.Forms.Button buttonDoseResponseNeuro;
        private System.Windows.Forms.Button buttonExportSpikes;
        private System.Windows.Forms.Button buttonExportHeartBeats;
        private System.Windows.Forms.Button buttonExportHB2D;
        private System.Windows.Forms.Button buttonExportQT;
        private System.Windows.Forms.Button buttonDoseResponseCardio;
        private System.Windows.Forms.CheckBox checkBoxNBSpikeFrequency;
        private System.Windows.Forms.CheckBox checkBoxNBSpikeCount;
        /// <summary>
        /// Sits in the Heartbeat 2D group box, while checkBoxDR2DVelocity sits in the cardio
        /// dose-response group; the two are read by different handlers.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBox2DVelocity;
        private System.Windows.Forms.CheckBox checkBoxDR2DVelocity;
        #endregion
    }
}
