/*
 * Drives a USB multiwell recording device as a data source: it connects to one headstage or
 * virtual device, configures sampling and buffers, turns each device data callback into a Data
 * block on the shared queue, and exposes filter, firmware and headstage power operations. Connect
 * must run first, since it creates meaDevice and the MEA or Sysavik dataSourceDevice helper and
 * fixes headstageId, which every later device call passes as its index. Initialize then sets
 * trigger and data mode, device groups, the minimum tick and the digital and auxiliary stream
 * tables. Tick changes reconfigure the sample rate and the acquisition queue, and StartAcq or
 * StopAcq start and stop acquisition around the base class. Device errors clear run and raise
 * syncStop, which is shared with the base class under syncLock.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Branelor.Usb;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.UsbUpdateNetDll;
using GalmeNex;

namespace VelvaVia
{
    public class MultiwellDataSource : DataSource, IDisposable, IMultiwellDataSource
    {
        /// <summary>
        /// Upper bound on the connector index that GetMeaLockMask turns into a single-bit mask;
        /// indices 0 to 3 are valid.
        /// </summary>
        internal const int maxNumberOfVirtualDevices = 4;
        /// <summary>
        /// Lowest lock-mask bit, shifted left by the connector index to select one virtual device.
        /// </summary>
        internal const uint BRANELOR_LOCK_MASK_MEA = 0x1;
        /// <summary>
        /// Device handle created in Connect and shared by every device call in this class; it stays
        /// null until a USB entry of the requested type connects.
        /// </summary>
        private CMultiwellDeviceNet meaDevice;
        /// <summary>
        /// Samples per channel in one callback segment, computed in SetSelectedChannels and used by
        /// OnChannelData for every read.
        /// </summary>
        private int rawDataSegmentSize;

        /// <summary>
        /// Number of callbacks per second of data: SetSelectedChannels divides the sample rate by
        /// this to size a segment.
        /// </summary>
        private const int scaleRawDataCallback = 10;
        /// <summary>
        /// Number of segments the device queue holds, used as a multiplier when SetupGroupDacqQueue
        /// sizes the buffer.
        /// </summary>
        private const int scaleDeviceBuffer = 20;
        private const DataModeEnumNet dataMode = DataModeEnumNet.BranelorUsbDataModeContinuousM2O3;
        private bool disposed;

        public static bool UsePowerCommands;

        /// <summary>
        /// Payload of EvtDeviceError; OnError fills TimeStamp with DateTime.Now.Ticks and Message
        /// with the device text and info code.
        /// </summary>
        public class DeviceErrorArgs : EventArgs
        {
            public DeviceErrorArgs(long timeStamp, string message)
            {
                this.TimeStamp = timeStamp;
                this.Message = message;
            }
            public long TimeStamp { get; }
            public string Message { get; }
        }

        /// <summary>
        /// Payload of EvtHeadstagePower, raised after a successful power-down (false) or boot
        /// (true).
        /// </summary>
        public class PowerEventArgs : EventArgs
        {
            public bool IsPowered { get; }
            public PowerEventArgs(bool isPowered)
            {
                this.IsPowered = isPowered;
            }
        }

        public event EventHandler<DeviceErrorArgs> EvtDeviceError;
        public event EventHandler<PowerEventArgs> EvtHeadstagePower;
        /// <summary>
        /// Subtracted from each visible electrode ID to find the matching key in the device blob,
        /// so ID 65 with offset 64 reads device channel 1.
        /// </summary>
        private int channelNumberOffset;

        /// <summary>
        /// Maps the selected source to the device type; Undefined gives Unknown and any other
        /// unlisted value throws ArgumentOutOfRangeException.
        /// </summary>
        public VelvaVia.enDeviceType DeviceType
        {
            get
            {
                switch (this.Settings.SelectedDataSource)
                {
                    case DataSourceSettings.enDataSource.MultiwellMEA:
                        return VelvaVia.enDeviceType.MultiwellMEA;
                    case DataSourceSettings.enDataSource.MultiwellSysavik:
                        return VelvaVia.enDeviceType.MultiwellSysavik;
                    case DataSourceSettings.enDataSource.Undefined:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return VelvaVia.enDeviceType.Unknown;
            }
        }
        /// <summary>
        /// Type-specific helper created in Connect; its runtime type chooses behaviour in the power
        /// and link properties below.
        /// </summary>
        private IDataSourceDevice dataSourceDevice;
        /// <summary>
        /// Device index passed to every meaDevice call; Connect sets it from the Sysavik helper's
        /// HeadstageID, or to 0 for an MEA device.
        /// </summary>
        private int headstageId;

        /// <summary>
        /// Only a Sysavik headstage is queried; an MEA device counts as always powered, and a null
        /// helper falls to the default case and reports false.
        /// </summary>
        public bool IsPowered
        {
            get
            {
                switch (dataSourceDevice)
                {
                    case MultiwellSysavikDataSourceDevice d:
                        return d.IsHeadstagePowered();
                    case MultiwellMeaDataSourceDevice _:
                        return true;
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// Reads or writes the stored startup power state for headstageId on a Sysavik device; MEA
        /// reads true and ignores writes, and with no helper the getter returns false and the
        /// setter does nothing.
        /// </summary>
        public bool PowerStateAtStartup
        {
            get
            {
                switch (dataSourceDevice)
                {
                    case MultiwellSysavikDataSourceDevice d:
                        return d.GetPowerStateAtStartup(headstageId);
                    case MultiwellMeaDataSourceDevice _:
                        return true;
                    default:
                        return false;
                }
            }
            set
            {
                switch (dataSourceDevice)
                {
                    case MultiwellSysavikDataSourceDevice d:
                        d.SetPowerStateAtStartup(headstageId, value);
                        break;
                    case MultiwellMeaDataSourceDevice _:
                        break;
                }
            }
        }
        /// <summary>
        /// Same pattern as IsPowered: only a Sysavik headstage reports a real link state; MEA is
        /// always linked and a missing helper is not.
        /// </summary>
        public bool IsLinked
        {
            get
            {
                switch (dataSourceDevice)
                {
                    case MultiwellSysavikDataSourceDevice d:
                        return d.IsHeadstageLinked();
                    case MultiwellMeaDataSourceDevice _:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Defaults before any device is known: tick 50, MEA as source and signal exponent -12 for
        /// the aux channel unit.
        /// </summary>
        internal MultiwellDataSource(VelvaVia xpress) : base(xpress)
        {
            this.Settings.SetTick(50);
            this.Settings.SelectedDataSource = DataSourceSettings.enDataSource.MultiwellMEA;
            this.Settings.SignalExponent = -12;
        }

        /// <summary>
        /// Opens usbDevice with a lock mask for the headstage connector, builds the matching helper
        /// and returns the resulting IsConnected. Any earlier connection is closed first. On every
        /// failure path the source is set to Undefined and false is returned; USB and SEH
        /// exceptions are caught here, not passed on.
        /// </summary>
        internal bool Connect(CBranelorUsbListEntryNet usbDevice, VelvaVia.enDeviceType deviceType, InfoHeadstage headstageInfo)
        {
            if (IsConnected)
            {
                this.Disconnect();
            }
            IsConnected = false;

            // A new device object, with its data and error handlers attached, is created only when
            // the requested type matches what the USB entry reports.
            if ((deviceType == VelvaVia.enDeviceType.MultiwellMEA && VelvaVia.IsMultiwellMeaDevice(usbDevice)) ||
                (deviceType == VelvaVia.enDeviceType.MultiwellSysavik && VelvaVia.IsMultiwellSysavikDevice(usbDevice)))
            {
                this.meaDevice = new CMultiwellDeviceNet();
                this.meaDevice.ChannelDataEvent += new OnChannelData(this.OnChannelData);
                this.meaDevice.ErrorEvent += new OnError(this.OnError);
            }

            if (this.meaDevice != null)
            {
                try
                {
                    // A return of 0 means the low-level connect succeeded; connector index 1 asks
                    // for mask 0x2, and an index outside 0 to 3 asks for all virtual devices.
                    if (this.meaDevice.Connect(usbDevice, GetMeaLockMask(headstageInfo.SysavikHeadstageConnectorIndex)) == 0)
                    {
                        if (deviceType == VelvaVia.enDeviceType.MultiwellSysavik)
                        {
                            dataSourceDevice = new MultiwellSysavikDataSourceDevice(this.meaDevice);
                            // If the headstage cannot be reached the already opened device is
                            // closed and dropped, so a half-connected state is never kept.
                            if (!dataSourceDevice.Connect(headstageInfo))
                            {
                                this.meaDevice.Disconnect();
                                this.meaDevice = null;
                                IsConnected = false;
                                Settings.SelectedDataSource = DataSourceSettings.enDataSource.Undefined;
                                return false;
                            }
                            CBranelorUsbNet.ExcludeEfficiencyCores();
                            // headstageId must be set before PowerStateAtStartup is read on the
                            // next lines, because that getter passes headstageId to the device.
                            headstageId = ((MultiwellSysavikDataSourceDevice)dataSourceDevice).HeadstageID;
                            Settings.SelectedDataSource = DataSourceSettings.enDataSource.MultiwellSysavik;
                            // Automatic boot is switched on only when the headstage is stored as
                            // unpowered at startup.
                            Settings.AutomaticHeadstageBoot = !PowerStateAtStartup;
                        }
                        else
                        {         
                            headstageId = 0;
                            dataSourceDevice = new MultiwellMeaDataSourceDevice(this.meaDevice);
                            // The Connect result is not checked here; IsConnected below is taken
                            // from the helper's own IsConnected.
                            dataSourceDevice.Connect(headstageInfo);
                            Settings.SelectedDataSource = DataSourceSettings.enDataSource.MultiwellMEA;
                            Settings.AutomaticHeadstageBoot = false;
                        }
                        var statusIface = new CInterfaceboardFunctionNet(this.meaDevice);
                        // Derives the digital out tick from the stimulator output rate; a rate of
                        // 50000 gives 1000000 / 50000 = 20. Integer division drops any remainder.
                        Settings.DigitalOutSettings.Tick = 1000000 / (int)statusIface.GetCardinalStgOutputrate();
                        IsConnected = dataSourceDevice.IsConnected;
                    }
                    else
                    {
                        // Closes a device that reports a connection even though Connect did not
                        // return 0, then drops the handle.
                        if (this.meaDevice.IsConnected())
                        {
                            this.meaDevice.Disconnect();
                        }
                        this.meaDevice = null;
                        IsConnected = false;
                        Settings.SelectedDataSource = DataSourceSettings.enDataSource.Undefined;
                    }
                }
                catch (CUsbExceptionNet)
                {
                    IsConnected = false;
                    Settings.SelectedDataSource = DataSourceSettings.enDataSource.Undefined;
                }
                catch (System.Runtime.InteropServices.SEHException)
                {
                    Settings.SelectedDataSource = DataSourceSettings.enDataSource.Undefined;
                }
            }

            return IsConnected;
        }

        /// <summary>
        /// Returns one bit per connector, so index 2 gives 0x1 &lt;&lt; 2 = 0x4; a negative index
        /// or one of 4 or more gives uint.MaxValue, selecting every virtual device.
        /// </summary>
        public static uint GetMeaLockMask(int connectorIndex)
        {
            if (connectorIndex >= 0 && connectorIndex < maxNumberOfVirtualDevices)
            {
                return BRANELOR_LOCK_MASK_MEA << connectorIndex;
            }
            else // Return a mask for all virtual devices
            {
                return uint.MaxValue;
            }
        }

        /// <summary>
        /// Closes the device and clears the firmware list only when a live connection exists; USB
        /// and SEH errors are swallowed, and IsConnected is cleared in every case. meaDevice itself
        /// is kept.
        /// </summary>
        internal void Disconnect()
        {
            if ((this.meaDevice != null) && this.meaDevice.IsConnected())
            {
                try
                {
                    this.meaDevice.Disconnect();
                    this.Settings.FirmwareVersions.Clear();
                }
                catch (CUsbExceptionNet)
                {
                }
                catch (System.Runtime.InteropServices.SEHException)
                {
                }
            }
            IsConnected = false;
        }

        /// <summary>
        /// Returns false without touching the device when not connected. The sequence stops
        /// acquisition before changing trigger and data mode, then reads ADC bits and groups, so
        /// the stream tables and conversion factor that follow use the device's current settings.
        /// </summary>
        public override bool Initialize()
        {
            if (!IsConnected)
            {
                return false;
            }
            this.Stop();
            // Trigger mask and period are zeroed for this headstage before the continuous data
            // mode is set.
            this.meaDevice.SetTriggerMaskValue(0, 0, (uint)headstageId);
            this.meaDevice.SetTriggerPeriod(0, (uint)headstageId);
            this.meaDevice.SetDataMode(dataMode, (uint)headstageId);

            this.Settings.ADCBits = dataSourceDevice.GetADCBits();
            dataSourceDevice.ConfigureDeviceGroups();
            uint maxSampleRate = this.meaDevice.GetMaxSamplingFrequency(headstageId);
            // MinimumTick is the period of the fastest rate the device allows; a maximum of 50000
            // gives 1000000 / 50000 = 20.
            this.Settings.MinimumTick = 1000000 / (int)maxSampleRate;

            InitializeDigitalInStream();
            // Builds eight auxiliary channels, IDs 0 to 7.
            InitializeAuxStream(8);

            this.SetTickAndConversionFactor();
            this.ReadOutFirmwareVersions();
            return true;
        }

        /// <summary>
        /// Converts the tick back to a rate, so Tick 50 requests 1000000 / 50 = 20000. USB errors
        /// are ignored and the previous rate stays.
        /// </summary>
        private void SetSamplingRate()
        {
            try
            {
                this.meaDevice.SetSamplerate((int)(1000000 / this.Settings.Tick), 1, (uint)headstageId);
            }
            catch (CUsbExceptionNet)
            {
            }
        }

        /// <summary>
        /// Sizes one callback segment as a tenth of a second of samples and sets up the device
        /// queue to hold twenty segments of eight times that length. With Tick 50: 20000 / 10 =
        /// 2000 samples per segment and a queue of 8 * 2000 * 20 = 320000.
        /// </summary>
        private void SetSelectedChannels()
        {
            this.rawDataSegmentSize = (int)(1000000 / this.Settings.Tick / scaleRawDataCallback);

            try
            {
                this.meaDevice.ChannelBlock.SetupGroupDacqQueue(8 * this.rawDataSegmentSize * scaleDeviceBuffer, this.rawDataSegmentSize, (uint)headstageId);

            }
            catch (CUsbExceptionNet)
            {
            }
        }

        /// <summary>
        /// Registers the three fixed digital channels with IDs 1 to 3; OnChannelData writes
        /// Digital[1] from sideband data and Digital[2] and Digital[3] from the digital blob.
        /// </summary>
        private void InitializeDigitalInStream()
        {
            this.Settings.AvailableDigitalDataChannels.Entities.Clear();
            this.InitializeDigitalChannel(1, "STG Sideband Data");
            this.InitializeDigitalChannel(2, "Digital In Data");
            this.InitializeDigitalChannel(3, "Digital Out Data");
        }

        /// <summary>
        /// Builds a digital channel with no filter, zero offset, factor 1 and no unit, and adds the
        /// same instance to both the available list and the output stream.
        /// </summary>
        private void InitializeDigitalChannel(int chID, string label)
        {
            var ch = new InfoChannel
            {
                ID = chID,
                Label = label,
                GroupID = -1,
                HighPassFilterCutOffFrequency = -1L,
                HighPassFilterOrder = -1,
                HighPassFilterType = @"Unknown",
                LowPassFilterCutOffFrequency = -1L,
                LowPassFilterOrder = -1,
                LowPassFilterType = @"Unknown",
                ADZero = 0,
                ConversionFactor = 1L,
                Tick = this.tick,
                RawDataType = enRawDataType.Int32_t,
                ADCBits = -1,
                Unit = new Unit(enUnit.None, 0)
            };
            this.Settings.AvailableDigitalDataChannels.Entities.Add(ch);
            this.Settings.OutputStreamDigitalData.Entities.Add(ch);
        }

        /// <summary>
        /// Clears both aux lists and adds nChannels entries using the analog ADC bits and the
        /// current conversionFactor, in Volt at the signal exponent. If the device throws partway
        /// through, the lists keep only the channels added so far.
        /// </summary>
        private void InitializeAuxStream(int nChannels)
        {
            this.Settings.AvailableAuxiliaryDataChannels.Entities.Clear();
            this.Settings.OutputStreamAuxiliaryData.Entities.Clear();
            try
            {
                var adcBits = dataSourceDevice.GetAnalogADCBits();
                //Auxillary Channels
                for (var i = 0; i < nChannels; i++)
                {
                    var ch = new InfoChannel
                    {
                        ID = i,
                        Label = "Aux" + i,
                        GroupID = -1,
                        HighPassFilterCutOffFrequency = -1L,
                        HighPassFilterOrder = -1,
                        HighPassFilterType = @"Unknown",
                        LowPassFilterCutOffFrequency = -1L,
                        LowPassFilterOrder = -1,
                        LowPassFilterType = @"Unknown",
                        ADZero = 0,
                        ConversionFactor = this.conversionFactor,
                        Tick = tick,
                        RawDataType = enRawDataType.Int32_t,
                        ADCBits = adcBits,
                        Unit = new Unit(enUnit.Volt, this.Settings.SignalExponent)
                    };
                    this.Settings.AvailableAuxiliaryDataChannels.Entities.Add(ch);
                    this.Settings.OutputStreamAuxiliaryData.Entities.Add(ch);
                }
            }
            catch (CUsbExceptionNet)
            {
            }
            catch (System.Runtime.InteropServices.SEHException)
            {
            }
        }

        /// <summary>
        /// Reapplies the current tick through SetTick and then sets the conversion factor the
        /// helper computes for the signal exponent.
        /// </summary>
        private void SetTickAndConversionFactor()
        {
            Settings.SetTick(Settings.Tick);
            conversionFactor = dataSourceDevice.GetConversionFactor(this.Settings.SignalExponent);
            this.Settings.SetConversionFactor(this.conversionFactor);
        }

        /// <summary>
        /// Runs on each device data event: reads one segment of electrode, analog, digital and
        /// sideband data, assembles a Data block from the streams in the output settings and adds
        /// it to dataQueue. All exceptions are traced and swallowed so the callback always returns,
        /// and slow runs are timed and logged.
        /// </summary>
        private void OnChannelData(CBranelorUsbDacqNet device, int queueHandle, int numSamples)
        {
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            try
            {
                // All four reads take place on every callback, including those whose data is then
                // dropped by the check below.
                var blob = dataSourceDevice.GetChannelData(this.rawDataSegmentSize);
                var analogblob = dataSourceDevice.GetAnalogInData(this.rawDataSegmentSize);
                var digblob = dataSourceDevice.GetDigitalData(this.rawDataSegmentSize);
                var sidebanddata = dataSourceDevice.GetSidebandData(rawDataSegmentSize);

                if (discard | !run)
                {
                    return;
                }

                var dataBlock = new Data();

                List<int> visibleStreams;
                // Copies the visible electrode IDs under the lock on OutputStreamElectrodeData, so
                // changes to that list do not overlap the copy.
                lock (Settings.OutputStreamElectrodeData)
                {
                    visibleStreams = Settings.OutputStreamElectrodeData.Entities.GetIDs();
                }

                foreach (var ch in visibleStreams)
                {
                    int[] rawData;
                    // IDs with no matching device channel after the offset is applied are left out
                    // of the block rather than filled.
                    if (blob.TryGetValue(ch - channelNumberOffset, out rawData))
                    {
                        dataBlock.Electrode[ch] = rawData;
                    }
                }

                foreach (var ch in Settings.OutputStreamAuxiliaryData.Entities.GetIDs())
                {
                    int[] rawData;
                    if (analogblob.TryGetValue(ch, out rawData))
                    {
                        dataBlock.Auxiliary[ch] = rawData;
                    }
                }
                // Digital channel 1 takes the first sideband array; an empty sideband dictionary
                // makes First throw, which the catch blocks trace.
                dataBlock.Digital[1] = sidebanddata.Values.First();

                // On an MEA device each digital word carries input in the low 16 bits and output
                // in the high 16: 0x00030005 gives dataIn 5 and dataOut 3. The right shift is
                // arithmetic, so a set top bit produces a negative dataOut.
                if (Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA)   // MW-MD
                {
                    var dataIn = new int[digblob[0].Length];
                    var dataOut = new int[digblob[0].Length];

                    for (var i = 0; i < digblob[0].Length; i++)
                    {
                        dataIn[i] = digblob[0][i] & 0x0000FFFF;
                        dataOut[i] = digblob[0][i] >> 16;
                    }
                    dataBlock.Digital[2] = dataOut;
                    dataBlock.Digital[3] = dataIn;
                }
                else if (Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)          // BRANELOR-Incub8
                {
                    dataBlock.Digital[2] = digblob[0];
                    dataBlock.Digital[3] = digblob[1];
                }
                dataQueue.Add(dataBlock);
            }
            catch (CUsbExceptionNet ex)
            {
                Trace.TraceInformation("OnChannelData {0}", ex.Message);
            }
            catch (System.AccessViolationException ex)
            {
                Trace.TraceInformation("OnChannelData {0}", ex.Message);
            }
            catch (System.OutOfMemoryException ex)
            {
                Trace.TraceInformation("OnChannelData {0}", ex.Message);
            }
            catch (System.Runtime.InteropServices.SEHException ex)
            {
                Trace.TraceInformation("OnChannelData {0}", ex.Message);
            }
            catch (Exception e)
            {
                Trace.TraceInformation("OnChannelData {0}", e.Message);
            }
            sw.Stop();
            var elapsed = sw.ElapsedMilliseconds;
            // A callback taking more than 500 ms is traced with its time and starts a CPU and
            // memory sample on the thread pool without awaiting it, so the callback does not wait
            // the extra second.
            if (elapsed > 500)
            {
                Trace.TraceInformation("OnChannelData {0} {1}", DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture), elapsed);
                Task.Run(() => LogPerformance("ChannelData"));
            }
        }

        /// <summary>
        /// Samples total CPU load and free memory once. The first NextValue of a CPU percentage
        /// counter reads 0, so it primes the counter and waits one second before the logged read.
        /// Any failure is traced as a warning.
        /// </summary>
        private async Task LogPerformance(string prefix)
        {
            try
            {
                var cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                var ramCounter = new PerformanceCounter("Memory", "Available MBytes");
                cpuCounter.NextValue();
                await Task.Delay(1000);

                Trace.TraceInformation($"{prefix} CPU usage: {cpuCounter.NextValue()} %\n");
                Trace.TraceInformation($"{prefix} RAM remaining: {ramCounter.NextValue()} MB");
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Exception while trying to execute Watchdog LogPerformance: " + e.Message);
            }
        }

        /// <summary>
        /// Reports a device error to subscribers only while running, then, if the device is still
        /// connected, clears run and raises syncStop. Expects meaDevice to have been created by
        /// Connect.
        /// </summary>
        private void OnError(string msg, int info)
        {
            if (run)
            {
                this.EvtDeviceError?.Invoke(this, new DeviceErrorArgs(DateTime.Now.Ticks, "Data Source Error: " + msg + "; Info " + info.ToString()));
            }
            if (meaDevice.IsConnected())
            {
                run = false;
                this.SyncStop();
            }
        }

        /// <summary>
        /// Sets the syncStop flag under syncLock, the same lock the base class uses for that flag.
        /// </summary>
        private void SyncStop()
        {
            lock (this.syncLock)
            {
                syncStop = true;
            }
        }

        /// <summary>
        /// Calls the base start first and then starts device acquisition for headstageId, only if
        /// the device is connected; USB and SEH errors are swallowed.
        /// </summary>
        protected override void StartAcq(enAcquisitionState state, long timeStamp)
        {
            base.StartAcq(state, timeStamp);
            try
            {
                if (meaDevice.IsConnected())
                {
                    meaDevice.StartDacq(-1, -1, 300, -1, (uint)headstageId);
                }
            }
            catch (CUsbExceptionNet)
            {
            }
            catch (System.Runtime.InteropServices.SEHException)
            {
            }
            return;
        }

        /// <summary>
        /// Stops device acquisition before the base stop, the reverse of StartAcq, and checks
        /// IsConnected rather than asking the device.
        /// </summary>
        protected override void StopAcq(enAcquisitionState state, long timeStamp)
        {
            try
            {
                if (IsConnected)
                {
                    meaDevice.StopDacq((uint)headstageId);
                }
            }
            catch (CUsbExceptionNet)
            {
            }
            catch (System.Runtime.InteropServices.SEHException)
            {
            }
            base.StopAcq(state, timeStamp);
            return;
        }

        /// <summary>
        /// Acquisition is stopped before the new rate and queue are applied, because both are
        /// reconfigured for the new tick. Nothing is sent while no device object exists.
        /// </summary>
        protected override void OnTickChange(object sender, DataSourceSettings.ResetEventArgs e)
        {
            base.OnTickChange(sender, e);
            try
            {
                if (meaDevice != null)
                {
                    meaDevice.StopDacq((uint)headstageId);
                    this.SetSamplingRate();
                    this.SetSelectedChannels();
                }
            }
            catch (CUsbExceptionNet)
            {
            }
            catch (System.Runtime.InteropServices.SEHException)
            {
            }
        }

        internal CMultiwellDeviceNet GetDevice()
        {
            return this.meaDevice;
        }


        /// <summary>
        /// Copies the helper's current high-pass and low-pass filters into Settings.
        /// </summary>
        public override void ReadOutFilterSettings()
        {
            var filters = dataSourceDevice.FilterConfig.GetFilter();
            this.Settings.SetFilter(filters[FilterSummary.enFilterBand.Highpass], filters[FilterSummary.enFilterBand.Lowpass]);
        }

        /// <summary>
        /// Writes both filters to the device and reads them back, so Settings hold the values the
        /// device reports, not the ones requested.
        /// </summary>
        public void SetFilter(FilterSummary hpFilter, FilterSummary lpFilter)
        {
            dataSourceDevice.FilterConfig.SetFilter(hpFilter, lpFilter);
            this.ReadOutFilterSettings();
        }

        public void MakeLowpassFilterPermanent()
        {
            this.dataSourceDevice.FilterConfig.MakeLowpassPermanent();
        }

        public void MakeHighpassFilterPermanent()
        {
            this.dataSourceDevice.FilterConfig.MakeHighpassPermanent();
        }


        /// <summary>
        /// Rebuilds the firmware list from the device's version table, giving known destinations
        /// fixed display names and skipping Destnone. Unlisted destinations keep the name the
        /// device supplies, and a repeated name overwrites the earlier entry. The sensor card names
        /// depend on SelectedDataSource, so Connect must have set it first.
        /// </summary>
        private void ReadOutFirmwareVersions()
        {
            this.Settings.FirmwareVersions.Clear();
            try
            {
                var versions = this.meaDevice.GetVersion();
                var numEntries = versions.GetNumEntries();
                for (uint i = 0; i < numEntries; ++i)
                {
                    var keyname = versions.GetDestinationName(i);
                    var dest = versions.GetDestinationCode(i);

                    switch (dest)
                    {
                        case CFirmwareDestinationNet.Destnone:
                            continue;
                        case CFirmwareDestinationNet.DestDspBoot:
                            keyname = "DSP boot";
                            break;
                        case CFirmwareDestinationNet.DestUsb:
                            keyname = "USB";
                            break;
                        case CFirmwareDestinationNet.DestDspCode:
                            keyname = "DSP code";
                            break;
                        case CFirmwareDestinationNet.DestFpgaIF:
                            keyname = "FPGA IF";
                            break;
                        case CFirmwareDestinationNet.Destsensorcard1:
                            keyname = this.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA ? "HS1" : "SCU1";
                            break;
                        case CFirmwareDestinationNet.Destsensorcard2:
                            keyname = this.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA ? "HS2" : "SCU2";
                            break;
                        case CFirmwareDestinationNet.DestHeadstage1_1:
                            keyname = "HS1-1";
                            break;
                        case CFirmwareDestinationNet.DestHeadstage1_2:
                            keyname = "HS1-2";
                            break;
                        case CFirmwareDestinationNet.DestHeadstage1_3:
                            keyname = "HS1-3";
                            break;
                        case CFirmwareDestinationNet.DestHeadstage1_4:
                            keyname = "HS1-4";
                            break;
                        case CFirmwareDestinationNet.DestHeadstage2_1:
                            keyname = "HS2-1";
                            break;
                        case CFirmwareDestinationNet.DestHeadstage2_2:
                            keyname = "HS2-2";
                            break;
                        case CFirmwareDestinationNet.DestHeadstage2_3:
                            keyname = "HS2-3";
                            break;
                        case CFirmwareDestinationNet.DestHeadstage2_4:
                            keyname = "HS2-4";
                            break;
                        case CFirmwareDestinationNet.DestMotorcard1:
                            keyname = "Motor1";
                            break;
                        case CFirmwareDestinationNet.DestMotorcard2:
                            keyname = "Motor2";
                            break;
                        case CFirmwareDestinationNet.DestSensorcard1:
                            keyname = "Touch1";
                            break;
                        case CFirmwareDestinationNet.DestSensorcard2:
                            keyname = "Touch2";
                            break;
                        case CFirmwareDestinationNet.DestTempcard1:
                            keyname = "TC1";
                            break;
                        case CFirmwareDestinationNet.DestTempcard2:
                            keyname = "TC2";
                            break;

                    }

                    this.Settings.FirmwareVersions[keyname] = versions.GetVersionString(i);
                }
                // The serial number is stored only when the whole version table was read without
                // an exception.
                this.Settings.SerialNumber = this.meaDevice.SerialNumber;
            }
            catch (CUsbExceptionNet)
            {
            }
            catch (System.Runtime.InteropServices.SEHException)
            {
            }
        }

        /// <summary>
        /// Probes the entry with a temporary device and the all-devices mask, leaving this
        /// instance's meaDevice untouched; true means it connected, and it is closed again straight
        /// away.
        /// </summary>
        internal bool UpdateableDevice(CBranelorUsbListEntryNet usbListEntry)
        {
            var meaDevice = new CMultiwellDeviceNet();
            var connectionReturn = meaDevice.Connect(usbListEntry, uint.MaxValue);
            if (connectionReturn == 0)
            {
                meaDevice.Disconnect();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens a temporary device with the all-devices mask, compares its firmware with the files
        /// at firmwarePath and flashes if needed. Returns true only when an update was carried out.
        /// The temporary device is closed in every case, and USB errors leave the result false.
        /// </summary>
        internal bool CheckForFirmwareUpdate(string firmwarePath, CBranelorUsbListEntryNet usbListEntry)
        {
            var updateable = false;
            var meaDevice = new CMultiwellDeviceNet();
            if (meaDevice.Connect(usbListEntry, uint.MaxValue) == 0)
            {
                try
                {
                    using (var updater = new CheckForFirmwareUpdate(meaDevice))
                    {
                        updater.SetFirmwarePath(firmwarePath);
                        updater.GetNewFirmwareFromIniFile();
                        if (updater.CheckFirmwareUpdateNeeded())
                        {
                            // The global update flag brackets the flashing so other code can tell
                            // an update is running. The flag is reset even if DoFirmwareUpdate
                            // throws.
                            VelvaVia.SetFirmwareUpdateStatus(true);
                            try
                            {
                                updater.DoFirmwareUpdate(true);
                            }
                            finally
                            {
                                VelvaVia.SetFirmwareUpdateStatus(false);
                            }

                            updateable = true;
                        }
                    }

                }
                catch (CUsbExceptionNet)
                {
                }
                finally
                {
                    meaDevice.Disconnect();
                }
            }
            return updateable;
        }

        /// <summary>
        /// Returns true at once while this instance holds a connected device; otherwise opens a
        /// temporary device, with lock mask 0, and reports whether the firmware at firmwarePath
        /// needs no update. The temporary device is closed in every case.
        /// </summary>
        internal bool HasValidFirmware(string firmwarePath, CBranelorUsbListEntryNet usbListEntry)
        {
            // check whether device is connected
            if (this.meaDevice != null)
            {
                if (this.meaDevice.IsConnected())
                {
                    return true;
                }
            }

            var hasValidFirmware = false;
            var meaDevice = new CMultiwellDeviceNet();
            if (meaDevice.Connect(usbListEntry, 0) == 0)
            {
                try
                {
                    using (var updater = new CheckForFirmwareUpdate(meaDevice))
                    {
                        updater.SetFirmwarePath(firmwarePath);
                        updater.GetNewFirmwareFromIniFile();
                        if (!updater.CheckFirmwareUpdateNeeded())
                        {
                            hasValidFirmware = true;
                        }
                    }
                }
                catch (CUsbExceptionNet)
                {
                }
                finally
                {
                    meaDevice.Disconnect();
                }
            }
            return hasValidFirmware;
        }

        /// <summary>
        /// Sets the offset OnChannelData subtracts from electrode IDs before the blob lookup.
        /// </summary>
        internal void SetChannelNumberOffset(int offset)
        {
            this.channelNumberOffset = offset;
        }


        /// <summary>
        /// Sysavik only: powers down the headstage and then raises EvtHeadstagePower with false;
        /// any other helper, or none, throws.
        /// </summary>
        public void PowerDownHeadstage()
        {
            if (dataSourceDevice is MultiwellSysavikDataSourceDevice d)
            {
                d.PowerDownHeadstage();
                this.EvtHeadstagePower?.Invoke(this, new PowerEventArgs(false));
            }
            else
            {
                throw new Exception("This is only possible for Multiwell-Incub8 headstages");
            }

        }

        /// <summary>
        /// Sysavik only: powers up the headstage and then raises EvtHeadstagePower with true; if
        /// the power call throws, no event is raised.
        /// </summary>
        public void BootHeadstage()
        {
            if (dataSourceDevice is MultiwellSysavikDataSourceDevice d)
            {
                d.PowerUpHeadstage();
                this.EvtHeadstagePower?.Invoke(this, new PowerEventArgs(true));
            }
            else
            {
                throw new Exception("This is only possible for Multiwell-Incub8 headstages");
            }
        }

        /// <summary>
        /// True when the interface board reports 1.8 V I/O, and also when the query throws; false
        /// when the device is not connected.
        /// </summary>
        public bool HasCorrectIFBIOLevel()
        {
            if (this.meaDevice.IsConnected())
            {
                try
                {
                    var ifb2 = new CInterfaceboard2FunctionNet(this.meaDevice);
                    return ifb2.GetIoVoltage() == IoVoltageEnumNet.IoVoltage1V8;
                }
                catch
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the interface board I/O to 1.8 V while connected; every exception is swallowed.
        /// </summary>
        public void SetIFBIOLevel()
        {
            if (this.meaDevice.IsConnected())
            {
                try
                {
                    var ifb2 = new CInterfaceboard2FunctionNet(this.meaDevice);
                    ifb2.SetIoVoltage(IoVoltageEnumNet.IoVoltage1V8);

                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the helper's connector index, or -1 while no helper exists.
        /// </summary>
        public int GetMeaVirtualDeviceOrScuHeadstageConnectorIndex()
        {
            return dataSourceDevice?.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex() ?? -1;
        }

        /// <summary>
        /// Forwards digital out stimulator download and start or stop to the helper created in
        /// Connect.
        /// </summary>
        protected override DeviceResult DownloadDigitalOutStimulatorData(int digitalOutChannel, long pulseDuration)
        {
            return dataSourceDevice.DownloadDigitalOutStimulatorData(digitalOutChannel, pulseDuration);
        }

        protected override void DigitalOutStimulatorStartStop(int digitalOutChannel, bool start)
        {
            dataSourceDevice.DigitalOutStimulatorStartStop(digitalOutChannel, start);
        }

        /// <summary>
        /// Disposes the device handle only on the first call from Dispose; later calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    meaDevice?.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sysavik only: asks the headstage helper to power up and wait if needed; other device
        /// types throw.
        /// </summary>
        public void PowerHeadstageAndWaitIfNecessary()
        {
            if (dataSourceDevice is MultiwellSysavikDataSourceDevice d)
            {
                d.PowerHeadstageAndWaitIfNecessary();
            }
            else
            {
                throw new Exception("This is only possible for Multiwell-Incub8 headstages");
            }
        }
    }
}
