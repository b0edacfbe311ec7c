// Stand-in for Branelor.DataStream (the maker's library, not served): enRawDataType, the sample type of a channel's raw data.
namespace Branelor.DataStream
{
    public enum enRawDataType
    {
        Int32_t
    }
}
