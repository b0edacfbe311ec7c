/*
 * Manages a family of USB multiwell instruments. It scans the USB list for three product IDs under
 * one vendor ID, keeps lists of available devices and headstages, and connects the data source,
 * stimulator, temperature control and LED stimulator components to a chosen device. Connect and
 * ConnectLedStimulator pick a device by serial from lists that UpdateDeviceList rebuilds, check
 * firmware, connect the components and publish the shared connectionStates dictionary through
 * EvtConnectionState. USB arrival and removal callbacks refresh those lists and raise
 * EvtDeviceArrivalRemoval, and the firmware restart path also listens to that event while it waits
 * for a device to return. Disconnect and SetDataSource reset the selection fields and connection
 * flags that all these paths share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Branelor.DataStream;
using WelviNia;
using Branelor.Usb;
using GalmeNex;
using Branelor.DeviceTools;


namespace VelvaVia
{
   /// <summary>
   /// Owns one instance of each component and passes itself to each of them on construction. The
   /// components and the USB list live as long as this object, and Dispose releases the USB list.
   /// </summary>
   public class VelvaVia : IDisposable, IVelvaVia
   {
      #region public types

      /// <summary>
      /// Per-component state stored in connectionStates. A component starts as Disconnected and is
      /// set to Connected only after its own connect call succeeds.
      /// </summary>
      public enum enConnectionState
      {
         Disconnected = 0,
         Connected
      }


      /// <summary>
      /// The Selected* values are used only when the arriving or leaving entry has the same vendor
      /// ID, product ID and serial as the device currently selected. Every other matching entry
      /// reports the plain DeviceArrived or DeviceRemoved value.
      /// </summary>
      public enum enDeviceArrivalRemoval
      {
         DeviceArrived = 0,
         DeviceRemoved,
         SelectedDeviceArrived,
         SelectedDeviceRemoved
      }


      /// <summary>
      /// Derived from the USB product ID by GetEnDeviceType. Unknown covers null entries and any ID
      /// that matches none of the three constants.
      /// </summary>
      public enum enDeviceType
      {
         MultiwellMEA = 0,
         MultiwellLedStim,
         MultiwellSysavik,
         Unknown,
      }


      /// <summary>
      /// The explicit values are the keys of connectionStates. The constructor and
      /// ResetMultiwellConnectionStates together make sure all five keys exist before any indexer
      /// read.
      /// </summary>
      public enum enXpressComponent
      {
         DataSource = 0,
         Stimulator = 1,
         PlateHandler = 2,
         TemperatureControl = 3,
         LedStimulator = 4
      }


      public class ArrivalRemovalEventArgs : EventArgs
      {
         /// <summary>
         /// The optional arguments default to null serials and a connector index of -1. Removal
         /// events and LED stimulator arrivals keep these defaults. Multiwell arrivals pass empty
         /// strings and 0 when no headstage is selected.
         /// </summary>
         public ArrivalRemovalEventArgs(Int64 dateTimeTick,
                                        enDeviceType device,
                                        enDeviceArrivalRemoval arrivalRemovalState,
                                        string message,
                                        string deviceSerial,
                                        string scuSerial = null,
                                        string sysavikSerial = null,
                                        int sysavikConnectorIndex = -1)
         {
            DateTimeTick = dateTimeTick;

            ArrivalRemovalState = arrivalRemovalState;
            Message = message;

            DeviceSerial = deviceSerial;
            ScuSerial = scuSerial;
            SysavikSerial = sysavikSerial;
            SysavikConnectorIndex = sysavikConnectorIndex;
            Device = device;
         }

         public string SysavikSerial { get; }
         public int SysavikConnectorIndex { get; }
         public Int64 DateTimeTick { get; }
         public enDeviceArrivalRemoval ArrivalRemovalState { get; }
         public enDeviceType Device { get; }
         public string Message { get; }
         public string DeviceSerial { get; }
         public string ScuSerial { get; }
      }


      public class ConnectionStateEventArgs : EventArgs
      {
         /// <summary>
         /// True only if every component relevant to the event source is connected. For multiwell
         /// connects this is IsConnected, and for LED connects it is the LED stimulator's own flag.
         /// </summary>
         public bool AllComponentsConnected { get; }
         /// <summary>
         /// The live connectionStates dictionary of the sender, not a copy, so a receiver that
         /// keeps it sees later changes.
         /// </summary>
         public Dictionary<enXpressComponent, enConnectionState> ConnectionStates { get; }
         public enDeviceType ConnectionDevice { get; }
         public ConnectionStateEventArgs(Dictionary<enXpressComponent, enConnectionState> connectionStates,
                                         bool allComponentsConnected,
                                         enDeviceType connectionDevice)
         {
            ConnectionStates = connectionStates;
            AllComponentsConnected = allComponentsConnected;
            ConnectionDevice = connectionDevice;
         }

      }


      public class UsbInfoEventArgs : EventArgs
      {
         public enum enUsbSpeed
         {
            UnknownSpeed = 0,
            LowSpeed,
            FullSpeed,
            HighSpeed,
            SuperSpeed
         }

         public enum enUsbVendorId
         {
            Unknown = 0,
            None,
            Renesas,
            ASMedia,
            Intel
         }

         #region constructor

         /// <summary>
         /// Maps the library enums to the local ones by member name, not by numeric value. A vendor
         /// value whose name is "Intel" becomes enUsbVendorId.Intel whatever its number is. A name
         /// missing from the local enum makes Enum.Parse throw ArgumentException.
         /// </summary>
         public UsbInfoEventArgs(UsbVendorIdEnumNet usbVendorEnum,
                                 string usbVendorName,
                                 BranelorUsbSpeedEnumNet speedEnum)
         {
            UsbVendorEnum = (enUsbVendorId)Enum.Parse(typeof(enUsbVendorId),
                                                      usbVendorEnum.ToString());
            UsbVendorName = usbVendorName;

            UsbSpeed = (enUsbSpeed)Enum.Parse(typeof(enUsbSpeed),
                                              speedEnum.ToString());
         }

         #endregion

         public enUsbVendorId UsbVendorEnum { get; }
         public string UsbVendorName { get; }
         public enUsbSpeed UsbSpeed { get; }

         /// <summary>
         /// Gives a readable label for each defined speed. Any value outside the enum, which a cast
         /// could produce, reaches the default branch and throws.
         /// </summary>
         public string UsbSpeedName
         {
            get
            {
               switch (UsbSpeed)
               {
                  case enUsbSpeed.UnknownSpeed:
                     return "Unknown";

                  case enUsbSpeed.LowSpeed:
                     return "Low Speed (USB 1.0, 0.15 MB/s)";

                  case enUsbSpeed.FullSpeed:
                     return "Full Speed (USB 1.0, 1 MB/s)";

                  case enUsbSpeed.HighSpeed:
                     return "Hi-Speed (USB 2.0, 40 MB/s)";

                  case enUsbSpeed.SuperSpeed:
                     return "SuperSpeed (USB 3.0, 300 MB/s)";

                  default:
                     throw new ArgumentOutOfRangeException();
               }
            }
         }
      }

      #endregion public types


      #region public

      #region event

      /// <summary>
      /// Event is raised if Mea2100 USB devices are connected or disconnected while the program is running.
      /// </summary>
      public event EventHandler<ArrivalRemovalEventArgs> EvtDeviceArrivalRemoval;

      /// <summary>
      /// Event is raised when the connection state is changed.
      /// </summary>
      public event EventHandler<ConnectionStateEventArgs> EvtConnectionState;

      /// <summary>
      /// Event is raised if USB informations are available.
      /// </summary>
      public event EventHandler<UsbInfoEventArgs> EvtUsbInfo;

      #endregion

      /// <summary>
      /// Tracks only the multiwell connection, whether through a device or a replay file. The LED
      /// stimulator has its own IsConnected flag.
      /// </summary>
      public bool IsConnected { get; private set; }

      /// <summary>
      /// The headstage description passed to the last Connect that found a matching device. It is
      /// cleared on each new connect attempt, on SetDataSource for multiwell sources and on
      /// firmware rejection.
      /// </summary>
      public InfoHeadstage SelectedHeadstageInfo { get; private set; }

      /// <summary>
      /// One InfoHeadstage per MEA device, built from the serial alone. UpdateDeviceList rebuilds
      /// it on every refresh.
      /// </summary>
      public List<InfoHeadstage> AvailableMultiwellDevices { get; }
      /// <summary>
      /// One entry per headstage found on sysavik boxes, so one box can appear several times with
      /// different headstage serials and connector indexes.
      /// </summary>
      public List<InfoHeadstage> AvailableSysavikDevices { get; }
      public List<string> AvailableMultiwellLedStimDevices { get; }

      /// <summary>
      /// Replaced by SetDataSource when switching between replay and multiwell sources. The other
      /// components keep the instance they received from the constructor.
      /// </summary>
      public IDataSource DataSource { get; private set; }

      public IStimulator Stimulator { get; }
      public IPlateHandler PlateHandler { get; }
      public ITemperatureControl TemperatureControl { get; }
      public ILedStimulator LedStimulator { get; }

      #endregion public

      #region internal

      /// <summary>
      /// Null-safe check that compares vendor and product ID against the constants below. The two
      /// checks that follow differ only in the product ID they compare.
      /// </summary>
      internal static bool IsMultiwellMeaDevice(CBranelorUsbListEntryNet device)
      {
         return device != null &&
                (int)device.DeviceId.IdVendor == vendorId &&
                (int)device.DeviceId.IdProduct == productIdMultiwellMea;
      }

      internal static bool IsMultiwellSysavikDevice(CBranelorUsbListEntryNet device)
      {
         return device != null &&
                (int)device.DeviceId.IdVendor == vendorId &&
                (int)device.DeviceId.IdProduct == productIdMultiwellSysavik;
      }

      internal static bool IsMultiwellLedStimDevice(CBranelorUsbListEntryNet device)
      {
         return device != null &&
                (int)device.DeviceId.IdVendor == vendorId &&
                (int)device.DeviceId.IdProduct == productIdMultiwellLedStim;
      }

      /// <summary>
      /// Tests the three product IDs in a fixed order. A null entry falls through every test and
      /// returns Unknown.
      /// </summary>
      internal static enDeviceType GetEnDeviceType(CBranelorUsbListEntryNet device)
      {
         if (IsMultiwellMeaDevice(device))
            return enDeviceType.MultiwellMEA;

         if (IsMultiwellSysavikDevice(device))
            return enDeviceType.MultiwellSysavik;

         if (IsMultiwellLedStimDevice(device))
            return enDeviceType.MultiwellLedStim;

         return enDeviceType.Unknown;
      }

      #endregion internal

      #region private

      /// <summary>
      /// USB vendor and product IDs used by the Is... checks. All three device kinds share the
      /// vendor ID and differ only by product ID.
      /// </summary>
      private const int vendorId = 0x1E26;
      private const int productIdMultiwellMea = 0xC544;
      private const int productIdMultiwellSysavik = 0xC54A;
      private const int productIdMultiwellLedStim = 0xC260;

      /// <summary>
      /// The USB entry of the multiwell device chosen by Connect. Other methods rely on it being
      /// non-null while IsConnected is true for a device source.
      /// </summary>
      private CBranelorUsbListEntryNet selectedMultiwellDevice;
      private CBranelorUsbListEntryNet selectedMultiwellLedStimDevice;

      /// <summary>
      /// The USB list whose DeviceArrival and DeviceRemoval callbacks drive the arrival and removal
      /// handling. Dispose releases it.
      /// </summary>
      private readonly CBranelorUsbListNet usbList = new CBranelorUsbListNet(DeviceEnumNet.BRANELOR_DEVICE_USB);
      /// <summary>
      /// Holds only MEA entries. Sysavik boxes go into multiwellSysavikDeviceList, and LED
      /// stimulators go into multiwellLedStimDeviceList.
      /// </summary>
      private readonly List<CBranelorUsbListEntryNet> multiwellDeviceList = new List<CBranelorUsbListEntryNet>();
      /// <summary>
      /// Each tuple pairs a sysavik box with the headstage settings found on it by the headstage
      /// scan.
      /// </summary>
      private readonly List<Tuple<CBranelorUsbListEntryNet, List<Me2100HeadstageSetting>>> multiwellSysavikDeviceList = new List<Tuple<CBranelorUsbListEntryNet, List<Me2100HeadstageSetting>>>();
      private readonly List<CBranelorUsbListEntryNet> multiwellLedStimDeviceList = new List<CBranelorUsbListEntryNet>();

      /// <summary>
      /// Shared by every connect and disconnect path and passed by reference in
      /// ConnectionStateEventArgs.
      /// </summary>
      private readonly Dictionary<enXpressComponent, enConnectionState> connectionStates
         = new Dictionary<enXpressComponent, enConnectionState>();

      /// <summary>
      /// Set only while RestartWithWaitOnMultiwell is waiting. The arrival handler completes it
      /// when the restarted device reappears.
      /// </summary>
      private TaskCompletionSource<bool> restartComplete;
      /// <summary>
      /// While true, arrival and removal callbacks return early, so the device lists are not
      /// rebuilt while the firmware update runs.
      /// </summary>
      private bool updatingFirmware;
      private bool disposed;

      #endregion private

      #region constructor and destructor

      public VelvaVia()
      {
         // Sets up the object in a fixed order. Components are created first so that the plate
         // event can be subscribed to. Then the connection states are seeded, and the device lists
         // are filled last.
         IsConnected = false;

         AvailableMultiwellDevices = new List<InfoHeadstage>();
         AvailableSysavikDevices = new List<InfoHeadstage>();

         AvailableMultiwellLedStimDevices = new List<string>();

         DataSource = new MultiwellDataSource(this);
         PlateHandler = new PlateHandler(this);
         Stimulator = new Stimulator(this);
         TemperatureControl = new TemperatureControl(this, true);
         LedStimulator = new LedStimulator(this);

         // ResetMultiwellConnectionStates sets only the four multiwell keys. The LED stimulator
         // key is added separately so that all five keys exist before Connect or
         // InvalidMultiwellConnectionState reads them.
         ResetMultiwellConnectionStates();
         connectionStates.Add(enXpressComponent.LedStimulator, enConnectionState.Disconnected);

         PlateHandler.Plate.EvtReset += OnPlateEvtReset;

         usbList.DeviceArrival += OnUsbListDeviceArrival;
         usbList.DeviceRemoval += OnUsbListDeviceRemoval;

         // Fills the device lists once at startup. After this, only arrival and removal events
         // refresh them.
         UpdateDeviceList();
      }

      #endregion constructor and destructor

      #region type functions

      /// <summary>
      /// Resolves the serial against the MEA list first and then the sysavik boxes. If both lists
      /// hold the serial, the MEA entry wins. An unknown serial returns false without asking the
      /// data source.
      /// </summary>
      public bool UpdateableDevice(InfoHeadstage headstageInfo)
      {
         int index = multiwellDeviceList.FindIndex(x => x.SerialNumber == headstageInfo.Serial);
         int sysavikIndex = multiwellSysavikDeviceList.FindIndex(x => x.Item1.SerialNumber == headstageInfo.Serial);

         if (index == -1 && sysavikIndex == -1)
            return false;

         CBranelorUsbListEntryNet multiwellDevice = index == -1 ? multiwellSysavikDeviceList[sysavikIndex].Item1 : multiwellDeviceList[index];

         return UpdateableDevice(multiwellDevice);
      }

      /// <summary>
      /// Resolves the device the same way as UpdateableDevice. An unknown serial gives false, the
      /// same result as invalid firmware.
      /// </summary>
      public bool HasValidFirmware(InfoHeadstage headstageInfo, string firmwarePath = "")
      {
         int index = multiwellDeviceList.FindIndex(x => x.SerialNumber == headstageInfo.Serial);
         int sysavikIndex = multiwellSysavikDeviceList.FindIndex(x => x.Item1.SerialNumber == headstageInfo.Serial);
         if (index == -1 && sysavikIndex == -1)
            return false;

         CBranelorUsbListEntryNet multiwellDevice = index == -1 ? multiwellSysavikDeviceList[sysavikIndex].Item1 : multiwellDeviceList[index];

         return HasValidFirmware(firmwarePath, multiwellDevice);
      }

      /// <summary>
      /// Runs before an upgrade. The restart happens only when an update is needed and the current
      /// firmware is valid. Invalid firmware removes the device from the lists and clears the
      /// selection, and nothing is restarted.
      /// </summary>
      public bool PreMultiwellDeviceUpgrade(InfoHeadstage headstage, string firmwarePath = "")
      {
         int index = multiwellDeviceList.FindIndex(x => x.SerialNumber == headstage.Serial);
         int sysavikIndex = multiwellSysavikDeviceList.FindIndex(x => x.Item1.SerialNumber == headstage.Serial);
         if (index == -1 && sysavikIndex == -1)
            return false;

         CBranelorUsbListEntryNet multiwellDevice = index == -1 ? multiwellSysavikDeviceList[sysavikIndex].Item1 : multiwellDeviceList[index];

         // Both checks run on every call, even if the first result already decides the outcome.
         bool checkForFirmwareUpdate = CheckForFirmwareUpdate(firmwarePath, multiwellDevice);
         bool success = HasValidFirmware(firmwarePath, multiwellDevice);

         if (checkForFirmwareUpdate && success)
            RestartWithWaitOnMultiwell(multiwellDevice);

         if (!success)
            RemoveInvalidMultiwellDevice(multiwellDevice);

         return success;
      }

      /// <summary>
      /// Connects the multiwell components for the given headstage, or marks a replay file as
      /// connected. Calling again with the same serial while connected does nothing and raises no
      /// event. If no device matches, the method returns early without raising EvtConnectionState.
      /// </summary>
      public void Connect(InfoHeadstage headstageInfo, bool checkForFirmwareUpdate, string firmwarePath = "")
      {
         // Switching to a different serial first runs a full Disconnect, so the components are
         // never bound to two devices.
         if (IsConnected && selectedMultiwellDevice.SerialNumber != headstageInfo.Serial)
            Disconnect();

         if (!IsConnected)
         {
            SelectedHeadstageInfo = null;
            selectedMultiwellDevice = null;

            enDeviceType deviceType = enDeviceType.Unknown;
            // Replay mode needs no hardware. It marks the data source and plate handler as
            // connected, leaves the stimulator and temperature control disconnected, and reports
            // the MEA device type.
            if (DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.ReplayFile)
            {
               IsConnected = true;
               connectionStates[enXpressComponent.DataSource] = enConnectionState.Connected;
               connectionStates[enXpressComponent.Stimulator] = enConnectionState.Disconnected;
               connectionStates[enXpressComponent.PlateHandler] = enConnectionState.Connected;
               connectionStates[enXpressComponent.TemperatureControl] = enConnectionState.Disconnected;
               deviceType = enDeviceType.MultiwellMEA;
            }
            else if (DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA)
            {
               // Multiwell identification
               foreach (CBranelorUsbListEntryNet multiwellDevice in multiwellDeviceList)
               {
                  if (multiwellDevice.SerialNumber == headstageInfo.Serial)
                  {
                     SelectedHeadstageInfo = headstageInfo;
                     selectedMultiwellDevice = multiwellDevice;
                     break;
                  }
               }

               // The type test on the selected entry also covers the case where the loop found
               // nothing, because a null entry returns false.
               if (IsMultiwellMeaDevice(selectedMultiwellDevice))
               {
                  ConnectToMultiwell(checkForFirmwareUpdate, firmwarePath);
                  deviceType = enDeviceType.MultiwellMEA;
               }
               else
                  return;

               // The overall flag follows the data source alone. When ConnectToMultiwell rejects
               // the firmware or restarts the device, the states stay Disconnected and this
               // evaluates to false.
               IsConnected = connectionStates[enXpressComponent.DataSource] == enConnectionState.Connected;
               // USB details are reported only after a successful data source connect, because
               // GetUsbInfo checks DataSource.IsConnected itself.
               GetUsbInfo();
            }
            else if (DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
            {
               // Multiwell identification
               foreach (Tuple<CBranelorUsbListEntryNet, List<Me2100HeadstageSetting>> multiwellDevice in multiwellSysavikDeviceList)
               {
                  // An sysavik headstage is chosen only if the serial of its box matches and
                  // exactly one headstage on that box carries the requested sysavik serial. No
                  // match or a duplicate serial leaves the device unselected.
                  if (multiwellDevice.Item1.SerialNumber == headstageInfo.Serial &&
                      multiwellDevice.Item2.Count(i => i.SerialNumber == headstageInfo.SysavikSerial) == 1)
                  {
                     SelectedHeadstageInfo = headstageInfo;
                     selectedMultiwellDevice = multiwellDevice.Item1;
                     break;
                  }
               }

               // The box serial alone is not enough here. The loop above already required exactly
               // one headstage with the requested sysavik serial.
               if (IsMultiwellSysavikDevice(selectedMultiwellDevice))
               {
                  ConnectToMultiwell(checkForFirmwareUpdate, firmwarePath);
                  deviceType = enDeviceType.MultiwellSysavik;
               }
               else
                  return;

               IsConnected = connectionStates[enXpressComponent.DataSource] == enConnectionState.Connected;
               GetUsbInfo();
            }

            // Raised for each attempt that reaches this point, whether it succeeds or fails. A
            // data source setting that matches none of the branches reports Unknown with
            // IsConnected false.
            EvtConnectionState?.Invoke(this, new ConnectionStateEventArgs(connectionStates, IsConnected, deviceType));
         }
      }

      /// <summary>
      /// Connects all multiwell components in order: data source, then stimulator, then temperature
      /// control. Any missing required component rolls every one of them back, so the result is
      /// either fully connected or fully disconnected.
      /// </summary>
      private void ConnectToMultiwell(bool checkForFirmwareUpdate, string firmwarePath)
      {
         // Connect to multiwell device.
         MultiwellDataSource multiwellDataSource = DataSource as MultiwellDataSource;
         if (multiwellDataSource == null)
            return;

         // Starts from all-disconnected so that a rejected or restarted device never leaves stale
         // Connected states from an earlier session.
         ResetMultiwellConnectionStates();

         // The update check runs only when the caller asks for it. Its result decides whether the
         // components are connected now or the device is restarted first.
         bool restartNecessary = checkForFirmwareUpdate ? CheckForFirmwareUpdate(firmwarePath, selectedMultiwellDevice) : false;
         // Rejected firmware removes the device from the available lists and raises a removal
         // event. The states stay reset, so Connect then reports IsConnected false.
         if (!HasValidFirmware(firmwarePath, selectedMultiwellDevice))
         {
            RemoveInvalidMultiwellDevice(selectedMultiwellDevice);
            return;
         }

         enDeviceType deviceType = GetEnDeviceType(selectedMultiwellDevice);
         // When a restart is pending, no component is connected, because the device is about to
         // disappear from USB.
         if (!restartNecessary)
         {
            // Multiwell
            bool dataSourceConnected = multiwellDataSource.Connect(selectedMultiwellDevice, deviceType, SelectedHeadstageInfo);

            // Stimulator
            bool stimulatorConnected = ConnectStimulator(selectedMultiwellDevice, SelectedHeadstageInfo, multiwellDataSource);

            // Temperature Control
            bool tempCtrlConnected = ConnectTemperatureControl(selectedMultiwellDevice);

            // Writes all four multiwell states at once. InvalidMultiwellConnectionState below
            // reads them back to decide on the rollback.
            UpdateMultiwellConnectionStates(dataSourceConnected, stimulatorConnected, tempCtrlConnected);
         }

         // Disconnect on error
         if (restartNecessary || InvalidMultiwellConnectionState(deviceType))
         {
            // Disconnect runs on all three components even when some of them never connected. This
            // also covers the restart path, where none were connected.
            multiwellDataSource.Disconnect();
            (Stimulator as Stimulator)?.Disconnect();
            (TemperatureControl as TemperatureControl)?.Disconnect();

            // The restart blocks until the device reappears or the timeout passes. The caller then
            // has to connect again, because the states are reset below.
            if (restartNecessary)
               RestartWithWaitOnMultiwell(selectedMultiwellDevice);

            ResetMultiwellConnectionStates();
         }
      }


      /// <summary>
      /// Returns true only if the stimulator accepted the connection. Its device type is then set
      /// from the USB entry, and sysavik devices also pass the connector index reported by the data
      /// source.
      /// </summary>
      private bool ConnectStimulator(CBranelorUsbListEntryNet multiwellDevice, InfoHeadstage headstageInfo, MultiwellDataSource source)
      {
         enDeviceType deviceType = GetEnDeviceType(multiwellDevice);
         // Only an sysavik headstage on an sysavik box connects the stimulator at the
         // headstage's connector index. Every other case uses index 0.
         bool sysavikScu = (deviceType == enDeviceType.MultiwellSysavik && headstageInfo.IsSysavik);

         Stimulator stimulator = Stimulator as Stimulator;
         if (stimulator != null && stimulator.Connect(multiwellDevice, sysavikScu ? headstageInfo.SysavikHeadstageConnectorIndex : 0))
         {
            if (deviceType == enDeviceType.MultiwellSysavik)
               stimulator.SetDeviceType(deviceType, source.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex());
            else
               stimulator.SetDeviceType(deviceType);

            return true;
         }
         else
            (Stimulator as Stimulator)?.SetDeviceType(enDeviceType.Unknown);

         return false;
      }

      private bool ConnectTemperatureControl(CBranelorUsbListEntryNet multiwellDevice)
      {
         // Only MEA devices have temperature control. Sysavik devices always report it as
         // disconnected, and InvalidMultiwellConnectionState does not require it for them.
         if (GetEnDeviceType(multiwellDevice) != enDeviceType.MultiwellMEA)
            return false;

         // A null cast or a failed connect both give false.
         return (TemperatureControl as TemperatureControl)?.Connect(multiwellDevice) ?? false;
      }

      /// <summary>
      /// Cold-starts the main firmware and then the headstage firmware through a separate factory
      /// connection, and closes that connection. The device then drops off USB and comes back,
      /// which RestartWithWaitOnMultiwell waits for.
      /// </summary>
      public void RestartMultiwell(CBranelorUsbListEntryNet multiwellDevice)
      {
         CBranelorUsbFactoryNet factory = new CBranelorUsbFactoryNet();
         factory.Connect(multiwellDevice);

         factory.Coldstart(CFirmwareDestinationNet.MAIN);
         factory.Coldstart(CFirmwareDestinationNet.HEADSTAGE);

         factory.Disconnect();
      }

      /// <summary>
      /// Restart a Multiwell device and wait until reinserted.
      /// Invokes in software what is done manually by pulling the Multiwell plug and inserting it again.
      /// </summary>
      /// <param name="multiwellDevice">The device to restart.</param>
      /// <param name="millisecondsTimeout"> (Optional) The timeout of the wait.</param>
      private void RestartWithWaitOnMultiwell(CBranelorUsbListEntryNet multiwellDevice, int millisecondsTimeout = 10000)
      {

         // Completes the wait only for an arrival of the same serial. Arrival events are raised
         // only while IsConnected and updatingFirmware are both false, so in any other case the
         // wait runs to the timeout.
         EventHandler<ArrivalRemovalEventArgs> arrivalHandler = (s, e) =>
         {
            if (e.ArrivalRemovalState == enDeviceArrivalRemoval.DeviceArrived &&
                multiwellDevice.SerialNumber == e.DeviceSerial)
            {
               restartComplete?.TrySetResult(true);
            }
         };

         // The handler is attached and the completion source is created before the restart starts,
         // so an arrival that comes in quickly is not missed.
         EvtDeviceArrivalRemoval += arrivalHandler;
         restartComplete = new TaskCompletionSource<bool>();

         RestartMultiwell(multiwellDevice);

         // The result of Wait is not checked. A timeout and a detected arrival continue in the
         // same way, with the default of 10000 ms after ten seconds.
         restartComplete.Task.Wait(millisecondsTimeout);
         // Cleared before the handler is detached, so a late arrival finds null and the
         // null-conditional call skips it.
         restartComplete = null;
         EvtDeviceArrivalRemoval -= arrivalHandler;
      }

      /// <summary>
      /// Works like Connect, but only for the LED stimulator, whose state is independent of the
      /// multiwell connection. A call with the same serial while connected does nothing and raises
      /// no event.
      /// </summary>
      public void ConnectLedStimulator(string serialNumber, bool checkForFirmwareUpdate, string firmwarePath = "")
      {
         // Switching to another serial disconnects the current LED stimulator first and marks its
         // state Disconnected.
         if (LedStimulator.IsConnected && selectedMultiwellLedStimDevice.SerialNumber != serialNumber)
         {
            (LedStimulator as LedStimulator)?.Disconnect();
            connectionStates[enXpressComponent.LedStimulator] = enConnectionState.Disconnected;
         }

         if (!LedStimulator.IsConnected)
         {
            selectedMultiwellLedStimDevice = null;
            foreach (CBranelorUsbListEntryNet multiwellDevice in multiwellLedStimDeviceList)
            {
               if (multiwellDevice.SerialNumber == serialNumber)
               {
                  selectedMultiwellLedStimDevice = multiwellDevice;
                  break;
               }
            }

            bool connected = false;
            // An unknown serial leaves the selection null. This check then fails, and the state is
            // written as Disconnected below.
            if (IsMultiwellLedStimDevice(selectedMultiwellLedStimDevice))
            {
               // Connect to multiwell device.
               connected = (LedStimulator as LedStimulator)?.Connect(selectedMultiwellLedStimDevice, 0) ?? false;
               // The firmware update check runs only after a successful connect. Its result is not
               // used, and it does not change the connection state.
               if (checkForFirmwareUpdate && connected)
                  CheckForFirmwareUpdate(firmwarePath, selectedMultiwellLedStimDevice);

               if (!connected)
                  (LedStimulator as LedStimulator)?.Disconnect();
            }

            connectionStates[enXpressComponent.LedStimulator] = connected ? enConnectionState.Connected : enConnectionState.Disconnected;
            // Reports the LED stimulator's own connection flag as the all-connected value,
            // together with the LED device type.
            EvtConnectionState?.Invoke(this, new ConnectionStateEventArgs(connectionStates, LedStimulator.IsConnected, enDeviceType.MultiwellLedStim));
         }
      }


      /// <summary>
      /// Does nothing if the LED stimulator is not connected. The event reports the multiwell
      /// IsConnected flag as its all-connected value.
      /// </summary>
      public void DisconnectLedStimulator()
      {
         if (LedStimulator.IsConnected)
         {
            (LedStimulator as LedStimulator)?.Disconnect();
            connectionStates[enXpressComponent.LedStimulator] = enConnectionState.Disconnected;
            EvtConnectionState?.Invoke(this, new ConnectionStateEventArgs(connectionStates, IsConnected, enDeviceType.MultiwellLedStim));
         }
      }

      /// <summary>
      /// Stops acquisition, then finishes the recording, then releases the components. For a replay
      /// source only the stop, finish and state reset run. The fromDeviceRemove flag is passed only
      /// to the stimulator.
      /// </summary>
      public void Disconnect(bool fromDeviceRemove = false)
      {
         // Stop runs before Finish, so the recording is finished only after acquisition has
         // stopped.
         if (IsConnected)
         {
            // Host stop
            DataSource.Stop();

            // Terminate data recording
            DataSource.Finish();

            enDeviceType deviceType = enDeviceType.Unknown;
            MultiwellDataSource multiwellSource = DataSource as MultiwellDataSource;
            // Temperature control is released only when the selected source is MEA. Every other
            // multiwell setting is treated as sysavik here.
            if (multiwellSource != null)
            {
               if (multiwellSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA)
               {
                  deviceType = enDeviceType.MultiwellMEA;
                  (TemperatureControl as TemperatureControl)?.Disconnect();
               }
               else
                  deviceType = enDeviceType.MultiwellSysavik;

               multiwellSource.Disconnect();
               (Stimulator as Stimulator)?.Disconnect(fromDeviceRemove);
               (PlateHandler as PlateHandler)?.Disconnect();
            }

            ResetMultiwellConnectionStates();

            IsConnected = false;
            // Returns the plate to a fixed default layout after every disconnect.
            PlateHandler.Plate.Initialize(InfoPlate.enPlateLayout.Plate_96W700_100GMA);

            EvtConnectionState?.Invoke(this, new ConnectionStateEventArgs(connectionStates, false, deviceType));

            // The selected headstage stays selected after a disconnect. It is only set back to
            // enabled.
            if (SelectedHeadstageInfo != null)
               SelectedHeadstageInfo.Enabled = true;
         }
      }


      /// <summary>
      /// Leaves the LED stimulator entry unchanged, so the multiwell and LED connections can be
      /// reset independently.
      /// </summary>
      private void ResetMultiwellConnectionStates()
      {
         connectionStates[enXpressComponent.DataSource] = enConnectionState.Disconnected;
         connectionStates[enXpressComponent.Stimulator] = enConnectionState.Disconnected;
         connectionStates[enXpressComponent.PlateHandler] = enConnectionState.Disconnected;
         connectionStates[enXpressComponent.TemperatureControl] = enConnectionState.Disconnected;
      }

      /// <summary>
      /// The plate handler counts as connected only when both the data source and the stimulator
      /// are connected. For example, a data source true and stimulator false gives PlateHandler
      /// Disconnected.
      /// </summary>
      private void UpdateMultiwellConnectionStates(bool dataSourceConnected, bool stimulatorConnected, bool temperatureCtrlConnected)
      {
         connectionStates[enXpressComponent.DataSource] = dataSourceConnected ? enConnectionState.Connected : enConnectionState.Disconnected;
         connectionStates[enXpressComponent.Stimulator] = stimulatorConnected ? enConnectionState.Connected : enConnectionState.Disconnected;
         connectionStates[enXpressComponent.PlateHandler] = dataSourceConnected && stimulatorConnected ? enConnectionState.Connected : enConnectionState.Disconnected;
         connectionStates[enXpressComponent.TemperatureControl] = temperatureCtrlConnected ? enConnectionState.Connected : enConnectionState.Disconnected;

      }

      /// <summary>
      /// Checks if all components of the Multiwell instrument are connected correctly.
      /// </summary>
      /// <param name="deviceType">The Multiwell device type.</param>
      /// <returns>
      ///   <c>true</c> if a necessary component is not connected, <c>false</c> otherwise.
      /// </returns>
      private bool InvalidMultiwellConnectionState(enDeviceType deviceType)
      {
         // Reads only the states that UpdateMultiwellConnectionStates just wrote. The plate
         // handler state is not checked, because it follows from these two.
         bool dataSourceConnected = connectionStates[enXpressComponent.DataSource] == enConnectionState.Connected;
         bool stimulatorConnected = connectionStates[enXpressComponent.Stimulator] == enConnectionState.Connected;
         // Sysavik devices need only the data source and the stimulator. MEA devices additionally
         // need temperature control.
         if (deviceType == enDeviceType.MultiwellSysavik)
            return !dataSourceConnected || !stimulatorConnected;

         // Every type other than sysavik, including Unknown, also needs temperature control.
         bool tempCtrlConnected = connectionStates[enXpressComponent.TemperatureControl] == enConnectionState.Connected;

         return !dataSourceConnected || !stimulatorConnected || !tempCtrlConnected;
      }

      /// <summary>
      /// Initializes the four multiwell-related components in this order. The LED stimulator is not
      /// included here.
      /// </summary>
      public void Initialize()
      {
         DataSource.Initialize();
         PlateHandler.Initialize();
         Stimulator.Initialize();
         TemperatureControl.Initialize();
      }

      #endregion redirections

      #region event handler for plate

      /// <summary>
      /// Rebuilds the data source settings from the plate whenever the plate raises its reset
      /// event.
      /// </summary>
      private void OnPlateEvtReset(object sender, EventArgs e)
      {
         DataSource.Settings.Initialize(PlateHandler.Plate);
      }

      #endregion event handler for plate

      #region event handler for USB list

      /// <summary>
      /// Ignores entries of other devices, arrivals during a firmware update and any arrival while
      /// a multiwell connection is active. In that last case the device lists are not refreshed
      /// either.
      /// </summary>
      private void OnUsbListDeviceArrival(CBranelorUsbListEntryNet entry)
      {
         bool valid = IsMultiwellMeaDevice(entry);
         valid = valid || IsMultiwellSysavikDevice(entry);
         valid = valid || IsMultiwellLedStimDevice(entry);
         if (!valid)
            return;

         if (updatingFirmware)
            return;

         if (!IsConnected)
         {
            // The lists are rebuilt before the event is raised, so handlers, and the Contains
            // checks below, see the new entry.
            UpdateDeviceList();

            if (IsMultiwellMeaDevice(entry))
               HandleMultiwellDeviceArrival(entry, enDeviceType.MultiwellMEA);

            else if (IsMultiwellSysavikDevice(entry))
               HandleMultiwellDeviceArrival(entry, enDeviceType.MultiwellSysavik);

            else if (IsMultiwellLedStimDevice(entry))
               HandleMultiwellLedStimArrival(entry);
         }
      }

      /// <summary>
      /// Raises an arrival event for a multiwell box. It upgrades the event to
      /// SelectedDeviceArrived when the entry is the selected box and the selected headstage is
      /// still in the refreshed list, using InfoHeadstage's own equality.
      /// </summary>
      private void HandleMultiwellDeviceArrival(CBranelorUsbListEntryNet entry, enDeviceType deviceType)
      {
         enDeviceArrivalRemoval type = enDeviceArrivalRemoval.DeviceArrived;
         if (selectedMultiwellDevice != null &&
             entry.DeviceId.IdVendor == selectedMultiwellDevice.DeviceId.IdVendor &&
             entry.DeviceId.IdProduct == selectedMultiwellDevice.DeviceId.IdProduct &&
             entry.SerialNumber == selectedMultiwellDevice.SerialNumber)
         {
            if (deviceType == enDeviceType.MultiwellSysavik)
            {
               if (SelectedHeadstageInfo != null && AvailableSysavikDevices.Contains(SelectedHeadstageInfo))
                  type = enDeviceArrivalRemoval.SelectedDeviceArrived;
            }
            else if (deviceType == enDeviceType.MultiwellMEA)
            {
               if (SelectedHeadstageInfo != null && AvailableMultiwellDevices.Contains(SelectedHeadstageInfo))
                  type = enDeviceArrivalRemoval.SelectedDeviceArrived;
            }
            else
               return;
         }

         //raise unspecific / specific event
         string message = "Device arrived: " + entry.DeviceName + " " + entry.SerialNumber;
         // Headstage details come from the current selection. Without a selection they fall back
         // to empty strings and connector 0.
         EvtDeviceArrivalRemoval?.Invoke(this,
                                         new ArrivalRemovalEventArgs(DateTime.Now.Ticks,
                                                                     deviceType,
                                                                     type,
                                                                     message,
                                                                     entry.SerialNumber,
                                                                     SelectedHeadstageInfo?.ScuSerial ?? string.Empty,
                                                                     SelectedHeadstageInfo?.SysavikSerial ?? string.Empty,
                                                                     SelectedHeadstageInfo?.SysavikHeadstageConnectorIndex ?? 0));
      }

      /// <summary>
      /// Marks the arrival as selected only when vendor ID, product ID and serial all match the
      /// chosen LED stimulator.
      /// </summary>
      private void HandleMultiwellLedStimArrival(CBranelorUsbListEntryNet entry)
      {
         enDeviceArrivalRemoval type = enDeviceArrivalRemoval.DeviceArrived;
         if (selectedMultiwellLedStimDevice != null &&
             entry.DeviceId.IdVendor == selectedMultiwellLedStimDevice.DeviceId.IdVendor &&
             entry.DeviceId.IdProduct == selectedMultiwellLedStimDevice.DeviceId.IdProduct &&
             entry.SerialNumber == selectedMultiwellLedStimDevice.SerialNumber)
            type = enDeviceArrivalRemoval.SelectedDeviceArrived;

         //raise unspecific / specific event
         string message = "Device arrived: " + entry.DeviceName + " " + entry.SerialNumber;
         EvtDeviceArrivalRemoval?.Invoke(this,
                                         new ArrivalRemovalEventArgs(DateTime.Now.Ticks,
                                                                     enDeviceType.MultiwellLedStim,
                                                                     type,
                                                                     message,
                                                                     entry.SerialNumber));
      }

      /// <summary>
      /// The reverse of the arrival gate. Removals are handled only while a multiwell connection is
      /// active, and the LED stimulator removal is checked only in that case too.
      /// </summary>
      private void OnUsbListDeviceRemoval(CBranelorUsbListEntryNet entry)
      {
         bool valid = IsMultiwellMeaDevice(entry);
         valid = valid || IsMultiwellSysavikDevice(entry);
         valid = valid || IsMultiwellLedStimDevice(entry);
         if (!valid)
            return;

         if (updatingFirmware)
            return;

         if (IsConnected)
         {
            UpdateDeviceList();

            if (IsMultiwellMeaDevice(entry))
               HandleMultiwellDeviceRemoval(entry, enDeviceType.MultiwellMEA);

            else if (IsMultiwellSysavikDevice(entry))
               HandleMultiwellDeviceRemoval(entry, enDeviceType.MultiwellSysavik);

            else if (IsMultiwellLedStimDevice(entry))
               HandleMultiwellLedStimRemoval(entry);
         }
      }

      /// <summary>
      /// Disconnects only when the current data source has the same device type as the removed
      /// entry and no MEA entry is left after the refresh. The removal event is raised in every
      /// case.
      /// </summary>
      private void HandleMultiwellDeviceRemoval(CBranelorUsbListEntryNet entry, enDeviceType deviceType)
      {
         MultiwellDataSource multiwellSource = DataSource as MultiwellDataSource;
         // multiwellDeviceList holds only MEA entries, so its count is taken from the list
         // refreshed just before this call.
         if (multiwellSource != null && multiwellSource.DeviceType == deviceType && multiwellDeviceList.Count == 0)
            Disconnect(true);

         enDeviceArrivalRemoval type = enDeviceArrivalRemoval.DeviceRemoved;
         if (selectedMultiwellDevice != null &&
             entry.DeviceId.IdVendor == selectedMultiwellDevice.DeviceId.IdVendor &&
             entry.DeviceId.IdProduct == selectedMultiwellDevice.DeviceId.IdProduct &&
             entry.SerialNumber == selectedMultiwellDevice.SerialNumber)
         {
            // A match on the selected box becomes SelectedDeviceRemoved whenever a headstage is
            // selected. Unlike arrival, the refreshed headstage lists are not checked.
            if (deviceType == enDeviceType.MultiwellSysavik)
            {
               if (SelectedHeadstageInfo != null)
                  type = enDeviceArrivalRemoval.SelectedDeviceRemoved;
            }
            else if (deviceType == enDeviceType.MultiwellMEA)
            {
               if (SelectedHeadstageInfo != null)
                  type = enDeviceArrivalRemoval.SelectedDeviceRemoved;
            }
            else
               return;
         }

         //raise unspecific / specific event
         string message = "Device removed: " + entry.DeviceName + " " + entry.SerialNumber;
         EvtDeviceArrivalRemoval?.Invoke(this,
                                         new ArrivalRemovalEventArgs(DateTime.Now.Ticks,
                                                                     deviceType,
                                                                     type,
                                                                     message,
                                                                     entry.SerialNumber));
      }

      /// <summary>
      /// The LED stimulator is released only when no LED stimulator entry is left after the
      /// refresh. Otherwise only the event is raised.
      /// </summary>
      private void HandleMultiwellLedStimRemoval(CBranelorUsbListEntryNet entry)
      {
         if (multiwellLedStimDeviceList.Count == 0)
         {
            (LedStimulator as LedStimulator)?.Disconnect();
            connectionStates[enXpressComponent.LedStimulator] = enConnectionState.Disconnected;
         }

         enDeviceArrivalRemoval type = enDeviceArrivalRemoval.DeviceRemoved;
         if (selectedMultiwellLedStimDevice != null &&
             entry.DeviceId.IdVendor == selectedMultiwellLedStimDevice.DeviceId.IdVendor &&
             entry.DeviceId.IdProduct == selectedMultiwellLedStimDevice.DeviceId.IdProduct &&
             entry.SerialNumber == selectedMultiwellLedStimDevice.SerialNumber)
            type = enDeviceArrivalRemoval.SelectedDeviceRemoved;

         //raise unspecific / specific event
         string message = "Device removed: " + entry.DeviceName + " " + entry.SerialNumber;
         EvtDeviceArrivalRemoval?.Invoke(this,
                                         new ArrivalRemovalEventArgs(DateTime.Now.Ticks,
                                                                     enDeviceType.MultiwellLedStim,
                                                                     type,
                                                                     message,
                                                                     entry.SerialNumber));
      }


      /// <summary>
      /// Clears all six lists and rebuilds them from the current USB list. MEA and LED entries come
      /// straight from the plain scan, and sysavik boxes come from a separate headstage scan.
      /// </summary>
      private void UpdateDeviceList()
      {
         AvailableMultiwellDevices.Clear();
         AvailableSysavikDevices.Clear();
         multiwellDeviceList.Clear();
         multiwellSysavikDeviceList.Clear();
         AvailableMultiwellLedStimDevices.Clear();
         multiwellLedStimDeviceList.Clear();

         // The USB list is indexed with a uint counter up to its Count, and each entry is
         // classified once.
         for (uint i = 0; i < usbList.Count; ++i)
         {
            CBranelorUsbListEntryNet entry = usbList.GetUsbListEntry(i);
            if (IsMultiwellMeaDevice(entry))
            {
               multiwellDeviceList.Add(entry);
               AvailableMultiwellDevices.Add(new InfoHeadstage(entry.SerialNumber));
            }
            else if (IsMultiwellLedStimDevice(entry))
            {
               multiwellLedStimDeviceList.Add(entry);
               AvailableMultiwellLedStimDevices.Add(entry.SerialNumber);
            }
         }

         // Sysavik boxes are not listed from the plain USB scan. The headstage scan runs only if
         // at least one sysavik box is present, and it yields one entry per headstage, so a
         // single box can contribute several entries.
         if (usbList.GetUsbListEntries().Any(IsMultiwellSysavikDevice))
         {
            Dictionary<CBranelorUsbListEntryNet, Tuple<string, List<Me2100HeadstageSetting>>> deviceList;
            // The scan fills a dictionary keyed by box entry. Each value holds a string for the
            // box and the headstage settings found on it.
            MultiwellSysavikDataSourceDevice.ScanForHeadstages(out deviceList);

            foreach (var multiwellDevice in deviceList)
            {
               multiwellSysavikDeviceList.Add(Tuple.Create(multiwellDevice.Key, multiwellDevice.Value.Item2));
               foreach (var head in multiwellDevice.Value.Item2)
               {
                  // Each headstage becomes one InfoHeadstage built from the box serial, the
                  // scanned string, the headstage serial and the connector index.
                  AvailableSysavikDevices.Add(new InfoHeadstage(multiwellDevice.Key.SerialNumber,
                                                                 multiwellDevice.Value.Item1,
                                                                 head.SerialNumber,
                                                                 head.HeadstageConnectorIndex));
               }
            }
         }
      }

      /// <summary>
      /// Only a connected multiwell source is queried. The root hub vendor and speed are read only
      /// if a subscriber exists.
      /// </summary>
      private void GetUsbInfo()
      {
         if (DataSource is MultiwellDataSource)
         {
            // Multiwell data source supports retrieval of USB informations. All other do not.
            CMeaUSBDeviceNet multiwell = ((MultiwellDataSource)DataSource).GetDevice();
            if (multiwell != null && DataSource.IsConnected)
            {
               // Copies the event delegate into a local first, so that a handler removed between
               // the null check and the call cannot cause a null invocation.
               EventHandler<UsbInfoEventArgs> evtUsbInfo = EvtUsbInfo;
               if (evtUsbInfo != null)
               {
                  UsbVendorIdEnumNet usbVendorEnum = multiwell.GetDeviceRootHubVendorEnum();
                  string usbVendorName = multiwell.GetDeviceRootHubVendorName();
                  BranelorUsbSpeedEnumNet speedEnum = multiwell.GetDeviceSpeed();

                  evtUsbInfo(this, new UsbInfoEventArgs(usbVendorEnum, usbVendorName, speedEnum));
               }
            }
         }
      }

      #endregion event handler for USB list

      #region device management

      /// <summary>
      /// Switches the data source type. A current multiwell source is disconnected first, but a
      /// replay source is replaced without calling Disconnect. IsConnected is always left false.
      /// </summary>
      public void SetDataSource(DataSourceSettings.enDataSource source)
      {
         if (DataSource is MultiwellDataSource)
            Disconnect();

         switch (source)
         {
            case DataSourceSettings.enDataSource.ReplayFile:
               // Each switch to replay mode creates a new replayer.
               DataSource = new FileReplayerDataSource(this);
               break;

            case DataSourceSettings.enDataSource.MultiwellMEA:
            case DataSourceSettings.enDataSource.MultiwellSysavik:
               // An existing multiwell data source is kept when switching between MEA and
               // sysavik. Only the selection is cleared.
               if (DataSource as MultiwellDataSource == null)
                  DataSource = new MultiwellDataSource(this);
             
               SelectedHeadstageInfo = null;
               selectedMultiwellDevice = null;
               break;

            default:
               break;
         }

         // Written for every value, including the default case where the data source instance
         // itself is kept.
         DataSource.Settings.SelectedDataSource = source;
         IsConnected = false;
      }

      /// <summary>
      /// Set the digital out bit of output # 1. Used for notification stimuli.
      /// </summary>
      public void SetDigitalOutBit(int instanceIndex)
      {
         // For MEA the bit is a mask with one bit set. For example, instanceIndex 3 gives 1 << 3 =
         // 8.
         if (DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA)
            DataSource.Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.TestControl].Bit = 1 << instanceIndex;

         else if (DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik && SelectedHeadstageInfo != null)
         {
            // For sysavik the value is the connector index itself, not a mask. Serials ending in
            // "-B" are offset by 4: connector 2 on "-B" gives 6. Any other suffix leaves the bit
            // unchanged.
            if (SelectedHeadstageInfo.Serial.EndsWith("-A"))
               DataSource.Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.TestControl].Bit = SelectedHeadstageInfo.SysavikHeadstageConnectorIndex;

            else if (SelectedHeadstageInfo.Serial.EndsWith("-B"))
               DataSource.Settings.DigitalOutSettings.DigitalOutInfos[enDigitalOutSource.TestControl].Bit = SelectedHeadstageInfo.SysavikHeadstageConnectorIndex + 4;
         }
            
      }

      /// <summary>
      /// Only MEA and sysavik entries on a multiwell source are passed to the data source. Any
      /// other entry or source is reported as updateable.
      /// </summary>
      private bool UpdateableDevice(CBranelorUsbListEntryNet usbListEntry)
      {
         enDeviceType deviceType = GetEnDeviceType(usbListEntry);
         if (deviceType == enDeviceType.MultiwellMEA || deviceType == enDeviceType.MultiwellSysavik)
         {
            MultiwellDataSource multiwellDataSource = DataSource as MultiwellDataSource;
            if (multiwellDataSource != null)
               return multiwellDataSource.UpdateableDevice(usbListEntry);
         }

         return true;
      }

      /// <summary>
      /// MEA and sysavik checks go through the multiwell data source. LED stimulator checks go
      /// through the LED stimulator, which receives only the path. Anything else, including a
      /// multiwell device on a replay source, returns false.
      /// </summary>
      private bool CheckForFirmwareUpdate(string firmwarePath, CBranelorUsbListEntryNet usbListEntry)
      {
         enDeviceType deviceType = GetEnDeviceType(usbListEntry);
         if (deviceType == enDeviceType.MultiwellMEA || deviceType == enDeviceType.MultiwellSysavik)
         {
            MultiwellDataSource multiwellDataSource = DataSource as MultiwellDataSource;
            if (multiwellDataSource != null)
               return multiwellDataSource.CheckForFirmwareUpdate(firmwarePath, usbListEntry);
         }

         if (deviceType == enDeviceType.MultiwellLedStim)
            return (LedStimulator as LedStimulator)?.CheckForFirmwareUpdate(firmwarePath) ?? false;

         return false;
      }

      private bool HasValidFirmware(string firmwarePath, CBranelorUsbListEntryNet usbListEntry)
      {
         enDeviceType deviceType = GetEnDeviceType(usbListEntry);
         if (deviceType == enDeviceType.MultiwellMEA || deviceType == enDeviceType.MultiwellSysavik)
         {
            MultiwellDataSource multiwellDataSource = DataSource as MultiwellDataSource;
            if (multiwellDataSource != null)
               return multiwellDataSource.HasValidFirmware(firmwarePath, usbListEntry);
         }

         // Anything other than an MEA or sysavik device on a multiwell data source is treated as
         // having invalid firmware.
         return false;
      }

      /// <summary>
      /// Takes a device with rejected firmware out of the available lists, clears the selection and
      /// raises a DeviceRemoved event that explains the reason.
      /// </summary>
      private void RemoveInvalidMultiwellDevice(CBranelorUsbListEntryNet multiwellDevice)
      {
         enDeviceType deviceType = GetEnDeviceType(multiwellDevice);

         if (deviceType == enDeviceType.MultiwellMEA)
         {
            // Removal relies on InfoHeadstage equality, because the object passed is newly built
            // from the serial.
            AvailableMultiwellDevices.Remove(new InfoHeadstage(multiwellDevice.SerialNumber));
            multiwellDeviceList.Remove(multiwellDevice);
         }
         if (deviceType == enDeviceType.MultiwellSysavik)
         {
            AvailableSysavikDevices.Remove(new InfoHeadstage(multiwellDevice.SerialNumber));
            // FindAll returns a new list, so removing tuples from the original list inside this
            // loop does not change the sequence being iterated. Every tuple with this box serial
            // is removed.
            foreach (var sysavikDevice in multiwellSysavikDeviceList.FindAll(x => x.Item1.SerialNumber == multiwellDevice.SerialNumber))
               multiwellSysavikDeviceList.Remove(sysavikDevice);
         }

         // The selection is cleared for every device type, even when nothing was removed.
         SelectedHeadstageInfo = null;
         selectedMultiwellDevice = null;

         //raise unspecific / specific event
         string message = "Device removed (FW mismatch): " + multiwellDevice.DeviceName + " " + multiwellDevice.SerialNumber;
         EvtDeviceArrivalRemoval?.Invoke(this,
                                         new ArrivalRemovalEventArgs(DateTime.Now.Ticks,
                                                                     deviceType,
                                                                     enDeviceArrivalRemoval.DeviceRemoved,
                                                                     message,
                                                                     multiwellDevice.SerialNumber));
      }


      /// <summary>
      /// Internal switch, so only code in the same assembly can pause the arrival and removal
      /// handling during a firmware update.
      /// </summary>
      internal void SetFirmwareUpdateStatus(bool firmwareUpdateInProgress)
      {
         updatingFirmware = firmwareUpdateInProgress;
      }

      #endregion device management


      #region dispose

      /// <summary>
      /// The disposed flag makes repeated calls harmless. The USB list is released only on an
      /// explicit Dispose, not from the finalizer path.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         if (!disposed)
         {
            if (disposing)
            {
               // Since the USB loader only listens to stuff it does not have to be canceled.
               usbList.Dispose();
            }

            disposed = true;
         }
      }

      // This code added to correctly implement the disposable pattern.
      public void Dispose()
      {
         // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
         Dispose(true);
         // Dispose has already released the owned resource, so finalization is skipped.
         GC.SuppressFinalize(this);
      }

      #endregion dispose

   }
}
