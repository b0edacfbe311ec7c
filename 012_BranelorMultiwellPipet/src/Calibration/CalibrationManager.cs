/*
 * Groups the protocol's labware slots by the pipette type and mount that use them, and pairs each
 * non-empty group with a pipette handler and a labware handler. Initialize must run first: it
 * fills AvailablePipettes and selects the first entry, and that selection refreshes
 * AvailableTipRacks and AvailableLabware. ChangePipette switches the current handlers by mount.
 * SelectLabware sends a slot to the tip rack or non-tip-rack step of the current labware handler.
 * FinishCalibration and HomePipettes send tip-return and home commands through the shared
 * communicator.
 */
#region Using Directives

using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Pipet.Calibration.Pipette;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Settings.Pipetting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#endregion Using Directives

namespace Branelor.Multiwell.Pipet.Calibration
{
	public class CalibrationManager
	{
		private LabwareCalibrationHandlerPipette currentLabwareHandler;
		private readonly IRestCommunicator communicator;
		private readonly InfoProtocol protocol;

		/// <summary>
		/// Holds at most four entries, one per type/mount pair that Initialize tries, and only
		/// pairs with at least one slot get an entry.
		/// </summary>
		public List<(PipetteCalibrationHandler Pipette, LabwareCalibrationHandlerPipette Labware, InfoPipetteCalibration HandlerInfo)> AvailablePipettes { get; }

		public List<InfoSlotCalibration> AvailableTipRacks { get; }

		public List<InfoSlotCalibration> AvailableLabware { get; }

		public LabwareCalibrationHandlerPipette CurrentLabwareHandler
		{
			get => currentLabwareHandler;
			// The setter rebuilds both slot lists from the new handler, but it does not touch
			// CurrentPipetteHandler, so callers set both.
			private set
			{
				currentLabwareHandler = value;
				UpdateForNewPipette();
			}
		}

		public PipetteCalibrationHandler CurrentPipetteHandler { get; private set; }

		public CalibrationManager(IRestCommunicator communicator, InfoProtocol protocol)
		{
			this.communicator = communicator;
			this.protocol = protocol;

			this.AvailablePipettes = new List<(PipetteCalibrationHandler, LabwareCalibrationHandlerPipette, InfoPipetteCalibration)>();
			this.AvailableTipRacks = new List<InfoSlotCalibration>();
			this.AvailableLabware = new List<InfoSlotCalibration>();
		}

		/// <summary>
		/// Needs a non-null CurrentLabwareHandler: a null one throws at the first CalibrationInfo
		/// access.
		/// </summary>
		private void UpdateForNewPipette()
		{
			AvailableTipRacks.Clear();
			AvailableLabware.Clear();
			foreach (var slot in CurrentLabwareHandler.CalibrationInfo.TipRackCalibrations)
				AvailableTipRacks.Add(slot);
			foreach (var slot in CurrentLabwareHandler.CalibrationInfo.NonTipRackCalibrations)
				AvailableLabware.Add(slot);

		}

		public void Initialize()
		{
			AvailablePipettes.Clear();
			AvailableTipRacks.Clear();
			AvailableLabware.Clear();

			// The call order sets the entry order (Single Left, Single Right, Multi Left, Multi
			// Right), and the first entry becomes the default selection.
			GetPipetteCalibrationSteps(InfoPipette.enPipetteType.Single, InfoPipettor.enMount.Left);
			GetPipetteCalibrationSteps(InfoPipette.enPipetteType.Single, InfoPipettor.enMount.Right);
			GetPipetteCalibrationSteps(InfoPipette.enPipetteType.Multi, InfoPipettor.enMount.Left);
			GetPipetteCalibrationSteps(InfoPipette.enPipetteType.Multi, InfoPipettor.enMount.Right);
			// With no entries, the current handlers keep whatever they held before, while the slot
			// lists stay empty.
			if (AvailablePipettes.Count > 0)
			{
				CurrentLabwareHandler = AvailablePipettes[0].Labware;
				CurrentPipetteHandler = AvailablePipettes[0].Pipette;
			}
		}

