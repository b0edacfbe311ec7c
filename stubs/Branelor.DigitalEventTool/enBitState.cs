// Stand-in for Branelor.DigitalEventTool (the maker's library, not served): enBitState, the state a bit of the
// digital word must have for an event definition.
namespace Branelor.DigitalEventTool
{
    public enum enBitState
    {
        bsIgnoreBit,
        bsBitSet,
        bsBitNotSet
    }
}
