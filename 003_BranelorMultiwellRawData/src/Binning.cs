using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.RawData
{
    public class Binning : List<Bin>
    {
        /// <summary>
        /// Initializer of a binning for dose data of a well
        /// </summary>
        /// <param name="from">Start of binning in ticks</param>
        /// <param name="to">End of binning in ticks</param>
        public Binning(long from, long to)
        {
            From = from;
            To = to;
        }

        public long From { get; private set; }

        public long To { get; private set; }

        /// <summary>
        /// Extracts a subset of bins from this binning as new binning.
        /// </summary>
        /// <param name="from">From tick of range to extract</param>
        /// <param name="to">To tick of range to extract</param>
        /// <returns>The binning containing all bins within the range</returns>
        public Binning Get(long from, long to)
        {
            var result = new Binning(from, to);
            // Overlap test on half-open ranges: a bin counts if any part of it lies inside
            // from..to.
            result.AddRange(this.Where(x => x.From < to && x.To > from));
            if (result.Count > 0)
            {
                // The result widens to whole bin edges; with no match it keeps the requested
                // range.
                result.From = result[0].From;
                result.To = result.Last().To;
            }
            return result;
        }

        /// <summary>
        /// Returns only Bins with data.
        /// </summary>
        public Binning Get()
        {
            var result = new Binning(From, To);
            // The result can have gaps where bins had no data; From and To stay bin edges.
            result.AddRange(this.Where(x => x.HasData));
            if (result.Count > 0)
            {
                result.From = result[0].From;
                result.To = result.Last().To;
            }
            return result;
        }
    }
}
