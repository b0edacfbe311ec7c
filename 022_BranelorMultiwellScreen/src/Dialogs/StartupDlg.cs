/*
 * Lets the user choose a task at startup and reports it through Task. Each task button is made by
 * CreateTaskButton, which stores its enTask in Tag. A click copies that Tag into Task and closes
 * the dialog. Initialize connects a DeviceControl, enables buttons from its current state and then
 * from its state events, which are marshaled onto the UI thread. On close the handler is detached,
 * and Task still at Default becomes Quit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.ScreenControls;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// Start dialog, shown when no stored experiment or no headstage lets the program start
    /// directly: the user picks what to do. A task that needs a device kind is offered only while
    /// such a device is available; closing the dialog quits.
    /// </summary>
    public class StartupDlg : Form
    {
        public enum enTask
        {
            /// <summary>
            /// Means no button was clicked, and OnFormClosed turns it into Quit.
            /// </summary>
            Default,
            Quit,
            MultiwellExperiment,
            MeaXpressExperiment,
            StandaloneLed,
            StandalonePipet,
            Files
        }

        /// <summary>
        /// Null until Initialize is called, so before that every task button stays enabled.
        /// </summary>
        private DeviceControl deviceControl;

        private Label labelTitle;
        private Button buttonMultiwellExperiment;
        private Button buttonMeaXpressExperiment;
        private Button buttonStandaloneLed;
        private Button buttonStandalonePipet;
        private Button buttonFiles;
        private Button buttonQuit;

        public enTask Task { get; private set; } = enTask.Default;

        public StartupDlg()
        {
            InitializeComponent();
        }

        public void Initialize(DeviceControl control)
        {
            deviceControl = control;
            deviceControl.EvtDeviceControlState += OnDeviceControlState;
            // Applies the current state at once, so the buttons are right before any state event
            // arrives.
            UpdateForStates(deviceControl.GetState());
        }

        private void OnDeviceControlState(object sender, DeviceControl.DeviceControlStateEventArgs e)
        {
            // Device events come from other threads.
            if (IsHandleCreated && !IsDisposed)
            {
                // BeginInvoke needs a window handle, hence the check above; events before the
                // handle exists or after disposal are dropped.
                BeginInvoke(new Action(() => UpdateForStates(e.States)));
            }
        }

        private void UpdateForStates(DeviceControl.DeviceStates states)
        {
            // Only these three buttons depend on devices; MEA Xpress and pipetting both need a
            // liquid handler, while Multiwell, Files and Quit are never disabled here.
            buttonMeaXpressExperiment.Enabled = states.LiquidHandlers.IsAvailable;
            buttonStandaloneLed.Enabled = states.LedStimulators.IsAvailable;
            buttonStandalonePipet.Enabled = states.LiquidHandlers.IsAvailable;
        }

        private void OnTaskButtonClick(object sender, EventArgs e)
        {
            // The cast relies on the Tag that CreateTaskButton set.
            Task = (enTask)((Button)sender).Tag;
            Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (deviceControl != null)
            {
                deviceControl.EvtDeviceControlState -= OnDeviceControlState;
            }
            // Closing by the title bar leaves Default, so the caller sees Quit; Escape clicks
            // buttonQuit as the CancelButton.
            if (Task == enTask.Default)
            {
                Task = enTask.Quit;
            }
            base.OnFormClosed(e);
        }

        private Button CreateTaskButton(string text, enTask task, int top)
        {
            Button button = new Button
            {
                Location = new Point(20, top),
                Name = "button" + task,
                Size = new Size(300, 36),
                Tag = task,
                Text = text,
                UseVisualStyleBackColor = true
            };
            button.Click += OnTaskButtonClick;
            // Each button adds itself to Controls here, so InitializeComponent only keeps the
            // references.
            Controls.Add(button);
            return button;
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            labelTitle = new Label
            {
                Font = new Font("Microsoft Sans Serif", 12F),
                Location = new Point(20, 15),
                Name = "labelTitle",
                Size = new Size(300, 25),
                Text = "What would you like to do?"
            };
            Controls.Add(labelTitle);
            buttonMultiwellExperiment = CreateTaskButton("Start a Multiwell Experiment", enTask.MultiwellExperiment, 50);
            buttonMeaXpressExperiment = CreateTaskButton("Start an MEA Xpress Experiment", enTask.MeaXpressExperiment, 92);
            buttonStandaloneLed = CreateTaskButton("LED Stimulation only", enTask.StandaloneLed, 134);
            buttonStandalonePipet = CreateTaskButton("Pipetting only", enTask.StandalonePipet, 176);
            buttonFiles = CreateTaskButton("Open Recordings", enTask.Files, 218);
            buttonQuit = CreateTaskButton("Quit", enTask.Quit, 270);
            // 
            // StartupDlg
            // 
            CancelButton = buttonQuit;
            ClientSize = new Size(340, 322);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "StartupDlg";
            Text = Application.ProductName;
            ResumeLayout(false);
        }
    }
}
