/*
 * Builds a Cardio or Neuro analyzer around one shared results compound and one shared settings
 * collection. It creates the matching import, analysis, display, export and report nodes, then
 * wires their events to each other and to the main form. Commands from the file panel drive
 * import, clear, save and analysis. Events from the nodes feed progress, instrument states and
 * well, channel and dose selection back into the views. The display nodes' update loops are
 * stopped at construction, during import and during clear, and are restarted once the shared data
 * is complete. Every later cast to a concrete node type relies on the application chosen in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using Branelor.Multiwell.AnalyzerNodes;
using Branelor.Multiwell.AnalyzerNodes.Cardio;
using Branelor.Multiwell.AnalyzerNodes.Cardio.ImportDialog;
using Branelor.Multiwell.AnalyzerNodes.ImportDialog;
using Branelor.Multiwell.AnalyzerNodes.Neuro;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.MultiwellAnalyzer.Panels;
using Branelor.MultiwellAnalyzer.Properties;
using Branelor.MultiwellAnalyzer.Security;
using GalmeNex;

namespace Branelor.MultiwellAnalyzer
{
  /// <summary>
  /// Implements the Multiwell-Analyzer control. Manages the application's main form and all dialogs, integrates the plug-ins and polls all available
  /// components for updates.
  /// </summary>
  public class Control : IDisposable
  {
    #region Private Fields

    /// <summary>
    /// The form that hosts this control; it is the owner of the save dialogs and the target of
    /// EnableControls and taskbar progress calls.
    /// </summary>
    private readonly MainForm mainForm;
    /// <summary>
    /// Fixed at construction from the main form. It chooses every concrete node and panel type, so
    /// the casts in the handlers below depend on it.
    /// </summary>
    readonly MultiwellSettings.enApplication application;
    /// <summary>
    /// Shared with every node created below; clear and import change it in place rather than
    /// replacing it.
    /// </summary>
    private ResultsCompound results;
    private AnalyzerSettingsCollection settings;
    private const int signalExponent = -12;
    private BaseMultiwellImportNode multiwellImportNode;
    private ReportNode reportNode;
    private BaseExportNode exportNode;
    private UIStateHandler uiStateHandler;
    private BaseApplicationAnalysisNode analysisNode;
    private bool disposed;
    /// <summary>
    /// Set by OnAnalysisStart and cleared by OnAnalysisFinish. It blocks result export and
    /// Analyze-task state changes while an analysis runs.
    /// </summary>
    private bool analysisIsRunning;
    /// <summary>
    /// Recreated before each import, because OnFileImported adds to it and would fail on null.
    /// </summary>
    private List<ExperimentIdentifier> importedExperiments;
    /// <summary>
    /// Kept for the lifetime of the control so the dialog remembers its last input path; it is
    /// disposed in Finish.
    /// </summary>
    private AnalyzerImportDlg importDlg;

    #endregion

    #region Properties

    /// <summary>
    /// Raises the Import, Clear, Save and Analyze commands handled by OnFileCommand, and shows
    /// file, save and analysis counts.
    /// </summary>
    public PanelFileControls PanelFileControls { get; private set; }
    public PanelAnalysisGraph PanelAnalysisGraph { get; private set; }

    public ExperimentOverviewDisplay ExperimentView { get; private set; }
    public StatisticsNode StatisticsNode { get; private set; }
    public SegmentDisplayNode SegmentDisplayNode { get; private set; }
    public RawDataNode RawDataNode { get; private set; }
    /// <summary>
    /// Only created for Cardio, so every use goes through the null-conditional operator.
    /// </summary>
    public MinMaxDisplayNode MinMaxDisplayNode { get; private set; }

    #endregion
    #region * Construction & Destruction *

    /// <summary>
    /// Order matters: InitializePanels calls analysisNode.AreSettingsModified, so the analysis
    /// nodes must exist first.
    /// </summary>
    public Control(MainForm mainForm)
    {
      // Makes relative paths resolve against the executable's folder instead of whatever folder
      // the process was started from.
      Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
      this.mainForm = mainForm;
      application = mainForm.Application;

      results = new ResultsCompound(0, signalExponent);
      settings = new AnalyzerSettingsCollection();

      var import = new OpenFileSettings
      {
        InputPath = Settings.Default.DefaultPath,
        SearchInputPathRecursively = Settings.Default.DefaultPathRecursive,
        Application = application
      };

      // Seeded with the stored default path and recursion flag; OnFileImportCommand writes both
      // back after the dialog closes.
      importDlg = new AnalyzerImportDlg(import);

      InitializeImportNode();
      InitializeExportNodes();
      InitializeAnalysisNodes();

      InitializePanels();
      InitializeSettings();

      // No data is loaded yet, so the loops stay stopped until OnFileImportFinished or
      // OnFileClearCommand restarts them.
      RawDataNode.StopUpdateLoop();
      StatisticsNode.StopUpdateLoop();
      SegmentDisplayNode.StopUpdateLoop();
    }

    /// <summary>
    /// Shuts the nodes down separately from Dispose. MinMaxDisplayNode is null in Neuro mode, hence
    /// the null-conditional call.
    /// </summary>
    public void Finish()
    {
      importDlg.Dispose();
      StatisticsNode.Finish();
      SegmentDisplayNode.Finish();
      MinMaxDisplayNode?.Finish();
      RawDataNode.Finish();

      analysisNode.Finish();
    }

    #endregion

    #region * Initialization *

    private void InitializeSettings()
    {
    }

    /// <summary>
    /// Creates the statistics, segment, analysis, raw data and min/max nodes for the chosen
    /// application and subscribes the handlers below. Cardio uses QT display and Cardio nodes plus
    /// a MinMaxDisplayNode; Neuro uses cutout multi-view and Neuro nodes and adds dose and
    /// threshold events.
    /// </summary>
    private void InitializeAnalysisNodes()
    {
      StatisticsNode = new StatisticsNode(results, settings, application);
      StatisticsNode.EvtWellSelected += OnStatisticsNodeWellSelected;

      // A single handler shared by whichever analysis node is created below.
      var runnerConfigHandler = new BaseRunnerConfigDialogHandler(application);

      if (application == MultiwellSettings.enApplication.Cardio)
      {
        // QT-specific events need the concrete type, so it is cast right after creation.
        SegmentDisplayNode = new QTDisplayNode(results, settings);
        SegmentDisplayNode.EvtChannelChanged          += OnSegmentDisplayChannelChanged;
        ((QTDisplayNode)SegmentDisplayNode).EvtQTAnalysis += OnQTDisplayNodeQTAnalysisTriggered;
        ((QTDisplayNode)SegmentDisplayNode).EvtQTSelectionChanged += OnQTDisplayNodeQTSelectionChanged;

        analysisNode = new CardioAnalysisNode(results, settings, runnerConfigHandler);

        analysisNode.EvtInstrumentState += OnAnalysisInstrumentState;
        analysisNode.EvtProgress        += OnAnalysisProgress;
        analysisNode.EvtAnalysisFinished += OnAnalysisFinish;
        analysisNode.EvtAnalysisStart    += OnAnalysisStart;

        RawDataNode = new CardioRawDataNode(results, settings);
        RawDataNode.EvtChannelChanged += OnRawDataNodeChannelChanged;
        RawDataNode.EvtTimeSegmentConfig    += OnRawDataNodeTimeSegmentConfig;
        RawDataNode.EvtTimeSegmentSettingsRequest   += OnRawDataNodeTimeSegmentSettingRequest;

        MinMaxDisplayNode = new MinMaxDisplayNode(results, settings);
      }
      else
      {
        // The dose handler OnRawDataNodeDoseChanged casts SegmentDisplayNode to this type, which
        // holds only because it is subscribed in this branch alone.
        SegmentDisplayNode = new CutoutDisplayMultiViewNode(results, settings);
        SegmentDisplayNode.EvtChannelChanged   += OnSegmentDisplayChannelChanged;
        SegmentDisplayNode.EvtDoseChanged += OnSegmentDisplayDoseChanged;

        analysisNode = new NeuroAnalysisNode(results, settings, runnerConfigHandler);

        analysisNode.EvtInstrumentState  += OnAnalysisInstrumentState;
        analysisNode.EvtProgress         += OnAnalysisProgress;
        analysisNode.EvtAnalysisFinished += OnAnalysisFinish;
        analysisNode.EvtAnalysisStart    += OnAnalysisStart;

        RawDataNode = new NeuroRawDataNode(results, settings);
        RawDataNode.EvtChannelChanged += OnRawDataNodeChannelChanged;
        RawDataNode.EvtDoseChanged += OnRawDataNodeDoseChanged;
        RawDataNode.EvtTimeSegmentConfig    += OnRawDataNodeTimeSegmentConfig;
        RawDataNode.EvtTimeSegmentSettingsRequest   += OnRawDataNodeTimeSegmentSettingRequest;
        ((NeuroRawDataNode)RawDataNode).EvtThresholdRequest += OnRawDataNodeThresholdRequest;
        ((NeuroRawDataNode)RawDataNode).EvtThresholdChanged += OnRawDataNodeThresholdChanged;
      }
    }

    /// <summary>
    /// Creates the file and graph panels, the UI state handler that drives both, and the experiment
    /// overview that raises well clicks.
    /// </summary>
    private void InitializePanels()
    {
      PanelFileControls = new PanelFileControls();
      PanelFileControls.EvtCommand += OnFileCommand;

      if (application == MultiwellSettings.enApplication.Cardio)
      {
        PanelAnalysisGraph = new CardioAnalysisGraph();
      }
      else
      {
        PanelAnalysisGraph = new NeuroAnalysisGraph();
      }

      PanelAnalysisGraph.EvtInstrumentClick += OnAnalysisInstrumentClick;
      // Stays disabled until the UI state handler enables it.
      PanelAnalysisGraph.Enabled = false;

      uiStateHandler = new UIStateHandler(PanelFileControls, PanelAnalysisGraph);
      // The first argument is false because nothing is loaded yet; later calls pass settings.Count
      // > 0.
      uiStateHandler.Idle(false, analysisNode.AreSettingsModified());

      // Starts with a concentration-type series labelled "Control" until experiments are loaded.
      ExperimentView = new ExperimentOverviewDisplay(settings, results, new DilutionSeries("Control", DilutionSeries.enSeriesType.Concentration));
      ExperimentView.EvtWellClicked += OnWellClicked;
      ExperimentView.Dock = DockStyle.Fill;
      ExperimentView.AutoScroll = true;
    }

    /// <summary>
    /// Builds the import node for the chosen application. Its events are the ones that drive the UI
    /// once files are read.
    /// </summary>
    private void InitializeImportNode()
    {
      var fileReader = new SegmentFileReader();

      if (application == MultiwellSettings.enApplication.Cardio)
      {
        // Both Cardio readers wrap the same SegmentFileReader instance.
        var averageProvider = new AverageReader(fileReader);
        var triggeredAverageProvider = new TriggeredAverageReader(fileReader);

        multiwellImportNode = new CardioImportNode(results, settings, averageProvider, triggeredAverageProvider);
      }
      else
      {
        var cutoutProvider = new CutoutReader(fileReader);

        multiwellImportNode = new NeuroImportNode(results, settings, cutoutProvider);
      }

      multiwellImportNode.EvtFileImported   += OnFileImported;
      multiwellImportNode.EvtBadFileFormat += OnBadAveragerFile;
      multiwellImportNode.EvtFileImportFinished += OnFileImportFinished;
    }

    private void InitializeExportNodes()
    {
      if (application == MultiwellSettings.enApplication.Cardio)
      {
        exportNode = new CardioExportNode(results, settings);
        // Only the Cardio report node is given the main form as its UI-thread invoker.
        reportNode = new CardioReportNode(results, settings) { UiThreadInvoker = mainForm };
      }
      else
      {
        exportNode = new NeuroExportNode(results, settings);
        reportNode = new NeuroReportNode(results, settings);
      }
    }

    /// <summary>
    /// Raised by either import node for each file it rejects; each one shows its own modal message.
    /// </summary>
    private void OnBadAveragerFile(object sender, BaseImportNode.BadFileFormatEventArgs e)
    {
      MessageBox.Show("File " + e.FileName + " has a deprecated file format. Please rerun this experiment with the Replayer mode in Multiwell-Screen (Version >= 1.2.1)",
        "Could not load .mwc file", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    /// <summary>
    /// Raised once per imported experiment. It rebuilds the well label map from all experiments and
    /// pushes it to the dose-response display, then updates the analysis node's local settings.
    /// </summary>
    private void OnFileImported(object sender, BaseImportNode.FileImportEventArgs e)
    {
      PanelFileControls.IncrementFileCount();

      Dictionary<WellIdentifier, string> labels = new Dictionary<WellIdentifier, string>();
      // Labels read "<plate well label>, Experiment <name>". Dictionary.Add throws if a
      // WellIdentifier occurs in more than one experiment.
      foreach (ExperimentIdentifier experimentIdentifier in settings.Keys)
      {
        foreach (WellIdentifier wellIdentifier in settings[experimentIdentifier].Wells)
        {
          labels.Add(wellIdentifier, settings[experimentIdentifier].Plate.Wells[wellIdentifier.ID].Label + ", Experiment " + settings[experimentIdentifier].ExperimentName);
        }
      }

      StatisticsNode.DoseResponseDisplay.Settings.WellLabels = labels;

      analysisNode.UpdateLocalSettings(settings, e.ExperimentID);
      // Needs the list created in OnFileImportCommand or CheckLoadFileFromCommandLine.
      importedExperiments.Add(e.ExperimentID);
    }

    /// <summary>
    /// Also fires for the Cardio 2D import node in ImportExperiments, so a mixed import can run
    /// this handler twice.
    /// </summary>
    private void OnFileImportFinished(object sender, BaseImportNode.FileImportFinishedEventArgs e)
    {
      uiStateHandler.FileImportFinished();

      if (settings.ContainsKey(ExperimentView.CurrentExperiment) && settings[ExperimentView.CurrentExperiment].Wells.Count > 0)
      {
        // Loads the current well only if no raw data is shown yet and the experiment's raw data
        // file exists on disk.
        if (!RawDataNode.HasRawData && File.Exists(settings[ExperimentView.CurrentExperiment].RawDataFileName))
        {
          SetWell(ExperimentView.CurrentExperiment, ExperimentView.CurrentWell);
        }
        UpdateThresholdLines(ExperimentView.CurrentExperiment, ExperimentView.CurrentWell, RawDataNode.CurrentChannel);
      }

      // Lets the analysis node run the analyses the import reported as missing.
      analysisNode.PerformAnalysisAfterImport(e.MissingAnalyses);

      foreach (ExperimentIdentifier experimentIdentifier in settings.Keys)
      {
        ExperimentView.SetWells(experimentIdentifier, settings[experimentIdentifier].Wells);
      }

      // May show a modal merge dialog before controls are enabled.
      CheckSeriesMergeNecessary();

      mainForm.EnableControls(settings.Count > 0);

      // Each loop is started and then continued, in contrast to OnFileClearCommand, which only
      // starts them.
      RawDataNode.StartUpdateLoop();
      RawDataNode.ContinueUpdateLoop();

      StatisticsNode.StartUpdateLoop();
      StatisticsNode.ContinueUpdateLoop();

      SegmentDisplayNode.StartUpdateLoop();
      SegmentDisplayNode.ContinueUpdateLoop();

      MinMaxDisplayNode?.StartUpdateLoop();
      MinMaxDisplayNode?.ContinueUpdateLoop();
    }

    /// <summary>
    /// Offers a merge only when three things hold: some experiment's first compound uses a
    /// non-concentration series, more than one experiment is loaded, and the first-compound series
    /// are not all equal. For example, two experiments whose differing series include one of a
    /// non-concentration type open DilutionSeriesMergeDlg. The result is applied only if the dialog
    /// returns OK.
    /// </summary>
    private void CheckSeriesMergeNecessary()
    {
      // Reads Compounds[0] of each experiment, so every experiment needs at least one compound.
      if (settings.Values.Any(x => x.ExperimentSettings.Compounds[0].DilutionSeries.SeriesType != DilutionSeries.enSeriesType.Concentration) &&
          settings.Count > 1 &&
          !CheckSeriesForEquality())
      {
        var dilutionSeries = DilutionSeriesMerger.Merge(settings.Values.Select(x => x.ExperimentSettings.Compounds.First().DilutionSeries));
        var dilutionSeriesMerge = new DilutionSeriesMergeDlg(settings, dilutionSeries);

        if (dilutionSeriesMerge.ShowDialog() == DialogResult.OK)
        {
          results.SetDilutionSeriesStrict(dilutionSeriesMerge.MergedDilutionSeries);
        }
      }
    }

    /// <summary>
    /// Compares the first-compound series of every pair of experiments with Equals. It returns true
    /// for zero or one experiment. Once any pair differs, result stays false: the break leaves only
    /// the inner loop.
    /// </summary>
    private bool CheckSeriesForEquality()
    {
      List<DilutionSeries> dilutionSeriesList = settings.Values.Select(x => x.ExperimentSettings.Compounds[0].DilutionSeries).ToList();

      bool result = true;
      for (int i = 0; i < dilutionSeriesList.Count; i++)
      {
        for (int j = i + 1; j < dilutionSeriesList.Count; j++)
        {
          if (!dilutionSeriesList[i].Equals(dilutionSeriesList[j]))
          {
            result = false;
            break;
          }
        }
      }

      return result;
    }

    #endregion

    #region * Analysis *

    /// <summary>
    /// async void because it is an event handler. When e.Cancelled is set, the command stops a task
    /// that is already running instead of starting one.
    /// </summary>
    private async void OnFileCommand(object sender, PanelFileControls.CommandEventArgs e)
    {
      switch (e.Command)
      {
        case PanelFileControls.enCommand.Import:
          await OnFileImportCommand(e.Cancelled);
          break;
        case PanelFileControls.enCommand.Clear:
          OnFileClearCommand();
          break;
        case PanelFileControls.enCommand.Save:
          await OnFileSaveCommand(e.Cancelled);
          break;
        case PanelFileControls.enCommand.Analyze:
          OnFileAnalysisCommand(e.Cancelled);
          break;
        default:
          // Reached only for command values not listed above.
          throw new ArgumentOutOfRangeException();
      }
    }

    private void OnFileAnalysisCommand(bool cancelled)
    {
      if (cancelled)
      {
        analysisNode.Cancel();
        return;
      }

      // Starts an analysis over all instruments.
      analysisNode.PrepareAndStartAnalysis(Branelor.Multiwell.Settings.enAnalysisInstrument.All, null, true);
    }

    /// <summary>
    /// Shows the import dialog, imports the chosen experiments with the update loops paused, and
    /// then stores the dialog's path settings. Those settings are saved even when the dialog is
    /// cancelled.
    /// </summary>
    private async Task OnFileImportCommand(bool cancelled)
    {
      if (cancelled)
      {
        // The UI is switched to its cancelled state before the import node is told to cancel.
        uiStateHandler.FileImportCancelled();
        multiwellImportNode.Cancel();
        return;
      }

      if (importDlg.ShowDialog() == DialogResult.OK)
      {
        PanelFileControls.SetExpectedFileCount(importDlg.SelectedExperiments.Count);
        uiStateHandler.FileImportRunning();
        importedExperiments = new List<ExperimentIdentifier>();

        // The raw data loop is not stopped here; it stays as OnFileImportFinished or
        // OnFileClearCommand left it.
        StatisticsNode.StopUpdateLoop();
        SegmentDisplayNode.StopUpdateLoop();
        MinMaxDisplayNode?.StopUpdateLoop();

        await ImportExperiments(importDlg.SelectedExperiments);

        // Runs after both import passes in ImportExperiments have finished.
        uiStateHandler.Idle(settings.Count > 0, analysisNode.AreSettingsModified());
      }

      Settings.Default.DefaultPath = importDlg.Settings.InputPath;
      Settings.Default.DefaultPathRecursive = importDlg.Settings.SearchInputPathRecursively;

      Settings.Default.Save();

      // Update the selected well in case we reloaded the experiment selected by the experiment overview view
      if (importDlg.SelectedExperiments != null &&
          importDlg.SelectedExperiments.Any(x => x.Experiment == ExperimentView.CurrentExperiment))
      {
        SetWell(ExperimentView.CurrentExperiment, ExperimentView.CurrentWell);
      }
    }

    /// <summary>
    /// Imports in two passes. The generic node reads everything except Cardio 2D experiments, then
    /// a temporary Cardio2DImportNode with its own readers handles those. Only InvalidFileException
    /// is caught and shown; other exceptions reach the caller.
    /// </summary>
    private async Task ImportExperiments(HashSet<ExperimentInfo> experiments)
    {
      try
      {
        //  Cardio 2D experiments can not be imported with a generic CardioImportNode.
        //  In such case we need to set the average reader explicitly before importing the files.
        HashSet<ExperimentInfo> cardio2DExperiments = new HashSet<ExperimentInfo>(experiments.Where(exp => exp.FileType == ExperimentInfo.enFileType.Cardio2D));
        // ExceptWith changes the set passed in, which is the dialog's SelectedExperiments, so only
        // non-2D experiments remain in it afterwards.
        experiments.ExceptWith(cardio2DExperiments);

        if (experiments.Count > 0)
        {
          await multiwellImportNode.ImportFilesAsync(experiments);
        }

        if (cardio2DExperiments.Count > 0)
        {
          var segmentReader = new SegmentFileReaderCardio2D();
          var averageReader = new AverageReaderCardio2D(segmentReader);

          var cardio2DImportNode = new Cardio2DImportNode(results, settings, averageReader);
          // The temporary node reports through the same handlers as the main import node, then it
          // is unsubscribed and disposed.
          cardio2DImportNode.EvtFileImported += OnFileImported;
          cardio2DImportNode.EvtBadFileFormat += OnBadAveragerFile;
          cardio2DImportNode.EvtFileImportFinished += OnFileImportFinished;

          await cardio2DImportNode.ImportFilesAsync(cardio2DExperiments);

          cardio2DImportNode.EvtFileImported -= OnFileImported;
          cardio2DImportNode.EvtBadFileFormat -= OnBadAveragerFile;
          cardio2DImportNode.EvtFileImportFinished -= OnFileImportFinished;
          cardio2DImportNode.Dispose();
        }
      }
      catch (BaseImportNode.InvalidFileException ex)
      {
        MessageBox.Show("Loading of file " + ex.FileName + " failed!\r\n\r\n" + ex.Message,
          "Error loading file", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Stops every update loop before clearing the shared results and settings, so no loop reads
    /// them while they are being emptied. It then clears each node and view, disables the form
    /// controls and restarts the loops.
    /// </summary>
    private void OnFileClearCommand()
    {
      RawDataNode.StopUpdateLoop();
      StatisticsNode.StopUpdateLoop();
      SegmentDisplayNode.StopUpdateLoop();
      MinMaxDisplayNode?.StopUpdateLoop();

      results.Clear();
      settings.Clear();

      StatisticsNode.DoseResponseDisplay.ClearAllData(true);
      SegmentDisplayNode.Clear();
      MinMaxDisplayNode?.Clear();
      ExperimentView.Clear();
      RawDataNode.Clear();
      analysisNode.Clear();
      reportNode.Clear();

      mainForm.EnableControls(false);

      uiStateHandler.FileClear();

      RawDataNode.StartUpdateLoop();
      StatisticsNode.StartUpdateLoop();
      SegmentDisplayNode.StartUpdateLoop();
      MinMaxDisplayNode?.StartUpdateLoop();
    }

    /// <summary>
    /// Save runs three steps in order: segment files, results file, then the PDF report. Each step
    /// advances the save counter by one. Cancelling the report-sheet dialog returns before any UI
    /// state change.
    /// </summary>
    private async Task OnFileSaveCommand(bool cancelled)
    {
      if (cancelled)
      {
        reportNode.Cancel();
      }
      else
      {
        Form reportSheetSettingsDlg = new ReportSheetSettingsDlg(settings.ReportSheetSettings, application, true);
        reportSheetSettingsDlg.ShowDialog();

        if (reportSheetSettingsDlg.DialogResult != DialogResult.OK)
          return;

        // Three matches the three IncrementSaveCount calls below. Cancelling the file dialog adds
        // all three at once so the counter still completes.
        PanelFileControls.SetExpectedSaveCount(3);
        uiStateHandler.FileSaveRunning();

        var dlg = new SaveFileDialog();
        dlg.FileOk += SaveFileDialogExtensionChecker.CheckForExtension(".mwa");
        dlg.Title = "Location of save file";
        dlg.Filter = "Multiwell-Analyzer files (*.mwa)|*.mwa";
        if (!string.IsNullOrEmpty(settings.LastExportFileName))
        {
          dlg.FileName = settings.LastExportFileName;
        }

        if (dlg.ShowDialog(mainForm) == DialogResult.OK)
        {
          // Stored without extension so later .mwa, .pdf and .csv dialogs can offer the same base
          // name.
          settings.LastExportFileName = Path.GetFileNameWithoutExtension(dlg.FileName);
          await exportNode.ExportSegmentFilesAsync(dlg.FileName);
          PanelFileControls.IncrementSaveCount();

          await exportNode.ExportResultsFileAsync(dlg.FileName);
          PanelFileControls.IncrementSaveCount();

          await GenerateReport();
          PanelFileControls.IncrementSaveCount();
        }
        else
        {
          PanelFileControls.IncrementSaveCount(3);
        }

        uiStateHandler.Idle(true, analysisNode.AreSettingsModified());
      }
    }

    /// <summary>
    /// Writes the PDF report when it is enabled in the report sheet settings. The loop repeats
    /// until the node returns true or the user cancels.
    /// </summary>
    private async Task GenerateReport()
    {
      bool cancelled = !settings.ReportSheetSettings.Enabled;

      // Prompts for a name if none is stored, if it has no directory, if its directory is missing,
      // or if the file already exists. So an existing report is never overwritten without going
      // through the dialog.
      bool askForFileName = string.IsNullOrEmpty(settings.ReportSheetSettings.FileName) ||
                            string.IsNullOrEmpty(Path.GetDirectoryName(settings.ReportSheetSettings.FileName)) ||
                            !Directory.Exists(Path.GetDirectoryName(settings.ReportSheetSettings.FileName)) ||
                            File.Exists(settings.ReportSheetSettings.FileName);

      while (!cancelled)
      {
        if (askForFileName)
        {
          var saveFileDialog = new SaveFileDialog();
          saveFileDialog.FileOk += SaveFileDialogExtensionChecker.CheckForExtension(".pdf");
          saveFileDialog.Title = "Location of report file";
          saveFileDialog.Filter = "PDF files (*.pdf)|*.pdf";
          if (!string.IsNullOrEmpty(settings.LastExportFileName))
          {
            saveFileDialog.FileName = settings.LastExportFileName;
          }

          if (saveFileDialog.ShowDialog(mainForm) != DialogResult.OK)
          {
            break;
          }

          settings.ReportSheetSettings.FileName = saveFileDialog.FileName;
          settings.LastExportFileName = Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
          askForFileName = false;
        }

        // A true result ends the loop. False is treated as a write failure and leads to the retry
        // prompt.
        cancelled = await reportNode.GenerateReportAsync(settings.ReportSheetSettings.FileName);

        if (!cancelled)
        {
          string message;
          // The message depends on whether the target file exists: an existing file points to a
          // lock or access problem, a missing one to the folder.
          if (File.Exists(settings.ReportSheetSettings.FileName))
          {
            message = "Writing to " + settings.ReportSheetSettings.FileName + " failed! Please make sure that you have write access to the file and that it is not opened in another program.";
          }
          else
          {
            message = "Writing to " + settings.ReportSheetSettings.FileName + " failed! Please make sure that you have write access to the file location.";
          }

          if (MessageBox.Show(message, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry)
          {
            // Retry always asks for a new file name before writing again.
            askForFileName = true;
          }
          else
          {
            cancelled = true;
          }
        }
      }
    }

    /// <summary>
    /// Export-results clicks are handled here and ignored while an analysis runs. Every other
    /// instrument is forwarded together with the currently selected experiment and well.
    /// </summary>
    private void OnAnalysisInstrumentClick(object sender, PanelAnalysisGraph.InstrumentClickEventArgs e)
    {
      if (e.Instrument == enAnalysisInstrument.ExportResults)
      {
        if (!analysisIsRunning)
          ExportResults();
        return;
      }

      analysisNode.InstrumentInteraction(e.Instrument, ExperimentView.CurrentExperiment, ExperimentView.CurrentWell);
    }

    /// <summary>
    /// Mirrors each instrument state onto the UI. Only while no analysis runs, it also enables the
    /// Analyze task if at least one instrument is Ready, and disables it otherwise.
    /// </summary>
    private void OnAnalysisInstrumentState(object sender, BaseApplicationAnalysisNode.InstrumentStateUpdateEventArgs e)
    {
      foreach (KeyValuePair<enAnalysisInstrument, BaseAnalysisSettingsHandler.enInstrumentState> state in e.InstrumentStates)
      {
        uiStateHandler.InstrumentState(state.Key, state.Value);
      }

      if (!analysisIsRunning)
      {
        if (e.InstrumentStates.Values.Any(x => x == BaseAnalysisSettingsHandler.enInstrumentState.Ready))
        {
          PanelFileControls.SetTaskState(UIStateHandler.enTask.Analyze, UIStateHandler.enTaskState.Idle);
        }
        else
        {
          PanelFileControls.SetTaskState(UIStateHandler.enTask.Analyze, UIStateHandler.enTaskState.Disabled);
        }
      }

      if (e.SetAnalysisSource)
      {
        uiStateHandler.SetAnalysisSource(e.RootInstrument, e.SourceInstrument);
      }
      else
      {
        uiStateHandler.ClearAnalysisSource();
      }
    }

    /// <summary>
    /// Undoes everything OnAnalysisStart set. It also redraws the threshold lines for the current
    /// well, since the analysis may have changed them.
    /// </summary>
    private void OnAnalysisFinish(object sender, BaseApplicationAnalysisNode.AnalysisFinishedEventArgs e)
    {
      uiStateHandler.Idle(true, analysisNode.AreSettingsModified());
      analysisIsRunning = false;
      RawDataNode.SignalAnalysisStop();
      SegmentDisplayNode.SetAnalysisIsRunning(false);
      MinMaxDisplayNode?.SetAnalysisIsRunning(false);
      mainForm.EnableControls(!analysisIsRunning);

      if (settings.Count > 0)
      {
        UpdateThresholdLines(ExperimentView.CurrentExperiment, ExperimentView.CurrentWell, RawDataNode.CurrentChannel);
      }

      mainForm.SetTaskbarProgress(0);
    }

    private void OnAnalysisStart(object sender, BaseApplicationAnalysisNode.AnalysisStartEventArgs e)
    {
      uiStateHandler.AnalysisRunning();
      uiStateHandler.SetProgress(e.RootInstrument, 0);
      // Progress values from OnAnalysisProgress are counted against 100.
      PanelFileControls.SetExpectedAnalysisCount(100);
      analysisIsRunning = true;
      RawDataNode.SignalAnalysisStart(e.RootInstrument);
      SegmentDisplayNode.SetAnalysisIsRunning(true);
      MinMaxDisplayNode?.SetAnalysisIsRunning(true);
      mainForm.EnableControls(!analysisIsRunning);

      mainForm.SetTaskbarProgress(0);
    }

    private void OnAnalysisProgress(object sender, BaseApplicationAnalysisNode.AnalysisProgressEventArgs e)
    {
      uiStateHandler.SetProgress(e.RootInstrument, e.Value);
      mainForm.SetTaskbarProgress(e.Value);
      PanelFileControls.SetAnalysisProgress(e.Value);
    }

    #endregion

    #region * Export *

    /// <summary>
    /// The export handler is attached only while the modal dialog is open.
    /// </summary>
    public void ExportResults()
    {
      var dlg = new ExportAnalyzerResultsDlg(settings, results);

      dlg.EvtExport += OnExportResults;
      dlg.ShowDialog();
      dlg.EvtExport -= OnExportResults;
    }

    /// <summary>
    /// Asks for a CSV path and writes the export as UTF-8. FileMode.Create replaces any existing
    /// file. Only IOException is caught and shown as a message.
    /// </summary>
    private void OnExportResults(object sender, ExportAnalyzerResultsDlg.ExportEventArgs e)
    {
      var dlg = new SaveFileDialog();
      dlg.FileOk += SaveFileDialogExtensionChecker.CheckForExtension(".csv");
      dlg.Title = "Export results";
      dlg.Filter = "CSV files (*.csv)|*.csv";
      if (!string.IsNullOrEmpty(settings.LastExportFileName))
      {
        dlg.FileName = settings.LastExportFileName;
      }

      if (dlg.ShowDialog(mainForm) == DialogResult.OK)
      {
        settings.LastExportFileName = Path.GetFileNameWithoutExtension(dlg.FileName);
        var f = new FileInfo(dlg.FileName);
        try
        {
          using (FileStream s = f.Open(FileMode.Create, FileAccess.ReadWrite))
          {
            var writer = new StreamWriter(s, System.Text.Encoding.UTF8);
            ExportResultsInternal(writer, e.ExportConfig);

            writer.Flush();
            writer.Close();
          }
        }
        catch (IOException)
        {
          MessageBox.Show("An error occurred while writing the file. Please make sure that the File is accessible and not already open.", "Error writing file", MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
        }
      }
    }

    /// <summary>
    /// Uses the compounds of the first experiment in settings, so at least one experiment must be
    /// loaded. It exports against a new Lattice24 plate rather than a plate from the settings.
    /// </summary>
    private void ExportResultsInternal(StreamWriter writer, ExportConfiguration config)
    {
      var exporter = new CSVExporterAnalyzer(results, settings);
      exporter.VoltageUnit = "pV";
      exporter.Compounds = ((MultiwellSettings)settings.Values.First()).ExperimentSettings.Compounds;
      exporter.ExportConfig = config;
      exporter.Plate = new InfoPlate();
      exporter.Plate.Initialize(InfoPlate.enPlateLayout.Lattice24);
      exporter.Writer = writer;
      exporter.Write();
    }

    #endregion

    #region * Experiment View Event Handling *

    private void OnWellActiveStateChanged(object sender, ExperimentWellView.WellActiveStateChangedEventArgs e)
    {
    }

    /// <summary>
    /// Clicks on experiments that are not loaded are ignored.
    /// </summary>
    private void OnWellClicked(object sender, ExperimentWellView.WellClickedEventArgs e)
    {
      if (!settings.ContainsKey(e.ExperimentIdentifier))
        return;

      SetWell(e.ExperimentIdentifier, e.WellID);
    }

    /// <summary>
    /// Shares one selection among all views. The statistics node receives only the well identifier.
    /// </summary>
    private void SetWell(ExperimentIdentifier experiment, WellIdentifier well)
    {
      SegmentDisplayNode.SetCurrentWell(experiment, well);
      MinMaxDisplayNode?.SetCurrentWell(experiment, well);
      RawDataNode.SetCurrentWell(experiment, well);
      StatisticsNode.SetCurrentWell(well);
    }

    #endregion

    #region * Well Navigation Handling *

    private void OnStatisticsNodeWellSelected(object sender, StatisticsNode.WellSelectEventArgs e)
    {
      ExperimentView.SelectWell(e.Experiment, e.Well);
    }

    #endregion

    #region * Raw Data Display & Segment View & Analyze Nodes Handling *

    /// <summary>
    /// The raw data view and the segment view keep each other's channel, and in Neuro mode their
    /// dose, in step through the handlers in this region.
    /// </summary>
    private void OnRawDataNodeChannelChanged(object sender, BaseAnalysisNode.ChannelChangedEventArgs e)
    {
      SegmentDisplayNode.SetCurrentChannel(e.ChannelID);
    }

    private void OnRawDataNodeDoseChanged(object sender, BaseAnalysisNode.DoseChangedEventArgs e)
    {
      ((CutoutDisplayMultiViewNode) SegmentDisplayNode).SetCurrentDose(e.Dose);
    }

    private void OnSegmentDisplayChannelChanged(object sender, BaseAnalysisNode.ChannelChangedEventArgs e)
    {
      RawDataNode.SetCurrentChannel(e.ChannelID);
    }

    private void OnSegmentDisplayDoseChanged(object sender, BaseAnalysisNode.DoseChangedEventArgs e)
    {
      RawDataNode.SetCurrentDose(e.Dose);
    }

    /// <summary>
    /// Raised only by the Neuro raw data node, so UpdateThresholdLines takes its Neuro branch.
    /// </summary>
    private void OnRawDataNodeThresholdRequest(object sender, NeuroRawDataNode.ThresholdRequestEventArgs e)
    {
      UpdateThresholdLines(e.Experiment, e.Well, e.Channel);
    }

    private void OnRawDataNodeTimeSegmentConfig(object sender, RawDataNode.TimeSegmentConfigEventArgs e)
    {
      analysisNode.SetTimeSegmentConfig(e.RunnerConfig, e.StartAnalysis);
    }

    /// <summary>
    /// Fetches the well's local time segment settings from the analysis node and hands them back to
    /// the raw data node, which opens the ROI dialog.
    /// </summary>
    private void OnRawDataNodeTimeSegmentSettingRequest(object sender, RawDataNode.TimeSegmentSettingsRequestEventArgs e)
    {
      TimeSegmentFilterAlgorithmSettings localSettings = analysisNode.GetLocalTimeSegmentSettings(e.Experiment, e.Well);
      RawDataNode.SetTimeSegmentSettingsAndShowRoiDialog(e.Experiment, e.Well, localSettings);
    }

    /// <summary>
    /// Does nothing for Cardio. For Neuro, it draws the stored rising and falling thresholds for
    /// the channel, or hides both lines when no threshold is stored.
    /// </summary>
    private void UpdateThresholdLines(ExperimentIdentifier exp, WellIdentifier well, int channel)
    {
      if (application == MultiwellSettings.enApplication.Neuro)
      {
        var threshold = ((NeuroAnalysisNode)analysisNode).GetLocalThreshold(exp, well, channel);

        if (threshold != null)
        {
          ((NeuroRawDataNode)RawDataNode).SetThresholdLines(channel, threshold.RisingThreshold, threshold.RisingThresholdValue, threshold.FallingThreshold, threshold.FallingThresholdValue);
        }
        else
        {
          ((NeuroRawDataNode)RawDataNode).SetThresholdLines(channel, false, 0, false, 0);
        }
      }
    }

    /// <summary>
    /// One value serves both directions and the flags are opposite, so exactly one is active. For
    /// example, RisingThreshold true with value v gives (true, v, false, v). The new threshold is
    /// applied and an analysis is started.
    /// </summary>
    private void OnRawDataNodeThresholdChanged(object sender, NeuroRawDataNode.ThresholdChangedEventArgs e)
    {
      var thresholdConfig = new NeuroAnalysisNode.ThresholdConfig(e.RisingThreshold, e.ThresholdValue, !e.RisingThreshold, e.ThresholdValue);

      ((NeuroAnalysisNode)analysisNode).SetThresholdAndStart(e.Experiment, e.Well, e.Channel, thresholdConfig);
    }

    /// <summary>
    /// The QT parameters must be set before the analysis is started for that well.
    /// </summary>
    private void OnQTDisplayNodeQTAnalysisTriggered(object sender, QTDisplayNode.QTAnalysisEventArgs e)
    {
      ((CardioAnalysisNode)analysisNode).SetQTParameters(e.Experiment, e.Well, e.ParameterSetName, e.DetectionTarget);
      ((CardioAnalysisNode)analysisNode).StartQTAnalysis(e.Experiment, e.Well);
    }

    private void OnQTDisplayNodeQTSelectionChanged(object sender, QTDisplayNode.QTSelectionEventArgs e)
    {
      ((CardioAnalysisNode)analysisNode).SetQTSelection(e.Experiment, e.Well, e.SelectionTarget);
    }

    #endregion

    #region * Command line parsing *

    public async void CheckLoadFileFromCommandLine()
    {
      var cmdLine = Environment.GetCommandLineArgs();

      if (cmdLine.Length > 0 && cmdLine.Contains("-o"))
      {
        // Starts at 1 to skip the program path. For ["app.exe", "-o", "run.mwr"] the loop stops at
        // i = 1, and 1 < 2 selects cmdLine[2].
        int i = 1;
        while (i < cmdLine.Length)
        {
          if (cmdLine[i] == "-o")
          {
            break;
          }

          i++;
        }

        // Skips the import when "-o" is the last argument or occurs only at index 0, since i then
        // reaches Length - 1 or Length.
        if (i < (cmdLine.Length - 1))
        {
          var filename = cmdLine[i + 1];

          if (File.Exists(filename))
          {
            try
            {
              MultiwellSettings.enApplication fileApplication;

              PanelFileControls.SetExpectedFileCount(1);
              uiStateHandler.FileImportRunning();
              StatisticsNode.StopUpdateLoop();
              SegmentDisplayNode.StopUpdateLoop();
              MinMaxDisplayNode?.StopUpdateLoop();
              importedExperiments = new List<ExperimentIdentifier>();

              // .mwr files are read through MultiwellSettings; any other extension through
              // AnalyzerSettingsCollection. Both reads run on a worker task so the UI thread stays
              // free.
              if (filename.EndsWith(".mwr"))
              {
                fileApplication = await Task<MultiwellSettings.enApplication>.Factory.StartNew(() => MultiwellSettings.ReadApplicationFromFile(filename));
              }
              else
              {
                fileApplication = await Task<MultiwellSettings.enApplication>.Factory.StartNew(() => AnalyzerSettingsCollection.ReadApplicationFromFile(filename));
              }

              if (fileApplication == application)
              {
                await multiwellImportNode.ImportFilesAsync(new List<string> { filename });
                uiStateHandler.Idle(settings.Count > 0, analysisNode.AreSettingsModified());
              }
              else
              {
                mainForm.SwitchApplicationAndCheckCommandLine(application == MultiwellSettings.enApplication.Cardio ? MultiwellSettings.enApplication.Neuro : MultiwellSettings.enApplication.Cardio);
              }
            }
            catch (BaseImportNode.InvalidFileException ex)
            {
              MessageBox.Show("Loading of file " + ex.FileName + " failed!\r\n\r\n" + ex.Message,
                "Error loading file", MessageBoxButtons.OK, MessageBoxIcon.Error);
              uiStateHandler.Idle(settings.Count > 0, analysisNode.AreSettingsModified());
            }
          }
        }
      }
    }

    #endregion

    #region Dispose

    /// <summary>
    /// The disposed flag makes repeated calls do nothing. Nodes that are null, such as
    /// MinMaxDisplayNode in Neuro mode, are skipped.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          StatisticsNode?.Dispose();
          SegmentDisplayNode?.Dispose();
          MinMaxDisplayNode?.Dispose();
          PanelFileControls?.Dispose();
          multiwellImportNode?.Dispose();
          reportNode?.Dispose();
          PanelAnalysisGraph?.Dispose();
          RawDataNode?.Dispose();
          ExperimentView?.Dispose();
          analysisNode?.Dispose();
        }

        disposed = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      // Suppresses finalization because Dispose(true) has already run.
      GC.SuppressFinalize(this);
    }

    #endregion

  }
}
