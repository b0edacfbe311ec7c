/*
 * Undoable command for one analyzer setting change that does no work itself: Execute and UnExecute
 * only raise events carrying the command, so subscribers apply SettingState to the well in WellID.
 */
using System;

namespace Branelor.Multiwell.GUI.Commands
{
  #region class AnalyzerSettingsCommand

  public class AnalyzerSettingsCommand<T> : ICommand
  {
    public int WellID { get; set; }

    public SettingStateChange<T> SettingState { get; set; }

    public event Action<AnalyzerSettingsCommand<T>> EvtExecute;

    public event Action<AnalyzerSettingsCommand<T>> EvtUnExecute;

    public AnalyzerSettingsCommand()
    {
      // -1 means no well has been assigned; SettingState stays null until set.
      WellID = -1;
    }

    public AnalyzerSettingsCommand(int wellID, SettingStateChange<T> settingState)
    {
      WellID = wellID;
      SettingState = settingState;
    }

    public void Execute()
    {
      EvtExecute?.Invoke(this);
    }

    public void UnExecute()
    {
      EvtUnExecute?.Invoke(this);
    }
  }

  #endregion
}
