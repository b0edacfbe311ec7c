/*
 * Holds one electrode's identifiers, material, physical and grid position, label and diameter.
 * Setters are limited to this assembly, and CreateCopy produces an independent copy.
 */
using Branelor.DataStream;

namespace GalmeNex
{
    public class InfoElectrode
    {
        public int ID { get; internal set; }
        public int WellID { get; internal set; }
        public int ChannelID { get; internal set; }
        public enMaterial Material { get; internal set; }
        public Location Location { get; internal set; }
        public Location GridLocation { get; internal set; }
        public string Label { get; internal set; }
        public int Diameter { get; internal set; }
        public enum enMaterial
        {
            Unknown = 0,
            Gold
        }

        public InfoElectrode() 
        {
            // A value of -1, Unknown, or an empty label marks a value not yet assigned.
            ID = -1;
            WellID = -1;
            ChannelID = -1;
            Location = new Location(-1, -1);
            Diameter = -1;
            Material = enMaterial.Unknown;
            GridLocation = new Location(-1, -1);
            Label = "";
        }

        /// <summary>
        /// Builds new Location objects from X and Y instead of reusing the originals, so changing a
        /// position on the copy never affects the source.
        /// </summary>
        public InfoElectrode CreateCopy()
        {
            var ie = new InfoElectrode();
            ie.ID = this.ID;
            ie.WellID = this.WellID;
            ie.ChannelID = this.ChannelID;
            ie.Location = new Location(this.Location.X, this.Location.Y);
            ie.Diameter = this.Diameter;
            ie.Material = this.Material;
            ie.GridLocation = new Location(this.GridLocation.X, this.GridLocation.Y);
            ie.Label = this.Label;
            return ie;
        }
    }
}
