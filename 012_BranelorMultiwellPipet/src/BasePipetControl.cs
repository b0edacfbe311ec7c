/*
 * Provides the shared base for controlling a pipetting robot. Derived classes implement the
 * connection, run-control and state members, and report progress by calling the protected Signal
 * helpers, which raise the public events. The base supplies the two concrete operations, well
 * allocation and script generation. Both read AutomationSettings, which the constructor never
 * sets, so a caller must assign it before using either one. The DiscoveryManager and
 * SnippetHandler are created once per instance and stay the same for its lifetime.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Branelor.Multiwell.Pipet.Calibration;
using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Pipet.Commands;
using static Branelor.Multiwell.Pipet.Commands.RobotStateCheck;
using Branelor.Multiwell.Pipet.Discovery;
using Branelor.Multiwell.Pipet.ProtocolGeneration;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.Pipet
{
    /// <summary>
    /// Carries the text of an error to EvtError subscribers; SignalError is what creates it.
    /// </summary>
    public class PipetControlErrorEventArgs : EventArgs
    {
        public string Message { get; }

        public PipetControlErrorEventArgs(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// Derived classes supply every abstract member, and the events are raised only through the
    /// Signal helpers below.
    /// </summary>
    public abstract class BasePipetControl : IPipetControl
    {
        public DiscoveryManager DiscoveryManager { get; }
        /// <summary>
        /// Only derived classes can assign this, so outside code reads whichever device the
        /// implementation last stored.
        /// </summary>
        public InfoPipettor ConnectedRobotDevice { get; protected set; }
        public RobotCommunicationInfo ConnectedRobotAddress { get; protected set; }
        /// <summary>
        /// No default is given, so this stays null until a caller sets it; AllocateWells and
        /// GeneratePipetScripts both read it.
        /// </summary>
        public PipetAutomationSettings AutomationSettings { get; set; }
        /// <summary>
        /// This single handler is passed into each PipetScriptGenerator that GeneratePipetScripts
        /// creates, so all generated scripts share it.
        /// </summary>
        public PipetScriptSnippetHandler SnippetHandler { get; }

        public abstract enProtocolRunState CurrentRunState { get; }
        public abstract string CurrentRunMessage { get; }
        public abstract enUploadedProtocolType CurrentProtocolType { get; }
        public abstract int CurrentPhaseIndex { get; }


        public abstract enBranelorProtocolServerConnectionState BranelorProtocolServerState { get; }
        public abstract enBranelorControlServerConnectionState BranelorControlServerState { get; }
        public abstract enOpentronsServerConnectionState OpentronsServerState { get; }
        public abstract enDoorState DoorState { get; }

        /// <summary>
        /// Each event is raised with the null-conditional Invoke in its Signal helper, so raising
        /// one with no subscribers does nothing.
        /// </summary>
        public event EventHandler<PipetControlErrorEventArgs> EvtError;
        public event EventHandler EvtDoseFinished;
        public event EventHandler<RobotDiscoveredEventArgs> EvtRobotDiscovered;
        public event EventHandler<RobotDiscoveredEventArgs> EvtRobotRemoved;
        public event EventHandler EvtDiscoveryStarted;
        public event EventHandler EvtDiscoveryFinished;
        public event EventHandler<RobotStateEventArgs> EvtRobotStateChanged;

        public event EventHandler EvtUpdateMeaWellAllocation;
        public event EventHandler<ScriptSimulationFinishedEventArgs> EvtScriptSimulationFinished;

        protected BasePipetControl()
        {
            DiscoveryManager = new DiscoveryManager();
            SnippetHandler = new PipetScriptSnippetHandler();
        }

        protected void SignalError(string message)
        {
            EvtError?.Invoke(this, new PipetControlErrorEventArgs(message));
        }

        protected void SignalDoseFinished()
        {
            EvtDoseFinished?.Invoke(this, EventArgs.Empty);
        }

        protected void SignalRobotDiscovered(RobotCommunicationInfo robot)
        {
            EvtRobotDiscovered?.Invoke(this, new RobotDiscoveredEventArgs(robot));
        }

        protected void SignalRobotRemoved(RobotCommunicationInfo robot)
        {
            EvtRobotRemoved?.Invoke(this, new RobotDiscoveredEventArgs(robot));
        }

        protected void SignalDiscoveryStarted()
        {
            EvtDiscoveryStarted?.Invoke(this, EventArgs.Empty);
        }

        protected void SignalDiscoveryFinished()
        {
            EvtDiscoveryFinished?.Invoke(this, EventArgs.Empty);
        }

        protected void SignalRobotStateChanged(RobotState state)
        {
            EvtRobotStateChanged?.Invoke(this, new RobotStateEventArgs(state));
        }

        /// <summary>
        /// Unlike the other helpers this one is private, so only AllocateWells raises
        /// EvtUpdateMeaWellAllocation.
        /// </summary>
        private void SignalUpdateMeaWellAllocation()
        {
            EvtUpdateMeaWellAllocation?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The manager is optional, so subscribers must allow
        /// ScriptSimulationFinishedEventArgs.CalibrationManager to be null.
        /// </summary>
        protected void SignalScriptSimulationFinished(ResultTuple result, CalibrationManager manager = null)
        {
            EvtScriptSimulationFinished?.Invoke(this, new ScriptSimulationFinishedEventArgs(result, manager));
        }

        public abstract void InitializeScan(bool initializeToDefault = true, bool needsOpentronsServer = true, bool needsBranelorControl = true, bool needsBranelorProtocol = true);

        public abstract Task ConnectToRobot(RobotCommunicationInfo robot);

        public abstract void SimulateProtocolOnRobot(string protocolName, string protocolContent, bool isPreparation);

        public void AllocateWells(InfoPlate meaPlate,
            List<int> rows,
            List<int> columns,
            int numReplicates)
        {
            try
            {
                // The allocator's result replaces the whole previous allocation; if it throws, the
                // catch clears the allocation to null instead of keeping the old one.
                AutomationSettings.WellAllocation = PipetMeaWellAllocator.AllocateWells(AutomationSettings,
                                                                                        rows,
                                                                                        columns,
                                                                                        numReplicates,
                                                                                        meaPlate);
            }
            catch (Exception)
            {
                // delete well allocation
                AutomationSettings.WellAllocation = null;
            }

            // Raised after both success and failure, so listeners should re-read WellAllocation
            // and be ready for null.
            SignalUpdateMeaWellAllocation();
        }

        /// <summary>
        /// Generates the scripts for a specific plate allocation
        /// </summary>
        public ResultTuple GeneratePipetScripts(InfoPlate meaPlate, bool createPrepareScript)
        {
            // A new generator is built on every call from the current settings and the shared
            // snippet handler.
            var generator = new PipetScriptGenerator(AutomationSettings, SnippetHandler);
            try
            {
                // The preparation script is produced only on request, and its return value is
                // passed on to the application script; without it the application script receives
                // 0.
                var injectionPhaseMaxTime_s = createPrepareScript ? generator.GeneratePreparationScript(meaPlate) : 0;

                // With an Undefined layout no application script is generated, so when
                // createPrepareScript is also false nothing is produced and the method still
                // returns an Ok tuple.
                if (meaPlate.PlateLayout != InfoPlate.enPlateLayout.Undefined)
                {
                    generator.GenerateApplicationScript(meaPlate, injectionPhaseMaxTime_s);
                }
            }
            catch (Exception e)
            {
                // An exception from either generation step becomes a fail tuple with only its
                // message, so callers check the tuple rather than catching.
                return ResultTuple.CreateFailTuple(e.Message);
            }

            return ResultTuple.CreateOkTuple();
        }

        public abstract int GetMinTransferVolumeToMeaWell(InfoPlate meaPlate);

        public abstract Task StartPreparation();

        public abstract Task StartApplication();

        public abstract Task Stop();

        public abstract Task Pause();

        public abstract Task Resume();

        public abstract Task<ResultTuple> ApplyNextDose();

        public abstract Task PollRobotState();

        public abstract Task<ResultTuple> WaitForRunState(enProtocolRunState state, TimeSpan timeOut);

        public abstract Task<ResultTuple> WaitForDoorClose(TimeSpan timeOut);

        public abstract Task ToggleLights();

        public abstract Task HomeRobot();

        public abstract Task RestartProtocolServer();

        public abstract Task<Dictionary<string, LabwareCalibrationInfo>> GetLabwareCalibrations();

        public abstract Task DeleteLabwareCalibrationData(string labwareHash);
    }

    /// <summary>
    /// Sent with EvtScriptSimulationFinished; CalibrationManager is null whenever the signalling
    /// code passed no manager.
    /// </summary>
    public class ScriptSimulationFinishedEventArgs : EventArgs
    {
        public ResultTuple Result { get; }
        public CalibrationManager CalibrationManager { get; }

        public ScriptSimulationFinishedEventArgs(ResultTuple result, CalibrationManager calibration = null)
        {
            Result = result;
            CalibrationManager = calibration;
        }
    }
}
