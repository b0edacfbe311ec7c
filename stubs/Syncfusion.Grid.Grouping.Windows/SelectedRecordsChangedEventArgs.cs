// Stand-in for Syncfusion's grid grouping control (not served): SelectedRecordsChangedEventArgs, a record that joined or left the selection.
using System;

namespace Syncfusion.Grouping
{
    public class SelectedRecordsChangedEventArgs : EventArgs
    {
        public SelectedRecordsChangedEventArgs(SelectedRecordsChangedType action, SelectedRecord selectedRecord)
        {
            Action = action;
            SelectedRecord = selectedRecord;
        }

        public SelectedRecordsChangedType Action { get; }
        public SelectedRecord SelectedRecord { get; }
    }
}
