// Stand-in for Branelor.AnalysisTree (the maker's library, not served): EdgeSettings, how an edge in a state is drawn.
using System.Drawing;

namespace Branelor.AnalysisTree
{
    public class EdgeSettings
    {
        public enum enState
        {
            Normal,
            Disabled,
            Active
        }

        public Color Color { get; set; } = Color.Gray;

        /// <summary>Number of arrow heads along the edge.</summary>
        public int ArrowCount { get; set; } = 1;

        /// <summary>Size of an arrow head as a fraction of the tree's width.</summary>
        public double ArrowWidth { get; set; } = 0.01;

        /// <summary>Whether the arrow heads move along the edge.</summary>
        public bool Animate { get; set; }
    }
}
