// Stand-in for Branelor.AnalysisTree (the maker's library, not served): AnalysisTree, the control that holds a tree of analysis nodes.
// It draws each node in the grid cell of its RelativePosition (picture, title, progress, state colour), the edges
// with their arrow heads (moving when animated), shows a node's tool tip and reports clicks on a node.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.AnalysisTree
{
    public class AnalysisTree : Control
    {
        private readonly Timer animation = new Timer { Interval = 100 };
        private readonly ToolTip toolTip = new ToolTip();
        private AnalysisNode toolTipNode;
        private double phase;

        public AnalysisTree()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            animation.Tick += (s, e) =>
            {
                phase = (phase + 0.05) % 1d;
                Invalidate();
            };
            animation.Start();
        }

        public AnalysisNode Root { get; set; }

        public TreeSettings Settings { get; } = new TreeSettings();

        public event EventHandler<NodeClickedEventArgs> EvtNodeClicked;

        public class NodeClickedEventArgs : EventArgs
        {
            public NodeClickedEventArgs(AnalysisNode node, MouseButtons button)
            {
                Node = node;
                Button = button;
            }

            public AnalysisNode Node { get; }

            public MouseButtons Button { get; }
        }

        private List<AnalysisNode> Nodes()
        {
            var nodes = new List<AnalysisNode>();
            Root?.Traverse(nodes.Add);
            return nodes;
        }

        /// <summary>The bounds of a node: columns and rows share the client area, the node is centred in its cell.</summary>
        private RectangleF GetBounds(AnalysisNode node, List<AnalysisNode> nodes)
        {
            int minX = nodes.Min(n => n.RelativePosition.X), maxX = nodes.Max(n => n.RelativePosition.X);
            int minY = nodes.Min(n => n.RelativePosition.Y), maxY = nodes.Max(n => n.RelativePosition.Y);
            var area = new RectangleF(Padding.Left, Padding.Top, ClientSize.Width - Padding.Horizontal, ClientSize.Height - Padding.Vertical - Font.Height);
            float cellWidth = area.Width / (maxX - minX + 1), cellHeight = area.Height / (maxY - minY + 1);
            float height = (float)Math.Min(cellHeight * Settings.NodeHeight, cellWidth * 0.8 / Settings.NodeAspectRatio);
            float width = (float)(height * Settings.NodeAspectRatio);
            float x = area.X + (node.RelativePosition.X - minX + 0.5f) * cellWidth - width / 2;
            float y = area.Y + (node.RelativePosition.Y - minY + 0.5f) * cellHeight - height / 2;
            return new RectangleF(x, y, width, height);
        }

        private AnalysisNode NodeAt(Point location)
        {
            var nodes = Nodes();
            return nodes.FirstOrDefault(n => GetBounds(n, nodes).Contains(location));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var nodes = Nodes();
            if (nodes.Count == 0 || ClientSize.Width <= 0 || ClientSize.Height <= 0)
                return;
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var bounds = nodes.ToDictionary(n => n, n => GetBounds(n, nodes));

            foreach (var child in nodes)
            {
                foreach (var parent in child.Parents.Where(bounds.ContainsKey))
                {
                    var edge = child.GetEdgeFrom(parent);
                    var look = Settings.EdgeSettings[edge.State];
                    var from = new PointF(bounds[parent].Right, bounds[parent].Top + bounds[parent].Height / 2);
                    var to = new PointF(bounds[child].Left, bounds[child].Top + bounds[child].Height / 2);
                    using (var pen = new Pen(look.Color, Math.Max(1f, (float)(Settings.EdgeWidth * bounds[child].Height / 10))))
                        g.DrawLine(pen, from, to);
                    DrawArrows(g, look, from, to);
                }
            }

            foreach (var node in nodes)
            {
                var r = bounds[node];
                var color = Settings.NodeSettings[node.NodeState].Color;
                using (var pen = new Pen(color, 2f))
                    g.DrawEllipse(pen, r);
                if (node.Images.TryGetValue(node.NodeState, out var image) && image != null && r.Width >= 4 && r.Height >= 4)
                {
                    using (var bitmap = image.Draw((int)(r.Width * 0.7), (int)(r.Height * 0.7)))
                        if (bitmap != null)
                            g.DrawImage(bitmap, r.X + r.Width * 0.15f, r.Y + r.Height * 0.15f);
                }
                if (node.NodeState == NodeSettings.enState.Animate && node.Progress > 0)
                {
                    using (var pen = new Pen(color, 4f))
                        g.DrawArc(pen, r.X - 3, r.Y - 3, r.Width + 6, r.Height + 6, -90, 360f * node.Progress / 100);
                }
                TextRenderer.DrawText(g, node.Title, Font, new Rectangle((int)(r.X - r.Width), (int)r.Bottom + 2, (int)(r.Width * 3), Font.Height + 2), color,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.Top);
            }
        }

        private void DrawArrows(Graphics g, EdgeSettings look, PointF from, PointF to)
        {
            float dx = to.X - from.X, dy = to.Y - from.Y;
            var length = (float)Math.Sqrt(dx * dx + dy * dy);
            if (look.ArrowCount <= 0 || length < 1)
                return;
            float ux = dx / length, uy = dy / length;
            var size = (float)Math.Max(4, look.ArrowWidth * ClientSize.Width);
            using (var brush = new SolidBrush(look.Color))
            {
                for (int i = 0; i < look.ArrowCount; i++)
                {
                    var t = (float)(((i + 1d) / (look.ArrowCount + 1) + (look.Animate ? phase / look.ArrowCount : 0)) % 1d);
                    var tip = new PointF(from.X + dx * t + ux * size / 2, from.Y + dy * t + uy * size / 2);
                    var back = new PointF(tip.X - ux * size, tip.Y - uy * size);
                    g.FillPolygon(brush, new[]
                    {
                        tip,
                        new PointF(back.X - uy * size / 2, back.Y + ux * size / 2),
                        new PointF(back.X + uy * size / 2, back.Y - ux * size / 2)
                    });
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var node = NodeAt(e.Location);
            if (node != toolTipNode)
            {
                toolTipNode = node;
                toolTip.SetToolTip(this, node?.ToolTipText);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var node = NodeAt(e.Location);
            if (node != null)
                EvtNodeClicked?.Invoke(this, new NodeClickedEventArgs(node, e.Button));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                animation.Dispose();
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
