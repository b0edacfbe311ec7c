/*
 * A WinForms panel that hosts an analysis tree control, colours its nodes and edges by task state
 * and turns mouse clicks into node actions. Derived classes build the tree in MakeTree, map tasks
 * to nodes in GetNodeForTask and decide what a left click does in NodeClick. The constructor sets
 * up the tree and its settings before MakeTree runs, and only then adds the tree to the panel.
 * Task states can arrive from any thread; SetTaskState moves them onto the UI thread before it
 * changes a node. SetAnalysisSource and ClearAnalysisSource set and clear the fixed state of edges
 * along a traversal.
 */
using Branelor.AnalysisTree;
using Svg;
using System;
using System.Drawing;
using System.Windows.Forms;
using NodeSettings = Branelor.AnalysisTree.NodeSettings;

namespace Branelor.MultiwellAnalyzer.Panels
{
    public abstract class PanelAnalysisGraph : Panel
    {
        /// <summary>
        /// Matches SetTaskState's signature so that BeginInvoke can call it again on the UI thread.
        /// </summary>
        private delegate void DelegateSetTaskState(UIStateHandler.enTask task, UIStateHandler.enTaskState state);
        /// <summary>
        /// Available to derived classes; SetAnalysisSource declares a local of the same name and
        /// does not read this field.
        /// </summary>
        protected AnalysisNode root;

        #region Events

        public class InstrumentClickEventArgs : EventArgs
        {
            public Branelor.Multiwell.Settings.enAnalysisInstrument Instrument { get; private set; }

            public InstrumentClickEventArgs(Branelor.Multiwell.Settings.enAnalysisInstrument instrument)
            {
                Instrument = instrument;
            }
        }

        /// <summary>
        /// Raised only through SignalClick, which derived classes call.
        /// </summary>
        public event EventHandler<InstrumentClickEventArgs> EvtInstrumentClick;
        #endregion

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// MakeTree is abstract and runs inside this base constructor, so a derived MakeTree sees
        /// its own field initializers but not anything set in the derived constructor body.
        /// </summary>
        public PanelAnalysisGraph()
        {
            InitializeComponent();
            Name = "Analysis Graph";
            DoubleBuffered = true;
            // Must come before MakeTree, because it replaces the tree instance and attaches the
            // click handler that MakeTree's nodes rely on.
            InitializeTree();
            MakeTree();
            Padding = new Padding(20, 10, 20, 10);
            Controls.Add(tree);
        }

        //Derived classes build the analysis walk tree in this method
        protected abstract void MakeTree();

        /// <summary>
        /// Called only for left clicks on nodes that are not Disabled.
        /// </summary>
        protected abstract void NodeClick(AnalysisNode node);

        /// <summary>
        /// May return null; SetTaskState and SetProgress skip the update in that case.
        /// </summary>
        protected abstract AnalysisNode GetNodeForTask(UIStateHandler.enTask task);

        /// <summary>
        /// Each colour is shared by the node and edge settings of the same state in InitializeTree.
        /// </summary>
        Color colorNormal = Color.FromArgb(255, 0, 111, 180);
        Color colorAnimate = Color.FromArgb(255, 57, 181, 74);
        Color colorModified = Color.Orange;
        Color colorDisabled = Color.FromArgb(255, 100, 100, 100);

        /// <summary>
        /// InitializeTree replaces this instance, so only the replacement gets the click handler
        /// and the state settings.
        /// </summary>
        protected Branelor.AnalysisTree.AnalysisTree tree = new Branelor.AnalysisTree.AnalysisTree();

