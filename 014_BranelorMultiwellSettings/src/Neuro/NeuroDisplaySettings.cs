/*
 * Holds the neuro display settings (segment, raw data, dose response, two mapping tools,
 * parameter, PSTH and raw data overview) and stores them as one versioned NeuroDisplaySettings XML
 * element. Write emits the blocks in a fixed order and wraps each mapping tool block in its own
 * named element. Read consumes them in that same order and checks the name and version. It reads
 * the overview block only from version 2 onward, then skips to the closing tag.
 */
using Branelor.Mapping;
using Branelor.Multiwell.Settings.Displays;
using System;
using System.Linq;
using System.Xml;

namespace Branelor.Multiwell.Settings.Neuro
{
    public class NeuroDisplaySettings : Branelor.InstrumentBase.Settings
    {
        public readonly string Name = "NeuroDisplaySettings";
        private const int writeVersion = 2;

        public SegmentDisplaySettings SegmentDisplaySettings { get; set; }
        public RawDataDisplaySettings RawDataDisplaySettings { get; set; }
        public DoseResponseDisplaySettings DoseResponseDisplaySettings { get; set; }
        public MappingToolSettings MappingToolMultiwellSettings { get; set; }
        public MappingToolSettings MappingToolSelectedWellSettings { get; set; }
        public ParameterDisplaySettings ParameterDisplaySettings { get; set; }
        public PSTHDisplaySettings PSTHDisplaySettings { get; set; }
        public RawDataOverviewDisplaySettings OverviewDisplaySettings { get; set; }

        /// <summary>
        /// Both mapping tools start with Spikes as their map parameter.
        /// </summary>
        public NeuroDisplaySettings()
        {
            SegmentDisplaySettings = new SegmentDisplaySettings();
            RawDataDisplaySettings = new RawDataDisplaySettings();
            DoseResponseDisplaySettings = new DoseResponseDisplaySettings();
            MappingToolMultiwellSettings = new MappingToolSettings(enMapParameter.Spikes);
            MappingToolSelectedWellSettings = new MappingToolSettings(enMapParameter.Spikes);
            ParameterDisplaySettings = new ParameterDisplaySettings();
            PSTHDisplaySettings = new PSTHDisplaySettings();
            OverviewDisplaySettings = new RawDataOverviewDisplaySettings();
        }

        /// <summary>
        /// Raw data settings are written after the parameter settings, not in constructor order,
        /// and Read follows this order.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            SegmentDisplaySettings.Write(writer);
            DoseResponseDisplaySettings.Write(writer);
            // The wrapper elements let Read find each mapping tool block by name, since both
            // blocks are the same type.
            writer.WriteStartElement("MappingToolMultiwellSettings");
            MappingToolMultiwellSettings.Write(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("MappingToolSelectedWellSettings");
            MappingToolSelectedWellSettings.Write(writer);
            writer.WriteEndElement();
            ParameterDisplaySettings.Write(writer);
            RawDataDisplaySettings.Write(writer);
            PSTHDisplaySettings.Write(writer);
            OverviewDisplaySettings.Write(writer);
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            int version;
            if (Name != reader.Name)
            {
                throw new FieldAccessException("Cannot read Display settings from settings file.");
            }
            else
            {
                version = int.Parse(reader.GetAttribute("Version"));
            }

            SegmentDisplaySettings.Read(reader);

            DoseResponseDisplaySettings.Read(reader);

            // Scans forward until the wrapper element appears and reads its contents if it is not
            // empty, stopping at the wrapper's end tag.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "MappingToolMultiwellSettings")
                    break;
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && "MappingToolMultiwellSettings" == reader.Name)
                    MappingToolMultiwellSettings.Read(reader);
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "MappingToolSelectedWellSettings")
                    break;
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && "MappingToolSelectedWellSettings" == reader.Name)
                    MappingToolSelectedWellSettings.Read(reader);
            }
            ParameterDisplaySettings.Read(reader);

            RawDataDisplaySettings.Read(reader);

            PSTHDisplaySettings.Read(reader);

            // Version 1 files have no overview block, so OverviewDisplaySettings keeps its
            // constructor defaults.
            if (version >= 2)
                OverviewDisplaySettings.Read(reader);

            // Skips any remaining content up to this element's end tag so the caller's reader is
            // positioned after it.
            while (reader.Read())
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == Name)
                    break;
        }
    }
}
