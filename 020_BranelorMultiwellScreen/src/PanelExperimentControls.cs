/*
 * A Windows Forms panel that shows the experiment buttons for either live measurement or replay, a
 * six-segment phase progress bar with countdown labels, and a four-slot dose bar, and turns clicks
 * into command events. The public state setters queue their work onto the UI thread, update the
 * shared task sets and status flags, and then recompute every button and image in
 * UpdateControlItemStates. The constructor builds the layout for its mode.
 * ApplyExperimentDefinition then sets which phases are shown and rebuilds the bars to match. A
 * dilution series that arrives before the window handle exists is kept until OnHandleCreated.
 */
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.ScreenControls;
using Branelor.Multiwell.ScreenControls.Interfaces;
using Branelor.Multiwell.Settings;
using Branelor.MultiwellScreen.Properties;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static Branelor.Multiwell.ScreenControls.ExperimentStateHandler;

namespace Branelor.MultiwellScreen
{
	#region usings

	using enTask = Branelor.Multiwell.ScreenControls.enTask;



	#endregion

	/// <summary>
	/// UI class showing control buttons and progress feedback for a measurement.
	/// </summary>
	public class PanelExperimentControls : PanelControls, IExperimentControls
	{
		#region visitor pattern

		/// <summary>
		/// Gives interface consumers the panel itself as the control to host.
		/// </summary>
		public Control Control => this;
		#endregion

		#region fields

		/// <summary>
		/// Only the height of 32 is read. It sets each progress segment's height and centers the
		/// bars on a button; for example, a button 48 high gives a vertical offset of (48 - 32) / 2
		/// = 8.
		/// </summary>
		Size stateButtonSize = new Size(64, 32);
		/// <summary>
		/// Pixels by which each visible progress segment overlaps the segment before it. GetWidth
		/// and GetPadding subtract it once for each visible segment after the first.
		/// </summary>
		private const int progressBarOverlap = 16;

		/// <summary>
		/// Dose labels indexed by dose. The bar has only four slots, so a count above four switches
		/// the slot logic to a sliding window with bullets.
		/// </summary>
		List<string> doseLabels = new List<string>();
		/// <summary>
		/// Tasks last reported as Running or Stopping; any other state removes the task. Whether
		/// Start is in this set decides the phase, the progress images and the active dose.
		/// </summary>
		HashSet<enTask> runningTasks = new HashSet<enTask>();
		/// <summary>
		/// Tasks last reported as Enabled, Running or Stopping. A button can only be enabled while
		/// its task is in this set.
		/// </summary>
		HashSet<enTask> enabledTasks = new HashSet<enTask>();
		/// <summary>
		/// Holds a real phase only while Start is running and is Unknown otherwise, which hides
		/// every countdown and makes progress-bar clicks do nothing.
		/// </summary>
		ExperimentStateHandler.enExperimentPhase experimentPhase;
		private bool plateInserted;
		private bool dataSourceConnected;
		private bool ledStimulatorConnected;
		private bool plateMoving;
		/// <summary>
		/// Starts true, so Stimulate can be enabled before any power report arrives.
		/// </summary>
		private bool headstagePowered = true;
		/// <summary>
		/// Starts as Unknown. The connect button is enabled only for Disconnected, so it stays
		/// disabled until that state is reported.
		/// </summary>
		private enBranelorProtocolServerConnectionState meaXpressConnected = enBranelorProtocolServerConnectionState.Unknown;

		#endregion

		/// <summary>
		/// Tasks last reported as Stopping. While Start is here, the running Go button reads
		/// "Waiting" instead of "Running".
		/// </summary>
		private HashSet<enTask> waitingTasks = new HashSet<enTask>();
		/// <summary>
		/// InitProgressBar replaces these boxes with new ones that it nests into the panel; the
		/// instances created here are never added to Controls.
		/// </summary>
		PictureBox pictureBoxPipet = new PictureBox();
		PictureBox pictureBoxWait = new PictureBox();
		PictureBox pictureBoxTest = new PictureBox();
		PictureBox pictureBoxAnalyze = new PictureBox();
		PictureBox pictureBoxReport = new PictureBox();
		PictureBox pictureBoxPause = new PictureBox();
		/// <summary>
		/// The countdown labels are also recreated by InitProgressBar, which places each one above
		/// its segment.
		/// </summary>
		Label labelCountDownWashIn = new Label();
		Label labelCountDownTest = new Label();
		Label labelCountDownPause = new Label();
		/// <summary>
		/// The four dose slots stay null until InitDosesBar creates them, which both constructor
		/// paths do before anything else reads them.
		/// </summary>
		private Label labelDoseLeft;
		private Label labelDoseMidLeft;
		private Label labelDoseMidRight;
		private Label labelDoseRight;

		/// <summary>
		/// Flags for the optional phases, set by ApplyExperimentDefinition. They feed GetWidths, so
		/// the segment layout follows them only when InitProgressBar runs again after they change.
		/// </summary>
		bool showPipet = true;
		bool showWashIn = true;
		bool showPause = true;
		bool showReport = true;
		private ToolTip toolTip;
		/// <summary>
		/// Chooses between the heart and neuro recording images and the background. It stays
		/// CardioControl until Initialize changes it.
		/// </summary>
		private MultiwellSettings.enApplication application = MultiwellSettings.enApplication.CardioControl;
		/// <summary>
		/// Created only in Replayer mode, by InitExploreDose.
		/// </summary>
		private ComboBox comboBoxExplore;
		/// <summary>
		/// Raised for button clicks and for progress-segment clicks, carrying the command to
		/// execute.
		/// </summary>
		public event EventHandler<CommandEventArgs> EvtCommand;
		/// <summary>
		/// Raised with the combo box text whenever the Replayer's selected dose changes.
		/// </summary>
		public event EventHandler<ExploreDoseEventArgs> EvtExploreDoseChanged;

		/// <summary>
		/// Decides at construction which buttons exist. Lookups in controlItems by key must match
		/// the chosen mode's set.
		/// </summary>
		public enum enControlMode
		{
			Measurement, Replayer
		}

		private enControlMode controlMode;
		private readonly PanelControlItemFactory itemFactory;

		/// <summary>
		/// Builds the mode's buttons and bars. No handle exists yet, so the dose series set during
		/// this call is only stored for OnHandleCreated.
		/// </summary>
		public PanelExperimentControls(enControlMode mode, PanelControlItemFactory factory) : base(new Size(40, 40))
		{
			Padding = new Padding(15);
			toolTip = new ToolTip();
			Name = "PanelExperimentControls";
			controlMode = mode;
			itemFactory = factory;
			// The two layouts add different keys to controlItems; Measurement-only keys such as
			// PlateButton are missing in Replayer mode.
			if (controlMode == enControlMode.Measurement)
			{
				InitMeasurementControlItems();
			}
			else
			{
				InitReplayerControlItems();
			}
			// Uses the cardio background by default; Initialize swaps in the neuro background for
			// other applications.
			BackgroundImage = Resources.Multiwell_experiment_cardio_background;
			BackgroundImageLayout = ImageLayout.None;
			BackColor = Color.White;

		}

		#region IExperimentStateView

		/// <summary>
		/// This overload forces the phase to Unknown, so a call while Start is running clears the
		/// current phase and hides the countdowns.
		/// </summary>
		public void SetTaskState(enTask task, enTaskState state)
		{
			if (InvokeRequired)
			{
				// Queues the same call on the UI thread without waiting; the queued call then
				// takes the else branch.
				BeginInvoke(new DelegateSetTaskState(SetTaskState), task, state);
			}
			else
			{
				SetTaskState(task, state, ExperimentStateHandler.enExperimentPhase.Unknown);
			}
		}

