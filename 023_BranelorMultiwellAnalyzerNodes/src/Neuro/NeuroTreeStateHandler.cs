/*
 * Holds a fixed chain of analysis nodes and translates between settings-handler instrument states
 * and node states. Idle maps to Enabled, Disabled to Disabled, Active to Bypassed and Modified to
 * StartAtNode, in both directions. SetInternalInstrumentStates pushes handler states onto the
 * nodes and GetInstrumentStates reads them back. GetAnalysisSubtreeRoot uses the StartAtNode marks
 * to find where a run begins. The tree is built in the constructor, so the public methods can rely
 * on a root being present.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Settings;
using Branelor.AnalysisTree;

namespace Branelor.Multiwell.AnalyzerNodes.Neuro
{
    public class NeuroTreeStateHandler : ITreeStateHandler, IDisposable
    {
        private AnalysisTree.AnalysisTree analysisTree = new AnalysisTree.AnalysisTree();
        private bool disposed = false;

        public NeuroTreeStateHandler()
        {
            MakeTree();
        }

        /// <summary>
        /// Builds a single chain: raw data, time segment, spectral filter, spike detection with spike
        /// analysis, burst detection, network burst detection, channel selection, then results. IDs
        /// are not consecutive, and X positions follow chain order.
        /// </summary>
        private void MakeTree()
        {
            analysisTree = new AnalysisTree.AnalysisTree();

            var rawData = new AnalysisInstrumentNode(0, enAnalysisInstrument.RawData);
            rawData.RelativePosition = new Point(0, 1);
            rawData.NodeState = NodeSettings.enState.Enabled;

            var timeSegment = new AnalysisInstrumentNode(1, enAnalysisInstrument.TimeSegment);
            timeSegment.RelativePosition = new Point(1, 1);
            timeSegment.NodeState = NodeSettings.enState.Enabled;
            rawData.Children.Add(timeSegment);

            var spectralFilter = new AnalysisInstrumentNode(2, enAnalysisInstrument.SpectralFilter);
            spectralFilter.RelativePosition = new Point(2, 1);
            spectralFilter.NodeState = NodeSettings.enState.Enabled;
            timeSegment.Children.Add(spectralFilter);

            var multiNode = new AnalysisMultiInstrumentNode(3, new List<enAnalysisInstrument>() 
            {enAnalysisInstrument.SpikeDetector, enAnalysisInstrument.SpikeAnalyzer } );
            multiNode.RelativePosition = new Point(3, 1);
            multiNode.NodeState = NodeSettings.enState.Enabled;
            // Blocking is set on the spike, burst and network burst nodes, cleared on the channel
            // selector and results, and left at its default on the first three nodes.
            multiNode.Blocking = true;
            spectralFilter.Children.Add(multiNode);

            var burstDetector = new AnalysisInstrumentNode(5, enAnalysisInstrument.BurstDetector);
            burstDetector.RelativePosition = new Point(4, 1);
            burstDetector.NodeState = NodeSettings.enState.Enabled;
            burstDetector.Blocking = true;
            multiNode.Children.Add(burstDetector);

            var networkBurstDetector = new AnalysisInstrumentNode(6, enAnalysisInstrument.NetworkBurstDetector);
            networkBurstDetector.RelativePosition = new Point(5, 1);
            networkBurstDetector.NodeState = NodeSettings.enState.Enabled;
            networkBurstDetector.Blocking = true;
            burstDetector.Children.Add(networkBurstDetector);

            var channelSelector = new AnalysisInstrumentNode(9, enAnalysisInstrument.ChannelSelector);
            channelSelector.RelativePosition = new Point(6, 1);
            channelSelector.NodeState = NodeSettings.enState.Enabled;
            channelSelector.Blocking = false;
            networkBurstDetector.Children.Add(channelSelector);

            var results = new AnalysisInstrumentNode(10, enAnalysisInstrument.Results);
            results.RelativePosition = new Point(7, 1);
            results.NodeState = NodeSettings.enState.Enabled;
            results.Blocking = false;
            channelSelector.Children.Add(results);

            // Only the root is stored; every other node is reached through Children.
            analysisTree.Root = rawData;
        }

        /// <summary>
        /// Walks the whole tree and keeps the last matching node visited, or returns null if none
        /// matches. The cast holds for every node here because the combined spike node is itself an
        /// AnalysisInstrumentNode, as its use with SetNodeState requires.
        /// </summary>
        private AnalysisNode GetInstrumentNode(enAnalysisInstrument instrument)
        {
            AnalysisNode ret = null;
            analysisTree.Root.Traverse(node =>
            {
                if (((AnalysisInstrumentNode) node).IsInstrument(instrument))
                {
                    ret = node;
                }
            });
            return ret;
        }

        public AnalysisInstrumentNode GetAnalysisSubtreeRoot(enAnalysisInstrument triggeringInstrument)
        {
            AnalysisNode triggerNode = GetInstrumentNode(triggeringInstrument);
            // Looks for a subtree root marked StartAtNode, the state that Modified maps to; when
            // none is found, the triggering node itself is returned.
            AnalysisNode instrumentRoot = TreeUtils.GetSubtreeRootWithState(triggerNode, 
                NodeSettings.enState.StartAtNode);
            return (AnalysisInstrumentNode)(instrumentRoot ?? triggerNode);
        }

        public void SetInternalInstrumentStates(BaseApplicationAnalysisNode.InstrumentStateDict states)
        {
            analysisTree.Root.Traverse(node =>
            {
                // The combined node must be tested first: it is also an AnalysisInstrumentNode, so
                // the second branch would otherwise handle it by its single Instrument value.
                if (node is AnalysisMultiInstrumentNode multiNode)
                {
                    // A set, so a state repeated by several instruments counts once; instruments
                    // missing from states are ignored.
                    var statesInNode = new HashSet<BaseAnalysisSettingsHandler.enInstrumentState>();
                    foreach (var instrument in multiNode.AnalysisInstruments)
                    {
                        if (states.ContainsKey(instrument))
                        {
                            statesInNode.Add(states[instrument]);
                        }
                    }
                    // Merge priority for the combined node: all Idle or none given gives
                    // Idle, then Disabled wins, then Modified, then Active. Example:
                    // Idle with Active gives Active.
                    if (statesInNode.Count == 0 || statesInNode.All(x => x == BaseAnalysisSettingsHandler.enInstrumentState.Idle))
                    {
                        SetNodeState(multiNode, BaseAnalysisSettingsHandler.enInstrumentState.Idle);
                    }
                    else if(statesInNode.Any(x => x == BaseAnalysisSettingsHandler.enInstrumentState.Disabled))
                    {
                        SetNodeState(multiNode, BaseAnalysisSettingsHandler.enInstrumentState.Disabled);
                    }
                    else if(statesInNode.Any(x => x == BaseAnalysisSettingsHandler.enInstrumentState.Modified))
                    {
                        SetNodeState(multiNode, BaseAnalysisSettingsHandler.enInstrumentState.Modified);
                    }
                    else if(statesInNode.Any(x => x == BaseAnalysisSettingsHandler.enInstrumentState.Active))
                    {
                        SetNodeState(multiNode, BaseAnalysisSettingsHandler.enInstrumentState.Active);
                    }
                }
                else if (node is AnalysisInstrumentNode instrumentNode &&
                         states.ContainsKey(instrumentNode.Instrument))
                {
                    // Instruments absent from states keep their current node state.
                    SetNodeState(instrumentNode, states[instrumentNode.Instrument]);
                }
            });
        }

        private void SetNodeState(AnalysisInstrumentNode node, BaseAnalysisSettingsHandler.enInstrumentState state)
        {
            // Inverse of the mapping in GetInstrumentStates; an undefined state value throws
            // ArgumentOutOfRangeException.
            switch (state)
            {
                case BaseAnalysisSettingsHandler.enInstrumentState.Idle:
                    node.NodeState = NodeSettings.enState.Enabled;
                    break;
                case BaseAnalysisSettingsHandler.enInstrumentState.Disabled:
                    node.NodeState = NodeSettings.enState.Disabled;
                    break;
                case BaseAnalysisSettingsHandler.enInstrumentState.Active:
                    node.NodeState = NodeSettings.enState.Bypassed;
                    break;
                case BaseAnalysisSettingsHandler.enInstrumentState.Modified:
                    node.NodeState = NodeSettings.enState.StartAtNode;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        public BaseApplicationAnalysisNode.InstrumentStateDict GetInstrumentStates()
        {
            var ret = new BaseApplicationAnalysisNode.InstrumentStateDict();
            analysisTree.Root.Traverse(node =>
            {
                // Each node reports one entry under its Instrument value, including the combined
                // spike node, whose merged state comes back as that single entry.
                enAnalysisInstrument key = ((AnalysisInstrumentNode)node).Instrument;
                switch (node.NodeState)
                {
                    // After SetInternalInstrumentStates, a single-instrument node reads back the
                    // state it was given, while the combined node reads back the merged state, for
                    // example Active from Idle plus Active.
                    case NodeSettings.enState.Enabled:
                        ret.Add(key, BaseAnalysisSettingsHandler.enInstrumentState.Idle);
                        break;
                    case NodeSettings.enState.Disabled:
                        ret.Add(key, BaseAnalysisSettingsHandler.enInstrumentState.Disabled);
                        break;
                    case NodeSettings.enState.Bypassed:
                        ret.Add(key, BaseAnalysisSettingsHandler.enInstrumentState.Active);
                        break;
                    case NodeSettings.enState.StartAtNode:
                        ret.Add(key, BaseAnalysisSettingsHandler.enInstrumentState.Modified);
                        break;
                    default:
                        // A node state outside the four mapped ones throws, so a new node state
                        // needs a case here and in SetNodeState.
                        throw new ArgumentOutOfRangeException();
                }
            });
            return ret;
        }

        public void Clear()
        {
            // Every node goes back to Enabled, so GetInstrumentStates then reports Idle for all of
            // them and no node is left marked StartAtNode.
            analysisTree.Root.Traverse(node =>
            {
                node.NodeState = NodeSettings.enState.Enabled;
            });
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls do nothing; the tree is only disposed on the
            // Dispose() path.
            if (!disposed)
            {
                if (disposing)
                {
                    analysisTree?.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Tells the runtime that no finalizer needs to run for this object.
            GC.SuppressFinalize(this);
        }
    }
}
