// Stand-in for Branelor.DataStream (the maker's library, not served): Location, a column/row (or x/y) position on a plate or array.
namespace Branelor.DataStream
{
    public class Location
    {
        public Location(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }
}
