using Branelor.DataStream;
using Branelor.MeaTraceAndTChart;
using System;
using System.Xml;

namespace Branelor.Multiwell.Settings.Displays
{
    /// <summary>Settings for Segment data raw display measurement result.</summary>
    public class SegmentDisplaySettings : BaseDisplaySettings
    {
        /// <summary>Current settings write version.</summary>
        private const int writeVersion = 2;

        /// <summary>SegmentDisplaySettings setting XML name.</summary>
        private const string name = "SegmentDisplaySettings";

        /// <summary>The method to call when settings have changed and the entire display should be set freshly (incl. axis extends).</summary>
        public event EventHandler<ResetEventArgs> EvtReset;

        /// <summary>The method to call when pre / post interval has changed.</summary>
        public event EventHandler<ResetEventArgs> EvtIntervalChanged;

        /// <summary>Gets the Input Segment Stream by the setting.</summary>
        public InfoStreamSegment InputSegmentStream { get; private set; }

        /// <summary>Gets or sets the interval prior to the element that starts the Segment.</summary>
        private long preInterval;

        /// <summary>Gets or sets the interval after to the element that ends the Segment.</summary>
        private long postInterval;

        /// <summary>Initializes a new instance of the <see cref="SegmentDisplaySettings"/> class.</summary>
        public SegmentDisplaySettings()
            : base()
        {
            this.InputSegmentStream = new InfoStreamSegment();
            this.InputSegmentStream.StreamType = enStreamType.Segment;
            this.InputSegmentStream.DataSubType = enSegmentSubType.AnalogDataSegment;

            this.InputSegmentStream.Stream = Guid.NewGuid();
            this.InputSegmentStream.SourceStream = Guid.Empty;
            this.InputSegmentStream.Label = "Segment Cutout";
            // Set through the properties, but Notify is not on yet, so no EvtIntervalChanged is
            // raised.
            this.PreInterval = 0;
            this.PostInterval = 0;

            this.DisplaySettings = new MeaTraceAndTChartSettings();
            this.Notify = true;
        }

        /// <summary>The method to call when Segment Entities have changed.</summary>
        public event EventHandler<StreamEventArgs> EvtSegmentEntities;

        /// <summary>Gets or sets the interval prior to the element that starts the Segment.</summary>
        public long PreInterval
        {
            get => preInterval;
            set
            {
                // Both intervals are stored unchecked; negative values are kept as they are.
                preInterval = value;
                if (Notify)
                {
                    EvtIntervalChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>Gets or sets the interval after to the element that ends the Segment.</summary>
        public long PostInterval
        {
            get => postInterval;
            set
            {
                postInterval = value;
                if (Notify)
                {
                    EvtIntervalChanged?.Invoke(this, new ResetEventArgs(this));
                }
            }
        }

        /// <summary>Copies the passed segment Display settings to this instance.</summary>
        /// <param name="source">The settings to be copied in this instance.</param>
        public void Copy(SegmentDisplaySettings source)
        {
            Notify = false;
            // PreInterval and PostInterval are copied while Notify is off, so no
            // EvtIntervalChanged is raised.
            base.Copy(source);
            this.PreInterval = source.PreInterval;
            this.PostInterval = source.PostInterval;
            // Subscribes again and raises EvtSegmentEntities, as in the raw data Copy; the
            // handler is subscribed only once per stream.
            this.SetInputSegmentStream(source.InputSegmentStream);
            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        /// <summary>Reads settings from the passed xml reader.</summary>
        /// <param name="reader">The xml reader to read the data.</param>
        /// <exception cref="FieldAccessException">Settings file information could not be read.</exception>
        public override void Read(XmlReader reader)
        {
            Notify = false;
            reader.Read();
            reader.IsStartElement();
            if (name == reader.Name)
            {
                string version = reader.GetAttribute("Version");
                Version = int.Parse(version);
            }
            else
            {
                // The exception message names the AveragerDisplay settings, though this reader
                // reads SegmentDisplaySettings.
                throw new FieldAccessException("Cannot read AveragerDisplay settings from settings file.");
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // Interval elements are optional; a file without them leaves the current
                    // intervals unchanged.
                    if ("PreInterval" == reader.Name)
                    {
                        PreInterval = long.Parse(reader.ReadString());
                    }
                    else if ("PostInterval" == reader.Name)
                    {
                        PostInterval = long.Parse(reader.ReadString());
                    }
                    else if ("DisplaySettings" == reader.Name)
                    {
                        this.DisplaySettings.Read(reader);
                    }
                }
            }
            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        /// <summary>Writes settings to the passed xml writer.</summary>
        /// <param name="writer">The xml writer to write the data.</param>
        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            // Intervals are written before DisplaySettings, but Read matches elements by name, so
            // their order in the file does not matter.
            writer.WriteElementString("PreInterval", PreInterval.ToString());
            writer.WriteElementString("PostInterval", PostInterval.ToString());
            writer.WriteStartElement("DisplaySettings");
            this.DisplaySettings.WriteAxisSettings(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>Sets the Input Segment Stream by the context configuration.</summary>
        public void SetInputSegmentStream(InfoStreamSegment stream)
        {
            this.InputSegmentStream.EvtEntities -= this.OnInputSegmentStreamEvtEntities;
            this.InputSegmentStream = stream;
            this.OnInputSegmentStreamEvtEntities(new InfoStreamBase.EntitiesEventArgs(enStreamType.Segment, stream.Stream));
            // The handler from an earlier stream is removed above when the stream is replaced.
            stream.EvtEntities += this.OnInputSegmentStreamEvtEntities;
        }

        /// <summary>Raises the event to signal changed Segment Data Stream Entities.</summary>
        /// <param name="e">Passed arguments.</param>
        private void OnInputSegmentStreamEvtEntities(InfoStreamBase.EntitiesEventArgs e)
        {
            EvtSegmentEntities?.Invoke(this, new StreamEventArgs(e.Type, e.Stream));
        }

        /// <summary>Event parameters.</summary>
        public class ResetEventArgs : EventArgs
        {
            /// <summary>Initializes a new instance of the <see cref="ResetEventArgs"/> class.</summary>
            public ResetEventArgs(SegmentDisplaySettings settings)
            {
                Settings = settings;
            }

            /// <summary>Gets Segment display settings that has changed.</summary>
            public SegmentDisplaySettings Settings { get; }
        }
    }
}
