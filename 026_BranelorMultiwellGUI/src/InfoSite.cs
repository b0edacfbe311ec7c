namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// A site (well) of a plate as the well selection places it: ID and name, grid position and
    /// position on the plate.
    /// </summary>
    public class InfoSite
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public int GridX { get; set; }

        public int GridY { get; set; }

        public int X { get; set; }

        public int Y { get; set; }
    }
}
