// Stand-in for Branelor.DigitalEventTool (the maker's library, not served): enCombineMode, how the bit states of
// an event definition are combined; cmValue: the word matches when every bit that counts has its state.
namespace Branelor.DigitalEventTool
{
    public enum enCombineMode
    {
        cmValue
    }
}
