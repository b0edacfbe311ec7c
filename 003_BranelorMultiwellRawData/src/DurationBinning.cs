using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Branelor.Multiwell.RawData
{
    /// <summary>
    /// Marks every bin that a time range touches.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class DurationBinning : BaseBinning
    {
        /// <summary>
        /// Initializer of a duration binning for dose data of a well
        /// </summary>
        /// <param name="well">Well Identifier</param>
        /// <param name="id">ID of the binning</param>
        /// <param name="binCount">Number of bins</param>
        /// <param name="tick">Duration of a single sample tick</param>
        /// <param name="dose">Dose Identifier</param>
        public DurationBinning(WellIdentifier well, int id, int binCount, long tick, InfoDose dose)
            : base(well, id, binCount, tick, dose)
        {
        }

        /// <summary>
        /// Adds a new set of time-ranges to the binning.
        /// </summary>
        /// <param name="timeRanges">The timeranges to by added.</param>
        public void Add(List<TimeRange> timeRanges)
        {
            lock (accessLock)
            {
                foreach (var timeRange in timeRanges)
                {
                    var fromIndex = (int)((timeRange.From - From) / singleBinDuration);
                    var toIndex = (int)((timeRange.To - From) / singleBinDuration);
                    // Ranges are clamped to the binning rather than dropped. A range wholly
                    // outside still marks the first or last bin.
                    fromIndex = Math.Min(binning.Count - 1, Math.Max(0, fromIndex));
                    toIndex = Math.Min(binning.Count - 1, Math.Max(0, toIndex));

                    // Inclusive upper bound, so a range ending exactly on a bin edge also marks
                    // the next bin.
                    for (var binNum = fromIndex; binNum <= toIndex; binNum++)
                    {
                        binning[binNum].Add(1);
                        binning[binNum].Add(-1);
                    }
                }
            }
        }
    }
}
