/*
 * Binding helpers for experiment choices in WinForms. They provide a label lookup, an exact-type
 * equality test and a factory for ConvertEventHandlers that turn a bool checked state into the
 * fixed value a control stands for.
 */
using System;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.GUI.Converter
{
  #region ExperimentSettingsCustomizationConverter class

  internal static class ExperimentSettingsCustomizationConverter
  {
    public static string ExperimentToString(object obj)
    {
      // The as conversion gives null for null input and for any type other than the boxed enum, so
      // both throw here, unlike ExperimentSettingsConverter, which returns an empty string for
      // null.
      var input = obj as ExperimentDefinitionSettings.enExperiment?;
      
      if (input == null) throw new ArgumentException("Invalid input!");

      switch (input.Value)
      {
        case ExperimentDefinitionSettings.enExperiment.CompoundTesting:
          return "Compound Testing";
        case ExperimentDefinitionSettings.enExperiment.CellTesting:
          return "Cell Type Testing";
        case ExperimentDefinitionSettings.enExperiment.TimeEffectTesting:
          return "Time-dependent Effects";
        case ExperimentDefinitionSettings.enExperiment.Custom:
          return "Custom Experiment";
        case ExperimentDefinitionSettings.enExperiment.SimpleRecording:
          return "Simple Recording";
        case ExperimentDefinitionSettings.enExperiment.LedOnly:
          return "Standalone LED Stimulation";
        case ExperimentDefinitionSettings.enExperiment.PipetOnly:
          return "Standalone Pipetting";
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// True only when obj has runtime type T and equals target. A null obj or another type gives
    /// false instead of throwing; for example, a boxed Custom checked against Custom gives true.
    /// </summary>
    public static bool IsCorrectState<T>(object obj, T target)
    {
      if (!(obj is T)) return false;

      return ((T)obj).Equals(target);
    }

    /// <summary>
    /// Each call returns a new handler closing over trueValue, so each choice needs its own
    /// handler. For example, a checked control whose handler was made with Custom turns true into
    /// Custom.
    /// </summary>
    public static ConvertEventHandler MakeStateCheck<T>(T trueValue)
    {
      return (s, e) =>
      {
        var input = e.Value as bool?;

        // A false or non-bool value hands back null, which the viewmodel's setters ignore, so
        // only the button that becomes checked writes its value.
        if (input != null && input.Value)
        {
          e.Value = trueValue;
          return;
        }

        e.Value = null;
      };
    }
  }

  #endregion
}
