/*
 * Settings for one heartbeat averager entry: a tick, a conversion factor, and pre and post
 * intervals that are kept multiples of the tick. Setting the tick rounds both intervals up to the
 * next multiple, and setting either interval rounds it the same way. Write emits only the ID and
 * the two intervals, so the tick and the conversion factor come from the constructor.
 */
using System;
using System.Xml;

namespace Branelor.Multiwell.Settings.Cardio
{
  public class HBAveragerAlgorithmSettings : BaseAlgorithmSettings
  {
    // Version
    private const int writeVersion = 1;
    private const string name = "HBAveragerAlgorithmSettings";

    // Paramters.
    private AlgorithmParameter<Int64> paramTick;
    public long Tick
    {
      get
      {
        return paramTick.Value;
      }
      set
      {
        // The parameter is changed before the intervals are re-rounded, so the rounding uses the
        // new tick.
        this.ChangeParameter(paramTick, value);
        CheckTickSetting();
      }
    }

    private AlgorithmParameter<Int64> paramConversionFactor;
    public long ConversionFactor
    {
      get
      {
        return paramConversionFactor.Value;
      }
      set
      {
        this.ChangeParameter(paramConversionFactor, value);
      }
    }

    private AlgorithmParameter<Int64> paramPreInterval;
    public long PreInterval
    {
      get
      {
        return paramPreInterval.Value;
      }
      set
      {
        this.ChangeParameter(paramPreInterval, CorrectForTick(value));
      }
    }

    private AlgorithmParameter<Int64> paramPostInterval;
    public long PostInterval
    {
      get
      {
        return paramPostInterval.Value;
      }
      set
      {
        this.ChangeParameter(paramPostInterval, CorrectForTick(value));
      }
    }
    
    // Constructor.
    public HBAveragerAlgorithmSettings(int id, long tick, long conversionFactor) : base(id)
    {
      // Tick is set first and rounds the default intervals. It must be non-zero, because
      // CorrectForTick divides by it.
      InitializeParameters();
      Tick = tick;
      ConversionFactor = conversionFactor;
    }

    // Intializer.
    private void InitializeParameters()
    {
      // Defaults: tick 100, conversion factor 100, pre interval 10000 and post interval 500000.
      // Tick is parsed as plain Int64 text.
      paramTick = new AlgorithmParameter<Int64>("Tick", 100,
        LongWriter, (x => { return Int64.Parse(x); }));
      this.AddParameter(paramTick);

      paramConversionFactor = new AlgorithmParameter<Int64>("ConversionFactor", 100,
        LongWriter, LongReader);
      this.AddParameter(paramConversionFactor);

      paramPreInterval = new AlgorithmParameter<Int64>("PreInterval", 10000, LongWriter, LongReader);
      this.AddParameter(paramPreInterval);

      paramPostInterval = new AlgorithmParameter<Int64>("PostInterval", 500000, LongWriter, LongReader);
      this.AddParameter(paramPostInterval);
    }

    protected override string GetName() { return name; }

    // Write
    public override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      // Tick and conversion factor are not written.
      this.WriteParameter(paramID, writer);
      this.WriteParameter(paramPreInterval, writer);
      this.WriteParameter(paramPostInterval, writer);
      writer.WriteEndElement();
    }

    private void CheckTickSetting()
    {
      PreInterval = CorrectForTick(PreInterval);
      PostInterval = CorrectForTick(PostInterval);
    }

    // Corrects all streaming setting to be multiples of the tick.
    private long CorrectForTick(long value)
    {
      // Example with Tick 3000: PreInterval 10000 leaves a remainder of 1000 and becomes
      // Ceiling(3.33) × 3000 = 12000. PostInterval 500000 becomes 167 × 3000 = 501000.
      if (value % Tick != 0)
      {
        value = (long)(Math.Ceiling((double)value / (double)Tick) * Tick);
      }
      return value;
    }
  }
}
