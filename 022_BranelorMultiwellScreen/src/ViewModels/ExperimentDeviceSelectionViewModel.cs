/*
 * Keeps the device choices for an experiment in step with the device states that a DeviceControl
 * reports, and tells the user whether the choice is complete. Initialize stores the DeviceControl,
 * subscribes to its state event and takes a first snapshot. Each later event, and each Rescan,
 * runs the same pair: SetState, then UpdateSelectedDevices. SetState rebuilds the device lists,
 * rebinds the current selections to the new objects and updates which device kinds are needed, and
 * UpdateSelectedDevices then picks or clears selections. Every selection setter ends in
 * CheckValid, which reads the DeviceControl, so Initialize must run before any selection is set.
 */
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.ScreenControls;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.GUI.ViewModels;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Branelor.MultiwellScreen.ViewModels
{
    public class ExperimentDeviceSelectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised after SelectedExperiment takes a new value and that value has been handed to the
        /// DeviceControl.
        /// </summary>
        public event EventHandler EvtExperimentChanged;

        /// <summary>
        /// Set by Initialize. CheckValid, Rescan and the SelectedExperiment setter all read it, so
        /// they need Initialize to have run first.
        /// </summary>
        private DeviceControl deviceControl;


        /// <summary>
        /// SetState fills this with every reported headstage, including the invalid ones, so a
        /// headstage flagged for a firmware update can still be selected.
        /// </summary>
        private ImmutableList<InfoHeadstage> availableHeadstages;
        public ImmutableList<InfoHeadstage> AvailableHeadstages
        {
            get => availableHeadstages; set
            {
                availableHeadstages = value;
                OnPropertyChanged(nameof(AvailableHeadstages));
            }
        }

        /// <summary>
        /// Headstages reported as invalid; CheckValid uses this list for the firmware flag. The
        /// constructor does not set it, so it stays null until SetState runs.
        /// </summary>
        private ImmutableList<InfoHeadstage> invalidHeadstages;
        public ImmutableList<InfoHeadstage> InvalidHeadstages
        {
            get => invalidHeadstages; set
            {
                invalidHeadstages = value;
                OnPropertyChanged(nameof(InvalidHeadstages));
            }
        }


        private ImmutableList<InfoLedStimulator> availableLedStimulators;
        public ImmutableList<InfoLedStimulator> AvailableLedStimulators
        {
            get => availableLedStimulators; set
            {
                availableLedStimulators = value;
                OnPropertyChanged(nameof(AvailableLedStimulators));
            }
        }

        private ImmutableList<RobotCommunicationInfo> availableLiquidHandlers;
        public ImmutableList<RobotCommunicationInfo> AvailableLiquidHandlers
        {
            get => availableLiquidHandlers; set
            {
                availableLiquidHandlers = value;
                OnPropertyChanged(nameof(AvailableLiquidHandlers));
            }
        }

        private ImmutableList<RobotCommunicationInfo> invalidLiquidHandlers;
        public ImmutableList<RobotCommunicationInfo> InvalidLiquidHandlers
        {
            get => invalidLiquidHandlers; set
            {
                invalidLiquidHandlers = value;
                OnPropertyChanged(nameof(InvalidLiquidHandlers));
            }
        }

        private InfoHeadstage selectedHeadstage;
        public InfoHeadstage SelectedHeadstage
        {
            get => selectedHeadstage; set
            {
                // Compares with Equals. When the current value is null, the null-conditional gives
                // null, which is not true, so assigning null over null still raises the change and
                // rechecks validity.
                if (selectedHeadstage?.Equals(value) != true)
                {
                    selectedHeadstage = value;
                    OnPropertyChanged(nameof(SelectedHeadstage));
                    CheckValid();
                }
            }
        }

        private InfoLedStimulator selectedLedStimulator;
        public InfoLedStimulator SelectedLedStimulator
        {
            get => selectedLedStimulator; set
            {
                // Reference comparison: an equal device object taken from a fresh list still
                // counts as a change and triggers CheckValid.
                if (!ReferenceEquals(selectedLedStimulator, value))
                {
                    selectedLedStimulator = value;
                    OnPropertyChanged(nameof(SelectedLedStimulator));
                    CheckValid();
                }
            }
        }

        private RobotCommunicationInfo selectedLiquidHandler;
        public RobotCommunicationInfo SelectedLiquidHandler
        {
            get => selectedLiquidHandler; set
            {
                if (!ReferenceEquals(selectedLiquidHandler, value))
                {
                    selectedLiquidHandler = value;
                    OnPropertyChanged(nameof(SelectedLiquidHandler));
                    CheckValid();
                }
            }
        }

        private ExperimentDefinitionSettings selectedExperiment;
        public ExperimentDefinitionSettings SelectedExperiment
        {
            get => selectedExperiment; set
            {
                // Equals decides whether the value is the same. The null-to-null case is handled
                // just below, because the null-conditional would otherwise treat it as a change.
                if (!(selectedExperiment?.Equals(value) ?? false))
                {
                    if (selectedExperiment == null && value == null)
                    {
                        return;
                    }

                    selectedExperiment = value;

                    // This snapshot supplies the LED and liquid handler availability that is
                    // copied onto the new experiment.
                    DeviceControl.DeviceStates state = deviceControl.GetState();

                    if (selectedExperiment != null)
                    {
                        selectedExperiment.LedStimulationAvailable = state.LedStimulators.IsAvailable;
                        selectedExperiment.LiquidHandlerAvailable = state.LiquidHandlers.IsAvailable;

                        if (deviceControl != null)
                        {
                            // Pushing the choice into DeviceControl makes it the experiment that
                            // CheckValid reads for the robot pipetting rule.
                            deviceControl.Experiment = selectedExperiment;
                        }
                    }

                    OnPropertyChanged(nameof(SelectedExperiment));
                    EvtExperimentChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private bool isValidHeadstageSelection;
        public bool IsValidHeadstageSelection
        {
            get => isValidHeadstageSelection; set
            {
                if (isValidHeadstageSelection != value)
                {
                    isValidHeadstageSelection = value;
                    OnPropertyChanged(nameof(IsValidHeadstageSelection));
                }
            }
        }

        private bool isValidHeadstageFirmware;
        public bool IsValidHeadstageFirmware
        {
            get => isValidHeadstageFirmware; set
            {
                if (isValidHeadstageFirmware != value)
                {
                    isValidHeadstageFirmware = value;
                    OnPropertyChanged(nameof(IsValidHeadstageFirmware));
                }
            }
        }


        private bool isValidLedSelection;
        public bool IsValidLedSelection
        {
            get => isValidLedSelection; set
            {
                if (isValidLedSelection != value)
                {
                    isValidLedSelection = value;
                    OnPropertyChanged(nameof(IsValidLedSelection));
                }
            }
        }

        private bool isValidLiquidSelection;
        public bool IsValidLiquidSelection
        {
            get => isValidLiquidSelection; set
            {
                if (isValidLiquidSelection != value)
                {
                    isValidLiquidSelection = value;
                    OnPropertyChanged(nameof(IsValidLiquidSelection));
                }
            }
        }


        private bool needsHeadstage;
        public bool NeedsHeadstage
        {
            get => needsHeadstage; set
            {
                if (needsHeadstage != value)
                {
                    needsHeadstage = value;
                    OnPropertyChanged(nameof(NeedsHeadstage));
                }
            }
        }

        private bool needsLedStimulator;
        public bool NeedsLedStimulator
        {
            get => needsLedStimulator; set
            {
                if (needsLedStimulator != value)
                {
                    needsLedStimulator = value;
                    OnPropertyChanged(nameof(NeedsLedStimulator));
                }
            }
        }

        private bool needsLiquidHandler;
        public bool NeedsLiquidHandler
        {
            get => needsLiquidHandler; set
            {
                if (needsLiquidHandler != value)
                {
                    needsLiquidHandler = value;
                    OnPropertyChanged(nameof(NeedsLiquidHandler));
                }
            }
        }


        private string problemDescription;
        public string ProblemDescription { get => problemDescription; set 
            {
                if (problemDescription != value)
                {
                    problemDescription = value;
                    OnPropertyChanged(nameof(ProblemDescription));
                }
            } 
        }

        private bool isValid;
        public bool IsValid { get => isValid; set { if (isValid != value) { isValid = value; OnPropertyChanged(nameof(IsValid));} } }


        public ExperimentDeviceSelectionViewModel()
        {
            AvailableHeadstages = ImmutableList<InfoHeadstage>.Empty;
            AvailableLedStimulators = ImmutableList<InfoLedStimulator>.Empty;
            AvailableLiquidHandlers = ImmutableList<RobotCommunicationInfo>.Empty;
            InvalidLiquidHandlers = ImmutableList<RobotCommunicationInfo>.Empty;
            ProblemDescription = String.Empty;
        }


        public void Initialize(DeviceControl deviceControl)
        {
            if (this.deviceControl != null)
            {
                // Detaches the handler from a previous DeviceControl, so calling Initialize again
                // does not leave two sources feeding SetState.
                this.deviceControl.EvtDeviceControlState -= OnDeviceControlState;
            }


            this.deviceControl = deviceControl;
            this.deviceControl.EvtDeviceControlState += OnDeviceControlState;

            DeviceControl.DeviceStates state = deviceControl.GetState();

            // This first estimate requires exactly one headstage in total: a total count of 2
            // gives false even when both kinds report valid. CheckValid, which runs from SetState
            // below, recomputes the flag from the selection.
            IsValidHeadstageSelection = (state.MultiwellMeaHeadstages.IsValid || state.MultiwellSysavikHeadstages.IsValid) && state.TotalAvailableHeadstageCount == 1;
            IsValidHeadstageFirmware = IsValidHeadstageSelection;
            IsValidLedSelection = state.LedStimulators.IsValid;
            IsValidLiquidSelection = state.LiquidHandlers.IsValid;

            // When the experiment differs from the current one, the setter copies device
            // availability onto it and raises EvtExperimentChanged.
            SelectedExperiment = deviceControl.Experiment;

            // SetState must come before UpdateSelectedDevices, so that selections are chosen from
            // the new lists and the new Needs flags.
            SetState(state);

            UpdateSelectedDevices();
        }



        private void UpdateSelectedDevices()
        {
            // Only enabled headstages are offered for automatic choice; the LED and liquid handler
            // lists are used whole.
            SelectedHeadstage = UpdateDeviceSelection<InfoHeadstage>(ImmutableList <InfoHeadstage>.Empty.AddRange(AvailableHeadstages.Where(hs => hs.Enabled)),  SelectedHeadstage, NeedsHeadstage);
            SelectedLedStimulator = UpdateDeviceSelection<InfoLedStimulator>(AvailableLedStimulators, SelectedLedStimulator, NeedsLedStimulator);
            SelectedLiquidHandler = UpdateDeviceSelection<RobotCommunicationInfo>(AvailableLiquidHandlers, SelectedLiquidHandler, NeedsLiquidHandler);
        }

        /// <summary>
        /// Keeps a selection only if the list still contains it. When the kind is needed and
        /// nothing is selected, it picks the first entry; when the kind is not needed, it returns
        /// default. Example: the kind is needed, the list is [A, B] and the selection is C, which
        /// is not in the list, so C is dropped and A is returned. If the kind is not needed, the
        /// result is null whatever the list holds.
        /// </summary>
        private T UpdateDeviceSelection<T>(ImmutableList<T> available, T selected, bool needed)
        {
            if (selected != null && !available.Contains(selected))
            {
                selected = default(T);
            }

            if (needed)
            {
                if (available.Count > 0 && ReferenceEquals(selected, null))
                {
                    return available[0];
                }
                else
                {
                    return selected;
                }
            }
            else
            {
                return default(T);
            }
        }

        private void CheckValid()
        {

            // Each selection flag is true when its device kind is not needed or a device of that
            // kind is selected.
            IsValidHeadstageSelection = !NeedsHeadstage || SelectedHeadstage != null;
            if (deviceControl.Experiment != null && deviceControl.Experiment.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot && SelectedHeadstage != null)
            {
                // Pipetting experiments cannot run on an sysavik headstage, so choosing one makes
                // the headstage selection invalid.
                IsValidHeadstageSelection &= !SelectedHeadstage.IsSysavik;
            }

            // Parsed as (selection valid && headstage listed invalid) ? false : true, so the flag
            // is false only for a valid selection of a listed headstage. With no selection, or an
            // invalid one, it stays true.
            IsValidHeadstageFirmware = IsValidHeadstageSelection && InvalidHeadstages.Contains(SelectedHeadstage) ? false : true;
            IsValidLedSelection = !NeedsLedStimulator || SelectedLedStimulator != null;
            IsValidLiquidSelection = !NeedsLiquidHandler || SelectedLiquidHandler != null;

            // IsValid leaves out the firmware flag, which only chooses between the two messages
            // below.
            IsValid = IsValidHeadstageSelection && IsValidLedSelection && IsValidLiquidSelection;

            if (IsValid)
            {
                if (IsValidHeadstageFirmware)
                {
                    ProblemDescription = "Everything okay, you may return to the experiment";
                }
                else
                {
                    ProblemDescription = "Selected headstage needs a firmware update! Press OK to continue with update!";
                }
            }
            else
            {
                // Missing hardware is reported before a missing selection, in the order headstage,
                // LED stimulator, liquid handler.
                if (NeedsHeadstage && AvailableHeadstages.Count == 0)
                {
                    ProblemDescription = "A Multiwell headstage is needed, please make sure that it is connected to the PC!";
                }
                else if (NeedsLedStimulator && AvailableLedStimulators.Count == 0)
                {
                    ProblemDescription = "A Multiwell LED stimulator is needed, please make sure that it is connected to the PC!";
                }
                else if (NeedsLiquidHandler && AvailableLiquidHandlers.Count == 0)
                {
                    ProblemDescription = "A MEA Xpress liquid handler is needed, please make sure that it is powered on!";
                }
                else if (NeedsHeadstage && SelectedHeadstage == null)
                {
                    ProblemDescription = "Please select a Multiwell headstage for the experiment!";
                }
                else if (NeedsLedStimulator && SelectedLedStimulator == null)
                {
                    ProblemDescription = "Please select a Multiwell LED stimulator for the experiment!";
                }
                else if (NeedsLiquidHandler && SelectedLiquidHandler == null)
                {
                    ProblemDescription = "Please select a MEA Xpress liquid handler for the experiment!";
                }
                else
                {
                    // Reached when every needed device is selected but IsValid is still false, for
                    // example robot pipetting with a sysavik headstage selected.
                    ProblemDescription = "Please select the appropriate devices for the experiment!";
                }
            }
        }

        private void OnDeviceControlState(object sender, DeviceControl.DeviceControlStateEventArgs e)
        {
            SetState(e.States);
            UpdateSelectedDevices();
        }


        private void SetState(DeviceControl.DeviceStates state)
        {
            // MEA and sysavik headstages are merged into one list, MEA first, and the invalid ones
            // of both kinds are appended after them.
            List<InfoHeadstage> available = state.MultiwellMeaHeadstages.Available.ToList();
            available.AddRange(state.MultiwellSysavikHeadstages.Available);

            List<InfoHeadstage> invalid = state.MultiwellMeaHeadstages.Invalid.ToList();
            invalid.AddRange(state.MultiwellSysavikHeadstages.Invalid);

            available.AddRange(invalid);

            AvailableHeadstages = ImmutableList<InfoHeadstage>.Empty.AddRange(available);
            InvalidHeadstages = ImmutableList<InfoHeadstage>.Empty.AddRange(invalid);

            AvailableLedStimulators = ImmutableList<InfoLedStimulator>.Empty.AddRange(state.LedStimulators.Available);
            AvailableLiquidHandlers = ImmutableList<RobotCommunicationInfo>.Empty.AddRange(state.LiquidHandlers.Available);
           
            InvalidLiquidHandlers = ImmutableList<RobotCommunicationInfo>.Empty.AddRange(state.LiquidHandlers.Invalid);

            // Rebinds each selection to the matching object in the new list, or to null when
            // nothing matches: headstages by Equals, LED stimulators by serial number, liquid
            // handlers by address. These setters run CheckValid with the old Needs flags, and the
            // final CheckValid below uses the updated ones.
            if(SelectedHeadstage != null)
            {
                SelectedHeadstage = AvailableHeadstages.FirstOrDefault(x => x.Equals(SelectedHeadstage));
            }

            if (SelectedLedStimulator != null)
            {
                SelectedLedStimulator = AvailableLedStimulators.FirstOrDefault(x => x.SerialNumber == SelectedLedStimulator.SerialNumber);
            }

            if (SelectedLiquidHandler != null)
            {
                SelectedLiquidHandler = AvailableLiquidHandlers.FirstOrDefault(x => x.Address == SelectedLiquidHandler.Address);
            }

            // A headstage is needed if either the MEA or the sysavik headstage state asks for
            // one.
            NeedsHeadstage = state.MultiwellMeaHeadstages.IsNeeded || state.MultiwellSysavikHeadstages.IsNeeded;
            NeedsLedStimulator = state.LedStimulators.IsNeeded;
            NeedsLiquidHandler = state.LiquidHandlers.IsNeeded;

            CheckValid();
        }

        public void Rescan()
        {
            // Only liquid handlers are rescanned; the other lists are refreshed from whatever
            // GetState returns.
            deviceControl.RescanForLiquidHandlers();
            DeviceControl.DeviceStates state = deviceControl.GetState();

            SetState(state);
            UpdateSelectedDevices();
        }
    }
}
