using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.AnalysisTree;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.AnalyzerNodes
{
    /// <summary>
    /// Basic building block for all analysis builders.
    /// It is responsible for the following tasks:
    /// 1. Manage an analysis tree
    /// 2. Determine number of not finished analyses
    /// 3. Determine whether raw data is needed
    /// 4. Determine respective top node for that analysis
    /// 5. Create an analysis procedure based on wells and nodes
    /// </summary>
    public abstract class BaseAnalysisConfigurator
    {
        private readonly ResultsCompound results;
        protected readonly AnalyzerSettingsCollection settings;
        protected readonly BaseAnalysisSettingsHandler settingsHandler;

        private readonly ITreeStateHandler treeStateHandler;

        private enAnalysisInstrument instrument;
        private ExperimentWellSet userSelectedWells;

        public class AnalysisConfig
        {
            public AnalysisInstrumentNode RootNode { get; set; }
            public enAnalysisInstrument SourceInstrument { get; set; }
            public bool NeedsRawData { get; set; }
            public ExperimentWellSet Wells { get; set; }
            public BaseAnalysisRunner Runner { get; set; }
            public int ExpectedResultCount { get; set; }
        }

        public class MissingRawDataFileEventArgs : EventArgs
        {
            public MissingRawDataFileEventArgs(ExperimentWellSet missing)
            {
                Missing = missing;
            }
            public ExperimentWellSet Missing { get; set; }

        }

        public event EventHandler<MissingRawDataFileEventArgs> EvtMissingRawDataFiles;

        /// <summary>
        /// Instances of this class will be highly complex and therefore 
        /// work with lots of parameters.
        /// </summary>
        protected BaseAnalysisConfigurator(ResultsCompound results, AnalyzerSettingsCollection settings, BaseAnalysisSettingsHandler settingsHandler, ITreeStateHandler treeStateHandler)
        {
            this.results = results;
            this.settings = settings;
            this.settingsHandler = settingsHandler;
            this.treeStateHandler = treeStateHandler;
        }

        protected abstract enAnalysisInstrument GetResultStructAnalysisSource(enAnalysisInstrument root);
        protected abstract void ResetMissingRawDataWells(ExperimentWellSet missingWells);
        protected abstract bool IsRawDataNeeded(AnalysisInstrumentNode analysisRoot, ExperimentWellSet wells);
        protected abstract BaseAnalysisRunner MakeRawDataRunner(ResultsCompound res, AnalyzerSettingsCollection globalSettings, LocalAnalysisSettingsCollection settings, AnalysisInstrumentNode analysisRoot, ExperimentWellSet wells);
        protected abstract BaseAnalysisRunner MakeResultStructRunner(ResultsCompound res, AnalyzerSettingsCollection globalSettings, LocalAnalysisSettingsCollection settings, AnalysisInstrumentNode analysisRoot, ExperimentWellSet wells);

        public void Initialize(enAnalysisInstrument analysisInstrument, ExperimentWellSet wells)
        {
            instrument = analysisInstrument;
            userSelectedWells = wells;
        }

        /// <summary>
        /// Retrieves the next analysis step. This might consist of several seperate branches 
        /// of analysis. This is possible through the fact that several sub-analysis
        /// might be dependent on the same result.
        /// </summary>
        /// <param name="restrictToModifiedWells"></param>
        /// <returns></returns>
        public AnalysisConfig NextAnalysisConfig(bool restrictToModifiedWells = true)
        {
            var subTree = treeStateHandler.GetAnalysisSubtreeRoot(instrument);

            // Without restriction every user-selected well is analysed again; with it, only wells
            // both modified and user-selected are analysed, so a modified well outside the
            // selection is never picked up here.
            var unfinishedWells = userSelectedWells;
            if (restrictToModifiedWells)
            {
                unfinishedWells = settingsHandler.GetModifiedWells();
                unfinishedWells = ExperimentWellSet.Intersect(unfinishedWells, userSelectedWells);
            }

            // if there is nothing to do: we are finished
            if (unfinishedWells.Count == 0)
            {
                return null;
            }

            AnalysisConfig analysisConfig = new AnalysisConfig();
            analysisConfig.RootNode = subTree;

            // The raw-data check decides which runner is built; the raw path may widen or shrink
            // the well set, the result-struct path keeps it as is.
            if (IsRawDataNeeded(subTree, unfinishedWells))
            {
                MakeRawDataConfig(subTree, analysisConfig, unfinishedWells, restrictToModifiedWells);
            }
            else
            {
                MakeResultStructConfig(subTree, analysisConfig, unfinishedWells);
            }

            return analysisConfig;
        }

        private void MakeRawDataConfig(AnalysisInstrumentNode subTree, AnalysisConfig analysisConfig, ExperimentWellSet unfinishedWells, bool restrictToModifiedWells)
        {
            ExperimentWellSet wells;
            if (restrictToModifiedWells)
            {
                // if there has been a change to the subtree and RawData is needed, take all wells from the subtree
                wells = settingsHandler.GetModifiedWellsThatNeedRawData(unfinishedWells);
            }
            else
            {
                wells = unfinishedWells;
            }
            
            // wells with missing raw data files are removed
            var missingFiles = MissingRawDataFiles(wells);
            if (missingFiles.Count > 0)
            {
                // signal missing files to user
                HandleMissingFiles(missingFiles);
                // reset the wells that are missing raw data files to their initial state: no status fields required
                ResetMissingRawDataWells(missingFiles);
                // remove the wells with missing files from the analysis
                wells = ExperimentWellSet.Except(wells, missingFiles);
            }

            analysisConfig.SourceInstrument = enAnalysisInstrument.RawData;
            analysisConfig.NeedsRawData = true;
            analysisConfig.Wells = wells;
            analysisConfig.Runner = MakeRawDataRunner(results, settings, settingsHandler.GetSettingsCollection(), subTree, wells);
            // Ultimately determine expected number of results
            analysisConfig.ExpectedResultCount = wells.Sum(x => settings[x.Key].ExperimentSettings.Compounds[0].GetDosePerWellCount());
        }

        private void MakeResultStructConfig(AnalysisInstrumentNode analysisRoot, AnalysisConfig analysisConfig, ExperimentWellSet unfinishedWells)
        {
            // Only the trimmed settings reach the result-struct runner, while the raw-data runner
            // gets the full collection.
            var trimmedSettings = TrimSettingsCollection(settingsHandler.GetSettingsCollection(), analysisRoot);
            analysisConfig.SourceInstrument = GetResultStructAnalysisSource(analysisRoot.Instrument);
            analysisConfig.NeedsRawData = false;
            analysisConfig.Wells = unfinishedWells;
            analysisConfig.Runner = MakeResultStructRunner(results, settings, trimmedSettings, analysisRoot, unfinishedWells);
            // One result is expected per well, for example 2 experiments with 4 and 5 wells give
            // 9.
            analysisConfig.ExpectedResultCount = unfinishedWells.SelectMany(x => x.Value).Count();
        }

        /// <summary>
        /// Keeps only the settings whose instrument occurs somewhere in the subtree under
        /// analysisRoot; TriggeredAnalysis is copied over unchanged.
        /// </summary>
        private LocalAnalysisSettingsCollection TrimSettingsCollection(LocalAnalysisSettingsCollection set, AnalysisInstrumentNode analysisRoot)
        {
            var trimmedSettings = new LocalAnalysisSettingsCollection();
            trimmedSettings.TriggeredAnalysis = set.TriggeredAnalysis;
            foreach (var inst in set.Keys)
            {
                // avoid setting up tests for analysis steps that are currently not used
                bool instrumentFound = false;
                analysisRoot.Traverse((node) =>
                {
                    // The cast assumes every node in the subtree is an AnalysisInstrumentNode; any
                    // other node type throws here.
                    if (((AnalysisInstrumentNode)node).IsInstrument(inst))
                    {
                        instrumentFound = true;
                    }
                }, false, true);

                if (instrumentFound)
                {
                    trimmedSettings.Add(inst, set[inst]);
                }
            }
            return trimmedSettings;
        }

        #region Helper functions

        /// <summary>
        /// Returns, for each experiment with any missing or unusable raw file, all the wells
        /// requested for it; experiments whose files are all present do not appear.
        /// </summary>
        private ExperimentWellSet MissingRawDataFiles(ExperimentWellSet wells)
        {
            var raw = new ExperimentWellSet();
            foreach (var exp in wells.Keys)
            {
                // only take wells with missing raw data
                if (!CheckAllRawDataFilesExist(exp))
                {
                    raw.Add(exp, new HashSet<WellIdentifier>());
                    foreach (var well in wells[exp])
                    {
                        raw[exp].Add(well);
                    }
                }

            }
            return raw;
        }

        /// <summary>
        /// A file counts as missing if it does not exist or, for the DAT source, if it cannot be
        /// opened or has no electrode stream; any exception counts as missing.
        /// </summary>
        private bool CheckAllRawDataFilesExist(ExperimentIdentifier exp)
        {
            foreach (var rawDataFile in settings[exp].FileNameInfos.GetRawDataFileNames())
            {
                if (!System.IO.File.Exists(rawDataFile))
                {
                    return false;
                }

                // check whether electrode stream is available if raw data source is DAT
                if (settings[exp].RawDataSource == AnalyzerSettings.enDataSource.Multiwell)
                {
                    // Opening the file also catches unreadable files, which the existence check
                    // above cannot.
                    try
                    {
                        var reader = new AnalogFileReader();
                        reader.FileOpen(rawDataFile);

                        var rdr = new RawDataReader(settings, reader);
                        if (!rdr.HasElectrodeStream())
                        {
                            // The file is closed before returning so it is not held open for the
                            // next check.
                            reader.FileClose();
                            rdr.Dispose();
                            return false;
                        }

                        reader.FileClose();
                        rdr.Dispose();
                    }
                    catch (Exception)
                    {
                        // An exception in this block skips the FileClose and Dispose calls.
                        return false;
                    }
                }
            }
            return true;
        }

        private void HandleMissingFiles(ExperimentWellSet missingFiles)
        {
            EvtMissingRawDataFiles?.Invoke(this, new MissingRawDataFileEventArgs(missingFiles));
        }
    }

    #endregion
}
