/*
 * Drives a multi-channel stimulus generator over USB by keeping per-generator stimulus and sync
 * data in dictionaries and sending it to the device on request. The constructor picks generator
 * IDs from the device type and builds the trigger bit masks. Connect subscribes to device status
 * polls, which update two state tracks (stimulate and download) and raise EvtState. SetStimulus
 * and SetTrigger only fill the cache; DownloadStimuli, DownloadTrigger and DownloadConfiguration
 * send it, and Start and Stop use the same trigger map. Device exceptions are caught per call and
 * reported through EvtError rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.Tools;
using Branelor.Usb;
using GalmeNex;

namespace VelvaVia
{
    /// <summary>
    /// Base for device-specific stimulators. Subclasses supply initialization, electrode
    /// configuration, the stimulus destination, sideband encoding and cleanup, and may hook
    /// connect, disconnect, mode setting and trigger source setup.
    /// </summary>
    public abstract class BaseStimulator : IDisposable
    {
        /// <summary>
        /// Retrigger behavior chosen by callers. SetTrigger translates it to the device enum, which
        /// DownloadTrigger sends.
        /// </summary>
        public enum enRetriggerAction { Ignore, Restart, Stop, Gate }
        /// <summary>
        /// Trigger choices for SetTrigger. Software maps to the manual or delayed source,
        /// OnDacqStart to internal trigger 0, and each DigitalInN to digital event code N.
        /// </summary>
        public enum enTrigger {
            Software,
            OnDacqStart,
            DigitalIn0,
            DigitalIn1,
            DigitalIn2,
            DigitalIn3,
            DigitalIn4,
            DigitalIn5,
            DigitalIn6,
            DigitalIn7,
            DigitalIn8,
            DigitalIn9,
            DigitalIn10,
            DigitalIn11,
            DigitalIn12,
            DigitalIn13,
            DigitalIn14,
            DigitalIn15,
            DigitalIn16,
            DigitalIn17,
            DigitalIn18,
            DigitalIn19,
            DigitalIn20,
            DigitalIn21,
            DigitalIn22,
            DigitalIn23,
            DigitalIn24,
            DigitalIn25,
            DigitalIn26,
            DigitalIn27,
            DigitalIn28,
            DigitalIn29,
            DigitalIn30,
            DigitalIn31
        }

        /// <summary>
        /// Owning instance, passed to the constructor and kept for subclasses.
        /// </summary>
        protected readonly VelvaVia velvaVia;

        /// <summary>
        /// Replaced by a fresh instance on every Connect, so event subscriptions are made per
        /// connection.
        /// </summary>
        protected CStg200xDownloadNet stimDevice;

        /// <summary>
        /// Hardware generator IDs. Public stimulus indices in SetStimulus are positions in this
        /// list, and element 0 is the generator whose status is read for the state events and
        /// IsRunning.
        /// </summary>
        protected List<int> stimulatorIDs;
        /// <summary>
        /// Generators that may receive sync or sideband data. It starts as a copy of stimulatorIDs
        /// but is a separate list.
        /// </summary>
        protected List<int> syncIDs;

        /// <summary>
        /// Base lock bit, shifted left by the connector index in GetStimulatorLockMask.
        /// </summary>
        private const uint BRANELOR_LOCK_MASK_STG = 16u;

        /// <summary>
        /// Two independent state tracks are reported together in each EvtState: whether stimulation
        /// runs, and whether a download is in progress.
        /// </summary>
        private enStimulatorState currentStateStimulate;
        private enStimulatorState currentStateDownload;

        private RetriggerActionEnumNet retriggerAction;
        /// <summary>
        /// Used by DownloadTrigger until SetTrigger overwrites it.
        /// </summary>
        private TriggerSourceEnumNet triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE0;
        /// <summary>
        /// Number of generators addressed by the trigger map and the loop array; equals the length
        /// of the list passed to SetStimulusGeneratorsToTrigger.
        /// </summary>
        private int stimulusGeneratorsToTrigger;
        /// <summary>
        /// One bit mask per generator, in the same order as stimulatorIDs; MapTrigger passes both
        /// arrays to SetupTrigger.
        /// </summary>
        private uint[] stimulusTrigger;
        private uint[] syncOutTrigger;

        public StimulatorSettings Settings { get; protected set; }

        public bool IsConnected { get; private set; }


        public event EventHandler<StimulatorStateEventArgs> EvtState;
        public event EventHandler<StimulatorErrorArgs> EvtError;

        /// <summary>
        /// Per-generator caches keyed by hardware ID, filled by SetStimulus and read by
        /// CheckStimulusFitsMemory, DownloadStimulus and MapTrigger.
        /// </summary>
        private readonly Dictionary<int, bool> loopStimulus = new Dictionary<int, bool>();
        /// <summary>
        /// Holds false for a generator whose last definition exceeded device memory;
        /// DownloadStimulus refuses such a generator.
        /// </summary>
        private readonly Dictionary<int, bool> definitionFitsMemory = new Dictionary<int, bool>();
        private readonly Dictionary<int, List<int>> stimulusData = new Dictionary<int, List<int>>();
        private readonly Dictionary<int, List<ulong>> stimulusDurations = new Dictionary<int, List<ulong>>();
        /// <summary>
        /// Sideband lists follow the same offset and repeat layout as the stimulus lists, built by
        /// MakeSidebandDataAndDurations.
        /// </summary>
        private readonly Dictionary<int, List<int>> sideBandData = new Dictionary<int, List<int>>();
        private readonly Dictionary<int, List<ulong>> sideBandDurations = new Dictionary<int, List<ulong>>();

        public VelvaVia.enDeviceType DeviceType { get; protected set; }

        /// <summary>
        /// Device type fixes the generator set: MEA uses 0 and 1, Sysavik uses 0, LedStim uses 0, 1
        /// and 2, and any other type uses none. Both state tracks start Disabled until polls or
        /// calls change them.
        /// </summary>
        protected BaseStimulator(VelvaVia xpress, VelvaVia.enDeviceType device) {
            velvaVia = xpress;
            DeviceType = device;
            stimDevice = new CStg200xDownloadNet();
            switch (device)
            {
                case VelvaVia.enDeviceType.MultiwellMEA:
                    SetStimulusGeneratorsToTrigger(new List<int>() { 0, 1 });
                    break;
                case VelvaVia.enDeviceType.MultiwellSysavik: 
                    SetStimulusGeneratorsToTrigger(new List<int>() { 0 });
                    break;
                case VelvaVia.enDeviceType.MultiwellLedStim: 
                    SetStimulusGeneratorsToTrigger(new List<int>() {0, 1, 2});
                    break;
                default: 
                    SetStimulusGeneratorsToTrigger(new List<int>());
                    break;
            }
            currentStateStimulate = enStimulatorState.Disabled;
            currentStateDownload = enStimulatorState.Disabled;
        }

        /// <summary>
        /// Builds one single-bit mask per generator ID. For IDs {0, 1, 2} both trigger arrays
        /// become {1, 2, 4}, the count becomes 3, and stimulatorIDs and syncIDs become independent
        /// copies of the list.
        /// </summary>
        protected void SetStimulusGeneratorsToTrigger(List<int> stimulusGeneratorsToTriggerList)
        {
            stimulusGeneratorsToTrigger = stimulusGeneratorsToTriggerList.Count;
            stimulusTrigger = new uint[stimulusGeneratorsToTriggerList.Count];
            syncOutTrigger = new uint[stimulusGeneratorsToTriggerList.Count];
            for (int i = 0; i < stimulusGeneratorsToTriggerList.Count; i++)
            {
                stimulusTrigger[i] = (uint)(1 << stimulusGeneratorsToTriggerList[i]);
                syncOutTrigger[i] = (uint)(1 << stimulusGeneratorsToTriggerList[i]);
            }
            stimulatorIDs = stimulusGeneratorsToTriggerList.ToList();
            syncIDs = stimulusGeneratorsToTriggerList.ToList();
        }

        /// <summary>
        /// Handles status polls from the device. v packs two status bits per generator, and only
        /// the pair belonging to stimulatorIDs[0] is read. The handler also runs while Connect is
        /// still in progress.
        /// </summary>
        private void OnStg200xPollStatusEvent(uint v, StgStatusNet stgStatus, int[] indexList) {
            // Polls that arrive before Connect has set IsConnected still pass because of the
            // connecting flag.
            if (!IsConnected && !connecting) return;
            // For stimulatorIDs[0] = 1 the value is shifted by 2, so bits 2 and 3 of v give the
            // status. A status other than idle or running leaves both tracks unchanged, but the
            // event is still raised.
            Stg200xTriggerStatusEnumNet state = (Stg200xTriggerStatusEnumNet)((v >> (2 * stimulatorIDs[0])) & 3);
            if (state == Stg200xTriggerStatusEnumNet.STG_200X_TRIGGER_STATUS_IDLE)
            {
                currentStateStimulate = enStimulatorState.Idle;
                currentStateDownload = enStimulatorState.Idle;
            }
            else if (state == Stg200xTriggerStatusEnumNet.STG_200X_TRIGGER_STATUS_RUNNING)
            {
                currentStateStimulate = enStimulatorState.Running;
                currentStateDownload = enStimulatorState.Disabled;
            }
            // During Disconnect the state event is suppressed so that Disconnect's own final
            // Disabled event is the last one raised.
            if (!disconnecting)
                EvtState?.Invoke(this, new StimulatorStateEventArgs(currentStateStimulate, currentStateDownload));
        }

        /// <summary>
        /// Returns false when not connected. Otherwise runs the subclass initialization and
        /// converts USB or native exceptions into an EvtError plus a false result.
        /// </summary>
        public bool Initialize()
        {
            if (!IsConnected)
            {
                return false;
            }
            try
            {
                return InitializeInternal();
            }
            catch (CUsbExceptionNet e)
            {
                string s = "Stimulator.Initialize(): " + e.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }
            catch (SEHException see)
            {
                string s = "Stimulator.Initialize(): " + see.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }
            return false;
        }

        protected abstract bool InitializeInternal();

        /// <summary>
        /// Set by Connect and Disconnect and read by the poll handler. They are volatile because
        /// polls may be delivered on another thread.
        /// </summary>
        private volatile bool connecting;
        private volatile bool disconnecting;

        /// <summary>
        /// Connects to the given USB entry with a lock mask derived from the connector index. The
        /// device's Connect must return 0 for IsConnected to become true. Returns the resulting
        /// connection state.
        /// </summary>
        internal bool Connect(CBranelorUsbListEntryNet usbDevice, int selectedConnectorIndex) {
            // An existing connection is torn down first, with Stop and CleanUp, before a new
            // device object is created.
            if (IsConnected)
            {
                Disconnect();
            }
            // Lets poll events through while IsConnected is still false during the connect call.
            connecting = true;
            IsConnected = false;
            try
            {
                stimDevice = new CStg200xDownloadNet();
                // The subscription is made before Connect so that polls arriving during the
                // connect are handled.
                stimDevice.Stg200xPollStatusEvent += OnStg200xPollStatusEvent;
                PrepareConnect();
                // A nonzero return code leaves IsConnected false without raising an error event.
                // Only exceptions raise EvtError and a Disabled state event.
                IsConnected = stimDevice.Connect(usbDevice, GetStimulatorLockMask(selectedConnectorIndex)) == 0;
            }
            catch (CUsbExceptionNet e)
            {
                IsConnected = false;
                currentStateStimulate = enStimulatorState.Disabled;
                currentStateDownload = enStimulatorState.Disabled;
                EvtState?.Invoke(this, new StimulatorStateEventArgs(currentStateStimulate, currentStateDownload));
                string s = "Stimulator.Connect(): " + e.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }
            catch (SEHException see)
            {
                IsConnected = false;
                currentStateStimulate = enStimulatorState.Disabled;
                currentStateDownload = enStimulatorState.Disabled;
                EvtState?.Invoke(this, new StimulatorStateEventArgs(currentStateStimulate, currentStateDownload));
                string s = "Stimulator.Connect(): " + see.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }
            // Cleared on every path, including after a caught exception.
            connecting = false;
            return IsConnected;
        }

        /// <summary>
        /// Connectors 0 to 3 get the base bit shifted by their index. For example, index 2 gives 16
        /// &lt;&lt; 2 = 64. Index 4 or higher gives a mask with all bits set.
        /// </summary>
        private static uint GetStimulatorLockMask(int selectedConnectorIndex)
        {
            return selectedConnectorIndex < 4 ? BRANELOR_LOCK_MASK_STG << selectedConnectorIndex : uint.MaxValue;
        }

        protected virtual void PrepareConnect()
        {
        }
        
        /// <summary>
        /// Does nothing when not connected. With fromDeviceRemove set, Stop and CleanUp are skipped
        /// and only the device object is disconnected and unsubscribed.
        /// </summary>
        internal void Disconnect(bool fromDeviceRemove = false)
        {
            if (!IsConnected)
                return;

            // Suppresses poll-driven state events for the whole teardown.
            disconnecting = true;
            
            try
            {
                // Stop and CleanUp both send commands to the device, so they are skipped when the
                // device is already gone.
                if (!fromDeviceRemove)
                {
                    Stop();
                    CleanUp();
                }

                // The poll handler is removed after the device disconnects; any poll arriving in
                // between is muted by the disconnecting flag.
                stimDevice.Disconnect();
                stimDevice.Stg200xPollStatusEvent -= OnStg200xPollStatusEvent;
                HandleDisconnect();
            }
            catch (CUsbExceptionNet e)
            {
                string s = "Stimulator.Disconnect(): " + e.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }
            catch (SEHException see)
            {
                string s = "Stimulator.Disconnect(): " + see.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }
            // Reached even after a caught exception, so callers always receive a final
            // Disabled/Disabled state and IsConnected ends false.
            currentStateStimulate = enStimulatorState.Disabled;
            currentStateDownload = enStimulatorState.Disabled;
            EvtState?.Invoke(this, new StimulatorStateEventArgs(currentStateStimulate, currentStateDownload));

            IsConnected = false;
            disconnecting = false;
        }
        
        protected virtual void HandleDisconnect()
        {
        }

        /// <summary>
        /// Wraps the subclass clear routine and reports USB or native exceptions through EvtError
        /// instead of throwing.
        /// </summary>
        protected void ClearElectrodeConfiguration()
        {
            try
            {
                ClearElectrodeConfigurationInternal();
            }
            catch (CUsbExceptionNet e)
            {
                string s = "Stimulator.ClearElectrodeConfiguration(): " + e.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }
            catch (SEHException see)
            {
                string s = "Stimulator.ClearElectrodeConfiguration(): " + see.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }
        }

        protected abstract void ClearElectrodeConfigurationInternal();

        /// <summary>
        /// Clears the channel data of one hardware generator. IDs not in stimulatorIDs are ignored.
        /// </summary>
        private void ClearStimulusDefinitionFromStg(int stimulusID)
        {
            if (!stimulatorIDs.Contains(stimulusID))
                return;
            try
            {
                stimDevice.ClearChannelData((uint)stimulusID);
            }
            catch (CUsbExceptionNet e)
            {
                string s = "Stimulator.ClearStimulusDefinitionFromStg(): " + e.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }
        }

        /// <summary>
        /// Clears every generator's channel data, then lets the subclass drop its cached last
        /// configuration.
        /// </summary>
        protected void ClearStimulusDefinitionsFromStg()
        {
            foreach (int sg in stimulatorIDs)
            {
                ClearStimulusDefinitionFromStg(sg);
            }

            ClearLastStimulusConfiguration();
        }

        protected abstract void ClearLastStimulusConfiguration();

        /// <summary>
        /// Clears sync data for every ID in syncIDs.
        /// </summary>
        protected void ClearSyncSignalsFromStg()
        {
            foreach (int sg in syncIDs)
            {
                ClearSyncSignalFromStg(sg);
            }
        }

        /// <summary>
        /// The ID check is against stimulatorIDs rather than syncIDs, so a sync ID is cleared only
        /// if it is also a stimulus generator.
        /// </summary>
        private void ClearSyncSignalFromStg(int stimulusID)
        {
            if (!stimulatorIDs.Contains(stimulusID))
                return;
            try
            {
                stimDevice.ClearSyncData((uint)stimulusID);
            }
            catch (CUsbExceptionNet e)
            {
                string s = "Stimulator.ClearSyncSignalFromStg: " + e.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }
        }

        /// <summary>
        /// Resets every DAC factor to +1 for even PathID and -1 for odd PathID, then sends all
        /// factors to the device. Only USB exceptions are reported through EvtError.
        /// </summary>
        protected void ResetDacAmplificationFactors()
        {
            // Sysavik devices skip all DAC handling, both here and in
            // DownloadDACAmplificationFactors.
            if (DeviceType == VelvaVia.enDeviceType.MultiwellSysavik)
                return;

            // DacLock is reached through the type name, so it is one lock shared by every
            // stimulator that touches DAC settings.
            lock (StimulatorSettings.DacLock)
            {
                // Set amplification factors to default values
                foreach (DACSettings dac in Settings.DACs)
                {
                    // Half of the DACs are connected to positive ouputs, the other half to negative
                    if (dac.PathID % 2 == 0)
                        dac.AmplificationFactor = 1;
                    else
                        dac.AmplificationFactor = -1;
                }
            }

            // Download amplificatioan factors
            try
            {
                // The lock is taken again for the download, so another thread may change factors
                // between the reset and the send.
                lock (StimulatorSettings.DacLock)
                {
                    foreach (DACSettings dac in Settings.DACs)
                    {
                        stimDevice.SetDacAmplificationFactor((uint)dac.PathID, dac.AmplificationFactor);
                    }
                }
            }
            catch (CUsbExceptionNet e)
            {
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, e.Message));
            }
        }

        /// <summary>
        /// Download the trigger source and retrigger mode
        /// </summary>
        protected bool DownloadTrigger()
        {
            // Sends the cached trigger source and retrigger action to every generator in
            // stimulatorIDs. The first USB exception stops the loop and returns false after an
            // EvtError.
            if (!IsConnected)
            {
                return false;
            }
            try
            {
                foreach (int currentStimulatorID in stimulatorIDs)
                {
                    SetTriggerSource(currentStimulatorID);
                    SetupRetriggerMode(currentStimulatorID);
                }
            }
            catch (CUsbExceptionNet e)
            {
                string s = "Stimulator.DownloadTrigger(): " + e.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends software trigger = start of stimulation
        /// </summary>
        public void Start()
        {
            // Silently ignored when not connected.
            if (!IsConnected)
            {
                return;
            }
            try
            {
                // The start is sent to every triggered generator at once. For IDs {0, 1} the map
                // is 3.
                uint triggerMap = GetTriggerMap();
                stimDevice.SendStart(triggerMap);
            }
            catch (CUsbExceptionNet e)
            {
                string s = "Stimulator.Start(): " + e.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }
            catch (OutOfMemoryException oe)
            {
                // An out-of-memory exception is only written to the console; no EvtError is
                // raised.
                Console.WriteLine(@"Stimulator start: " + oe.Message);
            }
        }

        /// <summary>
        /// Adds one bit per triggered generator. For distinct IDs the sum equals their bitwise OR;
        /// for example, {0, 1, 2} gives 1 + 2 + 4 = 7. With no generators the map is 0.
        /// </summary>
        protected uint GetTriggerMap()
        {
            uint triggerMap = 0U;
            for (int i = 0; i < stimulusGeneratorsToTrigger; i++)
                triggerMap += (uint)(1 << stimulatorIDs[i]);
            return triggerMap;
        }

        /// <summary>
        /// Mirrors Start: same guard, same trigger map, and the same console-only handling of
        /// out-of-memory exceptions.
        /// </summary>
        public void Stop()
        {
            if (!IsConnected)
            {
                return;
            }
            try
            {
                uint triggerMap = GetTriggerMap();
                stimDevice.SendStop(triggerMap);
            }
            catch (CUsbExceptionNet e)
            {
                string s = "Stimulator.Stop(): " + e.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }
            catch (OutOfMemoryException oe)
            {
                Console.WriteLine(@"Stimulator stop: " + oe.Message);
            }
        }

        /// <summary>
        /// Sets up the electrode/switch/DAC configuration according to the given SetupSettings
        /// </summary>
        public void DownloadConfiguration()
        {
            // Silently ignored when not connected, and no state event is raised in that case.
            if (!IsConnected)
            {
                return;
            }
            // The download track is Running during the subclass download and set back to Idle
            // afterwards, including after a caught USB exception.
            currentStateDownload = enStimulatorState.Running;
            EvtState?.Invoke(this, new StimulatorStateEventArgs(currentStateStimulate, currentStateDownload));
            try
            {
                DownloadConfigurationInternal();
            }
            catch (CUsbExceptionNet e)
            {
                string s = "Stimulator.DownloadElectrodeConfiguration(): " + e.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }
            currentStateDownload = enStimulatorState.Idle;
            EvtState?.Invoke(this, new StimulatorStateEventArgs(currentStateStimulate, currentStateDownload));
        }

        protected abstract void DownloadConfigurationInternal();

        /// <summary>
        /// Sends the current DAC factors without resetting them. Sysavik devices return OK at once;
        /// the not-connected case returns a failure tuple without raising EvtError.
        /// </summary>
        public ResultTuple DownloadDACAmplificationFactors()
        {
            if (!IsConnected)
            {
                return ResultTuple.CreateFailTuple("Stimulator.DownloadDACAmplificationFactors(): Stimulator is not connected");
            }
            if (DeviceType == VelvaVia.enDeviceType.MultiwellSysavik)
                return ResultTuple.CreateOkTuple();

            // Download amplificatioan factors
            try
            {
                lock (StimulatorSettings.DacLock)
                {
                    foreach (DACSettings dac in Settings.DACs)
                    {
                        stimDevice.SetDacAmplificationFactor((uint)dac.PathID, dac.AmplificationFactor);
                    }
                }
            }
            catch (CUsbExceptionNet e)
            {
                string s = "Stimulator.DownloadDACAmplificationFactors(): " + e.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
                return ResultTuple.CreateFailTuple(s);
            }
            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// map trigger to all stimulators
        /// </summary>
        protected void MapTrigger()
        {
            // Builds a loop count per triggered generator: 1 plays the stimulus once, and 0 loops
            // it endlessly when loopStimulus holds true for that generator.
            uint[] stimulusLoops = new uint[stimulusGeneratorsToTrigger];
            for (int i = 0; i < stimulusGeneratorsToTrigger; i++)
            {
                stimulusLoops[i] = 1; // default number of loops is 1
                int stimulusID = stimulatorIDs[i % stimulatorIDs.Count];
                if (loopStimulus.ContainsKey(stimulusID) && loopStimulus[stimulatorIDs[i % stimulusGeneratorsToTrigger]])
                {
                    stimulusLoops[i] = 0; // infinite loop
                }
            }

            try
            {
                // One call configures the trigger for all generators, addressed through the first
                // generator ID, with the stimulus masks, sync masks and loop counts as parallel
                // arrays.
                stimDevice.SetupTrigger((uint)stimulatorIDs[0], stimulusTrigger, syncOutTrigger, stimulusLoops);
            }
            catch (CUsbExceptionNet e)
            {
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, e.Message));
            }
        }

        /// <summary>
        /// Maps the cached stimuli data to all stimulators...
        /// </summary>
        /// <returns>Success of the operation</returns>
        public ResultTuple DownloadStimuli()
        {
            // Marks a download in progress before clearing and sending.
            currentStateDownload = enStimulatorState.Running;
            EvtState?.Invoke(this, new StimulatorStateEventArgs(currentStateStimulate, currentStateDownload));
            // Old channel and sync data are cleared before any new data is sent, so generators
            // without a cached definition end up empty.
            ClearStimulusDefinitionsFromStg();
            ClearSyncSignalsFromStg();
            // On the first failing generator its failure tuple is returned at once. MapTrigger and
            // the Idle state event are then not reached, and the download track stays Running.
            foreach (int stimulusID in stimulatorIDs)
            {
                ResultTuple resultTuple = DownloadStimulus(stimulusID);
                if (!resultTuple.IsOK())
                {
                    return resultTuple;
                }
            }
            MapTrigger();
            currentStateDownload = enStimulatorState.Idle;
            EvtState?.Invoke(this, new StimulatorStateEventArgs(currentStateStimulate, currentStateDownload));
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Sends one generator's cached stimulus and sideband data. It fails for an unknown ID,
        /// when not connected, or when the last SetStimulus found the definition too large for
        /// memory.
        /// </summary>
        private ResultTuple DownloadStimulus(int stimulusID)
        {
            if (!stimulatorIDs.Contains(stimulusID))
            {
                return ResultTuple.CreateFailTuple("DownloadStimulus: Invalid stimulus ID");
            }
            if (!IsConnected)
            {
                return ResultTuple.CreateFailTuple("DownloadStimulus: Stimulator is not connected");
            }
            // A generator that never went through SetStimulus has no entry and passes this check.
            if (definitionFitsMemory.ContainsKey(stimulusID))
            {
                if (!definitionFitsMemory[stimulusID])
                {
                    return ResultTuple.CreateFailTuple("DownloadStimulus: Stimulus does not fit into memory");
                }
            }
            try
            {
                // An empty stimulus list, for example from an empty pattern, sends no stimulus
                // data.
                if (stimulusData.ContainsKey(stimulusID) && stimulusData[stimulusID].Count > 0)
                {
                    // The destination and mode come from the subclass; SetMode runs just before
                    // the data is sent.
                    STG_DestinationEnumNet destination = GetStimulusDestination();
                    SetMode();
                    stimDevice.PrepareAndSendData((uint)stimulusID, stimulusData[stimulusID].ToArray(),
                        stimulusDurations[stimulusID].ToArray(), destination);
                }
                // Sideband data goes to the bit-pattern destination and only for IDs that are also
                // in syncIDs.
                if (sideBandData.ContainsKey(stimulusID) && syncIDs.Contains(stimulusID))
                {
                    stimDevice.PrepareAndSendData((uint) stimulusID, sideBandData[stimulusID].ToArray(),
                        sideBandDurations[stimulusID].ToArray(), STG_DestinationEnumNet.STG_DEST_NEW_BIT_PATTERN);                }
            }
            catch (CUsbExceptionNet e)
            {
                string s = "Stimulator.DownloadStimulus(): " + e.Message;
                EvtError?.Invoke(this, new StimulatorErrorArgs(enStimulatorError.Unknown, s));
            }

            // A caught USB exception is reported through EvtError, and the method still reaches
            // this OK result.
            return ResultTuple.CreateOkTuple();
        }

        protected abstract STG_DestinationEnumNet GetStimulusDestination();

        /// <summary>
        /// Hook called before each stimulus data send; empty by default.
        /// </summary>
        protected virtual void SetMode()
        {
        }
        
        /// <summary>
        /// Only stores the device trigger source and retrigger action. Nothing reaches the device
        /// until DownloadTrigger runs.
        /// </summary>
        protected void SetTrigger(enTrigger trigger, enRetriggerAction retriggerAction)
        {
            switch (trigger)
            {
                case enTrigger.Software:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_MANUAL_OR_DELAYED;
                    break;
                case enTrigger.OnDacqStart:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_INTERNAL_TRIGGER_0;
                    break;
                case enTrigger.DigitalIn0:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE0;
                    break;
                case enTrigger.DigitalIn1:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE1;
                    break;
                case enTrigger.DigitalIn2:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE2;
                    break;
                case enTrigger.DigitalIn3:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE3;
                    break;
                case enTrigger.DigitalIn4:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE4;
                    break;
                case enTrigger.DigitalIn5:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE5;
                    break;
                case enTrigger.DigitalIn6:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE6;
                    break;
                case enTrigger.DigitalIn7:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE7;
                    break;
                case enTrigger.DigitalIn8:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE8;
                    break;
                case enTrigger.DigitalIn9:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE9;
                    break;
                case enTrigger.DigitalIn10:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE10;
                    break;
                case enTrigger.DigitalIn11:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE11;
                    break;
                case enTrigger.DigitalIn12:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE12;
                    break;
                case enTrigger.DigitalIn13:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE13;
                    break;
                case enTrigger.DigitalIn14:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE14;
                    break;
                case enTrigger.DigitalIn15:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE15;
                    break;
                case enTrigger.DigitalIn16:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE16;
                    break;
                case enTrigger.DigitalIn17:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE17;
                    break;
                case enTrigger.DigitalIn18:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE18;
                    break;
                case enTrigger.DigitalIn19:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE19;
                    break;
                case enTrigger.DigitalIn20:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE20;
                    break;
                case enTrigger.DigitalIn21:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE21;
                    break;
                case enTrigger.DigitalIn22:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE22;
                    break;
                case enTrigger.DigitalIn23:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE23;
                    break;
                case enTrigger.DigitalIn24:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE24;
                    break;
                case enTrigger.DigitalIn25:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE25;
                    break;
                case enTrigger.DigitalIn26:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE26;
                    break;
                case enTrigger.DigitalIn27:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE27;
                    break;
                case enTrigger.DigitalIn28:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE28;
                    break;
                case enTrigger.DigitalIn29:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE29;
                    break;
                case enTrigger.DigitalIn30:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE30;
                    break;
                case enTrigger.DigitalIn31:
                    triggerSource = TriggerSourceEnumNet.STG_TRIGGER_SOURCE_DIGITAL_EVENT_CODE31;
                    break;
            }
            // Each of the four actions maps to the matching device action.
            switch (retriggerAction)
            {
                case enRetriggerAction.Gate:
                    this.retriggerAction = RetriggerActionEnumNet.STG_RETRIGGER_ACTION_GATE;
                    break;
                case enRetriggerAction.Ignore:
                    this.retriggerAction = RetriggerActionEnumNet.STG_RETRIGGER_ACTION_IGNORE;
                    break;
                case enRetriggerAction.Restart:
                    this.retriggerAction = RetriggerActionEnumNet.STG_RETRIGGER_ACTION_RESTART;
                    break;
                case enRetriggerAction.Stop:
                    this.retriggerAction = RetriggerActionEnumNet.STG_RETRIGGER_ACTION_STOP;
                    break;
            }
        }

        /// <summary>
        /// Sends the cached source for one generator; subclasses may override how the source is
        /// applied.
        /// </summary>
        protected virtual void SetTriggerSource(int stimulatorID)
        {
            stimDevice.SetTriggerSource((uint)stimulatorID, triggerSource);
        }

        /// <summary>
        /// The ID is narrowed to sbyte. The second action passed is always Ignore.
        /// </summary>
        private void SetupRetriggerMode(int stimulatorID)
        {
            stimDevice.SetupRetriggerMode((sbyte)stimulatorID, retriggerAction, RetriggerActionEnumNet.STG_RETRIGGER_ACTION_IGNORE);
        }

        /// <summary>
        /// Lets subclasses raise EvtError with an optional error kind, which defaults to Unknown.
        /// </summary>
        protected void SignalError(string message, enStimulatorError error = enStimulatorError.Unknown)
        {
            EvtError?.Invoke(this, new StimulatorErrorArgs(error, message));
        }

        /// <summary>
        /// Called by Disconnect after Stop, unless the disconnect comes from device removal.
        /// </summary>
        protected abstract void CleanUp();

        /// <summary>
        /// add a new/update a given stimulus definition to cache,
        /// this is only stored in cache until DownloadStimulus() is called
        /// </summary>
        /// <param name="stimulusID">number of the stimulus definition</param>
        /// <param name="config">stimulus configuration</param>
        public void SetStimulus(int stimulusID, StimulusConfiguration config)
        {
            // stimulusID is a position in stimulatorIDs, not a hardware ID. Negative or too-large
            // values are ignored without any error.
            if (stimulatorIDs.Count <= stimulusID || stimulusID < 0) {
                return;
            }
            // From here on stimulusID holds the hardware generator ID that keys all the caches.
            stimulusID = stimulatorIDs[stimulusID];

            MakeStimulusDataAndDurations(stimulusID, config.Pattern, config.StartOffset, config.Duration);
            // A new definition always resets looping to off, so MapTrigger gives it a loop count
            // of 1.
            loopStimulus[stimulusID] = false;
            MakeSidebandDataAndDurations(stimulusID, config.SyncBlanking, config.StartOffset, config.Duration);

            // The data stays cached even when it is too large. The memory flag then makes
            // DownloadStimulus refuse it, and the subclass cache is updated only for a definition
            // that fits.
            if (CheckStimulusFitsMemory(stimulusID))
            {
                CacheLastConfiguration(stimulusID, config);
            }
        }

        protected abstract void CacheLastConfiguration(int stimulusID, StimulusConfiguration config);

        /// <summary>
        /// Lets the device library turn the cached data into device format and compares the
        /// resulting length with the per-generator memory. The result is stored in
        /// definitionFitsMemory for DownloadStimulus.
        /// </summary>
        private bool CheckStimulusFitsMemory(int stimulusID)
        {
            // Set to true first, so a fitting definition clears an earlier false entry.
            definitionFitsMemory[stimulusID] = true;
            using (CStimulusFunctionNet stimFunc = new CStimulusFunctionNet(stimDevice)) {
                CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData unrolledData =
                    stimFunc.PrepareData(stimulusID, stimulusData[stimulusID].ToArray(), stimulusDurations[stimulusID].ToArray(),
                        GetStimulusDestination());

                // The unrolled data is disposed before the result is checked, so it is released on
                // both paths.
                ResultTuple result = CheckPatternFitsMemory(unrolledData.DeviceDataLength);
                unrolledData.Dispose();
                if (!result.IsOK())
                {
                    definitionFitsMemory[stimulusID] = false;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fails when the device data length exceeds Settings.MemorySizePerStimulator. The message
        /// gives both sizes in bytes; a length equal to the limit still fits.
        /// </summary>
        private ResultTuple CheckPatternFitsMemory(int deviceDataLength)
        {
            string stimulusMemoryWarningMessage = "";
            if (deviceDataLength > Settings.MemorySizePerStimulator)
            {
                stimulusMemoryWarningMessage += "Stimulus definition is too large for the available memory on the device. It consumes "
                    + deviceDataLength + " bytes and the available memory has " + Settings.MemorySizePerStimulator + " bytes." + Environment.NewLine;
            }
            if (!string.IsNullOrEmpty(stimulusMemoryWarningMessage))
            {
                return ResultTuple.CreateFailTuple(stimulusMemoryWarningMessage);
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Rebuilds one generator's stimulus lists. An empty pattern leaves them empty, and a
        /// positive start offset inserts a zero-value step of that length before the repeated
        /// pattern.
        /// </summary>
        private void MakeStimulusDataAndDurations(int stimulusID, List<StimulatorSettings.StimulusStep> stimulusPattern, long startOffset, long duration)
        {
            stimulusData[stimulusID] = new List<int>();
            stimulusDurations[stimulusID] = new List<ulong>();
            if (stimulusPattern.Count == 0)
            {
                return;
            }
            // With startOffset 100 the lists begin with value 0 and duration 100.
            if (startOffset > 0)
            {
                stimulusData[stimulusID].Add(0);
                stimulusDurations[stimulusID].Add((ulong)startOffset);
            }
            var list = MakePatternForDuration(stimulusPattern.Select(x => (x.DACValue, x.Duration)).ToList(), duration);
            stimulusData[stimulusID].AddRange(list.Select(x => x.Item1));
            stimulusDurations[stimulusID].AddRange(list.Select(x => x.Item2));
        }

        /// <summary>
        /// Create a pattern that fits the desired duration in cycles by repeating the pattern as often as needed.
        /// </summary>
        /// <param name="repeat"> The pattern which should be repeated</param>
        /// <param name="duration"> The target duration of the pattern</param>
        /// <returns> The repeated </returns>
        protected List<(int, ulong)> MakePatternForDuration(List<(int value, long duration)> repeat, long duration) {
            // The list starts with a (0, 0) entry followed by one full copy of the pattern. A
            // count entry and a truncated tail may follow.
            var list = new List<(int, ulong)>();
            list.Add((0, 0));
            list.AddRange(repeat.Select(x => (x.value, (ulong)x.duration)));
            // A duration of -1, or any zero-length step, appends (-1, 0) after the single copy and
            // returns without computing repeats.
            if (duration == -1 || repeat.Any(x => x.duration == 0)) {
                list.Add((-1, 0));
                return list;
            }
            // Sum of the step durations. It is nonzero here because zero-length steps returned
            // above, and callers pass no empty pattern.
            var totalDuration = repeat.Sum(x => x.duration);
            int cycles = (int)(duration / totalDuration);
            // For steps (5, 10) and (-5, 10) with duration 35: the total is 20 and cycles is 1, so
            // (1, 0) is appended after the copy.
            if (cycles > 0) {
                list.Add((cycles, 0));
            }
            else {
                // When duration is shorter than one pass, the header and full copy are dropped and
                // only the truncated steps below remain. Duration 15 yields (5, 10), (-5, 5);
                // duration 0 yields an empty list.
                list.Clear();
            }
            // Leftover time after the whole passes. In the 35 example it is 15, which adds (5, 10)
            // and then (-5, 5), giving (0,0), (5,10), (-5,10), (1,0), (5,10), (-5,5).
            long remainingDuration = duration - (cycles * totalDuration);
            foreach (var step in repeat) {
                if (remainingDuration <= 0) {
                    break;
                }
                // The step that reaches the remaining time is cut to exactly that length, and the
                // loop stops.
                if (step.duration >= remainingDuration) {
                    list.Add((step.value, (ulong)remainingDuration));
                    break;
                }
                list.Add((step.value, (ulong)step.duration));
                remainingDuration -= step.duration;
            }
            return list;
        }

        /// <summary>
        /// Builds one generator's sideband lists the same way as the stimulus lists: empty for no
        /// markers, an optional zero-value start offset, then the subclass-encoded sidebands
        /// repeated to the duration.
        /// </summary>
        private void MakeSidebandDataAndDurations(int stimulusID, List<StimulatorSettings.SyncBlankingStep> syncBlankingMarker, long startOffset, long duration)
        {
            (int[] sidebands, ulong[] durations) = CreateSidebandsFromConfig(syncBlankingMarker);
            sideBandData[stimulusID] = new List<int>();
            sideBandDurations[stimulusID] = new List<ulong>();
            // The subclass encoding runs before this check, so it also sees an empty marker list.
            if (syncBlankingMarker.Count == 0)
            {
                return;
            }
            if (startOffset > 0)
            {
                sideBandData[stimulusID].Add(0);
                sideBandDurations[stimulusID].Add((ulong)startOffset);
            }
            // Pairs each sideband value with its duration, truncating to the shorter array, and
            // converts durations to long for MakePatternForDuration.
            var list = MakePatternForDuration(sidebands.Zip(durations, (s, d) => (s,(long)d)).ToList(), duration);
            sideBandData[stimulusID].AddRange(list.Select(x => x.Item1));
            sideBandDurations[stimulusID].AddRange(list.Select(x => x.Item2));
        }

        /// <summary>
        /// Returns two parallel arrays, sideband values and their durations, which are paired index
        /// by index.
        /// </summary>
        protected abstract (int[] sideBands, ulong[] durations) CreateSidebandsFromConfig(List<StimulatorSettings.SyncBlankingStep> syncBlankingMarker);

        /// <summary>
        /// Queries the device directly rather than using the cached state, and reads only
        /// stimulatorIDs[0]. It returns false when there is no device, no generator, a short status
        /// array, or any exception.
        /// </summary>
        public bool IsRunning()
        {
            if (stimDevice == null)
            {
                return false;
            }
            try
            {
                StgStatusNet stgStatus = stimDevice.QueryTriggerstatus();
                // Guards the index into the status array.
                if (stimulatorIDs.Count>0 && stgStatus.TiggerStatus.Length > stimulatorIDs[0])
                {
                    return stgStatus.TiggerStatus[stimulatorIDs[0]] == Stg200xTriggerStatusEnumNet.STG_200X_TRIGGER_STATUS_RUNNING;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region IDisposable Support

        private bool disposed; // To detect redundant calls

        /// <summary>
        /// Disposes the device object only on the explicit Dispose path. It does not call
        /// Disconnect, and repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // The null-conditional call lets this run even if no device object exists.
                    stimDevice?.Dispose();
                }

                disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
