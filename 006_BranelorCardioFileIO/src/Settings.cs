/*
 * Holds the global settings for a multi-MEA cardio setup: one set of global property objects plus
 * a collection of per-MEA settings, loaded from and saved to XML. Initialize creates every object
 * and subscribes to change events on the global analyze settings, its monitoring recording and the
 * lab book. Each handler pushes the single changed value, or the whole object when the change is
 * All, into every MEA in MEAs. ReadTemplate and WriteTemplate walk the XML sections in one fixed
 * order, with reading gated by the file's version. ReadSettingsSimulatorMode replaces all MEAs
 * with one read from a per-MEA settings file, and both readers raise EvtReset once loading has
 * finished.
 */
using System.IO;
using System.Xml;

using Branelor.StimulationTool;

namespace Branelor.CardioFileIO
{
    public class Settings
    {
        /// <summary>
        /// Version number that WriteTemplate stamps on the root element. ReadTemplate's version
        /// checks are &gt; 1, &gt; 2 and &gt; 3, so a file written with 4 passes all of them and
        /// has every optional section read back.
        /// </summary>
        private const int writeVersion = 4;
        /// <summary>
        /// Root element name that ReadTemplate demands and WriteTemplate writes. Simulator-mode
        /// files use "Cardio2D-Settings" instead, so the two kinds of file are not interchangeable.
        /// </summary>
        private const string name = "Cardio2D-Template";
        /// <summary>
        /// Raised as the last step of a successful ReadTemplate or ReadSettingsSimulatorMode, with
        /// this Settings object as sender.
        /// </summary>
        public event ResetEventHandler EvtReset;

        /// <summary>
        /// The global property objects are assigned only in Initialize. Elsewhere they are read or
        /// filled in place by Read and DeepCopy, never replaced.
        /// </summary>
        public PropertyExperiment Experiment { get; private set; }
        public PropertyDataSource DataSource { get; private set; }
        public PropertyLabBook GlobalLabBook { get; private set; }
        public PropertyAnalyze GlobalAnalyze { get; private set; }
        /// <summary>
        /// Has no storage of its own. It resolves to the monitoring recording held inside
        /// GlobalAnalyze, and the private setter deep-copies into that recording instead of
        /// assigning a new one.
        /// </summary>
        public PropertyAnalyzeRecording GlobalAnalyzeRecording
        {
            get { return this.GlobalAnalyze.GetRecording(Define.MonitoringRecordingID); }
            private set { this.GlobalAnalyze.GetRecording(Define.MonitoringRecordingID).DeepCopy(value, false); }
        }
        public PropertyStimulateExtSTG StimulateExtStg { get; private set; }
        public PropertyStimulate2100 Stimulate2100 { get; private set; }
        public SettingsStimulationTool StimulationTool { get; private set; }
        public PropertyOnlineSummaryPage SummaryPage { get; private set; }

        /// <summary>
        /// Per-MEA settings indexed by MEA ID. The change handlers below copy global edits into
        /// every entry listed in MEAIDs.
        /// </summary>
        public SettingsMEAs MEAs { get; private set; }

        /// <summary>
        /// Initialize runs before the template is read, so every object and event subscription
        /// exists before Read fills them. When the template file is missing, the defaults from
        /// Initialize stay in place. Afterwards SetMEA is called once per entry with that entry's
        /// own ID, name and layout plus this instance.
        /// </summary>
        public Settings(string defaultTemplate, string settingsPath)
        {
            this.Initialize(settingsPath);

            //template
            if (File.Exists(defaultTemplate))
            {
                this.ReadTemplate(defaultTemplate);
            }
            foreach (var setting in MEAs)
            {
                MEAs.SetMEA(setting.Value.MEA.MEAID, setting.Value.MEA.Name, setting.Value.MEA.Layout, this);
            }
        }
        /// <summary>
        /// Builds default objects only. No template is read and the SetMEA pass is not run.
        /// </summary>
        public Settings(string settingsPath)
        {
            this.Initialize(settingsPath);
        }

