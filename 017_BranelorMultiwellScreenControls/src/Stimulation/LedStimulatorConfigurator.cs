/*
 * Turns LED stimulator settings into per-LED stimulus configurations and sends them to an
 * ILedStimulator. MakeStimulus builds one configuration per stimulator LED: a pulse pattern from
 * either the independent per-LED definition or the shared sequential sequence, then a sync
 * blanking list, then the start offset and duration for the experiment phase. ApplySettings also
 * selects the LEDs in the region's active wells and calls both downloads. UpdateStimulationPattern
 * only re-sends the stimuli, and skips even that when the result equals the stimulator's last
 * configuration. IsStimulatorProgrammed reports whether any selected LED ended up with a non-empty
 * pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelvaVia;
using GalmeNex;
using Branelor.Multiwell.Settings.Stimulator;
using BranelorTools = Branelor.Tools;
using Branelor.Multiwell.Utilities;
using StimulatorSettings = GalmeNex.StimulatorSettings;

namespace Branelor.Multiwell.ScreenControls.Stimulation
{
    public static class LedStimulatorConfigurator
    {
        /// <summary>Creates pattern according to the settings of the ILedStimulator and starts the stimulation.
        /// Returns true if succeeded.</summary>
        public static bool ApplySettings(ILedStimulator stimulator, LedStimulatorSettings settings, PlateRegion region, ExperimentStateHandler.enExperimentPhase phase = ExperimentStateHandler.enExperimentPhase.Undefined)
        {
            // The region-filtered LED selection is built and set first, and the same dictionary is
            // reused for the programmed check at the end.
            Dictionary<int, List<int>> stimulationLeds = GetStimulationLeds(stimulator, region, settings);
            stimulator.SetStimulationLeds(stimulationLeds);

            // An empty result, as for a defined phase whose stimulation is disabled, sets no
            // stimulus. Both downloads still run, and the method returns false.
            Dictionary<int, StimulusConfiguration> stimulus = MakeStimulus(settings, stimulator, phase);
            foreach (KeyValuePair<int, StimulusConfiguration> config in stimulus)
            {
                stimulator.SetStimulus(config.Key, config.Value);
            }
            stimulator.DownloadConfiguration();
            stimulator.DownloadStimuli();

            return IsStimulatorProgrammed(stimulus, stimulationLeds);

        }

        internal static bool IsStimulatorProgrammed(Dictionary<int, StimulusConfiguration> stimulus, Dictionary<int, List<int>> stimulationLeds)
        {
            // True only if some LED has both at least one selected entry and a non-empty pattern.
            // Example: LED 1 selected with a 2-step pattern gives true; if LED 1's list is empty
            // and only the unselected LED 2 has steps, the result is false.
            return (stimulus.Count > 0) && (stimulationLeds.Count > 0) &&
                    stimulationLeds.Values.Any(x => x.Count > 0) &&
                   stimulus
                    .Where(x => stimulationLeds.ContainsKey(x.Key) && stimulationLeds[x.Key].Count > 0)
                    .Any(x => x.Value.Pattern.Count > 0);
        }

        internal static Dictionary<int, List<int>> GetStimulationLeds(ILedStimulator stimulator, PlateRegion region, LedStimulatorSettings settings)
        {
            Dictionary<int, List<int>> stimulationLeds = new Dictionary<int, List<int>>();
            // Only LEDs with an ActiveWells entry get a key. An LED whose active wells all fall
            // outside a valid region still gets a key, with an empty list, which
            // IsStimulatorProgrammed treats as unselected.
            foreach (InfoLed led in stimulator.StimulatorInfo.Leds)
            {
                if (!settings.StimulusDefinition.ActiveWells.ContainsKey(led.ID)) continue;
                var region_wells = new HashSet<int>(settings.StimulusDefinition.ActiveWells[led.ID]);
                // An invalid region means no region restriction, so all active wells of the LED
                // stay selected.
                if (region.IsValid)
                {
                    region_wells.IntersectWith(region.Wells);
                }
                // Wells are mapped through StimulatorInfo.GetLedInWell with this LED's id, so the
                // list holds those results, not well numbers.
                IEnumerable<int> region_leds = region_wells.Select(x => stimulator.StimulatorInfo.GetLedInWell(x, led.ID));
                stimulationLeds[led.ID] = region_leds.ToList();
            }
            return stimulationLeds;
        }

        public static Dictionary<int, StimulusConfiguration> MakeStimulus(LedStimulatorSettings settings, ILedStimulator stimulator, ExperimentStateHandler.enExperimentPhase phase = ExperimentStateHandler.enExperimentPhase.Undefined)
        {
            Dictionary<int, StimulusConfiguration> configs = new Dictionary<int, StimulusConfiguration>();

            // With Undefined the phase check is skipped and a full stimulus is built. For a
            // defined phase that Timing disables, an empty dictionary is returned.
            if (phase != ExperimentStateHandler.enExperimentPhase.Undefined)
            {
                bool isEnabled = BaseStimulatorConfigurator.GetEnabledForPhase(settings.Timing, phase);
                if (!isEnabled) return configs;
            }

            // Every stimulator LED starts with an empty configuration, so LEDs without a stimulus
            // still get an entry and are set as empty.
            foreach (InfoLed led in stimulator.StimulatorInfo.Leds)
            {
                configs.Add(led.ID, new StimulusConfiguration());
            }

            if (settings.UseIndependentStimulus)
            {
                MakeStimulusPatternsIndependent(settings.StimulusDefinitionIndependent, configs);
            }
            else
            {
                MakeStimulusPatternsSequential(settings.StimulusDefinitionSequential, configs);
            }

            // Order matters here. MakeSync reads the finished patterns, and
            // SetStartOffsetAndDuration may append a pause to both Pattern and SyncBlanking, so it
            // must run last.
            MakeSync(settings, stimulator, configs);

            SetStartOffsetAndDuration(settings, phase, configs);

            return configs;
        }

        private static void SetStartOffsetAndDuration(LedStimulatorSettings settings, ExperimentStateHandler.enExperimentPhase phase, Dictionary<int, StimulusConfiguration> configs)
        {
            if (settings.UseIndependentStimulus)
            {
                // Independent mode gives each LED its own offset and duration. These dictionaries
                // are keyed by settings.LedStimulator.Leds but indexed with the stimulator's LED
                // ids, so both LED sets must match or the indexer throws.
                long moduleOffset = BaseStimulatorConfigurator.GetStartOffsetForPhase(settings.Timing, phase);
                var startOffsets = GetLedStartOffsetsForPhase(settings, moduleOffset, phase);

                long maxDuration = BaseStimulatorConfigurator.GetDurationForPhase(settings, phase);
                var durations = GetLedDurationsForPhase(settings, maxDuration, phase);

                foreach (KeyValuePair<int, StimulusConfiguration> config in configs)
                {
                    StimulusConfiguration sc = config.Value;
                    sc.StartOffset = startOffsets[config.Key];
                    sc.Duration = durations[config.Key];
                }

                CorrectNonZeroEndPatternInOnceProtocol(settings, configs, phase);
            }
            else
            {
                // Sequential mode shares one offset and one duration across all LEDs, keeping them
                // aligned.
                foreach (StimulusConfiguration sc in configs.Values)
                {
                    sc.StartOffset = BaseStimulatorConfigurator.GetStartOffsetForPhase(settings.Timing, phase);
                    sc.Duration = BaseStimulatorConfigurator.GetDurationForPhase(settings, phase);
                }
            }
        }

        private static void MakeSync(LedStimulatorSettings settings, ILedStimulator stimulator, Dictionary<int, StimulusConfiguration> configs)
        {
            // One sync channel per color lets each LED's blanking follow its own pattern.
            // Otherwise every LED gets the same per-repeat blanking, built from the sequential
            // sequence.
            if (stimulator.StimulatorInfo.SyncChannels == InfoLedStimulator.enSyncChannels.OnePerColor)
            {
                foreach (StimulusConfiguration sc in configs.Values)
                {
                    sc.SyncBlanking = MakeSyncBlankingPerColor(sc.Pattern);
                }
            }
            else
            {
                foreach (StimulusConfiguration sc in configs.Values)
                {
                    sc.SyncBlanking = MakeSyncBlankingPerRepeat(settings.StimulusDefinitionSequential, stimulator);
                }
            }
        }

        private static void MakeStimulusPatternsIndependent(LedStimulusDefinition stimuli, Dictionary<int, StimulusConfiguration> configs)
        {
            foreach (int channel in stimuli.Stimuli.Keys)
            {
                LedStimulusLedDefinition conf = stimuli.Stimuli[channel];
                // Disabled LEDs and LEDs without active wells keep the empty pattern created by
                // MakeStimulus.
                if (!conf.Enabled || (stimuli.ActiveWells[channel].Count <= 0)) continue;
                BaseStimulatorConfigurator.StimulusPulse stimulus = MakeStimulus(conf);
                if (BaseStimulatorConfigurator.IsSinglePulseStimulus(conf))
                {
                    // A single pulse has its steps appended; any other pulse replaces the pattern
                    // with the burst form from ConvertToBurstStimulus.
                    configs[channel].Pattern.AddRange(stimulus.GetStimulusSteps());
                }
                else
                {
                    configs[channel].Pattern = BaseStimulatorConfigurator.ConvertToBurstStimulus(conf, stimulus);
                }
            }
        }

        private static List<StimulatorSettings.SyncBlankingStep> MakeSyncBlankingPerColor(List<StimulatorSettings.StimulusStep> pattern)
        {
            List<StimulatorSettings.SyncBlankingStep> sbp = new List<StimulatorSettings.SyncBlankingStep>();

            foreach (StimulatorSettings.StimulusStep step in pattern)
            {
                // Any non-zero DAC value counts as sync on, and consecutive steps with the same
                // sync state are merged. Example: steps (DAC 100, 5), (DAC 40, 3), (0, 10) become
                // sync on for 8 and sync off for 10.
                bool isSync = step.DACValue != 0;
                if ((sbp.Count > 0) && (sbp.Last().Sync == isSync))
                {
                    sbp[sbp.Count - 1].Duration += step.Duration;
                }
                else
                {
                    StimulatorSettings.SyncBlankingStep sb = new StimulatorSettings.SyncBlankingStep(isSync, false, step.Duration);
                    sbp.Add(sb);
                }
            }

            return sbp;
        }

        private static BaseStimulatorConfigurator.StimulusPulse MakeStimulus(ISingleLedPulse stimulus)
        {
            BaseStimulatorConfigurator.StimulusPulse retVal = new BaseStimulatorConfigurator.StimulusPulse();

            // A stimulus step is added when either the duration or the amplitude is non-zero; a
            // zero pause adds no interval step.
            if ((stimulus.Duration > 0) || (stimulus.Amplitude != 0))
            {
                retVal.Stimulus.Add(new StimulatorSettings.StimulusStep((int)stimulus.Amplitude, stimulus.Duration));
            }
            if (stimulus.Pause > 0)
            {
                retVal.Interval.Add(new StimulatorSettings.StimulusStep(0, stimulus.Pause));
            }

            return retVal;
        }

        public static Dictionary<int, long> GetLedDurationsForPhase(LedStimulatorSettings settings, long maxDuration, ExperimentStateHandler.enExperimentPhase phase)
        {
            Dictionary<int, long> ledDurations = new Dictionary<int, long>();
            foreach (InfoLed led in settings.LedStimulator.Leds)
            {
                // -1 is the default for each LED. It is returned unchanged when the phase has no
                // timing entry, is disabled or runs Continuous.
                ledDurations.Add(led.ID, -1);
            }

            StimulatorTiming.enStimulatorExperimentPhase stimulatorPhase = BaseStimulatorConfigurator.GetStimulatorPhaseForExperimentPhase(phase);

            if (!settings.Timing.PhaseTiming.ContainsKey(stimulatorPhase) ||
                !settings.Timing.PhaseTiming[stimulatorPhase].Enabled)
            {
                return ledDurations;
            }

            switch (settings.Timing.PhaseTiming[stimulatorPhase].Timing)
            {
                case StimulatorTiming.enStimulatorTiming.Continuous:
                {
                    return ledDurations;
                }
                case StimulatorTiming.enStimulatorTiming.Timer:
                {
                    foreach (InfoLed led in settings.LedStimulator.Leds)
                    {
                        // With Timer timing, each LED runs for the phase duration minus its own
                        // start offset, floored at 0. Example: maxDuration 10000 and
                        // StartOffsetDuration 2500 give 7500, and an offset of 12000 gives 0.
                        ledDurations[led.ID] = Math.Max(0, 
                            maxDuration - settings.StimulusDefinitionIndependent.Stimuli[led.ID].StartOffsetDuration);
                    }
                    return ledDurations;
                }
                case StimulatorTiming.enStimulatorTiming.Once:
                {
                    if (settings.UseIndependentStimulus)
                    {
                        foreach (InfoLed led in settings.LedStimulator.Leds)
                        {
                            // With Once timing and independent stimulus, each LED gets one pass
                            // until the first repeat, minus its start offset; maxDuration is not
                            // applied here.
                            ledDurations[led.ID] = 
                                settings.StimulusDefinitionIndependent.Stimuli[led.ID].GetTotalDurationUntilFirstRepeat() - 
                                settings.StimulusDefinitionIndependent.Stimuli[led.ID].StartOffsetDuration;
                        }
                        return ledDurations;
                    }
                    else
                    {
                        foreach (InfoLed led in settings.LedStimulator.Leds)
                        {
                            // With Once timing and the sequential sequence, every LED gets the
                            // shorter of the phase duration and the pattern duration.
                            ledDurations[led.ID] = Math.Min(maxDuration, settings.GetPatternDuration());
                        }
                        return ledDurations;
                    }
                }
                default:
                    // Any timing value other than the three handled above throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static Dictionary<int, long> GetLedStartOffsetsForPhase(LedStimulatorSettings settings, long phaseOffset, ExperimentStateHandler.enExperimentPhase phase)
        {
            Dictionary<int, long> ledStartOffsets = new Dictionary<int, long>();
            foreach (InfoLed led in settings.LedStimulator.Leds)
            {
                // Independent mode starts from each LED's own StartOffsetDuration. Sequential mode
                // gives every LED the smaller of phaseOffset and the phase's configured start
                // offset, and returns right after.
                ledStartOffsets.Add(led.ID, settings.UseIndependentStimulus ?
                     settings.StimulusDefinitionIndependent.Stimuli[led.ID].StartOffsetDuration :
                     Math.Min(phaseOffset, BaseStimulatorConfigurator.GetStartOffsetForPhase(settings.Timing, phase)));
            }

            if (!settings.UseIndependentStimulus) return ledStartOffsets;

            StimulatorTiming.enStimulatorExperimentPhase stimulatorPhase = BaseStimulatorConfigurator.GetStimulatorPhaseForExperimentPhase(phase);

            if (!settings.Timing.PhaseTiming.ContainsKey(stimulatorPhase) ||
                !settings.Timing.PhaseTiming[stimulatorPhase].Enabled)
            {
                return ledStartOffsets;
            }

            switch (settings.Timing.PhaseTiming[stimulatorPhase].Timing)
            {
                case StimulatorTiming.enStimulatorTiming.Continuous:
                    {
                        return ledStartOffsets;
                    }
                case StimulatorTiming.enStimulatorTiming.Timer:
                case StimulatorTiming.enStimulatorTiming.Once:
                    {
                        // Timer and Once shift each LED's own offset by the phase offset. Example:
                        // an LED offset of 500 with phaseOffset 2000 gives 2500, while Continuous
                        // keeps 500.
                        foreach (InfoLed led in settings.LedStimulator.Leds)
                        {
                            ledStartOffsets[led.ID] += phaseOffset;
                        }
                        return ledStartOffsets;
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static bool UpdateStimulationPattern(ILedStimulator stimulator, LedStimulatorSettings settings, PlateRegion region, ExperimentStateHandler.enExperimentPhase phase = ExperimentStateHandler.enExperimentPhase.Undefined)
        {
            Dictionary<int, StimulusConfiguration> pattern = MakeStimulus(settings, stimulator, phase);
            // When the built configuration equals the stimulator's last one, nothing is sent and
            // only the programmed check runs; an empty dictionary counts as identical.
            if (IsIdenticalToLastConfig(stimulator, pattern))
            {
                return IsStimulatorProgrammed(pattern, GetStimulationLeds(stimulator, region, settings));
            }

            foreach (KeyValuePair<int, StimulusConfiguration> config in pattern)
            {
                stimulator.SetStimulus(config.Key, config.Value);
            }

            // Unlike ApplySettings, this path neither sets the LED selection nor calls
            // DownloadConfiguration. The LED selection is rebuilt only for the returned check.
            stimulator.DownloadStimuli();
            return IsStimulatorProgrammed(pattern, GetStimulationLeds(stimulator, region, settings));
        }

        private static bool IsIdenticalToLastConfig(ILedStimulator stimulator, Dictionary<int, StimulusConfiguration> stimulus)
        {
            // Starts true and is cleared by any key that is missing from the last configuration,
            // by a missing last configuration, or by a failed Equals comparison. An empty stimulus
            // therefore yields true.
            bool retval = true;
            foreach (int key in stimulus.Keys)
            {
                if ((stimulator.LastStimulusConfiguration != null) && stimulator.LastStimulusConfiguration.ContainsKey(key))
                {
                    retval &= stimulus[key].Equals(stimulator.LastStimulusConfiguration[key]);
                }
                else
                {
                    retval = false;
                }
            }
            return retval;
        }

        public static bool UpdateStimulationPattern(ILedStimulator stimulator, LedStimulatorSettings settings, Dictionary<int, long> startOffsets, Dictionary<int, long> durations, PlateRegion region, ExperimentStateHandler.enExperimentPhase phase = ExperimentStateHandler.enExperimentPhase.Undefined)
        {
            Dictionary<int, StimulusConfiguration> pattern = MakeStimulus(settings, stimulator, phase);

            // Explicit per-LED offsets and durations replace those set by MakeStimulus. Each key
            // in durations must also be in startOffsets and in the built pattern, or the indexer
            // throws.
            foreach (KeyValuePair<int, long> d in durations)
            {
                pattern[d.Key].Duration = d.Value;
                pattern[d.Key].StartOffset = startOffsets[d.Key];
            }

            if (IsIdenticalToLastConfig(stimulator, pattern))
            {
                return IsStimulatorProgrammed(pattern, GetStimulationLeds(stimulator, region, settings));
            }

            foreach (KeyValuePair<int, StimulusConfiguration> config in pattern)
            {
                stimulator.SetStimulus(config.Key, config.Value);
            }

            stimulator.DownloadStimuli();
            return IsStimulatorProgrammed(pattern, GetStimulationLeds(stimulator, region, settings));
        }

        /// <summary>
        ///     If end of a pattern finishes with pause (sync off)
        ///     after the start offset, then the module timing plus start
        ///     offset should be enough to cover all the stimulus patterns
        /// </summary>
        private static void CorrectNonZeroEndPatternInOnceProtocol(LedStimulatorSettings settings,
            Dictionary<int, StimulusConfiguration> configs, ExperimentStateHandler.enExperimentPhase phase)
        {
            StimulatorTiming.enStimulatorExperimentPhase stimPhase = BaseStimulatorConfigurator.GetStimulatorPhaseForExperimentPhase(phase);

            // Applies only when the phase has a timing entry set to Once.
            if (!settings.Timing.PhaseTiming.ContainsKey(stimPhase) ||
                (settings.Timing.PhaseTiming[stimPhase].Timing != StimulatorTiming.enStimulatorTiming.Once)) return;

            // The LED ending last sets the reference. That LED, LEDs with an empty pattern, and
            // patterns already ending at DAC 0 are left alone.
            long maxEndTime = configs.Values.Max(x => x.StartOffset + x.Duration);
            foreach (StimulusConfiguration config in configs.Values)
            {
                if ((config.StartOffset + config.Duration == maxEndTime) || (config.Pattern.Count == 0) || (config.Pattern.Last().DACValue == 0)) continue;
                // Every other LED gets a 1 ms zero-level step appended to both Pattern and
                // SyncBlanking, and its Duration extended by the same amount, so its pattern ends
                // on a pause. Example: an LED ending at 3000 on a non-zero step, while another
                // ends at 5000, gets a trailing 1 ms pause.
                long correctionPause = BranelorTools.Convert.Time("1 ms");
                config.Duration += correctionPause;
                config.Pattern.Add(new StimulatorSettings.StimulusStep(0, correctionPause));
                config.SyncBlanking.Add(new StimulatorSettings.SyncBlankingStep(false, false, correctionPause));
            }
        }

        private static void MakeStimulusPatternsSequential(LedStimulusLedSequence sequence, Dictionary<int, StimulusConfiguration> configs)
        {
            foreach (LedStimulusLedSequenceElement pulse in sequence)
            {
                foreach (int channel in configs.Keys)
                {
                    // Disabled sequence elements take no time on any channel.
                    if (pulse.Enabled)
                    {
                        if (pulse.Led == channel)
                        {
                            BaseStimulatorConfigurator.StimulusPulse stimulus = MakeStimulus(pulse);
                            configs[channel].Pattern.AddRange(stimulus.GetStimulusSteps());
                        }
                        else
                        {
                            // Other channels wait for the element's duration plus pause at DAC 0,
                            // keeping all channels on one timeline; the wait is merged into a
                            // trailing zero step if one exists. Example: an element on LED 0 with
                            // duration 5 and pause 10 gives LED 1 a zero step of 15.
                            long duration = pulse.Duration + pulse.Pause;
                            if ((configs[channel].Pattern.Count > 0) && (configs[channel].Pattern.Last().DACValue == 0))
                            {
                                configs[channel].Pattern[configs[channel].Pattern.Count - 1].Duration += duration;
                            }
                            else if (duration > 0)
                            {
                                StimulatorSettings.StimulusStep p = new StimulatorSettings.StimulusStep(0, duration);
                                configs[channel].Pattern.Add(p);
                            }
                        }
                    }
                }
            }

            // For a single pulse, the inter-repeat interval is appended once. Otherwise each
            // channel's full pattern becomes the stimulus part of a burst, with the interval
            // between repeats.
            if (BaseStimulatorConfigurator.IsSinglePulseStimulus(sequence))
            {
                foreach (StimulusConfiguration config in configs.Values)
                {
                    if (sequence.InterRepeatIntervalDuration > 0)
                    {
                        config.Pattern.Add(new StimulatorSettings.StimulusStep(0, sequence.InterRepeatIntervalDuration));
                    }
                }
            }
            else
            {
                foreach (int channel in configs.Keys)
                {
                    BaseStimulatorConfigurator.StimulusPulse interval = new BaseStimulatorConfigurator.StimulusPulse();
                    interval.Stimulus.AddRange(configs[channel].Pattern);
                    if (sequence.InterRepeatIntervalDuration > 0)
                    {
                        interval.Interval.Add(new StimulatorSettings.StimulusStep(0, sequence.InterRepeatIntervalDuration));
                    }
                    configs[channel].Pattern = BaseStimulatorConfigurator.ConvertToBurstStimulus(sequence, interval);
                }
            }
        }

        private static List<StimulatorSettings.SyncBlankingStep> MakeSyncBlankingPerRepeat(LedStimulusLedSequence settings, ILedStimulator stimulator)
        {
            BaseStimulatorConfigurator.SyncBlankingPulse stimulus = new BaseStimulatorConfigurator.SyncBlankingPulse();
            long repeatDuration = settings.GetTotalDurationUntilFirstRepeat();
            // Sync is on for two time-resolution ticks at the start of each repeat and off for the
            // rest of the repeat before the interval. Example: resolution 20, repeat 1000 and
            // interval 200 give 40 on, 760 off, then 200 off for the interval.
            long margin = stimulator.StimulatorInfo.TimeResolution * 2;
            
            stimulus.StimulusSyncBlanking.Add(new StimulatorSettings.SyncBlankingStep(true, false, margin));
            stimulus.StimulusSyncBlanking.Add(new StimulatorSettings.SyncBlankingStep(false, false,
                repeatDuration - (settings.InterRepeatIntervalDuration + margin)));

            if (settings.InterRepeatIntervalDuration > 0)
            {
                stimulus.Interval.Add(new StimulatorSettings.SyncBlankingStep(false, false,
                    settings.InterRepeatIntervalDuration));
            }

            // Uses the same single or burst choice as the sequential patterns, so blanking repeats
            // in step with the stimulus.
            return BaseStimulatorConfigurator.IsSinglePulseStimulus(settings) ? stimulus.GetStimulusSteps() :
                BaseStimulatorConfigurator.ConvertToBurstStimulus(settings, stimulus);
        }
    }
}
