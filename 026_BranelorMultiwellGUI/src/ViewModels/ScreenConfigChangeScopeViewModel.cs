/*
 * Builds the selectable groups for a screen plate, one per compound. The group's name is its
 * CompoundID, its identifier pairs the experiment Guid with InternalCompoundID, and its wells are
 * the compound's WellIDs. Initialize stores the inputs, subscribes to the compound collection's
 * EvtModified and builds the first set. Each modification rebuilds the list and signals it.
 * SelectWell maps a well number to its compound's group.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.GUI.ViewModels
{
  public class ScreenConfigChangeScopeViewModel : BaseConfigChangeScopeViewModel
  {
		#region Fields

		private CompoundCollection compounds;
		private InfoPlate plate;
		private Guid experiment;

		#endregion

		#region Public Methods

		public void Initialize(CompoundCollection compounds, InfoPlate plate, Guid experiment)
		{
			this.compounds = compounds;
			this.plate = plate;
			this.experiment = experiment;

			compounds.EvtModified += OnCompoundsModified;

			GetGroupsFromSettings();

			SignalGroupsChanged();
		}

		#endregion

		#region Private Methods

		private void OnCompoundsModified(object sender, EventArgs e)
		{
			GetGroupsFromSettings();

			SignalGroupsChanged();
		}

		private void GetGroupsFromSettings()
		{
			// Item3 is the WellIDs member of the tuple.
			var groups = compounds.Select(x => (x.InternalCompoundID, x.CompoundID, x.WellIDs)).
														 Select(x => new GroupInfo(x.CompoundID, new ExperimentIdentifier(experiment, x.InternalCompoundID), x.Item3.Select(y => new WellIdentifier(experiment, y)).ToList(), plate)).
														 ToList();

			// Clear followed by AddRange replaces the whole list, so removed compounds disappear.
			AvailableGroups.Clear();
			AvailableGroups.AddRange(groups);
		}

		public void SelectWell(int wellID)
		{
			// The first compound listing the well wins, and a well in no compound is ignored.
			var compound = compounds.FirstOrDefault(x => x.WellIDs.Contains(wellID));

			if (compound != null)
				SelectWell(new ExperimentIdentifier(experiment, compound.InternalCompoundID), new WellIdentifier(experiment, wellID));
		}

		#endregion
	}
}
