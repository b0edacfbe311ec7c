using System;
using System.Xml;

using Branelor.DataStream;
using Branelor.Mapping;
using Branelor.CardioTools;
using TimeStamp = System.Int64;

namespace Branelor.Multiwell.Settings.Cardio
{

  /// <summary>
  /// HBDetector instrument for the analysis library.
  /// </summary>
  public class HBDetectorSettings : BaseInstrumentSettings<HBDetectorAlgorithmSettings>
  {

    /// <summary>
    /// Starts at 1 because the setter rejects anything below 1, so the value is never zero or
    /// negative.
    /// </summary>
    private int packetsToWait = 1;

    /// <summary>
    /// Defines how many packets has to be processed until the instrument should process them.
    /// </summary>
    /// <remarks>Can be set to achieve useful results when multiple instruments are attached to the same process.</remarks>
    public int PacketsToWait
    {
      get { return packetsToWait; }
      set
      {
        if (value > 0)
        {
          packetsToWait = value;
        }
        else
        {
          // Zero and negative values throw here and leave the previous count in place.
          throw new ArgumentOutOfRangeException("PacketsToWait", null, "PacketsToWait needs to be at least 1!");
        }
      }
    }

    /// <summary>
    /// Input stream of HBDetector.
    /// </summary>
    public InfoStreamAnalog InputAnalogStream { get; private set; }

    /// <summary>
    /// Output stream of HBDetector.
    /// </summary>
    public InfoStreamTimeStamp OutputTimeStampStream { get; private set; }

    const int writeVersion = 1;
    const string name = "HBDetectorSettings";

    /// <summary>
    /// True, if instrument should run in distributed mode.
    /// </summary>
    public bool DistributedAnalysis { get; set; }

    /// <summary>
    /// Basic constructor.
    /// </summary>
    public HBDetectorSettings() : base(enAnalysisInstrument.HBDetector)
    {
      // input analog stream
      InputAnalogStream = new InfoStreamAnalog();
      InputAnalogStream.StreamType = enStreamType.StreamAnalog;
      InputAnalogStream.DataSubType = enAnalogSubType.LongDataVoltage;
      InputAnalogStream.Stream = Guid.NewGuid();
      InputAnalogStream.SourceStream = System.Guid.Empty;
      InputAnalogStream.Label = "Analog Data";

      // output timestamp stream
      OutputTimeStampStream = new InfoStreamTimeStamp();
      OutputTimeStampStream.StreamType = enStreamType.StreamTimeStamp;
      OutputTimeStampStream.DataSubType = enTimeStampSubType.EventOccuranceTimeStamp;
      OutputTimeStampStream.Label = "Heart beats";
      OutputTimeStampStream.Stream = Guid.NewGuid();
      // Links the beat output to the analog input it is detected from. The set methods below keep
      // this link whenever either stream is replaced.
      OutputTimeStampStream.SourceStream = InputAnalogStream.Stream;
    }

    /// <summary>
    /// perfrom deep copy of stream info: the output stream's description is copied into this
    /// instance's own output stream; the input stream is the source's, the stream both read from
    /// </summary>
    /// <param name="source">HBDetectorSettings</param>
    /// <remarks>Uses <see cref="Copy"/> to copy the settings.</remarks>
    public void Copy(HBDetectorSettings source)
    {
      // Notifications are off while the streams and the algorithm settings are replaced. One
      // SignalReset at the end then reports the whole change at once.
      Notify = false;

      InputAnalogStream = source.InputAnalogStream;
      // The input is set before the output so that SetOutputTimeStampStream links the new output
      // to the new input's Stream.
      SetInputAnalogStream(InputAnalogStream);

      OutputTimeStampStream.Copy(source.OutputTimeStampStream);
      SetOutputTimeStampStream(OutputTimeStampStream);

      PacketsToWait = source.PacketsToWait;

      base.Copy(source);

      Notify = true;
      SignalReset();
    }

