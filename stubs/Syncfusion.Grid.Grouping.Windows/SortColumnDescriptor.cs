// Stand-in for Syncfusion's grid grouping control (not served): SortColumnDescriptor, a column the records are sorted or grouped by, with the comparer of its values.
using System.Collections;

namespace Syncfusion.Grouping
{
    public class SortColumnDescriptor
    {
        public SortColumnDescriptor(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public IComparer Comparer { get; set; }
    }
}
