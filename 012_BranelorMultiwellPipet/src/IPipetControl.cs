/*
 * Top-level contract for driving a pipetting robot: discovering and connecting to a robot,
 * allocating wells, simulating protocols, running preparation and application, and reporting run,
 * door and connection state. State is read through properties, changes arrive through events, and
 * commands are asynchronous tasks. Calibration data for labware can be listed and deleted through
 * it.
 */
using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Pipet.Commands;
using static Branelor.Multiwell.Pipet.Commands.RobotStateCheck;
using Branelor.Multiwell.Pipet.Discovery;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Pipet
{
    public interface IPipetControl
    {
        DiscoveryManager DiscoveryManager { get; }
        InfoPipettor ConnectedRobotDevice { get; }
        RobotCommunicationInfo ConnectedRobotAddress { get; }
        /// <summary>
        /// AutomationSettings is the only property with a setter; all other state is read-only to
        /// callers.
        /// </summary>
        PipetAutomationSettings AutomationSettings { get; set; }
        PipetScriptSnippetHandler SnippetHandler { get; }
        /// <summary>
        /// Snapshot of the current protocol run; WaitForRunState waits on the same
        /// enProtocolRunState values.
        /// </summary>
        enProtocolRunState CurrentRunState { get; }
        string CurrentRunMessage { get; }
        enUploadedProtocolType CurrentProtocolType { get; }
        int CurrentPhaseIndex { get; }
        /// <summary>
        /// indicates the status of the ws connection for receiving calibration requests
        /// </summary>
        enBranelorProtocolServerConnectionState BranelorProtocolServerState { get; }
        /// <summary>
        /// indicates the status of the ws connection for receiving control commands
        /// </summary>
        enBranelorControlServerConnectionState BranelorControlServerState { get; }
        /// <summary>
        /// indicates the status of the ws connection for receiving the robot state
        /// </summary>
        enOpentronsServerConnectionState OpentronsServerState { get; }
        /// <summary>
        /// the current state of the door
        /// </summary>
        enDoorState DoorState { get; }

        event EventHandler<PipetControlErrorEventArgs> EvtError;
        event EventHandler EvtDoseFinished;
        event EventHandler<RobotDiscoveredEventArgs> EvtRobotDiscovered;
        event EventHandler<RobotDiscoveredEventArgs> EvtRobotRemoved;
        event EventHandler EvtDiscoveryStarted;
        event EventHandler EvtDiscoveryFinished;
        event EventHandler<RobotStateEventArgs> EvtRobotStateChanged;
        event EventHandler EvtUpdateMeaWellAllocation;
        event EventHandler<ScriptSimulationFinishedEventArgs> EvtScriptSimulationFinished;

        /// <summary>
        /// When omitted, initializeToDefault and the three server flags are all true.
        /// </summary>
        void InitializeScan(bool initializeToDefault = true, bool needsOpentronsServer = true, bool needsBranelorControl = true, bool needsBranelorProtocol = true);
        Task ConnectToRobot(RobotCommunicationInfo robot);
        void AllocateWells(InfoPlate meaPlate, List<int> rows, List<int> columns, int numReplicates);
        /// <summary>
        /// Returns void; the matching event for a finished simulation is
        /// EvtScriptSimulationFinished.
        /// </summary>
        void SimulateProtocolOnRobot(string protocolName, string protocolContent, bool isPreparation);
        int GetMinTransferVolumeToMeaWell(InfoPlate meaPlate);
        Task StartPreparation();
        Task StartApplication();
        Task Stop();
        Task Pause();
        Task Resume();
        Task<ResultTuple> ApplyNextDose();
        Task PollRobotState();
        /// <summary>
        /// Waits up to timeOut for the run to reach the given state and reports the outcome as a
        /// ResultTuple.
        /// </summary>
        Task<ResultTuple> WaitForRunState(enProtocolRunState state, TimeSpan timeOut);
        /// <summary>
        /// Same pattern as WaitForRunState, but for the door closing.
        /// </summary>
        Task<ResultTuple> WaitForDoorClose(TimeSpan timeOut);
        Task ToggleLights();
        Task HomeRobot();
        Task RestartProtocolServer();
        Task<Dictionary<string, LabwareCalibrationInfo>> GetLabwareCalibrations();
        Task DeleteLabwareCalibrationData(string labwareHash);
    }
}
