using System;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.AnalyzerNodes
{
    /// <summary>
    /// An AnalysisRunner is the class that controls a test case in its current generation. It is 
    /// responsible for the following three tasks:
    /// 1. Prepare the analysis for running this test.
    /// 2. Trigger the analysis to run in the analysis tree.
    /// 3. Monitor the finishing of all tasks and signal the finishing of the test.
    /// Separating the runner from actual test leads to the implementation of one test core that can
    /// serve all different types of analysis. The specific runner shapes the analysis to its needs.
    /// </summary>
    public abstract class BaseAnalysisRunner
    {
        /// <summary>
        /// Since all analysis steps are run in the background, several events are defined to 
        /// uphold a flow of responsiveness between the runner and the calling object.
        /// </summary>

        #region AnalysisRunner Event pattern

        public event EventHandler EvtPartFinished;
        public event EventHandler EvtStarted;
        public event EventHandler<FinishedEventArgs> EvtFinished;
        public event EventHandler<ErrorEventArgs> EvtError;

        public class FinishedEventArgs : EventArgs
        {
            public FinishedEventArgs(bool cancelled)
            {
                Cancelled = cancelled;
            }
            public bool Cancelled { get; private set; }
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(string message)
            {
                Message = message;
            }

            public string Message { get; private set; }
        }
        protected void SignalStarted()
        {
            EvtStarted?.Invoke(this, new EventArgs());
        }

        protected void SignalFinished(bool cancelled)
        {
            EvtFinished?.Invoke(this, new FinishedEventArgs(cancelled));
        }

        protected void SignalPartFinished()
        {
            EvtPartFinished?.Invoke(this, new EventArgs());
        }

        protected void SignalError(string message)
        {
            EvtError?.Invoke(this, new ErrorEventArgs(message));
        }

        #endregion

        protected ResultsCompound localResults;
        protected AnalyzerSettingsCollection globalSettings;
        protected LocalAnalysisSettingsCollection localSettings;

        /// <summary>
        /// localResults is not set here and stays null unless a derived runner assigns it.
        /// </summary>
        protected BaseAnalysisRunner(AnalyzerSettingsCollection globalSettings, LocalAnalysisSettingsCollection settings, AnalysisInstrumentNode analysisRoot)
        {
            this.globalSettings = globalSettings;
            this.localSettings = settings;
            this.analysisRoot = analysisRoot;
        }

        protected AnalysisInstrumentNode analysisRoot;

        /// <summary>
        /// Start the analysis test case.
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Prepare the test case. Fetch all necessary resources, before analysis is actually started.
        /// </summary>
        public abstract void Initialize();
        /// <summary>
        /// Cancel is expected to end the run; the result is reported to listeners through
        /// SignalFinished with cancelled set to true.
        /// </summary>
        public abstract void Cancel();
    }
}
