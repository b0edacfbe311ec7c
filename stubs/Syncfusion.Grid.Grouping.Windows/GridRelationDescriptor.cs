// Stand-in for Syncfusion's grid grouping control (not served): GridRelationDescriptor, a child table (by its name in the engine's source lists) and the keys that relate it to the parent.
using Syncfusion.Grouping;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridRelationDescriptor
    {
        public string ChildTableName { get; set; }
        public RelationKind RelationKind { get; set; }
        public GridRelationKeyDescriptorCollection RelationKeys { get; } = new GridRelationKeyDescriptorCollection();
        public GridTableDescriptor ChildTableDescriptor { get; internal set; }
        public GridTableDescriptor ParentTableDescriptor { get; internal set; }
    }
}
