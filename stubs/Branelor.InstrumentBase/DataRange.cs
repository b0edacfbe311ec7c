// Stand-in for Branelor.InstrumentBase (the maker's library, not served): DataRange; here its SI exponents (pico = 10^-12).
namespace Branelor.InstrumentBase
{
    public class DataRange
    {
        public enum enExponent
        {
            pico = -12
        }
    }
}
