using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DeviceTools
{
    /// <summary>
    /// Class representing the various AD converter signals available for a specific MEA device.
    /// </summary>
    public class AdcChannelGroup
    {
        /// <summary>
        /// Gets or sets the number of channels for this ADC channel group.
        /// </summary>
        /// <value>The number of channels.</value>
        public int NumberOfChannels { get; internal set; }

        /// <summary>
        /// Gets the dictionary containing information about the various channels and whether they are enable/disabled.
        /// </summary>
        /// <value>The hardware channel states.</value>
        internal Dictionary<int, bool> HardwareChannelStates { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdcChannelGroup"/> class.
        /// </summary>
        public AdcChannelGroup()
        {
            // Every group starts with an empty map, so until one of the init methods runs each
            // query reports no channels and IsChannelEnabled returns false for any ID.
            HardwareChannelStates = new Dictionary<int, bool>();
        }

        /// <summary>
        /// Sets the hardware id for this channel group, starting at the specified value.
        /// </summary>
        /// <param name="startChannel">The start channel.</param>
        internal void SetHwChannelIDs(int startChannel)
        {
            // Clearing first makes repeated calls replace the ID range instead of failing on
            // duplicate keys from the previous layout.
            HardwareChannelStates.Clear();
            // NumberOfChannels must be set before this call; a zero or negative count leaves the
            // group empty.
            for (int i = 0; i < NumberOfChannels; i++)
            {
                // IDs are consecutive from startChannel and start out enabled, e.g. start 60 with
                // 4 channels gives 60..63, all true.
                HardwareChannelStates.Add(startChannel + i, true);
            }
        }

        /// <summary>
        /// Checks if provided channel with hardware id is enable.
        /// </summary>
        /// <param name="hardwareID">The hardware ID.</param>
        /// <returns></returns>
        public bool IsChannelEnabled(int hardwareID)
        {
            // An ID that is not in this group reads as disabled instead of throwing.
            return HardwareChannelStates.ContainsKey(hardwareID) && HardwareChannelStates[hardwareID];
        }

        /// <summary>
        /// Sets the provided channel with hardware id HW to enable.
        /// </summary>
        /// <param name="hardwareID">The hardware ID.</param>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        public void EnableChannel(int hardwareID, bool enable)
        {
            // The indexer adds an ID that is not yet present, so this can grow the group without
            // updating NumberOfChannels.
            HardwareChannelStates[hardwareID] = enable;
        }

        /// <summary>
        /// Gets all available hardware IDS.
        /// </summary>
        /// <returns></returns>
        public List<int> GetAvailableHardwareIDs()
        {
            // This returns a copy of the keys, so changing the list does not touch the group.
            return new List<int>(HardwareChannelStates.Keys);
        }

        /// <summary>
        /// Returns true, if channel with provided hardware id exists.
        /// </summary>
        /// <param name="hardwareID">The hardware ID.</param>
        /// <returns></returns>
        public bool ContainsChannel(int hardwareID)
        {
            return HardwareChannelStates.ContainsKey(hardwareID);
        }

        // returns all enabled hardware IDs
        public List<int> GetSelectedHardwareIDs()
        {
            // Disabled channels are filtered out, and the order follows the dictionary's
            // enumeration.
            return HardwareChannelStates.Where(i => i.Value).Select(i => i.Key).ToList();
        }
    }

    /// <summary>
    /// Class containing all channel groups for a specific MEA device.
    /// </summary>
    public class AdcChannelGroups
    {
        /// <summary>
        /// Helper enum for manipulating data in other groups.
        /// </summary>
        public enum EnChannelGroup
        {
            /// <summary>
            /// The order here need not match the ID order; IDs are laid out by the order of the
            /// init calls.
            /// </summary>
            Electrode,
            Analog,
            Digital,
            Feedback,
            StgSideband,
            ScuStgSideband,
            Quality,
            Gyro,
            Acc,
            OptoStim
        }

        /// <summary>
        /// Gets the total number of channels, that is all channels of all groups.
        /// </summary>
        /// <value>The total number channels.</value>
        public int TotalNumberOfChannels
        {
            get
            {
                // This sum includes the TBSi quality group, which the enum lookup does not cover.
                return ElectrodeChannelGroup.NumberOfChannels +
                       AnalogChannelGroup.NumberOfChannels +
                       DigitalChannelGroup.NumberOfChannels +
                       FeedbackChannelGroup.NumberOfChannels +
                       StgChannelGroup.NumberOfChannels +
                       ScuStgChannelGroup.NumberOfChannels +
                       QualityChannelGroup.NumberOfChannels +
                       GyroChannelGroup.NumberOfChannels +
                       AccChannelGroup.NumberOfChannels +
                       OptoStimChannelGroup.NumberOfChannels +
                       TbsiQualityChannelGroup.NumberOfChannels;
            }
        }

        /// <summary>
        /// Gets the electrode channel group.
        /// </summary>
        /// <value>The electrode channel group.</value>
        public AdcChannelGroup ElectrodeChannelGroup { get; }

        /// <summary>
        /// Gets the analog channel group.
        /// </summary>
        /// <value>The analog channel group.</value>
        public AdcChannelGroup AnalogChannelGroup { get; private set; }

        /// <summary>
        /// Gets the digital channel group.
        /// </summary>
        /// <value>The digital channel group.</value>
        public AdcChannelGroup DigitalChannelGroup { get; private set; }

        /// <summary>
        /// Gets the feedback channel group.
        /// </summary>
        /// <value>The feedback channel group.</value>
        public AdcChannelGroup FeedbackChannelGroup { get; private set; }

        /// <summary>
        /// Gets the STG channel group.
        /// </summary>
        /// <value>The STG channel group.</value>
        public AdcChannelGroup StgChannelGroup { get; private set; }

        /// <summary>
        /// Gets the SCU STG channel group.
        /// </summary>
        /// <value>The SCU STG channel group.</value>
        public AdcChannelGroup ScuStgChannelGroup { get; private set; }

        /// <summary>
        /// Gets the me2100 quality channel group.
        /// </summary>
        /// <value>The me2100 quality channel group.</value>
        public AdcChannelGroup QualityChannelGroup { get; private set; }

        /// <summary>
        /// Gets the gyroscope channel group.
        /// </summary>
        /// <value>The gyroscope channel group.</value>
        public AdcChannelGroup GyroChannelGroup { get; private set; }

        /// <summary>
        /// Gets the acceleration channel group.
        /// </summary>
        /// <value>The accelerometer channel group.</value>
        public AdcChannelGroup AccChannelGroup { get; private set; }

        /// <summary>
        /// Gets the opto stimulation channel group.
        /// </summary>
        /// <value>The opto stimulation channel group.</value>
        public AdcChannelGroup OptoStimChannelGroup { get; private set; }

        /// <summary>
        /// This group is not registered in channelGroups, so the enum-based methods cannot reach
        /// it; it is filled only through SetHwChannelIDs.
        /// </summary>
        public AdcChannelGroup TbsiQualityChannelGroup { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdcChannelGroups"/> class.
        /// </summary>
        public AdcChannelGroups()
        {
            ElectrodeChannelGroup    = new AdcChannelGroup();
            AnalogChannelGroup       = new AdcChannelGroup();
            DigitalChannelGroup      = new AdcChannelGroup();
            FeedbackChannelGroup     = new AdcChannelGroup();
            StgChannelGroup          = new AdcChannelGroup();
            ScuStgChannelGroup       = new AdcChannelGroup();
            QualityChannelGroup      = new AdcChannelGroup();
            GyroChannelGroup         = new AdcChannelGroup();
            AccChannelGroup          = new AdcChannelGroup();
            OptoStimChannelGroup     = new AdcChannelGroup();
            TbsiQualityChannelGroup  = new AdcChannelGroup();

            // The map holds the same instances as the properties, so changes made through either
            // path are seen by both.
            channelGroups = new Dictionary<EnChannelGroup, AdcChannelGroup>();
            channelGroups.Add(EnChannelGroup.Electrode,    ElectrodeChannelGroup);
            channelGroups.Add(EnChannelGroup.Analog,       AnalogChannelGroup);
            channelGroups.Add(EnChannelGroup.Digital,      DigitalChannelGroup);
            channelGroups.Add(EnChannelGroup.Feedback,     FeedbackChannelGroup);
            channelGroups.Add(EnChannelGroup.StgSideband,  StgChannelGroup);
            channelGroups.Add(EnChannelGroup.ScuStgSideband, ScuStgChannelGroup);
            channelGroups.Add(EnChannelGroup.Quality,      QualityChannelGroup);
            channelGroups.Add(EnChannelGroup.Gyro,         GyroChannelGroup);
            channelGroups.Add(EnChannelGroup.Acc,          AccChannelGroup);
            channelGroups.Add(EnChannelGroup.OptoStim,     OptoStimChannelGroup);
        }

        /// <summary>
        /// Sets the channel group characteristics of the meta class from the device properties.
        /// </summary>
        /// <param name="analogChannels">The analog channels.</param>
        /// <param name="channelCountIf">The channel count if.</param>
        /// <param name="digitalChannels">The digital channels.</param>
        /// <param name="feedbackChannels">The feedback channels.</param>
        /// <param name="stgSidebandChannels">The STG sideband channels.</param>
        /// <param name="me2100ScuStgSideBandChannels">Num ME2100 SCU Stimulator channels.</param>
        /// <param name="w2100QualityChannels">Number of W2100 quality bit channels (impedances)</param>
        /// <param name="w2100GyroChannels">Number of W2100 gyroscope channels</param>
        /// <param name="w2100AccChannels">Number of W2100 acceleration channels</param>
        /// <param name="w2100OptoStimChannels">Number of W2100 opto-stim charge monitor channels</param>
        /// <param name="tbsiChannels">Number of TBSi link status bits</param>
        public void SetHwChannelIDs(int analogChannels, int channelCountIf, int digitalChannels, int feedbackChannels, int stgSidebandChannels,
                                    int me2100ScuStgSideBandChannels, int w2100QualityChannels, int w2100GyroChannels, int w2100AccChannels,
                                    int w2100OptoStimChannels, int tbsiChannels = 0)
        {
            // analogChannels counts electrodes plus IFB analog inputs together; e.g. 64 total with
            // 4 IFB gives 60 electrodes (IDs 0..59) and analog IDs 60..63.
            ElectrodeChannelGroup.NumberOfChannels = analogChannels - channelCountIf;
            ElectrodeChannelGroup.SetHwChannelIDs(0);

            AnalogChannelGroup.NumberOfChannels = channelCountIf;
            // Each group starts right after the sum of the groups before it, so the ID space is
            // contiguous and the order of these steps fixes the ID layout.
            AnalogChannelGroup.SetHwChannelIDs(ElectrodeChannelGroup.NumberOfChannels);

            DigitalChannelGroup.NumberOfChannels = digitalChannels;
            DigitalChannelGroup.SetHwChannelIDs(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels);

            FeedbackChannelGroup.NumberOfChannels = feedbackChannels;
            FeedbackChannelGroup.SetHwChannelIDs(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels);

            StgChannelGroup.NumberOfChannels = stgSidebandChannels;
            StgChannelGroup.SetHwChannelIDs(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels);

            ScuStgChannelGroup.NumberOfChannels = me2100ScuStgSideBandChannels;
            ScuStgChannelGroup.SetHwChannelIDs(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels);

            QualityChannelGroup.NumberOfChannels = w2100QualityChannels;
            QualityChannelGroup.SetHwChannelIDs(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels);

            GyroChannelGroup.NumberOfChannels = w2100GyroChannels;
            GyroChannelGroup.SetHwChannelIDs(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels + QualityChannelGroup.NumberOfChannels);

            AccChannelGroup.NumberOfChannels = w2100AccChannels;
            AccChannelGroup.SetHwChannelIDs(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels + QualityChannelGroup.NumberOfChannels + GyroChannelGroup.NumberOfChannels);

            OptoStimChannelGroup.NumberOfChannels = w2100OptoStimChannels;
            OptoStimChannelGroup.SetHwChannelIDs(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels + QualityChannelGroup.NumberOfChannels + GyroChannelGroup.NumberOfChannels + AccChannelGroup.NumberOfChannels);

            // tbsiChannels defaults to 0, so callers without TBSi get an empty group placed after
            // opto-stim.
            TbsiQualityChannelGroup.NumberOfChannels = tbsiChannels;
            TbsiQualityChannelGroup.SetHwChannelIDs(ElectrodeChannelGroup.NumberOfChannels +
                                                    AnalogChannelGroup.NumberOfChannels +
                                                    DigitalChannelGroup.NumberOfChannels +
                                                    FeedbackChannelGroup.NumberOfChannels +
                                                    StgChannelGroup.NumberOfChannels +
                                                    ScuStgChannelGroup.NumberOfChannels +
                                                    QualityChannelGroup.NumberOfChannels +
                                                    GyroChannelGroup.NumberOfChannels +
                                                    AccChannelGroup.NumberOfChannels +
                                                    OptoStimChannelGroup.NumberOfChannels);
        }

        /// <summary>
        /// Inits the group hw channel ids.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="hardwareIds">The hardware ids.</param>
        public void InitGroupHwChannelIds(EnChannelGroup group, IEnumerable<int> hardwareIds)
        {
            //defines a local function
            void AddStates(AdcChannelGroup chGroup)
            {
                // The group is replaced, not merged, so IDs from a previous init are dropped.
                chGroup.HardwareChannelStates.Clear();

                // A duplicate ID in hardwareIds makes Add throw after the clear, which leaves the
                // group partly filled.
                foreach (int i in hardwareIds)
                {
                    chGroup.HardwareChannelStates.Add(i, true);
                }

                // The count is taken from the IDs given, so it may differ from any earlier count.
                chGroup.NumberOfChannels = chGroup.HardwareChannelStates.Count;
            }

            AddStates(channelGroups[group]);
        }

        /// <summary>
        /// Inits the group hw channel ids.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="channelStates">The channel states.</param>
        public void InitGroupHwChannelIds(EnChannelGroup group, Dictionary<int, bool> channelStates)  
        {
            // Unlike the list overload, this keeps the given enable states; NumberOfChannels is
            // updated the same way.
            void AddStates(AdcChannelGroup chGroup)  //defines a local function
            {
                chGroup.HardwareChannelStates.Clear();

                foreach (var i in channelStates)
                {
                    chGroup.HardwareChannelStates.Add(i.Key, i.Value);
                }

                chGroup.NumberOfChannels = chGroup.HardwareChannelStates.Count;
            }

            AddStates(channelGroups[group]);
        }

        /// <summary>
        /// Inits all groups with hardware ids.
        /// </summary>
        /// <param name="cgGroups">The cg groups.</param>
        /// <param name="cgd">The cgd.</param>
        /// <returns></returns>
        public static int InitAllGroups(AdcChannelGroups cgGroups, ChannelGroupData cgd)
        {
            // Groups are packed in this fixed order; each call returns the next free ID.
            int startIndex = 0; // Counter for hwIDs
            startIndex = InitGroupHwChannels(startIndex, cgd.Electrodes, cgGroups, EnChannelGroup.Electrode);
            startIndex = InitGroupHwChannels(startIndex, cgd.IfbAnalog,  cgGroups, EnChannelGroup.Analog);
            startIndex = InitGroupHwChannels(startIndex, cgd.Digital,    cgGroups, EnChannelGroup.Digital);

            // When feedback is off, that group keeps its old contents and no IDs are reserved for
            // it, so the groups that follow move down.
            if (cgd.IsFeedback)
            {
                startIndex = InitGroupHwChannels(startIndex, cgd.Feedback, cgGroups, EnChannelGroup.Feedback);
            }

            startIndex = InitGroupHwChannels(startIndex, cgd.StgSideband,    cgGroups, EnChannelGroup.StgSideband);
            startIndex = InitGroupHwChannels(startIndex, cgd.ScuStgSideband, cgGroups, EnChannelGroup.ScuStgSideband);
            startIndex = InitGroupHwChannels(startIndex, cgd.Quality,        cgGroups, EnChannelGroup.Quality);
            startIndex = InitGroupHwChannels(startIndex, cgd.Gyro,           cgGroups, EnChannelGroup.Gyro);
            startIndex = InitGroupHwChannels(startIndex, cgd.Acc,            cgGroups, EnChannelGroup.Acc);
            startIndex = InitGroupHwChannels(startIndex, cgd.OptoStim,       cgGroups, EnChannelGroup.OptoStim);

            // The returned value is the total number of IDs assigned; the TBSi group is not
            // included.
            return startIndex;
        }

        private static int InitGroupHwChannels(int startIndex, int digChannels, AdcChannelGroups cg, EnChannelGroup g)
        {
            // Enumerable.Range throws on a negative count; a count of zero gives an empty group
            // and leaves startIndex unchanged.
            List<int> ids = Enumerable.Range(startIndex, digChannels).ToList();
            cg.InitGroupHwChannelIds(g, ids);
            startIndex += digChannels;
            return startIndex;
        }

        /// <summary>
        /// Gets the available hardware ids.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns></returns>
        public List<int> GetAvailableHardwareIds(EnChannelGroup group)
        {
            List<int> GetIds(AdcChannelGroup chGroup) => chGroup.GetAvailableHardwareIDs();

            // Throws KeyNotFoundException for a group that is not registered in channelGroups.
            return GetIds(channelGroups[group]);
        }

        /// <summary>
        /// Gets the selected hardware ids.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns></returns>
        public List<int> GetSelectedHardwareIds(EnChannelGroup group)
        {
            List<int> GetSelectedIds(AdcChannelGroup chGroup) => chGroup.GetSelectedHardwareIDs();

            return GetSelectedIds(channelGroups[group]);
        }

        /// ********************
        /// Variables and Props
        /// ********************

        /// <summary>
        /// Backing store field - Dictionary with all ADC groups.
        /// </summary>
        private readonly Dictionary<EnChannelGroup, AdcChannelGroup> channelGroups;
    }

    /// <summary>
    /// Channel counts per group of a device.
    /// </summary>
    public class ChannelGroupData
    {
        /// <summary>
        /// The optional counts default to zero, so their groups come out empty.
        /// </summary>
        public ChannelGroupData(int electrodes, int analog, int digital, bool isFeedback, int feedback,
                                int stgSideband, int scuStgSideband = 0, int quality = 0, int gyro = 0, int acc = 0, int optoStim = 0)
        {
            Electrodes = electrodes;
            IfbAnalog = analog;
            Digital = digital;
            Feedback = feedback;
            StgSideband = stgSideband;
            ScuStgSideband = scuStgSideband;
            Quality = quality;
            Gyro = gyro;
            Acc = acc;
            OptoStim = optoStim;
            IsFeedback = isFeedback;
        }

        public int Electrodes { get; }
        public int IfbAnalog { get; }
        public int Digital { get; private set; }
        public int Feedback { get; private set; }
        public int StgSideband { get; private set; }
        public int ScuStgSideband { get; private set; }
        public int Quality { get; private set; }
        public int Gyro { get; private set; }
        public int Acc { get; private set; }
        public int OptoStim { get; private set; }
        public bool IsFeedback { get; private set; }
    }
}
