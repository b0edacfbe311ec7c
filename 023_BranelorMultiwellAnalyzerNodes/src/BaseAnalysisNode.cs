using System;
using System.Threading;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.AnalyzerNodes
{
    /// <summary>
    /// This is the core class of the new analyzer architecture. Each Node of the Analyzer has a Name and a 
    /// Result that is assigned to it. Thus nodes can be combined into trees. Apart from that each nodes that
    /// implements this interface has its own analysis capability that depends on its current state.
    /// </summary>
    public abstract class BaseAnalysisNode : IAnalysisNode, IDisposable
    {
        public string Name { get; }

        public class ChannelChangedEventArgs : EventArgs
        {
            public ChannelChangedEventArgs(int channelID)
            {
                ChannelID = channelID;
            }

            public int ChannelID { get; private set; }
        }

        public class DoseChangedEventArgs : EventArgs
        {
            public DoseChangedEventArgs(string dose)
            {
                Dose = dose;
            }

            public string Dose { get; private set; }
        } 

        public event EventHandler<ChannelChangedEventArgs> EvtChannelChanged;
        public event EventHandler<DoseChangedEventArgs> EvtDoseChanged;

        private object threadLock = new object();
        volatile bool stop = false;
        volatile bool isRunning = false;
        private ManualResetEvent updateSignal = new ManualResetEvent(false);

        /// <summary>
        /// Each Analysis node needs to implement its own Update() method. It depends on its Results to run and if it
        /// detects that it can advance in analysis, it will process and change its Results. The updateLoop is used to
        /// determine whether something has changed.
        /// </summary>
        protected abstract void Update();

        /// <summary>
        /// The constructor subscribes to result events and starts the worker thread, so a node is
        /// live as soon as it is built.
        /// </summary>
        protected BaseAnalysisNode(string name, ResultsCompound results, AnalyzerSettingsCollection settings)
        {
            // these we need for signalling and setting the settings object.
            this.results = results;

            // we are assuming that we need to register to this events in all cases
            this.results.EvtResultsChanged += OnResultsChanged;
            this.results.EvtResultsReset += OnResultsReset;
            this.settings = settings;
            Name = name;

            // We are starting the updateloop on construction, the nodes should
            // then take care of themselves.
            StartUpdateLoop();
        }

        /// <summary>
        /// The finalizer only sets the stop flag; the loop thread still ends within about one wait
        /// period.
        /// </summary>
        ~BaseAnalysisNode()
        {
            Finish();
            Dispose(false);
        }

        protected Branelor.Multiwell.Results.ResultsCompound results;
        protected AnalyzerSettingsCollection settings;

        private void OnResultsReset(object sender, EventArgs e)
        {
            // a json file has been loaded, anything can have changed, 
            // thus we test to run again
            ContinueUpdateLoop();
        }

        private void OnResultsChanged(object sender, Results.BaseResults.ResultsChangedEventArgs e)
        {
            if (IsRelevantResultChange(e))
            {
                ContinueUpdateLoop();
            }
        }

        /// <summary>
        /// Could be that we need to resume our update loop.
        /// </summary>
        public void ContinueUpdateLoop()
        {
            // Set latches, so several changes arriving during one Update collapse into a single
            // extra run.
            updateSignal.Set();
        }

        public void StopUpdateLoop()
        {
            lock (threadLock)
            {
                stop = true;
            }
        }

        /// <summary>
        /// A restart after Stop only clears the flag while the old thread is still looping, so at
        /// most one loop thread runs per node.
        /// </summary>
        public void StartUpdateLoop()
        {
            lock (threadLock)
            {
                // we stop on Finish(); however the experiment loading might reset the analysis and the update loops 
                // must be restarted.
                stop = false;
                if (!isRunning)
                {
                    // start thread
                    isRunning = true;
                    Thread tThread = new Thread(this.UpdateLoop);
                    tThread.Name = Name + " Update";
                    tThread.Start();
                }
            }
        }

        /// <summary>
        /// Some of the Analysis Nodes might be not interested in all changes being made by an ResultsChanged
        /// event. IsRelevantResultChange() will be queried by the ResultsChanged eventhandler before a
        /// thread loop continuation gets triggered.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        protected virtual bool IsRelevantResultChange(BaseResults.ResultsChangedEventArgs e)
        {
            return true;
        }

        /// <summary>
        /// The stop flag is read under the lock once per iteration, so a stop takes effect within
        /// about one second or after the current Update.
        /// </summary>
        private void UpdateLoop()
        {
            bool run = true;
            while (run)
            {
                // recurrently get the status 
                lock (threadLock)
                {
                    if (stop)
                    {
                        isRunning = false;
                        run = false;
                        break;
                    }
                }
                try
                {
                    // Wait some time before starting to prevent node from going wild
                    if (updateSignal.WaitOne(1000))
                    {
                        // Reset comes before Update, so a change signalled during Update triggers
                        // another run rather than being lost.
                        updateSignal.Reset();
                        Update();
                    }
                }
                catch (ObjectDisposedException)
                {
                    stop = true;
                    isRunning = false;
                    break;
                }
            }
        }

        public virtual void Finish()
        {
            // Might be called by other observing runners.  in order to terminate a thread.
            StopUpdateLoop();
        }

        protected void SignalChannelChanged(int channel)
        {
            EvtChannelChanged?.Invoke(this, new ChannelChangedEventArgs(channel));
        }

        protected void SignalDoseChanged(string dose)
        {
            EvtDoseChanged?.Invoke(this, new DoseChangedEventArgs(dose));
        }

        #region IDisposable Members

        bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // dispose all local resources
                    results.EvtResultsChanged -= OnResultsChanged;
                    results.EvtResultsReset -= OnResultsReset;
                    updateSignal.Dispose();
                }
                disposed = true;
            }

        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
