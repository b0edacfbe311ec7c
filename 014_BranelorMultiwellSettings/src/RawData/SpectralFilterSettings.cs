/*
 * Holds the settings of a spectral filter for each algorithm ID, with high-pass, low-pass and
 * notch values plus a tick, together with the filter's analog input and output stream
 * descriptions, and moves them to and from XML. SpectralFilterAlgorithmSettings registers each
 * value as a named parameter with its base class and reads and changes it through that base.
 * SpectralFilterSettings holds these algorithm settings and writes them through WriteSettings. The
 * constructor and both stream setters keep the output stream naming the input stream as its
 * source. Copy and Read turn Notify off while they change state, then call SignalReset once at the
 * end.
 */
using System;
using System.Xml;

using Branelor.DataStream;


namespace Branelor.Multiwell.Settings.RawData
{
  /// <summary>
  /// spectral filter algorithm settings.
  /// </summary>
  public class SpectralFilterAlgorithmSettings : BaseAlgorithmSettings
  {
    /// <summary>
    /// Each member has an explicit number, so its integer value stays the same if members are
    /// reordered or inserted.
    /// </summary>
    public enum enFamilyType { RBJ =0, Bessel = 1, Butterworth = 2, ChebyshevI = 3, ChebyshevII = 4, Elliptic = 5, Legendre = 6, Custom = 7, Notch = 8, Unknown = 9 };

    /// <summary>
    /// InitializeParameter creates and registers every parameter field. Until it runs, these fields
    /// are null and the properties below cannot be used.
    /// </summary>
    private AlgorithmParameter<long> paramTick;
    private AlgorithmParameter<bool> paramHpActive;
    private AlgorithmParameter<bool> paramLpActive;
    private AlgorithmParameter<bool> paramNotchActive;
    private AlgorithmEnumParameter<enFamilyType> paramHpFamilyType;
    private AlgorithmEnumParameter<enFamilyType> paramLpFamilyType;

    /// <summary>
    /// Starts at 1 in InitializeParameter and is then set from the constructor argument. It is not
    /// among the parameters Write emits.
    /// </summary>
    public long Tick
    {
      get
      {
        return paramTick.Value;
      }
      set
      {
        ChangeParameter(paramTick, value);
      }
    }

    public bool HighPassActive
    {
      get
      {
        return paramHpActive.Value;
      }
      set
      {
        ChangeParameter(paramHpActive, value);
      }
    }

    public enFamilyType HighPassFamilyType
    {
      get
      {
        return paramHpFamilyType.Value;
      }
      set
      {
        ChangeParameter(paramHpFamilyType, value);
      }
    }

    /// <summary>
    /// Orders, frequencies and ripples all default to 0, and the high-pass, low-pass and notch
    /// flags default to false.
    /// </summary>
    public int HighPassOrder
    {
      get
      {
        return paramHpOrder.Value;
      }
      set
      {
        ChangeParameter(paramHpOrder, value);
      }
    }

    public decimal HighPassFrequency
    {
      get
      {
        return paramHpFrequency.Value;
      }
      set
      {
        ChangeParameter(paramHpFrequency, value);
      }
    }

    public decimal HighPassRippleDb
    {
      get
      {
        return paramHpRipple.Value;
      }
      set
      {
        ChangeParameter(paramHpRipple, value);
      }
    }

    public bool LowPassActive
    {
      get
      {
        return paramLpActive.Value;
      }
      set
      {
        ChangeParameter(paramLpActive, value);
      }
    }

    public enFamilyType LowPassFamilyType
    {
      get
      {
        return paramLpFamilyType.Value;
      }
      set
      {
        ChangeParameter(paramLpFamilyType, value);
      }
    }

    public int LowPassOrder
    {
      get
      {
        return paramLpOrder.Value;
      }
      set
      {
        ChangeParameter(paramLpOrder, value);
      }
    }

    public decimal LowPassFrequency
    {
      get
      {
        return paramLpFrequency.Value;
      }
      set
      {
        ChangeParameter(paramLpFrequency, value);
      }
    }

    public decimal LowPassRippleDb
    {
      get
      {
        return paramLpRipple.Value;
      }
      set
      {
        ChangeParameter(paramLpRipple, value);
      }
    }

    public bool NotchActive
    {
      get
      {
        return paramNotchActive.Value;
      }
      set
      {
        ChangeParameter(paramNotchActive, value);
      }
    }

    public decimal NotchFrequency
    {
      get
      {
        return paramNotchFrequency.Value;
      }
      set
      {
        ChangeParameter(paramNotchFrequency, value);
      }
    }


