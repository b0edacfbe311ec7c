/*
 * Holds a stimulator's configuration: device name, blanking, voltage or current mode, stimulus
 * pattern, timing, and the electrode ID lists for the defined and inverted patterns. It also holds
 * an imported stimulus that overrides both the pattern duration and the reported mode when
 * FromImportedFile is set. Copy transfers another instance into this one while keeping this
 * instance's pattern, timing, imported-definition and list objects. Write and Read map the same
 * fields to and from XML. Read relies on Write's nesting, where the electrode lists sit inside the
 * StimulusPattern element after the pattern's own data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.Multiwell.Settings.Stimulator
{
    /// <summary>
    /// Contract shared by stimulator settings; StimulatorSettings below implements it.
    /// </summary>
    public interface IStimulatorSettings
    {
        string DeviceName { get; set; }
        bool Blanking { get; set; }
        bool DedicatedElectrodes { get; set; }
        StimulusDefinition StimulusPattern { get; }
        List<int> StimulationElectrodeIDsDefinedPattern { get; set; }
        List<int> StimulationElectrodeIDsInvertedPattern { get; set; }
        StimulatorTiming Timing { get; }
        long GetPatternDuration();
        StimulatorSettings.enStimulationMode StimulationMode { get; set; }
        bool FromImportedFile { get; set; }
        ImportedStimulusDefinition ImportedStimulusDefinition { get; set; }
    }

    public class StimulatorSettings : IStimulatorSettings
    {
        /// <summary>
        /// Root name written by Write; Read also accepts the legacy CardioStimulatorSettings name.
        /// </summary>
        private readonly string name = "StimulatorSettings";

        /// <summary>
        /// Written as the Version attribute; the Read shown here does not check it.
        /// </summary>
        private const int writeVersion = 4;

        public enum enStimulationMode { Voltage, Current }
        /// <summary>
        /// Backing value of StimulationMode. Copy, Write and Read use it directly, so the imported
        /// mode is never persisted in its place.
        /// </summary>
        private enStimulationMode stimulationMode;

        public string DeviceName { get; set; }
        public bool Blanking { get; set; }
        public bool DedicatedElectrodes { get; set; }
        /// <summary>
        /// Get-only, so Copy and Read fill this instance in place instead of replacing it.
        /// </summary>
        public StimulusDefinition StimulusPattern { get; }
        public const int MaximumNumberOfElectrodesPerDAC = 2;
        public List<int> StimulationElectrodeIDsDefinedPattern { get; set; }
        public List<int> StimulationElectrodeIDsInvertedPattern { get; set; }
        public StimulatorTiming Timing { get; }
        /// <summary>
        /// With an imported stimulus, sums each entry's Item2. Otherwise one pulse is phase 1 plus
        /// phase 2, and a burst of n pulses adds n − 1 inter-pulse gaps. For example, phases 100
        /// and 100, 3 pulses and a gap of 50 give 200 × 3 + 50 × 2 = 700.
        /// </summary>
        public long GetPatternDuration()
        {
            if (FromImportedFile)
            {
                return ImportedStimulusDefinition.Stimulus.Sum(x => x.Item2);
            }
            long singlePulse = StimulusPattern.StimulusPhase1Duration + StimulusPattern.StimulusPhase2Duration;
            if (StimulusPattern.BurstStimulationOn)
                return singlePulse * StimulusPattern.BurstPulseCount + StimulusPattern.InterPulseIntervalDuration * (StimulusPattern.BurstPulseCount - 1);
            else
                return singlePulse;
        }

        /// <summary>
        /// When FromImportedFile is set and the imported definition is valid, the getter reports
        /// the imported mode. The setter only writes the local value, so a value set in the
        /// meantime shows again once the import is off or invalid.
        /// </summary>
        public enStimulationMode StimulationMode { get { return FromImportedFile && ImportedStimulusDefinition.IsValid ? ImportedStimulusDefinition.StimulationMode : stimulationMode; } set { stimulationMode = value; } }
        public bool FromImportedFile { get; set; }
        public ImportedStimulusDefinition ImportedStimulusDefinition { get; set; }

        public StimulatorSettings(MultiwellSettings.enApplication application)
        {
            DeviceName = "Dummy";
            StimulusPattern = new StimulusDefinition();
            StimulationElectrodeIDsDefinedPattern = new List<int>();
            StimulationElectrodeIDsInvertedPattern = new List<int>();
            Blanking = true;
            DedicatedElectrodes = false;
            StimulationMode = enStimulationMode.Voltage;
            FromImportedFile = false;
            // StimulationMode is read here while ImportedStimulusDefinition is still null. This
            // works because FromImportedFile is already false and the getter short-circuits before
            // touching it. The values 20, 10000000 and 1000000 fill the tick, voltage-range and
            // current-range slots, as in SetStimulatorTickAndVoltageRange.
            StimulusPattern.Initialize(application, StimulationMode, 20, 10000000, 1000000);
            Timing = new StimulatorTiming();
            ImportedStimulusDefinition = new ImportedStimulusDefinition();
        }

        #region Copy, Write, Read

        /// <summary>
        /// Electrode IDs are copied into this instance's existing lists, so lists handed out
        /// earlier stay current and are not shared with the source. stimulationMode is copied as
        /// the raw field, not the effective mode.
        /// </summary>
        public void Copy(StimulatorSettings source)
        {
            DeviceName = source.DeviceName;
            StimulusPattern.Copy(source.StimulusPattern);
            StimulationElectrodeIDsDefinedPattern.Clear();
            foreach (var electrodeID in source.StimulationElectrodeIDsDefinedPattern)
            {
                StimulationElectrodeIDsDefinedPattern.Add(electrodeID);
            }
            StimulationElectrodeIDsInvertedPattern.Clear();
            foreach (var electrodeID in source.StimulationElectrodeIDsInvertedPattern)
            {
                StimulationElectrodeIDsInvertedPattern.Add(electrodeID);
            }
            Blanking = source.Blanking;
            DedicatedElectrodes = source.DedicatedElectrodes;
            stimulationMode = source.stimulationMode;
            Timing.Copy(source.Timing);
            FromImportedFile = source.FromImportedFile;
            ImportedStimulusDefinition.Copy(source.ImportedStimulusDefinition);
        }


        /// <summary>
        /// The electrode lists are written inside StimulusPattern, after the pattern's own output.
        /// The imported definition and timing then follow as siblings before the root closes.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("DeviceName", DeviceName);
            writer.WriteElementString("Blanking", Blanking.ToString());
            writer.WriteElementString("StimulationMode", stimulationMode.ToString());
            writer.WriteElementString("DedicatedStimulationElectrodes", DedicatedElectrodes.ToString());
            writer.WriteElementString("FromImportedFile", FromImportedFile.ToString());

            writer.WriteStartElement("StimulusPattern");
            StimulusPattern.Write(writer);

            writer.WriteStartElement("StimulationElectrodes");
            writer.WriteStartElement("DefinedPattern");
            // Count lets Read skip a list that was written as a self-closing empty element.
            writer.WriteAttributeString("Count", StimulationElectrodeIDsDefinedPattern.Count.ToString());
            foreach (var electrode in StimulationElectrodeIDsDefinedPattern)
            {
                writer.WriteElementString("ChannelID", electrode.ToString());
            }
            writer.WriteEndElement();
            writer.WriteStartElement("InvertedPattern");
            writer.WriteAttributeString("Count", StimulationElectrodeIDsInvertedPattern.Count.ToString());
            foreach (var electrode in StimulationElectrodeIDsInvertedPattern)
            {
                writer.WriteElementString("ChannelID", electrode.ToString());
            }
            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteEndElement();
            ImportedStimulusDefinition.Write(writer);
            Timing.Write(writer);  // "StimulatorTiming"

            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader just before the settings element: Read steps once, IsStartElement
        /// skips to content, and any root other than the current or legacy name throws
        /// FieldAccessException. isAnalyzer is only passed on to StimulusPattern.Read. Values
        /// missing from the file keep their current state, except the two electrode lists,
        /// FromImportedFile and the imported definition, which are reset first.
        /// </summary>
        public void Read(XmlReader reader, bool isAnalyzer)
        {
            reader.Read();
            reader.IsStartElement();
            if (name != reader.Name &&
                "CardioStimulatorSettings" != reader.Name  // legacy
                )
                throw new FieldAccessException("Cannot read Stimulator settings from settings file.");
            StimulationElectrodeIDsDefinedPattern.Clear();
            StimulationElectrodeIDsInvertedPattern.Clear();
            FromImportedFile = false;   // property may be missing in older files
            // A new instance replaces the old one, so references held elsewhere to the previous
            // instance no longer follow these settings.
            ImportedStimulusDefinition = new ImportedStimulusDefinition();  // may be overwritten below
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && (reader.Name == name || reader.Name == "CardioStimulatorSettings"))
                    break;
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (reader.Name == "DeviceName")
                    {
                        DeviceName = reader.ReadString();
                    }
                    else if (reader.Name == "Blanking")
                    {
                        Blanking = bool.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "StimulationMode")
                    {
                        // Enum.Parse accepts the member names that Write emits and throws on
                        // unknown text.
                        stimulationMode = (enStimulationMode)System.Enum.Parse(typeof(enStimulationMode), reader.ReadString());
                    }
                    else if (reader.Name == "DedicatedStimulationElectrodes")
                    {
                        DedicatedElectrodes = bool.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "FromImportedFile")
                    {
                        FromImportedFile = bool.Parse(reader.ReadString());
                    }
                    else if (reader.Name == "StimulusPattern")
                    {
                        // After the pattern's own data is read, the loop scans forward to the end
                        // of StimulationElectrodes and fills both lists. The closing
                        // StimulusPattern tag is then met by the outer loop, which ignores end
                        // tags other than the root.
                        StimulusPattern.Read(reader, isAnalyzer);
                        reader.Read();
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "StimulationElectrodes")
                                break;
                            if (reader.Name == "DefinedPattern")
                            {
                                // A zero count means the element was written self-closing and has
                                // no end tag, so the inner loop is skipped; otherwise it would
                                // read on into later elements.
                                if (int.Parse(reader.GetAttribute("Count")) == 0)
                                    continue;
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "DefinedPattern")
                                        break;
                                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                                        if ("ChannelID" == reader.Name)
                                            StimulationElectrodeIDsDefinedPattern.Add(int.Parse(reader.ReadString()));
                                }
                            }
                            if (reader.Name == "InvertedPattern")
                            {
                                // Same zero-count skip as for DefinedPattern.
                                if (int.Parse(reader.GetAttribute("Count")) == 0)
                                    continue;
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "InvertedPattern")
                                        break;
                                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                                        if ("ChannelID" == reader.Name)
                                            StimulationElectrodeIDsInvertedPattern.Add(int.Parse(reader.ReadString()));
                                }
                            }
                        }
                    }
                    else if (reader.Name == "StimulatorTiming")
                    {
                        // Timing is filled in place, while the imported definition below reads
                        // into the fresh instance created above.
                        Timing.Read(reader);
                    }
                    else if (reader.Name == "ImportedStimulusDefinition")
                    {
                        ImportedStimulusDefinition.Read(reader);
                    }
                }
            }
        }

        #endregion Copy, Write, Read

        /// <summary>
        /// Reinitializes the pattern with the effective mode, which is the imported one when an
        /// imported definition is active and valid.
        /// </summary>
        public void SetStimulatorTickAndVoltageRange(MultiwellSettings.enApplication application, int stimulatorTick, long stimulatorVoltageRange, long stimulatorCurrentRange)
        {
            StimulusPattern.Initialize(application, StimulationMode, stimulatorTick, stimulatorVoltageRange, stimulatorCurrentRange);
        }
    }

}
