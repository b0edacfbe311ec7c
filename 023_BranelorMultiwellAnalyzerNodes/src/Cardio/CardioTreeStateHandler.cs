using Branelor.AnalysisTree;
using Branelor.Multiwell.Settings;
using System;
using System.Linq;

namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
    /// <summary>
    /// Class handling the analysis tree initialization and state caching for a cardio analysis.
    /// </summary>
    public class CardioTreeStateHandler : ITreeStateHandler, IDisposable
    {
        private bool disposed = false;
        #region Members

        // tree which models the processing chain of instruments.
        AnalysisTree.AnalysisTree analysisTree = new AnalysisTree.AnalysisTree();

        #endregion

        #region cTor

        public CardioTreeStateHandler()
        {
            MakeTree();
        }

        #endregion

        #region private methods

        void MakeTree()
        {
            // Discards any tree built earlier, so each call starts from a fresh chain with every
            // node set to Pass.
            analysisTree = new AnalysisTree.AnalysisTree();
            // Ids 4 and 7 are never used; GetInstrumentNode looks nodes up by instrument type, not
            // by id.
            AnalysisInstrumentNode root = new
                AnalysisInstrumentNode(0, enAnalysisInstrument.RawData);
            root.RelativePosition = new System.Drawing.Point(0, 2);
            root.NodeState = NodeSettings.enState.Pass;

            AnalysisInstrumentNode timeSegment =
                new AnalysisInstrumentNode(1, enAnalysisInstrument.TimeSegment);
            timeSegment.RelativePosition = new System.Drawing.Point(1, 2);
            timeSegment.NodeState = NodeSettings.enState.Pass;
            // add time segment node as a child

            root.Children.Add(timeSegment);

            AnalysisInstrumentNode spectralFilter =
              new AnalysisInstrumentNode(2, enAnalysisInstrument.SpectralFilter);
            spectralFilter.RelativePosition = new System.Drawing.Point(2, 2);
            spectralFilter.NodeState = NodeSettings.enState.Pass;

            // add spectral filter node as a child of time segment
            timeSegment.Children.Add(spectralFilter);

            AnalysisInstrumentNode hbDetector =
                new AnalysisInstrumentNode(3, enAnalysisInstrument.HBDetector);
            hbDetector.RelativePosition = new System.Drawing.Point(3, 2);
            hbDetector.NodeState = NodeSettings.enState.Pass;
            // HB detector, averager, QT detector and HB2D are marked Blocking, while channel selector,
            // min/max detector and results are not.
            hbDetector.Blocking = true;

            // add HB detector node as a child of spectral filter
            spectralFilter.Children.Add(hbDetector);

            AnalysisInstrumentNode averager =
                new AnalysisInstrumentNode(5, enAnalysisInstrument.Averager);
            averager.RelativePosition = new System.Drawing.Point(4, 2);
            averager.NodeState = NodeSettings.enState.Pass;
            averager.Blocking = true;

            hbDetector.Children.Add(averager);

            AnalysisInstrumentNode qtDetector =
                new AnalysisInstrumentNode(6, enAnalysisInstrument.QTDetector);
            qtDetector.RelativePosition = new System.Drawing.Point(5, 2);
            qtDetector.NodeState = NodeSettings.enState.Pass;
            qtDetector.Blocking = true;

            averager.Children.Add(qtDetector);


            AnalysisInstrumentNode hb2D =
                new AnalysisInstrumentNode(8, enAnalysisInstrument.HB2D);
            // HB2D, channel selector and min/max detector share column 6 and differ only in row
            // (1, 2, 3), so they are drawn side by side as parallel branches.
            hb2D.RelativePosition = new System.Drawing.Point(6, 1);
            hb2D.NodeState = NodeSettings.enState.Pass;
            hb2D.Blocking = true;

            // add HB2D node to HB detector node as a child
            hbDetector.Children.Add(hb2D);


            AnalysisInstrumentNode channelSelector =
                new AnalysisInstrumentNode(9, enAnalysisInstrument.ChannelSelector);
            channelSelector.RelativePosition = new System.Drawing.Point(6, 2);
            channelSelector.NodeState = NodeSettings.enState.Pass;
            channelSelector.Blocking = false;

            qtDetector.Children.Add(channelSelector);


            AnalysisInstrumentNode minMaxDetector =
                new AnalysisInstrumentNode(10, enAnalysisInstrument.MinMaxDetector);
            minMaxDetector.RelativePosition = new System.Drawing.Point(6, 3);
            minMaxDetector.NodeState = NodeSettings.enState.Pass;
            minMaxDetector.Blocking = false;

            hbDetector.Children.Add(minMaxDetector);


            AnalysisInstrumentNode results =
                new AnalysisInstrumentNode(11, enAnalysisInstrument.Results);
            results.RelativePosition = new System.Drawing.Point(7, 2);
            results.NodeState = NodeSettings.enState.Pass;
            results.Blocking = false;


            // node is a child of min/max detector, channel selector and HB2D
            minMaxDetector.Children.Add(results);
            channelSelector.Children.Add(results);
            hb2D.Children.Add(results);

            analysisTree.Root = root;
        }

        AnalysisNode GetInstrumentNode(enAnalysisInstrument instrument)
        {
            AnalysisNode ret = null;
            // Traverse visits every node and the last match wins; for the shared export node this
            // is the same object on every path.
            analysisTree.Root.Traverse(node =>
            {
                // The cast assumes every node in the tree is an AnalysisInstrumentNode, which
                // MakeTree ensures.
                if (((AnalysisInstrumentNode)node).IsInstrument(instrument))
                    ret = node;
            });
            return ret;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Find the root node of the subtree triggered by the given instrument type
        /// </summary>
        /// <param name="triggeringInstrument">Determines which subtree branch to analyze.</param>
        /// <returns>If the given triggering instrument type has a node in the tree, and that node 
        /// has a parent marked TargetNode (= a recipe selection node) then that parent is returned. 
        /// If any node in this chain has no parent, the top node is returned.
        /// If no such parent or grandparent exists then just the triggeringInstrument node is returned
        /// If triggeringInstruments does not exist in the tree (null is returned</returns>
        public AnalysisInstrumentNode GetAnalysisSubtreeRoot(enAnalysisInstrument triggeringInstrument
            )
        {
            // A null result falls through to the ?? and is returned as null when the instrument
            // has no node.
            AnalysisNode instrument = GetInstrumentNode(triggeringInstrument);
            return (AnalysisInstrumentNode)(TreeUtils.GetSubtreeRootWithState(instrument, NodeSettings.enState.Target)
                ?? instrument);
        }

        public void SetInternalInstrumentStates(BaseApplicationAnalysisNode.InstrumentStateDict states)
        {

            
            // Keys with no node in this tree are ignored, so a dictionary from a richer tree can
            // be applied safely.
            foreach (var key in states.Keys)
            {

                var node = (AnalysisInstrumentNode)GetInstrumentNode(key);
                if (node != null)
                {
                    switch (states[key])
                    {
                        case BaseAnalysisSettingsHandler.enInstrumentState.Idle:
                            node.NodeState = NodeSettings.enState.Pass;
                            break;
                        case BaseAnalysisSettingsHandler.enInstrumentState.Disabled:
                            node.NodeState = NodeSettings.enState.Skip;
                            break;
                        case BaseAnalysisSettingsHandler.enInstrumentState.Modified:
                            node.NodeState = NodeSettings.enState.Target;
                            break;
                        case BaseAnalysisSettingsHandler.enInstrumentState.Active:
                            node.NodeState = NodeSettings.enState.RecalculateOutput;
                            break;
                        default:
                            // A new enInstrumentState value with no mapping here throws, not being
                            // silently dropped.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        public BaseApplicationAnalysisNode.InstrumentStateDict GetInstrumentStates()
        {
            BaseApplicationAnalysisNode.InstrumentStateDict ret = new BaseApplicationAnalysisNode.InstrumentStateDict();

            // Add throws on a duplicate key, which can happen if Traverse reports the shared
            // export node once per parent.
            analysisTree.Root.Traverse(node =>
            {
                var instrument = ((AnalysisInstrumentNode) node).Instrument;
                switch (node.NodeState)
                {
                    case NodeSettings.enState.Pass:
                        ret.Add(instrument, BaseAnalysisSettingsHandler.enInstrumentState.Idle);
                        break;
                    case NodeSettings.enState.Skip:
                        ret.Add(instrument, BaseAnalysisSettingsHandler.enInstrumentState.Disabled);
                        break;
                    case NodeSettings.enState.Target:
                        ret.Add(instrument, BaseAnalysisSettingsHandler.enInstrumentState.Modified);
                        break;
                    case NodeSettings.enState.RecalculateOutput:
                        ret.Add(instrument, BaseAnalysisSettingsHandler.enInstrumentState.Active);
                        break;
                    default:
                        // This switch must stay the exact inverse of the mapping in
                        // SetInternalInstrumentStates so states round-trip.
                        throw new ArgumentOutOfRangeException();
                }
            });

            return ret;
        }

        public void Clear()
        {
            // Resets states only; the tree shape and Blocking flags set in MakeTree are kept.
            analysisTree.Root.Traverse(node => { node.NodeState = NodeSettings.enState.Pass; });
        }


        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls harmless.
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
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        #endregion
    }
}
