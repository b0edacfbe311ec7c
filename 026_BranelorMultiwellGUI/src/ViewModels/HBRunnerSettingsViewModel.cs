/*
 * Holds the heartbeat-detector settings of one well, or a consensus over several wells, for the
 * settings view, and turns user edits back into calls on the base class. Populate swaps in a
 * settings object, the tick and a hasValue map, then raises SignalPopulate. After that, the Get
 * methods read from this state and the Process methods forward each edited value under its
 * settings property name. A getter returns null when hasValue marks its property as having no
 * single value, and the text helpers pass that null through.
 */
namespace Branelor.Multiwell.GUI.ViewModels
{
    using System;
    using System.Collections.Generic;

    using Branelor.Multiwell.Settings.Cardio;
    using Branelor.CardioTools;
    using Branelor.Multiwell.Settings;
    using Branelor.Multiwell.Utilities;

    public class HBRunnerSettingsViewModel : BaseRunnerSettingsViewModel
    {
        /// <summary>
        /// Copied from the incoming settings on each Populate.
        /// </summary>
        public int SignalExponent { get; private set; }

        public HBRunnerSettingsViewModel()
        {
            // Gives settings an HBDetectorAlgorithmSettings instance before the first Populate, so
            // the casts to that type below succeed.
            settings = new HBDetectorAlgorithmSettings(0, 1, 0);
        }

        public void Populate(HBDetectorAlgorithmSettings newSettings, long tick, Dictionary<string, bool> hasValue)
        {
            // userAction stays false while the fields are replaced and SignalPopulate is raised,
            // and is set back to true only afterward; handlers that check it treat calls made in
            // that window as not coming from the user.
            userAction = false;

            wellID = newSettings.ID;
            this.tick = tick;
            SignalExponent = newSettings.SignalExponent;
            settings = newSettings;
            this.hasValue = hasValue;

            // Raised only after settings and hasValue are both in place, so anything reading the
            // getters in response sees the new well.
            SignalPopulate(enAnalysisInstrument.HBDetector);

            userAction = true;
        }

        public void ProcessThresholdModeResult(enHBDetectMode? newValue)
        {
            ProcessEnumResult(enAnalysisInstrument.HBDetector, newValue, nameof(HBDetectorAlgorithmSettings.HBDetectMode));
        }

        public void ProcessThresholdResult(long? newValue)
        {
            // The mode is read straight from the settings object rather than through
            // GetHBDetectMode, so the stored mode picks the target even when hasValue says the
            // modes differ; SignalDefinedThreshold writes the signal threshold, and every other
            // mode writes the user threshold.
            if (((HBDetectorAlgorithmSettings)settings).HBDetectMode == enHBDetectMode.SignalDefinedThreshold)
            {
                ProcessLongResult(enAnalysisInstrument.HBDetector, newValue, nameof(HBDetectorAlgorithmSettings.SignalDefinedThreshold));
            }
            else
            {
                ProcessLongResult(enAnalysisInstrument.HBDetector, newValue, nameof(HBDetectorAlgorithmSettings.UserDefinedThreshold));
            }
        }

