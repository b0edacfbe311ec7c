using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Linq;
using System.IO; // For binary write/read.

namespace Branelor.Multiwell.Settings
{
    /// <summary>
    /// Stores all settings relevant to performing an experiment.
    /// </summary>
    public class ExperimentSettings : ICompoundSettings, ISettingsHdf
    {
        /// <summary>
        /// Arguments if the default dilution series is edited.
        /// </summary>
        public class DilutionSeriesEventArgs : EventArgs
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="compoundID">Id of compound the default series is set for.</param>
            /// <param name="dilutionSeries">New default dilution series.</param>
            public DilutionSeriesEventArgs(int compoundID, DilutionSeries dilutionSeries)
            {
                DilutionSeries = dilutionSeries;
                CompoundID = compoundID;
            }

            /// <summary>
            /// New default dilution series.
            /// </summary>
            public DilutionSeries DilutionSeries { get; private set; }
            /// <summary>
            /// Id of compound the default series is set for.
            /// </summary>
            public int CompoundID { get; private set; }
        }

        /// <summary>
        /// Available analysis ranges within the test phase.
        /// </summary>
        public enum enAnalysisInTestPhase
        {
            /// <summary>
            /// Full recording will be analyzed.
            /// </summary>
            Full,
            /// <summary>
            /// Only a segment of the test phase recording will be analyzed.
            /// </summary>
            Segment
        }

        /// <summary>
        /// The Description attributes provide display text, such as "Digital In" for DigitalIn. The
        /// enum names are what get parsed from older files.
        /// </summary>
        public enum enPhaseTimer
        {
            [Description("Timer")]
            Timer,
            [Description("Manual")]
            Manual,
            [Description("Digital In")]
            DigitalIn
        }

        public enum enPipetPhase
        {
            Common, 
            PerRegion
        }

        /// <summary>
        /// Once the experiment is concluded the data is stored in an experiment file.
        /// Storing the experiment must not affect the current experiment settings. Thus 
        /// we copy them into a local copy saved together with the experiment. This is
        /// done in a custom binary format, thus we must be able to read them again as
        /// well.
        /// </summary>
        public static readonly string Type = "MultiWellExperimentSettings";
        /// <summary>
        /// Guid of experiment settings object type for binary read/write.
        /// </summary>
        public static readonly Guid TypeID = new Guid("AACC75FF-8F38-4DF9-829D-D4D432381AC8");
        /// <summary>
        /// Version 5 introduced per-dose phase timings under CommonPhaseTiming and PhaseTimings.
        /// Read sends any file below version 5 to ReadPreV5, which maps the old flat elements onto
        /// CommonPhaseTiming.
        /// </summary>
        private const int writeVersion = 7;
        private const string name="ExperimentSettings";

        /// <summary>
        /// The dilution series editor window triggers this event if the default dilution series is changed.
        /// </summary>
        public event EventHandler<DilutionSeriesEventArgs>EvtDilutionSeries;
        private DilutionSeries defaultDilutionSeries;
        /// <summary>
        /// Default dilution series to be applied for new compounds.
        /// </summary>
        public DilutionSeries DefaultDilutionSeries { get { return defaultDilutionSeries; } }


        /// <summary>
        /// List of compounds testted in the experiment.
        /// </summary>
        public CompoundCollection Compounds { get; set; }

        /// <summary>
        /// True, if an extra wash-out phase should be executed at the end (after last compound).
        /// </summary>
        public bool WashOutPhase { get; set; }

        /// <summary>
        /// True, if dilution series should imply cumulative adding of doses.
        /// </summary>
        public bool CumulativeDilutionSeries { get; set; }

        /// <summary>
        /// Version of the loaded experiment settings. Reading an experiment from older software
        /// versions implies behaviour changes stored in the version number.
        /// </summary>
        public int FileVersion { get; private set; }

        /// <summary>
        /// List of compounds store in the hardware compound table.
        /// </summary>
        public List<CompoundMeta> CompoundsInDatabase { get; set; }

        /// <summary>
        /// Version of the experiment settings.
        /// </summary>
        public int Version { get; }

        /// <summary>
        /// HDF5 ID of experiment settings.
        /// </summary>
        public Hdf5.FileIO.Identifier ID { get; }

