using System;
using System.Threading;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes
{
    /// <summary>
    /// Base for a run over one channel of one well. Subclasses do the work in Run and call
    /// SignalFinished when it is done, so listeners learn of completion from the event rather than
    /// from Run returning.
    /// </summary>
    internal abstract class BaseInstrumentChannelRunner
    {
        // Type                         declaration order
        // -----------------------------------------------
        // Subroutines:                 AAA (AAA)
        //                              AAA (Virtual)
        //                              AAA (Abstract/MustOverride)
        //                              Public
        //                              Protected
        //                              Private
        //                              Event Handlers

        /// <summary>The analysis results.</summary>
        protected ResultsCompound results;

        /// <summary>The analyzer settings.</summary>
        protected IAnalysisSettings analyzerSettings;

        /// <summary>The channel ID to analyze.</summary>
        protected int channelID;

        /// <summary>The well to be analyzed</summary>
        protected WellIdentifier well;

        /// <summary>
        /// Finished event which is raised whenever the analysis is done.
        /// </summary>
        public event EventHandler EvtFinished;


        /// <summary>
        /// Run the analysis.
        /// </summary>
        /// <param name="token">The token used to signalize cancellation.</param>
        public abstract void Run(CancellationToken token);


        /// <summary>
        /// Stores the references as given, without copying and without checking for null, so the
        /// runner reads and writes the caller's shared results and settings objects.
        /// </summary>
        protected BaseInstrumentChannelRunner(ResultsCompound results, IAnalysisSettings settings, WellIdentifier well, int chID)
        {
            this.results      = results;
            this.analyzerSettings = settings;
            this.channelID    = chID;
            this.well         = well;
        }


        /// <summary>
        /// Signal the finished event. Warning: do not call this method from the main thread, otherwise the result
        /// may be an endless loop.
        /// </summary>
        protected void SignalFinished()
        {
            // The null-conditional call makes this a no-op when no handler is attached. Handlers
            // run synchronously on the thread that signals, before this method returns.
            EvtFinished?.Invoke(this, new EventArgs());
        }
    }
}
