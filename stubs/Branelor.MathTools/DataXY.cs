// Stand-in for Branelor.MathTools (the maker's library, not served): DataXY, a value at a channel's grid position.
namespace Branelor.MathTools
{
    public class DataXY
    {
        public int ChID { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public long Value { get; set; }
    }
}
