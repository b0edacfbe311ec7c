// Stand-in for Branelor.NeuroTools (the maker's library, not served): NetworkBurstDetectorAlgorithm, the network burst detector of one well; here how it counts spikes.
namespace Branelor.NeuroTools
{
    public class NetworkBurstDetectorAlgorithm
    {
        public enum enSpikeCountMode
        {
            ActiveChannels,
            AllInDuration,
            NoCount,
            None,
            ParticipatingBursts,
            ParticipatingIndividualTimerange,
            ParticipatingOnly,
            TotalRange,
            Unspecified,
            WholeTimerange
        }
    }
}