        /// <summary>
        /// If false, individual phase timing per (potential compound added by Dosing Wizard)
        /// can be used. Use PhaseTimings list for this purpose. If true, all dosing phases
        /// uses the same setting as indiviudalized by CommonPhaseTiming.
        /// </summary>
        public bool HasCommonPhaseTiming { get; set; }

        /// <summary>
        /// Individualized list of phase settings, e.g. after adding compounds using Dosing Wizard.
        /// Use HasCommonPhaseTiming to determine whether to maintain a common phase timing setting only.
        /// </summary>
        public List<PhaseTimingSettings> PhaseTimings { get; }

        /// <summary>
        /// If HasCommonPhaseTimings is true, use CommonPhaseTiming as "global" phase setting (as e.g. used
        /// by manual post Dosing Wizard which always applies one phase setting to all compounds.
        /// </summary>
        public PhaseTimingSettings CommonPhaseTiming { get; set; }

        /// <summary>
        /// Defaults: one shared phase timing with no per-dose list, cumulative dosing, no wash-out,
        /// and the 1:10 default series. A file that lacks these elements keeps these values.
        /// </summary>
        public ExperimentSettings()
        {
            Compounds = new CompoundCollection();
            HasCommonPhaseTiming = true;
            // An ID of -1 marks the common timing as not belonging to any dose index; per-dose
            // entries use their list index instead.
            CommonPhaseTiming = new PhaseTimingSettings(-1, true, true);
            PhaseTimings = new List<PhaseTimingSettings>();
            WashOutPhase = false;
            CumulativeDilutionSeries = true;
            // Uses WashOutPhase after it has been set to false, so the default series has no
            // wash-out step.
            defaultDilutionSeries = GetDilutionSeriesDefault1To10(WashOutPhase);
            // New objects report the current format version until Read or Copy replaces it.
            FileVersion = writeVersion;
            CompoundsInDatabase = new List<CompoundMeta>();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="instance">Instance description.</param>
        /// <param name="instanceID">Instance Guid (e.g. unique experiment ID).</param>
        public ExperimentSettings(string instance, Guid instanceID):this() {
            // Only this constructor sets ID and Version; with the parameterless constructor they
            // stay null and 0.
            ID = new Hdf5.FileIO.Identifier(Type, TypeID, instance, instanceID);
            Version = 1;
        }


        /// <summary>
        /// Save a default dilution series to apply for new compounds.
        /// </summary>
        /// <param name="series"></param>
        /// <param name="type"></param>
        public void SetDefaultDilutionSeries(string series, Branelor.Multiwell.Utilities.DilutionSeries.enSeriesType type)
        {
            // Invalid input is silently ignored and the previous default series is kept.
            if (Branelor.Multiwell.Utilities.DilutionSeries.Check(series, type))
            {
                defaultDilutionSeries = new Branelor.Multiwell.Utilities.DilutionSeries(series, type);
            }

        }

        /// <summary>
        /// Save a default dilution series to apply for new compounds.
        /// </summary>
        /// <param name="series"></param>
        public void SetDefaultDilutionSeries(DilutionSeries series)
        {
            // Stores a copy, so later changes to the caller's series do not affect the default.
            defaultDilutionSeries = new DilutionSeries(series);
        }


        private void SignalNewDilutionSeries(int compound, DilutionSeries series)
        {
            if (EvtDilutionSeries != null)
            {
                EvtDilutionSeries(this, new DilutionSeriesEventArgs(compound, series));
            }

        }

        /// <summary>
        /// Returns a dilution series from 1 to 10 in 8 dosing steps (7 plus one control)
        /// 1, 10, 100, 1000, 10000, 100000, 1000000, control
        /// </summary>
        /// <param name="addWashOutPhase">True if an additional wash out phase should be part of the series.</param>
        /// <returns></returns>
        public static DilutionSeries GetDilutionSeriesDefault1To10(bool addWashOutPhase)
        {
            // Seven concentration values, each ten times the previous one, for example 100 then
            // 1000. The two flags are passed to the DilutionSeries constructor as given.
            DilutionSeries series = new DilutionSeries(new List<long> { 100, 1000, 10000, 100000, 1000000, 10000000, 100000000 },
                true, false);
            if (addWashOutPhase)
            {
                series.AddWashOut();
            }
            return series;
        }

        /// <summary>
        /// Returns a dilution series from 1 to 3 in 12 dosing steps (11 plus one control)
        /// 0.3nM, 1nM, 3nM, 10nM, 30nM, 100nM, 300nM, 1µM, 3µM, 10µM, 30µM,control
        /// </summary>
        /// <param name="addWashOutPhase">True if an additional wash out phase should be part of the series.</param>
        /// <returns></returns>
        public static DilutionSeries GetDilutionSeriesDefault1To3(bool addWashOutPhase)
        {
            // Eleven values in alternating steps of about 3x and 3.33x, from 300 to 30000000.
            // Three decades of 1-3-10 steps plus 30000000 at the top.
            DilutionSeries series = new DilutionSeries(new List<long> { 300, 1000, 3000, 10000, 30000, 100000, 300000, 1000000, 3000000, 10000000, 30000000 },
                true, false);
            if (addWashOutPhase)
            {
                series.AddWashOut();
            }
            return series;
        }


        /// <summary>
        /// If a common phase setting applies, this is returned. Otherwise, indexed phases are returned. If the
        /// index is of range, the common phase setting is returned.
        /// </summary>
        /// <param name="doseIndex">Index of compound, used to derive phase setting in case of indiiduals.</param>
        /// <returns></returns>
        public PhaseTimingSettings GetPhaseTimingForDoseIndex(int doseIndex)
        {
            if (HasCommonPhaseTiming)
            {
                return CommonPhaseTiming;
            }
            else
            {
                // An index beyond the list, or a negative index with an empty list, falls back to
                // the common timing. A negative index with a non-empty list throws
                // ArgumentOutOfRangeException.
                if (PhaseTimings.Count > doseIndex)
                {
                    return PhaseTimings[doseIndex];
                }
                else
                {
                    return CommonPhaseTiming;
                }
            }
        }

        /// <summary>
        /// Copies the settings.
        /// </summary>
        /// <param name="source">source to copy from.</param>
        public void Copy(ExperimentSettings source)
        {
            CumulativeDilutionSeries = source.CumulativeDilutionSeries;
            // Builds a new collection of copied compounds, so the source and the copy share no
            // Compound instances. Each copy starts with internal ID -1 before Copy runs.
            Compounds = new CompoundCollection();
            foreach (var compound in source.Compounds)
            {
                Compound c = new Compound(-1);
                c.Copy(compound);
                Compounds.Add(c);
            }

            defaultDilutionSeries = new DilutionSeries(source.DefaultDilutionSeries);
            WashOutPhase = source.WashOutPhase;
            FileVersion = source.FileVersion;

            HasCommonPhaseTiming = source.HasCommonPhaseTiming;
            // Copies into the existing CommonPhaseTiming object instead of replacing it, so
            // references to it held elsewhere stay valid.
            CommonPhaseTiming.Copy(source.CommonPhaseTiming);
            PhaseTimings.Clear();
            foreach (var timing in source.PhaseTimings)
            {
                // Each per-dose entry is created with its source ID and then filled by Copy.
                PhaseTimingSettings pts = new PhaseTimingSettings(timing.ID, true, true);
                pts.Copy(timing);
                PhaseTimings.Add(pts);
            }

            // Shallow copy of the list: the list is new, but its CompoundMeta items are shared
            // with the source.
            CompoundsInDatabase = source.CompoundsInDatabase.ToList();
        }


        /// <summary>
        /// Writes the settings to Xml.
        /// </summary>
        /// <param name="writer">Xml output.</param>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("CumulativeDilutionSeries", CumulativeDilutionSeries.ToString());

            writer.WriteStartElement("Compounds");
            writer.WriteAttributeString("Count", Compounds.Count.ToString());
            foreach (var compound in Compounds)
            {
                writer.WriteStartElement("Compound");
                // Each compound is wrapped in a Compound element by this method, which Read
                // expects before calling compound.Read.
                compound.Write(writer); // internal ID will not be written anymore; is a runtime property only (defines list postion in table view).
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("DilutionSeries");
            writer.WriteAttributeString("Type", DefaultDilutionSeries.SeriesType.ToString());
            writer.WriteAttributeString("Count", DefaultDilutionSeries.Count.ToString());
            foreach (var dil in DefaultDilutionSeries)
            {
                // Only labels are written. Read maps the control and wash-out labels back to their
                // special steps and passes every other label to Add.
                writer.WriteElementString("Dilution", dil.Label);
            }
            writer.WriteEndElement();

            writer.WriteElementString("WashOutPhase", WashOutPhase.ToString());


            writer.WriteElementString("HasCommonPhaseTiming", HasCommonPhaseTiming.ToString());
            writer.WriteStartElement("CommonPhaseTiming");
            CommonPhaseTiming.Write(writer);
            writer.WriteEndElement();

            // The Count attribute is required by ReadInternal, which reads exactly that many
            // timings instead of looking for the closing PhaseTimings tag.
            writer.WriteStartElement("PhaseTimings");
            writer.WriteAttributeString("Count", PhaseTimings.Count.ToString());

            foreach (var timing in PhaseTimings)
            {
                timing.Write(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the settings from Xml.
        /// </summary>
        /// <param name="reader">Xml input.</param>
        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            int version;
            if (name == reader.Name)
            {
                version =int.Parse(reader.GetAttribute("Version")); // read version information
            }
            else
            {
                throw new FieldAccessException("Cannot read ExperimentSettings from settings file.");
            }

            // Versions 1 to 4 used flat phase-timing elements and need conversion; version 5 and
            // later use the nested layout.
            if (version < 5)
            {
                ReadPreV5(reader, version);
            }
            else
            {
                ReadInternal(reader);
            }

            // Set after reading, so code that checks FileVersion sees the version of the file, not
            // the current writeVersion.
            FileVersion = version;
        }

        private void ReadInternal(XmlReader reader)
        {
            // Cleared before reading, so timings from a previous load never mix with the loaded
            // ones, even when the file has no PhaseTimings element.
            PhaseTimings.Clear();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("Compounds" == reader.Name)
                    {
                        Compounds.Clear();
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Compounds")
                            {
                                break;
                            }
                            else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement 
                                && "Compound" == reader.Name)
                            {
                                Compound compound = new Compound(-1);
                                compound.Read(reader);
                                Compounds.Add(compound);
                            }

                        }
                    }
                    else if ("DilutionSeries" == reader.Name)
                    {
                        // The existing default series is cleared and refilled in place; its series
                        // type becomes Numeric when the Type attribute is missing.
                        defaultDilutionSeries.Clear();
                        DilutionSeries.enSeriesType t = DilutionSeries.enSeriesType.Numeric;
                        string attrTxt = reader.GetAttribute("Type");
                        if (attrTxt != null)
                        {
                            // Enum.Parse throws on an unknown type name, which aborts the load.
                            t = (DilutionSeries.enSeriesType)Enum.Parse(typeof(DilutionSeries.enSeriesType), attrTxt);
                        }
                        defaultDilutionSeries.SeriesType = t;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "DilutionSeries")
                            {
                                break;
                            }
                            else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement
                                && reader.Name == "Dilution")
                            {
                                var dilText = reader.ReadString();
                                if (dilText == DilutionSeries.ControlLabel)
                                {
                                    defaultDilutionSeries.AddControl();
                                }
                                else if (dilText == DilutionSeries.WashOutLabel)
                                {
                                    defaultDilutionSeries.AddWashOut();
                                }
                                else
                                {
                                    defaultDilutionSeries.Add(dilText);
                                }
                            }

                        }

