// Stand-in for Branelor.DspFilterNet (the maker's library, not served): FilterType, which band a filter passes.
namespace Branelor.DspFilterNet
{
    public enum FilterType
    {
        LowPass,
        HighPass,
        /// <summary>Passes everything but a narrow band around the frequency.</summary>
        NotchPass
    }
}
