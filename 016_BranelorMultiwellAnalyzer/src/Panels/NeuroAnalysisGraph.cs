/*
 * Builds the flowchart of analysis steps shown in this panel, plus a strip of stimulation triggers
 * along its bottom edge. MakeTree chains eight nodes: Raw, ROI, Filter, Spike, Burst, NB, ChanSel
 * and Results. Each node is the single child of the one before and sits one column further right
 * in row 1. A click on a node is mapped by its ID to an analysis instrument and passed to
 * SignalClick. GetNodeForTask finds a node again by its title, so the titles set in MakeTree and
 * the strings in GetNodeForTask must stay equal. The trigger strip stays hidden until AddTrigger
 * meets a source with time stamps, and ClearTriggers empties and hides it again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Branelor.AnalysisTree;
using Branelor.Multiwell.Settings;
using Branelor.MultiwellAnalyzer.Properties;
using GalmeNex;
using Svg;

namespace Branelor.MultiwellAnalyzer.Panels
{
    internal class NeuroAnalysisGraph : PanelAnalysisGraph
    {
        #region Fields

        /// <summary>
        /// Docked strip listing the stimulation triggers. It is created once in the constructor,
        /// kept for the panel's lifetime and hidden while it has nothing to show.
        /// </summary>
        private TriggeredAnalysisControl triggeredControl;

        #endregion Fields

        /// <summary>
        /// Raised whenever the trigger strip's selection changes. Subscribers get the selection as
        /// it stands at that moment, and the sender is the strip rather than this graph.
        /// </summary>
        public event EventHandler<SelectedTriggerEventArgs> EvtSelectedTriggerChanged;

        #region Constructors

        public NeuroAnalysisGraph()
        {
            triggeredControl = new TriggeredAnalysisControl();

            triggeredControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            // The strip is 75 pixels tall along the bottom edge. It starts hidden so that an
            // analysis without triggers shows only the flowchart.
            triggeredControl.Height = 75;
            triggeredControl.Visible = false;
            // Re-raises the strip's own event with this class's event args. Selected is read when
            // the strip fires, not when the handler is attached. The null-conditional call does
            // nothing when nobody listens.
            triggeredControl.EvtSelectedTriggerChanged += (s, e) => EvtSelectedTriggerChanged?.Invoke(s, new SelectedTriggerEventArgs(triggeredControl.Selected));
            this.Controls.Add(triggeredControl);
        }

        #endregion Constructors

        protected override void MakeTree()
        {
            // Each node's ID is its task enum cast to int. NodeClick switches on these IDs, so a
            // node added here needs a matching case there or its clicks are dropped.
            root = new AnalysisNode((int)MainAnalyzer.enTaskIDs.Raw);
            root.NodeState = NodeSettings.enState.isVisible;
            root.Title = "Raw";
            root.ToolTipText = "Raw data";
            // Positions are grid cells. X counts steps along the chain, from 0 for Raw to 7 for
            // Results, and every node sits in row 1.
            root.RelativePosition = new Point(0, 1);
            
            // Each state gets its own SvgDocument, parsed from a fresh MemoryStream over the
            // resource bytes. The visible, active and checked states share one picture, and only
            // the disabled state uses the separate _dis resource.
            root.Images[NodeSettings.enState.isVisible] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_RAW));
            root.Images[NodeSettings.enState.isActive] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_RAW));
            root.Images[NodeSettings.enState.isChecked] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_RAW));
            root.Images[NodeSettings.enState.isDisabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_RAW_dis));

            AnalysisNode roiNode = new AnalysisNode((int)MainAnalyzer.enTaskIDs.ROI);
            roiNode.NodeState = NodeSettings.enState.isVisible;
            roiNode.Title = "ROI";
            roiNode.ToolTipText = "Select time regions";
            roiNode.RelativePosition = new Point(1, 1);

            roiNode.Images[NodeSettings.enState.isVisible] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_ROI));
            roiNode.Images[NodeSettings.enState.isActive] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_ROI));
            roiNode.Images[NodeSettings.enState.isChecked] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_ROI));
            roiNode.Images[NodeSettings.enState.isDisabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_ROI_dis));

            // Raw's only child is ROI. Every later step is added as the single child of the step
            // before, giving a straight chain rather than a branching tree.
            root.Children.Add(roiNode);

            AnalysisNode filterNode = new AnalysisNode((int)MainAnalyzer.enTaskIDs.Filter);
            filterNode.NodeState = NodeSettings.enState.isVisible;
            filterNode.Title = "Filter";
            filterNode.ToolTipText = "Spectral Filter";
            filterNode.RelativePosition = new Point(2, 1);

            filterNode.Images[NodeSettings.enState.isVisible] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Filter));
            filterNode.Images[NodeSettings.enState.isActive] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Filter));
            filterNode.Images[NodeSettings.enState.isChecked] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Filter));
            filterNode.Images[NodeSettings.enState.isDisabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Filter_dis));

            roiNode.Children.Add(filterNode);

            AnalysisNode spikeDetectionNode = new AnalysisNode((int)MainAnalyzer.enTaskIDs.SpikeDetection);
            spikeDetectionNode.NodeState = NodeSettings.enState.isVisible;
            spikeDetectionNode.Title = "Spike";
            spikeDetectionNode.ToolTipText = "Spike detection";
            spikeDetectionNode.RelativePosition = new Point(3, 1);

            spikeDetectionNode.Images[NodeSettings.enState.isVisible] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_spike_detect));
            spikeDetectionNode.Images[NodeSettings.enState.isActive] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_spike_detect));
            spikeDetectionNode.Images[NodeSettings.enState.isChecked] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_spike_detect));
            spikeDetectionNode.Images[NodeSettings.enState.isDisabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_spike_detect_dis));
            // Spike detection is the first step marked Blocking. Burst, network burst and results
            // are marked the same way, while Raw, ROI, Filter and channel selection do not set the
            // flag.
            spikeDetectionNode.Blocking = true;

            filterNode.Children.Add(spikeDetectionNode);

            AnalysisNode burstDetectionNode = new AnalysisNode((int)MainAnalyzer.enTaskIDs.BurstDetection);
            burstDetectionNode.NodeState = NodeSettings.enState.isVisible;
            burstDetectionNode.Title = "Burst";
            burstDetectionNode.ToolTipText = "Burst detection";
            burstDetectionNode.RelativePosition = new Point(4, 1);

            burstDetectionNode.Images[NodeSettings.enState.isVisible] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_burst_detect));
            burstDetectionNode.Images[NodeSettings.enState.isActive] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_burst_detect));
            burstDetectionNode.Images[NodeSettings.enState.isChecked] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_burst_detect));
            burstDetectionNode.Images[NodeSettings.enState.isDisabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_burst_detect_dis));
            burstDetectionNode.Blocking = true;

            spikeDetectionNode.Children.Add(burstDetectionNode);

            AnalysisNode networkBurstNode = new AnalysisNode((int)MainAnalyzer.enTaskIDs.NeuralNetworkBursting);
            networkBurstNode.NodeState = NodeSettings.enState.isVisible;
            // The short title NB is also the key GetNodeForTask looks up for NetworkBurstAnalysis.
            networkBurstNode.Title = "NB";
            networkBurstNode.ToolTipText = "Network Burst detection";
            networkBurstNode.RelativePosition = new Point(5, 1);

            networkBurstNode.Images[NodeSettings.enState.isVisible] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_syncro_bursts));
            networkBurstNode.Images[NodeSettings.enState.isActive] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_syncro_bursts));
            networkBurstNode.Images[NodeSettings.enState.isChecked] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_syncro_bursts));
            networkBurstNode.Images[NodeSettings.enState.isDisabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_syncro_bursts));
            networkBurstNode.Blocking = true;

            burstDetectionNode.Children.Add(networkBurstNode);

            AnalysisNode channelSelectionNode = new AnalysisNode((int)MainAnalyzer.enTaskIDs.ChannelSelection);
            channelSelectionNode.NodeState = NodeSettings.enState.isVisible;
            channelSelectionNode.Title = "ChanSel";
            channelSelectionNode.ToolTipText = "Channel selection";
            channelSelectionNode.RelativePosition = new Point(6, 1);

            channelSelectionNode.Images[NodeSettings.enState.isVisible] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Channel_Select));
            channelSelectionNode.Images[NodeSettings.enState.isActive] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Channel_Select));
            channelSelectionNode.Images[NodeSettings.enState.isChecked] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Channel_Select));
            channelSelectionNode.Images[NodeSettings.enState.isDisabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Channel_Select_dis));

            // Channel selection is the child of the network burst step and sits one column before
            // Results.
            networkBurstNode.Children.Add(channelSelectionNode);

            AnalysisNode resultsNode = new AnalysisNode((int)MainAnalyzer.enTaskIDs.Results);
            resultsNode.NodeState = NodeSettings.enState.isVisible;
            resultsNode.Title = "Results";
            resultsNode.ToolTipText = "Results";
            resultsNode.RelativePosition = new Point(7, 1);

            resultsNode.Images[NodeSettings.enState.isVisible] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Stats));
            resultsNode.Images[NodeSettings.enState.isActive] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Stats));
            resultsNode.Images[NodeSettings.enState.isChecked] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Stats));
            resultsNode.Images[NodeSettings.enState.isDisabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Stats));
            resultsNode.Blocking = true;

            channelSelectionNode.Children.Add(resultsNode);

            // The new root is handed to the tree only after the whole chain is built, so the tree
            // never holds a half-built chain from this call.
            tree.Root = root;
        }

        /// <summary>
        /// Turns a clicked node into the instrument to open. For example, a node with ID
        /// SpikeDetection yields SpikeDetector, which goes to SignalClick. Each of the eight IDs
        /// created in MakeTree has a case; any other ID returns without signalling anything.
        /// </summary>
        protected override void NodeClick(AnalysisNode node)
        {
            enAnalysisInstrument instrument;

            switch (node.ID)
            {
                case (int)MainAnalyzer.enTaskIDs.Raw:
                    instrument = enAnalysisInstrument.RawData;
                    break;

                case (int)MainAnalyzer.enTaskIDs.ROI:
                    instrument = enAnalysisInstrument.TimeSegment;
                    break;

                case (int)MainAnalyzer.enTaskIDs.Filter:
                    instrument = enAnalysisInstrument.SpectralFilter;
                    break;

                case (int)MainAnalyzer.enTaskIDs.SpikeDetection:
                    instrument = enAnalysisInstrument.SpikeDetector;
                    break;

                case (int)MainAnalyzer.enTaskIDs.ChannelSelection:
                    instrument = enAnalysisInstrument.ChannelSelector;
                    break;

                case (int)MainAnalyzer.enTaskIDs.BurstDetection:
                    instrument = enAnalysisInstrument.BurstDetector;
                    break;

                case (int)MainAnalyzer.enTaskIDs.Results:
                    instrument = enAnalysisInstrument.Results;
                    break;

                case (int)MainAnalyzer.enTaskIDs.NeuralNetworkBursting:
                    instrument = enAnalysisInstrument.NetworkBurstDetector;
                    break;

                default:
                    return;
            }

            SignalClick(instrument);
        }

        /// <summary>
        /// Finds the node for a UI task by title through TreeUtils rather than by ID, so renaming a
        /// title here or in MakeTree breaks the lookup. Both the plain and the triggered spike
        /// analysis map to the same Spike node.
        /// </summary>
        protected override AnalysisNode GetNodeForTask(UIStateHandler.enTask task)
        {
            AnalysisNode node;
            switch (task)
            {
                case UIStateHandler.enTask.RawDataReading:
                    node = TreeUtils.GetNodeWithTitle(this.tree, "Raw");
                    break;
                case UIStateHandler.enTask.ROISelection:
                    node = TreeUtils.GetNodeWithTitle(this.tree, "ROI");
                    break;
                case UIStateHandler.enTask.Filter:
                    node = TreeUtils.GetNodeWithTitle(this.tree, "Filter");
                    break;
                case UIStateHandler.enTask.SpikeAnalysis:
                case UIStateHandler.enTask.SpikeTriggeredAnalysis:
                    node = TreeUtils.GetNodeWithTitle(this.tree, "Spike");
                    break;
                case UIStateHandler.enTask.BurstAnalysis:
                    node = TreeUtils.GetNodeWithTitle(this.tree, "Burst");
                    break;
                case UIStateHandler.enTask.Results:
                    node = TreeUtils.GetNodeWithTitle(this.tree, "Results");
                    break;
                case UIStateHandler.enTask.ChannelSelection:
                    node = TreeUtils.GetNodeWithTitle(this.tree, "ChanSel");
                    break;
                case UIStateHandler.enTask.NetworkBurstAnalysis:
                    node = TreeUtils.GetNodeWithTitle(this.tree, "NB");
                    break;
                default:
                    // Tasks without a flowchart node, such as Import, Clear, Analyze or Save, end
                    // here with an exception rather than a null node.
                    throw new ArgumentOutOfRangeException("task", task, null);
            }

            return node;
        }

        /// <summary>
        /// Adds a strip entry for every trigger source that has at least one time stamp, then shows
        /// the strip if any source had one. Sources with empty lists add nothing and leave the
        /// strip's visibility alone. This method can only show the strip, never hide it.
        /// </summary>
        public void AddTrigger(AnalyzerSettings settings)
        {
            foreach (enAnalysisTriggerSource source in settings.TriggerTimeStamps.Keys)
            {
                CheckAndAddTrigger(settings, source);
            }

            // With no sources, or only empty time-stamp lists, the strip stays as it was.
            if (settings.TriggerTimeStamps.Count > 0)
            {
                if (settings.TriggerTimeStamps.Values.Any(x => x.Count > 0))
                {
                    triggeredControl.Visible = true;
                }
            }
        }

        /// <summary>
        /// Expects source to be a key of settings.TriggerTimeStamps, which AddTrigger guarantees by
        /// iterating those keys. An empty list returns at once, so even an unlisted source throws
        /// only when it actually has time stamps.
        /// </summary>
        private void CheckAndAddTrigger(AnalyzerSettings settings, enAnalysisTriggerSource source)
        {
            if (settings.TriggerTimeStamps[source].Count > 0)
            {
                switch (source)
                {
                    case enAnalysisTriggerSource.LedStimulation:
                        break;

                    case enAnalysisTriggerSource.ElectricalStimulation:
                        triggeredControl.AddElectricalTrigger();
                        break;
                    case enAnalysisTriggerSource.Led0:
                    {
                        // The LED cases cast settings to MultiwellSettings, so any other
                        // AnalyzerSettings subclass with LED time stamps throws
                        // InvalidCastException here. Led0 asks the stimulator for LED 0, Led1 for
                        // 1 and Led2 for 2. When the stimulator returns null, no entry is added
                        // for that LED.
                        InfoLed info = ((MultiwellSettings)settings).ApplicationSettings.LedStimulatorSettings.LedStimulator.GetLedInfo(0);
                        if (info != null)
                        {
                            triggeredControl.AddLedTrigger(info);
                        }
                        break;
                    }
                    case enAnalysisTriggerSource.Led1:
                    {
                        InfoLed info = ((MultiwellSettings)settings).ApplicationSettings.LedStimulatorSettings.LedStimulator.GetLedInfo(1);
                        if (info != null)
                        {
                            triggeredControl.AddLedTrigger(info);
                        }
                        break;
                    }
                    case enAnalysisTriggerSource.Led2:
                    {
                        InfoLed info = ((MultiwellSettings)settings).ApplicationSettings.LedStimulatorSettings.LedStimulator.GetLedInfo(2);
                        if (info != null)
                        {
                            triggeredControl.AddLedTrigger(info);
                        }
                        break;
                    }
                    default:
                        // An unlisted source with time stamps stops AddTrigger with this
                        // exception. The strip's visibility is left unchanged, because the show
                        // step comes after the loop.
                        throw new ArgumentOutOfRangeException("source", source, null);
                }
            }
        }

        /// <summary>
        /// Forwards to the strip. The graph keeps no trigger state of its own, so the strip is the
        /// single place where triggers are held.
        /// </summary>
        public void EnableTrigger(enAnalysisTriggerSource source, bool enable)
        {
            triggeredControl.EnableTrigger(source, enable);
        }

        public void DisableAllTriggers()
        {
            triggeredControl.DisableAllTriggers();
        }

        /// <summary>
        /// Empties the strip and hides it. It becomes visible again only through a later AddTrigger
        /// call that finds time stamps.
        /// </summary>
        public void ClearTriggers()
        {
            triggeredControl.Clear();
            triggeredControl.Visible = false;
        }

        /// <summary>
        /// Carries the strip's selection at the moment it changed, as built by the handler in the
        /// constructor.
        /// </summary>
        public class SelectedTriggerEventArgs : EventArgs
        {
            public TriggeredAnalysisControl.SelectedTrigger SelectedTrigger { get; }

            public SelectedTriggerEventArgs(TriggeredAnalysisControl.SelectedTrigger selectedTriggers)
            {
                SelectedTrigger = selectedTriggers;
            }
        }

        #region Clean Up

        /// <summary>
        /// When disposing is true, disposes the trigger strip before the base panel. The
        /// null-conditional covers a field that was never set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                triggeredControl?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion Clean Up
    }
}