		/// <summary>
		/// Updates the three task sets, then derives the phase, labels and buttons from them.
		/// Example: (Start, Stopping, TestPhase) keeps Start in the running, enabled and waiting
		/// sets, so the phase stays TestPhase and Go reads "Waiting".
		/// </summary>
		public void SetTaskState(enTask task, enTaskState state, ExperimentStateHandler.enExperimentPhase phase)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateSetTaskStateInclPhase(SetTaskState), task, state, phase);
			}
			else
			{
				// The sets must be updated first, because the phase check below reads
				// runningTasks.
				UpdateRunningTasks(task, state);
				UpdateEnabledTasks(task, state);
				UpdateWaitingTasks(task, state);
				// The phase is accepted whenever Start is running, whichever task this call
				// reports on.
				if (runningTasks.Contains(enTask.Start))
				{
					experimentPhase = phase;
				}
				else
				{
					experimentPhase = ExperimentStateHandler.enExperimentPhase.Unknown;
				}
				UpdateLabelsForExperimentPhase();
				UpdateControlItemStates();

				// With no experiment running, the dose bar falls back to all slots disabled,
				// showing the first doses.
				if (!runningTasks.Contains(enTask.Start))
				{
					SetActiveDose(0, false);
				}
			}
		}


		/// <summary>
		/// Running and Stopping count as running, and every other state removes the task. Repeated
		/// reports leave the set unchanged.
		/// </summary>
		private void UpdateRunningTasks(enTask task, enTaskState state)
		{
			if (state == enTaskState.Running || state == enTaskState.Stopping)
			{
				if (!runningTasks.Contains(task))
				{
					runningTasks.Add(task);
				}
			}
			else
			{
				if (runningTasks.Contains(task))
				{
					runningTasks.Remove(task);
				}
			}
		}

		/// <summary>
		/// Enabled, Running and Stopping all keep the task in the set. Disabled or any other state
		/// drops it.
		/// </summary>
		private void UpdateEnabledTasks(enTask task, enTaskState state)
		{
			switch (state)
			{
				case enTaskState.Enabled:
				case enTaskState.Running:
				case enTaskState.Stopping:
					if (!enabledTasks.Contains(task))
					{
						enabledTasks.Add(task);
					}
					break;
				default:
					if (enabledTasks.Contains(task))
					{
						enabledTasks.Remove(task);
					}
					break;
			}
		}

		/// <summary>
		/// Only Stopping marks a task as waiting, and any later state clears it.
		/// </summary>
		private void UpdateWaitingTasks(enTask task, enTaskState state)
		{
			if (state == enTaskState.Stopping)
			{
				if (!waitingTasks.Contains(task))
				{
					waitingTasks.Add(task);
				}
			}
			else
			{
				if (waitingTasks.Contains(task))
				{
					waitingTasks.Remove(task);
				}
			}
		}

		/// <summary>
		/// Hides the countdown labels that do not belong to the current phase;
		/// SetCurrentPhaseCountDown shows the matching label again. In the Report phase, all four
		/// dose slots switch to the enabled image.
		/// </summary>
		private void UpdateLabelsForExperimentPhase()
		{
			if (experimentPhase == ExperimentStateHandler.enExperimentPhase.Report)
			{
				labelDoseLeft.Image = Resources.Multiwell_dose_progress_en;
				labelDoseMidLeft.Image = Resources.Multiwell_dose_progress_en;
				labelDoseMidRight.Image = Resources.Multiwell_dose_progress_en;
				labelDoseRight.Image = Resources.Multiwell_dose_progress_en;
			}
			if (experimentPhase != ExperimentStateHandler.enExperimentPhase.WashIn)
			{
				labelCountDownWashIn.Visible = false;
			}
			if (experimentPhase != ExperimentStateHandler.enExperimentPhase.BlankPhase
				&& experimentPhase != ExperimentStateHandler.enExperimentPhase.TestPhase)
			{
				labelCountDownTest.Visible = false;
			}
			if (experimentPhase == ExperimentStateHandler.enExperimentPhase.Unknown)
			{
				labelCountDownTest.Visible = false;
				labelCountDownWashIn.Visible = false;
				labelCountDownPause.Visible = false;
			}
			if (experimentPhase != ExperimentStateHandler.enExperimentPhase.DetectStimuli)
			{
				labelCountDownPause.Visible = false;
			}
		}

		/// <summary>
		/// Writes the remaining time as hh:mm:ss on the current phase's label. Example: 3725 gives
		/// hours 1, minutes (3725 - 3600) / 60 = 2 and seconds 5, shown as "01:02:05".
		/// </summary>
		public void SetCurrentPhaseCountDown(int remainingSeconds)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateSetCurrentPhaseCountDown(SetCurrentPhaseCountDown), remainingSeconds);
			}
			else
			{
				int hours = remainingSeconds / (60 * 60);
				int minutes = (remainingSeconds - hours * 60 * 60) / 60;
				int seconds = remainingSeconds % 60;
				string hoursString = hours.ToString();
				// Hours are zero-padded only below 10. A value of 36000 gives "10:00:00", and
				// larger hour values simply widen the field.
				if (hours < 10)
				{
					hoursString = hours.ToString("00");
				}
				string minutesString = minutes.ToString("00");
				string secondsString = seconds.ToString("00");
				// Phases without a countdown, such as Pipetting or Unknown, map to null, so the
				// call has no visible effect.
				Label countDownLabel = GetLabelForPhase(experimentPhase);
				if (countDownLabel != null)
				{
					countDownLabel.Visible = true;
					countDownLabel.Text = $"{hoursString}:{minutesString}:{secondsString}";
				}
			}
		}

		/// <summary>
		/// BlankPhase and TestPhase share one label, while WashIn and DetectStimuli each have their
		/// own.
		/// </summary>
		private Label GetLabelForPhase(ExperimentStateHandler.enExperimentPhase phase)
		{
			switch (phase)
			{
				case ExperimentStateHandler.enExperimentPhase.WashIn:
					return labelCountDownWashIn;
				case ExperimentStateHandler.enExperimentPhase.BlankPhase:
				case ExperimentStateHandler.enExperimentPhase.TestPhase:
					return labelCountDownTest;
				case ExperimentStateHandler.enExperimentPhase.DetectStimuli:
					return labelCountDownPause;
				default:
					return null;
			}
		}

		/// <summary>
		/// Branches on the mode because the two layouts hold different keys in controlItems.
		/// </summary>
		private void UpdateControlItemStates()
		{
			if (controlMode == enControlMode.Measurement)
			{
				UpdateMeasurementControlItemState();
			}
			else
			{
				UpdateReplayerControlItemState();
			}
		}

		/// <summary>
		/// Recomputes every Measurement button and all six progress images from the current fields.
		/// Each state setter calls it after changing a field.
		/// </summary>
		void UpdateMeasurementControlItemState()
		{
			// Go, Explore and Stimulate all need a plate, and Stimulate also needs the headstage
			// to be powered.
			bool enableGo = enabledTasks.Contains(enTask.Start) && plateInserted;
			bool enableExplore = enabledTasks.Contains(enTask.Explore) && plateInserted;
			bool enableStimulation = enabledTasks.Contains(enTask.Stimulate) && plateInserted && headstagePowered;
			bool goIsRunning = runningTasks.Contains(enTask.Start);
			bool exploreIsRunning = runningTasks.Contains(enTask.Explore);
			bool stimulationIsRunning = runningTasks.Contains(enTask.Stimulate);
			// The plate button is locked while Go or Explore runs, while the plate is moving, or
			// while no data source is connected. Its second state argument is whether a plate is
			// inserted.
			bool enablePlate = !goIsRunning && !exploreIsRunning && !plateMoving && dataSourceConnected;
			// The stimulation-run button is enabled, and shown, only while an LED stimulator is
			// connected.
			bool enableStimulationRun = ledStimulatorConnected && enabledTasks.Contains(enTask.StimulationRun);
			bool stimulationRunIsRunning = runningTasks.Contains(enTask.StimulationRun);
			// Headstage power is locked while Go, Explore or Stimulate runs.
			bool enableHeadstagePower = !goIsRunning && !exploreIsRunning && !stimulationIsRunning && dataSourceConnected;
			bool headstageIsPowered = headstagePowered && dataSourceConnected;
			controlItems[enPanelControlItem.GoButton].SetState(enableGo, goIsRunning);
			controlItems[enPanelControlItem.ExploreButton].SetState(enableExplore, exploreIsRunning);
			controlItems[enPanelControlItem.StimulationButton].SetState(enableStimulation, stimulationIsRunning);
			controlItems[enPanelControlItem.PlateButton].SetState(enablePlate, plateInserted);
			controlItems[enPanelControlItem.StimulationRunButton].SetState(enableStimulationRun, stimulationRunIsRunning);
			controlItems[enPanelControlItem.StimulationRunButton].SetVisible(ledStimulatorConnected);
			controlItems[enPanelControlItem.AmplifierPowerButton].SetState(enableHeadstagePower, headstageIsPowered);

			// True during Pipetting or AutomatedPipetting. It drives the pipet segment and the
			// connect button's second argument.
			bool experimentIsRunning = experimentPhase == ExperimentStateHandler.enExperimentPhase.Pipetting || 
				experimentPhase == ExperimentStateHandler.enExperimentPhase.AutomatedPipetting;
			bool countDownPhase = experimentPhase == ExperimentStateHandler.enExperimentPhase.WashIn;
			// Analysis is grouped with recording, so during Analysis the test segment shows as
			// active, not the analyze segment.
			bool recordingPhase = experimentPhase == ExperimentStateHandler.enExperimentPhase.TestPhase  || 
				experimentPhase == ExperimentStateHandler.enExperimentPhase.BlankPhase || experimentPhase == ExperimentStateHandler.enExperimentPhase.Analysis ;
			// PostMeasurement and Evaluation make the analyze segment active.
			bool analysisPhase = experimentPhase == ExperimentStateHandler.enExperimentPhase.PostMeasurement  || 
				experimentPhase == ExperimentStateHandler.enExperimentPhase.Evaluation;
			bool reportPhase = experimentPhase == ExperimentStateHandler.enExperimentPhase.Report;
			bool pausePhase = experimentPhase == ExperimentStateHandler.enExperimentPhase.DetectStimuli;
			bool meaXpressNotConnected = meaXpressConnected == enBranelorProtocolServerConnectionState.Disconnected;
			bool isStopping = waitingTasks.Contains(enTask.Start);
			// The connect button is enabled only when disconnected and Go is idle. Its second
			// argument is true when the connection is lost during a pipetting phase.
			controlItems[enPanelControlItem.MeaXpressConnectButton].SetState(meaXpressNotConnected && !goIsRunning, meaXpressNotConnected && experimentIsRunning);
			// While no experiment runs, every segment shows its disabled image, and hidden
			// optional phases get no image.
			if (!goIsRunning)
			{
				pictureBoxPipet.Image = showPipet ? Resources.Multiwell_status_pipette_dis : null;
				pictureBoxWait.Image = showWashIn ? Resources.Multiwell_status_wash_dis : null;
				if (application == MultiwellSettings.enApplication.CardioControl)
				{
					pictureBoxTest.Image = Resources.Multiwell_status_rec_heart_dis;
				}
				else
				{
					pictureBoxTest.Image = Resources.Multiwell_status_rec_neuro_dis;
				}
				// When the pause phase is shown, the analyze segment uses its pause-variant image.
				pictureBoxAnalyze.Image = showPause ? Resources.Multiwell_status_analyze_pause_dis : Resources.Multiwell_status_analyze_dis;
				pictureBoxReport.Image = showReport ? Resources.Multiwell_status_report_dis : null;
				pictureBoxPause.Image = showPause ? Resources.Multiwell_status_pause_dis : null;
			}
			else
			{
				// While running, the segment of the current phase gets its active image and the
				// others get their enabled image.
				if (showPipet)
				{
					pictureBoxPipet.Image = experimentIsRunning ? Resources.Multiwell_status_pipette_active : Resources.Multiwell_status_pipette_en;
				}
				else
				{
					pictureBoxPipet.Image = null;
				}
				if (showWashIn)
				{
					pictureBoxWait.Image = countDownPhase ? Resources.Multiwell_status_wash_active : Resources.Multiwell_status_wash_en;
				}
				else
				{
					pictureBoxWait.Image = null;
				}
				if (application == MultiwellSettings.enApplication.CardioControl)
				{
					pictureBoxTest.Image = recordingPhase ? Resources.Multiwell_status_rec_heart_active : Resources.Multiwell_status_rec_heart_en;
				}
				else
				{
					pictureBoxTest.Image = recordingPhase ? Resources.Multiwell_status_rec_neuro_active : Resources.Multiwell_status_rec_neuro_en;
				}
				if (showPause)
				{
					pictureBoxAnalyze.Image = analysisPhase ? Resources.Multiwell_status_analyze_pause_active : Resources.Multiwell_status_analyze_pause_en;
					pictureBoxPause.Image = pausePhase ? Resources.Multiwell_status_pause_active : Resources.Multiwell_status_pause_en;
				}
				else
				{
					pictureBoxAnalyze.Image = analysisPhase ? Resources.Multiwell_status_analyze_active : Resources.Multiwell_status_analyze_en;
				}
				if (showReport)
				{
					pictureBoxReport.Image = reportPhase ? Resources.Multiwell_status_report_active : Resources.Multiwell_status_report_en;
				}
				// Only Go's Running-state text changes here; its other state texts keep what
				// SetControlButtonLayout gave them.
				if (isStopping)
				{
					controlItems[enPanelControlItem.GoButton].CustomizeItemStateText(PanelControlItem.enGUIItemState.Running,
							"Waiting", Color.Black);
				}
				else
				{
					controlItems[enPanelControlItem.GoButton].CustomizeItemStateText(PanelControlItem.enGUIItemState.Running,
						"Running", Color.Black);
				}
			}
		}

		/// <summary>
		/// Replayer mode has no plate, stimulation or power controls. Open follows the
		/// OpenExperimentFile task and Save follows SaveResults, and neither is ever shown as
		/// running.
		/// </summary>
		void UpdateReplayerControlItemState()
		{
			bool enableGo = enabledTasks.Contains(enTask.Start);
			bool enableExplore = enabledTasks.Contains(enTask.Explore);
			bool goIsRunning = runningTasks.Contains(enTask.Start);
			bool exploreIsRunning = runningTasks.Contains(enTask.Explore);

			bool replayerIsIdle = enabledTasks.Contains(enTask.OpenExperimentFile);
			bool replayerIsRunning = enabledTasks.Contains(enTask.SaveResults);

			controlItems[enPanelControlItem.GoButton].SetState(enableGo, goIsRunning);
			controlItems[enPanelControlItem.ExploreButton].SetState(enableExplore, exploreIsRunning);

			controlItems[enPanelControlItem.OpenReplayButton].SetState(replayerIsIdle, false);
			controlItems[enPanelControlItem.SaveReplayButton].SetState(replayerIsRunning, false);

			// The dose choice is locked while exploring is running.
			comboBoxExplore.Enabled = enableExplore && !exploreIsRunning;
		}

		#region doses

		/// <summary>
		/// Stores the dose labels and resets the dose bar to the first dose, not running. Before
		/// the handle exists, the list is only kept for OnHandleCreated. In Replayer mode, it also
		/// refills the combo box and selects the first entry, which raises EvtExploreDoseChanged
		/// through SelectedIndexChanged.
		/// </summary>
		public void SetDilutionSeries(List<string> doses)
		{
			if (!IsHandleCreated)
			{
				initialDilutionSeries = doses;
				return;
			}
			if (InvokeRequired)
			{
				// Uses Invoke, not BeginInvoke, so the calling thread waits until the labels are
				// applied.
				Invoke(new DelegateSetDoses(SetDilutionSeries), doses);
			}
			else
			{
				// The field now refers to the caller's list, so later changes to that list show up
				// in the slot logic.
				doseLabels = doses;
				if (controlMode == enControlMode.Replayer)
				{
					comboBoxExplore.Items.Clear();
					foreach (string doseLabel in doseLabels)
					{
						comboBoxExplore.Items.Add(doseLabel);
					}
					// An empty list leaves the combo box empty and the slot labels unchanged.
					if (doses.Count > 0)
					{
						SetActiveDose(0, false);
						comboBoxExplore.SelectedIndex = comboBoxExplore.FindStringExact(doseLabels[0]);
					}
				}
				else
				{
					if (doses.Count > 0)
					{
						SetActiveDose(0, false);
					}
				}
			}
		}

		#endregion

		#region labels

		/// <summary>
		/// Computes the four slot states from the index, then sets the images and texts. Example
		/// with six doses L0–L5, running at index 3: the left slot shows bullets and no text,
		/// mid-left is active with L3, mid-right is enabled with L4, and the right slot is enabled
		/// with L5.
		/// </summary>
		private void SetActiveDose(int doseIndex, bool running)
		{
			enLabelState leftState = GetLeftLabelState(doseIndex, running);
			enLabelState midLeftState = GetMidLeftLabelState(doseIndex, running);
			enLabelState midRightState = GetMidRightLabelState(doseIndex, running);
			enLabelState rightState = GetRightLabelState(doseIndex, running);

			SetLabelImage(labelDoseLeft, leftState);
			SetLabelImage(labelDoseMidLeft, midLeftState);
			SetLabelImage(labelDoseMidRight, midRightState);
			SetLabelImage(labelDoseRight, rightState);

			SetLeftLabelText(leftState);
			SetMidLeftLabelText(doseIndex);
			SetMidRightLabelText(doseIndex);
			SetRightLabelText(rightState);
		}

		/// <summary>
		/// When running, the left slot is active at index 0 and shows bullets from index 2 on if
		/// there are more than four doses; otherwise it is enabled. When not running, it is
		/// disabled.
		/// </summary>
		private enLabelState GetLeftLabelState(int doseIndex, bool running)
		{
			enLabelState leftState = enLabelState.Disabled;

			if (running)
			{
				if (doseIndex == 0)
				{
					leftState = enLabelState.Active;
				}
				else if (doseIndex > 1 && doseLabels.Count > 4)
				{
					leftState = enLabelState.Bullets;
				}
				else
				{
					leftState = enLabelState.Enabled;
				}
			}
			return leftState;
		}

		/// <summary>
		/// Shows the first dose unless the slot shows bullets; an empty list leaves it blank.
		/// </summary>
		private void SetLeftLabelText(enLabelState state)
		{
			if (state != enLabelState.Bullets && doseLabels.Count > 0)
			{
				labelDoseLeft.Text = doseLabels[0];
			}
			else
			{
				labelDoseLeft.Text = "";
			}
		}

		/// <summary>
		/// Mid-left is active at index 1 and, with more than four doses, at every index from 1 to
		/// Count - 3. For six doses, that means indices 1 to 3.
		/// </summary>
		private enLabelState GetMidLeftLabelState(int doseIndex, bool running)
		{
			enLabelState midLeftState = enLabelState.Disabled;
			if (running)
			{
				if (doseIndex == 1
					|| (doseLabels.Count > 4 && doseIndex > 0 && doseIndex < doseLabels.Count - 2))
				{
					midLeftState = enLabelState.Active;
				}
				else
				{
					midLeftState = enLabelState.Enabled;
				}
			}
			return midLeftState;
		}

		/// <summary>
		/// With up to four doses, or at index 0, mid-left shows the second dose. With more doses,
		/// it tracks the index up to Count - 3 and then stays on the third-to-last dose; for six
		/// doses, index 2 shows L2 and indices 4 and 5 show L3.
		/// </summary>
		private void SetMidLeftLabelText(int doseIndex)
		{
			if (doseLabels.Count >= 2)
			{
				if (doseLabels.Count <= 4 || doseIndex == 0)
				{
					labelDoseMidLeft.Text = doseLabels[1];
				}
				else if (doseLabels.Count > 4 && doseIndex < doseLabels.Count - 2)
				{
					labelDoseMidLeft.Text = doseLabels[doseIndex];
				}
				else
				{
					labelDoseMidLeft.Text = doseLabels[doseLabels.Count - 3];
				}
			}
			else
			{
				labelDoseMidLeft.Text = "";
			}
		}

		/// <summary>
		/// Mid-right is active at index 2 when there are four or fewer doses, or at Count - 2 when
		/// there are more. With three doses at index 2, it is active and the right slot stays
		/// blank.
		/// </summary>
		private enLabelState GetMidRightLabelState(int doseIndex, bool running)
		{
			enLabelState midRightState = enLabelState.Disabled;
			if (running)
			{
				if ((doseLabels.Count <= 4 && doseIndex == 2)
					|| (doseLabels.Count > 4 && doseIndex == doseLabels.Count - 2))
				{
					midRightState = enLabelState.Active;
				}
				else
				{
					midRightState = enLabelState.Enabled;
				}
			}
			return midRightState;
		}

		/// <summary>
		/// Mid-right follows the dose after the index while the window slides, and then holds the
		/// second-to-last dose. For six doses, index 3 shows L4 and index 5 also shows L4.
		/// </summary>
		private void SetMidRightLabelText(int doseIndex)
		{
			if (doseLabels.Count >= 3)
			{
				if (doseLabels.Count <= 4 || doseIndex == 0)
				{
					labelDoseMidRight.Text = doseLabels[2];
				}
				else if (doseLabels.Count > 4 && doseIndex < doseLabels.Count - 2)
				{
					labelDoseMidRight.Text = doseLabels[doseIndex + 1];
				}
				else
				{
					labelDoseMidRight.Text = doseLabels[doseLabels.Count - 2];
				}
			}
			else
			{
				labelDoseMidRight.Text = "";
			}
		}

		/// <summary>
		/// The right slot is active on the last dose when there are at least four doses. With more
		/// than four, it shows bullets while the index is below Count - 3, and also when not
		/// running. For six doses running: indices 0–2 give bullets, 3 and 4 give enabled, and 5
		/// gives active.
		/// </summary>
		private enLabelState GetRightLabelState(int doseIndex, bool running)
		{
			enLabelState rightState = enLabelState.Disabled;
			if (running)
			{
				if (doseLabels.Count >= 4 && doseIndex == doseLabels.Count - 1)
				{
					rightState = enLabelState.Active;
				}
				else if (doseLabels.Count > 4 && doseIndex < doseLabels.Count - 3)
				{
					rightState = enLabelState.Bullets;
				}
				else
				{
					rightState = enLabelState.Enabled;
				}
			}
			else if (doseLabels.Count > 4)
			{
				rightState = enLabelState.Bullets;
			}
			return rightState;
		}

		/// <summary>
		/// Shows the last dose only when there are at least four doses and the slot is not showing
		/// bullets, so with three doses the right slot stays blank.
		/// </summary>
		private void SetRightLabelText(enLabelState state)
		{
			if (state != enLabelState.Bullets && doseLabels.Count >= 4)
			{
				labelDoseRight.Text = doseLabels[doseLabels.Count - 1];
			}
			else
			{
				labelDoseRight.Text = "";
			}
		}

		/// <summary>
		/// Bullet images align outward: right-aligned in the left slot and left-aligned in the
		/// right slot. The middle slots keep their previous alignment. Any state outside the four
		/// listed throws.
		/// </summary>
		void SetLabelImage(Label label, enLabelState state)
		{
			switch (state)
			{
				case enLabelState.Disabled:
					label.Image = Resources.Multiwell_dose_progress_dis;
					label.ImageAlign = ContentAlignment.MiddleCenter;
					break;
				case enLabelState.Enabled:
					label.Image = Resources.Multiwell_dose_progress_en;
					label.ImageAlign = ContentAlignment.MiddleCenter;
					break;
				case enLabelState.Active:
					label.Image = Resources.Multiwell_dose_progress_active;
					label.ImageAlign = ContentAlignment.MiddleCenter;
					break;
				case enLabelState.Bullets:
					label.Image = Resources.Multiwell_dose_progress_bullets;
					if (label == labelDoseLeft)
					{
						label.ImageAlign = ContentAlignment.MiddleRight;
					}
					else if (label == labelDoseRight)
					{
						label.ImageAlign = ContentAlignment.MiddleLeft;
					}
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(state));
			}
		}
		#endregion

		/// <summary>
		/// Ignores the index unless Start is running and the index is within doseLabels. An index
		/// that arrives before SetDilutionSeries is therefore dropped.
		/// </summary>
		public void SetActiveDose(int doseIndex)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateSetActiveDose(SetActiveDose), doseIndex);
			}
			else
			{
				if (runningTasks.Contains(enTask.Start) && doseIndex >= 0 && doseIndex < doseLabels.Count) 
				{
					SetActiveDose(doseIndex, true);
				} 
			}
		}
		#endregion

		#region dialog specific init

		/// <summary>
		/// Stacks Open, Explore, Go and Save at x 20 with 20-pixel gaps. The combo box goes right
		/// of Explore and the dose bar right of Go; no progress bar is built here.
		/// </summary>
		private void InitReplayerControlItems()
		{
			Point location = new Point(20, 10);

			IPanelControlItem openButton = itemFactory.CreateItem(enPanelControlItem.OpenReplayButton, location, true);
			SetControlButtonLayout(openButton, "Open", "Open", "Open", "Open", "Open");
			location.Y += openButton.Height + 20;
			IPanelControlItem exploreButton = itemFactory.CreateItem(enPanelControlItem.ExploreButton, location, true);
			SetControlButtonLayout(exploreButton, "Explore", "Explore", "Explore", "Running", "Stop");
			location.Y += exploreButton.Height + 20;
			IPanelControlItem goButton = itemFactory.CreateItem(enPanelControlItem.GoButton, location, true);
			SetControlButtonLayout(goButton, "Go!", "Go!", "Go!", "Running", "Stop");
			location.Y += goButton.Height + 20;
			IPanelControlItem saveButton = itemFactory.CreateItem(enPanelControlItem.SaveReplayButton, location, true);
			SetControlButtonLayout(saveButton, "Save", "Save", "Save", "Save", "Save");

			controlItems.Add(enPanelControlItem.OpenReplayButton, openButton);
			controlItems.Add(enPanelControlItem.ExploreButton, exploreButton);
			controlItems.Add(enPanelControlItem.GoButton, goButton);
			controlItems.Add(enPanelControlItem.SaveReplayButton, saveButton);
			Controls.Add(openButton.Control);
			Controls.Add(exploreButton.Control);
			Controls.Add(goButton.Control);
			Controls.Add(saveButton.Control);
			location.X += goButton.Width + 20;
			// Centers a band 20 pixels high on the Explore button.
			location.Y = exploreButton.Location.Y + (exploreButton.Height - 20) / 2;
			InitExploreDose(location);
			// Centers the 32-pixel-high dose bar on Go.
			location.Y = goButton.Location.Y + (goButton.Height - stateButtonSize.Height) / 2;
			InitDosesBar(location);
		}

		/// <summary>
		/// Plate and power share the top slot, and only plate is added to Controls here;
		/// ApplyHeadstageType swaps them. The stimulation-run button sits right of Stimulate, and
		/// the connect and Go rows follow below. The progress bar goes right of Go, with the dose
		/// bar 15 pixels below it.
		/// </summary>
		private void InitMeasurementControlItems()
		{
			Point location = new Point(20, 10);
			IPanelControlItem plateButton = itemFactory.CreateItem(enPanelControlItem.PlateButton, location, true);
			SetControlButtonLayout(plateButton, "Plate", "Insert", "Insert", "Eject", "Eject");
			IPanelControlItem ampPowerButton = itemFactory.CreateItem(enPanelControlItem.AmplifierPowerButton, location, true);
			SetControlButtonLayout(ampPowerButton, "Power", "Power On", "Power On", "Power Down", "Power Down");
			location.Y += plateButton.Height + 20;
			IPanelControlItem exploreButton = itemFactory.CreateItem(enPanelControlItem.ExploreButton, location, true);
			SetControlButtonLayout(exploreButton, "Explore", "Explore", "Explore", "Running", "Stop");
			location.Y += exploreButton.Height + 20;
			IPanelControlItem stimButton = itemFactory.CreateItem(enPanelControlItem.StimulationButton, location, true);
			SetControlButtonLayout(stimButton, "Stimulate", "Stimulate", "Stimulate", "Running", "Stop");
			location.X += stimButton.Width + 20;
			IPanelControlItem runStimButton = itemFactory.CreateItem(enPanelControlItem.StimulationRunButton, location, true);
			SetControlButtonLayout(runStimButton, "Stimulate", "Stimulate", "Stimulate", "Running", "Stop");
			// Returns to the left column for the next rows.
			location.X = 20;
			location.Y += stimButton.Height + 20;
			IPanelControlItem meaXpressButton = itemFactory.CreateItem(enPanelControlItem.MeaXpressConnectButton, location, true);
			SetControlButtonLayout(meaXpressButton, "MEA Xpress", "MEA Xpress", "MEA Xpress", "MEA Xpress", "MEA Xpress");
			location.Y += meaXpressButton.Height + 20;
			IPanelControlItem goButton = itemFactory.CreateItem(enPanelControlItem.GoButton, location, true);
			SetControlButtonLayout(goButton, "Go!", "Go!", "Go!", "Running", "Stop");

			controlItems.Add(enPanelControlItem.PlateButton, plateButton);
			controlItems.Add(enPanelControlItem.ExploreButton, exploreButton);
			controlItems.Add(enPanelControlItem.StimulationButton, stimButton);
			controlItems.Add(enPanelControlItem.StimulationRunButton, runStimButton);
			controlItems.Add(enPanelControlItem.GoButton, goButton);
			controlItems.Add(enPanelControlItem.AmplifierPowerButton, ampPowerButton);
			controlItems.Add(enPanelControlItem.MeaXpressConnectButton, meaXpressButton);
			Controls.Add(plateButton.Control);
			Controls.Add(exploreButton.Control);
			Controls.Add(stimButton.Control);
			Controls.Add(runStimButton.Control);
			Controls.Add(goButton.Control);
			Controls.Add(meaXpressButton.Control);
			location.X += goButton.Width + 20;
			location.Y = goButton.Location.Y + (goButton.Height - stateButtonSize.Height) / 2;
			// Must run before the next lines, which read the report box that it creates.
			InitProgressBar(location);
			location.X = pictureBoxReport.Location.X;
			location.Y = pictureBoxReport.Bottom + 15;
			InitDosesBar(location);
		}

		/// <summary>
		/// Maps item ids to commands. Nothing is raised without subscribers, and ids not listed are
		/// ignored.
		/// </summary>
		protected override void OnPanelControlItemEvtClick(object sender, PanelControlItem.MouseClickEventArgs obj)
		{
			if (EvtCommand != null)
			{
				switch (obj.GuiItemID)
				{
					case enPanelControlItem.GoButton:
						EvtCommand(this, new CommandEventArgs(enCommand.Start));
						break;
					case enPanelControlItem.ExploreButton:
						EvtCommand(this, new CommandEventArgs(enCommand.Explore));
						break;
					case enPanelControlItem.StimulationButton:
						EvtCommand(this, new CommandEventArgs(enCommand.Stimulate));
						break;
					case enPanelControlItem.PlateButton:
						EvtCommand(this, new CommandEventArgs(enCommand.Plate));
						break;
					case enPanelControlItem.OpenReplayButton:
						EvtCommand(this, new CommandEventArgs(enCommand.OpenExperimentFile));
						break;
					case enPanelControlItem.SaveReplayButton:
						EvtCommand(this, new CommandEventArgs(enCommand.SaveResults));
						break;
					case enPanelControlItem.StimulationRunButton:
						EvtCommand(this, new CommandEventArgs(enCommand.StimulationRun));
						break;
					case enPanelControlItem.AmplifierPowerButton:
						EvtCommand(this, new CommandEventArgs(enCommand.HeadstagePower));
						break;
					case enPanelControlItem.MeaXpressConnectButton:
						EvtCommand(this, new CommandEventArgs(enCommand.ConnectMeaXpress));
						break;
				}
			}
		}

		/// <summary>
		/// Sets the application's background and recomputes the buttons. The test segment's first
		/// image, set by InitProgressBar, used whatever application value was current at that time.
		/// </summary>
		public void Initialize(MultiwellSettings.enApplication application)
		{
			this.application = application;
			if (application == MultiwellSettings.enApplication.CardioControl)
			{
				BackgroundImage = Resources.Multiwell_experiment_cardio_background;
			}
			else
			{
				BackgroundImage = Resources.Multiwell_experiment_neuro_background;
			}
			UpdateControlItemStates();
		}
		#endregion

		#region progress bar

		/// <summary>
		/// Rebuilds the six progress segments and three countdown labels at the given location.
		/// ApplyExperimentDefinition calls it again after changing the show flags, because segment
		/// sizes come from them.
		/// </summary>
		void InitProgressBar(Point location)
		{
			// Only the outer report box sits directly in Controls, so removing it detaches the
			// whole nested chain before disposal.
			if (pictureBoxReport != null)
			{
				Controls.Remove(pictureBoxReport);
				pictureBoxReport.Dispose();
				pictureBoxAnalyze.Dispose();
				pictureBoxTest.Dispose();
				pictureBoxWait.Dispose();
				pictureBoxPipet.Dispose();

				pictureBoxReport.Dispose();
				pictureBoxPause.Dispose();
				labelCountDownWashIn.Dispose();
				labelCountDownTest.Dispose();
				labelCountDownPause.Dispose();
			}
			// Each segment is a child of the one built before it: report holds pause, pause holds
			// analyze, and so on down to pipet. Every box sits at its parent's origin, its width
			// reaches its own right edge, and its left padding offsets its image, so the six line
			// up left to right inside the report box.
			pictureBoxReport = new PictureBox();
			CreatePictureBox(Controls, pictureBoxReport, enExperimentPhase.Report);
			pictureBoxPause = new PictureBox();
			CreatePictureBox(pictureBoxReport.Controls, pictureBoxPause, enExperimentPhase.DetectStimuli);
			pictureBoxAnalyze = new PictureBox();
			CreatePictureBox(pictureBoxPause.Controls, pictureBoxAnalyze, enExperimentPhase.PostMeasurement);
			pictureBoxTest = new PictureBox();
			CreatePictureBox(pictureBoxAnalyze.Controls, pictureBoxTest, enExperimentPhase.TestPhase);
			pictureBoxWait = new PictureBox();
			CreatePictureBox(pictureBoxTest.Controls, pictureBoxWait, enExperimentPhase.WashIn);
			pictureBoxPipet = new PictureBox();
			CreatePictureBox(pictureBoxWait.Controls, pictureBoxPipet, enExperimentPhase.Pipetting);
			pictureBoxPause.BringToFront();
			pictureBoxAnalyze.BringToFront();
			pictureBoxTest.BringToFront();
			pictureBoxWait.BringToFront();
			pictureBoxPipet.BringToFront();
			// Only the outer box is positioned; the nested boxes move with it.
			pictureBoxReport.Location = location;
			// Only the wash-in, test and pause segments react to clicks, and their handlers also
			// check the phase.
			pictureBoxWait.MouseClick += OnPictureBoxWaitClick;
			pictureBoxTest.MouseClick += OnPictureBoxTestClick;
			pictureBoxPause.MouseClick += OnPictureBoxPauseClick;

			labelCountDownWashIn = new Label();
			labelCountDownWashIn.AutoSize = true;
			labelCountDownWashIn.BackColor = Color.Transparent;
			labelCountDownWashIn.Text = "00:00:00";
			labelCountDownWashIn.Visible = false;
			// Because each box sits at its parent's origin, a child's Right equals its offset in
			// the bar. With all phases shown, pipet's right edge of 48 puts this label at X + 40,
			// raised by two thirds of its height.
			labelCountDownWashIn.Location = new Point(pictureBoxReport.Location.X + pictureBoxPipet.Right - 8, pictureBoxReport.Location.Y - labelCountDownWashIn.Height * 2 / 3);
			Controls.Add(labelCountDownWashIn);

			labelCountDownTest = new Label();
			labelCountDownTest.AutoSize = true;
			labelCountDownTest.BackColor = Color.Transparent;
			labelCountDownTest.Text = "00:00:00";
			labelCountDownTest.Visible = false;
			// Without the pipet and wash-in segments, the test segment starts at the bar's left
			// edge. Otherwise, a wait right edge of 96 gives X + 88.
			if (!showWashIn && !showPipet)
			{
				labelCountDownTest.Location = new Point(pictureBoxReport.Location.X, pictureBoxReport.Location.Y - labelCountDownTest.Height * 2 / 3);
			}
			else
			{
				labelCountDownTest.Location = new Point(pictureBoxReport.Location.X + pictureBoxWait.Right - 8, pictureBoxReport.Location.Y - labelCountDownTest.Height * 2 / 3);
			}
			Controls.Add(labelCountDownTest);

			labelCountDownPause = new Label();
			labelCountDownPause.AutoSize = true;
			labelCountDownPause.BackColor = Color.Transparent;
			labelCountDownPause.Text = "00:00:00";
			labelCountDownPause.Visible = false;
			// With all phases shown, the analyze right edge of 192 puts this label at X + 184.
			labelCountDownPause.Location = new Point(pictureBoxReport.Location.X + pictureBoxAnalyze.Right - 8, pictureBoxReport.Location.Y - labelCountDownPause.Height * 2 / 3);
			Controls.Add(labelCountDownPause);
		}

		/// <summary>
		/// SetImageAndTooltip works on the field for the phase rather than on box, so callers
		/// assign that field before calling.
		/// </summary>
		void CreatePictureBox(Control.ControlCollection parent, PictureBox box, enExperimentPhase phase)
		{
			box.Size = new Size(GetWidth(phase), stateButtonSize.Height);
			box.Padding = new Padding(GetPadding(phase), 0, 0, 0);
			box.BackColor = Color.Transparent;
			SetImageAndTooltip(phase);
			parent.Add(box);
		}

		/// <summary>
		/// Returns the right edge of the phase's segment, measured from the bar's left edge: the
		/// visible widths up to and including it, minus 16 per overlap. With all phases shown:
		/// Pipetting 48, WashIn 96, TestPhase 144, PostMeasurement 192, DetectStimuli 244, Report
		/// 292. A hidden segment adds 0 and no overlap.
		/// </summary>
		private int GetWidth(enExperimentPhase phase)
		{
			enExperimentPhase[] experimentPhases = new[]
			{
				enExperimentPhase.Pipetting,
				enExperimentPhase.WashIn,
				enExperimentPhase.TestPhase,
				enExperimentPhase.PostMeasurement,
				enExperimentPhase.DetectStimuli,
				enExperimentPhase.Report
			};

			Dictionary<enExperimentPhase, int> pictureBoxWidths = GetWidths();

			int sum = 0;
			foreach (enExperimentPhase currentPhase in experimentPhases)
			{
				int currentWidth = pictureBoxWidths[currentPhase];
				if (currentWidth > 0 && sum > 0)
				{
					sum -= progressBarOverlap;
				}
				sum += currentWidth;

				if (currentPhase == phase)
				{
					break;
				}
			}
			return sum;
		}

		/// <summary>
		/// Returns the left edge of the phase's segment by the same walk, stopping before its own
		/// width is added. With all phases shown: 0, 32, 80, 128, 176, 228. Each is the previous
		/// right edge minus 16; for example, WashIn is 48 - 16 = 32.
		/// </summary>
		private int GetPadding(enExperimentPhase phase)
		{
			enExperimentPhase[] experimentPhases = new[]
			{
				enExperimentPhase.Pipetting,
				enExperimentPhase.WashIn,
				enExperimentPhase.TestPhase,
				enExperimentPhase.PostMeasurement,
				enExperimentPhase.DetectStimuli,
				enExperimentPhase.Report
			};

			Dictionary<enExperimentPhase, int> pictureBoxWidths = GetWidths();

			int sum = 0;
			foreach (enExperimentPhase currentPhase in experimentPhases)
			{
				int currentWidth = pictureBoxWidths[currentPhase];
				if (currentWidth > 0 && sum > 0)
				{
					sum -= progressBarOverlap;
				}
				if (currentPhase == phase)
				{
					break;
				}
				sum += currentWidth;
			}

			return sum;
		}

		/// <summary>
		/// Gives the phase's segment its disabled image and tooltip. Phases without a segment do
		/// nothing, and a hidden optional phase gets no image and a null tooltip.
		/// </summary>
		private void SetImageAndTooltip(enExperimentPhase phase)
		{
			switch (phase)
			{
				case enExperimentPhase.Unknown:
					break;
				case enExperimentPhase.Idle:
					break;
				case enExperimentPhase.Pipetting:
					pictureBoxPipet.Image = showPipet ? Resources.Multiwell_status_pipette_dis : null;
					toolTip.SetToolTip(pictureBoxPipet, showPipet ? "Pipetting" : null);
					break;
				case enExperimentPhase.WashIn:
					pictureBoxWait.Image = showWashIn ? Resources.Multiwell_status_wash_dis : null;
					toolTip.SetToolTip(pictureBoxWait, showWashIn ? "Wash In\n(Click to immediately proceed to next phase)" : null);
					break;
				case enExperimentPhase.BlankPhase:
					break;
				case enExperimentPhase.TestPhase:
					pictureBoxTest.Image = application == MultiwellSettings.enApplication.CardioControl ? Resources.Multiwell_status_rec_heart_dis : Resources.Multiwell_status_rec_neuro_dis;
					toolTip.SetToolTip(pictureBoxTest, "Test Phase\n(Click to immediately proceed to next phase)");
					break;
				case enExperimentPhase.Analysis:
					break;
				case enExperimentPhase.PostMeasurement:
					pictureBoxAnalyze.Image = showPause ? Resources.Multiwell_status_analyze_pause_dis : Resources.Multiwell_status_analyze_dis;
					toolTip.SetToolTip(pictureBoxAnalyze, "Analysis");
					break;
				case enExperimentPhase.DetectStimuli:
					pictureBoxPause.Image = Resources.Multiwell_status_pause_dis;
					toolTip.SetToolTip(pictureBoxPause, "Pause\n(Click to immediately proceed to next phase)");
					break;
				case enExperimentPhase.Report:
					pictureBoxReport.Image = showReport ? Resources.Multiwell_status_report_dis : null;
					toolTip.SetToolTip(pictureBoxReport, showReport ? "Report Sheet Generation" : null);
					break;
				default:
					break;
			}
		}


		/// <summary>
		/// Segment widths by phase, with hidden optional phases at 0. PostMeasurement grows from 64
		/// to 68 when the pause segment is hidden, and DetectStimuli takes 68 only when shown.
		/// </summary>
		Dictionary<enExperimentPhase, int> GetWidths()
		{
			Dictionary<enExperimentPhase, int> pictureBoxWidths = new Dictionary<enExperimentPhase, int>
			{
				[enExperimentPhase.Pipetting] = showPipet ? 48 : 0,
				[enExperimentPhase.WashIn] = showWashIn ? 64 : 0,
				[enExperimentPhase.TestPhase] = 64,
				[enExperimentPhase.PostMeasurement] = showPause ? 64 : 68,
				[enExperimentPhase.DetectStimuli] = showPause ? 68 : 0,
				[enExperimentPhase.Report] = showReport ? 64 : 0
			};
			return pictureBoxWidths;
		}

		/// <summary>
		/// Acts only during its own phase and only for the left button, requesting
		/// StopCurrentPhase.
		/// </summary>
		private void OnPictureBoxPauseClick(object sender, MouseEventArgs e)
		{
			if (experimentPhase == ExperimentStateHandler.enExperimentPhase.DetectStimuli)
			{
				if (e.Button == MouseButtons.Left)
				{
					EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.StopCurrentPhase));
				}
			}
		}

		/// <summary>
		/// Same rule for the wash-in segment, which responds only during WashIn.
		/// </summary>
		private void OnPictureBoxWaitClick(object sender, MouseEventArgs e)
		{
			if (experimentPhase == ExperimentStateHandler.enExperimentPhase.WashIn)
			{
				if (e.Button == MouseButtons.Left)
				{
					EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.StopCurrentPhase));
				}
			}
		}

		/// <summary>
		/// The test segment responds during both BlankPhase and TestPhase, matching the phases that
		/// share its countdown label.
		/// </summary>
		private void OnPictureBoxTestClick(object sender, MouseEventArgs e)
		{
			if (experimentPhase == ExperimentStateHandler.enExperimentPhase.BlankPhase
				|| experimentPhase == ExperimentStateHandler.enExperimentPhase.TestPhase)
			{
				if (e.Button == MouseButtons.Left)
				{
					EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.StopCurrentPhase));
				}
			}
		}
		#endregion


		#region explore dose

		/// <summary>
		/// The drop-down-list style allows only the entries that SetDilutionSeries adds.
		/// </summary>
		private void InitExploreDose(Point location)
		{
			comboBoxExplore = new ComboBox();
			comboBoxExplore.Size = new Size(80, 40);
			comboBoxExplore.Location = location;
			comboBoxExplore.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBoxExplore.SelectedIndexChanged += OnExploreDoseChanged;
			Controls.Add(comboBoxExplore);
			comboBoxExplore.BringToFront();
		}

		/// <summary>
		/// Passes the selected text, not the index, so listeners match doses by label.
		/// </summary>
		private void OnExploreDoseChanged(object sender, EventArgs e)
		{
			EvtExploreDoseChanged?.Invoke(this, new ExploreDoseEventArgs(comboBoxExplore.Text));
		}
		#endregion

		#region doses bar

		/// <summary>
		/// Recreates the four slots at the given location, replacing any old ones. It then
		/// reapplies the dose series so the new labels get their images and texts. Each slot is 58
		/// pixels wide with 3-pixel gaps, so the bar spans 4 × 58 + 3 × 3 = 241 pixels.
		/// </summary>
		void InitDosesBar(Point location)
		{
			if (labelDoseLeft != null)
			{
				Controls.Remove(labelDoseLeft);
				Controls.Remove(labelDoseMidLeft);
				Controls.Remove(labelDoseMidRight);
				Controls.Remove(labelDoseRight);

				labelDoseLeft.Dispose();
				labelDoseMidLeft.Dispose();
				labelDoseMidRight.Dispose();
				labelDoseRight.Dispose();
			}

			labelDoseLeft = new Label();
			labelDoseLeft.Size = new Size(58, 32);
			labelDoseLeft.Location = location;
			labelDoseLeft.Image = Resources.Multiwell_dose_progress_dis;
			labelDoseLeft.ImageAlign = ContentAlignment.MiddleCenter;
			labelDoseLeft.BackColor = Color.Transparent;
			labelDoseLeft.TextAlign = ContentAlignment.MiddleCenter;

			labelDoseMidLeft = new Label();
			labelDoseMidLeft.Size = new Size(58, 32);
			labelDoseMidLeft.Location = new Point(labelDoseLeft.Right + 3, location.Y);
			labelDoseMidLeft.Image = Resources.Multiwell_dose_progress_dis;
			labelDoseMidLeft.ImageAlign = ContentAlignment.MiddleCenter;
			labelDoseMidLeft.BackColor = Color.Transparent;
			labelDoseMidLeft.TextAlign = ContentAlignment.MiddleCenter;

			labelDoseMidRight = new Label();
			labelDoseMidRight.Size = new Size(58, 32);
			labelDoseMidRight.Location = new Point(labelDoseMidLeft.Right + 3, location.Y);
			labelDoseMidRight.Image = Resources.Multiwell_dose_progress_dis;
			labelDoseMidRight.ImageAlign = ContentAlignment.MiddleCenter;
			labelDoseMidRight.BackColor = Color.Transparent;
			labelDoseMidRight.TextAlign = ContentAlignment.MiddleCenter;

			labelDoseRight = new Label();
			labelDoseRight.Size = new Size(58, 32);
			labelDoseRight.Location = new Point(labelDoseMidRight.Right + 3, location.Y);
			// The right slot starts with left-aligned bullets until SetActiveDose sets it.
			labelDoseRight.Image = Resources.Multiwell_dose_progress_bullets;
			labelDoseRight.ImageAlign = ContentAlignment.MiddleLeft;
			labelDoseRight.BackColor = Color.Transparent;
			labelDoseRight.TextAlign = ContentAlignment.MiddleCenter;

			Controls.Add(labelDoseLeft);
			Controls.Add(labelDoseMidLeft);
			Controls.Add(labelDoseMidRight);
			Controls.Add(labelDoseRight);

			// Before the handle exists, this only stores the series for OnHandleCreated;
			// afterwards it applies the series at once. initialDilutionSeries is non-null only
			// while a series is waiting.
			SetDilutionSeries(initialDilutionSeries ?? doseLabels);
		}


		#endregion

		#region public methods

		/// <summary>
		/// Each boolean setter stores its flag and recomputes the buttons; calls from other threads
		/// are queued on the UI thread.
		/// </summary>
		public void SetPlateInserted(bool inserted)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateSetPhaseState(SetPlateInserted), inserted);
			}
			else
			{
				plateInserted = inserted;
				UpdateControlItemStates();
			}
		}

		public void SetDataSourceConnected(bool connected)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateSetPhaseState(SetDataSourceConnected), connected);
			}
			else
			{
				dataSourceConnected = connected;
				UpdateControlItemStates();
			}
		}

		public void SetPlateMoving(bool moving)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateSetPhaseState(SetPlateMoving), moving);
			}
			else
			{
				this.plateMoving = moving;
				UpdateControlItemStates();
			}
		}

		public void SetLedStimulatorConnected(bool connected)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateSetPhaseState(SetLedStimulatorConnected), connected);
			}
			else
			{
				this.ledStimulatorConnected = connected;
				UpdateControlItemStates();
			}
		}
		#endregion

		/// <summary>
		/// Disposes the panel's own child controls and tooltip before the base disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (pictureBoxAnalyze != null) pictureBoxAnalyze.Dispose();
				if (pictureBoxPipet != null) pictureBoxPipet.Dispose();
				if (pictureBoxReport != null) pictureBoxReport.Dispose();
				if (pictureBoxTest != null) pictureBoxTest.Dispose();
				if (pictureBoxWait != null) pictureBoxWait.Dispose();
				if (pictureBoxPause != null) pictureBoxPause.Dispose();
				if (labelCountDownWashIn != null) labelCountDownWashIn.Dispose();
				if (labelCountDownPause != null) labelCountDownPause.Dispose();
				if (labelCountDownTest != null) labelCountDownTest.Dispose();
				if (comboBoxExplore != null) comboBoxExplore.Dispose();
				if (labelDoseLeft != null) labelDoseLeft.Dispose();
				if (labelDoseMidLeft != null) labelDoseMidLeft.Dispose();
				if (labelDoseMidRight != null) labelDoseMidRight.Dispose();
				if (labelDoseRight != null) labelDoseRight.Dispose();
				if (toolTip != null) toolTip.Dispose();
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Simple recordings hide the progress and dose bars. Otherwise, the show flags come from
		/// the common timing or from the per-dose timings, then the buttons are placed and the bars
		/// rebuilt. The order matters: each placement reads positions set by the step before it,
		/// and the rebuild reads the flags.
		/// </summary>
		public void ApplyExperimentDefinition(ExperimentDefinitionSettings definition, ExperimentSettings experimentSettings)
		{
			if (definition.Experiment == ExperimentDefinitionSettings.enExperiment.SimpleRecording)
			{
				ApplySimpleRecordingDefinition();
				return;
			}
			if (experimentSettings.HasCommonPhaseTiming)
			{
				showPipet = experimentSettings.CommonPhaseTiming.HasPipetPhase;
				showWashIn = experimentSettings.CommonPhaseTiming.HasWashInPhase;
				showPause = experimentSettings.CommonPhaseTiming.HasPausePhase;
			}
			else
			{
				// With per-dose timings, a phase segment is shown if at least one dose uses that
				// phase; an empty collection hides all three.
				showPipet = experimentSettings.PhaseTimings.Any(x => x.HasPipetPhase);
				showWashIn = experimentSettings.PhaseTimings.Any(x => x.HasWashInPhase);
				showPause = experimentSettings.PhaseTimings.Any(x => x.HasPausePhase);
			}
			showReport = definition.Reporting != ExperimentDefinitionSettings.enReporting.NoReport;
			PlaceStimulationButtons(definition);
			PlaceMeaXpressButton(definition);
			PlaceExperimentButton(definition);
			PlaceProgressBarAndDosesBar(definition);
		}

		/// <summary>
		/// With MeaXpress pipetting in Measurement mode, the dose bar goes right of the connect
		/// button, 2 pixels lower, and the progress bar goes right of Go. Otherwise, the progress
		/// bar goes right of Go with the dose bar 15 pixels below it.
		/// </summary>
		private void PlaceProgressBarAndDosesBar(ExperimentDefinitionSettings definition)
		{
			Point location;

			if (definition.Pipetting == ExperimentDefinitionSettings.enPipetting.MeaXpress && controlMode != enControlMode.Replayer)
			{
				location = controlItems[enPanelControlItem.MeaXpressConnectButton].Location;
				location.Y += 2;
				location.X += controlItems[enPanelControlItem.MeaXpressConnectButton].Width + 20;
				InitDosesBar(location);

				location = controlItems[enPanelControlItem.GoButton].Location;
				location.X += controlItems[enPanelControlItem.GoButton].Width + 20;
				location.Y = controlItems[enPanelControlItem.GoButton].Location.Y
					+ (controlItems[enPanelControlItem.GoButton].Height - stateButtonSize.Height) / 2;
				InitProgressBar(location);
			}
			else
			{
				location = controlItems[enPanelControlItem.GoButton].Location;
				location.X += controlItems[enPanelControlItem.GoButton].Width + 20;
				location.Y = controlItems[enPanelControlItem.GoButton].Location.Y
					+ (controlItems[enPanelControlItem.GoButton].Height - stateButtonSize.Height) / 2;
				// Must come before the next lines, which read the report box that this call
				// creates.
				InitProgressBar(location);

				location = pictureBoxReport.Location;
				location.X = pictureBoxReport.Location.X;
				location.Y = pictureBoxReport.Bottom + 15;
				InitDosesBar(location);
			}
		}

		/// <summary>
		/// Places Go below the connect button, below Explore when there is no stimulation or in
		/// Replayer mode, or below Stimulate otherwise. For OnlyExperiment, the run button occupies
		/// Stimulate's row, so Go still lands beneath the visible button.
		/// </summary>
		private void PlaceExperimentButton(ExperimentDefinitionSettings definition)
		{
			if (definition.Pipetting == ExperimentDefinitionSettings.enPipetting.MeaXpress && controlMode != enControlMode.Replayer)
			{
				PlaceBelow(enPanelControlItem.MeaXpressConnectButton, enPanelControlItem.GoButton);
			}
			else if (definition.Stimulation == ExperimentDefinitionSettings.enStimulation.NoStimulation || controlMode == enControlMode.Replayer)
			{
				PlaceBelow(enPanelControlItem.ExploreButton, enPanelControlItem.GoButton);
			}
			else
			{
				PlaceBelow(enPanelControlItem.StimulationButton, enPanelControlItem.GoButton);
			}
		}

		/// <summary>
		/// Shown only for MeaXpress pipetting, and placed below whichever button ends the row above
		/// it.
		/// </summary>
		private void PlaceMeaXpressButton(ExperimentDefinitionSettings definition)
		{
			if (controlMode == enControlMode.Replayer)
			{
				return;
			}

			if (definition.Pipetting == ExperimentDefinitionSettings.enPipetting.MeaXpress)
			{
				controlItems[enPanelControlItem.MeaXpressConnectButton].SetVisible(true);
				if (definition.Stimulation == ExperimentDefinitionSettings.enStimulation.NoStimulation)
				{
					PlaceBelow(enPanelControlItem.ExploreButton, enPanelControlItem.MeaXpressConnectButton);
				}
				else
				{
					PlaceBelow(enPanelControlItem.StimulationButton, enPanelControlItem.MeaXpressConnectButton);
				}
			}
			else
			{
				controlItems[enPanelControlItem.MeaXpressConnectButton].SetVisible(false);
			}
		}

		/// <summary>
		/// OnlyExperiment moves the run button to x 20, into the hidden Stimulate button's slot.
		/// Both puts it back beside Stimulate.
		/// </summary>
		private void PlaceStimulationButtons(ExperimentDefinitionSettings definition)
		{
			if (controlMode == enControlMode.Replayer)
			{
				return;
			}

			switch (definition.Stimulation)
			{
				case ExperimentDefinitionSettings.enStimulation.NoStimulation:
					controlItems[enPanelControlItem.StimulationButton].SetVisible(false);
					controlItems[enPanelControlItem.StimulationRunButton].SetVisible(false);
					break;
				case ExperimentDefinitionSettings.enStimulation.OnlyStimulation:
					controlItems[enPanelControlItem.StimulationButton].SetVisible(true);
					controlItems[enPanelControlItem.StimulationRunButton].SetVisible(false);
					break;
				case ExperimentDefinitionSettings.enStimulation.OnlyExperiment:
					controlItems[enPanelControlItem.StimulationButton].SetVisible(false);
					controlItems[enPanelControlItem.StimulationRunButton].SetVisible(true);
					controlItems[enPanelControlItem.StimulationRunButton].Location = new Point(
						20,
						controlItems[enPanelControlItem.StimulationRunButton].Location.Y);
					break;
				case ExperimentDefinitionSettings.enStimulation.Both:
					controlItems[enPanelControlItem.StimulationButton].SetVisible(true);
					controlItems[enPanelControlItem.StimulationRunButton].SetVisible(true);
					PlaceRightOf(enPanelControlItem.StimulationButton, enPanelControlItem.StimulationRunButton);
					break;
			}
		}

		/// <summary>
		/// Always resets X to the left column at 20, with a 20-pixel gap below the upper item.
		/// </summary>
		private void PlaceBelow(enPanelControlItem above, enPanelControlItem below)
		{
			controlItems[below].Location = new Point(20, controlItems[above].Location.Y + controlItems[above].Height + 20);
		}

		private void PlaceRightOf(enPanelControlItem left, enPanelControlItem right)
		{
			controlItems[right].Location = new Point(controlItems[left].Location.X + controlItems[left].Width + 20, controlItems[left].Location.Y);
		}

		/// <summary>
		/// Hides the bars and countdowns and moves Go directly below Explore. It then puts the test
		/// countdown right of Go, so SetCurrentPhaseCountDown can still show it there during
		/// BlankPhase or TestPhase.
		/// </summary>
		private void ApplySimpleRecordingDefinition()
		{
			if (controlMode != enControlMode.Replayer)
			{
				controlItems[enPanelControlItem.StimulationRunButton].SetVisible(false);
				controlItems[enPanelControlItem.StimulationButton].SetVisible(false);
				controlItems[enPanelControlItem.MeaXpressConnectButton].SetVisible(false);
			}

			pictureBoxReport.Image = null;
			labelDoseLeft.Visible = false;
			labelDoseMidLeft.Visible = false;
			labelDoseMidRight.Visible = false;
			labelDoseRight.Visible = false;
			pictureBoxWait.Visible = false;
			pictureBoxAnalyze.Visible = false;
			pictureBoxPipet.Visible = false;
			pictureBoxReport.Visible = false;
			pictureBoxTest.Visible = false;
			labelCountDownPause.Visible = false;
			labelCountDownTest.Visible = false;
			labelCountDownWashIn.Visible = false;

			toolTip.SetToolTip(pictureBoxPipet, null);
			toolTip.SetToolTip(pictureBoxAnalyze, null);
			toolTip.SetToolTip(pictureBoxWait, null);
			toolTip.SetToolTip(pictureBoxReport, null);
			toolTip.SetToolTip(pictureBoxTest, null);

			Point location = controlItems[enPanelControlItem.ExploreButton].Location;
			location.Y += controlItems[enPanelControlItem.ExploreButton].Height + 20;
			controlItems[enPanelControlItem.GoButton].Location = location;
			location.X += controlItems[enPanelControlItem.GoButton].Width + 20;
			location.Y = controlItems[enPanelControlItem.GoButton].Location.Y
				+ (controlItems[enPanelControlItem.GoButton].Height - stateButtonSize.Height) / 2;
			// Centers the label text on Go using the measured text height. For example, Go at y
			// 100 with height 48 and text 13 high gives 100 + 24 - 6 = 118.
			Size textSize = TextRenderer.MeasureText("00:00:00", labelCountDownTest.Font);
			labelCountDownTest.Location = new Point(location.X, 
				controlItems[enPanelControlItem.GoButton].Location.Y + 
				(controlItems[enPanelControlItem.GoButton].Height / 2) - 
				textSize.Height / 2);
		}

		/// <summary>
		/// A MeaXpress data source shows the plate button, and every other source shows the power
		/// button in the same top slot. Replayer mode is unaffected.
		/// </summary>
		public void ApplyHeadstageType(DataSourceSettings.enDataSource dataSource)
		{
			if (controlMode == enControlMode.Measurement)
			{
				if (dataSource == DataSourceSettings.enDataSource.MeaXpress)
				{
					Controls.Remove(controlItems[enPanelControlItem.AmplifierPowerButton].Control);
					Controls.Add(controlItems[enPanelControlItem.PlateButton].Control);
				}
				else
				{
					Controls.Add(controlItems[enPanelControlItem.AmplifierPowerButton].Control);
					Controls.Remove(controlItems[enPanelControlItem.PlateButton].Control);
				}
			}
		}

		/// <summary>
		/// The powered flag also gates Stimulate and the power button's on state.
		/// </summary>
		public void SetHeadstagePowered(bool powered)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateSetPhaseState(SetHeadstagePowered), powered);
			}
			else
			{
				headstagePowered = powered;
				UpdateControlItemStates();
			}
		}

		/// <summary>
		/// Connecting changes the connect button's Init-state text and image, and any other state
		/// restores them; the buttons are then recomputed.
		/// </summary>
		public void SetMeaXpressConnected(enBranelorProtocolServerConnectionState connected)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateSetMeaXpressState(SetMeaXpressConnected), connected);
			}
			else
			{
				this.meaXpressConnected = connected;
				if (meaXpressConnected == enBranelorProtocolServerConnectionState.Connecting)
				{
					controlItems[enPanelControlItem.MeaXpressConnectButton].CustomizeItemStateText(PanelControlItem.enGUIItemState.Init, "Connecting...", Color.Black);
					controlItems[enPanelControlItem.MeaXpressConnectButton].CustomizeItemStateImage(PanelControlItem.enGUIItemState.Init, Properties.Resources.MEA_Xpress_connect_48);
				}
				else
				{
					controlItems[enPanelControlItem.MeaXpressConnectButton].CustomizeItemStateText(PanelControlItem.enGUIItemState.Init, "MEA Xpress", Color.Black);
					controlItems[enPanelControlItem.MeaXpressConnectButton].CustomizeItemStateImage(PanelControlItem.enGUIItemState.Init, Properties.Resources.MW_MEA_Xpress_en_48);
				}
				UpdateControlItemStates();
			}
		}


		#region delegates
		/// <summary>
		/// One delegate per method signature for queuing calls on the UI thread;
		/// DelegateSetPhaseState serves every boolean setter.
		/// </summary>
		private delegate void DelegateSetPhaseState(bool state);
		private delegate void DelegateSetCurrentPhaseCountDown(int remainingSeconds);
		private delegate void DelegateSetTaskState(enTask task, enTaskState state);
		private delegate void DelegateSetTaskStateInclPhase(enTask task, enTaskState state, ExperimentStateHandler.enExperimentPhase phase);
		private delegate void DelegateSetActiveDose(int doseIndex);
		private delegate void DelegateSetDoses(List<string> doses);
		private delegate void DelegateSetMeaXpressState(enBranelorProtocolServerConnectionState state);
		#endregion

		/// <summary>
		/// Bullets marks an outer slot that stands for doses not currently shown in the bar.
		/// </summary>
		private enum enLabelState
		{
			Disabled, Enabled, Active, Bullets
		}

		/// <summary>
		/// Although declared here, the field is set to null before the constructor body runs, so
		/// InitDosesBar can already read it.
		/// </summary>
		List<string> initialDilutionSeries = null;
		/// <summary>
		/// Calls the base first so IsHandleCreated is true, letting SetDilutionSeries apply the
		/// stored series instead of storing it again; the field is then cleared.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (initialDilutionSeries != null)
			{
				SetDilutionSeries(initialDilutionSeries);
				initialDilutionSeries = null;
			}
		}
	}
}
