// Stand-in for Syncfusion's grid grouping control (not served): SelectedRecordsChangedType, whether a record joined or left the selection.
namespace Syncfusion.Grouping
{
    public enum SelectedRecordsChangedType
    {
        Added,
        Removed
    }
}
