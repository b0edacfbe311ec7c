// Stand-in for Branelor.DataStream (the maker's library, not served): InfoEntity, one entity (channel, ...) of a stream, known by its ID and its group (well).
namespace Branelor.DataStream
{
    public class InfoEntity
    {
        public int ID { get; set; }
        public string Label { get; set; }
        public int GroupID { get; set; }
    }
}
