using System;
using System.Collections.Generic;

namespace GalmeNex
{
    public class StimulatorSettings
    {
        /// <summary>
        /// Used to lock all kind of access on the internal dacs structure.
        /// </summary>
        public static readonly Object DacLock = new Object();

        /// <summary>
        /// DACValue is stored as given and is not checked against a range.
        /// </summary>
        public class StimulusStep
        {
            public int DACValue { get; set; }

            /// <summary>
            /// Duration of the stimulus step in microseconds.
            /// </summary>
            public long Duration { get; set; }

            /// <param name="dacValue"></param>
            /// <param name="duration"></param>
            public StimulusStep(int dacValue, long duration)
            {
                DACValue = dacValue;
                Duration = duration;
            }
        }

        public class SyncBlankingStep
        {
            public bool Sync { get; set; }

            public bool Blanking { get; set; }

            /// <summary>
            /// Duration of the sync pulse step in microseconds.
            /// </summary>
            public long Duration { get; set; }

            /// <param name="sync"></param>
            /// <param name="blanking"></param>
            /// <param name="duration"></param>
            public SyncBlankingStep(bool sync, bool blanking, long duration)
            {
                Sync = sync;
                Blanking = blanking;
                Duration = duration;
            }
        }

        /// <summary>
        /// Tick in µs.
        /// </summary>
        public int Tick { get; set; }

        #region Fields

        private InfoPlate plateInfo;
        /// <summary>
        /// The current stimulator IDs.
        /// </summary>
        private int[] stimulatorIDs;

        #endregion

        #region Constructors
        /// <summary>
        /// Creates a default setting for the stimulator.
        /// </summary>
        /// <param name="infoPlate">Info about Plate Type.</param>
        public StimulatorSettings(InfoPlate infoPlate)
        {
            // DACs must exist before the properties below are set, because their setters call
            // InitializeDACs.
            this.DACs = new List<DACSettings>();
            this.StimulatorIDs = new int[] { 0, 1 };
            // plateInfo is assigned after StimulatorIDs; its setter has already run
            // InitializeDACs, and that call ran while plateInfo was still null.
            this.plateInfo = infoPlate;
            this.Tick = 20;
            // Default for MWM#-96 and FB-MEA Plate.
            this.NumberOfStimulationElectrodes = 288;
            // With 288 electrodes and 48 paths, each DAC pair covers 2 * 288 / 48 = 12 channels.
            this.NumberOfHardwareDacPaths = 48;
            this.CurrentRange = 1500 * 1000; // 1.5 mA
            this.CurrentResolution = 50; // 50 nA
            this.VoltageRange = 12 * 1000 * 1000; // 12 V
            this.VoltageResolution = 571; // 571 µV
            this.BlankingEnabled = true;
            this.DedicatedStimulationEnabled = false;
            
            // Setting the mode rebuilds the DACs once more, now with the final defaults.
            this.StimulationMode = StimulatorSettings.enStimulationMode.Voltage;

            // At the end of the constructor call the method to initialize with the default DACs.
            lock (DacLock)
            {
                InitializeDACs();
            }
            // A plate reset rebuilds the DAC assignments for the new plate.
            plateInfo.EvtReset += OnInfoPlateEvtReset;
            return;
        }
        #endregion

        #region DAC Methods

        /// <summary>
        /// Initialize the internal DAC list.
        /// </summary>
        private void InitializeDACs()
        {
            // Clear the internal dac list.
            DACs.Clear();

            // No DACs are available if the number of refresh rate yet unknown (i.e. no stimulation unit available at all)
            if (NumberOfHardwareDacPaths == -1)
                return;

            // A single hardware path gets one DAC that drives every stimulation electrode.
            if (NumberOfHardwareDacPaths == 1)
            {
                InitializeDacsMultiwellSysavik();
            }
            else
            {
                // If we have anoutput for each electrode we can address each electrode separately and there is no need to
                // divide them into halves which are controled by the same dac.
                int electrodesPerDAC = NumberOfHardwareDacPaths == 0 ? 0 : 2 * NumberOfStimulationElectrodes / NumberOfHardwareDacPaths;

                // Create DAC settings for each dac.
                InitializeDacsMultiwellMea(electrodesPerDAC);
            }
        }

