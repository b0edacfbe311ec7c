using System;
using System.Linq;
using System.Xml;

using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings.RawData
{
  /// <summary>
  /// Settings for raw data analysis algorithms.
  /// </summary>
  public class RawDataSettings
  {
    public readonly string Name = "RawDataSettings";

    /// <summary>
    /// Version 2 files contain spectral filter settings; Read uses this number to decide whether to
    /// expect them.
    /// </summary>
    private const int writeVersion = 2;

    /// <summary>
    /// Settings for time segment filter algorithm.
    /// </summary>
    public TimeSegmentFilterSettings TimeSegmentFilterSettings { get; set; }

    /// <summary>
    /// Settings for spectral filter algorithm.
    /// </summary>
    public SpectralFilterSettings SpectralFilterSettings { get; set; }

    /// <summary>
    /// Constructor.
    /// </summary>
    public RawDataSettings()
    {
      TimeSegmentFilterSettings = new TimeSegmentFilterSettings();
      SpectralFilterSettings = new SpectralFilterSettings();
    }


    /// <summary>
    /// Copy settings.
    /// </summary>
    /// <param name="source">Copy soruce settings.</param>
    public void Copy(RawDataSettings source)
    {
      TimeSegmentFilterSettings.Copy(source.TimeSegmentFilterSettings);
      SpectralFilterSettings.Copy(source.SpectralFilterSettings);
    }

    /// <summary>
    /// Write settings.
    /// </summary>
    /// <param name="writer">XML writer.</param>
    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement(Name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      TimeSegmentFilterSettings.Write(writer);
      SpectralFilterSettings.Write(writer);

      writer.WriteEndElement();
    }

    /// <summary>
    /// Read settings.
    /// </summary>
    /// <param name="reader">XML reader</param>
    public void Read(XmlReader reader)
    {
      // This moves onto the next node, which must be the RawDataSettings element; any other
      // element name throws below.
      reader.Read();
      reader.IsStartElement();

      int version;

      if (Name == reader.Name)
      {
        // int.Parse throws if the Version attribute is missing or not numeric.
        version = int.Parse(reader.GetAttribute("Version"));
      }
      else
      {
        throw new System.FieldAccessException("Cannot read Raw Data settings from settings file.");
      }

      TimeSegmentFilterSettings.Read(reader);

      // Version 1 files have no spectral filter block, so the spectral settings keep their
      // constructor defaults.
      if (version > 1)
      {
        SpectralFilterSettings.Read(reader);
      }

      // This skips anything left up to the closing RawDataSettings tag so the reader ends after
      // this element.
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == Name)
        {
          break;
        }
      }
    }

  
    /// <summary>
    /// Metod to set the experimentGuid for all data streams inside the
    /// raw data settings. This is necessary because this is not visible
    /// to the user.
    /// </summary>
    /// <param name="experimentGuid">Experiment guid.</param>
    public void SetExperimentGuid(Guid experimentGuid)
    {
      // Both filter settings get the same experiment guid so their streams belong to the same
      // experiment.
      TimeSegmentFilterSettings.SetExperimentGuid(experimentGuid);
      SpectralFilterSettings.SetExperimentGuid(experimentGuid);
    }
  }
}
