// Stand-in for Branelor.DataStream (the maker's library, not served): enSegmentType, what cut a segment out (a burst, an event such as a heart beat, an average, a spike, a cutout, a waveform).
namespace Branelor.DataStream
{
    public enum enSegmentType
    {
        Burst,
        Event,
        Average,
        Spike,
        Cutout,
        Waveform
    }
}
