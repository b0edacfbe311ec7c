// Stand-in for Syncfusion's grid grouping control (not served): SelectedRecordsCollection, the selected records of a table in selection order.
using System.Collections.ObjectModel;

namespace Syncfusion.Grouping
{
    public class SelectedRecordsCollection : Collection<SelectedRecord>
    {
    }
}
