// Stand-in for Branelor.NeuroTools (the maker's library, not served): PSTHBin, one bin of a spike histogram: its time range, the spikes counted in it and the repetitions (triggers) they are summed over.
namespace Branelor.NeuroTools
{
    public class PSTHBin
    {
        public PSTHBin(int binIndex, int rep, long lowerBound, long upperBound)
        {
            BinIndex = binIndex;
            Rep = rep;
            LowerBound = lowerBound;
            UpperBound = upperBound;
        }

        public int BinIndex { get; }
        public int Rep { get; }
        /// <summary>Bounds in µs.</summary>
        public long LowerBound { get; }
        public long UpperBound { get; }
        public int Count { get; set; }
        public long Width => UpperBound - LowerBound;
        /// <summary>The triggers (repetitions) the bin sums over.</summary>
        public int TriggerCount => Rep;
        /// <summary>The spikes of one repetition in this bin.</summary>
        public double MeanSpikeCount => Rep > 0 ? (double)Count / Rep : 0;

        /// <summary>The mean rate of one repetition in this bin.</summary>
        public double SpikesPerSecond => Rep > 0 && UpperBound > LowerBound ? Count / ((UpperBound - LowerBound) * 1e-6) / Rep : 0;

        public PSTHBin CreateCopy()
        {
            return new PSTHBin(BinIndex, Rep, LowerBound, UpperBound) { Count = Count };
        }
    }
}
