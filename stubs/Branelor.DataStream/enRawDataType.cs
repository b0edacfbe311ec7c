// Stand-in for Branelor.DataStream (the maker's library, not served): enRawDataType, the sample type of a channel's raw data.
namespace Branelor.DataStream
{
    public enum enRawDataType
    {
        Int32_t,
        SInt32 = Int32_t,
        SInt16,
        UInt16,
        Int32,
        raw64_i,
        Float32,
        Double,
        String,
        Digital
    }
}
