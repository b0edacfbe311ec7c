/*
 * Tracks which hardware devices are present and whether they satisfy the current experiment, and
 * links the pipetting wizard to the liquid handler and plate handler. Setting the device object,
 * the liquid-handler control, the last-selected devices or the experiment rebuilds a DeviceStates
 * snapshot and raises EvtDeviceControlState; device arrival/removal and robot discovery/removal
 * events do the same. GenerateState fills that snapshot in a fixed order, devices first and then
 * missing selections and need flags, because the later steps read lists the earlier ones filled.
 * CreateViewModelForPipetWizard prepares settings, connects to the robot, builds the wizard view
 * model and subscribes to its events and the pipet control's; CleanUpViewModelForPipetWizard,
 * Disconnect and Dispose remove those subscriptions.
 */
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.GUI.PipetWizard;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Pipet;
using Branelor.Multiwell.Pipet.Commands;
using static Branelor.Multiwell.Pipet.Commands.RobotStateCheck;
using Branelor.Multiwell.Pipet.Discovery;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.ScreenControls.Pipetting;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using VelvaVia;
using static VelvaVia.PlateHandler;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Branelor.Multiwell.ScreenControls
{
	/// <summary>
	/// Dispose removes the device and robot handlers through Disconnect and, when the device object
	/// is the concrete VelvaVia type, also disconnects and disposes it.
	/// </summary>
	public class DeviceControl : IDisposable
	{
		#region private members

		/// <summary>
		/// Remembered device identifiers; compared with the Available lists to fill each class's
		/// Missing. While null, no Missing value is set.
		/// </summary>
		private SelectedDevices lastSelected;
		private IVelvaVia velvaVia;
		private IPipetControl pipet;
		private bool notify;
		private ExperimentDefinitionSettings experiment;
		private PipetWizardViewModel pipetWizardViewModel;
		/// <summary>
		/// Static, so GenerateState calls are serialized across every DeviceControl instance, not
		/// only within one.
		/// </summary>
		private static readonly object generateStateLock = new object();

		public ExperimentDefinitionSettings Experiment
		{
			get { return experiment; }
			set
			{
				experiment = value;
				// Each assignment raises a new state at once. With null, UpdateExperimentState is
				// skipped, every IsNeeded stays false and each device class counts as valid.
				SignalState();
			}
		}

		#endregion

		#region public members

		public bool Notify
		{
			get { return notify; }
			set
			{
				// Only switching to true raises a state event; setting false just stores the
				// value.
				notify = value;
				if (notify)
					SignalState();
			}
		}

		public string Name { get; }

		public ICodeScannerControl CodeScanner { get; set; }

		/// <summary>
		/// An empty path turns off the firmware check in UpdateVelvaViaState, so every discovered
		/// headstage is listed as Available.
		/// </summary>
		private string FirmwarePath { get; set; }

		#endregion

		#region events

		public event EventHandler<DeviceControlStateEventArgs> EvtDeviceControlState;

		#endregion

		#region public methods

		public DeviceControl(string name, string firmwarePath = "")
		{
			// Goes through the property and so calls SignalState, but no handler can be attached
			// during construction, so that first state is discarded.
			Notify = true;
			Name = name;
			FirmwarePath = firmwarePath;
		}

		public void SetLastSelectedDevices(SelectedDevices lastSelected)
		{
			this.lastSelected = lastSelected;
			SignalState();
		}

		public IVelvaVia GetVelvaVia()
		{
			return velvaVia;
		}

		public IPipetControl GetLiquidHandler()
		{
			return pipet;
		}

		public void SetVelvaVia(IVelvaVia velvaVia)
		{
			// Handlers are removed from the previous instance first so its events stop reaching
			// this control. The new instance is dereferenced without a check, so it must not be
			// null.
			if (this.velvaVia != null)
			{
				this.velvaVia.EvtDeviceArrivalRemoval -= OnVelvaViaDeviceArrivalRemoval;
				this.velvaVia.PlateHandler.EvtClampState -= OnPlateClampState;
			}

			this.velvaVia = velvaVia;

			velvaVia.EvtDeviceArrivalRemoval += OnVelvaViaDeviceArrivalRemoval;
			velvaVia.PlateHandler.EvtClampState += OnPlateClampState;

			SignalState();
		}

		public void SetLiquidHandler(IPipetControl pipet)
		{
			// Same swap as SetVelvaVia: old robot handlers are detached before the new control is
			// stored, and the new control must not be null.
			if (this.pipet != null)
			{
				this.pipet.EvtRobotDiscovered -= OnRobotDiscovered;
				this.pipet.EvtRobotRemoved -= OnRobotRemoved;
			}

			this.pipet = pipet;
			pipet.EvtRobotDiscovered += OnRobotDiscovered;
			pipet.EvtRobotRemoved += OnRobotRemoved;

			SignalState();
		}



		private void OnVelvaViaDeviceArrivalRemoval(object sender, VelvaVia.VelvaVia.ArrivalRemovalEventArgs e)
		{
			// The snapshot is taken on the event's thread, but subscribers are invoked on a
			// thread-pool task, so handlers may run on another thread than the device event.
			var state = GenerateState();

			Task.Run(() => { SignalState(state); });
		}

		private void OnRobotRemoved(object sender, RobotDiscoveredEventArgs e)
		{
			// Unlike device arrival, robot events generate and raise the state on the thread that
			// raised them.
			var state = GenerateState();
			SignalState(state);
		}

		private void OnRobotDiscovered(object sender, RobotDiscoveredEventArgs e)
		{
			var state = GenerateState();
			SignalState(state);
		}

		public bool IsValid()
		{
			// Builds a full new snapshot under the lock on every call; no state is cached.
			return GenerateState().IsValid;
		}


		#endregion

		#region private methods

		/// <summary>
		/// Runs on the UI thread and from device events on the thread pool, and the device controls
		/// share one device, whose infos it copies: one state is generated at a time.
		/// </summary>
		private DeviceStates GenerateState()
		{
			lock (generateStateLock)
			{
				// A fresh object each time, so its lists start empty and its need flags start
				// false.
				var state = new DeviceStates();

				if (velvaVia != null)
					UpdateVelvaViaState(state);

				if (pipet != null)
					UpdatePipetControlState(state);

				// Must follow the device and pipet steps: UpdateLastSelectedState searches the
				// Available lists they filled.
				if (lastSelected != null)
					UpdateLastSelectedState(state);

				if (Experiment != null)
					UpdateExperimentState(state);

				return state;
			}
		}

		private void UpdateVelvaViaState(DeviceStates state)
		{
			var checkFirmwareVersion = !string.IsNullOrEmpty(FirmwarePath);

			foreach (var device in velvaVia.AvailableMultiwellDevices)
			{
				// A headstage failing the check goes to Invalid, which counts neither toward
				// IsValid nor toward the headstage totals.
				if (checkFirmwareVersion && !velvaVia.HasValidFirmware(device, FirmwarePath))
				{
					state.MultiwellMeaHeadstages.Invalid.Add(new InfoHeadstage(device.Serial));
				}
				else
				{
					state.MultiwellMeaHeadstages.Available.Add(new InfoHeadstage(device.Serial));
				}
			}

			foreach (var device in velvaVia.AvailableSysavikDevices)
			{
				if (checkFirmwareVersion && !velvaVia.HasValidFirmware(device, FirmwarePath))

				{
					// For invalid sysavik headstages, Enabled reflects whether the device can be
					// updated, not the device's own Enabled flag.
					state.MultiwellSysavikHeadstages.Invalid.Add(new InfoHeadstage(device.Serial, device.ScuSerial, device.SysavikSerial, device.SysavikHeadstageConnectorIndex) { Enabled = velvaVia.UpdateableDevice(device) });
				}
				else
				{
					state.MultiwellSysavikHeadstages.Available.Add(new InfoHeadstage(device.Serial, device.ScuSerial, device.SysavikSerial, device.SysavikHeadstageConnectorIndex) { Enabled = device.Enabled });
				}
			}

			// The stimulator already connected with this serial adds its live info. Otherwise a
			// serial is probed only when no stimulator is connected, so with serials A and B while
			// A is connected, A is listed and B is skipped.
			foreach (var serial in velvaVia.AvailableMultiwellLedStimDevices)
			{
				if (velvaVia.LedStimulator.IsConnected && velvaVia.LedStimulator.StimulatorInfo.SerialNumber == serial)
				{
					state.LedStimulators.Available.Add(velvaVia.LedStimulator.StimulatorInfo);
				}
				else
				{
					if (!velvaVia.LedStimulator.IsConnected)
					{
						// The probe connects, initializes, copies the info and disconnects again;
						// if the connection fails the serial is not listed at all.
						velvaVia.ConnectLedStimulator(serial, false, "");
						if (velvaVia.LedStimulator.IsConnected)
						{
							//check if device is blocked
							velvaVia.LedStimulator.Initialize();
							var info = new InfoLedStimulator();
							// Copied into a new object before the disconnect, whereas the
							// already-connected case adds the stimulator's own info object.
							info.Copy(velvaVia.LedStimulator.StimulatorInfo);
							state.LedStimulators.Available.Add(info);
							velvaVia.DisconnectLedStimulator();
						}
					}
				}
			}
		}

		private void UpdatePipetControlState(DeviceStates state)
		{
			foreach (var device in pipet.DiscoveryManager.DiscoveredRobots)
			{
				// Only an exact match with the expected API version counts; any other version,
				// higher or lower, goes to Invalid.
				if (device.OpentronsApiVersion == InfoPipettor.ExpectedOpentronsApiVersion)
				{
					state.LiquidHandlers.Available.Add(device);
				}
				else
				{
					state.LiquidHandlers.Invalid.Add(device);
				}
			}
		}

		private void UpdateLastSelectedState(DeviceStates state)
		{
			// A remembered serial is Missing when no Available entry matches it. Invalid entries
			// are not searched, so a remembered headstage that fails the firmware check is
			// reported as Missing.
			if (!string.IsNullOrEmpty(lastSelected.SelectedMultiwellMeaHeadstage) &&
				state.MultiwellMeaHeadstages.Available.All(x => x.Serial != lastSelected.SelectedMultiwellMeaHeadstage))
				state.MultiwellMeaHeadstages.Missing = lastSelected.SelectedMultiwellMeaHeadstage;

			if (!string.IsNullOrEmpty(lastSelected.SelectedMultiwellSysavikHeadstage) &&
			    state.MultiwellSysavikHeadstages.Available.All(x => x.Serial != lastSelected.SelectedMultiwellSysavikHeadstage))
				state.MultiwellSysavikHeadstages.Missing = lastSelected.SelectedMultiwellSysavikHeadstage;

			if (!string.IsNullOrEmpty(lastSelected.SelectedLedStimulator) &&
				state.LedStimulators.Available.All(x => x.SerialNumber != lastSelected.SelectedLedStimulator))
				state.LedStimulators.Missing = lastSelected.SelectedLedStimulator;

			// Liquid handlers are matched by Address, not by a serial.
			if (!string.IsNullOrEmpty(lastSelected.SelectedLiquidHandler) &&
				state.LiquidHandlers.Available.All(x => x.Address != lastSelected.SelectedLiquidHandler))
				state.LiquidHandlers.Missing = lastSelected.SelectedLiquidHandler;
		}

		private void UpdateExperimentState(DeviceStates state)
		{
			// LED stimulators are needed only when stimulation is Both or LED.
			state.LedStimulators.IsNeeded =
				Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.Both ||
					Experiment.Stimulation == ExperimentDefinitionSettings.enStimulation.LED;

			// MEA headstages are needed for every experiment type except LedOnly and PipetOnly.
			state.MultiwellMeaHeadstages.IsNeeded = Experiment.Experiment != ExperimentDefinitionSettings.enExperiment.LedOnly
				&& Experiment.Experiment != ExperimentDefinitionSettings.enExperiment.PipetOnly;
			// Sysavik headstages share the MEA need, so either class can satisfy it.
			state.MultiwellSysavikHeadstages.IsNeeded = state.MultiwellMeaHeadstages.IsNeeded;

			// A liquid handler is needed for robot pipetting and always for PipetOnly, whatever
			// the pipetting setting.
			state.LiquidHandlers.IsNeeded = Experiment.Pipetting == ExperimentDefinitionSettings.enPipetting.Robot ||
				Experiment.Experiment == ExperimentDefinitionSettings.enExperiment.PipetOnly;
		}

		/// <summary>
		/// Informs subscribers of DeviceControl about changes.
		/// </summary>
		/// <remarks>Set state if it's already there. Otherwise, generate it.</remarks>
		/// <param name="state">The state to signal</param>
		private void SignalState(DeviceStates state = null)
		{
			// Callers that already generated a state pass it in, which avoids taking the lock a
			// second time.
			state = state ?? GenerateState();

			// Raised synchronously on the calling thread; with no subscribers the state is simply
			// discarded.
			EvtDeviceControlState?.Invoke(this, new DeviceControlStateEventArgs(state));
		}

		public DeviceStates GetState()
		{
			return GenerateState();
		}

		public ILedStimulator ConnectLedStimulator(string serial)
		{
			// Requires the device object to be set; the returned stimulator is the instance held
			// by it, not a copy.
			velvaVia.ConnectLedStimulator(serial, true, "");

			return velvaVia.LedStimulator;
		}

		#endregion

		/// <summary>
		/// Create the ViewModel part of the Pipet Wizard
		/// </summary>
		public async Task<PipetWizardViewModel> CreateViewModelForPipetWizard(ExperimentDefinitionSettings.enExperiment experimentType, RobotCommunicationInfo liquidHandler, string headStage, PipetAutomationSettings set = null)
		{
			// Handlers of a previous wizard are removed first so only one view model is wired to
			// the pipet control.
			if (pipetWizardViewModel != null)
				CleanUpViewModelForPipetWizard();

			if (liquidHandler != null)
			{
				// With PipetOnly or an empty headstage serial the plate stays Undefined and no
				// headstage is connected.
				var plate = GetMeaPlate(experimentType, new InfoHeadstage(headStage));

				// A new settings object replaces any earlier one on the pipet control before the
				// optional copy from set.
				pipet.AutomationSettings = new PipetAutomationSettings();

				if (set != null)
				{
					pipet.AutomationSettings.Copy(set);

					//remove the water from the copy, because it will be always re added.
					var water = pipet.AutomationSettings.Compounds.FirstOrDefault(x => x.InternalCompoundID == -1);
					if (water != null)
						pipet.AutomationSettings.Compounds.Remove(water);
				}

				// Connects only when no robot is connected or the connected one has another
				// address; otherwise the existing connection is reused.
				if (pipet.ConnectedRobotAddress == null || !liquidHandler.HasSameAddress(pipet.ConnectedRobotAddress))
				{
					await pipet.ConnectToRobot(liquidHandler);
				}

				pipet.AutomationSettings.Pipettor = pipet.ConnectedRobotDevice;
				pipet.AutomationSettings.TargetVolumePerMeaWell = PipetAutomationSettings.GetDefaultTargetVolumePerMeaWell(plate);
				// The transfer volume is a tenth of the target, but never below the plate's
				// minimum: target 200 with minimum 25 gives max(20, 25) = 25.
				pipet.AutomationSettings.TransferVolumeToMeaWell = Math.Max(pipet.AutomationSettings.TargetVolumePerMeaWell / 10, pipet.GetMinTransferVolumeToMeaWell(plate));

				// Runs after the copy and the volume assignments, so values the file sets take
				// precedence over them; the well count and dilution mode set next take precedence
				// over the file.
				TryLoadDefaultPipetSettings(pipet.AutomationSettings, plate.WellCount);

				pipet.AutomationSettings.MeaPlateWellCount = plate.WellCount;
				// Experiment is dereferenced here, so it must be set before the wizard is created.
				pipet.AutomationSettings.CumulativeDilutionSeries = Experiment.DosingProtocol ==
					ExperimentDefinitionSettings.enDosingProtocol.Cumulative;

				// Appended, not replaced, so the new settings list holds the copied compounds plus
				// those read from file.
				pipet.AutomationSettings.CompoundsInDatabase.AddRange(CompoundFileIO.ReadCompounds());


				pipetWizardViewModel = new PipetWizardViewModel(pipet.AutomationSettings, plate.PlateLayout, pipet.SnippetHandler, pipet.DoorState);

				// The wizard calls back into this control to generate scripts and to read the
				// connected robot's address, server state and run state.
				pipetWizardViewModel.ProtocolCreationCallback = CreateScripts;
				pipetWizardViewModel.RobotStateCallback = GetMeaXpressHardwareInfo;

				pipetWizardViewModel.EvtSimulateProtocol += OnSimulateProtocol;
				pipetWizardViewModel.EvtAllocateMeaWells += OnAllocateMeaWells;
				pipetWizardViewModel.EvtPrepareCommand += OnPrepareCommand;
				pipetWizardViewModel.EvtToggleLights += OnToggleLights;
				pipetWizardViewModel.EvtHomeRobot += OnHomeRobot;
				pipetWizardViewModel.EvtRestartServer += OnRestartServer;

				pipetWizardViewModel.EvtEjectInsertPlate += OnEjectInsertPlate;
				pipetWizardViewModel.EvtLabwareCalibrationReset += OnLabwareCalibrationReset;
				pipetWizardViewModel.EvtUpdateCalibrationData += OnUpdateCalibrationData;

				pipetWizardViewModel.EvtSavePlates += OnSavePlates;

				// Apply is disabled for PipetOnly experiments.
				pipetWizardViewModel.AllowApply =
					(experimentType != ExperimentDefinitionSettings.enExperiment.PipetOnly); //workaround to not allow (at first) the apply for cardio without headstage and plate

				// The wizard starts with the current clamp state. After that, OnPlateClampState
				// keeps it updated. This requires velvaVia to be set.
				if (velvaVia.PlateHandler.GetClampState() == enClampState.Closed)
				{
					pipetWizardViewModel?.SetMeaPlateState(true, velvaVia.PlateHandler.Plate.PlateLayout);
				}
				else
				{
					pipetWizardViewModel?.SetMeaPlateState(false, InfoPlate.enPlateLayout.Undefined);
				}

				// These are removed again by CleanUpViewModelForPipetWizard, which is why an
				// existing wizard is cleaned up before a new one is built.
				pipet.EvtUpdateMeaWellAllocation += OnPipetControlUpdateMeaWellAllocation;
				pipet.EvtScriptSimulationFinished += OnPipetControlScriptSimulationFinished;
				pipet.EvtRobotStateChanged += OnPipetControlRobotStateChanged;

			}
			// With a null liquidHandler nothing is built and the field's current value is
			// returned, which is null until a wizard has been created.
			return pipetWizardViewModel;
		}

		private void OnSavePlates(object sender, PipetWizardPrepAllocation.SavePlatesEventArgs e)
		{
			// Writes the report to the file name chosen in the wizard, from the pipet control's
			// current automation settings.
			PipetControl.GeneratePlateOverviewReport(e.FileName, pipet.AutomationSettings);
		}

		private async void OnUpdateCalibrationData(object sender, EventArgs e)
		{
			// Calibrations are awaited first and then handed to the wizard on a thread-pool task.
			var calibrations = await pipet.GetLabwareCalibrations();
			Task.Run(() => { pipetWizardViewModel?.SetCalibrationData(calibrations); });
		}

		private async void OnLabwareCalibrationReset(object sender, PipetWizardViewModel.LabwareCalibrationResetEventArgs e)
		{
			await pipet.DeleteLabwareCalibrationData(e.LabwareHash);
		}

		private void OnEjectInsertPlate(object sender, PipetWizardViewModel.PlateInsertEjectEventArgs e)
		{
			if (velvaVia != null)
			{
				// One event toggles the plate: a closed clamp ejects, any other clamp state
				// inserts.
				if (velvaVia.PlateHandler.GetClampState() == enClampState.Closed)
				{
					velvaVia.PlateHandler.EjectPlate();
				}
				else
				{
					// The insert offset is the base offset plus, with CO2 lid compensation, the
					// extra offset: 100 and 50 give 150, then narrowed to int.
					long plateOffset = velvaVia.DataSource.Settings.PlateMovementOffset;

					if (e.CompensateForCo2Lid)
						plateOffset += velvaVia.DataSource.Settings.MEAXpressPlateMovementOffset;

					velvaVia.PlateHandler.SetPlateMovementOffset((int)plateOffset);
					velvaVia.PlateHandler.InsertPlate();
				}
			}
		}

		private void TryLoadDefaultPipetSettings(PipetAutomationSettings settings, int meaWellCount)
		{
			// A 96-well plate looks for DefaultPipetAutomationSettings_96W.xml in the roaming
			// folder; without that file the settings are left as they are.
			var defaultPath = Path.Combine(DefinedPaths.RoamingFolder(), "DefaultPipetAutomationSettings_" + meaWellCount + "W.xml");
			if (File.Exists(defaultPath))
			{
				settings.ReadFromFile(defaultPath);
			}
		}

		private void OnPipetControlRobotStateChanged(object sender, RobotStateEventArgs e)
		{
			// Null-conditional, so robot events arriving while no wizard exists are ignored; the
			// two forwarders below do the same.
			pipetWizardViewModel?.UpdateRobotState(e);
		}

		private void OnPipetControlScriptSimulationFinished(object sender, ScriptSimulationFinishedEventArgs e)
		{
			pipetWizardViewModel?.ProtocolSimulationFinished(e.Result, e.CalibrationManager);
		}

		private void OnPipetControlUpdateMeaWellAllocation(object sender, EventArgs e)
		{
			pipetWizardViewModel?.UpdateMeaWellAllocation();
		}

		/// <summary>
		/// Clean up event handling before it is set to null, to avoid references held to DeviceControl and Pipet Wizard
		/// </summary>
		public void CleanUpViewModelForPipetWizard()
		{
			// Requires a wizard to exist, since the view model is dereferenced without a check.
			pipetWizardViewModel.EvtSimulateProtocol -= OnSimulateProtocol;
			pipetWizardViewModel.EvtAllocateMeaWells -= OnAllocateMeaWells;
			pipetWizardViewModel.EvtPrepareCommand -= OnPrepareCommand;
			pipetWizardViewModel.EvtToggleLights -= OnToggleLights;
			pipetWizardViewModel.EvtHomeRobot -= OnHomeRobot;
			pipetWizardViewModel.EvtRestartServer -= OnRestartServer;
			pipetWizardViewModel.EvtEjectInsertPlate -= OnEjectInsertPlate;
			pipetWizardViewModel.EvtLabwareCalibrationReset -= OnLabwareCalibrationReset;
			pipetWizardViewModel.EvtUpdateCalibrationData -= OnUpdateCalibrationData;

			pipet.EvtUpdateMeaWellAllocation -= OnPipetControlUpdateMeaWellAllocation;
			pipet.EvtScriptSimulationFinished -= OnPipetControlScriptSimulationFinished;
			pipet.EvtRobotStateChanged -= OnPipetControlRobotStateChanged;
		}

		private (RobotCommunicationInfo robotInfo, enBranelorProtocolServerConnectionState branelorProtocolServerConnectionState, enProtocolRunState currentRunState) GetMeaXpressHardwareInfo()
		{
			// Passed to the wizard as RobotStateCallback, so it reads the pipet control's values
			// at the moment the wizard asks.
			return (pipet.ConnectedRobotAddress, pipet.BranelorProtocolServerState, pipet.CurrentRunState);
		}

		private async void OnPrepareCommand(object sender, PipetWizardPreparePage.PreparationControlEventArgs e)
		{
			// Each preparation command maps to one awaited pipet call; any other value throws.
			switch (e.ControlCommand)
			{
				case PipetWizardPreparePage.enPreparationControl.Start:
					await pipet.StartPreparation();
					break;

				case PipetWizardPreparePage.enPreparationControl.Pause:
					await pipet.Pause();
					break;

				case PipetWizardPreparePage.enPreparationControl.Resume:
					await pipet.Resume();
					break;

				case PipetWizardPreparePage.enPreparationControl.Abort:
					await pipet.Stop();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void OnAllocateMeaWells(object sender, PipetWizardWellAllocation.WellAllocationEventArgs e)
		{
			// A new plate is built from the layout the wizard chose, independent of the plate
			// currently in the device.
			var plate = new InfoPlate(e.Layout);
			pipet.AllocateWells(plate, e.AvailableRows, e.AvailableColumns, e.NumReplicates);
		}

		private void OnSimulateProtocol(object sender, PipetWizardViewModel.ProtocolSimulationEventArgs e)
		{
			pipet.SimulateProtocolOnRobot(e.ProtocolName, e.ProtocolContent, e.IsPreparation);
		}

		private void OnToggleLights(object sender, EventArgs e)
		{
			pipet.ToggleLights();
		}

		private void OnHomeRobot(object sender, EventArgs e)
		{
			pipet.HomeRobot();
		}

		private void OnRestartServer(object sender, EventArgs e)
		{
			pipet.RestartProtocolServer();
		}

		private InfoPlate GetMeaPlate(ExperimentDefinitionSettings.enExperiment experiment, InfoHeadstage headStage)
		{
			InfoPlate plate = new InfoPlate(InfoPlate.enPlateLayout.Undefined);

			// check if a headstage is connected and initialized
			if (experiment != ExperimentDefinitionSettings.enExperiment.PipetOnly && !string.IsNullOrEmpty(headStage.Serial))
			{
				// The headstage is connected and initialized only when its serial differs from the
				// one in the current settings, so repeated calls for the same headstage reuse it.
				var isSameHeadstage = velvaVia.DataSource.Settings?.SerialNumber == headStage.Serial;
				if (!isSameHeadstage)
				{
					velvaVia.Connect(headStage, false);
					velvaVia.Initialize();
				}

				plate = GetMeaPlateForPipettor();
			}

			return plate;
		}

		public void RescanForLiquidHandlers()
		{
			// Any running scan is cancelled before a new one starts.
			pipet.DiscoveryManager.CancelScan();
			pipet.DiscoveryManager.ScanForRobots();
		}

		/// <summary>
		/// Returns the plate that would be used for pipetting. 
		/// Currently we always assume the platelayout of primary headstage connected.
		/// </summary>
		private InfoPlate GetMeaPlateForPipettor()
		{
			// Without a connected device the layout is Undefined.
			if (velvaVia != null && velvaVia.IsConnected)
				return velvaVia.PlateHandler.Plate;
			else
				return new InfoPlate(InfoPlate.enPlateLayout.Undefined);
		}

		private ResultTuple CreateScripts(InfoPlate.enPlateLayout layout, bool createPrepareScript)
		{
			// Only BasePipetControl can generate scripts; any other implementation yields a
			// failure result with a message.
			if (pipet is BasePipetControl pc)
			{
				return pc.GeneratePipetScripts(new InfoPlate(layout), createPrepareScript);
			}
			else
			{
				return ResultTuple.CreateFailTuple("Invalid pipet control");
			}
		}

		private void OnPlateClampState(object sender, PlateHandler.ClampStateEventArgs e)
		{
			// A closed clamp reports the plate's current layout to the wizard; any other state
			// reports no plate and an Undefined layout.
			if (e.ClampState == enClampState.Closed)
			{
				pipetWizardViewModel?.SetMeaPlateState(true, velvaVia.PlateHandler.Plate.PlateLayout);
			}
			else
			{
				pipetWizardViewModel?.SetMeaPlateState(false, InfoPlate.enPlateLayout.Undefined);
			}
		}

		public void Disconnect()
		{
			// Only removes event handlers; the devices themselves stay connected.
			if (velvaVia != null)
			{
				velvaVia.EvtDeviceArrivalRemoval -= OnVelvaViaDeviceArrivalRemoval;
				velvaVia.PlateHandler.EvtClampState -= OnPlateClampState;
			}

			if (pipet != null)
			{
				pipet.EvtRobotDiscovered -= OnRobotDiscovered;
				pipet.EvtRobotRemoved -= OnRobotRemoved;
			}
		}

		#region IDisposable support

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Without disposing nothing is released; there is no finalizer.
			if (disposing)
			{
				Disconnect();

				// Only the concrete VelvaVia is disconnected and disposed here. Other
				// implementations just lose their event handlers.
				if (velvaVia is VelvaVia.VelvaVia xpress)
				{
					xpress.Disconnect(false);
					xpress.DisconnectLedStimulator();
					xpress.Dispose();
				}
			}
		}

		#endregion

		public void DeviceChanged()
		{
			// Same as a device arrival: the snapshot is taken now and raised on a thread-pool
			// task.
			var state = GenerateState();

			Task.Run(() => { SignalState(state); });
		}

		/// <summary>
		/// Identifiers of previously chosen devices; headstages and LED stimulator by serial, the
		/// liquid handler by address.
		/// </summary>
		public class SelectedDevices
		{
			public string SelectedMultiwellMeaHeadstage { get; set; }
			public string SelectedMultiwellSysavikHeadstage { get; set; }
			public string SelectedLedStimulator { get; set; }
			public string SelectedLiquidHandler { get; set; }
		}

		/// <summary>
		/// Availability of one class of device: found devices split into Available and Invalid,
		/// plus whether the experiment needs the class and which remembered device is absent.
		/// </summary>
		public class DeviceClassState<T>
		{
			/// <summary>
			/// shows that we need the device for the actual used settings
			/// </summary>
			public bool IsNeeded { get; set; }

			/// <summary>
			/// Identifier of a remembered device that is not among Available; null or empty when it
			/// is present or nothing was remembered.
			/// </summary>
			public string Missing { get; set; }

			public List<T> Available { get; }

			public List<T> Invalid { get; }

			public bool IsAvailable
			{
				get { return Available.Count > 0; }
			}

			public bool IsValid
			{
				// A class that is not needed is always valid. A needed one needs no Missing value
				// and exactly one Available device, so zero or two available make it invalid.
				get { return !IsNeeded || (string.IsNullOrEmpty(Missing) && Available.Count == 1); }
			}

			public DeviceClassState()
			{
				IsNeeded = false;
				Available = new List<T>();
				Invalid = new List<T>();
			}
		}

		public class DeviceStates
		{
			public bool IsValid
			{
				get
				{
					// Either headstage class passing is enough: MEA needed with none available but
					// one sysavik headstage available leaves sysavik valid, and the count below is
					// then 1.
					var isValid = MultiwellMeaHeadstages.IsValid || MultiwellSysavikHeadstages.IsValid;
					if (isValid)
					{
						// When neither class is needed, both are valid and the headstage count is
						// not checked.
						if (MultiwellMeaHeadstages.IsNeeded || MultiwellSysavikHeadstages.IsNeeded)
						{
							// When any headstage is needed, exactly one headstage across both
							// classes must be available. For example, one MEA and one sysavik
							// headstage together give a count of 2, which is invalid.
							isValid &= TotalAvailableHeadstageCount == 1;
						}
						
					}

					return isValid && LedStimulators.IsValid && LiquidHandlers.IsValid;
				}
			}

			public DeviceClassState<InfoHeadstage> MultiwellMeaHeadstages { get; }
			
			public DeviceClassState<InfoHeadstage> MultiwellSysavikHeadstages { get; }

			public DeviceClassState<InfoLedStimulator> LedStimulators { get; }

			public DeviceClassState<RobotCommunicationInfo> LiquidHandlers { get; }

			/// <summary>
			/// Counts only Available devices of both classes, ignoring Enabled.
			/// </summary>
			public int TotalAvailableHeadstageCount => MultiwellMeaHeadstages.Available.Count + MultiwellSysavikHeadstages.Available.Count;

			public int TotalEnabledHeadstageCount()
			{
				// All available MEA headstages are counted, but sysavik headstages only when
				// enabled. Invalid devices of either class are not counted.
				return MultiwellMeaHeadstages.Available.Count + MultiwellSysavikHeadstages.Available.Count(y => y.Enabled);
			}

			public DeviceStates()
			{
				MultiwellMeaHeadstages = new DeviceClassState<InfoHeadstage>();
				MultiwellSysavikHeadstages = new DeviceClassState<InfoHeadstage>();
				LedStimulators = new DeviceClassState<InfoLedStimulator>();
				LiquidHandlers = new DeviceClassState<RobotCommunicationInfo>();
			}
		}

		public class DeviceControlStateEventArgs : EventArgs
		{
			/// <summary>
			/// A null state counts as invalid.
			/// </summary>
			public bool IsValid => States?.IsValid ?? false;
			public DeviceStates States { get; }

			public DeviceControlStateEventArgs(DeviceStates states)
			{
				States = states;
			}
		}
	}
}