        private void InitializeTree()
        {
            //Create tree and initialize
            tree = new Branelor.AnalysisTree.AnalysisTree();
            tree.Dock = DockStyle.Fill;
            tree.EvtNodeClicked += OnNodeClicked;

            // Adjust root settings
            tree.Settings.EdgeWidth = 0.6;
            tree.Settings.NodeHeight = 0.6;
            tree.Settings.NodeAspectRatio = 1.0;
            tree.Settings.NodeSettings[NodeSettings.enState.Normal].Color = colorNormal;            //Normal -> blue
            tree.Settings.NodeSettings[NodeSettings.enState.Disabled].Color = colorDisabled;          //Disabled -> dark grey
            tree.Settings.NodeSettings[NodeSettings.enState.Modified].Color = colorModified;          //Modified -> orange (Needs update)
            tree.Settings.NodeSettings[NodeSettings.enState.Animate].Color = colorAnimate;          //Animate -> green
            // Normal edges draw one static arrow, Disabled edges none, and Animate edges four
            // moving arrows, all with the same arrow width.
            tree.Settings.EdgeSettings[EdgeSettings.enState.Normal].Animate = false;
            tree.Settings.EdgeSettings[EdgeSettings.enState.Normal].ArrowCount = 1;
            tree.Settings.EdgeSettings[EdgeSettings.enState.Normal].ArrowWidth = 0.007;
            tree.Settings.EdgeSettings[EdgeSettings.enState.Normal].Color = colorNormal;              //Normal -> blue
            tree.Settings.EdgeSettings[EdgeSettings.enState.Disabled].Animate = false;
            tree.Settings.EdgeSettings[EdgeSettings.enState.Disabled].ArrowCount = 0;
            tree.Settings.EdgeSettings[EdgeSettings.enState.Disabled].ArrowWidth = 0.007;
            tree.Settings.EdgeSettings[EdgeSettings.enState.Disabled].Color = colorDisabled;          //Disabled -> dark grey
            tree.Settings.EdgeSettings[EdgeSettings.enState.Animate].Animate = true;
            tree.Settings.EdgeSettings[EdgeSettings.enState.Animate].ArrowCount = 4;
            tree.Settings.EdgeSettings[EdgeSettings.enState.Animate].ArrowWidth = 0.007;
            tree.Settings.EdgeSettings[EdgeSettings.enState.Animate].Color = colorAnimate;          //Animate -> green
        }

        private void OnNodeClicked(object sender, Branelor.AnalysisTree.AnalysisTree.NodeClickedEventArgs e)
        {
            // Only left and right clicks lead to an action; every other button is ignored.
            switch (e.Button)
            {
                case MouseButtons.Left:
                    HandleLeftClick(e.Node);
                    break;

                case MouseButtons.Right:
                    HandleRightClick(e.Node);
                    break;

                case MouseButtons.Middle:
                case MouseButtons.None:
                case MouseButtons.XButton1:
                case MouseButtons.XButton2:
                default:
                    break;
            }
        }

