/*
 * Processes one raw data file one dose at a time. After each dose it blocks until that dose's
 * runner signals it is finished, and it raises an event per finished dose. After the last dose it
 * runs offline channel selection, whose finished event writes the selected channels for each well
 * into the results compound. A ManualResetEvent links each runner's finished event to the waiting
 * loop, and Dispose releases it and unhooks the selector handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;


namespace Branelor.Multiwell.AnalyzerNodes
{
    internal class RawDataFileRunner: IDisposable
    {
        /// <summary>
        /// Carries the zero-based index of the dose that has just completed.
        /// </summary>
        public class DoseFinishedEventArgs : EventArgs
        {
            public DoseFinishedEventArgs(int doseIndex)
            {
                DoseIndex = doseIndex;
            }

            public int DoseIndex { get; private set; }
        }

        private ResultsCompound results;
        private AnalyzerSettings settings;
        private LocalAnalysisSettingsCollection analysisSettings;
        private readonly ExperimentIdentifier exp;
        private ExperimentWellSet wellSet;
        private readonly AnalysisInstrumentNode analysisRoot;

        private IOfflineChannelSelector channelSelector;
        /// <summary>
        /// Shared by Run, which waits on it, and OnDoseFinished, which sets it; it starts
        /// unsignalled.
        /// </summary>
        private readonly ManualResetEvent waitForDoseFinished = new ManualResetEvent(false);
        private bool disposed;

        /// <summary>
        /// Keyed by dose index. The slots start as null and are filled lazily in Run, so a later
        /// Run reuses the runners it already built.
        /// </summary>
        private Dictionary<int, IRawDataDoseRunner> doseRunners;

        public event EventHandler<DoseFinishedEventArgs> EvtDoseFinished;

        public RawDataFileRunner(ResultsCompound results, AnalyzerSettings globalSettings, LocalAnalysisSettingsCollection settings, ExperimentIdentifier exp, ExperimentWellSet wells, AnalysisInstrumentNode analysisRoot)
        {
            this.results = results;
            this.settings = globalSettings;
            this.analysisSettings = settings;
            this.exp = exp;
            this.wellSet = wells;
            this.analysisRoot = analysisRoot;

            InitializeDoseRunners();
        }

        private void InitializeDoseRunners()
        {
            doseRunners = new Dictionary<int, IRawDataDoseRunner>();

            // The dose count comes from the first compound; Run's loop uses the same count, so
            // every index it reads has a slot.
            for (int i = 0; i < settings.ExperimentSettings.Compounds.First().GetDosePerWellCount(); 
                i++) {
                doseRunners.Add(i, null);
            }

            channelSelector = ChannelSelectorFactory.MakeChannelSelector(results, settings, analysisSettings, exp, wellSet, settings.ExperimentSettings.Compounds[0]);
            channelSelector.EvtChannelSelectionFinished += OnChannelSelectionFinished;
        }

        public void Run(CancellationToken token)
        {
            // Clears any signal left over from an earlier or cancelled run, so the first wait
            // cannot pass early.
            waitForDoseFinished.Reset();

            for(int i = 0; i < settings.ExperimentSettings.Compounds[0].GetDosePerWellCount(); i++) {
                // Cancellation is checked only between doses, and returning here also skips
                // channel selection.
                if(token.IsCancellationRequested) {
                    return;
                }

                if(doseRunners[i] == null) {
                    doseRunners[i] = DoseRunnerFactory.MakeDoseRunner(results, settings, analysisSettings, exp, wellSet, i, analysisRoot);
                }

                // The handler is attached before Start, so a runner that finishes during Start
                // still sets the event before WaitOne is reached.
                doseRunners[i].EvtFinished += OnDoseFinished;
                doseRunners[i].Start(token);

                // Blocks with no timeout until OnDoseFinished signals; the Reset re-arms the event
                // for the next dose.
                waitForDoseFinished.WaitOne();
                waitForDoseFinished.Reset();

                // Detaching matters because runners are reused; without it, a later Run would
                // attach the handler a second time.
                doseRunners[i].EvtFinished -= OnDoseFinished;

                EvtDoseFinished?.Invoke(this, new DoseFinishedEventArgs(i));
            }

            //this runs offline channel selection and sets the resulting channels in the results compound instance
            channelSelector.SelectChannels();            
        }

        private void OnDoseFinished(object sender, EventArgs e)
        {
            // Once disposed, the wait handle has been released, so a late finish signal is
            // ignored.
            if (!disposed) {
                waitForDoseFinished.Set();
            }
        }

        private void OnChannelSelectionFinished(object sender, ChannelSelectionFinishedEventArgs e)
        {
            // Each selected set replaces the result channels of its well in the results compound.
            foreach (KeyValuePair<WellIdentifier, HashSet<int>> channelsPerWell in e.SelectedChannels) {
                results.SetResultChannelsForWell(channelsPerWell.Key, channelsPerWell.Value);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed) {
                // The flag is set first, so any further Dispose call does nothing.
                disposed = true;

                if (disposing) {
                    waitForDoseFinished.Dispose();
                    channelSelector.EvtChannelSelectionFinished -= OnChannelSelectionFinished;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
