// Stand-in for Syncfusion's grid grouping control (not served): GridRelationKeyDescriptorCollection, the parent and child fields that relate a child record to its parent.
using System.Collections.Generic;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridRelationKeyDescriptorCollection : List<KeyValuePair<string, string>>
    {
        public void Add(string parentKey, string childKey)
        {
            Add(new KeyValuePair<string, string>(parentKey, childKey));
        }
    }
}
