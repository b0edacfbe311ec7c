/*
 * Holds the settings for one well, each as a named parameter registered with the base class, and
 * every property setter routes through ChangeParameter. Setting the trigger type, the trigger auto
 * flag, either channel label or the plate re-derives the numeric channel IDs by looking the labels
 * up among the well's recording electrodes, and a plate reset does the same. The pre- and
 * post-trigger intervals are rounded up to multiples of Tick and clamped against each other so
 * that the window spans at least one tick. Write saves the labels and intervals but not the
 * derived IDs, which are rebuilt from the labels once a plate is assigned.
 */
using System.Linq;
using System.Xml;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.Settings.Cardio
{
    /// <summary>
    /// Settings for averaging min/max amplitudes around trigger events of one well.
    /// </summary>
    public class AverageMinMaxAlgorithmSettings : BaseAlgorithmSettings
    {
        /// <summary>
        /// Written as the Version attribute of the element produced by Write.
        /// </summary>
        private const int writeVersion = 1;
        /// <summary>
        /// Name of the algorithm, saved in the BRANELOR- file with it's parameters.
        /// </summary>
        private const string name = "AverageMinMaxAlgorithmSettings";

        private AlgorithmParameter<bool> paramEnabled;

        /// <summary>
        /// Decides how UpdateTriggerChannelID turns the trigger label into an ID: Heartbeat looks
        /// the label up as an electrode, DigitalIn parses it as an integer, and Stimulator leaves
        /// the ID as it is.
        /// </summary>
        public enum enTriggerSource
        {
            Heartbeat = 0,
            Stimulator,
            DigitalIn
        }
        private AlgorithmEnumParameter<enTriggerSource> paramTriggerSourceType;
        private AlgorithmParameter<bool> paramTriggerChannelAuto;
        private AlgorithmParameter<string> paramTriggerSourceChannelLabel;
        private AlgorithmParameter<int> paramTriggerSourceChannelID;

        private AlgorithmParameter<string> paramRawDataSourceChannelLabel;
        private AlgorithmParameter<int> paramRawDataSourceChannelID;

        private AlgorithmParameter<long> paramPreTriggerInterval;
        private AlgorithmParameter<long> paramPostTriggerInterval;
        private AlgorithmParameter<long> paramTick;
        private AlgorithmParameter<long> paramConversionFactor;
        private AlgorithmParameter<int> paramSignalExponent;

        /// <summary>
        /// Supplies the wells and their recording electrodes that labels are resolved against; its
        /// EvtReset is followed so the IDs are re-derived after a reset.
        /// </summary>
        private InfoPlate plate;

        public override bool Enabled 
        { 
            get => paramEnabled.Value;
            set => ChangeParameter(paramEnabled, value);
        }
        public enTriggerSource TriggerSourceType
        {
            get => paramTriggerSourceType.Value;
            set
            {
                // The value is stored before the update so that UpdateTriggerChannelID branches on
                // the new type.
                ChangeParameter(paramTriggerSourceType, value);
                UpdateTriggerChannelID();
            }
        }
        public bool TriggerChannelAuto
        {
            get => paramTriggerChannelAuto.Value;
            set
            {
                ChangeParameter(paramTriggerChannelAuto, value);
                UpdateTriggerChannelID();
            }   
        }
        public string TriggerSourceChannelLabel
        {
            get => paramTriggerSourceChannelLabel.Value;
            set
            {
                ChangeParameter(paramTriggerSourceChannelLabel, value);
                UpdateTriggerChannelID();
            }
        }
        /// <summary>
        /// An ID set here directly is replaced the next time the type, auto flag, label or plate
        /// changes, unless the type is Stimulator.
        /// </summary>
        public int TriggerSourceChannelID
        {
            get => paramTriggerSourceChannelID.Value;
            set => ChangeParameter(paramTriggerSourceChannelID, value);
        }

        public string RawDataSourceChannelLabel
        {
            get => paramRawDataSourceChannelLabel.Value;
            set
            {
                ChangeParameter(paramRawDataSourceChannelLabel, value);
                UpdateRawDataChannelID(value);
            }
        }
        /// <summary>
        /// This is -1 when the label matches no electrode of this well, which IsFullyEnabled treats
        /// as not ready.
        /// </summary>
        public int RawDataSourceChannelID
        {
            get => paramRawDataSourceChannelID.Value;
            set => ChangeParameter(paramRawDataSourceChannelID, value);
        }

        public long PreTriggerInterval
        {
            get => paramPreTriggerInterval.Value;
            // The value is rounded and clamped against the current post-trigger interval before it
            // is stored, so the order in which both intervals are set matters.
            set => ChangeParameter(paramPreTriggerInterval, CheckPreTrigger(value));
        }
        public long PostTriggerInterval
        {
            get => paramPostTriggerInterval.Value;
            set => ChangeParameter(paramPostTriggerInterval, CheckPostTrigger(value));
        }
        public long Tick
        {
            get => paramTick.Value;
            set => ChangeParameter(paramTick, value);
        }
        public long ConversionFactor
        {
            get => paramConversionFactor.Value;
            set => ChangeParameter(paramConversionFactor, value);
        }
        public int SignalExponent
        {
            get => paramSignalExponent.Value;
            set => ChangeParameter(paramSignalExponent, value);
        }

        public InfoPlate Plate
        {
            get => plate;
            set
            {
                // The handler is detached from the old plate first, so that plate's resets no
                // longer re-derive this well's IDs.
                if (plate != null)
                    plate.EvtReset -= OnPlateReset;
                plate = value;
                plate.EvtReset += OnPlateReset;

                // Both IDs are resolved again against the new plate's electrodes.
                UpdateTriggerChannelID();
                UpdateRawDataChannelID(RawDataSourceChannelLabel);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="tick"></param>
        /// <param name="conversionFactor"></param>
        /// <param name="signalExponent"></param>
        /// <param name="plate"></param>
        public AverageMinMaxAlgorithmSettings(int id, long tick, long conversionFactor, int signalExponent, InfoPlate plate)
            :base(id)
        {
            // The parameters must exist before any property is set, because every accessor
            // dereferences its parameter field.
            InitializeParameters();
            // Only these three are set before Plate because they trigger no channel lookup, and
            // each lookup dereferences Plate.
            Tick = tick;
            ConversionFactor = conversionFactor;
            SignalExponent = signalExponent;
            Plate = plate;
            Plate.EvtReset += OnPlateReset;
        }

        /// <summary>
        /// Set parameters to init values.
        /// </summary>
        private void InitializeParameters()
        {
            paramEnabled = new AlgorithmParameter<bool>("Enabled", false, BoolWriter, BoolReader);
            AddParameter(paramEnabled);

            paramTriggerSourceType = new AlgorithmEnumParameter<enTriggerSource>("TriggerSourceType", enTriggerSource.Heartbeat, EnumWriter<enTriggerSource>, EnumReader<enTriggerSource>);
            AddParameter(paramTriggerSourceType);

            paramTriggerChannelAuto = new AlgorithmParameter<bool>("TriggerChannelAuto", true, BoolWriter, BoolReader);
            AddParameter(paramTriggerChannelAuto);

            paramTriggerSourceChannelLabel = new AlgorithmParameter<string>("TriggerSourceChannelLabel", "", StringWriter, StringReader);
            AddParameter(paramTriggerSourceChannelLabel);
            // -1 marks an unresolved channel, matching what GetChannelIDForLabel returns on a
            // miss.
            paramTriggerSourceChannelID = new AlgorithmParameter<int>("TriggerSourceChannelID", -1, IntWriter, IntReader);
            AddParameter(paramTriggerSourceChannelID);

            paramRawDataSourceChannelLabel = new AlgorithmParameter<string>("RawDataSourceChannelLabel", "", StringWriter, StringReader);
            AddParameter(paramRawDataSourceChannelLabel);
            paramRawDataSourceChannelID = new AlgorithmParameter<int>("RawDataSourceChannelID", -1, IntWriter, IntReader);
            AddParameter(paramRawDataSourceChannelID);

            paramPreTriggerInterval = new AlgorithmParameter<long>("PreTriggerInterval", 0, Branelor.Tools.Convert.Time, Branelor.Tools.Convert.Time);
            AddParameter(paramPreTriggerInterval);
            paramPostTriggerInterval = new AlgorithmParameter<long>("PostTriggerInterval", Branelor.Tools.Convert.Time("1 s"), Branelor.Tools.Convert.Time, Branelor.Tools.Convert.Time);
            AddParameter(paramPostTriggerInterval);

            paramConversionFactor = new AlgorithmParameter<long>("ConversionFactor", 1, LongWriter, LongReader);
            AddParameter(paramConversionFactor);
            paramTick = new AlgorithmParameter<long>("Tick", 0, LongWriter, LongReader);
            AddParameter(paramTick);
            paramSignalExponent = new AlgorithmParameter<int>("SignalExponent", -12, IntWriter, IntReader);
            AddParameter(paramSignalExponent);
        }

        /// <summary>
        /// Write algorithm parameters of the settings to the settings file.
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(XmlWriter writer)
        {
            // The element carries only the identity, the enabled flag, the trigger choice, the
            // labels and the intervals. Channel IDs, Tick, ConversionFactor and SignalExponent are
            // not written.
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", (writeVersion.ToString()));

            WriteParameter(paramID, writer);
            WriteParameter(paramEnabled, writer);
            WriteParameter(paramTriggerSourceType, writer);
            WriteParameter(paramTriggerChannelAuto, writer);
            WriteParameter(paramTriggerSourceChannelLabel, writer);
            WriteParameter(paramRawDataSourceChannelLabel, writer);
            WriteParameter(paramPreTriggerInterval, writer);
            WriteParameter(paramPostTriggerInterval, writer);
            writer.WriteEndElement();
        }

        protected override string GetName()
        {
            return name;
        }

        /// <summary>
        /// Are all relevant settings applied?
        /// </summary>
        public bool IsFullyEnabled()
        {
            // A raw-data ID of -1 means the label matched no electrode in this well, so an enabled
            // well with an unresolved label is not fully enabled.
            return Enabled && RawDataSourceChannelID >= 0;
        }

        /// <summary>
        /// Plate changed, try to update the values
        /// </summary>
        private void OnPlateReset(object sender, System.EventArgs e)
        {
            // Both IDs are re-derived from the stored labels so they follow the plate's electrodes
            // after the reset.
            UpdateTriggerChannelID();
            UpdateRawDataChannelID(RawDataSourceChannelLabel);
        }

        private void UpdateTriggerChannelID()
        {
            // With DigitalIn the label is the channel number itself: label "3" gives ID 3, and
            // label "x" gives -1.
            if(TriggerSourceType == enTriggerSource.DigitalIn)
            {
                if (int.TryParse(TriggerSourceChannelLabel, out int childIndex))
                {
                    TriggerSourceChannelID = childIndex;
                }
                else
                {
                    TriggerSourceChannelID = -1;
                }
            }
            // Heartbeat resolves the label as an electrode. Stimulator matches neither branch and
            // keeps its current ID, and TriggerChannelAuto is not consulted here.
            if (TriggerSourceType == enTriggerSource.Heartbeat)
            {
                TriggerSourceChannelID = GetChannelIDForLabel(TriggerSourceChannelLabel);
            }
        }

        private void UpdateRawDataChannelID(string value)
        {
            RawDataSourceChannelID = GetChannelIDForLabel(value);
        }

        private int GetChannelIDForLabel(string label)
        {
            // ID is this well's key in Plate.Wells. A missing well and a label that matches no
            // electrode both yield -1, and if labels repeat, the first matching electrode wins.
            if (Plate.Wells.ContainsKey(ID))
            {
                var electrode = Plate.Wells[ID].RecordingElectrodes.FirstOrDefault(x => x.Label == label);
                if (electrode != null)
                {
                    return electrode.ChannelID;
                }
            }
            return -1;
        }

        /// <summary>
        /// Restrict setting to post trigger interval + tick and correct to sensible multiples of tick.
        /// </summary>
        /// <param name="preTrigger"></param>
        private long CheckPreTrigger(long preTrigger)
        {
            // Example with Tick 100 and a post-trigger interval of 1000: a pre value of -1000
            // stays -1000 after rounding, and because 1000 >= 1000 holds, -900 is returned,
            // leaving one tick of window. A pre value of -250 rounds up to -200 and is kept.
            preTrigger = CorrectForTick(preTrigger);
            if (-preTrigger >= paramPostTriggerInterval.Value)
                return -paramPostTriggerInterval.Value + paramTick.Value;
            else
                return preTrigger;
        }

        /// <summary>
        /// Restrict setting to pre trigger interval + tick and correct to sensible multiples of tick.
        /// </summary>
        /// <param name="postTrigger"></param>
        /// <returns></returns>
        private long CheckPostTrigger(long postTrigger)
        {
            postTrigger = CorrectForTick(postTrigger);
            // This mirrors CheckPreTrigger. Example with Tick 100 and a pre-trigger interval of
            // -500: a post value of 400 fails because 500 >= 400, so 600 is returned. A post value
            // of 700 is kept.
            if (-paramPreTriggerInterval.Value >= postTrigger)
                return -paramPreTriggerInterval.Value + paramTick.Value;
            else
                return postTrigger;
        }


        /// <summary>
        /// Correct trigger to sample intervals.
        /// </summary>
        /// <param name="value"></param>
        private long CorrectForTick(long value)
        {
            // Values round up toward positive infinity: with Tick 100, 250 becomes 300, -250
            // becomes -200, and exact multiples pass unchanged. Tick must be nonzero, because
            // value % Tick throws DivideByZeroException for 0.
            if (value % Tick != 0)
                value = (long)System.Math.Ceiling(value / (double)Tick) * Tick;
            return value;
        }
    }
}
