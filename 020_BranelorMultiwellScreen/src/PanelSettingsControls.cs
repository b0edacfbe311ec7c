/*
 * Builds a horizontal strip of nine icon buttons, one per settings area, inside a flow layout and
 * passes their clicks on as item activation events. The constructor creates every item once
 * through the factory and stores each in a dictionary keyed by its item ID, and all later calls
 * look items up there. ApplyExperimentDefinition and ShowLedStimItems decide which items are
 * visible and how the Compounds item is labelled. Each of them ends in SetSpacing, which spreads
 * the visible buttons evenly over the current width. Enable switches the state of every item
 * except the LED stimulation one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.PanelControls;
using Branelor.Multiwell.ScreenControls.Interfaces;
using Branelor.Multiwell.Settings;
using Branelor.MultiwellScreen.Properties;

namespace Branelor.MultiwellScreen
{
  public class PanelSettingsControls
    : FlowLayoutPanel
    , ISettingsControls
  {
    #region Properties

    /// <summary>
    /// Returns the panel itself, so callers that hold only the ISettingsControls interface can
    /// place it in their layout.
    /// </summary>
    public Control Control
    {
      get { return this; }
    }
    #endregion

    #region Events

    /// <summary>
    /// Raised with the ID of the clicked item, as forwarded by OnPanelControlItemEvtClick.
    /// </summary>
    public event EventHandler<PanelItemActivateEventArgs> EvtItemActivate;

    #endregion

    public PanelSettingsControls(PanelControlItemFactory factory)
    {
      // have some distance to parent
      Padding = new Padding(15);
      Name = "PanelSettingsControls";

      // The factory must be stored before InitControls runs, because InitControls creates every
      // item through it; a null factory fails at the first CreateItem call.
      itemFactory = factory;
      InitControls();
      BackgroundImage = Resources.Multiwell_settings_background;
      // ImageLayout.None draws the background image once, at its own size, from the top-left
      // corner, so it is neither tiled nor stretched when the panel resizes.
      BackgroundImageLayout = ImageLayout.None;
      BackColor = Color.White;
    }

    #region Public

    /// <summary>
    /// Allows to activate or deactivate the control item.
    /// </summary>
    /// <param name="enable"></param>
    public void Enable(bool enable)
    {
      // Only items created by InitControls are touched; the LED stimulation item keeps whatever
      // enabled state it already has.
      foreach (enPanelControlItem guiItem in controlItems.Keys)
      {
        // Treat LED stimulation item indvidually
        if (IsLedStimItem(guiItem))
          continue; // Done by ApplyExperimentDefintion()

        Enable(guiItem, enable);
      }
    }

    public void ShowLedStimItems(bool visible)
    {
      // Layout is suspended so the visibility changes and the margin update in SetSpacing are laid
      // out in a single pass when ResumeLayout(true) runs.
      SuspendLayout();
      // Kept so that ApplyExperimentDefinition can still show the LED item for optical or combined
      // stimulation when the definition reports no LED stimulation available.
      ledStimulationVisible = visible;
      foreach (enPanelControlItem guiItem in controlItems.Keys)
      {
        if (!IsLedStimItem(guiItem))
          continue;

        controlItems[guiItem].SetVisible(visible);
      }
      // Showing or hiding the LED item changes the visible count that SetSpacing divides the width
      // by.
      SetSpacing();
      ResumeLayout(true);
    }

    #endregion
    private bool IsLedStimItem(enPanelControlItem item)
    {
      return item == enPanelControlItem.LedStimulation;
    }


    #region Private Methods

    /// <summary>
    /// Allows to activate / deactivate specified panel control.
    /// </summary>
    private void Enable(enPanelControlItem guiItemID, bool enable)
    {
      // IDs that have no item are ignored rather than throwing.
      if (controlItems.ContainsKey(guiItemID))
        controlItems[guiItemID].SetState(enable);
    }

    /// <summary>
    /// Creates and places all panel menu items
    /// </summary>
    private void InitControls()
    {
      Point emptyLocation = new Point(0, 0);
      // Every item gets the same setup: a 32x32 size, enabled state, an initial margin whose left
      // and right sides SetSpacing later replaces, and the shared click handler. The location does
      // not matter, because the flow layout positions its children.
      IPanelControlItem center = itemFactory.CreateItem(enPanelControlItem.Basic, emptyLocation);
      center.SetLayout(0, controlButtonSize, 10);
      center.Size = controlButtonSize;
      center.SetState(true);
      center.Margin = spacerWithoutLedStim;
      center.EvtMouseClick += OnPanelControlItemEvtClick;

      IPanelControlItem compounds = itemFactory.CreateItem(enPanelControlItem.Compounds, emptyLocation);
      compounds.SetLayout(0, controlButtonSize, 10);
      compounds.Size = controlButtonSize;
      compounds.SetState(true);
      compounds.Margin = spacerWithoutLedStim;
      compounds.EvtMouseClick += OnPanelControlItemEvtClick;

      IPanelControlItem timings = itemFactory.CreateItem(enPanelControlItem.TimingSettings, emptyLocation);
      timings.SetLayout(0, controlButtonSize, 10);
      timings.Size = controlButtonSize;
      timings.SetState(true);
      timings.Margin = spacerWithoutLedStim;
      timings.EvtMouseClick += OnPanelControlItemEvtClick;

      IPanelControlItem compounding = itemFactory.CreateItem(enPanelControlItem.Compounding, emptyLocation);
      compounding.SetLayout(0, controlButtonSize, 10);
      compounding.Size = controlButtonSize;
      compounding.SetState(true);
      compounding.Margin = spacerWithoutLedStim;
      compounding.EvtMouseClick += OnPanelControlItemEvtClick;

      IPanelControlItem pipet = itemFactory.CreateItem(enPanelControlItem.Pipet, emptyLocation);
      pipet.SetLayout(0, controlButtonSize, 10);
      pipet.Size = controlButtonSize;
      pipet.SetState(true);
      pipet.Margin = spacerWithoutLedStim;
      pipet.EvtMouseClick += OnPanelControlItemEvtClick;

      IPanelControlItem cmosStimulator = itemFactory.CreateItem(enPanelControlItem.CmosStimulation, emptyLocation);
      cmosStimulator.SetLayout(0, controlButtonSize, 10);
      cmosStimulator.Size = controlButtonSize;
      cmosStimulator.SetState(true);
      cmosStimulator.Margin = spacerWithoutLedStim;
      cmosStimulator.EvtMouseClick += OnPanelControlItemEvtClick;

      IPanelControlItem cyborg = itemFactory.CreateItem(enPanelControlItem.Cyborg, emptyLocation);
      cyborg.SetLayout(0, controlButtonSize, 10);
      cyborg.Size = controlButtonSize;
      cyborg.SetState(true);
      cyborg.Margin = spacerWithoutLedStim;
      cyborg.EvtMouseClick += OnPanelControlItemEvtClick;

      IPanelControlItem reporting = itemFactory.CreateItem(enPanelControlItem.Reporting, emptyLocation);
      reporting.SetLayout(0, controlButtonSize, 10);
      reporting.Size = controlButtonSize;
      reporting.SetState(true);
      reporting.Margin = spacerWithoutLedStim;
      reporting.EvtMouseClick += OnPanelControlItemEvtClick;

      IPanelControlItem ledStimulator = itemFactory.CreateItem(enPanelControlItem.LedStimulation, emptyLocation);
      ledStimulator.SetLayout(0, controlButtonSize, 10);
      ledStimulator.Size = controlButtonSize;
      ledStimulator.SetState(true);
      ledStimulator.Margin = spacerWithoutLedStim;
      // The LED stimulation item starts hidden and appears only through ShowLedStimItems or
      // ApplyExperimentDefinition.
      ledStimulator.SetVisible(false);
      ledStimulator.EvtMouseClick += OnPanelControlItemEvtClick;

      // The order of these Add calls sets the left-to-right order of the flow, which places the
      // LED item between CMOS stimulation and Cyborg.
      Controls.Add(center.Control);
      Controls.Add(compounds.Control);
      Controls.Add(timings.Control);
      Controls.Add(compounding.Control);
      Controls.Add(pipet.Control);
      Controls.Add(cmosStimulator.Control);
      Controls.Add(ledStimulator.Control);
      Controls.Add(cyborg.Control);
      Controls.Add(reporting.Control);

      // Dictionary.Add throws on a duplicate key, so InitControls must run only once per instance;
      // every other method looks items up in these entries.
      controlItems.Add(enPanelControlItem.Basic, center);
      controlItems.Add(enPanelControlItem.Compounds, compounds);
      controlItems.Add(enPanelControlItem.TimingSettings, timings);
      controlItems.Add(enPanelControlItem.Compounding, compounding);
      controlItems.Add(enPanelControlItem.Pipet, pipet);
      controlItems.Add(enPanelControlItem.CmosStimulation, cmosStimulator);
      controlItems.Add(enPanelControlItem.LedStimulation, ledStimulator);
      controlItems.Add(enPanelControlItem.Cyborg, cyborg);
      controlItems.Add(enPanelControlItem.Reporting, reporting);
    }

    private void OnPanelControlItemEvtClick(object sender, PanelControlItem.MouseClickEventArgs obj)
    {
      // The panel, not the item, is passed as sender, along with the clicked item's ID; with no
      // subscribers the null-conditional call does nothing.
      EvtItemActivate?.Invoke(this, new PanelItemActivateEventArgs(obj.GuiItemID));
    }

    /// <summary>
    /// Considers the type of experiment and decites whether to show or hide LED stimulation element.
    /// </summary>
    public void ApplyExperimentDefinition(ExperimentDefinitionSettings definition)
    {
      // A hardware test hides CMOS stimulation, LED stimulation and Reporting, whatever the other
      // settings are.
      if (definition.Experiment == ExperimentDefinitionSettings.enExperiment.HwTest)
      {
        controlItems[enPanelControlItem.CmosStimulation].SetVisible(false);
        controlItems[enPanelControlItem.LedStimulation].SetVisible(false);
        controlItems[enPanelControlItem.Reporting].SetVisible(false);
      }
      else
      {
        controlItems[enPanelControlItem.CmosStimulation].SetVisible(
          definition.Stimulation == ExperimentDefinitionSettings.enStimulation.Electrical ||
          definition.Stimulation == ExperimentDefinitionSettings.enStimulation.Combined);
        // Both conditions must hold. For example, Optical stimulation with LedStimulationAvailable
        // false and ShowLedStimItems never called with true hides the item, while Combined with
        // either flag set shows it.
        controlItems[enPanelControlItem.LedStimulation].SetVisible(
          (ledStimulationVisible || definition.LedStimulationAvailable) &&
          (definition.Stimulation == ExperimentDefinitionSettings.enStimulation.Optical ||
           definition.Stimulation == ExperimentDefinitionSettings.enStimulation.Combined));
        controlItems[enPanelControlItem.Reporting].SetVisible(
          (definition.Reporting != ExperimentDefinitionSettings.enReporting.None));
      }

      // The Compounds item is relabelled by experiment type. Usage gets cell type images and text,
      // WellGroups reaches the last branch for well groups, and every other type gets compounds.
      // Each branch sets the image and text for all three item states, so no state keeps a label
      // from an earlier definition.
      if (definition.Experiment != ExperimentDefinitionSettings.enExperiment.WellGroups &&
          definition.Experiment != ExperimentDefinitionSettings.enExperiment.Usage)
      {
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateImage(
          PanelControlItem.enGUIItemState.Disabled, Resources.Compound_dis_32);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateImage(
          PanelControlItem.enGUIItemState.Enabled, Resources.Compound_en_32);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateImage(
          PanelControlItem.enGUIItemState.Emphasized, Resources.Compound_en_active_32);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateText(
          PanelControlItem.enGUIItemState.Disabled, "Compounds", Color.Black);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateText(
          PanelControlItem.enGUIItemState.Enabled, "Compounds", Color.Black);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateText(
          PanelControlItem.enGUIItemState.Emphasized, "Compounds", Color.Black);
        controlItems[enPanelControlItem.Compounds].CustomizeToolTipText("Define Compounds");
      }
      else if (definition.Experiment == ExperimentDefinitionSettings.enExperiment.Usage)
      {
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateImage(
          PanelControlItem.enGUIItemState.Disabled, Resources.Cell_dis_32);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateImage(
          PanelControlItem.enGUIItemState.Enabled, Resources.Cell_en_32);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateImage(
          PanelControlItem.enGUIItemState.Emphasized, Resources.Cell_en_active_32);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateText(
          PanelControlItem.enGUIItemState.Disabled, "Cell Types", Color.Black);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateText(
          PanelControlItem.enGUIItemState.Enabled, "Cell Types", Color.Black);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateText(
          PanelControlItem.enGUIItemState.Emphasized, "Cell Types", Color.Black);
        controlItems[enPanelControlItem.Compounds].CustomizeToolTipText("Define Cell Types");
      }
      else
      {
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateImage(
          PanelControlItem.enGUIItemState.Disabled, Resources.Group_dis_32);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateImage(
          PanelControlItem.enGUIItemState.Enabled, Resources.Group_en_32);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateImage(
          PanelControlItem.enGUIItemState.Emphasized, Resources.Group_en_active_32);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateText(
          PanelControlItem.enGUIItemState.Disabled, "Well Groups", Color.Black);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateText(
          PanelControlItem.enGUIItemState.Enabled, "Well Groups", Color.Black);
        controlItems[enPanelControlItem.Compounds].CustomizeItemStateText(
          PanelControlItem.enGUIItemState.Emphasized, "Well Groups", Color.Black);
        controlItems[enPanelControlItem.Compounds].CustomizeToolTipText("Define Well Groups");
      }

      // Visibility may have changed above, so the button margins are recomputed for the new
      // visible count.
      SetSpacing();
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      // Spacing depends on Width, so it is recalculated after every resize.
      SetSpacing();
    }

    private void SetSpacing()
    {
      // include all visible items to calculate the margin
      int numberButtons = controlItems.Count(x => x.Value.GetVisible());

      int spacing = minSpacing;
      if (numberButtons > 0)
      {
        // Gives each visible button equal left and right margins that together fill the width left
        // over after padding and buttons. For example, Width 500, padding 15 on each side and 8
        // visible 32-pixel buttons give (500 - 30 - 256) / 16 = 13 with integer division. At Width
        // 250 the result is (250 - 30 - 256) / 16 = -2, which Math.Max raises to 5.
        spacing = (this.Width - this.Padding.Left - this.Padding.Right - numberButtons * controlButtonSize.Width) /
                  (2 * numberButtons);
        // Prevent items from colapsing in a small window
        spacing = Math.Max(spacing, minSpacing);
      }
      // Top and bottom come from spacerWithoutLedStim, while its left and right values are
      // replaced. Hidden items get the same margin, which takes no room while they are invisible.
      Padding buttonMargin = new Padding(spacing, spacerWithoutLedStim.Top, spacing, spacerWithoutLedStim.Bottom);
      foreach (var item in controlItems.Values)
      {
        item.Margin = buttonMargin;
      }
    }
    #endregion

    #region Private

    /// <summary>
    /// Initialized here, before any constructor body runs, so SetSpacing works even before
    /// InitControls fills it: it counts zero buttons and uses minSpacing.
    /// </summary>
    private readonly Dictionary<enPanelControlItem, IPanelControlItem> controlItems =
      new Dictionary<enPanelControlItem, IPanelControlItem>();
    private readonly Size controlButtonSize = new Size(32, 32);
    private readonly Padding spacerWithoutLedStim = new Padding(8, 7, 7, 7);
    /// <summary>
    /// Lower bound for each button's left and right margin, used when the width is too small for
    /// the computed spacing.
    /// </summary>
    private int minSpacing = 5;
    /// <summary>
    /// Set by ShowLedStimItems and read by ApplyExperimentDefinition; false until ShowLedStimItems
    /// is first called.
    /// </summary>
    private bool ledStimulationVisible;
    private PanelControlItemFactory itemFactory;
    #endregion
  }
}
