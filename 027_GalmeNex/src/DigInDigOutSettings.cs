/*
 * Holds the digital I/O choice for an experiment: which digital input starts it and which digital
 * output gets a sync signal, where Manual and None mean no channel is used. Both enums map to
 * zero-based channel indices by subtracting one. Write saves the two choices as enum names inside
 * a versioned element. Read expects the reader to sit just before that element, parses the names
 * back, and stops at the element's end tag.
 */
using System;
using System.Linq;
using System.Xml;

namespace GalmeNex
{
    public class DigInDigOutSettings
    {

        public enum enExperimentTriggerSource
        {
            Manual = 0,
            DigitalIn1 = 1,
            DigitalIn2 = 2,
            DigitalIn3 = 3,
            DigitalIn4 = 4,
            DigitalIn5 = 5,
            DigitalIn6 = 6,
            DigitalIn7 = 7,
            DigitalIn8 = 8,
            DigitalIn9 = 9,
            DigitalIn10 = 10,
            DigitalIn11 = 11,
            DigitalIn12 = 12,
            DigitalIn13 = 13,
            DigitalIn14 = 14,
            DigitalIn15 = 15,
            DigitalIn16 = 16
        };

        public enum enExperimentSyncOutTarget
        {
            None = 0,
            DigitalOut1 = 1,
            DigitalOut2 = 2,
            DigitalOut3 = 3,
            DigitalOut4 = 4,
            DigitalOut5 = 5,
            DigitalOut6 = 6,
            DigitalOut7 = 7,
            DigitalOut8 = 8,
            DigitalOut9 = 9,
            DigitalOut10 = 10,
            DigitalOut11 = 11,
            DigitalOut12 = 12,
            DigitalOut13 = 13,
            DigitalOut14 = 14,
            DigitalOut15 = 15,
            DigitalOut16 = 16
        };

        private const int writeVersion = 1;
        private const string name = "DigInDigOutSettings";

        public enExperimentTriggerSource TriggerSource { get; set; }
        /// <summary>
        /// DigitalIn1 gives channel 0 and DigitalIn16 gives 15, while Manual gives -1, so check
        /// HasDigitalTrigger before using this value.
        /// </summary>
        public int TriggerChannel { get { return (int)TriggerSource - 1; } }
        public bool HasDigitalTrigger { get { return TriggerSource != enExperimentTriggerSource.Manual; } }

        public enExperimentSyncOutTarget SyncOutTarget { get; set; }
        /// <summary>
        /// Uses the same mapping for outputs: DigitalOut3 gives 2, and None gives -1.
        /// </summary>
        public int SyncOutChannel { get { return (int)SyncOutTarget - 1; } }
        public bool HasDigitalSyncOut { get { return SyncOutTarget != enExperimentSyncOutTarget.None; } }

        public DigInDigOutSettings()
        {
            TriggerSource = enExperimentTriggerSource.Manual;
            SyncOutTarget = enExperimentSyncOutTarget.None;
        }

        /// <summary>
        /// A null source throws NullReferenceException at the first property access.
        /// </summary>
        public void Copy(DigInDigOutSettings source)
        {
            TriggerSource = source.TriggerSource;
            SyncOutTarget = source.SyncOutTarget;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());            
            // The enum name is written, such as DigitalIn3, not its number, so Read must parse
            // names.
            writer.WriteElementString("TriggerSource", TriggerSource.ToString());
            writer.WriteElementString("SyncOutTarget", SyncOutTarget.ToString());
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            //--- basic read
            reader.Read();
            reader.IsStartElement();
            // The first Read call advances onto the root node, and any other element name aborts
            // with FieldAccessException.
            if (reader.Name == name)
            {
                string sVersion = reader.GetAttribute("Version");
            }
            else
            {
                throw new System.FieldAccessException("Cannot read " + name + " from settings file.");
            }

            // Loops until the matching end tag. Empty or unknown child elements are skipped, so
            // those settings keep their current values.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;

                // Enum.Parse throws ArgumentException if the text is not a name or number of the
                // enum.
                if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false)
                {
                    //--- element itself
                    if (reader.Name == "TriggerSource")
                        TriggerSource = (enExperimentTriggerSource)Enum.Parse(typeof(enExperimentTriggerSource), reader.ReadString());

                    else if (reader.Name == "SyncOutTarget")
                        SyncOutTarget = (enExperimentSyncOutTarget)Enum.Parse(typeof(enExperimentSyncOutTarget), reader.ReadString());
                }
            }

        }

    }

}
