using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Branelor.DataStream;
using Branelor.Tools;

namespace Branelor.CardioFileIO
{
    /// <summary>
    /// Preperty to store the source of its data.
    /// This contains information about the device, which is the data source.
    /// It controlls the convertion of original data into values or milivolts,
    /// sets sampling frequency and range.
    /// </summary>
    public class PropertyDataSource : Property<PropertyDataSource>
    {
        /// <summary>
        /// New file version since 3.1 (13 -> 14)
        ///   Name-value pair of Gain.
        ///   Default notch filter.
        /// </summary>
        private const int writeVersion = 14;

        private const string name = "DataSource";

        /// <summary> The device can be connected to the host PC directly via USB, 
        /// or indirectly through an BRANELOR Server PCIe card. 
        /// This property identifies the device bus to which the device is connected. </summary>
        private enDeviceBus deviceBus;
        public enDeviceBus DeviceBus
        {
            get => deviceBus;
            set { deviceBus = value; LastChangedValue = enValue.DataSource; NotifyParameterChange(); }
        }

        /// <summary> Identication of the Data Acquisition System </summary>
        public enDataAcquisitionSystem DataAcquisitionSystem
        {
            get
            {
                // idendification MEA 1060 device
                //    Vendor 4328, device ID =33000 ==> MC_Card.
                if (VendorID == 4328 && ProductID == (int)enDataAcquisitionSystem.MC_Card)
                    return enDataAcquisitionSystem.MC_Card;

                // iden MEA2100, MEA2100-Lite, HS32, HS64, ME128, ME256, ME2100, 
                //    Vendor 7718, PID 1-999
                if (VendorID == 7718 && Enum.IsDefined(typeof(enDataAcquisitionSystem), ProductID))
                    return (enDataAcquisitionSystem)ProductID;

                // unknown
                return enDataAcquisitionSystem.UndefinedOrNotSupported;
            }
        }

        #region vendor - product - bcd

        /// <summary> Vendor Type ID of an USB device </summary>
        private int vendorID;
        public int VendorID
        {
            get => vendorID;
            set { vendorID = value; LastChangedValue = enValue.VendorID; NotifyParameterChange(); }
        }
        /// <summary> ProductID ID of an USB device </summary>
        private int productID;
        public int ProductID
        {
            get => productID;
            set { productID = value; LastChangedValue = enValue.ProductID; NotifyParameterChange(); }
        }
        /// <summary> BCD Device of an USB device </summary>
        private int bcdDevice;
        public int BCDDevice
        {
            get => bcdDevice;
            set { bcdDevice = value; LastChangedValue = enValue.BCDDevice; NotifyParameterChange(); }
        }

        #endregion - vendor - product - bcd

        /// <summary> Device Name from vendor and product ID </summary>
        private string deviceName;
        public string DeviceName
        {
            get => deviceName;
            set { deviceName = value; LastChangedValue = enValue.DeviceName; NotifyParameterChange(); }
        }

        /// <summary> The board's serial number. </summary>
        private string serialNumber = null;
        public string SerialNumber
        {
            get => serialNumber;
            set { serialNumber = value; LastChangedValue = enValue.SerialNumber; NotifyParameterChange(); }
        }

        /// <summary> Number of hardware channels </summary>
        private int hwChannels;
        public int HWChannels
        {
            get => hwChannels;
            set { hwChannels = value; LastChangedValue = enValue.HWChannels; NotifyParameterChange(); }
        }

        private readonly Dictionary<int, (int ChannelID, bool Available, bool Enabled)> auxAnalogChannelsEnabled;
        /// <summary> Auxiliary analog channels information (aux analog channel id, availability and enabled). </summary>
        public IReadOnlyDictionary<int, (int ChannelID, bool Available, bool Enabled)> AuxAnalogChannelsEnabled => auxAnalogChannelsEnabled;

        /// <summary>
        /// Gets the channel IDs of aux analog channel.
        /// <para>A channel ID consists of: offset device channel count + aux analog channel ID.</para>
        /// </summary>
        public int[] AuxAnalogChannelIDs
        {
            get
            {
                List<int> ids = new List<int>();
                foreach (var channel in AuxAnalogChannelsEnabled.Values)
                {
                    // Aux IDs are moved past the device channels by a fixed offset, so they never
                    // clash with electrode channel IDs.
                    ids.Add(Define.AuxAnalogChannelOffset + channel.ChannelID);
                }

                return ids.ToArray();
            }
        }

        /// <summary>
        /// Digital Channel Enabled
        /// </summary>
        private bool digitalChannelEnabled;

        /// <summary>
        /// Gets or sets a value that indicates whether the digital channel is enabled.
        /// </summary>
        public bool DigitalChannelEnabled
        {
            get => digitalChannelEnabled;
            set { digitalChannelEnabled = value; LastChangedValue = enValue.DigitalChannelEnabled; NotifyParameterChange(); }
        }

        enMe2100Hs32ReferenceElectrodeSwitch me2100Hs32ReferenceElectrodeSwitch;

        /// <summary>
        /// Gets or sets ME2100-MEAMini or HS32 Reference Electrodes Switch.
        /// </summary>
        public enMe2100Hs32ReferenceElectrodeSwitch Me2100Hs32ReferenceElectrodeSwitch
        {
            get => me2100Hs32ReferenceElectrodeSwitch;
            set { me2100Hs32ReferenceElectrodeSwitch = value; LastChangedValue = enValue.Me2100ReferenceElectrodeSwitch; NotifyParameterChange(); }
        }

        /// <summary>
        /// Connected MEA connector
        /// </summary>
        private List<enMEAConnector> meaConnectors;

