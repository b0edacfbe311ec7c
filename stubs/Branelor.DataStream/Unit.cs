// Stand-in for Branelor.DataStream (the maker's library, not served): Unit, a physical unit with its power-of-ten exponent (Volt, -9 = nV).
namespace Branelor.DataStream
{
    public class Unit
    {
        public Unit(enUnit baseUnit, int exponent)
        {
            Type = baseUnit;
            Exponent = exponent;
        }

        public enUnit Type { get; set; }
        public int Exponent { get; set; }
    }
}