        public void ProcessDurationResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.HBDetector, newValue, nameof(HBDetectorAlgorithmSettings.SignalDefinedThresholdDuration));
        }

        public void ProcessMinRiseTimeResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.HBDetector, newValue, nameof(HBDetectorAlgorithmSettings.MinRiseTime));
        }

        public void ProcessMaxRiseTimeResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.HBDetector, newValue, nameof(HBDetectorAlgorithmSettings.MaxRiseTime));
        }

        public void ProcessMinMaxModeResult(enHBMinMaxMode? newValue)
        {
            ProcessEnumResult(enAnalysisInstrument.HBDetector, newValue, nameof(HBDetectorAlgorithmSettings.HBMinMaxMode));
        }

        public void ProcessSearchIntervalResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.HBDetector, newValue, nameof(HBDetectorAlgorithmSettings.DetectSearchInterval));
        }

        public void ProcessDeadTimeResult(long? newValue)
        {
            ProcessLongResult(enAnalysisInstrument.HBDetector, newValue, nameof(HBDetectorAlgorithmSettings.DeadTime));
        }

        public void ProcessTimeStampTypeResult(enHBTimeStampType? newValue)
        {
            ProcessEnumResult(enAnalysisInstrument.HBDetector, newValue, nameof(HBDetectorAlgorithmSettings.HBTimeStampType));
        }

        /// <summary>
        /// Rounds up to the next multiple of 100 and leaves exact multiples and null unchanged.
        /// Example: 250 has remainder 50, Floor(2.5) is 2, plus one is 3, giving 300. For negatives
        /// the decimal remainder keeps the sign, so -250 gives Floor(-2.5) = -3, plus one, which is
        /// -200; it always rounds toward positive infinity.
        /// </summary>
        public decimal? CorrectRiseTime(decimal? value)
        {
            const int MultipleOf = 100;

            if (!value.HasValue)
            {
                return value;
            }

            var modulo = value % MultipleOf;

            if (modulo != 0)
            {
                value = (Math.Floor(value.Value / MultipleOf) + decimal.One) * MultipleOf;
            }

            return value;
        }

        #region Getter

        /// <summary>
        /// Each enum getter indexes hasValue by property name, so the map must hold that key or the
        /// Dictionary indexer throws; false yields null.
        /// </summary>
        public enHBTimeStampType? GetTimeStampType()
        {
            if (!hasValue[nameof(HBDetectorAlgorithmSettings.HBTimeStampType)])
            {
                return null;
            }

            return ((HBDetectorAlgorithmSettings)settings).HBTimeStampType;
        }

        public enHBDetectMode? GetHBDetectMode()
        {
            if (!hasValue[nameof(HBDetectorAlgorithmSettings.HBDetectMode)])
            {
                return null;
            }

            return ((HBDetectorAlgorithmSettings)settings).HBDetectMode;
        }

        public enHBMinMaxMode? GetHBMinMaxMode()
        {
            if (!hasValue[nameof(HBDetectorAlgorithmSettings.HBMinMaxMode)])
            {
                return null;
            }

            return ((HBDetectorAlgorithmSettings)settings).HBMinMaxMode;
        }

        #endregion

        #region Presentation helpers

        /// <summary>
        /// Null when there is no single value, and ArgumentException for an enum value not listed;
        /// the strings must stay in step with ParseTimeStampType.
        /// </summary>
        public string GetTimeStampTypeText()
        {
            var value = GetTimeStampType();

            if (!value.HasValue)
            {
                return null;
            }

            switch (value.Value)
            {
                case enHBTimeStampType.Minimum:
                    return "Minimum";
                case enHBTimeStampType.Maximum:
                    return "Maximum";
                case enHBTimeStampType.MaxSlope:
                    return "Maximum Slope";
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Inverse of GetTimeStampTypeText: null or empty text gives null, and text that is not
        /// exactly one of the three labels throws ArgumentException.
        /// </summary>
        public enHBTimeStampType? ParseTimeStampType(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            switch (text)
            {
                case "Minimum":
                    return enHBTimeStampType.Minimum;
                case "Maximum":
                    return enHBTimeStampType.Maximum;
                case "Maximum Slope":
                    return enHBTimeStampType.MaxSlope;
                default:
                    throw new ArgumentException();
            }
        }

        public long? GetUserDefinedThreshold()
        {
            return GetLongResult(nameof(HBDetectorAlgorithmSettings.UserDefinedThreshold));
        }

        public long? GetSignalDefinedThreshold()
        {
            return GetLongResult(nameof(HBDetectorAlgorithmSettings.SignalDefinedThreshold));
        }

        public long? GetSignalDefinedThresholdDuration()
        {
            return GetLongResult(nameof(HBDetectorAlgorithmSettings.SignalDefinedThresholdDuration));
        }

        public long? GetMinRiseTime()
        {
            return GetLongResult(nameof(HBDetectorAlgorithmSettings.MinRiseTime));
        }

        public long? GetMaxRiseTime()
        {
            return GetLongResult(nameof(HBDetectorAlgorithmSettings.MaxRiseTime));
        }

        public long? GetDetectSearchInterval()
        {
            return GetLongResult(nameof(HBDetectorAlgorithmSettings.DetectSearchInterval));
        }

        public long? GetDeadTime()
        {
            return GetLongResult(nameof(HBDetectorAlgorithmSettings.DeadTime));
        }

        #endregion
    }
}
