using Branelor.Multiwell.Utilities;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Branelor.Multiwell.RawData
{
    /// <summary>
    /// Marks bins that hold at least one event time.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class EventBinning : BaseBinning
    {
        /// <summary>
        /// Initializer of a events binning for dose data of a well
        /// </summary>
        /// <param name="well">Well Identifier</param>
        /// <param name="id">ID of the binning</param>
        /// <param name="binCount">Number of bins</param>
        /// <param name="tick">Duration of a single sample tick</param>
        /// <param name="dose">Dose Identifier</param>
        public EventBinning(WellIdentifier well, int id, int binCount, long tick, InfoDose dose)
            : base(well, id, binCount, tick, dose)
        {
        }

        /// <summary>
        /// Adds a new set of timestamps to the binning.
        /// </summary>
        /// <param name="timeStamps">The timestamps to by added.</param>
        public void Add(List<long> timeStamps)
        {
            lock (accessLock)
            {
                foreach (var t in timeStamps)
                {
                    var i = (int)((t - From) / singleBinDuration);
                    // Event times before From or past the last bin are ignored.
                    if (i >= 0 && binning.Count > i)
                    {
                        // Adding 1 and -1 gives the bin a range from -1 to 1, so HasData is true
                        // and it draws as a full-height mark.
                        binning[i].Add(1);
                        binning[i].Add(-1);
                    }
                }
            }
        }
    }
}
