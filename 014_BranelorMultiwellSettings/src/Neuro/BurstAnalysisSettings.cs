/*
 * Keeps one burst-detector analysis settings object per well per experiment, in a dictionary keyed
 * by experiment whose values are dictionaries keyed by well. The collection is filled in one of
 * two ways. From an analyzer settings collection, it pulls each experiment's burst detector
 * settings out of its NeuroSettings and applies the experiment's data-source settings to them.
 * From another collection of this type, it copies entry by entry. Either way each entry is a new
 * object filled by Copy, not the source object itself, and the read methods index straight into
 * the dictionaries.
 */
using System.Collections.Generic;
using System.Linq;

using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings.Neuro
{
    public class BurstDetectorAnalysisSettings : BurstDetectorAlgorithmSettings, IAnalysisSettings
    {
        public BurstDetectorAnalysisSettings(int id)
            : base(id)
        {
        }

        public void Copy(BurstDetectorAlgorithmSettings analysisSettings, bool copyID = true)
        {
            base.Copy(analysisSettings, copyID);
        }

        /// <summary>
        /// Chosen when the argument's static type is the analysis type. The base. prefix matters: a
        /// plain Copy call would bind back to this overload and recurse until the stack overflows.
        /// </summary>
        public void Copy(BurstDetectorAnalysisSettings analysisSettings, bool copyID = true)
        {
            base.Copy(analysisSettings, copyID);
        }

        /// <summary>
        /// Fixed at -1 for every instance; the constructor takes no tick.
        /// </summary>
        public long Tick 
        {
            get { return -1; }                   
        }
    }

    public class BurstAnalysisSettingsCollection : Dictionary<ExperimentIdentifier, Dictionary<WellIdentifier, BurstDetectorAnalysisSettings>>, IAnalysisSettingsCollection
    {
        /// <summary>
        /// Clones analyzer settings.
        /// </summary>
        /// <param name="source">
        /// The analyzer settings.
        /// </param>
        public void CloneFrom(AnalyzerSettingsCollection source)
        {
            // Old contents go first, so if a later step throws, only the experiments handled so
            // far remain.
            Clear();
            foreach (ExperimentIdentifier exp in source.Keys)
            {
                Add(exp, new Dictionary<WellIdentifier, BurstDetectorAnalysisSettings>());
                foreach (WellIdentifier well in source[exp].Wells)
                {
                    // Starts with id 0; Copy below then fills it, with copyID at its default of
                    // true.
                    this[exp].Add(well, new BurstDetectorAnalysisSettings(0));
                    BurstDetectorSettings Detector = ((NeuroSettings)source[exp].ApplicationSettings).AnalyzerSettings.BurstDetectorSettings;
                    // Writes into the source: a well with no entry gets one seeded from well.ID
                    // before the indexer below reads it.
                    Detector.AddIfMissing(well, new BurstDetectorAlgorithmSettings(well.ID));
                    BurstDetectorAlgorithmSettings Source = Detector.AlgorithmSettings[well];
                    // Runs on the source's own per-well object and before Copy, so the data-source
                    // settings land on both it and the new entry.
                    Source.CopyDataSourceSettings(source[exp].DataSourceSettings);
                    this[exp][well].Copy(Source);
                }
            }
        }


        /// <summary>
        /// Clones burst analysis settings.
        /// </summary>
        /// <param name="source">
        /// The burst analysis settings.
        /// </param>
        public void CloneFrom(BurstAnalysisSettingsCollection source)
        {
            // Because Clear runs before source is read, CloneFrom(this) leaves the collection
            // empty.
            Clear();
            foreach (ExperimentIdentifier exp in source.Keys)
            {
                Add(exp, new Dictionary<WellIdentifier, BurstDetectorAnalysisSettings>());
                foreach (WellIdentifier well in source[exp].Keys)
                {
                    this[exp].Add(well, new BurstDetectorAnalysisSettings(0));
                    BurstDetectorAnalysisSettings Source = source[exp][well];
                    this[exp][well].Copy(Source);
                }
            }
        }


        public void AddExperiment(ExperimentIdentifier exp, AnalyzerSettings source)
        {
            // The indexer setter replaces an existing experiment, where Add would throw
            // ArgumentException on a duplicate key.
            this[exp] = new Dictionary<WellIdentifier, BurstDetectorAnalysisSettings>();
            foreach (WellIdentifier well in source.Wells)
            {
                this[exp].Add(well, new BurstDetectorAnalysisSettings(0));
                BurstDetectorSettings Detector = ((NeuroSettings)source.ApplicationSettings).AnalyzerSettings.BurstDetectorSettings;
                Detector.AddIfMissing(well, new BurstDetectorAlgorithmSettings(well.ID));
                BurstDetectorAlgorithmSettings Source = Detector.AlgorithmSettings[well];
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
            return this[exp][well];
        }

        public IEnumerable<IAnalysisSettings> Get(ExperimentIdentifier exp)
        {
            return this[exp].Values;
        }

        public IEnumerable<IAnalysisSettings> Get()
        {
            // Lazy: changing the collection while the result is being enumerated throws
            // InvalidOperationException.
            return Values.SelectMany(x => x.Values);
        }

        public bool Contains(ExperimentIdentifier exp, WellIdentifier well)
        {
            // The && short-circuit avoids the KeyNotFoundException that this[exp] throws for an
            // absent experiment.
            return ContainsKey(exp) && this[exp].ContainsKey(well);
        }
    }
}
