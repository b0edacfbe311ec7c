// Stand-in for Steema TeeChart (not served): MarksTail, how a mark is tied to its point.
namespace Steema.TeeChart.Styles
{
    public enum MarksTail
    {
        Auto,
        WithPointer
    }
}
