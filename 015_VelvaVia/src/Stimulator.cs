/*
 * Drives a multiwell stimulus generator. It maps electrodes to DAC groups, writes the electrode,
 * blanking and mode setup to the device, and builds sync/blanking sideband data. It also checks
 * that a stimulus configuration fits device memory. SetDeviceType picks the device type, headstage
 * and stimulator IDs; InitializeInternal then reads ranges, resolutions, memory and electrode
 * counts from the connected device into Settings, and finishes with CleanUp.
 * SetStimulationElectrodes fills the electrode-to-DAC-group map, which
 * DownloadConfigurationInternal later turns into per-electrode arrays. Those arrays are sent over
 * the MEA path (…HsOnIfb) or the per-headstage Sysavik path (…HsOnScu).
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.Tools;
using Branelor.Usb;

namespace VelvaVia
{
    /// <summary>
    /// Holds one stimulus definition: DAC steps, sync/blanking steps, a total duration and a start
    /// offset. Equals compares the two lists element by element.
    /// </summary>
    public class StimulusConfiguration
    {
        /// <summary>
        /// DAC steps. Equals compares only each step's Duration and DACValue.
        /// </summary>
        public List<GalmeNex.StimulatorSettings.StimulusStep> Pattern { get; set; }
        /// <summary>
        /// Sync/blanking steps. Equals compares Duration, Blanking and Sync for each step.
        /// </summary>
        public List<GalmeNex.StimulatorSettings.SyncBlankingStep> SyncBlanking { get; set; }

        /// <summary>
        /// Starts at -1 in a new instance. CheckConfigFitsMemory passes it to
        /// MakePatternForDuration for both the pattern and the sideband.
        /// </summary>
        public long Duration { get; set; }
        public long StartOffset { get; set; }

        public StimulusConfiguration()
        {
            Pattern = new List<GalmeNex.StimulatorSettings.StimulusStep>();
            SyncBlanking = new List<GalmeNex.StimulatorSettings.SyncBlankingStep>();
            // A fresh configuration (as made by ClearLastStimulusConfiguration) has this value, so
            // it differs under Equals from any configuration with a set duration.
            Duration = -1;
            StartOffset = 0;
        }
        public override bool Equals(Object obj)
        {
            StimulusConfiguration other = obj as StimulusConfiguration;
            // The `as` cast gives null for a different type, so comparing with a
            // non-StimulusConfiguration returns false rather than throwing.
            if (other == null || Duration != other.Duration || StartOffset != other.StartOffset)
            {
                return false;
            }

            // Lists of unequal length are unequal. This check also makes the indexed loops below
            // stay in range for both sides.
            if(Pattern.Count != other.Pattern.Count || SyncBlanking.Count != other.SyncBlanking.Count)
            {
                return false;
            }

            for(int i = 0; i < Pattern.Count; i++)
            {
                if(Pattern[i].Duration != other.Pattern[i].Duration || Pattern[i].DACValue != other.Pattern[i].DACValue)
                {
                    return false;
                }
            }

            for (int i = 0; i < SyncBlanking.Count; i++)
            {
                if (SyncBlanking[i].Duration != other.SyncBlanking[i].Duration ||
                    SyncBlanking[i].Blanking != other.SyncBlanking[i].Blanking|| SyncBlanking[i].Sync != other.SyncBlanking[i].Sync )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The hash uses the list counts, not the list references, so two configurations that are
        /// Equal with different list instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1946291890;
            hashCode = hashCode * -1521134295 + Pattern.Count.GetHashCode();
            hashCode = hashCode * -1521134295 + SyncBlanking.Count.GetHashCode();
            hashCode = hashCode * -1521134295 + Duration.GetHashCode();
            hashCode = hashCode * -1521134295 + StartOffset.GetHashCode();
            return hashCode;
        }
    }

    /// <summary>
    /// Device-specific stimulator built on BaseStimulator. Several protected overrides here
    /// (InitializeInternal, CleanUp, DownloadConfigurationInternal, CreateSidebandsFromConfig) are
    /// hooks the base class calls.
    /// </summary>
    public class Stimulator: BaseStimulator, IStimulator
    {
        /// <summary>
        /// Default bit0/bit3/bit4 prolongation values passed to CreateSideband in current mode.
        /// They are replaced by the user values once SetStimulationSwitchExtensions has run.
        /// </summary>
        const uint bit0Current = 20;
        const uint bit3Current = 0;
        const uint bit4Current = 20;

        /// <summary>
        /// Voltage-mode counterparts of the current-mode values, used when StimulationMode is not
        /// Current.
        /// </summary>
        const uint bit0Voltage = 40; // switching relais of 2010 takes some time -> cannot switch fast to negative path
        const uint bit3Voltage = 800; // during this time, relais should be parallel to amplifier to avoid currents flowing over amplifier input
        const uint bit4Voltage = 40;

        /// <summary>
        /// Set to true only by SetStimulationSwitchExtensions. Nothing here sets it back, so once
        /// set, the user values below apply in both modes.
        /// </summary>
        private bool userDefinedBitProlongation = false;

        private uint userDefinedBit0 = 0;
        private uint userDefinedBit3 = 0;
        private uint userDefinedBit4 = 0;

        /// <summary>
        /// Bit position of the sync flag in a sideband word: 1 &lt;&lt; 7 gives 128 for a sync
        /// step.
        /// </summary>
        private const int sideBandBitForSyncChannel = 7;

        /// <summary>
        /// Number of channel IDs scanned by SetStimulationElectrodes. IDs 0–143 belong to stimulus
        /// generator 0 and IDs 144–287 to generator 1.
        /// </summary>
        private const int channelCount = 288;

        public StimulusConfiguration LastStimulusConfiguration { get; private set; }

        /// <summary>
        /// Blanking scope flags read by DownloadConfigurationInternal. Both start true and are not
        /// changed here, so with these values the whole-plate branch applies.
        /// </summary>
        private bool blankCompleteWell = true;
        private bool blankCompletePlate = true;
        /// <summary>
        /// Gates OnMwPollStatusEvent. It starts true and is not cleared here.
        /// </summary>
        private bool initFinished = true;

        /// <summary>
        /// Set by SetDeviceType. It selects the Sysavik headstage and gives the stimulator IDs
        /// headstageID*2 and headstageID*2+1.
        /// </summary>
        private int headstageID = 0;

        /// <summary>
        /// Electrode ID to DAC multiplexer group. SetStimulationElectrodes fills it,
        /// DownloadConfigurationInternal reads it, and clearing the electrode configuration empties
        /// it.
        /// </summary>
        private Dictionary<int, ElectrodeDacMuxEnumNet> electrodeIDtoDacGroup = new Dictionary<int, ElectrodeDacMuxEnumNet>();

        public Stimulator(VelvaVia xpress)
            :base(xpress, VelvaVia.enDeviceType.MultiwellMEA)
        {
            // Settings is built from the current plate. NumberOfHardwareDacPaths and the ranges
            // stay unset until InitializeInternal queries the device.
            Settings = new GalmeNex.StimulatorSettings(xpress.PlateHandler.Plate);
            Settings.StimulatorIDs = stimulatorIDs.ToArray(); 
        }

        /// <summary>
        /// Poll callback subscribed in PrepareConnect and removed in HandleDisconnect. It forwards
        /// temperature, clamp state and tactile switch state to the concrete
        /// TemperatureControl/PlateHandler; the `as` casts plus `?.` skip the call when they are
        /// other implementations.
        /// </summary>
        private void OnMwPollStatusEvent(uint currenttemp, uint platestate, uint switchstate)
        {
            if (initFinished)
            {
                (velvaVia.TemperatureControl as TemperatureControl)?.SetCurrentTemperature((int)currenttemp);
                (velvaVia.PlateHandler as PlateHandler)?.SetClampState((int)platestate);
                (velvaVia.PlateHandler as PlateHandler)?.SetTactileSwitchState((int)switchstate);
            }
        }

        /// <summary>
        /// Sets a software trigger that ignores retriggers, downloads and maps it, then stops the
        /// mapped generators before reading device properties. It ends with CleanUp so the device
        /// starts with no electrodes, stimuli, syncs or DAC factors set.
        /// </summary>
        protected override bool InitializeInternal()
        {
            SetTrigger(enTrigger.Software, enRetriggerAction.Ignore);
            DownloadTrigger();
            MapTrigger();

            stimDevice.SendStop(GetTriggerMap());

            // Integer division of one million by the output rate. At 50000 this gives 20; a rate
            // that does not divide evenly is truncated.
            Settings.Tick = 1000000 / (int)stimDevice.GetOutputRate();
            Settings.CurrentRange = (long)stimDevice.GetCurrentRangeInNanoAmp((uint)stimulatorIDs[0]); //assuming all stimulators have the same range (might not with master/slave)
            Settings.CurrentResolution = stimDevice.GetCurrentResolutionInNanoAmp((uint)stimulatorIDs[0]);
            Settings.VoltageRange = (long)stimDevice.GetVoltageRangeInMicroVolt((uint)stimulatorIDs[0]);
            Settings.VoltageResolution = stimDevice.GetVoltageResolutionInMicroVolt((uint)stimulatorIDs[0]); ;

            // Both limits come from the same GetAvailableMemory call, and CheckPatternFitsMemory
            // compares stimulus and sideband sizes against them separately.
            Settings.MemorySizePerStimulator = (int)stimDevice.GetAvailableMemory();//Size in bytes
            Settings.MemorySizePerSideBand = (int)stimDevice.GetAvailableMemory(); // Size in bytes

            switch (DeviceType)
            {
                case VelvaVia.enDeviceType.MultiwellMEA:
                    // The MEA path queries mode support on channel 0, while the Sysavik branch
                    // uses headstageID*2, the first stimulator ID of that headstage.
                    Settings.NumberOfHardwareDacPaths = (int)stimDevice.GetNumberOfHWDACPaths();
                    Settings.NumberOfStimulationElectrodes = (int)stimDevice.GetNumberOfStimulationElectrodes();
                    Settings.HasVoltageMode = stimDevice.HasVoltageMode(0); //channel mode is switchable or not?
                    Settings.HasCurrentMode = stimDevice.HasCurrentMode(0);
                    break;
                
                case VelvaVia.enDeviceType.MultiwellSysavik:
                    {
                        var util = new CSCUFunctionNet(stimDevice);
                        Settings.NumberOfHardwareDacPaths = (int)util.GetHeadstageNumberOfStimulationChannels((uint)headstageID);
                        //get mea electrodes/4 as sysavik device gets stimulator of 256channel device
                        Settings.NumberOfStimulationElectrodes = (int)stimDevice.GetNumberOfStimulationElectrodes()/4;
                        Settings.HasVoltageMode = stimDevice.HasVoltageMode((uint)(headstageID * 2)); //channel mode is switchable or not?
                        Settings.HasCurrentMode = stimDevice.HasCurrentMode((uint)(headstageID * 2));
                    }
                    break;
                // Any other device type is left with no electrodes, no DAC paths and neither mode,
                // so the electrode clear and download calls do nothing on the device.
                default:
                    Settings.NumberOfStimulationElectrodes = 0;
                    Settings.NumberOfHardwareDacPaths = 0;
                    Settings.HasVoltageMode = false;
                    Settings.HasCurrentMode = false;
                    break;
            }

            CleanUp();
            return true;
        }

        /// <summary>
        /// Resets electrodes, stimulus definitions, sync signals and DAC amplification factors in
        /// that order. It runs at the end of InitializeInternal.
        /// </summary>
        protected override void CleanUp()
        {
            ClearElectrodeConfiguration();
            ClearStimulusDefinitionsFromStg();
            ClearSyncSignalsFromStg();
            ResetDacAmplificationFactors();
        }

        protected override void PrepareConnect()
        {
            stimDevice.MwPollStatusEvent += OnMwPollStatusEvent;
        }

        protected override void HandleDisconnect()
        {
            stimDevice.MwPollStatusEvent -= OnMwPollStatusEvent;
        }

        /// <summary>
        /// With zero stimulation electrodes no device call is made, but the DAC group map is still
        /// emptied so later downloads start from nothing.
        /// </summary>
        protected override void ClearElectrodeConfigurationInternal()
        {
            if (Settings.NumberOfStimulationElectrodes > 0)
            {
                if (DeviceType == VelvaVia.enDeviceType.MultiwellMEA)
                {
                    ClearElectrodeConfigurationMultiwellMea();
                }
                else if (DeviceType == VelvaVia.enDeviceType.MultiwellSysavik)
                {
                    ClearElectrodeConfigurationMultiwellSysavik();
                }
            }

            electrodeIDtoDacGroup.Clear();
        }

        /// <summary>
        /// Writes default (zero-valued) mux entries, all electrodes disabled, no blanking and
        /// electrode mode None, with amplifier protection switched on for every electrode. Each
        /// array is sized to NumberOfStimulationElectrodes.
        /// </summary>
        private void ClearElectrodeConfigurationMultiwellMea()
        {
            ElectrodeDacMuxEnumNet[] electrodeMuxInitialization = new ElectrodeDacMuxEnumNet[Settings.NumberOfStimulationElectrodes];
            bool[] electrodeEnableInitialization = new bool[Settings.NumberOfStimulationElectrodes];
            bool[] blankInitialization = new bool[Settings.NumberOfStimulationElectrodes];

            stimDevice.SetElectrodeDacMuxHsOnIfb(0, 0, electrodeMuxInitialization);
            stimDevice.SetElectrodeEnableHsOnIfb(0, 0, electrodeEnableInitialization);
            stimDevice.SetBlankingEnableHsOnIfb(0, blankInitialization);

            ElectrodeModeEnumNet[] dedicatedInitialization = new ElectrodeModeEnumNet[Settings.NumberOfStimulationElectrodes];
            // Array.ConvertAll builds a new array filled with eElectrodeModeNone. The element
            // type's default value is not relied on for the mode.
            dedicatedInitialization = Array.ConvertAll(dedicatedInitialization, x => ElectrodeModeEnumNet.eElectrodeModeNone);
            stimDevice.SetElectrodeModeHsOnIfb(0, dedicatedInitialization);

            bool[] classicalProtection = new bool[Settings.NumberOfStimulationElectrodes];
            classicalProtection = Array.ConvertAll(classicalProtection, x => true);
            stimDevice.SetEnableAmplifierProtectionSwitchHsOnIfb(0, classicalProtection);
        }

        /// <summary>
        /// Same reset as the MEA version, sent through the SCU calls for the headstage held in
        /// headstageID.
        /// </summary>
        private void ClearElectrodeConfigurationMultiwellSysavik()
        {
            ElectrodeDacMuxEnumNet[] electrodeMuxInitialization = new ElectrodeDacMuxEnumNet[Settings.NumberOfStimulationElectrodes];
            bool[] electrodeEnableInitialization = new bool[Settings.NumberOfStimulationElectrodes];
            bool[] blankInitialization = new bool[Settings.NumberOfStimulationElectrodes];

            stimDevice.SetElectrodeDacMuxHsOnScu((uint)headstageID, 0, 0, electrodeMuxInitialization);
            stimDevice.SetElectrodeEnableHsOnScu((uint)headstageID, 0, 0, electrodeEnableInitialization);
            stimDevice.SetBlankingEnableHsOnScu((uint)headstageID, 0, blankInitialization);

            ElectrodeModeEnumNet[] dedicatedInitialization = new ElectrodeModeEnumNet[Settings.NumberOfStimulationElectrodes];
            dedicatedInitialization = Array.ConvertAll(dedicatedInitialization, x => ElectrodeModeEnumNet.eElectrodeModeNone);
            stimDevice.SetElectrodeModeHsOnScu((uint)headstageID, 0, dedicatedInitialization);

            bool[] classicalProtection = new bool[Settings.NumberOfStimulationElectrodes];
            classicalProtection = Array.ConvertAll(classicalProtection, x => true);
            stimDevice.SetEnableAmplifierProtectionSwitchHsOnScu((uint)headstageID, 0, classicalProtection);
        }

        /// <summary>
        /// Replaces the cached configuration with a fresh default instance (empty lists, Duration
        /// -1). It does not set it to null.
        /// </summary>
        protected override void ClearLastStimulusConfiguration()
        {
            LastStimulusConfiguration = new StimulusConfiguration();
        }

        /// <summary>
        /// Stores the caller's instance as is. The stimulusID argument is not used, so only the
        /// last configuration from any stimulus is kept.
        /// </summary>
        protected override void CacheLastConfiguration(int stimulusID, StimulusConfiguration config)
        {
            LastStimulusConfiguration = config;
        }

        /// <summary>
        /// Each entry costs 12 bytes. For example, 1000 stimulus entries take 12000 bytes and fail
        /// when MemorySizePerStimulator is 10000. If both limits are exceeded, both messages are
        /// joined into one failure result.
        /// </summary>
        private ResultTuple CheckPatternFitsMemory(int stimulusEntries, int sideBandEntries)
        {
            //stimulusEntries : number of stimulus data entries in steps (with 12 byte each)
            //sidebandEntries : number of blanking signal changes
            const int steptime = 12; //12 bytes per step
            int stimSize = stimulusEntries * steptime;
            int sideSize = sideBandEntries * steptime;

            string msg = "";
            if (stimSize > Settings.MemorySizePerStimulator)
            {
                msg += "Stimulus definition is too large for the available memory on the device. It consumes " + stimSize.ToString() + " bytes and the available memory has " + Settings.MemorySizePerStimulator.ToString() + " bytes." + Environment.NewLine;
            }

            if(sideSize > Settings.MemorySizePerSideBand)
            {
                msg += "Sync/Blanking definition is too large for the available memory on the device. It consumes " + sideSize.ToString() + " bytes and the available memory has " + Settings.MemorySizePerSideBand.ToString() + " bytes." + Environment.NewLine;
            }

            // An empty message means both sizes fit, so the result is OK.
            if(!string.IsNullOrEmpty(msg))
            {
               return ResultTuple.CreateFailTuple(msg);
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Converts the configuration to device form without downloading it. The DAC steps and the
        /// sideband built from the sync/blanking steps are each passed with config.Duration to
        /// MakePatternForDuration, and the resulting entry counts are checked against memory.
        /// </summary>
        public ResultTuple CheckConfigFitsMemory(StimulusConfiguration config)
        {
            // create data for size check
            var sizePatternData = MakePatternForDuration(config.Pattern.Select(x => (x.DACValue, x.Duration)).ToList(), config.Duration);
            (int[] newSideBand, ulong[] newDuration) = CreateSidebandsFromConfig(config.SyncBlanking);
            // Pairs each sideband word with its duration. Zip stops at the shorter array if
            // CreateSideband returns arrays of unequal length.
            var sizeSidebandData = MakePatternForDuration(newSideBand.Zip(newDuration, (s, d) => (s, (long)d)).ToList(), config.Duration);

            // check data against available memory
            return CheckPatternFitsMemory(sizePatternData.Count, sizeSidebandData.Count);
        }

        /// <summary>
        /// Turns each sync/blanking step into a sync word (128 or 0) and a blank flag (1 or 0) with
        /// its duration. CreateSideband then combines them using the mode's prolongation values.
        /// </summary>
        protected override (int[] sideBands, ulong[] durations) CreateSidebandsFromConfig(List<GalmeNex.StimulatorSettings.SyncBlankingStep> syncBlankingMarker)
        {
            int[] syncData = new int[syncBlankingMarker.Count];
            int[] blankData = new int[syncBlankingMarker.Count];
            ulong[] sideBandDuration = new ulong[syncBlankingMarker.Count];

            for (int i = 0; i < syncBlankingMarker.Count; i++)
            {
                // A zero-length step never carries the sync bit even when Sync is true. Its blank
                // flag is still copied.
                if (syncBlankingMarker[i].Duration != 0 && syncBlankingMarker[i].Sync == true)
                {
                    syncData[i] = 1 << sideBandBitForSyncChannel; // Sync Channel
                }
                else
                {
                    syncData[i] = 0;
                }

                blankData[i] = syncBlankingMarker[i].Blanking == true ? 1 : 0;
                // The cast to ulong reinterprets the bits, so a negative step duration becomes a
                // very large value.
                sideBandDuration[i] = (ulong)syncBlankingMarker[i].Duration;
            }

            CStimulusFunctionNet.SidebandData data = CreateSidebands(blankData, syncData, sideBandDuration);
            return (data.Sideband, data.Duration);
        }

        /// <summary>
        /// Picks the prolongation triple by stimulation mode and by whether user values were set.
        /// The user triple is the same in current and voltage mode.
        /// </summary>
        private CStimulusFunctionNet.SidebandData CreateSidebands(int[] blankData, int[] syncData, ulong[] sideBandDuration)
        {
            CStimulusFunctionNet.SidebandData sidebandData;

            if (Settings.StimulationMode == GalmeNex.StimulatorSettings.enStimulationMode.Current)
            {
                if (!userDefinedBitProlongation)
                {
                    sidebandData = stimDevice.Stimulus.CreateSideband(blankData, syncData, sideBandDuration, bit0Current, bit3Current, bit4Current);
                }
                else
                {
                    sidebandData = stimDevice.Stimulus.CreateSideband(blankData, syncData, sideBandDuration, userDefinedBit0, userDefinedBit3, userDefinedBit4);
                }
            }
            else
            {
                if (!userDefinedBitProlongation)
                {
                    sidebandData = stimDevice.Stimulus.CreateSideband(blankData, syncData, sideBandDuration, bit0Voltage, bit3Voltage, bit4Voltage);
                }
                else
                {
                    sidebandData = stimDevice.Stimulus.CreateSideband(blankData, syncData, sideBandDuration, userDefinedBit0, userDefinedBit3, userDefinedBit4);
                }
            }
            return sidebandData;
        }

        /// <summary>
        /// Stimulus data goes to the current or voltage channel data destination, following the
        /// same StimulationMode test as SetMode and CreateSidebands.
        /// </summary>
        protected override STG_DestinationEnumNet GetStimulusDestination()
        {
            return Settings.StimulationMode == GalmeNex.StimulatorSettings.enStimulationMode.Current ? STG_DestinationEnumNet.channeldata_current : STG_DestinationEnumNet.channeldata_voltage;
        }

        /// <summary>
        /// Updates only the DAC paths that appear in the dictionary; other paths keep their factor.
        /// Keys with no matching PathID are ignored. The shared DacLock serialises this with other
        /// users of Settings.DACs.
        /// </summary>
        public void SetDACAmplificationFactors(Dictionary<int, double> amplificationFactors)
        {
            //if DAC setting is changed within a running experient, this setting will be valid for all stimulus patterns which are ever set afterwards!!!
            lock (GalmeNex.StimulatorSettings.DacLock)
            {
                foreach (GalmeNex.DACSettings dac in Settings.DACs)
                {
                    if (amplificationFactors.ContainsKey(dac.PathID))
                    {
                        dac.AmplificationFactor = amplificationFactors[dac.PathID];
                    }
                }
            }
        }

        /// <summary>
        /// Generator 0 lists may hold only IDs below 144, and generator 1 lists only IDs from 144
        /// to 287. Even and odd lists map to Stim0 and Stim1 muxing, and the generator is implied
        /// by the ID range. Any failure leaves the DAC group map empty.
        /// </summary>
        public ResultTuple SetStimulationElectrodes(List<int> electrodeIDsStimulus0EvenDACs,
                                                    List<int> electrodeIDsStimulus0OddDACs,
                                                    List<int> electrodeIDsStimulus1EvenDACs,
                                                    List<int> electrodeIDsStimulus1OddDACs)
        {
            electrodeIDtoDacGroup.Clear();
            // Only IDs 0 to 287 are tested against the lists, so an ID outside that range does not
            // cause a failure in this loop.
            for (int i = 0; i < channelCount; i++)
            {
                if ((i >= 144) &&
                    (electrodeIDsStimulus0EvenDACs.Contains(i) ||
                     electrodeIDsStimulus0OddDACs.Contains(i))
                    )
                {
                    return ResultTuple.CreateFailTuple("Stimulator.SetStimulationElectrodes: selected channel ID is inaccessible to selected stimulator.");
                }
                if ((i < 144) &&
                    (electrodeIDsStimulus1EvenDACs.Contains(i) ||
                     electrodeIDsStimulus1OddDACs.Contains(i))
                    )
                {
                    return ResultTuple.CreateFailTuple("Stimulator.SetStimulationElectrodes: selected channel ID is inaccessible to selected stimulator.");
                }
            }

            // Non-short-circuit `|` runs all four assignments even after one reports a duplicate.
            // For example, electrode 5 in both generator 0 lists is added as Stim0, then found
            // again in the odd list, so the call returns true and the map is cleared.
            if (AssignElectrodesToDacGroups(electrodeIDsStimulus0EvenDACs, ElectrodeDacMuxEnumNet.eElectrodeDacMuxStim0) |
                AssignElectrodesToDacGroups(electrodeIDsStimulus0OddDACs,  ElectrodeDacMuxEnumNet.eElectrodeDacMuxStim1) |
                AssignElectrodesToDacGroups(electrodeIDsStimulus1EvenDACs, ElectrodeDacMuxEnumNet.eElectrodeDacMuxStim0) |
                AssignElectrodesToDacGroups(electrodeIDsStimulus1OddDACs,  ElectrodeDacMuxEnumNet.eElectrodeDacMuxStim1))
            {
                electrodeIDtoDacGroup.Clear();
                return ResultTuple.CreateFailTuple("Stimulator.SetStimulationElectrodes: Double selection of electrode for stimulation!");
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Adds each ID with the given group and returns true at the first ID already present. IDs
        /// added before that point stay in the map for the caller to clear.
        /// </summary>
        private bool AssignElectrodesToDacGroups(List<int> channelList, ElectrodeDacMuxEnumNet dacGroup)
        {
            foreach (var electrodeID in channelList)
            {
                if (!electrodeIDtoDacGroup.ContainsKey(electrodeID))
                {
                    electrodeIDtoDacGroup.Add(electrodeID, dacGroup);
                }
                else
                {
                    return true; //had a double assignemnt of electrode
                }
            }
            return false;
        }

        /// <summary>
        /// Builds per-electrode arrays indexed by electrode ID and sends them to the device. A
        /// mapped electrode gets its mux group, is enabled, gets dedicated mode if enabled in
        /// Settings, and gets blanking per BlankingEnabled. Map entries with IDs at or above
        /// NumberOfStimulationElectrodes are not written.
        /// </summary>
        protected override void DownloadConfigurationInternal()
        {
            ElectrodeDacMuxEnumNet[] electrodeMuxSelect = new ElectrodeDacMuxEnumNet[Settings.NumberOfStimulationElectrodes];
            bool[] enableElectrode = new bool[Settings.NumberOfStimulationElectrodes];

            ElectrodeModeEnumNet[] enableDedicatedStimCortex = new ElectrodeModeEnumNet[Settings.NumberOfStimulationElectrodes];
            bool[] enableBlanking = new bool[Settings.NumberOfStimulationElectrodes];

            for (int i = 0; i < Settings.NumberOfStimulationElectrodes; i++)
            {
                enableDedicatedStimCortex[i] = ElectrodeModeEnumNet.eElectrodeModeNone;

                if (electrodeIDtoDacGroup.ContainsKey(i))
                {
                    electrodeMuxSelect[i] = electrodeIDtoDacGroup[i]; //Multiplexer: on/off=Stim0/Stim1
                    enableElectrode[i] = true; // electrode enable
                    if (Settings.DedicatedStimulationEnabled)
                    {
                        enableDedicatedStimCortex[i] = ElectrodeModeEnumNet.eElectrodeModeDedicatedStim; // dedicated stimulation relay
                    }
                    enableBlanking[i] = Settings.BlankingEnabled;
                }

                // Well-scope blanking: index i is blanked when any recording electrode of the well
                // returned by GetWell(i) is in the map. Plate scope (the next branch) blanks every
                // index. Neither scope applies when BlankingEnabled is false.
                if (blankCompleteWell && !blankCompletePlate && Settings.BlankingEnabled)
                {
                    GalmeNex.InfoWell well = velvaVia.PlateHandler.Plate.GetWell(i);
                    if (well != null)
                    {
                        foreach (var el in well.RecordingElectrodes)
                        {
                            if (electrodeIDtoDacGroup.ContainsKey(el.ChannelID))
                            {
                                enableBlanking[i] = true;
                                break;
                            }
                        }
                    }
                }
                else if (blankCompletePlate && Settings.BlankingEnabled)
                {
                    enableBlanking[i] = true;
                }
            }

            // Other device types build the arrays but send nothing.
            if (DeviceType == VelvaVia.enDeviceType.MultiwellMEA)
            {
                SetElectrodeConfigurationMultiwellMea(electrodeMuxSelect, enableElectrode, enableDedicatedStimCortex, enableBlanking);
            }
            else if (DeviceType == VelvaVia.enDeviceType.MultiwellSysavik)
            {
                SetElectrodeConfigurationMultiwellSysavik(electrodeMuxSelect, enableElectrode, enableDedicatedStimCortex, enableBlanking);
            }
        }

        /// <summary>
        /// Sends mux, enable, mode and blanking in that order. Unlike the clear methods, it does
        /// not touch amplifier protection.
        /// </summary>
        private void SetElectrodeConfigurationMultiwellMea(ElectrodeDacMuxEnumNet[] electrodeDacMux, bool[] electrodeEnable, ElectrodeModeEnumNet[] dedicatedEnable, bool[] blankingEnable)
        {
            stimDevice.SetElectrodeDacMuxHsOnIfb(0, 0, electrodeDacMux);
            stimDevice.SetElectrodeEnableHsOnIfb(0, 0, electrodeEnable);
            stimDevice.SetElectrodeModeHsOnIfb(0, dedicatedEnable);
            stimDevice.SetBlankingEnableHsOnIfb(0, blankingEnable);
        }

        private void SetElectrodeConfigurationMultiwellSysavik(ElectrodeDacMuxEnumNet[] electrodeDacMux, bool[] electrodeEnable, ElectrodeModeEnumNet[] dedicatedEnable, bool[] blankingEnable)
        {
            stimDevice.SetElectrodeDacMuxHsOnScu((uint)headstageID, 0, 0, electrodeDacMux);
            stimDevice.SetElectrodeEnableHsOnScu((uint)headstageID, 0, 0, electrodeEnable);
            stimDevice.SetElectrodeModeHsOnScu((uint)headstageID, 0, dedicatedEnable);
            stimDevice.SetBlankingEnableHsOnScu((uint)headstageID, 0, blankingEnable);
        }

        /// <summary>
        /// Stores the three prolongation values, cast to uint (a negative int becomes a large
        /// value). From then on CreateSidebands uses them in both stimulation modes.
        /// </summary>
        public void SetStimulationSwitchExtensions(int bit0blankingSwitchExtension, int bit3stimulationSwitchExtension, int bit4stimulusSelectionSwitchExtension)
        {
            userDefinedBitProlongation = true;
            userDefinedBit0 = (uint)bit0blankingSwitchExtension;
            userDefinedBit3 = (uint)bit3stimulationSwitchExtension;
            userDefinedBit4 = (uint)bit4stimulusSelectionSwitchExtension;
        }

        /// <summary>
        /// Switches the whole device by StimulationMode. Any mode other than Current selects
        /// voltage.
        /// </summary>
        protected override void SetMode()
        {
            if (Settings.StimulationMode == GalmeNex.StimulatorSettings.enStimulationMode.Current)
            {
                stimDevice.SetCurrentMode();
            }
            else
            {
                stimDevice.SetVoltageMode();
            }
        }

        /// <summary>
        /// Records type and headstage, then maps generators headstageID*2 and headstageID*2+1 to
        /// the trigger; headstage 1 gives IDs 2 and 3. Other types map none. StimulatorIDs is
        /// copied from stimulatorIDs after that mapping call.
        /// </summary>
        internal void SetDeviceType(VelvaVia.enDeviceType deviceType, int headstageID = 0)
        {
            DeviceType = deviceType;
            this.headstageID = headstageID;
            switch (deviceType)
            {
                case VelvaVia.enDeviceType.MultiwellMEA:
                    SetStimulusGeneratorsToTrigger(new List<int>{ headstageID * 2, headstageID * 2 + 1}); //device has 2 stimulators, ID = 0,1
                    break;
                case VelvaVia.enDeviceType.MultiwellSysavik:
                    SetStimulusGeneratorsToTrigger(new List<int>{ headstageID * 2, headstageID * 2 + 1}); //device has 2 stimulators per headstage
                    break;
                default:
                    SetStimulusGeneratorsToTrigger(new List<int>()); //no mapping
                    break;
            }
            // Marks the DAC path count as unknown. InitializeInternal reads the real value from
            // the connected device.
            Settings.NumberOfHardwareDacPaths = -1; //has to be retrieved after connection
            Settings.StimulatorIDs = stimulatorIDs.ToArray(); 
        }
    }
}
