/*
 * Simulates the IVelvaVia device-access interface, so the program can run without hardware
 * attached. A tester registers headstages and LED stimulators through the Add/Remove methods.
 * These fill the public device lists and serial-keyed dictionaries, then raise arrival or removal
 * events on a thread-pool task. Connect looks up a registered headstage by serial, gives it to the
 * fake data source, copies its plate layout and insertion state into the fake plate handler, and
 * raises a connection-state event; Disconnect undoes this. Plate clamp, reset and mux events are
 * wired up in the constructor and keep the data source's settings and channel offset in step with
 * the plate, and a device must be registered before it is connected.
 */
using VelvaVia;
using System;
using System.Collections.Generic;
using GalmeNex;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Simulator
{
    /// <summary>
    /// Test double for IVelvaVia: devices are registered by the tester through the Add/Remove
    /// methods, and connecting only swaps state and raises the same events a real device would.
    /// </summary>
    public class FakeXpress : IVelvaVia
    {
        /// <summary>
        /// Fake components are built once in the constructor and handed out through the interface
        /// properties, so callers always get these same instances.
        /// </summary>
        FakeLed fakeLed;
        FakePlateHandler fakePlate;
        FakeStimulator fakeStimulator;
        FakeDataSource fakeDataSource;
        FakeTemperatureControl fakeTemp;
        /// <summary>
        /// LED stimulator details keyed by serial number; ConnectLedStimulator reads from here, so
        /// a serial must be added before it can be connected.
        /// </summary>
        Dictionary<string, InfoLedStimulator> availableLeds;
        /// <summary>
        /// Headstage states keyed by Settings.SerialNumber, while Connect looks them up by
        /// InfoHeadstage.Serial, so the two serials must match.
        /// </summary>
        Dictionary<string, FakeHeadstageState> availableHeadstages;
        /// <summary>
        /// Set true only by Connect and false by the constructor and Disconnect; the LED
        /// stimulator's connection is tracked separately on fakeLed.IsConnected.
        /// </summary>
        public bool IsConnected
        {
            get; private set;
        }

        /// <summary>
        /// Assigned by Connect and left as is by Disconnect.
        /// </summary>
        public InfoHeadstage SelectedHeadstageInfo
        {
            get; private set;
        }

        public IDataSource DataSource => fakeDataSource;

        public IStimulator Stimulator => fakeStimulator;

        public IPlateHandler PlateHandler => fakePlate;

        public ITemperatureControl TemperatureControl => fakeTemp;

        public ILedStimulator LedStimulator => fakeLed;

        /// <summary>
        /// Holds every registered headstage whose data source is not MultiwellSysavik.
        /// </summary>
        public List<InfoHeadstage> AvailableMultiwellDevices
        {
            get;
        }

        public List<InfoHeadstage> AvailableSysavikDevices
        {
            get;
        }

        /// <summary>
        /// Serial numbers of registered LED stimulators; repeated adds of one serial appear
        /// repeatedly here.
        /// </summary>
        public List<string> AvailableMultiwellLedStimDevices
        {
            get;
        }

        /// <summary>
        /// Raised inside Task.Run, so handlers run on a thread-pool thread and may run after the
        /// Add/Remove call has returned.
        /// </summary>
        public event EventHandler<VelvaVia.VelvaVia.ArrivalRemovalEventArgs> EvtDeviceArrivalRemoval;
        /// <summary>
        /// Raised synchronously from the connect and disconnect methods, with a map of component to
        /// connection state.
        /// </summary>
        public event EventHandler<VelvaVia.VelvaVia.ConnectionStateEventArgs> EvtConnectionState;
        public event EventHandler<InfoHeadstage> EvtDataSourceConnected;
        public event EventHandler<InfoHeadstage> EvtDataSourceDisconnected;
        public event EventHandler<VelvaVia.VelvaVia.UsbInfoEventArgs> EvtUsbInfo;

        public FakeXpress() 
        {
            AvailableSysavikDevices = new List<InfoHeadstage>();
            AvailableMultiwellDevices = new List<InfoHeadstage>();
            AvailableMultiwellLedStimDevices = new List<string>();
            availableHeadstages = new Dictionary<string, FakeHeadstageState>();
            availableLeds = new Dictionary<string, InfoLedStimulator>();

            // The data source is created first because the plate event handlers subscribed below
            // write to it.
            fakeDataSource = new FakeDataSource();
            fakeLed = new FakeLed();
            fakePlate = new FakePlateHandler(this);
            fakePlate.EvtClampState += OnPlateClampState;
            fakePlate.Plate.EvtReset += OnPlateReset;
            fakePlate.EvtPlateMuxChanged += OnPlateMuxChanged;
            fakeDataSource.Initialize();
            // The stimulator settings are built from the plate, so the plate handler must already
            // exist here.
            fakeStimulator = new FakeStimulator()
            {
                Settings = new StimulatorSettings(fakePlate.Plate),
            };
            fakeTemp = new FakeTemperatureControl();
            IsConnected = false;
        }

        /// <summary>
        /// Each mux step moves the channel offset by 288: mux 0 gives 0, mux 1 gives 288, mux 2
        /// gives 576.
        /// </summary>
        private void OnPlateMuxChanged(object sender, FakePlateHandler.PlateMuxChangedEventArgs e)
        {
            fakeDataSource.ChannelOffset = e.NewMux * 288;
        }

        /// <summary>
        /// After a plate reset, the data source settings are rebuilt from the current plate and the
        /// data source is then reinitialised.
        /// </summary>
        private void OnPlateReset(object sender, EventArgs e)
        {
            fakeDataSource.Settings.Initialize(fakePlate.Plate);
            fakeDataSource.Initialize();
        }

        /// <summary>
        /// Ignored while no headstage is connected. A Closed clamp marks the plate as inserted, and
        /// any other clamp state marks it removed. Settings are refreshed from the plate only on
        /// insertion.
        /// </summary>
        private void OnPlateClampState(object sender, VelvaVia.PlateHandler.ClampStateEventArgs e)
        {
            if (fakeDataSource.ConnectedHeadStage != null)
            {
                fakeDataSource.ConnectedHeadStage.PlateInserted = (e.ClampState == VelvaVia.PlateHandler.enClampState.Closed);
                if (fakeDataSource.ConnectedHeadStage.PlateInserted)
                {
                    fakeDataSource.Settings.Initialize(fakePlate.Plate);
                }
            }
        }

        /// <summary>
        /// These firmware checks return true for any input, so every fake device counts as
        /// updatable and valid.
        /// </summary>
        public bool UpdateableDevice(InfoHeadstage headstageInfo)
        {
            return true;
        }
        public bool HasValidFirmware(InfoHeadstage headstageInfo, string firmwarePath = "")
        {
            return true;
        }
        public bool PreMultiwellDeviceUpgrade(InfoHeadstage headstageInfo, string firmwarePath = "")
        {
            return true;
        }

        /// <summary>
        /// Throws KeyNotFoundException from the dictionary indexer if hsInfo.Serial was never
        /// registered. checkForFirmwareUpdate and firmwarePath are ignored.
        /// </summary>
        public void Connect(InfoHeadstage hsInfo, bool checkForFirmwareUpdate, string firmwarePath = "")
        {
            SelectedHeadstageInfo = hsInfo;
            // Assigned before the plate calls below, so if they raise a clamp event,
            // OnPlateClampState updates this headstage.
            fakeDataSource.ConnectedHeadStage = availableHeadstages[hsInfo.Serial]; 
            // The layout is applied before the insert or eject, so the plate handler is brought to
            // the headstage's stored state.
            fakePlate.SetPlateLayout(fakeDataSource.ConnectedHeadStage.Plate, fakeDataSource.ConnectedHeadStage.PlateType);
            if (fakeDataSource.ConnectedHeadStage.PlateInserted)
            {
                fakePlate.InsertPlate();
            }
            else
            {
                fakePlate.EjectPlate();
            }
            // The data source, stimulator and plate handler are always reported as Connected.
            Dictionary<VelvaVia.VelvaVia.enXpressComponent, VelvaVia.VelvaVia.enConnectionState> connectionInfo = new Dictionary<VelvaVia.VelvaVia.enXpressComponent, VelvaVia.VelvaVia.enConnectionState>()
            {
                { VelvaVia.VelvaVia.enXpressComponent.DataSource, VelvaVia.VelvaVia.enConnectionState.Connected },
                { VelvaVia.VelvaVia.enXpressComponent.Stimulator, VelvaVia.VelvaVia.enConnectionState.Connected },
                { VelvaVia.VelvaVia.enXpressComponent.PlateHandler, VelvaVia.VelvaVia.enConnectionState.Connected}
            };
            // Temperature control is reported as Connected only for a MultiwellMEA headstage; for
            // example, a MultiwellSysavik headstage gets Disconnected here.
            if (availableHeadstages[hsInfo.Serial].Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA)
            {
                connectionInfo.Add(VelvaVia.VelvaVia.enXpressComponent.TemperatureControl, VelvaVia.VelvaVia.enConnectionState.Connected);
            }
            else
            {
                connectionInfo.Add(VelvaVia.VelvaVia.enXpressComponent.TemperatureControl, VelvaVia.VelvaVia.enConnectionState.Disconnected);
            }
            // MultiwellSysavik maps to the Sysavik device type, and every other data source maps
            // to MultiwellMEA.
            fakeStimulator.DeviceType = availableHeadstages[hsInfo.Serial].Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik ?
                                            VelvaVia.VelvaVia.enDeviceType.MultiwellSysavik : VelvaVia.VelvaVia.enDeviceType.MultiwellMEA;
            IsConnected = true;
            // The event reports MultiwellMEA only when the data source is MultiwellMEA, and
            // MultiwellSysavik otherwise.
            EvtConnectionState?.Invoke(this, new VelvaVia.VelvaVia.ConnectionStateEventArgs(connectionInfo, true, availableHeadstages[hsInfo.Serial].Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA ? 
                                            VelvaVia.VelvaVia.enDeviceType.MultiwellMEA : VelvaVia.VelvaVia.enDeviceType.MultiwellSysavik));
        }
        /// <summary>
        /// Needs a serial added through AddAvailableLedStimulator, or the indexer throws. The
        /// stored details are copied into the fake LED's own info object.
        /// </summary>
        public void ConnectLedStimulator(string serialNumber, bool checkForFirmwareUpdate, string firmwarePath = "")
        {
            fakeLed.StimulatorInfo.Copy(availableLeds[serialNumber]);
            fakeLed.IsConnected = true;
            Dictionary<VelvaVia.VelvaVia.enXpressComponent, VelvaVia.VelvaVia.enConnectionState> connectionInfo = new Dictionary<VelvaVia.VelvaVia.enXpressComponent, VelvaVia.VelvaVia.enConnectionState>()
            {
                { VelvaVia.VelvaVia.enXpressComponent.LedStimulator, VelvaVia.VelvaVia.enConnectionState.Connected }
            };
            EvtConnectionState?.Invoke(this, new VelvaVia.VelvaVia.ConnectionStateEventArgs(connectionInfo, true, VelvaVia.VelvaVia.enDeviceType.MultiwellLedStim));
        }
        /// <summary>
        /// All four components are reported as Disconnected whatever was connected before;
        /// fromDeviceRemove is ignored.
        /// </summary>
        public void Disconnect(bool fromDeviceRemove = false)
        {
            Dictionary<VelvaVia.VelvaVia.enXpressComponent, VelvaVia.VelvaVia.enConnectionState> connectionInfo = new Dictionary<VelvaVia.VelvaVia.enXpressComponent, VelvaVia.VelvaVia.enConnectionState>()
            {
                { VelvaVia.VelvaVia.enXpressComponent.DataSource, VelvaVia.VelvaVia.enConnectionState.Disconnected },
                { VelvaVia.VelvaVia.enXpressComponent.Stimulator, VelvaVia.VelvaVia.enConnectionState.Disconnected },
                { VelvaVia.VelvaVia.enXpressComponent.PlateHandler, VelvaVia.VelvaVia.enConnectionState.Disconnected},
                { VelvaVia.VelvaVia.enXpressComponent.TemperatureControl, VelvaVia.VelvaVia.enConnectionState.Disconnected}
            };
            IsConnected = false;
            // The device type comes from the data source settings rather than from the headstage,
            // which SetDataSource can change.
            EvtConnectionState?.Invoke(this, new VelvaVia.VelvaVia.ConnectionStateEventArgs(connectionInfo, false, 
                                        fakeDataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA ? 
                                        VelvaVia.VelvaVia.enDeviceType.MultiwellMEA : VelvaVia.VelvaVia.enDeviceType.MultiwellSysavik));
            // Cleared only after the event, so handlers can still read the connected headstage
            // while the event runs.
            fakeDataSource.ConnectedHeadStage = null;
        }
        public void DisconnectLedStimulator()
        {
            Dictionary<VelvaVia.VelvaVia.enXpressComponent, VelvaVia.VelvaVia.enConnectionState> connectionInfo = new Dictionary<VelvaVia.VelvaVia.enXpressComponent, VelvaVia.VelvaVia.enConnectionState>()
            {
                { VelvaVia.VelvaVia.enXpressComponent.LedStimulator, VelvaVia.VelvaVia.enConnectionState.Disconnected }
            };
            // The event is raised before the info is reset, so handlers still see the stimulator's
            // details.
            EvtConnectionState?.Invoke(this, new VelvaVia.VelvaVia.ConnectionStateEventArgs(connectionInfo, false, VelvaVia.VelvaVia.enDeviceType.MultiwellLedStim));
            fakeLed.StimulatorInfo.Copy(new InfoLedStimulator());
            fakeLed.IsConnected = false;
        }
        /// <summary>
        /// Goes through the interface properties, which return the fake instances, so each
        /// component is reinitialised in turn.
        /// </summary>
        public void Initialize()
        {
            DataSource.Initialize();
            LedStimulator.Initialize();
            PlateHandler.Initialize();
            Stimulator.Initialize();
            TemperatureControl.Initialize();
        }
        /// <summary>
        /// Changes the data source and the stimulator type without raising any connection event;
        /// the mapping is the same as in Connect.
        /// </summary>
        public void SetDataSource(DataSourceSettings.enDataSource source)
        {
            DataSource.Settings.SelectedDataSource = source;
            fakeStimulator.DeviceType = source == DataSourceSettings.enDataSource.MultiwellSysavik ?
                                            VelvaVia.VelvaVia.enDeviceType.MultiwellSysavik : VelvaVia.VelvaVia.enDeviceType.MultiwellMEA;
        }
 
        public void SetDigitalOutBit(int instanceIndex)
        {
        }

        /// <summary>
        /// Adds a fake headstage to the available devices and announces its arrival
        /// </summary>
        public void AddAvailableMultiwellHeadstage(FakeHeadstageState headstage)
        {
            // Adding a serial again replaces its dictionary entry but appends another
            // InfoHeadstage to the matching list.
            availableHeadstages[headstage.Settings.SerialNumber] = headstage;
            if (headstage.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
            {
                Random rand = new Random();
                // Sysavik entries get two random five-digit strings between 10000 and 99998,
                // because Random.Next excludes its upper bound.
                AvailableSysavikDevices.Add(new InfoHeadstage(headstage.Settings.SerialNumber, rand.Next(10000,99999).ToString(), rand.Next(10000, 99999).ToString(), 0));
                // DateTime.Now.Ticks is read when the task runs, not when this method is called.
                Task.Run(() => EvtDeviceArrivalRemoval?.Invoke(this, new VelvaVia.VelvaVia.ArrivalRemovalEventArgs(DateTime.Now.Ticks, VelvaVia.VelvaVia.enDeviceType.MultiwellSysavik, VelvaVia.VelvaVia.enDeviceArrivalRemoval.DeviceArrived,
                                                "Incub8 arrived", headstage.Settings.SerialNumber, null, null)));
            }
            else
            {
                // Entries that are not Sysavik are built from the serial alone.
                AvailableMultiwellDevices.Add(new InfoHeadstage(headstage.Settings.SerialNumber));
                Task.Run(() => EvtDeviceArrivalRemoval?.Invoke(this, new VelvaVia.VelvaVia.ArrivalRemovalEventArgs(DateTime.Now.Ticks, VelvaVia.VelvaVia.enDeviceType.MultiwellMEA, VelvaVia.VelvaVia.enDeviceArrivalRemoval.DeviceArrived,
                                                                "MEA arrived", headstage.Settings.SerialNumber, null, null)));
            }
        }

        /// <summary>
        /// Removes a fake headstage from the available devices and announces its removal
        /// </summary>
        public void RemoveAvailableMultiwellHeadstage(FakeHeadstageState headstage)
        {
            // A serial that is not present is tolerated: Dictionary.Remove returns false and
            // RemoveAll removes nothing. The list is chosen by the passed headstage's data source,
            // so it must match the one used at registration.
            availableHeadstages.Remove(headstage.Settings.SerialNumber);
            if (headstage.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
            {
                // RemoveAll removes every entry with this serial, including duplicates from
                // repeated adds.
                AvailableSysavikDevices.RemoveAll(i => i.Serial == headstage.Settings.SerialNumber);
                Task.Run(() => EvtDeviceArrivalRemoval?.Invoke(this, new VelvaVia.VelvaVia.ArrivalRemovalEventArgs(DateTime.Now.Ticks, VelvaVia.VelvaVia.enDeviceType.MultiwellSysavik, VelvaVia.VelvaVia.enDeviceArrivalRemoval.DeviceRemoved,
                                                "Incub8 removed", headstage.Settings.SerialNumber, null, null)));
            }
            else
            {
                AvailableMultiwellDevices.RemoveAll(i => i.Serial == headstage.Settings.SerialNumber);
                Task.Run(() => EvtDeviceArrivalRemoval?.Invoke(this, new VelvaVia.VelvaVia.ArrivalRemovalEventArgs(DateTime.Now.Ticks, VelvaVia.VelvaVia.enDeviceType.MultiwellMEA, VelvaVia.VelvaVia.enDeviceArrivalRemoval.DeviceRemoved,
                                                "MEA removed", headstage.Settings.SerialNumber, null, null)));
            }
        }

        /// <summary>
        /// Adds a fake LED stimulator to the available devices and announces its arrival
        /// </summary>
        public void AddAvailableLedStimulator(InfoLedStimulator stimulator)
        {
            AvailableMultiwellLedStimDevices.Add(stimulator.SerialNumber);
            availableLeds[stimulator.SerialNumber] = stimulator;
            // The fake LED's info shows the most recently added stimulator even before any
            // connect.
            fakeLed.StimulatorInfo.Copy(stimulator);
            Task.Run(() => EvtDeviceArrivalRemoval?.Invoke(this, new VelvaVia.VelvaVia.ArrivalRemovalEventArgs(DateTime.Now.Ticks, VelvaVia.VelvaVia.enDeviceType.MultiwellLedStim, VelvaVia.VelvaVia.enDeviceArrivalRemoval.DeviceArrived,
                                                "LED Arrived", stimulator.SerialNumber, null, null)));
        }

        /// <summary>
        /// Removes a fake LED stimulator from the available devices and announces its removal
        /// </summary>
        public void RemoveAvailableLedStimulator(InfoLedStimulator stimulator)
        {
            // List.Remove removes only the first occurrence of the serial. The fake LED's copied
            // info is left unchanged.
            AvailableMultiwellLedStimDevices.Remove(stimulator.SerialNumber);
            availableLeds.Remove(stimulator.SerialNumber);
            Task.Run(() => EvtDeviceArrivalRemoval?.Invoke(this, new VelvaVia.VelvaVia.ArrivalRemovalEventArgs(DateTime.Now.Ticks, VelvaVia.VelvaVia.enDeviceType.MultiwellLedStim, VelvaVia.VelvaVia.enDeviceArrivalRemoval.DeviceRemoved,
                                                "LED Removed", stimulator.SerialNumber, null, null)));
        }

        public void InsertPlate(DataSourceSettings.enDataSource selectedDataSource, InfoPlate.enPlateLayout plate, int plateType)
        {
            // MultiwellMEA means no Incub8 adapter, and any other data source selects
            // Incub8WithMultiwellAdapter. This is set before the layout and the insertion.
            PlateHandler.PlateSupportInfo.Incub8Adapter = selectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA ? PlateSupportInfo.enIncub8Adapter.NoIncub8 : PlateSupportInfo.enIncub8Adapter.Incub8WithMultiwellAdapter;
            PlateHandler.SetPlateLayout(plate, plateType);
            PlateHandler.InsertPlate();
        }

        public void EjectPlate()
        {
            // Passes straight to the plate handler; any resulting clamp event then reaches
            // OnPlateClampState.
            PlateHandler.EjectPlate();
        }
    }
}