    /// <summary>
    /// Reads from a XmlReader
    /// </summary>
    /// <param name="reader">XmlReader to read from</param>
    public override void Read(XmlReader reader)
    {
      // Notifications stay off while parameters are read, and are reported once by SignalReset at
      // the end.
      Notify = false;

      reader.Read();
      reader.IsStartElement();
      if (name == reader.Name)
      {
        // Reading stops with an exception if the first element is not this instrument's element.
        Version = int.Parse(reader.GetAttribute("Version"));
      }
      else
      {
        throw new System.FieldAccessException("Cannot read HBDetector settings from settings file.");
      }

      while (reader.Read())
      {
        // Stops at this instrument's own end element so that elements after it are left for the
        // caller.
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
        {
          break;
        }

        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
        {
          if ("AlgorithmSettings" == reader.Name)
          {
            // Existing algorithm settings are removed before loading, so a read replaces them
            // rather than merging.
            ClearSettings();
            int count = int.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < count; i++)
            {
              // A Tick of 1 makes every time value a multiple of the tick, so nothing read here is
              // rounded. The ID of -1 is replaced by the value that Read loads.
              HBDetectorAlgorithmSettings settings = new HBDetectorAlgorithmSettings(-1, 1, 0);
              settings.Read(reader);
              Add(settings.ID, settings);
            }
          }
        }
      }
      SignalReset();
      Notify = true;
    }

    /// <summary>
    /// wites to a XmlWriter
    /// </summary>
    /// <param name="writer">XmlWriter to write to</param>
    public override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      WriteSettings(writer);

