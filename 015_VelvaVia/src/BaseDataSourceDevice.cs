using System;
using System.Collections.Generic;
using System.Linq;
using X = VelvaVia;
using GalmeNex;
using Branelor.DeviceTools;
using Branelor.Usb;

namespace VelvaVia
{
    // Base abstract class for all data source devices. Derived devices are for example:
    // MEA, SCU 8/32, SCU 64, ...
    internal abstract class BaseDataSourceDevice : IDataSourceDevice
    {
        #region Fields

        // The MEA device used for getting the data.
        protected readonly CMultiwellDeviceNet meaDevice;

        // We need to know which kind of data we want to read.
        protected GalmeNex.DataSourceSettings.enDataSource dataSource;

        #endregion


        #region Constructors and destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseDataSourceDevice"/> class.
        /// </summary>
        /// <param name="meaDevice">The MEA device to use for getting the data.</param>
        protected BaseDataSourceDevice(CMultiwellDeviceNet meaDevice)
        {
            this.meaDevice = meaDevice;
        }

        #endregion


        #region IDataSourceDevice Members

        public IFilterConfig FilterConfig { get; protected set; }


        public bool IsConnected { get; protected set; }


        public abstract bool Connect(GalmeNex.InfoHeadstage headstageInfo);


        public abstract void ConfigureDeviceGroups();


        public abstract long GetConversionFactor(int signalExponent);


        public abstract int GetADCBits();


        public abstract int GetAnalogADCBits();


        public abstract Dictionary<int, int[]> GetChannelData(int rawDataSegmentSize);


        public abstract Dictionary<int, int[]> GetAnalogInData(int rawDataSegmentSize);


        public abstract Dictionary<int, int[]> GetDigitalData(int rawDataSegmentSize);


        public abstract Dictionary<int, int[]> GetSidebandData(int rawDataSegmentSize);


        public abstract void DigitalOutStimulatorStartStop(int digitalOutChannel, bool start);

        
        public DeviceResult DownloadDigitalOutStimulatorData(int digitalOutChannel, long pulseDuration)
        {
            DeviceResult result = DeviceResult.CreateOkResult();

            // The pulse is low for one second, high for pulseDuration, and then low for one
            // second. Durations are given in microseconds and are divided down to milliseconds
            // before sending.
            if ((meaDevice != null) && meaDevice.IsConnected())
            {
                int[] levels =
                {
                    0, // for low level at beginning of pulse
                    1, // for high level
                    0  // for low level at end of pulse 
                };

                ulong[] times =
                {
                    1000000, // one second (low level at beginning of pulse)
                    (ulong)pulseDuration, // pulse duration (high level)
                    1000000  // one second (low level at end of pulse)
                };

                // Convert time array values from microseconds to milliseconds.
                for (int i = 0; i < times.Length; i++)
                    times[i] /= 1000;

                try
                {
                    CDigOutStimulatorFunctionNet stimFunc = new CDigOutStimulatorFunctionNet(meaDevice);
                    stimFunc.ClearChannel(digitalOutChannel);
                    CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData channelData = stimFunc.PrepareChannelData(levels, times);
                    stimFunc.SendChannelData(digitalOutChannel, channelData);
                    // Dispose is skipped when a call above throws, because it is not in a finally
                    // block.
                    stimFunc.Dispose();
                }
                catch (CUsbExceptionNet ex)
                {
                    result = DeviceResult.CreateFailResult("Error DownloadDigitalOutStimulatorData: " + ex.Message);
                }
            }

            // A disconnected device overrides any earlier result. A null device leaves the result
            // as OK.
            if ((meaDevice != null) && (!meaDevice.IsConnected()))
            {
                result = DeviceResult.CreateFailResult("Device is not connected");
            }

            return result;
        }


        public abstract int GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();

        #endregion
    }
}
