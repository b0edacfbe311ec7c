// Stand-in for Branelor.NeuroTools (the maker's library, not served): Spike, a detected spike cutout and its time stamp.
namespace Branelor.NeuroTools
{
    public class Spike
    {
        public long Timestamp { get; set; }
        public int UnitID { get; set; }
        public int[] Cutout { get; set; }
        public long PreInterval { get; set; }
        public long PostInterval { get; set; }
    }
}
