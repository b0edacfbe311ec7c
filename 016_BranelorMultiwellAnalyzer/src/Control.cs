/*
 * Builds and wires one multiwell analyzer session: depending on the application the main form
 * reports, it creates a Cardio or a Neuro set of import, analysis, export, report and display
 * nodes. All of these nodes share one ResultsCompound and one AnalyzerSettingsCollection. Commands
 * from the file panel run the import, clear, save and analyze paths. Node events are passed across
 * so the raw-data, segment, PSTH and statistics views follow the same well, channel and dose.
 * Display update loops are stopped while files are imported or cleared and are restarted
 * afterwards. Analysis start and finish events switch control enablement, progress and the
 * experiment view's enabled state on and off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.AnalyzerNodes;
using Branelor.Multiwell.AnalyzerNodes.Cardio;
using Branelor.Multiwell.AnalyzerNodes.ImportDialog;
using Branelor.Multiwell.AnalyzerNodes.Neuro;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.RawData;
using Branelor.Multiwell.Utilities;
using Branelor.MultiwellAnalyzer.Dialogs;
using Branelor.MultiwellAnalyzer.Panels;
using Branelor.MultiwellAnalyzer.Properties;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.MultiwellAnalyzer
{
	/// <summary>
	/// Owns every node and panel of one window. The Cardio/Neuro choice is made once in the
	/// constructor and never changes, so MinMaxDisplayNode exists only for Cardio and
	/// PSTHDisplayNode only for Neuro. That is why both are always reached through the
	/// null-conditional operator.
	/// </summary>
	public class Control : IDisposable
	{
		/// <summary>
		/// Used as the UiThreadInvoker of the analysis and report nodes, as the owner of the save
		/// dialogs, and to switch controls and taskbar progress.
		/// </summary>
		private readonly MainForm mainForm;
		/// <summary>
		/// Chooses the Cardio or Neuro branch in every Initialize method. The initializers treat
		/// any value other than Cardio as Neuro, while UpdateThresholdLines tests for Neuro
		/// explicitly.
		/// </summary>
		private readonly MultiwellSettings.enApplication application;
		/// <summary>
		/// Handed to every node at construction and never reassigned. Clearing empties this same
		/// instance, so the nodes keep working on the object they were given.
		/// </summary>
		private ResultsCompound results;
		/// <summary>
		/// Keyed by ExperimentIdentifier. Like results, it is shared by reference with all nodes
		/// and is only ever cleared in place.
		/// </summary>
		private AnalyzerSettingsCollection settings;
		/// <summary>
		/// Passed as the second constructor argument of ResultsCompound and used nowhere else here.
		/// </summary>
		private const int signalExponent = -12;

		/// <summary>
		/// Holds a CardioImportNode or a NeuroImportNode, so the template event is subscribed
		/// through a cast to the concrete type.
		/// </summary>
		private BaseMultiwellImportNode multiwellImportNode;
		private ReportNode reportNode;
		private BaseExportNode exportNode;
		/// <summary>
		/// Created in InitializePanels. It drives the task states of the file panel and the
		/// analysis graph together.
		/// </summary>
		private UIStateHandler uiStateHandler;
		/// <summary>
		/// Holds a CardioAnalysisNode or a NeuroAnalysisNode. Handlers that call
		/// application-specific methods cast it and rely on being subscribed only in the matching
		/// branch.
		/// </summary>
		private BaseApplicationAnalysisNode analysisNode;

		public PanelFileControls PanelFileControls { get; private set; }
		public PanelAnalysisGraph PanelAnalysisGraph { get; private set; }
		public ExperimentOverviewDisplay ExperimentView { get; private set; }
		public StatisticsNode StatisticsNode { get; private set; }
		public SegmentDisplayNode SegmentDisplayNode { get; private set; }
		public RawDataNode RawDataNode { get; private set; }
		public Branelor.Multiwell.AnalyzerNodes.Cardio.MinMaxDisplayNode MinMaxDisplayNode { get; private set; }
		public PSTHDisplayNode PSTHDisplayNode { get; private set; }

		/// <summary>
		/// Makes Dispose(bool) run its release logic at most once.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Set in OnAnalysisStart and cleared in OnAnalysisFinish. It blocks the Results instrument
		/// click and freezes the Analyze button state while an analysis runs.
		/// </summary>
		private bool analysisIsRunning;
		/// <summary>
		/// One dialog is reused for every import, so its input path, recursion flag and selection
		/// carry over between imports. After each use they are written back to the application
		/// settings.
		/// </summary>
		private AnalyzerImportDlg importDlg;

		/// <summary>
		/// The order matters: InitializePanels calls analysisNode.AreSettingsModified, so the
		/// analysis nodes must exist before the panels are built.
		/// </summary>
		public Control(MainForm mainForm)
		{
			// Sets the process working directory to the application base folder, so relative paths
			// resolve against the executable's folder and not against the folder the program was
			// started from.
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

			this.mainForm = mainForm;
			this.application = mainForm.Application;

			this.results = new ResultsCompound(0, signalExponent);
			this.settings = new AnalyzerSettingsCollection();

			// The dialog starts at the persisted default path and recursion flag.
			this.importDlg =
				new AnalyzerImportDlg(new OpenFileSettings() { InputPath = Settings.Default.DefaultPath, SearchInputPathRecursively = Settings.Default.DefaultPathRecursive, Application = this.application });

			this.InitializeImportNode();
			this.InitializeExportNodes();
			this.InitializeAnalysisNodes();
			this.InitializePanels();

			// The raw-data, statistics and segment loops start stopped. They run only after the
			// first import finishes (OnFileImportFinished) or a clear completes
			// (OnFileClearCommand).
			this.RawDataNode.StopUpdateLoop();
			this.StatisticsNode.StopUpdateLoop();
			this.SegmentDisplayNode.StopUpdateLoop();
		}

		/// <summary>
		/// Ends the work of each node. MinMax and PSTH use null checks because only one of them
		/// exists in a given session.
		/// </summary>
		public void Finish()
		{
			this.importDlg.Dispose();

			this.StatisticsNode.Finish();
			this.SegmentDisplayNode.Finish();
			this.MinMaxDisplayNode?.Finish();
			this.PSTHDisplayNode?.Finish();
			this.RawDataNode.Finish();
			this.analysisNode.Finish();
		}
		/// <summary>
		/// The statistics node is created in both branches. Each branch then creates a segment
		/// display, an analysis node and a raw-data node of its own kind and subscribes the
		/// analysis node to the same five events.
		/// </summary>
		private void InitializeAnalysisNodes()
		{
			this.StatisticsNode = new StatisticsNode(this.results, this.settings, this.application);
			this.StatisticsNode.EvtWellSelected += this.OnStatisticsNodeWellSelected;

			// One dialog handler for the given application, handed to whichever analysis node is
			// created.
			var configProviderHandler = new BaseRunnerConfigDialogHandler(this.application);
			if (this.application == MultiwellSettings.enApplication.Cardio)
			{
				// The casts on the next two lines cannot fail because the object was just created
				// as a QTDisplayNode.
				this.SegmentDisplayNode = new QTDisplayNode(this.results, this.settings);
				this.SegmentDisplayNode.EvtChannelChanged += this.OnSegmentDisplayChannelChanged;
				(this.SegmentDisplayNode as QTDisplayNode).EvtQTAnalysis += this.OnQTDisplayNodeQTAnalysisTriggered;
				(this.SegmentDisplayNode as QTDisplayNode).EvtQTSelectionChanged += this.OnQTDisplayNodeQTSelectionChanged;

				this.analysisNode = new CardioAnalysisNode(this.results, this.settings, configProviderHandler);
				this.analysisNode.EvtInstrumentState += this.OnAnalysisInstrumentState;
				this.analysisNode.EvtProgress += this.OnAnalysisProgress;
				this.analysisNode.EvtAnalysisFinished += this.OnAnalysisFinish;
				this.analysisNode.EvtAnalysisStart += this.OnAnalysisStart;
				this.analysisNode.EvtMissingRawDataFiles += this.OnMissingRawDataFiles;


				// The Cardio raw-data node gets no dose, access-mode or threshold subscriptions.
				// The handlers for those events are therefore reached only in Neuro mode.
				this.RawDataNode = new CardioRawDataNode(this.results, this.settings);
				this.RawDataNode.EvtChannelChanged += this.OnRawDataNodeChannelChanged;
				this.RawDataNode.EvtTimeSegmentConfig += this.OnRawDataNodeTimeSegmentConfig;
				this.RawDataNode.EvtTimeSegmentSettingsRequest += this.OnRawDataNodeTimeSegmentSettingRequest;

				// Created only here, so in Neuro mode MinMaxDisplayNode stays null.
				this.MinMaxDisplayNode = new Branelor.Multiwell.AnalyzerNodes.Cardio.MinMaxDisplayNode(this.results, this.settings);
			}
			else
			{
				// The dose handlers further down cast SegmentDisplayNode directly to this type.
				// That cast is valid because those events are subscribed only in this branch.
				this.SegmentDisplayNode = new Branelor.Multiwell.AnalyzerNodes.Neuro.CutoutDisplayMultiViewNode(this.results, this.settings);
				this.SegmentDisplayNode.EvtChannelChanged += this.OnSegmentDisplayChannelChanged;
				this.SegmentDisplayNode.EvtDoseChanged += this.OnSegmentDisplayDoseChanged;

				this.analysisNode = new NeuroAnalysisNode(this.results, this.settings, configProviderHandler);
				this.analysisNode.EvtInstrumentState += this.OnAnalysisInstrumentState;
				this.analysisNode.EvtProgress += this.OnAnalysisProgress;
				this.analysisNode.EvtAnalysisFinished += this.OnAnalysisFinish;
				this.analysisNode.EvtAnalysisStart += this.OnAnalysisStart;
				this.analysisNode.EvtMissingRawDataFiles += this.OnMissingRawDataFiles;

				// The casts to NeuroRawDataNode below are safe for the same reason: the node was
				// just created here.
				this.RawDataNode = new NeuroRawDataNode(this.results, this.settings);
				this.RawDataNode.EvtChannelChanged += this.OnRawDataNodeChannelChanged;
				this.RawDataNode.EvtDoseChanged += this.OnRawDataNodeDoseChanged;
				this.RawDataNode.EvtAccessModeSwitch += this.OnRawDataNodeAccessModeSwitch;
				this.RawDataNode.EvtTimeSegmentConfig += this.OnRawDataNodeTimeSegmentConfig;
				this.RawDataNode.EvtTimeSegmentSettingsRequest += this.OnRawDataNodeTimeSegmentSettingRequest;
				(this.RawDataNode as NeuroRawDataNode).EvtThresholdRequest += this.OnRawDataNodeThresholdRequest;
				(this.RawDataNode as NeuroRawDataNode).EvtThresholdChanged += this.OnRawDataNodeThresholdChanged;

				// Created only in Neuro mode. Its channel, dose and access-mode events feed back
				// into the raw-data and segment nodes.
				this.PSTHDisplayNode = new PSTHDisplayNode(this.results, this.settings);
				this.PSTHDisplayNode.EvtChannelChanged += this.OnPSTHDisplayNodeChannelChanged;
				this.PSTHDisplayNode.EvtDoseChanged += this.OnPSTHDisplayNodeDoseChanged;
				this.PSTHDisplayNode.EvtAccessModeSwitch += this.OnPSTHDisplayNodeAccessModeSwitch;
			}

			// Set after both branches, so whichever analysis node exists gets the main form as its
			// invoker.
			this.analysisNode.UiThreadInvoker = this.mainForm;
		}

		/// <summary>
		/// Only the Neuro graph raises trigger-selection changes. Both graph types report
		/// instrument clicks.
		/// </summary>
		private void InitializePanels()
		{
			this.PanelFileControls = new PanelFileControls();
			this.PanelFileControls.EvtCommand += this.OnFileCommand;

			if (this.application == MultiwellSettings.enApplication.Cardio)
				this.PanelAnalysisGraph = new CardioAnalysisGraph();
			else
			{
				this.PanelAnalysisGraph = new NeuroAnalysisGraph();
				(this.PanelAnalysisGraph as NeuroAnalysisGraph).EvtSelectedTriggerChanged += this.OnSelectedAnalysisTriggerChanged;
			}

			this.PanelAnalysisGraph.EvtInstrumentClick += this.OnAnalysisInstrumentClick;
			// The graph starts disabled. OnAnalysisFinish turns it on through SetEnabled(true).
			this.PanelAnalysisGraph.Enabled = false;

			// Idle(false, ...) is used because no experiment settings exist yet at construction.
			this.uiStateHandler = new UIStateHandler(
				this.PanelFileControls, this.PanelAnalysisGraph);
			this.uiStateHandler.Idle(false, this.analysisNode.AreSettingsModified());

			// The overview starts with a DilutionSeries named "Control" of type None. It is filled
			// and cleared through the shared settings and results.
			this.ExperimentView = new ExperimentOverviewDisplay(
				this.settings, this.results, new DilutionSeries("Control", DilutionSeries.enSeriesType.None));
			this.ExperimentView.EvtWellClicked += this.OnWellClicked;
			this.ExperimentView.Dock = DockStyle.Fill;
			this.ExperimentView.AutoScroll = true;
		}

		/// <summary>
		/// A single SegmentFileReader is shared by all readers of the chosen branch. Cardio wraps
		/// it in an average reader and a triggered-average reader, Neuro wraps it in a cutout
		/// reader.
		/// </summary>
		private void InitializeImportNode()
		{
			var segmentReader = new SegmentFileReader();
			if (this.application == MultiwellSettings.enApplication.Cardio)
			{
				var averageReader = new AverageReader(segmentReader);
				var triggeredAverageReader = new TriggeredAverageReader(segmentReader);

				this.multiwellImportNode = new CardioImportNode(this.results, this.settings, averageReader, triggeredAverageReader);
				(this.multiwellImportNode as CardioImportNode).EvtTemplateImported += this.OnCardioTemplateImported;
			}
			else
			{
				var cutoutReader = new CutoutReader(segmentReader);
				this.multiwellImportNode = new NeuroImportNode(this.results, this.settings, cutoutReader);
				(this.multiwellImportNode as NeuroImportNode).EvtTemplateImported += this.OnNeuroTemplateImported;
			}

			// These three events exist on both import node types, so they are subscribed once,
			// outside the branch.
			this.multiwellImportNode.EvtFileImported += this.OnFileImported;

			this.multiwellImportNode.EvtBadFileFormat += this.OnBadAveragerFile;

			this.multiwellImportNode.EvtFileImportFinished += this.OnFileImportFinished;
		}

		/// <summary>
		/// Both branches give the report node the main form as its invoker. The export node gets no
		/// invoker.
		/// </summary>
		private void InitializeExportNodes()
		{
			if (this.application == MultiwellSettings.enApplication.Cardio)
			{
				this.exportNode = new CardioExportNode(this.results, this.settings);
				this.reportNode = new CardioReportNode(this.results, this.settings);
				this.reportNode.UiThreadInvoker = this.mainForm;
			}
			else
			{
				this.exportNode = new NeuroExportNode(this.results, this.settings);
				this.reportNode = new NeuroReportNode(this.results, this.settings);
				this.reportNode.UiThreadInvoker = this.mainForm;
			}
		}

		/// <summary>
		/// Only informs the user: it names the file and shows the application's product name.
		/// Nothing is changed in settings or results.
		/// </summary>
		private void OnBadAveragerFile(object sender, BaseImportNode.BadFileFormatEventArgs e)
		{
			MessageBox.Show(
				"File " + e.FileName + " has a deprecated file format. " +
				"Please rerun this experiment with the Replayer mode in " + Application.ProductName + " (Version >= 1.2.1)",
				"Could not load .mwc file",
				MessageBoxButtons.OK,
				MessageBoxIcon.Error
			);
		}

		/// <summary>
		/// Runs once per imported file. It increments the file count by one, toward the total set
		/// by SetExpectedFileCount. It then rebuilds the well labels of every loaded experiment,
		/// not only the new one. For example, well label "B2" in an experiment named "Run7" becomes
		/// "B2, Experiment Run7".
		/// </summary>
		private void OnFileImported(object sender, BaseImportNode.FileImportEventArgs e)
		{
			this.PanelFileControls.IncrementFileCount(1);

			var seriesInfo = new Dictionary<WellIdentifier, string>();

			foreach (var experiment in this.settings.Keys)
				foreach (var wellID in this.settings[experiment].Wells)
					seriesInfo.Add(wellID, this.settings[experiment].Plate.Wells[wellID.ID].Label + ", Experiment " + this.settings[experiment].FileNameInfos.ExperimentName);

			this.StatisticsNode.DoseResponseDisplay.Settings.WellLabels = seriesInfo;

			// In Neuro mode the graph learns the trigger options offered by the newly imported
			// experiment's settings.
			if (this.PanelAnalysisGraph is NeuroAnalysisGraph analysisGraph)
				analysisGraph.AddTrigger(this.settings[e.ExperimentID]);

			// Syncs the analysis node with the settings of the experiment that was just imported.
			this.analysisNode.UpdateLocalSettings(this.settings, e.ExperimentID);
		}

		/// <summary>
		/// The steps run in this order: report failed files, mark the import as finished,
		/// optionally reload the current well and reanalyse, then enable controls and restart all
		/// update loops. The code after the await resumes on the UI thread, so the dialogs in the
		/// merge and trigger checks run there.
		/// </summary>
		private async void OnFileImportFinished(object sender, BaseImportNode.FileImportFinishedEventArgs e)
		{
			if (e.FailedImports.Count > 0)
			{
				MessageBox.Show(
					"Importing the following files failed:" + Environment.NewLine + Environment.NewLine +
					string.Join(Environment.NewLine, e.FailedImports.Select(x => x.Item1.ResultFile + ": " + x.Item2)),
					"Error importing file(s)",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error
				);
			}

			this.uiStateHandler.FileImportFinished();

			// If no file produced analysis information, there is nothing to reanalyse, and only
			// the controls and the update loops are restarted.
			if (e.AnalysisInfos.Count > 0)
			{
				// Only touches the current view when its experiment is still loaded and has at
				// least one well.
				if (this.settings.ContainsKey(this.ExperimentView.CurrentExperiment) && this.settings[this.ExperimentView.CurrentExperiment].Wells.Count > 0)
				{
					// Reloads the well only if the raw-data node has nothing loaded yet and at
					// least one of the experiment's raw data files exists on disk.
					if (!this.RawDataNode.HasRawData && this.settings[this.ExperimentView.CurrentExperiment].FileNameInfos.GetRawDataFileNames().Any(File.Exists))
					{
						this.SetWell(this.ExperimentView.CurrentExperiment, this.ExperimentView.CurrentWell);
					}

					this.UpdateThresholdLines(this.ExperimentView.CurrentExperiment, this.ExperimentView.CurrentWell, this.RawDataNode.CurrentChannel);
				}

				// The warning is modal, so the user sees it before the reanalysis starts.
				CheckCorrectTriggeredAnalysisState(e.AnalysisInfos);

				// Task.Run moves the possibly long reanalysis off the UI thread, which keeps the
				// window responsive while it runs.
				await Task.Run(() =>
				{
					this.analysisNode.PerformAnalysisAfterImport(e.AnalysisInfos);
				});

				// The dilution-series merge is resolved before the trigger consistency check. Both
				// run only after the reanalysis has completed.
				CheckSeriesMergeNecessary();
				CheckTriggeredAnalysis();
			}

			// Main-form controls are enabled only if at least one experiment is loaded.
			var hasSettings = this.settings.Count > 0;
			this.mainForm.EnableControls(hasSettings);

			// Every loop is started and continued, including the raw-data loop, which the import
			// command itself does not stop.
			this.RawDataNode.StartUpdateLoop();
			this.RawDataNode.ContinueUpdateLoop();
			this.StatisticsNode.StartUpdateLoop();
			this.StatisticsNode.ContinueUpdateLoop();
			this.SegmentDisplayNode.StartUpdateLoop();
			this.SegmentDisplayNode.ContinueUpdateLoop();
			this.MinMaxDisplayNode?.StartUpdateLoop();
			this.MinMaxDisplayNode?.ContinueUpdateLoop();
			this.PSTHDisplayNode?.StartUpdateLoop();
			this.PSTHDisplayNode?.ContinueUpdateLoop();
		}
		/// <summary>
		/// Only warns; the reanalysis itself happens in PerformAnalysisAfterImport. Type mismatches
		/// (NeedsContinuousReanalysis) take precedence over source mismatches. For example, with 3
		/// imports of which 2 need continuous reanalysis, the third branch reports "2 of the
		/// imported files ...". If neither count is above zero, no message is shown.
		/// </summary>
		private static void CheckCorrectTriggeredAnalysisState(Dictionary<ExperimentIdentifier, BaseImportNode.ImportAnalysisInfos> importInfos)
		{
			var numImported = importInfos.Count;
			var numWrongTriggerType = importInfos.Values.Count(x => x.NeedsContinuousReanalysis);
			var numWrongTriggerSource = importInfos.Values.Count(x => x.NeedsTriggeredReanalysis);

			if (numWrongTriggerType == 0 && numWrongTriggerSource == 0)
				return;

			var message = "";
			// Single-file case: the message names the kind of mismatch and is followed by the
			// reanalysis sentence.
			if (numImported == 1)
			{
				if (numWrongTriggerType > 0)
					message = "The imported file contains results from a triggered analysis, but the current analysis is non-triggered. ";
				else if (numWrongTriggerSource > 0)
				{
					// With only one import, First() returns that import. An original source of
					// Disabled means the file was not triggered. Any other source means a
					// different trigger.
					var src = importInfos.Values.First().OriginalTriggerSource;
					message = src == enAnalysisTriggerSource.Disabled
						? "The imported file contains results from a non-triggered analysis, but the current analysis is triggered. "
						: "The imported file contains results from a triggered analysis, but the trigger does not match the current analysis trigger. ";
				}
				message += "In order to merge the imported file with the current analysis, it will be reanalyzed.";
			}
			else
			{
				// Several files, exactly one of which has a type mismatch. When this branch
				// applies, source mismatches in other files are not mentioned.
				if (numWrongTriggerType == 1)
				{
					message = "One of the imported files contains results from a triggered analysis, but the current analysis is non-triggered. ";
					message += "In order to merge the imported file with the current analysis, it will be reanalyzed.";
				}
				else if (numWrongTriggerSource == 1)
				{
					// The predicate picks the one file that needs triggered reanalysis, so the
					// wording follows that file's original source.
					var src = importInfos.Values.First(x => x.NeedsTriggeredReanalysis).OriginalTriggerSource;
					message = src == enAnalysisTriggerSource.Disabled
						? "One of the imported files contains results from a non-triggered analysis, but the current analysis is triggered. "
						: "One of the imported files contains results from a triggered analysis, but the trigger does not match the current analysis trigger. ";
					message += "In order to merge the imported file with the current analysis, it will be reanalyzed.";
				}
				else
				{
					// Both counts are greater than one or zero here. Only the type count is
					// reported whenever it is non-zero.
					if (numWrongTriggerType > 0)
						message = numWrongTriggerType.ToString() +
						          " of the imported files contains results from a triggered analysis, but the current analysis is non-triggered. ";
					else if (numWrongTriggerSource > 0)
						message = numWrongTriggerSource +
						          " of the imported files contains results from either a non-triggered analysis, of from a triggered analysis with the wrong trigger. ";
					message += "In order to merge the imported files with the current analysis, it will be reanalyzed.";
				}
			}

			// Has only an OK button. The user cannot decline the reanalysis.
			MessageBox.Show(message, "Analysis after file import necessary", MessageBoxButtons.OK);
		}

		/// <summary>
		/// Applies to Neuro only, and only with a Neuro graph. If every loaded experiment uses the
		/// same trigger source, that source is set on both the analysis node and the graph.
		/// Otherwise the user is warned and both fall back to continuous analysis. A distinct count
		/// of 0, as with no settings at all, also takes the warning branch.
		/// </summary>
		private void CheckTriggeredAnalysis()
		{
			if (this.analysisNode is NeuroAnalysisNode nan)
			{
				if (!(this.PanelAnalysisGraph is NeuroAnalysisGraph nag))
					return;

				if (this.settings.GetAll().Select(x => x.TriggeredAnalysis).Distinct().Count() == 1)
				{
					// All sources are equal here, so the first experiment's source stands for all
					// of them.
					var triggerSource = this.settings.First().Value.TriggeredAnalysis;

					if (triggerSource == enAnalysisTriggerSource.Disabled)
					{
						nan.SetContinuousAnalysis();
						nag.DisableAllTriggers();
					}
					else if (triggerSource == enAnalysisTriggerSource.ElectricalStimulation)
					{
						nan.SetTriggeredAnalysis(triggerSource);
						nag.EnableTrigger(enAnalysisTriggerSource.ElectricalStimulation, true);
					}
					else
					{
						var used = new List<InfoLed>();
						// Led0, Led1 and Led2 collect the LED info at index 0, 1 or 2 from every
						// experiment's LED stimulator, so their wavelengths can be compared.
						switch (triggerSource)
						{
							case enAnalysisTriggerSource.Led0:
								used.AddRange(this.settings.GetAll().Select(x => x.ApplicationSettings.LedStimulatorSettings.LedStimulator.GetLedInfo(0)));
								break;
							case enAnalysisTriggerSource.Led1:
								used.AddRange(this.settings.GetAll().Select(x => x.ApplicationSettings.LedStimulatorSettings.LedStimulator.GetLedInfo(1)));
								break;
							case enAnalysisTriggerSource.Led2:
								used.AddRange(this.settings.GetAll().Select(x => x.ApplicationSettings.LedStimulatorSettings.LedStimulator.GetLedInfo(2)));
								break;
						}

						nag.EnableTrigger(triggerSource, true);

						// The triggered analysis is set in both branches. A wavelength mismatch
						// only adds a warning; it does not fall back to continuous analysis.
						if (used.Select(x => x.Wavelength).Distinct().Count() == 1)
						{
							nan.SetTriggeredAnalysis(triggerSource);
						}
						else
						{
							MessageBox.Show("The Triggered Analysis LED source is not consistent between files.", "Inconsistent Triggered Analysis",
								MessageBoxButtons.OK, MessageBoxIcon.Warning);

							nan.SetTriggeredAnalysis(triggerSource);
						}
					}
				}
				else
				{
					MessageBox.Show("The Triggered Analysis source is not consistent between files.", "Inconsistent Triggered Analysis",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);

					nan.SetContinuousAnalysis();
					nag.DisableAllTriggers();
				}
			}
		}

		/// <summary>
		/// A merge is offered only when at least one experiment's first compound has a dilution
		/// series type other than None, more than one experiment is loaded, and the series are not
		/// all equal. Cancelling the dialog leaves the results unchanged. OK applies the merged
		/// series from the dialog, which starts from DilutionSeriesMerger's proposal.
		/// </summary>
		private void CheckSeriesMergeNecessary()
		{
			if (this.settings.Values.Any(x => x.ExperimentSettings.Compounds[0].DilutionSeries.SeriesType != DilutionSeries.enSeriesType.None)
					&& this.settings.Count > 1 && !this.CheckSeriesForEquality())
			{
				var merged = DilutionSeriesMerger.Merge(this.settings.Values.Select(x => x.ExperimentSettings.Compounds.First().DilutionSeries));

				using (var dlg = new DilutionSeriesMergeDlg(this.settings, merged))
				{
					if (dlg.ShowDialog() == DialogResult.OK)
						this.results.SetDilutionSeriesStrict(dlg.MergedDilutionSeries);
				}
			}
		}

		/// <summary>
		/// Compares every pair until one differs. With series [A, A, B], the pair i=0, j=2 fails
		/// and the method returns false. An empty list or a single entry returns true.
		/// </summary>
		private bool CheckSeriesForEquality()
		{
			var list = this.settings.Select(x => x.Value.ExperimentSettings.Compounds[0].DilutionSeries).ToList();
			for (int i = 0; i < list.Count; i++)
				for (int j = i + 1; j < list.Count; j++)
					if (!list[i].Equals(list[j]))
						return false;
				
			return true;
		}

		/// <summary>
		/// Dispatches the file panel's commands. Cancelled tells the import, save and analyze
		/// handlers to stop the running operation instead of starting one. Clear ignores the flag.
		/// An unknown command throws.
		/// </summary>
		private async void OnFileCommand(object sender, PanelFileControls.CommandEventArgs e)
		{
			switch (e.Command)
			{
				case PanelFileControls.enCommand.Import:
					await this.OnFileImportCommand(e.Cancelled);
					break;
				case PanelFileControls.enCommand.Clear:
					this.OnFileClearCommand();
					break;
				case PanelFileControls.enCommand.Save:
					await this.OnFileSaveCommand(e.Cancelled);
					break;
				case PanelFileControls.enCommand.Analyze:
					this.OnFileAnalysisCommand(e.Cancelled);
					break;
				default: throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// With Cancelled set, the analysis in progress is cancelled. Otherwise a new analysis
		/// starts from the Results instrument.
		/// </summary>
		private void OnFileAnalysisCommand(bool cancelled)
		{
			if (cancelled)
				this.analysisNode.Cancel();
			else
				this.analysisNode.PrepareAndStartAnalysis(enAnalysisInstrument.Results, null, true);
		}

		/// <summary>
		/// The cancel path marks the UI as cancelled before telling the import node to stop. In the
		/// normal path, the display loops are paused only after the dialog returns OK, and the
		/// import is awaited before the panel returns to idle.
		/// </summary>
		private async Task OnFileImportCommand(bool cancelled)
		{
			if (cancelled)
			{
				this.uiStateHandler.FileImportCancelled();
				this.multiwellImportNode.Cancel();

			}
			else
			{
				if (this.importDlg.ShowDialog() == DialogResult.OK)
				{
					// The expected count is the number of selected experiments. OnFileImported
					// counts toward it one file at a time.
					this.PanelFileControls.SetExpectedFileCount(this.importDlg.SelectedExperiments.Count);
					this.uiStateHandler.FileImportRunning();
					
					// The raw-data loop is not paused here. The statistics, segment, MinMax and
					// PSTH loops are paused and are restarted by OnFileImportFinished.
					this.StatisticsNode.StopUpdateLoop();
					this.SegmentDisplayNode.StopUpdateLoop();
					this.MinMaxDisplayNode?.StopUpdateLoop();
					this.PSTHDisplayNode?.StopUpdateLoop();

					await this.ImportExperiments(this.importDlg.SelectedExperiments);

					this.uiStateHandler.Idle(this.settings.Count > 0, this.analysisNode.AreSettingsModified());
				}

				// The path and recursion flag are persisted even if the dialog was cancelled, so a
				// navigation without importing is still remembered.
				Settings.Default.DefaultPath = this.importDlg.Settings.InputPath;
				Settings.Default.DefaultPathRecursive = this.importDlg.Settings.SearchInputPathRecursively;
				Settings.Default.Save();

				// If the imported experiments include the one currently shown, the current well is
				// reloaded so the views pick up the new data.
				if (this.importDlg.SelectedExperiments != null &&
				    this.importDlg.SelectedExperiments.Any(x => x.Experiment == this.ExperimentView.CurrentExperiment))
				{
					this.SetWell(this.ExperimentView.CurrentExperiment, this.ExperimentView.CurrentWell);
				}
			}
		}

		/// <summary>
		/// An empty selection skips the import node entirely. Only InvalidFileException is handled
		/// here; any other exception propagates to the awaiting command handler.
		/// </summary>
		private async Task ImportExperiments(HashSet<ExperimentInfo> experiments)
		{
			try
			{
				if (experiments.Count > 0)
					await this.multiwellImportNode.ImportFilesAsync(experiments);
			}
			catch (BaseImportNode.InvalidFileException ex)
			{
				MessageBox.Show(
					"Loading of file " + ex.FileName + " failed!\r\n\r\n" + ex.Message, "Error loading file", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// The loops stopped for the import are restarted as after an import that yields nothing.
				this.OnFileImportFinished(this, new BaseImportNode.FileImportFinishedEventArgs(new Dictionary<ExperimentIdentifier, BaseImportNode.ImportAnalysisInfos>(), new List<(ExperimentInfo, string)>()));
			}
		}

		/// <summary>
		/// The order matters: first stop every loop, then empty the shared results and settings,
		/// then clear each view, the analysis and the report. After that the controls are disabled,
		/// the Neuro triggers removed and the UI reset. Unlike an import, the loops are only
		/// started again here, without ContinueUpdateLoop.
		/// </summary>
		private void OnFileClearCommand()
		{
			this.RawDataNode.StopUpdateLoop();
			this.StatisticsNode.StopUpdateLoop();
			this.SegmentDisplayNode.StopUpdateLoop();
			this.MinMaxDisplayNode?.StopUpdateLoop();
			this.PSTHDisplayNode?.StopUpdateLoop();

			// The shared objects are emptied in place, before the views are cleared, so no view
			// keeps data that is no longer in results or settings.
			this.results.Clear();
			this.settings.Clear();

			this.StatisticsNode.DoseResponseDisplay.ClearAllData(true);
			this.SegmentDisplayNode.Clear();
			this.MinMaxDisplayNode?.Clear();
			this.PSTHDisplayNode?.Clear();
			this.ExperimentView.Clear();
			this.RawDataNode.Clear();

			this.analysisNode.Clear();

			this.reportNode.Clear();

			this.mainForm.EnableControls(false);

			if (this.PanelAnalysisGraph is NeuroAnalysisGraph analysisGraph)
				analysisGraph.ClearTriggers();

			this.uiStateHandler.FileClear();

			this.RawDataNode.StartUpdateLoop();
			this.StatisticsNode.StartUpdateLoop();
			this.SegmentDisplayNode.StartUpdateLoop();
			this.MinMaxDisplayNode?.StartUpdateLoop();
			this.PSTHDisplayNode?.StartUpdateLoop();
		}

		/// <summary>
		/// The report sheet settings dialog comes first. Anything but OK returns before the UI
		/// enters its saving state. The save count expects three steps (segment files, results
		/// file, report). A cancelled file dialog adds all three at once so the count still
		/// completes.
		/// </summary>
		private async Task OnFileSaveCommand(bool cancelled)
		{
			if (cancelled)
			{
				this.reportNode.Cancel();
			}
			else
			{
				using (var dlg = new ReportSheetSettingsDlg(this.settings.ReportSheetSettings, this.application, true))
				{
					dlg.ShowDialog();
					if (dlg.DialogResult != DialogResult.OK)
						return;
				}

				// Three matches the three IncrementSaveCount(1) calls below and the single
				// IncrementSaveCount(3) call.
				this.PanelFileControls.SetExpectedSaveCount(3);
				this.uiStateHandler.FileSaveRunning();

				using (var dlg = new SaveFileDialog())
				{
					dlg.FileOk += SaveFileDialogExtensionChecker.CheckForExtension(".mwa");
					dlg.Title = "Location of save file";
					dlg.Filter = Application.ProductName + " files (*.mwa)|*.mwa";
					if (!string.IsNullOrEmpty(this.settings.LastExportFileName))
						dlg.FileName = this.settings.LastExportFileName;
					if (dlg.ShowDialog(this.mainForm) == DialogResult.OK && !string.IsNullOrEmpty(dlg.FileName))
					{
						// Only the bare name is kept and offered as the default name in later
						// dialogs. For example, "out\\run5.mwa" is stored as "run5".
						this.settings.LastExportFileName = Path.GetFileNameWithoutExtension(dlg.FileName);

						// The three steps are awaited one after another, so each increment happens
						// only after its step has completed.
						await this.exportNode.ExportSegmentFilesAsync(dlg.FileName);
						this.PanelFileControls.IncrementSaveCount(1);

						await this.exportNode.ExportResultsFileAsync(dlg.FileName);
						this.PanelFileControls.IncrementSaveCount(1);

						await this.GenerateReport();
						this.PanelFileControls.IncrementSaveCount(1);
					}
					else
						this.PanelFileControls.IncrementSaveCount(3);
				}

				// Returns to idle with true whatever the outcome of the file dialog.
				this.uiStateHandler.Idle(true, this.analysisNode.AreSettingsModified());
			}
		}

		/// <summary>
		/// Does nothing if reporting is disabled. The user is asked for a PDF name when the stored
		/// name is empty, has no directory part, names a folder that does not exist, or names a
		/// file that already exists. For example, "report.pdf" has no directory part, so the dialog
		/// opens. Cancelling that dialog ends the loop. A failed write offers Retry, which asks for
		/// a name again, or Cancel, which stops.
		/// </summary>
		private async Task GenerateReport()
		{
			var abort = !this.settings.ReportSheetSettings.Enabled;
			var askForFileName = string.IsNullOrEmpty(this.settings.ReportSheetSettings.FileName)
				|| string.IsNullOrEmpty(Path.GetDirectoryName(this.settings.ReportSheetSettings.FileName))
			  || !Directory.Exists(Path.GetDirectoryName(this.settings.ReportSheetSettings.FileName))
				|| File.Exists(this.settings.ReportSheetSettings.FileName);
			while (!abort)
			{
				if (askForFileName)
				{
					using (var dlg = new SaveFileDialog())
					{
						dlg.FileOk += SaveFileDialogExtensionChecker.CheckForExtension(".pdf");
						dlg.Title = "Location of report file";
						dlg.Filter = "PDF files (*.pdf)|*.pdf";
						if (!string.IsNullOrEmpty(this.settings.LastExportFileName))
							dlg.FileName = this.settings.LastExportFileName;
						if (dlg.ShowDialog(this.mainForm) == DialogResult.OK && !string.IsNullOrEmpty(dlg.FileName))
						{
							this.settings.ReportSheetSettings.FileName = dlg.FileName;
							this.settings.LastExportFileName = Path.GetFileNameWithoutExtension(dlg.FileName);
						}
						else
							break;

						// Reached only after a name was chosen. The next pass uses that name
						// directly unless a failed write asks again.
						askForFileName = false;
					}
				}

				var writeResult = await this.reportNode.GenerateReportAsync(this.settings.ReportSheetSettings.FileName);
				// From here on, abort means the write succeeded. A successful write ends the loop.
				abort = writeResult.IsOK();
				if (!abort)
				{
					string message;
					// If the file exists, the message suggests a locked or read-only file.
					// Otherwise it points to the folder's write permission. The message from the
					// report node is appended in both cases.
					if (File.Exists(this.settings.ReportSheetSettings.FileName))
					{
						message = "Writing to " + this.settings.ReportSheetSettings.FileName + " failed! Please make sure that you"
							+ " have write access to the file and that it is not opened in another program.";
					}
					else
					{
						message = "Writing to " + this.settings.ReportSheetSettings.FileName + " failed! Please make sure that you"
							+ " have write access to the file location.";
					}
					message += Environment.NewLine + Environment.NewLine;
					message += writeResult.Message;

					if (MessageBox.Show(message, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry)
						askForFileName = true;
					else
						abort = true;
				}
			}
		}

		/// <summary>
		/// The Results instrument opens the export dialog, and only while no analysis runs. Every
		/// other instrument goes to the analysis node together with the currently shown experiment
		/// and well.
		/// </summary>
		private void OnAnalysisInstrumentClick(object sender, PanelAnalysisGraph.InstrumentClickEventArgs e)
		{
			if (e.Instrument == enAnalysisInstrument.Results)
			{
				if (!this.analysisIsRunning)
					this.ExportResults();
			}
			else
				this.analysisNode.InstrumentInteraction(e.Instrument, this.ExperimentView.CurrentExperiment, this.ExperimentView.CurrentWell);
		}

		/// <summary>
		/// Every instrument state from the event is passed to the UI state handler before the
		/// Analyze button is updated.
		/// </summary>
		private void OnAnalysisInstrumentState(object sender, BaseApplicationAnalysisNode.InstrumentStateUpdateEventArgs e)
		{
			foreach (var pair in e.InstrumentStates)
				this.uiStateHandler.InstrumentState(pair.Key, pair.Value);

			// The Analyze button state is changed only while no analysis runs, so a running
			// analysis keeps its cancel state. It is enabled when at least one instrument is
			// Modified.
			if (!this.analysisIsRunning)
			{
				if (e.InstrumentStates.Values.Any(x => x == BaseAnalysisSettingsHandler.enInstrumentState.Modified))
					this.PanelFileControls.SetTaskState(UIStateHandler.enTask.Analyze, UIStateHandler.enTaskState.Idle);
				else
					this.PanelFileControls.SetTaskState(UIStateHandler.enTask.Analyze, UIStateHandler.enTaskState.Disabled);
			}

			// Sets the analysis source highlight from the root and source instruments, or removes
			// it when the event carries no source.
			if (e.SetAnalysisSource)
				this.uiStateHandler.SetAnalysisSource(e.RootInstrument, e.SourceInstrument);
			else
				this.uiStateHandler.ClearAnalysisSource();
		}

		/// <summary>
		/// The flag is cleared before EnableControls, so the main form gets true. Threshold lines
		/// are refreshed only if an experiment is loaded. EnableForSafeProcessing(false) comes last
		/// and restores the experiment view's enabled state from before the analysis.
		/// </summary>
		private void OnAnalysisFinish(object sender, BaseApplicationAnalysisNode.AnalysisFinishedEventArgs e)
		{
			this.uiStateHandler.Idle(true, this.analysisNode.AreSettingsModified());
			this.analysisIsRunning = false;

			this.RawDataNode.SignalAnalysisStop();
			this.SegmentDisplayNode.SetAnalysisIsRunning(false);
			this.MinMaxDisplayNode?.SetAnalysisIsRunning(false);
			this.PSTHDisplayNode?.SetAnalysisIsRunning(false);

			this.mainForm.EnableControls(!this.analysisIsRunning);

			if (this.settings.Count > 0)
				this.UpdateThresholdLines(this.ExperimentView.CurrentExperiment, this.ExperimentView.CurrentWell, this.RawDataNode.CurrentChannel);
			this.mainForm.SetTaskbarProgress(0);
			this.ExperimentView.RefreshBitmaps();
			this.PanelAnalysisGraph.SetEnabled(true);
			this.EnableForSafeProcessing(false);
		}

		/// <summary>
		/// Non-null only between the start and the finish of an analysis. It remembers the state to
		/// restore when the analysis finishes.
		/// </summary>
		private PreAnalysisState preAnalysisState = null;

		/// <summary>
		/// Always passes the flag on to the raw-data node. The null check makes the snapshot happen
		/// only once: a second enable does not overwrite the saved state, and a disable without a
		/// saved state changes nothing else.
		/// </summary>
		private void EnableForSafeProcessing(bool enable)
		{
			this.RawDataNode.EnableForSafeProcessing(enable);
			if (enable && this.preAnalysisState == null)
			{
				this.preAnalysisState = new PreAnalysisState()
				{
					EnabledRawDataView = this.ExperimentView.Enabled,
					RawDataMode = this.RawDataNode.GetAccessMode()
				};
				this.ExperimentView.SetEnabled(false);
			}
			else if (!enable && this.preAnalysisState != null)
			{
				this.ExperimentView.SetEnabled(this.preAnalysisState.EnabledRawDataView);
				this.preAnalysisState = null;
			}
		}

		/// <summary>
		/// The state snapshot is taken before anything is disabled, so it records the view as the
		/// user left it. The flag is set before EnableControls, so the main form gets false.
		/// </summary>
		private void OnAnalysisStart(object sender, BaseApplicationAnalysisNode.AnalysisStartEventArgs e)
		{
			this.EnableForSafeProcessing(true);
			this.uiStateHandler.AnalysisRunning();
			this.uiStateHandler.SetProgress(e.RootInstrument, 0);
			// The panel's analysis progress is measured against 100.
			this.PanelFileControls.SetExpectedAnalysisCount(100);
			this.analysisIsRunning = true;

			this.RawDataNode.SignalAnalysisStart(e.RootInstrument);
			this.SegmentDisplayNode.SetAnalysisIsRunning(true);
			this.MinMaxDisplayNode?.SetAnalysisIsRunning(true);
			this.PSTHDisplayNode?.SetAnalysisIsRunning(true);
			this.mainForm.EnableControls(!this.analysisIsRunning);

			this.mainForm.SetTaskbarProgress(0);
			this.PanelAnalysisGraph.SetEnabled(false);
		}

		/// <summary>
		/// The same value goes to the instrument's progress, the taskbar and the file panel.
		/// </summary>
		private void OnAnalysisProgress(object sender, BaseApplicationAnalysisNode.AnalysisProgressEventArgs e)
		{
			this.uiStateHandler.SetProgress(e.RootInstrument, e.Value);
			this.mainForm.SetTaskbarProgress(e.Value);
			PanelFileControls.SetAnalysisProgress(e.Value);
		}

		/// <summary>
		/// The export handler is attached only while the dialog is open. After the dialog closes,
		/// it no longer reaches OnExportResults.
		/// </summary>
		public void ExportResults()
		{
			using (var dlg = new ExportAnalyzerResultsDlg(this.settings, this.results))
			{
				dlg.EvtExport += this.OnExportResults;
				dlg.ShowDialog();
				dlg.EvtExport -= this.OnExportResults;
			}
		}

		/// <summary>
		/// The WinForms FilterIndex starts at 1. Index 1 is the CSV entry of the filter and index 2
		/// the Excel entry, and the extension checker uses the same numbering. Only IOException is
		/// caught; it is reported as a file that cannot be accessed.
		/// </summary>
		private void OnExportResults(object sender, ExportAnalyzerResultsDlg.ExportEventArgs e)
		{
			using (var dlg = new SaveFileDialog())
			{
				dlg.FileOk +=
					SaveFileDialogExtensionChecker.CheckForExtensions(new Dictionary<int, string>() {
						{ 1, ".csv" },
						{ 2, ".xlsx" }
					});
				dlg.Title = "Export Results";
				dlg.Filter = "CSV files (*.csv)|*.csv|Excel files (*.xlsx)|*.xlsx";
				dlg.AddExtension = true;
				if (!string.IsNullOrEmpty(this.settings.LastExportFileName))
					dlg.FileName = this.settings.LastExportFileName;
				if (dlg.ShowDialog(this.mainForm) == DialogResult.OK && !string.IsNullOrEmpty(dlg.FileName))
				{
					this.settings.LastExportFileName = Path.GetFileNameWithoutExtension(dlg.FileName);
					var fileInfo = new FileInfo(dlg.FileName);
					try
					{
						// FileMode.Create replaces an existing file. The stream is closed once the
						// chosen engine has finished writing.
						using (var stream = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite))
						{
							if (dlg.FilterIndex == 1)
								ExportCsvResultsInternal(stream, e.ExportConfig);
							else if (dlg.FilterIndex == 2)
								ExportExcelResultsInternal(stream, e.ExportConfig);
						}
					}
					catch (IOException)
					{
						MessageBox.Show("An error occurred while writing the file. Please make sure that the File is accessible and not already open.",
										"Error writing file", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
		}

		/// <summary>
		/// Requires at least one loaded experiment: Values.First() throws InvalidOperationException
		/// when settings is empty. The compounds come from the first experiment only. Write's
		/// result is checked, and a failure shows its message.
		/// </summary>
		private void ExportCsvResultsInternal(Stream stream, ExportConfiguration config)
		{
			using (var writer = new CsvResultsExportEngine(stream))
			{
				var resultsExporter = new AnalyzerResultsExporter(this.results, this.settings);
				resultsExporter.VoltageUnit = "pV";
				resultsExporter.Compounds = this.settings.Values.First().ExperimentSettings.Compounds;
				resultsExporter.ExportConfig = config;
				resultsExporter.Plate = new InfoPlate();
				resultsExporter.Plate.Initialize(InfoPlate.enPlateLayout.Plate_24W300_30GMA);
				resultsExporter.ExportEngine = writer;

				var result = resultsExporter.Write();
				if (!result.IsOK())
				{
					MessageBox.Show(result.Message, "Error writing results", MessageBoxButtons.OK,
										MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Set up the same way as the CSV export and with the same precondition. Only the export
		/// engine is different.
		/// </summary>
		private void ExportExcelResultsInternal(Stream stream, ExportConfiguration config)
		{
			using (var writer = new ExcelResultsExportEngine(stream))
			{
				var resultsExporter = new AnalyzerResultsExporter(this.results, this.settings);
				resultsExporter.VoltageUnit = "pV";
				resultsExporter.Compounds = this.settings.Values.First().ExperimentSettings.Compounds;
				resultsExporter.ExportConfig = config;
				resultsExporter.Plate = new InfoPlate();
				resultsExporter.Plate.Initialize(InfoPlate.enPlateLayout.Plate_24W300_30GMA);
				resultsExporter.ExportEngine = writer;

				var result = resultsExporter.Write();
				if (!result.IsOK())
				{
					MessageBox.Show(result.Message, "Error writing results", MessageBoxButtons.OK,
										MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Ignores clicks on experiments that are no longer in settings, for example after a clear.
		/// </summary>
		private void OnWellClicked(object sender, ExperimentWellView.WellClickedEventArgs e)
		{
			if (this.settings.ContainsKey(e.ExperimentIdentifier))
			{
				this.SetWell(e.ExperimentIdentifier, e.WellID);
			}
		}

		/// <summary>
		/// The statistics node receives only the well. All other nodes receive the experiment and
		/// the well.
		/// </summary>
		private void SetWell(ExperimentIdentifier experiment, WellIdentifier well)
		{
			this.SegmentDisplayNode.SetCurrentWell(experiment, well);
			this.MinMaxDisplayNode?.SetCurrentWell(experiment, well);
			this.PSTHDisplayNode?.SetCurrentWell(experiment, well);
			this.RawDataNode.SetCurrentWell(experiment, well);
			this.StatisticsNode.SetCurrentWell(well);
		}

		/// <summary>
		/// A well selected in the statistics view is also selected in the experiment overview.
		/// </summary>
		private void OnStatisticsNodeWellSelected(object sender, StatisticsNode.WellSelectEventArgs e)
		{
			this.ExperimentView.SelectWell(e.Experiment, e.Well);
		}
		/// <summary>
		/// The three channel handlers form a group. Each one updates the two nodes other than the
		/// sender, so a change in one view reaches the other two without being sent back to its
		/// source.
		/// </summary>
		private void OnRawDataNodeChannelChanged(object sender, BaseAnalysisNode.ChannelChangedEventArgs e)
		{
			this.SegmentDisplayNode.SetCurrentChannel(e.ChannelID);
			this.PSTHDisplayNode?.SetCurrentChannel(e.ChannelID);
		}

		/// <summary>
		/// Neuro only: this event is subscribed only when the segment display is a
		/// CutoutDisplayMultiViewNode, so the direct cast cannot fail.
		/// </summary>
		private void OnRawDataNodeDoseChanged(object sender, BaseAnalysisNode.DoseChangedEventArgs e)
		{
			((CutoutDisplayMultiViewNode)this.SegmentDisplayNode).SetCurrentDose(e.Dose);
			this.PSTHDisplayNode?.SetCurrentDose(e.Dose);
		}

		/// <summary>
		/// Access-mode changes go from the raw-data node to the PSTH node.
		/// OnPSTHDisplayNodeAccessModeSwitch handles the reverse direction.
		/// </summary>
		private void OnRawDataNodeAccessModeSwitch(object sender, RawDataManager.enAccessMode accessMode)
		{
			this.PSTHDisplayNode?.SetAccessMode(accessMode);
		}

		private void OnPSTHDisplayNodeChannelChanged(object sender, BaseAnalysisNode.ChannelChangedEventArgs e)
		{
			this.RawDataNode.SetCurrentChannel(e.ChannelID);
			this.SegmentDisplayNode.SetCurrentChannel(e.ChannelID);
		}

		/// <summary>
		/// The same cast assumption as in OnRawDataNodeDoseChanged: the PSTH node exists only in
		/// Neuro mode.
		/// </summary>
		private void OnPSTHDisplayNodeDoseChanged(object sender, BaseAnalysisNode.DoseChangedEventArgs e)
		{
			this.RawDataNode.SetCurrentDose(e.Dose);
			((CutoutDisplayMultiViewNode)this.SegmentDisplayNode).SetCurrentDose(e.Dose);
		}

		private void OnPSTHDisplayNodeAccessModeSwitch(object sender, PSTHDisplayNode.AccessModeSwitchEventArgs e)
		{
			this.RawDataNode.SetAccessMode(e.AccessMode);
		}

		private void OnSegmentDisplayChannelChanged(object sender, BaseAnalysisNode.ChannelChangedEventArgs e)
		{
			this.RawDataNode.SetCurrentChannel(e.ChannelID);
			this.PSTHDisplayNode?.SetCurrentChannel(e.ChannelID);
		}

		private void OnSegmentDisplayDoseChanged(object sender, BaseAnalysisNode.DoseChangedEventArgs e)
		{
			this.RawDataNode.SetCurrentDose(e.Dose);
			this.PSTHDisplayNode?.SetCurrentDose(e.Dose);
		}

		/// <summary>
		/// The raw-data node asks for the threshold lines of a channel, and this fetches them from
		/// the analysis node.
		/// </summary>
		private void OnRawDataNodeThresholdRequest(object sender, NeuroRawDataNode.ThresholdRequestEventArgs e)
		{
			this.UpdateThresholdLines(e.Experiment, e.Well, e.Channel);
		}

		/// <summary>
		/// StartAnalysis from the event decides whether the analysis node also runs the new time
		/// segment configuration.
		/// </summary>
		private void OnRawDataNodeTimeSegmentConfig(object sender, RawDataNode.TimeSegmentConfigEventArgs e)
		{
			this.analysisNode.SetTimeSegmentConfig(e.RunnerConfig, e.StartAnalysis);
		}

		/// <summary>
		/// Round trip: the raw-data node asks, the analysis node supplies the local time segment
		/// settings of that experiment and well, and the raw-data node then shows its ROI dialog
		/// with them.
		/// </summary>
		private void OnRawDataNodeTimeSegmentSettingRequest(object sender, RawDataNode.TimeSegmentSettingsRequestEventArgs e)
		{
			var settings = this.analysisNode.GetLocalTimeSegmentSettings(e.Experiment, e.Well);
			this.RawDataNode.SetTimeSegmentSettingsAndShowRoiDialog(e.Experiment, e.Well, settings);
		}

		/// <summary>
		/// Does nothing in Cardio mode. In Neuro mode, a missing local threshold turns both lines
		/// off with value 0. Otherwise the rising and falling flags and values are drawn as stored.
		/// </summary>
		private void UpdateThresholdLines(
			ExperimentIdentifier exp, WellIdentifier well,
			int channel)
		{
			if (this.application == MultiwellSettings.enApplication.Neuro)
			{
				var threshold = (this.analysisNode as NeuroAnalysisNode).GetLocalThreshold(exp, well, channel);
				if (threshold != null)
				{
					(this.RawDataNode as NeuroRawDataNode).SetThresholdLines(channel,
											  threshold.RisingThreshold, threshold.RisingThresholdValue,
											  threshold.FallingThreshold, threshold.FallingThresholdValue);
				}
				else
				{
					(this.RawDataNode as NeuroRawDataNode).SetThresholdLines(channel,
											  false, 0, false, 0);
				}
			}
		}

		/// <summary>
		/// One slider value becomes exactly one active threshold. RisingThreshold true gives (true,
		/// v, false, v), false gives (false, v, true, v). The value is then applied and the
		/// analysis started for that channel.
		/// </summary>
		private void OnRawDataNodeThresholdChanged(object sender, NeuroRawDataNode.ThresholdChangedEventArgs e)
		{
			var config = new NeuroAnalysisNode.ThresholdConfig(e.RisingThreshold, e.ThresholdValue, !e.RisingThreshold, e.ThresholdValue);
			(this.analysisNode as NeuroAnalysisNode).SetThresholdAndStart(e.Experiment, e.Well, e.Channel, config);
		}

		/// <summary>
		/// The parameters are stored before StartQTAnalysis, so the analysis runs with the set name
		/// and detection target from this event.
		/// </summary>
		private void OnQTDisplayNodeQTAnalysisTriggered(object sender, QTDisplayNode.QTAnalysisEventArgs e)
		{
			(this.analysisNode as CardioAnalysisNode).SetQTParameters(e.Experiment, e.Well, e.ParameterSetName, e.DetectionTarget);
			(this.analysisNode as CardioAnalysisNode).StartQTAnalysis(e.Experiment, e.Well);
		}

		/// <summary>
		/// Passes the QT selection for this experiment and well to the Cardio analysis node.
		/// </summary>
		private void OnQTDisplayNodeQTSelectionChanged(object sender, QTDisplayNode.QTSelectionEventArgs e)
		{
			(this.analysisNode as CardioAnalysisNode).SetQTSelection(e.Experiment, e.Well, e.SelectionTarget);
		}

		/// <summary>
		/// Environment.GetCommandLineArgs puts the executable path at index 0, so the search for
		/// "-o" starts at 1. A file name must follow "-o". With ["app.exe", "-o", "a.mwr"], index
		/// is 1 and 1 &lt; 2, so "a.mwr" is loaded. If "-o" is the last argument, or the file does
		/// not exist, nothing happens.
		/// </summary>
		public async void CheckLoadFileFromCommandLine()
		{
			var args = Environment.GetCommandLineArgs();
			if (args.Length > 0 && args.Contains("-o"))
			{
				var index = 1;
				for( ; index < args.Length; index++)
				{
					if (args[index] == "-o")
						break;
				}

				if (index < args.Length - 1 )
				{
					var filename = args[index + 1];
					if (File.Exists(filename)) 
					{
						try
						{
							this.PanelFileControls.SetExpectedFileCount(1);
							this.uiStateHandler.FileImportRunning();
					
							this.StatisticsNode.StopUpdateLoop();
							this.SegmentDisplayNode.StopUpdateLoop();
							this.MinMaxDisplayNode?.StopUpdateLoop();
							this.PSTHDisplayNode?.StopUpdateLoop();

							// The application type is read on a background task. Files ending in
							// .mwr are read through MultiwellSettings, all others through
							// AnalyzerSettingsCollection.
							MultiwellSettings.enApplication application;
							{
								if (filename.EndsWith(".mwr"))
									application = await Task<MultiwellSettings.enApplication>.Factory.StartNew(() => MultiwellSettings.ReadApplicationFromFile(filename));
								else
									application = await Task<MultiwellSettings.enApplication>.Factory.StartNew(() => AnalyzerSettingsCollection.ReadApplicationFromFile(filename));
							}

							// Only a file of the current application is imported here. Otherwise
							// the main form switches to the other application.
							if (application == this.application)
							{
								await this.multiwellImportNode.ImportFilesAsync(new List<string>() { filename });

								this.uiStateHandler.Idle(this.settings.Count > 0, this.analysisNode.AreSettingsModified());
							}
							else
							{
								// There are only two applications, so the other one is Neuro when
								// the current one is Cardio, and Cardio otherwise.
								this.mainForm.SwitchApplicationAndCheckCommandLine(
									this.application == MultiwellSettings.enApplication.Cardio ? MultiwellSettings.enApplication.Neuro : MultiwellSettings.enApplication.Cardio);
							}
						}
						// A file that is not a recording (its application cannot be read) fails as one the import refuses.
						catch (Exception ex)
						{
							MessageBox.Show(
								"Loading of file " + filename + " failed!\r\n\r\n" + ex.Message, "Error loading file", MessageBoxButtons.OK, MessageBoxIcon.Error);

							// The loops stopped for the import are restarted as after an import that yields nothing.
							this.OnFileImportFinished(this, new BaseImportNode.FileImportFinishedEventArgs(new Dictionary<ExperimentIdentifier, BaseImportNode.ImportAnalysisInfos>(), new List<(ExperimentInfo, string)>()));
							// OnFileImportFinished already ends with the loops running. This call
							// makes the panel idle once the failure has been handled.
							this.uiStateHandler.Idle(this.settings.Count > 0, this.analysisNode.AreSettingsModified());
						}
					}
				}
			}
		}

		/// <summary>
		/// The header is plural for more than one missing experiment. Each missing key must still
		/// be in settings, because its experiment name is looked up there.
		/// </summary>
		private void OnMissingRawDataFiles(object sender, BaseAnalysisConfigurator.MissingRawDataFileEventArgs e)
		{
			string message;
			if (e.Missing.Count > 1)
			{
				message = "The raw data file is missing for the following experiments: \r\n\r\n";
			}
			else
			{
				message = "The raw data file is missing for experiment \r\n\r\n";
			}
			foreach (var exp in e.Missing.Keys)
			{
				message += this.settings[exp].FileNameInfos.ExperimentName + "\r\n";
			}
			message += "\r\n The analysis of these experiments will be skipped.";
			MessageBox.Show(message, "Missing raw data files", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// A disabled selection switches the Neuro analysis to continuous mode. Any other selection
		/// is first turned into a trigger source by GetTriggerSource.
		/// </summary>
		private void OnSelectedAnalysisTriggerChanged(object sender, NeuroAnalysisGraph.SelectedTriggerEventArgs e)
		{
			if (this.analysisNode is NeuroAnalysisNode)
			{
				if (e.SelectedTrigger.TriggerType == TriggeredAnalysisControl.SelectedTrigger.enTriggerType.Disabled)
				{
					(this.analysisNode as NeuroAnalysisNode).SetContinuousAnalysis();
				}
				else
				{
					var triggerSource = this.GetTriggerSource(e.SelectedTrigger);
					(this.analysisNode as NeuroAnalysisNode).SetTriggeredAnalysis(triggerSource);
				}
			}
		}

		private enAnalysisTriggerSource GetTriggerSource(TriggeredAnalysisControl.SelectedTrigger selectedTrigger)
		{
			// The default is ElectricalStimulation. LED IDs 0 to 2 map to LED A to C, and any other LED
			// ID keeps the default.
			var triggerSource = enAnalysisTriggerSource.ElectricalStimulation;
			if (selectedTrigger.TriggerType == TriggeredAnalysisControl.SelectedTrigger.enTriggerType.LED)
			{
				switch ((selectedTrigger as TriggeredAnalysisControl.SelectedLEDTrigger).Led.ID)
				{
					case 0:
						triggerSource = enAnalysisTriggerSource.Led0;
						break;
					case 1:
						triggerSource = enAnalysisTriggerSource.Led1;
						break;
					case 2:
						triggerSource = enAnalysisTriggerSource.Led2;
						break;
				}
			}
			return triggerSource;
		}

		/// <summary>
		/// If there are modified parameters that have not been applied, the user must confirm
		/// first, and anything but OK stops. Then the user picks the source experiment and well,
		/// starting from the current ones, and a template file path. Cancelling either dialog saves
		/// nothing.
		/// </summary>
		public async Task StoreAnalysisTemplate()
		{
			if (this.analysisNode.AreSettingsModified() &&
				MessageBox.Show("Some analysis parameters have been modified but have not yet been applied by performing an analysis. These modifications will be stored in the template only after the analysis has been performed. Save template anyway?",
				"Confirm Template Save", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
			{
				return;
			}
			using (var dlg = new TemplateWellSelectionDlg(this.settings, this.ExperimentView.CurrentExperiment, this.ExperimentView.CurrentWell))
			{
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					using (var saveDlg = new SaveFileDialog())
					{
						saveDlg.Title = "Save Template File";
						saveDlg.Filter = "Template File (*.mwt)|*.mwt";
						if (saveDlg.ShowDialog() == DialogResult.OK)
						{
							await this.exportNode.ExportTemplate(saveDlg.FileName, dlg.SelectedExperiment, dlg.SelectedWell);
						}
					}
				}
			}
		}

		/// <summary>
		/// Cancelling the file dialog does nothing. A failed import shows its message. Applying the
		/// template is done by the EvtTemplateImported handlers below, which are subscribed in
		/// InitializeImportNode.
		/// </summary>
		public async Task LoadAnalysisTemplate()
		{
			using (var dlg = new OpenFileDialog())
			{
				dlg.Title = "Select Template File";
				dlg.Filter = "Template File (*.mwt)|*.mwt";
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					var result = await this.multiwellImportNode.ImportTemplate(dlg.FileName);
					if (!result.IsOK())
					{
						MessageBox.Show(result.Message, "Error loading template", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					}
				}
			}
		}

		/// <summary>
		/// The cast gives null only if the analysis node is not Neuro. Since this handler is
		/// subscribed only in Neuro mode, the template is applied.
		/// </summary>
		private void OnNeuroTemplateImported(object sender, NeuroImportNode.TemplateImportEventArgs e)
		{
			var analysisNode = this.analysisNode as NeuroAnalysisNode;
			if (analysisNode != null)
			{
				var result = analysisNode.ApplyTemplate(e.Template, e.TemplateRaw, e.Series);
				if (!result.IsOK())
				{
					MessageBox.Show("Error applying template: " + Environment.NewLine + result.Message, "Error Applying Template",
						MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			}
		}

		/// <summary>
		/// The Cardio counterpart of OnNeuroTemplateImported, subscribed only in Cardio mode. The
		/// template, its raw form and its series are applied together, and a failure is reported.
		/// </summary>
		private void OnCardioTemplateImported(object sender, CardioImportNode.TemplateImportEventArgs e)
		{
			var analysisNode = this.analysisNode as CardioAnalysisNode;
			if (analysisNode != null)
			{
				var result = analysisNode.ApplyTemplate(e.Template, e.TemplateRaw, e.Series);
				if (!result.IsOK())
				{
					MessageBox.Show("Error applying template: " + Environment.NewLine + result.Message, "Error Applying Template",
						MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			}
		}

		/// <summary>
		/// Disposes the nodes, panels and the import dialog only when called with disposing set.
		/// The disposed flag keeps repeated calls from doing anything.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					this.StatisticsNode?.Dispose();
					this.SegmentDisplayNode?.Dispose();
					this.MinMaxDisplayNode?.Dispose();
					this.PSTHDisplayNode?.Dispose();
					this.PanelFileControls?.Dispose();
					this.multiwellImportNode?.Dispose();
					this.reportNode?.Dispose();
					this.PanelAnalysisGraph?.Dispose();
					this.RawDataNode?.Dispose();
					this.ExperimentView?.Dispose();
					this.analysisNode?.Dispose();
					this.importDlg?.Dispose();
				}

				this.disposed = true;
			}
		}

		/// <summary>
		/// The standard IDisposable entry point: releases everything through Dispose(true) and
		/// tells the garbage collector not to finalize this object.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// A snapshot made in EnableForSafeProcessing at analysis start. It holds the experiment
		/// view's enabled flag and the raw-data access mode at that moment.
		/// </summary>
		private class PreAnalysisState
		{
			public RawDataManager.enAccessMode RawDataMode { get; set; }
			public bool EnabledRawDataView { get; set; }
		}
	}
}
