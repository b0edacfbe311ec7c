using System.Collections.Generic;
using System.ComponentModel;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.ViewModels
{
    /// <summary>
    /// View model for the runner configuration of one experiment and well, chosen with
    /// SetCurrentExperiment. Changes are recorded in an undo and redo history, and CanUndo and
    /// CanRedo report whether a step is available; callers should check them before calling
    /// UndoHistory or RedoHistory. Because the interface raises PropertyChanged, these flags can be
    /// bound to buttons.
    /// </summary>
    public interface IRunnerConfigViewModel: INotifyPropertyChanged
    {
        /// <summary>
        /// MEA-949: Can be bound to a button's IsEnabled property.
        /// </summary>
        bool CanRedo { get; }

        /// <summary>
        /// Bind a button's enabled state to this before calling UndoHistory, as with CanRedo.
        /// </summary>
        bool CanUndo { get; }

        /// <summary>
        /// Controls how widely a setting change is applied, together with the ApplyTree methods.
        /// </summary>
        BaseConfigViewModel.enSettingChangeScope SettingChangeScope { get; set; }

        /// <summary>
        /// With this event you can subscribe to changes of the runner configuration
        /// if the handling mode is set to <see cref="BaseConfigViewModel.enConfigEventHandling.SendImmediately"/>.
        /// </summary>
        event System.EventHandler<RunnerConfigEventArgs> EvtRunnerConfig;

        /// <summary>
        /// Allows to set an experiment into state where it can be configured using <see cref="RunnerConfigViewModel"/>.
        /// </summary>
        /// <param name="exp">The experiment to bind to.</param>
        /// <param name="well">The well to bind to.</param>
        void SetCurrentExperiment(ExperimentIdentifier exp, WellIdentifier well);

        /// <summary>
        /// Sends runner configs (for each headstage) to the MainFrames of experiment items which belongs to the experiment passed to <see cref="SetCurrentExperiment"/>.
        /// </summary>
        void SendRunnerConfigs();

        /// <summary>
        /// MEA-949: Undo the last change. Buttons using this function should use
        /// <see cref="CanUndo"/> to determine if the button can be enabled.
        /// Called in the context of hitting F9 as well.
        /// </summary>
        void UndoHistory();

        /// <summary>
        /// MEA-949: Redo the last change. Buttons using this function should use
        /// <see cref="CanRedo"/> to determine if the button can be enabled.
        /// Called in the context of hitting F10 as well.
        /// </summary>
        void RedoHistory();

        /// <summary>
        /// Only for testing.
        /// Resets parameters after test if there is an internal reference.
        /// </summary>
        void Reset();

        /// <summary>
        /// Maps each label to its checked state, for example to restore tree check boxes.
        /// </summary>
        Dictionary<string, bool> MakeCheckedLabels();

        /// <summary>
        /// Keys group the checked item names. Applies the checked items to every well, whereas the
        /// next method affects only the current group.
        /// </summary>
        void ApplyTreeToAllWells(Dictionary<string, List<string>> checkedItems);
        void ApplyTreeToCurrentGroup(Dictionary<string, List<string>> checkedItems);
    }
}
