// Stand-in for Syncfusion's grid grouping control (not served): SortColumnDescriptorCollection, the sort (or group) columns; Changing is raised before one is added or removed.
using System.Collections.ObjectModel;
using Syncfusion.Collections;

namespace Syncfusion.Grouping
{
    public class SortColumnDescriptorCollection : Collection<SortColumnDescriptor>
    {
        public event ListPropertyChangedEventHandler Changing;

        public void Add(string name)
        {
            Add(new SortColumnDescriptor(name));
        }

        protected override void InsertItem(int index, SortColumnDescriptor item)
        {
            Changing?.Invoke(this, new ListPropertyChangedEventArgs(ListPropertyChangedType.Add, item));
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            Changing?.Invoke(this, new ListPropertyChangedEventArgs(ListPropertyChangedType.Remove, this[index]));
            base.RemoveItem(index);
        }
    }
}
