/*
 * Wraps network burst detector algorithm settings as per-well analysis settings, kept in a
 * dictionary of experiments, each holding a dictionary of wells. Filling from an analyzer settings
 * collection reads the NetworkBurstDetectorSettings found in each experiment's NeuroSettings. As a
 * side effect it adds missing wells there and applies the experiment's data-source settings to the
 * stored objects. Filling from another collection of this type copies entry by entry into new
 * objects. The remaining members answer IAnalysisSettingsCollection queries by direct dictionary
 * lookup.
 */
using System.Collections.Generic;
using System.Linq;

using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings.Neuro
{
    public class NetworkBurstDetectorAnalysisSettings : NetworkBurstDetectorAlgorithmSettings, IAnalysisSettings
    {
        public NetworkBurstDetectorAnalysisSettings(int id)
            : base(id)
        {
        }

        /// <summary>
        /// base.Copy keeps this from resolving to itself: unqualified, this overload would be the
        /// best match for the argument and recurse.
        /// </summary>
        public void Copy(NetworkBurstDetectorAnalysisSettings analysisSettings, bool copyID = true)
        {
            base.Copy(analysisSettings, copyID);
        }

        public void Copy(NetworkBurstDetectorAlgorithmSettings analysisSettings, bool copyID = true)
        {
            base.Copy(analysisSettings, copyID);
        }

        public long Tick
        {
            // Constant -1 whatever the settings hold.
            get { return -1; }
        }
    }

    public class NetworkBurstDetectorAnalysisSettingsCollection : Dictionary<ExperimentIdentifier, Dictionary<WellIdentifier, NetworkBurstDetectorAnalysisSettings>>, IAnalysisSettingsCollection
    {
        /// <summary>
        /// Clones analyzer settings.
        /// </summary>
        /// <param name="source">
        /// The analyzer settings.
        /// </param>
        public void CloneFrom(AnalyzerSettingsCollection source)
        {
            // Everything held before is discarded, even if the rebuild below fails partway.
            Clear();
            foreach (ExperimentIdentifier exp in source.Keys)
            {
                Add(exp, new Dictionary<WellIdentifier, NetworkBurstDetectorAnalysisSettings>());
                foreach (WellIdentifier well in source[exp].Wells)
                {
                    // A well repeated in Wells makes this Add throw ArgumentException.
                    this[exp].Add(well, new NetworkBurstDetectorAnalysisSettings(0));
                    // The cast throws InvalidCastException when an experiment's
                    // ApplicationSettings is not NeuroSettings.
                    NetworkBurstDetectorSettings NBDetector = ((NeuroSettings)source[exp].ApplicationSettings).AnalyzerSettings.NetworkBurstDetectorSettings;
                    NBDetector.AddIfMissing(well, new NetworkBurstDetectorAlgorithmSettings(well.ID));
                    NetworkBurstDetectorAlgorithmSettings Source = NBDetector.AlgorithmSettings[well];
                    // Applied to the detector's stored per-well object, not the new entry. It runs
                    // before Copy so the entry receives the result.
                    Source.CopyDataSourceSettings(source[exp].DataSourceSettings);
                    this[exp][well].Copy(Source);
                }
            }
        }


        /// <summary>
        /// Clones Network Burst analysis settings.
        /// </summary>
        /// <param name="source">
        /// The network burst analysis settings.
        /// </param>
        public void CloneFrom(NetworkBurstDetectorAnalysisSettingsCollection source)
        {
            // Clear precedes the reads, so cloning from this same collection ends with it empty.
            Clear();
            foreach (ExperimentIdentifier exp in source.Keys)
            {
                Add(exp, new Dictionary<WellIdentifier, NetworkBurstDetectorAnalysisSettings>());
               foreach (WellIdentifier well in source[exp].Keys)
               {
                    this[exp].Add(well, new NetworkBurstDetectorAnalysisSettings(0));
                    NetworkBurstDetectorAnalysisSettings Source = source[exp][well];
                    this[exp][well].Copy(Source);
               }
            }
        }


        public void AddExperiment(ExperimentIdentifier exp, AnalyzerSettings source)
        {
            // Replaces any wells already stored for exp instead of merging with them.
            this[exp] = new Dictionary<WellIdentifier, NetworkBurstDetectorAnalysisSettings>();
            foreach (WellIdentifier well in source.Wells)
            {
                this[exp].Add(well, new NetworkBurstDetectorAnalysisSettings(0));
                NetworkBurstDetectorSettings NBDetector = ((NeuroSettings)source.ApplicationSettings).AnalyzerSettings.NetworkBurstDetectorSettings;
                NBDetector.AddIfMissing(well, new NetworkBurstDetectorAlgorithmSettings(well.ID));
                NetworkBurstDetectorAlgorithmSettings Source = NBDetector.AlgorithmSettings[well];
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
            // Throws KeyNotFoundException for an experiment that is not present; Contains tests
            // both keys without throwing.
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
            // Enumerated lazily across every experiment's wells, in dictionary order.
            return Values.SelectMany(x => x.Values);
        }

        public bool Contains(ExperimentIdentifier exp, WellIdentifier well)
        {
            return ContainsKey(exp) && this[exp].ContainsKey(well);
        }
    }
}
