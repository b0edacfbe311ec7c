// Stand-in for Steema TeeChart (not served): Walls, the walls around a chart's plot area.
namespace Steema.TeeChart
{
    public class Walls
    {
        public Wall Back { get; } = new Wall();
    }
}