        /// <summary>
        /// Get MEA Connectors
        /// </summary>
        public IReadOnlyList<enMEAConnector> MEAConnectors => meaConnectors;

        /// <summary>
        /// Data comes in channel rounting or electrode routing.
        /// </summary>
        private enChannelRouting channelRouting;
        public enChannelRouting ChannelRouting
        {
            get => channelRouting;
            set { channelRouting = value; LastChangedValue = enValue.ChannelRouting; NotifyParameterChange(); }
        }

        /// <summary>
        /// Channel Rounting solution that was used in the channel mea run (only when ChannelRouting is on PC instead in data base).
        /// </summary>
        private string channelRoutingPath;
        public string ChannelRoutingPath
        {
            get => channelRoutingPath;
            set { channelRoutingPath = value; LastChangedValue = enValue.ChannelRoutingPath; NotifyParameterChange(); }
        }

        private string firmwareInfo;

        /// <summary>
        /// Firmware Revision
        /// </summary>
        public string FirmwareInfo
        {
            get => firmwareInfo;
            set { firmwareInfo = value; LastChangedValue = enValue.FirmwareInfo; NotifyParameterChange(); }
        }

        private string hardwareInfo;

        /// <summary>
        /// Hardware Revision
        /// </summary>
        public string HardwareInfo
        {
            get => hardwareInfo;
            set { hardwareInfo = value; LastChangedValue = enValue.HardwareInfo; NotifyParameterChange(); }
        }

        private string usbInfo;

        /// <summary>
        /// USB version
        /// </summary>
        public string UsbInfo
        {
            get => usbInfo;
            set { usbInfo = value; LastChangedValue = enValue.UsbInfo; NotifyParameterChange(); }
        }

        /// <summary>
        /// Format RAW data samples (Integer 32Bit/float 32Bit/unknown)
        /// </summary>
        private enRawDataType rawDataType;
        public enRawDataType RawDataType
        {
            get => rawDataType;
            set { rawDataType = value; LastChangedValue = enValue.RawDataType; NotifyParameterChange(); }
        }

        /// <summary>
        /// Gets conversion factor of each channels (fix-point value for ADC digital value to micro Voltage).
        /// </summary>
        private long conversionFactor;
        public long ConversionFactor
        {
            get => conversionFactor;
            private set { conversionFactor = value; LastChangedValue = enValue.ConversionFactor; NotifyParameterChange(); }
        }

        /// <summary>
        /// Gets conversion factor of each channels (fix-point value for ADC digital value to micro Voltage).
        /// </summary>
        private long analogConversionFactor;
        public long AnalogConversionFactor
        {
            get => analogConversionFactor;
            private set { analogConversionFactor = value; LastChangedValue = enValue.AnalogConversionFactor; NotifyParameterChange(); }
        }

        /// <summary>
        /// Zero offset count.
        /// Always zero for 32 bit floating point raw data.
        /// </summary>
        private int adZero;
        public int ADZero
        {
            get => adZero;
            private set { adZero = value; LastChangedValue = enValue.ADZero; NotifyParameterChange(); }
        }

        /// <summary>
        /// Number of AD steps (1 << resolution).
        /// </summary>
        private int aDSteps;

        /// <summary>
        /// Resolution of a measurement in bit resolution.
        /// Range of a measurement.
        /// Each ADC value has a value up to (1 << resolution).
        /// </summary>
        private int resolution;
        public int Resolution
        {
            get => resolution;
            set
            {
                resolution = value; LastChangedValue = enValue.Resolution; NotifyParameterChange();
                // Each step doubles the value: resolution 16 gives 65536 steps; 24 gives 16777216,
                // and 32 or more no longer fits the int cast. The steps must be set before
                // SetConversionFactor runs, since the factor divides by them.
                aDSteps = (int)(1L << resolution);
                // The ADZero branch reads RawDataType as it stands now, so RawDataType must be set
                // before Resolution for the zero offset to match the data format.
                if (RawDataType == enRawDataType.Int32)
                {
                    // Int32 raw data puts zero at mid-scale, half the step count: 16 bits give
                    // 32768. Resolution 0 shifts by -1, which C# masks to 63, so the result is not
                    // a half step.
                    ADZero = (int)(1L << (resolution - 1));
                }
                else
                {
                    ADZero = 0;
                }

                SetConversionFactor();
            }
        }

        /// <summary>
        /// Analog input range in nV.
        /// This is a property the user can set up.
        /// <para>
        /// Note: MC Card uses 12 bit resolution.
        /// It has a ± 1000, ± 500, ± 250 or ± 125 mV range.
        /// The 12 AD bits are shifted by 4 left to get the 16 bit MCRack range: ± 16384, ± 8192, ± 4096, ± 2048 µV
        /// </para>
        /// </summary>
        private long range;
        public long Range
        {
            get => range;
            set
            {
                range = value;
                LastChangedValue = enValue.Range;
                NotifyParameterChange();
                SetConversionFactor();
            }
        }
        /// <summary>
        /// Range is in nV, and dividing by 2000000 gives the half-range in mV: 8192000000 / 2000000
        /// = 4096, shown as "± 4096 mV". The division truncates, so a half-range below 1 mV shows
        /// as 0.
        /// </summary>
        public int MCCardRange => (int)(Range / 2000000);
        /// <summary>
        /// Ascii string for get and set AD range in mV.
        /// </summary>
        public string RangeAS { get => "± " + MCCardRange.ToString() + " mV"; set => Range = Branelor.Tools.Convert.Voltage(value, -9); }

