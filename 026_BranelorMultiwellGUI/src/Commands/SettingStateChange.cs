/*
 * Record of one setting edit: the instrument, the field by name, and the values before and after.
 * The command events carry it so handlers can apply NewValue or restore OldValue; it is all
 * default when built empty.
 */
using System;

namespace Branelor.Multiwell.GUI.Commands
{
  #region class SettingStateChange

  public class SettingStateChange<T> : EventArgs
  {
    public Settings.enAnalysisInstrument Instrument { get; set; }

    public string FieldName { get; set; }

    public T OldValue { get; set; }

    public T NewValue { get; set; }

    public SettingStateChange()
    {
    }

    public SettingStateChange(Settings.enAnalysisInstrument instrument,
      string fieldName, T oldValue, T newValue)
    {
      Instrument = instrument;
      FieldName = fieldName;
      OldValue = oldValue;
      NewValue = newValue;
    }
  }

  #endregion
}
