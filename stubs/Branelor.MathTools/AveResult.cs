// Stand-in for Branelor.MathTools (the maker's library, not served): AveResult, mean and standard deviation of a set of samples.
namespace Branelor.MathTools
{
    public class AveResult
    {
        public double mean;
        public double stdDev;
        public int samples;
    }
}
