/*
 * Adds a table of user-defined thresholds to the HB detector algorithm settings; the table exists
 * only in the local analysis copy.
 */
using System.Collections.Generic;
using Branelor.Multiwell.Utilities;
using Branelor.CardioTools;

namespace Branelor.Multiwell.Settings.Cardio
{
    public class HBDetectorAnalysisSettings : HBDetectorAlgorithmSettings, IAnalysisSettings
    {
        /// <summary>
        /// key: well id
        /// value: user defined threshold of the well
        /// </summary>
        public Dictionary<int, long> InternalUserDefinedThresholds { get; set; }

        public HBDetectorAnalysisSettings( int id, long tick, long conversionFactor )
            : base( id, tick, conversionFactor )
        {
            this.InternalUserDefinedThresholds = new Dictionary<int, long>();
        }

        /// <summary>
        /// The base type carries no thresholds, so copying from it empties the table.
        /// </summary>
        public void Copy( HBDetectorAlgorithmSettings analysisSettings, bool copyID = true )
        {
            base.Copy( analysisSettings, copyID );
            this.InternalUserDefinedThresholds.Clear();
        }

        /// <summary>
        /// Entries are added one by one into this object's own table, so later changes to either
        /// table do not affect the other.
        /// </summary>
        public void Copy( HBDetectorAnalysisSettings analysisSettings, bool copyID = true )
        {
            base.Copy( analysisSettings, copyID );
            this.InternalUserDefinedThresholds.Clear();
            foreach ( var item in analysisSettings.InternalUserDefinedThresholds )
            {
                this.InternalUserDefinedThresholds.Add( item.Key, item.Value );
            }
        }


    }
}
