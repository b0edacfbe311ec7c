/*
 * Wraps spike analyzer algorithm settings, which take a tick at construction, as per-well analysis
 * settings. They are kept in a dictionary of experiments to dictionaries of wells. The collection
 * is built either from an analyzer settings collection, reading the SpikeAnalyzerSettings of each
 * experiment's NeuroSettings, or from another collection of this type. AddExperiment does the
 * former for a single experiment. Each entry starts as a new object with id 0 and tick 1 and is
 * then filled by Copy.
 */
using System.Collections.Generic;
using System.Linq;

using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings.Neuro
{
    public class SpikeAnalyzerAnalysisSettings : SpikeAnalyzerAlgorithmSettings, IAnalysisSettings
    {
        /// <summary>
        /// Passes id and tick straight to the base. Unlike the other analysis settings types, it
        /// declares no Tick of its own returning a fixed -1.
        /// </summary>
        public SpikeAnalyzerAnalysisSettings(int id, long tick)
            : base(id, tick)
        {
        }

        /// <summary>
        /// The base. prefix matters: an unqualified Copy with this argument would resolve to this
        /// overload and recurse.
        /// </summary>
        public void Copy(SpikeAnalyzerAnalysisSettings analysisSettings, bool copyID = true)
        {
            base.Copy(analysisSettings, copyID);
        }

        public void Copy(SpikeAnalyzerAlgorithmSettings analysisSettings, bool copyID = true)
        {
            base.Copy(analysisSettings, copyID);
        }
    }

    public class SpikeAnalyzerAnalysisSettingsCollection : Dictionary<ExperimentIdentifier, Dictionary<WellIdentifier, SpikeAnalyzerAnalysisSettings>>, IAnalysisSettingsCollection
    {
        /// <summary>
        /// Clones analyzer settings.
        /// </summary>
        /// <param name="source">
        /// The analyzer settings.
        /// </param>
        public void CloneFrom(AnalyzerSettingsCollection source)
        {
            // The collection is emptied before the loop, so a failure partway leaves only the
            // experiments done so far.
            Clear();
            foreach (ExperimentIdentifier exp in source.Keys)
            {
                Add(exp, new Dictionary<WellIdentifier, SpikeAnalyzerAnalysisSettings>());
                foreach (WellIdentifier well in source[exp].Wells)
                {
                    // id 0 and tick 1 per the constructor above; Copy then fills it from the
                    // stored analyzer settings, with copyID true.
                    this[exp].Add(well, new SpikeAnalyzerAnalysisSettings(0, 1));
                    SpikeAnalyzerSettings Analyzer = ((NeuroSettings)source[exp].ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings;
                    // A missing well gets a default of id well.ID and tick 1, added to the source
                    // analyzer settings.
                    Analyzer.AddIfMissing(well, new SpikeAnalyzerAlgorithmSettings(well.ID, 1));
                    SpikeAnalyzerAlgorithmSettings Source = Analyzer.AlgorithmSettings[well];
                    // Applies the experiment's data-source settings to the stored object itself,
                    // before Copy reads from it.
                    Source.CopyDataSourceSettings(source[exp].DataSourceSettings);
                    this[exp][well].Copy(Source);
                }
            }
        }

        /// <summary>
        /// Clones spike analysis settings.
        /// </summary>
        /// <param name="source">
        /// The spike analysis settings.
        /// </param>
        public void CloneFrom(SpikeAnalyzerAnalysisSettingsCollection source)
        {
            // Because Clear comes first, passing this collection as source leaves it empty.
            Clear();
            foreach (ExperimentIdentifier exp in source.Keys)
            {
                Add(exp, new Dictionary<WellIdentifier, SpikeAnalyzerAnalysisSettings>());
                foreach (WellIdentifier well in source[exp].Keys)
                {
                    this[exp].Add(well, new SpikeAnalyzerAnalysisSettings(0, 1));
                    SpikeAnalyzerAnalysisSettings Source = source[exp][well];
                    this[exp][well].Copy(Source);
                }
            }
        }

        public void AddExperiment(ExperimentIdentifier exp, AnalyzerSettings source)
        {
            // The indexer replaces whatever was stored for exp, where the Add used in CloneFrom
            // would throw.
            this[exp] = new Dictionary<WellIdentifier, SpikeAnalyzerAnalysisSettings>();
            foreach (WellIdentifier well in source.Wells)
            {
                this[exp].Add(well, new SpikeAnalyzerAnalysisSettings(0, 1));
                // The cast fails with InvalidCastException if ApplicationSettings is not
                // NeuroSettings.
                SpikeAnalyzerSettings Analyzer = ((NeuroSettings)source.ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings;
                Analyzer.AddIfMissing(well, new SpikeAnalyzerAlgorithmSettings(well.ID, 1));
                SpikeAnalyzerAlgorithmSettings Source = Analyzer.AlgorithmSettings[well];
                Source.CopyDataSourceSettings(source.DataSourceSettings);
                this[exp][well].Copy(Source);
            }
        }

        public IEnumerable<ExperimentIdentifier> Experiments()
        {
            return Keys;
        }

        public IEnumerable<WellIdentifier> Wells(ExperimentIdentifier exp)
        {
            return this[exp].Keys;
        }

        public IAnalysisSettings Get(ExperimentIdentifier exp, WellIdentifier well)
        {
            // Throws KeyNotFoundException if either key is absent; Contains tests both without
            // throwing.
            return this[exp][well];
        }

        public IEnumerable<IAnalysisSettings> Get(ExperimentIdentifier exp)
        {
            return this[exp].Values;
        }

        public IEnumerable<IAnalysisSettings> Get()
        {
            // Deferred: yields each experiment's settings in turn as enumeration proceeds.
            return Values.SelectMany(x => x.Values);
        }

        public bool Contains(ExperimentIdentifier exp, WellIdentifier well)
        {
            return ContainsKey(exp) && this[exp].ContainsKey(well);
        }
    }
}
