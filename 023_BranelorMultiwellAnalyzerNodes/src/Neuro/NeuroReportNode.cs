/*
 * Builds neuro report chapters from the shared results compound and the per-experiment settings
 * collection, which is indexed by experiment identifier. MakeCompoundChapter makes one chapter per
 * compound, limited to that compound's wells that appear both in the first dose's results and in
 * the experiment's well selection. MakeDoseResponseChapter makes a single chapter spanning all
 * experiments. Per-compound chapters show tables and filter settings with dose-response plots
 * turned off, while the dose-response chapter turns plots on and shows only the dilution series.
 */
namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
    using Branelor.Multiwell.Report;
    using Branelor.Multiwell.Results;
    using Branelor.Multiwell.Settings;
    using Branelor.Multiwell.Settings.RawData;
    using Branelor.Multiwell.Utilities;
    using GalmeNex;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class NeuroReportNode.
    /// Implements the <see cref="ReportNode" />
    /// </summary>
    /// <seealso cref="ReportNode" />
    public class NeuroReportNode : ReportNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NeuroReportNode"/> class.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="settings">The settings.</param>
        public NeuroReportNode(ResultsCompound results, AnalyzerSettingsCollection settings)
            : base(results, settings)
        {
        }

        /// <summary>
        /// Makes the compound chapter.
        /// </summary>
        /// <param name="compID">The comp identifier.</param>
        /// <param name="compound">The compound.</param>
        /// <returns>CompoundChapter.</returns>
        protected override CompoundChapter MakeCompoundChapter(ExperimentIdentifier compID, Compound compound)
        {
            // One "Well <label>" tag per plate well that belongs to the compound and passes the
            // same two membership checks as the wells dictionary below; tags follow plate order,
            // not the order of compound.WellIDs.
            var tags = new List<string>();
            tags.AddRange(
                from x in this.settings[compID].Plate.Wells
                where compound.WellIDs.Contains(x.Key)
                      && this.results.Doses.First().Value.Wells.ContainsKey(new WellIdentifier(compID.ExperimentGuid, x.Key))
                      && this.settings[compID].Wells.Contains(new WellIdentifier(compID.ExperimentGuid, x.Key))
                select "Well " + x.Value.Label);

            var wells = new Dictionary<WellIdentifier, InfoWell>();

            foreach (int wellID in compound.WellIDs)
            {
                // Plate wells are keyed by plain well number, while results and settings are keyed
                // by the experiment GUID plus well number, so both forms are needed.
                WellIdentifier well = new WellIdentifier(compID.ExperimentGuid, wellID);
                // Only the first dose's well set is checked, so a well counts as present if it has
                // results in that dose.
                if (this.results.Doses.First().Value.Wells.ContainsKey(well)
                    && this.settings[compID].Wells.Contains(well))
                {
                    // A well number listed twice in compound.WellIDs would make Add throw on the
                    // duplicate key.
                    wells.Add(well, this.settings[compID].Plate.Wells[wellID]);
                }
            }

            var chapter = new CompoundChapterNeuro(compound, wells, this.results, this.settings[compID], tags);
            chapter.SignalExponent = this.results.SignalExponent;
            chapter.Tick = this.settings[compID].DataSourceSettings.Tick;
            chapter.ConversionFactor = this.settings[compID].DataSourceSettings.ConversionFactor;
            chapter.DoseResponsePlotStyle = this.settings.ReportSheetSettings.DoseResponsePlotStyle;

            chapter.ShowResultTables = this.settings.ReportSheetSettings.ShowResultTables;

            // Dose-response plots are left to the separate chapter built by
            // MakeDoseResponseChapter.
            chapter.ShowDoseResponsePlots = false;
            chapter.ShowWellTimeRangeTables = true;
            chapter.ShowWellFilterTables = true;
            chapter.FilterSettings = new Dictionary<WellIdentifier, SpectralFilterAlgorithmSettings>();
            // Wells without a spectral filter entry are simply left out of FilterSettings, so the
            // dictionary may hold fewer wells than the chapter shows.
            foreach (WellIdentifier well in wells.Keys)
            {
                if (this.settings[compID].RawDataSettings.SpectralFilterSettings.Contains(well))
                {
                    chapter.FilterSettings.Add(well, this.settings[compID].RawDataSettings.SpectralFilterSettings.AlgorithmSettings[well]);
                }
            }

            chapter.CumulativeDilutionSeries = this.settings[compID].ExperimentSettings.CumulativeDilutionSeries;
            chapter.ShowActiveChannels = true;
            chapter.ShowPSTH = this.settings.ReportSheetSettings.ShowPSTH;

            chapter.UiThreadInvoker = this.UiThreadInvoker;
            return chapter;
        }

        /// <summary>
        /// Makes the dose response chapter.
        /// </summary>
        /// <returns>CompoundChapter.</returns>
        protected override CompoundChapter MakeDoseResponseChapter()
        {
            var tags = new List<string>();
            tags.Add("Dose-Response-Curves");

            var compound = new Compound(-1);
            // Only the first compound of each experiment is compared: experiments with first
            // compounds "A" and "A" keep "A", while "A" and "B" give "Merged Compounds".
            string compoundID = this.settings.Values.First().ExperimentSettings.Compounds.First().CompoundID;
            if (this.settings.Values.Any(x => x.ExperimentSettings.Compounds.First().CompoundID != compoundID))
            {
                // More than one compound
                compoundID = "Merged Compounds";
            }

            compound.CompoundID = compoundID;
            // The combined dilution series of all results is attached under well 0 of the
            // synthetic compound.
            compound.AddWell(0, this.results.DilutionSeries);

            // No wells are passed and the first experiment's settings stand in for all
            // experiments, so this chapter draws only on the shared results.
            var chapter = new CompoundChapterNeuro(compound, new Dictionary<WellIdentifier, InfoWell>(), this.results, this.settings.Values.First(), tags);
            chapter.ShowResultTables = false;
            chapter.ShowDoseResponsePlots = true;
            chapter.DoseResponsePlotStyle = this.settings.ReportSheetSettings.DoseResponsePlotStyle;

            chapter.ShowOnlyDilutionSeries = true;
            chapter.ShowActiveChannels = true;

            return chapter;
        }
    }
}
