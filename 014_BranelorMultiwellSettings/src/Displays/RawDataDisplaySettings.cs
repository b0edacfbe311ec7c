using Branelor.DataStream;
using Branelor.MeaTraceAndTChart;
using System;
using System.Xml;

namespace Branelor.Multiwell.Settings.Displays
{
    /// <summary>Settings for Analog data raw display measurement result.</summary>
    public class RawDataDisplaySettings : BaseDisplaySettings
    {
        /// <summary>Current settings write version.</summary>
        private const int writeVersion = 2;

        /// <summary>RawDataDisplaySettings setting XML name.</summary>
        private const string name = "RawDataDisplaySettings";

        /// <summary>Marker ID for stimulation events.</summary>
        public const int StimulationMarkerID = int.MaxValue;

        /// <summary>Marker ID for network events.</summary>
        public const int NetworkBurstMarkerID = int.MinValue;

        /// <summary>The method to call when settings have changed and the entire display should be set freshly (incl. axis extends).</summary>
        public event EventHandler<ResetEventArgs> EvtReset;

        /// <summary>Gets the Input Analog Stream by the setting.</summary>
        public InfoStreamAnalog InputAnalogStream { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="RawDataDisplaySettings"/> class.</summary>
        public RawDataDisplaySettings()
        {
            // Each instance gets its own analog stream descriptor with a fresh Guid and no source
            // stream until SetInputAnalogStream replaces it.
            this.InputAnalogStream = new InfoStreamAnalog();
            this.InputAnalogStream.StreamType = enStreamType.Analog;
            this.InputAnalogStream.DataSubType = enAnalogSubType.ADC;

            this.InputAnalogStream.Stream = Guid.NewGuid();
            this.InputAnalogStream.SourceStream = Guid.Empty;
            this.InputAnalogStream.Label = "Analog Data";

            this.DisplaySettings = new MeaTraceAndTChartSettings();
            // Notify is turned on only after the fields are set up, so construction raises no
            // events.
            this.Notify = true;
        }

        /// <summary>The method to call when Analog Entities have changed, subscribe for this when your display depends on analog streams.</summary>
        public event EventHandler<StreamEventArgs> EvtAnalogEntities;

        /// <summary>Copies the passed Raw data Display settings to this instance.</summary>
        /// <param name="source">The settings to be copied in this instance.</param>
        public void Copy(RawDataDisplaySettings source)
        {
            Notify = false;
            base.Copy(source);
            // The source's stream object is shared, not duplicated, so changes to it are seen by
            // both settings objects.
            // SetInputAnalogStream subscribes to the stream once, replacing any earlier handler.
            // It also raises EvtAnalogEntities at once, while Notify is still false.
            this.SetInputAnalogStream(source.InputAnalogStream);
            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        /// <summary>Writes settings to the passed xml writer.</summary>
        /// <param name="writer">The xml writer to write the data.</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            // Only the axis settings are written; InputAnalogStream is not stored and comes from
            // the context configuration.
            writer.WriteStartElement("DisplaySettings");
            this.DisplaySettings.WriteAxisSettings(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>Reads settings from the passed xml reader.</summary>
        /// <param name="reader">The xml reader to read the data.</param>
        /// <exception cref="FieldAccessException">Settings file information could not be read.</exception>
        public override void Read(XmlReader reader)
        {
            Notify = false;
            // As in the other readers, the reader must sit just before this element. A wrong name
            // throws with Notify left false.
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string version = reader.GetAttribute("Version");
                Version = int.Parse(version);
            }
            else
            {
                throw new FieldAccessException("Cannot read RawDataDisplay settings from settings file.");
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("DisplaySettings" == reader.Name)
                    {
                        // The nested reader is expected to consume through its own end element, so
                        // the loop then finds this class's end element.
                        this.DisplaySettings.Read(reader);
                    }
                }
            }
            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        /// <summary>Sets the Input Analog Stream by the context configuration.</summary>
        public void SetInputAnalogStream(InfoStreamAnalog stream)
        {
            this.InputAnalogStream.EvtEntities -= this.OnInputAnalogStreamEvtEntities;
            this.InputAnalogStream = stream;
            // EvtAnalogEntities is raised once at once, so subscribers get the current entities
            // without waiting for the stream's next change.
            this.OnInputAnalogStreamEvtEntities(new InfoStreamBase.EntitiesEventArgs(enStreamType.Analog, stream.Stream));
            // The earlier stream's handler is removed above, so only the current stream raises
            // EvtAnalogEntities on this instance.
            stream.EvtEntities += this.OnInputAnalogStreamEvtEntities;
        }

        /// <summary>Raises the event to signal changed analog Data Stream Entities.</summary>
        /// <param name="e">Passed arguments.</param>
        private void OnInputAnalogStreamEvtEntities(InfoStreamBase.EntitiesEventArgs e)
        {
            EvtAnalogEntities?.Invoke(this, new StreamEventArgs(e.Type, e.Stream));
        }

        /// <summary>Event parameters.</summary>
        public class ResetEventArgs : EventArgs
        {
            /// <summary>Initializes a new instance of the <see cref="ResetEventArgs"/> class.</summary>
            public ResetEventArgs(RawDataDisplaySettings settings)
            {
                Settings = settings;
            }

            /// <summary>Gets Raw data display settings that has changed.</summary>
            public RawDataDisplaySettings Settings { get; }
        }
    }
}
