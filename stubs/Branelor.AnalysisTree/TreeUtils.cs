// Stand-in for Branelor.AnalysisTree (the maker's library, not served): TreeUtils, searches in a tree of analysis nodes.
using System.Collections.Generic;

namespace Branelor.AnalysisTree
{
    public static class TreeUtils
    {
        /// <summary>The first node under the tree's root (depth first) with the given title; null when there is none.</summary>
        public static AnalysisNode GetNodeWithTitle(AnalysisTree tree, string title)
        {
            AnalysisNode found = null;
            tree.Root?.Traverse(n =>
            {
                if (found == null && n.Title == title)
                    found = n;
            });
            return found;
        }

        /// <summary>
        /// The node itself or its nearest ancestor (searched upwards, parent by parent) that has the
        /// given state; null when there is none or node is null.
        /// </summary>
        public static AnalysisNode GetSubtreeRootWithState(AnalysisNode node, NodeSettings.enState state)
        {
            if (node == null)
                return null;
            var visited = new HashSet<AnalysisNode>();
            var level = new List<AnalysisNode> { node };
            while (level.Count > 0)
            {
                var next = new List<AnalysisNode>();
                foreach (var n in level)
                {
                    if (!visited.Add(n))
                        continue;
                    if (n.NodeState == state)
                        return n;
                    next.AddRange(n.Parents);
                }
                level = next;
            }
            return null;
        }
    }
}
