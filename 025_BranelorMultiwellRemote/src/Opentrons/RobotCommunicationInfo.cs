using System.Xml;
using System;

namespace Branelor.Multiwell.Remote.Opentrons
{
    /// <summary>
    /// Stores information about one robot
    /// </summary>
    public class RobotCommunicationInfo
    {
        /// <summary>
        /// Element name and format version written to XML. Read only accepts SerialNumber from
        /// files of version 2 or later.
        /// </summary>
        private const string name = "RobotCommunicationInfo";
        private const int    version = 2;

        /// <summary>
        /// Friendly name of robot
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Serial number of robot.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// IP address or hostname of robot
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Port number of robot
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// True if the robot is available, False if not reachable.
        /// </summary>
        public bool IsAvailable { get; set; }

        /// <summary>
        /// The version of the opentrons_api (the web API of the software on Opentrons).
        /// If this version does not comply with the expected one, the robit is not
        /// available/usable for us.
        /// </summary>
        public Version OpentronsApiVersion { get; set; }

        /// <summary>
        /// True, if Branelor Control Server is running on the robot
        /// </summary>
        public bool BranelorControlServerRunning { get; set; }

        /// <summary>
        /// The version of the BRANELOR Control API, if running.
        /// </summary>
        public Version BranelorControlApiVersion { get; set; }
        /// <summary>
        /// Only the members Name, SerialNumber, Address and Port are saved to XML; all the other
        /// status members are runtime state only.
        /// </summary>
        public Version BranelorServerFilesVersion { get; set; }

        /// <summary>
        /// True, if Branelor Protocol Server is running on the robot
        /// </summary>
        public bool BranelorProtocolServerRunning { get; set; }

        /// <summary>
        /// The version of the BRANELOR Protocol API, if running.
        /// </summary>
        public Version BranelorProtocolApiVersion { get; set; }


        /// <summary>
        /// True if the robot is known to the user. The user is aware of its existence
        /// and decided whether to keep using it or not.
        /// False, if the robot has been detected, but the user never decided about the robot.
        /// </summary>
        public bool IsKnown { get; set; }

        public bool IsUsbConnection { get; set; }

        public bool SupportsSsh { get; set; }

        /// <summary>
        /// Whether this robot has the same IP address
        /// </summary>
        /// <returns>True, if the other robot has the same IP address</returns>
        public bool HasSameAddress( RobotCommunicationInfo other )
        {
            return (other.Address == Address) && (other.Port == Port);
        }

        /// <summary>
        /// Writes the object attributes safely to XML
        /// </summary>
        /// <param name="writer"></param>
        public void Write( XmlWriter writer )
        {
            writer.WriteStartElement(name);
            // The format version is written as an attribute so that Read can tell which fields to
            // expect.
            writer.WriteAttributeString("Version", version.ToString());

            // A null value is written as an empty element, and Read later skips that element,
            // leaving the property unchanged.
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("SerialNumber", SerialNumber);
            writer.WriteElementString("Address", Address);
            writer.WriteElementString("Port", Port.ToString());

            writer.WriteEndElement();
        }

        public void WriteToFile( string fileName )
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartDocument();

                writer.WriteStartElement("RobotInfo");

                this.Write(writer);

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        public void ReadFromFile( string fileName )
        {
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                // This only moves the reader to the root element; its result is ignored.
                reader.IsStartElement();

                this.Read(reader);
            }
        }

        /// <summary>
        /// Reads the object state from a file stream in the opened file
        /// </summary>
        /// <param name="reader"></param>
        public void Read( XmlReader reader )
        {
            // Read expects to sit one node before the RobotCommunicationInfo element, so it
            // advances first and then skips whitespace to the next element.
            reader.Read();
            reader.IsStartElement();

            int v;
            if (RobotCommunicationInfo.name == reader.Name)
            {
                // A missing Version attribute makes int.Parse throw on null.
                v = int.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new System.FieldAccessException("Cannot read RobotCommunicationInfo from settings file.");
            }

            while (reader.Read())
            {
                // Stops at the closing tag, so nodes after the element are never consumed.
                if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == RobotCommunicationInfo.name)) break;
                // Empty elements such as <Name /> are skipped, so the property keeps its previous
                // value.
                if ((reader.NodeType == XmlNodeType.Element) && !reader.IsEmptyElement)
                {
                    if ("Name" == reader.Name)
                    {
                        Name = reader.ReadString();
                    }
                    else if ( "Address" == reader.Name )
                    {
                        Address = reader.ReadString();
                    }
                    else if ("Port" == reader.Name)
                    {
                        // A non-numeric port makes this throw a FormatException.
                        Port = int.Parse(reader.ReadString());
                    }
                    else if ("SerialNumber" == reader.Name && v >= 2)
                    {
                        SerialNumber = reader.ReadString();
                    }
                }
            }
        }

        /// <summary>
        /// Converts the robot info into a string representation to make it readable
        /// </summary>
        /// <returns>A readable string from the Address</returns>
        public override string ToString()
        {
            // Returns only the address, so two robots with the same address but different ports
            // look identical here.
            return Address;
        }
    }
}
