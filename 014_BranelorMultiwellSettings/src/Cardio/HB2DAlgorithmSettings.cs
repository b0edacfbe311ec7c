/*
 * Settings for one HB2D algorithm entry: a propagation time, a minimum number of cluster channels,
 * and a tick. The propagation time is kept a multiple of the tick: changing the tick rounds it up
 * to the next multiple, and setting it directly rounds it the same way.
 */
using System;
using System.Xml;
using BranelorDataStream = Branelor.DataStream;

namespace Branelor.Multiwell.Settings.Cardio
{
  public class HB2DAlgorithmSettings : BaseAlgorithmSettings
  {
    // Version
    private const int writeVersion = 1;
    private const string name = "HB2DAlgorithmSettings";

    // Paramters.
    private AlgorithmParameter<Int64> paramTick;

    private AlgorithmParameter<Int64> paramPropagationTime;
    public long PropagationTime
    {
      get
      {
        return paramPropagationTime.Value;
      }
      set
      {
        this.ChangeParameter(paramPropagationTime, CorrectForTick(value));
      }
    }

    private AlgorithmParameter<Int32> paramMinClusterChannels;
    public int MinimumClusterChannels
    {
      get
      {
        return paramMinClusterChannels.Value;
      }
      set
      {
        this.ChangeParameter(paramMinClusterChannels, value);
      }
    }

    // Constructor
    public HB2DAlgorithmSettings(int id, long tick) : base(id)
    {
      InitializeParameters();
      // Tick is set after the parameters exist, so the 10 ms default is rounded to the given tick.
      // Tick must be non-zero, because CorrectForTick divides by it.
      this.Tick = tick;
      // Notify is turned on only after the initial values are in place.
      this.Notify = true;
    }

    // Intializer.
    private void InitializeParameters()
    {
      paramMinClusterChannels = new AlgorithmParameter<Int32>("MinimumClusterChannels", 2, IntWriter, IntReader);
      this.AddParameter(paramMinClusterChannels);

      paramPropagationTime = new AlgorithmParameter<Int64>("PropagationTime", Branelor.Tools.Convert.Time("10 ms"),
        LongWriter, LongReader);
      this.AddParameter(paramPropagationTime);

      // Tick is registered as a parameter, but Write does not emit it, so its value comes from the
      // constructor.
      paramTick = new AlgorithmParameter<Int64>("Tick", 0, LongWriter, LongReader);
      this.AddParameter(paramTick);
    }

    // Write.
    public override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      this.WriteParameter(paramID, writer);
      this.WriteParameter(paramPropagationTime, writer);
      this.WriteParameter(paramMinClusterChannels, writer);

      writer.WriteEndElement();
    }

    protected override string GetName() { return name; }

    // Changes the Tick.
    public long Tick
    {
      get
      {
        return paramTick.Value;
      }
      set
      {
        this.ChangeParameter(paramTick, value);
        CheckTickSetting();
      }
    }

    private void CheckTickSetting()
    {
      // Goes through the PropagationTime setter, so the rounded value is applied through
      // ChangeParameter.
      PropagationTime = CorrectForTick(PropagationTime);
    }

    // Corrects all streaming setting to be multiples of the tick.
    private long CorrectForTick(long value)
    {
      // Example with Tick 100: 250 leaves a remainder of 50 and becomes Ceiling(2.5) × 100 = 300,
      // while 200 is returned unchanged. A Tick of zero makes % throw DivideByZeroException.
      if (value % Tick != 0)
      {
        value = (long)(Math.Ceiling((double)value / (double)Tick) * Tick);
      }
      return value;
    }
  }
}
