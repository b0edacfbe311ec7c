/*
 * Serialises and parses a small XML element that holds an experiment's identity, a multi-recording
 * flag, dose labels and well numbers. Write emits that element with a version attribute. Read
 * scans forward from the reader's position for the element, collects the child values and builds
 * the ExperimentIdentifier when the element closes. ReadFromMwrFile opens a file, finds the
 * MultiwellResults element, requires a non-empty Version attribute on it and hands the positioned
 * reader to Read. Every path that does not reach the element's closing tag returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.FileIO
{
    public static class MwrFileInfoIO
    {
        /// <summary>
        /// Write and Read both use this element name, so changing it stops existing files from
        /// being recognised.
        /// </summary>
        private static string name = "BranelorFileInfo";

        /// <summary>
        /// Written into the Version attribute; Read does not consult it.
        /// </summary>
        private static int version = 1;

        public static void Write(XmlWriter writer, FileInfo fileInfo)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", version.ToString());

            writer.WriteElementString("Guid", fileInfo.Experiment.ExperimentGuid.ToString());
            writer.WriteElementString("ID", fileInfo.Experiment.ID.ToString());
            writer.WriteElementString("PlateRegion", fileInfo.Experiment.PlateRegion.ToString());
            writer.WriteElementString("IsMultiRecording", fileInfo.IsMultiRecording.ToString());
            // Read splits this value on commas, so a dose label survives the round trip only if it
            // contains no comma.
            writer.WriteElementString("Doses", string.Join(",", fileInfo.Doses));
            // Wells are written in ascending order; for example, {12, 3, 7} becomes "3,7,12".
            writer.WriteElementString("Wells", string.Join(",", fileInfo.Wells.OrderBy(x => x).Select(x => x.ToString())));

            writer.WriteEndElement();
        }

        public static FileInfo Read(XmlReader reader)
        {
            FileInfo fileInfo = new FileInfo();

            do
            {
                // A Settings node met before the info element ends the search with null, so the
                // info element must come before Settings.
                if (reader.Name == "Settings")
                {
                    return null;
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == name)
                {
                    // A missing child leaves these defaults in the identifier: Guid.Empty, ID -1
                    // and region 0.
                    Guid guid = Guid.Empty;
                    int id = -1;
                    int region = default;

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                        {
                            fileInfo.Experiment = new ExperimentIdentifier(guid, id, region);
                            return fileInfo;
                        }
                        // Empty elements are skipped, so a missing value keeps the default set in
                        // the constructor, such as the empty Doses and Wells lists.
                        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                        {
                            if (reader.Name == "Guid")
                            {
                                // Parse failures throw FormatException. Read does not catch it, so
                                // a malformed value aborts reading instead of returning null.
                                guid = Guid.Parse(reader.ReadString());
                            }
                            else if (reader.Name == "ID")
                            {
                                id = int.Parse(reader.ReadString());
                            }
                            else if (reader.Name == "PlateRegion")
                            {
                                region = int.Parse(reader.ReadString());
                            }
                            else if (reader.Name == "IsMultiRecording")
                            {
                                fileInfo.IsMultiRecording = bool.Parse(reader.ReadString());
                            }
                            else if (reader.Name == "Doses")
                            {
                                var doses = reader.ReadString();
                                fileInfo.Doses = doses.Split(',').ToList();
                            }
                            else if (reader.Name == "Wells")
                            {
                                var wells = reader.ReadString();
                                // Each comma-separated piece must parse as an int; for example,
                                // "3,7,12" gives [3, 7, 12].
                                fileInfo.Wells = wells.Split(',').Select(int.Parse).ToList();
                            }
                        }
                    }
                }
            }
            while (reader.Read());
            // Reached when the document ends without the info element.
            return null;
        }

        public static FileInfo ReadFromMwrFile(string fileName)
        {
            // The using block disposes the reader on every return path.
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                while (reader.Read())
                {
                    // The root element closed without an info element being read, so the file
                    // carries no file info.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "MultiwellResults")
                    {
                        break;
                    }
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "MultiwellResults")
                    {
                        string version = reader.GetAttribute("Version");
                        
                        // A root without a Version attribute is treated as a file that has no info
                        // section.
                        if (string.IsNullOrEmpty(version))
                        {
                            return null;
                        }

                        // Read starts on the root element itself, which matches neither of its
                        // checks, and moves on to the children.
                        return Read(reader);
                    }
                }
            }
            return null;
        }

        public class FileInfo
        {
            public ExperimentIdentifier Experiment { get; set; }

            public bool IsMultiRecording { get; set; }

            public List<string> Doses { get; set; }

            public List<int> Wells { get; set; }

            /// <summary>
            /// Gives Read non-null lists, which stay empty when the file omits those elements.
            /// </summary>
            public FileInfo()
            {
                Doses = new List<string>();
                Wells = new List<int>();
            }
            
            /// <summary>
            /// Stores the given list references as they are, without copying them.
            /// </summary>
            public FileInfo(ExperimentIdentifier exp, bool isMultiRecording, List<string> doses, List<int> wells)
            {
                Experiment = exp;
                IsMultiRecording = isMultiRecording;
                Doses = doses;
                Wells = wells;
            }
        }
    }
}
