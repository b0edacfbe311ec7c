/*
 * Names the compound, dose label and well that address one results entry.
 */
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.ScreenControls
{
    public class ResultsAccessInfo
    {
        public int CompoundID { get; set; }

        public string Dose { get; set; }

        public WellIdentifier Well { get; set; }
    }
}
