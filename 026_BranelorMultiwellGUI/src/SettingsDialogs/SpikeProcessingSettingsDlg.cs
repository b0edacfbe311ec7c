/*
 * Binds the spike binning, burst, network burst and channel selection controls to a
 * SpikeProcessingSettingsViewModel in both directions. The view model raises EvtPopulate with an
 * instrument, and the matching Populate method writes that instrument's values into the controls;
 * user edits travel back through the ValueChanged, KeyPress, CheckedChanged and
 * SelectedIndexChanged handlers into the view model's Process…Result methods. Time values reach
 * the view model 1000 times larger than the numbers the boxes show, so each conversion multiplies
 * or divides by 1000. Typed text that has not been committed yet is remembered, so the owner can
 * flush it with ProcessPendingNumericUpDownChanges.
 */
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Neuro;
using System;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class SpikeProcessingSettingsDlg : UserControl
    {
        /// <summary>
        /// Set to true only while OnPopulate runs. Only the radio button handler reads it, so
        /// values written by the other populate methods still raise their change handlers and are
        /// sent back to the view model.
        /// </summary>
        private bool isPopulating;
        /// <summary>
        /// The one box that has received keystrokes but no Enter, Tab or ValueChanged yet. A
        /// keypress in another box replaces it, and ProcessNumericUpDownResult clears it.
        /// </summary>
        NumericUpDown nudWithUnprocessedKeyPresses = null;

        /// <summary>
        /// Created by this control in its constructor; every populate and process call goes through
        /// this instance.
        /// </summary>
        public SpikeProcessingSettingsViewModel ViewModel { get; }

        public SpikeProcessingSettingsDlg()
        {
            InitializeComponent();

            ViewModel = new SpikeProcessingSettingsViewModel();
            // Subscribed before anything can populate, so the first EvtPopulate already reaches
            // the controls.
            ViewModel.EvtPopulate += OnPopulate;
            ViewModel.EvtPopulateLeds += OnPopulateLeds;
            ViewModel.EvtUpdatePrePostTriggerIncrement += OnUpdatePrePostTriggerIncrement;
            // Initial list holds every source except Disabled; OnPopulateLeds later rebuilds it
            // from IsValidTriggerSource.
            foreach (enAnalysisTriggerSource source in Enum.GetValues(typeof(enAnalysisTriggerSource)))
            {
                if (source != enAnalysisTriggerSource.Disabled)
                { 
                    comboBoxTriggerSource.Items.Add(ViewModel.GetTriggerSourceLabel(source));
                }
            }
        }

        /// <summary>
        /// The view model signals that the bin width changed; that width becomes the step size for
        /// the pre-trigger and post-trigger boxes.
        /// </summary>
        private void OnUpdatePrePostTriggerIncrement(object sender, EventArgs e)
        {
            SetPrePostTriggerIncrement(ViewModel.GetBinWidth());
        }

        private void OnPopulateLeds(object sender, EventArgs e)
        {
            // Rebuilds the trigger list from scratch, keeping only the sources the view model
            // currently accepts.
            comboBoxTriggerSource.Items.Clear();
            foreach (enAnalysisTriggerSource source in Enum.GetValues(typeof(enAnalysisTriggerSource)))
            {
                if (ViewModel.IsValidTriggerSource(source))
                {
                    comboBoxTriggerSource.Items.Add(ViewModel.GetTriggerSourceLabel(source));
                }
            }
        }

        private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            // The switch dispatches on the instrument; an instrument not listed here leaves every
            // control unchanged.
            isPopulating = true;
            switch (e.Instrument)
            {
                case enAnalysisInstrument.SpikeAnalyzer: PopulateAnalyzer(); break;
                case enAnalysisInstrument.BurstDetector: PopulateBurst(); break;
                case enAnalysisInstrument.NetworkBurstDetector: PopulateNetworkBurst(); break;
                case enAnalysisInstrument.ChannelSelector: PopulateSelection(); break;
            }

            isPopulating = false;
        }

        public void ApplyExperimentDefinition(ExperimentDefinitionSettings settings)
        {
            // The binning group is hidden for simple recordings or when there is no stimulation.
            // This method never sets it visible again.
            if (settings.Experiment == Settings.ExperimentDefinitionSettings.enExperiment.SimpleRecording ||
                settings.Stimulation == Settings.ExperimentDefinitionSettings.enStimulation.None)
            {
                groupBoxBinning.Visible = false;
            }
        }


        private void PopulateAnalyzer()
        {
            // The bin width is aligned to the tick first, because the next two checks use the bin
            // width as the step for the trigger boxes.
            CheckTimeNudAndTick(nudBinWidth);

            nudBinWidth.WriteUnitValue(ViewModel.GetBinWidth(), "ms", -12);

            // These checks fix each box's increment against the bin width. The values are then
            // overwritten by the writes that follow, but the increments remain.
            CheckTimeNudAndBinWidth(nudPreTrigger);
            CheckTimeNudAndBinWidth(nudPostTrigger);

            nudPreTrigger.WriteUnitValue(ViewModel.GetPreTrigger(), "ms", -12);
            nudPostTrigger.WriteUnitValue(ViewModel.GetPostTrigger(), "ms", -12);
            comboBoxTriggerSource.SetSelection(ViewModel.GetTriggerSourceLabel(ViewModel.GetTriggerSource()));
            
        }

        private void PopulateSelection()
        {
            nudSelectionDuration.WriteUnitValue(ViewModel.GetSelectionDuration(), "s", -12);

            var selectionMode = ViewModel.GetSelectionMode();
            // A null mode clears both radios; any mode other than Rate checks Max Amplitude. The
            // isPopulating flag keeps these changes from reaching the view model.
            if (selectionMode == null)
            {
                radioButtonMaxRate.Checked = false;
                radioButtonMaxAmplitude.Checked = false;
            }
            else if (selectionMode == NeuroOnlineChannelSelectionAlgorithmSettings.enSelectionMode.Rate)
            {
                radioButtonMaxRate.Checked = true;
            }
            else
            {
                radioButtonMaxAmplitude.Checked = true;
            }
        }

        private void PopulateBurst()
        {
            nudMaxIntervalEnd.WriteUnitValue(ViewModel.GetMaxIntervalEnd(), "ms", -12);
            nudMaxIntervalStart.WriteUnitValue(ViewModel.GetMaxIntervalStart(), "ms", -12);
            nudMinDuration.WriteUnitValue(ViewModel.GetMinDuration(), "ms", -12);
            nudMinIntervalBetween.WriteUnitValue(ViewModel.GetMinIntervalBetween(), "ms", -12);
            // Spike count is unitless, so it is written with an empty unit string.
            nudMinSpikeCount.WriteUnitValue(ViewModel.GetMinSpikeCount(), string.Empty, -12);
        }

        private void PopulateNetworkBurst()
        {
            // The maxima are set before the values are written, so the limit comes from the view
            // model's channel count and not from the designer's default of 12.
            nudNBMinSimultaneousChannels.Maximum = ViewModel.NetworkBurstMaxChannels;
            nudNBMinChannelsParticipating.Maximum = ViewModel.NetworkBurstMaxChannels;
            nudNBMinChannelsParticipating.WriteUnitValue(ViewModel.GetMinChannelsActive(), string.Empty, -12);
            nudNBMinSimultaneousChannels.WriteUnitValue(ViewModel.GetMinSimultaneousChannels(), string.Empty, -12);

            var spikeCountMode = ViewModel.GetSpikeCountMode();
            if (spikeCountMode == null)
            {
                // A null mode clears the selection.
                comboBoxNBSpikeCountMode.SelectedIndex = -1;
            }
            else switch (spikeCountMode.Value)
            {
                case NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode.Unspecified:
                    // Unspecified leaves whatever is currently selected in place.
                    break;
                case NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode.ActiveChannels:
                    // FindStringExact returns -1 when the text is missing, which clears the
                    // selection. The literal strings here must match the designer items and the
                    // strings in GetSpikeCountMode.
                    comboBoxNBSpikeCountMode.SelectedIndex = comboBoxNBSpikeCountMode.FindStringExact("Participating Bursts");
                    break;
                case NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode.AllInDuration:
                    comboBoxNBSpikeCountMode.SelectedIndex = comboBoxNBSpikeCountMode.FindStringExact("All in Duration");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The view model works in units 1000 times finer than the box shows. For example, Value
        /// 100 and Increment 1 are passed as 100000 and 1000, and the corrected pair is divided by
        /// 1000 before it is written back.
        /// </summary>
        private void CheckTimeNudAndTick(NumericUpDown nud)
        {
            (decimal value, decimal increment) = ViewModel.CorrectValueAndIncrementForTick(1000.0M * nud.Value, 1000.0M * nud.Increment);
            nud.Increment = increment / 1000.0M;
            nud.Value = value / 1000.0M;
        }

        private void CheckTimeNudAndBinWidth(NumericUpDown nud)
        {
            // With no bin width known, the box is left exactly as it is.
            long? bin = ViewModel.GetBinWidth();
            if (bin != null)
            {
                (decimal value, decimal increment) = ViewModel.CorrectValueAndIncrement(1000.0M * nud.Value, 1000.0M * nud.Increment, bin.Value);
                nud.Increment = increment / 1000.0M;
                nud.Value = value / 1000.0M;
            }
        }

        public void EnableControls(bool enable)
        {
            // Numeric boxes are made read-only while the radio buttons, the button and the combo
            // boxes are disabled.
            nudBinWidth.SetReadOnly(!enable);
            nudPreTrigger.SetReadOnly(!enable);
            nudPostTrigger.SetReadOnly(!enable);

            nudSelectionDuration.SetReadOnly(!enable);
            radioButtonMaxRate.Enabled = enable;
            radioButtonMaxAmplitude.Enabled = enable;
            buttonSelectAllWells.Enabled = enable;

            nudMaxIntervalEnd.SetReadOnly(!enable);
            nudMaxIntervalStart.SetReadOnly(!enable);
            nudMinDuration.SetReadOnly(!enable);
            nudMinIntervalBetween.SetReadOnly(!enable);
            nudMinSpikeCount.SetReadOnly(!enable);

            comboBoxTriggerSource.Enabled = enable;

            nudNBMinChannelsParticipating.SetReadOnly(!enable);
            nudNBMinSimultaneousChannels.SetReadOnly(!enable);
            comboBoxNBSpikeCountMode.Enabled = enable;
        }

        private void SetPrePostTriggerIncrement(long? increment)
        {
            // The increment arrives in view model units. A bin width of 50000 gives a step of 50.
            // Each value is then re-snapped to the new step within the box's Minimum and Maximum,
            // and any change to Value raises ValueChanged, which forwards the value to the view
            // model.
            if (increment == null) return;
            nudPreTrigger.Increment = (decimal)(increment.Value) / 1000.0M;
            nudPostTrigger.Increment = (decimal)(increment.Value) / 1000.0M;
            nudPreTrigger.Value = ViewModel.CorrectValueForIncrement(nudPreTrigger.Value, nudPreTrigger.Increment, nudPreTrigger.Maximum, nudPreTrigger.Minimum);
            nudPostTrigger.Value = ViewModel.CorrectValueForIncrement(nudPostTrigger.Value, nudPostTrigger.Increment, nudPostTrigger.Maximum, nudPostTrigger.Minimum);
        }


        // Numeric fields
        private void OnNumericUpDownKeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter or Tab commits the typed text at once. Any other key only marks the box as
            // pending.
            if (e.KeyChar == '\r' || e.KeyChar == '\t')
            {
                ProcessNumericUpDownResult(sender);
            }
            else if (sender is NumericUpDown)
            {
                nudWithUnprocessedKeyPresses = (NumericUpDown)sender;    
            }
        }

        private void OnNumericUpDownValueChanged(object sender, EventArgs e)
        {
            ProcessNumericUpDownResult(sender);
        }

        private void OnButtonSelectAllWellsClick(object sender, EventArgs e)
        {
            ViewModel.SignalSelectChannel();
        }


        // NumericUpDown post processing
        private void ProcessNumericUpDownResult(object sender)
        {
            // The pending marker is cleared first, so a later flush does not process the same box
            // twice.
            if (sender == nudWithUnprocessedKeyPresses)
                nudWithUnprocessedKeyPresses = null;

            if (sender is NumericUpDown nud)
            {
                nud.InitializeState();

                // Each box maps to its own view model setter. Time boxes are read with the same
                // unit string they were written with, and a box that is not listed is ignored.
                if (nud == nudBinWidth)
                {
                    ViewModel.ProcessBinWidthResult(nudBinWidth.ReadValue("ms", -12));
                }
                else if (nud == nudPreTrigger)
                {
                    ViewModel.ProcessPreTriggerResult(nudPreTrigger.ReadValue("ms", -12));
                }
                else if (nud == nudPostTrigger)
                {
                    ViewModel.ProcessPostTriggerResult(nudPostTrigger.ReadValue("ms", -12));
                }
                else if (nud == nudSelectionDuration)
                {
                    ViewModel.ProcessSelectionDurationResult(nudSelectionDuration.ReadValue("s", -12));
                }
                else if (nud == nudMaxIntervalEnd)
                {
                    ViewModel.ProcessMaxIntervalEndResult(nudMaxIntervalEnd.ReadValue("ms", -12));
                }
                else if (nud == nudMaxIntervalStart)
                {
                    ViewModel.ProcessMaxIntervalStartResult(nudMaxIntervalStart.ReadValue("ms", -12));
                }
                else if (nud == nudMinDuration)
                {
                    ViewModel.ProcessMinDurationResult(nudMinDuration.ReadValue("ms", -12));
                }
                else if (nud == nudMinIntervalBetween)
                {
                    ViewModel.ProcessMinIntervalBetweenResult(nudMinIntervalBetween.ReadValue("ms", -12));
                }
                else if (nud == nudMinSpikeCount)
                {
                    // The count boxes are unitless and are cast to int? before they are handed to
                    // the view model.
                    ViewModel.ProcessMinSpikeCountResult((int?)nudMinSpikeCount.ReadValue(string.Empty, -12));
                }
                else if (nud == nudNBMinChannelsParticipating)
                {
                    ViewModel.ProcessMinParticipatingResult((int?)nudNBMinChannelsParticipating.ReadValue(string.Empty, -12));
                }
                else if (nud == nudNBMinSimultaneousChannels)
                {
                    ViewModel.ProcessMinSimultaneousResult((int?)nudNBMinSimultaneousChannels.ReadValue(string.Empty, -12));
                }
            }
        }

        private void OnRadioButtonMaxRateCheckedChanged(object sender, EventArgs e)
        {
            // Both radios route here, so the mode is worked out from the state of both of them,
            // not from the sender.
            if (isPopulating) return;

            if (!radioButtonMaxAmplitude.Checked && !radioButtonMaxRate.Checked)
            {
                // With neither radio checked, the view model receives null, meaning no mode.
                ViewModel.ProcessSelectionModeResult(null);
            }
            else
            {
                NeuroOnlineChannelSelectionAlgorithmSettings.enSelectionMode mode = 
                    radioButtonMaxRate.Checked ? 
                    NeuroOnlineChannelSelectionAlgorithmSettings.enSelectionMode.Rate : 
                    NeuroOnlineChannelSelectionAlgorithmSettings.enSelectionMode.Amplitude;
                ViewModel.ProcessSelectionModeResult(mode);
            }
        }

        private void OnComboBoxSpikeCountModeSelectedIndexChanged(object sender, EventArgs e)
        {
            // This handler has no isPopulating guard, so a selection set in PopulateNetworkBurst
            // is also sent back to the view model.
            ViewModel.ProcessSpikeCountModeResult(GetSpikeCountMode());
        }

        private NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode? GetSpikeCountMode()
        {
            // Maps the shown text back to the enum: empty text gives null, the two known strings
            // give their modes, and any other text gives Unspecified.
            if (string.IsNullOrEmpty(comboBoxNBSpikeCountMode.Text))
                return null;
            switch (comboBoxNBSpikeCountMode.Text)
            {
                case "All in Duration":
                    return NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode.AllInDuration;
                case "Participating Bursts":
                    return NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode.ActiveChannels;
                default:
                    return NeuroTools.NetworkBurstDetectorAlgorithm.enSpikeCountMode.Unspecified;
            }
        }

        private void OnComboBoxTriggerSourceSelectedIndexChanged(object sender, EventArgs e)
        {
            // With nothing selected the text is empty and null is sent; otherwise the view model
            // turns the label text back into a source.
            if (string.IsNullOrEmpty(comboBoxTriggerSource.Text))
            {
                ViewModel.ProcessTriggerSourceResult(null);
            }
            else
            {
                ViewModel.ProcessTriggerSourceResult(ViewModel.ParseTriggerSource(comboBoxTriggerSource.Text));
            }
        }


        // Post processing triggers
        public void ProcessPendingNumericUpDownChanges()
        {
            // The owner calls this to commit a box whose typed text has not yet been processed, so
            // the view model sees what the user typed.
            if (nudWithUnprocessedKeyPresses != null)
            {
                ProcessNumericUpDownResult(nudWithUnprocessedKeyPresses);
            }
        }
    }
}
