using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Branelor.Multiwell.Settings.Stimulator;
using GalmeNex;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using StimulatorSettings = Branelor.Multiwell.Settings.Stimulator.StimulatorSettings;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
   public partial class StimulatorSettingsDlg : Form
   {
      #region Fields

      private readonly InfoPlate                         plate;                          // reference to plate
      private readonly StimulatorSettings                localSettingsEdit;              // local settingsEdit
      private readonly StimulatorSettings                localSettingsRef;               // hold reference to settingsEdit
      private readonly List<Compound>                    compounds;                      // reference to compounds
      private readonly StimulusImportView                importedStimulusView;           // loaded stimulus view on demand
      private readonly int                               numberOfStimulatorIDs;
      private readonly ExperimentSettings                localExperimentSettingsEdit;    // Local experiment settings for electrode restrictions
      private readonly ExperimentSettings                localExperimentSettingsRef;
      
      #endregion

      #region Constructor, Destructor and Initialization
      /// <summary>
      /// Initializes a new instance of the <see cref="StimulatorSettingsDlg"/> class.
      /// </summary>
      /// <param name="set">The Settings object instance.</param>
      /// <param name="plate">The plate.</param>
      /// <param name="compounds">The compounds.</param>
      /// <param name="application">Experiment application, in particular DiMEA requires extra stimulation timing selections</param>
      /// <param name="info">HW information for stimulator configuration</param>
      /// <param name="experimentSettings">Experiment settings for elctrode stimulation restrictions</param>
      public StimulatorSettingsDlg(StimulatorSettings set, InfoPlate plate, List<Compound> compounds,
                                   MultiwellSettings.enApplication application, StimulatorHardwareInfo info, ExperimentSettings experimentSettings)
      {
         // find dac stimulator ids available for stimulation electrode selection
         var stimIDs       = info.StimulatorSettings.DACs.Select(i => i.AssignedStimulatorID).ToList();
         // Several DACs may share one stimulator ID; only distinct IDs count, and a count of one
         // hides the inverted pattern group.
         stimIDs           = stimIDs.Distinct().ToList();
         numberOfStimulatorIDs = stimIDs.Count;

         // ------------------------------------------------------------------
         // Use mouse pointer position for dialog start position
         // ------------------------------------------------------------------
         StartPosition = FormStartPosition.Manual;
         // Location is only honoured because StartPosition was set to Manual just before.
         Location      = Control.MousePosition;

         InitializeComponent();

         // create the imported stimulus view, visible only for an imported stimulus
         importedStimulusView             = new StimulusImportView();
         importedStimulusView.Dock        = DockStyle.Fill;
         // Only one of the two stimulus panels is visible at a time, chosen by whether the stored
         // settings came from an imported file.
         importedStimulusView.Visible     = set.FromImportedFile;                            
         importedStimulusView.EvtImportAscii   += OnImportedStimulusEvtAsciiImport;
         importedStimulusView.EvtDiscard       += OnImportedStimulusEvtDiscard;
         tabPageStimulus.Controls.Add(importedStimulusView);
         stimulusSettingsDlg.Visible      = !set.FromImportedFile;
         
         // The dialog edits a private copy, so closing without Set leaves the caller's settings
         // unchanged; the caller's object is written only in the download handler.
         localSettingsEdit = new StimulatorSettings(application);
         localSettingsEdit.Copy(set);
         localSettingsRef = set;

         // Experiment settings are copied for the same reason, so the timing page can edit
         // electrode restrictions without touching the caller's object.
         localExperimentSettingsEdit = new ExperimentSettings();
         localExperimentSettingsEdit.Copy(experimentSettings);
         localExperimentSettingsRef = experimentSettings;

         DisabledWells = new List<int>();
         IsShowing = false;

         // -----------------------------------------------------
         // plug the stimulus and timing into the settings dialog
         // -----------------------------------------------------
         stimulusSettingsDlg.Initialize(application, localSettingsEdit, info);
         stimulusSettingsDlg.EvtValueChanged += OnStimulusSettingsDlgEvtValueChanged;
         stimulusSettingsDlg.EvtImportAscii  += OnStimulusSettingsDlgEvtAsciiImport;
         stimulatorTimingDlg.Initialize(localSettingsEdit.Timing, localExperimentSettingsEdit, false);

         // --------------------------------------------
         // plug the electrode selection into the dialog
         // --------------------------------------------
         multiwellElectrodeSelection.MultiSelect = (set.StimulationMode == StimulatorSettings.enStimulationMode.Voltage);
         multiwellElectrodeSelection.EvtSelection += OnElectrodeSelection;

         // ---------------------------------------------
         // Catch tab page changes to issue stim warnings
         // ---------------------------------------------
         tabControl.SelectedIndexChanged += OnTabControlSelectionChanged;

         // ---------
         // instances
         // ---------
         this.plate          = plate;
         this.compounds      = compounds;

         // load the imported stimulus and display it, if present
         if (set.FromImportedFile)
            DisplayLoadedAsciiStimulus(set.ImportedStimulusDefinition);
      }

      /// <summary>
      /// Reloads the stored settings and re-initializes the timing dialog with them.
      /// </summary>
      public void UpdateStimulatorTimingDlg()
      {
         // Edits not yet sent with Set are discarded here, because the working copies are
         // overwritten from the stored references.
         localSettingsEdit.Copy(localSettingsRef);
         localExperimentSettingsEdit.Copy(localExperimentSettingsRef);
         stimulatorTimingDlg.Initialize(localSettingsEdit.Timing, localExperimentSettingsEdit, false);
      }

      /// <summary>
      /// Disposes the used resources.
      /// </summary>
      /// <param name="disposing">true if called manualy, false if by garbage collector.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if (components != null)
               components.Dispose();
            importedStimulusView?.Dispose(); 
         }
         base.Dispose(disposing);
      }

      #endregion
      #region Public Methods

      /// <summary>
      /// The disabled wells enumeration
      /// </summary>
      public List<int> DisabledWells { get; private set;}

      /// <summary>
      /// Indicates whether the dialog is currently shown.
      /// </summary>
      public static bool IsShowing { get; private set; }

      #region Multiwell master event handler

      /// <summary>
      /// Event that is fired if the download button has been pressed to save and download 
      /// the stimultion settings to the configuration dat
      /// </summary>
      public event EventHandler EvtDownloadStimulusClicked;

      /// <summary>
      /// Event that is fired if the load button of the stimulus dialog has been pressed 
      /// to load a new stimulus waveform dataset (Chip D Stimulus)
      /// </summary>
      public event EventHandler EvtLoadAsciiStimulus;

      #endregion

      #region LocalEvents

      /// <summary>
      /// Index 1 is the second tab added in the designer, which is the electrode page.
      /// </summary>
      private void OnTabControlSelectionChanged(object sender, EventArgs e)
      {
         // if switching to the electrode page, check the shared DAC warning
         if (tabControl.SelectedIndex == 1)
            CheckForMultipleElectrodeWarning();
      }

      private void OnStimulusSettingsDlgEvtValueChanged(object sender, EventArgs e)
      {
         UpdateAfterStimulusChange();
      }
      
      private void UpdateAfterStimulusChange()
      {
         // Chip-to-chip allows one regular pattern electrode per well, so the inverted group is
         // hidden and extra selections are trimmed.
         if (localSettingsEdit.StimulationMode == StimulatorSettings.enStimulationMode.Current)
         {
            multiwellElectrodeSelection.MultiSelect = false;
            multiwellElectrodeSelection.SetGroupVisibility((int)enElectrodeGroup.Minus2Plus, false);
            multiwellElectrodeSelection.SetSelectedGroup((int)enElectrodeGroup.Plus2Minus);
            CheckMultipleElectrodesPerWell();
         }
         // DAC-to-DAC Mode
         else if (localSettingsEdit.StimulationMode == StimulatorSettings.enStimulationMode.Voltage)
         {
            multiwellElectrodeSelection.MultiSelect = true;
            // With a single stimulator ID the inverted pattern cannot be driven separately, so
            // only the regular group is offered.
            if (numberOfStimulatorIDs == 1)
            {
               multiwellElectrodeSelection.SetGroupVisibility((int)enElectrodeGroup.Minus2Plus, false);
               multiwellElectrodeSelection.SetSelectedGroup((int)enElectrodeGroup.Plus2Minus);
            }
            else
            {
               multiwellElectrodeSelection.SetGroupVisibility((int)enElectrodeGroup.Minus2Plus, true);
            }
         }

         // Clearing the history after the mode change keeps programmatic group and selection
         // changes from being treated as user edits.
         multiwellElectrodeSelection.ClearHistory();
         CheckForMultipleElectrodeWarning();
      }

      private void OnStimulusSettingsDlgEvtAsciiImport(object sender, EventArgs e)
      {
         EvtLoadAsciiStimulus?.Invoke(this, EventArgs.Empty);
      }

      /// <summary>
      /// Shows an imported stimulus in the settings dialog.
      /// </summary>
      /// <param name="definition">The ascii stimulus definition which has been loaded.</param>
      
      public void DisplayLoadedAsciiStimulus(ImportedStimulusDefinition definition)
      {
         SuspendLayout();

         // show the Imported Stimulus panel
         stimulusSettingsDlg.Visible = false;
         importedStimulusView.Visible = true;
         // The definition is stored in the working copy only; the caller sees it after Set copies
         // the working copy back.
         localSettingsEdit.ImportedStimulusDefinition = definition;
         localSettingsEdit.FromImportedFile = true;
         importedStimulusView.Initialize(localSettingsEdit);

         // update the electrode panels
         UpdateAfterStimulusChange();

         ResumeLayout(true);
      }

      private void OnImportedStimulusEvtAsciiImport(object sender, EventArgs e)
      {
         EvtLoadAsciiStimulus?.Invoke(this, EventArgs.Empty);
      }

      private void OnImportedStimulusEvtDiscard(object sender, EventArgs e)
      {
         SuspendLayout();

         // show the old Stimulus panel, and restore the correct stimulation mode UI
         stimulusSettingsDlg.Visible = true;
         importedStimulusView.Visible = false;
         // A fresh empty definition replaces the import, so a later Set does not carry the
         // discarded waveform.
         localSettingsEdit.ImportedStimulusDefinition = new ImportedStimulusDefinition();
         localSettingsEdit.FromImportedFile = false;
         // The stimulus panel restores its mode before the electrode panel update reads the
         // stimulation mode.
         stimulusSettingsDlg.UpdateStimulationMode();     // restore dac/dac or chip/chip from prior settings
         UpdateAfterStimulusChange();                     // update the electrode panels

         ResumeLayout(true);
      }

      /// <summary>
      /// Check wells where more than one electrode per well has been selected.
      /// and make sure for chip-to-chip mode that only one is selected.
      /// </summary>
      private void CheckMultipleElectrodesPerWell()
      {
         // in case of 'ChipToChip' mode every well can have maximum one selected stimulus electrode
         if (multiwellElectrodeSelection.SelectedElectrodes == null)
            return;
         foreach (var wellKey in multiwellElectrodeSelection.SelectedElectrodes.Keys.ToList())
         {
            // create list with one selected electrode
            var electrodeLists = multiwellElectrodeSelection.SelectedElectrodes[wellKey].ToDictionary(x=>x.Key, x=>x.Value.ToList());
            var bRemoveElectrodes = false;
            foreach (var key in electrodeLists.Keys.ToList())
            {
               if (electrodeLists[key].Count > 1)
               {
                  // The first selected electrode of each group is kept and the rest are dropped.
                  electrodeLists[key] = new List<InfoElectrode>() { electrodeLists[key][0] };
                  bRemoveElectrodes = true;
               }
            }
            // The control is updated only for wells that were trimmed.
            if (bRemoveElectrodes)
               multiwellElectrodeSelection.SetSelectedElectrodes(wellKey, electrodeLists);
         }
      }

      #endregion

      #region Public Methods

      /// <summary>
      /// Enables or disables the controls of the dialog.
      /// </summary>
      /// <param name="enableState">Bool value which controls the enabling or disabling.</param>
      public void EnableControls(bool enableState)
      {
         stimulusSettingsDlg.EnableControls(enableState);
         stimulatorTimingDlg.EnableControls(enableState);
         multiwellElectrodeSelection.Enabled = enableState;
         buttonDownload.Enabled = enableState;
         importedStimulusView.EnableControls(enableState);
      }

      #endregion

      #region Private Methods

      #region Local Events

      /// <summary>
      /// Handles the Click event of the ButtonClose control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
      private void OnButtonCloseClick(object sender, EventArgs e)
      {
         DialogResult = DialogResult.Cancel;
         Close();
      }

      /// <summary>
      /// Handles the Click event of the ButtonDownload control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
      private void OnButtonDownloadClick(object sender, EventArgs e)
      {
         DialogResult = DialogResult.OK;
         // Wells the user disabled are read before the loop, so their electrodes are left out of
         // both patterns.
         DisabledWells = multiwellElectrodeSelection.DisabledWells;

         // clear selected electrode lists
         localSettingsEdit.StimulationElectrodeIDsDefinedPattern.Clear();
         localSettingsEdit.StimulationElectrodeIDsInvertedPattern.Clear();

         // determine electrodes according to wells that are disabled and selected groups
         foreach (var selection in multiwellElectrodeSelection.SelectedElectrodes)
         {
            var wellId = selection.Key;
            if (DisabledWells.Contains(wellId.ID)) continue;

            // go through the electrode group lists to identify the electrodes
            foreach (var keyValuePair in selection.Value)
            {
               foreach (var electrode in keyValuePair.Value)
               {
                  // Group keys other than the two pattern groups are ignored, and their electrodes
                  // are not saved.
                  var groupID = (enElectrodeGroup)keyValuePair.Key;
                  switch (groupID)
                  {
                  case enElectrodeGroup.Plus2Minus:
                     localSettingsEdit.StimulationElectrodeIDsDefinedPattern.Add(electrode.ChannelID);
                     break;
                  case enElectrodeGroup.Minus2Plus:
                     localSettingsEdit.StimulationElectrodeIDsInvertedPattern.Add(electrode.ChannelID);
                     break;
                  }
               }
            }
         }

         // note the repeat pause item index, if this is an imported stimulus
         if (localSettingsEdit.FromImportedFile)
            localSettingsEdit.ImportedStimulusDefinition.RepeatPause = importedStimulusView.GetRepeatPause();

         // update info of reference that is returned to the calling method
         localSettingsRef.Copy(localSettingsEdit);
         EvtDownloadStimulusClicked?.Invoke(this, new EventArgs());
      }

      #endregion Local Events

      /// <summary>
      /// Raises the <see cref="E:Load"/> event.
      /// </summary>
      /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
      protected override void OnLoad(EventArgs e)
      {
         // The static flag tells other code that a dialog of this type is open; OnClosed resets
         // it.
         IsShowing = true;
         base.OnLoad(e);
         // The selection control is initialised in OnLoad, after the plate and compounds fields
         // were set in the constructor.
         multiwellElectrodeSelection.Initialize(plate, compounds, BaseMultiwellElectrodeSelection.enElectrodeType.Stimulation);

         // -----------------------------------------------------------
         // Create electrode groups for positive and negative electrode
         // stimulation. Enum 'enElectrodeGroup' defines the gruops 0,1
         //------------------------------------------------------------
         multiwellElectrodeSelection.SetElectrodeGroup((int)enElectrodeGroup.Plus2Minus, Color.Red,
                              Properties.Resources.Multiwell_stimulator_stimulus_posneg_red,
                              "Regular stimulus pattern");
         multiwellElectrodeSelection.SetElectrodeGroup((int)enElectrodeGroup.Minus2Plus, Color.LimeGreen, 
                              Properties.Resources.Multiwell_stimulator_stimulus_negpos_green,
                              "Inverted stimulus pattern (bipolar stimulation)");

         // Make sure the group-2 tab is invisible in case of 
         // - Ch2Ch mode
         // - DiMEA core driver # dac stimulator == 1 only
         if (localSettingsEdit.StimulationMode == StimulatorSettings.enStimulationMode.Current
             || numberOfStimulatorIDs == 1)
         {
            multiwellElectrodeSelection.SetGroupVisibility((int) enElectrodeGroup.Minus2Plus, false);
            multiwellElectrodeSelection.SetSelectedGroup((int) enElectrodeGroup.Plus2Minus);
         }

         foreach (var well in plate.Wells.Values)
         {
            // -----------------------------------------------------------------
            // split the current well electrode into two dictionary lists to 
            // be displayed in two differente groups because they use different 
            // colors and images
            // -------------------------------------------------------------------
            var electrodeGroups = new Dictionary<int, List<InfoElectrode>>();
            electrodeGroups.Add((int)enElectrodeGroup.Plus2Minus, new List<InfoElectrode>());
            electrodeGroups.Add((int)enElectrodeGroup.Minus2Plus, new List<InfoElectrode>());
            
            // -------------------------------------------------------------------
            // Select the spreadsheet electrodes (stimulation electrode attribute)
            // to reflect the already stored electrode settings.
            // -------------------------------------------------------------------
            foreach (var electrode in well.StimulationElectrodes)
            {
               // An electrode found in both stored lists is shown only in the regular group,
               // because the defined pattern is checked first.
               if (localSettingsEdit.StimulationElectrodeIDsDefinedPattern.Contains(electrode.ChannelID))
                  electrodeGroups[(int) enElectrodeGroup.Plus2Minus].Add(electrode);
               else if (localSettingsEdit.StimulationElectrodeIDsInvertedPattern.Contains(electrode.ChannelID))
                  electrodeGroups[(int) enElectrodeGroup.Minus2Plus].Add(electrode);
            }
            // Initial selections use an empty experiment identifier.
            multiwellElectrodeSelection.SetSelectedElectrodes(new WellIdentifier(Guid.Empty, well.ID), electrodeGroups);

            // select the first well
            if (well.ID == 0)
               multiwellElectrodeSelection.SelectWellAndElectrodes(new WellIdentifier(Guid.Empty, well.ID),
                                           well.StimulationElectrodes, electrodeGroups, true);
         }
         // The history is cleared so that restoring the stored selection is not treated as a user
         // edit.
         multiwellElectrodeSelection.ClearHistory();
      }

      protected override void OnClosed(EventArgs e)
      {
         base.OnClosed(e);
         // The flag is reset after the base close handling has run.
         IsShowing = false;
      }

      /// <summary>
      /// Handles the electrode selection event of the MultiwellElectrodeSelection control and
      /// checks if any wells use the same numerical DAC. If such a condition occurs, the wells
      /// affected are highlighted by tinting them yellow (gold). If NO wells are using the same
      /// DAC, no highlighting is performed, and the well colors are set to transparent to allow
      /// original user well color to restore.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
      void OnElectrodeSelection(object sender, EventArgs e)
      {
         CheckForMultipleElectrodeWarning();
      }

      /// <summary>
      /// Checks if any wells use the same numerical DAC. If such a condition occurs, the wells
      /// affected are highlighted by tinting them yellow (gold). If NO wells are using the same
      /// DAC, no highlighting is performed, and the well colors are set to transparent to allow
      /// original user well color to restore.
      /// </summary>
      private void CheckForMultipleElectrodeWarning()
      {
         // The shared DAC warning applies only in chip-to-chip mode; in any other mode the text is
         // hidden but earlier well tints are left as they are.
         if (localSettingsEdit.StimulationMode == StimulatorSettings.enStimulationMode.Current && multiwellElectrodeSelection.SelectedElectrodes != null)
         {
            var wellsWithSharedDACs = GetWellsWithSharedDACs(multiwellElectrodeSelection.SelectedElectrodes);
            textBoxWarning.Visible = wellsWithSharedDACs.Count > 0;
            // All selected wells are reset to transparent first, so wells that no longer share a
            // DAC lose an old gold tint before the new warnings are painted.
            multiwellElectrodeSelection.SetWellColors(multiwellElectrodeSelection.SelectedElectrodes.Keys.ToList(), Color.Transparent); // Clear highlighting
            multiwellElectrodeSelection.SetWellColors(wellsWithSharedDACs, Color.Gold); // Warn with highlighting
         }
         else
         {
            textBoxWarning.Visible = false;
         }
      }

      /// <summary>
      /// Returns the wells with shared DACs
      /// </summary>
      /// <param name="selectedElectrodes"></param>
      /// <returns></returns>
      private List<WellIdentifier> GetWellsWithSharedDACs(Dictionary<WellIdentifier, Dictionary<int, List<InfoElectrode>>> selectedElectrodes)
      {
         var warnings = new List<WellIdentifier>();
         // With no selection the result is an empty list, which hides the warning and leaves every
         // well uncoloured.
         if (selectedElectrodes.Count > 0)
         {
            // Count the number of times the same DAC has been used
            var dacCounts = new Dictionary<int, int>();
            var needsWarning = new HashSet<int>();
            var firstKey = selectedElectrodes.Keys.First();
            // Every warning identifier reuses the experiment of the first selected key, so the
            // gold tint targets wells under that experiment only.
            var expID = firstKey.ExperimentGuid;
            foreach (var wellKey in selectedElectrodes.Keys)
            {
               foreach (var electrodeList in selectedElectrodes[wellKey].Values)
               {
                  foreach (var electrode in electrodeList)
                  {
                     // Electrodes are grouped in blocks of 12 channels per DAC by integer
                     // division, e.g. channel IDs 0-11 map to DAC 0 and channel 25 maps to DAC 2.
                     var dacID = electrode.ChannelID / 12;
                     if (dacCounts.ContainsKey(dacID))
                        dacCounts[dacID] += 1;
                     else
                        dacCounts[dacID] = 1;

                     // More than two electrodes on the same DAC need a warning
                     if (dacCounts[dacID] > 2)
                        needsWarning.Add(dacID);
                  }
               }
            }

            // Check which wells have DACs with warnings
            if (needsWarning.Count > 0)
            {
               // All plate wells are scanned, not only wells with a selection, so a well is tinted
               // gold if any of its stimulation electrodes sits on a flagged DAC, even if none of
               // them is selected.
               foreach (var kvp in plate.Wells)
               {
                  foreach (var electrode in kvp.Value.StimulationElectrodes)
                  {
                     var dacID = electrode.ChannelID / 12;
                     if (needsWarning.Contains(dacID))
                     {
                        warnings.Add(new WellIdentifier(expID, kvp.Key));
                        // One matching electrode is enough to warn for the well, so the well is
                        // added only once.
                        break;
                     }
                  }
               }
            }
         }
         return warnings;
      }
    
      #endregion

      #endregion
   }
}
