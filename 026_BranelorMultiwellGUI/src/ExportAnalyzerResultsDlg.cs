/*
 * Dialog that lets the user pick electrodes per well and a set of result columns, then raises
 * EvtExport with a typed export configuration instead of writing anything itself. The constructor
 * shows either the cardio or the neuro tab set, based on the application in the settings. Load
 * then fills the electrode selection control from the settings and the results. Each export button
 * builds its own ExportConfiguration subclass from that tab's check boxes plus the channels
 * gathered by GetSelectedChannels, and hands it to SignalExport. Closing the form calls Finish on
 * the selection control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.GUI.SettingsDialogs;
using GalmeNex;

namespace Branelor.Multiwell.GUI
{
    public partial class ExportAnalyzerResultsDlg : Form
    {
        /// <summary>
        /// Event payload for EvtExport. Handlers receive the configuration typed as the base
        /// ExportConfiguration, so its concrete subclass is what tells them which export was
        /// requested.
        /// </summary>
        public class ExportEventArgs : EventArgs
        {
            public ExportConfiguration ExportConfig { get; private set; }

            public ExportEventArgs(ExportConfiguration exportConfig)
            {
                this.ExportConfig = exportConfig;
            }
        }

        /// <summary>
        /// Raised once per export button click. The dialog does no exporting itself, so with no
        /// subscriber a click has no effect.
        /// </summary>
        public event EventHandler<ExportEventArgs> EvtExport;

        /// <summary>
        /// Read in the constructor to choose the cardio or neuro tabs and whether PSTH is offered,
        /// and in Load to seed the electrode selection.
        /// </summary>
        private readonly AnalyzerSettingsCollection settings;
        /// <summary>
        /// Only its SelectedChannels are used, passed to the selection control when the dialog
        /// loads.
        /// </summary>
        private readonly ResultsCompound results;

        public ExportAnalyzerResultsDlg(AnalyzerSettingsCollection settings, ResultsCompound results)
        {
            // Manual start position is needed; otherwise Windows Forms ignores the Location
            // assigned on the next line.
            this.StartPosition = FormStartPosition.Manual;
            // Show the form e.g where the mouse is
            this.Location = MousePosition;
            this.settings = settings;
            this.results = results;
            this.InitializeComponent();

            // This has to run after InitializeComponent. The designer sets MultiSelect to false,
            // and setting it earlier would be overwritten.
            this.experimentElectrodeSelection.MultiSelect = true;
            // Group 0 is the only group set up here, and GetSelectedChannels reads only index 0 of
            // each well's groups.
            this.experimentElectrodeSelection.SetElectrodeGroup(0, Color.Red, "", "");

            // Only one tab control is visible at a time. Docking the visible one to Fill lets it
            // take all of panel2, whatever its designer size and location.
            if (settings.Application == MultiwellSettings.enApplication.Cardio)
            {
                this.tabControlNeuro.Visible = false;
                this.tabControlCardio.Visible = true;
                this.tabControlCardio.Dock = DockStyle.Fill;
            }
            else
            {
                this.tabControlCardio.Visible = false;
                this.tabControlNeuro.Visible = true;
                this.tabControlNeuro.Dock = DockStyle.Fill;

                // With triggered analysis disabled (time series) the PSTH tab is removed, so its export button
                // cannot be reached.
                if (settings.GetTriggeredAnalysis() == enAnalysisTriggerSource.Disabled)
                {
                    this.tabControlNeuro.TabPages.Remove(this.tabPagePSTH);
                }
            }
        }

        /// <summary>
        /// Copies the seven heartbeat check boxes into a HeartbeatExportConfiguration. All of them
        /// start checked in the designer.
        /// </summary>
        private void OnButtonExportHeartBeatsClick(object sender, EventArgs e)
        {
            HeartbeatExportConfiguration config = new HeartbeatExportConfiguration();
            config.ExportedChannels = this.GetSelectedChannels();

            config.MaxSlope = this.checkBoxHBMaxSlope.Checked;
            config.Maximum = this.checkBoxHBMax.Checked;
            config.Minimum = this.checkBoxHBMin.Checked;
            config.PeakToPeakAmplitude = this.checkBoxHBAmplitude.Checked;
            config.PeakToPeakDuration = this.checkBoxHBDuration.Checked;
            config.PeakToPeakSlope = this.checkBoxHBSlope.Checked;
            config.RRInterval = this.checkBoxHBRRInterval.Checked;

            this.SignalExport(config);
        }

        /// <summary>
        /// The "Electrode Latencies" box feeds ElectrodeLatencies, even though its field name says
        /// time stamps.
        /// </summary>
        private void OnButtonExportHB2DClick(object sender, EventArgs e)
        {
            Heartbeat2DExportConfiguration config = new Heartbeat2DExportConfiguration();
            config.ExportedChannels = this.GetSelectedChannels();

            config.ElectrodeLatencies = this.checkBox2DTimeStamps.Checked;
            config.NumberOfActiveElectrodes = this.checkBox2DActiveElectrodes.Checked;
            config.ConductionVelocity = this.checkBox2DVelocity.Checked;

            this.SignalExport(config);
        }

        private void OnButtonExportQTClick(object sender, EventArgs e)
        {
            QTIntervalExportConfiguration config = new QTIntervalExportConfiguration();
            config.ExportedChannels = this.GetSelectedChannels();
            config.QTTimeStamp = this.checkBoxQTTimeStamp.Checked;
            config.QTAmplitude = this.checkBoxQTAmplitude.Checked;

            this.SignalExport(config);
        }

        /// <summary>
        /// Each of the eight cardio dose-response boxes maps to exactly one flag of the summary
        /// configuration.
        /// </summary>
        private void OnButtonDoseResponseCardioClick(object sender, EventArgs e)
        {
            CardioSummaryExportConfiguration config = new CardioSummaryExportConfiguration();
            config.ExportedChannels = this.GetSelectedChannels();

            config.FPDuration = this.checkBoxDRFPDuration.Checked;
            config.PeakToPeak = this.checkBoxDRPeak2Peak.Checked;
            config.RRInterval = this.checkBoxDRRRInterval.Checked;
            config.RRIntervalCV = this.checkBoxDRRRIntervalCV.Checked;
            config.Slope = this.checkBoxDRSlope.Checked;
            config.ActiveChannels = this.checkBoxDRActiveChannelsCardio.Checked;
            config.MinMax = this.checkBoxDRMinMax.Checked;
            config.ConductionVelocity = this.checkBoxDR2DVelocity.Checked;

            this.SignalExport(config);
        }

        /// <summary>
        /// The CiPA tab has no options, so only the selected channels are carried.
        /// </summary>
        private void OnButtonExportCipaClick(object sender, EventArgs e)
        {
            CipaExportConfiguration cfg = new CipaExportConfiguration();
            cfg.ExportedChannels = this.GetSelectedChannels();
            this.SignalExport(cfg);
        }

        private void OnButtonExportSpikesClick(object sender, EventArgs e)
        {
            SpikeExportConfiguration config = new SpikeExportConfiguration();
            config.ExportedChannels = this.GetSelectedChannels();

            config.TimeStamps = this.checkBoxSpikeTimestamp.Checked;
            config.Maximum = this.checkBoxSpikeMaxAmplitude.Checked;
            config.Minimum = this.checkBoxSpikeMinAmplitude.Checked;
            config.PeakToPeak = this.checkBoxSpikePeakToPeak.Checked;

            this.SignalExport(config);
        }

        private void OnButtonExportBurstsClick(object sender, EventArgs e)
        {
            BurstExportConfiguration config = new BurstExportConfiguration();
            config.ExportedChannels = this.GetSelectedChannels();

            config.Duration = this.checkBoxDuration.Checked;
            config.SpikeCount = this.checkBoxSpikeCount.Checked;
            config.SpikeRate = this.checkBoxSpikeRate.Checked;
            config.StartTimeStamp = this.checkBoxStartTimeStamp.Checked;

            this.SignalExport(config);
        }

        private void OnButtonExportNetworkBurstsClick(object sender, EventArgs e)
        {
            NetworkBurstsExportConfiguration config = new NetworkBurstsExportConfiguration();
            config.ExportedChannels = this.GetSelectedChannels();

            config.StartTimeStamp = this.checkBoxNBStartTimestamp.Checked;
            config.Duration = this.checkBoxNBDuration.Checked;
            config.SpikeCount = this.checkBoxNBSpikeCount.Checked;
            config.SpikeRate = this.checkBoxNBSpikeFrequency.Checked;

            this.SignalExport(config);
        }

        /// <summary>
        /// Unlike the other handlers, one check box drives several flags here. The Bursts box sets
        /// all six burst metrics, Spikes sets both spike metrics, and Network Bursts sets all six
        /// network burst metrics, so they cannot be chosen one by one.
        /// </summary>
        private void OnButtonDoseResponseNeuroClick(object sender, EventArgs e)
        {
            NeuroSummaryExportConfiguration config = new NeuroSummaryExportConfiguration();
            config.ExportedChannels = this.GetSelectedChannels();

            config.BurstCount = this.checkBoxDRBursts.Checked;
            config.BurstDuration = this.checkBoxDRBursts.Checked;
            config.BurstSpikeCount = this.checkBoxDRBursts.Checked;
            config.BurstSpikeRate = this.checkBoxDRBursts.Checked;
            config.InterburstInterval = this.checkBoxDRBursts.Checked;
            config.PercentageSpikesInBurst = this.checkBoxDRBursts.Checked;

            config.SpikeCount = this.checkBoxDRSpikes.Checked;
            config.SpikeRate = this.checkBoxDRSpikes.Checked;

            config.NetworkBurstCount = this.checkBoxDRNetworkBursts.Checked;
            config.NetworkBurstDuration = this.checkBoxDRNetworkBursts.Checked;
            config.NetworkBurstSpikeCount = this.checkBoxDRNetworkBursts.Checked;
            config.NetworkBurstSpikeRate = this.checkBoxDRNetworkBursts.Checked;
            config.NetworkInterburstInterval = this.checkBoxDRNetworkBursts.Checked;
            config.PercentageSpikesInNetworkBurst = this.checkBoxDRNetworkBursts.Checked;
            
            config.ActiveChannels = this.checkBoxDRActiveChannelsNeuro.Checked;

            this.SignalExport(config);
        }

        /// <summary>
        /// The radio buttons choose the configuration type. In trace mode the six Min-Max check
        /// boxes are ignored; OnRadioButtonTraceCheckedChanged also disables them then. Aggregated
        /// is the designer default.
        /// </summary>
        private void OnButtonMinMaxClick(object sender, EventArgs e)
        {
            if(this.radioButtonTrace.Checked == true)
            {
                MinMaxTraceExportConfiguration config = new MinMaxTraceExportConfiguration();
                config.ExportedChannels = this.GetSelectedChannels();
                this.SignalExport(config);
            }
            else
            {
                MinMaxAggregatedExportConfiguration config = new MinMaxAggregatedExportConfiguration();
                config.ExportedChannels = this.GetSelectedChannels();

                config.Min = this.checkBoxMinMaxMin.Checked;
                config.Max = this.checkBoxMinMaxMax.Checked;
                config.MinTimestamp = this.checkBoxMinMaxMinTS.Checked;
                config.MaxTimestamp = this.checkBoxMinMaxMaxTS.Checked;
                config.Difference = this.checkBoxMinMaxDifference.Checked;
                config.Samples = this.checkBoxMinMaxSamples.Checked;

                this.SignalExport(config);
            }
        }

        private void OnButtonExportPsthClick(object sender, EventArgs e)
        {
            PSTHExportConfiguration config = new PSTHExportConfiguration();
            config.ExportedChannels = this.GetSelectedChannels();

            config.TraceCount = this.checkBoxPSTHTraceCount.Checked;
            config.TotalSpikeCount = this.checkBoxPSTHSpikeCount.Checked;
            config.MeanSpikeCount = this.checkBoxPSTHMeanSpikeCount.Checked;
            config.SpikesPerSecond = this.checkBoxPSTHSpikesPerSecond.Checked;

            this.SignalExport(config);
        }

        /// <summary>
        /// Wraps the configuration in ExportEventArgs and raises it synchronously. The
        /// null-conditional call means no subscriber equals no action, and no error is raised.
        /// </summary>
        private void SignalExport(ExportConfiguration config)
        {
            EvtExport?.Invoke(this, new ExportEventArgs(config));
        }

        /// <summary>
        /// Builds well to channel ID lists from group 0 of the selection control. A well is skipped
        /// when it has no groups, when group 0 is empty, or when its ExperimentGuid is Guid.Empty.
        /// For example, a well with electrodes of channel IDs 3 and 7 in group 0 yields an entry
        /// with [3, 7]. A well with an empty group 0 yields no entry, so the result can be an empty
        /// dictionary.
        /// </summary>
        private Dictionary<WellIdentifier, List<int>> GetSelectedChannels()
        {
            var channels = new Dictionary<WellIdentifier, List<int>>();

            foreach (WellIdentifier wellId in this.experimentElectrodeSelection.SelectedElectrodes.Keys)
            {
                if (this.experimentElectrodeSelection.SelectedElectrodes[wellId].Count > 0 &&
                    this.experimentElectrodeSelection.SelectedElectrodes[wellId][0].Count > 0 &&
                    wellId.ExperimentGuid != Guid.Empty)
                {
                    channels.Add(wellId, new List<int>());

                    foreach (InfoElectrode el in this.experimentElectrodeSelection.SelectedElectrodes[wellId][0])
                    {
                        channels[wellId].Add(el.ChannelID);
                    }
                }
            }
            return channels;
        }

        private void OnExportResultsDlgLoad(object sender, EventArgs e)
        {
            // Initialize runs first, because the calls below set selections on the control it
            // prepares. It is given the recording electrode type, the settings and the channels
            // stored in the results.
            this.experimentElectrodeSelection.Initialize(
                BaseMultiwellElectrodeSelection.enElectrodeType.Recording, settings, results.SelectedChannels);
            // Both values override the designer defaults, and they are set after Initialize.
            this.experimentElectrodeSelection.ButtonSelectAllVisible = true;
            this.experimentElectrodeSelection.AllowWellActiveStateChange = false;

            // Ensures that, across all analyzer settings, only the very first well met is passed
            // to SelectWellAndElectrodes with its recording electrodes.
            bool firstWellHandled = false;
            foreach (AnalyzerSettings analyzerSetting in settings.Values)
            {
                // A fresh dictionary is made per analyzer setting, holding an empty group 0. It is
                // then passed for every well of that setting.
                var selectedElectrodes = new Dictionary<int, List<InfoElectrode>>();
                selectedElectrodes.Add(0, new List<InfoElectrode>());

                foreach(WellIdentifier well in analyzerSetting.Wells)
                {
                    InfoWell infoWell = analyzerSetting.Plate.Wells[well.ID];
                    this.experimentElectrodeSelection.SetSelectedElectrodes(well, selectedElectrodes);
                    if (!firstWellHandled)
                    {
                        this.experimentElectrodeSelection.SelectWellAndElectrodes(
                            well,
                            infoWell.RecordingElectrodes,
                            selectedElectrodes, 
                            true);
                        firstWellHandled = true;
                    }
                }
            }
            // Called once, after every well has been seeded.
            this.experimentElectrodeSelection.ClearHistory();
        }

        /// <summary>
        /// Lets the selection control complete its work whenever the form closes, whether or not an
        /// export was raised.
        /// </summary>
        private void OnExportAnalyzerResultsDlgFormClosing(object sender, FormClosingEventArgs e)
        {
            this.experimentElectrodeSelection.Finish();
        }

        /// <summary>
        /// Only radioButtonTrace is wired to this handler. CheckedChanged also fires when Trace is
        /// unchecked by selecting Aggregated, so this one handler covers both directions: Trace
        /// checked disables the six boxes, and Aggregated re-enables them.
        /// </summary>
        private void OnRadioButtonTraceCheckedChanged(object sender, EventArgs e)
        {
            var aggEnabled = !this.radioButtonTrace.Checked;
            this.checkBoxMinMaxMin.Enabled = aggEnabled;
            this.checkBoxMinMaxMax.Enabled = aggEnabled;
            this.checkBoxMinMaxMinTS.Enabled = aggEnabled;
            this.checkBoxMinMaxMaxTS.Enabled = aggEnabled;
            this.checkBoxMinMaxDifference.Enabled = aggEnabled;
            this.checkBoxMinMaxSamples.Enabled = aggEnabled;
        }

        /// <summary>
        /// Both tab controls use owner-drawn, left-aligned fixed tabs, so their captions are drawn
        /// here rather than by the control. The selected tab is drawn in bold and the others in the
        /// control's font.
        /// </summary>
        private void OnTabControlDrawItem(object sender, DrawItemEventArgs e)
        {
            Graphics g = e.Graphics;

            TabControl tc = sender as TabControl;
            if (tc != null)
            {
                // e.Index is the index of the tab being drawn. It refers to the current TabPages,
                // so it stays correct after the PSTH page is removed.
                string text = tc.TabPages[e.Index].Text;

                SizeF sz = g.MeasureString(text, tc.Font);

                int x = e.Bounds.Left + 3;
                // Centres the caption vertically in the tab bounds. For example, with bounds 30
                // high and a measured text height of 13, y is Top plus 8.5.
                float y = e.Bounds.Top + (e.Bounds.Height - sz.Height) / 2;

                // Exact equality is used here, so only a state equal to Selected alone gets the
                // bold branch.
                if (e.State == DrawItemState.Selected)
                {
                    /* These statements create a Font object and draw the string onscreen 
                       at the correct position, in bold font. The first parameters get 
                       the Font from the TabControl and create a bold font from it. */
                    var f = new Font(tc.Font, FontStyle.Bold);
                    g.DrawString(text, f, Brushes.Black, x, y);
                }
                else
                {
                    // This statement draws the regular text onscreen at the correct position.
                    g.DrawString(text, tc.Font, Brushes.Black, x, y);
                }
            }
        }
    }
}