        /// <summary>
        /// Analog Range of auxiliary analog channel.
        /// </summary>
        private long analogRange;
        public long AnalogRange
        {
            get => analogRange;
            set
            {
                analogRange = value;
                LastChangedValue = enValue.AnalogRange;
                NotifyParameterChange();
                SetConversionFactor();
            }
        }

        /// <summary> Amplification count of electrode channel </summary>
        private double gain;
        public double Gain
        {
            get => gain;
            set
            {
                gain = value;
                LastChangedValue = enValue.Gain;
                NotifyParameterChange();
                SetConversionFactor();
            }
        }

        /// <summary> Amplification count of auxiliary analog channel </summary>
        private double analogGain;
        public double AnalogGain
        {
            get => analogGain;
            set
            {
                analogGain = value;
                LastChangedValue = enValue.AnalogGain;
                NotifyParameterChange();
                SetConversionFactor();
            }
        }

        /// <summary>
        /// Sample rate in microseconds.
        /// </summary>
        private long tick = 100;
        /// <summary>
        /// Gets or set the elapsed time in µs between two rows of samples.
        /// Modifies also the sample rate.
        /// </summary>
        public long Tick
        {
            get => tick;
            set
            {
                tick = value;

                // Tick and SampleRate are two views of the same field, so both change notices are
                // sent, one after the other.
                LastChangedValue = enValue.Tick;
                NotifyParameterChange();

                LastChangedValue = enValue.SampleRate;
                NotifyParameterChange();

                // The event is raised only while Notify is on. Read and DeepCopy switch it off, so
                // they raise no signal event from here.
                if (Notify)
                    EvtModifySignal?.Invoke(this, new ModifySignalEventArgs(ConversionFactor, Tick, SampleRate));
            }
        }
        /// <summary>
        /// Sample rate in Hz.
        /// </summary>
        public int SampleRate
        {
            // Tick is in µs between rows, so 100 µs gives 1000000 / 100 = 10000 Hz. A Tick of 0
            // throws DivideByZeroException here, and a Tick above 1000000 gives 0 Hz.
            get => (int)(1000000 / Tick);
            set
            {
                // A rate of 0 is ignored, so Tick keeps its old value.
                if (value == 0)
                    return;

                // Integer division truncates, so the rate does not always round-trip: 30000 Hz
                // gives Tick 33, and reading back gives 30303 Hz.
                Tick = 1000000 / value;
            }
        }
        /// <summary>
        /// Ascii string for get and set the SampleRate.
        /// <para>If the value is under 200*1000 the extension is Hz otherwise kHz.</para>
        /// </summary>
        public string SampleRateAS { get => Branelor.Tools.Convert.Frequency(SampleRate); set => SampleRate = Branelor.Tools.Convert.Frequency(value); }

        /// <summary>
        /// Dictionary of data source filter settings.
        /// </summary>
        private Dictionary<string, PropertyDeviceFilter> filterSettings;

        /// <summary>
        /// Gets the filter settings.
        /// </summary>
        public IReadOnlyDictionary<string, PropertyDeviceFilter> FilterSettings => filterSettings;


        public event ModifySignalEventHandler EvtModifySignal;
        public delegate void ModifySignalEventHandler(object sender, ModifySignalEventArgs e);
        public class ModifySignalEventArgs : EventArgs
        {
            public long ConversionFactor { get; }
            public long Tick { get; }
            public int SampleRate { get; }

            public ModifySignalEventArgs(long conversionFactor, long tick, int sampleRate)
            {
                ConversionFactor = conversionFactor;
                Tick = tick;
                SampleRate = sampleRate;
            }
        }

        public enum enValue
        {
            All,
            DataSource,
            VendorID,
            ProductID,
            BCDDevice,
            DeviceName,
            SerialNumber,

            HWChannels,
            MEAConnectors,
            ChannelRouting,
            ChannelRoutingPath,
            RawDataType,
            ConversionFactor,
            AnalogConversionFactor,
            ADZero,
            Resolution,
            Range,
            MCCardRange,
            AnalogRange,
            Gain,
            AnalogGain,
            Tick,
            SampleRate,
            FilterSettings,
            DigitalChannelEnabled,                  // v8
            AnalogChannelEnabled,
            Me2100ReferenceElectrodeSwitch,         // v12 - v3.0

            FirmwareInfo,                           // v3.2 (replaces DriverVersion)
            HardwareInfo,
            UsbInfo,
        }

        public PropertyDataSource.enValue LastChangedValue; // the last or most recently changed data source parameter

        /// <summary>
        /// Channel ID master mea-to-realtime data map.
        /// </summary>
        private Dictionary<int, (int MeaID, int ChannelID)> deviceMEAMap = new Dictionary<int, (int, int)>();

        public PropertyDataSource() : base()
        {
            VendorID = 0;
            ProductID = 0;
            DeviceBus = enDeviceBus.Undefined;
            HWChannels = 0;
            meaConnectors = new List<enMEAConnector>();
            ChannelRouting = enChannelRouting.Undefined;
            RawDataType = enRawDataType.Int32;
            // This assigns the backing fields directly, so no conversion factor is computed during
            // construction, and both factors stay 0 because the gains start at 0.
            range = 8192000000; // in nV      // -> AnalogRange, Range
            analogRange = 8192000000;
            tick = 100;                      //  in µs       // -> Tick
            gain = 0;                                       // -> AnalogGain, Gain
            analogGain = 0;
            resolution = 16;                 // in bits     // -> Resolution
            aDSteps = (int)Math.Pow(2, resolution);
            // Matches the Int32 mid-scale rule in Resolution: 65536 / 2 = 32768.
            ADZero = aDSteps / 2;

            ConversionFactor = 0;      // -> ConversionFactor
            AnalogConversionFactor = 0;        // -> AnalogConversionFactor
            filterSettings = new Dictionary<string, PropertyDeviceFilter>();
            DigitalChannelEnabled = false;
            auxAnalogChannelsEnabled = new Dictionary<int, (int, bool, bool)>();
            Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Off;
        }

