// Stand-in for Steema TeeChart (not served): Annotation, a text box tool on a chart.
namespace Steema.TeeChart.Tools
{
    public class Annotation : Tool
    {
        public string Text { get; set; } = "";

        public AnnotationPositions Position { get; set; }

        public TextShape Shape { get; } = new TextShape();
    }
}
