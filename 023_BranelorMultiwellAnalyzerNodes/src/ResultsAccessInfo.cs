using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes
{
    /// <summary>
    /// Container to keep track which analysis results will be available after running file runners. Contains information about dose and well. This container
    /// is mainly used by the meta algorithm if it requires results from other algorithms and runs in the same raw data file (cardio) or
    /// the same detection group (neuro). The meta algorithm checks which other algorithms will contribute results to the results compound
    /// and if it works inside the results compound.
    /// </summary>
    public class ResultsAccessInfo
    {
        /// <summary>
        /// Dose label as used as a key in the results compound.
        /// </summary>
        public string Dose { get; set; }
        public WellIdentifier Well { get; set; }
    }
}
