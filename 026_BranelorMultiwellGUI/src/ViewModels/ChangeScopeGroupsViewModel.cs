/*
 * Tracks which experiments (groups) and wells a settings change applies to, and reports selections
 * to listeners. The base class keeps the scope (all, group or well), the list of available groups
 * and the current group and well. SelectWell, SelectGroup and SelectAll each act only when the
 * scope matches, update the current selection where they set one, and raise the matching event.
 * The analyzer subclass builds the group list from an AnalyzerSettingsCollection, one entry per
 * experiment sorted by name, and rebuilds it whenever an experiment is added or removed, raising
 * EvtGroupsChanged each time.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using GalmeNex;

namespace Branelor.Multiwell.GUI.ViewModels
{
    public class BaseConfigChangeScopeViewModel : ViewModelBase
    {
        public event EventHandler<ScopeChangeEventArgs> EvtScopeChanged;
        public event EventHandler EvtGroupsChanged;

        public event EventHandler EvtSelectionAll;
        public event EventHandler<SelectionGroupEventArgs> EvtSelectionGroup;
        public event EventHandler<SelectionWellEventArgs> EvtSelectionWell;

        private BaseConfigViewModel.enSettingChangeScope scope;
        public BaseConfigViewModel.enSettingChangeScope Scope
        {
            get { return scope; }
            set
            {
                // Raises EvtScopeChanged only on a real change; assigning the current scope again
                // is silent.
                if (scope != value)
                {
                    scope = value;
                    EvtScopeChanged?.Invoke(this, new ScopeChangeEventArgs(scope));
                }
            }
        }

        public ExperimentIdentifier CurrentGroup { get; private set; }
        public WellIdentifier CurrentWell { get; private set; }

        public List<GroupInfo> AvailableGroups { get; }

        protected BaseConfigChangeScopeViewModel()
        {
            AvailableGroups = new List<GroupInfo>();
            // No handler can be attached during construction, so this only sets the starting
            // scope.
            Scope = BaseConfigViewModel.enSettingChangeScope.All;
        }

        /// <summary>
        /// False for an unknown group; otherwise membership in that group's well list.
        /// </summary>
        public bool IsActive(ExperimentIdentifier exp, WellIdentifier well)
        {
            var groupInfo = AvailableGroups.FirstOrDefault(x => x.ID == exp);
            if(groupInfo == null)
            {
                return false;
            }

            return groupInfo.Wells.Contains(well);
        }

        public void SelectWell(ExperimentIdentifier group, WellIdentifier well)
        {
            // Ignored unless the scope is Well and the well belongs to a known group; the
            // selection is stored before the event so handlers read the new values.
            if( Scope == BaseConfigViewModel.enSettingChangeScope.Well && IsActive(group, well))
            {
                CurrentGroup = group;
                CurrentWell = well;

                EvtSelectionWell?.Invoke(this, new SelectionWellEventArgs(group, well));
            }
        }
        
        public void SelectGroup(ExperimentIdentifier group)
        {
            var groupInfo = AvailableGroups.FirstOrDefault(x => x.ID == group);
            if (Scope == BaseConfigViewModel.enSettingChangeScope.Group && groupInfo != null)
            {
                CurrentGroup = groupInfo.ID;
                // The first well of the group becomes current; a group with an empty well list
                // throws ArgumentOutOfRangeException here.
                CurrentWell = groupInfo.Wells[0];

                // Handlers receive the group's own Wells list, not a copy.
                EvtSelectionGroup?.Invoke(this, new SelectionGroupEventArgs(group, groupInfo.Wells));
            }
        }
        
        public void SelectAll()
        {
            // Leaves CurrentGroup and CurrentWell unchanged.
            if (Scope == BaseConfigViewModel.enSettingChangeScope.All)
            {
                EvtSelectionAll?.Invoke(this, EventArgs.Empty);
            }
        }

        protected void SignalGroupsChanged()
        {
            EvtGroupsChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Helper classes

        /// <summary>
        /// ToString returns Name, so controls that display items through ToString show the
        /// experiment name.
        /// </summary>
        public class GroupInfo
        {
            public string Name { get; }
            public ExperimentIdentifier ID { get; }
            public List<WellIdentifier> Wells { get; }
            public InfoPlate Plate { get; }

            public GroupInfo(string name, ExperimentIdentifier id, List<WellIdentifier> wells, InfoPlate plate)
            {
                Name = name;
                ID = id;
                Wells = wells;
                Plate = plate;
            }

            public override string ToString()
            {
                return Name;
            }
        }

        public class ScopeChangeEventArgs : EventArgs
        {
            public BaseConfigViewModel.enSettingChangeScope ChangeScope { get; }

            public ScopeChangeEventArgs(BaseConfigViewModel.enSettingChangeScope newScope)
            {
                ChangeScope = newScope;
            }
        }

        public class SelectionGroupEventArgs : EventArgs
        {
            public ExperimentIdentifier SelectedGroup { get; }
            public List<WellIdentifier> GroupWells { get; }

            public SelectionGroupEventArgs(ExperimentIdentifier group, List<WellIdentifier> wells)
            {
                SelectedGroup = group;
                GroupWells    = wells;
            }
        }

        public class SelectionWellEventArgs : EventArgs
        {
            public ExperimentIdentifier SelectedGroup { get; }
            public WellIdentifier SelectedWell        { get; }

            public SelectionWellEventArgs(ExperimentIdentifier group, WellIdentifier well)
            {
                SelectedGroup = group;
                SelectedWell  = well;
            }
        }

        #endregion // Helper classes
    }

    public class AnalyzerConfigChangeScopeViewModel : BaseConfigChangeScopeViewModel
    {
        /// <summary>
        /// Subscribes before the first build so later additions and removals refresh the list; each
        /// call adds another pair of handlers.
        /// </summary>
        public void Initialize(AnalyzerSettingsCollection settings)
        {
            settings.EvtExperimentAdded += OnExperimentAdded;
            settings.EvtExperimentRemoved += OnExperimentRemoved;
            GetGroupsFromSettings(settings);
            SignalGroupsChanged();
        }

        private void OnExperimentRemoved(object sender, AnalyzerSettingsCollection.ExperimentRemovedEventArgs e)
        {
            // The list is rebuilt from the sender and the event arguments are not read; if the
            // sender is not an AnalyzerSettingsCollection nothing happens.
            var setCollection = sender as AnalyzerSettingsCollection;

            if(setCollection != null)
            {
                GetGroupsFromSettings(setCollection);
                SignalGroupsChanged();
            }
        }

        private void OnExperimentAdded(object sender, AnalyzerSettingsCollection.ExperimentAddEventArgs e)
        {
            var setCollection = sender as AnalyzerSettingsCollection;

            if(setCollection != null)
            {
                GetGroupsFromSettings(setCollection);
                SignalGroupsChanged();
            }
        }

        private void GetGroupsFromSettings(AnalyzerSettingsCollection settings)
        {
            // One GroupInfo per experiment entry, keyed by the collection key and named by its
            // experiment name; OrderBy is stable, so equal names keep collection order.
            var groupsInSetting = settings.Select(
                    x => new GroupInfo(x.Value.FileNameInfos.ExperimentName, x.Key, x.Value.Wells, x.Value.Plate)).OrderBy(x => x.Name).ToList();
            // Clear and AddRange keep the same list instance, so anything holding AvailableGroups
            // sees the new contents.
            AvailableGroups.Clear();
            AvailableGroups.AddRange(groupsInSetting);
        }
    }
}
