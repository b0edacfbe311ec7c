// Stand-in for Branelor.AnalysisTree (the maker's library, not served): AnalysisEdge, the link from a node to one of its children.
namespace Branelor.AnalysisTree
{
    public class AnalysisEdge
    {
        private EdgeSettings.enState state;

        public AnalysisEdge(AnalysisNode parent, AnalysisNode child)
        {
            Parent = parent;
            Child = child;
        }

        public AnalysisNode Parent { get; }

        public AnalysisNode Child { get; }

        /// <summary>While true, State keeps the value set; else it follows the child: disabled, active while it animates, else normal.</summary>
        public bool FixedState { get; set; }

        public EdgeSettings.enState State
        {
            get
            {
                if (FixedState)
                    return state;
                if (Child.NodeState == NodeSettings.enState.Disabled)
                    return EdgeSettings.enState.Disabled;
                return Child.NodeState == NodeSettings.enState.Animate ? EdgeSettings.enState.Active : EdgeSettings.enState.Normal;
            }
            set { state = value; }
        }
    }
}
