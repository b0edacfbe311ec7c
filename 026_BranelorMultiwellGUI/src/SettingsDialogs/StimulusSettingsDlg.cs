using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.Multiwell.GUI.Utils;
using System;
using System.Drawing;

using Branelor.Multiwell.GUI.Properties;
using System.Drawing.Drawing2D;
using Steema.TeeChart.Styles;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class StimulusSettingsDlg : UserControl
    {
        // The settings that are shown in this dialog. This will be either the
        // stimulator settings of the measurement settings. The settings will be
        // updated whenever one of the controls on the dialog change sits value.
        private StimulatorSettings settings;

        // Information about the installed stimulator hardware
        private StimulatorHardwareInfo stimulatorInfo;

        // Remember the amplitude and duration for symmetric pulses
        private long lastPhase2Amplitude;
        private long lastPhase2Duration;

        // Flag used to control event handling when loading/saving stimulus pattern.
        private bool initInProgress;

        /// <summary>
        /// In the same unit as the stimulator tick, which the duration controls step by.
        /// </summary>
        private decimal minPhaseDuration;
        private decimal maxPhaseDuration;

        private StimulusDefinition stimulusPattern = new StimulusDefinition();
        private readonly StimulusDefinition defaultPatternVoltage = new StimulusDefinition();
        private readonly StimulusDefinition defaultPatternCurrent = new StimulusDefinition();

        private bool needsControlsDisableAfterLoad; // Flag if DisableControls was called before load. Will be called in OnLoad.
        
        // public events and methods
        public event EventHandler<EventArgs> EvtValueChanged;
        public event EventHandler EvtImportAscii;
        public Color StimulusColor { get; set; }
        public Color SyncColor { get; set; }
        public Color TimingColor { get; set; }

        // --------------------------------------------------------
        /// <summary>
        ///   Constructor.
        /// </summary>
        /// -------------------------------------------------------
        public StimulusSettingsDlg()
        {
            InitializeComponent();
            StimulusColor = Color.Red;
            SyncColor = Utils.Colors.ControlIconBlue;
            TimingColor = Color.Black;

            // Needs the charts created by InitializeComponent.
            InitializeTChart();
            
        }

        /// <summary>
        /// Dialog initialization.
        /// </summary>
        /// <param name="application">The currently running application</param>
        /// <param name="set">The stimulator settings that this dialog will show.</param>
        /// <param name="info">Information about the installed stimulator hardware.</param>
        public void Initialize(MultiwellSettings.enApplication application, StimulatorSettings set, StimulatorHardwareInfo info)
        {
            // The minimum pulse duration must be a whole number of ticks
            switch (info.StimulatorSettings.Tick)
            {
                // Each minimum is a whole number of ticks: 100 is 5 ticks of 20 and 120 is 3 ticks
                // of 40. For any other tick minPhaseDuration keeps its previous value.
                case 20:
                    minPhaseDuration = 100;
                    break;
                case 40:
                    minPhaseDuration = 120;
                    break;
            }
            maxPhaseDuration = 5000;

            // Both defaults are prepared once and loaded when the user switches modes.
            defaultPatternVoltage.Initialize(application,
                StimulatorSettings.enStimulationMode.Voltage, info.StimulatorSettings.Tick, 
                info.StimulatorSettings.VoltageRange, info.StimulatorSettings.CurrentRange);
            defaultPatternCurrent.Initialize(application,
                StimulatorSettings.enStimulationMode.Current, info.StimulatorSettings.Tick,
                info.StimulatorSettings.VoltageRange, info.StimulatorSettings.CurrentRange);

            this.settings = set;
            this.stimulatorInfo = info;
            // From here on, edits go into the pattern taken from settings.
            this.stimulusPattern = settings.StimulusPattern;

            // Initialize NUD stuff
            nudUnitPhase1Duration.Increment = info.StimulatorSettings.Tick;
            nudUnitPhase2Duration.Increment = info.StimulatorSettings.Tick;
            // Limits are opened to the full decimal range so the control never clamps a typed
            // value silently. The value changed handlers clamp it to
            // minPhaseDuration..maxPhaseDuration and a whole number of ticks, and mark it yellow.
            nudUnitPhase1Duration.Minimum = decimal.MinValue; // the range is checked in the value changed handlers
            nudUnitPhase1Duration.Maximum = decimal.MaxValue;
            nudUnitPhase2Duration.Minimum = decimal.MinValue;
            nudUnitPhase2Duration.Maximum = decimal.MaxValue;

            // Initialize the controls
            initInProgress = true;
            // Only the mode radio handler checks initInProgress. The other value handlers still
            // run while populating, write the values back into stimulusPattern and raise
            // EvtValueChanged.
            Populate();
            initInProgress = false;

            UpdateStimulusDisplay();
        }


        /// <summary>
        ///   Initializes GUI-controls based on the given stimulator settings.
        /// </summary>
        private void Populate()
        {
            this.groupBoxStimulus.Text = "Stimulus Pattern";

            // If only one mode is supported, select it and disable both radio buttons
            groupBoxStimulationMode.Visible = (stimulatorInfo.StimulatorSettings.HasVoltageMode && stimulatorInfo.StimulatorSettings.HasCurrentMode);
            // The mode switch sets the amplitude Minimum/Maximum, so it must run before the
            // amplitude values are assigned below. NumericUpDown throws when Value is outside its
            // range.
            if (stimulatorInfo.StimulatorSettings.HasVoltageMode && !stimulatorInfo.StimulatorSettings.HasCurrentMode)
            {
                // Only voltage mode available
                settings.StimulationMode = StimulatorSettings.enStimulationMode.Voltage;
                SwitchToVoltageMode(false);
            }
            else if (!stimulatorInfo.StimulatorSettings.HasVoltageMode && stimulatorInfo.StimulatorSettings.HasCurrentMode)
            {
                // Only current mode available
                settings.StimulationMode = StimulatorSettings.enStimulationMode.Current;
                SwitchToCurrentMode(false);
            }
            else if (stimulatorInfo.StimulatorSettings.StimulationMode == GalmeNex.StimulatorSettings.enStimulationMode.Voltage)
            {
                SwitchToVoltageMode(false);
            }
            else if (stimulatorInfo.StimulatorSettings.StimulationMode == GalmeNex.StimulatorSettings.enStimulationMode.Current)
            {
                SwitchToCurrentMode(false);
            }

            // Checking the box fires the symmetric handler, which copies phase 1 into phase 2. The
            // phase 2 duration is then set explicitly from the pattern.
            checkBoxSymmetric.Checked = stimulusPattern.StimulusSymmetric;
            nudUnitPhase1Duration.Value = stimulusPattern.StimulusPhase1Duration;
            nudUnitPhase2Duration.Value = stimulusPattern.StimulusPhase2Duration;

            // Set stimulation mode
            radioButtonVoltage.Checked = (settings.StimulationMode == StimulatorSettings.enStimulationMode.Voltage);
            radioButtonCurrent.Checked = (settings.StimulationMode != StimulatorSettings.enStimulationMode.Voltage);

            // The int cast drops fractions, so only whole mV or µA reach the control. An internal
            // 2500 becomes 2.
            nudUnitPhase1Amplitude.Value = (int) ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase1Amplitude);
            nudUnitPhase2Amplitude.Value = (int)ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase2Amplitude);

            // The interval is stored in µs and shown in ms. Integer division truncates, so 10500
            // shows as 10.
            nudUnitIPI.Value = stimulusPattern.InterPulseIntervalDuration / 1000;

            // Burst stimulation
            if (stimulatorInfo.StimulatorIsPresent)
            {
                nudPulseCount.Maximum = Math.Max(nudPulseCount.Maximum, stimulatorInfo.MaxNumberOfPulses);
            }
            nudPulseCount.Value = stimulusPattern.BurstPulseCount;
            if (stimulatorInfo.StimulatorIsPresent)
            {
                // Applied only with hardware present, otherwise the designer maximum stays. The
                // control pulls a larger current value down to the new maximum.
                nudPulseCount.Maximum = stimulatorInfo.MaxNumberOfPulses;
            }
            nudIBI.Value = stimulusPattern.InterBurstIntervalDuration / 1000;

            checkBoxBurstOn.Checked = stimulusPattern.BurstStimulationOn;
            nudPulseCount.Enabled = stimulusPattern.BurstStimulationOn;
            nudIBI.Enabled = stimulusPattern.BurstStimulationOn;

            // initInProgress is true here only when called from Initialize. This reapplies the
            // hardware-derived limits used by SwitchToCurrentMode.
            if (initInProgress && settings.StimulationMode == StimulatorSettings.enStimulationMode.Current)
            {
                labelPhase1Amplitude.Text = "µA";
                labelPhase2Amplitude.Text = "µA";

                decimal maxCurrent = (decimal)stimulatorInfo.StimulatorSettings.CurrentRange / 1000 / 2;
                nudUnitPhase1Amplitude.Maximum = maxCurrent;
                nudUnitPhase1Amplitude.Minimum = -maxCurrent;
                nudUnitPhase2Amplitude.Maximum = maxCurrent;
                nudUnitPhase2Amplitude.Minimum = -maxCurrent;
                
                tChart.Axes.Left.Title.Text = "Current [µA]";
                tChartTiming.Axes.Left.Title.Text = "Current [µA]";

                UpdateStimulusDisplay();
            }    
        }

        // --------------------------------------------------------
        /// <summary>
        ///   Enables/ disables controls.
        /// </summary>
        /// <param name="enable">Flag indicating wether controls should be enabled or not.</param>
        /// -------------------------------------------------------
        public void EnableControls(bool enable)
        {
            // Only disabling is deferred. OnLoad replays it once the handle exists.
            needsControlsDisableAfterLoad = false;
            if (!enable && !IsHandleCreated)
            {
                // This method was called before the dialog has been shown. We need to remember
                // that we need to disable the controls when the dialog is shown.
                needsControlsDisableAfterLoad = true;
                return;
            }
            buttonImportAscii.BackgroundImage = enable ? Resources.Multiwell_open_file_en : Resources.Multiwell_open_file_dis;
            buttonImportAscii.Enabled = enable;
            radioButtonCurrent.Enabled = enable;
            radioButtonVoltage.Enabled = enable;
            checkBoxBurstOn.Enabled = enable;
            checkBoxSymmetric.Enabled = enable;
            // Numeric fields become read-only rather than disabled. Enabled is left to the
            // symmetric and burst handlers, which toggle it.
            nudIBI.SetReadOnly(!enable);
            nudPulseCount.SetReadOnly(!enable);
            nudUnitIPI.SetReadOnly(!enable);
            nudUnitPhase1Amplitude.SetReadOnly(!enable);
            nudUnitPhase2Amplitude.SetReadOnly(!enable);
            nudUnitPhase1Duration.SetReadOnly(!enable);
            nudUnitPhase2Duration.SetReadOnly(!enable);
        }

        // --------------------------------------------------------
        /// <summary>
        ///   Called when the symmetric checkbox has been checked/unchecked. Updates pulse shape,
        ///   labels and edit field such that the pulse shape is according to the checkbox setting.
        /// </summary>
        /// -------------------------------------------------------
        private void OnCheckBoxSymmetricCheckedChanged(object sender, EventArgs e)
        {
            bool isSymmetric = checkBoxSymmetric.Checked;
            stimulusPattern.StimulusSymmetric = isSymmetric;

            nudUnitPhase2Amplitude.Enabled = !isSymmetric;
            nudUnitPhase2Duration.Enabled = !isSymmetric;
            if (isSymmetric)
            {
                // Keep phase 2 before it is overwritten, so unchecking restores the asymmetric
                // shape.
                lastPhase2Amplitude = stimulusPattern.StimulusPhase2Amplitude;
                lastPhase2Duration = stimulusPattern.StimulusPhase2Duration;
                // A symmetric pulse uses phase 1 mirrored: the same duration and the negated
                // amplitude.
                nudUnitPhase2Amplitude.Value = (int)ConvertFromInternalAmplitude(-stimulusPattern.StimulusPhase1Amplitude);
                nudUnitPhase2Duration.Value = stimulusPattern.StimulusPhase1Duration;
                nudUnitPhase2Duration.BackColor = Color.White;
            }
            else
            {
                int newAmplitude = (int) ConvertFromInternalAmplitude(lastPhase2Amplitude);
                // Clamps to the current limits, because the mode or range may have changed while
                // the pulse was symmetric. Assigning an out-of-range Value would throw.
                newAmplitude = (int) Math.Min(nudUnitPhase2Amplitude.Maximum, Math.Max(nudUnitPhase2Amplitude.Minimum, newAmplitude));
                nudUnitPhase2Amplitude.Value = newAmplitude;
                nudUnitPhase2Duration.Value = lastPhase2Duration;
                nudUnitPhase2Duration.BackColor = (nudUnitPhase2Duration.Value == nudUnitPhase1Duration.Value ? nudUnitPhase1Duration.BackColor : Color.White);
            }
            UpdateStimulusDisplay();
        }

        /// <summary>
        ///   Event handler for  <see cref="nudUnitPhase1Duration"/>. Sets the 1st pulse phase to the selected value.
        /// </summary>
        /// <param name="sender">the NumericUpDown control that is sender of the event.</param>
        /// <param name="e">Event params.</param>
        private void NudUnitPhase1DurationValueChanged(object sender, EventArgs e)
        {
            if (nudUnitPhase1Duration.Value < minPhaseDuration)
            {
                // Assigning Value raises ValueChanged again, so the nested call stores the
                // corrected value and sets White. The Yellow set after it returns therefore stays
                // and marks the field as corrected.
                nudUnitPhase1Duration.Value = minPhaseDuration;
                nudUnitPhase1Duration.BackColor = Color.Yellow;
                return;
            }
            if (nudUnitPhase1Duration.Value > maxPhaseDuration)
            {
                nudUnitPhase1Duration.Value = maxPhaseDuration;
                nudUnitPhase1Duration.BackColor = Color.Yellow;
                return;
            }
            // Rounds down to a whole tick. With a tick of 20, 130 becomes 130 - 10 = 120. The
            // assignment re-enters this handler as above.
            if (((int)nudUnitPhase1Duration.Value % stimulusPattern.StimulatorTick) != 0)
            {
                nudUnitPhase1Duration.Value = nudUnitPhase1Duration.Value - ((int)nudUnitPhase1Duration.Value % stimulusPattern.StimulatorTick);
                nudUnitPhase1Duration.BackColor = Color.Yellow;
                return;
            }
            nudUnitPhase1Duration.BackColor = Color.White;
            stimulusPattern.StimulusPhase1Duration = (long)nudUnitPhase1Duration.Value;

            // Check whether phase 2 is symmetric
            if (stimulusPattern.StimulusSymmetric)
            {
                // Setting phase 2 re-enters its handler, which stores the duration and raises
                // EvtValueChanged a second time.
                nudUnitPhase2Duration.Value = (decimal)stimulusPattern.StimulusPhase1Duration;
            }

            UpdateStimulusDisplay();
            EvtValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        ///   Event handler for  <see cref="nudUnitPhase1Amplitude"/>. Sets the 1st pulse phase to the selected value.
        /// </summary>
        /// <param name="sender">the NumericUpDown control that is sender of the event.</param>
        /// <param name="e">Event params.</param>
        private void NudUnitPhase1AmplitudeValueChanged(object sender, EventArgs e)
        {
            stimulusPattern.StimulusPhase1Amplitude = ConvertToInternalAmplitude(nudUnitPhase1Amplitude.Value);

            // Check whether phase 2 is symmetric
            if (stimulusPattern.StimulusSymmetric)
            {
                // Negated so phase 2 mirrors phase 1. The limits are symmetric around zero, so the
                // negated value stays in range.
                nudUnitPhase2Amplitude.Value = -nudUnitPhase1Amplitude.Value;
            }
            UpdateStimulusDisplay();
            EvtValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        ///   Event handler for  <see cref="nudUnitPhase2Duration"/>. Sets the 2nd pulse phase to the selected value.
        /// </summary>
        /// <param name="sender">the NumericUpDown control that is sender of the event.</param>
        /// <param name="e">Event params.</param>
        private void NudUnitPhase2DurationValueChanged(object sender, EventArgs e)
        {
            if (nudUnitPhase2Duration.Value < minPhaseDuration)
            {
                nudUnitPhase2Duration.Value = minPhaseDuration;
                // In symmetric mode phase 2 is disabled and follows phase 1, so only phase 1 is
                // flagged yellow.
                if (!stimulusPattern.StimulusSymmetric)
                {
                    nudUnitPhase2Duration.BackColor = Color.Yellow;
                }
                return;
            }
            if (nudUnitPhase2Duration.Value > maxPhaseDuration)
            {
                nudUnitPhase2Duration.Value = maxPhaseDuration;
                if (!stimulusPattern.StimulusSymmetric)
                {
                    nudUnitPhase2Duration.BackColor = Color.Yellow;
                }
                return;
            }
            if (((int)nudUnitPhase2Duration.Value % stimulusPattern.StimulatorTick) != 0)
            {
                nudUnitPhase2Duration.Value = nudUnitPhase2Duration.Value - ((int)nudUnitPhase2Duration.Value % stimulusPattern.StimulatorTick);
                if (!stimulusPattern.StimulusSymmetric)
                {
                    nudUnitPhase2Duration.BackColor = Color.Yellow;
                }
                return;
            }

            if (!stimulusPattern.StimulusSymmetric)
            {
                nudUnitPhase2Duration.BackColor = Color.White;
            }
            
            stimulusPattern.StimulusPhase2Duration = (long)nudUnitPhase2Duration.Value;
            UpdateStimulusDisplay();
            EvtValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        ///   Event handler for  <see cref="nudUnitPhase2Amplitude"/>. Sets the 2nd pulse phase to the selected value.
        /// </summary>
        /// <param name="sender">the NumericUpDown control that is sender of the event.</param>
        /// <param name="e">Event params.</param>
        private void NudUnitPhase2AmplitudeValueChanged(object sender, EventArgs e)
        {
            stimulusPattern.StimulusPhase2Amplitude = ConvertToInternalAmplitude(nudUnitPhase2Amplitude.Value);
            UpdateStimulusDisplay();
            EvtValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        ///   Event handler for  <see cref="nudUnitIPI"/>. Sets the pause time between two
        ///   stimulation pulses to the selected value.
        /// </summary>
        /// <param name="sender">the NumericUpDown control that is sender of the event.</param>
        /// <param name="e">Event params.</param>
        private void NudUnitIPIValueChanged(object sender, EventArgs e)
        {
            // ms to µs: 10 ms becomes 10000.
            stimulusPattern.InterPulseIntervalDuration = (long)nudUnitIPI.Value * 1000;
            UpdateStimulusDisplay();
            EvtValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        ///   Event handler for the sync out check box.
        /// </summary>
        /// <param name="sender">the CheckBox control that is sender of the event.</param>
        /// <param name="e">Event params.</param>
        private void CheckBoxSyncOnCheckedChanged(object sender, EventArgs e)
        {
            UpdateStimulusDisplay();
            EvtValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        ///   Event handler for the sync out extension.
        /// </summary>
        /// <param name="sender">the NumericUpDown control that is sender of the event.</param>
        /// <param name="e">Event params.</param>
        private void NudUnitExtensionValueChanged(object sender, EventArgs e)
        {
            UpdateStimulusDisplay();
            EvtValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Event handler for <see cref="radioButtonVoltage"/> and <see cref="radioButtonCurrent"/>.
        /// Called when mode (voltage or current) is changed.
        /// </summary>
        /// <param name="sender">the RadioButton control that is sender of the event.</param>
        /// <param name="e">Event params.</param>
        private void OnRadioButtonVoltageCheckedChanged(object sender, EventArgs e)
        {
            // Only radioButtonVoltage is wired to this handler. Radio buttons in one group box
            // uncheck each other, so selecting Current also changes Voltage and lands here. While
            // initInProgress is set, returning early keeps SwitchTo*Mode from loading a default
            // pattern over the values being populated.
            if (initInProgress)
            {
                return;
            }

            if (radioButtonVoltage.Checked)
            {
                SwitchToVoltageMode();
                settings.StimulationMode = StimulatorSettings.enStimulationMode.Voltage;
            }
            else
            {
                SwitchToCurrentMode();
                settings.StimulationMode = StimulatorSettings.enStimulationMode.Current;
            }
             EvtValueChanged?.Invoke(this, new EventArgs());
        }

        // --------------------------------------------------------
        /// <summary>
        ///   Changes unit and limits of the pulse phase amplitudes to voltage mode.
        /// </summary>
        /// -------------------------------------------------------
        private void SwitchToVoltageMode(bool applyDefaultPattern = true)
        {
            labelPhase1Amplitude.Text = "mV";
            labelPhase2Amplitude.Text = "mV";

            // VoltageRange is scaled by 1000 like ConvertFromInternalAmplitude, so 10000 gives ±10
            // mV.
            nudUnitPhase1Amplitude.Maximum = (decimal)stimulatorInfo.StimulatorSettings.VoltageRange / 1000;
            nudUnitPhase1Amplitude.Minimum = (decimal)-stimulatorInfo.StimulatorSettings.VoltageRange / 1000;
            nudUnitPhase2Amplitude.Maximum = (decimal)stimulatorInfo.StimulatorSettings.VoltageRange / 1000;
            nudUnitPhase2Amplitude.Minimum = (decimal)-stimulatorInfo.StimulatorSettings.VoltageRange / 1000;

            // false restores loaded settings as they are. true is used on a user mode switch,
            // where values from the other unit would not fit. Limits are set first so the defaults
            // are accepted.
            if (applyDefaultPattern)
            {
                nudUnitPhase1Amplitude.Value = (decimal)ConvertFromInternalAmplitude(defaultPatternVoltage.StimulusPhase1Amplitude);
                nudUnitPhase2Amplitude.Value = (decimal)ConvertFromInternalAmplitude(defaultPatternVoltage.StimulusPhase2Amplitude);

                nudUnitPhase1Duration.Value = defaultPatternVoltage.StimulusPhase1Duration;
                // With Symmetric checked, phase 2 follows phase 1 through the phase 1 duration
                // handler.
                if (!checkBoxSymmetric.Checked)
                {
                    nudUnitPhase2Duration.Value = defaultPatternVoltage.StimulusPhase2Duration;
                }
            }

            tChart.Axes.Left.Title.Text = "Voltage [mV]";
            tChartTiming.Axes.Left.Title.Text = "Voltage [mV]";

            UpdateStimulusDisplay();
        }

        /// <summary>
        ///   Changes unit and limits of the pulse phase amplitudes to current mode.
        /// </summary>
        private void SwitchToCurrentMode(bool applyDefaultPattern = true)
        {
            labelPhase1Amplitude.Text = "µA";
            labelPhase2Amplitude.Text = "µA";

            // Halved after the /1000 scaling: a CurrentRange of 1000000 gives ±500 µA.
            decimal maxCurrent = (decimal)stimulatorInfo.StimulatorSettings.CurrentRange / 1000 / 2;
            nudUnitPhase1Amplitude.Maximum = maxCurrent;
            nudUnitPhase1Amplitude.Minimum = -maxCurrent;
            nudUnitPhase2Amplitude.Maximum = maxCurrent;
            nudUnitPhase2Amplitude.Minimum = -maxCurrent;

            if (applyDefaultPattern)
            {
                nudUnitPhase1Amplitude.Value = (decimal)ConvertFromInternalAmplitude(defaultPatternCurrent.StimulusPhase1Amplitude);
                nudUnitPhase2Amplitude.Value = (decimal)ConvertFromInternalAmplitude(defaultPatternCurrent.StimulusPhase2Amplitude);

                nudUnitPhase1Duration.Value = defaultPatternCurrent.StimulusPhase1Duration;
                if (!checkBoxSymmetric.Checked)
                {
                    nudUnitPhase2Duration.Value = defaultPatternCurrent.StimulusPhase2Duration;
                }
            }

            tChart.Axes.Left.Title.Text = "Current [µA]";
            tChartTiming.Axes.Left.Title.Text = "Current [µA]";

            UpdateStimulusDisplay();
        }

        /// <summary>
        ///    Event handler for <see cref="checkBoxBurstOn"/>.
        /// </summary>
        /// <param name="sender">the NumericUpDown control that is sender of the event.</param>
        /// <param name="e">Event params.</param>
        private void OnCheckBoxBurstOnCheckedChanged(object sender, EventArgs e)
        {
            bool burstOn = checkBoxBurstOn.Checked;
            nudPulseCount.Enabled = burstOn;
            nudIBI.Enabled = burstOn;
            stimulusPattern.BurstStimulationOn = burstOn;
            UpdateStimulusDisplay();
            EvtValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        ///    Event handler for <see cref="nudPulseCount"/>.
        /// </summary>
        /// <param name="sender">the NumericUpDown control that is sender of the event.</param>
        /// <param name="e">Event params.</param>
        private void OnNudPulseCountValueChanged(object sender, EventArgs e)
        {
            stimulusPattern.BurstPulseCount = (int)nudPulseCount.Value;
            UpdateStimulusDisplay();
            EvtValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        ///    Event handler for <see cref="nudIBI"/>.
        /// </summary>
        /// <param name="sender">the NumericUpDown control that is sender of the event.</param>
        /// <param name="e">Event params.</param>
        private void OnNudIbiValueChanged(object sender, EventArgs e)
        {
            // ms to µs in long arithmetic. The designer maximum of 600000 ms becomes 600000000.
            stimulusPattern.InterBurstIntervalDuration = (int)nudIBI.Value * 1000L;
            UpdateStimulusDisplay();
            EvtValueChanged?.Invoke(this, new EventArgs());
        }

        private void OnButtonImportAsciiClick(object sender, EventArgs e)
        {
            EvtImportAscii?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        ///   Sets the properties of the TeeChart objects
        /// </summary>
        private void InitializeTChart()
        {
            TeeChartStyler.ConvertToClassicStyle(tChart);     
            tChart.Axes.Bottom.Automatic = true;
            tChart.Axes.Left.Automatic = false;
            tChart.Axes.Right.Automatic = false;
            tChart.Axes.Right.FixedLabelSize = false;
            tChart.Legend.Visible = false;
            tChart.Panel.Color = Color.White;
            tChart.Graphics3D.SmoothingMode = SmoothingMode.AntiAlias;
            TeeChartStyler.ConvertToClassicStyle(tChart, tChart.Axes.Right);

            TeeChartStyler.ConvertToClassicStyle(tChartTiming);     
            tChartTiming.Axes.Bottom.Automatic = true;
            tChartTiming.Axes.Left.Automatic = false;
            tChartTiming.Axes.Right.Automatic = false;
            tChartTiming.Axes.Right.FixedLabelSize = false;
            tChartTiming.Legend.Visible = false;
            tChartTiming.Panel.Color = Color.White;
            tChartTiming.Graphics3D.SmoothingMode = SmoothingMode.AntiAlias;
        }

        private void UpdateStimulusDisplay()
        {
            // Series are rebuilt from scratch on every change, so the old ones are removed first.
            tChart.Series.Clear();
            tChartTiming.Series.Clear();
            DrawStimulus();
            DrawTiming();

            tChart.Invalidate();
            tChartTiming.Invalidate();
        }

        private void DrawStimulus()
        {
            FastLine pulse = new FastLine
            {
                Color = StimulusColor,
                LinePen = { Width = 2 } 
            };

            double pulseDuration = stimulusPattern.StimulusPhase1Duration + stimulusPattern.StimulusPhase2Duration;

            // Extend X-Axis.
            if (stimulusPattern.SyncOutOn)
            {
                pulseDuration += stimulusPattern.SyncOutExtension;
            }

            // Phase 1 starts at -Phase1Duration, so the phase boundary sits at x = 0. A 20 %
            // baseline is added on each side. For example, 100 + 100 µs without sync gives
            // pulseDuration 200 and a line from -140 to 140.
            pulse.Add(-stimulusPattern.StimulusPhase1Duration - 0.2 * pulseDuration, 0);

            DrawStimulusPulse(pulse, -stimulusPattern.StimulusPhase1Duration, 1);

            if (stimulusPattern.SyncOutOn)
            {
                // With sync out on, the trailing baseline is extended by SyncOutExtension.
                pulse.Add(stimulusPattern.StimulusPhase2Duration + stimulusPattern.SyncOutExtension + 0.2 *  pulseDuration, 0);
                tChart.Axes.Right.Visible = false;
            }
            else
            {
                pulse.Add(stimulusPattern.StimulusPhase2Duration + 0.2 *  pulseDuration, 0);
                tChart.Axes.Right.Visible = true;
            }

            tChart.Series.Add(pulse);

            // Update Y-Axis.
            double amplMin = Math.Min(0, Math.Min(ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase1Amplitude), ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase2Amplitude)));
            double amplMax = Math.Max(0, Math.Max(ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase1Amplitude), ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase2Amplitude)));
            // At least 1 unit of margin, so an all-zero pulse still gets a non-empty axis (min and
            // max would both be 0).
            double marginAmplitude = Math.Max(1,(amplMax - amplMin) * 0.1);
            tChart.Axes.Left.Minimum = amplMin - marginAmplitude;
            tChart.Axes.Left.Maximum = amplMax + marginAmplitude;
        }

        private void DrawTiming()
        {
            FastLine pulses = new FastLine
            {
                Color = TimingColor,
                LinePen = { Width = 2 } 
            };

            // The timing chart is in seconds, so µs values are scaled by 1E-6.
            double phaseDuration = (stimulusPattern.StimulusPhase1Duration + stimulusPattern.StimulusPhase2Duration) * 1E-6;
            double ipi = stimulusPattern.InterPulseIntervalDuration * 1E-6;

            if (stimulusPattern.BurstStimulationOn)
            {
                // One burst is n pulses with n - 1 gaps. For 200 µs pulses, 10 pulses and an IPI
                // of 10 ms: 10·0.0002 + 9·0.01 = 0.092 s.
                double periodDuration = phaseDuration * stimulusPattern.BurstPulseCount + ipi * (stimulusPattern.BurstPulseCount - 1);
                double ibi = stimulusPattern.InterBurstIntervalDuration * 1E-6;
                pulses.Add(-(ibi)*0.5, 0);
                // Four bursts are drawn as a preview, not the full train.
                for (int pulsenum = 0; pulsenum < 4; pulsenum++)
                {
                    for (int burstcnt = 0; burstcnt < stimulusPattern.BurstPulseCount; burstcnt++)
                    {
                        double offset = burstcnt * (phaseDuration + ipi) + pulsenum * (periodDuration + ibi);
                        DrawStimulusPulse(pulses, offset, 1E-6);
                    }
                }
                // The end is four bursts plus three inter-burst pauses plus half a pause of
                // trailing baseline, matching the half pause before the first burst.
                pulses.Add((4.0 * periodDuration + 3.0 * ibi) + ibi*0.5, 0);
            }
            else
            {
                pulses.Add(-ipi*0.2, 0);
                for (int cnt = 0; cnt < 4; cnt++)
                {
                    double offset = cnt*(phaseDuration + ipi);
                    DrawStimulusPulse(pulses, offset, 1E-6);
                }
                // Four pulses and three intervals, with 20 % of an interval as baseline on each
                // side.
                pulses.Add((4.0 * phaseDuration + 3.0 * ipi) + 0.2*ipi, 0);
            }

            tChartTiming.Series.Add(pulses);

            // Update Y-Axis.
            double amplMin = Math.Min(0, Math.Min(ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase1Amplitude),
                ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase2Amplitude)));
            double amplMax = Math.Max(0, Math.Max(ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase1Amplitude),
                ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase2Amplitude)));
            double marginAmplitude = (amplMax - amplMin) * 0.1;
            tChartTiming.Axes.Left.Minimum = amplMin - marginAmplitude;
            tChartTiming.Axes.Left.Maximum = amplMax + marginAmplitude;
        }

        /// <summary>
        /// Adds six points tracing a biphasic rectangle: up at xOffset, across phase 1, a jump to
        /// phase 2, across, and back to zero. Vertical edges are repeated x values. xOffset is
        /// already in chart units, and xFactor scales the µs durations (1 for the µs chart, 1E-6
        /// for seconds).
        /// </summary>
        private void DrawStimulusPulse(FastLine fastLine, double xOffset, double xFactor)
        {
            fastLine.Add(xOffset, 0);
            fastLine.Add(xOffset, ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase1Amplitude));
            fastLine.Add(xOffset + stimulusPattern.StimulusPhase1Duration * xFactor, ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase1Amplitude));
            fastLine.Add(xOffset + stimulusPattern.StimulusPhase1Duration * xFactor, ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase2Amplitude));
            fastLine.Add(xOffset + (stimulusPattern.StimulusPhase1Duration + stimulusPattern.StimulusPhase2Duration) * xFactor,
                ConvertFromInternalAmplitude(stimulusPattern.StimulusPhase2Amplitude));
            fastLine.Add(xOffset + (stimulusPattern.StimulusPhase1Duration + stimulusPattern.StimulusPhase2Duration) * xFactor, 0);
        }

        /// <summary>
        /// Converts the amplitude value from the internal unit (µV or nA) to mV or µA for display purpose
        /// </summary>
        private double ConvertFromInternalAmplitude(long value)
        {
            if (settings.StimulationMode == StimulatorSettings.enStimulationMode.Voltage)
            {
                return value * 0.001; // µV -> mV
            }
            return value * 0.001; // nA -> µA
        }

        /// <summary>
        /// Converts the amplitude value (mV or µA) to the internal unit (µV or nA)
        /// </summary>
        private long ConvertToInternalAmplitude(decimal value)
        {
            if (settings.StimulationMode == StimulatorSettings.enStimulationMode.Voltage)
            {
                return (long)(value * 1000); // mV -> µV
            }
            return (long)(value * 1000); // µA -> nA
        }

        /// <summary>
        /// Handles a changed stimulation mode of the settings.
        /// </summary>
        public void UpdateStimulationMode()
        {
            // The flag keeps the radio handler from loading default patterns while the buttons
            // follow settings.
            initInProgress = true;
            radioButtonVoltage.Checked = (settings.StimulationMode == StimulatorSettings.enStimulationMode.Voltage);
            radioButtonCurrent.Checked = (settings.StimulationMode != StimulatorSettings.enStimulationMode.Voltage);
            initInProgress = false;

            // If only one mode is supported, select it and disable both radio buttons
            if (stimulatorInfo.StimulatorSettings.HasVoltageMode && !stimulatorInfo.StimulatorSettings.HasCurrentMode)
            {
                // Only voltage mode available
                settings.StimulationMode = StimulatorSettings.enStimulationMode.Voltage;
                SwitchToVoltageMode(false);
            }
            else if (!stimulatorInfo.StimulatorSettings.HasVoltageMode && stimulatorInfo.StimulatorSettings.HasCurrentMode)
            {
                // Only current mode available
                settings.StimulationMode = StimulatorSettings.enStimulationMode.Current;
                SwitchToCurrentMode(false);
            }
            else if (settings.StimulationMode == StimulatorSettings.enStimulationMode.Voltage)
            {
                SwitchToVoltageMode(false);
            }
            else
            {
                SwitchToCurrentMode(false);
            }
        }

        // --------------------------------------------------------
        /// <summary>
        ///   See base.
        /// </summary>
        /// -------------------------------------------------------
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (needsControlsDisableAfterLoad)
            {
                // Cleared before the call, so EnableControls now applies the change instead of
                // deferring it again.
                needsControlsDisableAfterLoad = false;
                EnableControls(false);
            }
        }
    }
}
