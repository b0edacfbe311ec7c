/*
 * Time-segment filter settings used as analysis settings: both Copy overloads forward to the base
 * copy, and the segment range can be replaced directly.
 */
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings.RawData
{
    public class TimeSegmentAnalysisSettings : TimeSegmentFilterAlgorithmSettings , IAnalysisSettings
    {
        public TimeSegmentAnalysisSettings(int id, long tick) : base(id, tick)
        { }

        public void Copy(TimeSegmentFilterAlgorithmSettings analysisSettings, bool copyID = true)
        {
            base.Copy(analysisSettings, copyID);
        }

        public void Copy(TimeSegmentAnalysisSettings analysisSettings, bool copyID = true)
        {
            base.Copy(analysisSettings, copyID);
        }

        /// <summary>
        /// Assigns the given range as it is, with no checks in this method.
        /// </summary>
        public void SetSegmentsUnchecked(SegmentedTimeRange segments)
        {
            SegmentedTimeRange = segments;
        }
    }
}
