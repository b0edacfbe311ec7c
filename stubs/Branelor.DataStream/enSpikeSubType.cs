// Stand-in for Branelor.DataStream (the maker's library, not served): enSpikeSubType, what a spike stream carries.
namespace Branelor.DataStream
{
    public enum enSpikeSubType
    {
        AnalyzedWaveformSpike
    }
}