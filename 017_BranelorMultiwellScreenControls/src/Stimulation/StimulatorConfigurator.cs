/*
 * Programs a stimulator from the stimulator settings and a plate region, and checks and repairs a
 * stimulus imported from a file before it is used. ApplySettings and both UpdateStimulationPattern
 * overloads share one path: ProcessVoltageMode or ProcessCurrentMode turns the region's electrodes
 * into four slot and polarity lists, setting the mode and DAC amplification factors on the
 * stimulator as a side effect. MakeStimulus then builds the stimulus steps, which are set on the
 * device and downloaded, and IsStimulatorProgrammed reports whether anything will actually
 * stimulate. For imports, PerformPostImportChecks runs the internal Check methods in a fixed
 * order. Several of them modify the ImportResult in place, and the result becomes an
 * ImportedStimulusDefinition that MakeImportedStimulus later converts.
 */
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using VelvaVia;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using static Branelor.Multiwell.Settings.ExperimentSettings;
using static Branelor.Multiwell.Settings.Stimulator.StimulatorSettings;
using StimulatorSettings = Branelor.Multiwell.Settings.Stimulator.StimulatorSettings;
using StimulusStep = GalmeNex.StimulatorSettings.StimulusStep;
using SyncBlankingStep = GalmeNex.StimulatorSettings.SyncBlankingStep;

namespace Branelor.Multiwell.ScreenControls.Stimulation { 
	public static class StimulatorConfigurator {

        #region VARIABLES
        /// <summary>
        /// Electrode IDs sorted by stimulus slot and polarity. Indexes in the lower half of the
        /// stimulator's electrodes go to slot 0 and the upper half to slot 1. The lists start
        /// empty, so IsStimulatorProgrammed can count entries even when the region selects nothing.
        /// </summary>
        private class StimulationElectrodeConfiguration {
            public List<int> Stimulus0RegularChIDs { get; }
            public List<int> Stimulus0InvertedChIDs{ get; }
            public List<int> Stimulus1RegularChIDs{ get; }
            public List<int> Stimulus1InvertedChIDs{ get; }

            public StimulationElectrodeConfiguration() {
                Stimulus0RegularChIDs = new List<int>();
                Stimulus0InvertedChIDs = new List<int>();
                Stimulus1RegularChIDs = new List<int>();
                Stimulus1InvertedChIDs = new List<int>();
            }
        }

        #endregion

        #region PUBLIC Methods

        /// <summary>
        /// Full programming path. The electrode lists, the stimulus, the blanking flag and the
        /// dedicated-electrode flag are all set before the three downloads. The mode and DAC
        /// factors written inside ProcessVoltageMode or ProcessCurrentMode therefore go out with
        /// them. Returns true only when the stimulus has steps and at least one electrode was
        /// selected. In current mode, an inverted pattern reaching a device electrode throws
        /// ArgumentException before anything is downloaded.
        /// </summary>
        public static bool ApplySettings(IStimulator stimulator, StimulatorSettings settings, PlateRegion region, ExperimentStateHandler.enExperimentPhase phase = ExperimentStateHandler.enExperimentPhase.Undefined) {
            StimulationElectrodeConfiguration config = settings.StimulationMode == enStimulationMode.Voltage ? ProcessVoltageMode(stimulator, settings, region) : ProcessCurrentMode(stimulator, settings, region);

            stimulator.SetStimulationElectrodes(config.Stimulus0RegularChIDs, config.Stimulus0InvertedChIDs, config.Stimulus1RegularChIDs, config.Stimulus1InvertedChIDs);
            StimulusConfiguration stimulus = MakeStimulus(settings, phase);
            // Slot 0 is programmed for every device type.
            stimulator.SetStimulus(0, stimulus);
            // Sysavik and unknown device types program only stimulus slot 0. MultiwellMEA receives
            // the same stimulus on slot 1 as well.
            switch (stimulator.DeviceType) {
                case VelvaVia.VelvaVia.enDeviceType.MultiwellMEA:
                    stimulator.SetStimulus(1, stimulus);
                    break;
                case VelvaVia.VelvaVia.enDeviceType.MultiwellSysavik:
                default:
                    break;
            }
            // These flags are written into stimulator.Settings before DownloadConfiguration, so
            // they are part of the configuration sent to the device.
            stimulator.Settings.BlankingEnabled = settings.Blanking;
            stimulator.Settings.DedicatedStimulationEnabled = settings.DedicatedElectrodes;
            stimulator.DownloadConfiguration();
            stimulator.DownloadDACAmplificationFactors();
            stimulator.DownloadStimuli();
            return IsStimulatorProgrammed(config, stimulus);
        }

