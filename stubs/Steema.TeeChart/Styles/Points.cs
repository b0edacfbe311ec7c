// Stand-in for Steema TeeChart (not served): Points, a series drawn as separate pointers at its points.
namespace Steema.TeeChart.Styles
{
    public class Points : Series
    {
        public SeriesPointer Pointer { get; } = new SeriesPointer();

        /// <summary>Percent, 0 opaque to 100 invisible.</summary>
        public int Transparency { get; set; }
    }
}
