/*
 * Connects the screen controls to a pipetting robot reached through a REST communicator, and
 * covers discovery, connection, state polling, protocol simulation and run commands. Discovery
 * events are passed on as base-class signals. ConnectToRobot creates the shared communicator,
 * reads the mounted pipettes, merges custom labware, restarts the RobotStateCheck poller and may
 * restart or reset the protocol server. All robot commands and the calibration manager go through
 * that shared communicator, so ConnectToRobot must succeed before any of them is used. The state
 * properties and the wait loops read the values the poller last cached, checking them every 500
 * ms.
 */
using Branelor.Multiwell.Pipet;
using Branelor.Multiwell.Pipet.Calibration;
using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Pipet.Discovery;
using Branelor.Multiwell.Pipet.Utilities;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Report;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Branelor.Multiwell.ScreenControls.Pipetting
{
    /// <summary>
    /// Fulfils BasePipetControl for the robot. Results of long-running work, such as simulation and
    /// dose application, reach listeners through the base Signal methods as well as through return
    /// values.
    /// </summary>
    public class PipetControl : BasePipetControl
    {
        #region Members

        /// <summary>
        /// Created by ConnectToRobot and replaced on each connect. It is null when the factory
        /// returned null, and every command object, upload and CalibrationManager uses it.
        /// </summary>
        private IRestCommunicator communicator;

        /// <summary>
        /// Created once in the constructor and restarted for each connection. Its cached values
        /// back every pass-through property, so they show the last poll and not a live query.
        /// </summary>
        private RobotStateCheck stateCheck;

        /// <summary>
        /// Set only while ConnectToRobot restarts the protocol server. While it is set,
        /// OnRobotStateChanged reports the protocol server as Connecting, so listeners don't treat
        /// the planned downtime as a failure.
        /// </summary>
        private bool connectIsRunning;

        #endregion
        #region Properties

        /// <summary>
        /// Settable so that another factory can be assigned before ConnectToRobot, which is the
        /// only place it is used.
        /// </summary>
        public OpentronsCommunicatorFactory CommunicatorFactory { get; set; }

        #endregion
        #region Pass-Through Properties

        /// <summary>
        /// Pass-through values are whatever stateCheck last stored. They are not refreshed until a
        /// poll or PollRobotState runs.
        /// </summary>
        public override enProtocolRunState CurrentRunState => stateCheck.ProtocolRunState;

        public override string CurrentRunMessage => stateCheck.ProtocolRunMessage;

        public override enUploadedProtocolType CurrentProtocolType => stateCheck.ProtocolType;

        public override int CurrentPhaseIndex => stateCheck.PhaseIndex;

        public override enBranelorControlServerConnectionState BranelorControlServerState => stateCheck.BranelorControlServerState;

        public override enBranelorProtocolServerConnectionState BranelorProtocolServerState => stateCheck.BranelorProtocolServerState;

        public override enOpentronsServerConnectionState OpentronsServerState => stateCheck.OpentronsServerState;

        public override enDoorState DoorState => stateCheck.DoorState;

        #endregion
        #region Con- / Destructors

        /// <summary>
        /// Subscribes to discovery events before anything can start a scan, and wires the poller's
        /// change event to OnRobotStateChanged.
        /// </summary>
        public PipetControl()
        {
            DiscoveryManager.EvtRobotDiscovered += OnRobotDiscovered;
            DiscoveryManager.EvtDiscoveryFinished += OnDiscoveryFinished;
            DiscoveryManager.EvtRobotRemoved += OnRobotRemoved;

            CommunicatorFactory = new OpentronsCommunicatorFactory();

            stateCheck = new RobotStateCheck("PipetControl");
            stateCheck.EvtStateChanged += OnRobotStateChanged;
        }

        #endregion
        #region Overrides of BasePipetControl

        /// <summary>
        /// When initializeToDefault is false, the server requirements and discovery settings from
        /// the previous scan stay in effect.
        /// </summary>
        public override void InitializeScan(bool initializeToDefault = true, bool needsOpentronsServer = true, bool needsBranelorControl = true, bool needsBranelorProtocol = true)
        {
            if (initializeToDefault)
            {
                DiscoveryManager.SetNecessaryServers(needsOpentronsServer, needsBranelorControl, needsBranelorProtocol);
                DiscoveryManager.InitializeToDefault();
            }

            // Signalled before the scan starts, so listeners see the start before any
            // robot-discovered or finished event from this scan.
            SignalDiscoveryStarted();

            DiscoveryManager.ScanForRobots();
        }

        private void OnDiscoveryFinished(object sender, EventArgs e)
        {
            SignalDiscoveryFinished();
        }

        private void OnRobotDiscovered(object sender, RobotDiscoveredEventArgs e)
        {
            SignalRobotDiscovered(e.Info);
        }

        private void OnRobotRemoved(object sender, RobotDiscoveredEventArgs e)
        {
            SignalRobotRemoved(e.Info);
        }

        /// <summary>
        /// The scan is cancelled even when no communicator could be created. In that case the
        /// method returns without changing the connected robot, device or poller. The server flags
        /// in robot come from discovery time. A robot that was discovered with only the control
        /// server goes through the restart branch and skips the reset branch.
        /// </summary>
        public override async Task ConnectToRobot(RobotCommunicationInfo robot)
        {
            communicator = CommunicatorFactory.CreateCommunicator(robot);
            // Cancelled after creating the communicator, so discovery events don't keep arriving
            // while the connection is set up.
            DiscoveryManager.CancelScan();

            if (communicator != null)
            {
                ConnectedRobotAddress = robot;
                // A fresh device object for each connection, so pipettes and labware from an
                // earlier robot are not carried over.
                ConnectedRobotDevice = new InfoPipettor();
                (InfoPipette pipetteLeft, InfoPipette pipetteRight)= await new PipetteCommand().GetInfo(communicator);
                ConnectedRobotDevice.SetPipette(pipetteLeft, InfoPipettor.enMount.Left);
                ConnectedRobotDevice.SetPipette(pipetteRight, InfoPipettor.enMount.Right);
                // Must follow the creation of ConnectedRobotDevice, because it adds entries to
                // that device's AvailableLabware.
                LoadCustomLabware();

                // Start robot state polling
                if (stateCheck.IsRunning)
                {
                    // The running poller is finished before it is started with the new robot, so
                    // only one poll loop feeds the state events.
                    stateCheck.Finish();
                }
                stateCheck.Start(robot, communicator);

                // Check robot state after connection to ensure correct state is sent to event subscribers
                await stateCheck.CheckState();

                // Restart the BRANELOR Protocol Server if only the BRANELOR Control Server is running
                if (robot.BranelorControlServerRunning && !robot.BranelorProtocolServerRunning)
                {
                    // Set before the Opentrons server is stopped, so state changes caused by the
                    // stop are already reported as protocol-server Connecting.
                    connectIsRunning = true;

                    await StopOpentronsServer();
                    try
                    {
                        // Waits three seconds between stopping the Opentrons server and restarting
                        // the protocol server.
                        await Task.Delay(TimeSpan.FromSeconds(3));
                        await RestartProtocolServer();
                        // Gives up after one minute. Success here only means the protocol server
                        // is no longer reported as Disconnected.
                        ResultTuple result = await WaitForProtocolServerConnect(TimeSpan.FromMinutes(1));
                        connectIsRunning = false;
                        if (!result.IsOK())
                        {
                            Console.WriteLine("Error connecting to protocol server: " + result.Message);
                            SignalError("Error connecting to protocol server: " + result.Message);
                        }
                    }
                    finally
                    {
                        connectIsRunning = false;
                        // Runs in finally, so the Opentrons server is started again even if the
                        // restart or the wait throws.
                        await StartOpentronsServer();
                    }
                }

                // Reset the protocol server
                if (robot.BranelorProtocolServerRunning)
                {
                    await ResetProtocolServer();
                }
            }
        }

        /// <summary>
        /// Adds a custom labware only when its type already has a list in AvailableLabware and no
        /// entry there has the same OpentronsID. Types without a list are skipped, and repeated
        /// calls add no duplicates.
        /// </summary>
        private void LoadCustomLabware()
        {
            CustomLabwareHandler customLabwareHandler = new CustomLabwareHandler();
            customLabwareHandler.Initialize("");

            // Add all custom labwares to the pipetting devices available labwares
            foreach (InfoLabware customLabware in customLabwareHandler.GetAvailableCustomLabware())
            {
                if (ConnectedRobotDevice.AvailableLabware.ContainsKey(customLabware.Type) &&
                    ConnectedRobotDevice.AvailableLabware[customLabware.Type].All(x => x.OpentronsID != customLabware.OpentronsID))
                {
                    ConnectedRobotDevice.AvailableLabware[customLabware.Type].Add(customLabware);
                }
            }
        }

        /// <summary>
        /// Returns at once and does the work on a background task. Each exit path, including
        /// exceptions, ends in one SignalScriptSimulationFinished call: the two comparison helpers
        /// send the failure signal themselves, so the caller only returns.
        /// </summary>
        public override void SimulateProtocolOnRobot(string protocolName, string protocolContent, bool isPreparation)
        {
            CustomLabwareHandler customLabwareHandler = new CustomLabwareHandler();
            customLabwareHandler.Initialize("");

            UploadCommand uploadCommand = new UploadCommand();
            Task.Run(async () =>
            {
              try
              {
                // A labware can have a different position in a simulation and in an actual run.
                // To get the correct position of custom labware in simulation, add them to the upload command
                List<string> customLabware = customLabwareHandler.GetCustomLabwareForProtocol(protocolContent);
                (ResultTuple result, InfoProtocol infoProtocol, string scriptLog) = await uploadCommand.Upload(communicator, protocolName, protocolContent, customLabware);
                if (!result.IsOK())
                {
                    SignalScriptSimulationFinished(result, null);
                    return;
                }

                // Save simulated labware in the correct dictionary in the settings, so the calibration view can work with it
                var reservedCustomSlots = isPreparation ? AutomationSettings.PreparationLabwareAllocation : AutomationSettings.ApplicationLabwareAllocation;
                // Cleared before it is refilled, so slots from an earlier simulation don't remain.
                // The settings are changed even if a later comparison fails.
                reservedCustomSlots.Clear();
                // Iterates a snapshot because the loop body replaces entries in
                // infoProtocol.Labware.
                foreach (KeyValuePair<int, InfoLabware> slotLabwarePair in infoProtocol.Labware.ToList())
                {
                    // Looks up a labware already defined on the pipettor by its OpentronsID. When
                    // there is none, the simulated definition is kept as it is.
                    InfoLabware alreadyDefinedLabware = AutomationSettings.Pipettor.GetLabware(slotLabwarePair.Value.OpentronsID);
                    if (alreadyDefinedLabware != null)
                    {
                        reservedCustomSlots[slotLabwarePair.Key] = alreadyDefinedLabware;

                        // Replace custom labware definition with the defined one to adopt additional attributes (such as number of rows and columns).
                        // This is important for compound plates.
                        infoProtocol.Labware[slotLabwarePair.Key] = alreadyDefinedLabware;
                    }
                    else
                    {
                        reservedCustomSlots[slotLabwarePair.Key] = slotLabwarePair.Value;
                    }
                }

                // Check the collected data
                if (isPreparation && !CompareSimulationLogWithPlan((result, infoProtocol, scriptLog)))
                {
                    return;
                }

                if (!isPreparation)
                {
                    // Get labware allocation from preparation steps to overule the labware allocation by destination (vial) in application simulation
                    Dictionary<InfoLabware.enLabwareType, int> overrideLabwareAllocation = new Dictionary<InfoLabware.enLabwareType, int>();
                    // Dictionary.Add throws if the preparation allocation holds two source plates
                    // or two compound holders; that exception is reported as a failed simulation.
                    foreach (KeyValuePair<int, InfoLabware> slotLabwarePair in AutomationSettings.PreparationLabwareAllocation)
                    {
                        if (slotLabwarePair.Value.Type == InfoLabware.enLabwareType.Reservoir)
                        {
                            overrideLabwareAllocation.Add(InfoLabware.enLabwareType.Reservoir, slotLabwarePair.Key);
                        }
                        else if (slotLabwarePair.Value.Type == InfoLabware.enLabwareType.CompoundHolder)
                        {
                            overrideLabwareAllocation.Add(InfoLabware.enLabwareType.CompoundHolder, slotLabwarePair.Key);
                        }
                    }

                    // Compare labware allocation by destination (vial) in application simulation
                    if (!CompareSimulationLogWithSeries((result, infoProtocol, scriptLog), overrideLabwareAllocation))
                    {
                        return;
                    }
                }

                // Initialize calibration and return
                CalibrationManager calibrationManager = InitializeCalibration(infoProtocol);
                SignalScriptSimulationFinished(result, calibrationManager);
              }
              catch (Exception e)
              {
                SignalScriptSimulationFinished(ResultTuple.CreateFailTuple("Simulation failed: " + e.Message), null);
              }
            });
        }

        /// <summary>
        /// Parses the preparation log and interprets it against the compounds of PrepareSteps, in
        /// their order. It then compares the result with the settings using a tolerance of 0.001.
        /// On a mismatch or a parse error it sends the failed-simulation signal itself and returns
        /// false.
        /// </summary>
        private bool CompareSimulationLogWithPlan((ResultTuple result, InfoProtocol protocol, string output) result)
        {
            try
            {
                List<(SimulationOutputParser.WellPosition position, SimulationOutputParser.VolumeChangeStep)> simulationData = SimulationOutputParser.ParsePreparation(result.output);
                SimulationOutputInterpreter simulationOutputInterpreter = new SimulationOutputInterpreter(result.protocol);

                Dictionary<SimulationOutputParser.WellPosition, ISubstance> preparation = simulationOutputInterpreter.InterpretPreparation(simulationData, AutomationSettings.PrepareSteps.Select(x => x.compound).ToList());
                ResultTuple comparisonResult = simulationOutputInterpreter.ComparePreparation(AutomationSettings, preparation, 0.001);
                if (!comparisonResult.IsOK())
                {
                    SignalScriptSimulationFinished(ResultTuple.CreateFailTuple("Comparison with simulation failed: " + comparisonResult.Message), null);
                    return false;
                }
            }
            catch (Exception e)
            {
                SignalScriptSimulationFinished(ResultTuple.CreateFailTuple("Unable to parse and interpret simulation log: " + e.Message), null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same flow as the plan comparison, but the log is parsed into one list of steps per
        /// application, and the comparison tolerance is 0.01. The override map, when given,
        /// replaces the interpreter's own allocation for the listed labware types.
        /// </summary>
        private bool CompareSimulationLogWithSeries((ResultTuple result, InfoProtocol protocol, string output) result, Dictionary<InfoLabware.enLabwareType, int> overrideLabWareAllocation = null)
        {
            try
            {
                List<List<(SimulationOutputParser.WellPosition position, SimulationOutputParser.VolumeChangeStep)>> simulationData = SimulationOutputParser.Parse(result.output);
                SimulationOutputInterpreter simulationOutputInterpreter = new SimulationOutputInterpreter(result.protocol, overrideLabWareAllocation);

                // The multi-pipette is used only for 24-well plates with the setting enabled. A
                // 96-well plate gives false here even if UseMultiPipetteFor24Well is true.
                bool UseMultiPipetteFor24Well = AutomationSettings.MeaPlateWellCount == 24 && AutomationSettings.UseMultiPipetteFor24Well;

                // Get actual transfers for each dropout item
                List<Dictionary<SimulationOutputParser.WellPosition, ISubstance>> application = simulationOutputInterpreter.InterpretApplication(simulationData, AutomationSettings.PrepareSteps, AutomationSettings.TargetVolumePerMeaWell, UseMultiPipetteFor24Well);

                // Compare actual transfers with planned transfers
                ResultTuple comparisonResult = simulationOutputInterpreter.CompareApplication(AutomationSettings, application, 0.01);
                if (!comparisonResult.IsOK())
                {
                    SignalScriptSimulationFinished(ResultTuple.CreateFailTuple("Comparison with simulation failed: " + comparisonResult.Message), null);
                    return false;
                }
            }
            catch (Exception e)
            {
                SignalScriptSimulationFinished(ResultTuple.CreateFailTuple("Unable to parse and interpret simulation log: " + e.Message), null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the smallest minimum volume among the pipettes that would serve this plate, or
        /// int.MaxValue when none applies. An undefined layout takes the lower of both pipettes.
        /// For 96 wells the multi-pipette is preferred, and the single one is used only if no multi
        /// is mounted. For 24 wells the multi is used only if the setting allows it. Any other well
        /// count with a defined layout gives int.MaxValue. Example: multi minimum 20 and single
        /// minimum 1 give 1 for an undefined layout and 20 for 96 wells.
        /// </summary>
        public override int GetMinTransferVolumeToMeaWell(InfoPlate meaPlate)
        {
            InfoPipette multiPipette = AutomationSettings.Pipettor.GetPipette(InfoPipette.enPipetteType.Multi);
            InfoPipette singlePipette = AutomationSettings.Pipettor.GetPipette(InfoPipette.enPipetteType.Single);

            int minVol = int.MaxValue;

            if (meaPlate.PlateLayout == InfoPlate.enPlateLayout.Undefined)
            {
                if (multiPipette != null)
                {
                    minVol = Math.Min(minVol, multiPipette.MinimalVolume);
                }

                if (singlePipette != null)
                {
                    minVol = Math.Min(minVol, singlePipette.MinimalVolume);
                }
            }
            else if (meaPlate.WellCount == 96)
            {
                if (multiPipette != null)
                {
                    minVol = Math.Min(minVol, multiPipette.MinimalVolume);
                }
                else if (singlePipette != null)
                {
                    minVol = Math.Min(minVol, singlePipette.MinimalVolume);
                }
            }
            else if (meaPlate.WellCount == 24)
            {
                if (AutomationSettings.UseMultiPipetteFor24Well && multiPipette != null)
                {
                    minVol = Math.Min(minVol, multiPipette.MinimalVolume);
                }
                else if (singlePipette != null)
                {
                    minVol = Math.Min(minVol, singlePipette.MinimalVolume);
                }
            }

            return minVol;
        }

        /// <summary>
        /// Built on the shared communicator, so it is valid only for the robot that is connected
        /// now.
        /// </summary>
        private CalibrationManager InitializeCalibration(InfoProtocol protocol)
        {
            CalibrationManager calibrationManager = new CalibrationManager(communicator, protocol);
            calibrationManager.Initialize();
            return calibrationManager;
        }

        /// <summary>
        /// Preparation and application send the same start command. The uploaded protocol decides
        /// what runs.
        /// </summary>
        public override async Task StartPreparation()
        {
            await new StartCommand().Start(communicator);
        }

        public override async Task StartApplication()
        {
            await new StartCommand().Start(communicator);
        }

        public override async Task Stop()
        {
            await new StopCommand().Stop(communicator);
        }

        public override async Task Pause()
        {
            await new PauseCommand().Pause(communicator);
        }

        public override async Task Resume()
        {
            await new ResumeCommand().Resume(communicator);
        }

        /// <summary>
        /// The phase index is taken before the command is sent, so success means the robot advanced
        /// exactly one phase from that point. There is one retry after one second. The wait loop
        /// has no timeout and ends only when CurrentDoseFinished reports an outcome, such as a
        /// disconnect or a run error. SignalDoseFinished is sent after the loop whether the outcome
        /// is success or failure.
        /// </summary>
        public override async Task<ResultTuple> ApplyNextDose()
        {
            int lastDoseIndex = stateCheck.PhaseIndex;

            NextDoseCommand next = new NextDoseCommand();
            ResultTuple sendNextResult = await next.Next(communicator);
            if (!sendNextResult.IsOK())
            {
                // Retry once if sending failed (irregularity observed on robot)
                await Task.Delay(1000);

                sendNextResult = await next.Next(communicator);
                if (!sendNextResult.IsOK())
                {
                    return ResultTuple.CreateFailTuple("Sending next dose command failed: " + sendNextResult.Message);
                }
            }

            // Wait until the command is actually applied
            bool doseFinished;
            ResultTuple finishedResult;
            do
            {
                // Example: if lastDoseIndex is 3, the loop ends OK once the poller reports
                // PhaseIndex 4 while Running or Paused.
                await Task.Delay(500);
                (doseFinished, finishedResult) = CurrentDoseFinished(lastDoseIndex);
            }
            while (!doseFinished);

            SignalDoseFinished();

            return finishedResult;
        }

        /// <summary>
        /// Failure checks come first, so a disconnect or an error wins over a phase advance seen in
        /// the same check. Only the Disconnected state counts as lost, so a server shown as
        /// Connecting keeps the caller waiting. Success needs PhaseIndex to be exactly
        /// oldPhaseIndex + 1, and a jump of two phases is never reported as finished.
        /// </summary>
        private (bool, ResultTuple) CurrentDoseFinished(int oldPhaseIndex)
        {
            // Check errors
            if (OpentronsServerState == enOpentronsServerConnectionState.Disconnected)
            {
                return (true, ResultTuple.CreateFailTuple("Robot Server Disconnected"));
            }
            else if (BranelorControlServerState == enBranelorControlServerConnectionState.Disconnected)
            {
                return (true, ResultTuple.CreateFailTuple("BRANELOR Control Server Disconnected"));
            }
            else if (BranelorProtocolServerState == enBranelorProtocolServerConnectionState.Disconnected)
            {
                return (true, ResultTuple.CreateFailTuple("BRANELOR Protocol Server Disconnected"));
            }
            else if (CurrentRunState == enProtocolRunState.Error)
            {
                return (true, ResultTuple.CreateFailTuple($"Liquid Handler protocol stopped due to error: {CurrentRunMessage}"));
            }
            else if (CurrentRunState == enProtocolRunState.Cancelled)
            {
                return (true, ResultTuple.CreateFailTuple("Liquid Handler protocol cancelled"));
            }

            // Check success
            else if ((CurrentRunState == enProtocolRunState.Running ||
                     CurrentRunState == enProtocolRunState.Paused) &&
                     stateCheck.PhaseIndex == oldPhaseIndex + 1)
            {
                return (true, ResultTuple.CreateOkTuple());
            }

            return (false, ResultTuple.CreateFailTuple("Dose application unfinished"));
        }

        /// <summary>
        /// Passes poller state to listeners. During the protocol-server restart in ConnectToRobot,
        /// the protocol-server field is shown as Connecting, whatever the poll found.
        /// </summary>
        private void OnRobotStateChanged(object sender, RobotStateCheck.RobotStateEventArgs e)
        {
            if (connectIsRunning)
            {
                // Report the protocol server as restarting while the connection is established
                RobotState state = e.State;
                state.BranelorProtocolServerState = enBranelorProtocolServerConnectionState.Connecting;
                SignalRobotStateChanged(state);
            }
            else
            {
                SignalRobotStateChanged(e.State);
            }
        }

        /// <summary>
        /// Forces an immediate poll, so callers can refresh the cached state without waiting for
        /// the next polling cycle.
        /// </summary>
        public override async Task PollRobotState()
        {
            await stateCheck.CheckState();
        }

        /// <summary>
        /// Returns OK at once if the run state already matches, even when servers are down.
        /// Otherwise all three servers must be connected to start waiting. The timeout is checked
        /// after each 500 ms delay, so the real wait can exceed timeOut by up to one delay, and
        /// Timeout.InfiniteTimeSpan turns the timeout off. The checks after the loop tell a lost
        /// server apart from reaching the state.
        /// </summary>
        public override async Task<ResultTuple> WaitForRunState(enProtocolRunState state, TimeSpan timeOut)
        {
            if (CurrentRunState == state)
            {
                return ResultTuple.CreateOkTuple();
            }
            else if (OpentronsServerState != enOpentronsServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("Opentrons Server not connected!");
            }
            else if (BranelorControlServerState != enBranelorControlServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("BRANELOR Control Server not connected!");
            }
            else if (BranelorProtocolServerState != enBranelorProtocolServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("BRANELOR Protocol Server not connected!");
            }

            DateTime start = DateTime.Now;
            while (CurrentRunState != state &&
                   OpentronsServerState == enOpentronsServerConnectionState.Connected &&
                   BranelorControlServerState == enBranelorControlServerConnectionState.Connected &&
                   BranelorProtocolServerState == enBranelorProtocolServerConnectionState.Connected)
            {
                await Task.Delay(500);
                TimeSpan passedTime = DateTime.Now - start;
                if (Equals(timeOut, Timeout.InfiniteTimeSpan) == false && passedTime > timeOut)
                {
                    return ResultTuple.CreateFailTuple("Timeout");
                }
            }

            if (OpentronsServerState != enOpentronsServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("Opentrons Server not connected!");
            }
            else if (BranelorControlServerState != enBranelorControlServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("BRANELOR Control Server not connected!");
            }
            else if (BranelorProtocolServerState != enBranelorProtocolServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("BRANELOR Protocol Server not connected!");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// The wait continues only while the protocol server is Disconnected and both other servers
        /// are connected. Any other protocol-server state, Connecting included, ends the wait with
        /// OK if the other two are still connected.
        /// </summary>
        private async Task<ResultTuple> WaitForProtocolServerConnect(TimeSpan timeOut)
        {
            if (BranelorProtocolServerState == enBranelorProtocolServerConnectionState.Connected)
            {
                return ResultTuple.CreateOkTuple();
            }
            else if (OpentronsServerState != enOpentronsServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("Opentrons Server not connected!");
            }
            else if (BranelorControlServerState != enBranelorControlServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("BRANELOR Control Server not connected!");
            }

            DateTime start = DateTime.Now;
            while (OpentronsServerState == enOpentronsServerConnectionState.Connected &&
                   BranelorControlServerState == enBranelorControlServerConnectionState.Connected &&
                   BranelorProtocolServerState == enBranelorProtocolServerConnectionState.Disconnected)
            {
                await Task.Delay(500);
                TimeSpan passedTime = DateTime.Now - start;
                if (Equals(timeOut, Timeout.InfiniteTimeSpan) == false && passedTime > timeOut)
                {
                    return ResultTuple.CreateFailTuple("Timeout");
                }
            }

            if (OpentronsServerState != enOpentronsServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("Opentrons Server not connected!");
            }
            else if (BranelorControlServerState != enBranelorControlServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("BRANELOR Control Server not connected!");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Waits only while the door is Open. Any other door state ends the wait with OK, as long
        /// as the protocol server stays connected.
        /// </summary>
        public override async Task<ResultTuple> WaitForDoorClose(TimeSpan timeOut)
        {
            if (BranelorProtocolServerState != enBranelorProtocolServerConnectionState.Connected)
            {
                return ResultTuple.CreateFailTuple("BRANELOR Protocol Server not connected!");
            }

            DateTime start = DateTime.Now;
            while (BranelorProtocolServerState == enBranelorProtocolServerConnectionState.Connected &&
                   DoorState == enDoorState.Open)
            {
                await Task.Delay(500);
                TimeSpan passedTime = DateTime.Now - start;
                if (Equals(timeOut, Timeout.InfiniteTimeSpan) == false && passedTime > timeOut)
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

        public override async Task ToggleLights()
        {
            await new LightCommandBranelor().ToggleLights(communicator);
        }

        public override async Task HomeRobot()
        {
            await new HomeCommand().SendHome(communicator);
        }

        public override async Task RestartProtocolServer()
        {
            await new ServerControlCommand().RestartProtocolServer(communicator);
        }

        /// <summary>
        /// Called by ConnectToRobot when the protocol server was already running at discovery time.
        /// </summary>
        public async Task ResetProtocolServer()
        {
            await new ResetCommand().Reset(communicator);
        }

        /// <summary>
        /// Used together with StartOpentronsServer around the protocol-server restart in
        /// ConnectToRobot.
        /// </summary>
        public async Task StopOpentronsServer()
        {
            await new ServerControlCommand().StopOpentronsServer(communicator);
        }

        public async Task StartOpentronsServer()
        {
            await new ServerControlCommand().StartOpentronsServer(communicator);
        }

        /// <summary>
        /// Returns calibration data keyed by a string. DeleteLabwareCalibrationData takes a labware
        /// hash, which suggests the key is the same hash.
        /// </summary>
        public override async Task<Dictionary<string, LabwareCalibrationInfo>> GetLabwareCalibrations()
        {
            return await new CalibrationDataCommand().GetCalibrations(communicator);
        }

        public override async Task DeleteLabwareCalibrationData(string labwareHash)
        {
            await new CalibrationDataCommand().DeleteCalibration(communicator, labwareHash);
        }

        #endregion
        #region Reporting

        /// <summary>
        /// Static, and it uses only the given settings, not a connected robot. It writes one
        /// chapter per mix-plate slot of the preparation allocation, in ascending slot order, and
        /// then one chapter for the compound plate. Example: mix plates at slots 5 and 2 give "Mix
        /// Plate (Slot 2)" before "Mix Plate (Slot 5)".
        /// </summary>
        public static void GeneratePlateOverviewReport(string fileName, PipetAutomationSettings settings)
        {
            ReportGenerator report = new ReportGenerator();
            report.CreateTableOfContents = false;

            List<int> mixPlateSlots = settings.PreparationLabwareAllocation.Where(x => x.Value.Type == InfoLabware.enLabwareType.MixPlate).Select(x => x.Key).ToList();
            List<(Compound, Dictionary<int, HashSet<int>>)> usedWellsForCompound = PipetPlateAnalyzer.GetMixPlateWellsForCompounds(settings);
            Dictionary<int, Dictionary<int, string>> mixPlateWellLabels = PipetPlateAnalyzer.GetMixPlateWellLabels(settings);
            foreach (int slot in mixPlateSlots.OrderBy(x => x))
            {
                // Keeps only compounds that use wells on this slot and pairs each with its colour,
                // its wells on this slot and its ID.
                List<(Color Color, HashSet<int> HighlightWells, string Compound)> highlightWells = usedWellsForCompound.Where(x => x.Item2.ContainsKey(slot)).Select(x => (x.Item1.Color, x.Item2[slot], x.Item1.CompoundID)).ToList();
                PlateOverviewChapter chapter = new PlateOverviewChapter($"Mix Plate (Slot {slot})", settings.MixingPlate, mixPlateWellLabels[slot], highlightWells);
                report.Chapters.Add(chapter);
            }

            // First throws if the preparation allocation holds no compound holder, so a report
            // needs a compound holder slot.
            int compoundHolderSlot = settings.PreparationLabwareAllocation.First(x => x.Value.Type == InfoLabware.enLabwareType.CompoundHolder).Key;
            // Each compound occupies one well on the compound plate, so every highlight set holds
            // a single well index.
            List<(Color Color, HashSet<int> HighlightWells, string Compound)> highlightWellsCompound = PipetPlateAnalyzer.GetCompoundPlateCompoundWells(settings).Select(x => (x.Value.Color, new HashSet<int>{x.Key}, x.Value.CompoundID)).ToList();
            // The compound plate chapter gets an empty label dictionary, so its wells carry no
            // text labels, only compound highlights.
            PlateOverviewChapter compoundPlateChapter = new PlateOverviewChapter($"Compound Plate (Slot {compoundHolderSlot})", settings.CompoundHolder, new Dictionary<int, string>(), highlightWellsCompound);
            report.Chapters.Add(compoundPlateChapter);

            report.GenerateReport(fileName);
            report.Dispose();
        }

        #endregion
    }
}
