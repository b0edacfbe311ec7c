/*
 * Abstract generic base for the view model that edits one analysis instrument's runner settings:
 * it reads wells and compounds from the shared AnalyzerSettingsCollection and reads and edits
 * per-well values in the protected localSettings collection. Bulk edits, whether a checked-tree
 * apply or a single-value transfer to all wells or to the current group, walk the compound wells,
 * build one RunnerSettingsCommand per target, wrap them all in one MultiCommand, execute it and
 * pass it to InsertHistory. GenerateConfigs turns localSettings into one TRunner per compound
 * well, and SendRunnerConfigs publishes that list through EvtRunnerConfig. The constructor does
 * not assign localSettings, so a subclass must set it before commands, consensus checks or configs
 * are built.
 */
using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace Branelor.Multiwell.GUI.ViewModels
{
    /// <summary>
    /// TList and TRunner need parameterless constructors because GenerateConfigs creates the output
    /// list and each per-well config with new().
    /// </summary>
    public abstract class BaseRunnerConfigViewModel<TList, TRunner> : BaseConfigViewModel, IRunnerConfigViewModel
        where TList : BaseRunnerConfigList, new()
        where TRunner : BaseRunnerConfig, new()
    {

        protected AnalyzerSettingsCollection settings;
        protected BaseAnalysisSettingsHandler settingsHandler;
        protected IAnalysisSettingsCollection localSettings;
        /// <summary>
        /// Fixed at construction; commands, consensus and setting writes only act on values whose
        /// instrument matches this one.
        /// </summary>
        enAnalysisInstrument instrument;

        protected abstract void ResetLocalSettings();

        /// <summary>
        /// Looks up the compound whose InternalCompoundID equals compID.ID in that experiment's
        /// settings, then keeps only the well IDs that ContainsWell confirms are present in the
        /// experiment's well list.
        /// </summary>
        protected IEnumerable<int> GetWellsForCompound(ExperimentIdentifier compID)
        {
            var exp = settings[compID];
            return exp.ExperimentSettings.Compounds.Find(x => x.InternalCompoundID == compID.ID).WellIDs.Where(x => ContainsWell(compID, x));
        }

        /// <summary>
        /// A change is written only when it targets this view model's instrument and localSettings
        /// already holds that experiment and well; any other change is ignored.
        /// </summary>
        protected override void PushSettingToLocalSettings<T>(RunnerSettingsCommand<T> command, T value)
        {
            if (command.SettingState.Instrument == instrument && localSettings.Contains(command.ExperimentID, command.WellID))
                localSettings.Get(command.ExperimentID, command.WellID).ModifySetting(command.SettingState.FieldName, value);
        }

        /// <summary>
        /// Returns false instead of indexing when the experiment key is absent; otherwise it pairs
        /// the experiment's GUID with the well ID and checks the experiment's well list.
        /// </summary>
        private bool ContainsWell(ExperimentIdentifier exp, int wellID)
        {
            if (!settings.ContainsKey(exp))
                return false;
            var well = new WellIdentifier(exp.ExperimentGuid, wellID);
            return settings[exp].Wells.Contains(well);
        }
        
        protected BaseRunnerConfigViewModel(enAnalysisInstrument instrument, AnalyzerSettingsCollection settings, BaseAnalysisSettingsHandler settingsHandler,
            ExperimentIdentifier selectedExperiment, WellIdentifier selectedWell, BaseRunnerSettingsViewModel settingsVm) : base(selectedExperiment, selectedWell, settingsVm)
        {
            this.instrument = instrument;
            this.settings = settings;
            this.settingsHandler = settingsHandler;
        }

        public override void ApplyTreeToAllWells(Dictionary<string, List<string>> checkedItems)
        {
            // Every well of every experiment is visited, and its compound is resolved through
            // GetCompoundIDForWellID. The source is resolved the same way from currentWell, and
            // the tree-selected fields are copied into the target.
            var command = new List<ICommand>();
            foreach (WellIdentifier well in settings.Values.SelectMany(x => x.Wells))
            {
                if (ContainsWell(GetCompoundIDForWellID(well), well.ID))
                {
                    var transferInfo = new SettingTransferInfo(GetCompoundIDForWellID(currentWell), GetCompoundIDForWellID(well), currentWell, well);
                    command.AddRange(MakeWellCommandList(checkedItems, transferInfo, false));
                }
            }
            // All per-well commands run as one MultiCommand and are handed to InsertHistory as a
            // single entry rather than one entry per well.
            var mCommand = new MultiCommand(command);
            mCommand.Execute();

            InsertHistory(mCommand);
        }

        public override void TransferValueToAllWells<T>(string fieldName, T value)
        {
            var command = new List<ICommand>();
            foreach (WellIdentifier well in settings.Values.SelectMany(x => x.Wells))
            {
                if (ContainsWell(GetCompoundIDForWellID(well), well.ID))
                {
                    // Unlike the tree apply, the source experiment here is currentExperiment
                    // itself, and the passed value is applied instead of being read from the
                    // current well.
                    var transferInfo = new SettingTransferInfo(currentExperiment, GetCompoundIDForWellID(well), currentWell, well);
                    command.AddRange(MakeCommandList(new List<string>() { fieldName }, value, transferInfo, true));
                }
            }
            var mCommand = new MultiCommand(command);
            mCommand.Execute();

            InsertHistory(mCommand);
        }


        /// <summary>
        /// Scans the settings keys for the first compound of the well's experiment that lists this
        /// well ID. When none matches, the freshly constructed ExperimentIdentifier is returned,
        /// and ContainsWell then fails for it unless settings holds that key.
        /// </summary>
        protected ExperimentIdentifier GetCompoundIDForWellID(WellIdentifier wellID)
        {
            ExperimentIdentifier compoundID = new ExperimentIdentifier();
            foreach (var exp in settings.Keys)
            {
                if (exp.ExperimentGuid == wellID.ExperimentGuid &&
                    GetWellsForCompound(exp).Contains(wellID.ID))
                {
                    compoundID = exp;
                    break;
                }
            }
            return compoundID;
        }


        public override void ApplyTreeToCurrentGroup(Dictionary<string, List<string>> checkedItems)
        {
            var command = new List<ICommand>();

            // The group is every settings key for which ExperimentIdentifier.HasEqualBase with
            // currentExperiment returns true; each key's wells come from GetWellsForCompound.
            var wells = settings.Keys.Where(x => ExperimentIdentifier.HasEqualBase(x, currentExperiment));

            foreach (var well in wells)
                foreach (int id in GetWellsForCompound(well))
                {
                    if (ContainsWell(well, id))
                    {
                        var transferInfo = new SettingTransferInfo(currentExperiment, well, currentWell,
                            new WellIdentifier(well.ExperimentGuid, id));
                        command.AddRange(MakeWellCommandList(checkedItems, transferInfo, false));
                    }
                }
            var mCommand = new MultiCommand(command);
            mCommand.Execute();

            InsertHistory(mCommand);
        }

        public override void TransferValueToCurrentGroup<T>(string fieldName, T value)
        {
            var command = new List<ICommand>();

            var wells = settings.Keys.Where(x => ExperimentIdentifier.HasEqualBase(x, currentExperiment));

            foreach (var well in wells)
                foreach (int id in GetWellsForCompound(well))
                {
                    if (ContainsWell(well, id))
                    {
                        var transferInfo = new SettingTransferInfo(currentExperiment, well, currentWell,
                            new WellIdentifier(well.ExperimentGuid, id));
                        command.AddRange(MakeCommandList(new List<string>() { fieldName }, value, transferInfo, true));
                    }
                }
            var mCommand = new MultiCommand(command);
            mCommand.Execute();

            InsertHistory(mCommand);
        }


        /// <summary>
        /// Resets all settings to their default values (in which case using this viewmodels settings would be appropriate)
        /// </summary>
        public void Reset()
        {
            // The handler's config for this instrument is reset first and the subclass's local
            // settings second. Populate runs last so the view is rebuilt after both resets.
            settingsHandler.ResetConfig(instrument);
            ResetLocalSettings();

            Populate();
        }

        protected override void Populate()
        {
            Populate(instrument);
        }


        public event EventHandler<RunnerConfigEventArgs> EvtRunnerConfig;
        /// <summary>
        /// The event is raised only when at least one config was generated, so listeners never
        /// receive an empty list.
        /// </summary>
        public virtual void SendRunnerConfigs()
        {
            var configs = GenerateConfigs();
            if (configs.Count > 0)
                SignalRunnerConfig(new RunnerConfigEventArgs(instrument, configs));
        }


        protected void SignalRunnerConfig(RunnerConfigEventArgs e)
        {
            // The delegate is copied to a local before the null-conditional invoke, so the
            // instance that was checked is the one invoked.
            var evt = EvtRunnerConfig;
            evt?.Invoke(this, e);
        }


        /// <summary>
        /// Templates are visited in key order and only those whose field has consensus are added.
        /// Fields without consensus are absent rather than mapped to false, and templates sharing a
        /// display name collapse into one entry.
        /// </summary>
        public virtual Dictionary<string, bool> MakeCheckedLabels()
        {
            var output = new Dictionary<string, bool>();
            var comms = commandTemplates.OrderBy(x => x.Key).Where(x => HasConsensus(x.Value.FieldName));

            foreach (var command in comms)
                output[command.Value.DisplayName] = true;

            return output;
        }

        protected void RegisterCommandTemplate(CommandTemplate template)
        {
            RegisterCommandTemplate(template, instrument);
        }

        /// <summary>
        /// Builds a command that copies a field from the transfer's source well to its target well.
        /// ExperimentID and WellID come from the target, and the view model's execute and unexecute
        /// handlers are attached.
        /// </summary>
        protected RunnerSettingsCommand<T> MakeTransferCommand<T>(enAnalysisInstrument instrument, string field, SettingTransferInfo transferInfo)
        {
            var output = new RunnerSettingsCommand<T>();
            var state = new SettingStateChange<T>() { Instrument = instrument, FieldName = field };

            SetStateCommandValues(state, transferInfo);
            output.SettingState = state;

            output.ExperimentID = transferInfo.ToExperiment;
            output.WellID = transferInfo.ToWell;

            output.EvtExecute += OnExecuteCommand;
            output.EvtUnExecute += OnUnExecuteCommand;

            return output;
        }

        protected virtual void SetStateCommandValues<T>(SettingStateChange<T> state, SettingTransferInfo transferInfo)
        {
            // When the command's instrument is not this one, NewValue and OldValue keep their
            // defaults.
            if (state.Instrument == instrument)
            {
                // NewValue is read from the source well and OldValue from the target well, so
                // unexecuting the command can restore the target's previous value.
                state.NewValue = (T)localSettings.Get(transferInfo.FromExperiment, transferInfo.FromWell).GetSetting(state.FieldName);
                state.OldValue = (T)localSettings.Get(transferInfo.ToExperiment, transferInfo.ToWell).GetSetting(state.FieldName);
            }
        }

        protected DelegateTransferCommand MakeSimpleTransferCommand<T>()
        {
            // Returns a delegate that adds one transfer command of type T for the given field,
            // always tagged with this view model's instrument.
            return (commands, field, transferInfo) => commands.Add(MakeTransferCommand<T>(instrument, field, transferInfo));
        }

        protected virtual void SetStateCommandValues<T>(SettingStateChange<T> state, T newValue, SettingTransferInfo transferInfo)
        {
            if (state.Instrument == instrument)
            {
                state.NewValue = newValue;
                state.OldValue = (T)localSettings.Get(transferInfo.ToExperiment, transferInfo.ToWell).GetSetting(state.FieldName);
            }
        }

        /// <summary>
        /// Same as MakeTransferCommand except that NewValue is the supplied value instead of one
        /// read from the source well.
        /// </summary>
        protected RunnerSettingsCommand<T> MakeApplyCommand<T>(enAnalysisInstrument instrument, string field, T value, SettingTransferInfo transferInfo)
        {
            var output = new RunnerSettingsCommand<T>();
            var state = new SettingStateChange<T>() { Instrument = instrument, FieldName = field };

            SetStateCommandValues(state, value, transferInfo);
            output.SettingState = state;

            output.ExperimentID = transferInfo.ToExperiment;
            output.WellID = transferInfo.ToWell;

            output.EvtExecute += OnExecuteCommand;
            output.EvtUnExecute += OnUnExecuteCommand;

            return output;
        }

        protected DelegateApplyCommand MakeSimpleApplyCommand<T>()
        {
            return (commands, field, value, transferInfo) =>
            {
                // Enum values are stored by their name, so for an enum the command is built with T
                // as string rather than the enum type; other values are cast to T.
                if (value is Enum)
                    commands.Add(MakeApplyCommand(instrument, field, value.ToString(), transferInfo));
                else
                    commands.Add(MakeApplyCommand(instrument, field, (T)value, transferInfo));

            };
        }

        /// <summary>
        /// Produces one TRunner per compound per well that GetWellsForCompound returns, so each
        /// config carries both the compound identifier and the well.
        /// </summary>
        protected TList GenerateConfigs()
        {
            var output = new TList();

            foreach (var compound in settings.Keys)
            {
                foreach (int wellID in GetWellsForCompound(compound))
                {
                    var wellIdentifier = new WellIdentifier(compound.ExperimentGuid, wellID);

                    TRunner config = new TRunner();
                    config.ExperimentID = compound;
                    config.WellID = wellIdentifier;

                    SetAnalysisSettings(config);
                    
                    output.Add(config);
                }

            }

            return output;
        }

        protected virtual void SetAnalysisSettings(TRunner config)
        {
            // Each config receives the local settings object stored for its own experiment and
            // well.
            config.SetSettings(localSettings.Get(config.ExperimentID, config.WellID));
        }

        protected virtual Dictionary<string, bool> GetConsensus()
        {
            var fields = localSettings.Get(currentExperiment, currentWell).GetParameterNames().ToList();
            // Each field starts as true and is then overwritten with the result of HasConsensus
            // for the current scope.
            var output = fields.ToDictionary(x => x, x => true);

            foreach (var field in fields)
                output[field] = HasConsensus(field);

            return output;
        }

        /// <summary>
        /// Consensus means that exactly one distinct value exists across the scope's settings. An
        /// empty scope gives a count of 0 and so returns false, while Well scope always returns
        /// true.
        /// </summary>
        protected virtual bool HasConsensus(string fieldName, IAnalysisSettingsCollection collection = null)
        {
            collection = collection ?? localSettings;

            // Settings that share no common tick in All or Group scope are reconciled by
            // GetCommonTick.
            switch (SettingChangeScope)
            {
                case enSettingChangeScope.All:
                    return collection.Get().Select(x => x.GetSetting(fieldName)).Distinct().Count() == 1;
                case enSettingChangeScope.Group:
                    return collection.Get(currentExperiment).Select(x => x.GetSetting(fieldName)).Distinct().Count() == 1;
                case enSettingChangeScope.Well:
                    return true;
                default:
                    return false;
            }
        }

        protected long GetTick(IAnalysisSettingsCollection collection = null)
        {
            collection = collection ?? localSettings;

            switch (SettingChangeScope)
            {
                case enSettingChangeScope.All:
                    var sets = collection.Get();
                    return GetCommonTick(sets);
                case enSettingChangeScope.Group:
                    var groupSets = collection.Get(currentExperiment);
                    return GetCommonTick(groupSets);
                case enSettingChangeScope.Well:
                    return collection.Get(currentExperiment, currentWell).Tick;
                default:
                    // Scopes that the switch does not list fall back to a tick of 1.
                    return 1;
            }
        }

        /// <summary>
        /// Euclid's algorithm: for GCD(12, 18) the (a, b) pairs go (18, 12), (12, 6), (6, 0), which
        /// returns 6.
        /// </summary>
        long GCD(long a, long b)
        {
            while (b != 0)
            {
                var temp = b; b = a % b; a = temp;
            }
            return a;
        }

        long LCM(long a, long b)
        {
            // Divides before multiplying to keep the intermediate value smaller: LCM(4, 6) = 4 / 2
            // * 6 = 12.
            return a / GCD(a, b) * b;
        }

        long LCM(List<long> values)
        {
            // Initialize result
            long result = values.FirstOrDefault();

            // The LCM is folded pairwise: for [4, 6, 10] the result goes from 4 to 4*6/2 = 12, and
            // then to 12*10/2 = 60.
            foreach (long item in values.Skip(1))
                result = (result * item) / GCD(result, item);

            return result;
        }

        private long GetCommonTick(IEnumerable<IAnalysisSettings> sets)
        {
            // Ticks are de-duplicated first, so {5, 5} returns 5 directly while {2, 3, 3} becomes
            // [2, 3] and returns their LCM, 6.
            List<long> vals = sets.Select(x => x.Tick).Distinct().ToList();
            if (vals.Count == 1)
                return vals[0];

            else return LCM(vals);
        }
    }
}
