// Stand-in for Syncfusion's grid grouping control (not served): Table, the records of a table, its selection, and TableDirty to have the values shown again.
using System;
using System.Collections.Generic;

namespace Syncfusion.Grouping
{
    public class Table
    {
        private bool tableDirty;

        public List<Record> Records { get; } = new List<Record>();

        public SelectedRecordsCollection SelectedRecords { get; } = new SelectedRecordsCollection();

        /// <summary>Setting it asks the grid to show the current values of the records.</summary>
        public bool TableDirty
        {
            get { return tableDirty; }
            set
            {
                tableDirty = value;
                if (value)
                    Dirty?.Invoke(this, EventArgs.Empty);
            }
        }

        internal event EventHandler Dirty;

        public int GetFilteredRecordCount()
        {
            return Records.Count;
        }
    }
}
