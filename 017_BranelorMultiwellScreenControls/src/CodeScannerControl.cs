/*
 * Wraps a native Bluetooth code scanner library behind the CodeScannerControlBase API, turning the
 * JSON strings that ScannerCommunicator passes back into properties and events. The constructor
 * loads settings, restores the saved MAC address and registers a discovery callback through
 * Initialize. The connect, disconnect, scan and connection-check methods test IsInitialized first
 * and report failure without calling native code. A device scan fills AvailableMacAddresses
 * through RegisteredEventHandler; the caller picks one with SetCurrentMacAddress and then calls
 * ConnectToScanner, which connects, authenticates and stores the MAC. Scanned codes arrive in
 * OnDataReceived, which classifies them and raises EvtScannerDataReceived, and after a successful
 * disconnect a timer blocks reconnecting until it elapses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings;
using Branelor.Tools;
using Newtonsoft.Json.Linq;
using Timer = System.Timers.Timer;
#pragma warning disable 67
namespace Branelor.Multiwell.ScreenControls
{
#region class CodeScannerControl

    public sealed class CodeScannerControl : CodeScannerControlBase
    {
        /// <summary>
        /// Failure text reported by every operation that is refused because Initialize did not
        /// succeed.
        /// </summary>
        private const string notInitializedText = "CodeScanner hasn't been initialized yet.";
        private readonly ScannerCommunicator scannerCommunicator;
        private string lastUsedHeadStageId;
        private Timer disconnectTimer;
        /// <summary>
        /// Both callbacks are held in readonly fields so the delegates handed to native code stay
        /// referenced for the life of this object; a delegate created inline at the call site could
        /// be garbage collected while the native library still calls it.
        /// </summary>
        private readonly ScannerCommunicator.Callback callbackRegisteredEventHandler;
        private readonly ScannerCommunicator.Callback callbackOnDataReceived;
        /// <summary>
        /// Guards AvailableMacAddresses, which is cleared in StartScanningForScanners and filled
        /// from the discovery callback; it is public and settable so callers can lock on the same
        /// object while reading the list.
        /// </summary>
        public override object LockObject { get; set; }


        #region properties
        public override bool IsScanning { get; protected set; }
        public override bool IsInitialized { get; protected set; }
        /// <summary>
        /// Must be assigned before a headstage code is received, because OnDataReceived calls
        /// Contains on it to decide whether LastUsedHeadStageId changes.
        /// </summary>
        public override string[] HeadstageSerialNumbers { protected get; set; }
        public override CodeScannerSettings Settings { get; set; }
        private string CommonPrefix { get; set; }
        private string CommonPostfix { get; set; }
        /// <summary>
        /// Raw "code" value of the most recent scan message; null when the message has no "code"
        /// field.
        /// </summary>
        public string ReceivedData { get; set; }

        public override string LastUsedHeadStageId
        {
            get => lastUsedHeadStageId;
            // Raises EvtNewLastUsedHsId on every assignment, including when the value is
            // unchanged.
            set
            {
                lastUsedHeadStageId = value;
                EvtNewLastUsedHsId?.Invoke(this, new LastHeadStageIdSetEventArgs(value));
            }
        }

        public override List<string> AvailableMacAddresses { get; set; }
        #endregion

        #region Events

        public override event EventHandler<ScannerDataEventArgs> EvtScannerDataReceived;
        /// <summary>
        /// Returns the ToString of each subscriber's target object, so callers can see who is
        /// listening; the list is empty when nobody has subscribed.
        /// </summary>
        public override List<string> GetEvtScannerDataReceivedInvocationList()
        {
            List<string> allMethods = new List<string>();
            Delegate[] allInvocations = EvtScannerDataReceived?.GetInvocationList();
            if (allInvocations != null)
            {
                foreach (var invocation in allInvocations)
                {
                    allMethods.Add(invocation.Target.ToString());
                }
            }

            return allMethods;
        }
        public override event EventHandler EvtUpdateAvailableHeadstageSerialNumbers;

        public override event EventHandler<LastHeadStageIdSetEventArgs> EvtNewLastUsedHsId;
        public override event EventHandler<DisConnectedScannerEventArgs> EvtDisConnectScanner;
        public override event EventHandler<string> EvtNewMacAddressDiscovered;
        public override event EventHandler<DisconnectTimerChangedEventArgs> EvtDisconnectTimerChanged;
        #endregion

        #region ctor

        /// <summary>
        /// A null argument makes the control create its own ScannerCommunicator. Any exception is
        /// caught and shown in a message box, so construction never throws, but the object can then
        /// be left with IsInitialized false.
        /// </summary>
        public CodeScannerControl(ScannerCommunicator scannerCommunicatorParameter = null )
        {
            try
            {
                LockObject = new object();
                SetTimerToDefaultValues();

                // The delegates must exist before Initialize runs, because Initialize hands
                // callbackRegisteredEventHandler to the communicator.
                this.callbackRegisteredEventHandler = this.RegisteredEventHandler;
                this.callbackOnDataReceived = this.OnDataReceived;

                this.AvailableMacAddresses = new List<string>();
                this.CommonPrefix = "";
                this.CommonPostfix = "\r\n";


                this.Settings = new CodeScannerSettings();
                this.Settings.FillPropertiesWithInfosFromFile();
                // The communicator has to be assigned before SetCurrentMacAddress, which writes
                // the restored address into it.
                this.scannerCommunicator = scannerCommunicatorParameter ?? new ScannerCommunicator();
                // Restores the address saved in settings; a null value is skipped and a malformed
                // one only shows an error box.
                this.SetCurrentMacAddress(this.Settings.LastUsedMacAddress);

                // The returned ResultTuple is not checked here; its outcome is visible afterwards
                // only through IsInitialized.
                this.Initialize();
                this.scannerCommunicator.Log($"CodeScannerControl ctor finished successfully.");
            }
            catch (Exception e)
            {
                //To make setting a breakpoint here possible and take a look at this.AavilableSerialNumbers.
                string hereCurrentDirectoryMightBePausingYouDialogue = Environment.CurrentDirectory;
                scannerCommunicator?.Log($"CodeScannerControl ctor failed: {e.Message}");
                MessageBox.Show($"Exception occured while creating CodeScannerControl.\n{e.Message}", "Exception occured",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
        #endregion

        #region CodeScannerBase Methods
        /// <summary>
        /// 	This method will be called in the constructors of this class.
        /// </summary>
        /// <returns></returns>
        public override ResultTuple Initialize()
        {
            try
            {
                // RegisterEvent returns -1 when the native library file is not found at its
                // relative path; otherwise it returns the native init code, where 0 means success.
                int resultRegisterEvent = this.scannerCommunicator.RegisterEvent(this.callbackRegisteredEventHandler);
                if (resultRegisterEvent != 0)
                {
                    this.IsInitialized = false;
                    return ResultTuple.CreateFailTuple(
                        $"Initialization failed with code: {resultRegisterEvent}.");
                }
                
                this.IsInitialized = true;
                return ResultTuple.CreateOkTuple();
            }
            catch (Exception e)
            {
                this.IsInitialized = false;
                return ResultTuple.CreateFailTuple($"Initialization failed with message: {e.Message}");
            }
        }
        /// <summary>
        /// Use this method only once, before any connection attempts. If someone has already connected to a scanner, then <see cref="LastUsedHeadStageId"/> will already have a value.
        /// </summary>
        /// <param name="headStageSerialNumber">Invalid argument obviously won't change <see cref="LastUsedHeadStageId"/>.</param>
        /// <returns></returns>
        public override ResultTuple SetInitialLastUsedHeadStageId(string headStageSerialNumber)
        {
            try
            {
                // Only the first valid id is accepted: "N/A", null and empty strings are rejected,
                // as is any call once an id is already set. For example, passing "HS1" and then
                // "HS2" keeps "HS1" and the second call fails.
                if (headStageSerialNumber != "N/A" &&
                    !string.IsNullOrEmpty(headStageSerialNumber) &&
                    this.LastUsedHeadStageId == null)
                {
                    this.LastUsedHeadStageId = headStageSerialNumber;
                    return ResultTuple.CreateOkTuple();
                }
                
                return ResultTuple.CreateFailTuple(
                    $"Id is either set or the parameter is invalid.");
            }
            catch (Exception e)
            {
                return ResultTuple.CreateFailTuple(
                    $"SetInitialLastUsedHeadstageID failed using argument \"{headStageSerialNumber}\" with message:\n{e.Message}");
            }
        }

        #region Events
        /// <summary>
        /// A proxy event handler for <see cref="ScannerCommunicator.RegisterEvent"/>
        /// receives JSON for scan and disconnect events.
        /// </summary>
        /// <param name="message"></param>
        private void RegisteredEventHandler(string message)
        {
            this.scannerCommunicator.Log($"RegisteredEventHandler called with arg: {message}");
            try
            {

                // Expects a JSON object with a "msg" field; only "scan" is acted on, and any other
                // value falls through the switch. Parse errors propagate back to the caller of the
                // callback.
                JObject json = JObject.Parse(message);
                var msg = json["msg"]?.ToString();
                switch (msg)
                {
                    case "scan":
                        {
                            // A missing "mac" field yields null, which is passed on and added to
                            // the list as is.
                            var macAddress = json["mac"]?.ToString();
                            this.AddToAvailableMacAddresses(macAddress);
                            break;
                        }
                    case "disconnect":
                        {
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }


        /// <summary>
        /// A proxy event handler for OnDataReceived.
        /// Receives scanned data as JSON.
        /// </summary>
        /// <param name="data"></param>
        private void OnDataReceived(string data)
        {
            this.scannerCommunicator.Log($"OnDataReceived called with arg: {data}");
            try
            {
                // The data is expected to be a JSON object whose "code" field holds the scanned
                // text.
                JObject json = JObject.Parse(data);
                var value = json["code"]?.ToString();
                this.ReceivedData = value;
                // VerifyData returns the category and the payload; the raw value is kept as well,
                // so the event carries both.
                var (dataType, dataForEventArg) = VerifyData(value);
                if (dataType == enScannerDataType.HeadStageId)
                {
                    // Raised before the membership check, so handlers can refresh
                    // HeadstageSerialNumbers before it is read.
                    this.EvtUpdateAvailableHeadstageSerialNumbers?.Invoke(this, EventArgs.Empty);
                    // Only known serial numbers become LastUsedHeadStageId; unknown headstage
                    // codes are still reported through EvtScannerDataReceived below.
                    if (this.HeadstageSerialNumbers.Contains(dataForEventArg))
                    {
                        this.LastUsedHeadStageId = dataForEventArg;
                    }
                }

                IScannerDataObject scannerDataObject;
                switch (dataType)
                {
                    case enScannerDataType.Undefined:
                    case enScannerDataType.Invalid:
                        scannerDataObject = new ScannerDataUnidentified() { PayloadPlaceholder = dataForEventArg };
                        break;
                    case enScannerDataType.HeadStageId:
                        scannerDataObject = new ScannerDataHeadstage() { HeadstageSerialNumber = dataForEventArg };
                        break;
                    case enScannerDataType.PlateId:
                        // The payload is split on '-': "96W-00123-A" gives plate type "96W" and
                        // serial "00123", and anything after the second dash is dropped. The
                        // payload must contain at least one dash for index 1 to exist.
                        scannerDataObject = new ScannerDataPlate()
                        {
                            PlateTypeID = dataForEventArg.Split('-')[0],
                            PlateSerialNumber = dataForEventArg.Split('-')[1],
                        };
                        break;
                    case enScannerDataType.Test:
                        scannerDataObject = new ScannerDataTest() { Testdata = dataForEventArg };
                        break;
                    default:
                        // Any enScannerDataType value added later must get a case here, or every
                        // scan of that type throws.
                        throw new ArgumentOutOfRangeException();
                }
                //"value" is the raw received string "dataForEventArg" the payload.
                this.EvtScannerDataReceived?.Invoke(this, new ScannerDataEventArgs(value, dataType, scannerDataObject));
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread because no
        /// SynchronizingObject is set, so handlers of EvtDisconnectTimerChanged that touch controls
        /// must marshal to the UI thread themselves.
        /// </summary>
        private void StopDisconnectTimerAfterThreeSeconds(object sender, EventArgs e)
        {
            this.disconnectTimer.Stop();
            this.EvtDisconnectTimerChanged?.Invoke(this, new DisconnectTimerChangedEventArgs(false));
        }
        /// <summary>
        /// Detaches the handler from the old timer before replacing it, so a timer that is already
        /// running cannot later raise EvtDisconnectTimerChanged for a wait that has been
        /// superseded.
        /// </summary>
        private void SetTimerToDefaultValues()
        {
            if (this.disconnectTimer != null)
            {
                this.disconnectTimer.Stop();
                this.disconnectTimer.Elapsed -= this.StopDisconnectTimerAfterThreeSeconds;
            }
            this.disconnectTimer = new Timer();
            this.disconnectTimer.Interval = 3000;
            this.disconnectTimer.Elapsed += this.StopDisconnectTimerAfterThreeSeconds;
        }
        #endregion
        /// <summary>
        /// Before you connect you have to select a mac address first.
        /// </summary>
        public override void ConnectToScanner()
        {
            if (!this.IsInitialized)
            {
                this.EvtDisConnectScanner?.Invoke(this,
                    new DisConnectedScannerEventArgs(ResultTuple.CreateFailTuple(notInitializedText),
                        this.GetCurrentMacAddress(), enDisOrConnect.Connect));
                return;
            }
            try
            {
                // Enabled is true only during the wait that follows a successful disconnect.
                if (this.disconnectTimer.Enabled)
                {
                    this.SetTimerToDefaultValues();
                    // The replacement timer waits half of the default. Example: a disconnect at 0
                    // s starts 3000 ms; a connect attempt at 1 s replaces that timer with one of
                    // 1500 ms, so the wait now ends at 2.5 s instead of 3 s.
                    this.disconnectTimer.Interval /= 2;
                    this.disconnectTimer.Start();
                    this.EvtDisConnectScanner?.Invoke(this, new DisConnectedScannerEventArgs(ResultTuple.CreateFailTuple("Please wait for the scanner to disconnect before attempting to connect again."), this.GetCurrentMacAddress(), enDisOrConnect.Connect));
                    return;
                }
                ResultTuple result;

                // Connect uses the communicator's current MacAddress, so SetCurrentMacAddress must
                // be called first. The callback registered here routes every scanned code to
                // OnDataReceived.
                var connectResult = this.scannerCommunicator.Connect(this.callbackOnDataReceived);
                if (connectResult == null)
                {
                    result = ResultTuple.CreateFailTuple("Connecting went wrong with code:\nAB98CDD2-F830-4A61-A89A-56B78CEDA949");
                }
                else
                {
                    JObject json = JObject.Parse(connectResult);
                    var deviceName = json["device_name"]?.ToString();
                    var macAddress = json["mac"]?.ToString();
                    var productName = json["product_name"]?.ToString();
                    // A missing or non-numeric "status" becomes -1 and is treated as failure. For
                    // example, "status":"0" gives 0 and succeeds, while a reply without a status
                    // field gives -1.
                    int status =
                        Int32.TryParse(json["status"]?.ToString(), out var n) == true
                            ? int.Parse(json["status"]?.ToString() ?? string.Empty)
                            : -1;
                    if (status != 0)
                    {
                        result = ResultTuple.CreateFailTuple(
                            $"Connecting to scanner failed with code: {status}.\n" +
                            $"The resulting device name is: {deviceName}\n" +
                            $"The resulting MacAddress is: {macAddress}\n" +
                            $"The resulting product name: {productName}\n" +
                            $"Saved MacAddress is: {this.scannerCommunicator.MacAddress}");

                    }
                    else
                    {
                        result = ResultTuple.CreateOkTuple();
                    }
                }
                if (result.IsOK())
                {
                    var authResult = this.scannerCommunicator.Auth();
                    // Any nonzero return code counts as an authentication failure, as in
                    // IsCurrentlyConnectedToScanner, so a return of -1 (no MAC address set)
                    // does not save the MAC address below.
                    if (authResult != 0)
                    {
                        result = ResultTuple.CreateFailTuple(
                            $"Scanner authentication failed with code {authResult}."); ;
                    }
                    else
                    {
                        // The address is stored in settings only after both the connect and the
                        // authentication have succeeded.
                        this.Settings.LastUsedMacAddress = this.scannerCommunicator.MacAddress;
                    }
                }

                // The outcome, success or failure, is always delivered through this event rather
                // than a return value.
                this.EvtDisConnectScanner?.Invoke(this,
                    new DisConnectedScannerEventArgs(result, this.scannerCommunicator.MacAddress,
                        enDisOrConnect.Connect));

            }
            // ReSharper disable once RedundantCatchClause
            catch (Exception e)
            {
                throw;
            }
        }
        public override void DisconnectFromScanner()
        {
            if (!this.IsInitialized)
            {
                this.EvtDisConnectScanner?.Invoke(this,
                    new DisConnectedScannerEventArgs(ResultTuple.CreateFailTuple(notInitializedText),
                        this.GetCurrentMacAddress(), enDisOrConnect.Disconnect));
                return;
            }
            try
            {
                // This inner try turns exceptions from the native disconnect into a failed result,
                // so EvtDisConnectScanner still fires.
                var result = ResultTuple.CreateOkTuple();
                try
                {
                    var disconnectResult = this.scannerCommunicator.Disconnect();
                    if (disconnectResult != 0)
                    {
                        result = ResultTuple.CreateFailTuple(
                            $"Disconnecting from from scanner failed with code: {disconnectResult}");
                    }
                    else
                    {
                        // The timer starts only after a successful disconnect; while it runs,
                        // ConnectToScanner refuses to connect.
                        this.SetTimerToDefaultValues();
                        this.disconnectTimer.Start();
                        this.EvtDisconnectTimerChanged?.Invoke(this, new DisconnectTimerChangedEventArgs(true));
                    }
                }
                catch (Exception ex)
                {
                    result = ResultTuple.CreateFailTuple($"Exception occurred while disconnecting from Scanner:\n{ex.Message}");
                }
                this.EvtDisConnectScanner?.Invoke(this,
                    new DisConnectedScannerEventArgs(result, this.scannerCommunicator.MacAddress,
                        enDisOrConnect.Disconnect));
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// The connection is probed by authenticating again. A nonzero code, an exception, or a
        /// missing MAC address (which makes Auth return -1) all read as not connected.
        /// </summary>
        public override bool IsCurrentlyConnectedToScanner()
        {
            if (!this.IsInitialized)
            {
                return false;
            }
            try
            {
                var authResult = this.scannerCommunicator.Auth();
                if (authResult != 0)
                    return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override ResultTuple StartScanningForScanners()
        {
            if (!this.IsInitialized)
            {
                return ResultTuple.CreateFailTuple(notInitializedText);
            }
            try
            {
                // Cleared under LockObject because AddToAvailableMacAddresses writes to the same
                // list under that lock when devices are discovered.
                lock (this.LockObject)
                {
                    this.AvailableMacAddresses.Clear();
                }

                // The device list is only parsed, not kept; malformed JSON throws here before
                // StartScan is ever reached.
                var deviceString = this.scannerCommunicator.GetDevices();
                if (!string.IsNullOrEmpty(deviceString))
                {
                    JObject.Parse(this.scannerCommunicator.GetDevices());
                }

                var startScanResult = this.scannerCommunicator.StartScan();
                if (startScanResult != 0)
                {
                    return ResultTuple.CreateFailTuple("Starting the scan failed: " + startScanResult.ToString());
                }

                // IsScanning is set only when the native start call returns 0.
                this.IsScanning = true;
                return ResultTuple.CreateOkTuple();


            }
            catch (Exception e)
            {
                throw;
            }
        }

        public override ResultTuple StopScanningForScanners()
        {
            if (!this.IsInitialized)
            {
                return ResultTuple.CreateFailTuple(notInitializedText);
            }
            try
            {
                int stopScanResult = this.scannerCommunicator.StopScan();
                if (stopScanResult != 0)
                {
                    return ResultTuple.CreateFailTuple("Stopping the scan failed: " + stopScanResult.ToString());
                }

                this.IsScanning = false;
                return ResultTuple.CreateOkTuple();

            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Distinct replaces the list with a new instance, so a repeated announcement leaves a
        /// single entry ("A" added to ["A"] still gives ["A"]). Code holding the old list reference
        /// will not see later additions. The event is raised outside the lock, including for
        /// duplicates.
        /// </summary>
        protected override void AddToAvailableMacAddresses(string macAddress)
        {
            try
            {
                lock (this.LockObject)
                {
                    this.AvailableMacAddresses.Add(macAddress);
                    this.AvailableMacAddresses = this.AvailableMacAddresses.Distinct().ToList();
                }

                this.EvtNewMacAddressDiscovered?.Invoke(this, macAddress);
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns whatever address the communicator holds; this is null until one has been set.
        /// </summary>
        public override string GetCurrentMacAddress()
        {
            try
            {
                return this.scannerCommunicator.MacAddress;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// A null address is ignored without feedback. An address that fails MacRegex shows an
        /// error box and leaves the current address unchanged. A valid one is written to both the
        /// communicator and the settings.
        /// </summary>
        public override void SetCurrentMacAddress(string macAddress)
        {
            try
            {
                if (macAddress != null)
                {
                    if (MacRegex.Match(macAddress).Success)
                    {
                        this.scannerCommunicator.MacAddress = macAddress;
                        this.Settings.LastUsedMacAddress = macAddress;
                    }
                    else
                    {
                        MessageBox.Show($"{macAddress} is not a valid MAC address!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        #endregion
    }
    #endregion
}
#pragma warning restore 67
