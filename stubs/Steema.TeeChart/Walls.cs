// Stand-in for Steema TeeChart (not served): Walls, the walls around a chart's plot area.
namespace Steema.TeeChart
{
    public class Walls
    {
        public bool Visible { get; set; } = true;

        public Wall Back { get; } = new Wall();

        public Wall Bottom { get; } = new Wall();

        public Wall Left { get; } = new Wall();

        public Wall Right { get; } = new Wall();
    }
}
