/*
 * Holds spike detector analysis settings for every well of every experiment, keyed first by
 * experiment and then by well. It is rebuilt from an analyzer settings collection, by reading the
 * spike detector settings in each experiment's NeuroSettings, or from another collection of this
 * type. AddExperiment adds or replaces a single experiment the same way. Each entry is a new
 * object made with the arguments 0, 1, 0 and then filled by Copy.
 */
using System.Collections.Generic;
using System.Linq;

using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings.Neuro
{
    /// <summary>
    /// The analyzer settings collection. It contains a dictionary of experiments and for each experiment a dictionary of the individual well settings.
    /// </summary>
    public class SpikeAnalysisSettingsCollection : Dictionary<ExperimentIdentifier, Dictionary<WellIdentifier, SpikeDetectorAnalysisSettings>>, IAnalysisSettingsCollection
    {
        /// <summary>
        /// Clones analyzer settings.
        /// </summary>
        /// <param name="source">
        /// The analyzer settings.
        /// </param>
        public void CloneFrom(AnalyzerSettingsCollection source)
        {
            // Drops existing experiments first; an exception later leaves only those already
            // rebuilt.
            Clear();
            foreach (ExperimentIdentifier exp in source.Keys)
            {
                Add(exp, new Dictionary<WellIdentifier, SpikeDetectorAnalysisSettings>());
                foreach (WellIdentifier well in source[exp].Wells)
                {
                    // A well that appears twice in Wells makes this Add throw ArgumentException.
                    this[exp].Add(well, new SpikeDetectorAnalysisSettings(0, 1, 0));
                    SpikeDetectorSettings Detector = ((NeuroSettings)source[exp].ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings;
                    // Gives the source detector a default entry built from well.ID when the well
                    // has none, so the lookup below has something to read.
                    Detector.AddIfMissing(well, new SpikeDetectorAlgorithmSettings(well.ID, 1, 0));
                    SpikeDetectorAlgorithmSettings Source = Detector.AlgorithmSettings[well];
                    // Runs on the source detector's own object before Copy, so the new entry gets
                    // the experiment's data-source settings.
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
        public void CloneFrom(SpikeAnalysisSettingsCollection source)
        {
            // Cloning from this collection itself yields an empty one, since Clear runs before
            // source is read.
            Clear();
            foreach (ExperimentIdentifier exp in source.Keys)
            {
                Add(exp, new Dictionary<WellIdentifier, SpikeDetectorAnalysisSettings>());
                foreach (WellIdentifier well in source[exp].Keys)
                {
                    this[exp].Add(well, new SpikeDetectorAnalysisSettings(0, 1, 0));
                    SpikeDetectorAnalysisSettings Source = source[exp][well];
                    this[exp][well].Copy(Source);
                }
            }
        }

        public void AddExperiment(ExperimentIdentifier exp, AnalyzerSettings source)
        {
            // Overwrites rather than merges any wells already held for exp.
            this[exp] = new Dictionary<WellIdentifier, SpikeDetectorAnalysisSettings>();
            foreach (WellIdentifier well in source.Wells)
            {
                this[exp].Add(well, new SpikeDetectorAnalysisSettings(0, 1, 0));
                SpikeDetectorSettings Detector = ((NeuroSettings)source.ApplicationSettings).AnalyzerSettings.SpikeDetectorSettings;
                Detector.AddIfMissing(well, new SpikeDetectorAlgorithmSettings(well.ID, 1, 0));
                SpikeDetectorAlgorithmSettings Source = Detector.AlgorithmSettings[well];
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
            // Throws KeyNotFoundException for an unknown experiment.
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
            // Lazy flattening; the collection must not change while the result is enumerated.
            return Values.SelectMany(x => x.Values);
        }

        public bool Contains(ExperimentIdentifier exp, WellIdentifier well)
        {
            // Checks exp first, so the inner lookup never sees a missing experiment.
            return ContainsKey(exp) && this[exp].ContainsKey(well);
        }
    }
}
