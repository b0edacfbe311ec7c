/*
 * Keeps the device choice for an experiment in step with the hardware state that a DeviceControl
 * reports: headstages, LED stimulators and liquid handlers. Initialize subscribes to the control's
 * state event, and Initialize, that event handler and Rescan all run the same two-step refresh.
 * First SetState copies the available lists and need flags, maps the current selections onto the
 * new lists and revalidates. Then UpdateSelectedDevices drops selections that are no longer listed
 * and picks the first entry for any needed device left empty. Each selection change reruns
 * CheckValid, which sets the per-device validity flags, IsValid and a ProblemDescription message.
 */
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.ScreenControls;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Utilities.Collections;
using Branelor.Multiwell.Utilities.Extensions;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Branelor.MultiwellScreen.ViewModels
{
    public class ExperimentDeviceSelectionViewModel : ViewModelBase
    {
        #region Instance variables
        /// <summary>
        /// Source of device state and of the current experiment. Initialize sets it and moves the
        /// state-event subscription from any earlier control to this one.
        /// </summary>
        Multiwell.ScreenControls.DeviceControl deviceControl;
        /// <summary>
        /// Built in SetState as MEA headstages followed by sysavik ones. Disabled entries stay in
        /// this list but are filtered out when a selection is chosen.
        /// </summary>
        ImmutableList<InfoHeadstage> availableHeadstages;
        ImmutableList<InfoLedStimulator> availableLedStimulators;
        ImmutableList<RobotCommunicationInfo> availableLiquidHandlers;
        ImmutableList<RobotCommunicationInfo> invalidLiquidHandlers;
        InfoHeadstage selectedHeadstage;
        InfoLedStimulator selectedLedStimulator;
        RobotCommunicationInfo selectedLiquidHandler;
        ExperimentDefinitionSettings selectedExperiment;
        bool isValidHeadstageSelection;
        bool isValidLedSelection;
        bool isValidLiquidSelection;
        /// <summary>
        /// Need flags come from the device state in SetState. They decide whether a selection is
        /// required, and also whether UpdateDeviceSelection keeps one at all.
        /// </summary>
        bool needsHeadstage;
        bool needsLedStimulator;
        bool needsLiquidHandler;
        string problemDescription;
        bool isValid;
        #endregion

        #region Properties
        public ImmutableList<InfoHeadstage> AvailableHeadstages
        {
            get { return availableHeadstages; }
            set
            {
                availableHeadstages = value;
                OnPropertyChanged(nameof(AvailableHeadstages));
            }
        }

        public ImmutableList<InfoLedStimulator> AvailableLedStimulators
        {
            get { return availableLedStimulators; }
            set
            {
                availableLedStimulators = value;
                OnPropertyChanged(nameof(AvailableLedStimulators));
            }
        }

        public ImmutableList<RobotCommunicationInfo> AvailableLiquidHandlers
        {
            get { return availableLiquidHandlers; }
            set
            {
                availableLiquidHandlers = value;
                OnPropertyChanged(nameof(AvailableLiquidHandlers));
            }
        }

        public ImmutableList<RobotCommunicationInfo> InvalidLiquidHandlers
        {
            get { return invalidLiquidHandlers; }
            set
            {
                invalidLiquidHandlers = value;
                OnPropertyChanged(nameof(InvalidLiquidHandlers));
            }
        }

        public InfoHeadstage SelectedHeadstage
        {
            get { return selectedHeadstage; }
            set
            {
                // Compares with Equals. When the current value is null the comparison yields null,
                // which counts as a change, so assigning null again still notifies and reruns
                // CheckValid.
                if (selectedHeadstage?.Equals(value) != true)
                {
                    selectedHeadstage = value;
                    OnPropertyChanged(nameof(SelectedHeadstage));
                    // Every selection change revalidates, so IsValid and ProblemDescription follow
                    // each pick, whether it is made in the view or by UpdateSelectedDevices.
                    CheckValid();
                }
            }
        }

        public InfoLedStimulator SelectedLedStimulator
        {
            get { return selectedLedStimulator; }
            set
            {
                if (selectedLedStimulator != value)
                {
                    selectedLedStimulator = value;
                    OnPropertyChanged(nameof(SelectedLedStimulator));
                    CheckValid();
                }
            }
        }

        public RobotCommunicationInfo SelectedLiquidHandler
        {
            get { return selectedLiquidHandler; }
            set
            {
                if (selectedLiquidHandler != value)
                {
                    selectedLiquidHandler = value;
                    OnPropertyChanged(nameof(SelectedLiquidHandler));
                    CheckValid();
                }
            }
        }

        public ExperimentDefinitionSettings SelectedExperiment
        {
            get { return selectedExperiment; }
            set
            {
                // A null current value counts as different from any value. The check below then
                // makes the null-to-null case a no-op that raises no notification.
                if (!(selectedExperiment?.Equals(value) ?? false))
                {
                    if (null == selectedExperiment && null == value)
                    {
                        return;
                    }
                    selectedExperiment = value;

                    // The current LED and liquid handler availability is written onto the
                    // experiment object itself before the object is handed to the control.
                    var state = deviceControl.GetState();
                    if (null != selectedExperiment)
                    {
                        selectedExperiment.LedStimulationAvailable = state.LedStimulators.IsAvailable;
                        selectedExperiment.LiquidHandlerAvailable = state.LiquidHandlers.IsAvailable;
                        if (deviceControl != null)
                        {
                            deviceControl.Experiment = selectedExperiment;
                        }
                    }
                    OnPropertyChanged(nameof(SelectedExperiment));
                    // Raised after the property notification, and only when a different experiment
                    // was assigned.
                    EvtExperimentChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsValidHeadstageSelection
        {
            get { return isValidHeadstageSelection; }
            set
            {
                if (isValidHeadstageSelection != value)
                {
                    isValidHeadstageSelection = value;
                    OnPropertyChanged(nameof(IsValidHeadstageSelection));
                }
            }
        }

        public bool IsValidLedSelection
        {
            get { return isValidLedSelection; }
            set
            {
                if (isValidLedSelection != value)
                {
                    isValidLedSelection = value;
                    OnPropertyChanged(nameof(IsValidLedSelection));
                }
            }
        }

        public bool IsValidLiquidSelection
        {
            get { return isValidLiquidSelection; }
            set
            {
                if (isValidLiquidSelection != value)
                {
                    isValidLiquidSelection = value;
                    OnPropertyChanged(nameof(IsValidLiquidSelection));
                }
            }
        }

        public bool NeedsHeadstage
        {
            get { return needsHeadstage; }
            set
            {
                if (needsHeadstage != value)
                {
                    needsHeadstage = value;
                    OnPropertyChanged(nameof(NeedsHeadstage));
                }
            }
        }

        public bool NeedsLedStimulator
        {
            get { return needsLedStimulator; }
            set
            {
                if (needsLedStimulator != value)
                {
                    needsLedStimulator = value;
                    OnPropertyChanged(nameof(NeedsLedStimulator));
                }
            }
        }

        public bool NeedsLiquidHandler
        {
            get { return needsLiquidHandler; }
            set
            {
                if (needsLiquidHandler != value)
                {
                    needsLiquidHandler = value;
                    OnPropertyChanged(nameof(NeedsLiquidHandler));
                }
            }
        }

        public string ProblemDescription
        {
            get { return problemDescription; }
            set
            {
                if (problemDescription != value)
                {
                    problemDescription = value;
                    OnPropertyChanged(nameof(ProblemDescription));
                }
            }
        }

        public bool IsValid
        {
            get { return isValid; }
            set
            {
                if (isValid != value)
                {
                    isValid = value;
                    OnPropertyChanged(nameof(IsValid));
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised by the SelectedExperiment setter each time a different experiment, including
        /// null, is assigned.
        /// </summary>
        public event EventHandler EvtExperimentChanged;
        #endregion

        #region Constructors
        public ExperimentDeviceSelectionViewModel()
        : base()
        {
            // Start with empty lists so that Count and Contains work before the first device state
            // is applied.
            AvailableHeadstages = ImmutableList<InfoHeadstage>.Empty;
            AvailableLedStimulators = ImmutableList<InfoLedStimulator>.Empty;
            AvailableLiquidHandlers = ImmutableList<RobotCommunicationInfo>.Empty;
            InvalidLiquidHandlers = ImmutableList<RobotCommunicationInfo>.Empty;
            ProblemDescription = string.Empty;
        }
        #endregion

        #region Methods
        public void Initialize(DeviceControl deviceControl)
        {
            // Detaching from the previous control stops a second Initialize from leaving an old
            // handler that keeps refreshing from the old control.
            if (null != this.deviceControl)
            {
                this.deviceControl.EvtDeviceControlState -= OnDeviceControlState;
            }

            this.deviceControl = deviceControl;
            this.deviceControl.EvtDeviceControlState += OnDeviceControlState;

            var state = deviceControl.GetState();
            // For a valid headstage, one of the two headstage groups must report valid and exactly
            // one headstage must be available in total. SetState below reruns CheckValid, which
            // recomputes all three flags from the selections.
            IsValidHeadstageSelection = (state.MultiwellMeaHeadstages.IsValid || state.MultiwellSysavikHeadstages.IsValid) && 1 == state.TotalAvailableHeadstageCount;
            IsValidLedSelection = state.LedStimulators.IsValid;
            IsValidLiquidSelection = state.LiquidHandlers.IsValid;
            // When the control's experiment differs from the current selection, adopting it
            // assigns it back to the control and stamps the current availability flags on it.
            SelectedExperiment = deviceControl.Experiment;
            // SetState must run before UpdateSelectedDevices, because it replaces the lists and
            // need flags that the selection update reads.
            SetState(state);
            UpdateSelectedDevices();
        }

        void UpdateSelectedDevices()
        {
            // Only enabled headstages are offered. A selected headstage that is disabled is
            // dropped, and it is replaced by the first enabled one if a headstage is needed.
            SelectedHeadstage = UpdateDeviceSelection(ImmutableList<InfoHeadstage>.Empty.AddRange(AvailableHeadstages.Where(hs => hs.Enabled)), SelectedHeadstage, NeedsHeadstage);
            SelectedLedStimulator = UpdateDeviceSelection(AvailableLedStimulators, SelectedLedStimulator, NeedsLedStimulator);
            SelectedLiquidHandler = UpdateDeviceSelection(AvailableLiquidHandlers, SelectedLiquidHandler, NeedsLiquidHandler);
        }

        /// <summary>
        /// Returns the selection to keep. A selection missing from the list is first reset to
        /// default. If the device is needed, an empty selection takes the first listed entry and an
        /// existing one is kept; if it is not needed, the result is default. Example: available [A,
        /// B], selected C, needed: C is reset and A is returned. Same list, not needed: default is
        /// returned even when A was selected. Empty list, needed: default.
        /// </summary>
        T UpdateDeviceSelection<T>(ImmutableList<T> available, T selected, bool needed)
        {
            if (selected != null)
            {
                // selected one not in list of available devices, not valid anymore
                if (!available.Contains(selected))
                {
                    selected = default(T);
                }
            }

            if (needed)
            {   // needed?
                if (available.Count > 0 && selected == null)
                {
                    return available[0];
                }
                else
                {
                    return selected;
                }
            }
            return default(T);
        }

        void CheckValid()
        {
            // A device that is not needed is valid; a needed one is valid as soon as something is
            // selected.
            IsValidHeadstageSelection = NeedsHeadstage == false || SelectedHeadstage != null;
            // An experiment that pipettes before acquisition cannot use an sysavik headstage,
            // even when one is selected.
            if (deviceControl.Experiment != null && deviceControl.Experiment.Pipetting == ExperimentDefinitionSettings.enPipetting.PIPETTING_BEFORE_ACQ && SelectedHeadstage != null)
            {
                // The &= keeps a false result from the line above, and a selected sysavik
                // headstage turns the result false.
                IsValidHeadstageSelection &= SelectedHeadstage.IsSysavik == false;
            }
            IsValidLedSelection = NeedsLedStimulator == false || SelectedLedStimulator != null;
            IsValidLiquidSelection = NeedsLiquidHandler == false || SelectedLiquidHandler != null;
            // Overall validity needs all three device checks to pass.
            IsValid = IsValidHeadstageSelection && IsValidLedSelection && IsValidLiquidSelection;

            if (IsValid)
            {
                ProblemDescription = "Everything okay, you may return to the experiment";
            }
            else
            {
                // Missing hardware is reported before a missing selection, and headstage before
                // LED before liquid handler. Example: if a headstage is needed with none available
                // and a needed LED is unselected, the headstage connection message wins.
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
                    // Reached when every needed device is selected but validity still failed, for
                    // example an sysavik headstage while pipetting before acquisition.
                    ProblemDescription = "Please select the appropriate devices for the experiment!";
                }
            }
        }

        /// <summary>
        /// A state-change event takes the same two-step refresh as Initialize and Rescan, using the
        /// state carried by the event.
        /// </summary>
        void OnDeviceControlState(object sender, DeviceControl.DeviceControlStateEventArgs e)
        {
            SetState(e.States);
            UpdateSelectedDevices();
        }

        void SetState(DeviceControl.DeviceStates state)
        {
            // MEA headstages come first, so the automatic pick of index 0 prefers an MEA headstage
            // over an sysavik one.
            var availableHeadstages = state.MultiwellMeaHeadstages.Available.ToList();
            availableHeadstages.AddRange(state.MultiwellSysavikHeadstages.Available.ToList());

            AvailableHeadstages = ImmutableList<InfoHeadstage>.Empty.AddRange(availableHeadstages);
            AvailableLedStimulators = ImmutableList<InfoLedStimulator>.Empty.AddRange(state.LedStimulators.Available);
            AvailableLiquidHandlers = ImmutableList<RobotCommunicationInfo>.Empty.AddRange(state.LiquidHandlers.Available);
            InvalidLiquidHandlers = ImmutableList<RobotCommunicationInfo>.Empty.AddRange(state.LiquidHandlers.Invalid);

            // Existing selections are pointed at entries in the fresh lists: headstages by Equals,
            // LED stimulators by serial number and liquid handlers by address. A selection with no
            // match becomes null, which UpdateSelectedDevices may then refill.
            if (SelectedHeadstage != null)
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

            // Need flags are set after the selections are mapped, so the final CheckValid sees the
            // new lists, selections and needs together. A headstage is needed when either
            // headstage group needs one.
            NeedsHeadstage = state.MultiwellMeaHeadstages.IsNeeded || state.MultiwellSysavikHeadstages.IsNeeded;
            NeedsLedStimulator = state.LedStimulators.IsNeeded;
            NeedsLiquidHandler = state.LiquidHandlers.IsNeeded;
            CheckValid();
        }

        /// <summary>
        /// Asks the control to rescan for liquid handlers, then reads its state and runs the usual
        /// refresh, so handlers that appeared or vanished show up in the lists and in the
        /// selection.
        /// </summary>
        public void Rescan()
        {
            deviceControl.RescanForLiquidHandlers();
            var state = deviceControl.GetState();
            SetState(state);
            UpdateSelectedDevices();
        }
        #endregion
    }
}
