// Stand-in for Syncfusion's grid grouping control (not served): GridTableDescriptor, the columns of a table (built from the fields of its list's
// items, a field of a class type giving its own fields as Parent_Child), the columns shown, grouped and sorted, its child tables and its look.
using System;
using System.Collections.Generic;
using System.Reflection;
using Syncfusion.Grouping;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridTableDescriptor
    {
        private readonly Dictionary<string, Func<object, object>> fields = new Dictionary<string, Func<object, object>>();

        public GridTableDescriptor(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public GridColumnDescriptorCollection Columns { get; } = new GridColumnDescriptorCollection();
        public GridVisibleColumnDescriptorCollection VisibleColumns { get; } = new GridVisibleColumnDescriptorCollection();
        public SortColumnDescriptorCollection GroupedColumns { get; } = new SortColumnDescriptorCollection();
        public SortColumnDescriptorCollection SortedColumns { get; } = new SortColumnDescriptorCollection();
        public GridRelationDescriptorCollection Relations { get; } = new GridRelationDescriptorCollection();
        public bool AllowEdit { get; set; } = true;
        public GridAppearance Appearance { get; } = new GridAppearance();

        /// <summary>Adds a column for each field of the items, once; all of them are shown.</summary>
        internal void SetItemType(Type itemType)
        {
            if (itemType == null || Columns.Count > 0)
                return;

            foreach (PropertyInfo property in itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0)
                    continue;
                if (IsSimple(property.PropertyType))
                {
                    AddColumn(property.Name, item => property.GetValue(item));
                    continue;
                }
                foreach (PropertyInfo inner in property.PropertyType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (inner.GetIndexParameters().Length == 0 && IsSimple(inner.PropertyType))
                    {
                        AddColumn(property.Name + "_" + inner.Name, item =>
                        {
                            object outer = property.GetValue(item);
                            return outer == null ? null : inner.GetValue(outer);
                        });
                    }
                }
            }
        }

        /// <summary>The value of a column's field for an item; null for an unknown column.</summary>
        internal object GetValue(object item, string column)
        {
            return fields.TryGetValue(column, out Func<object, object> get) ? get(item) : null;
        }

        private void AddColumn(string name, Func<object, object> get)
        {
            fields[name] = get;
            Columns.Add(new GridColumnDescriptor(name));
            VisibleColumns.Add(name);
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }
    }
}
