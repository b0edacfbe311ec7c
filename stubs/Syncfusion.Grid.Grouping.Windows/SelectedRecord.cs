// Stand-in for Syncfusion's grid grouping control (not served): SelectedRecord, a selected record.
namespace Syncfusion.Grouping
{
    public class SelectedRecord
    {
        public SelectedRecord(Record record)
        {
            Record = record;
        }

        public Record Record { get; }
    }
}