        /// <summary>
        /// Lighter update that skips SetStimulationElectrodes and DownloadConfiguration, so
        /// electrode selection and flags on the device stay as last configured. The electrode lists
        /// are still computed, because the return value depends on them and because
        /// ProcessVoltageMode or ProcessCurrentMode refreshes the DAC factors that are downloaded
        /// below.
        /// </summary>
        public static bool UpdateStimulationPattern(IStimulator stimulator, StimulatorSettings settings, PlateRegion region, ExperimentStateHandler.enExperimentPhase phase = ExperimentStateHandler.enExperimentPhase.Undefined) {
            StimulationElectrodeConfiguration config;
            if (settings.StimulationMode == enStimulationMode.Voltage) {
                config = ProcessVoltageMode(stimulator, settings, region);
            } else {
                config = ProcessCurrentMode(stimulator, settings, region);
            }
            
            StimulusConfiguration stimulus = MakeStimulus(settings, phase);
            // When the new stimulus compares equal to the last one, nothing is set or downloaded.
            // Only the programmed state is reported.
            if (stimulus.Equals(stimulator.LastStimulusConfiguration)) {
                return IsStimulatorProgrammed(config, stimulus);
            }

            stimulator.SetStimulus(0, stimulus);
            switch (stimulator.DeviceType) {
                case VelvaVia.VelvaVia.enDeviceType.MultiwellMEA:
                    stimulator.SetStimulus(1, stimulus);
                    break;
                case VelvaVia.VelvaVia.enDeviceType.MultiwellSysavik:
                default:
                    break;
            }
            // Sends the amplification factors set during ProcessVoltageMode or ProcessCurrentMode,
            // followed by the new stimulus.
            stimulator.DownloadDACAmplificationFactors();
            stimulator.DownloadStimuli();
            return IsStimulatorProgrammed(config, stimulus);
        }

        /// <summary>
        /// Same as the overload above, except that the caller's start offset and duration replace
        /// the phase-derived values.
        /// </summary>
        public static bool UpdateStimulationPattern(IStimulator stimulator, StimulatorSettings settings, PlateRegion region, long startOffset, long duration, ExperimentStateHandler.enExperimentPhase phase = ExperimentStateHandler.enExperimentPhase.Undefined) {
            StimulationElectrodeConfiguration config;
            if (settings.StimulationMode == enStimulationMode.Voltage) {
                config = ProcessVoltageMode(stimulator, settings, region);
            } else {
                config = ProcessCurrentMode(stimulator, settings, region);
            }

            StimulusConfiguration stimulus = MakeStimulus(settings, phase);
            // The overrides are applied before the equality check. A change in only the offset or
            // the duration therefore still forces a new download.
            stimulus.Duration = duration;
            stimulus.StartOffset = startOffset;
            
            if (stimulus.Equals(stimulator.LastStimulusConfiguration)) {
                return IsStimulatorProgrammed(config, stimulus);
            }

            stimulator.SetStimulus(0, stimulus);
            switch (stimulator.DeviceType) {
                case VelvaVia.VelvaVia.enDeviceType.MultiwellMEA:
                    stimulator.SetStimulus(1, stimulus);
                    break;
                case VelvaVia.VelvaVia.enDeviceType.MultiwellSysavik:
                default:
                    break;
            }
            stimulator.DownloadDACAmplificationFactors();
            stimulator.DownloadStimuli();
            return IsStimulatorProgrammed(config, stimulus);
        }


        /// <summary>
        /// Produces one of three results. If the phase is given and disabled in the timing
        /// settings, it returns an empty configuration. If a valid imported definition is selected,
        /// it converts that definition. Otherwise it builds the pattern and the sync/blanking steps
        /// from the defined stimulus. With phase Undefined, the enabled check is skipped.
        /// </summary>
        public static StimulusConfiguration MakeStimulus(StimulatorSettings settings, ExperimentStateHandler.enExperimentPhase phase = ExperimentStateHandler.enExperimentPhase.Undefined) {

            if (phase != ExperimentStateHandler.enExperimentPhase.Undefined 
                && !BaseStimulatorConfigurator.GetEnabledForPhase(settings.Timing, phase)) {
                return new StimulusConfiguration();
            }
            // If FromImportedFile is set but the imported definition is not valid, the defined
            // pattern is used instead.
            if (settings.FromImportedFile && settings.ImportedStimulusDefinition.IsValid) {
                return MakeImportedStimulus(settings, phase);
            }

            // The pattern and sync/blanking are built from the same StimulusDefinition, so their
            // single-pulse or burst expansion follows the same IsSinglePulseStimulus decision.
            StimulusDefinition stim = settings.StimulusPattern;
            return new StimulusConfiguration() {
                Pattern = MakeStimulusPattern(stim, settings),
                SyncBlanking = MakeSyncBlanking(stim),
                StartOffset = BaseStimulatorConfigurator.GetStartOffsetForPhase(settings.Timing, phase),
                Duration = BaseStimulatorConfigurator.GetDurationForPhase(settings, phase)
            };
        }

