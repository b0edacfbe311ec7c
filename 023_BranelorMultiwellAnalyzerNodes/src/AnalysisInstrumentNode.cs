using Branelor.AnalysisTree;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.AnalyzerNodes
{
    /// <summary>
    /// This class mainly encapsulates the functionality of the AnalysisNode class. The purpose is that it 
    /// further specializes the tree node and extends it with additional analysis instrument
    /// specific functionality.
    /// </summary>
    public class AnalysisInstrumentNode : AnalysisNode
    {
        /// <summary>
        /// AnalysisInstrument property needed for locating the node in the analysis tree.
        /// </summary>
        public enAnalysisInstrument Instrument
        {
            get;
            private set;
        }

        public AnalysisInstrumentNode(int id, enAnalysisInstrument instrument) : base(id)
        {
            Instrument = instrument;
        }

        /// <summary>
        /// Overridden by nodes that stand for several instruments, so callers should use this
        /// rather than comparing Instrument directly.
        /// </summary>
        public virtual bool IsInstrument(enAnalysisInstrument instrument)
        {
            return (Instrument == instrument);
        }
    }
}
