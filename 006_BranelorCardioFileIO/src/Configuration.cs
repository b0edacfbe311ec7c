/*
 * Holds the device configuration and a few operating flags, and loads or saves them as XML at
 * FileName. The XML nests Configuration, Devices, Device, MEAConnectors, MEAConnector, Chips, Chip
 * and Wells, and each list element carries a Count attribute. Reading is a single forward pass.
 * Each nested class's Read consumes the stream up to its own end tag and returns, so the parent
 * loop can call it Count times in a row. Lookup methods search PossibleDevices by vendor and
 * product ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Branelor.CardioFileIO
{
    public class Configuration
    {
        /// <summary>
        /// One chip entry, stored in a Chip element: its layout, its channel routing and its well
        /// names.
        /// </summary>
        public class MEAChip
        {
            private const string name = "Chip";

            public enLayout ChipLayout { get; private set; }

            public enChannelRouting ChannelRouting { get; private set; }

            public List<string> Wells { get; }

            public MEAChip()
            {
                Wells = new List<string>();
            }

            /// <summary>
            /// Starts wherever the parent left the reader and reads until the closing Chip tag; the
            /// Chip start tag itself matches no field and is passed over. Empty elements are
            /// ignored and leave their property unchanged. Enum.Parse throws on text that is
            /// neither a member name nor a number.
            /// </summary>
            public void Read(XmlReader reader)
            {
                // read the data of the well
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                        break;

                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("Name" == reader.Name)
                            ChipLayout = (enLayout)Enum.Parse(typeof(enLayout), reader.ReadString());

                        if ("ChannelRouting" == reader.Name)
                        {
                            string value = reader.ReadString();
                            // The text "Undefiend" is mapped straight to Undefined. Any other text
                            // goes through Enum.Parse.
                            if (value == "Undefiend")
                            {
                                ChannelRouting = enChannelRouting.Undefined;
                            }
                            else
                            {
                                ChannelRouting = (enChannelRouting)Enum.Parse(typeof(enChannelRouting), value);
                            }
                        }

                        if ("Wells" == reader.Name)
                        {
                            // The list is rebuilt from the Well children, collected until the
                            // closing Wells tag.
                            Wells.Clear();

                            int.Parse(reader.GetAttribute("Count"));
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Wells")
                                    break;

                                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                                {
                                    if ("Well" == reader.Name)
                                    {
                                        Wells.Add(reader.ReadString());
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Writes the Chip element in the shape Read expects. The Count attribute is taken from
            /// the list length.
            /// </summary>
            public void Write(XmlWriter writer)
            {
                writer.WriteStartElement(name);

                writer.WriteElementString("Name", ChipLayout.ToString());
                writer.WriteElementString("ChannelRouting", ChannelRouting.ToString());

                writer.WriteStartElement("Wells");
                writer.WriteAttributeString("Count", Wells.Count.ToString()); //no of wells

                foreach (string well in Wells)
                {
                    writer.WriteElementString("Well", well);
                }

                writer.WriteEndElement(); //Wells
                writer.WriteEndElement(); //MEAChip
            }
        }

        /// <summary>
        /// A connector type with its MaxParallelChips value and the chips listed under it.
        /// </summary>
        public class MEAConnector
        {
            private const string name = "MEAConnector";

            public enMEAConnector MEAConnectorType { get; private set; }

            public int MaxParallelChips { get; private set; }

            public List<MEAChip> Chips { get; }

            public MEAConnector()
            {
                Chips = new List<MEAChip>();
            }

            /// <summary>
            /// Reads up to the closing MEAConnector tag. The Chips Count attribute must equal the
            /// number of Chip elements, because the loop calls MEAChip.Read exactly that many times
            /// and each call consumes one Chip element through its end tag. A missing Count
            /// attribute makes int.Parse throw.
            /// </summary>
            public void Read(XmlReader reader)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                        break;

                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("Name" == reader.Name)
                            MEAConnectorType = (enMEAConnector)Enum.Parse(typeof(enMEAConnector), reader.ReadString());

                        if ("MaxParallelChips" == reader.Name)
                            MaxParallelChips = int.Parse(reader.ReadString());

                        if ("Chips" == reader.Name)
                        {
                            Chips.Clear();

                            int cnt = int.Parse(reader.GetAttribute("Count"));
                            for (int i = 0; i < cnt; i++)
                            {
                                MEAChip chip = new MEAChip();
                                chip.Read(reader);
                                Chips.Add(chip);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Mirrors Read. Count is written from the list, so a later Read reads back the same
            /// number of chips.
            /// </summary>
            public void Write(XmlWriter writer)
            {
                writer.WriteStartElement(name);

                writer.WriteElementString("Name", MEAConnectorType.ToString());
                writer.WriteElementString("MaxParallelChips", MaxParallelChips.ToString());

                writer.WriteStartElement("Chips");
                writer.WriteAttributeString("Count", Chips.Count.ToString()); //no of chips

                foreach (MEAChip chip in Chips)
                {
                    chip.Write(writer);
                }

                writer.WriteEndElement(); //Chips
                writer.WriteEndElement(); //MEAConnector
            }
        }

        /// <summary>
        /// A device identified by vendor and product ID, with its MEA connectors.
        /// </summary>
        public class Device
        {
            private const string name = "Device";

            public string DeviceName { get; private set; }

            public int VendorID { get; private set; }

            public int ProductID { get; private set; }

            public int BCDDevice { get; private set; }

            public int MaxParallelMEAConnectors { get; private set; }

            public List<MEAConnector> MEAConnectors { get; }

            public Device()
            {
                MEAConnectors = new List<MEAConnector>();
            }

            /// <summary>
            /// Searches the connectors and their chips in list order and returns the first chip
            /// with the layout, or null if none has it.
            /// </summary>
            public MEAChip GetMEAChip(enLayout chipLayout)
            {
                foreach (MEAConnector connector in MEAConnectors)
                {
                    foreach (MEAChip chip in connector.Chips)
                    {
                        if (chip.ChipLayout == chipLayout)
                            return chip;
                    }
                }

                return null;
            }

            /// <summary>
            /// Vendor, product and BCD values are stored as hexadecimal text. Convert.ToInt32 with
            /// base 16 accepts the "0x" prefix that Write adds, so "0x1A2B" reads back as 6699.
            /// </summary>
            public void Read(XmlReader reader)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                        break;

                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("DeviceName" == reader.Name)
                            DeviceName = reader.ReadString();

                        if ("VendorID" == reader.Name)
                            VendorID = Convert.ToInt32(reader.ReadString(), 16);

                        if ("ProductID" == reader.Name)
                            ProductID = Convert.ToInt32(reader.ReadString(), 16);

                        if ("BCDDevice" == reader.Name)
                            BCDDevice = Convert.ToInt32(reader.ReadString(), 16);

                        if ("MaxParallelMEAConnectors" == reader.Name)
                            MaxParallelMEAConnectors = int.Parse(reader.ReadString());

                        if ("MEAConnectors" == reader.Name)
                        {
                            MEAConnectors.Clear();

                            // As with chips, Count must match the number of MEAConnector elements
                            // that follow.
                            int cnt = int.Parse(reader.GetAttribute("Count"));
                            for (int i = 0; i < cnt; i++)
                            {
                                MEAConnector connector = new MEAConnector();
                                connector.Read(reader);
                                MEAConnectors.Add(connector);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Writes the IDs as uppercase hex with "0x" in front, so 6699 becomes "0x1A2B" and
            /// Read can parse it back.
            /// </summary>
            public void Write(XmlWriter writer)
            {
                writer.WriteStartElement(name);

                writer.WriteElementString("DeviceName", DeviceName);
                writer.WriteElementString("VendorID", "0x" + VendorID.ToString("X"));
                writer.WriteElementString("ProductID", "0x" + ProductID.ToString("X"));
                writer.WriteElementString("BCDDevice", "0x" + BCDDevice.ToString("X"));
                writer.WriteElementString("MaxParallelMEAConnectors", MaxParallelMEAConnectors.ToString());

                writer.WriteStartElement("MEAConnectors");
                writer.WriteAttributeString("Count", MEAConnectors.Count.ToString()); //no of MEA connectors

                foreach (MEAConnector connector in MEAConnectors)
                {
                    connector.Write(writer);
                }

                writer.WriteEndElement(); //MEAConnectors
                writer.WriteEndElement(); //Device
            }
        }

        /// <summary>
        /// Root element name. Read rejects a file whose first element has a different name.
        /// </summary>
        private const string name = "Configuration";

        public string FileName { get; set; }

        /// <summary>
        /// Devices from the file. DeviceAllowed and GetDevice return the first entry whose IDs
        /// match, so a later duplicate is never returned by them.
        /// </summary>
        public List<Device> PossibleDevices { get; }

        public bool PowerUser { get; set; } // true == allow change of all properties

        public bool Record { get; set; } // true == records signal in raw data file

        public bool Simulate { get; set; } // true == simulation mode

        public string SimulateFile { get; set; } // file used for data acquisition simulation

        public bool FakeActivity { get; set; } // true == show fake spikes and bursts

        /// <summary>
        /// The constructor does not call Reset, so before Read the flags hold C# defaults: Record
        /// is false and SimulateFile is null.
        /// </summary>
        public Configuration()
        {
            PossibleDevices = new List<Device>();
        }

        /// <summary>
        /// Applied at the start of each Read, so any element missing from the file keeps the
        /// default given here. Record defaults to true.
        /// </summary>
        private void Reset()
        {
            PossibleDevices.Clear();

            PowerUser = false;
            Record = true;
            Simulate = false;
            SimulateFile = string.Empty;
            FakeActivity = false;
        }

        public bool DeviceAllowed(int vendorID, int productID)
        {
            return DeviceAllowed(vendorID, productID, PossibleDevices);
        }

        /// <summary>
        /// The static forms work on any device list; the instance forms pass in PossibleDevices.
        /// </summary>
        public static bool DeviceAllowed(int vendorID, int productID, List<Device> devices)
        {
            foreach (Device d in devices)
            {
                if (d.VendorID == vendorID && d.ProductID == productID)
                {
                    return true;
                }
            }

            return false;
        }

        public Device GetDevice(int vendorID, int productID)
        {
            return GetDevice(vendorID, productID, PossibleDevices);
        }

        public static Device GetDevice(int vendorID, int productID, List<Device> devices)
        {
            foreach (Device d in devices)
            {
                if (d.VendorID == vendorID && d.ProductID == productID)
                {
                    return d;
                }
            }

            return null;
        }

        public List<enLayout> GetMEALayouts(int vendorID, int productID, enMEAConnector meaConnectorType)
        {
            return GetMEALayouts(vendorID, productID, PossibleDevices, meaConnectorType);
        }

        /// <summary>
        /// Returns the chip layouts of the first connector of the given type on a device with
        /// matching IDs. A matching device without that connector type is passed over and later
        /// devices are tried; if none has it, the list is empty. For example, with two entries with
        /// the same IDs where only the second has the connector, the second entry's layouts are
        /// returned.
        /// </summary>
        public static List<enLayout> GetMEALayouts(int vendorID, int productID, List<Device> devices, enMEAConnector meaConnectorType)
        {
            List<enLayout> layouts = new List<enLayout>();
            foreach (Device d in devices)
            {
                if (d.VendorID == vendorID && d.ProductID == productID)
                {
                    foreach (MEAConnector conn in d.MEAConnectors)
                    {
                        if (conn.MEAConnectorType == meaConnectorType)
                        {
                            foreach (MEAChip chip in conn.Chips)
                            {
                                layouts.Add(chip.ChipLayout);
                            }

                            return layouts;
                        }
                    }
                }
            }

            return layouts;
        }

        /// <summary>
        /// Unlike GetDevice, this keeps searching later devices with the same IDs when the first
        /// has no chip of that layout. Returns null if none has one.
        /// </summary>
        public MEAChip GetMEAChip(int vendorID, int productID, enLayout chipLayout)
        {
            foreach (Device d in PossibleDevices)
            {
                if (d.VendorID == vendorID && d.ProductID == productID)
                {
                    MEAChip chip = d.GetMEAChip(chipLayout);
                    if (chip != null)
                        return chip;
                }
            }

            return null;
        }

        /// <summary>
        /// Clears PossibleDevices and applies the defaults, then fills them in from FileName.
        /// Returns true or throws. A wrong root element raises FieldAccessException, malformed
        /// values make the Parse calls throw, and a missing file makes XmlReader.Create throw.
        /// </summary>
        public bool Read()
        {
            Reset();

            XmlReaderSettings settings = new XmlReaderSettings();

            using (XmlReader reader = XmlReader.Create(FileName, settings))
            {
                // Read and then IsStartElement move past the XML declaration and whitespace to the
                // root element, whose name is checked next.
                reader.Read();
                reader.IsStartElement();

                if (name != reader.Name)
                    throw new FieldAccessException("Cannot read configuration file.");

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                        break;

                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        if ("PowerUser" == reader.Name)
                            PowerUser = Boolean.Parse(reader.ReadString());

                        if ("Record" == reader.Name)
                            Record = Boolean.Parse(reader.ReadString());

                        if ("Simulate" == reader.Name)
                            Simulate = Boolean.Parse(reader.ReadString());

                        if ("SimulateFile" == reader.Name)
                            SimulateFile = reader.ReadString();

                        if ("FakeActivity" == reader.Name)
                            FakeActivity = Boolean.Parse(reader.ReadString());

                        // Count must match the number of Device elements, since each Device.Read
                        // consumes one whole Device element.
                        if ("Devices" == reader.Name)
                        {
                            PossibleDevices.Clear();

                            int cnt = int.Parse(reader.GetAttribute("Count"));
                            for (int i = 0; i < cnt; i++)
                            {
                                Device device = new Device();
                                device.Read(reader);
                                PossibleDevices.Add(device);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false without writing when FileName is empty. Otherwise it replaces the file
        /// with indented XML in the layout Read parses.
        /// </summary>
        public bool Write()
        {
            if (FileName.Length == 0)
                return false;

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";

            using (XmlWriter writer = XmlWriter.Create(FileName, settings))
            {
                writer.WriteStartElement(name);

                // bool.ToString gives "True" or "False", which Boolean.Parse in Read accepts.
                writer.WriteElementString("PowerUser", PowerUser.ToString());
                writer.WriteElementString("Record", Record.ToString());
                writer.WriteElementString("Simulate", Simulate.ToString());
                writer.WriteElementString("SimulateFile", SimulateFile);
                writer.WriteElementString("FakeActivity", FakeActivity.ToString());

                writer.WriteStartElement("Devices");
                writer.WriteAttributeString("Count", PossibleDevices.Count.ToString()); //no of devices

                foreach (Device device in PossibleDevices)
                {
                    device.Write(writer);
                }

                writer.WriteEndElement(); //Devices

                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }

            return true;
        }
    }
}
