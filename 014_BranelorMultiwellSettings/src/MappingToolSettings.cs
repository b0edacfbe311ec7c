/*
 * Holds a mapping tool's settings: a map-creator configuration, a size limit, a
 * synchronous-mapping flag, the current plate and an input time-stamp stream, and reports changes
 * to listeners through events. Most setters raise their event only while the inherited Notify flag
 * is set, but MappingIsSynchron always raises its event. Copy and Read clear Notify while they
 * change values, then restore it and raise one EvtReset. Events from the attached plate and stream
 * are relayed as EvtPlate and EvtTimeStampEntities. Write and Read use one XML element with a
 * Version attribute and a nested MapCreatorSettings element.
 */
using System;
using System.Xml;
using Branelor.DataStream;
using Branelor.Mapping;
using GalmeNex;

namespace Branelor.Multiwell.Settings
{
    public class MappingToolSettings : Branelor.InstrumentBase.Settings
    {
        private const string name = "MappingToolSettings";
        private const int writeVersion = 1;
        private int maxSize = -1;
        private InfoPlate plate;
        private bool mappingIsSynchron = true;

        public MappingToolSettings(enMapParameter mapMode)
        {
            MapCreatorSettings = new MapCreatorProperty(mapMode) {DrawBorder = false};
            // No handler can be attached during construction, so these setter calls only store the
            // values.
            MaxSize = -1;
            MappingIsSynchron = true;
        }

        public event EventHandler<ResetEventArgs> EvtReset;
        public event EventHandler<ResetEventArgs> EvtPlate;
        public event EventHandler<ResetEventArgs> EvtMaxSize;
        public event EventHandler<ResetEventArgs> EvtSynchron;
        public event EventHandler<StreamEventArgs> EvtTimeStampEntities;

        public class ResetEventArgs : EventArgs
        {
            public ResetEventArgs(MappingToolSettings settings)
            {
                Settings = settings;
            }

            public MappingToolSettings Settings { get; }
        }

        public class StreamEventArgs : EventArgs
        {
            public StreamEventArgs(enStreamType type, Guid stream)
            {
                Type = type;
                Stream = stream;
            }

            public enStreamType Type { get; private set; }
            public Guid Stream { get; private set; }
        }

        public MapCreatorProperty MapCreatorSettings { get; private set; }

        public InfoStreamTimeStamp InputTimeStampStream { get; private set; }

        /// <summary>
        /// Reference to the current plate.
        /// </summary>
        public InfoPlate Plate
        {
            get => plate;
            set
            {
                // The handler is removed from the previous plate first, so resets of a replaced
                // plate no longer raise EvtPlate.
                if (plate != null)
                {
                    plate.EvtReset -= OnPlateEvtReset;
                }
                plate = value;
                plate.EvtReset += OnPlateEvtReset;
                if (Notify) EvtPlate?.Invoke(this, new ResetEventArgs(this));
            }
        }

        public int MaxSize
        {
            get => maxSize;
            set
            {
                maxSize = value;
                if (Notify) EvtMaxSize?.Invoke(this, new ResetEventArgs(this));
            }
        }

        public int TargetScaleFactor { get; set; }

        public bool MappingIsSynchron
        {
            get => mappingIsSynchron;
            set
            {
                mappingIsSynchron = value;
                // Not gated by Notify, unlike the other setters, so this event fires even while
                // Copy or Read have notifications suppressed.
                EvtSynchron?.Invoke(this, new ResetEventArgs(this));
            }
        }

        #region Copy, Write and Read

        /// <summary>
        /// copies the mapping tool settings.
        /// </summary>
        /// <param name="source"></param>
        public void Copy(MappingToolSettings source)
        {
            // With Notify cleared, the MaxSize setter raises no EvtMaxSize, and listeners get a
            // single EvtReset at the end. Only MapCreatorSettings and MaxSize are copied; Plate,
            // TargetScaleFactor and MappingIsSynchron keep their current values.
            Notify = false;
            MapCreatorSettings.DeepCopy(source.MapCreatorSettings, false);
            MaxSize = source.MaxSize;
            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        /// <summary>
        /// Writes the settings to an open file.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            // Produces <MappingToolSettings Version="1"> wrapping a MapCreatorSettings element
            // whose content MapCreatorSettings.Write supplies.
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteStartElement("MapCreatorSettings");
            MapCreatorSettings.Write(writer);
            writer.WriteEndElement();

            writer.WriteEndElement(); // MappingToolSettings
        }

        /// <summary>
        /// Reads the Mapping settings from an open file.
        /// </summary>
        public void Read(XmlReader reader)
        {
            Notify = false;

            reader.Read();
            // The result is ignored; the call is kept for its MoveToContent effect, which skips
            // whitespace and comments so that Name is the next content node.
            reader.IsStartElement();
            if (name != reader.Name)
                throw new FieldAccessException("Cannot read Mapping Tool settings from settings file.");

            var version = reader.GetAttribute("Version");
            // GetAttribute returns null when the attribute is absent, and int.Parse then throws,
            // so a settings element without Version cannot be read.
            Version = int.Parse(version);

            // Stops at the closing MappingToolSettings tag or at end of input. Only a non-empty
            // MapCreatorSettings element is handed to MapCreatorSettings.Read; an empty one leaves
            // the current values unchanged, and any other element is stepped over node by node.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("MapCreatorSettings" == reader.Name)
                    {
                        MapCreatorSettings.Read(reader);
                    }
                }
            }

            Notify = true;
            EvtReset?.Invoke(this, new ResetEventArgs(this));
        }

        #endregion

        /// <summary>
        /// Sets the input time stamp stream and attaches to its entity events.
        /// </summary>
        /// <param name="stream">The input stream</param>
        public void SetInputTimeStampStream(InfoStreamTimeStamp stream)
        {
            if (InputTimeStampStream != null) InputTimeStampStream.EvtEntities -= OnInputTimeStampStreamEvtEntities;
            InputTimeStampStream = stream;
            // The relay is invoked at once with the new stream's id, so listeners learn of the
            // switch before the stream raises anything itself.
            OnInputTimeStampStreamEvtEntities(new InfoStreamBase.EntitiesEventArgs(enStreamType.TimeStamp,
                stream.Stream));
            stream.EvtEntities += OnInputTimeStampStreamEvtEntities;
        }

        private void OnInputTimeStampStreamEvtEntities(InfoStreamBase.EntitiesEventArgs e)
        {
            // Forwards the stream type and id unchanged and, unlike the plate relay, ignores
            // Notify.
            EvtTimeStampEntities?.Invoke(this, new StreamEventArgs(e.Type, e.Stream));
        }

        private void OnPlateEvtReset(object sender, EventArgs e)
        {
            if (Notify) EvtPlate?.Invoke(this, new ResetEventArgs(this));
        }
    }
}
