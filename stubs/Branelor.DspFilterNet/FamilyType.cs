// Stand-in for Branelor.DspFilterNet (the maker's library, not served): FamilyType, the filter families that FilterFactoryNet designs. The callers map their own family enum onto this one by name.
namespace Branelor.DspFilterNet
{
    public enum FamilyType
    {
        Bessel,
        Butterworth,
        ChebyshevI,
        ChebyshevII,
        /// <summary>Second-order notch (band-stop) at ParamsNet.Frequency.</summary>
        HarrisCutOff
    }
}
