/*
 * Runs a multiwell experiment as a queue of timed and untimed phases. PrepareExperimentFlow fills
 * the queue from the dose labels and an ExperimentStateMachineConfig, and always ends it with
 * ReportSheet. Each ProceedToNextExperimentPhase call pops the head of the queue and raises stop
 * events for the old phase and start events for the new one through EvtStateChange. For each data
 * packet, the caller adds time with IncrementElapsedTime, which also opens and closes a segment
 * analysis window. The caller also calls UpdateExperimentPhaseWithNewPacket, which sends
 * countdowns and then either advances at the planned stop time or requests a digital output
 * download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls
{
    public class ExperimentStateHandler
    {

        /// <summary>
        /// Kinds of entries a prepared flow can hold. Undefined is the current phase before the
        /// first advance and after Reset; starting it through SignalStartExperimentPhase throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public enum enExperimentPhase
        {
            Undefined,
            Control,
            Pipet,
            WashInTime,
            Test,
            TestPause,
            AnalyzePostDose,
            AnalyzePostExperiment,
            ReportSheet,
            ChangePlateRegion,
            ChangeDose,
            Pause,
            WaitForLiquidHandler,
            HeadstageBoot,
            HeadstagePowerDown,
            Warmup
        }

        /// <summary>
        /// Callback stored per experiment state change and handed to subscribers inside
        /// ExperimentStateChangeEventArgs; this class only stores and forwards it and never invokes
        /// it.
        /// </summary>
        public delegate void DelegateStateChangeHandler(int doseIndex, long timeStamp);

        /// <summary>
        /// Flags read only while PrepareExperimentFlow builds the queue; changing them later has no
        /// effect on a flow that is already prepared.
        /// </summary>
        public class ExperimentStateMachineConfig
        {
            public bool IsReplayer { get; set; }
            public bool IsMultiplexPlate { get; set; }
            public bool PlateRegionSwitchInProgress { get; set; }
            public bool UseLiquidHandler { get; set; }
            public bool AutoBootHeadstage { get; set; }
            public bool HeadstagePoweredDown { get; set; }
        }

        /// <summary>
        /// Payload of EvtStateChange. ExperimentPhase is the phase current when the event is
        /// raised. For stop events raised by ProceedToNextExperimentPhase, that is the phase being
        /// left. For start events, it is the phase just entered.
        /// </summary>
        public class ExperimentStateChangeEventArgs : EventArgs
        {
            public enum enStateChangeType
            {
                Start,
                Stop
            }

            public enExperimentPhase ExperimentPhase { get; }
            public EventStreamCreator.enExperimentStateChange StateChange { get; }
            public DelegateStateChangeHandler StateChangeHandler { get; }
            public long TimeStamp { get; set; }
            /// <summary>
            /// False only for ExperimentStop in this class; every other state change passes true.
            /// </summary>
            public bool WriteEventID { get; }
            /// <summary>
            /// For Pipet and WashInTime events this is true only when the dose uses a common pipet
            /// phase; region-level events such as Control, Test and ChangePlateRegion pass false.
            /// </summary>
            public bool WriteToAllPlateRegions { get; }
            public enStateChangeType StateChangeType { get; }

            public ExperimentStateChangeEventArgs(enExperimentPhase experimentPhase,
                EventStreamCreator.enExperimentStateChange stateChange, long timeStamp,
                DelegateStateChangeHandler stateChangeHandler, enStateChangeType type, bool writeEventID = true,
                bool writeToAllPlateRegions = true)
            {
                WriteEventID = writeEventID;
                ExperimentPhase = experimentPhase;
                StateChange = stateChange;
                TimeStamp = timeStamp;
                StateChangeHandler = stateChangeHandler;
                StateChangeType = type;
                WriteToAllPlateRegions = writeToAllPlateRegions;
            }
        }

        /// <summary>
        /// Raised by StartDigOut; Duration is the planned length of the next queued Test phase.
        /// </summary>
        public class DigOutEventArgs : EventArgs
        {
            public long Duration { get; }

            public DigOutEventArgs(long duration)
            {
                Duration = duration;
            }
        }

        /// <summary>
        /// Seconds is a remaining countdown in Timer or stimulation-pulse mode, and the elapsed
        /// seconds in the other timer modes.
        /// </summary>
        public class CountDownUpdateEventArgs : EventArgs
        {
            public int Seconds { get; }

            public CountDownUpdateEventArgs(int seconds)
            {
                Seconds = seconds;
            }
        }

        /// <summary>
        /// One queued step of the flow. Duration is -1 for phases with no planned length, such as
        /// ChangeDose, Pipet or AnalyzePostDose.
        /// </summary>
        private class ExperimentPhase
        {
            public enExperimentPhase Phase { get; }
            public long Duration { get; }

            public ExperimentPhase(enExperimentPhase phase, long duration = -1)
            {
                Phase = phase;
                Duration = duration;
            }
        }

        private readonly ExperimentSettings settings;
        /// <summary>
        /// Static, so one lock is shared by every instance of this class. It guards the swap of
        /// currentExperimentPhase together with its start, stop and elapsed values.
        /// </summary>
        private static readonly object phaseSwitch = new object();
        /// <summary>
        /// Absolute start of the current phase, in the same units as the packet timestamps (divided
        /// by 1,000,000 to give seconds). On each advance it moves forward by the time that elapsed
        /// in the phase being left.
        /// </summary>
        private long currentPhaseStartTimeStamp;
        /// <summary>
        /// Last countdown value sent, kept so that an unchanged value is not sent again on every
        /// packet.
        /// </summary>
        private int currentPhaseRemainingSeconds;
        /// <summary>
        /// Planned end of the current phase. Only Control, Pipet, WashInTime, Test, Warmup and
        /// Pause recompute it on advance; other phases keep the previous value.
        /// </summary>
        private long currentPhaseStopTimeStamp;
        private long currentPhaseElapsedTime;
        /// <summary>
        /// Index into the dose timing settings; raised by one each time a ChangeDose phase is left.
        /// </summary>
        private int currentDoseIndex;
        /// <summary>
        /// Makes sure RecordingAnalysisStart and RecordingAnalysisStop are each signalled once per
        /// analysis window, even though several code paths try to raise them.
        /// </summary>
        private bool analysisInTestPhaseIsRunning;
        /// <summary>
        /// Set when a pipet-finished click arrives while the incubator plate is out; the next
        /// packet after the plate is inserted consumes it.
        /// </summary>
        private bool proceedToNextExperimentPhasePending;
        private readonly DigitalInSettings digitalInSettings;
        private readonly DigitalOutSettings digitalOutSettings;

        public bool IncubatorPlateInserted { get; set; }

        public enExperimentPhase CurrentExperimentPhase => currentExperimentPhase.Phase;
        public long CurrentExperimentPhaseDuration => currentExperimentPhase.Duration;
        /// <summary>
        /// Undefined, with duration -1, when the queue is empty.
        /// </summary>
        public enExperimentPhase NextExperimentPhase => experimentFlow.Count > 0 ? experimentFlow[0].Phase : enExperimentPhase.Undefined;
        public long NextExperimentPhaseDuration => experimentFlow.Count > 0 ? experimentFlow[0].Duration : -1;
        public long CurrentPhaseElapsedTime => currentPhaseElapsedTime;

        public event EventHandler<ExperimentStateChangeEventArgs> EvtStateChange;
        public event EventHandler<DigOutEventArgs> EvtDownloadDigitalOut;
        public event EventHandler<CountDownUpdateEventArgs> EvtCountDownUpdate;

        private List<ExperimentPhase> experimentFlow = new List<ExperimentPhase>();
        private ExperimentPhase currentExperimentPhase = new ExperimentPhase(enExperimentPhase.Undefined, 0);
        private Dictionary<EventStreamCreator.enExperimentStateChange, int> experimentStateID = new Dictionary<EventStreamCreator.enExperimentStateChange, int>();
        private Dictionary<EventStreamCreator.enExperimentStateChange, DelegateStateChangeHandler> experimentStateChangeHandlers = new Dictionary<EventStreamCreator.enExperimentStateChange, DelegateStateChangeHandler>();

        /// <summary>
        /// Settings objects are kept by reference and read again on every packet, so later changes
        /// to them affect timing decisions.
        /// </summary>
        public ExperimentStateHandler(ExperimentSettings settings, DigitalInSettings digitalInSettings, DigitalOutSettings digitalOutSettings)
        {
            this.settings = settings;
            this.digitalInSettings = digitalInSettings;
            this.digitalOutSettings = digitalOutSettings;
            InitializeExperimentStateIDs();
            InitializeExperimentStateChangeHandlers();

            // prevent blocking the starting of the experiment in case the setting is not present in the file
            IncubatorPlateInserted = true;
        }

        /// <summary>
        /// Replaces the empty dictionary from the field initializer with the IDs provided by
        /// EventStreamCreator.
        /// </summary>
        private void InitializeExperimentStateIDs()
        {
            experimentStateID = EventStreamCreator.GetExperimentStateIDs();
        }

        /// <summary>
        /// Puts a no-op handler in place for every state change, so the dictionary lookup in
        /// SignalStateChangeStart and SignalStateChangeStop always finds an entry even if
        /// SetExperimentStateChange was never called for that state.
        /// </summary>
        private void InitializeExperimentStateChangeHandlers()
        {
            foreach (var change in Enum.GetValues(typeof(EventStreamCreator.enExperimentStateChange)))
                experimentStateChangeHandlers.Add((EventStreamCreator.enExperimentStateChange)change, EmptyStateChangeHandler);
        }

        private void EmptyStateChangeHandler(int doseIndex, long timeStamp)
        {
        }

        /// <summary>
        /// Overwrites the default no-op handler; the new handler travels with every later event for
        /// this state.
        /// </summary>
        public void SetExperimentStateChange(EventStreamCreator.enExperimentStateChange state, DelegateStateChangeHandler handler)
        {
            experimentStateChangeHandlers[state] = handler;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a state that EventStreamCreator
        /// did not supply.
        /// </summary>
        public int GetExperimentStateID(EventStreamCreator.enExperimentStateChange state)
        {
            return experimentStateID[state];
        }
        
        /// <summary>
        /// Called once per data packet with that packet's duration. The elapsed time is added under
        /// the lock, and the segment analysis check then runs outside it.
        /// </summary>
        public void IncrementElapsedTime(long packetDuration)
        {
            lock (ExperimentStateHandler.phaseSwitch)
            {
                currentPhaseElapsedTime += packetDuration;
            }
            CheckAnalysisStartStop(currentDoseIndex);
        }

        /// <summary>
        /// Only applies during Control or Test when the dose uses segment analysis. Example: with
        /// an analysis start of 10,000,000 and a duration of 20,000,000, elapsed 5,000,000 does
        /// nothing, elapsed 12,000,000 signals start once, and elapsed 30,000,000 signals stop. If
        /// one packet jumps from before the window to past its end, no start is signalled, and the
        /// stop is skipped because the flag is still false.
        /// </summary>
        private void CheckAnalysisStartStop(int doseIndex)
        {
            var phaseSettings = settings.GetPhaseTimingForDoseIndex(doseIndex);

            if ((CurrentExperimentPhase == enExperimentPhase.Control || CurrentExperimentPhase == enExperimentPhase.Test) && 
                phaseSettings.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment)
            {
                if (currentPhaseElapsedTime >= phaseSettings.TestPhaseAnalysisStart &&
                    currentPhaseElapsedTime < phaseSettings.TestPhaseAnalysisStart + phaseSettings.TestPhaseAnalysisDuration)
                {
                    // Event timestamp is the phase start plus the elapsed time, which is the end
                    // of the packet just counted.
                    SignalRecordingAnalysisStart(currentPhaseStartTimeStamp + currentPhaseElapsedTime);
                }
                else if (currentPhaseElapsedTime >= phaseSettings.TestPhaseAnalysisStart + phaseSettings.TestPhaseAnalysisDuration)
                {
                    SignalRecordingAnalysisStop(currentPhaseStartTimeStamp + currentPhaseElapsedTime);
                }
            }
        }

        /// <summary>
        /// Guarded by the running flag, so repeated calls within the window produce a single event.
        /// </summary>
        private void SignalRecordingAnalysisStart(long timeStamp)
        {
            if (!analysisInTestPhaseIsRunning)
            {
                analysisInTestPhaseIsRunning = true;
                SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.RecordingAnalysisStart, timeStamp, true, false);
            }
        }

        private void SignalRecordingAnalysisStop(long timeStamp)
        {
            if (analysisInTestPhaseIsRunning)
            {
                analysisInTestPhaseIsRunning = false;
                SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.RecordingAnalysisStop, timeStamp, true, false);
            }
        }

        /// <summary>
        /// Returns false only when the queue is empty. A deferred pipet-finished click still
        /// returns true, although nothing has advanced yet.
        /// </summary>
        public bool ProceedToNextExperimentPhase(bool fromPipetFinishedClick = false)
        {
            if (experimentFlow.Count > 0)
            {
                // A pipet-finished click leading into Test while the incubator plate is out is
                // parked. UpdateExperimentPhaseWithNewPacket completes it once
                // IncubatorPlateInserted becomes true.
                if(fromPipetFinishedClick && !IncubatorPlateInserted && experimentFlow[0].Phase == enExperimentPhase.Test)
                {
                    proceedToNextExperimentPhasePending = true;
                    return true;
                }
                // Nothing is stopped before the first phase, because Undefined has no stop events.
                if (CurrentExperimentPhase != enExperimentPhase.Undefined)
                    SignalStopExperimentPhase(CurrentExperimentPhase, currentPhaseStartTimeStamp + currentPhaseElapsedTime, currentDoseIndex);
                // The dose index is raised after ChangeDose's stop event but before the next
                // phase's start event, so the new phase reads the settings of the new dose.
                if (CurrentExperimentPhase == enExperimentPhase.ChangeDose)
                    currentDoseIndex++;

                ExperimentPhase startedPhase;
                long startedTimeStamp;
                lock (phaseSwitch)
                {
                    currentExperimentPhase = experimentFlow[0];
                    experimentFlow.RemoveAt(0);

                    // With a recording digital trigger, and without the pass-through filter
                    // switch, the AnalyzePostDose entry is dropped and the following entry is
                    // taken instead. A flow built by PrepareExperimentFlow always has an entry
                    // after AnalyzePostDose, because it ends with ReportSheet.
                    if (currentExperimentPhase.Phase == enExperimentPhase.AnalyzePostDose && 
                        digitalInSettings.HasRecordingDigitalTrigger && !digitalInSettings.SwitchMeasurementFilterToPassThroughAfterStopTrigger)
                    {
                        currentExperimentPhase = experimentFlow[0];
                        experimentFlow.RemoveAt(0);
                    }

                    // The new phase starts where the old one ended. Example: a start of 0 with
                    // 60,000,000 elapsed gives a new start of 60,000,000.
                    currentPhaseStartTimeStamp += currentPhaseElapsedTime;

                    switch (CurrentExperimentPhase)
                    {
                        case enExperimentPhase.Control:
                        case enExperimentPhase.Pipet:
                        case enExperimentPhase.WashInTime:
                        case enExperimentPhase.Test:
                        case enExperimentPhase.Warmup:
                            currentPhaseStopTimeStamp = currentPhaseStartTimeStamp + currentExperimentPhase.Duration;
                            break;
                        case enExperimentPhase.Pause:
                            // Here currentPhaseElapsedTime still holds the time of the phase just
                            // left, so that time counts toward the pause. Example: a 120 s pause
                            // after a phase that ran 30 s ends 90 s after its start; the Max keeps
                            // the stop from landing before the start.
                            currentPhaseStopTimeStamp = currentPhaseStartTimeStamp + currentExperimentPhase.Duration - currentPhaseElapsedTime;
                            currentPhaseStopTimeStamp = Math.Max(currentPhaseStopTimeStamp, currentPhaseStartTimeStamp);
                            break;
                    }
                    // Reset only after the stop timestamp is computed, since the Pause case above
                    // reads the previous value.
                    currentPhaseElapsedTime = 0;
                    currentPhaseRemainingSeconds = 0;
                    // Copied inside the lock so that the start event below uses a consistent phase
                    // and timestamp, and subscribers run without the lock held.
                    startedPhase = currentExperimentPhase;
                    startedTimeStamp = currentPhaseStartTimeStamp;
                }

                SignalStartExperimentPhase(startedPhase.Phase, startedTimeStamp, currentDoseIndex);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the timing state to its initial values. The queued flow and the pending-proceed
        /// flag are left as they are.
        /// </summary>
        public void Reset()
        {
            lock (phaseSwitch)
            {
                currentExperimentPhase = new ExperimentPhase(enExperimentPhase.Undefined, -1);
                currentPhaseStartTimeStamp = 0;
                currentPhaseStopTimeStamp = 0;
                currentPhaseElapsedTime = 0;
                currentPhaseRemainingSeconds = 0;
                currentDoseIndex = 0;
                analysisInTestPhaseIsRunning = false;
            }
        }

        /// <summary>
        /// Builds a fresh queue and replaces the old one; the current phase is not touched. Example
        /// for a non-replayer, single-region plate with labels [control, dose A] and no liquid
        /// handler, autoboot, pipet or wash-in: Control, AnalyzePostDose, ChangeDose, Test,
        /// AnalyzePostDose, ReportSheet, with Pause entries added when enabled.
        /// </summary>
        public void PrepareExperimentFlow(ExperimentStateMachineConfig config)
        {
            experimentFlow = new List<ExperimentPhase>();

            if (!config.IsReplayer && config.IsMultiplexPlate && config.PlateRegionSwitchInProgress)
                experimentFlow.Add(new ExperimentPhase(enExperimentPhase.ChangePlateRegion));

            // Labels are taken from the "Dose" series. Their positions become dose indices, and
            // the control label always uses index 0.
            List<string> doseLabels = new CompoundCollectionConfigurator(settings).GetDilutionSeriesLabels("Dose");
            foreach (string doseLabel in doseLabels)
            {
                if (doseLabel == DilutionSeries.ControlLabel)
                {
                    if (!config.IsReplayer && config.UseLiquidHandler)
                        experimentFlow.Add(new ExperimentPhase(enExperimentPhase.WaitForLiquidHandler));
                    AddControlTest(enExperimentPhase.Control, config, 0);
                }
                else
                    AddTestPhase(config, doseLabels.IndexOf(doseLabel));
            }
            experimentFlow.Add(new ExperimentPhase(enExperimentPhase.ReportSheet));
        }

        /// <summary>
        /// The pipet mode of the dose decides whether pipetting happens once for the whole plate or
        /// separately for each of the four regions.
        /// </summary>
        private void AddTestPhase(ExperimentStateMachineConfig config, int doseIndex)
        {
            var phaseSettings = settings.GetPhaseTimingForDoseIndex(doseIndex);
            if(phaseSettings.PipetPhase == ExperimentSettings.enPipetPhase.Common)
                AddTestPhaseCommonPipet(config, doseIndex);
            else
                AddTestPhaseRegionPipet(config, doseIndex);
        }

        /// <summary>
        /// Region pipetting applies only to a live multiplex plate; in every other case it falls
        /// back to the common flow. The ChangePlateRegion after the last region is omitted only for
        /// the last dose, so the last dose gets three region changes and earlier doses get four.
        /// The pause here is added without the last-dose check that AddControlTest uses.
        /// </summary>
        private void AddTestPhaseRegionPipet(ExperimentStateMachineConfig config, int doseIndex)
        {
            var phaseSettings = settings.GetPhaseTimingForDoseIndex(doseIndex);

            if (config.IsMultiplexPlate && !config.IsReplayer)
            {
                experimentFlow.Add(new ExperimentPhase(enExperimentPhase.ChangeDose));
                if (config.AutoBootHeadstage)
                    experimentFlow.Add(new ExperimentPhase(enExperimentPhase.HeadstageBoot));
                for (var region = 0; region < 4; region++)
                {
                    if (phaseSettings.HasPipetPhase)
                        AddPipetPhase(config.UseLiquidHandler);
                    if (phaseSettings.HasWashInPhase)
                        experimentFlow.Add(new ExperimentPhase(enExperimentPhase.WashInTime, phaseSettings.WashInDuration));
                    experimentFlow.Add(new ExperimentPhase(enExperimentPhase.Test, phaseSettings.TestPhaseRecordingDuration));
                    experimentFlow.Add(new ExperimentPhase(enExperimentPhase.AnalyzePostDose));
                    if (region < 3 || doseIndex < GetLastDoseIndex())
                        experimentFlow.Add(new ExperimentPhase(enExperimentPhase.ChangePlateRegion));
                }
                if (config.AutoBootHeadstage)
                    experimentFlow.Add(new ExperimentPhase(enExperimentPhase.HeadstagePowerDown));
                if (phaseSettings.HasPausePhase)
                    experimentFlow.Add(new ExperimentPhase(enExperimentPhase.Pause, phaseSettings.PauseDuration));
            }
            else
                AddTestPhaseCommonPipet(config, doseIndex);
        }

        /// <summary>
        /// With a liquid handler, the wait for the device takes the place of the manual pipet step.
        /// </summary>
        private void AddPipetPhase(bool useLiquidHandler)
        {
            experimentFlow.Add(new ExperimentPhase(useLiquidHandler ? enExperimentPhase.WaitForLiquidHandler : enExperimentPhase.Pipet));
        }

        /// <summary>
        /// A replayer skips the ChangeDose, pipet and wash-in steps and queues only the recording
        /// entries added by AddControlTest.
        /// </summary>
        private void AddTestPhaseCommonPipet(ExperimentStateMachineConfig config, int doseIndex)
        {
            var phaseSettings = settings.GetPhaseTimingForDoseIndex(doseIndex);
            
            if (!config.IsReplayer)
            {
                experimentFlow.Add(new ExperimentPhase(enExperimentPhase.ChangeDose));
                if (phaseSettings.HasPipetPhase)
                    AddPipetPhase(config.UseLiquidHandler);
                if (phaseSettings.HasWashInPhase)
                    experimentFlow.Add(new ExperimentPhase(enExperimentPhase.WashInTime, phaseSettings.WashInDuration));
            }
            AddControlTest(enExperimentPhase.Test, config, doseIndex);
        }

        /// <summary>
        /// Replayer and autoboot modes have their own builders. The branch here is for live runs
        /// with a headstage that stays powered.
        /// </summary>
        private void AddControlTest(enExperimentPhase controlTest, ExperimentStateMachineConfig config, int doseIndex)
        {
            if (config.IsReplayer)
            {
                AddControlTestReplayer(controlTest, doseIndex);
                return;
            }

            if (config.AutoBootHeadstage)
            {
                AddControlTestAutoBoot(controlTest, config, doseIndex);
                return;
            }

            var phaseSettings = settings.GetPhaseTimingForDoseIndex(doseIndex);

            // Booting is queued only before the first dose (index 0), and only when the headstage
            // is reported as powered down.
            if (config.HeadstagePoweredDown && doseIndex == 0)
                experimentFlow.Add(new ExperimentPhase(enExperimentPhase.HeadstageBoot));

            if (config.IsMultiplexPlate)
            {
                // Each of the four regions records and is analyzed in turn, with a region change
                // in between except after the last region of the last dose.
                for (int region = 0; region < 4; region++)
                {
                    experimentFlow.Add(new ExperimentPhase(controlTest, phaseSettings.TestPhaseRecordingDuration));
                    experimentFlow.Add(new ExperimentPhase(enExperimentPhase.AnalyzePostDose));
                    if (region < 3 || doseIndex < GetLastDoseIndex())
                        experimentFlow.Add(new ExperimentPhase(enExperimentPhase.ChangePlateRegion));
                }
            }
            else
            {
                experimentFlow.Add(new ExperimentPhase(controlTest, phaseSettings.TestPhaseRecordingDuration));
                experimentFlow.Add(new ExperimentPhase(enExperimentPhase.AnalyzePostDose));
            }

            // No pause follows the last dose, so the flow goes straight on to ReportSheet.
            if (phaseSettings.HasPausePhase && doseIndex != GetLastDoseIndex())
                experimentFlow.Add(new ExperimentPhase(enExperimentPhase.Pause, phaseSettings.PauseDuration));
        }

        /// <summary>
        /// The headstage is booted before and powered down after each dose's recording. In
        /// single-region mode, a Warmup of the configured duration comes before recording, and
        /// analysis is queued after power-down.
        /// </summary>
        private void AddControlTestAutoBoot(enExperimentPhase controlTest, ExperimentStateMachineConfig config, int doseIndex)
        {
            var phaseSettings = settings.GetPhaseTimingForDoseIndex(doseIndex);

            if (config.IsMultiplexPlate)
            {
                experimentFlow.Add(new ExperimentPhase(enExperimentPhase.HeadstageBoot));
                for (int region = 0; region < 4; region++)
                {
                    experimentFlow.Add(new ExperimentPhase(controlTest, phaseSettings.TestPhaseRecordingDuration));
                    experimentFlow.Add(new ExperimentPhase(enExperimentPhase.AnalyzePostDose));
                    if (region < 3 || doseIndex < GetLastDoseIndex())
                        experimentFlow.Add(new ExperimentPhase(enExperimentPhase.ChangePlateRegion));
                }
                experimentFlow.Add(new ExperimentPhase(enExperimentPhase.HeadstagePowerDown));
            }
            else
            {
                experimentFlow.Add(new ExperimentPhase(enExperimentPhase.HeadstageBoot));
                experimentFlow.Add(new ExperimentPhase(enExperimentPhase.Warmup, phaseSettings.WarmupPhaseDuration));
                experimentFlow.Add(new ExperimentPhase(controlTest, phaseSettings.TestPhaseRecordingDuration));
                experimentFlow.Add(new ExperimentPhase(enExperimentPhase.HeadstagePowerDown));
                experimentFlow.Add(new ExperimentPhase(enExperimentPhase.AnalyzePostDose));
            }
            if (phaseSettings.HasPausePhase && doseIndex != GetLastDoseIndex())
                experimentFlow.Add(new ExperimentPhase(enExperimentPhase.Pause, phaseSettings.PauseDuration));
        }

        /// <summary>
        /// Counts the "Phase" dilution series on each call with a new configurator. An empty series
        /// gives -1, which makes every doseIndex &gt;= 0 count as past the last dose in the
        /// comparisons above.
        /// </summary>
        private int GetLastDoseIndex()
        {
            return new CompoundCollectionConfigurator(settings).GetDilutionSeriesLabels("Phase").Count - 1;
        }

        /// <summary>
        /// Replayed data gets one recording entry and one analysis entry per dose, with no region
        /// loop, pauses or headstage steps.
        /// </summary>
        private void AddControlTestReplayer(enExperimentPhase controlTest, int doseIndex)
        {
            var phaseSettings = settings.GetPhaseTimingForDoseIndex(doseIndex);
            experimentFlow.Add(new ExperimentPhase(controlTest, phaseSettings.TestPhaseRecordingDuration));
            experimentFlow.Add(new ExperimentPhase(enExperimentPhase.AnalyzePostDose));
        }

        /// <summary>
        /// Called per packet with the packet's start timestamp. It first completes a deferred
        /// proceed, then picks the timer mode for the current phase; phases other than Control,
        /// Test, WashInTime, Pause and Warmup get no timing updates.
        /// </summary>
        public void UpdateExperimentPhaseWithNewPacket(long from)
        {
            if (proceedToNextExperimentPhasePending && IncubatorPlateInserted)
            {
                proceedToNextExperimentPhasePending = false;
                // With the stimulation pulse enabled, the deferred click starts the digital output
                // download instead of advancing; the advance is then left to whatever handles
                // EvtDownloadDigitalOut.
                if (digitalOutSettings.DigitalOutInfos[enDigitalOutSource.StimulationPulse].Enabled)
                    StartDigOut();
                else
                    ProceedToNextExperimentPhase();
            }

            ExperimentPhase tmpCurrentExperimentPhase;
            long tmpCurrentPhaseStartTimeStamp;
            long tmpCurrentPhaseStopTimeStamp;
            // Snapshot under the lock so that phase, start and stop form one consistent set, even
            // if another thread advances the phase meanwhile.
            lock (phaseSwitch)
            {
                tmpCurrentExperimentPhase = currentExperimentPhase;
                tmpCurrentPhaseStartTimeStamp = currentPhaseStartTimeStamp;
                tmpCurrentPhaseStopTimeStamp = currentPhaseStopTimeStamp;
            }

            var phaseSettings = settings.GetPhaseTimingForDoseIndex(currentDoseIndex);
            if (tmpCurrentExperimentPhase.Phase == enExperimentPhase.Control || 
                tmpCurrentExperimentPhase.Phase == enExperimentPhase.Test)
            {
                UpdatePhaseTiming(from, tmpCurrentPhaseStartTimeStamp, tmpCurrentPhaseStopTimeStamp, phaseSettings.TestPhaseTimer);
            }
            else if (tmpCurrentExperimentPhase.Phase == enExperimentPhase.WashInTime)
            {
                UpdatePhaseTiming(from, tmpCurrentPhaseStartTimeStamp, tmpCurrentPhaseStopTimeStamp, phaseSettings.WashInTimer);
            }
            else if (tmpCurrentExperimentPhase.Phase == enExperimentPhase.Pause)
            {
                // When common timing uses a digital-input test timer, the pause is shown in manual
                // mode (elapsed seconds) instead of running its own countdown.
                if (settings.HasCommonPhaseTiming && (settings.CommonPhaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.DigitalIn))
                {
                    UpdatePhaseTiming(from, tmpCurrentPhaseStartTimeStamp, tmpCurrentPhaseStopTimeStamp, ExperimentSettings.enPhaseTimer.Manual);
                }
                else
                {
                    UpdatePhaseTiming(from, tmpCurrentPhaseStartTimeStamp, tmpCurrentPhaseStopTimeStamp, phaseSettings.PauseTimer);
                }
            }
            else if (tmpCurrentExperimentPhase.Phase == enExperimentPhase.Warmup)
            {
                UpdatePhaseTiming(from, tmpCurrentPhaseStartTimeStamp, tmpCurrentPhaseStopTimeStamp, phaseSettings.WarmupPhaseTimer);
            }
        }

        /// <summary>
        /// Three modes. Stimulation-pulse output counts down and, once the stop time has passed,
        /// requests the digital output outside Control and Test. Timer mode counts down and
        /// advances by itself. Any other mode only reports the elapsed seconds.
        /// </summary>
        private void UpdatePhaseTiming(long from, long phaseStart, long phaseStop, ExperimentSettings.enPhaseTimer phaseMode)
        {
            if (digitalOutSettings.DigitalOutInfos[enDigitalOutSource.StimulationPulse].Enabled)
            {
                // Rounds up. Example: a span of 60,000,000 with 59,200,000 elapsed leaves 0.8 s,
                // shown as 1. The phase start timestamp moves on each advance, so phaseStop -
                // phaseStart is the planned length.
                var remainingSeconds = (int)Math.Ceiling((phaseStop - phaseStart - currentPhaseElapsedTime) / 1000000d);
                if (remainingSeconds != currentPhaseRemainingSeconds)
                {
                    currentPhaseRemainingSeconds = remainingSeconds;
                    SignalCountDownUpdate(remainingSeconds);
                }

                // The live field is checked here instead of the snapshot. Control and Test are
                // excluded because, in this mode, the download is started before the phase begins
                // (from StartDigOut), not after it ends.
                if (from >= phaseStop && currentExperimentPhase.Phase != enExperimentPhase.Control &&
                    currentExperimentPhase.Phase != enExperimentPhase.Test)
                {
                    if (IncubatorPlateInserted)
                        StartDigOut();
                }
            }
            else if (phaseMode == ExperimentSettings.enPhaseTimer.Timer)
            {
                var remainingSeconds = (int)Math.Ceiling((phaseStop - phaseStart - currentPhaseElapsedTime) / 1000000d);
                if (remainingSeconds != currentPhaseRemainingSeconds)
                {
                    currentPhaseRemainingSeconds = remainingSeconds;
                    SignalCountDownUpdate(remainingSeconds);
                }

                // The advance happens only once the packet start reaches the planned stop, so the
                // timing is limited to packet granularity.
                if (from >= phaseStop)
                {
                    if (CurrentExperimentPhase == enExperimentPhase.Pause)
                    {
                        if (IncubatorPlateInserted ||
                            (
                            // proceed to next experiment phase automatically, if current dose index ChangeDose + Pipet == Pause
                            experimentFlow[0].Phase == enExperimentPhase.ChangeDose && experimentFlow[1].Phase == enExperimentPhase.Pipet
                            ))
                            ProceedToNextExperimentPhase();
                    }
                    else
                    {
                        // With the plate out, a finished timed phase stays current, and the check
                        // repeats on each packet until the plate is inserted.
                        if (IncubatorPlateInserted)
                            ProceedToNextExperimentPhase();
                    }
                }
            }
            else
            {
                // Sent on every packet without the duplicate check. Example: 1,500,000 elapsed is
                // shown as 2.
                var displayedSeconds = (int)Math.Ceiling(currentPhaseElapsedTime / 1000000d);

                SignalCountDownUpdate(displayedSeconds);
            }
        }

        /// <summary>
        /// Looks past untimed entries (duration -1) to the first timed one, and requests a download
        /// only if that entry is a Test. Example: [ChangeDose, Pipet, Test 30 s] sends 30 s; a
        /// timed WashInTime ahead of the Test sends nothing. This method does not advance the
        /// phase.
        /// </summary>
        public void StartDigOut()
        {
            var experimentPhases = experimentFlow.Where(i => i.Duration > 0).ToList();
            if (experimentPhases.Any() && experimentPhases.First().Phase == enExperimentPhase.Test)
                SignalStartDigOut(experimentPhases.First().Duration);
        }

        /// <summary>
        /// Drops every remaining entry and enters ReportSheet directly, with no stop event for the
        /// phase that was running; ExperimentStop is sent with dose index 0.
        /// </summary>
        public void JumpToReportSheet(long timeStamp)
        {
            experimentFlow.Clear();
            currentExperimentPhase = new ExperimentPhase(enExperimentPhase.ReportSheet, -1);
            SignalStartExperimentPhase(CurrentExperimentPhase, timeStamp, 0);
        }

        /// <summary>
        /// Set/move the timestamp of the current phase to the given value. 
        /// This is needed if the experiment (start of measurement) has to wait for the end of the initial baseline filter time.
        /// 
        /// Optionally reset the phase elapsed time. This should be set True if the measurement took place elsewhere and is copied to the 
        /// current dataset after the warmup/filter phase. This is the case with 'offline analysis' experiments, where training dose and 
        /// (up to 16) addition doses are recorded to the orginal dataset. In such a case, the current phase timestamp (for the whole plate
        /// i.e. all 4 parts) and the elapsed time are set to zero.
        /// </summary>
        public void SetCurrentPhaseStartTimeStamp(long timeStamp, bool resetElapsedTime = false)
        {
            // Keeps the planned length while moving the start. Example: a start of 0 and a stop of
            // 60,000,000 moved to 5,000,000 give a stop of 65,000,000.
            var duration = currentPhaseStopTimeStamp - currentPhaseStartTimeStamp;
            this.currentPhaseStartTimeStamp = timeStamp; ;
            currentPhaseStopTimeStamp = currentPhaseStartTimeStamp + duration;
            if (resetElapsedTime)
                currentPhaseElapsedTime = 0;
        }

        /// <summary>
        /// Raises the stop events of the current phase without changing the queue or the current
        /// phase.
        /// </summary>
        public void StopCurrentExperimentPhase(long timeStamp)
        {
            SignalStopExperimentPhase(CurrentExperimentPhase, timeStamp, currentDoseIndex);
        }

        /// <summary>
        /// Maps a phase to its start events. For Control and Test, the phase event comes first,
        /// then RecordingStart, then analysis start in full mode, or in segment mode when the
        /// window opens at offset 0.
        /// </summary>
        private void SignalStartExperimentPhase(enExperimentPhase phase, long timeStamp, int doseIndex)
        {
            var phaseSettings = settings.GetPhaseTimingForDoseIndex(doseIndex);
            switch (phase)
            {
                case enExperimentPhase.Control:
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.ControlStart, timeStamp, true, false);
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.RecordingStart, timeStamp, true, false);
                    if(phaseSettings.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Full || phaseSettings.TestPhaseAnalysisStart == 0)
                        SignalRecordingAnalysisStart(timeStamp);
                    break;
                case enExperimentPhase.Pipet:
                    // Pipet and wash-in markers cover all regions only when the dose pipets the
                    // whole plate at once.
                    bool writePipetToAllRegions = (phaseSettings.PipetPhase == ExperimentSettings.enPipetPhase.Common);
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.PipetStart, timeStamp, true, writePipetToAllRegions);
                    break;
                case enExperimentPhase.WashInTime:
                    bool writeWashToAllRegions = (phaseSettings.PipetPhase == ExperimentSettings.enPipetPhase.Common);
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.WashInStart, timeStamp, true, writeWashToAllRegions);
                    break;
                case enExperimentPhase.Test:
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.TestStart, timeStamp, true, false);
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.RecordingStart, timeStamp, true, false);
                    if(phaseSettings.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Full || phaseSettings.TestPhaseAnalysisStart == 0)
                            SignalRecordingAnalysisStart(timeStamp);
                    break;
                case enExperimentPhase.AnalyzePostDose:
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.PostDoseAnalysisStart, timeStamp, true, false);
                    break;
                case enExperimentPhase.ReportSheet:
                    // Ends the experiment without writing an event ID; it goes to all regions
                    // through the default argument.
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.ExperimentStop, timeStamp, false);
                    break;
                case enExperimentPhase.ChangePlateRegion:
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.ChangePlateRegionStart, timeStamp, true, false);
                    break;
                case enExperimentPhase.ChangeDose:
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.ChangeDoseStart, timeStamp, true, true);
                    break;
                case enExperimentPhase.Pause:
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.PauseStart, timeStamp, true, true);
                    break;
                case enExperimentPhase.WaitForLiquidHandler:
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.LiquidHandlerStart, timeStamp, true, true);
                    break;
                case enExperimentPhase.HeadstageBoot:
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.HeadstageBootStart, timeStamp, true, true);
                    break;
                case enExperimentPhase.HeadstagePowerDown:
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.HeadstagePowerDownStart, timeStamp, true, true);
                    break;
                case enExperimentPhase.Warmup:
                    SignalStateChangeStart(EventStreamCreator.enExperimentStateChange.WarmupStart, timeStamp, true, true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(phase));
            }
        }

        /// <summary>
        /// Reverses the start order: analysis stop, then RecordingStop, then the phase stop.
        /// Undefined and ReportSheet raise nothing.
        /// </summary>
        private void SignalStopExperimentPhase(enExperimentPhase phase, long timeStamp, int doseIndex)
        {
            var phaseSettings = settings.GetPhaseTimingForDoseIndex(doseIndex);
            switch (phase)
            {
                case enExperimentPhase.Control:
                    // Stops analysis in full mode, or when the phase ends at or before the window
                    // end. If elapsed time already passed the window, CheckAnalysisStartStop has
                    // stopped it, and the running flag turns any second attempt into a no-op.
                    if(phaseSettings.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Full || 
                        phaseSettings.TestPhaseAnalysisStart + phaseSettings.TestPhaseAnalysisDuration >= currentPhaseElapsedTime)
                        SignalRecordingAnalysisStop(timeStamp);
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.RecordingStop, timeStamp, true, false);
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.ControlStop, timeStamp, true, false);
                    break;
                case enExperimentPhase.Pipet:
                    bool writePipetToAllRegions = (phaseSettings.PipetPhase == ExperimentSettings.enPipetPhase.Common);
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.PipetStop, timeStamp, true, writePipetToAllRegions);
                    break;
                case enExperimentPhase.WashInTime:
                    bool writeWashToAllRegions = (phaseSettings.PipetPhase == ExperimentSettings.enPipetPhase.Common);
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.WashInStop, timeStamp, true, writeWashToAllRegions);
                    break;
                case enExperimentPhase.Test:
                    if (phaseSettings.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Full || 
                        phaseSettings.TestPhaseAnalysisStart + phaseSettings.TestPhaseAnalysisDuration >= currentPhaseElapsedTime)
                        SignalRecordingAnalysisStop(timeStamp);
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.RecordingStop, timeStamp, true, false);
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.TestStop, timeStamp, true, false);
                    break;
                case enExperimentPhase.AnalyzePostDose:
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.PostDoseAnalysisStop, timeStamp, true, false);
                    break;
                case enExperimentPhase.ChangePlateRegion:
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.ChangePlateRegionStop, timeStamp, true, false);
                    break;
                case enExperimentPhase.ChangeDose:
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.ChangeDoseStop, timeStamp, true, true);
                    break;
                case enExperimentPhase.Pause:
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.PauseStop, timeStamp, true, true);
                    break;
                case enExperimentPhase.WaitForLiquidHandler:
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.LiquidHandlerStop, timeStamp, true, true);
                    break;
                case enExperimentPhase.HeadstageBoot:
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.HeadstageBootStop, timeStamp, true, true);
                    break;
                case enExperimentPhase.HeadstagePowerDown:
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.HeadstagePowerDownStop, timeStamp, true, true);
                    break;
                case enExperimentPhase.Warmup:
                    SignalStateChangeStop(EventStreamCreator.enExperimentStateChange.WarmupStop, timeStamp, true, true);
                    break;
                case enExperimentPhase.Undefined:
                case enExperimentPhase.ReportSheet:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(phase));
            }
        }

        /// <summary>
        /// With no subscribers the null-conditional call does nothing, so countdowns are simply
        /// dropped.
        /// </summary>
        private void SignalCountDownUpdate(int seconds)
        {
            EvtCountDownUpdate?.Invoke(this, new CountDownUpdateEventArgs(seconds));
        }

        private void SignalStartDigOut(long duration)
        {
            EvtDownloadDigitalOut?.Invoke(this, new DigOutEventArgs(duration));
        }

        /// <summary>
        /// The event carries the handler registered for this state, or the no-op default, and the
        /// phase current at the moment of the call.
        /// </summary>
        private void SignalStateChangeStart(EventStreamCreator.enExperimentStateChange state, long timeStamp, bool writeEventID = true, bool writeToAllRegions = true)
        {
            EvtStateChange?.Invoke(this,
                new ExperimentStateChangeEventArgs(CurrentExperimentPhase,
                state,
                timeStamp,
                experimentStateChangeHandlers[state],
                ExperimentStateChangeEventArgs.enStateChangeType.Start,
                writeEventID,
                writeToAllRegions));
        }

        /// <summary>
        /// Same as SignalStateChangeStart but marked as Stop; when called during an advance,
        /// CurrentExperimentPhase is still the phase being left.
        /// </summary>
        private void SignalStateChangeStop(EventStreamCreator.enExperimentStateChange state, long timeStamp, bool writeEventID = true, bool writeToAllRegions = true)
        {
            EvtStateChange?.Invoke(this,
                new ExperimentStateChangeEventArgs(CurrentExperimentPhase,
                state,
                timeStamp,
                experimentStateChangeHandlers[state],
                ExperimentStateChangeEventArgs.enStateChangeType.Stop,
                writeEventID,
                writeToAllRegions));
        }
    }
}
