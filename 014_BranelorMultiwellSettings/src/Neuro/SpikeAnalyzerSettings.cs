/*
 * Keeps the spike-analyzer algorithm settings by ID, together with the stream pair they work on:
 * an input of spike timestamps and an output of spike-count events. The constructor, both setters
 * and Copy keep the output's SourceStream equal to the input's Stream id. Read rebuilds the per-ID
 * collection from an AlgorithmSettings element, and Write stores it through the base
 * WriteSettings. Neither of them touches the streams.
 */
using Branelor.DataStream;
using System;
using System.Xml;

namespace Branelor.Multiwell.Settings.Neuro
{
    public class SpikeAnalyzerSettings : BaseInstrumentSettings<SpikeAnalyzerAlgorithmSettings>
    {
        #region Properties

        public InfoStreamTimeStamp InputTimeStampStream { get; private set; }
        public InfoStreamEvent OutputEventStream { get; private set; } 
        
        #endregion

        #region Constructor, Initialization

        /// <summary>
        /// Each instance gets fresh stream ids. The input's source is Guid.Empty, and the output
        /// points at the input.
        /// </summary>
        public SpikeAnalyzerSettings()
            : base(enAnalysisInstrument.SpikeAnalyzer)
        {
            InputTimeStampStream = new InfoStreamTimeStamp();
            InputTimeStampStream.StreamType = enStreamType.TimeStamp;
            InputTimeStampStream.DataSubType = enTimeStampSubType.Spike;
            InputTimeStampStream.Stream = Guid.NewGuid();
            InputTimeStampStream.SourceStream = Guid.Empty;
            InputTimeStampStream.Label = "Spike timestamps";

            OutputEventStream = new InfoStreamEvent();
            OutputEventStream.StreamType = enStreamType.Event;
            OutputEventStream.DataSubType = enEventSubType.Trigger;
            OutputEventStream.Label = "Spike counts";
            OutputEventStream.Stream = Guid.NewGuid();
            OutputEventStream.SourceStream = InputTimeStampStream.Stream;
        }

        /// <summary>
        /// Takes over the source's stream objects themselves, not copies. They are reference types,
        /// since their members are assigned through properties, so later changes show in both
        /// instances. Notify stays off until every part is copied, and then one reset is signalled.
        /// </summary>
        public void Copy(SpikeAnalyzerSettings source)
        {
            Notify = false;
            InputTimeStampStream = source.InputTimeStampStream;
            // SetOutputEventStream then sets the copied output's SourceStream to the copied
            // input's Stream, so the link holds even if the source's pair disagreed.
            SetInputTimeStampStream(InputTimeStampStream);
            OutputEventStream = source.OutputEventStream;
            SetOutputEventStream(OutputEventStream);
            base.Copy(source);
            Notify = true;
            SignalReset();
        }

        #endregion

        #region Read Write

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            WriteSettings(writer);            

            writer.WriteEndElement();
        }
     

        public override void Read(XmlReader reader)
        {
            // Notify stays off for the whole load.
            Notify = false;
            reader.Read(); reader.IsStartElement();
            if (name == reader.Name)
            {
                Version = int.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new System.FieldAccessException("Cannot read " + "SpikeAnalyzer" + " settings from settings file.");
            }
            // No while(reader.Read()) here, because the AlgorithmSettings element is directly after the setting section 
            do
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && "AlgorithmSettings" == reader.Name)
                {
                    // Existing settings are cleared only when a non-empty AlgorithmSettings
                    // element is found. An empty one is passed over and leaves the current
                    // settings in place.
                    ClearSettings();
                    // Count drives how many algorithm settings are read. A missing attribute makes
                    // int.Parse throw.
                    int count = int.Parse(reader.GetAttribute("Count"));
                    for (int i = 0; i < count; i++)
                    {
                        // Starts from id -1 and tick 1. Each entry is keyed by whatever ID
                        // settings.Read leaves in it.
                        SpikeAnalyzerAlgorithmSettings settings = new SpikeAnalyzerAlgorithmSettings(-1, 1);
                        settings.Read(reader);
                        Add(settings.ID, settings);
                    }
                }
            } while (reader.Read());
            SignalReset();
            Notify = true;
        }

        public void SetInputTimeStampStream(InfoStreamTimeStamp stream)
        {
            InputTimeStampStream = stream;
            OutputEventStream.SourceStream = stream.Stream;
        }

        public void SetOutputEventStream(InfoStreamEvent stream)
        {
            // The given stream's SourceStream is overwritten with the current input's id.
            OutputEventStream = stream;
            OutputEventStream.SourceStream = InputTimeStampStream.Stream;
        }
        
        #endregion

        private const string name = "SpikeAnalyzerSettings";
        private const int writeVersion = 1;
    }
}
