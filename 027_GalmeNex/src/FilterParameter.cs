/*
 * Stores a filter frequency in millihertz and shows it in hertz, or as Off when it is zero.
 */
namespace GalmeNex
{
    public class FilterParameter
    {
        public FilterParameter(int frequencymHz)
        {
            FrequencymHz = frequencymHz;
        }

        public int FrequencymHz { get; private set; }
        public double Frequency { get { return FrequencymHz / 1000.0; } }

        public override string ToString()
        {
            // For example, 2000 prints as 2 Hz and 1500 as 1.5 Hz, because the 0.# format keeps at
            // most one decimal.
            return FrequencymHz != 0
                ? string.Format("{0:0.#} Hz", FrequencymHz / 1000.0)
                : "Off";
        }
    }
}
