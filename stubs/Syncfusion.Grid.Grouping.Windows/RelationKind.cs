// Stand-in for Syncfusion's grid grouping control (not served): RelationKind, how a child table relates to its parent.
namespace Syncfusion.Grouping
{
    public enum RelationKind
    {
        RelatedMasterDetails,
        ForeignKeyReference
    }
}
