// Stand-in for Syncfusion's grid grouping control (not served): SelectedRecordsChangedEventHandler.
namespace Syncfusion.Grouping
{
    public delegate void SelectedRecordsChangedEventHandler(object sender, SelectedRecordsChangedEventArgs e);
}
