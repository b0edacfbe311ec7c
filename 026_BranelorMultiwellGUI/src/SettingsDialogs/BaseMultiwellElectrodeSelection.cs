using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.GUI.Properties;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
  /// <summary>
  /// Provides a GUI for a multiwell's electrode selection. Can be a subpanel in a larger GUI or shown in a dialog.
  /// </summary>
  public abstract class BaseMultiwellElectrodeSelection : UserControl
  {
    /// <summary>
    /// Type of electrode selection. Recording electrodes only get applied to the recording stream, whereas stimulation electrodes can get applied to both stimulation and recording streams.
    /// </summary>
    public enum enElectrodeType
    {
      /// <summary>
      /// Recording electrode selection
      /// </summary>
      Recording,
      /// <summary>
      /// Stimulation electrode selection
      /// </summary>
      Stimulation
    }
    /// <summary>
    /// Gets the electrode selection type of this instance.
    /// </summary>
    public enElectrodeType ElectrodeType { get; protected set; }

    /// <summary>
    /// Contains a list of well indices that cannot be selected in this panel.
    /// </summary>
    public List<int> DisabledWells { get; protected set; }
    /// <summary>
    /// Gets the electrode selection of all wells, mapped to the well identifier. The Key of the inner dictionary, referes to the the electrode selection group identifier.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Dictionary<WellIdentifier, Dictionary<int, List<InfoElectrode>>> SelectedElectrodes { get; protected set; }
    /// <summary>
    /// Gets the multiselect state of selection panel. Multiple electrodes can be selected if true only.
    /// </summary>
    public bool MultiSelect 
    { 
      get
      {
        return electrodeSelection.MultiSelect;
      }
      set
      {
        electrodeSelection.MultiSelect = value;
      }
    }
    /// <summary>
    /// Gets or sets the selected electrode group where the user can select electrodes.
    /// </summary>
    public int SelectedGroup 
    { 
      get
      {
        return electrodeSelection.SelectedGroup;
      }
      set
      {
        electrodeSelection.SelectedGroup = value;
      }
    }
    /// <summary>
    /// Gets or sets the button select all visible state.
    /// </summary>
    public bool ButtonSelectAllVisible 
    {
      get
      {
        return buttonSelectAllVisible;
      }
      set
      {
        buttonSelectAllVisible = value;
        SetButtonSelectAllVisibleState(buttonSelectAllVisible);
      }
    }
    /// <summary>
    /// Gets or sets the visibilty of the electrode group buttons.
    /// </summary>
    public bool GroupButtonsVisible
    {
      get
      {
        return groupButtonsVisible;
      }
      set
      {
        groupButtonsVisible = value;
        SetGroupButtonsVisible(groupButtonsVisible);
      }
    }
    /// <summary>
    /// Gets or sets the enabled state of the electrode group buttons.
    /// </summary>
    public bool GroupButtonsEnabled
    {
      get
      {
        return groupButtonsEnabled;
      }
      set
      {
        groupButtonsEnabled = value;
        SetGroupButtonsEnabled(groupButtonsEnabled);
      }
    }
    /// <summary>
    /// Gets or sets the visibility of the clear group button.
    /// </summary>
    public bool ClearSelectedGroupButtonVisible
    {
      get
      {
        return clearSelectedGroupButtonVisible;
      }
      set
      {
        // The value is only stored here. It takes effect when the second electrode group is
        // registered.
        clearSelectedGroupButtonVisible = value;
      }
    }

    /// <summary>
    /// Gets the selected well of this instance.
    /// </summary>
    public WellIdentifier SelectedWell
    {
      get
      {
        return selectedWell;
      }
    }

    /// <summary>
    /// The selected well shown.
    /// </summary>
    protected WellIdentifier selectedWell;
    /// <summary>
    /// The edge length of the electrode layout map in pixels.
    /// </summary>
    protected int layoutMapSize;    

    /// <summary>
    /// Provides the electrode selection GUI.
    /// </summary>
    protected ElectrodeSelection electrodeSelection;
    /// <summary>
    /// Contains history of user edits to electrode selection. Makes Undo/Redo possible.
    /// </summary>
    protected UndoRedo history;
    /// <summary>
    /// Creates an electrode layout map.
    /// </summary>
    protected ElectrodeLayoutMapCreator layoutMapCreator;
    /// <summary>
    /// Backing locical value for button selection visibility;
    /// </summary>
    bool buttonSelectAllVisible;

    #region Fields

    /// <summary>
    /// Backing logical value for group buttons visibility;
    /// </summary>
    bool groupButtonsVisible;

    /// <summary>
    /// Backing logical value for group buttons enabled state;
    /// </summary>
    bool groupButtonsEnabled;

    /// <summary>
    /// Backing logical value for clear group button visibility;
    /// </summary>
    bool clearSelectedGroupButtonVisible;
    /// <summary>
    /// Defines which electrode is a representation of an ROI.
    /// </summary>
    protected Dictionary<WellIdentifier, List<int>> representativeChannels;

    /// <summary>
    /// Indicates whether selection changes are made by the user and should be recorded for undo/redo.
    /// </summary>
    protected bool userInput = true;

    #endregion

    #region Methods

    /// <summary>
    /// Sets the electrode selection of the specifed well. Note that if a well does not contain the electrode making it impossible to fulfil the user request the selection is adjusted to meet the current state of the data source.
    /// </summary>
    /// <param name="well">The well identifier.</param>
    /// <param name="elecs">The electrode selection.</param>
    public virtual void SetSelectedElectrodes(WellIdentifier well, Dictionary<int, List<InfoElectrode>> elecs)
    {
      // Update User Selection //
      SelectedElectrodes[well] = new Dictionary<int, List<InfoElectrode>>();
      // The lists are copied so later edits to the caller's lists do not change the stored
      // selection. The electrode objects themselves are shared.
      foreach (int key in elecs.Keys)
      {
        SelectedElectrodes[well].Add(key, new List<InfoElectrode>());
        foreach (InfoElectrode elec in elecs[key])
        {
          SelectedElectrodes[well][key].Add(elec);
        }
      }
      // Subscribers are notified before the map is redrawn.
      SignalSelection();
      // Draw the new Layout //
      DrawLayoutForWell(well);
    }

    /// <summary>
    /// Selects the specified well and adjusts the electrode selection GUI to reflect the specified electrode selection.
    /// </summary>
    /// <param name="well">The well identifier.</param>
    /// <param name="electrodeList">The list of electrodes on the well.</param>
    /// <param name="selected">The selection for this well.</param>
    /// <param name="isUserInput">True is the selection is made by the user, false if it is caused through programm logic, eg.: ClearGroup</param>
    public void SelectWellAndElectrodes(WellIdentifier well, List<InfoElectrode> electrodeList, Dictionary<int, List<InfoElectrode>> selected, bool isUserInput = true)
    {
      // While this flag is false, OnElectrodeSelected ignores selection events raised by the
      // control, so they are not recorded. After the call the flag is set back to true.
      if(!isUserInput)
      {
        userInput = false;
      }

      // Make the changes the to selection panel //
      electrodeSelection.SelectedElectrodes = selected;
      electrodeSelection.SelectWell(well, electrodeList);
      selectedWell = well;
      groupBoxElectrode.Text = "Well " + GetWellInfo(selectedWell).Label;

      if (!isUserInput)
      {
        userInput = true;
      }
    }

    /// <summary>
    /// Clears the selection history.
    /// </summary>
    public void ClearHistory()
    {
      // history may still be null if a derived class has not created it yet.
      if(history != null)
      {
        history.Clear();
        UpdateUndoRedoButtons();
      }
    }

    /// <summary>
    /// Adds an electrode group to the state, color and button collections.
    /// </summary>
    public void SetElectrodeGroup(int groupID, Color groupColor, string label, string toolTip)
    {
      SetElectrodeGroup(groupID, groupColor);
      SetToolStripButtonForGroup(groupID, groupColor, null, label, toolTip);
    }

    /// <summary>
    /// Adds an electrode group to the state, color and button collections.
    /// </summary>
    public void SetElectrodeGroup(int groupID, Color groupColor, Image image, string toolTip)
    {
      SetElectrodeGroup(groupID, groupColor);
      SetToolStripButtonForGroup(groupID, groupColor, image, "", toolTip);
    }

    /// <summary>
    /// Adds an electrode group to the state and color collections.
    /// </summary>
    void SetElectrodeGroup(int groupID, Color groupColor)
    {
      electrodeSelection.SetGroup(groupID, groupColor);

      // This runs before the button for this group is added, so a count of one means a second
      // group is being registered, or the single existing group is set again. From then on the
      // separator and clear button are shown. The clear button appears only if
      // ClearSelectedGroupButtonVisible is true at that moment.
      if (groupButtons.Count == 1)
      {
        toolStripSeparator3.Visible = true;
        toolStripButtonClearSelectedGroup.Visible = clearSelectedGroupButtonVisible;
        toolStripButtonClearSelectedGroup.ToolTipText = "Clear Electrode Selection for selected Stimulator";
      }
    }

    /// <summary>
    /// Adds an electrode group toolstrip button to the button collection.
    /// </summary>
    void SetToolStripButtonForGroup(int groupID, Color groupColor, Image image, string label, string toolTip)
    {
      if (!groupButtons.ContainsKey(groupID))
      {
        ToolStripButton button = new ToolStripButton();
        button.Text = label;
        button.ToolTipText = toolTip;
        button.Tag = groupID;
        button.AutoSize = true;
        button.Size = new Size(24, 24);
        button.Image = image;
        button.ImageScaling = ToolStripItemImageScaling.None;
        button.TextAlign = ContentAlignment.MiddleCenter;
        button.Visible = groupButtonsVisible;

        // Workaround for non transparent image TextAlign
        if(image == null && !string.IsNullOrEmpty(label))
        {
          button.TextImageRelation = TextImageRelation.TextBeforeImage;
          button.ForeColor = groupColor;
          button.Font = new Font(button.Font.FontFamily, 16, FontStyle.Bold);
        }
        else if(image != null && string.IsNullOrEmpty(label))
        {
          button.TextImageRelation = TextImageRelation.ImageBeforeText;
        }
        else
        {
          button.TextImageRelation = TextImageRelation.Overlay;
          button.ForeColor = groupColor;
          button.Font = new Font(button.Font.FontFamily, 16, FontStyle.Bold);
        }

        button.Click += OnGroupButtonClick;

        // The first group's button is checked but hidden, so with a single group no group button
        // is shown. When the second group arrives, the first button is made visible.
        if (groupButtons.Count == 0)
        {
          button.Checked = true;
          button.Visible = false;
        }
        else if(groupButtons.Count == 1 && groupButtonsVisible)
        {
          groupButtons.Values.First().Visible = true;
        }

        // All group buttons are removed and re-added so their order follows
        // GetToolbarGroupButtonSequence instead of registration order. They always end up after
        // the fixed toolbar items.
        foreach (ToolStripButton groupButton in groupButtons.Values)
        {
          toolStrip1.Items.Remove(groupButton);
        }

        groupButtons.Add(groupID, button);

        var groupIds = GetToolbarGroupButtonSequence(groupButtons.Keys.ToList());
        foreach (var id in groupIds)
        {
          toolStrip1.Items.Add(groupButtons[id]);
        }
      }
      else
      {
        // An existing button only gets a new colour, text, tool tip and image. Its font,
        // text-image relation and visibility stay as first set.
        groupButtons[groupID].ForeColor = groupColor;
        groupButtons[groupID].Text = label;
        groupButtons[groupID].ToolTipText = toolTip;
        groupButtons[groupID].Image = image;
      }
    }

    /// <summary>
    /// Provides a method to sort toolbar buttons. Predefined sequence is descending order.
    /// </summary>
    /// <param name="groupIDs">The group identifiers of the electrode groups in no particular order.</param>
    /// <returns></returns>
    protected virtual List<int> GetToolbarGroupButtonSequence(List<int> groupIDs)
    {
      // A copy is sorted so the caller's list keeps its order. Example: {1, 3, 0} gives {3, 1, 0}.
      var buttonSequence = groupIDs.ToList();
      buttonSequence.Sort();
      buttonSequence.Reverse();
      return buttonSequence;
    }

    /// <summary>
    /// Raises the SetSelectedGroup event for the selected electrode group button.
    /// </summary>
    void OnGroupButtonClick(object sender, EventArgs e)
    {
      SetSelectedGroup((int)((ToolStripButton)sender).Tag);
    }
    
    /// <summary>
    /// Sets the selected group to the specified value.
    /// </summary>
    /// <param name="groupID">The group identifier.</param>
    public virtual void SetSelectedGroup(int groupID)
    {
      SelectedGroup = groupID;
      // Make sure exactly one toolbutton is checked for all times //
      foreach (ToolStripButton button in groupButtons.Values)
      {
        // The Tag holds the boxed group ID set when the button was created. Exactly one button
        // stays checked, or none if groupID has no button.
        if ((int)button.Tag == groupID)
        {
          button.Checked = true;
        }
        else
        {
          button.Checked = false;
        }
      }
    }
    
    /// <summary>
    /// Shows or hides the specified electrode group depending on the visibility state specified.
    /// </summary>
    /// <param name="groupID">The group identifier.</param>
    /// <param name="visible">The visiblity state. True for visibilty, false for hide.</param>
    public void SetGroupVisibility(int groupID, bool visible)
    {
      if (groupButtons.ContainsKey(groupID))
      {
        groupButtons[groupID].Visible = visible;
        // Hiding a group also clears its electrodes in every well, and that clearing is recorded
        // as one undo step.
        if (visible == false)
        {
          ClearGroup(groupID);
        }
      }
    }

    /// <summary>
    /// Handles the event of a change in electrode selection. The method also records the selection change for undo/redo.
    /// </summary>
    void OnElectrodeSelected(object sender, ElectrodeSelection.ElectrodeSelectionEventArgs e)
    {
      // Programmatic changes such as undo, redo, apply, clear and representative selection set
      // userInput to false. Their selection events then create no history entry and do not update
      // SelectedElectrodes here, because those paths update the data themselves.
      if (userInput)
      {
        // Get the old state prior to this user change //
        var newSelection = new Dictionary<int, List<InfoElectrode>>();
        // The lists are copied so the stored command does not share lists with the event
        // arguments.
        foreach (var key in e.Electrodes.Keys)
        {
          newSelection.Add(key, new List<InfoElectrode>());
          foreach (var elec in e.Electrodes[key])
          {
            newSelection[key].Add(elec);
          }
        }

        // This copy must be taken before SetSelectedElectrodes below, which replaces the well's
        // entry in SelectedElectrodes; after that the old state is gone. The well must already
        // have an entry, or the lookup throws KeyNotFoundException.
        var oldSelection = new Dictionary<int, List<InfoElectrode>>();
        foreach (int key in SelectedElectrodes[e.WellIdentifier].Keys)
        {
          oldSelection.Add(key, new List<InfoElectrode>());
          foreach (InfoElectrode elec in SelectedElectrodes[e.WellIdentifier][key])
          {
            oldSelection[key].Add(elec);
          }
        }

        // Create new Command //
        ElectrodeSelectionCommand command = new ElectrodeSelectionCommand();
        command.MultiwellElectrodePanel = this;
        command.SelectedBefore = oldSelection;
        command.SelectedAfter = newSelection;
        command.Well = e.WellIdentifier;
        command.SelectionPanel = electrodeSelection;

        // Make the user changes on the control visualization //
        SetSelectedElectrodes(e.WellIdentifier, newSelection);

        // Save this change in the undo/redo stack //
        history.Insert(command);
        UpdateUndoRedoButtons();
      }
    }

    /// <summary>
    /// Draws the selection layout for the specified well.
    /// </summary>
    /// <param name="wellID">The well identifier.</param>
    protected void DrawLayoutForWell(WellIdentifier wellID)
    {
      // Nothing is drawn while the map size is zero.
      if (layoutMapSize == 0)
      {
        return;
      }

      // Draw layout on map control // 
      InfoWell info = GetWellInfo(wellID);
      layoutMapCreator.ID = info.ID;
      layoutMapCreator.Well = info;
      layoutMapCreator.BackColor = Color.Transparent;
      layoutMapCreator.Size = new Size(layoutMapSize, layoutMapSize);

      layoutMapCreator.ElectrodeFillColors.Clear();
      // Every electrode of the matching type starts as not selected, and selected ones are then
      // coloured by group. An electrode in several groups takes the colour of the group enumerated
      // last. ColorSelected must have an entry for every group key.
      foreach (InfoElectrode elec in ElectrodeType == enElectrodeType.Stimulation ? info.StimulationElectrodes : info.RecordingElectrodes)
      {
        layoutMapCreator.ElectrodeFillColors.Add(elec, electrodeSelection.ColorNotSelected);
      }

      foreach (int key in SelectedElectrodes[wellID].Keys)
      {
        // Null placeholders in a group are skipped.
        foreach (InfoElectrode elec in SelectedElectrodes[wellID][key].Where(x => x != null))
        {
          layoutMapCreator.ElectrodeFillColors[elec] = electrodeSelection.ColorSelected[key];
        }
      }

      SetActivityMap(wellID, layoutMapCreator.CreateBitmap());
    }
    #endregion

    #region ToolStrip Event Handlers

    /// <summary>
    /// Handles the event for the undo button.
    /// </summary>
    void OnToolStripButtonUndoClick(object sender, EventArgs e)
    {
      // userInput is lowered while the command replays, so any selection event it raises is not
      // recorded as a new history entry.
      userInput = false;
      history.Undo();
      UpdateUndoRedoButtons();
      userInput = true;
    }

    /// <summary>
    /// Updates the undo and redo toolbar buttons to be enabled or disabled by the state of the undo/redo stack.
    /// </summary>
    protected void UpdateUndoRedoButtons()
    {
      // This is also called from non-UI threads; Invoke runs it on the UI thread and waits.
      if (this.InvokeRequired)
      {
        Invoke(new DelegateUpdate(UpdateUndoRedoButtons), new object[] { });
        return;
      }

      // Set the undo and redo buttons according to the state of the command history //
      toolStripButtonRedo.Enabled = history.CanRedo();
      toolStripButtonUndo.Enabled = history.CanUndo();
    }

    /// <summary>
    /// Handles the event for the redo button.
    /// </summary>
    void OnToolStripButtonRedoClick(object sender, EventArgs e)
    {
      // Lowered for the same reason as in undo.
      userInput = false;
      history.Redo();
      UpdateUndoRedoButtons();
      userInput = true;
    }

    /// <summary>
    /// Handles the event of applying the electrode selection for the selected wells with the same compound.
    /// </summary>
    void OnToolStripButtonApplyCompoundClick(object sender, EventArgs e)
    {
      // The labels are captured before any well is changed, because copying to the shown well
      // replaces the selection control's electrodes. Without this snapshot, later wells in the
      // loop would copy the already adjusted selection.
      var labels = GetSelectedLabels();
      List<WellIdentifier> sameCompoundWells = GetWellsWithSameCompound(selectedWell);

      // Individual well changes are not recorded. They are collected and inserted below as one
      // MultiCommand, so a single undo reverts the whole apply.
      userInput = false;
      List<ICommand> commands = new List<ICommand>();
      foreach (WellIdentifier well in sameCompoundWells)
      {
        ElectrodeSelectionCommand command = CopyCurrentElectrodeSelection(well, labels);
        commands.Add(command);
      }
      userInput = true;

      MultiCommand multiCommand = new MultiCommand(commands);
      history.Insert(multiCommand);
      UpdateUndoRedoButtons();
    }

    /// <summary>
    /// Handles the event of applying the electrode selection for all wells.
    /// </summary>
    void OnToolStripButtonApplyAllClick(object sender, EventArgs e)
    {
      var labels = GetSelectedLabels();

      userInput = false;
      List<ICommand> commands = new List<ICommand>();
      // The keys are copied first because SetSelectedElectrodes assigns SelectedElectrodes[well]
      // inside the loop, and changing a Dictionary while enumerating its Keys throws
      // InvalidOperationException.
      foreach(var well in SelectedElectrodes.Keys.ToList())
      {
        ElectrodeSelectionCommand command = CopyCurrentElectrodeSelection(well, labels);
        commands.Add(command);
      }

      userInput = true;

      MultiCommand multiCommand = new MultiCommand(commands);
      history.Insert(multiCommand);
      UpdateUndoRedoButtons();
    }

    /// <summary>
    /// Gets a snopshot of the selected electrodes and returns it as a dictionary of Group ID and selected channel labels.
    /// </summary>
    Dictionary<int, List<string>> GetSelectedLabels()
    {
      // A group with no electrodes maps to an empty list, and labels keep the selection order.
      Dictionary<int, List<string>> labels = new Dictionary<int, List<string>>();
      foreach (int key in electrodeSelection.SelectedElectrodes.Keys)
      {
        labels.Add(key, new List<string>());
        foreach (InfoElectrode elec in electrodeSelection.SelectedElectrodes[key])
        {
          labels[key].Add(elec.Label);
        }
      }
      return labels;
    }
    
    /// <summary>
    /// Copies the specified electrode selection from a snapshot.
    /// </summary>
    /// <param name="wellID">The well identifier.</param>
    /// <param name="selectedLabels">The snapshot of the electrode selection represented as dictionary of Group ID and electrode selection labels.</param>
    ElectrodeSelectionCommand CopyCurrentElectrodeSelection(WellIdentifier wellID, Dictionary<int, List<string>> selectedLabels)
    {
      InfoWell info = GetWellInfo(wellID);
      var layout = (ElectrodeType == enElectrodeType.Stimulation ? info.StimulationElectrodes : info.RecordingElectrodes);
      
      var newElectrodes = new Dictionary<int, List<InfoElectrode>>();
      foreach (int key in selectedLabels.Keys)
      {
        // Find any new electrode that matches the labels in the old electrode selection //
        newElectrodes.Add(key, new List<InfoElectrode>());
        foreach (var elec in layout)
        {
          // Matching is by label because each well has its own InfoElectrode objects. Labels
          // missing in the target well are dropped, and a group with no match becomes an empty
          // list. Groups that the target well had but the snapshot lacks are removed, because the
          // whole dictionary is replaced. Example: snapshot group 1 = {"12","13"} on a well that
          // has only "12" gives group 1 = {"12"}.
          if (selectedLabels[key].Contains(elec.Label))
          {
            newElectrodes[key].Add(elec);
          }
        }
      }

      // Record a copy of the old electrode selection for the undo command //
      Dictionary<int, List<InfoElectrode>> oldElectrodes = new Dictionary<int, List<InfoElectrode>>();
      foreach (int key in SelectedElectrodes[wellID].Keys)
      {
        oldElectrodes.Add(key, new List<InfoElectrode>());
        foreach (InfoElectrode elec in SelectedElectrodes[wellID][key])
        {
          oldElectrodes[key].Add(elec);
        }
      }

      // Create the command //
      ElectrodeSelectionCommand command = new ElectrodeSelectionCommand();
      command.SelectedAfter = newElectrodes;
      command.SelectedBefore = oldElectrodes;
      command.MultiwellElectrodePanel = this;
      command.SelectionPanel = electrodeSelection;
      command.Well = wellID;

      // Make the change already to the GUI and data structures //
      SetSelectedElectrodes(wellID, newElectrodes);
      // The selection control only shows the selected well, so only that well's view is updated.
      if (wellID == selectedWell)
      {
        electrodeSelection.SelectedElectrodes = newElectrodes;
      }


      return command;
    }

    /// <summary>
    /// Builds the command that replaces the well's selection with its representative channels in
    /// the given group. All other groups are removed from the well. A well without representative
    /// channels gets an empty group. The change is applied at once; the returned command serves
    /// undo and redo.
    /// </summary>
    ElectrodeSelectionCommand SelectRepresentativeChannel(WellIdentifier wellID, int group)
    {
      InfoWell info = GetWellInfo(wellID);
      var layout = (ElectrodeType == enElectrodeType.Stimulation ? info.StimulationElectrodes : info.RecordingElectrodes);

      var newElectrodes = new Dictionary<int, List<InfoElectrode>>();
      newElectrodes.Add(group, new List<InfoElectrode>());

      if (representativeChannels.ContainsKey(wellID) && representativeChannels[wellID].Count > 0)
      {
        // Find the electrodes of the representative channels //
        foreach (var ch in representativeChannels[wellID])
        {
          // First throws InvalidOperationException if a representative channel ID is not in the
          // well's layout.
          newElectrodes[group].Add(layout.First(x => x.ChannelID == ch));
        }
      }

      // Record a copy of the old electrode selection for the undo command //
      Dictionary<int, List<InfoElectrode>> oldElectrodes = new Dictionary<int, List<InfoElectrode>>();
      foreach (int key in SelectedElectrodes[wellID].Keys)
      {
        oldElectrodes.Add(key, new List<InfoElectrode>());
        foreach (InfoElectrode elec in SelectedElectrodes[wellID][key])
        {
          oldElectrodes[key].Add(elec);
        }
      }

      // Create the command //
      ElectrodeSelectionCommand command = new ElectrodeSelectionCommand();
      command.SelectedAfter = newElectrodes;
      command.SelectedBefore = oldElectrodes;
      command.MultiwellElectrodePanel = this;
      command.SelectionPanel = electrodeSelection;
      command.Well = wellID;

      // Make the change already to the GUI and data structures //
      SetSelectedElectrodes(wellID, newElectrodes);
      if (wellID == selectedWell)
      {
        electrodeSelection.SelectedElectrodes = newElectrodes;
      }

      return command;
    }

    /// <summary>
    /// Handles the deselect all electrodes button event. All electrodes of the shown well get deselected by the selection control.
    /// </summary>
    void OnToolStripButtonDeselectAllClick(object sender, EventArgs e)
    {
      electrodeSelection.DeselectAllElectrodes();      
    }

    /// <summary>
    /// Handles the select all electrodes button event. All electrodes of the shown well get selected by the selection control.
    /// </summary>
    void OnToolStripButtonSelectAllClick(object sender, EventArgs e)
    {
      electrodeSelection.SelectAllElectrodes();
    }

    /// <summary>
    /// Handles the event of selecting representative channels for the not selected wells. The command will be applied to all wells to mimic the well explorer plate identical behaviour.
    /// </summary>
    void OnToolStripButtonSelectRepresentativeClick(object sender, EventArgs e)
    {
      // This runs while userInput is still true, so any selection event it raises is handled as a
      // user edit before the batch below.
      electrodeSelection.DeselectAllElectrodes();

      var commands = new List<ICommand>();
      userInput = false;
      // The keys are copied for the same reason as above. The group used for every well is the
      // first group key of the shown well, so this throws when the shown well has no groups.
      foreach (var well in SelectedElectrodes.Keys.ToList())
      {
        // Use well group only since well detail selection is not implemented
        ElectrodeSelectionCommand command = SelectRepresentativeChannel(well, SelectedElectrodes[selectedWell].Keys.First()); 
        commands.Add(command);
      }

      userInput = true;

      MultiCommand multiCommand = new MultiCommand(commands);
      history.Insert(multiCommand);
      UpdateUndoRedoButtons();
    }

    /// <summary>
    /// Handles the event of clearing the selection for the selected stimulation electrode stream. The commands will be applied to every well to mimic the well explorer plate behaviour.
    /// </summary>
    void OnToolStripButtonClearSelectedGroupClick(object sender, EventArgs e)
    {
      ClearGroup(SelectedGroup);
    }
    
    /// <summary>
    /// Clears the specified electrode group from all electrode selections.
    /// </summary>
    /// <param name="groupID">The group ID.</param>
    private void ClearGroup(int groupID)
    {
      userInput = false;
      List<ICommand> commands = new List<ICommand>();

      // Copied to a list for the same reason as in apply-to-all: SetSelectedElectrodes writes back
      // into SelectedElectrodes while the loop runs.
      foreach (WellIdentifier well in SelectedElectrodes.Keys.ToList())
      {
        // Wells without the group are skipped and produce no command. If no well has the group, an
        // empty MultiCommand is still inserted.
        if (SelectedElectrodes[well].ContainsKey(groupID))
        {
          InfoWell info = GetWellInfo(well);
          List<InfoElectrode> layout = (ElectrodeType == enElectrodeType.Stimulation ? info.StimulationElectrodes : info.RecordingElectrodes);

          // Get a copy of the old electrode selection //
          Dictionary<int, List<InfoElectrode>> oldElectrodes = new Dictionary<int, List<InfoElectrode>>();
          foreach (int key in SelectedElectrodes[well].Keys)
          {
            oldElectrodes.Add(key, new List<InfoElectrode>());
            // Null entries are left out of the undo state.
            foreach (InfoElectrode elec in SelectedElectrodes[well][key].Where(x => x != null))
            {
              oldElectrodes[key].Add(elec);
            }
          }

          // Adjust the current selection on all wells //
          SelectedElectrodes[well][groupID].Clear();

          // The new selection is rebuilt in layout order and keeps only electrodes present in the
          // well's layout. This drops nulls, and each layout electrode is added at most once.
          // Example: group 2 = {E5, E3, E5} with layout E1..E8 gives {E3, E5}.
          Dictionary<int, List<InfoElectrode>> currentElectrodes = new Dictionary<int, List<InfoElectrode>>();
          foreach (int key in SelectedElectrodes[well].Keys)
          {
            currentElectrodes.Add(key, new List<InfoElectrode>());
            foreach (InfoElectrode elec in layout)
            {
              if (SelectedElectrodes[well][key].Contains(elec))
              {
                currentElectrodes[key].Add(elec);
              }
            }
          }

          // Create the command and add it to the collection of command to be undone/redone //
          ElectrodeSelectionCommand command = new ElectrodeSelectionCommand();
          command.SelectedAfter = currentElectrodes;
          command.SelectedBefore = oldElectrodes;
          command.MultiwellElectrodePanel = this;
          command.SelectionPanel = electrodeSelection;
          command.Well = well;
          commands.Add(command);

          // Make the change already to the GUI and data structures //
          SetSelectedElectrodes(well, currentElectrodes);
          if (well == selectedWell)
          {
            electrodeSelection.SelectedElectrodes = currentElectrodes;
          }
        }
      }
      userInput = true;

      // Finalize the user command and updates the undo/redo buttons //
      MultiCommand multiCommand = new MultiCommand(commands);
      history.Insert(multiCommand);
      UpdateUndoRedoButtons();
    }
    #endregion

    #region ToolStrip State Handling

    /// <summary>
    /// Provides a common method end state setting method for the select all button.
    /// </summary>
    /// <param name="state">The new state of the toolstrip button.</param>
    private void SetButtonSelectAllVisibleState(bool state)
    {
      if(this.InvokeRequired)
      {
        // BeginInvoke does not wait, so the buttons may change after the property setter has
        // returned.
        BeginInvoke(new DelegateSetState(SetButtonSelectAllVisibleState), new object[] { state });
        return;
      }

      toolStripSeparator2.Visible = state;
      toolStripButtonDeselectAll.Visible = state;
      toolStripButtonSelectAll.Visible = state;
      toolStripButtonSelectRepresentative.Visible = state;
    }

    #endregion

    /// <summary>
    /// Provides a virtual empty stub for the Well Color method.
    /// </summary>
    /// <param name="wells">The wells that should be colord. Wells do not exist for MultiwellMea devices that only use plates without wells.</param>
    /// <param name="color">The coloring of the specified well.</param>
    public virtual void SetWellColors(List<WellIdentifier> wells, Color color)
    {
      
    }

    /// <summary>
    /// Abstract method to lookup all the wells with the same compoud.
    /// </summary>
    /// <param name="well">Well identifier.</param>
    protected abstract List<WellIdentifier> GetWellsWithSameCompound(WellIdentifier well);

    /// <summary>
    /// Abstract method for accessing the wells well information.
    /// </summary>
    /// <param name="well">The wells identifier.</param>
    protected abstract InfoWell GetWellInfo(WellIdentifier well);

    /// <summary>
    /// Abstract method for drawing an activity map for the specified well.
    /// </summary>
    /// <param name="well">The well identifier.</param>
    /// <param name="bm">The activity map for the specified well.</param>
    protected abstract void SetActivityMap(WellIdentifier well, Bitmap bm);

    
    /// <summary>
    /// Shows or hides all electrode group buttons.
    /// </summary>
    /// <param name="visible">The visibility state of the group buttons.</param>
    private void SetGroupButtonsVisible(bool visible)
    {
      if(this.InvokeRequired)
      {
        Invoke(new DelegateSetState(SetGroupButtonsVisible), new object[] { visible });
        return;
      }

      foreach (var button in groupButtons.Values)
      {
        button.Visible = visible;
      }
    }

    /// <summary>
    /// Enables or disables all electrode group buttons and unchecks them.
    /// </summary>
    private void SetGroupButtonsEnabled(bool enable)
    {
      if (this.InvokeRequired)
      {
        Invoke(new DelegateSetState(SetGroupButtonsEnabled), new object[] { enable });
        return;
      }

      // Every button is unchecked, so no group appears selected until SetSelectedGroup runs again.
      foreach (var button in groupButtons.Values)
      {
        button.Enabled = enable;
        button.Checked = false;
      }
    }

    /// <summary>
    /// Sets the visibility state of the Clear Selected Group Button
    /// </summary>
    private void SetClearSelectedGroupButtonVisible(bool visible)
    {
      if (this.InvokeRequired)
      {
        Invoke(new DelegateSetState(SetClearSelectedGroupButtonVisible), new object[] { visible });
        return;
      }

      toolStripButtonClearSelectedGroup.Visible = visible;
    }

    /// <summary>
    /// Adds a tostrip item to the toolstrip.
    /// </summary>
    /// <param name="item">The toolstrip item.</param>
    protected void AddToolStripItem(ToolStripItem item)
    {
      toolStrip1.Items.Add(item);
    }

    /// <summary>
    /// Enables or disables the specified toolstrip button.
    /// </summary>
    /// <param name="group">The group identifier.</param>
    /// <param name="enable">A logical value indicating if the button should be enabled or disabled.</param>
    protected void EnableToolStripButton(int group, bool enable)
    {
      if(this.InvokeRequired)
      {
        Invoke(new DelegateEnableButton(EnableToolStripButton), new object[] { group, enable });
        return;
      }

      if(groupButtons.ContainsKey(group))
      {
        groupButtons[group].Enabled = enable;
      }
    }

    #region Toolbar Buttons Dynamically Added

    /// <summary>
    /// Maps the electrode group identifiers to their toolstrip buttons.
    /// </summary>
    Dictionary<int, ToolStripButton> groupButtons = new Dictionary<int, ToolStripButton>();

    #endregion

    #region Events

    /// <summary>
    /// Raised when the electrode selection values are changed either by the user or by any operation,e.g., Clear group, Undo, Redo, etc.
    /// </summary>
    public event EventHandler<EventArgs> EvtSelection;
    /// <summary>
    /// Provides a method to raise the electrode selection change event.
    /// </summary>
    protected void SignalSelection()
    {
      if (EvtSelection != null)
      {
        EvtSelection(this, new EventArgs());
      }
    }

    #endregion

    #region UI Creation

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    private ToolStrip toolStrip1;
    private ToolStripButton toolStripButtonUndo;
    private ToolStripButton toolStripButtonRedo;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripButton toolStripButtonApplyCompound;
    private ToolStripButton toolStripButtonApplyAll;
    private TableLayoutPanel tableLayoutPanelOuter;
    private TableLayoutPanel tableLayoutPanelInner;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripButton toolStripButtonDeselectAll;
    private ToolStripButton toolStripButtonSelectAll;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripButton toolStripButtonClearSelectedGroup;
    protected GroupBox groupBoxWell;
    protected GroupBox groupBoxElectrode;
    private ToolStripButton toolStripButtonSelectRepresentative;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the toolstrip, the layout panels and the group boxes of this control.
    /// </summary>
    private void InitializeComponent()
    {
      this.toolStrip1 = new ToolStrip();
      this.toolStripButtonApplyAll = new ToolStripButton();
      this.toolStripButtonApplyCompound = new ToolStripButton();
      this.toolStripSeparator1 = new ToolStripSeparator();
      this.toolStripButtonRedo = new ToolStripButton();
      this.toolStripButtonUndo = new ToolStripButton();
      this.toolStripSeparator2 = new ToolStripSeparator();
      this.toolStripButtonDeselectAll = new ToolStripButton();
      this.toolStripButtonSelectRepresentative = new ToolStripButton();
      this.toolStripButtonSelectAll = new ToolStripButton();
      this.toolStripSeparator3 = new ToolStripSeparator();
      this.toolStripButtonClearSelectedGroup = new ToolStripButton();
      this.tableLayoutPanelOuter = new TableLayoutPanel();
      this.tableLayoutPanelInner = new TableLayoutPanel();
      this.groupBoxWell = new GroupBox();
      this.groupBoxElectrode = new GroupBox();
      this.toolStrip1.SuspendLayout();
      this.tableLayoutPanelOuter.SuspendLayout();
      this.tableLayoutPanelInner.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolStrip1
      // 
      this.toolStrip1.AutoSize = false;
      this.toolStrip1.ImageScalingSize = new Size(20, 20);
      this.toolStrip1.Items.AddRange(new ToolStripItem[] {
        this.toolStripButtonApplyAll,
        this.toolStripButtonApplyCompound,
        this.toolStripSeparator1,
        this.toolStripButtonRedo,
        this.toolStripButtonUndo,
        this.toolStripSeparator2,
        this.toolStripButtonDeselectAll,
        this.toolStripButtonSelectRepresentative,
        this.toolStripButtonSelectAll,
        this.toolStripSeparator3,
        this.toolStripButtonClearSelectedGroup});
      this.toolStrip1.Location = new Point(0, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.RightToLeft = RightToLeft.Yes;
      this.toolStrip1.Size = new Size(428, 36);
      this.toolStrip1.TabIndex = 2;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // toolStripButtonApplyAll
      // 
      this.toolStripButtonApplyAll.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.toolStripButtonApplyAll.Image = Resources.Multiwell_apply_to_wells;
      this.toolStripButtonApplyAll.ImageScaling = ToolStripItemImageScaling.None;
      this.toolStripButtonApplyAll.ImageTransparentColor = Color.Magenta;
      this.toolStripButtonApplyAll.Name = "toolStripButtonApplyAll";
      this.toolStripButtonApplyAll.Size = new Size(28, 33);
      this.toolStripButtonApplyAll.Text = "Apply to all wells";
      this.toolStripButtonApplyAll.Click += new EventHandler(this.OnToolStripButtonApplyAllClick);
      // 
      // toolStripButtonApplyCompound
      // 
      this.toolStripButtonApplyCompound.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.toolStripButtonApplyCompound.Image = Resources.Multiwell_apply_to_compound;
      this.toolStripButtonApplyCompound.ImageScaling = ToolStripItemImageScaling.None;
      this.toolStripButtonApplyCompound.ImageTransparentColor = Color.Magenta;
      this.toolStripButtonApplyCompound.Name = "toolStripButtonApplyCompound";
      this.toolStripButtonApplyCompound.Size = new Size(28, 33);
      this.toolStripButtonApplyCompound.Text = "Apply to compound";
      this.toolStripButtonApplyCompound.Click += new EventHandler(this.OnToolStripButtonApplyCompoundClick);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new Size(6, 36);
      // 
      // toolStripButtonRedo
      // 
      this.toolStripButtonRedo.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.toolStripButtonRedo.Enabled = false;
      this.toolStripButtonRedo.Image = Resources.Multiwell_redo;
      this.toolStripButtonRedo.ImageScaling = ToolStripItemImageScaling.None;
      this.toolStripButtonRedo.ImageTransparentColor = Color.Magenta;
      this.toolStripButtonRedo.Name = "toolStripButtonRedo";
      this.toolStripButtonRedo.Size = new Size(28, 33);
      this.toolStripButtonRedo.Text = "Redo";
      this.toolStripButtonRedo.Click += new EventHandler(this.OnToolStripButtonRedoClick);
      // 
      // toolStripButtonUndo
      // 
      this.toolStripButtonUndo.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.toolStripButtonUndo.Enabled = false;
      this.toolStripButtonUndo.Image = Resources.Multiwell_undo;
      this.toolStripButtonUndo.ImageScaling = ToolStripItemImageScaling.None;
      this.toolStripButtonUndo.ImageTransparentColor = Color.Magenta;
      this.toolStripButtonUndo.Name = "toolStripButtonUndo";
      this.toolStripButtonUndo.Size = new Size(28, 33);
      this.toolStripButtonUndo.Text = "Undo";
      this.toolStripButtonUndo.Click += new EventHandler(this.OnToolStripButtonUndoClick);
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new Size(6, 36);
      this.toolStripSeparator2.Visible = false;
      // 
      // toolStripButtonDeselectAll
      // 
      this.toolStripButtonDeselectAll.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.toolStripButtonDeselectAll.Image = Resources.Multiwell_deselect_all;
      this.toolStripButtonDeselectAll.ImageScaling = ToolStripItemImageScaling.None;
      this.toolStripButtonDeselectAll.ImageTransparentColor = Color.Magenta;
      this.toolStripButtonDeselectAll.Name = "toolStripButtonDeselectAll";
      this.toolStripButtonDeselectAll.Size = new Size(28, 33);
      this.toolStripButtonDeselectAll.Text = "Deselect All Electrodes in the Well";
      this.toolStripButtonDeselectAll.Visible = false;
      this.toolStripButtonDeselectAll.Click += new EventHandler(this.OnToolStripButtonDeselectAllClick);
      // 
      // toolStripButtonSelectRepresentative
      // 
      this.toolStripButtonSelectRepresentative.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.toolStripButtonSelectRepresentative.Image = Resources.Multiwell_select_one;
      this.toolStripButtonSelectRepresentative.ImageScaling = ToolStripItemImageScaling.None;
      this.toolStripButtonSelectRepresentative.ImageTransparentColor = Color.Magenta;
      this.toolStripButtonSelectRepresentative.Name = "toolStripButtonSelectRepresentative";
      this.toolStripButtonSelectRepresentative.Size = new Size(28, 33);
      this.toolStripButtonSelectRepresentative.Text = "toolStripButtonSelectRepresentative";
      this.toolStripButtonSelectRepresentative.ToolTipText = "Select Representative Channel in the Well";
      this.toolStripButtonSelectRepresentative.Visible = false;
      this.toolStripButtonSelectRepresentative.Click += new EventHandler(this.OnToolStripButtonSelectRepresentativeClick);
      // 
      // toolStripButtonSelectAll
      // 
      this.toolStripButtonSelectAll.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.toolStripButtonSelectAll.Image = Resources.Multiwell_select_all;
      this.toolStripButtonSelectAll.ImageScaling = ToolStripItemImageScaling.None;
      this.toolStripButtonSelectAll.ImageTransparentColor = Color.Magenta;
      this.toolStripButtonSelectAll.Name = "toolStripButtonSelectAll";
      this.toolStripButtonSelectAll.Size = new Size(28, 33);
      this.toolStripButtonSelectAll.Text = "Select All Electrodes in the Well";
      this.toolStripButtonSelectAll.Visible = false;
      this.toolStripButtonSelectAll.Click += new EventHandler(this.OnToolStripButtonSelectAllClick);
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new Size(6, 36);
      this.toolStripSeparator3.Visible = false;
      // 
      // toolStripButtonClearSelectedGroup
      // 
      this.toolStripButtonClearSelectedGroup.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.toolStripButtonClearSelectedGroup.Image = Resources.CMOS_MEA_Control_stim_area_clear;
      this.toolStripButtonClearSelectedGroup.ImageScaling = ToolStripItemImageScaling.None;
      this.toolStripButtonClearSelectedGroup.ImageTransparentColor = Color.Magenta;
      this.toolStripButtonClearSelectedGroup.Name = "toolStripButtonClearSelectedGroup";
      this.toolStripButtonClearSelectedGroup.Size = new Size(28, 33);
      this.toolStripButtonClearSelectedGroup.Text = "toolStripButton1";
      this.toolStripButtonClearSelectedGroup.ToolTipText = "Clear selection";
      this.toolStripButtonClearSelectedGroup.Visible = false;
      this.toolStripButtonClearSelectedGroup.Click += new EventHandler(this.OnToolStripButtonClearSelectedGroupClick);
      // 
      // tableLayoutPanelOuter
      // 
      this.tableLayoutPanelOuter.ColumnCount = 1;
      this.tableLayoutPanelOuter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      this.tableLayoutPanelOuter.Controls.Add(this.tableLayoutPanelInner, 0, 0);
      this.tableLayoutPanelOuter.Dock = DockStyle.Fill;
      this.tableLayoutPanelOuter.Location = new Point(0, 36);
      this.tableLayoutPanelOuter.Name = "tableLayoutPanelOuter";
      this.tableLayoutPanelOuter.RowCount = 1;
      this.tableLayoutPanelOuter.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
      this.tableLayoutPanelOuter.RowStyles.Add(new RowStyle(SizeType.Absolute, 372F));
      this.tableLayoutPanelOuter.Size = new Size(428, 372);
      this.tableLayoutPanelOuter.TabIndex = 3;
      // 
      // tableLayoutPanelInner
      // 
      this.tableLayoutPanelInner.ColumnCount = 2;
      this.tableLayoutPanelInner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60F));
      this.tableLayoutPanelInner.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
      this.tableLayoutPanelInner.Controls.Add(this.groupBoxWell, 0, 0);
      this.tableLayoutPanelInner.Controls.Add(this.groupBoxElectrode, 1, 0);
      this.tableLayoutPanelInner.Dock = DockStyle.Fill;
      this.tableLayoutPanelInner.Location = new Point(3, 3);
      this.tableLayoutPanelInner.Name = "tableLayoutPanelInner";
      this.tableLayoutPanelInner.RowCount = 1;
      this.tableLayoutPanelInner.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
      this.tableLayoutPanelInner.Size = new Size(422, 366);
      this.tableLayoutPanelInner.TabIndex = 0;
      // 
      // groupBoxWell
      // 
      this.groupBoxWell.Dock = DockStyle.Fill;
      this.groupBoxWell.Location = new Point(3, 3);
      this.groupBoxWell.Name = "groupBoxWell";
      this.groupBoxWell.Size = new Size(247, 360);
      this.groupBoxWell.TabIndex = 0;
      this.groupBoxWell.TabStop = false;
      this.groupBoxWell.Text = "Well Selection";
      // 
      // groupBoxElectrode
      // 
      this.groupBoxElectrode.Dock = DockStyle.Fill;
      this.groupBoxElectrode.Location = new Point(256, 3);
      this.groupBoxElectrode.Name = "groupBoxElectrode";
      this.groupBoxElectrode.Size = new Size(163, 360);
      this.groupBoxElectrode.TabIndex = 1;
      this.groupBoxElectrode.TabStop = false;
      this.groupBoxElectrode.Text = "Well";
      // 
      // BaseMultiwellElectrodeSelection
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.tableLayoutPanelOuter);
      this.Controls.Add(this.toolStrip1);
      this.Name = "BaseMultiwellElectrodeSelection";
      this.Size = new Size(428, 408);
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.tableLayoutPanelOuter.ResumeLayout(false);
      this.tableLayoutPanelInner.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Defines the UI synchronization delegate for updating the state of the redo and undo buttons.
    /// </summary>
    private delegate void DelegateUpdate();

    /// <summary>
    /// Defines the UI synchronization delegate for changing the group button state.
    /// </summary>
    private delegate void DelegateEnableButton(int group, bool enable);

    /// <summary>
    /// Provides a common method end state setting method.
    /// </summary>
    /// <param name="state">The new state of the toolstrip button.</param>
    private delegate void DelegateSetState(bool state);

    #endregion

    #region Object Lifetime

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseMultiwellElectrodeSelection"/> class.
    /// </summary>
    protected BaseMultiwellElectrodeSelection()
      : this(new ElectrodeSelection(), new ElectrodeLayoutMapCreator())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseMultiwellElectrodeSelection"/> class.
    /// </summary>
    protected BaseMultiwellElectrodeSelection(ElectrodeSelection electrodeSelection, ElectrodeLayoutMapCreator layoutMapCreator)
    {
      // The toolstrip must exist before the property setters below touch its buttons.
      InitializeComponent();
      GroupButtonsVisible = true;
      GroupButtonsEnabled = true;
      // Set before any group exists, so it applies when the second group is registered.
      ClearSelectedGroupButtonVisible = true;

      this.electrodeSelection = electrodeSelection;
      electrodeSelection.Dock = DockStyle.Fill;
      // Group 0 is the default. The first registered group's button is checked regardless of its
      // ID.
      electrodeSelection.SelectedGroup = 0;

      // Selection events from the control drive undo recording and the layout map.
      electrodeSelection.EvtElectrodeSelected += OnElectrodeSelected;
      this.layoutMapCreator = layoutMapCreator;

      groupBoxElectrode.Controls.Add(electrodeSelection);
    }
    #endregion
  }
}
