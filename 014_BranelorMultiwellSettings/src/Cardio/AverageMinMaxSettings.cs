/*
 * Groups one AverageMinMaxAlgorithmSettings per well under a single instrument setting. It also
 * describes the streams the averaging uses: an analog input, a timestamp input and a segment
 * output whose SourceStream is set to the analog input's Stream. Read and Copy switch Notify off
 * while they rebuild the per-well entries and finish with SignalReset. Read creates each well's
 * settings, fills it from XML and then reassigns the shared Plate so its channel IDs are resolved
 * from the labels just read.
 */
using System;
using System.Linq;
using System.Xml;
using Branelor.Tools;
using Branelor.Multiwell.Utilities;
using Branelor.DataStream;

namespace Branelor.Multiwell.Settings.Cardio
{
    /// <summary>
    /// Contains settings for the whole min/max averaging algorithm
    /// </summary>
    public class AverageMinMaxSettings : BaseInstrumentSettings<AverageMinMaxAlgorithmSettings>
    {
        private const int writeVersion = 1;
        /// <summary>
        /// Name of this algorithmic object, saved in the BRANELOR- file with it's parameters.
        /// </summary>
        private const string name = "AverageMinMaxSettings";

        public InfoStreamAnalog InputAnalogStream { get; private set; }
        public InfoStreamTimeStamp InputTimeStampStream { get; private set; }
        public InfoStreamSegment OutputSegmentStream { get; private set; }

        public AverageMinMaxSettings()
            : base(enAnalysisInstrument.MinMaxDetector)
        {
            // Each stream gets a fresh Guid and no source. The output is linked to the analog
            // input only through SetInputAnalogStream or SetOutputSegmentStream.
            InputAnalogStream = new InfoStreamAnalog();
            InputAnalogStream.StreamType = enStreamType.StreamAnalog;
            InputAnalogStream.DataSubType = enAnalogSubType.ElectrodeRaw;
            InputAnalogStream.Stream = Guid.NewGuid();
            InputAnalogStream.SourceStream = Guid.Empty;
            InputAnalogStream.Label = "Analog Data";

            InputTimeStampStream = new InfoStreamTimeStamp();
            InputTimeStampStream.StreamType = enStreamType.StreamTimeStamp;
            InputTimeStampStream.DataSubType = enTimeStampSubType.Analog;
            InputTimeStampStream.Label = "Timestamps";
            InputTimeStampStream.Stream = Guid.NewGuid();
            InputTimeStampStream.SourceStream = Guid.Empty;

            OutputSegmentStream = new InfoStreamSegment();
            OutputSegmentStream.StreamType = enStreamType.StreamSegment;
            OutputSegmentStream.DataSubType = enSegmentSubType.AverageMinMax;
            OutputSegmentStream.Stream = Guid.NewGuid();
            OutputSegmentStream.SourceStream = Guid.Empty;
            OutputSegmentStream.Label = "Averages";
        }

        /// <summary>
        /// Assigns all sub settings.
        /// </summary>
        /// <param name="source"></param>
        public void Copy(AverageMinMaxSettings source)
        {
            Notify = false;
            // The analog stream is taken first so that SetOutputSegmentStream below points the
            // output at the new analog stream's Stream. The stream objects of source are taken
            // over, not duplicated.
            InputAnalogStream = source.InputAnalogStream;
            SetInputAnalogStream(InputAnalogStream);
            InputTimeStampStream = source.InputTimeStampStream;
            SetInputTimeStampStream(InputTimeStampStream);
            OutputSegmentStream = source.OutputSegmentStream;
            SetOutputSegmentStream(OutputSegmentStream);
            base.Copy(source);
           
            Notify = true;
            SignalReset();
        }

        /// <summary>
        /// Reads all sub-settings from the settings file.
        /// </summary>
        /// <param name="reader"></param>
        public override void Read(XmlReader reader)
        {
            Notify = false;
            // Gives the per-well constructors a plate to subscribe to and look labels up in when
            // none was set.
            if (Plate == null)
            {
                Plate = new GalmeNex.InfoPlate();
            }
            reader.Read();
            // IsStartElement moves to content, skipping whitespace, so reader.Name below is the
            // first element's name. A different name throws.
            reader.IsStartElement();
            if (name == reader.Name)
            {
                // If the Version attribute is missing, int.Parse receives null and throws.
                Version = int.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new System.FieldAccessException("Cannot read AverageMinMax settings from settings file.");
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && "AlgorithmSettings" == reader.Name)
                {
                    // Existing wells are dropped only when an AlgorithmSettings element with
                    // content is found. Count gives the number of well entries that follow.
                    ClearSettings();
                    int count = int.Parse(reader.GetAttribute("Count"));
                    for (int i = 0; i < count; ++i)
                    {
                        // The arguments are placeholders, and the entry is keyed by the ID it
                        // holds after Read. A Tick of 1 keeps CorrectForTick away from a zero
                        // divisor.
                        var algorithm = new AverageMinMaxAlgorithmSettings(-1, 1, 0, -12, Plate);
                        algorithm.Read(reader);
                        // Reassigning Plate after Read resolves the trigger and raw-data IDs from
                        // the labels and well ID that were just read.
                        algorithm.Plate = Plate;
                        Add(algorithm.ID, algorithm);
                    }
                }
            }
            SignalReset();
            Notify = true;
        }
        /// <summary>
        /// Writes all sub-settings to the settings file.
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", (writeVersion.ToString()));
            WriteSettings(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Keeps the output segment's source pointed at whichever analog stream is current.
        /// </summary>
        public void SetInputAnalogStream(InfoStreamAnalog stream)
        {
            InputAnalogStream = stream;
            OutputSegmentStream.SourceStream = stream.Stream;
        }

        public void SetInputTimeStampStream(InfoStreamTimeStamp stream)
        {
            InputTimeStampStream = stream;
        }

        public void SetOutputSegmentStream(InfoStreamSegment stream)
        {
            OutputSegmentStream = stream;
            OutputSegmentStream.SourceStream = InputAnalogStream.Stream;
        }

        public void SetSelectedChannel(WellIdentifier wellID, int channelID)
        {
            if (!Contains(wellID))
            {
                return;
            }
            // Only wells that use Heartbeat triggering with automatic channel selection follow the
            // selected channel. Other wells and unknown wells are left alone.
            if (AlgorithmSettings[wellID].TriggerSourceType != AverageMinMaxAlgorithmSettings.enTriggerSource.Heartbeat ||
                AlgorithmSettings[wellID].TriggerChannelAuto == false)
            {
                return;
            }
            // When the channel's label is found it is stored, and setting it resolves back to an
            // ID through the electrode lookup. If the channel has no electrode or its label is
            // empty, the ID is set directly and the label stays unchanged.
            string channelLabel = Plate.Wells[wellID.ID].RecordingElectrodes.FirstOrDefault(x => x.ChannelID == channelID)?.Label ?? "";
            if (!string.IsNullOrEmpty(channelLabel))
            {
                AlgorithmSettings[wellID].TriggerSourceChannelLabel = channelLabel;
            }
            else
            {
                AlgorithmSettings[wellID].TriggerSourceChannelID = channelID;
            }
        }
    }
}
