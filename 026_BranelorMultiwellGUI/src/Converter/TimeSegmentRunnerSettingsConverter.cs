/*
 * Maps an analysis segment mode to its phase label. Unlike the experiment converters it does not
 * throw: null, a value of another type and an enum number without a case all return an empty
 * string.
 */
using System;
using Branelor.Multiwell.Settings.RawData;

namespace Branelor.Multiwell.GUI.Converter
{
  #region TimeSegmentRunnerSettingsConverter class

  internal static class TimeSegmentRunnerSettingsConverter
  {
    public static string SegmentModeToPhaseString(object obj)
    {
      if (!(obj is TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode)) return string.Empty;

      var mode = (TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode)obj;

      switch (mode)
      {
        case TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.Full:
          return "Full Analysis";
        case TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonStartSegment:
          return "Analysis Segment Offset (Start)";
        case TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CommonEndSegment:
          return "Analysis Segment Offset (End)";
        case TimeSegmentFilterAlgorithmSettings.enAnalysisSegmentMode.CustomSegment:
          return "Custom Analysis";
      }

      // Reached by a number of the right enum type with no matching case, so the caller gets an
      // empty label.
      return string.Empty;
    }
  }

  #endregion
}
