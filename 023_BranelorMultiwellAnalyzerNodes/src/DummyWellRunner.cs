/*
 * Declares a well runner whose Run does nothing while its constructor still hands results,
 * settings, well and channels to the base runner, and an event-args type carrying the selected
 * channel indices for each well.
 */
using System.Collections.Generic;
using System.Threading;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes
{
    internal class DummyWellRunner : BaseInstrumentWellRunner
    {
        public DummyWellRunner(ResultsCompound results, IAnalysisSettings settings, WellIdentifier well, List<int> channels) : base(results, settings, well, channels)
        {
        }

        /// <summary>
        /// Returns at once without observing the token.
        /// </summary>
        public override void Run(CancellationToken token)
        {
        }
    }
    public class ChannelSelectionFinishedEventArgs : System.EventArgs
    {
        public ChannelSelectionFinishedEventArgs(System.Collections.Generic.Dictionary<Branelor.Multiwell.Utilities.WellIdentifier, System.Collections.Generic.HashSet<int>> selectedChannels)
        {
            SelectedChannels = selectedChannels;
        }

        /// <summary>
        /// Only the constructor assigns this, and it keeps the caller's dictionary reference rather
        /// than a copy.
        /// </summary>
        public System.Collections.Generic.Dictionary<Branelor.Multiwell.Utilities.WellIdentifier, System.Collections.Generic.HashSet<int>> SelectedChannels { get; private set; }
    }
}
