// Stand-in for Branelor.AnalysisTree (the maker's library, not served): AnalysisNode, a node that holds its children and knows its parents.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace Branelor.AnalysisTree
{
    public class AnalysisNode
    {
        public AnalysisNode(int id)
        {
            ID = id;
            Children = new ChildCollection(this);
        }

        public int ID { get; }

        public NodeSettings.enState NodeState { get; set; }

        public Point RelativePosition { get; set; }

        public bool Blocking { get; set; }

        /// <summary>Adding a child makes this node one of its parents.</summary>
        public Collection<AnalysisNode> Children { get; }

        public List<AnalysisNode> Parents { get; } = new List<AnalysisNode>();

        public string Title { get; set; }

        public string ToolTipText { get; set; }

        /// <summary>The picture the tree draws for the node in each state.</summary>
        public Dictionary<NodeSettings.enState, Svg.SvgDocument> Images { get; } = new Dictionary<NodeSettings.enState, Svg.SvgDocument>();

        /// <summary>Progress in percent (0 to 100) that the tree shows under the node.</summary>
        public int Progress { get; private set; }

        public void SetProgress(int value)
        {
            Progress = Math.Max(0, Math.Min(100, value));
        }

        private readonly Dictionary<AnalysisNode, AnalysisEdge> edgesFrom = new Dictionary<AnalysisNode, AnalysisEdge>();

        /// <summary>The edge from parent to this node; null when parent is none of its parents.</summary>
        public AnalysisEdge GetEdgeFrom(AnalysisNode parent)
        {
            return edgesFrom.TryGetValue(parent, out var edge) ? edge : null;
        }

        /// <summary>
        /// Calls action once for each node of the subtree under this node, this node included.
        /// depthFirst: pre-order, depth first; else level by level, or, with parentsFirst, each node
        /// only after all of its parents that lie in the subtree (the order in which they can run).
        /// </summary>
        public void Traverse(Action<AnalysisNode> action, bool depthFirst = true, bool parentsFirst = false)
        {
            var nodes = new List<AnalysisNode>();
            var seen = new HashSet<AnalysisNode>();
            if (depthFirst)
            {
                var stack = new Stack<AnalysisNode>();
                stack.Push(this);
                while (stack.Count > 0)
                {
                    var n = stack.Pop();
                    if (!seen.Add(n))
                        continue;
                    nodes.Add(n);
                    for (int i = n.Children.Count - 1; i >= 0; i--)
                        stack.Push(n.Children[i]);
                }
            }
            else
            {
                var queue = new Queue<AnalysisNode>();
                queue.Enqueue(this);
                seen.Add(this);
                while (queue.Count > 0)
                {
                    var n = queue.Dequeue();
                    nodes.Add(n);
                    foreach (var c in n.Children)
                        if (seen.Add(c))
                            queue.Enqueue(c);
                }
                if (parentsFirst)
                {
                    // Kahn's order over the subtree: a node comes when all its parents inside it came.
                    var pending = nodes.ToDictionary(n => n, n => n == this ? 0 : n.Parents.Count(seen.Contains));
                    var ordered = new List<AnalysisNode>();
                    var ready = new Queue<AnalysisNode>();
                    ready.Enqueue(this);
                    while (ready.Count > 0)
                    {
                        var n = ready.Dequeue();
                        ordered.Add(n);
                        foreach (var c in n.Children)
                            if (c != this && --pending[c] == 0)
                                ready.Enqueue(c);
                    }
                    nodes = ordered;
                }
            }
            foreach (var n in nodes)
                action(n);
        }

        private class ChildCollection : Collection<AnalysisNode>
        {
            private readonly AnalysisNode owner;

            public ChildCollection(AnalysisNode owner)
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, AnalysisNode item)
            {
                base.InsertItem(index, item);
                item.Parents.Add(owner);
                item.edgesFrom[owner] = new AnalysisEdge(owner, item);
            }

            protected override void RemoveItem(int index)
            {
                this[index].Parents.Remove(owner);
                this[index].edgesFrom.Remove(owner);
                base.RemoveItem(index);
            }
        }
    }
}
