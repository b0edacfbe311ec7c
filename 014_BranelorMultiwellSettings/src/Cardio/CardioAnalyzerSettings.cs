/*
 * Bundles the Cardio analysis sub-settings (heartbeat detector, HB2D, averager, QT detector,
 * channel selection and per-well min/max) and handles them as one unit for construction, copying,
 * XML persistence, experiment tagging and comparison. Write puts the children inside one versioned
 * element in a fixed order. Read takes them back in that same order and uses the stored version to
 * skip sections that older files lack. Min/max entries are rebuilt from the detector's wells
 * during Read, so the detector section must be read first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings.Displays;

namespace Branelor.Multiwell.Settings.Cardio
{
  public class CardioAnalyzerSettings
  {
    /// <summary>
    /// Written as the Version attribute. Read treats version 1 as having no channel selection data,
    /// and versions 1 and 2 as having no min/max data.
    /// </summary>
    private const int writeVersion = 3;

    // The Settings

    public HB2DSettings HB2DSettings { get; set; }
    public HBAveragerSettings HBAveragerSettings { get; set; }

    public HBDetectorSettings HBDetectorSettings { get; set; }
    public QTDetectorSettings QTDetectorSettings { get; set; }

    public ChannelSelectionSettings ChannelSelectionSettings { get; set; }

    public AverageMinMaxSettings MinMaxDetectorSettings { get; set; }

    // Checker.

    public Boolean IsAnalyzer { get; }

    // Name.

    public readonly String Name = "CardioAnalyzerSettings";

    /// <summary>
    /// isAnalyzer decides whether Read loads min/max settings. It is also handed, with the Cardio
    /// application, to the factory behind the channel selection settings.
    /// </summary>
    public CardioAnalyzerSettings(Boolean isAnalyzer)
    {
      IsAnalyzer = isAnalyzer;

      this.HB2DSettings = new HB2DSettings();
      this.HBAveragerSettings = new HBAveragerSettings();

      this.HBDetectorSettings = new HBDetectorSettings();
      this.QTDetectorSettings = new QTDetectorSettings();

      this.MinMaxDetectorSettings = new AverageMinMaxSettings();

      MultiwellSettings.enApplication enApplication = MultiwellSettings.enApplication.Cardio;
      ChannelSelectionAlgorithmSettingsFactory factory = new ChannelSelectionAlgorithmSettingsFactory(enApplication, isAnalyzer);
      this.ChannelSelectionSettings = new ChannelSelectionSettings(factory);
    }

    public void Copy(CardioAnalyzerSettings source)
    {
      this.HB2DSettings.Copy(source.HB2DSettings);
      this.HBAveragerSettings.Copy(source.HBAveragerSettings);

      this.HBDetectorSettings.Copy(source.HBDetectorSettings);
      this.QTDetectorSettings.Copy(source.QTDetectorSettings);
      // The channel selection settings may differ in runtime type between instances. They are
      // copied only when both types match; otherwise this instance keeps its own values.
      if (this.ChannelSelectionSettings.GetType() == source.ChannelSelectionSettings.GetType())
        this.ChannelSelectionSettings.Copy(source.ChannelSelectionSettings);

      this.MinMaxDetectorSettings.Copy(source.MinMaxDetectorSettings);
    }

    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement(Name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      // Read takes the children back in exactly this order.
      this.HBDetectorSettings.Write(writer);
      this.HB2DSettings.Write(writer);
      this.HBAveragerSettings.Write(writer);
      this.QTDetectorSettings.Write(writer);
      this.ChannelSelectionSettings.Write(writer);
      this.MinMaxDetectorSettings.Write(writer);

      writer.WriteEndElement();
    }

    public void Read(XmlReader reader, GalmeNex.InfoPlate.enPlateLayout layout)
    {
      // IsStartElement moves to the next content node and skips whitespace, so reader.Name is this
      // element's name for the check below. A missing Version attribute makes int.Parse throw.
      reader.Read();
      reader.IsStartElement();
      int fileVersion;
      if (Name == reader.Name)
        fileVersion = int.Parse(reader.GetAttribute("Version"));
      else
        throw new FieldAccessException("Cannot read Analyzer settings from settings file.");

      this.HBDetectorSettings.Read(reader);
      this.HB2DSettings.Read(reader);
      this.HBAveragerSettings.Read(reader);
      this.QTDetectorSettings.Read(reader);
      // Version 1 files have no channel selection element, so the current channel selection values
      // stay as they are.
      if (fileVersion > 1)
        this.ChannelSelectionSettings.Read(reader);
      // The plate layout is set before any min/max entries are created, because each new entry is
      // given this plate.
      MinMaxDetectorSettings.Plate.Initialize(layout);

      // Non-analyzer instances leave min/max untouched. Any min/max element in the file is then
      // passed over by the loop below.
      if (IsAnalyzer)
        ReadMinMaxDetectorSettings(reader, fileVersion);

      // Advances past whatever is left of this element, including sections not read above, and
      // stops on its end tag.
      while (reader.Read())
      {
        if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == Name)
          break;
      }
    }

    /// <summary>
    /// Rebuilds min/max with one default entry for each well known to the heartbeat detector, then
    /// reads the stored section when version is above 2. Example: a version 2 file whose detector
    /// holds 24 wells ends with 24 default entries.
    /// </summary>
    private void ReadMinMaxDetectorSettings(System.Xml.XmlReader reader, int version)
    {
      MinMaxDetectorSettings.ClearSettings();
      foreach (KeyValuePair<WellIdentifier, HBDetectorAlgorithmSettings> pair in HBDetectorSettings.AlgorithmSettings.Get())
        MinMaxDetectorSettings.Add(pair.Key, new AverageMinMaxAlgorithmSettings(pair.Key.ID, 1, 0, -12, MinMaxDetectorSettings.Plate));

      if (version > 2)
        MinMaxDetectorSettings.Read(reader);
    }

    /// <summary>
    /// Forwards the experiment GUID to all six sub-settings.
    /// </summary>
    public void SetExperimentGuid(Guid experimentGuid)
    {
      this.HB2DSettings.SetExperimentGuid(experimentGuid);
      this.HBAveragerSettings.SetExperimentGuid(experimentGuid);
      this.HBDetectorSettings.SetExperimentGuid(experimentGuid);
      this.QTDetectorSettings.SetExperimentGuid(experimentGuid);
      this.MinMaxDetectorSettings.SetExperimentGuid(experimentGuid);
      this.ChannelSelectionSettings.SetExperimentGuid(experimentGuid);
    }

    /// <summary>
    /// Returns true only when each of the six sub-settings reports equal. This is an overload
    /// taking CardioAnalyzerSettings, not an override of object.Equals.
    /// </summary>
    public Boolean Equals(CardioAnalyzerSettings other)
    {
      return (this.HB2DSettings.Equals(other.HB2DSettings) &&
              this.HBAveragerSettings.Equals(other.HBAveragerSettings) &&
              this.HBDetectorSettings.Equals(other.HBDetectorSettings) &&
              this.QTDetectorSettings.Equals(other.QTDetectorSettings) &&
              this.MinMaxDetectorSettings.Equals(other.MinMaxDetectorSettings) &&
              this.ChannelSelectionSettings.Equals(other.ChannelSelectionSettings));
    }
  }
}