    /// <summary>
    /// Initialize the parameter collection.
    /// </summary>
    private void InitializeParameter()
    {
      
      // Each parameter is added right after it is created. Its name string and its writer and
      // reader delegates match its value type, for example decimal with DecimalWriter and
      // DecimalReader.
      paramTick = new AlgorithmParameter<long>("Tick", 1,
        LongWriter,
        LongReader);
      AddParameter(paramTick);

      paramHpActive = new AlgorithmParameter<bool>("HighPassActive", false,
        BoolWriter,
        BoolReader);
      AddParameter(paramHpActive);

      paramLpActive = new AlgorithmParameter<bool>("LowPassActive", false,
        BoolWriter,
        BoolReader);
      AddParameter(paramLpActive);

      paramNotchActive = new AlgorithmParameter<bool>("NotchActive", false,
        BoolWriter,
        BoolReader);
      AddParameter(paramNotchActive);

      // Both family types default to Butterworth, even though both filters start inactive.
      paramHpFamilyType = new AlgorithmEnumParameter<enFamilyType>("HighPassFamilyType", enFamilyType.Butterworth,
        EnumWriter<enFamilyType>,
        EnumReader<enFamilyType>);
      AddParameter(paramHpFamilyType);

      paramLpFamilyType = new AlgorithmEnumParameter<enFamilyType>("LowPassFamilyType", enFamilyType.Butterworth,
        EnumWriter<enFamilyType>,
        EnumReader<enFamilyType>);
      AddParameter(paramLpFamilyType);

      paramHpOrder = new AlgorithmParameter<int>("HighPassOrder", 0,
        IntWriter,
        IntReader);
      AddParameter(paramHpOrder);

      paramLpOrder = new AlgorithmParameter<int>("LowPassOrder", 0,
        IntWriter,
        IntReader);
      AddParameter(paramLpOrder);

      paramHpFrequency = new AlgorithmParameter<decimal>("HighPassFrequency", 0,
        DecimalWriter,
        DecimalReader);
      AddParameter(paramHpFrequency);

      paramLpFrequency = new AlgorithmParameter<decimal>("LowPassFrequency", 0,
        DecimalWriter,
        DecimalReader);
      AddParameter(paramLpFrequency);

      paramHpRipple = new AlgorithmParameter<decimal>("HighPassRippleDb", 0,
        DecimalWriter,
        DecimalReader);
      AddParameter(paramHpRipple);

      paramLpRipple = new AlgorithmParameter<decimal>("LowPassRippleDb", 0,
        DecimalWriter,
        DecimalReader);
      AddParameter(paramLpRipple);

      paramNotchFrequency = new AlgorithmParameter<decimal>("NotchFrequency", 0,
        DecimalWriter,
        DecimalReader);
      AddParameter(paramNotchFrequency);
    }

    private AlgorithmParameter<int> paramHpOrder;
    private AlgorithmParameter<decimal> paramHpFrequency;
    private AlgorithmParameter<decimal> paramHpRipple;

    private AlgorithmParameter<int> paramLpOrder;
    private AlgorithmParameter<decimal> paramLpFrequency;
    private AlgorithmParameter<decimal> paramLpRipple;

    private AlgorithmParameter<decimal> paramNotchFrequency;


    const int writeVersion = 1;
    const string name = "SpectralFilterAlgorithmSettings";

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="id">Unique ID of the algorithm.</param>
    /// <param name="tick">Sample frequency.</param>
    public SpectralFilterAlgorithmSettings(int id, long tick)
      : base(id)
    {
      // This call must come before the Tick assignment, because the Tick setter hands paramTick to
      // ChangeParameter. Example: new SpectralFilterAlgorithmSettings(3, 1000) ends with Tick 1000
      // and every other parameter at its default.
      InitializeParameter();
      Tick = tick;
    }

    
    /// <summary>
    /// Write the spectral filter settings to file.
    /// </summary>
    /// <param name="writer">XML writer.</param>
    public override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);

      writer.WriteAttributeString("Version", writeVersion.ToString());

      // Writes the base ID parameter, then the high-pass, low-pass and notch parameters in a fixed
      // order, which leaves out Tick.
      WriteParameter(paramID, writer);
      WriteParameter(paramHpActive, writer);
      WriteParameter(paramHpFamilyType, writer);
      WriteParameter(paramHpFrequency, writer);
      WriteParameter(paramHpOrder, writer);
      WriteParameter(paramHpRipple, writer);
      WriteParameter(paramLpActive, writer);
      WriteParameter(paramLpFamilyType, writer);
      WriteParameter(paramLpFrequency, writer);
      WriteParameter(paramLpOrder, writer);
      WriteParameter(paramLpRipple, writer);
      WriteParameter(paramNotchActive, writer);
      WriteParameter(paramNotchFrequency, writer);

