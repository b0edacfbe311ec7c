/*
 * Describes a labware item on the deck by its ID string, kind, row-by-column grid and well volume,
 * and stores it as one XML element. Instances come only from the two Create methods. One takes an
 * ID, guesses the kind from it and leaves the grid at zero until Rows and Columns are set. The
 * other loads every field through Read. Wells are numbered row by row from zero, and GetWellIDs
 * and GetWellLabel share that numbering.
 */
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.Multiwell.Settings.Pipetting
{
    public class InfoLabware : IWellPlate
    {
        private const string name = "InfoLabware";
        private const int version = 3;

        public string Name { get; set; }

        public enLabwareType Type { get; set; }

        public string OpentronsID { get; set; }

        public int WellCount
        {
            // Computed on each call, so it follows later changes to Rows or Columns; 8 rows by 12
            // columns give 96.
            get { return Rows * Columns; }
        }

        public int Rows { get; set; }
        public int Columns { get; set; }

        public long MaxWellVolume { get; set; }

        public long UsableWellVolume
        {
            // Nine tenths of the maximum, cut toward zero: 350 gives 315, and 25 gives 22.5, which
            // becomes 22.
            get { return (long)(0.9 * MaxWellVolume); }
        }

        public bool IsCustom { get; set; }

        public event EventHandler EvtReset;

        public enum enLabwareType
        {
            TipRack,
            MixPlate,
            CompoundHolder,
            MeaPlate,
            Reservoir,
            Trash,
            Other
        }

        private InfoLabware()
        { }

        public static InfoLabware Create(string opentronsID)
        {
            InfoLabware result = new InfoLabware()
                {
                    OpentronsID = opentronsID,
                    Type = InfoLabware.GetTypeFromID(opentronsID)
                };
            return result;
        }

        public static InfoLabware Create(XmlReader reader)
        {
            InfoLabware result = new InfoLabware();
            result.Read(reader);
            return result;
        }

        private static InfoLabware.enLabwareType GetTypeFromID(string id)
        {
            // A case-sensitive substring test: any ID containing "tiprack" is a TipRack and every
            // other ID falls to Other; id must not be null.
            if (id.Contains("tiprack"))
                return InfoLabware.enLabwareType.TipRack;

            return InfoLabware.enLabwareType.Other;
        }

        public List<int> GetWellIDs()
        {
            return Enumerable.Range(0, WellCount).ToList();
        }

        public string GetWellLabel(int wellID)
        {
            // The row comes from integer division and the column from the remainder, both
            // zero-based. With 12 columns, wellID 13 gives row 1 and column 1, so the label is 'A'
            // + 1 = "B" plus 2, "B2". An ID at or past WellCount gives an empty string.
            if (wellID < WellCount)
            {
                int wellRow = wellID / Columns;
                int wellColumn = wellID % Columns;

                return ((char)(65 + wellRow)).ToString() + (wellColumn + 1).ToString();
            }

            return string.Empty;
        }

        public override string ToString()
        {
            return OpentronsID;
        }

        public void Write(System.Xml.XmlWriter writer)
        {
            // The element name and Version attribute must match what Read checks, and Type is
            // written as its enum name so Read can parse it back.
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", version.ToString());

            writer.WriteElementString("Name", this.Name);
            writer.WriteElementString("OpentronsID", this.OpentronsID);
            writer.WriteElementString("IsCustom", this.IsCustom.ToString());
            writer.WriteElementString("Type", this.Type.ToString());
            writer.WriteElementString("NumRows", this.Rows.ToString());
            writer.WriteElementString("NumColumns", this.Columns.ToString());
            writer.WriteElementString("MaxWellVolume", this.MaxWellVolume.ToString());

            writer.WriteEndElement();
        }

        public void Read(System.Xml.XmlReader reader)
        {
            // Advances one node before checking the name, so the reader must sit just before the
            // InfoLabware start element.
            reader.Read();
            reader.IsStartElement();
            int version;
            if (name == reader.Name)
            {
                version = int.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new FieldAccessException("Cannot read InfoLabware from settings file.");
            }

            // Reads up to the matching end element. Unknown children are skipped, and empty
            // elements are passed over, so their properties keep their previous values.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (reader.Name == "Name") Name = reader.ReadString();
                    else if (reader.Name == "OpentronsID") OpentronsID = reader.ReadString();
                    else if (reader.Name == "Type")
                    {
                        string labwareType = reader.ReadString();
                        // The text "LiquidTrash" in a version 1 element has no member in
                        // enLabwareType, so it is mapped to Reservoir. Any other text must be an
                        // exact enum name, or Enum.Parse throws.
                        if (version == 1 && labwareType == "LiquidTrash")
                        {
                            Type = InfoLabware.enLabwareType.Reservoir;
                        }
                        else
                        {
                            Type = (InfoLabware.enLabwareType)Enum.Parse(typeof(InfoLabware.enLabwareType), labwareType);
                        }
                    }
                    else if (reader.Name == "NumRows") Rows = int.Parse(reader.ReadString());
                    else if (reader.Name == "NumColumns") Columns = int.Parse(reader.ReadString());
                    else if (reader.Name == "MaxWellVolume") { MaxWellVolume = long.Parse(reader.ReadString()); }
                    else if (reader.Name == "IsCustom") { IsCustom = bool.Parse(reader.ReadString()); }
                }
            }
        }
    }
}
