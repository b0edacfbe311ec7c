/*
 * Undoable commands for runner setting changes tied to an experiment and a well. The abstract base
 * holds the identifiers and the CanPopulateUI flag. The generic subclass carries a typed
 * SettingStateChange and does no work itself: it raises EvtExecute or EvtUnExecute with args that
 * capture the command, the direction and CanPopulateUI at raise time.
 */
using System;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.Commands
{
  #region class BaseRunnerSettingsCommand

  public abstract class BaseRunnerSettingsCommand : ICommand
  {
    public ExperimentIdentifier ExperimentID { get; set; }

    public WellIdentifier WellID { get; set; }

    public bool CanPopulateUI { get; set; }

    protected BaseRunnerSettingsCommand()
    {
      // Both constructors start with this set to true, because the two-argument one chains here
      // through this().
      CanPopulateUI = true;
    }

    protected BaseRunnerSettingsCommand(ExperimentIdentifier compID, WellIdentifier wellID) : this()
    {
      ExperimentID = compID;
      WellID = wellID;
    }

    public abstract void Execute();

    public abstract void UnExecute();
  }

  #endregion

  #region class RunnerSettingsCommand

  public class RunnerSettingsCommand<T> : BaseRunnerSettingsCommand
  {
    public class ExecuteEventArgs : EventArgs
    {
      public RunnerSettingsCommand<T> SettingsCommand { get; }

      /// <summary>
      /// True when raised from Execute and false from UnExecute, so one handler can serve both
      /// events.
      /// </summary>
      public bool IsExecute { get; }

      /// <summary>
      /// Copied when the args are built, so later changes to the command's flag do not alter args
      /// already handed out.
      /// </summary>
      public bool CanPopulateUI { get; }

      public ExecuteEventArgs(RunnerSettingsCommand<T> command, bool isExecute, bool canPopulateUI)
      {
        SettingsCommand = command;
        IsExecute = isExecute;
        CanPopulateUI = canPopulateUI;
      }
    }

    public SettingStateChange<T> SettingState { get; set; }

    public event EventHandler<ExecuteEventArgs> EvtExecute;

    public event EventHandler<ExecuteEventArgs> EvtUnExecute;

    public RunnerSettingsCommand()
    {
    }

    public RunnerSettingsCommand(ExperimentIdentifier compID, WellIdentifier wellID, SettingStateChange<T> settingState) : base(compID, wellID)
    {
      SettingState = settingState;
    }

    public override void Execute()
    {
      EvtExecute?.Invoke(this, new ExecuteEventArgs(this, true, CanPopulateUI));
    }

    public override void UnExecute()
    {
      EvtUnExecute?.Invoke(this, new ExecuteEventArgs(this, false, CanPopulateUI));
    }
  }

  #endregion
}
