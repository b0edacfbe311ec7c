// Stand-in for Branelor.Mapping (the maker's library, not served): enMapParameter, the quantity a map shows.
namespace Branelor.Mapping
{
    public enum enMapParameter
    {
        FieldPotential,
        Propagation,
        Latency,
        Spikes,
        CARDIO,
        MEA,
        Custom
    }
}
