/*
 * Saves and loads the compound list as one XML file named Compounds.xml, in a given folder or,
 * when none is given, the roaming application folder. The root element carries Version and Count
 * attributes. Reading trusts Count to know how many compounds follow and parses each with
 * CompoundMeta.Read. Writing emits the same root and lets each compound serialize itself, so the
 * two sides must agree on the per-compound format.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Branelor.Multiwell.FileIO
{
    public static class CompoundFileIO
    {
        public const string CompoundFileName = "Compounds.xml";
        private const int writeVersion = 1;
        private const string name = "Compounds";

        /// <summary>
        /// Read compounds from XML file
        /// </summary>
        /// <returns></returns>
        public static List<CompoundMeta> ReadCompounds(string applicationSettingsPath = "")
        {
            if (string.IsNullOrEmpty(applicationSettingsPath))
            {
                applicationSettingsPath = DefinedPaths.RoamingFolder();
            }

            string compoundFilePath = GetCompoundFilePath(applicationSettingsPath);
            // A missing file is not an error: callers get an empty list.
            if (!File.Exists(compoundFilePath))
                return new List<CompoundMeta>();

            var result = new List<CompoundMeta>();

            using (XmlReader xmlReader = XmlReader.Create(compoundFilePath))
            {
                // Moves the reader onto the root element so that its attributes can be read.
                xmlReader.IsStartElement();
                int readVersion = int.Parse(xmlReader.GetAttribute("Version"));

                // GetAttribute returns null when Count is absent, and int.Parse then throws; with
                // Count="3", the loop calls Read exactly three times, whatever the file actually
                // holds.
                int count = int.Parse(xmlReader.GetAttribute("Count"));

                for (int i = 0; i < count; i++)
                {
                    var compound = new CompoundMeta();
                    //Read from file
                    compound.Read(xmlReader);
                    //Add to database
                    result.Add(compound);
                }
            }
            return result;
        }

        /// <summary>
        /// Write a list of compounds to XML
        /// </summary>
        /// <param name="compounds"></param>
        /// <param name="applicationSettingsPath"></param>
        public static void WriteCompounds(List<CompoundMeta> compounds, string applicationSettingsPath = "")
        {
            if (string.IsNullOrEmpty(applicationSettingsPath))
            {
                applicationSettingsPath = DefinedPaths.RoamingFolder();
            }

            string path = GetCompoundFilePath(applicationSettingsPath);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // XmlWriter.Create replaces any existing file at this path.
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(name);
                writer.WriteAttributeString("Version", writeVersion.ToString());
                // This must equal the number of compounds written below, because ReadCompounds
                // loops exactly this many times.
                writer.WriteAttributeString("Count", compounds.Count.ToString());
                foreach (var compound in compounds)
                {
                    compound.WriteToDatabase(writer);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        private static string GetCompoundFilePath(string applicationSettingsPath)
        {
            return Path.Combine(applicationSettingsPath, CompoundFileName);
        }
    }
}
