/*
 * Static helpers that map experiment phases onto stimulator phases, read per-phase timing, and
 * expand one pulse into a burst of stimulus or sync-blanking steps. Each phase-based getter first
 * maps an ExperimentStateHandler phase through GetStimulatorPhaseForExperimentPhase, then reads
 * the timing's PhaseTiming dictionary. When the phase is missing or not applicable, it returns a
 * neutral value: 0, -1 or false. Both ConvertToBurstStimulus overloads repeat the pulse body
 * BurstPulseCount times, place the interval only between pulses, and then append a trailing
 * inter-burst gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Settings.Stimulator;
using GalmeNex;
using StimulatorSettings = GalmeNex.StimulatorSettings;

namespace Branelor.Multiwell.ScreenControls.Stimulation
{
    internal static class BaseStimulatorConfigurator
    {
        /// <summary>
        /// One pulse split into its active part and the gap after it, so burst expansion can place
        /// the gap only between pulses.
        /// </summary>
        public class StimulusPulse
        {
            public List<StimulatorSettings.StimulusStep> Stimulus { get; }

            public List<StimulatorSettings.StimulusStep> Interval { get; }

            public StimulusPulse()
            {
                Stimulus = new List<StimulatorSettings.StimulusStep>();
                Interval = new List<StimulatorSettings.StimulusStep>();
            }

            public List<StimulatorSettings.StimulusStep> GetStimulusSteps()
            {
                // Stimulus steps first, then interval steps, returned as a new list; the stored
                // lists are left as they are.
                return Stimulus.Concat(Interval).ToList();
            }
        }

        /// <summary>
        /// Sync-blanking counterpart of StimulusPulse; ExtensionDuration is subtracted from the
        /// inter-burst gap when the burst is built.
        /// </summary>
        public class SyncBlankingPulse
        {
            public long ExtensionDuration { get; set; }

            public List<StimulatorSettings.SyncBlankingStep> StimulusSyncBlanking { get; }

            public List<StimulatorSettings.SyncBlankingStep> Interval { get; }

            public SyncBlankingPulse()
            {
                StimulusSyncBlanking = new List<StimulatorSettings.SyncBlankingStep>();
                Interval = new List<StimulatorSettings.SyncBlankingStep>();
            }

            public List<StimulatorSettings.SyncBlankingStep> GetStimulusSteps()
            {
                return StimulusSyncBlanking.Concat(Interval).ToList();
            }
        }

        /// <summary>
        /// Collapses the many experiment phases onto the few phases the stimulator timing knows.
        /// Phases without stimulation, such as boot, warmup or analysis, map to Undefined; Control
        /// shares Test, and WaitForLiquidHandler shares Pipet. An enum value not listed throws
        /// ArgumentOutOfRangeException, so a new experiment phase needs a case here.
        /// </summary>
        public static StimulatorTiming.enStimulatorExperimentPhase GetStimulatorPhaseForExperimentPhase(ExperimentStateHandler.enExperimentPhase phase)
        {
            switch (phase)
            {
                case ExperimentStateHandler.enExperimentPhase.Undefined:
                case ExperimentStateHandler.enExperimentPhase.TestPause:
                case ExperimentStateHandler.enExperimentPhase.AnalyzePostDose:
                case ExperimentStateHandler.enExperimentPhase.AnalyzePostExperiment:
                case ExperimentStateHandler.enExperimentPhase.ReportSheet:
                case ExperimentStateHandler.enExperimentPhase.ChangePlateRegion:
                case ExperimentStateHandler.enExperimentPhase.ChangeDose:
                case ExperimentStateHandler.enExperimentPhase.HeadstageBoot:
                case ExperimentStateHandler.enExperimentPhase.HeadstagePowerDown:
                case ExperimentStateHandler.enExperimentPhase.Warmup:
                    return StimulatorTiming.enStimulatorExperimentPhase.Undefined;
                case ExperimentStateHandler.enExperimentPhase.Control:
                case ExperimentStateHandler.enExperimentPhase.Test:
                    return StimulatorTiming.enStimulatorExperimentPhase.Test;
                case ExperimentStateHandler.enExperimentPhase.Pipet:
                case ExperimentStateHandler.enExperimentPhase.WaitForLiquidHandler:
                    return StimulatorTiming.enStimulatorExperimentPhase.Pipet;
                case ExperimentStateHandler.enExperimentPhase.WashInTime:
                    return StimulatorTiming.enStimulatorExperimentPhase.WashIn;
                case ExperimentStateHandler.enExperimentPhase.Pause:
                    return StimulatorTiming.enStimulatorExperimentPhase.Pause;
                default:
                    throw new ArgumentOutOfRangeException(nameof(phase), phase, null);
            }
        }

        /// <summary>
        /// Delay from phase start until stimulation begins, or 0 when the phase has no timing
        /// entry.
        /// </summary>
        public static long GetStartOffsetForPhase(StimulatorTiming timing, ExperimentStateHandler.enExperimentPhase phase)
        {
            StimulatorTiming.enStimulatorExperimentPhase stimulatorPhase = GetStimulatorPhaseForExperimentPhase(phase);

            if (!timing.PhaseTiming.ContainsKey(stimulatorPhase))
            {
                return 0L;
            }

            return GetStartOffsetForStimulatorExperimentPhase(timing, stimulatorPhase);
        }

        /// <summary>
        /// Only Timer and Once timings carry a start offset; a disabled phase or any other mode,
        /// such as Continuous, starts at 0.
        /// </summary>
        private static long GetStartOffsetForStimulatorExperimentPhase(StimulatorTiming timing, StimulatorTiming.enStimulatorExperimentPhase phase)
        {
            if (!timing.PhaseTiming.ContainsKey(phase)) return 0L;
            if (!timing.PhaseTiming[phase].Enabled) return 0L;
            if (timing.PhaseTiming[phase].Timing == StimulatorTiming.enStimulatorTiming.Timer ||
                timing.PhaseTiming[phase].Timing == StimulatorTiming.enStimulatorTiming.Once)
                return timing.PhaseTiming[phase].StartOffset;
            return 0L;
        }

        /// <summary>
        /// -1 means no bounded duration; BaseStimulatorHandler relies on this sentinel to upload
        /// the full phase pattern instead of a shortened window.
        /// </summary>
        public static long GetDurationForPhase(IStimulatorSettings settings, ExperimentStateHandler.enExperimentPhase phase)
        {
            StimulatorTiming.enStimulatorExperimentPhase stimulatorPhase = GetStimulatorPhaseForExperimentPhase(phase);

            if (!settings.Timing.PhaseTiming.ContainsKey(stimulatorPhase))
            {
                return -1L;
            }

            return GetDurationForStimulatorExperimentPhase(settings, stimulatorPhase);
        }

        /// <summary>
        /// Timer uses the configured phase duration, and Once uses the length of one pattern from
        /// the settings; disabled phases and other modes return -1.
        /// </summary>
        private static long GetDurationForStimulatorExperimentPhase(IStimulatorSettings settings, StimulatorTiming.enStimulatorExperimentPhase phase)
        {
            if (!settings.Timing.PhaseTiming.ContainsKey(phase)) return -1L;
            if (settings.Timing.PhaseTiming[phase].Enabled &&
                settings.Timing.PhaseTiming[phase].Timing == StimulatorTiming.enStimulatorTiming.Timer)
                return settings.Timing.PhaseTiming[phase].Duration;
            if (settings.Timing.PhaseTiming[phase].Enabled &&
                settings.Timing.PhaseTiming[phase].Timing == StimulatorTiming.enStimulatorTiming.Once)
                return settings.GetPatternDuration();
            return -1L;
        }

        /// <summary>
        /// Undefined is rejected up front, so a stimulator entry for Undefined, like the one the
        /// standalone LED view adds, never makes an experiment phase count as enabled.
        /// </summary>
        public static bool GetEnabledForPhase(StimulatorTiming timing, ExperimentStateHandler.enExperimentPhase phase)
        {
            StimulatorTiming.enStimulatorExperimentPhase stimulatorPhase = GetStimulatorPhaseForExperimentPhase(phase);

            if (stimulatorPhase == StimulatorTiming.enStimulatorExperimentPhase.Undefined)
            {
                return false;
            }

            return GetEnabledForStimulatorExperimentPhase(timing, stimulatorPhase);
        }

        private static bool GetEnabledForStimulatorExperimentPhase(StimulatorTiming timing, StimulatorTiming.enStimulatorExperimentPhase phase)
        {
            if (!timing.PhaseTiming.ContainsKey(phase)) return false;
            return timing.PhaseTiming[phase].Enabled;
        }

        public static List<StimulatorSettings.StimulusStep> ConvertToBurstStimulus(IBurstStimulusDefinition stimulus, StimulusPulse stimulusPulse)
        {
            var steps = new List<StimulatorSettings.StimulusStep>();
            // With BurstPulseCount 3, pulse steps S and interval steps I, the loop yields S I S I
            // S, with no interval after the last pulse. A positive InterBurstIntervalDuration then
            // appends one StimulusStep built from 0 and that duration; a count of 0 leaves only
            // that step.
            for (var i = 0; i < stimulus.BurstPulseCount; i++)
            {
                if (i == 0)
                    steps.AddRange(stimulusPulse.Stimulus);

                if (i > 0)
                    steps.AddRange(stimulusPulse.Stimulus);

                if (i < stimulus.BurstPulseCount - 1)
                    steps.AddRange(stimulusPulse.Interval);
            }
            if (stimulus.InterBurstIntervalDuration > 0)
            {
                steps.Add(new StimulatorSettings.StimulusStep(0, stimulus.InterBurstIntervalDuration));
            }

            return steps;
        }

        public static List<StimulatorSettings.SyncBlankingStep> ConvertToBurstStimulus(IBurstStimulusDefinition stimulus, SyncBlankingPulse syncBlankingPulse)
        {
            var steps = new List<StimulatorSettings.SyncBlankingStep>();

            for (var i = 0; i < stimulus.BurstPulseCount; i++)
            {
                if (i == 0)
                    steps.AddRange(syncBlankingPulse.StimulusSyncBlanking);

                if (i > 0)
                    steps.AddRange(syncBlankingPulse.StimulusSyncBlanking);

                if (i < stimulus.BurstPulseCount - 1)
                    steps.AddRange(syncBlankingPulse.Interval);
            }

            // The gap is shortened by ExtensionDuration. For example, 1000 inter-burst and 200
            // extension give one 800-long step with both flags false; if the extension covers the
            // whole gap, no step is added.
            if (stimulus.InterBurstIntervalDuration > syncBlankingPulse.ExtensionDuration)
            {
                steps.Add(new StimulatorSettings.SyncBlankingStep(false, false, stimulus.InterBurstIntervalDuration - syncBlankingPulse.ExtensionDuration));
            }

            return steps;
        }

        /// <summary>
        /// True when bursts are off, or on with exactly one pulse; an enabled burst of zero pulses
        /// is not single-pulse.
        /// </summary>
        public static bool IsSinglePulseStimulus(IBurstStimulusDefinition stimulus)
        {
            return !stimulus.BurstStimulationOn || (stimulus.BurstStimulationOn && stimulus.BurstPulseCount == 1);
        }
    }
}
