// Stand-in for Branelor.InstrumentBase (the maker's library, not served): Settings, the base of the settings objects: the format version read from or written to a file, and Notify, which lets the setters of a derived class raise their change events (Copy and Read switch it off meanwhile).
namespace Branelor.InstrumentBase
{
    public class Settings
    {
        public bool Notify { get; set; } = true;

        public int Version { get; set; }
    }
}