        /// <summary>
        /// Also used by both constructors to reset everything to fresh objects. MEAs is still empty
        /// when the handlers are attached, so nothing propagates until MEAs are added.
        /// </summary>
        private void Initialize(string settingsPath)
        {
            //classes
            this.Experiment = new PropertyExperiment();
            this.DataSource = new PropertyDataSource();
            this.GlobalLabBook = new PropertyLabBook();
            this.GlobalAnalyze = new PropertyAnalyze();
            this.StimulateExtStg = new PropertyStimulateExtSTG();
            this.Stimulate2100 = new PropertyStimulate2100();
            this.StimulationTool = new SettingsStimulationTool();
            this.SummaryPage = new PropertyOnlineSummaryPage();
            
            this.MEAs = new SettingsMEAs();

            // The same settings folder serves both as the channel routing path and as the MEA
            // layout path.
            this.DataSource.ChannelRoutingPath = settingsPath;
            this.MEAs.LayoutPath = settingsPath;

            //change classes
            this.GlobalAnalyze.EvtPropertyChanged += this.OnGlobalPropertyAnalyzeEvtPropertyChanged;
            // Edits inside the monitoring recording raise that recording's own event rather than
            // GlobalAnalyze's, so it needs a separate subscription.
            this.GlobalAnalyze.GetRecording(Define.MonitoringRecordingID).EvtPropertyChanged += this.OnGlobalPropertyAnalyzeRecordingEvtPropertyChanged;
            this.GlobalLabBook.EvtPropertyChanged += this.OnGlobalLabbookEvtPropertyChanged;
            
        }

