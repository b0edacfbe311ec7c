/*
 * Tracks a minimum and a maximum with the timestamps where they occurred, and saves them to or
 * loads them from a single XML element. A fresh instance holds inverted sentinels, long.MaxValue
 * as the minimum and long.MinValue as the maximum, so a first sample replaces both and Valid stays
 * false until both are set. Write also stores Difference and Valid, but Read ignores those two.
 */
using System.Xml;

namespace Branelor.Multiwell.Utilities
{
    public class MinMax
    {
        private const int writeVersion = 2;
        private const string name = "MinMax";

        public long Min { get; set; }
        public long MinTimeStamp { get; set; }

        public long Max { get; set; }
        public long MaxTimeStamp { get; set; }

        public long Difference => Max - Min;

        public bool Valid => Min != long.MaxValue && Max != long.MinValue;

        public bool ManuallyChanged { get; set; }
        
        public MinMax()
        {
            Min = long.MaxValue;
            Max = long.MinValue;
            MinTimeStamp = -1;
            MaxTimeStamp = -1;
            ManuallyChanged = false;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteAttributeString("Min", Min.ToString());
            writer.WriteAttributeString("Max", Max.ToString());
            writer.WriteAttributeString("Difference", Difference.ToString());
            writer.WriteAttributeString("MinTimeStamp", MinTimeStamp.ToString());
            writer.WriteAttributeString("MaxTimeStamp", MaxTimeStamp.ToString());
            writer.WriteAttributeString("Valid", Valid.ToString());
            writer.WriteAttributeString("ManuallyChanged", ManuallyChanged.ToString());
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Advances the reader one node and expects it to be the MinMax start element; any
            // other node throws FieldAccessException. A missing attribute makes Parse throw.
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                int version = int.Parse(reader.GetAttribute("Version"));
                Min = long.Parse(reader.GetAttribute("Min"));
                Max = long.Parse(reader.GetAttribute("Max"));
                MinTimeStamp = long.Parse(reader.GetAttribute("MinTimeStamp"));
                MaxTimeStamp = long.Parse(reader.GetAttribute("MaxTimeStamp"));
                // Files written before version 2 have no ManuallyChanged attribute, so it defaults
                // to false.
                if(version > 1)
                {
                    ManuallyChanged = bool.Parse(reader.GetAttribute("ManuallyChanged"));
                }
                else
                {
                    ManuallyChanged = false;
                }
            }
            else
            {
                throw new System.FieldAccessException("Cannot read MinMax from results file.");
            }
        }
    }
}
