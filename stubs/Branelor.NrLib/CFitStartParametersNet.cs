// Stand-in for Branelor.NrLib (the maker's library, not served): CFitStartParametersNet, the start values of
// a fit; as given by the callers (none set), the fit estimates them from the data.
namespace Branelor.NrLib
{
    public class CFitStartParametersNet
    {
    }
}