                        // Fires once per compound with that compound's own series, so editors can
                        // refresh. It relies on Compounds having been read earlier in the file,
                        // which Write ensures by writing Compounds before DilutionSeries.
                        foreach (var c in Compounds)
                        {
                            SignalNewDilutionSeries(c.InternalCompoundID, c.DilutionSeries);
                        }

                    }
                    else if("HasCommonPhaseTiming"==reader.Name)
                    {
                        HasCommonPhaseTiming = bool.Parse(reader.ReadString());

                    }
                    else if("CommonPhaseTiming"==reader.Name)
                    {
                        CommonPhaseTiming.Read(reader);  

                    }
                    else if("PhaseTimings"==reader.Name)
                    {
                        // Throws if the Count attribute is missing. Each timing gets its position
                        // as ID, so IDs match the indices used by GetPhaseTimingForDoseIndex.
                        int count = int.Parse(reader.GetAttribute("Count"));
                        for(int i = 0; i < count; i++)
                        {
                            PhaseTimingSettings ts = new PhaseTimingSettings(i, true, true);
                            // Reads consecutive elements in a loop, relying on
                            // PhaseTimingSettings.Read to consume exactly one timing each time so
                            // the next call starts at the following timing.
                            ts.Read(reader);
                            PhaseTimings.Add(ts);
                        }

                    }
                    else if ("WashOutPhase" == reader.Name)
                    {
                        WashOutPhase = bool.Parse(reader.ReadString());
                    }
                    else if ("CumulativeDilutionSeries" == reader.Name)
                    {
                        CumulativeDilutionSeries = bool.Parse(reader.ReadString());
                    }
                }
            }
        }


        private void ReadPreV5(XmlReader reader, int version)
        {
            // Files before version 4 had no PipetPhase element, so they default to Common.
            if(version < 4)
            {
                CommonPhaseTiming.PipetPhase = enPipetPhase.Common;
            }

            // Old files had a single timing only, so the per-dose list is emptied and the common
            // timing is used.
            HasCommonPhaseTiming = true;
            PhaseTimings.Clear();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                {
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("Compounds" == reader.Name)
                    {
                        Compounds.Clear();
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Compounds")
                            {
                                break;
                            }
                            else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement
                                && "Compound" == reader.Name)
                            {
                                Compound compound = new Compound(-1);
                                compound.Read(reader);
                                Compounds.Add(compound);
                            }
                        }
                    }
                    else if ("DilutionSeries" == reader.Name)
                    {
                        // Version 1 files always used cumulative dosing, whatever the stored flag
                        // says. This is set when the series is read, so a CumulativeDilutionSeries
                        // element that comes later in the file can still override it.
                        if (version == 1)
                        {
                            // Essential changed in Version 2.
                            CumulativeDilutionSeries = true;
                        }

                        defaultDilutionSeries.Clear();
                        DilutionSeries.enSeriesType t = DilutionSeries.enSeriesType.Numeric;
                        string attrTxt = reader.GetAttribute("Type");
                        if (attrTxt != null)
                        {
                            t = (DilutionSeries.enSeriesType)Enum.Parse(typeof(DilutionSeries.enSeriesType), attrTxt);
                        }
                        defaultDilutionSeries.SeriesType = t;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "DilutionSeries")
                            {
                                break;
                            }
                            else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement
                                && reader.Name == "Dilution")
                            {
                                var dilText = reader.ReadString();
                                if (dilText == Branelor.Multiwell.Utilities.DilutionSeries.ControlLabel)
                                {
                                    defaultDilutionSeries.AddControl();
                                }
                                else if (dilText == Branelor.Multiwell.Utilities.DilutionSeries.WashOutLabel)
                                {
                                    defaultDilutionSeries.AddWashOut();
                                }
                                else
                                {
                                    defaultDilutionSeries.Add(dilText);
                                }
                            }

                        }

                        foreach (var c in Compounds)
                        {
                            if(version == 1)
                            {
                                // Version 1 stored no per-well series, so every well of every
                                // compound receives the default series just read.
                                foreach(int wellID in c.WellIDs)
                                {
                                    c.SetDilutionSeriesForWell(wellID, defaultDilutionSeries);
                                }
                            }

                            SignalNewDilutionSeries(c.InternalCompoundID, c.DilutionSeries);
                        }

                    }
                    else if ("TestPhaseDuration" == reader.Name) //Deprecated in V3
                    {
                        if (version < 3)
                        {
                            // Before version 3 the whole test phase was analysed: analysis starts
                            // at 0 and lasts as long as the recording. For example, a duration of
                            // 600 gives analysis from 0 to 600.
                            CommonPhaseTiming.TestPhaseRecordingDuration = long.Parse(reader.ReadString());
                            CommonPhaseTiming.TestPhaseAnalysisStart = 0;
                            CommonPhaseTiming.TestPhaseAnalysisDuration = CommonPhaseTiming.TestPhaseRecordingDuration;
                            CommonPhaseTiming.AnalysisInTestPhase = enAnalysisInTestPhase.Full;
                        }
                    }
                    else if ("TestPhaseTimer" == reader.Name)
                    {
                        CommonPhaseTiming.TestPhaseTimer = (enPhaseTimer)Enum.Parse(typeof(enPhaseTimer), reader.ReadString());
                    }
                    else if ("WashInDuration" == reader.Name) //Deprecated in V3
                    {
                        CommonPhaseTiming.WashInDuration = long.Parse(reader.ReadString());
                    }
                    else if ("WashInDurationTimer" == reader.Name)
                    {
                        CommonPhaseTiming.WashInTimer = (enPhaseTimer)Enum.Parse(typeof(enPhaseTimer), reader.ReadString());
                    }
                    else if ("WashInPhase" == reader.Name) //Deprecated in V3
                    {
                        CommonPhaseTiming.HasWashInPhase = bool.Parse(reader.ReadString());
                    }

                    else if ("WashOutPhase" == reader.Name)
                    {
                        WashOutPhase = bool.Parse(reader.ReadString());
                    }
                    else if ("CumulativeDilutionSeries" == reader.Name)
                    {
                        CumulativeDilutionSeries = bool.Parse(reader.ReadString());
                    }
                    else if ("TestPhaseRecordingDuration" == reader.Name)
                    {
                        CommonPhaseTiming.TestPhaseRecordingDuration = long.Parse(reader.ReadString());
                    }
                    else if ("TestPhaseAnalysisStart" == reader.Name)
                    {
                        CommonPhaseTiming.TestPhaseAnalysisStart = long.Parse(reader.ReadString());
                    }
                    else if ("TestPhaseAnalysisDuration" == reader.Name)
                    {
                        CommonPhaseTiming.TestPhaseAnalysisDuration = long.Parse(reader.ReadString());
                    }
                    else if ("AnalysisInTestPhase" == reader.Name)
                    {
                        CommonPhaseTiming.AnalysisInTestPhase = (enAnalysisInTestPhase)Enum.Parse(typeof(enAnalysisInTestPhase), reader.ReadString());
                    }
                    else if ("PipetPhase" == reader.Name)
                    {
                        CommonPhaseTiming.PipetPhase = (enPipetPhase)Enum.Parse(typeof(enPipetPhase), reader.ReadString());
                    }
                }
            }
        }


        /// <summary>
        /// Display text for a pipetting phase; ParsePipetPhase is its exact inverse, including the
        /// space in "Per Region".
        /// </summary>
        public static string GetPipetPhaseString(enPipetPhase phase)
        {
            switch(phase)
            {
                case enPipetPhase.Common:
                    return "Common";
                case enPipetPhase.PerRegion:
                    return "Per Region";
                default:
                    // Any value outside the two defined phases is rejected.
                    throw new ArgumentOutOfRangeException(nameof(phase), phase, null);
            }
        }

        public static enPipetPhase ParsePipetPhase(string phaseString)
        {
            switch(phaseString)
            {
                case "Common":
                    return enPipetPhase.Common;
                case "Per Region":
                    return enPipetPhase.PerRegion;
                default:
                    // Matching is exact and case-sensitive, so only the strings produced by
                    // GetPipetPhaseString are accepted.
                    throw new ArgumentOutOfRangeException(nameof(phaseString), phaseString, null);
            }
        }

        /// <summary>
        /// See ReadSnippet(H5Writer h5, string dataName)
        /// </summary>
        /// <returns></returns>
        public List<Tuple<string, Branelor.DataStream.enRawDataType>> GetH5DataType()
        {
            // id in or path to dataset in HDF5 file we load -> data object indicates type
            return new List<Tuple<string, Branelor.DataStream.enRawDataType>>() { };
        }

        /// <summary>
        /// Converts the object to byte array. E.g. used to store SessionSettings in HDF5 file.
        /// </summary>
        /// <returns>Binary data representing object.</returns>
        public byte[] ToArray()
        {
            // The writer block is empty, so the result is always an empty byte array.
            MemoryStream memStream = new MemoryStream();

            using (BinaryWriter writer = new BinaryWriter(memStream))
            {
            }

            return memStream.ToArray();
        }

        /// <summary>
        /// Converts a byte array to object. E.g. used to fill memory after file was opened.
        /// </summary>
        /// <param name="buffer">Binary data.</param>
        /// <param name="version">Data version.</param>
        public void ToObject(byte[] buffer, int version)
        {
            MemoryStream memStream = new MemoryStream(buffer);
            // Nothing is read from the buffer, so this object's state is never changed by this
            // call.
            using (BinaryReader reader = new BinaryReader(memStream))
            {
            }
        }
    }
}