        private void InitializeDacsMultiwellSysavik()
        {
            // The path ID and the stimulator ID both come from the first stimulator.
            var dac = new DACSettings(StimulatorIDs[0], StimulatorIDs[0]);
            if (StimulationMode == enStimulationMode.Voltage)
            {
                dac.AmplificationFactor = 1.0;
            }
            for (int ch = 0; ch < NumberOfStimulationElectrodes; ch++)
            {
                dac.AssignedChIDs.Add(ch);
                // Channels with no well add no well ID.
                if (plateInfo.GetWell(ch) != null)
                {
                    int wellID = plateInfo.GetWell(ch).ID;
                    if (!dac.AssignedWellIDs.Contains(wellID))
                        dac.AssignedWellIDs.Add(wellID);
                }
            }
            DACs.Add(dac);
        }

        private void InitializeDacsMultiwellMea(int electrodesPerDAC)
        {
            // Each loop creates path p and path p+1 together, so an odd path count creates one
            // path beyond that count.
            for (int p = 0; p < NumberOfHardwareDacPaths; p += 2)
            {
                // The first half of the paths goes to stimulator 0 and the second half to
                // stimulator 1; with 48 paths, paths 0 to 23 use StimulatorIDs[0].
                int curStimID = p < NumberOfHardwareDacPaths / 2 ? StimulatorIDs[0] : StimulatorIDs[1];
                DACSettings primaryDAC = new DACSettings(p, curStimID);
                DACSettings secondaryDAC = new DACSettings(p + 1, curStimID);
                if (StimulationMode == enStimulationMode.Voltage)
                {
                    primaryDAC.AmplificationFactor = 1.0;
                    // In voltage mode the pair is driven in opposite polarity.
                    secondaryDAC.AmplificationFactor = -1.0;
                }
                else
                {
                    // In current mode each path of the pair carries half, 0.5 + 0.5.
                    primaryDAC.AmplificationFactor = 0.5;
                    secondaryDAC.AmplificationFactor = 0.5;
                }
                for (int e = 0; e < electrodesPerDAC; e++)
                {
                    // Pair p/2 covers a contiguous block of channels; with 12 per pair, paths 2
                    // and 3 cover channels 12 to 23.
                    int ch = e + p / 2 * electrodesPerDAC;
                    primaryDAC.AssignedChIDs.Add(ch);
                    secondaryDAC.AssignedChIDs.Add(ch);
                    if (plateInfo.GetWell(ch) != null)
                    {
                        int wellID = plateInfo.GetWell(ch).ID;
                        if (!primaryDAC.AssignedWellIDs.Contains(wellID))
                            primaryDAC.AssignedWellIDs.Add(wellID);
                        if (!secondaryDAC.AssignedWellIDs.Contains(wellID))
                            secondaryDAC.AssignedWellIDs.Add(wellID);
                    }
                }
                DACs.Add(primaryDAC);
                DACs.Add(secondaryDAC);
            }
        }

        /// <summary>
        /// InfoPlate eventhandler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnInfoPlateEvtReset(object sender, EventArgs e)
        {
            // This event usually happenes in the user interface thread, therefor we lock it so the comm thread won't use the dac structure in the middle of everything.
            lock (DacLock)
            {
                // Save all pre existing amplification factors
                Dictionary<int, double> ampFactors = new Dictionary<int, double>();
                // Path IDs must be unique here, because Add throws on a repeated key.
                foreach (var dac in DACs)
                {
                    ampFactors.Add(dac.PathID, dac.AmplificationFactor);
                }
                
                // The sender must be an InfoPlate, or this cast throws.
                plateInfo = (InfoPlate)sender;
                InitializeDACs();
                foreach (var dac in DACs)
                {
                    // This lookup throws if the rebuild creates a path ID that did not exist
                    // before, for example after the path count was raised.
                    dac.AmplificationFactor = ampFactors[dac.PathID];
                }
            }
        }

        /// <summary>
        /// Retrieve a list with PathIDs used in this Experiment
        /// </summary>
        /// <param name="wellID"></param>
        /// <returns></returns>
        public List<Int32> GetDacIDs(int wellID)
        {
            // Returns an empty list when no DAC is assigned to the well.
            List<int> dacIDs = new List<int>();
            lock (DacLock)
            {
                foreach (DACSettings dac in DACs)
                {
                    if (dac.AssignedWellIDs.Contains(wellID))
                        dacIDs.Add(dac.PathID);
                }
            }
            return dacIDs;
        }

