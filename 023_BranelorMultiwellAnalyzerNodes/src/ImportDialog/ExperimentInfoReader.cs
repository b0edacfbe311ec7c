using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Branelor.Multiwell.AnalyzerNodes.Cardio;
using Branelor.Multiwell.AnalyzerNodes.Neuro;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.AnalyzerNodes.ImportDialog
{
    /// <summary>
    /// Hilfklasse zum Sammeln von Informationen aus den Experiment Dateien.
    /// </summary>
    class ExperimentInfoReader : IDisposable
    {
        #region event args
        /// <summary>
        /// EventArgs die beim Hinzufügen einer zu importierenden Dateien ausgelöst werden.
        /// </summary>
        public class AddFileEventArgs : EventArgs
        {
            #region properties
            /// <summary>
            /// Die Informationen über das zum importierende Experiment (zur Datei).
            /// </summary>
            public ExperimentFileInfo ExperimentInfo { get; private set; }

            /// <summary>
            /// Der Dateiname ohne Pfad.
            /// </summary>
            public string FileName { get; private set; }
            #endregion

            #region constructor
            /// <summary>
            /// Konstruktor.
            /// </summary>
            public AddFileEventArgs(ExperimentFileInfo experimentInfo, string fileName)
            {
                ExperimentInfo = experimentInfo;
                FileName = fileName;
            }
            #endregion
        }

        /// <summary>
        /// EventArgs die beim Hinzufügen einer verschachtelten zu importierenden Dateien ausgelöst werden.
        /// Verwendung bei Multi-Recording.
        /// </summary>
        public class AddNestedFileEventArgs : EventArgs
        {
            #region properties
            /// <summary>
            /// Informationen über das zum importierende Experiment (zur Datei).
            /// </summary>
            public ExperimentInfo ExperimentInfo { get; private set; }

            /// <summary>
            /// Der Dateiname ohne Pfad.
            /// </summary>
            public string FileName { get; private set; }
            #endregion

            #region constructor
            /// <summary>
            /// Konstruktor.
            /// </summary>
            public AddNestedFileEventArgs(ExperimentInfo experimentInfo, string fileName)
            {
                ExperimentInfo = experimentInfo;
                FileName = fileName;
            }
            #endregion
        }

        /// <summary>
        /// EventArgs die ausgelöst werden um das Updaten der GUI Daten einer zu importirenden Dateien anzustossen.
        /// </summary>
        public class UpdateFileEntryEventArgs : EventArgs
        {
            #region properties
            /// <summary>
            /// Der Dateiname der Dateien die aktualisiert werden soll.
            /// </summary>
            public string FileName { get; private set; }
            #endregion

            #region constructor
            /// <summary>
            /// Konstruktor.
            /// </summary>
            public UpdateFileEntryEventArgs(string fileName)
            {
                FileName = fileName;
            }
            #endregion
        }
        #endregion

        #region private members
        private BaseImportNode importNode = null;
        #endregion

        #region properties
        /// <summary>
        /// Die zu importierenden Dateien mit Zusatzinformationen.
        /// Hier werden die hinzugefügen Informationen gesammelt.
        /// </summary>
        private Dictionary<string, ExperimentFileInfo> Experiments { get; }
        
        /// <summary>
        /// Mapping der MultiRecording Experimente mit dem zugehörigen Datei Verweis.
        /// </summary>
        private Dictionary<ExperimentIdentifier, string> MultiRecordingFiles { get; }
        
        /// <summary>
        /// Die Anwendung (Cardio/Neuro).
        /// </summary>
        private MultiwellSettings.enApplication Application { get; }
        #endregion

        #region public events
        /// <summary>
        /// Event um anzuzeigen das eine Datei hinzugefügt wurde.
        /// </summary>
        public event EventHandler<AddFileEventArgs> EvtAddFile;

        /// <summary>
        /// Event um anzuzeigen das eine verschachtelte Datei hinzugefügt wurde.
        /// Verwendung bei Multi-Recording.
        /// </summary>
        public event EventHandler<AddNestedFileEventArgs> EvtAddNestedFile;

        /// <summary>
        /// Event um die Daten einer Datei zu aktualisieren.
        /// </summary>
        public event EventHandler<UpdateFileEntryEventArgs> EvtUpdateFileEntry;
        #endregion

        #region constructor
        /// <summary>
        /// Konstruktor.
        /// <param name="application">Die Anwendung.</param>
        /// <param name="experiments">Die Experimente / Zu importierenden Dateien.</param>
        /// <param name="multiRecordingFiles">Mapping der Multi-Recording Experimente mit den zugehörigen Dateien.</param>
        /// </summary>
        public ExperimentInfoReader(MultiwellSettings.enApplication application, Dictionary<string, ExperimentFileInfo> experiments, 
            Dictionary<ExperimentIdentifier, string> multiRecordingFiles)
        {
            Application = application;
            Experiments = experiments;
            MultiRecordingFiles = multiRecordingFiles;

            MakeImportNode();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Hinzufügen einer Liste von mwr-Dateinamen als Experimente.
        /// </summary>
        /// <param name="fileNames">mwr-Dateinamen</param>
        /// <param name="token">Token um den Prozess abzubrechen</param>
        public void AddMwrFiles(IEnumerable<string> fileNames, CancellationToken token)
        {
            foreach (var x in fileNames.Where(x => x.EndsWith(".mwr")))
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                if (MultiwellSettings.ReadApplicationFromFile(x) == Application)
                {
                    AddFileInfo(x, ExperimentInfo.enFileType.Mwr);
                }
            }
        }

        /// <summary>
        /// Hinzufügen der mwr-Dateien im angegebenen Verzeichnis (nur erste Ebene) als Experimente.
        /// </summary>
        /// <param name="directory">Verzeichnis</param>
        /// <param name="token">Token um den Prozess abzubrechen</param>
        public void AddMwrFilesInDirectory(string directory, CancellationToken token)
        {
            AddMwrFiles(Directory.GetFiles(directory, "*.mwr"), token);
        }

        /// <summary>
        /// Hinzufügen einer Liste von mwa-Dateinamen als Experimente.
        /// </summary>
        /// <param name="fileNames">mwa-Dateinamen</param>
        /// <param name="token">Token um den Prozess abzubrechen</param>
        public void AddMwaFiles(IEnumerable<string> fileNames, CancellationToken token)
        {
            foreach (var x in fileNames.Where(x => x.EndsWith(".mwa")))
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                if (AnalyzerSettingsCollection.ReadApplicationFromFile(x) == Application)
                {
                    AddFileInfo(x, ExperimentInfo.enFileType.Mwa);
                }
            }
        }
        
        /// <summary>
        /// Hinzufügen der mwa-Dateien im angegebenen Verzeichnis (nur erste Ebene) als Experimente.
        /// </summary>
        /// <param name="directory">Verzeichnis</param>
        /// <param name="token">Token um den Prozess abzubrechen</param>
        public void AddMwaFilesInDirectory(string directory, CancellationToken token)
        {
            AddMwaFiles(Directory.GetFiles(directory, "*.mwa"), token);
        }
        
        /// <summary>
        /// Auslösen des Event EvtAddFile.
        /// Hinzufügen von Informationen über das zum importierende Experiment (zur Datei).
        /// </summary>
        /// <param name="filename">Dateiname</param>
        /// <param name="type">Dateityp</param>
        private void AddFileInfo(string filename, ExperimentInfo.enFileType type)
        {
            ExperimentFileInfo experimentInfo = new ExperimentFileInfo();
            experimentInfo.ExperimentFile = filename;
            experimentInfo.FileType = type;
            
            var fileInfo = new FileInfo(filename);
            experimentInfo.DateTime = fileInfo.LastWriteTime;

            // Add throws on a file name that is already present, so the same file cannot be queued
            // twice.
            Experiments.Add(filename, experimentInfo);
            EvtAddFile?.Invoke(this, new AddFileEventArgs(experimentInfo, filename));
        }

        /// <summary>
        /// Starten der Hintergrundprozesse zum Auslesen der Experimentinformationen.
        /// </summary>
        public async Task<ExperimentFileInfo> GetInfoFromFile(string fileName, ExperimentInfo.enFileType type)
        {
            try
            {
                switch (type)
                {
                    case ExperimentInfo.enFileType.Mwr:
                        // Any exception during reading, including an unknown file type, ends up as
                        // an error entry for the file rather than failing the caller.
                        return await ImportMwrFile(fileName);

                    case ExperimentInfo.enFileType.Mwa:
                        return await ImportMwaFile(fileName);

                    default:
                        throw new ArgumentOutOfRangeException("type", type, null);
                }
            }
            catch (Exception)
            {
                return ExperimentFileInfo.FromError(fileName);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Erstellung des ImportNode je nach Amwendung (Cardio / Neuro).
        /// </summary>
        private void MakeImportNode()
        {
            var segmentReader = new SegmentFileReader();
            // The import node is only used to read stimulation timestamps, so the results object
            // and settings collection are throwaway instances.
            var results = new ResultsCompound(0, -12);
            var analyzerSettingsCollection = new AnalyzerSettingsCollection();
            
            AverageReader averageReader;

            if (Application == MultiwellSettings.enApplication.Cardio)
            {
                averageReader = new AverageReader(segmentReader);
                importNode = new CardioImportNode(results, analyzerSettingsCollection, averageReader, null);
            }
            else
            {
                var cutoutReader = new CutoutReader(segmentReader);
                importNode = new NeuroImportNode(results, analyzerSettingsCollection, cutoutReader);
            }
        }

        /// <summary>
        /// Einlesen der Informationen aus einer mwr-Datei.
        /// </summary>
        /// <returns>Informationen über das zum importierende Experiment (zur Datei)</returns>
        private async Task<ExperimentFileInfo> ImportMwrFile(string file)
        {
            var plateLayout = await Task.Run(() => MultiwellSettings.ReadPlateLayoutFromFile(file));
            var set = await Task.Run(() => BaseMultiwellImportNode.ImportSettingsFromResultsFile(file, Application));
            
            var experimentInfo = await ReadExperimentInfoFromMwrFile(file, plateLayout, set);
            // The experiment ID from the mwr header (or default when no header exists) is copied
            // back into the settings used for stimulation reading.
            set.ExperimentID = experimentInfo.Experiment;
            
            if (!experimentInfo.IsMultiRecording)
            {
                // einzelnes Experiment -> kann direkt importiert werden
                return ExperimentFileInfo.FromExperiment(experimentInfo, ExperimentInfo.enFileType.Mwr);
            }

            // Multi-Recording Experiment -> braucht besondere Behandlung
            ExperimentFileInfo result;
            // A later file of the same multi-recording is merged into the entry created by the
            // first file; both dictionaries must already know it, otherwise this file starts a new
            // entry below.
            if (MultiRecordingFiles.ContainsKey(experimentInfo.Experiment) && Experiments.ContainsKey(MultiRecordingFiles[experimentInfo.Experiment]))
            {
                // zusätzliches File für bereits vorhandenes Multi-Recording zum bestehenden Eintrag in den Experimenten hinzufügen
                var dose = Experiments[MultiRecordingFiles[experimentInfo.Experiment]];
                dose.Add(experimentInfo);

                // Merge dose series: the stored series is the base, and doses of this file are
                // inserted in the order of its original dose sequence. Example: stored "1, 3",
                // this file's sequence 1,2,3 with series "2" gives "1, 2, 3".
                var doses = dose[0].DilutionSeries.Split(',').Select(x => x.Trim()).ToList();
                var shiftDoses = new HashSet<string>(experimentInfo.DilutionSeries.Split(',').Select(x => x.Trim()));
                var doseIndex = 0;
                foreach (var d in experimentInfo.OriginalDoseSequence)
                {
                    // A dose already present only advances the insert position, so new doses land
                    // right after the last known dose that precedes them.
                    if (doses.Contains(d))
                    {
                        doseIndex++;
                    }
                    else if (shiftDoses.Contains(d))
                    {
                        // insert new dose in dose series
                        doses.Insert(doseIndex, d);
                        doseIndex++;
                    }
                }
                // Sizes of all files of the multi-recording are summed on the first entry, so the
                // dialog shows the total for the whole recording.
                dose[0].DilutionSeries = string.Join(", ", doses);
                dose[0].FileSize += experimentInfo.FileSize;
                dose[0].RawDataFileSize += experimentInfo.RawDataFileSize;
                dose[0].CutoutFileSize += experimentInfo.CutoutFileSize;
                
                SignalAddNestedFile(experimentInfo, MultiRecordingFiles[experimentInfo.Experiment]);
                SignaleUpdateFileEntry(MultiRecordingFiles[experimentInfo.Experiment]);
                // Null tells the caller that no new top-level entry exists; the change was
                // reported through the update event instead.
                result = null;
            }
            else
            {
                var expInfo = ExperimentFileInfo.FromExperiment(experimentInfo, ExperimentInfo.enFileType.Mwr);
                // Add throws if the experiment is already mapped but its file entry is missing
                // from Experiments; GetInfoFromFile then turns that into an error entry.
                MultiRecordingFiles.Add(experimentInfo.Experiment, file);
                // Overwrites any placeholder entry for this file, since AddFileInfo may already
                // have stored one under the same name.
                Experiments[MultiRecordingFiles[experimentInfo.Experiment]] = expInfo;

                SignalAddNestedFile(experimentInfo, file);
                result = expInfo;
            }

            return result;
        }

        /// <summary>
        /// Einlesen der Experimentinformationen einer mwr-Datei.
        /// </summary>
        /// <param name="file">Dateiname</param>
        /// <param name="plateLayout">Der Plattenlayout</param>
        /// <param name="set">Die experimenteinstellungen</param>
        /// <returns>Informationen über das Experiment</returns>
        private async Task<ExperimentInfo> ReadExperimentInfoFromMwrFile(string file, InfoPlate.enPlateLayout plateLayout, AnalyzerSettings set)
        {
            var info = new ExperimentInfo();
            info.FileType = ExperimentInfo.enFileType.Mwr;
            info.ResultFile = file;

            info.CutoutFile = Path.ChangeExtension(file, ".mwc");
            if (File.Exists(info.CutoutFile))
            {
                info.CutoutFileSize = new FileInfo(info.CutoutFile).Length;
            }

            info.RawDataFile = Path.ChangeExtension(file, ".mwd");
            if (File.Exists(info.RawDataFile))
            {
                info.RawDataFileSize = new FileInfo(info.RawDataFile).Length;
            }

            var fileInfo = new FileInfo(file);
            info.FileSize = fileInfo.Length;
            info.DateTime = fileInfo.LastWriteTime;

            var plate = new InfoPlate();
            plate.Initialize(plateLayout);
            info.Plate = plate.GetLayoutString();

            set.Plate = plate;
            // Only the first compound is read; a settings object without compounds throws here and
            // the file becomes an error entry.
            info.Compound = set.ExperimentSettings.Compounds[0].CompoundID;
            info.DilutionSeries = set.ExperimentSettings.Compounds[0].DilutionSeries.ToString();
            info.OriginalDoseSequence.AddRange(set.ExperimentSettings.Compounds[0].DilutionSeries.GetLabels());

            info.LabBook = set.LabBook;

            // When the mwr header is missing, the file is read as XML for the well count and wells
            // keep an empty experiment GUID.
            var mwrFileInfo = MwrFileInfoIO.ReadFromMwrFile(file);
            if (mwrFileInfo != null)
            {
                info.Experiment = mwrFileInfo.Experiment;
                info.IsMultiRecording = mwrFileInfo.IsMultiRecording;
                if (info.IsMultiRecording)
                {
                    info.MultiRecordingDoses.AddRange(mwrFileInfo.Doses);
                    // For a multi-recording the series lists only the doses recorded in this file;
                    // ImportMwrFile later merges series across files.
                    info.DilutionSeries = string.Join(",", info.MultiRecordingDoses);
                }
                else
                {
                    info.DilutionSeries = string.Join(",", mwrFileInfo.Doses);
                }

                info.Wells = mwrFileInfo.Wells.Count;
                set.Wells.Clear();
                set.Wells.AddRange(mwrFileInfo.Wells.Select(x => new WellIdentifier(mwrFileInfo.Experiment.ExperimentGuid, x)));
            }
            else
            {
                info.IsMultiRecording = false;
                using (XmlReader reader = XmlReader.Create(file))
                {
                    // The XmlReader is used inside Task.Run but disposed only after the await, so
                    // it stays open while the count is read.
                    info.Wells = await Task.Run(() => ResultsDose.ReadWellCount(reader));
                }
                set.Wells.Clear();
                set.Wells.AddRange(set.ExperimentSettings.Compounds[0].WellIDs.Select(x => new WellIdentifier(Guid.Empty, x)));
            }

            info.Stimulation = await GetStimulationInfo(info.RawDataFile, set);

            return info;
        }

        /// <summary>
        /// Einlesen der Informationen aus einer mwa-Datei.
        /// </summary>
        /// <returns>Informationen über das zum importierende Experiment (zur Datei)</returns>
        private async Task<ExperimentFileInfo> ImportMwaFile(string file)
        {

            var analyzerSettingsCollection = await Task.Run(() =>
                    BaseMultiwellImportNode.ImportSettingsFromAnalyzerFile(file, Application));

            var expInfo = new ExperimentFileInfo();
            expInfo.ExperimentFile = file;
            expInfo.FileType = ExperimentInfo.enFileType.Mwa;

            var fileInfo = new FileInfo(file);
            expInfo.FileSize = fileInfo.Length;
            expInfo.DateTime = fileInfo.LastWriteTime;

            foreach (var exp in analyzerSettingsCollection.Keys)
            {
                if (analyzerSettingsCollection[exp].ExperimentDefinition.Recording == ExperimentDefinitionSettings.enRecording.SingleFile)
                {
                    var info = new ExperimentInfo();
                    info.FileType = ExperimentInfo.enFileType.Mwa;

                    info.ResultFile = analyzerSettingsCollection[exp].FileNameInfos.GetResultFileNames().First();
                    // Continuous recordings fall back to the mwa file's folder when the stored
                    // result path has no folder or no longer exists, so moved data sets can still
                    // be found.
                    if ((string.IsNullOrEmpty(Path.GetDirectoryName(info.ResultFile))) || (!File.Exists(info.ResultFile)))
                    {
                        info.ResultFile = Path.Combine(Path.GetDirectoryName(file), Path.GetFileName(info.ResultFile));
                    }

                    SetCutoutFile(info, analyzerSettingsCollection[exp].FileNameInfos.GetCutoutFileNames().First());
                    SetRawDataFile(info, analyzerSettingsCollection[exp].FileNameInfos.GetRawDataFileNames().First());

                    info.Experiment = exp;
                    info.Plate = analyzerSettingsCollection[exp].Plate.GetLayoutString();
                    info.Compound = analyzerSettingsCollection[exp].ExperimentSettings.Compounds[0].CompoundID;
                    info.DilutionSeries = analyzerSettingsCollection[exp].ExperimentSettings.Compounds[0].DilutionSeries.ToString();
                    info.LabBook = analyzerSettingsCollection[exp].LabBook;
                    info.Wells = analyzerSettingsCollection[exp].ExperimentSettings.Compounds[0].WellIDs.Count;
                    analyzerSettingsCollection[exp].Wells.Clear();
                    analyzerSettingsCollection[exp].Wells.AddRange(analyzerSettingsCollection[exp].ExperimentSettings.Compounds[0].WellIDs.Select(x => new WellIdentifier(exp.ExperimentGuid, x)));

                    info.Stimulation = await GetStimulationInfo(info.RawDataFile, analyzerSettingsCollection[exp]);

                    info.IsMultiRecording = false;
                    expInfo.Add(info);

                    SignalAddNestedFile(info, file);
                }
                else
                {
                    // Non-continuous recordings are split into one entry per raw data file, each
                    // with the doses recorded in that file.
                    var dict = analyzerSettingsCollection[exp].FileNameInfos.GetDosesByRawDataFileName();

                    foreach (var kvp in dict)
                    {
                        var info = new ExperimentInfo();
                        info.FileType = ExperimentInfo.enFileType.Mwa;

                        info.ResultFile = analyzerSettingsCollection[exp].FileNameInfos.GetResultFileNames().First();
                        // Unlike the continuous case, an existing absolute path is kept even if
                        // the file is missing there.
                        if (string.IsNullOrEmpty(Path.GetDirectoryName(info.ResultFile)))
                        {
                            info.ResultFile = Path.Combine(Path.GetDirectoryName(file), info.ResultFile);
                        }

                        SetCutoutFile(info, analyzerSettingsCollection[exp].FileNameInfos.GetCutoutFileNames().First());
                        SetRawDataFile(info, kvp.Key);

                        info.Experiment = exp;
                        info.Plate = analyzerSettingsCollection[exp].Plate.GetLayoutString();
                        info.Compound = analyzerSettingsCollection[exp].ExperimentSettings.Compounds[0].CompoundID;
                        info.DilutionSeries = analyzerSettingsCollection[exp].ExperimentSettings.Compounds[0].DilutionSeries.ToString();
                        info.LabBook = analyzerSettingsCollection[exp].LabBook;
                        info.Wells = analyzerSettingsCollection[exp].ExperimentSettings.Compounds[0].WellIDs.Count;

                        info.Stimulation = await GetStimulationInfo(info.RawDataFile, analyzerSettingsCollection[exp]);

                        info.IsMultiRecording = true;
                        info.MultiRecordingDoses.AddRange(kvp.Value);
                        expInfo.Add(info);

                        // The nested entry is keyed by the raw data file name, not by the mwa
                        // file.
                        SignalAddNestedFile(info, kvp.Key);
                    }

                    analyzerSettingsCollection[exp].Wells.Clear();
                    analyzerSettingsCollection[exp].Wells.AddRange(analyzerSettingsCollection[exp].ExperimentSettings.Compounds[0].WellIDs.Select(x => new WellIdentifier(exp.ExperimentGuid, x)));
                }
            }

            using (XmlReader reader = XmlReader.Create(file))
            {
                // The top-level well count comes from the mwa file itself, independent of the
                // per-experiment counts above.
                expInfo.Wells = await Task.Run(() => ResultsDose.ReadWellCount(reader));
            }

            // Marks that the mwa content has been read; mwr entries do not set this flag here.
            expInfo.HasBeenOpened = true;

            return expInfo;
        }

        /// <summary>
        /// Auslösen des Event EvtAddNestedFile
        /// </summary>
        /// <param name="info">Informationen über das zum importierende Experiment (zur Datei)</param>
        /// <param name="fileName">Dateiname ohne Pfad</param>
        private void SignalAddNestedFile(ExperimentInfo info, string fileName)
        {
            EvtAddNestedFile?.Invoke(this, new AddNestedFileEventArgs(info, fileName));
        }

        /// <summary>
        /// Auslösen des Event EvtUpdateFileEntry
        /// </summary>
        /// <param name="fileName">Dateiname ohne Pfad</param>
        private void SignaleUpdateFileEntry(string fileName)
        {
            EvtUpdateFileEntry?.Invoke(this, new UpdateFileEntryEventArgs(fileName));
        }

        /// <summary>
        /// Ermitteln der Stimulation Informationen.
        /// </summary>
        /// <param name="rawDataFileName">Die auszulesende Rohdaten Datei.</param>
        /// <param name="set">Die zu analyserenden Experiment Einstellungen.</param>
        /// <returns>Liste von Strings mit den ermittelten Triggern / Stimulationen.</returns>
        private async Task<string> GetStimulationInfo(string rawDataFileName, AnalyzerSettings set)
        {
            if (File.Exists(rawDataFileName))
            {
                // The timestamps are written into set.TriggerTimeStamps, which the checks below
                // read.
                await Task.Run(() => { ((BaseMultiwellImportNode)importNode).ReadStimulationTimestampsFromRawDataFile(rawDataFileName, set); });

                // "None" means the raw data was read but held no trigger events; "N/A" below means
                // the raw data file was not found.
                if (set.TriggerTimeStamps.Values.All(x => x.Count == 0))
                {
                    return "None";
                }

                var triggerNames = set.TriggerTimeStamps
                    .Where(x => x.Value.Count > 0)
                    .OrderBy(x => x.Key)
                    .Select(x => x.Key)
                    .ToList();

                // A single trigger is named even when it is analog stimulation, which yields an
                // empty name.
                if (triggerNames.Count == 1)
                {
                    return GetStimulationName(set, triggerNames[0]);
                }

                // With several triggers the analog stimulation is dropped from the list, so only
                // named triggers are joined, e.g. "Electrical & LED (470 nm)".
                return string.Join(" & ",
                    triggerNames.Where(x => x != enAnalysisTriggerSource.LedStimulation).Select(x =>
                        GetStimulationName(set, x)));
            }

            return "N/A";
        }

        /// <summary>
        /// Stimulation Name
        /// </summary>
        /// <param name="set">Die Experimenteinstellungen</param>
        /// <param name="trigger">Der Trigger / die Stimulation</param>
        /// <returns></returns>
        private string GetStimulationName(AnalyzerSettings set, enAnalysisTriggerSource trigger)
        {
            switch (trigger)
            {
                case enAnalysisTriggerSource.ElectricalStimulation:
                    return "Electrical";

                case enAnalysisTriggerSource.LedStimulation:
                    return "";

                case enAnalysisTriggerSource.Led0:
                    return GetLedName(set, 0);

                case enAnalysisTriggerSource.Led1:
                    return GetLedName(set, 1);

                case enAnalysisTriggerSource.Led2:
                    return GetLedName(set, 2);
                
                case enAnalysisTriggerSource.Disabled:
                    return "Disabled";

                default:
                    throw new ArgumentOutOfRangeException(nameof(trigger), trigger, null);
            }
        }

        /// <summary>
        /// LED Name
        /// </summary>
        /// <param name="set">Die Experimenteinstellungen</param>
        /// <param name="id">Die LED-ID.</param>
        /// <returns></returns>
        private string GetLedName(AnalyzerSettings set, int id)
        {
            // Missing LED stimulator settings or an unknown LED id yield an empty name instead of
            // an error.
            var led = set.ApplicationSettings.LedStimulatorSettings?.LedStimulator?.GetLedInfo(id);

            if (led == null)
            {
                return "";
            }

            return $"LED ({led.Wavelength} nm)";
        }

        /// <summary>
        /// Setzt den Cutout Dateinamen in den Informationen.
        /// Es wird geprüft ob mit dem Cutout Dateinamen eine Datei gefunden wird, wenn nicht erfolgt ein Prüfung auf eine Datei im Verzeichnis wo die Results Datei liegt.
        /// </summary>
        private void SetCutoutFile(ExperimentInfo info, string cutoutFileName)
        {
            if (File.Exists(cutoutFileName))
            {
                info.CutoutFile = cutoutFileName;
                info.CutoutFileSize = new FileInfo(info.CutoutFile).Length;
            }
            else
            {
                var tmpFile = Path.GetFileName(cutoutFileName);
                var tmpDir = Path.GetDirectoryName(info.ResultFile);

                // Fallback: look for the same file name next to the result file. ResultFile must
                // therefore be set before this call.
                if (tmpFile != null && tmpDir != null && File.Exists(Path.Combine(tmpDir, tmpFile)))
                {
                    info.CutoutFile = Path.Combine(tmpDir, tmpFile);
                }
                else
                {
                    info.CutoutFile = cutoutFileName;
                }

                // The size stays unset when the file is found in neither place.
                if (File.Exists(info.CutoutFile))
                {
                    info.CutoutFileSize = new FileInfo(info.CutoutFile).Length;
                }
            }
        }

        /// <summary>
        /// Setzt den RawData Dateinamen in den Informationen.
        /// Es wird geprüft ob mit dem RawData Dateinamen eine Datei gefunden wird, wenn nicht erfolgt ein Prüfung auf eine Datei im Verzeichnis wo die Results Datei liegt.
        /// </summary>
        private void SetRawDataFile(ExperimentInfo info, string rawDataFileName)
        {
            if (File.Exists(rawDataFileName))
            {
                info.RawDataFile = rawDataFileName;
                info.RawDataFileSize = new FileInfo(info.RawDataFile).Length;
            }
            else
            {
                var tmpFile = Path.GetFileName(rawDataFileName);
                var tmpDir = Path.GetDirectoryName(info.ResultFile);

                // Same fallback as for the cutout file: the folder of the result file is tried if
                // the stored path does not exist.
                if (tmpFile != null && tmpDir != null && File.Exists(Path.Combine(tmpDir, tmpFile)))
                {
                    info.RawDataFile = Path.Combine(tmpDir, tmpFile);
                }
                else
                {
                    info.RawDataFile = rawDataFileName;
                }

                if (File.Exists(info.RawDataFile))
                {
                    info.RawDataFileSize = new FileInfo(info.RawDataFile).Length;
                }
            }
        }

        /// <summary>
        /// Freigabe der Ressourcen
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The import node is created in the constructor and owned by this reader.
                importNode?.Dispose();
            }
        }

        /// <summary>
        /// Freigabe der Ressourcen
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
