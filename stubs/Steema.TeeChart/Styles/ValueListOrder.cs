// Stand-in for Steema TeeChart (not served): ValueListOrder, the order a value list keeps.
namespace Steema.TeeChart.Styles
{
    public enum ValueListOrder
    {
        None,
        Ascending,
        Descending
    }
}
