/*
 * Calibration step where the user picks one slot from AvailableLabware, while the step also
 * mirrors the state of the current labware calibration handler. CmdSelectLabware stores a valid
 * pick and signals a selection event, which WaitForSelection awaits and then resets. Cancel and
 * Finish signal the same event with false, so a pending wait returns (false, null) instead of
 * hanging. Step-change events from the handler raise property notifications for CurrentStepType
 * and CurrentInteractiveStep.
 */
#region Using Directives

using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using WpfTools.MVVM;

#endregion Using Directives

namespace Branelor.Multiwell.Pipet.Calibration
{
	/// <summary>
	/// Base model for selecting a labware slot to calibrate against. It holds the list of available labware slots
	/// and forwards the step state of the current labware calibration handler.
	/// </summary>
	public class InteractiveLabwareCalibration : InteractiveCalibrationStep
	{
		#region Declaration Section
		private readonly AsyncManualResetEvent evtSelection;
		/// <summary>
		/// Overwritten by each valid pick, so two picks before one wait keep only the latter.
		/// </summary>
		private InfoSlotCalibration selectedSlot;

		#endregion Declaration Section

		#region Public Properties

		public ObservableCollection<InfoSlotCalibration> AvailableLabware { get; }

		public InteractiveCalibrationStep CurrentInteractiveStep => CurrentHandler?.CurrentInteractiveStep;

		/// <summary>
		/// Falls back to NotRunning while no handler is assigned.
		/// </summary>
		public LabwareCalibrationStep.enLabwareCalibrationStep CurrentStepType => CurrentHandler?.CurrentStepType ?? LabwareCalibrationStep.enLabwareCalibrationStep.NotRunning;

		private ILabwareCalibrationHandler currentHandler;

		public ILabwareCalibrationHandler CurrentHandler
		{
			get => currentHandler;
			set
			{
				// Unhooking the old handler stops its events from still raising notifications
				// here. The new value must not be null, because the subscription below
				// dereferences it.
				if (this.currentHandler != null)
				{
					currentHandler.EvtStepChanged -= OnStepChanged;
					currentHandler.EvtInteractiveStart -= OnStepChanged;
				}
				currentHandler = value;
				currentHandler.EvtStepChanged += OnStepChanged;
				currentHandler.EvtInteractiveStart += OnStepChanged;
				OnChanged(nameof(CurrentHandler));
				OnChanged(nameof(this.CurrentStepType));
				OnChanged(nameof(this.CurrentInteractiveStep));
			}
		}

		public ICommand CmdSelectLabware { get; set; }

		#endregion Public Properties
		#region Construction, Initialization, Dispose
		public InteractiveLabwareCalibration()
		{
			CmdSelectLabware = new ActionCommand(CmdSelectLabwareExecute, CmdSelectLabwareCanExecute);
			AvailableLabware = new ObservableCollection<InfoSlotCalibration>();
			this.evtSelection = new AsyncManualResetEvent();
			this.evtSelection.Reset();
		}

		#endregion Construction, Initialization, Dispose
		#region Command Handlers
		private void CmdSelectLabwareExecute(object obj)
		{
			var cal = obj as InfoSlotCalibration;
			// Picks that are null or not in AvailableLabware are ignored, and no signal is sent.
			if (cal != null && this.AvailableLabware.Contains(cal))
			{
				this.selectedSlot = cal;
				this.evtSelection?.Set(true);
			}
		}
		private bool CmdSelectLabwareCanExecute(object arg)
		{
			return CurrentHandler != null;
		}

		#endregion Command Handlers
		#region Public Methods
		public async Task<(bool Success, InfoSlotCalibration Slot)> WaitForSelection()
		{
			var selResult = await this.evtSelection.WaitAsync();
			// The reset after waking makes the next call block until a new pick. A pick returns
			// (true, slot); Cancel or Finish returns (false, null).
			this.evtSelection.Reset();
			if (selResult == false)
				return (false, null);
			else
			{
				return (true, this.selectedSlot);
			}
		}
		#region eventHandler
		private void OnStepChanged(object sender, EventArgs e)
		{
			OnChanged(nameof(CurrentStepType));
			OnChanged(nameof(CurrentInteractiveStep));
		}




		#endregion eventHandler

		protected override void Dispose(bool disposing)
		{
			// The base releases the start and completion events, and then the selection event is
			// released here.
			base.Dispose(disposing);
			if (disposing)
			{
				evtSelection.Dispose();
			}
		}

		#endregion Public Methods

		protected override void ExecuteCancel()
		{
			// Releases any pending WaitForSelection with false before the base ends the run.
			this.evtSelection?.Set(false);
			base.ExecuteCancel();
		}

		/// <inheritdoc/>
		protected override void ExecuteFinish()
		{
			// Finishing also ends an unanswered selection wait, with false.
			this.evtSelection?.Set(false);
			base.ExecuteFinish();
		}
	}
}
