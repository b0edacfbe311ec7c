/*
 * Runs multiwell experiments and explore sessions on data replayed from a recorded raw data file
 * instead of live acquisition. Initialize switches the data source to file replay and wires the
 * experiment-state handlers and data-source events. LoadReplayerFile then reads the raw file and
 * its settings file, picks the compound whose wells cover the file's wells, trims channels, and
 * builds the dilution series from the file's dose segments. During an experiment, state timestamps
 * are replaced by dose-segment boundaries in the file, and the end of each replayed segment stops
 * the source and advances the flow. currentDoseIndex is shared state: StartTestPhase increments it
 * and every segment lookup reads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Branelor.DataStream;
using WelviNia;
using Branelor.DigitalEventTool;
using VelvaVia;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.ScreenControls.Interfaces;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;


namespace Branelor.Multiwell.ScreenControls
{
	public class ReplayerControl : BaseControl
	{
		/// <summary>
		/// Set when an experiment starts and again each time a replayed segment ends. The first
		/// electrode packet afterwards aligns the phase start with its segment and clears the flag.
		/// </summary>
		private bool firstPacketInExperiment = true;
		/// <summary>
		/// Set by StartExplore. The first packet of an explore session sets the current plate
		/// region with that packet's start time and clears the flag.
		/// </summary>
		private bool firstPacketInExplore = true;

		public ReplayerControl(IMultiwellScreen mainform, ISettingsControls settingsControls, IExperimentControls experimentControls, MultiwellSettings.enApplication application)
		: base(mainform, settingsControls, experimentControls)
		{
			// The control gets an empty experiment definition, no shared memory infos and its own
			// new VelvaVia instance, whose data source is switched to replay during
			// initialization.
			this.Initialize(application, new ExperimentDefinitionSettings(), null, new VelvaVia.VelvaVia());
		}

		protected sealed override void Initialize(MultiwellSettings.enApplication application, ExperimentDefinitionSettings definition, Remote.IPC.SharedMemoryInfo[] sharedMemoryInfos, IVelvaVia xPress)
		{
			base.Initialize(application, definition, sharedMemoryInfos, xPress);

			ExperimentControls.SetDilutionSeries(GetDilutionSeriesLabels());
			ExperimentControls.EvtCommand += this.OnExperimentControlsEvtCommand;
			ExperimentControls.Initialize(application);

			// The data source is switched to replay-file before it is read back. As a result
			// dataSource and both settings references point at the replayer's settings object.
			this.velvaVia.SetDataSource(GalmeNex.DataSourceSettings.enDataSource.ReplayFile);
			dataSource = this.velvaVia.DataSource;
			ApplicationControl.DataSourceSettings = dataSource.Settings;
			MultiwellSettings.DataSourceSettings = dataSource.Settings;

			ExperimentControls.EvtExploreDoseChanged += OnExploreDoseChanged;

			// Digital events are decoded from the digital output stream of the replayer data
			// source.
			digitalEventTool.Settings.SetInputStream(dataSource.Settings.OutputStreamDigitalData);

			// The analysis-start and recording-start handlers are wrappers that ignore the
			// incoming timestamp and use the start of the dose segment in the file instead.
			this.experimentStateHandler.SetExperimentStateChange(
				EventStreamCreator.enExperimentStateChange.ControlStart, StartControlPhase);

			this.experimentStateHandler.SetExperimentStateChange(
				EventStreamCreator.enExperimentStateChange.TestStart, StartTestPhase);

			this.experimentStateHandler.SetExperimentStateChange(
				EventStreamCreator.enExperimentStateChange.ExperimentStop, StartReportSheetPhase);

			this.experimentStateHandler.SetExperimentStateChange(
				EventStreamCreator.enExperimentStateChange.RecordingAnalysisStart, StartAnalysisPhaseCorrectTimestamp);

			this.experimentStateHandler.SetExperimentStateChange(
				EventStreamCreator.enExperimentStateChange.RecordingStart, StartRecordingPhaseCorrectTimestamp);

			// The control connects with a headstage info named "Replayer", so no hardware device
			// is used.
			this.velvaVia.Connect(new GalmeNex.InfoHeadstage("Replayer"), false, "");

			// Subscribes this control to the data-source events. DisconnectDataSource, called from
			// Finish, removes the same set, so the two lists must stay paired.
			ConnectDataSource();

			// Setup is disabled first and set to Running only if the data source reports connected
			// after initialization. Otherwise the experiment controls are told the source is not
			// connected.
			SetTaskState(enTask.SetupDataSource, enTaskState.Disabled);
			if (velvaVia.IsConnected)
				InitializeDataSource();

			if (dataSource.IsConnected)
			{
				SetTaskState(enTask.SetupDataSource, enTaskState.Running);
			}
			else
			{
                ExperimentControls.SetDataSourceConnected(false);
			}

			SettingsControls.ShowLedStimItems(false);
			// Right after startup only loading a replay file is offered. Saving results stays
			// disabled until there is something to save.
			SetTaskState(enTask.LoadReplayerFile, enTaskState.Idle);
			SetTaskState(enTask.SaveReplayerResults, enTaskState.Disabled);
			this.MultiwellOverviewDisplay.SetMuxUIVisible(false);

			mainForm.SetStatusString(enStatusItem.Recorder, "Replayer: Not active");

            this.velvaVia.PlateHandler.EvtClampState += this.OnVelvaViaPlateHandlerClampState;

		}

		public override void Finish()
		{
			// Undoes the ExperimentControls subscriptions made in Initialize, then detaches the
			// data-source handlers before disconnecting.
			base.Finish();

			ExperimentControls.EvtExploreDoseChanged -= OnExploreDoseChanged;
			ExperimentControls.EvtCommand -= this.OnExperimentControlsEvtCommand;

			DisconnectDataSource();
			this.velvaVia.Disconnect();
		}

		private void StartControlPhase(int doseIndex, long timeStamp)
		{
			// The raw data display is reset and its x-axis restarted at zero only when the program
			// was launched with the -replay argument. Otherwise this handler does nothing.
			if (HasReplayerOption())
			{
				ApplicationControl.RawDataDisplay.ResetDisplay();
				ApplicationControl.RawDataDisplay.SetXAxisMinimum(0);
			}
		}

		protected override void OnExperimentStateChange(object sender, ExperimentStateHandler.ExperimentStateChangeEventArgs e)
		{
			// Rewrites the event's timestamp before the base class sees it. Base handling, and the
			// phase handlers it reaches, then work with file positions rather than the original
			// timestamp.
			var correctedTimeStamp = CorrectTimeStamp(e.StateChange, e.TimeStamp);
			e.TimeStamp = correctedTimeStamp;
			base.OnExperimentStateChange(sender, e);
		}

		/// <summary>
		/// Maps a state change to a boundary of a dose segment in the replayed file. Example with
		/// segments 0 (0–1000) and 1 (1000–2500) and currentDoseIndex 0: ControlStart gives 0,
		/// TestStart gives 1000 (the next segment's start), and ControlStop gives 1000 (segment 0's
		/// end). TestStart on the last segment, and any state not listed, keeps the passed
		/// timestamp.
		/// </summary>
		private long CorrectTimeStamp(EventStreamCreator.enExperimentStateChange state, long timeStamp)
		{
			switch (state)
			{
				case EventStreamCreator.enExperimentStateChange.ControlStart:
					DispatcherBase.RegionOfInterest segmentControl = GetReplayerSegment(0);
					return segmentControl.From;

				case EventStreamCreator.enExperimentStateChange.TestStart:
					// Looks one index ahead, because StartTestPhase advances currentDoseIndex only
					// when the test phase actually starts.
					if (this.currentDoseIndex < ((FileReplayerDataSource)dataSource).DoseSegments.Count - 1)
					{
						DispatcherBase.RegionOfInterest segmentTest = GetReplayerSegment(this.currentDoseIndex + 1);
						return segmentTest.From;
					}
					break;

				case EventStreamCreator.enExperimentStateChange.ControlStop:
				case EventStreamCreator.enExperimentStateChange.TestStop:
				case EventStreamCreator.enExperimentStateChange.RecordingStop:
					DispatcherBase.RegionOfInterest segmentPrePost = GetReplayerSegment(this.currentDoseIndex);
					return segmentPrePost.To;

				case EventStreamCreator.enExperimentStateChange.RecordingAnalysisStart:
					// The analysis states use the analysis window inside the segment, as computed
					// by ApplyAnalysisSegmentToReplayDose, rather than the whole segment.
					DispatcherBase.RegionOfInterest segmentAnalysisStart = GetReplayerSegment(this.currentDoseIndex);
					segmentAnalysisStart = ApplyAnalysisSegmentToReplayDose(segmentAnalysisStart);
					return segmentAnalysisStart.From;

				case EventStreamCreator.enExperimentStateChange.RecordingAnalysisStop:
					DispatcherBase.RegionOfInterest segmentAnalysisStop = GetReplayerSegment(this.currentDoseIndex);
					segmentAnalysisStop = ApplyAnalysisSegmentToReplayDose(segmentAnalysisStop);
					return segmentAnalysisStop.To;
				case EventStreamCreator.enExperimentStateChange.RecordingStart:
					DispatcherBase.RegionOfInterest segmentRestart = GetReplayerSegment(this.currentDoseIndex);
					return segmentRestart.From;
			}

			return timeStamp;
		}

		private void StartRecordingPhaseCorrectTimestamp(int doseIndex, long timeStamp)
		{
			// The timeStamp argument is not used. The recording phase starts at the start of the
			// given dose's segment.
			DispatcherBase.RegionOfInterest segment = GetReplayerSegment(doseIndex);
			StartRecordingPhase(doseIndex, segment.From);
		}

		private void StartAnalysisPhaseCorrectTimestamp(int doseIndex, long timeStamp)
		{
			// Same as the recording wrapper, but the phase starts at the beginning of the analysis
			// window within the segment.
			DispatcherBase.RegionOfInterest segment = GetReplayerSegment(doseIndex);
			segment = ApplyAnalysisSegmentToReplayDose(segment);
			StartAnalysisPhase(doseIndex, segment.From);
		}

		private void StartTestPhase(int doseIndex, long timeStamp)
		{
			// Advances to the next dose before the dose-start event is written, so the event
			// carries the label of the dose now starting.
			this.currentDoseIndex++;
			ExperimentControls.SetActiveDose(this.currentDoseIndex);

			SetDoseStartEvent(GetCurrentDoseLabelForEvent(), timeStamp);

			if (HasReplayerOption())
			{
				ApplicationControl.RawDataDisplay.ResetDisplay();
				ApplicationControl.RawDataDisplay.SetXAxisMinimum(0);
			}
		}

		private void StartReportSheetPhase(int doseIndex, long timeStamp)
		{
			// Reached on ExperimentStop. It logs the end of the replay and runs the regular stop
			// sequence.
			AddLogfileEntry("Replay finished");
			PrepareStopExperiment();
		}


		protected override void StartExperiment()
		{
			// Order matters here. The recorder file name is updated before recorder infos are
			// generated, event streams are rebuilt before ApplicationControl starts, and the start
			// events are written before the phase flow begins.
			this.LogfileTextBox.AddBlank();

			experimentLog.ClearLog();

			UpdateRecorderFileName();

			this.recorderInfos = RecorderConfigurator.GenerateRecorderInfos(this.rawDataFileRecorder.Settings,
				this.MultiwellSettings.ExperimentSettings.Compounds, this.plateRegionHandler, this.PlateInfo);

			// Only the timing of dose 0 is consulted. For the Neuro application with a
			// digital-input test timer, the PSTH display duration is set to that dose's analysis
			// duration.
			var analysisSettings = MultiwellSettings.ExperimentSettings.GetPhaseTimingForDoseIndex(0);
			if (this.application == MultiwellSettings.enApplication.Neuro && analysisSettings.TestPhaseTimer == ExperimentSettings.enPhaseTimer.DigitalIn)
			{
				((NeuroControl)ApplicationControl).PSTHDisplay.Display.Settings.Duration = analysisSettings.TestPhaseAnalysisDuration;
			}

			// Clears state events left from a previous run before new ones are created.
			experimentStateStream.Entities.Clear();
			CreateExperimentStateEvents();

			CreateDoseEvents();

			this.dataSource.ReadOutFilterSettings();

			this.MultiwellOverviewDisplay.AllowActiveStateChange(false);
			this.MultiwellOverviewDisplay.ClearMultiwellPanel();

			this.ApplicationControl.ExperimentGuid = Guid.NewGuid();
			this.ApplicationControl.ResetResultsStructure(true);
			// Live display during an experiment replay is on only with the -replay argument.
			// StopExperiment switches it back on.
			this.ApplicationControl.DisplayData = HasReplayerOption();

			this.ApplicationControl.Start(CardioNeuroBase.enStart.Experiment);

			SetRecorderStreams();

			if (this.cutoutRecorder.Settings.RecordCutouts)
			{
				// Cutout files use the lab book plate ID, or "undefined" when it is null, and
				// start at index 0.
				this.cutoutRecorder.UpdateFileWriter(recorderInfos, PlateInfo, this.LabBook.PlateID ?? "undefined", 0);

				this.cutoutRecorder.Start(this.ApplicationControl.ExperimentGuid, 0);
			}

			// Experiment start and the first dose start are stamped at 0. Later stamps come from
			// segment boundaries in the file.
			SetExperimentStateEvent(EventStreamCreator.enExperimentStateChange.ExperimentStart, 0);
			SetDoseStartEvent(GetCurrentDoseLabelForEvent(), 0);

			SetTaskState(enTask.Experiment, enTaskState.Running);
			SetTaskState(enTask.LoadReplayerFile, enTaskState.Disabled);
			SetTaskState(enTask.SaveReplayerResults, enTaskState.Disabled);
			SetTaskState(enTask.SetupDataSource, enTaskState.Disabled);

			ResetExperimentFlowStatusFields();
			// The file of a later phase has no control segment, so its flow starts with a test,
			// whose start (StartTestPhase) advances the dose index onto the file's first segment.
			if (experimentStateHandler.NextExperimentPhase == ExperimentStateHandler.enExperimentPhase.Test)
				this.currentDoseIndex = -1;

			// Enters the first phase. Its state change passes through OnExperimentStateChange, so
			// it starts at a segment boundary.
			ProceedToNextExperimentPhase(false);

			mainForm.SetStatusString(enStatusItem.DataSource, "Data source: Active");

			// Re-armed last, so the first packet of this run aligns the phase start with its
			// segment.
			this.firstPacketInExperiment = true;
		}

		protected override void PrepareStopExperiment()
		{
			// The end of the last received packet is used as the stop time for the phase, the
			// dose-stop event and the experiment-stop event.
			long timeStamp = this.currentPacketTo;
            experimentStateHandler.StopCurrentExperimentPhase(timeStamp);

			SetDoseStopEvent(GetCurrentDoseLabelForEvent(), timeStamp);
			SetExperimentStateEvent(EventStreamCreator.enExperimentStateChange.ExperimentStop, timeStamp);

			SetTaskState(enTask.Experiment, enTaskState.Stopping);

			// Stops the replay after the stop events are written. The task is left in Stopping
			// here.
			dataSource.Stop();
		}

		protected override void StopExperiment()
		{
			ResetExperimentFlowStatusFields();
			this.ApplicationControl.Stop();

			this.ApplicationControl.DisplayData = true;

			// The cutout recorder is stopped while holding the writeData lock, so the stop does
			// not interleave with other code holding that lock.
			lock (this.writeData)
			{
				if (this.cutoutRecorder.Settings.RecordCutouts)
					this.cutoutRecorder.Stop();
			}

			SetTaskState(enTask.Experiment, enTaskState.Idle);
			SetTaskState(enTask.Explore, enTaskState.Idle);
			SetTaskState(enTask.LoadReplayerFile, enTaskState.Idle);
			SetTaskState(enTask.SaveReplayerResults, enTaskState.Idle);
			// After a run the setup, load and save tasks become available again, so the results of
			// this run can be saved.
			SetTaskState(enTask.SetupDataSource, enTaskState.Running);

			this.MultiwellOverviewDisplay.AllowActiveStateChange(true);
			SetResultsExportEnabledState(true);

			mainForm.SetStatusString(enStatusItem.DataSource, "Data source: Not active");
		}

		protected override void StartExplore()
		{
			this.firstPacketInExplore = true;

			this.MultiwellOverviewDisplay.AllowActiveStateChange(false);
			this.MultiwellOverviewDisplay.ClearMultiwellPanel();

			// Explore always reports dose index 0 to the application control. The segment actually
			// replayed is chosen through OnExploreDoseChanged.
			this.ApplicationControl.SetCurrentDoseIndex(0);
			this.ApplicationControl.ResetResultsStructure(true);
			this.ApplicationControl.Start(CardioNeuroBase.enStart.Explore);

			this.ApplicationControl.AnalyzeData = true;
			this.ApplicationControl.DisplayData = true;

			SetTaskState(enTask.Explore, enTaskState.Running);

			mainForm.SetStatusString(enStatusItem.DataSource, "Data source: Active");

			SetTaskState(enTask.LoadReplayerFile, enTaskState.Disabled);
			SetTaskState(enTask.SaveReplayerResults, enTaskState.Disabled);
			SetTaskState(enTask.SetupDataSource, enTaskState.Disabled);

			plateRegionHandler.CurrentPlateRegion.Visited = true;
		}

		protected override void StopExplore()
		{
			ApplicationControl.Stop();

			this.ApplicationControl.AnalyzeData = false;
			// Collects the distinct wells (group IDs) of the replayed channels. For example,
			// channels in wells 3, 3 and 4 give [3, 4], and post-dose analysis runs on those
			// wells.
			List<int> wellIDs = ((FileReplayerDataSource)this.dataSource).AvailableChannels.Values.Select(x => ((InfoEntity)x).GroupID).Distinct().ToList();
			ApplicationControl.PerformPostDoseAnalysis(wellIDs,true);

			mainForm.SetStatusString(enStatusItem.DataSource, "Data source: Not active");
		}

		/// <summary>
		/// Declared async void because it is an event handler, so exceptions from the awaited
		/// toggles are not returned to the event raiser.
		/// </summary>
		private async void OnExperimentControlsEvtCommand(object sender, CommandEventArgs e)
		{
			switch (e.Command)
			{
				case enCommand.ExperimentStartStop:
					await OnExperimentStartStopClick();
					break;

				case enCommand.ExplorerStartStop:
					await OnExploreStartStopClick();
					break;

				// The dialog returns a success flag with the raw data path and the settings path.
				// The file is loaded only when the flag is true.
				case enCommand.OpenFile:
					(bool replayerFileAndPath, string replayerRawFilePath, string replayerSettingsFilePath) = mainForm.GetReplayerFileName();
					if (replayerFileAndPath)
						LoadReplayerFile(replayerRawFilePath, replayerSettingsFilePath);
					break;

				case enCommand.SaveResults:
					SaveResults();
					break;
			}
		}

		private void OnExploreDoseChanged(object sender, ExploreDoseEventArgs e)
		{
			// The replayed segment is changed only while the data source is connected. The segment
			// is looked up by the dose label chosen in the controls.
			if (dataSource.IsConnected)
			{
				DispatcherBase.RegionOfInterest segment = GetReplayerSegment(e.ExploreDose);
				((FileReplayerDataSource)dataSource).ReplaySegment = segment;
			}
		}

		private DispatcherBase.RegionOfInterest GetReplayerSegment(string label)
		{
			// Translates a dose label into a segment using the dose aliases of the current
			// experiment definition.
			ExperimentAlias aliasses = ExperimentAliasGenerator.GetExperimentAliases(MultiwellSettings.ExperimentDefinition.Experiment);
			return configurator.TranslateDoseLabelToReplayerSegment(((FileReplayerDataSource)dataSource).DoseSegments, label, aliasses.Dose);
		}

		private DispatcherBase.RegionOfInterest GetReplayerSegment(int doseIndex)
		{
			// Translates a dose position in the dilution series into a segment of the file's dose
			// segment list.
			return configurator.TranslateDoseIndexToReplayerSegment(((FileReplayerDataSource)dataSource).DoseSegments, doseIndex);
		}

		protected override void AddPrepareActionsForExperiment(ExperimentStartHandler startHandler)
		{
			base.AddPrepareActionsForExperiment(startHandler);
			// Added after the base prepare actions, so the replay segment is set as the last
			// preparation step before the experiment starts.
			startHandler.AddPrepareAction(new SetReplaySegment((FileReplayerDataSource)dataSource,configurator,MultiwellSettings));
		}

		public override async System.Threading.Tasks.Task OnExperimentStartStopClick()
		{
			await base.OnExperimentStartStopClick();
		}

		/// <summary>
		/// After the base class toggles the explore state, Starting with a connected device starts
		/// a manual replay in dispatch mode, and Stopping stops the replay. In both cases the
		/// controls are then told the data source is not connected.
		/// </summary>
		public override async System.Threading.Tasks.Task OnExploreStartStopClick()
		{
			await base.OnExploreStartStopClick();
			if (GetTaskState(enTask.Explore) == enTaskState.Starting && velvaVia.IsConnected)
			{
				((FileReplayerDataSource)dataSource).ReplayMode = FileReplayerDataSource.enReplayMode.Dispatch;
				this.dataSource.StartManual();
			}
			else if (GetTaskState(enTask.Explore) == enTaskState.Stopping)
			{
				this.dataSource.Stop();
			}
			ExperimentControls.SetDataSourceConnected(false);
		}

		/// <summary>
		/// Narrows a dose segment to the test-phase analysis window, but only when the timing of
		/// currentDoseIndex selects Segment mode. Otherwise the segment is returned unchanged.
		/// Example: segment 1000–5000 with analysis start 500 and duration 2000 gives 1500–3500.
		/// With duration 4000 the end is clamped to 5000.
		/// </summary>
		private DispatcherBase.RegionOfInterest ApplyAnalysisSegmentToReplayDose(DispatcherBase.RegionOfInterest replaySegment)
		{
			PhaseTimingSettings analysisSettings = MultiwellSettings.ExperimentSettings.GetPhaseTimingForDoseIndex(this.currentDoseIndex);
			if (analysisSettings.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment)
			{
				long analysisStart = replaySegment.From + analysisSettings.TestPhaseAnalysisStart;
				long analysisStop = analysisStart + analysisSettings.TestPhaseAnalysisDuration;
				analysisStop = Math.Min(analysisStop, replaySegment.To);
				replaySegment.From = analysisStart;
				replaySegment.To = analysisStop;
			}

			return replaySegment;
		}


        private void SetReplayFileName(string fileName)
		{
			// The file name must be set before InitializeDataSource opens the file.
			// LoadReplayerFile catches IOException raised here.
			dataSource.Settings.ReplayFileName = fileName;
			InitializeDataSource();
			SetTickConversionFactorSignalExponent();

			if (dataSource != null && dataSource.IsConnected)
			{
				SetTaskState(enTask.SetupDataSource, enTaskState.Running);
			}

			// The status bar shows the file name without its directory and extension.
			mainForm.SetStatusString(enStatusItem.Recorder, "Replayer: " + Path.GetFileNameWithoutExtension(fileName));
		}

		protected override void OnElectrodeDataEvent(object sender, DataEventArgs e)
		{
			// On the first packet after an experiment starts or a segment ends, the phase start is
			// reset to the segment start and elapsed time grows by the gap to the packet. Example:
			// segment From 1000 and packet From 1200 add 200.
			if (GetTaskState(enTask.Experiment) == enTaskState.Running && this.firstPacketInExperiment)
			{
				DispatcherBase.RegionOfInterest segment = GetReplayerSegment(this.currentDoseIndex);
				experimentStateHandler.SetCurrentPhaseStartTimeStamp(segment.From, false);
				experimentStateHandler.UpdateExperimentPhaseWithNewPacket(e.DataPacket.From);
				experimentStateHandler.IncrementElapsedTime(e.DataPacket.From - segment.From);
				ApplicationControl.SetCurrentPlateRegion(plateRegionHandler.CurrentPlateRegion, e.DataPacket.From);
				this.firstPacketInExperiment = false;
			}
			else if (GetTaskState(enTask.Explore) == enTaskState.Running && this.firstPacketInExplore)
			{
				ApplicationControl.SetCurrentPlateRegion(plateRegionHandler.CurrentPlateRegion, e.DataPacket.From);
				this.firstPacketInExplore = false;

			}

			// Passes this control as sender instead of the data source when forwarding to the base
			// handler.
			base.OnElectrodeDataEvent(this, e);
		}

		private void ConnectDataSource()
		{
			// These subscriptions are removed one for one in DisconnectDataSource. The cast needs
			// the data source to be the file replayer, as set in Initialize.
			this.velvaVia.DataSource.EvtElectrodeData += this.OnElectrodeDataEvent;
			this.velvaVia.DataSource.EvtAuxiliaryData += this.OnAuxiliaryDataEvent;
			this.velvaVia.DataSource.EvtDigitalData += this.OnDigitalDataEvent;
			this.velvaVia.DataSource.Settings.EvtReset += this.OnDataSourceSettingsEvtReset;
			this.velvaVia.DataSource.EvtAcquisitionState += this.OnDataSourceEvtAcquisitionState;
			((FileReplayerDataSource)this.velvaVia.DataSource).EvtDispatcherState += this.OnFileReplayerDispatcherState;
		}

		private void DisconnectDataSource()
		{
			this.velvaVia.DataSource.EvtElectrodeData -= this.OnElectrodeDataEvent;
			this.velvaVia.DataSource.EvtAuxiliaryData -= this.OnAuxiliaryDataEvent;
			this.velvaVia.DataSource.EvtDigitalData -= this.OnDigitalDataEvent;
			this.velvaVia.DataSource.Settings.EvtReset -= this.OnDataSourceSettingsEvtReset;
			this.velvaVia.DataSource.EvtAcquisitionState -= this.OnDataSourceEvtAcquisitionState;
			((FileReplayerDataSource)this.velvaVia.DataSource).EvtDispatcherState -= this.OnFileReplayerDispatcherState;
		}

		protected override void OnApplicationControlEvtAnalysisFinished(object sender, EventArgs e)
		{
			// In an experiment the dose-stop event is written at the end of the last packet before
			// base handling. If the flow is then in a control or test phase, the next replay runs
			// only over that dose's analysis window.
			if (IsExperimentActive())
			{
				var doseLabel = GetCurrentDoseLabelForEvent();
				SetDoseStopEvent(doseLabel, this.currentPacketTo);

				base.OnApplicationControlEvtAnalysisFinished(sender, e);

				if (experimentStateHandler.CurrentExperimentPhase == ExperimentStateHandler.enExperimentPhase.Control || experimentStateHandler.CurrentExperimentPhase == ExperimentStateHandler.enExperimentPhase.Test)
				{
					// Start recording immediately in a replay for the next phase
					DispatcherBase.RegionOfInterest segment = GetReplayerSegment(this.currentDoseIndex);
					segment = ApplyAnalysisSegmentToReplayDose(segment);
					((FileReplayerDataSource)dataSource).ReplaySegment = segment;
					dataSource.StartManual();
				}
			}
			else
			{
				// Outside an experiment, for example when explore analysis finishes, all tasks
				// return to their idle layout and results export is disabled.
				SetTaskState(enTask.Explore, enTaskState.Idle);
				SetTaskState(enTask.Experiment, enTaskState.Idle);
				SetTaskState(enTask.LoadReplayerFile, enTaskState.Idle);
				SetTaskState(enTask.SaveReplayerResults, enTaskState.Disabled);
				SetTaskState(enTask.SetupDataSource, enTaskState.Running);

				this.MultiwellOverviewDisplay.AllowActiveStateChange(true);
				SetResultsExportEnabledState(false);
			}

		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException for any dispatcher state not listed.
		/// </summary>
		private void OnFileReplayerDispatcherState(object sender, FileReplayerDataSource.DispatcherStateEventArgs stateEventArgs)
		{
			switch (stateEventArgs.State)
			{
				// The end of a file segment (the dispatcher raises FinishRecording last) drives the
				// experiment forward. The data source is stopped and the next phase is entered. The
				// first-packet flag is re-armed so that the next segment aligns its phase start again.
				case FileReplayerDataSource.enDispatcherState.FinishRecording:
				case FileReplayerDataSource.enDispatcherState.Finished:
					// Explore is ended by calling the start/stop toggle without await, so this
					// handler returns before the toggle completes.
					if (IsExploreActive() && GetTaskState(enTask.Explore) != enTaskState.Stopping)
					{
						// Finish explore preemptively by restarting the replayer
						OnExploreStartStopClick();
					}
					else if (IsExperimentActive())
					{
						dataSource.Stop();
						this.firstPacketInExperiment = true;
						ProceedToNextExperimentPhase(false);
					}
					break;

				case FileReplayerDataSource.enDispatcherState.Start:
				case FileReplayerDataSource.enDispatcherState.NextRecording:
				case FileReplayerDataSource.enDispatcherState.NextROI:
				case FileReplayerDataSource.enDispatcherState.FinishROI:
					// disregard from these states
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Returns false, after showing a message, when the file cannot be read or the source does
		/// not connect. Returns false when no compound matches the file's wells; an error popup is
		/// shown only if the settings came from the lab book. On success the compound list holds
		/// only the matching compound.
		/// </summary>
		public bool LoadReplayerFile(string rawDataFileName, string settingsFileName)
		{
			try
			{
				SetReplayFileName(rawDataFileName);
			}
			catch (IOException ex)
			{
				var msg = $"Loading of file {rawDataFileName} failed!{Environment.NewLine}{Environment.NewLine}";
				msg += ex.Message;
				mainForm.ShowMessageBox(msg, "Error loading file", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			InitializeDataSource();
			if (!dataSource.IsConnected)
			{
				var msg = $"Loading of file {rawDataFileName} failed!{Environment.NewLine}{Environment.NewLine}";
				msg += "This file might not contain raw electrode data.";
				mainForm.ShowMessageBox(msg, "Error loading file", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Resetting the current well to -1 makes DisableWellsWithoutStreamEntities activate
			// well 0 if the stream contains it.
			this.currentWellID = -1;
			ResetPlateInfo(PlateInfo);

			// Displays are not restored from the settings file. The DataSource flag is also
			// cleared later by the ReadSettingsFromFile override.
			var loadConfig = new LoadConfiguration
			{
				Plate = true,
				Analyzer = true,
				DataSource = true,
				Displays = false,
				Experiment = true,
				LabBook = true,
				Recorder = true,
				Stimulator = true,
				DeviceInfo = true
			};

			(bool isSetByLabbook, int plateRegion) = ReadSettingsFromFile(settingsFileName, loadConfig);

			MultiwellSettings.DataSourceSettings.SelectedDataSource = GalmeNex.DataSourceSettings.enDataSource.ReplayFile;

			// The plate region stored in the settings file becomes current only if the plate has a
			// region with that ID.
			if (this.plateRegionHandler.PlateRegions.Any(x => x.Value.ID == plateRegion))
				plateRegionHandler.CurrentPlateRegion = plateRegionHandler.PlateRegions.Values.First(x => x.ID == plateRegion);

			Compound replayerCompound = GetReplayerCompound();
			if (!isSetByLabbook || replayerCompound == null)
			{
				if (isSetByLabbook)
					mainForm.ShowErrorPopup("The settings file does not match the raw data file! No suitable compound found.");
				SetTaskState(enTask.Explore, enTaskState.Disabled);
				SetTaskState(enTask.Experiment, enTaskState.Disabled);
				SetTaskState(enTask.LoadReplayerFile, enTaskState.Idle);
				SetTaskState(enTask.SaveReplayerResults, enTaskState.Disabled);
				return false;
			}

			// Channels are trimmed to the compound before tick conversion is set and the compound
			// list is replaced.
			ConfigureStreamsForReplayer(replayerCompound);

			SetTickConversionFactorSignalExponent();

			MultiwellSettings.ExperimentSettings.Compounds.Clear();
			MultiwellSettings.ExperimentSettings.Compounds.Add(replayerCompound);

			MultiwellOverviewDisplay.PlateID = LabBook.PlateID;

			ApplicationControl.DoseResponseDisplay.RemoveAllDoseResponsePlots();
			ApplicationControl.DoseResponseDisplay.AddDoseResponsePlot(replayerCompound.InternalCompoundID, replayerCompound.CompoundID);
			ApplicationControl.DoseResponseDisplay.BuildDisplay();

			DisableWellsWithoutStreamEntities();

			// The dilution series is rebuilt from the file's dose segments, so dose indices line
			// up with segment indices for the lookups elsewhere.
			configurator.MakeDilutionSeriesFromReplayerSegments(((FileReplayerDataSource)dataSource).DoseSegments);
			ExperimentControls.SetDilutionSeries(GetDilutionSeriesLabels());

			SettingsControls.Enable(true);
			mainForm.EnableSettingsIcons(true);

			// The lowest well ID that has electrode channels becomes the current well.
			ApplicationControl.SetCurrentWell(dataSource.Settings.AvailableElectrodeDataChannels.Entities.GetGroupIDs().Min());
			ApplicationControl.SegmentDisplay.Display.ClearStoredSegments();
			ApplicationControl.SegmentDisplay.ResetDisplay();
			ApplicationControl.ResetDisplays();

			ApplicationControl.RawDataDisplay.InitializeLeds(MultiwellSettings.ApplicationSettings.LedStimulatorSettings.LedStimulator.Leds);
			mainForm.UpdateLedItemsVisibility();

			SettingsControls.ShowLedStimItems(WasLedStimulatorPresent());

			SetTaskState(enTask.Explore, enTaskState.Idle);
			SetTaskState(enTask.Experiment, enTaskState.Idle);
			SetTaskState(enTask.LoadReplayerFile, enTaskState.Idle);
			SetTaskState(enTask.SaveReplayerResults, enTaskState.Disabled);
			SetTaskState(enTask.SetupDataSource, enTaskState.Running);

			return true;
		}

		public void SaveResults()
		{
			// In multi-file mode every recorder entry of every group is saved. Otherwise only the
			// first group is saved. Each entry writes a settings file and a results file.
			if (this.MultiwellSettings.ExperimentDefinition.Recording == ExperimentDefinitionSettings.enRecording.MultiFile)
			{
				foreach (var platePairs in this.recorderInfos)
				{
					foreach (var infoPair in platePairs)
					{
						SaveSettingsToFile(infoPair.Value.FileNames.SettingsFile, infoPair.Value.PlateRegion);
						SaveResultsToFile(infoPair.Value.FileNames.ResultsFile, infoPair.Value.InternalCompoundID, infoPair.Value.PlateRegion, infoPair.Value.WellIDs);
					}
				}
			}
			else
			{
				foreach (var infoPair in this.recorderInfos[0])
				{
					SaveSettingsToFile(infoPair.Value.FileNames.SettingsFile, infoPair.Value.PlateRegion);
					SaveResultsToFile(infoPair.Value.FileNames.ResultsFile, infoPair.Value.InternalCompoundID, infoPair.Value.PlateRegion, infoPair.Value.WellIDs);
				}
			}

			if (MultiwellSettings.ApplicationSettings.ReportSheetSettings.Enabled)
			{
				mainForm.StartReportGeneration();
			}
		}

		protected override (bool, int) ReadSettingsFromFile(string fileName, LoadConfiguration config, bool overwriteLabbookSerialNumbers = true)
		{
			// Initialize platest data with the plate used with replayer
			var plateLayout = MultiwellSettings.ReadPlateLayoutFromFile(fileName);
			this.velvaVia.PlateHandler.Plate.Initialize(plateLayout);

			SetTaskState(enTask.LoadReplayerFile, enTaskState.Idle);
			SetTaskState(enTask.SaveReplayerResults, enTaskState.Disabled);

			// Data source settings in the file are not applied, so the replay source configuration
			// stays as it is.
			config.DataSource = false;

			return base.ReadSettingsFromFile(fileName, config, overwriteLabbookSerialNumbers);
		}

		protected override void OnSettingModified(object sender, EventArgs e)
		{
			base.OnSettingModified(sender, e);
			// Any settings change outside the report sheet dialog disables saving, so saved
			// results cannot disagree with the current settings.
			if (!(sender is ReportSheetSettingsDlg))
				SetTaskState(enTask.SaveReplayerResults, enTaskState.Disabled);
		}

		/// <summary>
		/// Returns the first compound whose wells include every well of the replayed channels, or
		/// null if none does. It also removes that compound's extra wells from the settings object.
		/// Example: stream wells [2, 3] and compound wells [1, 2, 3, 4] leave the compound with 2
		/// and 3.
		/// </summary>
		private Compound GetReplayerCompound()
		{
			Compound replayerCompound = null;

			List<int> replayerStreamWells = ((FileReplayerDataSource)dataSource).AvailableChannels.Values.Select(x => ((InfoEntity)x).GroupID).Distinct().ToList();
			foreach (Compound compound in MultiwellSettings.ExperimentSettings.Compounds)
			{
				List<int> compoundWells = compound.WellIDs.ToList();
				// select first compound where stream wells is a subset of compound wells  
				if (replayerStreamWells.All(compoundWells.Contains))
				{
					replayerCompound = compound;
					// remove excess compound wells
					foreach (int compoundWell in compoundWells)
					{
						if (!replayerStreamWells.Contains(compoundWell))
							replayerCompound.RemoveWell(compoundWell);
					}
					break;
				}
			}
			return replayerCompound;
		}

		/// <summary>
		/// Removes every channel of wells outside the compound, and channels of compound wells that
		/// are not in the replay file. Each channel is removed from the available channels and from
		/// the electrode output stream if it is there.
		/// </summary>
		private void ConfigureStreamsForReplayer(Compound compound)
		{
			foreach (int groupID in dataSource.Settings.AvailableElectrodeDataChannels.Entities.GetGroupIDs())
			{
				if (!compound.WellIDs.Contains(groupID))
				{
					foreach (InfoChannel channel in dataSource.Settings.AvailableElectrodeDataChannels.Entities.GetItems(groupID))
					{
						dataSource.Settings.AvailableElectrodeDataChannels.Entities.Remove(channel);
						if (dataSource.Settings.OutputStreamElectrodeData.Entities.Contains(channel.ID))
							dataSource.Settings.OutputStreamElectrodeData.Entities.Remove(channel);
					}
				}
				else
				{
					List<InfoChannel> replayerChannels = ((FileReplayerDataSource)dataSource).AvailableChannels.Values.ToList();
					foreach (InfoChannel ch in dataSource.Settings.AvailableElectrodeDataChannels.Entities.GetItems(groupID))
					{
						if (replayerChannels.All(x => x.ID != ch.ID)) // If electrode is not in replay remove it
						{
							dataSource.Settings.AvailableElectrodeDataChannels.Entities.Remove(ch);
							if (dataSource.Settings.OutputStreamElectrodeData.Entities.Contains(ch.ID))
								dataSource.Settings.OutputStreamElectrodeData.Entities.Remove(ch);
						}
					}
				}
			}
		}

		/// <summary>
		/// Wells with electrode channels become Deactivated, or Active if they are the current well
		/// (or well 0 when no well is selected). Wells without channels become Disabled. Focus and
		/// the current well go to the lowest well with channels.
		/// </summary>
		private void DisableWellsWithoutStreamEntities()
		{
			List<int> streamWells = dataSource.Settings.AvailableElectrodeDataChannels.Entities.GetGroupIDs();

			Dictionary<int, BitmapWellPanel.enState> wellStatesToSet = new Dictionary<int, BitmapWellPanel.enState>();

			foreach (int wellIndex in this.PlateInfo.Wells.Keys)
			{
				if (streamWells.Contains(wellIndex))
				{
					// Reset current well if only some wells are in the compound remove current well selection, since this one is not available
					if (wellIndex == currentWellID || (currentWellID == -1 && wellIndex == 0)) // Also set first well if no well is selected
						wellStatesToSet.Add(wellIndex, BitmapWellPanel.enState.Active);
					else
						wellStatesToSet.Add(wellIndex, BitmapWellPanel.enState.Deactivated);
				}
				else
					wellStatesToSet.Add(wellIndex, BitmapWellPanel.enState.Disabled);
			}

			MultiwellOverviewDisplay.SetWellStates(wellStatesToSet, false);
			MultiwellOverviewDisplay.SetFocusedWell(streamWells.Min(), true);
			ApplicationControl.SetCurrentWell(streamWells.Min());
		}

		public override void ReadResultsFromFile(string fileName, LoadConfiguration config)
		{
			// Data source settings are not taken from the results file. After loading, explore and
			// experiment are disabled and only saving and loading stay available.
			config.DataSource = false;

			base.ReadResultsFromFile(fileName, config);

			SetTaskState(enTask.Explore, enTaskState.Disabled);
			SetTaskState(enTask.Experiment, enTaskState.Disabled);
			SetTaskState(enTask.LoadReplayerFile, enTaskState.Idle);
			SetTaskState(enTask.SaveReplayerResults, enTaskState.Idle);
			SetTaskState(enTask.SetupDataSource, enTaskState.Running);
		}

		public static bool HasReplayerOption()
		{
			// True only if one command-line argument equals "-replay" exactly.
			string[] args = Environment.GetCommandLineArgs();
			return args.Length > 0 && args.Contains("-replay");
		}


		/// <summary>
		/// The version string stored in the replay file is split at dots. Exactly four fields with
		/// a first field of "1" select older event layouts; any other version uses the base
		/// definitions.
		/// </summary>
		protected override List<EventDefinition> MakeDigitalEventDefinitions(SettingsDigitalEventTool.ResetEventArgs obj)
		{
			string programVersion = ((FileReplayerDataSource)dataSource).GetOriginalProgramVersion();
			Regex rx = new Regex(@"\.");
			string[] versionFields = rx.Split(programVersion);

			// Second field below 3: a fixed set of digital-out, STG and marker events is built for
			// channel 0, and the trigger ID is set five below the running event ID taken after the
			// STG events.
			if (versionFields.Length == 4 && versionFields[0] == "1" && (Convert.ToInt32(versionFields[1]) < 3))
			{
				int eventIDPreV131 = 0;
				List<EventDefinition> eventDefinitionsPreV131 = DigitalEventConfigurator.MakeDigitalOutEventDefinitionsPreV131(ref eventIDPreV131, 0);
				eventDefinitionsPreV131.AddRange(DigitalEventConfigurator.MakeStgEventDefinitionsPreV131(ref eventIDPreV131, 0));
				this.stimulationTriggerEventID = eventIDPreV131 - 5;
				eventDefinitionsPreV131.AddRange(DigitalEventConfigurator.MakeStgMarkerEventDefinitionsPreV131(ref eventIDPreV131, 0));
				return eventDefinitionsPreV131;
			}

			if (versionFields.Length == 4 && versionFields[0] == "1")
			{
				// Second field below 11, or equal to 11 with a third field of at most 5:
				// definitions are built only for the selected digital in/out and STG sideband
				// channels. The trigger ID is taken the same way.
				if (Convert.ToInt32(versionFields[1]) < 11 || (Convert.ToInt32(versionFields[1]) == 11 && Convert.ToInt32(versionFields[2]) <= 5))
				{
					List<EventDefinition> eventDefinitionsPreV11910 = new List<EventDefinition>();
					int eventIDPreV11910 = 0;
					if (obj.Settings.SelectedChannels.Contains(DataSource.DigitalInOutChannelID))
					{
						eventDefinitionsPreV11910.AddRange(DigitalEventConfigurator.MakeDigitalInEventDefinitionsPreV11190(ref eventIDPreV11910, DataSource.DigitalInOutChannelID));
						eventDefinitionsPreV11910.AddRange(DigitalEventConfigurator.MakeDigitalOutEventDefinitionsPreV11190(ref eventIDPreV11910, DataSource.DigitalInOutChannelID));
					}

					if (obj.Settings.SelectedChannels.Contains(DataSource.STGSidebandChannelID))
					{
						eventDefinitionsPreV11910.AddRange(DigitalEventConfigurator.MakeStgEventDefinitionsPreV11190(ref eventIDPreV11910, DataSource.STGSidebandChannelID));
						this.stimulationTriggerEventID = eventIDPreV11910 - 5;
						eventDefinitionsPreV11910.AddRange(DigitalEventConfigurator.MakeStgMarkerEventDefinitionsPreV11190(ref eventIDPreV11910, DataSource.STGSidebandChannelID));
					}
					return eventDefinitionsPreV11910;
				}
			}

			return base.MakeDigitalEventDefinitions(obj);
		}

		public bool WasLedStimulatorPresent()
		{
			// True only if the whole settings chain to the LED list exists and the list has at
			// least one LED.
			return (MultiwellSettings.ApplicationSettings.LedStimulatorSettings?.LedStimulator?.Leds != null &&
					  MultiwellSettings.ApplicationSettings.LedStimulatorSettings.LedStimulator.Leds.Count > 0);
		}
	}
}
