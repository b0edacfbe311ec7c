/*
 * Declares the top-level device contract: listing available multiwell, Sysavik and LED stimulator
 * devices, connecting or disconnecting a headstage or LED stimulator with an optional firmware
 * check, and reaching the data source, stimulator, plate handler, temperature and LED stimulator
 * modules. Device arrival or removal, connection state changes and USB information are reported
 * through the three events.
 */
using Branelor.DeviceTools;
using GalmeNex;
using System;
using System.Collections.Generic;
using Branelor.Usb;

namespace VelvaVia
{
    public interface IVelvaVia
    {
        bool IsConnected { get; }

        InfoHeadstage SelectedHeadstageInfo { get; }

        List<InfoHeadstage> AvailableMultiwellDevices { get; }

        List<InfoHeadstage> AvailableSysavikDevices { get; }

        /// <summary>
        /// LED stimulators are listed as plain strings rather than headstage info objects, matching
        /// the serial number string that ConnectLedStimulator takes.
        /// </summary>
        List<string> AvailableMultiwellLedStimDevices { get; }

        #region Optional module accessors
        IDataSource DataSource { get; }

        IStimulator Stimulator { get; }

        IPlateHandler PlateHandler { get; }

        ITemperatureControl TemperatureControl { get; }

        ILedStimulator LedStimulator { get; }

        #endregion

        #region Events

        event EventHandler<VelvaVia.ArrivalRemovalEventArgs> EvtDeviceArrivalRemoval;

        event EventHandler<VelvaVia.ConnectionStateEventArgs> EvtConnectionState;

        event EventHandler<VelvaVia.UsbInfoEventArgs> EvtUsbInfo;
        #endregion

        void Initialize();

        bool UpdateableDevice(InfoHeadstage headstageInfo);
        bool HasValidFirmware(InfoHeadstage headstageInfo, string firmwarePath = "");

        /// <summary>
        /// Actually performs a firmware upgrade
        /// </summary>
        bool PreMultiwellDeviceUpgrade(InfoHeadstage headstageInfo, string firmwarePath = "");
        void Connect(InfoHeadstage headstageInfo, bool checkForFirmwareUpdate, string firmwarePath = "");

        /// <summary>
        /// The flag lets a caller mark a disconnect that comes from the device being removed, as
        /// opposed to one the caller requested.
        /// </summary>
        void Disconnect(bool fromDeviceRemove = false);
        
        void ConnectLedStimulator(string serialNumber, bool checkForFirmwareUpdate, string firmwarePath = "");

        void DisconnectLedStimulator();

        void SetDataSource(DataSourceSettings.enDataSource source);

        void SetDigitalOutBit(int instanceIndex);
    }
}