        private void HandleLeftClick(AnalysisNode node)
        {
            // A left click on a Disabled node does nothing, and an unknown state throws.
            switch (node.NodeState)
            {
                case NodeSettings.enState.Normal:
                case NodeSettings.enState.Modified:
                case NodeSettings.enState.Animate:
                    NodeClick(node);
                    break;

                case NodeSettings.enState.Disabled:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void HandleRightClick(AnalysisNode node)
        {
            switch (node.NodeState)
            {
                case NodeSettings.enState.Normal:
                case NodeSettings.enState.Modified:
                    // A blocking node is switched through a parent-to-child traversal from it, so
                    // the nodes below it follow; a non-blocking node changes only itself. A right
                    // click on an Animate node changes nothing.
                    if (node.Blocking)
                        node.Traverse(n => n.NodeState = NodeSettings.enState.Disabled, false, true);
                    else
                        node.NodeState = NodeSettings.enState.Disabled;
                    break;

                case NodeSettings.enState.Disabled:
                    if (node.Blocking)
                        node.Traverse(n => n.NodeState = NodeSettings.enState.Normal, false, true);
                    else
                        node.NodeState = NodeSettings.enState.Normal;
                    break;

                case NodeSettings.enState.Animate:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void SetTaskState(UIStateHandler.enTask task, UIStateHandler.enTaskState state)
        {
            // BeginInvoke queues the call without waiting, and the return stops the node from
            // being touched on the calling thread.
            if (InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetTaskState(SetTaskState), task, state);
                return;
            }

            AnalysisNode node = GetNodeForTask(task);
            if (node != null)
            {
                SetNodeState(node, state);
            }
        }

        private void SetNodeState(AnalysisNode node, UIStateHandler.enTaskState state)
        {
            switch (state)
            {
                case UIStateHandler.enTaskState.Disabled:
                    node.NodeState = NodeSettings.enState.Disabled;
                    break;

                case UIStateHandler.enTaskState.Idle:
                    node.NodeState = NodeSettings.enState.Normal;
                    break;

                // Active also sets progress to 100, so a running node is drawn full.
                case UIStateHandler.enTaskState.Active:
                    node.NodeState = NodeSettings.enState.Animate;
                    node.SetProgress(100);
                    break;

                case UIStateHandler.enTaskState.Modified:
                    node.NodeState = NodeSettings.enState.Modified;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(state));
            }
        }

        /// <summary>
        /// Unlike SetTaskState, this does not move the call onto the UI thread.
        /// </summary>
        public void SetProgress(UIStateHandler.enTask task, int value)
        {
            AnalysisNode node = GetNodeForTask(task);
            node?.SetProgress(value);
        }

        /// <summary>
        /// Edges are marked as each node is visited, after the source check for that node. For a
        /// chain A to B to C: with source C, edge A-B is Animate and B-C is Normal; with source B,
        /// both are Normal, because B's incoming edge is marked after B is found. Only the edges
        /// into nodes visited before the source animate.
        /// </summary>
        public void SetAnalysisSource(UIStateHandler.enTask analysisRoot, UIStateHandler.enTask source)
        {
            // Clears fixed state (always, before new set)
            ClearAnalysisSource();

            AnalysisNode root = GetNodeForTask(analysisRoot);
            AnalysisNode sourceNode = GetNodeForTask(source);

            bool sourceFound = false;

            // Traverse tree from the analysis root
            root.Traverse(node =>
            {
                // Mark source as found
                if (node.ID == sourceNode.ID)
                    sourceFound = true;

                // Mark analysis edges
                foreach (AnalysisNode parent in node.Parents)
                {
                    // Every parent link is marked, so a node with several parents has each
                    // incoming edge set.
                    AnalysisEdge edge = node.GetEdgeFrom(parent);
                    if (edge != null)
                    {
                        edge.FixedState = true;
                        // FixedState is set before State, and ClearAnalysisSource later clears
                        // only this flag.
                        edge.State = sourceFound ? EdgeSettings.enState.Normal : EdgeSettings.enState.Animate;
                    }
                }
            }, bfsOrDfs: true, directionFromParentToChild: true);
        }

        /// <summary>
        /// Starts from the tree's root rather than from an analysis root, so edges fixed by any
        /// earlier SetAnalysisSource call are reached. Edge State values are left as they are.
        /// </summary>
        public void ClearAnalysisSource()
        {
            tree.Root.Traverse(node =>
            {
                foreach (AnalysisNode parent in node.Parents)
                {
                    AnalysisEdge edge = node.GetEdgeFrom(parent);
                    if (edge != null)
                        edge.FixedState = false;
                }
            }, bfsOrDfs: false, directionFromParentToChild: true);
        }

        /// <summary>
        /// The null-conditional call does nothing when no handler is attached.
        /// </summary>
        protected void SignalClick(Branelor.Multiwell.Settings.enAnalysisInstrument instrument)
        {
            EvtInstrumentClick?.Invoke(this, new InstrumentClickEventArgs(instrument));
        }

        /// <summary>
        /// The tree is a child in Controls, so the base Dispose releases it; this override adds
        /// only the designer container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
