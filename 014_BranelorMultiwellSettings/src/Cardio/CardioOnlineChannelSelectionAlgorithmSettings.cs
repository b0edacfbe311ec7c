/*
 * Online Cardio channel selection settings that add one selection duration parameter to the base
 * settings and write it together with the ID in a version 1 element.
 */
using System;
using System.Xml;

namespace Branelor.Multiwell.Settings.Cardio
{
  public class CardioOnlineChannelSelectionAlgorithmSettings : BaseChannelSelectionAlgorithmSettings
  {
    // Constants.
    private const int writeVersion = 1;
    /// <summary>
    /// Shares its element name with the offline Cardio settings.
    /// </summary>
    private const String name = "ChannelSelectionAlgorithmSettings";

    // Settings.
    private AlgorithmParameter<Int64> paramSelectionDuration;
    public long SelectionDuration
    {
      get { return paramSelectionDuration.Value; }
      set { this.ChangeParameter(paramSelectionDuration, value); }
    }

    // Constructor.
    public CardioOnlineChannelSelectionAlgorithmSettings(int id) : base(id)
    {
      InitializeParameters();
    }

    // Initializer.
    private void InitializeParameters()
    {
      // Defaults to 10 s. The Convert.Time overloads serve as both writer and reader, converting
      // between the stored integer and its text form.
      paramSelectionDuration = new AlgorithmParameter<Int64>("SelectionDuration", Branelor.Tools.Convert.Time("10 s"),
        Branelor.Tools.Convert.Time, Branelor.Tools.Convert.Time);
      this.AddParameter(paramSelectionDuration);
    }

    // Write.
    public override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());
      this.WriteParameter(paramID, writer);
      this.WriteParameter(paramSelectionDuration, writer);
      writer.WriteEndElement();
    }

    protected override string GetName() { return name; }
  }
}
