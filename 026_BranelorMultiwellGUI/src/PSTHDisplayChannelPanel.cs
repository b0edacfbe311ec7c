/*
 * Shows one peri-stimulus time histogram (PSTH) plot per dose of the dilution series for a single
 * well and channel, laid out in a grid of at most four columns. MakeDisplayLayout builds the
 * plots, keyed by dose index. Doses are matched to plots by their labels, which are the keys of
 * the dictionaries passed to UpdateResults. Clicking a plot selects it and reports the well and
 * the dose label through SignalSelection. UpdateResults fills each plot and then gives all plots
 * one shared Y-axis maximum and trigger count.
 */
namespace Branelor.Multiwell.GUI
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Branelor.Multiwell.Settings;
    using Branelor.Multiwell.Utilities;
    using Branelor.NeuroTools;
#pragma warning disable CS0618
    public class PSTHDisplayChannelPanel : PSTHDisplayPanelAnalyzer
    {
        #region Ctor
        public PSTHDisplayChannelPanel(WellIdentifier well, AnalyzerSettings settings, DilutionSeries series) : base(well, settings, series)
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Does nothing when no dose in the series has this label.
        /// </summary>
        public void SetCurrentDose(string dose)
        {
            int plotID = this.GetPlotIDForDose(dose);
            if (plotID >= 0)
            {
                this.SelectPlot(plotID);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Linear search that returns the first index whose dose label matches, or -1 if none
        /// matches. This index is also the plot ID.
        /// </summary>
        private int GetPlotIDForDose(string dose)
        {
            for (int i = 0; i < this.dilutionSeries.Count; i++)
            {
                if (this.dilutionSeries.DoseAtIndex(i).Label == dose)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Reverses GetPlotIDForDose and returns null for an ID outside the series.
        /// </summary>
        private string GetDoseForPlotID(int id)
        {
            if ((id >= 0) && (this.dilutionSeries.Count > id))
            {
                return this.dilutionSeries.DoseAtIndex(id).Label;
            }
            return null;
        }
        protected override void MakeDisplayLayout()
        {
            // Five doses give min(4, 6) = 4 columns and 5 / 4 + 1 = 2 rows. Zero doses give one
            // column and one row.
            int columns = Math.Min(4, dilutionSeries.Count + 1); //max 4 columns
            int rows = (dilutionSeries.Count / columns) + 1;

            this.grid.ColumnCount = columns;
            this.grid.RowCount = rows;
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
            //Add dose specific charts
            for (int i = 0; i < dilutionSeries.Count; i++)
            {
                // Fills the grid row by row. For example, i = 5 with 4 columns goes to column 1,
                // row 1.
                int x = (i > 0) ? i % columns : 0;
                int y = (i > 0) ? i / columns : 0;
                // The plot ID is the dose index, so GetDoseForPlotID and the click handler can map
                // a plot back to its dose.
                PSTHPlot psthPlot = new PSTHPlot(i);
                psthPlot.Label = this.dilutionSeries.DoseAtIndex(i).Label;
                this.ConfigurePlot(psthPlot);
                psthPlot.Initialize();
                // Automatic Y scaling is turned off so that UpdateResults can give every plot the
                // same maximum.
                psthPlot.EnableYAxisAutomaticMaximum(false);
                psthPlot.EvtClick += this.OnPlotEvtClick;
                this.psthPlots.Add(psthPlot.ID, psthPlot);
                this.grid.Controls.Add(psthPlot, x, y);
            }
        }
        private void OnPlotEvtClick(object sender, PSTHPlot.ClickEventArgs e)
        {
            // Looks up the dose from the sender's ID, while selection uses the ID carried in the
            // event arguments.
            InfoDose doseInfo = this.dilutionSeries.DoseAtIndex(((PSTHPlot)sender).ID);
            this.SelectPlot(e.ID);
            this.SignalSelection(currentWell, doseInfo.Label);
        }
        protected override void UnSubscribe()
        {
            // Detaches the handlers attached in MakeDisplayLayout.
            foreach (var psthPlot in this.psthPlots.Values)
            {
                psthPlot.EvtClick -= this.OnPlotEvtClick;
            }
        }
        #endregion

        /// <summary>
        /// Both dictionaries are keyed by dose label. A plot is filled only when its dose appears
        /// in both dictionaries.
        /// </summary>
        public void UpdateResults(Dictionary<string, PSTH> psth, Dictionary<string, List<Int64>> spikeTimeStamps)
        {
            this.ClearData();
            foreach (var plotEntry in this.psthPlots)
            {
                string dose = this.GetDoseForPlotID(plotEntry.Key);
                if (psth.ContainsKey(dose) && spikeTimeStamps.ContainsKey(dose))
                {
                    this.SetPSTH(plotEntry.Value, psth[dose], spikeTimeStamps[dose]);
                }
            }

            // Takes the highest spikes-per-second value over all bins of all non-null PSTHs.
            // DefaultIfEmpty gives 0.0 instead of an exception when there are no bins.
            var maxYValue = psth.Values.Where(x => x != null).SelectMany(x => x.GetBins()).Select(x => x.SpikesPerSecond).DefaultIfEmpty(0.0).Max();
            SetYAxis(maxYValue, true);
            if (psth.Count > 0 && this.psthPlots.Count > 0)
            {
                if (psth.Values.Any(x => x != null))
                {
                    // Uses the largest trigger count among the doses, with the visible trace count
                    // read from the first plot.
                    this.psthTriggerCount = psth.Values.Where(x => x != null).Max(x => x.TriggerCount);
                    this.SetTriggerCount(psthTriggerCount, this.psthPlots.Values.First().GetNumberOfVisibleTraces());
                }

            }
            EnableScrolling(MoreTracesThanRepresentable());

        }
    }
#pragma warning restore CS0618
}
