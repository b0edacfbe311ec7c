/*
 * Named substance; its concentration is a method, not a property.
 */
namespace Branelor.Multiwell.Pipet.Utilities
{
    public interface ISubstance
    {
        string Name { get; }
        double Concentration();
    }
}