        /// <summary>
        /// Retrive a list with WellIDs associated with a Stimulationchannel(PathID)
        /// </summary>
        /// <param name="dacID"></param>
        /// <returns></returns>
        public List<Int32> GetWellIDs(int dacID)
        {
            List<int> wellIDs = new List<int>();
            lock (DacLock)
            {
                foreach (DACSettings dac in DACs)
                {
                    if (dac.PathID == dacID)
                    {
                        foreach (int wellID in dac.AssignedWellIDs)
                        {
                            if (!wellIDs.Contains(wellID))
                                wellIDs.Add(wellID);
                        }
                        // Only the first DAC with this path ID is read.
                        break;
                    }
                }
            }
            return wellIDs;
        }

        #endregion

        public enum enStimulationMode
        {
            /// <summary>
            /// Voltage stimulation
            /// </summary>
            Voltage = 0,

            /// <summary>
            /// Current stimulation
            /// </summary>
            Current = 1
        }

        /// <summary>
        /// Determines the maximum number of electrodes controlled by the same DAC.
        /// </summary>
        /// <remarks>Since version 1.1.7 We restricted the maximum to 2</remarks>
        public const int MaximumNumberOfElectrodesPerDAC = 2;

        #region Properties

        /// <summary>
        /// Determines whether voltage or current stimulation mode should be used.
        /// </summary>
        private enStimulationMode stimulationMode;
        public StimulatorSettings.enStimulationMode StimulationMode
        {
            get { return stimulationMode; }
            set
            {
                // The mode is stored before the rebuild, because InitializeDACs reads it to choose
                // the amplification factors.
                stimulationMode = value;
                lock (DacLock)
                {
                    InitializeDACs();
                }
                return;
            }
        }

        /// <summary>
        /// Gets or sets whether the stimulus voltage range can be used by the device.
        /// </summary>
        public bool HasVoltageMode { get; set; }
        /// <summary>
        /// Gets or sets whether the stimulus current range can be used by the device.
        /// </summary>
        public bool HasCurrentMode { get; set; }

        /// <summary>
        /// Gets or sets the selected current range in nano amperes.
        /// </summary>
        public long CurrentRange { get; set; }
        /// <summary>
        /// Gets or sets the selected current resolution in picoamperes.
        /// </summary>
        public int CurrentResolution { get; set; }

        /// <summary>
        /// Gets or sets the selected voltage range in microvolts.
        /// </summary>
        public long VoltageRange { get; set; }
        /// <summary>
        /// Gets or sets the selected voltage resolution in micro volts.
        /// </summary>
        public int VoltageResolution { get; set; }

        /// <summary>
        /// Gets or sets whether blanking is enabled
        /// </summary>
        public bool BlankingEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether dedicated stimulation will be enabled by default in new experiments.
        /// </summary>
        public bool DedicatedStimulationEnabled { get; set; }

        /// <summary>
        /// Gets or sets StimulatorIDs, a reference to stimulatorIDs.
        /// </summary>
        public int[] StimulatorIDs
        {
            get { return stimulatorIDs; }
            set
            {
                stimulatorIDs = value;
                lock (DacLock)
                {
                    InitializeDACs();
                }
                return;
            }
        }
     
        /// <summary>
        /// Returns an array of <see cref="DACSettings"/> objects.
        /// </summary>
        public List<DACSettings> DACs { get; }

        /// <summary>
        /// Gets or sets the number of stimulation electrodes.
        /// </summary>
        public int NumberOfStimulationElectrodes
        {
            get { return channelCount; }
            set
            {
                // Negative values are ignored, and the DACs are left unchanged.
                if (value >= 0)
                {
                    // Store new channel count.
                    channelCount = value;

                    // Update the DACs
                    lock (DacLock)
                    {
                        this.InitializeDACs();
                    }
                }
                return;
            }
        }
        private int channelCount;

        /// <summary>
        /// Gets or sets the number of DAC paths being offered by the hardware.
        /// </summary>
        public int NumberOfHardwareDacPaths
        {
            get { return dacCount; }
            set
            {
                // Store new DAC count.
                dacCount = value;

                // Update our DAC information.
                lock (DacLock)
                {
                    this.InitializeDACs();
                }
            }
        }
        /// <summary>
        /// Specifies the number of DAC paths on the hardware.
        /// </summary>
        private int dacCount;


       public int MemorySizePerStimulator
        {
            get;
            set;
        }

        public int MemorySizePerSideBand
        {
            get;
            set;
        }
        #endregion
    }
}
