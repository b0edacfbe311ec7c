/*
 * Describes how one device instance is set up: adapter type, instance and virtual device indices,
 * headstage position and ID, and channel counts. VirtualDevice determines four lock masks, each a
 * single bit in its own nibble. Adapter types convert to and from strings, with "N/A" and empty
 * input mapped to NotApplicable. The settings round-trip through a DeviceConfiguration XML
 * element, which Read scans by element name, so the order of elements does not matter.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using YAXLib;

namespace Branelor.DeviceTools {
    public class PropertyDeviceConfig
    {
        /// <summary>
        /// Valid VirtualDevice values for the lock masks are 0 to 3; any value from this limit
        /// upward yields an all-ones mask.
        /// </summary>
        const int MaxNumberOfVirtualDevices = 4;
        public const int ScaleRawDataCallback = 10;
        public const int ScaleDeviceBuffer = 20;
        /// <summary>
        /// Each resource kind owns one nibble, so shifting by a virtual device index of 0 to 3
        /// keeps its bits inside that nibble and apart from the other kinds.
        /// </summary>
        const uint BRANELOR_LOCKMASK_MEA   = 0x0000_0001;
        const uint BRANELOR_LOCKMASK_STG   = 0x0000_0010;
        const uint BRANELOR_LOCKMASK_AUX1  = 0x0000_0100;
        const uint BRANELOR_LOCKMASK_AUX2  = 0x0000_1000;
        public const string NAString = "N/A";

        public const string NameConformingNotAvailableString = "NA";

        public DeviceID.EnAdapterType AdapterType { get; set; }

        public int InstanceIndex { get; set; }

        public int VirtualDevice { get; set; }

        /// <summary>
        /// For YAXLib deserialization, a missing value here is ignored instead of raising an error,
        /// so the property keeps its default.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore)]
        public int ConsecutiveHeadstageIndex { get; set; }

        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore)]
        public int HeadstageConnectorIndex {get; set;}

        public int ChannelCountHS1 { get; set; }

        public int ChannelCountHS2 { get; set; }

		/// <summary>
		/// Only the constructor, Copy and Read set this, so it cannot be changed after construction
		/// except by reading XML.
		/// </summary>
		public int ChannelCountDSP { get; private set; }

        public int ChannelCountIF { get; set; }

        public byte NumVirtualDevicesConfiguration { get; set; }

        /// <summary>
        /// When YAXLib finds no value, HeadstageId falls back to DeviceNotConnected rather than
        /// raising an error.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = DeviceID.EnHeadstageId.DeviceNotConnected)]
        public DeviceID.EnHeadstageId HeadstageId {get; set;}

        /// <summary>
        /// Example: VirtualDevice 2 gives 0x1 &lt;&lt; 2 = 0x4 here. The other masks give 0x40,
        /// 0x400 and 0x4000 for the same index. Any VirtualDevice of 4 or more returns 0xFFFFFFFF
        /// from all four.
        /// </summary>
        public uint LockMaskDataSource {
            get {
                return VirtualDevice >= MaxNumberOfVirtualDevices ? 0xFFFFFFFFu : BRANELOR_LOCKMASK_MEA << VirtualDevice;
            }
        }

        public uint LockMaskStg {
            get {
                return VirtualDevice >= MaxNumberOfVirtualDevices ? 0xFFFFFFFFu : BRANELOR_LOCKMASK_STG << VirtualDevice;
            }
        }

        public uint LockMaskAuxDevice1 {
            get {
                return VirtualDevice >= MaxNumberOfVirtualDevices ? 0xFFFFFFFFu : BRANELOR_LOCKMASK_AUX1 << VirtualDevice;
            }
        }

        public uint LockMaskAuxDevice2 {
            get {
                return VirtualDevice >= MaxNumberOfVirtualDevices ? 0xFFFFFFFFu : BRANELOR_LOCKMASK_AUX2 << VirtualDevice;
            }
        }

        /// <summary>
        /// Null, empty and "N/A" all become NotApplicable. Any other text goes to Enum.Parse, which
        /// is case-sensitive, also accepts numeric strings, and throws ArgumentException for names
        /// that are not in the enum.
        /// </summary>
        public static DeviceID.EnAdapterType GetAdapterTypeFromString(String adapterTypeString)
        {
            DeviceID.EnAdapterType adapterType;
            if (string.IsNullOrEmpty(adapterTypeString)) {
                adapterType = DeviceID.EnAdapterType.NotApplicable;
            } else if (adapterTypeString == NAString) {
                adapterType = DeviceID.EnAdapterType.NotApplicable;
            } else {
                adapterType = (DeviceID.EnAdapterType)Enum.Parse(typeof(DeviceID.EnAdapterType), adapterTypeString);
            }
            return adapterType;
        }
        /// <summary>
        /// Same mapping as GetAdapterTypeFromString, but stored in AdapterType.
        /// </summary>
        public void SetAdapterTypeFromString(String adapterTypeString)
        {
            if (string.IsNullOrEmpty(adapterTypeString))
            {
                AdapterType = DeviceID.EnAdapterType.NotApplicable;
                return;
            }
            if (adapterTypeString == NAString)
            {
                AdapterType = DeviceID.EnAdapterType.NotApplicable;
                return;
            }
            AdapterType = (DeviceID.EnAdapterType)Enum.Parse(typeof(DeviceID.EnAdapterType), adapterTypeString);
        }

        /// <summary>
        /// Listed values return their enum name, NotApplicable returns "N/A", and any value not
        /// listed keeps the initial "N/A". Every result parses back through
        /// SetAdapterTypeFromString.
        /// </summary>
        public String GetAdapterTypeString()
        {
            String result = NAString;
            switch(AdapterType)
            {
                case DeviceID.EnAdapterType.None:
                case DeviceID.EnAdapterType.MEA60:
                case DeviceID.EnAdapterType.MEA2x60:
                case DeviceID.EnAdapterType.MEA120:
                case DeviceID.EnAdapterType.Multiwell96:
                case DeviceID.EnAdapterType.MEA252:
                case DeviceID.EnAdapterType.MEA_2_252_2:
                case DeviceID.EnAdapterType.MEA_2_252_2_6Well:
                case DeviceID.EnAdapterType.MEA_2_252_2_9Well:
                case DeviceID.EnAdapterType.MEA_2_252_2_Test:
                case DeviceID.EnAdapterType.Ci4600Intan:
                case DeviceID.EnAdapterType.Unknown:
                    result = AdapterType.ToString();
                    break;
                case DeviceID.EnAdapterType.TBSI5:
                case DeviceID.EnAdapterType.TBSI16:
                case DeviceID.EnAdapterType.TBSI32:
                case DeviceID.EnAdapterType.TBSI64:
                case DeviceID.EnAdapterType.TBSI128:
                case DeviceID.EnAdapterType.TBSI256:
                    result = AdapterType.ToString();
                    break;
                case DeviceID.EnAdapterType.NotApplicable:
                    result = NAString;
                    break;
            }
            return result;
        }

        /// <summary>
        /// ChannelCountIF starts at 4 and the adapter type at NotApplicable; properties not set
        /// here start at their type defaults, so HeadstageId starts at the enum's zero value.
        /// </summary>
        public PropertyDeviceConfig()
        {
            this.ChannelCountDSP = 0;
            this.ChannelCountIF = 4;
            this.AdapterType = DeviceID.EnAdapterType.NotApplicable;
        }

        /// <summary>
        /// ChannelCountDSP can be assigned here despite its private setter because the initializer
        /// runs inside the class.
        /// </summary>
        public PropertyDeviceConfig Copy()
        {
            return new PropertyDeviceConfig{
                    AdapterType = this.AdapterType,
                    ChannelCountDSP = this.ChannelCountDSP,
                    ChannelCountHS1 = this.ChannelCountHS1,
                    ChannelCountHS2 = this.ChannelCountHS2,
                    ChannelCountIF = this.ChannelCountIF,
                    NumVirtualDevicesConfiguration = this.NumVirtualDevicesConfiguration,
                    InstanceIndex = this.InstanceIndex,
                    VirtualDevice = this.VirtualDevice,
                    HeadstageId = this.HeadstageId
            };
        }

        /// <summary>
        /// The writer must be disposed before sb.ToString() is called, because disposal flushes
        /// buffered output into the StringBuilder.
        /// </summary>
        public string GetXmlString()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(sb, settings)) {
                Write(writer);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The string is encoded as UTF-8 bytes so the reader gets a stream. It should hold a
        /// DeviceConfiguration element as produced by GetXmlString.
        /// </summary>
        public void FromXmlString(string xmlString)
        {
            XmlReader reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(xmlString)));
            this.Read(reader);
        }

        /// <summary>
        /// The adapter type is written as its enum name, "NotApplicable" included, rather than the
        /// "N/A" form from GetAdapterTypeString, so Read can parse it with Enum.Parse.
        /// </summary>
        internal void Write(XmlWriter writer)
        {
            writer.WriteStartElement("DeviceConfiguration");
            writer.WriteElementString("AdapterType", AdapterType.ToString());
            writer.WriteElementString("InstanceIndex", InstanceIndex.ToString());
            writer.WriteElementString("VirtualDevice", VirtualDevice.ToString());
            writer.WriteElementString("ConsecutiveHeadstageIndex", ConsecutiveHeadstageIndex.ToString());
            writer.WriteElementString("HeadstageConnectorIndex", HeadstageConnectorIndex.ToString());
            writer.WriteElementString("ChannelCountHS1", ChannelCountHS1.ToString());
            writer.WriteElementString("ChannelCountHS2", ChannelCountHS2.ToString());
            writer.WriteElementString("ChannelCountDSP", ChannelCountDSP.ToString());
            writer.WriteElementString("ChannelCountIF", ChannelCountIF.ToString());
            writer.WriteElementString("NumVirtualDevicesConfiguration", NumVirtualDevicesConfiguration.ToString());
            writer.WriteElementString("HeadstageId", HeadstageId.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Properties whose elements are absent, empty or unknown keep their current values. Text
        /// that fails to parse throws FormatException, OverflowException or ArgumentException, and
        /// assignments made before the failure remain.
        /// </summary>
        internal void Read(XmlReader reader)
        {
            // This positions the reader on the root element, so the first Read in the loop moves
            // into its children.
            reader.MoveToContent();
            while(reader.Read())
            {
                // The loop stops at the matching end tag; without one it stops when the input runs
                // out.
                if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == "DeviceConfiguration"))
                    break;
                // Empty elements are skipped because they carry no text to parse.
                if ((reader.NodeType == XmlNodeType.Element) && !reader.IsEmptyElement && (reader.IsStartElement()))
                {
                    // ReadString leaves the reader on the element's end tag, whose name differs
                    // from the names tested in the later checks, so each element matches at most
                    // once.
                    if (reader.Name == "AdapterType")
                        AdapterType = (DeviceID.EnAdapterType)Enum.Parse(typeof(DeviceID.EnAdapterType), reader.ReadString());
                    if (reader.Name == "InstanceIndex")
                        InstanceIndex = int.Parse(reader.ReadString());
                    if (reader.Name == "VirtualDevice")
                        VirtualDevice = int.Parse(reader.ReadString());

                    if (reader.Name == "ConsecutiveHeadstageIndex")
                        ConsecutiveHeadstageIndex = int.Parse(reader.ReadString());
                    if (reader.Name == "HeadstageConnectorIndex")
                        HeadstageConnectorIndex = int.Parse(reader.ReadString());

                    if (reader.Name == "ChannelCountHS1")
                        ChannelCountHS1 = int.Parse(reader.ReadString());
                    if (reader.Name == "ChannelCountHS2")
                        ChannelCountHS2 = int.Parse(reader.ReadString());
                    if (reader.Name == "ChannelCountDSP")
                        ChannelCountDSP = int.Parse(reader.ReadString());
                    if (reader.Name == "ChannelCountIF")
                        ChannelCountIF = int.Parse(reader.ReadString());

                    if (reader.Name == "NumVirtualDevicesConfiguration")
                        NumVirtualDevicesConfiguration = byte.Parse(reader.ReadString());
                    if (reader.Name == "HeadstageId")
                        HeadstageId = (DeviceID.EnHeadstageId)Enum.Parse(typeof(DeviceID.EnHeadstageId), reader.ReadString());
                }
            }
        }
    }
}
