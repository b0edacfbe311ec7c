/*
 * Holds one set of well IDs that share a single dilution series, and writes or reads it as a
 * WellGroup XML element. WellGroupCollection creates these groups, replaces their properties and
 * edits IDs directly. Read expects the reader to be positioned on the WellGroup start element
 * already, and it replaces the group's current contents.
 */
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.Multiwell.Settings
{
    class WellGroup
    {
        /// <summary>
        /// Written as an attribute but not checked by Read.
        /// </summary>
        private const int writeVersion = 2;
        public const string Name = "WellGroup";

        /// <summary>
        /// Settable because WellGroupCollection assigns a new series when it creates a group.
        /// </summary>
        public DilutionSeries DilutionSeries { get; set; }
        public List<int> IDs { get; set; }

        public WellGroup()
        {
            // A new group starts with an empty Numeric series and no wells.
            DilutionSeries = new DilutionSeries(DilutionSeries.enSeriesType.Numeric);
            IDs = new List<int>();
        }

        #region read/write

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            // The Count attribute is not read back; Read collects every WellID element it finds.
            writer.WriteStartElement("Wells");
            writer.WriteAttributeString("Count", IDs.Count.ToString());
            foreach (var id in IDs)
                writer.WriteElementString("WellID", id.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("DilutionSeries");
            // The attribute is named Type here, while CompoundMeta uses SeriesType.
            writer.WriteAttributeString("Type", DilutionSeries.SeriesType.ToString());
            writer.WriteAttributeString("Count", DilutionSeries.Count.ToString());
            foreach (var item in DilutionSeries)
            {
                writer.WriteStartElement("Dose");
                writer.WriteAttributeString("Dilution", item.Label);
                writer.WriteAttributeString("RecordingID", item.RecordingID.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Empties both the series and the ID list in place, so other holders of these objects see
        /// them empty.
        /// </summary>
        public void Clear()
        {
            DilutionSeries.Clear();
            IDs.Clear();
        }

        public void Read(XmlReader reader)
        {
            // Cleared first, so reading into an existing group replaces its wells and doses
            // instead of adding to them.
            Clear();

            // Does not advance the reader itself; WellGroupCollection.Read calls this when the
            // reader sits on a WellGroup element.
            if (Name != reader.Name)
                throw new System.FieldAccessException("Cannot read WellGroup from settings file.");
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == Name)
                        break;
                }
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("Wells" == reader.Name)
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                if (reader.Name == "Wells")
                                    break;
                            }
                            else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                            {
                                if ("WellID" == reader.Name)
                                    IDs.Add(int.Parse(reader.ReadString()));
                            }
                        }
                    }
                    else if ("DilutionSeries" == reader.Name)
                    {
                        // An explicit Type attribute overrides this default.
                        DilutionSeries.enSeriesType t = DilutionSeries.enSeriesType.Numeric;
                        string attr = reader.GetAttribute("Type");
                        // A missing Type attribute reads as Numeric.
                        if (attr != null)
                            t = (DilutionSeries.enSeriesType)System.Enum.Parse(typeof(DilutionSeries.enSeriesType), attr);
                        DilutionSeries.SeriesType = t;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                if (reader.Name == "DilutionSeries")
                                    break;
                            }
                            else if (reader.NodeType == XmlNodeType.Element)
                            {
                                // An older form with the label as element text; empty Dilution
                                // elements are ignored.
                                if ("Dilution" == reader.Name && !reader.IsEmptyElement)
                                    DilutionSeries.Add(reader.ReadString());
                                else if ("Dose" == reader.Name)
                                {
                                    // Dose elements are attribute-only and written empty, so they
                                    // are read without an IsEmptyElement check.
                                    var dilution = reader.GetAttribute("Dilution");
                                    var id = int.Parse(reader.GetAttribute("RecordingID"));
                                    DilutionSeries.Add(dilution);
                                    DilutionSeries[dilution].RecordingID = id;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
