/*
 * Adapts a multiwell MEA device to the base data-source contract. Connect stops acquisition,
 * builds a default filter config and records the data source kind. ConfigureDeviceGroups then
 * checks that every needed channel group exists and selects channels group by group. The Get*Data
 * methods each read one group from the device's channel block per segment.
 * DigitalOutStimulatorStartStop pulses a parallel-out target by briefly swapping its digital
 * sources. CheckAvailableGroups only validates once Connect has set dataSource to MultiwellMEA, so
 * Connect is expected to run before ConfigureDeviceGroups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using X = VelvaVia;
using GalmeNex;
using Branelor.DeviceTools;
using Branelor.Usb;
using Branelor.RawDataFileIO;

namespace VelvaVia
{
    // A data source device class for MEA multiwell plates.
    internal partial class MultiwellMeaDataSourceDevice : BaseDataSourceDevice
    {
        #region Constants

        // Digital target driven by the digital out stimulator.
        private const DigitalTargetEnumNet DigitalOutTarget = (DigitalTargetEnumNet)3014680;

        // Digital target for setting the parallel out bits.
        private const DigitalTargetEnumNet ParallelOutSetTarget = (DigitalTargetEnumNet)3014784;

        // Digital target for resetting the parallel out bits.
        private const DigitalTargetEnumNet ParallelOutResetTarget = (DigitalTargetEnumNet)3014785;

        // Digital source connecting the stimulator to the digital out target.
        private const MEA2100DigitalSourceEnumNet StimulatorSource = (MEA2100DigitalSourceEnumNet)320;

        // Digital sources toggled for triggering the parallel out targets.
        private const MEA2100DigitalSourceEnumNet TriggerSourceA = (MEA2100DigitalSourceEnumNet)98;
        private const MEA2100DigitalSourceEnumNet TriggerSourceB = (MEA2100DigitalSourceEnumNet)99;

        #endregion


        #region Constructors and destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiwellMeaDataSourceDevice"/> class.
        /// </summary>
        /// <param name="meaDevice">The MEA device to use for getting the data.</param>
        public MultiwellMeaDataSourceDevice(CMultiwellDeviceNet meaDevice)
            : base (meaDevice)
        {
        }

        #endregion


        #region IDataSourceDevice Members

        /// <summary>
        /// Connects to the MEA device. Headstage information is not needed for the MEA device.
        /// </summary>
        /// <param name="headstageInfo">Headstage information (is not needed for the MEA device).</param>
        /// <returns>a boolean</returns>
        public override bool Connect(GalmeNex.InfoHeadstage headstageInfo)
        {
            // IsConnected is set before the device calls below, so it is already true if one of
            // them throws.
            IsConnected = true;
            // Any running data acquisition is stopped before the filter config is created and set
            // to its defaults.
            meaDevice.StopDacq();
            FilterConfig = new MultiwellFilterConfig(meaDevice);
            FilterConfig.InitializeToDefault();
            // CheckAvailableGroups validates only for this value, so the group check in
            // ConfigureDeviceGroups takes effect only after this line has run.
            dataSource = GalmeNex.DataSourceSettings.enDataSource.MultiwellMEA;

            return true;
        }


        /// <summary>
        /// Configures the device groups for each device.
        /// </summary>
        public override void ConfigureDeviceGroups()
        {
            // CUsbExceptionNet and SEHException are swallowed, which can leave the selection
            // partly applied without any report; the ApplicationException from
            // CheckAvailableGroups is not caught and reaches the caller.
            try
            {
                // Get group channel selections
                CDacqGroupChannelSelectionNet groupChannelSelection = new CDacqGroupChannelSelectionNet(meaDevice);
                List<CDeviceGroupChannelInfoNet> groupInfos = groupChannelSelection.GetDeviceGroupChannelInfos(0);

                // Runs before any selection, so a missing group throws with no channel selection
                // changed.
                CheckAvailableGroups(groupInfos);

                foreach (CDeviceGroupChannelInfoNet info in groupInfos)
                {
                    // Groups not named below keep whatever selection the device already has.
                    switch (info.GroupID)
                    {
                        case DacqGroupChannelEnumNet.Electrode: // Electrode data
                        case DacqGroupChannelEnumNet.AnalogIn:  // AD-converted analog input
                        case DacqGroupChannelEnumNet.Sideband:  // Sideband
                            SelectAllChannels(info, groupChannelSelection);
                            break;

                        case DacqGroupChannelEnumNet.GroupDigitalIO: // Group digital input and output
                            SelectDigitalInChannel(info, groupChannelSelection);
                            break;

                        case DacqGroupChannelEnumNet.BuiltInInformation: // Special header and additional packet information
                            SelectPacketFrameContextGroup(info, groupChannelSelection);
                            break;
                    }
                }
            }
            catch (CUsbExceptionNet)
            {
                // ignore exception
            }
            catch (SEHException)
            {
                // ignore exception
            }
        }


        public override Dictionary<int, int[]> GetChannelData(int rawDataSegmentSize)
        {
            // The segment size returned through the out parameter is discarded, and the dictionary
            // is passed on as the channel block gives it.
            return meaDevice.ChannelBlock.GetGroupChannelDataI32(DacqGroupChannelEnumNet.Electrode, rawDataSegmentSize, out int segmentSizeParam);
        }


        public override Dictionary<int, int[]> GetAnalogInData(int rawDataSegmentSize)
        {
            return meaDevice.ChannelBlock.GetGroupChannelDataI32(DacqGroupChannelEnumNet.AnalogIn, rawDataSegmentSize, out int segmentSizeParam);
        }


        public override Dictionary<int, int[]> GetDigitalData(int rawDataSegmentSize)
        {
            Dictionary<int, int[]> rawData = meaDevice.ChannelBlock.GetGroupChannelDataI32(DacqGroupChannelEnumNet.GroupDigitalIO, rawDataSegmentSize, out int segmentSizeParam);
            Dictionary<int, int[]> splittedData = new Dictionary<int, int[]>();

            // If the device returns no digital entry, the result is an empty dictionary rather
            // than null.
            if (rawData.Count > 0)
            {
                // Only the first entry is read, which matches SelectDigitalInChannel selecting
                // just channel 0.
                int[] arrIn = rawData.First().Value;
                int[] digValue = new int[arrIn.Length];
                int[] digState = new int[arrIn.Length];

                for (int i = 0; i < arrIn.Length; i++)
                {
                    // A sample of 0x00050003 gives value 5 and state 3; because the shift is
                    // arithmetic, a sample with bit 31 set gives a negative value.
                    digValue[i] = arrIn[i] >> 16;   // digital port value
                    digState[i] = arrIn[i] & 0xFFFF;  // digital port state
                }

                // Key 0 holds the port values and key 1 holds the port states, whatever key the
                // device used.
                splittedData.Add(0, digValue);
                splittedData.Add(1, digState);
            }

            return splittedData;
        }


        public override Dictionary<int, int[]> GetSidebandData(int rawDataSegmentSize)
        {
            return meaDevice.ChannelBlock.GetGroupChannelDataI32(DacqGroupChannelEnumNet.Sideband, rawDataSegmentSize, out int segmentSizeParam);
        }


        public override void DigitalOutStimulatorStartStop(int digitalOutChannel, bool start)
        {
            if ((meaDevice != null) && meaDevice.IsConnected())
            {
                try
                {
                    // The stimulator source is routed to the digital-out target on the same bit as
                    // the channel, whether starting or stopping.
                    meaDevice.SetDigitalSource(DigitalOutTarget, digitalOutChannel, new DigitalSource<MEA2100DigitalSourceEnumNet>(StimulatorSource), digitalOutChannel);

                    DigitalSource<MEA2100DigitalSourceEnumNet> sourceTags;
                    int sourceBit;
                    if (start)
                    {
                        // The current source of the set target is saved so it can be restored
                        // after the toggle.
                        meaDevice.GetDigitalSource<MEA2100DigitalSourceEnumNet>(ParallelOutSetTarget, digitalOutChannel, out sourceTags, out sourceBit);
                        // Start switches source A then B, while stop uses the reverse order B then
                        // A. The 1 ms sleeps keep each source in place for at least one timer
                        // tick.
                        meaDevice.SetDigitalSource(ParallelOutSetTarget, digitalOutChannel, new DigitalSource<MEA2100DigitalSourceEnumNet>(TriggerSourceA), 0);
                        Thread.Sleep(1);
                        meaDevice.SetDigitalSource(ParallelOutSetTarget, digitalOutChannel, new DigitalSource<MEA2100DigitalSourceEnumNet>(TriggerSourceB), 0);
                        Thread.Sleep(1);
                        // Restores the saved source, so the set target ends up routed as it was
                        // before the call.
                        meaDevice.SetDigitalSource(ParallelOutSetTarget, digitalOutChannel, sourceTags, sourceBit);
                    }
                    else
                    {
                        meaDevice.GetDigitalSource<MEA2100DigitalSourceEnumNet>(ParallelOutResetTarget, digitalOutChannel, out sourceTags, out sourceBit);
                        meaDevice.SetDigitalSource(ParallelOutResetTarget, digitalOutChannel, new DigitalSource<MEA2100DigitalSourceEnumNet>(TriggerSourceB), 0);
                        Thread.Sleep(1);
                        meaDevice.SetDigitalSource(ParallelOutResetTarget, digitalOutChannel, new DigitalSource<MEA2100DigitalSourceEnumNet>(TriggerSourceA), 0);
                        Thread.Sleep(1);
                        meaDevice.SetDigitalSource(ParallelOutResetTarget, digitalOutChannel, sourceTags, sourceBit);
                    }
                }
                catch (CUsbExceptionNet)
                {
                    // ignore exception
                }
            }

        }


        public override int GetMeaVirtualDeviceOrScuHeadstageConnectorIndex()
        {
            // This device always reports connector index 0.
            return 0;
        }


        /// <summary>
        /// One electrode digit in units of 10^signalExponent V; the device gives it in µV.
        /// </summary>
        public override long GetConversionFactor(int signalExponent)
        {
            // The µV-per-digit value is scaled by 10^(-6-signalExponent) and rounded. For example,
            // 0.1 µV with signalExponent -12 gives 0.1 × 10^6 = 100000 pV per digit. With
            // signalExponent -6 the same resolution rounds to 0.
            return (long)Math.Round(meaDevice.GetResolutionPerDigitInMicroVolt(DacqGroupChannelEnumNet.Electrode) * Math.Pow(10, -6 - signalExponent));
        }


        public override int GetADCBits()
        {
            // Uses the electrode group, while GetAnalogADCBits queries the analog-in group.
            return meaDevice.GetAdcBits(DacqGroupChannelEnumNet.Electrode);
        }


        public override int GetAnalogADCBits()
        {
            return meaDevice.GetAdcBits(DacqGroupChannelEnumNet.AnalogIn);
        }

        #endregion


        #region Private methods

        private static void SelectAllChannels(CDeviceGroupChannelInfoNet info, CDacqGroupChannelSelectionNet selection)
        {
            // Selects every channel in the group; a ChannelCount of 0 sends an empty selection.
            selection.SetChannelSelection(info.GroupID, Enumerable.Repeat(true, info.ChannelCount).ToArray());
        }

        // Only the first channel of the group is acquired; GetDigitalData reads only that one.
        private static void SelectDigitalInChannel(CDeviceGroupChannelInfoNet info, CDacqGroupChannelSelectionNet selection)
        {
            // A ChannelCount of 3 gives [true, false, false].
            selection.SetChannelSelection(info.GroupID, Enumerable.Range(0, info.ChannelCount).Select(i => i == 0).ToArray());
        }

        // Only the first packet frame context channel is acquired.
        private static void SelectPacketFrameContextGroup(CDeviceGroupChannelInfoNet info, CDacqGroupChannelSelectionNet selection)
        {
            selection.SetChannelSelection(info.GroupID, Enumerable.Range(0, info.ChannelCount).Select(i => i == 0).ToArray());
        }

        private void CheckAvailableGroups(List<CDeviceGroupChannelInfoNet> groupInfos)
        {
            if (dataSource == DataSourceSettings.enDataSource.MultiwellMEA)
            {
                // All() is true on an empty list, so an empty group list also throws.
                if (groupInfos.All(x => x.GroupID != DacqGroupChannelEnumNet.Electrode) ||
                    groupInfos.All(x => x.GroupID != DacqGroupChannelEnumNet.AnalogIn) ||
                    groupInfos.All(x => x.GroupID != DacqGroupChannelEnumNet.GroupDigitalIO) ||
                    groupInfos.All(x => x.GroupID != DacqGroupChannelEnumNet.Sideband) ||
                    groupInfos.All(x => x.GroupID != DacqGroupChannelEnumNet.BuiltInInformation))
                {
                    throw new ApplicationException("Device error: Not all channel groups are available. Please reboot the device.");
                }
            }
        }

        #endregion
    }
}
