/*
 * Static lookups that turn experiment definition enum values into display text, images and a
 * visibility flag. Each takes object, checks that the boxed value has the expected enum type, then
 * switches on it. Edge cases follow one pattern: null gives a neutral result (empty string, false,
 * or a fallback image), a value of any other type throws ArgumentException, and a number of the
 * right enum type with no case throws ArgumentOutOfRangeException. A new enum member needs a case
 * in every method for that enum, or the default throws.
 */
using System;
using System.Drawing;

using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.GUI.Converter
{
  public static class ExperimentSettingsConverter
  {
    #region ExperimentDefinition.Settings Method to String

    /// <summary>
    /// Long label with an "Experiment: " prefix. For example, a boxed CompoundTesting gives
    /// "Experiment: Substance Screening", and a string such as "Custom" throws ArgumentException
    /// because nothing here parses names.
    /// </summary>
    public static string ExperimentToString(object obj)
    {
      if (obj == null) return string.Empty;

      var experiment = default(ExperimentDefinitionSettings.enExperiment);
      // The cast runs only after the is check, so any other runtime type fails here with
      // ArgumentException and never as an invalid cast.
      if (obj is ExperimentDefinitionSettings.enExperiment) experiment = (ExperimentDefinitionSettings.enExperiment)obj;
      else throw new ArgumentException("Invalid Input");

      // The labels are written out per case, not taken from the member names, so CompoundTesting
      // and CellTesting are shown as Substance Screening and Cell Type Screening.
      switch (experiment)
      {
        case ExperimentDefinitionSettings.enExperiment.CompoundTesting:
          return $"Experiment: Substance Screening";
        case ExperimentDefinitionSettings.enExperiment.CellTesting:
          return $"Experiment: Cell Type Screening";
        case ExperimentDefinitionSettings.enExperiment.TimeEffectTesting:
          return $"Experiment: Time-dependent Effects";
        case ExperimentDefinitionSettings.enExperiment.Custom:
          return $"Experiment: Custom";
        case ExperimentDefinitionSettings.enExperiment.SimpleRecording:
          return $"Experiment: Simple Recording";
        case ExperimentDefinitionSettings.enExperiment.LedOnly:
          // The LedOnly and PipetOnly values are shown to users as LED stimulation and
          // liquid handling, so these labels do not follow the enum names.
          return $"Experiment: LED Stimulation Only";
        case ExperimentDefinitionSettings.enExperiment.PipetOnly:
          return $"Experiment: Liquid Handling Only";
        default:
          // Reached by an undefined number cast to the enum, such as a stored value with no
          // member; the exception carries the parameter name and the offending value.
          throw new ArgumentOutOfRangeException(nameof(experiment), experiment, null);
      }
    }

    /// <summary>
    /// Same mapping, null handling and errors as ExperimentToString but without the prefix, so a
    /// boxed CompoundTesting gives "Substance Screening". The label text must change here and there
    /// together.
    /// </summary>
    public static string ExperimentToShortString(object obj)
    {
      if (obj == null) return string.Empty;

      var experiment = default(ExperimentDefinitionSettings.enExperiment);
      if (obj is ExperimentDefinitionSettings.enExperiment) experiment = (ExperimentDefinitionSettings.enExperiment)obj;
      else throw new ArgumentException("Invalid Input");

      switch (experiment)
      {
        case ExperimentDefinitionSettings.enExperiment.CompoundTesting:
          return $"Substance Screening";
        case ExperimentDefinitionSettings.enExperiment.CellTesting:
          return $"Cell Type Screening";
        case ExperimentDefinitionSettings.enExperiment.TimeEffectTesting:
          return $"Time-dependent Effects";
        case ExperimentDefinitionSettings.enExperiment.Custom:
          return $"Custom";
        case ExperimentDefinitionSettings.enExperiment.SimpleRecording:
          return $"Simple Recording";
        case ExperimentDefinitionSettings.enExperiment.LedOnly:
          return $"LED Stimulation Only";
        case ExperimentDefinitionSettings.enExperiment.PipetOnly:
          return $"Liquid Handling Only";
        default:
          throw new ArgumentOutOfRangeException(nameof(experiment), experiment, null);
      }
    }

    /// <summary>
    /// Longer help text for each experiment type, with the same null result and errors as the label
    /// methods.
    /// </summary>
    public static string ExperimentToDescription(object obj)
    {
      if (obj == null) return string.Empty;

      var experiment = default(ExperimentDefinitionSettings.enExperiment);
      if (obj is ExperimentDefinitionSettings.enExperiment) experiment = (ExperimentDefinitionSettings.enExperiment)obj;
      else throw new ArgumentException("Invalid Input");

      switch (experiment)
      {
        case ExperimentDefinitionSettings.enExperiment.CompoundTesting:
          return "Test dose-dependent effects for one or more compounds.";
        case ExperimentDefinitionSettings.enExperiment.CellTesting:
          return "Measure responses for different cell types.";
        case ExperimentDefinitionSettings.enExperiment.TimeEffectTesting:
          return "Run long-term experiments and track activity changes over time.";
        case ExperimentDefinitionSettings.enExperiment.Custom:
          return "Define a custom experiment.";
        case ExperimentDefinitionSettings.enExperiment.SimpleRecording:
          // The two Environment.NewLine values leave a blank line after the first sentence, so the
          // line break used depends on the platform.
          return $"Record a single segment of data. {Environment.NewLine}{Environment.NewLine}" +
                 $"This mode disables several advanced features of the software (e.g. stimulation control and support for multiple recording phases). " +
                 $"It simplifies some interactions in the software, making it best suited for a quick recording of a data segment.";
        case ExperimentDefinitionSettings.enExperiment.LedOnly:
          return "Use the LED Stimulator separately.";
        case ExperimentDefinitionSettings.enExperiment.PipetOnly:
          return "Use the Liquid Handler separately.";
        default:
          throw new ArgumentOutOfRangeException(nameof(experiment), experiment, null);
      }
    }

    /// <summary>
    /// Small image for each experiment type from the project resources. Null gives the disabled
    /// recorder image instead of an empty result, so a null input still yields a picture.
    /// </summary>
    public static Image ExperimentToSmallImage(object obj)
    {
      if (obj == null) return Properties.Resources.Multiwell_recorder_dis;

      var experiment = default(ExperimentDefinitionSettings.enExperiment);
      if (obj is ExperimentDefinitionSettings.enExperiment) experiment = (ExperimentDefinitionSettings.enExperiment)obj;
      else throw new ArgumentException("Invalid Input");

      switch (experiment)
      {
        case ExperimentDefinitionSettings.enExperiment.CompoundTesting:
          return Properties.Resources.Compound_en_24;
        case ExperimentDefinitionSettings.enExperiment.CellTesting:
          return Properties.Resources.Cell_en_24;
        case ExperimentDefinitionSettings.enExperiment.TimeEffectTesting:
          return Properties.Resources.Timer_en_24;
        case ExperimentDefinitionSettings.enExperiment.Custom:
          return Properties.Resources.Custom_en_24;
        case ExperimentDefinitionSettings.enExperiment.SimpleRecording:
          return Properties.Resources.Recording_en_24;
        // LedOnly and PipetOnly return the same resources here and in ExperimentToLargeImage,
        // while the other five members have separate small and large images.
        case ExperimentDefinitionSettings.enExperiment.LedOnly:
          return Properties.Resources.Multiwell_led_stimulator_settings_en;
        case ExperimentDefinitionSettings.enExperiment.PipetOnly:
          return Properties.Resources.Multiwell_pipette;
        default:
          throw new ArgumentOutOfRangeException(nameof(experiment), experiment, null);
      }
    }

    /// <summary>
    /// Large counterpart of ExperimentToSmallImage, with the same null fallback image and the same
    /// exceptions.
    /// </summary>
    public static Image ExperimentToLargeImage(object obj)
    {
      if (obj == null) return Properties.Resources.Multiwell_recorder_dis;

      var experiment = default(ExperimentDefinitionSettings.enExperiment);
      if (obj is ExperimentDefinitionSettings.enExperiment) experiment = (ExperimentDefinitionSettings.enExperiment)obj;
      else throw new ArgumentException("Invalid Input");

      switch (experiment)
      {
        case ExperimentDefinitionSettings.enExperiment.CompoundTesting:
          return Properties.Resources.Compound_en_48;
        case ExperimentDefinitionSettings.enExperiment.CellTesting:
          return Properties.Resources.Cell_en_48;
        case ExperimentDefinitionSettings.enExperiment.TimeEffectTesting:
          return Properties.Resources.Timer_en_48;
        case ExperimentDefinitionSettings.enExperiment.Custom:
          return Properties.Resources.Custom_en_48;
        case ExperimentDefinitionSettings.enExperiment.SimpleRecording:
          return Properties.Resources.Recording_en_48;
        case ExperimentDefinitionSettings.enExperiment.LedOnly:
          return Properties.Resources.Multiwell_led_stimulator_settings_en;
        case ExperimentDefinitionSettings.enExperiment.PipetOnly:
          return Properties.Resources.Multiwell_pipette;
        default:
          throw new ArgumentOutOfRangeException(nameof(experiment), experiment, null);
      }
    }

    /// <summary>
    /// True for CompoundTesting, CellTesting, TimeEffectTesting and Custom, and false for
    /// SimpleRecording, LedOnly, PipetOnly and null. A value of another type still throws and is
    /// not treated as false.
    /// </summary>
    public static bool ExperimentToSettingsVisibility(object obj)
    {
      if (obj == null) return false;

      var experiment = default(ExperimentDefinitionSettings.enExperiment);
      if (obj is ExperimentDefinitionSettings.enExperiment) experiment = (ExperimentDefinitionSettings.enExperiment)obj;
      else throw new ArgumentException("Invalid Input");

      // Grouped cases fall through to a shared return, so a new enum member has to be added to one
      // of the groups or it reaches the throwing default.
      switch (experiment)
      {
        case ExperimentDefinitionSettings.enExperiment.CompoundTesting:
        case ExperimentDefinitionSettings.enExperiment.CellTesting:
        case ExperimentDefinitionSettings.enExperiment.TimeEffectTesting:
        case ExperimentDefinitionSettings.enExperiment.Custom:
          return true;
        case ExperimentDefinitionSettings.enExperiment.SimpleRecording:
        case ExperimentDefinitionSettings.enExperiment.LedOnly:
        case ExperimentDefinitionSettings.enExperiment.PipetOnly:
          return false;
        default:
          throw new ArgumentOutOfRangeException(nameof(experiment), experiment, null);
      }
    }

    #endregion

    #region ExperimentDefinition.Settings Method to String

    /// <summary>
    /// Stimulation label. For example, Both gives "Stimulation: Electrical and LED". Unlike the
    /// experiment methods, the default throws ArgumentOutOfRangeException without the parameter
    /// name or value, so the message does not show which number failed.
    /// </summary>
    public static string StimulationToString(object obj)
    {
      if (obj == null) return string.Empty;

      var protocol = default(ExperimentDefinitionSettings.enStimulation);
      if (obj is ExperimentDefinitionSettings.enStimulation) protocol = (ExperimentDefinitionSettings.enStimulation)obj;
      else throw new ArgumentException("Invalid Input");

      switch (protocol)
      {
        case ExperimentDefinitionSettings.enStimulation.None:
          return "Stimulation: None";
        case ExperimentDefinitionSettings.enStimulation.Electrical:
          return "Stimulation: Electrical";
        case ExperimentDefinitionSettings.enStimulation.LED:
          return "Stimulation: LED";
        case ExperimentDefinitionSettings.enStimulation.Both:
          return "Stimulation: Electrical and LED";
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Null and None both give the disabled cancel image, so a missing value and no stimulation
    /// look the same. Electrical, LED and Both each have their own image.
    /// </summary>
    public static Image StimulationToImage(object obj)
    {
      if (obj == null) return Properties.Resources.Cancel_dis_24;

      var protocol = default(ExperimentDefinitionSettings.enStimulation);
      if (obj is ExperimentDefinitionSettings.enStimulation) protocol = (ExperimentDefinitionSettings.enStimulation)obj;
      else throw new ArgumentException("Invalid Input");

      switch (protocol)
      {
        case ExperimentDefinitionSettings.enStimulation.None:
          return Properties.Resources.Cancel_dis_24;
        case ExperimentDefinitionSettings.enStimulation.Electrical:
          return Properties.Resources.Estim_en_24;
        case ExperimentDefinitionSettings.enStimulation.LED:
          return Properties.Resources.OptoStim_en_24;
        case ExperimentDefinitionSettings.enStimulation.Both:
          return Properties.Resources.ElecOptoStim_en_24;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    #endregion

    #region RecordingPhase.Dosing.Protocol Method to String

    /// <summary>
    /// Dosing protocol label. None is a real member here, so it gives "Dosing Protocol: None",
    /// while null gives an empty string. The order of the cases has no effect.
    /// </summary>
    public static string DosingToString(object obj)
    {
      if (obj == null) return string.Empty;

      var protocol = default(ExperimentDefinitionSettings.enDosingProtocol);
      if (obj is ExperimentDefinitionSettings.enDosingProtocol) protocol = (ExperimentDefinitionSettings.enDosingProtocol)obj;
      else throw new ArgumentException("Invalid Input");

      switch (protocol)
      {
        case ExperimentDefinitionSettings.enDosingProtocol.Cumulative:
          return "Dosing Protocol: Cumulative";
        case ExperimentDefinitionSettings.enDosingProtocol.NonCumulative:
          return "Dosing Protocol: Non-Cumulative";
        case ExperimentDefinitionSettings.enDosingProtocol.None:
          return "Dosing Protocol: None";
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Null gives the disabled recorder image but None gives the cancel image, so unlike
    /// StimulationToImage a missing value and a None value look different.
    /// </summary>
    public static Image DosingToImage(object obj)
    {
      if (obj == null) return Properties.Resources.Multiwell_recorder_dis;

      var protocol = default(ExperimentDefinitionSettings.enDosingProtocol);
      if (obj is ExperimentDefinitionSettings.enDosingProtocol) protocol = (ExperimentDefinitionSettings.enDosingProtocol)obj;
      else throw new ArgumentException("Invalid Input");

      switch (protocol)
      {
        case ExperimentDefinitionSettings.enDosingProtocol.Cumulative:
          return Properties.Resources.Cumulative_en_24;
        case ExperimentDefinitionSettings.enDosingProtocol.NonCumulative:
          return Properties.Resources.Non_Cumulative_en_24;
        case ExperimentDefinitionSettings.enDosingProtocol.None:
          return Properties.Resources.Cancel_dis_24;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    #endregion

    #region RecordingPhase.Dosing.Pipetting Method to String

    /// <summary>
    /// Pipetting label for the two members. The Robot member is shown under the device's own name,
    /// not as Robot, so the label cannot be derived from the member name.
    /// </summary>
    public static string PipettingToString(object obj)
    {
      if (obj == null) return string.Empty;

      var pipette = default(ExperimentDefinitionSettings.enPipetting);
      if (obj is ExperimentDefinitionSettings.enPipetting) pipette = (ExperimentDefinitionSettings.enPipetting)obj;
      else throw new ArgumentException("Invalid Input");

      switch (pipette)
      {
        case ExperimentDefinitionSettings.enPipetting.Manual:
          return "Pipetting: Manual";
        case ExperimentDefinitionSettings.enPipetting.Robot:
          return "Pipetting: MEA Xpress";
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Image for the two pipetting members. Null gives the disabled recorder image, and an
    /// undefined number throws.
    /// </summary>
    public static Image PipettingToImage(object obj)
    {
      if (obj == null) return Properties.Resources.Multiwell_recorder_dis;

      var pipette = default(ExperimentDefinitionSettings.enPipetting);
      if (obj is ExperimentDefinitionSettings.enPipetting) pipette = (ExperimentDefinitionSettings.enPipetting)obj;
      else throw new ArgumentException("Invalid Input");

      switch (pipette)
      {
        case ExperimentDefinitionSettings.enPipetting.Manual:
          return Properties.Resources.Manual_pipetting_en_24;
        case ExperimentDefinitionSettings.enPipetting.Robot:
          return Properties.Resources.MEA_Xpress_en_24;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    #endregion

    #region RecordingPhase.Recording.Recording Method to String

    /// <summary>
    /// Recording label: SingleFile gives "Recording: Single File" and MultiFile gives "Recording:
    /// Multiple Files". Null gives an empty string and any other type throws.
    /// </summary>
    public static string RecordingToString(object obj)
    {
      if (obj == null) return string.Empty;

      var recording = default(ExperimentDefinitionSettings.enRecording);
      if (obj is ExperimentDefinitionSettings.enRecording) recording = (ExperimentDefinitionSettings.enRecording)obj;
      else throw new ArgumentException("Invalid Input");

      switch (recording)
      {
        case ExperimentDefinitionSettings.enRecording.SingleFile:
          return "Recording: Single File";
        case ExperimentDefinitionSettings.enRecording.MultiFile:
          return "Recording: Multiple Files";
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Image for the two recording modes, with the disabled recorder image for null.
    /// </summary>
    public static Image RecordingToImage(object obj)
    {
      if (obj == null) return Properties.Resources.Multiwell_recorder_dis;

      var recording = default(ExperimentDefinitionSettings.enRecording);
      if (obj is ExperimentDefinitionSettings.enRecording) recording = (ExperimentDefinitionSettings.enRecording)obj;
      else throw new ArgumentException("Invalid Input");

      switch (recording)
      {
        case ExperimentDefinitionSettings.enRecording.SingleFile:
          return Properties.Resources.Single_file_en_24;
        case ExperimentDefinitionSettings.enRecording.MultiFile:
          return Properties.Resources.Multi_file_en_24;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    #endregion

    #region RecordingPhase.Reporting.Method to String

    /// <summary>
    /// Reporting label: None gives "Reporting: No Report" and Pdf gives "Reporting: PDF Report".
    /// </summary>
    public static string ReportingToString(object obj)
    {
      if (obj == null) return string.Empty;

      var reporting = default(ExperimentDefinitionSettings.enReporting);
      if (obj is ExperimentDefinitionSettings.enReporting) reporting = (ExperimentDefinitionSettings.enReporting)obj;
      else throw new ArgumentException("Invalid Input");

      switch (reporting)
      {
        case ExperimentDefinitionSettings.enReporting.None:
          return "Reporting: No Report";
        case ExperimentDefinitionSettings.enReporting.Pdf:
          return "Reporting: PDF Report";
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// None shares the cancel image used by the other None cases, while null gives the disabled
    /// recorder image.
    /// </summary>
    public static Image ReportingToImage(object obj)
    {
      if (obj == null) return Properties.Resources.Multiwell_recorder_dis;

      var reporting = default(ExperimentDefinitionSettings.enReporting);
      if (obj is ExperimentDefinitionSettings.enReporting) reporting = (ExperimentDefinitionSettings.enReporting)obj;
      else throw new ArgumentException("Invalid Input");

      switch (reporting)
      {
        case ExperimentDefinitionSettings.enReporting.None:
          return Properties.Resources.Cancel_dis_24;
        case ExperimentDefinitionSettings.enReporting.Pdf:
          return Properties.Resources.PDF_file_en_24;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    #endregion
  }
}