        /// <summary> Reset to default behaviour </summary>
        public override void Reset()
        {
            VendorID = 0;
            ProductID = 0;
            DeviceBus = enDeviceBus.Undefined;
            HWChannels = 0;
            meaConnectors.Clear();
            ChannelRouting = enChannelRouting.Undefined;
            RawDataType = enRawDataType.Int32;
            // Unlike the constructor, Reset zeroes range and resolution. This leaves aDSteps at 0,
            // so SetConversionFactor cannot compute a factor until Resolution is set again.
            range = 0;       // in nV      // -> AnalogRange, Range
            analogRange = 0;
            tick = 100;                      //  in µs       // -> Tick
            gain = 0;                                       // -> AnalogGain, Gain
            analogGain = 0;
            resolution = 0; // in bits     // -> Resolution
            aDSteps = 0;
            ADZero = 0;

            ConversionFactor = 0;      // -> ConversionFactor
            AnalogConversionFactor = 0;        // -> AnalogConversionFactor
            filterSettings.Clear();
            DigitalChannelEnabled = false;
            auxAnalogChannelsEnabled.Clear();
            Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Off;
        }

        /// <summary>
        /// Makes a readonly copy of all parameters of PropertyDataSource
        /// </summary>
        /// <param name="property"> Property, which should be copied </param>
        /// <param name="notify">   Enables the notification </param>
        public override void DeepCopy(PropertyDataSource property, bool notify)
        {
            // The caller's Notify state is saved so the bulk copy sends no per-field notices. One
            // "All" notice follows, and the saved state is then restored.
            bool oldNotify = Notify;
            Notify = false;

            // ADZero and ConversionFactor are copied first, but the later Range, Gain and
            // Resolution setters work them out again from the copied inputs.
            ADZero = property.ADZero;
            BCDDevice = property.BCDDevice;
            ChannelRouting = property.ChannelRouting;
            // string.Copy throws on null, so the source must have ChannelRoutingPath, DeviceName
            // and SerialNumber set. A freshly built instance leaves them null.
            ChannelRoutingPath = string.Copy(property.ChannelRoutingPath);
            DeviceBus = property.DeviceBus;
            DeviceName = string.Copy(property.DeviceName);
            FirmwareInfo = property.FirmwareInfo;
            HardwareInfo = property.HardwareInfo;
            UsbInfo = property.UsbInfo;
            Gain = property.Gain;
            AnalogGain = property.AnalogGain;
            HWChannels = property.HWChannels;
            SetMeaConnectors(property.MEAConnectors);
            // ConversionFactor is copied before Range and Resolution are assigned, so the factor
            // left at the end is the one recalculated from the copied inputs, not the copied
            // value.
            ConversionFactor = property.ConversionFactor;
            AnalogConversionFactor = property.AnalogConversionFactor;
            ProductID = property.ProductID;
            Range = property.Range;
            AnalogRange = property.AnalogRange;
            RawDataType = property.RawDataType;
            // Resolution comes after RawDataType so that ADZero follows the copied data format.
            Resolution = property.Resolution;
            // SampleRate and Tick both set the same field, so the later Tick assignment decides
            // the result.
            SampleRate = property.SampleRate;
            SerialNumber = string.Copy(property.SerialNumber);
            Tick = property.Tick;
            VendorID = property.VendorID;
            Version = property.Version;

            ClearFilterSettings();
            foreach (var settings in property.FilterSettings.Values)
            {
                SetFilterSettings(settings);
            }

            DigitalChannelEnabled = property.DigitalChannelEnabled;
            SetAuxAnalogChannels(property.AuxAnalogChannelsEnabled);
            Me2100Hs32ReferenceElectrodeSwitch = property.Me2100Hs32ReferenceElectrodeSwitch;

            LastChangedValue = enValue.All;
            Notify = notify;
            // Notify is set to the caller's choice only for this single summary notice.
            NotifyParameterChange();
            Notify = oldNotify;
        }

        /// <summary>
        /// Makes a readonly copy of PropertyDataSource
        /// </summary>
        public override PropertyDataSource DeepCopy()
        {
            PropertyDataSource propertyCopy = new PropertyDataSource();
            // Copying into a new instance with notify false means no observer is told about the
            // copy.
            propertyCopy.DeepCopy(this, false);

            return propertyCopy;
        }
        /// <summary>
        /// Sets and replaces mea connectors
        /// </summary>
        /// <param name="connectors">   List of connectors, which should be set </param>
        public void SetMeaConnectors(IReadOnlyList<enMEAConnector> connectors)
        {
            meaConnectors.Clear();
            meaConnectors.AddRange(connectors);
            LastChangedValue = enValue.MEAConnectors;
            NotifyParameterChange();
        }
        /// <summary>
        /// Clears all filter settings,
        /// sets notify parameters and notifies all observers
        /// </summary>
        public void ClearFilterSettings()
        {
            filterSettings.Clear();
            LastChangedValue = enValue.FilterSettings;
            NotifyParameterChange();
        }
        /// <summary>
        /// Set filter settings and notify observers
        /// </summary>
        /// <param name="settings"> Filter settings </param>
        public void SetFilterSettings(PropertyDeviceFilter settings)
        {
            // Filters are keyed by Serial, so a filter with the same serial replaces the earlier
            // one instead of being added twice.
            if (!filterSettings.ContainsKey(settings.Serial))
            {
                filterSettings.Add(settings.Serial, settings);
            }
            else
            {
                filterSettings[settings.Serial] = settings;
            }

            LastChangedValue = enValue.FilterSettings;
            NotifyParameterChange();
        }
        /// <summary>
        /// Sets and replaces auxilary analog channel information.
        /// </summary>
        /// <param name="channels">    List of auxilary analog channel to set </param>
        public void SetAuxAnalogChannels(IReadOnlyDictionary<int, (int ChannelID, bool Available, bool Enabled)> channels)
        {
            auxAnalogChannelsEnabled.Clear();
            foreach (var channel in channels.Values)
            {
                // The channels are re-keyed by ChannelID, so the source's keys are ignored. Two
                // entries with the same ChannelID make Add throw.
                auxAnalogChannelsEnabled.Add(channel.ChannelID, (channel.ChannelID, channel.Available, channel.Enabled));
            }

            LastChangedValue = enValue.AnalogChannelEnabled;
            NotifyParameterChange();
        }

