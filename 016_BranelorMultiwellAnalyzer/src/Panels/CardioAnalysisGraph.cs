/*
 * Builds the cardio analysis flowchart for the panel and maps its nodes to analysis instruments
 * and UI tasks. MakeTree creates ten nodes and gives each a title, a tooltip, a grid position and
 * SVG images for each state. It links them from Raw through ROI and Filter to HB, where the flow
 * splits into three branches: Avg then QT then ChanSel, 2D, and MinMax. All three branches join
 * again at one Results node. NodeClick routes a clicked node by its numeric ID, while
 * GetNodeForTask finds a node by its title string, so the titles set in MakeTree and the literals
 * in GetNodeForTask must stay in step.
 */
using System;
using System.IO;
using System.Resources;
using Branelor.AnalysisTree;
using Branelor.Multiwell.Settings;
using Branelor.MultiwellAnalyzer.Properties;


namespace Branelor.MultiwellAnalyzer.Panels
{
    /// <summary>
    /// Cardio-specific flowchart: the base class supplies the tree, the root field and SignalClick,
    /// and this class overrides the hooks that decide which nodes exist, how clicks are routed and
    /// how tasks find their node.
    /// </summary>
    class CardioAnalysisGraph : PanelAnalysisGraph
    {
        public CardioAnalysisGraph() : base()
        {
        }

