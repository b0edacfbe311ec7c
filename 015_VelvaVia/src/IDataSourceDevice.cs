using GalmeNex;
using Branelor.DeviceTools;
using System.Collections.Generic;


namespace VelvaVia
{
    /// <summary>
    /// Internal hardware access behind a data source.
    /// </summary>
    interface IDataSourceDevice
    {
        bool IsConnected { get; }

        IFilterConfig FilterConfig { get; }
        /// <summary>
        /// Connector configuration creation. Assumes that UpdateConfigurationState() was called before when needed
        /// </summary>
        bool Connect(InfoHeadstage headstageInfo);
        
        void ConfigureDeviceGroups();

        /// <summary>
        /// The factor depends on the signal exponent passed in.
        /// </summary>
        long GetConversionFactor(int signalExponent);
        /// <param name="rawDataSegmentSize">The number of samples of a raw data segment (NOT of a frame!), e.g. 64 (if segment is 640Bytes/channel)</param>
        Dictionary<int, int[]> GetChannelData(int rawDataSegmentSize);
        /// <summary>
        /// These take the same raw segment size as GetChannelData and return data per key in the
        /// same dictionary form.
        /// </summary>
        Dictionary<int, int[]> GetAnalogInData(int rawDataSegmentSize);
        Dictionary<int, int[]> GetDigitalData(int rawDataSegmentSize);
        Dictionary<int, int[]> GetSidebandData(int rawDataSegmentSize);

        DeviceResult DownloadDigitalOutStimulatorData(int digitalOutChannel, long pulseDuration);

        void DigitalOutStimulatorStartStop(int digitalOutChannel, bool start);

        int GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();

        int GetADCBits();

        int GetAnalogADCBits();
    }
}
