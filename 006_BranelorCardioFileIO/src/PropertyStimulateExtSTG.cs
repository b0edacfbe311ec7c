/*
 * Holds the settings for an external stimulus generator: hardware identifiers (vendor, product,
 * BCD device, name, serial number) and pulse parameters (channel, voltage or current mode, two
 * pulse phases, interval, sync output). Most setters record the changed value in LastChangedValue
 * and call NotifyParameterChange. The paired string properties ending in AS convert to and from
 * text through Branelor.Tools.Convert and feed those same setters. Reset sets defaults through the
 * string properties, and DeepCopy copies every value with Notify off until a single
 * NotifyParameterChange. Write and Read save and load a Stimulate XML element with one child per
 * value, and Read treats a file without a Version attribute as version 1.
 */
using System;
using System.Xml;

namespace Branelor.CardioFileIO
{
    /// <summary>
    /// PropertyStimulateExtSTG
    /// </summary>
    public class PropertyStimulateExtSTG : Property<PropertyStimulateExtSTG>
    {
        /// <summary>
        /// 
        /// </summary>
        public enum enValue
        {
            /// <summary>
            /// 
            /// </summary>
            All,

            /// <summary>
            /// 
            /// </summary>
            VendorID,

            /// <summary>
            /// 
            /// </summary>
            ProductID,

            /// <summary>
            /// 
            /// </summary>
            BCDDevice,

            /// <summary>
            /// 
            /// </summary>
            DeviceName,

            /// <summary>
            /// 
            /// </summary>
            SerialNumber,

            /// <summary>
            /// 
            /// </summary>
            CurrentChannel,

            /// <summary>
            /// 
            /// </summary>
            SyncOut,

            /// <summary>
            /// 
            /// </summary>
            StgMode,

            /// <summary>
            /// 
            /// </summary>
            SymmetricPulse,

            /// <summary>
            /// 
            /// </summary>
            FirstPhaseAmplitude,

            /// <summary>
            /// 
            /// </summary>
            FirstPhaseDuration,

            /// <summary>
            /// 
            /// </summary>
            SecondPhaseAmplitude,

            /// <summary>
            /// 
            /// </summary>
            SecondPhaseDuration,

            /// <summary>
            /// 
            /// </summary>
            InterPulseInterval,

            /// <summary>
            /// 
            /// </summary>
            SyncOutExtension,
        }

        /// <summary>
        /// Written as the Version attribute; Read treats a missing attribute as 1 and, below 2,
        /// clears StimulateCompleteRecording. The name serves both as the container element and as
        /// the child element for the Stimulate flag.
        /// </summary>
        const int writeVersion = 2;
        const string name = "Stimulate";

        /// <summary>
        /// 
        /// </summary>
        public enValue LastChangedValue { get; private set; }

        /////////////////////////////////////////////////////////////////////////////////////
        //
        #region Stimulation unit hardware IDs

        int vendorID;
        /// <summary>
        /// 
        /// </summary>
        public int VendorID
        {
            get => vendorID;
            set
            {
                // Every notifying setter in this class follows this order: store, record which
                // value changed, then notify, so LastChangedValue already names this value when
                // NotifyParameterChange runs.
                vendorID = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.VendorID;
                NotifyParameterChange();
            }
        }

        int productID;
        /// <summary>
        /// 
        /// </summary>
        public int ProductID
        {
            get => productID;
            set
            {
                productID = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.ProductID;
                NotifyParameterChange();
            }
        }

        int bcdDevice;
        /// <summary>
        /// 
        /// </summary>
        public int BCDDevice
        {
            get => bcdDevice;
            set
            {
                bcdDevice = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.BCDDevice;
                NotifyParameterChange();
            }
        }

        string deviceName;
        /// <summary>
        /// 
        /// </summary>
        public string DeviceName
        {
            get => deviceName;
            set
            {
                deviceName = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.DeviceName;
                NotifyParameterChange();
            }
        }

        string serialNumber;
        /// <summary>
        /// 
        /// </summary>
        public string SerialNumber
        {
            get => serialNumber;
            set
            {
                serialNumber = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.SerialNumber;
                NotifyParameterChange();
            }
        }
        #endregion

        /////////////////////////////////////////////////////////////////////////////////////
        //
        #region Stimulation STG settings

