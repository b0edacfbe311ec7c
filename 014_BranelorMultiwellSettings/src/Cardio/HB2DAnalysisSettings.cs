/*
 * Extends the HB2D algorithm settings with a timestamp type that is taken from HB detector
 * settings rather than from the HB2D values.
 */
using System.Linq;
using Branelor.Multiwell.Utilities;
using Branelor.CardioTools;

namespace Branelor.Multiwell.Settings.Cardio
{
    public class HB2DAnalysisSettings : HB2DAlgorithmSettings, IAnalysisSettings
    {
        /// <summary>
        /// timestamp type is copied from the hb settings of the local settings collection
        /// </summary>
        public enHBTimeStampType TimeStampType { get; set; }

        public HB2DAnalysisSettings( int id, long tick )
            : base( id, tick )
        {
        }

        /// <summary>
        /// Reset path: the HB2D values come from analysisSettings, and TimeStampType comes from the
        /// HB settings passed in.
        /// </summary>
        public void Copy( HB2DAlgorithmSettings analysisSettings, HBDetectorAlgorithmSettings hbSettings, bool copyID = true )
        {
            base.Copy( analysisSettings, copyID );
            this.TimeStampType = hbSettings.HBTimeStampType;
        }

        /// <summary>
        /// A copy from one local entry to another keeps the source's timestamp type.
        /// </summary>
        public void Copy( HB2DAnalysisSettings analysisSettings, bool copyID = true )
        {
            base.Copy( analysisSettings, copyID );
            this.TimeStampType = analysisSettings.TimeStampType;
        }
    }
}
