// Stand-in for Syncfusion's grid grouping control (not served): GridRelationDescriptorCollection, the child tables of a table.
using System.Collections.ObjectModel;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridRelationDescriptorCollection : Collection<GridRelationDescriptor>
    {
    }
}
