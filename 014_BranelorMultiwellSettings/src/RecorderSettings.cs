/*
 * Holds the recording options: how automatic file names are built, which kinds of data are
 * recorded, per-stream record state and the known file extensions. The options are saved to and
 * loaded from a versioned XML element. Write emits one child element per option under a
 * RecorderSettings element with a Version attribute. Read expects the reader to sit before that
 * element, sets defaults for older versions and then reads the children up to the matching end
 * tag. Copy, Write and Read don't touch Path, StreamRecordInfo or the four stream dictionaries.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Branelor.DataStream;


namespace Branelor.Multiwell.Settings
{

    public class RecorderSettings
    {
        /// <summary>
        /// Enum values are written and parsed by member name, so renaming a member makes files that
        /// hold the old name fail to load.
        /// </summary>
        public enum enAutoFileNameCore { None, CellLine, StudyID, ExperimentID, StudyIDExperimentID }
        public enum enAutoFileNameAffix { None, Date, Time, DateTime, AutoIncrement }
        public enum enStreamRecordState { Off, Record }

        /// <summary>
        /// Recording state of one stream, stored in StreamRecordInfo by Guid; it is neither copied
        /// nor serialized.
        /// </summary>
        public class StreamRecInfo
        {
            public Guid Stream { get; set; }
            public Guid TriggerStream { get; set; }
            public enStreamRecordState RecordState { get; set; }
            public int StartEventID { get; set; }
            public int StopEventID { get; set; }
            public long RecordingOnTimeStamp { get; set; }
            public long RecordingOffTimeStamp { get; set; }
        }

        /// <summary>
        /// Element name that Write emits and Read uses to find the start and the end tag of this
        /// block.
        /// </summary>
        public readonly string Name = "RecorderSettings";
        /// <summary>
        /// Read treats versions below 3 as lacking RecordUnassignedWells and version 1 as lacking
        /// RecordElectrodeData.
        /// </summary>
        private const int writeVersion = 3;

        public enAutoFileNameCore AutoFileNameCore { get; set; }
        public string FileNameCore { get; set; }
        public enAutoFileNameAffix AutoFileNamePrefix { get; set; }
        public enAutoFileNameAffix AutoFileNameSuffix { get; set; }
        public string Path { get; set; }
        public string SysavikSerialNumber { get; set; }

        /// <summary>
        /// Get-only and set to true in the constructor, so Copy and Read never change it, although
        /// Write saves it.
        /// </summary>
        public bool RecordDigitalIn { get; }
        public bool RecordAuxiliary { get; set; }
        public bool RecordSTG { get; set; }
        public bool RecordCutouts { get; set; }
        public bool RecordElectrodeData { get; set; }
        public bool RecordUnassignedWells { get; set; }
        public bool SaveHdf5File {get; set;}
        public Dictionary<Guid, StreamRecInfo> StreamRecordInfo = new Dictionary<Guid, StreamRecInfo>();

        public const string RawDataH5FileNameExtension = ".h5";
        public const string RawDataFileNameExtension = ".mwd";
        public const string SettingsFileNameExtension = ".mws";
        public const string ResultsFileNameExtension = ".mwr";
        public const string CutoutsFileNameExtension = ".mwc";
        public const string AnalyzerFileNameExtension = ".mwa";
        public const string TemplateFileNameExtension = ".mwt";

        public Dictionary<Guid, InfoStreamAnalog> AnalogStreams { get; }
        public Dictionary<Guid, InfoStreamEvent> EventStreams { get; }
        public Dictionary<Guid, InfoStreamSegment> SegmentStreams { get; }
        public Dictionary<Guid, InfoStreamSpike> SpikeStreams { get; }



        /// <summary>
        /// Defaults: a cell-line file name core with a date prefix and an auto-increment suffix,
        /// every record flag on and HDF5 saving off. SysavikSerialNumber stays null.
        /// </summary>
        public RecorderSettings()
        {
            AutoFileNameCore = enAutoFileNameCore.CellLine;
            FileNameCore = "";
            AutoFileNamePrefix = enAutoFileNameAffix.Date;
            AutoFileNameSuffix = enAutoFileNameAffix.AutoIncrement;
            Path = "";
            RecordAuxiliary = true;
            RecordDigitalIn = true;
            RecordSTG = true;
            RecordCutouts = true;
            RecordElectrodeData = true;
            RecordUnassignedWells = true;
            SaveHdf5File = false;

            AnalogStreams = new Dictionary<Guid, InfoStreamAnalog>();
            EventStreams = new Dictionary<Guid, InfoStreamEvent>();
            SegmentStreams = new Dictionary<Guid, InfoStreamSegment>();
            SpikeStreams = new Dictionary<Guid, InfoStreamSpike>();
        }

        /// <summary>
        /// Copies the naming and record options, including SysavikSerialNumber, which Write does
        /// not save. RecordDigitalIn, Path and the stream collections keep their current values.
        /// </summary>
        public void Copy(RecorderSettings source)
        {
            AutoFileNameCore = source.AutoFileNameCore;
            AutoFileNamePrefix = source.AutoFileNamePrefix;
            AutoFileNameSuffix = source.AutoFileNameSuffix;
            FileNameCore = source.FileNameCore;
            RecordAuxiliary = source.RecordAuxiliary;
            RecordSTG = source.RecordSTG;
            RecordCutouts = source.RecordCutouts;
            RecordElectrodeData = source.RecordElectrodeData;
            RecordUnassignedWells = source.RecordUnassignedWells;
            SysavikSerialNumber = source.SysavikSerialNumber;
            SaveHdf5File = source.SaveHdf5File;
        }

        public void Write( XmlWriter writer )
        {
            writer.WriteStartElement( Name );
            writer.WriteAttributeString( "Version", writeVersion.ToString() );
            writer.WriteElementString( "AutoFileNameCore", AutoFileNameCore.ToString() );
            writer.WriteElementString( "AutoFileNamePrefix", AutoFileNamePrefix.ToString() );
            writer.WriteElementString( "AutoFileNameSuffix", AutoFileNameSuffix.ToString() );
            writer.WriteElementString( "FileNameCore", FileNameCore );
            writer.WriteElementString( "RecordAuxiliary", RecordAuxiliary.ToString() );
            // Saved to the file, but Read never looks for this element.
            writer.WriteElementString( "RecordDigitalIn", RecordDigitalIn.ToString() );
            writer.WriteElementString( "RecordSTG", RecordSTG.ToString() );
            writer.WriteElementString( "RecordCutouts", RecordCutouts.ToString() );
            writer.WriteElementString( "RecordElectrodeData", RecordElectrodeData.ToString() );
            writer.WriteElementString( "RecordUnassignedWells", RecordUnassignedWells.ToString() );
            writer.WriteElementString( "SaveHdf5File", SaveHdf5File.ToString() );
            writer.WriteEndElement();
        }

        /// <summary>
        /// Example: a version 2 file without a RecordUnassignedWells element ends with that flag
        /// true, while a version 3 file without it keeps whatever value the object already had.
        /// </summary>
        public void Read( XmlReader reader )
        {
            // Read always advances one node first, so the reader must sit before the
            // RecorderSettings element and not on it. IsStartElement then skips non-content nodes,
            // and its result is ignored because the name test below decides.
            reader.Read();
            reader.IsStartElement();

            int verOfSettingsRead = 0;

            if ( Name == reader.Name)
            {
                // A missing Version attribute yields null, and int.Parse then throws.
                verOfSettingsRead = int.Parse(reader.GetAttribute("Version"));
            }
            else
            {
                throw new System.FieldAccessException("Cannot read " + Name +" from settings file.");
            }

            // The defaults for older files are set before the children are read, so an element
            // that is present in the file still wins.
            if (verOfSettingsRead == 1)
            {
                RecordElectrodeData = true;
            }

            if (verOfSettingsRead < 3)
            {
                RecordUnassignedWells = true;
            }

            // Reads up to this block's end tag. Unknown elements are ignored, and empty elements
            // are skipped, so their property keeps its current value.
            while ( reader.Read() )
            {
                if ( reader.NodeType == XmlNodeType.EndElement && reader.Name == Name )
                {
                    break;
                }
                else if(reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("AutoFileNameCore" == reader.Name)
                    {
                        // Enum.Parse throws for a name that isn't in the enum. Boolean.Parse below
                        // throws for any text other than True or False, in any letter case.
                        AutoFileNameCore = (enAutoFileNameCore)System.Enum.Parse(typeof(enAutoFileNameCore), reader.ReadString());
                    }
                    else if ("AutoFileNamePrefix" == reader.Name)
                    {
                        AutoFileNamePrefix = (enAutoFileNameAffix)System.Enum.Parse(typeof(enAutoFileNameAffix), reader.ReadString());
                    }
                    else if ("AutoFileNameSuffix" == reader.Name)
                    {
                        AutoFileNameSuffix = (enAutoFileNameAffix)System.Enum.Parse(typeof(enAutoFileNameAffix), reader.ReadString());
                    }
                    else if ("FileNameCore" == reader.Name)
                    {
                        FileNameCore = reader.ReadString();
                    }
                    else if ("RecordAuxiliary" == reader.Name)
                    {
                        RecordAuxiliary = Boolean.Parse(reader.ReadString());
                    }
                    else if ("RecordSTG" == reader.Name)
                    {
                        RecordSTG = Boolean.Parse(reader.ReadString());
                    }
                    else if ("RecordCutouts" == reader.Name)
                    {
                        RecordCutouts = Boolean.Parse(reader.ReadString());
                    }
                    else if ("RecordElectrodeData" == reader.Name)
                    {
                        RecordElectrodeData = Boolean.Parse(reader.ReadString());
                    }
                    else if ("RecordUnassignedWells" == reader.Name)
                    {
                        RecordUnassignedWells = Boolean.Parse(reader.ReadString());
                    }
                    else if ("SaveHdf5File" == reader.Name)
                    {
                        SaveHdf5File = bool.Parse(reader.ReadString());
                    }
                }
            }
        }
    }
}
