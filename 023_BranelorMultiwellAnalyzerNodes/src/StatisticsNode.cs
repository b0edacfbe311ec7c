/*
 * Drives a single dose-response plot (index 0) from compound results for either the Cardio
 * parameter set or the other application's parameter set. The constructor wires result, display
 * and settings events and then registers the parameters and builds the plot. Result changes are
 * filtered by IsRelevantResultChange against the parameter currently shown. Update then syncs the
 * dilution series, the title and the plotted values. Well picks in the plot are raised again as
 * EvtWellSelected with the experiment that owns the well.
 */
using System;
using System.Linq;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Utilities;
using static Branelor.Multiwell.Settings.MultiwellSettings;
using static Branelor.Multiwell.GUI.DoseResponseDisplay;
using static Branelor.Multiwell.Results.Results;

namespace Branelor.Multiwell.AnalyzerNodes
{
    public class StatisticsNode : BaseAnalysisNode
    {
        /// <summary>
        /// Chooses between the Cardio parameter set and the other parameter set, both in Initialize
        /// and in IsRelevantResultChange.
        /// </summary>
        private readonly enApplication application;
        /// <summary>
        /// Count of experiments when the title was last built; Update retitles only when
        /// settings.Count differs from it.
        /// </summary>
        private int numExperiments;
        /// <summary>
        /// Set by Dispose so the display is disposed at most once.
        /// </summary>
        private bool disposed;
        public DoseResponseDisplay DoseResponseDisplay { get; }

        /// <summary>
        ///     Raised when the current well displayed in the Dose-Response plot changes.
        /// </summary>
        public class WellSelectEventArgs : EventArgs
        {
            /// <summary>
            /// Pairs a well with the experiment whose settings contain it.
            /// </summary>
            public WellSelectEventArgs(ExperimentIdentifier experiment, WellIdentifier well)
            {
                Experiment = experiment;
                Well = well;
            }

            public WellIdentifier Well { get; private set; }
            public ExperimentIdentifier Experiment { get; private set; }
        }

        /// <summary>
        ///     Raised when the current well displayed in the Dose-Response plot changes.
        /// </summary>
        public event EventHandler<WellSelectEventArgs> EvtWellSelected;

        /// <summary>
        /// The display must exist before Initialize runs, because Initialize registers parameters
        /// on it and builds it.
        /// </summary>
        public StatisticsNode(ResultsCompound results, AnalyzerSettingsCollection settings, enApplication application) : base("Dose-Response", results, settings)
        {
            this.application = application;

            DoseResponseDisplay = new DoseResponseDisplay();
            // Plot clicks are turned into this node's EvtWellSelected by OnWellSelected.
            DoseResponseDisplay.EvtWellSelected += OnWellSelected;
            // Both result events only ask for another update pass, so the plot is recomputed on
            // the next Update rather than inside the event.
            results.EvtSelectedChannelChanged += OnSelectedChannelChanged;
            results.EvtDilutionSeriesChanged += OnResultsDilutionSeriesChanged;
            Initialize();
        }

        private void OnResultsDilutionSeriesChanged(object sender, EventArgs e)
        {
            ContinueUpdateLoop();
        }

        private void OnWellSelected(object sender, DoseResponsePlot.WellSelectEventArgs e)
        {
            // Takes the first experiment whose well list contains the picked well; LINQ First
            // throws InvalidOperationException if no experiment lists it.
            var compoundID = settings.First(x => x.Value.Wells.Contains(e.Well)).Key;
            EvtWellSelected?.Invoke(this, new WellSelectEventArgs(compoundID, e.Well));
        }

        /// <summary>
        ///     Sets the well that is highlighted by the dose-response plots.
        /// </summary>
        /// <param name="well"></param>
        public void SetCurrentWell(WellIdentifier well)
        {
            // Plot 0 is the only plot Initialize creates.
            DoseResponseDisplay.SelectWell(0, well);
        }

        private void OnSelectedChannelChanged(object sender, ResultsCompound.SelectedChannelChangedEventArgs e)
        {
            ContinueUpdateLoop();
        }