        /// <summary>
        /// For each MEA ID, switches on the sender's LastChangedValue and copies just that value.
        /// All copies the whole analyze object. A LastChangedValue with no case here changes
        /// nothing, and an empty MEAs makes the handler a no-op.
        /// </summary>
        private void OnGlobalPropertyAnalyzeEvtPropertyChanged(object sender)
        {
            foreach (var id in this.MEAs.MEAIDs)
            {
                switch (((PropertyAnalyze)sender).LastChangedValue)
                {
                    case PropertyAnalyze.enValue.All:
                        this.MEAs[id].Analyze.DeepCopy(((PropertyAnalyze)sender), false);
                        break;
                    case PropertyAnalyze.enValue.AveragerOn:
                        this.MEAs[id].Analyze.AveragerOn = ((PropertyAnalyze)sender).AveragerOn;
                        break;
                    case PropertyAnalyze.enValue.PropagationPath:
                        // The source value comes from the sender's monitoring recording, not from
                        // PropertyAnalyze itself. It is written to the MEA-level
                        // Analyze.PropagationPath.
                        this.MEAs[id].Analyze.PropagationPath = ((PropertyAnalyze)sender).GetRecording(Define.MonitoringRecordingID).PropagationPath;
                        break;
                    case PropertyAnalyze.enValue.PropagationPathElectrodeIDs:
                        // A new list is built for every MEA, so no MEA shares a list instance with
                        // the global recording or with another MEA.
                        var electrodeIDs = new System.Collections.Generic.List<int>();
                        foreach (var electrodeId in ((PropertyAnalyze)sender).GetRecording(Define.MonitoringRecordingID).PropagationPathElectrodeIDs)
                        {
                            electrodeIDs.Add(electrodeId);
                        }

                        this.MEAs[id].Analyze.PropagationPathElectrodeIDs = electrodeIDs;
                        break;
                    case PropertyAnalyze.enValue.QTAnalyzerOn:
                        this.MEAs[id].Analyze.QTAnalyzerOn = ((PropertyAnalyze)sender).QTAnalyzerOn;
                        break;
                }
            }
        }
        /// <summary>
        /// Mirrors the analyze handler one level down. The changed value goes into each MEA's
        /// recording under the same monitoring ID, and All deep-copies the whole recording.
        /// </summary>
        private void OnGlobalPropertyAnalyzeRecordingEvtPropertyChanged(object sender)
        {
            foreach (var id in this.MEAs.MEAIDs)
            {
                switch (((PropertyAnalyzeRecording)sender).LastChangedValue)
                {
                    case PropertyAnalyzeRecording.enValue.All:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).DeepCopy(((PropertyAnalyzeRecording)sender), false);
                        break;
                    case PropertyAnalyzeRecording.enValue.AnalyzeThisRecording:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).AnalyzeThisRecording = ((PropertyAnalyzeRecording)sender).AnalyzeThisRecording;
                        break;
                    case PropertyAnalyzeRecording.enValue.AveragePostHBInterval:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).AveragePostHBInterval = ((PropertyAnalyzeRecording)sender).AveragePostHBInterval;
                        break;
                    case PropertyAnalyzeRecording.enValue.AveragePreHBInterval:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).AveragePreHBInterval = ((PropertyAnalyzeRecording)sender).AveragePreHBInterval;
                        break;
                    case PropertyAnalyzeRecording.enValue.DetectDeadTime:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).DetectDeadTime = ((PropertyAnalyzeRecording)sender).DetectDeadTime;
                        break;
                    case PropertyAnalyzeRecording.enValue.DetectFixedThreshold:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).DetectFixedThreshold = ((PropertyAnalyzeRecording)sender).DetectFixedThreshold;
                        break;
                    case PropertyAnalyzeRecording.enValue.DetectMaxRiseTime:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).DetectMaxRiseTime = ((PropertyAnalyzeRecording)sender).DetectMaxRiseTime;
                        break;
                    case PropertyAnalyzeRecording.enValue.DetectMinRiseTime:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).DetectMinRiseTime = ((PropertyAnalyzeRecording)sender).DetectMinRiseTime;
                        break;
                    case PropertyAnalyzeRecording.enValue.DetectSearchInterval:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).DetectSearchInterval = ((PropertyAnalyzeRecording)sender).DetectSearchInterval;
                        break;
                    case PropertyAnalyzeRecording.enValue.DetectStdDevFactor:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).DetectStdDevFactor = ((PropertyAnalyzeRecording)sender).DetectStdDevFactor;
                        break;
                    case PropertyAnalyzeRecording.enValue.HBDetectionOn:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).HBDetectOn = ((PropertyAnalyzeRecording)sender).HBDetectOn;
                        break;
                    case PropertyAnalyzeRecording.enValue.HBDetectMode:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).HBDetectMode = ((PropertyAnalyzeRecording)sender).HBDetectMode;
                        break;
                    case PropertyAnalyzeRecording.enValue.HBMinMaxMode:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).HBMinMaxMode = ((PropertyAnalyzeRecording)sender).HBMinMaxMode;
                        break;
                    case PropertyAnalyzeRecording.enValue.HBTimeStampType:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).HBTimeStampType = ((PropertyAnalyzeRecording)sender).HBTimeStampType;
                        break;
                    case PropertyAnalyzeRecording.enValue.MinimumClusterChannels:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).MinimumClusterChannels = ((PropertyAnalyzeRecording)sender).MinimumClusterChannels;
                        break;
                    case PropertyAnalyzeRecording.enValue.PropagationOn:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).PropagationOn = ((PropertyAnalyzeRecording)sender).PropagationOn;
                        break;
                    case PropertyAnalyzeRecording.enValue.PropagationPath:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).PropagationPath = ((PropertyAnalyzeRecording)sender).PropagationPath;
                        break;
                    case PropertyAnalyzeRecording.enValue.PropagationPathElectrodeIDs:
                        // The MEA's existing list is cleared and refilled in place rather than
                        // replaced. It ends up holding the same IDs as the global list without
                        // sharing its instance.
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).PropagationPathElectrodeIDs.Clear();
                        foreach (var electrodeId in ((PropertyAnalyzeRecording)sender).PropagationPathElectrodeIDs)
                        {
                            this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).PropagationPathElectrodeIDs.Add(electrodeId);
                        }
                        break;
                    case PropertyAnalyzeRecording.enValue.PropagationTimeMax:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).PropagationTimeMax = ((PropertyAnalyzeRecording)sender).PropagationTimeMax;
                        break;
                    case PropertyAnalyzeRecording.enValue.PropagationUnit:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).PropagationUnit = ((PropertyAnalyzeRecording)sender).PropagationUnit;
                        break;
                    case PropertyAnalyzeRecording.enValue.RawDataCutOuts:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).RawDataCutOuts.Clear();
                        foreach (var cutOut in ((PropertyAnalyzeRecording)sender).RawDataCutOuts)
                        {
                            // Each cut-out is deep-copied, so editing one MEA's cut-out never
                            // changes the global one or another MEA's copy.
                            var cutOutCopy = new PropertyAnalyzeRecording.CutOut();
                            cutOutCopy.DeepCopy(cutOut);
                            this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).RawDataCutOuts.Add(cutOutCopy);
                        }
                        break;
                    case PropertyAnalyzeRecording.enValue.RawDataCutOutsType:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).RawDataCutOutsType = ((PropertyAnalyzeRecording)sender).RawDataCutOutsType;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorDetectionMode:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorDetectionMode = ((PropertyAnalyzeRecording)sender).TDetectorDetectionMode;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorDiffNeighbours:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorDiffNeighbours = ((PropertyAnalyzeRecording)sender).TDetectorDiffNeighbours;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorMinPeakDuration:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorMinPeakDuration = ((PropertyAnalyzeRecording)sender).TDetectorMinPeakDuration;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorNoiseTime:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorNoiseTime = ((PropertyAnalyzeRecording)sender).TDetectorNoiseTime;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorPeakFactor:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorPeakFactor = ((PropertyAnalyzeRecording)sender).TDetectorPeakFactor;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorSearchStart:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorSearchStart = ((PropertyAnalyzeRecording)sender).TDetectorSearchStart;
                        break;
                    case PropertyAnalyzeRecording.enValue.TDetectorSearchStop:
                        this.MEAs[id].Analyze.GetRecording(Define.MonitoringRecordingID).TDetectorSearchStop = ((PropertyAnalyzeRecording)sender).TDetectorSearchStop;
                        break;
                }
            }
        }
        /// <summary>
        /// Same pattern for the lab book. string.Copy gives each MEA its own string instance, and
        /// throws ArgumentNullException if the global field is null. The OperatorName enum value
        /// maps to the Operator property.
        /// </summary>
        private void OnGlobalLabbookEvtPropertyChanged(object sender)
        {
            foreach (var id in this.MEAs.MEAIDs)
            {
                switch (((PropertyLabBook)sender).LastChangedValue)
                {
                    case PropertyLabBook.enValue.All:
                        this.MEAs[id].LabBook.DeepCopy(((PropertyLabBook)sender), false);
                        break;
                    case PropertyLabBook.enValue.Age:
                        this.MEAs[id].LabBook.Age = string.Copy(((PropertyLabBook)sender).Age);
                        break;
                    case PropertyLabBook.enValue.Comment:
                        this.MEAs[id].LabBook.Comment = string.Copy(((PropertyLabBook)sender).Comment);
                        break;
                    case PropertyLabBook.enValue.Company:
                        this.MEAs[id].LabBook.Company = string.Copy(((PropertyLabBook)sender).Company);
                        break;
                    case PropertyLabBook.enValue.Compound:
                        this.MEAs[id].LabBook.Compound = string.Copy(((PropertyLabBook)sender).Compound);
                        break;
                    case PropertyLabBook.enValue.Date:
                        this.MEAs[id].LabBook.Date = string.Copy(((PropertyLabBook)sender).Date);
                        break;
                    case PropertyLabBook.enValue.Department:
                        this.MEAs[id].LabBook.Department = string.Copy(((PropertyLabBook)sender).Department);
                        break;
                    case PropertyLabBook.enValue.Director:
                        this.MEAs[id].LabBook.Director = string.Copy(((PropertyLabBook)sender).Director);
                        break;
                    case PropertyLabBook.enValue.FileName:
                        this.MEAs[id].LabBook.FileName = string.Copy(((PropertyLabBook)sender).FileName);
                        break;
                    case PropertyLabBook.enValue.OperatorName:
                        this.MEAs[id].LabBook.Operator = string.Copy(((PropertyLabBook)sender).Operator);
                        break;
                    case PropertyLabBook.enValue.Scientist:
                        this.MEAs[id].LabBook.Scientist = string.Copy(((PropertyLabBook)sender).Scientist);
                        break;
                    case PropertyLabBook.enValue.Species:
                        this.MEAs[id].LabBook.Species = string.Copy(((PropertyLabBook)sender).Species);
                        break;
                    case PropertyLabBook.enValue.StudyID:
                        this.MEAs[id].LabBook.StudyID = string.Copy(((PropertyLabBook)sender).StudyID);
                        break;
                }
            }
        }

        /// <summary>
        /// Loads one MEA's full settings from a single-MEA file and forces it onto the simulator.
        /// Existing MEAs are removed before the root name is checked, so a wrong file leaves MEAs
        /// empty when the exception is thrown.
        /// </summary>
        public bool ReadSettingsSimulatorMode(string fileName)
        {
            XmlReaderSettings xmlConfig = new XmlReaderSettings();

            using (XmlReader reader = XmlReader.Create(fileName, xmlConfig))
            {
                this.MEAs.RemoveMEAs();
                // The new entry takes its references from this Settings object before any section
                // is read into it.
                var setMea = new SettingsMEA();
                setMea.SetReferencesFromGenericSettings(this);
                reader.Read(); //Xml Version
                // The return value is ignored. The call is kept for its side effect of moving the
                // reader to the root element so that reader.Name can be checked.
                reader.IsStartElement();
                if ("Cardio2D-Settings" != reader.Name)
                    throw new System.FieldAccessException("Cannot read info from settings file.");

                // A root without attributes counts as version 1. A root that has attributes but no
                // Version attribute makes GetAttribute return null, and int.Parse then throws.
                int version = 1;
                if (reader.HasAttributes)
                    version = int.Parse(reader.GetAttribute("Version"));

                // Each Read consumes its own section, so these calls must follow the section order
                // in the file exactly.
                setMea.LabBook.Read(reader);
                setMea.Environment.Read(reader);
                setMea.Experiment.Read(reader);
                setMea.StimulateExtStg.Read(reader);

                // Only files of version 3 or later contain the Stimulate2100 and StimulationTool
                // sections. For example, a version 2 file goes straight from StimulateExtStg to
                // DataSource.
                if (version > 2)
                {
                    setMea.Stimulate2100.Read(reader);
                    setMea.StimulationTool.Read(reader);
                }

                setMea.DataSource.Read(reader);
                // Applied after DataSource.Read, so whatever bus the file stored is overridden
                // with the simulator.
                setMea.DataSource.DeviceBus = enDeviceBus.Simulator;

                setMea.MEA.Read(reader);
                setMea.Analyze.Read(reader);
                setMea.MapFieldPotential.Read(reader);
                setMea.MapPropagation.Read(reader);
                setMea.MovieFieldPotential.Read(reader);
                setMea.MoviePropagation.Read(reader);

                // The entry is stored under the MEAID read from the file, which only happens after
                // every section has been read.
                this.MEAs[setMea.MEA.MEAID] = setMea;

                this.EvtReset?.Invoke(this);
            }
            // Always returns true when it returns at all. Any failure surfaces as an exception
            // from the reader or the section reads.
            return true;
        }
        /// <summary>
        /// Which sections are read depends on the version. Version 1 has DataSource and Experiment,
        /// then the MEAs. Version 2 adds GlobalLabBook, StimulateExtStg and GlobalAnalyze. Version
        /// 3 adds SummaryPage. Version 4 also puts Stimulate2100 and StimulationTool between
        /// StimulateExtStg and GlobalAnalyze.
        /// </summary>
        public bool ReadTemplate(string fileName)
        {
            XmlReaderSettings xmlConfig = new XmlReaderSettings();
            using (XmlReader reader = XmlReader.Create(fileName, xmlConfig))
            {
                reader.Read(); //Xml Version
                // Both conditions must hold. Otherwise the else branch throws FieldAccessException
                // and EvtReset is not raised.
                if (reader.IsStartElement() && name == reader.Name)
                {
                    int templateVersion = 1;
                    if (reader.HasAttributes)
                        templateVersion = int.Parse(reader.GetAttribute("Version"));

                    this.DataSource.Read(reader);
                    this.Experiment.Read(reader);

                    if (templateVersion > 1)
                    {
                        this.GlobalLabBook.Read(reader);
                        this.StimulateExtStg.Read(reader);
                        // Nested inside the version > 1 block because these sections sit between
                        // StimulateExtStg and GlobalAnalyze in newer files.
                        if (templateVersion > 3)
                        {
                            this.Stimulate2100.Read(reader);
                            this.StimulationTool.Read(reader);
                        }
                        this.GlobalAnalyze.ReadFromTemplate(reader);
                    }
                    if (templateVersion > 2)
                    {
                        this.SummaryPage.Read(reader);
                    }
                    
                    // MEAs are read last and receive this instance, matching WriteTemplate, which
                    // writes them after every global section.
                    this.MEAs.ReadFromTemplate(reader, this);

                    // Version 1 templates have no global lab book, stimulation or analyze
                    // sections, so those globals are seeded from the first MEA in MEAIDs. A
                    // version 1 file with no MEAs makes the MEAIDs[0] lookup fail.
                    if (templateVersion <= 1)
                    {
                        this.GlobalLabBook.DeepCopy(this.MEAs[this.MEAs.MEAIDs[0]].LabBook, false);
                        this.StimulateExtStg.DeepCopy(this.MEAs[this.MEAs.MEAIDs[0]].StimulateExtStg, false);
                        this.GlobalAnalyze.DeepCopy(this.MEAs[this.MEAs.MEAIDs[0]].Analyze, false);
                    }
                    
                    this.EvtReset?.Invoke(this);
                }
                else
                    throw new System.FieldAccessException("Wrong settings file.");
            }
            return true;
        }
        /// <summary>
        /// An empty file name returns false without touching the disk, and a null name throws at
        /// .Length. The write order matches what ReadTemplate expects for writeVersion 4, so any
        /// new section must be added at the matching spot on both sides.
        /// </summary>
        public bool WriteTemplate(string fileName)
        {
            if (fileName.Length == 0)
                return false;

            XmlWriterSettings xmlConfig = new XmlWriterSettings();
            xmlConfig.Indent = true;
            xmlConfig.IndentChars = "    ";
            using (XmlWriter writer = XmlWriter.Create(fileName, xmlConfig))
            {
                writer.WriteStartElement(name);
                // Always stamps the current writeVersion, whatever version was last read. Saving a
                // loaded older template therefore upgrades it to the newest layout.
                writer.WriteAttributeString("Version", writeVersion.ToString());

                this.DataSource.Write(writer);
                this.Experiment.Write(writer, false);
                this.GlobalLabBook.Write(writer);
                this.StimulateExtStg.Write(writer);
                this.Stimulate2100.Write(writer);
                this.StimulationTool.Write(writer);
                this.GlobalAnalyze.WriteToTemplate(writer);

                this.SummaryPage.Write(writer);

                // Per-MEA data comes after every global section, which is where ReadTemplate calls
                // MEAs.ReadFromTemplate.
                this.MEAs.WriteToTemplate(writer);

                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }
            return true;
        }

        /// <summary>
        /// Writes a single MEA's settings by delegating to that entry's own Write. An empty file
        /// name returns false.
        /// </summary>
        public bool WriteMEASettings(string fileName, int meaID)
        {
            if (fileName.Length == 0)
                return false;

            this.MEAs[meaID].Write(fileName);
            return true;
        }

        /// <summary>
        /// Signature used by EvtReset. The sender passed is the Settings instance that finished
        /// loading.
        /// </summary>
        public delegate void ResetEventHandler(object sender);
    }
}
