using Branelor.Multiwell.GUI.SettingsDialogs;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Handles the selection of electrodes and from that which leds shall be turned on or off
    /// </summary>
    internal class LedSelection : ElectrodeSelection
    {
        /// <summary>
        /// Pairs of group ids as (on group, off group). An electrode in either id of a pair toggles
        /// to the other id.
        /// </summary>
        public List<(int, int)> ActiveToInactive { get; set; }
        /// <summary>
        /// An electrode whose current group matches either id of an entry cannot be toggled.
        /// </summary>
        public List<(int, int)> DisabledGroups { get; set; }

        public LedSelection()
        {
            DisabledGroups = new List<(int, int)>();
        }

        protected override void UpdateGroupAssignmentForSelection(InfoElectrode selectedElectrode)
        {
            if (groupAssignment.ContainsKey(selectedElectrode))
            {
                int currentGroup = groupAssignment[selectedElectrode];
                SelectedElectrodes[currentGroup].Remove(selectedElectrode);
                (int active, int inactive) = ActiveToInactive.Find(x => x.Item1 == currentGroup || x.Item2 == currentGroup);
                // When both ids of a pair are equal, the electrode stays in the same group.
                if(active == currentGroup)
                {
                    SelectedElectrodes[inactive].Add(selectedElectrode);
                    groupAssignment[selectedElectrode] = inactive;
                }
                else
                {
                    SelectedElectrodes[active].Add(selectedElectrode);
                    groupAssignment[selectedElectrode] = active;
                }
                
            }
            else
            {
                throw new ArgumentException("Electrode not found!");
            }
        }

        protected override void SelectElectrode(InfoElectrode selectedElectrode)
        {
            // Electrodes with no group assignment are ignored here rather than throwing.
            if(groupAssignment.ContainsKey(selectedElectrode))
            {
                //if group is disabled do nothing
                //else assign new group
                int currentGroup = groupAssignment[selectedElectrode];
                if(!DisabledGroups.Any(x => x.Item1 == currentGroup || x.Item2 == currentGroup))
                {
                    base.SelectElectrode(selectedElectrode);
                }
            }
        }
    }
}
