/*
 * Drives one headstage connector of a multiwell device through an SCU function wrapper. A static
 * scan lists the USB devices, powers every slot, records settings for incubation headstages and
 * then powers slots back down. Instances connect to one connector, select acquisition channel
 * groups, read data blocks, pulse digital outputs and switch headstage power. The scan holds a
 * system-wide named mutex for its whole run and fills the static scanMutex dictionary with one
 * named mutex per device serial number, which the instance power methods also lock, so
 * ScanForHeadstages must run before Connect or any power call. Connect must succeed before
 * ConfigureDeviceGroups or the data readers, because it sets HeadstageID, ScuID and the spike
 * group they depend on, and the static MultiwellDataSource.UsePowerCommands flag gates every
 * PowerHS call and the IsHSPowered and IsHeadstageAvailable checks.
 */
using Branelor.DeviceTools;
using Branelor.Usb;
using VelvaVia;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace VelvaVia
{
    /// <summary>
    /// Each instance passes its device to the base constructor, where the other members reach it as
    /// meaDevice, and after a successful Connect it stands for one headstage connector of that
    /// device.
    /// </summary>
    internal class MultiwellSysavikDataSourceDevice : BaseDataSourceDevice
    {
        #region private constant fields

        /// <summary>
        /// Name of the mutex that serializes whole scans across threads and, because it is a named
        /// mutex, across processes.
        /// </summary>
        private const string initializeMutexBaseName = "InitializeMutex";
        /// <summary>
        /// Prefix of the per-device mutex names; the scan appends a dash and the USB serial number
        /// to form each full name.
        /// </summary>
        private const string scanMutexBaseName = "ScanMutex";

        #endregion private constant fields

        #region private static fields

        /// <summary>
        /// A new Mutex object is created and stored here on every scan, so only the most recent
        /// scan's handle is kept.
        /// </summary>
        private static Mutex initializeMutex;
        /// <summary>
        /// Keyed by USB serial number and rebuilt empty by each scan; the instance methods index it
        /// with InfoHeadstage.Serial, so a serial absent from the latest scan makes the indexer
        /// throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, Mutex> scanMutex;

        #endregion private static fields

        #region private readonly fields

        /// <summary>
        /// SCU wrapper over the same device handed to the base class; every instance-level power,
        /// availability, ADC and gain query goes through it, while the scan builds its own wrapper
        /// on a separate connection.
        /// </summary>
        private readonly CSCUFunctionNet scu;

        #endregion private readonly fields

        #region public properties

        /// <summary>
        /// Set by a successful Connect; PowerUpHeadstage, PowerDownHeadstage and the parameterless
        /// PowerHeadstageAndWaitIfNecessary read its Serial, so they need it to be non-null.
        /// </summary>
        public GalmeNex.InfoHeadstage HeadstageInfo { get; set; }
        /// <summary>
        /// Connector index on the SCU, from 0 to 3 for the group and sideband lookups, which throw
        /// for any other value.
        /// </summary>
        public int HeadstageID { get; private set; }
        /// <summary>
        /// Taken from the device's USB port; 0 selects the first set of spike and sideband groups
        /// and any other value selects the second set.
        /// </summary>
        public int ScuID { get; private set; }

        #endregion public properties

        #region private fields

        /// <summary>
        /// Spike data group for this connector, cached by Connect and compared against the group
        /// list in ConfigureDeviceGroups and CheckAvailableGroups.
        /// </summary>
        private SCUDacqGroupChannelEnumNet channelGroup;

        #endregion private fields

        #region public constructors

        /// <summary>
        /// Only builds the SCU wrapper; no device communication happens until Connect.
        /// </summary>
        public MultiwellSysavikDataSourceDevice(CMultiwellDeviceNet meaDevice)
            : base(meaDevice)
        {
            // The wrapper and the base class share one device object, so calls through scu and
            // through meaDevice act on the same connection.
            this.scu = new CSCUFunctionNet(meaDevice);
        }

        #endregion public constructors

        #region internal static methods

        /// <summary>
        /// Returns a failed result only on a CUsbExceptionNet during one device's scan, after
        /// releasing both mutexes and disconnecting that device; entries already added for earlier
        /// devices remain in headstageSettings.
        /// </summary>
        internal static DeviceResult ScanForHeadstages(out Dictionary<CBranelorUsbListEntryNet, Tuple<string, List<Me2100HeadstageSetting>>> headstageSettings)
        {
            // WaitOne blocks until no other thread or process holds the scan mutex, so two scans
            // never interleave their power sequences.
            initializeMutex = new Mutex(false, initializeMutexBaseName);
            initializeMutex.WaitOne();

            // Replacing the dictionary drops the per-serial mutexes of any earlier scan, so only
            // devices found now can be powered by instances afterwards.
            scanMutex = new Dictionary<string, Mutex>();
            headstageSettings = new Dictionary<CBranelorUsbListEntryNet, Tuple<string, List<Me2100HeadstageSetting>>>();

            // Enumerates every USB entry of the multiwell device class; entries that fail the
            // VelvaVia check are skipped without being opened.
            CBranelorUsbListNet usbList = new CBranelorUsbListNet(DeviceEnumNet.BRANELOR_MULTIWELL_DEVICE);
            for (uint ii = 0; ii < usbList.Count; ii++)
            {
                CBranelorUsbListEntryNet usbListEntry = usbList.GetUsbListEntry(ii);

                if (VelvaVia.IsMultiwellSysavikDevice(usbListEntry))
                {
                    // Get greenbox serial number for the multiwell device
                    string greenboxSN = string.Empty;
                    CBranelorUsbFactoryNet factory = new CBranelorUsbFactoryNet();
                    // When the factory connection does not return 0, greenboxSN stays empty but
                    // the device is still scanned; the finally block disconnects even if reading
                    // the serial throws.
                    if (factory.Connect(usbListEntry, 256) == 0)
                    {
                        try
                        {
                            // "-A" -> channels 1-64, "-B" -> channels 65-128
                            greenboxSN = factory.GetDestinationSerialNumber(usbListEntry.SerialNumber.EndsWith("-A")
                                ? CFirmwareDestinationNet.BranelorMultiwellMeaMiniChannels1_64
                                : CFirmwareDestinationNet.BranelorMultiwellMeaMiniChannels65_128);
                        }
                        finally
                        {
                            factory.Disconnect();
                        }
                    }

                    CMultiwellDeviceNet muldev = new CMultiwellDeviceNet();
                    // The device is recorded only when this second connection returns 0, so an
                    // unreachable device leaves no entry and no mutex.
                    if (muldev.Connect(usbListEntry, 256) == 0)
                    {
                        // Adding with usbListEntry as the key, and below with its serial number,
                        // requires each key to be unique, because Dictionary.Add throws on a
                        // duplicate.
                        headstageSettings.Add(usbListEntry, Tuple.Create(greenboxSN, new List<Me2100HeadstageSetting>()));
                        // createdNew is true when this call created the named mutex, meaning no
                        // other handle to it was open; that flag later decides whether every slot
                        // is powered down after reading.
                        scanMutex.Add(usbListEntry.SerialNumber, new Mutex(false, scanMutexBaseName + "-" + usbListEntry.SerialNumber, out var createdNew));

                        try
                        {
                            CSCUFunctionNet scu = new CSCUFunctionNet(muldev);
                            scu.SetDacqLegacyMode(false);// Force flexible/multi-config mode

                            byte config = (byte)CConfigurationNet.HS_CONFIG_INCUBATION;
                            // The device reports its configuration one higher than the value
                            // written, so the reading is reduced by one and compared as a byte,
                            // and the configuration is written only when it differs.
                            if ((byte)(muldev.GetConfiguration() - 1) != config)
                            {
                                muldev.SetConfiguration(config);
                            }

                            // Holding the per-device mutex keeps instance power commands for this
                            // serial out while slots are switched and read.
                            scanMutex[usbListEntry.SerialNumber].WaitOne();

                            // must be uint negative not possible for avail hss
                            int availableHs = (int)scu.GetAvailableHeadstages();

                            // The mask taken just before this loop records which slots were
                            // already available before the scan powered anything on, and that mask
                            // decides the power-down further below.
                            for (int hs = 0; hs < scu.GetMaxNumberOfHeadstages(); hs++)
                            {
                                PowerUpHeadstageInternal(scu, hs);
                            }
                            // The 3000 ms wait happens once per device, after all slots have been
                            // switched on, and only when power commands are in use.
                            if (MultiwellDataSource.UsePowerCommands)
                                Thread.Sleep(500 * 6); // power loading cap delay sysaviks 6  * 0.5s

                            // Iterate over available headstages.
                            uint totalNoOfAvailableHeadstages = scu.GetMaxNumberOfHeadstages();
                            // Read again after power-up; bit n set means slot n answers, e.g.
                            // 0b0101 marks slots 0 and 2.
                            int availableHeadstages = (int)scu.GetAvailableHeadstages();

                            int headstageIndex = 0;
                            for (int slot = 0; slot < totalNoOfAvailableHeadstages; slot++)
                            {
                                // With availableHeadstages = 0b0101, slot 2 gives (0b0101 >> 2) &
                                // 1 = 1 and is read, while slot 1 gives 0 and is skipped.
                                if (((availableHeadstages >> slot) & 1) != 0)
                                {
                                    string serialNumber = scu.GetHeadstageSerialNumber((uint)slot);
                                    SCU_HeadstageIdEnumNet headstageId;
                                    try
                                    {
                                        // When the SCU call throws, the ID is taken from the low
                                        // byte of a per-slot register instead.
                                        headstageId = scu.GetHeadstageID((uint)slot);
                                    }
                                    catch (Exception)
                                    {
                                        // workaround: read the headstage id directly from the register
                                        uint baseAddress = muldev.GetMea21UsbPort() * 16384 + 40960;
                                        uint feHsInfoOffset = 2048;
                                        // Register slots are 2048 apart; for port 1 and slot 2 the
                                        // address is 16384 + 40960 + 2 * 2048 = 61440.
                                        uint headstageAddress = (uint)(baseAddress + slot * feHsInfoOffset);
                                        uint forceRead = muldev.ReadRegister(headstageAddress);
                                        int encodedExtID = (int)(forceRead & 0xFF);
                                        headstageId = (SCU_HeadstageIdEnumNet)(encodedExtID);
                                    }
                                    // Only the two incubation headstage IDs produce a setting; any
                                    // other ID found in an available slot is ignored.
                                    if (headstageId == SCU_HeadstageIdEnumNet.SCU_ME2100_INCUBATION_HS
                                        || headstageId == SCU_HeadstageIdEnumNet.SCU_MULTIWELL_INCUBATION_HS)
                                    {
                                        int numberOfChannels = (int)scu.GetHeadstageNumberOfAnalogChannels((uint)slot);
                                        uint numberOfStimulationChannels =
                                            scu.GetHeadstageNumberOfStimulationChannels((uint)slot);

                                        // The connector index is the physical slot, while
                                        // ConsecutiveHeadstageIndex counts only the matching
                                        // headstages, so slots 0 and 2 yield indices 0 and 1.
                                        Me2100HeadstageSetting headstageSetting = new Me2100HeadstageSetting("Incub8", numberOfChannels, serialNumber, (int)numberOfStimulationChannels,
                                            DeviceID.FromHeadstageID((SCU_HeadstageIdEnumNet)headstageId))
                                            {
                                                Me2100CurrentRangeInNanoAmp = 0,
                                                HeadstageConnectorIndex = slot,
                                                MultiInstanceArrayIndex = 0,
                                                ConsecutiveHeadstageIndex = headstageIndex
                                            };
                                        // Any failure reading these values is swallowed, leaving
                                        // the remaining fields as the constructor set them while
                                        // the setting is still added.
                                        try
                                        {
                                            headstageSetting.Gain = (int)scu.GetHeadstageGainInPermille((uint)slot);
                                            headstageSetting.AdcRange = (int)scu.GetHeadstageAdcRangeInMicroVolt((uint)slot);
                                            headstageSetting.AdcBits = (int)scu.GetHeadstageAdcBits((uint)slot);
                                            headstageSetting.DacVoltageRange = (int)scu.GetHeadstageDacVoltageRangeInMilliVolt((uint)slot);
                                            headstageSetting.DacVoltageResolution = (int)scu.GetHeadstageDacVoltageResolutionInMicroVolt((uint)slot);
                                            headstageSetting.DacCurrentRange = (int)scu.GetHeadstageDacCurrentRangeInMicroAmpere((uint)slot);
                                            headstageSetting.DacCurrentResolution = (int)scu.GetHeadstageDacCurrentResolutionInNanoAmpere((uint)slot);
                                            headstageSetting.DacBits = (int)scu.GetHeadstageDacBits((uint)slot);
                                        }
                                        catch (Exception) { }

                                        // Both branches append the setting and advance the index
                                        // in the same way, so the list stays in slot order.
                                        if (headstageIndex == 0)
                                        {
                                            headstageSettings[usbListEntry].Item2.Add(headstageSetting);
                                            headstageIndex++;
                                        }
                                        else
                                        {
                                            headstageSettings[usbListEntry].Item2.Add(headstageSetting);
                                            headstageIndex++;
                                        }
                                    }
                                }
                                // Runs for every slot, available or not: when this scan created
                                // the device mutex every slot is switched off, otherwise only
                                // slots missing from the earlier mask. With a pre-power mask of
                                // 0b0001 and createdNew false, slots 1 to 3 are switched off and
                                // slot 0 keeps the power it already had.
                                if (createdNew || (availableHs & (1 << slot)) == 0)
                                {
                                    PowerDownHeadstageInternal(scu, slot);
                                    // wait until really off, for max 3 * 0.1s
                                    for (int i = 0; MultiwellDataSource.UsePowerCommands && IsHeadstagePoweredInternal(scu, slot) && i < 3; i++)
                                    {
                                        Thread.Sleep(100);
                                    }
                                }
                            }

                            // The per-device mutex is released before disconnecting, so waiting
                            // instance power calls can proceed against their own connections.
                            scanMutex[usbListEntry.SerialNumber].ReleaseMutex();
                            muldev.Disconnect();
                        }
                        catch (CUsbExceptionNet exc)
                        {
                            // The failure path releases the same two resources as the success path
                            // and also the scan mutex, because it returns from inside the device
                            // loop.
                            scanMutex[usbListEntry.SerialNumber].ReleaseMutex();
                            muldev.Disconnect();

                            initializeMutex.ReleaseMutex();
                            return DeviceResult.CreateFailResult($"Failed to scan for Multiwell-MEA-Mini headstages: {exc.Message}");
                        }
                    }
                }
            }

            // Reached after every device has been handled; the result is OK even when no device or
            // headstage was found and headstageSettings is empty.
            initializeMutex.ReleaseMutex();
            return DeviceResult.CreateOkResult();
        }

        #endregion internal static methods

        #region public methods

        /// <summary>
        /// Sets the global UsePowerCommands flag to true before powering, which also changes the
        /// behaviour of every static power and availability helper for all instances.
        /// </summary>
        public override bool Connect(GalmeNex.InfoHeadstage headstageInfo)
        {
            // Acquisition on this connector is stopped before power is touched, and IsConnected is
            // cleared so a failed attempt leaves the instance marked disconnected.
            meaDevice.StopDacq((uint)headstageInfo.SysavikHeadstageConnectorIndex);
            IsConnected = false;
            MultiwellDataSource.UsePowerCommands = true;
            // Blocks for up to about 3 s while the headstage comes up; its scanMutex lookup throws
            // if no scan registered this serial.
            PowerHeadstageAndWaitIfNecessary(headstageInfo);

            if (IsHeadstageAvailableInternal(headstageInfo.SysavikHeadstageConnectorIndex))
            {
                HeadstageInfo = headstageInfo;

                ScuID = (int)meaDevice.GetMea21UsbPort();
                HeadstageID = headstageInfo.SysavikHeadstageConnectorIndex;
                // HeadstageID and ScuID must be assigned first, because the group lookup switches
                // on both.
                channelGroup = GetDacqGroupForScuHeadstage();

                // The filter configuration is bound to the spike group chosen just above.
                FilterConfig = new SysavikFilterConfig(meaDevice, channelGroup);
                IsConnected = true;
            }

            if (!IsConnected)
            {
                return false;
            }

            // Filters are reset to their defaults only on success; on failure the method has
            // already returned false.
            FilterConfig.InitializeToDefault();

            // Setting the data source here turns on the group check in CheckAvailableGroups for
            // later calls to ConfigureDeviceGroups.
            dataSource = DataSourceSettings.enDataSource.MultiwellSysavik;

            return true;
        }

        /// <summary>
        /// Only the power-up command runs under the device mutex; the wait afterwards runs without
        /// it, polling availability up to 30 times, 100 ms apart.
        /// </summary>
        internal void PowerHeadstageAndWaitIfNecessary(InfoHeadstage headstageInfo)
        {
            scanMutex[headstageInfo.Serial].WaitOne();
            PowerUpHeadstageInternal(headstageInfo.SysavikHeadstageConnectorIndex);
            scanMutex[headstageInfo.Serial].ReleaseMutex();

            int waits = 0;
            while (!IsHeadstageAvailableInternal(headstageInfo.SysavikHeadstageConnectorIndex) && waits < 30)
            {
                waits++;
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// USB and SEH exceptions are swallowed, leaving any groups already selected as they are;
        /// the ApplicationException from CheckAvailableGroups is not caught and reaches the caller.
        /// </summary>
        public override void ConfigureDeviceGroups()
        {
            try
            {
                CSCUDacqGroupChannelSelectionNet groupSelect = new CSCUDacqGroupChannelSelectionNet(meaDevice);
                // The group list is requested for this connector only, so channelGroup must
                // already be set by Connect.
                List<CDeviceGroupChannelInfoSCUNet> groupInfos = groupSelect.GetDeviceGroupChannelInfos((uint)HeadstageID);
                CheckAvailableGroups(groupInfos);

                foreach (CDeviceGroupChannelInfoSCUNet groupInfo in groupInfos)
                {
                    // The connector's own spike group is matched before the switch, so it always
                    // gets every channel selected.
                    if (groupInfo.GroupID == channelGroup)
                    {
                        //always select all channels on the current headstage group
                        SelectAllChannels(groupInfo, groupSelect);
                    }
                    else
                    {
                        switch (groupInfo.GroupID)
                        {
                            case SCUDacqGroupChannelEnumNet.SCU_ANALOG_IN_DACQ_GROUP:
                                //always select all channels of analog-in
                                SelectAllChannels(groupInfo, groupSelect);
                                break;
                            case SCUDacqGroupChannelEnumNet.SCU_SIDEBANDTTLSC_0:
                                // Only the sideband group matching this SCU is configured; the
                                // other SCU's group is left unchanged, as are group IDs the switch
                                // does not list.
                                if (ScuID == 0)
                                {
                                    //just select SUMTTL channel because there are too many channels
                                    SelectSidebandChannels(groupInfo, groupSelect);
                                }
                                break;
                            case SCUDacqGroupChannelEnumNet.SCU_SIDEBANDTTLSC_1:
                                if (ScuID == 1)
                                {
                                    // just select required channels because there are too many channels
                                    SelectSidebandChannels(groupInfo, groupSelect);
                                }
                                break;
                            case SCUDacqGroupChannelEnumNet.SCU_DIGITAL_IN_DACQ_GROUP:
                                //just select the first GPIO-INPUT channel
                                SelectDigitalInChannel(groupInfo, groupSelect);
                                break;
                            case SCUDacqGroupChannelEnumNet.SCU_PacketFrameContextID:
                                //just select the first channel because non-selected packet frame context counter channels can not be handled
                                SelectPacketFrameContextGroup(groupInfo, groupSelect);
                                break;
                        }
                    }
                }
            }
            catch (CUsbExceptionNet)
            {
            }
            catch (SEHException)
            {
            }
        }

        public override Dictionary<int, int[]> GetChannelData(int rawDataSegmentSize)
        {
            int channelCount;
            // The spike group is recomputed from HeadstageID and ScuID instead of using the cached
            // field, and the returned channel count is discarded.
            return meaDevice.ChannelBlock.GetGroupChannelDataI32(GetDacqGroupForScuHeadstage(), rawDataSegmentSize, out
                channelCount);
        }

        public override Dictionary<int, int[]> GetAnalogInData(int rawDataSegmentSize)
        {
            int channelCount;
            return meaDevice.ChannelBlock.GetGroupChannelDataI32(DacqGroupChannelEnumNet.SCU_ANALOG_IN_DACQ_GROUP, rawDataSegmentSize, out
                channelCount);
        }

        public override Dictionary<int, int[]> GetDigitalData(int rawDataSegmentSize)
        {
            int channelCount;
            return meaDevice.ChannelBlock.GetGroupChannelDataI32(DacqGroupChannelEnumNet.SCU_DIGITAL_IN_DACQ_GROUP, rawDataSegmentSize, out
                channelCount);
        }

        /// <summary>
        /// Picks the sideband group by ScuID and returns null for any ScuID other than 0 or 1, so
        /// callers must handle a null result.
        /// </summary>
        public override Dictionary<int, int[]> GetSidebandData(int rawDataSegmentSize)
        {
            if (ScuID == 0)
            {
                int channelCount;
                return meaDevice.ChannelBlock.GetGroupChannelDataI32(DacqGroupChannelEnumNet.SCU_SIDEBANDTTLSC_0, rawDataSegmentSize, out
                    channelCount);
            }
            else if (ScuID == 1)
            {
                int channelCount;
                return meaDevice.ChannelBlock.GetGroupChannelDataI32(DacqGroupChannelEnumNet.SCU_SIDEBANDTTLSC_1, rawDataSegmentSize, out
                    channelCount);
            }
            return null;
        }

        /// <summary>
        /// Does nothing when the device is null or not connected, and any USB exception is
        /// swallowed, which can leave an output changed partway through the sequence.
        /// </summary>
        public override void DigitalOutStimulatorStartStop(int digitalOutChannel, bool start)
        {
            if (meaDevice != null
                && meaDevice.IsConnected())
            {
                try
                {
                    // Before either branch, the sideband trigger target for this channel is set to
                    // a Low source with the channel itself as input.
                    meaDevice.SetDigitalSource(DigitalTargetEnumNet.SCUD_IOIn_SidebandTriggerSCUD_IOSTIM_DigitalOutOutput_Select, digitalOutChannel, new DigitalSource<SCUDigitalSourceEnumNet>(SCUDigitalSourceEnumNet.SCUDS_Low), digitalOutChannel);
                    if (start)
                    {
                        // Start saves the current stimulus output source, drives a trigger low
                        // then high about 1 ms apart, and restores the saved source and input.
                        meaDevice.GetDigitalSource(DigitalTargetEnumNet.SCUD_IOSTIM_DigitalOutOutput_Select, digitalOutChannel, out DigitalSource<SCUDigitalSourceEnumNet> source, out int input);
                        meaDevice.SetDigitalSource(DigitalTargetEnumNet.SCUD_IOSTIM_DigitalOutOutput_Select, digitalOutChannel, new DigitalSource<SCUDigitalSourceEnumNet>(SCUDigitalSourceEnumNet.SCUDS_TriggerLow), 0);
                        Thread.Sleep(1);
                        meaDevice.SetDigitalSource(DigitalTargetEnumNet.SCUD_IOSTIM_DigitalOutOutput_Select, digitalOutChannel, new DigitalSource<SCUDigitalSourceEnumNet>(SCUDigitalSourceEnumNet.SCUDS_TriggerHigh), 0);
                        Thread.Sleep(1);
                        meaDevice.SetDigitalSource(DigitalTargetEnumNet.SCUD_IOSTIM_DigitalOutOutput_Select, digitalOutChannel, source, input);
                    }
                    else
                    {
                        // Stop does the same on the sideband output target but in the reverse
                        // order, high then low.
                        meaDevice.GetDigitalSource(DigitalTargetEnumNet.SCUD_IOSIDEBAND_DigitalOutOutput_Select, digitalOutChannel, out DigitalSource<SCUDigitalSourceEnumNet> source, out int input);
                        meaDevice.SetDigitalSource(DigitalTargetEnumNet.SCUD_IOSIDEBAND_DigitalOutOutput_Select, digitalOutChannel, new DigitalSource<SCUDigitalSourceEnumNet>(SCUDigitalSourceEnumNet.SCUDS_TriggerHigh), 0);
                        Thread.Sleep(1);
                        meaDevice.SetDigitalSource(DigitalTargetEnumNet.SCUD_IOSIDEBAND_DigitalOutOutput_Select, digitalOutChannel, new DigitalSource<SCUDigitalSourceEnumNet>(SCUDigitalSourceEnumNet.SCUDS_TriggerLow), 0);
                        Thread.Sleep(1);
                        meaDevice.SetDigitalSource(DigitalTargetEnumNet.SCUD_IOSIDEBAND_DigitalOutOutput_Select, digitalOutChannel, source, input);
                    }
                }
                catch (CUsbExceptionNet)
                {
                }
            }
        }

        public override int GetMeaVirtualDeviceOrScuHeadstageConnectorIndex()
        {
            // Returns the connector index set by Connect, which is 0 before any successful
            // connection.
            return HeadstageID;
        }

        /// <summary>
        /// One electrode digit in units of 10^signalExponent V: the headstage's ADC range (µV) over
        /// 2^ADC bits, divided by its gain (per mille).
        /// </summary>
        public override long GetConversionFactor(int signalExponent)
        {
            double microVoltPerDigit = scu.GetHeadstageAdcRangeInMicroVolt((uint)HeadstageID) / Math.Pow(2, scu.GetHeadstageAdcBits((uint)HeadstageID))
                                       / (scu.GetHeadstageGainInPermille((uint)HeadstageID) / 1000.0);
            // For example, a 4096 µV range, 12 bits and a 1000 per-mille gain give 4096 / 4096 /
            // 1.0 = 1 µV per digit; with signalExponent -9 that is 1 * 10^3 = 1000. Results below
            // 0.5 round to 0.
            return (long)Math.Round(microVoltPerDigit * Math.Pow(10, -6 - signalExponent));
        }

        public override int GetADCBits()
        {
            // Bit count of this connector's electrode ADC, read from the SCU on each call.
            return (int)scu.GetHeadstageAdcBits((uint)HeadstageID);
        }

        public override int GetAnalogADCBits()
        {
            // Unlike GetADCBits, this reads the bit count of the analog-in group from the device,
            // not the headstage.
            return meaDevice.GetAdcBits(DacqGroupChannelEnumNet.SCU_ANALOG_IN_DACQ_GROUP);
        }

        #endregion public methods

        #region private methods

        private static void SelectAllChannels(CDeviceGroupChannelInfoSCUNet info, CSCUDacqGroupChannelSelectionNet selection)
        {
            // Builds one true entry per channel; a group that reports zero channels gets an empty
            // selection.
            selection.SetChannelSelection(info.GroupID, Enumerable.Repeat(true, info.ChannelCount).ToArray());
        }

        // The first channel of a sideband group is the summed TTL channel, the one that is read.
        private static void SelectSidebandChannels(CDeviceGroupChannelInfoSCUNet info, CSCUDacqGroupChannelSelectionNet selection)
        {
            selection.SetChannelSelection(info.GroupID, Enumerable.Range(0, info.ChannelCount).Select(i => i == 0).ToArray());
        }

        private static void SelectDigitalInChannel(CDeviceGroupChannelInfoSCUNet info, CSCUDacqGroupChannelSelectionNet selection)
        {
            // Selects only channel 0; for a group of 4 channels the array is true, false, false,
            // false.
            selection.SetChannelSelection(info.GroupID, Enumerable.Range(0, info.ChannelCount).Select(i => i == 0).ToArray());
        }

        private static void SelectPacketFrameContextGroup(CDeviceGroupChannelInfoSCUNet info, CSCUDacqGroupChannelSelectionNet selection)
        {
            // Same mask as the digital-in and sideband helpers: only the first channel is
            // selected.
            selection.SetChannelSelection(info.GroupID, Enumerable.Range(0, info.ChannelCount).Select(i => i == 0).ToArray());
        }

        /// <summary>
        /// Maps connector 0 to 3 and the SCU to a sideband trigger source; any ScuID other than 0
        /// selects the second set, and any other connector throws ArgumentException.
        /// </summary>
        private SCUDigitalSourceEnumNet GetSideband()
        {
            switch (HeadstageID)
            {
                case 0:
                    return ScuID == 0 ? SCUDigitalSourceEnumNet.SCUDS_SidebandTriggerSC0_0 : SCUDigitalSourceEnumNet.SCUDS_SidebandTriggerSC1_0;
                case 1:
                    return ScuID == 0 ? SCUDigitalSourceEnumNet.SCUDS_SidebandTriggerSC0_1 : SCUDigitalSourceEnumNet.SCUDS_SidebandTriggerSC1_1;
                case 2:
                    return ScuID == 0 ? SCUDigitalSourceEnumNet.SCUDS_SidebandTriggerSC0_2 : SCUDigitalSourceEnumNet.SCUDS_SidebandTriggerSC1_2;
                case 3:
                    return ScuID == 0 ? SCUDigitalSourceEnumNet.SCUDS_SidebandTriggerSC0_3 : SCUDigitalSourceEnumNet.SCUDS_SidebandTriggerSC1_3;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// ScuID 0 maps connectors 0 to 3 onto the first four spike groups and any other ScuID maps
        /// them onto the second four, e.g. connector 2 with ScuID 1 gives the HS10 group.
        /// </summary>
        private SCUDacqGroupChannelEnumNet GetDacqGroupForScuHeadstage()
        {
            switch (HeadstageID)
            {
                case 0: return ScuID == 0 ? SCUDacqGroupChannelEnumNet.SCU_HS0_SPIKE_DATA_DACQ_GROUP : SCUDacqGroupChannelEnumNet.SCU_HS8_SPIKE_DATA_DACQ_GROUP;
                case 1: return ScuID == 0 ? SCUDacqGroupChannelEnumNet.SCU_HS1_SPIKE_DATA_DACQ_GROUP : SCUDacqGroupChannelEnumNet.SCU_HS9_SPIKE_DATA_DACQ_GROUP;
                case 2: return ScuID == 0 ? SCUDacqGroupChannelEnumNet.SCU_HS2_SPIKE_DATA_DACQ_GROUP : SCUDacqGroupChannelEnumNet.SCU_HS10_SPIKE_DATA_DACQ_GROUP;
                case 3: return ScuID == 0 ? SCUDacqGroupChannelEnumNet.SCU_HS3_SPIKE_DATA_DACQ_GROUP : SCUDacqGroupChannelEnumNet.SCU_HS11_SPIKE_DATA_DACQ_GROUP;
                default: throw new ArgumentOutOfRangeException("HeadstageID", "Invalid Headstage ID");
            }
        }

        /// <summary>
        /// Checks whether all selected and non-selected channel groups are available.
        /// </summary>
        /// <param name="groupInfos">Information about all the channel groups.</param>
        private void CheckAvailableGroups(List<CDeviceGroupChannelInfoSCUNet> groupInfos)
        {
            // The check applies only once Connect has set the data source to MEASysavik. It
            // requires the spike, analog-in, digital-in, this SCU's sideband and packet-frame
            // groups.
            if (dataSource == DataSourceSettings.enDataSource.MultiwellSysavik
                && (groupInfos.All(x => x.GroupID != channelGroup)
                || groupInfos.All(x => x.GroupID != SCUDacqGroupChannelEnumNet.SCU_ANALOG_IN_DACQ_GROUP)
                || groupInfos.All(x => x.GroupID != SCUDacqGroupChannelEnumNet.SCU_DIGITAL_IN_DACQ_GROUP)
                || groupInfos.All(x => x.GroupID != (ScuID == 0 ? SCUDacqGroupChannelEnumNet.SCU_SIDEBANDTTLSC_0 : SCUDacqGroupChannelEnumNet.SCU_SIDEBANDTTLSC_1))
                || groupInfos.All(x => x.GroupID != SCUDacqGroupChannelEnumNet.SCU_PacketFrameContextID)))
            {
                // Outside the MultiwellSysavik data source no groups are checked, so the exception
                // can only follow a successful Connect.
                throw new ApplicationException("Device error: Not all channel groups are available. Please reboot the device.");
            }
        }

        /// <summary>
        /// Any exception from the query, including a missing HeadstageID on the device, reports the
        /// headstage as unpowered.
        /// </summary>
        internal bool IsHeadstagePowered()
        {
            try
            {
                return IsHeadstagePoweredInternal();
            } catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Any exception from the availability query reports the headstage as not linked.
        /// </summary>
        internal bool IsHeadstageLinked()
        {
            try
            {
                return IsHeadstageAvailableInternal();
            } catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The check and the command run under the device mutex, so they cannot interleave with a
        /// scan or another power call for the same serial; the command is sent only when the
        /// headstage reports as powered.
        /// </summary>
        internal void PowerDownHeadstage()
        {
            scanMutex[HeadstageInfo.Serial].WaitOne();
            if (IsHeadstagePoweredInternal())
                PowerDownHeadstageInternal();
            scanMutex[HeadstageInfo.Serial].ReleaseMutex();
        }

        /// <summary>
        /// Powers up only when the headstage does not already report power; when power commands are
        /// disabled the check reports powered, so nothing is sent.
        /// </summary>
        internal void PowerUpHeadstage()
        {
            scanMutex[HeadstageInfo.Serial].WaitOne();
            if (!IsHeadstagePoweredInternal())
                PowerUpHeadstageInternal();
            scanMutex[HeadstageInfo.Serial].ReleaseMutex();
        }

        private bool IsHeadstagePoweredInternal()
        {
            return IsHeadstagePoweredInternal(HeadstageID);
        }

        private bool IsHeadstagePoweredInternal(int headstageID)
        {
            return IsHeadstagePoweredInternal(scu, headstageID);
        }

        private static bool IsHeadstagePoweredInternal(CSCUFunctionNet scuFunc, int headstageID)
        {
            // on MEA-Mini prior FW 3.1.x SC_IsHSPowered returns always false
            return !MultiwellDataSource.UsePowerCommands || scuFunc.IsHSPowered((uint)headstageID);
        }

        private bool IsHeadstageAvailableInternal()
        {
            return IsHeadstageAvailableInternal(HeadstageID);
        }

        private bool IsHeadstageAvailableInternal(int headstageID)
        {
            return IsHeadstageAvailableInternal(scu, headstageID);
        }

        private static bool IsHeadstageAvailableInternal(CSCUFunctionNet scuFunc, int headstageID)
        {
            // With power commands disabled the headstage always counts as available, which makes
            // Connect's wait loop end at once.
            return !MultiwellDataSource.UsePowerCommands || scuFunc.IsHeadstageAvailable((uint)headstageID);
        }

        private void PowerDownHeadstageInternal()
        {
            PowerDownHeadstageInternal(HeadstageID);
        }

        private void PowerDownHeadstageInternal(int headstageID)
        {
            PowerDownHeadstageInternal(scu, headstageID);
        }

        private static void PowerDownHeadstageInternal(CSCUFunctionNet scuFunc, int headstageID)
        {
            // do not power down if switching off the power commands brings some failures
            if (MultiwellDataSource.UsePowerCommands)
            {
                // Switching off happens only through this call, and only while power commands are
                // enabled.
                scuFunc.PowerHS((uint)headstageID, false);
            }
        }

        private void PowerUpHeadstageInternal()
        {
            PowerUpHeadstageInternal(HeadstageID);
        }

        private void PowerUpHeadstageInternal(int headstageID)
        {
            PowerUpHeadstageInternal(scu, headstageID);
        }

        private static void PowerUpHeadstageInternal(CSCUFunctionNet scuFunc, int headstageID)
        {
            if (MultiwellDataSource.UsePowerCommands)
            {
                // Switching on happens only through this call, and only while power commands are
                // enabled.
                scuFunc.PowerHS((uint)headstageID, true);
            }
        }

        internal bool GetPowerStateAtStartup(int headstageID)
        {
            // Not gated by UsePowerCommands and not guarded by the device mutex; the argument is a
            // connector index, not necessarily this instance's HeadstageID.
            return scu.GetHeadstagePowerStateAtStart((uint)headstageID);
        }

        internal void SetPowerStateAtStartup(int headstageID, bool powerStateAtStartup)
        {
            // Writes the start-up power setting for any connector index through this instance's
            // SCU wrapper, without taking the device mutex.
            scu.SetHeadstagePowerStateAtStart((uint)headstageID, powerStateAtStartup);
        }

        internal void PowerHeadstageAndWaitIfNecessary()
        {
            // Uses the HeadstageInfo stored by Connect, so it needs a successful Connect first.
            PowerHeadstageAndWaitIfNecessary(HeadstageInfo);
        }

        #endregion private methods
    }
}