      writer.WriteEndElement();
    }

    /// <summary>
    /// SetInputStream of heartbeat detector.
    /// </summary>
    /// <param name="stream">Analog input stream from which HeartBeat is determined.</param>
    /// <remarks>Sets <see cref="InputAnalogStream"/>.</remarks>
    public void SetInputAnalogStream(InfoStreamAnalog stream)
    {
      this.InputAnalogStream = stream;
      // The output's source follows the new input so that the beats stay tied to the stream they
      // come from.
      this.OutputTimeStampStream.SourceStream = stream.Stream;
    }

    /// <summary>
    /// SetOutputTimeStampStream of heartbeat detector.
    /// </summary>
    /// <param name="stream">TimeStampStream which contains the heartbeat.</param>
    /// <remarks>Sets <see cref="OutputTimeStampStream"/>.</remarks>
    public void SetOutputTimeStampStream(InfoStreamTimeStamp stream)
    {
      OutputTimeStampStream = stream;
      // Reads InputAnalogStream, so the input has to be set before this is called.
      OutputTimeStampStream.SourceStream = InputAnalogStream.Stream;
    }
  }

  // HBDetectorAlgorithmSettings --------------------------------------------------------------------------------------
  /// <summary>
  /// Defines the parameters of heartbeat detection algorithm settings.
  /// </summary>
  public class HBDetectorAlgorithmSettings : BaseAlgorithmSettings
  {
    const int writeVersion = 1;
    const string name = "HBDetectorAlgorithmSettings";

    private AlgorithmEnumParameter<enHBTimeStampType> paramHBTimeStampType;
    private AlgorithmParameter<long> paramDeadTime;
    private AlgorithmParameter<long> paramTick;
    private AlgorithmParameter<long> paramConversionFactor;
    private AlgorithmParameter<long> paramMaxRiseTime;
    private AlgorithmParameter<long> paramMinRiseTime;
    private AlgorithmParameter<TimeStamp> paramUserDefinedThreshold;
    private AlgorithmParameter<long> paramSignalDefinedThreshold;
    private AlgorithmParameter<long> paramSignalDefinedThresholdDuration;
    private AlgorithmParameter<TimeStamp> paramDetectSearchInterval;
    private AlgorithmEnumParameter<enHBDetectMode> paramHBDetectMode;
    private AlgorithmEnumParameter<enHBMinMaxMode> paramHBMinMaxMode;
    private AlgorithmParameter<int> paramSignalExponent;

    /// <summary>
    /// Defines from which part of the heart beat's potential curve a time stamp will be generated.
    /// </summary>
    public enHBTimeStampType HBTimeStampType
    {
      get { return paramHBTimeStampType.Value; }
      set { ChangeParameter(paramHBTimeStampType, value); }
    }

    /// <summary>
    /// Defines how long the algorithm will wait to generate another time stamp
    /// (to avoid to handle the same heart beat twice or more,
    /// if they are in the assignment of <see cref="MaxRiseTime"/>
    /// and <see cref="MinRiseTime"/>).
    /// </summary>
    public TimeStamp DeadTime
    {
      get { return paramDeadTime.Value; }
      // Time values are rounded up to a whole number of ticks. This applies to DeadTime and to the
      // rise times, the threshold duration and the search interval below.
      set { ChangeParameter(paramDeadTime, CorrectForTick(value)); }
    }

    /// <summary>
    /// Duration of one tick. For further details see <see cref="InfoStreamAnalog.Tick"/>.
    /// </summary>
    public TimeStamp Tick
    {
      get { return paramTick.Value; }
      set
      {
        // After the tick changes, the time values stored earlier are realigned to the new tick.
        ChangeParameter(paramTick, value);
        CheckTickSetting();
      }
    }

    /// <summary>
    /// The conversion factor of the analog stream to be analyzed.
    /// </summary>
    public long ConversionFactor
    {
      get { return paramConversionFactor.Value; }
      set { ChangeParameter(paramConversionFactor, value); }
    }

    /// <summary>
    /// The maximal time the heart beat algorithm needs from minimum to maximum and the other way round.
    /// </summary>
    public TimeStamp MaxRiseTime
    {
      get { return paramMaxRiseTime.Value; }
      set { ChangeParameter(paramMaxRiseTime, CorrectForTick(value)); }
    }

    /// <summary>
    /// The minimal time the heart beat algorithm needs from minimum to maximum and the other way round.
    /// </summary>
    public TimeStamp MinRiseTime
    {
      get { return paramMinRiseTime.Value; }
      set { ChangeParameter(paramMinRiseTime, CorrectForTick(value)); }
    }

    /// <summary>
    /// The threshold set by user.
    /// </summary>
    public TimeStamp UserDefinedThreshold
    {
      get { return paramUserDefinedThreshold.Value; }
      set { ChangeParameter(paramUserDefinedThreshold, value); }
    }

    /// <summary>
    /// The threshold highly depends on the signal (recorded cardio potentials), playing technical details a rather big role.
    /// By default the threshold is set to a value good enough to find the apples of a heart-in-a-dish sample.
    /// But in any case you can alter the value by yourself to find the best results suiting your particular signal source and shape
    /// (for example you can set a threshold that matches another project with different cardio tissue).
    /// </summary>
    public long SignalDefinedThreshold
    {
      get { return paramSignalDefinedThreshold.Value; }
      set { ChangeParameter(paramSignalDefinedThreshold, value); }
    }

    /// <summary>
    /// Duration analog signal has to cross <see cref="SignalDefinedThreshold"/> to set that line as new baseline
    /// </summary>
    public TimeStamp SignalDefinedThresholdDuration
    {
      get { return paramSignalDefinedThresholdDuration.Value; }
      set { ChangeParameter(paramSignalDefinedThresholdDuration, CorrectForTick(value)); }
    }

    /// <summary>
    /// Interval where the min and max value are searched in.
    /// </summary>
    public TimeStamp DetectSearchInterval
    {
      get { return paramDetectSearchInterval.Value; }
      set { ChangeParameter(paramDetectSearchInterval, CorrectForTick(value)); }
    }

    /// <summary>
    /// Defines whether the heart beat algorithm should take the user defined threshold value or the one defined by the signal.
    /// </summary>
    public enHBDetectMode HBDetectMode
    {
      get { return paramHBDetectMode.Value; }
      set { ChangeParameter(paramHBDetectMode, value); }
    }

    /// <summary>
    /// Defines minimal or maximal value is used to generate the time stamp.
    /// </summary>
    public enHBMinMaxMode HBMinMaxMode
    {
      get { return paramHBMinMaxMode.Value; }
      set { ChangeParameter(paramHBMinMaxMode, value); }
    }

    /// <summary>
    /// Defines the signal's exponent of the signal to be analyzed.
    /// If an exponent is changed the user defined threshold will be corrected accordingly
    /// (but only if notification is turned on).
    /// </summary>
    public int SignalExponent
    {
      get { return paramSignalExponent.Value; }
      set
      {
        if (paramSignalExponent.Value != value)
        {
          // Notifications are off so that the threshold change is not reported on its own. Only
          // the exponent change below is reported.
          Notify = false;
          // The threshold is rescaled with the old exponent before the exponent itself changes.
          // Example: -5000 at exponent -12 becomes -5000 * 10^(-12 - -9) = -5 at exponent -9. The
          // cast to long truncates toward zero, so going to a coarser unit drops fractions.
          UserDefinedThreshold = (long)(UserDefinedThreshold * Math.Pow(10, (paramSignalExponent.Value - value)));
          Notify = true;
          ChangeParameter(paramSignalExponent, value);
        }
      }
    }

    /// <summary>
    /// Basic constructor.
    /// </summary>
    /// <param name="id">ID of the settings.</param>
    /// <param name="tick">Duration of a tick of the analysed stream.</param>
    /// <param name="conversionFactor">Conversion factor of the analysed stream.</param>
    public HBDetectorAlgorithmSettings(int id, long tick, long conversionFactor)
      : base(id)
    {
      // The parameters must exist before Tick is set, because the Tick setter realigns DeadTime
      // and the other time values.
      InitializeParameters();
      // Setting Tick here rounds the default times up to multiples of the given tick.
      this.Tick = tick;
      this.ConversionFactor = conversionFactor;
    }

    private void InitializeParameters()
    {
      paramHBTimeStampType = new AlgorithmEnumParameter<enHBTimeStampType>("HBTimeStampType",
                                                                           enHBTimeStampType.Minimum, EnumWriter,
                                                                           EnumReader<enHBTimeStampType>);
      AddParameter(paramHBTimeStampType);

      paramDeadTime = new AlgorithmParameter<long>("DeadTime", Tools.Convert.Time("200 ms"), Tools.Convert.Time,
                                                   Tools.Convert.Time);
      AddParameter(paramDeadTime);

      paramTick = new AlgorithmParameter<long>("Tick", 1, LongWriter, LongReader);
      AddParameter(paramTick);

      paramConversionFactor = new AlgorithmParameter<long>("ConversionFactor", 0, LongWriter, LongReader);
      AddParameter(paramConversionFactor);

      paramMaxRiseTime = new AlgorithmParameter<long>("MaxRiseTime", Tools.Convert.Time("1 ms"), Tools.Convert.Time,
                                                      Tools.Convert.Time);
      AddParameter(paramMaxRiseTime);

      paramMinRiseTime = new AlgorithmParameter<long>("MinRiseTime", Tools.Convert.Time("100 µs"), Tools.Convert.Time,
                                                      Tools.Convert.Time);
      AddParameter(paramMinRiseTime);

      // The lambdas read paramSignalExponent when they run, not when they are created. The
      // threshold is therefore formatted and parsed with the current exponent, even though that
      // field is assigned further down.
      AlgorithmParameter<TimeStamp>.DelegateWrite write = x => Tools.Convert.Voltage(x, paramSignalExponent.Value);
      AlgorithmParameter<TimeStamp>.DelegateRead read = x => Tools.Convert.Voltage(x, paramSignalExponent.Value);
      paramUserDefinedThreshold = new AlgorithmParameter<long>("UserDefinedThreshold",
                                                               Tools.Convert.Voltage("-50 µV", -12), write, read);
      AddParameter(paramUserDefinedThreshold);

      // SignalDefinedThreshold is expected as factor max/min, not value. Will be calculated in algorithms.
      paramSignalDefinedThreshold = new AlgorithmParameter<long>("SignalDefinedThreshold", -10, LongWriter, LongReader);
      AddParameter(paramSignalDefinedThreshold);

      paramSignalDefinedThresholdDuration = new AlgorithmParameter<long>("SignalDefinedThresholdDuration",
                                                                         500000, LongWriter,
                                                                         LongReader);
      AddParameter(paramSignalDefinedThresholdDuration);

      // The stored value is the full interval width, and it is shown as half of it either side.
      // Example: a stored 20 ms is written as "± 10 ms".
      AlgorithmParameter<TimeStamp>.DelegateWrite search = x => "± " + Tools.Convert.Time(x/2);
      paramDetectSearchInterval = new AlgorithmParameter<TimeStamp>("DetectSearchInterval",
                                                                    Tools.Convert.Time("± 10 ms"), search,
                                                                    Tools.Convert.Time);
      AddParameter(paramDetectSearchInterval);

      paramHBDetectMode = new AlgorithmEnumParameter<enHBDetectMode>("HBDetectMode",
                                                                       enHBDetectMode.SignalDefinedThreshold, EnumWriter,
                                                                       EnumReader<enHBDetectMode>);
      AddParameter(paramHBDetectMode);

      paramHBMinMaxMode = new AlgorithmEnumParameter<enHBMinMaxMode>("HBMinMaxMode",
                                                                       enHBMinMaxMode.Global, EnumWriter, EnumReader<enHBMinMaxMode>);
      AddParameter(paramHBMinMaxMode);

      paramSignalExponent = new AlgorithmParameter<int>("SignalExponent",
                                                                       -12, IntWriter, IntReader);
      AddParameter(paramSignalExponent);
    }

    /// <summary>
    /// Gets the name of the settings.
    /// </summary>
    /// <returns>The name of the settings.</returns>
    protected override string GetName()
    {
      return name;
    }

    /// <summary>
    /// Writes the settings to an XML file.
    /// </summary>
    /// <param name="writer"><see cref="XmlWriter"/> to write to.</param>
    public override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      WriteParameter(paramID, writer);
      WriteParameter(paramHBTimeStampType, writer);
      WriteParameter(paramDeadTime, writer);
      WriteParameter(paramMaxRiseTime, writer);
      WriteParameter(paramMinRiseTime, writer);
      WriteParameter(paramUserDefinedThreshold, writer);
      WriteParameter(paramSignalDefinedThreshold, writer);
      WriteParameter(paramSignalDefinedThresholdDuration, writer);
      WriteParameter(paramDetectSearchInterval, writer);
      WriteParameter(paramHBDetectMode, writer);
      WriteParameter(paramHBMinMaxMode, writer);

      writer.WriteEndElement();
    }

    private void CheckTickSetting()
    {
      // Each setter rounds again; a value that is already aligned stays unchanged.
      DeadTime = CorrectForTick(DeadTime);
      MaxRiseTime = CorrectForTick(MaxRiseTime);
      MinRiseTime = CorrectForTick(MinRiseTime);
      SignalDefinedThresholdDuration = CorrectForTick(SignalDefinedThresholdDuration);
      DetectSearchInterval = CorrectForTick(DetectSearchInterval);
    }

    /// <summary>
    /// Rounds up to the next multiple of Tick. Example: with Tick 40, 100 gives ceil(2.5) * 40 =
    /// 120, while 120 is left as it is. Tick must be nonzero, because the remainder is taken by
    /// Tick.
    /// </summary>
    private long CorrectForTick(long value)
    {
      if ((value % Tick) != 0)
      {
        // Dividing as double keeps the fraction so that Ceiling can round up. Integer division
        // would round down instead.
        value = (long)(Math.Ceiling(value/(double)Tick))*Tick;
      }
      return value;
    }
  }

}
