/*
 * Arranges seven settings buttons in a flow panel and forwards their clicks as item-activation
 * events. The buttons are built by the injected factory and kept in a dictionary keyed by item ID;
 * every later lookup goes through it. ApplyExperimentDefinition decides which optional buttons are
 * visible and relabels the Definitions button for the experiment type. ShowLedStimItems keeps a
 * flag that ApplyExperimentDefinition reads later. After each visibility change or resize,
 * SetSpacing spreads the panel width evenly as left and right margins around the visible buttons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Branelor.Multiwell.GUI;
using static Branelor.Multiwell.GUI.PanelControls;
using Branelor.Multiwell.ScreenControls.Interfaces;
using Branelor.MultiwellScreen.Properties;
using Branelor.Multiwell.Settings;

namespace Branelor.MultiwellScreen
{
    public class PanelSettingsControls : FlowLayoutPanel, ISettingsControls
    {
        /// <summary>
        /// Exposes this panel itself as the control the host places on screen.
        /// </summary>
        public Control Control
        {
            get => this;
        }

        public event EventHandler<PanelItemActivateEventArgs> EvtItemActivate;

        //----------------------------------------------------------------------------------
        // private members

        private Dictionary<enPanelControlItem, IPanelControlItem> controlItems = new Dictionary<enPanelControlItem, IPanelControlItem>();
        /// <summary>
        /// Each button's fixed size; SetSpacing also uses its width to work out how much free width
        /// remains.
        /// </summary>
        private Size controlButtonSize = new Size(32, 32);

        /// <summary>
        /// Margin given to every button at creation; SetSpacing replaces it on the first resize or
        /// definition update.
        /// </summary>
        private Padding spacerWithoutLedStim = new Padding(8, 7, 7, 7);

        /// <summary>
        /// Lower bound for the left and right margin, used when there are no visible buttons or the
        /// computed spacing is smaller.
        /// </summary>
        private int minSpacing = 5;

        /// <summary>
        /// Set by ShowLedStimItems; ApplyExperimentDefinition ORs it with the definition's own LED
        /// availability.
        /// </summary>
        private bool ledStimulationVisible;

        private PanelControlItemFactory itemFactory;

        //----------------------------------------------------------------------------------
        // public methods

        public PanelSettingsControls(PanelControlItemFactory factory)
        {
            // The 15-pixel left and right padding is subtracted from Width in SetSpacing.
            this.Padding = new Padding(15);
            this.Name = "PanelSettingsControls";

            // Must be assigned before InitControls, which builds every button through this
            // factory.
            this.itemFactory = factory;

            this.InitControls();

            this.BackgroundImage = Resources.Multiwell_settings_background;
            this.BackgroundImageLayout = ImageLayout.None;

            this.BackColor = Color.White;
        }

        /// <summary>
        /// Skips the LED stimulation button, so that button's enabled state never changes here;
        /// ShowLedStimItems only changes its visibility.
        /// </summary>
        public void Enable(bool enable)
        {
            foreach (enPanelControlItem item in controlItems.Keys)
            {
                if (!IsLedStimItem(item))
                {
                    this.Enable(item, enable);
                }
            }
        }

        public void ShowLedStimItems(bool visible)
        {
            // Suspending layout lets the visibility change and the margin updates be laid out in
            // one pass when ResumeLayout runs.
            this.SuspendLayout();

            this.ledStimulationVisible = visible;
            foreach (enPanelControlItem item in controlItems.Keys)
            {
                if (IsLedStimItem(item))
                {
                    // This can show the LED button even when the current definition would hide it;
                    // the next ApplyExperimentDefinition call recomputes it.
                    controlItems[item].SetVisible(visible);
                }
            }
            // The visible count has changed, so the per-button spacing must be recomputed.
            SetSpacing();

            this.ResumeLayout(true);
        }

        private bool IsLedStimItem(enPanelControlItem item)
        {
            return (item == enPanelControlItem.LedStimulation);
        }

        /// <summary>
        /// Does nothing for an ID that is not in the dictionary.
        /// </summary>
        private void Enable(enPanelControlItem guiItemID, bool enable)
        {
            if (controlItems.ContainsKey(guiItemID))
            {
                controlItems[guiItemID].SetState(enable, false);
            }
        }

        //----------------------------------------------------------------------------------
        // private methods

        private void InitControls()
        {
            // All buttons start at the origin; the FlowLayoutPanel positions them once they are
            // added.
            Point position = new Point(0, 0);

            // create all control items
            IPanelControlItem testInterface = this.itemFactory.CreateItem(enPanelControlItem.TestInterface, position);
            testInterface.SetLayout(0, this.controlButtonSize, 10);
            testInterface.Size = this.controlButtonSize;
            testInterface.SetState(true, false);
            testInterface.Margin = this.spacerWithoutLedStim;
            testInterface.EvtMouseClick += this.OnPanelControlItemEvtClick;

            IPanelControlItem definitions = this.itemFactory.CreateItem(enPanelControlItem.Definitions, position);
            definitions.SetLayout(0, this.controlButtonSize, 10);
            definitions.Size = this.controlButtonSize;
            definitions.SetState(true, false);
            definitions.Margin = this.spacerWithoutLedStim;
            definitions.EvtMouseClick += this.OnPanelControlItemEvtClick;

            IPanelControlItem systemSettings = this.itemFactory.CreateItem(enPanelControlItem.SystemSettings, position);
            systemSettings.SetLayout(0, this.controlButtonSize, 10);
            systemSettings.Size = this.controlButtonSize;
            systemSettings.SetState(true, false);
            systemSettings.Margin = this.spacerWithoutLedStim;
            systemSettings.EvtMouseClick += this.OnPanelControlItemEvtClick;

            IPanelControlItem ledLib = this.itemFactory.CreateItem(enPanelControlItem.LedLib, position);
            ledLib.SetLayout(0, this.controlButtonSize, 10);
            ledLib.Size = this.controlButtonSize;
            ledLib.SetState(true, false);
            ledLib.Margin = this.spacerWithoutLedStim;
            ledLib.EvtMouseClick += this.OnPanelControlItemEvtClick;

            IPanelControlItem electrical = this.itemFactory.CreateItem(enPanelControlItem.ElectricalStim, position);
            electrical.SetLayout(0, this.controlButtonSize, 10);
            electrical.Size = this.controlButtonSize;
            electrical.SetState(true, false);
            electrical.Margin = this.spacerWithoutLedStim;
            electrical.EvtMouseClick += this.OnPanelControlItemEvtClick;

            IPanelControlItem networkSubsystem = this.itemFactory.CreateItem(enPanelControlItem.NetworkSubsystem, position);
            networkSubsystem.SetLayout(0, this.controlButtonSize, 10);
            networkSubsystem.Size = this.controlButtonSize;
            networkSubsystem.SetState(true, false);
            networkSubsystem.Margin = this.spacerWithoutLedStim;
            networkSubsystem.EvtMouseClick += this.OnPanelControlItemEvtClick;

            IPanelControlItem light = this.itemFactory.CreateItem(enPanelControlItem.LedStimulation, position);
            light.SetLayout(0, this.controlButtonSize, 10);
            light.Size = this.controlButtonSize;
            light.SetState(true, false);
            light.Margin = this.spacerWithoutLedStim;
            // Stays hidden until ShowLedStimItems or ApplyExperimentDefinition makes it visible.
            light.SetVisible(false); // initially hide
            light.EvtMouseClick += this.OnPanelControlItemEvtClick;

            // add control items to panel
            this.Controls.Add(testInterface.Control);
            // The order of adding sets the on-screen order, so the LED button appears before the
            // network subsystem button even though it was created after it.
            this.Controls.Add(definitions.Control);
            this.Controls.Add(systemSettings.Control);
            this.Controls.Add(ledLib.Control);
            this.Controls.Add(electrical.Control);
            this.Controls.Add(light.Control);
            this.Controls.Add(networkSubsystem.Control);
            
            // add control items to dictionary
            this.controlItems.Add(enPanelControlItem.TestInterface, testInterface);
            // Each ID is added exactly once; Dictionary.Add would throw on a duplicate key.
            this.controlItems.Add(enPanelControlItem.Definitions, definitions);
            this.controlItems.Add(enPanelControlItem.SystemSettings, systemSettings);
            this.controlItems.Add(enPanelControlItem.LedLib, ledLib);
            this.controlItems.Add(enPanelControlItem.ElectricalStim, electrical);
            this.controlItems.Add(enPanelControlItem.LedStimulation, light);
            this.controlItems.Add(enPanelControlItem.NetworkSubsystem, networkSubsystem);
        }

        private void OnPanelControlItemEvtClick(object sender, PanelControlItem.MouseClickEventArgs obj)
        {
            // The clicking button is not passed on; subscribers receive this panel as the sender
            // and identify the button by GuiItemID.
            this.EvtItemActivate?.Invoke(this, new PanelItemActivateEventArgs(obj.GuiItemID));
        }

        public void ApplyExperimentDefinition(ExperimentDefinitionSettings definition)
        {
            // Simple recording hides all three optional buttons, whatever the stimulation and
            // reporting settings are; the other four buttons are never hidden here.
            if (definition.Experiment == ExperimentDefinitionSettings.enExperiment.SimpleRecording)
            {
                this.controlItems[enPanelControlItem.ElectricalStim].SetVisible(false);
                this.controlItems[enPanelControlItem.LedStimulation].SetVisible(false);
                this.controlItems[enPanelControlItem.NetworkSubsystem].SetVisible(false);
            }
            else
            {
                bool showElectricalStimItem =
                    (definition.Stimulation == ExperimentDefinitionSettings.enStimulation.Electrical)
                    || (definition.Stimulation == ExperimentDefinitionSettings.enStimulation.Both);
                this.controlItems[enPanelControlItem.ElectricalStim].SetVisible(showElectricalStimItem);

                // LED is shown only when it is available, either by the stored flag or by the
                // definition, and the stimulation is LED or Both. Example: flag false, available
                // true, stimulation Electrical gives hidden; the same with Both gives shown.
                bool showLedStimItem = (this.ledStimulationVisible || definition.LedStimulationAvailable)
                    && ((definition.Stimulation == ExperimentDefinitionSettings.enStimulation.LED)
                    || (definition.Stimulation == ExperimentDefinitionSettings.enStimulation.Both));
                this.controlItems[enPanelControlItem.LedStimulation].SetVisible(showLedStimItem);

                bool showNetworkSubsystemItem =
                    (definition.Reporting != ExperimentDefinitionSettings.enReporting.None);
                this.controlItems[enPanelControlItem.NetworkSubsystem].SetVisible(showNetworkSubsystemItem);
            }

            // The Definitions button gets image, caption and tooltip for all three states.
            // Compound and cell testing have their own sets; every other experiment type,
            // including simple recording, falls to the well-group set.
            if (definition.Experiment == ExperimentDefinitionSettings.enExperiment.CompoundTesting)
            {
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateImage(PanelControlItem.enGUIItemState.Disabled, Resources.Compound_dis_32);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateImage(PanelControlItem.enGUIItemState.Enabled, Resources.Compound_en_32);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateImage(PanelControlItem.enGUIItemState.Running, Resources.Compound_en_active_32);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateText(PanelControlItem.enGUIItemState.Disabled, "Compounds", Color.Black);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateText(PanelControlItem.enGUIItemState.Enabled, "Compounds", Color.Black);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateText(PanelControlItem.enGUIItemState.Running, "Compounds", Color.Black);
                this.controlItems[enPanelControlItem.Definitions].CustomizeToolTipText("Define Compounds");
            }
            else if (definition.Experiment == ExperimentDefinitionSettings.enExperiment.CellTesting)
            {
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateImage(PanelControlItem.enGUIItemState.Disabled, Resources.Cell_dis_32);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateImage(PanelControlItem.enGUIItemState.Enabled, Resources.Cell_en_32);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateImage(PanelControlItem.enGUIItemState.Running, Resources.Cell_en_active_32);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateText(PanelControlItem.enGUIItemState.Disabled, "Cell Types", Color.Black);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateText(PanelControlItem.enGUIItemState.Enabled, "Cell Types", Color.Black);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateText(PanelControlItem.enGUIItemState.Running, "Cell Types", Color.Black);
                this.controlItems[enPanelControlItem.Definitions].CustomizeToolTipText("Define Cell Types");
            }
            else
            {
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateImage(PanelControlItem.enGUIItemState.Disabled, Resources.Group_dis_32);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateImage(PanelControlItem.enGUIItemState.Enabled, Resources.Group_en_32);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateImage(PanelControlItem.enGUIItemState.Running, Resources.Group_en_active_32);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateText(PanelControlItem.enGUIItemState.Disabled, "Well Groups", Color.Black);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateText(PanelControlItem.enGUIItemState.Enabled, "Well Groups", Color.Black);
                this.controlItems[enPanelControlItem.Definitions].CustomizeItemStateText(PanelControlItem.enGUIItemState.Running, "Well Groups", Color.Black);
                this.controlItems[enPanelControlItem.Definitions].CustomizeToolTipText("Define Well Groups");
            }

            // Visibility may have changed above, so the margins are redistributed.
            this.SetSpacing();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Spacing depends on Width, so each resize redistributes the margins.
            SetSpacing();
        }

        private void SetSpacing()
        {
            int visibleItemCount = controlItems.Count(x => x.Value.GetVisible());

            int spacing = this.minSpacing;
            if (visibleItemCount > 0)
            {
                // Free width is split into two margins per visible button. Example: width 400,
                // padding 30 and 6 buttons of 32 gives (400 − 30 − 192) / 12 = 14 after integer
                // division. With width 200 and 7 buttons, (200 − 30 − 224) / 14 = −3, and the Max
                // on the next line raises it to 5.
                spacing = (Width - Padding.Left - Padding.Right - visibleItemCount * controlButtonSize.Width) / (2 * visibleItemCount);
                spacing = Math.Max(spacing, this.minSpacing);
            }
            // Vertical margins stay fixed at 7; the same margin goes to hidden buttons too, so
            // they already match if they are shown later.
            var margin = new Padding(spacing, 7, spacing, 7);
            foreach (var itm in controlItems.Values)
            {
                itm.Margin = margin;
            }
        }
    }
}
