// Stand-in for Branelor.DataStream (the maker's library, not served): InfoTimeStamp, the description of one entity of a time stamp stream.
namespace Branelor.DataStream
{
    public class InfoTimeStamp : InfoEntity
    {
    }
}
