/*
 * Holds the settings for spike detection and reads and writes them as XML.
 * SpikeDetectorAlgorithmSettings registers typed parameters with its base class and exposes each
 * through a property that routes changes through ChangeParameter. Its time values are rounded up
 * to a multiple of Tick, and its voltage values are rescaled when SignalExponent changes.
 * SpikeDetectorSettings keeps one analog input stream description and two output stream
 * descriptions, whose SourceStream is tied to the input's Stream id. It reads a list of algorithm
 * settings from XML, building each with placeholder arguments before that entry reads itself.
 */
using Branelor.DataStream;
using Branelor.NeuroTools;
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Xml;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.Settings.Neuro
{
    /// <summary>
    /// One set of detection parameters. Every parameter is created and registered in
    /// InitializeParameter, which must run before any property is used, because each property
    /// dereferences its parameter field.
    /// </summary>
    public class SpikeDetectorAlgorithmSettings : BaseAlgorithmSettings
    {
        /// <summary>
        /// Written as the Version attribute of the element produced by Write.
        /// </summary>
        private const int writeVersion = 1;
        private const string name = "SpikeDetectorAlgorithmSettings";

        AlgorithmParameter<long> paramTick;
        AlgorithmParameter<long> paramConversionFactor;
        AlgorithmParameter<int> paramSignalExponent;
        AlgorithmParameter<bool> paramRisingThreshold;
        AlgorithmParameter<bool> paramFallingThreshold;
        AlgorithmParameter<decimal> paramRisingStdDevFactor;
        AlgorithmParameter<decimal> paramFallingStdDevFactor;
        AlgorithmParameter<long> paramDeadTime;
        AlgorithmDictParameter<int, long> paramRisingThresholdValues;
        AlgorithmDictParameter<int, long> paramFallingThresholdValues;
        AlgorithmParameter<long> paramPreTrigger;
        AlgorithmParameter<long> paramPostTrigger;
        AlgorithmParameter<long> paramMinSlopeRiseTime;
        AlgorithmParameter<long> paramMaxSlopeRiseTime;
        AlgorithmEnumParameter<SpikeDetectorAlgorithm.enSlopeDetectionType> paramSlopeDetection;
        AlgorithmEnumParameter<SpikeDetectorAlgorithm.enDetectionType> paramDetectionType;
        AlgorithmParameter<long> paramMinSlopeAmplitude;
        AlgorithmParameter<decimal> paramMinSlopeStdDev;
        AlgorithmParameter<long> paramMeasureTime;
        AlgorithmParameter<int> paramBaseLineRepetitions;

        /// <summary>
        /// Setting Tick re-rounds all six time parameters through CheckTickSetting, so stored times
        /// stay multiples of the new tick. A Tick of zero makes CorrectForTick throw
        /// DivideByZeroException.
        /// </summary>
        public long Tick { get { return paramTick.Value; } set { ChangeParameter(paramTick, value); CheckTickSetting(); } }
        public long ConversionFactor { get { return paramConversionFactor.Value; } set { ChangeParameter(paramConversionFactor, value); } }
        public int SignalExponent
        {
            get { return paramSignalExponent.Value; }
            set
            {
                // Setting the same exponent again leaves every value untouched.
                if (paramSignalExponent.Value != value)
                {
                    // Stored voltages are integer counts of 10^exponent units, so moving from
                    // exponent old to new multiplies them by 10^(old-new). For example, going from
                    // -12 to -9 gives factor 0.001, and a threshold of 50000 becomes 50; the cast
                    // truncates toward zero.
                    double factor = Math.Pow(10, (paramSignalExponent.Value - value));

                    // New dictionaries are built and assigned through the setters, so the rescaled
                    // thresholds also go through ChangeParameter.
                    Dictionary<int, long> falling = new Dictionary<int, long>();
                    Dictionary<int, long> rising = new Dictionary<int, long>();
                    foreach (KeyValuePair<int, long> pair in FallingThresholdValues)
                        falling[pair.Key] = (long)(pair.Value * factor);
                    foreach (KeyValuePair<int, long> pair in RisingThresholdValues)
                        rising[pair.Key] = (long)(pair.Value * factor);
                    FallingThresholdValues = falling;
                    RisingThresholdValues = rising;
                    MinSlopeAmplitude = (long)((double)MinSlopeAmplitude * factor);

                    // The exponent is stored last; until then, the other values have already been
                    // rescaled to the new exponent.
                    ChangeParameter(paramSignalExponent, value);
                }

            }
        }
        public bool RisingThreshold { get { return paramRisingThreshold.Value; } set { ChangeParameter(paramRisingThreshold, value); } }
        public bool FallingThreshold { get { return paramFallingThreshold.Value; } set { ChangeParameter(paramFallingThreshold, value); } }
        public decimal RisingStdDevFactor { get { return paramRisingStdDevFactor.Value; } set { ChangeParameter(paramRisingStdDevFactor, value); } }
        public decimal FallingStdDevFactor { get { return paramFallingStdDevFactor.Value; } set { ChangeParameter(paramFallingStdDevFactor, value); } }
        /// <summary>
        /// DeadTime, PreTrigger, PostTrigger, both slope rise times and MeasureTime are rounded up
        /// to the current Tick before being stored.
        /// </summary>
        public long DeadTime { get { return paramDeadTime.Value; } set { ChangeParameter(paramDeadTime, CorrectForTick(value)); } }
        public Dictionary<int, long> RisingThresholdValues { get { return paramRisingThresholdValues.Value; } set { ChangeParameter<Dictionary<int, long>>(paramRisingThresholdValues, value); } }
        public Dictionary<int, long> FallingThresholdValues { get { return paramFallingThresholdValues.Value; } set { ChangeParameter<Dictionary<int, long>>(paramFallingThresholdValues, value); } }
        public long PreTrigger { get { return paramPreTrigger.Value; } set { ChangeParameter(paramPreTrigger, CorrectForTick(value)); } }
        public long PostTrigger { get { return paramPostTrigger.Value; } set { ChangeParameter(paramPostTrigger, CorrectForTick(value)); } }
        public long MinSlopeRiseTime { get { return paramMinSlopeRiseTime.Value; } set { ChangeParameter(paramMinSlopeRiseTime, CorrectForTick(value)); } }
        public long MaxSlopeRiseTime { get { return paramMaxSlopeRiseTime.Value; } set { ChangeParameter(paramMaxSlopeRiseTime, CorrectForTick(value)); } }
        public SpikeDetectorAlgorithm.enSlopeDetectionType SlopeDetection { get { return paramSlopeDetection.Value; } set { ChangeParameter(paramSlopeDetection, value); } }
        public SpikeDetectorAlgorithm.enDetectionType DetectionType { get { return paramDetectionType.Value; } set { ChangeParameter(paramDetectionType, value); } }
        public long MinSlopeAmplitude { get { return paramMinSlopeAmplitude.Value; } set { ChangeParameter<long>(paramMinSlopeAmplitude, value); } }
        public decimal MinSlopeStdDev { get { return paramMinSlopeStdDev.Value; } set { ChangeParameter<decimal>(paramMinSlopeStdDev, value); } }
        public long MeasureTime { get { return paramMeasureTime.Value; } set { ChangeParameter(paramMeasureTime, CorrectForTick(value)); } }
        /// <summary>
        /// Values below 1, including 0 and negatives, are stored as 1.
        /// </summary>
        public int BaselineRepetitions { get { return paramBaseLineRepetitions.Value; } set { ChangeParameter(paramBaseLineRepetitions, (value >= 1) ? (value) : (1)); } }
        /// <summary>
        /// Parameters must exist before Tick is set, because the Tick setter reads and rewrites the
        /// time parameters. Setting Tick here also rounds the time defaults to the given tick.
        /// </summary>
        public SpikeDetectorAlgorithmSettings(int id, long tick, long conversionFactor) : base(id)
        {
            InitializeParameter();
            Tick = tick;
            ConversionFactor = conversionFactor;
        }

        /// <summary>
        /// Each parameter gets an XML name, a default, and writer and reader delegates, and is
        /// registered with the base class. The threshold dictionaries get only a reader, because
        /// Write serializes them by hand.
        /// </summary>
        void InitializeParameter()
        {
            paramTick = new AlgorithmParameter<long>("Tick", 1, LongWriter, LongReader);
            AddParameter(paramTick);
            paramConversionFactor = new AlgorithmParameter<long>("ConversionFactor", 0, LongWriter, LongReader);
            AddParameter(paramConversionFactor);
            paramSignalExponent = new AlgorithmParameter<int>("SignalExponent", -12, IntWriter, IntReader);
            AddParameter(paramSignalExponent);
            paramRisingThreshold = new AlgorithmParameter<bool>("RisingThreshold", true, BoolWriter, BoolReader);
            AddParameter(paramRisingThreshold);
            paramFallingThreshold = new AlgorithmParameter<bool>("FallingThreshold", true, BoolWriter, BoolReader);
            AddParameter(paramFallingThreshold);
            paramRisingStdDevFactor = new AlgorithmParameter<decimal>("RisingStdDevFactor", 5, DecimalWriter, DecimalReader);
            AddParameter(paramRisingStdDevFactor);
            paramFallingStdDevFactor = new AlgorithmParameter<decimal>("FallingStdDevFactor", -5, DecimalWriter, DecimalReader);
            AddParameter(paramFallingStdDevFactor);
            // Time parameters store longs produced by Convert.Time and use Convert.Time for both
            // text directions.
            paramDeadTime = new AlgorithmParameter<long>("DeadTime", Convert.Time("3 ms"), Convert.Time, Convert.Time); ;
            AddParameter(paramDeadTime);
            // Starts empty, so no channel has a fixed threshold until entries are added or read.
            paramRisingThresholdValues = new AlgorithmDictParameter<int, long>("RisingThresholdValues", new Dictionary<int, long>(), ThresholdDictReader);
            AddParameter<Dictionary<int, long>>(paramRisingThresholdValues);
            paramFallingThresholdValues = new AlgorithmDictParameter<int, long>("FallingThresholdValues", new Dictionary<int, long>(), ThresholdDictReader);
            AddParameter<Dictionary<int,long>>(paramFallingThresholdValues);
            paramPreTrigger = new AlgorithmParameter<long>("PreTrigger", Convert.Time("1 ms"), Convert.Time, Convert.Time);
            AddParameter(paramPreTrigger);
            paramPostTrigger = new AlgorithmParameter<long>("PostTrigger", Convert.Time("2 ms"), Convert.Time, Convert.Time);
            AddParameter(paramPostTrigger);
            paramMinSlopeRiseTime = new AlgorithmParameter<long>("MinSlopeRiseTime", Convert.Time("100 µs"), Convert.Time, Convert.Time);
            AddParameter(paramMinSlopeRiseTime);
            paramMaxSlopeRiseTime = new AlgorithmParameter<long>("MaxSlopeRiseTime", Convert.Time("1000 µs"), Convert.Time, Convert.Time);
            AddParameter(paramMaxSlopeRiseTime);
            paramSlopeDetection = new AlgorithmEnumParameter<SpikeDetectorAlgorithm.enSlopeDetectionType>("SlopeDetection", SpikeDetectorAlgorithm.enSlopeDetectionType.None, EnumWriter<SpikeDetectorAlgorithm.enSlopeDetectionType>, EnumReader<SpikeDetectorAlgorithm.enSlopeDetectionType>);
            AddParameter(paramSlopeDetection);
            paramDetectionType = new AlgorithmEnumParameter<SpikeDetectorAlgorithm.enDetectionType>("DetectionType", SpikeDetectorAlgorithm.enDetectionType.Falling, EnumWriter<SpikeDetectorAlgorithm.enDetectionType>, EnumReader<SpikeDetectorAlgorithm.enDetectionType>);
            AddParameter(paramDetectionType);
            // These lambdas read paramSignalExponent.Value each time they run, so
            // MinSlopeAmplitude is converted with the exponent current at read or write time, not
            // the one current at creation.
            AlgorithmParameter<long>.DelegateRead delegateReadSlope = x => { return Branelor.Tools.Convert.Voltage(x, paramSignalExponent.Value); };
            AlgorithmParameter<long>.DelegateWrite delegateWriteSlope = x => { return Branelor.Tools.Convert.Voltage(x, paramSignalExponent.Value); };
            // The default is converted with the default exponent of -12 set just above.
            paramMinSlopeAmplitude = new AlgorithmParameter<long>("MinSlopeAmplitude", Convert.Voltage("-100 µV", paramSignalExponent.Value), delegateWriteSlope, delegateReadSlope);
            AddParameter(paramMinSlopeAmplitude);
            paramMinSlopeStdDev = new AlgorithmParameter<decimal>("MinSlopeStdDev", -10, DecimalWriter, DecimalReader);
            AddParameter(paramMinSlopeStdDev);
            paramMeasureTime = new AlgorithmParameter<long>("MeasureTime", Convert.Time("1 s"), Convert.Time, Convert.Time);
            AddParameter(paramMeasureTime);
            paramBaseLineRepetitions = new AlgorithmParameter<int>("BaselineRepetitions", 1, IntWriter, IntReader);
            AddParameter(paramBaseLineRepetitions);
        }

        /// <summary>
        /// Parses the format Write produces: a Count attribute, then Count Threshold child
        /// elements. For each expected entry, the reader is advanced to the next Threshold element
        /// and that element's ChannelID and Value are taken. A duplicate ChannelID makes
        /// Dictionary.Add throw, and a missing Count attribute makes int.Parse throw. If fewer
        /// Threshold elements follow than Count says, the loop reads on to the end of the input.
        /// </summary>
        private Dictionary<int, long> ThresholdDictReader(XmlReader reader)
        {
            Dictionary<int, long> dict = new Dictionary<int, long>();
            int count = int.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < count; ++i)
            {
                while (reader.Read())
                {
                    if(reader.Name == "Threshold" && reader.NodeType == XmlNodeType.Element)
                    {
                        int channelID = int.Parse(reader.GetAttribute("ChannelID"));
                        // The value text is converted with the SignalExponent in effect when this
                        // reader runs.
                        long value = Branelor.Tools.Convert.Voltage(reader.GetAttribute("Value"), SignalExponent);
                        dict.Add(channelID, value);
                        break;
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Writes one element holding the Version attribute, the ID and then the parameters in a
        /// fixed order. The two threshold dictionaries are written inline as a Count attribute plus
        /// one Threshold child per channel.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            WriteParameter(paramID, writer);
            
            WriteParameter(paramDetectionType, writer);
            WriteParameter(paramRisingThreshold, writer);
            WriteParameter(paramFallingThreshold, writer);
            WriteParameter(paramRisingStdDevFactor, writer);
            WriteParameter(paramFallingStdDevFactor, writer);
            writer.WriteStartElement("RisingThresholdValues");
            writer.WriteAttributeString("Count", RisingThresholdValues.Count.ToString());
            foreach (KeyValuePair<int, long> item in RisingThresholdValues)
            {
                writer.WriteStartElement("Threshold");
                writer.WriteAttributeString("ChannelID", item.Key.ToString());
                // Converted back to voltage text with the current exponent, which is the inverse
                // of the conversion in ThresholdDictReader.
                writer.WriteAttributeString("Value", Branelor.Tools.Convert.Voltage(item.Value, SignalExponent));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteStartElement("FallingThresholdValues");
            writer.WriteAttributeString("Count", FallingThresholdValues.Count.ToString());
            foreach (KeyValuePair<int, long> item in FallingThresholdValues)
            {
                writer.WriteStartElement("Threshold");
                writer.WriteAttributeString("ChannelID", item.Key.ToString());
                writer.WriteAttributeString("Value", Branelor.Tools.Convert.Voltage(item.Value, SignalExponent));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            WriteParameter(paramSlopeDetection, writer);
            WriteParameter(paramMinSlopeRiseTime, writer);
            WriteParameter(paramMaxSlopeRiseTime, writer);
            WriteParameter(paramMinSlopeAmplitude, writer);
            WriteParameter(paramMinSlopeStdDev, writer);
            WriteParameter(paramDeadTime, writer);
            WriteParameter(paramPreTrigger, writer);
            WriteParameter(paramPostTrigger, writer);
            WriteParameter(paramMeasureTime, writer);
            WriteParameter(paramBaseLineRepetitions, writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Supplies the element name used by the base class.
        /// </summary>
        protected override string GetName()
        {
            return name;
        }


        /// <summary>
        /// Each assignment goes through a setter that calls CorrectForTick again. Rounding an
        /// already-rounded value returns it unchanged, so applying it twice is harmless.
        /// </summary>
        void CheckTickSetting()
        {
            DeadTime = CorrectForTick(DeadTime);
            PreTrigger = CorrectForTick(PreTrigger);
            PostTrigger = CorrectForTick(PostTrigger);
            MinSlopeRiseTime = CorrectForTick(MinSlopeRiseTime);
            MaxSlopeRiseTime = CorrectForTick(MaxSlopeRiseTime);
            MeasureTime = CorrectForTick(MeasureTime);
        }

        /// <summary>
        /// Rounds up to the next multiple of Tick. For example, with Tick 50, a value of 120 leaves
        /// a remainder of 20, so Ceiling(2.4) = 3 and the result is 150. For negatives, Ceiling
        /// moves toward zero: -120 becomes -100. The division runs in double, so very large longs
        /// can lose precision.
        /// </summary>
        long CorrectForTick(long value)
        {
            if(value % Tick != 0)
                value = (long)Math.Ceiling((double)value / Tick) * Tick;
            return value;
        }
    }

    /// <summary>
    /// Instrument-level settings: the stream descriptions plus the collection of algorithm settings
    /// kept by the base class.
    /// </summary>
    public class SpikeDetectorSettings : BaseInstrumentSettings<SpikeDetectorAlgorithmSettings>
    {
        private const int writeVersion = 1;
        private const string name = "SpikeDetectorSettings";

        /// <summary>
        /// The two output streams record this input's Stream id as their SourceStream; the
        /// constructor and the Set methods keep that link.
        /// </summary>
        public InfoStreamAnalog InputAnalogStream { get; private set; }
        public InfoStreamTimeStamp OutputTimeStampStream { get; private set; }
        public InfoStreamSegment OutputSegmentStream { get; private set; }
        /// <summary>
        /// Neither Read nor Write in this class handles this flag.
        /// </summary>
        public bool DistributedAnalysis { get; set; }

        /// <summary>
        /// Each stream gets a fresh Guid. The outputs are built after the input so that they can
        /// take its Stream id as their SourceStream.
        /// </summary>
        public SpikeDetectorSettings() : base(enAnalysisInstrument.SpikeDetector)
        {
            InputAnalogStream = new InfoStreamAnalog
            {
                StreamType = enStreamType.Analog,
                DataSubType = enAnalogSubType.US,
                Stream = Guid.NewGuid(),
                SourceStream = Guid.Empty,
                Label = "Analog Data"
            };
            OutputTimeStampStream = new InfoStreamTimeStamp
            {
                StreamType = enStreamType.TimeStamp,
                DataSubType = enTimeStampSubType.US,
                Label = "Spike time stamps",
                Stream = Guid.NewGuid(),
                SourceStream = InputAnalogStream.Stream
            };
            OutputSegmentStream = new InfoStreamSegment
            {
                StreamType = enStreamType.Segment,
                DataSubType = enSegmentSubType.US,
                Label = "Cutouts",
                Stream = Guid.NewGuid(),
                SourceStream = InputAnalogStream.Stream
            };
        }
        /// <summary>
        /// Takes over the source's stream descriptions and then the base settings. The input is set
        /// first, so the Set calls for the outputs point them at the new input id. Notify is false
        /// during the copy and turned back on before SignalReset is raised.
        /// </summary>
        public void Copy(SpikeDetectorSettings source)
        {
            Notify = false;
            InputAnalogStream = source.InputAnalogStream;
            SetInputAnalogStream(InputAnalogStream);
            OutputTimeStampStream = source.OutputTimeStampStream;
            SetOutputTimeStampStream(OutputTimeStampStream);
            OutputSegmentStream = source.OutputSegmentStream;
            SetOutputSegmentStream(OutputSegmentStream);
            base.Copy(source);
            Notify = true;
            SignalReset();
        }
        /// <summary>
        /// Expects the next element to be this class's element and throws FieldAccessException
        /// otherwise. It then scans until the matching end element, loading algorithm settings from
        /// each non-empty AlgorithmSettings element.
        /// </summary>
        public override void Read(XmlReader reader)
        {
            Notify = false;
            reader.Read();
            // The return value is ignored; the call is used because it moves the reader past
            // whitespace and comments onto the next content node.
            reader.IsStartElement();
            if (name == reader.Name)
                Version = int.Parse(reader.GetAttribute("Version"));
            else
                throw new FieldAccessException("Cannot read SpikeDetector settings from settings file.");
            while (reader.Read())
            {
                // Stops at this instrument's own end element, so content after it is left for the
                // caller.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;
                // An empty AlgorithmSettings element is skipped, leaving any existing entries in
                // place.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement  && "AlgorithmSettings" == reader.Name)
                {
                    // A non-empty list replaces, rather than merges with, the current entries.
                    ClearSettings();
                    int count = int.Parse(reader.GetAttribute("Count"));
                    for (int i = 0; i < count; ++i)
                    {
                        // Built with id -1, tick 1 and conversion factor 0, then filled by Read. A
                        // tick of 1 means CorrectForTick changes nothing while values are read.
                        // The entry is added under the ID it holds after reading.
                        SpikeDetectorAlgorithmSettings settings =  new SpikeDetectorAlgorithmSettings(-1, 1, 0);
                        settings.Read(reader);
                        Add(settings.ID, settings);
                    }
                }
            }
            SignalReset();
            Notify = true;
        }

        /// <summary>
        /// Wraps the base class's serialized algorithm settings in an element carrying this class's
        /// name and version.
        /// </summary>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            WriteSettings(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Replaces the input and re-points both outputs' SourceStream at its Stream id.
        /// </summary>
        public void SetInputAnalogStream(InfoStreamAnalog stream)
        {
            this.InputAnalogStream = stream;
            this.OutputTimeStampStream.SourceStream = stream.Stream;
            this.OutputSegmentStream.SourceStream = stream.Stream;
        }
        /// <summary>
        /// The new output is re-linked to the current input, whatever SourceStream it carried
        /// before.
        /// </summary>
        public void SetOutputTimeStampStream(InfoStreamTimeStamp stream)
        {
            this.OutputTimeStampStream = stream;
            this.OutputTimeStampStream.SourceStream = InputAnalogStream.Stream;
        }
        /// <summary>
        /// The new output is re-linked to the current input in the same way as the time stamp
        /// output.
        /// </summary>
        public void SetOutputSegmentStream(InfoStreamSegment stream)
        {
            this.OutputSegmentStream = stream;
            this.OutputSegmentStream.SourceStream = InputAnalogStream.Stream;
        }
    }
}
