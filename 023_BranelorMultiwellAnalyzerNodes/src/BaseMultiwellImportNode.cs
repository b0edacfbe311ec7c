/*
 * Imports multiwell experiments from results files (mwr) and analyzer files (mwa) into the shared
 * settings collection and results compound, then aligns them with the raw data and cutout files
 * that belong to them. ImportFilesAsync first scans the given paths into experiment infos. It then
 * imports multi-recording mwr experiments dose file by dose file, then single-recording mwr files,
 * and finally each mwa file together with the mwr infos that depend on it. Each path reads XML
 * settings and results and trims the wells, doses, channels and per-well algorithm settings that
 * the files do not back. It also reads stimulation and LED trigger timestamps, derives dose time
 * ranges and filter defaults, and raises the imported and finished signals. The cancellation
 * source cts is replaced at the start of each ImportFilesAsync call and polled between files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Settings.Neuro;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using Branelor.DataStream;
using GalmeNex;

namespace Branelor.Multiwell.AnalyzerNodes
{
  /// <summary>
  /// Derived nodes supply the cutout-file import and the template import; the import order,
  /// trimming and signalling are shared here.
  /// </summary>
  public abstract class BaseMultiwellImportNode : BaseImportNode
  {
    /// <summary>
    /// Called with readDilutionSeries false on the multi-recording path and with the default true
    /// everywhere else in this class.
    /// </summary>
    protected abstract void ImportCutoutFile(string fileName, ExperimentIdentifier compID, bool readDilutionSeries = true);

    public abstract Task<ResultTuple> ImportTemplate(string fileName);

    protected BaseMultiwellImportNode(ResultsCompound results, AnalyzerSettingsCollection settings) : base(results, settings)
    {
    }

    #region Import new experiments

    /// <summary>
    /// Single-recording mwr import. It returns InvalidID with null info, without throwing, when
    /// cancelled, when the file's application differs from this node's, or when no well survives
    /// the raw data well check. It throws InvalidFileException only when no well is left after the
    /// channel and timestamp steps, and it first removes the experiment from settings.
    /// </summary>
    private async Task<(ExperimentIdentifier, ImportAnalysisInfos)> ImportScreenFileAsync(string resultsFileName, string cutoutFileName, string rawDataFileName, bool skipCutoutFile = false)
    {
      // Initialized from the layout read out of the same file and handed to ImportResultsFile,
      // which links each result well to a well of this plate.
      var plate = new InfoPlate();

      if (cts.Token.IsCancellationRequested)
      {
        return (ExperimentIdentifier.InvalidID, null);
      }

      // Reading only the application first lets a file of the other application be skipped before
      // its settings and results are parsed.
      var fileApp = await Task<MultiwellSettings.enApplication>.Factory.StartNew(() => MultiwellSettings.ReadApplicationFromFile(resultsFileName));

      if (fileApp != application)
      {
        return (ExperimentIdentifier.InvalidID, null);
      }

      var layout = await Task.Factory.StartNew(() => MultiwellSettings.ReadPlateLayoutFromFile(resultsFileName));

      plate.Initialize(layout);

      // Adds or extends the experiment in settings and merges the file's doses into results; the
      // returned ID keys every later settings access in this method.
      var (compoundID, importInfo) = await Task.Factory.StartNew(() => ImportResultsFile(resultsFileName, plate));

      // Wells that are not groups in the raw data file are removed from results and settings
      // before the following steps use the well list.
      if (rawDataFileName != null && File.Exists(rawDataFileName))
      {
        await Task.Factory.StartNew(() => RemoveMissingWellsByRawDataFile(rawDataFileName, compoundID));
      }

      // An experiment whose wells were all dropped is skipped quietly here; its settings entry is
      // not removed at this point.
      if (settings[compoundID].Wells.Count == 0)
      {
        return (ExperimentIdentifier.InvalidID, null);
      }

      if (cutoutFileName != null && File.Exists(cutoutFileName) && !skipCutoutFile)
      {
        await Task.Factory.StartNew(() => ImportCutoutFile(cutoutFileName, compoundID));
        // After a cutout import, the import info lists the SpikeCutouts input among its missing
        // analyses.
        importInfo.MissingAnalysis.Add(Results.Results.enResultsInput.SpikeCutouts);
      }

      if (rawDataFileName != null && File.Exists(rawDataFileName))
      {
        await Task.Factory.StartNew(() => GetDataSourceInfoFromRawDataFile(rawDataFileName, compoundID));
      }

      // Acts only for raw data source Multiwell. It drops plate electrodes whose channel is absent
      // from the output stream while their well is still a group in it.
      RemoveNonExistingChannelsFromPlate(compoundID);

      if (rawDataFileName != null && File.Exists(rawDataFileName))
      {
        await Task.Factory.StartNew(() => ReadStimulationTimestampsFromRawDataFile(rawDataFileName, settings[compoundID]));
      }

      // Second well check: unlike the one above, an empty well list here removes the experiment
      // from settings and fails the file.
      if (settings[compoundID].Wells.Count == 0)
      {
        settings.Remove(compoundID);
        throw new InvalidFileException(resultsFileName, "No wells defined in file");
      }

      // Neuro only: the spike analysis of every remaining well is set to trigger on electrical
      // stimulation.
      if (application == MultiwellSettings.enApplication.Neuro)
      {
        foreach (var well in settings[compoundID].Wells)
        {
          // For Multiwell 1.X offline analysis the default trigger should be electrical stimulation
          ((NeuroSettings)settings[compoundID].ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings.AlgorithmSettings[well].TriggerSource = enAnalysisTriggerSource.ElectricalStimulation;
        }
      }

      // The application read from the file replaces the collection's; it equals this node's
      // application because any mismatch returned above.
      settings.Application = fileApp;

      // When every well's dilution series is empty, the experiment gets no dose time ranges and no
      // signals, but its ID and info are still returned.
      if (!RemoveNonExistingDosesFromResults(compoundID))
      {
        UpdateDoseDurations(compoundID);

        settings.SignalExperimentAdded(compoundID);
        SignalFileImported(resultsFileName, compoundID);
      }

      return (compoundID, importInfo);
    }

    /// <summary>
    /// Multi-recording variant, called once per dose file of one experiment. It follows the same
    /// steps as ImportScreenFileAsync, but the cutout and data-source reads run with their flag
    /// false. Dose pruning and the experiment-added and file-imported signals are left to
    /// CleanUpAfterImportingMultiRecordingFile, which runs once after all dose files of the
    /// experiment.
    /// </summary>
    private async Task<(ExperimentIdentifier, ImportAnalysisInfos)> ImportMultiRecordingScreenFilesAsync(string resultsFileName, string cutoutFileName, string rawDataFileName, bool skipCutoutFile = false)
    {
      var plate = new InfoPlate();

      if (cts.Token.IsCancellationRequested)
      {
        return (ExperimentIdentifier.InvalidID, null);
      }

      var fileApp = await Task<MultiwellSettings.enApplication>.Factory.StartNew(() => MultiwellSettings.ReadApplicationFromFile(resultsFileName));

      if (fileApp != application)
      {
        return (ExperimentIdentifier.InvalidID, null);
      }

      var layout = await Task.Factory.StartNew(() => MultiwellSettings.ReadPlateLayoutFromFile(resultsFileName));

      plate.Initialize(layout);

      // For a second dose file of the same experiment, ImportResultsFile adds the file's dose
      // labels to the existing FileNameInfos instead of creating a new settings entry.
      var (compoundID, importInfo) = await Task.Factory.StartNew(() => ImportResultsFile(resultsFileName, plate));

      if (rawDataFileName != null && File.Exists(rawDataFileName))
      {
        await Task.Factory.StartNew(() => RemoveMissingWellsByRawDataFile(rawDataFileName, compoundID));
      }

      if (settings[compoundID].Wells.Count == 0)
      {
        return (ExperimentIdentifier.InvalidID, null);
      }

      if (cutoutFileName != null && File.Exists(cutoutFileName) && !skipCutoutFile)
      {
        await Task.Factory.StartNew(() => ImportCutoutFile(cutoutFileName, compoundID, false));
        importInfo.MissingAnalysis.Add(Results.Results.enResultsInput.SpikeCutouts);
      }

      if (rawDataFileName != null && File.Exists(rawDataFileName))
      {
        await Task.Factory.StartNew(() => GetDataSourceInfoFromRawDataFile(rawDataFileName, compoundID, false));
      }

      RemoveNonExistingChannelsFromPlate(compoundID);

      if (rawDataFileName != null && File.Exists(rawDataFileName))
      {
        await Task.Factory.StartNew(() => ReadStimulationTimestampsFromRawDataFile(rawDataFileName, settings[compoundID]));
      }

      if (settings[compoundID].Wells.Count == 0)
      {
        settings.Remove(compoundID);
        throw new InvalidFileException(resultsFileName, "No wells defined in file");
      }

      if (application == MultiwellSettings.enApplication.Neuro)
      {
        foreach (var well in settings[compoundID].Wells)
        {
          // For Multiwell 1.X offline analysis the default trigger should be electrical stimulation
          ((NeuroSettings)settings[compoundID].ApplicationSettings).AnalyzerSettings.SpikeAnalyzerSettings.AlgorithmSettings[well].TriggerSource = enAnalysisTriggerSource.ElectricalStimulation;
        }
      }

      settings.Application = fileApp;

      // Runs after every dose file, so the doses added by each file get their time ranges as soon
      // as they are merged.
      UpdateDoseDurations(compoundID);

      return (compoundID, importInfo);
    }

    /// <summary>
    /// Runs once per multi-recording experiment after all its dose files were tried; does nothing
    /// if the experiment never reached settings.
    /// </summary>
    private void CleanUpAfterImportingMultiRecordingFile(ExperimentIdentifier exp)
    {
      if (settings.ContainsKey(exp))
      {
        // remove the resulting doses that don't have an analyzer file layer
        var availableDoses = GetAvailableDosesForMultiRecordingFile(exp);
        // Only the first compound's well series are rebuilt.
        var compounds = settings[exp].ExperimentSettings.Compounds;
        var compound = compounds[0];

        foreach (var id in compound.WellIDs)
        {
          var series = compound.WellSeries(id);
          // Each well gets a fresh series with only the doses that have results, in their original
          // order. Add takes only the label, so the time range and RecordingID are copied
          // explicitly.
          var newSeries = new DilutionSeries(series.SeriesType);

          foreach (var dose in series)
          {
            if (availableDoses.Contains(dose.Label))
            {
              newSeries.Add(dose.Label);

              newSeries[dose.Label].SetTimeRange(dose);
              newSeries[dose.Label].RecordingID = dose.RecordingID;
            }
          }

          compound.SetDilutionSeriesForWell(id, newSeries);
        }

        // sort trigger timestamps because they might not have been saved in the correct order
        foreach (var kvp in settings[exp].TriggerTimeStamps)
        {
          kvp.Value.Sort();
        }

        // update doses in resuls
        var newDilutionSeries = new DilutionSeries(results.DilutionSeries.SeriesType);

        // Copy then remove: iterating the shared series while removing from the copy keeps the
        // enumerated series unchanged. Example: labels A, B, C with doses only for A and C leave A
        // and C.
        newDilutionSeries.Copy(results.DilutionSeries);

        foreach (var dose in results.DilutionSeries)
        {
          if (!results.Doses.ContainsKey(dose.Label))
          {
            newDilutionSeries.Remove(dose.Label);
          }
        }

        results.SetDilutionSeries(newDilutionSeries);

        // fire the signal to the GUI
        settings.SignalExperimentAdded(exp);
        SignalFileImported(settings[exp].FileNameInfos.ExperimentName, exp);
      }
    }

    /// <summary>
    /// Returns the dose labels in results that belong to the experiment, or an empty set if the
    /// experiment is not in settings.
    /// </summary>
    private HashSet<string> GetAvailableDosesForMultiRecordingFile(ExperimentIdentifier exp)
    {
      if (settings.ContainsKey(exp))
      {
        // For a cumulative series only the experiment's first well is checked; a dose counts if it
        // has results for that well.
        if (settings[exp].ExperimentSettings.CumulativeDilutionSeries)
        {
          var well = settings[exp].Wells[0];

          return new HashSet<string>(results.Doses.Where(x => x.Value.Wells.ContainsKey(well)).Select(x => x.Key));
        }

        // Otherwise a dose counts when it has at least one well and any of its wells is one of the
        // experiment's wells.
        return new HashSet<string>(results.Doses.Where(x => x.Value.Wells.Count > 0 && settings[exp].Wells.Intersect(x.Value.Wells.Keys).Any()).Select(x => x.Key));
      }

      return new HashSet<string>();
    }

    /// <summary>
    /// Scans the given paths into experiment infos, then hands them to the set overload, which does
    /// the actual import.
    /// </summary>
    public override async Task ImportFilesAsync(IEnumerable<string> fileNames)
    {
      // Materialized once because both Add calls below walk the same list.
      var names = fileNames.ToList();
      var experiments = new Dictionary<string, ImportDialog.ExperimentFileInfo>();
      var experimentIDs = new Dictionary<ExperimentIdentifier, string>();

      cts = new CancellationTokenSource();

      var experimentInfos = new HashSet<ImportDialog.ExperimentInfo>();

      // The reader fills experiments (file name to file info) and experimentIDs; mwr files are
      // added before mwa files.
      using (var reader = new ImportDialog.ExperimentInfoReader(application, experiments, experimentIDs))
      {
        reader.AddMwrFiles(names, cts.Token);
        reader.AddMwaFiles(names, cts.Token);

        var fileInfos = new List<ImportDialog.ExperimentFileInfo>();

        foreach (var fileName in experiments.Keys.ToList())
        {
          if (cts.Token.IsCancellationRequested)
          {
            break;
          }

          // Files are read one after the other; a null info leaves the file out.
          var fileInfo = await reader.GetInfoFromFile(fileName, experiments[fileName].FileType);

          if (fileInfo != null)
          {
            fileInfos.Add(fileInfo);
          }
        }

        //get all experiments from all set files
        foreach (var fileInfo in fileInfos)
        {
          foreach (var info in fileInfo)
          {
            // Infos from an mwa file get that file as ResultFile, which GetMwaExperiments later
            // uses as the grouping key.
            if (fileInfo.FileType == ImportDialog.ExperimentInfo.enFileType.Mwa)
            {
              info.ResultFile = fileInfo.ExperimentFile;
            }

            experimentInfos.Add(info);
          }
        }
      }

      // The set overload starts with a new token source, so a cancellation while the files were
      // scanned is passed on as an empty selection.
      await ImportFilesAsync(cts.Token.IsCancellationRequested ? new HashSet<ImportDialog.ExperimentInfo>() : experimentInfos);
    }

    /// <summary>
    /// Imports in a fixed order: multi-recording mwr experiments, then single-recording mwr files,
    /// then each mwa file. Failures of mwr files are collected with their message instead of
    /// stopping the run. The collected infos and failures are reported once through
    /// SignalFileImportFinished, also after a cancellation.
    /// </summary>
    public override async Task ImportFilesAsync(HashSet<ImportDialog.ExperimentInfo> experiments)
    {
      // A fresh source means a cancellation from an earlier call does not stop this import.
      cts = new CancellationTokenSource();

      // collect results for the status dialog
      var experimentDict = new Dictionary<ExperimentIdentifier, ImportAnalysisInfos>();

      // import multi recordings mwr files
      var mwrExperiments = GetMwrExperiments(experiments);
      // Both mwr helpers receive the whole mwr set and pick their own subset by IsMultiRecording.
      var failedImports = await ImportMultiRecordingMwrFiles(mwrExperiments, experimentDict);

      // import single recordings mwr files
      failedImports.AddRange(await ImportSingleRecordingMwrFiles(mwrExperiments, experimentDict));

      // import each mwa file and the dependent mwr files
      var mwaExperiments = GetMwaExperiments(experiments);

      foreach (var fileName in mwaExperiments.Keys)
      {
        if (cts.Token.IsCancellationRequested)
        {
          break;
        }

        // Cutouts are imported unless at least one info of this analyzer file asks to skip them.
        // Example: three infos with one SkipCutoutFile true give importCutout false.
        var importCutout = !mwaExperiments[fileName].Values.SelectMany(x => x).Any(x => x.SkipCutoutFile);
        var importResult = await ImportAnalyzerFileAsync(fileName, importCutout, mwaExperiments[fileName]);

        foreach (var experiment in mwaExperiments[fileName].Values)
        {
          foreach (var info in experiment)
          {
            if (info.RawDataFileExists)
            {
              // After the analyzer import, each info's raw data file is stored. Multi-recording
              // infos set it as the file list; the others set it per entry of MultiRecordingDoses.
              if (info.IsMultiRecording)
              {
                settings[info.Experiment].FileNameInfos.SetRawDataFileNames(info.RawDataFile);
                continue;
              }

              foreach (var multiDose in info.MultiRecordingDoses)
              {
                settings[info.Experiment].FileNameInfos.SetRawDataFileName(info.RawDataFile, multiDose);
              }
            }
          }
        }

        // Entries from the analyzer file overwrite any mwr entries with the same ID in the status
        // dictionary.
        foreach (var expID in importResult.Keys)
        {
          settings.SignalExperimentAdded(expID);
          experimentDict[expID] = importResult[expID];
        }
      }

      SignalFileImportFinished(experimentDict, failedImports);
    }

    /// <summary>
    /// Groups multi-recording infos by experiment and imports each dose file of a group in turn,
    /// then runs the cleanup for that group. A failing dose file is recorded and the rest of the
    /// group continues. On cancellation it returns at once, without the cleanup of the group in
    /// progress.
    /// </summary>
    private async Task<List<(ImportDialog.ExperimentInfo, string)>> ImportMultiRecordingMwrFiles(HashSet<ImportDialog.ExperimentInfo> mwrExperiments, Dictionary<ExperimentIdentifier, ImportAnalysisInfos> experimentDict)
    {
      var failedImports = new List<(ImportDialog.ExperimentInfo, string)>();

      // Distinct experiment IDs of all multi-recording infos.
      var multiRecordingExperimentIDs = new HashSet<ExperimentIdentifier>(mwrExperiments.Where(x => x.IsMultiRecording).Select(x => x.Experiment));

      foreach (var multiExperiment in multiRecordingExperimentIDs)
      {
        // Deferred query over the set; it is evaluated when the inner loop starts.
        var multiExperiments = mwrExperiments.Where(x => x.Experiment == multiExperiment);

        foreach (var dose in multiExperiments)
        {
          if (cts.Token.IsCancellationRequested)
          {
            return failedImports;
          }

          try
          {
            var (compID, importInfo) = await ImportMultiRecordingScreenFilesAsync(dose.ResultFile, dose.CutoutFile, dose.RawDataFile, dose.SkipCutoutFile);

            // A status entry is stored only while the dictionary has no entry keyed by the info's
            // Experiment.
            if (compID != ExperimentIdentifier.InvalidID && !experimentDict.ContainsKey(dose.Experiment))
            {
              experimentDict[compID] = importInfo;
            }
          }
          catch (Exception ex)
          {
            failedImports.Add((dose, ex.Message));
          }
        }

        CleanUpAfterImportingMultiRecordingFile(multiExperiment);
      }

      return failedImports;
    }

    /// <summary>
    /// Imports every mwr info that is not multi-recording, one file at a time. Each file's
    /// exception becomes a failure entry, and a cancellation returns the failures collected so far.
    /// </summary>
    private async Task<List<(ImportDialog.ExperimentInfo, string)>> ImportSingleRecordingMwrFiles(HashSet<ImportDialog.ExperimentInfo> mwrExperiments, Dictionary<ExperimentIdentifier, ImportAnalysisInfos> experimentDict)
    {
      var failedImports = new List<(ImportDialog.ExperimentInfo, string)>();

      foreach (var exp in mwrExperiments)
      {
        if (!exp.IsMultiRecording)
        {
          if (cts.Token.IsCancellationRequested)
          {
            return failedImports;
          }

          try
          {
            var (compID, importInfo) = await ImportScreenFileAsync(exp.ResultFile, exp.CutoutFile, exp.RawDataFile, exp.SkipCutoutFile);

            if (compID != ExperimentIdentifier.InvalidID)
            {
              experimentDict[compID] = importInfo;
            }
          }
          catch (Exception ex)
          {
            failedImports.Add((exp, ex.Message));
          }
        }
      }

      return failedImports;
    }

    /// <summary>
    /// Groups mwa infos first by ResultFile (the analyzer file set while scanning) and then by
    /// experiment ID, creating missing levels on demand.
    /// </summary>
    private Dictionary<string, Dictionary<ExperimentIdentifier, List<ImportDialog.ExperimentInfo>>> GetMwaExperiments(HashSet<ImportDialog.ExperimentInfo> experiments)
    {
      var mwaDictionary = new Dictionary<string, Dictionary<ExperimentIdentifier, List<ImportDialog.ExperimentInfo>>>();

      foreach (var exp in experiments.Where(x => x.FileType == ImportDialog.ExperimentInfo.enFileType.Mwa))
      {
        var resultFile = exp.ResultFile;

        if (!mwaDictionary.ContainsKey(resultFile))
        {
          mwaDictionary.Add(resultFile, new Dictionary<ExperimentIdentifier, List<ImportDialog.ExperimentInfo>>());
        }

        if (!mwaDictionary[resultFile].ContainsKey(exp.Experiment))
        {
          mwaDictionary[resultFile].Add(exp.Experiment, new List<ImportDialog.ExperimentInfo>());
        }

        mwaDictionary[resultFile][exp.Experiment].Add(exp);
      }

      return mwaDictionary;
    }

    /// <summary>
    /// Keeps mwr infos only, both multi- and single-recording.
    /// </summary>
    private HashSet<ImportDialog.ExperimentInfo> GetMwrExperiments(HashSet<ImportDialog.ExperimentInfo> experiments)
    {
      return new HashSet<ImportDialog.ExperimentInfo>(experiments.Where(exp => exp.FileType == ImportDialog.ExperimentInfo.enFileType.Mwr));
    }

    /// <summary>
    /// Reads the analyzer file on a worker thread, then handles each experiment it contains. It
    /// links result wells to the plate and picks the cutout and raw data files, preferring those of
    /// the dependent mwr infos when they exist. It then runs the raw data steps and returns the
    /// experiments' import infos, or an empty dictionary on cancellation.
    /// </summary>
    private async Task<Dictionary<ExperimentIdentifier, ImportAnalysisInfos>> ImportAnalyzerFileAsync(string analyzerFileName, bool importCutout, Dictionary<ExperimentIdentifier, List<ImportDialog.ExperimentInfo>> experimentInfos)
    {
      if (cts.Token.IsCancellationRequested)
      {
        return new Dictionary<ExperimentIdentifier, ImportAnalysisInfos>();
      }

      // ImportAnalyzerFile has added the settings and results that the loop below reads.
      var experiments = await Task.Factory.StartNew(() => ImportAnalyzerFile(analyzerFileName));

      foreach (var expID in experiments.Keys)
      {
        var exp = settings[expID];

        foreach (var dose in results.Doses.Values)
        {
          // Links every result well of this experiment, across all doses, to the plate well with
          // the same number.
          foreach (var well in dose.Wells.Values.Where(well => exp.Wells.Contains(well.ID)))
          {
            well.WellInfo = exp.Plate.Wells[well.ID.ID];
          }
        }

        // Starts from the first cutout name stored with the analyzer settings.
        var cutoutFileName = exp.FileNameInfos.GetCutoutFileNames().First();

        // check if any mwr files are dependent on this mwa file
        if (experimentInfos.ContainsKey(expID) && (cutoutFileName != experimentInfos[expID][0].CutoutFile && experimentInfos[expID][0].CutoutFileExists))
        {
          // if the the mwr file knows about the same cutout file but the mwa file doesn't then use the cutout from the mwr
          cutoutFileName = experimentInfos[expID][0].CutoutFile;
          exp.FileNameInfos.SetCutoutFileNames(cutoutFileName);
        }

        // Imported only when a name is known, the caller allows cutouts and the file is on disk.
        if (cutoutFileName != null & importCutout && File.Exists(cutoutFileName))
        {
          await Task.Factory.StartNew(() => ImportCutoutFile(cutoutFileName, expID));
        }

        // no mwr file is available for this mwa file
        if (!experimentInfos.ContainsKey(expID))
        {
          // Without a dependent mwr info, only the raw data file named in the analyzer file is
          // used.
          var rawDataFileName = exp.FileNameInfos.GetRawDataFileNames().First();

          if (rawDataFileName != null && File.Exists(rawDataFileName))
          {
            await Task.Factory.StartNew(() => GetDataSourceInfoFromRawDataFile(rawDataFileName, expID));
          }

          RemoveNonExistingChannelsFromPlate(expID);

          if (rawDataFileName != null && File.Exists(rawDataFileName))
          {
            await Task.Factory.StartNew(() => ReadStimulationTimestampsFromRawDataFile(rawDataFileName, exp));
          }
        }
        else
        {
          // Each dependent mwr info runs the data-source, channel and timestamp steps again with
          // its own raw data file.
          foreach (var info in experimentInfos[expID])
          {
            string rawDataFileName = null;

            if (info.IsMultiRecording)
            {
              // get mwr for MR from any available dose, they should be the same
              foreach (var multiRecordingDose in info.MultiRecordingDoses)
              {
                // For multi-recording infos the loop ends with the last dose's name, so the steps
                // below run once with that file.
                rawDataFileName = settings[expID].FileNameInfos.GetRawDataFileName(multiRecordingDose);

                if (rawDataFileName != info.RawDataFile && info.RawDataFileExists)
                {
                  // if the the mwr file knows about the same raw data file but the mwa file doesn't then use the raw data file from the mwr
                  rawDataFileName = info.RawDataFile;
                  exp.FileNameInfos.SetRawDataFileName(rawDataFileName, multiRecordingDose);
                }
              }
            }
            else
            {
              // Single-recording infos compare against the first info of the experiment, not the
              // current one.
              rawDataFileName = exp.FileNameInfos.GetRawDataFileNames().First();

              if (rawDataFileName != experimentInfos[expID][0].RawDataFile && experimentInfos[expID][0].RawDataFileExists)
              {
                // if the the mwr file knows about the same raw data file but the mwa file doesn't then use the raw data file from the mwr
                rawDataFileName = experimentInfos[expID][0].RawDataFile;
                exp.FileNameInfos.SetRawDataFileNames(rawDataFileName);
              }
            }

            if (rawDataFileName != null && File.Exists(rawDataFileName))
            {
              await Task.Factory.StartNew(() => GetDataSourceInfoFromRawDataFile(rawDataFileName, expID));
            }

            RemoveNonExistingChannelsFromPlate(expID);

            if (rawDataFileName != null && File.Exists(rawDataFileName))
            {
              await Task.Factory.StartNew(() => ReadStimulationTimestampsFromRawDataFile(rawDataFileName, exp));
            }
          }
        }

        // Same rule as in ImportScreenFileAsync: an experiment with no dose in any well's series
        // gets no time ranges and no file-imported signal.
        if (!RemoveNonExistingDosesFromResults(expID))
        {
          UpdateDoseDurations(expID);
          SignalFileImported(exp.FileNameInfos.GetResultFileNames().First(), expID, exp.Wells);
        }
      }

      return experiments;
    }

    /// <summary>
    /// Works through each well of the experiment. It rebuilds the dose list from the first
    /// compound's series, keeps only doses with results for the well, and derives each dose's
    /// analysis time range from its phase timing. It then sets up the time segment filter, stores a
    /// time range per dose in results, and adds spectral filter defaults for wells that have none.
    /// </summary>
    private void UpdateDoseDurations(ExperimentIdentifier expID)
    {
      // update dose durations
      foreach (var well in settings[expID].Wells)
      {
        // get a new dilution series and time ranges
        var series = new DilutionSeries(DilutionSeries.enSeriesType.Numeric);
        // Copied into a new numeric series, so removing doses below does not change the series
        // held in settings.
        series.Copy(settings[expID].ExperimentSettings.Compounds[0].WellSeries(well.ID));

        var timeRanges = new List<TimeRange>();
        // labels is a snapshot, so doses can be removed from series inside the loop.
        var labels = series.ToList();

        foreach (var dose in labels)
        {
          // ignore doses that are not in the results
          if (!results.Contains(dose.Label, well))
          {
            series.Remove(dose);
            continue;
          }

          // The phase is looked up by the dose's index in the already filtered series. Example:
          // doses D1, D2, D3 with D2 missing in results gives D3 index 1, so D3 uses the second
          // phase timing.
          var phase = settings[expID].ExperimentSettings.GetPhaseTimingForDoseIndex(series.IndexOf(dose));

          if (phase.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Full)
          {
            var doseRange = new TimeRange(dose.From, dose.To);

            timeRanges.Add(doseRange);
            continue;
          }

          // Worked example: a dose from 10 s to 70 s with test start 5 s and duration 30 s gives
          // 15 s to 45 s; with duration 80 s the end of 95 s is clamped to 70 s.
          var start = dose.From + phase.TestPhaseAnalysisStart;
          var end = start + phase.TestPhaseAnalysisDuration;

          end = Math.Min(end, dose.To);

          var testRange = new TimeRange(start, end);

          timeRanges.Add(testRange);
        }

        // timeRanges holds one entry per dose left in series, in the same order, which the IndexOf
        // lookup further down relies on.
        SetTimeFilterSettings(expID, well, series, timeRanges);

        // create segmented time with each individual time range of the dose
        var setTimeSegment = settings[expID].RawDataSettings.TimeSegmentFilterSettings;

        foreach (var dose in series)
        {
          // ignore doses that are not in the results
          if (!results.Contains(dose.Label, well))
          {
            continue;
          }

          // The first segment of the well's segmented range inside the dose wins over the computed
          // range. A missing or empty segmented range falls back to the computed one.
          var activeWell = setTimeSegment.AlgorithmSettings[well].SegmentedTimeRange.GetTimeRangeWithin(dose);

          if (activeWell == null || activeWell.GetSegments().Count == 0)
          {
            results.Doses[dose.Label].Wells[well].DoseTimeRange = timeRanges[series.IndexOf(dose)];
          }
          else
          {
            results.Doses[dose.Label].Wells[well].DoseTimeRange = activeWell.GetSegments()[0];
          }
        }

        // Neuro wells with selected channels get those channels as their result channels.
        if (settings[expID].Application == MultiwellSettings.enApplication.Neuro && results.SelectedChannels[well].Count > 0)
        {
          results.SetResultChannelsForWell(well, results.SelectedChannels[well]);
        }

        // Adds spectral filter settings only for wells that have none; existing settings stay as
        // they are.
        SetSpectralFilterSettings(expID, well);
      }
    }

    /// <summary>
    /// A new well gets a filter with the data source tick, the series and initial ranges, and a
    /// segment mode chosen by the phase timing. An existing well only gets the new series and an
    /// InitializeIfEmpty call with the ranges, so its mode and defaults stay.
    /// </summary>
    private void SetTimeFilterSettings(ExperimentIdentifier expID, WellIdentifier well, DilutionSeries series, List<TimeRange> timeRanges)
    {
      var filter = settings[expID].RawDataSettings.TimeSegmentFilterSettings;

      if (!filter.Contains(well))
      {
        filter.Add(well, new TimeSegmentFilterAlgorithmSettings(well.ID, settings[expID].DataSourceSettings.Tick));

        filter.AlgorithmSettings[well].DilutionSeries = series;
        filter.AlgorithmSettings[well].InitializeIfEmpty(timeRanges);

        // Shortest dose duration. It is the default range length in Full mode and the cap for the
        // common test segment.
        var minDuration = series.Min(x => x.Duration);

        if (settings[expID].ExperimentSettings.HasCommonPhaseTiming)
        {
          SetCommonPhaseTimingSegmentFilter(expID, filter.AlgorithmSettings[well], minDuration);
        }
        else
        {
          SetCustomPhaseTimingSegmentFilter(expID, filter.AlgorithmSettings[well], minDuration, series);
        }
      }
      else
      {
        filter.AlgorithmSettings[well].DilutionSeries = series;
        filter.AlgorithmSettings[well].InitializeIfEmpty(timeRanges);
      }
    }

    /// <summary>
    /// Uses Full mode over the shortest dose when every phase timing analyses the full dose.
    /// Otherwise it builds a custom segmented range per dose: full doses are included, and for the
    /// others the parts before and after the test window are excluded and the window itself is
    /// included.
    /// </summary>
    private void SetCustomPhaseTimingSegmentFilter(ExperimentIdentifier expID, TimeSegmentFilterAlgorithmSettings setTimeSegment, long minDuration, DilutionSeries series)
    {
      if (settings[expID].ExperimentSettings.PhaseTimings.All(x => x.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Full))
      {
        setTimeSegment.SegmentMode = TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.Full;
        setTimeSegment.DefaultTimeRangeStart = 0;
        setTimeSegment.DefaultTimeRangeDuration = minDuration;
      }
      else
      {
        setTimeSegment.SegmentMode = TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment;

        foreach (var dose in series)
        {
          var phase = settings[expID].ExperimentSettings.GetPhaseTimingForDoseIndex(series.IndexOf(dose));

          if (phase.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Full)
          {
            // include the full dose
            var doseRange = new TimeRange(dose.From, dose.To);

            setTimeSegment.SegmentedTimeRange.Include(doseRange);
            continue;
          }

          // Worked example: a dose from 0 s to 60 s with start 10 s and duration 20 s excludes 0
          // to 10 s and 30 to 60 s and includes 10 to 30 s. The end is clamped to dose.To, as in
          // UpdateDoseDurations.
          var end = Math.Min(dose.From + phase.TestPhaseAnalysisStart + phase.TestPhaseAnalysisDuration, dose.To);
          var testRange = new TimeRange(dose.From + phase.TestPhaseAnalysisStart, end);

          // exclude start of dose to test start
          if (phase.TestPhaseAnalysisStart > 0)
          {
            var exclude = new TimeRange(dose.From, dose.From + phase.TestPhaseAnalysisStart);

            setTimeSegment.SegmentedTimeRange.Exclude(exclude);
          }

          // exclude end of test to end of dose
          if (phase.TestPhaseAnalysisStart + phase.TestPhaseAnalysisDuration < dose.Duration)
          {
            // Skipped when the test window reaches or passes the dose end, since nothing is left
            // to exclude there.
            var exclude = new TimeRange(dose.From + phase.TestPhaseAnalysisStart + phase.TestPhaseAnalysisDuration, dose.To);

            setTimeSegment.SegmentedTimeRange.Exclude(exclude);
          }

          setTimeSegment.SegmentedTimeRange.Include(testRange);
        }
      }
    }

    /// <summary>
    /// One test window shared by all doses, placed relative to each dose start and limited by the
    /// shortest dose.
    /// </summary>
    private void SetCommonPhaseTimingSegmentFilter(ExperimentIdentifier expID, TimeSegmentFilterAlgorithmSettings setTimeSegment, long minDuration)
    {
      if (settings[expID].ExperimentSettings.CommonPhaseTiming.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Full)
      {
        setTimeSegment.SegmentMode = TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.Full;
        setTimeSegment.DefaultTimeRangeStart = 0;
        setTimeSegment.DefaultTimeRangeDuration = minDuration;
        return;
      }

      setTimeSegment.SegmentMode = TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonStartSegment;
      setTimeSegment.DefaultTimeRangeStart = settings[expID].ExperimentSettings.CommonPhaseTiming.TestPhaseAnalysisStart;

      // Worked example: shortest dose 60 s, start 10 s and duration 100 s give min(110 s, 60 s)
      // minus 10 s, which is 50 s.
      var duration = Math.Min(setTimeSegment.DefaultTimeRangeStart + settings[expID].ExperimentSettings.CommonPhaseTiming.TestPhaseAnalysisDuration, minDuration);

      duration = duration - setTimeSegment.DefaultTimeRangeStart;

      // The window is at least 1 s; a shorter one is moved back so it ends at the shortest dose's
      // end. Example: start 59.5 s with a 60 s dose gives 0.5 s, so the duration becomes 1 s and
      // the start 59 s.
      if (duration < Branelor.Tools.Convert.Time("1 s"))
      {
        duration = Branelor.Tools.Convert.Time("1 s");
        setTimeSegment.DefaultTimeRangeStart = minDuration - duration;
      }

      setTimeSegment.DefaultTimeRangeDuration = duration;
    }

    /// <summary>
    /// Creates spectral filter settings only for a well that has none. All three filters start
    /// inactive. Cutoff, order and family type are then taken from the first electrode of the
    /// well's group in the output stream, with a 0.1 dB ripple for both passes and a 50 Hz notch. A
    /// well without electrodes keeps only the inactive defaults.
    /// </summary>
    private void SetSpectralFilterSettings(ExperimentIdentifier expID, WellIdentifier well)
    {
      var filter = settings[expID].RawDataSettings.SpectralFilterSettings;

      if (!filter.Contains(well))
      {
        //initialize filter
        filter.Add(well, new SpectralFilterAlgorithmSettings(well.ID, settings[expID].DataSourceSettings.Tick));

        var filterSettings = filter.AlgorithmSettings[well];

        //if no layer is available set filters to default
        filterSettings.HighPassActive = false;
        filterSettings.LowPassActive = false;
        filterSettings.NotchActive = false;

        var electrodesInGroup = settings[expID].DataSourceSettings.OutputStreamElectrodeData.Entities.GetItems(well.ID);

        if (electrodesInGroup.Count == 0)
        {
          return;
        }

        var electrodeInfo = electrodesInGroup.First();

        //get infos from the first electrode
        filterSettings.HighPassFrequency = electrodeInfo.HighPassFilterCutOffFrequency;
        filterSettings.HighPassOrder = electrodeInfo.HighPassFilterOrder;

        // The filter type text is parsed case-insensitively. An unknown or empty text falls back
        // to Unknown instead of failing the import.
        if (Enum.TryParse(electrodeInfo.HighPassFilterType, true, out SpectralFilterAlgorithmSettings.enFamilyType highFamily))
        {
          filterSettings.HighPassFamilyType = highFamily;
        }
        else
        {
          filterSettings.HighPassFamilyType = SpectralFilterAlgorithmSettings.enFamilyType.Unknown;
        }

        filterSettings.HighPassRippleDb = 0.1M;

        filterSettings.LowPassFrequency = electrodeInfo.LowPassFilterCutOffFrequency;
        filterSettings.LowPassOrder = electrodeInfo.LowPassFilterOrder;

        if (Enum.TryParse(electrodeInfo.LowPassFilterType, true, out SpectralFilterAlgorithmSettings.enFamilyType lowFamily))
        {
          filterSettings.LowPassFamilyType = lowFamily;
        }
        else
        {
          filterSettings.LowPassFamilyType = SpectralFilterAlgorithmSettings.enFamilyType.Unknown;
        }

        filterSettings.LowPassRippleDb = 0.1M;
        filterSettings.NotchFrequency = 50;
      }
    }

    // Imports only the analyzer information and not the experiments
    private Dictionary<ExperimentIdentifier, ImportAnalysisInfos> ImportAnalyzerFile(string fileName)
    {
      // Reads the settings block and the results block of an analyzer XML file. New experiment
      // IDs, and multi-file recordings whose algorithm settings match the stored ones, get an
      // import info; any other known ID fails the file. Results go straight into the shared
      // compound when it has no doses; otherwise they are read into a temporary compound and
      // merged only if no dose and well pair overlaps. Settings for new IDs are added at the end.
      var tempResults = new ResultsCompound(0, results.SignalExponent);
      var experimentDict = new Dictionary<ExperimentIdentifier, ImportAnalysisInfos>();
      var localSettings = new AnalyzerSettingsCollection();

      using (var reader = XmlReader.Create(fileName))
      {
        while (reader.Read())
        {
          if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == "MultiwellAnalyzerResults"))
          {
            break;
          }

          if (reader.Name == "MultiwellAnalyzerResults" && reader.NodeType == XmlNodeType.Element)
          {
            // Read before the file's settings, so it reflects the experiments that are already
            // loaded.
            var triggeredAnalysis = settings.GetTriggeredAnalysis();

            foreach (var expID in localSettings.Read(reader, application))
            {
              // Evaluated as !known || (MultiFile && !IsDistinctFromExisting): a known ID is
              // accepted only for a multi-file recording with the same algorithm settings.
              if (!settings.ContainsKey(expID) || localSettings[expID].ExperimentDefinition.Recording == ExperimentDefinitionSettings.enRecording.MultiFile && !IsDistinctFromExisting(localSettings[expID]))
              {
                // With experiments already loaded, their trigger source is used; for the first
                // import, the file's own.
                var triggerSource = settings.Count > 0 ? triggeredAnalysis : localSettings[expID].TriggeredAnalysis;
                var importInfo = new ImportAnalysisInfos(localSettings[expID].TriggeredAnalysis, triggerSource);

                experimentDict.Add(expID, importInfo);
              }
              else 
              {
                throw new InvalidFileException(fileName, "Can't import file because a modified version of this experiment has already been imported!");
              }
            }
          }

          if (reader.Name == "Results" && reader.NodeType == XmlNodeType.Element)
          {
            // the import is currently done by multiple import dialogs (full import, analysis only) in Multiwell Analyzer.
            // Each dialog imports one result file at a time. This would mean that missing layers would be shown multiple times
            // Therefore only import the results if no doses are available yet
            if (results.Doses.Count == 0)
            {
              // The layers missing from the file are added to each experiment of this file.
              var missingLayers = results.Read(reader);

              foreach (var expID in experimentDict.Keys)
              {
                experimentDict[expID].MissingAnalysis.UnionWith(missingLayers);
              }

              // Wells without results in the first dose are removed from the local settings before
              // those settings are added.
              RemoveMissingWells(results, localSettings);
            }
            else
            {
              var missingLayers = tempResults.Read(reader);

              foreach (var expID in experimentDict.Keys)
              {
                experimentDict[expID].MissingAnalysis.UnionWith(missingLayers);
              }

              RemoveMissingWells(tempResults, localSettings);

              //merge temp result doses into results 
              if (IsDistinct(results, tempResults))
              {
                // When a dose and well pair overlaps, nothing is merged; the missing layers were
                // recorded above all the same.
                results.Merge(tempResults);
              }
            }
          }
        }

        reader.Close();
      }

      // The file's application replaces the collection's.
      settings.Application = localSettings.Application;

      // import can be one compound, so there is only on experiment ID in the settings
      foreach (var experiment in localSettings)
      {
        // Experiments that are already loaded keep their settings; only new IDs are added.
        if (!settings.ContainsKey(experiment.Key))
        {
          settings.Add(experiment.Key, experiment.Value);
        }
      }
      return experimentDict;
    }

    /// <summary>
    /// Takes the wells of the first dose as the analyzed set and removes any other well from every
    /// experiment in the collection. At least one dose is needed, because First throws on an empty
    /// sequence.
    /// </summary>
    private static void RemoveMissingWells(ResultsCompound results, AnalyzerSettingsCollection settings)
    {
      var analyzedWells = new HashSet<WellIdentifier>(results.Doses.Values.First().Wells.Keys);

      // remove wells from settings when it hasn't been analyzed
      foreach (var experimentSettings in settings.Values)
      {
        // copy wells because they are removed from the list later on
        foreach (var well in experimentSettings.Wells.ToList())
        {
          if (!analyzedWells.Contains(well))
          {
            experimentSettings.Wells.Remove(well);
          }
        }
      }
    }

    //We assume that the results are distinct and check if doses or wells already exist in the results, neither results with the provided dose and well are contained.
    private bool IsDistinct(ResultsCompound res1, ResultsCompound res2)
    {
      // Returns false at the first dose label and well present in both compounds. Example: both
      // have dose D1 for well 3, which gives false; the same dose with different wells gives true.
      foreach (var dose in res1.Doses.Values)
      {
        if (res2.Doses.ContainsKey(dose.Dose))
        {
          foreach (var well in dose.Wells.Keys)
          {
            if (res2.Doses[dose.Dose].Wells.ContainsKey(well))
            {
              return false;
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// False when the experiment is unknown; otherwise true when its stored algorithm settings
    /// differ from the given ones.
    /// </summary>
    private bool IsDistinctFromExisting(AnalyzerSettings set)
    {
      if (!settings.ContainsKey(set.ExperimentID))
      {
        return false;
      }

      return !settings[set.ExperimentID].ApplicationSettings.AlgorithmSettingsEquals(set.ApplicationSettings);
    }

    // Results import may include the analyzer settings
    private (ExperimentIdentifier, ImportAnalysisInfos) ImportResultsFile(string fileName, InfoPlate plate)
    {
      // Reads the settings and results of one mwr file into a new AnalyzerSettings. It builds the
      // experiment ID from the first result well, the compound ID and the plate region, and adds
      // or extends that experiment in settings. It throws when the experiment was imported with
      // other settings or when the file has no result wells.
      ExperimentIdentifier compID;

      // True only when nothing is loaded yet. In that case results are read straight into the
      // shared compound; otherwise they go into tempResults and are merged later.
      var addToExistingResults = results.Doses.Count == 0 && settings.Count == 0;

      List<string> importDoses = new List<string>();
      var localSettings = new AnalyzerSettings(application);
      var plateRegion = 0;

      // The import info starts with Disabled for the file and with the trigger of the loaded
      // experiments, which is Disabled if there are none.
      var triggeredAnalysis = settings.Count == 0 ? enAnalysisTriggerSource.Disabled : settings.GetTriggeredAnalysis();
      var importInfo = new ImportAnalysisInfos(enAnalysisTriggerSource.Disabled, triggeredAnalysis);

      var tempResults = new ResultsCompound(0, results.SignalExponent);

      using (var reader = XmlReader.Create(fileName))
      {
        reader.IsStartElement();

        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "MultiwellResults")
          {
            break;
          }

          if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
          {
            if ("Settings" == reader.Name)
            {
              var load = LoadConfiguration.Nothing;
              load.Plate = true;
              load.Analyzer = true;
              load.Experiment = true;
              load.Stimulator = true;
              load.DataSource = true;
              load.LabBook = true;
              load.Recorder = true;
              load.DeviceInfo = true;

              // Read the settings
              plateRegion = localSettings.Read(reader, load, true).PlateRegion;

              // A known experiment is rejected unless it is a multi-file recording with identical
              // algorithm settings, the counterpart of the check in ImportAnalyzerFile.
              if (settings.ContainsKey(localSettings.ExperimentID) && (localSettings.ExperimentDefinition.Recording != ExperimentDefinitionSettings.enRecording.MultiFile || IsDistinctFromExisting(localSettings)))
              {
                throw new InvalidFileException(fileName, "Can't import file because a modified version of this experiment has already been imported!");
              }
            }

            // Read the results file
            else if ("Results" == reader.Name)
            {
              if (addToExistingResults)
              {
                // Each Read returns the layers missing from the file, which are collected into the
                // import info.
                importInfo.MissingAnalysis.UnionWith(results.Read(reader));
              }
              else
              {
                importInfo.MissingAnalysis.UnionWith(tempResults.Read(reader));
              }
            }
          }
        }
      }

      // The plate initialized from the file's layout replaces the plate read with the settings.
      localSettings.Plate = plate;

      // update all InfoWells
      foreach (var dose in (addToExistingResults ? results : tempResults).Doses.Values)
      {
        foreach (var well in dose.Wells.Values)
        {
          // Wells from the file, read into the shared or the temporary compound, are linked to the
          // plate layout read from the same file. The key is well.ID.ID.
          well.WellInfo = plate.Wells[well.ID.ID];
        }
      }

      if (!addToExistingResults)
      {
        // Distinct well IDs over all doses of the file.
        var wellIDs = tempResults.Doses.Values.SelectMany(x => x.Wells.Keys).Distinct().ToList();

        if (wellIDs.Count == 0)
        {
          throw new InvalidFileException(fileName, "No wells defined for compound");
        }

        localSettings.Wells.AddRange(wellIDs);

        // use experiment id from first well and compound id from results
        compID = new ExperimentIdentifier(wellIDs.First().ExperimentGuid, tempResults.CompoundID, plateRegion);

        // check if doses already exist for current settings
        if (settings.ContainsKey(compID) && localSettings.Wells.Any(x => settings[compID].Wells.Contains(x)))
        {
          // the compound data is already available
          if (tempResults.Doses.Where(x => x.Value.Wells.Count > 0).Any(x => results.Contains(x.Key, x.Value.Wells.Keys.First())))
          {
            // The file's data counts as already loaded, so the method returns without merging,
            // registering doses or adding settings.
            return (compID, importInfo);
          }
        }

        importDoses = tempResults.Doses.Keys.ToList();

        //merge compound data
        results.Merge(tempResults);
      }
      else
      {
        var wellIDs = results.Doses.Values.SelectMany(x => x.Wells.Keys).Distinct().ToList();

        if (wellIDs.Count == 0)
        {
          throw new InvalidFileException(fileName, "No wells defined for compound");
        }

        localSettings.Wells.AddRange(wellIDs);

        // use experiment id from first well and compound id from results
        compID = new ExperimentIdentifier(results.Doses.Values.SelectMany(x => x.Wells.Keys).First().ExperimentGuid, results.CompoundID, plateRegion);

        importDoses = results.Doses.Keys.ToList();
      }

      localSettings.ExperimentID = compID;

      // Keeps only the compound whose internal ID equals the ID's ID and drops per-well algorithm
      // settings for wells outside localSettings.Wells.
      RemoveUnusedCompounds(localSettings, compID.ID, application);

      // A first file creates the entry and its file name infos; a further file of the same
      // experiment adds each of its dose labels under its own file name.
      if (!settings.ContainsKey(compID))
      {
        settings.Add(compID, localSettings);
        localSettings.FileNameInfos.Initialize(fileName, importDoses);
      }
      else
      {
        foreach (var name in importDoses)
        {
          settings[compID].FileNameInfos.AddDose(fileName, name);
        }
      }

      return (compID, importInfo);
    }

    // for analyzer import dialog
    internal static AnalyzerSettings ImportSettingsFromResultsFile(string fileName, MultiwellSettings.enApplication application)
    {
      // Reads only the settings of an mwr file for the import dialog. From version 2 on, an
      // ExperimentInfo element read before Settings supplies the compound ID and the doses;
      // otherwise the Results element supplies them. Returns null if the root ends before either
      // case applies.
      var localSettings = new AnalyzerSettings(application);
      var version = 1;
      FileIO.MwrFileInfoIO.FileInfo fileInfo = null;

      using (var reader = XmlReader.Create(fileName))
      {
        reader.IsStartElement();

        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "MultiwellResults")
          {
            break;
          }

          if (reader.NodeType == XmlNodeType.Element && reader.Name == "MultiwellResults")
          {
            var versionString = reader.GetAttribute("Version");

            if (!string.IsNullOrEmpty(versionString))
            {
              // Int32.Parse throws on a non-numeric Version attribute; an absent or empty one
              // keeps version 1.
              version = Int32.Parse(versionString);
            }
          }

          if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
          {
            if ("Settings" == reader.Name)
            {
              var load = LoadConfiguration.Nothing;
              load.Plate = true;
              load.Analyzer = true;
              load.Experiment = true;
              load.Stimulator = true;
              load.DataSource = true;
              load.LabBook = true;
              load.DeviceInfo = true;

              localSettings.Read(reader, load, true);

              // Taken only when ExperimentInfo came before Settings; otherwise reading goes on to
              // the Results element.
              if (version > 1 && fileInfo != null)
              {
                int expId = fileInfo.Experiment.ID;

                RemoveUnusedCompounds(localSettings, expId, application);
                localSettings.FileNameInfos.Initialize(fileName, fileInfo.Doses);
                return localSettings;
              }
            }
            else if ("Results" == reader.Name)
            {
              // The compound ID read from Results decides which compound is kept.
              var compID = ResultsCompound.ReadInternalCompoundID(reader);

              RemoveUnusedCompounds(localSettings, compID, application);

              var availableDoses = ResultsCompound.ReadAvailableDoses(reader);

              localSettings.FileNameInfos.Initialize(fileName, availableDoses);
              return localSettings;
            }
            else if ("ExperimentInfo" == reader.Name)
            {
              // Kept for a Settings element that may follow.
              fileInfo = FileIO.MwrFileInfoIO.Read(reader);
            }
          }
        }
      }

      return null;
    }

    // for analyzer import dialog, the settings files are saved into the same xml as the analyzer results
    internal static AnalyzerSettingsCollection ImportSettingsFromAnalyzerFile(string fileName, MultiwellSettings.enApplication application)
    {
      // Reads every experiment's settings from an analyzer file without touching results or the
      // shared collection.
      var localSettings = new AnalyzerSettingsCollection();

      using (var reader = XmlReader.Create(fileName))
      {
        while (reader.Read())
        {
          if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == "MultiwellAnalyzerResults"))
          {
            break;
          }

          if (reader.Name == "MultiwellAnalyzerResults" && reader.NodeType == XmlNodeType.Element)
          {
            localSettings.Read(reader, application);
          }
        }

        reader.Close();
      }
      return localSettings;
    }

    // there is only one compound and we don't need the others
    private static void RemoveUnusedCompounds(AnalyzerSettings mws, int compoundToKeep, MultiwellSettings.enApplication application)
    {
      // Keeps only compounds whose InternalCompoundID matches. It then removes every well not in
      // mws.Wells from each algorithm group of the application's settings. Any application other
      // than Cardio is handled as Neuro.
      mws.ExperimentSettings.Compounds.RemoveAll(c => c.InternalCompoundID != compoundToKeep);

      if (application == MultiwellSettings.enApplication.Cardio)
      {
        var cs = ((CardioSettings)mws.ApplicationSettings).AnalyzerSettings;

        foreach (var well in cs.HB2DSettings.GetWells().Where(well => !mws.Wells.Contains(well)))
        {
          cs.HB2DSettings.Remove(well);
        }

        foreach (var well in cs.HBAveragerSettings.GetWells().Where(well => !mws.Wells.Contains(well)))
        {
          cs.HBAveragerSettings.Remove(well);
        }

        foreach (var well in cs.HBDetectorSettings.GetWells().Where(well => !mws.Wells.Contains(well)))
        {
          cs.HBDetectorSettings.Remove(well);
        }

        foreach (var well in cs.QTDetectorSettings.GetWells().Where(well => !mws.Wells.Contains(well)))
        {
          cs.QTDetectorSettings.Remove(well);
        }

        foreach (var well in cs.ChannelSelectionSettings.GetWells().Where(well => !mws.Wells.Contains(well)))
        {
          cs.ChannelSelectionSettings.Remove(well);
        }

        foreach (var well in cs.MinMaxDetectorSettings.GetWells().Where(well => !mws.Wells.Contains(well)))
        {
          cs.MinMaxDetectorSettings.Remove(well);
        }
      }
      else
      {
        var ns = ((NeuroSettings)mws.ApplicationSettings).AnalyzerSettings;

        foreach (var well in ns.SpikeAnalyzerSettings.GetWells().Where(well => !mws.Wells.Contains(well)))
        {
          ns.SpikeAnalyzerSettings.Remove(well);
        }

        foreach (var well in ns.SpikeDetectorSettings.GetWells().Where(well => !mws.Wells.Contains(well)))
        {
          ns.SpikeDetectorSettings.Remove(well);
        }

        foreach (var well in ns.BurstDetectorSettings.GetWells().Where(well => !mws.Wells.Contains(well)))
        {
          ns.BurstDetectorSettings.Remove(well);
        }

        foreach (var well in ns.NetworkBurstDetectorSettings.GetWells().Where(well => !mws.Wells.Contains(well)))
        {
          ns.NetworkBurstDetectorSettings.Remove(well);
        }

        foreach (var well in ns.ChannelSelectionSettings.GetWells().Where(well => !mws.Wells.Contains(well)))
        {
          ns.ChannelSelectionSettings.Remove(well);
        }
      }
    }

    #endregion


    #region Results files

    // Removes each well from the result doses that are not part of the well's dilution series.
    // Returns true if none of the wells has any dose.
    private bool RemoveNonExistingDosesFromResults(ExperimentIdentifier exp)
    {
      // Example: a well whose series holds D1 and D2, while results hold D1, D2 and D3, loses its
      // D3 entry. The result is true only if every well's series is empty, and also when the
      // experiment has no wells.
      var hasNoDoses = true;

      // remove doses with no time ranges
      foreach (var well in settings[exp].Wells)
      {
        var series = settings[exp].ExperimentSettings.Compounds[0].WellSeries(well.ID);

        hasNoDoses &= series.Count == 0;

        // A copy of the labels, so the set can be reduced without touching results.Doses.
        var rDoses = new HashSet<string>(results.Doses.Keys.ToList());

        rDoses.ExceptWith(series.GetLabels());

        foreach (var dose in rDoses)
        {
          // check to remove single wells from doses
          if (results.Contains(dose, well))
          {
            results.RemoveWell(well, dose);
          }
        }
      }

      return hasNoDoses;
    }

    // Called for all imports -> needs to removed obsolete wells also from ResultCompound
    // Removes wells from analysis and results if the wells don't exist in the raw data. Neither RawDataSource nor
    // SelectedChannels must be saved in the analysis files. Therefore the wells to be analyzed are specified by the raw data 
    // GroupDefinitionSegment which will be saved as a string in the analysis file and for which it is comparted against the layout of the raw data file.
    private void RemoveMissingWellsByRawDataFile(string fileName, ExperimentIdentifier compID)
    {
      // Opens the raw data file and copies its conversion factor, signal exponent and tick into
      // the data source settings. It then removes every well whose number is not a group in the
      // first analog stream: first the settings wells, which also leave results and the compound's
      // well IDs, then any compound well IDs still left. Files without electrode data are closed
      // and left unchanged.
      var fr = new FileIO.AnalogFileReader();

      fr.FileOpen(fileName);

      if (!fr.HasElectrodeData())
      {
        fr.FileClose();
        return;
      }

      // Change MwrFileInfo according to rawDataFile --> Referenced objects are shared between algorithms --> update DataSourceSettings before the waveforms!
      settings[compID].DataSourceSettings.SetConversionFactor(fr.GetConversionFactor());
      settings[compID].DataSourceSettings.SignalExponent = fr.GetSignalExponent();
      settings[compID].DataSourceSettings.SetTick(fr.GetTick());

      // get well IDs from raw data file
      var wellIDs = fr.GetAnalogStreams().Values.First().Entities.GetGroupIDs();

      // find wells in stored information that don't exist as well
      var missingWellIds = new List<WellIdentifier>();

      // Missing wells are collected first and removed afterwards, so the well list is not changed
      // while it is enumerated.
      foreach (var wellId in settings[compID].Wells)
      {
        if (!wellIDs.Contains(wellId.ID))
        {
          missingWellIds.Add(wellId);
        }
      }

      // remove wells from well lists
      foreach (var wellId in missingWellIds)
      {
        results.RemoveWell(wellId);
        settings[compID].Wells.Remove(wellId);
        settings[compID].ExperimentSettings.Compounds[0].WellIDs.Remove(wellId.ID);
      }

      // The second pass catches compound wells that are not in the settings' well list.
      var compoundWellIds = settings[compID].ExperimentSettings.Compounds[0].WellIDs.ToList();

      foreach (var wellId in compoundWellIds)
      {
        if (!wellIDs.Contains(wellId))
        {
          settings[compID].ExperimentSettings.Compounds[0].RemoveWell(wellId);
          var wellIdent = new WellIdentifier(compID.ExperimentGuid, wellId);

          if (settings[compID].Wells.Contains(wellIdent))
          {
            settings[compID].Wells.Remove(wellIdent);
          }
        }
      }

      fr.FileClose();
    }

    // updates streaming info about stimulation. If the value was previously false it may be updated to true
    internal void ReadStimulationTimestampsFromRawDataFile(string fileName, AnalyzerSettings set)
    {
      // if stimulation timestamps should only be read from the header there is no need to open the raw data file
      if (set.RawDataSource == AnalyzerSettings.enDataSource.Cardio2D)
      {
        // Cardio2D sources return without opening the file.
        return;
      }

      // Reads electrical and LED stimulation timestamps into set.TriggerTimeStamps. Electrical
      // ones are used only if a stimulated well is analyzed; otherwise an existing list is kept
      // and a missing one becomes empty. Each LED's timestamps go to its own source (Led0 to Led2)
      // and to the combined LED list, which is rebuilt. Every LED's source ends up with at least
      // an empty list.
      var fr = new FileIO.AnalogFileReader();

      fr.FileOpen(fileName);

      if (!fr.HasElectrodeData())
      {
        fr.FileClose();
        return;
      }

      var rawDataReader = new FileIO.RawDataReader(settings, fr);

      rawDataReader.ReadStimulationTimestamps(set);
      rawDataReader.ReadLedStimulationTimestamps(set);

      // if wells with electrical stimulation are analyzed add electrical stimulation timestamps as trigger
      if (GetWellsWithElectricalStimulation(set).Intersect(set.Wells.Select(x => x.ID)).Any())
      {
        set.TriggerTimeStamps[enAnalysisTriggerSource.ElectricalStimulation] = rawDataReader.StimulationTimestamps;
      }
      // otherwise ignore electical stimulation timestamps in spike raster analysis
      else
      {
        if (!set.TriggerTimeStamps.ContainsKey(enAnalysisTriggerSource.ElectricalStimulation))
        {
          set.TriggerTimeStamps[enAnalysisTriggerSource.ElectricalStimulation] = new List<long>();
        }
      }

      // update led trigger timestamps: the reader holds those of all the experiment's recordings,
      // so the LED lists are filled anew rather than extended
      set.TriggerTimeStamps[enAnalysisTriggerSource.LedStimulation] = new List<long>();

      // Every LED defined in the stimulator settings is processed, whether or not the reader has
      // timestamps for it.
      foreach (var led in set.ApplicationSettings.LedStimulatorSettings.LedStimulator.Leds)
      {
        var triggerSource = GetTriggerSourceForLed(set, led.ID);

        // Timestamps are used only if the reader has them for this LED and at least one of the
        // LED's active wells is analyzed.
        if (rawDataReader.LedStimulationTimestamps.ContainsKey(led.ID) && set.ApplicationSettings.LedStimulatorSettings.StimulusDefinition.ActiveWells.ContainsKey(led.ID))
        {
          if (set.ApplicationSettings.LedStimulatorSettings.StimulusDefinition.ActiveWells[led.ID].Intersect(set.Wells.Select(x => x.ID)).Any())
          {
            if (triggerSource != enAnalysisTriggerSource.LedStimulation)
            {
              // An LED with its own source replaces that source's list with the first item of each
              // timestamp pair.
              set.TriggerTimeStamps[triggerSource] = rawDataReader.LedStimulationTimestamps[led.ID].Select(x => x.Item1).ToList();
            }
            else
            {
              // An LED without its own source appends straight into the combined list.
              set.TriggerTimeStamps[triggerSource].AddRange(rawDataReader.LedStimulationTimestamps[led.ID].Select(x => x.Item1).ToList());
            }

            // Several LEDs append here in turn, so the combined list is sorted once after the
            // loop. An LED without a source of its own was added to the combined list above.
            if (triggerSource != enAnalysisTriggerSource.LedStimulation)
              set.TriggerTimeStamps[enAnalysisTriggerSource.LedStimulation].AddRange(set.TriggerTimeStamps[triggerSource]);
          }
        }

        if (!set.TriggerTimeStamps.ContainsKey(triggerSource))
        {
          set.TriggerTimeStamps[triggerSource] = new List<long>();
        }
      }

      set.TriggerTimeStamps[enAnalysisTriggerSource.LedStimulation].Sort();

      rawDataReader.Dispose();
      fr.FileClose();
    }

    // Returns IDs of channel with electrical stimulation
    private List<int> GetWellsWithElectricalStimulation(AnalyzerSettings set)
    {
      // Collects the electrodes of both stimulation patterns, maps each to its well through the
      // plate, skips electrodes without a well and returns the distinct well IDs.
      var electrodes = new List<int>();

      electrodes.AddRange(set.ApplicationSettings.StimulatorSettings.StimulationElectrodeIDsDefinedPattern);
      electrodes.AddRange(set.ApplicationSettings.StimulatorSettings.StimulationElectrodeIDsInvertedPattern);

      return electrodes.Select(x => set.Plate.GetWell(x)).Where(x => x != null).Select(x => x.ID).Distinct().ToList();
    }

    /// <summary>
    /// Maps LED ID 0, 1 and 2 to Led0, Led1 and Led2. Any other ID, or an LED that is not found,
    /// uses the combined LedStimulation source, which ReadStimulationTimestampsFromRawDataFile
    /// appends to.
    /// </summary>
    private enAnalysisTriggerSource GetTriggerSourceForLed(AnalyzerSettings set, int ledID)
    {
      var led = set.ApplicationSettings.LedStimulatorSettings.LedStimulator.GetLedInfo(ledID);

      if (led != null)
      {
        switch (led.ID)
        {
          case 0: return enAnalysisTriggerSource.Led0;
          case 1: return enAnalysisTriggerSource.Led1;
          case 2: return enAnalysisTriggerSource.Led2;
        }
      }

      return enAnalysisTriggerSource.LedStimulation;
    }

    // Remove electrodes not available from Plate layout when rawData(offline analysis) is used.
    private void RemoveNonExistingChannelsFromPlate(ExperimentIdentifier compID)
    {
      // Acts only for raw data source Multiwell. An electrode is removed from its plate well when
      // its channel is missing from the output stream while its well number is still a group
      // there; electrodes whose well is absent from the stream are kept.
      if (settings[compID].RawDataSource != AnalyzerSettings.enDataSource.Multiwell)
      {
        return;
      }

      // find electrodes in Plate without available wells in streaming info
      foreach (var channel in settings[compID].Plate.Wells.Values.SelectMany(x => x.RecordingElectrodes).Select(x => x.ChannelID).ToList())
      {
        //on case of the streaming info that well is not available, remove the problematic electrode. This is the situation when in the device setup the group was changed by the user
        //e.g. group number lost or generated from the electrode id. If a new SensorArchitect is used (layout file with group definitions are used) group definitions might get changes as well.

        //as the stream does NOT contain that channel anymore, it has been regrouped
        var electrodeInfo = settings[compID].Plate.GetElectrode(channel);

        // The channels were copied with ToList, so electrodes can be removed from
        // RecordingElectrodes during the loop.
        if (!settings[compID].DataSourceSettings.OutputStreamElectrodeData.Entities.Contains(channel) && settings[compID].DataSourceSettings.OutputStreamElectrodeData.Entities.GetGroupIDs().Contains(electrodeInfo.WellID))
        {
          //remove the electrode from the well from plate info
          settings[compID].Plate.Wells[electrodeInfo.WellID].RecordingElectrodes.Remove(electrodeInfo);
        }
      }
    }
    #endregion
  }
}
