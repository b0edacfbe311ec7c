// Stand-in for Steema TeeChart (not served): TreatNullsStyle, how a series draws missing points.
namespace Steema.TeeChart.Styles
{
    public enum TreatNullsStyle
    {
        Ignore
    }
}
