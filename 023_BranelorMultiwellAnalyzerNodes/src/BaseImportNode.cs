/*
 * Abstract base for import nodes that load experiment files into a shared ResultsCompound and
 * AnalyzerSettingsCollection and report progress through three events. Subclasses implement the
 * two ImportFilesAsync overloads and call the protected Signal methods as each file is handled or
 * the batch ends. Cancel and Dispose share one CancellationTokenSource made in the constructor.
 * GetDataSourceInfoFromRawDataFile picks a reader by the experiment's configured raw data source
 * and writes the file's conversion factor, signal exponent, tick and channel entities into that
 * experiment's settings. The Multiwell path also drops wells missing from the file, and the
 * Cardio2D path sets per-dose time ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.Multiwell.AnalyzerNodes.ImportDialog;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.AnalyzerNodes
{
    public abstract class BaseImportNode : IDisposable
    {
        public abstract Task ImportFilesAsync(IEnumerable<string> fileNames);
        public abstract Task ImportFilesAsync(HashSet<ExperimentInfo> experiments);
        #region classes and delegates

        public class InvalidFileException : Exception
        {
            public InvalidFileException(string fileName, string reason) : base(reason)
            {
                FileName = fileName;
            }
            public string FileName { get; }
        }

        public class FileImportEventArgs : EventArgs
        {
            public FileImportEventArgs(string fileName, ExperimentIdentifier compID, List<WellIdentifier> wellIDs)
            {
                FileName = fileName;
                ExperimentID = compID;
                WellIDs = wellIDs;
            }

            public string FileName { get; }
            public ExperimentIdentifier ExperimentID { get; }
            public List<WellIdentifier> WellIDs { get; }
        }

        /// <summary>
        /// Records how an experiment's analysis trigger source changes during import.
        /// NeedsReanalysis is true whenever target differs from original, and the two other flags
        /// split that case by target, so at most one is true: original Disabled and target anything
        /// else gives triggered, while any other original with target Disabled gives continuous.
        /// MissingAnalysis starts empty for callers to fill.
        /// </summary>
        public class ImportAnalysisInfos
        {
            public HashSet<Results.Results.enResultsInput> MissingAnalysis { get; }
            public enAnalysisTriggerSource OriginalTriggerSource { get; }
            public enAnalysisTriggerSource TargetTriggerSource { get; set; }

            public bool NeedsTriggeredReanalysis => (TargetTriggerSource != enAnalysisTriggerSource.Disabled) && NeedsReanalysis;
            public bool NeedsContinuousReanalysis => (TargetTriggerSource == enAnalysisTriggerSource.Disabled) && NeedsReanalysis;

            public bool NeedsReanalysis => !(OriginalTriggerSource == TargetTriggerSource);

            public ImportAnalysisInfos(enAnalysisTriggerSource originalTriggerSource, enAnalysisTriggerSource targetTriggerSource)
            {
                MissingAnalysis = new HashSet<Results.Results.enResultsInput>();
                OriginalTriggerSource = originalTriggerSource;
                TargetTriggerSource = targetTriggerSource;
            }
        }

        public class FileImportFinishedEventArgs : EventArgs
        {
            public Dictionary<ExperimentIdentifier, ImportAnalysisInfos> AnalysisInfos { get; }
            public List<ValueTuple<ExperimentInfo, string>> FailedImports { get; }

            public FileImportFinishedEventArgs(Dictionary<ExperimentIdentifier, ImportAnalysisInfos> analysisInfos, List<ValueTuple<ExperimentInfo, string>> failed)
            {
                AnalysisInfos = analysisInfos;
                FailedImports = failed;
            }
        }

        public class BadFileFormatEventArgs : EventArgs
        {
            public string FileName { get; }

            public BadFileFormatEventArgs(string fileName)
            {
                FileName = fileName;
            }
        }
        #endregion classes and delegates

        public event EventHandler<FileImportEventArgs> EvtFileImported;
        public event EventHandler<FileImportFinishedEventArgs> EvtFileImportFinished;
        public event EventHandler<BadFileFormatEventArgs> EvtBadFileFormat;

        protected ResultsCompound results;
        protected MultiwellSettings.enApplication application;
        protected AnalyzerSettingsCollection settings;
        /// <summary>
        /// Created in the constructor, signalled by Cancel and released by Dispose; calling Cancel
        /// after Dispose throws ObjectDisposedException from CancellationTokenSource.
        /// </summary>
        protected CancellationTokenSource cts;
        private bool disposed;

        protected BaseImportNode(ResultsCompound results, AnalyzerSettingsCollection settings)
        {
            this.results = results;
            this.settings = settings;
            cts = new CancellationTokenSource();
        }

        public void Cancel()
        {
            cts.Cancel();
        }

        /// <summary>
        /// Called each time results exist for a well
        /// </summary>
        protected void SignalFileImported(string resultsFileName, ExperimentIdentifier compoundID, List<WellIdentifier> wells)
        {
            // n-th file imported
            EvtFileImported?.Invoke(this, new FileImportEventArgs(resultsFileName, compoundID, wells));
        }

        /// <summary>
        /// Called each time results do NOT exist for a well
        /// </summary>
        protected void SignalFileImported(string resultsFileName, ExperimentIdentifier compoundID)
        {
            // n-th file imported
            var handler = EvtFileImported;
            // Copying the handler into a local keeps a concurrent unsubscribe from nulling it
            // between check and call, and the well query below runs only when someone listens.
            if (handler != null)
            {
                // Gathers the well IDs of every dose whose experiment GUID matches, so a well
                // present in several doses is listed once.
                var affectedWells = results.Doses.Values.SelectMany(x => x.Wells.Keys).Where(x => x.ExperimentGuid == compoundID.ExperimentGuid).Distinct().ToList();    
                handler(this, new FileImportEventArgs(resultsFileName, compoundID, affectedWells));
            }
        }

        protected void SignalBadFileFormat(string fileName)
        {
            EvtBadFileFormat?.Invoke(this, new BadFileFormatEventArgs(fileName));
        }

        protected void SignalFileImportFinished(Dictionary<ExperimentIdentifier, ImportAnalysisInfos> analysisInfos, List<ValueTuple<ExperimentInfo, string>> failedImports)
        {
            EvtFileImportFinished?.Invoke(this, new FileImportFinishedEventArgs(analysisInfos, failedImports));
        }

        protected void GetDataSourceInfoFromRawDataFile(string fileName, ExperimentIdentifier compID, bool readDilutionSeries = true)
        {
            // Data sources other than Multiwell and Cardio2D leave the settings unchanged;
            // readDilutionSeries reaches only the Multiwell path.
            if (settings[compID].RawDataSource == AnalyzerSettings.enDataSource.Multiwell)
                GetDataSourceInfoFromMultiwellRawDataFile(fileName, compID, readDilutionSeries);
            else if (settings[compID].RawDataSource == AnalyzerSettings.enDataSource.Cardio2D)
                GetDataSourceInfoFromCardio2DRawDataFile(fileName, compID);
        }

        private void GetDataSourceInfoFromMultiwellRawDataFile(string fileName, ExperimentIdentifier compID, bool readDilutionSeries = true)
        {
            var reader = new AnalogFileReader();
            reader.FileOpen(fileName);

            // Without electrode data the file is closed and no settings are touched.
            if (!reader.HasElectrodeData())
            {
                reader.FileClose();
                return;
            }
            settings[compID].DataSourceSettings.SetConversionFactor(reader.GetConversionFactor());
            settings[compID].DataSourceSettings.SignalExponent = reader.GetSignalExponent();
            settings[compID].DataSourceSettings.SetTick(reader.GetTick());

            // First throws if the file has no analog stream.
            var groupStream = reader.GetAnalogStreams().Values.First(); // reading all electrode data: there's only one group anyway

            // get file info
            var groupIDsInFile = groupStream.Entities.GetGroupIDs();
            // Tip: do not use linq Except() because it has no defined ordering in its result
            var wellsToRemove = new List<WellIdentifier>();
            // Wells are gathered first and removed in a second loop, because removing from
            // settings[compID].Wells while enumerating it would break the enumeration.
            foreach (var well in settings[compID].Wells)
            {
                if (!groupIDsInFile.Contains(well.ID))
                    wellsToRemove.Add(well);
            }
            // Each missing well is removed from the results, the experiment's well list and the
            // first compound's WellIDs, keeping the three in step; with wells A1, A2, B1
            // configured and groups A1, B1 in the file, only A2 goes.
            foreach (var well in wellsToRemove)
            {
                results.RemoveWell(well);
                settings[compID].Wells.Remove(well);
                settings[compID].ExperimentSettings.Compounds[0].WellIDs.Remove(well.ID);
            }

            

            // fill some more infos into the channels and extract headstage and amplifier information
            settings[compID].DataSourceSettings.OutputStreamElectrodeData.Entities.Clear();
            // The list was just cleared, so Contains is true only when the stream repeats a
            // channel ID; the later entry is then copied over the earlier one.
            foreach (var ch in groupStream.Entities.GetItems())
            {
                if (!settings[compID].DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(ch.Value.ID))
                    settings[compID].DataSourceSettings.OutputStreamElectrodeData.Entities.Add(ch.Value);
                else
                    settings[compID].DataSourceSettings.OutputStreamElectrodeData.Entities.GetItem(ch.Value.ID).Copy(ch.Value);
            }

            // InfoSegment
            var segInfo = DilutionSeriesReaderFactory.MakeDilutionSeriesReader(reader, settings[compID].ExperimentSettings);
            // Runs before FileClose because the dilution-series reader was built on the open
            // reader.
            segInfo.ReadRecordingSeries(readDilutionSeries);
            reader.FileClose();
        }

        private void GetDataSourceInfoFromCardio2DRawDataFile(string fileName, ExperimentIdentifier compID)
        {
            // The Cardio 2D files only have a single recording - therefore we can use the DilutionSeriesReader here as if it
            // were a simple analog file reader.
            var dilutionSeries = settings[compID].ExperimentSettings.Compounds[0].DilutionSeries;
            // Only the first well and the first compound are used; an experiment with no wells
            // throws here.
            var well = settings[compID].Wells[0].ID;

            // The reader is bound to that well's plate entry and to the recording of the first
            // dose.
            var reader = new AnalogFileReaderCardio2D(settings[compID].Plate.Wells[well], dilutionSeries) { RecordingID = dilutionSeries.DoseAtIndex(0).RecordingID };
            reader.FileOpen(fileName);

            settings[compID].DataSourceSettings.SetConversionFactor(reader.GetConversionFactor());
            settings[compID].DataSourceSettings.SignalExponent = reader.GetSignalExponent();
            settings[compID].DataSourceSettings.SetTick(reader.GetTick());

            var groupStream = reader.GetAnalogStreams().Values.First();             // reading all electrode data: there's only one group anyway

            // fill some more infos into the channels and extract headstage and amplifier information
            settings[compID].DataSourceSettings.OutputStreamElectrodeData.Entities.Clear();
            foreach (var ch in groupStream.Entities.GetItems())
            {
                if (!settings[compID].DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(ch.Value.ID))
                {
                    // All channels are assigned to the single well, since the file holds no group
                    // layout of its own.
                    ch.Value.GroupID = well;
                    settings[compID].DataSourceSettings.OutputStreamElectrodeData.Entities.Add(ch.Value);
                }
                else
                {
                    var infoChannel = settings[compID].DataSourceSettings.OutputStreamElectrodeData.Entities.GetItem(ch.Value.ID);
                    ch.Value.GroupID = well;
                    infoChannel.Copy(ch.Value);
                }
            }

            // add dose start and duration
            foreach (var dose in dilutionSeries)
            {
                // Each dose's window comes from its recording header: a timestamp of 10 and
                // duration of 5 gives the range 10 to 15.
                var doseStart = reader.RecordingHeader[dose.RecordingID].TimeStamp;
                var doseDuration = reader.RecordingHeader[dose.RecordingID].Duration;
                foreach (var doseWell in results.Doses[dose.Label].Wells)
                {
                    // Doses are shared across experiments, so wells of other experiments are
                    // skipped.
                    if (doseWell.Key.ExperimentGuid != compID.ExperimentGuid)
                        continue;
                    // The same range is stored on the well's dose result and on the compound's
                    // per-well dilution series, which is written back through
                    // SetDilutionSeriesForWell.
                    doseWell.Value.DoseTimeRange = new TimeRange(doseStart, doseStart + doseDuration);
                    var wellSeries = settings[compID].ExperimentSettings.Compounds[0].WellSeries(doseWell.Value.ID.ID);
                    wellSeries[dose.Label].SetTimeRange(new TimeRange(doseStart, doseStart + doseDuration));
                    settings[compID].ExperimentSettings.Compounds[0].SetDilutionSeriesForWell(doseWell.Value.ID.ID, wellSeries);
                }
            }


            // Closed only after the dose loop, which reads the reader's RecordingHeader.
            reader.FileClose();

            // initialize the time segment filter if it isn't initialized yet
            var filt = settings[compID].RawDataSettings.TimeSegmentFilterSettings.AlgorithmSettings;
            // Every well's time segment filter gets the compound's dilution series and is
            // initialized with the doses cast to TimeRange.
            foreach (var wellID in settings[compID].Wells)
            {
                filt[wellID].DilutionSeries = settings[compID].ExperimentSettings.Compounds[0].DilutionSeries;
                filt[wellID].InitializeIfEmpty(settings[compID].ExperimentSettings.Compounds[0].DilutionSeries.Select(x => (TimeRange)x).ToList());
            }
        }

        #region disposable support
        /// <summary>
        /// The disposed flag makes repeat calls do nothing; the token source is released only on
        /// the explicit Dispose path, not during finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    cts?.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion disposable support
    }
}
