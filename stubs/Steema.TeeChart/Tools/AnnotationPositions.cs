// Stand-in for Steema TeeChart (not served): AnnotationPositions, where an annotation sits.
namespace Steema.TeeChart.Tools
{
    public enum AnnotationPositions
    {
        RightTop
    }
}
