/*
 * Builds the cardio analysis flowchart shown in a panel, turns clicks on its nodes into
 * analysis-instrument signals, and finds the node that belongs to a UI task. MakeTree chains the
 * nodes Raw, ROI, Filter and HB in one line, then branches after HB into three paths (Avg to QT to
 * ChanSel, 2D, and MinMax), which all lead into one shared Results node. The tree is handed to the
 * base class's tree field only at the end. NodeClick switches on the numeric ID each node was
 * built with, while GetNodeForTask searches by title, so the IDs and titles set in MakeTree must
 * match the strings and cases in the other two methods.
 */
using System.Drawing;

namespace Branelor.MultiwellAnalyzer.Panels
{
    using System;
    using System.IO;

    using AnalysisTree;
    using Branelor.Multiwell.Settings;

    using Svg;

    /// <summary>
    /// Specializes PanelAnalysisGraph for the cardio workflow by overriding its three protected
    /// hooks and filling the inherited tree and root fields.
    /// </summary>
    internal class CardioAnalysisGraph : PanelAnalysisGraph
    {
        #region Protected Methods

        /// <summary>
        /// Each node gets a NodeType ID, a title, a tooltip, a grid position (column, row) and one
        /// SVG image per state. The column follows the step's place in the pipeline, and row 2 is
        /// the main line. Rows 1 and 3 hold the side branches that split off after HB.
        /// </summary>
        protected override void MakeTree()
        {
            // The node height is set on the tree's layout settings before any node is created.
            this.tree.Settings.NodeHeight = 0.6;
            // The root uses NT_RAW as its ID, which NodeClick maps to the Raw instrument; it sits
            // in column 0 on the main row.
            this.root = new AnalysisNode((int)NodeType.NT_RAW);
            this.root.NodeState = NodeSettings.enState.Enabled;
            this.root.Title = "Raw";
            this.root.ToolTipText = "Raw data";
            this.root.RelativePosition = new Point(0, 2);
            // Enabled, Selected and Nearby all load the same resource, and only Disabled loads the
            // _dis variant. Each call opens its own MemoryStream and parses its own SvgDocument,
            // so no two states share a document object.
            this.root.Images[NodeSettings.enState.Enabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_RAW));
            this.root.Images[NodeSettings.enState.Selected] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_RAW));
            this.root.Images[NodeSettings.enState.Nearby] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_RAW));
            this.root.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_RAW_dis));

            AnalysisNode roiNode = new AnalysisNode((int)NodeType.NT_ROI);
            roiNode.NodeState = NodeSettings.enState.Enabled;
            roiNode.Title = "ROI";
            roiNode.ToolTipText = "Select time regions";
            roiNode.RelativePosition = new Point(1, 2);
            roiNode.Images[NodeSettings.enState.Enabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_ROI));
            roiNode.Images[NodeSettings.enState.Selected] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_ROI));
            roiNode.Images[NodeSettings.enState.Nearby] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_ROI));
            roiNode.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_ROI_dis));
            // ROI is the root's only child and sits one column to the right of Raw.
            this.root.Children.Add(roiNode);

            AnalysisNode filtNode = new AnalysisNode((int)NodeType.NT_FILTER);
            filtNode.NodeState = NodeSettings.enState.Enabled;
            filtNode.Title = "Filter";
            filtNode.ToolTipText = "Spectral Filter";
            filtNode.RelativePosition = new Point(2, 2);
            filtNode.Images[NodeSettings.enState.Enabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Filter));
            filtNode.Images[NodeSettings.enState.Selected] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Filter));
            filtNode.Images[NodeSettings.enState.Nearby] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Filter));
            filtNode.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Filter_dis));
            // Filter hangs under ROI, not under the root, which keeps the first three steps in one
            // chain.
            roiNode.Children.Add(filtNode);

            // HB is the branching point: Avg, 2D and MinMax are all added to its Children further
            // down.
            AnalysisNode hbDetNode = new AnalysisNode((int)NodeType.NT_HEARTBEAT);
            hbDetNode.NodeState = NodeSettings.enState.Enabled;
            hbDetNode.Title = "HB";
            hbDetNode.ToolTipText = "Heartbeat detection";
            hbDetNode.RelativePosition = new Point(3, 2);
            hbDetNode.Images[NodeSettings.enState.Enabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Heartbeat));
            hbDetNode.Images[NodeSettings.enState.Selected] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Heartbeat));
            hbDetNode.Images[NodeSettings.enState.Nearby] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Heartbeat));
            hbDetNode.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Heartbeat_dis));
            // Blocking is set to true on HB, Avg, QT, 2D and Results. It is left unset on Raw,
            // ROI, Filter, ChanSel and MinMax.
            hbDetNode.Blocking = true;
            filtNode.Children.Add(hbDetNode);

            AnalysisNode avgNode = new AnalysisNode((int)NodeType.NT_AVERAGE);
            avgNode.NodeState = NodeSettings.enState.Enabled;
            avgNode.Title = "Avg";
            avgNode.ToolTipText = "Averaging heartbeat waveforms";
            avgNode.RelativePosition = new Point(4, 2);
            avgNode.Images[NodeSettings.enState.Enabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Averages));
            avgNode.Images[NodeSettings.enState.Selected] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Averages));
            avgNode.Images[NodeSettings.enState.Nearby] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Averages));
            avgNode.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Averages_dis));
            avgNode.Blocking = true;
            // Avg is HB's first child and stays on row 2, so the main line continues through it to
            // QT and ChanSel.
            hbDetNode.Children.Add(avgNode);

            AnalysisNode qtNode = new AnalysisNode((int)NodeType.NT_QTDETECT);
            qtNode.NodeState = NodeSettings.enState.Enabled;
            qtNode.Title = "QT";
            qtNode.ToolTipText = "QT interval detection";
            qtNode.RelativePosition = new Point(5, 2);
            qtNode.Images[NodeSettings.enState.Enabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_QT));
            qtNode.Images[NodeSettings.enState.Selected] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_QT));
            qtNode.Images[NodeSettings.enState.Nearby] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_QT));
            qtNode.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_QT_dis));
            qtNode.Blocking = true;
            // QT is the only child of Avg and keeps the main line going in column 5.
            avgNode.Children.Add(qtNode);

            AnalysisNode hb2DNode = new AnalysisNode((int)NodeType.NT_HB2D);
            hb2DNode.NodeState = NodeSettings.enState.Enabled;
            hb2DNode.Title = "2D";
            hb2DNode.ToolTipText = "2D latency analysis";
            // 2D shares column 6 with ChanSel and MinMax but sits on row 1, above the main line.
            hb2DNode.RelativePosition = new Point(6, 1);
            hb2DNode.Images[NodeSettings.enState.Enabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_2D));
            hb2DNode.Images[NodeSettings.enState.Selected] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_2D));
            hb2DNode.Images[NodeSettings.enState.Nearby] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_2D));
            hb2DNode.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_2D_dis));
            hb2DNode.Blocking = true;
            // This is HB's second child; it jumps straight to column 6 and skips the Avg and QT
            // columns.
            hbDetNode.Children.Add(hb2DNode);

            AnalysisNode chanSelNode = new AnalysisNode((int)NodeType.NT_CHANSEL);
            chanSelNode.NodeState = NodeSettings.enState.Enabled;
            chanSelNode.Title = "ChanSel";
            chanSelNode.ToolTipText = "Channel selection";
            // ChanSel takes the row 2 slot in column 6, as the last step of the Avg and QT path.
            chanSelNode.RelativePosition = new Point(6, 2);
            chanSelNode.Images[NodeSettings.enState.Enabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Channel_Select));
            chanSelNode.Images[NodeSettings.enState.Selected] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Channel_Select));
            chanSelNode.Images[NodeSettings.enState.Nearby] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Channel_Select));
            chanSelNode.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Channel_Select_dis));
            qtNode.Children.Add(chanSelNode);

            // Uses var, unlike the other nodes, but the result is the same AnalysisNode type. Its
            // type is NT_TRIGGER, while its title is "MinMax".
            var triggerNode = new AnalysisNode((int)NodeType.NT_TRIGGER);
            triggerNode.NodeState = NodeSettings.enState.Enabled;
            triggerNode.Title = "MinMax";
            triggerNode.ToolTipText = "Min-Max Detection";
            // Row 3 puts this branch below the main line, mirroring 2D on row 1.
            triggerNode.RelativePosition = new Point(6, 3);
            triggerNode.Images[NodeSettings.enState.Enabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Trigger_MinMax));
            triggerNode.Images[NodeSettings.enState.Selected] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Trigger_MinMax));
            triggerNode.Images[NodeSettings.enState.Nearby] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Trigger_MinMax));
            triggerNode.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Trigger_MinMax_dis));
            // This is HB's third child, so HB ends up with three children: Avg, 2D and MinMax.
            hbDetNode.Children.Add(triggerNode);

            AnalysisNode resultsNode = new AnalysisNode((int)NodeType.NT_RESULTS);
            resultsNode.NodeState = NodeSettings.enState.Enabled;
            resultsNode.Title = "Results";
            resultsNode.ToolTipText = "Results";
            // Results sits alone in column 7, one column after the three branch ends in column 6.
            resultsNode.RelativePosition = new Point(7, 2);
            resultsNode.Images[NodeSettings.enState.Enabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Stats));
            resultsNode.Images[NodeSettings.enState.Selected] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Stats));
            resultsNode.Images[NodeSettings.enState.Nearby] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Stats));
            resultsNode.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Properties.Resources.Multiwell_Analyzer_Flowchart_Stats_dis));
            resultsNode.Blocking = true;
            // The same Results object is added to three parents, so the structure is a graph that
            // rejoins, not a strict tree. A walk over Children reaches this one object once
            // through 2D, once through ChanSel and once through MinMax.
            hb2DNode.Children.Add(resultsNode);
            chanSelNode.Children.Add(resultsNode);
            triggerNode.Children.Add(resultsNode);

            // The root is assigned to the tree only after every node and link exists, so the tree
            // never holds a partly built graph.
            this.tree.Root = this.root;
        }

        /// <summary>
        /// Maps the clicked node's ID to an enAnalysisInstrument and forwards it through
        /// SignalClick. Nodes with unknown IDs are ignored.
        /// </summary>
        protected override void NodeClick(AnalysisNode node)
        {
            enAnalysisInstrument id;
            // The ten cases match the ten NodeType IDs created in MakeTree. A node added there
            // needs a case here, or clicking it does nothing.
            switch (node.ID)
            {
                case (int)NodeType.NT_RAW:
                    id = enAnalysisInstrument.Raw;
                    break;
                case (int)NodeType.NT_ROI:
                    id = enAnalysisInstrument.ROI;
                    break;
                case (int)NodeType.NT_FILTER:
                    id = enAnalysisInstrument.Filter;
                    break;
                case (int)NodeType.NT_HEARTBEAT:
                    id = enAnalysisInstrument.HbDetection;
                    break;
                case (int)NodeType.NT_CHANSEL:
                    id = enAnalysisInstrument.ChannelSelection;
                    break;
                case (int)NodeType.NT_AVERAGE:
                    id = enAnalysisInstrument.Average;
                    break;
                case (int)NodeType.NT_QTDETECT:
                    id = enAnalysisInstrument.QtDetection;
                    break;
                case (int)NodeType.NT_HB2D:
                    id = enAnalysisInstrument.Hb2D;
                    break;
                case (int)NodeType.NT_RESULTS:
                    id = enAnalysisInstrument.Results;
                    break;
                // The trigger node is the one titled "MinMax", so its ID maps to the MinMax
                // instrument and not to any trigger-named value.
                case (int)NodeType.NT_TRIGGER:
                    id = enAnalysisInstrument.MinMax;
                    break;
                // Any other ID returns early without signaling. This also ensures id is definitely
                // assigned whenever SignalClick is reached.
                default:
                    return;
            }
            this.SignalClick(id);
        }

        /// <summary>
        /// Finds the flowchart node for a UI task by looking up the title that MakeTree gave it
        /// with TreeUtils.GetNodeWithTitle. For example, MinMaxDetection looks up "MinMax", which
        /// finds the NT_TRIGGER node. Renaming a title in MakeTree without changing the string here
        /// breaks that task's lookup.
        /// </summary>
        protected override AnalysisNode GetNodeForTask(UIStateHandler.enTask task)
        {
            switch (task)
            {
                case UIStateHandler.enTask.QTAnalysis:
                    return TreeUtils.GetNodeWithTitle(this.tree, "QT");
                case UIStateHandler.enTask.HBAnalysis:
                    return TreeUtils.GetNodeWithTitle(this.tree, "HB");
                case UIStateHandler.enTask.HB2DAnalysis:
                    // The "2D" title belongs to the node on row 1, the branch that leads directly
                    // from HB to Results.
                    return TreeUtils.GetNodeWithTitle(this.tree, "2D");
                case UIStateHandler.enTask.AvgAnalysis:
                    return TreeUtils.GetNodeWithTitle(this.tree, "Avg");
                case UIStateHandler.enTask.RawDataReading:
                    return TreeUtils.GetNodeWithTitle(this.tree, "Raw");
                case UIStateHandler.enTask.ROISelection:
                    return TreeUtils.GetNodeWithTitle(this.tree, "ROI");
                case UIStateHandler.enTask.Filter:
                    return TreeUtils.GetNodeWithTitle(this.tree, "Filter");
                case UIStateHandler.enTask.Results:
                    return TreeUtils.GetNodeWithTitle(this.tree, "Results");
                case UIStateHandler.enTask.ChannelSelection:
                    // ChannelSelection resolves to "ChanSel", the last node on the Avg and QT
                    // path.
                    return TreeUtils.GetNodeWithTitle(this.tree, "ChanSel");
                case UIStateHandler.enTask.MinMaxDetection:
                    return TreeUtils.GetNodeWithTitle(this.tree, "MinMax");
            }
            
            // Tasks not listed above fall out of the switch and raise ArgumentOutOfRangeException,
            // naming the "task" parameter and carrying its value, instead of returning null.
            throw new ArgumentOutOfRangeException("task", task, null);
        }

        #endregion Protected Methods
    }
}