        int currentChannel;
        /// <summary>
        /// 
        /// </summary>
        public int CurrentChannel
        {
            get => currentChannel;
            set
            {
                currentChannel = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.CurrentChannel;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Unlike the other values, the Stimulate and StimulateCompleteRecording setters neither
        /// update LastChangedValue nor call NotifyParameterChange.
        /// </summary>
        private bool stimulate;
        /// <summary>
        /// 
        /// </summary>
        public bool Stimulate
        {
            get => stimulate;
            set => stimulate = value;
        }
        /// <summary>
        /// 
        /// </summary>
        public string StimulateAS
        {
            get => Stimulate.ToString();
            // bool.Parse ignores case and surrounding whitespace; text other than true or false
            // throws FormatException.
            set => Stimulate = bool.Parse(value);
        }

        /// <summary>
        /// Null means the value is not known: Reset sets null, Write stores it as "n/a", and Read
        /// maps non-boolean text, or a file version below 2, back to null.
        /// </summary>
        bool? stimulateCompleteRecording;
        /// <summary>
        /// 
        /// </summary>
        public bool? StimulateCompleteRecording
        {
            get => stimulateCompleteRecording;
            set => stimulateCompleteRecording = value;
        }

        bool syncOut;
        /// <summary>
        /// 
        /// </summary>
        public bool SyncOut
        {
            get => syncOut;
            set
            {
                syncOut = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.SyncOut;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public string SyncOutAS
        {
            get => SyncOut.ToString();
            set => SyncOut = bool.Parse(value);
        }

        /// <summary>
        /// 
        /// </summary>
        public enum enSTGMode
        {
            /// <summary>
            /// 
            /// </summary>
            Voltage,

            /// <summary>
            /// 
            /// </summary>
            Current
        }

        /// <summary>
        /// Reset starts in Voltage mode; Write stores the member name through StgModeAS under the
        /// STGMode element.
        /// </summary>
        enSTGMode stgMode;
        /// <summary>
        /// 
        /// </summary>
        public enSTGMode StgMode
        {
            get => stgMode;
            set
            {
                stgMode = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.StgMode;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public string StgModeAS
        {
            get => StgMode.ToString();
            // Enum.Parse is case-sensitive here and also accepts an integer string; a name that is
            // neither Voltage nor Current throws ArgumentException.
            set => StgMode = (enSTGMode)Enum.Parse(typeof(enSTGMode), value);
        }

        bool symmetricPulse;
        /// <summary>
        /// 
        /// </summary>
        public bool SymmetricPulse
        {
            get => symmetricPulse;
            set
            {
                symmetricPulse = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.SymmetricPulse;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public string SymmetricPulseAS
        {
            get => SymmetricPulse.ToString();
            set => SymmetricPulse = bool.Parse(value);
        }

        long firstPhaseAmplitude;
        /// <summary>
        /// 
        /// </summary>
        public long FirstPhaseAmplitude
        {
            get => firstPhaseAmplitude;
            set
            {
                firstPhaseAmplitude = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.FirstPhaseAmplitude;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public string FirstPhaseAmplitudeAS
        {
            // The same Branelor.Tools.Convert.Voltage overload pair, with the same second
            // argument, runs in both directions, so text written by Write reads back through the
            // matching call.
            get => Branelor.Tools.Convert.Voltage(FirstPhaseAmplitude, -9);
            set => FirstPhaseAmplitude = Branelor.Tools.Convert.Voltage(value, -9);
        }

        long firstPhaseDuration;
        /// <summary>
        /// 
        /// </summary>
        public long FirstPhaseDuration
        {
            get => firstPhaseDuration;
            set
            {
                firstPhaseDuration = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.FirstPhaseDuration;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public string FirstPhaseDurationAS
        {
            // Durations, the interval and the sync extension all pass through Convert.Time in both
            // directions in the same way.
            get => Branelor.Tools.Convert.Time(FirstPhaseDuration);
            set => FirstPhaseDuration = Branelor.Tools.Convert.Time(value);
        }

        long secondPhaseAmplitude;
        /// <summary>
        /// 
        /// </summary>
        public long SecondPhaseAmplitude
        {
            get => secondPhaseAmplitude;
            set
            {
                secondPhaseAmplitude = value;
                LastChangedValue = enValue.SecondPhaseAmplitude;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public string SecondPhaseAmplitudeAS
        {
            get => Branelor.Tools.Convert.Voltage(SecondPhaseAmplitude, -9);
            set => SecondPhaseAmplitude = Branelor.Tools.Convert.Voltage(value, -9);
        }

        long secondPhaseDuration;
        /// <summary>
        /// 
        /// </summary>
        public long SecondPhaseDuration
        {
            get => secondPhaseDuration;
            set
            {
                secondPhaseDuration = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.SecondPhaseDuration;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public string SecondPhaseDurationAS
        {
            get => Branelor.Tools.Convert.Time(SecondPhaseDuration);
            set => SecondPhaseDuration = Branelor.Tools.Convert.Time(value);
        }

        long interPulseInterval;
        /// <summary>
        /// 
        /// </summary>
        public long InterPulseInterval
        {
            get => interPulseInterval;
            set
            {
                interPulseInterval = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.InterPulseInterval;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public string InterPulseIntervalAS
        {
            get => Branelor.Tools.Convert.Time(InterPulseInterval);
            set => InterPulseInterval = Branelor.Tools.Convert.Time(value);
        }

        long syncOutExtension;
        /// <summary>
        /// 
        /// </summary>
        public long SyncOutExtension
        {
            get => syncOutExtension;
            set
            {
                syncOutExtension = value;
                LastChangedValue = PropertyStimulateExtSTG.enValue.SyncOutExtension;
                NotifyParameterChange();
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public string SyncOutExtensionAS
        {
            get => Branelor.Tools.Convert.Time(SyncOutExtension);
            set => SyncOutExtension = Branelor.Tools.Convert.Time(value);
        }
        #endregion

        /// <summary>
        /// 
        /// </summary>
        public PropertyStimulateExtSTG()
        {
            // Reset runs through the public setters, so construction already calls
            // NotifyParameterChange once for each notifying value.
            Reset();
        }

        /// <summary>
        /// Resets the property to its default values.
        /// </summary>
        public override void Reset()
        {
            // The identifiers start at -1; Write stores -1 as "0xFFFFFFFF", which Convert.ToInt32
            // with base 16 reads back as -1.
            VendorID = -1;
            ProductID = -1;
            BCDDevice = -1;
            DeviceName = "";
            SerialNumber = "";

            CurrentChannel = 1;

            Stimulate = false;
            StimulateCompleteRecording = null;
            StgMode = enSTGMode.Voltage;
            SymmetricPulse = true;
            // Defaults are given as text with units and converted by the AS setters; because each
            // of these setters notifies, LastChangedValue is SyncOutExtension once Reset finishes.
            FirstPhaseAmplitudeAS = "1000 mV";
            FirstPhaseDurationAS = "500 µs";
            SecondPhaseAmplitudeAS = "-1000 mV";
            SecondPhaseDurationAS = "500 µs";
            InterPulseIntervalAS = "999 ms";
            SyncOut = true;
            SyncOutExtensionAS = "300 µs";
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="property"></param>
        /// <param name="notify"></param>
        public override void DeepCopy(PropertyStimulateExtSTG property, bool notify)
        {
            // Notify is cleared while values are copied, then set to the caller's notify for one
            // NotifyParameterChange tagged All, and finally restored to its earlier value.
            bool oldNotify = Notify;
            Notify = false;

            BCDDevice = property.BCDDevice;
            CurrentChannel = property.CurrentChannel;
            // string.Copy throws ArgumentNullException on null, so the source's DeviceName and
            // SerialNumber must not be null; Reset starts them as empty strings.
            DeviceName = string.Copy(property.DeviceName);
            FirstPhaseAmplitude = property.FirstPhaseAmplitude;
            FirstPhaseDuration = property.FirstPhaseDuration;
            InterPulseInterval = property.InterPulseInterval;
            ProductID = property.ProductID;
            SecondPhaseAmplitude = property.SecondPhaseAmplitude;
            SecondPhaseDuration = property.SecondPhaseDuration;
            SerialNumber = string.Copy(property.SerialNumber);
            StgMode = property.StgMode;
            Stimulate = property.Stimulate;
            StimulateCompleteRecording = property.StimulateCompleteRecording;
            SymmetricPulse = property.SymmetricPulse;
            SyncOut = property.SyncOut;
            SyncOutExtension = property.SyncOutExtension;
            VendorID = property.VendorID;
            // Version is copied as well, so the copy carries the version the source was read with.
            Version = property.Version;
            LastChangedValue = PropertyStimulateExtSTG.enValue.All;

            Notify = notify;
            NotifyParameterChange();
            Notify = oldNotify;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override PropertyStimulateExtSTG DeepCopy()
        {
            PropertyStimulateExtSTG copy = new PropertyStimulateExtSTG();

            // The fresh instance already has Reset defaults; every value is then overwritten, with
            // notify false for the final NotifyParameterChange.
            copy.DeepCopy(this, false);

            return copy;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        public void Write(XmlWriter writer)
        {
            // One Stimulate element with the Version attribute and a child per value; Read matches
            // children by name, so it does not depend on this order.
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("DeviceName", DeviceName);
            // "X" formats the int's two's-complement bits in hex, e.g. 4660 becomes "0x1234" and
            // -1 becomes "0xFFFFFFFF"; Read parses both back with base 16.
            writer.WriteElementString("VendorID", "0x" + VendorID.ToString("X"));
            writer.WriteElementString("ProductID", "0x" + ProductID.ToString("X"));
            writer.WriteElementString("BCDDevice", "0x" + BCDDevice.ToString("X"));
            writer.WriteElementString("SerialNumber", SerialNumber);

            // The flag reuses the container name, giving a Stimulate child inside the Stimulate
            // element; Read handles that child's start tag as the flag and ends only at a
            // Stimulate end tag it reaches by its own Read call.
            writer.WriteElementString(name, StimulateAS);

            if (StimulateCompleteRecording.HasValue)
                writer.WriteElementString("StimulateCompleteRecording", StimulateCompleteRecording.ToString());
            else
                writer.WriteElementString("StimulateCompleteRecording", "n/a");

            writer.WriteElementString("CurrentChannel", CurrentChannel.ToString());

            writer.WriteElementString("STGMode", StgModeAS);
            writer.WriteElementString("SymmetricPulse", SymmetricPulseAS);
            writer.WriteElementString("FirstPhaseAmplitude", FirstPhaseAmplitudeAS);
            writer.WriteElementString("FirstPhaseDuration", FirstPhaseDurationAS);
            writer.WriteElementString("SecondPhaseAmplitude", SecondPhaseAmplitudeAS);
            writer.WriteElementString("SecondPhaseDuration", SecondPhaseDurationAS);
            writer.WriteElementString("InterPulseInterval", InterPulseIntervalAS);
            writer.WriteElementString("SyncOut", SyncOutAS);
            writer.WriteElementString("SyncOutExtension", SyncOutExtensionAS);

            writer.WriteEndElement();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="reader"></param>
        public void Read(XmlReader reader)
        {
            // Notify stays off while values are assigned through the setters and is set to true at
            // the end, whatever it was before the call.
            Notify = false;
            // The reader must be on the node before the Stimulate element: one Read plus
            // IsStartElement lands on it, and any other element name throws.
            reader.Read();
            reader.IsStartElement();

            if (name == reader.Name)
            {
                var attrVersion = reader.GetAttribute("Version");

                if (attrVersion == null)
                    Version = 1;
                else
                    Version = int.Parse(attrVersion);
            }
            else
            {
                throw new System.FieldAccessException("Cannot read stimulate info from settings file.");
            }

            // Files older than version 2 start this value as null; if such a file still contains
            // the element, the loop below sets it.
            if (Version < 2)
            {
                StimulateCompleteRecording = null;
            }

            // The first Read steps into the content. The loop stops at the outer Stimulate end
            // tag, because ReadString on the inner Stimulate child leaves the reader on that
            // child's end tag and the next Read moves past it unchecked.
            while (reader.Read())
            {
                if (XmlNodeType.EndElement == reader.NodeType &&
                    reader.Name == name)
                {
                    break;
                }
                else if (XmlNodeType.Element == reader.NodeType && false == reader.IsEmptyElement)
                {
                    // Empty elements are skipped, so a value written with no text, such as a blank
                    // DeviceName, keeps its current value.
                    if ("DeviceName" == reader.Name)
                        DeviceName = reader.ReadString();
                    else if ("VendorID" == reader.Name)
                        VendorID = Convert.ToInt32(reader.ReadString(), 16);
                    else if ("ProductID" == reader.Name)
                        ProductID = Convert.ToInt32(reader.ReadString(), 16);
                    else if ("BCDDevice" == reader.Name)
                        BCDDevice = Convert.ToInt32(reader.ReadString(), 16);
                    else if ("SerialNumber" == reader.Name)
                        SerialNumber = reader.ReadString();
                    else if (reader.Name == name)
                        StimulateAS = reader.ReadString();
                    else if ("StimulateCompleteRecording" == reader.Name)
                    {
                        // Any text other than true or false (in any case), including "n/a", gives
                        // null instead of an error.
                        if (bool.TryParse(reader.ReadString(), out bool val))
                            StimulateCompleteRecording = val;
                        else
                            StimulateCompleteRecording = null;
                    }
                    else if ("CurrentChannel" == reader.Name)
                        CurrentChannel = int.Parse(reader.ReadString());
                    else if ("STGMode" == reader.Name)
                        StgModeAS = reader.ReadString();

                    else if ("SymmetricPulse" == reader.Name)
                        SymmetricPulseAS = reader.ReadString();

                    else if ("FirstPhaseAmplitude" == reader.Name)
                        FirstPhaseAmplitudeAS = reader.ReadString();
                    else if ("FirstPhaseDuration" == reader.Name)
                        FirstPhaseDurationAS = reader.ReadString();

                    else if ("SecondPhaseAmplitude" == reader.Name)
                        SecondPhaseAmplitudeAS = reader.ReadString();
                    else if ("SecondPhaseDuration" == reader.Name)
                        SecondPhaseDurationAS = reader.ReadString();

                    else if ("InterPulseInterval" == reader.Name)
                        InterPulseIntervalAS = reader.ReadString();

                    else if ("SyncOut" == reader.Name)
                        SyncOutAS = reader.ReadString();
                    else if ("SyncOutExtension" == reader.Name)
                        SyncOutExtensionAS = reader.ReadString();
                }
            }

            Notify = true;
        }
    };
}
