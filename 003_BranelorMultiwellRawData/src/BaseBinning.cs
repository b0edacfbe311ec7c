/*
 * Divides a dose's time range into bins of one common width and keeps them in a Binning that
 * subclasses fill under accessLock. The constructor derives the width from the range, the wanted
 * bin count and the sample tick. It then builds bins across the range and pads with bins past the
 * end until the count is reached. Get returns only bins holding data; GetAll returns the whole
 * list.
 */
using System;
using System.Linq;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.RawData
{
    public class BaseBinning
    {
        protected readonly object accessLock = new object();
        protected readonly Binning binning;
        protected readonly InfoDose dose;
        protected readonly long singleBinDuration;
        protected readonly long tick;
        protected WellIdentifier well;

        protected BaseBinning(WellIdentifier well, int id, int binCount, long tick, InfoDose dose)
        {
            var time = (TimeRange)dose;
            ID = id;
            this.tick = tick;
            this.well = well;
            this.dose = dose;
            binning = new Binning(time.From, time.To);

            // Dividing by tick before binCount keeps the width a whole number of ticks. Example:
            // range 0..1000, tick 3 and 7 bins give 1000/3=333, 333/7=47 and 47*3=141.
            singleBinDuration = (time.To - time.From) / tick / binCount * tick;
            singleBinDuration = singleBinDuration == 0 ? tick : singleBinDuration;

            // The expression is how many bins' worth of the range the truncated width leaves
            // uncovered: 141*7=987 of 1000 gives 0.091, so the width grows by ticks to 144, making
            // bins 0..144 up to 864..1000. Otherwise the width is recomputed without the second
            // truncation, and the loop below can then create more than binCount bins.
            if ((1 - (double)(singleBinDuration * binCount) / (time.To - time.From)) * binCount < 10)
            {
                while (singleBinDuration * binCount < time.To - time.From)
                {
                    singleBinDuration += tick;
                }
            }
            else
            {
                singleBinDuration = (long)((double)((time.To - time.From) / tick) / binCount * tick);
                singleBinDuration = singleBinDuration == 0 ? tick : singleBinDuration;
            }

            for (var i = time.From; i < time.To; i += singleBinDuration)
            {
                var end = Math.Min(i + singleBinDuration, time.To);
                binning.Add(new Bin(i, end));
            }

            // When the range is too short for binCount bins, the extra bins extend past To with
            // the same width.
            while (binning.Count < binCount)
            {
                var lastItemEnd = binning.Count > 0 ? binning.Last().To : binning.From;
                binning.Add(new Bin(lastItemEnd, lastItemEnd + singleBinDuration));
            }

            From = time.From;
            To = time.To;
        }

        public int ID { get; }

        public long From { get; }

        public long To { get; }

        public Binning Get()
        {
            lock (accessLock)
            {
                return binning.Get();
            }
        }

        /// <summary>
        /// Returns the same list instance that subclasses modify under accessLock; the lock covers
        /// only handing out the reference.
        /// </summary>
        public Binning GetAll()
        {
            lock (accessLock)
            {
                return binning;
            }
        }
    }
}
