/*
 * Tree node that answers to several analysis instruments, so an instrument check matches it for
 * any instrument in its set.
 */
using System.Collections.Generic;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.AnalyzerNodes
{
    public class AnalysisMultiInstrumentNode : AnalysisInstrumentNode
    {
        public HashSet<enAnalysisInstrument> AnalysisInstruments { get; private set; }
        /// <summary>
        /// The first list entry becomes the base Instrument, so the list needs at least one item;
        /// duplicate entries collapse in the set.
        /// </summary>
        public AnalysisMultiInstrumentNode(int id, List<enAnalysisInstrument> instruments) : base (id, instruments[0])
        {
            AnalysisInstruments = new HashSet<enAnalysisInstrument>(instruments);
        }

        public override bool IsInstrument(enAnalysisInstrument instrument)
        {
            return base.IsInstrument(instrument) || AnalysisInstruments.Contains(instrument);
        }
    }
}
