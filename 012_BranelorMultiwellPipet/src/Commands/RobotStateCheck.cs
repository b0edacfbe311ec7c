/*
 * Polls a robot's Opentrons server, Branelor control server and Branelor protocol server over
 * REST, and publishes each changed snapshot as a RobotState through EvtStateChanged. Start
 * installs the robot and communicator and arms a one-shot timer. Each tick runs CheckState, which
 * queries the servers in dependency order and passes a fresh state to SignalRobotState, then
 * re-arms the timer, so polls never overlap. The public properties read currentState, which is
 * replaced as a whole only when a new snapshot differs. Start throws while polling is active, so
 * Finish must come before a restart, and Dispose also releases the timer.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using Newtonsoft.Json.Linq;
using Timer = System.Timers.Timer;

namespace Branelor.Multiwell.Pipet.Commands
{
    public class RobotStateCheck : IDisposable
    {
        /// <summary>
        /// Keys read from the protocol server's list reply; GetJson writes the same keys, so its
        /// output has the same shape.
        /// </summary>
        internal const string ProtocolStateKey = "protocol_state";
        internal const string ProtocolTypeKey = "protocol_type";
        internal const string PhaseIndexKey = "phase_index";
        internal const string DoorStateKey = "door_state";

        private const string protocolMessageKey = "state_message";

        public class RobotStateEventArgs : EventArgs
        {
            public RobotState State { get; }

            public RobotStateEventArgs(RobotState state) 
            {
                State = state;
            }
        }

        /// <summary>
        /// True from Start until Finish; Start checks it so that two polling runs cannot be active
        /// at once.
        /// </summary>
        public bool IsRunning { get; private set; }
        /// <summary>
        /// These read the last published snapshot; before the first poll they return whatever a new
        /// RobotState holds.
        /// </summary>
        public enProtocolRunState ProtocolRunState { get { return currentState.ProtocolRunState; } }
        public enBranelorProtocolServerConnectionState BranelorProtocolServerState { get { return currentState.BranelorProtocolServerState; } }
        public enBranelorControlServerConnectionState BranelorControlServerState { get { return currentState.BranelorControlServerState; } }
        public enOpentronsServerConnectionState OpentronsServerState { get { return currentState.OpentronsServerState; } }
        public enUploadedProtocolType ProtocolType { get { return currentState.ProtocolType; } }
        public enDoorState DoorState { get { return currentState.DoorState; } }
        public int PhaseIndex { get { return currentState.PhaseIndex; } }
        public string ProtocolRunMessage { get { return currentState.ProtocolRunMessage; } }
        public RobotCommunicationInfo Robot { get { return currentState.Robot; } }

        public event EventHandler<RobotStateEventArgs> EvtStateChanged;
        /// <summary>
        /// Set by Start; every poll request goes through it.
        /// </summary>
        internal IRestCommunicator Communicator { get; set; }

        private CancellationTokenSource cts;
        /// <summary>
        /// Copied from cts in Start; until then it is the default token, which never reports
        /// cancellation.
        /// </summary>
        private CancellationToken token;
        private Timer timer;
        /// <summary>
        /// Volatile because timer callbacks read it on thread-pool threads while Dispose sets it
        /// from the caller's thread; once it is true, callbacks neither poll nor re-arm the timer.
        /// </summary>
        private volatile bool disposing;
        /// <summary>
        /// Forces the first snapshot after construction or Finish to be published even if it equals
        /// the current state.
        /// </summary>
        private bool firstCheck = true;
        private RobotState currentState;
        /// <summary>
        /// Used only as the prefix of the console log line.
        /// </summary>
        private string name;


        /// <summary>
        /// The 500 ms default is the gap between the end of one check and the start of the next,
        /// because the timer is re-armed only after each check completes.
        /// </summary>
        public RobotStateCheck(string name) : this(name, TimeSpan.FromMilliseconds(500)) { }
        public RobotStateCheck(string name, TimeSpan interval)
        {
            this.name = name;

            timer = new Timer(interval.TotalMilliseconds);
            // One-shot timer, so a slow server stretches the gap between polls instead of stacking
            // requests.
            timer.AutoReset = false;
            timer.Elapsed += OnTimerElapsed;

            cts = new CancellationTokenSource();
            currentState = new RobotState();
        }

        /// <summary>
        /// Runs on a thread-pool thread. If the token is cancelled, the cycle ends without polling;
        /// otherwise the state is checked and the timer is re-armed.
        /// </summary>
        private async void OnTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            if (disposing) return;

            if (token.IsCancellationRequested)
            {
                timer.Stop();
            }
            else
            {
                await CheckState();

                // The sender check stops a timer that a later Start has replaced from re-arming
                // itself, and the disposing check stops re-arming after Dispose. After Finish, a
                // check already in flight still re-arms the same timer once; that tick then sees
                // the cancelled token and stops.
                if (!disposing && ReferenceEquals(sender, timer)) timer.Start();
            }
        }

        /// <summary>
        /// Re-creates the token source and the timer, keeping the interval, so a restart after
        /// Finish begins with an uncancelled token and a timer that earlier callbacks do not
        /// recognise as current.
        /// </summary>
        public void Start(RobotCommunicationInfo robot, IRestCommunicator restCommunicator)
        {
            if (IsRunning) throw new Exception("Robot State Check is already running, stop it first!");

            currentState.Robot = robot;

            cts?.Dispose();
            cts = new CancellationTokenSource();
            token = cts.Token;

            Communicator = restCommunicator;

            IsRunning = true;
            // Reset so that callbacks from the new timer are not suppressed by an earlier Dispose.
            disposing = false;

            double interval = timer.Interval;
            timer = new Timer
            {
                Interval = interval,
                AutoReset = false
            };
            timer.Elapsed += OnTimerElapsed;

            timer.Start();
        }

        /// <summary>
        /// Public, so callers can also poll once outside the timer. Fields that the checks may not
        /// reach start out pessimistic: run state Error, protocol server Disconnected, phase -1,
        /// door Unknown. The Opentrons and control server states are copied over and then
        /// overwritten.
        /// </summary>
        public async Task CheckState()
        {
            RobotState state = new RobotState
            {
                Robot = currentState.Robot,
                OpentronsServerState = currentState.OpentronsServerState,
                BranelorControlServerState = currentState.BranelorControlServerState,

                ProtocolRunState = enProtocolRunState.Error,
                ProtocolType = enUploadedProtocolType.None,
                BranelorProtocolServerState = enBranelorProtocolServerConnectionState.Disconnected,
                PhaseIndex = -1,
                ProtocolRunMessage = String.Empty,
                DoorState = enDoorState.Unknown

            };

            state.OpentronsServerState = await CheckRobotState();
            state.BranelorControlServerState = await CheckBranelorControlServerState();

            // The protocol server is queried only when the control server answers, and protocol
            // details only when the protocol server answers. For example, a disconnected control
            // server leaves the protocol server Disconnected and the run state Error.
            if (state.BranelorControlServerState == enBranelorControlServerConnectionState.Connected)
            {
                state.BranelorProtocolServerState = await CheckBranelorProtocolServerState();
                if (state.BranelorProtocolServerState == enBranelorProtocolServerConnectionState.Connected)
                {
                    ResultTuple result = await CheckProtocolState(state);
                    // On failure the message is the exception text, or empty when the reply lacked
                    // protocol_state. Fields parsed before a throw keep their values.
                    if (!result.IsOK())
                    {
                        state.ProtocolRunMessage = result.Message;
                    }
                }
            }

            SignalRobotState(state);
        }


        /// <summary>
        /// Fills newState from the list endpoint only when the reply has protocol_state. The type,
        /// phase and door getters throw ArgumentException on a missing key, and the catch turns
        /// that into a failed result carrying the exception message.
        /// </summary>
        private async Task<ResultTuple> CheckProtocolState(RobotState newState)
        {
            try
            {
                Task<JObject> task = Communicator.GetAsync(enBranelorProtocolEndpoints.List);
                JObject json = await task;
                if (task.IsCompleted && json != null && json.ContainsKey(ProtocolStateKey))
                {
                    newState.ProtocolRunState = GetRunState(json);
                    newState.ProtocolType = GetProtocolType(json);
                    newState.ProtocolRunMessage = GetRunMessage(json);
                    newState.PhaseIndex = GetPhaseIndex(json);
                    newState.DoorState = GetDoorState(json);
                    return ResultTuple.CreateOkTuple();
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("RSC Protocol Error: " + ex.Message);
                return ResultTuple.CreateFailTuple(ex.Message);
            }

            return ResultTuple.CreateFailTuple(String.Empty);
        }

        /// <summary>
        /// Reports the Opentrons server as connected only when its root reply contains api_version;
        /// a null reply, a missing key or any exception gives Disconnected.
        /// </summary>
        private async Task<enOpentronsServerConnectionState> CheckRobotState()
        {
            try
            {
                Task<JObject> task = Communicator.GetAsync(enOpentronsEndpoints.Root);
                JObject json = await task;
                if (task.IsCompleted && json != null && json.ContainsKey("api_version"))
                {
                    return enOpentronsServerConnectionState.Connected;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("RSC Robot Error: " + ex.Message);
            }

            return enOpentronsServerConnectionState.Disconnected;
        }

        /// <summary>
        /// Applies the same api_version test to the protocol server root.
        /// </summary>
        private async Task<enBranelorProtocolServerConnectionState> CheckBranelorProtocolServerState()
        {
            try
            {
                Task<JObject> task = Communicator.GetAsync(enBranelorProtocolEndpoints.Root);
                JObject json = await task;
                if (task.IsCompleted && json != null && json.ContainsKey("api_version"))
                {
                    return enBranelorProtocolServerConnectionState.Connected;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("RSC Server Error: " + ex.Message);
            }

            return enBranelorProtocolServerConnectionState.Disconnected;
        }

        /// <summary>
        /// Applies the same api_version test to the control server root; its result decides whether
        /// CheckState runs both protocol checks.
        /// </summary>
        private async Task<enBranelorControlServerConnectionState> CheckBranelorControlServerState()
        {
            try
            {
                Task<JObject> task = Communicator.GetAsync(enBranelorControlEndpoints.Root);
                JObject json = await task;
                if (task.IsCompleted && json != null && json.ContainsKey("api_version"))
                {
                    return enBranelorControlServerConnectionState.Connected;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("RSC Server Error: " + ex.Message);
            }

            return enBranelorControlServerConnectionState.Disconnected;
        }


        /// <summary>
        /// Publishes only on the first check or when RobotState.Equals reports a difference, so
        /// subscribers see changes rather than every poll. Robot is the same object carried over
        /// from the previous state, so its running flags are updated in place before the event
        /// fires.
        /// </summary>
        private void SignalRobotState(RobotState newState)
        {
            if (firstCheck || !newState.Equals(currentState))
            {
                firstCheck = false;
                currentState = newState;

                Robot.BranelorProtocolServerRunning = BranelorProtocolServerState == enBranelorProtocolServerConnectionState.Connected;
                Robot.BranelorControlServerRunning = BranelorControlServerState == enBranelorControlServerConnectionState.Connected;

                Console.WriteLine(name + " " + DateTime.Now.ToLongTimeString() + "> " + currentState?.ToString());

                RobotStateEventArgs eventArgs = new RobotStateEventArgs(currentState);

                // Handlers run on the polling thread, not on the thread that called Start.
                EvtStateChanged?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Resets firstCheck so the next Start publishes its first snapshot immediately, then
        /// cancels the token and stops the timer. The token source is kept for Start or Dispose to
        /// release.
        /// </summary>
        public void Finish()
        {
            IsRunning = false;
            firstCheck = true;

            cts?.Cancel();

            timer?.Stop();
        }

        public void Dispose()
        {
            // Setting disposing after Finish stops a callback that is already awaiting CheckState
            // from re-arming the timer being disposed.
            Finish();

            cts.Dispose();

            disposing = true;
            timer.Dispose();
        }

        #region JSON Helper

        /// <summary>
        /// Produces the same tokens the getters below parse. For example, Running, Application, 2
        /// and Closed give protocol_state "ProtocolState.RUNNING", protocol_type
        /// "ProtocolType.APPLICATION", phase_index 2 and door_state "closed". An unlisted run state
        /// throws, while a protocol type or door state without a case, such as enDoorState.Unknown,
        /// leaves its key out.
        /// </summary>
        public static JObject GetJson(enProtocolRunState state, enUploadedProtocolType protocolType, int phaseIndex, enDoorState doorState)
        {
            JObject json = new JObject();
            switch (state)
            {
                case enProtocolRunState.NotRunning:
                    json[ProtocolStateKey] = "ProtocolState.NOT_RUNNING";

                    break;
                case enProtocolRunState.WaitingForUpload:
                    json[ProtocolStateKey] = "ProtocolState.WAITING_FOR_UPLOAD";

                    break;
                case enProtocolRunState.WaitingForInput:
                    json[ProtocolStateKey] = "ProtocolState.WAITING_FOR_INPUT";

                    break;
                case enProtocolRunState.WaitingForStart:
                    json[ProtocolStateKey] = "ProtocolState.WAITING_FOR_START";

                    break;
                case enProtocolRunState.Running:
                    json[ProtocolStateKey] = "ProtocolState.RUNNING";

                    break;
                case enProtocolRunState.Paused:
                    json[ProtocolStateKey] = "ProtocolState.PAUSED";

                    break;
                case enProtocolRunState.Finished:
                    json[ProtocolStateKey] = "ProtocolState.FINISHED";

                    break;
                case enProtocolRunState.Cancelled:
                    json[ProtocolStateKey] = "ProtocolState.CANCELLED";

                    break;
                case enProtocolRunState.Error:
                    json[ProtocolStateKey] = "ProtocolState.ERROR";

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }

            switch (protocolType)
            {
                case enUploadedProtocolType.None:
                    json[ProtocolTypeKey] = "ProtocolType.NONE";

                    break;
                case enUploadedProtocolType.Other:
                    json[ProtocolTypeKey] = "ProtocolType.OTHER";

                    break;
                case enUploadedProtocolType.Preparation:
                    json[ProtocolTypeKey] = "ProtocolType.PREPARATION";

                    break;
                case enUploadedProtocolType.Application:
                    json[ProtocolTypeKey] = "ProtocolType.APPLICATION";

                    break;
            }

            json[PhaseIndexKey] = phaseIndex;

            switch (doorState)
            {
                case enDoorState.Open:
                    json[DoorStateKey] = "open";
                    break;
                case enDoorState.Closed:
                    json[DoorStateKey] = "closed";
                    break;
            }

            return json;
        }

        /// <summary>
        /// Throws when the key is missing. Tokens are matched case-sensitively, and an unrecognised
        /// token falls back to WaitingForStart rather than failing.
        /// </summary>
        internal static enProtocolRunState GetRunState(JObject json)
        {
            if (json == null || !json.ContainsKey(ProtocolStateKey))
            {
                throw new ArgumentException("JSON doesn't contain protocol state");
            }

            string rawState = json[ProtocolStateKey].ToString();
            enProtocolRunState state = enProtocolRunState.WaitingForStart;
            switch (rawState)
            {
                case "ProtocolState.NOT_RUNNING":
                    state = enProtocolRunState.NotRunning;
                    break;

                case "ProtocolState.WAITING_FOR_UPLOAD":
                    state = enProtocolRunState.WaitingForUpload;
                    break;

                case "ProtocolState.WAITING_FOR_INPUT":
                    state = enProtocolRunState.WaitingForInput;
                    break;

                case "ProtocolState.WAITING_FOR_START":
                    state = enProtocolRunState.WaitingForStart;
                    break;

                case "ProtocolState.RUNNING":
                    state = enProtocolRunState.Running;
                    break;

                case "ProtocolState.PAUSED":
                    state = enProtocolRunState.Paused;
                    break;

                case "ProtocolState.CANCELLED":
                    state = enProtocolRunState.Cancelled;
                    break;

                case "ProtocolState.FINISHED":
                    state = enProtocolRunState.Finished;
                    break;

                case "ProtocolState.ERROR":
                    state = enProtocolRunState.Error;
                    break;

            }

            return state;
        }

        /// <summary>
        /// The only getter that tolerates a missing key; it returns an empty string.
        /// </summary>
        private static string GetRunMessage(JObject json)
        {
            if (json == null || !json.ContainsKey(protocolMessageKey))
            {
                return String.Empty;
            }

            string message = json[protocolMessageKey].ToString();

            return message;
        }

        /// <summary>
        /// Throws when the key is missing; unknown tokens map to Other.
        /// </summary>
        private static enUploadedProtocolType GetProtocolType(JObject json)
        {
            if (json == null || !json.ContainsKey(ProtocolTypeKey))
            {
                throw new ArgumentException("JSON doesn't contain protocol type");
            }

            string rawType = json[ProtocolTypeKey].ToString();
            enUploadedProtocolType state = enUploadedProtocolType.Other;
            switch (rawType)
            {
                case "ProtocolType.NONE":
                    state = enUploadedProtocolType.None;
                    break;

                case "ProtocolType.OTHER":
                    state = enUploadedProtocolType.Other;
                    break;

                case "ProtocolType.PREPARATION":
                    state = enUploadedProtocolType.Preparation;
                    break;

                case "ProtocolType.APPLICATION":
                    state = enUploadedProtocolType.Application;
                    break;

            }

            return state;
        }

        /// <summary>
        /// Throws when the key is missing. A value that Value&lt;int&gt; cannot convert also
        /// throws, and CheckProtocolState catches either case.
        /// </summary>
        private static int GetPhaseIndex(JObject json)
        {
            if (json == null || !json.ContainsKey(PhaseIndexKey))
            {
                throw new ArgumentException("JSON doesn't contain phase index");
            }

            return json[PhaseIndexKey].Value<int>();
        }

        /// <summary>
        /// Throws when the key is missing. Only the exact lowercase "open" and "closed" are
        /// recognised; anything else gives Unknown.
        /// </summary>
        private static enDoorState GetDoorState(JObject json)
        {
            if (json == null || !json.ContainsKey(DoorStateKey))
            {
                throw new ArgumentException("JSON doesn't contain door state");
            }

            string rawDoor = json[DoorStateKey].ToString();
            enDoorState state = enDoorState.Unknown;
            switch (rawDoor)
            {
                case "open":
                    state = enDoorState.Open;
                    break;

                case "closed":
                    state = enDoorState.Closed;
                    break;

            }

            return state;
        }

        #endregion
    }
}
