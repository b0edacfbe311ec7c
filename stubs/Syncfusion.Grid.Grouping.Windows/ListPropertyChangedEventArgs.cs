// Stand-in for Syncfusion's grid grouping control (not served): ListPropertyChangedEventArgs, the item added to or removed from a descriptor list.
using System;

namespace Syncfusion.Collections
{
    public class ListPropertyChangedEventArgs : EventArgs
    {
        public ListPropertyChangedEventArgs(ListPropertyChangedType action, object item)
        {
            Action = action;
            Item = item;
        }

        public ListPropertyChangedType Action { get; }
        public object Item { get; }
    }
}
