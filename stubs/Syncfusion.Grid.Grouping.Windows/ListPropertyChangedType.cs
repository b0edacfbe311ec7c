// Stand-in for Syncfusion's grid grouping control (not served): ListPropertyChangedType, what changed in a descriptor list.
namespace Syncfusion.Collections
{
    public enum ListPropertyChangedType
    {
        Add,
        Remove,
        Refresh
    }
}
