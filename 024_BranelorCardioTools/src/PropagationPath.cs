/*
 * Holds one propagation result: a Complete section spanning the whole path plus the ordered
 * Sections it is made of. Write emits a PropagationPath element with CompleteSection and Sections
 * children, and the Sections child carries a Count attribute. Read walks the same layout and uses
 * that count to know how many Section elements to consume. Each Section reads itself by scanning
 * forward to the next Section node, so sections must be read in the order they were written.
 */
using System.Collections.Generic;
using System.Xml;

namespace Branelor.CardioTools
{
    public class PropagationPath
    {
        public class Section
        {
            private const int sectionVersion = 1;
            private const string sectionName = "Section";

            public int FromChID { get; set; }
            public int ToChID { get; set; }
            public int Distance { get; set; }
            public long Latency { get; set; }
            /// <summary>
            /// Distance per unit of latency, in whatever units the two carry. Example: Distance 500
            /// and Latency 250 give 2.0. A zero latency returns NaN instead of throwing.
            /// </summary>
            public double Velocity
            {
                get
                {
                    if (this.Latency == 0)
                    {
                        return double.NaN;
                    }
                    return (double)this.Distance / (double)this.Latency;
                }
            }

            /// <summary>
            /// A value of -1 in each field marks a section that has not been filled in yet.
            /// </summary>
            public Section()
            {
                this.FromChID = -1;
                this.ToChID = -1;
                this.Distance = -1;
                this.Latency = -1;
            }

            public void Write(XmlWriter writer)
            {
                writer.WriteStartElement(PropagationPath.Section.sectionName);
                writer.WriteAttributeString("Version", PropagationPath.Section.sectionVersion.ToString());
                writer.WriteAttributeString("FromChID", this.FromChID.ToString());
                writer.WriteAttributeString("ToChID", this.ToChID.ToString());
                writer.WriteAttributeString("Distance", this.Distance.ToString());
                writer.WriteAttributeString("Latency", this.Latency.ToString());
                writer.WriteEndElement();
            }

            /// <summary>
            /// Advances to the next node named Section, whether start or end tag, and then checks
            /// it. If the reader runs out first the name no longer matches and FieldAccessException
            /// is thrown. Any attribute missing from the element leaves the current value
            /// unchanged, and Version is not checked.
            /// </summary>
            public void Read(XmlReader reader)
            {
                while (reader.Read())
                {
                    if (reader.Name == PropagationPath.Section.sectionName)
                    {
                        break;
                    }
                }
                // Called for the MoveToContent it performs, which skips whitespace and similar
                // nodes before the name check.
                reader.IsStartElement();
                if (PropagationPath.Section.sectionName != reader.Name)
                {
                    throw new System.FieldAccessException("Results file: Cannot read data field of Section.");
                }

                string att = reader.GetAttribute("FromChID");
                if (att != null)
                {
                    this.FromChID = int.Parse(att);
                }
                att = reader.GetAttribute("ToChID");
                if (att != null)
                {
                    this.ToChID = int.Parse(att);
                }
                att = reader.GetAttribute("Distance");
                if (att != null)
                {
                    this.Distance = int.Parse(att);
                }
                att = reader.GetAttribute("Latency");
                if (att != null)
                {
                    this.Latency = int.Parse(att);
                }
            }
        }
        private const int writeVersion = 1;
        private const string name = "PropagationPath";

        public int ClusterID { get; set; }
        public int PaceMakerID { get; set; }
        public long TimeStamp { get; set; }
        public Section Complete { get; set; }
        public List<Section> Sections { get; set; }
        
        /// <summary>
        /// These -1 defaults mark a path that has not been computed yet; Complete and Sections
        /// start non-null so callers can fill them directly.
        /// </summary>
        public PropagationPath()
        {
            ClusterID = -1;
            PaceMakerID = -1;
            TimeStamp = -1;
            Complete = new Section();
            Sections = new List<Section>();
        }

        /// <summary>
        /// A null Complete still produces an empty CompleteSection element. Count is written so
        /// that Read can loop over exactly that many sections.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(PropagationPath.name);
            writer.WriteAttributeString("Version", PropagationPath.writeVersion.ToString());
            writer.WriteAttributeString("ClusterID", ClusterID.ToString());
            writer.WriteAttributeString("PaceMakerID", PaceMakerID.ToString());
            writer.WriteAttributeString("TimeStamp", TimeStamp.ToString());
            writer.WriteStartElement("CompleteSection");
            if (this.Complete != null)
            {
                Complete.Write(writer);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Sections");
            writer.WriteAttributeString("Count", this.Sections.Count.ToString());
            foreach (Section section in this.Sections)
            {
                section.Write(writer);
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader to sit just before the PropagationPath element and leaves it on that
        /// element's end tag. Any attribute missing from the element leaves the current value
        /// unchanged.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            if (PropagationPath.name != reader.Name)
            {
                throw new System.FieldAccessException("Results file: Cannot read data field of PropagationPath.");
            }

            string att = reader.GetAttribute("ClusterID");
            if (att != null)
            {
                this.ClusterID = int.Parse(att);
            }
            att = reader.GetAttribute("PaceMakerID");
            if (att != null)
            {
                this.PaceMakerID = int.Parse(att);
            }
            att = reader.GetAttribute("TimeStamp");
            if (att != null)
            {
                this.TimeStamp = long.Parse(att);
            }
            // Any further node named PropagationPath is passed over unless it is the end tag,
            // which ends reading.
            while (reader.Read())
            {
                if (reader.Name == PropagationPath.name)
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                    continue;
                }
                if ((reader.Name == "CompleteSection") && (reader.NodeType != XmlNodeType.EndElement))
                {
                    this.Complete = new Section();
                    this.Complete.Read(reader);
                }
                else if ((reader.Name == "Sections") && (!reader.IsEmptyElement) && (reader.NodeType != XmlNodeType.EndElement))
                {
                    this.Sections.Clear();
                    // Count must be present here; if the attribute is missing, int.Parse throws.
                    int count = int.Parse(reader.GetAttribute("Count"));
                    for (int i = 0; i < count; i++)
                    {
                        Section section = new Section();
                        section.Read(reader);
                        this.Sections.Add(section);
                    }
                }
            }
        }
    }
}