		private void GetPipetteCalibrationSteps(InfoPipette.enPipetteType type, InfoPipettor.enMount mount)
		{
			// The pipette on the requested mount is calibrated, and the opposite one is passed
			// along as the other pipette.
			var pipette = (mount == InfoPipettor.enMount.Left) ? protocol.LeftPipette : protocol.RightPipette;
			var other = (mount == InfoPipettor.enMount.Left) ? protocol.RightPipette : protocol.LeftPipette;
			var tipRackSlots = new InfoPipetteCalibration(pipette, other);
			foreach (var lw in protocol.Labware.Where(x => x.Value.Type == InfoLabware.enLabwareType.TipRack))
			{
				var pipList = protocol.PipettesUsingLabware[lw.Key];
				foreach (var item in pipList)
				{
					// The type and mount filter checks the pipettes listed for the labware, not
					// the protocol pipette on the mount; nulls are skipped.
					if (item == null)
						continue;
					if (item.Mount != mount)
						continue;
					if (item.PipetteType != type)
						continue;
					// One slot is added per matching pipette for each labware, so one labware used
					// by two matching pipettes gives two slots.
					var slot = new InfoSlotCalibration(lw.Key, lw.Value, item);
					tipRackSlots.TipRackCalibrations.Add(slot);
				}
			}
			foreach (var lw in protocol.Labware.Where(x => x.Value.Type != InfoLabware.enLabwareType.TipRack))
			{
				var pipList = protocol.PipettesUsingLabware[lw.Key];
				foreach (var item in pipList)
				{
					if (item == null)
						continue;
					if (item.Mount != mount)
						continue;
					if (item.PipetteType != type)
						continue;
					var slot = new InfoSlotCalibration(lw.Key, lw.Value, item);
					tipRackSlots.NonTipRackCalibrations.Add(slot);
				}
			}
			if (tipRackSlots.TipRackCalibrations.Count > 0 || tipRackSlots.NonTipRackCalibrations.Count > 0)
			{
				var labwareHandler = new LabwareCalibrationHandlerPipette(communicator, tipRackSlots, null);
				var pipetteHandler = new PipetteCalibrationHandler(communicator, pipette);
				AvailablePipettes.Add((pipetteHandler, labwareHandler, tipRackSlots));
			}

		}

		/// <summary>
		/// Takes the first entry whose calibration info has this mount, so Single wins over Multi
		/// on the same mount. If nothing matches, the default tuple sets a null handler, and
		/// UpdateForNewPipette throws.
		/// </summary>
		public void ChangePipette(InfoPipettor.enMount mount)
		{
			var selectedPipette = AvailablePipettes.FirstOrDefault(x => x.Labware.CalibrationInfo.Pipette.Mount == mount);
			CurrentLabwareHandler = selectedPipette.Labware;
			CurrentPipetteHandler = selectedPipette.Pipette;
		}

		/// <summary>
		/// Does nothing when no pipette is selected; calibration itself must not be null.
		/// </summary>
		public void SelectLabware(InfoSlotCalibration calibration)
		{
			if (CurrentLabwareHandler != null)
			{
				if (calibration.Labware.Type == InfoLabware.enLabwareType.TipRack)
				{
					CurrentLabwareHandler.TipRackCalibration.CmdSelectLabware.Execute(calibration);
				}
				else
				{
					CurrentLabwareHandler.NonTipRackCalibration.CmdSelectLabware.Execute(calibration);
				}
			}
		}

		/// <summary>
		/// Returns tips one pipette at a time, awaiting each return before checking the next entry.
		/// </summary>
		public async Task FinishCalibration()
		{
			foreach (var pipette in AvailablePipettes)
			{
				if(pipette.Pipette.Pipette.HasTips == true)
				{
					var tipReturn = new TipReturnCommand();
					await tipReturn.Return(communicator, pipette.Pipette.Pipette);
				}
			}
		}

		/// <summary>
		/// Sends a single home command, whether or not any entries exist.
		/// </summary>
		public async Task HomePipettes()
		{
			var home = new HomeCommand();
			await home.SendHome(communicator);
		}
	}
}
