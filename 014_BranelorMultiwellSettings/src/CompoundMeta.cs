/*
 * Holds a compound's descriptive fields and its dilution series, without a well layout, and reads
 * and writes them as a CompoundMeta XML element. FromCompound takes a snapshot of a Compound,
 * Equals and GetHashCode compare these fields, and MatchesCompound checks a snapshot against a
 * live Compound. Read also accepts an element named Compound, and the stored version number
 * decides whether the series type is read or left Numeric.
 */
using System;
using System.Xml;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings
{
    public class CompoundMeta
    {
        /// <summary>
        /// Used as the element name on write, it must match on Read, and it also feeds GetHashCode.
        /// </summary>
        public readonly string Name = "CompoundMeta";
        /// <summary>
        /// Written as the Version attribute. Read uses it only to decide whether SeriesType is
        /// present (version 4 and later).
        /// </summary>
        private const int writeVersion = 5;

        public CompoundMeta()
        {
            CompoundID = "";
            CompoundName = "";
            Medium = "";
            Notes = "";
            StockConcentration = 1;
            IsControl = false;
        }

        /// <summary>
        /// Display name 1
        /// </summary>
        public string CompoundID { get; set; }

        /// <summary>
        /// Display name 2
        /// </summary>
        public string CompoundName { get; set; }

        /// <summary>
        /// Medium/vehicle that the compound is in
        /// </summary>
        public string Medium { get; set; }

        /// <summary>
        /// Concentration of compound stock solution used for dilution
        /// </summary>
        public long StockConcentration { get; set; }

        /// <summary>
        /// Free text field to record notes about the compound
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Dilution series for all assigned wells
        /// </summary>
        public DilutionSeries Series { get; set; }

        /// <summary>
        /// Whether this compound is a control. Can be wells with positive or negative controls or wells with only vehicle, but no compound. 
        /// </summary>
        public bool IsControl { get; set; }

        /// <summary>
        /// Convert existing compound to compoundmeta (take over all properties)
        /// </summary>
        public static CompoundMeta FromCompound(Compound compound)
        {
            // Series is the object returned by Compound.DilutionSeries, which is the cached
            // cumulative series of the compound's well groups. A later WellGroupCollection.Clear
            // empties that same object, while a rebuild replaces it with a new one.
            return new CompoundMeta()
            {
                CompoundID = compound.CompoundID,
                CompoundName = compound.CompoundName,
                Medium = compound.Medium,
                Notes = compound.Notes,
                Series = compound.DilutionSeries,
                StockConcentration = compound.StockConcentration,
                IsControl = compound.IsControl,
            };
        }

        /// <summary>
        /// Unlike Equals, this does not compare StockConcentration. It calls Series.Equals
        /// directly, so Series must be set first.
        /// </summary>
        public bool MatchesCompound(Compound compound)
        {
            return CompoundID == compound.CompoundID && 
                   CompoundName == compound.CompoundName && 
                   Medium == compound.Medium && 
                   Notes == compound.Notes &&
                   Series.Equals(compound.DilutionSeries) &&
                   IsControl == compound.IsControl;
        }

        /// <summary>
        /// Returns false for null or any other type. Scalar fields are compared first, and a null
        /// Series is equal only to another null Series.
        /// </summary>
        public override bool Equals(object compound)
        {
            var c = compound as CompoundMeta;
            if (c == null)
                return false;

            if (CompoundID != c.CompoundID || 
                CompoundName != c.CompoundName ||
                Medium != c.Medium ||
                StockConcentration != c.StockConcentration ||
                Notes != c.Notes ||
                IsControl != c.IsControl)
                return false;

            if (Series == null)
                return c.Series == null;
            if (c.Series == null)
                return false;
            return Series.Equals(c.Series);
        }

        /// <summary>
        /// Combines the fields Equals compares, together with the constant Name. unchecked lets the
        /// multiply by 397 wrap instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CompoundID != null ? CompoundID.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CompoundName != null ? CompoundName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Medium != null ? Medium.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ StockConcentration.GetHashCode();
                hashCode = (hashCode * 397) ^ IsControl.GetHashCode();
                hashCode = (hashCode * 397) ^ (Notes != null ? Notes.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Series != null ? Series.GetHashCode() : 0);
                return hashCode;
            }
        }

        #region read/write

        /// <summary>
        /// Writes one CompoundMeta element with a Version attribute. MaxVolume, well layout and
        /// internal ID are not part of this format.
        /// </summary>
        public void WriteToDatabase(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("CompoundID", CompoundID);
            writer.WriteElementString("CompoundName", CompoundName);
            writer.WriteElementString("Medium", Medium);
            writer.WriteElementString("StockConcentration", StockConcentration.ToString());
            writer.WriteElementString("Notes", Notes);

            // The DilutionSeries element is always written. When Series is null it has no
            // attributes and no children.
            writer.WriteStartElement("DilutionSeries");
            if (Series != null)
            {
                // Read does not use Count. Each dose is recovered from its own Dose element.
                writer.WriteAttributeString("Count", Series.Count.ToString());
                writer.WriteAttributeString("SeriesType", Series.SeriesType.ToString());
                foreach (InfoDose dose in Series)
                {
                    writer.WriteStartElement("Dose");
                    // The dose label is stored under the attribute name Dilution, which Read looks
                    // up by that name.
                    writer.WriteAttributeString("Dilution", dose.Label);
                    writer.WriteAttributeString("RecordingID", dose.RecordingID.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            writer.WriteElementString("IsControl", IsControl.ToString());

            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Read moves onto the first node, and IsStartElement skips to content; its return
            // value is unused here. The reader is then expected to be on CompoundMeta or Compound.
            reader.Read();
            reader.IsStartElement();
            string nodeName = this.Name;
            int version = 0;
            // Only a CompoundMeta element supplies a version, and the Version attribute must be
            // present for int.Parse to succeed. A Compound element leaves version at 0 and makes
            // the loop stop at its end tag.
            if (this.Name == reader.Name)
                version = int.Parse(reader.GetAttribute("Version"));
            else if("Compound" == reader.Name)
                nodeName = "Compound";
            else
                throw new FieldAccessException("Cannot read CompoundMeta from database file.");

            // Only the end tag named nodeName ends the loop. End tags of nested elements are
            // passed over.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == nodeName)
                        break;
                }
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // Empty elements are skipped by the check above, so for example a written
                    // <Notes /> leaves Notes at its current value.
                    if ("CompoundID" == reader.Name)
                        CompoundID = reader.ReadString();
                    else if ("CompoundName" == reader.Name)
                        CompoundName = reader.ReadString();
                    else if ("Medium" == reader.Name)
                        Medium = reader.ReadString();
                    else if ("StockConcentration" == reader.Name)
                        StockConcentration = long.Parse(reader.ReadString());
                    else if ("Notes" == reader.Name)
                        Notes = reader.ReadString();
                    else if ("DilutionSeries" == reader.Name)
                    {
                        // Each DilutionSeries element replaces the series with a new Numeric one
                        // before its doses are added.
                        Series = new DilutionSeries(DilutionSeries.enSeriesType.Numeric);
                        // Before version 4 the series stays numeric.
                        if (version >= 4)
                        {
                            // From version 4 the SeriesType attribute is required. Enum.Parse
                            // throws if it is missing or does not name a member.
                            DilutionSeries.enSeriesType t =
                                (DilutionSeries.enSeriesType) System.Enum.Parse(typeof (DilutionSeries.enSeriesType),
                                    reader.GetAttribute("SeriesType"));
                            Series.SeriesType = t;
                        }
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                if (reader.Name == "DilutionSeries")
                                    break;
                            }
                            else if (reader.NodeType == XmlNodeType.Element)
                            {
                                // An older form in which each dose is a Dilution element whose
                                // text is the label.
                                if ("Dilution" == reader.Name && !reader.IsEmptyElement)
                                {
                                    Series.Add(reader.ReadString());
                                }
                                else if ("Dose" == reader.Name)
                                {
                                    // Dose elements carry only attributes and are written empty,
                                    // which is why this branch has no IsEmptyElement check.
                                    var dilution = reader.GetAttribute("Dilution");
                                    var id = int.Parse(reader.GetAttribute("RecordingID"));
                                    Series.Add(dilution);
                                    // Looks up the dose just added by its label, to attach the
                                    // stored recording ID.
                                    Series[dilution].RecordingID = id;
                                }
                            }
                        }
                    }
                    else if ("IsControl" == reader.Name)
                        IsControl = bool.Parse(reader.ReadString());
                }
            }
        }

        #endregion
    }
}