        /// <summary>
        /// Builds the sync/blanking steps for one pulse. They are returned as is for a single
        /// pulse, or expanded to a burst by BaseStimulatorConfigurator.
        /// </summary>
        private static List<SyncBlankingStep> MakeSyncBlanking(StimulusDefinition stimulus) {
            BaseStimulatorConfigurator.SyncBlankingPulse pulse = MakeSyncBlankingPulse(stimulus);

            if (BaseStimulatorConfigurator.IsSinglePulseStimulus(stimulus)) {

                return pulse.GetStimulusSteps();
            }
            return BaseStimulatorConfigurator.ConvertToBurstStimulus(stimulus, pulse);
        }


        /// <summary>
        /// The first step spans both stimulus phases, with its first flag following SyncOutOn and
        /// its second set. An optional extension keeps the first flag on into the inter-pulse
        /// interval, capped at the interval length, and the rest of the interval follows. Example:
        /// phases 100 and 100, interval 1000, extension 300 gives (SyncOutOn, true, 200), (true,
        /// false, 300), then interval (false, false, 700), with ExtensionDuration 300. An extension
        /// of 2000 is cut to 1000 and leaves no interval step.
        /// </summary>
        private static BaseStimulatorConfigurator.SyncBlankingPulse MakeSyncBlankingPulse(StimulusDefinition stimulus) {
            long stimulusDuration = (stimulus.StimulusPhase1Duration + stimulus.StimulusPhase2Duration);
            BaseStimulatorConfigurator.SyncBlankingPulse pulse = new BaseStimulatorConfigurator.SyncBlankingPulse();
            pulse.StimulusSyncBlanking.Add(new SyncBlankingStep(stimulus.SyncOutOn, true, stimulusDuration));

            if (stimulus.SyncOutOn && stimulus.SyncOutExtension > 0) {
                long extension = Math.Min(stimulus.SyncOutExtension, stimulus.InterPulseIntervalDuration);
                pulse.StimulusSyncBlanking.Add(new SyncBlankingStep(true, false, extension));
                // This branch is reached only when the extension was not clamped. SyncOutExtension
                // therefore equals extension here, and the remainder is interval minus extension.
                if (extension < stimulus.InterPulseIntervalDuration) {
                    pulse.Interval.Add(new SyncBlankingStep(false, false, stimulus.InterPulseIntervalDuration - stimulus.SyncOutExtension));
                }
                pulse.ExtensionDuration = extension;
            } else {
                pulse.Interval.Add(new SyncBlankingStep(false, false, stimulus.InterPulseIntervalDuration));
            }
            return pulse;
        }

        /// <summary>
        /// Same single-pulse or burst choice as MakeSyncBlanking, applied to the amplitude steps.
        /// </summary>
        private static List<StimulusStep> MakeStimulusPattern(StimulusDefinition stimulus, StimulatorSettings settings) {
            BaseStimulatorConfigurator.StimulusPulse pulse = MakeStimulus(stimulus, settings.StimulationMode);

            if (BaseStimulatorConfigurator.IsSinglePulseStimulus(stimulus)) {

                return pulse.GetStimulusSteps();
            }
            return BaseStimulatorConfigurator.ConvertToBurstStimulus(stimulus, pulse);
        }


        /// <summary>
        /// Builds one biphasic pulse from two steps, one per phase, plus a zero-amplitude interval
        /// step only when the interval is positive. In current mode each amplitude is doubled
        /// before the cast. The cast truncates toward zero: 12.7 becomes 12 in voltage mode and 25
        /// (from 25.4) in current mode.
        /// </summary>
        private static BaseStimulatorConfigurator.StimulusPulse MakeStimulus(StimulusDefinition stimulus, enStimulationMode stimulationMode) {
            BaseStimulatorConfigurator.StimulusPulse pulse = new BaseStimulatorConfigurator.StimulusPulse();
            
            if (stimulationMode == enStimulationMode.Voltage) {
                pulse.Stimulus.Add(new StimulusStep((int)stimulus.StimulusPhase1Amplitude, stimulus.StimulusPhase1Duration));
                pulse.Stimulus.Add(new StimulusStep((int)stimulus.StimulusPhase2Amplitude, stimulus.StimulusPhase2Duration));
            } else {
                pulse.Stimulus.Add(new StimulusStep((int)(stimulus.StimulusPhase1Amplitude *2), stimulus.StimulusPhase1Duration));
                pulse.Stimulus.Add(new StimulusStep((int)(stimulus.StimulusPhase2Amplitude *2), stimulus.StimulusPhase2Duration));
            }
            if (stimulus.InterPulseIntervalDuration > 0) {
                pulse.Interval.Add(new StimulusStep(0, stimulus.InterPulseIntervalDuration));
            }
            return pulse;
        }

