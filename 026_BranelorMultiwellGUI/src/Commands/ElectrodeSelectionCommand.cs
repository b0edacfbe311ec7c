/*
 * Undoable electrode selection change for one well. Execute pushes SelectedAfter and UnExecute
 * pushes SelectedBefore to the multiwell panel, and also to the selection panel when it is focused
 * on the same well. All five properties must be set before either call, or they throw on a null
 * member.
 */
using System.Collections.Generic;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.GUI.Commands
{
  #region class ElectrodeSelectionCommand

  internal class ElectrodeSelectionCommand : ICommand
  {
    public Dictionary<int, List<InfoElectrode>> SelectedBefore { get; set; }

    public Dictionary<int, List<InfoElectrode>> SelectedAfter { get; set; }

    public WellIdentifier Well { get; set; }

    public BaseMultiwellElectrodeSelection MultiwellElectrodePanel { get; set; }

    public ElectrodeSelection SelectionPanel { get; set; }

    public void Execute()
    {
      MultiwellElectrodePanel.SetSelectedElectrodes(Well, SelectedAfter);

      // The selection panel shows only its focused well, so a change for another well updates just
      // the multiwell panel; wells are matched by ID, not by reference.
      if (Well.ID == SelectionPanel.FocusedWell.ID)
      {
        SelectionPanel.SelectedElectrodes = SelectedAfter;
      }
    }

    public void UnExecute()
    {
      MultiwellElectrodePanel.SetSelectedElectrodes(Well, SelectedBefore);

      if (Well.ID == SelectionPanel.FocusedWell.ID)
      {
        SelectionPanel.SelectedElectrodes = SelectedBefore;
      }
    }
  }

  #endregion
}
