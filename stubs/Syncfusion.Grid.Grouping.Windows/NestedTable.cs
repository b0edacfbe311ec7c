// Stand-in for Syncfusion's grid grouping control (not served): NestedTable, the related child records of one record.
namespace Syncfusion.Grouping
{
    public class NestedTable
    {
        public NestedTable(Table childTable)
        {
            ChildTable = childTable;
        }

        public Table ChildTable { get; }
    }
}
