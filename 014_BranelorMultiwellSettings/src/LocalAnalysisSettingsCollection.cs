using System.Collections.Generic;

using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings.RawData;

namespace Branelor.Multiwell.Settings
{
    /// <summary>
    /// This class contains the adapted analyzer settings while editing an target analyzer.
    /// When canceling the corresponding changes in the original analyzer settings are not applied.
    /// </summary>
    public class LocalAnalysisSettingsCollection : Dictionary<enAnalysisInstrument, IAnalysisSettingsCollection>
    {
        public enAnalysisTriggerSource TriggeredAnalysis { get; set; }

        /// <summary>
        /// Any source other than Disabled counts as triggered analysis.
        /// </summary>
        public bool IsTriggeredAnalysis
        {
            get { return this.TriggeredAnalysis != enAnalysisTriggerSource.Disabled; }
        }

        public LocalAnalysisSettingsCollection()
        {
            this.TriggeredAnalysis = enAnalysisTriggerSource.Disabled;
        }
    }
}
