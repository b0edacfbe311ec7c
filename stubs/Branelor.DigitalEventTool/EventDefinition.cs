// Stand-in for Branelor.DigitalEventTool (the maker's library, not served): EventDefinition, an event that the
// tool finds in a digital channel: its ID and label, the channel, and the state each bit of the word must have.
using System.Collections.Generic;

namespace Branelor.DigitalEventTool
{
    public class EventDefinition
    {
        public int EventID { get; set; }
        public int DigitalChannelID { get; set; }
        public string Label { get; set; }
        public enCombineMode CombineMode { get; set; }
        public List<enBitState> BitStates { get; set; }
    }
}
