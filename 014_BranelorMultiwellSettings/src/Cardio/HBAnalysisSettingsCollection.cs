/*
 * Holds one local HB detector analysis entry per experiment and well, as nested dictionaries. It
 * fills them either from the global analyzer settings or from another collection of this type.
 * Filling from the global settings also writes into that source: a missing global HB entry for a
 * well is created with AddIfMissing, and the experiment's data source settings are copied into the
 * global entry before its values are copied locally. The other members give read access through
 * IAnalysisSettingsCollection.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Utilities;
using System.Xml.Serialization;
using System.Xml.Schema;
using Branelor.CardioTools;
using Branelor.Multiwell.Settings.Cardio;

namespace Branelor.Multiwell.Settings.Cardio
{
    /// <summary>
    /// hb detector analysis settings collection
    /// </summary>
    public class HBAnalysisSettingsCollection : Dictionary<ExperimentIdentifier, Dictionary<WellIdentifier, HBDetectorAnalysisSettings>>, IAnalysisSettingsCollection
    {
        /// <summary>
        /// Clear runs first, so experiments missing from source disappear. Each entry starts as a
        /// fresh object and is then overwritten by Copy; the algorithm-settings overload of Copy
        /// empties InternalUserDefinedThresholds.
        /// </summary>
        public void CloneFrom( AnalyzerSettingsCollection source )
        {
            this.Clear();
            foreach ( var exp in source.Keys )
            {
                this.Add( exp, new Dictionary<WellIdentifier, HBDetectorAnalysisSettings>() );
                foreach ( var well in source[exp].Wells )
                {
                    this[exp].Add( well, new HBDetectorAnalysisSettings( 0, 1, 0 ) );
                    var hbSettings = ((CardioSettings)source[exp].ApplicationSettings).AnalyzerSettings.HBDetectorSettings;
                    // find the well id in the settings
                    hbSettings.AddIfMissing( well, new HBDetectorAlgorithmSettings( well.ID, 1, 0 ) );
                    var analysisSettings = hbSettings.AlgorithmSettings[well];
                    analysisSettings.CopyDataSourceSettings( source[exp].DataSourceSettings );
                    this[exp][well].Copy( analysisSettings );
                }
            }
        }

        /// <summary>
        /// var resolves to HBDetectorAnalysisSettings here, so the more specific Copy overload is
        /// chosen and the user-defined thresholds are copied as well.
        /// </summary>
        public void CloneFrom( HBAnalysisSettingsCollection source )
        {
            this.Clear();
            foreach ( var exp in source.Keys )
            {
                this.Add( exp, new Dictionary<WellIdentifier, HBDetectorAnalysisSettings>() );
                foreach ( var well in source[exp].Keys )
                {
                    this[exp].Add( well, new HBDetectorAnalysisSettings( 0, 1, 0 ) );
                    var clonedAnalysisSetting = source[exp][well];
                    this[exp][well].Copy( clonedAnalysisSetting );
                }
            }
        }

        /// <summary>
        /// The indexer assignment replaces an existing experiment instead of throwing as Add would.
        /// Wells are filled the same way as in CloneFrom, including the write-back into source.
        /// </summary>
        public void AddExperiment( ExperimentIdentifier exp, AnalyzerSettings source )
        {
            this[exp] = new Dictionary<WellIdentifier, HBDetectorAnalysisSettings>();
            foreach ( var well in source.Wells )
            {
                this[exp].Add( well, new HBDetectorAnalysisSettings( 0, 1, 0 ) );
                var hbSettings = ((CardioSettings)source.ApplicationSettings).AnalyzerSettings.HBDetectorSettings;
                // find the well id in the settings
                hbSettings.AddIfMissing( well, new HBDetectorAlgorithmSettings( well.ID, 1, 0 ) );
                var analysisSettings = hbSettings.AlgorithmSettings[well];
                analysisSettings.CopyDataSourceSettings( source.DataSourceSettings );
                this[exp][well].Copy( analysisSettings );
            }
        }

        public IEnumerable<ExperimentIdentifier> Experiments()
        {
            return this.Keys;
        }

        public IEnumerable<WellIdentifier> Wells( ExperimentIdentifier exp )
        {
            return this[exp].Keys;
        }

        public IAnalysisSettings Get( ExperimentIdentifier exp, WellIdentifier well )
        {
            return this[exp][well];
        }

        public IEnumerable<IAnalysisSettings> Get( ExperimentIdentifier exp )
        {
            return this[exp].Values;
        }

        public IEnumerable<IAnalysisSettings> Get()
        {
            return this.Values.SelectMany( x => x.Values );
        }

        public bool Contains( ExperimentIdentifier exp, WellIdentifier well )
        {
            // && short-circuits, so a missing experiment returns false instead of throwing. The
            // other getters index directly and throw KeyNotFoundException for unknown keys.
            return ( this.ContainsKey( exp ) && this[exp].ContainsKey( well ) );
        }
    }
}
