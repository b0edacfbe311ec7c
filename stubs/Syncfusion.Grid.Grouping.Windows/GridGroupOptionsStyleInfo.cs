// Stand-in for Syncfusion's grid grouping control (not served): GridGroupOptionsStyleInfo, the options of the groups of a level.
namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridGroupOptionsStyleInfo
    {
        public bool ShowFilterBar { get; set; }
        public bool ShowCaption { get; set; } = true;
        public bool ShowAddNewRecordBeforeDetails { get; set; }
        public bool ShowAddNewRecordAfterDetails { get; set; }
        public bool IsExpandedInitialValue { get; set; }
    }
}
