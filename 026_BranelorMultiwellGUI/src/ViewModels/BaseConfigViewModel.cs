/*
 * Base for configuration view models that turn setting edits raised by a
 * BaseRunnerSettingsViewModel into undoable commands. Edits arrive through five typed events, and
 * empty strings and null values are dropped. SettingChangeScope then sends a change to every well,
 * to the current group, or only to the current well. Only the current-well path builds a
 * RunnerSettingsCommand here: the command is applied to local settings, may repopulate the UI, and
 * is stored in the undo/redo history. Subclasses register command templates keyed by display name
 * and by field name, and build command lists from them for transfers chosen in a tree view.
 */
using System;
using System.Collections.Generic;
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.ViewModels
{
    public abstract class BaseConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Decides how far a single setting edit reaches: one well, the current group, or all
        /// wells.
        /// </summary>
        public enum enSettingChangeScope
        {
            Well,
            Group,
            All
        };

        /// <summary>
        /// Target of new commands and the reference IsVisibleSettingChange compares against;
        /// replaced through SetCurrentExperiment.
        /// </summary>
        protected WellIdentifier currentWell;
        protected ExperimentIdentifier currentExperiment;

        /// <summary>
        /// Starts as All, so edits spread to every well until the scope is changed.
        /// </summary>
        private enSettingChangeScope settingChangeScope = enSettingChangeScope.All;

        protected readonly BaseRunnerSettingsViewModel settingsVm;
        private UndoRedo history;
        /// <summary>
        /// Keyed by display name; fieldNamesToDisplayNames maps field names to these keys, so a
        /// template can be found by either name.
        /// </summary>
        protected readonly Dictionary<string, CommandTemplate> commandTemplates;
        protected readonly Dictionary<string, string> fieldNamesToDisplayNames;

        protected abstract void Populate();

        /// <summary>
        /// Refreshes only the part of the UI for one instrument, used after a single command
        /// changes a value.
        /// </summary>
        protected abstract void Populate(enAnalysisInstrument instrument);
        /// <summary>
        /// Writes a value into the subclass's own settings store; it is called with NewValue on
        /// apply or redo and with OldValue on undo.
        /// </summary>
        protected abstract void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value);

        public enSettingChangeScope SettingChangeScope
        {
            get { return settingChangeScope; }

            set
            {
                // Setting the same scope again is a no-op; a real change repopulates the whole
                // view.
                if (settingChangeScope != value)
                {
                    settingChangeScope = value;
                    Populate();
                }
            }
        }

        /// <summary>
        /// Whether the history can redo last command.
        /// </summary>
        public bool CanRedo => history.CanRedo();
        /// <summary>
        /// Whether the history can undo last command.
        /// </summary>
        public bool CanUndo => history.CanUndo();

        /// <summary>
        /// Describes a transfer from a source experiment and well to a target experiment and well;
        /// it is handed unchanged to template delegates.
        /// </summary>
        public class SettingTransferInfo
        {
            public ExperimentIdentifier FromExperiment { get; }
            public ExperimentIdentifier ToExperiment { get; }
            public WellIdentifier FromWell { get; }
            public WellIdentifier ToWell { get; }

            public SettingTransferInfo(ExperimentIdentifier fromExperiment, ExperimentIdentifier toExperiment,
                WellIdentifier fromWell, WellIdentifier toWell)
            {
                FromExperiment = fromExperiment;
                ToExperiment = toExperiment;
                FromWell = fromWell;
                ToWell = toWell;
            }
        }

        /// <summary>
        /// Appends to commands the commands that copy fieldName from source to target.
        /// </summary>
        public delegate void DelegateTransferCommand(List<ICommand> commands, string fieldName, SettingTransferInfo transferInfo);

        /// <summary>
        /// Appends to commands the commands that set fieldName to value on the target.
        /// </summary>
        public delegate void DelegateApplyCommand(List<ICommand> commands, string fieldName, object value, SettingTransferInfo transferInfo);

        protected class CommandTemplate
        {
            public string FieldName { get; }
            public string DisplayName { get; }
            public DelegateTransferCommand TransferCommand { get; }
            public DelegateApplyCommand ApplyCommand { get; }
            /// <summary>
            /// Settable because RegisterCommandTemplate fills it in at registration rather than at
            /// construction.
            /// </summary>
            public enAnalysisInstrument Instrument { get; set; }

            public CommandTemplate(string fieldName, string displayName, DelegateTransferCommand transferCommand, DelegateApplyCommand applyCommand)
            {
                FieldName = fieldName;
                DisplayName = displayName;
                TransferCommand = transferCommand;
                ApplyCommand = applyCommand;
            }
        }

        /// <summary>
        /// Subscribes to all five typed change events of the settings view model, so every edit
        /// made there flows into this class.
        /// </summary>
        protected BaseConfigViewModel(ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, BaseRunnerSettingsViewModel settingsVm)
        {
            currentExperiment = selectedExperiment;
            currentWell = selectedWell;
            this.settingsVm = settingsVm;
            this.settingsVm.EvtBoolSettingChanged += OnBoolSettingChanged;
            this.settingsVm.EvtIntSettingChanged += OnIntSettingChanged;
            this.settingsVm.EvtLongSettingChanged += OnLongSettingChanged;
            this.settingsVm.EvtStringSettingChanged += OnStringSettingChanged;
            this.settingsVm.EvtDecimalSettingChanged += OnDecimalSettingChanged;
            
            history = new UndoRedo();
            commandTemplates = new Dictionary<string, CommandTemplate>();
            fieldNamesToDisplayNames = new Dictionary<string, string>();
        }

        public void UndoHistory()
        {
           history.Undo();
            // Undo changes both flags, for example the first undo of a single command makes
            // CanRedo true and CanUndo false, so both are raised.
            OnPropertyChanged("CanRedo");
            OnPropertyChanged("CanUndo");
        }

        public void RedoHistory()
        {
            history.Redo();
            OnPropertyChanged("CanRedo");
            OnPropertyChanged("CanUndo");
        }

        protected void InsertHistory(ICommand command)
        {
            history.Insert(command);
            OnPropertyChanged("CanRedo");
            OnPropertyChanged("CanUndo");
        }

        /// <summary>
        /// Retargets later commands and rebuilds the whole UI for the new experiment and well.
        /// </summary>
        public void SetCurrentExperiment(ExperimentIdentifier exp, WellIdentifier well)
        {
            currentExperiment = exp;
            currentWell = well;
            Populate();
        }

        private void ApplySettingChange<T>(SettingStateChange<T> newState, RunnerSettingsCommand<T> command)
        {
            // Experiment and well are set before pushing, so PushSettingToLocalSettings and
            // IsVisibleSettingChange see the command's target.
            command.SettingState = newState;
            command.ExperimentID = currentExperiment;
            command.WellID = currentWell;
            // These handlers let history undo and redo re-push the old or new value later.
            command.EvtExecute += OnExecuteCommand;
            command.EvtUnExecute += OnUnExecuteCommand;
            PushSettingToLocalSettings(command,command.SettingState.NewValue);

            if (IsVisibleSettingChange(command))
            {
                Populate(command.SettingState.Instrument);
            }

            // The command is recorded only after it has been applied, so history holds
            // already-executed commands.
            InsertHistory(command);
        }

        /// <summary>
        /// Redo path: pushes NewValue again and refreshes the instrument's UI if the change is
        /// visible.
        /// </summary>
        protected void OnExecuteCommand<T>(object sender, RunnerSettingsCommand<T>.ExecuteEventArgs e)
        {
            PushSettingToLocalSettings(e.SettingsCommand, e.SettingsCommand.SettingState.NewValue);

            if (IsVisibleSettingChange(e.SettingsCommand))
            {
                Populate(e.SettingsCommand.SettingState.Instrument);
            }
        }

        protected void OnUnExecuteCommand<T>(object sender, RunnerSettingsCommand<T>.ExecuteEventArgs e)
        {
            // Undo path: restores OldValue instead of NewValue.
            PushSettingToLocalSettings(e.SettingsCommand, e.SettingsCommand.SettingState.OldValue);
            
            if (IsVisibleSettingChange(e.SettingsCommand))
            {
                Populate(e.SettingsCommand.SettingState.Instrument);
            }
        }

        private void OnStringSettingChanged(object sender, SettingStateChange<string> newState)
        {
            // Null or empty text is ignored, so clearing a text field records no command.
            if (!string.IsNullOrEmpty(newState.NewValue))
            {
                ApplySettingChangeWithScope(newState);
            }
        }

        /// <summary>
        /// Only the Well scope builds a command here; All and Group are delegated to the subclass's
        /// transfer methods. An enum value outside the three cases falls through and does nothing.
        /// </summary>
        private void ApplySettingChangeWithScope<T>(SettingStateChange<T> newState)
        {
            switch (SettingChangeScope)
            {
                    // no default case!
                case enSettingChangeScope.All:
                    {
                        TransferValueToAllWells(newState.FieldName, newState.NewValue);

                        break;
                    }
                case enSettingChangeScope.Group:
                    {
                        TransferValueToCurrentGroup(newState.FieldName, newState.NewValue);
                        
                        break;
                    }
                case enSettingChangeScope.Well:
                    {             
                        var command = new RunnerSettingsCommand<T>();
                        ApplySettingChange(newState, command);
                        break;
                    }
            }
        }

        private void OnLongSettingChanged(object sender, SettingStateChange<long?> newState)
        {
            // A cleared numeric field (null) records no command; the int, bool and decimal
            // handlers follow the same rule.
            if(newState.NewValue.HasValue)
            {
                ApplySettingChangeWithScope(newState);
            }
        }

        private void OnIntSettingChanged(object sender, SettingStateChange<int?> newState)
        {
            if (newState.NewValue.HasValue)
            {
                ApplySettingChangeWithScope(newState);
            }
        }

        private void OnBoolSettingChanged(object sender, SettingStateChange<bool?> newState)
        {
            if (newState.NewValue.HasValue)
            {
                ApplySettingChangeWithScope(newState);
            }
        }
        
        private void OnDecimalSettingChanged(object sender, SettingStateChange<decimal?> newState)
        {
            if (newState.NewValue.HasValue)
            {
                ApplySettingChangeWithScope(newState);
            }
        }

        private bool IsVisibleSettingChange<T>(RunnerSettingsCommand<T> command)
        {
            // Commands marked by MakeWellCommandList as not populating the UI are never visible,
            // whatever the scope.
            if (!command.CanPopulateUI)
                return false;

            switch (SettingChangeScope)
            {
                case enSettingChangeScope.All:
                    return true;

                case enSettingChangeScope.Group:
                    // In Group scope, any command for the current experiment counts as visible,
                    // whichever well it targets.
                    return command.ExperimentID == this.currentExperiment;

                case enSettingChangeScope.Well:
                    return command.WellID == this.currentWell;
                default:
                    // Raised only for a scope value outside the enum's three members.
                    throw new ArgumentException();
            }
        }

        protected void RegisterCommandTemplate(CommandTemplate template, enAnalysisInstrument templateInstrument)
        {
            template.Instrument = templateInstrument;
            // Dictionary.Add throws on a duplicate display name or field name, so each template
            // must be registered once.
            commandTemplates.Add(template.DisplayName, template);
            fieldNamesToDisplayNames.Add(template.FieldName, template.DisplayName);
        }

        protected IEnumerable<ICommand> MakeCommandList(List<string> names, SettingTransferInfo transferInfo, bool useFieldNames)
        {
            var commands = new List<ICommand>();

            foreach (var name in names)
            {
                // With useFieldNames, the name is first mapped to its display name; an unknown
                // name throws KeyNotFoundException.
                var template = useFieldNames ? commandTemplates[fieldNamesToDisplayNames[name]] : commandTemplates[name];
                
                // Templates without a transfer delegate add nothing; one name can add several
                // commands.
                template.TransferCommand?.Invoke(commands, template.FieldName, transferInfo);
            }
            return commands;
        }

        protected IEnumerable<ICommand> MakeCommandList(List<string> names, object value, SettingTransferInfo transferInfo, bool useFieldNames)
        {
            var commands = new List<ICommand>();

            foreach (var name in names)
            {
                var template = useFieldNames ? commandTemplates[fieldNamesToDisplayNames[name]] : commandTemplates[name];
                
                // Every listed field receives the same value object.
                template.ApplyCommand?.Invoke(commands, template.FieldName, value, transferInfo);
            }
            return commands;
        }

        /// <summary>
        /// Create command list for the specified items in a given treeview. We go through each well (dictionary entry)
        /// in the dictionary and getting the checked items (key) within each well.
        /// The first command in the list will repopulate the UI and the last command too in order to not bloat UI repopulation
        /// but record undo and redo tasks properly.
        /// </summary>
        /// <param name="checkedItems">List of wells and their checked items</param>
        /// <param name="transferInfo">SettingTransferInfo instance with source and destination information</param>
        /// <param name="useFieldNames">Whether to use field names or visible names when creating commands</param>
        protected List<ICommand> MakeWellCommandList(Dictionary<string, List<string>> checkedItems, SettingTransferInfo transferInfo, bool useFieldNames)
        {
            var commands = new List<ICommand>();
            
            // Only the checked item lists are used; the well keys themselves do not select
            // anything here.
            foreach (var items in checkedItems.Values)
            {
                commands.AddRange(MakeCommandList(items, transferInfo, useFieldNames));
            }

            // Only the first and last commands refresh the UI: with four commands, indices 0 and 3
            // get true and 1 and 2 get false, and a single command gets true. Commands that are
            // not BaseRunnerSettingsCommand are left unchanged but still count toward the
            // positions.
            for (var i = 0; i < commands.Count; i++)
            {
                if (commands[i] is BaseRunnerSettingsCommand cmd)
                {
                    cmd.CanPopulateUI = i == 0 || i == commands.Count - 1;
                }
            }
            
            return commands;
        }

        public abstract void ApplyTreeToAllWells(Dictionary<string, List<string>> checkedItems);

        /// <summary>
        /// Called for All scope with the edited field name and its new value.
        /// </summary>
        public abstract void TransferValueToAllWells<T>(string fieldName, T value);

        public abstract void ApplyTreeToCurrentGroup(Dictionary<string, List<string>> checkedItems);

        /// <summary>
        /// Called for Group scope with the edited field name and its new value.
        /// </summary>
        public abstract void TransferValueToCurrentGroup<T>(string fieldName, T value);
    }
}