        /// <summary>
        /// Sets auxilary analog channel information.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="enabled"></param>
        public void SetAuxAnalogChannelEnabled(int index, bool enabled)
        {
            int auxAnalogChannelIndex = -1;
            // This loop uses i as a dictionary key, but keys are ChannelIDs. It only finds a
            // channel when the keys run 0..Count-1, and a missing key throws KeyNotFoundException.
            for (int i = 0; i < auxAnalogChannelsEnabled.Count; i++)
            {
                if (auxAnalogChannelsEnabled[i].ChannelID == index)
                {
                    auxAnalogChannelIndex = i;
                    break;
                }
            }

            // An index that matches no channel is ignored, and no notice is sent.
            if (auxAnalogChannelIndex >= 0)
            {
                auxAnalogChannelsEnabled[auxAnalogChannelIndex] = (auxAnalogChannelsEnabled[auxAnalogChannelIndex].ChannelID,
                                                                      auxAnalogChannelsEnabled[auxAnalogChannelIndex].Available,
                                                                      enabled);

                LastChangedValue = enValue.AnalogChannelEnabled;
                NotifyParameterChange();
            }
        }

        /// <summary>
        /// Write the data source member via xml writer (before v3.1)
        /// </summary>
        /// <param name="writer"> Xml file, which should be written </param>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            // Read uses this version number to decide which legacy fixups apply, so it must be
            // raised whenever the written layout changes.
            writer.WriteAttributeString("Version", writeVersion.ToString()); // v14

            writer.WriteElementString("DeviceBus", DeviceBus.ToString());
            writer.WriteElementString("DeviceName", DeviceName);
            // The IDs are written as hex with an "0x" prefix. Read parses them with base 16, and
            // Convert.ToInt32 accepts that prefix.
            writer.WriteElementString("VendorID", "0x" + VendorID.ToString("X"));
            writer.WriteElementString("ProductID", "0x" + ProductID.ToString("X"));
            writer.WriteElementString("BCDDevice", "0x" + BCDDevice.ToString("X"));
            writer.WriteElementString("SerialNumber", SerialNumber);
            writer.WriteElementString("FirmwareInfo", FirmwareInfo);    // v11 (instead of "DriverVersion")
            writer.WriteElementString("HardwareInfo", HardwareInfo);    // v11 
            writer.WriteElementString("UsbInfo", UsbInfo);              // v11 

            writer.WriteElementString("HWChannels", HWChannels.ToString());
            writer.WriteStartElement("MEAConnectors");
            writer.WriteAttributeString("Count", MEAConnectors.Count.ToString());
            foreach (enMEAConnector connector in MEAConnectors)
            {
                writer.WriteElementString("Connector", connector.ToString());
            }
            writer.WriteEndElement();

            writer.WriteElementString("ChannelRouting", ChannelRouting.ToString());
            // Range is saved as the mV text from RangeAS, so anything below 1 mV is lost on a save
            // and load.
            writer.WriteElementString("InputRange", RangeAS);
            // Gain is stored as a whole number in thousandths: 1.5 is written as 1500, and digits
            // beyond three decimals are dropped.
            writer.WriteElementString("Gain", ((int)(Gain * 1000)).ToString());     // v14
            writer.WriteElementString("AnalogGain", ((int)(AnalogGain * 1000)).ToString()); // v14
            writer.WriteElementString("Resolution", Resolution.ToString());
            writer.WriteElementString("RawDataType", RawDataType.ToString()); // v4
            // The sample rate is saved as formatted text, not Tick, so reading it back goes
            // through SampleRate's integer division.
            writer.WriteElementString("SampleRate", SampleRateAS);
            writer.WriteStartElement("FilterSettings");
            writer.WriteAttributeString("Count", FilterSettings.Count.ToString());
            foreach (PropertyDeviceFilter filterSettings in FilterSettings.Values)
            {
                filterSettings.Write(writer);
            }
            writer.WriteEndElement();