        /// <summary>
        /// Sets voltage mode and keeps only electrode indexes in 0 to NumberOfStimulationElectrodes
        /// - 1. IDs outside that range after the offset are dropped without error. Example: with 24
        /// electrodes, indexes 0 to 11 go to slot 0 and 12 to 23 go to slot 1. An index present in
        /// both patterns lands in both a regular list and an inverted list.
        /// </summary>
        private static StimulationElectrodeConfiguration ProcessVoltageMode(IStimulator stimulator, StimulatorSettings settings, PlateRegion region) {

            StimulationElectrodeConfiguration result = new StimulationElectrodeConfiguration();
            // Only IDs present in the region are kept, then shifted to device-relative indexes.
            // Example: pattern {17, 20, 40}, channels 16 to 31, offset 16 gives {1, 4}.
            List<int> regularIDs = ReduceChannelListAndApplyOffset(settings.StimulationElectrodeIDsDefinedPattern, region.Channels, region.ChannelOffset);
            List<int> invertedIDs = ReduceChannelListAndApplyOffset(settings.StimulationElectrodeIDsInvertedPattern, region.Channels, region.ChannelOffset);
            
            stimulator.Settings.StimulationMode = GalmeNex.StimulatorSettings.enStimulationMode.Voltage;

            for (int i = 0; i < stimulator.Settings.NumberOfStimulationElectrodes; i++) {
                
                if (regularIDs.Contains(i)) {
                    if (i < stimulator.Settings.NumberOfStimulationElectrodes / 2) {
                        result.Stimulus0RegularChIDs.Add(i);
                    } else {
                        result.Stimulus1RegularChIDs.Add(i);
                    }
                }
                if (invertedIDs.Contains(i)) {
                    if (i < stimulator.Settings.NumberOfStimulationElectrodes / 2) {
                        result.Stimulus0InvertedChIDs.Add(i);
                    } else {
                        result.Stimulus1InvertedChIDs.Add(i);
                    }
                }
            }
            //Process DAC amplification
            Dictionary<int, double> amplificationFactor = new Dictionary<int, double>();
            foreach (DACSettings dac in stimulator.Settings.DACs) {
                if (dac.PathID % 2 == 0) {
                    amplificationFactor[dac.PathID] = 1;
                } else {
                    amplificationFactor[dac.PathID] = -1;
                }
                dac.AmplificationFactor = amplificationFactor[dac.PathID];
            }
            stimulator.SetDACAmplificationFactors(amplificationFactor);

            return result;
        }

        /// <summary>
        /// Sets current mode and spreads regular electrodes over DAC groups. Within a group they
        /// alternate: the 1st, 3rd and later odd-numbered electrodes go to a regular list on path
        /// group*2, and the even-numbered ones go to an inverted list on path group*2+1. Each
        /// path's factor ends up as 0.5 times its electrode count. Only paths that received an
        /// electrode appear in the dictionary.
        /// </summary>
        private static StimulationElectrodeConfiguration ProcessCurrentMode(IStimulator stimulator, StimulatorSettings settings, PlateRegion region) {

            StimulationElectrodeConfiguration result = new StimulationElectrodeConfiguration();
            stimulator.Settings.StimulationMode = GalmeNex.StimulatorSettings.enStimulationMode.Current;
            Dictionary<int, int> numElectrodesPerDAC = stimulator.Settings.DACs.ToDictionary(dac => dac.PathID, dac => 0);
            Dictionary<int, double> dacAmplificationFactor = new Dictionary<int, double>();
            List<int> regularIDs = ReduceChannelListAndApplyOffset(settings.StimulationElectrodeIDsDefinedPattern, region.Channels, region.ChannelOffset);
            List<int> invertedIDs = ReduceChannelListAndApplyOffset(settings.StimulationElectrodeIDsInvertedPattern, region.Channels, region.ChannelOffset);

            for (int i = 0; i < stimulator.Settings.NumberOfStimulationElectrodes; i++) {

                if (regularIDs.Contains(i)) {
                    // Group size is NumberOfStimulationElectrodes / (NumberOfHardwareDacPaths /
                    // 2). Example: 24 electrodes and 8 paths give groups of 6, so index 13 is in
                    // group 2. Fewer than two paths, or fewer electrodes than paths / 2, makes a
                    // divisor zero and throws DivideByZeroException.
                    int dac = i / (stimulator.Settings.NumberOfStimulationElectrodes / (stimulator.Settings.NumberOfHardwareDacPaths / 2));

                    // The group index is used as a key of a dictionary built from the DAC PathIDs.
                    // A group with no matching PathID throws KeyNotFoundException.
                    numElectrodesPerDAC[dac] += 1;
                    if (numElectrodesPerDAC[dac] % 2 != 0) {
                        if (i < stimulator.Settings.NumberOfStimulationElectrodes / 2) {
                            result.Stimulus0RegularChIDs.Add(i);
                        } else {
                            result.Stimulus1RegularChIDs.Add(i);
                        }
                        // Integer division of the count: counts 1, 3 and 5 give 0.5, 1.0 and 1.5,
                        // which is half the number of regular electrodes on this path so far.
                        dacAmplificationFactor[dac * 2] = ((numElectrodesPerDAC[dac] / 2) + 1) / 2d;
                    } else {
                        if (i < stimulator.Settings.NumberOfStimulationElectrodes / 2) {
                            result.Stimulus0InvertedChIDs.Add(i);
                        } else {
                            result.Stimulus1InvertedChIDs.Add(i);
                        }
                        // Counts 2 and 4 give 0.5 and 1.0, which is half the number of inverted
                        // electrodes on this path.
                        dacAmplificationFactor[dac * 2 + 1] = (numElectrodesPerDAC[dac] / 2) / 2d;
                    }
                }
                if (invertedIDs.Contains(i)) {
                    // Thrown only when the loop reaches such an index. StimulationMode has already
                    // been set to Current and earlier indexes processed, but
                    // SetDACAmplificationFactors has not been called.
                    throw new ArgumentException("Inverted pattern is not allowed in current mode");
                }
            }

            stimulator.SetDACAmplificationFactors(dacAmplificationFactor);

            return result;
        }

