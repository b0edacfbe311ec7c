// Stand-in for Syncfusion's grid grouping control (not served): Record, one object of a table's list and the child tables related to it.
namespace Syncfusion.Grouping
{
    public class Record
    {
        private readonly object data;

        public Record(object data)
        {
            this.data = data;
        }

        public NestedTableCollection NestedTables { get; } = new NestedTableCollection();

        public object GetData()
        {
            return data;
        }
    }
}
