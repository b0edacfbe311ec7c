// Stand-in for Syncfusion's grid grouping control (not served): GridEngine, the named source lists of the tables.
using System.Collections;
using System.Collections.Generic;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridEngine
    {
        public Dictionary<string, IList> SourceListSet { get; } = new Dictionary<string, IList>();
    }
}
