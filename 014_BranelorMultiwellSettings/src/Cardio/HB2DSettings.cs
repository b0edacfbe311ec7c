/*
 * A collection of HB2D algorithm settings, together with descriptors for the time stamp stream
 * HB2D reads and the one it produces. The output stream's SourceStream is kept equal to the input
 * stream's GUID; the constructor, Copy and both setters each re-establish that link. Read and Copy
 * run with Notify switched off and call SignalReset once their changes are done.
 */
using System;
using System.Xml;
using Branelor.Multiwell.Settings.Displays;
using Branelor.Multiwell.Utilities;
using BranelorDataStream = Branelor.DataStream;
using GalmeNex;

namespace Branelor.Multiwell.Settings.Cardio
{
  public class HB2DSettings : BaseInstrumentSettings<HB2DAlgorithmSettings>
  {    
    // Version
    private const int writeVersion = 1;
    private const string name = "HB2DSettings";

	  public BranelorDataStream.InfoStreamTimeStamp InputTimeStampStream { get; private set; }
    public BranelorDataStream.InfoStreamTimeStamp OutputTimeStampStream { get; private set; }

    public HB2DSettings()
      : base(enAnalysisInstrument.HB2D)
    {
      // Each instance gets fresh stream GUIDs, and the input stream names itself as its own
      // source.
      this.InputTimeStampStream = new BranelorDataStream.InfoStreamTimeStamp()
      {
        StreamType = BranelorDataStream.enStreamType.CUSTOM,
        DataSubType = BranelorDataStream.enTimeStampSubType.NONE,
        Label = "Heart beats",
        Stream = Guid.NewGuid()
      };
      this.InputTimeStampStream.SourceStream = this.InputTimeStampStream.Stream;

      this.OutputTimeStampStream = new BranelorDataStream.InfoStreamTimeStamp()
      {
        StreamType = BranelorDataStream.enStreamType.CUSTOM,
        DataSubType = BranelorDataStream.enTimeStampSubType.NONE,
        Label = "Latencies",
        Stream = Guid.NewGuid()
      };
      // Links the output stream to the input stream.
      this.OutputTimeStampStream.SourceStream = this.InputTimeStampStream.Stream;

      this.Plate = new InfoPlate();
      this.Plate.Initialize(InfoPlate.enPlateLayout.Undefined);
    }

    // Copy
    public void Copy(HB2DSettings source)
    {
      // Notify stays off for the whole copy, and a single SignalReset is sent at the end.
      this.Notify = false;
      this.InputTimeStampStream = source.InputTimeStampStream;
      // Setting the input again relinks the output's source to it, and setting the output then
      // re-points this instance's own output, into which the source's is copied, at the input.
      this.SetInputTimeStampStream(this.InputTimeStampStream);
      this.OutputTimeStampStream.Copy(source.OutputTimeStampStream);
      this.SetOutputTimeStampStream(this.OutputTimeStampStream);
      base.Copy(source);
      this.Notify = true;
      this.SignalReset();
    }

    // Read
    public override void Read(XmlReader reader)
    {
      this.Notify = false;

      // The stream start element
      reader.Read();
      reader.IsStartElement();

      // The Version attribute must be present, or int.Parse throws.
      if (name == reader.Name)
        this.Version = int.Parse(reader.GetAttribute("Version"));
      else
        throw new FieldAccessException("Cannot read HBDetector settings from settings file.");

      while (reader.Read())
      {
        if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == name)
          break;

        if (reader.NodeType == System.Xml.XmlNodeType.Element && !reader.IsEmptyElement && "AlgorithmSettings" == reader.Name)
        {
          // Existing entries are cleared only once an AlgorithmSettings element is found, so a
          // file without one keeps the current entries.
          ClearSettings();

          int count = int.Parse(reader.GetAttribute("Count"));

          for (int i = 0; i < count; i++)
          {
            // A tick of 1 divides every value, so no rounding happens while reading. Each entry is
            // keyed by the ID it holds after Read.
            HB2DAlgorithmSettings settings = new HB2DAlgorithmSettings(-1, 1);
            settings.Read(reader);
            this.Add(settings.ID, settings);
          }
        }
      }
      this.SignalReset();
      this.Notify = true;
    }

    // Write.
    public override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      this.WriteSettings(writer);

      writer.WriteEndElement();
    }

    /// <summary>
    /// Afterwards the output's SourceStream equals the new input's Stream.
    /// </summary>
    public void SetInputTimeStampStream(BranelorDataStream.InfoStreamTimeStamp stream)
    {
      this.InputTimeStampStream = stream;
      OutputTimeStampStream.SourceStream = stream.Stream;
    }

    /// <summary>
    /// The new output is re-pointed at the current input, whatever SourceStream it carried before.
    /// </summary>
    public void SetOutputTimeStampStream(BranelorDataStream.InfoStreamTimeStamp stream)
    {
      OutputTimeStampStream = stream;
      OutputTimeStampStream.SourceStream = InputTimeStampStream.Stream;
    }
  }
}