        protected override bool IsRelevantResultChange(BaseResults.ResultsChangedEventArgs e)
        {
            // In Cardio mode the method always returns from this block, so the neuro checks below
            // are never reached.
            if (application == enApplication.Cardio)
            {
                // MinMax and NaPeaks2D changes count for any channel of a well that has a
                // selected-channel entry, not only for selected channels.
                if ((e.Parameter == enResultsInput.MinMax && DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.MinMaxDifference) ||
                    (e.Parameter == enResultsInput.NaPeaks2D && DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.ConductionVelocity))
                    if (results.SelectedChannels.ContainsKey(e.WellID))
                        return true;


                // These per-channel parameters count only when the changed channel is in the
                // well's selected set. For example, a NaPeak change on channel 5 while PeakToPeak
                // is shown is relevant only if SelectedChannels[well] contains 5.
                if ((e.Parameter == enResultsInput.NaPeak && DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.PeakToPeak) ||
                    (e.Parameter == enResultsInput.NaPeak && DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.HBSlope) ||
                    (e.Parameter == enResultsInput.RRInterval && DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.RRInterval) ||
                    (e.Parameter == enResultsInput.QTInterval && DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.FPDuration) ||
                    (e.Parameter == enResultsInput.ActiveChannels && DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.ActiveChannels))
                    if (results.SelectedChannels.ContainsKey(e.WellID))
                        return results.SelectedChannels[e.WellID].Contains(e.ChannelID);

                // Any other Cardio parameter, or a well without a selected-channel entry, is
                // ignored.
                return false;
            }

            // Network-burst results count at well level: any channel of a well that has a
            // selected-channel entry qualifies when a network-burst parameter is shown.
            if (e.Parameter == enResultsInput.NetworkBurst)
                if (DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.NetworkBurstCount ||
                    DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.NetworkBurstDuration ||
                    DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.NetworkBurstSpikeCount ||
                    DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.NetworkBurstSpikeFrequency ||
                    DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.NetworkBurstSpikePercentage ||
                    DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.InterNetworkBurstInterval)
                    if (results.SelectedChannels.ContainsKey(e.WellID))
                        return true;

            // SpikeRate is tested without a check on e.Parameter, so while SpikeRate is shown,
            // every parameter change reaches the selected-channel test below.
            if ((e.Parameter == enResultsInput.SpikeCount && DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.SpikeCount) ||
                DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.SpikeRate ||
                (e.Parameter == enResultsInput.Burst && (DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.BurstCount || DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.BurstDuration || DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.BurstSpikeCount || DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.BurstSpikeFrequency || DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.BurstSpikePercentage || DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.InterBurstInterval)) ||
                (e.Parameter == enResultsInput.ActiveChannels && DoseResponseDisplay.Settings.DisplayedParameter == DoseResponsePlotSettings.enParameter.ActiveChannels))
                if (results.SelectedChannels.ContainsKey(e.WellID))
                    return results.SelectedChannels[e.WellID].Contains(e.ChannelID);
            // Neuro changes that match no displayed parameter, or that come from unselected
            // channels, cause no update.
            return false;
        }

        protected override void Update()
        {
            // Copies the current dilution series and pushes it to plot 0 only when it differs from
            // what the plot already holds.
            var localDilSeries = new DilutionSeries(results.DilutionSeries);
            if (!localDilSeries.Equals(DoseResponseDisplay.GetDilutionSeries(0)))
                DoseResponseDisplay.SetDilutionSeries(localDilSeries);

            // The title is rebuilt only when the number of experiments has changed since the last
            // build.
            if (numExperiments != settings.Count)
                UpdateDoseResponseTitle();

            // Keeps the PeakToPeak axis exponent in step with results.SignalExponent, which may
            // differ from the value passed to AddParameter in Initialize.
            if (application == enApplication.Cardio)
                DoseResponseDisplay.Settings.YAxisLabels[DoseResponsePlotSettings.enParameter.PeakToPeak].RawUnitExponent = results.SignalExponent;

            // Only the currently displayed parameter is fetched; other parameters load when the
            // display requests them through OnRequestDoseResponseResults.
            UpdateDoseResponseDisplay(DoseResponseDisplay.Settings.DisplayedParameter, 0);

            // Holds the calling thread for 100 ms after each refresh.
            System.Threading.Thread.Sleep(100);
        }

        private void UpdateDoseResponseTitle()
        {
            // Caches the count first so that Update does not retitle again until the count
            // changes.
            numExperiments = settings.Count;

            // With 0 experiments the title is empty. With 1, it is the first compound's ID, or its
            // name when the ID is null or empty. With more, it is the shared first-compound ID, or
            // "Merged Compounds". For example, IDs "A","A" give "A" and "A","B" give "Merged
            // Compounds".
            switch (numExperiments)
            {
                case 0:
                    DoseResponseDisplay.SetTitle(0, "");
                    break;
                case 1:
                    var analyzerSettings = settings.GetAll().First();
                    // First() throws if the experiment has no compounds.
                    var compoundID = analyzerSettings.ExperimentSettings.Compounds.First().CompoundID;
                    if (string.IsNullOrEmpty(compoundID)) compoundID = analyzerSettings.ExperimentSettings.Compounds.First().CompoundName;
                    DoseResponseDisplay.SetTitle(0, compoundID);
                    break;
                default:
                    var analyzerSettingsCollection = settings.GetAll();
                    compoundID = analyzerSettingsCollection.First().ExperimentSettings.Compounds.First().CompoundID;
                    // The other experiments are compared only by their first compound's ID, and
                    // there is no fallback to CompoundName in this branch.
                    if (analyzerSettingsCollection.All(x => x.ExperimentSettings.Compounds.First().CompoundID == compoundID))
                        DoseResponseDisplay.SetTitle(0, compoundID);
                    else
                        DoseResponseDisplay.SetTitle(0, "Merged Compounds");
                    break;
            }
        }

