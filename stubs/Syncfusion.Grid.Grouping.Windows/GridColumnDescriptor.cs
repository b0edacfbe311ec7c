// Stand-in for Syncfusion's grid grouping control (not served): GridColumnDescriptor, a column of a table: its field (a field of a field as Parent_Child), header, width, and the parent column whose width it follows.
namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    public class GridColumnDescriptor
    {
        public GridColumnDescriptor(string name)
        {
            Name = name;
            HeaderText = name;
        }

        public string Name { get; }
        public string HeaderText { get; set; }
        public int Width { get; set; } = 100;
        public bool AllowFilter { get; set; }
        public GridFilterRowOptions FilterRowOptions { get; } = new GridFilterRowOptions();
        public string TrackWidthOfParentColumn { get; set; }

        public void ResetTrackWidthOfParentColumn()
        {
            TrackWidthOfParentColumn = null;
        }
    }
}
