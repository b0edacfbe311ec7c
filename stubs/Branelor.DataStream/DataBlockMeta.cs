// Stand-in for Branelor.DataStream (the maker's library, not served): DataBlockMeta, what a block of sensor-array data covers (time span, tick, region, conversion factor and sensor ID of each sensor).
namespace Branelor.DataStream
{
    public class DataBlockMeta
    {
        public long From { get; set; }
        public long To { get; set; }
        public long Tick { get; set; }
        public Frame Region { get; set; }
        public long[,] ConversionFactor { get; set; }
        public int[,] SensorID { get; set; }
    }
}