        private void Initialize()
        {
            // Subscribed before the plot is built, so the display can ask for results for any
            // parameter it shows.
            DoseResponseDisplay.EvtRequestResults += OnRequestDoseResponseResults;
            if (application == enApplication.Cardio)
            {
                // The arguments are the parameter, its label, its unit, a raw unit exponent (the
                // same value Update writes to RawUnitExponent for PeakToPeak), the normalized axis
                // title and a flag.
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.FPDuration, "FP Duration", "s", -6, "Normalized FP Duration [%]", true);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.HBSlope, "Slope", "V/s", 0, "Normalized Slope [%]", true);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.RRInterval, "RR Interval", "s", -6, "Normalized RR Interval [%]", true);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.PeakToPeak, "Peak-to-Peak", "V", results.SignalExponent, "Normalized Peak-to-Peak [%]", true);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.ConductionVelocity, "Conduction Velocity", "cm/s", 0, "Normalized Velocity [%]", false);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.MinMaxDifference, "Min-Max Difference", "V", results.SignalExponent, "Normalized Min-Max [%]", true);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.ActiveChannels, "Active Channels", "", 0, "Normalized Active Channels [%]", false);
            }
            else
            {
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.SpikeCount, "Spike Count", "", 0, "Normalized Spike Count [%]", false);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.SpikeRate, "Spike Rate", "Hz", 0, "Normalized Spike Rate [%]", true);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.BurstCount, "Burst Count", "", 0, "Normalized Burst Count [%]", false);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.BurstDuration, "Burst Duration", "s", -6, "Normalized Burst Duration [%]", true);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.BurstSpikeCount, "Burst Spike Count", "", 0, "Normalized Burst Spike Count [%]", false);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.BurstSpikeFrequency, "Burst Spike Rate", "Hz", 0, "Normalized Burst Spike Rate [%]", true);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.BurstSpikePercentage, "Percentage Spikes in Burst", "%", 0, "Normalized Percentage Spikes in Burst [%]", false);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.InterBurstInterval, "Interburst Interval", "s", -6, "Normalized Interburst Interval [%]", true);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.NetworkBurstCount, "Network Burst Count", "", 0, "Normalized Network Burst Count [%]", false);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.NetworkBurstDuration, "Network Burst Duration", "s", -6, "Normalized Network Burst Duration [%]", true);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.NetworkBurstSpikeCount, "Network Burst Spike Count", "", 0, "Normalized Network Spike Count [%]", false);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.NetworkBurstSpikeFrequency, "Network Burst Spike Rate", "Hz", 0, "Normalized Network Burst Spike Rate [%]", true);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.NetworkBurstSpikePercentage, "Percentage Spikes in Network Burst", "%", 0, "Normalized Percentage Spikes in Network Burst [%]", false);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.InterNetworkBurstInterval, "Network Interburst Interval", "s", -6, "Normalized Network Interburst Interval [%]", true);
                DoseResponseDisplay.AddParameter(DoseResponsePlotSettings.enParameter.ActiveChannels, "Active Channels", "", 0, "Normalized Active Channels [%]", false);
            }

            // Clears any existing plots and then creates plot 0. BuildDisplay comes last, after
            // the parameters and the plot are registered.
            DoseResponseDisplay.RemoveAllDoseResponsePlots();
            DoseResponseDisplay.AddDoseResponsePlot(0, "");
            DoseResponseDisplay.BuildDisplay();
        }

        private void OnRequestDoseResponseResults(object sender, RequestEventArgs e)
        {
            // e.ID is passed on as the plot index.
            UpdateDoseResponseDisplay(e.Parameter, e.ID);
        }


        private void UpdateDoseResponseDisplay(DoseResponsePlotSettings.enParameter type, int compoundID)
        {
            // GetResultParameter maps the display parameter to the result parameter that
            // GetDoseResponse expects.
            var rParam = GetResultParameter(type);

            // The local variable hides the field, which is why the field is reached through
            // this.results.
            var results = this.results.GetDoseResponse(rParam);

            // Replaces every value the plot holds for this parameter with the fresh dose-response
            // data.
            DoseResponseDisplay.SetAllResults(compoundID, type, results);
        }

        protected override void Dispose(bool disposing)
        {
            // The display is disposed only on an explicit dispose. The flag is set on both paths,
            // so later calls do nothing.
            if (!disposed)
                if (disposing)
                    DoseResponseDisplay?.Dispose();

            disposed = true;
        }
    }
}
