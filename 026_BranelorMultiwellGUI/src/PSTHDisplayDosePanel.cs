/*
 * Shows one peri-stimulus time histogram (PSTH) plot per recording electrode of a single well,
 * each at the electrode's position in the well's electrode grid. Plots are keyed by channel ID,
 * which is also the key of the dictionaries passed to UpdateResults. Clicking a plot selects it
 * and reports the well and the channel through SignalSelection. After the plots are filled,
 * UpdateResults applies a shared Y-axis maximum and trigger count in the same way as the
 * dose-keyed panel.
 */
namespace Branelor.Multiwell.GUI
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Branelor.Multiwell.Results;
    using Branelor.Multiwell.Settings;
    using Branelor.Multiwell.Utilities;
    using Branelor.NeuroTools;
    public class PSTHDisplayDosePanel : PSTHDisplayPanelAnalyzer
    {
        #region Ctor
        public PSTHDisplayDosePanel(WellIdentifier well, AnalyzerSettings settings, DilutionSeries series) : base(well, settings, series)
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Plot IDs are channel IDs, so the channel ID is passed straight to the base selection.
        /// </summary>
        public void SetCurrentChannel(int channelID)
        {
            SelectPlot(channelID);
        }
        public void MarkChannel(int channelID)
        {
            MarkPlot(channelID);
        }
        public void UnmarkAllChannels()
        {
            UnmarkAllPlots();
        }
        #endregion

        protected override void MakeDisplayLayout()
        {
            // The grid size comes from the plate settings for this well, not from the number of
            // electrodes.
            var electrodeSettings = analyzerSettings.Plate.Wells[currentWell.ID];
            this.grid.ColumnCount = electrodeSettings.ElectrodeGridColumns;
            this.grid.RowCount = electrodeSettings.ElectrodeGridRows;
            this.grid.ColumnStyles.Clear();
            for (int i = 0; i < this.grid.ColumnCount; i++)
            {
                ColumnStyle cs = new ColumnStyle(SizeType.Percent, 100.0F / this.grid.ColumnCount);
                this.grid.ColumnStyles.Add(cs);
            }
            this.grid.RowStyles.Clear();
            for (int i = 0; i < this.grid.RowCount; i++)
            {
                RowStyle rs = new RowStyle(SizeType.Percent, 100.0F / this.grid.RowCount);
                this.grid.RowStyles.Add(rs);
            }

            // Each electrode's GridLocation gives its column (X) and row (Y) in the grid sized
            // above.
            foreach (GalmeNex.InfoElectrode el in electrodeSettings.RecordingElectrodes)
            {
                PSTHPlot psthPlot = new PSTHPlot(el.ChannelID);
                psthPlot.Label = el.Label;
                this.ConfigurePlot(psthPlot);
                psthPlot.Initialize();
                psthPlot.EnableYAxisAutomaticMaximum(false);
                psthPlot.EvtClick += this.OnPlotEvtClick;
                this.psthPlots.Add(psthPlot.ID, psthPlot);
                this.grid.Controls.Add(psthPlot, el.GridLocation.X, el.GridLocation.Y);
            }
        }

        private void OnPlotEvtClick(object sender, PSTHPlot.ClickEventArgs e)
        {
            this.SelectPlot(e.ID);
            // Reports the channel ID directly, unlike the dose panel, which converts the ID to a
            // dose label.
            this.SignalSelection(currentWell, e.ID);
        }
        protected override void UnSubscribe()
        {
            foreach (var psthPlot in this.psthPlots.Values)
            {
                psthPlot.EvtClick -= this.OnPlotEvtClick;
            }
        }

        /// <summary>
        /// Both dictionaries are keyed by channel ID. Channels that are missing from either
        /// dictionary stay empty after ClearData.
        /// </summary>
        public void UpdateResults(Dictionary<int, PSTH> psth, Dictionary<int, List<Int64>> spikeTimeStamps)
        {
            this.ClearData();
            foreach (var plotEntry in this.psthPlots)
            {
                if (psth.ContainsKey(plotEntry.Key) && spikeTimeStamps.ContainsKey(plotEntry.Key))
                {
                    SetPSTH(plotEntry.Value, psth[plotEntry.Key], spikeTimeStamps[plotEntry.Key]);
                }
            }

            // A single maximum over every non-null PSTH bin puts all channels on the same scale.
            // With no bins it falls back to 0.0.
            var maxYValue = psth.Values.Where(x => x != null).SelectMany(x => x.GetBins()).Select(x => x.SpikesPerSecond).DefaultIfEmpty(0.0).Max();
            SetYAxis(maxYValue, true);
            if (psth.Count > 0 && this.psthPlots.Count > 0)
            {
                if (psth.Values.Any(x => x != null))
                {
                    // Takes the largest trigger count over all channels, paired with the first
                    // plot's visible trace count.
                    this.psthTriggerCount = psth.Values.Where(x => x != null).Max(x => x.TriggerCount);
                    this.SetTriggerCount(psthTriggerCount, this.psthPlots.Values.First().GetNumberOfVisibleTraces());
                }
            }
            // Turns on scrolling only when more traces exist than the plots can show.
            EnableScrolling(MoreTracesThanRepresentable());

        }
    }
}
