/*
 * Loads and saves a multiwell channel routing as XML, mapping each channel ID to an (array ID,
 * electrode ID) pair together with a routing type. Read accepts either of two root element names.
 * It takes the routing type from a Routing element and fills the dictionary from Channel entries
 * inside Channels, passing over everything else. Write emits the newer root name with Version,
 * Routing, FileDate and a Channels list sorted by array and then electrode, in a layout Read
 * parses back. Both methods are static and keep no state between calls; the two static fields are
 * only read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Branelor.CardioFileIO
{
    /// <summary>
    /// Read/write a multiwell channel routing file
    /// </summary>
    public abstract class MultiWellChannelRouting
    {
        /// <summary>
        /// Written out as a Version element; Read passes over that element without checking it.
        /// </summary>
        static int writeVersion = 2;    // write now version 2
        static string name = "Cardio2D_Multiwell_Routing";

        /// <summary>
        /// Read a multiwell channel routing file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="routingType"></param>
        /// <returns></returns>
        public static Dictionary<int, (int arrayID, int electrodeID)> Read(string fileName, out enChannelRouting routingType)
        {
            // A missing file yields an empty dictionary and Undefined rather than an exception.
            routingType = enChannelRouting.Undefined;
            Dictionary<int, (int arrayID, int electrodeID)> multiWellChannelRouting = new Dictionary<int, (int arrayID, int electrodeID)>();

            if (File.Exists(fileName))
            {
                using (var reader = XmlReader.Create(fileName))
                {
                    // IsStartElement skips the XML declaration and whitespace so the root
                    // element's name can be compared; the older root name and the current one are
                    // both accepted, and any other name throws.
                    reader.IsStartElement();
                    if ("BRANELOR-MultiWellMEA-SplitUp" != reader.Name && // old
                        name != reader.Name)
                    {
                        throw new FieldAccessException("Wrong layout file.");
                    }

                    // Walks every node in the document; only Routing, FileDate and Channels start
                    // elements are acted on, so Version and unknown elements are passed over.
                    do
                    {
                        if (XmlNodeType.Element == reader.NodeType && "Routing" == reader.Name)
                        {
                            // Text is trimmed of a trailing ".xml" before parsing, e.g. "X.xml"
                            // becomes "X"; if the result does not parse as the enum, the type
                            // stays Undefined.
                            var routing = reader.ReadString();

                            // sometimes the name comes with a ".xml" at the end
                            if (routing.EndsWith(".xml"))
                                routing = routing.Substring(0, routing.Length - ".xml".Length);

                            if (Enum.TryParse(routing, out enChannelRouting rType))
                                routingType = rType;
                            else
                                routingType = enChannelRouting.Undefined;
                        }
                        else if (XmlNodeType.Element == reader.NodeType && "FileDate" == reader.Name)
                        {
                            // reserved
                        }
                        else if (XmlNodeType.Element == reader.NodeType && "Channels" == reader.Name)
                        {
                            // The Count attribute must be present and numeric or int.Parse throws.
                            reader.IsStartElement(); int.Parse(reader.GetAttribute("Count"));
                            // Reads up to the closing Channels tag; Channel elements are handled
                            // and other nodes are passed over.
                            while (reader.Read())
                            {
                                if (XmlNodeType.EndElement == reader.NodeType &&
                                    "Channels" == reader.Name)
                                {
                                    break;
                                }
                                if (XmlNodeType.Element == reader.NodeType && "Channel" == reader.Name)
                                {
                                    // The three values may come in any order; a Channel missing
                                    // any of them, or with one written as an empty element, is
                                    // dropped without error.
                                    int? id = null;
                                    int? arrayID = null;
                                    int? channelID = null;
                                    // ReadElementContentAsInt leaves the reader on the node after
                                    // the end tag, so consumed stops the loop from calling Read
                                    // again; otherwise a sibling such as MEAID right after ID
                                    // would be stepped over and lost.
                                    bool consumed = false;
                                    while (consumed || reader.Read())
                                    {
                                        consumed = false;
                                        if (XmlNodeType.EndElement == reader.NodeType &&
                                            "Channel" == reader.Name)
                                        {
                                            break;
                                        }
                                        if (XmlNodeType.Element == reader.NodeType && false == reader.IsEmptyElement)
                                        {
                                            if ("ID" == reader.Name) { id = reader.ReadElementContentAsInt(); consumed = true; }
                                            if ("MEAID" == reader.Name) { arrayID = reader.ReadElementContentAsInt(); consumed = true; }
                                            // Both child names are accepted for the electrode
                                            // number; Write uses MEAChannelID.
                                            if ("MEAChID" == reader.Name || "MEAChannelID" == reader.Name) { channelID = reader.ReadElementContentAsInt(); consumed = true; }
                                        }
                                    }

                                    if (id != null && arrayID != null && channelID != null)
                                    {
                                        // Add throws ArgumentException if two Channel entries
                                        // carry the same ID.
                                        multiWellChannelRouting.Add(id.Value, (arrayID.Value, channelID.Value));
                                    }
                                }
                            }
                        }
                    } while (reader.Read());
                }
            }

            return multiWellChannelRouting;
        }

        /// <summary>
        /// Write a multiwell channel routing file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="routingType"></param>
        /// <param name="multiWellChannelRouting"></param>
        public static void Write(string fileName, enChannelRouting routingType, Dictionary<int, (int arrayID, int electrodeID)> multiWellChannelRouting)
        {
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";

            // XmlWriter.Create replaces any existing file at fileName.
            using (var writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartElement(name);
                writer.WriteElementString("Version", writeVersion.ToString());

                writer.WriteElementString("Routing", routingType.ToString());
                // Local time in the sortable "s" pattern; Read does not parse it.
                writer.WriteElementString("FileDate", DateTime.Now.ToString("s"));

                writer.WriteStartElement("Channels");
                // Count is the number of dictionary entries, matching the number of Channel
                // elements written below.
                writer.WriteAttributeString("Count", multiWellChannelRouting.Count.ToString());

                // group-by electrode array

                var arrayGroupBy = new SortedDictionary<int, SortedDictionary<int, int>>();
                // Groups entries as array ID to (electrode ID to channel ID) in sorted maps, e.g.
                // {5:(2,1), 7:(1,3), 9:(1,2)} is written as array 1 electrode 2 with ID 9, array 1
                // electrode 3 with ID 7, then array 2 electrode 1 with ID 5.
                foreach (var kv in multiWellChannelRouting)
                {
                    if (!arrayGroupBy.ContainsKey(kv.Value.arrayID))
                        arrayGroupBy.Add(kv.Value.arrayID, new SortedDictionary<int, int>());

                    // Two channels routed to the same array and electrode make this Add throw
                    // ArgumentException.
                    arrayGroupBy[kv.Value.arrayID].Add(kv.Value.electrodeID, kv.Key);
                }

                foreach (var v in arrayGroupBy)
                {
                    // An XML comment before each array group; Read passes over comment nodes.
                    writer.WriteComment("array id " + v.Key.ToString());

                    foreach (var kv in v.Value)
                    {
                        writer.WriteStartElement("Channel");
                        writer.WriteElementString("ID", kv.Value.ToString());
                        writer.WriteElementString("MEAID", v.Key.ToString());
                        writer.WriteElementString("MEAChannelID", kv.Key.ToString());
                        writer.WriteEndElement();
                    }
                }

                // The first call closes Channels, the second closes the root element.
                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.Flush();
                writer.Close();
            }
        }
    }
}
