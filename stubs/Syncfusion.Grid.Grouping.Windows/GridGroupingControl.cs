// Stand-in for Syncfusion's grid grouping control (not served): GridGroupingControl, a grid that shows the records of its data source (ordered by
// the grouped, then the sorted columns; a click on a column header sorts by it with the column's comparer) and, below them, the records of the child
// tables that its relations tie to the selected records. It reports selection changes and double clicks; records are shown with Windows Forms
// DataGridViews, without group captions and filter bar.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Syncfusion.Grouping;
using Syncfusion.Windows.Forms.Grid;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridGroupingControl : UserControl, ISupportInitialize
    {
        private readonly DataGridView mainView = MakeView(DockStyle.Fill);
        private readonly DataGridView nestedView = MakeView(DockStyle.Bottom);
        private readonly GridTableControl mainTableControl = new GridTableControl();
        private readonly Dictionary<string, GridTableDescriptor> childDescriptors = new Dictionary<string, GridTableDescriptor>();
        private readonly Dictionary<string, GridTableModel> childModels = new Dictionary<string, GridTableModel>();
        private readonly Dictionary<string, GridTableControl> childControls = new Dictionary<string, GridTableControl>();
        private object dataSource;
        private bool filling;
        private bool sortDescending;

        public GridGroupingControl()
        {
            nestedView.Height = 150;
            Controls.Add(mainView);
            Controls.Add(nestedView);

            TableModel.Table.Dirty += (s, e) => Fill();
            mainView.SelectionChanged += (s, e) => UpdateSelection(mainView, TableModel, this);
            nestedView.SelectionChanged += (s, e) =>
            {
                if (nestedView.Tag is string name)
                    UpdateSelection(nestedView, childModels[name], this);
            };
            mainView.CellDoubleClick += (s, e) =>
            {
                // Indexes count as in the grid, which shows three rows (caption, column headers,
                // filter bar) and three indent columns before the record fields.
                if (e.RowIndex >= 0)
                    TableControlCellDoubleClick?.Invoke(this, new GridTableControlCellClickEventArgs(mainTableControl, new GridCellClickEventArgs(e.RowIndex + 3, e.ColumnIndex + 3)));
            };
            nestedView.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0 && nestedView.Tag is string name)
                    childControls[name].RaiseCellDoubleClick(this, new GridCellClickEventArgs(e.RowIndex + 1, e.ColumnIndex + 1));
            };
            mainView.ColumnHeaderMouseClick += (s, e) => SortBy(mainView.Columns[e.ColumnIndex].Name);
            mainView.CellFormatting += (s, e) => FormatCell(mainView, e);
            nestedView.CellFormatting += (s, e) => FormatCell(nestedView, e);
        }

        public event GridTableCellStyleInfoEventHandler QueryCellStyleInfo;
        public event GridTableControlCellClickEventHandler TableControlCellDoubleClick;
        public event SelectedRecordsChangedEventHandler SelectedRecordsChanged;

        /// <summary>
        /// These group options are only stored and never read in this stub, so setting
        /// ShowFilterBar, ShowCaption, IsExpandedInitialValue or the add-new-record flags changes
        /// nothing on screen, unlike Syncfusion, where they control each group level's filter bar,
        /// captions, expanded state and add-new rows.
        /// </summary>
        public GridGroupOptionsStyleInfo TopLevelGroupOptions { get; } = new GridGroupOptionsStyleInfo();
        public GridGroupOptionsStyleInfo ChildGroupOptions { get; } = new GridGroupOptionsStyleInfo();
        public GridGroupOptionsStyleInfo NestedTableGroupOptions { get; } = new GridGroupOptionsStyleInfo();
        public GridTableOptionsStyleInfo TableOptions { get; } = new GridTableOptionsStyleInfo();
        public GridTableDescriptor TableDescriptor { get; } = new GridTableDescriptor("");
        public GridEngine Engine { get; } = new GridEngine();
        public GridTableModel TableModel { get; } = new GridTableModel();
        public Table Table => TableModel.Table;
        /// <summary>
        /// ActivateCurrentCellBehavior and ShowCurrentCellBorderBehavior are only stored here and
        /// never read, so clicks and focus act as in a plain DataGridView, unlike Syncfusion, which
        /// uses them to choose when the current cell is activated and when its border is drawn.
        /// </summary>
        public GridCellActivateAction ActivateCurrentCellBehavior { get; set; }
        public GridShowCurrentCellBorder ShowCurrentCellBorderBehavior { get; set; }
        public bool UseRightToLeftCompatibleTextBox { get; set; }
        public string VersionInfo { get; set; }

        public bool ShowRowHeaders
        {
            get { return mainView.RowHeadersVisible; }
            set { mainView.RowHeadersVisible = value; nestedView.RowHeadersVisible = value; }
        }

        /// <summary>A list; its items give the columns, and a list that reports its changes is shown again after each.</summary>
        public object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                TableDescriptor.SetItemType(ListBindingHelper.GetListItemType(value));
                foreach (GridRelationDescriptor relation in TableDescriptor.Relations)
                {
                    var childList = Engine.SourceListSet[relation.ChildTableName];
                    var child = new GridTableDescriptor(relation.ChildTableName);
                    child.SetItemType(ListBindingHelper.GetListItemType(childList));
                    relation.ParentTableDescriptor = TableDescriptor;
                    relation.ChildTableDescriptor = child;
                    childDescriptors[relation.ChildTableName] = child;
                    childModels[relation.ChildTableName] = new GridTableModel();
                    childControls[relation.ChildTableName] = new GridTableControl();
                    if (childList is IBindingList childBindingList)
                        childBindingList.ListChanged += (s, e) => Fill();
                }
                if (value is IBindingList bindingList)
                    bindingList.ListChanged += (s, e) => Fill();
                Fill();
            }
        }

        public GridTableDescriptor GetTableDescriptor(string name)
        {
            return childDescriptors.TryGetValue(name, out GridTableDescriptor descriptor) ? descriptor : null;
        }

        public GridTableModel GetTableModel(string name)
        {
            return childModels.TryGetValue(name, out GridTableModel model) ? model : null;
        }

        public GridTableControl GetTableControl(string name)
        {
            return childControls.TryGetValue(name, out GridTableControl control) ? control : null;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // Columns hidden or sized after the data source was set are shown as they are now.
            Fill();
            base.OnHandleCreated(e);
        }

        private static DataGridView MakeView(DockStyle dock)
        {
            return new DataGridView
            {
                Dock = dock,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                EnableHeadersVisualStyles = false,
                AutoGenerateColumns = false
            };
        }

        private void SortBy(string column)
        {
            var sorted = TableDescriptor.SortedColumns.FirstOrDefault();
            sortDescending = sorted != null && sorted.Name == column && !sortDescending;
            TableDescriptor.SortedColumns.Clear();
            TableDescriptor.SortedColumns.Add(column);
            Fill();
        }

        /// <summary>Shows the records of the data source and of the child tables of the selected ones, and keeps the selection.</summary>
        private void Fill()
        {
            if (dataSource == null || filling)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(Fill));
                return;
            }

            filling = true;
            try
            {
                var items = ((IEnumerable)dataSource).Cast<object>().ToList();
                IOrderedEnumerable<object> ordered = null;
                // Grouped columns only set the order of the records in this stub, ahead of the
                // sorted ones; no group rows are made from them, unlike Syncfusion, which puts the
                // records of each group under their own caption row.
                foreach (var sortColumn in TableDescriptor.GroupedColumns.Concat(TableDescriptor.SortedColumns))
                {
                    var comparer = sortColumn.Comparer ?? Comparer.Default;
                    var keyComparer = Comparer<object>.Create((x, y) => comparer.Compare(x, y));
                    var descending = sortDescending && TableDescriptor.SortedColumns.Contains(sortColumn);
                    Func<object, object> key = x => TableDescriptor.GetValue(x, sortColumn.Name);
                    if (ordered == null)
                        ordered = descending ? items.OrderByDescending(key, keyComparer) : items.OrderBy(key, keyComparer);
                    else
                        ordered = descending ? ordered.ThenByDescending(key, keyComparer) : ordered.ThenBy(key, keyComparer);
                }

                var records = (ordered ?? items.OrderBy(x => 0)).Select(item => new Record(item)).ToList();
                foreach (var record in records)
                {
                    foreach (GridRelationDescriptor relation in TableDescriptor.Relations)
                    {
                        var childTable = new Table();
                        childTable.Records.AddRange(RelatedItems(relation, record.GetData()).Select(x => new Record(x)));
                        record.NestedTables.Add(new NestedTable(childTable));
                    }
                }
                ShowRecords(mainView, TableDescriptor, TableModel, records, null);

                // The child records of the first relation that belong to the selected records.
                var firstRelation = TableDescriptor.Relations.FirstOrDefault();
                if (firstRelation != null)
                {
                    var parents = TableModel.Table.SelectedRecords.Select(x => x.Record.GetData()).ToList();
                    var children = parents.SelectMany(p => RelatedItems(firstRelation, p)).Distinct().Select(x => new Record(x)).ToList();
                    nestedView.Tag = firstRelation.ChildTableName;
                    ShowRecords(nestedView, firstRelation.ChildTableDescriptor, childModels[firstRelation.ChildTableName], children, TableDescriptor);
                }
                // Only the first relation is shown, in one panel below the records, and that panel
                // hides when no selected record has children; Syncfusion instead shows each
                // relation's child table nested under its own parent record.
                nestedView.Visible = firstRelation != null && nestedView.Rows.Count > 0;
            }
            finally
            {
                filling = false;
            }
        }

        private IEnumerable<object> RelatedItems(GridRelationDescriptor relation, object parent)
        {
            var childList = Engine.SourceListSet[relation.ChildTableName];
            return childList.Cast<object>().Where(child => relation.RelationKeys.All(key =>
                Equals(TableDescriptor.GetValue(parent, key.Key), relation.ChildTableDescriptor.GetValue(child, key.Value))));
        }

        private void ShowRecords(DataGridView view, GridTableDescriptor descriptor, GridTableModel model, List<Record> records, GridTableDescriptor parent)
        {
            var selected = model.Table.SelectedRecords.Select(x => x.Record.GetData()).ToList();

            view.Rows.Clear();
            view.Columns.Clear();
            view.ReadOnly = !descriptor.AllowEdit;
            view.MultiSelect = TableOptions.ListBoxSelectionMode == SelectionMode.MultiExtended || TableOptions.ListBoxSelectionMode == SelectionMode.MultiSimple;
            view.DefaultCellStyle.WrapMode = descriptor.Appearance.AnyRecordFieldCell.WrapText ? DataGridViewTriState.True : DataGridViewTriState.False;
            if (!descriptor.Appearance.AnyRecordFieldCell.BackColor.IsEmpty)
                view.DefaultCellStyle.BackColor = descriptor.Appearance.AnyRecordFieldCell.BackColor;
            if (!descriptor.Appearance.AnyHeaderCell.BackColor.IsEmpty)
                view.ColumnHeadersDefaultCellStyle.BackColor = descriptor.Appearance.AnyHeaderCell.BackColor;

            foreach (var name in descriptor.VisibleColumns)
            {
                var column = descriptor.Columns[name];
                if (column == null)
                    continue;
                var width = column.TrackWidthOfParentColumn != null && parent?.Columns[column.TrackWidthOfParentColumn] != null
                    ? parent.Columns[column.TrackWidthOfParentColumn].Width
                    : column.Width;
                view.Columns.Add(new DataGridViewTextBoxColumn { Name = name, HeaderText = column.HeaderText, Width = Math.Max(width, 2), SortMode = DataGridViewColumnSortMode.Programmatic });
            }

            model.Table.Records.Clear();
            model.Table.Records.AddRange(records);
            if (view.Columns.Count > 0)
            {
                foreach (var record in records)
                {
                    int row = view.Rows.Add(view.Columns.Cast<DataGridViewColumn>().Select(c => descriptor.GetValue(record.GetData(), c.Name)).ToArray());
                    view.Rows[row].Tag = record;
                }
            }

            // The records selected before stay selected if they are still shown.
            view.ClearSelection();
            foreach (DataGridViewRow row in view.Rows)
                row.Selected = selected.Contains(((Record)row.Tag).GetData());
            UpdateSelection(view, model, null);
        }

        /// <summary>Brings the table's selection up to the view's and reports each record that joined or left it (not while the view is filled).</summary>
        private void UpdateSelection(DataGridView view, GridTableModel model, object sender)
        {
            // A row being added is selected before its record is tied to it: it joins on the next update.
            var nowSelected = view.SelectedRows.Cast<DataGridViewRow>().Where(r => r.Tag != null).OrderBy(r => r.Index).Select(r => (Record)r.Tag).ToList();
            var nowData = nowSelected.Select(r => r.GetData()).ToList();
            var removed = model.Table.SelectedRecords.Where(x => !nowData.Contains(x.Record.GetData())).ToList();
            var selectedData = model.Table.SelectedRecords.Select(x => x.Record.GetData()).ToList();
            var added = nowSelected.Where(r => !selectedData.Contains(r.GetData())).Select(r => new SelectedRecord(r)).ToList();

            // Records shown again are the new objects of the same data.
            model.Table.SelectedRecords.Clear();
            foreach (var record in nowSelected)
                model.Table.SelectedRecords.Add(new SelectedRecord(record));

            if (sender == null || filling)
                return;
            foreach (var record in removed)
                Report(view, model, new SelectedRecordsChangedEventArgs(SelectedRecordsChangedType.Removed, record));
            foreach (var record in added)
                Report(view, model, new SelectedRecordsChangedEventArgs(SelectedRecordsChangedType.Added, record));
            if (view == mainView && (removed.Count > 0 || added.Count > 0))
                Fill();
        }

        private void Report(DataGridView view, GridTableModel model, SelectedRecordsChangedEventArgs e)
        {
            if (view == mainView)
                SelectedRecordsChanged?.Invoke(this, e);
            else
                model.RaiseSelectedRecordsChanged(this, e);
        }

        /// <summary>Asks QueryCellStyleInfo for the style of a record field cell and shows its text, tip and back color.</summary>
        private void FormatCell(DataGridView view, DataGridViewCellFormattingEventArgs e)
        {
            if (QueryCellStyleInfo == null || e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            var record = (Record)view.Rows[e.RowIndex].Tag;
            var descriptor = view == mainView ? TableDescriptor : GetTableDescriptor(nestedView.Tag as string);
            var style = new GridStyleInfo { Text = e.Value?.ToString() };
            var identity = new GridTableCellStyleInfoIdentity(GridTableCellType.RecordFieldCell, descriptor?.Columns[view.Columns[e.ColumnIndex].Name], null, new Element(record));
            QueryCellStyleInfo(this, new GridTableCellStyleInfoEventArgs(identity, style));
            e.Value = style.Text;
            e.FormattingApplied = true;
            view.Rows[e.RowIndex].Cells[e.ColumnIndex].ToolTipText = style.CellTipText ?? "";
            if (!style.BackColor.IsEmpty)
                e.CellStyle.BackColor = style.BackColor;
        }
    }
}
