// Stand-in for Branelor.DataStream (the maker's library, not served): RawDataPacket<T>, the data of one channel over a time span.
namespace Branelor.DataStream
{
    public class RawDataPacket<T> where T : struct
    {
    }
}
