/*
 * Holds the time-segment filter's algorithm settings, keyed by ID through the base class. It also
 * holds input and output analog stream descriptors, linked by making the output's SourceStream the
 * input's Stream. Copy and Read switch Notify off while they replace content and then raise a
 * single SignalReset.
 */
using Branelor.Multiwell.Utilities;
using System;
using System.Linq;
using System.Xml;
using Branelor.DataStream;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.Settings.RawData
{
    public class TimeSegmentFilterSettings : BaseInstrumentSettings<TimeSegmentFilterAlgorithmSettings>
    {
        private const int writeVersion = 1;
        private const string name = "TimeSegmentFilterSettings";

        public InfoStreamAnalog InputAnalogStream { get; private set; }
        public InfoStreamAnalog OutputAnalogStream { get; private set; }

        public TimeSegmentFilterSettings() : base(enAnalysisInstrument.TimeSegment)
        {
            // Each instance gets fresh stream GUIDs, and the input's source is Guid.Empty.
            InputAnalogStream = new InfoStreamAnalog();
            InputAnalogStream.StreamType = enStreamType.AnalogStream;
            InputAnalogStream.DataSubType = enAnalogSubType.Voltage;
            InputAnalogStream.Stream = Guid.NewGuid();
            InputAnalogStream.SourceStream = Guid.Empty;
            InputAnalogStream.Label = "Analog Data";

            OutputAnalogStream = new InfoStreamAnalog();
            OutputAnalogStream.StreamType = enStreamType.AnalogStream;
            OutputAnalogStream.DataSubType = enAnalogSubType.Voltage;
            OutputAnalogStream.Stream = Guid.NewGuid();
            // Links the output to the input, the same rule SetInputAnalogStream and
            // SetOutputAnalogStream keep.
            OutputAnalogStream.SourceStream = InputAnalogStream.Stream;
            OutputAnalogStream.Label = "Analog Data";
        }

        public void Copy(TimeSegmentFilterSettings source)
        {
            // Notifications stay off until every member is replaced, then one reset is signalled.
            Notify = false;
            this.InputAnalogStream = source.InputAnalogStream;
            // Going through the setters re-links the output's SourceStream to the input's Stream.
            SetInputAnalogStream(this.InputAnalogStream);
            this.OutputAnalogStream = source.OutputAnalogStream;
            SetOutputAnalogStream(this.OutputAnalogStream);
            base.Copy(source);
            Notify = true;
            SignalReset();
        }

        public override void Read(XmlReader reader)
        {
            Notify = false;
            // Moves to the first node, which must be this class's element; any other name throws.
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                Version = Int32.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new System.FieldAccessException("Cannot read TimeSegmentFilter settings from settings file.");
            }
            while (reader.Read())
            {
                // Stops at this element's own end tag. Each non-empty AlgorithmSettings element
                // replaces all current settings with Count entries.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;
                if (reader.NodeType == XmlNodeType.Element
                    && !reader.IsEmptyElement
                    && ("AlgorithmSettings" == reader.Name))
                {
                    ClearSettings();
                    int nSetting = Int32.Parse(reader.GetAttribute("Count"));
                    for (int i = 0; i < nSetting; i++)
                    {
                        // Each entry is read into a fresh instance with a placeholder ID of -1 and
                        // a tick of 1, then added under the ID it holds after reading.
                        TimeSegmentFilterAlgorithmSettings dummySetting = new TimeSegmentFilterAlgorithmSettings(-1, 1);
                        dummySetting.Read(reader);
                        Add(dummySetting.ID, dummySetting);
                    }
                }
            }
            Notify = true;
            SignalReset();
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            WriteSettings(writer);

            writer.WriteEndElement();
        }

        public void SetInputAnalogStream(InfoStreamAnalog stream)
        {
            InputAnalogStream = stream;
            // Keeps the output pointing at the new input.
            OutputAnalogStream.SourceStream = stream.Stream;
        }

        public void SetOutputAnalogStream(InfoStreamAnalog stream)
        {
            OutputAnalogStream = stream;
            // The given stream's SourceStream is overwritten to point at the current input.
            OutputAnalogStream.SourceStream = InputAnalogStream.Stream;
        }
    }
}
