/*
 * Edits the channel-selection settings held by a NeuroChannelSelectionSettingsViewModel. When the
 * view model raises EvtPopulate, Populate copies its values into the controls. Each control event
 * then sends the edited value back through the matching Process...Result call. A numeric box is
 * committed when its value changes or Enter or Tab is pressed; if other keys were typed, the box
 * is held until ProcessPendingNumericUpDownChanges commits it. The isPopulating flag is set while
 * Populate runs, and the radio-button handler reads it so that values set by code are not sent
 * back.
 */
using System;
using System.Windows.Forms;

using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.GUI.Utils;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
  /// <summary>
  /// Settings dialog for analysis or view <see cref="Instrument.Neuro"/>  instrument.
  /// </summary>
  public partial class NeuroChannelSelectionSettingsDlg : UserControl, IRunnerSettingsDlg
  {
    public NeuroChannelSelectionSettingsViewModel ViewModel { get; }
    public Control Control => this;

    /// <summary>
    /// True only for the duration of Populate; OnRbBestChannelCheckedChanged checks it.
    /// </summary>
    private bool isPopulating = false;

    #region ctor

    public NeuroChannelSelectionSettingsDlg()
    {
      InitializeComponent();

      ViewModel = new NeuroChannelSelectionSettingsViewModel();
      // Populate runs only in response to this event, not from the constructor, so the controls
      // keep their designer defaults until the view model raises it.
      ViewModel.EvtPopulate += OnPopulate;
    }

    /// <summary>
    /// Populates dialog UI with data
    /// </summary>
    /// <param name="sender">Source of the event (the view model)</param>
    /// <param name="e">Arguments for populate event</param>
    private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
    {
      // Populate events for any other instrument leave the controls unchanged.
      if (e.Instrument != enAnalysisInstrument.ChannelSelector)
      {
        return;
      }

      Populate();
    }

    private void Populate()
    {
      isPopulating = true;

      // populate UI with data from view model

      nudMinActiveChannels.WriteUnitValue(ViewModel.GetMinActiveChannelsPerWell(), string.Empty);
      // The amplitude is written with the µV unit and SignalExponent; ProcessNumericUpDownResult
      // reads it back with the same pair so the value round-trips.
      nudMinAmplitude.WriteUnitValue(ViewModel.GetMinSpikeAmplitude(), "µV", ViewModel.SignalExponent);
      nudMinSpikesPerMinute.WriteUnitValue(ViewModel.GetMinSpikesPerMinute(), string.Empty);

      // Replaces the designer maximum of 12 with the view model's limit.
      nudMinActiveChannels.Maximum = ViewModel.MaxActiveChannels;

      cbMinAmplitude.SetChecked(ViewModel.GetUseMinSpikeAmplitude());
      cbMinSpikesPerMinute.SetChecked(ViewModel.GetUseMinSpikesPerMinute());

      cbIncludingPreviousDoses.SetChecked(ViewModel.GetIncludePreviousDoses());
      cbOnlyActiveWells.SetChecked(ViewModel.GetOnlyActiveWells());
      cbAutoUpdateSelection.SetChecked(ViewModel.GetAutoUpdateSelection());

      var channelSelectionType = ViewModel.GetChannelSelectionType();
      // A null selection type clears both radio buttons; the radio handler maps that state back to
      // null.
      if (channelSelectionType == null)
      {
        rbBestChannel.Checked = false;
        rbMultipleChannels.Checked = false;
      }
      else
      {
        rbBestChannel.Checked = channelSelectionType == BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionType.Best;
        rbMultipleChannels.Checked = channelSelectionType == BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionType.AllActive;
      }

      // The combo box is rebuilt on every populate, listing dose labels in the order of
      // ViewModel.Series.
      comboBoxDoseSelection.Items.Clear();
      foreach (InfoDose dose in ViewModel.Series)
      {
        comboBoxDoseSelection.Items.Add(dose.Label);
      }

      comboBoxDoseSelection.SetSelection(ViewModel.GetSelectionForDose());

      // An indeterminate (null) checked state disables the box, the same as unchecked.
      nudMinSpikesPerMinute.Enabled = cbMinSpikesPerMinute.GetChecked() ?? false;
      nudMinAmplitude.Enabled = cbMinAmplitude.GetChecked() ?? false;
      labelMinAmplitudeUnit.Enabled = cbMinAmplitude.GetChecked() ?? false;

      isPopulating = false;
    }

    #endregion

    #region EventHandlers

    /// <summary>
    /// Control, that is being edited right now
    /// </summary>
    private NumericUpDown nudWithUnprocessedKeyPresses = null;

    /// <summary>
    /// Enter or Tab commits the value at once; any other key only records the box, so a value typed
    /// without confirming can still be committed later.
    /// </summary>
    private void OnNumericUpDownKeyPress(object sender, KeyPressEventArgs e)
    {
      if (e.KeyChar == '\r' || e.KeyChar == '\t')
      {
        ProcessNumericUpDownResult(sender);
      }
      else
      {
        // recorded for the case when the user moves away from the control without
        // pressing return
        if (sender is NumericUpDown nud)
        {
          nudWithUnprocessedKeyPresses = nud;
        }
      }
    }

    private void OnNumericUpDownValueChanged(object sender, EventArgs e)
    {
      ProcessNumericUpDownResult(sender);
    }

    /// <summary>
    /// Handles numeric up down controls result when edition is complete
    /// </summary>
    /// <param name="sender">The control that processes new value</param>
    private void ProcessNumericUpDownResult(object sender)
    {
      // Clearing the pending box first means a later ProcessPendingNumericUpDownChanges call does
      // not commit the same box again.
      if (sender == nudWithUnprocessedKeyPresses)
      {
        nudWithUnprocessedKeyPresses = null;
      }

      if (sender is NumericUpDown nud)
      {
        nud.InitializeState();

        if (nud == nudMinActiveChannels)
        {
          // The value read is cast to int?, which drops any fractional part; null stays null.
          ViewModel.ProcessMinActiveChannelsResult((int?)nudMinActiveChannels.ReadValue(string.Empty));
        }
        else if (nud == nudMinAmplitude)
        {
          ViewModel.ProcessMinAmplitudeResult(nudMinAmplitude.ReadValue("µV", ViewModel.SignalExponent));
        }
        else if (nud == nudMinSpikesPerMinute)
        {
          ViewModel.ProcessMinSpikesPerMinuteResult((int?)nudMinSpikesPerMinute.ReadValue(string.Empty));
        }
      }
    }

    private void OnCbMinSpikesPerMinuteCheckedChanged(object sender, EventArgs e)
    {
      var isChecked = cbMinSpikesPerMinute.GetChecked();

      // True enables the box; false or null disables it.
      if (isChecked == true)
      {
        nudMinSpikesPerMinute.Enabled = true;
      }
      else {
        nudMinSpikesPerMinute.Enabled = false;
      }

      // The checked state is sent as read, so null is passed through as null.
      ViewModel.ProcessUseMinSpikesPerMinuteResult(isChecked);

    }
    
    private void OnCbMinAmplitudeCheckedChanged(object sender, EventArgs e)
    {

      var isChecked = cbMinAmplitude.GetChecked();

      if (isChecked == true)
      {
        labelMinAmplitudeUnit.Enabled = true;
        nudMinAmplitude.Enabled = true;
      }
      else
      {
        labelMinAmplitudeUnit.Enabled = false;
        nudMinAmplitude.Enabled = false;
      }

      ViewModel.ProcessUseMinAmplitudeResult(isChecked);

    }
    
    private void OnCbIncludingPreviousDosesCheckedChanged(object sender, EventArgs e)
    {
      ViewModel.ProcessIncludePreviousDosesResult(cbIncludingPreviousDoses.GetChecked());
    }
    
    private void OnCbOnlyActiveWellsCheckedChanged(object sender, EventArgs e)
    {
      ViewModel.ProcessOnlyActiveWellsResult(cbOnlyActiveWells.GetChecked());
    }

    private void OnCbAutoUpdateSelectionCheckedChanged(object sender, EventArgs e)
    {
      ViewModel.ProcessAutoUpdateSelectionResult(cbAutoUpdateSelection.GetChecked());
    }

    private void OnRbBestChannelCheckedChanged(object sender, EventArgs e)
    {
      // Both radio buttons share this handler, so it can run once per button on a single change;
      // each call reports the current pair.
      if (isPopulating)
      {
        // if automatically checked changed by code and not by UI action , 
        // do not process result
        return;
      }

      // With neither button checked, the selection type is reported as null.
      if (!rbBestChannel.Checked && !rbMultipleChannels.Checked)
      {
        ViewModel.ProcessChannelSelectionTypeResult(null);
        return;
      }

      // If both buttons read as checked, Best takes precedence.
      var channelSelectionType = rbBestChannel.Checked
        ? BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionType.Best
        : BaseOfflineChannelSelectionAlgorithmSettings.enChannelSelectionType.AllActive;

      ViewModel.ProcessChannelSelectionTypeResult(channelSelectionType);

    }

    private void OnComboBoxDoseSelectionSelectedIndexChanged(object sender, EventArgs e)
    {
      // Sends the combo's current selection, not the sender's, to the view model.
      ViewModel.ProcessDoseSelectionResult(comboBoxDoseSelection.GetSelection());
    }
    
    #endregion

    /// <summary>
    /// Checks if this control has some numric up down controls with unprocessed key presses and processes
    /// them if found
    /// </summary>
    public void ProcessPendingNumericUpDownChanges()
    {
      // Commits a box whose typed text was never confirmed with Enter, Tab or a value change; with
      // no such box, nothing is sent.
      if (nudWithUnprocessedKeyPresses != null)
      {
        ProcessNumericUpDownResult(nudWithUnprocessedKeyPresses);
      }
    }
  }
}
