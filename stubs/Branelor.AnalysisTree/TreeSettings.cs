// Stand-in for Branelor.AnalysisTree (the maker's library, not served): TreeSettings, how the tree draws its nodes and edges.
using System;
using System.Collections.Generic;
using System.Linq;
using NodeLook = Branelor.AnalysisTree.NodeSettings;
using EdgeLook = Branelor.AnalysisTree.EdgeSettings;

namespace Branelor.AnalysisTree
{
    public class TreeSettings
    {
        /// <summary>Line width of an edge: EdgeWidth × node height / 10.</summary>
        public double EdgeWidth { get; set; } = 0.5;

        /// <summary>Node height as a fraction of a row's height.</summary>
        public double NodeHeight { get; set; } = 0.5;

        /// <summary>Node width divided by node height.</summary>
        public double NodeAspectRatio { get; set; } = 1d;

        public Dictionary<NodeLook.enState, NodeLook> NodeSettings { get; } =
            Enum.GetValues(typeof(NodeLook.enState)).Cast<NodeLook.enState>().Distinct().ToDictionary(x => x, x => new NodeLook());

        public Dictionary<EdgeLook.enState, EdgeLook> EdgeSettings { get; } =
            Enum.GetValues(typeof(EdgeLook.enState)).Cast<EdgeLook.enState>().ToDictionary(x => x, x => new EdgeLook());
    }
}
