/*
 * Offline Cardio channel selection settings that add beats-per-minute, Na peak amplitude and
 * T-detection criteria to the base offline settings. Each criterion is an AlgorithmParameter
 * registered with the base. Its property returns the value and routes changes through
 * ChangeParameter. The amplitude is kept as an integer scaled by the base's signal exponent: it is
 * converted to and from text with that exponent, and the stored integer is rescaled when the
 * exponent changes.
 */
using System;
using System.Xml;

namespace Branelor.Multiwell.Settings.Cardio
{
  public class CardioOfflineChannelSelectionAlgorithmSettings : BaseOfflineChannelSelectionAlgorithmSettings
  {
    // Constants.
    private const int writeVersion = 2;
    /// <summary>
    /// Same element name as the online Cardio channel selection settings.
    /// </summary>
    private const String name = "ChannelSelectionAlgorithmSettings";

    // Settings.
    private AlgorithmParameter<Boolean> paramUseMinBeatsPerMinute;
    public Boolean UseMinBeatsPerMinute
    {
      get
      {
        return paramUseMinBeatsPerMinute.Value;
      }
      set
      {
        this.ChangeParameter(paramUseMinBeatsPerMinute, value);
      }
    }
    private AlgorithmParameter<Int32> paramMinBeatsPerMinute;
    public int MinBeatsPerMinute
    {
      get
      {
        return paramMinBeatsPerMinute.Value;
      }
      set
      {
        this.ChangeParameter(paramMinBeatsPerMinute, value);
      }
    }

    private AlgorithmParameter<Boolean> paramUseMinNaPeakAmplitude;
    public Boolean UseMinNaPeakAmplitude
    {
      get
      {
        return paramUseMinNaPeakAmplitude.Value;
      }
      set
      {
        this.ChangeParameter(paramUseMinNaPeakAmplitude, value);
      }
    }
    private AlgorithmParameter<Int64> paramMinNaPeakAmplitude;
    public long MinNaPeakAmplitude
    {
      get
      {
        return paramMinNaPeakAmplitude.Value;
      }
      set
      {
        this.ChangeParameter(paramMinNaPeakAmplitude, value);
      }
    }
    private AlgorithmParameter<Boolean> paramUseHasTDetection;
    public Boolean UseHasTDetection
    {
      get
      {
        return paramUseHasTDetection.Value;
      }
      set
      {
        this.ChangeParameter(paramUseHasTDetection, value);
      }
    }

    // Constructor.
    public CardioOfflineChannelSelectionAlgorithmSettings(int id) : base(id)
    {
      InitializeParameter();
    }

    // Initializer.
    private void InitializeParameter()
    {
      // Defaults: 10 beats per minute, with all three Use flags set to true.
      paramMinBeatsPerMinute = new AlgorithmParameter<Int32>("MinBeatsPerMinute", 10, IntWriter, IntReader);
      this.AddParameter(paramMinBeatsPerMinute);

      // The default is converted with -12 as the exponent argument, not with the current signal
      // exponent.
      long DefaultMinNaPeakAmplitude = Branelor.Tools.Convert.Voltage("100 µV", -12);
      // The lambdas capture this and read paramSignalExponent only when they run, so the text is
      // produced with whatever exponent is current at that moment.
      AlgorithmParameter<long>.DelegateWrite writer = (x => { return Branelor.Tools.Convert.Voltage(x, paramSignalExponent.Value); });
      // Version 1 elements hold the amplitude as a plain integer. Later versions hold a voltage
      // string that is converted with the current signal exponent, the same way the writer
      // produced it.
      AlgorithmParameter<long>.DelegateRead reader = (x => { return Version == 1 ? Int64.Parse(x) : Branelor.Tools.Convert.Voltage(x, paramSignalExponent.Value); });
      paramMinNaPeakAmplitude = new AlgorithmParameter<Int64>("MinNaPeakAmplitude", DefaultMinNaPeakAmplitude, writer, reader);
      this.AddParameter(paramMinNaPeakAmplitude);

      paramUseHasTDetection = new AlgorithmParameter<bool>("UseHasTDetection", true, BoolWriter, BoolReader);
      this.AddParameter(paramUseHasTDetection);

      paramUseMinBeatsPerMinute = new AlgorithmParameter<bool>("UseMinBeatsPerMinute", true, BoolWriter, BoolReader);
      this.AddParameter(paramUseMinBeatsPerMinute);

      paramUseMinNaPeakAmplitude = new AlgorithmParameter<bool>("UseMinNaPeakAmplitude", true, BoolWriter, BoolReader);
      this.AddParameter(paramUseMinNaPeakAmplitude);
    }

    // Write.
    public override void Write(XmlWriter writer)
    {
      // Base parameters come first, then the Cardio criteria, with each Use flag written just
      // ahead of its threshold.
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());
      this.WriteParameter(paramID, writer);
      this.WriteParameter(paramChannelSelectionType, writer);

      this.WriteParameter(paramSelectionForDose, writer);
      this.WriteParameter(paramIncludePreviousDoses, writer);
      this.WriteParameter(paramMinActiveChannelsPerWell, writer);
      this.WriteParameter(paramOnlyActiveWells, writer);
      this.WriteParameter(paramUseHasTDetection, writer);

      this.WriteParameter(paramUseMinBeatsPerMinute, writer);
      this.WriteParameter(paramMinBeatsPerMinute, writer);

      this.WriteParameter(paramUseMinNaPeakAmplitude, writer);
      this.WriteParameter(paramMinNaPeakAmplitude, writer);

      writer.WriteEndElement();
    }

    protected override string GetName() { return name; }

    /// <summary>
    /// Rescales the stored amplitude so it keeps the same voltage under newExponent, multiplying it
    /// by 10^(current exponent − newExponent). Example: 5500 moving from exponent -9 to -6 becomes
    /// 5500 × 10^-3 = 5.5, which the cast truncates to 5.
    /// </summary>
    protected override void ApplySignalExponentChange(int newExponent)
    {
      MinNaPeakAmplitude = (long)((double)MinNaPeakAmplitude * Math.Pow(10, paramSignalExponent.Value - newExponent));
    }
  }
}
