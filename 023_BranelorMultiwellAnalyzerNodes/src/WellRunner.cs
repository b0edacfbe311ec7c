/*
 * Runs every analysis instrument for one well in sequence. The constructor walks the analysis tree
 * and builds one runner per node into a queue. Start then drains the queue, reports the first
 * failure through EvtError, and always ends with EvtWellFinished. The queue is consumed, so a
 * second Start runs nothing and only raises EvtWellFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Branelor.AnalysisTree;
using Branelor.Multiwell.AnalyzerNodes.Cardio;
using Branelor.Multiwell.AnalyzerNodes.Neuro;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes
{
    class WellRunner
    {
        private readonly ResultsCompound results;
        private readonly AnalyzerSettings settings;
        /// <summary>
        /// Per-instrument settings. A missing key makes the Dictionary indexer throw
        /// KeyNotFoundException when the runner is built.
        /// </summary>
        private readonly Dictionary<enAnalysisInstrument, IAnalysisSettings> analysisSettings;
        private readonly AnalysisInstrumentNode rootNode;
        private readonly WellIdentifier well;
        private readonly ExperimentIdentifier exp;
        /// <summary>
        /// Not readonly because InitializeInstruments clamps it to the well's channel count.
        /// </summary>
        private int numChannelGroups;
        private Queue<BaseInstrumentWellRunner> instruments;

        public class WellFinishedEventArgs : EventArgs
        {
            public WellFinishedEventArgs(ExperimentIdentifier experiment, WellIdentifier well, bool cancelled)
            {
                Well = well;
                Cancelled = cancelled;
                Experiment = experiment;
            }
            public ExperimentIdentifier Experiment { get; private set; }
            public WellIdentifier Well { get; private set; }
            public bool Cancelled { get; private set; }
        }

        public class WellErrorEventArgs : EventArgs
        {
            public WellErrorEventArgs(string message)
            {
                Message = message;
            }

            public string Message { get; private set; }
        }

        public event EventHandler<WellFinishedEventArgs> EvtWellFinished;
        public event EventHandler<WellErrorEventArgs> EvtError;

        public WellRunner(
            ResultsCompound localResults,
            AnalyzerSettings globalSettings,
            ExperimentIdentifier exp,
            WellIdentifier well, 
            Dictionary<enAnalysisInstrument, IAnalysisSettings> localSettings,
            AnalysisInstrumentNode rootNode, int numChannelGroups)
        {
            results = localResults;
            settings = globalSettings;
            analysisSettings = localSettings;
            this.rootNode = rootNode;
            this.well = well;
            this.exp = exp;
            this.numChannelGroups = numChannelGroups;
            InitializeInstruments();
        }

        public void Start(CancellationToken token)
        {
            try
            {
                // Cancellation is checked only between instruments; a running instrument sees the
                // token through Run.
                while (instruments.Count > 0)
                {
                    if (token.IsCancellationRequested)
                        break;

                    var nextInstrument = instruments.Dequeue();
                    nextInstrument.Run(token);
                }
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                // Uses the inner exception's message when the failure is wrapped in an
                // AggregateException. Any exception ends the loop, so the remaining instruments
                // are skipped.
                if (ex is AggregateException aex && aex.InnerException != null) msg = aex.InnerException.Message;
                EvtError?.Invoke(this, new WellErrorEventArgs(msg));
            }

            // Raised after both success and error; Cancelled reflects the token state at this
            // point.
            EvtWellFinished?.Invoke(this, new WellFinishedEventArgs(exp, well, token.IsCancellationRequested));
        }

        private void InitializeInstruments()
        {
            instruments = new Queue<BaseInstrumentWellRunner>();
            // Channels are the plate's recording electrodes for this well, in plate order.
            var channels = settings.Plate.Wells[well.ID].RecordingElectrodes.Select(x => x.ChannelID).ToList();
            // There can be no more groups than channels; for example, 4 groups over 3 channels
            // become 3, and a well without electrodes gets 0.
            numChannelGroups = Math.Min(numChannelGroups, channels.Count);
            rootNode.Traverse(node =>
            {
                // Runners are queued in the order the traversal visits the nodes, which is the
                // order Start runs them.
                instruments.Enqueue(MakeWellRunnerInstruments(((AnalysisInstrumentNode)node).Instrument, channels));
            }, false, true);
        }

        private BaseInstrumentWellRunner MakeWellRunnerInstruments(enAnalysisInstrument instrument, List<int> channels)
        {
            switch (instrument)
            {
                case enAnalysisInstrument.HB2D:
                    var wellInfo = settings.Plate.Wells[well.ID];
                    return new Cardio2DWellRunner(results, analysisSettings[instrument] as HB2DAnalysisSettings, well, channels, wellInfo);
                case enAnalysisInstrument.BurstDetector:
                case enAnalysisInstrument.QTDetector:
                case enAnalysisInstrument.Averager:
                    // Only these instruments receive the channel-group count.
                    return new ChannelWiseWellRunner(results, analysisSettings[instrument], well, channels, instrument, numChannelGroups);
                case enAnalysisInstrument.ChannelSelector:
                    return MakeChannelSelectorRunner(analysisSettings[instrument], channels);
                case enAnalysisInstrument.MinMaxDetector:
                    return new CardioMinMaxWellRunner(results, analysisSettings[instrument] as AverageMinMaxAnalysisSettings, well, channels);
                case enAnalysisInstrument.NetworkBurstDetector:
                    return new NeuroNetworkBurstWellRunner(results, analysisSettings[instrument] as NetworkBurstDetectorAnalysisSettings, well, channels);
                default:
                    // Instruments without a dedicated runner get a runner with null settings, so
                    // they still take a slot in the queue.
                    return new DummyWellRunner(results, null, well, channels);
            }
        }

        private BaseInstrumentWellRunner MakeChannelSelectorRunner(IAnalysisSettings selectionSettings, List<int> channels)
        {

            // A failed `as` cast leaves the settings null and does not throw here.
            if (settings.Application == MultiwellSettings.enApplication.Cardio)
            {
                var cardioSelectionSettings = selectionSettings as CardioOfflineChannelSelectionAnalysisSettings;
                var dilutionSeries = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID);
                return new CardioChannelSelectionWellRunner(results, cardioSelectionSettings, well, channels, dilutionSeries, IsChannelSelectorActive(cardioSelectionSettings));
            }
            var neuroSelectionSettings = selectionSettings as NeuroOfflineChannelSelectionAnalysisSettings;
            var neuroDilutionSeries = settings.ExperimentSettings.Compounds[0].WellSeries(well.ID);
            return new NeuroChannelSelectionWellRunner(results, neuroSelectionSettings, well, channels, neuroDilutionSeries, IsChannelSelectorActive(neuroSelectionSettings));
        }

        /// <summary>
        /// True when the root node reports ChannelSelector or auto-update is on, unless
        /// RunOnlyActiveChannelUpdate is set. For example, with auto-update on and
        /// RunOnlyActiveChannelUpdate on, the result is false.
        /// </summary>
        private bool IsChannelSelectorActive(BaseOfflineChannelSelectionAlgorithmSettings set)
        {
            return (rootNode.IsInstrument(enAnalysisInstrument.ChannelSelector) || set.AutoUpdateSelection) && !set.RunOnlyActiveChannelUpdate;
        }
    }
}