        /// <summary>
        /// True when there is at least one pattern step and at least one electrode in any of the
        /// four lists. An empty configuration from a disabled phase or an empty region gives false.
        /// </summary>
        private static bool IsStimulatorProgrammed(StimulationElectrodeConfiguration config, StimulusConfiguration stimulus) {
            return stimulus.Pattern.Count > 0
               && (config.Stimulus0InvertedChIDs.Count > 0
                   || config.Stimulus0RegularChIDs.Count > 0
                   || config.Stimulus1InvertedChIDs.Count > 0
                   || config.Stimulus1RegularChIDs.Count > 0);
        }

        private static List<int> ReduceChannelListAndApplyOffset(List<int> fullChannelList, List<int> availableChannels, int offset) {
            return fullChannelList.Intersect(availableChannels).Select(x => x - offset).ToList();
        }

        /// <summary>
        /// With integer memory sizes, the pulse limit is the smaller of per-stimulator memory / 32
        /// and per-sideband memory / 64, rounded down to a multiple of 100. Example: 65536 and
        /// 32768 give min(2048, 512) = 512, which rounds to 500.
        /// </summary>
        public static StimulatorHardwareInfo GetStimulatorInfo(IStimulator stimulator) {
            StimulatorHardwareInfo info = new StimulatorHardwareInfo();
            GalmeNex.StimulatorSettings settings = stimulator.Settings;
            info.MaxNumberOfPulses = Math.Min(settings.MemorySizePerStimulator / 32, settings.MemorySizePerSideBand / 64) / 100 * 100;
            info.StimulatorIsPresent = stimulator.IsConnected;
            info.StimulatorSettings = stimulator.Settings;
            return info;
        }

        /// <summary>
        /// Converts the stored import into device steps. The amplitude is cast to int and
        /// truncates. A positive sync value sets both flags of a sync/blanking step.
        /// </summary>
        private static StimulusConfiguration MakeImportedStimulus(StimulatorSettings settings, ExperimentStateHandler.enExperimentPhase phase = ExperimentStateHandler.enExperimentPhase.Undefined) {
            
            if (phase != ExperimentStateHandler.enExperimentPhase.Undefined
                && !BaseStimulatorConfigurator.GetEnabledForPhase(settings.Timing, phase)) {
                return new StimulusConfiguration();
            }

            StimulusConfiguration config = new StimulusConfiguration();
            config.Pattern = settings.ImportedStimulusDefinition.Stimulus.Select(x => new StimulusStep((int)x.Item1, x.Item2)).ToList();
            config.SyncBlanking = settings.ImportedStimulusDefinition.Sync.Select(x => new SyncBlankingStep(x.Item1 > 0, x.Item1 > 0, x.Item2)).ToList();

            // The pause is appended to both lists, so pattern and sync/blanking keep the same
            // total length when the definition repeats.
            if (settings.ImportedStimulusDefinition.RepeatPause > 0) {
                config.Pattern.Add(new StimulusStep(0, settings.ImportedStimulusDefinition.RepeatPause));
                config.SyncBlanking.Add(new SyncBlankingStep(false, false, settings.ImportedStimulusDefinition.RepeatPause));
            }
            config.StartOffset = BaseStimulatorConfigurator.GetStartOffsetForPhase(settings.Timing, phase);
            config.Duration = BaseStimulatorConfigurator.GetDurationForPhase(settings, phase);
            return config;
        }

