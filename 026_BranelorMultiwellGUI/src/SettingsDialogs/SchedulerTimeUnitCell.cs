using System.ComponentModel;
using System.Windows.Forms;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Scheduler grid cell holding a duration as time with unit (e.g. "30 s"). An entry that is no
    /// time, or is shorter than <see cref="Minimum"/> µs, keeps the previous value.
    /// </summary>
    public class SchedulerTimeUnitCell : DataGridViewTextBoxCell
    {
        public long Minimum { get; set; }

        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle,
            TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            var text = formattedValue as string;
            if (!Convert.TryConvertTime(text, out long time).IsOK() || time < Minimum)
                return Value;
            return Convert.Time(time);
        }

        public override object Clone()
        {
            var cell = (SchedulerTimeUnitCell)base.Clone();
            cell.Minimum = Minimum;
            return cell;
        }
    }
}
