/*
 * Keeps offline channel selection analysis settings per well for each experiment, in a dictionary
 * of experiments whose values are dictionaries of wells. Entries are built in one of two ways.
 * From an analyzer settings collection, each well's algorithm settings come from the
 * ChannelSelectionSettings inside that experiment's NeuroSettings. From another collection of this
 * type, entries are cloned one by one. Either way a new entry is created with id 0 and filled by
 * Copy. Lookups go straight to the dictionaries and throw for absent keys.
 */
using System.Collections.Generic;
using System.Linq;

using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings.Neuro
{
    public class NeuroOfflineChannelSelectionAnalysisSettings : NeuroOfflineChannelSelectionAlgorithmSettings, IAnalysisSettings
    {
        public NeuroOfflineChannelSelectionAnalysisSettings(int id)
            : base(id)
        {
        }

        public void Copy(NeuroOfflineChannelSelectionAlgorithmSettings analysisSettings, bool copyID = true)
        {
            base.Copy(analysisSettings, copyID);
        }

        /// <summary>
        /// base.Copy is required: unqualified, Copy with this argument type would pick this same
        /// overload and recurse until the stack overflows.
        /// </summary>
        public void Copy(NeuroOfflineChannelSelectionAnalysisSettings analysisSettings, bool copyID = true)
        {
            base.Copy(analysisSettings, copyID);
        }

        public long Tick
        {
            // Returns -1 for every instance.
            get { return -1; }
        }
    }

    public class NeuroOfflineChannelSelectionAnalysisSettingsCollection : Dictionary<ExperimentIdentifier, Dictionary<WellIdentifier, NeuroOfflineChannelSelectionAnalysisSettings>>, IAnalysisSettingsCollection
    {
        /// <summary>
        /// Clones analyzer settings.
        /// </summary>
        /// <param name="source">
        /// The analyzer settings.
        /// </param>
        public void CloneFrom(AnalyzerSettingsCollection source)
        {
            // Prior contents are lost up front, so a throw partway through leaves a partial
            // rebuild.
            Clear();
            foreach (ExperimentIdentifier exp in source.Keys)
            {
                Add(exp, new Dictionary<WellIdentifier, NeuroOfflineChannelSelectionAnalysisSettings>());
                // Each well of the source experiment becomes one key here; a duplicate would make
                // the inner Add throw ArgumentException.
                foreach (WellIdentifier well in source[exp].Wells)
                {
                    this[exp].Add(well, new NeuroOfflineChannelSelectionAnalysisSettings(0));
                    ChannelSelectionSettings Selection = ((NeuroSettings)source[exp].ApplicationSettings).AnalyzerSettings.ChannelSelectionSettings;
                    // For a well with no entry, the default added to the source's selection
                    // settings is the offline type, built from well.ID.
                    Selection.AddIfMissing(well, new NeuroOfflineChannelSelectionAlgorithmSettings(well.ID));
                    // Read back through the base channel selection type, whatever entry the source
                    // stores for the well.
                    BaseChannelSelectionAlgorithmSettings Source = Selection.AlgorithmSettings[well];
                    // Sets the experiment's data-source settings on the stored object itself,
                    // before Copy reads from it.
                    Source.CopyDataSourceSettings(source[exp].DataSourceSettings);
                    this[exp][well].Copy(Source);
                }
            }
        }

        /// <summary>
        /// Clones offline channel selection analysis settings.
        /// </summary>
        /// <param name="source">
        /// The offline channel selection analysis settings.
        /// </param>
        public void CloneFrom(NeuroOfflineChannelSelectionAnalysisSettingsCollection source)
        {
            // With source being this collection, Clear empties it before the loop and nothing is
            // copied.
            Clear();
            foreach (ExperimentIdentifier exp in source.Keys)
            {
                Add(exp, new Dictionary<WellIdentifier, NeuroOfflineChannelSelectionAnalysisSettings>());
                foreach (WellIdentifier well in source[exp].Keys)
                {
                    this[exp].Add(well, new NeuroOfflineChannelSelectionAnalysisSettings(0));
                    NeuroOfflineChannelSelectionAnalysisSettings Source = source[exp][well];
                    // Source has the analysis type, so this binds to the overload declared for
                    // that type.
                    this[exp][well].Copy(Source);
                }
            }
        }

        public void AddExperiment(ExperimentIdentifier exp, AnalyzerSettings source)
        {
            // Assigning through the indexer overwrites an experiment already present instead of
            // throwing as Add would.
            this[exp] = new Dictionary<WellIdentifier, NeuroOfflineChannelSelectionAnalysisSettings>();
            foreach (WellIdentifier well in source.Wells)
            {
                this[exp].Add(well, new NeuroOfflineChannelSelectionAnalysisSettings(0));
                // The cast throws InvalidCastException if the application settings are not
                // NeuroSettings.
                ChannelSelectionSettings Selection = ((NeuroSettings)source.ApplicationSettings).AnalyzerSettings.ChannelSelectionSettings;
                Selection.AddIfMissing(well, new NeuroOfflineChannelSelectionAlgorithmSettings(well.ID));
                BaseChannelSelectionAlgorithmSettings Source = Selection.AlgorithmSettings[well];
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
            // Throws KeyNotFoundException if either key is absent; check with Contains first.
            return this[exp][well];
        }

        public IEnumerable<IAnalysisSettings> Get(ExperimentIdentifier exp)
        {
            return this[exp].Values;
        }

        public IEnumerable<IAnalysisSettings> Get()
        {
            // Flattens all wells of all experiments, evaluated only when the result is enumerated.
            return Values.SelectMany(x => x.Values);
        }

        public bool Contains(ExperimentIdentifier exp, WellIdentifier well)
        {
            return ContainsKey(exp) && this[exp].ContainsKey(well);
        }
    }
}
