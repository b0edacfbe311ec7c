// Stand-in for Syncfusion's grid grouping control (not served): GridVisibleColumnDescriptorCollection, the names of the columns shown, in order.
using System.Collections.ObjectModel;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridVisibleColumnDescriptorCollection : Collection<string>
    {
    }
}