      writer.WriteEndElement();
    }

    /// <summary>
    /// Get the xml name.
    /// </summary>
    /// <returns>Name</returns>
    protected override string GetName()
    {
      return name;
    }
  }


  /// <summary>
  /// spectral filter settings.
  /// </summary>
  public class SpectralFilterSettings : BaseInstrumentSettings<SpectralFilterAlgorithmSettings>
  {
    /// <summary>
    /// RawDataSettings reads this element only when its own stored version is above 1.
    /// </summary>
    const int writeVersion = 1;
    const string name = "SpectralFilterSettings";

    public InfoStreamAnalog InputAnalogStream { get; private set; }
    public InfoStreamAnalog OutputAnalogStream { get; private set; }

    /// <summary>
    /// Constructor.
    /// </summary>
    public SpectralFilterSettings() 
      : base(enAnalysisInstrument.SpectralFilter)
    {
      // The input gets a fresh Guid and an empty source. The output gets its own fresh Guid and
      // takes the input's Guid as its source.
      InputAnalogStream = new InfoStreamAnalog();
      InputAnalogStream.StreamType = Branelor.DataStream.enStreamType.Analog;
      InputAnalogStream.DataSubType = Branelor.DataStream.enAnalogSubType.Raw;
      InputAnalogStream.Stream = Guid.NewGuid();
      InputAnalogStream.SourceStream = Guid.Empty;
      InputAnalogStream.Label = "Analog Data";

      OutputAnalogStream = new InfoStreamAnalog();
      OutputAnalogStream.StreamType = Branelor.DataStream.enStreamType.Analog;
      OutputAnalogStream.DataSubType = Branelor.DataStream.enAnalogSubType.Raw;
      OutputAnalogStream.Stream = Guid.NewGuid();
      OutputAnalogStream.SourceStream = InputAnalogStream.Stream;
      OutputAnalogStream.Label = "Analog Data";
    }


    /// <summary>
    /// Copy another spectral filter setting.
    /// </summary>
    /// <param name="source">Source settigns.</param>
    public void Copy(SpectralFilterSettings source)
    {
      // Notify stays off while the streams and algorithm settings change. It is turned back on
      // just before SignalReset, so the reset comes once, after the whole copy.
      Notify = false;

      // The input is set before the output. SetInputAnalogStream relinks the old output, and then
      // SetOutputAnalogStream points the newly taken output at source.InputAnalogStream.Stream.
      InputAnalogStream = source.InputAnalogStream;
      SetInputAnalogStream(InputAnalogStream);
      OutputAnalogStream = source.OutputAnalogStream;
      SetOutputAnalogStream(OutputAnalogStream);

      base.Copy(source);

      Notify = true;
      SignalReset();
    }

    /// <summary>
    /// Read settigs from file.
    /// </summary>
    /// <param name="reader">xml data reader.</param>
    public override void Read(XmlReader reader)
    {
      Notify = false;
      // IsStartElement also skips whitespace and other non-content nodes. Its result is ignored,
      // and the name check below decides whether reading continues.
      reader.Read();
      reader.IsStartElement();

      if (name == reader.Name)
      {
        // A missing Version attribute makes int.Parse throw. The loop below reads the same way
        // whatever the version is.
        Version = int.Parse(reader.GetAttribute("Version"));
      }
      else
      {
        // A wrong element name aborts before any existing settings are cleared.
        throw new System.FieldAccessException("Cannot read SpectralFilter settings from settings file.");
      }

      // Reading stops at this element's own end tag, so nested elements with other names are
      // passed over.
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
        {
          break;
        }

        // Only a non-empty AlgorithmSettings element is parsed. An empty one leaves the current
        // algorithm settings as they were.
        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement &&
          ("AlgorithmSettings" == reader.Name))
        {
          // Existing settings are cleared only once this element is found, and then Count entries
          // are read in order. A Count of 0 leaves the collection empty, and a missing Count makes
          // int.Parse throw.
          ClearSettings();
          int count = int.Parse(reader.GetAttribute("Count"));
          for (int i = 0; i < count; i++)
          {
            // The ID -1 and tick 1 are only initial values. The entry is keyed by a.ID as it
            // stands after a.Read.
            SpectralFilterAlgorithmSettings a = new SpectralFilterAlgorithmSettings(-1, 1);
            a.Read(reader);
            Add(a.ID, a);
          }
        }
      }
      // Only algorithm settings come from the file, so InputAnalogStream and OutputAnalogStream
      // keep their current values.
      Notify = true;
      SignalReset();
    }

    /// <summary>
    /// Write settings to file.
    /// </summary>
    /// <param name="writer">XML file writer.</param>
    public override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);

      writer.WriteAttributeString("Version", writeVersion.ToString());

      // Writes the algorithm settings only. The stream descriptions are not written.
      WriteSettings(writer);

      writer.WriteEndElement();
    }

    /// <summary>
    /// Set Track Data Analog input.
    /// </summary>
    /// <param name="stream">Track data analog input stream info.</param>
    public void SetInputAnalogStream(InfoStreamAnalog stream)
    {
      // The existing output is relinked so that its SourceStream equals the new input's Stream.
      InputAnalogStream = stream;
      OutputAnalogStream.SourceStream = stream.Stream;
    }

    /// <summary>
    /// Set Track Data Analog output.
    /// </summary>
    /// <param name="stream">Track data analog input stream info.</param>
    public void SetOutputAnalogStream(InfoStreamAnalog stream)
    {
      // The incoming output is changed in place to take the current input as its source, replacing
      // any SourceStream it carried.
      OutputAnalogStream = stream;
      OutputAnalogStream.SourceStream = InputAnalogStream.Stream;
    }
  }
}
