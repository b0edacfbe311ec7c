// Stand-in for Syncfusion's grid grouping control (not served): GridFilterRowOptions, what the filter bar offers for a column.
namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridFilterRowOptions
    {
        public bool AllowCustomFilter { get; set; } = true;
    }
}
