using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.GUI.ViewModels
{
    /// <summary>
    /// The view model for well configuration
    /// </summary>
    public abstract class BaseScreenConfigViewModel : BaseConfigViewModel
    {
        /// <summary>
        /// Gets all wells in this experiment
        /// </summary>
        /// <returns>a list to all wells</returns>
        protected abstract IEnumerable<WellIdentifier> GetAllWells();
        
        /// <summary>
        /// Gets the plate
        /// </summary>
        public InfoPlate Plate { get; }

        /// <summary>
        /// Define command to set the state change values
        /// </summary>
        /// <param name="instrument">The target instrument</param>
        /// <param name="state">the command</param>
        /// <param name="transferInfo">the transfer information</param>
        /// <typeparam name="T">the field value type</typeparam>
        protected abstract void SetStateCommandValues<T>(enAnalysisInstrument instrument, SettingStateChange<T> state, SettingTransferInfo transferInfo);

       
        /// <summary>
        /// Define command to set the state change values
        /// </summary>
        /// <param name="instrument">The target instrument</param>
        /// <param name="state">the command</param>
        /// <param name="value">the new value</param>
        /// <param name="transferInfo">the transfer information</param>
        /// <typeparam name="T">the field value type</typeparam>
        protected abstract void SetStateCommandValues<T>(enAnalysisInstrument instrument, SettingStateChange<T> state, T value, SettingTransferInfo transferInfo);
       
        /// <summary>
        /// Signals a setting change
        /// </summary>
        public event EventHandler EvtSettingModified;

        private List<Compound> compounds;

        private HashSet<int> disabledWells;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseScreenConfigViewModel"/> class
        /// </summary>
        protected BaseScreenConfigViewModel(InfoPlate plate, List<Compound> compounds, ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, BaseRunnerSettingsViewModel settingsVm) :
            base(selectedExperiment, selectedWell, settingsVm)
        {
            Plate = plate;
            this.compounds = compounds;
            disabledWells = new HashSet<int>();
        }

        /// <summary>
        /// Singal a modified setting
        /// </summary>
        protected void SignalSettingsModified()
        {
            EvtSettingModified?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Manipulate the plate representation
        /// </summary>
        /// <param name="wellID">the well id</param>
        /// <param name="enable">a flag indicating to enable or desable that well</param>
        private void EnableWell(int wellID, bool enable)
        {
            if (enable)
            {
                disabledWells.Remove(wellID);
            }
            else
            {
                disabledWells.Add(wellID);
            }
        }

        /// <summary>
        /// Get all states in the plate
        /// </summary>
        /// <returns>the state per well</returns>
        public Dictionary<int, BitmapWellPanel.enState> GetWellStates()
        {
            // Only wells that belong to some compound count as active; every other well on the
            // plate is shown as disabled.
            List<int> activeWellIDs = compounds.SelectMany(x => x.WellIDs).ToList();
            Dictionary<int, BitmapWellPanel.enState> result = new Dictionary<int, BitmapWellPanel.enState>();
            // Each plate well gets exactly one state, and the Contains lookup on the list is
            // linear for every well.
            foreach (int wellID in Plate.Wells.Keys)
            {
                if (!activeWellIDs.Contains(wellID))
                {
                    // This adds to the disabledWells set, but nothing in this method removes from
                    // it, so a well that later joins a compound stays in the set.
                    EnableWell(wellID, false);
                    result.Add(wellID, BitmapWellPanel.enState.Disabled);
                }
                else if (wellID == currentWell.ID)
                {
                    result.Add(wellID, BitmapWellPanel.enState.Focused);
                }
                else
                {
                    result.Add(wellID, BitmapWellPanel.enState.Active);
                }
            }
            return result;
        }

        /// <summary>
        /// Applies the checked settings of the current well to all wells
        /// </summary>
        /// <param name="checkedItems">the checked setting items</param>
        public override void ApplyTreeToAllWells(Dictionary<string, List<string>> checkedItems)
        {
            List<ICommand> commands = new List<ICommand>();
            foreach (WellIdentifier well in GetAllWells())
            {
                SettingTransferInfo transferInfo = new SettingTransferInfo(currentExperiment, currentExperiment, currentWell, well);
                // The current well is one of the targets too, so it receives a transfer from
                // itself.
                commands.AddRange(MakeWellCommandList(checkedItems, transferInfo, false));
            }
            MultiCommand multiCommand = new MultiCommand(commands);
            // The commands run once as a single MultiCommand, and that one entry goes into the
            // history, so a single undo reverts every well together.
            multiCommand.Execute();
            InsertHistory(multiCommand);
        }

        /// <summary>
        /// Transfers a single value to all wells
        /// </summary>
        /// <param name="fieldName">the settings field name</param>
        /// <param name="value">the value</param>
        /// <typeparam name="T">the value type</typeparam>
        public override void TransferValueToAllWells<T>(string fieldName, T value)
        {
            List<ICommand> commands = new List<ICommand>();
            foreach (WellIdentifier well in GetAllWells())
            {
                SettingTransferInfo transferInfo = new SettingTransferInfo(currentExperiment, currentExperiment, currentWell, well);
                // The true flag here differs from the false passed by the tree transfers; the
                // meaning of that flag lies in MakeCommandList.
                commands.AddRange(MakeCommandList(new List<string> { fieldName }, value, transferInfo, true));
            }
            MultiCommand multiCommand = new MultiCommand(commands);
            multiCommand.Execute();
            InsertHistory(multiCommand);
        }

        /// <summary>
        /// Applies the checked settings of the current well to all wells of the current compound group
        /// </summary>
        /// <param name="checkedItems">the checked setting items</param>
        public override void ApplyTreeToCurrentGroup(Dictionary<string, List<string>> checkedItems)
        {
            // When the current well belongs to no compound this is null, and the loop below then
            // throws NullReferenceException.
            Compound compound = GetCurrentCompound();
            List<ICommand> commands = new List<ICommand>();
            // Well IDs of the compound that this experiment does not list are skipped, so the
            // commands target only wells that exist.
            HashSet<int> availableWellIDs = new HashSet<int>(GetAllWells().Select(x => x.ID));
            foreach (int id in compound.WellIDs.Where(x => availableWellIDs.Contains(x)))
            {
                SettingTransferInfo transferInfo = new SettingTransferInfo(currentExperiment, currentExperiment, currentWell, new WellIdentifier(currentExperiment.ExperimentGuid, id));
                commands.AddRange(MakeWellCommandList(checkedItems, transferInfo, false));
            }
            MultiCommand multiCommand = new MultiCommand(commands);
            multiCommand.Execute();
            InsertHistory(multiCommand);
        }

        /// <summary>
        /// Transfers a single value to all wells of the current compound group
        /// </summary>
        /// <param name="fieldName">the settings field name</param>
        /// <param name="value">the value</param>
        /// <typeparam name="T">the value type</typeparam>
        public override void TransferValueToCurrentGroup<T>(string fieldName, T value)
        {
            Compound compound = GetCurrentCompound();
            List<ICommand> commands = new List<ICommand>();
            HashSet<int> availableWellIDs = new HashSet<int>(GetAllWells().Select(x => x.ID));
            foreach (int id in compound.WellIDs.Where(x => availableWellIDs.Contains(x)))
            {
                SettingTransferInfo transferInfo = new SettingTransferInfo(currentExperiment, currentExperiment, currentWell, new WellIdentifier(currentExperiment.ExperimentGuid, id));
                commands.AddRange(MakeCommandList(new List<string> { fieldName }, value, transferInfo, true));
            }
            MultiCommand multiCommand = new MultiCommand(commands);
            multiCommand.Execute();
            InsertHistory(multiCommand);
        }

        /// <summary>
        /// Returns the current compound group
        /// </summary>
        /// <returns>the current compound group</returns>
        protected Compound GetCurrentCompound()
        {
            // The first compound containing the current well wins; when no compound contains it,
            // null is returned.
            foreach (Compound c in compounds)
            {
                if (c.WellIDs.Contains(currentWell.ID))
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Return the settings for the current selection context
        /// </summary>
        /// <param name="set">The available settings set</param>
        /// <returns>the found reference setting</returns>
        protected Dictionary<WellIdentifier, BaseAlgorithmSettings> GetScopeSettings(Dictionary<WellIdentifier, BaseAlgorithmSettings> set)
        {
            Dictionary<WellIdentifier, BaseAlgorithmSettings> result = new Dictionary<WellIdentifier, BaseAlgorithmSettings>();
            switch (SettingChangeScope)
            {
                case enSettingChangeScope.All:
                    // In the All scope the caller's dictionary itself is returned, not a copy, so
                    // changes to the result change the input.
                    result = set;
                    break;

                case enSettingChangeScope.Group:
                    // Throws when the current well has no compound; in the Group scope the result
                    // is a subset of set, filtered by well ID alone.
                    HashSet<int> ids = new HashSet<int>(GetCurrentCompound().WellIDs);
                    foreach (WellIdentifier wid in set.Keys)
                    {
                        if (ids.Contains(wid.ID))
                        {
                            result.Add(wid, set[wid]);
                        }
                    }
                    break;

                case enSettingChangeScope.Well:
                    // Throws KeyNotFoundException when the current well is not a key of set.
                    result.Add(currentWell, set[currentWell]);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Analyzes whether a given field name has a consensus in all selected settings
        /// </summary>
        /// <param name="fieldName">the fieldname</param>
        /// <param name="set">the settings</param>
        /// <returns>a bool indicating the consensus</returns>
        protected bool HasConsensus(string fieldName, Dictionary<WellIdentifier, BaseAlgorithmSettings> set)
        {
            switch (SettingChangeScope)
            {
                case enSettingChangeScope.All:
                    // In the All scope consensus is always reported without looking at the values.
                    return true;

                case enSettingChangeScope.Group:
                case enSettingChangeScope.Well:
                    {
                        // Distinct uses the values' own Equals, so boxed settings compare by
                        // value; an empty set counts zero distinct values and so reports no
                        // consensus.
                        return set.Values.Select(x => x.GetSetting(fieldName)).Distinct().Count() == 1;
                    }
            }
            return false;
        }

        /// <summary>
        /// Implement the task specific command
        /// </summary>
        /// <param name="instrument">the target instrument</param>
        /// <typeparam name="T">The type</typeparam>
        protected DelegateTransferCommand MakeSimpleTransferCommand<T>(enAnalysisInstrument instrument)
        {
            return (commands, field, transferInfo) =>
            {
                commands.Add(MakeTransferCommand<T>(instrument, field, transferInfo));
            };
        }

        /// <summary>
        /// Implement the task specific command
        /// </summary>
        /// <param name="instrument">the target instrument</param>
        /// <typeparam name="T">The type</typeparam>
        protected DelegateApplyCommand MakeSimpleApplyCommand<T>(enAnalysisInstrument instrument)
        {
            return (commands, field, value, transferInfo) =>
            {
                // Enum values are sent as string commands, matching ProcessEnumResult, which
                // stores enum settings as their string names.
                if (value is Enum)
                {
                    commands.Add(MakeApplyCommand<string>(instrument, field, value.ToString(), transferInfo));
                }
                else
                {
                    // For anything that is not an enum, value must be exactly T; anything else
                    // throws InvalidCastException.
                    commands.Add(MakeApplyCommand<T>(instrument, field, (T)value, transferInfo));
                }
            };
        }

        #region Command stuff

        /// <summary>
        /// Creates a settings command
        /// </summary>
        /// <param name="transferInfo">The transfer info</param>
        /// <param name="field">the field to handle</param>
        /// <param name="instrument">the instrument</param>
        /// <typeparam name="T">the value type</typeparam>
        /// <returns>the command</returns>
        protected RunnerSettingsCommand<T> MakeTransferCommand<T>(enAnalysisInstrument instrument, string field, SettingTransferInfo transferInfo)
        {
            RunnerSettingsCommand<T> t = new RunnerSettingsCommand<T>();
            SettingStateChange<T> state = new SettingStateChange<T>
            {
                Instrument = instrument,
                FieldName = field
            };
            // The derived class fills in the old and new values before the command is built; the
            // target is always the destination experiment and well.
            SetStateCommandValues(instrument, state, transferInfo);
            t.SettingState = state;
            t.ExperimentID = transferInfo.ToExperiment;
            t.WellID = transferInfo.ToWell;
            // Both handlers are attached to every command, so undoing it goes back through this
            // view model as well.
            t.EvtExecute += OnExecuteCommand;
            t.EvtUnExecute += OnUnExecuteCommand;
            return t;
        }

        /// <summary>
        /// Creates a settings command
        /// </summary>
        /// <param name="transferInfo">The transfer info</param>
        /// <param name="field">the field to handle</param>
        /// <param name="instrument">the instrument</param>
        /// <param name="value">the value</param>
        /// <typeparam name="T">the value type</typeparam>
        /// <returns>the command</returns>
        protected RunnerSettingsCommand<T> MakeApplyCommand<T>(enAnalysisInstrument instrument, string field, T value, SettingTransferInfo transferInfo)
        {
            RunnerSettingsCommand<T> t = new RunnerSettingsCommand<T>();
            SettingStateChange<T> state = new SettingStateChange<T>
            {
                Instrument = instrument,
                FieldName = field
            };
            SetStateCommandValues(instrument, state, value, transferInfo);
            t.SettingState = state;
            t.ExperimentID = transferInfo.ToExperiment;
            t.WellID = transferInfo.ToWell;
            t.EvtExecute += OnExecuteCommand;
            t.EvtUnExecute += OnUnExecuteCommand;
            return t;
        }

        #endregion Command stuff

        /// <summary>
        /// Determines difference in values to a given set
        /// </summary>
        /// <param name="instrument">The instrument</param>
        /// <param name="local">the local set</param>
        /// <param name="stored">the referenced set</param>
        /// <returns>a dictionary of stored names and flags indicating whether this field differs</returns>
        protected Dictionary<string, bool> CompareSettingsAndMarkDifferences(enAnalysisInstrument instrument, BaseAlgorithmSettings local, BaseAlgorithmSettings stored)
        {
            Dictionary<string, bool> isDifferent = new Dictionary<string, bool>();
            // Only templates for the given instrument are compared, and fields without a template
            // never appear in the result.
            foreach (CommandTemplate ctt in commandTemplates.Values)
            {
                if (ctt.Instrument == instrument)
                {
                    AddIsDifferent(isDifferent, ctt, local, stored);
                }
            }
            return isDifferent;
        }

        /// <summary>
        /// Invokes the setting analyzation with protocol-specific settings
        /// </summary>
        /// <param name="isDifferent">the dictionary to store it into</param>
        /// <param name="template">the processed item</param>
        /// <param name="local">the current work copy</param>
        /// <param name="stored">the reference copy</param>
        protected virtual void AddIsDifferent(Dictionary<string, bool> isDifferent, CommandTemplate template, BaseAlgorithmSettings local, BaseAlgorithmSettings stored)
        {
            // Throws when the local setting is null; the entries are keyed by display name, so two
            // templates sharing a display name overwrite each other.
            isDifferent[template.DisplayName] = !local.GetSetting(template.FieldName).Equals(stored.GetSetting(template.FieldName));
        }
    }
}
