/*
 * Imports Cardio2D recordings into the multiwell analyzer. For each result file it finds the
 * sibling raw data, average (cutout) and settings files by swapping extensions. It rejects the
 * file unless the raw data magic is "Cardio2D" and the settings and raw data GUIDs match, then
 * converts the Cardio2D settings into AnalyzerSettings stored under that GUID. Results go into the
 * shared ResultsCompound in two passes over the dilution series: first dose, well, segment and
 * channel entries, then peaks and QT intervals. Each file is reported through SignalFileImported,
 * and each batch through SignalFileImportFinished with the analyses still to run.
 */
namespace Branelor.Multiwell.AnalyzerNodes.Cardio
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows.Forms;
  using System.Xml;
  using WelviNia;
  using Branelor.CardioFileIO;
  using Branelor.RawDataFileIO;
  using ImportDialog;
  using Results;
  using Report;
  using Settings;
  using Settings.Cardio;
  using Settings.Cardio.Algorithm.MinMaxDetector;
  using Settings.ChannelSelection;
  using Settings.RawData;
  using Utilities;
  using Xpress.Settings;
  using Xpress.Settings.Experiment;
  using Tools = Branelor.Tools;
  using TimeRangeBC = Branelor.Multiwell.Report.TimeRange;
  using WellIdentifierMW = Utilities.WellIdentifier;
  using InfoWellBC = GalmeNex.InfoWell;

  /// <summary>
  /// Import node for Cardio2D data; every experiment it creates holds a single well and is written
  /// into the results and settings collections handed to the base class.
  /// </summary>
  public class Cardio2DImportNode : BaseImportNode
  {
    /// <summary>
    /// Stored as given by the constructor, with no null check.
    /// </summary>
    private IAverageProvider averageReader;

    public Cardio2DImportNode(ResultsCompound results, AnalyzerSettingsCollection settings, IAverageProvider averageReader)
      : base(results, settings)
    {
      this.averageReader = averageReader;
    }

    /// <summary>
    /// Imports result files by name. Exceptions are not caught here, and the failure list passed on
    /// is always empty. Files that yield InvalidID (wrong magic, missing settings, GUID mismatch)
    /// are simply left out of the dictionary.
    /// </summary>
    public override async Task ImportFilesAsync(IEnumerable<string> fileNames)
    {
      var experimentDict = new Dictionary<ExperimentIdentifier, ImportAnalysisInfos>();
      foreach (var resultFile in fileNames)
      {
        // Only the extension changes, so the raw data and average files must share the result
        // file's folder and base name.
        var rawDataFile = Path.ChangeExtension(resultFile, RawDataFile.Extension);
        var cutoutFile = Path.ChangeExtension(resultFile, AverageFile.Extension);
        
        var exp = await this.ImportCardio2DFileAsync(resultFile, cutoutFile, rawDataFile);

        if (exp != ExperimentIdentifier.InvalidID)
        {
          // Two files with the same raw data GUID map to the same key, and the later entry
          // replaces the earlier one. The set merged in marks the Axonal, Cardio and
          // Cardio2DBursts analyses as still missing.
          experimentDict[exp] = new ImportAnalysisInfos(enAnalysisTriggerSource.None, enAnalysisTriggerSource.None);
          experimentDict[exp].MissingAnalysis.UnionWith(this.GetMissingAnalyses());
        }
      }
      this.SignalFileImportFinished(experimentDict, new List<(ExperimentInfo experiment, string error)>());
    }

    public override async Task ImportFilesAsync(HashSet<ExperimentInfo> experiments)
    {
      // Each call replaces the token source held in the base field cts.
      this.cts = new CancellationTokenSource();
      var experimentDict = new Dictionary<ExperimentIdentifier, ImportAnalysisInfos>();
      var failed = new List<(ExperimentInfo experiment, string error)>();
      foreach (var exp in experiments)
      {
        // A failing experiment is recorded with its exception message, and the loop goes on with
        // the next one.
        try
        {
          var exps = await this.ImportCardio2DFileAsync(exp.ResultFile, exp.CutoutFile, exp.RawDataFile);

          if (exps != ExperimentIdentifier.InvalidID)
          {
            experimentDict[exps] = new ImportAnalysisInfos(enAnalysisTriggerSource.None, enAnalysisTriggerSource.None);
            experimentDict[exps].MissingAnalysis.UnionWith(this.GetMissingAnalyses());
          }
        }
        catch (Exception e)
        {
          failed.Add((exp, e.Message));
        }
      }
      this.SignalFileImportFinished(experimentDict, failed);
    }

    /// <summary>
    /// Builds a new three-entry set on each call, so no caller can alter another's set.
    /// </summary>
    private HashSet<Results.Results.enResultsInput> GetMissingAnalyses()
    {
      return new HashSet<Results.Results.enResultsInput>()
      {
        Results.Results.enResultsInput.Axonal,
        Results.Results.enResultsInput.Cardio,
        Results.Results.enResultsInput.Cardio2DBursts,
      };
    }

    /// <summary>
    /// Imports one Cardio2D experiment and returns its id, or InvalidID. The order is fixed: the
    /// settings are parsed before the results because ResultsIO is built from them.
    /// TransferSettings must also run before any settings[exp] lookup, since it registers the
    /// entry.
    /// </summary>
    private async Task<ExperimentIdentifier> ImportCardio2DFileAsync(string resultFile, string cutoutFile, string rawDataFile)
    {
      // The settings file name comes from the raw data file name, not from the result file.
      var settingsFile = Path.ChangeExtension(rawDataFile, SettingsFile.Extension);

      // This dispatcher only reads the file info. A file whose magic differs is rejected without a
      // message box, unlike the two checks below.
      var dispatcher = (DispatcherBase) new Dispatcher();
      RawDataFileIO.InfoFile rawDataInfo = dispatcher.GetFileInfo(rawDataFile);

      if (rawDataInfo.Magic != "Cardio2D")
      {
        return ExperimentIdentifier.InvalidID;
      }

      if (!File.Exists(settingsFile))
      {
        var caption = "Missing Settings File";
        MessageBox.Show("The settings file \n\n" + settingsFile + "\n\nis missing.", caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return ExperimentIdentifier.InvalidID;
      }

      DispatcherBase rawDataFile2D;
      // Raw data versions below 5 use RawDataDispatcher; version 5 and up use Dispatcher with
      // FileMagic set before FileOpen. Only the header GUID is needed, so the file is closed right
      // after.
      if (rawDataInfo.Version < 5)
      {
        rawDataFile2D = (DispatcherBase) new RawDataDispatcher();
      }
      else
      {
        rawDataFile2D = (DispatcherBase) new Dispatcher();
        ((Dispatcher) rawDataFile2D).FileMagic = RawDataFile.Magic;
      }
      
      rawDataFile2D.FileOpen(rawDataFile);
      var rawGuid = rawDataFile2D.FileHeader.Guid;
      rawDataFile2D.FileClose();

      // The settings file must carry the same GUID as the raw data header. Otherwise settings and
      // data could come from different recordings. When FileGUID finds no settings file it returns
      // an all-zero GUID, which cannot pass this check.
      // On success the raw data header GUID becomes the experiment id.
      if (FileGUID(settingsFile) != rawGuid)
      {
        var caption = "Wrong File ID";
        MessageBox.Show("The settings file \n\n" + settingsFile + "\n\ncontains a different GUID than the raw data file \n\n" + rawDataFile, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return ExperimentIdentifier.InvalidID;
      }

      var settings2D = await OpenSettingsFile(settingsFile);
      var results2D = await this.OpenResultsFile(resultFile, settings2D);
      // The experiment id is the raw data header GUID with both further indices zero.
      var exp = new ExperimentIdentifier(rawGuid, 0, 0);
      // If an experiment with this GUID is already registered, TransferSettings keeps the existing
      // entry, and all later steps use those older settings.
      this.TransferSettings(exp, settings2D, resultFile);
      var wellID = GetWellID(settings2D.MEA.MEAID, settings[exp].Plate, exp);
      // Compounds[0] is the single compound built by TransferExperimentSettings. The structure is
      // built before ReadResults, which fills it.
      this.InitializeResultsStructure(results2D, settings[exp].Plate, wellID, settings[exp].ExperimentSettings.Compounds[0].DilutionSeries);
      settings[exp].FileNameInfos.Initialize(resultFile, settings[exp].ExperimentSettings.Compounds[0].DilutionSeries.GetLabels());
      settings[exp].FileNameInfos.SetRawDataFileNames(rawDataFile);

      if (File.Exists(rawDataFile))
      {
        // The spectral filter step runs after GetDataSourceInfoFromRawDataFile because it reads
        // the data source settings as they stand after that call.
        this.GetDataSourceInfoFromRawDataFile(rawDataFile, exp, true);
        this.SetSpectralFilterSettings(exp);
      }

      this.ReadResults(results2D, settings[exp].Plate, wellID, settings[exp].ExperimentSettings.Compounds[0].DilutionSeries, exp);
      settings[exp].FileNameInfos.SetResultFileNames(resultFile);
      settings[exp].FileNameInfos.SetCutoutFileNames(cutoutFile);

      // The cutout (average) file is optional; without it no averages are imported.
      if (File.Exists(cutoutFile))
      {
        this.ImportCutoutFile(cutoutFile, exp);
      }
      // The signals are raised only after settings, results and file names are all in place.
      settings.SignalExperimentAdded(exp);
      this.SignalFileImported(resultFile, exp);

      return exp;
    }

    /// <summary>
    /// Parsing runs on the thread pool; any exception from the reader surfaces at the await.
    /// </summary>
    private static async Task<Branelor.CardioFileIO.SettingsMEA> OpenSettingsFile(string fileName)
    {
      var settings2D = new Branelor.CardioFileIO.SettingsMEA();
      await Task.Run(() => ReadSettingsFile(fileName, settings2D));
      return settings2D;
    }

    /// <summary>
    /// After r.Read, IsStartElement moves the reader to the root element so its Version attribute
    /// can be read. A missing attribute counts as version 1, which is read with ReadPreV3; any
    /// higher version uses Read. A non-numeric value makes int.Parse throw.
    /// </summary>
    private static void ReadSettingsFile(string fileName, SettingsMEA settings2D)
    {
      var xmlSettings = new XmlReaderSettings();
      using (var r = XmlReader.Create(fileName, xmlSettings))
      {
        r.Read();
        r.IsStartElement();
        var version = 1;
        if (r.GetAttribute("Version") != null)
        {
          version = int.Parse(r.GetAttribute("Version"));
        }
        if (version > 1)
        {
          settings2D.Read(r);
        }
        else
        {
          settings2D.ReadPreV3(r);
        }
      }
    }

    /// <summary>
    /// Settings are rebuilt from the file next to fileName that has the same base name and the
    /// SettingsFile extension. No experiment is registered and no results are read.
    /// </summary>
    internal static async Task<AnalyzerSettings> ReadSettingsFromCardio2DFile(string fileName)
    {
      // For example, a file name ending in run1 plus any extension yields the same folder with
      // run1, a dot and SettingsFile.Extension.
      var baseFileName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
      return TransferSettings(await OpenSettingsFile(baseFileName + "." + SettingsFile.Extension), baseFileName);
    }

    /// <summary>
    /// The results reader is constructed from the parsed settings and reads its file on the thread
    /// pool.
    /// </summary>
    private async Task<ResultsIO> OpenResultsFile(string fileName, SettingsMEA settings2D)
    {
      var results2D = new ResultsIO(settings2D);
      await Task.Run(() => results2D.Read(fileName));
      return results2D;
    }

    /// <summary>
    /// Builds the AnalyzerSettings for one experiment and registers it under exp unless it is
    /// already present. DataSourceSettings is set before the raw data and cardio settings because
    /// both read tick and conversion factor from it. ExperimentSettings must exist before
    /// ReadOutDosesToRecordings edits its first compound.
    /// </summary>
    private void TransferSettings(ExperimentIdentifier exp, SettingsMEA settings2D, string resultFileName)
    {
      var settings = new AnalyzerSettings(MultiwellSettings.enApplication.Analyzer2D);
      settings.RawDataSource = AnalyzerSettings.enDataSource.RawDataFile;

      settings.ExperimentID = exp;
      settings.Plate = TransferPlateLayout(settings2D.MEA);
      var wellID = GetWellID(settings2D.MEA.MEAID, settings.Plate, settings.ExperimentID);
      settings.Wells = new List<WellIdentifierMW>() { wellID };
      
      settings.DataSourceSettings = TransferDataSourceSettings(settings2D.DataSource);
      settings.LabBook = TransferLabBook(settings2D.LabBook);
      // The result file's base name becomes the compound ID when the lab book names no compound.
      var baseFileName = Path.GetFileNameWithoutExtension(resultFileName);

      settings.ExperimentSettings = TransferExperimentSettings(settings2D.Experiment, settings2D.LabBook, settings.Plate, baseFileName);
      settings.RawDataSettings = TransferRawDataSettings(settings.DataSourceSettings, settings.Plate, settings.ExperimentID);
      settings.ApplicationSettings = TransferCardioSettings(settings2D.Analyze, settings.DataSourceSettings, settings.Plate, settings.ExperimentID);

      ReadOutDosesToRecordings(settings2D.Experiment, settings.ExperimentSettings.Compounds[0]);
      
      if (!this.settings.ContainsKey(exp))
      {
        this.settings.Add(exp, settings);
      }
    }

    /// <summary>
    /// Same conversion as the instance overload, but the experiment id comes from the settings
    /// file's Environment GUID, and the result is returned instead of being registered.
    /// </summary>
    private static AnalyzerSettings TransferSettings(SettingsMEA settings2D, string fileName)
    {
      var settings = new AnalyzerSettings(MultiwellSettings.enApplication.Analyzer2D);
      settings.RawDataSource = AnalyzerSettings.enDataSource.RawDataFile;

      settings.ExperimentID = new ExperimentIdentifier(settings2D.Environment.Guid, 0, 0);
      settings.Plate = TransferPlateLayout(settings2D.MEA);
      var wellID = GetWellID(settings2D.MEA.MEAID, settings.Plate, settings.ExperimentID);
      settings.Wells = new List<WellIdentifierMW>() { wellID };

      settings.DataSourceSettings = TransferDataSourceSettings(settings2D.DataSource);
      settings.LabBook = TransferLabBook(settings2D.LabBook);
      var baseFileName = Path.GetFileNameWithoutExtension(fileName);

      settings.ExperimentSettings = TransferExperimentSettings(settings2D.Experiment, settings2D.LabBook, settings.Plate, baseFileName);
      settings.RawDataSettings = TransferRawDataSettings(settings.DataSourceSettings, settings.Plate, settings.ExperimentID);
      settings.ApplicationSettings = TransferCardioSettings(settings2D.Analyze, settings.DataSourceSettings, settings.Plate, settings.ExperimentID);

      ReadOutDosesToRecordings(settings2D.Experiment, settings.ExperimentSettings.Compounds[0]);

      return settings;
    }

    /// <summary>
    /// Folds the 1-based MEAID into the well numbers 1..WellCount. With 24 wells: MEAID 1 gives 1,
    /// 24 gives 24, and 25 gives (24 % 24) + 1 = 1.
    /// </summary>
    private static WellIdentifierMW GetWellID(int meaID, InfoPlate plate, ExperimentIdentifier exp)
    {
      return new WellIdentifierMW(exp.ExperimentGuid, (meaID - 1) % plate.WellCount + 1);
    }

    /// <summary>
    /// SignalExponent is fixed at -9. Tick and conversion factor go through their setters rather
    /// than direct assignment.
    /// </summary>
    private static DataSourceSettings TransferDataSourceSettings(PropertyDataSource set2D)
    {
      var set = new DataSourceSettings();

      set.ADCBits = set2D.Resolution;
      set.SerialNumber = set2D.SerialNumber;
      set.SignalExponent = -9;
      set.SetConversionFactor(set2D.ConversionFactor);
      set.SetTick(set2D.Tick);

      return set;
    }

    /// <summary>
    /// Copies the lab book fields one to one under the multiwell names; for example, Species
    /// becomes CellLineName and Company becomes Institution.
    /// </summary>
    private static LabBook TransferLabBook(PropertyLabBook setLabBook)
    {
      return new LabBook()
      {
        CellCultureAgeString = setLabBook.Age,
        Notes = setLabBook.Comment,
        Institution = setLabBook.Company,
        Lab = setLabBook.Department,
        Director = setLabBook.Director,
        Operator = setLabBook.Operator,
        Scientist = setLabBook.Scientist,
        CellLineName = setLabBook.Species,
        StudyID = setLabBook.StudyID
      };
    }

    /// <summary>
    /// Builds one compound with a dilution series for every plate well. For a compound application,
    /// a zero first and/or last entry of Series marks a control recording and is removed from the
    /// doses. For example, {0, 10, 100, 0} gives doses {10, 100} with control at both start and
    /// end. Any other experiment type gets a single control-and-recovery series.
    /// </summary>
    private static ExperimentSettings TransferExperimentSettings(PropertyExperiment setExperiment, PropertyLabBook labBook, InfoPlate plate, string baseFileName)
    {
      var set = new ExperimentSettings();

      var compound = new Compound(0);
      // An empty lab book compound falls back to the file base name for the ID, while CompoundName
      // stays empty.
      compound.CompoundID = labBook.Compound.Length > 0 ? labBook.Compound : baseFileName;
      compound.CompoundName = labBook.Compound;
      compound.UseDefaultSeries = false;

      if (setExperiment.Experiment == enExperiment.CompoundApplication)
      {
        var hasControlRecordingAtStart = false;
        var hasControlRecordingAtEnd = false;

        var doses = new List<long>(setExperiment.Series);

        if (setExperiment.Series[0] == 0)
        {
          hasControlRecordingAtStart = true;
          doses.RemoveAt(0);
        }
        // The length test keeps a one-entry series {0} from counting as both start and end
        // control; it gives an empty dose list with control at start only.
        if (setExperiment.Series[setExperiment.Series.Length - 1] == 0 && setExperiment.Series.Length > 1)
        {
          hasControlRecordingAtEnd = true;
          doses.RemoveAt(doses.Count - 1);
        }

        var dilutionSeries = new DilutionSeries(doses, hasControlRecordingAtStart, hasControlRecordingAtEnd, Utilities.DilutionSeries.enSeriesType.Pharmacological);
        compound.AddWells(plate.Wells.Keys, dilutionSeries);
      }
      else
      {
        compound.AddWells(plate.Wells.Keys, new DilutionSeries(DilutionSeries.ControlLabel, Utilities.DilutionSeries.enSeriesType.ControlAndRecovery));
      }

      set.Compounds.Add(compound);
      // Phases share one timing: analysis starts at 0 and spans the whole timer duration as a full
      // test phase.
      set.CumulativeDilutionSeries = true;
      set.HasCommonPhaseTiming = true;
      set.CommonPhaseTiming.TestPhaseAnalysisStart = 0;
      set.CommonPhaseTiming.TestPhaseAnalysisDuration = setExperiment.TimerDuration;
      set.CommonPhaseTiming.AnalysisInTestPhase = ExperimentSettings.enAnalysisInTestPhase.FullPhase;
      set.CommonPhaseTiming.HasWashInPhase = setExperiment.ExperimentWithApplyPhase;

      return set;
    }

    /// <summary>
    /// Maps the Cardio2D layout to the plate layout with the same name. Any other layout throws
    /// FieldAccessException, which ends the import of that file.
    /// </summary>
    private static InfoPlate TransferPlateLayout(PropertyMEA setMea)
    {
      InfoPlate.enPlateLayout plateType;
      switch (setMea.Layout)
      {
        case enLayout.MEA24:
          plateType = InfoPlate.enPlateLayout.MEA24;
          break;

        case enLayout.MEA48:
          plateType = InfoPlate.enPlateLayout.MEA48;
          break;

        case enLayout.MEAMx:
          plateType = InfoPlate.enPlateLayout.MEAMx;
          break;

        case enLayout.CytoView48:
          plateType = InfoPlate.enPlateLayout.CytoView48;
          break;

        case enLayout.CytoView96:
          plateType = InfoPlate.enPlateLayout.CytoView96;
          break;

        case enLayout.HD1024:
          plateType = InfoPlate.enPlateLayout.HD1024;
          break;

        case enLayout.HD4096:
          plateType = InfoPlate.enPlateLayout.HD4096;
          break;

        default:
          throw new FieldAccessException("Invalid Cardio2D layout file.");
      }

      var plate = new InfoPlate();
      plate.Initialize(plateType);

      return plate;
    }

    /// <summary>
    /// Every well of the plate gets channel selection, HB2D, averager, HB detector, QT detector and
    /// min-max settings. The detector parameters all come from the analysis of the first recording
    /// ID only.
    /// </summary>
    private static CardioSettings TransferCardioSettings(PropertyAnalyze setAnalysis, DataSourceSettings dataSourceSettings, InfoPlate plate, ExperimentIdentifier exp)
    {
      var cardioSettings = new CardioSettings(true);
      var set = cardioSettings.AnalyzerSettings;
      var tick = dataSourceSettings.Tick;
      var conversionFactor = dataSourceSettings.ConversionFactor;

      var recIDs = setAnalysis.GetRecordingIDs();
      var analysis = setAnalysis.GetRecording(recIDs[0]);

      set.MinMaxDetectorSettings.Plate = plate;
      set.SetExperimentGuid(exp.ExperimentGuid);

      foreach (var w in plate.Wells)
      {
        var wellID = new WellIdentifierMW(exp.ExperimentGuid, w.Key);
        
        set.ChannelSelectionSettings.Add(wellID, new CardioOfflineChannelSelectionAlgorithmSettings(w.Key));
        set.ChannelSelectionSettings.AlgorithmSettings[wellID].ModifySetting<int>("SignalExponent", -9);
        // The 100 µV minimum Na peak amplitude is converted to the same -9 exponent set as
        // SignalExponent just above.
        set.ChannelSelectionSettings.AlgorithmSettings[wellID].ModifySetting<long>(nameof(CardiacElectrodeSelectionAlgorithm.MinNaPeakAmplitude), Tools.Convert.Voltage("100 µV", -9));
        set.ChannelSelectionSettings.AlgorithmSettings[wellID].ModifySetting<bool>(nameof(CardiacElectrodeSelectionAlgorithm.AutoUpdateSelection), true);

        set.HB2DSettings.Add(wellID, TransferHB2DSettings(analysis, wellID.ID, tick));
        set.HBAveragerSettings.Add(wellID, TransferAveragerSettings(analysis, wellID.ID, tick, conversionFactor));
        set.HBDetectorSettings.Add(wellID, TransferHBDetectorSettings(analysis, wellID.ID, tick, conversionFactor));
        set.QTDetectorSettings.Add(wellID, TransferQTDetectorSettings(analysis, wellID.ID, tick, conversionFactor));
        set.MinMaxDetectorSettings.Add(wellID, new AverageMinMaxAlgorithmSettings(wellID.ID, tick, conversionFactor, -9, plate));
      }

      return cardioSettings;
    }

    /// <summary>
    /// PropagationTimeMax from the file becomes the maximum propagation time here.
    /// </summary>
    private static Branelor.Multiwell.Settings.Cardio.HB2DAlgorithmSettings TransferHB2DSettings(PropertyAnalyzeRecording prop2D, int id, long tick)
    {
      var set2D = new HB2DAlgorithmSettings(id, tick);
      set2D.MinimumClusterChannels = prop2D.MinimumClusterChannels;
      set2D.PropagationTime = prop2D.PropagationTimeMax;
      return set2D;
    }

    private static Branelor.Multiwell.Settings.Cardio.HBAveragerAlgorithmSettings TransferAveragerSettings(PropertyAnalyzeRecording propAvg, int id, long tick, long conversionFactor)
    {
      var setAvg = new HBAveragerAlgorithmSettings(id, tick, conversionFactor);
      setAvg.PreInterval = propAvg.AveragePreHBInterval;
      setAvg.PostInterval = propAvg.AveragePostHBInterval;
      return setAvg;
    }

    /// <summary>
    /// DetectStdDevFactor feeds the signal-defined threshold and DetectFixedThreshold the
    /// user-defined one; the exponent is fixed at -9.
    /// </summary>
    private static Branelor.Multiwell.Settings.Cardio.HBDetectorAlgorithmSettings TransferHBDetectorSettings(PropertyAnalyzeRecording propHB, int id, long tick, long conversionFactor)
    {
      var set = new HBDetectorAlgorithmSettings(id, tick, conversionFactor);
      set.DeadTime = propHB.DetectDeadTime;
      set.DetectSearchInterval = propHB.DetectSearchInterval;
      set.HBDetectMode = propHB.HBDetectMode;
      set.HBMinMaxMode = propHB.HBMinMaxMode;
      set.HBTimeStampType = propHB.HBTimeStampType;
      set.MaxRiseTime = propHB.DetectMaxRiseTime;
      set.MinRiseTime = propHB.DetectMinRiseTime;
      set.SignalDefinedThreshold = propHB.DetectStdDevFactor;
      set.SignalExponent = -9;
      set.UserDefinedThreshold = propHB.DetectFixedThreshold;
      return set;
    }

    /// <summary>
    /// TDetectorDiffNeighbours feeds NoiseSuppression; the search start and stop offsets are copied
    /// unchanged.
    /// </summary>
    private static Branelor.Multiwell.Settings.Cardio.QTDetectorAlgorithmSettings TransferQTDetectorSettings(PropertyAnalyzeRecording propQT, int id, long tick, long conversionFactor)
    {
      var set = new QTDetectorAlgorithmSettings(id, tick, conversionFactor);
      set.InterPeakNoiseTime = propQT.TDetectorNoiseTime;
      set.MinPeakDuration = propQT.TDetectorMinPeakDuration;
      set.NoiseSuppression = propQT.TDetectorDiffNeighbours;
      set.PeakFactor = propQT.TDetectorPeakFactor;
      set.SearchIntervalStartOffset = propQT.TDetectorSearchStart;
      set.SearchIntervalStopOffset = propQT.TDetectorSearchStop;
      set.TDetectionMode = propQT.TDetectorDetectionMode;
      set.SignalExponent = -9;
      return set;
    }

    /// <summary>
    /// For each plate well, the identifier returned by TimeSegmentFilterSettings.Add is reused as
    /// the spectral filter key, so both settings share the same well keys.
    /// </summary>
    private static Branelor.Multiwell.Settings.RawData.RawDataSettings TransferRawDataSettings(DataSourceSettings dataSourceSettings, InfoPlate plate, ExperimentIdentifier exp)
    {
      var tick = dataSourceSettings.Tick;
      var set = new Branelor.Multiwell.Settings.RawData.RawDataSettings();
      set.SetExperimentGuid(exp.ExperimentGuid);

      foreach (var element in plate.Wells)
      {
        var wellIDBC = set.TimeSegmentFilterSettings.Add(element.Key, new TimeSegmentAnalysisSettings(element.Key, tick));
        set.SpectralFilterSettings.Add(wellIDBC, new SpectralFilterAlgorithmSettings(wellIDBC.ID, tick));
      }

      return set;
    }

    /// <summary>
    /// Runs over the experiment's registered wells, which TransferSettings sets to the single
    /// imported well.
    /// </summary>
    private void SetSpectralFilterSettings(ExperimentIdentifier exp)
    {
      foreach (var wellID in settings[exp].Wells)
      {
        SetSpectralFilterSettings(settings[exp].RawDataSettings, wellID, settings[exp].DataSourceSettings);
      }
    }

    /// <summary>
    /// All three filters are switched off. Frequencies, orders and family types are still filled in
    /// from the well's first output stream, so they are ready if a filter is later enabled. A value
    /// of -1 means unset and falls back to a default: high pass 1 with order 2, low pass 3500 with
    /// order 4. A filter type that does not parse, case-insensitively, becomes Butterworth.
    /// </summary>
    private void SetSpectralFilterSettings(RawDataSettings rawDataSet, WellIdentifierMW wellID, DataSourceSettings dataSourceSettings)
    {
      var spectralSet = rawDataSet.SpectralFilterSettings.AlgorithmSettings;
      spectralSet[wellID].HighPassActive = false;
      spectralSet[wellID].LowPassActive = false;
      spectralSet[wellID].NotchActive = false;

      var streamInfos = dataSourceSettings.OutputStreamElectrodeData.Entities.GetItems(wellID.ID);
      // With no stream for the well, the filters stay off and the frequency fields keep whatever
      // values they already had.
      if (streamInfos.Count == 0)
      {
        return;
      }
      
      var streamInfo = streamInfos.First();
      spectralSet[wellID].HighPassFrequency = streamInfo.HighPassFilterCutOffFrequency != -1 ? streamInfo.HighPassFilterCutOffFrequency : 1;
      spectralSet[wellID].HighPassOrder = streamInfo.HighPassFilterOrder != -1 ? streamInfo.HighPassFilterOrder : 2;


      var valid = Enum.TryParse(streamInfo.HighPassFilterType, true, out SpectralFilterAlgorithmSettings.enFamilyType highPassType);
      spectralSet[wellID].HighPassFamilyType = valid ? highPassType : SpectralFilterAlgorithmSettings.enFamilyType.Butterworth;
      spectralSet[wellID].HighPassRippleDb = 0.1m;
      spectralSet[wellID].LowPassFrequency = streamInfo.LowPassFilterCutOffFrequency != -1 ? streamInfo.LowPassFilterCutOffFrequency : 3500;
      spectralSet[wellID].LowPassOrder = streamInfo.LowPassFilterOrder != -1 ? streamInfo.LowPassFilterOrder : 4;

      valid = Enum.TryParse(streamInfo.LowPassFilterType, true, out SpectralFilterAlgorithmSettings.enFamilyType lowPassType);
      spectralSet[wellID].LowPassFamilyType = valid ? lowPassType : SpectralFilterAlgorithmSettings.enFamilyType.Butterworth;
      spectralSet[wellID].LowPassRippleDb = 0.1m;
      spectralSet[wellID].NotchFrequency = 50;
    }

    /// <summary>
    /// The dose-to-recording map is local; it only links series labels to recording IDs while the
    /// series is being edited.
    /// </summary>
    private static void ReadOutDosesToRecordings(PropertyExperiment prop, Compound comp)
    {
      var dosesToRecordings = new Dictionary<string, int>();
      var recordings = prop.InfoRecordings;
      var series = comp.DilutionSeries;
      if (prop.Experiment == enExperiment.CompoundApplication)
      {
        ReadOutDosesAndRecordingsCompoundMode(comp, recordings, dosesToRecordings, series);
      }
      else
      {
        ReadOutDosesAndRecordingsBasicMode(comp, recordings, dosesToRecordings, series);
      }
    }

    /// <summary>
    /// Only spontaneous recordings count. The first becomes the control label and the following
    /// ones become "Phase 1", "Phase 2" and so on. For example, the types Spontaneous, other,
    /// Spontaneous give Control and Phase 1. The finished series is then assigned to all wells of
    /// the compound.
    /// </summary>
    private static void ReadOutDosesAndRecordingsBasicMode(Compound comp, List<PropertyExperiment.InfoRecording> recordings, Dictionary<string, int> dosesToRecordings, DilutionSeries series)
    {
      int index = 0;
      foreach (var infoRec in recordings)
      {
        if (infoRec.RecordingType == enRecordingType.Spontaneous)
        {
          if (index == 0)
          {
            dosesToRecordings.Add(DilutionSeries.ControlLabel, infoRec.RecordingID);
            series[DilutionSeries.ControlLabel].RecordingID = infoRec.RecordingID;
          }
          else
          {
            var label = "Phase " + index;
            series.Add(label);
            dosesToRecordings.Add(label, infoRec.RecordingID);
            series[label].RecordingID = infoRec.RecordingID;
          }
          index++;
        }
      }
      comp.SetDilutionSeriesForWells(comp.WellIDs, series);
    }

    /// <summary>
    /// A dose of 0 maps to the control label; any other dose maps to the label the series holds for
    /// that dose. Two spontaneous recordings with the same dose make Dictionary.Add throw.
    /// </summary>
    private static void ReadOutDosesAndRecordingsCompoundMode(Compound comp, List<PropertyExperiment.InfoRecording> recordings, Dictionary<string, int> dosesToRecordings, DilutionSeries series)
    {
      foreach (var infoRec in recordings)
      {
        if (infoRec.RecordingType == enRecordingType.Spontaneous)
        {
          if (infoRec.Dose == 0)
          {
            dosesToRecordings.Add(DilutionSeries.ControlLabel, infoRec.RecordingID);
          }
          else
          {
            dosesToRecordings.Add(series.Get(infoRec.Dose).Label, infoRec.RecordingID);
          }
        }
      }

      // ToList takes a snapshot because labels are removed from the series inside the loop. Labels
      // without a recording are dropped from the series and from every well's series; the others
      // get their recording ID in both.
      foreach (var label in series.GetLabels().ToList())
      {
        if (!dosesToRecordings.ContainsKey(label))
        {
          series.Remove(label);
          foreach (var id in comp.WellIDs)
          {
            var wellSeries = comp.WellSeries(id);
            if (wellSeries.Contains(label))
            {
              wellSeries.Remove(label);
            }
          }
        }
        else
        {
          series[label].RecordingID = dosesToRecordings[label];
          foreach (var id in comp.WellIDs)
          {
            var wellSeries = comp.WellSeries(id);
            if (wellSeries.Contains(label))
            {
              wellSeries[label].RecordingID = dosesToRecordings[label];
            }
          }
        }
      }
    }

    /// <summary>
    /// Creates the dose, well, default segment 0 and channel entries for this file without
    /// overwriting existing ones, so several files can merge into one results object. Dose i is
    /// matched to recording ID i by position, so the series order must follow the recording order
    /// in the results file. Channel IDs are turned into plate channel IDs through the well's
    /// electrodes.
    /// </summary>
    private void InitializeResultsStructure(ResultsIO results2D, InfoPlate plate, WellIdentifierMW wellID, DilutionSeries series)
    {
      var recIDs = results2D.GetRecordingIDs();

      foreach (var dose in series)
      {
        if (!this.results.Doses.ContainsKey(dose.Label))
        {
          this.results.AddDose(dose.Label);
        }

        int i = series.IndexOf(dose);
        var recID = recIDs[i];
        var chIDs = results2D.GetChIDs(recID);

        foreach (var chID in chIDs)
        {
          var ch = plate.GetElectrode(wellID.ID, chID).ChannelID;
          var well = plate.Wells[wellID.ID];

          if (!this.results.Contains(dose.Label, wellID))
          {
            this.results.Doses[dose.Label].AddCardioWell(wellID.Experiment, wellID.ID, well);
          }

          if (!this.results.Doses[dose.Label].Wells[wellID].Segments.ContainsKey(0))
          {
            this.results.Doses[dose.Label].Wells[wellID].AddDefaultSegment();
          }

          if (!this.results.Contains(dose.Label, wellID, 0, ch))
          {
            this.results.Doses[dose.Label].Wells[wellID].AddChannel(ch);
          }
        }
      }

      // When no baseline dose is set yet, the control label becomes the baseline.
      if (string.IsNullOrEmpty(this.results.BaseLineDose))
      {
        this.results.SetBaseLineDose(DilutionSeries.ControlLabel);
      }

      if (string.IsNullOrEmpty(this.results.BaseLineDose))
      {
        this.results.SetBaseLineDose(DilutionSeries.ControlLabel);
      }
    }

    /// <summary>
    /// Walks the same dose, recording and channel mapping as InitializeResultsStructure and fills
    /// in 2D Na peaks, per-channel Na peaks and QT intervals. TriggerReset runs once, after all
    /// doses are read.
    /// </summary>
    private void ReadResults(ResultsIO results2D, InfoPlate plate, WellIdentifierMW wellID, DilutionSeries series, ExperimentIdentifier exp)
    {
      var recIDs = results2D.GetRecordingIDs();
      foreach (var dose in series)
      {
        if (!this.results.Doses.ContainsKey(dose.Label))
        {
          this.results.AddDose(dose.Label);
        }

        int i = series.IndexOf(dose);
        var recID = recIDs[i];
        var chIDs = results2D.GetChIDs(recID);
        
        foreach (var chID in chIDs)
        {
          var ch = plate.GetElectrode(wellID.ID, chID).ChannelID;
          var well = plate.Wells[wellID.ID];
          var chAdr = new ChannelResultAddress(dose.Label, wellID, 0, ch);
          var hbDetParams = ((CardioSettings) settings[exp].ApplicationSettings).AnalyzerSettings.HBDetectorSettings.AlgorithmSettings[wellID];
          var qtDetParams = ((CardioSettings) settings[exp].ApplicationSettings).AnalyzerSettings.QTDetectorSettings.AlgorithmSettings[wellID];

          if (!this.results.Contains(dose.Label, wellID))
          {
            this.results.Doses[dose.Label].AddCardioWell(wellID.Experiment, wellID.ID, well);
          }

          if (!this.results.Doses[dose.Label].Wells[wellID].Segments.ContainsKey(0))
          {
            this.results.Doses[dose.Label].Wells[wellID].AddDefaultSegment();
          }

          // The 2D peaks belong to the whole recording, so they are added once, under the first
          // channel's address. A recording with no channels adds none.
          if (chID == chIDs[0])
          {
            foreach (var peak in results2D.GetNaPeaks2D(recID))
            {
              this.results.AddNaPeak2D(chAdr, new NaPeak2DWithVelocity(peak));
            }
          }
          
          if (!this.results.Contains(dose.Label, wellID, 0, ch))
          {
            this.results.Doses[dose.Label].Wells[wellID].AddChannel(ch);
          }

          foreach (var peak in results2D.GetNaPeaks(recID, chID))
          {
            // Timestamps are shifted by the dose start to place them on the experiment time axis;
            // a maximum at 2,000 with From 600,000 becomes 602,000.
            peak.MaximumTimeStamp += dose.From;
            peak.MinimumTimeStamp += dose.From;
            peak.SlopeAtTimeStamp += dose.From;
            peak.SignalExponent = -12;

            this.results.AddNaPeak(chAdr, peak, hbDetParams.HBTimeStampType, false);
          }

          // A missing QT interval is still passed on as null to both setters; only a present one
          // gets the -12 exponent.
          var qt = results2D.GetQTFromAverage(recID, chID);
          if (qt != null)
          {
            qt.SignalExponent = -12;
          }
          this.results.SetQTIntervalCandidateForSelection(chAdr, qtDetParams.TDetectionMode, qt);
          this.results.SetSelectedQTInterval(chAdr, qt);

          // The well's selected channels are reset to an empty list on each channel pass.
          this.results.SelectedChannels[wellID] = new List<int>(); 
        }
      }
      this.results.TriggerReset();
    }

    /// <summary>
    /// Reads the Environment GUID from a settings file. The root element must be named
    /// "Cardio2D-Settings", or FieldAccessException is thrown. The lab book is read first, because
    /// the forward-only reader reaches the environment section only after it.
    /// </summary>
    private Guid FileGUID(string fileName)
    {
      var guid = new Guid("00000000000000000000000000000000");
      if (File.Exists(fileName))
      {
        var xmlSettings = new XmlReaderSettings();
        using (var r = XmlReader.Create(fileName, xmlSettings))
        {
          r.Read();
          r.IsStartElement();
          if ("Cardio2D-Settings" != r.Name)
          {
            throw new FieldAccessException("Cannot read info from settings file.");
          }
          var labBook = new PropertyLabBook();
          var set = new PropertyEnvironment();
          labBook.Read(r);
          set.Read(r);
          guid = set.Guid;
        }
      }
      else
      {
        return new Guid("00000000000000000000000000000000");
      }
      return guid;
    }

    /// <summary>
    /// A segment entity is valid when it has at least one source channel.
    /// </summary>
    private bool IsValidSegmentEntity(Branelor.DataStream.InfoSegment entity)
    {
      return entity.SourceChannels.Count > 0;
    }
  }
}
