/*
 * Presents the settings of an LED stimulator as a set of tabs. The constructor places one child
 * editor on each tab. Initialize binds those editors to a LedStimulatorSettings and an
 * InfoLedStimulator, then removes either the sequential Stimulus/Timing tabs or the Independent
 * tab, depending on UseIndependentStimulus. On the LED Assignment tab, each LED is shown as a pair
 * of selection groups: one active and one inactive. InitializeLedSelection pushes the stored well
 * assignment into that selection, and UpdateLedSelection copies it back into ActiveWells. Most
 * members read localSettings and stimulator, so Initialize has to run before them.
 */
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class LedStimulatorSettingsDlg : UserControl
    {
        private LedStimulatorSettings localSettings;
        private List<Settings.Compound> compounds;
        private InfoLedStimulator stimulator;
        private StimulatorTimingDlg stimulatorProtocolDlg;
        private MultiwellLEDSelection ledSelection;
        private LedStimulusSettingsDlg stimulusDefinition;
        private LedStimulusTimingDlg stimulusTimingDlg;
        private LedStimulusSyncOutDlg syncOutDlg;
        private LedStimulusIndependentConfigDlg independentConfigDlg;
        /// <summary>
        /// When true, the Synchronization tab is removed in the constructor and the flag is also
        /// passed to the schedule editor in Initialize.
        /// </summary>
        private bool standalone;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageStimulus;
        private System.Windows.Forms.TabPage tabPageTiming;
        private System.Windows.Forms.TabPage tabPageIndependent;
        private System.Windows.Forms.TabPage tabPageLEDs;
        private System.Windows.Forms.TabPage tabPageSchedule;
        private System.Windows.Forms.TabPage tabPageSynchronization;

        /// <summary>
        /// The default divides by one million, so 2,500,000 displays as 2.5. Initialize hands this
        /// delegate to the child editors, so a new converter only reaches them at the next
        /// Initialize.
        /// </summary>
        public Func<double, double> AmplitudeConverter { get; set; }
        /// <summary>
        /// Re-raises the sync-out editor's request with that editor as sender. The caller is
        /// expected to answer through SetSyncOutAutoDetectResults.
        /// </summary>
        public event EventHandler EvtSyncOutAutoDetectRequested;

        /// <summary>
        /// Signature used by EnableControls to post itself back onto the UI thread.
        /// </summary>
        private delegate void DelegateEnable(bool enable);

        public LedStimulatorSettingsDlg(bool standalone)
        {
            this.standalone = standalone;

            InitializeComponent();

            // Here we need to convert the amplitude values to mA
            // during GUI update where they are displayed to the user.
            AmplitudeConverter = x => x / 1000000.0;

            // LED Stimulation parameters
            stimulusDefinition = new LedStimulusSettingsDlg();
            stimulusDefinition.Dock = DockStyle.Fill;
            // Both the sequential editor and the independent editor report enable changes to the
            // same handler, so the LED assignment reacts the same way in either mode.
            stimulusDefinition.EvtEnableChanged += OnStimulusEnableChanged;
            tabPageStimulus.Controls.Add(stimulusDefinition);

            // Stimulus protocol
            stimulatorProtocolDlg = new StimulatorTimingDlg();
            stimulatorProtocolDlg.Dock = DockStyle.Fill;
            tabPageSchedule.Controls.Add(stimulatorProtocolDlg);

            ledSelection = new MultiwellLEDSelection();
            ledSelection.Dock = DockStyle.Fill;
            ledSelection.EvtSelection += OnLedSelection;
            ledSelection.EvtReset += OnPlateReset;
            tabPageLEDs.Controls.Add(ledSelection);

            stimulusTimingDlg = new LedStimulusTimingDlg();
            stimulusTimingDlg.Dock = DockStyle.Fill;
            stimulusTimingDlg.IntensityUnit = "mA";
            tabPageTiming.Controls.Add(stimulusTimingDlg);

            syncOutDlg = new LedStimulusSyncOutDlg();
            syncOutDlg.Dock = DockStyle.Fill;
            syncOutDlg.EvtAutoDetectRequested += (s, e) => EvtSyncOutAutoDetectRequested?.Invoke(s, e);
            tabPageSynchronization.Controls.Add(syncOutDlg);

            // The removal happens once, here, and nothing in this class adds the page back.
            if (standalone)
            {
                tabControl.TabPages.Remove(tabPageSynchronization);
            }

            independentConfigDlg = new LedStimulusIndependentConfigDlg();
            independentConfigDlg.Dock = DockStyle.Fill;
            independentConfigDlg.EvtEnableChanged += OnStimulusEnableChanged;
            tabPageIndependent.Controls.Add(independentConfigDlg);
        }

        public void Initialize(LedStimulatorSettings settings, List<Settings.Compound> compounds, InfoLedStimulator stimulator)
        {
            this.compounds = compounds;
            this.stimulator = stimulator;

            // Detaching from the previous settings object keeps a repeat Initialize from leaving
            // two subscriptions or leaving an old object still driving this control.
            if (localSettings != null)
            {
                localSettings.StimulusDefinitionSequential.EvtSequenceChanged -= OnSequenceChanged;
            }

            localSettings = settings;
            localSettings.StimulusDefinitionSequential.EvtSequenceChanged += OnSequenceChanged;

            // This runs after compounds, stimulator and localSettings are assigned above, because
            // it reads all three.
            InitializeLedSelection();

            stimulusDefinition.AmplitudeConverter = AmplitudeConverter;
            stimulusDefinition.Initialize(localSettings.StimulusDefinitionSequential, stimulator);
            stimulatorProtocolDlg.Initialize(localSettings.Timing, null, standalone);
            stimulusTimingDlg.AmplitudeConverter = AmplitudeConverter;
            stimulusTimingDlg.Initialize(localSettings.StimulusDefinitionSequential, stimulator);
            syncOutDlg.Initialize(localSettings.SyncOutToDigInAssignment, stimulator);

            independentConfigDlg.AmplitudeConverter = AmplitudeConverter;
            independentConfigDlg.Initialize(localSettings.StimulusDefinitionIndependent, stimulator);

            // The mode comes from the settings passed in. Tab pages removed here are not restored
            // by this class on a later call.
            if (settings.UseIndependentStimulus)
            {
                tabControl.TabPages.Remove(tabPageStimulus);
                tabControl.TabPages.Remove(tabPageTiming);
            }
            else
            {
                tabControl.TabPages.Remove(tabPageIndependent);
            }
        }

        private void OnSequenceChanged(object sender, EventArgs e)
        {
            if (ledSelection != null)
            {
                UpdateGroupColorSequence();
            }
        }

        /// <summary>
        /// Collapses duplicate LED indices, then maps each LED to its (active, inactive) group
        /// pair. The selection control recolours its groups from those two lists.
        /// </summary>
        private void UpdateGroupColorSequence()
        {
            var activeIndices = localSettings.StimulusDefinition.GetEnabledLeds().Distinct();
            var inactiveIndices = localSettings.StimulusDefinition.GetDisabledLeds().Distinct();

            var activeIds = activeIndices.Select(x => GetActiveInactiveIDs(stimulator.GetLedInfo(x)));
            var inactiveIds = inactiveIndices.Select(x => GetActiveInactiveIDs(stimulator.GetLedInfo(x)));

            ledSelection.SetGroupSequence(activeIds.ToList(), inactiveIds.ToList());
        }

        private void OnLedSelection(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds ActiveWells from scratch, giving every LED an entry even if it stays empty. A
        /// well counts as active only when that LED's active group holds exactly one electrode.
        /// Example: for LED ID 1 the active group is 3, so a well whose group 3 list has one
        /// electrode adds its well ID to ActiveWells[1].
        /// </summary>
        public void UpdateLedSelection()
        {
            localSettings.StimulusDefinition.ActiveWells.Clear();
            foreach (var led in stimulator.Leds)
            {
                localSettings.StimulusDefinition.ActiveWells[led.ID] = new HashSet<int>();
                var (activeID, _) = GetActiveInactiveIDs(led);
                foreach (var well in ledSelection.SelectedElectrodes.Keys)
                {
                    if (ledSelection.SelectedElectrodes[well].ContainsKey(activeID)
                        && ledSelection.SelectedElectrodes[well][activeID].Count == 1)
                    {
                        localSettings.StimulusDefinition.ActiveWells[led.ID].Add(well.ID);
                    }
                }
            }
        }

        public void EnableControls(bool enable)
        {
            // When called off the UI thread, the call is queued with BeginInvoke and returns at
            // once, so the child controls change later.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateEnable(EnableControls), new object[] { enable });
                return;
            }
            ledSelection.Enabled = enable;
            stimulatorProtocolDlg.EnableControls(enable);
            stimulusDefinition.EnableControls(enable);
            stimulusTimingDlg.EnableControls(enable);
            independentConfigDlg.EnableControls(enable);
            syncOutDlg.EnableControls(enable);
        }

        /// <summary>
        /// For each LED, registers an active and an inactive group, each with its own colour, icon
        /// and tooltip. For every plate well it then finds the stimulation electrode at the LED's
        /// grid position and places it in exactly one of the two groups, following the stored
        /// settings. A well with no electrode at that position gets no lists for that LED.
        /// </summary>
        public void InitializeLedSelection()
        {

            ledSelection.Initialize(compounds, stimulator.StimulatorPlate);

            var activeInactiveGroupIds = new List<(int ActiveID, int InactiveID)>();

            foreach (var led in stimulator.Leds)
            {
                var ledColor = LedColorCreator.GetLedColor(led);
                var (activeID, inactiveID) = GetActiveInactiveIDs(led);
                var activeButtonImage = CreateLedToolbarButton(ledColor, true);
                ledSelection.SetElectrodeGroup(activeID, ledColor, activeButtonImage, $"Enable {led.Name} LED ({led.Wavelength} nm)");
                // Keeps the LED's RGB and sets alpha to 100 of 255, so the inactive group is drawn
                // semi-transparent.
                var ledColorInactive = Color.FromArgb(100, ledColor);
                var inactiveButtonImage = CreateLedToolbarButton(ledColor, false);
                ledSelection.SetElectrodeGroup(inactiveID, ledColorInactive, inactiveButtonImage, $"Disable {led.Name} LED ({led.Wavelength} nm)");

                activeInactiveGroupIds.Add((ActiveID: activeID, InactiveID: inactiveID));

                foreach (var kv in stimulator.StimulatorPlate.Wells)
                {
                    // Built the same way as the well-0 identifier further down, so the dictionary
                    // lookups match.
                    var id = new WellIdentifier(Guid.Empty, kv.Key);
                    if (!ledSelection.SelectedElectrodes.ContainsKey(id))
                    {
                        ledSelection.SelectedElectrodes.Add(id, new Dictionary<int, List<InfoElectrode>>());
                    }

                    var elemLed = kv.Value.StimulationElectrodes.Find(x => x.GridLocation.X == led.Location.X && x.GridLocation.Y == led.Location.Y);
                    if (elemLed is object)
                    {
                        // Both lists are always assigned, so a stale electrode from an earlier
                        // pass cannot remain in the opposite group.
                        if (IsLedActiveForWell(id.ID, led.ID))
                        {
                            ledSelection.SelectedElectrodes[id][activeID] = new List<InfoElectrode> { elemLed };
                            ledSelection.SelectedElectrodes[id][inactiveID] = new List<InfoElectrode>();
                        }
                        else
                        {
                            ledSelection.SelectedElectrodes[id][activeID] = new List<InfoElectrode>();
                            ledSelection.SelectedElectrodes[id][inactiveID] = new List<InfoElectrode> { elemLed };
                        }

                        ledSelection.SetSelectedElectrodes(id, ledSelection.SelectedElectrodes[id]);
                    }
                }
            }

            // If the plate has a well with key 0, it is shown first with its current electrode
            // groups.
            if (stimulator.StimulatorPlate.Wells.ContainsKey(0))
            {
                var plateWell = stimulator.StimulatorPlate.Wells[0];
                var well = new WellIdentifier(Guid.Empty, 0);
                ledSelection.SelectWellAndElectrodes(well, plateWell.StimulationElectrodes, ledSelection.SelectedElectrodes[well], true);
            }

            ledSelection.SetActiveInactivePairs(activeInactiveGroupIds);
            UpdateGroupColorSequence();

            // Group 2 is the active group of the LED with ID 0 under the +2 numbering.
            ledSelection.SetSelectedGroup(2);
            // Clears the control's history so that the programmatic selections above do not appear
            // in it.
            ledSelection.ClearHistory();
        }
        
        /// <summary>
        /// Example: LED 0 gives (2, -2), and LED 3 gives (5, -5). For LED IDs of 0 or more, active
        /// IDs are 2 or higher and inactive IDs are -2 or lower, so neither ever equals -1. The
        /// enable handler reads -1 as "no group selected".
        /// </summary>
        private (int ActiveID, int InactiveID) GetActiveInactiveIDs(InfoLed led)
        {
            return (ActiveID: led.ID + 2, InactiveID: -(led.ID + 2));
        }

        /// <summary>
        /// Returns false while no settings are bound, so every LED starts in its inactive group.
        /// </summary>
        private bool IsLedActiveForWell(int wellID, int led)
        {
            return localSettings?.StimulusDefinition.IsLedActiveForWell(wellID, led) ?? false;
        }

        /// <summary>
        /// Enabling an LED selects its active group, but only when the group buttons are usable and
        /// nothing is selected yet. Disabling an LED empties its ActiveWells entry and moves each
        /// of its active electrodes to the inactive group. If the disabled LED's group was
        /// selected, the selection moves to the first LED that is still enabled. In both cases the
        /// group colours are refreshed afterwards.
        /// </summary>
        private void OnStimulusEnableChanged(object sender, LedEnableChangedEventArgs e)
        {
            if (e.NewEnableState)
            {
                if (ledSelection.GroupButtonsEnabled && ledSelection.SelectedGroup == -1)
                {
                    var id = GetActiveInactiveIDs(stimulator.GetLedInfo(e.LED)).ActiveID;
                    ledSelection.SetSelectedGroup(id);
                }
            }
            else
            {
                if (localSettings.StimulusDefinition.ActiveWells.ContainsKey(e.LED))
                {
                    localSettings.StimulusDefinition.ActiveWells[e.LED].Clear();
                }

                var led = stimulator.Leds.FirstOrDefault(x => x.ID == e.LED);
                var (activeID, inactiveID) = GetActiveInactiveIDs(led);

                foreach (var well in ledSelection.SelectedElectrodes.Keys.ToList())
                {
                    if (ledSelection.SelectedElectrodes[well].ContainsKey(activeID)
                        && ledSelection.SelectedElectrodes[well][activeID].Count == 1)
                    {
                        // ToList makes a separate list, so the Clear on the next line empties only
                        // the active group and not the inactive one.
                        ledSelection.SelectedElectrodes[well][inactiveID] = ledSelection.SelectedElectrodes[well][activeID].ToList();
                        ledSelection.SelectedElectrodes[well][activeID].Clear();
                        ledSelection.SetSelectedElectrodes(well, ledSelection.SelectedElectrodes[well]);
                    }
                    // Re-selects the well currently on screen so its display reflects the moved
                    // electrode.
                    if (well.Equals(ledSelection.SelectedWell))
                    {
                        ledSelection.SelectWellAndElectrodes(well, stimulator.StimulatorPlate.Wells[well.ID].StimulationElectrodes, ledSelection.SelectedElectrodes[well], false);
                    }
                }

                if (ledSelection.SelectedGroup == activeID || ledSelection.SelectedGroup == inactiveID)
                {
                    if (localSettings.StimulusDefinition.GetEnabledLeds().Any())
                    {
                        var id = GetActiveInactiveIDs(stimulator.GetLedInfo(localSettings.StimulusDefinition.GetEnabledLeds().First())).ActiveID;
                        ledSelection.SetSelectedGroup(id);
                    }
                }
            }

            UpdateGroupColorSequence();
        }

        /// <summary>
        /// Chooses the enabled or disabled SVG resource, replaces its red with the LED colour, and
        /// renders a 24 by 24 bitmap.
        /// </summary>
        private Image CreateLedToolbarButton(Color color, bool enabled)
        {
            var svg = new SvgGraphic(new MemoryStream(
                    enabled ? Properties.Resources.ledStimulatorPulse_toolbar_en : Properties.Resources.ledStimulatorPulse_toolbar_dis));
            svg.ReplaceColor(Color.Red, color);
            return svg.GetBitmap(24, 24);
        }

        public void SetSyncOutAutoDetectResults(ResultTuple result, Dictionary<int, int> syncOutToDigInAssignment)
        {
            // The dictionary is cleared and refilled in place, so it stays the same object that
            // Initialize handed to the sync-out editor.
            localSettings.SyncOutToDigInAssignment.Clear();
            foreach (var kv in syncOutToDigInAssignment)
            {
                localSettings.SyncOutToDigInAssignment.Add(kv.Key, kv.Value);
            }
            syncOutDlg.SetAutoDetectResult(result);
        }

        public void EnableAutoSyncControls(bool enable)
        {
            syncOutDlg.EnableAutoSync(enable);
        }

        /// <summary>
        /// Rebuilds the LED assignment from the stored settings. Any exception is discarded,
        /// leaving the selection as the rebuild left it.
        /// </summary>
        private void OnPlateReset(object sender, EventArgs e)
        {
            try
            {
                InitializeLedSelection();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Disposing the editors directly also reaches those whose tab page was removed from the
        /// tab control and is therefore outside its control tree.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                independentConfigDlg?.Dispose();
                syncOutDlg?.Dispose();
                stimulusTimingDlg?.Dispose();
                stimulusDefinition?.Dispose();
                ledSelection?.Dispose();
                stimulatorProtocolDlg?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageStimulus = new System.Windows.Forms.TabPage();
            this.tabPageTiming = new System.Windows.Forms.TabPage();
            this.tabPageIndependent = new System.Windows.Forms.TabPage();
            this.tabPageLEDs = new System.Windows.Forms.TabPage();
            this.tabPageSchedule = new System.Windows.Forms.TabPage();
            this.tabPageSynchronization = new System.Windows.Forms.TabPage();
            this.tabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageStimulus);
            this.tabControl.Controls.Add(this.tabPageTiming);
            this.tabControl.Controls.Add(this.tabPageIndependent);
            this.tabControl.Controls.Add(this.tabPageLEDs);
            this.tabControl.Controls.Add(this.tabPageSchedule);
            this.tabControl.Controls.Add(this.tabPageSynchronization);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(681, 426);
            this.tabControl.TabIndex = 2;
            // 
            // tabPageStimulus
            // 
            this.tabPageStimulus.Location = new System.Drawing.Point(4, 22);
            this.tabPageStimulus.Name = "tabPageStimulus";
            this.tabPageStimulus.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageStimulus.Size = new System.Drawing.Size(673, 400);
            this.tabPageStimulus.TabIndex = 0;
            this.tabPageStimulus.Text = "Stimulus Definition";
            this.tabPageStimulus.UseVisualStyleBackColor = true;
            // 
            // tabPageTiming
            // 
            this.tabPageTiming.Location = new System.Drawing.Point(4, 22);
            this.tabPageTiming.Name = "tabPageTiming";
            this.tabPageTiming.Size = new System.Drawing.Size(823, 407);
            this.tabPageTiming.TabIndex = 3;
            this.tabPageTiming.Text = "Stimulus Timing";
            this.tabPageTiming.UseVisualStyleBackColor = true;
            // 
            // tabPageIndependent
            // 
            this.tabPageIndependent.Location = new System.Drawing.Point(4, 22);
            this.tabPageIndependent.Name = "tabPageIndependent";
            this.tabPageIndependent.Size = new System.Drawing.Size(823, 407);
            this.tabPageIndependent.TabIndex = 5;
            this.tabPageIndependent.Text = "Stimulus Definition";
            this.tabPageIndependent.UseVisualStyleBackColor = true;
            // 
            // tabPageLEDs
            // 
            this.tabPageLEDs.Location = new System.Drawing.Point(4, 22);
            this.tabPageLEDs.Name = "tabPageLEDs";
            this.tabPageLEDs.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageLEDs.Size = new System.Drawing.Size(823, 407);
            this.tabPageLEDs.TabIndex = 1;
            this.tabPageLEDs.Text = "LED Assignment";
            this.tabPageLEDs.UseVisualStyleBackColor = true;
            // 
            // tabPageSchedule
            // 
            this.tabPageSchedule.Location = new System.Drawing.Point(4, 22);
            this.tabPageSchedule.Name = "tabPageSchedule";
            this.tabPageSchedule.Size = new System.Drawing.Size(823, 407);
            this.tabPageSchedule.TabIndex = 2;
            this.tabPageSchedule.Text = "Schedule";
            this.tabPageSchedule.UseVisualStyleBackColor = true;
            // 
            // tabPageSynchronization
            // 
            this.tabPageSynchronization.Location = new System.Drawing.Point(4, 22);
            this.tabPageSynchronization.Name = "tabPageSynchronization";
            this.tabPageSynchronization.Size = new System.Drawing.Size(823, 407);
            this.tabPageSynchronization.TabIndex = 4;
            this.tabPageSynchronization.Text = "Synchronization";
            this.tabPageSynchronization.UseVisualStyleBackColor = true;
            // 
            // LedStimulatorSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "LedStimulatorSettingsDlg";
            this.Size = new System.Drawing.Size(681, 426);
            this.tabControl.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
