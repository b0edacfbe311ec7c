/*
 * Holds how an experiment and a recording are triggered. Each has a source, manual or
 * timer-or-manual versus a digital input, and a channel number, plus a flag about the measurement
 * filter after a stop trigger. Copy transfers all five values, and Write and Read store them as
 * XML elements under a versioned root.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace GalmeNex
{
  public class DigitalInSettings
  {
    private const int writeVersion = 1;
    private const string name = "DigitalInSettings";

    private const int NumberOfAvailableBits = 16;

    public enum enExperimentTriggerSource
    {
      [Description("Manual")]   Manual,
      [Description("Digital In")] DigitalIn
    }

    public enExperimentTriggerSource ExperimentTriggerSource { get; set; }

    public int ExperimentTriggerChannel { get; set; }

    /// <summary>
    /// True for every source other than Manual, which with the two members means DigitalIn;
    /// HasRecordingDigitalTrigger below follows the same rule against TimerOrManual.
    /// </summary>
    public bool HasExperimentDigitalTrigger => ExperimentTriggerSource != enExperimentTriggerSource.Manual;


    public enum enRecordingTriggerSource
    {
      TimerOrManual,
      DigitalIn
    }

    public enRecordingTriggerSource RecordingTriggerSource { get; set; }

    public int RecordingTriggerChannel { get; set; }

    public bool HasRecordingDigitalTrigger => RecordingTriggerSource != enRecordingTriggerSource.TimerOrManual;


    public bool SwitchMeasurementFilterToPassThroughAfterStopTrigger { get; set; }

    // -----------------------------------------------------------------------
    public DigitalInSettings()
    // -----------------------------------------------------------------------
    {
      // These defaults leave both HasExperimentDigitalTrigger and HasRecordingDigitalTrigger false
      // until a source is changed.
      ExperimentTriggerSource = enExperimentTriggerSource.Manual;
      ExperimentTriggerChannel = 0;

      RecordingTriggerSource = enRecordingTriggerSource.TimerOrManual;
      RecordingTriggerChannel = 1;

      SwitchMeasurementFilterToPassThroughAfterStopTrigger = true;
    }

    // -----------------------------------------------------------------------
    public void Copy(DigitalInSettings source)
    // -----------------------------------------------------------------------
    {
      ExperimentTriggerSource = source.ExperimentTriggerSource;
      ExperimentTriggerChannel = source.ExperimentTriggerChannel;
      RecordingTriggerSource = source.RecordingTriggerSource;
      RecordingTriggerChannel = source.RecordingTriggerChannel;
      SwitchMeasurementFilterToPassThroughAfterStopTrigger = source.SwitchMeasurementFilterToPassThroughAfterStopTrigger;
    }

    // -----------------------------------------------------------------------
    public void Write(XmlWriter writer)
    // -----------------------------------------------------------------------
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      // Enum values are written by name and parsed back with Enum.Parse, so renaming a member
      // makes older files fail to load.
      writer.WriteElementString("ExperimentTriggerSource", ExperimentTriggerSource.ToString());
      writer.WriteElementString("ExperimentTriggerChannel", ExperimentTriggerChannel.ToString());

      writer.WriteElementString("RecordingTriggerSource", RecordingTriggerSource.ToString());
      writer.WriteElementString("RecordingTriggerChannel", RecordingTriggerChannel.ToString());

      writer.WriteElementString("SwitchMeasurementFilterToPassThroughAfterStopTrigger", SwitchMeasurementFilterToPassThroughAfterStopTrigger.ToString());

      writer.WriteEndElement();
    }


    // -----------------------------------------------------------------------
    public void Read(XmlReader reader)
    // -----------------------------------------------------------------------
    {
      // Expects the reader just before the root; IsStartElement moves past whitespace or comments
      // onto it, and a root with another name throws FieldAccessException.
      reader.Read();
      reader.IsStartElement();
      if (name != reader.Name)
        throw new FieldAccessException("Cannot read DigitalInSettings from settings file.");

      reader.GetAttribute("Version");

      // read content
      while (reader.Read())
      {
        // Elements that are missing or empty in the file keep their current values, unknown names
        // are ignored, and malformed text makes the Parse call throw.
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
          break;
        else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
        {
          if ("ExperimentTriggerSource" == reader.Name)
            ExperimentTriggerSource = (enExperimentTriggerSource)Enum.Parse(typeof(enExperimentTriggerSource), reader.ReadString());
          else if (reader.Name == "ExperimentTriggerChannel")
            ExperimentTriggerChannel = Int32.Parse(reader.ReadString());
          else if ("RecordingTriggerSource" == reader.Name)
            RecordingTriggerSource = (enRecordingTriggerSource)Enum.Parse(typeof(enRecordingTriggerSource), reader.ReadString());
          else if (reader.Name == "RecordingTriggerChannel")
            RecordingTriggerChannel = Int32.Parse(reader.ReadString());
          else if (reader.Name == "SwitchMeasurementFilterToPassThroughAfterStopTrigger")
            SwitchMeasurementFilterToPassThroughAfterStopTrigger = Boolean.Parse(reader.ReadString());
        }
      }
    }

  }

}
