using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Scheduler grid column of durations written as time with unit (e.g. "30 s"); its cells are
    /// <see cref="SchedulerTimeUnitCell"/>s.
    /// </summary>
    public class SchedulerTimeUnitColumn : DataGridViewColumn
    {
        public SchedulerTimeUnitColumn() : base(new SchedulerTimeUnitCell())
        {
        }
    }
}
