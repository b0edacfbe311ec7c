using System;
using System.Xml;

using Branelor.DataStream;
using Branelor.Mapping;


namespace Branelor.Multiwell.Settings.Cardio
{
  /// <summary>
  /// HBAverager instrument for the analysis library.
  /// </summary>
  public class HBAveragerSettings : BaseInstrumentSettings<HBAveragerAlgorithmSettings>
  {
    /// <summary>
    /// Input stream of HBAverager.
    /// </summary>
    public InfoStreamAnalog InputAnalogStream { get; private set; }

    /// <summary>
    /// HBAverager uses the TimeStamps with heartbeat times.
    /// </summary>
    public InfoStreamTimeStamp InputTimeStampStream { get; private set; }

    /// <summary>
    /// Output stream of HBAverager.
    /// </summary>
    public InfoStreamSegment OutputSegmentStream { get; private set; }

    const int writeVersion = 1;
    const string name = "HBAveragerSettings";

    /// <summary>
    /// True, if instrument should run in distributed mode.
    /// </summary>
    public bool DistributedAnalysis { get; set; }

    /// <summary>
    /// Basic constructor.
    /// </summary>
    public HBAveragerSettings() : base(enAnalysisInstrument.Averager)
    {
      //InputAnalogStream
      this.InputAnalogStream = new InfoStreamAnalog();
      InputAnalogStream.StreamType = enStreamType.StreamAnalog;
      InputAnalogStream.DataSubType = enAnalogSubType.LongDataVoltage;
      // Each new settings object gets fresh stream identifiers. Copy and Read are what tie it to
      // other streams.
      InputAnalogStream.Stream = Guid.NewGuid();
      InputAnalogStream.SourceStream = System.Guid.Empty;
      InputAnalogStream.Label = "Analog Data";

      //InputTimeStampStream
      this.InputTimeStampStream = new InfoStreamTimeStamp();
      InputTimeStampStream.StreamType = enStreamType.StreamTimeStamp;
      InputTimeStampStream.DataSubType = enTimeStampSubType.EventOccuranceTimeStamp;
      InputTimeStampStream.Stream = Guid.NewGuid();
      InputTimeStampStream.SourceStream = System.Guid.Empty;
      InputTimeStampStream.Label = "Heart beats";

      // output segment stream
      this.OutputSegmentStream = new InfoStreamSegment();
      OutputSegmentStream.StreamType = enStreamType.StreamSegment;
      OutputSegmentStream.DataSubType = enSegmentSubType.AnalogSgmtVoltage32BitLittleEndian;
      OutputSegmentStream.Stream = Guid.NewGuid();
      // Stays empty until SetInputAnalogStream or SetOutputSegmentStream links the averages to the
      // analog input.
      OutputSegmentStream.SourceStream = System.Guid.Empty;
      OutputSegmentStream.Label = "Averages";
    }

    /// <summary>
    /// perfrom deep copy of stream info: the output stream's description is copied into this
    /// instance's own output stream; the input streams are the source's, the streams both read from
    /// </summary>
    /// <param name="source">HBAveragerSettings</param>
    /// <remarks>Uses <see cref="Copy"/> to copy the settings.</remarks>
    public void Copy(HBAveragerSettings source)
    {
      // Notifications are suppressed until the streams and algorithm settings have all been
      // replaced, and are then signalled once by SignalReset.
      Notify = false;

      InputAnalogStream = source.InputAnalogStream;
      // The analog input is set before the output so that SetOutputSegmentStream links the new
      // output to the new input.
      this.SetInputAnalogStream(InputAnalogStream);

      InputTimeStampStream = source.InputTimeStampStream;
      this.SetInputTimeStampStream(InputTimeStampStream);

      OutputSegmentStream.Copy(source.OutputSegmentStream);
      this.SetOutputSegmentStream(OutputSegmentStream);

      base.Copy(source);

      Notify = true;

      SignalReset();
    }

    /// <summary>
    /// Reads from a XmlReader
    /// </summary>
    /// <param name="reader">XmlReader</param>
    public override void Read(XmlReader reader)
    {
      Notify = false;

      reader.Read();
      reader.IsStartElement();
      if (name == reader.Name)
      {
        base.Version = int.Parse(reader.GetAttribute("Version"));
      }
      else
      {
        throw new FieldAccessException("Cannot read HBAverager settings from settings file.");
      }

      // read until EndElement of the settings
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
        {
          break;
        }

        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
        {
          if ("AlgorithmSettings" == reader.Name)
          {
            // Loading replaces the existing algorithm settings instead of adding to them.
            ClearSettings();

            int count = int.Parse(reader.GetAttribute("Count"));
            for (int i = 0; i < count; i++)
            {
              // Placeholder values: the ID and the other parameters are overwritten by Read.
              HBAveragerAlgorithmSettings settings = new HBAveragerAlgorithmSettings(-1, 1, 0);
              settings.Read(reader);
              this.Add(settings.ID, settings);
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
    /// <param name="writer">XmlWriter</param>
    public override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      WriteSettings(writer);

      //Close Element
      writer.WriteEndElement();
    }

    /// <summary>
    /// SetInputAnalogStream of averager.
    /// </summary>
    /// <param name="stream">Analog input stream to average over.</param>
    /// <remarks>Sets <see cref="InputAnalogStream"/> and <see cref="OutputSegmentStream"/>.</remarks>
    public void SetInputAnalogStream(InfoStreamAnalog stream)
    {
      this.InputAnalogStream = stream;
      // The averages are sourced from the analog input, not from the timestamp stream.
      this.OutputSegmentStream.SourceStream = stream.Stream;
    }

    /// <summary>
    /// SetInputTimeStampStream of averager.
    /// </summary>
    /// <param name="stream">Timestamp stream with heartbeat times.</param>
    /// <remarks>Sets <see cref="InputTimeStampStream"/>.</remarks>
    public void SetInputTimeStampStream(InfoStreamTimeStamp stream)
    {
      // Stream links are unchanged here; the output's source depends only on the analog input.
      this.InputTimeStampStream = stream;
    }

    /// <summary>
    /// SetOutputSegmentStream of averager.
    /// </summary>
    /// <param name="stream">Output stream of heartbeat averager.</param>
    /// <remarks>Sets <see cref="OutputSegmentStream"/>.</remarks>
    public void SetOutputSegmentStream(InfoStreamSegment stream)
    {
      OutputSegmentStream = stream;
      // Requires InputAnalogStream to be set already, since its Stream becomes the output's
      // source.
      OutputSegmentStream.SourceStream = InputAnalogStream.Stream;
    }
  }
}
