// Stand-in for Branelor.TChart.FastLine (the maker's library, not served): AnnotationTool, the text
// annotations of a FastLine chart (e.g. the channel's label in a corner), keyed by ID.
using System.Collections.Generic;

namespace Branelor.TChart.FastLine
{
    public class AnnotationTool
    {
        public enum enAnnotationPosition
        {
            UpperRight,
            CenterCenter,
            BottomLeft
        }

        private class Annotation
        {
            public string Text;
            public enAnnotationPosition Position;
        }

        private readonly Dictionary<int, Annotation> annotations = new Dictionary<int, Annotation>();

        /// <summary>Adds the annotation, or replaces the one with this ID.</summary>
        public void AddAnnotation(int id, string text, enAnnotationPosition position)
        {
            annotations[id] = new Annotation { Text = text, Position = position };
        }

        public void RemoveAnnotation(int id)
        {
            annotations.Remove(id);
        }

        public void RemoveAnnotations()
        {
            annotations.Clear();
        }
    }
}