        /// <summary>
        /// Asks the stimulator whether the imported step counts and durations fit its memory. Each
        /// stimulus step is given amplitude 1, because only entries and times are checked. A
        /// missing channel leaves that list as created.
        /// </summary>
        internal static ResultTuple CheckNumberOfEntriesFitsMemory(StimulationAsciiFileReader.ImportResult imported, IStimulator stimulator) {
            StimulusConfiguration config = new StimulusConfiguration();
            config.StartOffset = 0;
            config.Duration = -1;

            if (imported.Stimulus != null) {
                config.Pattern = imported.Stimulus.Pattern.Select(x => new StimulusStep(1, x.time)).ToList();
            }
            if (imported.Sync != null) {
                foreach ((double state, long duration) in imported.Sync.Pattern) {
                    SyncBlankingStep step = new SyncBlankingStep(state > 0, state > 0, duration);
                    config.SyncBlanking.Add(step);
                }
            }
            return stimulator.CheckConfigFitsMemory(config);
        }

        /// <summary>
        /// Clamps every stimulus value outside plus or minus range / 1000 to the nearest limit, in
        /// place, and reports a failure. The caller treats that failure as a warning. Example:
        /// VoltageRange 4000000 gives a limit of 4000, so 5000 becomes 4000 and -4500 becomes
        /// -4000, with durations unchanged.
        /// </summary>
        internal static ResultTuple CheckMaxAmplitude(StimulationAsciiFileReader.ImportResult imported, IStimulator stimulator) {
            long maxAllowedAmplitude = imported.StimulationMode == enStimulationMode.Voltage ? stimulator.Settings.VoltageRange / 1000L : stimulator.Settings.CurrentRange / 1000L;
            bool modified = false;

            if (imported.Stimulus != null && imported.Stimulus.Pattern.Any(x => Math.Abs(x.value) > maxAllowedAmplitude)) {
                for (int i = 0; i < imported.Stimulus.Pattern.Count; i++) {
                    if (imported.Stimulus.Pattern[i].value > maxAllowedAmplitude) {
                        imported.Stimulus.Pattern[i] = (maxAllowedAmplitude, imported.Stimulus.Pattern[i].time);
                    } else if (imported.Stimulus.Pattern[i].value < -maxAllowedAmplitude) {
                        imported.Stimulus.Pattern[i] = (-maxAllowedAmplitude, imported.Stimulus.Pattern[i].time);
                    }
                }
                modified = true;
            }
            
            if (modified) {
                return ResultTuple.CreateFailTuple($"The data for Channel 1 is outside of the allowed\n output range of ±{maxAllowedAmplitude.ToString()}" + (imported.StimulationMode == enStimulationMode.Voltage ? " mV" : " µA"));
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// When both channels exist and their total durations differ, the shorter one gets one
        /// zero-valued step covering the gap. Example: stimulus total 1000 and sync total 800
        /// append (0, 200) to sync.
        /// </summary>
        internal static ResultTuple CheckEqualDuration(StimulationAsciiFileReader.ImportResult imported) {
            bool modified = false;
            string channel = "";
            if (imported.Stimulus != null && imported.Sync != null) {
                long durationStim = imported.Stimulus.Pattern.Sum(x => x.time);
                long durationSync = imported.Sync.Pattern.Sum(x => x.time);

                if (durationStim != durationSync) {
                    modified = true;
                    if (durationStim > durationSync) {
                        imported.Sync.Pattern.Add((0, durationStim - durationSync));
                        channel = "Sync 1";
                    } else {
                        imported.Stimulus.Pattern.Add((0, durationSync - durationStim));
                        channel = "Channel 1";
                    }
                }
            }
            if (modified) {
                return ResultTuple.CreateFailTuple($"The data for {channel} was padded with zeros to make sure that all channels have equal length.");
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Every duration must be positive and a whole multiple of the stimulator tick. The
        /// stimulus is checked before sync, and the first failing rule is returned. Example: with
        /// tick 20, a duration of 50 fails and 60 passes.
        /// </summary>
        internal static ResultTuple CheckDurationResolution(StimulationAsciiFileReader.ImportResult imported, IStimulator stimulator) {

            if (imported.Stimulus != null) {
                
                if (imported.Stimulus.Pattern.Any(x => x.time <= 0)) {
                    return ResultTuple.CreateFailTuple("Non-positive durations are not supported for the stimulus");
                }
                if (imported.Stimulus.Pattern.Any(x => x.time % (long)stimulator.Settings.Tick != 0)) {
                    return ResultTuple.CreateFailTuple($"All durations have to be a multiple of the time resolution of the stimulator: {Branelor.Tools.Convert.Time((long)stimulator.Settings.Tick)}");
                }
            }
            
            if (imported.Sync != null) {

                if (imported.Sync.Pattern.Any(x => x.time <= 0)) {
                    return ResultTuple.CreateFailTuple("Non-positive durations are not supported for the sync signal");
                }
                if (imported.Sync.Pattern.Any(x => x.time % (long)stimulator.Settings.Tick != 0)) {
                    return ResultTuple.CreateFailTuple($"All durations have to be a multiple of the time resolution of the stimulator: {Branelor.Tools.Convert.Time((long)stimulator.Settings.Tick)}");
                }
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Stimulus is required. A missing sync channel becomes one zero step spanning the whole
        /// stimulus, and its Result is set to a failure. That later tells
        /// CheckBlankingIsActiveDuringStimulus not to report the recomputed blanking as a change to
        /// file data.
        /// </summary>
        internal static ResultTuple CheckContainsStimulus(StimulationAsciiFileReader.ImportResult imported) {
            if (imported.Stimulus == null) {
                return ResultTuple.CreateFailTuple("The stimulus definition is missing. Please define the stimulus definition on Channel 1.");
            }
            if (imported.Sync == null) {
                imported.Sync = new StimulationAsciiFileReader.ChannelReadResult(-1);
                imported.Sync.Result = ResultTuple.CreateFailTuple("Not defined in file");
                imported.Sync.Pattern.Add((0, imported.Stimulus.Pattern.Sum(x => x.time)));
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Rebuilds blanking as the union of the nonzero stimulus spans and the nonzero sync spans.
        /// The result is an alternating list of inactive and active durations that covers the
        /// longer of the two channels. It needs both Stimulus and Sync to be non-null, which
        /// CheckContainsStimulus guarantees. The list is returned even when the check reports a
        /// change, so the caller always uses it.
        /// </summary>
        internal static (ResultTuple, List<(bool Active, long Duration)>) CheckBlankingIsActiveDuringStimulus(StimulationAsciiFileReader.ImportResult imported) {

            long timestamp = 0;
            long tsStart = -1;
            List<(long Start, long End)> stimulationABB = new List<(long Start, long End)>();
            // Collects the start and end time of each run of consecutive nonzero amplitudes. A run
            // still open at the end is closed at the total duration.
            foreach ((double amplitude, long duration) in imported.Stimulus.Pattern) {
                if (amplitude != 0 && tsStart == -1) {
                    tsStart = timestamp;
                } else if (amplitude == 0 && tsStart > -1) {
                    stimulationABB.Add((tsStart, timestamp));
                    tsStart = -1;
                }
                timestamp += duration;
            }
            if (tsStart > -1) {
                stimulationABB.Add((tsStart, timestamp));
            }
            long tsMax = timestamp;
            timestamp = 0;
            tsStart = -1;
            List<(long Start, long End)> stimulationBNC = new List<(long Start, long End)>();
            foreach ((double state, long duration) in imported.Sync.Pattern) {
                if (state != 0 && tsStart == -1) {
                    tsStart = timestamp;
                } else if (state == 0 && tsStart > -1) {
                    stimulationBNC.Add((tsStart, timestamp));
                    tsStart = -1;
                }
                timestamp += duration;
            }
            if (tsStart > -1) {
                stimulationBNC.Add((tsStart, timestamp));
            }
            tsMax = Math.Max(tsMax, timestamp);
            List<(long Timestamp, int Amplitude)> pulseList = new List<(long Timestamp, int Amplitude)>();

            // Each span becomes a +1 event at its start and a -1 event at its end.
            foreach ((long start, long end) in stimulationABB) {
                pulseList.Add((start, 1));
                pulseList.Add((end, -1));
            }

            foreach ((long start, long end) in stimulationBNC) {
                pulseList.Add((start, 1));
                pulseList.Add((end, -1));
            }

            // At equal timestamps, starts sort before ends. Spans that touch or overlap therefore
            // merge, and the running count never briefly reaches zero.
            pulseList = pulseList.OrderBy(x => x.Timestamp).ThenByDescending(x=>x.Amplitude).ToList();

            List<(bool Active, long Duration)> result = new List<(bool Active, long Duration)>();
            int activeCount = 0;
            long ts = 0;
            // Sweeps the events with a count of open spans. An inactive gap is emitted when the
            // count leaves zero, except for a gap at time 0. An active span is emitted when the
            // count returns to zero. Example: stimulus (5, 100), (0, 900) and sync (0, 50), (1,
            // 200), (0, 750) give the events 0:+1, 50:+1, 100:-1, 250:-1 and the output (true,
            // 250).
            foreach ((long ts2, int amplitude) in pulseList) {

                if (activeCount == 0 && amplitude > 0) {
                    if (ts2 > 0) {
                        result.Add((false, ts2 - ts));
                    }
                    ts = ts2;
                }
                activeCount += amplitude;
                if (activeCount == 0 && amplitude < 0) {
                    result.Add((true, ts2 - ts));
                    ts = ts2;
                }
            }
            // Pads to the full length. In the example above, tsMax is 1000, so (false, 750) is
            // added or merged into a trailing inactive entry.
            if (pulseList.Count > 0 && pulseList.Last().Timestamp < tsMax) {
                if (result.Last().Active) {
                    result.Add((false, tsMax - pulseList.Last().Timestamp));
                } else {
                    long prevLastDuration = result.Last().Duration;
                    result.RemoveAt(result.Count - 1);
                    result.Add((false, prevLastDuration + tsMax - pulseList.Last().Timestamp));
                }
            }
            // A sync generated by CheckContainsStimulus always counts as OK, because no file data
            // was changed.
            if (!imported.Sync.Result.IsOK()) {
                return (ResultTuple.CreateOkTuple(), result);
            }
            // Any difference in entry count, duration or on/off state from the file's sync is
            // reported as a modification.
            if (result.Count != imported.Sync.Pattern.Count) {
                return (ResultTuple.CreateFailTuple("Blanking signal was modified to account for stimulation timestamps"), result);
            }
            for (int i = 0; i < imported.Sync.Pattern.Count; i++) {
                if (imported.Sync.Pattern[i].time != result[i].Duration || (imported.Sync.Pattern[i].value > 0) != result[i].Active) {
                    return (ResultTuple.CreateFailTuple("Blanking signal was modified to account for stimulation timestamps"), result);
                }
            }

            return (ResultTuple.CreateOkTuple(), result);
        }

        /// <summary>
        /// Memory check for the rebuilt blanking, with each entry setting both flags of a
        /// sync/blanking step.
        /// </summary>
        internal static ResultTuple CheckBlankingEntriesFitMemory(List<(bool Active, long Duration)> blanking, IStimulator stimulator) {
            StimulusConfiguration config = new StimulusConfiguration();
            config.StartOffset = 0;
            config.Duration = -1;

            foreach ((bool active, long duration) in blanking) {
                SyncBlankingStep step = new SyncBlankingStep(active, active, duration);
                config.SyncBlanking.Add(step);
            }
            return stimulator.CheckConfigFitsMemory(config);
        }

        /// <summary>
        /// The order matters. CheckContainsStimulus guarantees both channels exist for every later
        /// check. Duration and memory failures stop the import. CheckMaxAmplitude,
        /// CheckEqualDuration and CheckBlankingIsActiveDuringStimulus modify the data and only add
        /// warnings. Blanking is rebuilt after padding, so it covers the padded length. A
        /// successful result carries the collected warnings as its message.
        /// </summary>
        public static (ResultTuple, ImportedStimulusDefinition) PerformPostImportChecks(StimulationAsciiFileReader.ImportResult imported, IStimulator stimulator) {
            ResultTuple r1 = CheckContainsStimulus(imported);
            if (!r1.IsOK()) {
                return (r1, null);
            }
            ResultTuple r2 = CheckDurationResolution(imported, stimulator);
            if (!r2.IsOK()) {
                return (r2, null);
            }
            ResultTuple r3 = CheckNumberOfEntriesFitsMemory(imported, stimulator);
            if (!r3.IsOK()) {
                return (r3, null);
            }
            ResultTuple r4 = CheckMaxAmplitude(imported, stimulator);
            ResultTuple r5 = CheckEqualDuration(imported);
            (ResultTuple r6, List<(bool Active, long Duration)> blanking) = CheckBlankingIsActiveDuringStimulus(imported);
            ResultTuple r7 = CheckBlankingEntriesFitMemory(blanking, stimulator);
            if (!r7.IsOK()) {
                return (r7, null);
            }
            string msg = "";
            // Warnings are joined in a fixed order: padding first, then clamping, then blanking,
            // each followed by a blank line.
            if (!r4.IsOK() || !r5.IsOK() || !r6.IsOK()) {
                if (!r5.IsOK()) {
                    msg += r5.Message + Environment.NewLine + Environment.NewLine;
                }
                if (!r4.IsOK()) {
                    msg += r4.Message + Environment.NewLine + Environment.NewLine;
                }
                if (!r6.IsOK()) {
                    msg += r6.Message + Environment.NewLine + Environment.NewLine;
                }
            }
            // Current-mode imports are rejected for the MultiwellSysavik device type. This check
            // runs after all data checks.
            if (stimulator.DeviceType == VelvaVia.VelvaVia.enDeviceType.MultiwellSysavik && imported.StimulationMode == enStimulationMode.Current) {
                return (ResultTuple.CreateFailTuple("Current-controlled stimulation is not possible with the Incub8 device!"), null);
            }
            // Zero durations were already rejected, so each stimulus value is multiplied by 1000
            // and truncated to long, for example 2.5 becomes 2500. Sync is taken from the rebuilt
            // blanking as 1 for active and 0 for inactive, not from the file's sync values.
            ImportedStimulusDefinition ret = new ImportedStimulusDefinition() {
                FileName = imported.FileName,
                IsValid = true,
                Stimulus = imported.Stimulus?.Pattern.Select(x => ((long)(x.time == 0 ? x.value : x.value * 1000), x.time)).ToList(),
                Sync = blanking.Select(x => ((long)(x.Active ? 1 : 0), x.Duration)).ToList(),
                StimulationMode = imported.StimulationMode
            };
            return (new ResultTuple(true, msg), ret);
        }

        #endregion
    }
}
