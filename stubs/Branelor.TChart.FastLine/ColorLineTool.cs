// Stand-in for Branelor.TChart.FastLine (the maker's library, not served): ColorLineTool, the colour
// lines of a FastLine chart (thresholds, cursors), keyed by ID, each at a position on its axis. The
// stand-in draws them nowhere and nobody drags them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Branelor.TChart.FastLine
{
    public class ColorLineTool
    {
        public enum enLineOrientation
        {
            Horizontal,
            vertical
        }

        /// <summary>The line with ID dragged to Position; Finished on release. The stand-in's lines are not dragged.</summary>
        public class LinePositionEventArgs : EventArgs
        {
            public LinePositionEventArgs(int id, long position, bool finished)
            {
                ID = id;
                Position = position;
                Finished = finished;
            }

            public int ID { get; }
            public long Position { get; }
            public bool Finished { get; }
        }

        private class ColorLine
        {
            public enLineOrientation Orientation;
            public Color Color;
            public string Label;
            public long Position;
            public bool Visible = true;
            public bool Movable = true;
            public int Transparency;
        }

        private readonly Dictionary<int, ColorLine> lines = new Dictionary<int, ColorLine>();

        public event Action<LinePositionEventArgs> EvtLineDragged;

        /// <summary>Adds the line at position 0, or replaces the line with this ID.</summary>
        public void AddLine(int id, enLineOrientation orientation, Color color, string label)
        {
            lines[id] = new ColorLine { Orientation = orientation, Color = color, Label = label };
        }

        public void RemoveLine(int id)
        {
            lines.Remove(id);
        }

        public void RemoveLines()
        {
            lines.Clear();
        }

        public IEnumerable<int> GetLineIDs()
        {
            return lines.Keys.ToList();
        }

        public void SetLineVisible(int id, bool visible)
        {
            lines[id].Visible = visible;
        }

        public void SetLinePosition(int id, long position)
        {
            lines[id].Position = position;
        }

        public long GetLinePosition(int id)
        {
            return lines[id].Position;
        }

        public void SetMovable(int id, bool movable)
        {
            lines[id].Movable = movable;
        }

        public void SetColor(int id, Color color)
        {
            lines[id].Color = color;
        }

        public void SetTransparency(int id, int transparency)
        {
            lines[id].Transparency = transparency;
        }
    }
}
