// Stand-in for Syncfusion's grid grouping control (not served): GridColumnDescriptorCollection, the columns of a table, by name or position.
using System.Collections.ObjectModel;
using System.Linq;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridColumnDescriptorCollection : Collection<GridColumnDescriptor>
    {
        /// <summary>Null when the table has no such column.</summary>
        public GridColumnDescriptor this[string name] => this.FirstOrDefault(x => x.Name == name);

        public bool Contains(string name)
        {
            return this[name] != null;
        }
    }
}
