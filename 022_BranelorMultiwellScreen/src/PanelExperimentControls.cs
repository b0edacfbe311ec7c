/*
 * Builds and drives a WinForms panel of experiment buttons, a phase progress bar with countdown
 * labels and a four-slot dose bar, in a measurement or a replayer layout fixed at construction.
 * Callers push state in through the public setters for task states, plate, data source, headstage,
 * connection and doses. Most setters marshal onto the UI thread, store the value in a field and
 * rerun UpdateControlItemStates, which recomputes every item from the task sets and flags. Item
 * clicks and some segment clicks leave only as EvtCommand and EvtExploreDoseChanged events.
 * ApplyHeadstageType and ApplyExperimentDefinition set the show flags and rearrange the layout,
 * and the flags must be set before the progress bar is rebuilt, because its segment widths are
 * read from them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.GUI;
using Branelor.MultiwellScreen.Properties;
using Branelor.Multiwell.ScreenControls;
using Branelor.Multiwell.ScreenControls.Interfaces;
using Branelor.Multiwell.Settings;
using GalmeNex;

using PipetCommands = Branelor.Multiwell.Pipet.Commands;

namespace Branelor.MultiwellScreen
{
    /// <summary>
    /// The item buttons live in the inherited controlItems map keyed by enPanelControlItem.
    /// Measurement mode registers eight items and Replayer mode four, so code that looks up an item
    /// must only run in a mode that registered it. The ContainsKey check in
    /// ApplyExperimentDefinition and the Replayer early returns keep to this rule.
    /// </summary>
    public class PanelExperimentControls : PanelControls, IExperimentControls
    {
        /// <summary>
        /// Chosen once in the constructor. It decides which item set InitMeasurementControlItems or
        /// InitReplayerControlItems builds, and which of the two refresh methods
        /// UpdateControlItemStates runs.
        /// </summary>
        public enum enControlMode
        {
            Measurement = 0,
            Replayer = 1
        }
        
        /// <summary>
        /// Pixels by which neighbouring progress segments overlap. GetWidth and GetPadding take it
        /// off once per boundary between two visible segments, so a hidden segment of width 0 adds
        /// neither width nor overlap.
        /// </summary>
        private const int progressBarOverlap = 16;

        /// <summary>
        /// Only its Height of 32 is read, to centre the 32-pixel-high bars on a button. For a
        /// button 48 high, (48 - 32) / 2 puts the bar 8 pixels below the button's top.
        /// </summary>
        private readonly Size stateButtonSize = new Size(64, 32);

        /// <summary>
        /// The dilution series shown in the dose bar. Every dose state and text method indexes into
        /// it. Its Count chooses between the fixed layout (four or fewer doses) and the sliding
        /// layout with bullets (more than four).
        /// </summary>
        private List<string> doseLabels = new List<string>();
        /// <summary>
        /// Holds tasks whose last reported state was Running or WaitingForTrigger.
        /// </summary>
        private HashSet<enTask> runningTasks = new HashSet<enTask>();
        /// <summary>
        /// Holds tasks whose last state was Idle, Running or WaitingForTrigger; any other state
        /// removes them. A task waiting for a trigger therefore sits in all three sets.
        /// </summary>
        private HashSet<enTask> enabledTasks = new HashSet<enTask>();
        /// <summary>
        /// Only membership of Experiment is read here, to change the Go item's running text to
        /// Waiting.
        /// </summary>
        private HashSet<enTask> waitingTasks = new HashSet<enTask>();

        /// <summary>
        /// Holds the phase passed with the last SetTaskState call while Experiment was running, and
        /// Undefined otherwise. It selects the countdown label, the active progress segment and
        /// which segment clicks may skip a phase.
        /// </summary>
        private ExperimentStateHandler.enExperimentPhase experimentPhase;

        /// <summary>
        /// Hardware flags, set by the public setters and combined in
        /// UpdateMeasurementControlItemState. incubatorPlateInserted and headstagePowered start
        /// true, so until a setter reports otherwise the incubator plate counts as present and the
        /// headstage as powered.
        /// </summary>
        private bool plateInserted;
        private bool incubatorPlateInserted = true;
        private bool dataSourceConnected;
        private bool ledStimulatorConnected;
        private bool plateMoving;
        private bool headstagePowered = true;

        /// <summary>
        /// Only Connected enables the MEAXpress item. Connecting swaps that item's disabled text
        /// and image in SetMeaXpressConnected.
        /// </summary>
        private PipetCommands.enBranelorProtocolServerConnectionState meaXpressConnected =
            PipetCommands.enBranelorProtocolServerConnectionState.Disconnected;

        /// <summary>
        /// These flags decide which progress segments exist. GetWidths gives a hidden segment width
        /// 0 and the image code gives it a null image, so it drops out of the bar. All start true.
        /// ApplyExperimentDefinition resets them, and ApplyHeadstageType resets showWarmup.
        /// </summary>
        private bool showPipet = true;
        private bool showWashIn = true;
        private bool showWarmup = true;
        private bool showPause = true;
        private bool showReport = true;
        /// <summary>
        /// Chooses between heart and neuro images for the test segment, and the background set in
        /// Initialize.
        /// </summary>
        private MultiwellSettings.enApplication application = MultiwellSettings.enApplication.Cardio;

        private enControlMode controlMode;
        private readonly PanelControlItemFactory itemFactory;

        /// <summary>
        /// The progress segments run in bar order Pipet, Wait (wash-in), Warmup, Test, Analyze,
        /// Pause, Report. InitProgressBar replaces these instances and nests each one at the origin
        /// of the next, so their Right values are offsets from the left edge of pictureBoxReport.
        /// </summary>
        private PictureBox pictureBoxPipet = new PictureBox();
        private PictureBox pictureBoxWait = new PictureBox();
        private PictureBox pictureBoxWarmup = new PictureBox();
        private PictureBox pictureBoxTest = new PictureBox();
        private PictureBox pictureBoxAnalyze = new PictureBox();
        private PictureBox pictureBoxReport = new PictureBox();
        private PictureBox pictureBoxPause = new PictureBox();

        /// <summary>
        /// One countdown label per timed phase, with Test and Control sharing labelCountDownTest.
        /// They start hidden, and only SetCurrentPhaseCountDown makes one visible.
        /// </summary>
        private Label labelCountDownWashIn = new Label();
        private Label labelCountDownWarmup = new Label();
        private Label labelCountDownTest = new Label();
        private Label labelCountDownPause = new Label();
        
        /// <summary>
        /// The four fixed slots of the dose bar. With more than four doses, the two middle slots
        /// slide along the series while the outer two show the first or last dose, or a bullets
        /// image.
        /// </summary>
        private Label labelDoseLeft;
        private Label labelDoseMidLeft;
        private Label labelDoseMidRight;
        private Label labelDoseRight;

        private ToolTip toolTip;
        /// <summary>
        /// Only InitExploreDose creates this, and only InitReplayerControlItems calls that, so in
        /// Measurement mode it stays null.
        /// </summary>
        private ComboBox comboBoxExplore;

        /// <summary>
        /// Holds a series that arrived before the window handle existed. OnHandleCreated replays it
        /// once and then clears it.
        /// </summary>
        private List<string> initialDilutionSeries;
        
        /// <summary>
        /// Raised synchronously on the UI thread for item clicks and for phase-skip clicks on
        /// progress segments.
        /// </summary>
        public event EventHandler<CommandEventArgs> EvtCommand;
        public event EventHandler<ExploreDoseEventArgs> EvtExploreDoseChanged;

        public Control Control => this;

        /// <summary>
        /// True when the shared phase timing ends the test phase on a digital input. It blocks the
        /// skip clicks and skip tooltips, and while an experiment runs it is passed as the third
        /// flag to the Stimulate1 item.
        /// </summary>
        private bool experimentControlledByDigitalIn = false;
        
        /// <summary>
        /// toolTip, controlMode and itemFactory must be set before the Init methods run. Both Init
        /// methods create items through the factory, and InitMeasurementControlItems ends in
        /// InitProgressBar, whose SetImageAndTooltip writes tooltips.
        /// </summary>
        public PanelExperimentControls(enControlMode mode, PanelControlItemFactory factory) : 
            base(new Size(40,40))
        {
            Padding = new Padding(15);
            toolTip = new ToolTip();
            
            Name = "PanelExperimentControls";
            
            this.controlMode = mode;
            this.itemFactory = factory;

            if (this.controlMode == enControlMode.Measurement)
                InitMeasurementControlItems();
            else
                InitReplayerControlItems();

            //use the design resource, which has the correct size, but overwrite rescaling changes if the form itself was scaled
            this.BackgroundImage = Resources.Multiwell_experiment_cardio_background;
            // ImageLayout.None draws the background at its own size from the top-left corner
            // instead of stretching it across the panel.
            this.BackgroundImageLayout = ImageLayout.None;
            this.BackColor = Color.White;
        }

        /// <summary>
        /// Marshals with BeginInvoke, so from a worker thread it returns before the update is
        /// applied. It passes Undefined as the phase, so if Experiment is running after this call,
        /// experimentPhase becomes Undefined.
        /// </summary>
        public void SetTaskState(enTask task, enTaskState state)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetTaskState(this.SetTaskState), task, state);
                return;
            }

            SetTaskState(task, state, ExperimentStateHandler.enExperimentPhase.Undefined);
        }

        /// <summary>
        /// The three task sets are updated first, because the phase is kept only if Experiment is
        /// in runningTasks afterwards. Labels and items are then refreshed from the new sets.
        /// Example: Experiment Running with phase Warmup stores Warmup. Experiment Idle stores
        /// Undefined, hides every countdown label and returns the dose bar to its idle look through
        /// SetActiveDose(0, false).
        /// </summary>
        public void SetTaskState(enTask task, enTaskState state, ExperimentStateHandler.enExperimentPhase phase)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetTaskStateInclPhase(this.SetTaskState), task, state, phase);
                return;
            }

            UpdateRunningTasks(task, state);
            UpdateEnabledTasks(task, state);
            UpdateWaitingTasks(task, state);

            if (runningTasks.Contains(enTask.Experiment))
                this.experimentPhase = phase;
            else
                this.experimentPhase = ExperimentStateHandler.enExperimentPhase.Undefined;

            UpdateLabelsForExperimentPhase();
            UpdateControlItemStates();

            if (!runningTasks.Contains(enTask.Experiment))
                SetActiveDose(0, false);
        }

        private void UpdateRunningTasks(enTask task, enTaskState state)
        {
            if (state == enTaskState.Running || state == enTaskState.WaitingForTrigger)
            {
                if (false == runningTasks.Contains(task))
                    runningTasks.Add(task);
            }
            else
            {
                if (runningTasks.Contains(task))
                    runningTasks.Remove(task);
            }
        }

        private void UpdateEnabledTasks(enTask task, enTaskState state)
        {
            // Idle counts as enabled here. That is what makes an idle task's item available, while
            // a failed or other state disables it.
            if (state == enTaskState.Idle || state == enTaskState.Running || state == enTaskState.WaitingForTrigger)
            {
                if (false == enabledTasks.Contains(task))
                    enabledTasks.Add(task);
            }
            else
            {
                if (enabledTasks.Contains(task))
                    enabledTasks.Remove(task);
            }
        }

        private void UpdateWaitingTasks(enTask task, enTaskState state)
        {
            if(state == enTaskState.WaitingForTrigger)
            {
                if (false == waitingTasks.Contains(task))
                    waitingTasks.Add(task);
            }
            else
            {
                if (waitingTasks.Contains(task))
                    waitingTasks.Remove(task);
            }
        }

        /// <summary>
        /// This method only hides labels and never shows them. A countdown label stays visible only
        /// while experimentPhase is its own phase, which for the test label means Test or Control.
        /// In the ReportSheet phase all four dose slots get the enabled image.
        /// </summary>
        private void UpdateLabelsForExperimentPhase()
        {
            if (this.experimentPhase == ExperimentStateHandler.enExperimentPhase.ReportSheet)
            {
                this.labelDoseLeft.Image = Resources.Multiwell_dose_progress_en;
                this.labelDoseMidLeft.Image = Resources.Multiwell_dose_progress_en;
                this.labelDoseMidRight.Image = Resources.Multiwell_dose_progress_en;
                this.labelDoseRight.Image = Resources.Multiwell_dose_progress_en;
            }

            if (this.experimentPhase != ExperimentStateHandler.enExperimentPhase.WashInTime)
                this.labelCountDownWashIn.Visible = false;
            if (this.experimentPhase != ExperimentStateHandler.enExperimentPhase.Warmup)
                this.labelCountDownWarmup.Visible = false;
            if (this.experimentPhase != ExperimentStateHandler.enExperimentPhase.Test &&
                this.experimentPhase != ExperimentStateHandler.enExperimentPhase.Control)
            {
                this.labelCountDownTest.Visible = false;
            }

            if (this.experimentPhase == ExperimentStateHandler.enExperimentPhase.Undefined)
            {
                this.labelCountDownTest.Visible = false;
                this.labelCountDownWarmup.Visible = false;
                this.labelCountDownWashIn.Visible = false;
                this.labelCountDownPause.Visible = false;
            }

            if (this.experimentPhase != ExperimentStateHandler.enExperimentPhase.Pause)
                this.labelCountDownPause.Visible = false;
        }

        /// <summary>
        /// A negative value means overtime. The magnitude is formatted and the sign only sets the
        /// colour. Example: -3725 gives 1 hour, (3725 - 3600) / 60 = 2 minutes and 3725 % 60 = 5
        /// seconds, shown as 01:02:05 in red. Ten or more hours print unpadded, so 360000 shows
        /// 100:00:00.
        /// </summary>
        public void SetCurrentPhaseCountDown(int remainingSeconds)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetCurrentPhaseCountDown(this.SetCurrentPhaseCountDown), remainingSeconds);
                return;
            }

            int sign = Math.Sign(remainingSeconds);
            remainingSeconds = Math.Abs(remainingSeconds);

            var hours = remainingSeconds / 3600;
            var minutes = (remainingSeconds - hours * 60 * 60) / 60;
            var seconds = remainingSeconds % 60;

            var hh = hours.ToString();
            if(hours < 10)
                hh = hours.ToString("00");
            string mm = minutes.ToString("00");
            string ss = seconds.ToString("00");

            // Phases without a countdown label, such as Pipet or Undefined, return null, so that
            // tick is dropped and nothing is shown.
            var label = GetLabelForPhase(this.experimentPhase);
            if (label != null)
            {
                label.Visible = true;
                label.Text = hh + ":" + mm + ":" + ss;
                // Zero counts as on time and stays black.
                label.ForeColor = sign >= 0 ? Color.Black : Color.Red;
            }
        }

        /// <summary>
        /// Test and Control share one label. Every phase not listed returns null.
        /// </summary>
        private Label GetLabelForPhase(ExperimentStateHandler.enExperimentPhase phase)
        {
            Label label;
            switch (phase)
            {
                case ExperimentStateHandler.enExperimentPhase.Pause:
                    label = this.labelCountDownPause;
                    break;
                case ExperimentStateHandler.enExperimentPhase.WashInTime:
                    label = this.labelCountDownWashIn;
                    break;
                case ExperimentStateHandler.enExperimentPhase.Warmup:
                    label = this.labelCountDownWarmup;
                    break;
                case ExperimentStateHandler.enExperimentPhase.Test:
                case ExperimentStateHandler.enExperimentPhase.Control:
                    label = this.labelCountDownTest;
                    break;
                default:
                    label = null;
                    break;
            }
            return label;
        }

        private void UpdateControlItemStates()
        {
            if (controlMode == enControlMode.Measurement)
                UpdateMeasurementControlItemState();
            else
                UpdateReplayerControlItemState();
        }

        /// <summary>
        /// Recomputes every measurement item from the task sets and hardware flags on each call. It
        /// keeps no state of its own, so it can run after any single change.
        /// </summary>
        private void UpdateMeasurementControlItemState()
        {
            // Go and Explore also need an inserted plate besides their enabled task. Stimulate1
            // additionally needs the headstage powered.
            bool dosesEnabled = enabledTasks.Contains(enTask.Experiment) && plateInserted;
            bool plateEnabled = enabledTasks.Contains(enTask.Explore) && plateInserted;
            bool headstageEnabled = enabledTasks.Contains(enTask.Stimulate) && plateInserted && headstagePowered;

            bool measurementRunning = runningTasks.Contains(enTask.Experiment);
            bool plateRunning = runningTasks.Contains(enTask.Explore);
            bool headstageRunning = runningTasks.Contains(enTask.Stimulate);

            // This flag feeds the EjectPlate item, not StartMeasurement. The plate item is usable
            // only while neither Experiment nor Explore runs, the plate is not moving and the data
            // source is connected.
            bool startButtonEnabled = !measurementRunning && !plateRunning && !plateMoving && dataSourceConnected;

            bool stimulatorEnabled = ledStimulatorConnected && enabledTasks.Contains(enTask.StimulateLed);
            bool stimulatorRunning = runningTasks.Contains(enTask.StimulateLed);

            bool headstageButtonEnabled = !measurementRunning && !plateRunning && !headstageRunning && dataSourceConnected;
            // The power item's second flag reports the headstage as on only while the data source
            // is also connected.
            bool headstageButtonShowsOn = headstagePowered && dataSourceConnected;

            controlItems[enPanelControlItem.StartMeasurement].SetState(dosesEnabled, measurementRunning);
            controlItems[enPanelControlItem.InsertPlateAndReset].SetState(plateEnabled, plateRunning);
            controlItems[enPanelControlItem.Stimulate1].SetState(headstageEnabled, headstageRunning, this.experimentControlledByDigitalIn && measurementRunning);    // headstage, was analog stimulation
            controlItems[enPanelControlItem.EjectPlate].SetState(startButtonEnabled, plateInserted);
            controlItems[enPanelControlItem.Stimulate2].SetState(stimulatorEnabled, stimulatorRunning);
            // Every refresh shows or hides the LED item by the connection flag. This overrides the
            // visibility set by PlaceStimulationButtons until the stimulator connects.
            controlItems[enPanelControlItem.Stimulate2].SetVisible(ledStimulatorConnected);
            controlItems[enPanelControlItem.PowerUpDown].SetState(headstageButtonEnabled, headstageButtonShowsOn);

            // Several phases map onto one segment. Pipet and WaitForLiquidHandler light the
            // pipette segment; Test, Control and TestPause light the test segment; both analyze
            // phases light the analyze segment; ReportSheet lights the report segment.
            bool pipetting = this.experimentPhase == ExperimentStateHandler.enExperimentPhase.Pipet ||
                             this.experimentPhase == ExperimentStateHandler.enExperimentPhase.WaitForLiquidHandler;
            bool washingIn = this.experimentPhase == ExperimentStateHandler.enExperimentPhase.WashInTime;
            bool plateIncubation = this.experimentPhase == ExperimentStateHandler.enExperimentPhase.ReportSheet;
            bool plateTransfer = this.experimentPhase == ExperimentStateHandler.enExperimentPhase.ChangePlateRegion;
            bool warmingUp = this.experimentPhase == ExperimentStateHandler.enExperimentPhase.Warmup;
            bool testing = this.experimentPhase == ExperimentStateHandler.enExperimentPhase.Test ||
                             this.experimentPhase == ExperimentStateHandler.enExperimentPhase.Control ||
                             this.experimentPhase == ExperimentStateHandler.enExperimentPhase.TestPause;
            bool analyzing = this.experimentPhase == ExperimentStateHandler.enExperimentPhase.AnalyzePostDose ||
                             this.experimentPhase == ExperimentStateHandler.enExperimentPhase.AnalyzePostExperiment;
            bool pausing = this.experimentPhase == ExperimentStateHandler.enExperimentPhase.Pause;
            bool dataSourceOk = meaXpressConnected == PipetCommands.enBranelorProtocolServerConnectionState.Connected;
            bool waiting = this.waitingTasks.Contains(enTask.Experiment);
            // The incubator plate item is enabled only when Go is available but Explore is not,
            // and never during testing, a plate-region change or warmup. Its second flag is
            // incubatorPlateInserted.
            controlItems[enPanelControlItem.PlateLocationAutomatic].SetState(!plateEnabled && dosesEnabled && !testing && !plateTransfer && !warmingUp, incubatorPlateInserted);
            // Enabled only while connected and idle. Its second flag is set only while connected
            // during pipetting.
            controlItems[enPanelControlItem.MEAXpress].SetState(dataSourceOk && !measurementRunning, dataSourceOk && pipetting);
            // With no experiment running, every shown segment gets its disabled image. Hidden
            // segments get null, so the transparent box shows whatever lies beneath it.
            if (!measurementRunning)
            {
                this.pictureBoxPipet.Image = showPipet?Resources.Multiwell_status_pipette_dis:null;
                this.pictureBoxWait.Image = showWashIn?Resources.Multiwell_status_wash_dis:null;
                this.pictureBoxWarmup.Image = showWarmup?Resources.Multiwell_status_warmup_dis:null;
                this.pictureBoxTest.Image = application == MultiwellSettings.enApplication.Cardio ? Resources.Multiwell_status_rec_heart_dis : Resources.Multiwell_status_rec_neuro_dis;
                // The analyze image comes in two variants chosen by showPause, matching the 64 or
                // 68 pixel width GetWidths gives that segment.
                this.pictureBoxAnalyze.Image = showPause?Resources.Multiwell_status_analyze_pause_dis:Resources.Multiwell_status_analyze_dis;
                this.pictureBoxReport.Image = showReport?Resources.Multiwell_status_report_dis:null;
                this.pictureBoxPause.Image = showPause?Resources.Multiwell_status_pause_dis:null;
            }
            else
            {
                // While running, the segment of the current phase gets its active image and the
                // other shown segments their enabled image.
                if(showPipet)
                    this.pictureBoxPipet.Image = pipetting ? Resources.Multiwell_status_pipette_active : Resources.Multiwell_status_pipette_en;
                else
                    this.pictureBoxPipet.Image = null;

                if(showWashIn)
                    this.pictureBoxWait.Image = washingIn ? Resources.Multiwell_status_wash_active : Resources.Multiwell_status_wash_en;
                else
                    this.pictureBoxWait.Image = null;

                if(showWarmup)
                    this.pictureBoxWarmup.Image = warmingUp ? Resources.Multiwell_status_warmup_active : Resources.Multiwell_status_warmup_en;
                else
                    this.pictureBoxWarmup.Image = null;
                this.pictureBoxTest.Image = application == MultiwellSettings.enApplication.Cardio ?
                    testing ? Resources.Multiwell_status_rec_heart_active : Resources.Multiwell_status_rec_heart_en :
                    testing ? Resources.Multiwell_status_rec_neuro_active : Resources.Multiwell_status_rec_neuro_en;
                if(showPause)
                {
                    this.pictureBoxAnalyze.Image = analyzing ? Resources.Multiwell_status_analyze_pause_active : Resources.Multiwell_status_analyze_pause_en;
                    this.pictureBoxPause.Image = pausing ? Resources.Multiwell_status_pause_active : Resources.Multiwell_status_pause_en;
                }
                else
                {
                    this.pictureBoxAnalyze.Image = analyzing ? Resources.Multiwell_status_analyze_active : Resources.Multiwell_status_analyze_en;
                }
                if(showReport)
                    this.pictureBoxReport.Image = (plateIncubation) ? Resources.Multiwell_status_report_active : Resources.Multiwell_status_report_en;
            }

            // While Experiment waits for a trigger it is still in runningTasks, so the Go item
            // keeps its running state and only the text of that state changes to Waiting.
            if (waiting)
            {
                controlItems[enPanelControlItem.StartMeasurement].CustomizeItemStateText(PanelControlItem.enGUIItemState.Running, 
                    "Waiting", Color.Black);
            }
            else
            {
                controlItems[enPanelControlItem.StartMeasurement].CustomizeItemStateText(PanelControlItem.enGUIItemState.Running,
                    "Running", Color.Black);
            }
        }

        /// <summary>
        /// The replayer reuses the measurement item keys. Experiment drives Go, Explore drives the
        /// explore item and the dose combo box, LoadReplayerFile drives Open and
        /// SaveReplayerResults drives Save. No hardware flags are read.
        /// </summary>
        private void UpdateReplayerControlItemState()
        {
            bool loadSourceEnabled = enabledTasks.Contains(enTask.Experiment);
            bool dosesEnabled = enabledTasks.Contains(enTask.Explore);

            bool loadSourceRunning = runningTasks.Contains(enTask.Experiment);
            bool dosesRunning = runningTasks.Contains(enTask.Explore);

            bool clearDataEnabled = enabledTasks.Contains(enTask.LoadReplayerFile);
            bool saveDataEnabled = enabledTasks.Contains(enTask.SaveReplayerResults);

            controlItems[enPanelControlItem.StartMeasurement].SetState(loadSourceEnabled, loadSourceRunning);
            controlItems[enPanelControlItem.InsertPlateAndReset].SetState(dosesEnabled, dosesRunning);
            controlItems[enPanelControlItem.OpenFileButton].SetState(clearDataEnabled, false);
            controlItems[enPanelControlItem.SaveData].SetState(saveDataEnabled, false);

            // The user cannot pick another dose while exploring runs or while Explore is not
            // enabled.
            comboBoxExplore.Enabled = dosesEnabled && !dosesRunning;
        }

        /// <summary>
        /// Before the handle exists, Invoke cannot be used, so the series is parked and applied in
        /// OnHandleCreated. After that it marshals with Invoke, which, unlike the other setters,
        /// waits for the UI thread.
        /// </summary>
        public void SetDilutionSeries(List<string> doses)
        {
            if (!this.IsHandleCreated)
            {
                initialDilutionSeries = doses;
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetDoses(this.SetDilutionSeries), doses);
                return;
            }

            // The dose state and text methods read doseLabels, so it must be replaced before
            // SetActiveDose runs.
            this.doseLabels = doses;

            if (this.controlMode == enControlMode.Replayer)
            {
                // The combo box mirrors the series and the first dose is preselected. Setting
                // SelectedIndex raises SelectedIndexChanged, so EvtExploreDoseChanged fires with
                // the first dose's text.
                this.comboBoxExplore.Items.Clear();
                foreach (var d in doseLabels)
                {
                    comboBoxExplore.Items.Add(d);
                }

                if (doses.Count > 0)
                {
                    this.SetActiveDose(0, false);

                    this.comboBoxExplore.SelectedIndex =
                        this.comboBoxExplore.FindStringExact(this.doseLabels[0]);
                }
            }
            else
            {
                if (doses.Count > 0)
                    this.SetActiveDose(0, false);
            }
        }

        /// <summary>
        /// All four slot states are worked out before drawing. The outer slots' text depends on
        /// their state, because bullets clear it, while the middle slots' text depends only on the
        /// index. Example with seven doses at index 3: left is Bullets, mid-left is Active showing
        /// dose 3, mid-right is Enabled showing dose 4, right is Bullets.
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
        /// The left slot is active at dose 0. Once a run passes dose 1 in a series longer than
        /// four, it turns to bullets because the middle slots have slid on. When nothing runs it is
        /// always Disabled.
        /// </summary>
        private enLabelState GetLeftLabelState(int doseIndex, bool running)
        {
            enLabelState state = enLabelState.Disabled;

            if (running)
            {
                if (doseIndex == 0)
                {
                    state = enLabelState.Active;
                }
                else
                {
                    if (doseIndex > 1 && doseLabels.Count > 4)
                    {
                        state = enLabelState.Bullets;
                    }
                    else
                    {
                        state = enLabelState.Enabled;
                    }
                }
            }
            return state;
        }

        private void SetLeftLabelText(enLabelState state)
        {
            // Shows the first dose unless the slot shows bullets. An empty series leaves it blank.
            if (state != enLabelState.Bullets && doseLabels.Count > 0)
            {
                labelDoseLeft.Text = doseLabels[0];
            }
            else
                labelDoseLeft.Text = "";
        }

        /// <summary>
        /// Active at dose 1 and, in a series longer than four, at every index from 1 up to Count -
        /// 3. Example with seven doses: indexes 1 to 4 make it active, while 0, 5 and 6 leave it
        /// enabled.
        /// </summary>
        private enLabelState GetMidLeftLabelState(int doseIndex, bool running)
        {
            enLabelState state = enLabelState.Disabled;

            if (running)
            {
                if (doseIndex == 1 || (doseLabels.Count > 4 && doseIndex > 0 && doseIndex < doseLabels.Count - 2))
                {
                    state = enLabelState.Active;
                }
                else
                {
                    state = enLabelState.Enabled;
                }
            }
            return state;
        }

        /// <summary>
        /// With four or fewer doses, or at dose 0, this slot shows dose 1. In longer series it
        /// follows the index up to Count - 3 and then stays there. Example with seven doses: index
        /// 0 shows dose 1, index 4 shows dose 4, and indexes 5 and 6 also show dose 4.
        /// </summary>
        private void SetMidLeftLabelText(int doseIndex)
        {
            if (doseLabels.Count >= 2)
            {
                if (doseLabels.Count <= 4 || doseIndex == 0)
                {
                    labelDoseMidLeft.Text = doseLabels[1];
                }
                else
                {
                    if (doseLabels.Count > 4 && doseIndex < doseLabels.Count - 2)
                    {
                        labelDoseMidLeft.Text = doseLabels[doseIndex];
                    }
                    else
                    {
                        labelDoseMidLeft.Text = doseLabels[doseLabels.Count - 3];
                    }
                }
            }
            else
                labelDoseMidLeft.Text = "";
        }

        /// <summary>
        /// Active at dose 2 in a series of up to four, or at dose Count - 2 in a longer series.
        /// With seven doses that is index 5.
        /// </summary>
        private enLabelState GetMidRightLabelState(int doseIndex, bool running)
        {
            enLabelState state = enLabelState.Disabled;
            if (running)
            {
                if ((doseLabels.Count <= 4 && doseIndex == 2) || 
                    (doseLabels.Count > 4 && doseIndex == doseLabels.Count - 2))
                {
                    state = enLabelState.Active;
                }
                else
                {
                    state = enLabelState.Enabled;
                }
            }
            return state;
        }

        /// <summary>
        /// Shows the dose after the mid-left slot, so with at least three doses the two middle
        /// slots always hold neighbouring doses. With seven doses: index 0 shows dose 2, index 3
        /// shows dose 4, and indexes 5 and 6 show dose 5.
        /// </summary>
        private void SetMidRightLabelText(int doseIndex)
        {
            if (doseLabels.Count >= 3)
            {
                if (doseLabels.Count <= 4 || doseIndex == 0)
                {
                    labelDoseMidRight.Text = doseLabels[2];
                }
                else
                {
                    if (doseLabels.Count > 4 && doseIndex < doseLabels.Count - 2)
                    {
                        labelDoseMidRight.Text = doseLabels[doseIndex + 1];
                    }
                    else
                    {
                        labelDoseMidRight.Text = doseLabels[doseLabels.Count - 2];
                    }
                }
            }
            else
                labelDoseMidRight.Text = "";
        }

        /// <summary>
        /// Active at the last dose once the series has at least four. In a longer series it shows
        /// bullets while the index is below Count - 3, and also whenever nothing runs, so an idle
        /// long series reads as its first doses followed by bullets. Example with seven doses:
        /// indexes 0 to 3 give bullets, 4 and 5 give enabled, 6 gives active.
        /// </summary>
        private enLabelState GetRightLabelState(int doseIndex, bool running)
        {
            enLabelState state = enLabelState.Disabled;

            if (running)
            {
                if (doseLabels.Count >= 4 && doseIndex == doseLabels.Count - 1)
                {
                    state = enLabelState.Active;
                }
                else
                {
                    if (doseLabels.Count > 4 && doseIndex < doseLabels.Count - 3)
                    {
                        state = enLabelState.Bullets;
                    }
                    else
                    {
                        state = enLabelState.Enabled;
                    }
                }
            }
            else
            {
                if (doseLabels.Count > 4)
                    state = enLabelState.Bullets;
            }
            return state;
        }

        private void SetRightLabelText(enLabelState state)
        {
            // Shows the last dose only for four or more doses and when not showing bullets. With
            // three doses, all of them already sit in the other slots.
            if (state != enLabelState.Bullets && doseLabels.Count >= 4)
            {
                labelDoseRight.Text = doseLabels[doseLabels.Count - 1];
            }
            else
                labelDoseRight.Text = "";
        }

        /// <summary>
        /// Only the outer slots can receive Bullets, because the middle state methods never return
        /// it. The bullets image is aligned toward the middle of the bar: right on the left slot
        /// and left on the right slot. Any other enum value throws.
        /// </summary>
        private void SetLabelImage(Label label, enLabelState state)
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
                        label.ImageAlign = ContentAlignment.MiddleRight;
                    else if (label == labelDoseRight)
                        label.ImageAlign = ContentAlignment.MiddleLeft;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }

        /// <summary>
        /// Ignored unless an experiment is running and the index lies inside the current series.
        /// For example, with four doses an index of 4 or -1 changes nothing.
        /// </summary>
        public void SetActiveDose(int doseIndex)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetActiveDose(this.SetActiveDose), doseIndex);
                return;
            }

            if ((false == runningTasks.Contains(enTask.Experiment)) ||
                doseIndex < 0 || doseIndex >= this.doseLabels.Count)
                return;

            SetActiveDose(doseIndex, true);
        }

        /// <summary>
        /// The look of a dose slot: a disabled or enabled image, Active for the current dose, or
        /// Bullets for doses out of view.
        /// </summary>
        private enum enLabelState
        {
            Disabled,
            Enabled,
            Active,
            Bullets
        }

        /// <summary>
        /// Stacks Open, Explore, Go and Save down the left edge with 20-pixel gaps, each row
        /// starting at the previous row's Y plus its height. The dose combo box goes to the right
        /// of Explore and the dose bar to the right of Go. No progress bar is built here.
        /// </summary>
        private void InitReplayerControlItems()
        {
            var loc = new Point(20, 10);

            var openButton = this.itemFactory.CreateItem(enPanelControlItem.OpenFileButton, loc, true);
            SetControlButtonLayout(openButton, "Open", "Open", "Open", "Open", "Open");

            loc.Y += openButton.Height + 20;
            var exploreButton = this.itemFactory.CreateItem(enPanelControlItem.InsertPlateAndReset, loc, true);
            SetControlButtonLayout(exploreButton, "Explore", "Explore", "Explore", "Running", "Stop");

            loc.Y += exploreButton.Height + 20;
            var goButton = this.itemFactory.CreateItem(enPanelControlItem.StartMeasurement, loc, true);
            SetControlButtonLayout(goButton, "Go!", "Go!", "Go!", "Running", "Stop");

            loc.Y += goButton.Height + 20;


            var saveButton = this.itemFactory.CreateItem(enPanelControlItem.SaveData, loc, true);
            SetControlButtonLayout(saveButton, "Save", "Save", "Save", "Save", "Save");
            
            controlItems.Add(enPanelControlItem.OpenFileButton, openButton);
            controlItems.Add(enPanelControlItem.InsertPlateAndReset, exploreButton);
            controlItems.Add(enPanelControlItem.StartMeasurement, goButton);
            controlItems.Add(enPanelControlItem.SaveData, saveButton);
            base.Controls.Add(openButton.Control);
            base.Controls.Add(exploreButton.Control);
            base.Controls.Add(goButton.Control);
            base.Controls.Add(saveButton.Control);

            loc.X += goButton.Width + 20;
            // (height - 20) / 2 centres a control about 20 pixels high on the explore button.
            loc.Y = exploreButton.Location.Y + (exploreButton.Height - 20) / 2;
            InitExploreDose(loc);

            loc.Y = goButton.Location.Y + (goButton.Height - this.stateButtonSize.Height) / 2;
            InitDosesBar(loc);

        }

        /// <summary>
        /// The plate, power and incubator-plate items are all created at the same spot, and
        /// ApplyHeadstageType later removes the ones the data source does not use. The next rows
        /// are Explore, the two stimulation items side by side, MEA Xpress and Go, each 20 pixels
        /// below the previous one.
        /// </summary>
        private void InitMeasurementControlItems()
        {
            var loc = new Point(20, 10);

            var plateButton = this.itemFactory.CreateItem(enPanelControlItem.EjectPlate, loc, true);
            SetControlButtonLayout(plateButton, "Plate", "Insert", "Insert", "Eject", "Eject");

            var headstageButton = this.itemFactory.CreateItem(enPanelControlItem.PowerUpDown, loc, true);
            SetControlButtonLayout(headstageButton, "Power", "Power On", "Power On", "Power Down", "Power Down");

            var sysavikPlateDetection = this.itemFactory.CreateItem(enPanelControlItem.PlateLocationAutomatic, loc, true);
            SetControlButtonLayout(sysavikPlateDetection, "Plate/Headstage", "Insert", "Insert", "Remove", "Remove");
            
            loc.Y += plateButton.Height + 20;
            var exploreButton = this.itemFactory.CreateItem(enPanelControlItem.InsertPlateAndReset, loc, true);
            SetControlButtonLayout(exploreButton, "Explore", "Explore", "Explore", "Running", "Stop");

            loc.Y += exploreButton.Height + 20;
            var stimulate1Button = this.itemFactory.CreateItem(enPanelControlItem.Stimulate1, loc, true);
            SetControlButtonLayout(stimulate1Button, "Stimulate", "Stimulate", "Stimulate", "Running", "Stop");

            // Stimulate2 sits 20 pixels to the right of Stimulate1 on the same row. X is reset to
            // 20 afterwards for the rows below.
            loc.X += stimulate1Button.Width + 20;
            var stimulate2Button = this.itemFactory.CreateItem(enPanelControlItem.Stimulate2, loc, true);
            SetControlButtonLayout(stimulate2Button, "Stimulate", "Stimulate", "Stimulate", "Running", "Stop");

            loc.X = 20;
            loc.Y += stimulate1Button.Height + 20;
            var meaXpressButton = this.itemFactory.CreateItem(enPanelControlItem.MEAXpress, loc, true);
            SetControlButtonLayout(meaXpressButton, "MEA Xpress", "MEA Xpress", "MEA Xpress", "MEA Xpress", "MEA Xpress");

            loc.Y += meaXpressButton.Height + 20;
            var goButton = this.itemFactory.CreateItem(enPanelControlItem.StartMeasurement, loc, true);
            SetControlButtonLayout(goButton, "Go!", "Go!", "Go!", "Running", "Stop");
            
            controlItems.Add(enPanelControlItem.EjectPlate, plateButton);
            controlItems.Add(enPanelControlItem.PowerUpDown, headstageButton);
            controlItems.Add(enPanelControlItem.PlateLocationAutomatic, sysavikPlateDetection);
            controlItems.Add(enPanelControlItem.InsertPlateAndReset, exploreButton);
            controlItems.Add(enPanelControlItem.Stimulate1, stimulate1Button);
            controlItems.Add(enPanelControlItem.Stimulate2, stimulate2Button);
            controlItems.Add(enPanelControlItem.StartMeasurement, goButton);
            controlItems.Add(enPanelControlItem.MEAXpress, meaXpressButton);
            base.Controls.Add(plateButton.Control);
            base.Controls.Add(headstageButton.Control);
            base.Controls.Add(sysavikPlateDetection.Control);
            base.Controls.Add(exploreButton.Control);
            base.Controls.Add(stimulate1Button.Control);
            base.Controls.Add(stimulate2Button.Control);
            base.Controls.Add(goButton.Control);
            base.Controls.Add(meaXpressButton.Control);

            // The progress bar is built first, because the dose bar is placed 15 pixels below the
            // bottom of the new pictureBoxReport.
            loc.X += goButton.Width + 20;
            loc.Y = goButton.Location.Y + (goButton.Height - this.stateButtonSize.Height) / 2;
            InitProgressBar(loc);

            loc.X = pictureBoxReport.Location.X;
            loc.Y = pictureBoxReport.Bottom + 15;
            InitDosesBar(loc);
        }

        /// <summary>
        /// Each item sends a single command whatever its current state, for example
        /// ExperimentStartStop for Go whether it is starting or stopping. IDs not listed send
        /// nothing.
        /// </summary>
        protected override void OnPanelControlItemEvtClick(object sender, 
            PanelControlItem.MouseClickEventArgs obj)
        {
            switch (obj.GuiItemID)
            {
                case enPanelControlItem.StartMeasurement:
                    EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.ExperimentStartStop));
                    break;
                case enPanelControlItem.InsertPlateAndReset:
                    EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.ExplorerStartStop));
                    break;
                case enPanelControlItem.Stimulate1:
                    EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.StimulationStartStop));
                    break;
                case enPanelControlItem.Stimulate2:
                    EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.LedStimulationStartStop));
                    break;
                case enPanelControlItem.EjectPlate:
                    EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.PlateInsertEject));
                    break;
                case enPanelControlItem.PowerUpDown:
                    EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.HeadstagePower));
                    break;
                case enPanelControlItem.PlateLocationAutomatic:
                    EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.RemoveInsertIncubatorPlate));
                    break;
                case enPanelControlItem.OpenFileButton:
                    EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.OpenFile));
                    break;
                case enPanelControlItem.SaveData:
                    EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.SaveResults));
                    break;
                case enPanelControlItem.MEAXpress:
                    EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.MeaXpress));
                    break;
            }
        }
        /// <summary>
        /// The application is stored before the refresh, because the refresh picks heart or neuro
        /// test images from it.
        /// </summary>
        public void Initialize(MultiwellSettings.enApplication application)
        {
            this.application = application;
            //use the design resource, which has the correct size, but overwrite rescaling changes if the form itself was scaled
            if (application == MultiwellSettings.enApplication.Cardio)
            {
                this.BackgroundImage = Resources.Multiwell_experiment_cardio_background;
            }
            else
            {
                this.BackgroundImage = Resources.Multiwell_experiment_neuro_background;
            }
            UpdateControlItemStates();
        }

        /// <summary>
        /// Rebuilds the whole progress bar, disposing the old boxes and countdown labels, so it can
        /// run again after the show flags change. Report, Pause, Analyze, Test, Warmup, Wait and
        /// Pipet are nested each inside the previous one at its origin. Each box is as wide as the
        /// bar up to the end of its own segment, and its left padding shifts its image onto that
        /// segment.
        /// </summary>
        private void InitProgressBar(Point location)
        {
            if (pictureBoxReport != null)
            {
                Controls.Remove(pictureBoxReport);

                pictureBoxReport.Dispose();
                pictureBoxAnalyze.Dispose();
                pictureBoxTest.Dispose();
                pictureBoxWarmup.Dispose();
                pictureBoxWait.Dispose();
                pictureBoxPipet.Dispose();

                pictureBoxReport.Dispose();

                pictureBoxPause.Dispose();

                
                labelCountDownWashIn.Dispose();
                labelCountDownWarmup.Dispose();
                labelCountDownTest.Dispose();
                labelCountDownPause.Dispose();
            }

            // Each field is assigned before CreatePictureBox is called, because SetImageAndTooltip
            // sets the image and tooltip through the field, not through the box argument.
            this.pictureBoxReport = new PictureBox();
            CreatePictureBox(this.Controls, this.pictureBoxReport, 
                ExperimentStateHandler.enExperimentPhase.ReportSheet);
            this.pictureBoxPause = new PictureBox();
            CreatePictureBox(this.pictureBoxReport.Controls, this.pictureBoxPause,
                ExperimentStateHandler.enExperimentPhase.Pause);
            this.pictureBoxAnalyze = new PictureBox();
            CreatePictureBox(this.pictureBoxPause.Controls, this.pictureBoxAnalyze,
                ExperimentStateHandler.enExperimentPhase.AnalyzePostDose);
            this.pictureBoxTest = new PictureBox();
            CreatePictureBox(this.pictureBoxAnalyze.Controls, this.pictureBoxTest,
                ExperimentStateHandler.enExperimentPhase.Test);
            this.pictureBoxWarmup = new PictureBox();
            CreatePictureBox(this.pictureBoxTest.Controls, this.pictureBoxWarmup,
                ExperimentStateHandler.enExperimentPhase.Warmup);
            this.pictureBoxWait = new PictureBox();
            CreatePictureBox(this.pictureBoxWarmup.Controls, this.pictureBoxWait,
                ExperimentStateHandler.enExperimentPhase.WashInTime);
            this.pictureBoxPipet = new PictureBox();
            CreatePictureBox(this.pictureBoxWait.Controls, this.pictureBoxPipet,
                ExperimentStateHandler.enExperimentPhase.Pipet);

            this.pictureBoxPause.BringToFront();
            this.pictureBoxAnalyze.BringToFront();
            this.pictureBoxTest.BringToFront();
            this.pictureBoxWarmup.BringToFront();
            this.pictureBoxWait.BringToFront();
            this.pictureBoxPipet.BringToFront();
            this.pictureBoxReport.Location = location;

            // Only the wash-in, test and pause segments take clicks, which can skip the current
            // phase. Because each box lies under the next inner one, a click reaches a box only to
            // the right of that inner box. With all segments shown, the pause box receives clicks
            // between x 240 and 292 of the bar.
            this.pictureBoxWait.MouseClick += this.OnPictureBoxWaitClick;
            this.pictureBoxTest.MouseClick += this.OnPictureBoxTestClick;
            this.pictureBoxPause.MouseClick += this.OnPictureBoxPauseClick;

            // Each countdown label sits where its segment begins, 8 pixels left of the previous
            // box's right edge, and is raised by two thirds of its height above the bar. With all
            // segments shown, the wash-in label starts at bar X + 48 - 8 = 40.
            this.labelCountDownWashIn = new Label();
            this.labelCountDownWashIn.AutoSize = true;
            this.labelCountDownWashIn.BackColor = Color.Transparent;
            this.labelCountDownWashIn.Text = "00:00:00";
            this.labelCountDownWashIn.Visible = false;
            this.labelCountDownWashIn.Location =
                new Point(this.pictureBoxReport.Location.X + this.pictureBoxPipet.Right - 8,
                    this.pictureBoxReport.Location.Y - this.labelCountDownWashIn.Height * 2 / 3);
            this.Controls.Add(this.labelCountDownWashIn);

            this.labelCountDownWarmup = new Label();
            this.labelCountDownWarmup.AutoSize = true;
            this.labelCountDownWarmup.BackColor = Color.Transparent;
            this.labelCountDownWarmup.Text = "00:00:00";
            this.labelCountDownWarmup.Visible = false;
            this.labelCountDownWarmup.Location =
                new Point(this.pictureBoxReport.Location.X + this.pictureBoxWait.Right - 8,
                    this.pictureBoxReport.Location.Y - this.labelCountDownWarmup.Height * 2 / 3);
            this.Controls.Add(this.labelCountDownWarmup);

            this.labelCountDownTest = new Label();
            this.labelCountDownTest.AutoSize = true;
            this.labelCountDownTest.BackColor = Color.Transparent;
            this.labelCountDownTest.Text = "00:00:00";
            this.labelCountDownTest.Visible = false;
            // If the pipette, wash-in and warmup segments are all hidden, pictureBoxWarmup.Right
            // is 0 and the usual formula would put the label 8 pixels left of the bar, so the
            // label starts at the bar's left edge instead. With only warmup hidden, the warmup box
            // is as wide as the wash-in box (96), so the label starts at 88.
            if(false == showWarmup && false == showWashIn && false == showPipet)
            {
                this.labelCountDownTest.Location =
                    new Point(this.pictureBoxReport.Location.X,
                        this.pictureBoxReport.Location.Y - this.labelCountDownTest.Height * 2 / 3);
            }
            else
            {
                this.labelCountDownTest.Location =
                    new Point(this.pictureBoxReport.Location.X + this.pictureBoxWarmup.Right - 8,
                        this.pictureBoxReport.Location.Y - this.labelCountDownTest.Height * 2 / 3);
            }
            this.Controls.Add(this.labelCountDownTest);

            this.labelCountDownPause = new Label();
            this.labelCountDownPause.AutoSize = true;
            this.labelCountDownPause.BackColor = Color.Transparent;
            this.labelCountDownPause.Text = "00:00:00";
            this.labelCountDownPause.Visible = false;
            // The pause label starts where the pause segment begins, 8 pixels left of the analyze
            // box's right edge.
            this.labelCountDownPause.Location =
                new Point(this.pictureBoxReport.Location.X + this.pictureBoxAnalyze.Right - 8,
                    this.pictureBoxReport.Location.Y - this.labelCountDownPause.Height * 2 / 3);
            this.Controls.Add(this.labelCountDownPause);
        }

        /// <summary>
        /// The height of 32 matches stateButtonSize.Height, which is used to centre the bar on the
        /// Go button.
        /// </summary>
        private void CreatePictureBox(Control.ControlCollection parent, PictureBox box, 
            ExperimentStateHandler.enExperimentPhase phase)
        {
            box.Size = new Size(GetWidth(phase), 32);
            box.Padding = new Padding(GetPadding(phase), 0, 0, 0);
            box.BackColor = Color.Transparent;

            SetImageAndTooltip(phase);

            parent.Add(box);
        }

        /// <summary>
        /// Returns a phase's box width: the widths of all segments up to and including it, minus 16
        /// at each boundary between visible segments. With every segment shown: Pipet 48,
        /// WashInTime 96, Warmup 144, Test 192, AnalyzePostDose 240, Pause 292, ReportSheet 340. A
        /// phase not in the list never breaks the loop and gets the full bar width.
        /// </summary>
        private int GetWidth(ExperimentStateHandler.enExperimentPhase phase)
        {
            ExperimentStateHandler.enExperimentPhase[] phases = new ExperimentStateHandler.enExperimentPhase[]
            {
                ExperimentStateHandler.enExperimentPhase.Pipet,
                ExperimentStateHandler.enExperimentPhase.WashInTime,
                ExperimentStateHandler.enExperimentPhase.Warmup,
                ExperimentStateHandler.enExperimentPhase.Test,
                ExperimentStateHandler.enExperimentPhase.AnalyzePostDose,
                ExperimentStateHandler.enExperimentPhase.Pause,
                ExperimentStateHandler.enExperimentPhase.ReportSheet
            };

            var widthDict = this.GetWidths();
            int width = 0;
            foreach (var p in phases)
            {
                var w = widthDict[p];
                if (w > 0 && width > 0)
                    width -= progressBarOverlap;
                width += w;
                if (p == phase)
                    break;
            }
            return width;
        }

        /// <summary>
        /// Returns where a phase's own segment starts inside its box. The overlap is taken off only
        /// when both this segment and something before it are visible. With every segment shown:
        /// Pipet 0, WashInTime 32, Warmup 80, Test 128, AnalyzePostDose 176, Pause 224, ReportSheet
        /// 276.
        /// </summary>
        private int GetPadding(ExperimentStateHandler.enExperimentPhase phase)
        {
            ExperimentStateHandler.enExperimentPhase[] phases = new ExperimentStateHandler.enExperimentPhase[]
            {
                ExperimentStateHandler.enExperimentPhase.Pipet,
                ExperimentStateHandler.enExperimentPhase.WashInTime,
                ExperimentStateHandler.enExperimentPhase.Warmup,
                ExperimentStateHandler.enExperimentPhase.Test,
                ExperimentStateHandler.enExperimentPhase.AnalyzePostDose,
                ExperimentStateHandler.enExperimentPhase.Pause,
                ExperimentStateHandler.enExperimentPhase.ReportSheet
            };

            var widthDict = this.GetWidths();
            int padding = 0;
            foreach (var p in phases)
            {
                var w = widthDict[p];
                if (w > 0 && padding > 0)
                    padding -= progressBarOverlap;
                if (p == phase)
                    break;
                padding += w;
            }
            return padding;
        }

        /// <summary>
        /// Sets the disabled image and tooltip of the phase's segment through the matching field.
        /// Hidden segments get neither an image nor a tooltip. The skip hints on the wash-in, test
        /// and pause tooltips are set only when the test phase is not timed by the digital input,
        /// the same condition the click handlers check.
        /// </summary>
        private void SetImageAndTooltip(ExperimentStateHandler.enExperimentPhase phase)
        {
            switch (phase)
            {
                case ExperimentStateHandler.enExperimentPhase.ReportSheet:
                    this.pictureBoxReport.Image = this.showReport?Resources.Multiwell_status_report_dis:null;
                    this.toolTip.SetToolTip(pictureBoxReport, 
                        showReport?"Report Sheet Generation":null);
                    break;
                case ExperimentStateHandler.enExperimentPhase.Pause:
                    this.pictureBoxPause.Image = Resources.Multiwell_status_pause_dis;
                    if(false == this.experimentControlledByDigitalIn)
                        this.toolTip.SetToolTip(pictureBoxPause, "Pause\n(Click to immediately proceed to next phase)");
                    break;
                case ExperimentStateHandler.enExperimentPhase.AnalyzePostDose:
                    this.pictureBoxAnalyze.Image = this.showPause?Resources.Multiwell_status_analyze_pause_dis:Resources.Multiwell_status_analyze_dis;
                    this.toolTip.SetToolTip(pictureBoxAnalyze, "Analysis");
                    break;
                case ExperimentStateHandler.enExperimentPhase.Test:
                    this.pictureBoxTest.Image = application == MultiwellSettings.enApplication.Cardio ? Resources.Multiwell_status_rec_heart_dis : Resources.Multiwell_status_rec_neuro_dis;
                    if(false == this.experimentControlledByDigitalIn)
                        this.toolTip.SetToolTip(pictureBoxTest, "Test Phase\n(Click to immediately proceed to next phase)");
                    break;
                case ExperimentStateHandler.enExperimentPhase.Warmup:
                    this.pictureBoxWarmup.Image = showWarmup?Resources.Multiwell_status_warmup_dis:null;
                    this.toolTip.SetToolTip(pictureBoxWarmup, showWarmup?"Warmup Phase":null);
                    break;
                case ExperimentStateHandler.enExperimentPhase.WashInTime:
                    this.pictureBoxWait.Image = showWashIn?Resources.Multiwell_status_wash_dis:null;
                    if(false == this.experimentControlledByDigitalIn)
                        this.toolTip.SetToolTip(pictureBoxWait, showWashIn?"Wash In\n(Click to immediately proceed to next phase)":null);
                    break;
                case ExperimentStateHandler.enExperimentPhase.Pipet:
                    this.pictureBoxPipet.Image = this.showPipet?Resources.Multiwell_status_pipette_dis:null;
                    this.toolTip.SetToolTip(pictureBoxPipet, this.showPipet?$"Pipetting":null);
                    break;
            }
        }


        /// <summary>
        /// Gives each segment's width in pixels, with 0 for a hidden one. The analyze segment
        /// widens from 64 to 68 when the pause segment is hidden, matching the analyze image
        /// variant picked by showPause. The test segment is always 64.
        /// </summary>
        private Dictionary<ExperimentStateHandler.enExperimentPhase, int> GetWidths()
        {
            Dictionary<ExperimentStateHandler.enExperimentPhase, int> d = new Dictionary<ExperimentStateHandler.enExperimentPhase, int>()
            {
                [ExperimentStateHandler.enExperimentPhase.ReportSheet] = this.showReport?64:0,
                [ExperimentStateHandler.enExperimentPhase.Pause] = this.showPause?68:0,
                [ExperimentStateHandler.enExperimentPhase.AnalyzePostDose] = this.showPause?64:68,
                [ExperimentStateHandler.enExperimentPhase.Test] = 64,
                [ExperimentStateHandler.enExperimentPhase.Warmup] = this.showWarmup?64:0,
                [ExperimentStateHandler.enExperimentPhase.WashInTime] = this.showWashIn?64:0,
                [ExperimentStateHandler.enExperimentPhase.Pipet] = this.showPipet?48:0
            };
            return d;
        }

        /// <summary>
        /// Skipping the pause needs the pause phase, a left click, the incubator plate present and
        /// no digital-input timing.
        /// </summary>
        private void OnPictureBoxPauseClick(object sender, MouseEventArgs e)
        {
            if (this.experimentPhase == ExperimentStateHandler.enExperimentPhase.Pause &&
                e.Button == MouseButtons.Left &&
                this.incubatorPlateInserted &&
                false == experimentControlledByDigitalIn)
            {
                EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.SkipCurrentExperimentPhase));
            }
        }

        /// <summary>
        /// Skipping wash-in needs the same conditions as skipping the pause, but in the WashInTime
        /// phase.
        /// </summary>
        private void OnPictureBoxWaitClick(object sender, MouseEventArgs e)
        {
            if (this.experimentPhase == ExperimentStateHandler.enExperimentPhase.WashInTime &&
                e.Button == MouseButtons.Left &&
                this.incubatorPlateInserted &&
                false == experimentControlledByDigitalIn)
            {
                EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.SkipCurrentExperimentPhase));
            }
        }

        /// <summary>
        /// The test skip works in both Test and Control and, unlike the other two, does not check
        /// the incubator plate.
        /// </summary>
        private void OnPictureBoxTestClick(object sender, MouseEventArgs e)
        {
            if (this.experimentPhase == ExperimentStateHandler.enExperimentPhase.Test ||
                this.experimentPhase == ExperimentStateHandler.enExperimentPhase.Control)
            {
                if (e.Button == MouseButtons.Left &&
                    false == experimentControlledByDigitalIn)
                {
                    EvtCommand?.Invoke(this, new CommandEventArgs(enCommand.SkipCurrentExperimentPhase));
                }
            }
        }

        /// <summary>
        /// DropDownList limits the choice to the doses loaded by SetDilutionSeries. BringToFront
        /// keeps the box above other controls at panel level.
        /// </summary>
        private void InitExploreDose(Point location)
        {
            this.comboBoxExplore = new ComboBox();
            this.comboBoxExplore.Size = new Size(80, 40);
            this.comboBoxExplore.Location = location;
            this.comboBoxExplore.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxExplore.SelectedIndexChanged += OnExploreDoseChanged;
            this.Controls.Add(this.comboBoxExplore);
            this.comboBoxExplore.BringToFront();
        }

        /// <summary>
        /// Sends the combo box text, which is the dose label string, not its index.
        /// </summary>
        private void OnExploreDoseChanged(object sender, EventArgs e)
        {
            this.EvtExploreDoseChanged?.Invoke(this, 
                new ExploreDoseEventArgs(this.comboBoxExplore.Text));
        }

        /// <summary>
        /// Rebuilding the dose labels drops their text. The call to SetDilutionSeries at the end
        /// refills them from doseLabels, or from a series parked before the handle existed. In
        /// Replayer mode it also refills the combo box and resets its selection.
        /// </summary>
        private void InitDosesBar(Point location)
        {
            // Old slots are removed and disposed, so repeated layout changes leave no stale labels
            // behind.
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

            // Four 58 x 32 slots placed 3 pixels apart. At x 100 they start at 100, 161, 222 and
            // 283. The right slot starts with the bullets image until SetActiveDose draws it.
            this.labelDoseLeft = new Label();
            labelDoseLeft.Size = new Size(58, 32);
            labelDoseLeft.Location = location;
            labelDoseLeft.Image = Resources.Multiwell_dose_progress_dis;
            labelDoseLeft.ImageAlign = ContentAlignment.MiddleCenter;
            labelDoseLeft.BackColor = Color.Transparent;
            labelDoseLeft.TextAlign = ContentAlignment.MiddleCenter;

            this.labelDoseMidLeft = new Label();
            labelDoseMidLeft.Size = new Size(58, 32);
            labelDoseMidLeft.Location = new Point(labelDoseLeft.Right + 3, location.Y);
            labelDoseMidLeft.Image = Resources.Multiwell_dose_progress_dis;
            labelDoseMidLeft.ImageAlign = ContentAlignment.MiddleCenter;
            labelDoseMidLeft.BackColor = Color.Transparent;
            labelDoseMidLeft.TextAlign = ContentAlignment.MiddleCenter;

            this.labelDoseMidRight = new Label();
            labelDoseMidRight.Size = new Size(58, 32);
            labelDoseMidRight.Location = new Point(labelDoseMidLeft.Right + 3, location.Y);
            labelDoseMidRight.Image = Resources.Multiwell_dose_progress_dis;
            labelDoseMidRight.ImageAlign = ContentAlignment.MiddleCenter;
            labelDoseMidRight.BackColor = Color.Transparent;
            labelDoseMidRight.TextAlign = ContentAlignment.MiddleCenter;

            this.labelDoseRight = new Label();
            labelDoseRight.Size = new Size(58, 32);
            labelDoseRight.Location = new Point(labelDoseMidRight.Right + 3, location.Y);
            labelDoseRight.Image = Resources.Multiwell_dose_progress_bullets;
            labelDoseRight.ImageAlign = ContentAlignment.MiddleLeft;
            labelDoseRight.BackColor = Color.Transparent;
            labelDoseRight.TextAlign = ContentAlignment.MiddleCenter;

            this.Controls.Add(labelDoseLeft);
            this.Controls.Add(labelDoseMidLeft);
            this.Controls.Add(labelDoseMidRight);
            this.Controls.Add(labelDoseRight);

            this.SetDilutionSeries(this.initialDilutionSeries ?? this.doseLabels);
        }

        /// <summary>
        /// Like the other boolean setters, it marshals with BeginInvoke, stores the flag and
        /// refreshes every item.
        /// </summary>
        public void SetPlateInserted(bool inserted)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetPhaseState(this.SetPlateInserted), inserted);
                return;
            }

            this.plateInserted = inserted;
            this.UpdateControlItemStates();
        }

        /// <summary>
        /// Without a connected data source, the plate and power items stay disabled.
        /// </summary>
        public void SetDataSourceConnected(bool connected)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetPhaseState(this.SetDataSourceConnected), connected);
                return;
            }

            this.dataSourceConnected = connected;
            this.UpdateControlItemStates();
        }

        /// <summary>
        /// While the plate moves, the plate item stays disabled.
        /// </summary>
        public void SetPlateMoving(bool moving)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetPhaseState(this.SetPlateMoving), moving);
                return;
            }

            this.plateMoving = moving;
            this.UpdateControlItemStates();
        }

        /// <summary>
        /// Also controls whether the LED stimulation item is visible.
        /// </summary>
        public void SetLedStimulatorConnected(bool connected)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetPhaseState(this.SetLedStimulatorConnected), connected);
                return;
            }

            this.ledStimulatorConnected = connected;
            this.UpdateControlItemStates();
        }

        /// <summary>
        /// When disposing, it disposes the child controls held in fields before the base class
        /// cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.pictureBoxAnalyze?.Dispose();
                this.pictureBoxPipet?.Dispose();
                this.pictureBoxReport?.Dispose();
                this.pictureBoxTest?.Dispose();
                this.pictureBoxWarmup?.Dispose();
                this.pictureBoxWait?.Dispose();
                this.pictureBoxPause?.Dispose();
                this.labelCountDownWashIn?.Dispose();
                this.labelCountDownWarmup?.Dispose();
                this.labelCountDownPause?.Dispose();
                this.labelCountDownTest?.Dispose();
                comboBoxExplore?.Dispose();
                labelDoseLeft?.Dispose();
                labelDoseMidLeft?.Dispose();
                labelDoseMidRight?.Dispose();
                labelDoseRight?.Dispose();
                toolTip?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Delegate types for BeginInvoke and Invoke, one per setter signature.
        /// DelegateSetPhaseState serves all the boolean setters.
        /// </summary>
        delegate void DelegateSetPhaseState(bool state);
        delegate void DelegateSetTaskState(enTask task, enTaskState state);
        delegate void DelegateSetTaskStateInclPhase(enTask task, enTaskState state, ExperimentStateHandler.enExperimentPhase phase);
        delegate void DelegateSetDoses(List<string> doses);
        delegate void DelegateSetActiveDose(int doseIndex);
        delegate void DelegateSetCurrentPhaseCountDown(int remainingSeconds);
        delegate void DelegateSetMeaXpressState(PipetCommands.enBranelorProtocolServerConnectionState state);

        /// <summary>
        /// The digital-input flag is set first because the tooltips rebuilt later by
        /// InitProgressBar read it. Stimulate1 is refreshed directly because its third flag depends
        /// on that flag. ContainsKey covers Replayer mode, which has no such item.
        /// </summary>
        public void ApplyExperimentDefinition(ExperimentDefinitionSettings definition, ExperimentSettings experimentSettings)
        {
            this.experimentControlledByDigitalIn = experimentSettings.HasCommonPhaseTiming &&
                                                   experimentSettings.CommonPhaseTiming.TestPhaseTimer ==
                                                   ExperimentSettings.enPhaseTimer.DigitalIn;
            
            bool measurementRunning = runningTasks.Contains(enTask.Experiment);

            bool headstageEnabled = enabledTasks.Contains(enTask.Stimulate) && this.plateInserted && this.headstagePowered;
            bool headstageRunning = runningTasks.Contains(enTask.Stimulate);
            if(controlItems.ContainsKey(enPanelControlItem.Stimulate1))
                controlItems[enPanelControlItem.Stimulate1].SetState(headstageEnabled, headstageRunning, experimentControlledByDigitalIn && measurementRunning);

            // A simple recording skips all further layout, and the show flags keep their previous
            // values.
            if (definition.Experiment == ExperimentDefinitionSettings.enExperiment.SimpleRecording)
            {
                ApplySimpleRecordingDefinition();
                return;
            }

            // With shared timing the flags come straight from it. Otherwise a segment is shown if
            // any per-dose timing has that phase, so a single dose with a pause is enough to show
            // the pause segment.
            if (experimentSettings.HasCommonPhaseTiming)
            {
                this.showPipet = experimentSettings.CommonPhaseTiming.HasPipetPhase;
                this.showWashIn = experimentSettings.CommonPhaseTiming.HasWashInPhase;
                this.showPause = experimentSettings.CommonPhaseTiming.HasPausePhase;
            }
            else
            {
                this.showPipet = experimentSettings.PhaseTimings.Any(x => x.HasPipetPhase);
                this.showWashIn = experimentSettings.PhaseTimings.Any(x => x.HasWashInPhase);
                this.showPause = experimentSettings.PhaseTimings.Any(x => x.HasPausePhase);
            }

            this.showReport = definition.Reporting != ExperimentDefinitionSettings.enReporting.None;

            // The order matters. Stimulation items are placed first, MEA Xpress below them, Go
            // below whichever row comes last, and only then are the bars rebuilt from Go's final
            // position and the new show flags.
            this.PlaceStimulationButtons(definition);

            this.PlaceMeaXpressButton(definition);

            this.PlaceExperimentButton(definition);

            this.PlaceProgressBarAndDosesBar(definition);
        }

        /// <summary>
        /// With robot pipetting in Measurement mode, the dose bar moves to the right of the MEA
        /// Xpress item, 2 pixels lower, and the progress bar sits to the right of Go. Otherwise
        /// both go beside Go, with the dose bar 15 pixels under the progress bar, which is why the
        /// progress bar is built first in that branch.
        /// </summary>
        private void PlaceProgressBarAndDosesBar(ExperimentDefinitionSettings definition)
        {
            if (definition.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot && this.controlMode == enControlMode.Measurement)
            {
                var p = controlItems[enPanelControlItem.MEAXpress].Location;
                p.Y += 2;
                p.X += controlItems[enPanelControlItem.MEAXpress].Width + 20;
                this.InitDosesBar(p);
                p = controlItems[enPanelControlItem.StartMeasurement].Location;
                p.X += controlItems[enPanelControlItem.StartMeasurement].Width + 20;
                p.Y = controlItems[enPanelControlItem.StartMeasurement].Location.Y + (controlItems[enPanelControlItem.StartMeasurement].Height - this.stateButtonSize.Height) / 2;
                this.InitProgressBar(p);
            }
            else
            {
                var p = controlItems[enPanelControlItem.StartMeasurement].Location;
                p.X += controlItems[enPanelControlItem.StartMeasurement].Width + 20;
                p.Y = controlItems[enPanelControlItem.StartMeasurement].Location.Y + (controlItems[enPanelControlItem.StartMeasurement].Height - this.stateButtonSize.Height) / 2;
                this.InitProgressBar(p);
                p = this.pictureBoxReport.Location;
                p.X = this.pictureBoxReport.Location.X;
                p.Y = this.pictureBoxReport.Bottom + 15;
                this.InitDosesBar(p);
            }
        }

        /// <summary>
        /// Go goes below MEA Xpress with robot pipetting in Measurement mode, below Explore when
        /// there is no stimulation or in Replayer mode, and otherwise below the Stimulate1 row,
        /// which Stimulate2 shares.
        /// </summary>
        private void PlaceExperimentButton(ExperimentDefinitionSettings definition)
        {
            if (definition.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot && this.controlMode == enControlMode.Measurement)
            {
                this.PlaceBelow(enPanelControlItem.MEAXpress, enPanelControlItem.StartMeasurement);
            }
            else if(definition.Stimulation == ExperimentDefinitionSettings.enStimulation.None ||
                this.controlMode == enControlMode.Replayer)
            {
                this.PlaceBelow(enPanelControlItem.InsertPlateAndReset, enPanelControlItem.StartMeasurement);
            }
            else
            {
                this.PlaceBelow(enPanelControlItem.Stimulate1, enPanelControlItem.StartMeasurement);
            }
        }

        /// <summary>
        /// The MEA Xpress item is shown only with robot pipetting, placed below Explore or below
        /// the stimulation row.
        /// </summary>
        private void PlaceMeaXpressButton(ExperimentDefinitionSettings definition)
        {
            if(this.controlMode == enControlMode.Replayer)
                return;

            if (definition.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot)
            {
                this.controlItems[enPanelControlItem.MEAXpress].SetVisible(true);
                if (definition.Stimulation == ExperimentDefinitionSettings.enStimulation.None)
                {
                    this.PlaceBelow(enPanelControlItem.InsertPlateAndReset, enPanelControlItem.MEAXpress);
                }
                else
                {
                    this.PlaceBelow(enPanelControlItem.Stimulate1, enPanelControlItem.MEAXpress);
                }
            }
            else
            {
                this.controlItems[enPanelControlItem.MEAXpress].SetVisible(false);
            }
        }

        /// <summary>
        /// With only LED stimulation, Stimulate2 moves to the left edge into Stimulate1's place.
        /// With both, it goes back to the right of Stimulate1. Each refresh still hides Stimulate2
        /// while no LED stimulator is connected.
        /// </summary>
        private void PlaceStimulationButtons(ExperimentDefinitionSettings definition)
        {
            if(this.controlMode == enControlMode.Replayer)
                return;

            switch (definition.Stimulation)
            {
                case ExperimentDefinitionSettings.enStimulation.None:
                    this.controlItems[enPanelControlItem.Stimulate1].SetVisible(false);
                    this.controlItems[enPanelControlItem.Stimulate2].SetVisible(false);
                    break;
                case ExperimentDefinitionSettings.enStimulation.Electrical:
                    this.controlItems[enPanelControlItem.Stimulate1].SetVisible(true);
                    this.controlItems[enPanelControlItem.Stimulate2].SetVisible(false);
                    break;
                case ExperimentDefinitionSettings.enStimulation.LED:
                    this.controlItems[enPanelControlItem.Stimulate1].SetVisible(false);
                    this.controlItems[enPanelControlItem.Stimulate2].SetVisible(true);
                    this.controlItems[enPanelControlItem.Stimulate2].Location =
                        new Point(20, this.controlItems[enPanelControlItem.Stimulate2].Location.Y);
                    break;
                case ExperimentDefinitionSettings.enStimulation.Both:
                    this.controlItems[enPanelControlItem.Stimulate1].SetVisible(true);
                    this.controlItems[enPanelControlItem.Stimulate2].SetVisible(true);
                    this.PlaceRightOf(enPanelControlItem.Stimulate1, enPanelControlItem.Stimulate2);
                    break;
            }
        }

        /// <summary>
        /// Always moves the lower item to x 20, 20 pixels below the upper item's bottom.
        /// </summary>
        private void PlaceBelow(enPanelControlItem above, enPanelControlItem below)
        {
            this.controlItems[below].Location = new Point(
                20, 
                this.controlItems[above].Location.Y + this.controlItems[above].Height + 20);
        }

        /// <summary>
        /// Puts the right item 20 pixels past the left item's right edge, on the same row.
        /// </summary>
        private void PlaceRightOf(enPanelControlItem left, enPanelControlItem right)
        {
            this.controlItems[right].Location = new Point(
                this.controlItems[left].Location.X + this.controlItems[left].Width + 20,
                this.controlItems[left].Location.Y);
        }

        /// <summary>
        /// Hides the stimulation and MEA Xpress items, the dose slots and the progress bar. In
        /// Measurement mode, hiding pictureBoxReport hides the whole nested bar. Go moves below
        /// Explore, and the test countdown is placed to Go's right, centred on it by the measured
        /// height of 00:00:00 in the label's font. Tooltips are cleared so hidden segments show
        /// none.
        /// </summary>
        private void ApplySimpleRecordingDefinition()
        {
            if (this.controlMode != enControlMode.Replayer)
            {
                controlItems[enPanelControlItem.Stimulate2].SetVisible(false);
                controlItems[enPanelControlItem.Stimulate1].SetVisible(false);
                controlItems[enPanelControlItem.MEAXpress].SetVisible(false);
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

            this.labelCountDownPause.Visible = false;
            this.labelCountDownTest.Visible = false;
            this.labelCountDownWarmup.Visible = false;
            this.labelCountDownWashIn.Visible = false;

            this.toolTip.SetToolTip(this.pictureBoxPipet, null);
            this.toolTip.SetToolTip(this.pictureBoxAnalyze, null);
            this.toolTip.SetToolTip(pictureBoxWait, null);
            this.toolTip.SetToolTip(pictureBoxReport, null);
            this.toolTip.SetToolTip(pictureBoxTest, null);

            var loc = controlItems[enPanelControlItem.InsertPlateAndReset].Location;
            loc.Y += this.controlItems[enPanelControlItem.InsertPlateAndReset].Height + 20;
            this.controlItems[enPanelControlItem.StartMeasurement].Location = loc;
            loc.X += this.controlItems[enPanelControlItem.StartMeasurement].Width + 20;
            loc.Y = this.controlItems[enPanelControlItem.StartMeasurement].Location.Y + (this.controlItems[enPanelControlItem.StartMeasurement].Height - this.stateButtonSize.Height) / 2;

            var s = TextRenderer.MeasureText("00:00:00", labelCountDownTest.Font);
            var crosshairOffset = new Point(loc.X, this.controlItems[enPanelControlItem.StartMeasurement].Location.Y + this.controlItems[enPanelControlItem.StartMeasurement].Height / 2 - s.Height / 2);
            this.labelCountDownTest.Location = crosshairOffset;
        }

        /// <summary>
        /// Sets showWarmup, which reaches the bar's widths only when InitProgressBar runs again, as
        /// ApplyExperimentDefinition does for any definition other than SimpleRecording. Of the
        /// three items stacked at the top, the Simulator keeps only the plate item and
        /// MultiwellSysavik only the incubator plate item; other sources keep all three.
        /// </summary>
        public void ApplyHeadstageType(DataSourceSettings.enDataSource dataSource, bool automaticHeadstageBoot)
        {
            this.showWarmup = automaticHeadstageBoot;
            if (this.controlMode == enControlMode.Measurement)
            {
                switch (dataSource)
                {
                    case DataSourceSettings.enDataSource.Simulator:
                        base.Controls.Remove(this.controlItems[enPanelControlItem.PowerUpDown].Control);
                        base.Controls.Remove(this.controlItems[enPanelControlItem.PlateLocationAutomatic].Control);
                        break;
                    case DataSourceSettings.enDataSource.MultiwellSysavik:
                        base.Controls.Remove(this.controlItems[enPanelControlItem.PowerUpDown].Control);
                        base.Controls.Remove(this.controlItems[enPanelControlItem.EjectPlate].Control);
                        break;
                }
            }
        }

        /// <summary>
        /// Also gates the Stimulate1 item and the power item's second flag.
        /// </summary>
        public void SetHeadstagePowered(bool powered)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetPhaseState(this.SetHeadstagePowered), powered);
                return;
            }
            this.headstagePowered = powered;
            this.UpdateControlItemStates();
        }

        /// <summary>
        /// Feeds incubatorPlateInserted, which both the incubator plate item and the pause and
        /// wash-in skip clicks check.
        /// </summary>
        public void SetSysavikPlateInserted(bool inserted)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetPhaseState(this.SetSysavikPlateInserted), inserted);
                return;
            }
            this.incubatorPlateInserted = inserted;
            this.UpdateControlItemStates();
        }

        /// <summary>
        /// While connecting, the item's disabled look reads Connecting... with the connect image.
        /// UpdateControlItemStates keeps the item disabled until the state is Connected, so that
        /// look is what shows. Any other state restores the normal disabled text and image.
        /// </summary>
        public void SetMeaXpressConnected(PipetCommands.enBranelorProtocolServerConnectionState connected)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetMeaXpressState(this.SetMeaXpressConnected), connected);
                return;
            }
            this.meaXpressConnected = connected;
            if (this.meaXpressConnected == PipetCommands.enBranelorProtocolServerConnectionState.Connecting)
            {
                this.controlItems[enPanelControlItem.MEAXpress].CustomizeItemStateText(
                    PanelControlItem.enGUIItemState.Disabled,
                    "Connecting...", Color.Black);
                this.controlItems[enPanelControlItem.MEAXpress].CustomizeItemStateImage(
                    PanelControlItem.enGUIItemState.Disabled,
                    Resources.MEA_Xpress_connect_48);
            }
            else
            {
                this.controlItems[enPanelControlItem.MEAXpress].CustomizeItemStateText(
                    PanelControlItem.enGUIItemState.Disabled,
                    "MEA Xpress", Color.Black);
                this.controlItems[enPanelControlItem.MEAXpress].CustomizeItemStateImage(
                    PanelControlItem.enGUIItemState.Disabled,
                    Resources.MW_MEA_Xpress_en_48);
            }
            this.UpdateControlItemStates();
        }

        /// <summary>
        /// Applies a series that arrived before the handle existed. The base call runs first, so
        /// SetDilutionSeries takes its normal path. Clearing afterwards makes later InitDosesBar
        /// calls refill from doseLabels instead of an old parked series.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (this.initialDilutionSeries != null)
            {
                this.SetDilutionSeries(initialDilutionSeries);
                this.initialDilutionSeries = null;
            }
        }
    }
}