        /// <summary>
        /// Every node follows the same recipe: an ID from CardioNodes, the Enabled state, a title,
        /// a tooltip, a grid position, and four images. Unselected, Finished and Selected reuse one
        /// SVG resource, and Disabled uses its _dis variant. Each Images entry opens its own
        /// SvgDocument from a fresh MemoryStream, so no two states share a document instance.
        /// </summary>
        protected override void MakeTree()
        {
            tree.Settings.NodeHeight = 0.6d;

            // The root is kept in the inherited field rather than a local so it can be handed to
            // tree.Root at the end, once every descendant is attached.
            root = new AnalysisNode((int)CardioNodes.Raw);
            root.NodeState = NodeSettings.enState.Enabled;
            root.Title = "Raw";
            root.ToolTipText = "Raw data";
            // Positions are (x, y) grid cells: the main chain runs along y = 2, and x grows by one
            // for each step away from Raw, which is at x = 0.
            root.RelativePosition = new System.Drawing.Point(0, 2);
            root.Images[NodeSettings.enState.Unselected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_RAW));
            root.Images[NodeSettings.enState.Finished] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_RAW));
            root.Images[NodeSettings.enState.Selected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_RAW));
            root.Images[NodeSettings.enState.Disabled] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_RAW_dis));

            AnalysisNode ROI = new AnalysisNode((int)CardioNodes.ROI);
            ROI.NodeState = NodeSettings.enState.Enabled;
            ROI.Title = "ROI";
            ROI.ToolTipText = "Select time regions";
            ROI.RelativePosition = new System.Drawing.Point(1, 2);
            ROI.Images[NodeSettings.enState.Unselected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_ROI));
            ROI.Images[NodeSettings.enState.Finished] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_ROI));
            ROI.Images[NodeSettings.enState.Selected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_ROI));
            ROI.Images[NodeSettings.enState.Disabled] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_ROI_dis));
            root.Children.Add(ROI); //make connection to the root node

            AnalysisNode Filter = new AnalysisNode((int)CardioNodes.Filter);
            Filter.NodeState = NodeSettings.enState.Enabled;
            Filter.Title = "Filter";
            Filter.ToolTipText = "Spectral Filter";
            Filter.RelativePosition = new System.Drawing.Point(2, 2);
            Filter.Images[NodeSettings.enState.Unselected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Filter));
            Filter.Images[NodeSettings.enState.Finished] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Filter));
            Filter.Images[NodeSettings.enState.Selected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Filter));
            Filter.Images[NodeSettings.enState.Disabled] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Filter_dis));
            ROI.Children.Add(Filter); //make connection to ROI

            AnalysisNode HB = new AnalysisNode((int)CardioNodes.HB);
            HB.NodeState = NodeSettings.enState.Enabled;
            HB.Title = "HB";
            HB.ToolTipText = "Heartbeat detection";
            HB.RelativePosition = new System.Drawing.Point(3, 2);
            HB.Images[NodeSettings.enState.Unselected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Heartbeat));
            HB.Images[NodeSettings.enState.Finished] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Heartbeat));
            HB.Images[NodeSettings.enState.Selected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Heartbeat));
            HB.Images[NodeSettings.enState.Disabled] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Heartbeat_dis));
            // Blocking is set only on HB, Avg, QT, HB2D and Results; Raw, ROI, Filter, ChanSel and
            // MinMax keep whatever AnalysisNode uses by default.
            HB.Blocking = true;
            Filter.Children.Add(HB); //make connection to Filter

            AnalysisNode Avg = new AnalysisNode((int)CardioNodes.Avg);
            Avg.NodeState = NodeSettings.enState.Enabled;
            Avg.Title = "Avg";
            Avg.ToolTipText = "Averaging heartbeat waveforms";
            Avg.RelativePosition = new System.Drawing.Point(4, 2);
            Avg.Images[NodeSettings.enState.Unselected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Averages));
            Avg.Images[NodeSettings.enState.Finished] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Averages));
            Avg.Images[NodeSettings.enState.Selected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Averages));
            Avg.Images[NodeSettings.enState.Disabled] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Averages_dis));
            Avg.Blocking = true;
            // Avg is the first of HB's three children; HB2D and MinMax are added further down, so
            // HB is the point where the flow fans out.
            HB.Children.Add(Avg); //make connection to HB

            AnalysisNode QT = new AnalysisNode((int)CardioNodes.QT);
            QT.NodeState = NodeSettings.enState.Enabled;
            QT.Title = "QT";
            QT.ToolTipText = "QT interval detection";
            QT.RelativePosition = new System.Drawing.Point(5, 2);
            QT.Images[NodeSettings.enState.Unselected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_QT));
            QT.Images[NodeSettings.enState.Finished] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_QT));
            QT.Images[NodeSettings.enState.Selected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_QT));
            QT.Images[NodeSettings.enState.Disabled] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_QT_dis));
            QT.Blocking = true;
            Avg.Children.Add(QT); //make connection to Avg

            AnalysisNode HB2D = new AnalysisNode((int)CardioNodes.HB2D);
            HB2D.NodeState = NodeSettings.enState.Enabled;
            HB2D.Title = "2D";
            HB2D.ToolTipText = "2D latency analysis";
            // HB2D, ChanSel and MinMax share x = 6 and are stacked on y = 1, 2 and 3. This lines
            // the three branch ends up just before Results at x = 7, even though HB2D and MinMax
            // hang directly off HB at x = 3.
            HB2D.RelativePosition = new System.Drawing.Point(6, 1);
            HB2D.Images[NodeSettings.enState.Unselected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_2D));
            HB2D.Images[NodeSettings.enState.Finished] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_2D));
            HB2D.Images[NodeSettings.enState.Selected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_2D));
            HB2D.Images[NodeSettings.enState.Disabled] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_2D_dis));
            HB2D.Blocking = true;
            // Second child of HB: this branch skips Avg and QT and leads straight to Results.
            HB.Children.Add(HB2D);

            AnalysisNode ChanSel = new AnalysisNode((int)CardioNodes.ChanSel);
            ChanSel.NodeState = NodeSettings.enState.Enabled;
            ChanSel.Title = "ChanSel";
            ChanSel.ToolTipText = "Channel selection";
            ChanSel.RelativePosition = new System.Drawing.Point(6, 2);
            ChanSel.Images[NodeSettings.enState.Unselected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Channel_Select));
            ChanSel.Images[NodeSettings.enState.Finished] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Channel_Select));
            ChanSel.Images[NodeSettings.enState.Selected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Channel_Select));
            ChanSel.Images[NodeSettings.enState.Disabled] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Channel_Select_dis));
            // ChanSel is reachable only through Avg and QT, so it ends the longest branch: Raw,
            // ROI, Filter, HB, Avg, QT, ChanSel.
            QT.Children.Add(ChanSel); //make connection to QT

            AnalysisNode MinMax = new AnalysisNode((int)CardioNodes.MinMax);
            MinMax.NodeState = NodeSettings.enState.Enabled;
            MinMax.Title = "MinMax";
            MinMax.ToolTipText = "Min-Max Detection";
            MinMax.RelativePosition = new System.Drawing.Point(6, 3);
            MinMax.Images[NodeSettings.enState.Unselected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Trigger_MinMax));
            MinMax.Images[NodeSettings.enState.Finished] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Trigger_MinMax));
            MinMax.Images[NodeSettings.enState.Selected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Trigger_MinMax));
            MinMax.Images[NodeSettings.enState.Disabled] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Trigger_MinMax_dis));
            // Third child of HB: like HB2D, it bypasses Avg and QT.
            HB.Children.Add(MinMax); //make connection to HB

            // The local is named Stats, but the node's ID is CardioNodes.Results and its title is
            // "Results", and those two values are what NodeClick and GetNodeForTask use.
            AnalysisNode Stats = new AnalysisNode((int)CardioNodes.Results);
            Stats.NodeState = NodeSettings.enState.Enabled;
            Stats.Title = "Results";
            Stats.ToolTipText = "Results";
            Stats.RelativePosition = new System.Drawing.Point(7, 2);
            Stats.Images[NodeSettings.enState.Unselected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Stats));
            Stats.Images[NodeSettings.enState.Finished] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Stats));
            Stats.Images[NodeSettings.enState.Selected] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Stats));
            Stats.Images[NodeSettings.enState.Disabled] = Svg.SvgDocument.Open<Svg.SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Stats_dis));
            Stats.Blocking = true;
            // Results becomes a child of three parents, so the same node object sits in three
            // Children lists. The structure merges rather than branching strictly, and anything
            // walking it from the root can reach Results by three paths.
            HB2D.Children.Add(Stats); //make connection to HB2D
            ChanSel.Children.Add(Stats);
            MinMax.Children.Add(Stats);

            tree.Root = root; //assign the root node to the tree as all nodes are connected to root
        }

        /// <summary>
        /// Routes a click by the node's ID, the same CardioNodes value passed to the AnalysisNode
        /// constructor in MakeTree. For example, the node titled "2D" has ID CardioNodes.HB2D and
        /// signals enAnalysisInstrument.HB2D. A node whose ID matches no case is ignored without
        /// error.
        /// </summary>
        protected override void NodeClick(AnalysisNode node)
        {
            switch (node.ID)
            {
                case (int)CardioNodes.Raw: { SignalClick(enAnalysisInstrument.RawData); } break;
                case (int)CardioNodes.ROI: { SignalClick(enAnalysisInstrument.TimeSegment); } break;
                case (int)CardioNodes.Filter: { SignalClick(enAnalysisInstrument.SpectralFilter); } break;
                case (int)CardioNodes.HB: { SignalClick(enAnalysisInstrument.HBDetector); } break;
                case (int)CardioNodes.ChanSel: { SignalClick(enAnalysisInstrument.ChannelSelector); } break;
                case (int)CardioNodes.Avg: { SignalClick(enAnalysisInstrument.Averager); } break;
                case (int)CardioNodes.QT: { SignalClick(enAnalysisInstrument.QTDetector); } break;
                case (int)CardioNodes.HB2D: { SignalClick(enAnalysisInstrument.HB2D); } break;
                case (int)CardioNodes.Results: { SignalClick(enAnalysisInstrument.Results); } break;
                case (int)CardioNodes.MinMax: { SignalClick(enAnalysisInstrument.MinMaxDetector); } break;
                default: break;
            }
        }

        /// <summary>
        /// Resolves a UI task to its node by searching the tree for a matching title, so each
        /// string here must equal a Title set in MakeTree. HB2DAnalysis looks for "2D", the
        /// displayed title, not the CardioNodes name. Ten tasks are mapped, one for each node in
        /// MakeTree.
        /// </summary>
        protected override AnalysisNode GetNodeForTask(UIStateHandler.enTask task)
        {
            switch (task)
            {
                case UIStateHandler.enTask.QTAnalysis:
                    {
                        return TreeUtils.GetNodeWithTitle(tree, "QT");
                    }
                case UIStateHandler.enTask.HBAnalysis:
                    {
                        return TreeUtils.GetNodeWithTitle(tree, "HB");
                    }
                case UIStateHandler.enTask.HB2DAnalysis:
                    {
                        return TreeUtils.GetNodeWithTitle(tree, "2D");
                    }
                case UIStateHandler.enTask.AvgAnalysis:
                    {
                        return TreeUtils.GetNodeWithTitle(tree, "Avg");
                    }
                case UIStateHandler.enTask.RawDataReading:
                    {
                        return TreeUtils.GetNodeWithTitle(tree, "Raw");
                    }
                case UIStateHandler.enTask.ROISelection:
                    {
                        return TreeUtils.GetNodeWithTitle(tree, "ROI");
                    }
                case UIStateHandler.enTask.Filter:
                    {
                        return TreeUtils.GetNodeWithTitle(tree, "Filter");
                    }
                case UIStateHandler.enTask.Results:
                    {
                        return TreeUtils.GetNodeWithTitle(tree, "Results");
                    }
                case UIStateHandler.enTask.ChannelSelection:
                    {
                        return TreeUtils.GetNodeWithTitle(tree, "ChanSel");
                    }
                case UIStateHandler.enTask.MinMaxDetection:
                    {
                        return TreeUtils.GetNodeWithTitle(tree, "MinMax");
                    }
                default:
                    // Any other task value has no node in this graph, so it throws instead of
                    // returning a node.
                    throw new ArgumentOutOfRangeException(nameof(task), task, null);
            }
        }
    }
}
