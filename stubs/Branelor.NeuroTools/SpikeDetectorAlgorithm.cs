// Stand-in for Branelor.NeuroTools (the maker's library, not served): SpikeDetectorAlgorithm, the spike detector of one channel; here its detection modes.
namespace Branelor.NeuroTools
{
    public class SpikeDetectorAlgorithm
    {
        public enum enDetectionType
        {
            Falling,
            FallingAndRisingThreshold,
            IndependentChannels,
            Manual,
            RelativeThreshold,
            Slope,
            Threshold
        }

        public enum enSlopeDetectionType
        {
            None,
            eFixedAmplitude,
            eSignalDependent
        }
    }
}
