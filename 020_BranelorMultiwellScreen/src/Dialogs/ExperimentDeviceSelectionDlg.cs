/*
 * Lets the user confirm an experiment and pick the headstage, LED stimulator and liquid handler it
 * needs, acting as a WinForms view over ExperimentDeviceSelectionViewModel. View-model
 * PropertyChanged events go through UpdateForPropertyChanged, which moves to the UI thread and
 * refreshes the validity icons, group enablement, experiment text and device lists. Each list is
 * mirrored by a concurrent dictionary from device key to ListViewItem. A user selection in a list
 * is written back to the view model, whose notifications then update the dialog again. Callers
 * construct the dialog, call Initialize with a DeviceControl, and may pass connection-service
 * reports to DeviceChanged; construction, Initialize, Rescan and DeviceChanged share one lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.Converter;
using Branelor.Multiwell.Remote.IPC;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.ScreenControls;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.MultiwellScreen.ViewModels;
using Branelor.MultiwellScreen.Properties;
using GalmeNex;
using InfoPlate = GalmeNex.InfoPlate;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// Implements a dialog for the experiment and device selection.
    /// </summary>
    public class ExperimentDeviceSelectionDlg : Form
    {
        /// <summary>
        /// Index layout of imageList32x32: base images 0 to 3 are headstage, Sysavik headstage, LED
        /// and liquid handler. Adding selectedOffset gives the selected variant and adding
        /// inUseOffset gives the in-use variant; 12 is the invalid liquid handler image. Example: a
        /// selected LED item shows 2 + 4 = 6.
        /// </summary>
        private const int headstageImageIndex = 0;
        private const int sysavikImageIndex = 1;
        private const int ledImageIndex = 2;
        private const int liquidImageIndex = 3;
        private const int selectedOffset = 4;
        private const int inUseOffset = 8;
        private const int invalidLiquidIndex = 12;

        /// <summary>
        /// Shown in the three status picture boxes, valid when the view model reports a usable
        /// selection for that device kind and invalid otherwise.
        /// </summary>
        private System.Drawing.Image validImage;
        private System.Drawing.Image invalidImage;

        /// <summary>
        /// Maps each listed device to its ListViewItem. Headstages are keyed by the InfoHeadstage
        /// object, so lookups depend on its equality. LED stimulators are keyed by serial number
        /// and liquid handlers by address.
        /// </summary>
        private readonly ConcurrentDictionary<InfoHeadstage, ListViewItem> headstages;
        private readonly ConcurrentDictionary<string, ListViewItem> ledStimulators;
        private readonly ConcurrentDictionary<string, ListViewItem> liquidHandlers;

        /// <summary>
        /// Created in the constructor and placed beside the description text. It is refilled
        /// whenever SelectedExperiment changes.
        /// </summary>
        private readonly ExperimentSettingsDisplay experimentSettings;

        /// <summary>
        /// Taken by the constructor, Initialize, Rescan and DeviceChanged. The property-change
        /// handler and list selection handlers do not take it.
        /// </summary>
        private readonly object syncLock = new object();

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        private GroupBox groupBoxHeadstages;
        private GroupBox groupBoxLed;
        private GroupBox groupBoxLiquid;
        private Panel panel1;
        private Button buttonOK;
        private Label labelProblemDescription;
        private TableLayoutPanel tableLayoutPanel6;
        private ListView listViewHeadstages;
        private PictureBox pictureBoxHeadstages;
        private TableLayoutPanel tableLayoutPanel7;
        private ListView listViewLed;
        private PictureBox pictureBoxLedStimulators;
        private TableLayoutPanel tableLayoutPanel8;
        private ListView listViewLiquid;
        private PictureBox pictureBoxLiquidHandlers;
        private Button buttonCancel;
        private ImageList imageList32x32;
        private GroupBox groupBox1;
        private TableLayoutPanel tableLayoutPanel4;
        private Label labelExperimentName;
        private TableLayoutPanel tableLayoutPanelExperimentDetails;
        private RichTextBox richTextBoxExpDescription;
        private Button buttonChangeExperiment;
        private Button buttonRescan;
        private ToolTip toolTip1;

        /// <summary>
        /// The view model of the dialog.
        /// </summary>
        public ExperimentDeviceSelectionViewModel ViewModel { get; }

        /// <summary>
        /// Initializes the dialog and the view model.
        /// </summary>
        public ExperimentDeviceSelectionDlg()
        {
            // Runs construction under the same lock that guards Initialize, Rescan and
            // DeviceChanged.
            lock (syncLock)
            {
                InitializeComponent();

                headstages = new ConcurrentDictionary<InfoHeadstage, ListViewItem>();
                ledStimulators = new ConcurrentDictionary<string, ListViewItem>();
                liquidHandlers = new ConcurrentDictionary<string, ListViewItem>();

                validImage = Resources.Check_en_32;
                invalidImage = Resources.Alert_en_48;

                ViewModel = new ExperimentDeviceSelectionViewModel();
                // The handler is attached before Initialize is called, so any change notification
                // raised by ViewModel.Initialize already reaches the controls.
                ViewModel.PropertyChanged += OnVmPropertyChanged;

                experimentSettings = new ExperimentSettingsDisplay { Dock = DockStyle.Fill };
                // Column 1, row 0 of the details table, beside the description rich text box in
                // column 0.
                tableLayoutPanelExperimentDetails.Controls.Add(experimentSettings, 1, 0);
            }
        }

        /// <summary>
        /// Processes changes in the view model caused by user input or internal data changes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnVmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the property name is used. The new value is read from ViewModel when the update
            // runs.
            UpdateForPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Updates the dialog controls according to the selection by the VM.
        /// </summary>
        /// <param name="propertyName">The name of the changed VM property.</param>
        private void UpdateForPropertyChanged(string propertyName)
        {
            // PropertyChanged may arrive on a non-UI thread. Invoke re-enters this method on the
            // UI thread with the same name and blocks the caller until it returns, so the control
            // updates below only run on the UI thread.
            if (InvokeRequired)
            {
                Invoke(new DelegateUpdateForPropertyChanged(UpdateForPropertyChanged), propertyName);
            }
            else
            {
                // Property names not listed here are ignored. LED and liquid handler selection is
                // pushed to the lists by Initialize and the customize handler instead.
                switch (propertyName)
                {
                    case nameof(ViewModel.IsValid):
                        buttonOK.Enabled = ViewModel.IsValid;
                        break;

                    case nameof(ViewModel.IsValidHeadstageSelection):
                        pictureBoxHeadstages.Image = ViewModel.IsValidHeadstageSelection ? validImage : invalidImage;
                        break;

                    case nameof(ViewModel.IsValidLedSelection):
                        pictureBoxLedStimulators.Image = ViewModel.IsValidLedSelection ? validImage : invalidImage;
                        break;

                    case nameof(ViewModel.IsValidLiquidSelection):
                        pictureBoxLiquidHandlers.Image = ViewModel.IsValidLiquidSelection ? validImage : invalidImage;
                        break;

                    case nameof(ViewModel.ProblemDescription):
                        labelProblemDescription.Text = ViewModel.ProblemDescription;
                        break;

                    case nameof(ViewModel.SelectedExperiment):
                        // SelectedExperiment must be non-null here. The converter builds both the
                        // one-line name and the longer description from its Experiment value.
                        labelExperimentName.Text = ExperimentSettingsConverter.ExperimentToShortString(ViewModel.SelectedExperiment.Experiment);
                        richTextBoxExpDescription.Text = ExperimentSettingsConverter.ExperimentToDescription(ViewModel.SelectedExperiment.Experiment);
                        experimentSettings.Populate(ViewModel.SelectedExperiment);
                        break;

                    case nameof(ViewModel.AvailableHeadstages):
                        UpdateHeadstages();
                        break;

                    case nameof(ViewModel.AvailableLedStimulators):
                        UpdateLedStimulators();
                        break;

                    case nameof(ViewModel.AvailableLiquidHandlers):
                        UpdateLiquidHandlers();
                        break;

                    case nameof(ViewModel.NeedsHeadstage):
                        groupBoxHeadstages.Enabled = ViewModel.NeedsHeadstage;
                        break;

                    case nameof(ViewModel.NeedsLedStimulator):
                        groupBoxLed.Enabled = ViewModel.NeedsLedStimulator;
                        break;

                    case nameof(ViewModel.NeedsLiquidHandler):
                        groupBoxLiquid.Enabled = ViewModel.NeedsLiquidHandler;
                        break;

                    case nameof(ViewModel.SelectedHeadstage):
                        UpdateSelectedHeadstage();
                        break;
                }
            }
        }

        /// <summary>
        /// Initializes the dialog from an available control.
        /// </summary>
        /// <param name="control">The device control to display.</param>
        public void Initialize(DeviceControl control)
        {
            lock (syncLock)
            {
                ViewModel.Initialize(control);

                // Copies the view model's initial state straight into the controls after
                // ViewModel.Initialize.
                buttonOK.Enabled = ViewModel.IsValid;

                groupBoxHeadstages.Enabled = ViewModel.NeedsHeadstage;
                groupBoxLed.Enabled = ViewModel.NeedsLedStimulator;
                groupBoxLiquid.Enabled = ViewModel.NeedsLiquidHandler;

                labelProblemDescription.Text = ViewModel.ProblemDescription;

                // LedOnly and PipetOnly experiments hide the experiment details table and the
                // customize button. Every other experiment kind shows both.
                var noExperiment = ViewModel.SelectedExperiment.Experiment == ExperimentDefinitionSettings.enExperiment.LedOnly;
                var graphOnly = ViewModel.SelectedExperiment.Experiment == ExperimentDefinitionSettings.enExperiment.PipetOnly;
                tableLayoutPanelExperimentDetails.Visible = !noExperiment && !graphOnly;
                buttonChangeExperiment.Visible = !noExperiment && !graphOnly;

                // Runs last, so items already in the lists reflect the devices the view model has
                // chosen.
                UpdateSelectedHeadstage();
                UpdateSelectedLedStimulator();
                UpdateSelectedLiquidHandler();
            }
        }

        /// <summary>
        /// Updates the selected headstage.
        /// </summary>
        private void UpdateSelectedHeadstage()
        {
            // When a headstage is needed and chosen, each listed item is both selected and focused
            // exactly when its key equals the view model's choice. Otherwise any selected item is
            // cleared. An Index of -1 means the item is no longer in the ListView, so it is
            // skipped.
            if (ViewModel.NeedsHeadstage && ViewModel.SelectedHeadstage != null)
            {
                foreach (var item in headstages)
                {
                    if (item.Value.Index >= 0)
                    {
                        item.Value.Selected = item.Key.Equals(ViewModel.SelectedHeadstage);
                        item.Value.Focused = item.Key.Equals(ViewModel.SelectedHeadstage);
                    }
                }
            }
            else
            {
                foreach (var item in headstages)
                {
                    if (item.Value.Index >= 0 && item.Value.Selected)
                    {
                        item.Value.Selected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the selected LED stimulator.
        /// </summary>
        private void UpdateSelectedLedStimulator()
        {
            // Same rule as for headstages, except that items are matched by comparing the
            // dictionary key with the chosen stimulator's serial number and focus is left
            // unchanged.
            if (ViewModel.NeedsLedStimulator && ViewModel.SelectedLedStimulator != null)
            {
                foreach (var item in ledStimulators)
                {
                    if (item.Value.Index >= 0)
                    {
                        item.Value.Selected = item.Key == ViewModel.SelectedLedStimulator.SerialNumber;
                    }
                }
            }
            else
            {
                foreach (var item in ledStimulators)
                {
                    if (item.Value.Index >= 0 && item.Value.Selected)
                    {
                        item.Value.Selected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the selected liquid handler.
        /// </summary>
        private void UpdateSelectedLiquidHandler()
        {
            // Matches items by address, which is the dictionary key used by AddLiquidHandler.
            if (ViewModel.NeedsLiquidHandler && ViewModel.SelectedLiquidHandler != null)
            {
                foreach (var item in liquidHandlers)
                {
                    if (item.Value.Index >= 0)
                    {
                        item.Value.Selected = item.Key == ViewModel.SelectedLiquidHandler.Address;
                    }
                }
            }
            else
            {
                foreach (var item in liquidHandlers)
                {
                    if (item.Value.Index >= 0 && item.Value.Selected)
                    {
                        item.Value.Selected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the list of available headstages.
        /// </summary>
        private void UpdateHeadstages()
        {
            // Rebuilds the list from scratch. Every existing item is removed first, so the loop
            // below starts from an empty dictionary and adds only enabled headstages. Example:
            // available A (enabled) and B (disabled) leaves only A in the list.
            while (headstages.Any())
            {
                RemoveHeadstage(headstages.Keys.First());
            }

            foreach (var item in ViewModel.AvailableHeadstages)
            {
                if (!headstages.ContainsKey(item))
                {
                    if (item.Enabled)
                    {
                        AddHeadstage(item);
                    }
                }
                else if (!item.Enabled)
                {
                    RemoveHeadstage(item);
                }
            }

            // Drops any listed headstage that is no longer in AvailableHeadstages, using
            // InfoHeadstage equality through the hash set.
            var hashSet = new HashSet<InfoHeadstage>(ViewModel.AvailableHeadstages);
            foreach (var serial in headstages.Keys.ToList())
            {
                if (!hashSet.Contains(serial))
                {
                    RemoveHeadstage(serial);
                }
            }
        }

        /// <summary>
        /// Updates the list of available LED stimulators.
        /// </summary>
        private void UpdateLedStimulators()
        {
            // The following code handles Opto-Stims that are recognized again if they are 
            // already members of the collection. Those that are new to the system are entered.
            foreach (var stimulatorInfo in ViewModel.AvailableLedStimulators)
            {
                // A stimulator already listed under the same serial keeps its existing item, so
                // its text and tooltip are not rebuilt.
                if (!ledStimulators.ContainsKey(stimulatorInfo.SerialNumber))
                {
                    AddLedStimulator(stimulatorInfo);
                }
            }

            // Removes items whose serial is missing from the current list. ToList takes a snapshot
            // of the keys before RemoveLedStimulator changes the dictionary.
            var hashSet = new HashSet<string>(ViewModel.AvailableLedStimulators.Select(x => x.SerialNumber));
            foreach (var serial in ledStimulators.Keys.ToList())
            {
                if (!hashSet.Contains(serial))
                {
                    RemoveLedStimulator(serial);
                }
            }
        }

        /// <summary>
        /// Updates the list of available liquid handlers.
        /// </summary>
        private void UpdateLiquidHandlers()
        {
            // The following code handles Liquid Handlers that are recognized again if they are 
            // already members of the collection. Those that are new to the system are entered.
            foreach (var stimulatorInfo in ViewModel.AvailableLiquidHandlers)
            {
                if (!liquidHandlers.ContainsKey(stimulatorInfo.Address))
                {
                    AddLiquidHandler(stimulatorInfo);
                }
            }

            // Handlers reported as invalid are also listed, with the invalid image and version
            // tooltip. AddLiquidHandler never auto-selects them.
            foreach (var stimulatorInfo in ViewModel.InvalidLiquidHandlers)
            {
                if (!liquidHandlers.ContainsKey(stimulatorInfo.Address))
                {
                    AddLiquidHandler(stimulatorInfo, false);
                }
            }

            // Keeps every address found in either list. Example: with available {A}, invalid {B}
            // and listed A, B, C, only C is removed.
            var hashSet = new HashSet<string>(ViewModel.AvailableLiquidHandlers.Concat(ViewModel.InvalidLiquidHandlers).Select(x => x.Address));
            foreach (var serial in liquidHandlers.Keys.ToList())
            {
                if (!hashSet.Contains(serial))
                {
                    RemoveLiquidHandler(serial);
                }
            }
        }

        /// <summary>
        /// Adds a headstage to the available list.
        /// </summary>
        /// <param name="headstageInfo">The information struct of the headstage to add.</param>
        private void AddHeadstage(InfoHeadstage headstageInfo)
        {
            // Guards against a second item for an equal headstage. Both the dictionary and the
            // ListView stay one-to-one.
            if (!headstages.ContainsKey(headstageInfo))
            {
                var item = new ListViewItem();
                // Sysavik headstages show both serial numbers, one per line, in the item text.
                if (headstageInfo.IsSysavik)
                {
                    item.ImageIndex = sysavikImageIndex;
                    item.ToolTipText = $"Multiwell-Incub8 Headstage (S/N: {headstageInfo.Serial} {headstageInfo.SysavikSerial})";
                    item.Text = $"{headstageInfo.Serial}\n{headstageInfo.SysavikSerial}";
                }
                else
                {
                    item.ImageIndex = headstageImageIndex;
                    item.ToolTipText = $"Multiwell-MEA Headstage (S/N: {headstageInfo.Serial})";
                    item.Text = $"{headstageInfo.Serial}";
                }
                // The bool Tag is read back by the selection handler to pick the headstage or
                // Sysavik base image.
                item.Tag = headstageInfo.IsSysavik;

                // The dictionary entry is written before the item joins the ListView, so a
                // selection event raised by the selection below already finds it.
                headstages.AddOrUpdate(headstageInfo, item, (k, i) => item);
                listViewHeadstages.Items.Add(item);
                // Preselects the item only if it equals the view model's choice.
                // listViewHeadstages.Select() also moves focus to the list.
                if (headstageInfo.Equals(ViewModel.SelectedHeadstage))
                {
                    item.Selected = true;
                    item.Focused = true;
                    listViewHeadstages.Select();
                }
                else
                {
                    item.Selected = false;
                    item.Focused = false;
                }
            }
        }

        /// <summary>
        /// Removes a headstage from the available list.
        /// </summary>
        /// <param name="serial"></param>
        private void RemoveHeadstage(InfoHeadstage serial)
        {
            if (headstages.ContainsKey(serial))
            {
                listViewHeadstages.Items.Remove(headstages[serial]);
                headstages.TryRemove(serial, out var _);
            }
        }

        /// <summary>
        /// Adds an LED stimulator to the available list.
        /// </summary>
        /// <param name="stimulator">The information struct of the LED stimulator to add.</param>
        private void AddLedStimulator(InfoLedStimulator stimulator)
        {
            if (!ledStimulators.ContainsKey(stimulator.SerialNumber))
            {
                var item = new ListViewItem {ImageIndex = ledImageIndex};
                // Only the 24-well and single-LED 96-well opto-stim layouts are supported. Any
                // other layout throws ArgumentException, which leaves UpdateLedStimulators without
                // finishing its pass.
                switch (stimulator.StimulatorPlate.PlateLayout)
                {
                    case InfoPlate.enPlateLayout.Plate_24W_Optostim:
                        item.Text = $"24 Well ({stimulator.SerialNumber})";
                        item.ToolTipText = $"MW24-opto-stim (S/N: {stimulator.SerialNumber})";
                        foreach (var led in stimulator.Leds)
                        {
                            // LED IDs are shown one-based: an ID of 0 appears as "LED 1".
                            item.ToolTipText += $"{Environment.NewLine}    LED {led.ID + 1}: {led.Name} ({led.Wavelength} nm)";
                        }
                        break;
                    case InfoPlate.enPlateLayout.Plate_96W_Optostim_Single:
                        item.Text = $"96 Well ({stimulator.SerialNumber})";
                        item.ToolTipText = $"MW96-opto-stim (S/N: {stimulator.SerialNumber})";
                        // The 96-well layout reads only Leds[0], so it needs at least one LED
                        // entry.
                        item.ToolTipText += $"{Environment.NewLine}    LED: {stimulator.Leds[0].Name} ({stimulator.Leds[0].Wavelength} nm)";
                        break;
                    default:
                        throw new ArgumentException("Unknown LED stimulator!");
                }

                ledStimulators.AddOrUpdate(stimulator.SerialNumber, item, (k, i) => item);
                listViewLed.Items.Add(item);
                // && binds tighter than ||. The item is selected if it is the view model's choice,
                // or if it is the only listed stimulator and an LED stimulator is needed. Example:
                // the first stimulator found while none is chosen makes Count 1 and is selected.
                if (ViewModel.SelectedLedStimulator?.SerialNumber == stimulator.SerialNumber
                    || ledStimulators.Count == 1 && ViewModel.NeedsLedStimulator)
                {
                    item.Selected = true;
                    listViewLed.Select();
                }
            }
        }

        /// <summary>
        /// Removes an LED stimulator from the available list.
        /// </summary>
        /// <param name="serial"></param>
        private void RemoveLedStimulator(string serial)
        {
            // Takes the item out of the ListView first and then drops the dictionary entry. An
            // unknown serial does nothing.
            if (ledStimulators.ContainsKey(serial))
            {
                listViewLed.Items.Remove(ledStimulators[serial]);
                ledStimulators.TryRemove(serial, out var _);
            }
        }

        /// <summary>
        /// Adds a liquid handler to the available list.
        /// </summary>
        /// <param name="info">The communication info struct of the liquid handler to add.</param>
        /// <param name="isValid">Flag, if the liquid handler is valid.</param>
        private void AddLiquidHandler(RobotCommunicationInfo info, bool isValid = true)
        {
            if (!liquidHandlers.ContainsKey(info.Address))
            {
                // Tag holds the RobotCommunicationInfo so the selection handler can check its
                // Opentrons API version later.
                var item = new ListViewItem
                {
                    ImageIndex = isValid ? liquidImageIndex : invalidLiquidIndex,
                    Text = info.Address,
                    Tag = info,
                    ToolTipText = $"Liquid Handler (S/N: {info.Address})"
                };
                if (!isValid)
                {
                    // The tooltip names both the installed and the expected API version.
                    item.ToolTipText += Environment.NewLine + $"Invalid Opentrons API version {info.OpentronsApiVersion}!";
                    item.ToolTipText += Environment.NewLine + $"Please install version {InfoPipettor.ExpectedOpentronsApiVersion}.";
                }

                liquidHandlers.AddOrUpdate(info.Address, item, (k, i) => item);
                listViewLiquid.Items.Add(item);
                // Only valid handlers can be preselected, either by matching the view model's
                // address or by being the only listed handler when one is needed.
                if (isValid)
                {
                    if (ViewModel.SelectedLiquidHandler?.Address == info.Address || liquidHandlers.Count == 1 && ViewModel.NeedsLiquidHandler)
                    {
                        item.Selected = true;
                        listViewLiquid.Select();
                    }
                }
            }
        }

        /// <summary>
        /// Removes a liquid handler from the available list.
        /// </summary>
        /// <param name="serial"></param>
        private void RemoveLiquidHandler(string serial)
        {
            if (liquidHandlers.ContainsKey(serial))
            {
                listViewLiquid.Items.Remove(liquidHandlers[serial]);
                liquidHandlers.TryRemove(serial, out var _);
            }
        }

        /// <summary>
        /// Processes changes in the selection in the headstages list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnListViewHeadstagesSelectedIndexChanged(object sender, EventArgs e)
        {
            // Recomputes every listed item's image from its selection state, then passes a newly
            // selected headstage to the view model.
            foreach (var item in headstages)
            {
                var listViewItem = item.Value;
                if (listViewItem.Index != -1)
                {
                    // Selected items add selectedOffset to their base image. Example: a selected
                    // Sysavik headstage shows 1 + 4 = 5.
                    var baseIndex = (bool) listViewItem.Tag ? sysavikImageIndex : headstageImageIndex;
                    SetImageIndex(listViewItem, false, baseIndex);
                    if (listViewItem.Selected)
                    {
                        var key = item.Key;
                        // Writes to the view model only when the choice differs. This avoids a
                        // repeat notification for a selection it already holds.
                        if (!key.Equals(ViewModel.SelectedHeadstage))
                        {
                            // Stores the matching instance from AvailableHeadstages, or null if
                            // none matches.
                            ViewModel.SelectedHeadstage = ViewModel.AvailableHeadstages.FirstOrDefault(x => key.Equals(x));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Image is base + 8 when in use, base + 4 when selected, otherwise base. Example: liquid
        /// base 3 gives 7 when selected.
        /// </summary>
        private void SetImageIndex(ListViewItem item, bool inUse, int baseIndex)
        {
            if (inUse)
            {
                item.ImageIndex = baseIndex + inUseOffset;
            }
            else if (item.Selected)
            {
                item.ImageIndex = baseIndex + selectedOffset;
            }
            else
            {
                item.ImageIndex = baseIndex;
            }
        }

        /// <summary>
        /// Processes changes in the selection in the LED list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnListViewLedSelectedIndexChanged(object sender, EventArgs e)
        {
            // Refreshes LED images and passes the selected serial's stimulator from
            // AvailableLedStimulators to the view model, or null if that serial is no longer
            // available.
            foreach (var item in ledStimulators)
            {
                var listViewItem = item.Value;
                var serial = item.Key;
                if (listViewItem.Index != -1)
                {
                    SetImageIndex(listViewItem, false, ledImageIndex);
                    if (listViewItem.Selected)
                    {
                        ViewModel.SelectedLedStimulator = ViewModel.AvailableLedStimulators.FirstOrDefault(x => x.SerialNumber == serial);
                    }
                }
            }

            // Clears the view model's choice when no listed item remains selected, for example
            // after the user clicks empty space in the list.
            if (ledStimulators.Values.All(x => x.Index == -1 || !x.Selected))
            {
                ViewModel.SelectedLedStimulator = null;
            }
        }

        /// <summary>
        /// Processes changes in the selection in the liquid list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnListViewLiquidSelectedIndexChanged(object sender, EventArgs e)
        {
            foreach (var item in liquidHandlers)
            {
                var listViewItem = item.Value;
                var address = item.Key;
                if (listViewItem.Index != -1)
                {
                    // A handler whose API version differs from
                    // InfoPipettor.ExpectedOpentronsApiVersion cannot become the view model's
                    // selection.
                    var info = listViewItem.Tag as RobotCommunicationInfo;
                    if (info != null && info.OpentronsApiVersion != InfoPipettor.ExpectedOpentronsApiVersion)
                    {
                        if (listViewItem.Selected)
                        {
                            // A selected invalid item gets 8 + 4 = 12, the invalid image. The view
                            // model selection is cleared and the method returns at once, so later
                            // items are not refreshed and the final check is skipped.
                            SetImageIndex(listViewItem, false, inUseOffset);
                            ViewModel.SelectedLiquidHandler = null;
                            return;
                        }
                        // An unselected invalid item uses image 12 directly.
                        SetImageIndex(listViewItem, false, invalidLiquidIndex);
                        continue;
                    }
                    // Valid handlers show image 3, or 7 when selected.
                    SetImageIndex(listViewItem, false, liquidImageIndex);
                    if (listViewItem.Selected)
                    {
                        // Looks only among AvailableLiquidHandlers, so the result is null for an
                        // address that is no longer available.
                        ViewModel.SelectedLiquidHandler = ViewModel.AvailableLiquidHandlers.FirstOrDefault(x => x.Address == address);
                    }
                }
            }

            // Clears the handler selection when nothing in the list is selected.
            if (liquidHandlers.Values.All(x => x.Index == -1 || !x.Selected))
            {
                ViewModel.SelectedLiquidHandler = null;
            }
        }

        /// <summary>
        /// Processes a click in the customize button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonCustomizeClick(object sender, EventArgs e)
        {
            // Edits a copy, so cancelling the customization dialog leaves the current experiment
            // untouched.
            var customized = new ExperimentDefinitionSettings();
            customized.Copy(ViewModel.SelectedExperiment, true);

            using (var dlg = new ExperimentSettingsCustomizationDlg(customized))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Assigning triggers the SelectedExperiment notification. The selections are
                    // then resynced and the customized experiment is saved as the default file.
                    ViewModel.SelectedExperiment = customized;
                    UpdateSelectedHeadstage();
                    UpdateSelectedLedStimulator();
                    UpdateSelectedLiquidHandler();
                    ViewModel.SelectedExperiment.WriteToDefaultExperimentFile();
                }
            }
        }

        /// <summary>
        /// Quits the program.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            // This button is labelled Quit. The caller sees DialogResult.Cancel, while OK closes
            // through buttonOK's DialogResult.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Rescans for available devices.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonRescanClick(object sender, EventArgs e)
        {
            lock (syncLock)
            {
                // New device lists reach the dialog through the view model's property
                // notifications.
                ViewModel.Rescan();
            }
        }

        /// <summary>
        /// Processes device state changes sent by the connection service.
        /// </summary>
        /// <param name="sharedMemoryEventArgs">The event args containing the shared memory information.</param>
        public void DeviceChanged(SharedMemoryEventArgs sharedMemoryEventArgs)
        {
            // The report is handled on the UI thread, so the lock is never held while waiting for it.
            if (InvokeRequired)
            {
                Invoke(new Action<SharedMemoryEventArgs>(DeviceChanged), sharedMemoryEventArgs);
                return;
            }

            lock (syncLock)
            {
                // The headstages named in this report. Headstages not mentioned keep being treated
                // as enabled.
                var existingHeadstages = sharedMemoryEventArgs.SharedMemoryInfos.Select(i => i.HeadstageInfo).ToList();
                InfoHeadstage selectableHeadstage = null;
                foreach (var headstage in ViewModel.AvailableHeadstages)
                {
                    // A headstage is enabled unless the report lists an equal headstage marked
                    // disabled. Example: available A and B, report lists A disabled, gives A false
                    // and B true.
                    headstage.Enabled = !existingHeadstages.Contains(headstage) 
                                      || existingHeadstages.First(i => i.Equals(headstage)).Enabled;
                    // Remembers the first enabled headstage in AvailableHeadstages order as a
                    // fallback selection.
                    if (selectableHeadstage == null && headstage.Enabled)
                    {
                        selectableHeadstage = headstage;
                    }
                }

                // refresh the displayed list of available headstages
                UpdateForPropertyChanged(nameof(ViewModel.AvailableHeadstages));

                // If the report disables the selected headstage, the selection moves to the
                // fallback. This is null when no headstage is enabled.
                if (existingHeadstages.Contains(ViewModel.SelectedHeadstage) 
                    && !existingHeadstages.First(i => i.Equals(ViewModel.SelectedHeadstage)).Enabled)
                {
                    ViewModel.SelectedHeadstage = selectableHeadstage;
                }
            }
        }

        /// <summary>
        /// Releases the unmanaged and (optionally) managed resources.
        /// </summary>
        /// <param name="disposing">True to release both, managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which owns the image list and tooltip, and the
            // experiment settings display.
            if (disposing)
            {
                components?.Dispose();
                experimentSettings?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the form has a 70 px problem label row, a content row and a 50 px
        /// button row. The content row splits into the experiment group on the left and three
        /// stacked device groups on the right. Each device group holds its list and a 50 px status
        /// picture. The image list is loaded from resources, and list and button events are wired
        /// here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(ExperimentDeviceSelectionDlg));
            tableLayoutPanel1 = new TableLayoutPanel();
            labelProblemDescription = new Label();
            tableLayoutPanel2 = new TableLayoutPanel();
            tableLayoutPanel3 = new TableLayoutPanel();
            groupBoxHeadstages = new GroupBox();
            tableLayoutPanel6 = new TableLayoutPanel();
            listViewHeadstages = new ListView();
            imageList32x32 = new ImageList(components);
            pictureBoxHeadstages = new PictureBox();
            groupBoxLed = new GroupBox();
            tableLayoutPanel7 = new TableLayoutPanel();
            listViewLed = new ListView();
            pictureBoxLedStimulators = new PictureBox();
            groupBoxLiquid = new GroupBox();
            tableLayoutPanel8 = new TableLayoutPanel();
            listViewLiquid = new ListView();
            pictureBoxLiquidHandlers = new PictureBox();
            groupBox1 = new GroupBox();
            tableLayoutPanel4 = new TableLayoutPanel();
            labelExperimentName = new Label();
            tableLayoutPanelExperimentDetails = new TableLayoutPanel();
            richTextBoxExpDescription = new RichTextBox();
            buttonChangeExperiment = new Button();
            panel1 = new Panel();
            buttonRescan = new Button();
            buttonCancel = new Button();
            buttonOK = new Button();
            toolTip1 = new ToolTip(components);
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            groupBoxHeadstages.SuspendLayout();
            tableLayoutPanel6.SuspendLayout();
            ((ISupportInitialize) pictureBoxHeadstages).BeginInit();
            groupBoxLed.SuspendLayout();
            tableLayoutPanel7.SuspendLayout();
            ((ISupportInitialize) pictureBoxLedStimulators).BeginInit();
            groupBoxLiquid.SuspendLayout();
            tableLayoutPanel8.SuspendLayout();
            ((ISupportInitialize) pictureBoxLiquidHandlers).BeginInit();
            groupBox1.SuspendLayout();
            tableLayoutPanel4.SuspendLayout();
            tableLayoutPanelExperimentDetails.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            //
            // tableLayoutPanel1
            //
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(labelProblemDescription, 0, 0);
            tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 0, 1);
            tableLayoutPanel1.Controls.Add(panel1, 0, 2);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 70F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tableLayoutPanel1.Size = new System.Drawing.Size(844, 519);
            tableLayoutPanel1.TabIndex = 0;
            //
            // labelProblemDescription
            //
            labelProblemDescription.Anchor = AnchorStyles.None;
            labelProblemDescription.AutoSize = true;
            labelProblemDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            labelProblemDescription.Location = new System.Drawing.Point(310, 25);
            labelProblemDescription.Name = "labelProblemDescription";
            labelProblemDescription.Size = new System.Drawing.Size(223, 20);
            labelProblemDescription.TabIndex = 3;
            labelProblemDescription.Text = "Problem description goes here";
            //
            // tableLayoutPanel2
            //
            tableLayoutPanel2.ColumnCount = 2;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel2.Controls.Add(tableLayoutPanel3, 1, 0);
            tableLayoutPanel2.Controls.Add(groupBox1, 0, 0);
            tableLayoutPanel2.Dock = DockStyle.Fill;
            tableLayoutPanel2.Location = new System.Drawing.Point(3, 73);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel2.Size = new System.Drawing.Size(838, 393);
            tableLayoutPanel2.TabIndex = 0;
            //
            // tableLayoutPanel3
            //
            tableLayoutPanel3.ColumnCount = 1;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel3.Controls.Add(groupBoxHeadstages, 0, 0);
            tableLayoutPanel3.Controls.Add(groupBoxLed, 0, 1);
            tableLayoutPanel3.Controls.Add(groupBoxLiquid, 0, 2);
            tableLayoutPanel3.Dock = DockStyle.Fill;
            tableLayoutPanel3.Location = new System.Drawing.Point(422, 3);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 3;
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
            tableLayoutPanel3.Size = new System.Drawing.Size(413, 387);
            tableLayoutPanel3.TabIndex = 1;
            //
            // groupBoxHeadstages
            //
            groupBoxHeadstages.Controls.Add(tableLayoutPanel6);
            groupBoxHeadstages.Dock = DockStyle.Fill;
            groupBoxHeadstages.Location = new System.Drawing.Point(3, 3);
            groupBoxHeadstages.Name = "groupBoxHeadstages";
            groupBoxHeadstages.Size = new System.Drawing.Size(407, 123);
            groupBoxHeadstages.TabIndex = 0;
            groupBoxHeadstages.TabStop = false;
            groupBoxHeadstages.Text = "Available Headstages";
            //
            // tableLayoutPanel6
            //
            tableLayoutPanel6.ColumnCount = 2;
            tableLayoutPanel6.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel6.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50F));
            tableLayoutPanel6.Controls.Add(listViewHeadstages, 0, 0);
            tableLayoutPanel6.Controls.Add(pictureBoxHeadstages, 1, 0);
            tableLayoutPanel6.Dock = DockStyle.Fill;
            tableLayoutPanel6.Location = new System.Drawing.Point(3, 16);
            tableLayoutPanel6.Name = "tableLayoutPanel6";
            tableLayoutPanel6.RowCount = 1;
            tableLayoutPanel6.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel6.Size = new System.Drawing.Size(401, 104);
            tableLayoutPanel6.TabIndex = 0;
            //
            // listViewHeadstages
            //
            listViewHeadstages.Dock = DockStyle.Fill;
            listViewHeadstages.HideSelection = false;
            listViewHeadstages.LargeImageList = imageList32x32;
            listViewHeadstages.Location = new System.Drawing.Point(3, 3);
            listViewHeadstages.Name = "listViewHeadstages";
            listViewHeadstages.ShowItemToolTips = true;
            listViewHeadstages.Size = new System.Drawing.Size(345, 98);
            listViewHeadstages.TabIndex = 1;
            listViewHeadstages.UseCompatibleStateImageBehavior = false;
            listViewHeadstages.SelectedIndexChanged += OnListViewHeadstagesSelectedIndexChanged;
            //
            // imageList32x32
            //
            imageList32x32.ImageStream = (ImageListStreamer) resources.GetObject("imageList32x32.ImageStream");
            imageList32x32.TransparentColor = System.Drawing.Color.Transparent;
            imageList32x32.Images.SetKeyName(0, "Headstage");
            imageList32x32.Images.SetKeyName(1, "Incub8-dis_32.png");
            imageList32x32.Images.SetKeyName(2, "LED");
            imageList32x32.Images.SetKeyName(3, "MEA-Xpress-dis_32.png");
            imageList32x32.Images.SetKeyName(4, "Headstage_selected");
            imageList32x32.Images.SetKeyName(5, "Incub8-en_32.png");
            imageList32x32.Images.SetKeyName(6, "LED_selected");
            imageList32x32.Images.SetKeyName(7, "MEA-Xpress-en_32.png");
            imageList32x32.Images.SetKeyName(8, "Headstage_in_use");
            imageList32x32.Images.SetKeyName(9, "Sysavik_in_use");
            imageList32x32.Images.SetKeyName(10, "LED_in_use");
            imageList32x32.Images.SetKeyName(11, "Liquid_in_use");
            imageList32x32.Images.SetKeyName(12, "MW-MEA-Xpress-invalid_32.png");
            //
            // pictureBoxHeadstages
            //
            pictureBoxHeadstages.Anchor = AnchorStyles.None;
            pictureBoxHeadstages.Image = Resources.Alert_en_48;
            pictureBoxHeadstages.Location = new System.Drawing.Point(354, 27);
            pictureBoxHeadstages.Name = "pictureBoxHeadstages";
            pictureBoxHeadstages.Size = new System.Drawing.Size(44, 50);
            pictureBoxHeadstages.TabIndex = 2;
            pictureBoxHeadstages.TabStop = false;
            //
            // groupBoxLed
            //
            groupBoxLed.Controls.Add(tableLayoutPanel7);
            groupBoxLed.Dock = DockStyle.Fill;
            groupBoxLed.Location = new System.Drawing.Point(3, 132);
            groupBoxLed.Name = "groupBoxLed";
            groupBoxLed.Size = new System.Drawing.Size(407, 123);
            groupBoxLed.TabIndex = 1;
            groupBoxLed.TabStop = false;
            groupBoxLed.Text = "Available LED Stimulators";
            //
            // tableLayoutPanel7
            //
            tableLayoutPanel7.ColumnCount = 2;
            tableLayoutPanel7.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel7.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50F));
            tableLayoutPanel7.Controls.Add(listViewLed, 0, 0);
            tableLayoutPanel7.Controls.Add(pictureBoxLedStimulators, 1, 0);
            tableLayoutPanel7.Dock = DockStyle.Fill;
            tableLayoutPanel7.Location = new System.Drawing.Point(3, 16);
            tableLayoutPanel7.Name = "tableLayoutPanel7";
            tableLayoutPanel7.RowCount = 1;
            tableLayoutPanel7.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel7.Size = new System.Drawing.Size(401, 104);
            tableLayoutPanel7.TabIndex = 1;
            //
            // listViewLed
            //
            listViewLed.Dock = DockStyle.Fill;
            listViewLed.HideSelection = false;
            listViewLed.LargeImageList = imageList32x32;
            listViewLed.Location = new System.Drawing.Point(3, 3);
            listViewLed.Name = "listViewLed";
            listViewLed.ShowItemToolTips = true;
            listViewLed.Size = new System.Drawing.Size(345, 98);
            listViewLed.TabIndex = 1;
            listViewLed.UseCompatibleStateImageBehavior = false;
            listViewLed.SelectedIndexChanged += OnListViewLedSelectedIndexChanged;
            //
            // pictureBoxLedStimulators
            //
            pictureBoxLedStimulators.Anchor = AnchorStyles.None;
            pictureBoxLedStimulators.Image = Resources.Alert_en_48;
            pictureBoxLedStimulators.Location = new System.Drawing.Point(354, 27);
            pictureBoxLedStimulators.Name = "pictureBoxLedStimulators";
            pictureBoxLedStimulators.Size = new System.Drawing.Size(44, 50);
            pictureBoxLedStimulators.TabIndex = 2;
            pictureBoxLedStimulators.TabStop = false;
            //
            // groupBoxLiquid
            //
            groupBoxLiquid.Controls.Add(tableLayoutPanel8);
            groupBoxLiquid.Dock = DockStyle.Fill;
            groupBoxLiquid.Location = new System.Drawing.Point(3, 261);
            groupBoxLiquid.Name = "groupBoxLiquid";
            groupBoxLiquid.Size = new System.Drawing.Size(407, 123);
            groupBoxLiquid.TabIndex = 2;
            groupBoxLiquid.TabStop = false;
            groupBoxLiquid.Text = "Available Liquid Handlers";
            //
            // tableLayoutPanel8
            //
            tableLayoutPanel8.ColumnCount = 2;
            tableLayoutPanel8.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel8.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50F));
            tableLayoutPanel8.Controls.Add(listViewLiquid, 0, 0);
            tableLayoutPanel8.Controls.Add(pictureBoxLiquidHandlers, 1, 0);
            tableLayoutPanel8.Dock = DockStyle.Fill;
            tableLayoutPanel8.Location = new System.Drawing.Point(3, 16);
            tableLayoutPanel8.Name = "tableLayoutPanel8";
            tableLayoutPanel8.RowCount = 1;
            tableLayoutPanel8.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel8.Size = new System.Drawing.Size(401, 104);
            tableLayoutPanel8.TabIndex = 1;
            //
            // listViewLiquid
            //
            listViewLiquid.Dock = DockStyle.Fill;
            listViewLiquid.HideSelection = false;
            listViewLiquid.LargeImageList = imageList32x32;
            listViewLiquid.Location = new System.Drawing.Point(3, 3);
            listViewLiquid.Name = "listViewLiquid";
            listViewLiquid.ShowItemToolTips = true;
            listViewLiquid.Size = new System.Drawing.Size(345, 98);
            listViewLiquid.TabIndex = 1;
            listViewLiquid.UseCompatibleStateImageBehavior = false;
            listViewLiquid.SelectedIndexChanged += OnListViewLiquidSelectedIndexChanged;
            //
            // pictureBoxLiquidHandlers
            //
            pictureBoxLiquidHandlers.Anchor = AnchorStyles.None;
            pictureBoxLiquidHandlers.Image = Resources.Alert_en_48;
            pictureBoxLiquidHandlers.Location = new System.Drawing.Point(354, 27);
            pictureBoxLiquidHandlers.Name = "pictureBoxLiquidHandlers";
            pictureBoxLiquidHandlers.Size = new System.Drawing.Size(44, 50);
            pictureBoxLiquidHandlers.TabIndex = 2;
            pictureBoxLiquidHandlers.TabStop = false;
            //
            // groupBox1
            //
            groupBox1.Controls.Add(tableLayoutPanel4);
            groupBox1.Dock = DockStyle.Fill;
            groupBox1.Location = new System.Drawing.Point(3, 3);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(413, 387);
            groupBox1.TabIndex = 2;
            groupBox1.TabStop = false;
            groupBox1.Text = "Selected Experiment";
            //
            // tableLayoutPanel4
            //
            tableLayoutPanel4.ColumnCount = 1;
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel4.Controls.Add(labelExperimentName, 0, 0);
            tableLayoutPanel4.Controls.Add(tableLayoutPanelExperimentDetails, 0, 1);
            tableLayoutPanel4.Controls.Add(buttonChangeExperiment, 0, 2);
            tableLayoutPanel4.Dock = DockStyle.Fill;
            tableLayoutPanel4.Location = new System.Drawing.Point(3, 16);
            tableLayoutPanel4.Name = "tableLayoutPanel4";
            tableLayoutPanel4.RowCount = 3;
            tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tableLayoutPanel4.Size = new System.Drawing.Size(407, 368);
            tableLayoutPanel4.TabIndex = 3;
            //
            // labelExperimentName
            //
            labelExperimentName.Anchor = AnchorStyles.Left;
            labelExperimentName.AutoSize = true;
            labelExperimentName.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            labelExperimentName.Location = new System.Drawing.Point(3, 15);
            labelExperimentName.Name = "labelExperimentName";
            labelExperimentName.Size = new System.Drawing.Size(135, 20);
            labelExperimentName.TabIndex = 2;
            labelExperimentName.Text = "Experiment Name";
            //
            // tableLayoutPanelExperimentDetails
            //
            tableLayoutPanelExperimentDetails.ColumnCount = 2;
            tableLayoutPanelExperimentDetails.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanelExperimentDetails.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanelExperimentDetails.Controls.Add(richTextBoxExpDescription, 0, 0);
            tableLayoutPanelExperimentDetails.Dock = DockStyle.Fill;
            tableLayoutPanelExperimentDetails.Location = new System.Drawing.Point(3, 53);
            tableLayoutPanelExperimentDetails.Name = "tableLayoutPanelExperimentDetails";
            tableLayoutPanelExperimentDetails.RowCount = 1;
            tableLayoutPanelExperimentDetails.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanelExperimentDetails.Size = new System.Drawing.Size(401, 262);
            tableLayoutPanelExperimentDetails.TabIndex = 0;
            //
            // richTextBoxExpDescription
            //
            richTextBoxExpDescription.BackColor = System.Drawing.Color.White;
            richTextBoxExpDescription.BorderStyle = BorderStyle.None;
            richTextBoxExpDescription.Dock = DockStyle.Fill;
            richTextBoxExpDescription.Location = new System.Drawing.Point(3, 3);
            richTextBoxExpDescription.Name = "richTextBoxExpDescription";
            richTextBoxExpDescription.ReadOnly = true;
            richTextBoxExpDescription.Size = new System.Drawing.Size(194, 256);
            richTextBoxExpDescription.TabIndex = 3;
            richTextBoxExpDescription.Text = "";
            //
            // buttonChangeExperiment
            //
            buttonChangeExperiment.Anchor = AnchorStyles.None;
            buttonChangeExperiment.Location = new System.Drawing.Point(144, 323);
            buttonChangeExperiment.Name = "buttonChangeExperiment";
            buttonChangeExperiment.Size = new System.Drawing.Size(119, 39);
            buttonChangeExperiment.TabIndex = 3;
            buttonChangeExperiment.Text = "Customize Experiment";
            toolTip1.SetToolTip(buttonChangeExperiment, "Customize the selected software modules for the current experiment");
            buttonChangeExperiment.UseVisualStyleBackColor = true;
            buttonChangeExperiment.Click += OnButtonCustomizeClick;
            //
            // panel1
            //
            panel1.Controls.Add(buttonRescan);
            panel1.Controls.Add(buttonCancel);
            panel1.Controls.Add(buttonOK);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new System.Drawing.Point(3, 472);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(838, 44);
            panel1.TabIndex = 1;
            //
            // buttonRescan
            //
            buttonRescan.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonRescan.Location = new System.Drawing.Point(417, 3);
            buttonRescan.Name = "buttonRescan";
            buttonRescan.Size = new System.Drawing.Size(113, 39);
            buttonRescan.TabIndex = 4;
            buttonRescan.Text = "Rescan";
            toolTip1.SetToolTip(buttonRescan, "Rescan for available devices");
            buttonRescan.UseVisualStyleBackColor = true;
            buttonRescan.Click += OnButtonRescanClick;
            //
            // buttonCancel
            //
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Location = new System.Drawing.Point(577, 3);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(113, 39);
            buttonCancel.TabIndex = 3;
            buttonCancel.Text = "Quit";
            toolTip1.SetToolTip(buttonCancel, "Quit the software");
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += OnButtonCancelClick;
            //
            // buttonOK
            //
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new System.Drawing.Point(705, 3);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(113, 39);
            buttonOK.TabIndex = 0;
            buttonOK.Text = "OK";
            toolTip1.SetToolTip(buttonOK, "Confirm the selected devices");
            buttonOK.UseVisualStyleBackColor = true;
            //
            // ExperimentDeviceSelectionDlg
            //
            AcceptButton = buttonOK;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(844, 519);
            Controls.Add(tableLayoutPanel1);
            Icon = (System.Drawing.Icon) resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ExperimentDeviceSelectionDlg";
            Text = "Device and Experiment Selection";
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel3.ResumeLayout(false);
            groupBoxHeadstages.ResumeLayout(false);
            tableLayoutPanel6.ResumeLayout(false);
            ((ISupportInitialize) pictureBoxHeadstages).EndInit();
            groupBoxLed.ResumeLayout(false);
            tableLayoutPanel7.ResumeLayout(false);
            ((ISupportInitialize) pictureBoxLedStimulators).EndInit();
            groupBoxLiquid.ResumeLayout(false);
            tableLayoutPanel8.ResumeLayout(false);
            ((ISupportInitialize) pictureBoxLiquidHandlers).EndInit();
            groupBox1.ResumeLayout(false);
            tableLayoutPanel4.ResumeLayout(false);
            tableLayoutPanel4.PerformLayout();
            tableLayoutPanelExperimentDetails.ResumeLayout(false);
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Used by UpdateForPropertyChanged to marshal itself onto the UI thread through Invoke.
        /// </summary>
        private delegate void DelegateUpdateForPropertyChanged(string propertyName);
    }
}
