// Stand-in for Branelor.StimulationTool (the maker's library, not served): SettingsStimulationTool, the
// stimulation tool's section of a settings file (element "StimulationTool" with its version).
using System;
using System.Xml;

namespace Branelor.StimulationTool
{
    public class SettingsStimulationTool
    {
        private const string name = "StimulationTool";
        private const int writeVersion = 1;

        public int Version { get; private set; } = writeVersion;

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteEndElement();
        }

        /// <summary>Moves on to the section and reads it up to its end.</summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            if (reader.Name != name)
                throw new FieldAccessException("Cannot read stimulation tool info from settings file.");

            Version = int.Parse(reader.GetAttribute("Version"));
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;
            }
        }
    }
}
