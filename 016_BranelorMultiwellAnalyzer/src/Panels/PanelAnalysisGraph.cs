/*
 * Shows an analysis tree as a clickable graph and maps task states from elsewhere in the program
 * onto its nodes and edges. Subclasses build the nodes in MakeTree, map each task to a node in
 * GetNodeForTask and handle clicks in NodeClick. The base class forwards a left click on any node
 * that is not disabled. SetTaskState, SetProgress and SetEnabled can be called from any thread,
 * because they re-post themselves to the UI thread with BeginInvoke. SetAnalysisSource pins the
 * states of edges below an analysis root, and ClearAnalysisSource releases them again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;

namespace Branelor.MultiwellAnalyzer.Panels
{
    /// <summary>
    /// A panel that visualises the analysis tree of an Multiwell Analyzer.
    /// </summary>
    public abstract class PanelAnalysisGraph : Panel
    {
        /// <summary>
        /// Each delegate matches one of the public setters, so that setter can pass itself to
        /// BeginInvoke when it is called off the UI thread.
        /// </summary>
        private delegate void DelegateSetEnabled(bool enable);
        private delegate void DelegateSetProgress(UIStateHandler.enTask task, int value);
        private delegate void DelegateSetTaskState(UIStateHandler.enTask task, UIStateHandler.enTaskState state);

        /// <summary>
        /// Raised only through SignalClick, which subclasses call; the base class itself never
        /// raises it.
        /// </summary>
        public event EventHandler<InstrumentClickEventArgs> EvtInstrumentClick;

        /// <summary>
        /// A node state and the edge state of the same role share one colour, so a node and its
        /// edges match: Normal with Normal, Disabled with Disabled, and Animate nodes with Active
        /// edges.
        /// </summary>
        private readonly Color colorNormal = Color.FromArgb(255, 0, 111, 180);
        private readonly Color colorAnimate = Color.FromArgb(255, 57, 181, 74);
        private readonly Color colorModified = Color.Orange;
        private readonly Color colorDisabled = Color.FromArgb(255, 100, 100, 100);

        private System.ComponentModel.IContainer components = null;

        protected AnalysisTree.AnalysisTree tree = new AnalysisTree.AnalysisTree();
        protected AnalysisTree.AnalysisNode root;

        /// <summary>
        /// MakeTree is abstract and is called while the base constructor runs, so a subclass's
        /// override executes before that subclass's own constructor body has set anything.
        /// </summary>
        protected PanelAnalysisGraph()
        {
            this.InitializeComponent();

            Name = "Analysis Graph";
            DoubleBuffered = true;
            BackColor = Color.White;

            // InitializeTree must come before MakeTree because it replaces the tree field with the
            // control that MakeTree fills and that is added to Controls below.
            InitializeTree();
            MakeTree();

            Padding = new Padding(20, 10, 20, 10);

            tree.BackColor = Color.Transparent;
            Controls.Add(tree);
        }

        protected abstract void MakeTree();
        protected abstract void NodeClick(AnalysisTree.AnalysisNode node);

        /// <summary>
        /// Builds a new docked tree, which replaces the instance from the field initializer, then
        /// wires its click event and assigns drawing settings per state. Normal edges draw one
        /// still arrow, Disabled edges draw none, and Active edges draw four animated arrows in
        /// colorAnimate.
        /// </summary>
        private void InitializeTree()
        {
            tree = new AnalysisTree.AnalysisTree
            {
                Dock = DockStyle.Fill
            };
            tree.EvtNodeClicked += OnNodeClicked;

            tree.Settings.EdgeWidth = .6;
            tree.Settings.NodeHeight = .6;
            tree.Settings.NodeAspectRatio = 1d;

            tree.Settings.NodeSettings[AnalysisTree.NodeSettings.enState.Normal].Color = colorNormal;
            tree.Settings.NodeSettings[AnalysisTree.NodeSettings.enState.Disabled].Color = colorDisabled;
            tree.Settings.NodeSettings[AnalysisTree.NodeSettings.enState.Modified].Color = colorModified;
            tree.Settings.NodeSettings[AnalysisTree.NodeSettings.enState.Animate].Color = colorAnimate;

            tree.Settings.EdgeSettings[AnalysisTree.EdgeSettings.enState.Normal].Animate = false;
            tree.Settings.EdgeSettings[AnalysisTree.EdgeSettings.enState.Normal].ArrowCount = 1;
            tree.Settings.EdgeSettings[AnalysisTree.EdgeSettings.enState.Normal].ArrowWidth = 0.007d;
            tree.Settings.EdgeSettings[AnalysisTree.EdgeSettings.enState.Normal].Color = colorNormal;

            tree.Settings.EdgeSettings[AnalysisTree.EdgeSettings.enState.Disabled].Animate = false;
            tree.Settings.EdgeSettings[AnalysisTree.EdgeSettings.enState.Disabled].ArrowCount = 0;
            tree.Settings.EdgeSettings[AnalysisTree.EdgeSettings.enState.Disabled].ArrowWidth = 0.007d;
            tree.Settings.EdgeSettings[AnalysisTree.EdgeSettings.enState.Disabled].Color = colorDisabled;

            tree.Settings.EdgeSettings[AnalysisTree.EdgeSettings.enState.Active].Animate = true;
            tree.Settings.EdgeSettings[AnalysisTree.EdgeSettings.enState.Active].ArrowCount = 4;
            tree.Settings.EdgeSettings[AnalysisTree.EdgeSettings.enState.Active].ArrowWidth = 0.007d;
            tree.Settings.EdgeSettings[AnalysisTree.EdgeSettings.enState.Active].Color = colorAnimate;
        }

        /// <summary>
        /// Only left clicks are acted on; other mouse buttons are ignored.
        /// </summary>
        private void OnNodeClicked(object sender, AnalysisTree.AnalysisTree.NodeClickedEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                HandleLeftClick(e.Node);
        }

        /// <summary>
        /// A Disabled node ignores the click, while Normal, Animate and Modified nodes all go to
        /// NodeClick. A state outside these four throws ArgumentOutOfRangeException.
        /// </summary>
        private void HandleLeftClick(AnalysisTree.AnalysisNode node)
        {
            switch (node.NodeState)
            {
                case AnalysisTree.NodeSettings.enState.Normal:
                    NodeClick(node);
                    break;
                case AnalysisTree.NodeSettings.enState.Animate:
                    NodeClick(node);
                    break;
                case AnalysisTree.NodeSettings.enState.Disabled:
                    break;
                case AnalysisTree.NodeSettings.enState.Modified:
                    NodeClick(node);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Off the UI thread, the call is posted with BeginInvoke and returns at once, so the node
        /// changes later on the UI thread. If GetNodeForTask returns null for a task, nothing
        /// happens.
        /// </summary>
        public void SetTaskState(UIStateHandler.enTask task, UIStateHandler.enTaskState state)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetTaskState(SetTaskState), new object[] { task, state });
                return;
            }

            AnalysisTree.AnalysisNode node = GetNodeForTask(task);
            if (node != null)
                SetNodeState(node, state);
        }

        /// <summary>
        /// Subclasses return the node that stands for a task, or null when the task has no node in
        /// this graph.
        /// </summary>
        protected abstract AnalysisTree.AnalysisNode GetNodeForTask(UIStateHandler.enTask task);

        /// <summary>
        /// Maps task states to node states: Disabled to Disabled, Idle to Normal, Active to
        /// Animate, and Modified to Modified. Active also sets the progress to 100. An unknown
        /// state throws.
        /// </summary>
        private void SetNodeState(AnalysisTree.AnalysisNode node, UIStateHandler.enTaskState state)
        {
            switch (state)
            {
                case UIStateHandler.enTaskState.Disabled:
                    node.NodeState = AnalysisTree.NodeSettings.enState.Disabled;
                    break;
                case UIStateHandler.enTaskState.Idle:
                    node.NodeState = AnalysisTree.NodeSettings.enState.Normal;
                    break;
                case UIStateHandler.enTaskState.Active:
                    node.NodeState = AnalysisTree.NodeSettings.enState.Animate;
                    node.SetProgress(100);
                    break;
                case UIStateHandler.enTaskState.Modified:
                    node.NodeState = AnalysisTree.NodeSettings.enState.Modified;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state));
            }
        }

        /// <summary>
        /// Uses the same thread handling as SetTaskState. The null-conditional call skips a task
        /// that has no node.
        /// </summary>
        public void SetProgress(UIStateHandler.enTask task, int value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetProgress(SetProgress), new object[] { task, value });
                return;
            }

            AnalysisTree.AnalysisNode node = GetNodeForTask(task);
            node?.SetProgress(value);
        }

        /// <summary>
        /// Clears any earlier pinning first, then walks the graph from the analysisRoot node and
        /// pins every incoming edge it visits. Both tasks must map to nodes, since neither lookup
        /// is checked for null. Unlike the setters above, this method does no thread marshalling.
        /// </summary>
        public void SetAnalysisSource(UIStateHandler.enTask analysisRoot, UIStateHandler.enTask source)
        {
            ClearAnalysisSource();

            var root = GetNodeForTask(analysisRoot);
            AnalysisTree.AnalysisNode sourceNode = GetNodeForTask(source);
            bool sourceFound = false;

            root.Traverse(node =>
            {
                // sourceFound is set before this node's own incoming edges are handled. So edges
                // met before the walk reaches the source become Active, and edges from the source
                // node onward, including its own, become Normal.
                if (node.ID == sourceNode.ID)
                    sourceFound = true;
                foreach (AnalysisTree.AnalysisNode parent in node.Parents)
                {
                    AnalysisTree.AnalysisEdge edge = node.GetEdgeFrom(parent);
                    if (edge != null)
                    {
                        edge.FixedState = true;
                        edge.State = sourceFound ? AnalysisTree.EdgeSettings.enState.Normal : AnalysisTree.EdgeSettings.enState.Active;
                    }
                }
            }, true, true);
        }

        /// <summary>
        /// Walks from tree.Root rather than from an analysis root, so every pinned edge reachable
        /// from the top of the graph gets FixedState reset to false.
        /// </summary>
        public void ClearAnalysisSource()
        {
            tree.Root.Traverse(node =>
            {
                foreach (AnalysisTree.AnalysisNode node1 in node.Parents)
                {
                    AnalysisTree.AnalysisEdge edge = node.GetEdgeFrom(node1);
                    if (edge != null)
                        edge.FixedState = false;
                }
            }, false, true);
        }

        /// <summary>
        /// Raising the event with no subscribers does nothing, because of the null-conditional
        /// invoke.
        /// </summary>
        protected void SignalClick(enAnalysisInstrument instrument)
        {
            EvtInstrumentClick?.Invoke(this, new InstrumentClickEventArgs(instrument));
        }

        public void SetEnabled(bool enable)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetEnabled(SetEnabled), new object[] { enable });
                return;
            }

            Enabled = enable;
        }

        /// <summary>
        /// Disposes the designer container and the tree before the base panel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                tree?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion

        /// <summary>
        /// Carries the instrument that was clicked. The setter is private, so the value is fixed
        /// once the object is built.
        /// </summary>
        public class InstrumentClickEventArgs : EventArgs
        {
            public enAnalysisInstrument Instrument { get; private set; }

            public InstrumentClickEventArgs(enAnalysisInstrument instrument)
            {
                Instrument = instrument;
            }
        }

    }
}