            writer.WriteElementString("DigitalChannelEnabled", DigitalChannelEnabled.ToString());       // v8
            writer.WriteStartElement("AuxAnalogChannels");          // v9
            writer.WriteAttributeString("Count", AuxAnalogChannelsEnabled.Count.ToString());
            foreach (var auxAnalogChannel in AuxAnalogChannelsEnabled.Values)
            {
                writer.WriteStartElement("AuxAnalogChannel");
                writer.WriteElementString("Index", auxAnalogChannel.ChannelID.ToString());
                writer.WriteElementString("Available", auxAnalogChannel.Available.ToString());
                writer.WriteElementString("Enabled", auxAnalogChannel.Enabled.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteElementString("Me2100Hs32ReferenceElectrodeSwitch", Me2100Hs32ReferenceElectrodeSwitch.ToString());  // v12
            writer.WriteEndElement();
        }

        /// <summary>
        /// Read the data source information via xml reader (before v3.1)
        /// </summary>
        /// <param name="reader"> XML Reader for the data source data </param>
        public void Read(XmlReader reader)
        {
            // Notify stays off while loading, so the per-field setters send nothing. One "All"
            // notice is sent at the end, and Notify is then left on whatever it was before.
            Notify = false;
            meaConnectors.Clear();
            filterSettings.Clear();
            auxAnalogChannelsEnabled.Clear();

            // The first Read moves to the DataSource element. Any other element name is rejected.
            reader.Read(); reader.IsStartElement();
            if (name == reader.Name)
            {
                string v = reader.GetAttribute("Version");
                // A file without a Version attribute is treated as version 1.
                if (v == null)
                    Version = 1;
                else
                    Version = int.Parse(v);
            }
            else
                throw new FieldAccessException("Cannot read data source info from settings file.");

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;

                // Empty elements are skipped, so a field written empty keeps its cleared or
                // default value.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("DeviceBus".Equals(reader.Name))
                    {
                        string s = reader.ReadString();
                        // Files older than v10 could hold the misspelled "Undefiend", which is
                        // mapped to Undefined. Any other unknown text makes Enum.Parse throw.
                        if (s == "Undefiend" && Version < 10)
                            DeviceBus = enDeviceBus.Undefined;
                        else
                            DeviceBus = (enDeviceBus)Enum.Parse(typeof(enDeviceBus), s);    // v10
                    }
                    else if ("DeviceName".Equals(reader.Name))
                        DeviceName = reader.ReadString();
                    else if ("VendorID".Equals(reader.Name))
                        VendorID = System.Convert.ToInt32(reader.ReadString(), 16);
                    else if ("ProductID".Equals(reader.Name))
                        ProductID = System.Convert.ToInt32(reader.ReadString(), 16);
                    else if ("BCDDevice".Equals(reader.Name))
                        BCDDevice = System.Convert.ToInt32(reader.ReadString(), 16);
                    else if ("SerialNumber".Equals(reader.Name))
                        SerialNumber = reader.ReadString();
                    else if ("FirmwareInfo".Equals(reader.Name) || ("DriverVersion".Equals(reader.Name) && Version < 9))
                        FirmwareInfo = reader.ReadString();      // v11 (instead of "DriverVersion")
                    else if ("HardwareInfo".Equals(reader.Name))
                        HardwareInfo = reader.ReadString();     // v11 
                    else if ("UsbInfo".Equals(reader.Name))
                        UsbInfo = reader.ReadString();     // v11 

                    else if ("HWChannels".Equals(reader.Name))
                        HWChannels = int.Parse(reader.ReadString());
                    else if ("MEAConnectors".Equals(reader.Name))
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "MEAConnectors")
                                break;

                            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                            {
                                if ("Connector".Equals(reader.Name))
                                {
                                    enMEAConnector connector = (enMEAConnector)Enum.Parse(typeof(enMEAConnector), reader.ReadString());
                                    meaConnectors.Add(connector);
                                }
                            }
                        }
                    }
                    else if ("ChannelRouting".Equals(reader.Name))
                    {
                        string s = reader.ReadString();
                        if (s == "Undefiend" && Version < 10)
                            ChannelRouting = enChannelRouting.Undefined;
                        else
                            ChannelRouting = (enChannelRouting)Enum.Parse(typeof(enChannelRouting), s); // v10   
                    }
                    else if ("InputRange".Equals(reader.Name))
                        RangeAS = reader.ReadString();
                    else if ("Gain".Equals(reader.Name))
                    {
                        // Up to v3 the gain was stored as a plain number. Later versions store
                        // thousandths, so 1500 reads as 1.5.
                        if (Version <= 3)
                            Gain = int.Parse(reader.ReadString());
                        else  // v14
                            Gain = int.Parse(reader.ReadString()) * 0.001;
                    }
                    else if ("AnalogGain".Equals(reader.Name))
                        AnalogGain = int.Parse(reader.ReadString()) * 0.001; // v14            
                    else if ("Resolution".Equals(reader.Name))
                        Resolution = int.Parse(reader.ReadString());
                    else if ("RawDataType".Equals(reader.Name))
                        RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), reader.ReadString());
                    else if ("SampleRate".Equals(reader.Name))
                        SampleRateAS = reader.ReadString();
                    else if ("FilterSettings".Equals(reader.Name))
                    {
                        // Exactly Count filters are read. Each one must read its own element, and
                        // a duplicate serial makes Add throw.
                        int count = int.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < count; i++)
                        {
                            PropertyDeviceFilter settings = new PropertyDeviceFilter();
                            settings.Read(reader);
                            filterSettings.Add(settings.Serial, settings);
                        }
                    }
                    else if ("DigitalChannelEnabled".Equals(reader.Name))
                        DigitalChannelEnabled = bool.Parse(reader.ReadString());       // v8
                    else if ("AuxAnalogChannels".Equals(reader.Name))
                    {
                        int count = int.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < count; i++)
                        {
                            int? index = null;
                            bool? available = null;
                            bool? enabled = null;
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "AuxAnalogChannel")
                                    break;

                                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                                {
                                    if ("Index".Equals(reader.Name))
                                        index = int.Parse(reader.ReadString());
                                    else if ("Available".Equals(reader.Name))
                                        available = bool.Parse(reader.ReadString());
                                    else if ("Enabled".Equals(reader.Name))
                                        enabled = bool.Parse(reader.ReadString());
                                }
                            }
                            // An aux channel missing Index, Available or Enabled is dropped
                            // without notice.
                            if (index != null && available != null && enabled != null)
                                auxAnalogChannelsEnabled.Add((int)index, ((int)index, (bool)available, (bool)enabled));
                        }
                    }
                    else if ("Me2100ReferenceElectrodeSwitch".Equals(reader.Name) && Version == 11)
                    { // fixup v11
                        // Version 11 files used the older element name and value texts. They are
                        // mapped to the current enum here, and unknown text leaves the switch Off.
                        string eSwitch = reader.ReadString();
                        switch (eSwitch)    // note: enMeaBoardRef32Electrode
                        {
                            case "Off":
                                Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Off;
                                break;
                            case "Me2100Ref8":
                                Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Ref8;
                                break;
                            case "Me2100Ref16":
                                Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Ref16;
                                break;
                            case "Me2100Ref24":
                                Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Ref24;
                                break;
                            case "Me2100Ref32":
                                Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Ref32;
                                break;
                            default:    // unknown (keep it Off)
                                break;
                        }
                    }
                    else if ("Me2100Hs32ReferenceElectrodeSwitch".Equals(reader.Name))
                        Me2100Hs32ReferenceElectrodeSwitch = (enMe2100Hs32ReferenceElectrodeSwitch)Enum.Parse(typeof(enMe2100Hs32ReferenceElectrodeSwitch), reader.ReadString());  // v12
                }
            }

            // Version 1 files carry no routing, so Standard is assumed.
            if (Version == 1)
                ChannelRouting = enChannelRouting.Standard;

            // Before v5 the raw format was not stored, so it is worked out from the device IDs.
            // This needs VendorID and ProductID to have been read already.
            if (Version < 5)    // fix v5
            {
                if (IsMea2100OrMea2100Lite() || IsMe2100OrMea2100Mini() || DataAcquisitionSystem == enDataAcquisitionSystem.MEA2100_256)
                    RawDataType = enRawDataType.Float32;
                else
                    RawDataType = enRawDataType.Int32;
            }

            if (Version < 8)
                DigitalChannelEnabled = false;

            if (Version < 11)
                Me2100Hs32ReferenceElectrodeSwitch = enMe2100Hs32ReferenceElectrodeSwitch.Off;

            // Older files have no analog gain in thousandths, so it is reset to 0, which also sets
            // AnalogConversionFactor to 0.
            if (Version < 14)
                AnalogGain = 0;

            Notify = true;
            LastChangedValue = enValue.All;
            NotifyParameterChange();
        }

        /// <summary>
        /// Sets the convertion factor for all channels.
        /// <para>We have to consider the gain in a digital or anaolgoue way.</para>
        /// </summary>
        private void SetConversionFactor()
        {
            bool change = false;
            // When Gain is above 0 but aDSteps is 0 (resolution 0 after Reset), neither branch
            // runs, so the old factor stays and no change is flagged for this channel.
            if (Gain > 0 && aDSteps != 0)
            {
                // Factor = Range in nV / Gain / steps, rounded half away from zero and never below
                // 1. Example: 8192000000 nV / gain 1 / 65536 = 125000. A gain so high that the
                // result rounds to 0 still gives 1.
                ConversionFactor = Math.Max(1, (long)Math.Round(((double)Range) / Gain / aDSteps, MidpointRounding.AwayFromZero));
                change = true;
            }
            else if (Gain <= 0)
            {
                ConversionFactor = 0;
                change = true;
            }

            if (AnalogGain > 0 && aDSteps != 0)
            {
                // Same rule for the auxiliary analog channels, using AnalogRange and AnalogGain,
                // so the two factors can differ.
                AnalogConversionFactor = Math.Max(1, (long)Math.Round(((double)AnalogRange) / AnalogGain / aDSteps, MidpointRounding.AwayFromZero));
                change = true;
            }
            else if (AnalogGain <= 0)
            {
                AnalogConversionFactor = 0;
                change = true;
            }

            // Only one EvtModifySignal is raised per call, after both factors are set, and only
            // while Notify is on.
            if (change && Notify)
                EvtModifySignal?.Invoke(this, new ModifySignalEventArgs(ConversionFactor, Tick, SampleRate));
        }

        /// <summary>
        /// Find the filter settings for mea electrode channel.
        /// This is used to get the filter settings ID instead of serial number.
        /// </summary>
        /// <param name="meaID">        The hardware channel Id. </param>
        /// <param name="meaChannelID"> The mea channel located at this hardware channel. </param>
        /// <returns>   The device filter setting. </returns>
        public PropertyDeviceFilter GetFilterSettings(int meaID, int meaChannelID)
        {
            // An unmapped channel gives -1, which falls below 128 and uses the "-A" filter.
            int hardwareChID = GetHardwareChID(meaID, meaChannelID);
            PropertyDeviceFilter filter = new PropertyDeviceFilter();
            if (IsMea2100OrMea2100Lite())
            {
                // On MEA2100 and MEA2100-Lite, hardware channels from 128 up use the filter whose
                // serial ends in "-B". When no such filter exists, it falls through to the "-A"
                // filter.
                if (hardwareChID >= 128)  // use filter board B
                {
                    foreach (var f in FilterSettings.Values)
                    {
                        if (f.Serial.EndsWith("-B"))
                        {
                            return f;
                        }
                    }
                }

                foreach (var f in FilterSettings.Values)
                {
                    if (f.Serial.EndsWith("-A"))
                    {
                        return f;
                    }
                }
            }

            // Other systems, or a lookup with no match, get a new default filter that is not
            // stored in FilterSettings.
            return filter;
        }

        /// <summary>
        /// Clears the device channel map.
        /// </summary>
        public void ClearDeviceMeaMap()
        {
            deviceMEAMap.Clear();
        }

        /// <summary>
        /// Sets the device channel map.
        /// </summary>
        /// <param name="hardwareChannelID">    The hardware channel ID. </param>
        /// <param name="meaID">                The mea ID. </param>
        /// <param name="meaChannelID">         The mea channel ID. </param>
        public void SetDeviceMeaChannel(int hardwareChannelID, int meaID, int meaChannelID)
        {
            // The last mapping for a hardware channel wins.
            if (!deviceMEAMap.ContainsKey(hardwareChannelID))
            {
                deviceMEAMap.Add(hardwareChannelID, (meaID, meaChannelID));
            }
            else
            {
                deviceMEAMap[hardwareChannelID] = (meaID, meaChannelID);
            }
        }

        /// <summary>
        /// Gets mea ids from device mea channels.
        /// </summary>
        /// <returns>   List of mea IDs. </returns>
        public int[] GetMEAIDs()
        {
            List<int> ids = new List<int>();
            foreach (var data in deviceMEAMap.Values)
            {
                // Each MEA ID is listed once, in the order it is first seen in the map.
                if (!ids.Contains(data.MeaID))
                {
                    ids.Add(data.MeaID);
                }
            }

            return ids.ToArray();
        }
        /// <summary>
        /// Gets mea id from device hardware channel id.
        /// </summary>
        /// <param name="hardwareChannelID">    The hardware channel ID. </param>
        /// <returns>   Mea ID from hardware channel ID. </returns>
        public int GetMEAID(int hardwareChannelID)
        {
            if (deviceMEAMap.ContainsKey(hardwareChannelID))
            {
                return deviceMEAMap[hardwareChannelID].MeaID;
            }

            return -1;
        }

        /// <summary>
        /// Gets the mea ids from the digital channel id.
        /// </summary>
        /// <param name="digitalChannelID"> Identifier for the digital channel. </param>
        /// <returns>   List of mea related to the digital channel. </returns>
        public int[] GetMeaIDsForDigitalChannel(int digitalChannelID)
        {
            List<int> ids = new List<int>();

            int start, end;
            start = -1;
            end = -1;

            if (IsMea2100OrMea2100Lite())        // Special handling for MEA2100 and MEA-2100-Lite - use filter B
            {
                if (digitalChannelID == Define.DigitalChannelID || digitalChannelID == Define.DigitalChannelID_B)
                {
                    if (digitalChannelID == Define.DigitalChannelID)
                        start = 0;
                    else if (digitalChannelID == Define.DigitalChannelID_B)
                        start = Define.MaxAnalogChannelCount;

                    // Each digital channel covers 120 hardware channels from its start: A covers
                    // 0..119, and B starts at MaxAnalogChannelCount.
                    end = start + 120;
                }
            }
            else if (digitalChannelID == Define.DigitalChannelID)
            {
                start = 0;
                end = Define.MaxElectrodeChannelCount;
            }

            // start and end stay -1 for an unmatched ID, so the loop does not run and an empty
            // array is returned.
            for (int i = start; i < end; i++)
            {
                int meaID = GetMEAID(i);
                if (meaID != -1)
                {
                    if (!ids.Contains(meaID))
                    {
                        ids.Add(meaID);
                    }
                }
            }

            return ids.ToArray();
        }

        /// <summary>
        /// Gets mea channel id from device hardware channel id.
        /// </summary>
        /// <param name="hardwareChannelID">    The hardware channel ID. </param>
        /// <returns>   Mea channel ID from hardware channel ID. </returns>
        public int GetMEAChID(int hardwareChannelID)
        {
            if (deviceMEAMap.ContainsKey(hardwareChannelID))
            {
                return deviceMEAMap[hardwareChannelID].ChannelID;
            }

            return -1;
        }

        /// <summary>
        /// Gets device hardware channel id from mea id and mea channel id.
        /// </summary>
        /// <param name="meaID">    The mea ID. </param>
        /// <param name="meaChID">  Identifier for the mea ch. </param>
        /// <returns>   Mea hardware channel ID. </returns>
        public int GetHardwareChID(int meaID, int meaChID)
        {
            foreach (var data in deviceMEAMap)
            {
                // Linear search, so the first match is returned. A pair mapped to several hardware
                // channels returns only one of them, and no match returns -1.
                if (data.Value.Item1 == meaID && data.Value.Item2 == meaChID)
                {
                    return data.Key;
                }
            }

            return -1;
        }

        /// <summary> MEA2100 or MEA2100-Lite </summary>
        public bool IsMea2100OrMea2100Lite()
        {
            return DataAcquisitionSystem == enDataAcquisitionSystem.MEA2100 ||
                   DataAcquisitionSystem == enDataAcquisitionSystem.MEA2100_Lite;
        }

        /// <summary> ME2100-LabSystem or MEA2100Mini  </summary>
        public bool IsMe2100OrMea2100Mini()
        {
            return DataAcquisitionSystem == enDataAcquisitionSystem.ME2100 ||
                   DataAcquisitionSystem == enDataAcquisitionSystem.MEA2100_Mini;
        }
    }
}
