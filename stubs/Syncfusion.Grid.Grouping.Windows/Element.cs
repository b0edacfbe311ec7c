// Stand-in for Syncfusion's grid grouping control (not served): Element, the displayed element a cell belongs to.
namespace Syncfusion.Grouping
{
    public class Element
    {
        public Element(Record parentRecord)
        {
            ParentRecord = parentRecord;
        }

        public Record ParentRecord { get; }
    }
}
