/*
 * Controls an LED (opto) multiwell stimulator on top of the shared stimulator base class. The
 * constructor sets up provisional settings and a 96-well, 3-LED layout. `InitializeInternal` then
 * queries the device for timing, current, memory and LED count, and picks one of three layouts
 * (72, 288 or 96 LEDs), setting sync IDs, trigger mapping and per-LED info. Any other count fails.
 * `SetStimulationLeds` fills the electrode-to-group map, and `DownloadConfigurationInternal` uses
 * that map to enable exactly the mapped electrodes on DAC path A; `CleanUp` disables all of them.
 * `LastStimulusConfiguration` keeps one entry per LED ID: it is rebuilt on initialization and on
 * clear, and updated by `CacheLastConfiguration`.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.DataStream;
using Branelor.Usb;
using Branelor.UsbUpdateNetDll;
using GalmeNex;

namespace VelvaVia
{
    public class LedStimulator : BaseStimulator, ILedStimulator
    {
        public InfoLedStimulator StimulatorInfo { get; }
        /// <summary>
        /// Bit index of the sync signal within a sideband word, so a sync step gets the value `1
        /// &lt;&lt; 0`, which is 1.
        /// </summary>
        private const int sideBandBitForSyncChannel = 0;

        // Dictionary that remembers the last stimulus configuration
        public Dictionary<int, StimulusConfiguration> LastStimulusConfiguration { get; }

        // Map of the electrode ID to DAC group
        private Dictionary<int, int> electrodeIDtoDacGroup = new Dictionary<int, int>();

        public LedStimulator(VelvaVia velvaVia)
            : base(velvaVia, VelvaVia.enDeviceType.MultiwellLedStim)
        {
            StimulatorInfo = new InfoLedStimulator();
            Settings = new StimulatorSettings(StimulatorInfo.StimulatorPlate);
            // Has to be set here, otherwise the syncing does not work
            Settings.MemorySizePerStimulator = 100;
            // A provisional layout; `InitializeInternal` replaces it according to the LED count
            // the device reports.
            StimulatorInfo.Initialize96Well3Leds();
            LastStimulusConfiguration = new Dictionary<int, StimulusConfiguration>();
        }

        protected override bool InitializeInternal()
        {
            // Download the trigger
            DownloadTrigger();

            MapTrigger();

            // We have to stop the generator if something is still going on on it
            stimDevice.SendStop(uint.MaxValue);

            // Get the Firmware version
            GetFirmwareVersions();

            // Replaces the constructor's settings, including the placeholder memory size of 100,
            // which is then overwritten with the device's value a few lines below.
            Settings = new StimulatorSettings(StimulatorInfo.StimulatorPlate);

            Settings.StimulationMode = StimulatorSettings.enStimulationMode.Current;

            // Set the sample time
            Settings.Tick = 1000000 / (int)stimDevice.GetOutputRate();
            Settings.CurrentRange = (long)stimDevice.GetCurrentRangeInNanoAmp(0);
            Settings.CurrentResolution = stimDevice.GetCurrentResolutionInNanoAmp(0);
            Settings.MemorySizePerStimulator = (int)stimDevice.GetAvailableMemory();
            Settings.MemorySizePerSideBand = Settings.MemorySizePerStimulator;
            // The stimulator has some problems reading its memory too close to its limit, so we
            // reserve the last 5% for other values. 
           StimulatorInfo.MaxPulseRepeats = (int)(stimDevice.GetAvailableMemory() / 8.0 * 0.95);
            var totalMemory = stimDevice.GetTotalMemory();

            Settings.NumberOfHardwareDacPaths = (int)stimDevice.GetNumberOfHWDACPaths();
            StimulatorInfo.NumLeds = (int)stimDevice.GetNumberOfStimulationElectrodes();
            Settings.NumberOfStimulationElectrodes = StimulatorInfo.NumLeds;
            // The 72-LED layout uses three sync IDs and puts generators 0 to 2 on the trigger. LED
            // details come from the device.
            if(StimulatorInfo.NumLeds == 72)
            {
                StimulatorInfo.Initialize24Well();
                syncIDs.Clear();
                syncIDs.AddRange(new[] { 0, 1, 2 });
                SetStimulusGeneratorsToTrigger(new List<int> { 0, 1, 2 });
                ReadOutLedSettingsFromDevice();
            }
            else if (StimulatorInfo.NumLeds == 288)
            {
                StimulatorInfo.Initialize96Well3Leds();
                syncIDs.Clear();
                syncIDs.Add(0);
                ReadOutLedSettings96Well();
            }
            else if (StimulatorInfo.NumLeds == 96)
            {
                StimulatorInfo.Initialize96Well1Leds();
                syncIDs.Clear();
                syncIDs.Add(0);
                SetStimulusGeneratorsToTrigger(new List<int> { 0 });
                ReadOutLedSettingsFromDevice();
            }
            else
            {
                // An unsupported count signals an error, clears the device and returns false.
                // `LastStimulusConfiguration` is left unchanged in this case.
                var message = $"Stimulator.Initialize(): Detected {StimulatorInfo.NumLeds} LEDs, supported are {72}, {96} and {288}";
                SignalError(message, enStimulatorError.Unknown);
                CleanUp();
                return false;
            }
            // Rebuilt from the LED list just read. `Add` throws if two LEDs share an ID.
            LastStimulusConfiguration.Clear();
            foreach (var led in StimulatorInfo.Leds)
            {
                LastStimulusConfiguration.Add(led.ID, new StimulusConfiguration());
            }
            // Also runs on success, so the device starts with every electrode disabled and no
            // stimulus or sync definitions loaded.
            CleanUp();

            return true;
        }

        protected override void CleanUp()
        {
            ClearElectrodeConfiguration();
            ClearStimulusDefinitionsFromStg();
            ClearSyncSignalsFromStg();
        }

        /// <summary>
        /// Clears the electrode configuration from the stimulator
        /// </summary>
        protected override void ClearElectrodeConfigurationInternal()
        {
            for (var i = 0; i < StimulatorInfo.NumLeds; i++)
            {
                // Disables indices 0 to `NumLeds - 1` on path A, whatever `electrodeIDtoDacGroup`
                // holds.
                stimDevice.SetElectrodeEnableHsOnIfb((uint)(i), (uint)Branelor.Usb.STG_DacPathEnumNet.A, false);
            }
        }

        protected override void ClearLastStimulusConfiguration()
        {
            LastStimulusConfiguration.Clear();
            foreach (var led in StimulatorInfo.Leds)
            {
                // The indexer is used here, but after `Clear` the result matches initialization:
                // one fresh configuration per LED ID.
                LastStimulusConfiguration[led.ID] = new StimulusConfiguration();
            }
        }

        protected override void SetTriggerSource(int stimulatorID)
        {
            // do nothing, it's done by the mapper
        }

        #region Stimulation

        /// <summary>
        /// Only the sync bits are returned, paired with the step durations. For example, steps
        /// (100, Sync) and (0, Sync) give sideBands [1, 0] and durations [100, 0], because a
        /// zero-length step never carries sync.
        /// </summary>
        protected override (int[] sideBands, ulong[] durations) CreateSidebandsFromConfig(List<StimulatorSettings.SyncBlankingStep> syncBlankingMarker)
        {
            var syncBits = new int[syncBlankingMarker.Count];
            var blankingBits = new int[syncBlankingMarker.Count];
            var durations = new ulong[syncBlankingMarker.Count];
            for (var i = 0; i < syncBlankingMarker.Count; i++)
            {
                if ((syncBlankingMarker[i].Duration != 0) && syncBlankingMarker[i].Sync)
                {
                    syncBits[i] = 1 << sideBandBitForSyncChannel;
                }
                else
                {
                    syncBits[i] = 0;
                }
                blankingBits[i] = syncBlankingMarker[i].Blanking ? 1 : 0;
                durations[i] = (ulong)syncBlankingMarker[i].Duration;
            }
            return (syncBits, durations);
        }


        #endregion

        #region Led Info 

        /// <summary>
        /// Sets the LEDs, which are used for the current stimulation. Only works if one stimulator is enabled.
        /// </summary>
        /// <returns>whether the setting was successful or not</returns>
        public bool SetStimulationLeds(Dictionary<int, List<int>> stimulationElectrodes)
        {
            // Each call replaces the previous assignment instead of adding to it.
            electrodeIDtoDacGroup.Clear();
            var stimulationFailed = false;
            foreach (var id in stimulationElectrodes.Keys)
            {
                // IDs with no LED info are skipped without counting as a failure.
                if (StimulatorInfo.GetLedInfo(id) == null)
                    continue;
                // Because of `|=`, the remaining IDs are still processed after a conflict, but any
                // conflict empties the whole map at the end. For example, {0: [5, 6], 1: [6]}
                // conflicts on channel 6, returns false and leaves no electrode mapped.
                stimulationFailed |= AssignElectrodesToDacGroups(stimulationElectrodes[id], id);
            }
            if (stimulationFailed)
                electrodeIDtoDacGroup.Clear();
            return !stimulationFailed;
        }

        /// <summary>
        /// Retrieves the module firmware versions.  
        /// </summary>
        public void GetFirmwareVersions()
        {
            // Cleared first, so a device exception part-way through leaves only the entries read
            // so far. In that case the serial number is not updated.
            StimulatorInfo.FirmwareVersions.Clear();
            try
            {
                var numVersions = stimDevice.GetVersion().GetNumEntries();
                for (uint i = 0; i < numVersions; i++)
                {
                    var dstName = stimDevice.GetVersion().GetDestinationName(i);
                    // The "PIC" destination is stored under the key "PIC32"; every other name is
                    // kept as the device reports it.
                    if (dstName == "PIC")
                    {
                        dstName = "PIC32";
                    }
                    StimulatorInfo.FirmwareVersions[dstName] = stimDevice.GetVersion().GetVersionString(i);
                }
                StimulatorInfo.SerialNumber = stimDevice.SerialNumber;
            }
            catch (CUsbExceptionNet)
            {
                // if this call crashes, its not our problem, so we don't really care
            }
            catch (SEHException)
            {
                // if this call crashes, its not our problem, so we don't really care
            }
        }

        /// <summary>
        /// Returns true (a conflict) at the first channel that is already mapped, including a
        /// channel repeated within the same list. Channels of this list added before that point
        /// stay in the map until the caller clears it.
        /// </summary>
        private bool AssignElectrodesToDacGroups(List<int> channelList, int dacGroup)
        {
            foreach (var channel in channelList)
            {
                if (!electrodeIDtoDacGroup.ContainsKey(channel))
                {
                    electrodeIDtoDacGroup.Add(channel, dacGroup);
                    continue;
                }
                return true;
            }
            return false;
        }

        protected override void DownloadConfigurationInternal()
        {
            for(var i = 0; i < Settings.NumberOfStimulationElectrodes; i++)
            {
                // Electrode i is enabled only if some ID claimed it. Mapped channels at or beyond
                // `NumberOfStimulationElectrodes` are never enabled.
                stimDevice.SetElectrodeEnableHsOnIfb((uint)(i), (uint)Branelor.Usb.STG_DacPathEnumNet.A, electrodeIDtoDacGroup.ContainsKey(i));
            }
        }

        protected override STG_DestinationEnumNet GetStimulusDestination() => STG_DestinationEnumNet.Opto;
        

        protected override void CacheLastConfiguration(int stimulusID, StimulusConfiguration config)
        {
            // Adds the ID if it is new, otherwise overwrites it, so there is always at most one
            // cached configuration per stimulus ID.
            LastStimulusConfiguration[stimulusID] = config;
        }

        internal bool CheckForFirmwareUpdate(string firmwarePath)
        {
            bool activated = false;
            using (var FirmwareSupport = new CheckForFirmwareUpdate(stimDevice))
            {
                FirmwareSupport.SetFirmwarePath(firmwarePath);
                FirmwareSupport.GetNewFirmwareFromIniFile();
                if (FirmwareSupport.CheckFirmwareUpdateNeeded())
                {
                    // The update status is raised only around the actual update. The method
                    // returns true only when an update was needed and then carried out.
                    velvaVia.SetFirmwareUpdateStatus(true);
                    FirmwareSupport.DoFirmwareUpdate(true);
                    velvaVia.SetFirmwareUpdateStatus(false);
                    activated = true;
                }
            }
            return activated;
        }

        private void ReadOutLedSettingsFromDevice()
        {
            // When the device is not connected, nothing is read and the existing LED list is kept.
            if (stimDevice.IsConnected())
            {
                var optoStim = new CMultiwellOptoStimFunctionNet(stimDevice);
                StimulatorInfo.Leds.Clear();
                // One LED per entry in `stimulatorIDs`. The color name is title-cased with the
                // invariant culture, for example "blue" becomes "Blue".
                foreach (var id in stimulatorIDs)
                {
                    var led = new InfoLed(id);
                    var ledId = (ushort) id;
                    led.Name = System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(optoStim.GetColorStr(ledId));

                    var rgb = optoStim.GetColorRgb(ledId);
                    // The device packs the color as 0xRRGGBB, and each byte cast keeps the low 8
                    // bits. For example, 0xFF8000 gives 255, 128, 0.
                    led.Color[0] = (byte)(rgb >> 16);
                    led.Color[1] = (byte)(rgb >> 8);
                    led.Color[2] = (byte) rgb;

                    // Microamp values are scaled by 1000 to nanoamps, for example 70000 µA becomes
                    // 70000000.
                    led.MaxContinuousCurrent = optoStim.GetPermanentCurrentInMicroAmp(ledId) * 1000L;
                    led.MaxCurrent = optoStim.GetAbsMaxCurrentInMicroAmp(ledId) * 1000L;
                    led.MaxDutyCycleForMaxCurrent = (int)optoStim.GetMaxDutyCycleHighCurrent(ledId);
                    led.Wavelength = (int) optoStim.GetWaveLengthInNanometer(ledId);
                    led.MaxDurationForMaxCurrent = (long) optoStim.GetMaxDurationHighCurrentInMicroSec(ledId);
                    led.MinCurrent = (long)stimDevice.GetCurrentResolutionInNanoAmp((uint)led.ID);
                    // Locations are set only for one or three IDs. With three IDs, an ID outside 0
                    // to 2 gets no location, and so does any other ID count.
                    if (stimulatorIDs.Count == 1)
                    {
                        led.Location = new Location(0, 0);
                    }
                    else if (stimulatorIDs.Count == 3)
                    {
                        switch (id)
                        {
                            case 0:
                                led.Location = new Location(0, 1);
                                break;
                            case 1:
                                led.Location = new Location(1, 2);
                                break;
                            case 2:
                                led.Location = new Location(1, 0);
                                break;
                        }
                    }
                    StimulatorInfo.Leds.Add(led);
                }
            }
        }

        private void ReadOutLedSettings96Well()
        {
            if (stimDevice.IsConnected())
            {
                // In this layout only `MaxCurrent` and `MinCurrent` come from the device per LED
                // ID; the other values are fixed. The nanoamp current values match the scaling
                // used for device-read LEDs, so 70000000 is 70 mA.
                var ledId = (ushort)0;
                var led1 = new InfoLed(ledId);
                led1.Name = "Red";
                led1.Color[0] = 255;
                led1.Color[1] = 0;
                led1.Color[2] = 0;
                led1.Wavelength = 626;
                led1.MaxCurrent = (long)stimDevice.GetCurrentRangeInNanoAmp((uint)led1.ID);
                led1.MaxContinuousCurrent = 70000000; // Fixed value
                led1.MaxDurationForMaxCurrent = 1000; // Fixed value :
                led1.MaxDutyCycleForMaxCurrent = 10;
                led1.MinCurrent = (long)stimDevice.GetCurrentResolutionInNanoAmp((uint)led1.ID);
                led1.Location = new Location(1, 1);

                ledId = (ushort)1;
                var led2 = new InfoLed(ledId);
                led2.Name = "Green";
                led2.Color[0] = 0;
                led2.Color[1] = 255;
                led2.Color[2] = 0;
                led2.Wavelength = 525;
                led2.MaxCurrent = (long) stimDevice.GetCurrentRangeInNanoAmp((uint) led2.ID);
                led2.MaxContinuousCurrent = 30000000; // Fixed value
                led2.MaxDurationForMaxCurrent = 1000; // Fixed value :
                led2.MaxDutyCycleForMaxCurrent = 10;
                led2.MinCurrent = (long) stimDevice.GetCurrentResolutionInNanoAmp((uint) led2.ID);
                led2.Location = new Location(0,2);

                ledId = (ushort)2;
                var led3 = new InfoLed(ledId);
                led3.Name = "Blue";
                led3.Color[0] = 0;
                led3.Color[1] = 0;
                led3.Color[2] = 255;
                led3.Wavelength = 470;
                led3.MaxCurrent = (long)stimDevice.GetCurrentRangeInNanoAmp((uint)led3.ID);
                led3.MaxContinuousCurrent = 30000000; // Fixed value
                led3.MaxDurationForMaxCurrent = 1000; // Fixed value :
                led3.MaxDutyCycleForMaxCurrent = 10;
                led3.MinCurrent = (long)stimDevice.GetCurrentResolutionInNanoAmp((uint)led3.ID);
                led3.Location = new Location(0,0);
                // The list is replaced only after all three LEDs are built, so a device exception
                // above leaves the previous list in place.
                StimulatorInfo.Leds.Clear();
                StimulatorInfo.Leds.Add(led1);
                StimulatorInfo.Leds.Add(led2);
                StimulatorInfo.Leds.Add(led3);
            }
        }

        #endregion Led info   
    }
}
