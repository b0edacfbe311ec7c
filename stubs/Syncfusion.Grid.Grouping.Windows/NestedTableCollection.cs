// Stand-in for Syncfusion's grid grouping control (not served): NestedTableCollection, the child tables of a record.
using System.Collections.ObjectModel;

namespace Syncfusion.Grouping
{
    public class NestedTableCollection : Collection<NestedTable>
    {
    }
}
