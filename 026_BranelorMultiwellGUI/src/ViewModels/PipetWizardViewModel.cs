/*
 * Connects the pipetting wizard pages to whatever hosts them. Each request method raises an event
 * carrying its arguments, and a subscriber does the work, such as protocol simulation, robot
 * commands, plate insert or eject, and labware calibration. Results come back through methods such
 * as ProtocolSimulationFinished, UpdateRobotState, SetMeaPlateState and SetCalibrationData, which
 * raise further events for the pages. Every raise uses the null-conditional operator, so a request
 * with no subscriber does nothing. The view model keeps the shared automation settings, the MEA
 * plate, the inserted plate layout and the last known door state; protocol creation uses a
 * callback instead of an event.
 */
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.GUI.PipetWizard;
using Branelor.Multiwell.Pipet.Calibration;
using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.ViewModels
{
    public class PipetWizardViewModel : ViewModelBase
    {
        /// <summary>
        /// Carries a protocol's name and text, and whether it is the preparation protocol, to the
        /// simulation handler.
        /// </summary>
        public class ProtocolSimulationEventArgs : EventArgs
        {
            public string ProtocolName { get; }
            public string ProtocolContent { get; }
            public bool IsPreparation { get; }

            public ProtocolSimulationEventArgs(string name, string content, bool isPreparation)
            {
                ProtocolName = name;
                ProtocolContent = content;
                IsPreparation = isPreparation;
            }
        }
        /// <summary>
        /// Returns the simulation result together with the calibration manager.
        /// </summary>
        public class ProtocolSimulationFinishedEventArgs : EventArgs
        {
            public ResultTuple Result { get; }
            public CalibrationManager CalibrationManager { get; }

            public ProtocolSimulationFinishedEventArgs(ResultTuple result, CalibrationManager calibration)
            {
                Result = result;
                CalibrationManager = calibration;
            }
        }
        public class PlateInsertEjectEventArgs : EventArgs
        {
            public bool CompensateForCo2Lid { get; }
            public PlateInsertEjectEventArgs(bool compensateForCo2Lid)
            {
                CompensateForCo2Lid = compensateForCo2Lid;
            }
        }
        /// <summary>
        /// Unlike the other argument classes, its properties are settable; Layout defaults to
        /// Undefined.
        /// </summary>
        public class MeaPlateStateEventArgs : EventArgs
        {
            public bool IsInserted { get; set; }
            public InfoPlate.enPlateLayout Layout { get; set; }
            public MeaPlateStateEventArgs(bool isInserted, InfoPlate.enPlateLayout layout = InfoPlate.enPlateLayout.Undefined)
            {
                IsInserted = isInserted;
                Layout = layout;
            }
        }
        public class LabwareCalibrationResetEventArgs : EventArgs
        {
            public string LabwareHash { get; }

            public LabwareCalibrationResetEventArgs(string labwareHash)
            {
                LabwareHash = labwareHash;
            }
        }
        public class LabwareCalibrationDataEventArgs : EventArgs
        {
            public Dictionary<string, LabwareCalibrationInfo> CalibrationData { get; }
            public LabwareCalibrationDataEventArgs(Dictionary<string, LabwareCalibrationInfo> calibrationData)
            {
                CalibrationData = calibrationData;
            }
        }

        public event EventHandler<ProtocolSimulationEventArgs> EvtSimulateProtocol;
        public event EventHandler<ProtocolSimulationFinishedEventArgs> EvtProtocolSimulationFinished;

        public event EventHandler<PipetWizardWellAllocation.WellAllocationEventArgs> EvtAllocateMeaWells;
        public event EventHandler EvtUpdateMeaWellAllocation;
        public event EventHandler<PipetWizardPreparePage.PreparationControlEventArgs> EvtPrepareCommand;

        public event EventHandler<RobotStateCheck.RobotStateEventArgs> EvtRobotStateChanged;
        public event EventHandler EvtToggleLights;
        public event EventHandler EvtHomeRobot;
        public event EventHandler EvtRestartServer;

        public event EventHandler<PlateInsertEjectEventArgs> EvtEjectInsertPlate;
        public event EventHandler<PipetWizardPrepAllocation.SavePlatesEventArgs> EvtSavePlates;
        public event EventHandler<MeaPlateStateEventArgs> EvtMeaPlateState;

        public event EventHandler<LabwareCalibrationResetEventArgs> EvtLabwareCalibrationReset;
        public event EventHandler EvtUpdateCalibrationData;
        public event EventHandler<LabwareCalibrationDataEventArgs> EvtLabwareCalibrationData;

        public PipetAutomationSettings Settings { get; }
        public InfoPlate Plate { get; }
        public bool AllowApply { get; set; }
        public bool WizardPreparesDilutionSeries { get; set; }
        public bool WizardPreparesMeaExperiment { get; set; }
        /// <summary>
        /// Protocol creation uses this callback instead of an event so that a result can be
        /// returned; CreateProtocols reports failure when it is unset.
        /// </summary>
        public Func<InfoPlate.enPlateLayout, bool, ResultTuple> ProtocolCreationCallback { get; set; }
        /// <summary>
        /// Returns the robot connection info, the server connection state and the protocol run
        /// state as one named tuple.
        /// </summary>
        public Func<(RobotCommunicationInfo robot, enBranelorProtocolServerConnectionState serverState, enProtocolRunState runState)> RobotStateCallback { get; set; }
        public PipetScriptSnippetHandler SnippetHandler { get; }
        /// <summary>
        /// Derived from InsertedPlate, so a plate reported as inserted with an Undefined layout
        /// still counts as not inserted.
        /// </summary>
        public bool HasInsertedPlate => InsertedPlate != InfoPlate.enPlateLayout.Undefined;
        public InfoPlate.enPlateLayout InsertedPlate { get; private set; }
        public enDoorState CurrentDoorState { get; internal set; }

        public PipetWizardViewModel(
            PipetAutomationSettings settings,
            InfoPlate.enPlateLayout plateLayout,
            PipetScriptSnippetHandler snippetHandler,
            enDoorState doorState)
        {
            CurrentDoorState = doorState;

            Settings = settings;
            // Plate is built from the layout given here. InsertedPlate starts as Undefined
            // regardless, until SetMeaPlateState reports a plate.
            Plate = new InfoPlate(plateLayout);
            AllowApply = true;
            SnippetHandler = snippetHandler;
            InsertedPlate = InfoPlate.enPlateLayout.Undefined;
        }

        public void SimulateProtocol(string name, string content, bool isPreparation)
        {
            EvtSimulateProtocol?.Invoke(this, new ProtocolSimulationEventArgs(name, content, isPreparation));
        }
        public void ProtocolSimulationFinished(ResultTuple result, CalibrationManager calibration)
        {
            EvtProtocolSimulationFinished?.Invoke(this, new ProtocolSimulationFinishedEventArgs(result, calibration));
        }
        public ResultTuple CreateProtocols(InfoPlate.enPlateLayout layout, bool createPrepareScript)
        {
            // When no callback is set, the failure tuple takes its place, so callers get a
            // ResultTuple rather than null.
            return ProtocolCreationCallback?.Invoke(layout, createPrepareScript) ?? ResultTuple.CreateFailTuple("Protocol Creation Callback not defined!");
        }
        public void AllocateMeaWells(PipetWizardWellAllocation.WellAllocationEventArgs e)
        {
            EvtAllocateMeaWells?.Invoke(this, e);
        }
        public void UpdateMeaWellAllocation()
        {
            EvtUpdateMeaWellAllocation?.Invoke(this, EventArgs.Empty);
        }
        public void ExecuteCommand(PipetWizardPreparePage.PreparationControlEventArgs e)
        {
            EvtPrepareCommand?.Invoke(this, e);
        }
        public void UpdateRobotState(RobotStateCheck.RobotStateEventArgs state)
        {
            // Subscribers run before CurrentDoorState is updated, so during the event it still
            // holds the previous door state.
            EvtRobotStateChanged?.Invoke(this, state);
            // A null state resets the door state to Unknown.
            if (state != null)
            {
                CurrentDoorState = state.State.DoorState;
            }
            else
            {
                CurrentDoorState = enDoorState.Unknown;
            }
        }
        public void ReadSettingsFromFileAndCheckCompatibility(string fileName)
        {
            // The file is read into a temporary object, and both checks run before Settings is
            // touched, so a failed check throws and leaves Settings as it was.
            var temp = new PipetAutomationSettings();
            temp.ReadFromFile(fileName);
            // The well count check is skipped while the plate layout is Undefined. For example, a
            // file for 24 wells against a 48-well plate throws, but against an undefined layout it
            // passes.
            if (temp.MeaPlateWellCount != Plate.WellCount && Plate.PlateLayout != InfoPlate.enPlateLayout.Undefined)
            {
                throw new Exception("MEA Plate well count in file does not match the current MEA Plate");
            }
            // The dosing check applies only when the wizard prepares the MEA experiment. The
            // message names the dosing mode the user must configure to use the file.
            if (WizardPreparesMeaExperiment && temp.CumulativeDilutionSeries != Settings.CumulativeDilutionSeries)
            {
                throw new Exception($"The dosing protocol in the settings file differs from the dosing protocol in {Application.ProductName}. " +
                    (temp.CumulativeDilutionSeries ? "To use the settings file, please use \"Define Experiment\" to configure Cumulative Dosing." : "To use the settings file, please use \"Define Experiment\" to configure Non-Cumulative Dosing."));
            }
            Settings.Copy(temp, false);
        }
        public void ToggleLights()
        {
            EvtToggleLights?.Invoke(this, EventArgs.Empty);
        }
        public void HomeRobot()
        {
            EvtHomeRobot?.Invoke(this, EventArgs.Empty);
        }
        public void RestartProtocolServer()
        {
            EvtRestartServer?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// InsertedPlate takes the layout only when inserted is true, but the event carries the
        /// passed layout in either case.
        /// </summary>
        public void SetMeaPlateState(bool inserted, InfoPlate.enPlateLayout layout)
        {
            if (inserted)
            {
                InsertedPlate = layout;

            }
            else
            {
                InsertedPlate = InfoPlate.enPlateLayout.Undefined;
            }
            EvtMeaPlateState?.Invoke(this, new MeaPlateStateEventArgs(inserted, layout));
        }
        public void EjectInsertPlate()
        {
            // The pipetting lid setting is passed to the handler as CompensateForCo2Lid.
            EvtEjectInsertPlate?.Invoke(this, new PlateInsertEjectEventArgs(Settings.UsePipettingLid));
        }
        public void ResetLabwareCalibration(string labwareHash)
        {
            EvtLabwareCalibrationReset?.Invoke(this, new LabwareCalibrationResetEventArgs(labwareHash));
        }
        public void RequestUpdateCalibrationData()
        {
            EvtUpdateCalibrationData?.Invoke(this, EventArgs.Empty);
        }
        public void SetCalibrationData(Dictionary<string, LabwareCalibrationInfo> calibrationData)
        {
            // The caller's dictionary is handed to subscribers inside the event arguments.
            EvtLabwareCalibrationData?.Invoke(this, new LabwareCalibrationDataEventArgs(calibrationData));
        }
        public void SavePlates(string fileName)
        {
            EvtSavePlates?.Invoke(this, new PipetWizardPrepAllocation.SavePlatesEventArgs(fileName));
        }

    }
}
