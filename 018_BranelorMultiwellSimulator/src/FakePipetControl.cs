/*
 * Simulates a pipetting robot controller in memory so the rest of the program can run without
 * hardware. A private discoverer announces robots registered through AddRobot, and a private
 * factory gives every caller one shared FakeRestCommunicator; the constructor wires both into the
 * inherited DiscoveryManager. Run, protocol, phase, door and server states live in private fields,
 * and every change goes through SignalRobotState, which copies the state to the communicator and
 * raises the base state signal. SetPipettes must be called for a robot before ConnectToRobot.
 * Timed operations use Task.Delay with continuations that act only if the run state is still
 * Running.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet;
using Branelor.Multiwell.Pipet.Calibration;
using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Pipet.Discovery;
using Branelor.Multiwell.Pipet.Utilities;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using GalmeNex;
using Newtonsoft.Json;
using Microsoft.Win32;

namespace Branelor.Multiwell.Simulator
{
    public class FakePipetControl : BasePipetControl
    {
        #region Types

        /// <summary>
        /// Discoverer backed by a plain list. Robots become visible through AddRobot and are
        /// reported again by CheckAsync or Start.
        /// </summary>
        private class FakeDiscoverer : IRobotDiscoverer
        {
            public event EventHandler<RobotDiscoveredEventArgs> EvtRobotDiscovered;
            public event EventHandler EvtFinished;

            /// <summary>
            /// Registered robots in insertion order. Start reports them in this order, and
            /// CheckAsync tests membership with List.Contains, so equality is whatever
            /// RobotCommunicationInfo defines.
            /// </summary>
            private List<RobotCommunicationInfo> robots;

            public FakeDiscoverer()
            {
                robots = new List<RobotCommunicationInfo>();
            }

            /// <summary>
            /// Raises EvtRobotDiscovered at once, so a robot added while no scan runs is still
            /// announced. Adding the same robot twice stores it twice, and Start then reports it
            /// twice.
            /// </summary>
            public void AddRobot(RobotCommunicationInfo robot)
            {
                robots.Add(robot);
                EvtRobotDiscovered?.Invoke(this, new RobotDiscoveredEventArgs(robot));
            }

            /// <summary>
            /// Removal raises no event; the robot is simply no longer reported by later Start or
            /// CheckAsync calls.
            /// </summary>
            public void RemoveRobot(RobotCommunicationInfo robot)
            {
                robots.Remove(robot);
            }

            /// <summary>
            /// Completes synchronously. An unregistered robot produces neither an event nor an
            /// error.
            /// </summary>
            public Task CheckAsync(RobotCommunicationInfo info)
            {
                if (robots.Contains(info))
                {
                    EvtRobotDiscovered?.Invoke(this, new RobotDiscoveredEventArgs(info));
                }
                return Task.CompletedTask;
            }

            public bool NeedsOpentronsServer { get; set; }
            public bool NeedsControlServer { get; set; }
            public bool NeedsProtocolServer { get; set; }

            /// <summary>
            /// Returns at once while a pool task reports each robot 300 ms apart and then raises
            /// EvtFinished. With three robots the events come at about 300, 600 and 900 ms, with
            /// finished right after; with an empty list only EvtFinished is raised.
            /// </summary>
            public void Start()
            {
                Task.Run(async () =>
                {
                    foreach (var robot in robots)
                    {
                        await Task.Delay(300);
                        EvtRobotDiscovered?.Invoke(this, new RobotDiscoveredEventArgs(robot));
                    }

                    EvtFinished?.Invoke(this, EventArgs.Empty);
                });
            }

            /// <summary>
            /// Raises EvtFinished immediately. The loop begun by Start is not tied to this call and
            /// keeps reporting.
            /// </summary>
            public void Stop()
            {
                EvtFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Both overloads ignore their arguments and return the same communicator, so any robot the
        /// discovery manager contacts talks to the simulator's single communicator.
        /// </summary>
        private class FakeCommunicatorFactory : OpentronsCommunicatorFactory
        {
            private readonly FakeRestCommunicator communicator;

            public FakeCommunicatorFactory(FakeRestCommunicator communicator)
            {
                this.communicator = communicator;
            }

            public override IRestCommunicator CreateCommunicator()
            {
                return communicator;
            }

            public override IRestCommunicator CreateCommunicator(RobotCommunicationInfo robot)
            {
                return communicator;
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Shared with the factory and with CalibrationManager. SignalRobotState keeps the state it
        /// reports equal to the fields below.
        /// </summary>
        private FakeRestCommunicator communicator;
        private FakeDiscoverer discoverer;
        /// <summary>
        /// Pipettes per robot address, stored as (left, right). SetPipettes fills it and
        /// ConnectToRobot reads it.
        /// </summary>
        private Dictionary<string, (InfoPipette, InfoPipette)> pipettes;

        private enProtocolRunState currentRunState;
        private string currentRunMessage;
        private enUploadedProtocolType currentProtocolType;
        private enBranelorProtocolServerConnectionState branelorProtocolServerState;
        private enBranelorControlServerConnectionState branelorControlServerState;
        private enOpentronsServerConnectionState opentronsServerState;
        private enDoorState doorState;
        /// <summary>
        /// Set to -1 after a simulated upload or Stop and to 0 after StartApplication; each
        /// ApplyNextDose raises it by one.
        /// </summary>
        private int currentPhaseIndex;

        public override enProtocolRunState CurrentRunState => currentRunState;

        public override string CurrentRunMessage => currentRunMessage;

        public override enUploadedProtocolType CurrentProtocolType => currentProtocolType;

        public override int CurrentPhaseIndex => currentPhaseIndex;

        public override enBranelorControlServerConnectionState BranelorControlServerState => branelorControlServerState;

        public override enBranelorProtocolServerConnectionState BranelorProtocolServerState => branelorProtocolServerState;

        public override enOpentronsServerConnectionState OpentronsServerState => opentronsServerState;

        public override enDoorState DoorState => doorState;

        public event EventHandler<RobotDiscoveredEventArgs> EvtRobotConnected;

        /// <summary>
        /// Sets the starting states and gives the discovery manager the fake factory before
        /// initializing it with the fake discoverer as its only discoverer. It then forwards the
        /// manager's discovered, removed and finished events to the base signals. The control
        /// server state is not set here and keeps the enum's default value.
        /// </summary>
        public FakePipetControl() : base()
        {
            this.currentRunState = enProtocolRunState.NotRunning;
            this.branelorProtocolServerState = enBranelorProtocolServerConnectionState.Disconnected;
            this.opentronsServerState = enOpentronsServerConnectionState.Disconnected;
            this.currentProtocolType = enUploadedProtocolType.None;
            this.doorState = enDoorState.Closed;

            this.communicator = new FakeRestCommunicator();
            this.discoverer = new FakeDiscoverer();

            this.pipettes = new Dictionary<string, (InfoPipette, InfoPipette)>();

            // Placeholder device, so members that read ConnectedRobotDevice have an object before
            // any connection; ConnectToRobot replaces it.
            this.ConnectedRobotDevice = new InfoPipettor();
            this.DiscoveryManager.CommunicatorFactory = new FakeCommunicatorFactory(communicator);
            this.DiscoveryManager.Initialize(new List<IRobotDiscoverer>() { discoverer });
            this.DiscoveryManager.EvtRobotDiscovered += (s, e) => SignalRobotDiscovered(e.Info);
            this.DiscoveryManager.EvtRobotRemoved += (s, e) => SignalRobotRemoved(e.Info);
            this.DiscoveryManager.EvtDiscoveryFinished += (s, e) => SignalDiscoveryFinished();
        }

        /// <summary>
        /// Single place where state leaves this class. The communicator is updated first so its
        /// queries agree, then the base signal is raised with a snapshot of the current fields.
        /// </summary>
        private void SignalRobotState()
        {
            // The message is always empty, and the address is whatever robot was last connected.
            // The communicator's state query reports the same state, door included.
            communicator.SetRunState(CurrentRunState, CurrentProtocolType, CurrentPhaseIndex, DoorState);
            SignalRobotStateChanged(new RobotState(
                ConnectedRobotAddress,
                OpentronsServerState,
                BranelorControlServerState,
                BranelorProtocolServerState,
                CurrentRunState,
                CurrentProtocolType,
                CurrentPhaseIndex,
                DoorState,
                string.Empty));
        }

        /// <summary>
        /// Registers or replaces the pipettes for a robot address. If that robot is the connected
        /// one (compared with ==), the live device is updated too; otherwise the pair is applied at
        /// the next ConnectToRobot.
        /// </summary>
        public void SetPipettes(RobotCommunicationInfo robot, InfoPipette left, InfoPipette right)
        {
            this.pipettes[robot.Address] = (left, right);

            if (ConnectedRobotAddress == robot)
            {
                this.ConnectedRobotDevice?.SetPipette(left, InfoPipettor.enMount.Left);
                this.ConnectedRobotDevice?.SetPipette(right, InfoPipettor.enMount.Right);
            }
        }

        /// <summary>
        /// Simulates one dose. After 100 ms the run goes Running with the next phase, and the call
        /// returns only about 5.1 s later, once the continuation has run. The continuation moves to
        /// WaitingForInput and signals dose finished only if the state is still Running. A Pause or
        /// Stop inside that window suppresses it, while a Resume inside the window lets it
        /// complete. Example: after StartApplication (phase 0), the first call reports phase 1.
        /// </summary>
        public async override Task<ResultTuple> ApplyNextDose()
        {
            await Task.Delay(100);
            this.currentRunState = enProtocolRunState.Running;
            this.currentPhaseIndex++;
            SignalRobotState();

            // Phases are currently not reported on over communication channel, so we fake it here.
            await Task.Delay(5000).ContinueWith(t =>
            {
                if (CurrentRunState == enProtocolRunState.Running)
                {
                    this.currentRunState = enProtocolRunState.WaitingForInput;
                    SignalRobotState();

                    SignalDoseFinished();
                }
            });

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Requires a SetPipettes entry for this robot's address; otherwise the dictionary lookup
        /// throws KeyNotFoundException after the address has already been set. Custom labware is
        /// loaded after the new device exists, because it is added to that device's lists. Only the
        /// protocol and robot servers become Connected, and the control server state is left as it
        /// is.
        /// </summary>
        public override Task ConnectToRobot(RobotCommunicationInfo robot)
        {
            ConnectedRobotAddress = robot;
            ConnectedRobotDevice = new InfoPipettor();
            ConnectedRobotDevice.SetPipette(pipettes[robot.Address].Item1, InfoPipettor.enMount.Left);
            ConnectedRobotDevice.SetPipette(pipettes[robot.Address].Item2, InfoPipettor.enMount.Right);

            LoadCustomLabware();

            this.branelorProtocolServerState = enBranelorProtocolServerConnectionState.Connected;
            this.opentronsServerState = enOpentronsServerConnectionState.Connected;
            SignalRobotState();

            // Handlers of the state signal above run before the communicator is marked connected.
            communicator.SetConnectionState(true);

            EvtRobotConnected?.Invoke(this, new RobotDiscoveredEventArgs(robot));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Merges custom labware definitions from a fixed folder into the device's lists. A
        /// definition is added only when its Type is already a key and no entry of that type has
        /// the same OpentronsID. Types the device lacks are therefore skipped, and repeated loads
        /// add no duplicates.
        /// </summary>
        private void LoadCustomLabware()
        {
            string path = @"D:\Programming\C#\BRANELOR\Multiwell\Opentrons-Protocol-Creator\custom-labware";
            var handler = new CustomLabwareHandler();
            handler.Initialize(path);

            foreach(var labware in handler.GetAvailableCustomLabware())
            {
                if (ConnectedRobotDevice.AvailableLabware.ContainsKey(labware.Type) &&
                    ConnectedRobotDevice.AvailableLabware[labware.Type].All(x => x.OpentronsID != labware.OpentronsID))
                {
                    ConnectedRobotDevice.AvailableLabware[labware.Type].Add(labware);
                }
            }
        }

        /// <summary>
        /// The plate argument is not used. The result is the smaller minimal volume of the two
        /// mounted pipettes, so 20 and 1 give 1. Both pipettes must be present.
        /// </summary>
        public override int GetMinTransferVolumeToMeaWell(InfoPlate meaPlate)
        {
            return Math.Min(ConnectedRobotDevice.LeftPipette.MinimalVolume, ConnectedRobotDevice.RightPipette.MinimalVolume);
        }

        /// <summary>
        /// All parameters are ignored. Scanning goes through the discovery manager that the
        /// constructor set up with the fake discoverer alone.
        /// </summary>
        public override void InitializeScan(
            bool initializeToDefault = true,
            bool needsOpentronsServer = true,
            bool needsBranelorControl = true,
            bool needsBranelorProtocol = true)
        {
            SignalDiscoveryStarted();
            DiscoveryManager.ScanForRobots();
        }

        public override async Task Pause()
        {
            await Task.Delay(100);
            // Paused differs from WaitingForInput, so a pending ApplyNextDose continuation will not
            // signal dose finished.
            this.currentRunState = enProtocolRunState.Paused;
            SignalRobotState();
        }

        /// <summary>
        /// Only the state changes. A phase continuation still pending from ApplyNextDose or
        /// StartPreparation will see Running and complete normally.
        /// </summary>
        public override async Task Resume()
        {
            await Task.Delay(100);
            this.currentRunState = enProtocolRunState.Running;
            SignalRobotState();
        }

        /// <summary>
        /// Returns at once; about 3 s later the script is parsed and a CalibrationManager is built
        /// on the shared communicator. isPreparation is not read, because the protocol type comes
        /// from the name.
        /// </summary>
        public override void SimulateProtocolOnRobot(string protocolName, string protocolContent, bool isPreparation)
        {
            // We don't check for errors, just display some animation and then send a successful result.
            Task.Delay(3000).ContinueWith(t =>
            {                
                // Declared outside the try so the failure report can pass it. It is null when
                // parsing or the constructor threw, and the constructed manager when Initialize
                // threw. Any exception from ParseProtocolFromScript, such as a FormatException
                // from a slot number, ends up here as a failed result.
                CalibrationManager calibration = null;
                try
                {
                    var protocol = ParseProtocolFromScript(protocolContent);
                    calibration = new CalibrationManager(communicator, protocol);
                    calibration.Initialize();
                }
                catch (Exception ex)
                {
                    SignalScriptSimulationFinished(ResultTuple.CreateFailTuple(ex.Message), calibration);
                    return;
                }

                // Raised before the protocol type and WaitingForStart state are set, so handlers of this
                // signal still see the previous run state.
                SignalScriptSimulationFinished(ResultTuple.CreateOkTuple(), calibration);

                // Exact, case-sensitive name match. Any other name gives Other.
                if(protocolName == "Application")
                {
                    this.currentProtocolType = enUploadedProtocolType.Application;
                }
                else if (protocolName == "Preparation")
                {
                    this.currentProtocolType = enUploadedProtocolType.Preparation;
                }
                else
                {
                    this.currentProtocolType = enUploadedProtocolType.Other;
                }

                this.currentRunState = enProtocolRunState.WaitingForStart;
                // -1 marks that no phase has run yet; StartApplication later sets it to 0.
                this.currentPhaseIndex = -1;
                SignalRobotState();
            });
        }

        /// <summary>
        /// Unlike the other run commands, this one changes state before the delay, so callers see
        /// WaitingForInput as soon as they call it rather than after the task completes.
        /// </summary>
        public override Task StartApplication()
        {
            this.currentRunState = enProtocolRunState.WaitingForInput;
            this.currentProtocolType = enUploadedProtocolType.Application;
            this.currentPhaseIndex = 0;
            SignalRobotState();

            return Task.Delay(100);
        }

        /// <summary>
        /// The type change is signalled with the old run state first, then Running follows after
        /// 100 ms. The phase continuation is not awaited, so the method returns after about 100 ms.
        /// Finished follows some 5 s later unless the run was paused or stopped.
        /// </summary>
        public override async Task StartPreparation()
        {
            this.currentProtocolType = enUploadedProtocolType.Preparation;
            SignalRobotState();
            await Task.Delay(100);
            this.currentRunState = enProtocolRunState.Running;
            SignalRobotState();

            // Phases are currently not reported on over communication channel, so we fake it here.
            Task.Delay(5000).ContinueWith(t =>
            {
                if (CurrentRunState == enProtocolRunState.Running)
                {
                    this.currentRunState = enProtocolRunState.Finished;
                    SignalRobotState();
                }
            });
        }

        public override async Task Stop()
        {
            await Task.Delay(100);
            // Cancelled ends any pending phase continuation without further signals.
            this.currentRunState = enProtocolRunState.Cancelled;
            this.currentPhaseIndex = -1;
            SignalRobotState();
        }

        /// <summary>
        /// Builds an InfoProtocol by searching the script text for fixed patterns rather than
        /// running it. Each labware found is placed at its deck slot together with the pipettes
        /// that may use it, and every pipette and labware object comes from the connected device.
        /// </summary>
        private InfoProtocol ParseProtocolFromScript(string script)
        {
            var protocol = new InfoProtocol();

            // Init pipettes.
            if (script.Contains("pipette_single"))
            {
                var pipette = ConnectedRobotDevice.GetPipette(InfoPipette.enPipetteType.Single);
                if (pipette != null)
                {
                    if (pipette.Mount == InfoPipettor.enMount.Left)
                    {
                        protocol.LeftPipette = pipette;
                    }
                    else
                    {
                        protocol.RightPipette = pipette;
                    }
                }
            }

            // Checked after the single pipette, so if both types report the same mount, the multi
            // pipette takes that side.
            if (script.Contains("pipette_multi"))
            {
                var pipette = ConnectedRobotDevice.GetPipette(InfoPipette.enPipetteType.Multi);
                if (pipette != null)
                {
                    if (pipette.Mount == InfoPipettor.enMount.Left)
                    {
                        protocol.LeftPipette = pipette;
                    }
                    else
                    {
                        protocol.RightPipette = pipette;
                    }
                }
            }

            // Get mea plate.
            var regMeaPlate = Regex.Match(script, @"mea_plate = protocol.load_labware\('(.*)', '5'\)");
            if (regMeaPlate.Success)
            {
                var labwareName = regMeaPlate.Groups[1].Value;
                var labware = ConnectedRobotDevice.GetLabware(labwareName);

                protocol.Labware.Add(5, labware);
                protocol.PipettesUsingLabware.Add(5, new List<InfoPipette>());

                // && binds tighter than ||. Names containing "96" therefore always get the multi
                // pipette, and "24" names get it only when UseMultiPipetteFor24Well is set; a
                // 24-well name with the setting off gets the single pipette.
                if (labwareName.Contains("96") || labwareName.Contains("24") && AutomationSettings.UseMultiPipetteFor24Well)
                {
                    protocol.PipettesUsingLabware[5].Add(ConnectedRobotDevice.GetPipette(InfoPipette.enPipetteType.Multi));
                }
                else
                {
                    protocol.PipettesUsingLabware[5].Add(ConnectedRobotDevice.GetPipette(InfoPipette.enPipetteType.Single));
                }
            }

            // Get mix plates.
            var regMixPlate = Regex.Match(script, @"mix_plate\[slot\] = protocol.load_labware\('(.*)',");
            // Only the first mix_plate load is read, so every mix slot gets the same labware name.
            var mixPlateName = string.Empty;
            if (regMixPlate.Success)
            {
                mixPlateName = regMixPlate.Groups[1].Value;
            }

            // The first "for slot in [...]" loop in the script is taken as the mix slot list.
            var regMixSlots = Regex.Match(script, @"for slot in \[(.*)\]");
            if (regMixSlots.Success)
            {
                // Each item is trimmed and its first and last characters are dropped, which strips
                // the quotes. For example, "['1', '2']" gives "'1'" and " '2'", then 1 and 2. A
                // non-numeric item makes int.Parse throw FormatException.
                var slots = regMixSlots.Groups[1].Value.Split(',');
                foreach (var s in slots)
                {
                    var ss = s.Trim();
                    var slot = int.Parse(ss.Substring(1, ss.Length - 2));

                    protocol.Labware.Add(slot, ConnectedRobotDevice.GetLabware(mixPlateName));
                    protocol.PipettesUsingLabware.Add(slot, new List<InfoPipette>());

                    // For each mix slot, the multi pipette is listed before the single one.
                    if (script.Contains("pipette_multi"))
                    {
                        protocol.PipettesUsingLabware[slot].Add(ConnectedRobotDevice.GetPipette(InfoPipette.enPipetteType.Multi));
                    }

                    if (script.Contains("pipette_single"))
                    {
                        protocol.PipettesUsingLabware[slot].Add(ConnectedRobotDevice.GetPipette(InfoPipette.enPipetteType.Single));
                    }
                }
            }

            // Get tip rack.
            var regTipRack = Regex.Match(script, @"tip_racks \+= \[protocol.load_labware\('(.*)',");
            var tipRackName = string.Empty;
            if (regTipRack.Success)
            {
                tipRackName = regTipRack.Groups[1].Value;
            }

            // The search starts one character after the mix loop match, so the second loop is
            // found. When the mix match failed, its Index is 0, so the search starts at the second
            // character and can pick up the first loop instead.
            var regTipSlots = Regex.Match(script.Substring(regMixSlots.Index + 1), @"for slot in \[(.*)\]");
            if (regTipSlots.Success)
            {
                var slots = regTipSlots.Groups[1].Value.Split(',');
                foreach (var s in slots)
                {
                    var ss = s.Trim();
                    var slot = int.Parse(ss.Substring(1, ss.Length - 2));

                    protocol.Labware.Add(slot, ConnectedRobotDevice.GetLabware(tipRackName));
                    protocol.PipettesUsingLabware.Add(slot, new List<InfoPipette>());

                    if (script.Contains("pipette_multi"))
                    {
                        protocol.PipettesUsingLabware[slot].Add(ConnectedRobotDevice.GetPipette(InfoPipette.enPipetteType.Multi));
                    }

                    if (script.Contains("pipette_single"))
                    {
                        protocol.PipettesUsingLabware[slot].Add(ConnectedRobotDevice.GetPipette(InfoPipette.enPipetteType.Single));
                    }
                }
            }

            // Get compounds.
            var regCompounds = Regex.Match(script, @"compounds = protocol.load_labware\('(.*)', '(.*)'\)");
            if (regCompounds.Success)
            {
                // The slot comes from the second quoted argument, so '3' gives 3. Compounds are
                // used by the single pipette only.
                var slot = int.Parse(regCompounds.Groups[2].Value);
                var labware = ConnectedRobotDevice.GetLabware(regCompounds.Groups[1].Value);

                protocol.Labware.Add(slot, labware);
                protocol.PipettesUsingLabware.Add(slot, new List<InfoPipette> { ConnectedRobotDevice.GetPipette(InfoPipette.enPipetteType.Single) });
            }

            // Get reservoir.
            var regReservoir = Regex.Match(script, @"reservoir = protocol.load_labware\('(.*)', '(.*)'\)");
            if (regReservoir.Success)
            {
                // The reservoir gets the single pipette, plus the multi pipette when the script
                // mentions one.
                var slot = int.Parse(regReservoir.Groups[2].Value);
                var labware = ConnectedRobotDevice.GetLabware(regReservoir.Groups[1].Value);

                protocol.Labware.Add(slot, labware);
                protocol.PipettesUsingLabware.Add(slot, new List<InfoPipette> { ConnectedRobotDevice.GetPipette(InfoPipette.enPipetteType.Single) });

                if (script.Contains("pipette_multi"))
                {
                    protocol.PipettesUsingLabware[slot].Add(ConnectedRobotDevice.GetPipette(InfoPipette.enPipetteType.Multi));
                }
            }

            return protocol;
        }

        /// <summary>
        /// The discoverer raises its discovered event at once, so the robot is announced without a
        /// scan.
        /// </summary>
        public void AddRobot(RobotCommunicationInfo robot)
        {
            discoverer.AddRobot(robot);
        }

        /// <summary>
        /// No communication happens. This re-signals the current fields, which also refreshes the
        /// communicator.
        /// </summary>
        public override Task PollRobotState()
        {
            SignalRobotState();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns Ok at once if the state already matches, even when servers are disconnected.
        /// Otherwise all three servers must be Connected.
        /// </summary>
        public override async Task<ResultTuple> WaitForRunState(enProtocolRunState state, TimeSpan timeOut)
        {
            if (CurrentRunState == state)
            {
                return ResultTuple.CreateOkTuple();
            }

            if (OpentronsServerState != enOpentronsServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("Opentrons Server not connected!");
            }

            if (BranelorControlServerState != enBranelorControlServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("BRANELOR Control Server not connected!");
            }

            if (BranelorProtocolServerState != enBranelorProtocolServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("BRANELOR Protocol Server not connected!");
            }

            // Polls every 500 ms and checks the timeout only after each wait, so a 2 s timeout
            // fails at the first check past 2 s, after four or five waits. The loop also ends when
            // any server drops, and the checks below report which one, in the same order as above.
            var start = DateTime.Now;
            while (
                CurrentRunState != state &&
                OpentronsServerState == enOpentronsServerConnectionState.Connected &&
                BranelorControlServerState == enBranelorControlServerConnectionState.Connected &&
                BranelorProtocolServerState == enBranelorProtocolServerConnectionState.Connected)
            {
                await Task.Delay(500);
                if (DateTime.Now - start > timeOut)
                {
                    return ResultTuple.CreateFailTuple("Timeout");
                }
            }

            if (OpentronsServerState != enOpentronsServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("Opentrons Server not connected!");
            }

            if (BranelorControlServerState != enBranelorControlServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("BRANELOR Control Server not connected!");
            }

            if (BranelorProtocolServerState != enBranelorProtocolServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("BRANELOR Protocol Server not connected!");
            }

            return ResultTuple.CreateOkTuple();
        }

        public override async Task<ResultTuple> WaitForDoorClose(TimeSpan timeOut)
        {
            // Only the protocol server is required. A door that is not Open returns Ok without
            // waiting.
            if (BranelorProtocolServerState != enBranelorProtocolServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("BRANELOR Protocol Server not connected!");
            }

            var start = DateTime.Now;
            while (BranelorProtocolServerState == enBranelorProtocolServerConnectionState.Connected && DoorState == enDoorState.Open)
            {
                await Task.Delay(500);
                var elapsed = DateTime.Now - start;
                // Timeout.InfiniteTimeSpan disables the timeout, so the wait lasts until the door
                // is no longer Open or the protocol server disconnects.
                if (timeOut != System.Threading.Timeout.InfiniteTimeSpan && elapsed > timeOut)
                {
                    return ResultTuple.CreateFailTuple("Timeout");
                }
            }

            if (BranelorProtocolServerState != enBranelorProtocolServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("BRANELOR Protocol Server not connected!");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// No-op; the simulator has no lights.
        /// </summary>
        public override Task ToggleLights()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only waits 5 s; no state is changed or signalled.
        /// </summary>
        public override async Task HomeRobot()
        {
            await Task.Delay(5000);
        }

        /// <summary>
        /// Signals Disconnected, then Connected 5 s later. WaitForRunState and WaitForDoorClose,
        /// whether called or already polling in that window, fail with the protocol server message.
        /// </summary>
        public override async Task RestartProtocolServer()
        {
            this.branelorProtocolServerState = enBranelorProtocolServerConnectionState.Disconnected;
            SignalRobotState();
            await Task.Delay(5000);
            this.branelorProtocolServerState = enBranelorProtocolServerConnectionState.Connected;
            SignalRobotState();
        }

        /// <summary>
        /// Returns a new dictionary with one fixed entry on every call, keyed by the same load name
        /// the entry was created with. Modified is set to the call time, and the other values are
        /// constants.
        /// </summary>
        public override Task<Dictionary<string, LabwareCalibrationInfo>> GetLabwareCalibrations()
        {
            var info = new Dictionary<string, LabwareCalibrationInfo>();
            var e = new LabwareCalibrationInfo("opentrons_24_tuberack_eppendorf_2ml_safelock_snapcap")
            {
                Hash = "1234567890abcdef1234567890abcdef1234567890abcdef1234567890abcdef",
                Modified = DateTime.Now,
                Version = 2,
                OffsetX = 0.9153409969325139,
                OffsetY = 1.226898555050738,
                OffsetZ = 1.3999999999999915
            };
            info.Add("opentrons_24_tuberack_eppendorf_2ml_safelock_snapcap", e);

            return Task.FromResult(info);
        }

        /// <summary>
        /// Nothing is deleted, so later GetLabwareCalibrations calls still return the same entry.
        /// </summary>
        public override Task DeleteLabwareCalibrationData(string labwareHash)
        {
            return Task.CompletedTask;
        }

        #endregion
    }
}
