/*
 * Undo step for phase timing settings. The command keeps a reference to the live settings object
 * and two new objects built with its ID, which are not filled here. Execute copies the after state
 * into the live object and UnExecute copies the before state.
 */
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.GUI.Commands
{
  #region class SchedulerSettingsCommand

  internal class SchedulerSettingsCommand : ICommand
  {
    private PhaseTimingSettings settingsRef;

    public PhaseTimingSettings PhaseTimingBefore { get; }

    public PhaseTimingSettings PhaseTimingAfter { get; }

    public SchedulerSettingsCommand(PhaseTimingSettings settings)
    {
      settingsRef = settings;
      PhaseTimingBefore = new PhaseTimingSettings(settings.ID, true, true);
      PhaseTimingAfter = new PhaseTimingSettings(settings.ID, true, true);
    }

    public void Execute()
    {
      settingsRef.Copy(PhaseTimingAfter);
    }

    public void UnExecute()
    {
      settingsRef.Copy(PhaseTimingBefore);
    }
  }

  #endregion
}
