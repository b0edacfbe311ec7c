/*
 * Builds the neuro analysis flowchart as a single chain of eight nodes, and translates between
 * those nodes, clicks and UI tasks. MakeTree creates the chain Raw, ROI, Filter, Spike, Burst, NB,
 * ChanSel, Results, with each node the only child of the one before, and hands its head to the
 * inherited tree. NodeClick turns a clicked node's numeric ID into an analysis instrument and
 * passes it to SignalClick. GetNodeForTask goes the other way and finds a node by its title. The
 * IDs and titles set in MakeTree are therefore the keys both lookups depend on, and all three
 * methods read or write the inherited root and tree fields.
 */
using System;

using BranelorAnalysisTree = Branelor.AnalysisTree;

using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;

using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Results;

using UIStateHandler = Branelor.MultiwellAnalyzer.UIStateHandler;

namespace Branelor.MultiwellAnalyzer.Panels
{
    using AnalysisNode = BranelorAnalysisTree.AnalysisNode;

	internal class NeuroAnalysisGraph : PanelAnalysisGraph
    {

        /// <summary>
        /// Each node gets an ID, an initial ST_AVAILABLE state, a title, a tooltip, a grid position
        /// and one SVG image per state, and is then attached under the previous node. The IDs do
        /// not follow chain order: ChanSel is 4 and Results is 6, yet both come after NB, which is
        /// 7, so a node's place in the chain cannot be read from its ID. RelativePosition X runs
        /// from 0 to 7 along the chain with Y fixed at 1, which lays the nodes out as one row.
        /// </summary>
        protected override void MakeTree()
        {

            //1 Flowchart for RAW
            root = new AnalysisNode(0);
            // ID 0 is what NodeClick maps to AI_RAW, and the "Raw" title is what GetNodeForTask
            // searches for on RawDataReading.
            root.NodeState = BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE;
            root.Title                                                          = "Raw";
            root.ToolTipText                                                    = "Raw data";
            root.RelativePosition                                               = new System.Drawing.Point(0, 1);
            // Every image slot opens its own SvgDocument from a new MemoryStream over the resource
            // bytes. The three enabled states therefore hold separate document objects with the
            // same content, while ST_NOTAVAILABLE here uses the _dis resource.
            root.Images[BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE]      = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_RAW));
            root.Images[BranelorAnalysisTree.NodeSettings.enState.ST_RUNNING]        = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_RAW));
            root.Images[BranelorAnalysisTree.NodeSettings.enState.ST_COMPLETED]      = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_RAW));
            root.Images[BranelorAnalysisTree.NodeSettings.enState.ST_NOTAVAILABLE]   = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_RAW_dis));

            //2. ROI Flowchart
            AnalysisNode node1 = new AnalysisNode(1);
            node1.NodeState = BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE;
            node1.Title                                                         = "ROI";
            node1.ToolTipText                                                   = "Select time regions";
            node1.RelativePosition                                              = new System.Drawing.Point(1, 1);
            node1.Images[BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE]     = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_ROI));
            node1.Images[BranelorAnalysisTree.NodeSettings.enState.ST_RUNNING]       = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_ROI));
            node1.Images[BranelorAnalysisTree.NodeSettings.enState.ST_COMPLETED]     = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_ROI));
            node1.Images[BranelorAnalysisTree.NodeSettings.enState.ST_NOTAVAILABLE]  = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_ROI_dis));
            // A chain link is made by adding the new node to the previous node's Children. Each
            // node gets exactly one child, so the tree is a straight line from Raw to Results.
            root.Children.Add(node1);

            //3. Spectral Filter Flowchart
            AnalysisNode node2 = new AnalysisNode(2);
            node2.NodeState = BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE;
            node2.Title                                                         = "Filter";
            node2.ToolTipText                                                   = "Spectral Filter";
            node2.RelativePosition                                              = new System.Drawing.Point(2, 1);
            node2.Images[BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE]     = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_Filter));
            node2.Images[BranelorAnalysisTree.NodeSettings.enState.ST_RUNNING]       = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_Filter));
            node2.Images[BranelorAnalysisTree.NodeSettings.enState.ST_COMPLETED]     = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_Filter));
            node2.Images[BranelorAnalysisTree.NodeSettings.enState.ST_NOTAVAILABLE]  = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_Filter_dis));
            node1.Children.Add(node2);
            
            //4. Spike detection Flowchart
            AnalysisNode node3 = new AnalysisNode(3);
            node3.NodeState = BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE;
            node3.Title = "Spike";
            node3.ToolTipText                                       = "Spike detection";
            node3.RelativePosition                                  = new System.Drawing.Point(3, 1);
            node3.Images[BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE] = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_spike_detect));
            node3.Images[BranelorAnalysisTree.NodeSettings.enState.ST_RUNNING] = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_spike_detect));
            node3.Images[BranelorAnalysisTree.NodeSettings.enState.ST_COMPLETED] = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_spike_detect));
            node3.Images[BranelorAnalysisTree.NodeSettings.enState.ST_NOTAVAILABLE] = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_spike_detect_dis));
            // Spike is the first node in the chain marked Blocking. Raw, ROI, Filter and ChanSel
            // leave it unset, while Spike, Burst, NB and Results set it.
            node3.Blocking = true;
            node2.Children.Add(node3);

            //5 Burst detection Flowchart
            AnalysisNode node5 = new AnalysisNode(5);
            node5.NodeState = BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE;
            node5.Title                                                         = "Burst";
            node5.ToolTipText                                                   = "Burst detection";
            node5.RelativePosition                                              = new System.Drawing.Point(4, 1);
            node5.Images[BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE]     = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_burst_detect));
            node5.Images[BranelorAnalysisTree.NodeSettings.enState.ST_RUNNING]       = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_burst_detect));
            node5.Images[BranelorAnalysisTree.NodeSettings.enState.ST_COMPLETED]     = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_burst_detect));
            node5.Images[BranelorAnalysisTree.NodeSettings.enState.ST_NOTAVAILABLE]  = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_burst_detect_dis));
            node5.Blocking = true;
            node3.Children.Add(node5);

            //Network Burst detection Flowchart
            AnalysisNode node7 = new AnalysisNode(7);
            // The network burst node is ID 7 but sits between Burst (5) and ChanSel (4). NodeClick
            // maps 7 to AI_NETWORKBURST and GetNodeForTask finds this node by the title "NB", so
            // changing either value here means changing those methods with it.
            node7.NodeState = BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE;
            node7.Title = "NB";
            node7.ToolTipText = "Network Burst detection";
            node7.RelativePosition = new System.Drawing.Point(5, 1);
            node7.Images[BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE] = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_syncro_bursts));
            node7.Images[BranelorAnalysisTree.NodeSettings.enState.ST_RUNNING] = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_syncro_bursts));
            node7.Images[BranelorAnalysisTree.NodeSettings.enState.ST_COMPLETED] = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_syncro_bursts));
            node7.Images[BranelorAnalysisTree.NodeSettings.enState.ST_NOTAVAILABLE] = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_syncro_bursts));
            node7.Blocking = true;
            node5.Children.Add(node7);
            
            //6. Channel Select Flowchart
            AnalysisNode node4 = new AnalysisNode(4);
            node4.NodeState = BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE;
            node4.Title                                                             = "ChanSel";
            node4.ToolTipText                                                       = "Channel selection";
            node4.RelativePosition                                                  = new System.Drawing.Point(6, 1);
            node4.Images[BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE]         = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_Channel_Select));
            node4.Images[BranelorAnalysisTree.NodeSettings.enState.ST_RUNNING]           = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_Channel_Select));
            node4.Images[BranelorAnalysisTree.NodeSettings.enState.ST_COMPLETED]         = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_Channel_Select));
            node4.Images[BranelorAnalysisTree.NodeSettings.enState.ST_NOTAVAILABLE]      = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_Channel_Select_dis));
            // ChanSel hangs off NB rather than Burst, so in the drawn flow channel selection comes
            // after network burst detection.
            node7.Children.Add(node4);
            
            //7. Results Flowchart
            AnalysisNode node6 = new AnalysisNode(6);
            node6.NodeState = BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE;
            node6.Title                                                             = "Results";
            node6.ToolTipText                                                       = "Results";
            node6.RelativePosition                                                  = new System.Drawing.Point(7, 1);
            node6.Images[BranelorAnalysisTree.NodeSettings.enState.ST_AVAILABLE]         = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_Stats));
            node6.Images[BranelorAnalysisTree.NodeSettings.enState.ST_RUNNING]           = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_Stats));
            node6.Images[BranelorAnalysisTree.NodeSettings.enState.ST_COMPLETED]         = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_Stats));
            node6.Images[BranelorAnalysisTree.NodeSettings.enState.ST_NOTAVAILABLE]      = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(global::Branelor.MultiwellAnalyzer.Properties.Resources.Multiwell_Analyzer_Flowchart_Stats));
            node6.Blocking = true;
            // Results is the last node in the chain and gets no children.
            node4.Children.Add(node6);

            // The tree is given its root only after every node has been created and linked, so the
            // whole chain is in place when the tree receives it.
            tree.Root = root;
        }

        /// <summary>
        /// Maps a clicked node to its instrument by ID and forwards it through SignalClick. The
        /// case numbers must match the IDs given in MakeTree. For example, a click on the "Burst"
        /// node, created with ID 5, yields AI_BURST rather than anything tied to its fifth place in
        /// the chain.
        /// </summary>
        protected override void NodeClick(AnalysisNode node)
        {
            enAnalysisInstrument instrument;

            // Each case assigns instrument and signals it straight away, so instrument is only
            // read inside the case that set it.
            switch (node.ID)
            {
                case 0: //Raw
                    instrument = enAnalysisInstrument.AI_RAW;
                    SignalClick(instrument);
                    break;
                case 1: //ROI
                    instrument = enAnalysisInstrument.AI_ROI;
                    SignalClick(instrument);
                    break;
                case 2: //Filter
                    instrument = enAnalysisInstrument.AI_FILTER;
                    SignalClick(instrument);
                    break;
                case 3: //Spike
                    instrument = enAnalysisInstrument.AI_SPIKE;
                    SignalClick(instrument);
                    break;
                case 4: //Channel
                    instrument = enAnalysisInstrument.AI_CHANNELSEL;
                    SignalClick(instrument);
                    break;
                case 5: //Burst
                    instrument = enAnalysisInstrument.AI_BURST;
                    SignalClick(instrument);
                    break;
                case 6: //Stats
                    instrument = enAnalysisInstrument.AI_STATS;
                    SignalClick(instrument);
                    break;
                // Case 7 is the network burst node, whose ID is out of chain order.
                case 7:
                    instrument = enAnalysisInstrument.AI_NETWORKBURST;
                    SignalClick(instrument);
                    break;
                // An ID not created in MakeTree falls through to here, and the click is ignored
                // without any signal.
                default:
                    break;
            }

            return;
        }

        /// <summary>
        /// Finds the flowchart node for a UI task by searching the tree for a title, so each string
        /// here must stay identical to the Title assigned in MakeTree; renaming only one side
        /// breaks the lookup for that task. For example, enTask.ChannelSelection resolves through
        /// "ChanSel", not "Channel selection", which is only the tooltip.
        /// </summary>
        protected override AnalysisNode GetNodeForTask(UIStateHandler.enTask task)
        {
            switch (task)
            {
                case UIStateHandler.enTask.RawDataReading:
                    return BranelorAnalysisTree.TreeUtils.GetNodeWithTitle(tree, "Raw");
                case UIStateHandler.enTask.ROISelection:
                    return BranelorAnalysisTree.TreeUtils.GetNodeWithTitle(tree, "ROI");
                case UIStateHandler.enTask.Filter:
                    return BranelorAnalysisTree.TreeUtils.GetNodeWithTitle(tree, "Filter");
                case UIStateHandler.enTask.SpikeAnalysis:
                    return BranelorAnalysisTree.TreeUtils.GetNodeWithTitle(tree, "Spike");
                case UIStateHandler.enTask.BurstAnalysis:
                    return BranelorAnalysisTree.TreeUtils.GetNodeWithTitle(tree, "Burst");
                case UIStateHandler.enTask.Results:
                    return BranelorAnalysisTree.TreeUtils.GetNodeWithTitle(tree, "Results");
                case UIStateHandler.enTask.ChannelSelection:
                    return BranelorAnalysisTree.TreeUtils.GetNodeWithTitle(tree, "ChanSel");
                case UIStateHandler.enTask.NetworkBurstAnalysis:
                    return BranelorAnalysisTree.TreeUtils.GetNodeWithTitle(tree, "NB");
                // Any other task value raises ArgumentOutOfRangeException carrying that value, so
                // callers may pass only the eight tasks listed above.
                default:
                    throw new ArgumentOutOfRangeException("task", task, null);
            }
        }
    }
}
