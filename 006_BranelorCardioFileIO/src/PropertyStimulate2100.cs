/*
 * Holds the identity and output settings of a stimulus generator device, and moves them to and
 * from an XML settings element. Each notifying setter records which value changed in
 * LastChangedValue and calls NotifyParameterChange. Reset, DeepCopy and Read all assign through
 * those same setters. DeepCopy and Read turn the base Notify flag off while assigning and restore
 * it afterwards, and DeepCopy ends with one NotifyParameterChange under the caller's notify
 * choice. Write always emits the current format version, while Read accepts both element names and
 * older versions, parsing settings only from versions that contain them.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.CardioFileIO
{
    public class PropertyStimulate2100 : Property<PropertyStimulate2100>
    {
        /// <summary>
        /// Version number stamped on every written element; files read with a lower Version get
        /// their StimulateCompleteRecording map emptied before parsing.
        /// </summary>
        private const int writeVersion = 4;
        private const string name = "Stimulate2100";
        /// <summary>
        /// Element name accepted in place of name when reading; Read treats both names alike for
        /// the start and end tag, while Write only ever emits name.
        /// </summary>
        private const string namePreV3 = "StimulateMEA2100";
        private const string notApplicable = "N/A";

        /// <summary>
        /// Identifies which value a setter touched, stored in LastChangedValue; All marks the bulk
        /// change made by DeepCopy.
        /// </summary>
        public enum enValue
        {
            All,
            VendorID,
            ProductID,
            BCDDevice,
            DeviceName,
            SerialNumber,
            HardwareVersion,
            FirmwareVersion,
            StgMode,
            BlankingMode,
            CurrentRange,
            CurrentResolution,
            VoltageRange,
            VoltageResolution
        }

        public enum enStgMode
        {
            Voltage,
            Current
        }

        public enum enBlankingMode
        {
            All,
            Selected
        }

        private int vendorID;
        private int productID;
        private int bcdDevice;
        private string deviceName;
        private string serialNumber;
        private string hwVersion;
        private string fwVersion;
        private enStgMode stgMode;
        private enBlankingMode blankingMode;
        private long currentRange;
        private int currentResolution;
        private long voltageRange;
        private int voltageResolution;



        /// <summary>
        /// Set by every notifying setter just before NotifyParameterChange, so a listener can tell
        /// which single value changed; DeepCopy leaves it at All.
        /// </summary>
        public enValue LastChangedValue { get; private set; }

        public int VendorID
        {
            get { return vendorID; }
            set
            {
                vendorID = value;
                LastChangedValue = enValue.VendorID;
                NotifyParameterChange();
            }
        }

        public int ProductID
        {
            get { return productID; }
            set
            {
                productID = value;
                LastChangedValue = enValue.ProductID;
                NotifyParameterChange();
            }
        }

        public int BCDDevice
        {
            get { return bcdDevice; }
            set
            {
                bcdDevice = value;
                LastChangedValue = enValue.BCDDevice;
                NotifyParameterChange();
            }
        }

        public string DeviceName
        {
            get { return deviceName; }
            set
            {
                deviceName = value;
                LastChangedValue = enValue.DeviceName;
                NotifyParameterChange();
            }
        }

        public string SerialNumber
        {
            get { return serialNumber; }
            set
            {
                serialNumber = value;
                LastChangedValue = enValue.SerialNumber;
                NotifyParameterChange();
            }
        }

        public string HardwareVersion
        {
            get { return hwVersion; }
            set
            {
                hwVersion = value;
                LastChangedValue = enValue.HardwareVersion;
                NotifyParameterChange();
            }
        }

        public string FirmwareVersion
        {
            get { return fwVersion; }
            set
            {
                fwVersion = value;
                LastChangedValue = enValue.FirmwareVersion;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Plain auto-property: unlike the device values it sets no LastChangedValue and calls no
        /// NotifyParameterChange.
        /// </summary>
        public bool Stimulate { get; set; }

        public enStgMode StgMode
        {
            get { return stgMode; }
            set
            {
                stgMode = value;
                LastChangedValue = enValue.StgMode;
                NotifyParameterChange();
            }
        }

        public enBlankingMode BlankingMode
        {
            get { return blankingMode; }
            set
            {
                blankingMode = value;
                LastChangedValue = enValue.BlankingMode;
                NotifyParameterChange();
            }
        }

        public long CurrentRange
        {
            get { return currentRange; }
            set
            {
                currentRange = value;
                LastChangedValue = enValue.CurrentRange;
                NotifyParameterChange();
            }
        }

        public int CurrentResolution
        {
            get { return currentResolution; }
            set
            {
                currentResolution = value;
                LastChangedValue = enValue.CurrentResolution;
                NotifyParameterChange();
            }
        }

        public long VoltageRange
        {
            get { return voltageRange; }
            set
            {
                voltageRange = value;
                LastChangedValue = enValue.VoltageRange;
                NotifyParameterChange();
            }
        }

        public int VoltageResolution
        {
            get { return voltageResolution; }
            set
            {
                voltageResolution = value;
                LastChangedValue = enValue.VoltageResolution;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Also silent on change; Reset and DeepCopy set it, but Read and Write do not touch it, so
        /// it is not kept in the settings XML.
        /// </summary>
        public int MemorySizePerChannel { get; set; }

        /// <summary>
        /// The getter-only declaration fixes the instance, so Reset, DeepCopy and Read clear and
        /// refill it in place rather than replacing it. Keys are stimulus IDs.
        /// </summary>
        public Dictionary<int, bool> StimulateCompleteRecording { get; } = new Dictionary<int, bool>();



        public PropertyStimulate2100()
        {
            Reset();
        }



        /// <summary>
        /// Restores defaults through the notifying setters, so each assignment updates
        /// LastChangedValue and calls NotifyParameterChange; afterwards LastChangedValue is
        /// VoltageResolution, the last notifying setter run. Integer IDs use -1 and strings "N/A"
        /// to mark an unknown device identity.
        /// </summary>
        public override void Reset()
        {
            VendorID = -1;
            ProductID = -1;
            BCDDevice = -1;
            DeviceName = notApplicable;
            SerialNumber = notApplicable;
            HardwareVersion = notApplicable;
            FirmwareVersion = notApplicable;

            Stimulate = false;
            StimulateCompleteRecording.Clear();

            StgMode = enStgMode.Voltage;
            BlankingMode = enBlankingMode.All;
            CurrentRange = 1500000;
            CurrentResolution = 50;
            VoltageRange = 12000000;
            VoltageResolution = 571;

            MemorySizePerChannel = 33554432;
        }

        /// <summary>
        /// Copies every value from property, including the base Version and the stimulus map
        /// entries. Notify is off while the setters run; then LastChangedValue becomes All and one
        /// NotifyParameterChange call is made with Notify equal to the notify argument, after which
        /// the flag in force on entry is put back.
        /// </summary>
        public override void DeepCopy(PropertyStimulate2100 property, bool notify)
        {
            bool oldNotifyState = Notify;
            Notify = false;

            BCDDevice = property.BCDDevice;
            DeviceName = property.DeviceName;
            FirmwareVersion = property.FirmwareVersion;
            HardwareVersion = property.HardwareVersion;
            ProductID = property.ProductID;
            SerialNumber = property.SerialNumber;
            StgMode = property.StgMode;
            VendorID = property.VendorID;
            Version = property.Version;

            Stimulate = property.Stimulate;
            // Entries are copied one by one so the two objects do not share a dictionary; int keys
            // and bool values copy by value.
            StimulateCompleteRecording.Clear();
            foreach (var item in property.StimulateCompleteRecording)
            {
                StimulateCompleteRecording.Add(item.Key, item.Value);
            }
            StgMode = property.StgMode;
            BlankingMode = property.BlankingMode;
            CurrentRange = property.CurrentRange;
            CurrentResolution = property.CurrentResolution;
            VoltageRange = property.VoltageRange;
            VoltageResolution = property.VoltageResolution;
            MemorySizePerChannel = property.MemorySizePerChannel;

            LastChangedValue = enValue.All;
            Notify = notify;
            NotifyParameterChange();

            Notify = oldNotifyState;
        }

        /// <summary>
        /// The new object's constructor runs Reset first; passing notify false makes the single
        /// final NotifyParameterChange call run with Notify false.
        /// </summary>
        public override PropertyStimulate2100 DeepCopy()
        {
            PropertyStimulate2100 copy = new PropertyStimulate2100();
            copy.DeepCopy(this, false);
            return copy;
        }

        /// <summary>
        /// Expects the reader just before the stimulate element. Values are assigned through
        /// setters with Notify off, and the finally block restores the previous Notify value even
        /// when parsing throws. Elements absent from the file leave the current value as it was,
        /// since nothing is reset first.
        /// </summary>
        public void Read(XmlReader reader)
        {
            bool oldNotifyState = Notify;
            Notify = false;
            try
            {

            // Read advances one node and IsStartElement moves past whitespace or comments to
            // content, leaving the reader on the element whose name is checked.
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name || namePreV3 == reader.Name)
            {
                // A missing Version attribute makes int.Parse throw, so a recognised element must
                // carry it. Any other element name aborts the read below.
                Version = int.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new FieldAccessException("Cannot read stimulate info from settings file.");
            }
            // Older files start from an empty stimulus map, so entries held before the read do not
            // survive into the loaded state.
            if (Version < writeVersion)
                StimulateCompleteRecording.Clear();

            // Walks all descendants in document order, so values nested inside the Settings
            // wrapper written by Write are reached without special handling; the loop stops at the
            // end tag of either name or at the end of input.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && (reader.Name == name || reader.Name == namePreV3))
                    break;

                // Empty elements such as <DeviceName/> are skipped, leaving that value unchanged;
                // text and end-tag nodes are skipped here too.
                if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement)
                    continue;

                if ("DeviceName" == reader.Name)
                {
                    DeviceName = reader.ReadString();
                }
                else if ("VendorID" == reader.Name)
                {
                    // Convert.ToInt32 with base 16 accepts the "0x" prefix Write adds and reads
                    // eight-digit values as two's complement, so -1 written as 0xFFFFFFFF comes
                    // back as -1.
                    VendorID = Convert.ToInt32(reader.ReadString(), 16);
                }
                else if ("ProductID" == reader.Name)
                {
                    ProductID = Convert.ToInt32(reader.ReadString(), 16);
                }
                else if ("BCDDevice" == reader.Name)
                {
                    BCDDevice = Convert.ToInt32(reader.ReadString(), 16);
                }
                else if ("SerialNumber" == reader.Name)
                {
                    SerialNumber = reader.ReadString();
                }
                else if ("HardwareVersion" == reader.Name)
                {
                    HardwareVersion = reader.ReadString();
                }
                else if ("FirmwareVersion" == reader.Name)
                {
                    FirmwareVersion = reader.ReadString();
                }
                else if ("Stimulate" == reader.Name)
                {
                    Stimulate = bool.Parse(reader.ReadString());
                }
                else if ("StimulateCompleteRecording" == reader.Name)
                {
                    StimulateCompleteRecording.Clear();
                    // A missing or non-numeric Count leaves the map empty. Each of the count steps
                    // advances to the next content node, and an entry is added only when it is a
                    // Stimulus element whose ID and boolean text both parse; otherwise that step
                    // adds nothing.
                    if (int.TryParse(reader.GetAttribute("Count"), out int count))
                    {
                        for (int i = 0; i < count; ++i)
                        {
                            reader.Read();
                            reader.IsStartElement();
                            if (reader.Name == "Stimulus" && int.TryParse(reader.GetAttribute("ID"), out int stimulusId) &&
                                bool.TryParse(reader.ReadString(), out bool value))
                            {
                                // Dictionary.Add throws if the same ID appears twice in the file.
                                StimulateCompleteRecording.Add(stimulusId, value);
                            }
                        }
                    }
                }
                else if ("STGMode" == reader.Name)
                {
                    // Enum.Parse needs the exact member text that Write produces, Voltage or
                    // Current, and throws on any other text.
                    StgMode = (enStgMode)Enum.Parse(typeof(enStgMode), reader.ReadString());
                }
                else if ("BlankingMode" == reader.Name)
                {
                    BlankingMode = (enBlankingMode)Enum.Parse(typeof(enBlankingMode), reader.ReadString());
                }
                else if ("CurrentRange" == reader.Name && Version > 1)
                {
                    // Range and resolution elements are only honoured from Version 2 on; for
                    // Version 1 data the values held before Read remain. XmlConvert parses
                    // independently of culture.
                    CurrentRange = XmlConvert.ToInt64(reader.ReadString());
                }
                else if ("CurrentResolution" == reader.Name && Version > 1)
                {
                    CurrentResolution = XmlConvert.ToInt32(reader.ReadString());
                }
                else if ("VoltageRange" == reader.Name && Version > 1)
                {
                    VoltageRange = XmlConvert.ToInt64(reader.ReadString());
                }
                else if ("VoltageResolution" == reader.Name && Version > 1)
                {
                    VoltageResolution = XmlConvert.ToInt32(reader.ReadString());
                }
            }

            }
            finally
            {
                Notify = oldNotifyState;
            }
        }

        /// <summary>
        /// Writes the current format under name with Version writeVersion. Device identity and the
        /// stimulus map sit directly under the root, while mode and range values go in a Settings
        /// child, which Read reaches through its descendant walk.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            {
                writer.WriteElementString("DeviceName", DeviceName);
                // Hex without padding: 255 is written 0xFF, and the unknown value -1 is written
                // 0xFFFFFFFF.
                writer.WriteElementString("VendorID", "0x" + VendorID.ToString("X"));
                writer.WriteElementString("ProductID", "0x" + ProductID.ToString("X"));
                writer.WriteElementString("BCDDevice", "0x" + BCDDevice.ToString("X"));
                writer.WriteElementString("SerialNumber", SerialNumber);
                writer.WriteElementString("HardwareVersion", HardwareVersion);
                writer.WriteElementString("FirmwareVersion", FirmwareVersion);

                // bool.ToString gives True or False, which bool.Parse in Read accepts.
                writer.WriteElementString("Stimulate", Stimulate.ToString());
                writer.WriteStartElement("StimulateCompleteRecording");
                // Count tells Read how many Stimulus children to step through.
                writer.WriteAttributeString("Count", StimulateCompleteRecording.Count.ToString());
                foreach (var stimulus in StimulateCompleteRecording)
                {
                    writer.WriteStartElement("Stimulus");
                    writer.WriteAttributeString("ID", stimulus.Key.ToString());
                    writer.WriteString(stimulus.Value.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Settings");
                {
                    // Enum member names are written so Enum.Parse in Read can map them back.
                    writer.WriteElementString("STGMode", StgMode.ToString());
                    writer.WriteElementString("BlankingMode", BlankingMode.ToString());

                    writer.WriteElementString("CurrentRange", CurrentRange.ToString());
                    writer.WriteElementString("CurrentResolution", CurrentResolution.ToString());
                    writer.WriteElementString("VoltageRange", VoltageRange.ToString());
                    writer.WriteElementString("VoltageResolution", VoltageResolution.ToString());
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
