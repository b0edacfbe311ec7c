// Stand-in for Syncfusion's grid grouping control (not served): ListPropertyChangedEventHandler.
namespace Syncfusion.Collections
{
    public delegate void ListPropertyChangedEventHandler(object sender, ListPropertyChangedEventArgs e);
}
