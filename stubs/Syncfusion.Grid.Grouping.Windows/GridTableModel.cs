// Stand-in for Syncfusion's grid grouping control (not served): GridTableModel, a table with its selection events.
using Syncfusion.Grouping;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridTableModel
    {
        public Table Table { get; } = new Table();

        public event SelectedRecordsChangedEventHandler SelectedRecordsChanged;

        internal void RaiseSelectedRecordsChanged(object sender, SelectedRecordsChangedEventArgs e)
        {
            SelectedRecordsChanged?.Invoke(sender, e);
        }
    }
}
