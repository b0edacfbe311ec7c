/*
 * Channel selection settings of one instrument, read from and written to XML under a
 * ChannelSelectionsSettings element with a Version attribute. Read rebuilds the well list from the
 * AlgorithmSettings child. Each entry is created through the factory, so its concrete type matches
 * the application and mode.
 */
using System;
using System.Xml;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings
{
  public class ChannelSelectionSettings : BaseInstrumentSettings<BaseChannelSelectionAlgorithmSettings>
  {
    private readonly ChannelSelectionAlgorithmSettingsFactory settingsFactory;

    private const int writeVersion = 1;
    private const string name = "ChannelSelectionsSettings";

    public long ConversionFactor { get; set; }

    public ChannelSelectionSettings(ChannelSelectionAlgorithmSettingsFactory settingsFactory) : base(enAnalysisInstrument.ChannelSelector)
    {
      this.settingsFactory = settingsFactory;
      ConversionFactor = 1;
    }

    /// <summary>
    /// Notify is off while copying so the plate and collection setters in base.Copy raise no
    /// events; a single SignalReset follows once everything is copied.
    /// </summary>
    public void Copy(ChannelSelectionSettings source)
    {
      Notify = false;
      ConversionFactor = source.ConversionFactor;
      base.Copy(source);
      Notify = true;
      SignalReset();
    }

    public override void Read(XmlReader reader)
    {
      Notify = false;
      // Read moves past the current node, and IsStartElement then skips whitespace to the root
      // element. That element's name must match, or a FieldAccessException is thrown.
      reader.Read();
      reader.IsStartElement();
      if (name == reader.Name)
        Version = int.Parse(reader.GetAttribute("Version"));
      else
        throw new FieldAccessException("Cannot read ChannelSelection settings from settings file.");

      while (reader.Read())
      {
        if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == name))
        {
          break;
        }

        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && "AlgorithmSettings" == reader.Name)
        {
          // An AlgorithmSettings element replaces every well read so far; an empty element is
          // skipped and leaves the wells as they are.
          ClearSettings();
          int count = int.Parse(reader.GetAttribute("Count"));
          for (int i = 0; i < count; i++)
          {
            // Created with ID -1. Add uses the ID held after settings.Read, paired with the
            // current experiment GUID.
            var settings = settingsFactory.MakeChannelSelectionAlgorithmSettings(-1);
            settings.Read(reader);
            Add(settings.ID, settings);
          }
        }
      }

      // EvtReset is raised here while Notify is still false, since SignalReset does not check
      // Notify.
      SignalReset();
      Notify = true;
    }

    public override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());
      WriteSettings(writer);
      writer.WriteEndElement();
    }
  }
}
