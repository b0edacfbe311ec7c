/*
 * Abstract base that keeps one stimulation task's entry in a shared TaskStateHandler in step with
 * a physical stimulator and the experiment's phases. Device state events flow through
 * OnStimulatorState into SetState. The experiment-flow calls and the user's StimulationStartStop
 * toggle decide when to program, start or stop the device. Subclasses supply the device-specific
 * pattern upload and programming through UpdatePattern and ApplySettingsInternal. The constructor
 * subscribes to the device, and Finish is the only place that unsubscribes. Initialize must run
 * before any method that reads the settings, the experiment state or the task handler; only
 * SetState and GetState tolerate its absence.
 */
using System;
using System.Threading.Tasks;
using Branelor.Multiwell.Settings.Stimulator;
using VelvaVia;

namespace Branelor.Multiwell.ScreenControls.Stimulation
{
    internal abstract class BaseStimulatorHandler<TStimulator, TSettings>
        where TStimulator : IBaseStimulator
        where TSettings : IStimulatorSettings
    {
        protected readonly TStimulator stimulator;

        private readonly enTask stimulationTask;

        private TaskStateHandler taskHandler;

        protected PlateRegionHandler plateRegionHandler;

        private ExperimentStateHandler experimentStateHandler;

        protected TSettings settings;

        private readonly IDataSource dataSource;

        /// <summary>
        /// True only after ApplySettingsInternal reports success; Connect and Disconnect clear it.
        /// </summary>
        public bool IsProgrammed { get; internal set; }

        /// <summary>
        /// Set when the user stops protocol-mode stimulation during an experiment, which suppresses
        /// CheckStart until the user restarts, PrepareStopExperiment runs, or the device
        /// reconnects.
        /// </summary>
        public bool UserStoppedProtocol { get; internal set; }

        protected BaseStimulatorHandler(
            TStimulator stimulator,
            enTask stimulationTask,
            IDataSource dataSource)
        {
            this.stimulator = stimulator;
            this.stimulator.EvtState += OnStimulatorState;
            this.dataSource = dataSource;
            this.stimulationTask = stimulationTask;

            IsProgrammed = false;
            UserStoppedProtocol = false;
        }

        /// <summary>
        /// An Idle device is still reported as Running while an experiment is active in protocol
        /// mode and the user has not stopped it, so the task stays Running across the protocol's
        /// idle gaps. An unprogrammed Idle device shows as Disabled.
        /// </summary>
        private void OnStimulatorState(object sender, StimulatorStateEventArgs e)
        {
            switch (e.Stimulate)
            {
                case enStimulatorState.Disabled:
                    HandleDisabledStateChange();
                    SetState(enTaskState.Disabled);
                    break;

                case enStimulatorState.Idle:
                    if (IsProgrammed)
                    {
                        if (taskHandler.IsExperimentActive() && IsStimulatorInProtocolMode() && !UserStoppedProtocol)
                        {
                            SetState(enTaskState.Running);
                        }
                        else
                        {
                            SetState(enTaskState.Idle);
                        }
                    }
                    else
                    {
                        SetState(enTaskState.Disabled);
                    }
                    break;

                case enStimulatorState.Running:
                    SetState(enTaskState.Running);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected abstract void HandleDisabledStateChange();

        public void Initialize(TSettings settings, PlateRegionHandler plateRegionHandler, ExperimentStateHandler experimentStateHandler, TaskStateHandler taskHandler)
        {
            this.settings = settings;
            this.taskHandler = taskHandler;
            this.plateRegionHandler = plateRegionHandler;
            this.experimentStateHandler = experimentStateHandler;
        }

        /// <summary>
        /// Clears programming, so ApplySettings must succeed again before anything can start.
        /// </summary>
        public void Connect()
        {
            stimulator.Initialize();
            IsProgrammed = false;
            UserStoppedProtocol = false;
        }

        public void Disconnect()
        {
            IsProgrammed = false;
            UserStoppedProtocol = false;
            SetState(enTaskState.Disabled);
        }

        /// <summary>
        /// Lets go of the stimulator, which the next control of the same device keeps using.
        /// </summary>
        public void Finish()
        {
            stimulator.EvtState -= OnStimulatorState;
        }

        /// <summary>
        /// Starts only when the current phase has an enabled protocol entry, with the pattern
        /// re-uploaded for that phase before Start.
        /// </summary>
        public void CheckStart()
        {
            if (CurrentPhaseHasActiveStimulationProtocol())
            {
                UpdatePattern(experimentStateHandler.CurrentExperimentPhase);
                SetState(enTaskState.Starting);
                stimulator.Start();
            }
        }

        public void CheckStop()
        {
            if (CurrentPhaseHasActiveStimulationProtocol())
            {
                SetState(enTaskState.Stopping);
                stimulator.Stop();
            }
        }

        /// <summary>
        /// Stops running protocol-mode stimulation and clears the user-stop flag; Manual-mode
        /// stimulation is left untouched.
        /// </summary>
        public void PrepareStopExperiment()
        {
            if (IsStimulatorInProtocolMode())
            {
                if (GetState() == enTaskState.Running)
                {
                    SetState(enTaskState.Stopping);
                    stimulator.Stop();
                }

                UserStoppedProtocol = false;
            }
        }

        /// <summary>
        /// A programmed Manual-mode handler keeps its state, so manually started stimulation
        /// outlives the experiment.
        /// </summary>
        public void StopExperiment()
        {
            if (IsProgrammed && IsStimulatorInProtocolMode())
            {
                SetState(enTaskState.Idle);
            }
            else if (!IsProgrammed)
            {
                SetState(enTaskState.Disabled);
            }
        }

        /// <summary>
        /// Shows protocol-mode stimulation as Running for the whole experiment; the device itself
        /// is started only through CheckStart or the user toggle.
        /// </summary>
        public void StartExperiment()
        {
            if (IsStimulatorInProtocolMode())
            {
                SetState(enTaskState.Running);
            }
        }

        /// <summary>
        /// In Manual mode a running stimulation keeps running into the experiment. Otherwise it is
        /// stopped, and OnStimulatorState resolves the Stopping state when the device reports Idle.
        /// </summary>
        public void PrepareStartExperiment()
        {
            if (!IsProgrammed)
            {
                SetState(enTaskState.Disabled);
                return;
            }

            if (settings.Timing.StartStopMode == StimulatorTiming.enStimulatorStartStopMode.Manual)
            {
                if (GetState() == enTaskState.Running)
                {
                    return;
                }

                SetState(enTaskState.Idle);
            }
            else
            {
                if (GetState() == enTaskState.Running)
                {
                    SetState(enTaskState.Stopping);
                    stimulator.Stop();
                    return;
                }

                SetState(enTaskState.Idle);
            }
        }

        /// <summary>
        /// Reprograms the device for the next plate region. A running device is stopped first and
        /// restarted only if reprogramming succeeded and one of these holds: Explore is active; an
        /// experiment is active without Protocol mode; or Explore and Experiment are both idle.
        /// </summary>
        public void SwitchToNextRegion()
        {
            bool wasRunning = false;

            if (GetState() == enTaskState.Running)
            {
                stimulator.Stop();
                wasRunning = true;
            }

            IsProgrammed = ApplySettingsInternal();

            if (wasRunning && IsProgrammed)
            {
                if ((taskHandler.IsExploreActive())
                   || (taskHandler.IsExperimentActive() && !IsStimulatorInProtocolMode())
                   || (taskHandler.GetState(enTask.Explore) == enTaskState.Idle && taskHandler.GetState(enTask.Experiment) == enTaskState.Idle))
                {
                    stimulator.Start();
                }
            }

            // A failed reprogram leaves the task state unchanged here.
            if (!taskHandler.IsExperimentActive() && IsProgrammed && !wasRunning)
            {
                SetState(enTaskState.Idle);
            }
        }

        /// <summary>
        /// User toggle; nothing happens from Idle while the device is disconnected. From Idle
        /// during a protocol-mode experiment, it clears the user stop and resumes the current
        /// phase. Otherwise it uploads the standalone Undefined pattern and starts. From Running it
        /// stops the device.
        /// </summary>
        public async Task StimulationStartStop()
        {
            if (GetState() == enTaskState.Idle)
            {
                if (stimulator.IsConnected)
                {
                    SetState(enTaskState.Starting);

                    if (taskHandler.IsExperimentActive() && IsStimulatorInProtocolMode())
                    {
                        UserStoppedProtocol = false;
                        if (CurrentPhaseHasActiveStimulationProtocol())
                        {
                            await UpdateStimulationPatternForProtocolRestart();
                        }
                        else
                        {
                            // The current phase has no enabled entry, so nothing starts now;
                            // CheckStart can start the device once such a phase is current.
                            SetState(enTaskState.Running);
                        }
                    }
                    else
                    {
                        // The upload runs on a thread-pool thread, so the awaiting caller is not
                        // blocked during programming.
                        await Task.Run(() => UpdatePattern(ExperimentStateHandler.enExperimentPhase.Undefined));
                        bool isExperimentActive = taskHandler.IsExperimentActive();
                        stimulator.Start();
                    }
                }
            }
            else if (GetState() == enTaskState.Running)
            {
                SetState(enTaskState.Stopping);
                stimulator.Stop();

                if (taskHandler.IsExperimentActive() && IsStimulatorInProtocolMode())
                {
                    if (!CurrentPhaseHasActiveStimulationProtocol() || StimulationHasStoppedInCurrentPhase())
                    {
                        SetState(enTaskState.Idle);
                    }

                    // Set after the checks above, which both return false once this flag is set.
                    // If Idle was not set there, the device's later Idle event sets it because of
                    // this flag.
                    UserStoppedProtocol = true;
                }
            }
        }

        /// <summary>
        /// Resumes the protocol part-way through the current phase. With offset 10 and duration 60:
        /// elapsed 4 gives offset 6 and duration 60; elapsed 25 gives offset 0 and duration 45;
        /// elapsed 80 gives duration -10, so nothing starts and the task is only shown Running.
        /// </summary>
        private async Task UpdateStimulationPatternForProtocolRestart()
        {
            long duration = BaseStimulatorConfigurator.GetDurationForPhase(settings, experimentStateHandler.CurrentExperimentPhase);
            if (duration == -1)
            {
                await Task.Run(() => UpdatePattern(experimentStateHandler.CurrentExperimentPhase));
                stimulator.Start();
            }
            else
            {
                long offset = BaseStimulatorConfigurator.GetStartOffsetForPhase(settings.Timing, experimentStateHandler.CurrentExperimentPhase);
                if (experimentStateHandler.CurrentPhaseElapsedTime < offset)
                {
                    offset -= experimentStateHandler.CurrentPhaseElapsedTime;
                }
                else
                {
                    duration -= (experimentStateHandler.CurrentPhaseElapsedTime - offset);
                    offset = 0;
                }

                if (duration > 0)
                {
                    await Task.Run(() => UpdatePattern(offset, duration, experimentStateHandler.CurrentExperimentPhase));
                    stimulator.Start();
                }
                else
                {
                    SetState(enTaskState.Running);
                }
            }
        }

        /// <summary>
        /// True when the current phase's Timer window is already over. For example, offset 10 and
        /// duration 60 are over from elapsed 70.
        /// </summary>
        private bool StimulationHasStoppedInCurrentPhase()
        {
            if (!stimulator.IsConnected || !IsProgrammed || UserStoppedProtocol ||
                settings.Timing.StartStopMode == StimulatorTiming.enStimulatorStartStopMode.Manual)
            {
                return false;
            }

            StimulatorTiming.enStimulatorExperimentPhase phase =
                BaseStimulatorConfigurator.GetStimulatorPhaseForExperimentPhase(experimentStateHandler.CurrentExperimentPhase);
            if (phase == StimulatorTiming.enStimulatorExperimentPhase.Undefined)
            {
                return false;
            }

            return StopStimulatorInPhase(phase);
        }

        private bool StopStimulatorInPhase(StimulatorTiming.enStimulatorExperimentPhase phase)
        {
            return settings.Timing.PhaseTiming[phase].Enabled && settings.Timing.PhaseTiming[phase].Timing == StimulatorTiming.enStimulatorTiming.Timer
                   && experimentStateHandler.CurrentPhaseElapsedTime >= (settings.Timing.PhaseTiming[phase].StartOffset + settings.Timing.PhaseTiming[phase].Duration);
        }

        /// <summary>
        /// Does nothing before Initialize supplies a task handler, and GetState reads Disabled
        /// until then.
        /// </summary>
        protected void SetState(enTaskState state)
        {
            taskHandler?.SetState(stimulationTask, state);
        }

        protected enTaskState GetState()
        {
            return taskHandler?.GetState(stimulationTask) ?? enTaskState.Disabled;
        }

        /// <summary>
        /// Requires successful programming, so an unprogrammed handler never counts as
        /// protocol-driven, whatever its settings say.
        /// </summary>
        private bool IsStimulatorInProtocolMode()
        {
            return IsProgrammed && settings.Timing.StartStopMode == StimulatorTiming.enStimulatorStartStopMode.Protocol;
        }

        private bool CurrentPhaseHasActiveStimulationProtocol()
        {
            if (!stimulator.IsConnected || !IsProgrammed || UserStoppedProtocol ||
                settings.Timing.StartStopMode == StimulatorTiming.enStimulatorStartStopMode.Manual)
            {
                return false;
            }

            StimulatorTiming.enStimulatorExperimentPhase phase =
                BaseStimulatorConfigurator.GetStimulatorPhaseForExperimentPhase(experimentStateHandler.CurrentExperimentPhase);
            if (phase == StimulatorTiming.enStimulatorExperimentPhase.Undefined)
            {
                return false;
            }

            return settings.Timing.PhaseTiming[phase].Enabled;
        }

        /// <summary>
        /// The offset and duration overload uploads the shortened window computed when resuming
        /// mid-phase.
        /// </summary>
        protected abstract void UpdatePattern(ExperimentStateHandler.enExperimentPhase phase);

        protected abstract void UpdatePattern(long offset, long duration, ExperimentStateHandler.enExperimentPhase phase);

        protected abstract bool ApplySettingsInternal();

        /// <summary>
        /// Does nothing while disconnected. Success lifts only a Disabled task to Idle; failure
        /// forces Disabled.
        /// </summary>
        public void ApplySettings()
        {
            if (stimulator.IsConnected)
            {
                IsProgrammed = ApplySettingsInternal();

                if (IsProgrammed)
                {
                    if (GetState() == enTaskState.Disabled)
                    {
                        SetState(enTaskState.Idle);
                    }
                }
                else
                {
                    SetState(enTaskState.Disabled);
                }
            }
        }
    }
}
